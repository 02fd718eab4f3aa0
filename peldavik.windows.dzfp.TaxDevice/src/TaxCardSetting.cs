/*
 * Holds the settings that InitSetting flattens into the device library's dictionary: passwords,
 * operator, server address and port, service path, orientation flag and one PrinterConfig per
 * invoice kind. Each PrinterConfig is created non-null with the object, the directory and czy
 * setters turn null into empty text, and their getters still return null if never assigned.
 * InitSetting does not read kpzdbs, skyskl, bwServerIP, serverPort, zcm or ApplyTaxIncluded.
 */
namespace peldavik.windows.dzfp.TaxDevice
{
    /// <summary>
    /// 增值税开票设备配置模板
    /// </summary>
    public class TaxCardSetting
    {
        private string _directory;
        /// <summary>
        /// 税控盘口令
        /// </summary>
        public string password;

        /// <summary>
        /// ca口令
        /// </summary>
        public string certPassword;
        private string _czy;
        /// <summary>
        /// 开票点服务器IP地址
        /// </summary>
        public string ipAddress;
        /// <summary>
        /// 开票点服务器端口
        /// </summary>
        public int port;
        /// <summary>
        /// 服务器路径
        /// </summary>
        public string servicePath;
        
        /// <summary>
        /// 是否是横版
        /// </summary>
        public bool bVertical;

        /// <summary>
        /// 开票点标识
        /// </summary>
        public string kpzdbs;

        /// <summary>
        /// 税控钥匙口令
        /// </summary>
        public string skyskl;
        /// <summary>
        /// 百望服务器IP
        /// </summary>
        public string bwServerIP;
        /// <summary>
        /// 百望服务器端口
        /// </summary>
        public int serverPort;

        /// <summary>
        /// 作成明细
        /// </summary>
        public string zcm;

        /// <summary>
        /// Starts as a new instance so InitSetting can read names and margins without null checks;
        /// assigning null to this or any sibling config makes InitSetting throw.
        /// </summary>
        public PrinterConfig PTPrinterConfig { get; set; } = new PrinterConfig();

        public PrinterConfig ZPPrinterConfig { get; set; } = new PrinterConfig();

        public PrinterConfig JDCPrinterConfig { get; set; } = new PrinterConfig();

        public PrinterConfig ESCPrinterConfig { get; set; } = new PrinterConfig();

        public PrinterConfig JSPrinterConfig { get; set; } = new PrinterConfig();

        private string printerNameJS;

        public PrinterConfig PTQDrinterConfig { get; set; } = new PrinterConfig();

        public PrinterConfig ZPQDrinterConfig { get; set; } = new PrinterConfig();


        public TaxCardSetting()
        {
        }
        /// <summary>
        /// Fills only the two passwords; everything else keeps its default, with directory and czy
        /// still null.
        /// </summary>
        public TaxCardSetting(string capwd, string skpkl)
        {
            this.certPassword = capwd;
            this.password = skpkl;
        }

        /// <summary>
        /// 目录
        /// </summary>
        public string directory
        {
            get
            {
                return _directory;
            }
            set
            {
                // Stores empty text instead of null, so once set, the getter never hands null to
                // InitSetting.
                if (value == null)
                {
                    _directory = string.Empty;

                }
                else
                {
                    _directory = value;
                }

            }
        }
        /// <summary>
        /// 操作员
        /// </summary>
        public string czy
        {
            get
            {
                return _czy;
            }
            set
            {
                // Same null-to-empty rule as directory; the getter still returns null until a
                // value has been assigned.
                if (value == null)
                {
                    _czy = string.Empty;
                }
                else
                {
                    _czy = value;
                }
            }
        }
        /// <summary>
        /// 税控设备是否应用含税
        /// </summary>
        public bool ApplyTaxIncluded { get; set; }
    }
}
