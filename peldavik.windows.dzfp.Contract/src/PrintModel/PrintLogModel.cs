/*
 * Row model for the Invoice_PrintLog table. Dapper.Contrib maps it through the Table attribute,
 * and Json.NET serializes it under the names given in the JsonProperty attributes.
 */
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;
using System;

namespace peldavik.windows.dzfp.Contract.Models.PrintModel
{
    [Serializable()]
    [Table("Invoice_PrintLog")]
    //表名统一使用 invoice_PrintLog
    public class PrintLogModel
    {
        /// <summary>
        /// Dapper.Contrib's Key attribute marks Id as database-generated, so Insert leaves it out
        /// of the column list.
        /// </summary>
        [Key]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// There is no JsonProperty here, so Json.NET uses the member name fpqqlsh as the JSON key.
        /// </summary>
        public string fpqqlsh { get; set; }

        [JsonProperty(PropertyName = "ts")]
        public string ts { get; set; }

        [JsonProperty(PropertyName = "FPDM")]
        public string fpdm { get; set; }

        [JsonProperty(PropertyName = "FPHM")]
        public string fphm { get; set; }

        [JsonProperty(PropertyName = "UserName")]
        public string userName { get; set; }

        [JsonProperty(PropertyName = "Status")]
        public string status { get; set; }

        [JsonProperty(PropertyName = "ErrorMsg")]
        public string errorMsg { get; set; }
    }
}
