/*
 * A window for keeping integral (points) rules per organ and commodity sort. dw_tree lists organs
 * from dw_shop_all, and dw_report holds rule rows, filtered to the organ whose code is focused in
 * dw_tree. OnLoad fills both lists from their SQL. After that, each focus change in dw_tree
 * refilters dw_report. The button panel built in SetFormLayout sends its clicks to
 * RightMenuClicked, which either adds rule rows for sorts the organ has no rule for yet or copies
 * another organ's rules onto the current one. The shared IsAppEvent flag tells the focus handler
 * that OnLoad already owns redraw state.
 */
using System;

using System.Windows.Forms;
using System.ComponentModel;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Summary description for w_vip_integral_set
	/// </summary>
	internal class w_vip_integral_set : w_basic_list
	{
        /// <summary>
        /// Adds the save and filter menu items to the inherited list and makes "sort" the key
        /// column of the rule rows.
        /// </summary>
        public w_vip_integral_set()
		{
			/******************************************************
			* On this Line you can add another MenuItem Definition*
			******************************************************/
			is_MenuItems += ",m_save,m_filter,";
            is_keycolumn = "sort";
		}

        /// <summary>
        /// Replaces the quick-search box with panel1, which holds the generated button group.
        /// dw_report is moved below the panel so the panel does not cover it.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = true;
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            this.panel1.BringToFront();
            // Each comma-separated caption becomes one button, and RightMenuClicked later reads
            // the caption back from the button's Tag. The second caption has no case there, so its
            // click goes to the base handler.
            GroupBox tmp_gb = CreateHButton("自动检索新类别,批量设置,继承规则", 10, 0);
            tmp_gb.Parent = panel1;
            tmp_gb.Left = 40;
            // Centres the button group vertically inside panel1.
            tmp_gb.Top = (panel1.Height - tmp_gb.Height) / 2;
            tmp_gb.Name = "gbx4";
            tmp_gb.Text = "";
            tmp_gb.Width = 1200;
            this.dw_report.Top = this.panel1.Bottom + 5;
            
        }

        /// <summary>
        /// Loads organs and rules with redraw turned off, and sets IsAppEvent so the focus handler
        /// called at the end leaves redraw alone. The finally block clears the flag and restores
        /// redraw even if loading throws.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            string ls_filter = string.Empty;
            string ls_result = string.Empty;
            int ll_row = 0;
            base.OnLoad(e);
            try
            {
                IsAppEvent = true;
                this.dw_report.SetRedrawOff();
                this.dw_tree.SetRedrawOff();

                this.dw_tree.Reset();

                // Appends an extra entry to the drop-down list of the sort column, using the same
                // text for its code and its name.
                Sybase.DataWindow.DataWindowChild ldwc_Child = dw_report.GetChild("sort");
                ll_row = ldwc_Child.InsertRow(0);
                ldwc_Child.SetItemString(ll_row, "code", "特价商品");
                ldwc_Child.SetItemString(ll_row, "name", "特价商品");

                ls_result = zg.GetSQLResult(dw_tree.is_sql);
                // The query result is tab-separated text, so it is imported with the Tab format.
                // The tree is then sorted by code so that organs appear in code order.
                this.dw_tree.ImportString(ls_result, Sybase.DataWindow.FileSaveAsType.Tab);

                dw_tree.SetSort("code A");
                dw_tree.Sort();

                ls_result = zg.GetSQLResult(dw_report.is_sql);
                if (ls_result != string.Empty)
                    this.dw_report.ImportString(ls_result, Sybase.DataWindow.FileSaveAsType.Tab);
                // Marks the freshly imported rows as unchanged, so a later save does not treat
                // loaded data as edits.
                dw_report.ResetUpdateStatus();
                dw_tree.ResetUpdateStatus();
                if (dw_report.RowCount > 0)
                {
                    // Filters dw_report to the first tree row at start-up. This only runs when
                    // rules exist, so with no rules the report stays unfiltered.
                    Sybase.DataWindow.RowFocusChangedEventArgs tmp_event = new Sybase.DataWindow.RowFocusChangedEventArgs(1);
                    this.dw_tree_RowFocusChanged(this.dw_tree, tmp_event);
                }
            }
            catch (Exception e1)
            {
                MsgBox.ShowError(e1.Message);
            }
            finally
            {
                IsAppEvent = false;
                dw_report.Visible = true;
                dw_report.BringToFront();
                this.dw_report.SetRedrawOn();
                this.dw_tree.SetRedrawOn();
            }

        }

        /// <summary>
        /// Binds the two DataWindow objects and the query window name. When CenterID is set, the
        /// query filter is limited to the current organ's branch.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_query_window = "dw_vip_integral_set_query";
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject =  "dw_vip_integral_set";
            dw_tree.DataWindowObject = "dw_shop_all";
            DataWindowClearDate = "NO";

            if (CenterID != string.Empty)
                QueryFilter = string.Format ("depart:branch_id='{0}'", SYS.organ_code);

        }

        /// <summary>
        /// Reuses the first row whose sort is null or empty instead of adding a second blank row.
        /// Only a truly new row is prefilled with the code of the focused organ, and only when that
        /// tree row is valid and its code is not null.
        /// </summary>
        public override bool ue_addtive()
        {
            int il_row = 0;
            string ls_filter = string.Empty;
            ls_filter = "isnull(sort) or sort=''";
            il_row = dw_report.FindRow(ls_filter, 1, dw_report.RowCount);
            if (!(il_row > 0))
            {
                il_row = dw_report.InsertRow(0);
                if (dw_tree.il_CurrentRow > 0 && dw_tree.il_CurrentRow <= dw_tree.RowCount && !dw_tree.IsItemNull(dw_tree.il_CurrentRow, "code"))
                    dw_report.SetItemString(il_row, "organ", dw_tree.GetItemString(dw_tree.il_CurrentRow, "code"));
            }
            dw_report.ScrollToRow(il_row);
            dw_report.SetColumn("sort");
            return true;
        }

        /// <summary>
        /// Drops the query menu item, because searching is done through the button panel instead.
        /// </summary>
        public override bool ue_RemoveMenu()
        {
            RemoveMenu(",m_query,");
            return true;
        }

        /// <summary>
        /// Turns the focused tree row's code into a filter on the organ column. For example, code
        /// "0101" gives organ='0101'.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ls_sort = string.Empty;
            string ls_name = string.Empty;
            string ls_title = string.Empty;
            string ls_filter = string.Empty;
            try
            {
                // The finally block still runs after these early returns, so SetFilter then
                // receives ls_filter as it stands, which is the empty string.
                if (this.dw_tree.RowCount < 1 ) return;
                if (e.RowNumber < 1) return;
                ls_sort = this.dw_tree.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_tree.GetItemString(e.RowNumber, "code");
               
                ls_filter = string.Format ("organ='{0}'", ls_sort);
            }
            catch
            {
            }
            finally
            {
                // During OnLoad redraw is already off and is restored there, so it is toggled here
                // only for user-driven focus changes.
                if (!IsAppEvent)
                    dw_report.SetRedrawOff();
                dw_report.SetFilter(ls_filter);
                dw_report.Filter();
                if (!IsAppEvent)
                    dw_report.SetRedrawOn();
            }
        }

        public override void dw_report_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            base.dw_report_ItemChanged(sender, e);
            // Turns on saving for every accepted edit. Rejected values leave the save menu as it
            // is.
            if (e.Action != Sybase.DataWindow.ItemChangedAction.RejectDataValue)
            {
                this.ue_setMenu("m_save", "enabled", "true");
            }
        }

        /// <summary>
        /// The base refresh runs first, then the report is made editable again.
        /// </summary>
        public override bool ue_refresh()
        {
            bool tmp_r = base.ue_refresh();
            this.dw_report.SetRedrawOff();
            dw_report.Modify("DataWindow.ReadOnly='no'");
            dw_report.SetRedrawOn();
            return tmp_r;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal. For example, a'b
        /// becomes a''b, and null is returned unchanged.
        /// </summary>
        private static string SqlValue(string value)
        {
            if (value == null) return value;
            return value.Replace("'", "''");
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_window = string.Empty;
            string ls_sql = string.Empty;
            string ls_sortID = string.Empty;
            string ls_sortNO = string.Empty;
            string ls_result = string.Empty;
            string ls_str = string.Empty;
            string openarg = string.Empty;
            bool lb_new = false;
            double ll_salerate = 0;
            double ll_integral = -1;
            string ls_inputID = string.Empty;
            string ls_inputName = string.Empty;
            string ls_sort = string.Empty;
            string ls_to = string.Empty;
            string ls_category = string.Empty;
            string ls_categoryold = string.Empty;
            string ll_cnt = string.Empty;
            g.xdic tmp_pm = null;
            int ll_row = 0;
            int ll_length = 0;
            Button tmp_b = null;
            // The button caption stored in Tag picks the action. Any other sender leaves ls_window
            // empty and goes to the default case.
            if (sender is Button)
            {
                tmp_b = sender as Button;
                ls_window = tmp_b.Tag.ToString();
            }
            switch (ls_window)
            {
                // The focused organ needs a non-empty code, and pending edits must save
                // successfully before new rows are generated.
                case "自动检索新类别":
                    if (this.dw_tree.RowCount == 0) return;
                    if (dw_tree.il_CurrentRow < 1 || dw_tree.il_CurrentRow > dw_tree.RowCount) return;
                    ls_sortID = this.dw_tree.IsItemNull(this.dw_tree.il_CurrentRow, "code") ? string.Empty : dw_tree.GetItemString(this.dw_tree.il_CurrentRow, "code");
                    if (ls_sortID == string.Empty) return;
                    lb_new = this.ue_save();
                    if (!lb_new) return;
                    ll_cnt = WindowName + ";" + is_query_window;
                    // Reuses the parameters of an earlier query for this window when there are
                    // any. Otherwise the default length is taken from the sort configuration
                    // string, up to its first comma, so "4,6" gives length "4". If there is no
                    // comma, or the comma comes first, no defaults are passed.
                    tmp_pm = QueryInfo[ll_cnt] as g.xdic;
                    if (tmp_pm == null)
                    {
                        ls_category = GetWindowConfig("w_sys_sort_set", "sort_fj", "message", "");
                        ll_row = ls_category.IndexOf(',');
                        if (ll_row > 0)
                            tmp_pm = new g.xdic(new object[] { "length", ls_category.Substring(0, ll_row), "integral_line", 1, "integral", 1 });
                    }
                    g.xdic tmp_query = ue_open_query(is_query_window, null, tmp_pm);
                    if (tmp_query == null) return;
                    ls_sort = tmp_query.GetString("sort");
                    ll_length = tmp_query.GetInt32("length");
                    ll_salerate = tmp_query.GetInt32("integral_line");
                    // The integral defaults to -1 when the dialog returns none, and any negative
                    // value becomes 1.
                    if (tmp_query.ContainsKey("integral"))
                        ll_integral = tmp_query.GetInt32("integral");
                    if (ll_integral < 0)
                        ll_integral = 1;
                    this.dw_report.SetRedrawOff();
                    // Selects sorts whose code starts with the chosen prefix and that have no rule
                    // for this organ yet, each with the entered integral values and an empty note.
                    // A length above zero limits code length, so 4 keeps codes of up to four
                    // characters, and 0 falls back to 20.
                    ls_sql = string.Format("SELECT \r\n\t\t\t'{0}' as organ,\r\n\t\t\tcomm_sort.code as sort,\r\n\t\t {1} as integral_line,\r\n\t\t {2} as integral,\r\n\t\t '' as notes,\r\n\t\t '正常' as state\r\n\tFROM comm_sort where code like '{3}%' and  code not in (select sort from vip_integral_set where vip_integral_set.organ='{0}') and length(code)<=(case when {4}>0 then {4} else 20 end)",
                        SqlValue(ls_sortID), ll_salerate, ll_integral, SqlValue(ls_sort), ll_length);
                    ls_result = zg.GetSQLResult(ls_sql);
                    // A result shorter than three characters is treated as no rows, so nothing is
                    // imported and save stays off.
                    if (!(ls_result.Length < 3))
                    {
                        dw_report.ImportString(ls_result, Sybase.DataWindow.FileSaveAsType.Tab);
                        this.ue_setMenu("m_save", "enabled", "true");
                    }
                    dw_report.ScrollToRow(dw_report.RowCount);
                    dw_report.SetRedrawOn();
                    return;
                // Copies the rules of another organ chosen in a dialog onto the focused organ,
                // after pending edits save successfully.
                case "继承规则":
                    if (dw_tree.il_CurrentRow < 1 || dw_tree.il_CurrentRow > dw_tree.RowCount) return;
                    ls_inputID = this.dw_tree.IsItemNull(this.dw_tree.il_CurrentRow, "code") ? string.Empty : dw_tree.GetItemString(this.dw_tree.il_CurrentRow, "code");
                    if (ls_inputID == string.Empty) return;
                    lb_new = this.ue_save();
                    if (!lb_new) return;
                    ls_inputName = dw_tree.IsItemNull(dw_tree.il_CurrentRow, "name") ? string.Empty : dw_tree.GetItemString(dw_tree.il_CurrentRow, "name");
                    w_basic_inherit tmp_inherit = new w_basic_inherit();
                    tmp_inherit.is_Library = is_LibraryList;
                    tmp_inherit.is_target = "[" + ls_inputID + "]" + ls_inputName;
                    ls_str = ls_inputID;
                    // Builds the dialog's choice list with one line per other organ: the code, a
                    // tab, then "[code]name". The current organ and organs with empty codes are
                    // skipped.
                    for (int ll_i = 1; ll_i <= dw_tree.RowCount; ll_i++)
                    {
                        ls_inputID = dw_tree.IsItemNull(ll_i, "code") ? string.Empty : dw_tree.GetItemString(ll_i, "code");
                        if (ls_inputID == string.Empty || ls_inputID == ls_str) continue;
                        ls_inputName = dw_tree.IsItemNull(ll_i, "name") ? string.Empty : dw_tree.GetItemString(ll_i, "name");
                        ls_result = ls_result + ls_inputID + "\t[" + ls_inputID + "]" + ls_inputName + "\r\n";
                    }
                    if (ls_result == string.Empty) return;
                    tmp_inherit.is_data = ls_result;
                    if (!(tmp_inherit.ShowDialog() == DialogResult.OK)) return;
                    if (tmp_inherit.Tag == null) return;
                    ls_to = tmp_inherit.Tag.ToString();
                    if (ls_to == ls_str)
                    {
                        MsgBox.Show("源与目标不能相同!");
                        return;
                    }
                    // Adds a condition for the chosen organ to the report's own SQL, so the chosen
                    // organ's rules are fetched with the same columns.
                    ls_sql = base_function.gf_add_where (this.dw_report.is_sql, string.Format (" and vip_integral_set.organ='{0}' ", SqlValue(ls_to)));
                    this.dw_report.SetRedrawOff();
                    // Deletes from the last row down, so that indexes not yet visited stay valid
                    // while rows are removed.
                    for(int ll_d=dw_report.RowCount;ll_d>0;ll_d--)
                    {
                        dw_report.DeleteRow(ll_d);
                    }
                    ls_result = zg.GetSQLResult(ls_sql);
                    dw_report.ImportString(ls_result, Sybase.DataWindow.FileSaveAsType.Tab);
                    // Rewrites the organ of every imported row to the current organ, which turns
                    // the copied rules into new rules for it. Saving is then turned on so they can
                    // be stored.
                    for (int ll_s = dw_report.RowCount; ll_s > 0; ll_s--)
                    {
                        dw_report.SetItemString(ll_s, "organ", ls_str);
                    }
                    dw_report.SetRedrawOn();
                    this.ue_setMenu("m_save", "enabled", "true");
                    return;

                default:
                    ;
                    break;
            }
            base.RightMenuClicked(sender, e);
        }

        /// <summary>
        /// Opens the shared filter dialog with this window's stored filter state and the report's
        /// columns.
        /// </summary>
        public override bool ue_filter()
        {
            string ls_open = string.Empty;
            if (this.dw_report.LibraryList == string.Empty || this.dw_report.DataWindowObject == string.Empty) return false;
            ls_open = FilterInfo.GetString(WindowName);

            var ldw_old = dw_report.dwColumn;
            System.Runtime.Remoting.ObjectHandle tmp_o = null;
            w_basic_filter tmp_w = null;
            tmp_o = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_basic_filter");
            tmp_w = (w_basic_filter)tmp_o.Unwrap();
            tmp_w.datainfo = ls_open;
            // When the seventh column is "length", it is made visible before the column list is
            // passed to the dialog, so it can also be filtered on.
            if (ldw_old.Count >= 7 && ldw_old[6].ColumnName == "length")
                ldw_old[6].Visible = true;
            tmp_w.Tag = ldw_old;
            DialogResult ls_dr = tmp_w.ShowDialog();
            // Cancelling clears the stored filter state for this window. After OK, the dialog's
            // Tag holds the filter expression and datainfo holds the state to remember.
            if (ls_dr != DialogResult.OK) { ForestJson.SetItem(FilterInfo, WindowName, ""); return false; }
            if (tmp_w.Tag == null) return false;
            ls_open = tmp_w.datainfo;
            ForestJson.SetItem(FilterInfo, WindowName, ls_open);
            string ls_filter = tmp_w.Tag.ToString();
            if (ls_filter != string.Empty)
            {
                try
                {
                    dw_report.SetRedrawOff();
                    dw_report.SetFilter(ls_filter);
                    dw_report.Filter();                   
                }
                catch (Exception e)
                {
                    MsgBox.Show("语法错误:" + e.Message);
                    return false;
                }
                finally
                {
                    dw_report.SetRedrawOn();
                }
            }
            return true;
        }

        /// <summary>
        /// Exports the report list, passing null and an empty string for the optional arguments.
        /// </summary>
        public override bool ue_savexls()
        {
            return ue_savexls(dw_report, null, "");
        }

	}
}
