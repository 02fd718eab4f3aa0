// Stand-in for the EVNOLIOSvr.Enum namespace, which BWServerKey imports and uses nothing from.
namespace EVNOLIOSvr.Enum
{
    internal static class NamespaceDoc
    {
    }
}
