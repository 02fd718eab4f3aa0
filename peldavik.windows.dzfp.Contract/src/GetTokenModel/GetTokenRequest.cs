/*
 * Shared request shape: a RequestType string taken from the RequestType constants, plus a payload
 * constrained to the empty RequestData base.
 */
namespace peldavik.windows.dzfp.Contract.Models.GetTokenModel
{
    public class RequestType
    {
        public const string ClientHello = "ClientHello";
        public const string ClientAuth = "ClientAuth";
        public const string SignData = "SignData";
        public const string CheckZSMM = "CheckZSMM";
        //获取证书信息
        public const string GetCertInfo = "GetCertInfo";
    }

    public class GetTokenRequest<T> where T : RequestData
    {
        /// <summary>
        /// Derived constructors set this as GetTokenModel.RequestType.X, because inside the class
        /// the bare name RequestType refers to this property. A plain GetTokenRequest&lt;T&gt;
        /// leaves it null.
        /// </summary>
        public string RequestType { get; set; }

        public T RequestData { get; set; }
    }

    public class RequestData
    {

    }
}
