// The postpone dialog: Tag brings the current end date and takes back the new one (with the special-cost choice when iShowCheck).
using System;
using System.Drawing;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_postpone : wpfc_w_response
	{
		/// <summary>
		/// When true, the checkbox is shown and the result in Tag becomes an xdic instead of a date
		/// string.
		/// </summary>
		public bool iShowCheck = false;
		private DateTimePicker dp_enddate = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(110, 15), Width = 130 };
		private CheckBox chk_costprice = new CheckBox { Text = "特价成本同时延期", AutoSize = true, Location = new Point(20, 50), Visible = false };

		public w_postpone()
		{
			Button lb_ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(80, 80) };
			Button lb_cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(165, 80) };
			Text = "延期";
			ClientSize = new Size(270, 115);
			AcceptButton = lb_ok;
			CancelButton = lb_cancel;
			Controls.AddRange(new Control[] { new Label { Text = "延期至:", AutoSize = true, Location = new Point(20, 19) }, dp_enddate, chk_costprice, lb_ok, lb_cancel });
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			DateTime ldt_end;
			// Tag holds the current end date as a string. If it is missing or cannot be parsed,
			// the picker keeps its initial value.
			if (DateTime.TryParse(Tag as string, out ldt_end)) dp_enddate.Value = ldt_end;
			chk_costprice.Visible = iShowCheck;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Tag is replaced only on OK, so a cancelled dialog leaves the caller's original
			// string. With iShowCheck it holds enddate as a date and spec_costprice as YES or NO;
			// otherwise it holds a yyyy-MM-dd string.
			if (DialogResult == DialogResult.OK)
			{
				if (iShowCheck) Tag = new xdic("enddate", dp_enddate.Value.Date, "spec_costprice", chk_costprice.Checked ? "YES" : "NO");
				else Tag = dp_enddate.Value.ToString("yyyy-MM-dd");
			}
			base.OnFormClosing(e);
		}
	}
}
