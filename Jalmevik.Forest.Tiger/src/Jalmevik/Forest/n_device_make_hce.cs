/*
 * Drives a card reader through the native HCE300_API.DLL, reading and writing track 2 only.
 * OpenPort runs the open sequence once and records success in devopen. CheckOpen calls it before
 * every read and write, so the port opens on first use and is reused afterwards. Close ends the
 * session and clears the flag, so the next operation opens again.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Elvatix;

namespace Jalmevik.Forest
{
    public class n_device_make_hce : n_device_make_str
    {
        [DllImport("HCE300_API.DLL")]
        public static extern int HCE300_Open(int ComPort);

        [DllImport("HCE300_API.DLL")]
        public static extern int HCE300_Close();

        [DllImport("HCE300_API.DLL")]
        public static extern int HCE300_Read(int InTrackNo, byte[] InReadBuf);

        [DllImport("HCE300_API.DLL")]
        public static extern int HCE300_Write(int InTrackNo, string InWriteData);

        [DllImport("HCE300_API.DLL")]
        public static extern int HCE300_SetTrack2Density(int InBPI);

        [DllImport("HCE300_API.DLL")]
        public static extern int HCE300_Break();

        [DllImport("HCE300_API.DLL")]
        public static extern int HCE300_Reset(int ResetWay);

        [DllImport("HCE300_API.DLL")]
        public static extern int HCE300_SetRecordFormat(int InFormat);

        public n_device_make_hce()
        {
            Track2_InBPI = 0;
        }

        public override VipDeviceStatus OpenPort(int li_port)
        {
            if (this.devopen)
                return VipDeviceStatus.OpenSucceed;

            // Closing first releases a session left by an earlier attempt that failed after
            // HCE300_Open succeeded, since devopen stays false in that case.
            HCE300_Close();

            int li_rc = HCE300_Open(li_port);
            if (li_rc != 0)
                return VipDeviceStatus.OpenFailed;

            // The density is 0 for this class and 1 for the HCE302H subclass.
            li_rc = HCE300_SetTrack2Density(this.Track2_InBPI);
            if (li_rc != 0)
                return VipDeviceStatus.OpenFailed;

            li_rc = HCE300_SetRecordFormat(0);
            if (li_rc != 0)
                return VipDeviceStatus.OpenFailed;

            devopen = true;
            return VipDeviceStatus.OpenSucceed;
        }

        public override VipDeviceStatus CheckOpen()
        {
            return OpenPort(Port);
        }

        public override VipDeviceStatus of_read(ref string as_data)
        {
            string ls_val;
            VipDeviceStatus li_rc;

            ls_val = String.Empty;
            li_rc = CheckOpen();
            if (li_rc != VipDeviceStatus.OpenSucceed) return li_rc;

            // The text ends at the first zero byte, or covers all 256 bytes if there is none; for
            // example the bytes '6','2','1',0 give len 3 and the string "621".
            byte[] buff = new byte[256];
            int result = HCE300_Read(2, buff);
            if (result != 0) return VipDeviceStatus.ReadFailed;

            int len = 0;
            for (; len < buff.Length; len++)
                if (buff[len] == 0) break;

            // On .NET Framework Encoding.Default is the system ANSI code page, so non-ASCII bytes
            // decode according to the machine's settings.
            as_data = Encoding.Default.GetString(buff, 0, len);
            return VipDeviceStatus.OpenSucceed;
        }

        public override VipDeviceStatus of_write(string as_data)
        {
            VipDeviceStatus li_rc;
            li_rc = CheckOpen();
            if (li_rc != VipDeviceStatus.OpenSucceed) return li_rc;

            int ret = HCE300_Write(2, as_data);
            if (ret != 0)
            {
                // A failed write is reported as OpenFailed, not as a separate write status.
                return VipDeviceStatus.OpenFailed;
            }

            return VipDeviceStatus.OpenSucceed;
        }

        public override int Close()
        {
            int li_rc = 0;
            // Break's code is overwritten, so only HCE300_Close's code is returned; devopen is
            // cleared even when closing fails.
            li_rc = HCE300_Break();
            li_rc = HCE300_Close();
            devopen = false;
            return li_rc;
        }

        public override int Break()
        {
            return HCE300_Break();
        }

        public override int Reset()
        {
            return HCE300_Reset(0);
        }
    }
}
