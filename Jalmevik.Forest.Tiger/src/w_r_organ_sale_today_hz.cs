/*
 * Store sales summary window that adds its query and sales modes (cxfs, xsfs) to the query. After
 * retrieval it writes the comparison date range into the report's t_db text. The range uses
 * db_start and db_end from the query unless they fall before the cutoff the code tests; in that
 * case it shifts startdate and enddate back by a day, week, month or year, according to comptype.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;


namespace Jalmevik.Forest.Tiger
{
    class w_r_organ_sale_today_hz : w_basic_zgreport
    {
        #region 门店销售统计
        /// <summary>
        /// 查询方式  商场 门店按行
        /// </summary>
        public string is_cxfs = "商场";
        /// <summary>
        /// 销售方式   汇总,按日,明细
        /// </summary> 
        public string is_xsfs = "汇总";

        public w_r_organ_sale_today_hz()
            : base()
        {
        }

        public override void ue_initializtion()
        {
            this.DSTable = "account";
            this.is_query_window = "dw_repo_sellday_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_r_organ_sale_today_hz";
            dw_report.Location = new System.Drawing.Point(5, 7);
            dw_report.Height += 32;
        }

        public override bool ModifyQueryData(g.xdic qs)
        {

            // cxfs and xsfs are written after the base call, so these values replace any the base
            // put in qs.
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
            // The default lies before the cutoff tested below, so it reads as an unset comparison
            // date.
            DateTime db_start = new DateTime(1990, 1, 1), db_end = new DateTime(1990, 1, 1);
            // Stops with false when the base retrieval handling fails; the base is always called
            // with redraw YES.
            if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
            // Without a library list or object there is no report to label, so it returns true.
            if (dw_report.LibraryList == string.Empty || dw_report.DataWindowObject == string.Empty) return true;
            try
            {
                // Only report layouts that contain a t_db object get the label.
                if (dw_report.DataWindowObjectExists("t_db"))
                {
                    string ls_value = string.Empty;
                    // A missing enddate defaults to today, and a missing startdate to one month
                    // before enddate.
                    enddate = jquery["enddate"] == null ? DateTime.Today : jquery.GetDateTime("enddate");
                    startdate = jquery["startdate"] == null ? enddate.AddMonths(-1) : jquery.GetDateTime("startdate");
                    comptype = jquery.GetString("comptype");
                    db_end = jquery["db_end"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("db_end");
                    db_start = jquery["db_start"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("db_start");
                    // Each case fills only the dates still before the cutoff. With 周同比 and no db
                    // dates, start and end both move back seven days. Any other comptype keeps the
                    // dates as read.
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
                    ls_value = "对比日期:" + db_start.ToString("yyyy-MM-dd") + " -- " + db_end.ToString("yyyy-MM-dd");
                    dw_report.Modify("t_db.text='" + ls_value + "'");
                }
            }
            catch (Exception ex)
            {
                // An error only sets Errmsg; the report is still locked and the method returns
                // true.
                this.Errmsg = ex.Message;
            }
            // Every path that gets past the early returns ends with the report read-only.
            dw_report.Modify("datawindow.Readonly='yes'");
            return true;
        }

        #endregion 门店销售统计
    }
}
