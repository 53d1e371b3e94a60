// The batch formula dialog: an expression over the report's columns for one column (as_column); Tag takes back the expression.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_batch_set : wpfc_w_response
	{
		/// <summary>
		/// Shown as the title "column =" on load; callers set these fields before the dialog is
		/// shown.
		/// </summary>
		public string as_column = string.Empty;
		public string is_dwobject = string.Empty;
		public string data = string.Empty;
		/// <summary>
		/// Only the visible columns are offered, by name, in the list.
		/// </summary>
		public List<DataWindowColumn> dwcolumn = new List<DataWindowColumn>();
		private TextBox txt_expression = new TextBox { Dock = DockStyle.Top };
		private ListBox lb_columns = new ListBox { Dock = DockStyle.Fill };

		public w_batch_set()
		{
			Button lb_ok = new Button { Text = "确定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			ClientSize = new System.Drawing.Size(360, 300);
			AcceptButton = lb_ok;
			// Double-clicking inserts the picked column name at the caret, replacing any selected
			// text.
			lb_columns.DoubleClick += (s, e) => txt_expression.SelectedText = lb_columns.SelectedItem as string;
			// Fill is added first so that Top and Bottom dock before it and it takes the space
			// left over.
			Controls.Add(lb_columns);
			Controls.Add(txt_expression);
			Controls.Add(lb_ok);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Text = as_column + " =";
			txt_expression.Text = data;
			lb_columns.Items.AddRange(dwcolumn.Where(c => c.Visible).Select(c => (object)c.ColumnName).ToArray());
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Tag is set, trimmed, only on OK; any other close leaves it as it was.
			if (DialogResult == DialogResult.OK) Tag = txt_expression.Text.Trim();
			base.OnFormClosing(e);
		}
	}
}
