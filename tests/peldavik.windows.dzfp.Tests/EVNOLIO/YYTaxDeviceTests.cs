using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

namespace peldavik.windows.dzfp.Tests.EvnolioDevice
{
    [Collection("EVNOLIO device")]
    public class YYTaxDeviceTests
    {
        private readonly DeviceFixture fx;

        public YYTaxDeviceTests(DeviceFixture fixture)
        {
            fx = fixture;
        }

        private string[] UploadRow()
        {
            using (var conn = new SqliteConnection("Data Source=" + fx.InvoiceDb))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = "select sczt, scbz from zzs_fpkj where fpzl_dm = '026' and fphm = '00000001'";
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    return new[] { reader.GetString(0), reader.GetString(1) };
                }
            }
        }

        [Fact]
        public void StartUpload_UploadsPendingInvoice_AndWritesResultToDeviceAndDatabase()
        {
            fx.Device.StartUpload();
            try
            {
                var watch = Stopwatch.StartNew();
                while (UploadRow()[1] != "1" && watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(200);
                }
            }
            finally
            {
                fx.Device.StopUpload();
            }

            Assert.Equal(new[] { "00000000", "1" }, UploadRow());
            // FPGX marked it uploaded on the device: field 4 of the invoice record.
            string record = File.ReadAllLines(fx.StateFile).Single(l => l.StartsWith("fp.026.00000001="));
            Assert.Equal("1", record.Split('|')[3]);
        }

        private static string Form(string reqNsrsbh)
        {
            return "<?xml version=\"1.0\" encoding=\"gbk\"?><FPXT><INPUT><RedInvReqBill>" +
                "<ReqNsrsbh>" + reqNsrsbh + "</ReqNsrsbh><ReqBillNo>REQ0001</ReqBillNo><BillType>0</BillType>" +
                "<TypeCode>011001900222</TypeCode><InvNo>00001001</InvNo><Kprq>20240105</Kprq><Szlb>1</Szlb>" +
                "<IsMutiRate>0</IsMutiRate><Date>2024-02-01</Date><BuyerName>购方</BuyerName><BuyTaxCode>91110000000000002X</BuyTaxCode>" +
                "<SellerName>销方</SellerName><SellTaxCode>" + DeviceFixture.Nsrsbh + "</SellTaxCode><Amount>-100.00</Amount>" +
                "<TaxRate>0.13</TaxRate><Tax>-13.00</Tax><ReqMemo>0000000001</ReqMemo><SPBMBBH>33.0</SPBMBBH><SLBZ>0</SLBZ>" +
                "<RedInvReqBillMx><GoodsMx><GoodsName>大米</GoodsName><SPBM>1010101010000000000</SPBM><Amount>-100.00</Amount></GoodsMx></RedInvReqBillMx>" +
                "</RedInvReqBill></INPUT></FPXT>";
        }

        [Fact]
        public void UploadXXB_RefusesOtherTaxpayer_AndReturnsBureauFormNumber()
        {
            var ex = Assert.Throws<Exception>(() => fx.Device.UploadXXB(Form("91110000000000009X")));
            Assert.Equal("申请方纳税人识别号和当前税盘的税号不一致", ex.Message);

            string reply = fx.Device.UploadXXB(Form(DeviceFixture.Nsrsbh));
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(reply);
            Assert.Equal("0000", doc.SelectSingleNode("FPXT/OUTPUT/CODE").InnerText);
            Assert.Equal("REQ0001", doc.SelectSingleNode("FPXT/OUTPUT/DATA/RedInvReqBill/ReqBillNo").InnerText);
            Assert.Equal(16, doc.SelectSingleNode("FPXT/OUTPUT/DATA/RedInvReqBill/ResBillNo").InnerText.Length);
        }

        [Fact]
        public void GetFpStock_AndGetCurFpInfoPT_ReturnWhatTheDeviceHolds()
        {
            var pt = fx.Device.GetFpStock().Single(v => v.fplxdm == "007");
            Assert.Equal(new[] { "011001900222", "00001001", "00001050", "50", "20", "20240105", "10000.00" },
                new[] { pt.fpdm, pt.qshm, pt.zzhm, pt.fpfs, pt.syfs, pt.lgrq, pt.dzkpxe });

            var cur = fx.Device.GetCurFpInfoPT();
            Assert.Equal("011001900222", cur.InvTypeCode);
            Assert.Equal("00001031", cur.InvNum);
        }

        [Fact]
        public void OfflineTimeAndAmount_AreReadFromTheDevice()
        {
            Assert.Equal(72, fx.Device.GetOffLineTime("026"));
            var amount = fx.Device.GetOfflineInvAmout("026");
            Assert.Equal(1130.5, amount.InvTotalAmount);
            Assert.Equal(1130.5, amount.InvAmount);

            // A device whose password has since changed refuses the query, and that reaches the caller.
            string[] state = File.ReadAllLines(fx.StateFile);
            File.WriteAllLines(fx.StateFile, state.Select(l => l == "skpkl=88888888" ? "skpkl=87654321" : l));
            try
            {
                Assert.Equal("税控盘口令错误", Assert.Throws<Exception>(() => fx.Device.GetOffLineTime("026")).Message);
            }
            finally
            {
                File.WriteAllLines(fx.StateFile, state);
            }
        }

        [Fact]
        public void CheckSkpkl_TellsAWrongPasswordByTheDevicesCode()
        {
            Assert.Equal(EVNOLIO.CheckPasswordResult.PasswordError, EVNOLIO.YYTaxDevice.CheckSkpkl("00000000", out string msg));
            Assert.NotEmpty(msg);
            Assert.Equal(EVNOLIO.CheckPasswordResult.Sussess, EVNOLIO.YYTaxDevice.CheckSkpkl("88888888", out msg));
        }
    }
}
