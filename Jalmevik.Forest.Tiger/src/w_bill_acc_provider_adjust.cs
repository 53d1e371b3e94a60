/*
 * Configures the supplier adjustment bill on top of w_bill_acc_provider and handles edits to its
 * header (dw_1) and detail (dw_2) DataWindows. Picking a source order in the header copies that
 * order's provider, contract, import department and account type, then reloads the detail rows
 * from the order's lines. Each loaded row's cost is then lowered to a matching special cost price
 * when one is lower. Provider, import and contract edits are checked against their dropdowns, the
 * import dropdown is filtered on focus, and changing a detail code is refused. ue_initializtion
 * must run first, since it sets the bill code, tables and DataWindow objects these handlers rely
 * on.
 */
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	class w_bill_acc_provider_adjust : w_bill_acc_provider
	{

		public w_bill_acc_provider_adjust()
		{
		}
		/// <summary>
		/// Doubles backslashes and single quotes so the text can sit inside a single-quoted SQL
		/// literal; for example O'Neil becomes O''Neil, and null comes back unchanged.
		/// </summary>
		static string EscapeSqlText(string value)
		{
			return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
		}
		/// <summary>
		/// Runs the base setup first so the values set here replace whatever the base assigned.
		/// </summary>
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			is_bill_code = "bill_009";
			is_bill_type = "商品供应商调整单";
			// Drops the first two characters of the organ code and appends up to two leading
			// characters of the configured message for bill_009.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			is_verify_proc = "up_accept_verify";
			is_cancel_proc = "up_accept_rollback";
			is_treasurer_proc = string.Empty;
			DSTable = "billdata_fath";
			FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			is_query_window = "dw_basic_bill_query";
			dw_1.DataWindowObject = "dw_bill_acc_provider_adjust_fath";
			dw_2.DataWindowObject = "dw_bill_acc_provider_adjust_chi";
			dw_3.DataWindowObject = "dw_bill_acc_provider_adjust_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_acc_provider_adjust_fath_tree";
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "code";
			// This expression matches rows whose code is null or empty, which is how blank detail
			// rows are recognised.
			dw_2.is_FindStr = "(isnull(code) or code='')";
		}
		/// <summary>
		/// Handles header edits by column, and any column not listed goes to the base handler.
		/// Rejecting an edit keeps the previous value, and returning early without rejecting
		/// accepts the new value unchanged.
		/// </summary>
		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			int li_find = 0;
			DataWindowChild ldwc_temp;
			List<string> ls_find = new List<string>();
			string ls_sourceid = string.Empty;
			List<g.xdic> jdata = new List<g.xdic>();
			string ls_sql = string.Empty;
			g.xdic jd = null;
			string ls_cost = string.Empty;
			string ls_code = string.Empty;
			string ls_provider = string.Empty;
			string ls_contractid = string.Empty;
			string ls_import = string.Empty;
			string ls_organ = SYS.organ_code;
			double ld_new = 0;
			double ld_old = 0;
			switch (e.ColumnName)
			{
				case "sourceid":
					ls_sourceid = e.Data;
					// e.Data is the newly typed value, which is not yet in the row, so the order
					// is looked up by that id and must be an order bill.
					ls_sql = string.Format("select provider,contractid,import,acctype,remark from billdata_fath where id='{0}' and bill_type='商品订货单'",EscapeSqlText(ls_sourceid));
					jdata = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
					// If no order matches or it has no provider, the new source id is accepted
					// silently and the header and detail stay as they were.
					if(jdata.Count < 1) return;
					jd = jdata[0];
					if(ForestJson.GetItem(jd, "provider") == string.Empty) return;
					// Once any detail row has a code, switching the source order is refused so the
					// entered lines are not overwritten.
					if(dw_2.FindRow("code<>''",1,dw_2.RowCount) > 0)
					{
						MsgBox.ShowWarning("票据已录入数量,不允许更改!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ls_provider = ForestJson.GetItem(jd, "provider");
					ls_contractid = ForestJson.GetItem(jd, "contractid");
					ls_import = ForestJson.GetItem(jd, "import");
					dw_1.SetItemString(dw_1.il_CurrentRow, "provider", ls_provider);
					dw_1.SetItemString(dw_1.il_CurrentRow, "contractid", ls_contractid);
					dw_1.SetItemString(dw_1.il_CurrentRow, "import", ls_import);
					dw_1.SetItemString(dw_1.il_CurrentRow, "acctype", ForestJson.GetItem(jd,"acctype"));
					// The result is imported into dw_2 by position, so the count and order of
					// these columns must match the detail DataWindow. The null columns leave
					// fields empty. The barcode falls back to the largest barcode stored for the
					// commodity.
					ls_sql = string.Format(@"select
	order_chi.nd,
	'{0}' as corpid,
	'{1}' as id,
	order_chi.code,
	commodity.name,
	commodity.spec,
	commodity.unit,
	order_chi.amount,
	order_chi.costprice,
	round(order_chi.amount * order_chi.costprice,2),
	order_chi.price,
	null,
	commodity.nature,
	commodity.conversion,
	order_chi.remark,
	(case when ifnull(order_chi.barcode,'')='' then ifnull((select max(comm_barcode.barcode) from comm_barcode where comm_barcode.code=commodity.code),'') else order_chi.barcode end) as barcode,
	commodity.incometax,
	order_chi.cost_statu,
	null as stock_amou,
	commodity.keepday,
	null,
	null,
	uuid(),
	order_chi.nd * 10,
	order_chi.costprice
from billdata_chi order_chi,commodity
where order_chi.id='{2}' and commodity.code=order_chi.code
order by order_chi.tick,order_chi.nd
",EscapeSqlText(SYS.corpid),EscapeSqlText(is_billid),EscapeSqlText(ls_sourceid));
					ls_cost = zg.GetSQLResult(ls_sql);
					dw_2.DeleteEmptyRow("");
					dw_2.ImportString(ls_cost, FileSaveAsType.Text);
					ldwc_temp = dw_1.GetChild("import");
					// The special-cost lookup uses the import department's branch_id as its organ.
					// If the department is not found or its branch_id is null, the login organ is
					// used.
					li_find = ldwc_temp.FindRow("code='"+ls_import+"'", 1, ldwc_temp.RowCount);
					if(li_find > 0)ls_organ = ldwc_temp.IsItemNull(li_find, "branch_id") ? ls_organ : ldwc_temp.GetItemString(li_find,"branch_id");
					for(int row = 1; row <= dw_2.RowCount; row++)
					{
						ls_code = dw_2.IsItemNull(row, "code") ? string.Empty : dw_2.GetItemString(row, "code");
						if(ls_code == string.Empty) continue;
						// Picks one positive special cost for this code, provider, contract and
						// organ that has not ended and starts within the next four days. Rows are
						// sorted by days until start, counted as 0 once started, then by lowest
						// price. For example, a 5.00 price that started yesterday wins over a 4.50
						// price starting in two days.
						ls_sql = string.Format(@"select spec_costprice from specicost_info where code='{0}'
							and provider='{1}' and contractid='{2}' and organ='{3}' and enddate>=date_format(now(),'%Y-%m-%d')
							and startdate<date_add(now(),interval 4 day)
							and spec_costprice>0
						order by datediff((case when startdate<=now() then now() else startdate end),now()), 
						spec_costprice asc limit 1",EscapeSqlText(ls_code),EscapeSqlText(ls_provider),EscapeSqlText(ls_contractid),EscapeSqlText(ls_organ));
						// Line breaks are stripped so the single returned value can pass the
						// number check.
						ls_cost = zg.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
						if(ls_cost.IsNumber())
						{
							ld_new = dw_2.IsItemNull(row, "costprice") ? 0 : dw_2.GetItemDouble(row,"costprice");
							ld_old = double.Parse(ls_cost);
							// Only lowers the cost. With an order cost of 10.00 and a special
							// price of 9.50, costprice and cost_new both become 9.50. A special
							// price of 10.50 leaves the 10.00 cost in place.
							if(ld_old > 0 && ld_old < ld_new)
							{
								dw_2.SetItemDouble(row, "costprice", ld_old);
								dw_2.SetItemDouble(row, "cost_new", ld_old);
							}
						}
					}
					break;
				// After the provider is validated, the contract dropdown is filtered to that
				// provider and its first contract is chosen. If there is none, contractid keeps
				// its old value.
				case "provider":
					ldwc_temp = dw_1.GetChild(e.ColumnName);
					li_find = ldwc_temp.FindRow("code='" + e.Data + "'", 1, ldwc_temp.RowCount);
					if(li_find <= 0)
					{
						MessageBox.Show("无效的供应商编号！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ldwc_temp = dw_1.GetChild("contractid");
					string bc = "provider='" + e.Data + "'";
					ldwc_temp.SetFilter(bc);
					ldwc_temp.Filter();
					if(ldwc_temp.RowCount > 0) dw_1.SetItemString(e.RowNumber, "contractid", ldwc_temp.GetItemString(1, "id"));
					break;
				// The import value must match a code in the department dropdown.
				case "import":
					ldwc_temp = dw_1.GetChild(e.ColumnName);
					li_find = ldwc_temp.FindRow("code='" + e.Data + "'", 1, ldwc_temp.RowCount);
					if(li_find <= 0)
					{
						MessageBox.Show("无效的收货部门！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;
				// The contract value must match an id in the contract dropdown, which may already
				// be filtered by provider.
				case "contractid":
					ldwc_temp = dw_1.GetChild(e.ColumnName);
					li_find = ldwc_temp.FindRow("id='" + e.Data + "'", 1, ldwc_temp.RowCount);
					if(li_find <= 0)
					{
						MessageBox.Show("无效的合同号！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;
				default:
					base.dw_1_ItemChanged(sender, e);
					break;
			}
		}
		/// <summary>
		/// Does nothing, not even call the base handler, when there is no current row, the row has
		/// no id, or the bill is verified. Only the import column gets a filter here; other columns
		/// go to the base and leave bc empty.
		/// </summary>
		public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			if(dw_1.il_CurrentRow <= 0) return;
			string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			if(ls_id == string.Empty) return;
			if(ib_verify) return;
			DataWindowChild ldwc_temp = null;
			string bc = string.Empty;
			switch (e.ColumnName)
			{
				case "import":
					ldwc_temp = dw_1.GetChild(e.ColumnName);
					// Keeps departments of the login organ, or those whose organ_code is the login
					// organ with organ_nature 9. They must also have grade '是' and one of the four
					// listed natures.
					bc = "(organ='"+SYS.organ_code+"' or (organ_code='"+SYS.organ_code+"' and organ_nature=9)) and grade='是' and nature in ('M1','M2','M4','S2')";
					break;
				default:
					base.dw_1_ItemFocusChanged(sender, e);
					break;
			}
			if(bc == string.Empty) return;
			ldwc_temp.SetFilter(bc);
			ldwc_temp.Filter();
		}
		/// <summary>
		/// Refusing code edits keeps the detail lines as they were loaded from the source order;
		/// other columns go to the base handler.
		/// </summary>
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			switch (e.ColumnName)
			{
				case "code":
					MsgBox.ShowError("禁止修改商品明细!");
					e.Action = ItemChangedAction.Reject;
					break;
				default:
					base.dw_2_ItemChanged(sender, e);
					break;
			}
		}
	}
}
