// The filter dialog: a condition per column of Tag (the grid's dwColumn); Tag takes back the filter expression, datainfo the conditions to show next time.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Builds a row of label, operator list and value box for each visible column in Tag's
	/// List&lt;DataWindowColumn&gt;, filling it from datainfo. On OK it turns the filled rows into
	/// an and-joined filter expression in Tag and rewrites datainfo from the same rows.
	/// </summary>
	public class w_basic_filter : wpfc_w_response
	{
		/// <summary>The conditions, one a line: column, operator and value separated by tabs.</summary>
		public string datainfo = string.Empty;
		public TableLayoutPanel conditions = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, AutoScroll = true };

		public w_basic_filter()
		{
			Text = "过滤条件";
			Size = new Size(480, 420);
			Controls.Add(conditions);
			AddOkCancelButtons();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			string[] ls_lines = datainfo.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (DataWindowColumn column in (Tag as List<DataWindowColumn> ?? new List<DataWindowColumn>()).Where(c => c.Visible && c.Type == "column"))
			{
				// A saved line counts only if it has exactly three tab parts; a column without one
				// starts with "=" and an empty value.
				string[] ls_saved = ls_lines.Select(l => l.Split('\t')).FirstOrDefault(p => p.Length == 3 && p[0] == column.ColumnName) ?? new[] { column.ColumnName, "=", string.Empty };
				ComboBox lcb_op = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
				lcb_op.Items.AddRange(new object[] { "=", "<>", ">", ">=", "<", "<=", "like" });
				lcb_op.SelectedItem = ls_saved[1];
				conditions.Controls.Add(new Label { Text = column.ColTitle != string.Empty ? column.ColTitle : column.ColumnName, Tag = column, AutoSize = true });
				conditions.Controls.Add(lcb_op);
				conditions.Controls.Add(new TextBox { Text = ls_saved[2], Width = 200 });
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				List<string> ls_lines = new List<string>(), ls_where = new List<string>();
				// Controls were added three per column (label, operator, value), so they are read
				// back in threes; the label's Tag carries the column.
				for (int i = 0; i + 2 < conditions.Controls.Count; i += 3)
				{
					DataWindowColumn column = (DataWindowColumn)conditions.Controls[i].Tag;
					string ls_op = (string)((ComboBox)conditions.Controls[i + 1]).SelectedItem, ls_value = conditions.Controls[i + 2].Text.Trim();
					// An empty value leaves the column out of both the expression and datainfo.
					if (ls_value == string.Empty) continue;
					ls_lines.Add(column.ColumnName + "\t" + ls_op + "\t" + ls_value);
					bool lb_number = new[] { "dec", "num", "long", "int", "real" }.Any(column.ColumnType.StartsWith);
					if (ls_op == "like") ls_value = "%" + ls_value + "%";
					// For example, a long column qty with ">=" and 5 gives qty >= 5, while "like"
					// with ab gives name like '%ab%', always quoted; a quote inside a quoted value
					// becomes ~'.
					ls_where.Add(column.ColumnName + " " + ls_op + " " + (lb_number && ls_op != "like" ? ls_value : "'" + ls_value.Replace("'", "~'") + "'"));
				}
				datainfo = string.Join("\r\n", ls_lines);
				// With no filled rows, both Tag and datainfo end up as empty strings.
				Tag = string.Join(" and ", ls_where);
			}
			base.OnFormClosing(e);
		}
	}
}
