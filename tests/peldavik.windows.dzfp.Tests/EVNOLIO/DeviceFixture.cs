using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Microsoft.Data.Sqlite;
using Xunit;

namespace peldavik.windows.dzfp.Tests.EvnolioDevice
{
    /// <summary>
    /// One device for the whole collection, since EVNOLIO's FPUpload is a process-wide singleton:
    /// a tax-software folder with its SQLite files, the device stand-in's state file
    /// (YYSKPC_STATE), and the bureau stand-in (stubs/cloud/server.js) on a free 127.0.0.1 port.
    /// </summary>
    public class DeviceFixture : IDisposable
    {
        public const string Nsrsbh = "91110000000000001X";
        public const string Skpbh = "661000000001";
        public readonly string Folder;
        public readonly string StateFile;
        public readonly string InvoiceDb;
        public readonly EVNOLIO.YYTaxDevice Device;
        private readonly Process server;

        public DeviceFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "evnolio_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, Nsrsbh));
            InvoiceDb = Path.Combine(Folder, Nsrsbh, Skpbh + "_V3.dat");
            Sql(Path.Combine(Folder, Nsrsbh, "flbm.dat"),
                "create table flbm(bm text, mc text, jc text, bbh text)",
                "insert into flbm values('1010101010000000000', '谷物', '谷物', '33.0')");
            Sql(InvoiceDb,
                "create table zzs_fpkj(fpdm text, fphm text, kprq text, fpzl_dm text, fpzt text, sczt text, scbz text)",
                "insert into zzs_fpkj values('011001900111', '00000001', '2024-01-02', '026', '0', '', '0')");

            StateFile = Path.Combine(Folder, "yyskpc.state");
            File.WriteAllLines(StateFile, new[]
            {
                "nsrsbh=" + Nsrsbh, "skpbh=" + Skpbh, "kpjh=1", "fplxdm=026007",
                "skpkl=88888888", "keypwd=12345678", "swjgdm=11101000000", "swjgmc=test",
                "lxkzxx=" + new string('0', 132) + "0101251231",
                "026.fpdm=011001900111", "026.qshm=00000001", "026.fpfs=100", "026.syfs=99", "026.lgrq=20240101",
                "026.lxkpsc=72", "026.lxzsljje=1130.5", "026.dzkpxe=99999.99",
                "007.fpdm=011001900222", "007.qshm=00001001", "007.fpfs=50", "007.syfs=20", "007.lgrq=20240105",
                "007.lxkpsc=24", "007.lxzsljje=0", "007.dzkpxe=10000.00",
                "fp.026.00000001=011001900111|20240102103000|00|0|100.00|13.00",
            });
            Environment.SetEnvironmentVariable("YYSKPC_STATE", StateFile);

            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "cloud")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            server = Process.Start(new ProcessStartInfo("node", "\"" + Path.Combine(dir, "stubs", "cloud", "server.js") + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            int port = int.Parse(server.StandardOutput.ReadLine().Split(' ')[1]);

            var setting = new Dictionary<string, object>
            {
                { "directory", Folder }, { "password", "88888888" }, { "certPassword", "12345678" }, { "czy", "tester" },
                { "ipAddress", "http://127.0.0.1" }, { "port", port }, { "servicePath", "/skp/upload" },
            };
            // FPUpload looks up the public IP from a fixed page once; the stand-in answers it instead.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            try
            {
                Device = EVNOLIO.YYTaxDevice.CreateInstance(setting);
            }
            catch
            {
                // xunit does not dispose a fixture whose constructor threw.
                server.Kill();
                throw;
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        internal static void Sql(string file, params string[] commands)
        {
            using (var conn = new SqliteConnection("Data Source=" + file))
            {
                conn.Open();
                foreach (string text in commands)
                {
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = text;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            server.Dispose();
            SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("EVNOLIO device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture>
    {
    }
}
