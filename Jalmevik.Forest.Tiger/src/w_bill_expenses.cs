/*
 * Handles the operating-expense registration bill (经营费用登记单), stored in balance_fath headers and
 * balance_chi details. A new header is stamped with the current organ. Detail edits are refused
 * until the header has an id and a provider, and each accepted edit stamps corpid and the header
 * id on the row before refreshing. Saving copies the detail total compute_10 into the header's
 * sell_cost, which ue_verify compares with stock_cost for loan-offset bills.
 */
using System;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_expenses :w_basic_zgbill
	{
		public w_bill_expenses()
		{
			this.is_bill_code = "bill_056";
			this.is_bill_type = "经营费用登记单";
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);		
			this.dw_2.is_LastColumn = "remark";
			this.dw_2.is_FirstColumn = "voucher";
			this.dw_2.is_FindStr = "(isnull(voucher) or voucher='')";
			this.dw_2.is_Primary = "voucher";		
			this.is_verify_proc = "up_expenses_verify";		
			this.is_cancel_proc = "up_expenses_rollback";				
			
		}
		
		public  override void ue_initializtion()
		{
			this.DSTable = "balance_fath";
			this.FathTable = "balance_fath";
			this.DetailTable = "balance_chi";
			this.is_query_window = "dw_bill_expenses_query";
			base.ue_initializtion();
			this.dw_1.DataWindowObject = "dw_bill_expenses_fath";
			this.dw_2.DataWindowObject = "dw_bill_expenses_chi";
			this.dw_3.DataWindowObject = "dw_bill_expenses_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_expenses_fath_tree";
			
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
		}
		/// <summary>
		/// The organ is stamped and focus moved to provider only after the base add succeeds.
		/// </summary>
		public override bool ue_addtive()
		{	
			if(!base.ue_addtive())return false;
			this.dw_1.SetItemString(dw_1.il_CurrentRow,"organ",SYS.organ_code);
			this.dw_1.SetColumn("provider");
			return true;			
		}
		
		public override void dw_2_ItemChanged(object sender,ItemChangedEventArgs e)
		{
			// With no current header row there is no header id to copy, so the edit is rejected
			// without a message.
			if(dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			string   ls_fath_id = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"id") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow,"id");
			string   ls_provider = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"provider") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow,"provider");			
			
			if(ls_fath_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}						
			if(ls_provider == string.Empty)
			{
				MessageBox.Show("请先录入供应商!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			switch(e.ColumnName)
			{
				// e.Data holds the new value before it is accepted. A value of 1 sets reced_sum to
				// what is still owed, with nulls counting as 0: occur_sum 500 and sum_paid 200
				// give 300. Any other value clears reced_sum to 0.
				case "resu":
				double ld_occur_sum = this.dw_2.IsItemNull(e.RowNumber,"occur_sum") ? 0 : this.dw_2.GetItemDouble(e.RowNumber,"occur_sum");
	            double ld_sum_paid = this.dw_2.IsItemNull(e.RowNumber,"sum_paid") ? 0 : this.dw_2.GetItemDouble(e.RowNumber,"sum_paid");
				double ld_reced_sum = ld_occur_sum - ld_sum_paid;
				dw_2.SetItemDouble(e.RowNumber,"reced_sum",e.Data == "1" ? ld_reced_sum : 0);
				break;				
			}	
			// Every accepted detail edit stamps the row with corpid and the header id, which ties
			// it to its bill.
			dw_2.SetItemString(e.RowNumber,"corpid",SYS.corpid);
			dw_2.SetItemString(e.RowNumber,"id",ls_fath_id);
			dw_2.AcceptText();
			ue_refresh();				
		}
		public override bool  ue_save()
		{
			double sell_cost = 0;
			// compute_10 is read from detail row 1; with no detail rows the cost stays 0.
			if(this.dw_2.RowCount > 0)
				sell_cost = this.dw_2.GetItemDouble(1,"compute_10");
			dw_1.SetItemDouble(dw_1.il_CurrentRow,"sell_cost",sell_cost);			
			return base.ue_save();
		}
		public override bool ue_verify()
		{
			string contractid = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"contractid") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow,"contractid");
			// Only 借款冲抵 (loan offset) bills compare the expense with the loan. For example,
			// sell_cost 1200 over stock_cost 1000 asks whether to pay the excess in cash.
			if(contractid == "借款冲抵")
			{
				double stock_cost = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"stock_cost") ? 0 : this.dw_1.GetItemDouble(dw_1.il_CurrentRow,"stock_cost");
				double sell_cost = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"sell_cost") ? 0 : this.dw_1.GetItemDouble(dw_1.il_CurrentRow,"sell_cost");
				if(sell_cost > stock_cost)
				{
					var ss = MessageBox.Show("费用金额大于借款金额，超出部份将以现金支付，是否继续？",
					                         "提示",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question);
					// No and Cancel both stop verification.
					if(ss != DialogResult.Yes) 
					{
						return false;
					}
				}
			}
			return base.ue_verify();
		}	
		/// <summary>
		/// The empty body means header edits run no column logic here, and the base handler is not
		/// called.
		/// </summary>
		public override void dw_1_ItemChanged(object sender,ItemChangedEventArgs e)
        {
		}
	}	
}
