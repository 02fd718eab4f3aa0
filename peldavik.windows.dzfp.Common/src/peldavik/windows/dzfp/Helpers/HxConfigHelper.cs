using System.IO;

namespace peldavik.windows.dzfp.Helpers
{
    /// <summary>
    /// Where the HX tax software is and which of its layouts it has: V3 keeps its programs and the
    /// taxpayer's folder under Bin, V2 keeps a bin folder inside the taxpayer's folder.
    /// </summary>
    public static class HxConfigHelper
    {
        /// <summary>
        /// The HX tax software's invoice database, inside the taxpayer's folder.
        /// </summary>
        public static string GetHXDBname()
        {
            return "skfpdb.db";
        }

        /// <summary>
        /// The folder the HX tax software is set up in, as its settings name it, and its layout.
        /// </summary>
        public static HxSoftInfo GetHxSoftFolder()
        {
            string folder = Hxzt.HX.CreateInstance(null).Default_Directory;
            bool v3 = !string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, "Bin", "skfp.exe"));
            return new HxSoftInfo { HxSoftFolder = folder, Version = v3 ? HxVersion.V3 : HxVersion.V2 };
        }
    }
}
