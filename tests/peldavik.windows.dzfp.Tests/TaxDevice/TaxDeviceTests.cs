using System;
using System.IO;
using Castle.DynamicProxy;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.TaxDevice;
using Xunit;

namespace peldavik.windows.dzfp.Tests.TaxDevice
{
    [Collection("TaxDevice")]
    public class TaxDeviceTests
    {
        private const string Xml = "<fpxx><hjje>100.00</hjje><hjse>13.00</hjse><jshj>113.00</jshj></fpxx>";

        [Theory]
        [InlineData("hx", typeof(HXTaxCard))]
        [InlineData("bw", typeof(BWTaxCard))]
        [InlineData("ukey", typeof(UKey))]
        [InlineData("hxkey", typeof(HXServerKey))]
        [InlineData("bwkey", typeof(BWServerKey))]
        public void GetTaxDevice_PicksTheClassOfTheDevicePresent(string kind, Type expected)
        {
            using (new PluggedDevice(kind))
            {
                var device = AbstractTaxDevice.GetTaxDevice();

                Assert.True(ProxyUtil.IsProxy(device));
                Assert.IsAssignableFrom(expected, device);
                Assert.Same(device, AbstractTaxDevice.GetTaxDevice());
            }
        }

        [Fact]
        public void GetTaxDevice_WithoutDevice_Throws()
        {
            using (new PluggedDevice("none"))
            {
                var ex = Assert.Throws<Exception>(() => AbstractTaxDevice.GetTaxDevice());
                Assert.Contains("无税控设备", ex.Message);
                Assert.Contains("无税控设备", Assert.Throws<Exception>(() => GetSettingFromFileHelper.GetTaxPWDSetting()).Message);
            }
        }

        [Fact]
        public void CheckedCall_IsRefusedUntilInitSetting()
        {
            using (new PluggedDevice("hx"))
            {
                var device = AbstractTaxDevice.GetTaxDevice();

                var ex = Assert.Throws<Exception>(() => device.GetFpStock());
                Assert.Equal("未初始化setting！", ex.Message);
                Assert.False(device.IsInited());

                device.InitSetting(new TaxCardSetting());
                Assert.True(device.IsInited());
                Assert.NotNull(device.GetFpStock());
            }
        }

        [Fact]
        public void GetFpStock_GivesTheVolumesWithStockLeft()
        {
            using (new PluggedDevice("hx", "004,3200000001,1,0;007,3200000002,1001,50"))
            {
                var device = AbstractTaxDevice.GetTaxDevice();
                device.InitSetting(new TaxCardSetting());

                var volume = Assert.Single(device.GetFpStock());
                Assert.Equal("增值税普通发票", volume.FPLX);
                Assert.Equal("3200000002", volume.FPDM);
                Assert.Equal("00001001", volume.FPHMStart);
                Assert.Equal(50, volume.RemainNums);
            }
        }

        [Fact]
        public void CheckSKPKL_TellsRightFromWrongPassword()
        {
            using (new PluggedDevice("bwkey"))
            {
                var device = AbstractTaxDevice.GetTaxDevice();

                Assert.Equal(CheckPassword.Sussess, device.CheckSKPKL(PluggedDevice.Skpkl, out _));
                Assert.Equal(CheckPassword.Passwrod_error, device.CheckSKPKL("00000000", out string msg));
                Assert.NotEmpty(msg);
            }
        }

        [Fact]
        public void OpenInvoice_ThenWasteInvioce_EvenWhenTheDatabaseFails()
        {
            using (var plugged = new PluggedDevice("hx"))
            {
                var device = AbstractTaxDevice.GetTaxDevice();
                device.InitSetting(new TaxCardSetting());

                var fp = device.OpenInvoice(Xml, FPLX.Ptfp);
                Assert.Equal("3200000002", fp.FPDM);
                Assert.Equal("00001001", fp.FPHM);
                Assert.Equal(FPLX.Ptfp, fp.Fplx);
                Assert.Equal(100, fp.JE);
                Assert.True(device.WasteInvioce(FPLX.Ptfp, fp.FPDM, fp.FPHM));

                // Without its database the device still issues and voids, and says so by a DataBaseException.
                Directory.Delete(plugged.Folder, true);
                var ex = Assert.Throws<DatabaseException>(() => device.OpenInvoice(Xml, FPLX.Ptfp));
                Assert.Equal("00001002", ex.Fpxx.FPHM);
                Assert.Equal(FPLX.Ptfp, ex.Fpxx.Fplx);
                Assert.True(device.WasteInvioce(FPLX.Ptfp, ex.Fpxx.FPDM, ex.Fpxx.FPHM));
            }
        }

        [Theory]
        [InlineData("hxkey")]
        [InlineData("bwkey")]
        public void ServerKey_IssuesAndVoids_EvenWhenTheDatabaseFails(string kind)
        {
            using (var plugged = new PluggedDevice(kind))
            {
                var device = AbstractTaxDevice.GetTaxDevice();
                device.InitSetting(new TaxCardSetting());

                var fp = device.OpenInvoice(Xml, FPLX.Ptfp);
                Assert.Equal("00001001", fp.FPHM);
                Assert.Equal(FPLX.Ptfp, fp.Fplx);

                Directory.Delete(plugged.Folder, true);
                Assert.True(device.WasteInvioce(FPLX.Ptfp, fp.FPDM, fp.FPHM));
            }
        }
    }
}
