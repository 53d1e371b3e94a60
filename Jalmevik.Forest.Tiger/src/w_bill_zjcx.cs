/*
 * A "消费中奖赠送促销" promotion bill kept in adjust_fath and adjust_chi. The constructor registers the
 * window's option set. Initialization sets the procedures, tables and DataWindows and puts the
 * voucher validity in the header text. New bills get organ and date defaults. The "售价平衡" action
 * spreads the header spec_price over the detail rows as new prices. Editing a detail row numbers
 * it as a prize level and stamps it with the header id and helper columns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;

//订单票据：消费中奖赠送
namespace Jalmevik.Forest.Tiger {
	internal class w_bill_zjcx:w_bill_adjust {		
		public w_bill_zjcx() {
			// Each xdic is built from alternating key/value pairs. The list is stored under
			// ApplicationConfig in this class's appconfig entry, which must already exist as an
			// xdic, or the indexer throws NullReferenceException.
			List<xdic> config = new List<xdic>();
			config.Add(new xdic(new object[]{"code","打印中奖信息","title","打印中奖信息","type","checkbox","text","打印中奖信息","value","打印中奖信息\tYES/打印中奖信息\tNO","default","NO","tips",""}));
			config.Add(new xdic(new object[]{"code","AutoTre","title","单据自动复核","type","checkbox","text","单据自动复核","value","单据自动复核\tYES/单据自动复核\tNO","default","NO","tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}));
			config.Add(new xdic(new object[]{"code","ZJQ_ValiDays","title","券有效期","type","text","value","","default","30"}));
			config.Add(new xdic(new object[]{"code","remark","title","备注","type","text","value","","default",""}));
			(appconfig[this.ClassName] as xdic)["ApplicationConfig"] = config;
		}			
        public override void ue_initializtion() {			
            string message = string.Empty;			
            this.is_bill_code = "bill_090";
            this.is_bill_type = "消费中奖赠送促销";
            // Substring(2) needs organ_code to be at least 2 characters, otherwise
            // ArgumentOutOfRangeException is thrown. A config message shorter than 2 characters
            // is used whole.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
            // The verify procedure, tables and query window are set before the base
            // initialization. The treasurer procedure, menu items and DataWindows are set after
            // it.
            this.is_verify_proc = "up_zjcx_verify";
			this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
    
            this.is_treasurer_proc = "up_zjcx_treasurer";
            // The commas around the added menu names keep them separated within the existing comma
            // list.
            this.is_MenuItems += ",m_stop,m_postpone,";
            this.dw_1.DataWindowObject = "dw_bill_zjcx_fath";
            this.dw_2.DataWindowObject = "dw_bill_zjcx_chi";
            this.dw_2.Modify("code.tabsequence=0"); // 明细是中奖级别, 级别号由窗口编排 (001, 002 ...)
            this.dw_3.DataWindowObject = "dw_bill_zjcx_foot";
            this.dw_tree.DataWindowObject = "dw_bill_zjcx_tree";			
			
			// When the configured value is not numeric, 30 is used, so the header text reads
			// "中奖券有效期为30天".
			message = GetWindowConfig("ValiDays","message","");
			if(!base_function.IsNumber(message)) message = "30";
			this.dw_1.Modify("t_10.text='先根据中奖机率,判断是否中奖,再判断中哪一级的奖!(中奖券有效期为" + message + "天)'");

        }
		
		/// <summary>
		/// Defaults are filled only if the base add succeeds. moreitem is wrapped in commas, as
		/// ",organ,". The end date is seven days after today.
		/// </summary>
		public override bool ue_addtive() {
			if(!base.ue_addtive()) return false;
			if (this.CenterID != string.Empty) this.dw_1.SetItemString(this.dw_1.il_CurrentRow,"moreitem","," + SYS.organ_code + ",");
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow,"startdate",DateTime.Today);
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow,"enddate",DateTime.Today.AddDays(7));
			return true;
		}

	 	/// <summary>
	 	/// The parameterless click forwards to the overload with "organ".
	 	/// </summary>
	 	public override void ue_DataWindowButtonClicked() {
	 		this.ue_DataWindowButtonClicked("organ");
	 	}
	 	
	 	/// <summary>
	 	/// The action name is taken from a Button's text or from a string sender. Any other sender
	 	/// leaves it empty, which falls through to the base handler.
	 	/// </summary>
	 	public override void RightMenuClicked(object sender,EventArgs e) {
	 		string ls_value = string.Empty;
			decimal ldc_goods_sell = 0;
			decimal ldc_spec_price = 0;
			decimal ldc_amount = 0;
			decimal ldc_price_old = 0;
			decimal ldc_price_new = 0;
			if(sender is Button) {
				ls_value = (sender as Button).Text;
			} else if (sender is string) {
	 			ls_value = sender as string;			
	 		}
	 		switch (ls_value) {
				case "售价平衡":
					// The goods total is read from compute_2 on row 1. spec_price comes from the
					// current header row. If either is zero or below, the method returns and
					// nothing changes.
					ldc_goods_sell = this.dw_2.IsItemNull(1,"compute_2") ? 0 : this.dw_2.GetItemDecimal(1,"compute_2");
					ldc_spec_price = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"spec_price") ? 0 : this.dw_1.GetItemDecimal(this.dw_1.il_CurrentRow,"spec_price");
					if(ldc_goods_sell <= 0 || ldc_spec_price <= 0) return;
					this.dw_2.DeleteEmptyRow("");
					for (int i=1;i<=this.dw_2.RowCount;i++) {
						ldc_amount = this.dw_2.IsItemNull(i,"amount") ? 0 : this.dw_2.GetItemDecimal(i,"amount");
						ldc_price_old = this.dw_2.IsItemNull(i,"price_old") ? 0 : this.dw_2.GetItemDecimal(i,"price_old");
						// Each row gets the share of spec_price matching its share of compute_2,
						// divided back to a unit price and rounded to 2 places. Example:
						// spec_price 90, compute_2 100, price_old 20, amount 2 gives 90*(40/100)/2
						// = 18.00. Rows with a zero amount are skipped, and DeleteEmptyRow
						// above runs first so blank rows are not included.
						if(ldc_amount == 0) continue;
						ldc_price_new = Math.Round((ldc_spec_price * (ldc_price_old * ldc_amount / ldc_goods_sell)) / ldc_amount,2);
						this.dw_2.SetItemDecimal(i,"price_new",ldc_price_new);
					}
					// compute_3 is re-read after the new prices are written, so it reflects them.
					ldc_goods_sell = this.dw_2.IsItemNull(1,"compute_3") ? 0 : this.dw_2.GetItemDecimal(1,"compute_3");
					if(ldc_goods_sell != ldc_spec_price && this.dw_2.RowCount > 0) {
						ldc_price_new = this.dw_2.IsItemNull(this.dw_2.RowCount,"price_new") ? 0 : this.dw_2.GetItemDecimal(this.dw_2.RowCount,"price_new");
						// Per-row rounding can leave compute_3 a few cents off spec_price. The
						// gap is spread over the last row's amount and added to its unit price.
						ldc_amount = this.dw_2.IsItemNull(this.dw_2.RowCount,"amount") ? 0 : this.dw_2.GetItemDecimal(this.dw_2.RowCount,"amount");
						// Example: spec_price 90, compute_3 89.97, last amount 3 gives 0.03/3 =
						// 0.01 added to the last unit price. With a zero amount, the whole gap is
						// added.
						ldc_price_new += ldc_amount == 0 ? (ldc_spec_price - ldc_goods_sell) : Math.Round((ldc_spec_price - ldc_goods_sell) / ldc_amount,2);//差额追加到最后一笔明细去
						this.dw_2.SetItemDecimal(this.dw_2.RowCount,"price_new",ldc_price_new);
					}
					// Save is enabled only when some row actually changed.
					if (this.dw_2.ModifiedCount > 0) ue_setMenu("m_save","enabled","true");
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
	 	}

	 	public override void dw_2_ItemChanged(object sender,ItemChangedEventArgs e) {
	 		string ls_value = string.Empty;
	 		List<string> lds_cols = new List<string>();
	 		string ls_mbprc = string.Empty;
	 		string ls_plunm = string.Empty;
	 		double ls_nd = 0;
	 		int li_row = 0;
	 		// Edits are rejected until a header row is selected and has an id.
	 		if(this.dw_1.il_CurrentRow < 1) {
	 			e.Action = ItemChangedAction.Reject;
	 			return;
	 		}
	 		string ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow,"id");
	 		if(ls_id == string.Empty) {
	 			MessageBox.Show("请先新增票据!");
	 			e.Action = ItemChangedAction.Reject;
	 			return;
	 		}
	 		switch (e.ColumnName.ToString()) {
	 			case "price":
	 			case "costprice":
	 			case "remark":
	 			case "code":
	 			case "agio":
				case "amount":
				case "sum_sell":
	 				// An empty level code becomes one more than the highest existing code, padded
	 				// to three digits: "007" gives "008", and no codes gives "001". int.Parse
	 				// throws if that highest code is not numeric.
	 				ls_value = dw_2.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_2.GetItemString(e.RowNumber,"code");
	 				if(ls_value == string.Empty) {
	 					ls_value = this.dw_2.GetColumnMaxvalue("code");
	 					if(ls_value == string.Empty) {
	 						ls_value = "001";
	 					} else {
	 						ls_value = (int.Parse(ls_value) + 1).ToString("000");
	 					}
	 					dw_2.SetItemString(e.RowNumber,"code",ls_value);
	 				}
	 				li_row = e.RowNumber;
	 				dw_2.SetItemString(li_row,"id",ls_id);
	 				
					if(dw_2.DataWindowColumnExists("corpid")) dw_2.SetItemString(li_row,"corpid",SYS.corpid);
					// A zero or missing nd becomes the row number times 100, so row 3 gets 300.
					// TICK below follows the same rule.
					if(dw_2.DataWindowColumnExists("nd")) {
						ls_nd = dw_2.IsItemNull(li_row,"nd") ? 0 : dw_2.GetItemDouble(li_row,"nd");
						if(ls_nd <= 0) {
							ls_nd = li_row * 100;
							dw_2.SetItemDouble(li_row,"nd",ls_nd);
						}
					}
					if(dw_2.DataWindowColumnExists("kd")) {
						ls_plunm = dw_2.IsItemNull(li_row,"kd") ? string.Empty : dw_2.GetItemString(li_row,"kd");
						// An empty kd gets a new lowercase GUID.
						if(ls_plunm == string.Empty) dw_2.SetItemString(li_row,"kd",Guid.NewGuid().ToString().ToLower());
					}
					if(dw_2.DataWindowColumnExists("TICK")) {
						ls_nd = dw_2.IsItemNull(li_row,"TICK") ? 0 : dw_2.GetItemDouble(li_row,"TICK");
						if(ls_nd <= 0) {
							ls_nd = li_row * 100;
							dw_2.SetItemDouble(li_row,"TICK",ls_nd);
						}
					}
				break;
	 			default:
	 				base.dw_2_ItemChanged(sender,e);
	 				break;
	 		}
			// The refresh runs after both branches, including edits passed to the base handler.
			this.ue_refresh();
	 	}	
	}
}
