using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Shown when this computer is not bound to the system: it names the workstation, its
	/// address and MAC, which a super user binds on a bound workstation ('工作站维护').
	/// </summary>
	public class w_corp_verify : Form
	{
		public w_corp_verify()
		{
			TextBox txt_info = new TextBox();
			Button cb_close = new Button();
			this.Text = "计算机绑定信息";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ClientSize = new Size(400, 160);
			txt_info.Multiline = true;
			txt_info.ReadOnly = true;
			txt_info.SetBounds(16, 16, 368, 90);
			txt_info.Text = "计算机名:" + base_function.GetLocalComputerName() + "\r\nIP地址:" + base_function.GetLocalIPAddress() + "\r\nMAC地址:" + base_function.GetMac();
			cb_close.SetBounds(288, 118, 96, 28);
			cb_close.Text = "关闭";
			cb_close.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] { txt_info, cb_close });
			this.CancelButton = cb_close;
		}
	}
}
