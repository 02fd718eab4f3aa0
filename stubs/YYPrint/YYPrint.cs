// Stand-in for YYPrint (the device family's print library); EVNOLIO only imports the namespace.
namespace YYPrint
{
    // A namespace exists for other assemblies only through a type in it.
    internal static class YYPrint
    {
    }
}
