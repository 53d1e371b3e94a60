/*
 * Drives an order-plan bill window with a header (dw_1), bill lines (dw_2), a footer (dw_3) and a
 * second detail grid (dw_4) stacked under dw_2 that holds the billapply_chi request lines. Moving
 * focus in dw_2 filters dw_4 to that line's order id and item code, loading those rows from the
 * server once per key and remembering the key in DetailRetrieved. Editing a code in dw_4 looks up
 * the commodity and fills in key, row-order and GUID columns. Saving runs one script: acc updates
 * for changed header rows, then replace statements for changed dw_4 rows. Printing builds the
 * report JSON from the header and the bill's dw_4 rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using Sybase.DataWindow; 
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Linq; 
using g;

namespace Jalmevik.Forest.Tiger
{
	//填制订货计划单
	internal class w_bill_order_fh : w_bill_stockout
	{ 
		
		
		/// <summary>
		/// Keys of the form orderid.code whose rows have already been fetched into dw_4; the shown
		/// code only adds to it, so a key stays cached for the life of the window.
		/// </summary>
		List<string> DetailRetrieved = new List<string>();
		
		public w_bill_order_fh()
		{
			dw_1.RightMenu = "新增,删除,-,审核,取消审核,查询,打印,价签打印,-,检索商品,批量设置";
			dw_1.RightMoreMenu = "SQL高级检索&-&全部审核&全部取消&-&删除全部单据&产成品自动转换";
			
			dw_4.RightMenu = "复制,查找,-,升序,降序,-,插入,删除,-,导入,检索,导出,-,查看资料,显示库存,商品台帐,-,更多操作->调价明细&历史进价&-&删除特价商品&删除全部商品&批量删除商品&-&自定义显示风格&-&设置为我的显示风格&恢复系统默认风格";
		}
		public override void SetFormLayout() 
		{
			base.SetFormLayout();
 
			dw_2.Dock = DockStyle.None; // placed by ue_resize, above the stores' lines
			// Moving dw_4 into dw_2's panel lets ue_resize stack the two grids in the same area.
			dw_4.Parent = dw_2.Parent;
			dw_4.Visible = true;
			
			dw_4.BorderStyle = DataWindowBorderStyle.None;
 
			dw_4.ScrollBars = DataWindowScrollBars.Vertical; 
			
			dw_4.BringToFront();

			dw_2.RowFocusChanged += dw_2_RowFocusChanged; 

			// Adds a horizontal button panel at a fixed offset near the top of Panel2, shortened
			// by 7 pixels.
			Panel orderpanel = this.CreateHButtonPanel("显示全部",3, 0); 
			this.splitContainer1.Panel2.Controls.Add(orderpanel);
			orderpanel.BringToFront();
			orderpanel.Location = new Point(10,28);
			orderpanel.Height -= 7;
		}
		
		public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
			// Registering dw_4 in dw_chi lets the base detail handling cover it, and
			// dw_4_ItemChanged finds it there by name.
			if (dw_4.IsValid) dw_chi.Add(dw_4);
		}
		
		public override void RetrieveDetail(object obj1)
		{
			base.RetrieveDetail(obj1);
			// Math.Max keeps the row at 1 or higher when dw_2 has no current row yet, so the first
			// line drives dw_4.
			if(dw_2.RowCount > 0) dw_2_RowFocusChanged(dw_2, new RowFocusChangedEventArgs(Math.Max(1, dw_2.il_CurrentRow))); // dw_4 shows the request lines of the bill's current line, as after dw_2's retrieve
		}
		
		public override void ue_initializtion() 
		{  
			DSTable = "billdata_fath";
			FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			
			//扩展布局 
			is_query_window="dw_bill_order_query";
			base.ue_initializtion();

			dw_1.DataWindowObject = "dw_bill_order_fath";
			dw_2.DataWindowObject = "dw_bill_order_chi";
			dw_3.DataWindowObject = "dw_bill_order_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_order_fath_tree"; 
			dw_4.DataWindowObject = "dw_bill_moveapply_chi";
			
			
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "code";
			// Search expression matching rows whose code is null or empty, set the same way for
			// both detail grids.
			dw_2.is_FindStr = "(isnull(code) or code='')";

			dw_4.is_LastColumn = "remark";
			dw_4.is_FirstColumn = "code";
			dw_4.is_FindStr = "(isnull(code) or code='')";
 
			
		}
		
		protected override  void ue_resize()//窗口调整大小
		{	
			base.ue_resize();
			int li_width = this.splitContainer1.Panel2.Width;
			int li_height = this.splitContainer1.Panel2.Height;
 
			dw_2.Width = li_width - 5;
			// Integer division runs before the multiply: with Panel2 700 high, dw_1 100 and dw_3
			// 50, dw_2 gets 550/10*3 = 165 and dw_4 the remaining 385.
			dw_2.Height = (li_height - dw_1.Height - dw_3.Height) / 10 * 3;
			dw_2.Location = new Point(0, dw_1.Height);
 

 
			dw_4.Width = li_width - 5;
			dw_4.Height = li_height - dw_1.Height - dw_3.Height - dw_2.Height;
			dw_4.Location = new Point(0, dw_2.Bottom);

		}
		
		
		/// <summary>
		/// Checks a code typed into dw_4, copies the commodity data into the row, then gives the
		/// row defaults for nd, kd and TICK when those columns exist.
		/// </summary>
		public override void dw_4_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			String ls_code="",ls_barcode="",null2Str="",ls_id="",ls_pk="";
			String ls_costprice="",ls_containername="",ls_orderid="",ls_name="",ls_providername="";
			DateTime dt_date=DateTime.Today;
			String ls_remark="",ls_order="",ls_nature="";
			bool ib_Changed=false;
			double number=0;
			String pk="";
			
			try{ 
				
				dw_4.SetRedrawOff();
				base.dw_4_ItemChanged(sender,e);
				// The base handler may already have rejected the edit; nothing further is done
				// then.
				if(e.Action==ItemChangedAction.Reject) return;
				if( ! dw_4.AcceptText()) {
					e.Action = ItemChangedAction.Reject;
					return;
				} 
				switch (e.ColumnName){
					case "code"://编码
						if(e.Data.Trim()==string.Empty) {
							e.Action = ItemChangedAction.Reject;
							return;	
						}
						
						// Going by the checks below, an empty result means no match and "cancel"
						// means the user backed out of the choice; pk is filled by reference.
						ls_code = GetCommodityCode(e.Data,ref pk);//商品只用获取代码
						
						//弹出窗口选择编码,如果有返回代码,否则无,如果只有一个记录,不弹出窗口,(comcommodity是总代码,以编码为准)
						if(ls_code==string.Empty){
							e.Action = ItemChangedAction.Reject;
							MsgBox.ShowError("无效的商品资料!");
							return;
						}
						if(ls_code == "cancel"){
							e.Action = ItemChangedAction.Reject;
							return;
						}
						
						// The nature is read from the first row of dw_commodity_list; only the
						// three natures below are accepted.
						ls_nature = dw_commodity_list.IsItemNull(1,"nature")?string.Empty:dw_commodity_list.GetItemString(1,"nature");
						if(ls_nature!="单品"&&ls_nature!="散货"&&ls_nature!="产成品"){
							e.Action = ItemChangedAction.Reject;
							MsgBox.ShowError("该商品性质为"+ls_nature+",不允许入库!");
							return;
						}
						
						//判断是否允许自动/重复代入  数据修改前的数据检查
						ib_Changed = DataWindowCheckBeforeChanged(dw_4,e.RowNumber,e.ColumnName,ls_code,ref pk);
						if(! ib_Changed) { 	e.Action = ItemChangedAction.Reject; return; } 
						
						
						//显示商品技术参数,并对一些必要的设置赋初始值
						dw_4.SetItemString(e.RowNumber,"code",ls_code);
						
						
						// The typed text is not taken as the value; the code set just above stays
						// in the cell and focus may still move on.
						e.Action = ItemChangedAction.RejectAndAllowFocusChange;
						//*****************************************
						
						
						//数据修改前的数据检查
						ib_Changed = DataWindowCheckBeforeChanged(dw_4,e.RowNumber,e.ColumnName,ls_code,ref pk);
						if(! ib_Changed) {	e.Action = ItemChangedAction.Reject;	 return;}
						//*************************************************
						ib_Changed = SetDataWindowCommodityInfo(dw_4,e.RowNumber,dw_commodity_list,1,true,"");//是否需要显示新增商品的信息框 
						if(!ib_Changed) return;
						//*********************************************
						dw_4.SetItemString(e.RowNumber,"code",ls_code);//B做代码只能采用编码	
						e.Action = ItemChangedAction.RejectAndAllowFocusChange;
						dw_4.AcceptText();
						
						foreach  (n_dwobject dw in dw_chi){
							if(dw.Name == "dw_4"){
								if(dw.DataWindowObjectExists("corpid")){
									dw.SetItemString(e.RowNumber,"corpid",SYS.corpid);//修改合作社不会被修改
								}
								// The bill key is taken from dw_main's current row, so the request
								// line is tied to the bill being edited.
								if(is_keycolumn!=string.Empty&&dw_main.DataWindowObjectExists(is_keycolumn)){
									ls_id = dw_main.IsItemNull(dw_main.il_CurrentRow,is_keycolumn)?string.Empty:dw_main.GetItemString(dw_main.il_CurrentRow,is_keycolumn);
									dw.SetItemString(e.RowNumber,is_keycolumn,ls_id);//修改单据号不会被修改
								}
								break;
							}
						} 
	
					break;
					default:
						base.dw_4_ItemChanged(sender,e);
						break;
				}

				//nd为0的按行号设置
				if(dw_4.DataWindowColumnExists("nd")){
					// A missing or non-positive nd becomes the row number times 100, e.g. row 3
					// gets 300.
					number = dw_4.IsItemNull(e.RowNumber,"nd")?0:dw_4.GetItemDouble(e.RowNumber,"nd");
					if(number<=0){
						number = e.RowNumber * 100;
						dw_4.SetItemDouble(e.RowNumber,"nd",number);
					}
				}
				if(dw_4.DataWindowColumnExists("kd")){
					ls_code = dw_4.IsItemNull(e.RowNumber,"kd")?string.Empty:dw_4.GetItemString(e.RowNumber,"kd");
					if(ls_code==string.Empty){
						// kd gets a new lowercase GUID only when it is empty, so an existing key
						// is kept.
						dw_4.SetItemString(e.RowNumber,"kd",System.Guid.NewGuid().ToString().ToLower());
					}
				} 
				
				
				if(dw_4.DataWindowColumnExists("TICK")){
					number = dw_4.IsItemNull(e.RowNumber,"TICK")?0:dw_4.GetItemDouble(e.RowNumber,"TICK");
					if(number<=0){
						number = e.RowNumber * 100;
						dw_4.SetItemDouble(e.RowNumber,"TICK",number);
					}
				}

			}
			catch(Exception ex){
				// The exception is passed on unchanged; the finally block still turns redraw back
				// on.
				throw(ex);
			}
			finally	{
				dw_4.SetRedrawOn();
			}
		} 
		
		/// <summary>
		/// Maps a DataWindow name to the table it saves into; unknown names fall back to
		/// DetailTable.
		/// </summary>
		public override string GetDataSourceTable(string dwname)
		{
			string dsTable=string.Empty;
			switch(dwname){
				case "dw_printnum":
					dsTable = "bill_print";
					break;
				case "dw_2":
					dsTable = "billdata_chi";
					break;
				case "dw_4":
					dsTable = "billapply_chi";
					break;
				case "dw_balanceinfo"://余额
					dsTable = "account_prov";
					break;
				default:
					dsTable = DetailTable;
					break;
			}
			return dsTable;
		}
         
    
		public  void dw_2_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{ 
			string orderid =string.Empty,ls_sql="",code="",isAcc="",pkKey="",vc_filterstr="";
			decimal accFlag=0;
			int ldc_tick=100;
			orderid = dw_2.IsItemNull(e.RowNumber,"id")?string.Empty:dw_2.GetItemString(e.RowNumber,"id");
			code = dw_2.IsItemNull(e.RowNumber,"code")?string.Empty:dw_2.GetItemString(e.RowNumber,"code");
			// acc of the header's current row decides whether a zero-quantity commodity row is
			// added to the query below.
			accFlag = dw_1.IsItemNull(dw_1.il_CurrentRow,"acc")?0:dw_1.GetItemDecimal(dw_1.il_CurrentRow,"acc");  
			
			// Returning here leaves dw_4's filter unchanged when the focused line has no id or
			// code.
			if(orderid==string.Empty||code==string.Empty) return;
			
			
			// Order A1 with item 100 gives the key A1.100.
			pkKey = orderid + "." + code;
			// The cache key is order id plus item code, so each item's requested-quantity rows are
			// fetched from the server only once per window, and only when dw_4 holds none of them
			// (the bill's own read brings its request lines, with store and department); later
			// focus changes just re-filter dw_4.
			dw_4.SetRedrawOff();  
			vc_filterstr =  string.Format("id='{0}' and code='{1}'",orderid,code);
			dw_4.SetFilter(vc_filterstr);
			dw_4.Filter();
			//先检查是否存在,如果不存在则	重新检索
			if(! DetailRetrieved.Contains(pkKey) && dw_4.RowCount == 0){
				ls_sql = string.Format(@"select commodity.*,billapply_chi.order_amou,billapply_chi.amount from billapply_chi,commodity 
							where billapply_chi.id='{0}' and billapply_chi.code='{1}' and commodity.code='{1}' and commodity.code=billapply_chi.code",orderid.Replace("'","''"),code.Replace("'","''"));
				// With acc equal to 1, a second row built from the commodity table alone is
				// appended, with order_amou and amount set to 0.
				if(accFlag==1){//有效订单:并入当前订单的数量和订货量为0
					ls_sql += @"
union all
";
				ls_sql += string.Format("select commodity.*,0 as order_amou,0 as amount from commodity where code='{1}'",orderid.Replace("'","''"),code.Replace("'","''")); 
				}
				
				//将新的数据插入到dw_4明细里面
				List<xdic> rows = zg.GetSQLJSon(ls_sql) as List<xdic>;
				// Columns the query did not return are filled in: the order id, a tick counting
				// 100, 110, 120 by row, a new GUID for kd, and the commodity's main_barcode for
				// barcode.
				foreach(xdic row in rows){
					row["id"] = row.ContainsKey("id")?row["id"]:orderid;
					row["tick"] = row.ContainsKey("tick")?row["tick"]:ldc_tick;
					row["kd"] = row.ContainsKey("kd")?row["kd"]:base_function.GenerateGUID();
					row["barcode"] = row.ContainsKey("barcode")?row["barcode"]:row["main_barcode"];//如果订货明细中没有该商品,用商品资料里面的主条码
					ldc_tick+=10;
				}
				dw_4.ImportJson(rows);
				// Marking the imported rows NotModified keeps them out of the isRowModified()
				// export in ue_save until the user edits them.
				for(int i=1;i<=dw_4.RowCount;i++){
					dw_4.SetRowStatus(i,DataBuffer.Primary,RowStatus.NotModified);
				}
				
				//将键值保存起来
				DetailRetrieved.Add(pkKey); 
			}
			//过滤当前订单的数据 
			dw_4.SetFilter(vc_filterstr);
			dw_4.Filter();
			dw_4.SetRedrawOn();
		}
			
			
		/// <summary>
		/// Builds a single SQL script from the header acc flags and the changed dw_4 rows and runs
		/// it in one transaction on the server chosen by organ.
		/// </summary>
		public override bool ue_save(ref IForestConnection zg1,bool ab_refresh)
		{

			//保存之前的其他特殊设置
			bool ib_ret = true;
			//1.返回值
			int i;
			int li_row=0,li_find=0;
			string sql_ac="",here="",remark="",fathid="",temp_select="",userid,ysland="";
			string ls_id="",ls_code="",ls_organ="",ls_depart="";
			decimal ldc_acc=0;
			decimal ldc_num;
			StringBuilder nsql = new StringBuilder();
			//2.执行保存前的检查
			if(!ue_CheckData(1)) return false;

			li_row = dw_main.il_CurrentRow;
			if( ! this.dw_main.AcceptText() ){
				MsgBox.ShowWarning("数据保存失败(f)");
				return false;
			}
			
			nsql = new StringBuilder();
			//更新acc因为此标记不是可视化的
			for( i=1 ; i<= dw_1.RowCount ; i++){
				// Searching only from row i to row i tests whether that one header row is
				// modified.
				li_find = dw_1.FindRow("isRowModified()" , i , i );
				if( li_find <= 0 )	continue;
				ls_id = dw_1.IsItemNull(i,"id") ? "" : dw_1.GetItemString(i,"id");
				if(ls_id == string.Empty) continue;
				ldc_acc = dw_1.IsItemNull(i,"acc")? 0 :dw_1.GetItemDecimal(i,"acc");
				sql_ac = string.Format("update billdata_fath set acc={1} where id='{0}';",ls_id.Replace("'","''"),ldc_acc );
				nsql.AppendLine(sql_ac);
			}
			
			//生成dw_4的保存脚本
			dw_4.SetRedrawOff();
			// The filter is saved and cleared so changed rows of every item, not only the focused
			// one, are exported, then put back.
			string filter = dw_4.Describe("DataWindow.Table.Filter");
			dw_4.SetFilter("");
			dw_4.Filter();
			List<xdic> lxd1 = dw_4.ExportJson( 1 , dw_4.RowCount,"isRowModified()","");//导出新增或修改的行
			dw_4.SetFilter(filter);
			dw_4.Filter();
			// With replace, a line that was saved before is overwritten (by its key id and nd) rather
			// than added a second time, so the same row can be exported again after further edits.
			sql_ac = ForestJson.to_sql(lxd1,"billapply_chi","replace","corpid,id,nd,organ,depart,code,barcode,provider,order_amou,amount,costprice,spec_costprice,price,memprice,spec_price,kd,tick","",";");
			nsql.AppendLine(sql_ac);
			dw_4.SetRedrawOn();
			// AppendLine adds a line break even for an empty script, so a length under 10 means
			// nothing to save; the window is refreshed and true returned.
			if(nsql.Length < 10){
				ue_refresh();
				return ib_ret;
			}
		 
			// The organ from the last query picks which server to connect to.
			if(jquery != null && jquery.ContainsKey("organ")) ls_organ = jquery.GetString("organ");
			if(! ConnectToServer(ref zg1,ls_organ))
			{
				MessageBox.Show("保存失败:服务器连接失败!","提示",MessageBoxButtons.OK,MessageBoxIcon.Error);
				ib_ret = false;
			}
			else 
			{ 
				try{ 
					if(zg1.ExecuteSQLTransaction(nsql.ToString())==false)//将函数转移到客户机执行
					{ 
						Exception ex= new Exception(zg.ErrorMessage+"\r\n"+sql_ac);
						xerr.save(ex,true);
						MessageBox.Show("数据保存失败:"+zg1.ErrorMessage,"错误",MessageBoxButtons.OK,MessageBoxIcon.Error);
						// On failure the whole script is copied to the clipboard, and any
						// clipboard error is ignored.
						try {
							Clipboard.SetData(DataFormats.Text, nsql.ToString());
						}catch{}
						ib_ret = false;
					}
				}catch (Exception ex){
					MessageBox.Show("数据保存失败:"+ex.Message,"错误",MessageBoxButtons.OK,MessageBoxIcon.Error);
					ib_ret = false;
				} 
				// The after-save step runs only on success, with the header row that was current
				// before saving.
				if(ib_ret) ue_save_sucess(li_row,false);
			}
			// Refresh runs whether or not the save succeeded.
			ue_refresh();
			return ib_ret;
		}


		/// <summary>
		/// Builds the print JSON: header fields from dw_1, summary values from dw_4, and a Detail
		/// list of the bill's dw_4 rows or of a stored procedure's result.
		/// </summary>
		public override xdic FormatToFastReportJson(object obj1, int li_startrow, int li_endrow){
			

			string ls_band="", ls_format="";
			string ls_Dddw="";
			string ls_syntax="";
			xdic jfb; 
			
			
			// Only the first exported header row of the range is used.
			jfb = dw_1.ExportJson(li_startrow,li_endrow,"dddw=yes&exportnull=yes","")[0];//得到单据数据
			// All dw_4 rows of the printed bill are shown here so that summary values and the
			// printed detail cover every loaded line of it, not just the focused item.
			string filter4 = dw_4.Describe("DataWindow.Table.Filter");
			// Without a bill id the filter is cleared and every loaded dw_4 row is shown.
			dw_4.SetFilter(jfb.ContainsKey("id") ? string.Format("id='{0}'",jfb.GetString("id")) : "");
			dw_4.Filter();
			string[] cd4list = dw_4.ObjectList.Split(',');
			// For each object in the summary band, the value is tried as a formatted number, then
			// as a string, then as the object's text; any failure skips that object.
			foreach(string token in cd4list){
				if(token.Length < 2){continue;}
				try{
				ls_band = dw_4.Describe(token + ".Band");
				if(ls_band  != "summary") continue;
				try {
					ls_format = dw_4.Describe(token + ".format");
				}catch{}
				// A format starting with "?" or containing "general" is dropped, so the number
				// uses the default ToString.
				if(ls_format.StartsWith("?") ||  ls_format.ToLower().IndexOf("general") >= 0) ls_format = "";
				try {
					ls_band = dw_4.GetItemDouble(1,token).ToString(ls_format);
				}catch{
					try {
						ls_band = dw_4.GetItemString(1,token);
					}catch{
						try{
							ls_band = dw_4.Describe(token + ".text");
						}catch{}
					}
				}
				// These two summary values are parsed as decimals and passed through
				// CNSpell.CmycurD instead of being stored as plain text.
				if(token == "jjjedx" || token =="thjedx"){ jfb[token] = CNSpell.CmycurD(decimal.Parse(ls_band));}
				else{
					jfb[token] = ls_band.Replace("\\","").Replace("\"","");//避免文本中出现反斜杠和引号，否则生成json文本出现错误
				}
				}catch{}
			}
			
			//以下是这个窗口特殊的设置,识别客户端--非标准
			jfb["op_name"] = op_name;
			jfb["op_code"] = op_code;
			jfb["verifier"] = jfb["verifier"]??"";
			// billid defaults to the bill id when the header has no such field.
			if(! jfb.ContainsKey("billid")) jfb["billid"] = jfb["id"];
			this.SetFasetReportJson(jfb,"fath");
			
			if(dw_4.DataWindowColumnExists("organ")) ls_Dddw += "organ A";
			if(dw_4.DataWindowColumnExists("depart")) ls_Dddw += (ls_Dddw==string.Empty? "":",")+ "depart A";
			if(dw_4.DataWindowColumnExists("tick")) ls_Dddw += (ls_Dddw==string.Empty? "":",")+ "tick A";
			if(dw_4.DataWindowColumnExists("nd")) ls_Dddw += (ls_Dddw==string.Empty? "":",")+ "nd A";
			// With all four columns present the sort is "organ A,depart A,tick A,nd A"; it is
			// applied only when dw_2 has no sort of its own, and is not undone at the end.
			if( ls_Dddw != string.Empty && dw_2.iSort == string.Empty) {	dw_4.SetSort(ls_Dddw); dw_4.Sort();}
			
			List<xdic> moveJsonAry=null;
			//下拉菜单选择输出的
			if(obj1 is xdic){	
				ls_syntax = (obj1 as xdic).GetString("Syntax");
				if(ls_syntax != string.Empty) moveJsonAry= zg.GetProcJson(ls_syntax,jfb);
			}else if(obj1 is str_bill_print){
				ls_syntax = (obj1 as str_bill_print).syntax;
				if(ls_syntax != string.Empty) moveJsonAry= zg.GetProcJson(ls_syntax,jfb);
			}
			//没有则使用普通打印
			if(moveJsonAry == null ) moveJsonAry = dw_4.ExportJson(1 , dw_4.RowCount,"dddw=yes&exportnull=yes","");//一次性输出指定的时候生成json字符串
			// When the rows carry an id, only those of the printed bill are kept.
			if(moveJsonAry.Count > 0 && moveJsonAry.FirstOrDefault().ContainsKey("id") && jfb.ContainsKey("id")) moveJsonAry = moveJsonAry.FindAll(row => row.GetString("id") == jfb.GetString("id"));
			//清单详细
			this.SetFasetReportJson(moveJsonAry,"chi");
			
			//打印主体
			jfb["Detail"] = moveJsonAry;
			// The filter saved at the start is put back so the screen again shows the focused
			// line's rows.
			dw_4.SetFilter(filter4);
			dw_4.Filter();
			return jfb;

		 

		}

         
	}
}
