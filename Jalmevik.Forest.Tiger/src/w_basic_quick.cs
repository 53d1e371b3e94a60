// The one-line input dialog: Tag brings the prompt and takes back the text typed.
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_quick : wpfc_w_response
	{
		public string sType = "input";
		public string DefaultValue = string.Empty;
		public Label label1 = new Label { AutoSize = true, Location = new Point(10, 12) };
		private TextBox txt_value = new TextBox { Location = new Point(10, 36), Width = 320 };

		public w_basic_quick()
		{
			Button lb_ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(170, 68) };
			Button lb_cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(255, 68) };
			ClientSize = new Size(345, 100);
			AcceptButton = lb_ok;
			CancelButton = lb_cancel;
			Controls.AddRange(new Control[] { label1, txt_value, lb_ok, lb_cancel });
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			// Tag works as the prompt only when it is a string; otherwise the default prompt
			// shows. Tag is replaced on OK, so a caller reusing the dialog sets Tag again first.
			label1.Text = Tag as string ?? "请输入查找条件:";
			// DefaultValue is read only here, so it must be set before the dialog is shown.
			txt_value.Text = DefaultValue;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Only OK replaces Tag with the trimmed text, for example "  abc " gives "abc". On
			// Cancel, Tag still holds the prompt, so callers check DialogResult first.
			if (DialogResult == DialogResult.OK) Tag = txt_value.Text.Trim();
			base.OnFormClosing(e);
		}
	}
}
