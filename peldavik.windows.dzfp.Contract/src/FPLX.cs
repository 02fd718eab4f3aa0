namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 发票类型, numbered as AbstractTaxDevice.ConvertFplx and Taxmech read them.
    /// </summary>
    public enum FPLX
    {
        Dzfp = 1,
        DzfpZy = 2,
        Ptfp = 3,
        Zyfp = 4,
        Jdc = 5,
        Cpy_Dz = 8,
        Cpy_Js = 9,
        Cpy = 10,
        Cpy_ZY = 11,
        JsFp = 12,
        Esc = 15
    }
}
