/*
 * Salesperson report window over dw_repo_seller with three modes, plus a "重算营业员业绩" button.
 * radio_CheckedChanged reloads the DataWindow and hides columns per mode, and
 * ModifyDefaultQueryData passes the mode as "type". After a retrieve, ue_retrieveend writes a
 * comparison range into t_db. The recalc button opens the query window and calls a stored
 * procedure once per day in the chosen range.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using Sybase.DataWindow;
using g;

namespace Jalmevik.Forest.Tiger
{
    using System;
    internal class w_repo_seller
		: Jalmevik.Forest.Tiger.w_basic_zgreport
	{

		/// <summary>
		/// Current mode. OnLoad applies it, and ModifyDefaultQueryData sends it as "type".
		/// </summary>
		public string is_type="汇总";
		public w_repo_seller()
		{
		}
		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad (e);
			this.radio_CheckedChanged(is_type, null);
		}

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.QuickBox.Visible = false;
            this.label1.Visible = false;			
            GroupBox group = CreateHRedioBox("汇总,明细,营业员考勤", "汇总", 10, "");
            this.panel1.Controls.Add(group);
            group.Location = new Point(QuickBox.Right+20, (panel1.Height - group.Height) / 2);
            group.Text = "查询方式";
            // The quick-menu button is docked to the right of panel1; its click arrives in
            // RightMenuClicked through the button's Text.
            Panel panel = CreateQuickMenuPanel("重算营业员业绩", false);
            this.panel1.Controls.Add(panel);
            panel.BringToFront();
            panel.Dock = DockStyle.Right;
        }
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			this.DSTable = "commodity";
			this.is_query_window = "dw_repo_seller_query";
			this.dw_report.DataWindowObject = "dw_repo_seller";
		}

		public override void ModifyDefaultQueryData(xdic qs)
		{
			base.ModifyDefaultQueryData(qs);
			qs["type"] = is_type;
		}

		public override void  radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_radio_checked = string.Empty, ls_dw_object = string.Empty, ls_visible_column = string.Empty;
			string ls_invisible_column = string.Empty;
            string[] ls_items = null;
            if (sender is string)
            {
                ls_radio_checked = sender as string;
            }
            else
            {
                if (!(sender as RadioButton).Checked) return;
                // A RadioButton sender supplies its mode through Text; an unchecked one returns
                // without changes.
                ls_radio_checked = (sender as RadioButton).Text;
            }
			this.dw_report.SetRedrawOff();
			ls_dw_object = this.dw_report.DataWindowObject;
			this.dw_report.DataWindowObject = "";
			// Reassigning the object reloads its layout, so columns hidden in an earlier mode
			// reappear before this mode's rules run.
			this.dw_report.DataWindowObject = ls_dw_object;
			this.dw_report.Reset();
			switch (ls_radio_checked)
			{
				case "明细":
					this.is_type = ls_radio_checked;
					// "明细" hides only comer. "汇总" keeps the listed columns and hides the rest.
					// "营业员考勤" changes no columns.
					ls_invisible_column = "comer";
					break;
				case "汇总":
					this.is_type = ls_radio_checked;
					// Comma-wrapped so the lookup below matches whole names; the trailer is
					// collapsed only in this mode.
					ls_visible_column = ",compute_1,organ,seller,amount,comer,sum_cost,sum_price,date_15,date_1,sum_item,sum_tc,";
					dw_report.Modify("DataWindow.Trailer.1.Height=0");
					break;
				case "营业员考勤":
					this.is_type = ls_radio_checked;
					break;
			}
			if (ls_invisible_column != string.Empty)
			{
				ls_items = ls_invisible_column.Split(',');
				foreach (string ls_item in ls_items)
				{
					if (ls_item == string.Empty)
					{
						continue;
					}
					// Each name is checked for existence first, and any Modify error is also
					// swallowed.
					if (dw_report.DataWindowColumnExists(ls_item))
					{
						try
						{
							dw_report.Modify(ls_item + ".visible=0");
						}
						catch
						{
						}
					}
				}
			}
			if (ls_visible_column != string.Empty)
			{

                foreach (DataWindowColumn column in this.dw_report.dwColumn)
                {
                    // Every column not named in the keep list is hidden, whether or not it is
                    // currently visible.
                    if (ls_visible_column.IndexOf("," + column.ColumnName + ",") >= 0) continue;
                    try
                    {
                        this.dw_report.Modify(column.ColumnName + ".visible=0");
                    }
                    catch
                    {
                    }
                }
			}
            DataWindowChildLoadInfo("local");
			this.dw_report.SetRedrawOn();
		}

		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid="", string as_redraw="YES")
		{
			DateTime ld_startdate, ld_enddate;
			string ls_comptype = string.Empty;
			int li_days = 0;
			// Comparison end day. If comptype matches none of the cases, it keeps this initial
			// value.
			DateTime ld_comp_day = new DateTime(2000, 1, 1);
            if (!base.ue_retrieveend(zgpipe, as_currentid))
				return false;
			if (this.dw_report.LibraryList == string.Empty || this.dw_report.DataWindowObject == string.Empty) return true;
			try
			{
				if (dw_report.DataWindowObjectExists("t_db"))
				{
					DateTime ld_comp;
					string ls_comper = string.Empty;
                    // A missing end date defaults to today, and a missing start date defaults to
                    // one month before it.
                    ld_enddate = jquery["enddate"] == null ? DateTime.Today : jquery.GetDateTime("enddate");
                    ld_startdate = jquery["startdate"] == null ? ld_enddate.AddMonths(-1) : jquery.GetDateTime("startdate");
                    // The compare type has its own key; "type" holds the report mode.
                    ls_comptype = jquery.GetString("comptype");
					switch (ls_comptype)
					{
						case "日同比":
							ld_comp_day = ld_enddate.AddDays(-1);
							break;
						case "周同比":
							ld_comp_day = ld_enddate.AddDays(-7);
							break;
						case "月同比":
							ld_comp_day = ld_enddate.AddMonths(-1);
							break;
						case "年同比":
							ld_comp_day = ld_enddate.AddYears(-1);
							break;
					}
					// The range length is carried over as a negative day count. For example, a
					// start 30 days before the end gives -30, so the comparison runs from 30 days
					// before the shifted end up to the shifted end.
					li_days = (ld_startdate - ld_enddate).Days;
					ld_comp = ld_comp_day.AddDays(li_days);
					ls_comper = "对比日期:" + ld_comp.ToString("yyyy-MM-dd") + " -- " + ld_comp_day.ToString("yyyy-MM-dd");
					dw_report.Modify("t_db.text='" + ls_comper + "'");
				}
			}
			catch (Exception ex)
			{
				// An exception only sets Errmsg; the method still returns true.
				this.Errmsg = ex.Message;
			}
			// The report becomes read-only on every successful base retrieve, even if the t_db
			// update failed.
			dw_report.Modify("datawindow.Readonly='yes'");
			return true;
		}

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_button = string.Empty, ls_sql = string.Empty;
            xdic ousTmp = null;
            
            DateTime ldt_startdate = DateTime.Today, ldt_enddate = DateTime.Today, ldt_tmpdate = DateTime.Today;
            string ls_tmpval = string.Empty;
            // Only a Button sender provides a label; anything else leaves it empty and falls
            // through to the base handler.
            if (sender is Button)
            {
                ls_button = (sender as Button).Text;
            }

            switch (ls_button)
            {
                case "重算营业员业绩":
                    ousTmp = ue_open_query(is_query_window, "", null);
                    // A null result from the query window ends the action with nothing
                    // recalculated.
                    if (ousTmp == null) return;
                    ls_tmpval = ousTmp.GetString("startdate");
                    // A date that fails IsDateTime keeps its default of today.
                    if (base_function.IsDateTime(ls_tmpval)) ldt_startdate = DateTime.Parse(ls_tmpval);
                    ls_tmpval = ousTmp.GetString("enddate");
                    if (base_function.IsDateTime(ls_tmpval)) ldt_enddate = DateTime.Parse(ls_tmpval);
                    // Ranges where the start is more than 8 months before the end are rejected
                    // with a message.
                    if (ldt_startdate < ldt_enddate.AddMonths(-8))
                    {
                        MsgBox.ShowError("重新计算的日期似乎太长了！");
                        return;
                    }
                    // Runs once per day from start to end inclusive. If the start is after the
                    // end, nothing runs.
                    for (ldt_tmpdate = ldt_startdate; ldt_tmpdate <= ldt_enddate; ldt_tmpdate = ldt_tmpdate.AddDays(1))
                    {

                        u_infobox.setinfo("正在计算" + ldt_tmpdate.ToString("yyyy-MM-dd"));
                        // The corp id fills the first argument, and the same day fills both date
                        // arguments.
                        ls_sql = string.Format("call up_genarate_sellrepo('{0}','','','{2}','{2}','seller');", SYS.corpid, "", ldt_tmpdate.ToString("yyyy-MM-dd"));
                        // On the first failing day the error is shown and the loop stops; days
                        // already processed are not rolled back here.
                        if (!(zg.ExecuteSQL(ls_sql)))
                        {
                            MsgBox.ShowError(zg.ErrorMessage);
                            u_infobox.setinfo("");
                            return;
                        }
                        u_infobox.setinfo("");
                    };
                    return;
            }
            // Only buttons other than the recalc button reach the base, because the recalc case
            // always returns first.
            base.RightMenuClicked(sender, e);

        }

    }
}
