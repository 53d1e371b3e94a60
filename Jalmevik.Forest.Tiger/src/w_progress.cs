// The wait dialog of a background job: shows its text and closes with OK once the job sets IsCompleted.
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_progress : wpfc_w_master
	{
		/// <summary>
		/// It is set from the job's thread and is volatile so that reads by the UI timer see the
		/// change.
		/// </summary>
		public volatile bool IsCompleted = false;
		public string as_str1 = string.Empty;
		public string as_str2 = string.Empty;
		Label lb_info = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
		/// <summary>
		/// This WinForms timer is polled on the UI thread every 200 ms, so the dialog closes up to
		/// that long after IsCompleted turns true.
		/// </summary>
		Timer it_check = new Timer { Interval = 200 };

		public string ShowInfo
		{
			get { return lb_info.Text; }
			set { lb_info.Text = value; }
		}

		public w_progress()
		{
			this.Text = "请稍候";
			this.Size = new System.Drawing.Size(360, 120);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.Controls.Add(lb_info);
			it_check.Tick += (s, e) =>
			{
				if (!IsCompleted) return;
				it_check.Stop();
				this.DialogResult = DialogResult.OK;
				this.Close();
			};
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (as_str1 != string.Empty) ShowInfo = as_str1;
			// The timer starts only once the form loads, so a job that finished before the dialog
			// was shown still closes it on the first tick.
			it_check.Start();
		}
	}
}
