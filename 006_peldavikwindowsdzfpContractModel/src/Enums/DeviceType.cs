namespace peldavik.windows.dzfp.Contract.Enums
{
    /// <summary>
    /// 税控设备接口类型, as AbstractTaxDevice.GetDeviceType returns it. The other names are the
    /// spellings other parts use for the same family.
    /// </summary>
    public enum DeviceType
    {
        无税控设备,

        航信金税卡接口,
        YYKP = 航信金税卡接口,
        YYHX = 航信金税卡接口,

        百旺金税卡接口,
        POWEL = 百旺金税卡接口,
        BWKP = 百旺金税卡接口,
        YYDD = 百旺金税卡接口,

        航信服务器模式接口,
        SXY = 航信服务器模式接口,

        百旺服务器模式接口,
        YYDP = 百旺服务器模式接口,
        SCGJ = 百旺服务器模式接口,

        航天UKEY接口,
        POWEL_UKEY = 航天UKEY接口,
        USBKEY = 航天UKEY接口
    }
}
