// The print chooser whose ticked bills come back as rows (id, degree) and whose styles start from the last choice (SelectItem).
using System;
using System.Collections.Generic;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_print_choose : w_bill_print_choose
	{
		public string SelectItem = string.Empty;

		protected override void OnLoad(EventArgs e)
		{
			if (SelectItem.Trim(',') != string.Empty) StyleList = SelectItem.Trim(',');
			base.OnLoad(e);
		}

		protected override object ChosenBills(List<xdic> rows)
		{
			return rows;
		}
	}
}
