// The order bill (商品订货单) the order windows share: supplier, contract and receiving department in the head, the ordered goods below.
namespace Jalmevik.Forest.Tiger
{
	public class w_bill_order : w_bill_acc_provider
	{
		public override void ue_initializtion()
		{
			is_bill_code = "bill_017";
			is_bill_type = "商品订货单";
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			is_verify_proc = "up_order_verify";
			is_cancel_proc = "up_order_rollback";
			DSTable = FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			is_query_window = "dw_bill_order_query";
			is_sql_where = "billdata_fath.bill_type='" + is_bill_type + "'";
			base.ue_initializtion();
			dw_1.DataWindowObject = "dw_bill_order_fath";
			dw_2.DataWindowObject = "dw_bill_order_chi";
			dw_3.DataWindowObject = "dw_bill_order_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_order_fath_tree";
		}
	}
}
