/*
 * Loads per-party network settings from a JSON file in the application's config folder and
 * resolves which domain a service URL should use. GetMapFile must run first: it fills the static
 * netConfigs that GetDomainPort searches, and it builds a name-keyed map of domain, port and URL.
 * ReadConfig and SaveConfig handle the JSON round trip with Newtonsoft.Json. A party without its
 * own domain falls back to AppConfigHelper's RealDomainUrl.
 */
using peldavik.windows.dzfp.Common.Helpers;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace peldavik.windows.dzfp.Common.Helpers
{

    /// <summary>
    /// One party's settings: either a list of named URL entries sharing Domain and DomainProt, or,
    /// when there is no list, a single entry keyed by DomainName.
    /// </summary>
    public class NetConfig
    {
        /// <summary>
        /// 类目 用来区分其他类别
        /// </summary>
        public string DomainName { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public string DomainProt { get; set; }
        /// <summary>
        /// 域名
        /// </summary>
        public string Domain { get; set; }
        /// <summary>
        /// 集成数据源，or 域名过程
        /// </summary>
        public List<UrlConfig> UrlConfigList { get; set; }

    }

    public class UrlConfig
    {
        /// <summary>
        ///域名简写 key 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 最后两级域名
        /// </summary>
        public string Url { get; set; }
    }

    public class ConfigDto
    {
        /// <summary>
        ///域名简写 key
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public string Prot { get; set; }

        /// <summary>
        /// 域名
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// https://  http://
        /// </summary>
        public string Url { get; set; }
    }

public static class NetConfigHelper
{
    /// <summary>
    /// Shared by all callers and replaced on every GetMapFile call; it is null until the first such
    /// call.
    /// </summary>
    public static List<NetConfig> netConfigs;

    private static readonly NLog.Logger logger;



    static NetConfigHelper()
    {
        logger = NLog.LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// 获取 完整域名地址  指定外密方服务
    /// </summary>
    /// <param name="url">端口域名地址  netconfig.json 权限管理配置 和 子店管理 用 qyurl继承融合数据源 </param>
    /// <param name="strDomain"> 当前系统 域名</param>
    public static void GetDomainPort(string url,out string strDomain)
    {
        string realDomainUrl= AppConfigHelper.GetInstance().RealDomainUrl;

        // Reads netConfigs as left by the latest GetMapFile call.
        foreach (var item in netConfigs)//遍历外密方 配置
        {
           // Exact, case-sensitive match on Url; the first party listing it wins, e.g. if two
           // parties both list "/api/x", the earlier one's domain is used.
           var urlConfig= item.UrlConfigList?.Where(x => x.Url == url).FirstOrDefault();
            if (urlConfig!=null)
            {
                if (string.IsNullOrEmpty(item.Domain))//外密方 未配置域名
                {
                    strDomain = realDomainUrl;
                }
                else
                {
                    strDomain = item.Domain;
                }
                return;
            }
           
        }
        strDomain = realDomainUrl;//未查到 继承融合
        
    }

    public static Dictionary<string, ConfigDto> GetMapFile(string configName)
    {

        // A missing file gives default(T), which is replaced by an empty list so the loops here
        // and in GetDomainPort always have a list to walk.
        netConfigs = NetConfigHelper.ReadConfig<List<NetConfig>>(configName) ?? new List<NetConfig>();//读取全部配置

        Dictionary<string, ConfigDto> map = new Dictionary<string, ConfigDto>();

        var settings = AppConfigHelper.GetInstance().GetSettings();

        //整合配置
        foreach (var item in netConfigs)//遍历外密方配置
        {
            if (item.UrlConfigList!=null)//for each外密方 服务配置信息 （税务服务 ）
            {
                item.UrlConfigList.ForEach(x =>{

                    // Keys are unique across all parties: on a duplicate Name the first party's
                    // entry is kept and later ones are skipped.
                    if (!map.ContainsKey(x.Name))//子店管理 权限管理 secopen 涉及外密方
                    {
                            map.Add(x.Name, new ConfigDto(){ Domain = item.Domain, Prot = item.DomainProt, Url = x.Url, Name = x.Name });
                    }
                });
            }
            else
            {
                // Parties without a list are keyed by DomainName and carry no Url.
                if (!map.ContainsKey(item.DomainName))//key=qyurl 继承服务
                {
                        map.Add(item.DomainName, new ConfigDto() { Domain = item.Domain, Prot = item.DomainProt, Name = item.DomainName });
                }
            }
        }
        return map;
    }

    /// <summary>
    /// 域名格式检查
    /// </summary>
    /// <param name="strDomain"></param>
    /// <param name="strPort"></param>
    /// <returns></returns>
    private static string DoaminCheck(string strDomain, string strPort)
    {
        if (strDomain.Substring(strDomain.Length - 1, 1).Equals("/"))
        {
            strDomain = strDomain.Substring(0, strDomain.Length - 1);
        }

        return strDomain + ":" + strPort;
    }


    private static string ConfigFolder()
    {
        // BaseDirectory normally ends with a separator, so plain concatenation yields the config
        // subfolder.
        return AppDomain.CurrentDomain.BaseDirectory + "config";
    }
    /// <summary>
    /// 读取Config配置文件
    /// </summary>
    /// <typeparam name="T">要返回的数据类型</typeparam>
    /// <param name="fileName">文件名</param>
    /// <returns></returns>
    public static T ReadConfig<T>(string fileName)
    {
        string path = Path.Combine(ConfigFolder(), fileName);
        // A missing file gives default(T), which is null for reference types; malformed JSON
        // raises a Newtonsoft exception to the caller.
        if (File.Exists(path))
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StreamReader streamReader = new StreamReader(path))
            {
                using (JsonReader reader = new JsonTextReader(streamReader))
                {
                    T t = serializer.Deserialize<T>(reader);
                    logger.Info("读取" + fileName + "数据为" + reader.ToString());
                    return t;
                }
            }
        }
        else
        {
            return default(T);
        }
    }


    /// <summary>
    /// 保存数据到Config下
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="fileName"></param>
    /// <param name="data"></param>
    public static void SaveConfig<T>(string fileName, T data)
    {
        string folder = ConfigFolder();
        // The folder is created on demand; StreamWriter replaces any existing file of the same
        // name.
        if (!Directory.Exists(folder)) { Directory.CreateDirectory(folder); }
        JsonSerializer serializer = new JsonSerializer();
        using (StreamWriter sw = new StreamWriter(Path.Combine(folder, fileName)))
        {
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, data);
            }
        }
    }
}
}
