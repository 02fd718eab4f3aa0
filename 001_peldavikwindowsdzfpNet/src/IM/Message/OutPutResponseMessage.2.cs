using Newtonsoft.Json;
using System.Collections.Generic;

namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// Reply for the invoice business contexts, with untyped dictionary data.
    /// </summary>
    public class OutPutResponseMessage : Message<Dictionary<string, object>>
    {
    }
}
