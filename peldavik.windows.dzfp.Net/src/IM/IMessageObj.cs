namespace peldavik.windows.dzfp.Net.IM
{
    /// <summary>
    /// A command-channel message, whatever its data.
    /// </summary>
    public interface IMessageObj
    {
    }
}
