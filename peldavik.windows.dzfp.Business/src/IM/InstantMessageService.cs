using System;
using System.Collections.Generic;
using NLog;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Interfaces;
using peldavik.windows.dzfp.Net.IM;

namespace peldavik.windows.dzfp.Business.IM
{
    /// <summary>
    /// The VAT-authentication channel of the taxpayer (the vat-message event on the platform's
    /// address): client hello, client auth and token notices, answered by MessageDispatchServer.
    /// </summary>
    public class InstantMessageService : IService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly MessageDispatchServer commandServer = new MessageDispatchServer();

        public delegate void OnServiceReadyEvent();
        public event OnServiceReadyEvent OnServiceReady;

        public List<string> ErrorMsg { get; set; } = new List<string>();

        public bool Start()
        {
            var config = AppConfigHelper.GetInstance();
            string nsrsbh = config.Setting?.Nsrsbh;
            if (string.IsNullOrEmpty(nsrsbh) || string.IsNullOrEmpty(config.SocketAddress))
            {
                logger.Error("连接实时消息通道失败：纳税人或服务器地址为空");
                return false;
            }
            commandServer.OnConnected += ServiceReady;
            commandServer.OnReConnected += ServiceReady;
            string queryString = "sign=" + SignUtils.Sign() + "&nsrsbh=" + nsrsbh + "&version=" + ProgramHelper.GetPublishedVersion()?.ToString() + "&ipclient=" + ProgramHelper.GetIpAddress();
            try
            {
                commandServer.Start(EnvironmentConfig.Create(AppConfigHelper.GetServerAddr(config.SocketAddress)), queryString, "vat-message", true);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("连接实时消息通道失败：" + ex.Message);
                ErrorMsg.Add(ex.Message);
                return false;
            }
        }

        private void ServiceReady()
        {
            OnServiceReady?.Invoke();
        }

        public bool Stop()
        {
            commandServer.Stop();
            commandServer.OnConnected -= ServiceReady;
            commandServer.OnReConnected -= ServiceReady;
            return true;
        }

        public bool StopWhenWindowClosed()
        {
            return Stop();
        }
    }
}
