using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using peldavik.windows.dzfp.BillingAssistant.ViewModel;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.MQ;
using peldavik.windows.dzfp.Net.Rest;
using peldavik.windows.dzfp.Tests.TaxDevice;
using Xunit;

namespace peldavik.windows.dzfp.Tests.BillingAssistant
{
    /// <summary>
    /// The login against the cloud stand-in. LoginViewModel is a WPF view model and does not load
    /// under Mono, so the test makes the calls its worker makes, in its order, through the classes
    /// it uses (AbstractLogin, NetHelper and the Net and Contract models), with the password raw-RSA
    /// encrypted and the MqUri DES-decrypted as it does.
    /// </summary>
    public class LoginTests : IClassFixture<Cloud>, IDisposable
    {
        private readonly Cloud cloud;
        private readonly PluggedDevice device = new PluggedDevice("hx");

        public LoginTests(Cloud cloud)
        {
            this.cloud = cloud;
            cloud.Reset();
            ProgramFolder.Ensure();
            AppConfigHelper.GetInstance().NetAddr = NetConfigHelper.GetMapFile("NetConfig.txt");
        }

        public void Dispose()
        {
            device.Dispose();
        }

        private string Url(string path)
        {
            return cloud.BaseUrl + "/" + path;
        }

        private CommonResponse<LoginResult> Login(AbstractLogin helper, string account, string password)
        {
            var key = NetHelper.HttpWebRequestByGet<PubKeyParam>(Url(AppConfigHelper.GetInstance().NetAddr["loginPubkey"].Url)).Datas;
            var rsa = new RsaEngine();
            rsa.Init(true, new RsaKeyParameters(false, new BigInteger(key.Modules, 16), new BigInteger(key.Exponent, 16)));
            byte[] data = Encoding.UTF8.GetBytes(password);
            var msg = new LoginMsg { Srcapp = "client_app", Account = account, Usertype = LoginUserType.PersonandCompany, IsHashed = "N",
                Password = BitConverter.ToString(rsa.ProcessBlock(data, 0, data.Length)).Replace("-", "").ToLower() };
            return NetHelper.HttpWebRequestByPost<LoginResult>(Url(helper.SelectCorpurl), JsonConvert.SerializeObject(msg));
        }

        [Fact]
        public void GetLoginHelper_IsTheUnifiedLogin_OrTheOldOneWhenItsProbeIsNotFound()
        {
            Assert.IsType<UnifyLogin>(AbstractLogin.GetLoginHelper(cloud.BaseUrl));
            cloud.Reply("/cas/v1/mobile/user/mobilelogin/v2/with-corps", 404, new { });
            var old = AbstractLogin.GetLoginHelper(cloud.BaseUrl);
            Assert.IsType<OldLogin>(old);

            // OldLogin goes on with the login's token after the switch.
            string token = Login(old, "zhangsan", "Pass1234").Datas.Token;
            Assert.Equal(token, NetHelper.HttpWebRequestByPost<SwitchCorpResult>(Url(old.SwithcCorpUrl) + "?token=" + token, JsonConvert.SerializeObject(new SwitchcorpMsg("corp1"))).Datas.Token);
            Assert.Equal("0000", NetHelper.HttpWebRequestByPost<JObject>(Url("invoiceclient-web/clientapp/encconfiginfo") + "?token=" + token, "").Code);
        }

        [Fact]
        public void Login_GivesTheToken_TheCorps_ThenTheStations_AndTheMqUriRabbitMqConnectsWith()
        {
            var helper = AbstractLogin.GetLoginHelper(cloud.BaseUrl);
            var login = Login(helper, "zhangsan", "Pass1234");
            Assert.Equal("0000", login.Code);
            Assert.True(login.Datas.BMultiCorps);

            var corps = NetHelper.HttpWebRequestByGet<List<CorpInfo>>(Url(helper.GetCorpListUrl) + "?token=" + login.Datas.Token).Datas;
            Assert.Equal(new[] { "corp1", "corp2" }, corps.Select(c => c.CordID));
            var switched = NetHelper.HttpWebRequestByPost<SwitchCorpResult>(Url(helper.SwithcCorpUrl) + "?token=" + login.Datas.Token, JsonConvert.SerializeObject(new SwitchcorpMsg("corp1"))).Datas;
            Assert.Equal(cloud.BaseUrl, switched.DomainUrl);
            Assert.Equal("0000", NetHelper.HttpWebRequestByPost<string>(Url(helper.TokenvalidateUrl), JsonConvert.SerializeObject(new TokenValidateMsg(switched.Token))).Code);

            var config = NetHelper.HttpWebRequestByPost<JObject>(Url("invoiceclient-web/clientapp/encconfiginfo") + "?token=" + switched.Token, "").Datas.ToObject<BillingstationResult>();
            Assert.Equal("BS01", config.Billingstations.Single().Stationcode);
            Assert.Equal("http", config.Protocol);
            using (var des = new DESCryptoServiceProvider { Key = Encoding.UTF8.GetBytes("<DESKEY>"), IV = Encoding.UTF8.GetBytes("<DES_IV>"), Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            {
                byte[] url = Convert.FromBase64String(config.Url);
                AppConfigHelper.GetInstance().MqUri = Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(url, 0, url.Length));
            }
            // As the card saves the station (GetInvoiceSetting) before it starts the MQ: its taxpayer and device.
            string mechcode = config.Billingstations[0].Taxmeches[0].Mechcode;
            AppConfigHelper.GetInstance().Setting.Nsrsbh = config.Billingstations[0].Nsrsbh;
            AppConfigHelper.GetInstance().Setting.EquipmentCodeList = new List<string> { mechcode };
            var mq = new RabbitMqService(mechcode);
            try
            {
                Assert.True(mq.Start());
            }
            finally
            {
                mq.Stop();
            }
        }

        [Fact]
        public void Login_WithAWrongPassword_GivesTheFailureCodeAndTheTriesLeft_AndAnUnverifiedUserItsLoginsLeft()
        {
            var helper = AbstractLogin.GetLoginHelper(cloud.BaseUrl);

            var wrong = Login(helper, "zhangsan", "wrong");
            Assert.Equal("4001", wrong.Code);
            Assert.Contains("还可以尝试4次", wrong.Msg);

            var unverified = Login(helper, "lisi", "Pass1234");
            Assert.Equal("9010", unverified.Code);
            Assert.Equal(1, unverified.Datas.RemainTimes);
        }
    }
}
