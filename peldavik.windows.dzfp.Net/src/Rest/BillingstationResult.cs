/*
 * Holds the billing-station lookup payload as Json.NET deserializes it: tenant id, service
 * address, protocol, socket address and a list of Billingstation entries, with a subclass that
 * adds a list of TaxBody records. Each value lives in a private field that carries the
 * JsonProperty key, so Json.NET reads and writes the field directly and the public property just
 * passes the value through. Renaming a property leaves the wire format as it is, while changing an
 * attribute string changes which JSON key is read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.Net.Rest
{
    public class BillingstationResult
    {
        /// <summary>
        /// 租户ID
        /// </summary>
        [JsonProperty("corpid")]
        private string _corpid;
        public string Corpid
        {
            get { return this._corpid; }
            set { this._corpid = value; }
        }

        /// <summary>
        /// 服务地址
        /// </summary>
        [JsonProperty("url")]
        private string _url;
        public string Url
        {
            get { return this._url; }
            set { this._url = value; }
        }

        /// <summary>
        /// 协议名称，如“http”
        /// </summary>
        [JsonProperty("protocol")]
        private string _protocol;
        public string Protocol
        {
            get { return this._protocol; }
            set { this._protocol = value; }
        }

        /// <summary>
        /// 服务socket地址
        /// </summary>
        [JsonProperty("socketIoAddr")]
        private string _socketIoAddr;
        /// <summary>
        /// The property name matches neither the field nor the JSON key socketIoAddr; only the
        /// attribute on the field decides what is read from the response.
        /// </summary>
        public string SocketAddrss
        {
            get { return this._socketIoAddr; }
            set { this._socketIoAddr = value; }
        }
        /// <summary>
        /// 不同类型的开票点信息
        /// </summary>
        [JsonProperty("billingstation")]
        private List<Billingstation> _billingstations;
        /// <summary>
        /// Stays null when the response has no billingstation key, so check it before iterating.
        /// </summary>
        public List<Billingstation> Billingstations
        {
            get { return this._billingstations; }
            set { this._billingstations = value; }
        }
    }

    /// <summary>
    /// Adds taxBodies on top of every base key, so one payload can be read as either type; when it
    /// is deserialized as the base type, Json.NET's default handling ignores the extra taxBodies
    /// key.
    /// </summary>
    public class BillingstationResultDiowrk : BillingstationResult
    {
        /// <summary>
        /// 专票开票点取到的多税号数据
        /// </summary>
        [JsonProperty("taxBodies")]
        private List<TaxBody> _taxBodies;
        public List<TaxBody> TaxBodies
        {
            get { return this._taxBodies; }
            set { this._taxBodies = value; }
        }
    }
}
