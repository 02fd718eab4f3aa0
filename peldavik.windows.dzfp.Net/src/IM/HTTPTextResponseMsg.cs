/*
 * Message envelope whose payload is an HTTP response with a string body.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using peldavik.windows.dzfp.Net.IM.Message;

namespace peldavik.windows.dzfp.Net.IM
{
    public class HTTPTextResponseMsg : Message<MessageData.HTTPTextResponse>
    {
    }
}
