/*
 * Sets up the member limited-quantity promotion bill on the adjust base, using the discount verify
 * and treasurer procedures and the hyxl layouts. A new header gets the user's organ list and a
 * week-long period. When a detail code is entered, the base handler resolves it, the row is tied
 * to the bill, its new prices are cleared, and a special cost is looked up in specicost_info to
 * fill provider and cost_new. Each edit that passes the guards ends with ue_refresh.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Windows.Forms;
	using System.Data;
	using System.Collections.Generic;
	using g;
	using Sybase.DataWindow;
	using System.Drawing.Printing;
	using System.Text;
	
	// 会员限量促销
	internal class w_bill_hyxl : w_bill_adjust {
		
		public w_bill_hyxl () {}//构造函数
		
		// override function
		public override void ue_initializtion () {
			this.is_bill_code = "bill_184";
			this.is_bill_type = "会员限量促销";
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
			this.is_verify_proc = "up_agio_verify";
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable ="adjust_chi";
			this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			// Stop and postpone are appended to the comma-delimited menu list after base setup;
			// the tree and footer then share the header rows, and one empty header row is
			// appended.
			this.is_MenuItems += ",m_stop,m_postpone,";
			this.is_treasurer_proc = "up_agio_treasurer";
			this.dw_1.DataWindowObject = "dw_bill_hyxl_fath";
			this.dw_2.DataWindowObject = "dw_bill_hyxl_chi";
			this.dw_3.DataWindowObject = "dw_bill_hyxl_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_hyxl_fath_tree";
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
		}
		public override bool ue_addtive () {
			string ls_organ = string.Empty;
			if(!base.ue_addtive())
				return false;
			// The organ list comes from the user. If the user has none and the organ has a
			// centerid, the organ's OrganList is used instead.
			ls_organ = this.UserInfo.GetString("organ");
			if(this.OrganInfo.GetString("centerid") != string.Empty && ls_organ == string.Empty)
				ls_organ = this.OrganInfo.GetString("OrganList");
			if(ls_organ != string.Empty)
				ls_organ = ("," + ls_organ + ",").Replace(",,",",");
			this.dw_1.SetItemString(dw_1.il_CurrentRow,"moreitem",ls_organ);
			this.dw_1.SetItemDateTime(dw_1.il_CurrentRow,"startdate",DateTime.Today);
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow,"enddate",System.DateTime.Today.AddDays(7));
			return true;
		}
		//验证数据完整性
		public override bool ue_CheckData (int ai_state) {
			return base.ue_CheckData(ai_state);
		}
		public override void dw_2_ItemChanged(object sender,Sybase.DataWindow.ItemChangedEventArgs e) {
			DateTime ldt_old = new DateTime(1900,1,1);
			DateTime ldt_new = new DateTime(1900,1,1);
			string ls_searchcode = string.Empty;
			string ls_yghao0 = string.Empty;
			string ls_yghao_new = string.Empty;
			double ld_cost_new = 0.0;
			string ls_1 = string.Empty;
			// Detail edits need a current header row that has an id. Otherwise the edit is
			// rejected, and a missing id also brings a prompt to add a bill first.
			if(this.dw_1.il_CurrentRow < 1) {
				e.Action = ItemChangedAction.Reject;
				return;
			}
			string ls_fath =this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"id") == true? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow,"id");
			if(ls_fath  == string.Empty) {
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			switch (e.ColumnName) {
				case "code":
					// The base resolves the code first, and a rejection there ends the handling
					// without a refresh.
					base.dw_2_ItemChanged(sender,e);
					if(e.Action == ItemChangedAction.Reject)
						return;
					// A null start counts as 1901-01-01 and a null end as 1900-01-01. The cost
					// lookup therefore runs only when an end date is set and, if a start date is
					// set, the end is not before it.
					ldt_old = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"startdate") == true? new DateTime(1901,1,1) : this.dw_1.GetItemDateTime(this.dw_1.il_CurrentRow,"startdate");
					ldt_new = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"enddate") == true? new DateTime(1900,1,1) : this.dw_1.GetItemDateTime(this.dw_1.il_CurrentRow,"enddate");
					e.Action = ItemChangedAction.RejectAndAllowFocusChange;
					// The row is tied to the current corp and bill and committed, then its new
					// price, discount and member price are set to null.
					this.dw_2.SetItemString(e.RowNumber,"corpid",SYS.corpid);
					this.dw_2.SetItemString(e.RowNumber,"id",ls_fath);
					this.dw_2.AcceptText();
					double ld_tmp = this.dw_2.GetItemDouble(e.RowNumber,"price_old");
					ld_tmp = this.dw_2.GetItemDouble(e.RowNumber,"memp_old");
					this.dw_2.SetItemNull(e.RowNumber,"price_new");
					this.dw_2.SetItemNull(e.RowNumber,"agio");
					this.dw_2.SetItemNull(e.RowNumber,"memp_new");
					ls_searchcode = this.dw_2.IsItemNull(e.RowNumber,"code") == true? string.Empty : this.dw_2.GetItemString(e.RowNumber,"code");
					if(ldt_new >= ldt_old && ls_searchcode != string.Empty) {
						// The query picks the lowest positive special cost for this code and
						// store, among periods that have not ended and start no more than five
						// days from now. Both values pass through SqlText first.
						ls_1 = string.Format(@"select provider ,spec_costprice from specicost_info 
							where startdate<=date_add(now(),interval 5 day) 
								and enddate>=date_format(now(),'%Y-%m-%d') 
								and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1",SqlText(ls_searchcode),SqlText(SYS.organ_code));
						List<xdic> LLsql = zg.GetSQLJSon(ls_1) as List<xdic>;
						// A hit with a provider sets provider and cost_new. A hit with an empty
						// provider leaves both as they were, and no hit sets cost_new to null.
						if (LLsql.Count > 0) {
							ls_yghao0 = ForestJson.GetItem(LLsql[0], "provider");
							if (ls_yghao0 != string.Empty) {
								this.dw_2.SetItemString(e.RowNumber, "provider", ls_yghao0);
								ld_cost_new = ForestJson.GetItemDouble(LLsql[0], "spec_costprice");
								this.dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_cost_new);
							}
						} else {
							this.dw_2.SetItemNull(e.RowNumber, "cost_new");
						}
					}
					break;
				default :
					base.dw_2_ItemChanged(sender,e);
					break;
			}
			this.ue_refresh();
		}
		/// <summary>
		/// Null becomes empty, then each backslash and each single quote is doubled, so a'b becomes
		/// a''b inside the quoted literal.
		/// </summary>
		private static string SqlText (string as_value) {
			return (as_value ?? string.Empty).Replace("\\","\\\\").Replace("'","''");
		}
		public override void ue_DataWindowButtonClicked () {
			base.ue_DataWindowButtonClicked("organ");
		}
		//通用按钮定义
		public override string GetButtonClickType (string as_name) {
			string ls_type = as_name;
			switch(as_name) {
				// Here only vip_type maps to the member-type picker, while moreitem opens the
				// organ picker and other names pass through.
				case "vip_type":
					ls_type = "vip_type";
					break;
				case "moreitem":
					ls_type = "organ";
					break;
			}
			return ls_type;
		}
	}
}
