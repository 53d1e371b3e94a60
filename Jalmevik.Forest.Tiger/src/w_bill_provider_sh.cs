/*
 * Drives the bill_324 window ("供应商显示隐藏") over adjust_fath and adjust_chi, where each detail row
 * names one supplier. New bills get today's date as startdate. Entering a provider in a detail row
 * first checks that the header has an id, organ and depart. It then loads the supplier's fields,
 * plus its current state from operator_pur for that organ and depart. While contractid has focus,
 * its dropdown is filtered to the row's provider. The query window can filter bills by a provider
 * prefix found in their details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

#pragma warning disable 169
namespace Jalmevik.Forest.Tiger
{
	class w_bill_provider_sh : w_bill_adjust
	{
		public string is_type = string.Empty;

		public w_bill_provider_sh():base()
		{
		}
		public override void ue_initializtion()
		{

			// Settings are assigned before base.ue_initializtion so the base sees them. The
			// DataWindow objects set after the base call override the base's.
			is_bill_code = "bill_324";
			is_bill_type = "供应商显示隐藏";
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			is_verify_proc = "up_provider_sh_verify";
			is_treasurer_proc = "";

			DSTable = "adjust_fath";
			FathTable = "adjust_fath";
			DetailTable = "adjust_chi";


			// This window uses the commodity modify query window rather than the basic bill query.
			is_query_window = "dw_bill_commodity_modify_query";
			base.ue_initializtion();

			dw_1.DataWindowObject = "dw_bill_provider_sh_fath";
			dw_2.DataWindowObject = "dw_bill_provider_sh_chi";
			dw_3.DataWindowObject = "dw_bill_adjustacctype_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_adjustacctype_fath_tree";

			// dw_tree and dw_3 share dw_1's rows, and one empty header row is inserted.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			dw_1.InsertRow(0);

		}

		public override bool ue_addtive()
		{
			bool r = false;

			r = base.ue_addtive();
			// startdate is set only when the base add succeeded. A failed add returns false and
			// leaves the row untouched.
			if (!r)
				return false;
			else
			{
				dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
				return r;
			}
		}
		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			string ls_pid = string.Empty;
			string ls_organ = string.Empty;
			string ls_organ_name = string.Empty;
			string ls_filter = string.Empty;
			string ls_provider = string.Empty;
			string ls_operator = string.Empty;
			string ls_operator_name = string.Empty;
			string ls_name = string.Empty;
			string ls_type = string.Empty;
			string ls_sql = string.Empty;
			string ls_tax_rate = string.Empty;
			string ls_discount = string.Empty;
			string ls_item_target = string.Empty;
			string ls_item_default = string.Empty;
			string ls_item_source = string.Empty;
			string ls_sqltext = string.Empty;
			string ls_tax = string.Empty;
			string ls_paytype = string.Empty;
			string ls_company = string.Empty;
			string ls_state = string.Empty;
			string ls_paytype_name = string.Empty;
			string ls_tax_name = string.Empty;
			string ls_apptitle = string.Empty;
			string ls_depart = string.Empty;
			string ls_lb = string.Empty;
			string ls_dpsyj = string.Empty;
			string ls_depart_name = string.Empty;
			string ls_arcorpid = string.Empty;
			string ls_fkfs = string.Empty;
			string ls_commandtext = string.Empty;
			string ls_logic = string.Empty;
			List<g.xdic> rowobj = null;
			string ls_code = string.Empty;
			string ls_remark = string.Empty;
			string ls_kd = string.Empty;

			// Any detail edit is rejected while no header row is current.
			if (dw_1.il_CurrentRow < 1)
			{
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}




			// Null header fields count as empty. The checks below reject the edit in this order:
			// missing id, then organ, then depart.
			ls_pid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
			ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
			// The depart column's value is used as the operator when looking up operator_pur.
			ls_operator_name = dw_1.IsItemNull(dw_1.il_CurrentRow, "depart") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "depart");


			if (ls_pid == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}

			if (ls_organ == string.Empty)
			{
				MsgBox.ShowError("请先选择调整门店!");
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}

			if (ls_operator_name == string.Empty)
			{
				MessageBox.Show("请先设置操作员");
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}

			switch (e.ColumnName)
			{
				case "provider":
					ls_provider = e.Data;

					// Builds the detail row from the provider table. Placeholders {1} and {4} both
					// hold corpid. item_source (原值) comes from operator_pur for this
					// store, operator and supplier, and defaults to '正常'.
					ls_sql = string.Format(
						@"select '{0}' as id,corpid,code as provider,code,name,linkman as spec,handset as unit,disc_type as item_target, 
					ifnull((select state from operator_pur where appname='{3}' and type='供应商' and corpid='{4}' and organ='{5}' and operator='{6}' and subapp_id='{2}' limit 1),'正常') as item_source
					from provider where corpid='{1}' and code='{2}'", ls_pid, SYS.corpid, ls_provider.Replace("\\", "\\\\").Replace("'", "''"), Jalmevik.NoName.ModuleFileName, SYS.corpid, ls_organ.Replace("\\", "\\\\").Replace("'", "''"), ls_operator_name.Replace("\\", "\\\\").Replace("'", "''")
			     );

					// An unknown provider code returns no rows, so the edit is rejected.
					rowobj = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
					if (rowobj == null || rowobj.Count == 0)
					{
						MsgBox.ShowError("无效的供应商编号!");
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					// A kd already on the row is kept; a new lowercase GUID is assigned only when
					// it is empty. SetItemJson then copies the query row's fields onto the detail
					// row.
					ls_kd = dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : dw_2.GetItemString(e.RowNumber, "kd");
					if (ls_kd == string.Empty) dw_2.SetItemString(e.RowNumber, "kd", base_function.GenerateGUID().ToLower());
					dw_2.SetItemJson(e.RowNumber, rowobj[0]);
					// tick is the row number times 100, so row 3 gets 300.
					dw_2.SetItemDouble(e.RowNumber, "tick", e.RowNumber * 100);
					ue_refresh();
					break;
				default:
					// Every accepted detail change ends with ue_refresh.
					ue_refresh();
					break;
			}



		}
		public override void dw_2_ItemFocusChanged(object sender, Sybase.DataWindow.ItemFocusChangedEventArgs e)
		{

			string ls_provider = string.Empty;
			Sybase.DataWindow.DataWindowChild childdw = null;
			string ls_filter = string.Empty;
			// The child is fetched for every column because its filter is also reset further down.
			childdw = dw_2.GetChild("contractid");
			switch (e.ColumnName)
			{
				case "contractid":
					ls_provider = dw_2.IsItemNull(e.RowNumber, "provider") ? string.Empty : dw_2.GetItemString(e.RowNumber, "provider");
					// An empty provider leaves the filter empty, so all contracts are shown.
					if (ls_provider != string.Empty) ls_filter = string.Format("provider='{0}'", ls_provider);
					childdw.SetFilter(ls_filter);
					childdw.Filter();
					// For contractid the method returns before the base handler runs.
					return;
			}

			// Focus on any other column clears the contract filter, and then the base handler
			// runs.
			childdw.SetFilter(ls_filter);
			childdw.Filter();
			base.dw_2_ItemFocusChanged(sender, e);
		}
		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_filter = string.Empty;
			string ls_item_filter = string.Empty;

			// Full-width spaces are turned into normal spaces before trimming, so a value made
			// only of such spaces counts as empty.
			ls_value = ls_value.Replace("　", " ").Trim();

			if (ls_item == string.Empty || ls_value == string.Empty) return ls_filter;
			switch (ls_item.ToLower())
			{
				case "provider":
					// Only placeholder {1} appears in the format. The escaped value becomes a
					// prefix match on adjust_chi.provider, so "10" matches "1001".
					ls_filter = string.Format(" and adjust_fath.id in (select id from adjust_chi where provider like '{1}%') ", ls_item, ls_value.Replace("\\", "\\\\").Replace("'", "''"));
					break;
				default:
					ls_filter = base.AddCondition(ls_item, ls_value);
					break;
			}


			return ls_filter;
		}




	}

}
