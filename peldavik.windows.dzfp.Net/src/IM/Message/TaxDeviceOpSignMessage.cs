/*
 * Envelopes pairing a tax-device sign request with its signing result; the converter creates the
 * request type for vat-sign messages.
 */
using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// 税控设备操作信封类型
    /// </summary>
    public class TaxDeviceOpSignResponseMsg : Message<SignResponseData>
    {
    }

    public class TaxDeviceOpSignRequestMsg : Message<SignRequestData>
    {
    }
}
