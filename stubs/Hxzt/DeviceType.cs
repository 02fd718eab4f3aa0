// Stand-in for Hxzt.DeviceType: the device families EnumDevices reports.
namespace Hxzt
{
    public enum DeviceType
    {
        UKey,
        HX,
        BW
    }
}
