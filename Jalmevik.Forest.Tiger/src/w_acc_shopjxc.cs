/*
 * Defines two report forms over the commodity table. w_acc_shopjxc replaces the input row with a
 * two-option radio group for the cost basis, keeps the chosen label in as_type and adds it to the
 * query as "type"; w_acc_sortjxc hides the top panel entirely. Both set their query window and
 * report object after the base initialization and turn DataWindowClearDate off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_acc_shopjxc : Jalmevik.Forest.Tiger.w_basic_zgreport
    {
        /// <summary>
        /// Defaults to the same label that CreateHRedioBox preselects, so a query run without a
        /// click still sends that type.
        /// </summary>
        public string as_type = "含税进价";

        public w_acc_shopjxc() { }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;
            var hgb = CreateHRedioBox("含税进价,无税进价", "含税进价", 10, string.Empty);
            panel1.Controls.Add(hgb);
            // Centres the group vertically: a 60-high panel and a 40-high box give y 10.
            hgb.Location = new Point(50, (panel1.Height - hgb.Height) / 2);
            hgb.Text = "成本核算";
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "commodity";
            base.is_query_window = "dw_acc_shopjxc_query";
            this.dw_report.DataWindowObject = "dw_acc_shopjxc";
            this.DataWindowClearDate = "NO";
        }
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_newtype = string.Empty;
            if (!(sender as RadioButton).Checked) return;
            // The button's Text, not its Tag, becomes the value, so the labels given to
            // CreateHRedioBox are exactly what is sent.
            ls_newtype = (sender as RadioButton).Text;
            as_type = ls_newtype;
        }
        public override bool ModifyQueryData(g.xdic obj = null)
        {
            bool bvalid = false;
            bvalid = base.ModifyQueryData(obj);
            // A new dictionary here is local, so "type" reaches the caller only when obj was
            // passed in. The base result is returned so a rejected query is aborted.
            if (obj == null) obj = new g.xdic();
            obj["type"] = as_type;
            return bvalid;
        }
    }

    class w_acc_sortjxc : Jalmevik.Forest.Tiger.w_basic_zgreport
    {
        public w_acc_sortjxc() { }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = false;
            // With the panel hidden, the report moves up into its space.
            this.dw_report.Top = 5;
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "commodity";
            base.is_query_window = "dw_acc_sortjxc_query";
            this.dw_report.DataWindowObject = "dw_acc_sortjxc";
            this.DataWindowClearDate = "NO";
        }
    }
}
