// The text print preview: shows the text in Tag's "result"; 确定 prints it on the set printer.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_textprint : wpfc_w_response
	{
		TextBox txt_text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font("宋体", 10) };

		public w_basic_textprint()
		{
			this.Text = "打印预览";
			this.Size = new Size(480, 640);
			Controls.Add(txt_text);
			AddOkCancelButtons();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Tag must be an xdic; its "result" entry fills the read-only box.
			txt_text.Text = ForestJson.GetItem(this.Tag as g.xdic, "result");
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			// Printing runs after the form has closed, and only for OK.
			if (this.DialogResult != DialogResult.OK) return;
			PrintDocument lp_doc = new PrintDocument();
			// Only the printer name is taken over. Without PrintingSettings the default printer is
			// used.
			if (PrintingSettings?.PrinterSettings != null) lp_doc.PrinterSettings.PrinterName = PrintingSettings.PrinterSettings.PrinterName;
			// The whole text is drawn in one call at the top-left of the margins, in the box's
			// font. HasMorePages is never set, so one page is printed.
			lp_doc.PrintPage += (s, pe) => pe.Graphics.DrawString(txt_text.Text, txt_text.Font, Brushes.Black, pe.MarginBounds.Location);
			lp_doc.Print();
		}
	}
}
