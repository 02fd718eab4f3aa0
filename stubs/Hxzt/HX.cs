// Stand-in for Hxzt.HX: the HX tax software's settings; the taxpayer and machine number and the
// certificate password come from the device, the rest from the software's config.ini.
using StandIn;

namespace Hxzt
{
    public class HX : SoftConfig
    {
        private HX(string folder) : base(folder)
        {
        }

        public static HX CreateInstance(string folder)
        {
            return new HX(folder);
        }

        public string TaxCode { get { return Device.Current.Nsrsbh; } }
    }
}
