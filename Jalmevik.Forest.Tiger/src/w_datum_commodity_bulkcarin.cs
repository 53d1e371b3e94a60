/*
 * Sets up a bulk-goods window on the piece window. The head (dw_1) and the member grid (dw_3, tied
 * to the head through id) are shown, while the barcode grid dw_2 is configured but kept hidden.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sybase.DataWindow;
using Jalmevik.Forest.Tiger;

namespace Jalmevik.Forest.Tiger
{
	internal class w_datum_commodity_bulkcarin : w_datum_commodity_piece
	{
		public w_datum_commodity_bulkcarin()
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Hiding dw_2 again after the base load keeps it out of view whatever the base shows.
			dw_2.Visible = false;
			dw_2.SendToBack();
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();

			dw_2.DataWindowObject = "";
			dw_2.SendToBack();
			dw_2.Visible = false;
			dw_2.SendToBack();
			dw_3.Visible = true;
			dw_3.ScrollBars = DataWindowScrollBars.NoScrollBar;
			dw_3.BorderStyle = DataWindowBorderStyle.FixedSingle;
			dw_3.BringToFront();
			// dw_3 is 120 pixels narrower than dw_1 and sits at x 27, y 276.
			dw_3.Width = dw_1.Width - 120;
			dw_3.Height = 108;
			dw_3.Location = new Point(27, 276);
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();

			is_bill_code = "08";
			DSTable = "commodity";
			FathTable = "commodity";
            DetailTable = "comm_barcode";
			is_query_window = "dw_datum_commodity_query";
			dw_1.DataWindowObject = "dw_datum_commodity_bulkcarin";
			dw_2.DataWindowObject = "dw_datum_comm_barcode";
			dw_tree.DataWindowObject = "dw_datum_commodity_list";
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "barcode";
			dw_2.is_Primary = "barcode";
			dw_2.is_FindStr = "(isnull(barcode) or barcode='')";
			dw_3.is_FathColumns = "id";
			dw_3.DataWindowObject = "dw_datum_commodity_bulkcarin_chi";
			dw_3.is_Primary = "id";
			dw_2.Visible = false;
			dw_2.SendToBack();
		}
	}
}
