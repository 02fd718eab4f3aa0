using System.Collections.Generic;

namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// The older invoiceSetting.json, station, passwords and print settings in one file; read once
    /// to fill the newer files.
    /// </summary>
    public class PreviewInvoiceSetting
    {
        public string BillstationCode { get; set; }

        public string BillstationName { get; set; }

        public string Nsrsbh { get; set; }

        public string Skpbh { get; set; }

        public string SoftFolder { get; set; }

        public string ServicePath { get; set; }

        public List<string> EquipmentCodeList { get; set; } = new List<string>();

        public bool bZDYT { get; set; }

        public string password { get; set; }

        public string CaPassword { get; set; }

        public bool bPrint { get; set; }

        public string TMargin { get; set; }

        public string LMargin { get; set; }

        public string TMarginZP { get; set; }

        public string LMarginZP { get; set; }

        public string TMarginJDC { get; set; }

        public string LMarginJDC { get; set; }

        public string PrinterName { get; set; }

        public string PrinterNameJDC { get; set; }

        public string PrinterNameESC { get; set; }

        public string PrinterNameJP { get; set; }

        public string PrinterNameZP { get; set; }

        public string PrinterNamePTQD { get; set; }

        public string PrinterNameZPQD { get; set; }
    }
}
