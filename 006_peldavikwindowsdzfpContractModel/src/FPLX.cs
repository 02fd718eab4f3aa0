namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 发票类型. Each device family spells the kinds in its own way, so every spelling is an alias
    /// of the one value (the numbering AbstractTaxDevice.ConvertFplx and Taxmech read).
    /// </summary>
    public enum FPLX
    {
        Dzfp = 1,
        FPLX_ZZSDZZP = 1,
        ZZSZYFP = 1,
        增值税专用发票 = 1,
        DZFPY = 1,
        ElectroOrdinaryInv = 1,

        DzfpZy = 2,
        FPLX_DZFPZY = 2,
        JDCPTFP = 2,
        ElectroSpecialInv = 2,
        机动车发票 = 2,

        Ptfp = 3,
        FPLX_ZZSPTFP = 3,
        ZZSPTFP = 3,
        增值税普通发票 = 3,
        PTFPY = 3,
        OrdinaryInv = 3,
        电子发票 = 3,

        Zyfp = 4,
        FPLX_ZZSZYFP = 4,
        YDZYFP = 4,
        机动车销售统一发票 = 4,
        ZYFPY = 4,
        SpecialInv = 4,
        电子纸质发票 = 4,

        Jdc = 5,
        FPLX_ZZSJDC = 5,
        JDCZYFP = 5,
        CarSales = 5,
        电子机动车发票 = 5,

        Cpy_Dz = 8,
        FPLX_DZFPCY_ZZSDZZP = 8,
        DZSZYFP = 8,
        增值税普通发票电票 = 8,
        汽车发票 = 8,

        Cpy_Js = 9,
        FPLX_CZFPCY_ZZSJS = 9,
        ESC = 9,
        成品油发票_机动车 = 9,
        农产品纸质发票 = 9,

        Cpy = 10,
        FPLX_DZFPCY_ZZSPTFP = 10,
        CPYPTFP = 10,
        增值税电子普通发票 = 10,
        PTZZS = 10,
        销售单据 = 10,

        Cpy_ZY = 11,
        FPLX_CZFPCY_ZZSZYFP = 11,
        CPYZYFP = 11,
        机动车销售统一发票电子 = 11,
        ZYZZS = 11,
        卷式纸质发票 = 11,

        JsFp = 12,
        FPLX_ZZSJS = 12,
        JSZYFP = 12,
        成品油发票_电子 = 12,
        卷式电子发票 = 12,

        Esc = 15,
        FPLX_E_ZZSPTFP = 15,
        ESC发票 = 15
    }
}
