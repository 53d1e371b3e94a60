// The operator-rights sheet: the operators (dw_1) beside the rights of the chosen one (purinfo); saving writes the operators, the sheet's other lists and every loaded operator's rights.
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_pur : w_base_component
	{
		public w_basic_purinfo purinfo = new w_basic_purinfo();
		public n_dwobject dw_3 = new n_dwobject { Name = "dw_3" };
		public string branch_id => Program.branch_id;

		public w_basic_pur()
		{
			dw_1 = new n_dwobject { Name = "dw_1", Dock = DockStyle.Fill };
			panel2.Dock = DockStyle.Left;
			panel2.Width = 420;
			dw_1.RowFocusChanged += (s, e) => dw_1_RowFocusChanged(s, e);
			dw_1.ItemChanged += (s, e) => dw_1_ItemChanged(s, e);
			// A tick in the rights enables 保存 again, as a change in the list does.
			purinfo.dw_pur.ItemChanged += (s, e) => ue_setMenu("m_save", "enabled", "true");
			is_MenuItems = "m_new,m_delete,m_save,m_print,m_close";
			// Wide enough for the list and the rights: a docked child form of negative width brings Mono down.
			Size = new System.Drawing.Size(1000, 600);
		}

		public override void SetFormLayout()
		{
			panel2.Controls.Add(dw_1);
			Controls.Add(purinfo);
			Controls.Add(panel2);
			Controls.Add(panel1);
			purinfo.Show();
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();
			dw_main = dw_1;
			is_main_dw = "dw_1";
			dw_1.LibraryList = is_LibraryList;
			dw_3.LibraryList = is_LibraryList;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			dw_1.SetRedrawOff();
			dw_1.Reset();
			dw_1.ImportJson(zg.GetSQLJSon(dw_1.is_sql));
			dw_1.ResetUpdateStatus();
			dw_1.SetRedrawOn();
			if (dw_1.RowCount > 0) dw_1_RowFocusChanged(dw_1, new Sybase.DataWindow.RowFocusChangedEventArgs(1));
		}

		/// <summary>新增: a new row in the list, at its code.</summary>
		public override bool ue_addtive()
		{
			if (!base.ue_addtive()) return false;
			int ll_row = dw_1.InsertRow(0);
			dw_1.ScrollToRow(ll_row);
			dw_1.SetColumn("code");
			return true;
		}

		public override void dw_1_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
		{
			// A row without a code yet (新增) has no rights to show.
			if (e.RowNumber <= 0 || e.RowNumber > dw_1.RowCount || !dw_1.DataWindowColumnExists("code") || string.IsNullOrEmpty(dw_1.GetItemString(e.RowNumber, "code"))) return;
			purinfo.LoadOperatorPur(dw_1.GetItemString(e.RowNumber, "code"), SYS.organ_code);
		}

		// Copies the rights of one operator to another; the subclasses write their own table.
		public virtual void ue_inherit_pur(string ls_source, string ls_target)
		{
		}

		public override bool ue_save()
		{
			StringBuilder lsb_sql = new StringBuilder();
			dw_1.AcceptText();
			purinfo.SyncCurrent();
			List<n_dwobject> ldw_lists = new List<n_dwobject> { dw_1 };
			ldw_lists.AddRange(dw_chi.FindAll(dw => dw != dw_1 && dw.IsValid)); // the sheet's other lists (the operators of 操作员组)
			foreach (n_dwobject dw in ldw_lists)
			{
				dw.AcceptText();
				// A new row without a corpid takes the signed-in company's, as the main grid's save does.
				for (int li_row = 1; dw.DataWindowColumnExists("corpid") && li_row <= dw.RowCount; li_row++)
					if (dw.GetRowStatus(li_row, Sybase.DataWindow.DataBuffer.Primary) == Sybase.DataWindow.RowStatus.NewModified && string.IsNullOrEmpty(dw.GetItemString(li_row, "corpid"))) dw.SetItem(li_row, "corpid", SYS.corpid);
				lsb_sql.Append(dw.DataWindowGenerateCommitSQL());
			}
			foreach (xdic item in purinfo.list)
			{
				lsb_sql.AppendFormat("delete from operator_pur where appname='{0}' and type='权限' and organ='{1}' and operator='{2}';",
					purinfo.Appname.Replace("'", "''"), item.GetString("organ").Replace("'", "''"), item.GetString("operator").Replace("'", "''"));
				List<xdic> rows = w_basic_purinfo.Leaves(item).ConvertAll(leaf => new xdic("appname", purinfo.Appname, "type", "权限", "corpid", SYS.corpid, "organ", item["organ"],
					"operator", item["operator"], "subapp_id", leaf["subapp_id"], "sub_name", leaf["sub_name"], "funct", leaf["funct"], "state", leaf["state"]));
				lsb_sql.Append(ForestJson.to_sql(rows, "operator_pur", "replace", "appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state"));
			}
			if (!zg.ExecuteSQLTransaction(lsb_sql.ToString()))
			{
				MsgBox.ShowError("数据保存失败:" + zg.ErrorMessage);
				return false;
			}
			ldw_lists.ForEach(dw => dw.ResetUpdateStatus());
			purinfo.dw_pur.ResetUpdateStatus();
			ue_setMenu("m_save", "enabled", "false");
			return true;
		}
	}
}
