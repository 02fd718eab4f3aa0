/*
 * Defines the JSON payload shapes carried inside messages: signing requests and results, generic
 * HTTP request and response descriptions, and type/data pairs for authentication and tokens. The
 * names on the wire come from the JsonProperty attributes, not from the C# property names.
 * HTTPRequestData is the only type with logic. Its url setter splits a full URL into protocol,
 * host, port, path and a query object, and its Protocol and Method setters reject or normalise
 * values. Assigning url therefore overwrites any protocol, host, port or path set earlier.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace peldavik.windows.dzfp.Net.IM.MessageData
{
    /// <summary>
    /// Payload of vat-sign requests. On the wire the text to sign is the "data" field, and it
    /// defaults to an empty string rather than null.
    /// </summary>
    public class SignRequestData
    {
        /// <summary>
        /// 操作标志(0-签名,1-验签)
        /// </summary>
        [JsonProperty("dwFlag")]
        public String dwFlag { get; set; }
        /// <summary>
        /// 待签名原文
        /// </summary>
        [JsonProperty("data")]
        public String dataToBeSigned { get; set; } = string.Empty;

        /// <summary>
        /// 签名算法标识
        /// </summary>
        [JsonProperty("signAlgId")]
        public String signAlgId { get; set; }
    }

    /// <summary>
    /// 对应电子发票开票请求消息体
    /// </summary>
    public class FormRequest : HTTPRequestData<string>
    {
    }

    /// <summary>
    /// Pairs a typed body with a header object. Headers starts as an empty JObject, so callers can
    /// add entries without a null check.
    /// </summary>
    public class ResponseContainer<ResponseBody> {
        /// <summary>
        /// 响应体
        /// </summary>
        [JsonProperty("body")]
        public ResponseBody Body { get; set; }
        /// <summary>
        /// 响应头
        /// </summary>
        [JsonProperty("headers")]
        public JObject Headers { get; set; } = new JObject();
    }

    /// <summary>
    /// HTTP请求数据
    /// </summary>
    /// <typeparam name="RequestBody"></typeparam>
    public class HTTPRequestData<RequestBody>
    {
        /// <summary>
        /// The Protocol setter accepts only these two exact lowercase strings. Uri.Scheme returns
        /// lowercase, which lets values from the url setter through.
        /// </summary>
        public const String PROTOCOL_HTTP = "http";
        public const String PROTOCOL_HTTPS = "https";

        /// <summary>
        /// An untouched request is http on port 80 with path "/". _queryObj stays null until url is
        /// assigned, so Query returns null before that.
        /// </summary>
        private String _protocol = PROTOCOL_HTTP;
        private String _queryString = null;
        private String _url = null;
        private JObject _queryObj;
        /// <summary>
        /// Holds only "GET", "POST", or null until Method is first set.
        /// </summary>
        private String _method;

        /// <summary>
        /// 协议类型(http, https)
        /// </summary>
        [JsonProperty("protocol")]
        public string Protocol
        {
            get
            {
                return _protocol;
            }
            set
            {
                // The comparison is case-sensitive: "HTTPS" or "ftp" is ignored without an error
                // and the previous protocol stays.
                if(value != HTTPRequestData<RequestBody>.PROTOCOL_HTTP && value != HTTPRequestData<RequestBody>.PROTOCOL_HTTPS)
                {
                    return;
                }
                this._protocol = value;
            }
        }
        /// <summary>
        /// 主机(域名或者IP地址, 可以包含端口号, 比如www.baidu.com:8080)
        /// </summary>
        [JsonProperty("host")]
        public string Host { get; set; }
        /// <summary>
        /// 协议, HOST, PORT部分的基地址
        /// </summary>
        [JsonIgnore]
        public string baseUrl
        {
            get
            {
                return Protocol + "://" + Host + ":" + Port;
            }
        }
        /// <summary>
        /// 直接使用完整的URL设置协议, 主机, 端口等信息, 此种方式不需要显示构建报文体的相关字段
        /// </summary>
        [JsonProperty("url")]
        public string url
        {
            get
            {
                return _url;
            }
            set
            {
                // 备份
                var oldProtocol = this.Protocol;
                var oldHost = this.Host;
                var oldPort = this.Port;
                var oldPath = this.Path;
                var oldQueryString = _queryString;
                var oldUrl = _url;

                try
                {
                    // Throws on null, relative or malformed input. The catch below turns every
                    // failure into a restore, so the setter does not throw to its caller.
                    var uri = new Uri(value);
                    // A scheme other than http or https is dropped by the Protocol setter, while
                    // host, port and path are still taken from the URL.
                    this.Protocol = uri.Scheme;
                    this.Host = uri.Host;
                    this.Port = uri.Port;
                    // Percent escapes in the path are decoded here. Query values below are kept as
                    // Uri.Query returns them, still escaped.
                    this.Path = System.Uri.UnescapeDataString(uri.AbsolutePath);
                    // Path is stored without its leading slash, so a bare host URL whose path is
                    // "/" ends with an empty Path.
                    if(this.Path.StartsWith("/"))
                    {
                        this.Path = this.Path.Substring(1);
                    }
                    _queryString = uri.Query;
                    // _url holds Uri's normalised form (for example a lower-cased host), not the
                    // exact string that was assigned.
                    this._url = uri.AbsoluteUri;

                    // A fresh object replaces the previous query, so parameters never carry over
                    // from one url assignment to the next.
                    this._queryObj = new JObject();
                    // 解析query参数
                    if (_queryString.Contains("="))
                    {
                        // Only a query that contains '=' is parsed. Without one, Query stays empty
                        // and _queryString keeps its leading '?'.
                        if (_queryString.StartsWith("?"))
                        {
                            _queryString = _queryString.Substring(1);
                        }
                        var items = _queryString.Split('&');
                        foreach (var item in items)
                        {
                            // Each item must contain '='. An item like "flag" has no token[1] and
                            // throws, and "a=b=c" keeps only "b" as the value.
                            var token = item.Split('=');
                            // JObject.Add throws on a repeated name, so "a=1&a=2" sends the whole
                            // assignment into the catch.
                            _queryObj.Add(token[0], token[1]);
                        }
                    }
                }
                catch (Exception)
                {
                    // 还原
                    this.Protocol = oldProtocol;
                    this.Host = oldHost;
                    this.Port = oldPort;
                    this.Path = oldPath;
                    // Putting back the old _url makes url read exactly as it did before the failed
                    // assignment.
                    this._url = oldUrl;
                    this._queryString = oldQueryString;
                }
            }
        }
        /// <summary>
        /// 端口
        /// </summary>
        [JsonProperty("port")]
        public int Port { get; set; } = 80;
        /// <summary>
        /// 代表发票的域名或者URI
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; } = "/";
        /// <summary>
        /// 请求地址("query": {"fpdm": "", "fphm": ""})
        /// </summary>
        [JsonProperty("query")]
        public JObject Query
        {
            get
            {
                return _queryObj;
            }
        }
        /// <summary>
        /// 请求方式(GET, POST)
        /// </summary>
        [JsonProperty("method")]
        public string Method
        {
            get
            {
                return this._method;
            }
            set
            {
                // Input is trimmed and upper-cased before matching, so " post " becomes "POST".
                // The value must not be null, because Trim is called on it.
                var methodVal = value.Trim().ToUpper();
                switch (methodVal)
                {
                    case "POST":
                        this._method = "POST";
                        break;
                    case "GET":
                        this._method = "GET";
                        break;
                    // Any other verb, such as "PUT" or "DELETE", is stored as GET.
                    default:
                        this._method = "GET";
                        break;
                }
            }
        }
        /// <summary>
        /// 请求头
        /// </summary>
        [JsonProperty("headers")]
        public JObject Headers { get; set; } = new JObject();
        /// <summary>
        /// 请求体
        /// </summary>
        [JsonProperty("body")]
        public RequestBody Body { get; set; }
    }

    /// <summary>
    /// Describes an HTTP result. statusCode reads 404 until it is set, and the body goes on the
    /// wire as "response".
    /// </summary>
    public class HTTPResponseData<ResponseBody>
    {
        /// <summary>
        /// (必填)状态码
        /// </summary>
        [JsonProperty("statusCode")]
        public int statusCode { get; set; } = 404;

        /// <summary>
        /// (必填)状态描述
        /// </summary>
        [JsonProperty("statusDescription")]
        public String statusDescription { get; set; }

        /// <summary>
        /// (选填)HTTP响应头
        /// </summary>
        [JsonProperty("headers")]
        public JObject Headers { get; } = new JObject();

        /// <summary>
        /// (选填)HTTP响应体
        /// </summary>
        [JsonProperty("response")]
        public ResponseBody response { get; set; }
    }

    /// <summary>
    /// 用于封装文本型的HTTP响应体
    /// </summary>
    public class HTTPTextResponse : HTTPResponseData<String>
    {
    }

    /// <summary>
    /// 签名操作返回信息对象
    /// </summary>
    public class SignResponseData
    {
        /// <summary>
        /// 接口返回码,0表示成功 -1出现异常
        /// </summary>
        [JsonProperty("errCode")]
        public int ErrCode { get; set; }

        /// <summary>
        /// 错误信息(SD_GetLastError函数获取失败时该值无效)
        /// </summary>
        [JsonProperty("errMsg")]
        public String ErrMsg { get; set; }

        /// <summary>
        /// 签名结果Base64编码
        /// 该值表示签名数据,使用指定签名算法对长度为dwDataLen的pbDataBuf签名,并进行Base64编码
        /// </summary>
        [JsonProperty("signedResult")]
        public String signedResult { get; set; }
    }

    /// <summary>
    /// Generic type/data pair. The auth request fixes data to a string.
    /// </summary>
    public class VatAuthData<MessageType>
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("data")]
        public MessageType Data { get; set; }
    }

    public class VatAuthRequest : VatAuthData<string>
    {
        
    }

    /// <summary>
    /// 服务器返回消息
    /// </summary>
    public class GetTokenResponse
    {
        [JsonProperty("type")]
        public String Type { get; set; }
        /// <summary>
        /// 最新Token值
        /// </summary>
        [JsonProperty("data")]
        public String Data { get; set; }
        /// <summary>
        /// 返回的错误信息
        /// </summary>
        [JsonProperty("errmsg")]
        public String ErrorMsg { get; set; }
    }
    
    /// <summary>
    /// Has the same wire shape as GetTokenResponse: type, data and errmsg.
    /// </summary>
    public class VatAuthResponse
    {
        [JsonProperty("type")]
        public String Type { get; set; }
        /// <summary>
        /// 最新Token值
        /// </summary>
        [JsonProperty("data")]
        public String Data { get; set; }
        /// <summary>
        /// 返回的错误信息
        /// </summary>
        [JsonProperty("errmsg")]
        public String ErrorMsg { get; set; }
    }

}
