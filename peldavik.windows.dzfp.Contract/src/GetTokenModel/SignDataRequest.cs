/*
 * Defines the SignData request. Its data carries PlainData, SignAlg and DwFlag, and the
 * constructor presets RequestType.
 */
namespace peldavik.windows.dzfp.Contract.Models.GetTokenModel
{
    public class SignDataRequestData : RequestData
    {
        public string PlainData { get; set; }
        public string SignAlg { get; set; }

        /// <summary>
        /// 是否转成ba64（1转2不转）
        /// </summary>
        public string DwFlag { get; set; }
    }

    public class SignDataRequest : GetTokenRequest<SignDataRequestData>
    {
        public SignDataRequest()
        {
            RequestType = GetTokenModel.RequestType.SignData;
        }

    }
}
