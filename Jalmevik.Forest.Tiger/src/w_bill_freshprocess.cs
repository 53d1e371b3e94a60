/*
 * Runs a processing bill that turns source stock (dw_2) into finished goods (dw_4) on top of the
 * stock-out bill form, with dw_1 as the header and dw_3 as the footer. Initialisation binds the
 * bill code, procedures, tables and grid objects. Layout reparents dw_4 beside dw_2, and resize
 * stacks the two grids. Edits to dw_4 validate the commodity and fill the row keys nd, kd and
 * TICK. The cost-balance action later matches rows on kd when it spreads each source row's date_1
 * amount over the finished rows as sum_cost and costprice. SetDetailDataWindow must add dw_4 to
 * dw_chi so that dw_4_ItemChanged can find it there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_freshprocess:w_bill_stockout
	{
		public w_bill_freshprocess():base()
		{
			// Item texts must equal the case labels in RightMenuClicked, which compares a menu
			// item's Text; 产成品自动转换 from the more-menu is handled there as well.
			this.dw_1.RightMenu="新增,删除,-,审核,取消审核,查询,打印,价签打印,-,检索商品,批量设置";
			this.dw_1.RightMoreMenu="SQL高级检索&-&全部审核&全部取消&-&删除全部单据&产成品自动转换";
			this.dw_4.RightMenu="复制,查找,-,升序,降序,-,插入,删除,-,导入,检索,导出,-,查看资料,显示库存,商品台帐,-,更多操作->调价明细&历史进价&-&删除特价商品&删除全部商品&批量删除商品&-&自定义显示风格&-&设置为我的显示风格&恢复系统默认风格";
        }
		
		public override void SetFormLayout()
		{
			base.SetFormLayout();
            this.dw_2.Dock=DockStyle.None; // placed by ue_resize, not filling the panel over the finished grid
            // dw_4 shares dw_2's container so ue_resize can stack the two grids by coordinates
            // alone.
            this.dw_4.Parent=this.dw_2.Parent;
            this.dw_4.Visible=true;
			this.dw_4.BorderStyle=Sybase.DataWindow.DataWindowBorderStyle.FixedSingle;
			this.dw_4.ScrollBars=Sybase.DataWindow.DataWindowScrollBars.Vertical;
			this.dw_4.BringToFront();
            
            // RightMenuClicked dispatches a Button by its Tag, comparing it with these two names.
            System.Windows.Forms.Panel panel1 =this.CreateHButtonPanel("成本平衡,重置票据",5,0);
			this.splitContainer1.Panel2.Controls.Add(panel1);
			panel1.BringToFront();
			panel1.Location=new System.Drawing.Point(20,10);	
        }

        public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
			// dw_4 joins dw_chi only when valid; otherwise the corpid and key-column stamping in
			// dw_4_ItemChanged finds no match and is skipped.
			if( this.dw_4.IsValid ) this.dw_chi.Add(this.dw_4);
		}

        public override void ue_initializtion()
		{
			base.ue_initializtion();
			// The bill code also serves as the configuration key for the title message read below.
			is_bill_code = "bill_161";
			is_bill_type = "商品加工转换单";
            // Substring(2) throws if the organ code is shorter than 2 characters. The configured
            // message adds at most its first 2 characters.
            is_bill_title=SYS.organ_code.Substring(2)+g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
            
            is_verify_proc="up_freshprocess_verify";
			is_cancel_proc="up_freshprocess_rollback";
			is_treasurer_proc=string.Empty; 
			// The header table doubles as the data-source table, while GetDataSourceTable maps
			// dw_2 and dw_4 to their own tables.
			this.DSTable="freshprocess_fath";

			this.FathTable="freshprocess_fath";
			this.DetailTable="freshprocess_to";
			is_query_window="dw_basic_bill_query";
			this.dw_1.DataWindowObject="dw_bill_freshprocess_fath";
			this.dw_2.DataWindowObject="dw_bill_freshprocess_from";
            this.dw_4.DataWindowObject="dw_bill_freshprocess_to";
			this.dw_3.DataWindowObject="dw_bill_freshprocess_fath_foot";
			this.dw_tree.DataWindowObject="dw_bill_freshprocess_fath_tree";
			dw_2.is_LastColumn="remark";
			dw_2.is_FirstColumn="code";
            // Locates rows whose code is null or blank, i.e. rows still waiting for input.
            dw_2.is_FindStr="(isnull(code) or code='')";
            dw_4.is_LastColumn="remark";
			dw_4.is_FirstColumn="code";
            dw_4.is_FindStr="(isnull(code) or code='')";
        }
        
		public override void dw_1_ItemFocusChanged(object sender, Sybase.DataWindow.ItemFocusChangedEventArgs e)
		{
			string ls_provider,ls_depart;
			Sybase.DataWindow.DataWindowChild dddw=null;
            string ls_filter=string.Empty;
            // The import and export dropdowns list only entries of the current organ; every other
            // column goes to the base handler.
            switch( e.ColumnName )
			{
                case "import":
				case "export":					
					dddw =this.dw_1.GetChild(e.ColumnName);
					dddw.SetFilter("organ_code='"+SYS.organ_code+"'");
					dddw.Filter();
					break;
				default:
					base.dw_1_ItemFocusChanged(sender,e);
					break;
			}
            if(ls_filter!=string.Empty)
            {
                dddw.SetFilter(ls_filter);
                dddw.Filter();
            }           
		}

        /// <summary>
        /// Stacks dw_2 over dw_4 below dw_1. Example: height 600, dw_1 100, dw_3 50 leave 450; dw_2
        /// gets 450/10*3 = 135 and dw_4 the remaining 315. Integer division truncates first, so 455
        /// also gives dw_2 135.
        /// </summary>
        protected override void ue_resize()
		{
			base.ue_resize();
			int w,h;
			w=this.splitContainer1.Panel2.Width;
			h=this.splitContainer1.Panel2.Height;
			this.dw_2.Width=w-5;
			this.dw_2.Height=(h-this.dw_1.Height-this.dw_3.Height)/10*3;
			this.dw_2.Location=new System.Drawing.Point(0,this.dw_1.Height);
			this.dw_4.Width=w-5;
			this.dw_4.Height=h-this.dw_1.Height-this.dw_3.Height-this.dw_2.Height;
			this.dw_4.Location=new System.Drawing.Point(0,this.dw_2.Bottom);
		}
        
		public override void dw_4_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			string ls_code,ls_depart,ls_currency,ls_cjbh,ls_prodno,ls_update,ls_columnname;
			DateTime ld_date;
			string l_str,ls_append,ls_itemname=string.Empty,ls_colors,ls_sizes;
            bool lb_new,lb_find,lb_allowmessage;
			double ld_price;
			string ls_kd;
			try
			{
				// Redraw is switched back on in the finally block, even after a rejection return.
				dw_4.SetRedrawOff();
				base.dw_4_ItemChanged(sender,e);
				// Once the base handler has rejected the value, none of the checks below run.
				if(e.Action==Sybase.DataWindow.ItemChangedAction.Reject) return;
				dw_4.AcceptText();
				switch( e.ColumnName )
				{
					case "code":
                        if (e.Data.Trim()==string.Empty ) {e.Action=Sybase.DataWindow.ItemChangedAction.Reject; return ;}
						// An empty result means no commodity matched; "cancel" means the user
						// backed out of the selection.
						ls_code=GetCommodityCode(e.Data,ref ls_itemname);
						if(ls_code==string.Empty) 
						{
							e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
							System.MsgBox.ShowError("无效的商品资料!"); 
							return ;	
						}
						if(ls_code=="cancel")
						{
							e.Action=Sybase.DataWindow.ItemChangedAction.Reject; 
							return ;	
						}
						// The matched commodity is read from row 1 of dw_commodity_list. A null
						// nature becomes empty and is rejected like any nature other than 单品, 散货
						// or 产成品.
						ls_prodno=dw_commodity_list.IsItemNull(1,"nature")?string.Empty:dw_commodity_list.GetItemString(1,"nature");
						if(ls_prodno !="单品" && ls_prodno !="散货" && ls_prodno !="产成品")
						{
							e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
							System.MsgBox.ShowError("该商品性质为"+ls_prodno+",不允许入库!"); 
							return;
						}
						// The check runs both before and after the code is written into the row;
						// false at either point rejects the edit.
						lb_find=DataWindowCheckBeforeChanged(this.dw_4,e.RowNumber,e.ColumnName,ls_code,ref ls_itemname);
						if(!lb_find) 
						{
							e.Action=Sybase.DataWindow.ItemChangedAction.Reject; 
							return ;
						}
						this.dw_4.SetItemString(e.RowNumber,e.ColumnName,ls_code);
						e.Action=Sybase.DataWindow.ItemChangedAction.SetText; 
						lb_find=DataWindowCheckBeforeChanged(this.dw_4,e.RowNumber,e.ColumnName,ls_code,ref ls_itemname);
						if(!lb_find) 
						{
							e.Action=Sybase.DataWindow.ItemChangedAction.Reject; 
							return ;
						}
						// On false this returns without rejecting, so the code written above stays
						// in the row.
						lb_find=SetDataWindowCommodityInfo(this.dw_4,e.RowNumber,this.dw_commodity_list,1,true,"");
						if(!lb_find) return;
						this.dw_4.SetItemString(e.RowNumber,e.ColumnName,ls_code);
						e.Action=Sybase.DataWindow.ItemChangedAction.SetText; 
						this.dw_4.AcceptText();
						//增加单位维护的相关处理
						foreach(n_dwobject dw in this.dw_chi)
						{
							// Stamps the row with corpid and copies the header key column from
							// dw_main's current row, a null header value becoming empty.
							if(dw.Name=="dw_4")
							{
								if(dw.DataWindowObjectExists("corpid")) dw.SetItemString(e.RowNumber,"corpid",SYS.corpid);
								if(is_keycolumn!=string.Empty && dw_main.DataWindowObjectExists(is_keycolumn))
								{
									ls_update=dw_main.IsItemNull(dw_main.il_CurrentRow,is_keycolumn)?string.Empty:dw_main.GetItemString(dw_main.il_CurrentRow,is_keycolumn);
									dw.SetItemString(e.RowNumber,is_keycolumn,ls_update);
								}
								break;
							}
						}
						break;
					default:
						base.dw_4_ItemChanged(sender,e);
						break;
				}
				//处理调价明细的nd值
				if(dw_4.DataWindowColumnExists("nd"))
				{
					double ld_nd=dw_4.IsItemNull(e.RowNumber,"nd")?0:dw_4.GetItemDouble(e.RowNumber,"nd");
					if(ld_nd<=0) {ld_nd=e.RowNumber*100;dw_4.SetItemDouble(e.RowNumber,"nd",ld_nd);}
				}
				//处理调价明细的kd值
				if(dw_4.DataWindowColumnExists("kd"))
				{
					string ls_kdold=dw_4.IsItemNull(e.RowNumber,"kd")?string.Empty:dw_4.GetItemString(e.RowNumber,"kd");
					// kd is the row key that the cost-balance action uses to write costprice back,
					// so every row needs one.
					if(ls_kdold==string.Empty) {dw_4.SetItemString(e.RowNumber,"kd",System.Guid.NewGuid().ToString().ToLower());}
				}
				//处理调价明细的TICK值
				if(dw_4.DataWindowColumnExists("TICK"))
				{
					double ld_Tick=dw_4.IsItemNull(e.RowNumber,"TICK")?0:dw_4.GetItemDouble(e.RowNumber,"TICK");
					// TICK follows the same rule as nd: row 2 without a positive TICK gets 200.
					if(ld_Tick<=0) {ld_Tick=e.RowNumber*100;dw_4.SetItemDouble(e.RowNumber,"TICK",ld_Tick);}
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				dw_4.SetRedrawOn();
			}
		}
        
		/// <summary>
		/// Names the table behind each grid; unlisted names fall back to DetailTable
		/// (freshprocess_to).
		/// </summary>
		public override string GetDataSourceTable(string dwname)
		{
			string ls_table=string.Empty;
			switch(dwname)
			{
				case "dw_printnum":
					ls_table="bill_print";
					break;
				case "dw_2":
					ls_table="freshprocess_from";
					break;
				case "dw_4":
					ls_table="freshprocess_to";
					break;
				case "dw_balanceinfo":
					ls_table="account_prov";
					break;
				default:
					ls_table=this.DetailTable;
					break;
			}
			return ls_table;
		}

		/// <summary>
		/// Doubles single quotes for SQL literals, so a'b becomes a''b; null yields an empty
		/// string.
		/// </summary>
		private static string SqlText(string value)
		{
			return value==null?string.Empty:value.Replace("'","''");
		}
        
		public override void RightMenuClicked(object sender, System.EventArgs e)
		{
			string ls_name="",ls_sql="",ls_append="",ls_error="",ls_json="",ls_code="",ls_columnname="";
			string ls_find="",ls_sum="",ls_keycolumn="";

			bool lb_new=false,lb_find=false;
			int i=0,li_count=0,li_find=0;
			decimal ld_commodity_moneys
				,ld_material_moneys
				,ld_s_payment
				,ld_taxation
				;
			int li_filter_row=0,li_row=0;
			g.xdic query=null;
			string picprint=string.Empty;
			int i1cout;
			// Buttons are identified by Tag and menu items by Text; any other sender leaves the
			// name empty and falls to the base handler.
			if(sender is System.Windows.Forms.Button) 
			{
				Button bt=sender as Button;
				ls_name=bt.Tag.ToString();
			}
			else if(sender is System.Windows.Forms.ToolStripMenuItem)
			{
				System.Windows.Forms.ToolStripMenuItem mii=sender as System.Windows.Forms.ToolStripMenuItem;
				ls_name=mii.Text;
			}
			switch (ls_name)
			{
				case "成本平衡":	
					// Balancing needs a saved, unverified bill: the server-side queries below read
					// the stored rows by is_billid.
					if(is_billid==string.Empty) return;
					if(this.ib_verify) return;
					lb_new=ue_save();
					if(!lb_new)
					{	
						MessageBox.Show("单据保存失败！");
						return;
					}
					// Requires at least one finished row with a code and positive amount, and no
					// coded row with amount zero or less.
					li_find=dw_4.FindRow("(not isnull(code)) and code<>'' and amount>0",1,dw_4.RowCount);
					if(li_find <=0 ) {System.MsgBox.Show("请录入成品数据!"); return;}
					li_find=dw_4.FindRow("(not isnull(code)) and code<>'' and amount<=0",1,dw_4.RowCount);
					if(li_find >0 ) {System.MsgBox.Show("请正确录入成品数量!"); return;}
					//先自动计算来源耗损
					li_find=dw_2.FindRow("isnull(acceptid) or acceptid=''",1,dw_2.RowCount);
					if(li_find >0 )
					{
						ls_sql=string.Format("execute up_freshprocess_prep '{0}','{1}','{2}'",SqlText(SYS.corpid),SqlText(is_billid),SqlText(op_name));
						if(!zg.ExecuteProc(ls_sql)) {System.MsgBox.ShowError(zg.ErrorMessage);return;}
						//计算完成后，重新把数据赋值进来
						ls_sql=base_function.gf_add_where(this.dw_2.is_sql,string.Format(" and freshprocess_from.id='{0}' ",SqlText(is_billid)));
						ls_json=zg.GetSQLResult(ls_sql);
						li_count=this.dw_2.RowCount;
						// Deleting from the last row down keeps the remaining row numbers valid.
						for(;li_count >= 1;li_count--)
						{
							dw_2.DeleteRow(li_count);
						}
						dw_2.SetRedrawOff();
						dw_2.ImportString(ls_json,Sybase.DataWindow.FileSaveAsType.HTML);
						// The reloaded rows come from the server, so they are marked unchanged
						// rather than pending updates.
						dw_2.ResetUpdateStatus();
						this.dw_2.SetRedrawOn();
					}
					// Rows still without acceptid or with a non-positive amount after preparation
					// mean stock was insufficient.
					li_find=dw_2.FindRow("isnull(acceptid) or acceptid='' or isnull(amount) or amount<= 0",1,dw_2.RowCount);
					if(li_find >0 )
					{
						System.MsgBox.ShowError("库存不够加工转换!");
						return;	
					}
					//开始计算数据
					var jsFrom=dw_2.ExportJson(1,dw_2.RowCount);
					var jsTo=dw_4.ExportJson(1,dw_4.RowCount); 
					// Zeroing sum_cost first keeps a repeated run from adding onto earlier
					// results.
					foreach(var dic in jsTo) {dic["sum_cost"]=0;}
					//重新计算加工耗损对于产成品的价格，用售价来平衡
					ld_s_payment=jsTo.Sum(row=>row.GetDecimal("amount")*row.GetDecimal("price"));
					if(ld_s_payment<=0) {System.MsgBox.ShowError("未正确设置商品售价!");return;	}
					// Lists recipe lines of finished products (nature 产成品) on this bill whose
					// component code is a source code here, scaling each recipe amount by the
					// finished amount.
					ls_sql=string.Format(
					@"select
	commodity_form.corpid,
	commodity_form.id,
	commodity_form.code,
	commodity_form.type,
	commodity_form.amount * freshprocess_to.amount as amount,
	commodity_form.amount as sAmou,
	commodity_form.costprice,
	commodity_form.price,
	commodity_form.sum_price,
	commodity_form.remark,
	commodity_form.moditime
from commodity_form inner join freshprocess_to on freshprocess_to.id='{0}' and freshprocess_to.code=commodity_form.id
where commodity_form.code in (select code from freshprocess_from where id='{0}')
	and exists(select 1 from commodity where commodity.code=commodity_form.id and commodity.nature='产成品');",SqlText(is_billid));
					var jsData=zg.GetSQLJSon(ls_sql) as List<g.xdic>;
					foreach(var rowFrom in jsFrom)
					{
						ls_code=rowFrom.GetString("code");
						// date_1 of the source row is the amount to be spread over finished rows.
						ld_taxation=rowFrom.GetDecimal("date_1");
						var listData=jsData?.FindAll(row=>row.GetString("code")==ls_code);
						if(listData!=null && listData.Count>0)
						{
							foreach(var rowData in listData)
							{
								var listCode=jsTo.FindAll(row1=>row1.GetString("code")==rowData.GetString("id"));
								foreach(var rowCode in listCode)
								{
									//计算各个商品需要承担的金额
									ld_material_moneys=rowData.GetDecimal("amount") / listData.Sum(row=>row.GetDecimal("amount")) * ld_taxation;
									rowCode["sum_cost"]=System.Math.Round(rowCode.GetDecimal("sum_cost") + ld_material_moneys,4);
									rowCode["costprice"]=System.Math.Round(rowCode.GetDecimal("sum_cost")/rowCode.GetDecimal("amount"),6);
								}
							}
						}
						else
						{
							// Without recipe lines the amount is spread by sales value: 100 over
							// values 300 and 100 gives 75 and 25.
							ld_s_payment=jsTo.Sum(row=>row.GetDecimal("amount")*row.GetDecimal("price"));
							foreach(var row in jsTo)
							{
								ld_commodity_moneys=row.GetDecimal("amount")*row.GetDecimal("price");
								ld_material_moneys=ld_taxation * ld_commodity_moneys / ld_s_payment;
								row["sum_cost"]=System.Math.Round(row.GetDecimal("sum_cost") + ld_material_moneys,4);
								row["costprice"]=System.Math.Round(row.GetDecimal("sum_cost")/row.GetDecimal("amount"),6);
							}
						}
					}
					// Rounding can leave a gap, e.g. 100 split three ways gives 99.9999; the
					// difference is added unrounded to the last finished row.
					ld_taxation=jsFrom.Sum(row=>row.GetDecimal("date_1"));//获取加工耗损的总金额
					ld_material_moneys=jsTo.Sum(row=>row.GetDecimal("sum_cost"));
					if(ld_taxation!=ld_material_moneys)
					{
						var last=jsTo.LastOrDefault();
						last["sum_cost"]=last.GetDecimal("sum_cost")+(ld_taxation-ld_material_moneys);
						last["costprice"]=System.Math.Round(last.GetDecimal("sum_cost")/last.GetDecimal("amount"),6);
					}
					// Writes only costprice back, matching dw_4 rows on kd, then enables saving.
					dw_4.UpdateFromJson(jsTo,"kd","costprice");
					SetMenuEnabled("m_save");
					break;
				//产成品自动转换
				case "产成品自动转换":
					lb_new=ue_save();
					if(lb_new)
					{
						string ls_gross;
						query=ue_open_query("dw_product_process_query");
						if(query==null) return;
						try
						{
							// Newlines are stripped so the returned id list stays one line.
							ls_gross=zg.GetProcResult("up_product_process",query).Replace("\r\n","").Replace("\n","");
						}
						catch(Exception e1)
						{
							MessageBox.Show("商品校验失败："+e1.Message);
							return ;
						}
						if(ls_gross.Length<5)
						{
							System.MsgBox.Show("无数据生成!");
							return ;
						}
						ls_gross="'"+ls_gross+"'";
						// Turns a comma list into a quoted SQL list: A1,B2 becomes 'A1,B2' and
						// then 'A1','B2'. Results shorter than 5 characters were treated as empty
						// above.
						ls_gross=ls_gross.Replace("',","'").Replace(",","','").Replace("\n","");
						ls_sql=" and freshprocess_fath.id in ("+ls_gross+") ";
						System.MsgBox.Show("数据生成成功!");
						ue_query(ls_sql,null,true);
					}
					break;
				case "重置票据":
					if(is_billid==string.Empty) return;
					if(this.ib_verify) return;
					if(MessageBox.Show("是否将该单据汇总处理?","提示",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1)!=DialogResult.Yes)
						return;
					// The header's export value is the department whose stock is looked up below;
					// without it nothing happens.
					ls_keycolumn=dw_1.IsItemNull(dw_1.il_CurrentRow,"export")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"export");
					if(ls_keycolumn==string.Empty) return;
					dw_2.SetRedrawOff();
					for(i1cout=dw_2.RowCount;i1cout > 0;i1cout--)
					{dw_2.DeleteRow(li_count);lb_new=true;}
                  

					// Merges source rows per code: amounts are summed, each group gets a fresh kd
					// and tick 100, and groups are ordered by their earliest tick and nd.
					ls_sql=string.Format(@"select 
							'{0}' as corpid,
							'{1}' as id,
							code,
							max(barcode) as barcode,
							sum(amount) as amount,
							max(client_price) as client_price,
							uuid() as kd,
							100 as tick
						from freshprocess_from 
						where id='{1}'
						group by code
						order by min(tick),min(nd)",SqlText(SYS.corpid),SqlText(is_billid));
					var jsonData=zg.GetSQLJSon(ls_sql) as List<g.xdic>;
					// Builds the quoted, escaped code list for the IN clause; with no rows it is a
					// single empty literal.
					ls_columnname="'"+String.Join("','",jsonData.Select(row=>SqlText(row.GetString("code"))))+"'";
					ls_sql=string.Format(@"select
							commodity.*,
							(select sum(cur_stock.amount) from cur_stock where cur_stock.code=commodity.code and cur_stock.depart='{1}')  as stock_amou
						from commodity where code in ({0})",ls_columnname,SqlText(ls_keycolumn));
					var jsonData2=zg.GetSQLJSon(ls_sql) as List<g.xdic>;
					dw_2.ImportJson(jsonData);
					foreach(var row in jsonData2)
					{
						li_count=dw_2.FindRow("code='"+row.GetString("code")+"'",1,dw_2.RowCount);
						if(li_count <=0) continue;
						// Copies commodity fields and stock onto the matching dw_2 row while
						// excluding the listed columns, so the merged amount, kd and tick are
						// kept.
						dw_2.UpdateFromJson(row,"code","","corpid,id,code,barcode,kd,tick,amount",li_count,li_count);
					}
					dw_2.SetRedrawOn();
					// lb_new is set only inside the deletion loop, so saving is enabled only when
					// dw_2 had rows.
					if(lb_new)ue_setMenu("m_save","enabled","true");
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
			return;
		}
        public override g.xdic NewRequestJson(string as_type="", g.xdic js=null)
		{
            // The sender is read from the incoming request before the base call reassigns js.
            // Requests from dw_2 get provider_ctrl set to NO and the provider key removed.
            var sender=js?.GetString("sender");
			js =base.NewRequestJson(as_type,js);
			if(js==null) js=new g.xdic();
			if(sender=="dw_2")
            {
	            js["provider_ctrl"]="NO";
	            js.Remove("provider");
            }
            return js;
		}
	}
}
