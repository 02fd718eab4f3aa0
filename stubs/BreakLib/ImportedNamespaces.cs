// Stand-in for namespaces of com.peldavik.fp.BreakLib that BwServerSettingCard imports and uses nothing
// from; a namespace reaches another assembly only with a type in it.
namespace com.peldavik.fp.BreakLib.Client.Restful
{
    internal static class NamespaceDoc
    {
    }
}

namespace com.peldavik.fp.Message
{
    internal static class NamespaceDoc
    {
    }
}
