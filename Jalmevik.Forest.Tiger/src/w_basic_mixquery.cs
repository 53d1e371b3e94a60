/*
 * Lets the user build a filter condition from rows of column, operator, value and join word, turns
 * those rows into condition text, and keeps named conditions in the dw_config table. The caller
 * passes an xdic in Tag. OnLoad reads it, fills dw_2's name dropdown with the saved conditions and
 * dw_1's code dropdown with the caller's columns. Verify (cmbCheck) writes the text into txtSyntax
 * and Tag. Confirm (cmdQuery) replaces Tag with an xdic of the rows, the chosen name and the text,
 * then closes with OK. Save, save-as and delete change listdata, the dw_2 dropdown child and the
 * table together.
 */
using System;
using System.Drawing;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using g;
using Jalmevik.Forest.Tiger;
using Sybase.DataWindow;
using System.Data.Common;
using System.Linq;
using System.IO;
using System.Drawing.Drawing2D;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 混合查询窗口
    /// </summary>
    public class w_basic_mixquery : wpfc_w_response
    {
        /// <summary>
        /// Dropdown child of dw_1's "code" column. OnLoad fills it with the caller's columns, and
        /// cmbCheck looks up each column's type in it by columnname.
        /// </summary>
        private DataWindowChild idwc_child = null;
        /// <summary>
        /// Dropdown child of dw_2's "name" column, one row per saved condition. Mix_save and
        /// bt_delete_Click change it along with listdata.
        /// </summary>
        private DataWindowChild idwc_mixquery = null;
        private Button cmdQuery;
        private Button cmdCancel;
        private TextBox txtSyntax;
        public n_dwobject dw_1;
        private Button cmbDelete;
        public Button cmbAdd;
        private Button cmbCheck;
        public string datainfo = string.Empty;
        /// <summary>
        /// Column list from the caller; each entry carries ColumnName, ColTitle and Columntype.
        /// </summary>
        public List<xdic> Listitem = null;
        /// <summary>
        /// Saved conditions read from dw_config for this window and object. dw_2_ItemChanged
        /// searches it by name, and Mix_save and bt_delete_Click edit it after their SQL succeeds.
        /// </summary>
        private List<xdic> listdata = null;
        private n_dwobject dw_2;
        private Button bt_save;
        private Button bt_saveas;
        private Button bt_delete;
        private string ls_window = string.Empty;      //调用该窗口的窗口名
        private string ls_dwobject = string.Empty;   //调用该窗口的窗口对象名 
        /// <summary>
        /// Also set to the saved name picked in dw_2 and cleared after a delete; Save and Delete
        /// act on this name.
        /// </summary>
        private string ls_mixname = string.Empty;       //窗口对象名
        /// <summary>
        /// Only the exact value "YES" leaves the save, save-as and delete buttons enabled.
        /// </summary>
        private string ls_pur = string.Empty;          //权限
        private System.ComponentModel.IContainer components = null;

        public w_basic_mixquery()
        {
            InitializeComponent();
            dw_1.DataWindowObject = "dw_basic_filter";
            cmbDelete.Click += new EventHandler(cmbDelete_Click);
            cmbAdd.Click += new EventHandler(cmbAdd_Click);
            cmdQuery.Click += new EventHandler(cmdQuery_Click);
            cmbCheck.Click += new EventHandler(cmbCheck_Click);
            cmdCancel.Click += new EventHandler(cmdCancel_Click);
            dw_1.RowFocusChanged += new RowFocusChangedEventHandler(dw_1_RowFocusChanged);
            dw_1.ItemChanged += new Sybase.DataWindow.ItemChangedEventHandler(dw_1_ItemChanged);
            dw_2.DataWindowObject = "dw_basic_mixquery";
            dw_2.ItemChanged += new Sybase.DataWindow.ItemChangedEventHandler(dw_2_ItemChanged);
            bt_save.Click += new EventHandler(bt_save_Click);
            bt_saveas.Click += new EventHandler(bt_saveas_Click);
            bt_delete.Click += new EventHandler(bt_delete_Click);

            // is_LibraryList is inherited; when it is empty, the fixed library is used and also
            // stored in is_LibraryList.
            if (is_LibraryList != string.Empty)
            {
                dw_1.LibraryList = is_LibraryList;
                dw_2.LibraryList = is_LibraryList;
            }
            else
            {
                is_LibraryList = "app_keeper.dll";
                dw_1.LibraryList = "app_keeper.dll";
                dw_2.LibraryList = "app_keeper.dll";
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null gives an empty string.
        /// </summary>
        private static string sql_str(string as_value)
        {
            return as_value == null ? string.Empty : as_value.Replace("'", "''");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            xdic item = null;
            string where = string.Empty;
            int value = 0;

            // The caller's Tag is expected to carry the keys Listitem, datainfo, mixname and
            // where.
            if (this.Tag is xdic)
            {
                item = this.Tag as xdic;
                Listitem = item["Listitem"] as List<xdic>;
                datainfo = item.GetString("datainfo");
            }

            where = item["mixname"] as string;
            
            // mixname must have exactly four colon-separated parts, e.g. "w_x:dw_y:YES:q1" gives
            // window w_x, object dw_y, permission YES, name q1. With any other count the method
            // returns here, and both dropdowns stay empty.
            string[] arr = where.Split(new Char[] { ':' });
            if (arr.Length != 4)
                    return;
            ls_window = arr[0];
            ls_dwobject = arr[1];
            ls_pur = arr[2];
            ls_mixname = arr[3];

            if (ls_pur != "YES")
            {
                bt_save.Enabled = false;
                bt_saveas.Enabled = false;
                bt_delete.Enabled = false;
            }
            
            string ls_sql = string.Empty;
            // Redraw stays off while rows are inserted, and is switched back on once the dropdown
            // is filled.
            dw_2.SetRedrawOff();
            // dw_2 holds a single row whose name column shows the saved-condition dropdown.
            dw_2.InsertRow(0);
            idwc_mixquery = dw_2.GetChild("name");
            // Only rows of type mixquery for this window and object pair are loaded; both keys go
            // through sql_str.
            ls_sql = string.Format("select name,dwdata,dwsql from dw_config where winid='{0}' and dwid='{1}' and type='mixquery'", sql_str(ls_window), sql_str(ls_dwobject));
            listdata = Program.zg.GetSQLJSon(ls_sql) as List<xdic>;
            if (listdata != null && listdata.Count > 0)
            {
                foreach (xdic ls_row in listdata)
                {
                    // InsertRow(0) appends at the end and returns the new row number, which the
                    // three SetItemString calls then fill.
                    value = idwc_mixquery.InsertRow(0);
                    idwc_mixquery.SetItemString(value, "name", ForestJson.GetItemString(ls_row, "name"));
                    idwc_mixquery.SetItemString(value, "dwdata", ForestJson.GetItemString(ls_row, "dwdata"));
                    idwc_mixquery.SetItemString(value, "dwsql", ForestJson.GetItemString(ls_row, "dwsql"));
                }
            }
            else
                idwc_mixquery.InsertRow(0);
            dw_2.SetRedrawOn();

            //填充查询条件,填充条件列
            dw_1.InsertRow(0);
            // The code dropdown lists the caller's columns, so a condition row can only pick from
            // them.
            idwc_child = dw_1.GetChild("code");

            try
            {
                var item_list = Listitem;
                if (item_list != null || item_list.Count > 0)
                {
                    foreach (xdic r_row in item_list)
                    {
                        value = idwc_child.InsertRow(0);
                        idwc_child.SetItemString(value, "ColumnName", ForestJson.GetItemString(r_row, "ColumnName"));
                        idwc_child.SetItemString(value, "ColTitle", ForestJson.GetItemString(r_row, "ColTitle"));
                        idwc_child.SetItemString(value, "Columntype", ForestJson.GetItemString(r_row, "Columntype"));
                    }
                    // 得到原来查询记录
                    where = item["where"] as string;
                }
            }
            catch { }

            txtSyntax.Text = where;
            // Earlier condition rows are restored only when datainfo arrives as a list of xdic,
            // not as a string.
            if (item["datainfo"] is List<xdic>)
            {
                dw_1.SetRedrawOff();
                dw_1.Reset();
                dw_1.ImportJson(item["datainfo"]);
                dw_1.SetRedrawOn();
            }
        }

        /// <summary>
        /// Deletes the current row only when its code has more than one character, so a blank row
        /// is never removed; one empty row is always kept.
        /// </summary>
        private void cmbDelete_Click(Object sender, EventArgs e)
        {
            string ls_item = string.Empty;
            int value = 0;
            value = dw_1.CurrentRow;
            ls_item = dw_1.IsItemNull(value, "code") ? "" : dw_1.GetItemString(value, "code");
            if (ls_item.Length > 1)
            {
                dw_1.SetRedrawOff();
                dw_1.DeleteRow(value);
                dw_1.SetRedrawOn();
                if (dw_1.RowCount < 1)
                    dw_1.InsertRow(0);
            }
            // Clearing the text means the user must verify again, because cmdQuery refuses text
            // shorter than five characters.
            txtSyntax.Text = "";
        }

        /// <summary>
        /// Prepares a row for the next condition, reusing a blank row when one exists.
        /// </summary>
        private void cmbAdd_Click(Object sender, EventArgs e)
        {
            string ls_syntax = txtSyntax.Text;
            string ls_item = string.Empty;
            int value = 0;
            int ai_row = 0;
            string ls_except = string.Empty;
            string ls_valu = string.Empty;
            string ls_value = string.Empty;
            string ls_adfs = string.Empty;
            string ls_item1 = string.Empty;
            if (dw_1.RowCount == 0)
                return;

            // A row without a join word gets 并且 before AcceptText commits the pending edit;
            // cmbCheck turns that word into "and".
            if (dw_1.IsItemNull(dw_1.CurrentRow, "adfs"))
                dw_1.SetItemString(dw_1.CurrentRow, "adfs", "并且");

            if (!dw_1.AcceptText())
                return;

            dw_1.SetRedrawOff();
            // Looks for the first row whose column, operator and value are all empty or null; 0
            // means none was found, so a new row is appended.
            ai_row = dw_1.FindRow("(code='' or isnull(code)) and (exp='' or isnull(exp)) and (value='' or isnull(value))", 1, dw_1.RowCount);
            if (ai_row == 0)
                ai_row = dw_1.InsertRow(0);
            // When the target row is not the first, it copies the column, operator and join from
            // the row above and moves focus to value. For example, row 1 with sort and "=" gives
            // row 2 with sort and "=", waiting for a value.
            if (ai_row > 1)
            {
                value = ai_row - 1;
                ls_item = dw_1.IsItemNull(value, "code") ? string.Empty : dw_1.GetItemString(value, "code");
                ls_item1 = dw_1.IsItemNull(value, "exp") ? string.Empty : dw_1.GetItemString(value, "exp");
                ls_valu = dw_1.IsItemNull(value, "value") ? string.Empty : dw_1.GetItemString(value, "value");
                ls_adfs = dw_1.IsItemNull(value, "adfs") ? "并且" : dw_1.GetItemString(value, "adfs");

                dw_1.SetItemString(ai_row, "code", ls_item);
                dw_1.SetItemString(ai_row, "exp", ls_item1);
                dw_1.SetItemString(ai_row, "adfs", ls_adfs);
                dw_1.ScrollToRow(ai_row);
                dw_1.SetColumn("value");
            }
            dw_1.SetRedrawOn();
        }

        //验证按钮
        private void cmbCheck_Click(Object sender, EventArgs e)
        {
            string ls_item = string.Empty;
            int value = 0;
            string ls_type = string.Empty;
            string ls_value = string.Empty;
            string ls_except = string.Empty;
            string ls_syntax = string.Empty;
            string ls_item1 = string.Empty;
            if (dw_1.RowCount == 0)
                return;

            if (!dw_1.AcceptText())
                return;

            for (int i = 1; i <= dw_1.RowCount; i++)
            {
                ls_item = dw_1.IsItemNull(i, "code") ? string.Empty : dw_1.GetItemString(i, "code");
                ls_except = dw_1.IsItemNull(i, "exp") ? string.Empty : dw_1.GetItemString(i, "exp");
                ls_value = dw_1.IsItemNull(i, "value") ? string.Empty : dw_1.GetItemString(i, "value");
                ls_item1 = dw_1.IsItemNull(i, "adfs") ? "并且" : dw_1.GetItemString(i, "adfs");

                if (ls_item == string.Empty)
                    continue;

                if (ls_except == string.Empty)
                    continue;

                value = idwc_child.FindRow(string.Format("columnname='{0}'", ls_item), 1, idwc_child.RowCount);
                if (value <= 0)
                    continue;

                ls_type = idwc_child.IsItemNull(value, "columntype") ? string.Empty : idwc_child.GetItemString(value, "columntype");
                // The column type chosen in the code dropdown decides how the value is quoted.
                switch (ls_type.ToLower())
                {
                    case "date":
                    case "datetime":
                        // A value that is not a date ends the whole check silently, leaving
                        // txtSyntax and Tag unchanged. The same happens for a contains-type or in
                        // operator on a date.
                        if (!base_function.IsDate(ls_value))
                            return;
                        ls_value = string.Format("date('{0}')", ls_value);
                        if (ls_except.IndexOf("包含") >= 0 || ls_except == "in")
                            return;
                        break;
                    case ("char"):
                    case ("string"):
                        // The contains operators become like or not like patterns, e.g. 左包含 with
                        // ab gives " like 'ab%'", and 包含 and 全包含 both give '%ab%'.
                        switch (ls_except)
                        {
                            case "左包含":
                                ls_value = string.Format("'{0}%'", sql_str(ls_value));
                                ls_except = " like ";
                                break;
                            case "右包含":
                                ls_value = string.Format("'%{0}'", sql_str(ls_value));
                                ls_except = " like ";
                                break;
                            case "包含":
                                ls_value = string.Format("'%{0}%'", sql_str(ls_value));
                                ls_except = " like ";
                                break;
                            case "全包含":
                                ls_value = string.Format("'%{0}%'", sql_str(ls_value));
                                ls_except = " like ";
                                break;
                            case "不包含":
                                ls_value = string.Format("'%{0}%'", sql_str(ls_value));
                                ls_except = " not like ";
                                break;
                            case "in":
                                // Full-width commas are first turned into ASCII ones. Each item
                                // then loses its surrounding single quotes and is escaped, so
                                // a，'b' becomes ('a','b').
                                ls_value = ls_value.Replace("，", ",");
                                ls_value = "'" + string.Join("','", ls_value.Split(',').Select(s => sql_str(s.Trim('\''))).ToArray()) + "'";
                                ls_value = string.Format("({0})", ls_value);
                                ls_except = " in ";
                                break;
                            default:
                                // Other operators are used as typed, and the value becomes one
                                // escaped quoted literal.
                                ls_value = "'" + sql_str(ls_value) + "'";
                                break;
                        }
                        break;
                    default:
                        // For other types the value goes in unquoted, and a contains-type or in
                        // operator ends the check without output.
                        if (ls_except.IndexOf("包含") >= 0 || ls_except == "in")
                            return;
                        break;
                }
                // Each row adds " (column operator value) " plus the connector chosen by its own
                // join word. For example, price, >, 5 with 并且 gives " (price>5) and".
                ls_syntax = ls_syntax + " (" + ls_item + ls_except + ls_value + ") " + (ls_item1 == "并且" ? "and" : "or");
            }
            // Removes the last connector: " (price>5) and" loses its final three characters and
            // becomes " (price>5) "; a trailing "or" loses two.
            if (ls_syntax.Trim().EndsWith(" or"))
            {
                ls_syntax = ls_syntax.Substring(0, ls_syntax.Length - 2);
            }
            else if (ls_syntax.Trim().EndsWith(" and"))
            {
                ls_syntax = ls_syntax.Substring(0, ls_syntax.Length - 3);
            }
            // If no rows produced text but the box already holds some, that typed text is kept;
            // otherwise the built text overwrites the box.
            if (txtSyntax.Text != string.Empty && ls_syntax == string.Empty)
            {
                ls_syntax = txtSyntax.Text;
            }
            else
            {
                txtSyntax.Text = ls_syntax;
            }
            // cmdQuery closes the dialog only when Tag is not null.
            this.Tag = ls_syntax;
        }

        //确定按钮
        private void cmdQuery_Click(Object sender, EventArgs e)
        {
            string ls_name = string.Empty;
            string syntax = string.Empty;
            syntax = txtSyntax.Text;//验证条件
            if (syntax == string.Empty || syntax.Length < 5)
                return;
            if (this.Tag == null)//检查数据
                return;
            // The rows are exported as a JSON list so the caller can pass them back as datainfo
            // next time and OnLoad can restore them.
            List<xdic> datajson = dw_1.ExportJson(1, dw_1.RowCount, "", "");//查询条件数据集
            ls_name = dw_2.IsItemNull(dw_2.CurrentRow, "name") ? "" : dw_2.GetItemString(dw_2.CurrentRow, "name");
            // The result's mixname is just the name shown in dw_2, not the colon-separated key
            // received in OnLoad.
            this.Tag = new xdic("datainfo", datajson, "mixname", ls_name, "where", txtSyntax.Text);
            DialogResult = DialogResult.OK;
        }

        //取消按钮
        private void cmdCancel_Click(Object sender, EventArgs e)
        {
            // Tag is left as it was; only datainfo is cleared.
            datainfo = string.Empty;
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// When the code column changes, the new value in e.Data picks the value dropdown before
        /// the edit is committed.
        /// </summary>
        private void dw_1_ItemChanged(Object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_item = string.Empty;
            if (e.ColumnName != "code")
                return;
            ls_item = e.Data;
            dw_1_getdddw(ls_item);
        }

        private void dw_1_RowFocusChanged(Object sender, RowFocusChangedEventArgs e)
        {
            // Row number 0 means no row has focus.
            if (e.RowNumber == 0)
                return;
            string ls_item = string.Empty;
            int value = dw_1.CurrentRow;
            ls_item = dw_1.IsItemNull(value, "code") ? string.Empty : dw_1.GetItemString(value, "code");
            if (ls_item == string.Empty)
                return;
            if (ls_item.Length < 2)
                return;
            dw_1_getdddw(ls_item);
        }

        /// <summary>
        /// Maps a column name, bare or table-qualified, to a dropdown object for the value column
        /// and loads its rows from a cached text file. Unknown names leave ls_dw_dddw empty; that
        /// empty name is still passed to Modify, but the file load is skipped.
        /// </summary>
        private void dw_1_getdddw(string as_item)
        {
            string ls_dw_dddw = string.Empty;
            // This local hides the idwc_child field, so the code dropdown is not touched here.
            DataWindowChild idwc_child = null;
            string ls_filename = string.Empty;
            switch (as_item)
            {
                case "sort":
                case "commodity.sort":
                case "account.sort":
                    ls_dw_dddw = "d_dddw_comm_sort";
                    break;
                case "depart":
                case "account.depart":
                case "cur_stock.depart":
                    ls_dw_dddw = "d_dddw_depart";
                    break;
                case "provider":
                case "account.provider":
                case "commodity.provider":
                case "cur_stock.provider":
                    ls_dw_dddw = "d_dddw_provider";
                    break;
                case "organ":
                case "account.organ":
                case "cur_stock.organ":
                    ls_dw_dddw = "d_dddw_sys_organ";
                    break;
            }
            try
            {
                dw_1.SetRedrawOff();
                dw_1.Modify(string.Format("value.dddw.name='{0}'", ls_dw_dddw));
                if (ls_dw_dddw != string.Empty)
                {
                    idwc_child = dw_1.GetChild("value");
                    idwc_child.Reset();
                    // The cache file sits under the application's temp folder, in a folder per
                    // corporation id, named after the dropdown object.
                    ls_filename = Jalmevik.NoName.ApplicationPath + "\\temp\\" + Program.is_Corpid + "_d_dddw_data\\" + ls_dw_dddw + ".txt";
                    // A file is imported only if it exists and its length is above 5.
                    if (File.Exists(ls_filename) && base_function.GetFileLength(ls_filename) > 5)
                    {
                        idwc_child.ImportFile(ls_filename, Sybase.DataWindow.FileSaveAsType.Text);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are shown to the user, and the finally block always turns redraw back on.
                MsgBox.ShowError(e.Message);
            }
            finally
            {
                dw_1.SetRedrawOn();
            }
        }

        /// <summary>
        /// Picking a saved name stores it in ls_mixname. The matching entry's dwdata JSON then
        /// replaces dw_1's rows, and its dwsql fills txtSyntax. With no match, dw_1 is left
        /// unchanged, but ls_mixname still takes the new name.
        /// </summary>
        private void dw_2_ItemChanged(Object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            if (e.ColumnName != "name")
                return;
            ls_mixname = e.Data;
            if (listdata != null && listdata.Count > 0)
            {
                foreach (xdic ls_row in listdata)
                {
                    if (ls_mixname == ForestJson.GetItemString(ls_row, "name"))
                    {
                        dw_1.SetRedrawOff();
                        dw_1.Reset();
                        List<xdic> ldata = ForestJson.to_xdiclist(ls_row.GetString("dwdata"));
                        dw_1.ImportJson(ldata);
                        dw_1.SetRedrawOn();
                        txtSyntax.Text = ls_row.GetString("dwsql");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Any non-empty argument makes Mix_save overwrite the selected ls_mixname without asking;
        /// the string's content is not used.
        /// </summary>
        private void bt_save_Click(Object sender, EventArgs EventArgs)
        {
            Mix_save("aaa");

        }

        /// <summary>
        /// as_name empty means save-as, which always asks for a name; non-empty means save.
        /// </summary>
        private void Mix_save(string as_name)
        {
            string ls_sql = string.Empty;
            string ls_syntax = string.Empty;
            string ls_name = string.Empty;
            string ldw_data = string.Empty;
            int ai_row = 0;
            

            bool ii_flag = false;
            //验证之后才生成
            ls_syntax = g.xapi.replace(txtSyntax.Text.Trim(), "'", "\""); //sql推荐使用双引号
            //DataGrid条件在前面获得
            ai_row = dw_1.FindRow("(code<>'')", 1, dw_1.RowCount);
            if (ls_syntax == string.Empty || ls_syntax.Length < 1 || ai_row < 1)
            {
                MsgBox.Show("条件窗口为空或未验证公式,无法保存！");
            }
            else
            {
                ldw_data = g.xjson.to_string(dw_1.ExportJson(1, dw_1.RowCount, "", ""));
                if (as_name == string.Empty)//非另存为
                    as_name = "";
                //a.保存的是 co.xxx类的复杂条件
                if (as_name != "" && ls_mixname != string.Empty)
                {
                    ls_name = ls_mixname;
                    ii_flag = true; //已经存在该名字的查询条件,更新

                }
                else//b.没有保存记录 选择另存为
                {
                    System.Runtime.Remoting.ObjectHandle ohandle = null;
                    // The input dialog is created by type name and gets its prompt in Tag, and the
                    // entered name comes back in Tag. Cancel, a name under two characters, or any
                    // exception ends the save.
                    ohandle = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_basic_input");
                    System.Windows.Forms.Form window = null;
                    try
                    {
                        window = (System.Windows.Forms.Form)ohandle.Unwrap();
                        window.Text = "";
                        window.Tag = "输入要保存的查询条件名,回车返回";
                        DialogResult dialogresult = window.ShowDialog();
                        if (dialogresult != DialogResult.OK)
                            return;

                        ls_name = window.Tag as string;

                        if (ls_name == string.Empty || ls_name.Length < 2)
                        {
                            MsgBox.Show("输入名字太短,无法保存！");
                            return;
                        }
                    }
                    catch
                    {
                        return;
                    }
                }

                if (ls_name != string.Empty || ls_name.Length > 2)
                {
                    //比如是否已经保存了该类型
                    if (listdata != null && listdata.Count > 0 && as_name == "")
                    {
                        foreach (xdic ls_row in listdata)
                        {
                            if (ls_name == ForestJson.GetItemString(ls_row, "name"))
                            {
                                if (System.Windows.Forms.MessageBox.Show("己经存在该名字的查询条件,是否覆盖？", "提示",
                                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question,
                                    System.Windows.Forms.MessageBoxDefaultButton.Button1) != System.Windows.Forms.DialogResult.Yes)
                                    return;
                                ii_flag = true; //已经存在该名字的查询条件,更新
                                break;
                            }
                        }
                    }

                    // One row is written for each system_config row with code 'MS', with now() as
                    // the modify time. Every text argument is escaped with sql_str.
                    ls_sql = string.Format(@"replace into dw_config(winid,dwid,type,name,dwdata,dwsql,moditime)
					select
						'{0}' as winid,
						'{1}' as dwid,
						'mixquery' as type,
						'{2}' as name,
						'{3}' as dwdata,
						'{4}' as dwsql,
						now() as moditime
					from system_config where code='MS';", sql_str(ls_window), sql_str(ls_dwobject), sql_str(ls_name), sql_str(ldw_data), sql_str(ls_syntax));


                    if (!Program.zg.ExecuteSQLTransaction(ls_sql))
                    {
                        MsgBox.ShowError("保存查询条件失败！" + zg.ErrorMessage);
                        return;
                    }
                    else
                    {
                        // After the database write succeeds, the local copies are brought up to
                        // date. An existing name updates its listdata entry and its dropdown row;
                        // a new name is appended to both.
                        if (ii_flag == true)//更新数据集
                        {
                            //a.更新datalist
                            foreach (xdic ls_row in listdata)
                            {
                                if (ls_name == ForestJson.GetItemString(ls_row, "name"))
                                {
                                    ForestJson.SetItem(ls_row, "dwdata", ldw_data);
                                    ForestJson.SetItem(ls_row, "dwsql", ls_syntax);
                                    break;
                                }
                            }
                            //b.更新dw2
                            ai_row = idwc_mixquery.FindRow("name='" + ls_name + "'", 1, idwc_mixquery.RowCount);
                            if (ai_row > 0)
                            {
                                idwc_mixquery.SetItemString(ai_row, "dwdata", ldw_data);
                                idwc_mixquery.SetItemString(ai_row, "dwsql", ls_syntax);
                            }
                        }
                        else//插入数据集
                        {
                            //a.更新datalist
                            ai_row = idwc_mixquery.InsertRow(0);
                            idwc_mixquery.SetItemString(ai_row, "name", ls_name);
                            idwc_mixquery.SetItemString(ai_row, "dwdata", ldw_data);
                            idwc_mixquery.SetItemString(ai_row, "dwsql", ls_syntax);

                            var row_list = new xdic();
                            row_list.Add("name", ls_name);
                            row_list.Add("dwdata", ldw_data);
                            row_list.Add("dwsql", ls_syntax);
                            listdata.Add(row_list);
                        }
                        MsgBox.Show("保存查询条件成功！");
                    }
                }
            }

        }

        /// <summary>
        /// Empty marker: Mix_save always prompts for a name.
        /// </summary>
        private void bt_saveas_Click(Object sender, EventArgs e)
        {
            Mix_save("");
        }

        /// <summary>
        /// Deletes the saved condition named by ls_mixname, which is set by choosing it in dw_2.
        /// </summary>
        private void bt_delete_Click(Object sender, EventArgs e)
        {
            string ls_sql = string.Empty;
            int ai_row = 0;
            if (ls_mixname == string.Empty || ls_mixname == "")
            {
                MsgBox.Show("没有选择可删除的查询条件！！！");
                return;
            }
            if (System.Windows.Forms.MessageBox.Show("是否要删除名称为 " + ls_mixname + " 的查询条件？", "提示",
                                                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question,
                                                    System.Windows.Forms.MessageBoxDefaultButton.Button1) != System.Windows.Forms.DialogResult.Yes)
                return;
            // Matches on window, object and name.
            ls_sql = string.Format(@"delete from DW_CONFIG where winid='{0}' and dwid='{1}' and name='{2}'",
                                                                  sql_str(ls_window), sql_str(ls_dwobject), sql_str(ls_mixname));
            if (!Program.zg.ExecuteSQLTransaction(ls_sql))
            {
                MsgBox.ShowError("删除查询条件失败！" + zg.ErrorMessage);
                return;
            }
            else
            {
                if (listdata != null && listdata.Count > 0)
                {
                    // The listdata entry is found by name, but the dropdown row removed is the
                    // child's current row.
                    ai_row = listdata.FindIndex(row => ForestJson.GetItemString(row, "name") == ls_mixname);//找到下标

                    if (ai_row >= 0)
                        listdata.RemoveAt(ai_row);

                    idwc_mixquery.DeleteRow(idwc_mixquery.CurrentRow);

                    ls_mixname = "";
                }
                MsgBox.Show("删除成功！");

                // After a delete, dw_1 is emptied completely and the condition text is cleared.
                dw_1.SetRedrawOff();
                dw_1.Reset();
                dw_1.SetRedrawOn();
                txtSyntax.Text = "";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout: dw_2 is a one-line strip at the top with save, save-as and delete beside it.
        /// dw_1 is the condition grid below it, with add, verify and delete on the right. txtSyntax
        /// sits under the grid, next to confirm and cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(w_basic_mixquery));
            this.cmdQuery = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.txtSyntax = new System.Windows.Forms.TextBox();
            this.cmbAdd = new System.Windows.Forms.Button();
            this.dw_1 = new n_dwobject();
            this.cmbDelete = new System.Windows.Forms.Button();
            this.cmbCheck = new System.Windows.Forms.Button();
            this.dw_2 = new n_dwobject();
            this.bt_save = new System.Windows.Forms.Button();
            this.bt_saveas = new System.Windows.Forms.Button();
            this.bt_delete = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cmdQuery
            // 
            this.cmdQuery.Location = new System.Drawing.Point(462, 217);
            this.cmdQuery.Name = "cmdQuery";
            this.cmdQuery.Size = new System.Drawing.Size(75, 23);
            this.cmdQuery.TabIndex = 1;
            this.cmdQuery.Text = "(&Y)确定";
            this.cmdQuery.UseVisualStyleBackColor = true;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(462, 258);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 5;
            this.cmdCancel.Text = "(&Q)取消";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // txtSyntax
            // 
            this.txtSyntax.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSyntax.Location = new System.Drawing.Point(8, 183);
            this.txtSyntax.Multiline = true;
            this.txtSyntax.Name = "txtSyntax";
            this.txtSyntax.Size = new System.Drawing.Size(445, 129);
            this.txtSyntax.TabIndex = 6;
            // 
            // cmbAdd
            // 
            this.cmbAdd.Location = new System.Drawing.Point(462, 88);
            this.cmbAdd.Name = "cmbAdd";
            this.cmbAdd.Size = new System.Drawing.Size(75, 23);
            this.cmbAdd.TabIndex = 7;
            this.cmbAdd.Text = "(&A)添加";
            this.cmbAdd.UseVisualStyleBackColor = true;
            // 
            // dw_1
            // 
            this.dw_1.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.Box;
            this.dw_1.ColumnObjectList = ",,";
            this.dw_1.config = null;
            this.dw_1.DataWindowObject = "";
            this.dw_1.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_1.Icon")));
            this.dw_1.il_CurrentRow = 0;
            this.dw_1.is_QueryType = null;
            this.dw_1.is_sql = "";
            this.dw_1.is_Style = null;
            this.dw_1.is_UpdateStatus = "null";
            this.dw_1.is_UpdateTable = "";
            this.dw_1.LibraryList = "";
            this.dw_1.Location = new System.Drawing.Point(8, 46);
            this.dw_1.Name = "dw_1";
            this.dw_1.ObjectList = null;
            this.dw_1.proc = "";
            this.dw_1.ReadOnly = "";
            this.dw_1.ScrollBars = (Sybase.DataWindow.DataWindowScrollBars)4;
            this.dw_1.Size = new System.Drawing.Size(445, 133);
            this.dw_1.TabIndex = 8;
            this.dw_1.Text = "dw_1";
            // 
            // cmbDelete
            // 
            this.cmbDelete.Location = new System.Drawing.Point(462, 148);
            this.cmbDelete.Name = "cmbDelete";
            this.cmbDelete.Size = new System.Drawing.Size(75, 23);
            this.cmbDelete.TabIndex = 9;
            this.cmbDelete.Text = "(&D)删除";
            this.cmbDelete.UseVisualStyleBackColor = true;
            // 
            // cmbCheck
            // 
            this.cmbCheck.Location = new System.Drawing.Point(462, 118);
            this.cmbCheck.Name = "cmbCheck";
            this.cmbCheck.Size = new System.Drawing.Size(75, 23);
            this.cmbCheck.TabIndex = 10;
            this.cmbCheck.Text = "(&Y)验证";
            this.cmbCheck.UseVisualStyleBackColor = true;
            // 
            // dw_2
            // 
            this.dw_2.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.Box;
            this.dw_2.ColumnObjectList = ",,";
            this.dw_2.config = null;
            this.dw_2.DataWindowObject = "";
            this.dw_2.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_2.Icon")));
            this.dw_2.il_CurrentRow = 0;
            this.dw_2.is_QueryType = null;
            this.dw_2.is_sql = "";
            this.dw_2.is_Style = null;
            this.dw_2.is_UpdateStatus = "null";
            this.dw_2.is_UpdateTable = "";
            this.dw_2.LibraryList = "";
            this.dw_2.Location = new System.Drawing.Point(8, 14);
            this.dw_2.Name = "dw_2";
            this.dw_2.ObjectList = null;
            this.dw_2.proc = "";
            this.dw_2.ReadOnly = "";
            this.dw_2.Size = new System.Drawing.Size(255, 23);
            this.dw_2.TabIndex = 11;
            this.dw_2.Text = "dw_2";
            // 
            // bt_save
            // 
            this.bt_save.Location = new System.Drawing.Point(279, 13);
            this.bt_save.Name = "bt_save";
            this.bt_save.Size = new System.Drawing.Size(75, 23);
            this.bt_save.TabIndex = 12;
            this.bt_save.Text = "保存";
            this.bt_save.UseVisualStyleBackColor = true;
            // 
            // bt_saveas
            // 
            this.bt_saveas.Location = new System.Drawing.Point(376, 13);
            this.bt_saveas.Name = "bt_saveas";
            this.bt_saveas.Size = new System.Drawing.Size(75, 23);
            this.bt_saveas.TabIndex = 13;
            this.bt_saveas.Text = "另存为";
            this.bt_saveas.UseVisualStyleBackColor = true;
            // 
            // bt_delete
            // 
            this.bt_delete.Location = new System.Drawing.Point(462, 14);
            this.bt_delete.Name = "bt_delete";
            this.bt_delete.Size = new System.Drawing.Size(75, 23);
            this.bt_delete.TabIndex = 14;
            this.bt_delete.Text = "删除";
            this.bt_delete.UseVisualStyleBackColor = true;
            // 
            // w_basic_mixquery
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(548, 329);
            this.Controls.Add(this.bt_delete);
            this.Controls.Add(this.bt_saveas);
            this.Controls.Add(this.bt_save);
            this.Controls.Add(this.dw_2);
            this.Controls.Add(this.cmbCheck);
            this.Controls.Add(this.cmbDelete);
            this.Controls.Add(this.dw_1);
            this.Controls.Add(this.cmbAdd);
            this.Controls.Add(this.txtSyntax);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdQuery);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "w_basic_mixquery";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "混查窗口";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
