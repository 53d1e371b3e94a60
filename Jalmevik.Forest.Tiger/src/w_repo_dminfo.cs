/*
 * 单品报表
 * */

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Printing;
using Jalmevik.Forest;
using System.Data;

using Sybase.DataWindow;




namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// w_repo_dminfo 的摘要说明
    /// </summary>
    internal class w_repo_dminfo : w_basic_list
    {
        public w_repo_dminfo()
        {
            RemoveObjectList = ",dw_tree,";
            // dw_report is the main DataWindow; dw_tree holds the bill list whose current row
            // narrows the report.
            is_main_dw = "dw_report";
        }

        /// <summary>
        /// 对当前窗口的布局设置
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            this.splitContainer1.SplitterDistance = 120;
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            is_query_window = "dw_repo_dminfo_query";
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_dminfo";
            // The current row of dw_tree supplies the "dmno" condition in GetQueryData.
            this.dw_tree.DataWindowObject = "dw_bill_dminfo_list";
            DataWindowClearDate = "NO";
        }

        public override void LoadDataWindowData(object obj1)
        {
            string ls_sql = string.Empty;
            string ls_return = string.Empty;
            // After the base load, the tree's own SQL is run directly and the tab-separated text
            // it returns is imported. An empty result leaves the tree empty after Reset.
            base.LoadDataWindowData(obj1);
            ls_sql = dw_tree.is_sql;
            ls_return = zg.GetSQLResult(ls_sql);
            dw_tree.Reset();

            if (ls_return != string.Empty)
            {
                dw_tree.ImportString(ls_return, FileSaveAsType.Text);
            }
        }

        /// <summary>
        /// This override is empty, so focus changes in the list do nothing and the base handling
        /// does not run.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {

        }

        public override void dw_tree_DoubleClick(object sender, EventArgs e)
        {
            string as_billid = string.Empty;
            int li_row;



            li_row = dw_tree.ObjectUnderMouse.RowNumber;
            // Ignores double-clicks outside the data rows, for example on the header, where the
            // row number is 0.
            if (li_row <= 0 || li_row > dw_tree.RowCount) return;
            as_billid = dw_tree.IsItemNull(dw_tree.il_CurrentRow, "billid") ? string.Empty : dw_tree.GetItemString(dw_tree.il_CurrentRow, "billid");

        }

        /// <summary>
        /// 对查询条件的赋值
        /// </summary>
        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            string dmno = string.Empty;
            // With no current row (below 1) or a null billid the id is empty, and qs is returned
            // as given.
            dmno = dw_tree.il_CurrentRow < 1 || dw_tree.IsItemNull(dw_tree.il_CurrentRow, "billid") ? string.Empty : dw_tree.GetItemString(dw_tree.il_CurrentRow, "billid");
            if (dmno != string.Empty)
            {
                qs["dmno"] = dmno;
                // When a bill is chosen the date bounds are dropped, so the report covers that
                // bill whatever its dates.
                qs.Remove("startdate");
                qs.Remove("enddate");
            }
            return qs;
        }

        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            string ls_dmno = string.Empty;
            string ls_id = string.Empty;
            string ls_id_name = string.Empty;

            // Always passes "YES" for redraw, whatever value the caller gave.
            if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
            // When no DataWindow is loaded there is nothing to label, and this still counts as
            // success.
            if (this.dw_report.LibraryList == string.Empty || this.dw_report.DataWindowObject == string.Empty) return true;

            try
            {
                if (this.dw_report.DataWindowObjectExists("t_dmno"))
                {
                    ls_dmno = this.jquery.GetString("dmno");
                    if (ls_dmno != string.Empty)
                    {
                        // Shows the display text of the dmno drop-down on the query window instead
                        // of the raw id. If that text is empty, the id itself is shown.
                        ls_id_name = this.dw_query.Describe("Evaluate('LookupDisplay(dmno)', 1)");
                    }
                    if (ls_id_name == string.Empty) ls_id_name = ls_dmno;
                    this.dw_report.Modify("t_dmno.text='" + ls_id_name + "'");
                }


            }
            catch (Exception ex)
            {
                // An error is kept in Errmsg, and the method still reports success.
                this.Errmsg = ex.Message;

            }
            this.dw_report.Modify("datawindow.Readonly='yes'");
            return true;
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles backslashes and single quotes so the value stays inside its quoted literal:
            // O'Neil becomes O''Neil.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string condition = string.Empty;
            // Unlike the other reports, this override does not trim the value, and item names are
            // case-sensitive.
            if (ls_item == string.Empty || ls_value == string.Empty) return condition;


            switch (ls_item)
            {
                case "startdate":
                    // The date bounds are inclusive on account.busdate, and "dmno" selects a
                    // single adjust_fath id.
                    condition = string.Format(" and account.busdate>='{0}' ", EscapeSqlValue(ls_value));
                    break;
                case "enddate":
                    condition = string.Format(" and account.busdate<='{0}' ", EscapeSqlValue(ls_value));
                    break;
                case "dmno":
                    condition = string.Format(" and adjust_fath.id='{0}' ", EscapeSqlValue(ls_value));
                    break;
                default:
                    condition = base.AddCondition(ls_item, ls_value);
                    break;
            }

            return condition;
        }
    }
}
