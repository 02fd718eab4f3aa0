// Stand-in for Hxzt.DeviceInfo: DeleteBwkp, which clears the BW tax software's own invoicing
// program (its bwkp* files) out of its folder, so that only the assistant issues invoices there.
using System.IO;

namespace Hxzt
{
    public static class DeviceInfo
    {
        public static void DeleteBwkp(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder, "bwkp*"))
            {
                File.Delete(file);
            }
        }
    }
}
