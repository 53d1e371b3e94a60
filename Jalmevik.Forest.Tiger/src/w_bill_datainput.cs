/*
 * Sets up the bill_116 ("商品预录入单") window on top of w_bill_check. It reuses the parent's dw_1 query
 * with "商品实盘单" replaced by "商品预录入单", and it sets the verify procedure to "none".
 */
using System;

#pragma warning disable 169
namespace Jalmevik.Forest.Tiger
{
    class w_bill_datainput : w_bill_check
    {

        public w_bill_datainput() : base()
        {
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_bill_code = "bill_116";
            is_bill_type = "商品预录入单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "";


            dw_1.is_sql = dw_1.is_sql.Replace("商品实盘单", "商品预录入单");
	        is_verify_proc = "none";
        }
    }
}
