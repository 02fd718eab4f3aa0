using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Net.IM.Message
{
   
    /// <summary>
    /// Built for the vat-sign context.
    /// </summary>
    public class TaxDeviceOpSignRequestMsg:Message<SignRequestData>
    {
    }
}
