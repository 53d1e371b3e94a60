/*
 * Sets up a bill form for commodity price-adjustment permission settings, built on w_bill_adjust.
 * The constructor registers the form's configuration entries, and initialization names the bill,
 * its tables and procedures, and binds dw_1 (header), dw_2 (detail), dw_3 (footer) and dw_tree,
 * with the footer and tree sharing the header's rows. A new bill gets an organ scope and a
 * one-week date range. The header's type column drives the detail's code dropdown:
 * ModifyChildStyle caches the applied type in is_type and rebuilds the dropdown only when it
 * changes. Detail code edits are checked against the header's id and type before they are
 * accepted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.IO;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	class w_bill_commodity_prop : w_bill_adjust
	{
		public w_bill_commodity_prop()
		{			
			// Each entry is a key/value dictionary; in the checkbox's value string, "/" separates
			// the two options and a tab splits each option's label from its stored value (YES or
			// NO).
			List<g.xdic> addconfig = new List<g.xdic>();
			
			//在此添加配置属性
			addconfig.Add(new g.xdic{
				{"code","MS_BJKZ"},
				{"title","启用调价权限控制"},
				{"type","checkbox"},
				{"text","启用调价权限控制"},
				{"value","启用调价权限控制\tYES/启用调价权限控制\tNO"},
				{"default","NO"},
				{"tips",""}});
			
			addconfig.Add(new g.xdic{
				{"code","remark"},{"title","备注"},
				{"type","text"},{"value",""},{"default",""}});
			
			(appconfig[ClassName] as g.xdic)["ApplicationConfig"] = addconfig;
		}
		
		public override void SetFormLayout()
		{						
			base.SetFormLayout();			
			Panel pnlbutton = CreateHButtonPanel("批量检索,批量设置", 3);			
			splitContainer1.Panel2.Controls.Add(pnlbutton);
			pnlbutton.BringToFront();
			// The location is set after the panel is added and brought to the front, so it sits
			// above Panel2's other controls at (10,25).
			pnlbutton.Location = new Point(10, 25);
		}
		
		public override void ue_initializtion()
		{
			string ls_title=string.Empty;
			string dir=string.Empty;
			
			is_bill_code="bill_187";
			is_bill_type="商品调价权限设置";
			// Substring(2) drops the first two characters of the organ code, so "0123" contributes
			// "23", followed by the first two characters of the configured message. The organ code
			// needs at least two characters.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			is_verify_proc="up_commodity_prop_verify";
			DSTable="adjust_fath";
			FathTable="adjust_fath";
			DetailTable="adjust_chi";
			is_query_window="dw_basic_bill_query";
			
			// The bill fields are assigned before the base call so the base can use them.
			// is_treasurer_proc is assigned afterwards, so any value the base sets for it is
			// overwritten.
			base.ue_initializtion();
			
			is_treasurer_proc = "up_commodity_prop_treasurer";
						
			dw_1.DataWindowObject="dw_bill_commodity_prop_fath";
			dw_2.DataWindowObject="dw_bill_commodity_prop_chi";
			dw_3.DataWindowObject="dw_bill_commodity_prop_fath_foot";
			dw_tree.DataWindowObject="dw_bill_commodity_prop_fath_tree";
			// With shared data, the tree and the footer show and edit the same rows as the header.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			
			dw_1.InsertRow(0);
		}		
		
		public override bool ue_addtive()
		{
			string morestore=string.Empty;
			if(!base.ue_addtive()) return false;
			
			//批量设置配送范围选中当前的经营单位
			morestore=UserInfo.GetString("organ");
			// The user's own organ list takes priority. A center-bound organ's OrganList is used
			// only when the user has none.
			if(OrganInfo.GetString("centerid")!=String.Empty && morestore==String.Empty) morestore=OrganInfo.GetString("OrganList");
			// The list is wrapped in commas and doubled commas are collapsed, so "A,B" becomes
			// ",A,B,".
			if(morestore!=String.Empty) morestore=(","+morestore+",").Replace(",,",",");
						
			dw_1.SetItemString(dw_1.il_CurrentRow,"moreitem",morestore);	
			dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
			// The default range runs from today to the same weekday next week.
			dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7) );
			
			return true;
		}
		
		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			base.dw_1_ItemChanged(sender, e);
			
			if (e.Action == ItemChangedAction.Reject) return;
						
			switch (e.ColumnName)
			{
				case "type":
					// The new type is committed first so the focus handler reads it from the row
					// rather than the old value.
					if(!dw_1.AcceptText()) return;
					RowFocusChangedEventArgs rowevent = new RowFocusChangedEventArgs(e.RowNumber);
					dw_tree_RowFocusChanged(sender,rowevent);
					break;
			}			
		}
		
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			DateTime ldt_startdate = new DateTime(1900,1,1);
			DateTime ldt_enddate = new DateTime(1900,1,1);
			string ls_find,ls_code,ls_name,ls_provider;
			string ls_type,ls_nd, ls_kd;
			string ls_temp, morestore;
			string ls_title=string.Empty;
			string soundname = string.Empty;
			int j,row;
			double ld_costprice;
			
			// Rows start at 1, so with no current header row the edit is rejected outright.
			if(dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}			
			
			string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			
			ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
			if (ls_type == string.Empty)
			{
				MessageBox.Show("请先设置设置类型！");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			
			// Only code edits get the custom handling below. Every other column goes to the base
			// handler.
			switch (e.ColumnName)
			{
				case "code":
					//先获取对应数据窗口dddw.name的名称
					string dataobject=string.Empty;
					try
					{ dataobject = dw_2.Describe("code.dddw.name"); } 
					catch {}

					//关闭当前行自动更新
					dw_2.SetRedrawOff();
					
					//当类型是商品时所提示的信息不一样
					if (ls_type == "商品")
					{
						base.dw_2_ItemChanged(sender, e);
						if (e.Action == ItemChangedAction.Reject) return;
					
						// A missing end date becomes 1900-01-01 and a missing start date becomes
						// 1901-01-01. A missing end date therefore makes the end earlier than the
						// start and skips the cost lookup below.
						ldt_startdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901,1,1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
						ldt_enddate = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900,1,1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
						
						//赋值
						e.Action = ItemChangedAction.RejectAndAllowFocusChange;
						dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
						dw_2.SetItemString(e.RowNumber, "id", ls_id);
						dw_2.AcceptText();
						
						//先判断所选商品的价格是否>0
						double lv_old = dw_2.IsItemNull(e.RowNumber,"price_old") ? 0 : dw_2.GetItemDouble(e.RowNumber,"price_old");
						// A null price_old counts as 0, so both zero and missing prices reject the
						// edit.
						if (lv_old <= 0)
						{
							MessageBox.Show("该商品售价为0,无法进行折扣!");
							e.Action = ItemChangedAction.Reject;
							dw_2.SetRedrawOn();
							return ;
						}
						
						//先清空新价格
						dw_2.SetItemDouble(e.RowNumber,"price_new",0);
						lv_old = dw_2.IsItemNull(e.RowNumber,"memp_old") ? 0 : dw_2.GetItemDouble(e.RowNumber,"memp_old");
						
						// The member price and cost are cleared so values from a previously chosen
						// commodity do not remain.
						dw_2.SetItemNull(e.RowNumber,"memp_new");
						dw_2.SetItemNull(e.RowNumber,"cost_new");
						
						//如果是调整结束时间大于等于开始时间时需要回显厂商与进价，但进价只支持回显5天内开始的
						ls_code = dw_2.IsItemNull(e.RowNumber,"code") ? String.Empty : dw_2.GetItemString(e.RowNumber,"code");
						if(ldt_enddate >= ldt_startdate && ls_code != String.Empty)
						{
							// The query picks the cheapest positive special cost for this code and
							// organ whose period starts within five days from now and has not yet
							// ended. Quotes and backslashes in the code are doubled before it is
							// embedded.
							ls_temp = String.Format(@"select provider ,spec_costprice from specicost_info 
							where startdate<=date_add(now(),interval 5 day) 
								and enddate>=date_format(now(),'%Y-%m-%d') 
								and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1",ls_code.Replace("\\","\\\\").Replace("'","''"),SYS.organ_code);
							List<g.xdic> lx_spec_costprice = zg.GetSQLJSon(ls_temp) as List<g.xdic>;
							if(lx_spec_costprice.Count > 0)
							{
								ls_provider = ForestJson.GetItem( lx_spec_costprice[0] , "provider");
								// Provider and cost are written together, and only when a provider
								// name is present.
								if(ls_provider != String.Empty)
								{
									dw_2.SetItemString(e.RowNumber, "provider",ls_provider);
									ld_costprice = ForestJson.GetItemDouble(lx_spec_costprice[0],"spec_costprice");
									dw_2.SetItemDouble(e.RowNumber, "cost_new",ld_costprice);
								}
							}
						}
					}
					else
					{
						row=e.RowNumber;
						if (dw_2.DataWindowColumnExists("nd"))
						{
							double ld_nd=dw_2.IsItemNull(row,"nd") ? 0 : dw_2.GetItemDouble(row,"nd");
							if(ld_nd <= 0)
							{
								// A missing or non-positive order key defaults to row × 100, so
								// row 3 gets 300.
								ld_nd = row * 100;
								dw_2.SetItemDouble(row,"nd",ld_nd);
							}
						}
						
						if (dw_2.DataWindowColumnExists("kd"))
						{
							ls_kd=dw_2.IsItemNull(row,"kd") ? string.Empty : dw_2.GetItemString(row,"kd");
							// A blank kd gets a new lowercase GUID string.
							if(ls_kd==string.Empty) dw_2.SetItemString(row,"kd",Guid.NewGuid().ToString().ToLower());
						}
						
						if (dw_2.DataWindowColumnExists("TICK"))
						{
							double ld_tick=dw_2.IsItemNull(row,"TICK") ? 0 : dw_2.GetItemDouble(row,"TICK");
							if(ld_tick <= 0)
							{
								ld_tick = row * 100;
								dw_2.SetItemDouble(row,"TICK",ld_tick);
							}
						}
						
						DataWindowChild ldwc_1 = dw_2.GetChild("code");
						if (ldwc_1 == null) { dw_2.SetRedrawOn(); return; }

						// The typed code must match a row in the category dropdown. If it does
						// not, the entry is rejected. A missing dropdown child returns at once,
						// without rejecting.
						ls_find = "code='" + e.Data + "'";
						j = ldwc_1.FindRow(ls_find, 1, ldwc_1.RowCount);

						if (j <= 0)
						{
							MessageBox.Show("无效的数据输入");
							e.Action = ItemChangedAction.Reject;
							dw_2.SetRedrawOn();
							return;
						}
					}					

					// corpid and id are written on both the commodity and the category paths
					// before redraw resumes.
					dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
					dw_2.SetItemString(e.RowNumber, "id", ls_id);
					
					//开启对应数据窗口当前行自动更新
					dw_2.SetRedrawOn();
					break;		
				default:
					base.dw_2_ItemChanged(sender, e);
					break;					
			}
			// The refresh runs after every accepted edit but is skipped by the early returns
			// above.
			ue_refresh();
		}
		
		/// <summary>
		/// is_type holds the last type applied to dw_2's code dropdown, so repeated focus changes
		/// on the same type do no work.
		/// </summary>
		public string is_type=string.Empty;
		public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e,bool ab_redraw=true)
		{			
			base.dw_tree_RowNumberFocusChanged(sender, e,ab_redraw);
			
			if(dw_1.il_CurrentRow >0 && dw_1.RowCount >0 )
			{
				string ls_type=dw_1.IsItemNull(dw_1.il_CurrentRow,"type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"type");
				ModifyChildStyle(ls_type);								
			}
		}
		
		public void ModifyChildStyle(string ls_type)
		{
			string ls_dddw=string.Empty;
			string ls_tixing = string.Empty;
			string ls_path=string.Empty;
			DataWindowChild ldwc_1;
						
			// An empty type leaves both the cache and the current dropdown unchanged.
			if(ls_type==is_type) return;
			if(ls_type==string.Empty) return;
			
			is_type=ls_type;
			
			switch(ls_type)
			{
				// Only the category type maps to a dropdown. Any other type takes the else branch,
				// which removes the dropdown.
				case "类别": ls_dddw="d_dddw_comm_sort";break;								
			}
			
			//关闭当前行自动更新
			dw_2.SetRedrawOff();
			if(ls_dddw!=string.Empty)
			{
				dw_2.Modify(string.Format("code.dddw.name='{0}'",ls_dddw));
				dw_2.Modify("code.dddw.displaycolumn=name");
				dw_2.Modify("code.dddw.datacolumn=code");
				dw_2.Modify("code.dddw.allowedit=yes");
				dw_2.Modify("code.dddw.AutoRetrieve=yes");
				ldwc_1 = dw_2.GetChild("code");
				
				// The child is emptied first, so old rows never mix with the imported ones. When
				// no cache file exists, the dropdown stays empty.
				ldwc_1.Reset();
				
				// The cache file path is, for example,
				// <ApplicationPath>\temp\<corpid>_d_dddw_data\d_dddw_comm_sort.txt.
				ls_path=Jalmevik.NoName.ApplicationPath+"\\temp\\" + SYS.corpid + "_d_dddw_data\\"+ls_dddw+".txt";
				if(File.Exists(ls_path))
				{								
					ldwc_1.ImportFile(ls_path,FileSaveAsType.Text);																	
				}
			}
			else
			{
				dw_2.Modify("code.dddw.name=''");
				dw_2.Modify("code.dddw.name=''");
			}
			//开启对应数据窗口当前行自动更新
			dw_2.SetRedrawOn();
		}
                
        public override string GetButtonClickType(string as_name)
        {
            // Column names are mapped to lookup kinds: type and vip_type map to vip_type, moreitem
            // maps to organ, and any other name passes through unchanged.
            string ls_type = as_name;
			switch(ls_type)
			{				
				case "vip_type":
                case "type":            
                    ls_type = "vip_type";
                    break;                                            
                case "moreitem":
                    ls_type = "organ";
                    break;
			}
			
			return ls_type;            
        }
		
	}
}
