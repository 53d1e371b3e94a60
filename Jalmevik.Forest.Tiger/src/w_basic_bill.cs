// The bill sheet: a bill number from the server on add, head (dw_1) and lines (dw_2) saved together, verify and cancel through the bill's procedures, opened again by its id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_bill : w_basic_zgdatum
	{
		public w_basic_bill()
		{
			is_keycolumn = "id";
			is_MenuItems = "m_new,m_delete,m_save,m_verify,m_cancel,m_query,m_print,m_close";
			dw_3.AutoSize = true; // the foot under the lines (制单人, 审核人, dates) as high as its titles and row
		}

		/// <summary>The store servers' settings by corp id, from the ini section of each (MisType: the kind of store system; the program's own by default).</summary>
		public xdic ShopExInfo
		{
			get
			{
				xdic ld_info = new xdic();
				foreach (string ls_corpid in (Program.Options?.Sections ?? new List<string>()).Concat(new[] { SYS.corpid }))
					ld_info[ls_corpid] = new xdic("MisType", Program.Options?.GetString(ls_corpid, "MisType", "jalmevik") ?? "jalmevik");
				return ld_info;
			}
		}

		/// <summary>The control a new bill puts the focus in (none: the head).</summary>
		public Control DefaultControl = null;

		/// <summary>The business day a new bill takes.</summary>
		public virtual DateTime GetDefaultBusdate()
		{
			return DateTime.Today;
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();
			if (dw_2.is_FindStr == string.Empty) dw_2.is_FindStr = "isnull(code) or code=''";
			if (dw_2.is_Primary == string.Empty) dw_2.is_Primary = "code";
			dw_2.is_FathColumns = "id";
			dw_2.is_UnionColumn = "id";
			dw_2.CorrelationKeyColumn = "id";
		}

		/// <summary>The foot under the lines (dw_3) shows the head's rows, as the list does; RetrieveDetail and ue_addtive keep it on the current bill.</summary>
		public override void ue_sharedata()
		{
			base.ue_sharedata();
			if (dw_3.IsValid) dw_1.ShareData(dw_3);
			dw_3.IsShardData = dw_3.IsValid;
		}

		/// <summary>The bills an opener hands over (their heads, as 要货处理 makes them) are listed.</summary>
		public override void LoadDataWindowData(object obj1)
		{
			if (obj1 is List<xdic> ll_bills && ll_bills.Count > 0)
				ue_query(string.Format(" and {0}.id in ('{1}') ", FathTable, string.Join("','", ll_bills.Select(r => r.GetString("id").Replace("'", "''")))), null, true);
			else
				base.LoadDataWindowData(obj1);
		}

		/// <summary>A bill with a 复核 procedure offers 复核 on the right-click menu of its lines (a window that sets its own menu keeps it).</summary>
		public override void SetDataObject(Control c)
		{
			if (c == this && is_treasurer_proc != string.Empty && is_treasurer_proc != "none" && dw_2.RightMenu == string.Empty) dw_2.RightMenu = "复核";
			base.SetDataObject(c);
		}

		/// <summary>A verified bill is read-only; at a branch a bill is the branch's own work (the windows of the centre's data keep their own rule).</summary>
		public override bool GetReadOnly()
		{
			return ib_verify;
		}

		/// <summary>The current bill: its id and whether it is verified.</summary>
		public override void RetrieveDetail(object obj1)
		{
			is_billid = obj1 as string ?? string.Empty;
			int li_row = dw_1.il_CurrentRow;
			if (dw_3.IsShardData && li_row > 0) dw_3.ScrollToRow(li_row);
			ib_verify = li_row > 0 && dw_1.DataWindowColumnExists("verifier") && !dw_1.IsItemNull(li_row, "verifier") && dw_1.GetItemString(li_row, "verifier") != string.Empty;
			base.RetrieveDetail(obj1);
			ue_setMenu("m_verify", "enabled", ib_verify ? "false" : "true");
			ue_setMenu("m_cancel", "enabled", ib_verify ? "true" : "false");
		}

		#region 新增
		/// <summary>A new bill: its number from the server (bill code, title prefix), the store, the day and the maker.</summary>
		public override bool ue_addtive()
		{
			ib_verify = false;
			if (!base.ue_addtive()) return false;
			string ls_id = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
			if (ls_id == string.Empty)
			{
				MsgBox.ShowError("获取单据号失败:" + zg.ErrorMessage);
				return false;
			}
			int li_row = dw_1.il_CurrentRow;
			if (dw_3.IsShardData) dw_3.ScrollToRow(li_row);
			dw_1.SetItem(li_row, "id", ls_id);
			foreach (string ls_col in new[] { "organ", "organ_code" })
				if (dw_1.DataWindowColumnExists(ls_col) && dw_1.IsItemNull(li_row, ls_col)) dw_1.SetItem(li_row, ls_col, SYS.organ_code);
			if (dw_1.DataWindowColumnExists("busdate")) dw_1.SetItem(li_row, "busdate", GetDefaultBusdate());
			if (dw_1.DataWindowColumnExists("bill_type") && is_bill_type != string.Empty) dw_1.SetItem(li_row, "bill_type", is_bill_type);
			is_billid = ls_id;
			ue_setMenu("m_verify", "enabled", "true"); // the new bill is not verified, as RetrieveDetail shows a bill
			ue_setMenu("m_cancel", "enabled", "false");
			if (!BillRetrieved.Contains(ls_id)) BillRetrieved.Add(ls_id);
			if (dw_2.IsValid) dw_2.InsertRow(0);
			return true;
		}
		#endregion

		#region 审核
		/// <summary>Saves, checks (state 2) and runs the verify procedure (corpid, id, operator); the head then shows the verifier. With the window's option 单据自动复核 (AutoTre) the bill is then 复核ed.</summary>
		public override bool ue_verify()
		{
			if (!RunBillProc("V", is_verify_proc, "审核")) return false;
			if (is_treasurer_proc != string.Empty && is_treasurer_proc != "none" && GetWindowConfig("AutoTre", "message", "NO") == "YES") ue_treasurer("");
			return true;
		}

		/// <summary>A bill is not verified before its business day.</summary>
		public virtual bool ue_busdate_check()
		{
			int li_row = dw_1.il_CurrentRow;
			if (li_row < 1 || !dw_1.DataWindowColumnExists("busdate") || dw_1.IsItemNull(li_row, "busdate") || dw_1.GetItemDateTime(li_row, "busdate").Date <= DateTime.Today) return true;
			MsgBox.ShowError("业务日期晚于今天,单据不能审核!");
			return false;
		}

		/// <summary>After a bill's procedure ran (as_type "verify" ...); sheets that keep more state refresh it here.</summary>
		public virtual void ue_dataproc_end(string as_type)
		{
		}

		/// <summary>Takes a verified bill back (state 4 check, cancel procedure).</summary>
		public override bool ue_cancel()
		{
			return RunBillProc("Q", is_cancel_proc, "取消审核");
		}

		/// <summary>Posts (复核) a verified bill through the bill's treasurer procedure (state 6 check).</summary>
		public override bool ue_treasurer(string as_type)
		{
			return RunBillProc("T", is_treasurer_proc, "复核");
		}

		bool RunBillProc(string as_pur, string as_proc, string as_title)
		{
			string ls_err = string.Empty;
			if (is_billid == string.Empty)
			{
				MsgBox.ShowError("请先新增或选择单据!");
				return false;
			}
			if (as_proc == string.Empty || as_proc == "none")
			{
				MsgBox.ShowError("此模块无" + as_title + "功能!");
				return false;
			}
			if (as_pur == "V" == ib_verify)
			{
				MsgBox.ShowError(ib_verify ? "单据已经审核!" : "单据还未审核!");
				return false;
			}
			if (!uf_pur(as_pur, ref ls_err))
			{
				MsgBox.ShowError(ls_err);
				return false;
			}
			if (as_pur == "V" && !ue_save()) return false;
			if (!ue_CheckData(as_pur == "V" ? 2 : as_pur == "T" ? 6 : 4)) return false;
			zg.GetProcResult(as_proc, new xdic(new object[] { "corpid", SYS.corpid, "id", is_billid, "operator", op_name }));
			if (zg.IsCompleted != 1)
			{
				MsgBox.ShowError(as_title + "失败:" + zg.ErrorMessage);
				return false;
			}
			int li_row = dw_1.il_CurrentRow;
			List<xdic> list = zg.GetSQLJSon(string.Format("select * from {0} where id='{1}'", FathTable, is_billid.Replace("'", "''"))) as List<xdic>;
			if (list != null && list.Count > 0)
			{
				foreach (var kv in list[0])
					if (dw_1.DataWindowColumnExists(kv.Key)) dw_1.SetItem(li_row, kv.Key, kv.Value);
				dw_1.SetRowStatus(li_row, DataBuffer.Primary, RowStatus.NotModified);
			}
			RetrieveDetail(is_billid);
			SetControlStyle(null); // a verified bill is read-only, one taken back is open again, as a bill chosen in the list
			return true;
		}
		#endregion

	}
}
