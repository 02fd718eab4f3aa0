using System.Collections.Generic;

namespace peldavik.windows.dzfp.TaxDevice.CardSetting
{
    public partial class HXSetting
    {
        public override string ZPTopMargin
        {
            get { return hx.ZPTopMargin; }
        }

        public override string PTQDLeftMargin
        {
            get { return hx.PTQDLeftMargin; }
        }

        public override string ZPQDTopMargin
        {
            get { return hx.ZPQDTopMargin; }
        }

        public override string ZPQDLeftMargin
        {
            get { return hx.ZPQDLeftMargin; }
        }

        public override string PTTopMargin
        {
            get { return hx.PTTopMargin; }
        }

        public override string PTLeftMargin
        {
            get { return hx.PTLeftMargin; }
        }

        public override string JDCTopMargin
        {
            get { return hx.JDCTopMargin; }
        }

        public override string ZPLeftMargin
        {
            get { return hx.ZPLeftMargin; }
        }

        public override string Skpkl
        {
            get { return hx.Skpkl; }
        }

        public override string Skpbh
        {
            get { return hx.Skpbh; }
        }

        public override string JDCLeftMargin
        {
            get { return hx.JDCLeftMargin; }
        }

        public override string PTQDTopMargin
        {
            get { return hx.PTQDTopMargin; }
        }

        public override List<string> CzyList
        {
            get { return hx.CzyList; }
        }
    }
}
