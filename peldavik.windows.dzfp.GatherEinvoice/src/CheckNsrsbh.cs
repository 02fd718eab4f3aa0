using System;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.Rest;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.GatherEinvoice
{
    /// <summary>
    /// Checks that the tax device serves the taxpayer the assistant is set up for, and fetches the
    /// registration code (注册码) a UKey is set up with.
    /// </summary>
    public static class CheckNsrsbh
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// "" when the device opens with its password and holds the taxpayer number of the saved
        /// billing station (or none is saved yet); else why not.
        /// </summary>
        public static string NewCheckNsrsbh(string skpkl)
        {
            var device = AbstractTaxDevice.GetTaxDevice();
            if (device.CheckSKPKL(skpkl, out string msg) != CheckPassword.Sussess)
            {
                return string.IsNullOrEmpty(msg) ? "税控设备口令错误" : msg;
            }
            string nsrsbh = AppConfigHelper.GetInstance().Setting?.Nsrsbh;
            if (!string.IsNullOrEmpty(nsrsbh) && !nsrsbh.Equals(device.Nsrsbh, StringComparison.OrdinalIgnoreCase))
            {
                return string.Format("税控设备的税号{0}与开票点的税号{1}不一致", device.Nsrsbh, nsrsbh);
            }
            return "";
        }

        /// <summary>
        /// Asks the registration service for the code of this taxpayer and device and keeps it in
        /// AppConfigHelper.ZCM. A refusal throws, so the settings are not applied.
        /// </summary>
        public static void GetZCM(string nsrmc, string softFolder, InvoiceSetting setting)
        {
            var zcmRequest = new ZcmRequest
            {
                nsrmc = nsrmc,
                nsrsbh = setting.Nsrsbh,
                skph = Hxzt.Ukey.CreateInstance(softFolder).Skpbh,
                mac = ProgramHelper.GetMacAddress()
            };
            var request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["getZcm"].Url, Method.POST);
            request.AddHeader("sign", SignUtils.Sign());
            request.AddParameter("application/json", JsonConvert.SerializeObject(zcmRequest), ParameterType.RequestBody);
            string content = NetHelper.Execute(request);
            var response = string.IsNullOrEmpty(content) ? null : JsonConvert.DeserializeObject<zcmResponse>(content);
            if (string.IsNullOrEmpty(response?.data?.zcm))
            {
                logger.Info("获取注册码失败：" + content);
                throw new Exception("获取注册码失败：" + (response?.message ?? "注册服务没有应答"));
            }
            AppConfigHelper.GetInstance().ZCM = response.data.zcm;
        }
    }
}
