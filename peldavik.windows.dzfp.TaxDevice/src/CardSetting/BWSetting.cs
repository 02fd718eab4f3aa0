using System.Collections.Generic;

namespace peldavik.windows.dzfp.TaxDevice.CardSetting
{
    /// <summary>
    /// 百望软件的设置
    /// </summary>
    public class BWSetting : AbstarctCardSetting
    {
        private Hxzt.BW bw;

        public BWSetting(string softfolder)
        {
            bw = Hxzt.BW.CreateInstance(softfolder);
        }

        public override string Directory
        {
            get { return bw.Directory; }
        }

        public override string Default_Directory
        {
            get { return bw.Default_Directory; }
        }

        public override string MachineNumber
        {
            get { return bw.MachineNumber; }
        }

        public override string OrgCode
        {
            get { return bw.OrgCode; }
        }

        public override string CertPassword
        {
            get { return bw.CertPassword; }
        }

        public override string Flbmbbh
        {
            get { return bw.Flbmbbh; }
        }

        public override string PTPrinterName
        {
            get { return bw.PTPrinterName; }
        }

        public override string ZPPrinterName
        {
            get { return bw.ZPPrinterName; }
        }

        public override string JSPrinterName
        {
            get { return bw.JSPrinterName; }
        }

        public override string PTQDPrinterName
        {
            get { return bw.PTQDPrinterName; }
        }

        public override string ZPQDPrinterName
        {
            get { return bw.ZPQDPrinterName; }
        }

        public override string JDCPrinterName
        {
            get { return bw.JDCPrinterName; }
        }

        public override string Nsrsbh
        {
            get { return bw.Nsrsbh; }
        }

        public override string ZPTopMargin
        {
            get { return bw.ZPTopMargin; }
        }

        public override string PTQDLeftMargin
        {
            get { return bw.PTQDLeftMargin; }
        }

        public override string ZPQDTopMargin
        {
            get { return bw.ZPQDTopMargin; }
        }

        public override string ZPQDLeftMargin
        {
            get { return bw.ZPQDLeftMargin; }
        }

        public override string PTTopMargin
        {
            get { return bw.PTTopMargin; }
        }

        public override string PTLeftMargin
        {
            get { return bw.PTLeftMargin; }
        }

        public override string JDCTopMargin
        {
            get { return bw.JDCTopMargin; }
        }

        public override string ZPLeftMargin
        {
            get { return bw.ZPLeftMargin; }
        }

        public override string Skpkl
        {
            get { return bw.Skpkl; }
        }

        public override string Skpbh
        {
            get { return bw.Skpbh; }
        }

        public override string JDCLeftMargin
        {
            get { return bw.JDCLeftMargin; }
        }

        public override string PTQDTopMargin
        {
            get { return bw.PTQDTopMargin; }
        }

        public override List<string> CzyList
        {
            get { return bw.CzyList; }
        }
    }
}
