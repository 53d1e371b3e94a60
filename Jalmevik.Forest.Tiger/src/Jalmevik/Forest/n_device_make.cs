/*
 * Base class and factory for the card devices in this namespace. The static GetDevice overloads
 * pick a model name and a port, either from a section of an ini file or fixed for "BAR". They map
 * the name to a subclass, create it by reflection and open it through Init. Subclasses override
 * OpenPort, of_read, of_write, Close, Break and Reset, and the VipDevice overrides Read and Write
 * route through of_read and of_write. The virtual hooks here default to reporting success or 0,
 * and devopen is the flag that opening subclasses use to skip reopening.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Elvatix;

namespace Jalmevik.Forest
{
    public class n_device_make : VipDevice
    {
        #region 扩展声明

        /// <summary>
        /// Another name for the inherited DeviceType; setting either one changes what the other
        /// returns.
        /// </summary>
        public string DeviceName
        {
            get { return DeviceType; }
            set { DeviceType = value; }
        }

        /// <summary>
        /// Holds the type code passed to the constructor ("STR", "NFC", "BAR" or "IC"); it stays
        /// empty for any other code, including the "" that subclasses pass.
        /// </summary>
        public String DeviceAgent = string.Empty;//设备代理
        /// <summary>
        /// Raw port text read by Init(string, string), such as "COM3"; Port holds its parsed
        /// number.
        /// </summary>
        public string DevicePort = "USB";//名称
        /// <summary>
        /// Fallback settings file for Init(string, string) when the given path is empty or missing;
        /// being relative, it resolves against the process's current directory.
        /// </summary>
        public string IniFile = "make.ini";//配置文件
        /// <summary>
        /// Stays 0 unless Init parses or receives a port; CheckOpen implementations reopen on this
        /// value.
        /// </summary>
        public int Port = 0;
        /// <summary>
        /// Set true by a subclass once its port is open so OpenPort can return early; cleared by
        /// Close and the finalizer.
        /// </summary>
        public bool devopen = false;//是否打开端口
        public string Errmsg = string.Empty;
        /// <summary>
        /// Used by the LK602 class to build its port string.
        /// </summary>
        public int baud = 9600;//波特率
        /// <summary>
        /// Track 2 density passed to the HCE open sequence; subclass constructors set it to 0 or 1.
        /// </summary>
        public int Track2_InBPI = 0;

        #endregion 扩展声明

        /// <summary>
        /// Only the four listed codes load settings and open the port through the virtual
        /// Init(string, string) with the default file. Any other code, including "", leaves the
        /// object unopened, so GetDevice can call Init(int) later.
        /// </summary>
        public n_device_make(string as_type = "")
        {
            switch (as_type)
            {
                case "STR":
                case "NFC":
                case "BAR":
                case "IC":
                    DeviceAgent = as_type;
                    // The bool result is discarded, so a failed open still leaves a constructed
                    // object.
                    this.Init(as_type);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only clears the flag; no port is closed here, so callers need Close to release the
        /// device.
        /// </summary>
        ~n_device_make()
        {
            this.devopen = false;
        }

        /// <summary>
        /// Reads the as_type section of the settings file to choose the model and port; for example
        /// DeviceName=HCE302 and Port=COM3 lead to GetDevice("HCE302", 3). An empty or missing file
        /// path gives null, except for "BAR", which needs no file and resolves to the BAR class
        /// with port 0.
        /// </summary>
        public static Object GetDevice(string as_type,string as_inifile="make.ini")
        {
            string ls_devname = string.Empty;
            int li_port = 0;

            if (as_type == "BAR")
            {
                ls_devname = string.Empty;
            }
            else
            {
                //读取配置文件，如果不存在或不可用，则为空
                if (as_inifile == string.Empty) return null;
                if (!System.IO.File.Exists(as_inifile)) return null;

                OptionCarry optCarry = new OptionCarry(as_inifile);
                ls_devname = optCarry.GetString(as_type, "DeviceName");
                // Lowercasing first lets "COM3", "Com3" and "com3" all become "3"; text that is
                // still not numeric leaves li_port at 0.
                string ls_port = optCarry.GetString(as_type, "Port").ToLower().Replace("com", "");
                if (base_function.IsNumber(ls_port))
                {
                    li_port = Int32.Parse(ls_port);
                }
            }

            if (as_type == "BAR")
            {
                ls_devname = "BAR";
            }

            return GetDevice(ls_devname, li_port);
        }

        /// <summary>
        /// Compares the model name after ToUpper, maps it to a class name in this namespace,
        /// creates that class and opens it on ai_port. Unknown names return null before anything is
        /// created.
        /// </summary>
        public static Object GetDevice(string devname, int ai_port)
        {
            n_device_make device = null;
            string ls_typeName = string.Empty;

            switch (devname.ToUpper())
            {
                case "HCE300":
                case "HCE302":
                case "HCE302H":
                    ls_typeName = "n_device_make_hce";
                    break;

                case "XDL600":
                    ls_typeName = "n_device_make_xdl600";
                    break;

                case "LK602":
                    ls_typeName = "n_device_make_lk602";
                    break;

                case "HCE302H+":
                case "HCE302H高抗":
                    ls_typeName = "n_device_make_hce302h";
                    break;

                case "HCE312H":
                    ls_typeName = "n_device_make_hce312h";
                    break;

                case "RF-U010":
                case "U010":
                    ls_typeName = "n_device_make_mw";
                    break;

                case "RF-EYE-U010":
                case "明华澳汉RF-EYE-U010":
                    ls_typeName = "n_device_make_rf_eye_u010";
                    break;

                case "RF-EYE-U010-CY":
                case "明华澳汉RF-EYE-U010-CY":
                    ls_typeName = "n_device_make_rf_eye_u010_cy";
                    break;

                case "德卡科技D8":
                    ls_typeName = "n_device_make_dkkj_d8";
                    break;

                case "BAR":
                    ls_typeName = "n_device_make_bar";
                    break;

                default:
                    return null;
            }

            // device is always null here, and every matched case sets a non-empty name, so this
            // block runs for every recognised model.
            if (device == null && ls_typeName != string.Empty)
            {
                System.Runtime.Remoting.ObjectHandle oc = null;
                try
                {
                    // A null assembly name makes Activator search the currently executing
                    // assembly; the returned handle must be unwrapped to get the object.
                    oc = Activator.CreateInstance(null, "Jalmevik.Forest." + ls_typeName);
                    device = (n_device_make)oc.Unwrap();
                    // The bool from Init(int) is ignored, so a device whose port failed to open is
                    // still returned. Only an exception, such as a missing type, a failed cast or
                    // an unloadable native library, yields null.
                    device.Init(ai_port);
                }
                catch
                {
                    return null;
                }
            }

            return device;
        }

        /// <summary>
        /// Returns true only when OpenPort reports OpenSucceed after the settings are loaded.
        /// </summary>
        public virtual bool Init(string as_Type, string aIniFile = "")
        {
            //读取配置文件，如果不存在或不可用，则为默认
            if (aIniFile == string.Empty || !System.IO.File.Exists(aIniFile))
                aIniFile = this.IniFile;

            OptionCarry optCarry = new OptionCarry(aIniFile);
            // The key looked up is the current DeviceName value itself, so the name already set
            // selects which key of the as_Type section is read.
            this.DeviceName = optCarry.GetString(as_Type, this.DeviceName);
            this.DevicePort = optCarry.GetString(as_Type, "Port");
            string ls_port = this.DevicePort.ToLower().Replace("com", "");
            // A non-numeric value such as "USB" leaves Port at its previous value.
            if (base_function.IsNumber(ls_port))
            {
                this.Port = Int32.Parse(ls_port);
            }

            //打开端口
            if (this.OpenPort(this.Port) != VipDeviceStatus.OpenSucceed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the port before opening so that later CheckOpen calls, which reopen on Port, use
        /// the same number.
        /// </summary>
        public virtual bool Init(int ai_port=0)
        {
            this.Port = ai_port;

            //打开端口
            if (this.OpenPort(ai_port) != VipDeviceStatus.OpenSucceed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The default reports success without touching any hardware.
        /// </summary>
        public virtual VipDeviceStatus OpenPort(int li_port)
        {
            return VipDeviceStatus.OpenSucceed;
        }

        public virtual VipDeviceStatus of_write(string as_data)
        {
            return VipDeviceStatus.OpenSucceed;
        }

        /// <summary>
        /// The default leaves as_data unchanged, so Read yields an empty id with OpenSucceed.
        /// </summary>
        public virtual VipDeviceStatus of_read(ref string as_data)
        {
            return VipDeviceStatus.OpenSucceed;
        }

        public virtual VipDeviceStatus CheckOpen()
        {
            return VipDeviceStatus.OpenSucceed;
        }

        /// <summary>
        /// Close, Break and Reset default to 0 and perform no device action.
        /// </summary>
        public virtual int Close()
        {
            return 0;
        }

        public virtual int Break()
        {
            return 0;
        }

        public virtual int Reset()
        {
            return 0;
        }

        /// <summary>
        /// card_id is cleared before the ref call, so an override that returns without assigning it
        /// still hands back an empty string.
        /// </summary>
        public override VipDeviceStatus Read(out String card_id)
        {
            card_id = String.Empty;
            return of_read(ref card_id);
        }

        public override VipDeviceStatus Write(String card_id)
        {
            return of_write(card_id);
        }

        /// <summary>
        /// Returns null for every method name unless a subclass overrides it.
        /// </summary>
        public override Object Invoke(String method, params Object[] args)
        {
            return null;
        }

        public override void Beep(Boolean okay)
        {
        }
    }
}
