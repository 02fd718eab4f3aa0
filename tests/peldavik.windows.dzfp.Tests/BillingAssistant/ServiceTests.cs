using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using peldavik.windows.dzfp.Business;
using peldavik.windows.dzfp.Business.IM;
using peldavik.windows.dzfp.Business.Receive;
using peldavik.windows.dzfp.Business.Service;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Interfaces;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.MQ;
using peldavik.windows.dzfp.Tests.TaxDevice;
using Xunit;

namespace peldavik.windows.dzfp.Tests.BillingAssistant
{
    /// <summary>
    /// The service of an HX device as CardSettingBase starts it (DoStartService, CompleteService)
    /// and stops it, on the channel the platform names for the taxpayer. The card view model is WPF
    /// and does not load under Mono, so the test builds the same services in the same order;
    /// OutPutInstantMessageService.Start reads the version from the command line, which the test
    /// host fills, so its MessageDispatchServer is started as Start does.
    /// </summary>
    public class ServiceTests : IClassFixture<Cloud>, IDisposable
    {
        private readonly Cloud cloud;
        private readonly PluggedDevice device = new PluggedDevice("hx");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"));

        public ServiceTests(Cloud cloud)
        {
            this.cloud = cloud;
            cloud.Reset();
            ProgramFolder.Ensure();
            var config = AppConfigHelper.GetInstance();
            config.RealDomainUrl = cloud.BaseUrl;
            config.NetAddr = NetConfigHelper.GetMapFile("NetConfig.txt");
            config.MqUri = Net.NetTests.MqUri;
            config.Protocol = "http";
            config.UseSocketIo = null;
            // The tax software's folder, without its result folders yet: the service makes them.
            config.Setting.SoftFolder = folder;
            Directory.CreateDirectory(folder);
            while (MessageListener.message.TryTake(out _)) { }
        }

        public void Dispose()
        {
            NoticeEventClass.ConsumerReceived = null;
            device.Dispose();
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData("91320000MA1XXXXX0A", "Y")]
        [InlineData("91320000MA1XXXXX0B", "N")]
        public void Service_OnThePlatformsChannel_TurnsARequestIntoTheFile_AndTheResultIntoTheReturnMessage_UntilStopped(string nsrsbh, string useSocketIo)
        {
            var config = AppConfigHelper.GetInstance();
            config.Setting.Nsrsbh = nsrsbh;
            config.Setting.EquipmentCodeList = new List<string> { "EQ9" };
            NoticeEventClass.ConsumerReceived = new ReceiveMsgFactory().Consumer_Received;
            var mq = new RabbitMqService("EQ9");
            var server = new MessageDispatchServer();
            var listeners = new CompositeService(new List<IService> { new EinvoiceFileListenerService(mq), new PaperInvoiceFileListenerService(mq) });
            var services = new List<IService> { listeners };
            string fpqqlsh = Guid.NewGuid().ToString("N");
            var apply = Business.BusinessTests.Apply(fpqqlsh, peldavik.windows.dzfp.Common.Common.Dzfp);
            try
            {
                config.UseSocketIo = PrivateApi.GetCommuType(nsrsbh);
                Assert.Equal(useSocketIo, config.UseSocketIo);
                if (config.UseSocketIo == "N")
                {
                    Assert.True(mq.Start());
                    mq.startRecvMsg();
                    services.Add(mq);
                }
                else
                {
                    server.Start(EnvironmentConfig.Create(cloud.BaseUrl + "/output-client"), "sign=" + SignUtils.Sign() + "&nsrsbh=" + nsrsbh + "&skpbh=EQ9", "output-message", true);
                }
                Assert.True(listeners.Start());
                PrivateApi.SendMechStatus(PrivateApi.CONNECTED);

                if (config.UseSocketIo == "N")
                {
                    Publish("INVOICE-" + nsrsbh + "-EQ9", JObject.FromObject(apply).ToString());
                }
                else
                {
                    cloud.Emit("output-message", apply);
                    Business.BusinessTests.DispatchQueued();
                }
                Assert.True(Wait.Until(() => File.Exists(Path.Combine(folder, "in", "电子发票_" + fpqqlsh + ".xml"))));
                Business.BusinessTests.Drop(folder, "电子发票_" + fpqqlsh + ".xml", fpqqlsh, "00000000", "", "00000001");
                Assert.True(Wait.Until(() => cloud.Kept("/clientmessage/privateapi/clientapp/v2/message").Count == 1));
            }
            finally
            {
                PrivateApi.SendMechStatus(PrivateApi.UNCONNECTED);
                services.ForEach(s => s.Stop());
                server.Stop();
                if (config.UseSocketIo == "N") Publish("INVOICE-" + nsrsbh + "-EQ9", null);
            }

            Business.BusinessTests.Drop(folder, "电子发票_after.xml", "after", "00000000", "", "00000001");
            System.Threading.Thread.Sleep(500);
            Assert.True(File.Exists(Path.Combine(folder, "out", "电子发票_after.xml")));
            Assert.Equal(new[] { "10", "20" }, cloud.Kept("/invoiceclient-web/privateapi/taxmech/status").Select(k => (string)k["json"]["mechStatus"]));
            Assert.Contains("<FPQQLSH>" + fpqqlsh + "</FPQQLSH>", (string)cloud.Kept("/clientmessage/privateapi/clientapp/v2/message").Single()["data"]["content"]);
        }

        [Fact]
        public void VatChannel_TokenNotify_RestartsTheCardsTokenMonitor_AndIsAcked()
        {
            bool restarted = false;
            NoticeEventClass.RestartTokenMonitor = () => restarted = true;
            var server = new MessageDispatchServer();
            try
            {
                // As InstantMessageService.Start: the taxpayer's VAT channel on the platform's root.
                server.Start(EnvironmentConfig.Create(AppConfigHelper.GetServerAddr(cloud.BaseUrl)), "sign=" + SignUtils.Sign() + "&nsrsbh=" + Net.NetTests.Nsrsbh, "vat-message", true);
                cloud.Emit("vat-message", new { context = new { id = "v1", type = "token-notify" }, data = new { } });
                Business.BusinessTests.DispatchQueued();
                Assert.True(Wait.Until(() => cloud.Call("/test/acks").Any(a => a["args"].ToString().Contains("token-notify-response"))));
                Assert.True(restarted);
            }
            finally
            {
                NoticeEventClass.RestartTokenMonitor = null;
                server.Stop();
            }
        }

        /// <summary>
        /// Publishes a message to the queue, or deletes the queue when there is none.
        /// </summary>
        private static void Publish(string queue, string json)
        {
            using (var conn = new ConnectionFactory { Uri = new Uri("amqp://" + Net.NetTests.MqUri) }.CreateConnection())
            using (var channel = conn.CreateModel())
            {
                if (json == null)
                {
                    channel.QueueDelete(queue);
                    return;
                }
                channel.BasicPublish("", queue, null, Encoding.GetEncoding("GBK").GetBytes(json));
            }
        }
    }
}
