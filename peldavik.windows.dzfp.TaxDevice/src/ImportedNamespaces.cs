// Namespaces that HXTaxCard, PrinterConfig and the billing assistant import and that hold nothing; a
// namespace reaches another assembly only with a type in it.
namespace peldavik.windows.dzfp.TaxDevice.Models
{
}

namespace peldavik.windows.dzfp.TaxDevice.Enums
{
}

namespace peldavik.windows.dzfp.TaxDevice.bluetooth
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.TaxDevice.model
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.TaxDevice.ptx
{
    internal static class NamespaceDoc
    {
    }
}
