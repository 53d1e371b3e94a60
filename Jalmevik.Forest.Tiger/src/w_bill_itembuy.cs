/*
 * Configures the purchase bill. Before the inherited initialization it sets the bill code and
 * type, a title made from organ_code after its first two characters plus the first two characters
 * of the configured message, the up_itembuy_verify procedure with empty treasurer and cancel
 * procedures, and the billdata tables. After it, it assigns the four DataWindow objects, lets
 * dw_tree and dw_3 share dw_1's data and inserts an empty header row.
 */
using System.Linq.Expressions;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_itembuy : w_bill_stockin
	{
		public override void ue_initializtion()
		{
			this.is_bill_code = "bill_183";
			this.is_bill_type = "商品采货单";
			// Throws if organ_code is shorter than 2 characters; a shorter configured message gives
			// a shorter prefix.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			this.is_verify_proc = "up_itembuy_verify";
			this.is_treasurer_proc = "";
			this.is_cancel_proc = "";
			this.DSTable = "billdata_fath";
			this.FathTable = "billdata_fath";
			this.DetailTable = "billdata_chi";
			this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			this.dw_1.DataWindowObject = "dw_bill_itembuy_fath";
			this.dw_2.DataWindowObject = "dw_bill_itembuy_chi";
			this.dw_3.DataWindowObject = "dw_bill_itembuy_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_itembuy_fath_tree";
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
		}
	}
}
