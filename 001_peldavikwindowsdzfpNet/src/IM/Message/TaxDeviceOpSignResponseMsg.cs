using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// Reply to a device signing request.
    /// </summary>
    public class TaxDeviceOpSignResponseMsg : Message<SignResponseData>
    {
    }
   
}
