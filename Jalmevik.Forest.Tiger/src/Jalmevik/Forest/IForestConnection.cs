// The maker's database connection contract: HttpConnection (to the application server) and SQLDbConnection (straight to the database).
using System;
using System.Collections.Generic;
using g;

namespace Jalmevik.Forest
{
    /// <summary>
    /// Every setting and status property here has a match of the same name in ForestClient,
    /// including the four get-only ones, so a subclass of ForestClient that takes this interface
    /// already has them. Because it extends IDisposable, a connection can sit in a using block.
    /// </summary>
    public interface IForestConnection : IDisposable
    {
        string ConnectionType { get; set; }
        string DBMS { get; set; }
        string Driver { get; set; }
        string OdbcDriver { get; set; }
        string OleDBDriver { get; set; }
        string ServerName { get; set; }
        string ServerIP { get; set; }
        string ServerPort { get; set; }
        string Logid { get; set; }
        string LogPass { get; set; }
        string Database { get; set; }
        string CorpID { get; set; }
        string iniFile { get; set; }
        string ApplicationPath { get; }
        string Tips { get; set; }
        string ErrorMessage { get; }
        bool DbRequired { get; set; }
        bool IsBackground { get; set; }
        bool IsShowAlert { get; set; }
        bool IsConnected { get; }
        int IsCompleted { get; }

        /// <summary>
        /// Connect takes either no arguments or a server and a port, whose default value is 0, and
        /// each form reports its outcome as a bool.
        /// </summary>
        bool Connect();
        bool Connect(string as_server, int ai_port = 0);
        /// <summary>
        /// Open returns nothing; it takes either no arguments or an ini file, a section and a
        /// database name.
        /// </summary>
        void Open();
        void Open(string as_inifile, string as_section, string as_database);
        void Close();
        /// <summary>
        /// Clone returns object, so callers cast the copy back to the type they need.
        /// </summary>
        object Clone();

        /// <summary>
        /// as_format defaults to "JSon" and the result is typed object. Among the query calls, only
        /// GetProcJson returns rows as List&lt;xdic&gt;, and procedure arguments default to null.
        /// </summary>
        object GetSQLJSon(string as_sql, string as_format = "JSon");
        string GetSQLResult(string as_sql);
        string GetSQLString(string as_sql);
        string GetString(string as_sql);
        bool ExecuteSQL(string as_sql);
        bool ExecuteSQLTransaction(string as_sql);
        List<xdic> GetProcJson(string as_proc, object ao_args = null);
        string GetProcResult(string as_proc, object ao_args = null);
        bool ExecuteProc(string as_sql);
        /// <summary>
        /// as_title, as_database and ai_length are optional, defaulting to empty, empty and 0.
        /// </summary>
        string GetServerBillid(string as_corpid, string as_billcode, string as_title = "", int ai_length = 0, string as_database = "");
        string DbDateAddString(string as_dbms, string as_expr, string as_unit, int ai_num);

        object GetSystemProperty(string as_corpid, string as_name);
        string GetServiceProperty(string as_name, string as_key);
        string SendHeartbeat(xdic beat);
        object GetAlertNum(string as_operator, object ao_args);
        object ServiceInvoke(string as_method, object ao_args);
        string GetCommodityInfo(object ao_args);
        /// <summary>
        /// The two PrintBill overloads differ only by an as_corpid argument placed before
        /// as_billid.
        /// </summary>
        bool PrintBill(string as_window, string as_table, string as_printid, string as_billid);
        bool PrintBill(string as_window, string as_table, string as_printid, string as_corpid, string as_billid);
        string GetRetrieveFile(string as_window, string as_printid, string as_dwname, string as_database, string as_query);
        bool GetFile(string as_kind, string as_remote, string as_local);
        bool UploadFile(string as_local, string as_kind, object ao_meta);
        bool SQLToXmlFile(string as_sql, string as_root, string as_file);
    }
}
