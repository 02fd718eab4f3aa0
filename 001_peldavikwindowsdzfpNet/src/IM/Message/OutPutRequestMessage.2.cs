using Newtonsoft.Json;
using System.Collections.Generic;

namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// Built for every invoice business context; the data stays an untyped dictionary for the
    /// handler to read.
    /// </summary>
    public class OutPutRequestMessage : Message<Dictionary<string, object>>
    {
    }
}
