// The base of the branch ordering reports: the suggestion report of the goods' sales and stock, read through the window's procedure call when it names one.
namespace Jalmevik.Forest.Tiger
{
	public class w_repo_fzdh : w_basic_zgreport
	{
		/// <summary>Shows the store being read in the sheet's caption.</summary>
		public virtual void SetSystemMessage()
		{
			Text = FormTitle + " " + SYS.organ;
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();
			DSTable = "commodity";
			is_query_window = "dw_repo_fzdh_query";
			dw_report.DataWindowObject = "dw_repo_fzdh";
		}

		/// <summary>The dates narrow the sales the goods are read with (commodity has no busdate).</summary>
		public override string AddCondition(string ls_item, string ls_value)
		{
			return base.AddCondition(ls_item, ls_value).Replace(DSTable + ".busdate", "sell_data.busdate");
		}

		/// <summary>A window whose where text is a procedure call (execute up_repo_fzdh ...) reads its rows from it.</summary>
		public override string GetQuerySQL(g.xdic qs)
		{
			return is_sql_where.TrimStart().StartsWith("execute", System.StringComparison.OrdinalIgnoreCase) ? is_sql_where : base.GetQuerySQL(qs);
		}
	}
}
