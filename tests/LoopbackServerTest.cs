using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace RenmeRia.Tests
{
    /// <summary>
    /// Tests of a client against a stand-in server started on a free loopback port. The client
    /// runs in an AppDomain of its own whose config file holds the setting that points it at the
    /// server, as the program's config would (Mono reads a config file once per AppDomain;
    /// RefreshSection does nothing there).
    /// </summary>
    public abstract class LoopbackServerTest : IDisposable
    {
        protected readonly int port;
        Process server;
        AppDomain domain;

        protected LoopbackServerTest()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
        }

        public virtual void Dispose()
        {
            if (domain != null)
            {
                AppDomain.Unload(domain);
            }
            if (server != null)
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        /// <summary>Starts the server's exe from the test output and waits until it listens.</summary>
        protected void StartServer(string exeAndArguments)
        {
            var info = new ProcessStartInfo("mono", exeAndArguments)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            server = Process.Start(info);
            Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
        }

        /// <summary>A T made in an AppDomain whose appSettings hold key = value.</summary>
        protected T ClientWithSetting<T>(string key, string value) where T : MarshalByRefObject
        {
            var config = Path.Combine(Path.GetTempPath(), "rr_" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"" + key + "\" value=\"" + value + "\" /></appSettings></configuration>");
            domain = AppDomain.CreateDomain("client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }
    }
}
