/*
 * Sends requests to a remote XML-over-HTTP service to register a user, read a user's settings and
 * request or activate a service key. Each public request method builds a Request document with
 * CreateRootNode, which adds the type, login name and password attributes, then adds its own
 * attributes or UserInfo child elements and hands the document to SendRequest. SendRequest
 * Base64-encodes and POSTs the XML, parses the reply and turns its Response/@code attribute into a
 * RensposeCode. UserInfo converts in both directions between its two properties and the
 * integer-keyed string pairs carried in UserInfo elements. Network, parsing and code-conversion
 * failures inside SendRequest are logged and returned as UnexpectedError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Net;
using System.IO;
using System.Windows;
using SSEWebCommon;


namespace SSEWebClnt
{
    public class UserInfo
    {
        /// <summary>
        /// Integer keys written to and read from the key attribute of UserInfo elements.
        /// </summary>
        const int VoiceComponentKey = 1;
        const int NuanceApiKey = 2;

        public bool VoiceComponentOn { get; set; }
        public string NuanceApiCode { get; set; }

        public UserInfo()
        {
            ResetValues();
        }

        private void ResetValues()
        {
            VoiceComponentOn = false;
            NuanceApiCode = string.Empty;
        }

        /// <summary>
        /// Starts from the defaults, so any key absent from dbValues resets its property; unknown
        /// keys are ignored, and only the exact value "1" turns the flag on.
        /// </summary>
        public void ParseDbData(Dictionary<int, string> dbValues)
        {
            ResetValues(); 
            foreach (KeyValuePair<int, string> kvp in dbValues)
            {
                if (kvp.Key == VoiceComponentKey)
                {
                    VoiceComponentOn = kvp.Value == "1";
                }
                else if (kvp.Key == NuanceApiKey)
                {
                    NuanceApiCode = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Clears the caller's dictionary first so it holds only these pairs; the API code pair is
        /// left out when the code is empty, so the defaults give just {1: "0"}.
        /// </summary>
        public void GetValuesForDb(Dictionary<int, string> dbValues)
        {
            dbValues.Clear();
            dbValues.Add(VoiceComponentKey, VoiceComponentOn ? "1" : "0");
            if (NuanceApiCode.Length > 0)
            {
                dbValues.Add(NuanceApiKey, NuanceApiCode);
            }
        }
    }

    public class SSEWebSrvConnector
    {
        /// <summary>
        /// Uses the SSEWebClnt.ConnectionUrl app setting when present and the built-in address
        /// otherwise.
        /// </summary>
        static string ConnectionUrl { get { return System.Configuration.ConfigurationManager.AppSettings["SSEWebClnt.ConnectionUrl"] ?? "http://voice-server.example/Server/externalhandler.ashx"; } }


        public static Constants.RensposeCode RegisterUser(string loginName, string firstName, string lastName, string email, string password, UserInfo userInfo)
        {
            XmlDocument doc = new XmlDocument();
            // CreateRootNode has to run first on the fresh document, since it appends the XML
            // declaration and the root element that later attributes and children go on.
            XmlNode root = CreateRootNode(doc, loginName, password, "register_user");
            AppendAttribute(doc, root, "first_name", firstName);
            AppendAttribute(doc, root, "last_name", lastName);
            AppendAttribute(doc, root, "email", email);
            if (userInfo != null)
            {
                Dictionary<int, string> allVals = new Dictionary<int, string>();
                userInfo.GetValuesForDb(allVals);
                // One UserInfo child per pair; for example, flag on and code "abc" give two
                // elements, key="1" val="1" and key="2" val="abc".
                foreach (KeyValuePair<int, string> kvp in allVals)
                {
                    XmlNode userInfoNode = AddNode(doc, root, "UserInfo");
                    AppendAttribute(doc, userInfoNode, "key", kvp.Key.ToString());
                    AppendAttribute(doc, userInfoNode, "val", kvp.Value);
                }
            }

            XmlDocument outDoc;
            // Only the status code is passed back; nothing is read from the reply here.
            Constants.RensposeCode rez = SendRequest(doc, out outDoc);

            if (rez != Constants.RensposeCode.Success)
            {
                return rez;
            }

            return rez;
        }

        public static Constants.RensposeCode GetUserInfo(string loginName, string password, UserInfo usrInfo)
        {
            XmlDocument doc = new XmlDocument();
            CreateRootNode(doc, loginName, password, "get_user_info");

            XmlDocument outDoc;
            Constants.RensposeCode rez = SendRequest(doc, out outDoc);

            if (rez != Constants.RensposeCode.Success)
            {
                return rez;
            }

            // Each UserInfo element in the reply must carry an integer key and a val; a missing
            // attribute, a non-integer key or a repeated key throws here, outside SendRequest's
            // catch, so the exception reaches the caller.
            XmlNodeList nodeUserInfo = outDoc.SelectNodes("//Response/UserInfo");
            Dictionary<int, string> dbVals = new Dictionary<int, string>();
            if (nodeUserInfo!=null)
            {
                foreach (XmlNode n in nodeUserInfo)
                {
                    int key = Convert.ToInt32(n.Attributes["key"].Value);
                    string val = n.Attributes["val"].Value;
                    dbVals.Add(key, val);
                }
            }

            // usrInfo must not be null; it is only overwritten on success and left untouched on
            // any failure code.
            usrInfo.ParseDbData(dbVals);
            return rez;
        }


        public static Constants.RensposeCode RequestNuanceKey(string loginName, string password)
        {
            XmlDocument doc = new XmlDocument();
            CreateRootNode(doc, loginName, password, "request_nuance_key");

            XmlDocument outDoc;
            Constants.RensposeCode rez = SendRequest(doc, out outDoc);

            if (rez != Constants.RensposeCode.Success)
            {
                return rez;
            }
            return rez;
        }

        public static Constants.RensposeCode ActivateNuanceKey(string loginName, string password, string nuanceKey)
        {
            XmlDocument doc = new XmlDocument();
            // The service key travels as the key attribute on the root element.
            XmlNode root = CreateRootNode(doc, loginName, password, "activate_nuance_key");
            AppendAttribute(doc, root, "key", nuanceKey);

            XmlDocument outDoc;
            Constants.RensposeCode rez = SendRequest(doc, out outDoc);

            if (rez != Constants.RensposeCode.Success)
            {
                return rez;
            }
            return rez;
        }


        public static bool CheckNuanceApiKey(string loginName, string password, string nuanceApiKey)
        {
            // Null or empty keys return false without contacting the server.
            if (nuanceApiKey == null)
            {
                return false;
            }

            if (nuanceApiKey == string.Empty)
            {
                return false;
            }

            // The key value itself is not sent; past the checks above, the result depends only on
            // whether get_user_info succeeds for this login.
            UserInfo uInfo = new UserInfo();
            Constants.RensposeCode rez = GetUserInfo(loginName, password, uInfo);
            if(rez != Constants.RensposeCode.Success)
            {
                return false;
            }
            return true;
        }

        private static void AppendAttribute(XmlDocument document, XmlNode node, string name, string value)
        {
            XmlAttribute attrib = document.CreateAttribute(name);
            attrib.Value = value;
            node.Attributes.Append(attrib);
        }

        private static XmlNode CreateRootNode(XmlDocument document, string loginName, string pass, string reqType)
        {
            // A processing instruction named xml acts as the declaration, and it is included in
            // OuterXml when the request is sent.
            XmlProcessingInstruction pi = document.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
            document.AppendChild(pi);

            XmlElement root = document.CreateElement("Request");
            document.AppendChild(root);

            AppendAttribute(document, root, "type", reqType);
            AppendAttribute(document, root, "login_name", loginName);
            AppendAttribute(document, root, "pass", pass);

            return root;
        }

        private static XmlNode AddNode(XmlDocument document, XmlNode parentNode, string nodeName)
        {
            XmlElement node = document.CreateElement(nodeName);
            parentNode.AppendChild(node);
            return node;
        }

        private static Constants.RensposeCode SendRequest(XmlDocument reqDoc, out XmlDocument resDoc)
        {
            resDoc = null;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConnectionUrl);

            // The body is the Base64 text of the UTF-8 XML, sent as bytes of that text; for
            // example "<a/>" (4 bytes) becomes 8 Base64 characters, so ContentLength is 8.
            byte[] docBytes = ASCIIEncoding.UTF8.GetBytes(reqDoc.OuterXml);
            string docBytesb64 = Convert.ToBase64String(docBytes);
            docBytes = ASCIIEncoding.UTF8.GetBytes(docBytesb64);


            request.KeepAlive = false;
            request.Method = "POST";
            // The timeout is 10000 milliseconds, that is 10 seconds, and covers both
            // GetRequestStream and GetResponse.
            request.Timeout = 10000;
            request.ContentType = "text/xml";
            request.ContentLength = docBytes.GetLength(0);
            try
            {
                using (Stream reqStrm = request.GetRequestStream())
                {
                    reqStrm.Write(docBytes, 0, docBytes.GetLength(0));
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream respStrm = response.GetResponseStream())
                    {
                        resDoc = new XmlDocument();
                        // With no resolver, loading the reply does not fetch external resources
                        // such as DTDs.
                        resDoc.XmlResolver = null;
                        string sb64;
                        using (StreamReader reader = new StreamReader(respStrm, Encoding.UTF8))
                        {
                            sb64 = reader.ReadToEnd();
                        }
                        // The reply body is parsed as plain UTF-8 XML, not Base64-decoded.
                        resDoc.LoadXml(sb64);

                        // A reply without Response/@code leaves nodeResCode null and ends in the
                        // catch as UnexpectedError; an integer outside the enum is cast as is, so
                        // code 9 comes back as (RensposeCode)9.
                        XmlNode nodeResCode = resDoc.SelectSingleNode("//Response/@code");
                        int intNum = Convert.ToInt32(nodeResCode.Value);

                        return (Constants.RensposeCode)(intNum);
                    }
                }
            }
            catch(System.Exception ex)
            {
                // GetResponse throws WebException for HTTP error statuses, so those replies also
                // end here as UnexpectedError.
                Utilities.LogWriter.LogSystem(ex.ToString());
                return Constants.RensposeCode.UnexpectedError;
            }
        }
    }
}
