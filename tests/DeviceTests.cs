using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CloudPrinterStub;
using Elvatix;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Jalmevik.Forest.Maxpos.DeviceInterface;
using Jalmevik.Forest.Tiger;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        // Each test gets a blank card in the card reader stand-in and its own make.ini.
        static n_device_make Reader(string as_material, string as_ini)
        {
            Environment.SetEnvironmentVariable("CARD_DEVICE_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".card"));
            File.WriteAllText("make.ini", as_ini);
            var form = new w_receiver_make();
            typeof(w_receiver_make).GetField("ls_material", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, as_material);
            form.InitDevice();
            return form.n_make;
        }

        static string CashierText(string as_code, string as_pass)
        {
            return VipCard.EncodeVipNumber(as_code) + "00000000" + as_pass;
        }

        [Fact]
        public void ReceiverMakeWritesAndReadsCashierCardOnM1Reader()
        {
            n_device_make reader = Reader("NFC", "[NFC]\r\nDeviceName=U010\r\n");
            Assert.IsType<n_device_make_mw>(reader);
            Assert.Equal(VipDeviceStatus.Ok, reader.of_write(CashierText("1001", "123456")));
            string ls_card = string.Empty;
            Assert.Equal(VipDeviceStatus.Ok, reader.of_read(ref ls_card));
            Assert.Equal("0000100100000000123456", ls_card);
        }

        [Fact]
        public void M1CardOnSchemaKeysCannotBeMadeAgain()
        {
            n_device_make reader = Reader("NFC", "[NFC]\r\nDeviceName=RF-U010\r\n");
            reader.of_write(CashierText("7", "1"));
            var ex = Assert.Throws<VipDeviceException>(() => reader.of_write(CashierText("8", "2")));
            Assert.Equal(5, ex.VipCode);
            string ls_card = string.Empty;
            reader.of_read(ref ls_card);
            Assert.Equal("00000007000000001", ls_card);
        }

        [Fact]
        public void ReceiverMakeWritesAndReadsCashierCardOnStripeWriter()
        {
            n_device_make reader = Reader("STR", "[STR]\r\nDeviceName=HCE302H+\r\nPort=COM3\r\n");
            Assert.IsType<n_device_make_hce302h>(reader);
            Assert.Equal(VipDeviceStatus.Ok, reader.of_write(CashierText("1002", "888")));
            string ls_card = string.Empty;
            Assert.Equal(VipDeviceStatus.Ok, reader.of_read(ref ls_card));
            Assert.Equal("0000100200000000888", ls_card);
        }

        [Fact]
        public void XinyeCloudPrinterIsAddedAndPrintsTestPage()
        {
            string ls_ini = Path.GetTempFileName();
            File.WriteAllText(ls_ini, "[CloudPrinter]\r\nn_device_printer_xhyun=http://127.0.0.1:7298\r\n");
            Program.Options = new OptionCarry(ls_ini);
            using (var server = new CloudPrinterServer("http://127.0.0.1:7298/", "YOUR_APP_ID", "YOUR_APP_SECRET"))
            {
                n_device_printer mprint = new n_device_printer_xhyun("XP320B01");
                Assert.Equal("OK", mprint.AddPrinter(new List<xdic> { new xdic("sn", "XP320B01") }).GetString("ReturnCode"));
                Assert.Equal("OK", mprint.AddPrinter(new List<xdic> { new xdic("sn", "XP320B01") }).GetString("ReturnCode"));
                mprint.uf_print_text(string.Empty, string.Empty, "", "打印测试页1\r\n打印测试页2");
                Assert.Contains("TEXT 10,60,\"TSS24.BF2\",0,1,1,\"打印测试页2\"", server.Jobs("XP320B01")[0]);
            }
            Program.Options = null;
        }
    }
}
