namespace peldavik.windows.dzfp.Contract.Models
{
    public static class FPLXExtern
    {
        /// <summary>
        /// 发票类型名称, with the same names as Taxmech; a kind not listed gives "未知".
        /// </summary>
        public static string GetName(this FPLX fplx)
        {
            switch ((int)fplx)
            {
                case 1: return "增值税电子普通发票";
                case 2: return "增值税电子专用发票";
                case 3: return "增值税普通发票";
                case 4: return "增值税专用发票";
                case 5: return "机动车销售统一发票";
                case 8: return "增值税电子普通发票(成品油)";
                case 9: return "增值税卷式发票(成品油)";
                case 10: return "增值税普通发票(成品油)";
                case 11: return "增值税专用发票(成品油)";
                case 12: return "增值税卷式发票";
                case 15: return "二手车销售统一发票";
                default: return "未知";
            }
        }
    }
}
