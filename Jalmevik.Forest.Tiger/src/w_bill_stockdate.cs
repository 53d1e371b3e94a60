using System.Net.Sockets;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_bill_stockdate 的摘要说明。
	/// </summary>
	internal class w_bill_stockdate : w_bill_stockout
	{
		public w_bill_stockdate()
		{
		}
		public override void ue_initializtion()
		{
			// These are set before the base initialization runs, so base code that reads the bill
			// code or type sees this bill's values.
			is_bill_code = "bill_125" ;
			is_bill_type = "库存效期修改单" ;
			base.ue_initializtion();
			
			DSTable = "billdata_fath";
			FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			// The organ code must have at least two characters, or Substring throws. The title is
			// the organ code minus its first two characters, followed by the first two characters
			// of the bill's "message" setting.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
			is_verify_proc = "up_stockdate_verify";
			is_cancel_proc = "";
			is_query_window = "dw_basic_bill_query";
			
			dw_1.DataWindowObject = "dw_bill_stockdate_fath";
			dw_2.DataWindowObject = "dw_bill_stockdate_chi";
			dw_3.DataWindowObject = "dw_bill_stockout_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_stockdate_fath_tree";
			// Detail rows are keyed on goods code plus acceptid, so the same code may appear once
			// per acceptid.
			dw_2.PrimaryKeyColumn = "code,acceptid" ;
		}
	}
}
