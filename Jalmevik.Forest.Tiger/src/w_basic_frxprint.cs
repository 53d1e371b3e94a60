// Print preview of a FastReport template: prints the shared report (FR.Common.FastReportConfig.report) and counts the prints.
using System;
using System.Windows.Forms;
using FR.Common;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_frxprint : Form
	{
		public string FrxFile = string.Empty;
		public string iw_parent = string.Empty;
		public string is_corpid = string.Empty;
		public string OperationType = string.Empty;
		public string cxfs = string.Empty;
		public IForestConnection zg = null;
		/// <summary>
		/// Counts only print dialogs the user confirmed.
		/// </summary>
		public int PrintedTimes { get; set; }

		public w_basic_frxprint()
		{
			FlowLayoutPanel lp_buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40 };
			Button lb_print = new Button { Text = "打印...", AutoSize = true };
			Button lb_close = new Button { Text = "关闭", AutoSize = true, DialogResult = DialogResult.Cancel };
			lb_print.Click += printbutton_Click;
			lp_buttons.Controls.AddRange(new Control[] { lb_print, lb_close });
			Controls.Add(new Label { Dock = DockStyle.Fill, Name = "st_file" });
			Controls.Add(lp_buttons);
			StartPosition = FormStartPosition.CenterScreen;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Text = "打印预览";
			Controls["st_file"].Text = FrxFile;
		}

		/// <summary>
		/// The printer chosen in the dialog of the shared printing settings (Tag) prints the report.
		/// </summary>
		private void printbutton_Click(object sender, EventArgs e)
		{
			PrintingSettings lps = Tag as PrintingSettings;
			if (!lps.PrintDlg()) return;
			FastReportConfig.report.PrintSettings.Printer = lps.PrintingSystem.PageSettings.PrinterName;
			FastReportConfig.report.PrintSettings.ShowDialog = false;
			FastReportConfig.report.Print();
			PrintedTimes++;
		}
	}
}
