/*
 * Commodity sales report variant that reuses the parent's settings, radio groups, quick search and
 * filtering. It loads dw_repo_sellcomm_all instead. Because the base initializer runs first, this
 * assignment replaces the parent's corp-specific choice. Query dates default to today when their
 * fields are visible.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Jalmevik.Forest.Tiger
{
	class w_repo_sellcomm_all:w_repo_sellcomm
	{
		public w_repo_sellcomm_all(){
		}
		public override void ue_initializtion(){
			base.ue_initializtion();
			DSTable = "commodity";
			is_query_window = "dw_repo_sellcomm_query";
			dw_report.DataWindowObject = "dw_repo_sellcomm_all";
			DataWindowClearDate = "NO";
		}
		
		public override void ModifyDefaultQueryData(g.xdic qs) {
			if (dw_query.DataWindowObjectExists("startdate") && dw_query.GetProperty("startdate.visible")=="1")
				qs["startdate"] = DateTime.Today;
			if (dw_query.DataWindowObjectExists("enddate") && dw_query.GetProperty("enddate.visible")=="1")
				qs["enddate"] = DateTime.Today;
		}
	}
}
