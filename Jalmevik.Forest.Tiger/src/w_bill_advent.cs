/*
 * Sets up a near-expiry promotion bill on top of w_bill_agio. The bill code and type are set both
 * before and after the base setup, so these values hold whatever the base assigns. Stop and
 * postpone menu items are added, and the header data is shared with the tree and footer views.
 */
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_advent : w_bill_agio
    {
        public w_bill_advent() : base()
        {

        }
        public override void ue_initializtion()
        {
            this.is_bill_code = "bill_146";
            this.is_bill_type = "临期商品促销单";
            this.is_verify_proc = "up_agio_verify";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();

            this.is_bill_code = "bill_146";
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_bill_type = "临期商品促销单";
            // Appends the stop and postpone items to the menu list left by the base.
            this.is_MenuItems += ",m_stop,m_postpone,";
            this.is_treasurer_proc = "up_agio_treasurer";
            this.dw_1.DataWindowObject = "dw_bill_advent_fath";
            this.dw_2.DataWindowObject = "dw_bill_advent_chi";
            this.dw_3.DataWindowObject = "dw_bill_advent_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_advent_fath_tree";
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            this.dw_1.InsertRow(0);
        }
        /// <summary>
        /// Accepts every state without checking any data, so no entry is ever rejected here.
        /// </summary>
        public override bool ue_CheckData(int ai_state)
        {
            return true;
        }

    }
}
