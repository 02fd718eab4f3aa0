using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.MQ;

namespace peldavik.windows.dzfp.Business.Receive
{
    /// <summary>
    /// Does the work of a platform command {context, data}, from the command channel (both as JSON
    /// strings) or from RabbitMQ (as objects): an invoice request goes to the tax software, an
    /// inventory request is answered from its database.
    /// </summary>
    public class ReceiveMsgFactory
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Held by whatever prints, so that one print job runs at a time.
        /// </summary>
        public static object lockPrintjob = new object();

        public void Consumer_Received(Dictionary<string, object> message)
        {
            var context = Read<Context>(message, "context");
            logger.Info("收到消息：" + context?.Type + "，id：" + context?.Id);
            switch (context?.Type)
            {
                case nameof(ContextEnum.InvoiceApply):
                    var apply = Read<InvoiceApply>(message, "data");
                    if (Common.Common.Dzfp.Equals(apply.Fpjz))
                    {
                        new EInvoiceMsg().Receive(apply);
                    }
                    else
                    {
                        DataRepair.SaveInvoiceStatus(new InvoiceStatus { Fpqqlsh = apply.Fpqqlsh, Fplx = apply.Fplx, IsInoiceOpened = false });
                        new PaperInvoiceMsg().Receive(apply);
                    }
                    break;
                case nameof(ContextEnum.InvoiceInventory):
                    FPInventory.FPInventory.GetFPInventory(Read<GetCurFpInventoryInfo>(message, "data"));
                    break;
                default:
                    logger.Error("没有找到对应的消息处理类：" + context?.Type);
                    break;
            }
        }

        /// <summary>
        /// A value of the message, whether it came as JSON text or as an object.
        /// </summary>
        private static T Read<T>(Dictionary<string, object> message, string key)
        {
            message.TryGetValue(key, out object value);
            if (value is string text)
            {
                return JsonConvert.DeserializeObject<T>(text);
            }
            return value is JToken token ? token.ToObject<T>() : default(T);
        }
    }
}
