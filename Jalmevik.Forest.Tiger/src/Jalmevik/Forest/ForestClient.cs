// The maker's connection base: the connection settings, the error state of the last call and the JSON form of the replies.
using System;
using System.Collections.Generic;
using System.Linq;
using g;

namespace Jalmevik.Forest
{
    /// <summary>
    /// Holds the connection settings and the outcome of the last call. ErrorMessage, ex,
    /// IsConnected and IsCompleted have protected setters, so only this class and its subclasses
    /// change them.
    /// </summary>
    public class ForestClient
    {
        public string ConnectionType { get; set; } = "HTTP";
        public string DBMS { get; set; } = "MariaDB";
        public string Driver { get; set; } = string.Empty;
        public string OdbcDriver { get; set; } = "MariaDB Unicode";
        public string OleDBDriver { get; set; } = string.Empty;
        public string ServerName { get; set; } = string.Empty;
        public string ServerIP { get; set; } = string.Empty;
        public string ServerPort { get; set; } = string.Empty;
        public string Logid { get; set; } = string.Empty;
        public string LogPass { get; set; } = string.Empty;
        public string Database { get; set; } = string.Empty;
        public string CorpID { get; set; } = string.Empty;
        public string iniFile { get; set; } = string.Empty;
        public string Tips { get; set; } = string.Empty;
        /// <summary>
        /// The program's base directory without a trailing slash; for example, C:\App\ becomes
        /// C:\App.
        /// </summary>
        public string ApplicationPath => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        public string ErrorMessage { get; protected set; } = string.Empty;
        public Exception ex { get; protected set; }
        public bool DbRequired { get; set; }
        public bool IsBackground { get; set; }
        public bool IsShowAlert { get; set; }
        public bool IsConnected { get; protected set; }
        public int IsCompleted { get; protected set; }

        /// <summary>
        /// ServerName is used when it is set; ServerIP is used only when ServerName is empty.
        /// </summary>
        protected string Host => ServerName != string.Empty ? ServerName : ServerIP;

        // Like xjson.to_object, but arrays of objects come back as List<xdic> and other arrays as List<object>.
        public static object FromJson(string as_json)
        {
            return Plain(xjson.to_object(as_json));
        }
        /// <summary>
        /// Walks the parsed value depth first. Object members are replaced in place, and an
        /// object[] becomes List&lt;xdic&gt; when every element is an object, or List&lt;object&gt;
        /// otherwise. All other values come back unchanged.
        /// </summary>
        static object Plain(object ao_value)
        {
            if (ao_value is xdic lx_obj)
            {
                // The keys are copied to a list first so that the loop does not enumerate the
                // dictionary it is writing into.
                foreach (string ls_key in lx_obj.Keys.ToList())
                    lx_obj[ls_key] = Plain(lx_obj[ls_key]);
                return lx_obj;
            }
            if (ao_value is object[] la_items)
            {
                List<object> ll_items = la_items.Select(Plain).ToList();
                // All is true for an empty array, so [] comes back as an empty List<xdic>.
                if (ll_items.All(o => o is xdic))
                    return ll_items.Cast<xdic>().ToList();
                return ll_items;
            }
            return ao_value;
        }
    }
}
