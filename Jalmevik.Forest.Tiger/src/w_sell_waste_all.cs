// The receipts and payments of posted days in the cashier-log layout: the log's query reads sell_waste_all under the sell_waste_day alias.
using System.Text.RegularExpressions;

namespace Jalmevik.Forest.Tiger
{
	internal class w_sell_waste_all : w_sell_waste_day
	{
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			is_tbname = "sell_waste_all";
			dw_report.is_sql = Regex.Replace(dw_report.is_sql, "FROM SELL_WASTE_DAY", "FROM SELL_WASTE_ALL SELL_WASTE_DAY", RegexOptions.IgnoreCase);
			dw_report.Modify("t_title.text='营业后收银员日志查询'");
		}
	}
}
