// The record editor of the shelf fees: the record in Tag in a one-row DataWindow, its changes checked by eFunc; Tag takes back the record.
using System;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
	public class w_frame_fee_set : w_basic_choose
	{
		public Func<object, ItemChangedEventArgs, object> eFunc = null;

		public w_frame_fee_set()
		{
			ReturnType = "all";
			dw_1.ItemChanged += (s, e) => eFunc?.Invoke(dw_1, e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (dw_1.RowCount == 0) dw_1.InsertRow(0);
		}

		protected override void OnFormClosing(System.Windows.Forms.FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (DialogResult == System.Windows.Forms.DialogResult.OK) Tag = (Tag as System.Collections.Generic.List<g.xdic>)?[0];
		}
	}
}
