/*
 * Defines the GetCertInfo request. Its data type adds no fields, so only RequestType, which the
 * constructor presets, distinguishes it.
 */
namespace peldavik.windows.dzfp.Contract.Models.GetTokenModel
{
    public class GetCertInfoRequestData : RequestData
    {
    }
    public class GetCertInfoRequest : GetTokenRequest<GetCertInfoRequestData>
    {
        public GetCertInfoRequest()
        {
            RequestType = GetTokenModel.RequestType.GetCertInfo;
        }
    }
}
