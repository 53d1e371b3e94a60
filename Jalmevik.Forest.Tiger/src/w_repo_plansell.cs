/*
 * Maintains sales plan rows for departments, categories or stores in an editable report, where the
 * user ticks rows and then either recalculates their achieved figures from the account table or
 * ends them. RightMenuClicked acts on the Tag of a Button sender, matching the two captions given
 * to CreateHButton in SetFormLayout. Rows carry an ifchoosed tick flag, set by the select-all and
 * select-none menu items, and a state column in which 1 means ended; select-all, recalculation and
 * ending all skip ended rows. Recalculation changes only report cells, while ending a plan writes
 * those cells to plan_chi and marks the row ended. AddCondition and GetCommodityQueryString build
 * ' and ...' SQL fragments for the query window and the quick search.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

using Jalmevik;
using Sybase.DataWindow;
using System.Text;
using g;


namespace Jalmevik.Forest.Tiger
{
    class w_repo_plansell : w_basic_report
    {
        public w_repo_plansell()
        {
            // Appends txtInput to ControlList with a comma on each side.
            ControlList += "," + "txtInput" + ",";
        }
        /// <summary>
        /// 设置窗体的布局
        /// </summary>
        public override void SetFormLayout()
        {
            // The split container is hidden and panel1 is moved onto the form itself, docked at
            // the top with a height of 56.
            splitContainer1.Visible = false;
            this.panel1.Parent = this;
            this.panel1.Height = 56;
            this.panel1.Dock = DockStyle.Top;

            // Builds one group of buttons from the comma-separated captions, which are the values
            // RightMenuClicked compares with a Button's Tag. The group sits 30 pixels right of the
            // quick search box and 10 pixels above its top, and its frame caption is cleared.
            GroupBox rb = this.CreateHButton("重算达成金额,结束计划任务", 5, 0);
            this.panel1.Controls.Add(rb);
            rb.Left = this.QuickBox.Location.X + this.QuickBox.Width + 30;
            rb.Text = "";
            rb.Top = this.QuickBox.Location.Y - 10;

        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            dw_report.LibraryList = this.is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_plansell";
            is_query_window = "dw_bill_plan_query";
            // DataWindowClearDate is set to NO. Right-menu clicks on the report go to
            // dw_report_RightMenuClick for select-all and select-none.
            DataWindowClearDate = "NO";

            dw_report.RightMenuClick += new EventHandler(dw_report_RightMenuClick);
        }


        public override bool ue_refresh()
        {
            // After the base refresh, the report is made editable and the row focus indicator is
            // removed. Both steps run between redraw off and on, so the control repaints once. The
            // base result is ignored and true is always returned.
            base.ue_refresh();

            dw_report.SetRedrawOff();
            dw_report.Modify("DataWindow.Readonly='no'");
            dw_report.SetRowFocusIndicator(RowFocusIndicator.Off);
            dw_report.SetRedrawOn();
            return true;
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_rc = string.Empty;
            double ll_raw = 0;
            string ls_colcode = string.Empty;
            bool lb_ret = false;

            string ls_plantype = string.Empty;
            string ls_item = string.Empty;
            string ls_code = string.Empty;
            DateTime ldt_startdate = new DateTime(1999, 1, 1);
            DateTime ldt_enddate = new DateTime(1999, 1, 1);

            string ls_sql = string.Empty;
            string ls_recvalue = string.Empty;
            string ls_id = string.Empty;
            string ls_result = string.Empty;
            string ls_operator = string.Empty;

            //计算实际达成时间
            string ls_endtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            double ld_act_sell = 0;
            double ld_act_ml = 0;
            double ld_act_sh = 0;

            StringBuilder lsb_sql = new StringBuilder();
            List<g.xdic> lo_dic = null;

            ls_operator = op_name;

            // Only a Button sender sets ls_rc. Any other sender leaves it empty, so the click
            // falls to the default branch and is passed to the base class.
            if (sender is Button)
            {
                Button lb_indicate = sender as Button;
                ls_rc = lb_indicate.Tag.ToString();
            }

            switch (ls_rc)
            {
                case "重算达成金额":
                    // At least one ticked row that is still open (state 0) must exist. FindRow
                    // returns a number below 1 when no row matches.
                    ll_raw = dw_report.FindRow("ifchoosed=1 and state=0", 1, dw_report.RowCount);
                    if (ll_raw < 1)
                    {
                        System.Windows.Forms.MessageBox.Show("没有数据行被选中！");
                        return;
                    }
                    //开始刷新
                    try
                    {

                        u_infobox.setinfo("正在重新计算达成金额...");

                        dw_report.SetRedrawOff();
                        for (int i = 1; i <= dw_report.RowCount; i++)
                        {
                            // Rows that are not ticked or are already ended are skipped, and a
                            // null state counts as open.
                            if (dw_report.GetItemDouble(i, "ifchoosed") == 0)
                                continue;
                            ll_raw = dw_report.IsItemNull(i, "state") ? 0 : dw_report.GetItemDouble(i, "state");
                            if (ll_raw == 1) continue;

                            ls_plantype = dw_report.IsItemNull(i, "type") ? string.Empty : dw_report.GetItemString(i, "type");
                            ls_item = dw_report.IsItemNull(i, "item") ? string.Empty : dw_report.GetItemString(i, "item");
                            ls_code = dw_report.IsItemNull(i, "code") ? string.Empty : dw_report.GetItemString(i, "code");
                            // Null dates fall back to a fixed date. Only startdate sets the window
                            // used below: from startdate up to, but not including, the same day
                            // one month later, so a plan starting on the 1st covers that whole
                            // calendar month.
                            ldt_startdate = dw_report.IsItemNull(i, "startdate") ? new DateTime(2000, 1, 1) : dw_report.GetItemDateTime(i, "startdate");
                            ldt_enddate = dw_report.IsItemNull(i, "enddate") ? new DateTime(2000, 1, 1) : dw_report.GetItemDateTime(i, "enddate");
                            // Rows without a plan type or code keep their current figures.
                            if (ls_plantype == string.Empty || ls_code == string.Empty)
                                continue;

                            // The three types differ only in the account filter: 部门 matches depart
                            // exactly, 类别 matches sort by prefix, and 机构 matches organ exactly.
                            switch (ls_plantype)
                            {
                                case "部门":
                                    // Sales and margin come from sale and sale-return rows:
                                    // act_sell is the sum of sum_price, and act_ml is the sum of
                                    // sum_price minus sum_cost. The dates are inserted with
                                    // DateTime's default string form. An empty field is stored as
                                    // 0, and when the query returns no row the loop moves on,
                                    // leaving act_sh as it was.
                                    ls_sql = string.Format("select sum(sum_price) as sum_sell,sum(sum_price -sum_cost) as sum_ml from account where busdate>='{0}' and busdate<'{1}' and resume in('销售退货','销售') and depart='{2}'", ldt_startdate, ldt_startdate.AddMonths(1), uf_sqlquote(ls_code));
                                    lo_dic = zg.GetSQLJSon(ls_sql) as List<xdic>;
                                    if (lo_dic == null || lo_dic.Count < 1) continue;
                                    ls_recvalue = ForestJson.GetItemString(lo_dic[0], "sum_sell");
                                    dw_report.SetItemDouble(i, "act_sell", double.Parse(ls_recvalue == string.Empty || ls_recvalue == "" ? "0" : ls_recvalue));
                                    ls_recvalue = ForestJson.GetItemString(lo_dic[0], "sum_ml");
                                    dw_report.SetItemDouble(i, "act_ml", double.Parse(ls_recvalue == string.Empty || ls_recvalue == "" ? "0" : ls_recvalue));

                                    // act_sh sums sum_cost over stock adjustment entries. The list
                                    // ends with a comma and the pattern is %resume,%, so a resume
                                    // value matches only when it appears in the list followed by a
                                    // comma.
                                    ls_sql = string.Format("select sum(sum_cost) from account where busdate>='{0}' and busdate<'{1}' and '报损,报溢,库存调低,库存调高,盘亏,盘盈,' like concat('%',resume,',%') and depart='{2}'", ldt_startdate, ldt_startdate.AddMonths(1), uf_sqlquote(ls_code));
                                    ls_recvalue = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                                    dw_report.SetItemDouble(i, "act_sh", double.Parse(ls_recvalue == string.Empty || ls_recvalue == "" ? "0" : ls_recvalue));
                                    break;
                                case "类别":
                                    // A % is appended to the code before quoting, so the code
                                    // selects itself and every sort code that starts with it.
                                    ls_sql = string.Format("select sum(sum_price) as sum_sell,sum(sum_price -sum_cost) as sum_ml from account where busdate>='{0}' and busdate<'{1}' and resume in('销售退货','销售') and sort like '{2}'", ldt_startdate, ldt_startdate.AddMonths(1), uf_sqlquote(ls_code + "%"));
                                    lo_dic = zg.GetSQLJSon(ls_sql) as List<xdic>;
                                    if (lo_dic == null || lo_dic.Count < 1) continue;
                                    ls_recvalue = ForestJson.GetItemString(lo_dic[0], "sum_sell");
                                    dw_report.SetItemDouble(i, "act_sell", double.Parse(ls_recvalue == string.Empty || ls_recvalue == "" ? "0" : ls_recvalue));
                                    ls_recvalue = ForestJson.GetItemString(lo_dic[0], "sum_ml");
                                    dw_report.SetItemDouble(i, "act_ml", double.Parse(ls_recvalue == string.Empty || ls_recvalue == "" ? "0" : ls_recvalue));
                                    

                                    ls_sql = string.Format("select sum(sum_cost) from account where busdate>='{0}' and busdate<'{1}' and '报损,报溢,库存调低,库存调高,盘亏,盘盈,' like concat('%',resume,',%') and sort like '{2}'", ldt_startdate, ldt_startdate.AddMonths(1), uf_sqlquote(ls_code + "%"));
                                    ls_recvalue = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                                    dw_report.SetItemDouble(i, "act_sh", double.Parse(ls_recvalue == string.Empty || ls_recvalue == "" ? "0" : ls_recvalue));
                                    break;
                                case "机构":
                                    ls_sql = string.Format("select sum(sum_price) as sum_sell,sum(sum_price -sum_cost) as sum_ml from account where busdate>='{0}' and busdate<'{1}' and resume in('销售退货','销售') and organ='{2}'", ldt_startdate, ldt_startdate.AddMonths(1), uf_sqlquote(ls_code));
                                    lo_dic = zg.GetSQLJSon(ls_sql) as List<xdic>;
                                    if (lo_dic == null || lo_dic.Count < 1) continue;
                                    ls_recvalue = ForestJson.GetItemString(lo_dic[0], "sum_sell");
                                    dw_report.SetItemDouble(i, "act_sell", double.Parse(ls_recvalue == string.Empty || ls_recvalue == "" ? "0" : ls_recvalue));
                                    ls_recvalue = ForestJson.GetItemString(lo_dic[0], "sum_ml");
                                    dw_report.SetItemDouble(i, "act_ml", double.Parse(ls_recvalue == string.Empty || ls_recvalue == "" ? "0" : ls_recvalue));


                                    ls_sql = string.Format("select sum(sum_cost) from account where busdate>='{0}' and busdate<'{1}' and '报损,报溢,库存调低,库存调高,盘亏,盘盈,' like concat('%',resume,',%') and organ='{2}'", ldt_startdate, ldt_startdate.AddMonths(1), uf_sqlquote(ls_code));
                                    ls_recvalue = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                                    dw_report.SetItemDouble(i, "act_sh", double.Parse(ls_recvalue == string.Empty || ls_recvalue == "" ? "0" : ls_recvalue));
                                    break;
                            }

                        }
                    }
                    catch (Exception e1)
                    {
                        // A failed query or a non-numeric result stops the whole loop with a
                        // message, and rows handled earlier keep their new figures. The finally
                        // block then clears the status text and turns redraw back on.
                        System.Windows.Forms.MessageBox.Show(e1.Message);
                        return;
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                        dw_report.SetRedrawOn();
                    }
                    break;
                case "结束计划任务":
                    // This applies the same selection check as recalculation.
                    ll_raw = dw_report.FindRow("ifchoosed=1 and state=0", 1, dw_report.RowCount);
                    if (ll_raw < 1)
                    {
                        System.Windows.Forms.MessageBox.Show("没有数据行被选中！");
                        return;
                    }
                    //检查按钮权限
                    lb_ret = uf_pur("V", ref ls_recvalue);
                    // uf_pur checks permission for this action. When it refuses, its message is
                    // shown if there is one, and nothing is ended.
                    if (!lb_ret)
                    {
                        if (ls_recvalue != string.Empty) MessageBox.Show(ls_recvalue, "提示", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    //询问
                    ll_raw = dw_report.FindRow("ifchoosed=1 and state=0 and act_sell=0", 1, dw_report.RowCount);
                    // If any ticked open row still has act_sell 0, the question defaults to No
                    // (Button2); otherwise it defaults to Yes.
                    if (ll_raw > 0)
                    {
                        if (MessageBox.Show("有达成金额为0的行，结束任务后不能再修改，是否确定结束任务?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                            return;
                    }
                    else
                    {
                        if (MessageBox.Show("结束任务后不能再修改任务数据，是否继续?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                            return;
                    }

                    //开始结束
                    try
                    {

                        u_infobox.setinfo("正在结束计划任务...");

                        dw_report.SetRedrawOff();
                        for (int i = 1; i <= dw_report.RowCount; i++)
                        {
                            if (dw_report.GetItemDouble(i, "ifchoosed") == 0)
                                continue;
                            ll_raw = dw_report.IsItemNull(i, "state") ? 0 : dw_report.GetItemDouble(i, "state");
                            if (ll_raw == 1) continue;

                            ld_act_sell = dw_report.IsItemNull(i, "act_sell") ? 0 : dw_report.GetItemDouble(i, "act_sell");
                            ld_act_ml = dw_report.IsItemNull(i, "act_ml") ? 0 : dw_report.GetItemDouble(i, "act_ml");
                            ld_act_sh = dw_report.IsItemNull(i, "act_sh") ? 0 : dw_report.GetItemDouble(i, "act_sh");
                            // Only margin and loss are rounded to two decimals; act_sell is
                            // written as read.
                            ld_act_ml = Math.Round(ld_act_ml, 2);
                            ld_act_sh = Math.Round(ld_act_sh, 2);
                            ls_code = dw_report.IsItemNull(i, "code") ? string.Empty : dw_report.GetItemString(i, "code");
                            ls_id = dw_report.IsItemNull(i, "id") ? string.Empty : dw_report.GetItemString(i, "id");
                            ls_result = dw_report.IsItemNull(i, "result_remark") ? string.Empty : dw_report.GetItemString(i, "result_remark");

                            // Rows without a code or id are skipped and stay ticked and open.
                            if (ls_code == string.Empty || ls_id == string.Empty)
                                continue;

                            // The state=0 guard leaves plan_chi rows that are already ended in the
                            // database unchanged. The placeholders are filled out of order: {6}
                            // and {7} take ld_act_ml and ld_act_sh, the seventh and eighth
                            // arguments.
                            ls_sql = string.Format("update plan_chi set state=1,act_sell={0},act_ml={6},act_sh={7},end_man='{1}',end_date='{2}',result_remark='{5}' where id='{3}' and code='{4}' and state=0;",
                                ld_act_sell, uf_sqlquote(ls_operator), ls_endtime, uf_sqlquote(ls_id), uf_sqlquote(ls_code), uf_sqlquote(ls_result), ld_act_ml, ld_act_sh);
                            // On the first failed update the method returns. Earlier rows are
                            // already saved and marked ended, later rows are not touched, and the
                            // Refresh after the loop is skipped, while finally still restores
                            // redraw.
                            if (!zg.ExecuteSQL(ls_sql))
                            {
                                global::System.MsgBox.Show(zg.ErrorMessage);
                                return;
                            }
                            // Marking the row ended and unticked keeps it out of later FindRow
                            // checks and out of select-all.
                            dw_report.SetItemDouble(i, "state", 1);
                            dw_report.SetItemDouble(i, "ifchoosed", 0);


                        }
                    }
                    catch (Exception e1)
                    {
                        System.Windows.Forms.MessageBox.Show(e1.Message);
                        return;
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                        dw_report.SetRedrawOn();
                    }
                    dw_report.Refresh();
                    break;

                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        private static string uf_sqlquote(string as_value)
        {
            return as_value == null ? string.Empty : as_value.Replace("'", "''");
        }

        void dw_report_RightMenuClick(object sender, EventArgs e)
        {
            string rc;
            double ld_raw;

            // The command text comes from a string sender or from a menu item's Text. Any other
            // sender is ignored.
            if (sender is string)
            {
                rc = sender as string;
            }
            else if (sender is System.Windows.Forms.ToolStripMenuItem)
            {
                rc = (sender as System.Windows.Forms.ToolStripMenuItem).Text;
            }
            else
                return;

            switch (rc)
            {
                case "全选":
                case "全否":
                    // Nothing changes while ib_verify is true. Otherwise every open row is ticked
                    // (全选) or unticked (全否), and ended rows keep their flag.
                    if (ib_verify) return;
                    dw_report.SetRedrawOff();
                    for (int i = 1; i <= dw_report.RowCount; i++)
                    {
                        ld_raw = dw_report.IsItemNull(i, "state") ? 0 : dw_report.GetItemDouble(i, "state");
                        if (ld_raw == 1) continue;
                        dw_report.SetItemDouble(i, "ifchoosed", rc == "全选" ? 1 : 0);
                    }
                    dw_report.SetRedrawOn();
                    dw_2.SetRedrawOn();
                    break;

            }

        }

        public override string GetCommodityQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
        {
            string ls_sql = string.Empty;
            string ls_return;
            string ls_result;

            // ab_choose is always cleared. The first rule that matches returns its fragment, and
            // later rules are not tried.
            ab_choose = false;
            as_info = as_info.Trim();

            ///优先级递次1, 完全匹配成功后, 其它快捷规则不执行------------------
            if (as_info.Length >= 6)
            {
                //计划编码匹配
                ls_sql = string.Format("select count(*),max(code) from plan_chi where id='{0}' and exists(select 1 from plan_fath where id=plan_chi.id and enddate>=startdate) ", uf_sqlquote(as_info));
                // Only plans whose parent has enddate on or after startdate are counted. Only the
                // first character of the returned text is parsed, so any count of 1 or more passes
                // and 0 fails.
                ls_result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                if (int.Parse(ls_result.Substring(0, 1)) >= 1)
                {
                    ls_return = string.Format(" and plan_fath.id='{0}' ", uf_sqlquote(as_info));
                    return ls_return;
                }

            }

            // Inputs of three to five characters skip the plan id check and try only the manager
            // match. Inputs shorter than three characters return an empty string.
            if (as_info.Length >= 3)
            {
                ls_sql = string.Format("select count(*) from plan_chi where manager='{0}' and exists(select 1 from plan_fath where id=plan_chi.id and enddate>=startdate) ", uf_sqlquote(as_info));
                ls_result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");

                if (int.Parse(ls_result.Substring(0, 1)) >= 1)
                {
                    ls_return = string.Format(" and plan_chi.manager='{0}' ", uf_sqlquote(as_info));

                    return ls_return;

                }

            }

            return string.Empty;
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_add = string.Empty;
            string ls_comcode = string.Empty;

            // Full-width spaces become normal spaces before trimming. An empty item or value adds
            // no condition.
            ls_value = ls_value.Replace("　", " ");
            ls_value = ls_value.Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_add;

            switch (ls_item.ToLower())
            {
                case "type":
                    ls_add = string.Format(" and plan_fath.type='{0}' ", uf_sqlquote(ls_value));
                    break;
                case "id":
                    ls_add = string.Format(" and plan_fath.id='{0}' ", uf_sqlquote(ls_value));
                    break;
                case "code":
                    ls_add = string.Format(" and plan_fath.id in(select id from plan_chi where code='{0}') ", uf_sqlquote(ls_value));
                    break;
                case "manager":
                    ls_add = string.Format(" and plan_fath.id in(select id from plan_chi where manager='{0}') ", uf_sqlquote(ls_value));
                    break;
                // Keeps the first eight characters (the year-month- part of a yyyy-MM-dd value)
                // and appends 01, so a value ending in -17 becomes the first of its month. Values
                // shorter than eight characters make Substring throw.
                case "busdate1":
                    //查询月初至查询日的当前月达成计划
                    ls_add = string.Format(" and plan_fath.startdate>='{0}' ", uf_sqlquote(ls_value.Substring(0, 8) + "01"));
                    break;
                case "busdate2":
                    ls_add = string.Format(" and plan_fath.startdate<='{0}' ", uf_sqlquote(ls_value));
                    break;
                case "recdate1":
                    // The first ten characters (the date part) get 00:00:01 for this lower bound,
                    // and recdate2 adds 23:59:59 for the upper bound. Values shorter than ten
                    // characters make Substring throw.
                    ls_add = string.Format(" and plan_fath.recdate>='{0}' "
                        , uf_sqlquote(string.Format("{0} 00:00:01", ls_value.Substring(0, 10))));
                    break;
                case "recdate2":
                    ls_add = string.Format(" and plan_fath.recdate<='{0}' "
                        , uf_sqlquote(string.Format("{0} 23:59:59", ls_value.Substring(0, 10))));
                    break;

                // Unknown keys go to the base AddCondition.
                default:
                    ls_add = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_add;
        }

    }
}
