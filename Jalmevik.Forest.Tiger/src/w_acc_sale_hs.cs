/*
 * Sales summary variant of w_acc_sell that opens in the '商品汇总' mode on the
 * dw_repo_acc_sale_hs_dynamicgroup report, with DSTable and the query window set before the base
 * initialization. It adds a 收银明细 entry after a separator in the right-click menu, a date box, and
 * a nine-way query-mode group placed to its right.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace Jalmevik.Forest.Tiger
{
    public class w_acc_sale_hs : w_acc_sell
    {
        public w_acc_sale_hs()
        {
            is_type = "商品汇总";
            DataWindowClearDate = "NO";
        }

        public override void ue_initializtion()
        {
            this.DSTable = "account";
            this.is_query_window = "dw_acc_sellmx_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_acc_sale_hs_dynamicgroup";
        }

        protected override void SetOperatorMenu()
        {
            base.SetOperatorMenu();
            this.dw_report.RightExtMenu += ",-,收银明细,";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox cb1 = CreateQuickGroupBox("gbox22");
            panel1.Controls.Add(cb1);
            cb1.Location = new System.Drawing.Point(QuickBox.Right + 10, (panel1.Height - cb1.Height) / 2);
            cb1.Text = "查询日期";
            dw_quick.DataWindowObject = "dw_busdate";
            // One row is inserted so that row 1 exists for the dates; start and end both default
            // to yesterday, which covers a single full day.
            dw_quick.InsertRow(0);
            dw_quick.SetItemDate(1, "startdate", DateTime.Today.AddDays(-1));
            dw_quick.SetItemDate(1, "enddate", DateTime.Today.AddDays(-1));
            dw_quick.Modify("startdate.editmask.ddcalendar='yes'");
            dw_quick.Modify("enddate.editmask.ddcalendar='yes'");

            GroupBox cb = CreateHRedioBox("明细,汇总,商品汇总,供应商汇总,门店汇总,门店每日,商场每日,纳税方式,门店每月", "商品汇总", 5, "");
            panel1.Controls.Add(cb);
            cb.Location = new System.Drawing.Point(cb1.Right + 10, (panel1.Height - cb.Height) / 2);
            cb.Text = "查询方式";
        }
    }
}
