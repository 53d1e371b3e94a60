/*
 * Reuses the supplier fee window for bill_160 bills of its own type, swapping in a different
 * header DataWindow object.
 */
namespace Jalmevik.Forest.Tiger
{
    class w_bill_fee_prov1 : w_bill_fee_prov
    {
        public w_bill_fee_prov1()
        {
            is_bill_code = "bill_160";
            is_bill_type = "应付供应商费用登记单";
        }

        public override void ue_initializtion()
        {
            DSTable = "fee_fath";
            FathTable = "fee_fath";
            DetailTable = "fee_chi";
            is_query_window = "dw_bill_fee_prov_query";

            // The base version binds the same tables and objects and filters on is_bill_type;
            // dw_1's object is then replaced with the prov1 header.
            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_fee_prov1_fath";
            dw_2.DataWindowObject = "dw_bill_fee_prov_chi";
            dw_3.DataWindowObject = "dw_bill_fee_prov_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_fee_prov_fath_tree";
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
        }
    }
}
