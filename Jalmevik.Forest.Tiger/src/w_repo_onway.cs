/*
 * Report window that, after the base initialization, sets the cur_stock table, the commodity query
 * window and the dw_repo_acc_stock_onway report object.
 */
namespace Jalmevik.Forest.Tiger
{
    using System.Windows.Forms;

    internal class w_repo_onway : w_basic_zgreport
    {
        public w_repo_onway()
        {
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "cur_stock";
            is_query_window = "dw_datum_commodity_query";
            dw_report.DataWindowObject = "dw_repo_acc_stock_onway";
        }
    }
}
