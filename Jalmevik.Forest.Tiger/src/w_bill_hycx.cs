/*
 * Configures the member special-price bill on top of the discount bill. The constructor registers
 * its window options, and initialization switches the layouts, query text and title, then shares
 * the header's rows with the tree and footer views. The state-2 check warns about minimum-purchase
 * rows, column buttons map to picker types, and the b_1 button opens a date or weekday chooser
 * whose result is written to contractid.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Windows.Forms;
	using System.Linq;
	using g;
	using System.Drawing.Printing;
	using System.Collections.Generic;
	
	// 商品会员特价
	internal class w_bill_hycx : w_bill_agio {
		public w_bill_hycx () {
			// The DisplayTj checkbox and a remark field become this window's option list under
			// appconfig[ClassName]; DisplayTj is read back in ue_initializtion.
			List<xdic> LLconfig = new List<xdic>();
			LLconfig.Add(new xdic() {
				{ "code", "DisplayTj" },
				{ "title","普通特价选项" },
				{ "type", "checkbox"},
				{ "text", "普通特价选项"},
				{ "value", "显示普通特价\tYES/显示普通特价\tNO"},
				{ "default", "NO"},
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
			string ls_modify = string.Empty;
			// Base initialization runs first here, so the bill fields assigned below replace the
			// inherited ones.
			base.ue_initializtion();
			this.is_bill_code = "bill_173";
			this.is_bill_type = "商品会员特价";
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
			this.is_MenuItems += ",m_stop,m_postpone,";
			this.is_treasurer_proc = "up_agio_treasurer";
			this.dw_1.DataWindowObject = "dw_bill_hycx_fath";
			this.dw_2.DataWindowObject = "dw_bill_hycx_chi";
			this.dw_3.DataWindowObject = "dw_bill_agio_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_agio_fath_tree";
			// Each occurrence of the inherited type name 商品特价促销单 in the header query is replaced
			// with this bill's type name.
			this.dw_1.is_sql = this.dw_1.is_sql.Replace("商品特价促销单","商品会员特价");
			this.dw_1.Modify("t_billname.text='商品会员特价'");
			// The tree and footer show dw_1's rows, and one empty header row is appended after
			// sharing.
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
			ls_modify = this.GetWindowConfig("","DisplayTj");
			// Only a YES value reveals depart and memp_new, and it places memp_new at x 4617.
			if(ls_modify == "YES") {
				this.dw_1.Modify("depart.visible=1");
				this.dw_2.Modify("memp_new.visible=1");
				this.dw_2.Modify("memp_new.x=4617");
			}
		}
		public override bool ue_CheckData (int ai_state) {
			int ll_row = 0;
			switch(ai_state) {
				// State 2 is checked here alone. If any detail row has MINAMOU_BUY above zero, the
				// user must confirm, and cancelling scrolls to the first such row and returns
				// false.
				case 2:
					ll_row =this.dw_2.FindRow("MINAMOU_BUY>0",1,this.dw_2.RowCount);
					if(ll_row > 0) {
						if(MessageBox.Show("单据录入了最低购买，请确定继续？","提示",MessageBoxButtons.OKCancel,MessageBoxIcon.Question ,MessageBoxDefaultButton.Button1) != DialogResult.OK) {
							this.dw_2.ScrollToRow(ll_row);
							return false;
						}
					}
					break;
				default :
					return base.ue_CheckData(ai_state);
			}
			return true;
		}
		public override string GetButtonClickType (string as_name) {
			string ls_type = as_name;
			switch(as_name) {
				// Both type and vip_type open the member-type picker, and moreitem opens the organ
				// picker. Any other name is passed on unchanged.
				case "vip_type":
				case "type":
					ls_type = "vip_type";
					break;
				case "moreitem":
					ls_type = "organ";
					break;
			}
			return ls_type;
		}
		public override void dw_1_ButtonClicked(object sender,Sybase.DataWindow.ButtonClickedEventArgs e) {
			string ls_data = string.Empty;
			string ls_name = string.Empty;
			xdic LL_info = null;
			object lO_temp = null;
			string ls_columnname = string.Empty;
			// The chooser is offered only for a bill that has an id and is not verified, with a
			// current header row in range.
			if(this.dw_1.RowCount <= 0)
				return;
			if(this.dw_1.il_CurrentRow <= 0 || this.dw_1.il_CurrentRow > this.dw_1.RowCount)
				return;
			if(this.is_billid == string.Empty)
				return;
			if(this.ib_verify == true)
				return;
			ls_columnname = this.dw_1.ObjectUnderMouse.Gob.Name;
			// b_1 can come from a caller that passes the string "b_1" as sender, or from a click
			// on the object with that name.
			if((sender is string && (string)sender == "b_1")||(ls_columnname == "b_1")) {
				ls_data = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"contractid") == true? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow,"contractid");
				w_basic_datechoose iw_chioce = new w_basic_datechoose();
				LL_info = new xdic();
				LL_info["Column"] = "code";
				LL_info["data"] = ls_data;
				LL_info["ChooseType"] = ls_data.StartsWith("日期") ? "日期" : "星期";
				// Weekday mode is chosen only when the stored text contains one of 一二三四五六日 and
				// does not contain 日期. For example, "一,三,五" gives 星期, while text without those
				// characters gives 日期.
				LL_info["ChooseType"] = (!ls_data.Any(c1 => ("一二三四五六日").Contains(c1)) || (ls_data.IndexOf("日期") >= 0)) ? "日期" : "星期";
				iw_chioce.is_LibraryList = this.is_LibraryList;
				iw_chioce.zg = zg;
				iw_chioce.Tag = LL_info;
				// On OK the chooser hands back a string in Tag. That string replaces contractid
				// and enables saving.
				DialogResult LI_choice = iw_chioce.ShowDialog();
				if(LI_choice != DialogResult.OK)
					return;
				lO_temp = iw_chioce.Tag;
				ls_data = lO_temp as string;
				this.dw_1.SetItemString(this.dw_1.il_CurrentRow,"contractid",ls_data);
				this.ue_setMenu("m_save","enabled","true");
			}else
				base.dw_1_ButtonClicked(sender,e);
		}
	}
}
