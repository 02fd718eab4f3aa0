namespace peldavik.windows.dzfp.Net.IM.Message
{
    /// <summary>
    /// Fallback for unknown context types. Data starts empty rather than null, so handlers can read
    /// it without a null check.
    /// </summary>
    public class TextMsg : Message<string>
    {
        public TextMsg()
        {
            Data = "";
        }


    }
}
