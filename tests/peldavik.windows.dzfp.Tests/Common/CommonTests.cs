using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Jose;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.DB;
using peldavik.windows.dzfp.TaxDevice;
using peldavik.windows.dzfp.Tests.TaxDevice;
using Xunit;

namespace peldavik.windows.dzfp.Tests.Common
{
    /// <summary>
    /// The settings, the endpoint map, signing, the local store and the first-run copy, in the
    /// config folder of this user (ConfigFileHelper.ConfigFolder()).
    /// </summary>
    public class CommonTests
    {
        [Theory]
        [InlineData("hx", "HXPrintSetting.json")]
        [InlineData("bw", "BWPrintSetting.json")]
        public void SaveSettings_ANewInstanceReadsThemBack_AndPrintSettingsGoToTheFamilysFile(string kind, string printFile)
        {
            using (new PluggedDevice(kind))
            {
                var setting = new InvoiceSetting { BillstationCode = "BS01", BillstationName = "总部", Nsrsbh = "91320000MA1XXXXX0A" };
                setting.EquipmentCodeList.Add("M01");
                setting.PrintSetting.PrinterName = "PT-" + kind;

                AppConfigHelper.GetInstance().SaveSettings(setting);

                string id = AbstractTaxDevice.GetTaxDevice().TaxCardSettingId;
                Assert.True(File.Exists(Path.Combine(ConfigFileHelper.ConfigFolder(), id, "taxinfoSetting.json")));
                Assert.Equal("PT-" + kind, ConfigFileHelper.ReadConfig<PrintSetting>(printFile).PrinterName);
                var fresh = (AppConfigHelper)Activator.CreateInstance(typeof(AppConfigHelper), true);
                Assert.Equal("BS01", fresh.Setting.BillstationCode);
                Assert.Equal(new[] { "M01" }, fresh.Setting.EquipmentCodeList);
                Assert.Equal("PT-" + kind, fresh.Setting.PrintSetting.PrinterName);
            }
        }

        [Fact]
        public void SaveSettings_WithoutStation_ShowsWhyAndSavesNothing()
        {
            using (new PluggedDevice("hx"))
            {
                var saved = AppConfigHelper.GetInstance().Setting;
                string message = null, title = null;
                NoticeEventClass.ShowPopMsg = (m, t) => { message = m; title = t; };
                try
                {
                    AppConfigHelper.GetInstance().SaveSettings(new InvoiceSetting());
                }
                finally
                {
                    NoticeEventClass.ShowPopMsg = null;
                }
                Assert.Equal("请选择开票点", message);
                Assert.Equal("提示", title);
                Assert.Same(saved, AppConfigHelper.GetInstance().Setting);
            }
        }

        [Fact]
        public void MatchPreviewConfig_AFirstRunStartsWithTheOlderInstallsStationDeviceAndPrintSettings_ALaterOneKeepsItsOwn()
        {
            using (new PluggedDevice("hx"))
            {
                string id = AbstractTaxDevice.GetTaxDevice().TaxCardSettingId;
                File.Delete(Path.Combine(ConfigFileHelper.ConfigFolder(), id, "taxinfoSetting.json"));
                var older = new PreviewInvoiceSetting { BillstationCode = "BS09", Nsrsbh = "91320000MA1XXXXX0A", PrinterName = "PT-older", password = PluggedDevice.Skpkl };
                older.EquipmentCodeList.Add("M09");
                ConfigFileHelper.SaveConfig("invoiceSetting.json", older);
                try
                {
                    AppConfigHelper.MatchPreviewConfig();
                    Assert.Equal("BS09", AppConfigHelper.GetInstance().Setting.BillstationCode);
                    Assert.Equal(new[] { "M09" }, AppConfigHelper.GetInstance().Setting.EquipmentCodeList);
                    Assert.Equal("PT-older", AppConfigHelper.GetInstance().Setting.PrintSetting.PrinterName);
                    Assert.Equal(PluggedDevice.Skpkl, GetSettingFromFileHelper.GetTaxPWDSetting().TaxPWD);

                    older.BillstationCode = "BS10";
                    ConfigFileHelper.SaveConfig("invoiceSetting.json", older);
                    AppConfigHelper.MatchPreviewConfig();
                    Assert.Equal("BS09", ((AppConfigHelper)Activator.CreateInstance(typeof(AppConfigHelper), true)).Setting.BillstationCode);
                }
                finally
                {
                    File.Delete(Path.Combine(ConfigFileHelper.ConfigFolder(), "invoiceSetting.json"));
                }
            }
        }

        [Fact]
        public void GetMapFile_NamesEveryEndpoint_AndEachInheritsTheLoginDomain()
        {
            ProgramFolder.Ensure();
            using (new PluggedDevice("hx"))
            {
                var map = NetConfigHelper.GetMapFile("NetConfig.txt");
                foreach (var key in new[] { "GetTaxAddress", "swithcCorp", "getCorpList", "selectCorp", "saveEinvoicesUrl", "loginPubkey", "ymbbGetUrl",
                    "taxMechTokenUrl", "taxMechStatusUrl", "sendInventory", "sendFpdmInfo", "publickeyUrl", "outputinstantMessageAddress",
                    "getFpdmServiceExist", "gatherFailUrl", "checkTokenExpireUrl", "GetSignKsy", "GetCommuType", "ExistConn" })
                {
                    Assert.False(string.IsNullOrEmpty(map[key].Url), key);
                    Assert.Null(map[key].Domain);
                }
                string before = AppConfigHelper.GetInstance().RealDomainUrl;
                AppConfigHelper.GetInstance().RealDomainUrl = "http://127.0.0.1:8080";
                try
                {
                    NetConfigHelper.GetDomainPort(map["sendInventory"].Url, out string domain);
                    Assert.Equal("http://127.0.0.1:8080", domain);
                }
                finally
                {
                    AppConfigHelper.GetInstance().RealDomainUrl = before;
                }
                try
                {
                    Assert.Empty(NetConfigHelper.GetMapFile("missing.txt"));
                }
                finally
                {
                    NetConfigHelper.GetMapFile("NetConfig.txt");
                }
            }
        }

        [Fact]
        public void ReNameConfig_LeavesTheFileInTheConfigFolderUnderItsBakName()
        {
            string name = "rename-" + Guid.NewGuid().ToString("N") + ".json";
            ConfigFileHelper.SaveConfig(name, new UserInfo { Usercode = "u1" });

            ConfigFileHelper.ReNameConfig(name);

            Assert.False(ConfigFileHelper.IsConFileExist(name));
            Assert.Equal("u1", ConfigFileHelper.ReadConfig<UserInfo>(name + "bak").Usercode);
            File.Delete(ConfigFileHelper.GetFullConfigFilePath(name + "bak"));
        }

        [Fact]
        public void NetworkSettings_AreSaved_AndGiveTheLoginAddress_TheBackupOneUnlessTheUsersOwn()
        {
            using (new PluggedDevice("hx"))
            {
                AppConfigHelper.GetInstance().SaveSettings(new Settings { IpAddress = "127.0.0.1", Port = "8080", BackupAddress = "http://127.0.0.2", IsCustomized = true });
                var saved = AppConfigHelper.GetInstance().GetSettings();
                Assert.Equal("Y", saved.IsUrlUnified);
                Assert.Equal("http://127.0.0.2", saved.BackupAddress);
                Assert.Equal("http://127.0.0.1:8080", InitServerAddressHelper.GetServerDddr());

                saved.IsCustomized = false;
                AppConfigHelper.GetInstance().SaveSettings(saved);
                Assert.Equal("http://127.0.0.2:8080", InitServerAddressHelper.GetServerDddr());
            }
        }

        [Fact]
        public void Sign_GivesAnHS256TokenWithTheFixedAndTheCallersClaims()
        {
            string token = SignUtils.Sign(new Dictionary<string, string> { { "nsrsbh", "91320000MA1XXXXX0A" } });

            var claims = JObject.Parse(JWT.Decode(token, Encoding.UTF8.GetBytes("<jwt-signing-key>"), JwsAlgorithm.HS256));
            Assert.Equal("piaoeda", (string)claims["sub"]);
            Assert.Equal("peldavik einvoice", (string)claims["iss"]);
            Assert.Equal("91320000MA1XXXXX0A", (string)claims["nsrsbh"]);
            Assert.Throws<IntegrityException>(() => JWT.Decode(token, Encoding.UTF8.GetBytes("another key"), JwsAlgorithm.HS256));
            Assert.Equal("", SignUtils.Sign(new Dictionary<string, string> { { "sub", "x" } }));
        }

        [Fact]
        public void Db_ReturnMessageUpdatedToSuccess_IsNoLongerUnsent()
        {
            string fpqqlsh = Guid.NewGuid().ToString("N");
            var msg = new InvoiceReturn { Fpqqlsh = fpqqlsh, MqMessage = "{}", Status = "待回传", Ts = "2024-01-01 00:00:00" };

            Db.GetInstance().InsertReturnMsg(msg);
            Assert.Contains(Db.GetInstance().GetUnsentReturnMsgs(), m => m.Fpqqlsh == fpqqlsh && m.Status == "待回传");
            msg.Status = "成功";
            Db.GetInstance().UpdateInvoiceReturnMsg(msg);

            Assert.DoesNotContain(Db.GetInstance().GetUnsentReturnMsgs(), m => m.Fpqqlsh == fpqqlsh);
        }

        [Fact]
        public void Db_InvoiceHisPages_FilterByTypeSerialAndNumber_AndCountAll()
        {
            string run = Guid.NewGuid().ToString("N").Substring(0, 10);
            int before = Db.GetInstance().GetInvoiceHisPageCount();
            for (int i = 0; i < 5; i++)
            {
                Db.GetInstance().SaveInvoiceHis(new InvoiceHis { Fpqqlsh = run + i, Fphm = "9" + run.Substring(0, 6) + i, Fplx = i < 3 ? "1" : "3", Ts = "2024-01-0" + (i + 1) });
            }

            Assert.Equal(before + 5, Db.GetInstance().GetInvoiceHisPageCount());
            Assert.Equal(new[] { run + "2", run + "1" }, Db.GetInstance().GetInvoiceHisPageInfo(0, 2, "1", run, null).Select(h => h.Fpqqlsh));
            Assert.Equal(new[] { run + "0" }, Db.GetInstance().GetInvoiceHisPageInfo(2, 2, "1", run, "").Select(h => h.Fpqqlsh));
            Assert.Equal(5, Db.GetInstance().GetInvoiceHisPageInfo(0, 10, "0", run, null).Count());
            Assert.Equal(run + "4", Db.GetInstance().GetInvoiceHisPageInfo(0, 10, "0", null, "9" + run.Substring(0, 6) + "4").Single().Fpqqlsh);
        }

        [Theory]
        [InlineData("91320200MA1XXXXX0A", "江苏")]
        [InlineData("91990000MA1XXXXX0A", "北京")]
        public void AreaName_ComesFromTheTaxpayerNumber_AndIsBeijingWhenUnknown(string nsrsbh, string area)
        {
            Assert.Equal(area, AreaUtils.getAreaNameByNsrsbh(nsrsbh));
        }

        [Fact]
        public void InitConfig_CopiesTheNewestOldSettings_OnlyWhenThereIsNoConfigFolder()
        {
            string config = ConfigFileHelper.ConfigFolder().TrimEnd('\\', '/');
            string kept = config + ".kept";
            string data = Path.Combine(Path.GetTempPath(), "localdata-" + Guid.NewGuid().ToString("N"));
            string before = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            SqliteConnection.ClearAllPools();
            if (Directory.Exists(config)) Directory.Move(config, kept);
            try
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
                string old = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\YYEinvoiceClientV2\config\";
                Directory.CreateDirectory(old + "a");
                File.WriteAllText(old + @"a\networksetting.json", "older");
                Thread.Sleep(50);
                File.WriteAllText(old + "networksetting.json", "newer");

                ConfigFileHelper.InitConfig();
                Assert.Equal("newer", File.ReadAllText(config + @"\networksetting.json"));

                File.WriteAllText(old + "userinfo.json", "{}");
                ConfigFileHelper.InitConfig();
                Assert.False(File.Exists(config + @"\userinfo.json"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", before);
                Directory.Delete(config, true);
                if (Directory.Exists(kept)) Directory.Move(kept, config);
                if (Directory.Exists(data)) Directory.Delete(data, true);
            }
        }
    }
}
