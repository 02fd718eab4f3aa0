using System;
using System.Net;
using System.Text;
using System.Xml;

namespace EVNOLIO {
    /// <summary>
    /// Posts a trip package to the tax bureau's service; the newer form of ZssLd, done in .NET.
    /// Endpoint fields are process-wide and are set by YYTaxDevice.CreateInstance; the address comes
    /// with its scheme (https://host).
    /// </summary>
    internal class NisecSslNet {
        private static string _ip_address;
        private static Int32 _port;
        private static string _service_path;
        internal static string IP_Address { set { _ip_address = value; } }
        internal static Int32 Port { set { _port = value; } }
        internal static string Service_Path { set { _service_path = value; } }

        /// <summary>
        /// Returns the reply's business content decoded from Base64 and GBK; a content that is a
        /// root envelope is decoded once more from its context.
        /// </summary>
        internal static string PostFileWrapper(string certPassword, string tripPackage) {
            return Post(tripPackage, 60);
        }

        /// <summary>
        /// The download of red-letter forms may carry many forms, so it waits longer.
        /// </summary>
        internal static string PostFileWrapper_DownloadXXB(string certPassword, string tripPackage) {
            return Post(tripPackage, 180);
        }

        private static string Post(string tripPackage, int timeoutSeconds) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}:{1}{2}", _ip_address, _port, _service_path));
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Timeout = timeoutSeconds * 1000;
            byte[] body = Encoding.UTF8.GetBytes(tripPackage);
            using (var stream = request.GetRequestStream()) {
                stream.Write(body, 0, body.Length);
            }
            string reply;
            using (WebResponse response = request.GetResponse())
            using (var reader = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                reply = reader.ReadToEnd();
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(reply);
            string content = Encoding.GetEncoding("GBK").GetString(Convert.FromBase64String(doc.SelectSingleNode("tripPackage/businessContent").InnerText));
            XmlDocument contentDoc = new XmlDocument();
            contentDoc.LoadXml(content);
            XmlNode context = contentDoc.SelectSingleNode("root/context");
            if (context != null) {
                return Encoding.GetEncoding("GBK").GetString(Convert.FromBase64String(context.InnerText));
            }
            return content;
        }
    }
}
