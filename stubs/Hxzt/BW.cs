// Stand-in for Hxzt.BW: the BW tax software's settings; the taxpayer and device number and the
// certificate password come from the device, the rest from the software's config.ini.
using StandIn;

namespace Hxzt
{
    public class BW : SoftConfig
    {
        private BW(string folder) : base(folder)
        {
        }

        public static BW CreateInstance(string folder)
        {
            return new BW(folder);
        }

        public string Nsrsbh { get { return Device.Current.Nsrsbh; } }
    }
}
