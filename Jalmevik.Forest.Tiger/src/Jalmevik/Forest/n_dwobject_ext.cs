/*
 * Fills a DataWindow object from SQL. It takes the object's stored SQL and narrows or replaces it,
 * runs it on the connection, and imports the XML result with redraw off. It always returns 1.
 */
using Sybase.DataWindow;
using System;
using Jalmevik.Forest.Tiger;

namespace Jalmevik.Forest
{
    public static class n_dwobject_ext
    {
        public static int RetrieveData(this n_dwobject dwo, IForestConnection sqlca, string as_where = "")
        {
            string ls_sql = dwo.is_sql;
            string res = string.Empty;

            if (as_where != string.Empty) ls_sql = base_function.gf_add_where(ls_sql, as_where);
            // This check runs after the where merge, so an argument that is a full select replaces
            // the merged SQL.
            if (as_where.ToLower().Trim().StartsWith("select")) ls_sql = as_where;
            res = sqlca.GetSQLResult(ls_sql);
            dwo.SetRedrawOff();
            dwo.Reset();
            if (res != string.Empty)
            {
                dwo.ImportString(res, FileSaveAsType.XML);
            }
            dwo.SetRedrawOn();
            return 1;
        }
    }
}
