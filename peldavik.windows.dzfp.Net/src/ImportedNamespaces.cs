// Namespaces that other parts import and that hold nothing; a namespace reaches another assembly only
// with a type in it.
namespace peldavik.windows.dzfp.Net.WebAPI
{
    internal static class NamespaceDoc
    {
    }
}
