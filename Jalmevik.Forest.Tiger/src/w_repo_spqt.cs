/*
 * Runs a cur_stock report using the dw_repo_spqt object. It adds a 全部/未处理/已处理 filter radio box to
 * the right of the quick box. After each successful query, GetQueryResult filters the loaded rows
 * on the client side with is_Filter whenever that field is not empty.
 */
using System;
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger
{
    class w_repo_spqt : w_basic_zgreport
    {
        public string is_sql = string.Empty;
        /// <summary>
        /// A DataWindow filter expression applied after each successful query. When it is empty,
        /// the filter step is skipped.
        /// </summary>
        public string is_Filter = string.Empty;

        public w_repo_spqt()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox gbox = CreateHRedioBox("全部,未处理,已处理", "未处理", 10);
            panel1.Controls.Add(gbox);
            gbox.Location = new System.Drawing.Point(QuickBox.Right + 20, (panel1.Height - gbox.Height) / 2);
            gbox.Text = "过滤";
        }

        public override void ue_initializtion()
        {
            DSTable = "cur_stock";
            is_query_window = "dw_repo_cur_stock_query";

            base.ue_initializtion();
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_spqt";
        }

        public override bool GetQueryResult(IForestConnection zg1, object qs, string as_curentid = "")
        {
            bool lb_return = false;
            // If the base query fails, the method returns false and no filter is applied.
            lb_return = base.GetQueryResult(zg1, qs, as_curentid);
            if (!lb_return)
                return false;

            if (is_Filter != string.Empty)
            {
                dw_report.SetRedrawOff();
                dw_report.SetFilter(is_Filter);
                dw_report.Filter();
                dw_report.SetRedrawOn();
            }
            return lb_return;
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_radio_name = string.Empty;

            RadioButton radio = sender as RadioButton;
            // Both the button losing its check and the one gaining it raise this event, so only
            // the newly checked one goes on. Here the name is read from Text, not Tag.
            if (radio.Checked == false)
                return;

            ls_radio_name = radio.Text;
            switch (ls_radio_name)
            {
                case "明细":
                    break;
                default:
                    break;
            }

        }

    }
}
