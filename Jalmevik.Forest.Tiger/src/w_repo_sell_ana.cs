/*
 * Builds a sales analysis report. It turns the query dictionary into a date range, organ and
 * department prefixes and the operator code, and asks the server for the retrieve text of the
 * detailed or summary layout, chosen by the ifmx flag. It then loads that text into dw_report with
 * an organ caption and print settings.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Windows.Forms;
	using System.Text;
	using System.Linq;
	using System.Data;
	using System.Data.SqlClient;

	class w_repo_sell_ana : w_basic_zgreport
	{
		public string is_dataobject = "dw_repo_sell_ana_main";
		public w_repo_sell_ana()
		{
		}
		/// <summary>
		/// Doubles backslashes and single quotes so the value can sit inside a single-quoted SQL
		/// literal, e.g. O'Neil becomes O''Neil.
		/// </summary>
		private static string SqlText(object value)
		{
			return Convert.ToString(value).Replace("\\", "\\\\").Replace("'", "''");
		}
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			panel1.Visible = false;
			dw_report.Top = 5;
		}
		public override void ue_initializtion()
		{
			base.ue_initializtion();

			DSTable = "commodity";
			is_query_window = "dw_repo_sell_ana_query";
			dw_report.DataWindowObject = "dw_repo_sell_ana_main";
		}
		public override bool ue_query()
		{
			dw_report.DataWindowObject = is_dataobject;
			return base.ue_query();
		}
		public override bool GetQueryResult(IForestConnection zg1, object qs, string as_curentid = "")
		{
			string ls_sql = String.Empty;
			string ls_query_data = String.Empty;
			string ls_organ = String.Empty;
			string ls_depart = string.Empty;
			g.xdic dic = qs as g.xdic;
			if (dic == null) dic = new g.xdic();
			// A missing start date defaults to one month before today, and a missing end date
			// defaults to today.
			DateTime busdate1 = dic["startdate"] == null ? DateTime.Today.AddMonths(-1) : dic.GetDateTime("startdate");
			DateTime busdate2 = dic["enddate"] == null ? DateTime.Today : dic.GetDateTime("enddate");
			ls_organ = dic.GetString("organ");
			ls_depart = dic.GetString("depart");
			// The trailing % makes each code a prefix pattern, so an empty organ or department
			// becomes % and matches every row.
			ls_organ += "%";
			ls_depart += "%";
			// Parameters are comma-separated: start, end, department pattern, the constant 10,
			// operator code, organ pattern.
			ls_query_data = busdate1.ToString("yyyy-MM-dd") + "," + busdate2.ToString("yyyy-MM-dd")
				+ "," + ls_depart + ",10," + op_code + "," + ls_organ;
			if (dic.GetString("ifmx") == "1")
				ls_sql = zg.GetRetrieveFile(WindowName, "", "dw_repo_sell_ana_main", "db" + SYS.corpid, ls_query_data);
			else
				ls_sql = zg.GetRetrieveFile(WindowName, "", "dw_repo_sell_ana_nomx", "db" + SYS.corpid, ls_query_data);

			// Picks the organ's own name when its code matches, otherwise the organ named by the
			// system_config MS entry; the ORDER BY puts the exact match first and LIMIT 1 keeps
			// one name.
			ls_query_data = string.Format("select name from sys_organ where code='{0}' or code=(select message from system_config where code='MS') order by (case when code='{0}' then 0 else 1 end) limit 1", SqlText(dic.GetString("organ")));
			ls_organ = zg.GetSQLResult(ls_query_data).Replace("\r\n", "").Replace("\n", "");

			// Redraw stays off while the object and captions change, so the control repaints once.
			dw_report.SetRedrawOff();
			dw_report.DataWindowObject = ls_sql;
			dw_report.Modify("t_organ.text='" + ls_organ + "'");
			dw_report.Modify("DataWindow.Print.Preview.Rulers=yes");
			dw_report.Modify("DataWindow.print.paper.size = 9");
			dw_report.SetRedrawOn();

			return true;
		}
		public override void dw_report_DoubleClick(object sender, EventArgs e)
		{
			Sybase.DataWindow.DataWindowChild dw_3 = dw_report.GetChild("dw_3");
		}

	}
}
