using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// The connection-failure dialog: shows the message held in Tag; 重新设置 answers Retry
	/// (the caller then asks for the server again), 退出 answers Cancel.
	/// </summary>
	public class w_message : Form
	{
		private Label lbl_message = new Label();
		private Button cb_retry = new Button();
		private Button cb_cancel = new Button();

		public w_message()
		{
			this.Text = "服务器连接";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ClientSize = new Size(420, 150);
			lbl_message.SetBounds(16, 16, 388, 80);
			cb_retry.SetBounds(200, 108, 96, 28);
			cb_retry.Text = "重新设置";
			cb_retry.DialogResult = DialogResult.Retry;
			cb_cancel.SetBounds(308, 108, 96, 28);
			cb_cancel.Text = "退出";
			cb_cancel.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] { lbl_message, cb_retry, cb_cancel });
			this.AcceptButton = cb_retry;
			this.CancelButton = cb_cancel;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			lbl_message.Text = this.Tag as string;
		}
	}
}
