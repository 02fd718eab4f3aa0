/*
 * Reply shape with a message, a statusCode and a nested data object holding zcm. CacheZcm keeps a
 * zcm together with its nsrsbh, skpbh and jzsj.
 */
namespace peldavik.windows.dzfp.Contract.Models
{
    public class zcmResponse
    {
        public data data { get; set; }

        public string message { get; set; }

        public string statusCode { get; set; }
    }

    public class data
    {
        public string zcm { get; set; }
    }


    /// <summary>
    /// A separate holder from zcmobj, so values must be copied field by field between the two, with
    /// skpbh matched to skph.
    /// </summary>
    public class CacheZcm
    {
        public string nsrsbh { get; set; }

        public string skpbh { get; set; }

        public string zcm { get; set; }

        public string jzsj { get; set; }
    }
}
