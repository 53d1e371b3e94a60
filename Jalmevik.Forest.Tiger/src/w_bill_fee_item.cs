/*
 * Drives a bill window that registers one fee item against several providers. The header row lives
 * in dw_1 and shares its data with the tree and footer views, while each detail row in dw_2 is
 * keyed by provider. Verification and rollback go through the stored procedures named in the
 * constructor. Entering a provider in a detail row first requires a complete header: bill id, fee
 * code, store and fee dates. It then copies that provider's contract and its matching fee terms
 * into the row. AddCondition turns query fields into SQL fragments that are appended to the base
 * query.
 */
namespace Jalmevik.Forest.Tiger {
	using System;
	using System.Windows.Forms;

	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

	internal class w_bill_fee_item : w_bill_acc_provider {
		public w_bill_fee_item() : base() {
			is_bill_code = "bill_156";
			is_bill_type = "费用多厂商登记单";
			// The title is the organ code without its first two characters, followed by at most
			// two characters of the configured message.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "provider";
			// This is a DataWindow expression that matches detail rows whose provider is null or
			// empty.
			dw_2.is_FindStr = "(isnull(provider) or provider='')";
			dw_2.is_Primary = "provider";
			is_verify_proc = "up_fee_item_verify";
			is_cancel_proc = "up_fee_item_rollback";
		}

		public override void ue_initializtion() {
			DSTable = "fee_fath";
			FathTable = "fee_fath";
			DetailTable = "fee_chi";
			is_query_window = "dw_bill_fee_prov_query";

			// The table names and the query window are assigned before the base initialisation
			// runs, and the DataWindow objects are assigned after it.
			base.ue_initializtion();

			dw_1.DataWindowObject = "dw_bill_fee_item_fath";
			dw_2.DataWindowObject = "dw_bill_fee_item_chi";
			dw_3.DataWindowObject = "dw_bill_fee_item_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_fee_item_fath_tree";

			// After ShareData, the tree and footer views show the same rows as dw_1, so edits to
			// the header appear in all three.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);

			// Appends one empty header row so the window opens with a row to edit.
			dw_1.InsertRow(0);
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);

			DataWindowChild dwc;
			dwc = dw_1.GetChild("organ");
			// Puts an "all stores" entry with an empty code at the top of the store dropdown.
			// Choosing it leaves organ empty, and dw_2_ItemChanged rejects an empty organ.
			dwc.InsertRow(1);
			dwc.SetItemString(1, "code", "");
			dwc.SetItemString(1, "name", "全部门店");
		}

		// 生成新的票据
		public override bool ue_addtive() {
			if(!base.ue_addtive()) return false;

			// A new bill defaults to the current organ, and the cursor moves to the fee code.
			dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
			dw_1.SetColumn("feecode");
			return true;
		}

		public override void dw_2_ItemChanged(object sender,ItemChangedEventArgs e) {
			DataWindowChild dwc = null;
			int intPosition = 0;
			string lsProvider = string.Empty;
			string lsContract_id = string.Empty;
			string lsCode = string.Empty;
			string lsOrgan = string.Empty;
			string lsCondition = string.Empty;
			DateTime fee_start = new DateTime(2000, 1, 1);
			DateTime fee_end = DateTime.Today;
			string lsValue = string.Empty;
			double ldValue = 0;

			// With no current header row there is nothing to attach a detail row to, so the edit
			// is rejected.
			if(dw_1.il_CurrentRow < 1) {
				e.Action = ItemChangedAction.Reject;
				return;
			}

			string lsID = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			lsCode = dw_1.IsItemNull(dw_1.il_CurrentRow, "feecode") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "feecode");
			lsOrgan = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
			// A missing start date defaults to a value before the lower bound checked below, and a
			// missing end date defaults to a value past the upper bound. The date check therefore
			// rejects either one, so both dates are in effect required.
			fee_start = dw_1.IsItemNull(dw_1.il_CurrentRow, "feestart") ? new DateTime(2000,1,1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "feestart");
			fee_end = dw_1.IsItemNull(dw_1.il_CurrentRow, "feeend") ? new DateTime(2099, 12, 31) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "feeend");

			if(lsID == string.Empty) {
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			if(lsCode == string.Empty) {
				MessageBox.Show("请先录入费用项目!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			if(lsOrgan == string.Empty) {
				MessageBox.Show("请先选择费用门店!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			// Accepted range: the start must be on or after the fixed lower bound, and the end
			// must be no later than one year from today.
			if(fee_start<new DateTime(2010,1,1) || fee_end>DateTime.Today.AddYears(1)) {
				MessageBox.Show("请输入正确的费用起止日期!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			switch(e.ColumnName) {
			case "provider":
				// Searches every existing detail row, so a provider already on this bill is
				// rejected.
				intPosition = dw_2.FindRow(string.Format("provider='{0}'",e.Data),1,dw_2.RowCount);
				if(intPosition > 0) {
					MessageBox.Show("该厂商己录入本单据,请检查后再继续!");
					e.Action = ItemChangedAction.Reject;
					return;
				}

				// 1 自动带出厂家对应的合同编号
				dwc = dw_2.GetChild("provider");
				// The entered code must exist in the provider dropdown's own list.
				intPosition = dwc.FindRow("code='"+e.Data+"'",1,dwc.RowCount);
				if(!(intPosition > 0)) {
					MessageBox.Show("无效的供应商编号！");
					e.Action = ItemChangedAction.Reject;
					return;
				}
				dwc = dw_2.GetChild("contractid");
				// Narrows the contract dropdown to this provider and takes the id of the last
				// remaining row. The filter stays applied on that dropdown afterwards.
				dwc.SetFilter("provider='"+e.Data+"'");
				dwc.Filter();
				if(dwc.RowCount > 0) {
					lsContract_id = dwc.GetItemString(dwc.RowCount, "id");
					dw_2.SetItemString(e.RowNumber,"contractid",lsContract_id);
				}
				else {
					MessageBox.Show("该供应商没有有效的合同号！");
					e.Action = ItemChangedAction.Reject;
					return;
				}

				// 2 自动带出对应的单价、汇率、计数目标
				dwc = dw_2.GetChild("feecode");

				// A fee term matches when its contract, store and fee code agree, its item and
				// code are non-empty, and its period covers the whole fee period: it must start on
				// or before the fee start and end on or after the fee end.
				lsCondition = string.Format(" id='{0}' and organ='{1}' and code='{2}' and enddate>=startdate and item<>'' and (not isnull(item)) and code<>'' and (not isnull(code)) and startdate<='{3}' and enddate>='{4}' ",
					lsContract_id,lsOrgan,lsCode,fee_start,fee_end);
				dwc.SetFilter(lsCondition);
				dwc.Filter();
				// If no term matches, the switch ends here. The contract id set above is kept, and
				// the default filling below still runs.
				if(dwc.RowCount > 0) 
					intPosition = dwc.RowCount;
				else
					break;

				// 3 自动带出单价、汇率
				lsValue = dwc.IsItemNull(intPosition, "unit") ? string.Empty : dwc.GetItemString(intPosition, "unit");
				// Values are copied from the last matching term; null strings become empty.
				dw_2.SetItemString(e.RowNumber, "unit", lsValue);

				lsValue = dwc.IsItemNull(intPosition, "contract_kd") ? string.Empty : dwc.GetItemString(intPosition, "contract_kd");
				dw_2.SetItemString(e.RowNumber, "contract_kd", lsValue);

				lsValue = dwc.IsItemNull(intPosition, "mark") ? string.Empty : dwc.GetItemString(intPosition, "mark");
				dw_2.SetItemString(e.RowNumber, "mark", lsValue);

				lsValue = dwc.IsItemNull(intPosition, "no") ? string.Empty : dwc.GetItemString(intPosition, "no");
				dw_2.SetItemString(e.RowNumber, "no", lsValue);

				lsValue = dwc.IsItemNull(intPosition,"counttarget") ? string.Empty : dwc.GetItemString(intPosition,"counttarget");
				dw_2.SetItemString(e.RowNumber, "counttarget", lsValue);


				// 3 自动带出价格
				ldValue = dwc.IsItemNull(intPosition, "amount") ? 0 : dwc.GetItemDouble(intPosition, "amount");
				dw_2.SetItemDouble(e.RowNumber, "amount", ldValue);

				ldValue = dwc.IsItemNull(intPosition, "sum_pay") ? 0 : dwc.GetItemDouble(intPosition, "sum_pay");
				// The term's sum_pay column feeds the row's sum_paid, and traffic_fee is reset to
				// zero.
				dw_2.SetItemDouble(e.RowNumber, "sum_paid", ldValue);

				dw_2.SetItemDouble(e.RowNumber, "traffic_fee", 0);

				break;
			}

			// The steps below run after a change to any column, not only provider. Each one fills
			// a value only when the column exists and is still empty.
			if(dw_2.DataWindowColumnExists("kd")) {
				lsValue = dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : dw_2.GetItemString(e.RowNumber, "kd");
				// A missing kd gets a new lowercase GUID.
				if(lsValue == string.Empty)
					dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
			}

			if(dw_2.DataWindowColumnExists("TICK")) {
				ldValue = dw_2.IsItemNull(e.RowNumber, "TICK") ? 0 : dw_2.GetItemDouble(e.RowNumber, "TICK");
				if(ldValue <= 0) {
					// A zero or missing TICK becomes the row number times 100; for example, row 3
					// gets 300.
					ldValue = e.RowNumber * 100;
					dw_2.SetItemDouble(e.RowNumber, "TICK", ldValue);
				}
			}

			if(dw_2.DataWindowColumnExists("id")) {
				lsValue = dw_2.IsItemNull(e.RowNumber, "id") ? string.Empty : dw_2.GetItemString(e.RowNumber, "id");
				// Links the detail row to its header by copying the bill id.
				if(lsValue == string.Empty)
					dw_2.SetItemString(e.RowNumber, "id", lsID);
			}

			// Commits the pending edit before the refresh.
			dw_2.AcceptText();
			ue_refresh();
		}

		public override string AddCondition(string  ls_item,string  ls_value) {
			string ls_condition = string.Empty;
			string lsType = string.Empty;
			// Full-width spaces are turned into ASCII spaces so that Trim removes them too.
			ls_value = ls_value.Replace("　"," ").Trim();

			// An empty field or value adds no condition.
			if(ls_item == string.Empty || ls_value == string.Empty) return ls_condition;

			switch(ls_item.ToLower()) {
			case "provider":
				// Single quotes are doubled for the SQL literal. A bill matches if any of its
				// detail rows has a provider that starts with the value.
				ls_condition = string.Format(" and fee_fath.id in(select id from fee_chi where provider like '{0}%') ",ls_value.Replace("'", "''"));
				break;
			case "feecode":
				// The fee code is matched by name prefix in class '55' of code_list.
				ls_condition = string.Format(" and fee_fath.feecode in (select code from code_list where class='55' and name like '{0}%') ", ls_value.Replace("'", "''"));
				break;
			case "organ":
				ls_condition = string.Format(" and fee_fath.organ='{0}' ", ls_value.Replace("'", "''"));
				break;
			case "type":
				ls_condition = string.Format(" and fee_fath.type='{0}' ", ls_value.Replace("'", "''"));
				break;
			default:
				// Any field not handled here is passed to the base class.
				ls_condition = base.AddCondition(ls_item, ls_value);
				break;
			}

			return ls_condition;
		}
	}
}
