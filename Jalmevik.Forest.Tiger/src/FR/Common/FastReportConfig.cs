// The maker's FastReport helper: one shared report, loaded from a .frx template, with its page parameters.
using System.Collections;
using System.IO;
using FastReport;

namespace FR.Common
{
    public static class FastReportConfig
    {
        public static Report report = new Report();

        /// <summary>Loads the template into a new report; false when the file is not there.</summary>
        public static bool LoadFastReportFile(string as_file, string as_password)
        {
            if (!File.Exists(as_file)) return false;
            report = new Report();
            report.Load(as_file);
            return true;
        }

        public static bool SetFastReportParamter(Hashtable para)
        {
            foreach (DictionaryEntry de in para)
            {
                report.SetParameterValue(de.Key.ToString(), de.Value);
            }
            return true;
        }

        /// <summary>The stand-in report shows no text of its own, so there is no language file to load.</summary>
        public static bool SetFastReportLanguage(string as_language, string as_path)
        {
            return true;
        }
    }
}
