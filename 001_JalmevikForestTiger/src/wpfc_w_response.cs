using System;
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

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape)
				this.DialogResult = DialogResult.Cancel;
		}
	}
}
