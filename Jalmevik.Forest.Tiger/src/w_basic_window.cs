/*
 * Handles the right-click and button commands of a sheet window and the bill operations they
 * start. RightMenuClicked works out a caption and a target data window from whatever sender it
 * gets. It gathers the current and selected rows of that target as g.xdic dictionaries, then picks
 * a handler by caption; captions it does not know go to the base class. RetrieveCommodityList
 * builds a request dictionary, opens the w_basic_batch picker, and then either returns the picks,
 * deletes matching rows, or merges them into the batch data window. ShowBillPrintInfo maps the
 * focused row's bill type to a print template and previews the report file that zg.PrintBill
 * produced. The methods share is_billid, ib_verify, dw_main, dw_1, dw_2 and zg, and most of them
 * stop early when no bill is open or the bill is verified.
 */
using Sybase.DataWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms.DataVisualization.Charting;
using System.Runtime.Remoting;
using System.Runtime.ExceptionServices;

namespace Jalmevik.Forest.Tiger
{
	public partial class w_basic_window : Jalmevik.Forest.Tiger.wpfc_w_sheet
	{
		/// <summary>
		/// dw_1 is the header that RetrieveCommodityList reads for its import, depart and export
		/// columns; dw_2 holds the detail rows that aFunc1 fills with card ids and
		/// DeleteBillCommodity filters by code.
		/// </summary>
		public n_dwobject dw_1 { get; set; }
		public n_dwobject dw_2 { get; set; }

		/// <summary>
		/// The sender may be a caption string, a list holding a data window and a caption, a
		/// Button, a ToolStripMenuItem whose Tag names the target, or the data window itself
		/// carrying the caption in its Tag.
		/// </summary>
		public override void RightMenuClicked( object sender , EventArgs e )
		{
			string ls_text = string.Empty;
			n_dwobject ln_object = null;
			List<g.xdic> listJson = new List<g.xdic>();
			string ls_exp = string.Empty;
			int ll_row = 0;
			ObjectHandle asyncResult1 = null;

			// Pending edits in dw_main are committed first, and a rejected edit stops the command.
			// A null dw_main yields null, which is not false, so the command still runs.
			if( dw_main?.AcceptText( ) == false )
				return;
			if( sender is string )
			{
				ls_text = sender as string;
			}
			else if( sender is List<object> )
			{
				List<object> args = sender as List<object>;
				// The first list element names the target; the second element is the caption only
				// when it exists and is a string.
				if( args[ 0 ] is Control )
					ln_object = args[ 0 ] as n_dwobject;
				if( args.Count > 1 && args[ 1 ] is string )
					ls_text = args[ 1 ] as string;
			}
			else if( sender is System.Windows.Forms.Button )
			{
				ls_text = ( sender as Button ).Text;
			}
			else if( sender is System.Windows.Forms.ToolStripMenuItem )
			{
				var menu = sender as System.Windows.Forms.ToolStripMenuItem;
				ls_text = menu.Text;
				// The target sits in the menu's Tag either directly or as the first element of an
				// object array.
				if( menu.Tag is Control )
				{
					ln_object = menu.Tag as n_dwobject;
				}
				else if( menu.Tag is object[] )
				{
					object[] objs = menu.Tag as object[];
					ln_object = objs[ 0 ] as n_dwobject;
				}
			}
			else if( sender is n_dwobject )
			{
				ln_object = sender as n_dwobject;
				if( ln_object.Tag != null && ln_object.Tag is string )
					ls_text = ln_object.Tag as string;
			}

			// When the sender named no target, the control that has focus is used.
			if( ln_object == null )
				ln_object = GotFocusControl as n_dwobject;

			if( ln_object != null )
			{
				// With a valid current row, that row is always first in listJson, and other rows
				// are added only if the current row is itself selected. Example: rows 2, 5 and 7
				// are selected. With current row 5, the list is 5, 2, 7; with current row 4, it is
				// just row 4.
				if( ln_object.il_CurrentRow > 0 && ln_object.il_CurrentRow <= ln_object.RowCount )
				{
					listJson = ln_object.ExportJson( ln_object.il_CurrentRow , ln_object.il_CurrentRow );
					ll_row = ln_object.FindRow( "isSelected()" , 1 , ln_object.RowCount );
					if( ll_row > 0 )
					{
						ll_row = ln_object.FindRow( "isSelected()" , ln_object.il_CurrentRow , ln_object.il_CurrentRow );
						if( ll_row > 0 )
						{
							ls_exp = string.Format( "isSelected() and getrow()<>{0}" , ln_object.il_CurrentRow );
							List<g.xdic> jsonObject1 = ln_object.ExportJson( 1 , ln_object.RowCount , ls_exp );
							if( jsonObject1 != null && jsonObject1.Count > 0 )
								listJson.AddRange( jsonObject1 );
						}
					}
					else if( ln_object.DataWindowColumnExists( "ifchoosed" ) )
					{
						if( ln_object.FindRow( "ifchoosed=1" , 1 , ln_object.RowCount ) > 0 )
						{
							ll_row = ln_object.FindRow( "ifchoosed=1" , ln_object.il_CurrentRow , ln_object.il_CurrentRow );
							if( ll_row > 0 )
							{
								ls_exp = string.Format( "ifchoosed=1 and getrow()<>{0}" , ln_object.il_CurrentRow );
								List<g.xdic> jsonObject1 = ln_object.ExportJson( 1 , ln_object.RowCount , ls_exp );
								listJson.AddRange( jsonObject1 );
							}
						}
					}
				}
				else
				{
					// Without a valid current row, the list holds every selected row, or else
					// every row with ifchoosed=1, or stays empty.
					ll_row = ln_object.FindRow( "isSelected()" , 1 , ln_object.RowCount );
					if( ll_row > 0 )
					{
						ls_exp = "isSelected()";
						List<g.xdic> jsonObject1 = ln_object.ExportJson( 1 , ln_object.RowCount , ls_exp );
						if( jsonObject1 != null && jsonObject1.Count > 0 )
							listJson.AddRange( jsonObject1 );
					}
					else if( ln_object.DataWindowColumnExists( "ifchoosed" ) )
					{
						ll_row = ln_object.FindRow( "ifchoosed=1" , 1 , ln_object.RowCount );
						if( ll_row > 0 )
							listJson = ln_object.ExportJson( 1 , ln_object.RowCount , "ifchoosed=1" );
					}
				}
			}

			switch( ls_text )
			{
				#region common
				case "新增": ue_addtive( ); break;
				case "删除": ue_delete( ); break;
				case "审核": ue_verify( ); break;
				case "取消审核": ue_cancel( ); break;
				case "查询": ue_query( ); break;
				case "查找": QuickFindRow( new List<object> { ln_object } ); break;
				case "打印(已停用)": ue_print( ); break;
				case "导出":
				// Exports the targeted data window, or dw_main when no target was found.
				case "Excel导出": ue_savexls( ln_object ?? dw_main , ls_text , string.Empty ); break;
				case "价签打印": PrintLabel( ); break;
				case "全部审核": ue_batch_verify( ); break;
				case "全部取消": ue_batch_cancel( ); break;
				case "全部删除":
					break;
				case "删除特价商品": DeleteBillCommodity( "特价商品" ); break;
				case "删除全部商品": DeleteBillCommodity( "全部商品" ); break;
				// These RetrieveCommodityList calls pass only dw_main's current row as request
				// context. "none" makes that method apply the picks itself instead of returning
				// them.
				case "批量删除商品": RetrieveCommodityList( ls_text , dw_main.ExportJson( dw_main.il_CurrentRow , dw_main.il_CurrentRow ) , "none" ); break;

				case "高级查询": ue_advance_query( ); break;
				case "SQL高级检索": ue_sql_query( ); break;
				case "导出json数据": ExportJson( ln_object , "commodity" ); break;
				case "导入json数据": ImportJson( ln_object , null ); break;
				case "删除全部单据": DeleteAllBill( ); break;
				case "保存本张单据": ue_save( ref zg , true , dw_main.il_CurrentRow ); break;
				case "查看资料": ShowCommodityInfo( ls_text , listJson ); break;
				case "盈亏明细": ShowCommodityInfo( ls_text , listJson ); break;
				case "实盘明细": ShowCommodityInfo( ls_text , listJson ); break;
				case "商品调价":
				case "特价促销":
					DataWindowGenerateBillInfo( ls_text , listJson );
					break;
				case "商品撤柜":
					DataWindowGenerateBillInfo( ls_text , listJson );
					break;
				case "商品清退":
					DataWindowGenerateBillInfo( ls_text , listJson );
					break;
				case "商品补货":
				case "商品订货":
					DataWindowGenerateBillInfo( ls_text , listJson );
					break;
				case "会员资料": ShowCommodityInfo( ls_text , listJson ); break;
				case "积分台帐": ShowCommodityInfo( ls_text , listJson ); break;
				case "消费台帐": ShowCommodityInfo( ls_text , listJson ); break;
				case "返利台帐": ShowCommodityInfo( ls_text , listJson ); break;
				case "显示票据": ShowCommodityInfo( ls_text , listJson ); break;
				case "打开单据": ShowCommodityInfo( ls_text , listJson ); break;
				case "商品台帐": ShowCommodityInfo( ls_text , listJson ); break;
				case "应付款台帐": ShowCommodityInfo( ls_text , listJson ); break;
				case "调价明细": ShowCommodityInfo( ls_text , listJson ); break;
				case "历史进价": ShowCommodityInfo( ls_text , listJson ); break;
				case "收银明细": ShowCommodityInfo( ls_text , listJson ); break;
				case "显示库存": ShowCommodityInfo( ls_text , listJson ); break;
				case "导入":
					// Import is refused when the target has an id column but no bill is open, and
					// whenever the bill is verified.
					if( ln_object != null && ln_object.DataWindowColumnExists( "id" ) && is_billid == string.Empty )
						return;
					if( ib_verify )
						return;
					ue_import( ln_object );
					break;
				case "复核": ue_treasurer( "" ); break;
				case "我知道了": ue_know( ); break;
				case "ABC分析": DataProcABC_28( ln_object , "ABC" ); break;
				case "28分析": DataProcABC_28( ln_object , "28" ); break;
				case "设置为默认值": SaveDefaultValue( ); break;
				case "自定义显示风格":
				case "恢复系统默认风格":
				case "恢复窗口默认风格":
				case "系统默认显示风格":
				case "系统默认打印风格":
				case "默认打印风格":
				case "默认显示风格":
				case "设置为我的显示风格":
				case "设置为我的默认风格":
				case "设置为系统默认风格":
				case "清除我的默认风格":
				case "清除系统默认风格":
				case "清除全部默认风格":
                case "设置列背景色":
                    // After any style change, a w_system_main parent is asked to reload its print
                    // style settings.
                    SystemDWSProcess( ln_object , ls_text);
                    if (this.MdiParent != null && this.MdiParent is w_system_main)
                    {
                        (this.MdiParent as w_system_main).GetSystemPrintStyle();
                    }
                    break;
				// The two captions toggle each other. The text is swapped in both menu strings, so
				// the next right-click offers the opposite action, and RemeberLastResult records
				// the current choice.
				case "取消保留结果":
					dw_main.RightMenu = dw_main.RightMenu.Replace( "取消保留结果" , "保留查询结果" );
					dw_main.RightMoreMenu = dw_main.RightMoreMenu.Replace( "取消保留结果" , "保留查询结果" );
					RemeberLastResult = false;
					break;
				case "保留查询结果":
					dw_main.RightMenu = dw_main.RightMenu.Replace( "保留查询结果" , "取消保留结果" );
					dw_main.RightMoreMenu = dw_main.RightMoreMenu.Replace( "保留查询结果" , "取消保留结果" );
					RemeberLastResult = true;
					break;
				case "引入商品": RetrieveCommodityList( ls_text , dw_main.ExportJson( dw_main.il_CurrentRow , dw_main.il_CurrentRow ) , "none" ); break;
				case "检索卡号": RetrieveCommodityList( ls_text , dw_main.ExportJson( dw_main.il_CurrentRow , dw_main.il_CurrentRow ) , "none" ); break;
				case "检索":
				case "检索商品": RetrieveCommodityList( ls_text , dw_main.ExportJson( dw_main.il_CurrentRow , dw_main.il_CurrentRow ) , "none" ); break;
				case "批量设置": ue_batch( ); break;
				case "连续录入": break;
				// Receipt details always use dw_main's current row, not the rows gathered from the
				// target.
				case "小票详情": ShowReceiptInfo( ls_text , dw_main.ExportJson( dw_main.il_CurrentRow , dw_main.il_CurrentRow ) ); break;
				case "打印窗口显示":
				case "打印窗口显示票据": ShowBillPrintInfo( ls_text , listJson ); break;
				default: base.RightMenuClicked( sender , e ); break;
					#endregion
			}
		}

		/// <summary>
		/// Writes a card id into dw_2's first row with an empty card_id, or into a new row, and
		/// validates it. On success it saves and appends a blank row, which the next call then
		/// finds as its empty row. The attribute lets the catch block receive corrupted-state
		/// exceptions, which .NET otherwise does not pass to catch. Any caught exception is
		/// returned instead of thrown, and null means success.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private object aFunc1( object obj1 , string ls_cardid )
		{
			int ll_row = 0;

			try
			{
				ll_row = dw_2.FindRow( "isnull(card_id) or card_id=''" , 1 , dw_2.RowCount );
				if( ll_row <= 0 )
					ll_row = dw_2.InsertRow( 0 );
				dw_2.ScrollToRow( ll_row );

				dw_2.SetColumn( "card_id" );
				dw_2.SetText( ls_cardid );
				if( ! dw_2.AcceptText( ) )
				{
					// A rejected value stays in the row; this setting rejects the text but still
					// lets focus move.
					dw_2.DataChangedAction = ItemChangedAction.RejectAndAllowFocusChange;
				}
				else
				{
					ue_save( );
					ll_row = dw_2.InsertRow( 0 );
					dw_2.ScrollToRow( ll_row );
				}
			}
			catch( Exception ex )
			{
				return ex;
			}
			return null;
		}

		/// <summary>
		/// Prints and previews the bill named by the focused cell. It acts only when focus is on an
		/// acceptid, voucher, billid or id column of the current row and that cell holds a
		/// non-empty value.
		/// </summary>
		public virtual void ShowBillPrintInfo( string ls_text , List<g.xdic> list )
		{
			string ls_printwindow = string.Empty;
			n_dwobject ln_object = null;
			int ll_row = 0;
			string ls_column = string.Empty;
			string ls_acceptid = string.Empty;
			string ls_billtype = string.Empty;
			string ls_resume = string.Empty;

			ln_object = GotFocusControl as n_dwobject;
			if( ln_object == null )
				return;
			ls_column = ln_object.CurrentObject;
			if( ls_column != "acceptid" && ls_column != "voucher" && ls_column != "billid" && ls_column != "id" )
				return;
			ll_row = ln_object.il_CurrentRow;
			ls_acceptid = ln_object.IsItemNull( ll_row , ls_column ) ? string.Empty : ln_object.GetItemString( ll_row , ls_column );
			if( ls_acceptid == string.Empty )
				return;

			// The bill type comes from the bill_type column, or is derived from resume: four
			// resume values map to a bill type, and any other resume value ends the method without
			// printing. When neither column exists, the type stays empty.
			if( ln_object.DataWindowColumnExists( "bill_type" ) )
			{
				ls_billtype = ln_object.IsItemNull( ll_row , "bill_type" ) ? string.Empty : ln_object.GetItemString( ll_row , "bill_type" );
			}
			else if( ln_object.DataWindowColumnExists( "resume" ) )
			{
				ls_resume = ln_object.IsItemNull( ll_row , "resume" ) ? string.Empty : ln_object.GetItemString( ll_row , "resume" );
				switch( ls_resume )
				{
					case "应付进货": ls_billtype = "商品验收单"; break;
					case "应付退货": ls_billtype = "商品退货单"; break;
					case "进货成本调整": ls_billtype = "成本调整单"; break;
					case "结算付款": ls_billtype = "厂商结算单"; break;
					default: return;
				}
			}

			bool bPrint = false;
			// Each bill type chooses a window name and a header table for zg.PrintBill. Any
			// unlisted type, including an empty one, uses w_bill_accept with billdata_fath; for
			// example, resume 应付退货 becomes 商品退货单, which prints with w_bill_reced.
			switch( ls_billtype )
			{
				case "商品退货单":
					bPrint = zg.PrintBill( "w_bill_reced" , "billdata_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				case "成本调整单":
					bPrint = zg.PrintBill( "w_bill_costadjust" , "costadjust_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				case "销售成本调整单":
					bPrint = zg.PrintBill( "w_bill_sellcost_adjust" , "costadjust_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				case "厂商结算单":
					bPrint = zg.PrintBill( "w_bill_balance_prov" , "balance_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				case "商品实盘单":
					bPrint = zg.PrintBill( "w_bill_check" , "check_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				case "赠品入库单":
					bPrint = zg.PrintBill( "w_bill_presend_acc" , "billdata_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				case "商品验收入库通知单":
					bPrint = zg.PrintBill( "w_bill_accept_pre" , "billdata_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				case "批发出库单":
					bPrint = zg.PrintBill( "w_bill_batchsale" , "billdata_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				case "批发退货单":
					bPrint = zg.PrintBill( "w_bill_batchreced" , "billdata_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				case "客户批发销售单":
					bPrint = zg.PrintBill( "w_bill_clientsell" , "sell_fath" , "" , SYS.corpid , ls_acceptid );
					break;
				default:
					bPrint = zg.PrintBill( "w_bill_accept" , "billdata_fath" , "" , SYS.corpid , ls_acceptid );
					break;
			}
			// A false result from PrintBill leaves nothing to preview.
			if( ! bPrint )
				return;

			// The preview loads the report file named after the bill id, so id A123 opens
			// RepoPrint\A123.psr. Redraw stays off while the object is assigned.
			ls_printwindow = "RepoPrint\\" + ls_acceptid + ".psr";
			var form1 = new w_basic_print( );
			form1.dw_preview.SetRedrawOff( );
			form1.Tag = ls_printwindow;
			if( ls_printwindow.ToLower( ).EndsWith( ".psr" ) )
				form1.dw_preview.DataWindowObject = "RepoPrint\\" + ls_acceptid + ".psr";
			form1.dw_preview.SetRedrawOn( );
			u_infobox.setinfo( "" );
			form1.ShowDialog( );
			ls_printwindow = string.Empty;
		}

		/// <summary>
		/// Removes detail rows from dw_2 of an open, unverified bill window. The bill is saved
		/// first, and a failed save cancels the removal. 特价商品 removes items under an active
		/// promotion; 全部商品 removes every row with a non-empty code.
		/// </summary>
		public virtual void DeleteBillCommodity( string as_type )
		{
			string ls_sql = string.Empty;
			string ls_codelist = string.Empty;
			string ls_exp = string.Empty;
			int ll_row = 0;
			bool bDeleted = false;
			if( ! ( this is w_basic_bill ) )
				return;
			if( ib_verify )
				return;
			if( is_billid == string.Empty )
				return;
			if( DetailTable == string.Empty )
				return;
			if( ! dw_2.DataWindowColumnExists( "code" ) )
				return;
			if( ! ue_save( ) )
				return;
			// A caller that passes the batch-delete caption gets only the save; RightMenuClicked
			// sends that caption to RetrieveCommodityList instead.
			if( as_type == "批量删除商品" )
				return;
			if( as_type == "特价商品" )
			{
				// Selects codes of the two promotion bill types that end today or later, for
				// departments of the current organ, limited to codes in this bill's detail table.
				// Every quoted value passes through SqlText.
				ls_sql = string.Format( @"select code from pop_info where enddate>=date_format(now(),'%Y-%m-%d')
								and pop_info.bill_type in ('商品特价促销','商品限时特价')
								and pop_info.depart in (select code from sys_depart where sys_depart.organ_code='{3}')
								and pop_info.code in (select code from {0} where corpid='{1}' and id='{2}') group by code " , DetailTable , SqlText( SYS.corpid ) , SqlText( is_billid ) , SqlText( SYS.organ_code ) );
				// The query returns one code per line. The line breaks become commas, and a detail
				// row matches when its code appears as a whole item of that comma list. An empty
				// result matches no row that has a non-empty code.
				ls_codelist = "," + zg.GetSQLResult( ls_sql ).Replace( "\r\n" , "," ).Replace( "\n" , "," ) + ",";
				ls_exp = string.Format( "'{0}' like '%,' + code + ',%'" , ls_codelist );
			}
			else if( as_type == "全部商品" )
				ls_exp = "code<>''";
			else
				return;
			// The search restarts at row 1 after each delete because the later rows move up; the
			// loop ends when no row matches.
			ll_row = dw_2.FindRow( ls_exp , 1 , dw_2.RowCount );
			while( ll_row > 0 )
			{
				dw_2.DeleteRow( ll_row );
				bDeleted = true;
				ll_row = dw_2.FindRow( ls_exp , 1 , dw_2.RowCount );
			}
			// Save is enabled only when at least one row was removed, since the removals are
			// unsaved changes.
			if( bDeleted )
			{
				ue_setMenu( "m_save" , "enabled" , "true" );
			}
		}
		public override bool ue_batch( )
		{
			// Forwards is_batch_window to the overload below.
			return ue_batch( is_batch_window );
		}
		/// <summary>
		/// Bill windows need an open, unverified bill. The sender argument is not consulted; the
		/// target always comes from GetBatchDataWindowObject.
		/// </summary>
		public override bool ue_batch( object sender )
		{
			bool bRetrieved = false;
			n_dwobject dw = null;

			if( this is w_basic_bill )
			{
				if( is_billid == string.Empty )
					return false;
				if( ib_verify )
					return false;
			}
			dw = GetBatchDataWindowObject( );
			if( dw == null )
				return false;
			bRetrieved = base.ue_batch( dw );
			// A successful base run leaves unsaved changes, so Save is enabled.
			if( bRetrieved )
				ue_setMenu( "m_save" , "enabled" , "true" );
			return bRetrieved;
		}
		/// <summary>
		/// Opens the batch picker with a request built from list, is_batch_condition and
		/// NewRequestJson, then applies the chosen rows to the batch data window. It returns the
		/// picked list only when ReturnType is "list"; every other path returns null.
		/// </summary>
		public virtual object RetrieveCommodityList( string as_type , List<g.xdic> list , string ReturnType = "none" )
		{
			n_dwobject ldw_batch = null;
			string ls_column = string.Empty;
			string ls_batchsql = string.Empty;
			string ls_window = string.Empty;
			string ls_querywindow = string.Empty;
			g.xdic newJson = new g.xdic( );
			g.xdic json2 = new g.xdic( );
			string ls_provider = string.Empty;
			string ls_contract = string.Empty;
			DialogResult lcr_value = DialogResult.Cancel;

			string ls_key = "code";
			int ll_row = 0;
			string as_old = string.Empty;

			string ls_code = string.Empty;
			string ls_export = string.Empty;
			string ls_moreitem = string.Empty;
			DataWindowChild ldwc = null;
			bool ib_change = false;

			// Preconditions: an open, unverified bill, and a batch data window that has a library
			// list, a data object and the batch column.
			if( is_billid == string.Empty )
				return null;
			if( ib_verify )
				return null;
			ldw_batch = GetBatchDataWindowObject( );
			if( ldw_batch == null )
				return null;
			ls_column = GetBatchDataWindowColumn( );
			if( ls_column == string.Empty )
				return null;
			if( ldw_batch.LibraryList == string.Empty )
				return null;
			if( ldw_batch.DataWindowObject == string.Empty )
				return null;
			if( ! ldw_batch.DataWindowColumnExists( ls_column ) )
				return null;

			if( list != null && list.Count > 0 )
				newJson = list[ 0 ];

			// Card search uses its own query window and list window.
			if( as_type == "检索卡号" )
			{
				ls_querywindow = "dw_batch_vip_cards_query";
				ls_window = "dw_vip_cards_batchchoose";
			}
			else if( as_type == "引入商品" )
			{
				// When importing goods, main-supplier placeholders are dropped. A real provider or
				// contract narrows the SQL to provider_price rows with an empty organ and switches
				// the list window; provider P01 adds " and provider_price.provider='P01' and
				// provider_price.organ='' ".
				if( list != null && list.Count > 0 )
					newJson = list[ 0 ];
				ls_provider = newJson.GetString( "provider" );
				ls_contract = newJson.GetString( "contractid" );
				if( ls_provider == "主供应商" || ls_contract == "主供应商" )
				{
					newJson.Remove( "provider" );
					newJson.Remove( "contractid" );
				}

				ls_provider = newJson.GetString( "provider" );
				ls_contract = newJson.GetString( "contractid" );
				if( ls_provider != string.Empty && ls_provider != "主供应商" )
				{
					ls_batchsql += string.Format( " and provider_price.provider='{0}' and provider_price.organ='' " , SqlText( ls_provider ) );
					ls_window = "dw_batch_provider_price_list";
					newJson[ "provider" ] = ls_provider;
				}
				if( ls_contract != string.Empty && ls_contract != "主供应商" )
				{
					ls_batchsql += string.Format( " and provider_price.id='{0}' and provider_price.organ='' " , SqlText( ls_contract ) );
					ls_window = "dw_batch_provider_price_list";
					newJson[ "contractid" ] = ls_contract;
				}
			}

			// Without a provider or contract filter, the default is_batch_condition is used.
			if( ls_batchsql == string.Empty )
				ls_batchsql = is_batch_condition;

			// Keys from NewRequestJson override the seed row's keys. For one module file name,
			// organ is removed afterwards.
			json2 = NewRequestJson( "batch" , json2 );
			if( json2 != null )
			{
				foreach( var line1 in json2 )
				{
					newJson[ line1.Key ] = line1.Value;
				}

				if( Jalmevik.NoName.ModuleFileName.ToLower( ) == "elvatix" )
					newJson.Remove( "organ" );
			}

			// The name and billid keys are stripped before the picker sees the request.
			newJson.Remove( "name" );
			newJson.Remove( "billid" );

			ls_provider = newJson.GetString( "provider" );
			ls_contract = newJson.GetString( "contractid" );
			// Provider values that are rule labels rather than suppliers are cleared along with
			// the contract. The second test is a substring check on one comma-joined string, so
			// any part of that string also matches.
			if( "主供应商" == ls_provider || "主供应商" == ls_contract || "商品折扣" == ls_provider )
			{
				newJson.Remove( "provider" );
				newJson.Remove( "contractid" );
			}
			if( "商品,卡类,会员日,类别折扣,部门折扣,供应商折扣,商场折扣".Contains( ls_provider ) )
			{
				newJson.Remove( "provider" );
				newJson.Remove( "contractid" );
			}
			if( newJson.GetString( "depart" ) == "商品" || newJson.GetString( "depart" ) == "类别" )
				newJson.Remove( "depart" );

			// With neither export nor import set, moreitem defaults to the organ code wrapped in
			// commas, for example ",0101,". Otherwise moreitem is the organ of the warehouse or
			// department selected in the header.
			if( newJson.GetString( "export" ) == string.Empty && newJson.GetString( "import" ) == string.Empty )
			{
				if( newJson.ContainsKey( "moreitem" ) == false || newJson.GetString( "moreitem" ) == string.Empty )
					newJson[ "moreitem" ] = "," + SYS.organ_code + ",";
			}
			else
			{
				// Stock-in checks import, then depart, then export; stock-out checks export,
				// depart, import. The first visible, non-empty column wins, and its organ is
				// looked up in that column's drop-down child.
				if( this is w_bill_stockin && dw_1.IsValid )
				{
					if( dw_1.DataWindowColumnExists( "import" ) && dw_1.Describe( "import.visible" ) == "1" )
					{
						ls_export = dw_1.IsItemNull( dw_1.il_CurrentRow , "import" ) ? string.Empty : dw_1.GetItemString( dw_1.il_CurrentRow , "import" );
						ldwc = dw_1.GetChild( "import" );
					}
					if( string.IsNullOrEmpty( ls_export ) && dw_1.DataWindowColumnExists( "depart" ) && dw_1.Describe( "depart.visible" ) == "1" )
					{
						ls_export = dw_1.IsItemNull( dw_1.il_CurrentRow , "depart" ) ? string.Empty : dw_1.GetItemString( dw_1.il_CurrentRow , "depart" );
						ldwc = dw_1.GetChild( "depart" );
					}
					if( string.IsNullOrEmpty( ls_export ) && dw_1.DataWindowColumnExists( "export" ) && dw_1.Describe( "export.visible" ) == "1" )
					{
						ls_export = dw_1.IsItemNull( dw_1.il_CurrentRow , "export" ) ? string.Empty : dw_1.GetItemString( dw_1.il_CurrentRow , "export" );
						ldwc = dw_1.GetChild( "export" );
					}
					if( ldwc != null && ls_export != string.Empty )
					{
						// The code is placed between quotes in the filter exactly as read.
						ll_row = ldwc.FindRow( "code='" + ls_export + "'" , 1 , ldwc.RowCount );
						if( ll_row > 0 )
							ls_moreitem = ldwc.GetItemString( ll_row , "organ" );
					}
				}
				else if( this is w_bill_stockout && dw_1.IsValid )
				{
					if( dw_1.DataWindowColumnExists( "export" ) && dw_1.Describe( "export.visible" ) == "1" )
					{
						ls_export = dw_1.IsItemNull( dw_1.il_CurrentRow , "export" ) ? string.Empty : dw_1.GetItemString( dw_1.il_CurrentRow , "export" );
						ldwc = dw_1.GetChild( "export" );
					}
					if( string.IsNullOrEmpty( ls_export ) && dw_1.DataWindowColumnExists( "depart" ) && dw_1.Describe( "depart.visible" ) == "1" )
					{
						ls_export = dw_1.IsItemNull( dw_1.il_CurrentRow , "depart" ) ? string.Empty : dw_1.GetItemString( dw_1.il_CurrentRow , "depart" );
						ldwc = dw_1.GetChild( "depart" );
					}
					if( string.IsNullOrEmpty( ls_export ) && dw_1.DataWindowColumnExists( "import" ) && dw_1.Describe( "import.visible" ) == "1" )
					{
						ls_export = dw_1.IsItemNull( dw_1.il_CurrentRow , "import" ) ? string.Empty : dw_1.GetItemString( dw_1.il_CurrentRow , "import" );
						ldwc = dw_1.GetChild( "import" );
					}
					if( ldwc != null && ls_export != string.Empty )
					{
						ll_row = ldwc.FindRow( "code='" + ls_export + "'" , 1 , ldwc.RowCount );
						if( ll_row > 0 )
							ls_moreitem = ldwc.GetItemString( ll_row , "organ" );
					}
				}
				// An organ that is not found leaves moreitem empty, and so does any window that is
				// neither stock-in nor stock-out.
				newJson[ "moreitem" ] = ls_moreitem;
			}

			// The dialog receives the corp, connection, organ, library list, condition and window
			// names, with the request in Tag. On OK it hands back the chosen rows in Tag as a
			// List<g.xdic>.
			var form1 = new w_basic_batch( );
			form1.is_corpid = SYS.corpid;
			form1.zg = zg;
			form1.as_organ = SYS.organ_code;
			form1.CenterID = CenterID;
			form1.DefaultData = UserInfo[ "DefaultData" ] as string;
			form1.is_LibraryList = is_LibraryList;
			form1.is_batch_condition = SetBatchCondition( ls_batchsql );
			form1.is_ListWindow = ls_window;
			form1.is_QueryWindow = ls_querywindow;
			form1.iw_parent = ClassName;
			form1.Tag = newJson;
			SetExtFunc( form1 , null );
			lcr_value = form1.ShowDialog( );
			if( lcr_value != DialogResult.OK )
				return null;
			list = form1.Tag as List<g.xdic>;
			if( list == null )
				return null;
			// "list" lets the caller handle the rows itself without changing the data window.
			if( ReturnType == "list" )
				return list;

			ldw_batch.SetRedrawOff( );
			// The SetRetrieveResult hook sees the picks before they are applied.
			SetRetrieveResult( list );
			// Deleting walks backwards so that removing row i does not shift rows not yet visited.
			// A row is removed when its non-empty code equals any picked code.
			if( as_type == "批量删除商品" )
			{
				ldw_batch.SetRedrawOff( );
				for( int i = ldw_batch.RowCount ; i >= 1 ; i -= 1 )
				{
					ls_code = ldw_batch.IsItemNull( i , "code" ) ? string.Empty : ldw_batch.GetItemString( i , "code" );
					if( ls_code == string.Empty )
						continue;
					if( list.Exists( row => row.GetString( "code" ) == ls_code ) )
					{
						ib_change = true;
						ldw_batch.DeleteRow( i );
					}
				}
				ldw_batch.SetRedrawOn( );
				if( ib_change )
					ue_setMenu( "m_save" , "enabled" , "true" );
				return null;
			}

			ll_row = 0;
			// The key column value from dw_main's current row links each new detail row to the
			// bill.
			as_old = dw_main.IsItemNull( dw_main.il_CurrentRow , is_keycolumn ) ? string.Empty : dw_main.GetItemString( dw_main.il_CurrentRow , is_keycolumn );
			for( int i = 0 ; i < list.Count ; i++ )
			{
				newJson = list[ i ];
				if( newJson == null )
					continue;

				// Each pick is reshaped by NewResultJson. Empty codes and codes already present
				// are skipped, which prevents duplicates. Otherwise the first empty-code row is
				// reused, or a row is appended. Example: picks A and B, with A present and one
				// blank row, put B in the blank row.
				newJson = NewResultJson( newJson , as_type );
				ls_code = newJson.GetString( ls_key );
				if( ls_code == string.Empty )
					continue;

				ll_row = ldw_batch.FindRow( string.Format( ls_key + "='{0}'" , ls_code ) , 1 , ldw_batch.RowCount );
				if( ll_row > 0 )
					continue;
				ll_row = ldw_batch.FindRow( string.Format( "isnull({0}) or {0}=''" , ls_key ) , 1 , ldw_batch.RowCount );
				if( ll_row <= 0 )
					ll_row = ldw_batch.InsertRow( 0 );

				newJson[ "id" ] = as_old;
				// A false result from the fill stops the loop and returns null before any of the
				// steps below run.
				ib_change = SetDataWindowCommodityInfo( ldw_batch , ll_row , newJson , true );
				// The code and the key are written after the fill, so they keep these values
				// whatever the fill set.
				ldw_batch.SetItemString( ll_row , ls_key , ls_code );
				ldw_batch.SetItemString( ll_row , is_keycolumn , as_old );
				if( ! ib_change )
					return null;
			}

			// ll_row is still positive when the last processed pick matched an existing row, so
			// Save can be enabled even when nothing new was added.
			if( ll_row > 0 )
			{
				ue_setMenu( "m_save" , "enabled" , "true" );
			}
			SetDataWindowCommodityExInfo( list );

			ldw_batch.SetRedrawOn( );
			return null;
		}

		/// <summary>
		/// A hook called with the picked rows before they are applied; here it does nothing.
		/// </summary>
		public virtual void SetRetrieveResult( List<g.xdic> list )
		{
		}

		/// <summary>
		/// Prepares text for a single-quoted SQL literal. Backslashes are doubled first, then
		/// quotes, so a'b\ becomes a''b\\. Null becomes empty.
		/// </summary>
		private static string SqlText( string value )
		{
			if( value == null )
				return string.Empty;
			return value.Replace( "\\" , "\\\\" ).Replace( "'" , "''" );
		}
	}
}
