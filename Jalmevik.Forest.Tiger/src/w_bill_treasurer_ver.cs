/*
 * Keeps the booking screen unchanged except for its query window: after base initialization it
 * sets its own query window name and assigns the library list and the dw_bill_treasurer report
 * object again.
 */
namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_treasurer_ver : w_bill_treasurer
    {
        public w_bill_treasurer_ver()
        {
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            base.is_query_window = "dw_bill_treasurer_ver_query";
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_bill_treasurer";
        }
    }
}
