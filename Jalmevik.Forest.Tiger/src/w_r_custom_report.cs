/*
 * Opens the dw_r_custom_report report over the account table with the sales query window, placed
 * near the top-left with its height grown by 32 pixels.
 */
namespace Jalmevik.Forest.Tiger
{
    using System.Windows.Forms;
    using System.Drawing;

    class w_r_custom_report: w_basic_zgreport
    {
        public w_r_custom_report()
        {
        }
        public override void ue_initializtion()
        {
            this.DSTable = "account";
            is_query_window = "dw_acc_sell_query"; 
            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_r_custom_report";
            dw_report.Location = new Point(5, 7);
            dw_report.Height += 32;
        }
    }
}
