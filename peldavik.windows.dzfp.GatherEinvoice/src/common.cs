/*
 * Provides the client's HTTP plumbing: it builds RestSharp requests for endpoint paths looked up
 * by key in the AppConfigHelper NetAddr table, usually adds a SignUtils.Sign() header, and sends
 * them through NetHelper. PrivateApi holds most of this work: it reports device status and tokens,
 * uploads collected invoice data in batches, and fetches version strings, keys and settings. Most
 * of its methods log exceptions and return null, "", false or default, while
 * NetTaxAddressUtils.GetTaxAddress, PrivateApi.GetTaxAddress, GatherFail and SendToken let
 * exceptions reach the caller. The shared state is the AppConfigHelper singleton (nsrsbh, corpid,
 * tokens, base URLs) and the device returned by AbstractTaxDevice.GetTaxDevice. Callers treat a
 * return of 0 from NetHelper's repeat-execute helpers as success. Two DataRow comparers match rows
 * on three columns each.
 */
using Hxzt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Common.Text;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Contract.Models.GetTokenModel;
using peldavik.windows.dzfp.Contract.Models.PreviewFPMdoel;
using peldavik.windows.dzfp.Net.Rest;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.GatherEinvoice
{
    /// <summary>
    /// Holds two encoding labels in different shapes: GBK is written as a full "charset="
    /// parameter, while UTF8 is a bare encoding name.
    /// </summary>
    internal sealed class ContentType
    {
        public static readonly string GBK = "charset=gbk";
        public static readonly string UTF8 = "UTF-8";
    }
    public static class GatherEinvoiceHelper
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Lock object for GetBConnection, so that the device query, the MachineNumber write and
        /// the nsrsbh check run as one step across threads.
        /// </summary>
        private static object _lockCryptCtl = new object();

        /// <summary>
        /// Returns true only when the current tax device's Nsrsbh matches the argument, ignoring
        /// case under the current culture. As a side effect it stores the device's TaxDeviceID into
        /// the config's MachineNumber.
        /// </summary>
        public static bool GetBConnection(string nsrsbh)
        {
            lock (_lockCryptCtl)
            {
                // Called before the device is read; its return value is discarded, so only its
                // side effects matter here.
                YYDeviceInfo.GetDeviceName();
                AppConfigHelper.GetInstance().MachineNumber = AbstractTaxDevice.GetTaxDevice().TaxDeviceID;
                if (AbstractTaxDevice.GetTaxDevice().Nsrsbh.Equals(nsrsbh, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
                return false;
            }
             
        }
        /// <summary>
        /// The lookbehind for "(" and the lookahead for ")" leave the parentheses out of the match,
        /// and ".*" is greedy. On "cb({\"a\":1})" the match is {"a":1}, which spans from the first
        /// "(" to the last ")" on one line, because "." does not cross newlines.
        /// </summary>
        private const string RESPONSE_PATTERN = @"(?<=\()(.*)(?=\))";

        /// <summary>
        /// Returns only the name, not the full path, of the first directory entry (file or folder)
        /// whose name matches the pattern. It returns null when no entry matches or the directory
        /// is missing.
        /// </summary>
        private static string FindFile(string strPath, string strRegex)
        {

            DirectoryInfo dir = new DirectoryInfo(strPath);
            Regex reg = new Regex(strRegex);

            FileSystemInfo[] fsinfos;
            // Only DirectoryNotFoundException is caught here; any other enumeration error
            // propagates to the caller.
            try
            {
                fsinfos = dir.GetFileSystemInfos();
            }
            catch (DirectoryNotFoundException exc)
            {
                logger.Error("GatherEinvoiceHelper findFile failedMessage: " + exc.Message + Environment.NewLine + "StackTrace: " + exc.StackTrace + Environment.NewLine + "InnerException: " + exc.InnerException);
                return null;
            }
            foreach (FileSystemInfo fsinfo in fsinfos)
            {

                // IsMatch is unanchored, so a pattern matches anywhere inside the name unless it
                // carries its own ^ and $.
                if (reg.IsMatch(fsinfo.Name))
                {
                    logger.Info("数据库目录文件" + fsinfo.Name);
                    return fsinfo.Name;
                }
            }
            logger.Error(string.Format("未找到匹配模式串:{0}的文件或文件夹", strRegex));
            return null;
        }
        
    }

    public static class NetTaxAddressUtils
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds the URL from the prefix that NetHelper.GetDomainPort fills in from the configured
        /// path, then "/", the same path and nsrsbh as a query string, and returns the Datas field
        /// of the reply. Failures are logged and then rethrown.
        /// </summary>
        public static string GetTaxAddress(string nsrsbh)
        {
            try
            {
                string prefixUrl;
                NetHelper.GetDomainPort(AppConfigHelper.GetInstance().NetAddr["GetTaxAddress"].Url, out prefixUrl);
                var result = NetHelper.HttpWebRequestByGet<string>(prefixUrl + "/" + AppConfigHelper.GetInstance().NetAddr["GetTaxAddress"].Url + "?nsrsbh=" + nsrsbh);
                return result.Datas;
            }
            catch (Exception e)
            {
                logger.Info("获取税局地址失败" + e.Message);
                throw e;
            }
        }

    }
    public class PrivateApi
    {
        /// <summary>
        /// Status codes compared against AssisConn.status in ExistConn.
        /// </summary>
        public const int CONNECTED = 10;
        public const int UNCONNECTED = 20;
        /// <summary>
        /// Maximum number of invoice records sent in one upload request by SendEinvoiceDatas.
        /// </summary>
        private const int BATCHNUM = 50;
        /// <summary>
        /// Passed as the repeat-count argument to every NetHelper.RepeatExecute and
        /// RepeatPreviewExecute call in this class.
        /// </summary>
        private const int REPEATTIME = 2;

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Produces the MD5 of the UTF-8 bytes of the input as a lowercase hex string; the MD5
        /// instance is disposed after use.
        /// </summary>
        private static string GetMd5(string requestdatas)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                return GetMd5Hash(md5Hash, requestdatas);
            }
        }

        private static string GetMd5Hash(MD5 md5Hash, string input)
        {

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" keeps the leading zero, so byte 10 becomes "0a" and the 16-byte digest
                // always yields 32 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Returns the raw response body whether or not RepeatExecute reports success (only the log
        /// line differs), and returns null if an exception is thrown.
        /// </summary>
        public static string GetPreviewStatus()
        {
            try
            {
                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["getFpdmServiceExist"].Url, Method.GET);
                request.AddHeader("zuul-corpid", AppConfigHelper.GetInstance().Corpid);
                request.AddHeader("sign", SignUtils.Sign());
                var resultJson = "";
                int ret = NetHelper.RepeatExecute(request, out resultJson, REPEATTIME);
                if (ret != 0)
                {
                    logger.Info("获取发票代码版本号推送服务失败");
                    return resultJson;
                }
                logger.Info("启动服务版本状态为：" + resultJson);
                return resultJson;
            }
            catch (Exception e)
            {
                logger.Error("GetPreviewService Exception:Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
            }
            return null;
        }

        /// <summary>
        /// Posts the serialized previewResult as a JSON body. The response text is returned only
        /// when RepeatPreviewExecute returns 1; any other code returns "", and an exception returns
        /// null.
        /// </summary>
        public static string SendPreviewInfo(PreviewTransferResult previewResult)
        {

            try
            {

                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["sendFpdmInfo"].Url, Method.POST);

                var body = JsonConvert.SerializeObject(previewResult);
                request.AddHeader("zuul-corpid", AppConfigHelper.GetInstance().Corpid);
                request.AddHeader("sign", SignUtils.Sign());
                request.AddParameter("application/json", body, ParameterType.RequestBody);

                var resultJson = "";
                int ret = NetHelper.RepeatPreviewExecute(request, out resultJson, REPEATTIME);
                if (ret != 0)
                {
                    logger.Info("获取发票代码版本号推送服务失败");
                }
                // The failure log above fires for every nonzero code, including 1, yet 1 is the
                // only code whose body is handed back; a return of 0 yields "".
                if (ret == 1)
                {
                    return resultJson;
                }
                return "";
            }
            catch (Exception e)
            {
                logger.Error("GetPreviewService Exception:Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
            }
            return null;
        }

        /// <summary>
        /// Posts the connection list and scans the returned list in order. The first entry whose
        /// status equals CONNECTED supplies clientip and gives true. If none does, clientip is ""
        /// and the result is false.
        /// </summary>
        public static bool ExistConn(List<AssisConn> assisConns, out string clientip)
        {
            //循环查询辅助采集连接状态,如果存在一个可用连接
            try
            {
                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["ExistConn"].Url, Method.POST);
                var body = JsonConvert.SerializeObject(assisConns);
                request.AddHeader("zuul-corpid", AppConfigHelper.GetInstance().Corpid);
                request.AddQueryParameter("token", AppConfigHelper.GetInstance().Token);
                request.AddParameter("application/json", body, ParameterType.RequestBody);

                // A null or unparsable response makes the foreach or the deserializer throw, which
                // lands in the catch and yields false with an empty clientip.
                var conns = JsonConvert.DeserializeObject<List<AssisConn>>(NetHelper.Execute(request));
                foreach (var conn in conns)
                {
                    if (conn.status == CONNECTED)
                    {
                        clientip = conn.ipclient;
                        return true;
                    }
                }
                clientip = "";
                return false;
            }
            catch (Exception e)
            {
                logger.Error("GetSocketConnect Exception:Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
                clientip = "";
                return false;
            }
        }

        /// <summary>
        /// Sends the failure notice and ignores both the response and the return code; it has no
        /// try block, so exceptions reach the caller.
        /// </summary>
        public static void GatherFail(string gatherSerial)
        {
            var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["gatherFailUrl"].Url, Method.GET);
            request.AddParameter("gatherSerial", gatherSerial);
            request.AddHeader("sign", SignUtils.Sign());
            var resultJson = "";
            NetHelper.RepeatExecute(request, out resultJson, REPEATTIME);
        }


        /// <summary>
        /// Same request as NetTaxAddressUtils.GetTaxAddress, with the full URL and the returned
        /// address also logged. Errors are logged and rethrown.
        /// </summary>
        public static string GetTaxAddress(string nsrsbh)
        {
            try
            {
                string prefixUrl;
                NetHelper.GetDomainPort(AppConfigHelper.GetInstance().NetAddr["GetTaxAddress"].Url, out prefixUrl);
                var url = prefixUrl + "/" + AppConfigHelper.GetInstance().NetAddr["GetTaxAddress"].Url + "?nsrsbh=" + nsrsbh;
                logger.Info("请求获取税局的url为" + url);
                var result = NetHelper.HttpWebRequestByGet<string>(url);
                logger.Info("获取到的税局地址为" + result.Datas);
                return result.Datas;
            }
            catch (Exception e)
            {
                logger.Info("获取税局地址失败" + e.Message);
                throw e;
            }
        }
        /// <summary>
        /// Maps the response body to a flag. An empty body, the exact body "mq", or an exception
        /// all give "N"; any other body gives "Y". For example, a body of "socket" yields "Y".
        /// </summary>
        public static string GetCommuType(string nsrsbh)
        {
            try
            {
                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["GetCommuType"].Url + "/" + nsrsbh, Method.GET);
                request.AddQueryParameter("token", AppConfigHelper.GetInstance().Token);      
                var resultJson =  NetHelper.Execute(request);
                logger.Info("GetCommuType："+ resultJson);
                if(string.IsNullOrEmpty(resultJson))
                {
                    return "N";
                }
                if(resultJson=="mq")
                {
                    return "N";
                }
                else
                {
                    return "Y";
                }
            }
            catch (Exception e)
            {
                logger.Error("GetYmbb Exception:Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
              
            }
            return "N";
        }

        /// <summary>
        /// The nsrsbh query parameter is added even when left at its default of "". The body is
        /// returned whatever RepeatExecute reports, and null only on an exception.
        /// </summary>
        public static string GetYmbb(string nsrsbh="")
        {
            try
            {
                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["ymbbGetUrl"].Url, Method.GET);
                request.AddHeader("sign", SignUtils.Sign());
                request.AddQueryParameter("nsrsbh", nsrsbh);
                var resultJson = "";
                int ret = NetHelper.RepeatExecute(request, out resultJson, REPEATTIME);
                if (ret != 0)
                {
                    logger.Info("获取抵扣平台版本号失败");
                }
                else
                {
                    logger.Info("抵扣平台版本号：" + resultJson);
                }
                return resultJson;
            }
            catch (Exception e)
            {
                logger.Error("GetYmbb Exception:Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
            }
            return null;
        }

        /// <summary>
        /// The target URL is Base64-encoded through TextUtil and sent as the urlBase64 query value.
        /// The reply is converted to SignKeyResult; a null reply or a failed conversion ends in the
        /// catch and returns null.
        /// </summary>
        public static SignKeyResult GetTaxSignKey(string url)
        {

            try
            {
                string urlBase64 = TextUtil.Base64Encode(url);
                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["GetSignKsy"].Url, Method.GET);
                request.AddQueryParameter("urlBase64", urlBase64);
                request.AddHeader("sign", SignUtils.Sign());
                return NetHelper.ExecuteReq(request).ToObject<SignKeyResult>();
            }
            catch (Exception e)
            {
                logger.Error("GetTaxSignKey Exception:Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
                
            }
            return null;
        }

        /// <summary>
        /// The request has no resource path of its own; updateUrl is passed to ExecuteReq as the
        /// base. The caller must supply a non-null updateResponse, whose datas is filled only when
        /// true is returned.
        /// </summary>
        public static bool RequestUpdate(string version, string updateUrl, UpdateResponseInfo updateResponse)
        {
            try
            {

                var request = new RestRequest(Method.POST);
                request.AddHeader("sign", SignUtils.Sign());
        
                request.AddHeader("Content-Type", "application/json");

                // The body always carries uid "1".
                var updateRequest = new UpdateRequestInfo
                {
                    uid = "1"
                };
                var body = JsonConvert.SerializeObject(updateRequest);
                request.AddParameter("application/json", body, ParameterType.RequestBody);
               

                var reply = NetHelper.ExecuteReq(request, updateUrl);
                if (reply != null)
                {
                    logger.Info(reply);
                    var updateInfo = JsonConvert.DeserializeObject<UpdateResponseInfo>(reply.ToString());
                    if (updateInfo.datas != null)
                    {
                        // Version compares each component as a number, so server "1.2.10" beats
                        // current "1.2.9", where a string comparison would not. A string with
                        // fewer than two components, such as "1", throws and leads to false
                        // through the catch.
                        Version serverVersion = new Version(updateInfo.datas.softwareVersion);
                        Version currentVersion = new Version(version);
                        if (serverVersion > currentVersion)
                        {
                            updateResponse.datas = updateInfo.datas;
                            return true;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                logger.Error(e.Message);
                return false;
            }

            return false;
        }

        /// <summary>
        /// The try body returns true directly, so the catch branch is never reached and the method
        /// always returns true.
        /// </summary>
        public static bool IsRealTimeClient()
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                logger.Error("IsRealTimeClient Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
                return false;
            }

        }
        /// <summary>
        /// Returns true when the result is null or its Code is empty, and also when Code is "0000"
        /// with Datas equal to "dppt". Any other "0000" reply, and any other non-empty code,
        /// returns false.
        /// </summary>
        public static bool IsTokenExpired()
        {
            string url = AppConfigHelper.GetInstance().NetAddr["checkTokenExpireUrl"].Url;
            var parameters = new Dictionary<string, object>
            {
                { 
                    "nsrsbh",AppConfigHelper.GetInstance().Setting.Nsrsbh
                }
            };
            // PrivateGetDatas swallows request and parse errors and returns null for this class
            // type, so a failed call counts as expired through the first check below.
            TokenstatusResult result = PrivateGetDatas<TokenstatusResult>(Path.Combine(AppConfigHelper.GetInstance().GetBaseUrl(), url), parameters);
            if (result == null || string.IsNullOrEmpty(result.Code))
            {
                return true;
            }
            if (result.Code == "0000")
            {
                if (result.Datas == "dppt")
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Posts cert (the configured Nsrsbh), ts, script and serverRandom as JSON. The body is
        /// returned even when RepeatExecute reports failure; null is returned only on an exception.
        /// </summary>
        public static string publickey(string ts,string script,string serverRandom)
        {
            try
            {
                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["publickeyUrl"].Url, Method.POST);
                
                publicKeyRequestBody  requestBody = new publicKeyRequestBody
                {
                    cert = AppConfigHelper.GetInstance().Setting.Nsrsbh,
                    ts = ts,
                    script = script,
                    serverRandom = serverRandom
                };

                var body = JsonConvert.SerializeObject(requestBody);

                logger.Info("获取publickey" + body);
                request.AddHeader("sign", SignUtils.Sign());
                

                request.AddParameter("application/json", body, ParameterType.RequestBody);
                var resultJson = "";
                var ret = NetHelper.RepeatExecute(request,out resultJson, REPEATTIME);
                if (ret != 0)
                {
                    logger.Info("发送税盘连接状态失败：SendMechStatus ret != 0");
                }
                return resultJson;
            }
            catch (Exception e)
            {
                logger.Error("GetYmbb Exception:Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
            }
            return null;
        }
        /// <summary>
        /// Does nothing when no AuthToken is set. Otherwise it sends nsrsbh and the token to a
        /// fixed relative path on the VerfyUrl domain. Failures are only logged, and the local
        /// AuthToken is left as it is.
        /// </summary>
        public static void RemoveToken()
        {

            try
            {
                if (string.IsNullOrEmpty(AppConfigHelper.GetInstance().AuthToken))
                {
                    return;
                }
                var request = new RestRequest("clientstate/privateApi/clientstatus/removeMechToken", Method.GET);
                var nsrsbh = AppConfigHelper.GetInstance().Setting.Nsrsbh;
                var token = AppConfigHelper.GetInstance().AuthToken;
                request.AddParameter("nsrsbh", nsrsbh);
                request.AddParameter("token", token);
                request.AddHeader("sign", SignUtils.Sign());
                var resultJson = "";
                var ret = NetHelper.RepeatExecute(request,out resultJson, REPEATTIME, AppConfigHelper.GetInstance().VerfyUrl);
                if (ret != 0)
                {
                    logger.Info("移除Token失败：SendToken ret != 0");
                }
            }
            catch (Exception e)
            {
                logger.Error("Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
            }
        }
        /// <summary>
        /// Uploads the collected records in slices of BATCHNUM and stops at the first slice whose
        /// request fails, returning false. Slices already sent stay sent. Every request carries the
        /// same gatherSerial, so the receiver can join the slices, and isLast marks the final one.
        /// </summary>
        public static bool SendEinvoiceDatas(List<GatherEinvoiceData> einvoiceDatas, string gatherSerial)
        {
            logger.Info("采集到的条数" + einvoiceDatas.Count);
            // An empty collection still sends one request, with isLast true and an empty datas
            // list, so the receiver learns that the collection run ended with nothing.
            if (einvoiceDatas.Count == 0)
            {
                var device = AbstractTaxDevice.GetTaxDevice();
                var emptyData = new Data
                {
                    isLast = true,
                    datas = new List<GatherEinvoiceData>(),
                    gatherSerial = gatherSerial,
                    gatherDate = DateTime.Now.ToString("yyyy-MM-dd"),
                    taxMechCode = device.TaxDeviceID,
                    nsrsbh = device.Nsrsbh,
                    orgCode = AppConfigHelper.GetInstance().Setting.BillstationCode,
                    corpId = AppConfigHelper.GetInstance().Corpid
                };
                var body = JsonConvert.SerializeObject(emptyData);
                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["saveEinvoicesUrl"].Url, Method.POST);
                request.AddHeader("sign", SignUtils.Sign());
                request.AddParameter("application/json", body, ParameterType.RequestBody);
                var resultJson = "";
                if (NetHelper.RepeatExecute(request, out resultJson, REPEATTIME) != 0)
                {
                    return false;
                }
                return true;
            }

            // With 120 records: start 0 sends 50 with isLast false (50 >= 120 is false), start 50
            // sends 50 with isLast false (100 >= 120), and start 100 sends 20 with isLast true
            // (150 >= 120).
            for (int start = 0; start < einvoiceDatas.Count; start += BATCHNUM)
            {
                // Caps the final slice at the remaining count, so GetRange never reads past the
                // end of the list.
                var count = Math.Min(BATCHNUM, einvoiceDatas.Count - start);
                var device = AbstractTaxDevice.GetTaxDevice();
                var batch = new Data
                {
                    isLast = start + BATCHNUM >= einvoiceDatas.Count,
                    gatherSerial = gatherSerial,
                    datas = einvoiceDatas.GetRange(start, count),
                    gatherDate = DateTime.Now.ToString("yyyy-MM-dd"),
                    taxMechCode = device.TaxDeviceID,
                    nsrsbh = device.Nsrsbh,
                    orgCode = AppConfigHelper.GetInstance().Setting.BillstationCode,
                    corpId = AppConfigHelper.GetInstance().Corpid
                };
                var body = JsonConvert.SerializeObject(batch);
                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["saveEinvoicesUrl"].Url, Method.POST);
                request.AddHeader("sign", SignUtils.Sign());
                request.AddParameter("application/json", body, ParameterType.RequestBody);
                var resultJson = "";
                if (NetHelper.RepeatExecute(request, out resultJson, REPEATTIME) != 0)
                {
                    return false;
                }
                logger.Info("已向采集请求-" + gatherSerial + "发送数据条数" + batch.datas.Count);
            }

            return true;
        }

        /// <summary>
        /// Sends one device's status together with the configured nsrsbh. A nonzero return or an
        /// exception is only logged, never reported to the caller.
        /// </summary>
        public static void SendMechStatus(int mechStatus, string taxMechCode)
        {
            try
            {
                var body = JsonConvert.SerializeObject(new TaxMechStatus()
                {
                    nsrsbh = AppConfigHelper.GetInstance().Setting.Nsrsbh,
                    taxMechCode = taxMechCode,
                    mechStatus = mechStatus
                });
                logger.Info("GatherEinvoiceSend SendMechStatus" + body);
                var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["taxMechStatusUrl"].Url, Method.POST);
                request.AddHeader("sign", SignUtils.Sign());
                request.AddParameter("application/json", body, ParameterType.RequestBody);
                var resultJson = "";
                var ret = NetHelper.RepeatExecute(request,out resultJson, REPEATTIME);
                if (ret != 0)
                {
                    logger.Info("发送税盘连接状态失败：SendMechStatus ret != 0");
                    return;
                }
            }
            catch (Exception e)
            {
                logger.Error("SendMechStatus ExceptionMessage: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
            }
        }

        /// <summary>
        /// Sends one status request for each code in EquipmentCodeList, in list order. An empty
        /// list sends nothing.
        /// </summary>
        public static void SendMechStatus(int mechStatus)
        {
            foreach (string taxMechCode in AppConfigHelper.GetInstance().Setting.EquipmentCodeList)
            {
                SendMechStatus(mechStatus, taxMechCode);
            }

        }

        /// <summary>
        /// Sends nsrsbh and the token to the taxMechTokenUrl path on the VerfyUrl domain and
        /// returns RepeatExecute's code unchanged, with 0 meaning success. It has no try block, so
        /// exceptions reach the caller.
        /// </summary>
        public static int SendToken(string token)
        {
            var validateDomain = AppConfigHelper.GetInstance().VerfyUrl;
            var url = AppConfigHelper.GetInstance().NetAddr["taxMechTokenUrl"].Url;
            logger.Info("认证url：" + validateDomain);
            var request = new RestRequest(url, Method.GET);
            var nsrsbh = AppConfigHelper.GetInstance().Setting.Nsrsbh;
            request.AddParameter("nsrsbh", nsrsbh);
            request.AddParameter("token", token);
            request.AddHeader("sign", SignUtils.Sign());
            var resultJson = "";
            var ret = NetHelper.RepeatExecute(request, out resultJson, REPEATTIME, validateDomain);
            if (ret != 0)
            {
                logger.Info("发送Token失败：SendToken ret != 0");
            }
            return ret;
        }
        /// <summary>
        /// JSON body for the publickey request; JsonProperty pins the lowercase field names on the
        /// wire.
        /// </summary>
        private struct publicKeyRequestBody
        {
            [JsonProperty("cert")]
            public string cert { get; set; }

            [JsonProperty("script")]
            public string script { get; set; }

            [JsonProperty("serverRandom")]
            public string serverRandom { get; set; }

            [JsonProperty("ts")]
            public string ts { get; set; }
        }
        /// <summary>
        /// JSON body for SendMechStatus, pairing one device code with its status and the configured
        /// nsrsbh.
        /// </summary>
        private struct TaxMechStatus
        {
            [JsonProperty("mechStatus")]
            public int mechStatus { get; set; }

            [JsonProperty("nsrsbh")]
            public string nsrsbh { get; set; }

            [JsonProperty("taxMechCode")]
            public string taxMechCode { get; set; }
        }

        /// <summary>
        /// Envelope for one upload slice in SendEinvoiceDatas. It carries the records, the device
        /// and organisation identifiers, the gather date in yyyy-MM-dd form and the isLast marker.
        /// </summary>
        private struct Data
        {
            [JsonProperty("corpId")]
            public string corpId { get; set; }

            [JsonProperty("datas")]
            public List<GatherEinvoiceData> datas { get; set; }

            [JsonProperty("gatherDate")]
            public string gatherDate { get; set; }

            [JsonProperty("gatherSerial")]
            public string gatherSerial { get; set; }

            [JsonProperty("isLast")]
            public bool isLast { get; set; }

            [JsonProperty("nsrsbh")]
            public string nsrsbh { get; set; }

            [JsonProperty("orgCode")]
            public string orgCode { get; set; }

            [JsonProperty("taxMechCode")]
            public string taxMechCode { get; set; }
        }







        /// <summary>
        /// 获取接口返回的状态码
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="paras">请求参数</param>
        /// <returns></returns>

        private static string PrivateGetCode(string url, Dictionary<string, object> paras)
        {
            // An empty url throws only to reach the catch below, so the caller receives null and a
            // log entry instead of an exception.
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    throw new Exception("请求地址为空");
                }
                var request = new RestRequest(url, Method.GET);
                request.AddHeader("sign", SignUtils.Sign());

                foreach (var para in paras)
                {
                    request.AddParameter(para.Key, para.Value);
                }
                // Unlike PrivateGetDatas, this call sends once through ExecuteReq against the
                // configured base URL, not through RepeatExecute.
                var baseurl = AppConfigHelper.GetInstance().GetBaseUrl();
                var response = NetHelper.ExecuteReq(request, baseurl);
                if (response == null)
                {
                    return null;
                }
                JToken codeToken;
                // Returns the "code" field as text. A null response or a missing field yields
                // null.
                response.TryGetValue("code", out codeToken);
                if (codeToken == null)
                {
                    return null;
                }
                return codeToken.ToString();
            }
            catch (Exception e)
            {
                logger.Error("PrivateGet Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
                return null;
            }
        }

        /// <summary>
        /// 获取接口返回的数据对象
        /// </summary>
        /// <typeparam name="T">结果数据类型</typeparam>
        /// <param name="url">请求地址</param>
        /// <param name="paras">请求参数</param>
        /// <returns></returns>

        private static T PrivateGetDatas<T>(string url, Dictionary<string, object> paras)
        {
            // As in PrivateGetCode, an empty url is turned into a logged default(T) by the catch.
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    throw new Exception("请求地址为空");
                }
                var request = new RestRequest(url, Method.GET);
                request.AddHeader("sign", SignUtils.Sign());
                
                foreach (var para in paras)
                {
                    request.AddParameter(para.Key, para.Value);
                }
                var resultJson = "";
                var ret = NetHelper.RepeatExecute(request, out resultJson, REPEATTIME);
                // A nonzero code or an empty body returns default(T), which is null for reference
                // types such as TokenstatusResult.
                if (ret != 0 || string.IsNullOrEmpty(resultJson))
                {
                    return default(T);
                }
                // A body that cannot be deserialized to T throws here and also ends as default(T)
                // through the catch.
                return JsonConvert.DeserializeObject<T>(resultJson);
            }
            catch (Exception e)
            {
                logger.Error("PrivateGet Message: " + e.Message + Environment.NewLine + "StackTrace: " + e.StackTrace + Environment.NewLine + "InnerException: " + e.InnerException);
                return default(T);
            }
        }

    }
    /// <summary>
    /// Reply shape read by IsTokenExpired, which checks Code for "0000" and Datas for "dppt".
    /// </summary>
    public class TokenstatusResult
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("datas")]
        public string Datas { get; set; }
    }
    /// <summary>
    /// Treats two rows as equal when their FPZL, FPDM and FPHM values match as strings.
    /// DBNull.ToString() returns "", so a null cell matches an empty string.
    /// </summary>
    class HXCompare : IEqualityComparer<DataRow>
    {
        public bool Equals(DataRow x, DataRow y)
        {
            if (x["FPZL"].ToString() == y["FPZL"].ToString() && x["FPDM"].ToString() == y["FPDM"].ToString() && x["FPHM"].ToString() == y["FPHM"].ToString())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every row gets hash 0, so hash-based LINQ operators put all rows in one bucket and
        /// decide each match through Equals.
        /// </summary>
        public int GetHashCode(DataRow obj)
        {
            return 0;
        }
    }

    /// <summary>
    /// Same rule as HXCompare, applied to the fpHm, fpDm and fpzl_dm columns, so it suits tables
    /// that use those column names.
    /// </summary>
    class BWCompare : IEqualityComparer<DataRow>
    {

        public bool Equals(DataRow x, DataRow y)
        {
            if ( x["fpHm"].ToString() == y["fpHm"].ToString() && x["fpDm"].ToString() == y["fpDm"].ToString() && x["fpzl_dm"].ToString() == y["fpzl_dm"].ToString())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The constant hash sends every comparison through Equals, as in HXCompare.
        /// </summary>
        public int GetHashCode(DataRow obj)
        {
            return 0;
        }
    }

}
