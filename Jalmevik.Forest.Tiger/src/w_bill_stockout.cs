/*
 * Runs a stock-out bill window built on w_basic_zgbill, with header rows in dw_1 (billdata_fath)
 * and detail lines in dw_2 (billdata_chi). Header edits check supplier, outgoing department and
 * contract against their drop-down children, and the department drop-down is filtered by organ and
 * by the departments that operator_pur marks "禁用". When focus enters a detail line's acceptid, the
 * stock drop-down is narrowed to that line's code and the header department, and rows are fetched
 * from the central server when none match locally. The right-click menu can generate a stock
 * correction bill, export per-code totals to a text file, or merge the detail lines by code.
 * idwc_stock is shared between dw_2_ItemFocusChanged, which fills it, and ue_save, which empties
 * it after a successful save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;
using Microsoft.VisualBasic;


namespace Jalmevik.Forest.Tiger
{
	public class w_bill_stockout: w_basic_zgbill
	{
		/// <summary>
		/// Holds the acceptid drop-down child as last filtered or loaded in dw_2_ItemFocusChanged.
		/// ue_save resets it after a successful save, so the next focus on acceptid filters or
		/// fetches again.
		/// </summary>
		public DataWindowChild idwc_stock=null;
		private IForestConnection __hc = null;
		public w_bill_stockout()
		{
		}
		
		/// <summary>
		/// Runs the base initialization first and then sets the table names, so these assignments
		/// are the values the window ends up with.
		/// </summary>
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			
			this.DSTable = "billdata_fath";
			this.FathTable = "billdata_fath";
			this.DetailTable = "billdata_chi";
			
			dw_2.is_LastColumn = "remark";//串读最后一列
			dw_2.is_FirstColumn = "code";//串读第一列
			dw_2.is_FindStr = "(isnull(code) or code='')";//查找字段(用于backtab串读)
		}
		
		/// <summary>
		/// Widens the acceptid drop-down only when Describe returns a name longer than 5
		/// characters. Short results, such as the "?" or "!" a DataWindow returns when it has no
		/// such property, are treated as no drop-down. Redraw is switched off around the two Modify
		/// calls.
		/// </summary>
		public override void SetControlStyle(object obj, string as_redraw = "YES")
		{
			base.SetControlStyle(obj, as_redraw);
			
			if( dw_2.DataWindowColumnExists("acceptid") ) {
				string ls_dddw = dw_2.Describe("acceptid.dddw.name");
				if( ls_dddw.Length > 5 ) {
					dw_2.SetRedrawOff();
					dw_2.Modify("acceptid.dddw.percentwidth = 500");
					dw_2.Modify("acceptid.dddw.lines = 500");
					dw_2.SetRedrawOn();
				}
			}
		}
		
		/// <summary>
		/// Resets the stock child only after the base save succeeds. On failure it returns false
		/// and leaves the child's rows as they were.
		/// </summary>
		public override bool ue_save()
		{
			if( !base.ue_save() ) return false;
			
			if( idwc_stock != null ) idwc_stock.Reset();
			
			return true;
		}
		
		/// <summary>
		/// After a bill is added, filters the export child to grade '是' departments of the current
		/// organ, minus any department that operator_pur marks "部门"/"禁用". When exactly one
		/// department remains, it becomes the header's export value; with zero or several, the
		/// field is left alone. This method always returns true.
		/// </summary>
		public override bool uf_afteradd()
		{
			string ls_filter = string.Empty;
			string ls_cond = string.Empty;
			if( dw_1.DataWindowColumnExists("export") ) {
				DataWindowChild dwc = dw_1.GetChild("export");
				ls_filter = string.Format("organ_code='{0}' and grade='是'",SYS.organ_code);
				if( operator_pur != null ) {
					//权限控制得到对应门店的禁用部门
					var to_all = operator_pur.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
					if( to_all != null && to_all.Count > 0 ) {
						// Quotes and joins the disabled subapp_ids. For example, D01 and D02 give
						// 'D01','D02', and the filter gains " and (code not in ('D01','D02')) ".
						ls_cond = "'"+string.Join("','",to_all.Select(row => row.GetString("subapp_id")))+"'";
						ls_filter += string.Format(" and (code not in ({0})) ",ls_cond);
					}
				}
				dwc.SetFilter(ls_filter);
				dwc.Filter();
				if( dwc.RowCount == 1 )
					dw_1.SetItemString(dw_1.il_CurrentRow,"export",dwc.IsItemNull(1,"code") ? string.Empty : dwc.GetItemString(1,"code"));
			}
			return true;
		}
		
		/// <summary>
		/// Validates three header columns against their drop-down children. Every rejection sets
		/// Reject and returns before ue_refresh. Accepted values, and changes to any other column,
		/// end with ue_refresh.
		/// </summary>
		public override void dw_1_ItemChanged(object sender,ItemChangedEventArgs e)
		{
			int li_row = 0;
			string ls_state = string.Empty;
			string ls_acctype = string.Empty;
			DataWindowChild dwc;
			List<string> lt_state = new List<string>();//单据状态
			string ls_contractid = string.Empty;
			
			switch(e.ColumnName) {
				case "provider":
					dwc = dw_1.GetChild(e.ColumnName);
					// FindRow searches only the rows the child currently shows and returns 0 when
					// nothing matches, so any result of 0 or below is treated as invalid.
					li_row = dwc.FindRow("code='"+e.Data+"'",1,dwc.RowCount);
					if( li_row <= 0 ) {
						MessageBox.Show("无效的供应商编号！");
						e.Action = ItemChangedAction.Reject;
						return;
					} else {
						// A null state counts as "正常" and a null acctype as "A", so a supplier
						// with missing values is accepted and gets account type A.
						ls_state = dwc.IsItemNull(li_row,"state") ? "正常" : dwc.GetItemString(li_row,"state");
						ls_acctype = dwc.IsItemNull(li_row,"acctype") ? "A" : dwc.GetItemString(li_row,"acctype");
						if( ls_state == "禁用" ) {
							MessageBox.Show("当前供应商已禁用！");
							e.Action = ItemChangedAction.Reject;
							return;
						} else {
							if( dw_1.DataWindowColumnExists("acctype") ) dw_1.SetItemString(e.RowNumber,"acctype",ls_acctype);
							if( dw_1.DataWindowColumnExists("contractid") ) {
								dwc = dw_1.GetChild("contractid");
								// The filter stays on the contract child afterwards, so the
								// "contractid" case below only accepts contracts of this supplier.
								dwc.SetFilter("provider='"+e.Data+"'");
								dwc.Filter();
								
								if( dwc.RowCount > 0 ) {
									// Only the first filtered row's state is checked. The id is
									// then taken from the last filtered row, so with three
									// contracts the third one becomes the default.
									ls_state = dwc.IsItemNull(1,"state") ? "正常" : dwc.GetItemString(1,"state");
									if( ls_state == "禁用" ) {
										MessageBox.Show("该供应商在当前门店处于禁用状态！");
										e.Action = ItemChangedAction.Reject;
										return ;
									}
									ls_contractid =  dwc.GetItemString(dwc.RowCount,"id")	;
								}
								// Runs even when the supplier has no contract, writing an empty
								// string that clears a contract left from the previous supplier.
								dw_1.SetItemString(e.RowNumber,"contractid",ls_contractid);
							}
						}
					}
					break;
				case "export":
					dwc = dw_1.GetChild(e.ColumnName);
					li_row = dwc.FindRow("code='"+e.Data+"'",1,dwc.RowCount);
					if( li_row <= 0 ) {
						MessageBox.Show("无效的出货部门！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;
				case "contractid":
					dwc = dw_1.GetChild(e.ColumnName);
					li_row = dwc.FindRow("id='"+e.Data+"'",1,dwc.RowCount);
					if( li_row <= 0 ) {
						MessageBox.Show("无效的合同号！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;
			}
			
			ue_refresh();
		}
		
		/// <summary>
		/// Acts only on a header row that already has an id and only while the bill is not
		/// verified. These early returns also skip the base handler for every column.
		/// </summary>
		public override void dw_1_ItemFocusChanged(object sender,ItemFocusChangedEventArgs e)
		{
			string ls_id = string.Empty;
			string ls_cond = string.Empty;
			
			if( dw_1.il_CurrentRow <= 0 ) return;
			
			ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow,"id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"id");
			if( ls_id == string.Empty ) return;
			if( ib_verify ) return;
			
			DataWindowChild dwc = null;
			string ls_sql = string.Empty;
			switch(e.ColumnName) {
				case "export":
					dwc = dw_1.GetChild(e.ColumnName);
					ls_sql = string.Format("branch_id='{0}' and grade='是'",SYS.organ_code); 
					// Builds the quoted list of every organ code in SYS.__sys_organ. With
					// organ_code S01 and organs S01 and S02, the filter reads "(organ='S01' or
					// (organ_code='S01' and organ_nature=9)) and organ in ('S01','S02') and
					// grade='是'".
					ls_cond = "'"+string.Join("','",SYS.__sys_organ.Select(row => row.GetString("code")))+"'";
					ls_sql = string.Format("(organ='{0}' or (organ_code='{0}' and organ_nature=9)) and organ in ({1}) and grade='是'",SYS.organ_code,ls_cond);
					if( operator_pur != null ) {
						//权限控制得到对应门店的禁用部门
						var to_all = operator_pur.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
						if( to_all != null && to_all.Count > 0 ) {
							ls_cond = "'"+string.Join("','",to_all.Select(row => row.GetString("subapp_id")))+"'";
							ls_sql += string.Format(" and (code not in ({0})) ",ls_cond);
						}
					}
					break;
				default:
					base.dw_1_ItemFocusChanged(sender, e);
					break;
			}
			
			// Only the export case leaves ls_sql non-empty, so dwc is always assigned whenever the
			// filter is applied.
			if( ls_sql != string.Empty ) {
				dwc.SetFilter(ls_sql);
				dwc.Filter();
			}
		}
		
		/// <summary>
		/// Despite its name, ls_acceptid holds the detail line's commodity code. The stock child is
		/// narrowed to that code within the header's export department.
		/// </summary>
		public override void dw_2_ItemFocusChanged(object sender,ItemFocusChangedEventArgs e)
		{
			string ls_acceptid = string.Empty;
			string ls_export = string.Empty;
			switch(e.ColumnName) {
				case "acceptid":
					if( ib_verify ) return;
					
					ls_acceptid = dw_2.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_2.GetItemString(e.RowNumber,"code");
					if( ls_acceptid == string.Empty ) return;
					
					ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow,"export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"export");
					if( ls_export == string.Empty ) return;
					
					idwc_stock = dw_2.GetChild("acceptid");
					if( idwc_stock == null ) return;
					
					// In a w_bill_adjustacccost window, only 'SUSP' stock lines are offered, and
					// that window never falls back to the central server.
					if( ClassName == "w_bill_adjustacccost" )
						idwc_stock.SetFilter(string.Format("depart='{0}' and code='{1}' and acceptid='SUSP'",ls_export,ls_acceptid));
					else
						idwc_stock.SetFilter(string.Format("depart='{0}' and code='{1}'",ls_export,ls_acceptid));
					idwc_stock.Filter();
					if( idwc_stock.RowCount == 0 && ClassName != "w_bill_adjustacccost" ) {
						//取中心机
						IForestConnection hc = null;
						this.ConnectToServer(ref hc,"");
						
						// Doubles backslashes and then single quotes in department and code before
						// embedding them. For example, O'K becomes O''K, so the value stays inside
						// its quotes in the extra condition.
						this.DataWindowChildGetDataFromSQL(ref idwc_stock,hc,string.Format(" and cur_stock.corpid='{0}' and cur_stock.depart='{1}' and cur_stock.code='{2}' ",SYS.corpid,ls_export.Replace("\\", "\\\\").Replace("'", "''"),ls_acceptid.Replace("\\", "\\\\").Replace("'", "''")));
					}
					break;
			}
		}
		
		/// <summary>
		/// Takes the menu name from a string sender, from a menu item's Text, or from a button's
		/// Tag. Any other sender leaves the name empty, which falls through to the base handler.
		/// </summary>
		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_menu = string.Empty;
			string ls_sql = string.Empty;
			string ls_errtext = string.Empty;
			string ls_value = string.Empty;
			string ls_title = string.Empty;
			bool lb_find = false;
			string ls_file = string.Empty;
			string ls_amount = string.Empty;
			string ls_export = string.Empty;
			string ls_cond = string.Empty;
			int li_row = 0;
			
			if(sender is string) ls_menu = sender as string;
			else if( sender is ToolStripMenuItem ) ls_menu = (sender as ToolStripMenuItem).Text;
			else if( sender is Button ) {
				Button cb_1 = sender as Button;
				ls_menu = cb_1.Tag.ToString();
			}
			
			switch(ls_menu) {
				case "库存修正":
					if( is_billid == string.Empty ) return;
					if( ib_verify ) return;
					
					// Saves first, so the procedure works on the stored detail lines; a failed
					// save stops the action. The confirmation dialog has Cancel as its default
					// button.
					lb_find = ue_save();
					if( !lb_find ) {
						MessageBox.Show("单据保存失败！");
						return;
					}
					
					if( MessageBox.Show("是否将库存不足商品自动生成库存修正单?","询问",MessageBoxButtons.OKCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2) != DialogResult.OK ) return;
					
					ls_sql = string.Format("execute up_bill_generate_stock '{0}','{1}','{2}','{3}'",SYS.corpid,is_billid,op_name,is_bill_type);
					try {
						ls_value = zg.GetProcResult(ls_sql).Replace("\r\n","").Replace("\n","");
					}
					catch(Exception exp) {
						MessageBox.Show("商品校验失败："+exp.Message);
						return ;
					}
					// A result shorter than 5 characters is taken to mean no correction bill was
					// generated.
					if( ls_value.Length < 5 ) {
						System.MsgBox.Show("无数据生成!\r\n注意：如果已生成过库存修正单未审核的，此处不会再次生成，请检查！");
						return;
					}
					
					// An id only matches when it sits between commas in the returned text. For
					// example, ",B1,B2," opens bills B1 and B2.
					OpenChildWindow("w_bill_stockmodi","M","商品库存修正单",string.Format(" and '{0}' like concat('%,',billdata_fath.id,',%') ",ls_value),new xdic("jquery",new xdic()),false,null);
					break;
				// Writes the text that GetSQLResult returns for the per-code total amounts. Codes
				// are ordered by the smallest tick and then nd among each code's lines.
				case "汇总导出":
					if( is_billid == string.Empty ) return ;
					SaveFileDialog save = new SaveFileDialog();
					if( Program.CurrentDirectory == string.Empty || !System.IO.Directory.Exists(Program.CurrentDirectory) ) {
						//桌面
						save.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);  
					}else{
						save.InitialDirectory = Program.CurrentDirectory;
					}
					save.Filter = "文本文件(*.txt)|*.txt";
					
					if( save.ShowDialog(this) != DialogResult.OK ) return;
					
					ls_file = save.FileName;
					if( ls_file == string.Empty ) return;
					
					// Remembers the chosen folder, so the next save dialog opens there instead of
					// on the desktop.
					Program.CurrentDirectory = base_function.GetFileInfo(ls_file).path;
					
					ls_sql = string.Format("select code,sum(amount) from billdata_chi where id='{0}' group by code order by min(tick),min(nd)",is_billid);
					ls_amount = zg.GetSQLResult(ls_sql);
					
					base_function.ue_writeFile(ls_file,ls_amount);
					break;
				case "重置票据":
					if( is_billid == string.Empty ) return ;
					if( ib_verify ) return;
					
					// Only Yes proceeds; both No and Cancel return without changes.
					if( MessageBox.Show("是否将该单据汇总处理?","提示",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) != DialogResult.Yes ) return;
					
					ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow,"export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"export");
					if( ls_export == string.Empty ) return;
					
					dw_2.SetRedrawOff();
					// Deletes from the last row upward, so the row numbers still to be deleted do
					// not shift. lb_find records that at least one row was removed.
					for(li_row = dw_2.RowCount;li_row > 0;li_row--) {
						dw_2.DeleteRow(li_row);
						lb_find = true;
					}
					// Reads the stored billdata_chi lines rather than the rows on screen, so
					// unsaved edits are not part of the merge. For example, two C1 lines with
					// amounts 3 and 5 become one C1 line with amount 8, a new uuid kd and tick
					// 100.
					ls_sql = string.Format(
@"select 
							'{0}' as corpid,
							'{1}' as id,
							code,
							max(barcode) as barcode,
							sum(amount) as amount,
							max(client_price) as client_price,
							max(batch_price) as batch_price,
							uuid() as kd,
							100 as tick
						from billdata_chi 
						where id='{1}'
						group by code
						order by min(tick),min(nd)",SYS.corpid,is_billid);
					
					List<xdic> lt_group = zg.GetSQLJSon(ls_sql) as List<xdic>;
					
					// With no grouped rows this becomes '', so the commodity query returns nothing
					// and only the grouped rows are imported.
					ls_cond = "'"+string.Join("','",lt_group.Select(row => row.GetString("code").Replace("\\", "\\\\").Replace("'", "''")))+"'";
					ls_sql = string.Format(
@"select
							commodity.*,
							(select sum(cur_stock.amount) from cur_stock where cur_stock.code=commodity.code and cur_stock.depart='{1}')  as stock_amou
						from commodity where code in ({0})",ls_cond,ls_export);
					
					List<xdic> lt_comm = zg.GetSQLJSon(ls_sql) as List<xdic>;
					
					dw_2.ImportJson(lt_group);
					
					foreach(xdic rs in lt_comm) {
						// Grouped rows have unique codes, so each commodity updates at most one
						// row, and only that row.
						li_row = dw_2.FindRow("code='"+rs.GetString("code")+"'",1,dw_2.RowCount);
						if( li_row <= 0 ) continue;
						
						dw_2.UpdateFromJson(rs,"code","",
															"corpid,id,code,barcode,kd,tick,amount",li_row,li_row);
					}
					dw_2.SetRedrawOn();
					// Save is enabled only when old rows were deleted, so an empty bill does not
					// turn on the save menu.
					if( lb_find ) ue_setMenu("m_save","enabled","true");
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
		}
		
		/// <summary>
		/// After the base verification passes, reloads the detail if any line lacks acceptid (for
		/// w_bill_reced, also client_price). The reload happens only when the acceptid column is
		/// visible. Its result does not change the returned value.
		/// </summary>
		public override bool ue_verify()
		{
			bool lb_ret = false;
			string ls_visible = string.Empty;
			string ls_cond = string.Empty;
			string ls_controls = string.Empty;
			int li_row = 0;
			
			lb_ret = base.ue_verify();
			if( !lb_ret ) return lb_ret;
			
			if( dw_2.DataWindowColumnExists("acceptid") ) {
				if( ClassName == "w_bill_reced" ) {
					li_row = dw_2.FindRow("(isnull(acceptid) or acceptid='' or isnull(client_price)) ",1,dw_2.RowCount);
				}else{
					li_row = dw_2.FindRow("(isnull(acceptid) or acceptid='') ",1,dw_2.RowCount);
				}
				
				if( li_row <= 0 ) return lb_ret;
				
				try {
					dw_2.SetRedrawOff();
					
					ls_cond = dw_2.Describe("acceptid.visible");//可见
					if( ls_cond == "1" ) {
						dw_2.Reset();
						BillRetrieved = null;
						
						try {
							// IsAppEvent is set only for the duration of the simulated tree focus
							// change. The finally block clears it even if the reload throws.
							IsAppEvent = true;
							
							dw_tree_RowNumberFocusChanged(dw_tree,new RowFocusChangedEventArgs(dw_1.il_CurrentRow),true);
						}finally{
							IsAppEvent = false;
						}
						
						ue_refresh();
					}
				}
				catch{}
				finally{
					dw_2.SetRedrawOn();
				}
			}
			return lb_ret;
		}
		
		public override bool ue_CheckData(IForestConnection hc,string as_billid,int ai_state)
		{
			string ls_key = string.Empty;
			string ls_update_sql = string.Empty;
			string ls_visible = string.Empty;
			string ls_err = string.Empty;
			string ls_sql = string.Empty;
			string ls_cond = string.Empty;
			string ls_in = string.Empty;
			DataWindowChild dwc = null;
			string ls_dsttable = string.Empty;
			string ls_dettable = string.Empty;
			string ls_comfields = string.Empty;
			int li_index = 0;
			string ls_export = string.Empty;
			string ls_url = string.Empty;
			string ls_port = string.Empty;
			string ls_server = string.Empty;
			string ls_json = string.Empty;
			string ls_import = string.Empty;
			string ls_node = string.Empty;
			bool lb_find = false;
			
			// State 2 rejects a header whose export department the operator has disabled. State 13
			// checks the headquarters server. Every state then goes on to the base check.
			switch(ai_state){
				case 2:
					if( dw_main.DataWindowColumnExists("export") && dw_main.RowCount > 0 && dw_main.il_CurrentRow > 0 ) {
						ls_import = dw_main.IsItemNull(dw_main.il_CurrentRow,"export") ? string.Empty : dw_main.GetItemString(dw_main.il_CurrentRow,"export");
						// When operator_pur is null, item is null and the check passes.
						var item = operator_pur?.FindAll(row => row.GetString("subapp_id") == ls_import && row.GetString("type") == "部门" && row.GetString("state") == "禁用");
						if( item != null && item.Count > 0 ) {
							System.MsgBox.ShowError("无此部门权限!");
							return false;
						}
					}
					break;
				case 13://取消审核
					// This check is skipped unless the sys_jsdd status is "1" and the window has a
					// CenterID.
					if( !Program.GetSystemConfig("sys_jsdd","status","").Equals("1") || this.CenterID == string.Empty ) break;
					
					if( hc == null || !hc.IsConnected ) {
						ls_url = Program.Options.GetString(this.CenterID,"Server");
						ls_port = Program.Options.GetString(this.CenterID,"Port","7295");
						
						if( ls_url == string.Empty ) {
							//加密文件中存在则取之
							ls_url = Program.GetSystemConfig("ZBSERVER","message","");
						} else {
							// The port defaults to 7295 when the options give none, as in
							// "host:7295".
							ls_url = ls_url + ":" + ls_port;
						}
						// Reuses a disconnected connection object if one was passed in. Because hc
						// is a value parameter, a new connection made here reaches the base check
						// but not the caller.
						hc = hc ?? new HttpConnection();
						hc.Database = "db"+SYS.corpid;
						if( !hc.Connect(ls_url) )
							throw new Jalmevik.WarningException("总部服务器暂时无法连接,暂时不能取消!");
					}
					
					// Returns a row if the bill or its cost adjustment has a treasurer, or if
					// account_prov has a voucher for it. A non-empty result is thrown as a warning
					// rather than returned as false.
					ls_sql = string.Format(
@"select 1 from costadjust_fath where id='{0}' and ifnull(treasurer,'')<>''
union all
select 1 from billdata_fath where id='{0}' and ifnull(treasurer,'')<>''
union all
select 1 from account_prov where voucher='{0}'",is_billid);
					
					ls_visible = hc.GetString(ls_sql);
					if( ls_visible != string.Empty )
						throw new Jalmevik.WarningException("票据已记帐,不允许取消!");
					break;
			}
			
			lb_find = base.ue_CheckData(hc,as_billid,ai_state);
			
			return lb_find;
		}
		
		
		public override int dw_2_CheckDataInput(object sender, ItemChangedEventArgs e, string as_data,ref string as_dropcolumn)
		{
			string ls_item = string.Empty;
			string ls_column = "export";
			DataWindowChild dwc = null;
			
			// A non-zero base result is returned unchanged. Otherwise every path here returns 0.
			int li_ret = base.dw_2_CheckDataInput(sender, e, as_data, ref as_dropcolumn);
			if (li_ret != 0) return li_ret;
			
			if (e.ColumnName == "code") {
				// The import column is used when export is absent, is empty, or the window is
				// w_bill_moveacc.
				if (dw_1.DataWindowColumnExists("export") && ClassName != "w_bill_moveacc") 
					ls_item = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
				if(ls_item == string.Empty && dw_1.DataWindowColumnExists("import")) {
					ls_item = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
					ls_column = "import";
				}
				if (ls_item == string.Empty) return 0;
				try
				{
					dwc = dw_1.GetChild(ls_column);
				}
				catch { }
				return 0;
			}
			
			return 0;
		}
		
		/// <summary>
		/// Clears both tre_date bounds, so the default query applies no tre_date range.
		/// </summary>
		public override void ModifyDefaultQueryData(xdic qs)
		{
			base.ModifyDefaultQueryData(qs);
			//初始化日期的值
			qs["tre_date1"] = null;
			qs["tre_date2"] = null;
		}
		
		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_cond = string.Empty;
			string ls_events = string.Empty;
			
			// Turns full-width spaces into ordinary spaces before trimming, so a value made only
			// of them counts as empty and adds no condition.
			ls_value = ls_value.Replace("　", " ").Trim();
			if (ls_item == string.Empty || ls_value == string.Empty) return ls_cond;
			
			string ls_text = ls_value.Replace("\\", "\\\\").Replace("'", "''");
			
			switch (ls_item.ToLower())
			{
				case "depart":
					// depart and seller are prefix matches, so D0 also finds D01 and D02.
					ls_cond = string.Format(" and {0}.export like '{1}%' ",FathTable, ls_text);//出货部门
					break;
				case "tre_date1":
					ls_cond = string.Format(" and {0}.tre_date>='{1}' ",FathTable, ls_text);//开始
					break;
				case "tre_date2":
					// Compares with the day after the end value, so rows at any time on the end
					// day itself are included.
					ls_cond = string.Format(" and {0}.tre_date<date_add('{1}',interval 1 day) ", FathTable, ls_text);//结束
					break;
				case "seller":
					ls_cond = string.Format(" and {0}.manager like '{1}%' ", FathTable, ls_text);//操作员
					break;
				default:
					ls_cond = base.AddCondition(ls_item, ls_value);
					break;
			}
			return ls_cond;
		}
		
		
		/// <summary>
		/// Double-clicking a detail line's acceptid opens a stock picker built from the acceptid
		/// child's data. The choice is written back and processed as a normal data change; any
		/// other object goes to the base report double-click.
		/// </summary>
		public override void dw_2_DoubleClick(object sender, EventArgs e)
		{
			string ls_col = string.Empty;
			int li_row = 0;
			ObjectAtPointer op = dw_2.ObjectUnderMouse;
			string ls_object = op.Gob.Name;//dwo
			string ls_data = string.Empty;
			string ls_data_source = string.Empty;
			string ls_import = string.Empty;
			DataWindowChild dwc = null;
			string ls_acceptid = string.Empty;
			string ls_acceptid_old = string.Empty;
			xdic rs1 = null;
			
			int li_index = 0;
			
			li_row = op.RowNumber;
			switch(ls_object.ToLower()) {
				case "acceptid":
					if( li_row <= 0 ) return ;
					if( ib_verify ) return;
					
					ls_import = dw_2.IsItemNull(li_row,"code") ? string.Empty : dw_2.GetItemString(li_row,"code");
					ls_acceptid_old = dw_2.IsItemNull(li_row,"acceptid") ? string.Empty : dw_2.GetItemString(li_row,"acceptid");
					if( ls_import == string.Empty ) return;
					
					if( !dw_2.DataWindowColumnExists("acceptid") ) return;
					
					ls_data = dw_2.Describe("acceptid.tabsequence");
					// The picker opens only when acceptid's tab order is a number from 1 to 500.
					// Columns outside the tab order (0) are left alone.
					if( !base_function.IsNumber(ls_data) ) return ;
					
					li_index = int.Parse(ls_data);
					if( li_index <= 0 || li_index > 500 ) return;
					
					try {
						dwc = dw_2.GetChild("acceptid");
					}
					catch { }
					if( dwc == null ) return;
					ls_data = dwc.Describe("DataWindow.Data");
					
					w_commodity_choose win = new w_commodity_choose();
					win.dw_1.LibraryList = is_LibraryList;
					win.dw_1.DataWindowObject = "d_dddw_cur_stock";
					win.is_corpid = SYS.corpid;
					win.as_dwdata = ls_data;
					
					DialogResult ls_modalresult = win.ShowDialog();
					if( ls_modalresult != DialogResult.OK ) return;
					
					rs1 = win.Tag as xdic;
					// Tag is read before Dispose releases the window.
					win.Dispose();
					
					if( rs1 == null ) return ;
					
					ls_acceptid = rs1.GetString("acceptid");
					if( ls_acceptid == string.Empty ) return ;
					
					// Picking the same acceptid again changes nothing.
					if( ls_acceptid == ls_acceptid_old ) return;
					
					dw_2.SetItemString(li_row,"acceptid",ls_acceptid);
					dw_2.ScrollToRow(li_row);
					dw_2.SetColumn("acceptid");
					// Calls the data-changed handler by hand, because SetItemString does not raise
					// the edit events. Focus then moves to amount.
					dw_2_DataChanged(dw_2,new ItemChangedEventArgs(li_row,"acceptid",ls_acceptid,0));
					dw_2.SetColumn("amount");
					dw_2.OnDoubleClickClipboard = false;
					break;
				default:
					dw_2.OnDoubleClickClipboard = true;
					base.dw_report_DoubleClick(sender,e);
					break;
			}
		}
		
		/// <summary>
		/// Applies only to users who are not "超级用户". It adds NOT EXISTS checks against the
		/// operator_pur table for export and acctype, each only when that column is visible. It
		/// then adds the in-memory disabled-department list for DSTable.export.
		/// </summary>
		public override string AddOperatorPurCondition(string as_sql, string as_operator)
		{
			string ls_chk = string.Empty;
			string ls_cond = string.Empty;
			
			if( UserType != "超级用户" ) {
				if( dw_main.DataWindowColumnExists("export") && dw_main.config.FindAll(row => row.GetString("name") == "export" && row.GetString("visible") == "1").Count > 0 )
				ls_chk += string.Format(" and not exists(select 1 from operator_pur where operator_pur.operator='{1}' and operator_pur.organ='{2}' and operator_pur.type='部门' and operator_pur.state='禁用' and operator_pur.subapp_id={0}.export) ",
					FathTable,op_code,SYS.organ_code);
					
				//取纳税权限
				if( dw_main.DataWindowColumnExists("acctype") && dw_main.Describe("acctype.visible") == "1" )
				ls_chk += string.Format(" and not exists(select 1 from operator_pur where operator_pur.operator='{1}' and operator_pur.organ='{2}' and operator_pur.type='纳税' and operator_pur.state='禁用' and operator_pur.subapp_id={0}.acctype) ",
					FathTable,op_code,SYS.organ_code);
			}
			
			if( UserType != "超级用户" && dw_main.DataWindowColumnExists("export") ) {
				//权限控制得到对应门店的禁用部门
				var to_all = operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
				if( to_all != null && to_all.Count > 0 ) {
					ls_cond = "'"+string.Join("','",to_all.Select(row => row.GetString("subapp_id")))+"'";
					ls_chk += string.Format(" and {0}.export not in ({1}) ",DSTable,ls_cond);
				}
			}
			
			// For a super user ls_chk stays empty, and gf_add_where receives an empty condition.
			as_sql = base_function.gf_add_where(as_sql,ls_chk);
			
			return as_sql;
		}
		
		public override xdic NewRequestJson(string as_type = "", xdic js = null)
		{
			string ls_config = string.Empty;
			string ls_cond = string.Empty;
			
			//系统选项+窗体选项
			ls_config = Program.GetSystemConfig("ZG_PROVIDER", "message","");	//系统
			// Joins the system and window ZG_PROVIDER lists with a comma. A window list of "%"
			// makes the result end in ",%", which matches every provider.
			ls_config = ls_config + "," + GetWindowConfig("ZG_PROVIDER", "message", "");//窗体
			
			js = base.NewRequestJson(as_type, null);
			js = js ?? new xdic();
			js["provider_ctrl"] = "YES";
			
			if (dw_1.DataWindowColumnExists("provider")) {
				ls_cond = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
				// provider_ctrl becomes "NO" only when the header has a provider and that code
				// occurs in the combined list or the list ends in a wildcard. Otherwise it stays
				// "YES".
				if (ls_cond != string.Empty && (ls_config.IndexOf(ls_cond) >= 0 || ls_config == "%" || ls_config.EndsWith(",%"))) {
					js["provider_ctrl"] = "NO";
				}
			}
			
			return js;
		}
		
		public override string GetWindowOptionEx(string as_type)
		{
			string ret = string.Empty;
			
			ret = base.GetWindowOptionEx(as_type);

			//重写条件
			if(as_type == "CommodityUpdateOpt") ret += ",'amount':'stock_amou'";

			return ret;
		}
		
		public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null,string as_change = null)
		{
			bool li_ret = false;
			string ls_sql = string.Empty;
			string ls_result = string.Empty;
			
			string ls_result1 = string.Empty;
			List<xdic> li_lst1 = null;
			string ls_code = string.Empty;
			string ls_code1 = string.Empty;
			string ls_state = string.Empty;
			
			// These defaults matter only for the base call; the clothing-detail branch does not
			// read cfg or as_change.
			cfg = cfg ?? new xdic("nature","单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码,服装商品,服装商品明细,产成品","MastMinUnit","YES");
			//是否可以修改数据
			as_change = as_change ?? "YES";
			
			//处理服装商品明细
			if( rs.GetString("nature") == "服装商品明细" ) {
				//商品型号
				ls_code = rs.GetString("code");
				// The escaped copy is used only inside SQL, while rs keeps the code as entered.
				ls_code1 = ls_code.Replace("\\", "\\\\").Replace("'", "''");
				//判断状态是否可以选择
				ls_sql = string.Format("select state from commodity where code='{0}'",ls_code1);
				ls_state = zg.GetString(ls_sql);
				// Any state other than "正常", including an empty result, stops the selection with
				// the state shown in the message.
				if( ls_state != "正常" ) {
					System.MsgBox.ShowError("该型号已"+ls_state+"!");
					return false;
				}

				rs["code"] = ls_code;
				// barcode takes the barcode found for the style's commodity_chi items, and
				// DrugCode takes the barcode registered for the style code itself.
				ls_sql = string.Format("select barcode from comm_barcode where code in (select id from commodity_chi where code='{0}')",ls_code1);
				ls_result1 = zg.GetString(ls_sql);
				rs["barcode"] = ls_result1;
				rs["code"] = ls_code;
				ls_sql = string.Format("select barcode from comm_barcode where code='{0}'",ls_code1);
				ls_result = zg.GetString(ls_sql);
				rs["DrugCode"] = ls_result;
				li_ret = true;
			}else return base.VerifyCommodityInfo(rs,cfg,as_change);
			
			return li_ret;
		}

		public override bool SetDataWindowCommodityExInfo(n_dwobject dwo,int li_row,xdic dic)
		{
			decimal ld_stockamt;
			decimal ld_conv;
			ld_stockamt = 0;
			ld_conv = 0;
			bool li_ret = false;
			li_ret = base.SetDataWindowCommodityExInfo(dwo,li_row,dic);
			if (!li_ret) return false;
			//计算箱数
			if( dwo.DataWindowColumnExists("amount") && dwo.DataWindowColumnExists("conversion") && dwo.DataWindowColumnExists("pack_amou")) {
				ld_stockamt = dwo.IsItemNull(li_row,"amount") ? 0 : dwo.GetItemDecimal(li_row,"amount");
				ld_conv = dwo.IsItemNull(li_row,"conversion") ? 1 : dwo.GetItemDecimal(li_row,"conversion");
				dwo.SetItemDecimal(li_row,"pack_amou",Math.Round(ld_stockamt / (ld_conv <= 0 ? 1 : ld_conv),2));
			}
			
			return true;
		}
	}
}
