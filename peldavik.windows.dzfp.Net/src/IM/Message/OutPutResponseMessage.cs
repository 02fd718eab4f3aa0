/*
 * Request and response envelopes carrying a string-keyed dictionary of arbitrary values as their
 * payload.
 */
using System;
using System.Collections.Generic;

namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// 将获取到的所有命令转发
    /// </summary>

    public class OutPutRequestMessage : Message<Dictionary<String,Object>>
    {
    }

    public class OutPutResponseMessage : Message<Dictionary<String, Object>>
    {
    }
}
