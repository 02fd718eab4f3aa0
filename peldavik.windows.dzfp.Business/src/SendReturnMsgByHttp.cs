using System;
using System.Threading;
using NLog;
using RestSharp;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.DB;
using peldavik.windows.dzfp.Net.Rest;

namespace peldavik.windows.dzfp.Business
{
    /// <summary>
    /// Sends again, every minute while the service runs, the return messages the local store holds
    /// as not yet received by the platform (ReturnMessageHelper keeps them when the protocol is
    /// "http").
    /// </summary>
    public class SendReturnMsgByHttp
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private Timer timer;
        private int running;

        public void Do()
        {
            timer = new Timer(state => SendAll(), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        private void SendAll()
        {
            if (Interlocked.Exchange(ref running, 1) == 1)
            {
                return;
            }
            try
            {
                foreach (var returnMsg in Db.GetInstance().GetUnsentReturnMsgs())
                {
                    var request = new RestRequest("clientmessage/privateapi/clientapp/v2/message", Method.POST);
                    request.AddHeader("sign", SignUtils.Sign());
                    request.AddParameter("application/json", returnMsg.MqMessage, ParameterType.RequestBody);
                    returnMsg.Status = NetHelper.RepeatExecute(request, out _, 3, AppConfigHelper.GetInstance().GetBaseUrl()) == 0 ? "成功" : "失败";
                    returnMsg.Ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    Db.GetInstance().UpdateInvoiceReturnMsg(returnMsg);
                    logger.Info("补传回传消息 fpqqlsh: " + returnMsg.Fpqqlsh + "，回传状态：" + returnMsg.Status);
                }
            }
            catch (Exception ex)
            {
                logger.Error("补传回传消息失败：" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                Interlocked.Exchange(ref running, 0);
            }
        }
    }
}
