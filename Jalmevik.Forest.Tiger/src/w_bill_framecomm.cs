/*
 * Sets up the shelf display bill on the basic bill. Initialisation fixes its code, procedures,
 * frame tables and DataWindow objects, and a new header defaults its organ when exactly one organ
 * matches the current organ code. Focus on organ or depart filters their drop-down lists, and
 * AddCondition turns typed filter values into SQL fragments on frame_fath. The 销售明细 button opens
 * the dw_acc_framecomm_query window, for which GetQueryData adds the header's frame code, then
 * opens w_acc_framecomm. SetExtFunc hands oFunc to a wpfc_w_master, which then adds two entries to
 * a nature child list.
 */
namespace Jalmevik.Forest.Tiger { using static Jalmevik.Forest.Tiger.Program;
	using System; using System.Collections; using System.Windows.Forms; using System.Diagnostics;
	using g;
	using Sybase.DataWindow;
    /// <summary>
    /// 货位陈列
    /// </summary>
    class w_bill_framecomm: w_basic_bill {
		public w_bill_framecomm() {
			// The detail DataWindow's key is given as the column pair nd,kd.
			dw_2.PrimaryKeyColumn = "nd,kd";
		}

		//单据定制
		public override void SetFormLayout() {
			base.SetFormLayout();
		}

		public override void ue_initializtion() {
			//初始化前置条件
			is_bill_code = "bill_069";										//单据参数编码	
			is_bill_type = "商品货位陈列设置";									//单据名称
			// Prefix is the organ code minus its first two characters plus the first two characters
			// of the bill_069 message; a shorter message gives a shorter prefix.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(GetSystemConfig( is_bill_code , "message" , "" ), 2);				//单据前缀
			//调用复核后的存储过程名称集
			is_verify_proc = "up_framecomm_verify";			//复核存储过程					
			is_cancel_proc = "up_framecomm_rollback";			//冲销存储过程	
			DSTable = "frame_fath";						//单据内容数据表
			FathTable = "frame_fath";					//主表数据表
			DetailTable = "frame_chi";				//明细数据表
			is_query_window = "dw_bill_framecomm_query";		//单据查询窗体
			// The bill fields are assigned before this call, so they are already in place when the
			// base initialisation runs; the DataWindow objects are assigned after it.
			base.ue_initializtion();
			dw_1.DataWindowObject = "dw_bill_framecomm_fath";	//主表信息界面
			dw_2.DataWindowObject = "dw_bill_framecomm_chi";	//明细数据界面
			dw_3.DataWindowObject = "dw_bill_framecomm_fath_foot";	//附表信息界面
			dw_tree.DataWindowObject = "dw_bill_framecomm_fath_tree";	//数据导航界面
		}

		public override bool ue_addtive() {
			bool addready = false;
			DataWindowChild dwchild=null;
			string filtername = string.Empty;
			
			// The base result is kept for the return value, but the organ default below runs
			// whether or not the base add succeeded.
			addready = base.ue_addtive();
			
			dwchild = dw_1.GetChild("organ");
			filtername = string.Format("branch_id='{0}'",SYS.organ_code);
			dwchild.SetFilter(filtername);
			dwchild.Filter();
			// Only a single matching row becomes the default; with none or several rows, organ is
			// left unchanged.
			if( dwchild.RowCount==1 ){
				dw_1.SetItemString(dw_1.il_CurrentRow,"organ",dwchild.IsItemNull(1,"code") ? string.Empty : dwchild.GetItemString(1,"code"));
			}

			return addready;
		}

		public override void dw_1_ItemFocusChanged( object sender , ItemFocusChangedEventArgs e ) {
			// Nothing is filtered when there is no current row, the header has no id, or ib_verify
			// is set. These early returns also skip the base handler for every column.
			if( dw_1.il_CurrentRow <= 0 ) return;
			string id = dw_1.IsItemNull( dw_1.il_CurrentRow , "id" ) ? string.Empty : dw_1.GetItemString( dw_1.il_CurrentRow , "id" );
			if( id == string.Empty ) return;

			if( ib_verify ) return;
			DataWindowChild childdw = null;
			string filterStr = string.Empty;
			switch( e.ColumnName ) {
				case "organ":
					childdw = dw_1.GetChild( e.ColumnName );
					filterStr = string.Format("branch_id='{0}'",SYS.organ_code);
					break;
				case "depart":
					childdw = dw_1.GetChild( e.ColumnName );
					// A null organ on the row falls back to SYS.organ_code, so the departments of
					// that organ are listed.
					string organ = dw_1.IsItemNull(e.RowNumber,"organ")? SYS.organ_code : dw_1.GetItemString(e.RowNumber,"organ");
					filterStr = string.Format("organ='{0}'",organ);
					break;
				default: base.dw_1_ItemFocusChanged( sender , e );
					break;
			}
			// Only organ and depart set a filter string; every other column leaves it empty and
			// gets only the base handler.
			if( filterStr!=string.Empty ){
				childdw.SetFilter(filterStr);
				childdw.Filter();
			}
		}

		public override bool VerifyCommodityInfo( xdic rs , xdic cfg = null , string as_change = null ) {
			bool ll_ret = false;
			
			// This default lists more natures than the application bills use and sets no style or
			// MastMinUnit entry.
			if( cfg == null ) cfg=new xdic( "nature" , "单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码,联营号,联营单品,产成品" );
			if( as_change == null ) as_change = "YES";
			
			ll_ret = base.VerifyCommodityInfo( rs , cfg , as_change );

			return ll_ret;
		}

		public override bool ue_refresh() {
			bool bret = false;
			bret = base.ue_refresh();
			// dw_tree is made editable after every refresh, whether or not the base refresh
			// succeeded.
			dw_tree.Modify( "DataWindow.ReadOnly='no'" );
			return bret;
		}
		
		public override string AddCondition( string ls_item , string ls_value ) {
			string sqlwhere = string.Empty;
			string tabname = "commodity";
			string strhave = string.Empty;
			
			// An empty value adds no condition. A null value gets past this test, is treated as
			// empty text below, and still reaches the switch.
			if( ls_value != string.Empty ) {
				// Backslashes and single quotes are doubled before the value is placed inside
				// quotes, so a'b becomes a''b.
				string sqlvalue = ( ls_value ?? string.Empty ).Replace( "\\" , "\\\\" ).Replace( "'" , "''" );
				switch( ls_item.ToLower() ) {
					case "organ":
						sqlwhere = string.Format(" and frame_fath.organ like '{0}%' " , sqlvalue);
						break;
					case "depart":
						// A header matches when its depart is the 卖场 code, or when its depart
						// starts with the value and is a department of the header's organ in
						// sys_depart.
						sqlwhere = string.Format(" and exists(select 1 from sys_depart where sys_depart.organ=frame_fath.organ \r\n\t\t\t\t\t\t\t\tand (frame_fath.depart='卖场' or (frame_fath.depart like '{0}%' and sys_depart.code =frame_fath.depart)) ) " , sqlvalue);
						break;
					case "provider":
						// Matches headers that have at least one detail line whose commodity's
						// provider starts with the value.
						sqlwhere = string.Format(" and exists(select 1 from commodity,frame_chi where commodity.provider like '{0}%' and frame_chi.code=commodity.code and frame_chi.id=frame_fath.id) " , sqlvalue , tabname);
						break;
					case "frame":
						sqlwhere = string.Format(" and (frame_fath.code like '{0}%' or frame_fath.name like '{0}%') " , sqlvalue);
						break;
					case "recdate1":
						sqlwhere = string.Format(" and frame_fath.recdate>='{0}' " , sqlvalue);
						break;
					case "recdate2":
						// The end date is compared as earlier than the following day, so records
						// anywhere on the end day itself are included.
						sqlwhere = string.Format(" and frame_fath.recdate<date_add('{0}',interval 1 day) " , sqlvalue);
						break;
					default:
						sqlwhere = base.AddCondition( ls_item , ls_value );
						break;
				}
			}
			return sqlwhere;
		}

		public override void RightMenuClicked( object sender , EventArgs e ) {
			string btntext=string.Empty;
			xdic qs = null;


			if( sender is Button ) {
				btntext = ( sender as Button ).Text;
			}

			switch( btntext ) {
				case "销售明细":
					if( is_billid == string.Empty ) return;
					if( dw_1.il_CurrentRow <= 0 ) return;
					// Without a busdate, the start is the first day of the current month: on the
					// 17th, AddDays(0 - 17 + 1) goes back 16 days to the 1st.
					DateTime sdate = dw_1.IsItemNull( dw_1.il_CurrentRow , "busdate" ) ? DateTime.Today.AddDays( 0 - DateTime.Now.Day + 1 ) : dw_1.GetItemDate( dw_1.il_CurrentRow , "busdate" );
					qs = ue_open_query( "dw_acc_framecomm_query" , string.Empty , new xdic( "startdate" , sdate ) );
					// A null result from the query window stops here, and no child window opens.
					if( qs == null ) return;
					this.OpenChildWindow( "w_acc_framecomm" , "M" , "商品销售明细帐" , string.Empty , new xdic( "jquery" , qs ) , true );
					break;
				default: base.RightMenuClicked( sender , e );
					break;
			}
		}

		public override xdic GetQueryData( xdic qs , string QueryWindow="" ){
			string code=string.Empty;
			
			if( qs == null ) qs=new xdic();
			
			qs = base.GetQueryData( qs , QueryWindow );
			
			// For the query window that 销售明细 opens, frame is set to the current header's code,
			// replacing any frame value in the base result.
			if( QueryWindow == "dw_acc_framecomm_query" ) {
				code = dw_1.IsItemNull( dw_1.il_CurrentRow , "code" ) ? string.Empty : dw_1.GetItemString( dw_1.il_CurrentRow , "code" );
				qs[ "frame" ] = code;
			}
			
			return qs;
		}
		
		public override void SetExtFunc( object sender , object obj ) {
			( sender as wpfc_w_master ).oFunc = oFunc;
		}
		/// <summary>
		/// Expects sender to be an object array whose first item is an n_dwobject. It returns null
		/// whether or not it changed anything.
		/// </summary>
		private object oFunc(object sender,object obj1) {
			n_dwobject dsender = null;
			object[] objs = sender as object[];
			dsender = objs[ 0 ] as n_dwobject;
			if( dsender == null ) return null;
			DataWindowChild dwchild = dsender.GetChild("nature");
			if( dwchild == null ) return null;
			// Each InsertRow call adds a new row to the nature child, and that row's code and name
			// are both set to the same text.
			int i = dwchild.InsertRow(0);
			dwchild.SetItemString( i , "code" , "未设置陈列商品" );
			dwchild.SetItemString( i , "name" , "未设置陈列商品" );
			i = dwchild.InsertRow(0);
			dwchild.SetItemString( i , "code" , "有销售未陈列商品" );
			dwchild.SetItemString( i , "name" , "有销售未陈列商品" );
			return null;
		}
	}
}
