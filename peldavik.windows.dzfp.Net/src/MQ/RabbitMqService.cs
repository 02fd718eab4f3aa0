/*
 * Consumes invoice messages from one RabbitMQ queue per taxpayer and equipment code. Start closes
 * any earlier session, checks the configuration and connects to the first reachable host parsed
 * from the configured URI. It then declares the queue when it is missing and starts a manual-ack
 * consumer that takes one message at a time. Each delivery waits on a gate that StartRecvMsg
 * opens, is handed to NoticeEventClass, and is then acked unless a stop was requested.
 */
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Collections.Generic;
using System.Text;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Interfaces;
using peldavik.windows.dzfp.Contract.Models;
using System.Threading;
using peldavik.windows.dzfp.Contract.MyException;

namespace peldavik.windows.dzfp.Net.MQ
{
    public class RabbitMqService : IService
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public Action startRecvMsg;

        private const string Gbk = "GBK";

        /// <summary>
        /// Starts closed, so Consumer_Received blocks every delivery until StartRecvMsg sets it.
        /// Nothing in this class resets it, so once open it stays open.
        /// </summary>
        private ManualResetEvent resetEvent = new ManualResetEvent(false);

        public string _equipmentCode = "";
        #region Non-Public Members

        /// <summary> The channel </summary>
        private IModel _channel;

        /// <summary> The connection </summary>
        private IConnection _connection;

        /// <summary>
        /// Static, so shared by all instances: the userinfo@host/vhost string that last connected.
        /// Start reuses it rather than walking the host list, and Stop clears it whenever it closes
        /// an open channel or connection.
        /// </summary>
        private static string _connectedUristring = string.Empty;

        /// <summary> The factory </summary>
        private readonly ConnectionFactory _factory;

        /// <summary> The consumer tag </summary>
        private readonly string _consumerTag;

        #endregion Non-Public Members

        #region Methods

        /// <summary> Initializes a new instance of the <see cref="RabbitMqService"/> class. </summary>
        public RabbitMqService(string equipmentCode, string publicVersion = "1.0.0.0")
        {
            startRecvMsg += StartRecvMsg;
            ErrorMsg = new List<string>();
            _equipmentCode = equipmentCode;

            _factory = new ConnectionFactory();
            // Client-side recovery reconnects every 10 seconds after a network failure and
            // restores queues, bindings and consumers. The 30-second heartbeat lets a dead
            // connection be noticed.
            _factory.AutomaticRecoveryEnabled = true;
            _factory.NetworkRecoveryInterval = TimeSpan.FromSeconds(10);
            _factory.TopologyRecoveryEnabled = true;
            _factory.RequestedHeartbeat = TimeSpan.FromSeconds(30);

            // IP address, machine name and version joined by '#', for example ip#PC01#1.0.0.0.
            // Stop cancels the consumer by this tag.
            _consumerTag = ProgramHelper.GetIpAddress() + "#" + Environment.MachineName + "#" + publicVersion;
        }

        public List<string> ErrorMsg { get; set; }

        public void StartRecvMsg()
        {
            logger.Info("..................Mq SetEvent................");
            resetEvent.Set();
        }

        /// <summary>
        /// Newtonsoft returns a nested JSON object as a JObject whose ToString is its JSON text,
        /// and that text is parsed again into a Context. A missing key, a null value or empty text
        /// gives null.
        /// </summary>
        private Context GetContext(Dictionary<string, object> messageObj)
        {
            messageObj.TryGetValue("context", out var context);

            if (string.IsNullOrEmpty(context?.ToString()))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<Context>(context.ToString());
        }

        /// <summary>
        /// Expands one multi-host URI into one URI per host. For example, "u:p@h1:5672,h2:5672/vh"
        /// gives vhost "vh" after the first '/', and hosts h1:5672 and h2:5672 after splitting on
        /// ',' and '@'. The result is "u:p@h1:5672/vh" and "u:p@h2:5672/vh". A string with no '/',
        /// or a first entry with no '@', throws.
        /// </summary>
        private List<string> GetUris(string uristring)
        {
            var hosts = new List<string>();

            var userInfo = string.Empty;
            var virtualhost = string.Empty;

            var index = uristring.IndexOf('/');
            virtualhost = uristring.Substring(index + 1, uristring.Length - index - 1);

            var hostaddresses = uristring.Substring(0, index).Split(',');

            var hostinfo = hostaddresses[0].Split('@');
            hosts.Add(hostinfo[1]);
            userInfo = hostinfo[0];

            if (hostaddresses.Length > 1)
            {
                for (var i = 1; i < hostaddresses.Length; i++)
                {
                    hosts.Add(hostaddresses[i]);
                }
            }

            var uris = new List<string>();
            foreach (var host in hosts)
            {
                uris.Add($"{userInfo}@{host}/{virtualhost}");
            }

            return uris;
        }

        #region Public Members

        /// <summary> Starts this Services. </summary>
        /// <returns> True if it succeeds, false if it fails. </returns>
        public bool Start()
        {
            try
            {
                // Closes any previous channel and connection first, so a restart does not leave
                // the old consumer running beside the new one.
                Stop();

                logger.Info("连接MQ");

                var mqUri = AppConfigHelper.GetInstance().MqUri;
                var exchange = AppConfigHelper.GetInstance().Exchange;
                var setting = AppConfigHelper.GetInstance().Setting;
                if (string.IsNullOrEmpty(mqUri) || string.IsNullOrEmpty(exchange))
                {
                    logger.Error("连接MQ失败：exchange为空或者mqUri为空");
                    return false;
                }

                // Passes when either an equipment code or a non-empty code list is set. The queue
                // name below still uses _equipmentCode from the constructor.
                if (string.IsNullOrEmpty(setting?.EquipmentCode) && setting.EquipmentCodeList.Count == 0)
                {
                    logger.Error("连接MQ失败：设备号为空");
                    return false;
                }

                if (string.IsNullOrEmpty(setting.Nsrsbh))
                {
                    logger.Error("连接MQ失败：纳税人为空");
                    return false;
                }

                // A remembered host is tried alone. If it fails, the exception reaches the outer
                // catch and Start returns false without falling back to the host list.
                if (!string.IsNullOrEmpty(_connectedUristring))
                {
                    _factory.Uri = new Uri("amqp://" + _connectedUristring);
                    _connection = _factory.CreateConnection();
                }
                else
                {
                    foreach (var uri in GetUris(mqUri))
                    {
                        try
                        {
                            _factory.Uri = new Uri("amqp://" + uri);
                            _connection = _factory.CreateConnection();
                            _connectedUristring = uri;
                            break;
                        }
                        catch (Exception ex)
                        {
                            logger.Info($"{_factory.HostName}连接失败，message:{ex.Message},stacktrace:{ex.StackTrace},innerex:{ex.InnerException}");
                        }
                    }
                }



                // If no host connected, this call throws and Start returns false through the outer
                // catch.
                _channel = _connection.CreateModel();
                // For example, taxpayer 91X and equipment E01 give INVOICE-91X-E01.
                var queue = "INVOICE-" + setting.Nsrsbh + "-" + _equipmentCode;
                // IsQueueExists throws when the queue already has a consumer. That lands in the
                // outer catch, so Start returns false with the reason recorded in ErrorMsg.
                if (!IsQueueExists(queue))
                {
                    #region queueDeclare
                    IDictionary<string, object> args = new Dictionary<string, object>();
                    // 30 days in milliseconds is 2,592,000,000, which exceeds int.MaxValue; the
                    // long literal makes the product long. The broker deletes the queue after that
                    // long unused, and lazy mode keeps messages on disk.
                    long expires = 30 * 24 * 60 * 60 * 1000L;
                    args.Add("x-expires", expires);
                    args.Add("x-queue-mode", "lazy");

                    // A passive declare of a missing queue makes the broker close the channel, so
                    // a fresh channel is needed before the real declare.
                    _channel?.Close();
                    _channel = _connection.CreateModel();
                    _channel.QueueDeclare(queue, true, false, false, args);
                    #endregion
                }

                //通过QOS设置每次只推送一条消息
                _channel.BasicQos(0, 1, false);

                var consumer = new EventingBasicConsumer(_channel);
                consumer.Received += Consumer_Received;
                // autoAck is false, so each message stays unacked until Consumer_Received acks it.
                // With the prefetch of 1, the next delivery waits for that ack.
                _channel.BasicConsume(queue, false, _consumerTag, consumer);
                logger.Info("连接MQ成功, queue: " + queue);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException);
            }

            return false;
        }

        /// <summary>
        /// Returns true when the queue exists with no consumers. Returns false when the passive
        /// declare fails for any other reason, a missing queue included. An existing consumer adds
        /// a message to ErrorMsg and throws WhenConsumerExistExcepiotn to the caller.
        /// </summary>
        private bool IsQueueExists(string queue)
        {
            bool result = true;
            try
            {
                var declareRes = _channel.QueueDeclarePassive(queue);
                if (declareRes.ConsumerCount > 0)
                {
                    logger.Info(string.Format("当前队列{0}消费者个数为：{1}", queue, declareRes.ConsumerCount));
                    ErrorMsg.Add("当前队列：" + queue + "已被其他助手连接，请检查确认");
                    throw new WhenConsumerExistExcepiotn("队列消费者重复");
                }
            }
            catch (WhenConsumerExistExcepiotn ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                result = false;
                logger.Info("Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
            }
            return result;
        }

        /// <summary> Stops the Services. </summary>
        /// <returns> True if it succeeds, false if it fails. </returns>
        public bool Stop()
        {
            try
            {
                if (_channel != null && _channel.IsOpen)
                {
                    _channel?.BasicCancel(_consumerTag);
                    _channel?.Close(Constants.ReplySuccess, "Goodbye");
                    _channel = null;
                    _connectedUristring = string.Empty;
                }

                if (_connection != null && _connection.IsOpen)
                {
                    _connection?.Close();
                    _connection = null;
                    _connectedUristring = string.Empty;
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
            }
            // Returns true on both paths; a failure shows only in the log.
            return true;
        }

        public bool StopWhenWindowClosed()
        {
            return Stop();
        }

        private void Consumer_Received(object sender, BasicDeliverEventArgs e)
        {
            logger.Info("..................Mq WaitOne................");
            // Blocks the consumer's dispatch thread until StartRecvMsg has opened the gate.
            resetEvent.WaitOne();
            logger.Info("..................Mq WaitEnd................");
            bool requeue = false;
            try
            {
                logger.Info("接收到MQ消息。");
                var body = e.Body.ToArray();
                var messageObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(Encoding.GetEncoding(Gbk).GetString(body));

                var context = GetContext(messageObj);

                if (context == null)
                {
                    // Returning here still runs the finally block, so a message without context is
                    // acked like any other and leaves the queue.
                    return;
                }

                NoticeEventClass.ConsumerReceived(messageObj);

            }
            catch (Exception ex)
            {
                logger.Error("Consumer_Received Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
            }
            finally
            {
                try
                {
                    // When the handler has flagged a stop, the flag is cleared, the user is told,
                    // and this delivery is left without an ack.
                    if (NoticeEventClass.ShouldStopService)
                    {
                        NoticeEventClass.ShouldStopService = false;
                        NoticeEventClass.StopServices("发票开具出现异常，已停止继续开票，请检查核对发票开具及打印情况。启动服务可继续开票。");

                        logger.Info("已经提示客户误打印发票");
                    }
                    else
                    {
                        // Acks only on an open channel and connection. An unacked message goes
                        // back to the queue when its channel closes.
                        if (_connection != null && _connection.IsOpen && _channel != null && _channel.IsOpen)
                        {
                            if (requeue)
                            {
                                _channel?.BasicNack(e.DeliveryTag, false, true);
                            }
                            else
                            {
                                _channel?.BasicAck(e.DeliveryTag, false);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    logger.Error("响应消息失败：Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException);
                }
            }
        }

        #endregion Public Members

        #endregion Methods
    }
}
