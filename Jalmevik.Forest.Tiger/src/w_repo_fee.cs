/*
 * Shows the dw_repo_commodity_grid report over the commodity table, using the commodity query
 * window; everything else comes from w_basic_zgreport.
 */
using System.Windows.Forms;
using System.Drawing.Printing;
using Jalmevik.Forest;





namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// w_repo_fee 的摘要说明
    /// </summary>
    internal class w_repo_fee : w_basic_zgreport
    {
        public w_repo_fee()
        {


        }


        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";  //数据表名

            is_query_window = "dw_datum_commodity_query";
            this.dw_report.DataWindowObject = "dw_repo_commodity_grid";


        }


    }
}
