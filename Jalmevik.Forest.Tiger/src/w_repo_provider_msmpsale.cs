/*
 * Shows the dw_repo_provider_mempsale report over the account table with the dw_acc_sell_query
 * query window. It hides label1 and QuickBox, moves the grid to (5, 7) and makes it 32 pixels
 * taller.
 */
using System.Drawing;
using System.Windows.Forms;


namespace Jalmevik.Forest.Tiger
{
    class w_repo_provider_msmpsale : w_basic_zgreport
    {
        public w_repo_provider_msmpsale()
        {
        }
        public override void ue_initializtion()
        {
            DSTable = "account";
            is_query_window = "dw_acc_sell_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_provider_mempsale";

            label1.Visible = false;
            QuickBox.Visible = false;
            dw_report.Location = new Point(5, 7);
            dw_report.Height = dw_report.Height + 32;
        }
    }
}
