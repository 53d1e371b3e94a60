/*
 * Daily sales report window over dw_repo_sellday driven by two radio groups that share one
 * handler. The first group sets the query scope (is_cxfs) and the second sets the display style
 * (is_xsfs), and ModifyQueryData sends both as "cxfs" and "xsfs". After a retrieve, ue_retrieveend
 * works out the comparison date range from the query values and writes it into the t_db text, then
 * makes the report read-only.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using g;

namespace Jalmevik.Forest.Tiger
{
using System;
    internal class w_repo_sellday
		: Jalmevik.Forest.Tiger.w_basic_zgreport
	{

        /// <summary>
        /// Query scope, taken from the first radio group.
        /// </summary>
        public string is_cxfs = "商场";
        /// <summary>
        /// Display style, taken from the second radio group. It is read again whenever the scope
        /// changes, so the summary hiding is reapplied.
        /// </summary>
        public string is_xsfs = "明细";
		public w_repo_sellday()
		{
		}

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            GroupBox group = CreateHRedioBox("商场,部门,供应商,类别", "商场", 10, "");
            this.panel1.Controls.Add(group);
            group.Location = new Point(QuickBox.Right + 20, (panel1.Height - group.Height) / 2);
            group.Text = "查询方式";
            GroupBox group2 = CreateHRedioBox("明细,汇总", "明细", 10, "");
            this.panel1.Controls.Add(group2);
            group2.Location = new Point(group.Right + 20, (panel1.Height - group2.Height) / 2);
            group2.Text = "显示方式";
        }
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			this.DSTable = "commodity";
			this.is_query_window = "dw_repo_sellday_query";
			this.dw_report.DataWindowObject = "dw_repo_sellday";
			// Key column name for this report.
			this.is_keycolumn = "nd";
		}

        public override bool ModifyQueryData(xdic qs)
		{
			// The base result is ignored; the two mode values are added and true is returned every
			// time.
			base.ModifyQueryData(qs);
            qs["cxfs"] = is_cxfs;
            qs["xsfs"] = is_xsfs;
            return true;
		}

		public override void  radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_radio_checked = string.Empty, ls_dw_object = string.Empty;
			// The sender must be a RadioButton; the mode comes from its Text, not its Tag.
			if (!(sender as RadioButton).Checked)
				return;
			ls_radio_checked = (sender as RadioButton).Text;
			this.dw_report.SetRedrawOff();
			ls_dw_object = this.dw_report.DataWindowObject;
            this.dw_report.DataWindowObject = "";
            this.dw_report.DataWindowObject = ls_dw_object;
			// The reload and reset undo the previous hiding, so both switches below must reapply
			// everything for the current pair of modes.
			this.dw_report.Reset();

			switch (ls_radio_checked)
			{
				case "明细":
					this.is_xsfs = ls_radio_checked;
					break;
				case "汇总":
                    this.is_xsfs = ls_radio_checked;
					// Summary display hides the date columns busdate, date_6, busdate1, date_7 and
					// date_15.
					dw_report.Modify("busdate.visible=0");
					dw_report.Modify("date_6.visible=0");
					dw_report.Modify("busdate1.visible=0");
					dw_report.Modify("date_7.visible=0");
                    dw_report.Modify("date_15.visible=0");
					break;
				default:
                    // Any text other than "明细" or "汇总" comes from the first group and sets the
                    // scope. The date columns are hidden again if the display is already "汇总",
                    // because the reload above restored them.
                    this.is_cxfs = ls_radio_checked;
                    if (this.is_xsfs == "汇总")
                    {
                        dw_report.Modify("busdate.visible=0");
                        dw_report.Modify("date_6.visible=0");
                        dw_report.Modify("busdate1.visible=0");
                        dw_report.Modify("date_7.visible=0");
                        dw_report.Modify("date_15.visible=0");
                    }
					break;
			}
            // Runs after either group changes, so the scope's trailer and column settings always
            // follow the latest reload.
            switch (is_cxfs)
            {
                case "商场":
                    // "商场" hides organ and date_15 and collapses both trailers. "供应商" shows only
                    // trailer 1 at height 92, and the other scopes show both trailers.
                    dw_report.Modify("organ.visible=0");
                    dw_report.Modify("date_15.visible=0");
                    dw_report.Modify("DataWindow.Trailer.1.Height=0");
                    dw_report.Modify("DataWindow.Trailer.2.Height=0");
                    break;
                case "供应商":
                    dw_report.Modify("DataWindow.Trailer.1.Height=92");
                    dw_report.Modify("DataWindow.Trailer.2.Height=0");
                    break;
                default:
                    dw_report.Modify("DataWindow.Trailer.1.Height=92");
                    dw_report.Modify("DataWindow.Trailer.2.Height=92");
                    break;
            }
            DataWindowChildLoadInfo("local");
            this.dw_report.SetRedrawOn();
		}

        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			DateTime ld_startdate, ld_enddate;
			string ls_comptype = string.Empty;
			// The comparison dates start at a sentinel value; anything before 2000-01-01 is later
			// treated as unset.
			DateTime ld_db_start = new DateTime(1990,1,1), ld_db_end = new DateTime(1990,1,1);
            // Stops with false if the base retrieve handling fails. Without a library list or
            // DataWindow object, it returns true with nothing further changed.
            if (!base.ue_retrieveend(zgpipe, as_currentid))
				return false;
			if (this.dw_report.LibraryList == string.Empty || this.dw_report.DataWindowObject == string.Empty) return true;
			try
			{
				// The comparison range is computed only when the report has a t_db object.
				if (dw_report.DataWindowObjectExists("t_db"))
				{
					string ls_comper = string.Empty;
                    // A missing end date defaults to today, and a missing start date defaults to
                    // one month before the end date.
                    ld_enddate = jquery["enddate"] == null ? DateTime.Today : jquery.GetDateTime("enddate");
                    ld_startdate = jquery["startdate"] == null ? ld_enddate.AddMonths(-1) : jquery.GetDateTime("startdate");
                    ls_comptype = jquery.GetString("comptype");
                    ld_db_end = jquery["db_end"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("db_end");
                    ld_db_start = jquery["db_start"] == null ? new DateTime(1990, 1, 1) : jquery.GetDateTime("db_start");
                    switch (ls_comptype)
					{
                        case "日同比":
                            // A comparison bound that is unset or before 2000 is replaced by the
                            // query range shifted back. For example, with "周同比" and no db_start or
                            // db_end, both ends move back 7 days. A bound the query supplied is
                            // kept. An unknown comptype leaves the bounds as given or at the
                            // sentinel.
                            ld_db_end = ld_db_end < new DateTime(2000, 1, 1) ? ld_enddate.AddDays(-1) : ld_db_end;
							ld_db_start = ld_db_start < new DateTime(2000,1,1) ? ld_startdate.AddDays(-1) : ld_db_start;
							break;
						case "周同比":
                            ld_db_end = ld_db_end < new DateTime(2000, 1, 1) ? ld_enddate.AddDays(-7) : ld_db_end;
                            ld_db_start = ld_db_start < new DateTime(2000, 1, 1) ? ld_startdate.AddDays(-7) : ld_db_start;
							break;
						case "月同比":
                            ld_db_end = ld_db_end < new DateTime(2000, 1, 1) ? ld_enddate.AddMonths(-1) : ld_db_end;
                            ld_db_start = ld_db_start < new DateTime(2000, 1, 1) ? ld_startdate.AddMonths(-1) : ld_db_start;
							break;
						case "年同比":
                            ld_db_end = ld_db_end < new DateTime(2000, 1, 1) ? ld_enddate.AddYears(-1) : ld_db_end;
                            ld_db_start = ld_db_start < new DateTime(2000, 1, 1) ? ld_startdate.AddYears(-1) : ld_db_start;
							break;
					}
                    ls_comper = "对比日期:" + ld_db_start.ToString("yyyy-MM-dd") + " -- " + ld_db_end.ToString("yyyy-MM-dd");
					// Writes the range as "yyyy-MM-dd -- yyyy-MM-dd" into the t_db text.
					dw_report.Modify("t_db.text='" + ls_comper + "'");
				}
			}
			catch (Exception ex)
			{
				// An exception stores its message in Errmsg but does not fail the method.
				this.Errmsg = ex.Message;
			}
			// The report is set read-only whether or not the t_db update succeeded.
			dw_report.Modify("datawindow.Readonly='yes'");
			return true;
		}
      
	}
}
