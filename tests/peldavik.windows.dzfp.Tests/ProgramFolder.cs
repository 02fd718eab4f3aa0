using System;
using System.IO;

namespace peldavik.windows.dzfp.Tests
{
    /// <summary>
    /// The program finds its files as BaseDirectory + "config": on Windows BaseDirectory ends with a
    /// separator, under the Mono test host it does not, so the shipped config folder is also copied
    /// to where that name points.
    /// </summary>
    public static class ProgramFolder
    {
        public static void Ensure()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string seen = dir + "config";
            string shipped = Path.Combine(dir, "config");
            if (seen == shipped || !Directory.Exists(shipped)) return;
            Directory.CreateDirectory(seen);
            foreach (var file in Directory.GetFiles(shipped))
            {
                File.Copy(file, Path.Combine(seen, Path.GetFileName(file)), true);
            }
        }
    }
}
