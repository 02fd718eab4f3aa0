// Namespaces that other parts import and that hold nothing; a namespace reaches another assembly only
// with a type in it.
namespace peldavik.windows.dzfp.Contract.Utility
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Contract.Json.JsonConvert
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Contract.Consts
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Contract.Repository
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Contract.DAO
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Contract.Funcs
{
    internal static class NamespaceDoc
    {
    }
}
