/*
 * Defines the ClientHello request, whose data carries only Capassword. Its constructor presets
 * RequestType, and the CheckZSMM and ClientAuth data types derive from this one.
 */
namespace peldavik.windows.dzfp.Contract.Models.GetTokenModel
{
    public class ClientHelloRequestData : RequestData
    {
        public string Capassword { get; set; }
    }

    public class ClientHelloRequest : GetTokenRequest<ClientHelloRequestData>
    {
        public ClientHelloRequest()
        {
            RequestType = GetTokenModel.RequestType.ClientHello;
        }

    }
}
