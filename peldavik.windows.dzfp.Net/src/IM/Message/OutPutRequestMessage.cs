namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// 处理客户端回复 消息类型 文本类型
    /// </summary>
    public class OutPutExceptionRequestMsg : Message<string>
    {
        /// <summary>
        /// Created by MessageJsonConverter for the client-hand-reponse context type.
        /// </summary>
        public OutPutExceptionRequestMsg()
        {
        }
    }

    /// <summary>
    /// 处理客户端回复 消息类型 文本类型
    /// </summary>
    public class OutPutExceptionResponseMsg : Message<string>
    {
        public OutPutExceptionResponseMsg()
        {
        }
    }
}
