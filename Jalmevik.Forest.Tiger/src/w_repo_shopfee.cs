/*
 * Store expense report with six views chosen in a radio group. Each change reloads the layout,
 * hides the columns the view does not use, and sets Sparse to the view's grouping column. It then
 * loads child data and leaves one blank row. is_type holds the current view and is written as
 * "type" into the query data by both GetQueryData and InitQuery. Initialization starts in the "明细"
 * view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// 门店费用统计
	/// </summary>
	internal class w_repo_shopfee:w_basic_zgreport
	{
		/// <summary>
		/// Starts empty, so the initial "明细" call is not taken as a repeat.
		/// </summary>
		public string is_type=string.Empty;
		
		public w_repo_shopfee() {
		}
		public override void ue_initializtion(){
			base.ue_initializtion();
			dw_report.LibraryList = is_LibraryList;
			is_query_window = "dw_repo_shopfee_query";
			dw_report.DataWindowObject = "dw_repo_shopfee";
			radio_CheckedChanged("明细",null);
		}
		
		public override void SetFormLayout() {
			base.SetFormLayout();
			this.label1.Visible = false;
			this.QuickBox.Visible = false;
			//设置菜单栏
			GroupBox grp1 = CreateHRedioBox("明细,门店,部门,费用项目,报销方式,报销人","明细",10,"");
			panel1.Controls.Add(grp1);
			grp1.Location = new Point(QuickBox.Right-30,(panel1.Height-grp1.Height)/2);
			grp1.Text = "查询方式";
		}

		//明细/汇总radio的Click事件
		public override void radio_CheckedChanged(object sender, EventArgs e) {
			string ls_org=string.Empty;
			string ls_report=string.Empty;
			string ls_report2=string.Empty;
			string ls_Object=string.Empty;
			string lsColArg=string.Empty;
			string lsCloseHidden=string.Empty;
			
			// A string sender is the view itself; otherwise the checked RadioButton's Tag is used.
			if (sender != null && sender is string) {
				ls_org = sender as string;
			} else {
				if ( (sender as RadioButton).Checked == false ) return;  //如果取消选择就不触发事件
				ls_org = (sender as RadioButton).Tag.ToString();  
			}
			//判断是否重复点击
			if (is_type == ls_org ) {
				return;
			} else {
				is_type = ls_org;
			}
			
			ls_Object = dw_report.DataWindowObject;
			dw_report.SetRedrawOff();
			// Clearing and reassigning the object reloads the layout, so columns hidden by the
			// previous view reappear.
			dw_report.DataWindowObject = "";
			dw_report.DataWindowObject = ls_Object;
			// "明细" matches no case, so it hides nothing and keeps the full detail layout.
			switch (ls_org) {
				case "门店":
					lsCloseHidden = @"busdate,billid,provider,contractid,period,operator,depart,";
					dw_report.Modify("DataWindow.Sparse='orgam'");
					break;
				case "部门":
					lsCloseHidden = @"busdate,billid,provider,contractid,period,organ,operator";
					dw_report.Modify("DataWindow.Sparse='depart'");
					break;
				case "费用项目":
					lsCloseHidden = @"busdate,billid,period,organ,depart,provider,contractid,operator";
					dw_report.Modify("DataWindow.Sparse='resume'");
					break;
				case "报销方式":
					lsCloseHidden = @"busdate,billid,period,organ,depart,resume,provider,operator";
					dw_report.Modify("DataWindow.Sparse='contractid'");
					break;
				case "报销人":
					lsCloseHidden = @"busdate,billid,period,organ,depart,resume,contractid,operator";
					dw_report.Modify("DataWindow.Sparse='provider'");
					break;
				case "明细,门店,部门,费用项目,报销方式,报销人":
					break;
			}
			
			// Wrapping in commas gives whole-name matching even for lists without a trailing
			// comma. ",…,operator," still finds operator.
			lsCloseHidden = lsCloseHidden == string.Empty ? string.Empty : ","+lsCloseHidden+",";
			if (ls_report != string.Empty)
				ls_report = ",compute_1,"+ls_report +",";
				
            // Only visible columns are examined, and matching ones are hidden by setting
            // visible=0.
            foreach(var item in dw_report.dwColumn) {
				if (item.Visible) {
					//报表列的表达式样式
					if (ls_report != string.Empty && ls_report.IndexOf(","+item.ColumnName +",") < 0) {
						lsColArg = item.ColumnName +".visible=0";
						dw_report.Modify(lsColArg);
					}
					//关闭列的表达式样式
					if (lsCloseHidden.IndexOf("," + item.ColumnName + ",") >= 0) {
						lsColArg = item.ColumnName +".visible=0";
						dw_report.Modify(lsColArg);
					}
				}
			}
			
			DataWindowChildLoadInfo("local");
			dw_report.InsertRow(0);
			dw_report.SetRedrawOn();
		}
		/// <summary>
		/// Adds the current view as "type" after the base collects the query values.
		/// </summary>
		public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "") {
			qs = base.GetQueryData(qs, QueryWindow);
			qs["type"] = is_type;
			return qs;
		}
		public override void InitQuery(g.xdic qs) {			
			// A new dictionary is created when none is given, so the base call and the type
			// assignment have a target.
			if (qs == null)
				qs = new g.xdic();
			base.InitQuery(qs);
			qs["type"] = is_type;
			return ;
		}
	}
}
