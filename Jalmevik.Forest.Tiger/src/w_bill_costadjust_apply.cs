/*
 * Sets up the cost adjustment application bill on top of the stock application bill.
 * Initialisation names its bill code, procedures, billdata tables and DataWindow objects. A new
 * header starts with jyfs blank, and no commodity passes verification until jyfs is set and the
 * commodity's sort starts with it. When hosted in w_data_treasurer with an empty CenterID, it adds
 * a 保存审批 button and makes the detail grid editable with four columns taken out of the tab order.
 * Editing cost_new or adjust_price on a detail row recomputes the other from costprice.
 */
namespace Jalmevik.Forest.Tiger { using static Jalmevik.Forest.Tiger.Program;
	using System; using System.Windows.Forms; using System.Drawing;
	using g;
	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
	/// <summary>
    /// 商品成本调整申请单
    /// </summary>
    class w_bill_costadjust_apply: w_bill_stockapply {
		public w_bill_costadjust_apply() {
		}

		public override void ue_initializtion() {
			base.ue_initializtion();     //初始化前置条件 
			// These lines run after base.ue_initializtion, so every value assigned below replaces
			// whatever the base class set for these fields.
			is_bill_code = "bill_068";	//单据参数编码	
			is_bill_type = "成本调整申请单";				//单据名称
			// The prefix comes from the bill_068 message; a shorter message is taken whole.
			is_bill_title = SYS.organ_code.Substring( 2 ) + g.xapi.left(GetSystemConfig( is_bill_code , "message" , "" ), 2);		//单据前缀
			//调用复核后的存储过程名称集
			is_verify_proc = "up_costadjust_apply_verify";			//复核存储过程	
			is_treasurer_proc = "up_costadjust_apply_treasurer";		//审批存储过程					
			DSTable = "billdata_fath";						//单据内容数据表
			FathTable = "billdata_fath";					//主表数据表
			DetailTable = "billdata_chi";				//明细数据表
			is_query_window = "dw_basic_bill_query";	//单据查询窗体
			dw_1.DataWindowObject = "dw_bill_costadjust_apply_fath";	//主表信息界面
			dw_2.DataWindowObject = "dw_bill_costadjust_apply_chi";	//明细数据界面
			dw_3.DataWindowObject = "dw_bill_costadjust_apply_fath_foot";	//附表信息界面
			dw_tree.DataWindowObject = "dw_bill_costadjust_apply_fath_tree";	//数据导航界面
		}

		//界面初始化
		public override void SetFormLayout() {
			base.SetFormLayout();      //初始化前置条件

			// The button is added only when the host form's type is w_data_treasurer and CenterID
			// is empty. ue_refresh uses the same test to unlock the grid, and RightMenuClicked
			// handles the button's text.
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
			
			// jyfs is blanked only after a successful base add, so the user must choose it before
			// VerifyCommodityInfo accepts any commodity.
			dw_1.SetItemString(dw_1.il_CurrentRow,"jyfs","");
			return bret;
		}

        //数据复核
        public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null ) {
			bool ll_ret = false;
			string jyfs=string.Empty;
			
			jyfs = dw_1.IsItemNull( dw_1.il_CurrentRow , "jyfs" )?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"jyfs");
			// A null or empty jyfs stops verification before the base check runs.
			if(jyfs.Length<1)throw new WarningException("请先正确设置申请商品课别!");
		
			// These defaults apply only when the caller passes nothing; an explicit cfg or
			// as_change goes to the base check unchanged.
			if( cfg == null ) cfg=new xdic( "nature" , "单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码"
				, "style" , "0,1,2,3,4,5,6,7,8" ,"MastMinUnit","YES") ;
			if( as_change == null ) as_change = "YES";
			
			ll_ret = base.VerifyCommodityInfo( rs , cfg , as_change );
			if( !ll_ret ) return ll_ret;
				
			// The commodity's sort must begin with jyfs: with jyfs 01, a sort of 0102 passes and
			// 0201 raises the warning.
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
				// Read-only is lifted for the whole grid. Tab sequence 0 then keeps cost_new,
				// code, barcode and amount out of the tab order, so they cannot be edited here.
				// Redraw stays off until the changes are done, so the grid repaints once.
				dw_2.Modify( "cost_new.tabsequence=0" );
				dw_2.Modify( "code.tabsequence=0" );
				dw_2.Modify( "barcode.tabsequence=0" );
				dw_2.Modify( "amount.tabsequence=0" );
				dw_2.SetRedrawOn();		//打开界面重绘制功能
			}
			
			return bret;
		}

		//右键设置菜单处理
		public override void RightMenuClicked(object sender,EventArgs e) {
			string btntext=string.Empty;
			// A sender that is not a Button leaves the text empty and falls through to the base
			// handler.
			if(sender is Button) {
				btntext=(sender as Button).Text;
			}
			switch(btntext) {
			case "保存审批":
				// The success message is shown only when ue_save reports that the save worked.
				if( ue_save() ) MsgBox.Show("数据保存成功!");
				break;

			default:
				base.RightMenuClicked(sender,e);
				break;
			}
		}
		
		//数据合法性判断
		public override void dw_2_ItemChanged( object sender , ItemChangedEventArgs e ) {
			double olddone;
			double newdone;
			double adjustone;
			string warnmsg=string.Empty;
			
			switch( e.ColumnName){
				case "cost_new":
					// Parses the typed value; an empty cell or text that is not a number is rejected.
					if(!double.TryParse(e.Data,out newdone)){
						e.Action = ItemChangedAction.Reject;
						return;
					}
					// Zero is accepted; only a negative cost shows the error and rejects the edit.
					if(newdone<0){
						warnmsg="新进价不允许小于0!";
						MsgBox.ShowError(warnmsg);
						( e ).Action = ItemChangedAction.Reject;
						return ;
					}
					// A null costprice counts as 0. With costprice 10 and a typed 12.5,
					// adjust_price becomes 2.5; with a null costprice, adjust_price equals the new
					// cost.
					olddone= dw_2.IsItemNull( e.RowNumber , "costprice" )? 0:dw_2.GetItemDouble(e.RowNumber,"costprice");
					adjustone = newdone - olddone;
					// If AcceptText fails, neither column is written and the method returns
					// without setting an action.
					if( !dw_2.AcceptText() ) return;
					dw_2.SetItemDouble(e.RowNumber,"cost_new",newdone);
					dw_2.SetItemDouble(e.RowNumber,"adjust_price",adjustone);
					break;
				case "adjust_price":
					olddone= dw_2.IsItemNull( e.RowNumber , "costprice" )? 0:dw_2.GetItemDouble(e.RowNumber,"costprice");
					// Text that is not a number is rejected silently, without the error message
					// the negative check shows.
					if(!double.TryParse(e.Data,out adjustone)){
						e.Action = ItemChangedAction.Reject;
						return;
					}
					// The adjustment may be negative as long as the resulting cost is not: with
					// costprice 10, an adjustment of -3 gives cost_new 7, while -12 gives -2 and
					// is rejected.
					newdone = olddone+ adjustone;
					if(newdone<0){
						warnmsg="新进价不允许小于0!";
						MsgBox.ShowError(warnmsg);
						( e ).Action = ItemChangedAction.Reject;
						return ;
					}
					if( !dw_2.AcceptText() ) return;
					dw_2.SetItemDouble(e.RowNumber,"cost_new",newdone);
					dw_2.SetItemDouble(e.RowNumber,"adjust_price",adjustone);
					break;
				// Every other column keeps the base validation.
				default: base.dw_2_ItemChanged( sender , e );
					break;
			}
		}
	}
}
