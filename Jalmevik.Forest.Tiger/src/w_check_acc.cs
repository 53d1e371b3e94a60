/*
 * A stocktake accounting form built on w_basic_reedit that lists stocktake rows in dw_report and
 * acts on them through the zg database connection. SetFormLayout adds a horizontal button panel,
 * and RightMenuClicked dispatches on the button captions. ue_query first runs up_check_autoset for
 * every (busdate, organ) pair that has negative-degree rows, then runs the base query. Each action
 * walks dw_report reading the ifchoosed, busdate and depart columns, then calls stored procedures
 * or SQL per row while u_infobox shows progress. After a refresh or a cost run, the query is
 * re-run into dw_temp and merged back into dw_report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Form whose rows are keyed by busdate and depart, with ifchoosed marking the rows a user has
    /// selected for an action.
    /// </summary>
    internal class w_check_acc : w_basic_reedit
    {
        public w_check_acc()
            : base()
        {
            is_MenuItems = "m_tree,m_print,m_close";
        }

        public override void SetFormLayout()
        {
            // The base layout runs first, so the visibility and position changes below override
            // whatever it sets.
            base.SetFormLayout();//按钮

            //查询区
            panel1.Visible = true;
            // The query panel is now visible, so the grid is moved to start two pixels below it.
            dw_report.Location = new Point(10, panel1.Bottom + 2);

            //输入栏
            QuickBox.Visible = false;
            label1.Visible = false;

            //横向按钮
            Panel ykm1;
            // RightMenuClicked matches a button's Tag against these same strings, so a caption
            // renamed here needs its case label renamed too.
            ykm1 = CreateHButtonPanel("扎帐刷新,盘盈成本处理,盘点入帐,取消盘点,关闭", 5, 0);
            panel1.Controls.Add(ykm1);
            // Brought to the front so the new panel is not hidden behind other controls already in
            // panel1.
            ykm1.BringToFront();
            ykm1.Location = new Point(200, 5);
        }

        public override void ue_initializtion()
        {
            //取全部数据
            is_sql_where = "   and 1=1             ";
            base.ue_initializtion();
            dw_report.DataWindowObject = "dw_check_acc";
        }
        
        public override bool ue_CloseQuery()
        {
            // Always true, so this form never blocks its own closing.
            return true;
        }

        private static string uf_sqlstr(string as_value)
        {
            // Doubles each single quote so a value can sit inside the '...' literals of the SQL
            // built below, e.g. O'Hara becomes O''Hara; null is returned unchanged.
            return as_value == null ? as_value : as_value.Replace("'", "''");
        }

        /// <summary>
        /// Resolves an action name and runs it over the grid rows; refresh and cost processing also
        /// fill lst_jsoncheck, which is merged into dw_report after the switch.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_Action = string.Empty;
            string ls_busdate = string.Empty;
            string ls_depart = string.Empty;
            string ls_select = string.Empty;
            string ls_pos_code = string.Empty;
            string ls_mess = string.Empty;
            // 1999-01-01 is the fallback busdate used whenever a row's busdate is null.
            DateTime ldt_busdate = new DateTime(1999, 1, 1);
            // dw_report rows are addressed 1-based, from 1 to RowCount.
            int ln_handle = 1;
            int ln_ifchoosed = 0;
            int ln_num = 0;
            int ln_x = 0;
            int ln_Count = 0;
            bool lb_Success = false;
            string ls_sql = string.Empty;
            string ls_new_code = string.Empty;
            string ls_new_name = String.Empty;
            string ls_Url = string.Empty;
            string ls_Port = string.Empty;
            List<xdic> lst_billfath = new List<xdic>();
            List<xdic> lst_jsoncheck = null;
            string ls_get_limit_value = string.Empty;
            bool lb_result = true;
            // The action comes from a button's Tag or from a string passed as sender; any other
            // sender leaves it empty and it falls to the default case.
            if (sender is Button)
            {
                var btn = sender as Button;
                ls_Action = btn.Tag.ToString();
            }
            else if (sender is string)
            {
                ls_Action = sender as string;
            }
            switch (ls_Action)
            {
                case "扎帐刷新":
                    if (MessageBox.Show("将对盘点结存进行刷新,需要耗费些时间!" + "\r\n" + "是否继续操作?", "询问",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) !=
                        System.Windows.Forms.DialogResult.Yes)
                        return;

                    //不需要判断是否盘点完成,直接处理
                    ln_handle = 1;
                    // Every row with a non-empty depart is refreshed; this loop does not filter on
                    // ifchoosed the way the other actions do.
                    while (ln_handle <= dw_report.RowCount)
                    {
                        ln_ifchoosed = dw_report.IsItemNull(ln_handle, "ifchoosed") ? 0 : dw_report.GetItemInt32(ln_handle, "ifchoosed");

                        ldt_busdate = dw_report.IsItemNull(ln_handle, "busdate") ? new DateTime(1999, 1, 1) : dw_report.GetItemDateTime(ln_handle, "busdate");
                        ls_depart = dw_report.IsItemNull(ln_handle, "depart") ? string.Empty : dw_report.GetItemString(ln_handle, "depart");

                        // An empty branch means the row is skipped and the loop moves to the next
                        // index.
                        if (ls_depart == string.Empty)
                            //处理下一行
                        { }
                        else
                        {
                            //清除锁标志的时间
                            ls_sql = "insert into sys_lock(recdate) values(now()); delete from t_acc_stock";
                            if (!zg.ExecuteSQL(ls_sql))
                            {
                                u_infobox.setinfo("");
                                MsgBox.ShowError(zg.ErrorMessage);
                                return;
                            }

                            // Arguments are corpid, the date as yyyy-MM-dd, a literal '%', depart
                            // and op_code, each quoted through uf_sqlstr.
                            ls_sql = string.Format("execute up_check_refresh '{0}','{1}','%','{2}','{3}'", uf_sqlstr(SYS.corpid), ldt_busdate.ToString("yyyy-MM-dd"), uf_sqlstr(ls_depart), uf_sqlstr(op_code));
                            u_infobox.setinfo(string.Format("{0}盘点处理{1}......", ldt_busdate.ToString("yyyy-MM-dd"), ls_depart));
                            if (!zg.ExecuteProc(ls_sql))
                            {
                                u_infobox.setinfo("");
                                MsgBox.ShowError(zg.ErrorMessage);
                                // The lock row is deleted before returning, so a failed refresh
                                // does not leave it in sys_lock.
                                zg.ExecuteSQL("delete from sys_lock");
                                return;
                            }

                            //处理结束
                            ls_sql = "delete from sys_lock";
                            if (!zg.ExecuteSQL(ls_sql))
                            {
                                u_infobox.setinfo("");
                                MsgBox.ShowError(zg.ErrorMessage);
                                return;
                            }
                        }
                        ln_handle++;
                    }
                    u_infobox.setinfo("");
                    // Re-runs the current scope's query into dw_temp; the exported rows are merged
                    // into dw_report at the end of the method.
                    if (GetQueryResult(zg, sr_scope.Text))
                        lst_jsoncheck = dw_temp.ExportJson(1, dw_temp.RowCount);
                    MsgBox.Show("盘点结存刷新成功!");
                    break;
                case "盘点入帐":
                    //先验证上级复核,如果没有上级,就不再验证
                    var ls_checked = Program.GetSystemConfig("CheckMVerify", "status");
                    var lb_verify = false;
                    if (this.CenterID != string.Empty)
                    {
                        lb_verify = ls_checked != "0";
                    }

                    if (lb_verify)
                    {
                        HttpConnection hc = new HttpConnection();
                        ls_Url = Program.Options.GetString(CenterID, "Server");
                        // The port defaults to 7295 when none is configured for CenterID.
                        ls_Port = Program.Options.GetString(CenterID, "Port", "7295");
                        if (ls_Url == string.Empty)
                        {
                            // Without a configured server, the ZBSERVER value is used as the full
                            // address and no port is appended.
                            ls_Url = Program.GetSystemConfig("ZBSERVER", "message");
                        }
                        else
                        {
                            ls_Url = ls_Url + ":" + ls_Port;
                        }
                        // The remote database name is "db" followed by corpid.
                        hc.Database = "db" + SYS.corpid;
                        // A failed connection throws, so nothing is posted when the remote side
                        // cannot be checked.
                        if (!hc.Connect(ls_Url)) throw new WarningException("无法在总部验证调拨单复核情况,不能入帐!");
                        ln_handle = dw_report.FindRow("status<>0 and ifchoosed=1", 1, dw_report.RowCount);
                        ln_handle = 1;
                        while (ln_handle <= dw_report.RowCount)
                        {
                            ln_ifchoosed = dw_report.IsItemNull(ln_handle, "ifchoosed") ? 0 : dw_report.GetItemInt32(ln_handle, "ifchoosed");
                            if (ln_ifchoosed == 0)
                                //处理下一行
                            {
                            }
                            else
                            {
                                ldt_busdate = dw_report.IsItemNull(ln_handle, "busdate") ? new DateTime(1999, 1, 1) : dw_report.GetItemDateTime(ln_handle, "busdate");
                                ls_depart = dw_report.IsItemNull(ln_handle, "depart") ? string.Empty : dw_report.GetItemString(ln_handle, "depart");

                                if (ls_depart == string.Empty)
                                    //处理下一行
                                { }
                                else
                                {
                                    // Runs on the remote connection and finds transfer-type bills
                                    // from the last month, dated up to busdate and exported by
                                    // this depart. They are verified but have no treasurer, their
                                    // importing organ is not of nature 4, they have no state-1
                                    // bill_treasurer entry, and they hold a code counted in
                                    // check_stock_cur for this date and depart.
                                    ls_sql = string.Format(@"select id,import from billdata_fath where recdate>=date_add(now(),interval -1 month) 
								and busdate<='{1}' and export='{2}'
								and organ_code='{0}' and bill_type in ('商品调拨单','商品配送单','商品退库单','商品移库单','批发配送单')
								and verifier is not null and verifier<>''
								and ifnull(treasurer,'')=''
								and not exists(select 1 from sys_organ,sys_depart where sys_organ.code=sys_depart.organ and sys_depart.code=billdata_fath.import and sys_organ.nature=4)
								and not exists(select 1 from bill_treasurer where bill_treasurer.id=billdata_fath.id and bill_treasurer.state=1)
								and exists(select 1 from billdata_chi where code in (select code from check_stock_cur where busdate='{1}' and depart='{2}' and organ='{0}')
								and billdata_fath.id=billdata_chi.id);",
                                        uf_sqlstr(SYS.organ_code), ldt_busdate.ToString("yyyy-MM-dd"), uf_sqlstr(ls_depart));
                                    var lst_check = hc.GetSQLJSon(ls_sql) as List<xdic>;
                                    // Hits are collected across all chosen rows and reported
                                    // together after the loop, so every blocking bill is listed at
                                    // once.
                                    if (lst_check != null && lst_check.Count > 0) lst_billfath.AddRange(lst_check);
                                    // 药业需验证与总部是总共待入量是着一致,一致时再判断未审核的验收入库通知单
                                    if (SYS.corpid == "502050")
                                    {
                                        // The same count runs locally and remotely; int.Parse
                                        // throws a FormatException if either result is not an
                                        // integer, for example an empty string.
                                        ls_sql = string.Format("select count(*) from check_fath where busdate='{0}' and organ=(select organ from sys_depart where code='{1}') and ifnull(verifier,'')<>''", ldt_busdate.ToString("yyyy-MM-dd"), uf_sqlstr(ls_depart));
                                        ls_get_limit_value = zg.GetString(ls_sql);
                                        ln_x = int.Parse(ls_get_limit_value);
                                        ls_get_limit_value = hc.GetString(ls_sql);
                                        ln_num = int.Parse(ls_get_limit_value);
                                        // When both sides have the same number of verified checks,
                                        // only unverified notices sharing a code with this check
                                        // block posting; otherwise any unverified notice for the
                                        // depart blocks it.
                                        if (ln_x == ln_num)
                                        {
                                            ls_sql = string.Format("select organ from sys_depart where code='{0}'", uf_sqlstr(ls_depart));
                                            // ls_new_name is reused here to hold the depart's
                                            // organ code.
                                            ls_new_name = zg.GetString(ls_sql);
                                            ls_sql = string.Format(@"select billdata_fath.bill_type from billdata_fath,billdata_chi where billdata_fath.busdate<='{0}' 
											and billdata_fath.import='{2}' and (billdata_fath.verifier='' or billdata_fath.verifier is null) 
											and billdata_fath.bill_type='商品验收入库通知单' and billdata_chi.id=billdata_fath.id 
											and exists(select 1 from check_fath,check_chi where check_fath.busdate='{0}' and check_fath.organ='{1}' and check_chi.id=check_fath.id and check_chi.code=billdata_chi.code)", ldt_busdate.ToString("yyyy-MM-dd"), uf_sqlstr(ls_new_name), uf_sqlstr(ls_depart));
                                            ls_mess = hc.GetString(ls_sql);
                                            // Any non-empty result is taken as an unverified
                                            // notice and stops the whole action before anything is
                                            // posted.
                                            if (ls_mess != string.Empty)
                                            {
                                                MsgBox.ShowError(ls_mess + "单据总部未审核!");
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            ls_sql = string.Format(@"select bill_type from billdata_fath where busdate<='{0}' and import='{1}' and (verifier='' or verifier is null) and bill_type='商品验收入库通知单'", ldt_busdate.ToString("yyyy-MM-dd"), uf_sqlstr(ls_depart));
                                            ls_mess = hc.GetString(ls_sql);
                                            if (ls_mess != string.Empty)
                                            {
                                                MsgBox.ShowError(ls_mess + "单据总部未审核!");
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            ln_handle++;
                        }
                        if (lst_billfath != null && lst_billfath.Count > 0)
                        {
                            // Lists one "id,import" pair per line for every bill found on any
                            // chosen row.
                            ls_mess = string.Join("\r\n", lst_billfath.Select((row) => row.GetString("id") + "," + row.GetString("import")));
                            MsgBox.ShowError(ls_mess + "单据在入方未复核,请先联系处理!");
                            return;
                        }
                        // Resets the index because the verification loop left it past the last
                        // row.
                        ln_handle = 1;
                    }
                    if (MessageBox.Show("盘点入帐后,将不能取消,是否继续?", "询问",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) !=
                        System.Windows.Forms.DialogResult.Yes)
                        return;
                    // A posted row is deleted and the index is not advanced, since the next row
                    // shifts into the same index; e.g. with 3 rows, after row 2 is posted the old
                    // row 3 becomes row 2 and is read next.
                    while (ln_handle <= dw_report.RowCount)
                    {
                        ln_ifchoosed = dw_report.IsItemNull(ln_handle, "ifchoosed") ? 0 : dw_report.GetItemInt32(ln_handle, "ifchoosed");
                        if (ln_ifchoosed == 0)
                            //处理下一行
                        {
                        }
                        else
                        {
                            ldt_busdate = dw_report.IsItemNull(ln_handle, "busdate") ? new DateTime(1999, 1, 1) : dw_report.GetItemDateTime(ln_handle, "busdate");
                            ls_depart = dw_report.IsItemNull(ln_handle, "depart") ? string.Empty : dw_report.GetItemString(ln_handle, "depart");

                            if (ls_depart == string.Empty)
                                //处理下一行
                            { }
                            else
                            {
                                ls_sql = string.Format("execute up_check_commit '{0}','{1}','{2}','{3}'", uf_sqlstr(SYS.corpid), ldt_busdate.ToString("yyyy-MM-dd"), uf_sqlstr(ls_depart), uf_sqlstr(op_code));
                                u_infobox.setinfo(string.Format("{0}盘点处理{1}......", ldt_busdate.ToString("yyyy-MM-dd"), ls_depart));
                                // A failure stops the loop; rows posted before it are already
                                // committed and removed from the grid.
                                if (!zg.ExecuteProc(ls_sql))
                                {
                                    u_infobox.setinfo("");
                                    MsgBox.ShowError(zg.ErrorMessage);
                                    return;
                                }
                                lb_Success = true;
                                //处理结束
                                dw_report.DeleteRow(ln_handle);
                                continue;
                            }
                        }
                        ln_handle++;
                    }
                    // The success message appears only if at least one row was posted.
                    if (lb_Success) MsgBox.Show("盘点入帐成功!");
                    u_infobox.setinfo("");
                    break;
                case "取消盘点":
                    //检查盘点计算按钮状态是否隐藏(是否被复核人复核),如果复核,禁止操作
                    lb_result = uf_pur("QC", ref ls_get_limit_value);
                    if (!lb_result)
                    {
                        if (ls_get_limit_value != string.Empty)
                            MessageBox.Show(ls_get_limit_value, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (MessageBox.Show("是否确认要取消部门盘点?", "询问",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) !=
                        System.Windows.Forms.DialogResult.Yes)
                        return;
                    // Walks from the last row to the first, so deleting a row never shifts a row
                    // not yet visited; e.g. deleting row 3 of 5 leaves rows 1 and 2 where they
                    // are.
                    ln_handle = dw_report.RowCount;
                    while (ln_handle > 0)
                    {
                        ln_ifchoosed = dw_report.IsItemNull(ln_handle, "ifchoosed") ? 0 : dw_report.GetItemInt32(ln_handle, "ifchoosed");
                        if (ln_ifchoosed == 0)
                            //处理下一行
                        {
                        }
                        else
                        {
                            ldt_busdate = dw_report.IsItemNull(ln_handle, "busdate") ? new DateTime(1999, 1, 1) : dw_report.GetItemDateTime(ln_handle, "busdate");
                            ls_depart = dw_report.IsItemNull(ln_handle, "depart") ? string.Empty : dw_report.GetItemString(ln_handle, "depart");

                            if (ls_depart == string.Empty)
                                //处理下一行
                            { }
                            else
                            {
                                // Both deletes for one row run as a single transaction, keyed by
                                // depart, corpid and busdate.
                                ls_sql = string.Format("delete from check_stock_cur where depart='{2}' and corpid='{0}' and busdate='{1}';" +
                                                        "delete from check_balance where busdate='{1}' and depart='{2}' and corpid='{0}';"
                                        , uf_sqlstr(SYS.corpid), ldt_busdate.ToString("yyyy-MM-dd"), uf_sqlstr(ls_depart), op_code);
                                // A failure stops the loop; rows cancelled earlier stay deleted
                                // from both the tables and the grid.
                                if (!zg.ExecuteSQLTransaction(ls_sql))
                                {
                                    MsgBox.ShowError(zg.ErrorMessage);
                                    return;
                                }
                                lb_Success = true;
                                //处理结束
                                dw_report.DeleteRow(ln_handle);
                            }
                        }
                        ln_handle--;
                    }
                    if (lb_Success) MsgBox.Show("盘点取消成功!");
                    break;
                case "盘盈成本处理":
                    ln_handle = 1;
                    // Chosen rows with a depart are gathered first, so the process dialog is shown
                    // once for all of them.
                    while (ln_handle <= dw_report.RowCount)
                    {
                        ln_ifchoosed = dw_report.IsItemNull(ln_handle, "ifchoosed") ? 0 : dw_report.GetItemInt32(ln_handle, "ifchoosed");
                        ldt_busdate = dw_report.IsItemNull(ln_handle, "busdate") ? new DateTime(1999, 1, 1) : dw_report.GetItemDateTime(ln_handle, "busdate");
                        ls_depart = dw_report.IsItemNull(ln_handle, "depart") ? string.Empty : dw_report.GetItemString(ln_handle, "depart");

                        if (ln_ifchoosed == 0)
                            //处理下一行
                        {
                        }
                        else
                        {
                            if (ls_depart == string.Empty)
                                //处理下一行
                            { }
                            else
                            {
                                var xd = new xdic();
                                xd["busdate"] = ldt_busdate;
                                xd["depart"] = ls_depart;
                                lst_billfath.Add(xd);
                            }
                        }
                        ln_handle++;
                    }
                    // Nothing was chosen, so the action ends silently.
                    if (lst_billfath.Count <= 0) return;
                    //显示成本处理
                    var dp = new w_check_process();
                    // Only OK continues, and the chosen code is read from the dialog's Tag as a
                    // string.
                    var dw = dp.ShowDialog();
                    if (dw != DialogResult.OK) return;
                    ls_pos_code = dp.Tag as string;
                    // An empty code ends the action without running any procedure.
                    if (ls_pos_code == string.Empty) return;
                    //按选中的记录进行逐单处理
                    try
                    {
                        foreach (var xd in lst_billfath)
                        {
                            // Arguments are the date as yyyy-MM-dd, depart and the code chosen in
                            // the dialog.
                            ls_sql = string.Format("execute up_check_proc '{0}','{1}','{2}'",
                                                    xd.GetDateTime("busdate").ToString("yyyy-MM-dd"),
                                                    uf_sqlstr(xd.GetString("depart")), uf_sqlstr(ls_pos_code));
                            u_infobox.setinfo(string.Format("正在计算{0}盘盈进价...", xd.GetString("depart")));
                            // A failed call shows its error and ends the action, before the
                            // success message.
                            if (!zg.ExecuteProc(ls_sql))
                            {
                                MsgBox.ShowError(zg.ErrorMessage);
                                return;
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every exit path, including the early return on failure, so the
                        // status line is always cleared.
                        u_infobox.setinfo("");
                    }
                    // Same re-query and merge as the refresh action.
                    if (GetQueryResult(zg, sr_scope.Text))
                        lst_jsoncheck = dw_temp.ExportJson(1, dw_temp.RowCount);
                    MsgBox.Show("盘盈商品进价处理成功!");
                    break;
                case "关闭":
                    Close();
                    break;
                default:
                    // Actions not handled here go to the base form.
                    base.RightMenuClicked(sender, e);
                    break;
            }

            // Only refresh and cost processing set lst_jsoncheck; its rows are merged into
            // dw_report matched on busdate and depart.
            if (lst_jsoncheck != null) dw_report.UpdateFromJson(lst_jsoncheck, "busdate,depart", "", "ifchoosed", 0, 0);
        }

        /// <summary>
        /// Runs up_check_autoset once per (busdate, organ) pair before the base query, so the grid
        /// is loaded after those adjustments.
        /// </summary>
        public override bool ue_query(object qs, IForestConnection zg1 = null, bool ab_redraw = true)
        {
            var ls_sql = string.Empty;
            var ls_busdate = string.Empty;
            var ls_organ = string.Empty;
            var lb_Result = false;

            //先进行腾挪单位执行,腾挪需要的商品,确保在本单位能够盘点
            ls_sql = string.Format(@"select date_format(check_stock_cur.busdate,'%Y-%m-%d') as busdate,sys_depart.organ from check_stock_cur,sys_depart
				where check_stock_cur.depart=sys_depart.code and check_stock_cur.degree<0
						and sys_depart.organ_code='{0}'
					group by date_format(check_stock_cur.busdate,'%Y-%m-%d'),sys_depart.organ", uf_sqlstr(SYS.organ_code));
            var ls_get_json = zg.GetSQLJSon(ls_sql, "JSon") as List<xdic>;
            foreach (var xd in ls_get_json)
            {
                // busdate arrives as a yyyy-MM-dd string from date_format and is passed to the
                // procedure unchanged.
                ls_busdate = ForestJson.GetItem(xd, "busdate");
                ls_organ = xd.GetString("organ");
                u_infobox.setinfo("正在核实商品实盘数.....");
                ls_sql = string.Format("execute up_check_autoset '{0}','{1}','{2}'", uf_sqlstr(SYS.corpid), uf_sqlstr(ls_busdate), uf_sqlstr(ls_organ));
                // An exception shows its message and returns false, so the base query is not run.
                try
                {
                    zg.ExecuteProc(ls_sql);
                }
                catch (Exception ex)
                {
                    MsgBox.ShowError(ex.Message);
                    return false;
                }
                finally
                {
                    // The status line is cleared after each pair, whether the call succeeded or
                    // threw.
                    u_infobox.setinfo("");
                }
            }
            // The base query runs only after all pairs have been processed.
            lb_Result = base.ue_query(qs);
            return lb_Result;
        }
    }
}
