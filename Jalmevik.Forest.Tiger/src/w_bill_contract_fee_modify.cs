/*
 * Defines two correction-bill windows built on w_bill_adjust: a contract fee correction bill and a
 * supplier contract correction bill. Each ue_initializtion sets bill codes, the verify procedure,
 * the tables and the DataWindow objects, then shares dw_1's rows with the tree and footer views.
 * The fee bill fills its detail grid dw_2 with contract fee rows picked in a batch dialog. That
 * dialog's query is built by the sFunc callback, and fees already in the grid are skipped by
 * contract_kd. The contract bill restyles dw_2's item_source and item_target columns to match the
 * header's type, then fills rows from a chosen contract. User text is passed through
 * EscapeSqlValue before it is placed inside SQL literals.
 */
using System;
using System.Collections.Generic;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Jalmevik;
using System.Linq;//启用类似T-SQL中的Where，动态LINQ
using g;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;//引用Process类
using System.Threading;//引用线程类
using System.IO;//文件目录相关

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_contract_fee_modify : w_bill_adjust
	{
		/// <summary>
		/// Holds the "检索费用" button panel; it is created only when CenterID is empty, so otherwise
		/// it stays null.
		/// </summary>
		public Panel PanelTemp = null;
		public w_bill_contract_fee_modify()
		{
		}
		
		public override void ue_initializtion() 
		{
			is_bill_code = "bill_036"; //单据编码
			is_bill_type = "合同费用修正单"; //票据类型
			// Substring throws if organ_code is shorter than 2 characters; a shorter configured
			// message is taken whole.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2) ;	//单据前头描述
			
			is_verify_proc = "up_contract_fee_modify_verify"; //审核存储过程
			is_treasurer_proc = "";//出纳审核存储过程
			DSTable = "adjust_fath"; //主表
			FathTable = "adjust_fath"; //父表
			DetailTable = "contract_fee_chi"; //子表
			is_query_window = "dw_bill_contract_fee_modify_query"; //查询窗口名称
			
			base.ue_initializtion(); //必须有
			
			//设置父子表的datawindow，必须在base.ue_initializtion()后面
			dw_1.DataWindowObject = "dw_bill_contract_fee_modify_fath";
			dw_2.DataWindowObject = "dw_bill_contract_fee_modify_chi";
			dw_3.DataWindowObject = "dw_bill_contract_fee_modify_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_contract_fee_modify_fath_tree";
			
			// Expression that matches detail rows whose billid is null or empty; it is stored on
			// dw_2 for the grid's own use.
			this.dw_2.is_FindStr = "(isnull(billid) or billid='')";
			
			// ShareData makes the tree and footer display dw_1's rows directly, so a header edit
			// appears in all three without copying.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			
			// InsertRow(0) appends one empty header row, so the window opens with a row ready to
			// edit.
			dw_1.InsertRow(0);
			
			// A non-empty CenterID strips the new, save, delete, verify and cancel items, making
			// the bill view-only. The leading and trailing commas keep each name delimited in the
			// list.
			if(this.CenterID!=string.Empty) this.RemoveMenuItems = this.RemoveMenuItems+",m_new,m_save,m_delete,m_verify,m_cancel,";
		}
	
		
	
		public override void SetFormLayout() 
		{
			base.SetFormLayout();
			if(CenterID==string.Empty)
			{
				// The button text "检索费用" must match the case label in RightMenuClicked, because
				// that method dispatches on Button.Text.
				PanelTemp = this.CreateHButtonPanel("检索费用",5,0);
				this.splitContainer1.Panel2.Controls.Add(PanelTemp);
				PanelTemp.BringToFront();
				PanelTemp.Location = new System.Drawing.Point(20,10);
			}
			
		}
	
	//dw_2的itemchanged事件
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			// Handles edits in dw_2. Typing into billid searches contracts, lets the user pick one
			// when several match, then opens the fee batch dialog for that contract's provider and
			// writes the chosen fees into the grid.
			string ls_contracttype = string.Empty;
			string as_provider = string.Empty;
			
			string ls_sql = string.Empty;
			 List<xdic> values ;
			string ls_code = string.Empty;
			string ls_name = string.Empty;
			string ls_id = string.Empty;
			string ls_jyfs = string.Empty;
			double ll_jyl = 0;
			int li_row = 0;
			
			xdic row;
			int li_insert = 0;
			string contract_kd = string.Empty; 		string ls_sel = string.Empty; 	DialogResult ldr_rtn = DialogResult.Cancel; string ls_contractid = string.Empty;
			// Without a current header row there is no bill to attach details to, so the edit is
			// rejected.
			if(this.dw_1.il_CurrentRow<1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			// A header id is required because each imported fee row is stamped with is_billid.
			ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"id")?string.Empty:this.dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			if(ls_id == string.Empty)
			{
				System.Windows.Forms.MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			switch(e.ColumnName)
			{
				case "billid":
					// The typed text is matched as a substring of contract id, provider code or
					// provider name. The escaping doubles quotes but leaves % and _ as LIKE
					// wildcards.
					ls_sql = string.Format(@"select 
						provider.name,
						provider.jyfs,
						provider.disc_type as acctype,
						contract.id as id,
						(select group_concat(contract_organ.organ) from contract_organ where contract_organ.id=contract.id and contract_organ.state='正常') as contract_organ,
						contract.* 
					from contract,provider 
					where contract.provider=provider.code
						and (contract.id like '%{0}%' or contract.provider like '%{0}%' or provider.name like '%{0}%');"
					,EscapeSqlValue(e.Data));
					
					List<xdic> ld_connet = zg.GetSQLJSon(ls_sql) as List<xdic>;
					// No match rejects the edit. Exactly one match is used directly. Two or more
					// matches open the contract chooser.
					if(ld_connet==null || ld_connet.Count<=0) 
					{
						System.MsgBox.ShowError("无效的供应商!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
				
					if(ld_connet.Count == 1)
					{
						row = ld_connet.First();
					}
					else
					{
						w_provider_choose affw_select = new w_provider_choose();
						affw_select.is_LibraryList = this.is_LibraryList;
						affw_select.dwobject = "dw_datum_contract_list";
						affw_select.zg = this.zg;
						affw_select.is_corpid = SYS.corpid;
						affw_select.Tag = ld_connet;
						affw_select.ReturnType = "json";
						
						ldr_rtn = affw_select.ShowDialog();
						if(ldr_rtn!=DialogResult.OK) 
						{
							e.Action = ItemChangedAction.Reject;
							return;
						}
						//值获取
						row = affw_select.Tag as xdic;
						// The chooser hands back its selection in Tag. The row is then re-found in
						// ld_connet by id, so the full query row, including provider, is used. A
						// null at either step returns without rejecting the edit.
						if(row==null) return; 
						ls_contractid = row.GetString("id");
						row= ld_connet.FirstOrDefault(item=>item.GetString("id")==ls_contractid);
						if(row==null) return; 
					}
					as_provider = row.GetString("provider");
					w_basic_batch fw_select = new w_basic_batch();
					fw_select.zg = this.zg;
					fw_select.is_corpid = SYS.corpid;
					fw_select.as_organ = SYS.organ_code;
					fw_select.AutoRetreive = true;
					// Passing the provider in Tag pre-filters the batch dialog, and AutoRetreive
					// makes it load at once through sFunc.
					fw_select.Tag = new xdic(new object[]{"provider",as_provider});
					fw_select.is_LibraryList = this.is_LibraryList;
					fw_select.is_ListWindow = "dw_bill_contract_fee_modify_list";
					fw_select.sFunc = new Func<object,object>(this.sFunc);
					ldr_rtn = fw_select.ShowDialog();
					
					if(ldr_rtn!=DialogResult.OK) return;
					
					
					values = fw_select.Tag as List<xdic>;
					if(values == null) return;
				
					try
					{
						// The first chosen fee overwrites the edited row, and each later fee gets
						// a newly appended row. For example, editing row 5 with three fees fills
						// row 5, inserts and fills row 6, then inserts and fills row 7. No row is
						// inserted after the last fee.
						li_row = e.RowNumber;
						dw_2.SetRedrawOff();
					
						// SetData keeps the typed value in the edited cell, and the loop below
						// then overwrites that row.
						e.Action = ItemChangedAction.SetData;
				
						for(int i=0;i<values.Count;i++)
						{
							row = values[i];
						
							row["id"] = this.is_billid;
							row["corpid"] = SYS.corpid;
			
			// A fee whose contract_kd is already in dw_2 is skipped. Because li_row is not
			// advanced on a skip, the next fee lands in the same row.
			contract_kd = row.GetString("contract_kd");
			ls_sel = "contract_kd='"+contract_kd+"'";
			int fl_findrow = dw_2.FindRow(ls_sel,1,dw_2.RowCount);
			if(fl_findrow>0) continue;
						
							// Each detail row gets a fresh lowercase GUID as kd, and tick starts
							// at 100.
							row["kd"] = base_function.GenerateGUID().ToLower();
							
							row["tick"] = 100;
							
							dw_2.SetItemJson(li_row,row);
							if(i<values.Count-1) li_row = dw_2.InsertRow(0);
						}
					} finally{
						// Redraw is restored in finally, so an exception mid-loop does not leave
						// the grid frozen.
						dw_2.SetRedrawOn();
					}
					
					break;
				default:
					break;
			}
			// Runs after every dw_2 edit that was not rejected earlier, including columns other
			// than billid.
			ue_refresh();
			
		}
	
	//右键菜单
		public override void RightMenuClicked(object sender, System.EventArgs e)
		{
			// Only a Button sender yields menu text here. Any other sender leaves it empty and
			// falls through to the base handler.
			string ls_menu = string.Empty;
			xdic ld_connet = new xdic();
			DialogResult ldr_rtn= DialogResult.Cancel;
			List<xdic> values = null;
			int li_insertrow = 0;
			string contract_kd = string.Empty; 		string ls_sel = string.Empty; 	if(sender is Button)
			{
				ls_menu = (sender as Button).Text;
			}
			switch(ls_menu)
			{
				case "检索费用":
					// Fees can be added only to an existing bill that has not yet been verified.
					if(is_billid==string.Empty) return; 
									if(ib_verify) return; 
					// Unlike the billid path, no provider is passed in Tag, so the dialog opens
					// unfiltered and without auto-retrieve.
					w_basic_batch fw_batch = new w_basic_batch();
				
					fw_batch.zg = this.zg;
					fw_batch.is_corpid = SYS.corpid;
					fw_batch.as_organ = SYS.organ_code;
					fw_batch.is_LibraryList = this.is_LibraryList;
					fw_batch.is_ListWindow = "dw_bill_contract_fee_modify_list";
					fw_batch.sFunc = new Func<object,object>(this.sFunc);
					ldr_rtn = fw_batch.ShowDialog();
					
					if(ldr_rtn!=DialogResult.OK) return;
					
					
					values = fw_batch.Tag as List<xdic>;
					if(values == null) return;
									try
					{
						dw_2.SetRedrawOff();
						// Blank rows are removed first, so imported fees are not mixed with empty
						// placeholders.
						dw_2.DeleteEmptyRow("");
						foreach(xdic row in values)
						{
							row["id"] = this.is_billid;
							row["corpid"] = SYS.corpid;
			
			// The same contract_kd rule as in dw_2_ItemChanged prevents importing a fee twice.
			contract_kd = row.GetString("contract_kd");
			ls_sel = "contract_kd='"+contract_kd+"'";
			int fl_findrow = dw_2.FindRow(ls_sel,1,dw_2.RowCount);
			if(fl_findrow>0) continue;
						
							row["kd"] = base_function.GenerateGUID().ToLower();
							
							row["tick"] = 100;
							// ImportJson appends each fee as a new row instead of overwriting an
							// existing one.
							dw_2.ImportJson(row);
						}
					} finally{
						dw_2.SetRedrawOn();
					}
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
			
		}

		/// <summary>
		/// Callback for w_basic_batch. It reads the filter values in row["Request"], builds the
		/// contract fee query, and returns the same dictionary with ReturnCode and data filled in.
		/// It returns null when the argument is not an xdic.
		/// </summary>
		private object sFunc(object obj)
		{
			xdic row = obj as xdic;
			string ls_sql = string.Empty ;
			 StringBuilder condition = new StringBuilder();
			string return_value=string.Empty;
			string as_value = string.Empty; 
			if(row == null) return null; 
			// The corpid is injected as a literal column. The sort column is 0 for fees whose end
			// date is today or later and 1 for expired ones.
			ls_sql = string.Format(@"SELECT
	'{0}' as CORPID,
	CONTRACT_FEE.ID as BILLID,
	CONTRACT_FEE.ORGAN ,
	CONTRACT_FEE.NO ,
	CONTRACT_FEE.CODE,
	CONTRACT_FEE.Item ,
	CONTRACT_FEE.type ,
	CONTRACT_FEE.Amount ,
	CONTRACT_FEE.Unit ,
	CONTRACT_FEE.CountTarget ,
	CONTRACT_FEE.PayStyle ,
	CONTRACT_FEE.State ,
	CONTRACT_FEE.paydate ,
	CONTRACT_FEE.sum_pay ,  
	CONTRACT_FEE.fee_type ,
	CONTRACT_FEE.israte ,
	CONTRACT_FEE.startdate ,
	CONTRACT_FEE.enddate ,
	CONTRACT_FEE.MARK,
	CONTRACT_FEE.REMARK,
	(case when CONTRACT_FEE.ENDDATE>=DATE_FORMAT(NOW(),'%Y-%m-%d') then 0 else 1 end) as sort    ,
	CONTRACT_FEE.KD AS contract_kd
from contract_fee,contract
where contract_fee.id=contract.id
", SYS.corpid);
			
			var ld_request = row["Request"] as xdic ;
			foreach(KeyValuePair<string,Object> lds_col in ld_request)
			{
				// Null or blank filter values add no condition. Keys are lower-cased, so
				// "Provider" and "provider" are treated alike.
				if(lds_col.Value==null||lds_col.Value.ToString()=="") continue;
				var as_names = lds_col.Key.ToLower();
				var as_dddw_value = lds_col.Value.ToString().Trim();
				if(as_dddw_value == string.Empty )   continue;
				as_value = string.Empty;
				switch(as_names)
				{
					// FIND_IN_SET takes a comma list: a value of "P01,P02" matches contracts of
					// provider P01 or P02.
					case "provider":
						as_value=string.Format(@" and FIND_IN_SET(contract.provider, '{0}') ",EscapeSqlValue(as_dddw_value));//供应商
						break;
					case "contractid":
						// Contract ids are matched by prefix: "C12" matches C120, C1234 and so on.
						as_value=string.Format(@" and contract.id like '{0}%' ",EscapeSqlValue(as_dddw_value));//合同编码
						break;
				}
				if(as_value!=string.Empty) condition.AppendLine( as_value );
			}
			// The AND clauses gathered above are handed to gf_add_where together with the base
			// query.
			ls_sql = base_function.gf_add_where(ls_sql,condition.ToString());
			
			var ld_connet = zg.GetSQLJSon(ls_sql) as List<xdic>;
			// ReturnCode is set to OK whatever the query returned, and data may be null.
			row["ReturnCode"] = "OK";
			row["data"] = ld_connet;
			return row;
			
		}

		/// <summary>
		/// Doubles backslashes and single quotes for use inside quoted SQL text; for example,
		/// ab'c\d becomes ab''c\\d. A null input is returned as null, which string.Format then
		/// renders as empty text.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			if(value == null) return value;
			return value.Replace("\\","\\\\").Replace("'","''");
		}
			
			
	}
	
		
}

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_contract_modify:w_bill_adjust
	{

		
		/// <summary>
		/// Caches the type last applied by ModifyChildStyle, so repeated calls with the same type
		/// skip restyling.
		/// </summary>
		public string is_type = string.Empty	;
		
		public w_bill_contract_modify()
		{
			this.dw_1.RightMenu = "新增,删除,-,审核,取消审核,查询,打印,-,批量设置";
			// The "检索供应商" entry is handled by text in RightMenuClicked below.
			this.dw_1.RightMoreMenu = "SQL高级检索&-&检索供应商&-&全部审核&全部取消";
		}
	
	
		//初始化
		public override void ue_initializtion() 
		{
			is_bill_code = "bill_032"; //单据编码
			is_bill_type = "供应商合同修正单"; //票据类型
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2) ;	//单据前头描述
			
			is_verify_proc = "up_contract_modify_verify"; //审核存储过程
			is_treasurer_proc = "";//出纳审核存储过程
			DSTable = "adjust_fath"; //主表
			FathTable = "adjust_fath"; //父表
			DetailTable = "adjust_chi"; //子表
			is_query_window = "dw_bill_contract_modify_query"; //查询窗口名称
			
			base.ue_initializtion(); //必须有
			
			//设置父子表的datawindow，必须在base.ue_initializtion()后面
			dw_1.DataWindowObject = "dw_bill_contract_modify_fath";
			dw_2.DataWindowObject = "dw_bill_contract_modify_chi";
			dw_3.DataWindowObject = "dw_bill_contract_modify_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_contract_modify_fath_tree";
			
			
			// As in the fee bill, the tree and footer share dw_1's rows, and one empty header row
			// is appended.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			
			dw_1.InsertRow(0);
			
			if(this.CenterID!=string.Empty) this.RemoveMenuItems = this.RemoveMenuItems+",m_new,m_save,m_delete,m_verify,m_cancel,";
		}
	
		//右键修改菜单 
		public override List<xdic> CreateMenuList(string as_menu)
		{
			List<xdic> values = null;
			// Adds the organ batch item. Its title must match the case label in RightMenuClicked,
			// which dispatches on menu text.
			values = base.CreateMenuList(as_menu);
			
			
			xdic m_modify_organ = new xdic(new object[]{"name","m_modify_organ","title","批量添加/删除合同门店"});
			values.Add(m_modify_organ);
			
			
			return values;
		}
	
		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e) 
		{
			base.dw_1_ItemChanged(sender,e);
			// Stops when the base handler rejected the change, so dw_2 is not restyled for a value
			// that was refused.
			if(e.Action == ItemChangedAction.Reject) return;
			
			string columnname = string.Empty;
			columnname = e.ColumnName;
			switch(columnname)
			{
				case "type":	//dw_2需要把类型代码转化为文字，必须转位文字是因为要区分类型内部代码和内部名称
					
					// AcceptText commits the new type into dw_1 before restyling, because
					// SetDataWindowCommodityInfo later reads type from dw_1.
					this.dw_1.AcceptText();
					ModifyChildStyle(e.Data);
					break;
			}
		}
		
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			// Handles edits in dw_2. Typing into code resolves a contract and fills the row. Any
			// other column goes to the base handler.
			string as_billid = string.Empty;
			string ids =string.Empty;
			string sql = string.Empty;
			string as_type = string.Empty;
			string as_id = string.Empty;
			
			string ls_provider = string.Empty;
			
			string ls_sort = string.Empty;
			
			//供应商选择相关
			 List<string> values ;
			string ls_code = string.Empty;
			string ls_name = string.Empty;
			string ls_jyfs = string.Empty;
			double ll_jyl = 0;
			xdic row;
			string ls_contractid = string.Empty; 	if(this.dw_1.il_CurrentRow<1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			as_billid = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"id")?string.Empty:this.dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			as_type = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"type")?string.Empty:this.dw_1.GetItemString(dw_1.il_CurrentRow, "type");
			if(as_billid == string.Empty)
			{
				System.Windows.Forms.MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			// A header type is required because it decides which contract field fills item_source
			// and item_target.
			if(as_type == string.Empty)
			{
				System.Windows.Forms.MessageBox.Show("请先设置修改项目");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			
			
			switch(e.ColumnName)
			{
				case "code":
					sql = string.Format(@"select 
						provider.name,
						provider.jyfs,
						provider.disc_type as acctype,
						contract.id as code,
						(select group_concat(contract_organ.organ) from contract_organ where contract_organ.id=contract.id and contract_organ.state='正常') as contract_organ,
						contract.* 
					from contract,provider 
					where contract.provider=provider.code
						and (contract.id like '%{0}%' or contract.provider like '%{0}%' or provider.name like '%{0}%');"
					,EscapeSqlValue(e.Data));
					
					List<xdic> ld_connet =  zg.GetSQLJSon(sql) as List<xdic>;
					if(ld_connet==null || ld_connet.Count<=0) 
					{
						System.MsgBox.ShowError("无效的供应商!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
				
					if(ld_connet.Count == 1)
					{
						row = ld_connet.First();
					}
					else
					{
						w_provider_choose affw_select = new w_provider_choose();
						affw_select.is_LibraryList = this.is_LibraryList;
						affw_select.dwobject = "dw_datum_contract_list";
						affw_select.zg = this.zg;
						affw_select.is_corpid = SYS.corpid;
						affw_select.Tag = ld_connet;
						affw_select.ReturnType = "json";
						
						DialogResult ldr_rtn = affw_select.ShowDialog();
						if(ldr_rtn!=DialogResult.OK) 
						{
							e.Action = ItemChangedAction.Reject;
							return;
						}
						//值获取
						row = affw_select.Tag as xdic;
						if(row==null) return; 
						ls_contractid = row.GetString("id");
						row= ld_connet.FirstOrDefault(item=>item.GetString("id")==ls_contractid);
						if(row==null) return; 
					}
					// Writes the resolved contract id into code. RejectAndAllowFocusChange then
					// discards the typed text so it does not overwrite that id, while still
					// letting focus leave the cell.
					dw_2.SetItemString(e.RowNumber, "code", row.GetString("id"));
					e.Action = ItemChangedAction.RejectAndAllowFocusChange;
					// Copies the matching fields of the contract row into this single row, keyed
					// on code.
					dw_2.UpdateFromJson(row,"code","","",e.RowNumber,e.RowNumber);
					dw_2.SetItemString(e.RowNumber, "id", this.is_billid);
					// Seeds the source and target values from the contract according to the header
					// type.
					SetDataWindowCommodityInfo(this.dw_2,e.RowNumber,row);

					break;
				default:
					base.dw_2_ItemChanged(sender,e);
					break;
			}
			ue_refresh();
			
		}
		
		//树father 节点改变
		public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{
			string ls_type = string.Empty;
			base.dw_tree_RowFocusChanged(sender,e);
			// The type is read from dw_1 at the tree's row, which works because dw_tree shares
			// dw_1's rows and row numbers.
			if(e.RowNumber > 0 && (dw_1.RowCount)>0)
			{
				ls_type = this.dw_1.IsItemNull(e.RowNumber,"type")?string.Empty:this.dw_1.GetItemString(e.RowNumber, "type");
				ModifyChildStyle(ls_type);
			}
		}
		
		public void ModifyChildStyle(string ls_type)
		{//dw_2按照类型调整数据窗口
			string ls_dddw_name = string.Empty;
			string ls_sql = string.Empty;
			string ls_sql_select = string.Empty;
			// Returns early for an unchanged or empty type. An empty type leaves the cached
			// is_type as it was.
			if(ls_type == is_type) return; 	if(ls_type == string.Empty) return; 	is_type = ls_type;
			switch(ls_type)
			{
				// Only this type gets a dropdown; every other type is edited as plain text.
				case "品牌xxx":
					
					ls_dddw_name = "d_dddw_sys_mark";
					break;
			}
			
			dw_2.SetRedrawOff();

			// Headers become "原" and "新" plus the type; for example, 结束日期 gives 原结束日期 and 新结束日期.
			dw_2.Modify("item_source_t.text='原"+ls_type+"'");
			dw_2.Modify("item_target_t.text='新"+ls_type+"'");
			
			if(ls_dddw_name != string.Empty)
			{
				// The dropdown stores code and shows name, and it retrieves its list by itself.
				dw_2.Modify(string.Format("item_source.dddw.name='{0}'",ls_dddw_name));
				dw_2.Modify("item_source.dddw.displaycolumn=name");
				dw_2.Modify("item_source.dddw.datacolumn=code");
			dw_2.Modify("item_source.dddw.AutoRetrieve=yes");
				
				dw_2.Modify(string.Format("item_target.dddw.name='{0}'",ls_dddw_name));
				dw_2.Modify("item_target.dddw.displaycolumn=name");
				dw_2.Modify("item_target.dddw.datacolumn=code");
			dw_2.Modify("item_target.dddw.AutoRetrieve=yes");
			dw_2.Modify("item_target.dddw.allowedit=yes");
			// Clearing config and calling DataWindowChildLoadInfo reloads the child lists so the
			// new dropdown settings take effect.
			dw_2.config = null;
			
				DataWindowChildLoadInfo(null,dw_2,"item_source,item_target","server","no","yes");
				//重新加载内存才会生效
			}else
			{
				//非下拉列表不允许自动录入
				String[] ls_len = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');

				// Each token is applied to both columns, for example "item_source.edit.limit=0".
				// Empty tokens are skipped.
				foreach(string ls_temp in ls_len)
				{
					if(ls_temp==string.Empty) continue;
					dw_2.Modify(string.Format("{0}.{1}","item_source",ls_temp));
					dw_2.Modify(string.Format("{0}.{1}","item_target",ls_temp));
				}
			}

			// Config is cleared on both branches before redraw is turned back on.
			dw_2.config = null;
			dw_2.SetRedrawOn();
		}
		
		public override bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, object obj,  bool ab_refresh = true, string as_dropcolumn = "")
		{
			xdic row = obj as xdic;
			string ls_type = string.Empty;
			string ls_column = string.Empty;
			string ls_value = string.Empty;
			if(row == null) return true; 
			// The type comes from the current header row, not from the row being filled.
			ls_type = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"type")?string.Empty:this.dw_1.GetItemString(dw_1.il_CurrentRow, "type");
			// Start and end dates are formatted as yyyy-MM-dd, and contract_organ is the comma
			// list built by group_concat. Any other type leaves ls_value empty, which blanks both
			// columns.
			switch(ls_type)
			{
				case "开始日期":
					ls_column = "startdate";
					ls_value = row.GetDateTime(ls_column).ToString("yyyy-MM-dd");
					break;
				case "结束日期":
					ls_column = "enddate";
					ls_value = row.GetDateTime(ls_column).ToString("yyyy-MM-dd");
					break;
				case "合同执行机构":
					ls_column = "contract_organ";
					ls_value = row.GetString(ls_column);
					break;
			}
			// Source and target start out equal, so the user only has to change item_target.
			dw_2.SetItemString(ai_row, "item_source", ls_value);
			dw_2.SetItemString(ai_row, "item_target", ls_value);
			return true;
		}
	
		//右键菜单
		public override void RightMenuClicked(object sender, System.EventArgs e)
		{
			string as_click = string.Empty;
			
			string ls_provider_code= string.Empty;
			
			string ls_contractid = string.Empty;
			
			string ls_sql = string.Empty;
			List<xdic> values = null;
			
			int ai_rows = 0;
			string as_contractid = string.Empty;
			string sql = string.Empty;
			// Only a ToolStripMenuItem supplies text here. Button senders arrive with empty text
			// and go to the base handler.
			if(sender is ToolStripMenuItem)
			{
				ToolStripMenuItem mi = (sender as ToolStripMenuItem);
				as_click = mi.Text;
			}
			switch(as_click)
			{
				case "批量添加/删除合同门店":
					if(is_billid==string.Empty) return; 
					if(ib_verify) return; 
					
					
						// All detail rows are exported so the add/remove dialog can edit
						// item_target across the whole grid.
						values =dw_2.ExportJson(1,dw_2.RowCount);
						ls_sql = string.Format("select * from sys_organ where state='正常'");

						List<xdic> ls_list =  zg.GetSQLJSon(ls_sql) as List<xdic>;
						
						w_basic_addremove aff_task = new w_basic_addremove();
						aff_task.items = ls_list;
						aff_task.Tag = values;
						aff_task.is_LibraryList = this.is_LibraryList;
						aff_task.DataWindowObject = dw_2.DataWindowObject;
						aff_task.sTarget="item_target";
						
						if(aff_task.ShowDialog() != DialogResult.OK) return;
						
						values = aff_task.Tag as List<xdic>;
						// The edited lists are written back into item_target by matching code, and
						// save is then enabled.
						dw_2.UpdateFromJson(values,"code","item_target");
						
						this.ue_setMenu("m_save","enabled","true");
		
					break;//end批量添加/删除合同门店
				case "检索供应商":
					// Only providers in the normal state are offered.
					ls_sql = "select * from provider where state='正常'";

					values =  zg.GetSQLJSon(ls_sql) as List<xdic>;

					w_basic_multiple_choose aff_Batchselect = new w_basic_multiple_choose();
				aff_Batchselect.Tag = values;//将值传给窗口
				if(aff_Batchselect.ShowDialog() != DialogResult.OK) return;
					
					values = aff_Batchselect.Tag as List<xdic>;
					dw_2.DeleteEmptyRow("");
					
					foreach(xdic row in values)
					{
						// The chosen provider's code is used to look up a contract id; a provider
						// with no contract adds no row.
						as_contractid = row.GetString("code");
						sql = string.Format("select id from contract where provider='{0}'",EscapeSqlValue(as_contractid));
						ls_contractid = zg.GetString(sql);
						if(ls_contractid == string.Empty) continue;
						ai_rows = dw_2.InsertRow(0);
						dw_2.ScrollToRow(ai_rows);
						dw_2.SetColumn("code");
						// Typing the id into code and calling AcceptText runs dw_2_ItemChanged's
						// code path, which fills the row. When that path rejects the value, the
						// new row is deleted.
						dw_2.SetText(ls_contractid);
						if(!dw_2.AcceptText())
						{
							dw_2.DeleteRow(ai_rows);
						}
					}
					
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
			
		}

		/// <summary>
		/// Identical in behavior to the fee bill's helper: backslashes and single quotes are
		/// doubled, and null is returned unchanged.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			if(value == null) return value;
			return value.Replace("\\","\\\\").Replace("'","''");
		}
	}
}
