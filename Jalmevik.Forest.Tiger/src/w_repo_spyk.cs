/*
 * Runs a stocktaking report. A tree on the left lists every distinct check date from depart_check,
 * and the report on the right uses columns of check_stock_all and commodity. The dates ticked in
 * the tree go into the query dictionary as moredate (GetQuickObject). ModifyDefaultQueryData fills
 * busdate from the focused tree row and adds the display mode as_type. AddCondition turns that
 * dictionary into SQL "and" clauses. Double-clicking a date opens the query window prefilled with
 * that row. Two radio boxes switch between the detail and summary layouts and filter loaded rows
 * by comparing check_amou with stock_amou.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;
using System.Data;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_spyk : w_basic_list
    {
        /// <summary>
        /// The display mode, 明细 or 汇总. It starts as 汇总 to match the radio default and is sent with
        /// every query as as_type by ModifyDefaultQueryData.
        /// </summary>
        public string as_type = "汇总";
        public w_repo_spyk()
        {
            RemoveObjectList = ",dw_tree,";
            is_main_dw = "dw_report";
        }

        public override void SetFormLayout()
        {
            // panel1 and dw_report are moved into the right-hand split panel before
            // base.SetFormLayout runs. dw_tree goes into the left panel after it.
            splitContainer1.Dock = DockStyle.Fill;
            panel1.Parent = splitContainer1.Panel2;
            panel1.Visible = true;
            panel1.Dock = DockStyle.Top;
            dw_report.Parent = splitContainer1.Panel2;

            base.SetFormLayout();
            dw_tree.Parent = splitContainer1.Panel1;
            dw_tree.TitleBar = true;
            dw_tree.ControlBox = true;
            dw_tree.Dock = DockStyle.Fill;
            dw_tree.MaximizeBox = true;
            dw_tree.MinimizeBox = true;
            GroupBox gb_yk = CreateHRedioBox("明细,汇总", "汇总", 10);
            panel1.Controls.Add(gb_yk);
            gb_yk.Location = new System.Drawing.Point(QuickBox.Right + 20, (panel1.Height - gb_yk.Height) / 2);
            gb_yk.Text = "显示方式";

            // The second radio box is placed 20 pixels right of the first one, so it must be
            // created after gb_yk.
            GroupBox g_box = CreateHRedioBox("全部,盘盈,盘亏,无盈亏", "全部", 10);
            panel1.Controls.Add(g_box);
            g_box.Location = new System.Drawing.Point(gb_yk.Right + 20, (panel1.Height - g_box.Height) / 2);
            g_box.Text = "查询方式";

            this.splitContainer1.SplitterDistance = 150;
            this.dw_tree.ScrollBars = DataWindowScrollBars.VerticalOnly;
            dw_tree.RightMenu = "全选,全否,-,升序,降序,-,Excel导出";
            this.splitContainer1.IsSplitterFixed = false;
            // Fixing Panel1 keeps the 150-pixel date list the same width when the form is resized,
            // while the splitter can still be dragged.
            this.splitContainer1.FixedPanel = FixedPanel.Panel1;

            dw_report.Top = panel1.Bottom + 2;
            dw_report.Dock = DockStyle.Fill;
        }
        
        public override void ue_initializtion()
        {
            base.ue_initializtion();
           
            this.DSTable = "commodity";
            this.is_query_window = "dw_repo_spyk_query";

            this.dw_report.DataWindowObject = "dw_repo_sppdmx";
            this.dw_tree.DataWindowObject = "dw_check_all_busdate";

            DataWindowClearDate = "NO";
            this.dw_tree.SetRowFocusIndicator(RowFocusIndicator.Rectangle);
            dw_report.RightMenu = "复制,选择,-,升序,降序,-,删除,查找,导出,打印,-,商品台帐,Excel导出";
        }
        
        public override void LoadDataWindowData(object obj)
        {
            string ls_sql = string.Empty;
            base.LoadDataWindowData(obj);

            // Each check date appears once, newest first, with ifchoosed set to 0, so no date
            // starts ticked.
            ls_sql = "select 0 as ifchoosed,busdate from depart_check group by busdate order by busdate desc";
            List<xdic> jsonList = zg.GetSQLJSon(ls_sql) as List<xdic>;

            dw_tree.SetRedrawOff();
            dw_tree.Reset();
            dw_tree.ImportJson(jsonList);
            // Clears the update flags, so the imported rows do not count as pending changes.
            // ReadOnly "no" then lets the user tick dates.
            dw_tree.ResetUpdateStatus();

            dw_tree.ReadOnly = "no";
            dw_tree.SetRedrawOn();
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_radio_name = string.Empty;
            string ls_temp = string.Empty;

            RadioButton radio = sender as RadioButton;
            if (radio.Checked == false)
                return;

            //执行的时候加入对应的条件
            dw_report.SetRedrawOff();
            ls_radio_name = radio.Tag.ToString();
            // One handler serves both radio boxes: the four query options change only the filter,
            // and 明细/汇总 change only the layout and as_type. For the layout options ls_temp stays
            // empty, so Filter() re-applies whatever filter is already set.
            switch (ls_radio_name)
            {
                case "全部":
                    // A blank but non-empty expression passes the check below, so it replaces any
                    // 盘盈/盘亏/无盈亏 filter.
                    ls_temp = " ";
                    break;
                case "盘盈":
                    ls_temp = "check_amou > stock_amou";
                    break;
                case "盘亏":
                    ls_temp = "check_amou < stock_amou";
                    break;
                case "无盈亏":
                    ls_temp = "check_amou = stock_amou";
                    break;
                case "明细":
                    as_type = ls_radio_name;
                    dw_report.Modify("provider.visible=1");
                    break;
                case "汇总":
                    as_type = ls_radio_name;
                    // Inside this case the comparison is always true, so busdate.x is set to 7700.
                    dw_report.Modify("busdate.x='" + (ls_radio_name == "汇总" ? "7700" : "160") + "'");
                    dw_report.Modify("provider.visible=0");
                    break;
            }

            dw_report.SetRedrawOff();
            // Any error from setting or applying the filter is ignored, and redraw is still turned
            // back on.
            try
            {
                if (ls_temp != string.Empty)
                    dw_report.SetFilter(ls_temp);
                dw_report.Filter();
            }
            catch
            { }
            dw_report.SetRedrawOn();
        }

        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            DateTime ldt_busdate;
            string ls_date = string.Empty;

            if (!base.ue_retrieveend(zgpipe, as_currentid))
                return false;

            // If the report has no library or object, it returns true without touching t_date or
            // the read-only setting.
            if (dw_report.LibraryList == string.Empty ||
               dw_report.DataWindowObject == string.Empty)
                return true;

            try
            {
                if (dw_report.DataWindowObjectExists("t_date"))
                {
                    string ls_bom_date = string.Empty;
                    // If no busdate was queried, the label shows 2000-01-01.
                    ldt_busdate = jquery["busdate"] == null ? new DateTime(2000, 1, 1) : jquery.GetDateTime("busdate");
                    ls_bom_date = "盘点日期:" + ldt_busdate.ToString("yyyy-MM-dd");
                    dw_report.Modify("t_date.text='" + ls_bom_date + "'");
                }
            }
            catch (Exception error)
            {
                Errmsg = error.Message;
            }
            
            // Makes the report read-only after each successful retrieve.
            dw_report.Modify("datawindow.Readonly='yes'");
            return true;
        }

        /// <summary>
        /// Start and end dates are always cleared, so the query window opens with only the single
        /// busdate. It is taken from the focused tree row when that row exists and its date is not
        /// null.
        /// </summary>
        public override void ModifyDefaultQueryData(xdic qs)
        {
            qs["startdate"] = null ;
            qs["enddate"] = null;

            if (dw_tree.il_CurrentRow > 0 && !dw_tree.IsItemNull(dw_tree.il_CurrentRow, "busdate"))
                qs["busdate"] = dw_tree.GetItemDateTime(dw_tree.il_CurrentRow, "busdate");

            qs["as_type"] = as_type;
        }

        public override void dw_tree_DoubleClick(object sender, EventArgs e)
        {
            // Row numbers start at 1; a double-click that does not land on a valid row is ignored.
            if (dw_tree.il_CurrentRow <= 0 ||
                dw_tree.il_CurrentRow > dw_tree.RowCount)
                return;

            xdic prowdic = dw_tree.ExportJson(dw_tree.il_CurrentRow, dw_tree.il_CurrentRow, "", "")[0];
            // The query window is prefilled with the clicked row's fields. A null result ends the
            // action without running a query.
            prowdic = ue_open_query(is_query_window, "", prowdic);
            if (prowdic == null)
                return;
            ue_query(prowdic);
        }

        /// <summary>
        /// Builds a string of " and ..." clauses from the query dictionary. It skips the key
        /// "where", empty keys, null or DBNull values, and values that are empty as text. A
        /// DateTime becomes "yyyy-MM-dd HH:mm:ss", and single quotes are doubled. For example,
        /// organ "01" adds " and check_stock_all.organ like '01%' ". A null dictionary gives an
        /// empty string.
        /// </summary>
        public override string AddCondition(xdic dic)
        {
            string ls_temp = string.Empty;
            string as_sql = string.Empty;
            string oper = string.Empty;
            string value = string.Empty;
            
            if (dic == null)
                return as_sql; 

            foreach (KeyValuePair<string, object> kv in dic)
            {
                if (kv.Key.ToLower() == "where")
                    continue;
                if (kv.Key == string.Empty)
                {
                    continue;                
                }
                if (kv.Value == null || kv.Value is DBNull)
                {
                    continue;
                }
                value = string.Empty;
                value = kv.Value.ToString();
                if (kv.Value is DateTime)
                    value = ((DateTime)kv.Value).ToString("yyyy-MM-dd HH:mm:ss");
                if (value == string.Empty)
                    continue;
                value = value.Replace("'", "''");
                switch (kv.Key.ToLower())
                {
                    // GetString reads moredate from the dictionary itself, so this works whatever
                    // order the keys come in.
                    case "busdate":
                        // The days ticked in the list (moredate) stand for the one day of the query box.
                        if (dic.GetString("moredate") == string.Empty) as_sql += string.Format(" and check_stock_all.{0}='{1}' ", kv.Key, value);
                        break;
                    case "organ":
                    case "depart":
                    case "code":
                        as_sql += string.Format(" and check_stock_all.{0} like '{1}%' ", kv.Key, value);
                        break;
                    case "provider":
                        as_sql += string.Format(" and check_stock_all.{0} like '{1}%' ", kv.Key, value);
                        break;
                    case "sort":
                        // sort, name and mark come from commodity. name and mark match anywhere in
                        // the text, while the other like-keys match by prefix.
                        as_sql += string.Format(" and commodity.{0} like '{1}%' ", kv.Key, value);
                        break;
                    case "name":
                    case "mark":
                        as_sql += string.Format(" and commodity.{0} like '%{1}%' ", kv.Key, value);
                        break;
                    case "startdate":
                        as_sql += string.Format(" and check_stock_all.busdate>='{1}' ", kv.Key, value);
                        break;
                    case "enddate":
                        as_sql += string.Format(" and check_stock_all.busdate<='{1}' ", kv.Key, value);
                        break;
                    case "moredate":
                        // Quotes are stripped and each date is quoted again. For example, "d1,d2"
                        // becomes "'d1','d2'", which gives busdate in ('d1','d2').
                        value = "'" + string.Join("','", value.Replace("'","").Split(',')) + "'";
                        as_sql += string.Format(" and check_stock_all.busdate in ({1}) ", kv.Key, value);
                        break;
                }
            }
            return as_sql;
        }
        /// <summary>
        /// Sets moredate on the given dictionary and returns that same object.
        /// </summary>
        public override xdic GetQuickObject(xdic qs)
        {
            List<xdic> jsonList = null;
            string ls_temp = string.Empty;

            // The ticked dates; if none is ticked, the day of the query box (busdate, by default the
            // focused row's) is used: moredate is an empty string and AddCondition adds no condition for it.
            jsonList = dw_tree.ExportJson(1, dw_tree.RowCount, "ifchoosed=1", "");
            // The dates are written as yyyy-MM-dd and joined with commas, the form that
            // AddCondition splits again.
            ls_temp = string.Join(",", jsonList.Select(row => row.GetDateTime("busdate").ToString("yyyy-MM-dd")));

            qs["moredate"] = ls_temp;
            return qs;
        }

    }
}
