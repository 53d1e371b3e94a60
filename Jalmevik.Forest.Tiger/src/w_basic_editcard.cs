// The card editor: one row (Tag's, or a new one) in a free-form DataWindow; Tag takes it back as a one-row list.
using System;
using System.Collections.Generic;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_editcard : w_basic_choose
	{
		public string DataWindowObject
		{
			get { return dwobject; }
			set { dwobject = value; }
		}

		public w_basic_editcard()
		{
			Text = "编辑";
			ReturnType = "all";
		}

		protected override void OnLoad(EventArgs e)
		{
			if (Tag == null) Tag = new List<xdic>();
			base.OnLoad(e);
			if (dw_1.RowCount == 0) dw_1.InsertRow(0);
		}
	}
}
