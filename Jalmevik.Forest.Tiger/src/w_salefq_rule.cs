/*
 * Maintains promotion coupon rules: a header DataWindow (dw_1, table SALEFQ_FATH) and a grid of
 * tier rows (dw_2, SALEFQ_CHI), linked by the header id. Creating a bill takes a bill number from
 * the server and fills in defaults. Editing a tier numbers it and stamps its keys. A button on the
 * header opens a chooser that rewrites the payment column. Once a bill is verified, stop and
 * postpone each build one SQL batch that moves enddate and, at the local head office, copies the
 * rule into adjustment tables for member stores; each then reruns the verify procedure and writes
 * an operator log. Printing copies the header data into dw_print, keeps only the current bill, and
 * shows it from a temporary PSR file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;
namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_salefq_rule 的摘要说明
	/// </summary>
	internal class w_salefq_rule : w_basic_zgdatum
	{  
		/// <summary>
		/// Registers two options for this window: an AutoTre checkbox that defaults to NO, and a
		/// free-text remark. It then sets the bill code, type and title that ue_addtive later
		/// passes when it asks for a server bill number. appconfig must already hold an xdic under
		/// ClassName, because the as cast yields null for any other value and the indexer would
		/// then fail.
		/// </summary>
		public w_salefq_rule()
		{ 
			
			(appconfig[this.ClassName] as xdic)["ApplicationConfig"]=new List<xdic>(){
				new xdic(
					"code","AutoTre",
					"title","单据自动复核",
					"type","checkbox",
					"text","单据自动复核",
					"value","单据自动复核\tYES/单据自动复核\tNO",
					"default","NO",
					"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"
				),
				new xdic(
					"code","remark",
					"title","备注",
					"type","text",
					"value","",
					"default",""
				),
			};
			this.is_bill_code="bill_230";  //单据代码
			this.is_bill_type="促销送券规则设置";   //单据类型
			// The title is the organ code after its first two characters, plus the first two
			// characters of the bill's configured message. The organ code must be at least that
			// long, or Substring throws.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);   //单据标题
			// Marks header rows without an id as blank, the same test ue_addtive uses to reuse an
			// empty header row instead of inserting a new one.
			this.dw_1.is_FindStr="isnull(id) or id=''";  		
			this.is_keycolumn="id";
			this.is_MenuItems+=",m_verify,m_stop,m_postpone,";
			this.RemoveMenuItems+=",m_cancel,";
			// ue_stop and ue_postpone run this procedure again after changing enddate, passing
			// corpid, bill id and operator name.
			this.is_verify_proc="up_salefq_rule_verify";  //复审时执行的真实过程
			this.is_cancel_proc="";  //销审时执行的真实过程
			this.IsDataManage="YES";
		}
		protected override void OnLoad(EventArgs e)
		{
			string ls_sql;
			ls_sql = "";
			base.OnLoad(e);
			// Runs after base.OnLoad, so it extends whatever SQL the base load left in is_sql and
			// limits the header rows to the current corpid.
			dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql," and corpid='"+SYS.corpid+"' ");			
			// Tier rows belong to a header through id; dw_2_ItemChanged copies the header id into
			// each tier it touches.
			dw_2.is_FathColumns="id";
			dw_1.Modify("p_verify_flag.visible=0");
		}
		public override bool ue_RemoveMenu()
		{
			this.RemoveMenu(",m_sort,m_custom,");
			
			return true;
		}
		public override void ue_initializtion()
		{
			this.is_query_window="dw_salefq_rule_query";   //查询窗口
			// The query window must be set before the base initialization. The tables and
			// DataWindow objects below are assigned after it.
			base.ue_initializtion();
			dw_1.is_FindStr="isnull(id) or id=''";  
			this.DSTable="SALEFQ_FATH";  //准备删除的表名
			this.FathTable="SALEFQ_FATH";   //主表表名
			this.DetailTable="SALEFQ_CHI"; //明细表表名
			this.dw_1.DataWindowObject="dw_bill_salefq_rule"; //设置主记录窗口对象
			this.dw_2.DataWindowObject="dw_salefq_rule_chi";  //设置从记录窗口对象
			// Tier rows with no code count as blank rows.
			this.dw_2.is_FindStr="isnull(code) or code=''";  //空档 (串读)
			this.dw_2.is_FirstColumn="costprice";
			this.dw_2.is_LastColumn="price";
			this.dw_tree.DataWindowObject="dw_bill_salefq_rule_tree";  //设置树形窗口对象
			this.dw_1.BringToFront();
			this.dw_2.Visible=true;
			this.dw_2.Left=this.dw_1.Left;
			// Places the tier grid under the header with the same left edge and width. It starts
			// 100 units above the header's bottom, so the two overlap there, and it is 300 high.
			this.dw_2.Top=this.dw_1.Bottom-100;
			this.dw_2.Width=this.dw_1.Width;
			this.dw_2.Height=300;
			this.dw_2.ScrollBars=DataWindowScrollBars.Horizontal;
			this.dw_2.BorderStyle=DataWindowBorderStyle.FixedSingle;
			this.dw_2.BringToFront();
		}
		/// <summary>
		/// Starts a new bill on top of the base add. Aborts if the bill type, title or code is
		/// empty.
		/// </summary>
		public override bool ue_addtive()
		{
			int row=0;
			string ls_serverbill;
			
			if (!base.ue_addtive()) return false;
			if (this.is_bill_type==string.Empty || 
				this.is_bill_title==string.Empty ||
				this.is_bill_code==string.Empty) return false;
			// Searches rows 1 through RowCount for a header without an id. A result of 0 or less
			// means none was found, so a row is appended, since InsertRow(0) adds at the end.
			row=dw_1.FindRow("(isnull(id) or id='')",1,dw_1.RowCount);
			if (row<=0) row=dw_1.InsertRow(0);
			dw_tree.ScrollToRow(row);
			this.dw_1.il_CurrentRow=row;
			this.dw_1.SetItemDateTime(row,"startdate",DateTime.Today);
			// The rule runs a week by default: a start on day 1 gives an end on day 8.
			this.dw_1.SetItemDateTime(row,"enddate",DateTime.Today.AddDays(7));
			this.dw_1.SetItemString(row,"organ_code",SYS.organ_code);			
			this.dw_1.SetItemString(row,"bill_type",is_bill_type);
			// An empty result means the server gave no number. The row then keeps no id and the
			// add fails, so dw_2_ItemChanged will refuse tier edits until a later add succeeds.
			ls_serverbill=zg.GetServerBillid(SYS.corpid,is_bill_code,is_bill_title);
			if (ls_serverbill==string.Empty)
			{
				MessageBox.Show("获取票据号失败:"+zg.ErrorMessage,"错误");
				return false;
			}			
			dw_1.SetItemString(row,"id",ls_serverbill);
			// Keeps at most the first 10 characters of the operator name; a 12-character name
			// loses its last two.
			if(dw_1.DataWindowColumnExists("operator")) dw_1.SetItemString(row,"operator",op_name.Substring(0,op_name.Length>10?10:op_name.Length));
			if(dw_1.DataWindowColumnExists("recdate")) dw_1.SetItemDateTime(this.dw_1.il_CurrentRow,"recdate",DateTime.Now);	
			if(dw_1.DataWindowColumnExists("busdate")) dw_1.SetItemDateTime(this.dw_1.il_CurrentRow,"busdate",DateTime.Today);	
			this.dw_1.SetColumn("provider");
			this.dw_1.SetItemString(this.dw_1.il_CurrentRow,"organ",SYS.organ_code);
			// Seeds one blank tier only when the grid is empty, so the user can start entering the
			// first level.
			if(this.dw_2.RowCount==0) this.dw_2.InsertRow(0);  //第一档的空行
			this.ue_refresh();			
			this.dw_1.Focus();
			this.dw_1.Focus();
			return true;
		}
	        public override string GetQuickQueryString(IForestConnection zg1, string as_info,ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
		{
			return this.GetProviderQueryString(zg1, as_info,ref as_barcode, ref ab_choose,ref as_errmsg);
		}
		/// <summary>
		/// Turns one query field and value into an " and ..." fragment on salefq_fath. Full-width
		/// spaces become ASCII spaces before trimming, and an empty item or value returns an empty
		/// filter.
		/// </summary>
		public override string AddCondition(string ls_item,string ls_value)
		{
			string filter="";
			string s;
			ls_value=ls_value.Replace("　"," ").Trim();
			if(ls_item==string.Empty||ls_value==string.Empty) return filter;
			switch(ls_item.ToLower())
                        {
				// busdate1 and busdate2 together select rules whose period overlaps the range. A
				// rule running from day 5 to day 9 matches busdate1 = day 8 because it ends on or
				// after it, and busdate2 = day 6 because it starts on or before it.
				case "busdate1":
					filter=String.Format(" and salefq_fath.enddate>='{0}' ",ls_value.Replace("'","''"));
					break;
				case "busdate2":
					filter=String.Format(" and salefq_fath.startdate<='{0}' ", ls_value.Replace("'","''"));
					break;
				case "verifier":
					filter=base.AddCondition(ls_item, ls_value);
					break;
				case "remark":					
					filter=string.Format(" and salefq_fath.remark like '%{0}%'",ls_value.Replace("'","''"));
					break;
				// Any other item is used as the column name exactly as given, so it must name a
				// salefq_fath column. Single quotes in the value are doubled, so O'Neil becomes
				// O''Neil.
				default:
					filter=String.Format(" and salefq_fath.{1} like '%{0}%' ", ls_value.Replace("'","''"),ls_item);
					break;
			}
			return filter;
		}

		/// <summary>
		/// Printing needs print permission "P". A denial message is shown only when non-empty. A
		/// bill id and a successful save are also required before anything is printed.
		/// </summary>
		public override bool ue_print()
		{
			bool ib_pur=false;
			string ls_msg="";
			string objectdata="";			
			ib_pur=uf_pur("P",ref ls_msg);	// 权限判断
			if(ib_pur==false) 
			{
				if(ls_msg!=string.Empty) MessageBox.Show(ls_msg,"提示",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return	false;
			}			
			if(is_billid==string.Empty) return false;
			if (!this.ue_save()) return false;
			string ls_psr_path=Jalmevik.NoName.ApplicationPath+@"\RepoPrint\";
			if (dw_main==null) return false;
			if (dw_main.LibraryList==string.Empty || 
				dw_main.DataWindowObject==string.Empty )			
				return false;
			if(!System.IO.Directory.Exists(ls_psr_path)) System.IO.Directory.CreateDirectory(ls_psr_path);
			// The file name is the current time down to the millisecond, so prints made in quick
			// succession get separate files.
			string psrfile=String.Format(@"{0}\RepoPrint\{1}.psr",
			Jalmevik.NoName.ApplicationPath,DateTime.Now.ToString("yyyyMMddHHmmssfff"));
			
			
			this.dw_print.LibraryList = dw_main.LibraryList;
			this.dw_print.DataWindowObject = dw_main.DataWindowObject;

			// Copies every header row as text. The filter below then narrows dw_print to the
			// current bill before it is saved as a PSReport.
			objectdata=dw_main.Describe("DataWindow.Data");
			DataWindowChildLoadInfo(this.zg,"dw_print",string.Empty,"local","yes","no");
			this.dw_print.Reset();
			this.dw_print.ImportString(objectdata,FileSaveAsType.Text);
			this.dw_print.SetFilter("id='"+is_billid+"'");
			this.dw_print.Filter();
			this.dw_print.SaveAs(psrfile,FileSaveAsType.PSReport);
			w_basic_print prt=new w_basic_print();
			prt.PrintingSettings=this.PrintingSettings;
			prt.system_dws=this.system_dws;
			prt.dw_preview.SetRedrawOff();
			prt.Tag=psrfile;
			prt.dw_preview.DataWindowObject=psrfile;
			prt.dw_preview.SetRedrawOn();
			prt.ShowDialog();
			// The file is deleted only after the modal preview closes, because the preview reads
			// it while open.
			System.IO.File.Delete(psrfile);                    		
			return true;
		}
        /// <summary>
        /// Button b_1 edits the payment column of the current header row. It does so only when the
        /// row is in range, a bill id exists, the window is not verified, the type is 送券 or 收券, and
        /// no verifier is recorded.
        /// </summary>
        public override void dw_1_ButtonClicked( Object  sender, ButtonClickedEventArgs e)
        {
            ObjectAtPointer objTypeObTypeOb = dw_1.ObjectUnderMouse;
            string ls_name=objTypeObTypeOb.Gob.Name;
            string sqlstr = string.Empty;
			xdic dic;
			int il_row;
			string payment="";
			string dw_object="";
			object result;
			DialogResult re;
			w_basic_choose form;
			List<xdic> olist;
			switch (ls_name)
			{
				case "b_1":
					if(this.dw_1.RowCount<=0) return;
					if(dw_1.il_CurrentRow<=0||dw_1.il_CurrentRow>dw_1.RowCount) return;
					if(is_billid==string.Empty) return;
					if(this.ib_verify) return;
					il_row=this.dw_1.il_CurrentRow;
					string verifier=dw_1.IsItemNull(il_row,"verifier")?"":dw_1.GetItemString(il_row,"verifier");
					string billtype = dw_1.IsItemNull(il_row,"type")?""
						:dw_1.GetItemString(il_row,"type");
					if(billtype!="送券"&&billtype!="收券") return;
					if(verifier!=string.Empty) return;
					payment = dw_1.IsItemNull(il_row,"payment")?""
						:dw_1.GetItemString(il_row,"payment");
					form=new w_basic_choose();
					// 送券
					if (billtype=="送券")
					{
						// Marks each active class-09 code as chosen when its name is in the comma
						// list. For payment "现金,积分支付" the test compares ",现金,积分支付," with "%,现金,%",
						// which gives ifchoosed 1. Wrapping both sides in commas stops partial
						// names from matching.
						sqlstr=string.Format("select code_sys.*,(case when ',{0},' like concat('%,',code_sys.name,',%') then 1 else 0 end) as ifchoosed from code_sys where class='09' and state='正常' ",payment.Replace("'","''"));
						olist = zg.GetSQLJSon(sqlstr) as List<xdic>;
						dic = new xdic();
						dw_object="dw_payment_list";
						dic["Column"]="name";
						dic["list"]=olist;
						form.ReturnType="all";
					} else {
						dic = new xdic();
						dw_object="dw_ticket_choose";						
						dic["Column"]="code";
						// For 收券 the payment column holds JSON with its double quotes stored as
						// '#'. The quotes are restored before the chooser gets the data and
						// swapped back when saving.
						dic["data"]=payment.Replace("#","\"");
						dic["JsonImport"]="YES";	
						form.ReturnType="json";						
					}
					form.is_LibraryList = is_LibraryList;
					form.dwobject = dw_object;
					form.is_corpid = SYS.corpid;
					form.zg=this.zg;
					form.Tag=dic;
					re = form.ShowDialog();
					if (re!=DialogResult.OK) return;
					result=form.Tag;
					// 收券 saves the returned JSON. For 送券 the chooser returns all rows, and only
					// the names flagged ifchoosed 1 are joined back with commas. If the chooser
					// returns a string instead, that string is stored unchanged.
					if(billtype=="收券")
					{
						payment = xjson.to_string(result).Replace("\"","#");
					}else if (result is List<xdic>)
					{
						payment = string.Join(",",(result as List<xdic>).FindAll(
							delegate(xdic row){ return row.GetInt32("ifchoosed")==1;}
						).Select(row=>row.GetString("name")));
					}else{
						payment = result as string;
					}
					dw_1.SetItemString(il_row,"payment",payment);
					break;
				default:
					base.dw_1_ButtonClicked(sender,e);
					break;
			}
        }	    
		/// <summary>
		/// Changing type resets payment: 送券 gets the full default list and any other type gets an
		/// empty string. The tier grid's price_t header reads 送 for 送券 and 省 otherwise.
		/// </summary>
		public override void dw_1_ItemChanged(Object sender, ItemChangedEventArgs e)
		{
		string ls_colname=e.ColumnName;
		string chooselist="";
		string price_t="";
		switch (ls_colname)
		{
			case "type":
				if(e.Data=="送券") chooselist="现金,信用卡,提货卡,微支付,支付宝,翼支付,银联云闪付,数币,代金券,积分支付";
				this.dw_1.SetItemString(e.RowNumber,"payment",chooselist);
				price_t=e.Data=="送券"?"送":"省";
				this.dw_2.Modify("price_t.text='"+price_t+"'");
				break;
			default:
				break;	
		}
	}
		/// <summary>
		/// Keeps the price_t label in step with the focused header row. Row numbers outside
		/// 1..RowCount skip the update.
		/// </summary>
		public override void dw_1_RowFocusChanged(Object sender,RowFocusChangedEventArgs e)
		{
			string instr="";
			string price_t="";
			base.dw_1_RowFocusChanged(sender, e);
			if (e.RowNumber>0 && dw_1.RowCount>0 && e.RowNumber<=dw_1.RowCount)
			{
				instr=dw_1.IsItemNull(e.RowNumber,"type")?"":dw_1.GetItemString(e.RowNumber,"type");
				price_t=instr=="送券"?"送":"省";
				this.dw_2.Modify("price_t.text='"+price_t+"'");
			}			
		}	
		
	/// <summary>
	/// Ends a verified rule early by setting its end date to yesterday. When WindowName is
	/// w_bill_commodity_rate, the end date becomes the day before the start date instead.
	/// </summary>
	public override bool ue_stop()    // 终止
	{
		bool lb_update=true;

		string ls_sql="";
		DateTime ldt_old=new DateTime(2000,1,1);
		DateTime ldt_new=DateTime.Today;
		
		string ls_message="";
		string ls_moreitem="";
		System.Text.StringBuilder stb = new System.Text.StringBuilder();
		string bill_code = "bill_034";
		string ls_serverbill="";
		string ls_serverbill_title="";
		string ls_organ="";
		DateTime dt_now=DateTime.Today;
		dt_now=dt_now.AddDays(-1);
		// Yesterday formatted as yyyy-MM-dd; if today is day 10, calDate is day 9.
		string calDate=dt_now.ToString("yyyy-MM-dd");
		if(!this.ib_verify) return false;
		if(is_billid==string.Empty) return false;
		if(dw_main.il_CurrentRow<=0||dw_main.il_CurrentRow>dw_main.RowCount)
			return false;
		if(dw_main.DataWindowColumnExists("startdate")&&dw_main.il_CurrentRow>0)  // 开始日期		
				ldt_old=dw_main.IsItemNull(dw_main.il_CurrentRow,"startdate")?DateTime.Parse("2000-01-01")
					:dw_main.GetItemDateTime(dw_main.il_CurrentRow,"startdate");
		if(dw_main.DataWindowColumnExists("enddate")&&dw_main.il_CurrentRow>0)  // 截至日期		
				ldt_new=dw_main.IsItemNull(dw_main.il_CurrentRow,"enddate")?DateTime.Today
					:dw_main.GetItemDateTime(dw_main.il_CurrentRow,"enddate");
		
		// Only Yes continues. No and Cancel both abort without changes.
		if(MessageBox.Show ("是否确认终止单据?","询问",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question)!=DialogResult.Yes) return false;
		if(this.WindowName=="w_bill_commodity_rate") {
			dt_now=ldt_old.AddDays(-1);
			calDate=dt_now.ToString("yyyy-MM-dd");
		}
		// Changes are made only while the rule has not yet expired. An already expired rule just
		// refreshes and returns true.
		if(ldt_new>=DateTime.Today)
		{
			ls_organ=dw_main.DataWindowColumnExists("organ_code")&&!dw_main.IsItemNull(dw_main.il_CurrentRow,"organ_code")
				?dw_main.GetItemString(dw_main.il_CurrentRow,"organ_code"):string.Empty;
			ls_moreitem = dw_main.DataWindowColumnExists("moreitem")&&!dw_main.IsItemNull(dw_main.il_CurrentRow,"moreitem")
				?dw_main.GetItemString(dw_main.il_CurrentRow,"moreitem"):String.Empty;
			ls_sql=string.Format("update {0} set enddate='{2}' where id='{1}';",
					FathTable,is_billid,calDate);
			stb.AppendLine(ls_sql);
			// CenterID empty and organ_code equal to this organ is treated as the local head
			// office. Only then are adjustment bills generated for member stores.
			if(this.CenterID==string.Empty && ls_organ==SYS.organ_code) {
				// 本地总部分发到其它门店
				// 指定门店下发单
				List<xdic> ldic_other =(this.OrganInfo["OrganDic"] as List<xdic>).FindAll(delegate(xdic row){   // 成员门店
					return (row.GetString("branch_id")!=SYS.organ_code && 
						(ls_moreitem.IndexOf(","+row.GetString("code")+",")>=0 || ls_moreitem==string.Empty));	//赋值门店或全门店
					});
				if(ldic_other!=null && ldic_other.Count>0) { 
					ls_serverbill_title = SYS.organ_code.Substring(2)+ g.xapi.left(Program.GetSystemConfig(bill_code,"message",""), 2);
					ls_serverbill=zg.GetServerBillid(SYS.corpid,bill_code,ls_serverbill_title);
					if(ls_serverbill==string.Empty)
					{
						System.Windows.Forms.MessageBox.Show ("获取票据号失败:"+zg.ErrorMessage,"错误");
						u_infobox.setinfo("");
						return false;
					}				
					// Copies every tier of this rule under the new bill_034 number with a blank
					// barcode, a fresh uuid() kd and a tick of 100.
					ls_sql = string.Format(@"insert adjust_chi(corpid,id,code,barcode,state,remark,kd,tick)
								select corpid,'{1}' as id,code,'' as barcode,state,remark,uuid() as kd,100 as tick from salefq_chi
									where id='{0}';",is_billid,ls_serverbill);
					stb.AppendLine(ls_sql);
					// Copies the header under the new number with billid pointing back to this
					// rule. The current operator is recorded as both operator and verifier.
					ls_sql = string.Format(@"insert into adjust_fath(corpid,id,billid,vip_type,type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type)
								select corpid,'{1}' as id,'{0}' as billid,vip_type,'终止' as type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,manager,'{2}' as operator,'{2}' as verifier,'' as treasurer,head_tre,now() as recdate,now() as ver_date,tre_date,hea_date,moreitem,remark,organ_code,'特价终止延期单' as bill_type from salefq_fath
									where id='{0}';",is_billid,ls_serverbill,op_name);
					stb.AppendLine(ls_sql);
				}
			}
			// Sends the enddate update and any adjustment copies in one call. On failure nothing
			// after this runs.
			if(!zg.ExecuteSQLTransaction(stb.ToString())){
					System.MsgBox.ShowError("终止失败:"+zg.ErrorMessage);
					return false;
			}
			// Reruns the verify procedure so its effects follow the new end date. Its result
			// decides the message, the log entry and the return value.
			ls_sql=string.Format("execute {0} '{1}','{2}','{3}'",is_verify_proc,SYS.corpid,is_billid,op_name);
			lb_update=zg.ExecuteProc(ls_sql);
			ls_message="终止"+this.FormTitle+":"+is_billid+(lb_update?"成功":"失败");
			ls_sql=GenerateOperatorLogSQL(null,ls_message);
			zg.ExecuteSQLTransaction(ls_sql);
			System.MsgBox.Show(ls_message);
			if(!lb_update) return false;
			dw_main.SetItemDateTime(dw_main.il_CurrentRow,"enddate",DateTime.Parse(calDate));			
			// Marking the row NotModified keeps a later save from writing the enddate again, since
			// the database already holds it.
			dw_main.SetRowStatus(dw_main.il_CurrentRow,DataBuffer.Primary,RowStatus.NotModified);
		}
		ue_refresh();
		return lb_update;
	}
	/// <summary>
	/// Extends a verified rule to a later end date chosen in w_postpone, which opens with the
	/// current end date. It builds the same member-store copies as ue_stop.
	/// </summary>
	public override bool ue_postpone()   // 延期
	{
		bool lb_update=true;
		string ls_sql="";
		string ls_newdate="";
		string ls_serverbill="";
		string ls_message="";
		string ls_moreitem = string.Empty;
		System.Text.StringBuilder stb = new System.Text.StringBuilder();
		string bill_code = "bill_034";
		string ls_serverbill_title="";
		string ls_organ="";
		if(!this.ib_verify) return false;	
		if(is_billid==string.Empty) return false;	
		if(dw_main.il_CurrentRow<=0||dw_main.il_CurrentRow>dw_main.RowCount)
			return false;
		DateTime ldt_time=dw_main.IsItemNull(dw_main.il_CurrentRow,"enddate")?System.DateTime.Today
					:dw_main.GetItemDateTime(dw_main.il_CurrentRow,"enddate");	
		
		// 延期日期选择			
		w_postpone w=new w_postpone();
		w.Tag=ldt_time.ToString("yyyy-MM-dd");
		DialogResult re = w.ShowDialog();
		if (re != DialogResult.OK)	return false;
		if (w.Tag==null) return false;
		ls_newdate=w.Tag.ToString().Replace(" ","");
		if(!base_function.IsDateTime(ls_newdate)) return false;
		// Spaces are removed before parsing. A date on or before the current end date returns
		// false without a message; with an end on day 10, choosing day 10 is refused.
		if(DateTime.Parse(ls_newdate)<=ldt_time) return false;
		ls_newdate=DateTime.Parse(ls_newdate).ToString("yyyy-MM-dd");
		ls_organ=dw_main.IsItemNull(dw_main.il_CurrentRow,"organ_code")?string.Empty:dw_main.GetItemString(dw_main.il_CurrentRow,"organ_code");
		ls_moreitem=dw_main.IsItemNull(dw_main.il_CurrentRow,"moreitem")?string.Empty:dw_main.GetItemString(dw_main.il_CurrentRow,"moreitem");
		ls_sql=string.Format("update {0} set enddate='{2}' where id='{1}';",
					FathTable,is_billid,ls_newdate);
		stb.AppendLine(ls_sql);
		if(this.CenterID==string.Empty && ls_organ==SYS.organ_code) {
			// 本地总部分发到其它门店
			// 指定门店下发单
			List<xdic> ldic_other =(this.OrganInfo["OrganDic"] as List<xdic>).FindAll(delegate(xdic row){   // 成员门店
				return (row.GetString("branch_id")!=SYS.organ_code && 
					(ls_moreitem.IndexOf(","+row.GetString("code")+",")>=0 || ls_moreitem==string.Empty));	//赋值门店或全门店
				});
			if(ldic_other!=null && ldic_other.Count>0) { 
				ls_serverbill_title = SYS.organ_code.Substring(2)+ g.xapi.left(Program.GetSystemConfig(bill_code,"message",""), 2);
				ls_serverbill=zg.GetServerBillid(SYS.corpid,bill_code,ls_serverbill_title);
				if(ls_serverbill==string.Empty)
				{
					System.Windows.Forms.MessageBox.Show ("获取票据号失败:"+zg.ErrorMessage,"错误");
					u_infobox.setinfo("");
					return false;
				}				
				ls_sql = string.Format(@"insert adjust_chi(corpid,id,code,barcode,state,remark,kd,tick)
							select corpid,'{1}' as id,code,'' as barcode,state,remark,uuid() as kd,100 as tick from salefq_chi
								where id='{0}';",is_billid,ls_serverbill);
				stb.AppendLine(ls_sql);
				ls_sql = string.Format(@"insert into adjust_fath(corpid,id,billid,vip_type,type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,manager,operator,verifier,treasurer,head_tre,recdate,ver_date,tre_date,hea_date,moreitem,remark,organ_code,bill_type)
							select corpid,'{1}' as id,'{0}' as billid,vip_type,'终止' as type,busdate,agio,startdate,enddate,starttime,endtime,organ,depart,spfw,amount,manager,'{2}' as operator,'{2}' as verifier,'' as treasurer,head_tre,now() as recdate,now() as ver_date,tre_date,hea_date,moreitem,remark,organ_code,'特价终止延期单' as bill_type from salefq_fath
								where id='{0}';",is_billid,ls_serverbill,op_name);
				stb.AppendLine(ls_sql);
			}
		}
		if(!zg.ExecuteSQLTransaction(stb.ToString())){
			System.MsgBox.ShowError("延期失败:"+zg.ErrorMessage);
			return false;
		}
		ls_sql=string.Format("execute {0} '{1}','{2}','{3}'",is_verify_proc,SYS.corpid,is_billid,op_name);
		lb_update=zg.ExecuteProc(ls_sql);
		ls_message="延期"+this.FormTitle+":"+is_billid+(lb_update?"成功":"失败");
		ls_sql=GenerateOperatorLogSQL(null,ls_message);
		zg.ExecuteSQLTransaction(ls_sql);
		System.MsgBox.Show(ls_message);
		if(!lb_update) return false;
		// Updates the grid to match the database and marks the row unchanged so the next save
		// skips it.
		dw_main.SetItemDateTime(dw_main.il_CurrentRow,"enddate",DateTime.Parse(ls_newdate));
		dw_main.SetRowStatus(dw_main.il_CurrentRow,DataBuffer.Primary,RowStatus.NotModified);
		ue_refresh();
		return lb_update;
	}
	/// <summary>
	/// Refuses tier edits until the current header row has an id. Edits to price, costprice, remark
	/// and code are allowed only for header types 满省 and 送券; other columns go to the base handler.
	/// </summary>
	public override void dw_2_ItemChanged(Object sender, ItemChangedEventArgs e)
    {
			string ls_code="";
			List<string> lls_column=new List<string>();
			double nd;
			string kd;
			double tick;
			int il_row;
			string ls_type;
			if(dw_1.il_CurrentRow<1)
			{
				e.Action=ItemChangedAction.Reject;
				return;
			}
			string ls_id=dw_1.IsItemNull(dw_1.il_CurrentRow,"id")?string.Empty
				:dw_1.GetItemString(dw_1.il_CurrentRow,"id");
			if(ls_id==string.Empty) {
				System.Windows.Forms.MessageBox.Show("请先新增票据!");
				e.Action=ItemChangedAction.Reject;
				return;
			}
			switch (e.ColumnName)
			{
				case "price":
				case "costprice":
				case "remark":
				case "code":
					ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow,"type")?string.Empty
						:dw_1.GetItemString(dw_1.il_CurrentRow,"type");
					if(ls_type!="满省" && ls_type!= "送券")
					{
						System.Windows.Forms.MessageBox.Show("暂时满省/送券允许多级!");
						e.Action=ItemChangedAction.Reject;
						return;
					};
					ls_code=dw_2.IsItemNull(e.RowNumber,"code")?string.Empty
						:dw_2.GetItemString(e.RowNumber,"code");
					if(ls_code==string.Empty) {
						// A blank code gets the grid's highest code plus one in three digits:
						// "007" gives "008", and an empty grid gives "001". int.Parse requires
						// that highest code to be numeric.
						ls_code=dw_2.GetColumnMaxvalue("code");
						if(ls_code==string.Empty) {
							ls_code="001";
						}else{
							ls_code=(int.Parse(ls_code)+1).ToString("000");
						}
						dw_2.SetItemString(e.RowNumber,"code",ls_code);
					}						
					il_row=e.RowNumber;
					dw_2.SetItemString(il_row,"id",ls_id);
					if(dw_2.DataWindowColumnExists("corpid"))
						dw_2.SetItemString(il_row,"corpid",SYS.corpid);					
					// nd and TICK default to row × 100 when they are missing or not positive, so
					// row 3 gets 300. kd gets a new lowercase GUID when empty.
					if (dw_2.DataWindowColumnExists("nd")) {
						nd = dw_2.IsItemNull(il_row,"nd")?0d
						:dw_2.GetItemDouble(il_row,"nd");
						if(nd<=0d)
						{
							dw_2.SetItemDouble(il_row,"nd",il_row*100);
						}
					}					
					if (dw_2.DataWindowColumnExists("kd")) {
						kd = dw_2.IsItemNull(il_row,"kd")?string.Empty
						:dw_2.GetItemString(il_row,"kd");
						if(kd==string.Empty)
							dw_2.SetItemString(il_row,"kd",System.Guid.NewGuid().ToString().ToLower());
					}
					if (dw_2.DataWindowColumnExists("TICK")) {
						
						tick = dw_2.IsItemNull(il_row,"TICK")?0d
							:dw_2.GetItemDouble(il_row,"TICK");
						if(tick<=0d)
							dw_2.SetItemDouble(il_row,"TICK",il_row*100);
					}
					break;
				default:
					base.dw_2_ItemChanged(sender,e);
					break;
			}
		// Runs after every accepted change; rejected edits return before reaching it.
		ue_refresh();
    }
	}
}
