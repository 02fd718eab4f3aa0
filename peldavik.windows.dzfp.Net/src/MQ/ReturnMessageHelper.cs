/*
 * Sends invoice results back by one of two routes, picked on each call from the configured
 * Protocol. With "http", the data is wrapped in an MqMessage, recorded in the local database as
 * pending, posted to a REST endpoint through NetHelper.RepeatExecute, and the record is then
 * updated to success or failure. Any other value publishes the JSON envelope, GBK-encoded and
 * persistent, to the configured exchange under the taxpayer's routing key. That route reconnects
 * through connectionMQ whenever the exchange declare fails.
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

namespace peldavik.windows.dzfp.Net.MQ
{
    /// <summary> 回传消息 </summary>
    public class ReturnMessageHelper : IDisposable
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared by Start and connectionMQ, each of which sets its Uri from the configured MqUri
        /// before connecting.
        /// </summary>
        private readonly ConnectionFactory _factory = new ConnectionFactory();

        /// <summary> The channel </summary>
        private IModel _channel;

        /// <summary> The connection </summary>
        private IConnection _connection;

        /// <summary> The invoice client queue </summary>
        private readonly string _invoiceClientQueue = "invoice-client-queue";

        /// <summary>
        /// Disposes the channel first, then the connection at the end of the using block. The
        /// fields keep their disposed objects until connectionMQ replaces them.
        /// </summary>
        public void Dispose()
        {
            using (_connection)
            {
                _channel?.Dispose();
            }

            _connection?.Dispose();
        }

        public bool Start()
        {
            try
            {
                logger.Info("回传消息连接开始。");
                var mqUri = AppConfigHelper.GetInstance().MqUri;
                if (string.IsNullOrEmpty(mqUri))
                {
                    return false;
                }
                // The whole MqUri is used as a single URI, without splitting it into hosts.
                _factory.Uri = new Uri("amqp://" + mqUri);
                _connection = _factory.CreateConnection();
                _channel = _connection.CreateModel();

                logger.Info("回传消息连接成功。");
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
            }

            return false;
        }

        /// <summary>
        /// Only Data changes: it is serialized to JSON and passed with GBK to
        /// TextUtil.Base64Encode. Context is carried over unchanged.
        /// </summary>
        private MqMessage<String> ConvertToBase64MqMessage<T>(MqMessage<T> mqMessage)
        {
            return new MqMessage<string>()
            {
                Context = mqMessage.Context,
                Data = TextUtil.Base64Encode(JsonConvert.SerializeObject(mqMessage.Data),Encoding.GetEncoding("GBK"))
            };
        }

        /// <summary> Sends a return message. </summary>
        /// <typeparam name="T"> Generic type parameter. </typeparam>
        /// <param name="data">    The data. </param>
        /// <param name="headers"> The headers. </param>
        public void SendReturnMessage<T>(T data, IDictionary<string, object> headers = null)
        {
            try
            {
                var protocol = AppConfigHelper.GetInstance().Protocol;
                logger.Debug("ReturnMessageHelpers Protocol:"+ protocol);
                // The check is case-insensitive, so "HTTP" also takes this route. An empty,
                // missing or other value takes the MQ route.
                if (!string.IsNullOrEmpty(protocol) && "http".Equals(protocol.ToLower()))
                {
                    var ctx = GetContext();
                    var mqMessage = new MqMessage<T>
                    {
                        Data = data,
                        Context = ctx
                    };

                    var returnMsg = new InvoiceReturn();

                    object fpqqlsh = null;
                    // Null headers or a missing key leave Fpqqlsh null.
                    headers?.TryGetValue("fpqqlsh", out fpqqlsh);
                    returnMsg.Fpqqlsh = fpqqlsh?.ToString();

                    var returnHttpMsg = JsonConvert.SerializeObject(this.ConvertToBase64MqMessage(mqMessage));
                    
                    returnMsg.MqMessage = returnHttpMsg;
                    returnMsg.Status = "待回传";
                    returnMsg.Ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // The row is stored as pending before the request is sent.
                    Db.GetInstance().InsertReturnMsg(returnMsg);
                    var httpReq = new RestRequest("clientmessage/privateapi/clientapp/v2/message", Method.POST);
                    httpReq.AddHeader("sign", SignUtils.Sign(default(IDictionary<string, string>)));
                    
                    byte[] bytes = Encoding.Default.GetBytes(returnHttpMsg);
                    string str = Encoding.GetEncoding("GBK").GetString(bytes);
                    httpReq.AddParameter("application/json", str, ParameterType.RequestBody);
                    // A nonzero result marks the record failed and zero marks it successful.
                    // Either way, the stored row is updated.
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
                    logger.Info("end returnMsg fpqqlsh: "+ returnMsg.Fpqqlsh+",回传状态："+ returnMsg.Status);
                }
                else
                {
                    var ctx = GetContext();
                    var mqMessage = new MqMessage<T>
                    {
                        Data = data,
                        Context = ctx
                    };
                    // Ensures a usable channel. On a fresh helper _channel is still null, so the
                    // declare throws and connectionMQ connects from scratch.
                    connectionMQ();
                    _channel.QueueDeclare(_invoiceClientQueue, true, false, false, null);

                    // For example, taxpayer 91X gives 91X_KEY. On a direct exchange, only queues
                    // bound with exactly this key receive the message.
                    var routingKey = AppConfigHelper.GetInstance().Setting.Nsrsbh + "_KEY";
                    _channel.QueueBind(_invoiceClientQueue, AppConfigHelper.GetInstance().Exchange, routingKey, null);

                    var body = Encoding.GetEncoding("GBK").GetBytes(JsonConvert.SerializeObject(mqMessage));
                    var properties = _channel.CreateBasicProperties();
                    properties.ContentType = "text/plain";
                    // 2 marks the message persistent, so together with the durable queue it
                    // survives a broker restart.
                    properties.DeliveryMode = 2;
                    properties.MessageId = Guid.NewGuid().ToString();

                    if (headers != null)
                    {
                        if (properties.Headers == null)
                        {
                            // Copies the caller's headers into a new dictionary, so later changes
                            // to that dictionary do not reach the message.
                            properties.Headers = new Dictionary<string, object>(headers);
                        }
                        else
                        {
                            foreach (var header in headers)
                            {
                                properties.Headers.Add(header);
                            }
                        }
                    }

                    _channel.BasicPublish(
                    AppConfigHelper.GetInstance().Exchange,
                    routingKey,
                    properties,
                    body);
                }
            }
            catch (Exception ex)
            {
                // Failures on either route are logged and swallowed, so the caller gets no sign of
                // them. An HTTP send that throws after the insert leaves its row pending.
                logger.Error("ReturnMessageHelpers Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
            }
        }

        /// <summary>
        /// A failed declare closes the old connection and tries once more on a new one; a second
        /// failure, or a broker that stays down, throws to the caller.
        /// </summary>
        private void connectionMQ()
        {
            try
            {
                _channel.ExchangeDeclare(AppConfigHelper.GetInstance().Exchange, ExchangeType.Direct, true);
            }
            catch
            {
                // If CreateConnection throws below, the fields still hold disposed objects. The
                // next send then fails its declare and reconnects here again.
                Dispose();
                _factory.Uri = new Uri("amqp://" + AppConfigHelper.GetInstance().MqUri);
                _connection = _factory.CreateConnection();
                _channel = _connection.CreateModel();
                _channel.ExchangeDeclare(AppConfigHelper.GetInstance().Exchange, ExchangeType.Direct, true);
            }
        }

        /// <summary>
        /// Builds a fresh context per message with a new id and the TaxEquipmentResult type.
        /// Configuration is read on each call, so current settings are used.
        /// </summary>
        private Context GetContext()
        {
            return new Context()
            {
                Id = Guid.NewGuid().ToString(),
                Corpid = AppConfigHelper.GetInstance().Corpid,
                Nsrsbh = AppConfigHelper.GetInstance().Setting.Nsrsbh,
                EquipmentCode = AppConfigHelper.GetInstance().Setting.EquipmentCode,
                Type = ContextEnum.TaxEquipmentResult.ToString(),
            };
        }
    }
}
