using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;
using RabbitMQ.Client;
using RestSharp;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.DB;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.MQ;
using peldavik.windows.dzfp.Net.Rest;
using peldavik.windows.dzfp.Tests.TaxDevice;
using Xunit;

namespace peldavik.windows.dzfp.Tests.Net
{
    /// <summary>
    /// The command channel against the cloud stand-in, the RabbitMQ consumer and the return
    /// messages against the local RabbitMQ (guest on 127.0.0.1), and the REST helper.
    /// </summary>
    public class NetTests : IClassFixture<Cloud>, IDisposable
    {
        public const string Nsrsbh = "91320000MA1XXXXX0A";
        public const string MqUri = "guest:guest@127.0.0.1:5672/";
        private const string MessagePath = "/clientmessage/privateapi/clientapp/v2/message";
        private readonly Cloud cloud;
        private readonly PluggedDevice device = new PluggedDevice("hx");

        public NetTests(Cloud cloud)
        {
            this.cloud = cloud;
            cloud.Reset();
            var config = AppConfigHelper.GetInstance();
            config.RealDomainUrl = cloud.BaseUrl;
            config.Corpid = "corp1";
            config.MqUri = MqUri;
            config.Setting.Nsrsbh = Nsrsbh;
            config.Setting.EquipmentCode = "EQ1";
        }

        public void Dispose()
        {
            device.Dispose();
        }

        [Fact]
        public void CommandChannel_QueuesTheCommandWithItsAck_AndTheAnswerReachesThePlatform()
        {
            var client = new RealtimeClient { IsServiceChecked = true };
            bool connected = false;
            client.OnConnected += () => connected = true;
            RealtimeClient.resetEvent.Reset();
            while (MessageListener.message.TryTake(out _)) { }
            try
            {
                client.Connect(EnvironmentConfig.Create(cloud.BaseUrl + "/output-client"), "sign=s&nsrsbh=" + Nsrsbh + "&skpbh=EQ1", "output-message", true);

                Assert.True(client.IsConnected);
                Assert.True(Wait.Until(() => connected));
                Assert.Equal(1, cloud.Emit("output-message", new { context = new { id = "c1", type = "InvoiceApply" }, data = "x" }));
                Assert.True(MessageListener.message.TryTake(out object[] args, 10000));
                MessageListener.GetRequestAndAck(args, out string request, out IAck ack);
                Assert.Equal("c1", (string)JObject.Parse(request)["context"]["id"]);
                ack.Call("{\"answer\":\"done\"}");
                Assert.True(Wait.Until(() => cloud.Call("/test/acks").Any(a => a["args"][0].ToString().Contains("done"))));
                Assert.Equal("EQ1", (string)cloud.Call("/test/clients").Single()["query"]["skpbh"]);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void CommandChannel_WithNoServer_FailsAfterItsWait()
        {
            var client = new RealtimeClient { IsServiceChecked = true };
            RealtimeClient.resetEvent.Reset();
            try
            {
                var ex = Assert.Throws<Exception>(() => client.Connect(EnvironmentConfig.Create("http://127.0.0.1:9/output-client"), "sign=s", "output-message", true));
                Assert.Equal("SocketIO队列连接失败", ex.Message);
                Assert.False(client.IsConnected);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void RabbitMq_ConsumesTheDevicesQueue_AndASecondAssistantIsRefused()
        {
            string equipment = "EQ" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string queue = "INVOICE-" + Nsrsbh + "-" + equipment;
            var received = new List<Dictionary<string, object>>();
            NoticeEventClass.ConsumerReceived = m => received.Add(m);
            var service = new RabbitMqService(equipment);
            var second = new RabbitMqService(equipment);
            try
            {
                Assert.True(service.Start());
                service.startRecvMsg();
                using (var conn = new ConnectionFactory { Uri = new Uri("amqp://" + MqUri) }.CreateConnection())
                using (var channel = conn.CreateModel())
                {
                    string json = "{\"context\":{\"id\":\"m1\",\"type\":\"InvoiceApply\"},\"data\":\"发票\"}";
                    channel.BasicPublish("", queue, null, Encoding.GetEncoding("GBK").GetBytes(json));

                    Assert.True(Wait.Until(() => received.Count == 1));
                    Assert.Equal("发票", received[0]["data"]);
                    Assert.Contains("m1", received[0]["context"].ToString());
                    Assert.True(Wait.Until(() => channel.QueueDeclarePassive(queue).MessageCount == 0 && channel.QueueDeclarePassive(queue).ConsumerCount == 1));

                    Assert.False(second.Start());
                    Assert.Contains("已被其他助手连接", second.ErrorMsg.Single());
                    channel.QueueDelete(queue);
                }
            }
            finally
            {
                NoticeEventClass.ConsumerReceived = null;
                service.Stop();
                second.Stop();
            }
        }

        [Fact]
        public void ReturnMessage_OverHttp_PostsBase64GbkJson_AndTheDbRowEndsSuccessOrFailure()
        {
            AppConfigHelper.GetInstance().Protocol = "http";
            string ok = Guid.NewGuid().ToString("N"), failed = Guid.NewGuid().ToString("N");
            var helper = new ReturnMessageHelper();

            helper.SendReturnMessage(new { fpqqlsh = ok, msg = "开票成功" }, new Dictionary<string, object> { { "fpqqlsh", ok } });
            cloud.Reply(MessagePath, 200, new { code = "9999", msg = "失败" });
            helper.SendReturnMessage(new { fpqqlsh = failed }, new Dictionary<string, object> { { "fpqqlsh", failed } });

            var posted = cloud.Kept(MessagePath);
            Assert.Equal("开票成功", (string)posted[0]["data"]["msg"]);
            Assert.Equal(Nsrsbh, (string)posted[0]["json"]["context"]["Nsrsbh"]);
            Assert.Equal(4, posted.Count);
            var unsent = Db.GetInstance().GetUnsentReturnMsgs();
            Assert.DoesNotContain(unsent, m => m.Fpqqlsh == ok);
            Assert.Equal("失败", unsent.Single(m => m.Fpqqlsh == failed).Status);
        }

        [Fact]
        public void ReturnMessage_OverRabbitMq_LandsInTheClientQueueUnderTheTaxpayersKey()
        {
            AppConfigHelper.GetInstance().Protocol = "mq";
            using (var conn = new ConnectionFactory { Uri = new Uri("amqp://" + MqUri) }.CreateConnection())
            using (var channel = conn.CreateModel())
            using (var helper = new ReturnMessageHelper())
            {
                channel.QueueDeclare("invoice-client-queue", true, false, false, null);
                channel.QueuePurge("invoice-client-queue");
                Assert.True(helper.Start());

                helper.SendReturnMessage(new { msg = "开票成功" }, new Dictionary<string, object> { { "fpqqlsh", "r1" } });

                BasicGetResult got = null;
                Assert.True(Wait.Until(() => (got = channel.BasicGet("invoice-client-queue", true)) != null));
                Assert.Equal(Nsrsbh + "_KEY", got.RoutingKey);
                Assert.Equal(AppConfigHelper.GetInstance().Exchange, got.Exchange);
                var message = JObject.Parse(Encoding.GetEncoding("GBK").GetString(got.Body.ToArray()));
                Assert.Equal("开票成功", (string)message["data"]["msg"]);
                Assert.Equal("r1", Encoding.UTF8.GetString((byte[])got.BasicProperties.Headers["fpqqlsh"]));
            }
        }

        [Fact]
        public void ReturnMessage_OverRabbitMq_AnExchangeOfAnotherKind_EndsTheSendInsteadOfReconnectingForever()
        {
            var config = AppConfigHelper.GetInstance();
            config.Protocol = "mq";
            string exchange = config.Exchange;
            config.Exchange = "fanout-" + Guid.NewGuid().ToString("N");
            using (var conn = new ConnectionFactory { Uri = new Uri("amqp://" + MqUri) }.CreateConnection())
            using (var channel = conn.CreateModel())
            using (var helper = new ReturnMessageHelper())
            {
                channel.ExchangeDeclare(config.Exchange, ExchangeType.Fanout);
                try
                {
                    Assert.True(helper.Start());
                    Assert.True(System.Threading.Tasks.Task.Run(() => helper.SendReturnMessage(new { msg = "开票成功" })).Wait(10000));
                }
                finally
                {
                    channel.ExchangeDelete(config.Exchange);
                    config.Exchange = exchange;
                }
            }
        }

        [Fact]
        public void RepeatExecute_GivesDatasOnSuccess_AndRetriesAFailure_WhoseMessageTheCallerGets()
        {
            string path = "/clientmessage/privateapi/clientapp/tax/print";
            cloud.Reply(path, 200, new { code = "0000", datas = new { n = 1 } });
            Assert.Equal(0, NetHelper.RepeatExecute(new RestRequest(path.Substring(1), Method.POST), out string datas, 3, cloud.BaseUrl));
            Assert.Contains("\"n\"", datas);

            cloud.Reply(path, 200, new { code = "2001", msg = "没有权限" });
            Assert.Equal(-1, NetHelper.RepeatExecute(new RestRequest(path.Substring(1), Method.POST), out datas, 3, cloud.BaseUrl));
            Assert.Null(datas);
            Assert.Equal(4, cloud.Kept(path).Count);
            var response = NetHelper.HttpWebRequestByGet<string>(cloud.BaseUrl + path);
            Assert.Equal("2001", response.Code);
            Assert.Equal("没有权限", response.Msg);
        }
    }
}
