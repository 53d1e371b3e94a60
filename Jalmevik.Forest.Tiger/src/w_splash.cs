// The wait dialog: shows sInfo while __do runs off the UI thread; OK once it is done, Cancel when closed before.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_splash : wpfc_w_response
	{
		public string sInfo = string.Empty;
		public Action __do = null;
		private Label lb_info = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

		public w_splash()
		{
			Button lb_cancel = new Button { Text = "取消", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
			ClientSize = new System.Drawing.Size(320, 110);
			CancelButton = lb_cancel;
			Controls.Add(lb_info);
			Controls.Add(lb_cancel);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			lb_info.Text = sInfo;
			Task.Run(() => __do?.Invoke()).ContinueWith(t =>
			{
				if (t.Exception != null) MsgBox.ShowError(t.Exception.GetBaseException().Message);
				if (!IsDisposed) DialogResult = t.Exception == null ? DialogResult.OK : DialogResult.Cancel;
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}
	}
}
