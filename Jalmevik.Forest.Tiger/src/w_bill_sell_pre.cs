namespace Jalmevik.Forest.Tiger { using static Jalmevik.Forest.Tiger.Program;
	using System; using System.Collections; using System.Windows.Forms; using System.Diagnostics;
	using Sybase.DataWindow;
    /// <summary>
    /// 销售小票调整通知单
    /// </summary>
    class w_bill_sell_pre: w_bill_sell {
		public w_bill_sell_pre() {
		}

		public override void ue_initializtion() {
			// w_bill_sell's initialisation sets its own bill (销售小票调整单, its code and procedures), so it runs first
			// and this bill's settings follow it, as in 批发销售单 and 商品积分兑换登记单.
			base.ue_initializtion();
			//初始化前置条件			
			is_bill_code = "bill_254";	//单据参数编码	
			is_bill_type = "销售小票调整通知单";					//单据名称
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(GetSystemConfig( is_bill_code , "message" , "" ), 2);		//单据前缀
			//调用复核后的存储过程名称集
			is_verify_proc = "up_sell_pre_verify";			//复核存储过程					
			is_cancel_proc = "";			//冲销存储过程					
			DSTable = "sell_fath";						//单据内容数据表
			FathTable = "sell_fath";					//主表数据表
			DetailTable = "sell_chi";				//明细数据表
			is_query_window = "dw_bill_sell_query";	//单据查询窗体
			// cancel is empty, so this bill has no cancel procedure.
			dw_1.DataWindowObject = "dw_bill_sell_pre_fath";	//主表信息界面
			dw_2.DataWindowObject = "dw_bill_sell_chi";	//明细数据界面
			dw_3.DataWindowObject = "dw_bill_sell_fath_foot";	//附表信息界面
			dw_tree.DataWindowObject = "dw_bill_sell_fath_tree";	//数据导航界面
		}

		//填单界面初始化
		public override bool ue_addtive() {
			bool ll_ret = false;
			DataWindowChild dwchild = null;
			int l = 0;

			ll_ret = base.ue_addtive();
			// Lookup failures are ignored; l then stays 0 and export falls back to the sales-floor
			// code.
			try {
				dwchild = dw_1.GetChild( "export" );
				if( dwchild != null ) {
					dwchild.SetFilter( string.Format( "branch_id='{0}'" , SYS.organ_code ) );
					dwchild.Filter();
					if( dwchild.RowCount == 1 ) {
						l = 1;
					}
					else {
						// With several rows, it looks for the row whose code equals the organ code
						// and whose mj is '否'.
						l = dwchild.FindRow( string.Format( "branch_id='{0}' and code='{0}' and mj='否'" , SYS.organ_code ) , 1 , dwchild.RowCount );
					}
				}
			}
			catch { }

			dw_1.SetItemString( dw_1.il_CurrentRow , "organ" , SYS.organ_code );
			if( l > 0 )
				dw_1.SetItemString( dw_1.il_CurrentRow , "export" , dwchild.IsItemNull( l , "code" ) ? string.Empty : dwchild.GetItemString( l , "code" ) );
			else
				dw_1.SetItemString( dw_1.il_CurrentRow , "export" , "卖场" );  //卖场特殊代码

			return ll_ret;
		}

		//主表信息界面表头变化
		public override void dw_1_ItemFocusChanged(object sender,ItemFocusChangedEventArgs e) {
			string warnmsg=string.Empty;
			string organ=string.Empty;
			DataWindowChild dwchild=null;
			string filterStr=string.Empty;
            string organ1 = string.Empty;
			switch(e.ColumnName) {
			case "export":
				organ=dw_1.IsItemNull(dw_1.il_CurrentRow,"organ")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"organ");
				dwchild=dw_1.GetChild("export");
				// Export options are limited to codes whose organ starts with the bill's organ;
				// with an empty organ every row passes.
				filterStr="organ like '"+organ+"%'";
				if(filterStr!=string.Empty) {
					dwchild.SetFilter(filterStr);
					dwchild.Filter();
				}
				break;
			default: base.dw_1_ItemFocusChanged(sender,e); break;
			}
		}
	}
}
