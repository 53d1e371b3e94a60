/*
 * Handles the expense reimbursement bill (费用报销单), kept in balance_fath headers and balance_chi
 * details and verified or rolled back through its own procedures. Header edits check the claimant
 * against the provider dropdown. For loan-offset bills they pick a loan from the zgcode dropdown,
 * filtered to that claimant, and copy its amount into stock_cost. ue_verify later compares
 * stock_cost with sell_cost, which ue_save fills from the detail total. Detail edits need a header
 * with an id and a provider, and they fill a kd guid and a TICK order value when these are
 * missing. The query overrides build SQL fragments and wrap detail filters in an exists subquery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_fee : w_basic_zgbill
	{
		public w_bill_fee()
		{
			this.is_bill_code = "bill_055";
			this.is_bill_type = "费用报销单";
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			this.dw_2.is_LastColumn = "remark";
			this.dw_2.is_FirstColumn = "voucher";
			this.dw_2.is_FindStr = "(isnull(voucher) or voucher='')";
			this.dw_2.is_Primary = "voucher";	
			this.is_verify_proc = "up_fee_verify";	
			this.is_cancel_proc = "up_fee_rollback";	
		}
		
		public  override void ue_initializtion()
		{
			this.DSTable = "balance_fath";
			this.FathTable = "balance_fath";
			this.DetailTable = "balance_chi";
			this.is_query_window = "dw_bill_fee_query";		
			base.ue_initializtion();
			this.dw_1.DataWindowObject = "dw_bill_fee_fath";
			this.dw_2.DataWindowObject = "dw_bill_fee_chi";
			this.dw_3.DataWindowObject = "dw_bill_fee_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_fee_fath_tree";
			
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
		}
				
		public override bool ue_addtive()
		{	
			if(!base.ue_addtive())return false;
			this.dw_1.SetItemString(dw_1.il_CurrentRow,"organ",SYS.organ_code);
			this.dw_1.SetColumn("provider");
			return true;			
		}
		
		/// <summary>
		/// Refuses detail edits until the current header has an id and a provider, so every detail
		/// row can be tied to a bill.
		/// </summary>
		public override void dw_2_ItemChanged(object sender,ItemChangedEventArgs e)
		{
			string ls_tick_str = string.Empty;
			double ld_tick_value = 0;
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
				// Uses the new value in e.Data. A value of 1 sets reced_sum to occur_sum minus
				// sum_paid, so 800 and 300 give 500. Anything else sets it to 0.
				case "resu":
				double ld_occur_sum = this.dw_2.IsItemNull(e.RowNumber,"occur_sum") ? 0 : this.dw_2.GetItemDouble(e.RowNumber,"occur_sum");
	            double ld_sum_paid = this.dw_2.IsItemNull(e.RowNumber,"sum_paid") ? 0 : this.dw_2.GetItemDouble(e.RowNumber,"sum_paid");
				double ld_reced_sum = ld_occur_sum - ld_sum_paid;
				dw_2.SetItemDouble(e.RowNumber,"reced_sum",e.Data == "1" ? ld_reced_sum : 0);
				break;				
			}	
			// The kd and TICK steps run only when the bound DataWindow object has those columns.
			// kd gets a new lowercase guid only while it is null or empty.
			if(dw_2.DataWindowColumnExists("kd"))
			{
				ls_tick_str = this.dw_2.IsItemNull(e.RowNumber,"kd") ? string.Empty : this.dw_2.GetItemString(e.RowNumber,"kd");
				if(ls_tick_str == string.Empty) dw_2.SetItemString(e.RowNumber,"kd",Guid.NewGuid().ToString().ToLower());			
			}
			if(dw_2.DataWindowColumnExists("TICK"))
			{
				ld_tick_value = this.dw_2.IsItemNull(e.RowNumber,"TICK") ? 0 : this.dw_2.GetItemDouble(e.RowNumber,"TICK");
				// A missing or non-positive TICK becomes the row number times 100, so row 3 gets
				// 300. An existing positive value is kept.
				if(ld_tick_value <= 0)
				 {
					ld_tick_value = e.RowNumber * 100;
					dw_2.SetItemDouble(e.RowNumber,"TICK",ld_tick_value);
				 }
			}
			dw_2.SetItemString(e.RowNumber,"corpid",SYS.corpid);
			dw_2.SetItemString(e.RowNumber,"id",ls_fath_id);
			dw_2.AcceptText();
			ue_refresh();				
		}
		public override bool  ue_save()
		{
			double sell_cost = 0;
			double sell_cost_old = 0;
			// compute_10 is read from detail row 1; with no detail rows the total is 0.
			sell_cost = this.dw_2.RowCount > 0 ? this.dw_2.GetItemDouble(1,"compute_10") : 0;
			sell_cost_old = this.dw_1.GetItemDouble(dw_1.il_CurrentRow,"sell_cost");
			// sell_cost is written only when it differs from the value already on the header.
			if(sell_cost != sell_cost_old) dw_1.SetItemDouble(dw_1.il_CurrentRow,"sell_cost",sell_cost);			
			return base.ue_save();
		}
		public override bool ue_verify()
		{
			string contractid = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"contractid") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow,"contractid");
			// A loan-offset bill whose expense exceeds the loan needs a Yes to continue. No or
			// Cancel returns false before the base verify runs.
			if(contractid == "借款冲抵")
			{
				double stock_cost = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"stock_cost") ? 0 : this.dw_1.GetItemDouble(dw_1.il_CurrentRow,"stock_cost");
				double sell_cost = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"sell_cost") ? 0 : this.dw_1.GetItemDouble(dw_1.il_CurrentRow,"sell_cost");
				if(sell_cost > stock_cost)
				{
					var ss = MessageBox.Show("费用金额大于借款金额，超出部份将以现金支付，是否继续？",
					                         "提示",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question);
					if(ss != DialogResult.Yes) 
					{
						return false;
					}
				}
			}
			return base.ue_verify();
		}	
		public override void dw_1_ItemChanged(object sender,ItemChangedEventArgs e)
        {
			string ls_provider = string.Empty;
            string ls_account_code = string.Empty;
			int li_row = 0;
			DataWindowChild ldwc_child = null;
			List<string> ms_provider = new List<string>();
            string ls_organ = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"organ") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow,"organ");
			
			switch(e.ColumnName)
			{
				// The typed code must exist in the provider dropdown's code column, or the change
				// is rejected. Either way the method returns here without touching stock_cost.
				case "provider":
				ldwc_child = this.dw_1.GetChild(e.ColumnName);
  				li_row = ldwc_child.FindRow("code='"+e.Data+"'",1,ldwc_child.RowCount);
                if(li_row <= 0)
                {
                    System.Windows.Forms.MessageBox.Show("无效的员工编号！");
                    e.Action = ItemChangedAction.Reject;
                }
				return;
				case "contractid":
				// Choosing 借款冲抵 filters the zgcode dropdown to this provider's loans and takes the
				// first loan's account_code. If there are no loans, the change is rejected. Any
				// other contract value returns with nothing else done.
				if(e.Data == "借款冲抵")
				{
					ls_provider = this.dw_1.IsItemNull(e.RowNumber,"provider") ? string.Empty 
					    : this.dw_1.GetItemString(e.RowNumber,"provider");
					ldwc_child = this.dw_1.GetChild("zgcode");
				    ldwc_child.SetFilter("client='"+ls_provider+"'");
                    ldwc_child.Filter();
					if(ldwc_child.RowCount == 0)
					{
						MessageBox.Show("该员工无借款！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ls_account_code = ldwc_child.GetItemString(1,"account_code");	
				}
				else return;
			    break;
				case "zgcode":
					// Picking a loan directly looks up the chosen account_code in the zgcode
					// dropdown.
					ls_account_code = e.Data;					
					ldwc_child = this.dw_1.GetChild(e.ColumnName);
			break;
				default:
					return;
			}
			// Both remaining cases share this tail. The provider is re-read and must be set, the
			// dropdown is filtered to it, and the account code must be found in the filtered rows.
			ls_provider = this.dw_1.IsItemNull(e.RowNumber,"provider") ? string.Empty 
					    : this.dw_1.GetItemString(e.RowNumber,"provider");					
			if(ls_provider == string.Empty)
			{
				MessageBox.Show("请先正确设置费用报销人员！");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			ldwc_child.SetFilter("client='"+ls_provider+"'");
			ldwc_child.Filter();
			li_row = ldwc_child.FindRow("account_code='"+ls_account_code+"'",1,ldwc_child.RowCount);
			if(li_row <= 0)
			{
				 System.Windows.Forms.MessageBox.Show("无效的借款项目！");
				 e.Action = ItemChangedAction.Reject;
				 return;
			}
			// The matched loan's amount becomes stock_cost, the figure ue_verify weighs against
			// sell_cost.
			double ld_stock_cost = ldwc_child.GetItemDouble(li_row,"amount");
			dw_1.SetItemDouble(e.RowNumber,"stock_cost",ld_stock_cost);
		 }
        public override void dw_2_ItemFocusChanged(object sender,ItemFocusChangedEventArgs e)
        {			
		}
        public override void dw_1_ItemFocusChanged(object sender,ItemFocusChangedEventArgs e)
        {
			// Nothing is filtered without a current row that has an id, or while ib_verify is
			// true.
			if(dw_1.il_CurrentRow <= 0) return;
			string fath_id = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"id") ? string.Empty 
			                           : this.dw_1.GetItemString(dw_1.il_CurrentRow,"id");
			if(fath_id == string.Empty) return;
			if(ib_verify) return;
			Sybase.DataWindow.DataWindowChild lDwc_Child = null;
			string  ls_filter = string.Empty;
			string ls_zgclient = string.Empty;
			string ls_account_code = string.Empty;
			switch(e.ColumnName)
			{
				// Restricts the zgcode dropdown to the current provider's rows as focus enters it,
				// so only that person's loans are offered. Other columns go to the base handler
				// and leave the filter string empty, so no filter is applied.
				case "zgcode":
				lDwc_Child = this.dw_1.GetChild(e.ColumnName);
				ls_zgclient = this.dw_1.IsItemNull(e.RowNumber,"provider") ? string.Empty : this.dw_1.GetItemString(e.RowNumber,"provider");
				ls_filter = string.Format("client='{0}'",ls_zgclient);
				break;
			   default:
				base.dw_1_ItemFocusChanged(sender,e);
				break;
			}
			if(ls_filter != string.Empty)
				{
                  lDwc_Child.SetFilter(ls_filter);
                  lDwc_Child.Filter();
               }
	    }
		public override string AddDetailCondition(string ls_item,string ls_data)
		{
			string  ls_condition = string.Empty;
			string  ls_t = string.Empty;
			string  ls_str = string.Empty; 
			switch(ls_item)
			{				
				case "name":
                    // name searches detail vouchers by substring, with quotes doubled. A null
                    // value produces like '%%'.
                    ls_condition = string.Format(" and balance_chi.voucher like '%{0}%' ",(ls_data ?? string.Empty).Replace("'", "''"));
                break; 
                default:
				    ls_condition = base.AddDetailCondition(ls_item,ls_data);
                break;
            }
			return ls_condition;		
		}
		public override string  AddCondition(string ls_item,string ls_value)
        {
            string condition = string.Empty;
            string fath_id = string.Empty;
		    // Full-width spaces become ordinary spaces before trimming. An empty field or value
		    // adds no condition.
		    ls_value = ls_value.Replace("　"," ").Trim();
            if(ls_item == string.Empty || ls_value == string.Empty) return condition;
            switch(ls_item.ToLower())
            {
				case "organ":
                // Organ matches anywhere in the value, not only as a prefix.
                condition = string.Format(" and balance_fath.organ like '%{0}%' ",ls_value.Replace("'", "''"));
                break;
				default:
                condition = base.AddCondition(ls_item,ls_value);
                break;
            }
            return condition;
        }
		
		public override string GetDetailQueryString(string ls_detail_where)
        {
			// Wraps detail filters in an exists test on matching ids. For example, ' and
			// balance_chi.voucher like '%x%' ' becomes ' and exists(select 1 from balance_chi
			// where balance_chi.id=balance_fath.id  and balance_chi.voucher like '%x%'  ) '.
			ls_detail_where = string.Format(" and exists(select 1 from {0} where {0}.id={2}.id {1} ) ",
			                                   this.DetailTable,ls_detail_where,this.FathTable);
			return ls_detail_where;        
        }		
	}
}
