/*
 * Sets up the batch treasurer (记帐) window: a query bar with bill-type and posted-state radio
 * groups above a scrollable dw_report, plus a provider condition that accepts one code prefix or a
 * comma-separated list of codes. Every other query item falls through to the inherited
 * AddCondition.
 */
using System;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Drawing;

namespace Jalmevik.Forest.Tiger
{
    class w_batch_treasurer : w_bill_treasurer
    {
        public w_batch_treasurer()
        {
            this.AdvanceMenu = "id,code,name,sort,provider,organ,depart,operator,verifier,busdate,recdate,tre_date";
        }

        public override void SetFormLayout()
        {
            // The split container is hidden and panel1 is re-parented to the form and docked at
            // the top, so dw_report can sit directly under panel1.Bottom.
            this.splitContainer1.Visible = false;
            this.panel1.Parent = this;
            this.panel1.Dock = DockStyle.Top;
            this.dw_report.Width = 300;
            this.dw_report.Height = 500;
            this.dw_report.Location = new Point(10, panel1.Bottom);
            this.dw_report.ScrollBars = DataWindowScrollBars.Both;
            this.dw_report.Visible = true;

            GroupBox gbox = CreateHRedioBox("所有票据,批发出库单,批发退货单,客户批发销售单", "所有票据", 10, "");
            this.panel1.Controls.Add(gbox);
            QuickBox.Visible = false;
            label1.Visible = false;

            gbox.Location = new Point(6, (this.panel1.Height - gbox.Height) / 2);
            gbox.Text = "票据选择";

            Button wholeSelectButton = CreateButton("全选");
            this.panel1.Controls.Add(wholeSelectButton);
            wholeSelectButton.Location = new Point(6,
                gbox.Top + (gbox.Height - wholeSelectButton.Height) / 2 + 4);
            // The 全选 button is first centred vertically against the bill-type group, then the
            // group is shifted to the button's right; gbox3 is placed 30 pixels right of the moved
            // group.
            gbox.Location = new Point(wholeSelectButton.Right + 6, gbox.Location.Y);
            GroupBox gbox3 = CreateHRedioBox("全部,未记帐,已记帐", "全部", 10, "");
            this.panel1.Controls.Add(gbox3);
            gbox3.Location = new Point(gbox.Right + 30, gbox.Location.Y);
            gbox3.Text = "条件过滤";
            // label1 was hidden above and is shown again here as a grey hint placed 30 pixels
            // right of the filter group.
            label1.Visible = true;
            label1.Left = gbox3.Right + 30;
            label1.ForeColor = System.Drawing.SystemColors.ButtonShadow;
            label1.Text = "提示:鼠标右击票据的序号,选中票据,点取消进行取消记帐!";
        }
        
        public override void ue_initializtion()
        {
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_batch_treasurer";
            base.ue_initializtion();
            this.is_query_window = "dw_bill_batch_treasurer_query";

            // The object is assigned again after the base initialisation, with redraw off so the
            // reset is not painted.
            this.dw_report.SetRedrawOff();
            this.dw_report.DataWindowObject = "dw_batch_treasurer";
            this.dw_report.SetRedrawOn();
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_condition = string.Empty;
            // An empty item or value adds no condition and returns an empty string.
            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_condition;

            switch (ls_item)
            {
                case "provider":
                    // Any comma selects the list form: for input A01,A02 the clause ',A01,A02,'
                    // like concat('%,',provider,',%') holds when provider is A01 or A02. Without a
                    // comma the value is a prefix, so A0 matches every provider starting with A0.
                    if (ls_value.StartsWith(",") ||
                        ls_value.IndexOf(",") >= 0)
                    {
                        // Backslashes and single quotes are doubled so user input stays inside the
                        // SQL string literal.
                        ls_condition = string.Format(" and  ',{0},' like concat('%,',billdata_fath.provider,',%') ",
                            ls_value.Replace("\\", "\\\\").Replace("'", "''"));
                    }
                    else
                        ls_condition = string.Format(" and billdata_fath.provider like '{0}%' ",
                            ls_value.Replace("\\", "\\\\").Replace("'", "''"));
                    break;
                default:
                    ls_condition = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_condition;
        }
    }
}
