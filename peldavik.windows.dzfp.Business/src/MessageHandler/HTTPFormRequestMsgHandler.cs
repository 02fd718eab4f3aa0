using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using NLog;
using Quobject.SocketIoClientDotNet.Client;
using peldavik.windows.dzfp.Business.IM.MessageHandler;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Business.MessageHandler
{
    /// <summary>
    /// Runs, from this computer, a web request the platform tunnels through the command channel
    /// (http, https, vat-check) and answers with its status, headers and body.
    /// </summary>
    public class HTTPFormRequestMsgHandler : MessageHandler<HTTPFormRequestMsg>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public override void Execute(HTTPFormRequestMsg message, IAck ack)
        {
            var response = new HTTPTextResponse();
            try
            {
                Send(message.Data, response);
            }
            catch (Exception ex)
            {
                logger.Error("转发请求失败：" + ex.Message);
                response.statusCode = 500;
                response.statusDescription = ex.Message;
            }
            if (ack != null)
            {
                new AckProxy(ack).Call(new HTTPTextResponseMsg { Context = message.Context, Data = response });
            }
        }

        private static void Send(FormRequest form, HTTPTextResponse response)
        {
            string url = form.url;
            if (string.IsNullOrEmpty(url))
            {
                url = form.baseUrl + "/" + form.Path.TrimStart('/');
                if (form.Query != null && form.Query.Count > 0)
                {
                    url += "?" + string.Join("&", form.Query.Properties().Select(p => p.Name + "=" + p.Value));
                }
            }
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = form.Method ?? "GET";
            foreach (var header in form.Headers.Properties())
            {
                string value = header.Value.ToString();
                switch (header.Name.ToLower())
                {
                    case "content-type":
                        request.ContentType = value;
                        break;
                    case "accept":
                        request.Accept = value;
                        break;
                    case "user-agent":
                        request.UserAgent = value;
                        break;
                    case "host":
                    case "content-length":
                    case "connection":
                        break;
                    default:
                        request.Headers[header.Name] = value;
                        break;
                }
            }
            if (request.Method == "POST" && form.Body != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(form.Body);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse webResponse;
            try
            {
                webResponse = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                webResponse = (HttpWebResponse)ex.Response;
            }
            using (webResponse)
            {
                response.statusCode = (int)webResponse.StatusCode;
                response.statusDescription = webResponse.StatusDescription;
                foreach (string name in webResponse.Headers.AllKeys)
                {
                    response.Headers[name] = webResponse.Headers[name];
                }
                Encoding encoding = string.IsNullOrEmpty(webResponse.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(webResponse.CharacterSet);
                using (var reader = new StreamReader(webResponse.GetResponseStream(), encoding))
                {
                    response.response = reader.ReadToEnd();
                }
            }
        }
    }
}
