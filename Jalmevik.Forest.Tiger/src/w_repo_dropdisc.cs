/*
 * Builds a report on dropdisc_info entries, each with a start and end date, and can end selected
 * entries early through a Stop menu item. A radio group chooses between active entries and all
 * entries. The choice filters the loaded rows by end date on the client and sets as_where, which
 * AddOperatorPurCondition adds to the SQL of the next query. ue_stop moves the end date of each
 * selected valid row to the day before its start, logs each change in operator_log, and updates
 * the table in one transaction. AddCondition turns query fields into conditions on dropdisc_info.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Linq;
using Jalmevik.Forest;





namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// w_repo_dropdisc 的摘要说明
    /// </summary>
    internal class w_repo_dropdisc : w_basic_zgreport
    {
        /// <summary>
        /// The starting server condition keeps only entries ending no earlier than two months
        /// before now, until a radio button replaces it.
        /// </summary>
        public string as_where = " and dropdisc_info.enddate>=date_format(date_add(now(),interval -2 month),'%Y-%m-%d') ";
        public string is_Filter = string.Empty;

        public w_repo_dropdisc()
        {


        }


        /// <summary>
        /// 对当前窗口的布局设置
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox gbox = CreateHRedioBox("正在执行,全部", "正在执行", 6, "");
            this.panel1.Controls.Add(gbox);
            gbox.Location = new System.Drawing.Point(this.QuickBox.Right + 20, (this.panel1.Height - gbox.Height) / 2);
            gbox.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";  //数据表名

            is_query_window = "dw_datum_commodity_query";
            this.dw_report.DataWindowObject = "dw_repo_dropdisc";

            // Adds the Stop item, which SetMenuEnabled always enables.
            this.is_MenuItems += ",m_stop,";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string str = string.Empty;
            string is_Filter = string.Empty;

            if (!(sender as RadioButton).Checked) return;
            str = (sender as RadioButton).Tag.ToString();
            dw_report.SetRedrawOff();

            switch (str)
            {
                case "正在执行":
                    // The client filter compares with today's date as yyyy-MM-dd, and the server
                    // condition set next uses the same cutoff at the next query.
                    is_Filter = string.Format("enddate>=date('{0}')", DateTime.Today.ToString("yyyy-MM-dd"));
                    as_where = " and dropdisc_info.enddate>=date_format(now(),'%Y-%m-%d') ";

                    break;
                case "全部":
                    is_Filter = "";

                    // A single space is not an empty string, so AddOperatorPurCondition still
                    // passes it to gf_add_where.
                    as_where = " ";
                    break;
            }

            

            dw_report.SetFilter(is_Filter);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }

        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            as_sql = base.AddOperatorPurCondition(as_sql, as_operator);

            if (as_where != string.Empty) as_sql = base_function.gf_add_where(as_sql, as_where);




            return as_sql;
        }

        public override bool SetMenuEnabled(string as_menu)
        {

            switch (as_menu)
            {
                case "m_stop":
                    this.ue_setMenu("m_stop", "enabled", "true");
                    break;
                default:
                    base.SetMenuEnabled(as_menu);
                    break;
            }
            // Returns true for every menu, whatever the base call returned.
            return true;
        }

        /// <summary>
        /// 终止
        /// </summary>
        public override bool ue_stop()
        {
            bool b = true;

            int ll_row, ll_rows;
            DateTime ld_startdate = new DateTime(2000, 1, 10), ld_enddate = new DateTime(2000, 1, 1);
            string ls_kd = string.Empty, ls_canuseold = string.Empty, ls_sql = string.Empty;
            string ls_workstation = string.Empty;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();


            ls_workstation = base_function.GetLocalComputerName();
            // FindRow returns 0 when no row is selected. In that case nothing changes, and true is
            // returned without any message.
            ll_row = dw_report.FindRow("isSelected()", 1, dw_report.RowCount);
            if (ll_row > 0)
            {
                if (System.Windows.Forms.MessageBox.Show("是否确定终止选中的特价?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return false;

                dw_report.SetRedrawOff();
                while (ll_row > 0)
                {
                    // Null dates get defaults so that a null enddate never passes the check below
                    // (2000-01-01 is later than 1990-01-01), while a null startdate counts as
                    // 2000-01-01.
                    ld_startdate = dw_report.IsItemNull(ll_row, "startdate") ? new DateTime(2000, 1, 1) : dw_report.GetItemDateTime(ll_row, "startdate");
                    ld_enddate = dw_report.IsItemNull(ll_row, "enddate") ? new DateTime(1990, 1, 1) : dw_report.GetItemDateTime(ll_row, "enddate");
                    if (ld_startdate <= ld_enddate)
                    {
                        ls_kd = dw_report.IsItemNull(ll_row, "kd") ? string.Empty : dw_report.GetItemString(ll_row, "kd");
                        // Rows without a kd are left unchanged and are not sent to the server.
                        if (ls_kd != string.Empty)
                        {
                            if (ls_canuseold != string.Empty) ls_canuseold += ",";
                            // Builds a quoted, escaped list for the IN clause, for example
                            // 'A1','B2'.
                            ls_canuseold = ls_canuseold + "'" + EscapeSqlValue(ls_kd) + "'";
                            // The local end date becomes the day before the start. An entry
                            // starting on the 10th now ends on the 9th, so it covers no day at
                            // all.
                            dw_report.SetItemDateTime(ll_row, "enddate", ld_startdate.AddDays(-1));
                        }
                    }
                    // Resumes the search after the current row; once the search passes the last
                    // row, the loop ends.
                    ll_rows = ll_row + 1;
                    ll_row = 0;
                    if (ll_rows <= dw_report.RowCount) ll_row = dw_report.FindRow("isSelected()", ll_rows, dw_report.RowCount);
                }
                dw_report.SetRedrawOn();
                if (ls_canuseold != string.Empty)
                {

                    // Placeholders are {0} for the kd list, {1} for the company, {2} and {3} for
                    // the operator's code and name, and {4} for this computer's name. The log rows
                    // are written before the update, so they record both the old and the new end
                    // dates.
                    ls_sql = string.Format(@"insert into operator_log(corpid,oprtime,oprcode,oprname,workstation,oprinfo)
							select 
								'{1}' as corpid,
								now() as oprtime,
								'{2}' as oprcode,
								'{3}' as oprname,
								'{4}' as workstation,
								concat('终止',id,',',code,'降扣,原结束日期:',date_format(enddate,'%Y-%m-%d'),'新结束日期:',date_format(date_add(startdate,interval -1 day),'%Y-%m-%d'),',KD:',kd) as oprinfo
							from dropdisc_info where kd in ({0});
						update dropdisc_info set enddate=date_add(startdate,interval -1 day) where kd in ({0});", ls_canuseold, SYS.corpid, EscapeSqlValue(op_code ?? string.Empty), EscapeSqlValue(op_name ?? string.Empty), EscapeSqlValue(ls_workstation ?? string.Empty));

                    builder.AppendLine(ls_sql);

                    ls_sql = "update dropdisc_info set enddate=date_add(startdate,interval -1 day) where kd in (" + ls_canuseold + ")";
                    builder.AppendLine(ls_sql);
                    // All statements run in one transaction, so the log rows and the updates
                    // succeed or fail together.
                    if (!zg.ExecuteSQLTransaction(builder.ToString()))
                    {
                        System.MsgBox.ShowError("联营降扣终止失败:" + zg.ErrorMessage);
                        return false;
                    }
                    // Marks the local date edits as saved, since the server now holds them, and
                    // then clears the selection.
                    dw_report.ResetUpdateStatus();
                    dw_report.SelectRow(0, false);
                }
                // This message is shown whenever a selected row was found, even if no row had a kd
                // and nothing was sent.
                System.MsgBox.Show("联营降扣终止成功！");
            }
            return b;
        }

        private static string EscapeSqlValue(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 查询时附加各种查询条件
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string condition = string.Empty;
            // Full-width spaces become ordinary spaces before trimming, so a value made only of
            // them adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return condition;

            switch (ls_item.ToLower())
            {
                case "recdate1":
                    // Together, recdate1 and recdate2 select entries whose period overlaps the
                    // range: they end on or after its start and begin on or before its end.
                    condition = string.Format(" and dropdisc_info.enddate>='{0}' ", EscapeSqlValue(ls_value));
                    break;
                case "recdate2":
                    condition = string.Format(" and dropdisc_info.startdate<='{0}' ", EscapeSqlValue(ls_value));
                    break;
                case "organ":
                    // The organisation is matched as a prefix.
                    condition = string.Format(" and dropdisc_info.organ like '{0}%' ", EscapeSqlValue(ls_value));
                    break;
                default:
                    condition = base.AddCondition(ls_item, ls_value);
                    break;
            }

            return condition;
        }
    }
}
