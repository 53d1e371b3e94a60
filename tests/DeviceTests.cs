/*
 * Checks the card-reader, speech and cloud-printer device classes by what they write out. Reader
 * sets CARD_DEVICE_FILE, writes make.ini and puts ls_material on the receiver form by reflection,
 * all before InitDevice, then returns the form's n_make. The reader theory checks which device
 * class DeviceName picked and reads back the cashier card it wrote. The speech tests check header
 * bytes of the wave files produced, and the printer test inspects the job a local
 * CloudPrinterServer received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using CloudPrinterStub;
using Elvatix;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Jalmevik.Forest.Maxpos.DeviceInterface;
using Jalmevik.Forest.Tiger;
using Jalmevik.Tiger.Forest;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        // Each test gets a blank card in the card reader stand-in and its own make.ini.
        static n_device_make Reader(string as_material, string as_ini)
        {
            // A GUID in "N" format is 32 hex digits, so every call names a new card file and no
            // test reads another's card.
            Environment.SetEnvironmentVariable("CARD_DEVICE_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".card"));
            File.WriteAllText("make.ini", as_ini);
            var form = new w_receiver_make();
            // ls_material is non-public, so if it is renamed GetField returns null and SetValue
            // throws a NullReferenceException.
            typeof(w_receiver_make).GetField("ls_material", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, as_material);
            form.InitDevice();
            return form.n_make;
        }

        static string CashierText(string as_code, string as_pass)
        {
            // For the U010 row, the expected read-back 0000100100000000123456 splits as 00001001,
            // these eight zeros and the password 123456.
            return VipCard.EncodeVipNumber(as_code) + "00000000" + as_pass;
        }

        // Each reader model make.ini can name: the cashier card is written and read back (the RF-EYE block in hex, padded to 32; XDL600 reads 20 characters at most).
        [Theory]
        [InlineData("NFC", "U010", "n_device_make_mw", "1001", "0000100100000000123456")]
        [InlineData("NFC", "RF-EYE-U010-CY", "n_device_make_rf_eye_u010_cy", "1001", "0000100100000000123456")]
        [InlineData("NFC", "RF-EYE-U010", "n_device_make_rf_eye_u010", "1001", "00001001000000001234560000000000")]
        [InlineData("STR", "HCE302", "n_device_make_hce", "1001", "0000100100000000123456")]
        [InlineData("STR", "HCE302H+", "n_device_make_hce302h", "1001", "0000100100000000123456")]
        [InlineData("STR", "LK602", "n_device_make_lk602", "1001", "0000100100000000123456")]
        [InlineData("STR", "XDL600", "n_device_make_xdl600", "7", "0000000700000000123")]
        public void ReceiverMakeWritesAndReadsCashierCardOnEachReaderModel(string as_kind, string as_name, string as_class, string as_code, string as_card)
        {
            n_device_make reader = Reader(as_kind, "[" + as_kind + "]\r\nDeviceName=" + as_name + "\r\nPort=COM3\r\n");
            Assert.Equal(as_class, reader.GetType().Name);
            // The XDL600 row uses password 123: 00000007, eight zeros and 123 make 19 characters,
            // inside its 20-character read, where 123456 would make 22.
            Assert.Equal(VipDeviceStatus.Ok, reader.of_write(CashierText(as_code, as_code == "7" ? "123" : "123456")));
            string ls_card = string.Empty;
            Assert.Equal(VipDeviceStatus.Ok, reader.of_read(ref ls_card));
            // For RF-EYE-U010 the same 22 characters come back followed by ten zeros, filling 32.
            Assert.Equal(as_card, ls_card);
        }

        [Fact]
        public void M1CardOnSchemaKeysCannotBeMadeAgain()
        {
            n_device_make reader = Reader("NFC", "[NFC]\r\nDeviceName=RF-U010\r\n");
            reader.of_write(CashierText("7", "1"));
            // The second write must throw with VipCode 5 and leave the first card, 8 + 8 + 1 = 17
            // characters, as read below.
            var ex = Assert.Throws<VipDeviceException>(() => reader.of_write(CashierText("8", "2")));
            Assert.Equal(5, ex.VipCode);
            string ls_card = string.Empty;
            reader.of_read(ref ls_card);
            Assert.Equal("00000007000000001", ls_card);
        }

        [Fact]
        public void SynthesizerSpeaksTheText()
        {
            string ls_wave = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("SPEECH_WAVE_FILE", ls_wave);
            // The variable is cleared in finally, so later speech calls do not keep writing to
            // this file.
            try { new n_speech_Synthesizer().Speak("欢迎光临"); }
            finally { Environment.SetEnvironmentVariable("SPEECH_WAVE_FILE", null); }
            byte[] wave = File.ReadAllBytes(ls_wave);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wave, 0, 4));
            Assert.True(wave.Length > 8000);
        }

        [Fact]
        public void XunfeiEngineWritesTheSpokenTextAsItsWave()
        {
            string ls_wave = Path.GetTempFileName();
            new n_speech_xf().TextToWav("收款十二元", ls_wave);
            byte[] wave = File.ReadAllBytes(ls_wave);
            // In a 44-byte WAV header, offset 24 holds the sample rate and offset 40 the data
            // size, which equals the length minus 44 only when the data follows the header
            // directly.
            Assert.Equal(16000, BitConverter.ToInt32(wave, 24));
            Assert.Equal(wave.Length - 44, BitConverter.ToInt32(wave, 40));
            Assert.True(wave.Length > 16000);
        }

        [Fact]
        public void XinyeCloudPrinterIsAddedAndPrintsTestPage()
        {
            using (var server = new CloudPrinterServer(ProgramSetup.StartSettings().GetString("CloudPrinter", "n_device_printer_xhyun") + "/", "YOUR_APP_ID", "YOUR_APP_SECRET"))
            {
                n_device_printer mprint = new n_device_printer_xhyun("XP320B01");
                Assert.Equal("OK", mprint.AddPrinter(new List<xdic> { new xdic("sn", "XP320B01") }).GetString("ReturnCode"));
                Assert.Equal("OK", mprint.AddPrinter(new List<xdic> { new xdic("sn", "XP320B01") }).GetString("ReturnCode"));
                mprint.uf_print_text(string.Empty, string.Empty, "", "打印测试页1\r\n打印测试页2");
                // The second printed line must appear as a TEXT command at x 10, y 60 in the first
                // job queued for XP320B01.
                Assert.Contains("TEXT 10,60,\"TSS24.BF2\",0,1,1,\"打印测试页2\"", server.Jobs("XP320B01")[0]);
            }
        }
    }
}
