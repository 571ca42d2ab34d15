// Stand-in for the program's update server. It serves, from a server-side database it is
// given (an SS.db of the profile-database schema), the version list and the database updates
// that DBUpdateClient asks for, and, from a folder it is given, the program's version file and
// update package that UpdateClient asks for. It listens on 127.0.0.1 only.
//
//   UpdateServer.exe <server SS.db> <port> [<folder with versions.txt and packages>]
//
//   GET  /SSDBUpdates/GetVersions.ashx   DBMetadata of the server database as JSON
//                                        (DataContractJsonSerializer, as the client reads it)
//   POST /SSDBUpdates/DBHandler.ashx     form "version=<db version>&ids=<T|guid|version,...>"
//                                        (T is D, P or M); answers the update the client reads:
//                                        int 291, int 1, int 3, then for devices, profiles and
//                                        master profiles: int length, the bytes, long CRC
//   GET  /SSEngineUpdates/<file>         a file of the folder (versions.txt, test_versions.txt,
//                                        the update package)
//
// The blobs are DBUtils.RetrieveDevices/RetrieveProfiles/RetrieveMasterProfiles of the server
// database for the versions the client sent, and the version list is made with
// DBUtils.GetDBVersion and the Get*Versions calls, so both follow the database as it is at the
// time of each request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using DBUtils;

namespace UpdateServer
{
    public static class Program
    {
        private const string dbUpdatesPath = "/SSDBUpdates/";
        private const string versionsFileName = "GetVersions.ashx";
        private const string updaterWebService = "DBHandler.ashx";
        private const string engineUpdatesPath = "/SSEngineUpdates/";

        private const int headerSignature = 291;
        private const int versionCurrent = 1;

        private static string serverDatabase;
        private static string filesFolder;

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || args.Length > 3 || !int.TryParse(args[1], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <server SS.db> <port> [<folder with versions.txt and packages>]");
                return 2;
            }

            serverDatabase = Path.GetFullPath(args[0]);
            if (!File.Exists(serverDatabase))
            {
                Console.Error.WriteLine("no database at " + serverDatabase);
                return 1;
            }

            if (args.Length == 3)
            {
                filesFolder = Path.GetFullPath(args[2]);
                if (!Directory.Exists(filesFolder))
                {
                    Console.Error.WriteLine("no folder at " + filesFolder);
                    return 1;
                }
            }

            int dbVersion = DBUtils.DBUtils.GetDBVersion(serverDatabase);

            string prefix = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix + " (database " + serverDatabase + ", version " + dbVersion + ")");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Handle(context);
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string path = request.Url.AbsolutePath;
            int status = 200;
            try
            {
                byte[] body;
                if (string.Equals(path, dbUpdatesPath + versionsFileName, StringComparison.OrdinalIgnoreCase))
                {
                    body = GetVersions();
                    response.ContentType = "application/json; charset=utf-8";
                }
                else if (string.Equals(path, dbUpdatesPath + updaterWebService, StringComparison.OrdinalIgnoreCase))
                {
                    string form;
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        form = reader.ReadToEnd();
                    }
                    body = GetUpdate(form);
                    response.ContentType = "application/octet-stream";
                }
                else if (path.StartsWith(engineUpdatesPath, StringComparison.OrdinalIgnoreCase))
                {
                    body = GetFile(Uri.UnescapeDataString(path.Substring(engineUpdatesPath.Length)));
                    response.ContentType = "application/octet-stream";
                }
                else
                {
                    body = null;
                }

                if (body == null)
                {
                    status = 404;
                    body = new byte[0];
                }
                response.StatusCode = status;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                status = 500;
                Console.Error.WriteLine(ex.ToString());
                try
                {
                    response.StatusCode = status;
                }
                catch (Exception)
                {
                }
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
            Console.WriteLine(request.HttpMethod + " " + path + " " + status);
        }

        private static byte[] GetVersions()
        {
            List<ItemVersion> items = new List<ItemVersion>();
            items.AddRange(DBUtils.DBUtils.GetDeviceVersions(serverDatabase));
            items.AddRange(DBUtils.DBUtils.GetProfileVersions(serverDatabase));
            items.AddRange(DBUtils.DBUtils.GetMasterProfileVersions(serverDatabase));
            DBMetadata metadata = new DBMetadata(DBUtils.DBUtils.GetDBVersion(serverDatabase), items);

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(DBMetadata));
            using (MemoryStream stream = new MemoryStream())
            {
                ser.WriteObject(stream, metadata);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The form is the one DBUpdateClient posts: "version=<its db version>&ids=<its items>",
        /// each item "D|guid|version" (device), "P|guid|version" (profile) or "M|guid|version"
        /// (master profile), separated by commas.
        /// </summary>
        private static byte[] GetUpdate(string form)
        {
            Dictionary<Guid, int> devices = new Dictionary<Guid, int>();
            Dictionary<Guid, int> profiles = new Dictionary<Guid, int>();
            Dictionary<Guid, int> masterProfiles = new Dictionary<Guid, int>();

            string ids = FormValue(form, "ids");
            foreach (string item in ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = item.Split('|');
                if (parts.Length != 3)
                {
                    throw new FormatException("Invalid item: " + item);
                }
                Guid id = new Guid(parts[1]);
                int version = int.Parse(parts[2], CultureInfo.InvariantCulture);
                switch (parts[0])
                {
                    case "D":
                        devices[id] = version;
                        break;
                    case "P":
                        profiles[id] = version;
                        break;
                    case "M":
                        masterProfiles[id] = version;
                        break;
                    default:
                        throw new FormatException("Invalid item type: " + item);
                }
            }

            DBUtils.DBUtils dbu = new DBUtils.DBUtils(serverDatabase);
            List<byte[]> contents = new List<byte[]>();
            contents.Add(dbu.RetrieveDevices(devices));
            contents.Add(dbu.RetrieveProfiles(profiles));
            contents.Add(dbu.RetrieveMasterProfiles(masterProfiles));

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(headerSignature);
                    writer.Write(versionCurrent);
                    writer.Write(contents.Count);
                    foreach (byte[] content in contents)
                    {
                        writer.Write(content.Length);
                        writer.Write(content);
                        writer.Write(ComputeCRC(content));
                    }
                }
                return stream.ToArray();
            }
        }

        private static string FormValue(string form, string name)
        {
            foreach (string pair in form.Split('&'))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                if (key == name)
                {
                    return eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            }
            return "";
        }

        /// <summary>
        /// The check DBUpdateClient.ReadUpdate makes on each blob.
        /// </summary>
        private static long ComputeCRC(byte[] val)
        {
            long crc = 0;
            long q;
            byte c;
            for (int i = 0; i < val.Length; i++)
            {
                c = val[i];
                q = (crc ^ c) & 0x0f;
                crc = (crc >> 4) ^ (q * 0x1081);
                q = (crc ^ (c >> 4)) & 0xf;
                crc = (crc >> 4) ^ (q * 0x1081);
            }
            return crc;
        }

        /// <summary>
        /// A file directly in the folder given on the command line, or null.
        /// </summary>
        private static byte[] GetFile(string name)
        {
            if (filesFolder == null || name.Length == 0 || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name == "." || name == "..")
            {
                return null;
            }
            string file = Path.Combine(filesFolder, name);
            if (!File.Exists(file))
            {
                return null;
            }
            return File.ReadAllBytes(file);
        }
    }
}
