// Stand-in for the voice account and activation-key server that SSEWebSrvConnector posts to.
// It always refuses: it registers no user, knows no login and grants no key. Every request
// (a POST whose body is the request XML in base64) gets the response XML that SendRequest reads,
// <Response code="5"/> (InvalidLoginInfo), or <Response code="1"/> (InvalidRequest) when the
// body is not a request. It listens on 127.0.0.1 only.
//
//   VoiceAccountServer.exe <port>
//
// The client is pointed at it with the appSettings key SSEWebClnt.ConnectionUrl, e.g.
// http://127.0.0.1:<port>/Server/externalhandler.ashx (any path is answered).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using SSEWebCommon;

namespace VoiceAccountServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: VoiceAccountServer.exe <port>");
                return 2;
            }

            string prefix = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix + " (refusing every request)");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Handle(context);
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            string requestType = ReadRequestType(context.Request);
            Constants.RensposeCode code = requestType == null ? Constants.RensposeCode.InvalidRequest : Constants.RensposeCode.InvalidLoginInfo;

            byte[] body = Encoding.UTF8.GetBytes(string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Response code=\"{0}\"/>", (int)code));
            HttpListenerResponse response = context.Response;
            try
            {
                response.StatusCode = 200;
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.ToString());
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + (requestType ?? "-") + " " + code);
        }

        /// <summary>
        /// The type attribute of the posted request, or null when the body is not a request.
        /// </summary>
        private static string ReadRequestType(HttpListenerRequest request)
        {
            try
            {
                string b64;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    b64 = reader.ReadToEnd();
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(b64)));
                XmlNode type = doc.SelectSingleNode("/Request/@type");
                return type == null ? null : type.Value;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
