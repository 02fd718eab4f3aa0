using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.Business.TaxCardService
{
    /// <summary>
    /// The tax device the services work with, and what is looked up about its software.
    /// </summary>
    public static class ServiceDataContext
    {
        public static AbstractTaxDevice TaxDevice
        {
            get { return AbstractTaxDevice.GetTaxDevice(); }
        }

        public static TaxDeviceService TaxDeviceService { get; } = new TaxDeviceService();
    }
}
