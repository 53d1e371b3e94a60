using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>A dialog window: fixed border, centred on the screen; Escape cancels it.</summary>
	public class wpfc_w_response : wpfc_w_master
	{
		public wpfc_w_response()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
		}

		public List<n_dwobject> dwctrls = new List<n_dwobject>();

		/// <summary>The 确定/取消 buttons along the bottom, added after the dialog's body.</summary>
		protected void AddOkCancelButtons()
		{
			Button lb_ok = new Button { Text = "确定", Dock = DockStyle.Right, DialogResult = DialogResult.OK };
			Button lb_cancel = new Button { Text = "取消", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
			Panel lp_button = new Panel { Dock = DockStyle.Bottom, Height = 30 };
			lp_button.Controls.Add(lb_ok);
			lp_button.Controls.Add(lb_cancel);
			AcceptButton = lb_ok;
			CancelButton = lb_cancel;
			Controls.Add(lp_button);
		}

		/// <summary>Fills the drop-down children of the dialog's grids (as_reset "yes": again).</summary>
		public virtual void DataWindowChildLoadInfo(IForestConnection zg1, object dwo = null, string as_column = "", string as_type = "", string as_redraw = "YES", string as_reset = "no")
		{
			foreach (n_dwobject dw in dwctrls)
				foreach (var column in dw.dwColumn)
					if ((as_column == string.Empty || column.ColumnName == as_column) && dw.Describe(column.ColumnName + ".dddw.name").Trim('?', '!') != string.Empty
						&& (dw.GetChild(column.ColumnName).RowCount == 0 || as_reset == "yes"))
						dw.DataWindowChildRemoteRetrieve(zg1 ?? zg, column.ColumnName);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape)
				this.DialogResult = DialogResult.Cancel;
		}
	}
}
