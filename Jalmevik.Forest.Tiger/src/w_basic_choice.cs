// A choice among a few ways (Tag: title, text, list of text/tips); OK hands back the chosen item as Tag.
using System.Collections.Generic;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_choice : wpfc_w_response
	{
		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			xdic lx_parm = Tag as xdic;
			Text = lx_parm.GetString("title");
			FlowLayoutPanel lp_list = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
			lp_list.Controls.Add(new Label { Text = lx_parm.GetString("text"), AutoSize = true });
			foreach (xdic lx_item in (IEnumerable<xdic>)lx_parm["list"])
			{
				// The label is control 0, so only the first radio button starts checked.
				RadioButton lr_item = new RadioButton { Text = lx_item.GetString("text"), Tag = lx_item, AutoSize = true, Checked = lp_list.Controls.Count == 1 };
				// Each newly checked button puts its item into Tag, so Tag holds the current
				// choice when the dialog closes.
				lr_item.CheckedChanged += (s, a) => { if (lr_item.Checked) Tag = lr_item.Tag; };
				new ToolTip().SetToolTip(lr_item, lx_item.GetString("tips"));
				lp_list.Controls.Add(lr_item);
			}
			Controls.Add(lp_list);
			AddOkCancelButtons();
			// Tag starts on the first item, the one already checked, since setting Checked before
			// the handler was attached raised no event.
			Tag = (lp_list.Controls[1] as RadioButton).Tag;
		}
	}
}
