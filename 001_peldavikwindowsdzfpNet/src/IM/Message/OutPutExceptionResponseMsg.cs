using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Net.IM.Message
{
    public class OutPutExceptionRequestMsg : Message<string>
    {
    }

    public class OutPutExceptionResponseMsg : Message<string>
    {
    }
}
