// Namespaces that other parts import and that hold nothing; a namespace reaches another assembly only
// with a type in it.
namespace peldavik.windows.dzfp.Business.Msg.Process
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Business.Offline
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Business.ValidateMethod
{
    internal static class NamespaceDoc
    {
    }
}
