/*
 * Builds a shop-sales report over the account table. Initialization sets the query window and
 * report DataWindow, the layout swaps the quick-search controls for a four-mode radio group, and
 * the radio handler stores the chosen mode. ModifyQueryData then passes that mode to the query as
 * "cxfs".
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.Data.SqlClient;

namespace Jalmevik.Forest.Tiger
{
	//
	//	通用商品销售查询窗口
	//
	internal class w_repo_shopsale : Jalmevik.Forest.Tiger.w_basic_zgreport
	{
		/// <summary>
		/// Starts as "汇总", the radio group's default, so queries use that mode until another is
		/// picked.
		/// </summary>
		public string is_cxfs = "汇总";
		
		public w_repo_shopsale() { }
		
		public override void ue_initializtion()
		{
			DSTable = "account";
			is_query_window = "dw_report_acc_query";
			base.ue_initializtion();
			this.dw_report.LibraryList = is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_shopsale";
		}

		
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			this.txtInput.Visible = false;
			this.QuickBox.Visible = false;
			this.label1.Visible = false;
			GroupBox GroupBox0 = CreateHRedioBox("汇总,日期汇总,月份汇总,年份汇总", "汇总", 10, "");
			panel1.Controls.Add(GroupBox0);
			GroupBox0.Location = new Point(50, (panel1.Height-GroupBox0.Height)/2);
			GroupBox0.Text = "查询方式";
		}

		public override void  radio_CheckedChanged(object sender, System.EventArgs e)
		{
			string ls_text = String.Empty;
			string ls_filter = String.Empty;
			string stype = String.Empty;
			string scolname = String.Empty;
			
			// A string sender is taken as the mode directly; for a RadioButton, only the checked
			// one is handled.
			if(sender is string) {
				ls_text = sender as string;
			} else {
				if(!(sender as RadioButton).Checked)
					return ;
				ls_text = (sender as RadioButton).Tag.ToString();
			}
			// The mode is only stored here; it reaches the query as the "cxfs" parameter in
			// ModifyQueryData.
			is_cxfs = ls_text;
		}
		
		public override bool ModifyQueryData(g.xdic obj = null)
		{
			string ls_value = String.Empty;
			bool done = false;
			
			done = base.ModifyQueryData(obj);
			if(obj==null)
				obj = new g.xdic();
			// Set after the base call, so this value replaces any "cxfs" the base wrote.
			obj["cxfs"] = is_cxfs;
			// Always returns true, regardless of the base result.
			return true;
		}
	}
}
