// Stand-in for the YYTC.Utils namespace, which other parts import and use nothing from.
namespace YYTC.Utils
{
    internal static class NamespaceDoc
    {
    }
}
