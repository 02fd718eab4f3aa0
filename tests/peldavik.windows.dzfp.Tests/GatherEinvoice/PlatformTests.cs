using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Tests.TaxDevice;
using Xunit;

namespace peldavik.windows.dzfp.Tests.GatherEinvoice
{
    /// <summary>
    /// The platform calls of PrivateApi and CheckNsrsbh against the cloud stand-in, with the login
    /// domain pointed at it and the endpoint map read as the login reads it.
    /// </summary>
    public class PlatformTests : IClassFixture<Cloud>, IDisposable
    {
        private const string Nsrsbh = "91320000MA1XXXXX0A";
        private readonly Cloud cloud;
        private readonly PluggedDevice device = new PluggedDevice("hx");

        public PlatformTests(Cloud cloud)
        {
            this.cloud = cloud;
            cloud.Reset();
            ProgramFolder.Ensure();
            var config = AppConfigHelper.GetInstance();
            config.RealDomainUrl = cloud.BaseUrl;
            config.NetAddr = NetConfigHelper.GetMapFile("NetConfig.txt");
            config.Corpid = "corp1";
            config.Token = "token1";
            config.Setting.Nsrsbh = Nsrsbh;
            config.Setting.EquipmentCodeList = new List<string> { "EQ1", "EQ2" };
        }

        public void Dispose()
        {
            device.Dispose();
        }

        [Theory]
        [InlineData("91320000MA1XXXXX0A", "Y")]
        [InlineData("91320000MA1XXXXX0B", "N")]
        [InlineData("91320000MA1XXXXX0C", "N")]
        public void GetCommuType_IsTheCommandChannelUnlessThePlatformNamesRabbitMqOrNothing(string nsrsbh, string useSocketIo)
        {
            Assert.Equal(useSocketIo, PrivateApi.GetCommuType(nsrsbh));
        }

        [Fact]
        public void ExistConn_GivesTheOtherComputer_WhileItHasTheDeviceOnTheChannel()
        {
            var conns = new List<AssisConn> { new AssisConn { nsrsbh = Nsrsbh, taxMechCode = "EQ1" } };
            Assert.False(PrivateApi.ExistConn(conns, out string ip));
            Assert.Equal("", ip);

            var other = new RealtimeClient { IsServiceChecked = true };
            RealtimeClient.resetEvent.Reset();
            try
            {
                other.Connect(EnvironmentConfig.Create(cloud.BaseUrl + "/output-client"), "sign=s&nsrsbh=" + Nsrsbh + "&skpbh=EQ1&ipclient=192.0.2.7", "output-message", true);
                Assert.True(PrivateApi.ExistConn(conns, out ip));
                Assert.Equal("192.0.2.7", ip);
            }
            finally
            {
                other.Disconnect();
            }
        }

        [Fact]
        public void SendMechStatus_ReportsEachDeviceOfTheTaxpayer()
        {
            PrivateApi.SendMechStatus(PrivateApi.CONNECTED);
            PrivateApi.SendMechStatus(PrivateApi.UNCONNECTED);

            var posted = cloud.Kept("/invoiceclient-web/privateapi/taxmech/status").Select(k => k["json"]).ToList();
            Assert.Equal(new[] { "10 EQ1", "10 EQ2", "20 EQ1", "20 EQ2" }, posted.Select(p => p["mechStatus"] + " " + p["taxMechCode"]));
            Assert.All(posted, p => Assert.Equal(Nsrsbh, (string)p["nsrsbh"]));
        }

        [Fact]
        public void IsTokenExpired_UntilATokenIsSentForTheTaxpayer()
        {
            AppConfigHelper.GetInstance().VerfyUrl = cloud.BaseUrl;
            Assert.True(PrivateApi.IsTokenExpired());
            Assert.Equal(0, PrivateApi.SendToken("tax-token-1"));
            Assert.False(PrivateApi.IsTokenExpired());
        }

        [Fact]
        public void SendEinvoiceDatas_SendsSlicesOfFifty_OnlyTheLastMarkedLast_AndAnEmptyGatherOnce()
        {
            var invoices = Enumerable.Range(1, 120).Select(i => new GatherEinvoiceData { fpdm = "032001900111", fphm = i.ToString("D8") }).ToList();

            Assert.True(PrivateApi.SendEinvoiceDatas(invoices, "g1"));
            Assert.True(PrivateApi.SendEinvoiceDatas(new List<GatherEinvoiceData>(), "g2"));

            var posted = cloud.Kept("/invoiceclient-web/privateapi/einvoice/save").Select(k => k["json"]).ToList();
            Assert.Equal(new[] { "g1 50 False", "g1 50 False", "g1 20 True", "g2 0 True" },
                posted.Select(p => p["gatherSerial"] + " " + ((JArray)p["datas"]).Count + " " + p["isLast"]));
            Assert.Equal("00000101", (string)posted[2]["datas"][0]["fphm"]);
        }

        [Fact]
        public void GetZCM_IsRefused_AndNoCodeIsKept()
        {
            using (new PluggedDevice("ukey"))
            {
                AppConfigHelper.GetInstance().ZCM = null;
                var setting = new InvoiceSetting { Nsrsbh = Nsrsbh };

                var ex = Assert.Throws<Exception>(() => CheckNsrsbh.GetZCM("", null, setting));

                Assert.Contains("获取注册码失败", ex.Message);
                Assert.Null(AppConfigHelper.GetInstance().ZCM);
                Assert.Equal("661234567890", (string)cloud.Kept("/invoiceclient-web/privateapi/taxmech/zcm").Single()["json"]["skph"]);
            }
        }
    }
}
