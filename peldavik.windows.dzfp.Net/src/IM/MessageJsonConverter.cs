/*
 * Deserialises incoming message JSON into the concrete message class named by its context.
 * ReadJson loads the whole object and reads the string at context.type. It then asks
 * Create(JObject) for an empty instance of the matching class and lets the serializer populate
 * that instance from the same JSON. The type-only Create overload is not used on this path and
 * throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using peldavik.windows.dzfp.Net.IM.Message;

namespace peldavik.windows.dzfp.Net.IM
{
    /// <summary>
    /// 所有消息类型的处理器
    /// </summary>
    public class MessageJsonConverter : CustomCreationConverter<IMessageObj>
    {
        public override IMessageObj Create(Type objectType)
        {
            throw new NotSupportedException();
        }

        public IMessageObj Create(JObject jo)
        {
            // A context object is required: if it is missing, the second indexer runs on null and
            // throws. A context without type yields null, which falls through to TextMsg.
            var type = (string)jo["context"]["type"];
            switch (type)
            {
                // Matching is exact and case-sensitive. Only these four spellings count as HTTP,
                // so "Http" becomes a TextMsg.
                case "http":
                case "HTTP":
                case "https":
                case "HTTPS":
                case "vat-check":
                    return new HTTPFormRequestMsg();
                case "vat-sign":
                    return new TaxDeviceOpSignRequestMsg();
                case "client-hello":
                case "client-auth":
                case "token-notify"://添加对token-notify类型的处理
                    return new VatAuthRequestMsg();
                case "client-token":
                    return new GetTokenRequestMsg();
                // These names are all the ContextEnum members. A new member needs its own case
                // here to become an OutPutRequestMessage instead of a TextMsg.
                case "InvoiceApply":
                case "TaxEquipmentResult":
                case "PDF_GEN_RESULT":
                case "InvalidInvoice":
                case "InvalidInvoiceResult":
                case "PrintPaperInvoicec":
                case "PreviewHmdm":
                case "PreviewHmdmV2":
                case "PreviewHmdmResultV2":
                case "PreviewHmdmResult":
                case "syncRemainInvoice":
                case "gather":
                case "InvoiceInventory":
                case "RemainLimitRiskWarn":
                case "RedInfoUpload":
                case "RedInfoUploadResult":
                case "Acquire_Redinfo":
                case "Acquire_Redinfo_Date":
                case "PrintPaperSaleListInvoicec":
                case "PreviewHmdmSysparam":
                case "UndoRedinfo":
                case "PrintPaperInvoiceList":
                    return new OutPutRequestMessage();
                case "client-hand-reponse":
                    return new OutPutExceptionRequestMsg();
                default:
                    return new TextMsg();
            }
        }

        /// <summary>
        /// Create must run before Populate, because the concrete class decides which properties the
        /// JSON fills.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Load JObject from stream
            JObject jObject = JObject.Load(reader);

            // Create target object based on JObject
            var target = this.Create(jObject);

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }
    }
}
