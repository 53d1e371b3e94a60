/*
 * Sets up a promotion coupon bill over the salefq bill, filtered to coupon give or receive types,
 * with verify, stop and postpone menus and a header query limited to its own bill type.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_ticket : w_bill_salefq
    {
        public w_bill_ticket()
			: base()
        {
            this.is_Filter = "(type='送券' or type='收券')";
            this.is_MenuItems += ",m_verify,m_stop,m_postpone,";        // 允许出现的Menu ,比如 m_verify"
        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_149";
		    is_bill_type = "促销送券设置单";

		    base.ue_initializtion();
            dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql," and salefq_fath.bill_type='" + is_bill_type + "' ");
        }
        
    }
}
