namespace peldavik.windows.dzfp.Business
{
    /// <summary>
    /// The HX tax software's update check; the BW server card only declares a field of it.
    /// </summary>
    public class CheckHXUpdateProcess
    {
    }
}
