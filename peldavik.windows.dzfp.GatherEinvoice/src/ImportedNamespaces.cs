// Namespaces that other parts import and that hold nothing; a namespace reaches another assembly only
// with a type in it.
namespace peldavik.windows.dzfp.GatherEinvoice.Dialog
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.GatherEinvoice.Model
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.GatherEinvoice.MQ
{
    internal static class NamespaceDoc
    {
    }
}
