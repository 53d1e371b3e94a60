/*
 * Lists stock-check results from check_stock_cur. The accounting mode decides which price or cost
 * columns are hidden, radios filter rows by check outcome, and checkboxes either set a SQL
 * condition (is_where) or build dif_cost filters (is_Filter1, is_Filter2). Before each query,
 * ue_query runs up_check_autoset for every date and organ that has rows with negative degree, then
 * reapplies the filters through uf_Filter. RightMenuClicked serves both the buttons and the right
 * menu: it cancels the check data of rows marked ifchoosed=1, or recalculates gains and losses per
 * business date.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Drawing;
using Sybase.DataWindow;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	class w_repo_check_commodity : w_basic_zgreport
	{
        public w_repo_check_commodity()
            : base()
        {
            // This is the same condition the "过滤无盘点商品" checkbox sets when checked. The constructor
            // body runs after the field initializers below, so this value is the one that stays.
            is_where = " and (check_stock_cur.dif_amou <> 0 or check_stock_cur.check_amou<>0 or check_stock_cur.stock_amou <> 0 or check_stock_cur.acc_amou<>0) ";
        }
        /// <summary>
        /// Accounting mode, either "进价核算" or "售价核算". uf_set_dwocolumn reads it to decide which set
        /// of columns to hide.
        /// </summary>
        public string is_hsfs = "进价核算";
        /// <summary>
        /// Extra SQL condition that AddOperatorPurCondition adds to the query; an empty string adds
        /// nothing.
        /// </summary>
        public string is_where = string.Empty;
        /// <summary>
        /// Client-side filter fragments, each starting with " and ": is_Filter1 holds the loss
        /// threshold and is_Filter2 the gain threshold. uf_Filter joins them.
        /// </summary>
        public string is_Filter1 = string.Empty;
        public string is_Filter2 = string.Empty;
        public override void SetFormLayout()
        {
            string labelvalue = string.Empty;
            labelvalue = "商品取消盘点,计算商品损溢";
            base.SetFormLayout();
            // The groups are laid out left to right, each 10 pixels after the right edge of the
            // one before, so narrowing the quick box first shifts all of them.
            QuickBox.Width = QuickBox.Width - 20;
            GroupBox box1 = CreateHRedioBox("进价核算,售价核算", "进价核算", 10, "");
            panel1.Controls.Add(box1);
            box1.Location = new Point(QuickBox.Right + 10, (panel1.Height - box1.Height) / 2);
            box1.Text = "核算方式";
            GroupBox box2 = CreateHRedioBox("全部,漏盘,盘亏,盘盈,无盈亏", "全部", 10, "");
            panel1.Controls.Add(box2);
            box2.Location = new Point(box1.Right + 10, (panel1.Height - box2.Height) / 2);
            box2.Text = "过滤";
            GroupBox box3 = CreateHCheckBox("过滤无盘点商品", "过滤无盘点商品", 5, "",0,16);
            panel1.Controls.Add(box3);
            box3.Location = new Point(box2.Right + 10, (panel1.Height - box3.Height) / 2);
            box3.Text = "过滤";
            // Running the checkbox handler once makes is_where follow the box's initial checked
            // state rather than only the constructor value.
            chk1_CheckedChanged(box3.Controls[0], null);
            GroupBox box4 = CreateHCheckBox("仅显示盘亏大于***商品,仅显示盘盈大于***商品", "", 5, "", 0, 16);
            panel1.Controls.Add(box4);
            box4.Location = new Point(box3.Right + 10, (panel1.Height - box4.Height) / 2);
            box4.Text = "显示商品";
            Panel p1 = CreateQuickMenuPanel(labelvalue, false, "");
            panel1.Controls.Add(p1);
            p1.BringToFront();
            p1.Dock = DockStyle.Right;
            // The button texts match the case labels in RightMenuClicked, which reads a Button's
            // Text to pick the action.
            Panel p2 = CreateHButtonPanel("商品取消盘点,计算商品损溢", 5, 88);
            panel1.Controls.Add(p2);
            p2.Location = new Point(box4.Right + 5, (panel1.Height - p2.Height) / 2 + 8);
        }

        public override void ue_initializtion()
		{
			base.ue_initializtion();
			DSTable = "check_stock_cur";
            is_query_window = "dw_repo_check_commodity_query";
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_check_commodity";
		}
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Applies the column visibility of the starting accounting mode. This reloads the
            // DataWindow object, so it comes after the base class has loaded.
            uf_set_dwocolumn();
            dw_report.SetRowFocusIndicator(RowFocusIndicator.HandPoint);
            // Appends a separator and one more entry to the existing comma-separated menu list.
            dw_report.RightMenu += ",-,实盘明细";
        }
        private static string uf_sqlstr(string as_value)
        {
            if (as_value == null) return string.Empty;
            // Doubles backslashes and single quotes so the value can sit inside a quoted SQL
            // literal: a'b becomes a''b and a\b becomes a\\b. Null becomes an empty string.
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }
		public override string AddCondition(string ls_item, string ls_value)
		{
            string as_sql = string.Empty;
			// Each query field maps to one SQL fragment starting with " and "; an empty result
			// adds no condition.
			switch (ls_item)
			{
                case "billid":
                    // "billid", "id" and "busdate1" all produce the same lower bound on
                    // check_stock_cur.busdate. A date is used only after IsDateTime accepts it.
                    if (ls_value != string.Empty && base_function.IsDateTime(ls_value))
                        as_sql = string.Format(" and check_stock_cur.busdate>='{0}' ", ls_value);
                    break;
				case "id":
				case "busdate1":
                    if (ls_value != string.Empty && base_function.IsDateTime(ls_value))
                        as_sql = string.Format(" and check_stock_cur.busdate>='{0}' ", ls_value);
					break;
                case "busdate2":
                    if (ls_value != string.Empty && base_function.IsDateTime(ls_value))
                        as_sql = string.Format(" and check_stock_cur.busdate<='{0}' ", ls_value);
                    break;
                case "recdate1":
                case "recdate2":
                // These fields produce no condition here and are not passed on to the base class
                // either.
                case "startdate":
                case "enddate":
                    break;
				case "depart":
					// The department is matched with like but no wildcard is added, so only
					// wildcards the user types widen it. Sort and organ below match as prefixes.
					if( ls_value != string.Empty )
						as_sql = string.Format(" and check_stock_cur.depart like '{0}' ", uf_sqlstr(ls_value));
					break;
                case "sort":
                    if(ls_value != string.Empty)
                        as_sql = string.Format(" and commodity.sort like '{0}%' ", uf_sqlstr(ls_value));
                    break;
                case "organ":
                    if(ls_value != string.Empty)
                        as_sql = string.Format(" and check_stock_cur.depart in (select code from sys_depart where organ like  '{0}%') ", uf_sqlstr(ls_value));
                    break;
				default:
					as_sql = base.AddCondition(ls_item, ls_value);
					break;
			}
			return as_sql;
		}
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string as_radio = string.Empty;
            // Both radio groups share this handler. Only the newly checked button acts, and its
            // Tag holds the option text.
            if (!(sender as RadioButton).Checked) return;
            as_radio = (sender as RadioButton).Tag.ToString();
            switch (as_radio)
            {
                case "进价核算":
                    // Choosing the mode already in force returns early, because uf_set_dwocolumn
                    // reloads the report definition.
                    if (is_hsfs == "进价核算") return;
                    is_hsfs = "进价核算";
                    uf_set_dwocolumn();                
                    break;
                case "售价核算":
                    if (is_hsfs == "售价核算") return;
                    is_hsfs = "售价核算";
                    uf_set_dwocolumn();                    
                    break;
                case "全部":
                    dw_report.SetRedrawOff();
                    // Each outcome filter replaces the whole DataWindow filter, including one
                    // built by uf_Filter, until uf_Filter runs again.
                    dw_report.SetFilter("");
                    dw_report.Filter();
                    dw_report.SetRedrawOn();
                    break;
                case "漏盘":
                    dw_report.SetRedrawOff();
                    // "漏盘" keeps rows that have stock on hand and a DEGREE of 0.
                    dw_report.SetFilter("stock_amou>0 and DEGREE=0");
                    dw_report.Filter();
                    dw_report.SetRedrawOn();
                    break;
                case "盘亏":
                    dw_report.SetRedrawOff();
                    dw_report.SetFilter("stock_amou>check_amou");
                    dw_report.Filter();
                    dw_report.SetRedrawOn();
                    break;
                case "盘盈":
                    dw_report.SetRedrawOff();                    
                    dw_report.SetFilter("stock_amou<check_amou");
                    dw_report.Filter();
                    dw_report.SetRedrawOn();
                    break;
                case "无盈亏":
                    dw_report.SetRedrawOff();
                    dw_report.SetFilter("stock_amou=check_amou");
                    dw_report.Filter();
                    dw_report.SetRedrawOn();
                    break;
            }
        }
        private void uf_set_dwocolumn()
        {
            string ls_temp = base_function.GetLocalComputerName().ToLower();
            dw_report.SetRedrawOff();
            // Clearing and reassigning the object reloads it, which undoes the columns hidden for
            // the other mode before this mode's set is hidden.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = "dw_repo_check_commodity";
            if (is_hsfs == "进价核算")
            {
                dw_report.Modify("stock_price.visible=0");
                dw_report.Modify("check_price.visible=0");
                dw_report.Modify("dif_price.visible=0");
            }
            if (is_hsfs == "售价核算")
            {
                dw_report.Modify("stock_sum.visible=0");
                dw_report.Modify("check_cost.visible=0");
                dw_report.Modify("dif_cost.visible=0");
            }
            IForestConnection cn = null;
            ConnectToServer(ref cn, "");
            // Runs after the reload, so it works on the freshly loaded definition.
            DataWindowChildLoadInfo("local");

            dw_report.SetRedrawOn();
        }

        public override void chk1_CheckedChanged(object sender, EventArgs e)
        {
            string as_radio = string.Empty;
            string ls_value = string.Empty;
            string ld_Filter = string.Empty;
            bool ar_state = false;
            // The checkbox Text selects the case. Each threshold option is listed with three label
            // spellings (asterisks, full-width spaces or plain spaces), and all three are handled
            // alike.
            ar_state = (sender as CheckBox).Checked;
            as_radio = (sender as CheckBox).Text;
            switch (as_radio)
            {
                case "过滤无盘点商品":
                    if (ar_state)
                        is_where = " and (check_stock_cur.dif_amou <> 0 or check_stock_cur.check_amou<>0 or check_stock_cur.stock_amou <> 0 or check_stock_cur.acc_amou <> 0) ";
                    else
                        is_where = "";
                    break;
                case "过滤盘亏小于***商品":
                case "过滤盘亏小于　　　商品":
                case "过滤盘亏小于   商品":
                    if (ar_state)
                    {
                        // The checkbox Tag holds a list of text boxes, and its first entry is the
                        // threshold input. Line breaks are removed before the numeric check.
                        ls_value = (((sender as CheckBox).Tag as List<TextBox>)[0].Text.Trim().Replace("\r\n",""));
                        if (ls_value != string.Empty && base_function.IsNumber(ls_value))
                        {
                            // The new fragment is appended to any already there; unchecking resets
                            // the string to empty.
                            is_Filter1 += string.Format(" and dif_cost > -{0} ", ls_value);
                        }
                    }
                    else
                    {
                        is_Filter1 = string.Empty;
                    }
                    uf_Filter();
                    break;
                case "过滤盘盈小于***商品":
                case "过滤盘盈小于　　　商品":
                case "过滤盘盈小于   商品":
                    if (ar_state)
                    {
                        ls_value = ((sender as CheckBox).Tag as TextBox).Text.Trim().Replace("\r\n", "");
                        if (ls_value != string.Empty && base_function.IsNumber(ls_value))
                        {
                            is_Filter2 += string.Format(" and dif_cost < {0} ", ls_value);
                        }
                    }
                    else
                    {
                        is_Filter2 = string.Empty;
                    }
                    uf_Filter();
                    break;
                case "仅显示盘亏大于***商品":
                case "仅显示盘亏大于　　　商品":
                case "仅显示盘亏大于   商品":                    
                    if (ar_state)
                    {
                        ls_value = (((sender as CheckBox).Tag as List<TextBox>)[0].Text.Trim().Replace("\r\n", ""));
                        if (ls_value != string.Empty && base_function.IsNumber(ls_value))
                        {
                            // A value of 50 adds " and dif_cost < -50 ", which keeps rows whose
                            // loss exceeds 50. The gain case below adds " and dif_cost > 50 ".
                            is_Filter1 += string.Format(" and dif_cost < -{0} ", ls_value);
                        }
                    }
                    else
                    {
                        is_Filter1 = string.Empty;
                    }
                    uf_Filter();
                    break;
                case "仅显示盘盈大于***商品":
                case "仅显示盘盈大于　　　商品":
                case "仅显示盘盈大于   商品":
                    if (ar_state)
                    {
                        ls_value = (((sender as CheckBox).Tag as List<TextBox>)[0].Text.Trim().Replace("\r\n", ""));
                        if (ls_value != string.Empty && base_function.IsNumber(ls_value))
                        {
                            is_Filter2 += string.Format(" and dif_cost > {0} ", ls_value);
                        }
                    }
                    else
                    {
                        is_Filter2 = string.Empty;
                    }
                    uf_Filter();
                    break;
            }
        }
        public void uf_Filter()
        {
            string ls_filter = string.Empty;
            ls_filter = is_Filter1 + is_Filter2;
            dw_report.SetRedrawOff();
            // The fragments start with "and", so " 1=1 " is put in front to make a complete
            // expression: " and dif_cost < -50 " becomes " 1=1  and dif_cost < -50 ". With both
            // fragments empty the filter is empty and every row shows.
            if (ls_filter.ToLower().Trim().StartsWith("and "))
                ls_filter = " 1=1 " + ls_filter;
            dw_report.SetFilter(ls_filter);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            // gf_add_where attaches is_where to the SQL; with the checkbox off nothing is added.
            if(is_where != string.Empty)
                as_sql = base_function.gf_add_where(as_sql,is_where);
            return as_sql;
        }

        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            string ls_sql = string.Empty;
            string ls_busdate = string.Empty;
            string ls_organ = string.Empty;
            bool ret=false;
            // Finds each distinct business date and organ pair that has rows with degree below
            // zero, limited to the current organ_code.
            ls_sql = string.Format("select date_format(check_stock_cur.busdate,'%Y-%m-%d') as busdate,sys_depart.organ from check_stock_cur,sys_depart\r\n" +
				 "\t\t\t\twhere check_stock_cur.depart=sys_depart.code and check_stock_cur.degree<0\r\n"+
        "\t\t\t\t\t\tand sys_depart.organ_code='{0}'\r\n"+
        "\t\t\t\t\tgroup by date_format(check_stock_cur.busdate,'%Y-%m-%d'),sys_depart.organ", SYS.organ_code);
             
            List<xdic> d_xdic = zg.GetSQLJSon(ls_sql, "JSon") as List<xdic>;
            foreach (xdic item in d_xdic)
            {
                ls_busdate = ForestJson.GetItem(item, "busdate");
                ls_organ = item.GetString("organ");
                u_infobox.setinfo("正在核实商品实盘数.....");
                // up_check_autoset runs once per date and organ pair. The first failure shows its
                // message and returns false without running the base query, and the finally block
                // still clears the info text.
                ls_sql = string.Format("execute up_check_autoset '{0}','{1}','{2}'", SYS.corpid, ls_busdate, ls_organ);
                try
                {
                    try
                    {
                        zg.ExecuteProc(ls_sql);
                    }
                    catch (Exception ex)
                    {
                        System.MsgBox.ShowError(ex.Message, new object[0]);
                        return false;
                    }
                }
                finally
                {
                    u_infobox.setinfo("");
                }
            }
            ret = base.ue_query(qs, null, true);

            // Applies the current threshold filters to the newly retrieved rows.
            uf_Filter();

            return ret;
        }

        public override bool ue_refresh()
        {
            bool bret = false;
            bret = base.ue_refresh();
            if (!bret) return false;
            // After a successful refresh the report is made editable again; a failed refresh
            // returns before this step.
            dw_report.Modify("DataWindow.ReadOnly='no'");
            return bret;
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string as_menu = string.Empty;
            string ls_Filter = string.Empty;
            // The millisecond part of the current time plus one, 1 to 1000, tags the rows of this
            // cancel run and is passed to up_check_cancel.
            string ls_cancel = (System.DateTime.Now.Millisecond + 1).ToString();
            int row = 0;
            StringBuilder kd_id = new StringBuilder();
            string ls_kd = string.Empty;
            string ls_sql = string.Empty;
            string ls_busdate = string.Empty;

            bool bret = true;
            string ls_return = string.Empty;

            // The action name comes from a string argument, a button's text or a menu item's text.
            // Any other sender leaves it empty, so the base handler takes it.
            if (sender is string)
            {
                as_menu = sender as string;
            }
            else if (sender is Button)
            {
                as_menu = (sender as Button).Text;
            }
            else if (sender is ToolStripMenuItem)
            {
                as_menu = (sender as ToolStripMenuItem).Text;
            }
            switch (as_menu)
            {
                case "商品取消盘点":
                    ls_Filter = "ifchoosed=1";
                    // Searches the whole report for a row with ifchoosed=1. If there is none, the
                    // cancel does nothing and shows no message.
                    row = dw_report.FindRow(ls_Filter, 1, dw_report.RowCount);
                    if (row <= 0)
                        return;
                    break;
                case "计算商品损溢":
                    if (MessageBox.Show("计算商品损溢，将可能耗时较长，是否继续？", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }
                    // Takes the distinct business dates across the entire table, not only the rows
                    // loaded in the report.
                    ls_sql = "select date_format(busdate,'%Y-%m-%d') as busdate from check_stock_cur group by date_format(busdate,'%Y-%m-%d')";

                    List<xdic> d_xdic = zg.GetSQLJSon(ls_sql, "JSon") as List<xdic>;
                    foreach (xdic item in d_xdic)
                    {
                        ls_busdate = ForestJson.GetItem(item, "busdate");
                        u_infobox.setinfo("正在计算商品损溢.....");
                        // The other two procedure arguments are '%', and the loop stops at the
                        // first date that fails.
                        ls_sql = string.Format("execute up_set_checkinfo '{0}','%','%'", ls_busdate);
                        try
                        {
                            try
                            {
                                zg.ExecuteProc(ls_sql);
                            }
                            catch (Exception ex)
                            {
                                System.MsgBox.ShowError(ex.Message, new object[0]);
                                return;
                            }
                        }
                        finally
                        {
                            u_infobox.setinfo("");
                        }
                    }
                    System.MsgBox.Show("商品损溢计算完成!");
                    return;
                default:
                    base.RightMenuClicked(sender, e);
                    return;
            }
            // uf_pur is checked with "QC" before the confirmation. A false result shows its
            // message, if there is one, and stops.
            bret = uf_pur("QC", ref ls_return);
            if (!bret)
            {
                if(ls_return != string.Empty)
                    MessageBox.Show(ls_return, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (MessageBox.Show("确定取消选中商品的盘点信息？", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Narrows the report to the chosen rows so the loop reads only their kd values;
                // null or empty kd values are skipped.
                dw_report.SetFilter(ls_Filter);
                dw_report.Filter();
                for (int i = 1; i <= dw_report.RowCount; i++)
                {
                    ls_kd = dw_report.IsItemNull(i, "kd") ? string.Empty : dw_report.GetItemString(i, "kd");
                    if (ls_kd == string.Empty) continue;
                    kd_id.Append("'").Append(uf_sqlstr(ls_kd)).Append("',");
                }
                // The update runs when at least one kd was collected.
                if (kd_id.Length > 0)
                {
                    // Closes the list after the trailing comma, so kd values A and B give
                    // 'A','B',''.
                    kd_id.Append("''");
                    // Both statements run in one transaction: any earlier nonzero state is reset
                    // to 0, then the chosen rows get the ls_cancel tag. up_check_cancel receives
                    // that tag together with the corp id and the escaped operator name.
                    ls_sql = "update check_stock_cur set state=0 where state<>0;";
                    ls_sql = ls_sql + "update check_stock_cur set state=" + ls_cancel + " where kd in (" + kd_id.ToString() + ");";
                    if (!zg.ExecuteSQLTransaction(ls_sql))
                    {
                        System.MsgBox.ShowError("商品取消盘点失败:" + zg.ErrorMessage, new object[0]);
                    }
                    else
                    {
                        ls_sql = string.Format("execute up_check_cancel '{0}',{1},'{2}'", SYS.corpid, ls_cancel, uf_sqlstr(op_name));
                        if (!zg.ExecuteProc(ls_sql))
                        {
                            System.MsgBox.ShowError("商品取消盘点失败:" + zg.ErrorMessage, new object[0]);
                        }
                        else
                        {
                            // After a successful cancel, rows are deleted from the report one at a
                            // time until none remain in view.
                            while (dw_report.RowCount > 0)
                            {
                                dw_report.DeleteRow(0);
                            }
                            System.MsgBox.Show("商品取消盘点成功,取消结果可以在未审核票据中查询!");
                        }
                    }
                }
                // The filter is cleared whether the cancel succeeded or failed, which brings back
                // the rows that were filtered out.
                dw_report.SetFilter("");
                dw_report.Filter();
            }
            return;
        }
    }
}
