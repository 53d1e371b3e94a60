// A register's settings (posetup items); posid "public" gives sourceid's settings to every register of poslist.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Jalmevik;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
	public class w_pos_config : wpfc_w_response
	{
		public string corpid = string.Empty;
		public string posid = string.Empty;
		public string sourceid = string.Empty;
		public List<g.xdic> poslist = null;
		public n_dwobject dw_1 = new n_dwobject { Name = "dw_1", Dock = DockStyle.Fill };

		public w_pos_config()
		{
			this.Size = new Size(520, 460);
			Controls.Add(dw_1);
			AddOkCancelButtons();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.Text = posid == "public" ? "收银机通用信息设置(来源:" + sourceid + ")" : "收银机信息设置[" + posid + "]";
			dw_1.LibraryList = is_LibraryList;
			dw_1.DataWindowObject = "dw_pos_config";
			dw_1.ImportJson(zg.GetSQLJSon("select item,value from posetup where posid=" + base_function.AddToSQLString(posid == "public" ? sourceid : posid) + " order by item"));
			// The blank last row takes a new item.
			dw_1.InsertRow(0);
		}

		/// <summary>One register: its items become the grid's. Shared: the grid's items are written to each register, their other items kept.</summary>
		public bool ue_save()
		{
			dw_1.AcceptText();
			List<g.xdic> lt_items = dw_1.ExportJson(1, dw_1.RowCount).FindAll(row => row.GetString("item") != string.Empty);
			List<string> lt_posids = posid == "public" ? poslist.Select(row => row.GetString("posid")).ToList() : new List<string> { posid };
			string ls_sql = posid == "public" ? string.Empty : "delete from posetup where posid=" + base_function.AddToSQLString(posid) + ";";
			ls_sql += lt_posids.SelectMany(ls_posid => lt_items.Select(row => new g.xdic("posid", ls_posid, "item", row.GetString("item"), "value", row.GetString("value"))))
				.ToList().to_sql("posetup", "replace", "posid,item,value");
			if (!zg.ExecuteSQLTransaction(ls_sql))
			{
				MsgBox.ShowError("保存失败:" + zg.ErrorMessage);
				return false;
			}
			return true;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (this.DialogResult == DialogResult.OK && !ue_save()) e.Cancel = true;
		}
	}
}
