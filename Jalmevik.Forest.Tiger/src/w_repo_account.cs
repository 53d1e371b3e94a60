// The base of the stock-account reports (receiving, item movements): a report sheet over the account table, by movement kind.
namespace Jalmevik.Forest.Tiger
{
	public class w_repo_account : w_basic_zgreport
	{
		public string is_default = "全部";
		public string is_resume = string.Empty;
		public string as_where = string.Empty;

		/// <summary>The report reads the account table through the receiving report's query window (days, store, department, supplier, goods).</summary>
		public override void ue_initializtion()
		{
			DSTable = "account";
			is_query_window = "dw_repo_accept_query";
			base.ue_initializtion();
		}

		/// <summary>The kind of movement the report is kept to (as_where), added to every query.</summary>
		public override string AddOtherCondition(g.xdic dic)
		{
			return as_where;
		}
	}
}
