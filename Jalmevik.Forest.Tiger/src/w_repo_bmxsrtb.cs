/*
 * Shows a report whose mode comes from a two-option radio group ("明细" or "汇总"). The chosen mode is
 * kept in is_cxfs, and ModifyQueryData sends it as the "cxfs" query value. Switching mode reloads
 * the DataWindow definition, hides date columns and the trailer band for "汇总", and adds a blank
 * row. After each retrieval, ue_retrieveend writes a comparison date range into the "t_db" text
 * object when the report has one, then makes the report read-only.
 */
using System;
using System.Text;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_bmxsrtb : w_basic_zgreport
    {
        public w_repo_bmxsrtb()
            : base()
        {
        }
        /// <summary>
        /// Current query mode. It starts at "明细" to match the radio group's default and is
        /// overwritten by radio_CheckedChanged before each query copies it.
        /// </summary>
        public string is_cxfs = "明细";

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            this.label1.Visible = false;
            // The options are comma separated, and the second argument is the one selected at
            // start, which is why is_cxfs starts with the same value.
            GroupBox box1 = CreateHRedioBox("明细,汇总", "明细", 30, "");
            panel1.Controls.Add(box1);
            box1.Location = new Point(40, (panel1.Height - box1.Height) / 2);
            box1.Text = "查询方式";
        }        
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_repo_bmxsrtb_query";
            dw_report.DataWindowObject = "dw_repo_bmxsrtb";
        }

        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            DateTime Start_date, end_date;
            string ls_type = "";
            int arrd = 0;
            // Fallback comparison end date, used as it is when the "type" value matches none of
            // the switch cases.
            DateTime difdate = new DateTime(2000, 01, 01);
            if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
            // With no library or no DataWindow object there is nothing to label, so the retrieval
            // still counts as successful.
            if (dw_report.LibraryList == string.Empty
                    || dw_report.DataWindowObject == string.Empty) return true;
            try
            {
                if (dw_report.DataWindowObjectExists("t_db"))
                {
                    DateTime tempdate;
                    string ls_showtxt = string.Empty;
                    end_date = jquery["enddate"] == null ? DateTime.Today : jquery.GetDateTime("enddate");
                    // A missing start date defaults to one month before the end date, and a
                    // missing end date defaults to today.
                    Start_date = jquery["startdate"] == null ? end_date.AddMonths(-1) : jquery.GetDateTime("startdate");
                    ls_type = jquery["type"] == null ? string.Empty : jquery.GetString("type");
                    switch (ls_type)
                    {
                        case "日同比":
                            difdate = end_date.AddDays(-1);
                            break;
                        case "周同比":
                            difdate = end_date.AddDays(-7);
                            break;
                        case "月同比":
                            difdate = end_date.AddMonths(-1);
                            break;
                        case "年同比":
                            difdate = end_date.AddYears(-1);
                            break;
                    }
                    // This is the range length as a negative day count: a start 30 days before the
                    // end gives arrd = -30. The comparison range keeps that length, so with "周同比"
                    // difdate is the end minus 7 days and tempdate is the end minus 37 days.
                    arrd = (Start_date - end_date).Days;
                    tempdate = difdate.AddDays(arrd);
                    ls_showtxt = "对比日期:" + tempdate.ToString("yyyy-MM-dd") + " -- " + difdate.ToString("yyyy-MM-dd");
                    dw_report.Modify("t_db.text='" + ls_showtxt + "'");
                }
            }
            catch (Exception ex)
            {
                // A failure only records its message; the report is still made read-only and the
                // method still returns true.
                Errmsg = ex.Message;
            }

            dw_report.Modify("datawindow.Readonly='yes'");
            return true;
        }

        /// <summary>
        /// 执行查询的时候需要对查询条件进行修改
        /// </summary>
        /// <returns></returns>
        public override bool ModifyQueryData(xdic qs)
        {
            // A null argument is replaced by a new local dictionary, so the assignment below
            // cannot throw.
            if (qs == null) qs = new xdic();
            qs["cxfs"] = is_cxfs;
            return true;
        }
        
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string as_radio = string.Empty;
            string ls_dw = string.Empty;
            string ls_fs = string.Empty;
            string ls_sql = string.Empty;
            string ls_sql1 = string.Empty;
            string ls_sql2 = string.Empty;

            // The handler can also be called directly with the mode name as a string instead of a
            // radio button.
            if (sender != null && sender is string)
            {
                as_radio = sender as string;
            }
            else
            {
                // CheckedChanged also fires for the button being unchecked, so only the newly
                // checked one goes on. Its Tag carries the mode name.
                if (!(sender as RadioButton).Checked) return;
                as_radio = (sender as RadioButton).Tag.ToString();
            }
            is_cxfs = as_radio;
            ls_dw = dw_report.DataWindowObject;
            dw_report.SetRedrawOff();
            // Clearing and reassigning the object reloads its definition and undoes earlier
            // visibility changes, so switching back to "明细" shows the hidden columns again.
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_dw;
            switch (as_radio)
            {
                case "汇总":
                    dw_report.Modify("busdate.visible=0");
                    dw_report.Modify("date_6.visible=0");
                    dw_report.Modify("busdate1.visible=0");
                    dw_report.Modify("date_7.visible=0");
                    // A height of zero collapses the first trailer band, so nothing in that band
                    // is drawn in this mode.
                    dw_report.Modify("DataWindow.Trailer.1.Height=0");
                    break;
            }
            DataWindowChildLoadInfo("local");
            // The reload leaves the report empty; InsertRow(0) appends one blank row.
            dw_report.InsertRow(0);
            dw_report.SetRedrawOn();
        }
    }
}
