/*
 * Sets up a gift stock-out bill on top of the stock-out window. It adds a two-button panel to the
 * layout and sets the bill code and type before the base initialization. After that call it sets
 * the tables, title, verify and rollback procedures, query window and DataWindow objects, so those
 * values replace the ones from the base.
 */
using System.Windows.Forms;

using System.Drawing;
using System.Web;
using System.Speech.Synthesis;
using System.ServiceProcess;

using System.Data.Sql;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_presend_use  : w_bill_stockout 
    {
         public w_bill_presend_use()
        {
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // Builds a horizontal panel with two buttons and places it at (10, 25) in Panel2;
            // BringToFront keeps it above the controls that the base layout added.
            Panel lpl_edit = CreateHButtonPanel("库存修正,重置票据", 5, 0);
            splitContainer1.Panel2.Controls.Add(lpl_edit);
            lpl_edit.BringToFront();
            lpl_edit.Location = new Point(10, 25);
        }
         public override void ue_initializtion()
        {
            is_bill_code = "bill_246";
            is_bill_type = "赠品出库单";
            // The bill code and type are set before the base call, which can read them; everything
            // set after the call overrides the base.
            base.ue_initializtion();

            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            // The title is organ_code without its first two characters, followed by up to two
            // characters of the bill's "message" config.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_presend_use_verify";
            is_cancel_proc = "up_presend_use_rollback";

            is_query_window = "dw_basic_bill_query";

            dw_1.DataWindowObject = "dw_bill_presend_use_fath";
            dw_2.DataWindowObject = "dw_bill_presend_use_chi";

            dw_3.DataWindowObject = "dw_bill_presend_use_fath_foot";

            dw_tree.DataWindowObject = "dw_bill_presend_use_fath_tree";
        }
    }
}
