/*
 * Edits per-store category commission rules in percent_sort_set, keyed by organ and sort. The
 * whole table is loaded into dw_report once at form load, and focusing a store in dw_tree only
 * filters those rows by organ. One button appends rule rows for categories that have none yet,
 * using values from a query dialog; another replaces the focused store's rows with copies of
 * another store's rules. In both cases the form saves first, and the new rows reach the database
 * only on a later save.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Speech.Synthesis;

using g;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 门店系列分类提成设置
    /// </summary>
    internal class w_percent_sort_set : w_basic_list
    {
        public w_percent_sort_set()
        {
            this.is_MenuItems += ",m_save,";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = true;
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            this.panel1.BringToFront();
            // Button captions come from this comma-separated list; RightMenuClicked handles
            // 自动检索新类别 and 继承规则, and any other tag goes to the base handler.
            System.Windows.Forms.GroupBox aa = CreateHButton("自动检索新类别,批量设置,继承规则", 10, 0);
            aa.Parent = this.panel1;
            aa.Left = 40;
            aa.Top = (this.panel1.Height - aa.Height) / 2;
            aa.Name = "gbx4";
            aa.Text = "";
            aa.Width = 1200;
            this.dw_report.Top = panel1.Bottom + 5;
        }
        protected override void OnLoad(EventArgs e)
        {
            string s = string.Empty;
            string s2 = string.Empty;
            // Both grids are loaded here with redraw off; IsAppEvent stays true until finally, so
            // the focus handler leaves redraw alone.
            base.OnLoad(e);
            try
            {
                this.IsAppEvent = true;
                this.dw_report.SetRedrawOff();
                this.dw_tree.SetRedrawOff();
                this.dw_tree.Reset();
                s2 = zg.GetSQLResult(this.dw_tree.is_sql);
                this.dw_tree.ImportString(s2, Sybase.DataWindow.FileSaveAsType.Sql);
                s2 = zg.GetSQLResult(this.dw_report.is_sql);
                if (s2 != string.Empty)
                    this.dw_report.ImportString(s2, Sybase.DataWindow.FileSaveAsType.Sql);
                this.dw_report.ResetUpdateStatus();
                this.dw_tree.ResetUpdateStatus();
                // The first store's filter is applied only when the report has rows; an empty
                // report is left unfiltered.
                if (this.dw_report.RowCount > 0)
                {
                    Sybase.DataWindow.RowFocusChangedEventArgs re = new Sybase.DataWindow.RowFocusChangedEventArgs(1);
                    this.dw_tree_RowFocusChanged(this.dw_tree, re);
                }
            }
            catch (System.Exception ex)
            {
                // Load errors are shown to the user, and the form stays open with whatever was
                // imported.
                MsgBox.ShowError(ex.Message);
            }
            finally
            {
                this.IsAppEvent = false;
                this.dw_report.Visible = true;
                this.dw_report.BringToFront();
                this.dw_report.SetRedrawOn();
                this.dw_tree.SetRedrawOn();
            }
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_query_window = "dw_percent_sort_set_query";
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_percent_sort_set";
            // Rows are identified by the pair organ plus sort, one rule per store and category.
            this.is_keycolumn = "organ,sort"; //设置复合主键..
            this.dw_tree.DataWindowObject = "dw_shop_all";
            this.DataWindowClearDate = "NO";
            if (this.CenterID != string.Empty) this.QueryFilter = string.Format("depart:branch_id='{0}'", SYS.organ_code);
        }
        public override bool ue_RemoveMenu()
        {
            //移除不需要的
            this.RemoveMenu(",m_query,");
            return true;
        }
        /// <summary>
        /// Filters the rows already loaded to the focused store; nothing is fetched from the
        /// database. The finally block runs even after the early returns or a swallowed exception,
        /// so the filter is reset in every case, with an empty expression when no store code was
        /// read.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ll_row = string.Empty;
            string ls_organ = string.Empty;
            string ls_sql = string.Empty;
            string ls_str = string.Empty;
            string ls_filter = string.Empty;
            try
            {
                if (this.dw_tree.RowCount <= 0) return;
                if (e.RowNumber <= 0) return;
                ls_organ = dw_tree.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_tree.GetItemString(e.RowNumber, "code");
                ls_filter = string.Format("organ='{0}'", ls_organ);
            }
            catch {
            }
            finally
            {
                // Redraw is toggled only outside OnLoad, which manages it itself.
                if (!this.IsAppEvent) this.dw_report.SetRedrawOff();
                this.dw_report.SetFilter(ls_filter);
                this.dw_report.Filter();
                if (!this.IsAppEvent) this.dw_report.SetRedrawOn();
            }
        }
        public override void dw_report_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            base.dw_report_ItemChanged(sender, e);
            if (e.Action != Sybase.DataWindow.ItemChangedAction.Reject)
            {
                this.ue_setMenu("m_save", "enabled", "true");
            }
        }
        public override bool ue_refresh()
        {
            bool ret = base.ue_refresh();
            dw_report.SetRedrawOff();
            this.dw_report.Modify("DataWindow.ReadOnly='no'");
            dw_report.SetRedrawOn();
            return ret;
        }
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_flag = string.Empty;
            string ls_pfxsl = string.Empty;
            string ls_sql = string.Empty;
            string ls_str = string.Empty;
            string ls_organ = string.Empty;
            string ls_value = string.Empty;
            string target_organ = string.Empty;
            bool aa = false;
            double ln_integral_line = 0;
            double ln_integral = 0;
            string ls_outorgan = string.Empty;
            string ls_sort = string.Empty;
            string ls_data = string.Empty;
            xdic divs = new xdic();
            if (sender is System.Windows.Forms.Button)
            {
                System.Windows.Forms.Button aaa = sender as System.Windows.Forms.Button;
                ls_flag = aaa.Tag.ToString();
            }
            switch (ls_flag)
            {
                case "自动检索新类别":
                    //1.没有门店，则退出.
                    if (this.dw_tree.RowCount == 0) return;
                    if (this.dw_tree.il_CurrentRow <= 0 || this.dw_tree.il_CurrentRow > this.dw_tree.RowCount) return;
                    ls_organ = this.dw_tree.IsItemNull(this.dw_tree.il_CurrentRow, "code") ? string.Empty : this.dw_tree.GetItemString(this.dw_tree.il_CurrentRow, "code");
                    if (ls_organ == string.Empty) return;
                    // Pending edits are saved before rows are added; a failed save or a cancelled
                    // dialog stops the action.
                    aa = this.ue_save();
                    if (!aa) return;
                    // The dialog returns the category prefix and the two values applied to every
                    // new row.
                    divs = this.ue_open_query(this.is_query_window, "", null);
                    if (divs == null) return;
                    ls_sort = divs.GetString("sort");
                    ln_integral_line = DictionaryExtensions.GetDouble(divs, "integral_line");
                    ln_integral = DictionaryExtensions.GetDouble(divs, "integral");
                    this.dw_report.SetRedrawOff();
                    ls_sql = string.Format("SELECT \r\n" +
                                "\t\t\t'{0}' as organ,\r\n" +
                                "\t\t\tcomm_sort.code as sort,\r\n" +
                                "\t\t\t'类别提成设置' as bill_type,\r\n" +
                                "\t\t {1} as integral_line,\r\n" +
                                "\t\t {2} as integral,\r\n" +
                                "\t\t '' as notes,\r\n" +
                                "\t\t '正常' as state\r\n" +
                                "\tFROM comm_sort where code like '{3}%' and  code not in (select sort from percent_sort_set where percent_sort_set.organ='{0}' and bill_type='类别提成设置')",
                                SqlText(ls_organ), ln_integral_line, ln_integral, SqlText(ls_sort));
                    ls_str = zg.GetSQLResult(ls_sql);
                    // Very short results are treated as empty; otherwise the rows are appended and
                    // Save is enabled. The view scrolls to the last row either way.
                    if (ls_str.Length >= 3)
                    {
                        this.dw_report.ImportString(ls_str, Sybase.DataWindow.FileSaveAsType.Sql);
                        this.ue_setMenu("m_save", "enabled", "true");
                    }
                    this.dw_report.ScrollToRow(this.dw_report.RowCount);
                    this.dw_report.SetRedrawOn();
                    break;
                // The focused store is kept in ls_outorgan and shown as is_target. The choice list
                // holds every other store, one per line, as code, a tab, then [code]name; the
                // store picked is returned in Tag as target_organ, and its rules are read.
                case "继承规则":
                    if (this.dw_tree.il_CurrentRow < 1 || this.dw_tree.il_CurrentRow > this.dw_tree.RowCount) return;
                    ls_organ = this.dw_tree.IsItemNull(this.dw_tree.il_CurrentRow, "code") ? string.Empty : this.dw_tree.GetItemString(this.dw_tree.il_CurrentRow, "code");
                    if (ls_organ == string.Empty) return;
                    if (!this.ue_save()) return;
                    ls_sort = this.dw_tree.IsItemNull(this.dw_tree.il_CurrentRow, "name") ? string.Empty : this.dw_tree.GetItemString(this.dw_tree.il_CurrentRow, "name");
                    w_basic_inherit di = new w_basic_inherit();
                    di.is_Library = this.is_LibraryList;
                    di.is_target = "[" + ls_organ + "]" + ls_sort;
                    ls_outorgan = ls_organ;
                    for (int li_row = 1; li_row <= this.dw_tree.RowCount; li_row++)
                    {
                        ls_organ = this.dw_tree.IsItemNull(li_row, "code") ? string.Empty : this.dw_tree.GetItemString(li_row, "code");
                        if (ls_organ == string.Empty || ls_organ == ls_outorgan) continue;
                        ls_sort = this.dw_tree.IsItemNull(li_row, "name") ? string.Empty : this.dw_tree.GetItemString(li_row, "name");
                        ls_data = ls_data + ls_organ + "\t[" + ls_organ + "]" + ls_sort + "\r\n";
                    }
                    // With no other store there is nothing to copy from.
                    if (ls_data == string.Empty) return;
                    di.is_data = ls_data;
                    if (di.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    if (di.Tag == null) return;
                    target_organ = di.Tag.ToString();
                    if (target_organ == ls_outorgan)
                    {
                        MsgBox.Show("源与目标不能相同!");
                        return;
                    }
                    ls_sql = base_function.gf_add_where(this.dw_report.is_sql, string.Format(" and percent_sort_set.organ='{0}' ", SqlText(target_organ)));
                    this.dw_report.SetRedrawOff();
                    // Deleting from the last row keeps the remaining row numbers valid. Only
                    // primary-buffer rows, which the organ filter limits to the focused store, are
                    // deleted, and the deletions reach the database on save.
                    for (int li_row = this.dw_report.RowCount; li_row > 0; li_row--)
                    {
                        this.dw_report.DeleteRow(li_row);
                    }
                    ls_str = zg.GetSQLResult(ls_sql);
                    this.dw_report.ImportString(ls_str, Sybase.DataWindow.FileSaveAsType.Sql);
                    // Each copied row is relabelled with the focused store's code, so on save the
                    // rows become that store's rules.
                    for (int li_row = this.dw_report.RowCount; li_row > 0; li_row--)
                    {
                        this.dw_report.SetItemString(li_row, "organ", ls_outorgan);
                    }
                    this.dw_report.SetRedrawOn();
                    this.ue_setMenu("m_save", "enabled", "true");
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside SQL string literals; null is returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
