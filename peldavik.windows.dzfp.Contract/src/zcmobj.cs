/*
 * Four string fields: nsrsbh, skph, zcm and jzsj. CacheZcm holds the same data but names the
 * second field skpbh.
 */
namespace peldavik.windows.dzfp.Contract.Models
{
    public class zcmobj
    {
        public string nsrsbh { get; set; }

        public string skph { get; set; }

        public string zcm { get; set; }

        public string jzsj { get; set; }
    }
}
