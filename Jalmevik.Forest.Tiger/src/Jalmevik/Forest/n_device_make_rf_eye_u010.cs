/*
 * Drives a contactless card reader through mwrf32.dll to keep one text value in a fixed block of a
 * card. OpenPort gets a device handle from rf_init and loads a key into sixteen slots, and
 * CheckOpen calls OpenPort, so of_read and of_write open the device on first use and then keep
 * using the handle in icdev until Close releases it with rf_exit. Each read or write runs the same
 * chain: select a card with rf_card, authenticate the sector taken from BoxSec, then read or write
 * block BoxBlock as a 32-byte buffer. The last driver status lives in the shared field st, and a
 * nonzero status at any checked step ends the call. The second class registers under a reader key
 * and sets the shared device type when it is constructed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Elvatix;
using System.Threading;

namespace Jalmevik.Forest
{
    /// <summary>
    /// Contactless reader that stores the card number in one block of one sector, set by BoxSec and
    /// BoxBlock.
    /// </summary>
    public class n_device_make_rf_eye_u010 : n_device_make_nfc
    {
        /// <summary>
        /// The methods below treat a short status of 0 from these imports as success and any other
        /// value as failure.
        /// </summary>
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr rf_init(short port, int baud);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_exit(IntPtr icdev);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_beep(IntPtr icdev, Int32 msec);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_get_status(IntPtr icdev, byte[] state);

        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_load_key(IntPtr icdev, byte mode, byte secnr, byte[] keybuff);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_load_key_hex(IntPtr icdev, byte mode, byte secnr, byte[] keybuff);

        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short a_hex(byte[] asc, byte[] hex, short len);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short hex_a(byte[] hex, byte[] asc, short len);

        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_reset(IntPtr icdev, short msec);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_request(IntPtr icdev, Byte mode, out ushort tagtype);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_anticoll(IntPtr icdev, byte bcnt, out uint snr);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_select(IntPtr icdev, uint snr, out byte size);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_card(IntPtr icdev, byte mode, byte[] snr);

        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_authentication(IntPtr icdev, byte mode, byte secnr);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_authentication_2(IntPtr icdev, byte mode, byte keynr, byte blocknr);

        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_read(IntPtr icdev, byte blocknr, byte[] databuff);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_read_hex(IntPtr icdev, byte blocknr, byte[] databuff);

        /// <summary>
        /// Unlike rf_read_hex, this takes the block number as Int32; of_write passes a byte, which
        /// widens to it implicitly.
        /// </summary>
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_write_hex(IntPtr icdev, Int32 blocknr, byte[] databuff);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_write(IntPtr icdev, byte blocknr, byte[] databuff);

        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_halt(IntPtr icdev);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_changeb3(IntPtr icdev, byte sector, byte[] keya, byte B0, byte B1, byte B2, byte B3, byte Bk, byte[] keyb);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_pro_rst(IntPtr icdev, byte[] _Data);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_pro_trn(IntPtr icdev, byte[] problock, byte[] recv);

        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_ctl_mode(IntPtr icdev, byte mode);

        //setbright和dispmod在usb的版本中不可用 2008-12-16
        [DllImport("mwrf32.dll")]
        public static extern short rf_setbright(IntPtr icdev, byte bright);
        [DllImport("mwrf32.dll")]
        public static extern short rf_disp_mode(IntPtr icdev, byte mode);

        [DllImport("mwrf32.dll")]
        public static extern short rf_settime(IntPtr icdev, byte[] time);
        [DllImport("mwrf32.dll", EntryPoint = "rf_settimehex", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_settimehex(IntPtr icdev, String  time);

        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_CtlBackLight(IntPtr icdev, byte cOpenFlag);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_LcdClrScrn(IntPtr icdev, byte cLine);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_DispMainMenu(IntPtr icdev);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_DispLcd(IntPtr icdev, byte line, byte type);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_DispInfo(IntPtr icdev, byte line, byte offset, byte[] data);
        [DllImport("mwrf32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_disp8(IntPtr icdev, short disp_len, byte[] disp_str);

        /// <summary>
        /// Handle returned by rf_init; it is IntPtr.Zero until OpenPort runs, and each later driver
        /// call in this class passes it.
        /// </summary>
        public IntPtr icdev = IntPtr.Zero;
        /// <summary>
        /// Passed to rf_card as its mode byte; the unchecked cast keeps only the low 8 bits, so 256
        /// would become 0.
        /// </summary>
        public int CardMode = 0;
        /// <summary>
        /// Filled by rf_card with the card serial; the instance shares it across reads and writes.
        /// </summary>
        byte[] snr = new byte[5];

        /// <summary>
        /// Set from BoxSec before each authentication; the byte cast wraps, so a BoxSec of 257
        /// authenticates sector 1.
        /// </summary>
        byte sector;
        /// <summary>
        /// Last driver status, kept as a field and overwritten by each call.
        /// </summary>
        short st;

        /// <summary>
        /// Sector 1 and block 4 by default; the sector that is authenticated must be the one that
        /// holds the block.
        /// </summary>
        public int BoxSec = 1;
        /// <summary>
        /// Read and write both turn this into a byte through its decimal text, so a negative value
        /// or one above 255 throws rather than wrapping the way BoxSec does.
        /// </summary>
        public int BoxBlock = 4;

        /// <summary>
        /// Nothing runs in the background here, so there is nothing to stop and 0 is returned.
        /// </summary>
        public override int Break()
        {
            return 0;
        }

        /// <summary>
        /// Returns rf_exit's status as it is and clears devopen whatever that status was, so the
        /// next CheckOpen calls rf_init again; icdev keeps its old value until OpenPort replaces
        /// it.
        /// </summary>
        public override int Close()
        {
            short li_rc = rf_exit(this.icdev);
            devopen = false;
            return li_rc;
        }

        public override VipDeviceStatus OpenPort(int li_port)
        {
            // An open device is reused without a new rf_init and the port argument is ignored,
            // which is what lets CheckOpen call OpenPort before every read and write.
            if (this.devopen)
                return VipDeviceStatus.OpenSucceed;

            //打开端口
            this.icdev = rf_init((short)li_port, this.baud);
            // A handle of zero or below means rf_init failed; the status read and the short beep
            // only run on success.
            if (icdev.ToInt32() > 0)
            {
                byte[] status = new byte[30];
                rf_get_status(icdev, status);
                rf_beep(icdev, 25);
            }
            else
            {
                return VipDeviceStatus.OpenFailed;
            }

            // Loads this key into slots 0 through 15 using key mode 0; authentication later uses
            // mode 0 against the sector number.
            byte[] key = { 255, 255, 255, 255, 255, 255 };
            byte mode = 0x0;
            for (byte i = 0; i < 0x10; i++)
            {
                st = rf_load_key(icdev, mode, i, key);
                // If any slot fails, devopen stays false, so the port is opened again on the next
                // call.
                if (st != 0)
                    return VipDeviceStatus.OpenFailed;
            }

            // Reached only after all 16 key loads returned 0.
            devopen = true;

            return VipDeviceStatus.OpenSucceed;
        }

        public override VipDeviceStatus CheckOpen()
        {
            // Uses the Port property, so once the device is open it stays on the port it was
            // opened with even if Port changes later.
            return OpenPort(Port);
        }

        public override VipDeviceStatus of_read(ref string as_data)
        {
            string ls_ret = string.Empty;
            VipDeviceStatus li_rc;

            // Opens on first use; any status other than OpenSucceed is handed back to the caller
            // unchanged.
            li_rc = CheckOpen();
            if (li_rc != VipDeviceStatus.OpenSucceed) return li_rc;

            //卡类型0
            st = rf_card(icdev, (byte)CardMode, snr);
            // Any nonzero rf_card status ends the read as ReadFailed before authentication is
            // tried.
            if (st != 0) return VipDeviceStatus.ReadFailed;

            byte[] snr_a = new byte[8];
            // Turns the 4 serial bytes into 8 ASCII hex characters; the result is not used
            // afterwards.
            hex_a(snr, snr_a, 4);
            sector = (byte)BoxSec;
            st = rf_authentication(icdev, 0, sector);
            if (st != 0) return VipDeviceStatus.ReadFailed;

            // Sized to 32 to match the 32-byte buffer that of_write sends, so one stored value
            // comes back as 32 characters.
            byte[] buff = new byte[32];
            // BoxBlock must be in the range 0 to 255, or Convert.ToByte throws.
            byte block = System.Convert.ToByte(BoxBlock.ToString());

            st = rf_read_hex(icdev, block, buff);
            if (st != 0) return VipDeviceStatus.ReadFailed;

            // Decodes all 32 bytes with no trimming, so a number shorter than 32 characters comes
            // back with its padding.
            as_data = Encoding.Default.GetString(buff);
            // Success is reported with OpenSucceed, the same value OpenPort returns.
            return VipDeviceStatus.OpenSucceed;
        }

        public override VipDeviceStatus of_write(string as_data)
        {
            string ls_ret = string.Empty;
            VipDeviceStatus li_rc;

            li_rc = CheckOpen();
            if (li_rc != VipDeviceStatus.OpenSucceed) return li_rc;

            // Repeats the select and authenticate steps of of_read, so a write also needs a card
            // in the field and the sector key loaded at open.
            st = rf_card(icdev, (byte)CardMode, snr);
            if (st != 0) return VipDeviceStatus.ReadFailed;

            byte[] snr_a = new byte[8];
            hex_a(snr, snr_a, 4);
            sector = (byte)BoxSec;
            st = rf_authentication(icdev, 0, sector);
            if (st != 0) return VipDeviceStatus.ReadFailed;

            // Data longer than 32 characters is refused; anything shorter is padded with spaces to
            // exactly 32.
            if (as_data.Length > 32) 
                return VipDeviceStatus.ReadFailed;

            // For "1234" this gives "1234" followed by 28 spaces, which of_read later returns with
            // those spaces still in place.
            as_data = as_data.PadRight(32);
            byte block = System.Convert.ToByte(BoxBlock.ToString());
            byte[] buff = new byte[32];
            // The byte count equals 32 only when every character encodes to one byte; wider
            // characters give a longer buffer.
            buff = Encoding.Default.GetBytes(as_data);

            // The status of this write alone decides the result; the block is not read back
            // afterwards.
            st = rf_write_hex(icdev, block, buff);
            if (st != 0) return VipDeviceStatus.ReadFailed;

            return VipDeviceStatus.OpenSucceed;
        }

        /// <summary>
        /// One short beep for success; for failure a second one follows after 100 ms.
        /// </summary>
        public override void Beep(Boolean okay)
        {
            // Both beeps pass 5 to the driver, a shorter value than the 25 used when the port
            // opens.
            rf_beep(icdev, 5);
            if (!okay)
            {
                Thread.Sleep(100);
                rf_beep(icdev, 5);
            }
        }

        public override Object Invoke(String method, params Object[] args)
        {
            // ToUpper lets the name match in any letter case; method must not be null, or ToUpper
            // throws before the switch.
            switch (method.ToUpper())
            {
                case "GETDEVICESTATUS":
                    // Returns this fixed string without calling the driver, so it does not reflect
                    // the reader's actual state.
                    return "+\n+aaa";

                default:
                    // Any other method name yields null.
                    return null;
            }
        }
    }

    /// <summary>
    /// Registers this class under the reader key "u010cy" and makes it the shared device type when
    /// it is constructed.
    /// </summary>
    [CardReader("u010cy")]
    public class n_device_make_rf_eye_u010_cy : n_device_make_nfc
    {
        public n_device_make_rf_eye_u010_cy()
        {
            // The string is exactly this class's name.
            VipDevice.DeviceType = "n_device_make_rf_eye_u010_cy";
        }
    }
}
