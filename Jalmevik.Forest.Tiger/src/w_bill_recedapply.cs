using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Return application bill. It differs from the stock application only in bill code, type,
    /// procedures and layouts.
    /// </summary>
    class w_bill_recedapply : w_bill_stockapply
    {
        public w_bill_recedapply()
        {
        }
        public override void ue_initializtion()
        {
            // The bill code and type are set after base initialization, so the base runs with its
            // own values.
            base.ue_initializtion();
            is_bill_code = "bill_119";
            is_bill_type = "商品退货申请单";            

            // The title is the organ code minus its first two characters, plus the first two
            // characters of the bill config message. This throws on a shorter organ code.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);

            is_verify_proc = "up_recedapply_verify";
            // An empty value means no treasurer procedure is run for this bill type.
            is_treasurer_proc = "";

            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_basic_bill_query";            

            this.dw_1.DataWindowObject = "dw_bill_recedapply_fath";
            this.dw_2.DataWindowObject = "dw_bill_recedapply_chi";
            this.dw_3.DataWindowObject = "dw_bill_recedapply_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_recedapply_fath_tree";
        }
    }
}
