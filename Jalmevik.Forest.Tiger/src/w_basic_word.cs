// The document viewer of the help files: shows the file its Tag names (rich text as laid out, any other file as its text).
using System;
using System.IO;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_word : Form
	{
		public RichTextBox rtb_doc = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };

		public w_basic_word()
		{
			this.Text = "帮助文档";
			this.Controls.Add(rtb_doc);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			string ls_file = this.Tag as string;
			if (string.IsNullOrEmpty(ls_file) || !File.Exists(ls_file)) return;
			string ls_text = File.ReadAllText(ls_file);
			if (ls_text.StartsWith(@"{\rtf")) rtb_doc.Rtf = ls_text;
			else rtb_doc.Text = ls_text;
		}
	}
}
