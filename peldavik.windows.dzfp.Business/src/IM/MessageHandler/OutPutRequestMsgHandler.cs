/*
 * Passes each OutPutRequestMessage to NoticeEventClass.ConsumerReceived. It sends a dictionary
 * whose context and data entries hold the message's Context and Data serialized as JSON strings.
 * It then acks with an empty OutPutResponseMessage. If ShouldStopService is set when processing
 * ends, the flag is cleared and the services are stopped with a notice before the ack goes out.
 */
using NLog;
using Quobject.SocketIoClientDotNet.Client;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.IM.Message;

namespace peldavik.windows.dzfp.Business.IM.MessageHandler
{
    public class OutPutRequestMsgHandler : MessageHandler<OutPutRequestMessage>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public override void Execute(OutPutRequestMessage message, IAck ack)
        {
            try
            {
                Dictionary<string, object> invoiceData = new Dictionary<string, object>();
                invoiceData.Add("context", JsonConvert.SerializeObject(message.Context));
                invoiceData.Add("data", JsonConvert.SerializeObject(message.Data));
                NoticeEventClass.ConsumerReceived(invoiceData);
            }
            catch (Exception ex)
            {
                logger.Error("OutPutMessage error"+ex.Message);
            }
            finally
            {
                // This runs in finally, so a flag raised during ConsumerReceived is acted on even
                // when that call threw. Clearing the flag first means one stop notice per raised
                // flag.
                if (NoticeEventClass.ShouldStopService)
                {
                    NoticeEventClass.ShouldStopService = false;
                    NoticeEventClass.StopServices("发票开具出现异常，已停止继续开票，请检查核对发票开具及打印情况。启动服务可继续开票。");
                    logger.Info("已经提示客户误打印发票");
                }
                RespondInfo(message, ack);
            }
        }

        protected void RespondInfo(OutPutRequestMessage message, IAck ack)
        {
            //发送消息告知客户端消息已经收到
            var outPutResponse = new OutPutResponseMessage();
                                  
            //Ack 回复
            if (ack != null)
            {
                AckProxy ackProxy = new AckProxy(ack);
                // Logs the request's MessageType and Context.Id so each ack can be matched to the
                // message it answers.
                logger.Info("Ack回复消息" + message.MessageType + "  流水号" + message.Context.Id);

                ackProxy.Call(outPutResponse);
            }            
        }
    }
}
