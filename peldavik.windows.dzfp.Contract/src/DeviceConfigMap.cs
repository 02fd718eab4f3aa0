namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 开票机信息 (deviceConfig.json); no member is read.
    /// </summary>
    public class DeviceConfigMap
    {
    }
}
