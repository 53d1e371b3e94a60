/*
 * Sets up a fast report that runs the up_repo_jfbg_qgl procedure, taking its query fields from
 * dw_acc_sell_query and its template from b.frx.
 */
namespace Jalmevik.Forest.Tiger
{
    internal class w_repo_jfbg_qgl : w_basic_fastreport
    {
        public w_repo_jfbg_qgl()
        {
        }

        public override void ue_initializtion()
        {
            is_sql = "up_repo_jfbg_qgl";
            is_query_window = "dw_acc_sell_query";

            QueryType = "proc";

            tFile = "b.frx";
        }
    }
}
