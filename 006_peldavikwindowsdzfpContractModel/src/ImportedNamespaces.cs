// Namespaces that other parts import and that hold nothing; a namespace reaches another assembly only
// with a type in it.
namespace peldavik.windows.dzfp.Contract.Utility
{
    internal static class NamespaceDoc
    {
    }
}
