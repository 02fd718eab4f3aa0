/*
 * Defines the CheckZSMM request. Its data inherits Capassword from ClientHelloRequestData and adds
 * Nsrsbh, and the constructor presets RequestType.
 */
namespace peldavik.windows.dzfp.Contract.Models.GetTokenModel
{
    public class CheckZSMMRequestData : ClientHelloRequestData
    {
        public string Nsrsbh { get; set; }
    }

    public class CheckZSMMRequest : GetTokenRequest<CheckZSMMRequestData>
    {
        public CheckZSMMRequest()
        {
            RequestType = GetTokenModel.RequestType.CheckZSMM;
        }
    }
}
