/*
 * Sets up the store loss application bill on the stock application bill, with the same jyfs rule
 * as the other application bills: a new header starts with jyfs blank, and a commodity passes
 * verification only when jyfs is set and its sort starts with it. Hosted in w_data_treasurer with
 * an empty CenterID, it adds a 保存审批 button and unlocks the detail grid, leaving cost_new as the
 * only one of four columns in the tab order. Detail edits run the base validation first, then copy
 * the stock quantity into amount or the amount into cost_new.
 */
namespace Jalmevik.Forest.Tiger {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using g;
	using static Jalmevik.Forest.Tiger.Program;
	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

    /// <summary>
    /// 商品报损申请单
    /// </summary>
    class w_bill_loseapply_fd:w_bill_stockapply {
		public w_bill_loseapply_fd() {

		}
		public override void ue_initializtion() {
			// This runs first, so the values assigned below are the ones left in place.
			base.ue_initializtion();     //初始化前置条件			
			is_bill_code="bill_166";	//单据参数编码	
			is_bill_type="门店商品报损申请单";				//单据名称
			// The prefix comes from the bill_166 message; a shorter message is taken whole.
			is_bill_title=SYS.organ_code.Substring(2)+g.xapi.left(GetSystemConfig( is_bill_code , "message" , "" ), 2);		//单据前缀
			//调用复核后的存储过程名称集
			is_verify_proc="up_loseapply_fd_verify";			//复核存储过程	
			is_treasurer_proc = "up_loseapply_fd_treasurer";		//审批存储过程					
			DSTable="billdata_fath";						//单据内容数据表
			FathTable="billdata_fath";					//主表数据表
			DetailTable="billdata_chi";				//明细数据表
			is_query_window="dw_basic_bill_query";	//单据查询窗体
			dw_1.DataWindowObject="dw_bill_loseapply_fd_fath";	//主表信息界面
			dw_2.DataWindowObject="dw_bill_loseapply_fd_chi";	//明细数据界面
			dw_3.DataWindowObject="dw_bill_loseapply_fd_fath_foot";	//附表信息界面
			dw_tree.DataWindowObject="dw_bill_loseapply_fd_fath_tree";	//数据导航界面
		}
		//界面初始化
		public override void SetFormLayout() {
			base.SetFormLayout();      //初始化前置条件

			// The button appears only in a w_data_treasurer host with an empty CenterID, the same
			// test ue_refresh uses to unlock the grid.
			if( CenterID == string.Empty && this.ParentForm?.GetType().Name == "w_data_treasurer" ) {
				Panel bpanel = CreateHButtonPanel( "保存审批" , 3 , 0 );
				splitContainer1.Panel2.Controls.Add( bpanel );
				bpanel.BringToFront();
				bpanel.Location = new Point( 10 , 25 );
			}
		}
		
		public override bool ue_addtive() {
			bool bret = false;

			bret = base.ue_addtive();
			if( !bret ) return bret;
			
			// jyfs is blanked after a successful add, so it must be chosen before any commodity is
			// verified.
			dw_1.SetItemString(dw_1.il_CurrentRow,"jyfs","");
			return bret;
		}

        //数据复核
        public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null ) {
			bool ll_ret = false;
			string jyfs=string.Empty;
			
			jyfs = dw_1.IsItemNull( dw_1.il_CurrentRow , "jyfs" )?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"jyfs");
			// Verification stops before the base check when jyfs is null or empty.
			if(jyfs.Length<1)throw new WarningException("请先正确设置申请商品课别!");
		
			if( cfg == null ) cfg=new xdic( "nature" , "单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码"
				, "style" , "0,1,2,3,4,5,6,7,8" ,"MastMinUnit","YES") ;
			if( as_change == null ) as_change = "YES";
			
			ll_ret = base.VerifyCommodityInfo( rs , cfg , as_change );
			if( !ll_ret ) return ll_ret;
				
			// For jyfs 01, a sort of 0102 passes and 0201 raises the warning.
			if(! rs.GetString("sort").StartsWith(jyfs) ) throw new WarningException("该商品不属于当前课别");
			
			return ll_ret;
		}

		//定制复核界面
		public override bool ue_refresh() {
			bool bret = false;
			
			bret = base.ue_refresh();			//当前窗体的刷新操作
			if( !bret ) return false;
			
			if( CenterID == string.Empty && this.ParentForm?.GetType().Name == "w_data_treasurer" ) {
				dw_2.SetRedrawOff();	//关闭界面重绘制功能
				dw_2.Modify( "Datawindow.Readonly='no'" );	//解除datawindow的只读属性
				// With read-only lifted, tab sequence 35 leaves cost_new editable, while 0 removes
				// code, barcode and amount from the tab order.
				dw_2.Modify( "cost_new.tabsequence=35" );
				dw_2.Modify( "code.tabsequence=0" );
				dw_2.Modify( "barcode.tabsequence=0" );
				dw_2.Modify( "amount.tabsequence=0" );
				dw_2.SetRedrawOn();//打开界面重绘制功能
			}
			
			return bret;
		}

		//右键设置菜单处理
		public override void RightMenuClicked(object sender,EventArgs e) {
			string btntext=string.Empty;
			if(sender is Button) {
				btntext=(sender as Button).Text;
			}
			switch(btntext) {
			case "保存审批":

				// The success message is shown only when ue_save succeeds.
				if( !ue_save() ) break;
				MsgBox.Show("数据保存成功!");
				break;

			default:
				base.RightMenuClicked(sender,e);
				break;
			}
		}
		
		//数据合法性判断
		public override void dw_2_ItemChanged(object sender,ItemChangedEventArgs e) {
			decimal stockAmou=0;
			decimal amount=0;
			try {
				dw_2.SetRedrawOff();
				// IsAppCall stays true while the base handler runs and the values are set. The
				// finally block resets it and turns redraw back on, even after an early return or
				// an exception.
				IsAppCall=true;
				base.dw_2_ItemChanged(sender,e);
				// Nothing more is set when the base handler rejected the value.
				if(e.Action==ItemChangedAction.Reject) return;
				switch(e.ColumnName) {
					case "code":
						// A new code fills amount with the row's stock_amou, with null counting as
						// 0, so a stock of 12 gives an amount of 12.
						stockAmou= dw_2.IsItemNull(e.RowNumber,"stock_amou")? decimal.Zero:dw_2.GetItemDecimal(e.RowNumber,"stock_amou");
						dw_2.SetItemDecimal(e.RowNumber,"amount",stockAmou);
						break;
					case "amount":
						// decimal.Parse throws on text that is not a number, and the exception
						// reaches the caller after finally runs. A valid amount is copied
						// unchanged into cost_new.
						amount=decimal.Parse(e.Data);;
						dw_2.SetItemDecimal(e.RowNumber,"cost_new",amount);
						break;
					default: break;
				}
			}
			catch(Exception ex) {
				throw ex;
			}
			finally {
				IsAppCall=false;
				dw_2.SetRedrawOn();
			}
		}
	}
}
