/*
 * Sets up the bill for time-limited price changes (商品限时变价单) on top of the selling-price change
 * bill. It keeps that bill's adjust_fath and adjust_chi tables, its datawindows and its verify and
 * treasurer procedures, and uses its own bill code, type and title prefix.
 */
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_xsbj : w_bill_msadjust
    {
        public override void ue_initializtion()
        {
            // The base (商品售价变更单) initialises first, as the other bills do; this bill's own code,
            // type, prefix, tables and procedures then take the place of the base's.
            base.ue_initializtion();
            is_bill_code = "bill_341";
            is_bill_type = "商品限时变价单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_msadjust_verify";
            is_treasurer_proc = "up_msadjust_treasurer";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";

            is_query_window = "dw_basic_bill_query";
            // The query filter limits retrieved headers to this bill type, because other bill
            // types share the same tables.
            is_sql_where = "adjust_fath.bill_type='" + is_bill_type + "'";

            dw_1.DataWindowObject = "dw_bill_msadjust_fath";
            dw_2.DataWindowObject = "dw_bill_msadjust_chi";
            dw_3.DataWindowObject = "dw_bill_adjust_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_adjust_fath_tree";

            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
            // The new-cost column is hidden in this bill's detail view.
            dw_2.Modify("cost_new.visible=0");

            // For this one company id, the old purchase price is shown in place of date_3. Any
            // Modify error is ignored.
            if (SYS.corpid == "502276")
            {
                try
                {
                    dw_2.Modify("bprice_old.visible=1");
                    dw_2.Modify("bprice_old.x=2482");
                    dw_2.Modify("date_3.visible=0");
                }
                catch
                { }
            }
        }
    }
}
