namespace peldavik.windows.dzfp.Business.Parser
{
    /// <summary>
    /// Reads a result file of the tax software.
    /// </summary>
    public interface ITaxResultParser<T>
    {
        T Parse(string content);
    }
}
