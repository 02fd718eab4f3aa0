using System;
using System.IO;
using System.Reflection;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.Tests.TaxDevice
{
    /// <summary>
    /// Plugs in the stand-in tax device (the HXZT_* settings the device stubs read) and drops the
    /// process-wide proxy, so the next GetTaxDevice() detects the device again as at start-up.
    /// </summary>
    public sealed class PluggedDevice : IDisposable
    {
        public const string Skpkl = "12345678";
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "hxzt-" + Guid.NewGuid().ToString("N"));

        public PluggedDevice(string kind, string stock = "007,3200000002,1001,50")
        {
            Directory.CreateDirectory(Folder);
            Set("HXZT_DEVICE", kind);
            Set("HXZT_NSRSBH", "91320000MA1XXXXX0A");
            Set("HXZT_SKPBH", "661234567890");
            Set("HXZT_SKPKL", Skpkl);
            Set("HXZT_CERTPWD", "88888888");
            Set("HXZT_SWJG", "13201000000,南京市税务局");
            Set("HXZT_FOLDER", Folder);
            Set("HXZT_STOCK", stock);
            ResetProxy();
        }

        private static void Set(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
        }

        private static void ResetProxy()
        {
            typeof(AbstractTaxDevice).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            foreach (var name in new[] { "HXZT_DEVICE", "HXZT_NSRSBH", "HXZT_SKPBH", "HXZT_SKPKL", "HXZT_CERTPWD", "HXZT_SWJG", "HXZT_FOLDER", "HXZT_STOCK" })
            {
                Set(name, null);
            }
            ResetProxy();
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }
}
