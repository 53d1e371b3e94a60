// The sort dialog: the order of each column of Tag (the grid's dwColumn), taken by the order the columns were chosen in; Tag takes back the sort expression ("name A, code D").
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_sort : wpfc_w_response
	{
		public TableLayoutPanel columns = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
		/// <summary>The columns in the order they were given an order (the first sorts first).</summary>
		private List<ComboBox> il_chosen = new List<ComboBox>();

		public w_basic_sort()
		{
			Text = "排序";
			Size = new Size(360, 420);
			Controls.Add(columns);
			AddOkCancelButtons();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (DataWindowColumn column in (Tag as List<DataWindowColumn> ?? new List<DataWindowColumn>()).Where(c => c.Visible && c.Type == "column"))
			{
				ComboBox lcb_order = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80, Tag = column };
				lcb_order.Items.AddRange(new object[] { string.Empty, "升序", "降序" });
				lcb_order.SelectedIndexChanged += (s, ev) =>
				{
					il_chosen.Remove(lcb_order);
					if (lcb_order.SelectedIndex > 0) il_chosen.Add(lcb_order);
				};
				columns.Controls.Add(new Label { Text = column.ColTitle != string.Empty ? column.ColTitle : column.ColumnName, AutoSize = true });
				columns.Controls.Add(lcb_order);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
				Tag = string.Join(", ", il_chosen.Select(c => ((DataWindowColumn)c.Tag).ColumnName + ((string)c.SelectedItem == "降序" ? " D" : " A")));
			base.OnFormClosing(e);
		}
	}
}
