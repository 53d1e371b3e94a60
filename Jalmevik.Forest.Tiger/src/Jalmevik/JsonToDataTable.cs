// JSON rows as report tables: plain values in Table11, the rows of their j-th list field in Table2j, and so on down.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using g;

namespace Jalmevik
{
    public static class JsonToDataTable
    {
        public static List<DataTable> ToDataTableList(string json)
        {
            List<DataTable> ll_tables = new List<DataTable>();
            // A top-level array gives one row per element; any other value is wrapped as a single
            // row, and elements that are not objects are skipped in AddRows.
            object[] lo_rows = xjson.to_object(json) as object[] ?? new object[] { xjson.to_object(json) };
            AddRows(ll_tables, "Table11", 1, lo_rows);
            return ll_tables;
        }

        static void AddRows(List<DataTable> tables, string name, int level, IEnumerable rows)
        {
            // Tables are found by name across the recursion, so children from every parent row at
            // the same list position share one table; no column links a child row to its parent.
            DataTable ldt_table = tables.Find(t => t.TableName == name);
            if (ldt_table == null)
            {
                ldt_table = new DataTable(name);
                tables.Add(ldt_table);
            }
            foreach (object lo_item in rows)
            {
                xdic ld_row = lo_item as xdic;
                if (ld_row == null) continue;
                DataRow ldr_row = ldt_table.NewRow();
                int li_list = 0;
                foreach (KeyValuePair<string, object> kv in ld_row)
                {
                    if (kv.Value is object[])
                    {
                        // li_list counts list fields within one row: [{a:1, l:[{b:2}]}] puts a in
                        // Table11 and b in Table21; a list inside that child would go to Table31.
                        AddRows(tables, "Table" + (level + 1) + (++li_list), level + 1, (object[])kv.Value);
                        continue;
                    }
                    // Columns appear on first sight with type object; a row without that key keeps
                    // DBNull there, and null values become DBNull.
                    if (!ldt_table.Columns.Contains(kv.Key)) ldt_table.Columns.Add(kv.Key, typeof(object));
                    ldr_row[kv.Key] = kv.Value ?? System.DBNull.Value;
                }
                ldt_table.Rows.Add(ldr_row);
            }
        }
    }
}
