namespace peldavik.windows.dzfp.Contract.Enums
{
    /// <summary>
    /// 税控设备接口类型, as AbstractTaxDevice.GetDeviceType returns it.
    /// </summary>
    public enum DeviceType
    {
        无税控设备,
        航信金税卡接口,
        百旺金税卡接口,
        航信服务器模式接口,
        百旺服务器模式接口,
        航天UKEY接口
    }
}
