/*
 * Handles software sale bills stored in billdata_fath and billdata_chi, with lines keyed by code
 * and barcode together. New bills default tre_date to a year ahead and move the cursor to client,
 * and header edits check client and export against their dropdowns. A detail code edit runs the
 * base handler, then fills the line from the commodity table. A barcode edit rejects a code and
 * barcode pair already used on an earlier row. AddCondition adds query fragments for client and
 * depart and passes other fields to the base.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	class w_bill_softsale : w_bill_datum
	{

		public w_bill_softsale()
		{
			is_bill_code = "bill_078";
			is_bill_type = "软件销售单";
			// The title joins the organ code without its first two characters to at most the first two
			// characters of the configured message, so the organ code needs at least two characters
			// or Substring throws.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "code";
			dw_2.is_FindStr = "(isnull(code) or code='')";
			// Lines are told apart by code and barcode together, the same pair the barcode check
			// in dw_2_ItemChanged looks for.
			dw_2.PrimaryKeyColumn = "code,barcode";

			is_verify_proc = "up_softsale_verify";
		}

		public override void ue_initializtion()
		{
			// Unlike the fee windows, the base runs before the tables and DataWindow objects are
			// set here, and the dw_2 column settings are applied again after it.
			base.ue_initializtion();

			DSTable = "billdata_fath";
			FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			is_query_window = "dw_bill_batchsale_query";
			dw_1.DataWindowObject = "dw_bill_batchsoft_fath";
			dw_2.DataWindowObject = "dw_bill_batchsoft_chi";
			dw_3.DataWindowObject = "dw_bill_batchsale_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_batchsoft_fath_tree";

			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "code";
			dw_2.is_FindStr = "(isnull(code) or code='')";
		}

		public override bool ue_addtive()
		{
			if (!base.ue_addtive())
				return false;

			// tre_date defaults to 365 days from today.
			dw_1.SetItemDateTime(dw_1.il_CurrentRow, "tre_date", DateTime.Today.AddDays(365));
			dw_1.SetColumn("client");

			return true;
		}

		public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			int li_find = 0;
			Sybase.DataWindow.DataWindowChild dwchild;
			List<string> list = new List<string>();
			string ls_find = string.Empty;

			// client must match a corpid and export must match a code in their dropdowns, or the
			// edit is rejected with a message. Accepted values in these two columns never reach
			// the base handler, which gets every other column.
			switch (e.ColumnName)
			{
				case "client":
					dwchild = dw_1.GetChild(e.ColumnName);
					li_find = dwchild.FindRow("corpid='" + e.Data + "'", 1, dwchild.RowCount);
					if (li_find <= 0)
					{
						MessageBox.Show("无效的客户编号！");
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					break;
				case "export":
					dwchild = dw_1.GetChild(e.ColumnName);
					li_find = dwchild.FindRow("code='" + e.Data + "'", 1, dwchild.RowCount);
					if (li_find <= 0)
					{
						MessageBox.Show("无效的销售部门！");
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					break;
				default:
					base.dw_1_ItemChanged(sender, e);
					break;
			}
		}

		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			string ls_code = string.Empty;
			string ls_name = string.Empty;
			string ls_spec = string.Empty;
			string ls_barcode = string.Empty;
			string sql = string.Empty;
			string ls_client = string.Empty;
			string ls_find = string.Empty;
			int li_find;

			// Detail edits need a current header row with a non-empty id and client.
			if (dw_1.il_CurrentRow < 1)
			{
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}

			string ls_id = (dw_1.IsItemNull(dw_1.il_CurrentRow, "id")) ? string.Empty
				: dw_1.GetItemString(dw_1.il_CurrentRow, "id");

			ls_client = (dw_1.IsItemNull(dw_1.il_CurrentRow, "client")) ? string.Empty
				: dw_1.GetItemString(dw_1.il_CurrentRow, "client");

			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}

			if (ls_client == string.Empty)
			{
				MessageBox.Show("请先录入客户编码!");
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}

			switch (e.ColumnName)
			{
				case "code":
					// Redraw is turned off only in this case, and each exit from it turns redraw
					// back on, including a rejection by the base handler.
					dw_2.SetRedrawOff();
					base.dw_2_ItemChanged(sender, e);
					if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject)
					{
						dw_2.SetRedrawOn();
						return;
					}
					// AcceptText commits the pending edit, so the code read back is the value now
					// on the row.
					dw_2.AcceptText();
					if (e.ColumnName == "code")
					{
						ls_code = (dw_2.IsItemNull(e.RowNumber, "code")) ? string.Empty
							: dw_2.GetItemString(e.RowNumber, "code");
						if (ls_code == string.Empty)
						{
							dw_2.SetRedrawOn();
							return;
						}

						ls_client = (dw_1.IsItemNull(dw_1.il_CurrentRow, "client")) ? string.Empty
							: dw_1.GetItemString(dw_1.il_CurrentRow, "client");

						// The code is quote-escaped into the commodity query; if no commodity
						// matches, the line is left as the base handler set it.
						sql = string.Format(@"select name,spec,unit,costprice,
									price,memprice,saletax
								from commodity
								where commodity.code='{0}'", ls_code.Replace("'", "''"));
						List<xdic> dwjson = zg.GetSQLJSon(sql) as List<xdic>;
						if (dwjson.Count < 1)
						{
							dw_2.SetRedrawOn();
							return;
						}
						dw_2.SetItemString(e.RowNumber, "name", ForestJson.GetItemString(dwjson[0], "name"));
						dw_2.SetItemString(e.RowNumber, "spec", ForestJson.GetItemString(dwjson[0], "spec"));
						dw_2.SetItemString(e.RowNumber, "unit", ForestJson.GetItemString(dwjson[0], "unit"));
						dw_2.SetItemDouble(e.RowNumber, "costprice", ForestJson.GetItemDouble(dwjson[0], "costprice"));
						dw_2.SetItemDouble(e.RowNumber, "price", ForestJson.GetItemDouble(dwjson[0], "price"));
						// batch_price starts at the commodity price and tax comes from saletax;
						// each filled line gets acceptid SYSTEM and amount 1.
						dw_2.SetItemDouble(e.RowNumber, "batch_price", ForestJson.GetItemDouble(dwjson[0], "price"));
						dw_2.SetItemDouble(e.RowNumber, "tax", ForestJson.GetItemDouble(dwjson[0], "saletax"));

						dw_2.SetItemString(e.RowNumber, "acceptid", "SYSTEM");
						dw_2.SetItemDouble(e.RowNumber, "amount", 1);
					}
					break;
				case "barcode":
					ls_code = (dw_2.IsItemNull(e.RowNumber, "code")) ? string.Empty
						: dw_2.GetItemString(e.RowNumber, "code");
					if (ls_code == string.Empty || ls_code.Length < 1)
						return;
					// Only rows above the edited one are searched, so entering code A with barcode
					// B on row 4 throws if rows 1 to 3 already hold that pair; a line without a
					// code is not checked.
					ls_find = "code='" + ls_code + "' and barcode='" + e.Data + "'";
					li_find = dw_2.FindRow(ls_find, 1, e.RowNumber - 1);
					if (li_find > 0)
						throw new WarningException("本单已录入该编码和条码,不允许重复录入!");
					break;
				default:
					break;

			}
			dw_2.SetRedrawOn();
		}


		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_sql = string.Empty;
			string ls_find = string.Empty;
			// Full-width spaces become ASCII spaces before trimming, and an empty field or value
			// yields no condition.
			ls_value = ls_value.Replace("　", " ").Trim();
			if (ls_item == string.Empty || ls_value == string.Empty)
				return ls_sql;

			switch (ls_item.ToLower())
			{
				case "client":
					ls_sql = String.Format(" and fee_fath.provider like '{0}%' ", ls_value.Replace("'", "''"));
					break;
				case "depart":
					// The query window's 部门 is the bill's 销售部门 (export), as for the other bills of this query window.
					ls_sql = String.Format(" and billdata_fath.export like '{0}%' ", ls_value.Replace("\\", "\\\\").Replace("'", "''"));
					break;
				// Any field other than client and depart goes to the base AddCondition.
				default:
					ls_sql = base.AddCondition(ls_item, ls_value);
					break;
			}

			return ls_sql;
		}
	}
}
