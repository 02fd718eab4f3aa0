using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.Business.TaxCardService
{
    public class TaxDeviceService
    {
        /// <summary>
        /// The tax software's data file of this taxpayer and the device present, under its folder;
        /// "" when there is none.
        /// </summary>
        public string FindDBFile(string softFolder, string nsrsbh)
        {
            return DBHelper.FindBwDbFileBySkpbh(softFolder, nsrsbh, AbstractTaxDevice.GetTaxDevice().TaxDeviceID);
        }
    }
}
