// The goods acceptance bill (商品验收单) the receiving windows share: received goods go into the receiving department on verify.
namespace Jalmevik.Forest.Tiger
{
	public class w_bill_accept : w_bill_acc_provider
	{
		public w_bill_accept()
		{
			is_bill_type = "商品验收单";
		}

		public override void ue_initializtion()
		{
			is_bill_code = "bill_007";
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			is_verify_proc = "up_accept_verify";
			is_cancel_proc = "up_accept_rollback";
			DSTable = FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			dw_1.DataWindowObject = "dw_bill_accept_fath";
			dw_2.DataWindowObject = "dw_bill_accept_chi";
			dw_3.DataWindowObject = "dw_bill_accept_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_accept_fath_tree";
		}
	}
}
