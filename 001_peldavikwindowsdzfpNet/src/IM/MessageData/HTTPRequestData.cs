using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using peldavik.windows.dzfp.Net.MQ;

namespace peldavik.windows.dzfp.Net.IM.MessageData
{
    /// <summary>
    /// A web request sent over the channel, to be forwarded by the client. Setting url also fills
    /// protocol, host, port, path and query.
    /// </summary>
    public class HTTPRequestData<RequestBody>
    {
        public const string PROTOCOL_HTTP = "http";
        public const string PROTOCOL_HTTPS = "https";
        private string _queryString;
        private string _url;
        private JObject _queryObj;
        private string _method;

        [JsonProperty("protocol")]
        public string Protocol
        {
            get
            {
                return _protocol;
            }
            set
            {
                // Any other scheme is ignored and the previous value, "http" by default, stays.
                if (value != PROTOCOL_HTTP && value != PROTOCOL_HTTPS) return;
                this._protocol = value;
            }
        }

        [JsonProperty("host")]
        public string Host { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; } = 80;


        [JsonIgnore]
        public string baseUrl { get { return Protocol + "://" + Host + ":" + Port; } }

        [JsonProperty("path")]
        public string Path { get; set; } = "/";


        [JsonProperty("url")]
        public string url
        {
            get { return _url; }
            // JSON order matters: a later protocol, host, port or path property overwrites what
            // url derived.
            set
            {
                string protocol = this.Protocol;
                string host = this.Host;
                int port = this.Port;
                string path = this.Path;
                string query = this._queryString;
                string url = this._url;

                try
                {
                    // A relative or invalid url throws here and all fields are restored.
                    var uri = new Uri(value);
                    Protocol = uri.Scheme;
                    Host = uri.Host;
                    Port = uri.Port;
                    this.Path = Uri.UnescapeDataString(uri.AbsolutePath);
                    if (this.Path.StartsWith("/"))
                    {
                        this.Path = this.Path.Substring(1);
                    }
                    this._queryString = uri.Query;
                    this._url = uri.AbsoluteUri;

                    this._queryObj = new JObject();
                    if (this._queryString.Contains("="))
                    {
                        if (this._queryString.StartsWith("?"))
                        {
                            this._queryString = this._queryString.Substring(1);
                        }
                        var arr = _queryString.Split(new char[] { '&' });
                        foreach (var e in arr)
                        {
                            // A pair without "=" throws on kv[1], and a repeated key throws on
                            // Add; either one makes the whole url roll back.
                            var kv = e.Split(new char[] { '=' });
                            this._queryObj.Add(kv[0], kv[1]);
                        }
                    }
                }
                catch(Exception)
                {
                    Protocol = protocol;
                    Host= host;
                    Port= port;
                    Path= path;
                    // _queryObj is not restored, so it may keep pairs added before the failure.
                    _url= url;
                    _queryString= query;
                }
            }
        }

        [JsonProperty("query")]
        public JObject Query { get { return _queryObj; } }

        [JsonProperty("method")]
        public string Method
        {
            get
            {
                return _method;
            }
            // Anything but POST, including PUT or DELETE, becomes GET; a null value throws on
            // Trim.
            set
            {
                switch (value.Trim().ToUpper())
                {
                    case "POST":
                        _method = "POST";
                        break;
                    case "GET":
                        _method = "GET";
                        break;
                    default:
                        _method = "GET";
                        break;

                }
            }
        }

        [JsonProperty("headers")]
        public JObject Headers { get; set; } = new JObject();

        private string _protocol = "http"; //存储下数据

        [JsonProperty("body")]
        public RequestBody Body { get; set; }
    }

   

}
