/*
 * Reuses the bill booking screen as a report view. Base initialization runs first and then the
 * verify menu entry is removed. After the form loads, every panel control whose Tag is 全选 is
 * hidden.
 */
namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Windows.Forms;

    internal class w_bill_report : w_bill_treasurer
    {
        public w_bill_report()
        {
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            base.RemoveMenu("m_verify");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (Control control in this.panel1.Controls)
            {
                if ((control.Tag != null) && (control.Tag.ToString() == "全选"))
                {
                    control.Visible = false;
                }
            }
        }
    }
}
