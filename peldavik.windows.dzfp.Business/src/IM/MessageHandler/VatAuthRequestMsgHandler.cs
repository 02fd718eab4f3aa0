/*
 * Handles VatAuthRequestMsg commands from the real-time channel by MessageType. client-hello and
 * client-auth go to TaxMechToken's pipeline handshake calls, and token-notify restarts the token
 * monitor through NoticeEventClass. Each case wraps its result, or the exception text, in a
 * VatAuthResponse whose Type names the matching response. RespondInfo acks that inside a
 * VatAuthResponseMsg carrying the request's Context. Unrecognised types are logged and get no
 * reply.
 */
using NLog;
using Quobject.SocketIoClientDotNet.Client;
using System;
using Newtonsoft.Json;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.IM.Message;
using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Business.IM.MessageHandler
{
    //专票认证请求信息
    public class VatAuthRequestMsgHandler : MessageHandler<VatAuthRequestMsg>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public override void Execute(VatAuthRequestMsg message, IAck ack)
        {
            logger.Info("实时管道接收到的信息为"+JsonConvert.SerializeObject(message.Context));
            //注意服务器消息类型
            switch (message.MessageType)
            {
                case "client-hello":
                    ClientHelloRequestExcute(message, ack);
                    break;

                case "client-auth":
                    ClientAuthRequestExcute(message, ack);
                    break;

                case "token-notify":
                    TokenNotiryRequestExcute(message, ack);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// In every reply built here, success leaves ErrorMsg null and failure leaves Data null. A
        /// successful token-notify sets neither.
        /// </summary>
        private VatAuthResponse BuildVatAuthResponse(string data, string errmsg, string type)
        {
            VatAuthResponse vatAuthResponse = new VatAuthResponse();
            vatAuthResponse.Data = data;
            vatAuthResponse.ErrorMsg = errmsg;
            vatAuthResponse.Type = type;
            return vatAuthResponse;
        }

        private void ClientHelloRequestExcute(VatAuthRequestMsg message, IAck ack)
        {
            try
            {
                // Takes no input from the request; the string ClientHelloFromPipeLine returns goes
                // back as Data.
                string data = TaxMechToken.ClientHelloFromPipeLine();
                var vatAuthResponse = BuildVatAuthResponse(data, null, "client-hello-response");
                RespondInfo(message, vatAuthResponse, ack);
            }
            catch (Exception ex)
            {
                var vatAuthResponse = BuildVatAuthResponse(null, ex.Message, "client-hello-response");
                RespondInfo(message, vatAuthResponse, ack);
            }
        }

        private void ClientAuthRequestExcute(VatAuthRequestMsg message, IAck ack)
        {
            try
            {
                // The request's inner Data.Data string is handed to ClientAuthFromPipeLine. A
                // request without Data throws here and is answered through the catch with the
                // exception text.
                string data = TaxMechToken.ClientAuthFromPipeLine(message.Data.Data);
                var vatAuthResponse = BuildVatAuthResponse(data, null, "client-auth-response");
                RespondInfo(message, vatAuthResponse, ack);
            }
            catch (Exception ex)
            {
                var vatAuthResponse = BuildVatAuthResponse(null, ex.Message, "client-auth-response");
                RespondInfo(message, vatAuthResponse, ack);
            }
        }

        private void TokenNotiryRequestExcute(VatAuthRequestMsg message, IAck ack)
        {
            try
            {
                // Only restarts the monitor. The reply carries no data, and its null ErrorMsg
                // signals success.
                NoticeEventClass.RestartTokenMonitor();
                var vatAuthResponse = BuildVatAuthResponse(null, null, "token-notify-response");
                RespondInfo(message, vatAuthResponse, ack);
            }
            catch(Exception ex)
            {
                var vatAuthResponse = BuildVatAuthResponse(null, ex.Message, "token-notify-response");
                RespondInfo(message, vatAuthResponse, ack);
            }
        }

        /// <summary>
        /// Leaves Context.Type as received, so the kind of reply is carried in
        /// VatAuthResponse.Type.
        /// </summary>
        protected void RespondInfo(VatAuthRequestMsg message, VatAuthResponse vatAuthResponse, IAck ack)
        {
            var vatAuthResponseMsg = new VatAuthResponseMsg()
            {
                Context = message.Context,
                Data = vatAuthResponse
            };

            //Ack 回复
            if (ack != null)
            {
                AckProxy ackProxy = new AckProxy(ack);
                ackProxy.Call(vatAuthResponseMsg);
            }
        }
    }
}
