using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace g
{
    /// <summary>
    /// The framework's row and parameter bag: a string-keyed dictionary whose keys ignore case.
    /// A missing key reads as null; the typed getters give "", 0 or 1900-01-01 for a missing or null value.
    /// </summary>
    public class xdic : Dictionary<string, object>
    {
        public static readonly DateTime DefaultDate = new DateTime(1900, 1, 1);

        public xdic() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
        /// <summary>Built from key/value pairs: new xdic("code", "A", "title", "B").</summary>
        public xdic(params object[] pairs) : this()
        {
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                this[Convert.ToString(pairs[i])] = pairs[i + 1];
        }

        public new object this[string key]
        {
            get
            {
                object lo_value;
                return TryGetValue(key, out lo_value) ? lo_value : null;
            }
            set { base[key] = value; }
        }

        public string GetString(string key) { return ToText(this[key]); }
        public string str(string key) { return ToText(this[key]); }
        public string GetItem(string key) { return ToText(this[key]); }
        public string GetItemString(string key) { return ToText(this[key]); }
        public void SetItem(string key, object value) { this[key] = value; }
        public decimal GetDecimal(string key) { return ToDecimal(this[key]); }
        public double GetDouble(string key) { return (double)ToDecimal(this[key]); }
        public double GetItemDouble(string key) { return (double)ToDecimal(this[key]); }
        public int GetInt32(string key) { return (int)ToDecimal(this[key]); }
        public long GetLong(string key) { return (long)ToDecimal(this[key]); }
        public DateTime GetDateTime(string key) { return ToDateTime(this[key]); }

        /// <summary>Follows a dotted path through nested rows: query("data.list").</summary>
        public object query(string path)
        {
            object lo_value = this;
            foreach (string ls_key in path.Split('.'))
            {
                xdic ld_row = lo_value as xdic;
                if (ld_row == null) return null;
                lo_value = ld_row[ls_key];
            }
            return lo_value;
        }

        /// <summary>The text of a value: dates as yyyy-MM-dd HH:mm:ss, numbers invariant, rows and lists as JSON.</summary>
        public static string ToText(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (value is string) return (string)value;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            if (value is IDictionary || value is IEnumerable) return xjson.to_string(value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static decimal ToDecimal(object value)
        {
            if (value == null || value is DBNull) return 0;
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is string)
            {
                decimal ld_value;
                return decimal.TryParse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ld_value) ? ld_value : 0;
            }
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        public static DateTime ToDateTime(object value)
        {
            if (value is DateTime) return (DateTime)value;
            DateTime ldt_value;
            string ls_value = ToText(value).Trim();
            if (ls_value != string.Empty && DateTime.TryParse(ls_value, CultureInfo.InvariantCulture, DateTimeStyles.None, out ldt_value)) return ldt_value;
            return DefaultDate;
        }
    }
}
