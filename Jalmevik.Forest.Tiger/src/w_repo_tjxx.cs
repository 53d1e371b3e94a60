/*
 * Shows price-promotion rows (pop_info joined to commodity) in a report grid and lets the user
 * stop or postpone the selected promotions. Radio buttons build a DataWindow filter in ls_filter.
 * That filter is applied to the grid and also added to the server query through
 * SetOtherQueryCondition, while ai_days feeds the default "days" condition. ue_stop and
 * ue_postpone each collect SQL in StringBuilders and run it in one transaction through
 * zg.ExecuteSQLTransaction. When CenterID is empty they also clone the source
 * adjust_fath/adjust_chi bills under new bill_034 numbers as '特价终止延期单' records. After a successful
 * postpone, special-cost rows that are still active are gathered into draft '特供价通知单' bills and
 * opened in w_bill_specicost for the user to finish.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_tjxx : w_basic_zgreport
    {
        /// <summary>
        /// Default value for the "days" query condition, pushed in by ModifyDefaultQueryData. Every
        /// radio change resets it to 7, and '全部特价' widens it to 9999 so older promotions are not
        /// cut off.
        /// </summary>
        public int ai_days = 7;
        /// <summary>
        /// Shared by two paths: radio_CheckedChanged applies it to the loaded grid, and
        /// SetOtherQueryCondition adds it to the SQL of the next query.
        /// </summary>
        public string ls_filter = "";		//过滤字符串
        /// <summary>
        /// Appended unchanged by AddOtherCondition, so any text put here must start with its own "
        /// and ".
        /// </summary>
        public string is_where = string.Empty;        //其它条件  
        public w_repo_tjxx()			//构造函数
        {
        }
        /// <summary>
        /// Binds the window to the commodity table and its query and report DataWindow objects. It
        /// also registers the stop and postpone menu items, which SetMenuEnabled then enables.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_repo_tjxx_query";
            dw_report.DataWindowObject = "dw_report_tjtx";
            // The menu list is comma-delimited on both sides, so each item can be matched as
            // ",name,".
            is_MenuItems += ",m_stop,m_postpone,";
            dw_report.IsMouseLeftUnSelected = false;
        }
        /// <summary>
        /// Enables the two menu items this window adds and leaves every other item to the base
        /// class; it always reports true.
        /// </summary>
        public override Boolean SetMenuEnabled(String as_menu)
        {
            switch (as_menu)
            {
                case "m_stop":
                    ue_setMenu("m_stop", "enabled", "true");
                    break;
                case "m_postpone":
                    ue_setMenu("m_postpone", "enabled", "true");
                    break;
                default:
                    base.SetMenuEnabled(as_menu);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the grid filter from a tag. The tag comes either from a string passed as sender
        /// (a direct call) or from the Tag of the RadioButton that raised the event.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_tag = string.Empty;
            string ls_where = string.Empty;
            if (sender != null && sender is string)
            {
                ls_tag = sender as string;
            }
            else
            {
                // Any sender that is not a string must be a RadioButton. The event for the button
                // being unchecked returns here, so only the newly checked button refilters.
                if (!(sender as RadioButton).Checked)
                    return;
                ls_tag = (sender as RadioButton).Tag.ToString();
            }

            // Reset on every call, so only the '全部特价' branch leaves a wider day range in place.
            ai_days = 7;
            dw_report.SetRedrawOff();
            // Dates are inserted as yyyy-MM-dd into date('...') inside a DataWindow filter
            // expression. For example, '今日开始' gives startdate=date('<today>'). An unknown tag
            // leaves ls_filter as the previous call set it.
            switch (ls_tag)
            {
                case "待处理":
                    // Matches rows that end today, start today, or start tomorrow. {0} is today
                    // and {1} is tomorrow.
                    ls_filter = string.Format("(enddate=date('{0}') or startdate=date('{1}') or startdate=date('{0}'))", DateTime.Today.ToString("yyyy-MM-dd"), DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
                    break;
                case "正在执行":
                    ls_filter = string.Format("enddate>=date('{0}')", DateTime.Today.ToString("yyyy-MM-dd"));
                    break;
                case "今日开始":
                    ls_filter = string.Format("startdate=date('{0}')", DateTime.Today.ToString("yyyy-MM-dd"));
                    break;
                case "今日结束":
                    ls_filter = string.Format("enddate=date('{0}')", DateTime.Today.ToString("yyyy-MM-dd"));
                    break;
                case "明日开始":
                    ls_filter = string.Format("startdate=date('{0}')", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
                    break;
                case "明日结束":
                    ls_filter = string.Format("enddate=date('{0}')", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
                    break;
                case "全部特价":
                    // Clears the date filter so every promotion with a code is shown.
                    ai_days = 9999;
                    ls_filter = "";
                    break;
                default:
                    break;
            }
            // ls_where starts empty, so the result is an optional " and " followed by the
            // non-empty-code test. With an empty filter the whole expression is just " (not
            // isnull(code)) and code<>'' ".
            ls_where = ls_where + (ls_filter == string.Empty ? string.Empty : " and ") + " (not isnull(code)) and code<>'' ";

            // Redraw stays off from before the switch until the filter has been applied, so the
            // grid repaints once.
            dw_report.SetFilter(ls_filter + ls_where);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }
        /// <summary>
        /// 终止中间
        /// </summary>
        /// <returns></returns>
        public override bool ue_stop()
        {
            // Ends the selected promotions as of yesterday. The method gets its result in stages:
            // it walks the selected rows, keeps the still-running ones, queues the log, pop_info
            // and commodity SQL plus optional cloned stop bills, and commits it all in one
            // transaction. It returns false on cancel or failure and true otherwise.
            bool lb_ret = true;
            int ll_count = 0;
            int ll_find = 0;
            DateTime ld_startdate = new DateTime(2000, 1, 10);
            DateTime ld_enddate = new DateTime(2000, 1, 1);
            String ls_kd = string.Empty;
            String ls_kd_list = string.Empty;
            String ls_code = string.Empty;
            String ls_code_list = string.Empty;
            String ls_sql = string.Empty;
            // Written into operator_log as the workstation of the stop entries.
            String ls_workstation = base_function.GetLocalComputerName();
            string ls_billid = string.Empty;
            string ls_organ = string.Empty;
            string ls_bill_type = string.Empty;
            string ls_id_new = string.Empty;
            StringBuilder lsb_sql = new StringBuilder();
            // Numbering series for the cloned stop bills. Its "message" config also supplies part
            // of the number prefix.
            string ls_config = "bill_034";
            string ls_nd = string.Empty;
            string ls_moreitem = string.Empty;
            string ls_codes = string.Empty;

            // FindRow returns 0 when nothing is selected. In that case no SQL runs, but the
            // price-tag service call at the end still happens.
            ll_count = dw_report.FindRow("isSelected()", 1, dw_report.RowCount);
            if (ll_count > 0)
            {
                if (MessageBox.Show("是否确定终止选中的特价?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                {
                    return false;
                }
                dw_report.SetRedrawOff();
                // Walks the selected rows in order. The steps at the end of the loop move the
                // search start past the current row and stop once it passes RowCount.
                while (ll_count > 0)
                {
                    // A null enddate becomes a past value, so such a row always fails the enddate
                    // >= today test below and is not stopped.
                    ld_startdate = dw_report.IsItemNull(ll_count, "startdate") ? new DateTime(2000, 1, 1) : dw_report.GetItemDateTime(ll_count, "startdate");
                    ld_enddate = dw_report.IsItemNull(ll_count, "enddate") ? new DateTime(1990, 1, 1) : dw_report.GetItemDateTime(ll_count, "enddate");

                    // Only promotions with a valid range that have not yet ended are stopped. For
                    // example, a row running from the 1st to the 10th is stopped when today is the
                    // 5th, but a row that ended yesterday is skipped.
                    if (ld_startdate <= ld_enddate && ld_enddate >= DateTime.Today)
                    {
                        ls_kd = dw_report.IsItemNull(ll_count, "kd") ? string.Empty : dw_report.GetItemString(ll_count, "kd");
                        ls_code = dw_report.IsItemNull(ll_count, "code") ? string.Empty : dw_report.GetItemString(ll_count, "code");
                        // Both the kd and the code must be present. Otherwise the row is left as
                        // it is and adds nothing to the IN lists.
                        if (ls_kd != string.Empty && ls_code != string.Empty)
                        {
                            // Builds quoted, escaped, comma-separated IN lists. Codes A and B
                            // become 'A','B'.
                            ls_code_list += (ls_code_list == string.Empty ? string.Empty : ",") + "'" + of_sql_escape(ls_code) + "'";
                            ls_kd_list += (ls_kd_list == string.Empty ? string.Empty : ",") + "'" + of_sql_escape(ls_kd) + "'";
                            // Mirrors the stop in the grid right away. ResetUpdateStatus after the
                            // commit keeps this change from counting as a pending edit.
                            dw_report.SetItemDateTime(ll_count, "enddate", DateTime.Today.AddDays(-1));
                        }
                    }
                    ll_find = ll_count + 1;
                    ll_count = 0;
                    if (ll_find <= dw_report.RowCount)
                        ll_count = dw_report.FindRow("isSelected()", ll_find, dw_report.RowCount);
                }
                dw_report.SetRedrawOn();

                // Empty when no selected row qualified. Then nothing is executed and no success
                // message appears.
                if (ls_kd_list != string.Empty)
                {
                    // Bumps moditime on the affected commodities in the same transaction.
                    ls_sql = string.Format("update commodity set moditime=now() where code in ({0});", ls_code_list);
                    lsb_sql.AppendLine(ls_sql);
                    // The log insert comes before the pop_info update so that date_format(enddate)
                    // still records the old end date. Reversing the two statements would log the
                    // new date as the old one.
                    ls_sql = string.Format(@"insert into operator_log(corpid,oprtime,oprcode,oprname,workstation,oprinfo)
							select 
								corpid,
								now() as oprtime,
								'{1}' as oprcode,
								'{2}' as oprname,
								'{3}' as workstation,
								concat('终止',billid,',',code,'特价,原结束日期:',date_format(enddate,'%Y-%m-%d'),'新结束日期:',date_format(date_add(now(),interval -1 day),'%Y-%m-%d'),',KD:',kd) as oprinfo
							from pop_info where kd in ({0});
						update pop_info set enddate=date_add(date_format(now(),'%Y-%m-%d'),interval -1 day),remark='手动终止' where kd in ({0});"
                    , ls_kd_list, of_sql_escape(op_code), of_sql_escape(op_name), of_sql_escape(ls_workstation));
                    lsb_sql.AppendLine(ls_sql);
                    // An empty CenterID selects the branch that also writes stop bills for the
                    // organs found below.
                    if (CenterID == string.Empty)
                    {
                        List<xdic> ldic = OrganInfo["OrganDic"] as List<xdic>;
                        // Organs whose nature is 9 are left out of bill generation.
                        ldic = ldic.FindAll(row => row.GetInt32("nature") != 9);
                        if (ldic != null && ldic.Count > 0)
                        {
                            ls_organ = "'" + string.Join("','", ldic.Select(row => row.GetString("code"))) + "'";
                            // The DataWindow filter expression limits the export to selected rows
                            // whose organ is in the quoted list built just above.
                            List<xdic> ldic_todo = dw_report.ExportJson(1, dw_report.RowCount, "isSelected() and organ in (" + ls_organ + ")", "");
                            if (ldic_todo != null && ldic_todo.Count > 0)
                            {
                                // One new bill per distinct source billid, bill_type, startdate
                                // and enddate. Rows that share all four values share one new
                                // number.
                                var group = ldic_todo.GroupBy(row => new Tuple<string, string, DateTime, DateTime>(row.GetString("billid"), row.GetString("bill_type"), row.GetDateTime("startdate"), row.GetDateTime("enddate")));
                                foreach (var item in group)
                                {
                                    ls_billid = item.Key.Item1;
                                    ls_bill_type = item.Key.Item2;
                                    ld_startdate = item.Key.Item3;
                                    ld_enddate = item.Key.Item4;
                                    // The numbering prefix is the organ code from its third
                                    // character on, followed by the first two characters of the
                                    // bill_034 "message" config. Substring throws if the organ code
                                    // is too short.
                                    ls_nd = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_config, "message", ""), 2);
                                    // An empty number skips this group silently, and the rest of
                                    // the transaction still runs.
                                    ls_id_new = zg.GetServerBillid(SYS.corpid, ls_config, ls_nd);
                                    if (ls_id_new == string.Empty)
                                        continue;

                                    List<xdic> ldic_map = ldic_todo.FindAll(row => row.GetString("billid") == ls_billid && row.GetString("bill_type") == ls_bill_type && row.GetDateTime("startdate") == ld_startdate && row.GetDateTime("enddate") == ld_enddate);
                                    if (ldic_map == null || ldic_map.Count <= 0)
                                        continue;

                                    ls_moreitem = "," + string.Join(",", ldic_map.Select(row => row.GetString("organ"))) + ",";
                                    var group1 = ldic_map.GroupBy(row => new Tuple<string>(row.GetString("organ")));
                                    foreach (var organgroup in group1)
                                    {
                                        ls_moreitem = "," + string.Join(",", organgroup.Key.Item1) + ",";
                                    }
                                    // Sets moreitem to the distinct organ codes of the group
                                    // joined by commas. Rows in organs 01, 01 and 02 give "01,02".
                                    ls_moreitem = string.Join(",", group1.Select(row => row.Key.Item1));

                                    // Codes of this group only, quoted and escaped, which limit
                                    // which detail lines are copied.
                                    ls_codes = "'" + string.Join("','", ldic_map.Select(row => of_sql_escape(row.GetString("code")))) + "'";
                                    // Copies the source bill's detail lines for these codes under
                                    // the new id. Each copy gets a fresh uuid() as its kd, so no
                                    // existing row's kd is reused.
                                    ls_sql = string.Format(@"insert into adjust_chi(corpid,id,code,barcode,costprice,price,memprice,spec_costprice,spec_price,cost_old,cost_new,price_old,price_new,memp_old,memp_new,bprice_old,bprice_new,sum_sell,agio,amount,minamou_buy,maxamou_buy,coefficient_old,coefficient_new,min_stock_old,min_stock_new,max_stock_old,max_stock_new,state,status,style,item_source,item_target,jyfs,acctype,provider,contractid,provider_list,jsdate,jedate,ssdate,sedate,stock_amou,stock_cost,remark,isplu,kd,tick)
										select corpid,'{1}' as id,code,barcode,costprice,price,memprice,spec_costprice,spec_price,cost_old,cost_new,price_old,price_new,memp_old,memp_new,bprice_old,bprice_new,sum_sell,agio,amount,minamou_buy,maxamou_buy,coefficient_old,coefficient_new,min_stock_old,min_stock_new,max_stock_old,max_stock_new,state,status,style,item_source,item_target,jyfs,acctype,provider,contractid,provider_list,jsdate,jedate,ssdate,sedate,stock_amou,stock_cost,remark,isplu,uuid() as kd,tick from adjust_chi
											where id='{0}' and code in ({2});", of_sql_escape(ls_billid), of_sql_escape(ls_id_new), ls_codes);
                                    lsb_sql.AppendLine(ls_sql);

                                    // Copies the source header under the new id with type '终止' and
                                    // the group's end date. The current operator is set as both
                                    // operator and verifier, the source bill_type is stored in
                                    // provider, and the new bill_type is fixed.
                                    ls_sql = string.Format(@"insert into adjust_fath(corpid,id,billid,provider,contractid,vip_type,type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,sum_cost,sum_price,spec_price,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type)
										select corpid,'{1}' as id,'{0}' as billid,bill_type as provider,contractid,vip_type,'终止' as type,busdate,agio,startdate,'{2}' as enddate,starttime,endtime,organ,depart,spfw,amount,sum_cost,sum_price,spec_price,manager,'{3}' as operator,'{3}' as verifier,'' as treasurer,head_tre,now() as recdate,now() as ver_date,tre_date,hea_date,'{4}' as moreitem,remark,organ_code,'特价终止延期单' as bill_type from adjust_fath
											where id='{0}';", of_sql_escape(ls_billid), of_sql_escape(ls_id_new), ld_enddate.ToString("yyyy-MM-dd"), of_sql_escape(op_name), of_sql_escape(ls_moreitem));
                                    lsb_sql.AppendLine(ls_sql);

                                }
                            }
                        }
                    }

                    // Logs, pop_info and commodity updates and the cloned bills commit or fail
                    // together.
                    if (!zg.ExecuteSQLTransaction(lsb_sql.ToString()))
                    {
                        MsgBox.ShowError("特价终止失败:" + zg.ErrorMessage);
                        return false;
                    }
                    else
                    {
                        MsgBox.Show("特价已终止!");
                        // SelectRow(0, false) clears every selection once the stop has been saved.
                        dw_report.ResetUpdateStatus();
                        dw_report.SelectRow(0, false);
                    }
                }

            }
            // Runs on every path that gets this far, including when nothing was selected, so the
            // electronic price tags are re-sent.
            zg.Tips = "传送电子价签";
            zg.ServiceInvoke("SendCommodityPriceTag", null);
            return lb_ret;
        }
        /// <summary>
        /// 延期
        /// </summary>
        /// <returns></returns>
        public override bool ue_postpone()
        {
            // The base end date comes from dw_main's current row, while the rows actually extended
            // are the ones selected in dw_report.
            if (dw_main.il_CurrentRow <= 0 || dw_main.il_CurrentRow > dw_main.RowCount)
                return false;
            DateTime ld_enddate;
            if (dw_main.IsItemNull(dw_main.il_CurrentRow, "enddate"))
                ld_enddate = DateTime.Today;
            else
                ld_enddate = dw_main.GetItemDateTime(dw_main.il_CurrentRow, "enddate");
            bool lb_ret = true;
            string ls_sql_begin = string.Empty;
            string ls_end = string.Empty;
            string ls_sql_end = string.Empty;
            StringBuilder lsb_sql_begin = new StringBuilder();
            StringBuilder lsb_sql_end = new StringBuilder();
            string ls_kds = string.Empty;
            Int32 ll_row = 1;
            string ls_config = "bill_034";
            string ls_nd = string.Empty;
            string ls_organ = string.Empty;
            string ls_id_new = string.Empty;
            string ls_billid = string.Empty;
            string ls_id = string.Empty;
            string ls_bill_type = string.Empty;
            bool lb_spec_show = false;

            // This flag tells w_postpone whether to show its check option. lb_ret is also the
            // value returned after a successful postpone, so callers get this setting rather than
            // a plain success flag.
            lb_ret = this.GetWindowConfig("w_bill_agio", "spec_postpone", "message", "").ToUpper() == "YES";

            w_postpone w = new w_postpone();
            w.iShowCheck = lb_ret;
            // The dialog receives the current end date as text in Tag. It hands back either an
            // xdic with enddate and a spec_costprice flag, or a date string.
            w.Tag = ld_enddate.ToString("yyyy-MM-dd");
            DialogResult li_rtn = w.ShowDialog();
            if (li_rtn != DialogResult.OK)
                return false;
            if (w.Tag == null)
                return false;
            if (w.Tag is xdic)
            {
                xdic ldic = w.Tag as xdic;
                ls_end = ldic.GetDateTime("enddate").ToString("yyyy-MM-dd");
                lb_spec_show = ldic.GetString("spec_costprice") == "YES";
            }
            else
            {
                ls_end = w.Tag.ToString();
                if (!base_function.IsDateTime(ls_end))
                    return false;
            }
            // The new date must be later than the base end date. Choosing the same day, for
            // example, returns false without changes.
            if (DateTime.Parse(ls_end) <= ld_enddate)
                return false;

            List<xdic> ldic_todo = dw_report.ExportJson(1, dw_report.RowCount, "IsSelected()", "");
            // A single selected row that ended more than 7 days ago blocks the whole postpone.
            // With today on the 20th, a row ending on the 12th (before the 13th) is refused.
            List<xdic> ldic_tmp = ldic_todo.FindAll(row => row.GetDateTime("enddate") < DateTime.Today.AddDays(-7));
            if (ldic_tmp.Count > 0)
            {
                MsgBox.Show("已结束超过7天的特价无法延期,请重新制单");
                return false;
            }
            // Two buffers are built. lsb_sql_begin holds the primary updates and runs first, and
            // lsb_sql_end holds re-applied updates and log inserts and runs after everything else.
            foreach (xdic row in ldic_todo)
            {
                ls_sql_begin = string.Format("update pop_info set enddate='{1}' where kd='{0}';", of_sql_escape(row.GetString("kd")), of_sql_escape(ls_end));
                lsb_sql_begin.AppendLine(ls_sql_begin);
                // Queued in the second buffer, after the overlap trim below. A selected row cut
                // short by that trim gets the new date back unless its stored end date equals the
                // grid's original value.
                ls_sql_begin = string.Format("update pop_info set enddate='{1}' where kd='{0}' and enddate<>'{2}';", of_sql_escape(row.GetString("kd")), of_sql_escape(ls_end), of_sql_escape(row.GetString("enddate")));
                lsb_sql_end.AppendLine(ls_sql_begin);

                // For this one corpid only, special-cost rows for the same code and organ are also
                // extended, but never shortened.
                if (SYS.corpid == "501695")
                {
                    ls_sql_begin = string.Format("update specicost_info set enddate='{2}' where code='{0}' and organ='{1}' and enddate<'{2}';", of_sql_escape(row.GetString("code")), of_sql_escape(row.GetString("organ")), of_sql_escape(ls_end));
                    lsb_sql_begin.AppendLine(ls_sql_begin);
                }
                // Only special-cost rows created by a '特供价通知单' bill linked through the adjust_fath
                // chain of this row's bill are extended.
                if (lb_spec_show)
                {
                    ls_id = row.GetString("billid");
                    ls_sql_begin = string.Format("update specicost_info set enddate='{2}' where code='{0}' and organ='{1}' and "
                            + " enddate<'{2}' and billid in (select id from adjust_fath where billid in (select id from adjust_fath where id=(select billid from adjust_fath where id='{3}')) and bill_type='特供价通知单');", of_sql_escape(row.GetString("code")), of_sql_escape(row.GetString("organ")), of_sql_escape(ls_end), of_sql_escape(ls_id));
                    lsb_sql_begin.AppendLine(ls_sql_begin);
                }
                // The exported row is reused as an operator_log record. to_sql builds an insert
                // from just the six listed columns.
                row["corpid"] = SYS.corpid;
                row["oprtime"] = DateTime.Now;
                row["oprcode"] = op_code;
                row["oprname"] = op_name;
                row["workstation"] = WorkStation;
                row["oprinfo"] = string.Format("延期特价,id:{0},code:{1},enddate:{2}", row.GetString("billid"), row.GetString("code"), ls_end);
                ls_sql_begin = ForestJson.to_sql(row, "operator_log", "", "corpid,oprtime,oprcode,oprname,workstation,oprinfo", "", ";",0);
                lsb_sql_end.AppendLine(ls_sql_begin);
            }
            // An empty buffer means no row was selected, so there is nothing to commit.
            if (lsb_sql_begin.Length < 10)
                return false;
            ld_enddate = DateTime.Parse(ls_end);
            ls_kds = "'" + string.Join("','", ldic_todo.Select(row => of_sql_escape(row.GetString("kd")))) + "'";
            // Ends overlapping promotions from other bills that have the same code, depart and
            // bill_type the day before the selected row starts. Example: a selected row runs from
            // the 5th to the new end on the 30th, and another bill covers the 20th to the 25th.
            // That other row's end becomes the 4th. This runs after the first updates, so p1
            // already has the new end date.
            ls_sql_begin = string.Format(@"update pop_info inner join pop_info p1 on p1.kd in ({0}) and p1.code=pop_info.code and p1.depart=pop_info.depart and p1.bill_type=pop_info.bill_type and p1.enddate>=pop_info.startdate and p1.startdate<=pop_info.enddate
				set pop_info.enddate=date_add(p1.startdate,interval -1 day)
				where pop_info.billid<>p1.billid;", ls_kds);
            lsb_sql_begin.AppendLine(ls_sql_begin);
            //多门店系统需要进行通知
            if (CenterID == string.Empty)
            {
                List<xdic> ldic = OrganInfo["OrganDic"] as List<xdic>;
                // Unlike ue_stop, this also requires the organ to have a centerid.
                ldic = ldic.FindAll(row => row.GetInt32("nature") != 9 && row.GetString("centerid") != string.Empty);
                if (ldic != null && ldic.Count > 0)
                {
                    ls_organ = "'" + string.Join("','", ldic.Select(row => row.GetString("code"))) + "'";
                    List<xdic> ldic_todo1 = dw_report.ExportJson(1, dw_report.RowCount, "isSelected() and organ in (" + ls_organ + ")", "");
                    if (ldic_todo1 != null && ldic_todo1.Count > 0)
                    {
                        // Grouped without startdate, so rows of one bill that share an end date
                        // get one postpone bill.
                        var group = ldic_todo1.GroupBy(row => new Tuple<string, string, DateTime>(row.GetString("billid"), row.GetString("bill_type"), row.GetDateTime("enddate")));
                        foreach (var item in group)
                        {
                            ls_billid = item.Key.Item1;
                            ls_bill_type = item.Key.Item2;
                            ld_enddate = item.Key.Item3;
                            // Same number prefix rule as in ue_stop. Substring throws if the organ
                            // code is shorter than two characters.
                            ls_nd = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_config, "message", ""), 2);
                            ls_id_new = zg.GetServerBillid(SYS.corpid, ls_config, ls_nd);
                            if (ls_id_new == string.Empty)
                                continue;

                            List<xdic> ldic_map = ldic_todo1.FindAll(row => row.GetString("billid") == ls_billid && row.GetString("bill_type") == ls_bill_type && row.GetDateTime("enddate") == ld_enddate);
                            if (ldic_map == null || ldic_map.Count <= 0)
                                continue;

                            ls_organ = "," + string.Join(",", ldic_map.Select(row => row.GetString("organ"))) + ",";
                            var group1 = ldic_map.GroupBy(row => new Tuple<string>(row.GetString("organ")));
                            foreach (var organgroup in group1)
                            {
                                ls_organ = "," + string.Join(",", organgroup.Key.Item1) + ",";
                            }
                            // Distinct organs of the group, joined by commas. The special-cost
                            // query after the commit reads this value again.
                            ls_organ = string.Join(",", group1.Select(row => row.Key.Item1));
                            // Despite the name, this now holds the group's quoted codes. The
                            // special-cost query after the commit uses it as its code list.
                            ls_kds = "'" + string.Join("','", ldic_map.Select(row => of_sql_escape(row.GetString("code")))) + "'";
                            ls_sql_begin = string.Format(@"insert into adjust_chi(corpid,id,code,barcode,costprice,price,memprice,spec_costprice,spec_price,cost_old,cost_new,price_old,price_new,memp_old,memp_new,bprice_old,bprice_new,sum_sell,agio,amount,minamou_buy,maxamou_buy,coefficient_old,coefficient_new,min_stock_old,min_stock_new,max_stock_old,max_stock_new,state,status,style,item_source,item_target,jyfs,acctype,provider,contractid,provider_list,jsdate,jedate,ssdate,sedate,stock_amou,stock_cost,remark,isplu,kd,tick)
										select corpid,'{1}' as id,code,barcode,costprice,price,memprice,spec_costprice,spec_price,cost_old,cost_new,price_old,price_new,memp_old,memp_new,bprice_old,bprice_new,sum_sell,agio,amount,minamou_buy,maxamou_buy,coefficient_old,coefficient_new,min_stock_old,min_stock_new,max_stock_old,max_stock_new,state,status,style,item_source,item_target,jyfs,acctype,provider,contractid,provider_list,jsdate,jedate,ssdate,sedate,stock_amou,stock_cost,remark,isplu,uuid() as kd,tick from adjust_chi
											where id='{0}' and code in ({2});", of_sql_escape(ls_billid), of_sql_escape(ls_id_new), ls_kds);
                            lsb_sql_begin.AppendLine(ls_sql_begin);

                            // The cloned header gets type '延期', and its enddate column is filled
                            // from the group key's end date.
                            ls_sql_begin = string.Format(@"insert into adjust_fath(corpid,id,billid,provider,contractid,vip_type,type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,sum_cost,sum_price,spec_price,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type)
										select corpid,'{1}' as id,'{0}' as billid,bill_type as provider,contractid,vip_type,'延期' as type,busdate,agio,startdate,'{2}' as enddate,starttime,endtime,organ,depart,spfw,amount,sum_cost,sum_price,spec_price,manager,'{3}' as operator,'{3}' as verifier,'' as treasurer,head_tre,now() as recdate,now() as ver_date,tre_date,hea_date,'{4}' as moreitem,remark,organ_code,'特价终止延期单' as bill_type from adjust_fath
											where id='{0}';", of_sql_escape(ls_billid), of_sql_escape(ls_id_new), ld_enddate.ToString("yyyy-MM-dd"), of_sql_escape(op_name), of_sql_escape(ls_organ));
                            lsb_sql_begin.AppendLine(ls_sql_begin);

                        }
                    }
                }
            }
            // The order inside the transaction is: pop_info extensions, special-cost extensions,
            // overlap trim, cloned bills, then the re-applied extensions and logs.
            ls_sql_end = lsb_sql_begin.ToString() + lsb_sql_end.ToString();
            if (!zg.ExecuteSQLTransaction(ls_sql_end))
            {
                MsgBox.ShowError(zg.ErrorMessage);
                return false;
            }
            else
            {
                dw_report.SetRedrawOff();
                // Writes the new end date into every selected grid row. The row index is set to -1
                // at the last row, because a search starting past RowCount would not end the loop.
                ll_row = dw_report.FindRow("IsSelected()", ll_row, dw_report.RowCount);
                while (ll_row > 0 && ll_row <= dw_report.RowCount)
                {
                    dw_report.SetItemDateTime(ll_row, "enddate", DateTime.Parse(ls_end));
                    if (ll_row == dw_report.RowCount)
                    {
                        ll_row = -1;
                    }
                    else
                    {
                        ll_row = dw_report.FindRow("IsSelected()", ll_row + 1, dw_report.RowCount);
                    }
                }
                dw_report.SetRedrawOn();
                // Refreshes after the local edits so the grid shows the committed data.
                ue_refresh();
                MsgBox.Show("特价延期成功!");
                xdic ldic_spec = null;

                // The earliest original end date among the exported rows, taken before the update.
                // Special-cost rows must cover this date to be picked up below.
                ld_enddate = ldic_todo.Min(row => row.GetDateTime("enddate"));
                // Removes any quotes from the organ list so it can be matched with like against
                // ",organ,".
                ls_organ = Regex.Replace(ls_organ, "'", "", RegexOptions.IgnoreCase);
                // Finds special-cost rows active on that date for the codes in ls_kds whose organ
                // appears in the comma list. Each gets a new uuid kd and a tick derived from its
                // nd. Both lists hold whatever the multi-store loop last assigned.
                ls_sql_begin = string.Format(@"select '{3}' as corpid,specicost_info.*,uuid() as kd,specicost_info.nd*100 as tick from specicost_info inner join pop_info on pop_info.code in ({0}) and pop_info.code=specicost_info.code and pop_info.bill_type in ('商品特价促销')
							where specicost_info.enddate>='{1}' and specicost_info.startdate<='{1}' and '{2}' like concat(',',specicost_info.organ,',')
					", ls_kds, ld_enddate.ToString("yyyy-MM-dd"), of_sql_escape(ls_organ), SYS.corpid);
                ldic_todo = zg.GetSQLJSon(ls_sql_begin) as List<xdic>;
                if (ldic_todo != null && ldic_todo.Count > 0)
                {
                    foreach (var item in ldic_todo)
                    {
                        // Copies the current cost and prices into the fields the notice bill
                        // expects.
                        item["cost_new"] = item["spec_costprice"];
                        item["price_old"] = item["price"];
                        item["memp_old"] = item["memprice"];
                        // Composed from the last bill number obtained above, the window's
                        // OrganCode and the item code.
                        item["KD"] = ls_id_new + "," + OrganCode + "," + item["code"]?.ToString();
                    }
                    // Each distinct organ, provider, contract and type gets its own '特供价通知单' draft
                    // numbered from the bill_045 series. The number suffix uses the last two
                    // characters of the organ code.
                    var grp = ldic_todo.GroupBy(row => new Tuple<string, string, string, int>(row.GetString("organ"), row.GetString("provider"), row.GetString("contractid"), row.GetInt32("type")));
                    List<xdic> ldic_bill = new List<xdic>();
                    List<xdic> ldic_list = new List<xdic>();
                    foreach (var group in grp)
                    {
                        ls_id_new = zg.GetServerBillid(SYS.corpid, "bill_045", xapi.right(SYS.organ_code, 2));
                        // A failed number stops building drafts. The method then returns lb_ret
                        // and opens no window.
                        if (ls_id_new == string.Empty)
                        {
                            MsgBox.ShowError("单据号获取失败!");
                            return lb_ret;
                        }
                        //后加特供价信息到detial中
                        ldic_spec = new xdic();
                        ldic_spec["corpid"] = SYS.corpid;
                        ldic_spec["id"] = ls_id_new;
                        ldic_spec["billid"] = ls_billid;
                        ldic_spec["provider"] = group.Key.Item2;
                        ldic_spec["contractid"] = group.Key.Item3;
                        ldic_spec["type"] = group.Key.Item4;
                        ldic_spec["startdate"] = DateTime.Today;
                        ldic_spec["enddate"] = ld_enddate;
                        ldic_spec["moreitem"] = "," + group.Key.Item1 + ",";
                        ldic_spec["recdate"] = System.DateTime.Now;
                        ldic_spec["operator"] = op_name;
                        ldic_spec["bill_type"] = "特供价通知单";
                        ldic_spec["organ_code"] = SYS.organ_code;
                        ldic_bill.Add(ldic_spec);

                        // Points the group's rows at the new bill id. The Exists check keeps one
                        // line per id and code, so duplicate codes in a group are added once.
                        List<xdic> ldic_group = ldic_todo.FindAll(row => row.GetString("organ") == group.Key.Item1 && row.GetString("provider") == group.Key.Item2 && row.GetString("contractid") == group.Key.Item3 && row.GetInt32("type") == group.Key.Item4);
                        foreach (var item in ldic_group)
                        {
                            item["id"] = ls_id_new;
                            if (ldic_list.Exists(row => row.GetString("id") == ls_id_new && row.GetString("code") == item.GetString("code")))
                                continue;
                            ldic_list.Add(item);
                        }
                    }

                    if (ldic_bill != null && ldic_bill.Count > 0)
                    {
                        // Only opens the drafts for the user to finish. Nothing here saves them.
                        OpenChildWindow("w_bill_specicost", "M", "特供价通知单", "", new object[] { ldic_bill, ldic_list }, true, null);
                    }
                }

                return lb_ret;
            }
        }
        /// <summary>
        /// 查看信息需要写的代码
        /// </summary>
        /// <param name="n_dws"></param>
        /// <returns></returns>
        public override Boolean ue_show_billinfo(n_dwobject n_dws)//活动(档期)单显示信息
        {
            // Opens the promotion bill of the current row's billid in the first w_surface MDI
            // child. An empty billid does nothing and still returns true.
            string ls_id = string.Empty;
            ls_id = n_dws.IsItemNull(n_dws.il_CurrentRow, "billid") ? string.Empty : n_dws.GetItemString(n_dws.il_CurrentRow, "billid");
            if (ls_id == string.Empty)
                return true;
            foreach (Form frm in MdiParent.MdiChildren)
            {
                if (!(frm is w_surface))
                    continue;
                (frm as w_surface).OpenChildWindow
                    ("w_bill_agio", "M", "商品特价促销单", string.Format(" and adjust_fath.id = '{0}' ", of_sql_escape(ls_id)), null, false, null);
                break;
            }
            return true;
        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            String ls_sql = string.Empty;
            string ls_where = string.Empty;

            // Full-width spaces are turned into normal spaces before trimming. An empty item or
            // value adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty | ls_value == string.Empty)
                return ls_sql;

            // Turns one query field into a SQL fragment. For example, billid "AB" gives " and
            // pop_info.billid like 'AB%' ". Unknown fields go to the base class.
            switch (ls_item.ToLower())
            {
                case "billid":
                case "id":
                    ls_sql = string.Format(" and pop_info.billid like '{0}%' ", of_sql_escape(ls_value));
                    break;
                case "organ":
                    ls_sql = string.Format(" and pop_info.depart in (select code from sys_depart where organ='{0}') "
                        , of_sql_escape(ls_value));
                    break;

                case "provider":
                    ls_sql = string.Format(" and commodity.{0} like '{1}%' "
                        , ls_item, of_sql_escape(ls_value));
                    break;
                case "depart":
                    ls_sql = string.Format(" and pop_info.{0} like '{1}%' "
                        , ls_item, of_sql_escape(ls_value));
                    break;
                case "recdate1":
                    // recdate1 and recdate2 select promotions that overlap the range, not ones
                    // that lie fully inside it.
                    ls_sql = string.Format(" and pop_info.enddate>='{0}' ", of_sql_escape(ls_value));
                    break;
                case "recdate2":
                    ls_sql = string.Format(" and pop_info.startdate<='{0}' ", of_sql_escape(ls_value));
                    break;
                // A value that is not numeric adds no condition. "3" keeps promotions that ended
                // within the last three days or are still running.
                case "days":
                    int li_days;
                    if (int.TryParse(ls_value, out li_days))
                        ls_sql = string.Format(" and pop_info.enddate>=date_add(now(),interval -{0} day) ", li_days);
                    break;
                case "mark":
                    // Only the value is used, as a substring match: mark "x" gives " and
                    // commodity.mark like '%x%' ".
                    ls_sql += string.Format(" and commodity.mark like '%{1}%' "
                        , ls_item, of_sql_escape(ls_value));
                    break;
                case "bill_type":
                    // No wildcards are added, so this is an exact match unless the value carries
                    // its own % or _.
                    ls_sql = string.Format(" and pop_info.{0} like '{1}' "
                        , ls_item, of_sql_escape(ls_value));
                    break;
                default:
                    ls_sql = base.AddCondition(ls_item, ls_value);
                    break;
            }

            return ls_sql;
        }
        /// <summary>
        /// Adds is_where after the base conditions.
        /// </summary>
        public override string AddOtherCondition(xdic dic)//大窗口
        {
            string ls_sql = string.Empty;
            ls_sql = base.AddOtherCondition(dic);

            if (is_where != string.Empty) ls_sql += is_where;

            return ls_sql;

        }
        /// <summary>
        /// If the typed text is an existing pop_info billid, the quick query filters on that exact
        /// bill. Otherwise it falls back to the base lookup. A count of "0" is the only result that
        /// falls through, while "10" does not.
        /// </summary>
        public override string GetQuickQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
        {
            string ls_sql = string.Empty;
            string ls_rtn = string.Empty;

            ls_sql = string.Format("select count(*) from pop_info where billid='{0}'", of_sql_escape(as_info));
            ls_rtn = zg1.GetSQLResult(ls_sql);

            if (!ls_rtn.StartsWith("0"))
            {
                return string.Format(" and pop_info.billid='{0}' ", of_sql_escape(as_info));
            }
            return base.GetQuickQueryString(zg1, as_info, ref as_barcode, ref ab_choose, ref as_errmsg);
        }

        /// <summary>
        /// Backslashes are doubled and single quotes doubled, so O'B\x becomes O''B\\x. Null or
        /// empty input is returned as it is.
        /// </summary>
        private static string of_sql_escape(string as_value)
        {
            if (string.IsNullOrEmpty(as_value))
                return as_value;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Seeds the "days" condition from ai_days, which the radio buttons set.
        /// </summary>
        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            qs["days"] = ai_days;
        }

        /// <summary>
        /// Adds the current radio filter to the SQL that the base class prepared.
        /// </summary>
        public override bool SetOtherQueryCondition(xdic dic)
        {
            base.SetOtherQueryCondition(dic);
            dic["sql"] = base_function.gf_add_where(ForestJson.GetItem(dic, "sql"), ls_filter);
            return true;
        }

        /// <summary>
        /// Toggles the current row's selection. A FindRow limited to that single row shows whether
        /// it is already selected.
        /// </summary>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            int li_found = 0;
            li_found = dw_report.FindRow("isSelected()", dw_report.il_CurrentRow, dw_report.il_CurrentRow);
            if (li_found > 0)
            {
                dw_report.SelectRow(dw_report.il_CurrentRow, false);
                return;
            }
            {
                dw_report.SelectRow(dw_report.il_CurrentRow, true);
            }
        }

        /// <summary>
        /// The "显示票据" item is routed to the base handler as "打开单据", with the string passed as
        /// sender. All other items go to the base handler unchanged.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_tag = string.Empty;
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
                ls_tag = tsmi.Text;
            }
            switch (ls_tag)
            {
                case "显示票据":
                    base.RightMenuClicked("打开单据", e);
                    break;

                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Fills sales totals into dw_temp before the base result handling. Rows are grouped by
        /// organ and date range, and for each group the quantity, cost and price of '销售' and '销售退货'
        /// entries in account are summed per code. Matching rows are updated by code and organ.
        /// </summary>
        public string ModifyQueryResultxxxx(IForestConnection zg1,object obj)
        {
            string rslt = string.Empty;
            string ls_value = string.Empty;
            bool lb_value = false;
            List<xdic> ldic_todo = null;
            List<xdic> ldic_codes, ldic_list;
            string ls_codes = string.Empty;
            string ls_sql_select = string.Empty;
            string ls_organ = string.Empty;
            DateTime ld_startdate = DateTime.Today;
            DateTime ld_enddate = DateTime.Today;
            try
            {
                dw_temp.SetRedrawOff();
                ldic_todo = dw_temp.ExportJson(1, dw_temp.RowCount, "exportcolumn=organ,code,startdate,enddate", "");
                var group = ldic_todo.GroupBy(row => new Tuple<string, DateTime, DateTime>(row.GetString("organ"), row.GetDateTime("startdate"), row.GetDateTime("enddate")));
                foreach (var grp in group)
                {
                    ls_organ = grp.Key.Item1;
                    ld_startdate = grp.Key.Item2;
                    ld_enddate = grp.Key.Item3;
                    ldic_codes = ldic_todo.FindAll(row => row.GetString("organ") == ls_organ && row.GetDateTime("startdate") == ld_startdate && row.GetDateTime("enddate") == ld_enddate);
                    ls_codes = "'" + string.Join("','", ldic_codes.Select(row => of_sql_escape(row.GetString("code")))) + "'";
                    ls_sql_select = string.Format(@"select organ,code,sum(amount) as amount,sum(sum_cost) as sum_cost,sum(sum_price) as sum_price from account
						where busdate>='{1}' and busdate<='{2}' and code in ({3}) and organ='{0}' and resume in ('销售','销售退货') group by organ,code"
                        , of_sql_escape(ls_organ), ld_startdate, ld_enddate, ls_codes);
                    ldic_list = zg.GetSQLJSon(ls_sql_select) as List<xdic>;
                    if (ldic_list != null && ldic_list.Count > 0)
                    {
                        lb_value = true;
                        dw_temp.UpdateFromJson(ldic_list, "code,organ", "amount,sum_cost,sum_price", "", 0, 0);
                    }
                }

                // The result text is replaced by dw_temp's data only when at least one group
                // returned totals.
                if (lb_value)
                {
                    ls_value = dw_temp.Describe("DataWindow.Data");
                    obj = ls_value;
                }
                rslt = base.ModifyQueryResult(zg1, obj);
            }
            finally
            {
                // Redraw is turned back on even if a query or update throws.
                dw_temp.SetRedrawOn();
            }
            return rslt;
        }

        public override string GenerateSQlQuery(xdic dic, string ls_sql)
        {
            string ls_json = string.Empty;
            string ls_sql_where = string.Empty;

            ls_sql = base.GenerateSQlQuery(dic, ls_sql);

            // Sessions whose nature is "9" see only their own organ's promotions.
            if (SYS.nature == "9")
            {
                ls_sql_where = string.Format(" and pop_info.organ='{0}' ", SYS.organ);
                ls_sql = base_function.gf_add_where(ls_sql, ls_sql_where);
            }
            return ls_sql;
        }

    }
}
