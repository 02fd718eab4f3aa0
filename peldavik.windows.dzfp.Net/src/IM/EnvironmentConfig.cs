/*
 * Builds the base URL and bridge path pair used for the IM connection. Create picks the path from
 * IsZalvoliaHelper.IsYB, and CreateInPut picks it from the text of the URL itself; both return a
 * new object on each call. Default instead returns one shared static instance.
 */
using System;
using System.Linq;
using peldavik.windows.dzfp.Common.Constants;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.Net.IM
{
    public class EnvironmentConfig : Common.Models.EnvironmentConfig
    {
        /// <summary>
        /// Every Default() caller gets this same object, and its properties are settable, so a
        /// change made through one reference is seen by all callers.
        /// </summary>
        private static EnvironmentConfig _defaultConfig = new EnvironmentConfig { BaseUrl = "http://192.168.52.80/client", Path = "/bridge" };
        public static EnvironmentConfig Create(string baseUrl)
        {
            string path = string.Empty;

            // The path depends on IsZalvoliaHelper.IsYB.
            if (IsZalvoliaHelper.IsYB())
            {
                path = "/galrilio-fi-taxability/bridge";
            }
            else
            {
                path = "/bridge";
            }


            return new EnvironmentConfig
            {
                BaseUrl = baseUrl,
                Path = path
            };
        }

        /// <summary>
        /// 根据客户输入的URL判断环境：新域名为正式环境，其余为测试环境
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <returns></returns>
        public static EnvironmentConfig CreateInPut(string baseUrl)
        {
            string path = string.Empty;

            // This is a case-insensitive substring test over the whole URL, so the text anywhere
            // in it, path or query included, selects /bridge. A null baseUrl throws here.
            if (baseUrl.ToLower().Contains("invoice-cloud.example"))
            {
                //新域名地址进来的是正式环境
                path = "/bridge";

            }
            else
            {
                //其余地址是测试环境
                path = "/galrilio-fi-taxability/bridge";

            }


            return new EnvironmentConfig
            {
                BaseUrl = baseUrl,
                Path = path
            };
        }

        public static EnvironmentConfig Default()
        {
            return _defaultConfig;
        }
    }
}
