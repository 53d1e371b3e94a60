/*
 * Builds an ABC classification report: a summary DataWindow (dw_tree) holds one row per class plus
 * a total row coded "%", and the detail DataWindow (dw_report) is filtered to the class of
 * whichever tree row has focus. A radio group picks sales amount, quantity or gross profit, and
 * is_type then decides both which commodity_abc column the tree SQL reads and which report column
 * the filter tests. xxxx rebuilds the tree and its total row, and runs on data load, on a radio
 * change, from GetOtherResult and after the refresh button runs the stored procedure.
 * GetQueryResult replays the focus handler so the report and its header texts follow each new
 * query.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Sybase.DataWindow;
using System.Text.RegularExpressions;


namespace Jalmevik.Forest.Tiger
{
    class w_repo_abc : Jalmevik.Forest.Tiger.w_basic_list
    {

        /// <summary>
        /// Current classification basis, kept as the exact radio caption; xxxx,
        /// radio_CheckedChanged and dw_tree_RowFocusChanged all switch on it, and its initial value
        /// matches the default selection created in SetFormLayout.
        /// </summary>
        public string is_type = "销售金额";

        public w_repo_abc()
        {
            is_main_dw = "dw_report";
        }

        /// <summary>
        /// Moves panel1 into the lower pane, hides the quick search, then lays out the ABC radio
        /// group, the refresh button panel and a notice label left to right, each placed from the
        /// previous control's Right edge, and puts dw_report just below the panel.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            splitContainer1.SplitterDistance = 80;
            panel1.Parent = splitContainer1.Panel2;
            panel1.Visible = true;
            label1.Visible = false;
            QuickBox.Visible = false;
            GroupBox grp = CreateHRedioBox("销售金额,数量,毛利", "销售金额", 10, "");
            panel1.Controls.Add(grp);
            grp.Location = new Point(40, (panel1.Height - grp.Height) / 2);
            grp.Text = "ABC分类";
            // The button caption must stay equal to the case label in RightMenuClicked, which
            // dispatches on the button's Text.
            Panel pl = CreateHButtonPanel("数据刷新", 5, 70);

            panel1.Controls.Add(pl);
            pl.Location = new Point(grp.Right+25,(panel1.Height-pl.Height)/2+8);
            panel1.Width += 2000;
            Label lbl = new Label();
            lbl.Text = "注意事项：ABC仅显示现在为止3个月内的数据分析";
            panel1.Controls.Add(lbl);
            lbl.Width = 500;
            lbl.Location = new Point(pl.Right + 25, (panel1.Height - pl.Height) / 2 + 20);
            dw_report.Top = panel1.Bottom + 10;

        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_query_window = "dw_acc_sell_query";
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_abc";
            dw_tree.DataWindowObject = "dw_repo_abc_tree";
            DataWindowClearDate = "NO";
            is_main_dw = "dw_report";

            RemoveObjectList += ",dw_tree,";
            dw_tree.SetRowFocusIndicator(RowFocusIndicator.Hand);

        }

        public override void LoadDataWindowData(object obj)
        {
            xxxx(true);
        }

        /// <summary>
        /// Rebuilds dw_tree for the current is_type: derives the SQL, zeroes old figures, loads the
        /// result and recomputes the "%" total row; ab_redraw false leaves redraw control to the
        /// caller.
        /// </summary>
        public void xxxx(bool ab_redraw)
        {
            string ls_expr = string.Empty;
            string ls_value = string.Empty;
            string ls_parm = string.Empty;
            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            string ls_type = string.Empty;
            int ll_i = 0;
            double ld_value = 0;
            string ls_col = "nums,amount,sum_cost,sum_price,stock_amou,stock_cost";

            // Starts each time from the stored is_sql, so switching basis never stacks one column
            // replacement on top of another.
            ls_sql = dw_tree.is_sql;

            // Quantity and gross profit swap the saleabc column for amountabc or profitabc; sales
            // amount, and any other is_type, keep the SQL unchanged.
            switch (is_type)
            {
                    //选择了销售额的需要把执行的语句的数量，金额替换为 销售量，毛利
                    //默认还是销售额
                case "销售金额":
                    break;
                case "毛利":
                    ls_sql = Regex.Replace(ls_sql, "commodity_abc.saleabc", "commodity_abc.profitabc");
                    break;
                case "数量":
                    ls_sql = Regex.Replace(ls_sql, "commodity_abc.saleabc", "commodity_abc.amountabc");
                    break;
            }

            // Merges the current query conditions held in jquery into the SQL.
            ls_sql = GenerateSQlQuery(jquery, ls_sql);

            if (ab_redraw)
                dw_tree.SetRedrawOff();

            // Zeroes every measure on each class row first, so a code absent from the new result
            // shows 0 rather than its previous figures after UpdateFromJson merges by code; rows
            // with an empty code and the "%" total are skipped.
            string[] ls_cols = ls_col.Split(','); ;
            for (ll_i = 1; ll_i <= dw_tree.RowCount; ll_i++)
            {
                ls_code = dw_tree.IsItemNull(ll_i, "code") ? string.Empty : dw_tree.GetItemString(ll_i, "code");
                if (ls_code == string.Empty || ls_code == "%") continue;
                foreach (string ls_cc in ls_cols)
                {
                    if (ls_cc == string.Empty) continue;
                    dw_tree.SetItemDouble(ll_i, ls_cc, 0);
                }
            }
            List<g.xdic> list1 = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            // With fewer than 3 rows the tree is reset and reloaded wholesale; otherwise existing
            // rows are updated in place by matching code.
            if (dw_tree.RowCount < 3)
            {
                dw_tree.Reset();
                dw_tree.ImportJson(list1);
            }
            else
            {
                dw_tree.UpdateFromJson(list1, "code");
            }

            // The total row is looked up by code '%'; a result of 0 or below means it is absent,
            // and InsertRow(0) appends it at the end.
            ll_i = dw_tree.FindRow("code='%'", 1, dw_tree.RowCount);
            //如果没有总计那就插入一行
            if (ll_i <= 0)
            {
                ll_i = dw_tree.InsertRow(0);
                dw_tree.SetItemString(ll_i, "code", "%");
                dw_tree.SetItemString(ll_i, "name", "所有商品");
            }

            //不计算总计项，直接求和
            foreach (string as_item in ls_cols)
            {
                if (as_item == string.Empty) continue;

                dw_tree.SetItemNull(ll_i, as_item);

                ls_sql = string.Format("sum({0} for all)", as_item);

                ls_value = dw_tree.GetExpression(ls_sql);

                // A sum over no rows is empty and counts as 0, as the DataWindow number conversion gives.
                double.TryParse(ls_value, out ld_value);

                dw_tree.SetItemDouble(ll_i, as_item, ld_value);
                    
            }


            if (ab_redraw)
                dw_tree.SetRedrawOn();
        }

        /// <summary>
        /// Runs xxxx with redraw left alone as part of the query result and always reports success.
        /// </summary>
        public override bool GetOtherResult(IForestConnection zg1, g.xdic qs)
        {
            string ls_sql = string.Empty;
            string ls_value = string.Empty;

            xxxx(false);

            return true;
        }

        /// <summary>
        /// sender may be a caption string or a RadioButton; the unchecked button's event is
        /// ignored, so one selection rebuilds once.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string objv = string.Empty;
            if (sender is string)
                objv = sender as string;
            else if (sender is RadioButton)
            {
                if (!(sender as RadioButton).Checked) return;
                objv = (sender as RadioButton).Text;
            }
            // A new basis clears dw_report, whose rows were filtered by the old class column.
            if (is_type != objv) dw_report.Reset();
            is_type = objv;

            switch (objv)
            {
                case "销售金额":
                case "毛利":
                case "数量":
                    xxxx(true);
                    break;
            }

            
        }

        /// <summary>
        /// Returns one " and …" SQL fragment for a query field, or an empty string when the field
        /// or the trimmed value is empty; full-width spaces are turned into normal spaces before
        /// trimming, and single quotes are doubled.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_sql_filter = string.Empty;
            string ls_type = string.Empty;
            ls_value = ls_value.Replace("　", " ").Trim();

            if ((ls_item == string.Empty || ls_value == string.Empty) && ls_item != "organ")
                return ls_sql_filter;
            switch (ls_item.ToLower())
            {
                // organ is the one field that still filters when empty, falling back to the
                // logged-in SYS.organ_code.
                case "organ":
                    if (ls_value == string.Empty)
                    {
                        ls_sql_filter = string.Format(" and commodity_abc.organ='{0}' ", SYS.organ_code);
                    }
                    else
                    {
                        ls_sql_filter = string.Format(" and commodity_abc.organ='{0}' ", ls_value.Replace("'", "''"));
                    }
                    break;
                case "provider":
                    // Any comma in the value means a provider list: "A01,B02" becomes ",A01,B02,"
                    // and matches a commodity whose provider is B02 because the list contains
                    // ",B02,"; a single value is a prefix LIKE.
                    ls_type = ls_value.StartsWith(",") || ls_value.IndexOf(",") > 0 ? "mpt" : string.Empty;
                    if (ls_type == "mpt")
                    {
                        ls_sql_filter = string.Format(" and '{1}' like concat('%,',commodity.{0},',%') "
                            , ls_item, "," + ls_value.Replace("'", "''") + ",");
                    }
                    else
                    {
                        ls_sql_filter = string.Format(" and commodity.{0} like '{1}%' "
                           , ls_item, ls_value.Replace("'", "''"));
                    }
                    break;
                case "depart":
                    ls_sql_filter = string.Format(" and commodity_abc.{0} like '{1}%' "
                       , ls_item, ls_value.Replace("'", "''"));
                    break;
                // Date fields add no SQL condition here.
                case "startdate":
                case "enddate":
                    break;
                default:
                    ls_sql_filter = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_sql_filter;
        }

        /// <summary>
        /// Drops the recdate1 and recdate2 defaults from the query data after the base fills it.
        /// </summary>
        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            qs.Remove("recdate1");
            qs.Remove("recdate2");
        }


        /// <summary>
        /// Filters dw_report to rows whose class column, chosen from is_type, is LIKE the focused
        /// row's code, so the "%" total row shows every row; then sorts by sum_price descending and
        /// fills the header texts.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ls_sql = "saleabc";
            string ls_value = string.Empty;
            int ll_row = e.RowNumber;
            string ls_title = string.Empty;

            if (sender == null) return;

            // The focused row is recorded before the empty-tree check so GetQueryResult can replay
            // it later.
            dw_tree.il_CurrentRow = e.RowNumber;

            switch (is_type)
            {
                case "销售金额":
                    ls_sql = "saleabc"; break;
                case "数量":
                    ls_sql = "amountabc"; break;
                case "毛利":
                    ls_sql = "profitabc"; break;
            }

            if (dw_tree.RowCount < 1) return;

            ls_value = dw_tree.IsItemNull(ll_row, "code") ? string.Empty : dw_tree.GetItemString(ll_row, "code");
            ls_title = dw_tree.IsItemNull(ll_row, "name") ? string.Empty : dw_tree.GetItemString(ll_row, "name");

            dw_report.SetRedrawOff();
            dw_report.SetFilter(ls_sql + " like '" + ls_value + "'");
            dw_report.Filter();
            dw_report.SetSort("sum_price D");
            dw_report.Sort();

            dw_report.Modify("t_abc.text='" + ls_title + "'");
            dw_report.Modify("t_type.text='" + is_type + "'");

            // Header texts for organ, depart and sort come from the lookup display value of query
            // row 1, with a fixed wording when the field is empty.
            if (dw_query.RowCount > 0)
            {
                ls_value = dw_query.IsItemNull(1, "organ") ? string.Empty : dw_query.GetItemString(1, "organ");
                if (ls_value == string.Empty)
                {
                    ls_value = "全部";
                }
                else
                {
                    ls_value = dw_query.Describe("Evaluate('LookupDisplay(organ)', 1)");
                }
                dw_report.Modify("t_organ.text='" + ls_value + "'");

                ls_value = dw_query.IsItemNull(1, "depart") ? string.Empty : dw_query.GetItemString(1, "depart");
                if (ls_value == string.Empty)
                {
                    ls_value = "全场销售";
                }
                else
                {
                    ls_value = dw_query.Describe("Evaluate('LookupDisplay(depart)', 1)");
                }
                dw_report.Modify("t_depart.text='" + ls_value + "'");

                ls_value = dw_query.IsItemNull(1, "sort") ? string.Empty : dw_query.GetItemString(1, "sort");
                if (ls_value == string.Empty)
                {
                    ls_value = "全场销售";
                }
                else
                {
                    ls_value = dw_query.Describe("Evaluate('LookupDisplay(sort)', 1)");
                }
                dw_report.Modify("t_sort.text='" + ls_value + "'");
            }
            ls_value = string.Empty;
            // A null date becomes 1999-01-01, and any date before 2000 prints as "0000-00-00" for
            // the start or today for the end, e.g. both null gives "0000-00-00 -- " followed by
            // today's date.
            DateTime ldt_start = dw_tree.IsItemNull(ll_row, "startdate") ? new DateTime(1999, 1, 1) : dw_tree.GetItemDateTime(ll_row, "startdate");
            DateTime ldt_end = dw_tree.IsItemNull(ll_row, "enddate") ? new DateTime(1999, 1, 1) : dw_tree.GetItemDateTime(ll_row, "enddate");
            ls_value += ldt_start < new DateTime(2000, 1, 1) ? "0000-00-00" : ldt_start.ToString("yyyy-MM-dd");
            ls_value += " -- ";
            ls_value += ldt_end < new DateTime(2000, 1, 1) ? DateTime.Today.ToString("yyyy-MM-dd") : ldt_end.ToString("yyyy-MM-dd");

            dw_report.Modify("t_datex.text='" + ls_value + "'");
            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// Only after the base query succeeds is the focus handler replayed for il_CurrentRow, so
        /// the report filter and headers match the new data.
        /// </summary>
        public override bool GetQueryResult(IForestConnection zg1, object qs, string as_curentid = "")
        {
            bool b_return = false;

            b_return = base.GetQueryResult(zg1, qs, as_curentid);

            if (!b_return) return false;

            RowFocusChangedEventArgs ev = new RowFocusChangedEventArgs(dw_tree.il_CurrentRow);
            dw_tree_RowFocusChanged(dw_tree, ev);

            return true;
        }
        /// <summary>
        /// The refresh command runs up_commodity_setabc for the current corp id and then rebuilds
        /// the tree; on failure it shows the connection's error and skips the rebuild, and the info
        /// box is cleared in both cases by the finally block.
        /// </summary>
        public override void RightMenuClicked(object sender, System.EventArgs e)
        {
            string ls_value = string.Empty;
            string ls_sql = string.Empty;

            if (sender is string)
            {
                ls_value = sender as string;
            }
            else if (sender is Button)
            {
                ls_value = (sender as Button).Text;
            }

            switch (ls_value)
            {
                case "数据刷新":
                    u_infobox.setinfo("正在生成数据...");
                    try
                    {
                        ls_sql = string.Format("call up_commodity_setabc('{0}','',null,null)", SYS.corpid);
                        if (!zg.ExecuteSQL(ls_sql))
                        {
                            System.Windows.Forms.MessageBox.Show("刷新数据失败！" + zg.ErrorMessage);
                            break;
                        }
                        MsgBox.Show("数据刷新成功!");
                        xxxx(true);
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
    }
}
