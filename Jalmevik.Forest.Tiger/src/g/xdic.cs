// The framework's row and parameter bag: case-insensitive keys, a missing key reads as null, typed getters give "", 0 or 1900-01-01.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace g
{
    /// <summary>
    /// The indexer hides the base one with new. Code that holds an xdic typed as
    /// Dictionary&lt;string, object&gt; gets the base indexer, which throws on a missing key.
    /// </summary>
    public class xdic : Dictionary<string, object>
    {
        static readonly DateTime DefaultDate = new DateTime(1900, 1, 1);

        public xdic() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
        /// <summary>
        /// Arguments are read as key, value pairs. An odd last element is dropped, so new xdic("a",
        /// 1, "b") holds only a. A repeated key keeps its last value.
        /// </summary>
        public xdic(params object[] pairs) : this()
        {
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                this[Convert.ToString(pairs[i])] = pairs[i + 1];
        }

        /// <summary>
        /// This holds the key half of a pair made through Add(object) while it waits for its value.
        /// </summary>
        object io_pending_key;

        /// <summary>
        /// Calls alternate key then value: Add("id") then Add(5) stores id = 5. A null key is not
        /// held, so the item after it becomes the key instead.
        /// </summary>
        public void Add(object item)
        {
            if (io_pending_key == null)
            {
                io_pending_key = item;
                return;
            }
            this[Convert.ToString(io_pending_key)] = item;
            io_pending_key = null;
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
        /// <summary>
        /// The integer getters cast the decimal, so fractions are cut toward zero: 2.9 gives 2 and
        /// -2.9 gives -2. A value outside the target range throws OverflowException.
        /// </summary>
        public int GetInt32(string key) { return (int)ToDecimal(this[key]); }
        public long GetLong(string key) { return (long)ToDecimal(this[key]); }
        public DateTime GetDateTime(string key) { return ToDateTime(this[key]); }

        /// <summary>
        /// This follows a dot-separated path through nested xdic values, so query("a.b") reads
        /// this["a"]["b"]. A step that is missing or not an xdic gives null. Arrays are not
        /// indexed.
        /// </summary>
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

        public static string ToText(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (value is string) return (string)value;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            // A string is also IEnumerable, but it is handled above, so only collections and
            // dictionaries become JSON text here.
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
                // Parsing uses the invariant culture and allows no thousands separator, so "1,5"
                // fails and gives 0, not 1.5.
                return decimal.TryParse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ld_value) ? ld_value : 0;
            }
            // Other types such as int and double go through Convert. Anything that cannot convert,
            // such as a Guid or a double beyond decimal's range, gives 0.
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        public static DateTime ToDateTime(object value)
        {
            if (value is DateTime) return (DateTime)value;
            DateTime ldt_value;
            string ls_value = ToText(value).Trim();
            // This accepts any text DateTime.TryParse reads under the invariant culture, including
            // the yyyy-MM-dd HH:mm:ss that ToText writes.
            if (ls_value != string.Empty && DateTime.TryParse(ls_value, CultureInfo.InvariantCulture, DateTimeStyles.None, out ldt_value)) return ldt_value;
            return DefaultDate;
        }
    }
}
