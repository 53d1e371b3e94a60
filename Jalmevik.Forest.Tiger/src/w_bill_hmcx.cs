/*
 * Sets up the member special price bill on the adjustment bill. The constructor registers its
 * application settings. Initialisation names its code, procedures, adjust tables, extra menu items
 * and DataWindow objects. A new header is dated from today for seven days, and changing a detail
 * row's code clears its new price and agio once the base handler accepts the code.
 */
namespace Jalmevik.Forest.Tiger { using static Jalmevik.Forest.Tiger.Program;
	using System; using System.Collections; using System.Collections.Generic; using System.Windows.Forms; using System.Diagnostics;
	using g;
	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
    /// <summary>
    /// 会员特价购
    /// </summary>
    class w_bill_hmcx: w_bill_adjust {
		public w_bill_hmcx() {
			//初始化应用配置
			var scfg = new List<xdic>();
			// The AutoTre checkbox offers YES and NO as tab-separated label and value pairs joined
			// by a slash, with NO as the default. The whole list replaces ApplicationConfig under
			// this class's entry in appconfig.
			scfg.Add( new xdic( "code" , "AutoTre" , "title" , "单据自动复核" , "type" , "checkbox" , "text" , "单据自动复核" , "value" , "单据自动复核\tYES/单据自动复核\tNO" , "default" , "NO" , "tips" , "慎重启用,自动复核后未及时更换价签,容易带来客诉!" ) );
			scfg.Add( new xdic( "code" , "remark" , "title" , "备注" , "type" , "text" , "value" , "" , "default" , "" ) );
			(appconfig[ClassName] as xdic)["ApplicationConfig"] = scfg;
		}

		public override void ue_initializtion() {
			//初始化前置条件			
			is_bill_code = "bill_247";	//单据参数编码	
			is_bill_type = "会员特价购";					//单据名称
			// Prefix is the organ code without its first two characters plus the first two
			// characters of the bill_247 message; a shorter message gives a shorter prefix.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(GetSystemConfig( is_bill_code , "message" , "" ), 2);		//单据前缀
			//调用复核后的存储过程名称集
			is_verify_proc = "up_hmcx_verify";			//复核存储过程					
			DSTable = "adjust_fath";						//单据内容数据表
			FathTable = "adjust_fath";					//主表数据表
			DetailTable = "adjust_chi";				//明细数据表
			is_query_window = "dw_basic_bill_query";	//单据查询窗体
			base.ue_initializtion();
			// These are set after the base initialisation, so they are the values left in place.
			// The menu list is extended with comma-wrapped names rather than replaced.
			is_treasurer_proc = "up_hmcx_treasurer";	//审批存储过程
			is_MenuItems += ",m_stop,m_postpone,";
			dw_1.DataWindowObject = "dw_bill_hmcx_fath";	//主表信息界面
			dw_2.DataWindowObject = "dw_bill_hmcx_chi";	//明细数据界面
			dw_3.DataWindowObject = "dw_bill_hmcx_fath_foot";	//附表信息界面
			dw_tree.DataWindowObject = "dw_bill_hmcx_fath_tree";	//数据导航界面
		}

		//界面初始化
		public override bool ue_addtive() {
			bool ll_ret = false;

			ll_ret = base.ue_addtive();
			if( !ll_ret ) return ll_ret;

			// moreitem is set only when CenterID is non-empty; it wraps the organ code in commas,
			// so organ 0105 gives ,0105,.
			if( CenterID != string.Empty ) dw_1.SetItemString( dw_1.il_CurrentRow , "moreitem" , "," + SYS.organ_code + "," );

			dw_1.SetItemDateTime( dw_1.il_CurrentRow , "startdate" , DateTime.Today );
			// The default period runs from today to seven days later, so a bill added on the 3rd
			// ends on the 10th.
			dw_1.SetItemDateTime( dw_1.il_CurrentRow , "enddate" , DateTime.Today.AddDays( 7 ) );

			return ll_ret;
		}

		public override void dw_2_ItemChanged( object sender , ItemChangedEventArgs e ) {
			switch( e.ColumnName ) {
				case "code":
					base.dw_2_ItemChanged( sender , e );

					// A code the base handler rejected leaves price_new and agio untouched. An
					// accepted code clears both, so values entered for the previous code do not
					// carry over.
					if( e.Action == ItemChangedAction.Reject ) return;

					dw_2.SetItemNull( e.RowNumber , "price_new" );
					dw_2.SetItemNull( e.RowNumber , "agio" );
					
					break;
				default: base.dw_2_ItemChanged( sender , e );
					break;
			}
		}
	}
}
