/*
 * Exposes the settings held by an Hxzt.HX object through the AbstarctCardSetting properties. The
 * constructor builds that object once, and each getter shown here then reads the matching member
 * on every access, so nothing is cached in this class.
 */
using Hxzt;

namespace peldavik.windows.dzfp.TaxDevice.CardSetting
{
    public partial class HXSetting : AbstarctCardSetting
    {
        /// <summary>
        /// Built once in the constructor and never replaced; every getter below reads from it.
        /// </summary>
        private Hxzt.HX hx;
        public HXSetting(string softfolder=null)
        {
          // softfolder is passed through unchanged, so null means whatever Hxzt.HX.CreateInstance
          // does with null.
          hx=  Hxzt.HX.CreateInstance(softfolder);
        }
        public override string Directory
        {
            get { return hx.Directory; }
        }

        public override string Default_Directory
        {
            get { return hx.Default_Directory; }
        }

        public override string MachineNumber
        {
            get { return hx.MachineNumber; }
        }

        public override string OrgCode
        {
            get { return hx.OrgCode; }
        }

        public override string CertPassword
        {
            get { return hx.CertPassword; }
        }

        public override string Flbmbbh
        {
            get { return hx.Flbmbbh; }
        }

        public override string PTPrinterName
        {
            get { return hx.PTPrinterName; }
        }

        public override string ZPPrinterName
        {
            get { return hx.ZPPrinterName; }
        }

        public override string JSPrinterName
        {
            get { return hx.JSPrinterName; }
        }

        public override string PTQDPrinterName
        {
            get { return hx.PTQDPrinterName; }
        }

        public override string ZPQDPrinterName
        {
            get { return hx.ZPQDPrinterName; }
        }

        public override string JDCPrinterName
        {
            get { return hx.JDCPrinterName ; }
        }

        public override string Nsrsbh
        {
            // The base property Nsrsbh maps to the member TaxCode here; it is the only getter
            // whose name differs from its source.
            get { return  hx.TaxCode; }
        }
    }
}
