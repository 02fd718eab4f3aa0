using System.Collections.Generic;
using System.IO;

namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 开票设置 of one tax device (taxinfoSetting.json): the billing station and devices it serves,
    /// the tax software's folders and the print settings.
    /// </summary>
    public class InvoiceSetting
    {
        public InvoiceSetting()
        {
            PrintSetting = new PrintSetting();
        }

        public string BillstationCode { get; set; }

        public string BillstationName { get; set; }

        public string Nsrsbh { get; set; }

        public string EquipmentCode { get; set; }

        public List<string> EquipmentCodeList { get; set; } = new List<string>();

        public string Skpbh { get; set; }

        private string softFolder;

        /// <summary>
        /// The tax software's folder. The folders it takes requests from and leaves results in lie
        /// under it, and are set with it.
        /// </summary>
        public string SoftFolder
        {
            get { return softFolder; }
            set
            {
                softFolder = value;
                if (!string.IsNullOrEmpty(value))
                {
                    InputFolder = Path.Combine(value, "in");
                    OutputFolder = Path.Combine(value, "out");
                    PaperInputFolder = Path.Combine(value, "paperin");
                    PaperOutputFolder = Path.Combine(value, "paperout");
                }
            }
        }

        public string ServicePath { get; set; }

        public string InputFolder { get; set; }

        public string OutputFolder { get; set; }

        public string PaperInputFolder { get; set; }

        public string PaperOutputFolder { get; set; }

        public string Czy { get; set; }

        public string BWServerIP { get; set; }

        public string BWServerPort { get; set; }

        public string KeyPassword { get; set; }

        public string TerminalIdentify { get; set; }

        public bool bZDYT { get; set; }

        public bool bRZ { get; set; }

        public PrintSetting PrintSetting { get; set; }

        public FPVolumeInfo ptVolumeInfo { get; set; }

        public FPVolumeInfo jpVolumeInfo { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// "" when the setting can be saved, else the message to show.
        /// </summary>
        public string CheckValid()
        {
            if (string.IsNullOrEmpty(BillstationCode))
            {
                return "请选择开票点";
            }
            if (string.IsNullOrEmpty(EquipmentCode) && (EquipmentCodeList == null || EquipmentCodeList.Count == 0))
            {
                return "请选择开票设备";
            }
            return "";
        }
    }
}
