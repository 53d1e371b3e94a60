/*
 * Lists commodity movement records with a radio group of movement kinds. The selected kind is kept
 * in is_resume, sent as "resume" by GetQueryData, and applied as a client-side filter on the
 * resume column; "全部" clears that filter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_commmx : w_repo_account
    {
        public string is_filter = string.Empty;
        public w_repo_commmx()
            : base()
        {
            // Selects the option that SetFormLayout marks as checked in the radio group.
            is_default = "全部";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox box1 = CreateHRedioBox("全部,进货,退货,报损,报溢,内部调入,内部调出,进货成本调整,库存调高,库存调低", is_default, 10, "");
            panel1.Controls.Add(box1);
            box1.Location = new Point(QuickBox.Right + 20, (panel1.Height - box1.Height) / 2);
            box1.Text = "查询方式";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            dw_report.DataWindowObject = "dw_repo_commmx";
        }     

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string as_radio = string.Empty;
            if (!(sender as RadioButton).Checked) return;
            as_radio = (sender as RadioButton).Text;
            is_resume = as_radio;
            switch (as_radio)
            {
                case "全部":
                    is_filter = string.Empty;
                    break;
                default:
                    // For example, "报损" gives the filter resume='报损'.
                    is_filter = string.Format("resume='{0}'", as_radio);
                    break;
            }
            dw_report.SetRedrawOff();
            dw_report.SetFilter(is_filter);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }

        public override xdic GetQueryData(xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);
            // The server query receives the same kind, so the retrieved rows and the client filter
            // agree.
            qs["resume"] = is_resume;
            return qs;
        }
    }
}
