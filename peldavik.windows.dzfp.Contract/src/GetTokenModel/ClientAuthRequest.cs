/*
 * Defines the ClientAuth request. Its data inherits Capassword from ClientHelloRequestData and
 * adds ServerPacket, and the constructor presets RequestType.
 */
namespace peldavik.windows.dzfp.Contract.Models.GetTokenModel
{
    public class ClientAuthRequestData : ClientHelloRequestData
    {
        public string ServerPacket { get; set; }
    }

    public class ClientAuthRequest : GetTokenRequest<ClientAuthRequestData>
    {
        public ClientAuthRequest()
        {
            RequestType = GetTokenModel.RequestType.ClientAuth;
        }

    }
}
