/*
 * Sends HTTP requests to the invoicing and update servers and turns the replies into strings,
 * JObjects, byte arrays or typed objects. Most RestSharp calls follow the same steps: install the
 * process-wide certificate callback, set TLS versions, and use urlhost as the base URL or derive
 * it from the resource through GetDomainPort. They then execute the request and screen the reply
 * with IsBadResponse, returning null on failure. The RepeatExecute family adds retries by
 * recursing with a decreasing count and reports 0 on success and -1 when attempts run out. The
 * HttpWebRequest and Rebex helpers catch every exception and return a failure object or default
 * value instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Rebex.Net;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.Net.Rest
{
    public static class NetHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 获取网络时间
        /// </summary>
        public static DateTime NetworkTime;
        /// <summary>
        /// Returns the raw response body, or null when the reply is missing or IsBadResponse
        /// rejects it; unlike ExecuteReq it neither sets TLS versions nor adds a tenantId header.
        /// </summary>
        public static string ExecuteReqResString(RestRequest request, string urlhost = "")
        {
            // ServicePointManager is process-wide, so this callback replaces any earlier one for
            // every HTTPS connection the program opens afterwards.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(NetHelper.RemoteCertificateValidate);
            string domainUrl;
            string baseUrl = urlhost;
            if (string.IsNullOrEmpty(baseUrl))
            {
                NetHelper.GetDomainPort(request.Resource, out domainUrl);
                baseUrl = domainUrl;
            }
            IRestResponse restResponse = new RestClient(baseUrl).Execute(request);
            if (restResponse == null || NetHelper.IsBadResponse(restResponse))
            {
                NetHelper.logger.Info("IsBadResponse完整日志:" + JsonConvert.SerializeObject(restResponse));
                List<Parameter> parameters = request.Parameters;
                string names = string.Empty;
                // Only parameter names are joined for the error line, e.g. parameters sign and
                // tenantId log as "sign tenantId"; their values are not written.
                parameters.ForEach(delegate (Parameter p)
                {
                    names = names + p.Name + " ";
                });
                NetHelper.logger.Error("网络返回错误：IsBadResponse. " + names.Trim());
                return null;
            }
            return restResponse.Content;
        }

        /// <summary>
        /// Performs a GET and deserializes the whole body into a CommonResponse&lt;T&gt;. Every
        /// failure comes back as Code 9999 rather than an exception. A WebException, which
        /// GetResponse also raises for non-success HTTP statuses, gets a fixed retry message. Any
        /// other exception, such as a JSON parse error, puts its own message in Msg.
        /// </summary>
        public static CommonResponse<T> HttpWebRequestByGet<T>(string url)
        {
            CommonResponse<T> result;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                // Timeout is in milliseconds, so this waits up to 50 seconds.
                httpWebRequest.Timeout = 50000;
                // SignUtils.Sign receives null, as in UpdateKPDll, so neither the URL nor a body
                // is passed in to build the signature.
                httpWebRequest.Headers.Add("sign", SignUtils.Sign(null));
                // Only these two spellings are matched; a URL written with other casing gets no
                // tenantId header.
                if (url.Contains("privateApi") || url.Contains("privateapi"))
                {
                    httpWebRequest.Headers.Set("tenantId", AppConfigHelper.GetInstance().Corpid);
                }
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        result = JsonConvert.DeserializeObject<CommonResponse<T>>(streamReader.ReadToEnd());
                    }
                }
            }
            catch (WebException ex)
            {
                NetHelper.logger.Error(string.Format("HttpWebRequestByPost ex:{0}stacktrace:{1}innerex:{2}", ex.Message + Environment.NewLine, ex.StackTrace + Environment.NewLine, ex.InnerException));
                result = new CommonResponse<T>
                {
                    Code = "9999",
                    Msg = "网络异常，请重试"
                };
            }
            catch (Exception ex)
            {
                result = new CommonResponse<T>
                {
                    Code = "9999",
                    Msg = ex.Message
                };
                NetHelper.logger.Error(result.Msg + "请求接口：" + url);
            }
            return result;
        }

        /// <summary>
        /// Returns true only while the time read from the network is earlier than a fixed cutoff;
        /// because GetNetWorkTime falls back to the local clock, an offline machine is judged by
        /// its own clock.
        /// </summary>
        public static bool ShowNameAuth()
        {
            var date = GetNetWorkTime();
            NetHelper.logger.Info($"获取网络时间：{date}");
            return DateTime.Parse("2023-9-22 00:00") > date;
        }

        /// <summary>
        /// Takes the server's HTTP Date header as the current time, waiting at most 10 seconds. Any
        /// failure, including a response without that header, is logged and answered with
        /// DateTime.Now instead of an exception. DateTime.Parse converts the GMT header value to
        /// local time.
        /// </summary>
        private static DateTime GetNetWorkTime()
        {
            DateTime result;
            try
            {
                var httpWebRequest = (HttpWebRequest)HttpWebRequest.Create("https://portal.example");
                httpWebRequest.Timeout = 10000;
                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    result = DateTime.Parse(httpWebResponse.Headers["Date"].ToString());
                }
            }
            catch (Exception ex)
            {
                NetHelper.logger.Error("GetNetWorkTimekeyResponse.Msg :" + ex.Message);
                result = DateTime.Now;
            }
            return result;
        }

        /// <summary>
        /// Posts para as a UTF-8 JSON body and reads the reply as CommonResponse&lt;T&gt;, using
        /// the same 9999 failure objects as the GET helper. A null para makes GetBytes throw, which
        /// lands in the general catch with that message in Msg.
        /// </summary>
        public static CommonResponse<T> HttpWebRequestByPost<T>(string url, string para)
        {
            CommonResponse<T> result;
            try
            {
                var httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                httpWebRequest.Timeout = 50000;
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                // ContentLength must be the UTF-8 byte count, not the string length; for example,
                // two Chinese characters such as 开票 give 6 bytes here, not 2.
                var bytes = Encoding.UTF8.GetBytes(para);
                httpWebRequest.ContentLength = bytes.Length;
                using (var requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                }
                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (var stream = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        result = JsonConvert.DeserializeObject<CommonResponse<T>>(stream.ReadToEnd());
                    }
                }
            }
            catch (WebException wex)
            {
                NetHelper.logger.Error($"HttpWebRequestByPost ex:{wex.Message + Environment.NewLine}stacktrace:{wex.StackTrace + Environment.NewLine}innerex:{wex.InnerException}");
                result = new CommonResponse<T>
                {
                    Code = "9999",
                    Msg = "网络异常，请重试"
                };
            }
            catch (Exception ex)
            {
                NetHelper.logger.Error($"HttpWebRequestByPost ex:{ex.Message + Environment.NewLine}stacktrace:{ex.StackTrace + Environment.NewLine}innerex:{ex.InnerException}");
                result = new CommonResponse<T>
                {
                    Code = "9999",
                    Msg = ex.Message
                };
            }
            return result;
        }

        /// <summary>
        /// Same POST as HttpWebRequestByPost, but sent through Rebex's HttpRequest with a 20 second
        /// timeout. The body is deserialized straight into T without the CommonResponse envelope.
        /// Every exception is logged and turned into default(T), so a reference-type caller sees
        /// null on failure and cannot tell it apart from a reply that deserialized to null.
        /// </summary>
        public static T HttpWebRequestByPostRebex<T>(string url, string para)
        {
            T result;
            try
            {
                NetHelper.logger.Info("完整的地址为" + url);
                var httpRequest = new HttpRequest(new Uri(url), new HttpRequestCreator());
                httpRequest.Timeout = 20000;
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(para);
                httpRequest.ContentLength = bytes.Length;
                using (var requestStream = httpRequest.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                }
                using (var httpWebResponse = httpRequest.GetResponse())
                {
                    using (var stream = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        result = JsonConvert.DeserializeObject<T>(stream.ReadToEnd());
                    }
                }
            }
            catch (Exception ex)
            {
                NetHelper.logger.Error($"HttpWebRequestByPostRebex ex:{ex.Message}stacktrace:{ex.StackTrace},innerex:{ex.InnerException}");
                return default(T);
            }
            return result;
        }

        /// <summary>
        /// Parses the body as a JSON object and logs the raw content when the result is null.
        /// Content that is valid JSON but not an object makes Json.NET throw, and that exception
        /// leaves this method to the caller.
        /// </summary>
        private static JObject ParseResponseBody(IRestResponse response)
        {
            JObject result = JsonConvert.DeserializeObject<JObject>(response.Content);
            if (result == null)
            {
                logger.Error("ParseResponseBody failed:" + response.Content);
            }
            return result;
        }

        /// <summary>
        /// Marks a reply as failed when it is null, when the transport did not complete (for
        /// example ResponseStatus Error or TimedOut), or when the HTTP status is anything but 200.
        /// Other success statuses, such as 201 or 204, also count as bad.
        /// </summary>
        public static bool IsBadResponse(IRestResponse response)
        {
            bool result;
            if (response == null)
            {
                result = true;
            }
            else
            {
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    NetHelper.LogResponseError(response);
                    result = true;
                }
                else
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        NetHelper.LogResponseError(response);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes status, description, final URI and body on separate lines; it is reached only for
        /// non-null responses.
        /// </summary>
        private static void LogResponseError(IRestResponse response)
        {
            string message = string.Format("StatusCode: {0}, StatusDescription:{1}", response.StatusCode, response.StatusDescription);
            message = message + Environment.NewLine + string.Format("URL: {0}", response.ResponseUri);
            message = message + Environment.NewLine + "错误内容: " + response.Content;
            NetHelper.logger.Error(message);
        }
        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors reports no problem, so a name
        /// mismatch or an untrusted chain makes the connection fail.
        /// </summary>
        static bool RemoteCertificateValidate(
               object sender, X509Certificate cert,
               X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }

        /// <summary>
        /// Resolves the base URL for a resource through NetConfigHelper; if that throws, the error
        /// is logged and strDomain comes back null, which callers pass straight to RestClient.
        /// </summary>
        public static void GetDomainPort(string strUrl, out string strDomain)
        {
            try
            {
                NetConfigHelper.GetDomainPort(strUrl, out strDomain);
            }
            catch (Exception ex)
            {
                NetHelper.logger.Error("Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace
                    + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
                strDomain = null;
            }
        }

        /// <summary>
        /// Sends a RestSharp request and returns its body as a JObject, or null when the reply is
        /// rejected. The base URL is urlhost when given, otherwise derived from the resource. Base
        /// URL plus resource is logged before sending and the body after.
        /// </summary>
        public static JObject ExecuteReq(RestRequest request, string urlhost = "")
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(NetHelper.RemoteCertificateValidate);
            // Set on every call because the TLS setting is global on ServicePointManager.
            TLSVersionHelper.SetTlsVersion();
            if (request.Resource != null)
            {
                // For privateApi resources, the configured Corpid is added as a tenantId header
                // unless a parameter of any type already has that name. A caller-supplied tenantId
                // therefore wins, and RepeatExecute's retries, which reuse the same request
                // object, do not add a second header.
                if (request.Resource.Contains("privateApi") || request.Resource.Contains("privateapi"))
                {
                    bool hasTenantId = false;
                    foreach (Parameter parameter in request.Parameters)
                    {
                        if (parameter.Name == "tenantId")
                        {
                            hasTenantId = true;
                        }
                    }
                    if (!hasTenantId)
                    {
                        request.AddHeader("tenantId", AppConfigHelper.GetInstance().Corpid);
                    }
                }
            }
            string domainUrl;
            string baseUrl = urlhost;
            if (string.IsNullOrEmpty(baseUrl))
            {
                NetHelper.GetDomainPort(request.Resource, out domainUrl);
                baseUrl = domainUrl;
            }
            NetHelper.logger.Info("请求调用" + baseUrl + request.Resource);
            IRestResponse restResponse = new RestClient(baseUrl).Execute(request);
            NetHelper.logger.Info("开票服务器返回数据" + restResponse.Content);
            if (restResponse == null || NetHelper.IsBadResponse(restResponse))
            {
                NetHelper.logger.Info("IsBadResponse完整日志:" + JsonConvert.SerializeObject(restResponse));
                List<Parameter> parameters = request.Parameters;
                string names = string.Empty;
                parameters.ForEach(delegate (Parameter p)
                {
                    names = names + p.Name + " ";
                });
                NetHelper.logger.Error("网络返回错误：IsBadResponse. " + names.Trim());
                return null;
            }
            return NetHelper.ParseResponseBody(restResponse);
        }
        /// <summary>
        /// Executes against urlhost exactly as given, with no resource-based domain lookup and no
        /// tenantId handling, and returns the raw body or null.
        /// </summary>
        public static string ExecuteReqUpdate(RestRequest request, string urlhost = "")
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(NetHelper.RemoteCertificateValidate);
            TLSVersionHelper.SetTlsVersion();
            IRestResponse restResponse = new RestClient(urlhost).Execute(request);
            if (restResponse == null || NetHelper.IsBadResponse(restResponse))
            {
                NetHelper.logger.Info("IsBadResponse完整日志:" + JsonConvert.SerializeObject(restResponse));
                List<Parameter> parameters = request.Parameters;
                string names = string.Empty;
                parameters.ForEach(delegate (Parameter p)
                {
                    names = names + p.Name + " ";
                });
                NetHelper.logger.Error("网络返回错误：IsBadResponse. " + names.Trim());
                return null;
            }
            return restResponse.Content;
        }

        /// <summary>
        /// Follows the same steps as ExecuteReq without the tenantId header, and returns the body
        /// as a string instead of parsing it.
        /// </summary>
        public static string Execute(RestRequest request, string urlhost = "")
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(NetHelper.RemoteCertificateValidate);
            TLSVersionHelper.SetTlsVersion();
            string domainUrl;
            string baseUrl = urlhost;
            if (string.IsNullOrEmpty(baseUrl))
            {
                NetHelper.GetDomainPort(request.Resource, out domainUrl);
                baseUrl = domainUrl;
            }
            NetHelper.logger.Info("请求调用" + baseUrl + request.Resource);
            IRestResponse restResponse = new RestClient(baseUrl).Execute(request);
            NetHelper.logger.Info("开票服务器返回数据" + restResponse.Content);
            if (restResponse == null || NetHelper.IsBadResponse(restResponse))
            {
                NetHelper.logger.Info("IsBadResponse完整日志:" + JsonConvert.SerializeObject(restResponse));
                List<Parameter> parameters = request.Parameters;
                string names = string.Empty;
                parameters.ForEach(delegate (Parameter p)
                {
                    names = names + p.Name + " ";
                });
                NetHelper.logger.Error("网络返回错误：IsBadResponse. " + names.Trim());
                return null;
            }
            return restResponse.Content;
        }

        /// <summary>
        /// Downloads the response bytes from the domain resolved for the resource. Returns null
        /// both for a rejected reply and for an empty body, so the byte RepeatExecute retries a
        /// zero-length download like a failed one.
        /// </summary>
        private static byte[] ExecuteDownloadReq(RestRequest request)
        {
            string domainUrl;
            NetHelper.GetDomainPort(request.Resource, out domainUrl);
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(NetHelper.RemoteCertificateValidate);
            TLSVersionHelper.SetTlsVersion();
            IRestResponse restResponse = new RestClient(domainUrl).Execute(request);
            if (NetHelper.IsBadResponse(restResponse))
            {
                NetHelper.logger.Error("网络返回错误：IsBadResponse");
                return null;
            }
            if (restResponse.RawBytes.Length == 0)
            {
                return null;
            }
            return restResponse.RawBytes;
        }

        /// <summary>
        /// Retries ExecuteReq until the JSON code is 0000, making at most retryTime attempts.
        /// Returns 0 with datas set to the datas field as text (null when that field is absent), or
        /// -1 with datas null. Each failure recurses with retryTime - 1: with the default of 2,
        /// attempts run at 2 and 1, and the call at 0 returns -1. Exceptions, including a body with
        /// no code field, are retried after a one-second pause; a null body or another code is
        /// retried at once.
        /// </summary>
        public static int RepeatExecute(RestRequest request, out string datas, int retryTime = 2, string urlhost = "")
        {
            int result;
            try
            {
                if (retryTime <= 0)
                {
                    datas = null;
                    result = -1;
                }
                else
                {
                    JObject jObject = NetHelper.ExecuteReq(request, urlhost);
                    if (jObject == null)
                    {
                        NetHelper.logger.Warn("SendData responseBody == null");
                        result = NetHelper.RepeatExecute(request, out datas, retryTime - 1, urlhost);
                    }
                    else if (jObject["code"].ToString() != "0000")
                    {
                        NetHelper.logger.Warn("SendData失败，返回内容为" + jObject.ToString());
                        result = NetHelper.RepeatExecute(request, out datas, retryTime - 1, urlhost);
                    }
                    else
                    {
                        datas = jObject["datas"]?.ToString();
                        result = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                NetHelper.logger.Error("NetHelper RepeatExecuteMessage: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
                Thread.Sleep(1000);
                result = NetHelper.RepeatExecute(request, out datas, retryTime - 1, urlhost);
            }
            return result;
        }
        /// <summary>
        /// 购票发票识别
        /// </summary>
        public static int RepeatPreviewExecute(RestRequest request, out string datas, int retryTime = 2, string urlhost = "")
        {
            // Only a null body is retried. A parsed reply returns at once with datas set: 1 when
            // code is 2021 and 0 for every other code, including server error codes. An exception
            // ends the call with -1 and makes no further attempt.
            try
            {
                if (retryTime <= 0)
                {
                    datas = null;
                    return -1;
                }
                JObject responseBody = ExecuteReq(request, urlhost);
                if (null == responseBody)
                {
                    logger.Warn("SendData responseBody == null");
                    return RepeatPreviewExecute(request, out datas, retryTime - 1, urlhost);
                }
                var code = responseBody["code"].ToString();
                datas = responseBody["datas"]?.ToString();
                if (code == "2021")
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error("NetHelper RepeatExecuteMessage: " + ex.Message +
                                           Environment.NewLine + "StackTrace: " + ex.StackTrace +
                                           Environment.NewLine + "InnerException: " + ex.InnerException);
            }
            datas = null;
            return -1;
        }

        /// <summary>
        /// Byte overload: retries ExecuteDownloadReq while it returns null, making at most
        /// retryTime attempts with no pause between them. A return of 0 means datas holds a
        /// non-empty body. Any exception stops the retries and returns -1.
        /// </summary>
        public static int RepeatExecute(RestRequest request, out byte[] datas, int retryTime = 2)
        {
            try
            {
                if (retryTime <= 0)
                {
                    datas = null;
                    return -1;
                }
                datas = NetHelper.ExecuteDownloadReq(request);
                if (datas == null)
                {
                    NetHelper.logger.Warn("SendData responseBody == null");
                    return NetHelper.RepeatExecute(request, out datas, retryTime - 1);
                }
                return 0;
            }
            catch (Exception ex)
            {
                NetHelper.logger.Error("Message: " + ex.Message + " StackTrace: " + ex.StackTrace
                    + " InnerException: " + ex.InnerException?.ToString());
            }
            datas = null;
            return -1;
        }

        /// <summary>
        /// Executes the request against the base URL that AppConfigHelper builds from host and
        /// port, letting RestSharp deserialize the reply as NetReturnStruct. Returns the server
        /// code converted to an int; a string code "0000" converts to 0. A non-numeric code throws
        /// inside the try and becomes -1, as do missing data and any other exception.
        /// </summary>
        public static int Request<T>(string host, string port, RestRequest request, out T returnStruct)
        {
            returnStruct = default(T);
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(NetHelper.RemoteCertificateValidate);
                TLSVersionHelper.SetTlsVersion();
                IRestResponse<NetReturnStruct> restResponse = new RestClient(AppConfigHelper.GetInstance().GetBaseUrl(host, port)).Execute<NetReturnStruct>(request);
                if (restResponse.Data == null || restResponse.Data.Datas == null)
                {
                    NetHelper.logger.Info("服务器返回的数据为 null.");
                    return -1;
                }
                // Datas is turned back into JSON text and parsed again, so T only has to match the
                // shape of the datas part.
                returnStruct = JsonConvert.DeserializeObject<T>(restResponse.Data.Datas.ToString());
                return Convert.ToInt32(restResponse.Data.Code);
            }
            catch (Exception ex)
            {
                NetHelper.logger.Error("Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace
                    + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Uses a fixed host with port "80"; how the two are combined into a URL is decided by
        /// GetBaseUrl.
        /// </summary>
        public static int Request<T>(RestRequest request, out T returnStruct)
        {
            string port = "80";
            return NetHelper.Request<T>("https://invoice.example", port, request, out returnStruct);
        }

        /// <summary>
        /// Calls the fixed-host Request up to nTryCount times back to back and stops at the first
        /// code 0; any other code counts as a failed attempt. An nTryCount of 0 or less makes no
        /// call and returns -1 with returnStruct at its default.
        /// </summary>
        public static int Request<T>(RestRequest request, out T returnStruct, int nTryCount)
        {
            returnStruct = default(T);
            int i = 0;
            while (i < nTryCount)
            {
                int code = NetHelper.Request<T>(request, out returnStruct);
                if (code == 0)
                {
                    return code;
                }
                i++;
            }
            return -1;
        }
    }
}
