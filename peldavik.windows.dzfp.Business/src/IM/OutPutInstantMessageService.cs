/*
 * Opens the output-message channel for the Skpbh given to the constructor by starting a
 * MessageDispatchServer. Start reads the app settings and checks that an equipment code and Nsrsbh
 * are present. It then picks the channel address and builds the connection query string from a
 * signature, Nsrsbh, Skpbh, the published version and the client IP. Both connect and reconnect of
 * the dispatcher raise OnServiceReady. Stop and StopWhenWindowClosed both stop the dispatcher and
 * return true.
 */
using NLog;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Interfaces;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.IM;

namespace peldavik.windows.dzfp.Business.IM
{
    public class OutPutInstantMessageService : IService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private MessageDispatchServer commandServer = new MessageDispatchServer();

        public string Nsrsbh { get; set; }

        //是否在运行
        public bool IsRunning
        {
            get
            {
                return commandServer.IsRunning;
            }
        }

        public string Skpbh { get; set; }
        public List<string> SkbhList { get; set; }
        public OutPutInstantMessageService(string skpbh)
        {
            this.Skpbh = skpbh;
        }

        public List<string> ErrorMsg
        {
            get; set;
        }

        public bool Start()
        {
            InvoiceSetting setting = AppConfigHelper.GetInstance().Setting;
            logger.Info("开始检测OutPutIM配置");
            // Fails only when EquipmentCode and EquipmentCodeList are both empty; either one alone
            // passes the check.
            if (String.IsNullOrEmpty(setting?.EquipmentCode) && setting.EquipmentCodeList.Count == 0)
            {
                logger.Error("连接 OutPutIM 失败：设备号为空");
                return false;
            }

            if (String.IsNullOrEmpty(setting.Nsrsbh))
            {
                logger.Error("连接 OutPutIM 失败：纳税人为空");
                return false;
            }


            this.Nsrsbh = setting.Nsrsbh;
            string sign = SignUtils.Sign(null);

            string outputAddress = "";

            // A configured SocketAddress takes precedence, with /output-client appended to its
            // server address. Otherwise the outputinstantMessageAddress domain is used as is.
            if (String.IsNullOrEmpty(AppConfigHelper.GetInstance().SocketAddress))
            {
                outputAddress = AppConfigHelper.GetInstance().NetAddr["outputinstantMessageAddress"].Domain;
            }
            else
            {
                outputAddress = AppConfigHelper.GetServerAddr(AppConfigHelper.GetInstance().SocketAddress) + "/output-client";
            }

            EnvironmentConfig outputConfig = EnvironmentConfig.Create(outputAddress);
            logger.Info("Output通道地址为" + outputAddress + "Nsrsbh为" + Nsrsbh);
            // Nsrsbh was just set from a non-empty setting, so this check turns on Skpbh. A null
            // Skpbh returns false without subscribing or connecting.
            if (Nsrsbh != null && Skpbh != null)
            {
                // One handler serves both connect and reconnect, so OnServiceReady fires on each.
                commandServer.OnConnected += CommandServer_OnConnected;
                commandServer.OnReConnected += CommandServer_OnConnected;

                logger.Info("Output通道 参数cofnig:" + JsonConvert.SerializeObject(outputConfig) + ",nsrsbh:" + Nsrsbh + ",skplist:" + JsonConvert.SerializeObject(SkbhList));
                // The version part is empty when GetPublishedVersion returns null, because ?.
                // yields null and concatenating null adds nothing.
                string queryString = "sign=" + sign + "&nsrsbh=" + Nsrsbh + "&skpbh=" + Skpbh + "&version=" + ProgramHelper.GetPublishedVersion()?.ToString() + "&ipclient=" + ProgramHelper.GetIpAddress();
                commandServer.Start(outputConfig, queryString, "output-message", true);
            }
            else
            {
                return false;
            }

            // Returns true once the dispatcher's Start has been called. Whether a connection
            // exists is read through IsRunning.
            return true;
        }

        private void CommandServer_OnConnected()
        {
            if (OnServiceReady != null)
            {
                OnServiceReady();
            }
        }

        public delegate void OnServiceReadyEvent();
        public event OnServiceReadyEvent OnServiceReady;

        public bool Stop()
        {
            commandServer.Stop();
            return true;
        }

        public bool StopWhenWindowClosed()
        {
            return Stop();
        }
    }
}
