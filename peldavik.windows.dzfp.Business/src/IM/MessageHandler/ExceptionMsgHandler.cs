/*
 * Handles OutPutExceptionRequestMsg. When the type is client-hand-reponse, it stops the services
 * with a notice that this point is connected to another assistant, then acks by echoing the
 * request's Context and Data.
 */
using NLog;
using System;
using Newtonsoft.Json;
using Quobject.SocketIoClientDotNet.Client;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.IM.Message;
using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Business.IM.MessageHandler
{
    internal class ExceptionMsgHandler : MessageHandler<OutPutExceptionRequestMsg>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public override void Execute(OutPutExceptionRequestMsg message, IAck ack)
        {
            try
            {
                // Any other message type gets no ack reply.
                if (message.MessageType == "client-hand-reponse")
                {
                    NoticeEventClass.StopServices("当前开票点已被其他助手连接，请检查确认");
                    RespondInfo(message, ack);
                }
            }
            catch (Exception ex)
            {
                // A failure in StopServices still produces the echo reply.
                logger.Error("OutPutMessage error" + ex.Message);
                RespondInfo(message, ack);
            }
        }

        protected void RespondInfo(OutPutExceptionRequestMsg message, IAck ack)
        {
            var exceptionResponse = new OutPutExceptionResponseMsg()
            {
                Context = message.Context,
                Data = message.Data
            };

            //Ack 回复
            if (ack != null)
            {
                AckProxy ackProxy = new AckProxy(ack);
                ackProxy.Call(exceptionResponse);
            }
        }
    }
}
