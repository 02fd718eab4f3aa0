/*
 * String-payload message that the converter falls back to for unknown types; Data starts empty.
 */
namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// 消息类型 文本类型
    /// </summary>
    public class TextMsg : Message<string>
    {
        public TextMsg()
        {
            this.Data = "";
        }
    }
}
