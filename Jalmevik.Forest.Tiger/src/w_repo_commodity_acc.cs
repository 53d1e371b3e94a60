/*
 * Declares two report windows that differ only in configuration. After the base initialisation,
 * each sets DSTable to "commodity", then names its own query window and the DataWindow object that
 * dw_report displays.
 */
namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_commodity_acc : w_basic_zgreport
	{
		public w_repo_commodity_acc()
		{
		}
		///<summary>
		///信息初始化
		///</summary>
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			DSTable = "commodity";
			is_query_window = "dw_acc_sell_query";
			dw_report.DataWindowObject = "dw_repo_commodity_acc";
		}
	}
	///DataWindow: d_repo_provider_pzs（查询月配置供应商数量，调整配置供应商数量，配置前供应商数量，配置后供应商数量）
	internal class w_repo_provider_pzs : w_basic_zgreport
	{
		public w_repo_provider_pzs()
		{
		}
		///<summary>
		///信息初始化
		///</summary>
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			DSTable = "commodity";
			is_query_window = "dw_repo_provider_pzs_query";
			dw_report.DataWindowObject = "dw_repo_provider_pzs";
		}
	}
}
