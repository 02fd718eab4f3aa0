using peldavik.windows.dzfp.Net.IM.MessageData;

namespace peldavik.windows.dzfp.Net.IM
{
    /// <summary>
    /// Reply to a forwarded web request, with a string body.
    /// </summary>
    public class HTTPTextResponseMsg : Message<HTTPTextResponse>
    {
    }
}
