using System;

namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// 服务器返回消息
    /// </summary>
    public class GetTokenRequestMsg : Message<String>
    {

    }
}
