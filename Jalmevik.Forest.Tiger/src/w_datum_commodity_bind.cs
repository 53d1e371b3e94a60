/*
 * Sets up a commodity maintenance window whose head row (dw_1) is limited to the 单品 and 散货
 * natures. Beside the head are a barcode grid (dw_2) and a child grid (dw_3) of member
 * commodities, tied to the head's code through the id column. ue_initializtion binds the
 * DataWindow objects and keys, SetFormLayout places the grids, and the ItemChanged handlers fill
 * rows as the user types. The save and log builders visit dw_1, dw_2 and dw_3 in that order, and
 * the detail hooks map dw_3 to commodity_chi through id. GetCommodityQueryString turns typed
 * search text into an SQL filter fragment by trying looser and looser matches against the
 * database.
 */
using Microsoft.VisualBasic;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

namespace Jalmevik.Forest.Tiger
{
	internal class w_datum_commodity_bind : w_datum_commodity_piece
	{
		public w_datum_commodity_bind()
		{
			is_bill_code = "08";
			// ItemFilter is an SQL fragment that starts with " and ", so it can be appended to an
			// existing where clause.
			ItemFilter = " and commodity.nature in ('单品','散货') ";
			dw_2.is_Primary = "barcode";
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();
			// This is set again after the base call, so this window's bill code is the final value
			// whatever the base assigns.
			is_bill_code = "08";
			DSTable = "commodity";
			FathTable = "commodity";
			DetailTable = "comm_barcode";
			is_query_window = "dw_datum_commodity_query";
			dw_1.DataWindowObject = "dw_datum_commodity_bind";
			dw_2.DataWindowObject = "dw_datum_comm_barcode";
			dw_tree.DataWindowObject = "dw_datum_commodity_list";
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "barcode";
			dw_2.is_Primary = "barcode";
			// is_FindStr is a DataWindow expression that matches dw_2 rows whose barcode is null
			// or blank.
			dw_2.is_FindStr = "(isnull(barcode) or barcode='')";
			// dw_3 rows belong to the head through id, the same column GetDetailDataWindowFilter
			// filters on.
			dw_3.is_FathColumns = "id";
			dw_3.DataWindowObject = "dw_datum_commodity_bind_chi";
			dw_3.is_Primary = "id";
			dw_3.is_LastColumn = "amount";
			dw_3.is_UpdateStatus = "yes";
            dw_3.ReadOnly = "no";
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			dw_2.ScrollBars = DataWindowScrollBars.Both;
			dw_2.Visible = true;
			dw_2.BringToFront();
			dw_2.Width = 240;
			dw_2.Height = 100;
			dw_2.Location = new Point(405, 124);
			dw_3.Visible = true;
			dw_3.ScrollBars = DataWindowScrollBars.NoScrollBar;
			dw_3.BorderStyle = DataWindowBorderStyle.FixedSingle;
			dw_3.BringToFront();
			// With dw_2 at x 405 and 240 wide, dw_3 gets 405 + 240 - 17 = 628 pixels, so from x 20
			// its right edge lands at 648, close to dw_2's right edge at 645.
			dw_3.Width = dw_2.Location.X + dw_2.Width - 17;
			dw_3.Height = 168;
			dw_3.Location = new Point(20, 240);
		}

		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			double memprice = 0;

			switch (e.ColumnName) {
				case "price":
					// The pending edit is committed first; if that fails, the handler stops
					// without touching memprice.
					if (!dw_1.AcceptText()) return;
					// Non-numeric text rejects the edit, while a valid number is copied into
					// memprice, so the member price follows each new price.
					if (!double.TryParse(e.Data, out memprice))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					dw_1.SetItemDouble(e.RowNumber, "memprice", memprice);
					break;
				default:
					base.dw_1_ItemChanged(sender, e);
					break;
			}
		}

		public override void dw_3_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string code = string.Empty;
			string barcode = string.Empty;
			string commodity_nature = string.Empty;
			bool b = false;

			switch (e.ColumnName) {
				case "code":
					// A child row's id is the head's code, so the head needs a code before members
					// can be entered.
					code = dw_1.IsItemNull(dw_1.il_CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "code");
					if (code == string.Empty) {
						MessageBox.Show("请先设置整件信息");
						e.Action = ItemChangedAction.Reject;
						return;
					}

					if (e.Data.Trim() == string.Empty) {
						e.Action = ItemChangedAction.Reject;
						return;
					}

					// GetCommodityCode returns an empty string for an unknown commodity and the
					// text "cancel" to reject quietly; any other value is the code stored in the
					// row.
					barcode = GetCommodityCode(e.Data, ref commodity_nature);
					if (barcode == string.Empty) {
						e.Action = ItemChangedAction.Reject;
						MsgBox.ShowError("无效的商品资料!");
						return;
					} else if (barcode == "cancel") {
						e.Action = ItemChangedAction.Reject;
						return;
					}

					// The nature is read from row 1 of dw_commodity_list, not from the ref value.
					// Only 单品, 散货 and 联营号 may be members.
					commodity_nature = dw_commodity_list.IsItemNull(1, "nature") ? string.Empty : dw_commodity_list.GetItemString(1, "nature");
					if (commodity_nature != "单品" && commodity_nature != "散货" && commodity_nature != "联营号") {
						e.Action = ItemChangedAction.Reject;
						MsgBox.ShowError("该商品性质为" + commodity_nature + ",不允许为组装商品子码!");
						return;
					}

					// Copies the commodity details from that list row into the edited dw_3 row; a
					// false result rejects the edit.
					b = SetDataWindowCommodityInfo(dw_3, e.RowNumber, dw_commodity_list, 1, true);
					if (!b) {
						e.Action = ItemChangedAction.Reject;
						return;
					}

					dw_3.SetItemString(e.RowNumber, "code", barcode);
					e.Action = ItemChangedAction.NoAction;
					dw_3.AcceptText();
					// Stamping corpid and the head's code as id makes the new row belong to the
					// current head.
					dw_3.SetItemString(e.RowNumber, "corpid", SYS.corpid);
					dw_3.SetItemString(e.RowNumber, "id", code);
					break;
				default:
					break;
			}
			// The refresh runs after every column, but edits rejected by an early return skip it.
			ue_refresh();
		}

		public override string GenerateSaveSQL()
		{
			string sql = string.Empty;
			// A grid adds commit SQL only when it has a library and an object bound and has
			// modified or deleted rows. The result is dw_1's SQL, then dw_2's, then dw_3's, or an
			// empty string when nothing changed.
			if (dw_1.LibraryList != string.Empty && dw_1.DataWindowObject != string.Empty
				&& (dw_1.ModifiedCount > 0 || dw_1.DeletedCount > 0)) { sql += dw_1.DataWindowGenerateCommitSQL(); }
			if (dw_2.LibraryList != string.Empty && dw_2.DataWindowObject != string.Empty
				&& (dw_2.ModifiedCount > 0 || dw_2.DeletedCount > 0)) { sql += dw_2.DataWindowGenerateCommitSQL(); }
			if (dw_3.LibraryList != string.Empty && dw_3.DataWindowObject != string.Empty
				&& (dw_3.ModifiedCount > 0 || dw_3.DeletedCount > 0)) { sql += dw_3.DataWindowGenerateCommitSQL(); }
			return sql;
		}

        public override string GenerateOperatorLogSQL(StringBuilder sb)
		{
            string sql = string.Empty;
            // Each grid's log uses dw_1's primary column as the parent key and its own primary as
            // the row key. The overload turns each list into SQL, which is appended to sql.
            List<string> ls = dw_1.DataWindowOperationLog(0, 0, dw_1.is_Primary, dw_1.is_Primary, this.Text);
            sql += GenerateOperatorLogSQL(sb, ls);
            ls = dw_2.DataWindowOperationLog(0, 0, dw_1.is_Primary, dw_2.is_Primary, this.Text);
            sql += GenerateOperatorLogSQL(sb, ls);
			ls = dw_3.DataWindowOperationLog(0, 0, dw_1.is_Primary, dw_3.is_Primary, this.Text);
            sql += GenerateOperatorLogSQL(sb, ls);
			return sql;
		}

		public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
		}

		public override string GetDataSourceTable(string dwname)
		{
			switch (dwname) {
				case "dw_3":
					// dw_3 maps to commodity_chi joined on id; any other name falls through to the
					// base mapping.
					return "commodity_chi.id";
				default:
					return base.GetDataSourceTable(dwname);
			}
		}

		public override string GetDwdetailUnionColname(string dwname)
		{
			switch (dwname) {
				case "dw_3":
					return "id";
				default:
					return base.GetDwdetailUnionColname(dwname);
			}
		}

		public override string GetDetailDataWindowFilter(n_dwobject dwDetail, object obj)
		{
			string filter = string.Empty;

			switch (dwDetail.Name) {
				case "dw_3":
					// For key "10000001" this gives id='10000001'; a non-string obj becomes null
					// through the cast, giving id=''.
					filter = "id='" + (obj as string) + "'";
					break;
				default:
					filter = base.GetDetailDataWindowFilter(dwDetail, obj);
					break;
			}

			return filter;
		}

		/// <summary>
		/// Returns a fragment to append to a where clause on commodity. It tries PLU, exact code,
		/// exact barcode, 7-character code prefix and a single barcode suffix, jumping to the end
		/// on the first single hit. If none is unique, ab_choose turns true and wider matches
		/// follow: provider, barcode prefix, barcode suffix, code prefix, then name, code, spell or
		/// spec containing the text.
		/// </summary>
		public override string GetCommodityQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			string ls_sql = string.Empty;
			string result = string.Empty;
			string filter = string.Empty;
			ab_choose = false;
			int li_count = 0;

			// Quotes are doubled before any check, so the length tests see the escaped text. Blank
			// input returns a filter that matches every row.
			as_info = as_info.Trim();
			as_info = as_info.Replace("'", "''");
			if (as_info == string.Empty) {
				filter = " and 1=1 ";
				return filter;
			}

			//是否PLU单品	
			if (as_info.Length < 5 && base_function.IsNumber(as_info)) {
				// Numeric text under five characters, such as 1234, is first tried as a PLU in
				// sh_tld.
				ls_sql = string.Format("select count(*) from sh_tld where plu={0}", as_info);
				result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				// Result columns are tab-separated, so text starting with "1\t" means the leading
				// count is exactly 1; "10\t" does not match.
				if (result.StartsWith("1\t")) {
					filter = string.Format(" and exists(select 1 from sh_tld where sh_tld.plu={0} and sh_tld.code=commodity.code)  ", as_info);
					goto filter_condition;
				}
			}

			//是否商品编码
			if (as_info.Length == 8) {
				ls_sql = string.Format("select count(*),max(code) from commodity where code='{0}' ", as_info);
				result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				if (result.StartsWith("1\t")) {
					// An 8-character code matches the commodity itself or any commodity that lists
					// it as a member in commodity_chi.
					filter = string.Format(" and (commodity.code='{0}' or exists(select 1 from commodity_chi where commodity_chi.code='{0}' and commodity_chi.id=commodity.code)) ", as_info);
					goto filter_condition;
				}
			}

			if ((as_info.Length == 8 || as_info.Length >= 12) && base_function.IsNumber(as_info)) {
				// Exact barcodes are 8 digits or at least 12, and the typed barcode is handed back
				// through as_barcode.
				ls_sql = string.Format("select count(*),max(code) from comm_barcode where barcode='{0}'", as_info);
				result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				if (result.StartsWith("1\t")) {
					filter = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode='{0}' and comm_barcode.code=commodity.code)\r\n"
						+ "\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode='{0}' and commodity_chi.code=comm_barcode.code and commodity_chi.id=commodity.code)) ", as_info);
					as_barcode = as_info;
					goto filter_condition;
				}
			}

			//是否整件商品编码 or 是否items编码，8位数字，且前7位与code前7位完全一致
			if (as_info.Length == 7) {
				// Seven characters, such as 1234567, match 8-character codes that begin with them,
				// since '_' stands for exactly one character in LIKE.
				ls_sql = string.Format("select count(*) from commodity where code like '{0}_'", as_info);
				result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				if (result.StartsWith("1\t")) {
					filter = string.Format(" and (commodity.code like '{0}_' or exists(select 1 from commodity_chi where commodity_chi.code like '{0}_' and commodity_chi.id=commodity.code)) ", as_info);
					goto filter_condition;
				}
			}

			// Five or more digits that end exactly one barcode return that barcode, read from the
			// second tab-separated column, through as_barcode.
			if (as_info.Length >= 5 && base_function.IsNumber(as_info)) {
				ls_sql = string.Format("select count(*),min(barcode) from comm_barcode where barcode like '%{0}' ", as_info);
				result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				if (result.StartsWith("1\t")) {
					filter = string.Format(" and exists(select 1 from comm_barcode \r\n"
						+ "\t\t\t\t\t\twhere comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity.code) ", as_info);
					as_barcode = result.Split('\t')[1];
					goto filter_condition;
				}
			}

			//是否需要选择
			ab_choose = true;

			//是否供应商编码
			if (base_function.IsNumber(as_info) && as_info.Length >= 6) {
				// From here on a match may cover many commodities, which is why ab_choose has
				// already been set to true for the caller.
				ls_sql = string.Format("select count(*),min(code) from provider where code='{0}'", as_info);
				result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				if (result.StartsWith("1\t")) {
					// The OR is enclosed in parentheses, so the provider_price branch is also
					// limited by the conditions that come before this filter.
					filter = string.Format(" and (commodity.provider='{0}' \r\n"
						+ "\t\t\t\t\t\t\t\t\t\t\t\t\tor exists(select 1 from provider_price \r\n"
						+ "\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere provider_price.provider='{0}' and provider_price.code=commodity.code)) ", as_info);
					goto filter_condition;
				}
			}

			//条码开头
			if (base_function.IsNumber(as_info) && as_info.Length >= 6) {
				// These counts are parsed as whole integers, and any count above zero is enough to
				// take the branch.
				ls_sql = string.Format("select count(*) from comm_barcode where barcode like '{0}%'", as_info);
				result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				li_count = int.Parse(result);
				if (li_count > 0) {
					filter = string.Format(" and exists(select 1 from comm_barcode where barcode like '{0}%' and comm_barcode.code=commodity.code) ", as_info);
					goto filter_condition;
				}
			}

			if (base_function.IsNumber(as_info) && as_info.Length >= 5) {
				ls_sql = string.Format("select count(*) from comm_barcode where barcode like '%{0}'", as_info);
				result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				li_count = int.Parse(result);
				if (li_count > 0) {
					filter = string.Format(" and exists(select 1 from comm_barcode where barcode like '%{0}' and comm_barcode.code=commodity.code) ", as_info);
					goto filter_condition;
				}
			}

			if (base_function.IsNumber(as_info) && as_info.Length > 4) {
				ls_sql = string.Format("select count(*) from commodity where code like '{0}%'", as_info);
				result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
				li_count = int.Parse(result);
				if (li_count > 0) {
					filter = string.Format(" and commodity.code like '{0}%'", as_info);
					goto filter_condition;
				}
			}

			//字符匹配
			filter = string.Format(" (commodity.name like '%{0}%' or commodity.code like '%{0}%' or commodity.spell like '%{0}%' or commodity.spec like '%{0}%')", as_info);
			// The contains-match is counted on its own first, before the leading " and " is added.
			ls_sql = "select count(*) from commodity where " + filter;
			result = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
			li_count = int.Parse(result);
			// Only 1 to 499 hits keep the filter; no hits, or 500 or more, return an empty string
			// instead of a filter.
			if (li_count > 0 && li_count < 500) {
				filter = " and " + filter;
			} else {
				return string.Empty;
			}

			// Every successful branch jumps here with a filter that starts with " and ".
			filter_condition:
			return filter;
		}
	}
}
