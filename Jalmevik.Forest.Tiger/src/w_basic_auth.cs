using System;
using System.Drawing;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// SMS-code login: Tag brings { code request url, header, body with the mobile, account }; the
	/// code is sent to the mobile on request, and 登录 posts it and hands back the reply in Tag.
	/// </summary>
	public class w_basic_auth : Form
	{
		TextBox sle_vcode = new TextBox();

		public w_basic_auth()
		{
			Button cb_send = new Button(), cb_ok = new Button(), cb_cancel = new Button();
			this.Text = "短信验证登录";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ClientSize = new Size(320, 100);
			sle_vcode.SetBounds(16, 16, 180, 24);
			cb_send.SetBounds(208, 14, 96, 28);
			cb_send.Text = "获取验证码";
			cb_send.Click += (s, e) => Post(Parm(0), Parm(2) as xdic);
			cb_ok.SetBounds(112, 58, 90, 28);
			cb_ok.Text = "登录";
			cb_ok.Click += cb_ok_Click;
			cb_cancel.SetBounds(214, 58, 90, 28);
			cb_cancel.Text = "取消";
			cb_cancel.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] { sle_vcode, cb_send, cb_ok, cb_cancel });
			this.AcceptButton = cb_ok;
			this.CancelButton = cb_cancel;
		}

		object Parm(int ai_index) => (this.Tag as object[])[ai_index];

		/// <summary>The API's reply to body, or null after a refusal has been shown.</summary>
		xdic Post(object as_url, xdic ad_body)
		{
			xdic ld_ret = null;
			try
			{
				ld_ret = xjson.to_object(n_httpobject.GetWebMethodResult(Convert.ToString(as_url), "POST", null, xjson.to_string(ad_body), Parm(1), "application/json")) as xdic;
			}
			catch (Exception ex)
			{
				MsgBox.ShowWarning("连接金蝶KIS服务器失败:" + ex.Message);
				return null;
			}
			if (ld_ret != null && ld_ret.GetString("errcode") == "0") return ld_ret;
			MsgBox.ShowWarning(ld_ret?.GetString("description") ?? "金蝶KIS服务器返回错误");
			return null;
		}

		void cb_ok_Click(object sender, EventArgs e)
		{
			if (sle_vcode.Text.Trim() == string.Empty)
			{
				MsgBox.ShowWarning("请输入手机收到的验证码");
				return;
			}
			xdic ld_body = new xdic("mobile", (Parm(2) as xdic).GetString("mobile"), "vcode", sle_vcode.Text.Trim());
			xdic ld_ret = Post(Convert.ToString(Parm(0)).Replace("/sms_login_vcode", "/sms_login"), ld_body);
			if (!(ld_ret?["data"] is xdic)) return;
			this.Tag = ld_ret;
			this.DialogResult = DialogResult.OK;
		}
	}
}
