/*
 * Asks the update server whether the local device DLL for invoicing is current and, when the
 * server returns a download path, fetches the new DLL and writes it to disk. UpdateDll drives the
 * flow: VersionCheck posts the tax number, client version, DLL version and device type.
 * DownloadDll then fetches the path through NetHelper's byte RepeatExecute and saves it with
 * FileHelper.Bytes2File. The device name picks both the DLL file name and the tax-number source,
 * and VersionCheck and UpdateDll each read it separately.
 */
using System;
using Newtonsoft.Json;
using RestSharp;
using peldavik.windows.dzfp.Asset.Controls;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.Net.Rest
{
    public static class UpdateKPDll
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Serialized with JsonConvert, so the public field names become the JSON keys the server
        /// receives.
        /// </summary>
        public struct RequestBody
        {
            /*
             * -  nsrsbh 纳税人识别号
- clientVersion 客户端版本号
- dllVersion 开票dll版本号
- type 设备类型 HX 航信 BW 博纳
             */
            public string nsrsbh;
            public string clientVersion;
            public string dllVersion;
            public string type;
        }
        /// <summary>
        /// Returns true with a path when a download is needed, and true with a null path when the
        /// server has nothing newer. Returns false on request failure, an empty needUpdate, a Y
        /// with no path, any needUpdate other than Y or N, or an N while the local version is
        /// 0.0.0.0.
        /// </summary>
        private static bool VersionCheck(out string path)
        {
            var deviceName = Hxzt.YYDeviceInfo.GetDeviceName();
            string dllVersion;
            var type = equipmentType.HX;
            RequestBody requestBody = new RequestBody();
            // Any device name other than HX, compared case-insensitively, takes the BW branch.
            if (deviceName.Equals("HX", StringComparison.InvariantCultureIgnoreCase))
            {
                type = equipmentType.HX;
                dllVersion = FileHelper.GetFileVersionInfo(AppDomain.CurrentDomain.BaseDirectory + "YYTC.dll");
                requestBody.nsrsbh = Hxzt.HX.CreateInstance(null).TaxCode;
            }
            else
            {
                type = equipmentType.BW;
                dllVersion = FileHelper.GetFileVersionInfo(AppDomain.CurrentDomain.BaseDirectory + "EVNOLIO.dll");
                requestBody.nsrsbh = Hxzt.BW.CreateInstance(null).Nsrsbh;
            }

            if (string.IsNullOrEmpty(dllVersion))
            {
                dllVersion = "0.0.0.0";
            }
            requestBody.clientVersion = ProgramHelper.GetPublishedVersion().ToString();
            requestBody.dllVersion = dllVersion;
            // The device type is sent as the enum's integer value, not its name.
            requestBody.type = ((int)type).ToString();
            var body = JsonConvert.SerializeObject(requestBody);
            //httpReq
            var request = new RestRequest("client-managment/privateapi/version-check", Method.POST);
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            request.AddHeader("sign", SignUtils.Sign(null));
            string datas;
            // Up to three attempts against the update host; success means the reply code was 0000,
            // and datas is the reply's datas field as text.
            if (NetHelper.RepeatExecute(request, out datas, 3, "https://update.example") != 0)
            {
                logger.Error("versionCheck请求失败：versionCheck  RepeatExecute ret != 0");
                path = null;
                return false;
            }
            if (datas != null && datas != "")
            {
                // datas must be a JSON object. needUpdate and path are compared through ToString,
                // so for example needUpdate "Y" with a non-empty path returns true with that path.
                var response = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string,object>>(datas);
                response.TryGetValue("needUpdate",out object needUpdate);
                if (string.IsNullOrEmpty(needUpdate?.ToString()))
                {
                    path = null;
                    logger.Error("更新时解析needUpdate参数失败");
                    return false;
                }
                if (needUpdate.ToString() == "Y")
                {
                    logger.Info("需要更新开票dll");
                    response.TryGetValue("path", out object pathValue);
                    if (!string.IsNullOrEmpty(pathValue?.ToString()))
                    {
                        path = pathValue.ToString();
                        logger.Info("下载更新开票dll的地址为" + path);
                        return true;
                    }
                    else
                    {
                        logger.Error("解析下载地址失败");
                    }
                }
                if (needUpdate.ToString() == "N")
                {
                    logger.Info("服务器没有更新版本");
                    if (dllVersion == "0.0.0.0" && needUpdate.ToString() == "N")//354需求，兼容以前的版本
                    {
                        DialogHelper.ShowOK("需要更新的dll未提交到服务器", "提示");
                        path = null;
                        return false;
                    }
                    else
                    {
                        path = null;
                        return true;
                    }
                }
            }
            path = null;
            return false;
            
        }

        /// <summary>
        /// Returns true when nothing needs downloading or the download was saved, and false when
        /// the version check or the download fails; an empty path after a successful check counts
        /// as up to date.
        /// </summary>
        public static bool UpdateDll()
        {
            logger.Info("检测开票dll是否需要更新");
            string path;
            if (!VersionCheck(out path))
            {
                return false;
            }
            if (path != null && path != "")
            {
                string dllName;
                if (Hxzt.YYDeviceInfo.GetDeviceName().Equals("HX", StringComparison.InvariantCultureIgnoreCase))
                {
                     dllName = "YYTC.dll";
                }
                else
                {
                     dllName = "EVNOLIO.dll";
                }
                if (DownloadDll(dllName, path) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Makes up to three download attempts. On failure it shows a dialog and returns the
        /// nonzero RepeatExecute result; on success it returns whatever Bytes2File returns, which
        /// UpdateDll accepts only when it is 0.
        /// </summary>
        private static int DownloadDll(string dllName,string downloadPath)
        {
            byte[] datas;
         
            int result = NetHelper.RepeatExecute(new RestRequest(downloadPath, Method.GET), out datas, 3);
            if (result != 0)
            {
                DialogHelper.ShowOK("下载新版本开票dll失败", "提示");
                logger.Error("获取开票dll失败：DownloadDll ret != 0");
                return result;
            }
            if (result == 0 && datas != null)
            {
                return FileHelper.Bytes2File(datas, dllName);
            }
            return result;
        }
    }
}
