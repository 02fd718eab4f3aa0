using System;

namespace peldavik.windows.dzfp.Contract.Enums
{
    public static class Fplx
    {
        /// <summary>
        /// 发票类型(FPLX的数值) to the HX offline invoice type, with the numbering of
        /// AbstractTaxDevice.ConvertFplx; any other kind throws.
        /// </summary>
        public static YYTC.InvoiceType ConvertToHXoffilneType(string fplx)
        {
            switch (fplx)
            {
                case "1":
                case "8":
                    return YYTC.InvoiceType.Electronic;
                case "2":
                    return YYTC.InvoiceType.ElectronicSpecial;
                case "3":
                case "10":
                    return YYTC.InvoiceType.Common;
                case "5":
                    return YYTC.InvoiceType.Vehicle;
                case "9":
                case "12":
                    return YYTC.InvoiceType.Volticket;
                case "4":
                case "11":
                    return YYTC.InvoiceType.Special;
                default:
                    throw new Exception(String.Format("暂不支持此发票类型：{0}", fplx));
            }
        }
    }
}
