using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.Business.GetCurFpInfo
{
    public static class GetCurFpInfoProcessor
    {
        /// <summary>
        /// The code and number of the next invoice of this kind (FPLX value) on the device.
        /// </summary>
        public static CurrentFPDMHM GetCurrentFPDMHM(int fplx)
        {
            return AbstractTaxDevice.GetTaxDevice().GetCurFpInfo((FPLX)fplx);
        }
    }
}
