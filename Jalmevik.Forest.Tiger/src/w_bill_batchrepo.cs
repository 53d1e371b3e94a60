/*
 * Batch window built on the treasurer batch window: after base initialization it removes the
 * verify menu, and on load it hides each panel1 control whose Tag text equals 全选.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_batchrepo : w_batch_treasurer
    {
        public w_bill_batchrepo()
        {
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            RemoveMenu("m_verify");
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            foreach (Control c in panel1.Controls){
                // Controls without a Tag are skipped, since ToString on a null Tag would throw.
                if (c.Tag == null) {
                    continue;
                }
                if (c.Tag.ToString() == "全选"){
                    c.Visible = false;
                    
                }
            }
        }
        
    }
}
