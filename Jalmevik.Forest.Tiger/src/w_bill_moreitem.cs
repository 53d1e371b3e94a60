/*
 * Configures a product picking bill on top of the stock-in window, stored in the billapply header
 * and detail tables with no cancel or treasurer procedure.
 */
namespace Jalmevik.Forest.Tiger
{

    internal class w_bill_moreitem : w_bill_stockin
    {

        public override void ue_initializtion()
        {
            // The base initializer runs first, so the values below override any it set for the
            // same fields.
            base.ue_initializtion();
            this.is_bill_code = "bill_353";
            this.is_bill_type = "商品拣货单";
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.dw_2.is_LastColumn = "remark";
            this.dw_2.is_FirstColumn = "code";
            // Detail rows with a null or empty code match is_FindStr; kd is the detail key column.
            this.dw_2.is_FindStr = "(isnull(code) or code='')";
            this.is_verify_proc = "up_moreitem_verify";
            this.is_cancel_proc = "";
            this.is_treasurer_proc = "";
            this.DSTable = "billapply_fath";
            this.FathTable = "billapply_fath";
            this.DetailTable = "billapply_chi";
            this.is_query_window = "dw_bill_moveapply_query";
            this.dw_1.DataWindowObject = "dw_bill_moreitem_fath";
            this.dw_2.DataWindowObject = "dw_bill_moreitem_chi";
            this.dw_3.DataWindowObject = "dw_bill_moreitem_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_moreitem_fath_tree";
            this.dw_2.PrimaryKeyColumn = "kd";
        }
    }
}
