// Namespaces that files import and that hold nothing; a namespace exists only with a type in it.
namespace peldavik.windows.dzfp.BillingAssistant.Models
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.BillingAssistant.Validate
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.BillingAssistant.Views.CardSettings
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.BillingAssistant.Core.Printer
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.BillingAssistant.Helpers
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.BillingAssistant.Infrasturcture
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.BillingAssistant.Infrastructure.Logs
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.BillingAssistant.Common.Helper
{
    internal static class NamespaceDoc
    {
    }
}

namespace peldavik.windows.dzfp.Monitor.service
{
    internal static class NamespaceDoc
    {
    }
}
