// Namespaces that other parts import and that hold nothing; a namespace reaches another assembly only
// with a type in it.
namespace peldavik.windows.dzfp.Common.Constants
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Common.Version
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Common.utils
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Common.Tools.CodePageConverter
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.DataRepository
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.DataRepository.Callback
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Model
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Utils
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Log
{
    internal static class NamespaceDoc
    {
    }
}
