// The spreadsheet import dialog: the file in Tag opened on the left, its rows converted into the grid on the right (转换), handed back on confirm (导入).
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraSpreadsheet;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_spceditor : w_base_component
	{
		public override void SetFormLayout()
		{
			Button lb_convert = new Button { Text = "转换", Dock = DockStyle.Right };
			Button lb_import = new Button { Text = "导入", Dock = DockStyle.Right };
			Panel lp_button = new Panel { Dock = DockStyle.Bottom, Height = 30 };
			lb_convert.Click += (s, e) => Pagesetupbutton_Click(s, e);
			lb_import.Click += (s, e) => Printbutton_Click(s, e);
			lp_button.Controls.Add(lb_import);
			lp_button.Controls.Add(lb_convert);
			spc = spc ?? new SpreadsheetControl();
			spc.Dock = DockStyle.Fill;
			splitContainer1.Visible = true;
			splitContainer1.Panel1.Controls.Add(spc);
			Controls.Add(splitContainer1);
			Controls.Add(lp_button);
			if (Tag is string && System.IO.File.Exists(Tag as string)) spc.LoadDocument(Tag as string);
		}

		protected virtual void Pagesetupbutton_Click(object sender, EventArgs e)
		{
		}

		protected virtual void Printbutton_Click(object sender, EventArgs e)
		{
		}

		/// <summary>The import columns of the grid on the right (the pay records): each column's title names it.</summary>
		public virtual xdic GetPayRecordImportConfig()
		{
			xdic lx_config = new xdic();
			n_dwobject dw = splitContainer1.Panel2.Controls.OfType<n_dwobject>().FirstOrDefault();
			foreach (var column in dw?.dwColumn ?? new System.Collections.Generic.List<DataWindowColumn>())
				if (column.ColTitle != string.Empty) lx_config[column.ColTitle] = column.ColumnName;
			return lx_config;
		}
	}
}
