/*
 * Sets up a report window over the cur_stock table. It hides panel1 and shows the DataWindow
 * dw_repo_srtz, using dw_repo_srtz_query as its query window.
 */
namespace Jalmevik.Forest.Tiger
{
    class w_repo_srtz : w_basic_zgreport
    {
        public w_repo_srtz()
        {
            DataWindowClearDate = "NO";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // 不显示报表设置
            this.panel1.Visible = false;
        }

        public override void ue_initializtion()
        {
            DSTable = "cur_stock";
            this.is_query_window = "dw_repo_srtz_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_srtz";
        }

    }
}
