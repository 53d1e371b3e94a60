// The maker's straight database connection: does over ODBC (driver MariaDB Unicode) what the application server does for HttpConnection.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using g;

namespace Jalmevik
{
    /// <summary>
    /// Call hands every protocol action to Serve, which opens a new ODBC connection for each
    /// request through OpenDb, runs the SQL and turns rows into xdic values or JSON text, so no
    /// connection or transaction outlives one request.
    /// </summary>
    public class SQLDbConnection : HttpConnection
    {
        // The service answers and the file folder of the application-server stand-in; empty in the client.
        public static xdic ServiceSettings = new xdic();
        /// <summary>
        /// getfile and upload both resolve files as FileRoot/kind/name, under a "files" folder in
        /// the application's base directory.
        /// </summary>
        public static string FileRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files");
        // No licence is held here: the expiry date is long past and a heartbeat is never OK.
        const string is_expired = "2000-01-01";
        /// <summary>
        /// The refusal reply is built once and returned both for the Heartbeat service and for the
        /// heartbeat action.
        /// </summary>
        static readonly string is_refused = xjson.to_string(new xdic("ReturnCode", "NOLICENCE", "errmsg", "应用服务器没有使用许可,不能登录!"));

        /// <summary>
        /// Built for the connection's current Database, with the same login and driver settings
        /// OpenDb uses.
        /// </summary>
        public string ConnectionString => DbConnectionString(Database);

        protected override object Call(string as_action, xdic ax_args)
        {
            return Serve(as_action, ax_args);
        }
        string DbConnectionString(string as_database)
        {
            // An empty Logid or LogPass falls back to the Main section of the ini file.
            string ls_logid = Logid != string.Empty ? Logid : IniValue(iniFile, "Main", "Logid");
            string ls_logpass = LogPass != string.Empty ? LogPass : IniValue(iniFile, "Main", "LogPass");
            // An empty ServerPort gives 3306; CHARSET=utf8mb4 is why Cell can decode text bytes as
            // UTF-8.
            return "Driver={" + OdbcDriver + "};Server=" + Host + ";Port=" + (ServerPort == string.Empty ? "3306" : ServerPort)
                + ";Database=" + as_database + ";User=" + ls_logid + ";Password=" + ls_logpass + ";CHARSET=utf8mb4;";
        }
        OdbcConnection OpenDb(string as_database)
        {
            // An empty database name opens "unpointx", which also holds the shared system_config
            // and sys_billid tables.
            OdbcConnection lcn_db = new OdbcConnection(DbConnectionString(as_database == string.Empty ? "unpointx" : as_database));
            lcn_db.Open();
            return lcn_db;
        }

        // Answers one request of the connection protocol (also for the application-server stand-in).
        public object Serve(string as_action, xdic a)
        {
            string ls_db = Str(a, "database");
            switch (as_action)
            {
                case "connect":
                    // The connection is opened and closed at once, only so a bad login or database
                    // throws before any answer is built.
                    using (OpenDb(ls_db)) { }
                    // A corpid passed in is echoed back; otherwise it is read from unpointx's
                    // system_config row with code CORPID.
                    return new xdic("corpid", Str(a, "corpid") != string.Empty ? Str(a, "corpid")
                            : Scalar("unpointx", "select message from system_config where corpid='SYSTEM' and code='CORPID'"),
                        "database", ls_db == string.Empty ? "unpointx" : ls_db, "dbms", "MariaDB");
                case "json":
                    // The SQL first goes through Call(string), so a script in the exec dialect
                    // runs as a MariaDB call.
                    return Rows(ls_db, Call(Str(a, "sql")));
                case "text":
                    return Text(ls_db, Call(Str(a, "sql")));
                case "string":
                    return Scalar(ls_db, Str(a, "sql"));
                case "exec":
                    return Exec(ls_db, Str(a, "sql"));
                case "proc":
                    return Proc(ls_db, a);
                case "billid":
                    return NextBillid(a);
                case "sysprop":
                    if (Str(a, "name") != "system_config")
                        throw new NotSupportedException("应用服务器不提供此属性:" + Str(a, "name"));
                    xdic lx_config = new xdic();
                    // With corp given, the company's own database "db"+corp is read instead of the
                    // requested one; for a code that occurs twice the first row read is kept.
                    foreach (xdic row in Rows(Str(a, "corp") != string.Empty ? "db" + Str(a, "corp") : ls_db, "select * from system_config"))
                        if (!lx_config.ContainsKey(Convert.ToString(row["code"])))
                            lx_config[Convert.ToString(row["code"])] = row;
                    return lx_config;
                case "service":
                    if (Str(a, "name") == "Heartbeat")
                        return is_refused;
                    if (Str(a, "prop") == "OutOfDate" || Str(a, "prop") == "ServiceDate")
                        return is_expired;
                    return Convert.ToString(ServiceSettings[Str(a, "prop")]);
                case "heartbeat":
                    return is_refused;
                case "alertnum":
                    return null;
                case "commodity": // its row with the current prices as the old prices of a price bill's line (price_old ...); an empty barcode names no goods
                    xdic lx_args = a["args"] as xdic;
                    // Both '?' markers are filled in order from code and barcode, and only the
                    // first matching row is returned.
                    List<xdic> ll_rows = Rows(ls_db, "select *,price as price_old,memprice as memp_old,costprice as cost_old from commodity where code=? or (main_barcode=? and main_barcode<>'')", Str(lx_args, "code"), Str(lx_args, "barcode"));
                    if (ll_rows.Count == 0)
                        throw new Exception("商品不存在:" + Str(lx_args, "code"));
                    return xjson.to_string(ll_rows[0]);
                case "getfile":
                    // Backslashes become '/' before Path.GetFileName, so only the last part of the
                    // name is used: "a\b\c.png" reads FileRoot/kind/c.png.
                    return Convert.ToBase64String(File.ReadAllBytes(Path.Combine(FileRoot, Str(a, "kind"), Path.GetFileName(Str(a, "name").Replace('\\', '/')))));
                case "upload":
                    string ls_path = Str(a.ContainsKey("meta") ? a["meta"] as xdic : null, "path");
                    // meta.path, when present and not empty, names the file under the kind folder;
                    // otherwise name does; its folder is created before writing.
                    string ls_file = Path.Combine(FileRoot, Str(a, "kind"), ls_path != string.Empty ? ls_path : Str(a, "name"));
                    Directory.CreateDirectory(Path.GetDirectoryName(ls_file));
                    File.WriteAllBytes(ls_file, Convert.FromBase64String(Str(a, "content")));
                    return true;
                case "updatepackage":
                    return string.Empty;
                case "invoke": // the material library (GetCommodityChi): the parts of each asked barcode, as goods of the asking company
                    if (Str(a, "method") != "GetCommodityChi")
                        throw new NotSupportedException("应用服务器不提供此服务:" + Str(a, "method"));
                    List<xdic> ll_parts = new List<xdic>();
                    // Args that are not a List<xdic> count as no asks and give "[]"; each ask is
                    // read in its own company's database "db"+corpid, with its mcode returned as
                    // given.
                    foreach (xdic lx_ask in a["args"] as List<xdic> ?? new List<xdic>())
                        ll_parts.AddRange(Rows("db" + Str(lx_ask, "corpid"), "select ? as mcode,commodity.code as ccode,m.amount from unpointx.commodity_material m join commodity on commodity.main_barcode=m.cbarcode where m.mbarcode=?", Str(lx_ask, "mcode"), Str(lx_ask, "mbarcode")));
                    return xjson.to_string(ll_parts);
                default:
                    throw new NotSupportedException("应用服务器不提供此服务:" + as_action);
            }
        }
        static string Str(xdic a, string as_key)
        {
            // A null xdic or a missing key both give "", so callers test for emptiness instead of
            // null.
            return a != null && a.ContainsKey(as_key) ? Convert.ToString(a[as_key]) : string.Empty;
        }

        // Runs every statement of the script on one connection (the values go to the first) and hands on the last one's reader.
        T Query<T>(string as_db, string as_sql, Func<OdbcDataReader, T> read, params object[] values)
        {
            using (OdbcConnection lcn_db = OpenDb(as_db))
            {
                List<string> ll_statements = Statements(as_sql);
                for (int i = 0; i < ll_statements.Count; i++)
                    using (OdbcCommand lcmd = new OdbcCommand(ll_statements[i], lcn_db))
                    {
                        // Parameters are positional '?' markers filled in the order of values,
                        // with null sent as DBNull; later statements get none.
                        foreach (object lo_value in i == 0 ? values : new object[0])
                            lcmd.Parameters.AddWithValue("?", lo_value ?? DBNull.Value);
                        if (i < ll_statements.Count - 1)
                        {
                            lcmd.ExecuteNonQuery();
                            continue;
                        }
                        using (OdbcDataReader lrd = lcmd.ExecuteReader())
                            return read(lrd);
                    }
                // A script with no statements left after splitting hands read a null reader, which
                // is why the readers in Rows, Text and Scalar test rd != null.
                return read(null);
            }
        }
        static object Cell(OdbcDataReader rd, int i)
        {
            // Text is read as the connection's UTF-8 bytes: Mono's wide-character read cuts some strings short.
            if (rd.GetFieldType(i) == typeof(string))
            {
                MemoryStream lms_text = new MemoryStream();
                byte[] lb_buf = new byte[4096];
                long ll_read;
                try
                {
                    // Each call reads at offset lms_text.Length, carrying on where the last chunk
                    // ended; a short chunk ends the loop, so a value of 5000 bytes comes in one
                    // 4096-byte and one 904-byte read.
                    while ((ll_read = rd.GetBytes(i, lms_text.Length, lb_buf, 0, lb_buf.Length)) > 0)
                    {
                        lms_text.Write(lb_buf, 0, (int)ll_read);
                        if (ll_read < lb_buf.Length) break;
                    }
                }
                catch (InvalidCastException)
                {
                    return null; // a NULL, which the binary read does not take
                }
                return Encoding.UTF8.GetString(lms_text.ToArray());
            }
            object lo_value = rd.GetValue(i);
            if (lo_value is DBNull)
                return null;
            if (lo_value is DateTime ldt_value)
                return ldt_value.ToString(rd.GetDataTypeName(i).ToLower() == "date" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss");
            if (lo_value is byte[] lb_value)
                return Encoding.UTF8.GetString(lb_value);
            if (lo_value is TimeSpan)
                return lo_value.ToString();
            // A decimal without places (MariaDB's sum or count of integers) is an integer, as the server gives it; the JSON reply would make it 4.0.
            if (lo_value is decimal ld_value && (decimal.GetBits(ld_value)[3] & 0xFF0000) == 0 && ld_value >= long.MinValue && ld_value <= long.MaxValue)
                return (long)ld_value;
            return lo_value;
        }
        List<xdic> Rows(string as_db, string as_sql, params object[] values)
        {
            return Query(as_db, as_sql, rd =>
            {
                List<xdic> ll_rows = new List<xdic>();
                while (rd != null && rd.Read())
                {
                    xdic lx_row = new xdic();
                    for (int i = 0; i < rd.FieldCount; i++)
                        lx_row[rd.GetName(i)] = Cell(rd, i);
                    ll_rows.Add(lx_row);
                }
                return ll_rows;
            }, values);
        }
        string Text(string as_db, string as_sql, params object[] values)
        {
            return Query(as_db, as_sql, rd =>
            {
                StringBuilder lsb_text = new StringBuilder();
                while (rd != null && rd.Read())
                {
                    for (int i = 0; i < rd.FieldCount; i++)
                        lsb_text.Append(i > 0 ? "\t" : string.Empty).Append(Convert.ToString(Cell(rd, i), CultureInfo.InvariantCulture));
                    lsb_text.Append("\r\n");
                }
                return lsb_text.ToString();
            }, values);
        }
        string Scalar(string as_db, string as_sql)
        {
            // Only the first column of the first row of the last statement is read; no rows gives
            // "".
            return Query(as_db, as_sql, rd => rd != null && rd.Read() ? Convert.ToString(Cell(rd, 0), CultureInfo.InvariantCulture) : string.Empty);
        }
        int Exec(string as_db, string as_sql)
        {
            int li_rows = 0;
            using (OdbcConnection lcn_db = OpenDb(as_db))
            using (OdbcTransaction ltr = lcn_db.BeginTransaction())
            {
                foreach (string ls_statement in Statements(as_sql))
                    using (OdbcCommand lcmd = new OdbcCommand(ls_statement, lcn_db, ltr))
                        li_rows += Math.Max(0, lcmd.ExecuteNonQuery());
                ltr.Commit();
            }
            return li_rows;
        }
        // Splits a script at the ';' outside quotes; blank statements are dropped.
        static List<string> Statements(string as_sql)
        {
            List<string> ll_list = new List<string>();
            StringBuilder lsb = new StringBuilder();
            char lc_quote = '\0';
            for (int i = 0; i < as_sql.Length; i++)
            {
                char c = as_sql[i];
                if (lc_quote != '\0')
                {
                    // Inside quotes a backslash takes the next character with it, so \' does not
                    // end the quoted text.
                    if (c == '\\' && i + 1 < as_sql.Length)
                    {
                        lsb.Append(c).Append(as_sql[++i]);
                        continue;
                    }
                    if (c == lc_quote)
                        lc_quote = '\0';
                }
                else if (c == '\'' || c == '"' || c == '`')
                    lc_quote = c;
                else if (c == ';')
                {
                    // Example: "a='x;y';b" splits into "a='x;y'" and "b", because the ';' inside
                    // quotes is kept as text.
                    ll_list.Add(lsb.ToString());
                    lsb.Clear();
                    continue;
                }
                lsb.Append(c);
            }
            ll_list.Add(lsb.ToString());
            return ll_list.Where(s => s.Trim() != string.Empty).ToList();
        }
        // A procedure name with its arguments (an xdic's values in order, or one value), or a whole statement.
        object Proc(string as_db, xdic a)
        {
            string ls_sql = Str(a, "proc");
            List<object> ll_values = new List<object>();
            // A proc text with no space or '(' is taken as a bare procedure name and built into a
            // call; anything else runs as written.
            if (ls_sql.IndexOfAny(new[] { ' ', '(' }) < 0)
            {
                object lo_args = a.ContainsKey("args") ? a["args"] : null;
                // Conditions whose every key names a parameter (as_ left off) go by name, the others unnamed null; else in order.
                List<string> ll_names = lo_args is xdic ? Rows(as_db, "select parameter_name as n from information_schema.parameters where specific_schema=database() and specific_name=? order by ordinal_position", ls_sql).Select(r => r.GetString("n")).ToList() : null;
                // The as_ prefix is dropped from a parameter name unless args uses the full name
                // itself.
                Func<string, string> lf_key = n => n.StartsWith("as_") && !((xdic)lo_args).ContainsKey(n) ? n.Substring(3) : n;
                if (lo_args is xdic lx_named && ll_names.Count > 0 && lx_named.Keys.All(k => ll_names.Any(n => lf_key(n) == k)))
                    ll_values.AddRange(ll_names.Select(n => lx_named.ContainsKey(lf_key(n)) ? lx_named[lf_key(n)] : null).Select(v => v is System.Collections.ICollection ? xjson.to_string(v) : v));
                else if (lo_args is xdic lx_args)
                    ll_values.AddRange(lx_args.Values.Select(v => v is System.Collections.ICollection ? xjson.to_string(v) : v));
                else if (lo_args != null)
                    ll_values.Add(lo_args is System.Collections.ICollection ? xjson.to_string(lo_args) : lo_args);
                // One '?' per value, so a procedure with three arguments becomes "call
                // name(?,?,?)".
                ls_sql = "call " + ls_sql + "(" + string.Join(",", ll_values.Select(v => "?")) + ")";
            }
            ls_sql = Call(ls_sql);
            // form "json" returns rows, "text" tab-separated text, and any other form the
            // affected-row count from Exec.
            switch (Str(a, "form"))
            {
                case "json":
                    return Rows(as_db, ls_sql, ll_values.ToArray());
                case "text":
                    return Text(as_db, ls_sql, ll_values.ToArray());
                default:
                    return Exec(as_db, ls_sql);
            }
        }
        // The server's own dialect: execute name 'a','b' is call name('a','b'); a parameter the client left as @as_x=:x (no condition given) is null.
        static string Call(string as_sql)
        {
            System.Text.RegularExpressions.Match lm_exec = System.Text.RegularExpressions.Regex.Match(as_sql, @"^\s*exec(ute)?\s+(\w+)\s*(.*?)\s*;?\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            // Example: "exec p_x 'a', @as_y=:y" becomes "call p_x('a', null)": the placeholder
            // turns into "null," and the trailing comma is trimmed; any text not starting with
            // exec or execute is returned unchanged.
            return lm_exec.Success ? "call " + lm_exec.Groups[2].Value + "(" + System.Text.RegularExpressions.Regex.Replace(lm_exec.Groups[3].Value, @"@\w+\s*=\s*:\w+", "null,").TrimEnd(',') + ")" : as_sql;
        }
        // The next number of a bill's prefix from the counter table unpointx.sys_billid (one count per company and prefix, whichever bill code asks): title + yymmdd + 4 digits, or title + digits to the length asked.
        string NextBillid(xdic a)
        {
            string ls_title = Str(a, "title");
            int li_length = Convert.ToInt32(a["length"]);
            // A positive length makes the title alone the prefix; otherwise the day's yyMMdd is
            // added to it.
            string ls_prefix = li_length > 0 ? ls_title : ls_title + DateTime.Today.ToString("yyMMdd");
            // The insert starts a counter at 1 and a duplicate key adds one; last_insert_id(expr)
            // stores the new number for this connection, and the select on the same Query
            // connection reads it back.
            string ls_num = Query("unpointx", @"insert into sys_billid(corpid,bill_code,prefix,num) values(?,?,?,last_insert_id(1))
                on duplicate key update num=last_insert_id(num+1);select last_insert_id()",
                rd => { rd.Read(); return Convert.ToString(rd.GetValue(0)); }, Str(a, "corp"), Str(a, "code"), ls_prefix);
            // Example: title "PO", length 10, counter 7 gives "PO00000007", padded to 10-2=8
            // digits; PadLeft never cuts, so a counter with more digits makes the bill number
            // longer.
            return ls_prefix + ls_num.PadLeft(li_length > 0 ? Math.Max(1, li_length - ls_title.Length) : 4, '0');
        }
    }
}
