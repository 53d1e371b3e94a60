// A register of the POS list added (js null) or edited: its number, remark, store server, address and kind, saved to poslist.
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalmevik;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
	public class w_pos_add : wpfc_w_response
	{
		/// <summary>
		/// Null means a new register is being added. Otherwise its posid selects the row loaded for
		/// editing and keys the update.
		/// </summary>
		public g.xdic js = null;
		public string CorpID = string.Empty;
		public n_dwobject dw_1 = new n_dwobject { Name = "dw_1", Dock = DockStyle.Fill };

		/// <summary>
		/// Exposes the form's connection under another name, and reading or writing it goes
		/// straight to zg.
		/// </summary>
		public IForestConnection cp
		{
			get { return zg; }
			set { zg = value; }
		}

		public w_pos_add()
		{
			this.Text = "收银机信息";
			this.Size = new Size(420, 300);
			Controls.Add(dw_1);
			AddOkCancelButtons();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			dw_1.LibraryList = is_LibraryList;
			dw_1.DataWindowObject = "dw_pos_add";
			if (js == null)
			{
				// A new register starts as one blank row with type maxpos and the current organ
				// code as its server, so these defaults are saved unless changed.
				dw_1.InsertRow(0);
				dw_1.SetItemString(1, "type", "maxpos");
				dw_1.SetItemString(1, "serverid", SYS.organ_code);
				return;
			}
			dw_1.ImportJson(zg.GetSQLJSon("select posid,remark,serverid,ipaddress,type from poslist where posid=" + base_function.AddToSQLString(js.GetString("posid"))));
			// The number is locked when editing because the update locates the row by posid.
			dw_1.Modify("posid.protect=1");
		}

		/// <summary>Writes the register: a new number must be free; an edit keeps its number and the register's state.</summary>
		public bool ue_save()
		{
			dw_1.AcceptText();
			g.xdic ld_row = dw_1.ExportJson(1, 1)[0];
			string ls_posid = ld_row.GetString("posid");
			if (ls_posid == string.Empty)
			{
				MsgBox.ShowError("收银机号不能为空!");
				return false;
			}
			// Only a new register is checked for a taken number, since an edit cannot change it.
			if (js == null && zg.GetString("select count(*) from poslist where posid=" + base_function.AddToSQLString(ls_posid)) != "0")
			{
				MsgBox.ShowError("收银机号" + ls_posid + "已存在!");
				return false;
			}
			ld_row["corpid"] = CorpID;
			// The insert also writes corpid, while the update lists only the four editable columns
			// and leaves corpid as stored.
			string ls_sql = js == null ? ld_row.to_sql("poslist", string.Empty, "corpid,posid,remark,serverid,ipaddress,type")
				: ForestJson.to_updatesql(ld_row, "poslist", "posid", "remark,serverid,ipaddress,type");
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
			// A failed save cancels the close, so after OK the dialog stays open with the user's
			// input.
			if (this.DialogResult == DialogResult.OK && !ue_save()) e.Cancel = true;
		}
	}
}
