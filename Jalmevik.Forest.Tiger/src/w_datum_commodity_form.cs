/*
 * Sets up a finished-goods window (nature 产成品) on the single-commodity window. The head in dw_1 is
 * shown with dw_3 and a raw-material grid dw_4, while the barcode grid dw_2 is unbound and hidden.
 * dw_4 rows are tied to the head's code through id: GetDetailDataWindowFilter and
 * GetDetailDataColumn key them on id, and SetDetailDataWindow adds dw_4 to the child grids. Typing
 * a code or barcode into dw_4's main_barcode looks up the material, rejects composite natures and
 * duplicates, and fills the row.
 */
using Microsoft.VisualBasic;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Text;
using g;

namespace Jalmevik.Forest.Tiger
{
	internal class w_datum_commodity_form : w_datum_commodity_single
	{
		public w_datum_commodity_form()
		{
			is_bill_code = "08";
			ItemFilter = " and commodity.nature in ('产成品') ";
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();

			dw_1.DataWindowObject = "dw_datum_commodity_form";
			// dw_4 rows link to the head through id, and is_FindStr finds rows whose code is still
			// blank.
			dw_4.CorrelationKeyColumn = "id";
			dw_4.is_FirstColumn = "main_barcode";
			dw_4.DataWindowObject = "dw_datum_commodity_form_chi";
			dw_4.is_Primary = "id";
			dw_4.is_LastColumn = "amount";
			dw_4.is_UpdateStatus = "yes";
			dw_4.is_FindStr = "isnull(code) or code=''";
            dw_4.ReadOnly = "no";
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			dw_2.DataWindowObject = "";
			dw_2.SendToBack();
			dw_2.Visible = false;
			dw_3.ScrollBars = DataWindowScrollBars.Both;
			dw_3.Visible = true;
			dw_3.BringToFront();
			dw_3.Height = 95;
			dw_3.Location = new Point(dw_1.Left + 24, 281);
			dw_3.Width = dw_1.Width - 310;

			dw_commodity_list.Visible = false;
			dw_4.Visible = true;
			dw_4.ScrollBars = DataWindowScrollBars.Both;
			dw_4.BorderStyle = DataWindowBorderStyle.FixedSingle;
			dw_4.BringToFront();
			dw_4.Height = 135;
			// dw_4 sits 2 pixels under dw_3: with dw_3 at y 281 and 95 high, dw_4 starts at y 378.
			dw_4.Location = new Point(dw_1.Left + 22, dw_3.Bottom + 2);
			dw_4.Width = dw_1.Width - 22;
			dw_4.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right; // the width follows the sheet's, which it gets after this layout
		}

		/// <summary>Enter on the head's last column goes on to the raw materials (dw_4), as this window hides the barcodes (dw_2).</summary>
		public override void SetNextControl(object obj)
		{
			if (obj != dw_1) { base.SetNextControl(obj); return; }
			dw_4.Focus();
			ActiveControl = dw_4;
			dw_4.SetColumn(dw_4.EnterFirstColumn);
		}

		public override string GetDetailDataWindowFilter(n_dwobject dwDetail, object obj)
		{
			string filter = string.Empty;

			switch (dwDetail.Name) {
				case "dw_4":
					filter = "id='" + (obj as string) + "'";
					break;
				default:
					filter = base.GetDetailDataWindowFilter(dwDetail, obj);
					break;
			}
			return filter;
		}

		public override string GetDetailDataColumn(n_dwobject dwDetail)
		{
			// Rows of dw_datum_commodity_form_chi link on id; any other detail uses is_keycolumn
			// when it has that column, and code otherwise.
			string colname = "code";

			switch (dwDetail.DataWindowObject) {
				case "dw_datum_commodity_form_chi":
					colname = "id";
					break;
				default:
					if (dwDetail.DataWindowColumnExists(is_keycolumn)) { colname = is_keycolumn; }
					break;
			}
			return colname;
		}

		public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
			// dw_4 joins the child list only when it has a library and an object bound.
			if (dw_4.LibraryList != string.Empty && dw_4.DataWindowObject != string.Empty) { dw_chi.Add(dw_4); }
		}

        public override void dw_4_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string id = string.Empty;
			string code = string.Empty;
			string commodity_nature = string.Empty;
			string sql = string.Empty;
			int li_find = 0;
			int li_find1 = 0;
			decimal costprice = 0m;
			decimal new_costprice = 0m;

			// The handler does nothing unless ClassName is exactly w_datum_commodity_form.
			if (this.ClassName != "w_datum_commodity_form") { return; }

			// The row's own id comes first. A new row takes the head's code, and with neither the
			// edit is rejected.
			id = dw_4.IsItemNull(e.RowNumber, "id") ? string.Empty : dw_4.GetItemString(e.RowNumber, "id");
			if (id == string.Empty) {
				id = dw_1.IsItemNull(dw_1.CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.CurrentRow, "code");
			}

			if (id == string.Empty) {
				MessageBox.Show("请先设置产成品信息");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			// id and corpid are stamped for every column before the switch, even for columns that
			// then return early.
			dw_4.SetItemString(e.RowNumber, "id", id);
			dw_4.SetItemString(e.RowNumber, "corpid", SYS.corpid);
			costprice = dw_1.IsItemNull(dw_1.CurrentRow, "costprice") ? decimal.Zero : dw_1.GetItemDecimal(dw_1.CurrentRow, "costprice");

			switch (e.ColumnName) {
				case "main_barcode":
					// Only main_barcode edits of 8 or more characters go on to the lookup; amount
					// and all other columns stop here.
					if (e.Data.Length < 8) { return; }
					break;
				case "amount":
					return;
				default:
					return;
			}

			// Looks the text up as a code, a main barcode or any barcode. It leaves out
			// commodities whose code appears as an id in commodity_chi and those whose state is
			// 删除.
			sql = string.Format(@"select corpid,code,main_barcode,name,spec,unit,costprice,price,memprice,nature,sort,provider,grade,(case when ifnull(spell,'')='' then 'aaaa' else spell end) as spell from commodity 
							where (code='{0}' or main_barcode='{0}' or exists(select 1 from comm_barcode where comm_barcode.barcode='{0}' and comm_barcode.code=commodity.code)) 
								and code not in (select id from commodity_chi)
								and commodity.state<>'删除'", e.Data.Replace("'", "''"));
			List<xdic> ls = zg.GetSQLJSon(sql) as List<xdic>;
			// With no match the typed value is left as it is; with several matches an error is
			// shown, because the text fits more than one commodity.
			if (ls == null || ls.Count == 0) { return; }
			if (ls.Count > 1) { MsgBox.ShowError("存在多条返回记录,请检查输入的编码是否也是条码!"); return; }

			commodity_nature = ForestJson.GetItemString(ls[0], "nature");
			code = ForestJson.GetItemString(ls[0], "code");
			// The commas around each listed nature stop a partial match, so "产成品" does not
			// match inside a longer name.
			if (",组装商品,产成品,生鲜成品,捆绑商品,联营号,租赁,".Contains("," + commodity_nature + ","))
			{
				MsgBox.ShowError("输入编码的性质为:" + commodity_nature + ",不能作为产成品的原料！");
				return;
			}

			// The duplicate search skips the edited row: for row 3 of 5 it checks rows 1 to 2 and
			// 4 to 5.
			if (e.RowNumber > 1) { li_find = dw_4.FindRow("code='" + code + "'", 1, e.RowNumber - 1); }
			if (e.RowNumber < dw_4.RowCount) { li_find1 = dw_4.FindRow("code='" + code + "'", e.RowNumber + 1, dw_4.RowCount); }
			if (li_find > 0 || li_find1 > 0) {
				e.Action = ItemChangedAction.Reject;
				MsgBox.ShowError("该商品已经录入!");
				return ;
			}

			ls[0]["id"] = id;
			new_costprice = ls[0].GetDecimal("costprice");
			dw_4.SetItemString(e.RowNumber, "code", code);
			dw_4.SetItemString(e.RowNumber, "name", ForestJson.GetItemString(ls[0], "name"));
			dw_4.SetItemString(e.RowNumber, "unit", ForestJson.GetItemString(ls[0], "unit"));
			dw_4.SetItemDecimal(e.RowNumber, "costprice", ls[0].GetDecimal("costprice"));
			dw_4.SetItemDouble(e.RowNumber, "price", ls[0].GetDouble("price"));
			dw_4.SetItemDouble(e.RowNumber, "memprice", ls[0].GetDouble("memprice"));
			// A typed barcode is kept as main_barcode; if the code itself was typed, the
			// commodity's own main barcode is used.
			if (e.Data.Trim() != code) { dw_4.SetItemString(e.RowNumber, "main_barcode", e.Data.Trim()); }
			else { dw_4.SetItemString(e.RowNumber, "main_barcode", ForestJson.GetItemString(ls[0], "main_barcode")); }
			// A new material starts with an amount of 1.
			dw_4.SetItemDouble(e.RowNumber, "amount", 1);
			e.Action = ItemChangedAction.NoAction;
			
		}

		public override string GenerateCommitSQL(string dwname)
		{
			StringBuilder sql = new StringBuilder();

			return sql.ToString();
		}
	}
}
