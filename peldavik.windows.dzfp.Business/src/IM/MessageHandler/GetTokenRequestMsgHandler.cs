/*
 * Answers a client-token request from the real-time channel with a token from TaxMechToken.
 * Execute routes by MessageType, and other types are logged and ignored without a reply.
 * SendTokenRequestExcute runs the token action and reads TaxMechToken.token. It wraps the token,
 * or an error text, in a VatAuthResponse typed client-token-response. RespondInfo sends that back
 * through an AckProxy inside a VatAuthResponseMsg that carries the request's Context.
 */
using NLog;
using Quobject.SocketIoClientDotNet.Client;
using System;
using Newtonsoft.Json;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.IM.Message;
using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Business.IM.MessageHandler
{
    public class GetTokenRequestMsgHandler : MessageHandler<GetTokenRequestMsg>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public override void Execute(GetTokenRequestMsg message, IAck ack)
        {
            logger.Info("实时管道接收到的信息为" + JsonConvert.SerializeObject(message.Context));
            //注意服务器消息类型
            switch (message.MessageType)
            {
                case "client-token":
                    SendTokenRequestExcute(message, ack);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// IsSendToken is false only while StartTokenAction runs and true afterwards. If
        /// StartTokenAction throws, the flag stays false and the exception reaches the catch in
        /// SendTokenRequestExcute.
        /// </summary>
        private void SendToken()
        {
            TaxMechToken.IsSendToken = false;
            TaxMechToken.StartTokenAction();
            TaxMechToken.IsSendToken = true;
        }

        private void SendTokenRequestExcute(GetTokenRequestMsg message, IAck ack)
        {
            try
            {
                logger.Info("从平台接到获取token的请求");
                SendToken();
                string data = TaxMechToken.token;
                VatAuthResponse vatAuthResponse = null;
                if (string.IsNullOrEmpty(data))
                {
                    // A null or empty token is reported as a failure with an empty Data string.
                    // Success puts the token in Data and the string "0" in ErrorMsg.
                    vatAuthResponse = BuildVatAuthResponse("", "没有获取到Token，税局认证失败", "client-token-response");
                }
                else
                {
                    vatAuthResponse = BuildVatAuthResponse(data, "0", "client-token-response");
                }
                //改变回复消息的类型
                message.Context.Type = "client-token-response";
                RespondInfo(message, vatAuthResponse, ack);
            }
            catch (Exception ex)
            {
                // An exception from SendToken lands here before Context.Type is reassigned. This
                // reply therefore carries the request's original Context.Type, with the exception
                // text as ErrorMsg.
                var vatAuthResponse = BuildVatAuthResponse("", ex.Message, "client-token-response");
                RespondInfo(message, vatAuthResponse, ack);
            }
        }

        private VatAuthResponse BuildVatAuthResponse(string data, string errmsg, string type)
        {
            VatAuthResponse vatAuthResponse = new VatAuthResponse();
            vatAuthResponse.Data = data;
            vatAuthResponse.ErrorMsg = errmsg;
            vatAuthResponse.Type = type;
            return vatAuthResponse;
        }

        protected void RespondInfo(GetTokenRequestMsg message, VatAuthResponse vatAuthResponse, IAck ack)
        {
            var getTokenResponseMsg = new VatAuthResponseMsg()
            {
                Context = message.Context,
                Data = vatAuthResponse
            };

            //Ack 回复
            if (ack != null)
            {
                AckProxy ackProxy = new AckProxy(ack);
                ackProxy.Call(getTokenResponseMsg);
            }
        }
    }
}
