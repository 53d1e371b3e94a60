/*
 * Handles supplier fee bills kept as fee_fath header rows and fee_chi detail rows. The constructor
 * registers the window's settings and grid options, and ue_initializtion binds the tables and
 * DataWindow objects. Detail edits need a header row with an id and a provider. When the code or
 * feecode column gets focus, its dropdown is filtered by the header's type, contract and organ.
 * When either column changes, the matching dropdown row's fields are copied into the detail row.
 * AddCondition turns query fields into SQL fragments, and a right-click item copies the current
 * bill under a new server-generated number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	class w_bill_fee_prov : w_bill_acc_provider
	{
		private object __sLocker = null;

		public w_bill_fee_prov()
		{
		    List<xdic> ls_json = new List<xdic>();

		    // The AccdateControl setting is a checkbox whose value string holds two options
		    // separated by '/', each a label and YES or NO joined by a tab; it starts as NO.
		    ls_json.Add(new xdic(
                "code","AccdateControl",
                "title","扎帐前票据禁止修改",
                "type","checkbox", 
                "text","扎帐前票据禁止修改",
		        "value","扎帐前票据禁止修改\tYES/扎帐前票据禁止修改\tNO", 
		        "default","NO",
		        "tips",""
		    ));

		    ls_json.Add(new xdic( 
                "code","remark",
                "title","备注",
                "type","text",
                "value","",
                "default",""
		    ));

            (appconfig[ClassName] as xdic)["ApplicationConfig"] = ls_json;
			is_bill_code = "bill_155";
			is_bill_type = "厂商费用登记单";
			// Substring(2) throws when the organ code is shorter than two characters; e.g. organ
			// code 'AB01' contributes '01' before the two message characters.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "code";
			// is_FindStr matches detail rows whose code is null or empty, and the detail grid's
			// primary column is feecode, not code.
			dw_2.is_FindStr = "(isnull(code) or code='')";
			dw_2.is_Primary = "feecode";
			is_verify_proc = "up_fee_prov_verify";
			is_cancel_proc = "up_fee_prov_rollback";
			// When the grid gets focus, the focus-change logic runs again, so the dropdown filter
			// follows the current header before a fee is picked.
			dw_2.GotFocus += new EventHandler(dw_2_GotFocus);
		}

		public override void ue_initializtion()
		{
			// The table names and where clause are set before the base call so it runs with them;
			// is_sql_where limits queries to bills of this window's is_bill_type.
			DSTable = "fee_fath";
			FathTable = "fee_fath";
			DetailTable = "fee_chi";
			is_query_window = "dw_bill_fee_prov_query";
			is_sql_where = "fee_fath.bill_type='" + is_bill_type + "'";

			base.ue_initializtion();

			dw_1.DataWindowObject = "dw_bill_fee_prov_fath";
			dw_2.DataWindowObject = "dw_bill_fee_prov_chi";
			dw_3.DataWindowObject = "dw_bill_fee_prov_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_fee_prov_fath_tree";
			// dw_tree and dw_3 show dw_1's rows through ShareData, so header changes appear in the
			// tree and footer without copying.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			// InsertRow(0) appends an empty header row, so the window opens with a row to edit.
			dw_1.InsertRow(0);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			Sybase.DataWindow.DataWindowChild child = dw_1.GetChild("organ");

			// A row with an empty code and the name 全部门店 is put first in the organ dropdown, ahead
			// of the real organs.
			child.InsertRow(1);
			child.SetItemString(1, "code", "");
			child.SetItemString(1, "name", "全部门店");
		}

		public override System.Collections.Generic.List<xdic> CreateMenuList(string as_menu)
		{
			System.Collections.Generic.List<xdic> ltms = null;

			ltms = base.CreateMenuList(as_menu);

			// This title must equal the case label in RightMenuClicked, which dispatches on the
			// clicked item's text.
			xdic ltm = new xdic("name", "m_billcopy", "title", "费用单复制");
			ltms.Add(ltm);

			return ltms;
		}

		public override bool ue_addtive()
		{
			if (!base.ue_addtive())
				return false;

			// New bills default to the user's own organ, and the cursor goes to provider because
			// detail edits are rejected until it is filled.
			dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
			dw_1.SetColumn("provider");

			return true;
		}

		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			Sybase.DataWindow.DataWindowChild childdwc = null;
			int row = 0;
			string feename = string.Empty;
			string feecode = string.Empty;

			string kd = string.Empty;
			double TICK = 0;
			string itemdesc = string.Empty;

			string pkd = string.Empty;
			string ls_contractid = string.Empty;

			double ld_amount = 0;
			double ld_sumpay = 0;
			double ld_sumpaid = 0;

			// Every detail edit is rejected until there is a current header row with a non-empty
			// id and provider.
			if (dw_1.il_CurrentRow < 1)
			{
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}
			string ls_id = (dw_1.IsItemNull(dw_1.il_CurrentRow, "id")) ? string.Empty
				: dw_1.GetItemString(dw_1.il_CurrentRow, "id");

			string ls_provider = (dw_1.IsItemNull(dw_1.il_CurrentRow, "provider")) ? string.Empty
				: dw_1.GetItemString(dw_1.il_CurrentRow, "provider");

			ls_contractid = (dw_1.IsItemNull(dw_1.il_CurrentRow, "contractid")) ? string.Empty
				: dw_1.GetItemString(dw_1.il_CurrentRow, "contractid");

			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}

			if (ls_provider == string.Empty)
			{
				MessageBox.Show("请先录入供应商!");
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}

			// code and feecode mirror each other: a code looks up its item name in the dropdown,
			// and an item name looks up its code. A miss or an empty counterpart rejects the edit,
			// and other columns leave childdwc null.
			switch (e.ColumnName)
			{
				case "code":
					childdwc = dw_2.GetChild(e.ColumnName);
					row = childdwc.FindRow(string.Format("code='{0}'", e.Data), 1, childdwc.RowCount);
					if (row <= 0)
					{
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					feename = (childdwc.IsItemNull(row, "item")) ? string.Empty
						: childdwc.GetItemString(row, "item");
					if (feename == string.Empty)
					{
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					dw_2.SetItemString(e.RowNumber, "feecode", feename);
					break;
				case "feecode":
					childdwc = dw_2.GetChild(e.ColumnName);
					row = childdwc.FindRow(string.Format("item='{0}'", e.Data), 1, childdwc.RowCount);
					if (row > 0)
					{
						feecode = (childdwc.IsItemNull(row, "code")) ? string.Empty
							: childdwc.GetItemString(row, "code");
						if (feecode == string.Empty)
						{
							e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
							return;
						}
						dw_2.SetItemString(e.RowNumber, "code", feecode);
					}
					else
					{
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					break;
				default:
					break;
			}

			// childdwc is set only when the code or feecode case found a row, so row is that
			// dropdown row here; its amount goes to the line's amount, its sum_pay to sum_paid,
			// and traffic_fee resets to 0.
			if (childdwc != null)
			{
				string str = (childdwc.IsItemNull(row, "unit")) ? string.Empty
						: childdwc.GetItemString(row, "unit");
				dw_2.SetItemString(e.RowNumber, "unit", str);

				str = (childdwc.IsItemNull(row, "contract_kd")) ? string.Empty
						: childdwc.GetItemString(row, "contract_kd");
				dw_2.SetItemString(e.RowNumber, "contract_kd", str);

				str = (childdwc.IsItemNull(row, "mark")) ? string.Empty
						: childdwc.GetItemString(row, "mark");
				dw_2.SetItemString(e.RowNumber, "mark", str);

				str = (childdwc.IsItemNull(row, "no")) ? string.Empty
						: childdwc.GetItemString(row, "no");
				dw_2.SetItemString(e.RowNumber, "no", str);

				str = (childdwc.IsItemNull(row, "counttarget")) ? string.Empty
						: childdwc.GetItemString(row, "counttarget");
				dw_2.SetItemString(e.RowNumber, "counttarget", str);

				ld_amount = (childdwc.IsItemNull(row, "amount")) ? 0
					: childdwc.GetItemDouble(row, "amount");
				dw_2.SetItemDouble(e.RowNumber, "amount", ld_amount);

				ld_sumpay = (childdwc.IsItemNull(row, "sum_pay")) ? 0
					: childdwc.GetItemDouble(row, "sum_pay");
				dw_2.SetItemDouble(e.RowNumber, "sum_paid", ld_sumpay);

				dw_2.SetItemDouble(e.RowNumber, "traffic_fee", 0);
			}

			// kd, TICK and id are each filled only when the column exists and is empty, so values
			// already on the line survive later edits.
			if (dw_2.DataWindowColumnExists("kd"))
			{
				pkd = (dw_2.IsItemNull(e.RowNumber, "kd")) ? string.Empty
					: dw_2.GetItemString(e.RowNumber, "kd");
				if (pkd == string.Empty)
					dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
			}
			if (dw_2.DataWindowColumnExists("TICK"))
			{
				TICK = (dw_2.IsItemNull(e.RowNumber, "TICK")) ? 0
					: dw_2.GetItemDouble(e.RowNumber, "TICK");
				// A null or non-positive TICK becomes the row number times 100; e.g. row 3 gets
				// 300.
				if (TICK <= 0)
				{
					TICK = e.RowNumber * 100;
					dw_2.SetItemDouble(e.RowNumber, "TICK", TICK);
				}
			}
			if (dw_2.DataWindowColumnExists("id"))
			{
				pkd = (dw_2.IsItemNull(e.RowNumber, "id")) ? string.Empty
					: dw_2.GetItemString(e.RowNumber, "id");
				if (pkd == string.Empty)
					dw_2.SetItemString(e.RowNumber, "id", ls_id);
			}

			// AcceptText commits the values set above before ue_refresh runs.
			dw_2.AcceptText();
			ue_refresh();
		}

		void dw_2_GotFocus(object sender, EventArgs e)
		{
			// The built event carries the grid's current row and column, so dw_2_ItemFocusChanged
			// filters as if focus had just moved there.
			Sybase.DataWindow.ItemFocusChangedEventArgs ex = new Sybase.DataWindow.ItemFocusChangedEventArgs(dw_2.il_CurrentRow, dw_2.is_CurrentColumn, 1);
			dw_2_ItemFocusChanged(sender, ex);
		}

		public override void dw_2_ItemFocusChanged(object sender, Sybase.DataWindow.ItemFocusChangedEventArgs e)
		{
			string ls_provider = string.Empty;
			string ls_contractid = string.Empty;
			string ls_organ = string.Empty;
			int row = 0;
			string ls_type = string.Empty;

			string ls_find = string.Empty;

			Sybase.DataWindow.DataWindowChild dwchild = null;
			// Nothing is filtered without a current header and detail row, while ib_verify is set,
			// or for columns other than feecode and code.
			if (!(dw_1.RowCount > 0))
				return;
			if (!(dw_1.il_CurrentRow > 0))
				return;
			if (ib_verify)
				return;
			if (!(dw_2.RowCount > 0))
				return;
			if (!(dw_2.il_CurrentRow > 0))
				return;

			switch (e.ColumnName)
			{
				case "feecode":
				case "code":
					break;
				default:
					return;
			}

			row = dw_1.il_CurrentRow;

			ls_provider = (dw_1.IsItemNull(row, "provider")) ? string.Empty
				: dw_1.GetItemString(row, "provider");
			ls_contractid = (dw_1.IsItemNull(row, "contractid")) ? string.Empty
				: dw_1.GetItemString(row, "contractid");
			ls_organ = (dw_1.IsItemNull(row, "organ")) ? string.Empty
				: dw_1.GetItemString(row, "organ");


			// A null header type counts as 临时费用, which needs only a provider; any other type also
			// needs a contract id or the filter is left as it was.
			ls_type = (dw_1.IsItemNull(row, "type")) ? "临时费用"
				: dw_1.GetItemString(row, "type");

			if (ls_provider == string.Empty
				|| (ls_contractid == string.Empty && ls_type != "临时费用"))
				return;

			dwchild = dw_2.GetChild(e.ColumnName);
			// The filter is cleared first, so a type matching neither case leaves the dropdown
			// unfiltered.
			dwchild.SetFilter("");
			dwchild.Filter();

			switch (ls_type)
			{
				case "临时费用":
					// 临时费用 shows dropdown rows with no id. 合同费用 shows rows of the header's
					// contract and organ whose enddate is not before startdate. Both need a
					// non-empty item and code.
					ls_find = " (id='' or isnull(id)) and item<>'' and (not isnull(item)) and code<>'' and (not isnull(code)) ";
					dwchild.SetFilter(ls_find);
					dwchild.Filter();
					break;
				case "合同费用":
					ls_find = string.Format(" id='{0}' and organ='{1}' and enddate>=startdate and item<>'' and (not isnull(item)) and code<>'' and (not isnull(code)) ",
						ls_contractid, ls_organ);
					dwchild.SetFilter(ls_find);
					dwchild.Filter();
					break;
				default:
					break;
			}
		}

		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_sql = string.Empty;
			string ls_find = string.Empty;
			// Full-width spaces become ASCII spaces before trimming, and an empty field or value
			// adds no condition.
			ls_value = ls_value.Replace("　", " ").Trim();
			if (ls_item == string.Empty || ls_value == string.Empty)
				return ls_sql;

			// Each fragment starts with ' and ' so it can be appended to the where clause, with
			// quotes doubled; e.g. provider O'B gives fee_fath.provider like 'O''B%'. feecode
			// matches bills with any detail row whose feecode starts with the value, and unknown
			// fields go to the base.
			switch (ls_item.ToLower())
			{
				case "provider":
					ls_sql = String.Format(" and fee_fath.provider like '{0}%' ", ls_value.Replace("'", "''"));
					break;
				case "feecode":
					ls_sql = String.Format(" and fee_fath.id in (select id from fee_chi where fee_chi.feecode like '{0}%') ", ls_value.Replace("'", "''"));
					break;
				case "organ":
					ls_sql = String.Format(" and fee_fath.organ='{0}' ", ls_value.Replace("'", "''"));
					break;
				case "type":
					ls_sql = String.Format(" and fee_fath.type='{0}' ", ls_value.Replace("'", "''"));
					break;

				default:
					ls_sql = base.AddCondition(ls_item, ls_value);
					break;
			}

			return ls_sql;
		}

		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string as_menu = string.Empty;
			string as_code = string.Empty;

			string ls_id = string.Empty;

			xdic li_menu = null;
			List<xdic> lds_hedit = null;

			// The choice is the clicked item's text, so any other sender reaches the base handler
			// with an empty choice.
			if (sender is ToolStripMenuItem)
			{
				ToolStripMenuItem item = sender as ToolStripMenuItem;
				as_menu = item.Text;
			}

			switch (as_menu)
			{
				case "费用单复制":
					// Copying needs a loaded bill and a new number from the server; if no number
					// comes back, an error is shown and nothing is copied.
					if (this.is_billid == string.Empty)
						return;

					string ls_new_id = zg.GetServerBillid(SYS.corpid, "bill_155");
					if (ls_new_id == string.Empty)
					{
						MsgBox.ShowError("单据号生成失败!");
						break;
					}

					// The current header and all detail rows are exported. They get the new id, a
					// blank verifier, the current time as recdate and no ver_date, and each detail
					// row gets a fresh lower-case kd.
					li_menu = dw_1.ExportJson(dw_1.il_CurrentRow, dw_1.il_CurrentRow, "", "").FirstOrDefault();
					lds_hedit = dw_2.ExportJson(1, dw_2.RowCount, "", "");

					//修改头表数据
					li_menu["id"] = ls_new_id;
					li_menu["verifier"] = "";
					li_menu["recdate"] = DateTime.Now;
					li_menu["ver_date"] = null;

					//修改明细表数据
					foreach (xdic drs in lds_hedit)
					{
						drs["id"] = ls_new_id;
						drs["kd"] = base_function.GenerateGUID().ToLower();
					}

					// The copy is imported as new rows, and the header view scrolls to its last
					// row.
					dw_1.ImportJson(li_menu);
					dw_2.ImportJson(lds_hedit);
					dw_1.ScrollToRow(dw_1.RowCount);
					break;
				default:
					base.RightMenuClicked(sender, e);
					break;
			}
		}
	}
}
