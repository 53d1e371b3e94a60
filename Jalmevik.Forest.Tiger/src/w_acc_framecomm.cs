/*
 * Sets up a goods-summary report form on top of `w_acc_sell`. It records its type and query
 * window, adds a "收银明细" entry to the report's right-click menu, and lays out a date-range group
 * defaulting to yesterday next to a query-mode radio group with "商品汇总" preselected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    ///   商品汇总
    /// </summary>

    public class w_acc_framecomm : w_acc_sell
    {
        public w_acc_framecomm()
        {
            is_type = "商品汇总";
            DataWindowClearDate = "NO";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_query_window = "dw_acc_framecomm_query";
        }

        protected override void SetOperatorMenu()
        {
            base.SetOperatorMenu();
            // The "-" item adds a separator before the new entry.
            dw_report.RightExtMenu += ",-,收银明细,";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox A1 = CreateQuickGroupBox("gbox22");
            panel1.Controls.Add(A1);
            A1.Location = new System.Drawing.Point(QuickBox.Right + 10, (panel1.Height - A1.Height) / 2);
            A1.Text = "查询日期";
            dw_quick.DataWindowObject = "dw_busdate";
            // A row must exist before `SetItemDate` can write to row 1.
            dw_quick.InsertRow(0);
            // Both dates default to yesterday; run on the 10th, the range is the 9th to the 9th.
            dw_quick.SetItemDate(1, "startdate", DateTime.Today.AddDays(-1));
            dw_quick.SetItemDate(1, "enddate", DateTime.Today.AddDays(-1));
            dw_quick.Modify("startdate.editmask.ddcalendar='yes'");
            dw_quick.Modify("enddate.editmask.ddcalendar='yes'");

            // The preselected "商品汇总" matches `is_type` set in the constructor.
            GroupBox A = CreateHRedioBox("明细,汇总,商品汇总,供应商汇总,门店汇总,门店每日,商场每日,纳税方式", "商品汇总", 5, "");
            panel1.Controls.Add(A);
            A.Location = new System.Drawing.Point(A1.Right + 10, (panel1.Height - A.Height) / 2);
            A.Text = "查询方式";
        }

    }
}
