/*
 * Drives an LK602 reader through lk60xWIN.dll. Each read and write call carries its own port
 * description, and no session is kept. OpenPort and CheckOpen always report success, so port
 * problems only appear as failed reads or writes. Data is framed as ";data?": of_write adds the
 * frame and of_read removes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Elvatix;

namespace Jalmevik.Forest
{
    public class n_device_make_lk602 : n_device_make_str
    {
        //泰斗短距-602的专用函数
        [DllImport("lk60xWIN.dll")]
        public extern static int Rcard(string Comp, StringBuilder Data);

        [DllImport("lk60xWIN.dll")]
        public extern static int Wcard(string Comp, string Data);

        public n_device_make_lk602()
        {
            Track2_InBPI = 0;
        }

        public override VipDeviceStatus OpenPort(int li_port)
        {
            return VipDeviceStatus.OpenSucceed;
        }

        public override VipDeviceStatus CheckOpen()
        {
            return VipDeviceStatus.OpenSucceed;
        }

        public override VipDeviceStatus of_read(ref string as_data)
        {
            string ls_ReadStr = string.Empty;
            string ls_Port = string.Empty;
            int li_test = 0;
            int li_pos = 0;

            StringBuilder sb = new StringBuilder(256);
            // Builds a string such as "COM3: baud=9600"; with the default fields it is "COM0:
            // baud=9600".
            ls_Port = "COM" + Port.ToString() + ": baud=" + baud.ToString();
            li_test = Rcard(ls_Port, sb);

            // Only a positive result counts as a read; zero or negative clears as_data and reports
            // ReadFailed.
            if (li_test > 0)
            {
                ls_ReadStr = sb.ToString();
                li_pos = ls_ReadStr.IndexOf(";");
                // Text up to and including the first ";" is dropped.
                if (li_pos >= 0)
                {
                    ls_ReadStr = ls_ReadStr.Substring(li_pos + 1);
                }

                // Because the test below is li_pos > 0, a "?" in the first position is not cut, so
                // a result of "?" stays "?".
                li_pos = ls_ReadStr.IndexOf("?");
                // Cuts at "?"; for "12345?" this leaves "12345".
                if (li_pos > 0)
                {
                    ls_ReadStr = ls_ReadStr.Substring(0, li_pos);
                }

                as_data = ls_ReadStr;
                return VipDeviceStatus.OpenSucceed;
            }
            else
            {
                as_data = String.Empty;
                return VipDeviceStatus.ReadFailed;
            }
        }

        public override VipDeviceStatus of_write(string as_data)
        {
            string ls_WriteStr = string.Empty;
            string ls_Port = string.Empty;
            int li_test = 0;

            ls_Port = "COM" + Port.ToString() + ": baud=" + baud.ToString();
            // For example "12345" is sent as ";12345?", the same frame that of_read strips.
            ls_WriteStr = ";" + as_data + "?";
            li_test = Wcard(ls_Port, ls_WriteStr);

            // Unlike reads, a zero result counts as success here, and a negative one is reported
            // as ReadFailed.
            if (li_test >= 0)
            {
                return VipDeviceStatus.OpenSucceed;
            }     
            else
            {
                return VipDeviceStatus.ReadFailed;
            }
        }

        /// <summary>
        /// Makes no library call; it only clears devopen.
        /// </summary>
        public override int Close()
        {
            int li_rc = 0;
            
            devopen = false;
            return li_rc;
        }
	}
}
