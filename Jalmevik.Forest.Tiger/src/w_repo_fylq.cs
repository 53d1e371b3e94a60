/*
 * Report window that, after the base setup, uses the commodity table, the contract query window
 * and the dw_repo_fylq report.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_fylq : w_basic_zgreport
    {
        public w_repo_fylq()
        {

        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "commodity";
            this.is_query_window = "dw_datum_contract_query";
            dw_report.DataWindowObject = "dw_repo_fylq";
        }
    }
}
