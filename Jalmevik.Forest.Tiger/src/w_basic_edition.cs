// The list editor: the rows in Tag shown in a DataWindow to change and add to (or, set up by the caller's oFunc, added and edited through its sFunc); Tag takes back every row.
using System;
using System.Windows.Forms;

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
			if (oFunc == null)
			{
				dw_1.InsertRow(0);
				return;
			}
			// A list its caller sets up (oFunc: read-only) takes its rows through the caller's row editor (sFunc): 新增 and a double-click on a row.
			oFunc(dw_1, null);
			if (sFunc == null) return;
			Button lb_new = new Button { Text = "新增", Dock = DockStyle.Left };
			lb_new.Click += (s, a) => sFunc(dw_1, null);
			(AcceptButton as Button).Parent.Controls.Add(lb_new);
			dw_1.DoubleClick += (s, a) => { if (dw_1.il_CurrentRow > 0) sFunc(dw_1, dw_1.ExportJson(dw_1.il_CurrentRow, dw_1.il_CurrentRow)[0]); };
		}
	}
}
