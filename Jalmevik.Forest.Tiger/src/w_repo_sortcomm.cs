/*
 * Category detail report over the commodity table. The layout hides the filter panel and moves the
 * report up, and initialization sets the table, the query window and the DataWindow object after
 * the base call.
 */
using System.Windows.Forms;




namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Category detail report with the filter panel hidden.
    /// </summary>
    class w_repo_sortcomm : w_basic_zgreport
    {
        /// <summary>
        /// 3级分类明细
        /// </summary>
        
        public w_repo_sortcomm()
        {


        }



        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = false;

            dw_report.Top = 5;

        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_repo_sortcomm_query";
            dw_report.DataWindowObject = "dw_repo_sortcomm";

        }
    }
}
