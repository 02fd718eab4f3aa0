/*
 * Tells whether the configured RealDomainUrl points at one of a fixed set of hosts, by substring
 * match against each listed entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public static class IsZalvoliaHelper
    {
        static List<string> ZalvoliaIpaddress = new List<string>() { "cloud-fi-taxgateway", "ctax-daily.platform-a.example", "tax-suite-pre.workspace-b.example", "tax.workspace-b.example", "cloud-b.platform-a.example", "cloud-c.platform-a.example" };


        public static bool IsYB()
        {
            return IsUrlExist(ZalvoliaIpaddress);
        }



        #region private
        private static bool IsUrlExist(List<string> urls)
        {
            var url = AppConfigHelper.GetInstance().RealDomainUrl;
            // Contains is case-sensitive and matches anywhere in the URL, so any URL that holds a
            // listed entry as a part counts.
            if (urls.Where(u => url.Contains(u)).Count() > 0)
            {
                return true;
            }
            return false;
        }
        #endregion




    }
}
