// The column editor of the custom reports: name, title, expression, format, alignment, font and total of a column; Tag brings and takes back the column.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_label_set : wpfc_w_response
	{
		public string is_LibraryList = string.Empty;
		/// <summary>"添加列" or "修改列".</summary>
		public string OperationType = string.Empty;
		/// <summary>",name,..." of the objects the report has; a new column may take none of these names.</summary>
		public string ObjectList = string.Empty;
		/// <summary>
		/// Each entry is "key:label": the key names both the TextBox in boxes and the column field
		/// it edits, and the label is shown beside it.
		/// </summary>
		private static readonly string[] Items = { "name:名称", "title:标题", "expression:表达式", "format:格式", "alignment:对齐(0左1右2中)", "font:字体", "fontsize:字号", "total:合计(1是)" };
		private Dictionary<string, TextBox> boxes = new Dictionary<string, TextBox>();

		public w_label_set()
		{
			int li_y = 10;
			foreach (string ls_item in Items)
			{
				string[] ls_pair = ls_item.Split(':');
				Controls.Add(new Label { Text = ls_pair[1], AutoSize = true, Location = new Point(10, li_y + 3) });
				TextBox lt_value = new TextBox { Location = new Point(140, li_y), Width = 300 };
				boxes[ls_pair[0]] = lt_value;
				Controls.Add(lt_value);
				// Rows sit 30 pixels apart, so the eight items end at li_y = 250, placing the
				// buttons at 255 and the client height at 290.
				li_y += 30;
			}
			Button lb_ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(280, li_y + 5) };
			Button lb_cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(365, li_y + 5) };
			Controls.AddRange(new Control[] { lb_ok, lb_cancel });
			AcceptButton = lb_ok;
			CancelButton = lb_cancel;
			ClientSize = new Size(460, li_y + 40);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Text = OperationType;
			xdic column = Tag as xdic ?? new xdic();
			foreach (var box in boxes) box.Value.Text = column.GetString(box.Key);
			// Only a new column may be named; when editing, the name is read-only so the column
			// keeps its identity.
			boxes["name"].ReadOnly = OperationType != "添加列";
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				string ls_name = boxes["name"].Text.Trim();
				// ObjectList is comma-wrapped, so ",qty," matches the name qty but not qty2; the
				// clash check applies only when adding.
				if (ls_name == string.Empty || (OperationType == "添加列" && ObjectList.Contains("," + ls_name + ",")))
				{
					MsgBox.ShowWarning("列名为空或已经存在!");
					e.Cancel = true;
					return;
				}
				xdic column = Tag as xdic ?? new xdic();
				// Fields are written into the Tag dictionary itself, so keys without a box are
				// kept.
				foreach (var box in boxes) column[box.Key] = box.Value.Text.Trim();
				// A non-empty expression makes the column "compute"; otherwise its earlier coltype
				// stays, or is empty if it had none.
				column["coltype"] = column.GetString("expression") == string.Empty ? column.GetString("coltype") : "compute";
				Tag = column;
			}
			base.OnFormClosing(e);
		}
	}
}
