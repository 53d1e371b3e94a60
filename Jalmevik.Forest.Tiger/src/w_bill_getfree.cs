/*
 * Sets up the buy-and-get-free promotion bill on the adjust base. Initialization fixes the bill
 * code, verify procedure, tables and the four DataWindow layouts, and ue_addtive prefills a new
 * header. Detail edits are routed by column: a code of "%" builds a whole-store row locally,
 * item_target resolves the entered item through GetCommodityCode and fills in its name, and every
 * other column goes to the base handler.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Windows.Forms;
	using Sybase.DataWindow;
	using System.Drawing.Printing;
	using System.Runtime.InteropServices;
	
	// 商品买赠
	internal class w_bill_getfree : w_bill_adjust {
		public w_bill_getfree () {}
		// override function
		public override void ue_initializtion () {
			this.is_bill_code = "bill_081";
			this.is_bill_type = "商品买赠促销单";
			// The title is the store code from its third character on plus the first two
			// characters of the bill's configured message; the store code must be at least two
			// characters long, or Substring throws, while a shorter message is used whole.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
			this.is_verify_proc = "up_getfree_verify";
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable ="adjust_chi";
			this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			this.dw_1.DataWindowObject = "dw_bill_getfree_fath";
			this.dw_2.DataWindowObject = "dw_bill_getfree_chi";
			this.dw_3.DataWindowObject = "dw_bill_getfree_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_getfree_fath_tree";
		}
		public override bool ue_addtive () {
			if(!base.ue_addtive())
				return false;
			// With a non-empty CenterID, the header's moreitem holds only the current store
			// wrapped in commas, so a store code "S01" gives ",S01,". The period defaults to today
			// through seven days later.
			if(CenterID != string.Empty)
				this.dw_1.SetItemString(this.dw_1.il_CurrentRow,"moreitem","," + SYS.organ_code + ",");
			this.dw_1.SetItemDateTime(dw_1.il_CurrentRow,"startdate",DateTime.Today);
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow,"enddate",System.DateTime.Today.AddDays(7));
			return true;
		}
		public override void dw_2_ItemChanged(object sender,Sybase.DataWindow.ItemChangedEventArgs e) {
			string ls_code = string.Empty;
			double ld_value = 0;
			string ls_1 = string.Empty;
			string ls_2 = string.Empty;
			string ls_3 = string.Empty;
			switch(e.ColumnName) {
				case "code":
					if(e.Data == string.Empty)
						return;
					// A code of "%" stands for the whole store, so the row is named 全场商品 and tied
					// to the current bill and corp without any commodity lookup.
					if(e.Data == "%") {
						this.dw_2.SetItemString(e.RowNumber,"name","全场商品");
						this.dw_2.SetItemString(e.RowNumber,"id",this.is_billid);
						this.dw_2.SetItemString(e.RowNumber,"corpid",SYS.corpid);
						// nd, kd and TICK are filled only when the layout has them and they are
						// still unset. nd and TICK become the row number times 100, so row 3 gives
						// 300, and kd gets a new lower-case GUID.
						if(this.dw_2.DataWindowColumnExists("nd")) {
							ld_value = this.dw_2.IsItemNull(e.RowNumber,"nd") == true? 0 : this.dw_2.GetItemDouble(e.RowNumber,"nd");
							if(ld_value <= 0) {
								ld_value = e.RowNumber * 100;
								this.dw_2.SetItemDouble(e.RowNumber,"nd",ld_value);
							}
						}
						if(this.dw_2.DataWindowColumnExists("kd")) {
							ls_code = this.dw_2.IsItemNull(e.RowNumber,"kd") == true? string.Empty :this.dw_2.GetItemString(e.RowNumber,"kd");
							if(ls_code == string.Empty)
								this.dw_2.SetItemString(e.RowNumber,"kd",Guid.NewGuid().ToString().ToLower());
						}
						
						if(this.dw_2.DataWindowColumnExists("TICK")) {
							ld_value = this.dw_2.IsItemNull(e.RowNumber,"TICK") == true? 0 : this.dw_2.GetItemDouble(e.RowNumber,"TICK");
							if(ld_value <= 0) {
								ld_value = e.RowNumber * 100;
								this.dw_2.SetItemDouble(e.RowNumber,"TICK",ld_value);
							}
						}
					} else
						base.dw_2_ItemChanged(sender,e);
					return;
				case "item_target":
					break;
				default :
					base.dw_2_ItemChanged(sender,e);
					return;
			}
			// Only item_target falls through to here. GetCommodityCode returns the resolved code
			// and may leave an error text in ls_3.
			ls_code = this.GetCommodityCode(e.Data,ref ls_3);
			// An empty result rejects the entry and shows that text, or 无效的商品编号 when none came
			// back. A result of "cancel" rejects the entry without a message.
			if(ls_code == string.Empty) {
				if(ls_3 == string.Empty)
					ls_3 = "无效的商品编号";
				e.Action = ItemChangedAction.Reject;
				MsgBox.Show(ls_3);
				return;
			}else if(ls_code == "cancel") {
				e.Action = ItemChangedAction.Reject;
				return;
			}
			// The item name is read from row 1 of dw_commodity_list as the lookup left it. The
			// target row then gets quantity 1 and a new price of 0.
			ls_2 = this.dw_commodity_list.IsItemNull(1,"name") == true? string.Empty : this.dw_commodity_list.GetItemString(1,"name");
			this.dw_2.SetItemString(e.RowNumber,"send_name",ls_2);
			this.dw_2.SetItemDouble(e.RowNumber,"amount",1);
			this.dw_2.SetItemDouble(e.RowNumber,"price_new",0);
		}
		public override void ue_DataWindowButtonClicked() {
			base.ue_DataWindowButtonClicked("organ");
		}
	}
}
