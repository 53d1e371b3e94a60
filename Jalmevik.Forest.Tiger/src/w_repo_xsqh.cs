/*
 * Opens the dw_repo_xsqh report over cur_stock with its own query window; the top panel is hidden
 * and DataWindowClearDate is set to NO from construction.
 */
namespace Jalmevik.Forest.Tiger
{
    using System.Windows.Forms;
    using System.Drawing.Drawing2D;

    class w_repo_xsqh : w_basic_zgreport
    {
        public w_repo_xsqh()
        {
            DataWindowClearDate = "NO";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = false;
        }

        public override void ue_initializtion()
        {
            this.DSTable = "cur_stock";
            is_query_window = "dw_repo_xsqh_query";
            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_xsqh";
        }
    }
}
