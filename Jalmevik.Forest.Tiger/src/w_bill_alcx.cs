/*
 * Sets up the quantity promotion bill window on the same adjust_fath/adjust_chi tables and verify
 * procedure as the discount bill, with its own header and detail layouts. New headers get a
 * seven-day window from today. When CenterID is set, moreitem defaults to the current organ
 * wrapped in commas. The button handler opens the organ picker.
 */
using System;
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_alcx : w_bill_adjust
    {
        public w_bill_alcx()
        {
        }
        
        public override void ue_initializtion()
        {
            is_bill_code = "bill_085";
            is_bill_type = "商品按量促销单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_agio_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_alcx_fath";
            dw_2.DataWindowObject = "dw_bill_alcx_chi";
            dw_3.DataWindowObject = "dw_bill_msadjust_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_msadjust_fath_tree";
            // The footer and tree share dw_1's rows, so the blank header row inserted next appears
            // in all three.
            dw_1.ShareData(dw_3);
            dw_1.ShareData(dw_tree);
            dw_1.InsertRow(0);
        }
        public override bool ue_addtive()
        {
            if (!base.ue_addtive()) return false;
            if (CenterID != string.Empty) dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            
            return true;
        }
        public override void ue_DataWindowButtonClicked()
        {
            ue_DataWindowButtonClicked("organ");
        }
    }
}
