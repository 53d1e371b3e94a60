/*
 * Configures a bundle-promotion bill on the adjust-bill base, with an auto-review setting and an
 * extra button panel in the detail area. The button spreads the header's spec_price across the
 * detail rows in proportion to each row's old price. Each accepted detail edit copies two detail
 * totals into the header's sum_cost and sum_price.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using g;
using Jalmevik;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_bill_kbcx 的摘要说明。
	/// </summary>
	internal class w_bill_kbcx : w_bill_adjust
    {
        public w_bill_kbcx()
            : base()
        {
            // AutoTre is a checkbox that defaults to NO. Its tip warns that auto review without
            // timely price-tag changes can bring customer complaints.
            var newConf = new List<xdic> {
				new xdic(new object[]
                { "code","AutoTre","title","单据自动复核","type", "checkbox","text","单据自动复核",
                    "value", "单据自动复核\tYES/单据自动复核\tNO",
                    "default", "NO",
                    "tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!"
                }),
				new xdic(new object[] { "code","remark","title","备注","type", "text", "value", "","default", "" })
			};
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = newConf;
        }
		public override void SetFormLayout()
		{
			base.SetFormLayout();

			// Builds the panel holding the '售价平衡' button after the base layout. The panel is
			// placed over Panel2 at (10, 28) and shortened by 7 pixels.
			var K = CreateHButtonPanel("售价平衡", 3, 0);

			splitContainer1.Panel2.Controls.Add(K);
			K.BringToFront();
			K.Location = new Point(10, 28);
			K.Height = K.Height - 7;
		}

		public override void ue_initializtion()
		{
			is_bill_code = "bill_084";
			is_bill_type = "商品捆绑促销单";
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

			is_verify_proc = "up_kbcx_verify";
			DSTable = "adjust_fath";
			FathTable = "adjust_fath";
			DetailTable = "adjust_chi";
			is_query_window = "dw_basic_bill_query";

			base.ue_initializtion();
			is_treasurer_proc = "up_kbcx_treasurer";

			is_MenuItems += ",m_stop,m_postpone,";

			dw_1.DataWindowObject = "dw_bill_kbcx_fath";
			dw_2.DataWindowObject = "dw_bill_kbcx_chi";
			dw_3.DataWindowObject = "dw_bill_kbcx_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_kbcx_fath_tree";
		}

		public override bool ue_addtive()
		{
			if (!base.ue_addtive()) return false;

			// When there is a CenterID, moreitem is set to the current organ wrapped in commas,
			// for example ',0102,'.
			if (CenterID != string.Empty)
				dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");
			dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
			dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));

			return true;
		}
        /// <summary>
        /// A parameterless click always passes 'organ' to the overload.
        /// </summary>
        public override void ue_DataWindowButtonClicked()
        {
            ue_DataWindowButtonClicked("organ");
        }
		public override void RightMenuClicked(object sender, System.EventArgs e)
		{
			string ls_menu = string.Empty;

			// The label comes from a clicked Button's text or from a string sender. Any other
			// sender leaves it empty, so the call goes to the base.
			if (sender is Button)
			{
				ls_menu = (sender as Button).Text;
			}
			else if (sender is string)
			{
				ls_menu = sender as string;
			}

			if (ls_menu != "售价平衡")
			{
				base.RightMenuClicked(sender, e);
			}
			else
			{
				decimal ld_change = 0, ld_price_kill = 0, ld_price = 0, ld_amount = 0;
				// compute_2 is read from row 1 and is the same value dw_2_ItemChanged copies to
				// sum_price. It and the header spec_price must both be positive, or nothing
				// changes.
				ld_change = dw_2.IsItemNull(1, "compute_2") ? 0 : dw_2.GetItemDecimal(1, "compute_2");
				ld_price_kill = dw_1.IsItemNull(dw_1.il_CurrentRow, "spec_price") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow, "spec_price");
				if (ld_change <= 0 || ld_price_kill <= 0) return;

				// Empty rows are removed first so they take no share of the target.
				dw_2.DeleteEmptyRow();

				for (int i = 1; i <= dw_2.RowCount; i++)
				{
					ld_amount = dw_2.IsItemNull(i, "amount") ? 0 : dw_2.GetItemDecimal(i, "amount");
					ld_price = dw_2.IsItemNull(i, "price_old") ? 0 : dw_2.GetItemDecimal(i, "price_old");
					// Each new price scales the old one by spec_price / compute_2. For example,
					// spec_price 90, compute_2 100 and price_old 30 give 27.00.
					ld_price = Math.Round(ld_price_kill * ld_price / ld_change, 2);
					dw_2.SetItemDecimal(i, "price_new", ld_price);
				}
				// Rounding can leave compute_3 off the target. The difference, divided by the last
				// row's amount, is added to that row: target 90, compute_3 89.98 and amount 2 add
				// 0.01. An amount of 0 leaves the row unchanged.
				ld_change = dw_2.IsItemNull(1, "compute_3") ? 0 : dw_2.GetItemDecimal(1, "compute_3");

				if (ld_change != ld_price_kill && dw_2.RowCount > 0)
				{
					ld_price = dw_2.IsItemNull(dw_2.RowCount, "price_new") ? 0 : dw_2.GetItemDecimal(dw_2.RowCount, "price_new");
					ld_amount = dw_2.IsItemNull(dw_2.RowCount, "amount") ? 0 : dw_2.GetItemDecimal(dw_2.RowCount, "amount");
					if (ld_amount != 0) ld_price += (ld_price_kill - ld_change) / ld_amount;
					dw_2.SetItemDecimal(dw_2.RowCount, "price_new", ld_price);
				}

				// Save is enabled only when the rescaling modified at least one row.
				if (dw_2.ModifiedCount > 0) ue_setMenu("m_save", "enabled", "true");
			}
		}
        /// <summary>
        /// After a base edit that is not rejected, AcceptText commits the pending input before row
        /// 1's compute_1 and compute_2 are read. Those values are then copied to the header's
        /// sum_cost and sum_price.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            double ld_cost = 0, ld_price = 0;

            base.dw_2_ItemChanged(sender, e);
            if (e.Action == ItemChangedAction.Reject) return;

            dw_2.AcceptText();
            ld_cost = dw_2.GetItemDouble(1, "compute_1");
            ld_price = dw_2.GetItemDouble(1, "compute_2");

            dw_1.SetItemDouble(dw_1.il_CurrentRow, "sum_cost", ld_cost);
            dw_1.SetItemDouble(dw_1.il_CurrentRow, "sum_price", ld_price);
        }
	}
}
