// The "copy from" dialog: offers the sources (is_data lines "code<TAB>text", or rows code/name in Tag) for the target is_target and hands back the chosen code in Tag.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Lists sources to copy to is_target, first from code/name rows in Tag, then from is_data
	/// lines. On OK or a double-click, it returns the chosen entry's code in Tag.
	/// </summary>
	public class w_basic_inherit : wpfc_w_response
	{
		public string is_Library = string.Empty;
		public string is_target = string.Empty;
		public string is_data = string.Empty;
		public ListBox lb_source = new ListBox { Dock = DockStyle.Fill };
		Label lb_target = new Label { Dock = DockStyle.Top, Height = 24 };
		/// <summary>
		/// Parallel to lb_source's items by index; Add appends to both, so a shown text's code sits
		/// at the same position.
		/// </summary>
		List<string> il_codes = new List<string>();

		public w_basic_inherit()
		{
			Text = "复制设置";
			Size = new System.Drawing.Size(360, 420);
			Button lb_ok = new Button { Text = "确定", Dock = DockStyle.Bottom };
			lb_ok.Click += (s, e) => ue_enter();
			lb_source.DoubleClick += (s, e) => ue_enter();
			Controls.Add(lb_source);
			Controls.Add(lb_target);
			Controls.Add(lb_ok);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			lb_target.Text = "复制到: " + is_target + "  请选择来源:";
			if (Tag is List<xdic> rows)
				foreach (xdic row in rows) Add(row.GetString("code"), row.GetString("name"));
			foreach (string ls_line in is_data.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] ls_part = ls_line.Split('\t');
				// A line without a tab shows its code as its text.
				Add(ls_part[0], ls_part.Length > 1 ? ls_part[1] : ls_part[0]);
			}
			// Cleared so that closing without a choice leaves Tag null instead of the source rows.
			Tag = null;
		}

		void Add(string as_code, string as_text)
		{
			il_codes.Add(as_code);
			lb_source.Items.Add(as_text);
		}

		public void ue_enter()
		{
			// With nothing selected, the dialog stays open.
			if (lb_source.SelectedIndex < 0) return;
			Tag = il_codes[lb_source.SelectedIndex];
			DialogResult = DialogResult.OK;
		}
	}
}
