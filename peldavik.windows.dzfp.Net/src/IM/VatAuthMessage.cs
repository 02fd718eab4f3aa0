/*
 * Envelopes wrapping the auth request payload and the token-bearing auth response.
 */
using peldavik.windows.dzfp.Net.IM.Message;

namespace peldavik.windows.dzfp.Net.IM
{
    public class VatAuthRequestMsg : Message<MessageData.VatAuthRequest>
    {
    }
    
    public class VatAuthResponseMsg : Message<MessageData.VatAuthResponse>
    {
    }
}
