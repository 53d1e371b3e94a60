// Framework switches from the appSettings of the exe's .config file.
using System;
using System.Configuration;

namespace g
{
    public class xcfg
    {
        public static readonly xcfg Default = new xcfg();

        /// <summary>
        /// A missing key gives defaultValue. Any text bool.TryParse accepts counts as that value.
        /// Any other text is true only when it is exactly "1", so "yes" and "0" both read as false.
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue)
        {
            string ls_value = ConfigurationManager.AppSettings[key];
            bool lb_value;
            if (ls_value == null) return defaultValue;
            if (bool.TryParse(ls_value.Trim(), out lb_value)) return lb_value;
            return ls_value.Trim() == "1";
        }
    }
}
