/*
 * Runs a sales plan bill window on top of w_bill_adjust, with a master grid (plan_fath) and a
 * detail grid (plan_chi) that share the base bill workflow. The master row's type ("类别", "部门" or
 * "机构") decides how the detail code column edits and which table supplies each detail row's name.
 * ModifyChildStyle records that type in is_type, and dw_2_ItemChanged reads it later, so the type
 * must be set before detail codes are entered. Two refresh actions total sales from account joined
 * to commodity over the plan's month and write either actual figures or prior-period figures into
 * the detail rows whose code matches. Stopping a plan moves its end date to the day before its
 * start, and AddCondition turns query fields into SQL filters on plan_fath.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// A master/detail bill window whose detail rows are keyed by code and take their meaning from
    /// the master row's type.
    /// </summary>
    class w_bill_plansell:w_bill_adjust
    {
        /// <summary>
        /// The master type that was last applied. It is empty until ModifyChildStyle receives a
        /// non-empty type, and while it is empty dw_2_ItemChanged rejects every detail edit.
        /// </summary>
        public string is_type = string.Empty;

        public w_bill_plansell()
            : base()
        {
        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside a single-quoted SQL
        /// literal. Backslashes are doubled first so the quote step adds none that get doubled
        /// again; null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string as_value)
        {
            if (as_value == null) return as_value;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override void SetFormLayout()
        {
            // The base layout is built first, and the extra button panel is then placed over
            // splitContainer1's second panel.
            base.SetFormLayout();

            // The button text matches a case in RightMenuClicked, which dispatches on the sender's
            // Text, so a click runs the same refresh as the menu item with that title.
            Panel lp_panel = CreateHButtonPanel("刷新完成度", 3, 0);
            this.splitContainer1.Panel2.Controls.Add(lp_panel);
            lp_panel.BringToFront();
            lp_panel.Location = new System.Drawing.Point(10, 25);
        }

        /// <summary>
        /// Adds two entries to the base menu. Their titles must stay equal to the case labels in
        /// RightMenuClicked, because the handler matches on the menu item's text and not on its
        /// name.
        /// </summary>
        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            List<g.xdic> list = null;

            list = base.CreateMenuList(as_menu);
            g.xdic ldic = new g.xdic("name", "m_movetoacc", "title", "刷新完成度");
            list.Add(ldic);
            ldic = new g.xdic("name", "m_accepttoadjust", "title", "刷新同期销售");
            list.Add(ldic);

            return list;
        }

        public override bool ue_addtive()
        {
            string ls_date = string.Empty;

            // The end date is written only after the base add succeeds, so dw_1.il_CurrentRow
            // points at the new row.
            if (!base.ue_addtive()) return false;

            // A new plan starts with a far-future end date, so it stays open until ue_stop moves
            // the end date back.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", new DateTime(2099, 12, 31));

            return true;
        }

        /// <summary>
        /// 窗口初始化
        /// </summary>
        public override void ue_initializtion()
        {
            // These codes, procedure names and table names are set before base.ue_initializtion
            // runs, so they are already in place while it runs.
            is_bill_code = "bill_253";
            is_bill_type = "销售计划设置";
            // The title joins the organ code from its third character on with the first two
            // characters of the configured message. The organ code needs to be long enough, or
            // Substring throws.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_plansell_verify";
            is_cancel_proc = "up_plansell_rollback";
            // The leading and trailing commas keep the m_stop entry delimited when it is appended
            // to the existing list.
            is_MenuItems += ",m_stop,";
            this.DSTable = "plan_fath";
            this.FathTable = "plan_fath";
            this.DetailTable = "plan_chi";

            is_query_window = "dw_bill_plan_query";
            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_plan_fath";
            dw_2.DataWindowObject = "dw_bill_plan_chi";
            dw_3.DataWindowObject = "dw_bill_plan_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_plan_fath_tree";
            // The tree and the footer share dw_1's data, so they show the same master rows without
            // being retrieved separately.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            // Passing 0 to InsertRow appends one empty master row, so the window opens with a row
            // to edit.
            dw_1.InsertRow(0);
        }

        /// <summary>
        /// 可配置的主表ItemChanged事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int ll_row = 0;
            string ls_code = string.Empty;
                       
            base.dw_1_ItemChanged(sender, e);
            ll_row = dw_2.RowCount;
            // Only a change to the type is handled here. Every other column relies on the base
            // handler alone.
            switch (e.ColumnName)
            {
                case "type":

                    // A single detail row with an empty code counts as blank, so the type can
                    // still change while only that placeholder row exists.
                    if (ll_row == 1)
                    {
                        ls_code = dw_2.IsItemNull(1, "code") ? string.Empty : dw_2.GetItemString(1, "code");
                    }

                    // Codes already entered belong to the old type's lookup, so changing the type
                    // is refused once any detail row holds a code. With two or more rows the
                    // change is refused whatever their contents.
                    if (ll_row > 1 || (ll_row == 1 && ls_code != string.Empty))
                    {
                        MessageBox.Show("子表己经录入数据,请删除子表所有行后再修改!");
                        e.Action = ItemChangedAction.Reject;
                    }
                    else this.ModifyChildStyle(e.Data);
                    break;
            }
        }

        /// <summary>
        /// 焦点行变动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            string ls_type = string.Empty;
            
            // After the base handler moves the selection, the detail code column is restyled for
            // the new current master row, so its lookup follows the selected plan's type.
            base.dw_tree_RowFocusChanged(sender, e);
            if (dw_1.il_CurrentRow > 0)
            {
                ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
                ModifyChildStyle(ls_type);
            }
        }

        /// <summary>
        /// Reconfigures dw_2's code column for a plan type and stores the type in is_type. An empty
        /// type changes nothing and keeps the previous is_type.
        /// </summary>
        public void ModifyChildStyle(string ls_type)
        {
            string ls_dddw = string.Empty;
            string ls_value=string.Empty;
            string ls_find=string.Empty;

            if (ls_type == string.Empty) return;
            is_type = ls_type;
            // Each known type maps to a dropdown DataWindow. Any other non-empty type still
            // updates is_type, but the column falls back to a plain edit box.
            switch (ls_type)
            {
                case "类别":
                    ls_dddw = "d_dddw_comm_sorta";
                    break;
                case "部门":
                    ls_dddw = "d_dddw_depart_ms";
                    break;
                case "机构":
                    ls_dddw = "d_dddw_sys_organ";
                    break;
            }

            // Redraw stays off across the several Modify calls, so the grid is repainted once at
            // the end.
            dw_2.SetRedrawOff();
            if (ls_dddw != string.Empty)
            {
                // The dropdown shows name and stores code, which matches the code and name columns
                // that dw_2_ItemChanged fills.
                dw_2.Modify(string.Format("code.dddw.name='{0}'", ls_dddw));
                dw_2.Modify("code.dddw.displaycolumn=name");
                dw_2.Modify("code.dddw.datacolumn=code");
                dw_2.Modify("code.dddw.AutoRetrieve=yes");
                dw_2.Modify("code.dddw.allowedit=yes");

                // config is cleared before DataWindowChildLoadInfo is called for dw_2 with the
                // "server" and "yes" arguments.
                dw_2.config = null;
                this.DataWindowChildLoadInfo(null, dw_2, "", "server", "yes", "");
            }
            else
            {
                // An edit limit of 0 imposes no length limit. The settings are split on spaces and
                // applied one by one, and empty pieces are skipped.
                string[] lss_list = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');
                foreach (string item in lss_list)
                {
                    if (item == string.Empty) continue;

                    dw_2.Modify("code." + item);
                }
            }

            dw_2.SetRedrawOn();
        }

        /// <summary>
        /// 可配置的子表ItemChanged事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_id=string.Empty;
            string ls_sql=string.Empty;
            string ls_name=string.Empty;
            
            // A detail edit needs a current master row that has an id and a type. Each missing
            // condition rejects the edit before any column is handled.
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }

            ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            if (is_type == string.Empty)
            {
                MessageBox.Show("请先在主表中选择 对象类型!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            switch (e.ColumnName)
            {
                case "code":
                    // Whatever the earlier checks left in e.Action is honoured here. A rejected
                    // code is not linked or looked up.
                    if (e.Action == ItemChangedAction.Reject) return;

                    e.Action = ItemChangedAction.NoAction;
                    // The master id is copied into the detail row so that plan_chi links to
                    // plan_fath. AcceptText then commits the pending edit before the name lookup.
                    dw_2.SetItemString(e.RowNumber, "id", ls_id);
                    dw_2.AcceptText();

                    // The lookup table follows is_type, which mirrors the dropdown choice made in
                    // ModifyChildStyle, so the name comes from the same table the code was picked
                    // from.
                    switch (is_type)
                    {
                        case "类别":
                            ls_sql = string.Format("select name from comm_sort where code='{0}';", EscapeSql(e.Data));
                            break;
                        case "部门":
                            ls_sql = string.Format("select name from sys_depart where code='{0}';", EscapeSql(e.Data));
                            break;
                        case "机构":
                            ls_sql = string.Format("select name from sys_organ where code='{0}';", EscapeSql(e.Data));
                            break;
                    }
                    // Line breaks are stripped from the single-value result, so the name cell
                    // receives one line of text.
                    ls_name = zg.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
                    dw_2.SetItemString(e.RowNumber, "name", ls_name??"");
                    break;
            }
            // The window is refreshed after any detail column change that passes the master
            // checks, not only after a code change.
            this.ue_refresh();
        }

        /// <summary>
        /// 构建查询条件
        /// </summary>
        /// <param name="ls_item"></param>
        /// <param name="ls_value"></param>
        /// <returns></returns>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_str = string.Empty;
            string ls_filter = string.Empty;
            
            // Full-width spaces are turned into ordinary spaces before trimming, so a value made
            // only of either kind counts as empty and adds no condition.
            ls_value = ls_value.Replace("\u3000", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_str;

            switch (ls_item.ToLower())
            {
                case "code":
                    // Code and manager are stored on detail rows, so the filter selects the plans
                    // that have at least one matching plan_chi row.
                    ls_str = string.Format(" and plan_fath.id in(select id from plan_chi where code='{0}') ", EscapeSql(ls_value));
                    break;
                case "manager":
                    ls_str = string.Format(" and plan_fath.id in(select id from plan_chi where manager='{0}') ", EscapeSql(ls_value));
                    break;
                case "busdate1":
                    // The value needs at least eight characters for the Substring call. For a
                    // yyyy-MM-dd value it keeps "yyyy-MM-" and sets the day to 01, so the lower
                    // bound is the first day of that month.
                    ls_str = string.Format(" and plan_fath.startdate>='{0}' ", EscapeSql(ls_value.Substring(0, 8) + "01"));
                    break;
                case "busdate2":
                    ls_str = string.Format(" and plan_fath.startdate<='{0}' ", EscapeSql(ls_value));
                    break;
                // Any other field name, compared in lower case, is handled by the base window.
                default:
                    ls_str = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_str;
        }

        public override bool ue_stop()
        {
            DateTime ld_startdate = new DateTime(2000, 1, 1);
            DateTime ld_enddate = new DateTime(2000, 1, 1);
            double ll_count = 0;
            string ls_sql = string.Empty;

            // Only a verified bill with an id and a valid current master row can be stopped.
            // Otherwise the method returns false without asking anything.
            if (!ib_verify) return false;
            if (is_billid == string.Empty) return false;
            if (dw_main.il_CurrentRow <= 0 || dw_main.il_CurrentRow > dw_main.RowCount) return false;

            // A missing start date is read as the year-2000 fallback and a missing end date as
            // today. An end already before the start marks a plan that has been stopped, and it is
            // not stopped again.
            ld_startdate = dw_main.IsItemNull(dw_main.il_CurrentRow, "startdate") ? DateTime.Parse("2000-01-01") : dw_main.GetItemDateTime(dw_main.il_CurrentRow, "startdate");
            ld_enddate =  dw_main.IsItemNull(dw_main.il_CurrentRow, "enddate") ?  DateTime.Today: dw_main.GetItemDateTime(dw_main.il_CurrentRow, "enddate");
            if (ld_enddate < ld_startdate) return false;
            // FindRow returns the first matching row number, so any positive value means at least
            // one detail row has state 1, and the user must confirm before the plan is stopped.
            ll_count = dw_2.FindRow("state=1", 1, dw_2.RowCount);
            if (ll_count > 0 && MessageBox.Show("该销售计划己经有结束的任务数据，是否确认终止单据?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                return false;
            }

            // Setting the end date to one day before the start gives the plan an empty date range.
            // This is also the condition the end-before-start check above treats as already
            // stopped.
            ls_sql = string.Format("update plan_fath set enddate=date_add(startdate,interval -1 day) where id='{0}';", EscapeSql(is_billid));
            if (!zg.ExecuteSQLTransaction(ls_sql))
            {
                MsgBox.ShowError("终止失败:" + zg.ErrorMessage);
                return false;
            }
            return true;
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_value = string.Empty;
            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            string ls_type = string.Empty;
            string ls_item = string.Empty;
            string ls_compare = string.Empty;
            int li_length = 2;
            DateTime ld_startdate , ld_enddate, ld_compare = default(DateTime),ld_compare2 = default(DateTime);
            g.xdic ldic = null;
            
            List<g.xdic> list = null;

            #region 工具栏按扭或菜单项
            // The action is chosen by the sender's visible text, so the panel button and the menu
            // items with the same title run the same case.
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                ls_value = item.Text;
            }
            else if (sender is Button)
            {
                ls_value = (sender as Button).Text;
            }
            #endregion

            switch(ls_value)
            {
                // Fills act_sell and act_ml in the detail rows from sales in the plan's month.
                // With no type the figures are grouped by organ.
                case "刷新完成度":
                    if (is_billid == string.Empty) return;
                    ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
                    if (ls_type == string.Empty) ls_type = "机构";
                    // The period runs from the start date to one month later minus a day. A start
                    // on the 1st of a 30-day month ends on the 30th. A missing start falls back to
                    // 1999, which fails the year-2000 check and ends the refresh.
                    ld_startdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1999, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                    ld_enddate = ld_startdate.AddMonths(1).AddDays(-1);
                    if (ld_startdate < new DateTime(2000, 1, 1)) return;
                    // Sales and sales returns are grouped by department, by the first li_length
                    // (2) characters of the commodity sort, or by organ. act_sell is the price
                    // total, and act_ml is the price total minus the cost total.
                    ls_sql = string.Format(@"
                        select 
                            (case when '{0}'='部门' then account.depart when '{0}'='类别' then substring(commodity.sort,1,{1}) else account.organ end) as code,
                            sum(account.amount) as amount,
                            sum(account.sum_cost) as sum_cost,
                            sum(account.sum_price) as sum_price,
                            sum(account.sum_price) as act_sell,
                            sum(account.sum_price - account.sum_cost) as act_ml
                        from account inner join commodity on commodity.code=account.code
                        where account.busdate>='{2}'
                            and account.busdate<='{3}'
                            and account.resume in ('销售','销售退货')
                        group by
                            (case when '{0}'='部门' then account.depart when '{0}'='类别' then substring(commodity.sort,1,{1}) else account.organ end)
                        ", EscapeSql(ls_type), li_length, ld_startdate.ToString("yyyy-MM-dd"), ld_enddate.ToString("yyyy-MM-dd"));
                    list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    // Each detail row is matched to a result row by code. Rows with an empty code
                    // or with no matching group keep their current values.
                    for (int li_row = 1; li_row <= dw_2.RowCount; li_row++)
                    {
                        ls_code = dw_2.IsItemNull(li_row, "code") ? string.Empty : dw_2.GetItemString(li_row, "code");
                        if (ls_code == string.Empty) continue;
                        ldic = list.FirstOrDefault(row => row.GetString("code") == ls_code);
                        if (ldic == null) continue;
                        dw_2.SetItemDecimal(li_row,"act_sell",ldic.GetDecimal("act_sell"));
                        dw_2.SetItemDecimal(li_row, "act_ml", ldic.GetDecimal("act_ml"));
                    }
                    break;
                // Fills amount, sum_cost and sum_price in the detail rows from an earlier
                // comparison period. An empty comparison item is treated as "年同比".
                case "刷新同期销售":
                    if (is_billid == string.Empty) return;
                    ls_compare = dw_1.IsItemNull(dw_1.il_CurrentRow, "item") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "item");
                    ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
                    if (ls_compare == string.Empty) ls_compare = "年同比";
                    if (ls_type == string.Empty) ls_type = "机构";
                    ld_startdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1999, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                    ld_enddate = ld_startdate.AddMonths(1).AddDays(-1);
                    if (ld_startdate < new DateTime(2000, 1, 1)) return;
                    // "年同比" moves the start back one year and "月同比" moves it back one month, and
                    // each window then spans one month minus a day from there. Any other item
                    // leaves both bounds at default(DateTime).
                    switch (ls_compare)
                    {
                        case "年同比":
                            ld_compare = ld_startdate.AddYears(-1);
                            ld_compare2 = ld_compare.AddMonths(1).AddDays(-1);
                            break;
                        case "月同比":
                            ld_compare = ld_startdate.AddMonths(-1);
                            ld_compare2 = ld_compare.AddMonths(1).AddDays(-1);
                            break;                      
                    }
                    // This query uses the same grouping and sales filter as the completion
                    // refresh, but over the comparison window and without the actual-margin
                    // columns.
                    ls_sql = string.Format(@"
                        select 
                            (case when '{0}'='部门' then account.depart when '{0}'='类别' then substring(commodity.sort,1,{1}) else account.organ end) as code,
                            sum(account.amount) as amount,
                            sum(account.sum_cost) as sum_cost,
                            sum(account.sum_price) as sum_price
                        from account inner join commodity on commodity.code=account.code
                        where account.busdate>='{2}'
                            and account.busdate<='{3}'
                            and account.resume in ('销售','销售退货')
                        group by
                            (case when '{0}'='部门' then account.depart when '{0}'='类别' then substring(commodity.sort,1,{1}) else account.organ end)
                        ", EscapeSql(ls_type), li_length, ld_compare.ToString("yyyy-MM-dd"), ld_compare2.ToString("yyyy-MM-dd"));

                    list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    for (int li_row = 1; li_row <= dw_2.RowCount; li_row++)
                    {
                        ls_code = dw_2.IsItemNull(li_row, "code") ? string.Empty : dw_2.GetItemString(li_row, "code");
                        if (ls_code == string.Empty) continue;
                        ldic = list.FirstOrDefault(row => row.GetString("code") == ls_code);
                        if (ldic == null) continue;
                        dw_2.SetItemDecimal(li_row, "amount", ldic.GetDecimal("amount"));
                        dw_2.SetItemDecimal(li_row, "sum_cost", ldic.GetDecimal("sum_cost"));
                        dw_2.SetItemDecimal(li_row, "sum_price", ldic.GetDecimal("sum_price"));
                    }
                    break;
                // Titles that are not handled here, including the base window's own menu items, go
                // to the base handler.
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
           
        }
    }
}
