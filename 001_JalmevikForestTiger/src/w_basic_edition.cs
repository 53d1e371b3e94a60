// The list editor: the rows in Tag shown in a DataWindow to change and add to; Tag takes back every row.
using System;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_edition : w_basic_choose
	{
		public string FormTitle = string.Empty;
		public string iw_parent = string.Empty;
		/// <summary>The option rows a caller hands over with the list (its drop-down codes).</summary>
		public System.Collections.Generic.List<g.xdic> code_list = null;
		public new Func<object, object, object> sFunc = null;

		public string DataWindowObject
		{
			get { return dwobject; }
			set { dwobject = value; }
		}

		public w_basic_edition()
		{
			ReturnType = "all";
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Text = FormTitle;
			dw_1.InsertRow(0);
		}
	}
}
