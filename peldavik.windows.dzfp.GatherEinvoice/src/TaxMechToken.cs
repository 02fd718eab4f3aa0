using System;
using System.Net;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using NLog;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models.GetTokenModel;
using peldavik.windows.dzfp.Net.PipeLine;

namespace peldavik.windows.dzfp.GatherEinvoice
{
    /// <summary>
    /// Client of the token and signing helper, a separate process that holds the device's
    /// certificate and answers on the pipe YYEinvioceGetTokenPipeLine (one request, one reply, as
    /// JSON). The token flow: the helper's client hello goes to the tax bureau (TaxAddress), the
    /// bureau's answer goes back to the helper (client auth), the result goes to the bureau again,
    /// which answers with the token; the token is then handed to the platform.
    /// </summary>
    public static class TaxMechToken
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static readonly object locker = new object();

        /// <summary>
        /// Whether a new token is sent on to the platform (PrivateApi.SendToken); cleared while the
        /// platform itself asked for it and takes it from the reply.
        /// </summary>
        public static bool IsSendToken = true;

        /// <summary>
        /// The last token the tax bureau gave.
        /// </summary>
        public static string token;

        /// <summary>
        /// The tax bureau's authentication address for this taxpayer.
        /// </summary>
        public static string TaxAddress { get; set; }

        /// <summary>
        /// Runs the token flow; on failure token is empty and the exception reaches the caller.
        /// </summary>
        public static void StartTokenAction()
        {
            lock (locker)
            {
                token = string.Empty;
                string serverHello = PostToTaxBureau(ClientHelloFromPipeLine());
                token = PostToTaxBureau(ClientAuthFromPipeLine(serverHello));
                logger.Info("税局认证完成，获取到token");
                if (IsSendToken)
                {
                    PrivateApi.SendToken(token);
                }
            }
        }

        /// <summary>
        /// The token flow started from the screen; its outcome is shown through "ChangeAuth".
        /// </summary>
        public static void StartGettoken()
        {
            bool success = false;
            try
            {
                StartTokenAction();
                success = !string.IsNullOrEmpty(token);
            }
            catch (Exception ex)
            {
                logger.Error("获取token失败：" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            Messenger.Default.Send(success, "ChangeAuth");
        }

        public static string ClientHelloFromPipeLine()
        {
            return Request(new ClientHelloRequest
            {
                RequestData = new ClientHelloRequestData { Capassword = CaPassword() }
            });
        }

        public static string ClientAuthFromPipeLine(string serverPacket)
        {
            return Request(new ClientAuthRequest
            {
                RequestData = new ClientAuthRequestData { Capassword = CaPassword(), ServerPacket = serverPacket }
            });
        }

        public static string SignDataromPipeLine(string data, string signAlgId, string dwFlag)
        {
            return Request(new SignDataRequest
            {
                RequestData = new SignDataRequestData { PlainData = data, SignAlg = signAlgId, DwFlag = dwFlag }
            });
        }

        private static string CaPassword()
        {
            return GetSettingFromFileHelper.GetTaxPWDSetting().CaPassword;
        }

        private static string Request<T>(GetTokenRequest<T> request) where T : RequestData
        {
            var client = new PipeLineCient(YYEinviocePipeLineServer.PipeLineName, Encoding.UTF8);
            client.Connect();
            string reply = client.SendMsg(JsonConvert.SerializeObject(request));
            var response = JsonConvert.DeserializeObject<Response<string>>(reply);
            if (response == null)
            {
                throw new Exception("税务认证组件没有应答：" + request.RequestType);
            }
            return response.ResponseData;
        }

        private static string PostToTaxBureau(string packet)
        {
            if (string.IsNullOrEmpty(TaxAddress))
            {
                throw new Exception("未获取到税局认证地址");
            }
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.UploadString(TaxAddress, packet);
            }
        }
    }
}
