// Base of the cloud receipt printers: printer serial, copies and service address; maxmis.ini [CloudPrinter] <class name> replaces the vendor address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using g;

namespace Jalmevik.Forest.Maxpos.DeviceInterface
{
    public abstract class n_device_printer
    {
        private string is_url = string.Empty;
        public string DevicePort = string.Empty;
        public int copies = 1;

        public n_device_printer()
        {
        }

        public n_device_printer(string sDeviceid)
        {
            DevicePort = sDeviceid;
        }

        public string url
        {
            get { return is_url; }
            set { is_url = Jalmevik.Forest.Tiger.Program.Options == null ? value : Jalmevik.Forest.Tiger.Program.Options.GetString("CloudPrinter", GetType().Name, value); }
        }

        public abstract xdic AddPrinter(List<xdic> list);

        public abstract void uf_print_text(string PrinterType, string PrinterName, string PrinterPort, object obj1, bool CutPaper = true);

        public virtual void uf_print_label(xdic cfg, string PrinterName, object obj1)
        {
            throw new NotSupportedException("该打印机不支持标签打印！");
        }

        /// <summary>
        /// A receipt's text from its template file: [name] or [name:format] (as_mark opens the field) takes the head's value;
        /// a line naming a column of the detail rows (not of the head) repeats for each of them, likewise for the payment rows.
        /// </summary>
        public static string uf_format_text(string as_file, xdic head, List<xdic> details, List<xdic> pays, string as_mark)
        {
            string ls_close = as_mark == "[" ? "]" : as_mark == "{" ? "}" : as_mark;
            Regex lr_field = new Regex(Regex.Escape(as_mark) + "([^:\\" + ls_close + "]+)(?::([^\\" + ls_close + "]+))?\\" + ls_close);
            StringBuilder ls_text = new StringBuilder();
            foreach (string ls_line in Jalmevik.base_function.ReadAllFormatText(as_file).Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
            {
                List<string> ls_names = lr_field.Matches(ls_line).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                List<xdic> lt_rows = new List<xdic> { head };
                foreach (List<xdic> lt_list in new[] { details, pays })
                    if (lt_rows[0] == head && lt_list != null && lt_list.Count > 0 && ls_names.Any(n => !head.ContainsKey(n) && lt_list[0].ContainsKey(n))) lt_rows = lt_list;
                foreach (xdic row in lt_rows)
                    ls_text.AppendLine(lr_field.Replace(ls_line, m =>
                    {
                        object lo_value = row.ContainsKey(m.Groups[1].Value) ? row[m.Groups[1].Value] : head.ContainsKey(m.Groups[1].Value) ? head[m.Groups[1].Value] : null;
                        string ls_format = m.Groups[2].Value != string.Empty ? m.Groups[2].Value : lo_value is decimal || lo_value is double ? "0.00" : lo_value is DateTime ? "yyyy-MM-dd HH:mm:ss" : string.Empty;
                        return ls_format == string.Empty ? Convert.ToString(lo_value) : string.Format("{0:" + ls_format + "}", lo_value);
                    }));
            }
            return ls_text.ToString();
        }
    }
}
