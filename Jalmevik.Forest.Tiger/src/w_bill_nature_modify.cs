/*
 * Drives a bill that changes the nature of commodities for a supplier's contract, held in an
 * adjust_fath header and adjust_chi lines. Initialization names the bill, its approve procedures
 * and tables, and loads four DataWindows, with the tree and footer sharing the header's rows.
 * Focusing a header row reads the supplier's trading mode, keeps it in is_jyfs and relabels the
 * lines' cost column. Editing a line's target nature is allowed only when the target's
 * trading-mode group equals the contract's group. Commodities copied into lines start with both
 * source and target nature set to their current nature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	class w_bill_nature_modify:w_bill_datum_provider
	{
		/// <summary>
		/// Trading mode of the current supplier: dw_1_RowFocusChanged stores the raw value read
		/// from the provider table, while the item_target check in dw_2_ItemChanged overwrites it
		/// with the grouped value 自营 or 联营.
		/// </summary>
		public string is_jyfs = string.Empty;

		public w_bill_nature_modify()
		{
			// Two settings for this window, a ProviderPrice checkbox defaulting to YES and a
			// free-text remark; the appconfig entry for ClassName must already be an xdic, since
			// the indexer is applied to the cast result.
			List<xdic> layout = new List<xdic>() {
				//供应商产品目录
				new xdic("code","ProviderPrice","title","供应商产品目录","type","checkbox","text","添加供应商产品目录","value","添加供应商产品目录\tYES/添加供应商产品目录\tNO","default","YES","tips","默认自动添加供应商产品目录,取消后不自动添加供应商产品目录!"),
				//备注
				new xdic("code","remark","title","备注","type","text","value","","default",""),
			};

			(appconfig[ClassName] as xdic)["ApplicationConfig"] = layout;

			CheckProviderPrice = false;
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			// The panel holds two buttons, is docked in the right-hand pane and is brought to the
			// front so it sits over the controls already there.
			Panel mbp = CreateHButtonPanel("检索商品,批量设置", 3);
			this.splitContainer1.Panel2.Controls.Add(mbp);
			mbp.BringToFront();
			mbp.Location = new Point(10, 25);
		}

		public override void ue_initializtion()
		{
			// is_bill_code has to be set before the title line, because the configured message is
			// looked up by this code.
			is_bill_code = "bill_048";
			is_bill_type = "商品性质变更单";
			// Title prefix is the store code after its first two characters plus the first two
			// characters of the configured message; a too short store code throws.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

			is_verify_proc = "up_nature_modify_verify";
			is_treasurer_proc = "up_nature_modify_treasurer";

			// Tables, procedures and the query window are set before base.ue_initializtion runs,
			// so anything it reads from these fields already holds this bill's values.
			DSTable = "adjust_fath";
			FathTable = "adjust_fath";
			DetailTable = "adjust_chi";

			is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();

			dw_1.DataWindowObject = "dw_bill_nature_modify_fath";
			dw_2.DataWindowObject = "dw_bill_nature_modify_chi";
			dw_3.DataWindowObject = "dw_bill_adjust_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_adjust_fath_tree";

			// The tree and footer show the header's own rows, so the empty row inserted next
			// appears in all three.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);

			dw_1.InsertRow(0);

			// A branch under a center whose inherit setting is non-zero loses the new, save,
			// delete, verify and cancel menu items.
			int inherit = CenterID != string.Empty ? NotCenterBranchInherit : 0;
			if (inherit != 0)
				RemoveMenuItems += ",m_new,m_save,m_delete,m_verify,m_cancel,";
		}
			
		public override bool ue_addtive()
		{
			if (!base.ue_addtive())
				return false;

			if (CenterID != string.Empty)
			{
				// For a branch under a center, a new bill's store defaults to the login store.
				dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
			}
			return true;
		}

		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_organ = string.Empty;
			string ls_contractid = string.Empty;
			string ls_provider = string.Empty;
			string ls_id = string.Empty;
			DataWindowChild dwc = null;
			int ll_find = 0;

			string ls_jyfs = string.Empty;
			bool lb_update = false;
			string ls_newitem = string.Empty;
			string ls_contract = string.Empty;
			string ls_provider_code = string.Empty;
			string ls_sql = string.Empty;

			// An edit is rejected until a header row exists with a bill id, supplier, store and
			// contract, checked in that order, so only the first missing one is reported.
			if (dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
			ls_contractid = dw_1.IsItemNull(dw_1.il_CurrentRow, "contractid") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "contractid");
			ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			if (ls_provider == string.Empty)
			{
				MessageBox.Show("请先输入供应商!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			if (ls_organ == string.Empty)
			{
				MessageBox.Show("请先设置调整门店!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			if (ls_contractid == string.Empty)
			{
				MessageBox.Show("请先设置供应商合同!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			switch (e.ColumnName)
			{
				// Example: a contract with jyfs 代销 falls into 自营; a target nature whose jyfs is 联营
				// falls into 联营; the groups differ, so the edit is rejected.
				case "item_target":
					dwc = dw_1.GetChild("contractid");
					ll_find = dwc.FindRow("id='" + ls_contractid + "'", 1, dwc.RowCount);
					if (ll_find <= 0)
					{
						e.Action = ItemChangedAction.Reject;
						MsgBox.Show("未找到对应的供应商");
						return;
					}
					// The contract's trading mode becomes one of two groups: distribution,
					// consignment and self-run count as self-run, everything else as joint operation.
					is_jyfs = dwc.IsItemNull(ll_find, "jyfs") ? string.Empty : dwc.GetItemString(ll_find, "jyfs");
					if (is_jyfs == "经销" || is_jyfs == "代销" || is_jyfs == "自营")
						is_jyfs = "自营";
					else
						is_jyfs = "联营";

					dwc = dw_2.GetChild("item_target");
					ll_find = dwc.FindRow("code='" + e.Data + "'", 1, dwc.RowCount);
					if (ll_find <= 0)
					{
						// A target code missing from the dropdown is accepted without the group
						// check and without ue_refresh.
						return;
					}
					ls_jyfs = dwc.IsItemNull(ll_find, "jyfs") ? string.Empty : dwc.GetItemString(ll_find, "jyfs");
					if (ls_jyfs == "经销" || ls_jyfs == "代销" || ls_jyfs == "自营")
						ls_jyfs = "自营";
					else
						ls_jyfs = "联营";
					if (ls_jyfs != is_jyfs)
					{
						MsgBox.ShowError("当前供应商不允许更改为" + e.Data);
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;
				default:
					base.dw_2_ItemChanged(sender, e);
					break;
			}
			// Runs for accepted item_target edits and after the base handler for every other
			// column.
			ue_refresh();
		}

		public override void ue_DataWindowButtonClicked()
		{
			ue_DataWindowButtonClicked("organ");
		}

		/// <summary>
		/// With no row or no supplier, ls_jyfs stays empty and the column is labelled 供应商报价; only
		/// an exact 联营 from the provider table, after line breaks are removed, switches it to 商品扣率.
		/// </summary>
		public override void dw_1_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{
			string ls_provider = string.Empty;
			string ls_jyfs = string.Empty;
			string ls_sql = string.Empty;
			string ls_color = string.Empty;

			base.dw_1_RowFocusChanged(sender, e);

			if (dw_1.RowCount > 0 && e.RowNumber > 0)
			{
				ls_provider = dw_1.IsItemNull(e.RowNumber, "provider") ? string.Empty : dw_1.GetItemString(e.RowNumber, "provider");
			}
			if (ls_provider != string.Empty)
			{
				ls_jyfs = zg.GetSQLResult("select jyfs from provider where code='" + ls_provider.Replace("'", "''") + "'").Replace("\r\n", "").Replace("\n", "");
			}

			ls_color = dw_2.Describe("costprice_t.text");
			// Redraw is off while the label is modified, so the grid repaints only once.
			dw_2.SetRedrawOff();
			//保存供应商是否联营变量
			is_jyfs = ls_jyfs;
			if (ls_jyfs == "联营")
			{
				dw_2.Modify("cost_new_t.text='商品扣率'");
			}
			else
			{
				dw_2.Modify("cost_new_t.text='供应商报价'");
			}
			dw_2.SetRedrawOn();
		}

		public override xdic NewRequestJson(string as_type = "", xdic js = null)
		{
			// The js argument is replaced by the base's request, which then gets supplier and
			// department control turned off and its supplier and contract cleared.
			js = base.NewRequestJson(as_type);
			js["provider_ctrl"] = "NO";
			js["depart_ctrl"] = "NO";

			js["provider"] = "";
			js["contractid"] = "";
			return js;
		}

		public override bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, n_dwobject dw_source, int ai_current_row, bool ab_refresh = true, string as_dropcolumn = "")
		{
			string ls_value = string.Empty;
			bool lb_change = false;

			string ls_nature = "nature";
			string ls_live = string.Empty;

			// If the base copy reports no change, nothing else is written; otherwise the source
			// row's nature becomes item_source of row ai_row in dw_2.
			lb_change = base.SetDataWindowCommodityInfo(dw_target, ai_row, dw_source, ai_current_row, ab_refresh, as_dropcolumn);
			if (!lb_change)
				return false;

			ls_live = dw_source.IsItemNull(ai_current_row, ls_nature) ? string.Empty : dw_source.GetItemString(ai_current_row, ls_nature);
			dw_2.SetItemString(ai_row, "item_source", ls_live);

			return true;
		}

		public override bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, object obj, bool ab_refresh = true, string as_dropcolumn = "")
		{
			object[] objs = null;
			// The input is turned into an array, so a single xdic becomes a one-element array; any
			// other type leaves objs null, the loop throws inside the try, and the error is
			// logged, shown and reported as false.
			if (obj is xdic)
			{
				objs = new object[] { obj };
			}
			else if (obj is object[])
			{
				objs = obj as object[];
			}
			else if (obj is IList<object>)
			{
				objs = (obj as IList<object>).ToArray();
			}

			try
			{
				foreach (xdic obu in objs)
				{
					if (obu == null)
					{
						continue;
					}

					// Source and target nature both start as the commodity's current nature, so a
					// line shows no change until item_target is edited.
					obu["item_source"] = obu["nature"];
					obu["item_target"] = obu["nature"];
				}

				return base.SetDataWindowCommodityInfo(dw_target, ai_row, objs, ab_refresh, as_dropcolumn);
			}
			catch (Exception e)
			{
				xerr.save(e, true);
				MsgBox.ShowError(e.Message);
				return false;
			}
		}
	}
}
