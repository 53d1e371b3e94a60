// The maker's client of the application server: every call is a JSON request over HTTP to ServerName:ServerPort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using g;
using Jalmevik.Forest;

namespace Jalmevik
{
    /// <summary>
    /// Talks to the application server through Request, which adds the session's Database and
    /// CorpID to every call and records the outcome in ErrorMessage, ex and IsCompleted instead of
    /// throwing. Connect fills CorpID, Database and DBMS from the server, so data calls assume a
    /// successful Connect or Open first.
    /// </summary>
    public class HttpConnection : ForestClient, IForestConnection
    {
        /// <summary>
        /// Static, so one key goes in the ApplicationKey header of every later Call of every
        /// instance in the process.
        /// </summary>
        public static string ApplicationKey = string.Empty;

        // One request; returns its data or throws. SQLDbConnection answers it itself.
        protected virtual object Call(string as_action, xdic ax_args)
        {
            // A new WebClient per call, disposed when the using block ends; the body is the
            // argument dictionary as JSON text, posted to the action's path.
            using (WebClient lwc_client = new WebClient { Encoding = Encoding.UTF8 })
            {
                lwc_client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                lwc_client.Headers["ApplicationKey"] = ApplicationKey;
                string ls_port = ServerPort == string.Empty ? "7295" : ServerPort;
                xdic lx_reply = FromJson(lwc_client.UploadString("http://" + Host + ":" + ls_port + "/forest/" + as_action, xjson.to_string(ax_args))) as xdic;
                // Anything FromJson does not hand back as an xdic, such as an array or a plain
                // value, is rejected with an exception.
                if (lx_reply == null)
                    throw new Exception("应用服务器应答无效");
                // An error key wins even when data is also present; its text becomes the exception
                // message and, through Request, the ErrorMessage.
                if (lx_reply.ContainsKey("error"))
                    throw new Exception(Convert.ToString(lx_reply["error"]));
                return lx_reply["data"];
            }
        }
        /// <summary>
        /// pairs alternate name and value, as in Request("text", "sql", as_sql), and database and
        /// corpid are added to every request. Success clears ErrorMessage and ex and sets
        /// IsCompleted to 1; any exception from Call is stored, IsCompleted becomes -1 and null is
        /// returned. A null result can mean failure or an empty answer, which is why the exec-style
        /// methods test IsCompleted instead.
        /// </summary>
        protected object Request(string as_action, params object[] pairs)
        {
            xdic lx_args = new xdic(pairs);
            lx_args["database"] = Database;
            lx_args["corpid"] = CorpID;
            try
            {
                object lo_data = Call(as_action, lx_args);
                ErrorMessage = string.Empty;
                ex = null;
                IsCompleted = 1;
                return lo_data;
            }
            catch (Exception e)
            {
                ex = e;
                ErrorMessage = e.Message;
                IsCompleted = -1;
                return null;
            }
        }

        /// <summary>
        /// The connect action must return an object; its corpid, database and dbms then replace
        /// what the caller set. On failure those fields keep their earlier values.
        /// </summary>
        public bool Connect()
        {
            xdic lx_reply = Request("connect") as xdic;
            IsConnected = lx_reply != null;
            if (!IsConnected)
                return false;
            CorpID = Convert.ToString(lx_reply["corpid"]);
            Database = Convert.ToString(lx_reply["database"]);
            DBMS = Convert.ToString(lx_reply["dbms"]);
            return true;
        }
        // as_server is host or host:port; ai_port is the port of a host that names none.
        public bool Connect(string as_server, int ai_port = 0)
        {
            // "server:8080" gives ServerName "server" and ServerPort "8080", and ai_port is
            // ignored; a bare "server" takes ai_port when positive, otherwise ServerPort keeps its
            // earlier value, which Call treats as 7295 when empty.
            string[] ls_parts = as_server.Split(':');
            ServerName = ls_parts[0];
            if (ls_parts.Length > 1)
                ServerPort = ls_parts[1];
            else if (ai_port > 0)
                ServerPort = ai_port.ToString();
            return Connect();
        }
        public void Open()
        {
            // Rethrows the exception Request stored during the failed connect.
            if (!Connect())
                throw ex;
        }
        // Takes Server/Port of the ini section when it names one; an empty database is the company's db<corpid>.
        public void Open(string as_inifile, string as_section, string as_database)
        {
            iniFile = as_inifile;
            string ls_server = IniValue(as_inifile, as_section, "Server");
            if (ls_server != string.Empty)
            {
                // A Server entry "host:9000" supplies both parts and the Port key is not read;
                // "host" alone takes the Port key; with no Server entry ServerName and ServerPort
                // stay as they were.
                ServerName = ls_server.Split(':')[0];
                string ls_port = ls_server.Contains(":") ? ls_server.Split(':')[1] : IniValue(as_inifile, as_section, "Port");
                if (ls_port != string.Empty)
                    ServerPort = ls_port;
            }
            // Set before Open so the connect request carries the caller's choice; Connect then
            // overwrites Database with the server's value, so the db<corpid> default can only be
            // applied after Open, e.g. corpid 12 gives db12.
            Database = as_database;
            Open();
            if (as_database == string.Empty)
                Database = "db" + CorpID;
        }
        /// <summary>
        /// Trims every line; a line starting with [ opens a section, and the first key=value line
        /// in the wanted section whose key matches (both compared ignoring case) returns its
        /// trimmed value. Lines before any header belong to the section named by the empty string;
        /// a line whose = is at position 0 is ignored; a missing file or key gives the empty
        /// string.
        /// </summary>
        protected static string IniValue(string as_file, string as_section, string as_key)
        {
            string ls_section = string.Empty;
            if (!File.Exists(as_file))
                return string.Empty;
            foreach (string ls_line in File.ReadAllLines(as_file).Select(l => l.Trim()))
            {
                int li_pos = ls_line.IndexOf('=');
                if (ls_line.StartsWith("["))
                    ls_section = ls_line.Trim('[', ']');
                else if (li_pos > 0 && string.Equals(ls_section, as_section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(ls_line.Substring(0, li_pos).Trim(), as_key, StringComparison.OrdinalIgnoreCase))
                    return ls_line.Substring(li_pos + 1).Trim();
            }
            return string.Empty;
        }
        public void Close()
        {
            // Only clears the flag; nothing is sent, and a later data call still reaches the
            // server because Request does not test IsConnected.
            IsConnected = false;
        }
        public void Dispose()
        {
            Close();
        }
        public object Clone()
        {
            // Fields are copied one by one, so changing ServerName or Database on the copy leaves
            // the original alone, while objects they refer to are shared.
            return MemberwiseClone();
        }

        // Rows as List<xdic>.
        public object GetSQLJSon(string as_sql, string as_format = "JSon")
        {
            // Whatever the server sends as data is returned; a failed request gives null.
            return Request("json", "sql", as_sql);
        }
        // Rows as text: columns separated by tabs, each row ended by \r\n (the form ImportString takes).
        public string GetSQLResult(string as_sql)
        {
            // A failed request and a non-string answer both give the empty string; IsCompleted
            // tells them apart.
            return Request("text", "sql", as_sql) as string ?? string.Empty;
        }
        public string GetSQLString(string as_sql)
        {
            // Convert.ToString turns a null result, from failure or an empty answer, into the
            // empty string.
            return Convert.ToString(Request("string", "sql", as_sql));
        }
        public string GetString(string as_sql)
        {
            return GetSQLString(as_sql);
        }
        public bool ExecuteSQL(string as_sql)
        {
            // Goes through the same exec action, so a single statement also runs as a transaction.
            return ExecuteSQLTransaction(as_sql);
        }
        // Statements separated by ';', all or nothing.
        public bool ExecuteSQLTransaction(string as_sql)
        {
            // The exec answer carries nothing to return; success is read from IsCompleted, which
            // Request sets to 1 only when Call did not throw.
            Request("exec", "sql", as_sql);
            return IsCompleted == 1;
        }
        public List<xdic> GetProcJson(string as_proc, object ao_args = null)
        {
            // A failure or any answer that is not a List<xdic> gives null.
            return Request("proc", "proc", as_proc, "args", ao_args, "form", "json") as List<xdic>;
        }
        public string GetProcResult(string as_proc, object ao_args = null)
        {
            return Request("proc", "proc", as_proc, "args", ao_args, "form", "text") as string ?? string.Empty;
        }
        public bool ExecuteProc(string as_sql)
        {
            // Unlike the other procedure calls, no args are sent; the text goes as proc with form
            // exec.
            Request("proc", "proc", as_sql, "form", "exec");
            return IsCompleted == 1;
        }
        public string GetServerBillid(string as_corpid, string as_billcode, string as_title = "", int ai_length = 0, string as_database = "")
        {
            return Request("billid", "corp", as_corpid, "code", as_billcode, "title", as_title, "length", ai_length) as string ?? string.Empty;
        }
        public string DbDateAddString(string as_dbms, string as_expr, string as_unit, int ai_num)
        {
            // Builds SQL text only, with no server call. SYC, MSS and ASA use the dateadd form:
            // ("MSS", "billdate", "day", -7) gives dateadd(day,-7,billdate). Any other dbms, an
            // empty one included, gives date_add(billdate,interval -7 day). Unit and expression
            // are inserted as given.
            switch (as_dbms)
            {
                case "SYC":
                case "MSS":
                case "ASA":
                    return "dateadd(" + as_unit + "," + ai_num + "," + as_expr + ")";
                default:
                    return "date_add(" + as_expr + ",interval " + ai_num + " " + as_unit + ")";
            }
        }

        // The system_config rows of the company, keyed by code.
        public object GetSystemProperty(string as_corpid, string as_name)
        {
            return Request("sysprop", "corp", as_corpid, "name", as_name);
        }
        public string GetServiceProperty(string as_name, string as_key)
        {
            return Convert.ToString(Request("service", "name", as_name, "prop", as_key));
        }
        public string SendHeartbeat(xdic beat)
        {
            return Convert.ToString(Request("heartbeat", "beat", beat));
        }
        public object GetAlertNum(string as_operator, object ao_args)
        {
            return Request("alertnum", "operator", as_operator, "args", ao_args);
        }
        public object ServiceInvoke(string as_method, object ao_args)
        {
            return Request("invoke", "method", as_method, "args", ao_args);
        }
        // The commodity's data as a JSON object.
        public string GetCommodityInfo(object ao_args)
        {
            return Convert.ToString(Request("commodity", "args", ao_args));
        }
        public bool PrintBill(string as_window, string as_table, string as_printid, string as_billid)
        {
            // Prints for the connection's own company.
            return PrintBill(as_window, as_table, as_printid, CorpID, as_billid);
        }
        public bool PrintBill(string as_window, string as_table, string as_printid, string as_corpid, string as_billid)
        {
            Request("printbill", "window", as_window, "table", as_table, "printid", as_printid, "corp", as_corpid, "billid", as_billid);
            return IsCompleted == 1;
        }
        public string GetRetrieveFile(string as_window, string as_printid, string as_dwname, string as_database, string as_query)
        {
            return Request("retrievefile", "window", as_window, "printid", as_printid, "dwname", as_dwname, "db", as_database, "query", as_query) as string ?? string.Empty;
        }
        public bool GetFile(string as_kind, string as_remote, string as_local)
        {
            string ls_content = Request("getfile", "kind", as_kind, "name", as_remote) as string;
            if (ls_content == null)
                return false;
            // Creates the target folder first so a new path works; the data must be Base64 text,
            // and the decoded bytes replace any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(as_local)));
            File.WriteAllBytes(as_local, Convert.FromBase64String(ls_content));
            return true;
        }
        public bool UploadFile(string as_local, string as_kind, object ao_meta)
        {
            // The whole file is read into memory and sent as Base64 with only its file name, not
            // its local folder.
            Request("upload", "kind", as_kind, "name", Path.GetFileName(as_local), "content", Convert.ToBase64String(File.ReadAllBytes(as_local)), "meta", ao_meta);
            return IsCompleted == 1;
        }
        // The rows as a DataSet-style XML file, one <as_root> element per row.
        public bool SQLToXmlFile(string as_sql, string as_root, string as_file)
        {
            List<xdic> ll_rows = GetSQLJSon(as_sql) as List<xdic>;
            if (ll_rows == null)
                return false;
            // Rows {code: A, qty: 2} with root item give
            // <NewDataSet><item><code>A</code><qty>2</qty></item></NewDataSet>. Column names must
            // be valid XML names or XElement throws; an existing file is overwritten.
            new XElement("NewDataSet", ll_rows.Select(row => new XElement(as_root, row.Select(kv => new XElement(kv.Key, kv.Value))))).Save(as_file);
            return true;
        }
        // Downloads the newest client package into update\<module>.zip; false when there is none.
        public bool GetUpdatePackage()
        {
            string ls_content = Request("updatepackage") as string;
            if (string.IsNullOrEmpty(ls_content))
                return false;
            // The name comes from the running executable, not from ModuleFileName; the folder is
            // created if needed and an earlier zip of the same name is overwritten.
            string ls_file = Path.Combine(ApplicationPath, "update", Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath) + ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(ls_file));
            File.WriteAllBytes(ls_file, Convert.FromBase64String(ls_content));
            return true;
        }
    }
}
