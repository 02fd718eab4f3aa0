/*
 * Four version values, V0 to V3, each numbered by its suffix.
 */
namespace EVNOLIO.Print {
    internal enum JskFpmxVersion {
        V0 = 0,
        V1 = 1,
        V2 = 2,
        V3 = 3,
    }
}
