/*
 * Defines the JSON envelopes the network layer exchanges with the invoicing server.
 * CommonResponse<T> is the generic code/msg/datas wrapper that NetHelper's HttpWebRequest helpers
 * deserialize into. NetHelper also builds it locally with code 9999 when a request throws, so
 * callers see transport errors and server errors through the same Code field. GetTokenParam has
 * the same keys but keeps datas as a plain string. LoginResult and SwitchCorpResult carry the
 * token and server domains returned by login and tenant switching.
 */
using Newtonsoft.Json;
using System;

namespace peldavik.windows.dzfp.Net.Rest
{
    /// <summary>
    /// Code holds the string the server sent, or 9999 when NetHelper built the object after an
    /// exception; T is whatever shape datas has for the endpoint being called.
    /// </summary>
    public class CommonResponse<T>
    {
        /// <summary>
        /// 返回的代码
        /// </summary>
        [JsonProperty("code")]
        private string _code;
        /// <summary>
        /// The string is compared as text by callers, so "0000" and "0" are different codes here.
        /// </summary>
        public string Code
        {
            get { return this._code; }
            set { this._code = value; }
        }

        /// <summary>
        /// 返回的消息
        /// </summary>
        [JsonProperty("msg")]
        private string _msg;
        /// <summary>
        /// On locally built failures this holds either a fixed retry message or the exception's own
        /// message.
        /// </summary>
        public string Msg
        {
            get { return this._msg; }
            set { this._msg = value; }
        }

        /// <summary>
        ///返回的数据
        /// </summary>
        [JsonProperty("datas")]
        private T _datas;
        /// <summary>
        /// Left at default(T) on the failure objects NetHelper builds locally, so a null Datas does
        /// not by itself mean the server replied.
        /// </summary>
        public T Datas
        {
            get { return this._datas; }
            set { this._datas = value; }
        }
    }

    /// <summary>
    /// Same code/msg/datas keys as CommonResponse, but datas is typed as string rather than a
    /// generic payload.
    /// </summary>
    public class GetTokenParam
    {
        /// <summary>
        /// 返回的代码
        /// </summary>
        [JsonProperty("code")]
        private string _code;
        public string Code
        {
            get { return this._code; }
            set { this._code = value; }
        }

        /// <summary>
        /// 返回的消息
        /// </summary>
        [JsonProperty("msg")]
        private string _msg;
        public string Msg
        {
            get { return this._msg; }
            set { this._msg = value; }
        }

        /// <summary>
        ///返回的数据
        /// </summary>
        [JsonProperty("datas")]
        private string _datas;
        /// <summary>
        /// Callers must use the lower-case property name; Json.NET still maps the datas key through
        /// the attribute on the private field.
        /// </summary>
        public string datas
        {
            get { return this._datas; }
            set { this._datas = value; }
        }
    }

    /// <summary>
    /// 登录返回结果
    /// </summary>
    public class LoginResult
    {
        /// <summary>
        /// 返回的Token
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// 是否支持租户切换
        /// true--支持，false--不支持
        /// </summary>
        [JsonProperty("bMultiCorps")]
        public bool BMultiCorps { get; set; }

        /// <summary>
        /// 服务器域名
        /// </summary>
        [JsonProperty("domainUrl")]
        public string DomainUrl { get; set; }
        /// <summary>
        /// 核验服务器域名
        /// </summary>
        [JsonProperty("verifyUrl")]
        public string VerifyUrl { get; set; }

        /// <summary>
        /// 剩余可登录次数
        /// </summary>
        [JsonProperty("times")]
        public Int32 RemainTimes { get; set; }
    }

    /// <summary>
    /// 切户返回结果
    /// </summary>
    public class SwitchCorpResult
    {
        /// <summary>
        /// 返回的Token
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// 服务器域名
        /// </summary>
        [JsonProperty("domainUrl")]
        public string DomainUrl { get; set; }

        /// <summary>
        /// 核验服务器域名
        /// </summary>
        [JsonProperty("verifyUrl")]
        public string VerifyUrl { get; set; }
    }
}
