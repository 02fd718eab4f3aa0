// Stand-in for Microsoft.WindowsAPICodePack.Shell, which CardSettingBase imports and uses nothing from;
// a namespace reaches another assembly only with a type in it.
namespace Microsoft.WindowsAPICodePack.Shell
{
    internal static class NamespaceDoc
    {
    }
}
