using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;
using Jalmevik.Forest;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>A column or computed field of a grid, as dwColumn lists them.</summary>
    public class DataWindowColumn
    {
        public string ColumnName = string.Empty;
        public bool Visible;
        public string Type = string.Empty;
        public string Band = string.Empty;
        public string Expression = string.Empty;
        public string ColTitle = string.Empty;
        public string ColumnType = string.Empty;
    }

    /// <summary>
    /// The program's own DataWindow control: rows in and out as List&lt;xdic&gt;, the commit SQL of the
    /// changed rows, the right-click menu and the column settings the windows read.
    /// </summary>
    public class n_dwobject : DataWindowControl
    {
        /// <summary>The items of dwColumn, for the callers that name them n_dwobject.DataWindowColumn.</summary>
        public class DataWindowColumn : Tiger.DataWindowColumn
        {
        }

        string is_sql_set, is_sql_for, is_objectlist;
        List<xdic> il_config;

        // Names of columns and settings the windows keep on the grid.
        public string is_FindStr = string.Empty, is_Primary = string.Empty, is_FirstColumn = string.Empty, is_LastColumn = string.Empty;
        public string is_FathColumns = string.Empty, is_UnionColumn = string.Empty, is_KeyColumn = string.Empty, is_groupfs = string.Empty;
        public string PrimaryKeyColumn = string.Empty, CorrelationKeyColumn = string.Empty, CorrelationDataColumn = string.Empty;
        public string is_QueryType = string.Empty, is_UpdateStatus = string.Empty, is_SearchCondition = string.Empty, is_Style = string.Empty;
        public string RightMenu = string.Empty, RightMoreMenu = string.Empty, RightExtMenu = string.Empty, OutOfRightMenu = string.Empty;
        public string ColumnObjectList = string.Empty, iSort = string.Empty, proc = string.Empty, CreateFs = string.Empty;
        public string LastColumn = string.Empty, DoubleClickedDropcolumn = string.Empty, Errmsg = string.Empty;
        public bool ib_dbClip, ib_EnterKey, IsShardData, IsMouseLeftUnSelected, OnDoubleClickClipboard, CodeIsEmptyRowCondition;
        public int iHeight, iWidth;
        public ItemChangedAction DataChangedAction { get; set; }
        public string CurrentObject { get; private set; } = "datawindow";
        public event EventHandler RightMenuClick;

        string updateTable;

        public n_dwobject()
        {
            MouseDown += (s, e) =>
            {
                string name = ObjectUnderMouse.Gob.Name;
                CurrentObject = name == string.Empty ? "datawindow" : name;
            };
            MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) ShowRightMenu(); };
            DoubleClick += (s, e) =>
            {
                if (!OnDoubleClickClipboard || il_CurrentRow < 1 || !DataWindowColumnExists(is_CurrentColumn)) return;
                Clipboard.SetText(GetItemString(il_CurrentRow, is_CurrentColumn) ?? string.Empty);
            };
        }

        /// <summary>
        /// Enter, after the window's own KeyDown: the typed text is taken (a window whose ItemChanged moved the input
        /// itself clears ib_EnterKey); on the last column (EnterLastColumn) of the last row of a grid that is not
        /// read-only the input goes on to the empty line (is_FindStr), a new one when there is none, at EnterFirstColumn;
        /// so does Enter in such a grid that has no line yet (its first line). Elsewhere the grid moves down.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) { base.OnKeyDown(e); return; }
            ib_EnterKey = true;
            base.OnKeyDown(e);
            if (e.Handled) return;
            bool lb_accepted = AcceptText();
            if (!ib_EnterKey) { e.Handled = true; return; }
            if (!lb_accepted || EnterLastColumn == string.Empty || is_FindStr == string.Empty || il_CurrentRow != RowCount || ReadOnly.StartsWith("y", StringComparison.OrdinalIgnoreCase)
                || RowCount > 0 && !string.Equals(is_CurrentColumn, EnterLastColumn, StringComparison.OrdinalIgnoreCase)) return;
            int ll_row = FindRow(is_FindStr, 1, RowCount);
            if (ll_row <= 0) ll_row = InsertRow(0);
            ScrollToRow(ll_row);
            if (EnterFirstColumn != string.Empty) SetColumn(EnterFirstColumn);
            e.Handled = true;
        }

        /// <summary>The column whose Enter ends a line: is_LastColumn, else LastColumn, else the DataWindow's own, its last entry column.</summary>
        public string EnterLastColumn => is_LastColumn != string.Empty ? is_LastColumn : LastColumn != string.Empty ? LastColumn : EntryColumns.LastOrDefault() ?? string.Empty;

        /// <summary>The column a line starts at: is_FirstColumn, else the DataWindow's first entry column.</summary>
        public string EnterFirstColumn => is_FirstColumn != string.Empty ? is_FirstColumn : EntryColumns.FirstOrDefault() ?? string.Empty;

        /// <summary>The DataWindow's entry columns in the tab order: editable, saved and titled (a placeholder such as "0 as tax" is neither) and not stamped
        /// from the head (is_FathColumns, corpid); all the editable ones where none is.</summary>
        List<string> EntryColumns
        {
            get
            {
                List<string> ls_cols = Dw.Def.Objs.Where(o => o.Kind == "column" && o.Get("band", "detail").StartsWith("detail", StringComparison.OrdinalIgnoreCase) && !o.Get("visible", "1").StartsWith("0")
                        && !o.Get("protect", "0").StartsWith("1") && o.Get("tabsequence", "0") != "0" && o.Get("tabsequence") != "32766")
                    .OrderBy(o => int.TryParse(o.Get("tabsequence"), out int li_tab) ? li_tab : 0).ThenBy(o => int.TryParse(o.Get("x"), out int li_x) ? li_x : 0).Select(o => o.Name).ToList();
                bool Titled(string as_col) { string ls_title = Dw.Def.Obj(as_col + "_t")?.Get("text") ?? string.Empty; return ls_title != string.Empty && !string.Equals(ls_title, as_col, StringComparison.OrdinalIgnoreCase); }
                List<string> ls_entry = ls_cols.Where(c => Titled(c) && Dw.Def.Col(c)?.Update == true && ("," + is_FathColumns + ",corpid,").IndexOf("," + c + ",", StringComparison.OrdinalIgnoreCase) < 0).ToList();
                return ls_entry.Count > 0 ? ls_entry : ls_cols;
            }
        }

        public int il_CurrentRow { get => Dw.Current; set => Dw.Current = value; }
        public string is_CurrentColumn { get => Dw.CurrentColumn; set => Dw.CurrentColumn = value; }
        public bool IsValid => !IsDisposed && Dw.Def.Cols.Count > 0;

        /// <summary>The SELECT the grid retrieves with: the one set for this object, or the definition's.</summary>
        public string is_sql
        {
            get => is_sql_set != null && is_sql_for == DataWindowObject ? is_sql_set : Describe("DataWindow.Table.Select");
            set { is_sql_set = value; is_sql_for = DataWindowObject; }
        }

        public string __is_sql => Describe("DataWindow.Table.Select");

        public string is_UpdateTable
        {
            get => string.IsNullOrEmpty(updateTable) ? Dw.Def.Table("update") : updateTable;
            set => updateTable = value;
        }

        /// <summary>",name,name2,..." of the definition's objects, unless set.</summary>
        public string ObjectList
        {
            get => is_objectlist ?? "," + string.Join(",", Dw.Def.Objs.Select(o => o.Name).Where(n => n != string.Empty)) + ",";
            set => is_objectlist = value;
        }

        /// <summary>The objects of the definition (and the columns that have none) as rows: type, name, band, visible, expression ...</summary>
        public List<xdic> config
        {
            get => il_config ?? (il_config = LoadConfig("ALL"));
            set => il_config = value;
        }

        public List<xdic> LoadConfig(string as_name)
        {
            var list = new List<xdic>();
            foreach (var o in Dw.Def.Objs)
            {
                var row = new xdic { ["type"] = o.Kind, ["band"] = "detail", ["visible"] = "1" };
                foreach (var kv in o.P) row[kv.Key] = kv.Value;
                list.Add(row);
            }
            foreach (var c in Dw.Def.Cols.Where(c => Dw.Def.Obj(c.Name) == null))
                list.Add(new xdic { ["type"] = "column", ["name"] = c.Name, ["band"] = "detail", ["visible"] = "1" });
            if (as_name == "ALL" || as_name.IndexOf('.') >= 0) return list;
            return list.FindAll(row => string.Equals(row.GetString("name"), as_name, StringComparison.OrdinalIgnoreCase));
        }

        public List<Tiger.DataWindowColumn> dwColumn =>
            config.FindAll(row => row.GetString("type") == "column" || row.GetString("type") == "compute").Select(row => new DataWindowColumn
            {
                ColumnName = row.GetString("name"),
                Visible = !row.GetString("visible").StartsWith("0"),
                Type = row.GetString("type"),
                Band = row.GetString("band"),
                Expression = row.GetString("expression"),
                ColTitle = GetProperty(row.GetString("name") + "_t", "text").Trim('"', '?', '!'),
                ColumnType = Dw.Def.Col(row.GetString("name"))?.Type ?? string.Empty
            }).ToList<Tiger.DataWindowColumn>();

        public bool DataWindowColumnExists(string as_column) => !string.IsNullOrEmpty(as_column) && Dw.Def.Col(as_column) != null;
        public bool DataWindowObjectExists(string as_name) => DataWindowColumnExists(as_name) || Dw.Def.Obj(as_name ?? string.Empty) != null;
        public string GetProperty(string as_path) => Describe(as_path);
        public string GetProperty(string as_object, string as_property) => Describe(as_object + "." + as_property);
        public int SetTabsequence(string as_column, int ai_tab) => Modify(as_column + ".tabsequence=" + ai_tab) == string.Empty ? 1 : -1;
        public int GetItemInt32(int al_row, string as_column) => (int)GetItemDecimal(al_row, as_column);
        public int SetItemText(int al_row, string as_column, string as_text) => SetItem(al_row, as_column, as_text);
        public int SetItemSqlDecimal(int al_row, string as_column, object ao_value) => SetItem(al_row, as_column, ao_value);
        public int GetRowcount(string as_filter) => Enumerable.Range(1, RowCount).Count(r => Truth(as_filter, r));
        public string GetCurrentColumnName(Point ap_screen) => ObjectUnderMouse.Gob.Name;
        public int GetHeight() => Height;
        public int GetDataWindowWidth() => dwColumn.Where(c => c.Visible).Sum(c => int.TryParse(GetProperty(c.ColumnName, "width"), out int w) ? w : 0);

        public RowStatus GetRowStatus(int al_row, DataBuffer ab_buffer) => Dw.Row(al_row, ab_buffer)?.Status ?? RowStatus.NotModified;
        public int SetRowStatus(int al_row, DataBuffer ab_buffer, RowStatus ar_status) { Dw.SetStatus(al_row, ar_status, ab_buffer); return 1; }

        public void CreateRightMenu(string as_menu) => RightMenu = as_menu;

        bool Truth(string as_expr, int al_row) => DwExpr.Test(as_expr, Dw, al_row);

        /// <summary>Evaluates a DataWindow expression on the current row, e.g. "sum(amount for all)".</summary>
        public string GetExpression(string as_expr)
        {
            return Describe("Evaluate('" + as_expr.Replace("~", "~~").Replace("'", "~'") + "', " + Math.Max(1, il_CurrentRow) + ")");
        }

        public string GetColumnMaxvalue(string as_column)
        {
            object lo_max = null;
            for (int i = 1; i <= RowCount; i++)
            {
                object lo_value = Dw.Value(i, as_column);
                if (lo_value != null && (lo_max == null || Compare(lo_value, lo_max) > 0)) lo_max = lo_value;
            }
            return lo_max == null ? string.Empty : Text(lo_max);
        }

        static int Compare(object a, object b)
        {
            bool lb_num = decimal.TryParse(Text(a), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal x)
                & decimal.TryParse(Text(b), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal y);
            return lb_num ? x.CompareTo(y) : string.CompareOrdinal(Text(a), Text(b));
        }

        static string Text(object value) =>
            value is DateTime ldt ? ldt.ToString(ldt.TimeOfDay.Ticks == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss")
            : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>The text of an item; as_display "yes" gives the drop-down's display text.</summary>
        public string DataWindowGetData(int al_row, string as_column, DataBuffer ab_buffer, string as_display)
        {
            if (as_display == "yes" && ab_buffer == DataBuffer.Primary) return Dw.LookupDisplay(al_row, as_column);
            object lo_value = Dw.GetItem(al_row, as_column, ab_buffer, false);
            return lo_value == null ? string.Empty : Text(lo_value);
        }

        #region rows in and out as xdic
        /// <summary>Appends rows: a List of xdic, one xdic, or JSON text. Keys that are no column are left out.</summary>
        public int ImportJson(object ao_data)
        {
            if (ao_data is string ls_json) ao_data = xjson.to_object(ls_json);
            var rows = ao_data is IDictionary ? new List<IDictionary> { (IDictionary)ao_data } : (ao_data as IEnumerable)?.OfType<IDictionary>().ToList();
            if (rows == null) return 0;
            SetRedrawOff();
            try
            {
                if (Dw.Def.Cols.Count == 0 && rows.Count > 0)
                    foreach (object key in rows[0].Keys)
                        Dw.Def.Cols.Add(new DwCol { Name = Convert.ToString(key) });
                foreach (IDictionary row in rows)
                {
                    int ll_row = InsertRow(0);
                    foreach (DictionaryEntry kv in row)
                        if (DataWindowColumnExists(Convert.ToString(kv.Key))) SetItem(ll_row, Convert.ToString(kv.Key), kv.Value);
                }
            }
            finally { SetRedrawOn(); }
            return rows.Count;
        }

        /// <summary>
        /// Rows start..end as xdic. as_filter is a DataWindow expression that rows must meet, or options
        /// "dddw=yes" (drop-down display text), "exportnull=yes" (null items too), "exportcolumn=a,b"
        /// (only these columns), "findstr=expr" (a filter), joined by '&amp;'. as_except names columns, or a
        /// row number, to leave out. An end row of 0 is the start row alone, as DataWindowGenerateCommitSQL takes it.
        /// </summary>
        public List<xdic> ExportJson(int al_start = 1, int al_end = -1, string as_filter = "", string as_except = "")
        {
            bool lb_dddw = false, lb_null = false;
            string ls_columns = string.Empty, ls_filter = as_filter ?? string.Empty;
            if (System.Text.RegularExpressions.Regex.IsMatch(ls_filter, @"^\s*(dddw|exportnull|exportcolumn|findstr)=", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                ls_filter = string.Empty;
                foreach (string ls_opt in as_filter.Split('&'))
                {
                    int li_pos = ls_opt.IndexOf('=');
                    string ls_key = ls_opt.Substring(0, li_pos).Trim().ToLower(), ls_value = ls_opt.Substring(li_pos + 1);
                    if (ls_key == "dddw") lb_dddw = ls_value == "yes";
                    else if (ls_key == "exportnull") lb_null = ls_value == "yes";
                    else if (ls_key == "exportcolumn") ls_columns = "," + ls_value + ",";
                    else if (ls_key == "findstr") ls_filter = ls_value;
                }
            }
            string ls_except = "," + (as_except ?? string.Empty) + ",";
            if (al_end == 0) al_end = Math.Min(al_start, RowCount);
            else if (al_end < 0 || al_end > RowCount) al_end = RowCount;
            var list = new List<xdic>();
            for (int i = Math.Max(1, al_start); i <= al_end; i++)
            {
                if (ls_except.Contains("," + i + ",")) continue;
                if (ls_filter.Trim() != string.Empty && !Truth(ls_filter, i)) continue;
                var row = new xdic();
                foreach (var c in Dw.Def.Cols)
                {
                    if (ls_except.IndexOf("," + c.Name + ",", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    if (ls_columns != string.Empty && ls_columns.IndexOf("," + c.Name + ",", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    object lo_value = Dw.Value(i, c.Name);
                    if (lo_value == null && !lb_null) continue;
                    row[c.Name] = lb_dddw && lo_value != null && (Dw.Def.Obj(c.Name)?.Get("dddw.name") ?? Dw.Def.Obj(c.Name)?.Get("values")) != null ? Dw.LookupDisplay(i, c.Name) : lo_value;
                }
                list.Add(row);
            }
            return list;
        }

        public List<xdic> ToJson(int al_start, int al_end) => ExportJson(al_start, al_end, "exportnull=yes");

        /// <summary>Sets the items of a row from an xdic: the keys that are columns.</summary>
        public int SetItemJson(int al_row, xdic ad_row)
        {
            foreach (var kv in ad_row)
                if (DataWindowColumnExists(kv.Key)) SetItem(al_row, kv.Key, kv.Value);
            return 1;
        }

        /// <summary>
        /// Writes data rows into the grid rows with the same key columns (as_keys); without keys the
        /// first data row goes into rows start..end. Only as_columns (less as_columns2) are written when
        /// given, else every column of the data but as_columns2. Rows that were unchanged stay unchanged: the values
        /// are the database's.
        /// </summary>
        public int UpdateFromJson(object ao_data, string as_keys, string as_columns = "", string as_columns2 = "", int al_start = 0, int al_end = 0)
        {
            var rows = ao_data is xdic ? new List<xdic> { (xdic)ao_data } : (ao_data as IEnumerable)?.OfType<xdic>().ToList() ?? new List<xdic>();
            string[] keys = Split(as_keys);
            string[] cols = Split(as_columns), except = Split(as_columns2);
            if (al_start <= 0) al_start = 1;
            if (al_end <= 0 || al_end > RowCount) al_end = RowCount;
            int li_count = 0;
            foreach (xdic data in rows)
                for (int i = al_start; i <= al_end; i++)
                {
                    if (keys.Length == 0 ? data != rows[0] : keys.Any(k => Compare(Dw.Value(i, k) ?? string.Empty, data[k] ?? string.Empty) != 0)) continue;
                    bool lb_clean = Dw.Row(i).Status == RowStatus.NotModified;
                    foreach (var kv in data)
                        if (DataWindowColumnExists(kv.Key) && (cols.Length == 0 ? !keys.Contains(kv.Key, StringComparer.OrdinalIgnoreCase) : cols.Contains(kv.Key, StringComparer.OrdinalIgnoreCase)) && !except.Contains(kv.Key, StringComparer.OrdinalIgnoreCase))
                            SetItem(i, kv.Key, kv.Value);
                    if (lb_clean) Dw.SetStatus(i, RowStatus.NotModified, DataBuffer.Primary);
                    li_count++;
                }
            return li_count;
        }

        /// <summary>Updates the rows found by as_keys and appends the others.</summary>
        public int ImportOrUpdateFromJson(List<xdic> al_data, string as_keys)
        {
            string[] keys = Split(as_keys);
            foreach (xdic data in al_data)
            {
                int ll_row = Enumerable.Range(1, RowCount).FirstOrDefault(i => keys.All(k => Compare(Dw.Value(i, k) ?? string.Empty, data[k] ?? string.Empty) == 0));
                SetItemJson(ll_row > 0 ? ll_row : InsertRow(0), data);
            }
            return al_data.Count;
        }

        static string[] Split(string as_list) => (as_list ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

        /// <summary>Deletes the rows that meet as_condition, by default the grid's empty row (is_FindStr), else those whose is_Primary (or first) column is empty.</summary>
        public int DeleteEmptyRow(string as_condition = "")
        {
            if (string.IsNullOrEmpty(as_condition)) as_condition = is_FindStr;
            if (string.IsNullOrEmpty(as_condition))
            {
                string ls_col = is_Primary != string.Empty ? is_Primary : Dw.Def.Cols.FirstOrDefault()?.Name;
                if (ls_col == null) return 0;
                as_condition = "isnull(" + ls_col + ") or " + ls_col + "=''";
            }
            int li_count = 0;
            for (int i = RowCount; i >= 1; i--)
                if (Truth(as_condition, i)) { DeleteRow(i); li_count++; }
            return li_count;
        }

        public int DataWindowChildRemoteRetrieve(IForestConnection zg, string as_column)
        {
            DataWindowChild ldwc = GetChild(as_column);
            string ls_sql = ldwc.Describe("DataWindow.Table.Select");
            ldwc.Reset();
            return ls_sql == string.Empty ? 0 : ldwc.ImportString(zg.GetSQLResult(ls_sql), FileSaveAsType.Text);
        }
        #endregion

        #region SQL of the changed rows
        /// <summary>
        /// insert/update/delete statements (';' ended) for the changed rows of the update table:
        /// deleted rows by their original keys, new modified rows inserted, modified rows updated
        /// by their original keys. With a row range only those primary rows are written, no deletes.
        /// </summary>
        public string DataWindowGenerateCommitSQL(string as_dbms = "", DataBuffer ab_buffer = DataBuffer.Primary, int al_start = 0, int al_end = 0)
        {
            string ls_table = is_UpdateTable;
            if (ls_table == string.Empty) return string.Empty;
            var cols = Dw.Def.Cols.Where(c => c.Update).ToList();
            if (cols.Count == 0) cols = Dw.Def.Cols.Where(c => (c.DbName ?? string.Empty).IndexOf('.') < 0 || c.DbName.StartsWith(ls_table + ".", StringComparison.OrdinalIgnoreCase)).ToList();
            var keys = Dw.Def.Cols.Where(c => c.Key).ToList();
            if (keys.Count == 0) keys = cols;
            var sb = new StringBuilder();
            if (al_start <= 0)
                foreach (var r in Dw.B.D.Where(r => !r.New))
                    sb.Append("delete from ").Append(ls_table).Append(" where ").Append(Where(keys, r.Orig)).Append(";\r\n");
            if (al_end <= 0) al_end = al_start > 0 ? al_start : RowCount;
            var rows = Dw.B.P.Skip(Math.Max(1, al_start) - 1).Take(al_end - Math.Max(1, al_start) + 1);
            if (al_start <= 0) rows = rows.Concat(Dw.B.F);
            foreach (var r in rows)
            {
                if (r.Status == RowStatus.NewModified)
                {
                    var ins = cols.Where(c => r.Cur.TryGetValue(c.Name, out object v) && v != null).ToList();
                    sb.Append("insert into ").Append(ls_table).Append(" (").Append(string.Join(",", ins.Select(DbName)))
                      .Append(") values (").Append(string.Join(",", ins.Select(c => TextGenerateSQL(r.Cur[c.Name], c.Type)))).Append(");\r\n");
                }
                else if (r.Status == RowStatus.DataModified)
                {
                    var upd = cols.Where(c => r.Mod.Contains(c.Name)).ToList();
                    if (upd.Count == 0) continue;
                    sb.Append("update ").Append(ls_table).Append(" set ")
                      .Append(string.Join(",", upd.Select(c => DbName(c) + "=" + TextGenerateSQL(r.Cur.TryGetValue(c.Name, out object v) ? v : null, c.Type))))
                      .Append(" where ").Append(Where(keys, r.Orig)).Append(";\r\n");
                }
            }
            return sb.ToString();
        }

        string Where(List<DwCol> keys, Dictionary<string, object> values) =>
            string.Join(" and ", keys.Select(c => values.TryGetValue(c.Name, out object v) && v != null ? DbName(c) + "=" + TextGenerateSQL(v, c.Type) : DbName(c) + " is null"));

        static string DbName(DwCol c)
        {
            string ls_name = string.IsNullOrEmpty(c.DbName) ? c.Name : c.DbName;
            return ls_name.Substring(ls_name.LastIndexOf('.') + 1).Trim('"', '`');
        }

        /// <summary>A value as an SQL literal for a column of type as_type (number, date or text).</summary>
        public string TextGenerateSQL(object ao_value, string as_type)
        {
            if (ao_value == null || ao_value is DBNull) return "null";
            string ls_type = (as_type ?? string.Empty).ToLower();
            bool lb_number = ls_type.StartsWith("dec") || ls_type.StartsWith("num") || ls_type.StartsWith("long") || ls_type.StartsWith("int") || ls_type.StartsWith("real") || ls_type.StartsWith("ulong");
            if (lb_number && decimal.TryParse(Text(ao_value), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal ldec)) return ldec.ToString(CultureInfo.InvariantCulture);
            return "'" + Text(ao_value).Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        /// <summary>Operator-log lines for the changed rows: 新增/修改/删除, the title, the key value and the changed items.</summary>
        public List<string> DataWindowOperationLog(int al_start, int al_end, string as_fathkey, string as_key, string as_title)
        {
            var list = new List<string>();
            string Key(Dictionary<string, object> d, string k) => !string.IsNullOrEmpty(k) && d.TryGetValue(k, out object v) ? Text(v) : string.Empty;
            foreach (var r in Dw.B.D.Where(r => !r.New))
                list.Add("删除" + as_title + ":" + Key(r.Orig, as_key));
            foreach (var r in Dw.B.P.Concat(Dw.B.F))
            {
                if (r.Status == RowStatus.NewModified) list.Add("新增" + as_title + ":" + Key(r.Cur, as_key));
                else if (r.Status == RowStatus.DataModified)
                    list.Add("修改" + as_title + ":" + Key(r.Cur, as_key) + " " + string.Join(",", r.Mod.Select(c => c + ":" + Key(r.Orig, c) + "->" + Key(r.Cur, c))));
            }
            return list;
        }

        /// <summary>
        /// The SELECT with the items named in as_drop (",a,b,") as nulls, grouped by the items kept that are
        /// no aggregate (or by as_groupby); the dropped columns are hidden, and with a drop list the grid
        /// retrieves with it (is_sql, is_groupfs).
        /// </summary>
        public string DynamicSQLGroup(string as_sql, string as_groupby, string as_drop = "")
        {
            string ls_sql = as_sql ?? string.Empty;
            int li_from = TopLevel(ls_sql, " from ");
            int li_select = ls_sql.IndexOf("select", StringComparison.OrdinalIgnoreCase);
            if (li_from < 0 || li_select < 0) return ls_sql;
            var items = new List<string>();
            int depth = 0, st = li_select + 6;
            for (int i = st; i < li_from; i++)
            {
                if (ls_sql[i] == '(') depth++;
                else if (ls_sql[i] == ')') depth--;
                else if (ls_sql[i] == ',' && depth == 0) { items.Add(ls_sql.Substring(st, i - st).Trim()); st = i + 1; }
            }
            items.Add(ls_sql.Substring(st, li_from - st).Trim());
            string ls_drop = "," + (as_drop ?? string.Empty).Trim(',') + ",";
            string Alias(string item) => System.Text.RegularExpressions.Regex.Match(item, @"([A-Za-z_0-9]+)\W*$").Groups[1].Value;
            var kept = items.Where(it => ls_drop.IndexOf("," + Alias(it) + ",", StringComparison.OrdinalIgnoreCase) < 0).ToList();
            foreach (string it in items.Except(kept))
                if (DataWindowObjectExists(Alias(it))) Modify(Alias(it) + ".visible=0");
            var group = kept.Where(it => !System.Text.RegularExpressions.Regex.IsMatch(it, @"\b(sum|count|max|min|avg)\s*\(", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                            .Select(it => System.Text.RegularExpressions.Regex.Replace(it, @"\s+as\s+[A-Za-z_0-9]+\s*$", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
            string ls_rest = ls_sql.Substring(li_from);
            int li_group = TopLevel(ls_rest, " group by ");
            if (li_group >= 0) ls_rest = ls_rest.Substring(0, li_group);
            string ls_groupby = string.IsNullOrEmpty(as_groupby) ? string.Join(",", group) : as_groupby;
            string ls_return = ls_sql.Substring(0, li_select + 6) + " " + string.Join(",", items.Select(it => kept.Contains(it) ? it : "null as " + Alias(it))) + ls_rest + (ls_groupby == string.Empty ? string.Empty : " group by " + ls_groupby);
            if (!string.IsNullOrEmpty(as_drop)) { is_groupfs = ls_groupby; is_sql = ls_return; }
            return ls_return;
        }

        static int TopLevel(string as_sql, string as_word)
        {
            int depth = 0;
            for (int i = 0; i + as_word.Length <= as_sql.Length; i++)
            {
                if (as_sql[i] == '(') depth++;
                else if (as_sql[i] == ')') depth--;
                else if (depth == 0 && string.Compare(as_sql, i, as_word, 0, as_word.Length, StringComparison.OrdinalIgnoreCase) == 0) return i;
            }
            return -1;
        }
        #endregion

        /// <summary>Re-creates the grid from a syntax, or from its own syntax after Modify "create ..." statements.</summary>
        public int CreateDataWindow(string as_syntax)
        {
            il_config = null;
            return Create(as_syntax ?? Describe("DataWindow.Syntax"));
        }

        /// <summary>The right-click menu: RightMenu, RightMoreMenu and RightExtMenu items less those in OutOfRightMenu; 复制/升序/降序 are done here, every item (its Tag the grid) raises RightMenuClick, which the window hands to RightMenuClicked.</summary>
        void ShowRightMenu()
        {
            if (OutOfRightMenu == "%") return;
            var menu = RightMenuStrip();
            if (menu.Items.Count > 0) menu.Show(Cursor.Position);
        }

        /// <summary>The items of the right-click menu (those of a submenu "更多操作->a&amp;b" among them).</summary>
        public ContextMenuStrip RightMenuStrip()
        {
            string ls_items = string.Join(",", new[] { RightMenu, RightMoreMenu, RightExtMenu }.Where(s => !string.IsNullOrEmpty(s))).Replace('&', ',');
            var menu = new ContextMenuStrip();
            foreach (string ls_item in ls_items.Split(','))
            {
                string ls_text = ls_item.Trim();
                if (ls_text.Contains("->")) ls_text = ls_text.Substring(ls_text.IndexOf("->") + 2);
                if (ls_text == string.Empty || ("," + OutOfRightMenu + ",").Contains("," + ls_text + ",")) continue;
                if (ls_text == "-") { if (menu.Items.Count > 0 && !(menu.Items[menu.Items.Count - 1] is ToolStripSeparator)) menu.Items.Add(new ToolStripSeparator()); continue; }
                ToolStripItem lm_item = menu.Items.Add(ls_text, null, (s, e) =>
                {
                    string ls_col = is_CurrentColumn;
                    if (ls_text == "复制" && il_CurrentRow > 0 && DataWindowColumnExists(ls_col)) Clipboard.SetText(GetItemString(il_CurrentRow, ls_col) ?? string.Empty);
                    if ((ls_text == "升序" || ls_text == "降序") && DataWindowColumnExists(ls_col)) { SetSort(ls_col + (ls_text == "升序" ? " A" : " D")); Sort(); }
                    RightMenuClick?.Invoke(s, e);
                });
                lm_item.Tag = this;
            }
            return menu;
        }
    }
}
