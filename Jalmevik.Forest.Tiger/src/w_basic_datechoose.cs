// The day chooser: days of the month ("日期:3,15") or weekdays ("星期:一,三"); Tag brings {data, ChooseType} in and takes the chosen text back.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_datechoose : wpfc_w_response
	{
		public FlowLayoutPanel days = new FlowLayoutPanel { Dock = DockStyle.Fill };

		public w_basic_datechoose()
		{
			Text = "选择日期";
			Size = new Size(420, 300);
			Controls.Add(days);
			AddOkCancelButtons();
		}

		/// <summary>The ChooseType of the Tag: "日期" offers 1..31, otherwise the weekdays; the days of its data are ticked.</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			xdic ls_parm = Tag as xdic ?? new xdic();
			string ls_type = ls_parm.GetString("ChooseType") == "日期" ? "日期" : "星期";
			string[] ls_chosen = ls_parm.GetString("data").Replace(ls_type + ":", "").Split(',');
			string[] ls_items = ls_type == "日期" ? Enumerable.Range(1, 31).Select(i => i.ToString()).ToArray() : new[] { "一", "二", "三", "四", "五", "六", "日" };
			days.Tag = ls_type;
			foreach (string ls_item in ls_items)
				days.Controls.Add(new CheckBox { Text = ls_item, Width = 48, Checked = ls_chosen.Contains(ls_item) });
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
				Tag = days.Tag + ":" + string.Join(",", days.Controls.OfType<CheckBox>().Where(c => c.Checked).Select(c => c.Text));
			base.OnFormClosing(e);
		}
	}
}
