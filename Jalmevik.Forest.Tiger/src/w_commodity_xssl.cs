/*
 * Sales-volume report whose SQL is the stored procedure up_repo_commodity_xssl; after base
 * initialisation it sets the account table and the sales-detail query window.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Sales-volume report produced by a stored procedure.
    /// </summary>
    class w_commodity_xssl : w_basic_excelreport
    {
        public w_commodity_xssl()
        {
            string sqlselect = string.Empty;

            is_sql = "execute up_repo_commodity_xssl";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "account";
            is_query_window = "dw_acc_sellmx_query";
        }
    }
}
