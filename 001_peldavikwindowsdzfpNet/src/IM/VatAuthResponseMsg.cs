using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Net.IM
{
    /// <summary>
    /// Reply to an auth request, carrying type, data and errmsg.
    /// </summary>
    public class VatAuthResponseMsg : Message<VatAuthResponse>
    {
    }
}
