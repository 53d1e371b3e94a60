/*
 * Sets up the points-exchange rule bill, whose detail layout depends on the header's type, 商品 or
 * 返利. ModifyChildStyle applies that layout and records the type in is_type. It is called when a
 * new bill takes its default type, when the header type is edited and when the tree moves to
 * another row. is_type then decides how detail edits go: for 商品 they go to the base handler, and
 * otherwise each row gets a generated three-digit code and default keys.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Windows.Forms;
	using g;
	using Sybase.DataWindow;
	using System.Drawing.Printing;
	using System.Runtime.InteropServices;
	using System.Collections.Generic;
	
	// 积分兑换
	internal class w_bill_integral_comm:w_bill_adjust {
		/// <summary>
		/// Holds the type whose layout dw_2 currently shows. It stays empty until ModifyChildStyle
		/// first runs with a non-empty type.
		/// </summary>
		public string is_type = string.Empty;
		// 构造
		public w_bill_integral_comm () {
			// Verify, stop and postpone join the menu list. The options registered below are
			// automatic review (off by default), the default exchange type (返利 by default) and a
			// remark.
			this.is_MenuItems +=",m_verify,m_stop,m_postpone,";
			List<xdic> LLconfig = new List<xdic>();
			LLconfig.Add(new xdic() {
				{ "code", "AutoTre" },
				{ "title","单据自动复核" },
				{ "type", "checkbox"},
				{ "text", "单据自动复核"},
				{ "value", "单据自动复核\tYES/单据自动复核\tNO"},
				{ "default", "NO"},
				{ "tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!"}
			});
			LLconfig.Add(new xdic() {
				{ "code", "DefaultType" },
				{ "title","默认兑换方式" },
				{ "type", "listbox"},
				{ "value", "商品\t商品/返利\t返利/" },
				{ "default", "返利"},
				{ "tips", ""}
			});
			LLconfig.Add(new xdic() {
				{ "code", "remark" },
				{ "title","备注" },
				{ "type", "text"},
				{ "value", "" },
				{ "default", ""}
			});
			(appconfig[ClassName] as xdic)["ApplicationConfig"] = LLconfig;
		}
		public override void ue_initializtion () {
			this.is_bill_code = "bill_086";
			this.is_bill_type = "商品积分兑换规则设定";
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
			this.is_verify_proc = "up_integral_pay_verify";
			this.is_treasurer_proc = "up_integral_pay_treasurer";
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable ="adjust_chi";
			this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			this.dw_1.DataWindowObject = "dw_bill_integral_comm_fath";
			this.dw_2.DataWindowObject = "dw_bill_integral_comm_chi";
			this.dw_3.DataWindowObject = "dw_bill_integral_comm_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_integral_comm_fath_tree";
		}
		public override bool ue_addtive () {
			string ls_type = string.Empty;
			if(!base.ue_addtive())
				return false;
			if(CenterID != string.Empty)
				this.dw_1.SetItemString(dw_1.il_CurrentRow,"moreitem","," + SYS.organ_code + ",");
			this.dw_1.SetItemDateTime(dw_1.il_CurrentRow,"startdate",DateTime.Today);
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow,"enddate",System.DateTime.Today.AddDays(7));
			// A non-empty DefaultType is written into type; otherwise type keeps whatever the new
			// row already holds.
			ls_type = this.GetWindowConfig("","DefaultType");
			if(ls_type != string.Empty)
				this.dw_1.SetItemString(dw_1.il_CurrentRow,"type",ls_type);
			// The detail takes the layout of the new bill's type, as when the type is chosen.
			this.ModifyChildStyle(this.dw_1.IsItemNull(dw_1.il_CurrentRow,"type") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow,"type"));
			return true;
		}
		public override void dw_2_ItemChanged(object sender,Sybase.DataWindow.ItemChangedEventArgs e) {
			string ls_code = string.Empty;
			List<string> ls_spinfo = new List<string>();
			string ls_kd = string.Empty;
			string ls_1 = string.Empty;
			double ld_ND = 0.0;
			int ll_row = 0;
			// Detail edits need a current header row whose id is set.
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
			switch(e.ColumnName) {
				case "price":
				case "costprice":
				case "remark":
				case "code":
				case "price_new":
				case "memp_new":
					// For 商品 bills, the listed columns go to the base handler as ordinary
					// commodity lines.
					if(this.is_type == "商品") {
						base.dw_2_ItemChanged(sender,e);
						break;
					}
					// Otherwise, a row without a code gets the next three-digit number after the
					// largest code in the column, which must parse as an integer: no codes gives
					// "001", and "007" gives "008". A code longer than three characters marks a
					// commodity line, so the edit is rejected.
					ls_code = this.dw_2.IsItemNull(e.RowNumber,"code") == true? string.Empty : this.dw_2.GetItemString(e.RowNumber,"code");
					if(ls_code == string.Empty) {
						ls_code = this.dw_2.GetColumnMaxvalue("code");
						if(ls_code == string.Empty) {
							ls_code ="001";
						} else {
							ls_code =(int.Parse(ls_code)+1).ToString("000");
						}
						this.dw_2.SetItemString(e.RowNumber,"code",ls_code);
					} else if(ls_code.Length > 3) {
						MsgBox.ShowError("已录入商品,不允许进行本项操作!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ll_row = e.RowNumber;
					// The row is then tied to the bill and corp. Unset nd and TICK become the row
					// number times 100, so row 2 gives 200, and an empty kd gets a new lower-case
					// GUID, each only if the layout has that column.
					this.dw_2.SetItemString(ll_row,"id",ls_fath);
					if(this.dw_2.DataWindowColumnExists("corpid"))this.dw_2.SetItemString(ll_row,"corpid",SYS.corpid);
					if(this.dw_2.DataWindowColumnExists("nd")) {
						ld_ND = this.dw_2.IsItemNull(ll_row,"nd") == true?0: this.dw_2.GetItemDouble(ll_row,"nd");
						if(ld_ND <= 0) {
							ld_ND = ll_row * 100;
							this.dw_2.SetItemDouble(ll_row,"nd",ld_ND);
						}
					}
					if(this.dw_2.DataWindowColumnExists("kd")) {
						ls_kd = this.dw_2.IsItemNull(ll_row,"kd") == true? string.Empty : this.dw_2.GetItemString(ll_row,"kd");
						if(ls_kd == string.Empty)
							this.dw_2.SetItemString(ll_row,"kd",Guid.NewGuid().ToString().ToLower());
					}
					if(this.dw_2.DataWindowColumnExists("TICK")) {
						ld_ND = this.dw_2.IsItemNull(ll_row,"TICK") == true?0: this.dw_2.GetItemDouble(ll_row,"TICK");
						if(ld_ND <= 0) {
							ld_ND = ll_row * 100;
							this.dw_2.SetItemDouble(ll_row,"TICK",ld_ND);
						}
					}
					break;
				default:
					base.dw_2_ItemChanged(sender,e);
					break;
			}
			this.ue_refresh();
		}
		public override void dw_1_ItemChanged(object sender,Sybase.DataWindow.ItemChangedEventArgs e) {
			switch (e.ColumnName) {
				case "type":
					// AcceptText commits the new type before the detail layout is switched to it.
					this.dw_1.AcceptText();
					this.ModifyChildStyle(e.Data);
					break;
				default:
					base.dw_1_ItemChanged(sender,e);
					break;
			}
		}
		public override void dw_tree_RowFocusChanged(object sender,Sybase.DataWindow.RowFocusChangedEventArgs e) {
			string ls_type = string.Empty;
			// After the base handles the focus change, the layout follows the type in dw_1's row
			// with the same number, provided that number is positive and the header has rows.
			base.dw_tree_RowFocusChanged(sender,e);
			if(e.RowNumber > 0 && this.dw_1.RowCount > 0) {
				ls_type = this.dw_1.IsItemNull(e.RowNumber,"type") == true? string.Empty : this.dw_1.GetItemString(e.RowNumber,"type");
				this.ModifyChildStyle(ls_type);
			}
		}
		public void ModifyChildStyle (string ls_type) {
			int ll_width = 315;//返利宽度
			// An unchanged or empty type returns at once, so repeated calls leave the layout as it
			// is.
			if(ls_type == this.is_type) return;
			if(ls_type == string.Empty)return;
			this.is_type = ls_type;
			// Redraw is held off across the Modify calls. 商品 hides memp_new with zero width and
			// puts code in the tab order, 返利 shows memp_new at 315 wide and removes code from the
			// tab order, and any other type only updates is_type.
			this.dw_2.SetRedrawOff();
			switch (ls_type) {
				case "商品":
					this.dw_2.Modify("memp_new.width=0");
					this.dw_2.Modify("code.tabsequence=10");
					break;
				case "返利":
					this.dw_2.Modify("memp_new.width=" + ll_width.ToString());
					this.dw_2.Modify("code.tabsequence=0");
					break;
			}
			this.dw_2.SetRedrawOn();
		}
	}
}
