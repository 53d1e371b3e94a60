/*
 * Drives the bill window for special adjustments to payables. The header row in dw_1 carries the
 * provider, contract, store and business date, and each detail row in dw_2 is keyed by a document
 * code. Any detail edit is rejected until the header is complete and the business date is in
 * range. A detail code already on the bill is also rejected. AddCondition maps query fields to SQL
 * fragments, and the "type" field adds no condition.
 */
namespace Jalmevik.Forest.Tiger {
	using System;
	using System.Windows.Forms;

	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

	internal class w_bill_feeadjust : w_bill_acc_provider {
		public w_bill_feeadjust() : base() {
			is_bill_code = "bill_158";
			is_bill_type = "应付款专项调整单";
			// Substring(2) throws when the organ code is shorter than two characters; at most
			// the first two characters of the configured message are used.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			// Detail rows are keyed by code rather than by provider, since the provider is fixed
			// in the header.
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "code";
			dw_2.is_FindStr = "(isnull(code) or code='')";
			dw_2.is_Primary = "code";
			is_verify_proc = "up_feeadjust_verify";
			is_cancel_proc = "up_feeadjust_rollback";
		}

		public override void ue_initializtion() {
			DSTable = "fee_fath";
			FathTable = "fee_fath";
			DetailTable = "fee_chi";
			is_query_window = "dw_bill_feeadjust_query";

			base.ue_initializtion();

			dw_1.DataWindowObject = "dw_bill_feeadjust_fath";
			dw_2.DataWindowObject = "dw_bill_feeadjust_chi";
			dw_3.DataWindowObject = "dw_bill_feeadjust_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_feeadjust_fath_tree";

			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);

			dw_1.InsertRow(0);
		}

		// 生成新的票据
		public override bool ue_addtive() {
			if(!base.ue_addtive()) return false;
			dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
			// After a new bill is created, the cursor moves to the provider, which detail edits
			// require.
			dw_1.SetColumn("provider");
			return true;
		}

		public override void dw_2_ItemChanged(object sender,ItemChangedEventArgs e) {
			int intPosition = 0;
			string lsProvider = string.Empty;
			string lsContract_id = string.Empty;
			string lsOrgan = string.Empty;
			DateTime fee_date = new DateTime(2000, 1, 1);

			if(dw_1.il_CurrentRow < 1) {
				e.Action = ItemChangedAction.Reject;
				return;
			}

			string lsID = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			lsOrgan = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
			lsProvider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
			lsContract_id = dw_1.IsItemNull(dw_1.il_CurrentRow,"contractid") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"contractid");
			// A missing business date defaults to a value past the upper bound checked below, so
			// the date is in effect required.
			fee_date = dw_1.IsItemNull(dw_1.il_CurrentRow, "busdate") ? new DateTime(2099, 12, 31) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "busdate");

			if(lsID == string.Empty) {
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			if(lsProvider == string.Empty) {
				MessageBox.Show("请先录入厂商编码!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			if(lsOrgan == string.Empty) {
				MessageBox.Show("请先选择费用门店!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			// A contract must be chosen in the header before any detail row can be edited.
			if(lsContract_id == string.Empty) {
				MessageBox.Show("请先选择厂商合同!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			if(fee_date<new DateTime(2010,1,1) || fee_date>DateTime.Today.AddYears(1)) {
				MessageBox.Show("请输入正确的调整日期!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			switch(e.ColumnName) {
			case "code":
				// Searches every existing detail row, so a repeated document code is rejected.
				intPosition = dw_2.FindRow(string.Format("code='{0}'",e.Data),1,dw_2.RowCount);
				if(intPosition > 0) {
					MessageBox.Show("该单据号己经录入!");
					e.Action = ItemChangedAction.Reject;
					return;
				}
				break;
			}

			// Only refreshes the view. Nothing is committed or defaulted here, unlike the fee item
			// bill.
			ue_refresh();
		}

		public override string AddCondition(string  ls_item,string  ls_value) {
			string ls_condition = string.Empty;
			string lsType = string.Empty;
			ls_value = ls_value.Replace("　"," ").Trim();

			if(ls_item == string.Empty || ls_value == string.Empty) return ls_condition;

			switch(ls_item.ToLower()) {
			case "provider":
				// The provider is matched exactly on the header, not by prefix.
				ls_condition = string.Format(" and fee_fath.provider= '{0}' ", ls_value.Replace("'", "''"));
				break;
			case "sourceid":
				// A bill matches if any of its detail codes starts with the value.
				ls_condition = string.Format(" and fee_fath.id in (select id from fee_chi where code like '{0}%') ", ls_value.Replace("'", "''"));
				break;
			case "organ":
				ls_condition = string.Format(" and fee_fath.organ='{0}' ", ls_value.Replace("'", "''"));
				break;
			case "type":
				// "type" gives an empty condition, so it is ignored instead of being passed to the
				// base.
				break;
			default:
				ls_condition = base.AddCondition(ls_item, ls_value);
				break;
			}

			return ls_condition;
		}
	}
}
