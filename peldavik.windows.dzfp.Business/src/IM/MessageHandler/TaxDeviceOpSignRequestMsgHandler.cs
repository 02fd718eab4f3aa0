/*
 * Signs data from a TaxDeviceOpSignRequestMsg through TaxMechToken.SignDataromPipeLine and acks
 * the outcome as a TaxDeviceOpSignResponseMsg. Execute takes the data, dwFlag and signAlgId from
 * the request. The reply carries either the signed string with ErrCode 0, or an empty result with
 * ErrCode 500 and the exception message. Both pass through RespondInfo, which builds the response
 * on the request's Context.
 */
using Newtonsoft.Json;
using NLog;
using Quobject.SocketIoClientDotNet.Client;
using System;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.IM.Message;
using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Business.IM.MessageHandler
{
    public class TaxDeviceOpSignRequestMsgHandler : MessageHandler<TaxDeviceOpSignRequestMsg>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Builds a response on the request's Context, with its Type set to vat-sign-response, plus
        /// an empty SignResponseData for RespondInfo to fill.
        /// </summary>
        private TaxDeviceOpSignResponseMsg BuildResponseMsg(TaxDeviceOpSignRequestMsg message)
        {
            TaxDeviceOpSignResponseMsg responseMsg = new TaxDeviceOpSignResponseMsg();
            responseMsg.Context = message.Context;
            responseMsg.Context.Type = "vat-sign-response";

            SignResponseData signResponseData = new SignResponseData();
            responseMsg.Data = signResponseData;
            return responseMsg;
        }

        private void RespondException(TaxDeviceOpSignRequestMsg message, IAck ack, Exception e)
        {
            RespondInfo(message, ack, string.Empty, 500, e.Message);
        }

        private void RespondError(TaxDeviceOpSignRequestMsg message, IAck ack, string errMsg)
        {
            RespondInfo(message, ack, string.Empty, 500, errMsg);
        }

        /// <summary>
        /// Reports success: RespondInfo receives the signed string with ErrCode 0 and an empty
        /// ErrMsg.
        /// </summary>
        private void RespondSignedResult(TaxDeviceOpSignRequestMsg message, IAck ack, string responseStr, int errCode = 0, string errMsg = "")
        {
            RespondInfo(message, ack, responseStr, 0, "");
        }

        /// <summary>
        /// The error and success helpers all end here. With a null ack, the response is built but
        /// nothing is sent.
        /// </summary>
        private void RespondInfo(TaxDeviceOpSignRequestMsg message, IAck ack, string responseStr, int errCode = 0, string errMsg = "")
        {
            TaxDeviceOpSignResponseMsg taxResponseMsg = BuildResponseMsg(message);
            var signResponseData = taxResponseMsg.Data;
            signResponseData.ErrCode = errCode;
            signResponseData.ErrMsg = errMsg;
            signResponseData.signedResult = responseStr;
            //Ack 回复
            if (ack != null)
            {
                AckProxy ackProxy = new AckProxy(ack);
                ackProxy.Call(taxResponseMsg);
            }
        }

        public override void Execute(TaxDeviceOpSignRequestMsg message, IAck ack)
        {
            SignRequestData signRequestData = message.Data;
            string dataToBeSigned = signRequestData.dataToBeSigned;
            string dwFlag = signRequestData.dwFlag;
            string signAlgId = signRequestData.signAlgId;
            string signedResult;
            try
            {
                signedResult = TaxMechToken.SignDataromPipeLine(dataToBeSigned, signAlgId, dwFlag);
            }
            catch (Exception ex)
            {
                // A signing failure is acked with ErrCode 500, an empty signedResult and the
                // exception text. The early return keeps the success reply from also being sent.
                RespondError(message, ack, ex.Message);
                return;
            }
            RespondSignedResult(message, ack, signedResult);
        }
    }
}
