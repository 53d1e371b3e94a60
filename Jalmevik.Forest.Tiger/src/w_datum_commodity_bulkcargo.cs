/*
 * Reuses the single-commodity window for bulk goods. The head binds its own DataWindow object, the
 * barcode grid dw_2 is unbound and hidden, dw_4 is hidden when present, and dw_3 is shown as a
 * scrolling grid under the head.
 */
using Microsoft.VisualBasic;
using Sybase.DataWindow;
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	internal class w_datum_commodity_bulkcargo : w_datum_commodity_single
	{
		public w_datum_commodity_bulkcargo()
		{
			is_bill_code = "08";
			dw_2.is_Primary = "barcode";
			if (dw_4 != null) { dw_4.Visible = false; }
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();

			dw_1.DataWindowObject = "dw_datum_commodity_bulkcargo";
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			dw_2.DataWindowObject = "";
			dw_2.SendToBack();
			dw_2.Visible = false;
			dw_3.ScrollBars = DataWindowScrollBars.Both;
			dw_3.Visible = true;
			dw_3.SendToBack(); // docked first: the supplier prices across the bottom, the 整件 grid fills above them
			dw_3.Height = 100;
			dw_3.Location = new Point(dw_1.Left + 24, 305);
			// dw_3 starts 24 pixels right of dw_1 and is 310 pixels narrower.
			dw_3.Width = dw_1.Width - 310;

			dw_commodity_list.Visible = false;
		}
	}
}
