// Rows (xdic, lists, JSON text) read, copied, signed and turned into SQL statements (one per row) or import text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using g;

namespace Jalmevik.Forest
{
    public static class ForestJson
    {
        /// <summary>
        /// GetItem and GetItemString both read through Value and return xdic.ToText of whatever it
        /// finds.
        /// </summary>
        public static string GetItem(object row, string key)
        {
            return xdic.ToText(Value(row, key));
        }

        public static string GetItemString(object row, string key)
        {
            return xdic.ToText(Value(row, key));
        }

        public static double GetItemDouble(object row, string key)
        {
            return (double)xdic.ToDecimal(Value(row, key));
        }

        /// <summary>
        /// The decimal is cast to int, which truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
        /// Values outside the int range raise OverflowException.
        /// </summary>
        public static int GetItemInt32(object row, string key)
        {
            return (int)xdic.ToDecimal(Value(row, key));
        }

        /// <summary>
        /// Unlike the getters, this accepts only an IDictionary&lt;string, object&gt;; a JSON
        /// string or any other kind of row raises InvalidCastException.
        /// </summary>
        public static void SetItem(object row, string key, object value)
        {
            ((IDictionary<string, object>)row)[key] = value;
        }

        public static bool IsDateTime(xdic row, string key)
        {
            return row[key] is DateTime || base_function.IsDateTime(row.GetString(key));
        }

        /// <summary>
        /// Makes a deep copy: nested dictionaries become new xdic objects, and other collections
        /// (strings aside) become object[]. All other values are shared with the source.
        /// </summary>
        public static xdic Clone(xdic row)
        {
            return (xdic)Copy(row);
        }

        public static object Clone(object value)
        {
            return Copy(value);
        }

        /// <summary>
        /// A JSON object yields a one-row list, an array yields only its object elements, and
        /// anything else yields an empty list.
        /// </summary>
        public static List<xdic> to_xdiclist(string json)
        {
            return Rows(xjson.to_object(json));
        }

        public static void xjsonAdd(List<xdic> list, List<xdic> items)
        {
            if (items != null) list.AddRange(items);
        }

        /// <summary>
        /// Strips leading '?', splits on '&amp;' and cuts each pair at its first '=', URL-decoding
        /// both sides; a later duplicate key overwrites an earlier one. "?a=1&amp;b&amp;c=x%3Dy"
        /// sets a to 1, b to empty and c to x=y.
        /// </summary>
        public static void ImportQueryString(IDictionary<string, string> target, string query)
        {
            foreach (string ls_pair in (query ?? string.Empty).TrimStart('?').Split('&'))
            {
                if (ls_pair == string.Empty) continue;
                int li_eq = ls_pair.IndexOf('=');
                string ls_key = HttpUtility.UrlDecode(li_eq < 0 ? ls_pair : ls_pair.Substring(0, li_eq));
                target[ls_key] = li_eq < 0 ? string.Empty : HttpUtility.UrlDecode(ls_pair.Substring(li_eq + 1));
            }
        }

        public static void GenerateSign(xdic row, string secret)
        {
            // The old sign is removed first so that it never takes part in its own signature.
            row.Remove("sign");
            StringBuilder lsb_text = new StringBuilder();
            // Keys go in ordinal order and null values are skipped. Keys b and a with secret s
            // sign the text a=…&b=…&key=s, and the upper-cased xapi.md5 of that text is stored
            // under sign.
            foreach (string ls_key in row.Keys.OrderBy(k => k, StringComparer.Ordinal))
            {
                if (row[ls_key] == null) continue;
                lsb_text.Append(ls_key).Append('=').Append(xdic.ToText(row[ls_key])).Append('&');
            }
            lsb_text.Append("key=").Append(secret ?? string.Empty);
            row["sign"] = xapi.md5(lsb_text.ToString()).ToUpper();
        }

        public static string to_result(object rows, string columns, string separator = "\t")
        {
            StringBuilder lsb_text = new StringBuilder();
            foreach (xdic ld_row in Rows(rows))
            {
                // ALL, in any letter case, takes each row's own keys, so rows with different keys
                // give lines of different length; otherwise every row uses the named columns in
                // order.
                IEnumerable<string> ll_cols = string.Equals(columns, "ALL", StringComparison.OrdinalIgnoreCase) ? ld_row.Keys.ToList() : Columns(columns);
                if (lsb_text.Length > 0) lsb_text.Append("\r\n");
                // Tabs and line breaks inside values become spaces so that a value cannot split a
                // field or a line. Rows are joined with CRLF, and no line break follows the last
                // row.
                lsb_text.Append(string.Join(separator, ll_cols.Select(c => ld_row.GetString(c).Replace("\t", " ").Replace("\r", " ").Replace("\n", " "))));
            }
            return lsb_text.ToString();
        }

        /// <summary>
        /// Builds one insert or replace statement per row from that row's columns, each followed by
        /// the separator, the last included; rows with no columns left are skipped. A row {id,
        /// name} into table t gives insert into t(id,name) values(…,…);
        /// </summary>
        public static string to_sql(this object rows, string table, string options, string columns = "", string excludes = "", string separator = ";", int ai_flag = 0)
        {
            // Options are lower-cased and split on '&', and either replace or insertfs=replace
            // switches the verb to replace into.
            string ls_verb = Options(options).Contains("insertfs=replace") ? "replace into " : "insert into ";
            StringBuilder lsb_sql = new StringBuilder();
            foreach (xdic ld_row in Rows(rows))
            {
                List<string> ll_cols = RowColumns(ld_row, columns, excludes);
                if (ll_cols.Count == 0) continue;
                lsb_sql.Append(ls_verb).Append(table).Append('(').Append(string.Join(",", ll_cols)).Append(") values(")
                    .Append(string.Join(",", ll_cols.Select(c => base_function.AddToSQLString(ld_row[c])))).Append(')').Append(separator);
            }
            return lsb_sql.ToString();
        }

        public static string to_updatesql(object rows, string table, string keyColumns, string columns, string excludes = "", string separator = ";")
        {
            List<string> ll_keys = Columns(keyColumns);
            StringBuilder lsb_sql = new StringBuilder();
            foreach (xdic ld_row in Rows(rows))
            {
                // Key columns are removed from the set list (ignoring case) and used only in the
                // where clause, joined with and. A row with nothing left to set produces no
                // statement.
                List<string> ll_cols = RowColumns(ld_row, columns, excludes).Where(c => !ll_keys.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
                if (ll_cols.Count == 0) continue;
                lsb_sql.Append("update ").Append(table).Append(" set ")
                    .Append(string.Join(",", ll_cols.Select(c => c + "=" + base_function.AddToSQLString(ld_row[c]))))
                    .Append(" where ").Append(string.Join(" and ", ll_keys.Select(k => k + "=" + base_function.AddToSQLString(ld_row[k]))))
                    .Append(separator);
            }
            return lsb_sql.ToString();
        }

        static object Value(object row, string key)
        {
            if (row is string) row = xjson.to_object((string)row);
            xdic ld_row = row as xdic;
            if (ld_row != null) return ld_row[key];
            IDictionary<string, object> ld_dict = row as IDictionary<string, object>;
            object lo_value;
            // A plain dictionary without the key, or a row of any other type, gives null.
            return ld_dict != null && ld_dict.TryGetValue(key, out lo_value) ? lo_value : null;
        }

        static object Copy(object value)
        {
            IDictionary<string, object> ld_row = value as IDictionary<string, object>;
            if (ld_row != null)
            {
                xdic ld_copy = new xdic();
                foreach (KeyValuePair<string, object> kv in ld_row) ld_copy[kv.Key] = Copy(kv.Value);
                return ld_copy;
            }
            // Strings are IEnumerable too but are kept whole; a byte[] value, like any other
            // collection, comes back as object[].
            if (value is IEnumerable && !(value is string)) return ((IEnumerable)value).Cast<object>().Select(Copy).ToArray();
            return value;
        }

        static List<xdic> Rows(object rows)
        {
            if (rows is string) rows = xjson.to_object((string)rows);
            if (rows is xdic) return new List<xdic> { (xdic)rows };
            if (rows is IEnumerable) return ((IEnumerable)rows).OfType<xdic>().ToList();
            return new List<xdic>();
        }

        static List<string> Columns(string list)
        {
            // Null or blank input gives an empty list, and " a, ,b " gives a and b.
            return (list ?? string.Empty).Split(',').Select(c => c.Trim()).Where(c => c != string.Empty).ToList();
        }

        static List<string> RowColumns(xdic row, string columns, string excludes)
        {
            List<string> ll_skip = Columns(excludes);
            // A named column that the row lacks is left out. With no names given, all the row's
            // keys are used, and the excludes are then dropped ignoring case.
            IEnumerable<string> ll_cols = Columns(columns).Count > 0 ? Columns(columns).Where(row.ContainsKey) : row.Keys;
            return ll_cols.Where(c => !ll_skip.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        static List<string> Options(string options)
        {
            return (options ?? string.Empty).ToLower().Split('&').Select(o => o.Trim() == "replace" ? "insertfs=replace" : o.Trim()).ToList();
        }
    }
}
