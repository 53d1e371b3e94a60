/*
 * Category sales comparison report that adds a choice between two layouts. ModifyQueryData sends
 * cxfs 类别 and the current xsfs with the query. ue_retrieveend labels t_db with the comparison
 * range, using the same logic as the store summary. radio_CheckedChanged swaps dw_report between
 * dw_r_sortsale_tb and dw_r_sortsale_tb2 and reloads its styling and child data.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;


namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 基本月同比， 基本年同比
    /// </summary>
    class w_r_sortsale_tb : w_basic_zgreport
    {
        #region 门店销售统计
        /// <summary>
        /// 查询方式  类别 门店按行
        /// </summary>
        public string is_cxfs = "类别";
        /// <summary>
        /// 销售方式   汇总,按日,明细
        /// </summary> 
        public string is_xsfs = "汇总";

        public w_r_sortsale_tb()
            : base()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
        }

        public override void ue_initializtion()
        {
            this.DSTable = "account";
            this.is_query_window = "dw_repo_sellday_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_r_sortsale_tb";
            dw_report.Location = new System.Drawing.Point(5, 7);
            dw_report.Height += 32;
        }

        public override bool ModifyQueryData(g.xdic qs)
        {

            // The base fills qs first; cxfs and xsfs then overwrite any values it set for those
            // keys.
            base.ModifyQueryData(qs);
            qs["cxfs"] = is_cxfs;
            qs["xsfs"] = is_xsfs;
            return true;
        }

        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            DateTime startdate;
            DateTime enddate;
            string comptype = string.Empty;
            // Both comparison dates start at a value before the cutoff, which the switch below
            // treats as unset.
            DateTime db_start = new DateTime(1990, 1, 1), db_end = new DateTime(1990, 1, 1);
            // Base retrieval runs first with redraw forced to YES; its failure is passed on as
            // false.
            if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
            // Nothing to label without a library list or object, which still counts as success.
            if (dw_report.LibraryList == string.Empty || dw_report.DataWindowObject == string.Empty) return true;
            try
            {
                // Reports without a t_db object skip the label entirely.
                if (dw_report.DataWindowObjectExists("t_db"))
                {
                    string ls_value = string.Empty;
                    // With no dates in the query, the range ends today and starts one month
                    // earlier.
                    enddate = jquery["enddate"] == null ? DateTime.Today : jquery.GetDateTime("enddate");
                    startdate = jquery["startdate"] == null ? enddate.AddMonths(-1) : jquery.GetDateTime("startdate");
                    comptype = jquery.GetString("comptype");
                    db_end = jquery["db_end"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("db_end");
                    db_start = jquery["db_start"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("db_start");
                    // db_start and db_end from the query are kept when set past the cutoff.
                    // Otherwise 日同比 shifts by one day, 周同比 by seven, 月同比 by a month and 年同比 by a
                    // year. For example, 月同比 moves both ends back one calendar month.
                    switch (comptype)
                    {
                        case "日同比":
                            db_end = db_end < new DateTime(2000, 1, 1) ? enddate.AddDays(-1) : db_end;
                            db_start = db_start < new DateTime(2000, 1, 1) ? startdate.AddDays(-1) : db_start;
                            break;
                        case "周同比":
                            db_end = db_end < new DateTime(2000, 1, 1) ? enddate.AddDays(-7) : db_end;
                            db_start = db_start < new DateTime(2000, 1, 1) ? startdate.AddDays(-7) : db_start;
                            break;
                        case "月同比":
                            db_end = db_end < new DateTime(2000, 1, 1) ? enddate.AddMonths(-1) : db_end;
                            db_start = db_start < new DateTime(2000, 1, 1) ? startdate.AddMonths(-1) : db_start;
                            break;
                        case "年同比":
                            db_end = db_end < new DateTime(2000, 1, 1) ? enddate.AddYears(-1) : db_end;
                            db_start = db_start < new DateTime(2000, 1, 1) ? startdate.AddYears(-1) : db_start;
                            break;
                    }
                    // The label text is built from yyyy-MM-dd dates joined by " -- ".
                    ls_value = "对比日期:" + db_start.ToString("yyyy-MM-dd") + " -- " + db_end.ToString("yyyy-MM-dd");
                    dw_report.Modify("t_db.text='" + ls_value + "'");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are recorded in Errmsg and not rethrown, so the report is still
                // locked below.
                this.Errmsg = ex.Message;
            }
            dw_report.Modify("datawindow.Readonly='yes'");
            return true;
        }



        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string datawindow = string.Empty;
            string tag = string.Empty;
            // A string sender is used as the tag directly, so code can pick a layout without a
            // click. For a RadioButton, the event from the button being unchecked returns early,
            // so each switch runs once.
            if (sender != null && sender is string)
            {
                tag = sender as string;
            }
            else if (!(sender as RadioButton).Checked) return;
            else tag = (sender as RadioButton).Tag.ToString();
            switch (tag)
            {
                case "样式1":
                    datawindow = "dw_r_sortsale_tb";
                    break;
                case "样式2":
                    datawindow = "dw_r_sortsale_tb2";
                    break;
            }
            // Reselecting the current layout does nothing; only a real change triggers the reload.
            if (dw_report.DataWindowObject != datawindow)
            {
                dw_report.SetRedrawOff();
                dw_report.DataWindowObject = datawindow;
                dw_report.SetRedrawOn();
                // Styling and child data are applied after the swap, once the new object is in
                // place.
                this.SetControlStyle(dw_report, "NO");
                DataWindowChildLoadInfo("local");
            }
        }

        #endregion 门店销售统计
    }
}
