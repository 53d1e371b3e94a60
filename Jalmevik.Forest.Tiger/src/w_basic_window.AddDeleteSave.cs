/*
 * Handles adding, deleting and saving for a bill window with one header grid (dw_main, usually
 * dw_1) and its child grids (dw_chi). Add and delete first pass the base checks and then the
 * uf_pur permission check. Delete changes only the grids in memory and then enables the save menu.
 * Save reads pending edits, builds one SQL script (header, then each eligible child, then an
 * operator-log entry) and runs it as a single transaction on a connection opened for the server
 * named by jquery's "organ" entry. The public ue_save() is the usual entry point: it connects,
 * freezes redraw, saves, then redraws.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using Jalmevik.Forest;
using Jalmevik;
using Sybase.DataWindow;


namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// 系统表单类,包括系统的主要表单操作方式
	/// </summary>
	public partial class w_basic_window : wpfc_w_sheet
	{
		/// <summary>
		/// 返回子窗体数据窗体的查询filter
		/// </summary>
		/// <param name="dwDetail"></param>
		/// <param name="obj">关联值,string或xdic</param> 
		/// <returns></returns>
		public virtual string GetDetailDataWindowFilter(n_dwobject dwDetail, Object obj)
		{
			// The key comes from a string or, for an xdic, from its entry for dw_main's
			// correlation column. Any other obj leaves it empty, so the filter becomes e.g.
			// "billid=''". The detail's own correlation column is preferred over dw_main's key
			// column. With column billid and key B001 the result is billid='B001'. When neither
			// column exists in the detail grid the filter is empty.
			string ls_filter = string.Empty;

			string ls_key = string.Empty;
			g.xdic dic = null;

			//dw1-dw2, dw2-dw3在此被重写
			if (obj is String)
			{
				ls_key = obj as String;
			}
			else if (obj is g.xdic)
			{
				dic = obj as g.xdic;
				if (dw_main.CorrelationKeyColumn != string.Empty
					&& dic.ContainsKey(dw_main.CorrelationKeyColumn))
					ls_key = dic.GetString(dw_main.CorrelationKeyColumn);
			}

			if (dwDetail.CorrelationKeyColumn != string.Empty
				&& dwDetail.DataWindowColumnExists(dwDetail.CorrelationKeyColumn))
			{
				ls_filter = dwDetail.CorrelationKeyColumn + "='" + ls_key + "'";
			}
			else if (dw_main.is_KeyColumn != null
					  && dwDetail.DataWindowColumnExists(dw_main.is_KeyColumn))
			{
				ls_filter = dw_main.is_KeyColumn + "='" + ls_key + "'";
			}
			return ls_filter;
		}
		public virtual object GetCorrelationData(int ai_row)
		{
			// The row argument is ignored; the current bill id is returned for every row.
			return this.is_billid;
		}
		public virtual bool CommitOperatoLog(string ls_sql)
		{
			// A null connection makes the overload below open a fresh one.
			return CommitOperatoLog(null, ls_sql);
		}

		public virtual bool CommitOperatoLog(IForestConnection zg1, string ls_sql)
		{
			string ls_connect_result = string.Empty;
			bool lb_return = false;

			string ls_localcomputer = string.Empty;
			// A missing or dropped connection is reopened here, with an empty string as the second
			// argument; failing to connect returns false before any SQL is touched.
			if (zg1 == null || !zg1.IsConnected)
			{
				lb_return = ConnectToServer(ref zg1, ls_connect_result);
				if (!lb_return) return false;
			}
			// Text without " into " (any case) is treated as a description, not SQL. Its quotes
			// and line breaks are stripped and it is stored as oprinfo in a new operator_log row,
			// e.g. "删除单据 A01" becomes an insert into operator_log. Text that contains " into " is
			// executed unchanged.
			if (ls_sql.ToLower().IndexOf(" into ") < 0)
			{
				ls_localcomputer = ls_sql.Replace("'", "").Replace("\r", "").Replace("\n", "");

				g.xdic dicTemp = new g.xdic();
				dicTemp["corpid"] = SYS.corpid;
				dicTemp["oprtime"] = DateTime.Now;
				dicTemp["oprcode"] = this.op_code;
				dicTemp["oprname"] = this.op_name;
				dicTemp["workstation"] = base_function.GetLocalComputerName();
				dicTemp["oprinfo"] = ls_localcomputer;

				ls_sql = ForestJson.to_sql(dicTemp, "operator_log", "", "", "", ";"); ;
			}

			try
			{
				// A false result keeps the connection's error text in Errmsg for the caller; a
				// thrown exception is shown in a message box instead, and both return false.
				if (!zg1.ExecuteSQLTransaction(ls_sql))
				{
					this.Errmsg = zg1.ErrorMessage;
					return false;
				}
			}
			catch (Exception we) {
				MsgBox.Show("订单生成失败:" + we.Message);
				return false;
			}
			
			return true;
		}

		public override bool ue_addtive()
		{
			//2012-09-20
			//权限判断增加
			string ls_new = string.Empty;
			bool lb_return = false;


			// The base check runs before the permission check, so a base refusal never shows the
			// permission message.
			if (!base.ue_addtive()) return false;

			lb_return = uf_pur("A", ref ls_new);
			if (!lb_return)
			{
				// A refusal with an empty message returns false silently.
				if (ls_new != string.Empty)
					MessageBox.Show(ls_new, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			return true;
		}

		public virtual bool uf_afteradd()
		{
			// Hook that returns true; nothing in this file calls it.
			return true;
		}

		public override bool ue_delete()
		{
			string ls_sql = string.Empty;
			string li_return = string.Empty;
			bool lb_return = false;
			n_dwobject dwo = null;
			int li_row = 0;
			string ls_temp = string.Empty;

			// The grid that has focus is the one deleted from; no focused grid, no current row or
			// a failed delete-status, permission or ue_CheckData(4) check each abort with false.
			dwo = GotFocusControl as n_dwobject;
			if (dwo == null) return false;
			if (!CheckDataWindowDeleteStatus(dwo.Name)) return false;

			if (dwo.il_CurrentRow <= 0) return false;

			if (!base.ue_delete()) return false;

			lb_return = uf_pur("D", ref li_return);
			if (!lb_return)
			{
				if (li_return != string.Empty)
					MessageBox.Show(li_return, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			if (!ue_CheckData(4)) return false;


			// Unbound grids (no library or object) cannot be deleted from.
			if (dwo.LibraryList == string.Empty || dwo.DataWindowObject == string.Empty) return false;

			if (dwo.Name == "dw_1" || dwo.Name == "dw_tree" || dwo.Name == "dw_3")
			{
				// Header grids ask first, and the default button is No. On Yes, every child grid
				// except dw_tree and dw_printnum is emptied; dw_1, whose rows the list shares, loses
				// only the current bill, below.
				if (MessageBox.Show("是否确定删除该票据？", "确认", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return false;
				// A collapsed (non-shared) dw_3 breaks out at once, so no child grid is emptied.
				foreach (n_dwobject d in dw_chi)
				{
					//dw_3折叠的情况下，只删除当前行
					if (dwo.Name == "dw_3" && !dwo.IsShardData) break;
					if (d.Name == "dw_tree" || d.Name == "dw_printnum") continue;
					// When dw_tree shares dw_1's data, dw_1 is left alone here.
					if (d == dw_1 && dw_tree.IsShardData) continue;
					if (d.LibraryList == string.Empty) continue;
					if (d.DataWindowObject == string.Empty) continue;
					// Only grids whose current row lies inside 1..RowCount are emptied.
					if (d.il_CurrentRow > 0 && d.il_CurrentRow <= d.RowCount)
					{
						// This can hold only when the focused grid is dw_tree; its empty
						// is_Primary is then copied from dw_1.
						if (dwo.Name == "dw_tree" && dwo.is_Primary == string.Empty)
							dwo.is_Primary = dw_1.is_Primary;
						d.SetRedrawOff();
						// Deleting from the last row backwards keeps the remaining row numbers
						// valid.
						for (int j = d.RowCount; j > 0; j--)
						{
							d.DeleteRow(j);
						}
						d.SetRedrawOn();
					}
				}
			}

			// FindRow returns the first selected row, or 0 when none is selected, which takes the
			// plain current-row branch.
			li_row = dwo.FindRow("isSelected()", 1, dwo.RowCount);
			if (li_row > 0)
			{
				DialogResult li_return1 = System.Windows.Forms.DialogResult.No;
				li_return1 = MessageBox.Show("是否删除选择行?\r\n是,删除选扣行;否,仅删除当前行!",
					"询问", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

				// Yes deletes every selected row, No deletes only the current row, and Cancel or
				// closing the box aborts with false.
				switch (li_return1)
				{
					case DialogResult.Yes:
						dwo.SetRedrawOff();
						// After a deletion the next row slides into li_row, so the search restarts
						// there. With rows 2 and 3 of 5 selected: row 2 goes, old row 3 becomes
						// row 2 and goes too, then a search of rows 2..3 finds nothing and the
						// loop ends.
						while (li_row > 0)
						{
							dwo.DeleteRow(li_row);
							// Once li_row is past the last row there is nothing left to search.
							if (li_row > dwo.RowCount) li_row = 0;
							else li_row = dwo.FindRow("isSelected()", li_row, dwo.RowCount);
						}
						dwo.SetRedrawOn();
						break;
					case DialogResult.No:
						li_row = dwo.il_CurrentRow;
						// DeleteRow(0) removes the grid's current row.
						if (dwo.RowCount > 0) dwo.DeleteRow(0);
						break;
					default:
						return false;
				}
				li_row = dwo.il_CurrentRow;
			}
			else
			{
				li_row = dwo.il_CurrentRow;
				// The current row is deleted only when it lies within the row count.
				if (dwo.RowCount > 0 && dwo.RowCount >= li_row)
				{
					/*这是未保存的更改*/
					if (dwo.Name == "dw_4" && this is w_datum_commodity_single)
					{
						// On this grid only rows typed in since the last save are removed;
						// retrieved rows stay.
						if (dwo.GetRowStatus(li_row, DataBuffer.Primary) == RowStatus.NewModified)
							dwo.DeleteRow(li_row);
					}
					else
					{
						dwo.DeleteRow(li_row);
					}
				}
			}

			// An emptied grid gets a blank row so it stays editable, and that new row becomes the
			// one to show.
			if (dwo.RowCount == 0) li_row = dwo.InsertRow(0);
			// Clamps to the last row when the deleted row was the last one.
			if (li_row > dwo.RowCount) li_row = dwo.RowCount;
			if (li_row > 0) dwo.ScrollToRow(li_row);
			if (li_row > 0 && (dwo == dw_1 || dwo.IsShardData))
			{
				// The bill now current shows its own lines; the deleted bill's lines wait aside meanwhile, for 保存.
				var ll_kept = dw_chi.Where(d => d != dw_1 && d.DeletedCount > 0).Select(d => Tuple.Create(d, d.DeletedCount, new DataStore())).ToList();
				ll_kept.ForEach(t => t.Item1.RowsMove(1, t.Item2, DataBuffer.Deleted, t.Item3, 1, DataBuffer.Deleted));
				dw_tree_RowFocusChanged(dw_tree, new RowFocusChangedEventArgs(li_row));
				ll_kept.ForEach(t => t.Item3.RowsMove(1, t.Item2, DataBuffer.Deleted, t.Item1, 1, DataBuffer.Deleted));
			}
			ue_setMenu("m_save", "enabled", "true"); // the deletion is written by 保存
			// Called on every successful delete, after the save menu is enabled.
			ue_refresh();

			return true;
		}
		public virtual void ue_DataWindowButtonClicked()
		{
			// An empty item makes the three-argument overload return at once.
			ue_DataWindowButtonClicked("");
		}
		public virtual void ue_DataWindowButtonClicked(string ls_item)
		{
			ue_DataWindowButtonClicked(ls_item, "");
		}
		/// <summary>
		/// Nothing happens unless an item is given, dw_1 has a moreitem column, the window is not
		/// in verify mode and dw_1 is not read-only.
		/// </summary>
		public virtual void ue_DataWindowButtonClicked(string ls_item, string as_filter)
		{
			//初始化选择客户
			if (ls_item == string.Empty) return;
			if (!dw_1.DataWindowColumnExists("moreitem")) return;
			if (ib_verify) return;

			string ls_moreitem = string.Empty;

			if (dw_1.Describe("DataWindow.readonly") == "yes") return;

			// A null moreitem is read as empty text.
			ls_moreitem = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");

			string ls_dw = string.Empty;

			// Only client and organ have chooser grids; any other item returns without opening a
			// window.
			switch (ls_item)
			{
				case "client":

					ls_dw = "dw_client_choose";

					break;
				case "organ":

					ls_dw = "dw_organ_choose";

					break;

				default:
					return;
			}

			// The current moreitem text goes to the chooser through Tag, and the chooser hands its
			// result back the same way.
			w_basic_choose win = new w_basic_choose();

			win.is_corpid = SYS.corpid;
			//窗口传递
			win.Tag = ls_moreitem;

			//初始化内部数据
			win.dw_1.LibraryList = is_LibraryList;
			win.dw_1.DataWindowObject = ls_dw;
			//打开窗口后返回显示值
			DialogResult li_return = win.ShowDialog();
			// Only OK writes back; cancelling leaves moreitem unchanged.
			if (li_return != DialogResult.OK) return;

			dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", win.Tag.ToString());
		}
		//在c#环境下必须将ref IForestConnection改为IForestConnection
		public bool DataWindowChildGetDataFromSQL(ref Sybase.DataWindow.DataWindowChild dwchild,
			IForestConnection zg1)
		{
			string ls_sql_where = dwchild.Describe("DataWindow.Table.Select");

			// Delegates with an empty where clause, so the child's own select runs unchanged.
			return DataWindowChildGetDataFromSQL(ref dwchild, zg1, string.Empty);
		}
		public bool DataWindowChildGetDataFromSQL(ref Sybase.DataWindow.DataWindowChild dwchild,
			IForestConnection zg1,
			string ls_sql_where)
		{
			// The child's own select statement is the base query; text shorter than 3 characters
			// counts as no query and returns false.
			string ls_sql = dwchild.Describe("DataWindow.Table.Select");

			if (ls_sql.Length < 3) return false;

			if (ls_sql_where != string.Empty)
				ls_sql = base_function.gf_add_where(ls_sql, ls_sql_where);

			// The result is imported as text. An empty result or a lone newline imports nothing
			// but still returns true.
			string result = zg1.GetSQLResult(ls_sql);
			if (result != string.Empty && result != "\n")
			{
				dwchild.ImportString(result,
					Sybase.DataWindow.FileSaveAsType.Text);
			}
			return true;
		}
		public override bool ue_save()
		{
			IForestConnection zg1 = null;

			string ls_server_name = string.Empty;
			g.xdic dic_para = null;
			// The organ server name is taken from jquery only when a main grid exists; otherwise
			// the empty name is used.
			if (dw_main != null)
				dic_para = jquery;
			if (dic_para != null
				&& dic_para.ContainsKey("organ"))
				ls_server_name = dic_para.GetString("organ");

			bool lb_isconnect = ConnectToServer(ref zg1, ls_server_name);

			// The connection's error text is shown on failure.
			if (!lb_isconnect)
			{
				MessageBox.Show("服务器连接失败:"
					+ zg1.ErrorMessage);
				return false;
			}

			return ue_save(ref zg1);

		}
		public virtual bool ue_save(ref IForestConnection zg1)
		{
			bool lb_return = false;

			//2015-11-05 hide windows flash bug!
			foreach (n_dwobject dwo in dwctrls)
			{
				if (!dwo.Visible) continue;
				if (!dwo.IsValid) continue;
				dwo.SetRedrawOff();
			}

			lb_return = ue_save(ref zg1, true);

			// Afterwards each visible, valid grid that ended up empty gets a blank row, and redraw
			// is restored whatever the save returned.
			foreach (n_dwobject dwo in dwctrls)
			{
				if (!dwo.Visible) continue;
				if (!dwo.IsValid) continue;
				if (dwo.RowCount <= 0)
					dwo.InsertRow(0);
				dwo.SetRedrawOn();
			}

			return lb_return;
		}
		public virtual bool ue_save(ref IForestConnection zg1, bool ab_refresh)
		{
			bool lb_return = true;
			string ls_server_name = string.Empty;
			string ls_filter = string.Empty;

			decimal ld_temp = 0;

			// ue_CheckData(1) is the pre-save validation; its refusal stops the save before
			// anything is read.
			if (!ue_CheckData(1)) return false;

			string ls_id = string.Empty;
			string ls_found = string.Empty;
			string ls_sql = string.Empty;
			StringBuilder ls_syntax_all = new StringBuilder();

			// The header's current row is remembered so ue_save_sucess can restore position after
			// a successful save.
			int li_row_current = dw_main.il_CurrentRow;

			if (!dw_main.AcceptText())
			{
				MsgBox.ShowWarning("数据保存失败(f)");
				return false;
			}

			// Shared-data grids must also commit their pending edits. An exception there is
			// ignored, but a false result aborts the save.
			List<n_dwobject> ldw_shared = dwctrls.FindAll(row => row != null && row.IsValid && row.IsShardData);
			foreach (n_dwobject dws in ldw_shared)
			{
				try
				{
					if (!dws.AcceptText())
					{
						MsgBox.ShowWarning("数据保存失败(f1)");
						return false;
					}
				}
				catch
				{
				}
			}

			// Header SQL is built only for a bound header that has modified or deleted rows.
			if (dw_main.LibraryList != string.Empty
				&& dw_main.DataWindowObject != string.Empty
				&& (dw_main.ModifiedCount > 0 || dw_main.DeletedCount > 0))
			{
				if (dw_main.DataWindowObjectExists("corpid"))
				{
					for (int li_cnt = 1; li_cnt <= dw_main.RowCount; li_cnt++)
					{
						if (dw_main.GetRowStatus(li_cnt, DataBuffer.Primary) == RowStatus.New) continue; // a blank row nobody typed into is not written
						if (dw_main.DataWindowColumnExists("nd"))
						{
							// A null or negative nd becomes 0, e.g. null is read as -1 and then
							// written back as 0.
							ld_temp = dw_main.IsItemNull(li_cnt, "nd") ? -1 : dw_main.GetItemDecimal(li_cnt, "nd");
							if (ld_temp < 0) dw_main.SetItemDecimal(li_cnt, "nd", 0);
						}

						//如果corpid为空则取登录信息
						string ls_corpid = dw_main.IsItemNull(li_cnt, "corpid") ? string.Empty : dw_main.GetItemString(li_cnt, "corpid");
						// A blank corpid is filled with the logged-in company.
						if (ls_corpid.Trim() == string.Empty) dw_main.SetItemString(li_cnt, "corpid", SYS.corpid);

					}
				}
				// For the header the custom SQL from GenerateCommitSQL goes before the grid's
				// generated statements; for children the order is reversed.
				ls_sql = GenerateCommitSQL(dw_main.Name);
				if (ls_sql != string.Empty) ls_syntax_all.Append(ls_sql);

				ls_syntax_all.Append(dw_main.DataWindowGenerateCommitSQL(zg1.DBMS));
			}

			//遍历其他数据表，出书单
			foreach (n_dwobject dw in dw_chi)
			{
				if (dw == null) continue;
				if (!dw.IsValid) continue;
				if (dw == dw_main) continue;
				// Query, export, print, tree, commodity-list and print-count grids are never
				// saved.
				if (dw.Name == "dw_query" || dw.Name == "dw_excel" || dw.Name == "dw_print" || dw.Name == "dw_tree" || dw.Name == "dw_commodity_list") continue;
				if (dw.Name == "dw_printnum") continue;
				// An update status of "no" or a false GetDataWindowUpdateStatus skips the grid
				// without an error.
				if (dw.is_UpdateStatus.ToLower() == "no") continue;
				if (!GetDataWindowUpdateStatus(dw))
					continue;
				if (!dw.AcceptText())
				{
					MsgBox.ShowWarning("数据保存失败(c)");
					return false;
				}

				try
				{
					ls_filter = dw.Describe("DataWindow.Table.Filter");
				}
				catch (Exception e)
				{
					g.xerr.save(new Exception("Describe Filter Error:\r\n" + this.WindowName + "\r\n" + dw.DataWindowObject + "\r\n" + e.Message), true);
				}

				ls_syntax_all.Append(dw.DataWindowGenerateCommitSQL(zg1.DBMS));
				ls_sql = GenerateCommitSQL(dw.Name);
				if (ls_sql != string.Empty) ls_syntax_all.Append(ls_sql);
			}

			// The operator-log statement is built from the script gathered so far and appended as
			// its last part.
			ls_syntax_all.Append(GenerateOperatorLogSQL(ls_syntax_all));

			// A script under 10 characters means there is nothing to save; the method still
			// refreshes and returns true.
			if (ls_syntax_all.Length < 10) goto gt_return;

			if (jquery != null
				&& jquery.ContainsKey("organ"))
				ls_server_name = jquery.GetString("organ");

			// The connection is made again with the organ server from jquery, whatever connection
			// was passed in.
			bool lb_isconnect = ConnectToServer(ref zg1, ls_server_name);

			if (!lb_isconnect)
			{
				MessageBox.Show("保存失败:服务器连接失败!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
				lb_return = false;
				goto gt_return;
			}

			try
			{
				// All statements run in one transaction, so any failure leaves the database
				// unchanged.
				if (!zg1.ExecuteSQLTransaction(ls_syntax_all.ToString()))
				{
					// When the error reports a duplicate entry on a key whose name starts with PK,
					// the duplicate codes in dw_2 are selected so the user can find them.
					if (System.Text.RegularExpressions.Regex.IsMatch(zg.ErrorMessage, "Duplicate entry '[^']+' for key 'PK[^']+'"))
					{
						FindMultipleItem(dw_2);
					}
					Exception ex = new Exception(zg.ErrorMessage + "\r\n" + ls_id);
					g.xerr.save(ex, true);
					MessageBox.Show("数据保存失败:" + zg1.ErrorMessage, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
					try
					{
						// The failed script is copied to the clipboard; a clipboard error is
						// ignored.
						Clipboard.SetData(DataFormats.Text, ls_syntax_all.ToString());
					}
					catch
					{
					}
					lb_return = false;
					goto gt_return;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("数据保存失败:" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
				lb_return = false;
				goto gt_return;
			}

			// Runs only after a successful transaction; every failure jumps past it.
			ue_save_sucess(li_row_current, false);

		gt_return:
			ue_refresh();
			return lb_return;
		}


		public virtual void FindMultipleItem(n_dwobject dwo, string as_keycolumn = "")
		{

			string ls_found = string.Empty;
			string ls_id = string.Empty;

			if (dwo.DataWindowObject == string.Empty || !dwo.IsValid) return;
			// The key column is card_face in the elvatix module and code everywhere else.
			ls_id = Jalmevik.NoName.ModuleFileName.ToLower() == "elvatix" ? "card_face" : "code";

			int li_rrow = dwo.RowCount;
			while (li_rrow > 1)
			{
				//newrow
				ls_found = dwo.IsItemNull(li_rrow, ls_id) ? string.Empty : dwo.GetItemString(li_rrow, ls_id);
				if (ls_found != string.Empty)
				{
					int li_rrow1 = 0;
					li_rrow1 = dwo.FindRow(ls_id + "='" + ls_found + "'", 1, li_rrow - 1);
					//oldrow
					if (li_rrow1 > 0)
					{
						dwo.SelectRow(li_rrow1, true);
						//newrow
						dwo.SelectRow(li_rrow, true);
					}
				}
				li_rrow -= 1;
			}
		}

		/// <summary>
		/// Single-row variant: only row ai_row of the header is passed to the generator. Child
		/// deletions are written as explicit delete statements limited to the current bill, and the
		/// child's rows 1..RowCount are written. It refuses in verify mode and does not call
		/// ue_save_sucess.
		/// </summary>
		public virtual bool ue_save(ref IForestConnection zg1, bool ab_refresh, int ai_row)
		{
			bool lb_return = true;
			string[] ls_temp;

			string ls_server_name = string.Empty;

			string ls_filter = string.Empty;

			string ls_criteria;
			string ls_sql = string.Empty;
			string ls_id = string.Empty;

			StringBuilder ls_syntax_all = new StringBuilder();

			string ls_condition = string.Empty;
			// Splitting the empty string gives one empty entry, which the loop below skips.
			ls_temp = ls_condition.Split(',');

			if (!ue_CheckData(1)) return false;

			int rl_delete_count = 0;

			string ls_update_where = string.Empty;

			int li_row_current = dw_main.il_CurrentRow;

			if (ib_verify) return false;

			if (!dw_main.AcceptText())
			{
				MsgBox.ShowWarning("数据保存失败(f)");
				return false;
			}


			if (dw_main.LibraryList != string.Empty
				&& dw_main.DataWindowObject != string.Empty
				&& (dw_main.ModifiedCount > 0 || dw_main.DeletedCount > 0))
			{
				if (dw_main.DataWindowObjectExists("corpid"))
				{
					for (int li_cnt = 1; li_cnt <= dw_main.RowCount; li_cnt++)
					{
						//如果corpid为空则取登录信息
						string ls_corpid = dw_main.IsItemNull(li_cnt, "corpid") ? string.Empty : dw_main.GetItemString(li_cnt, "corpid");
						if (ls_corpid.Trim() == string.Empty) dw_main.SetItemString(li_cnt, "corpid", SYS.corpid);

					}
				}
				ls_syntax_all.Append(dw_main.DataWindowGenerateCommitSQL(zg1.DBMS, DataBuffer.Primary, ai_row));
			}

			//遍历其他数据表，出书单
			foreach (n_dwobject dw in dw_chi)
			{
				if (dw == null) continue;
				if (!dw.IsValid) continue;
				if (dw == dw_main) continue;
				if (dw.Name == "dw_query" || dw.Name == "dw_excel" || dw.Name == "dw_print" || dw.Name == "dw_tree" || dw.Name == "dw_commodity_list") continue;
				if (dw.Name == "dw_printnum") continue;
				if (dw.is_UpdateStatus.ToLower() == "no") continue;
				if (!GetDataWindowUpdateStatus(dw)) 
					continue;
				if (!dw.AcceptText())
				{
					MsgBox.ShowWarning("数据保存失败(c)");
					return false;
				}

				try
				{
					ls_filter = dw.Describe("DataWindow.Table.Filter");
				}
				catch (Exception e)
				{
					g.xerr.save(new Exception("Describe Filter Error:\r\n"+WindowName+"\r\n"+dw.DataWindowObject+"\r\n"+e.Message), true);
				}

				//子表删除

				ls_update_where = String.Empty;

				// A child qualifies only if it has a kd column, an id column when this window's
				// Name is dw_1, or an nd column. Any other child is skipped entirely, so none of
				// its changes are written.
				if (dw.DataWindowColumnExists("kd"))
				{
					ls_update_where = "kd";
				}
				else if (Name == "dw_1" && dw.DataWindowColumnExists("id"))
				{
					ls_update_where = "id";
				}
				else if (ls_update_where == string.Empty && dw.DataWindowColumnExists("nd"))
				{
					ls_update_where = "nd";
				}

				if (ls_update_where == null || ls_update_where == string.Empty)
				{
					continue;
				}
				// A deleted row is found by the grid's key columns, as the full save finds it.
				ls_condition = string.Join(",", System.Text.RegularExpressions.Regex.Matches(dw.Describe("DataWindow.Syntax"), @"\bkey=yes name=(\w+)").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
				ls_temp = ls_condition.Split(',');
				rl_delete_count = 1;
				// Walks the deleted buffer. Rows that never reached the database (New or
				// NewModified) get no delete statement.
				while (rl_delete_count <= dw.DeletedCount)
				{
					ls_criteria = String.Empty;
					if (dw.GetRowStatus(rl_delete_count, DataBuffer.Deleted) == RowStatus.NewModified
						|| dw.GetRowStatus(rl_delete_count, DataBuffer.Deleted) == RowStatus.New)
					{
						rl_delete_count++;
						continue;
					}
					// Without an id column, ls_id keeps its earlier value, empty at first. Rows
					// whose id differs from the current bill id are skipped.
					if (dw.DataWindowColumnExists("id")) ls_id =
						dw.IsItemNull(rl_delete_count, "id", DataBuffer.Deleted, true) ? string.Empty :
						dw.GetItemString(rl_delete_count, "id", DataBuffer.Deleted, true);
					if (ls_id != is_billid)
					{
						rl_delete_count++;
						continue;
					}
					// "where 1=1" lets every key column be appended uniformly as an " and" clause.
					ls_sql = string.Format("delete from {0} where 1=1 ", dw.is_UpdateTable);
					foreach (string cri in ls_temp)
					{
						if (cri.Trim() == string.Empty)
						{
							continue;
						}
						string ls_convert = string.Empty;
						string ls_colType = dw.Describe(cri + ".coltype").ToLower();
						// The size suffix is dropped before the type is matched, e.g.
						// decimal(18,4) becomes decimal.
						if ((ls_colType).IndexOf("(") > 0) ls_colType = ls_colType.Substring(0, ls_colType.IndexOf("("));
						
						switch (ls_colType)
						{
							case "int":
							case "int32":
							case "int64":
							case "integer":
							case "number":
							case "long":
							case "bit":
							case "signle":
							case "short":
							case "shortint":
							case "ulong":
								// Integer-like keys are written without decimals, decimal keys
								// with four places, and dates or datetimes in ISO order. A null
								// key becomes the text null before TextGenerateSQL formats it for
								// the column type.
								ls_convert = dw.IsItemNull(rl_delete_count, cri, DataBuffer.Deleted, true) ? "null" : dw.GetItemDouble(rl_delete_count, cri, DataBuffer.Deleted, true).ToString("0");
								break;
							case "decimal":
							case "double":
							case "money":
							case "numeric":
								ls_convert = dw.IsItemNull(rl_delete_count, cri, DataBuffer.Deleted, true) ? "null" : dw.GetItemDouble(rl_delete_count, cri, DataBuffer.Deleted, true).ToString("0.0000");
								break;
							case "date":
								ls_convert = dw.IsItemNull(rl_delete_count, cri, DataBuffer.Deleted, true) ? "null" : dw.GetItemDate(rl_delete_count, cri, DataBuffer.Deleted, true).ToString("yyyy-MM-dd");
								break;
							case "datetime":
								ls_convert = dw.IsItemNull(rl_delete_count, cri, DataBuffer.Deleted, true) ? "null" : dw.GetItemDateTime(rl_delete_count, cri, DataBuffer.Deleted, true).ToString("yyyy-MM-dd HH:mm:ss");
								break;
							default:
								ls_convert = dw.IsItemNull(rl_delete_count, cri, DataBuffer.Deleted, true) ? "null" : dw.GetItemString(rl_delete_count, cri, DataBuffer.Deleted, true);
								break;
						}
						ls_convert = dw.TextGenerateSQL(ls_convert, ls_colType);
						string ls_la = string.Format(" and {0} = {1} ", cri, ls_convert);
						ls_criteria += ls_la;
					}
					// A grid with no key columns yields no criteria, so no delete statement is
					// written for it.
					if (ls_criteria != string.Empty)
					{
						ls_sql = ls_sql + ls_criteria + ";\n";
						ls_syntax_all.Append(ls_sql);
					}
					rl_delete_count += 1;
				}

				// Primary-buffer rows 1..RowCount of the child are written after its deletes.
				ls_syntax_all.Append(dw.DataWindowGenerateCommitSQL(zg1.DBMS, DataBuffer.Primary, 1, dw.RowCount));
			}

			ls_syntax_all.Append(GenerateOperatorLogSQL(ls_syntax_all));

			if (ls_syntax_all.Length < 10) goto gt_return;

			if (jquery != null
				&& jquery.ContainsKey("organ"))
				ls_server_name = jquery.GetString("organ");

			bool lb_isconnect = ConnectToServer(ref zg1, ls_server_name);

			if (!lb_isconnect)
			{
				MessageBox.Show("保存失败:服务器连接失败!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
				lb_return = false;
				goto gt_return;
			}

			try
			{
				if (!zg1.ExecuteSQLTransaction(ls_syntax_all.ToString()))
				{
					// The logged text holds the last statement built, not the whole script; the
					// whole script goes to the clipboard.
					Exception ex = new Exception(zg.ErrorMessage + "\r\n" + ls_sql);
					g.xerr.save(ex, true);
					MessageBox.Show("数据保存失败:" + zg1.ErrorMessage, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
					try
					{
						Clipboard.SetData(DataFormats.Text, ls_syntax_all.ToString());
					}
					catch
					{
					}
					lb_return = false;
					goto gt_return;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("数据保存失败:" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
				lb_return = false;
				goto gt_return;
			}

		gt_return:
			ue_refresh();
			return lb_return;
		}

		public virtual bool GetDataWindowUpdateStatus(n_dwobject dwo)
		{
			// Returning false makes both save paths skip the grid silently; here every grid
			// qualifies.
			return true;
		}
	}
}
