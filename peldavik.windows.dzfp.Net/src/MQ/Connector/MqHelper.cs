/*
 * Sends invoice results back to the platform over one of two paths, chosen on each call by the
 * configured Protocol: an HTTP POST, with a local DB record, when it is "http", or otherwise a
 * persistent publish to the configured direct exchange. Both send methods share one private
 * instance, obtained through GetInstance. The publish path reuses the cached _channel and
 * _connection across calls. ConnectionMq must run before each publish, because it creates or
 * repairs that connection and declares the exchange. The print-task send only has the HTTP path.
 */
using Newtonsoft.Json;
using RabbitMQ.Client;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Common.Text;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.DB;
using peldavik.windows.dzfp.Net.Rest;

namespace peldavik.windows.dzfp.Net.MQ.Connector
{
    /// <summary>
    /// Process-wide singleton that sends results over a lazily opened connection with automatic
    /// recovery.
    /// </summary>
    public class MqHelper
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created eagerly when the type initializes. The constructor only configures the factory,
        /// so no connection opens until the first publish.
        /// </summary>
        private static readonly MqHelper Instance = new MqHelper();

        private readonly ConnectionFactory _factory;
        private IModel _channel;
        private IConnection _connection;

        private static readonly string _invoiceClientQueue = "invoice-client-queue";

        private MqHelper()
        {
            _factory = new ConnectionFactory();
            // After a network failure the client retries every 15 seconds. Topology recovery then
            // redeclares the exchange, queue and binding made on that connection. The Uri is set
            // later in ConnectionMq.
            _factory.AutomaticRecoveryEnabled = true;
            _factory.NetworkRecoveryInterval = TimeSpan.FromSeconds(15);
            _factory.TopologyRecoveryEnabled = true;
            _factory.RequestedHeartbeat = TimeSpan.FromSeconds(30);
        }

        public static MqHelper GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Only Data is turned into JSON and Base64-encoded from its GBK bytes, while Context is
        /// copied unchanged. The HTTP callers then serialize the whole wrapper a second time.
        /// </summary>
        private MqMessage<String> ConvertToBase64MqMessage<T>(MqMessage<T> mqMessage)
        {
            return new MqMessage<string>()
            {
                Context = mqMessage.Context,
                Data = TextUtil.Base64Encode(JsonConvert.SerializeObject(mqMessage.Data), Encoding.GetEncoding("GBK"))
            };
        }

        /// <summary>
        /// Same flow as ReturnMessageHelper.SendReturnMessage, except the caller supplies the whole
        /// message, context included.
        /// </summary>
        public void SendReturnMessage<T>(MqMessage<T> mqMessage, IDictionary<string, object> headers = null)
        {
            try
            {
                var protocol = AppConfigHelper.GetInstance().Protocol;
                logger.Info("SendReturnMessage Protocol:" + protocol);
                // Protocol is compared case-insensitively, so "HTTP" also posts. Null, empty or
                // any other value publishes to the queue instead.
                if (!string.IsNullOrEmpty(protocol) && "http".Equals(protocol.ToLower()))
                {
                    var returnMsg = new InvoiceReturn();

                    object fpqqlsh = null;
                    // The fpqqlsh header is optional. Without headers or without that key, the
                    // stored record's Fpqqlsh is null.
                    headers?.TryGetValue("fpqqlsh", out fpqqlsh);
                    returnMsg.Fpqqlsh = fpqqlsh?.ToString();

                    var returnHttpMsg = JsonConvert.SerializeObject(this.ConvertToBase64MqMessage(mqMessage));

                    returnMsg.MqMessage = returnHttpMsg;
                    returnMsg.Status = "待回传";
                    returnMsg.Ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // The row is stored as pending before the POST, so a crash during the send
                    // leaves it pending. It is then updated once with the outcome.
                    Db.GetInstance().InsertReturnMsg(returnMsg);

                    var httpReq = new RestRequest("clientmessage/privateapi/clientapp/v2/message", Method.POST);
                    httpReq.AddHeader("sign", SignUtils.Sign(default(IDictionary<string, string>)));
                    // GBK round trip through the system code page, as in the reply path.
                    byte[] bytes = Encoding.Default.GetBytes(returnHttpMsg);
                    string str = Encoding.GetEncoding("GBK").GetString(bytes);
                    httpReq.AddParameter("application/json", str, ParameterType.RequestBody);

                    // A zero result from RepeatExecute marks the row as a success. Any other value
                    // marks it as failed, and nothing is thrown.
                    if (NetHelper.RepeatExecute(httpReq, out var response, 3, AppConfigHelper.GetInstance().GetBaseUrl()) != 0)
                    {
                        returnMsg.Status = "失败";
                        Db.GetInstance().UpdateInvoiceReturnMsg(returnMsg);
                    }
                    else
                    {
                        returnMsg.Status = "成功";
                        Db.GetInstance().UpdateInvoiceReturnMsg(returnMsg);
                    }
                    logger.Info("end returnMsg fpqqlsh: " + returnMsg.Fpqqlsh + ",回传状态：" + returnMsg.Status);
                }
                else
                {
                    // Runs on every publish. On the first call _channel is null, so this is where
                    // the connection is first opened.
                    ConnectionMq();

                    // Declared as durable, non-exclusive and not auto-deleted on every send.
                    // Repeating the declare with the same arguments has no effect.
                    _channel.QueueDeclare(_invoiceClientQueue, true, false, false, null);

                    // For example, an Nsrsbh of "123" gives the routing key "123_KEY", which is
                    // bound to the shared queue.
                    var routingKey = AppConfigHelper.GetInstance().Setting.Nsrsbh + "_KEY";

                    _channel.QueueBind(_invoiceClientQueue, AppConfigHelper.GetInstance().Exchange, routingKey, null);
                    // Unlike the HTTP path, the whole message, Data included, is sent as plain
                    // JSON encoded in GBK.
                    var body = Encoding.GetEncoding("GBK").GetBytes(JsonConvert.SerializeObject(mqMessage));

                    var properties = _channel.CreateBasicProperties();
                    properties.ContentType = "text/plain";

                    properties.DeliveryMode = 2;

                    properties.MessageId = Guid.NewGuid().ToString();

                    #region headers

                    if (headers != null)
                    {
                        if (properties.Headers == null)
                        {
                            properties.Headers = new Dictionary<string, object>(headers);
                        }
                        else
                        {
                            // When the properties already carry headers, Add throws on a duplicate
                            // key. The catch below logs the error, and nothing is published.
                            foreach (var header in headers)
                            {
                                properties.Headers.Add(header);
                            }
                        }
                    }

                    #endregion headers

                    _channel.BasicPublish(
                    AppConfigHelper.GetInstance().Exchange,
                    routingKey,
                    properties,
                    body);
                }
            }
            catch (Exception ex)
            {
                // All failures end here, so callers are never told that a send failed.
                logger.Error("SendReturnMessage Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException);
            }
        }

        /// <summary>
        /// Only has an effect when Protocol is http. Otherwise nothing is sent. A failed POST is
        /// only logged.
        /// </summary>
        public void SendReturnPrint<T>(MqMessage<T> mqMessage)
        {
            try
            {
                var protocol = AppConfigHelper.GetInstance().Protocol;
                logger.Info("SendReturnMessage Protocol:" + protocol);
                if (!string.IsNullOrEmpty(protocol) && "http".Equals(protocol.ToLower()))
                {
                    var returnHttpMsg = JsonConvert.SerializeObject(this.ConvertToBase64MqMessage(mqMessage));
                    var httpReq = new RestRequest("clientmessage/privateapi/clientapp/tax/print", Method.POST);
                    httpReq.AddHeader("sign", SignUtils.Sign(default(IDictionary<string, string>)));
                    byte[] bytes = Encoding.Default.GetBytes(returnHttpMsg);
                    string str = Encoding.GetEncoding("GBK").GetString(bytes);
                    httpReq.AddParameter("application/json", str, ParameterType.RequestBody);

                    if (NetHelper.RepeatExecute(httpReq, out var response, 3, AppConfigHelper.GetInstance().GetBaseUrl()) != 0)
                    {
                        // Caught just below and logged, so callers never see the failure.
                        throw new Exception("后台返回打印任务失败");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("SendReturnMessage Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException);
            }
        }

        /// <summary>
        /// The first call always goes through the catch, because _channel starts as null. A failed
        /// declare closes the old connection and tries once more on a new one; a second failure
        /// throws to the caller.
        /// </summary>
        private void ConnectionMq()
        {
            try
            {
                // The exchange is declared as direct and durable. This declare also checks that
                // the cached channel still works.
                _channel.ExchangeDeclare(AppConfigHelper.GetInstance().Exchange, ExchangeType.Direct, true);
            }
            catch
            {
                _connection?.Dispose();
                _factory.Uri = new Uri("amqp://" + AppConfigHelper.GetInstance().MqUri);
                _connection = _factory.CreateConnection();
                _channel = _connection.CreateModel();
                _channel.ExchangeDeclare(AppConfigHelper.GetInstance().Exchange, ExchangeType.Direct, true);
            }
        }
    }
}
