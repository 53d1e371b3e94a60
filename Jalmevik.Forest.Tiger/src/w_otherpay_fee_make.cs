/*
 * Rebuilds the inherited payment-fee form's layout: it hides the split container, label and text
 * box, docks panel1 at the top with dw_4 inside it, and places dw_report below. It then adds three
 * group boxes to panel1 from left to right.
 */
using System.Windows.Forms;
using System.Drawing;


using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger {
    class w_otherpay_fee_make : w_payment_fee_make {
        public w_otherpay_fee_make()
            : base() {
        }

       public override void SetFormLayout() {
           splitContainer1.Visible = false;
           panel1.Parent = this;
           panel1.Height = 56;
           panel1.Dock = DockStyle.Top;
           dw_report.Width = 300;
           dw_report.Height = 500;
           // Placing the report at panel1.Bottom depends on panel1 already being docked and sized,
           // so this has to come after the panel setup.
           dw_report.Location = new Point(10, panel1.Bottom);
           dw_report.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.VerticalScrollBar;
           dw_report.Visible = true;          
           label1.Visible = false;
           label1.Width = 0;
           label1.Left = 0;           
           txtInput.Text = "提示：系统将按费用项目生成费用收取单，现金收取部份将不进入货款结算款冲抵！已生成过的项目将不会再生成！";
           txtInput.Multiline = true;
           txtInput.Width = 255;
           txtInput.Height = 100;
           txtInput.Left = 0;
           txtInput.Visible = false;
           // This height of 50 replaces the 100 set above; the text box is hidden either way.
           txtInput.Height = 50;           
           dw_4.Parent = panel1;           
           dw_4.Visible = true;
           dw_4.BringToFront();

           dw_4.Left = 5;
           dw_4.Top = 0;
           dw_4.Width = 270;
           dw_4.Height = 50;
           dw_4.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.FixedSingle;          
           GroupBox gb = CreateHCheckBox("团购,代金券,提货卡,校园卡,抖音","团购",5,"",0,16);
           panel1.Controls.Add(gb);
           // Each group box is placed from the right edge of the control before it, so changing
           // the order or a width moves every box after it.
           gb.Left = dw_4.Right + 10;
           gb.Text = "付款方式选择";
           gb.Top = 6;
           // Runs the change handler once for gb's first checkbox, with null event args, before
           // any user click.
           chk1_CheckedChanged(gb.Controls[0], null);
           GroupBox gb2 = CreateHCheckBox("合并生成","",5, "", 0, 16);
           panel1.Controls.Add(gb2);
           gb2.Left = gb.Right + 20;           
           gb2.Text = "收取方式";
           gb2.Top = 6;
           GroupBox gb3 = CreateHButton("货款冲抵,现金收取",5,0);
           panel1.Controls.Add(gb3);
           gb3.Left = gb2.Right + 20;
           gb3.Text = "";
           gb3.Top = 6;

           QuickBox.Visible = false;

      }
    }
}
