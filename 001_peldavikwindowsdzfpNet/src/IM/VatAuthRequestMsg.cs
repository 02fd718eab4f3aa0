using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Net.IM
{
    /// <summary>
    /// Built for client-hello, client-auth and token-notify contexts.
    /// </summary>
    public class VatAuthRequestMsg : Message<VatAuthRequest>
    {
    }
}
