// The stocktake surplus costing dialog: which cost the surplus goods take; Tag takes back the method's code for up_check_proc.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Offers three radio buttons for costing stocktake surplus, tracks the checked button's Tag in
	/// is_method, and on an OK close copies that code into the form's Tag for the caller.
	/// </summary>
	public class w_check_process : wpfc_w_response
	{
		public string is_method = "1";
		public FlowLayoutPanel methods = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(20) };

		public w_check_process()
		{
			Text = "盘盈成本处理";
			Size = new Size(320, 200);
			methods.Controls.Add(new RadioButton { Text = "按最近进价", Tag = "1", Width = 240, Checked = true });
			methods.Controls.Add(new RadioButton { Text = "按商品资料进价", Tag = "2", Width = 240 });
			methods.Controls.Add(new RadioButton { Text = "按库存平均成本", Tag = "3", Width = 240 });
			// CheckedChanged fires both for the button losing the check and the one gaining it, so
			// only the checked one writes is_method.
			foreach (RadioButton lrb_method in methods.Controls) lrb_method.CheckedChanged += (s, e) => { if (((RadioButton)s).Checked) is_method = (string)((RadioButton)s).Tag; };
			Controls.Add(methods);
			AddOkCancelButtons();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
				Tag = is_method;
			base.OnFormClosing(e);
		}
	}
}
