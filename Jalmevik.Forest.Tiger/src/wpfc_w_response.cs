using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>A dialog window: fixed border, centred on the screen; Escape cancels it.</summary>
	public class wpfc_w_response : wpfc_w_master
	{
		public wpfc_w_response()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
		}

		/// <summary>The 确定/取消 buttons along the bottom, added after the dialog's body.</summary>
		protected void AddOkCancelButtons()
		{
			Button lb_ok = new Button { Text = "确定", Dock = DockStyle.Right, DialogResult = DialogResult.OK };
			Button lb_cancel = new Button { Text = "取消", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
			Panel lp_button = new Panel { Dock = DockStyle.Bottom, Height = 30 };
			lp_button.Controls.Add(lb_ok);
			lp_button.Controls.Add(lb_cancel);
			AcceptButton = lb_ok;
			CancelButton = lb_cancel;
			Controls.Add(lp_button);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape)
				this.DialogResult = DialogResult.Cancel;
		}
	}
}
