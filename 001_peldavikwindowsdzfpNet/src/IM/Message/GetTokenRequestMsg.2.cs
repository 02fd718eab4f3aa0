using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// Built for the client-token context; the data is a plain string.
    /// </summary>
    public class GetTokenRequestMsg : Message<string>
    {
    }
}
