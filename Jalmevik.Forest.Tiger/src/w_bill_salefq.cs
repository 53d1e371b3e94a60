/*
 * Handles promotion bills stored in salefq_fath headers and salefq_chi lines; a derived window
 * picks the promotion type through is_Filter, and w_bill_mscx picks 满送. Initialization loads the
 * header, line, footer and tree DataWindows and hides or relabels line columns according to that
 * type. A new bill gets default stores, type and a one-week period. Stopping and postponing an
 * approved bill rewrite its end date in the database. When a headquarters bill reaches other
 * stores, a bill_034 adjust bill copying the promotion's lines and header is written in the same
 * transaction. The approve procedure then runs again, an operator log entry is written, and the
 * on-screen row is updated without being left dirty.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Drawing.Imaging;
using g;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_salefq:w_basic_bill
    {
        /// <summary>
        /// A where fragment of the form type='...'; ue_initializtion tests it for substrings, and
        /// ue_addtive takes the quoted type from it.
        /// </summary>
        public string is_Filter = string.Empty;

        /// <summary>
        /// The promotion tables and approve procedure of the bills on this base; the sibling
        /// setting bills name their own in ue_initializtion.
        /// </summary>
        public w_bill_salefq()
        {
            is_verify_proc = "up_salefq_verify";
            DSTable = "salefq_fath";
            FathTable = "salefq_fath";
            DetailTable = "salefq_chi";
            is_query_window = "dw_basic_bill_query";
        }

        public override void ue_initializtion()
        {
            // Uses is_bill_code, so a derived window must set it before calling this method, as
            // w_bill_mscx does.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_salefq_fath";
            dw_2.DataWindowObject = "dw_bill_salefq_chi";
            dw_3.DataWindowObject = "dw_bill_salefq_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_salefq_fath_tree";
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);

            // The lines show what the bill's type gives: 满 an amount, 省 (满省), 送/收 a voucher
            // (送券/收券) or a gift and its quantity (满送).
            if (is_Filter.Contains("满送"))
            {
                // With is_Filter type='满送' the price column and its header are hidden, leaving the
                // gift and amount columns; every other type hides those two instead.
                dw_2.Modify("price.visible=0");
                dw_2.Modify("price_t.visible=0");
            }
            else
            {
                dw_2.Modify("gift.visible=0");
                dw_2.Modify("amount.visible=0");
                if (is_Filter.Contains("送券")) dw_2.Modify("price_t.text='送(收)券金额'");
            }
        }

        /// <summary>
        /// A new promotion: the stores of the operator, a week from today, and the first type this
        /// window lists (满省, 满送, 送券).
        /// </summary>
        public override bool ue_addtive()
        {
            string ls_organ = string.Empty;
            if (!base.ue_addtive())
                return false;
            int li_row = dw_1.il_CurrentRow;
            // The operator's stores, or for a store under a center with no operator stores, the
            // whole organ list, are wrapped in commas and doubled commas collapsed: A,B becomes
            // ,A,B, and ,A, becomes ,A,; an empty list stays empty.
            ls_organ = UserInfo.GetString("organ");
            if (OrganInfo.GetString("centerid") != string.Empty && ls_organ == string.Empty) ls_organ = OrganInfo.GetString("OrganList");
            if (ls_organ != string.Empty) ls_organ = ("," + ls_organ + ",").Replace(",,", ",");
            dw_1.SetItemString(li_row, "moreitem", ls_organ);
            // For type='满送' the captured group is 满送; with no match the group value is an empty
            // string.
            dw_1.SetItemString(li_row, "type", System.Text.RegularExpressions.Regex.Match(is_Filter, "type='([^']*)'").Groups[1].Value);
            dw_1.SetItemDateTime(li_row, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(li_row, "enddate", DateTime.Today.AddDays(7));
            return true;
        }

        /// <summary>
        /// Doubles single quotes for SQL literals, so O'K becomes O''K; null becomes an empty
        /// string.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        public override bool ue_stop()
        {
            bool ret = true;
            string ls_sql = string.Empty;
            DateTime ld_start = new DateTime(2000, 1, 1);
            DateTime ld_end = DateTime.Today;
            string ls_logmsg = string.Empty;
            string ls_organ_code = string.Empty;
            string ls_moreitem = string.Empty;
            StringBuilder ls_sqls = new StringBuilder();
            //深夜发司补单
            string ls_billid = string.Empty;
            string ls_bill_type = "bill_034";
            string ls_message = string.Empty;

            string ls_stopdate = string.Empty;
            DateTime ld_stopdate = DateTime.Today;
            // The stop date defaults to yesterday, so an ended promotion has no day left from
            // today on.
            ld_stopdate = ld_stopdate.AddDays(-1);
            ls_stopdate = ld_stopdate.ToString("yyyy-MM-dd");

            // Only an approved bill with an id and a valid current row can be stopped, and only
            // after the user answers Yes.
            if (!ib_verify)
                return false;
            if (is_billid == string.Empty)
                return false;
            if (dw_main.il_CurrentRow <= 0 || dw_main.il_CurrentRow > dw_main.RowCount)
                return false;

            // A missing or null start date counts as 2000-01-01, and a missing or null end date
            // counts as today.
            if (dw_main.DataWindowColumnExists("startdate") && dw_main.il_CurrentRow > 0)
                ld_start = dw_main.IsItemNull(dw_main.il_CurrentRow, "startdate") ? DateTime.Parse("2000-01-01") : dw_main.GetItemDateTime(dw_main.il_CurrentRow, "startdate");
            if (dw_main.DataWindowColumnExists("enddate") && dw_main.il_CurrentRow > 0)
                ld_end = dw_main.IsItemNull(dw_main.il_CurrentRow, "enddate") ? DateTime.Today : dw_main.GetItemDateTime(dw_main.il_CurrentRow, "enddate");

            if (MessageBox.Show("是否确认终止单据?", "询问", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                return false;

            // In w_bill_commodity_rate the stop date is the day before the start, so the bill
            // never takes effect.
            if (WindowName == "w_bill_commodity_rate")
            {
                ld_stopdate = ld_start.AddDays(-1);
                ls_stopdate = ld_stopdate.ToString("yyyy-MM-dd");
            }

            // A bill that already ended before today is not changed; the method only refreshes and
            // returns true.
            if (ld_end >= DateTime.Today)
            {
                ls_organ_code = dw_main.DataWindowColumnExists("organ_code") && !dw_main.IsItemNull(dw_main.il_CurrentRow, "organ_code") ? dw_main.GetItemString(dw_main.il_CurrentRow, "organ_code") : string.Empty;
                ls_moreitem = dw_main.DataWindowColumnExists("moreitem") && !dw_main.IsItemNull(dw_main.il_CurrentRow, "moreitem") ? dw_main.GetItemString(dw_main.il_CurrentRow, "moreitem") : string.Empty;
                ls_sql = string.Format("update {0} set enddate='{2}' where id='{1}';", FathTable, SqlLiteral(is_billid), ls_stopdate);
                ls_sqls.AppendLine(ls_sql);

                // The adjust bill is written only by a headquarters store for its own bill, and
                // only when some other store is covered: an OrganDic row counts when its branch_id
                // differs from this store and its code appears as ,code, in moreitem, or when
                // moreitem is empty.
                if (CenterID == string.Empty && ls_organ_code == SYS.organ_code)
                {
                    List<xdic> moreitems = (OrganInfo["OrganDic"] as List<xdic>).FindAll(row => row.GetString("branch_id") != SYS.organ_code && (ls_moreitem.IndexOf("," + row.GetString("code") + ",") >= 0 || ls_moreitem == string.Empty));
                    if (moreitems != null && moreitems.Count > 0)
                    {
                        //深夜发司补单
                        ls_message = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_bill_type, "message", ""), 2);

                        // If no bill number is returned, the method stops before any statement has
                        // run, so the end date stays unchanged.
                        ls_billid = zg.GetServerBillid(SYS.corpid, ls_bill_type, ls_message);
                        if (ls_billid == string.Empty)
                        {
                            MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                            u_infobox.setinfo("");
                            return false;
                        }

                        // The lines are copied under the new id with a blank barcode, a fresh uuid
                        // in kd and tick 100.
                        ls_sql = string.Format(@"insert adjust_chi(corpid,id,code,barcode,state,remark,kd,tick)
								select corpid,'{1}' as id,code,'' as barcode,state,remark,uuid() as kd,100 as tick from salefq_chi
									where id='{0}';",
                                   SqlLiteral(is_billid), SqlLiteral(ls_billid));
                        ls_sqls.AppendLine(ls_sql);

                        // The header copy takes type 终止, the current operator as both operator and
                        // verifier, a blank treasurer, the current time for the record and verify
                        // dates, and billid pointing back to the promotion.
                        ls_sql = string.Format(@"insert into adjust_fath(corpid,id,billid,vip_type,type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type)
								select corpid,'{1}' as id,'{0}' as billid,vip_type,'终止' as type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,manager,'{2}' as operator,'{2}' as verifier,'' as treasurer,head_tre,now() as recdate,now() as ver_date,tre_date,hea_date,moreitem,remark,organ_code,'特价终止延期单' as bill_type from salefq_fath
									where id='{0}';",
                                   SqlLiteral(is_billid), SqlLiteral(ls_billid), SqlLiteral(op_name));
                        ls_sqls.AppendLine(ls_sql);
                    }
                }

                // The end-date update and any adjust bill statements commit together or not at
                // all.
                if (!zg.ExecuteSQLTransaction(ls_sqls.ToString()))
                {
                    MsgBox.ShowError("终止失败:" + zg.ErrorMessage);
                    return false;
                }
                // The approve procedure runs after the commit with corpid, bill id and operator;
                // the log entry is written whether it succeeds or not, and the log write's own
                // result is not checked.
                ls_sql = string.Format("execute {0} '{1}','{2}','{3}'", is_verify_proc, SqlLiteral(SYS.corpid), SqlLiteral(is_billid), SqlLiteral(op_name));
                ret = zg.ExecuteProc(ls_sql);
                ls_logmsg = "终止" + FormTitle + @":" + is_billid + (ret ? "成功" : "失败");
                ls_sql = GenerateOperatorLogSQL(null, ls_logmsg);
                zg.ExecuteSQLTransaction(ls_sql);
                MsgBox.Show(ls_logmsg);

                if (!ret)
                    return false;

                // The local row gets the new end date and is marked NotModified, so a later save
                // does not send it again as an edit.
                dw_main.SetItemDateTime(dw_main.il_CurrentRow, "enddate", DateTime.Parse(ls_stopdate));
                dw_main.SetRowStatus(dw_main.il_CurrentRow, DataBuffer.Primary, RowStatus.NotModified);
            }
            ue_refresh();
            return ret;
        }

        public override bool ue_postpone()
        {
            bool ret = true;
            string ls_sql = string.Empty;
            string ls_postpone = string.Empty;
            string ls_logmsg = string.Empty;
            string ls_moreitem = string.Empty;
            StringBuilder ls_sqls = new StringBuilder();

            //深夜发司补单
            string ls_bill_type = "bill_034";
            string ls_billid = string.Empty;
            string ls_message = string.Empty;
            string ls_organ_code = string.Empty;

            if (!ib_verify)
                return false;
            if (is_billid == string.Empty)
                return false;
            if (dw_main.il_CurrentRow <= 0 || dw_main.il_CurrentRow > dw_main.RowCount)
                return false;

            // The postpone dialog receives the current end date in its Tag as yyyy-MM-dd and
            // returns the chosen date in Tag.
            DateTime ld_end = dw_main.IsItemNull(dw_main.il_CurrentRow, "enddate") ? DateTime.Today : dw_main.GetItemDateTime(dw_main.il_CurrentRow, "enddate");
            w_postpone win = new w_postpone(); win.Tag = ld_end.ToString("yyyy-MM-dd");
            DialogResult dlg = win.ShowDialog();
            if (dlg != DialogResult.OK)
                return false;
            if (win.Tag == null)
                return false;

            // Spaces are removed, and a date that fails to parse or is not later than the current
            // end date cancels the method silently; a valid date is normalized to yyyy-MM-dd.
            ls_postpone = win.Tag.ToString().Replace(" ", "");
            if (!base_function.IsDateTime(ls_postpone))
                return false;
            if (DateTime.Parse(ls_postpone) <= ld_end)
                return false;
            ls_postpone = DateTime.Parse(ls_postpone).ToString("yyyy-MM-dd");

            ls_organ_code = dw_main.IsItemNull(dw_main.il_CurrentRow, "organ_code") ? string.Empty : dw_main.GetItemString(dw_main.il_CurrentRow, "organ_code");
            ls_moreitem = dw_main.IsItemNull(dw_main.il_CurrentRow, "moreitem") ? string.Empty : dw_main.GetItemString(dw_main.il_CurrentRow, "moreitem");
            ls_sql = string.Format("update {0} set enddate='{2}' where id='{1}';", FathTable, SqlLiteral(is_billid), ls_postpone);
            ls_sqls.AppendLine(ls_sql);

            // The adjust bill is written only for a headquarters store's own bill whose moreitem
            // names stores other than just this one; candidate stores are those listed as ,code,
            // whose nature is not 9.
            if (CenterID == string.Empty && ls_moreitem != string.Empty && ls_moreitem != "," + SYS.organ_code + "," && ls_organ_code == SYS.organ_code)
            {
                List<xdic> moreitems = (OrganInfo["OrganDic"] as List<xdic>).FindAll(row => row.GetInt32("nature") != 9 && ls_moreitem.IndexOf("," + row.GetString("code") + ",") >= 0);
                if (moreitems != null && moreitems.Count > 0)
                {
                    if (string.IsNullOrEmpty(ls_message))
                    {
                        ls_message = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_bill_type, "message", ""), 2);
                    }

                    ls_billid = zg.GetServerBillid(SYS.corpid, ls_bill_type, ls_message);
                    if (ls_billid == string.Empty)
                    {
                        MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                        u_infobox.setinfo("");
                        return false;
                    }

                    ls_sql = string.Format(@"insert adjust_chi(corpid,id,code,barcode,state,remark,kd,tick)
								select corpid,'{1}' as id,code,'' as barcode,state,remark,uuid() as kd,100 as tick from salefq_chi
									where id='{0}';",
                                  SqlLiteral(is_billid), SqlLiteral(ls_billid));
                    ls_sqls.AppendLine(ls_sql);

                    // Uses the same header copy as ue_stop, including type 终止 and the same
                    // bill_type.
                    ls_sql = string.Format(@"insert into adjust_fath(corpid,id,billid,vip_type,type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type)
								select corpid,'{1}' as id,'{0}' as billid,vip_type,'终止' as type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,manager,'{2}' as operator,'{2}' as verifier,'' as treasurer,head_tre,now() as recdate,now() as ver_date,tre_date,hea_date,moreitem,remark,organ_code,'特价终止延期单' as bill_type from salefq_fath
									where id='{0}';",
                                    SqlLiteral(is_billid), SqlLiteral(ls_billid), SqlLiteral(op_name));
                    ls_sqls.AppendLine(ls_sql);
                }
            }
            // A failed transaction leaves the end date unchanged, and the approve procedure is not
            // run.
            if (!zg.ExecuteSQLTransaction(ls_sqls.ToString()))
            {
                MsgBox.ShowError("延期失败:" + zg.ErrorMessage);
                return false;
            }

            ls_sql = string.Format("execute {0} '{1}','{2}','{3}'", is_verify_proc, SqlLiteral(SYS.corpid), SqlLiteral(is_billid), SqlLiteral(op_name));
            ret = zg.ExecuteProc(ls_sql);
            ls_logmsg = "延期" + FormTitle + @":" + is_billid + (ret ? "成功" : "失败");
            ls_sql = GenerateOperatorLogSQL(null, ls_logmsg);
            zg.ExecuteSQLTransaction(ls_sql);
            MsgBox.Show(ls_logmsg);

            if (!ret)
                return false;
            // Shown end date follows the new date without marking the row as edited.
            dw_main.SetItemDateTime(dw_main.il_CurrentRow, "enddate", DateTime.Parse(ls_postpone));
            dw_main.SetRowStatus(dw_main.il_CurrentRow, DataBuffer.Primary, RowStatus.NotModified);
            ue_refresh();
            return ret;
        }
    }

    class w_bill_mscx : w_bill_salefq
    {
        /// <summary>
        /// Makes this window a 满送 promotion: its line columns, the default type of new bills and
        /// the title all follow from this filter.
        /// </summary>
        public w_bill_mscx()
        { 
            this.is_Filter = "type='满送'";
        }

        public override void ue_initializtion()
        {
            // Bill type and code are set before the base call, because the base builds the title
            // from the code.
            is_bill_type = "商品满送促销";
            is_bill_code = "bill_087";
            base.ue_initializtion();
            // Set after base.ue_initializtion, so this title replaces the one in the loaded header
            // DataWindow.
            dw_1.Modify("t_billname.text='商品满送促销单'");
            //注意：快捷窗口定义的where子语句必须可以提供单据类型的过滤
            dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql, " and salefq_fath.bill_type='" + is_bill_type + "' ");
        }
    }
}
