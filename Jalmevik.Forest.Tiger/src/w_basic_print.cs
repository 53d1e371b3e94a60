// The print preview dialog: the grid to print in dw_preview (a DataWindow object or a saved report file named in Tag).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_print : wpfc_w_response
	{
		public n_dwobject dw_preview = new n_dwobject { Name = "dw_preview", Dock = DockStyle.Fill };
		public List<xdic> system_dws = null;

		public w_basic_print()
		{
			Button lb_print = new Button { Text = "打印", Dock = DockStyle.Right };
			Button lb_close = new Button { Text = "关闭", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
			Panel lp_button = new Panel { Dock = DockStyle.Top, Height = 30 };
			lb_print.Click += (s, e) => { dw_preview.Print(); DialogResult = DialogResult.OK; };
			lp_button.Controls.Add(lb_close);
			lp_button.Controls.Add(lb_print);
			Text = "打印预览";
			FormBorderStyle = FormBorderStyle.Sizable;
			Size = new Size(900, 650);
			CancelButton = lb_close;
			Controls.Add(dw_preview);
			Controls.Add(lp_button);
		}
	}
}
