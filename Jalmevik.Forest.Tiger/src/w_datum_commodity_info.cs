/*
 * Commodity lookup shown as a centered fixed dialog without minimize or maximize buttons. Its tree
 * side may shrink to zero width, and each resize prints the window size to the console.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_datum_commodity_info : w_datum_commodity_card
    {
        public w_datum_commodity_info()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Text = "商品资料查询";

        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            splitContainer1.Panel1MinSize = 0;
        }
        protected override void ue_resize()
        {
            base.ue_resize();
            System.Console.WriteLine(this.Width);
            System.Console.WriteLine(this.Height);
        }
    }
}
