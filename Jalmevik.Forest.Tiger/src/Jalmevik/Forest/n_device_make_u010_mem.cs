/*
 * Holds two card-device classes. n_device_make_u010_mem declares entry points into a native RF
 * reader library, and its read and write overrides hand the work to VipDevice.Current.
 * n_device_make_xdl600 reads and writes track 2 of a magnetic-stripe card through a second native
 * library. On read it strips the ';' and '?' markers. It maps return code 0 to agent and any other
 * code to none. Its OpenPort and CheckOpen report agent without touching the device.
 */
using Elvatix;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalmevik.Forest
{
    //for dll
    public class n_device_make_u010_mem : n_device_make_nfc
    {
        /// <summary>
        /// Every entry point in this class comes from the same library, uses stdcall and sets
        /// SetLastError. After a call, the error it set can be read with Marshal.GetLastWin32Error.
        /// Byte arrays go in as pointers to their first element, so the caller must size each
        /// buffer for what the native side writes.
        /// </summary>
        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int rf_usbopen();

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_usbclose(int icdev);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_beep(int icdev, Int32 msec);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_get_status(int icdev, [MarshalAs(UnmanagedType.LPArray)] byte[] state);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_load_key(int icdev, int mode, int secnr, [MarshalAs(UnmanagedType.LPArray)] byte[] keybuff);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_load_key_hex(int icdev, int mode, int secnr, [MarshalAs(UnmanagedType.LPArray)] byte[] keybuff);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short a_hex([MarshalAs(UnmanagedType.LPArray)] byte[] asc, [MarshalAs(UnmanagedType.LPArray)] byte[] hex, int len);


        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short hex_a([MarshalAs(UnmanagedType.LPArray)] byte[] hex, [MarshalAs(UnmanagedType.LPArray)] byte[] asc, int len);


        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_reset(int icdev, Int32 msec);

        /// <summary>
        /// The out parameters are written by the native side through a pointer. The value is only
        /// meaningful when the call reports success.
        /// </summary>
        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_request(int icdev, Int32 mode, out ushort tagtype);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_anticoll(int icdev, Int32 bcnt, out uint snr);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_select(int icdev, uint snr, out byte size);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_card(int icdev, int mode, [MarshalAs(UnmanagedType.LPArray)] byte[] snr);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_authentication(int icdev, Int32 mode, Int32 secnr);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_authentication_2(int icdev, int mode, int keynr, int blocknr);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_read(int icdev, int blocknr, [MarshalAs(UnmanagedType.LPArray)] byte[] databuff);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_read_hex(int icdev, int blocknr, [MarshalAs(UnmanagedType.LPArray)] byte[] databuff);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_write_hex(int icdev, int blocknr, [MarshalAs(UnmanagedType.LPArray)] byte[] databuff);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_write(int icdev, Int32 blocknr, [MarshalAs(UnmanagedType.LPArray)] byte[] databuff);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_halt(int icdev);

        [DllImport("mwhrf_bj.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_changeb3(int icdev, int sector, [MarshalAs(UnmanagedType.LPArray)] byte[] keya, int B0, int B1, int B2, int B3, int Bk, [MarshalAs(UnmanagedType.LPArray)] byte[] keyb);

        public override VipDeviceStatus of_write(string as_data)
        {
            // The status from VipDevice.Current is returned unchanged.
            return VipDevice.Current.Write(as_data);
        }

        public override VipDeviceStatus of_read(ref string as_data)
        {
            // The device's out value is copied into as_data, so the caller's string is replaced on
            // every call.
            return VipDevice.Current.Read(out as_data);
        }
    }
    //for dll
    public class n_device_make_xdl600 : n_device_make_str
    {
        public n_device_make_xdl600()
        {
            Track2_InBPI = 0;
        }

        /// <summary>
        /// Each StringBuilder is marshaled as a writable character buffer as large as its capacity.
        /// The int length arguments carry lengths between managed and native code.
        /// </summary>
        [DllImport("HW300.DLL")]
        public static extern int ReadCard(int portnumber, int tracknumber, int timeout, StringBuilder track1, ref int track1len, StringBuilder track2, ref int track2len, StringBuilder track3, ref int track3len);
        [DllImport("HW300.DLL")]
        public static extern int WriteCard(int portnumber, int timeout, StringBuilder track1, int track1len, StringBuilder track2, int track2len, StringBuilder track3, int track3len);

        public override VipDeviceStatus OpenPort(int li_port)
        {
            // The port number is ignored and nothing is opened; reads and writes use the Port
            // property directly.
            return VipDeviceStatus.agent;
        }

        public override VipDeviceStatus CheckOpen()
        {
            return VipDeviceStatus.agent;
        }


        public override VipDeviceStatus of_read(ref string as_data)
        {
            string ls_card = string.Empty;
            // Each buffer holds 20 characters, which matches the track 2 length passed below.
            StringBuilder b1 = new StringBuilder(20);
            StringBuilder b2 = new StringBuilder(20);
            StringBuilder b3 = new StringBuilder(20);
            int rc = 0;
            int pos = 0;
            int track1len = 0;
            int track2len = 0;
            string card_id = string.Empty;
            track1len = 0;
            track2len = 20;

            // Only track 2 is requested.
            rc = ReadCard(Port, 2, 20, b1, ref track1len, b2, ref track2len, b3, ref track1len);
            // Return code 0 means a card was read. Any other code clears as_data and reports none.
            if (rc == 0)
            {
                card_id = b2.ToString();
                // When ';' is found, it and everything before it are dropped.
                pos = card_id.IndexOf(";");
                if (pos >= 0)
                {
                    card_id = card_id.Substring(pos + 1);
                }

                // The text is cut at '?'. For example, "12345?" becomes "12345".
                pos = card_id.IndexOf("?");
                // The check is pos > 0, so a '?' in the first position leaves the text unchanged.
                if (pos > 0)
                {
                    card_id = card_id.Substring(0, pos);
                }

                // Agent is reported on success even if the track text came back empty.
                as_data = card_id;
                return VipDeviceStatus.agent;
            }
            else
            {
                as_data = "";
                return VipDeviceStatus.none;
            }
        }

        public override VipDeviceStatus of_write(string as_data)
        {
            string errmsg = string.Empty;
            string card_id = string.Empty;
            string card_id1 = string.Empty;
            string card_id2 = string.Empty;
            StringBuilder b1 = new StringBuilder();
            StringBuilder b2 = new StringBuilder();
            StringBuilder b3 = new StringBuilder();
            int rc = 0;
            b2.Append(as_data);
            // Only track 2 carries data. Tracks 1 and 3 go with length 0, and track 2's length is
            // the character count of as_data.
            rc = WriteCard(Port, 10, b1, 0, b2, b2.Length, b3, 0);
            if (rc == 0)
            {
                return VipDeviceStatus.agent;
            }
            else
            {
                return VipDeviceStatus.none;
            }
        }

        public override int Close()
        {
            int rtn = 0;
            // Only the open flag is cleared and nothing native is called, so Close always returns
            // 0.
            devopen = false;
            return rtn;
        }
    }
}
