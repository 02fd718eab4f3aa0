/*
 * Numeric result codes held as static readonly fields: -1 means error and 0 means success.
 */
namespace peldavik.windows.dzfp.Contract.Models
{
    public class NetReturnCode
    {
        public static readonly int Error = -1;
        public static readonly int Success = 0;
    }
}
