/*
 * Reuses the check bill window for spot-check bills: after the base initializer runs, it swaps in
 * its own bill code, type and title and rewrites the bill-type text in dw_1's SQL.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_bill_randcheck 的摘要说明。
	/// </summary>
	internal class w_bill_randcheck : w_bill_check
	{
		public w_bill_randcheck()
		{}
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			
			this.is_bill_code = "bill_115";
			is_bill_type="商品抽盘单";
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
			
			//重新初始化DW
			dw_1.is_sql = dw_1.is_sql.Replace("商品实盘单","商品抽盘单");

			 
		}
	}
}
