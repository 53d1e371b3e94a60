/*
 * Drives an ACCTYPE adjustment bill on top of w_bill_adjust. Initialisation sets the bill codes,
 * tables, procedures and DataWindow objects, and makes the header, tree and footer views share one
 * set of rows. A detail edit is refused until the current header row has an id, an organ and a
 * type. Entering a provider code fills the detail row from the provider table. Focusing the
 * contract column filters its dropdown to that row's provider, and the query builder adds a
 * provider prefix search.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
 
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Linq;
	
	using Sybase.DataWindow;
	using g;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

	class w_bill_adjustacctype:w_bill_adjust
	{
		public string is_type = string.Empty;
		public w_bill_adjustacctype()
		{
		}
		public override void ue_initializtion()
		{
			is_bill_code = "bill_174";
			is_bill_type = "ACCTYPE调整单";
			// Title is the organ code after its first two characters plus up to the first two
			// characters of the configured message; the organ code Substring throws if that string
			// is shorter than that.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			is_verify_proc = "up_adjustacctype_verify";
			is_treasurer_proc = "";
			DSTable = "adjust_fath";
			FathTable = "adjust_fath";
			DetailTable = "adjust_chi";
			is_query_window = "dw_bill_commodity_modify_query";
			base.ue_initializtion();
			dw_1.DataWindowObject = "dw_bill_adjustacctype_fath";
			dw_2.DataWindowObject = "dw_bill_adjustacctype_chi";
			dw_3.DataWindowObject = "dw_bill_adjustacctype_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_adjustacctype_fath_tree";

			// ShareData makes dw_tree and dw_3 show dw_1's rows, so the single blank row inserted
			// next appears in all three views.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			dw_1.InsertRow(0);
		}
		public override bool ue_addtive()
		{
			bool lb_return = false;
			lb_return = base.ue_addtive();
			if (!lb_return)
				return false;
			return lb_return;
		}
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_bill_main, ls_bill_code, ls_kd, ls_item_source, ls_itemcontent, ls_independent_profit, ls_chk_item;
			string ls_code, ls_provider, ls_price, ls_gift_price, ls_contractid, ls_issuepolicyid, ls_issuepolicycopcd, ls_proviodcentid;
			string ls_proditemid, lsChargeType, grpChargeType;
			string ls_sql;
			List<xdic> rs_dic;
			// Each check below runs against the header's current row and leaves the detail value
			// unaccepted.
			if (dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			//单据信息
			ls_bill_code = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
			string is_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type")?
				string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow, "type");

			if (ls_bill_code == string.Empty)
			{
				System.Windows.Forms.MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			//必须先选择调整门店后才可以输入调整信息
			if (ls_provider == string.Empty)
			{
				MsgBox.ShowError("请先选择调整门店!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			if (is_type == string.Empty)
			{
				MessageBox.Show("请先设置修改项目");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			// Only "provider" is handled here; any other column that passes the checks goes
			// straight to ue_refresh.
			switch (e.ColumnName)
			{
				case "provider":
					ls_code = e.Data;
					// The query aliases provider fields to detail column names: linkman becomes
					// spec, handset becomes unit, and disc_type fills both item_source and
					// item_target. contractid is the provider's contract with the latest enddate.
					// id carries the current bill id, so SetItemJson also writes it into the row.
					ls_sql = $"select '{ls_bill_code}' as id,corpid,code as provider,code,name,linkman as spec,handset as unit,disc_type as item_source,disc_type as item_target, \r\n\t\t\t\t\t(select contract.id from contract where contract.provider=provider.code order by contract.enddate desc limit 1)  as contractid\r\n\t\t\t\t\tfrom provider where corpid='{SYS.corpid}' and code='{SqlText(ls_code)}'";
					rs_dic = zg.GetSQLJSon(ls_sql) as List<xdic>;
					
					if (rs_dic == null || rs_dic.Count == 0)
					{
						MsgBox.ShowError("无效的供应商编号!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					else
					{
						// A row keeps its existing kd; only an empty one gets a new lowercase
						// GUID.
						ls_kd = dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : dw_2.GetItemString(e.RowNumber, "kd");
						if (ls_kd == string.Empty)
							dw_2.SetItemString(e.RowNumber, "kd", base_function.GenerateGUID().ToLower());
						dw_2.SetItemJson(e.RowNumber, rs_dic[0]);
						// The tick is derived from the row number, so row 3 gets 300.
						dw_2.SetItemDouble(e.RowNumber, "tick", e.RowNumber * 100);
					}
					
					break;
			}
			ue_refresh();
		}
		public override void dw_2_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{			
			string ls_provider, ls_filter = string.Empty;
			DataWindowChild ldwc_contract = dw_2.GetChild("contractid");
			switch (e.ColumnName)
			{
				// For the contract column the dropdown is limited to the row's provider. With no
				// provider the filter stays empty and shows every contract. The method then
				// returns without calling the base handler.
				case "contractid":
					ls_provider = dw_2.IsItemNull(e.RowNumber, "provider") ? string.Empty : dw_2.GetItemString(e.RowNumber, "provider");
					if (ls_provider != string.Empty)
						ls_filter = $"provider='{ls_provider}'";
					ldwc_contract.SetFilter(ls_filter);
					ldwc_contract.Filter();
					return;
			}
			// Focus on any other column clears the dropdown filter before the base handler runs.
			ldwc_contract.SetFilter(ls_filter);
			ldwc_contract.Filter();
			base.dw_2_ItemFocusChanged(sender, e);
		}
		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_sql = "";
			string ls_port;
			ls_value = ls_value.Replace("\u3000", " ").Trim();

			if (ls_item == string.Empty || ls_value == string.Empty)
				return ls_sql;
			switch (ls_item.ToLower())
			{
				case "provider":
					// Matches bills that have any detail row whose provider starts with the value,
					// for example provider like 'P01%'.
					ls_sql = $" and adjust_fath.id in (select id from adjust_chi where provider like '{SqlText(ls_value)}%') ";
					break;
				default:
					ls_sql=base.AddCondition(ls_item, ls_value);
					break;
			}
			return ls_sql;
		}
		private static string SqlText(string value)
		{
			// Backslashes and single quotes are doubled, so O'B\ becomes O''B\\; null yields an
			// empty string.
			return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
		}
	}
}
