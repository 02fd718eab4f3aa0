using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using peldavik.windows.dzfp.Net.IM.Message;
using peldavik.windows.dzfp.Net.MQ;

namespace peldavik.windows.dzfp.Net.IM
{
    /// <summary>
    /// Chooses the concrete message class from context.type and then fills it from the same JSON.
    /// </summary>
    public class MessageJsonConverter : CustomCreationConverter<IMessageObj>
    {

        /// <summary>
        /// Only the JObject overload is used, because the target type depends on the payload
        /// content.
        /// </summary>
        public override IMessageObj Create(Type objectType)
        {
            throw new NotSupportedException();
        }

        public IMessageObj Create(JObject jo)
        {
            // Throws if the payload has no "context" object; a missing "type" inside it gives null
            // and falls to TextMsg.
            string contextName = (string)jo["context"]["type"];
            switch (contextName)
            {
                // Protocol names are matched in exact lower or upper case only; "Http" becomes a
                // TextMsg.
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
                case "token-notify":
                    return new VatAuthRequestMsg();
                case "client-token":
                    return new GetTokenRequestMsg();
                // These names match the ContextEnum members; a new ContextEnum value needs a case
                // here, or it falls through to TextMsg.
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
                case "PrintPaperInvoiceList":
                case "PreviewHmdmSysparam":
                case "UndoRedinfo":
                    return new OutPutRequestMessage();
                case "client-hand-reponse":
                    return new OutPutExceptionRequestMsg();
                // Any unrecognised type still deserializes, as plain text, so dispatch never fails
                // on a new command name.
                default:
                    return new TextMsg();

            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            IMessageObj target = Create(jo);
            // The JObject is read a second time, because the reader was already consumed to load
            // it.
            serializer.Populate(jo.CreateReader(), target);
            return target;
        }

    }
}
