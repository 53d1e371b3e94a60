/*
 * Lists the stores in a two-column view keyed by store code. OK, a double-click or Enter copies
 * the selected key into CurrentOrgan and closes with OK. The exit button or Escape closes with
 * Cancel. The caller fills the list through GetDataWindowData before showing the form, and reads
 * ai_rows or the return value to learn how many stores were found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// The store choice before login: the stores of this branch (system_config MS), less those
	/// not named in [Main] DisplayOrgan when it is set; the chosen one is CurrentOrgan.
	/// </summary>
	public class w_sys_account : Form
	{
		/// <summary>
		/// Empty until a row is chosen, or until a read finds only one store; it holds an organ
		/// code.
		/// </summary>
		public string CurrentOrgan = string.Empty;
		public string DisplayOrgan = string.Empty;
		public Jalmevik.OptionCarry Options = null;
		public List<xdic> list = new List<xdic>();
		public int ai_rows = 0;
		private ListView lv_organ = new ListView();
		private Button cb_ok = new Button();
		private Button cb_cancel = new Button();

		public w_sys_account()
		{
			this.Text = "选择门店";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ClientSize = new Size(420, 320);
			lv_organ.SetBounds(12, 12, 396, 256);
			lv_organ.View = View.Details;
			lv_organ.FullRowSelect = true;
			lv_organ.MultiSelect = false;
			lv_organ.HideSelection = false;
			lv_organ.Columns.Add("编码", 100);
			lv_organ.Columns.Add("门店名称", 270);
			lv_organ.DoubleClick += (s, e) => cb_ok.PerformClick();
			cb_ok.SetBounds(212, 280, 94, 28);
			cb_ok.Text = "确定";
			cb_ok.Click += (s, e) =>
			{
				// With nothing selected OK is ignored and the dialog stays open.
				if (lv_organ.SelectedItems.Count == 0)
					return;
				// The item's Name is the organ code given when the item was added below.
				CurrentOrgan = lv_organ.SelectedItems[0].Name;
				this.DialogResult = DialogResult.OK;
			};
			cb_cancel.SetBounds(314, 280, 94, 28);
			cb_cancel.Text = "退出";
			cb_cancel.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] { lv_organ, cb_ok, cb_cancel });
			this.AcceptButton = cb_ok;
			this.CancelButton = cb_cancel;
		}

		/// <summary>Reads the stores (as_filter: an extra SQL condition); with one store it is taken as CurrentOrgan.</summary>
		public int GetDataWindowData(string as_filter)
		{
			string ls_sql = @"select code as organ,branch_id as organ_code,name,ifnull(centerid,'') as centerid1,nature from sys_organ
				where branch_id=(select message from system_config where code='MS')";
			// as_filter is joined to the branch condition through gf_add_where before the order by
			// code is appended.
			list = Program.zg.GetSQLJSon(base_function.gf_add_where(ls_sql, as_filter) + " order by code") as List<xdic>;
			if (DisplayOrgan != string.Empty)
				list = list.FindAll(row => ("," + DisplayOrgan + ",").IndexOf("," + row.GetString("organ") + ",") >= 0);
			ai_rows = list.Count;
			if (ai_rows == 1)
				CurrentOrgan = list[0].GetString("organ");
			// Each read also copies the connection's corp ID into the system settings.
			Program.SYS.corpid = Program.zg.CorpID;
			lv_organ.Items.Clear();
			foreach (xdic row in list)
			{
				ListViewItem item = lv_organ.Items.Add(row.GetString("organ"), row.GetString("organ"), -1);
				item.SubItems.Add(row.GetString("name"));
				// A preset CurrentOrgan, or the only store, comes up already highlighted.
				item.Selected = row.GetString("organ") == CurrentOrgan;
			}
			return ai_rows;
		}
	}
}
