/*
 * Lays out a w_stock_set window with a 100-pixel top panel holding three option groups and a
 * button group, placed left to right 10 pixels apart. Linked day-count text boxes start at 7. The
 * method and option groups are stored in GbFS and GbOption. Context-menu clicks for the two
 * document kinds run dw_report.Filter() and then call the base handler with a fixed label; any
 * other click reaches the base handler unchanged.
 */
using System;
namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// 补货构想
	/// </summary>
	internal class w_repo_orderapply : w_stock_set
	{
		public w_repo_orderapply()
		{
			DataWindowClearDate = "NO";
		}
		///<summary>
		///窗口布局
		///</summary>
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			panel1.Height = 100;
			// dw_report starts 10 pixels below the resized panel.
			dw_report.Top = panel1.Bottom + 10;
			QuickBox.Visible = false;
			label1.Visible = false;
			//===========
			System.Windows.Forms.GroupBox gbx1 = CreateVCheckBox("库存小于***天销售量,库存小于下限,仅补有销售商品", "", 5, "", 0, 16);
			gbx1.Parent = panel1;
			gbx1.Left = 20;
			gbx1.Top = 5;
			gbx1.Name = "gbx1";
			gbx1.Text = "补货条件";
			// Checkbox tags that hold a TextBox are the linked day-count boxes, and each gets 7.
			// Controls without a tag are skipped.
			foreach (System.Windows.Forms.Control c in gbx1.Controls)
			{
				if (!(c is System.Windows.Forms.CheckBox)) continue;
				if ((c as System.Windows.Forms.CheckBox).Tag == null)
				{
					continue;
				}
				if ((c as System.Windows.Forms.CheckBox).Tag is System.Windows.Forms.TextBox) //设默认值为7
				{
					((c as System.Windows.Forms.CheckBox).Tag as System.Windows.Forms.TextBox).Text = "7";
				}
			}
			System.Windows.Forms.GroupBox gbx2 = CreateVRedioBox("***天销量补货,库存上限补货,手工录入,自定义公式", "", 3, "", 0, 16);
			gbx2.Parent = panel1;
			gbx2.Left = gbx1.Right + 10;
			gbx2.Top = gbx1.Top;
			gbx2.Name = "gbx2";
			gbx2.Text = "补货方式";
			gbx2.Width = gbx2.Width + 20;//让自定义可以显示全
			GbFS = gbx2;
			foreach (System.Windows.Forms.Control c in gbx2.Controls)
			{
				if (!(c is System.Windows.Forms.RadioButton)) continue;
				if ((c as System.Windows.Forms.RadioButton).Tag == null)
				{
					continue;
				}
				// Only the option whose text contains "天销量补货" gets 7 in its linked box.
				if ((c as System.Windows.Forms.RadioButton).Text.IndexOf("天销量补货") >= 0)
				{
					((c as System.Windows.Forms.RadioButton).Tag as System.Windows.Forms.TextBox).Text = "7"; //设默认值为7
				}
			}
			//----
			System.Windows.Forms.GroupBox gbx3 = CreateVCheckBox("整件补货,覆盖数量", "整件补货", 5, "", 0, 16);
			gbx3.Parent = panel1;
			gbx3.Left = gbx2.Right + 10;
			gbx3.Top = gbx2.Top;
			gbx3.Name = "gbx3";
			gbx3.Text = "选项";
			GbOption = gbx3;
			System.Windows.Forms.GroupBox gbx4 = CreateVButton("生成数量,自动生成,生成单据", 4);
			gbx4.Parent = panel1;
			gbx4.Left = gbx3.Right + 10;
			gbx4.Top = gbx2.Top;
			gbx4.Name = "gbx4";
			gbx4.Text = "";
			gbx4.Height = gbx2.Height + 3;
		}
		public override void RightMenuClicked(System.Object sender, System.EventArgs e)
		{
			string ls_tag = string.Empty;
			string ls_where = string.Empty;
			// A sender that is not a menu item leaves ls_tag empty, so it falls to the default
			// case and reaches the base handler unchanged.
			if (sender is System.Windows.Forms.ToolStripMenuItem)
			{
				ls_tag = sender.ToString();     //记录： 生成订单 还是 生成要货单
			}
			switch (ls_tag)
			{
				case "生成订货单":
					ls_where = "send_type='订货单'";
					// Filter runs before the base call, which receives the label "生成订单" in place
					// of the menu text, along with null EventArgs.
					dw_report.Filter(); //先执行筛选
					base.RightMenuClicked("生成订单", null);
					break;
				case "生成要货单":
					ls_where = "send_type='要货单'";
					dw_report.Filter();
					base.RightMenuClicked("生成要货单", null);
					break;
				default:
					base.RightMenuClicked(sender, e);
					break;
			}
		}
	}
}
