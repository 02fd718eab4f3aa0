using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.TaxDevice;
using peldavik.windows.dzfp.Tests.TaxDevice;
using Xunit;

namespace peldavik.windows.dzfp.Tests.FPInventory
{
    /// <summary>
    /// The invoice inventory of an HX device: its tax software's database (xxfp) made here, the
    /// device's stock from the stand-in, the result posted to the cloud stand-in.
    /// </summary>
    public class FPInventoryTests : IClassFixture<Cloud>
    {
        private const string Nsrsbh = "91320000MA1XXXXX0A";
        private const string InventoryPath = "/invoiceclient-web/privateapi/inventory/send";
        private readonly Cloud cloud;

        public FPInventoryTests(Cloud cloud)
        {
            this.cloud = cloud;
            cloud.Reset();
            ProgramFolder.Ensure();
        }

        [Fact]
        public void GetFPInventory_PostsTheIssuedAndVoidedRunsAndTheStockPerType()
        {
            using (var device = new PluggedDevice("hx", "007,3200000002,1001,50"))
            {
                var config = AppConfigHelper.GetInstance();
                config.RealDomainUrl = cloud.BaseUrl;
                config.NetAddr = NetConfigHelper.GetMapFile("NetConfig.txt");
                Directory.CreateDirectory(Path.Combine(device.Folder, "Bin", Nsrsbh + ".661234567890"));
                File.WriteAllText(Path.Combine(device.Folder, "Bin", "skfp.exe"), "");
                EvnolioDevice.DeviceFixture.Sql(Path.Combine(device.Folder, "Bin", Nsrsbh + ".661234567890", "skfpdb.db"),
                    "create table xxfp(fpdm text, fphm text, kprq text, fpzl text, zfbz int)",
                    "insert into xxfp values('3200000002','00000001','2024-01-02 10:00:00','2',0)",
                    "insert into xxfp values('3200000002','00000002','2024-01-02 11:00:00','2',0)",
                    "insert into xxfp values('3200000002','00000003','2024-01-03 09:00:00','2',1)",
                    "insert into xxfp values('3200000002','00000004','2024-01-03 10:00:00','2',0)",
                    "insert into xxfp values('3200000002','00000009','2024-02-01 10:00:00','2',0)",
                    "insert into xxfp values('032001900111','00000007','2024-01-05 10:00:00','51',0)");
                config.Setting.SoftFolder = device.Folder;
                AbstractTaxDevice.GetTaxDevice().InitSetting(new TaxCardSetting());
                try
                {
                    peldavik.windows.dzfp.FPInventory.FPInventory.GetFPInventory(new GetCurFpInventoryInfo
                    {
                        pdr = "张三", nsrsbh = Nsrsbh, taxMechCode = "EQ1", inventoryDateBegin = "2024-01-01", inventoryDateEnd = "2024-01-31"
                    });
                    peldavik.windows.dzfp.FPInventory.FPInventory.GetFPInventory(new GetCurFpInventoryInfo { nsrsbh = "91110000000000000X" });
                }
                finally
                {
                    peldavik.windows.dzfp.HXDBReader.ModelData.CloseDatabase();
                    SqliteConnection.ClearAllPools();
                }

                var posted = cloud.Kept(InventoryPath).Select(k => k["json"]).ToList();
                Assert.Equal("0000", (string)posted[0]["code"]);
                var inventories = (JArray)posted[0]["datas"]["inventories"];
                Assert.Equal(new[] { "2", "1", "4", "3", "5" }, inventories.Select(i => (string)i["invoiceType"]));
                Assert.Equal(new[] { "00000001-00000002:2:2", "00000004-00000004:1:2", "00000003-00000003:1:3", "00001001-00001050:50:4" },
                    Details(inventories.Single(i => (string)i["invoiceType"] == "3")));
                Assert.Equal(new[] { "00000007-00000007:1:2" }, Details(inventories.Single(i => (string)i["invoiceType"] == "1")));
                Assert.Equal("EQ1", (string)inventories[0]["taxMechCode"]);
                Assert.Equal("9999", (string)posted[1]["code"]);
            }
        }

        private static string[] Details(JToken inventory)
        {
            return inventory["details"].Select(d => d["startNo"] + "-" + d["endNo"] + ":" + d["amount"] + ":" + d["type"]).ToArray();
        }
    }
}
