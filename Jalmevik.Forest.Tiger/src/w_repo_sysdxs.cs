/*
 * Shows a report whose data window and row filter are switched by two radio groups on panel1. The
 * interval group swaps the data window object and sets ls_type, which CheckQuery turns into an
 * extra "type" condition. The measure group sets ls_Filter, and uf_Filter applies it both when the
 * choice changes and after every retrieve, so new data is filtered the same way. CheckQuery also
 * limits the length of the period.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using g;

namespace Jalmevik.Forest.Tiger
{
	class w_repo_sysdxs: w_basic_zgreport
	{
		string ls_Filter=string.Empty;
		string ls_type=string.Empty;
		public w_repo_sysdxs()
		{
			
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
            this.QuickBox.Visible = false;
			label1.Visible = false;
			GroupBox gbox = CreateHRedioBox("一小时,两小时", "一小时", 10, "");
			this.panel1.Controls.Add(gbox);
			gbox.Location=new Point(6,(panel1.Height-gbox.Height)/2);
			gbox.Text="间隔小时";
			ls_type="one";

			GroupBox gbox2 = CreateHRedioBox("销售金额,客单数","销售金额", 10, "");
			this.panel1.Controls.Add(gbox2);
			gbox2.Location=new Point(gbox.Right+10,(panel1.Height-gbox2.Height)/2);
			gbox2.Text="销售金额";
			ls_Filter = "selltype='销售金额'";

		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();
			DSTable="commodity";
			this.is_query_window = "dw_repo_sysdxs_query";
			this.dw_report.DataWindowObject = "dw_repo_sysdxs";
           
		}
        
        public override bool CheckQuery(ref string as_errmsg, xdic qs)
        {
            bool lv_boo = false;
            string ls_startdate = string.Empty;
            string ls_enddate = string.Empty;
            int ll_query_days = 0;
            lv_boo = base.CheckQuery(ref as_errmsg, qs);
            if (!lv_boo) return false;
            if (this.ls_type == "one")
            {
                qs["type"] = "sysdxs";
            }
            ls_startdate = qs.GetString("startdate");
            ls_enddate = qs.GetString("enddate");
            DateTime startdate = (System.Convert.ToDateTime(ls_startdate));
            DateTime enddate = (System.Convert.ToDateTime(ls_enddate));
            // Only the day difference counts, with nothing added: equal dates give 0, and a
            // difference of 31 still passes even though it spans 32 calendar days; 32 is rejected.
            ll_query_days = (enddate - startdate).Days;
            if (ll_query_days > 31)
            {
                as_errmsg = "查询期间不能超过一个月！";
                return false;
            }
            return true;
        }

		public override  void radio_CheckedChanged(object sender, EventArgs e)
		{
			string lv_value = String.Empty;
			if (sender is RadioButton)
			{
				// Changing the selection also raises this event for the button being unchecked;
				// returning early makes each change act once. The Tag is then compared with the
				// option labels.
				if (!(sender as RadioButton).Checked)return;
                lv_value = (sender as RadioButton).Tag.ToString();
			}
			else
			{
				return ;
			}
			// Redraw stays off while the data window object or filter changes, and it is turned
			// back on after every case, including a Tag that matches none.
			this.dw_report.SetRedrawOff();
			switch (lv_value)
			{
				case "一小时":
					ls_type="one";
					this.dw_report.DataWindowObject = "dw_repo_sddb" ;
					dw_report.Modify("t_title.text='时段销售汇总统计'");
					break;
				case "两小时":
					ls_type="two";
					this.dw_report.DataWindowObject = "dw_repo_sysdxs" ;
					break;
				case "销售金额":
				case "客单数":
					// Builds a filter expression such as selltype='客单数' from the chosen label.
					this.ls_Filter="selltype='" + lv_value + "'";
					uf_Filter();
					break;
			}
			dw_report.SetRedrawOn();
		}

		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			base.ue_retrieveend(zgpipe,as_currentid, as_redraw);
            uf_Filter();
			return true;
		}
		public virtual void uf_Filter()
		{
			this.dw_report.SetRedrawOff();
			dw_report.SetFilter(ls_Filter);
			dw_report.Filter();
			dw_report.SetRedrawOn();
		}

	}
}
