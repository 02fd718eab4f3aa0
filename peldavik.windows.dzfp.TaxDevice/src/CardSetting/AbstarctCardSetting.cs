/*
 * Declares the settings that a tax card or key exposes: the taxpayer number, folders, machine
 * number, certificate password, printer names and margins, operator list and key password, all as
 * read-only abstract properties. CreateInstance asks Hxzt.YYDeviceInfo for the current device name
 * and returns the subclass that matches it.
 */
using System.Collections.Generic;

namespace peldavik.windows.dzfp.TaxDevice.CardSetting
{
    public abstract class AbstarctCardSetting
    {
        public abstract string Nsrsbh { get; }
        public abstract string Directory { get; }
        public abstract string Default_Directory { get; }
        public abstract string MachineNumber { get; }
        public abstract string OrgCode { get; }
        public abstract string CertPassword { get; }
        public abstract string Flbmbbh { get; }
        public abstract string PTPrinterName { get; }
        public abstract string ZPPrinterName { get; }
        public abstract string JSPrinterName { get; }
        public abstract string PTQDPrinterName { get; }
        public abstract string ZPQDPrinterName { get; }
        public abstract string JDCPrinterName { get; }

        /// <summary>
        /// Returns HXSetting for device name "HX" and BWSetting for "BW", and passes softfolder to
        /// either constructor. Any other name, including an empty one, returns null, so callers
        /// must check for null before reading any property.
        /// </summary>
        public static AbstarctCardSetting CreateInstance(string softfolder = null)
        {
            var dvname = Hxzt.YYDeviceInfo.GetDeviceName();
            switch (dvname)
            {
                case "HX":
                    return new HXSetting(softfolder);
                case "BW":
                    return new BWSetting(softfolder);
                default:return null;
            }
        }

        public abstract string ZPTopMargin{get;}


        public abstract string PTQDLeftMargin { get; }


        public abstract string ZPQDTopMargin{get;}

        public abstract string ZPQDLeftMargin{get;}

        public abstract string PTTopMargin{get;}

        public abstract string PTLeftMargin { get; }

        public abstract string JDCTopMargin { get; }

        public abstract string ZPLeftMargin { get; }

        public abstract List<string> CzyList { get; }

        public abstract string Skpkl { get; }

        public abstract string Skpbh{get;}
        public abstract string JDCLeftMargin { get; }

        public abstract string PTQDTopMargin { get; }
    }
}
