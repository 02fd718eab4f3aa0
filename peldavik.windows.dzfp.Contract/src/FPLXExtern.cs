namespace peldavik.windows.dzfp.Contract.Models
{
    public static class FPLXExtern
    {
        /// <summary>
        /// 发票类型名称, with the same names as Taxmech; a kind not listed gives "未知".
        /// </summary>
        public static string GetName(this FPLX fplx)
        {
            return Taxmech.getTypeName((int)fplx);
        }
    }
}
