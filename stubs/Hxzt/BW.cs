// Stand-in for Hxzt.BW: the BW tax software's settings; the taxpayer and device number and the
// certificate password come from the device, the rest from the software's config.ini.
using System.Collections.Generic;
using StandIn;

namespace Hxzt
{
    public class BW
    {
        private readonly SoftConfig config;

        private BW(string folder)
        {
            config = new SoftConfig(folder);
        }

        public static BW CreateInstance(string folder)
        {
            return new BW(folder);
        }

        public string Nsrsbh { get { return Device.Current.Nsrsbh; } }
        public string MachineNumber { get { return Device.Current.Skpbh; } }
        public string Skpbh { get { return Device.Current.Skpbh; } }
        public string CertPassword { get { return Device.Current.CertPassword; } }
        public string Skpkl { get { return Device.Current.Skpkl; } }
        public string Directory { get { return config.Directory; } }
        public string Default_Directory { get { return Device.Current.Folder; } }
        public string OrgCode { get { return config["OrgCode"]; } }
        public string Flbmbbh { get { return config["Flbmbbh"]; } }
        public string PTPrinterName { get { return config["PTPrinterName"]; } }
        public string ZPPrinterName { get { return config["ZPPrinterName"]; } }
        public string JSPrinterName { get { return config["JSPrinterName"]; } }
        public string PTQDPrinterName { get { return config["PTQDPrinterName"]; } }
        public string ZPQDPrinterName { get { return config["ZPQDPrinterName"]; } }
        public string JDCPrinterName { get { return config["JDCPrinterName"]; } }
        public string ZPTopMargin { get { return config["ZPTopMargin"]; } }
        public string ZPLeftMargin { get { return config["ZPLeftMargin"]; } }
        public string PTTopMargin { get { return config["PTTopMargin"]; } }
        public string PTLeftMargin { get { return config["PTLeftMargin"]; } }
        public string PTQDTopMargin { get { return config["PTQDTopMargin"]; } }
        public string PTQDLeftMargin { get { return config["PTQDLeftMargin"]; } }
        public string ZPQDTopMargin { get { return config["ZPQDTopMargin"]; } }
        public string ZPQDLeftMargin { get { return config["ZPQDLeftMargin"]; } }
        public string JDCTopMargin { get { return config["JDCTopMargin"]; } }
        public string JDCLeftMargin { get { return config["JDCLeftMargin"]; } }
        public List<string> CzyList { get { return config.List("CzyList"); } }
    }
}
