/*
 * Request and reply shapes: the request sends apiVersion, currentVersion, hid, macAddr, osVersion
 * and uid as strings. UpdateResponseInfo wraps code and msg around a datas object holding
 * assistVersion, content, isForce, param, softwareVersion, url and webInfoHost. isForce is a
 * string, so the reader decides how to interpret it as a flag.
 */
namespace peldavik.windows.dzfp.Contract.Models
{
    public class UpdateRequestInfo
    {
        public string apiVersion { get; set; }

        public string currentVersion { get; set; }

        public string hid { get; set; }

        public string macAddr { get; set; }

        public string osVersion { get; set; }

        public string uid { get; set; }
    }

    public class UpdateResponseInfo
    {
        public string code { get; set; }

        public datas datas { get; set; }

        public string msg { get; set; }
    }
    public class datas
    {
        public string assistVersion { get; set; }

        public string content { get; set; }

        public string isForce { get; set; }

        public string param { get; set; }

        public string softwareVersion { get; set; }

        public string url { get; set; }

        public string webInfoHost { get; set; }
    }
}
