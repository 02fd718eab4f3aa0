namespace EVNOLIO.Print {
    /// <summary>
    /// Values are the device family's type numbers; callers cast 0/2/12/41/51/52 to this enum.
    /// </summary>
    public enum FPLX {
        ZYFP = 0,
        PTFP = 2,
        JDCFP = 12,
        JSFP = 41,
        ESC = 42,
        DZFP = 51,
        DZZY = 52,
        FPLX_DZFPCY_ZZSPTFP = 53,
    }
}
