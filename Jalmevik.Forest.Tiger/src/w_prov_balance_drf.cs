/*
 * Builds a balance report whose layout switches between a "明细" mode and a "汇总" mode (the default)
 * through a radio box placed in panel1. Choosing a mode reloads the report object, hides the
 * columns that mode does not show, and makes the grid read-only. The chosen mode is kept in
 * is_style and sent with every query as "cxfs", so the query and the layout stay in step.
 */
using System;
using System.Windows.Forms;
using System.Media;
using g;
using System.Drawing;
namespace Jalmevik.Forest.Tiger
{
    class w_prov_balance_drf : w_basic_zgreport
    {
        /// <summary>
        /// Holds the current mode and starts as "汇总" to match the radio box's default choice;
        /// ModifyDefaultQueryData reads it.
        /// </summary>
        public string is_style = "汇总";
        public w_prov_balance_drf()
        {
            DataWindowClearDate = "NO";
        }
         
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            label1.Visible = false;
            // The option text doubles as each button's Tag, which radio_CheckedChanged switches
            // on.
            GroupBox rd = CreateHRedioBox("明细,汇总", "汇总", 10,"");
            panel1.Controls.Add(rd);
            rd.Location = new Point(16, (panel1.Height - rd.Height) / 2);
            rd.Text = "查询方式";
        }

        public override void ue_initializtion() 
        {
            DSTable = "account_prov";
            is_query_window = "dw_prov_balance_query";
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_prov_balance_drf";
            base.ue_initializtion();
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string s_type = string.Empty;
            string s_dw = string.Empty;
            // A plain string sender lets code pick a mode without a RadioButton.
            if (sender is string)
            {
                s_type = sender as string;
            }
            else
            {
                // A change of radio choice raises the event for the button being cleared too, so
                // that call is ignored.
                if (((System.Windows.Forms.RadioButton)sender).Checked == false) return;
                s_type = ((System.Windows.Forms.RadioButton)sender).Tag.ToString();
            }
            dw_report.SetRedrawOff();
            // Setting the object to empty and back re-creates it from its definition, which undoes
            // the columns hidden for the previous mode before the new set is hidden.
            s_dw = dw_report.DataWindowObject;
            dw_report.DataWindowObject = string.Empty;
            dw_report.DataWindowObject = s_dw;
            SetControlStyle(dw_report, "NO");
            is_style = s_type;

            switch (s_type)
            {
                case "汇总":
                    dw_report.Modify("billid.visible=0");
                    dw_report.Modify("busdate.visible=0");
                    dw_report.Modify("resume.visible=0");
                    dw_report.Modify("organ.visible=0");
                    dw_report.Modify("remark.visible=0");
                    break;
                case "明细":
                    dw_report.Modify("bill_qc.visible=0");
                    dw_report.Modify("sum_fee.visible=0");
                    
                    break;
                
            }
            dw_report.Modify("datawindow.Readonly='yes'");
            DataWindowChildLoadInfo(null, dw_report, "", "local", "NO", "no");
            dw_report.SetRedrawOn();
        }
        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // The query carries the operator code and the current mode, so it can return rows that
            // fit the visible layout.
            qs["operator"] = op_code;
            qs["cxfs"] = is_style;
        }
    }
}
