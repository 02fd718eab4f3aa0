using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;
using RabbitMQ.Client;
using peldavik.windows.dzfp.Business.IM;
using peldavik.windows.dzfp.Business.Receive;
using peldavik.windows.dzfp.Business.Service;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.DB;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.MQ;
using peldavik.windows.dzfp.Tests.TaxDevice;
using Xunit;

namespace peldavik.windows.dzfp.Tests.Business
{
    /// <summary>
    /// Commands from the platform (command channel or RabbitMQ) through MessageDispatchServer and
    /// ReceiveMsgFactory to the tax software's request files, and its result files back to the
    /// platform, with the folders of InvoiceSetting in a temporary directory.
    /// </summary>
    public class BusinessTests : IClassFixture<Cloud>, IDisposable
    {
        private const string Nsrsbh = "91320000MA1XXXXX0A";
        private readonly Cloud cloud;
        private readonly PluggedDevice device = new PluggedDevice("hx");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "invoice-" + Guid.NewGuid().ToString("N"));

        public BusinessTests(Cloud cloud)
        {
            this.cloud = cloud;
            cloud.Reset();
            var config = AppConfigHelper.GetInstance();
            config.RealDomainUrl = cloud.BaseUrl;
            config.Corpid = "corp1";
            config.MqUri = Net.NetTests.MqUri;
            config.Protocol = "http";
            config.Setting.Nsrsbh = Nsrsbh;
            config.Setting.EquipmentCode = "EQ1";
            config.Setting.InputFolder = Path.Combine(folder, "in");
            config.Setting.OutputFolder = Path.Combine(folder, "out");
            config.Setting.PaperInputFolder = Path.Combine(folder, "paperin");
            config.Setting.PaperOutputFolder = Path.Combine(folder, "paperout");
            Directory.CreateDirectory(config.Setting.OutputFolder);
            NoticeEventClass.ConsumerReceived = new ReceiveMsgFactory().Consumer_Received;
            while (MessageListener.message.TryTake(out _)) { }
        }

        public void Dispose()
        {
            NoticeEventClass.ConsumerReceived = null;
            device.Dispose();
            Directory.Delete(folder, true);
        }

        internal static object Apply(string fpqqlsh, string fpjz)
        {
            return new { context = new { id = "c-" + fpqqlsh, type = "InvoiceApply" }, data = new { fpqqlsh, fpjz, fplx = "1", data = "<FPKJ><FPQQLSH>" + fpqqlsh + "</FPQQLSH></FPKJ>" } };
        }

        /// <summary>
        /// One turn of the program's message loop (CardSettingBase.ProcessMessage).
        /// </summary>
        internal static void DispatchQueued()
        {
            Assert.True(MessageListener.message.TryTake(out object[] args, 10000));
            MessageListener.GetRequestAndAck(args, out string command, out IAck ack);
            new MessageDispatchServer().Client_OnCommandReceived(command, ack);
        }

        [Fact]
        public void InvoiceApply_ByCommand_BecomesTheRequestFile_ElectronicOrPaper_AndIsAcked()
        {
            var server = new MessageDispatchServer();
            try
            {
                server.Start(EnvironmentConfig.Create(cloud.BaseUrl + "/output-client"), "sign=s&nsrsbh=" + Nsrsbh + "&skpbh=EQ1", "output-message", true);
                cloud.Emit("output-message", Apply("e1", peldavik.windows.dzfp.Common.Common.Dzfp));
                cloud.Emit("output-message", Apply("p1", "纸质发票"));
                DispatchQueued();
                DispatchQueued();
            }
            finally
            {
                server.Stop();
            }

            string file = Path.Combine(folder, "in", "电子发票_e1.xml");
            Assert.Contains("<Fpqqlsh>e1</Fpqqlsh>", File.ReadAllText(file));
            Assert.True(File.Exists(Path.Combine(folder, "paperin", "纸质发票_p1.xml")));
            Assert.Equal("1", Db.GetInstance().GetInvoiceApply("e1").Fplx);
            Assert.True(Wait.Until(() => cloud.Call("/test/acks").Count() == 2));
        }

        [Fact]
        public void InvoiceApply_ByRabbitMq_BecomesTheRequestFile()
        {
            var service = new RabbitMqService("EQ-mq");
            try
            {
                Assert.True(service.Start());
                service.startRecvMsg();
                using (var conn = new ConnectionFactory { Uri = new Uri("amqp://" + Net.NetTests.MqUri) }.CreateConnection())
                using (var channel = conn.CreateModel())
                {
                    string json = JObject.FromObject(Apply("m1", peldavik.windows.dzfp.Common.Common.Dzfp)).ToString();
                    channel.BasicPublish("", "INVOICE-" + Nsrsbh + "-EQ-mq", null, Encoding.GetEncoding("GBK").GetBytes(json));
                    Assert.True(Wait.Until(() => File.Exists(Path.Combine(folder, "in", "电子发票_m1.xml"))));
                    channel.QueueDelete("INVOICE-" + Nsrsbh + "-EQ-mq");
                }
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void ResultFile_IsKeptAsHistory_AndItsResultGoesBack_SuccessOrFailure_IgnoredFilesStay()
        {
            string fpqqlsh = Guid.NewGuid().ToString("N");
            NoticeEventClass.ConsumerReceived(JObject.FromObject(Apply(fpqqlsh, peldavik.windows.dzfp.Common.Common.Dzfp)).ToObject<Dictionary<string, object>>());
            var listener = new EinvoiceFileListenerService(new RabbitMqService("EQ1"));
            Assert.True(listener.Start());
            try
            {
                Drop("电子发票_" + fpqqlsh + ".xml", fpqqlsh, "00000000", "开具成功", "00012345");
                Drop("电子发票_f" + fpqqlsh + ".xml", "f" + fpqqlsh, "9999", "税控设备错误", "");
                Drop("其他_" + fpqqlsh + ".xml", "o" + fpqqlsh, "00000000", "", "");
                Assert.True(Wait.Until(() => cloud.Kept("/clientmessage/privateapi/clientapp/v2/message").Count == 2));
            }
            finally
            {
                listener.Stop();
            }

            var his = Db.GetInstance().GetInvoiceHisPageInfo(0, 10, "0", fpqqlsh, null).Single();
            Assert.Equal(new[] { "032001900111", "00012345", "20240105103000", "1", "EInvoice" }, new[] { his.Fpdm, his.Fphm, his.Kprq, his.Fplx, his.Status });
            var sent = cloud.Kept("/clientmessage/privateapi/clientapp/v2/message").Select(k => k["data"]).ToList();
            Assert.Equal(new[] { "00000000 EInvoice", "9999 EInvoice" }, sent.Select(d => d["code"] + " " + d["invoiceType"]).OrderBy(d => d));
            Assert.Contains("税控设备错误", (string)sent.Single(d => (string)d["code"] == "9999")["msg"]);
            Assert.Empty(Db.GetInstance().GetInvoiceHisPageInfo(0, 10, "0", "f" + fpqqlsh, null));
            Assert.True(File.Exists(Path.Combine(folder, "out", "其他_" + fpqqlsh + ".xml")));
            Assert.True(File.Exists(Path.Combine(folder, "out", "bak", "电子发票_" + fpqqlsh + ".xml")));
        }

        private void Drop(string name, string fpqqlsh, string code, string msg, string fphm)
        {
            Drop(folder, name, fpqqlsh, code, msg, fphm);
        }

        /// <summary>
        /// A result file of the tax software, written beside the output folder and moved into it
        /// whole, as the tax software leaves it.
        /// </summary>
        internal static void Drop(string folder, string name, string fpqqlsh, string code, string msg, string fphm)
        {
            string temp = Path.Combine(folder, name + ".part");
            File.WriteAllText(temp, "<?xml version=\"1.0\" encoding=\"GBK\"?><business><FPQQLSH>" + fpqqlsh + "</FPQQLSH><FP_DM>032001900111</FP_DM><FP_HM>" + fphm
                + "</FP_HM><KPRQ>20240105103000</KPRQ><RETURNCODE>" + code + "</RETURNCODE><RETURNMSG>" + msg + "</RETURNMSG></business>", Encoding.GetEncoding("GBK"));
            File.Move(temp, Path.Combine(folder, "out", name));
        }

        [Fact]
        public void HttpCommand_RunsTheRequestHere_AndTheAckCarriesItsStatusAndBody()
        {
            var ack = new RecordingAck();
            string url = cloud.BaseUrl + "/invoiceclient-web/privateapi/taxmech/taxaddress?nsrsbh=" + Nsrsbh;

            new MessageDispatchServer().Client_OnCommandReceived(new JObject { ["context"] = new JObject { ["id"] = "h1", ["type"] = "http" }, ["data"] = new JObject { ["url"] = url, ["method"] = "get" } }.ToString(), ack);

            var answer = JObject.Parse((string)ack.Calls.Single()[0]);
            Assert.Equal(200, (int)answer["data"]["statusCode"]);
            Assert.Contains("etax-auth.jiangsu.example", (string)answer["data"]["response"]);
            Assert.Equal("h1", (string)answer["context"]["id"]);
        }

        [Fact]
        public void HandOverCommand_StopsTheServicesWithItsMessage()
        {
            string stopped = null;
            NoticeEventClass.StopServices = m => stopped = m;
            var ack = new RecordingAck();
            try
            {
                new MessageDispatchServer().Client_OnCommandReceived("{\"context\":{\"id\":\"t1\",\"type\":\"client-hand-reponse\"},\"data\":\"x\"}", ack);
            }
            finally
            {
                NoticeEventClass.StopServices = null;
            }
            Assert.Equal("当前开票点已被其他助手连接，请检查确认", stopped);
            Assert.Single(ack.Calls);
        }

        [Fact]
        public void UndecodableCommand_IsAnsweredWithTheRawRequest_AndWithoutAckDoesNotThrow()
        {
            var ack = new RecordingAck();
            new MessageDispatchServer().Client_OnCommandReceived("not a command", ack);
            Assert.Equal("not a command", ack.Calls.Single()[0]);

            new MessageDispatchServer().Client_OnCommandReceived("not a command", null);
        }

        private class RecordingAck : IAck
        {
            public readonly List<object[]> Calls = new List<object[]>();

            public void Call(params object[] args)
            {
                Calls.Add(args);
            }
        }
    }
}
