/*
 * Shows adjust_fath rows in a DataWindow report and filters them on the client by a two-button
 * radio group. ue_initializtion binds the report, then applies the "有效" filter by passing that tag
 * string as the sender. Later button clicks go through the same radio_CheckedChanged. The chosen
 * tag is kept in is_type, and AddOperatorPurCondition puts it in place of :as_type in the query
 * text, so the server query follows the same choice.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ServiceProcess;


namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_bill_integral : w_basic_zgreport
	{
		public w_repo_bill_integral() {}
		public string is_type = string.Empty;

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			this.QuickBox.Visible = false;
			this.label1.Visible = false;
			GroupBox GroupBox0 = CreateHRedioBox("全部,有效", "有效", 10, "");
			panel1.Controls.Add(GroupBox0);
			GroupBox0.Location = new Point(60, (panel1.Height-GroupBox0.Height)/2);
			GroupBox0.Text = "";
		}
		
		public override void ue_initializtion()
		{
			DSTable = "adjust_fath";
			is_query_window = "dw_bill_lose_query";
			base.ue_initializtion();
			this.dw_report.LibraryList = is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_bill_integral";
			this.radio_CheckedChanged("有效",null);
		}

		
		public override void radio_CheckedChanged(object sender, System.EventArgs e)
		{
			string ls_filter = String.Empty;
			string syntax_style = String.Empty;
			
			// A string sender is the tag itself, as ue_initializtion passes it. Otherwise the
			// sender is a RadioButton, and the event from the button being unchecked returns
			// early, so the filter runs once per switch.
			if(sender!=null && sender is string) {
				syntax_style = sender as string;
			} else {
				if(!(sender as RadioButton).Checked)
					return ;
				syntax_style = (sender as RadioButton).Tag.ToString();
			}
			this.dw_report.SetRedrawOff();
			switch(syntax_style) {
				case "有效":
					ls_filter = string.Format("enddate>=date('{0}')",DateTime.Today.ToString("yyyy-MM-dd"));
					break;
				case "全部":
					ls_filter = "";
					break;
			}
			// Rows with a null or empty code are dropped in every case. "全部" gives only " (not
			// isnull(code)) and code<>'' ", while "有效" puts today's enddate test and " and " in
			// front of it; any other tag behaves like "全部".
			ls_filter = ls_filter + (ls_filter==string.Empty ? string.Empty : " and ") +" (not isnull(code)) and code<>'' ";
			is_type = syntax_style;
			this.dw_report.SetFilter(ls_filter);
			this.dw_report.Filter();
			this.dw_report.SetRedrawOn();
		}
		
		
		public override string AddOperatorPurCondition(string as_sql, string as_operator)
		{
			string syntax1 = string.Empty;
			syntax1 = base.AddOperatorPurCondition(as_sql, as_operator);
			// The tag is wrapped in single quotes, e.g. ":as_type" becomes "'有效'".
			syntax1 = syntax1.Replace(":as_type","'"+is_type+"'");
			return syntax1;
		}
		
	}
}
