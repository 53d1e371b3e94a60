/*
 * Lists special-price records from specicost_info and lets the user end or extend the selected
 * ones. A two-option radio box filters the loaded grid and also sets as_where, which
 * AddOperatorPurCondition adds to the next query. The stop and postpone menu actions gather the
 * selected rows' kd keys and build one batch of SQL text. When CenterID is empty, the batch also
 * copies adjust_fath/adjust_chi bills under a new server bill id. Each batch runs in one
 * ExecuteSQLTransaction call, after which the grid's enddate cells are set to match. Rows are
 * selected by double-click, and FindRow/ExportJson read the selection back through isSelected().
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Collections.Generic;


using g;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_specicost : w_basic_zgreport
    {
        /// <summary>
        /// Starts with the same clause as the 正在执行 option, so the first query keeps only records
        /// whose enddate is today or later.
        /// </summary>
        public string as_where = " and specicost_info.enddate>=date_format(now(),'%Y-%m-%d') ";
        public string is_Filter = string.Empty;

        public w_repo_specicost()
        {

        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // Options are comma-separated. radio_CheckedChanged matches these same labels through
            // each button's Tag.
            System.Windows.Forms.GroupBox lyt_key = this.CreateHRedioBox("正在执行,全部", "正在执行", 6, "");
            this.panel1.Controls.Add(lyt_key);
            // Placed 20 pixels right of QuickBox and centred vertically in panel1; for example, a
            // panel 40 high and a box 30 high give y = (40 - 30) / 2 = 5.
            lyt_key.Location = new System.Drawing.Point(this.QuickBox.Right + 20, (this.panel1.Height - lyt_key.Height) / 2);
            lyt_key.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "commodity";
            this.is_query_window = "dw_datum_commodity_query";
            dw_report.DataWindowObject = "dw_repo_specicost";
            // Menu names are comma-delimited; SetMenuEnabled then switches these two on.
            is_MenuItems = is_MenuItems + ",m_stop,m_postpone,";

        }

        public override void radio_CheckedChanged(object sender, System.EventArgs e)
        {
            string ls_tag = string.Empty;
            string ls_filter = string.Empty;
            // CheckedChanged fires for the button losing the check as well as the one gaining it,
            // so returning on unchecked makes the body run once per switch.
            if (!(sender as System.Windows.Forms.RadioButton).Checked)
                return;
            ls_tag = (sender as System.Windows.Forms.RadioButton).Tag.ToString();
            // Redraw is off while filtering so the grid repaints once afterwards.
            this.dw_report.SetRedrawOff();
            // Each option does two things: ls_filter filters rows already loaded, using today's
            // date as text, and as_where changes the SQL of the next retrieval. An unmatched tag
            // leaves ls_filter empty, which shows every row, and leaves as_where as it was.
            switch (ls_tag)
            {
                case "正在执行":
                    ls_filter = string.Format("enddate>=date('{0}')", DateTime.Today.ToString("yyyy-MM-dd"));
                    as_where = " and specicost_info.enddate>=date_format(now(),'%Y-%m-%d') ";
                    break;
                case "全部":
                    ls_filter = "";
                    as_where = " ";
                    break;
            }
            this.dw_report.SetFilter(ls_filter);
            this.dw_report.Filter();

            this.dw_report.SetRedrawOn();
        }

        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            // The base condition is applied first. A single space, as set by the 全部 option, is not
            // empty, so gf_add_where still receives it.
            as_sql = base.AddOperatorPurCondition(as_sql, as_operator);
            if (as_where != string.Empty)
                as_sql = base_function.gf_add_where(as_sql, as_where);
            return as_sql;
        }


        /// <summary>
        /// Returns true for every name. m_stop and m_postpone are enabled whether or not rows are
        /// selected, and all other names go to the base class.
        /// </summary>
        public override bool SetMenuEnabled(string as_menu)
        {
            switch (as_menu)
            {
                case "m_stop":
                    this.ue_setMenu("m_stop", "enabled", "true");
                    break;
                case "m_postpone":
                    this.ue_setMenu("m_postpone", "enabled", "true");
                    break;
                default:
                    base.SetMenuEnabled(as_menu);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Ends selected special prices with a single update and no log or bill. A row qualifies
        /// when startdate &lt;= enddate and enddate &gt;= today. A null startdate counts as
        /// 2000-01-01 and a null enddate as 1990-01-01, so a row with null enddate never qualifies.
        /// Qualifying rows with a non-empty kd have their grid enddate set to the day before their
        /// startdate, while the database update sets enddate to yesterday.
        /// </summary>
        public bool ue_stop_old()
        {
            Boolean lb_ret = true;
            int li_row = 0;
            int li_start = 0;
            DateTime ld_startdate = new DateTime(2000, 1, 10);
            DateTime ld_enddate = new DateTime(2000, 1, 1);
            String ls_code = string.Empty;
            String ls_sql1 = string.Empty;
            String ls_kd = string.Empty;


            // FindRow returns the first selected row (1-based), or 0 when none is selected, in
            // which case nothing happens and true is returned.
            li_row = this.dw_report.FindRow("isSelected()", 1, this.dw_report.RowCount);
            if (li_row > 0)
            {
                if (MessageBox.Show("是否确定终止选中的特价?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                    return false;
                this.dw_report.SetRedrawOff();
                while (li_row > 0)
                {
                    ld_startdate = (this.dw_report.IsItemNull(li_row, "startdate")) ? new DateTime(2000, 1, 1) : this.dw_report.GetItemDateTime(li_row, "startdate");
                    ld_enddate = (this.dw_report.IsItemNull(li_row, "enddate")) ? new DateTime(1990, 1, 1) : this.dw_report.GetItemDateTime(li_row, "enddate");
                    if (ld_startdate <= ld_enddate && ld_enddate >= DateTime.Today)
                    {
                        ls_kd = (dw_report.IsItemNull(li_row, "kd")) ? string.Empty : this.dw_report.GetItemString(li_row, "kd");
                        if (ls_kd != string.Empty)
                        {
                            // Builds a quoted IN list; kd values A1 then B2 give 'A1','B2'.
                            ls_code = ls_code + (ls_code == string.Empty ? "'" : ",'") + of_sqlstr(ls_kd) + "'";
                            this.dw_report.SetItemDateTime(li_row, "enddate", ld_startdate.AddDays(-1));
                        }
                    }
                    // Searching resumes after the current row. The bound check keeps FindRow from
                    // starting past the last row and ends the loop with li_row = 0.
                    li_start = li_row + 1;
                    li_row = 0;
                    if (li_start <= this.dw_report.RowCount)
                        li_row = this.dw_report.FindRow("isSelected()", li_start, this.dw_report.RowCount);
                }
                this.dw_report.SetRedrawOn();

                if (ls_code != string.Empty)
                {
                    // date_format drops the time from the server's now(), then one day is
                    // subtracted, giving yesterday's date.
                    ls_sql1 = "update specicost_info set enddate=date_add(date_format(now(),'%Y-%m-%d'),interval -1 day) where kd in (" + ls_code + ")";
                    if (!zg.ExecuteSQLTransaction(ls_sql1))
                    {
                        MsgBox.ShowError("特价终止失败:" + zg.ErrorMessage);
                        return false;
                    }
                    // Marks the grid's enddate edits as unmodified, since the database was changed
                    // by direct SQL rather than through the grid; SelectRow(0, false) then clears
                    // every selection.
                    this.dw_report.ResetUpdateStatus();
                    this.dw_report.SelectRow(0, false);
                }
            }
            return lb_ret;
        }

        /// <summary>
        /// Same selection walk and date test as ue_stop_old, but a row must have both kd and code.
        /// Stopped rows get yesterday as their grid enddate. The batch logs each stop to
        /// operator_log, updates specicost_info and, when CenterID is empty, adds one termination
        /// bill per billid/bill_type/startdate/enddate group. Returns false if the prompt is
        /// declined or the batch fails; otherwise returns true, including when no row is selected.
        /// </summary>
        public override bool ue_stop()
        {
            Boolean lb_ret = true;
            int li_row = 0;
            int li_start = 0;
            DateTime ld_startdate = new DateTime(2000, 1, 10);
            DateTime ld_enddate = new DateTime(2000, 1, 1);
            String ls_kd = string.Empty;
            String ls_billid = string.Empty;
            String ls_code = string.Empty;
            String ls_name = string.Empty;
            String ls_sql = string.Empty;

            //获取计算机名称
            String lss_PCName = base_function.GetLocalComputerName();

            String ls_newbillid = string.Empty;
            String ls_organ = string.Empty;
            String ls_bill_type = string.Empty;
            String ls_lsh = string.Empty;

            System.Text.StringBuilder sb_builder = new System.Text.StringBuilder();
            // One config key serves both the GetSystemConfig lookup for the bill prefix and the
            // GetServerBillid call.
            String as_PrefixCode = "bill_034";
            String ls_itemcode = string.Empty;
            // Keeps the kd of each row actually stopped, so bills below are built only for rows
            // that passed the date and key checks.
            List<string> ls_stopped = new List<string>();
            String ls_filter = string.Empty;
            li_row = this.dw_report.FindRow("isSelected()", 1, this.dw_report.RowCount);
            if (li_row > 0)
            {
                if (MessageBox.Show("是否确定终止选中的特价?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                    return false;
                this.dw_report.SetRedrawOff();
                while (li_row > 0)
                {
                    ld_startdate = (this.dw_report.IsItemNull(li_row, "startdate")) ? new DateTime(2000, 1, 1) : this.dw_report.GetItemDateTime(li_row, "startdate");
                    ld_enddate = (this.dw_report.IsItemNull(li_row, "enddate")) ? new DateTime(1990, 1, 1) : this.dw_report.GetItemDateTime(li_row, "enddate");
                    if (ld_startdate <= ld_enddate && ld_enddate >= DateTime.Today)
                    {
                        ls_kd = (dw_report.IsItemNull(li_row, "kd")) ? string.Empty : this.dw_report.GetItemString(li_row, "kd");
                        ls_itemcode = (dw_report.IsItemNull(li_row, "code")) ? string.Empty : this.dw_report.GetItemString(li_row, "code");
                        if (ls_kd != string.Empty && ls_itemcode != string.Empty)
                        {
                            // ls_name is rebuilt from each group's rows before it is used in a
                            // bill insert.
                            ls_name = ls_name + (ls_name == string.Empty ? "'" : ",'") + of_sqlstr(ls_itemcode) + "'";
                            ls_code = ls_code + (ls_code == string.Empty ? "'" : ",'") + of_sqlstr(ls_kd) + "'";
                            ls_stopped.Add(ls_kd);
                            // Matches the yesterday date that the SQL update writes.
                            this.dw_report.SetItemDateTime(li_row, "enddate", DateTime.Today.AddDays(-1));
                        }
                    }
                    li_start = li_row + 1;
                    li_row = 0;
                    if (li_start <= this.dw_report.RowCount)
                        li_row = this.dw_report.FindRow("isSelected()", li_start, this.dw_report.RowCount);
                }
                this.dw_report.SetRedrawOn();

                if (ls_code != string.Empty)
                {
                    // The log insert comes before the update, so the 原结束日期 it records is still the
                    // old enddate. Both statements use the same kd IN list, placed unquoted as {0}
                    // because each value is already quoted and escaped.
                    ls_sql = string.Format(@"insert into operator_log(corpid,oprtime,oprcode,oprname,workstation,oprinfo)
							select 
								'{1}' as corpid,
								now() as oprtime,
								'{2}' as oprcode,
								'{3}' as oprname,
								'{4}' as workstation,
								concat('终止',billid,',',code,'特供价,原结束日期:',date_format(enddate,'%Y-%m-%d'),'新结束日期:',date_format(date_add(now(),interval -1 day),'%Y-%m-%d'),',KD:',kd) as oprinfo
							from specicost_info where kd in ({0});
						update specicost_info set enddate=date_add(date_format(now(),'%Y-%m-%d'),interval -1 day) where kd in ({0});"
                        , ls_code, of_sqlstr(SYS.corpid), of_sqlstr(op_code), of_sqlstr(op_name), of_sqlstr(lss_PCName));

                    sb_builder.AppendLine(ls_sql);
                    // Only when CenterID is empty are termination bills added; otherwise the batch
                    // holds just the log and the update.
                    if (CenterID == string.Empty)
                    {
                        // OrganInfo["OrganDic"] must hold a List<xdic>. Organs whose nature is 9
                        // are left out.
                        List<xdic> ldic_organ = (this.OrganInfo["OrganDic"] as List<xdic>).FindAll(row => row.GetInt32("nature") != 9);
                        if (ldic_organ != null && ldic_organ.Count > 0)
                        {
                            // Quoted organ codes joined for the grid filter expression, e.g. 01
                            // and 02 give '01','02'.
                            ls_filter = "'" + string.Join("','", ldic_organ.Select(row => row.GetString("code"))) + "'";

                            // Selected rows of the kept organs are exported, then narrowed to the
                            // kd values in ls_stopped.
                            var listdata = this.dw_report.ExportJson(1, this.dw_report.RowCount, "isSelected() and organ in (" + ls_filter + ")", "");
                            if (listdata != null)
                                listdata = listdata.FindAll(row => ls_stopped.Contains(row.GetString("kd")));
                            if (listdata != null && listdata.Count > 0)
                            {
                                // Tuple keys compare by value, so rows sharing all four values
                                // fall into one group and get one new bill.
                                var AdjPart = listdata.GroupBy(row => new Tuple<string, string, DateTime, DateTime>(row.GetString("billid"), row.GetString("bill_type"), row.GetDateTime("startdate"), row.GetDateTime("enddate")));
                                foreach (var p in AdjPart)
                                {
                                    ls_billid = p.Key.Item1;
                                    ls_bill_type = p.Key.Item2;
                                    ld_startdate = p.Key.Item3;
                                    ld_enddate = p.Key.Item4;
                                    // The prefix is the organ code from its third character onward
                                    // plus the first two characters of the configured message;
                                    // Substring throws if the organ code is too short, and a
                                    // shorter or unset message gives a shorter prefix.
                                    ls_lsh = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(as_PrefixCode, "message", ""), 2);
                                    // An empty bill id skips this group's bill; the log and the
                                    // update still run in the batch.
                                    ls_newbillid = zg.GetServerBillid(SYS.corpid, as_PrefixCode, ls_lsh);
                                    if (ls_newbillid == string.Empty)
                                    {
                                        continue;
                                    }

                                    // Picks the group's rows again by matching all four key
                                    // values.
                                    var listdata2 = listdata.FindAll(row => row.GetString("billid") == ls_billid && row.GetString("bill_type") == ls_bill_type && row.GetDateTime("startdate") == ld_startdate && row.GetDateTime("enddate") == ld_enddate);
                                    if (listdata2 != null && listdata2.Count > 0)
                                    {
                                        ls_filter = "," + string.Join(",", listdata2.Select(row => row.GetString("organ"))) + ",";

                                        // Distinct organs joined with commas, e.g. rows from 01,
                                        // 01 and 02 give 01,02; this goes into the bill's
                                        // moreitem.
                                        var organ_list = listdata2.GroupBy(row => new Tuple<string>(row.GetString("organ")));
                                        ls_organ = string.Join(",", organ_list.Select(row => row.Key.Item1));

                                        // Quoted item codes of this group, used to limit which
                                        // detail lines are copied.
                                        ls_name = string.Join(",", listdata2.Select(row => "'" + of_sqlstr(row.GetString("code")) + "'"));
                                        //明细表
                                        ls_sql = string.Format(@"insert into adjust_chi(corpid,id,code,barcode,costprice,price,memprice,spec_costprice,spec_price,cost_old,cost_new,price_old,price_new,memp_old,memp_new,bprice_old,bprice_new,sum_sell,agio,amount,minamou_buy,maxamou_buy,coefficient_old,coefficient_new,min_stock_old,min_stock_new,max_stock_old,max_stock_new,state,status,style,item_source,item_target,jyfs,acctype,provider,contractid,provider_list,jsdate,jedate,ssdate,sedate,stock_amou,stock_cost,remark,isplu,kd,tick)
										select corpid,'{1}' as id,code,barcode,costprice,price,memprice,spec_costprice,spec_price,cost_old,cost_new,price_old,price_new,memp_old,memp_new,bprice_old,bprice_new,sum_sell,agio,amount,minamou_buy,maxamou_buy,coefficient_old,coefficient_new,min_stock_old,min_stock_new,max_stock_old,max_stock_new,state,status,style,item_source,item_target,jyfs,acctype,provider,contractid,provider_list,jsdate,jedate,ssdate,sedate,stock_amou,stock_cost,remark,isplu,uuid() as kd,tick from adjust_chi
											where id='{0}' and code in ({2});", of_sqlstr(ls_billid), ls_newbillid, ls_name);
                                        // The detail statement copies the source bill's adjust_chi
                                        // lines for these codes under the new id, each with a
                                        // fresh uuid() kd.
                                        sb_builder.AppendLine(ls_sql);

                                        // The header copies the source adjust_fath row under the
                                        // new id. billid points to the source id and provider
                                        // takes the source bill_type. type is 终止, enddate is the
                                        // group's enddate, operator and verifier are the current
                                        // operator, and moreitem is the organ list.
                                        ls_sql = string.Format(@"insert into adjust_fath(corpid,id,billid,provider,contractid,vip_type,type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,sum_cost,sum_price,spec_price,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type)
										select corpid,'{1}' as id,'{0}' as billid,bill_type as provider,contractid,vip_type,'终止' as type,busdate,agio,startdate,'{2}' as enddate,starttime,endtime,organ,depart,spfw,amount,sum_cost,sum_price,spec_price,manager,'{3}' as operator,'{3}' as verifier,'' as treasurer,head_tre,now() as recdate,now() as ver_date,tre_date,hea_date,'{4}' as moreitem,remark,organ_code,'特供价终止延期单' as bill_type from adjust_fath
											where id='{0}';", of_sqlstr(ls_billid), ls_newbillid, ld_enddate.ToString("yyyy-MM-dd"), of_sqlstr(op_name), of_sqlstr(ls_organ));
                                        sb_builder.AppendLine(ls_sql);
                                    }
                                }
                            }
                        }
                    }
                    // Log, update and bill statements are joined by newlines and sent in a single
                    // call.
                    if (!zg.ExecuteSQLTransaction(sb_builder.ToString()))
                    {
                        MsgBox.ShowError("特供价终止失败:" + zg.ErrorMessage);
                        return false;
                    }
                    MsgBox.Show("特供价已终止!");
                    this.dw_report.ResetUpdateStatus();
                    this.dw_report.SelectRow(0, false);
                }
            }
            return lb_ret;
        }

        /// <summary>
        /// Extends the end date of the selected special prices. The current dw_main row's enddate,
        /// or today if null, seeds the w_postpone dialog through Tag, and the dialog returns the
        /// chosen date through Tag. That date must parse and be strictly later than the seed. No
        /// selected row may have ended more than 7 days ago. The batch updates the rows, shortens
        /// overlapping records of other bills, adds 延期 bills when CenterID is empty, then
        /// re-applies the date and writes logs.
        /// </summary>
        public override bool ue_postpone()
        {
            string ls_sql = string.Empty;
            string ls_datetime = string.Empty;

            StringBuilder sb_builder = new StringBuilder();
            StringBuilder sb_builder_end = new StringBuilder();

            int newrow = 1;

            string as_PrefixCode = "bill_034";
            string ls_filter = string.Empty;
            string ls_code = string.Empty;
            String ls_newbillid = string.Empty;
            String ls_billid = string.Empty;
            String ls_pref = string.Empty;
            String ls_organ = string.Empty;
            String ls_bill_type = string.Empty;

            //判断是否选择记录
            if (this.dw_main.il_CurrentRow <= 0 || this.dw_main.il_CurrentRow > this.dw_main.RowCount)
                return false;
            DateTime ldt_date = (dw_main.IsItemNull(dw_main.il_CurrentRow, "enddate")) ? DateTime.Today : this.dw_main.GetItemDateTime(dw_main.il_CurrentRow, "enddate");
            w_postpone lw_sub = new w_postpone();
            lw_sub.Tag = ldt_date.ToString("yyyy-MM-dd");
            DialogResult li_ret = lw_sub.ShowDialog();
            if (li_ret != DialogResult.OK)
                return false;
            if (lw_sub.Tag == null)
                return false;
            ls_datetime = lw_sub.Tag.ToString();
            if (!base_function.IsDateTime(ls_datetime))
                return false;
            // The comparison is strict, so with a seed of today the same day is refused and
            // tomorrow is accepted.
            if (DateTime.Parse(ls_datetime) <= ldt_date)
                return false;

            // With nothing selected the list is empty, no statement is added, and the length check
            // below returns false.
            List<xdic> ForestData = this.dw_report.ExportJson(1, this.dw_report.RowCount, "IsSelected()", "");
            // Strict comparison: a row that ended 8 days ago blocks the whole postponement, while
            // one that ended exactly 7 days ago is allowed.
            var forestdata2 = ForestData.FindAll(row => row.GetDateTime("enddate") < DateTime.Today.AddDays(-7));
            if (forestdata2.Count > 0)
            {
                MsgBox.Show("已结束超过7天的特价无法延期,请重新制单");
                return false;
            }


            foreach (xdic dic in ForestData)
            {
                ls_sql = string.Format("update specicost_info set enddate='{1}' where kd='{0}';", of_sqlstr(dic.GetString("kd")), of_sqlstr(ls_datetime));
                sb_builder.AppendLine(ls_sql);
                // This second copy of the update runs at the end of the batch, after the overlap
                // statement. It sets the new date again where enddate differs from the value read
                // from the grid.
                ls_sql = string.Format("update specicost_info set enddate='{1}' where kd='{0}' and enddate<>'{2}';", of_sqlstr(dic.GetString("kd")), of_sqlstr(ls_datetime), of_sqlstr(dic.GetString("enddate")));
                sb_builder_end.AppendLine(ls_sql);
                //记录日志
                dic["corpid"] = SYS.corpid;
                dic["oprtime"] = DateTime.Now;
                dic["oprcode"] = op_code;
                dic["oprname"] = op_name;
                dic["workstation"] = WorkStation;
                dic["oprinfo"] = string.Format("延期特供价,id:{0},code:{1},enddate:{2}", dic.GetString("billid"), dic.GetString("code"), ls_datetime);
                ls_sql = ForestJson.to_sql(dic, "operator_log", "", "corpid,oprtime,oprcode,oprname,workstation,oprinfo");
                sb_builder_end.AppendLine(ls_sql);
            }
            // Every update statement is longer than 10 characters, so a shorter builder means no
            // row was processed.
            if (sb_builder.Length < 10)
                return false;
            DateTime ld_enddate = DateTime.Parse(ls_datetime);

            ls_code = string.Join(",", ForestData.Select(row => "'" + of_sqlstr(row.GetString("kd")) + "'"));

            /*结束特价时如当前机构有其它特价则提前结束其它特价开始日期提前到新增特价*/
            ls_sql = string.Format(@"update specicost_info inner join specicost_info p1 on p1.kd in ({0}) and p1.code=specicost_info.code and p1.organ=specicost_info.organ and p1.bill_type=specicost_info.bill_type and p1.enddate>=specicost_info.startdate and p1.startdate<=specicost_info.enddate
				set specicost_info.enddate=date_add(p1.startdate,interval -1 day)
				where specicost_info.billid<>p1.billid;", ls_code);
            // Any specicost_info row of a different billid that has the same code, organ and
            // bill_type and whose period overlaps a postponed row p1 is cut to end the day before
            // p1.startdate. For example, another bill's record running days 1–20 against a
            // postponed record starting on day 10 ends on day 9.
            sb_builder.AppendLine(ls_sql);


            if (CenterID == string.Empty)
            {
                List<xdic> ldic_organ = (this.OrganInfo["OrganDic"] as List<xdic>).FindAll(row => row.GetInt32("nature") != 9);
                if (ldic_organ != null && ldic_organ.Count > 0)
                {
                    ls_filter = "'" + string.Join("','", ldic_organ.Select(row => row.GetString("code"))) + "'";
                    // Unlike ue_stop, the rows are not narrowed by kd and are grouped by billid
                    // and bill_type only. The header's enddate is the newly chosen date.
                    ForestData = this.dw_report.ExportJson(1, this.dw_report.RowCount, "isSelected() and organ in (" + ls_filter + ")", "");
                    if (ForestData != null && ForestData.Count > 0)
                    {
                        var AdjPart = ForestData.GroupBy(row => new Tuple<string, string>(row.GetString("billid"), row.GetString("bill_type")));
                        foreach (var p in AdjPart)
                        {
                            ls_billid = p.Key.Item1;
                            ls_bill_type = p.Key.Item2;
                            ls_pref = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(as_PrefixCode, "message", ""), 2);
                            ls_newbillid = zg.GetServerBillid(SYS.corpid, as_PrefixCode, ls_pref);
                            if (ls_newbillid == string.Empty)
                            {
                                continue;
                            }

                            var listdata2 = ForestData.FindAll(row => row.GetString("billid") == ls_billid && row.GetString("bill_type") == ls_bill_type);
                            if (listdata2 != null && listdata2.Count > 0)
                            {
                                ls_filter = "," + string.Join(",", listdata2.Select(row => row.GetString("organ"))) + ",";

                                var organ_list = listdata2.GroupBy(row => new Tuple<string>(row.GetString("organ")));
                                ls_organ = string.Join(",", organ_list.Select(row => row.Key.Item1));

                                ls_code = string.Join(",", listdata2.Select(row => "'" + of_sqlstr(row.GetString("code")) + "'"));
                                //明细表
                                ls_sql = string.Format(@"insert into adjust_chi(corpid,id,code,barcode,costprice,price,memprice,spec_costprice,spec_price,cost_old,cost_new,price_old,price_new,memp_old,memp_new,bprice_old,bprice_new,sum_sell,agio,amount,minamou_buy,maxamou_buy,coefficient_old,coefficient_new,min_stock_old,min_stock_new,max_stock_old,max_stock_new,state,status,style,item_source,item_target,jyfs,acctype,provider,contractid,provider_list,jsdate,jedate,ssdate,sedate,stock_amou,stock_cost,remark,isplu,kd,tick)
										select corpid,'{1}' as id,code,barcode,costprice,price,memprice,spec_costprice,spec_price,cost_old,cost_new,price_old,price_new,memp_old,memp_new,bprice_old,bprice_new,sum_sell,agio,amount,minamou_buy,maxamou_buy,coefficient_old,coefficient_new,min_stock_old,min_stock_new,max_stock_old,max_stock_new,state,status,style,item_source,item_target,jyfs,acctype,provider,contractid,provider_list,jsdate,jedate,ssdate,sedate,stock_amou,stock_cost,remark,isplu,uuid() as kd,tick from adjust_chi
											where id='{0}' and code in ({2});", of_sqlstr(ls_billid), ls_newbillid, ls_code);
                                sb_builder.AppendLine(ls_sql);

                                // The header copy is the same as for stopping, with type 延期.
                                ls_sql = string.Format(@"insert into adjust_fath(corpid,id,billid,provider,contractid,vip_type,type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,sum_cost,sum_price,spec_price,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type)
										select corpid,'{1}' as id,'{0}' as billid,bill_type as provider,contractid,vip_type,'延期' as type,busdate,agio,startdate,'{2}' as enddate,starttime,endtime,organ,depart,spfw,amount,sum_cost,sum_price,spec_price,manager,'{3}' as operator,'{3}' as verifier,'' as treasurer,head_tre,now() as recdate,now() as ver_date,tre_date,hea_date,'{4}' as moreitem,remark,organ_code,'特供价终止延期单' as bill_type from adjust_fath
											where id='{0}';", of_sqlstr(ls_billid), ls_newbillid, ld_enddate.ToString("yyyy-MM-dd"), of_sqlstr(op_name), of_sqlstr(ls_organ));
                                sb_builder.AppendLine(ls_sql);

                            }
                        }
                    }
                }
            }

            // sb_builder (updates, overlap cut, bills) is placed before sb_builder_end (re-applied
            // updates and logs) in one call.
            if (!zg.ExecuteSQLTransaction(sb_builder.ToString() + sb_builder_end.ToString()))
            {
                MsgBox.ShowError(zg.ErrorMessage);
                return false;
            }
            this.dw_report.SetRedrawOff();
            // Writes the new date into each selected grid row. Stopping explicitly at the last row
            // keeps FindRow from being asked to start beyond RowCount.
            newrow = this.dw_report.FindRow("IsSelected()", newrow, this.dw_report.RowCount);
            while (newrow > 0 && newrow <= this.dw_report.RowCount)
            {
                this.dw_report.SetItemDateTime(newrow, "enddate", DateTime.Parse(ls_datetime));
                if (newrow == this.dw_report.RowCount)
                {
                    newrow = -1;
                }
                else
                {
                    newrow = this.dw_report.FindRow("IsSelected()", newrow + 1, this.dw_report.RowCount);
                }
            }
            this.dw_report.SetRedrawOn();
            // Reloads the report so rows changed by the overlap statement show their new dates.
            ue_refresh();
            MsgBox.Show("特价延期成功!");
            return true;

        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            // Full-width spaces are turned into ordinary spaces before trimming. An empty item or
            // value adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_where;
            // Escaped the same way as of_sqlstr. The base call receives the unescaped value.
            string ls_esc = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            switch (ls_item.ToLower())
            {
                //开始日期
                case "recdate1":
                    // recdate1 bounds enddate and recdate2 bounds startdate, so the query keeps
                    // any record whose period overlaps the range; for a range of days 5–10, a
                    // record from day 1 to day 6 is included.
                    ls_where = string.Format(" and specicost_info.enddate>='{0}' ", ls_esc);
                    break;
                //结束日期
                case "recdate2":
                    ls_where = string.Format(" and specicost_info.startdate<='{0}' ", ls_esc);
                    break;
                //部门
                case "depart":
                    ls_where = string.Format(" and specicost_info.code in (select code from sell_data where depart='{0}') ", ls_esc);
                    break;
                //分店
                case "organ":
                    ls_where = string.Format(" and specicost_info.organ='{0}' ", ls_esc);
                    break;
                //供应商
                case "provider":
                    ls_where = string.Format(" and specicost_info.provider='{0}' ", ls_esc);
                    break;
                default:
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_where;
        }

        /// <summary>
        /// A null value becomes empty. Backslashes and single quotes are doubled, so a\'b becomes
        /// a\\''b for use inside a quoted SQL literal.
        /// </summary>
        private static string of_sqlstr(string as_value)
        {
            return (as_value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            int li_rownum = 0;
            // Searching only the current row tells whether it is selected; double-clicking then
            // toggles its selection.
            li_rownum = this.dw_report.FindRow("isSelected()", dw_report.il_CurrentRow, dw_report.il_CurrentRow);
            if (li_rownum > 0)
            {
                this.dw_report.SelectRow(dw_report.il_CurrentRow, false);
            }
            else
            {
                this.dw_report.SelectRow(dw_report.il_CurrentRow, true);
            }
        }
    }
}
