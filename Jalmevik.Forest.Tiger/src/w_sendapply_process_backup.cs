/*
 * Turns store replenishment requests into bills in three radio-selected modes: 订货处理 builds
 * supplier orders with allocation bills, 配送处理 builds distribution bills and 作废处理 voids requests.
 * dw_1 lists stores with requests from the last seven days. 刷新数据 passes the ticked stores, the
 * mode, its options and the key is_uuid to ue_query to fill dw_report, and 生成票据 runs the generator
 * for is_proctype on dw_report's lines. Each generator gathers its statements in a StringBuilder
 * and sends them to zg.ExecuteSQLTransaction in one call. The request updates in them select
 * sendapply_info by searchkey equal to is_uuid, so a refresh must come first; closing the window
 * blanks that key again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Jalmevik;
using DevExpress.Spreadsheet;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// dw_1 holds the store list and dw_report the request lines of the current mode, while the
	/// fields below carry the mode, its options and the search key from one event handler to the
	/// next.
	/// </summary>
	internal class w_sendapply_process_backup : w_basic_zgreport
	{
		#region PB变量
		/// <summary>
		/// Option group of the current mode. radio_CheckedChanged removes it from panel1 and builds
		/// a new one on each switch, reading its X position first so the replacement sits in the
		/// same place.
		/// </summary>
		public GroupBox gbox2 = null;
		/// <summary>
		/// Sent as option on refresh. It starts as the 订货处理 default; a mode switch sets it to the
		/// mode's full list without a trailing comma, while chk1_CheckedChanged rebuilds it with
		/// one.
		/// </summary>
		public string as_arug = "整件订货";
		/// <summary>
		/// Mode that 生成票据 dispatches on; it starts as 订货处理 to match the preselected radio button
		/// and the dw_report object set in ue_initializtion.
		/// </summary>
		public string is_proctype = "订货处理";
		/// <summary>
		/// Search key of this window's refresh. It is empty until the first 刷新数据, then kept across
		/// refreshes; it is blanked after a successful order run and used by OnFormClosing to
		/// release the tagged rows.
		/// </summary>
		public string is_uuid = string.Empty;
		public string as_remark = string.Empty;
		public string is_jdexp = string.Empty;
		#endregion
		
		public w_sendapply_process_backup()
		{
			// dw_1 exists from construction, so ue_initializtion and SetFormLayout can configure
			// it.
			this.dw_1 = new n_dwobject { Name = "dw_1" };
			(this.appconfig[ClassName] as g.xdic)["ApplicationConfig"] = new List<g.xdic>
			{
				new g.xdic(new object[] { 
				    "code","OrderGenMoveID",
				    "title","配送单选项",
				    "type","checkbox",
				    "text","配送单选项",
				    "value","生成订单时同时生成配送单\tYES/生成订单时同时生成配送单\tNO","default","NO",
				    "tips","生成订单时同时生成配送单"}),
				new g.xdic(new object[] { 
				    "code","SendType",
				    "title","配送单据类型",
				    "type","listbox",
				    "value","商品配送单\t商品配送单/商品批发配送单\t商品批发配送单/",
				    "default","商品配送单",
				    "tips",""}),
				new g.xdic(new object[] { 
				    "code","SORT_FJ",
				    "title","类别分组长度",
				    "type","text",
				    "value","",
				    "tips",""
				}),
				new g.xdic(new object[] { 
				    "code","remark",
				    "title","备注",
				    "type","text",
				    "value","",
				    "default",""
				}),
			};
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();
		
			this.DSTable = "sendapply_data";
			this.is_query_window = "dw_sendapply_process_query";
			
			this.dw_1.DataWindowObject = "dw_sendapply_data_list";
			this.dw_report.LibraryList = this.is_LibraryList;
			// dw_report starts on the 订货处理 object, matching is_proctype, so the report fits the
			// default mode before any radio event.
			this.dw_report.DataWindowObject = "dw_sendapply_process_dh";
			
			this.is_jdexp = Program.GetSystemConfig("SYS_JDEXP","message","");
		}
		
		public override void SetFormLayout()
		{
			// panel1 grows by 30 before the base layout runs, and dw_1 then takes its height from
			// the grown panel less 10.
			this.panel1.Height = this.panel1.Height + 30;
			base.SetFormLayout();
			
			this.QuickBox.Visible = false;
			this.label1.Visible = false;
			
			this.dw_1.Visible = true;
			this.dw_1.Parent = this.panel1;
			this.dw_1.Location = new Point(10,10);
			this.dw_1.Width = 440;
			this.dw_1.Height = this.panel1.Height - 10;
			this.dw_1.ScrollBars = DataWindowScrollBars.Both;
			
			// Mode choice with 订货处理 preselected; radio_CheckedChanged reads the chosen mode from
			// the button's Tag.
			GroupBox gb1 = this.CreateVRedioBox("配送处理,订货处理,作废处理","订货处理",2,"",0,16);
			this.panel1.Controls.Add(gb1);
			// Controls run left to right, each 20 pixels past the right edge of the one before:
			// dw_1, this group, gbox2, then the button panel.
			gb1.Location = new Point(this.dw_1.Right + 20,2);
			gb1.Text = "处理方式";
			
			this.gbox2 = this.CreateVCheckBox("整件订货",
			                                   "整件订货",5,
			                                   "",0,16);
			this.panel1.Controls.Add(this.gbox2);
			this.gbox2.Location = new Point(gb1.Right + 20,2);
			this.gbox2.Text = "订货参数";
			
			// The button labels are the cases RightMenuClicked switches on.
			Panel p1 = this.CreateHButtonPanel("刷新数据,生成票据",5,0);
			this.panel1.Controls.Add(p1);
			p1.Location = new Point(gbox2.Right + 20 ,8);
		 
			Label lb1 = new Label();
			this.panel1.Controls.Add(lb1);
			lb1.Width = 500;
			lb1.Location = new Point(gbox2.Right + 20 ,p1.Height + 20);
			lb1.Text = "注意事项：仅显示一周之内的要货单！";
			
			// Quick-menu labels reach RightMenuClicked too; its switch upper-cases the tag, so
			// 导出Excel分货单 matches the case 导出EXCEL分货单.
			Panel p2 = this.CreateQuickMenuPanel("导出Excel分货单,生成批发配送单",false,"");
			this.panel1.Controls.Add(p2);
			p2.BringToFront();
			p2.Dock = DockStyle.Right;
		}

		/// <summary>
		/// Adds two entries to the base menu list; their titles are the strings RightMenuClicked
		/// matches for them.
		/// </summary>
		public override List<g.xdic> CreateMenuList(string as_menu)
		{
			List<g.xdic> ls_ret = null;
			ls_ret = base.CreateMenuList(as_menu);
			
            List<g.xdic> ls_list = new List<g.xdic>
			{
			     new g.xdic(new object[] { "name","m_retreasurer","title","要货单重新复核"}),
			     new g.xdic(new object[] { "name","m_sendapplytoorder","title","要货单转订单"}),
			};
			
		    ls_ret.AddRange(ls_list);
		    
		    return ls_ret;
		}
		
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
		    string ls_sql = string.Empty;
			
		    // Blanks searchkey on every sendapply_info row tagged with this window's key, then
		    // lets the base close. If no refresh ran, is_uuid is empty and the update only touches
		    // rows whose key is already blank.
		    ls_sql = string.Format("update sendapply_info set searchkey='' where searchkey='{0}'",this.is_uuid);
		    zg.ExecuteSQLTransaction(ls_sql);
		    
		    base.OnFormClosing(e);
		}
		
		protected override void ue_resize()
		{
			base.ue_resize();
			// dw_1's left edge follows dw_report after the base resize.
			this.dw_1.Left = this.dw_report.Left;
		}
		
		public override bool ue_refresh()
		{
			base.ue_refresh();
			
			// Redraw stays off while both DataWindows are made editable, so the switch repaints
			// once.
			this.dw_1.SetRedrawOff();
			this.dw_report.SetRedrawOff();
			this.dw_1.Modify(@"datawindow.readonly = 'no'");
			this.dw_report.Modify(@"datawindow.readonly = 'no'");
			
			this.dw_report.SetRedrawOn();
			this.dw_1.SetRedrawOn();
			
			return true;
		}
		
		public override void LoadDataWindowData(object obj1)
		{
		    string ls_sql = string.Empty;
		    string ls_ShipToLabels = string.Empty;
		    
            if(this.dw_1 != null)
            {
			// Lists each store with state-1 requests dated from midnight seven days back, with
			// request count and total amount. As only state 1 is selected, amount*state equals
			// amount; HAVING drops stores whose total is zero or less, e.g. requests of 5 and -5
			// sum to 0 and that store is left out.
			ls_sql = @"select
	sendapply_info.organ,
	(select concat('[',sys_organ.code,']',sys_organ.name) from sys_organ where sys_organ.code=sendapply_info.organ) as orgname,
	count(distinct sendapply_info.code) as comnum,
	sum(sendapply_info.amount*state) as amount
from sendapply_info
where sendapply_info.busdate>=date_add(date_format(now(),'%Y-%m-%d'),interval -7 day)
	and sendapply_info.state=1
	-- and sendapply_info.bill_type in ('','商品调拨单','商品配送单','商品退库单','商品批发配送单')
group by sendapply_info.organ having sum(sendapply_info.amount*state)>0";
			
    			List<g.xdic> list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
    			
                this.dw_1.SetRedrawOff();
    			// Reset first so the rows are replaced, not appended. Read-only is lifted so
    			// ifchoosed can be ticked, and ResetUpdateStatus keeps the imported rows from
    			// counting as changes.
    			this.dw_1.Reset();
    			this.dw_1.ImportJson(list);
    			this.dw_1.Modify("datawindow.readonly='no'");
    			this.dw_1.ResetUpdateStatus();
                this.dw_1.SetRedrawOn();
            }
            else
            {
                ls_sql = "execute up_set_sendapply_info";
                if(zg.ExecuteProc(ls_sql) == false)
    			{
    			    MsgBox.ShowError(zg.ErrorMessage);
    			    return;
    			}
    			
    			ls_sql = this.dw_1.is_sql;
                ls_ShipToLabels = zg.GetSQLResult(ls_sql);
    			if(ls_ShipToLabels.Length > 5)
    			{
        			this.dw_1.Reset();
    			    this.dw_1.ImportString(ls_ShipToLabels,FileSaveAsType.Text);
    			}
    			this.dw_1.Modify("datawindow.readonly='no'");
    			this.dw_1.ResetUpdateStatus();
            }
            this.RemoveObjectList += ",dw_1,";
		}
		
		public override void chk1_CheckedChanged(object sender, EventArgs e)
		{		
			// Options sit in the sender's parent group. Each checked CheckBox there is appended
			// with a trailing comma in control order: both 配送 options ticked give 整件配货,按类别生成配送单,
			// and none gives an empty string.
			Control ctrl = ((sender as Control).Parent);
			
			as_arug = string.Empty;
			foreach(Control c in ctrl.Controls)
			{
				if(c is CheckBox)
				{
					CheckBox chk = (c as CheckBox);
					if(chk.Checked)
					   as_arug += chk.Text + ",";
				}
			}
		}
		
		public override void radio_CheckedChanged(object sender, EventArgs e)
		{
			string ls_tag = string.Empty;
			int idx = 0;
			int x = 0;
			string ls_dwobject = string.Empty;

			// Both the button losing its check and the one gaining it raise this event; only the
			// newly checked one is handled.
			if (!(sender as RadioButton).Checked) return;

			ls_tag = (sender as RadioButton).Tag.ToString();
			// X is read before gbox2 is removed so the new group lands at the same horizontal
			// place.
			x = this.gbox2.Location.X;
			
			switch (ls_tag)
			{
			    case "配送处理":
			        this.panel1.Controls.Remove(this.gbox2);
			        this.is_proctype = "配送处理";
			        idx = 1;
			        // A switch to 配送处理 or 订货处理 clears every tick in dw_1, so stores must be picked
			        // again for the new mode; rows are 1-based.
			        while (idx <= this.dw_1.RowCount)
			        {
			            this.dw_1.SetItemDouble(idx, "ifchoosed", 0);
			            idx++;
			        }
			        
			        // The new group is built with both 配送 options, and as_arug is set to the same
			        // list without waiting for a checkbox event.
			        this.gbox2 = this.CreateVCheckBox("整件配货,按类别生成配送单", "整件配货,按类别生成配送单", 5, "", 0, 16);
			        this.panel1.Controls.Add(this.gbox2);
			        this.gbox2.Location = new Point(x, 10);
			        this.gbox2.Text = "配送参数";
			        ls_dwobject = "dw_sendapply_process_ps";
			        this.as_arug = "整件配货,按类别生成配送单";
			        break;
			    case "订货处理":
			        this.panel1.Controls.Remove(this.gbox2);
			        this.is_proctype = "订货处理";
			        idx = 1;
			        while (idx <= this.dw_1.RowCount)
			        {
			            this.dw_1.SetItemDouble(idx, "ifchoosed", 0);
			            idx++;
			        }
			        this.gbox2 = this.CreateVCheckBox("整件订货",
			                                   "整件订货",5,
			                                   "",0,16);
			        this.panel1.Controls.Add(this.gbox2);
			        this.gbox2.Location = new Point(x, 10);
			        this.gbox2.Text = "订货参数";
			        ls_dwobject = "dw_sendapply_process_dh";
			        this.as_arug = "整件订货";
			        break;
			    case "作废处理":
			        // 作废处理 removes gbox2 without building a new one and keeps dw_1's ticks and
			        // as_arug as they were.
			        this.panel1.Controls.Remove(this.gbox2);
			        this.is_proctype = "作废处理";
			        ls_dwobject = "dw_sendapply_process_zf";
			        break;
			}
			// dw_report's object is swapped only when the mode needs another one; after loading
			// its child data it gets one empty row so the report is not blank.
			if(this.dw_report.DataWindowObject != ls_dwobject)
			{
			    this.dw_report.SetRedrawOff();
			    this.dw_report.DataWindowObject = ls_dwobject;
			    this.DataWindowChildLoadInfo("local");
			    this.dw_report.InsertRow(0);
			    this.dw_report.SetRedrawOn();
			}
			
		}
		
		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			// The edit is committed at once so a tick is visible to the loops that read ifchoosed,
			// and ResetUpdateStatus keeps ticks from counting as changes.
			this.dw_1.AcceptText();
			this.dw_1.ResetUpdateStatus();
		}
				
		public override bool ue_CloseQuery()
		{
			// Returns true with no check of pending edits.
			return true;
		}
		
		public override void RightMenuClicked(object sender, EventArgs e)
		{
		    string ls_sql = string.Empty;
			int i = 0;
			string ls_export = string.Empty;
			string ls_tag = string.Empty;
			string ls_organ = string.Empty;
			string ls_organlist = string.Empty;
			double ld_choosed = 0;
			string ls_provider = string.Empty;
			string ls_mgs = string.Empty;
			g.xdic xdic = new g.xdic();
			
			List<g.xdic> ls_list = null;
			List<g.xdic> rows = null;
			
			// A Button names its action in Tag, a menu item in Text; any other sender leaves
			// ls_tag empty and falls to the base handler.
			if (sender is Button)
			{
				ls_tag = (sender as Button).Tag.ToString();
			}
			else if (sender is ToolStripMenuItem)
			{
				ls_tag = (sender as ToolStripMenuItem).Text;
			}

			switch (ls_tag.ToUpper())
			{
			    case "刷新数据":
			        // The key is made once and kept, so repeated refreshes tag under the same key
			        // until an order run clears it.
			        if(is_uuid == string.Empty)
			            is_uuid = base_function.GenerateGUID();
			        
			        // Collects ticked stores with a non-empty organ as a semicolon list: rows 001
			        // (ticked), 002 (not) and 003 (ticked) give 001;003;. With none ticked the
			        // refresh stops here.
			        for(i = 1; i <= this.dw_1.RowCount; i++)
			        {
			            ld_choosed = this.dw_1.IsItemNull(i, "ifchoosed") ? 0 : this.dw_1.GetItemDouble(i, "ifchoosed");
			            ls_organ = this.dw_1.IsItemNull(i, "organ") ? string.Empty : this.dw_1.GetItemString(i, "organ");
			            if(ls_organ == string.Empty)
			                continue;
			            
			            if(ld_choosed == 1)
			                ls_organlist += ls_organ + ";";
			        }
			        if(ls_organlist == string.Empty)
			            return;
			        
			        as_remark = ls_organlist;
			        // ue_query gets the stores, the mode, the operator, the options and the key;
			        // dw_report is made editable afterwards so its lines can be ticked.
			        xdic["organ"] = ls_organlist;
			        xdic["type"] = is_proctype;
			        xdic["operator"] = op_code;
			        xdic["option"] = as_arug;
			        xdic["uuid"] = is_uuid;
			        this.ue_query(xdic, null, true);
			        
			        this.dw_report.SetRedrawOff();
			        this.dw_report.Modify("datawindow.readonly='no'");
			        this.dw_report.SetRedrawOn();
				    break;
				case "生成票据":
				    // Dispatch on the mode set by the radio buttons; each branch shows exceptions
				    // in a message box and clears the info box in finally.
				    if(is_proctype == "订货处理")
				    {
        				//工具条-生成票据
        				try
        				{
        					u_infobox.setinfo("正在生成订单...");
        
        					// is_uuid is cleared only when GenerateOrderID returns true, after the requests that
        					// got no order (statu 0) are released, so the next refresh tags them under a fresh key.
        					// A false return keeps the key so the same rows can be retried.
        					if (GenerateOrderID())
        					{
        						zg.ExecuteSQLTransaction(string.Format("update sendapply_info set searchkey='' where searchkey='{0}' and statu=0", is_uuid));
        						is_uuid = string.Empty;
        					}
        				}catch(Exception ex)
        				{
        					MessageBox.Show("订单生成失败：" + ex.Message);
        				}
        				finally
        				{
        					u_infobox.setinfo("");
        				}
				    }
				    else if(is_proctype == "配送处理")
				    {
        			    try
        				{
        					u_infobox.setinfo("正在生成配送单...");
        					this.GenerateMoveID("");
        				}catch(Exception ex)
        				{
        					MessageBox.Show("配送单生成失败：" + ex.Message);
        				}
        				finally
        				{
        					u_infobox.setinfo("");
        				}
				    }
				    else if(is_proctype == "作废处理")
				    {
        			    try
        				{
        					u_infobox.setinfo("正在生成订单...");
        					SendapplyDataDelete();
        				}catch(Exception ex)
        				{
        					MessageBox.Show("配送单生成失败：" + ex.Message);
        				}
        				finally
        				{
        					u_infobox.setinfo("");
        				}
				    }
					break;
				case "生成批发配送单":
					try
					{
						// Wholesale distribution bills are built from whatever dw_report holds,
						// whatever the mode.
						u_infobox.setinfo("正在生成订单...");
						this.GenerateMoveID("商品批发配送单");
					}catch(Exception ex)
					{
						MessageBox.Show("配送单生成失败：" + ex.Message);
					}
					finally
					{
						u_infobox.setinfo("");
					}
					break;
					
				case "要货单重新复核":
				case "要货单转订单":
				    // Request bills of both request types dated within seven days of now, time of
				    // day included, unlike the store list's midnight cutoff, and whose tre_date is
				    // today or later; one row per bill with line count, total quantity, cost total
				    // and price total.
				    ls_sql = string.Format(@"select 
							billdata_fath.busdate,
							billdata_fath.id,
							billdata_fath.organ,
							count(billdata_chi.code) as nums,
							sum(billdata_chi.amount) as amount,
							sum(billdata_chi.amount * billdata_chi.costprice) as sum_cost,
							sum(billdata_chi.amount * billdata_chi.price) as sum_price,
							billdata_fath.operator,
							billdata_fath.recdate,
							billdata_fath.remark,
							billdata_fath.provider
						from billdata_fath,billdata_chi
						where billdata_fath.busdate>=date_add(now(),interval -7 day)
							and billdata_fath.tre_date>=date_format(now(),'%Y-%m-%d')
							and billdata_fath.bill_type in ('商品要货申请单','门店要货申请单')
							and billdata_chi.id=billdata_fath.id
						group by
							billdata_fath.busdate,
							billdata_fath.id,
							billdata_fath.organ,
							billdata_fath.operator,
							billdata_fath.recdate,
							billdata_fath.remark,
							billdata_fath.provider");
				    
				    
				    ls_list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
				    
				    // The chooser gets the bills in Tag and returns the list in Tag; only rows
				    // with ifchoosed 1 go on, and a cancel or an empty pick ends here.
				    w_basic_multiple_choose win = new w_basic_multiple_choose();
				    win.is_LibraryList = is_LibraryList;
				    win.dataobject = "dw_bill_sendapply_fath_choose";
				    win.is_corpid = SYS.corpid;
				    win.Tag = ls_list;
				    DialogResult dr = win.ShowDialog();
				    if(dr != DialogResult.OK)
				        return;
				     
					ls_list = win.Tag as List<g.xdic>;
					if(ls_list == null)
					    return;
					
					rows = ls_list.FindAll(delegate(g.xdic row) {
						return row.GetInt32("ifchoosed") == 1;
					});
					if(rows == null || rows.Count <= 0)
					    return;
					    
					if(ls_tag == "要货单重新复核")
					{
						// Each chosen bill is redone in turn: its sendapply_info rows are deleted,
						// then up_sendapply_treasurer runs with corpid, bill id, operator name,
						// organ code and the literal treasurer. A failure stops the loop with the
						// bills before it already redone and the rest untouched.
						foreach(g.xdic row in rows)
						{
							try
							{
								ls_export = row.GetString("id");
								u_infobox.setinfo("正在重新复核:" + ls_export + "...");
								//先删除资料
								ls_sql = string.Format(@"delete from sendapply_info where id='{0}';",
								                       SqlText(ls_export));
								    if(!zg.ExecuteSQL(ls_sql))
								    {
								        MsgBox.ShowError(zg.ErrorMessage);
								        return;
								    }
								ls_sql = string.Format("execute up_sendapply_treasurer '{0}','{1}','{2}','{3}','{4}'",
								                       SYS.corpid,
								                       SqlText(ls_export),
								                       SqlText(op_name),
								                       SYS.organ_code,
								                       "treasurer");
								
							   
							    if(zg.ExecuteProc(ls_sql) == false)
							    {
							        MsgBox.ShowError(zg.ErrorMessage);
							        return;
							    }
								}
								finally
								{
									u_infobox.setinfo("");
								}
							}
							
							// Success is reported once, after every chosen bill went through.
							MsgBox.Show("票据重新复核成功!");
					}
					else
					{
					  try
						{
							u_infobox.setinfo("正在生成订单...");
							
							// Chosen ids go to the procedure as one comma-joined string in billid.
							ls_export = string.Join(@",",rows.Select(row => row.GetString("id")));
							
							xdic = new g.xdic
							{
								{"corpid",SYS.corpid},
								{"billid",ls_export},
								{"operator",op_name}
							};
					
							ls_provider = zg.GetProcResult("up_sendapply_toorder",xdic);
							// The procedure's text is used as a comma list of order ids. With
							// IsCompleted 1 and at least 10 characters, line breaks are dropped
							// and each id quoted: DH001,DH002 plus a line break becomes
							// 'DH001','DH002', and the order window opens filtered to
							// billdata_fath.id in that list. Otherwise nothing is shown.
							if(zg.IsCompleted == 1  && ls_provider.Length >= 10)
							{
								ls_provider = "'" + SqlText(ls_provider.Replace("\r\n","").Replace("\n","")).Replace(",","','") + "'";
								ls_mgs = string.Format(" and billdata_fath.id in ({0}) ",ls_provider);
								MsgBox.Show("要货单转订单成功!");
								this.OpenChildWindow("w_bill_order","M","商品订单管理",ls_mgs,null);
							}
						}
						finally
						{
							u_infobox.setinfo("");
						}
					}
				
					break;
					
				case "导出EXCEL分货单":
					// Stores ticked in dw_1 become the sheet's store columns. Report lines are
					// read only outside 订货处理; in that mode ls_list stays null and ExportFHD
					// returns without output.
					List<g.xdic> fhdlist = dw_1.ExportJson(1,this.dw_1.RowCount,"ifchoosed=1","");
				    
				    if(is_proctype != "订货处理")
				        ls_list = this.dw_report.ExportJson(1,this.dw_report.RowCount,"","");
				    
				    ls_sql = "select * from sys_depart where state='正常' and grade='是'";
				    List<g.xdic> departlist = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
				    // Each store gets code set to its organ and sys_depart set to the comma-joined
				    // codes of its departments with state 正常 and grade 是; ExportFHD counts only
				    // lines whose depart is in that list.
				    foreach(g.xdic fhd in fhdlist)
				    {
				        fhd["code"] = fhd["organ"];
				        fhd["sys_depart"] = string.Join(",", departlist.FindAll(row => row.GetString("organ") == fhd.GetString("organ"))
				            .Select(row1 => row1.GetString("code")));
				    }
				    
				    // The template is 门店商品缺货统计.xlsx in bill_excel\<organ code> under the
				    // application path.
				    string outfile = Jalmevik.NoName.ApplicationPath + @"\bill_excel\" + SYS.organ_code + @"\门店商品缺货统计.xlsx";
					this.ExportFHD(outfile,ls_list,fhdlist);
					return;
				default:
					base.RightMenuClicked(sender, e);
					break;
			}
		}
		
		/// <summary>
		/// Fills the spreadsheet template with one row per distinct item in list and two columns
		/// per store in config, then shows it in the spreadsheet editor; nothing is saved here. A
		/// null list ends the call before the template is loaded.
		/// </summary>
		public void ExportFHD(string ls_tmpFile,List<g.xdic> list, List<g.xdic> config = null)
		{
			double ls_row = 4;
			double ls_colindex = 1;
			double la_existbill = 3;
			int columnsCount = 0;
			string organ = string.Empty;
			string depart = string.Empty;
			
			var rows = new List<g.xdic>();
		    List<g.xdic> ls_config = config;
		    if(list == null)
		        return;
		        
		    // Lines are grouped on code, barcode, name, spec, unit and sort, so each distinct
		    // combination becomes one sheet row.
		    var query =
                list != null ?
                list.GroupBy
                (
                    row => new Tuple
                    <string,string,string,string,string,string>
                    (
                        row.GetString("code"),
                        row.GetString("barcode"),
                        row.GetString("name"),
                        row.GetString("spec"),
                        row.GetString("unit"),
                        row.GetString("sort")
                    )
                ): null;
            
			// The spreadsheet control is created once and reused; each call loads the template
			// into it afresh.
			if (spc == null) spc = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
			spc.LoadDocument(ls_tmpFile);	
			Worksheet workSheet = spc.Document.Worksheets[0];
				
		
			foreach (var group in query)
			{
				g.xdic dr = new g.xdic();
				dr["code"] = group.Key.Item1;
				dr["barcode"] = group.Key.Item2;
				dr["name"] = group.Key.Item3;
				dr["spec"] = group.Key.Item4;
				dr["unit"] = group.Key.Item5;
				dr["sort"] = group.Key.Item6;
				rows.Add(dr);
				// Every row carries the same six keys, so columnsCount ends as 6 and store columns
				// start at index 7.
				columnsCount = dr.Keys.Count;
			}
		
			foreach(g.xdic row in rows)
			{
				ls_colindex = columnsCount + 1;
				// Item rows start at row index 4; column 0 numbers them from 1 (row 4 gives 1, row
				// 5 gives 2), and columns 1 to 6 take the item fields.
				workSheet[(int)ls_row,0].Value = (int)(ls_row - 4 + 1);
				workSheet[(int)ls_row,1].Value = row.GetString("code");
				workSheet[(int)ls_row,2].Value = row.GetString("barcode");
				workSheet[(int)ls_row,3].Value = row.GetString("name");
				workSheet[(int)ls_row,4].Value = row.GetString("spec");
				workSheet[(int)ls_row,5].Value = row.GetString("unit");
				workSheet[(int)ls_row,6].Value = row.GetString("sort");
				
				foreach(g.xdic config_row in ls_config)
				{
					organ = config_row.GetString("organ");
					var rows1 = list.FindAll(row1 => row1.GetString("code") == row.GetString("code"));
					g.xdic rowx = row;
					// Sums the item's lines whose depart code occurs in the store's department
					// list. Codes are compared whole, so "01" does not match "101".
					rowx["apply_amou_" + organ] = rows1 == null ? null : (decimal?)rows1.Sum(row1 => row1.GetString("depart") != string.Empty && config_row.GetString("sys_depart").Split(',').Contains(row1.GetString("depart")) ? row1.GetDecimal("amount") : 0);
					row["amount_" + organ] = null;

					// The applied quantity goes in the store's first column, and the second, 实配数量,
					// stays empty. With two stores, the first uses columns 7 and 8, the second 9
					// and 10.
					workSheet[(int)ls_row,(int)ls_colindex].Value = row.GetString("apply_amou_" + organ);

					// Header cells are written only while the first item row is filled: the store
					// organ in row index 2, the two column labels in row index 3.
					if(ls_row == 4)
					{
						//合并单元格
						Cell sumCell = workSheet[(int)la_existbill-1, (int)ls_colindex+1];
						workSheet.MergeCells(sumCell, MergeCellsMode.ByRows);
						
						//标题赋上门店名称
						workSheet[(int)la_existbill-1,(int)ls_colindex].Value = config_row.GetString("organ");
						workSheet[(int)la_existbill,(int)ls_colindex].Value = "申请数量";
						workSheet[(int)la_existbill,(int)ls_colindex+1].Value = "实配数量";
					}
						
					ls_colindex += 2;
				}
				
				ls_row++;
			}

			// The filled workbook goes to the editor dialog as it is.
			w_basic_spceditor spceditor = new w_basic_spceditor();
			spceditor.spc = spc;
			spceditor.ShowDialog();
		}

		/// <summary>
		/// Turns dw_report's lines into supplier orders, one per department, supplier and contract,
		/// each with an allocation bill under the same id, plus distribution bills for the ticked
		/// stores when OrderGenMoveID is YES. The batch also sets statu 1 on the tagged requests
		/// covered. Returns false when no report line has a code or the batch call fails; the
		/// caller then keeps is_uuid.
		/// </summary>
		public bool GenerateOrderID()
		{
			string ls_groupid = string.Empty;
			string ls_organ = string.Empty;
			string ls_orderid = string.Empty;
			System.Text.StringBuilder sb_sql = new System.Text.StringBuilder();
			string ls_sql = string.Empty;
			string ls_export = string.Empty;
			string ls_import = string.Empty;
			string ls_organlist = string.Empty;
			string ls_addition = string.Empty;
			// Line ticks start at 100 and step by 10 across all orders of one run, without
			// restarting per order.
			int li_tick = 100;
			
			List<g.xdic> ls_config = new List<g.xdic>();
			List<g.xdic> rows = null;
			g.xdic row = new g.xdic();

			rows = this.dw_1.ExportJson(1,this.dw_1.RowCount,"ifchoosed=1","");
			// Ticked stores as a quoted list; in the order part it only feeds the remark, e.g. 001
			// and 003 give 门店:'001','003'.
			ls_organlist = "'" + string.Join(@"','",rows.Select(row1=>SqlText(row1.GetString("organ")))) + "'";
			
			//判断供应商
			ls_sql = @"
update sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.store_organ and sys_depart.nature='S2' 
		inner join sell_data on sell_data.code=sendapply_data.code and sell_data.organ=sendapply_data.store_organ and sell_data.depart=sys_depart.code
	set sendapply_data.export=sell_data.depart
	where sendapply_data.export='';
	
update sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.store_organ and sys_depart.nature in ('M1','M2','M4') 
		inner join sell_data on sell_data.code=sendapply_data.code and sell_data.organ=sendapply_data.store_organ and sell_data.depart=sys_depart.code
	set sendapply_data.export=sell_data.depart
	where sendapply_data.export='';
	
update sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.store_organ and sys_depart.nature='S2' and sys_depart.grade='是'
	set sendapply_data.export=sys_depart.code
	where sendapply_data.export='';
	
update sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.store_organ and sys_depart.nature in ('M1','M2','M4') and sys_depart.grade='是'
	set sendapply_data.export=sys_depart.code
	where sendapply_data.export='';

					update sendapply_data inner join sell_data on sell_data.code=sendapply_data.code and sell_data.organ=sendapply_data.organ
							set sendapply_data.depart=sell_data.depart
						where sendapply_data.depart='';

					update sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.organ and sys_depart.grade='是' and sys_depart.nature in ('M1','M2','M4')
							set sendapply_data.depart=sys_depart.code
						where sendapply_data.depart='';

					update sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.organ and sys_depart.grade='是' and sys_depart.nature in ('S2')
							set sendapply_data.depart=sys_depart.code
						where sendapply_data.depart='';
					";
					// Fills blank export and depart on sendapply_data. Each update touches only
					// rows still blank, so earlier statements win: export tries the S2 department
					// selling the item at store_organ, then an M1/M2/M4 one, then graded S2, then
					// graded M; depart tries the selling department at organ, then graded M, then
					// graded S2. The statements are not limited to the ticked stores.
					zg.ExecuteSQLTransaction(ls_sql);
			ls_groupid = "门店:" + ls_organlist;
			
			// Sorting first keeps lines of one department, supplier and contract together, so
			// orders are built in that order.
			this.dw_report.SetSort("depart A,provider A,contractid A");
			this.dw_report.Sort();
			
		    // Only lines with an item code are kept; if none are left there are no bills and the
		    // method returns false.
		    List<g.xdic> ls_order = this.dw_report.ExportJson(1,this.dw_report.RowCount,"","")
		        .FindAll(new Predicate<g.xdic>(row1 => row1.GetString("code") != string.Empty));
			if(ls_order == null || ls_order.Count <= 0)
				return false;
			var query =
					ls_order.GroupBy
					(
						order => new Tuple
						<string,string,string>
						(
							order.GetString("depart"),
							order.GetString("provider"),
							order.GetString("contractid")
						)
					);



					//添加单据体信息

					foreach(var group in query)
					{
					        // Each group draws a bill number from series bill_017 with a prefix
					        // ending in DH before its supplier is looked up; a supplier missing
					        // from provider skips the group, and that number goes unused.
					        ls_orderid = zg.GetServerBillid(SYS.corpid,"bill_017",g.xapi.right(SYS.organ_code,2) + "DH");
					        
					        ls_sql = string.Format("select * from provider where code='{0}'",SqlText(group.Key.Item2));
		                    List<g.xdic> ls_billheader = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
		                    if(ls_billheader == null || ls_billheader.Count <= 0)
		                        continue;
					        // The supplier's record becomes the header: import is the department,
					        // acctype comes from the supplier's disc_type, and billid keeps the
					        // order id for the allocation bill below.
					        row = ls_billheader.FirstOrDefault();
					        row["corpid"] = SYS.corpid;
					        row["id"] = ls_orderid;
					        row["provider"] = group.Key.Item2;
					        row["contractid"] = group.Key.Item3;
					        row["import"] = group.Key.Item1;
					        row["busdate"] = DateTime.Today;
					        row["operator"] = op_name;
					        row["recdate"] = DateTime.Now;
					        row["remark"] = ls_groupid + "门店要货处理自动生成";
					        row["acctype"] = row["disc_type"];
					        row["organ_code"] = SYS.organ_code;
					        row["bill_type"] = "商品订货单";
					        row["billid"] = ls_orderid;
					        ls_config.Add(row);
			                ls_sql = ForestJson.to_sql(row,"billdata_fath","","corpid,id,provider,contractid,import,busdate,operator,recdate,remark,acctype,organ_code,bill_type");
					        sb_sql.AppendLine(ls_sql);
					        
                        //单据体
				        var lst = ls_order.FindAll(row1 => row1.GetString("provider") == row.GetString("provider")
				            && row1.GetString("depart") == row.GetString("import")
				            && row1.GetString("contractid") == row.GetString("contractid"));
				        
				        foreach(var line in lst)
				        {
				            line["corpid"] = SYS.corpid;
				            line["id"] = ls_orderid;
				            line["barcode"] = line["barcode"] ?? line["main_barcode"];
				            line["jyfs"] = row.GetString("jyfs");
				            line["acctype"] = row.GetString("acctype");
				            line["tick"] = li_tick;
				            line["kd"] = base_function.GenerateGUID();
				            li_tick += 10;
				        }
				        ls_sql = ForestJson.to_sql(lst,"billdata_chi","",
				            "corpid,id,code,barcode,amount,costprice,price,conversion,acctype,jyfs,cost_statu,tick,kd");
				        sb_sql.AppendLine(ls_sql);
				        
				        //门店要货转分货单
				        //更新单据头信息
				        row["id"] = ls_orderid;
				        row["export"] = row.GetString("import");
				        row["remark"] = row.GetString("billid") + "分货单";
				        row["acc"] = 0;
				        row["appid"] = row.GetString("billid");
				        row["bill_type"] = "商品分货单";
				        
				        //添加新建分货单的门店分货头
				        ls_sql = ForestJson.to_sql(row,"billapply_fath","","corpid,id,billid,export,busdate,operator,recdate,remark,acctype,jyfs,acc,moreorgan,appid,bill_type,organ_code");
						sb_sql.AppendLine(ls_sql);
						//添加新建分货单的原始要货信息
				        ls_sql = string.Format(@"insert into billapply_chi(corpid,id,organ,depart,code,barcode,provider,order_amou,amount,costprice,spec_costprice,price,memprice,spec_price,kd,tick)
					select
						'{0}' as corpid,
						'{1}' as id,
						sendapply_info.organ,
						sendapply_info.depart,
						sendapply_info.code,
						ifnull(commodity.main_barcode,''),
						commodity.provider,
						sum(sendapply_info.amount),
						sum(sendapply_info.amount),
						commodity.costprice,
						0 as spec_costprice,
						commodity.price,
						commodity.memprice,
						0 as spec_price,
						uuid() as kd,
						100 as tick
					from sendapply_info,commodity
					where sendapply_info.searchkey='{2}' and sendapply_info.statu=0 and sendapply_info.state=1
						and commodity.code=sendapply_info.code
						and exists(select 1 from billdata_chi where billdata_chi.id='{3}' and billdata_chi.code=sendapply_info.code)
					group by
						sendapply_info.organ,
						sendapply_info.depart,
						sendapply_info.code,
						ifnull(commodity.main_barcode,''),
						commodity.provider,
						commodity.costprice,
						commodity.price,
						commodity.memprice
					order by sendapply_info.code,sendapply_info.organ,sendapply_info.depart;",
					SYS.corpid,ls_orderid,is_uuid,row.GetString("billid"));
				        // Allocation lines come from this window's tagged requests still at statu
				        // 0, summed per store, department and item, and only for items on this
				        // order; that check refers to the billdata_chi insert placed earlier in
				        // the same batch. order_amou and amount both start at the sum, e.g.
				        // requests of 3 and 2 give 5.
				        sb_sql.AppendLine(ls_sql);

					}
					
					
				// Distribution bills are added only when OrderGenMoveID, upper-cased, reads YES.
				ls_addition = GetWindowConfig("","OrderGenMoveID","message","").ToUpper();
				
    			if(ls_addition == "YES")
    			{
    				rows = this.dw_1.ExportJson(1,this.dw_1.RowCount,"ifchoosed=1","");
    			    ls_organlist = "'" + string.Join(@"','",rows.Select(row1=>SqlText(row1.GetString("organ")))) + "'";
    			    
    			    // SORT_FJ sets how many leading category characters group the bills: 2 turns
    			    // sort 010305 into 01, and an empty or non-numeric value keeps 4.
    			    var Length = 4;
                    ls_addition = GetWindowConfig("","SORT_FJ","message","");
    			    if(base_function.IsNumber(ls_addition))
    			        Length = int.Parse(ls_addition);
    			        
    		        ls_sql = String.Format(@"select 
						sendapply_data.*,
						substring(commodity.sort,1,{1}) as sort,
						commodity.costprice,
						commodity.price,
						commodity.memprice,
						commodity.conversion,
						commodity.incometax as tax,
						ifnull(commodity.main_barcode,'') as barcode,
						commodity.name
					from sendapply_data,commodity
					where sendapply_data.organ in ({0}) and sendapply_data.export<>'' and sendapply_data.depart<>''
						and commodity.code=sendapply_data.code",ls_organlist,Length);
    		        // Lines of the ticked stores with both export and depart set; each export,
    		        // depart and category-prefix group becomes one distribution bill.
    		        List<g.xdic> ls_fhdebill = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
    				var query1 =
    					ls_fhdebill.GroupBy
    					(
    						row1 => new Tuple
    						<string,string,string>
    						(
    							row1.GetString("export"),
    							row1.GetString("depart"),
    							row1.GetString("sort")
    						)
    					);
    					
    			    foreach(var group in query1)
    				{
    				    // SendType 商品批发配送单 switches the series to bill_010 with a PT prefix and
    				    // the type to wholesale; otherwise bill_111 with PS is used.
    				    string ls_billtype = "商品配送单";
    				    //批发配送单
				        if(GetWindowConfig("","SendType","message","") == "商品批发配送单")
                        {
				            ls_orderid = zg.GetServerBillid(SYS.corpid,"bill_010",g.xapi.right(SYS.organ_code,2) + "PT");
    				        ls_billtype = "商品批发配送单";
                        }
    					else            
    				        ls_orderid = zg.GetServerBillid(SYS.corpid,"bill_111",g.xapi.right(SYS.organ_code,2) + "PS");
    				    
    				    row = new g.xdic();
				        row["corpid"] = SYS.corpid;
				        row["id"] = ls_orderid;
				        row["export"] = group.Key.Item1;
				        row["import"] = group.Key.Item2;
				        row["sort"] = group.Key.Item3;
				        row["busdate"] = DateTime.Today;
				        row["manager"] = "AUTO";
				        row["operator"] = op_name;
				        row["recdate"] = DateTime.Now;
				        row["remark"] = "门店要货自动分货生成";
				        row["organ_code"] = SYS.organ_code;
				        row["bill_type"] = ls_billtype;
				        ls_sql = ForestJson.to_sql(row,"billdata_fath","","corpid,id,export,import,busdate,operator,recdate,remark,organ_code,bill_type");
				        sb_sql.Append(ls_sql);
				        
				        ls_export = group.Key.Item1;
				        ls_import = group.Key.Item2;
				        // Ticks restart at 100 per bill and step by 20; lines are ordered by item
				        // name.
				        li_tick = 100;
				        var result1 = ls_fhdebill.FindAll(row1 => 
				            row1.GetString("export") == ls_export 
				            && row1.GetString("depart") == ls_import
				            && row1.GetString("sort") == row.GetString("sort")).OrderBy(row1 => row1.GetString("name"));
				            
				        foreach (var line in result1)
				        {
				            line["corpid"] = SYS.corpid;
				            line["id"] = ls_orderid;
				            line["acceptid"] = "";
				            line["contractid"] = "";
				            line["acctype"] = "A";
				            line["jyfs"] = "经销";
				            line["tick"] = li_tick;
				            line["kd"] = base_function.GenerateGUID().ToLower();
				            li_tick += 20;
				        }
				        ls_sql = ForestJson.to_sql(result1,"billdata_chi","mariadb","corpid,id,code,barcode,acceptid,provider,amount,costprice,price,makedate,validate,conversion,contractid,acctype,jyfs,tax,tick,kd");
				        sb_sql.AppendLine(ls_sql);
				        
					    if(ls_billtype == "商品批发配送单")
					    {
    				        // Wholesale price is cost times (100 + rate) percent from the longest
    				        // category prefix set for the receiving department's organ, or cost
    				        // when none matches; an item-code rate then overrides it, and lines
    				        // with zero or no cost keep cost. Example: cost 10 with category rate
    				        // 8 gives 10.8, and an item rate of 5 gives 10.5 instead.
    				        ls_sql = string.Format("select organ from sys_depart where code='{0}'",SqlText(row.GetString("import")));
    				        ls_organ = zg.GetString(ls_sql);
    				        ls_sql = string.Format(@"update billdata_chi set billdata_chi.batch_price=round(billdata_chi.costprice 
							* ifnull((select (100 + batch_comm.rate) * 0.01 from batch_comm,commodity where commodity.code=billdata_chi.code and batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品类别' and batch_comm.provider='{1}' and commodity.sort like concat(batch_comm.code,'%') order by length(batch_comm.code) desc limit 1),1),4)
							where billdata_chi.id='{0}';",
					ls_orderid,SqlText(ls_organ));
				            sb_sql.AppendLine(ls_sql);
				            
                            ls_sql = string.Format(@"update billdata_chi inner join batch_comm on batch_comm.code=billdata_chi.code and batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品编号'
							set billdata_chi.batch_price=round(billdata_chi.costprice * (1 + batch_comm.rate * 0.01),4)
							where billdata_chi.id='{0}';",ls_orderid);
				            sb_sql.AppendLine(ls_sql);
				            
				            ls_sql = string.Format(@"update billdata_chi set billdata_chi.batch_price=billdata_chi.costprice where billdata_chi.id='{0}' and ifnull(billdata_chi.costprice,0)<=0;",ls_orderid);
				            sb_sql.AppendLine(ls_sql);
					    }
    				}
    			}
			// When every group was skipped and no distribution bills were built, the batch is
			// empty, nothing runs and true is returned.
			if (sb_sql.Length > 0)
			{
			    // Sets statu 1 on tagged statu 0 requests whose item is on any order of this run,
			    // so the caller's release of statu 0 rows leaves them tagged.
			    sb_sql.AppendFormat("update sendapply_info set statu=1 where searchkey='{0}' and statu=0 and state=1 and exists(select 1 from billdata_chi where billdata_chi.id in ({1}) and billdata_chi.code=sendapply_info.code);",
			        is_uuid,"'" + string.Join("','",ls_config.Select(row1 => SqlText(row1.GetString("id")))) + "'");

				try
				{
					if(!zg.ExecuteSQLTransaction(sb_sql.ToString()))
					{
						MessageBox.Show("订单生成失败：" + zg.ErrorMessage);
						return false;
					}
					MessageBox.Show("数据已生成!");
					this.dw_report.Reset();
				}
				catch (Exception e)
				{
					MsgBox.Show("订单生成失败:" + e.Message);
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Builds one distribution bill per export, import and groupid group of report lines, marks
		/// the delivered requests in billdata_acc, prices wholesale lines, then sets accounting
		/// fields from the supplier and stock from cur_stock, all as one batch. Returns false when
		/// the operator cancels or the batch call fails.
		/// </summary>
		public bool GenerateMoveID(string as_bill_type = "")
		{
			string ls_export = string.Empty;
			string ls_import = string.Empty;
			string ls_groupid = string.Empty;
			string ls_billid = string.Empty;
			string ls_provider = string.Empty;
			
			System.Text.StringBuilder sb_sql = new System.Text.StringBuilder();
			string ls_sql = string.Empty;
			double ld = 0;
			DateTime ldt_validate = new DateTime(1900,1,1);
			DateTime ldt_makedate = new DateTime(1900,1,1);
			string ls_bill_type = "商品配送单";
			// li_tick stays 1, so every line gets tick 100.
			int li_tick=1;
			List<string> ls_list = new List<string>();
			string ls_contract = string.Empty;
			List<g.xdic> rows = new List<g.xdic>();
			
			string ls_dw_name = "bill_111";
			string ls_bh = "PS";
			// Only for this corporate id, the operator picks the bill type and confirms. The
			// choice is kept for every group, and the SendType setting can still select wholesale.
			if(SYS.corpid == "501671")
			{
			    List<g.xdic> list = new List<g.xdic>
					{
				         new g.xdic(new object[] { "code","商品配送单","name","商品配送单"}),
				         new g.xdic(new object[] { "code","批发配送单","name","批发配送单"}),
					};
					
				rows = list;
				w_basic_single_choose win = new w_basic_single_choose();
				win.is_LibraryList = is_LibraryList;
				win.DataWindowObject = "dw_basic_single_choose";
				win.Tag = rows;
				if(win.ShowDialog() != DialogResult.OK)
				    return false;
				    
				g.xdic rowx = win.Tag as g.xdic;
				if(rowx == null)
				    return false;
				 
				ls_bill_type = rowx.GetString("code");
				if(ls_bill_type == string.Empty)
				    return false;
				 
				if(System.Windows.Forms.MessageBox.Show("是否确认生成" + ls_bill_type + "?","确认",
			                            MessageBoxButtons.YesNo,MessageBoxIcon.Question,
			                            MessageBoxDefaultButton.Button1) != System.Windows.Forms.DialogResult.Yes)
			        return false;
			    
				// Any choice other than 商品配送单 maps to 商品批发配送单.
				ls_bill_type = ls_bill_type == "商品配送单"? "商品配送单": "商品批发配送单";
			}
            
			// A wholesale request from the menu switches the bill series and number prefix. Each
			// group then builds wholesale bills, as it also does when the SendType setting is
			// wholesale.
			if(as_bill_type == "商品批发配送单")
			{
				ls_dw_name =  "bill_010";
				ls_bill_type = "商品批发配送单";
				ls_bh = "PT";
			}
			
			this.dw_report.SetSort("export A,import A,groupid A,sort A");
			this.dw_report.Sort();
			// Only lines with a positive order_amou and both export and import set become bill
			// lines.
			rows = this.dw_report.ExportJson(1,this.dw_report.RowCount,"order_amou>0 and export<>'' and import<>''","");
			var query =
				rows.GroupBy
				(
					row => new Tuple
					<string,string,string>
					(
						row.GetString("export"),
						row.GetString("import"),
						row.GetString("groupid")
					)
				);

			foreach (var group in query)
			{
				ls_export = group.Key.Item1;
				ls_import = group.Key.Item2;
				ls_groupid = group.Key.Item3;
    			//批发配送单
				if(ls_bill_type == "商品批发配送单" || GetWindowConfig("w_sendapply_process","SendType","message","") == "商品批发配送单")
                {
				    ls_billid = zg.GetServerBillid(SYS.corpid,"bill_010",g.xapi.right(SYS.organ_code,2) + "PT");
				    ls_bill_type = "商品批发配送单";
                }
				else
				{
				    ls_billid = zg.GetServerBillid(SYS.corpid,ls_dw_name,g.xapi.right(SYS.organ_code,2) + ls_bh);
				    ls_bill_type = "商品配送单";
				}
				ls_list.Add(ls_billid);
				g.xdic row = new g.xdic();
				row["corpid"] = SYS.corpid;
				row["id"] = ls_billid;
				row["export"] = ls_export;
				row["import"] = ls_import;
				row["sort"] = ls_groupid;
				row["busdate"] = DateTime.Today;
				row["manager"] = "AUTO";
				row["operator"] = op_name;
				row["recdate"] = DateTime.Now;
				row["remark"] = "门店要货自动分货生成";
				row["organ_code"] = SYS.organ_code;
				row["bill_type"] = ls_bill_type;

                ls_sql = ForestJson.to_sql(row,"billdata_fath","","corpid,id,export,import,busdate,operator,recdate,remark,organ_code,bill_type");
				sb_sql.Append(ls_sql);

				var rows1 = rows.FindAll(row1 => row1.GetString("export") == ls_export && row1.GetString("import") == ls_import && row1.GetString("groupid") == ls_groupid);
				{
					foreach (g.xdic row1 in rows1)
					{
						// Lines take order_amou as quantity, imcomeprice as cost and main_barcode
						// as barcode; makedate and validate get the fixed values set above, and
						// tax is 13.
						ld = row1.GetDouble("order_amou");
						row1["corpid"] = SYS.corpid;
						row1["id"] = ls_billid;
						row1["barcode"] = row1["main_barcode"];
						row1["acceptid"] = "";
						row1["amount"] = ld ;
						row1["costprice"] = row1["imcomeprice"];
						row1["makedate"] = ldt_makedate;
						row1["validate"] = ldt_validate;
						row1["contractid"] = "";
						row1["acctype"] = "A";
						row1["jyfs"] = "经销";
						row1["tax"] = "13";
						row1["tick"] = li_tick*100;
						row1["kd"] = base_function.GenerateGUID().ToLower();
					}
				}
				ls_sql = ForestJson.to_sql(rows1,"billdata_chi","mariadb","corpid,id,code,barcode,acceptid,provider,amount,costprice,price,makedate,validate,conversion,contractid,acctype,jyfs,tax,tick,kd");
				sb_sql.AppendLine(ls_sql);
				// The requests delivered get their billdata_acc rows, as 要货处理 writes them, so neither list shows them again.
				sb_sql.AppendLine(RequestDoneSQL(ls_billid,ls_bill_type,"s.depart='" + SqlText(ls_import) + "' and s.code in (select code from billdata_chi where id='" + SqlText(ls_billid) + "')"));
				if(ls_bill_type == "商品批发配送单")
				{
				    // The receiving department's organ selects the markup rows through
				    // batch_comm.provider.
				    ls_sql = string.Format("select organ from sys_depart where code='{0}'",SqlText(row.GetString("import")));
				    ls_provider = zg.GetString(ls_sql);
				    ls_sql = string.Format(@"update billdata_chi set billdata_chi.batch_price=round(billdata_chi.costprice 
						* ifnull((select (100 + batch_comm.rate) * 0.01 from batch_comm,commodity where commodity.code=billdata_chi.code and batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品类别' and batch_comm.provider='{1}' and commodity.sort like concat(batch_comm.code,'%') order by length(batch_comm.code) desc limit 1),1),4)
						where billdata_chi.id='{0}';",
					ls_billid,SqlText(ls_provider));
				    sb_sql.AppendLine(ls_sql);
				    
                    // Same price tiers as in order generation, applied here in increasing
                    // priority: longest category prefix, then item code; the category update after
                    // them only touches lines without an item markup, using the longest prefix.
                    // These two updates also store the markup rate in min_stock. Zero-cost lines
                    // end with price equal to cost.
                    ls_sql = string.Format(@"update billdata_chi inner join batch_comm on batch_comm.code=billdata_chi.code and batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品编号'
						set billdata_chi.batch_price=round(billdata_chi.costprice * (1 + batch_comm.rate * 0.01),4),billdata_chi.min_stock=batch_comm.rate
						where billdata_chi.id='{0}' and batch_comm.provider=(select organ from sys_depart where code='{1}');",ls_billid,SqlText(ls_import));
				    sb_sql.AppendLine(ls_sql);
				    
                    ls_sql = string.Format(@"update billdata_chi inner join batch_comm on batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品类别'
						set billdata_chi.batch_price=round(billdata_chi.costprice * (1 + batch_comm.rate * 0.01),4),billdata_chi.min_stock=batch_comm.rate
						where billdata_chi.id='{0}' and batch_comm.provider=(select organ from sys_depart where code='{1}') 
							  and billdata_chi.code in (select code from commodity where sort like concat(batch_comm.code,'%'))
							  and not exists(select 1 from batch_comm b2 where b2.code=billdata_chi.code and b2.bill_type='批发配送加点设置' and b2.type='商品编号' and b2.provider=batch_comm.provider)
							  and not exists(select 1 from batch_comm b3,commodity c3 where c3.code=billdata_chi.code and b3.bill_type='批发配送加点设置' and b3.type='商品类别' and b3.provider=batch_comm.provider and c3.sort like concat(b3.code,'%') and length(b3.code)>length(batch_comm.code));",ls_billid,SqlText(ls_import));
				    sb_sql.AppendLine(ls_sql);
				    
                    ls_sql = string.Format(@"update billdata_chi set billdata_chi.batch_price=billdata_chi.costprice where billdata_chi.id='{0}' and ifnull(billdata_chi.costprice,0)<=0;",ls_billid);
				    sb_sql.AppendLine(ls_sql);
				}
			}
			// The two updates below cover every bill of this run: acctype and jyfs come from each
			// line's supplier, and stock_amou is the cur_stock quantity summed for the item at the
			// bill's export department.
			ls_contract = "'" + string.Join("','",ls_list) + "'";
			ls_sql = string.Format(@"update billdata_chi inner join provider on provider.code=billdata_chi.provider
						set billdata_chi.acctype=provider.disc_type,billdata_chi.jyfs=provider.jyfs
					where billdata_chi.id in ({0});",ls_contract);
			sb_sql.AppendLine(ls_sql);
			
			ls_sql = string.Format(@"update billdata_chi inner join billdata_fath on billdata_chi.id=billdata_fath.id
										inner join (select depart,code,sum(amount) as amount,sum(sum_cost) as sum_cost from cur_stock GROUP BY cur_stock.depart,cur_stock.code) as c1 on c1.code=billdata_chi.code and c1.depart=billdata_fath.export
										set billdata_chi.stock_amou=c1.amount
					where billdata_chi.id in ({0});",ls_contract);
			sb_sql.AppendLine(ls_sql);
			// Both updates are always appended, so the batch is sent even when no group produced a
			// bill.
			if (sb_sql.Length > 0)
			{
				try
				{
					if(!zg.ExecuteSQLTransaction(sb_sql.ToString()))
					{
						MessageBox.Show("订单生成失败：" + zg.ErrorMessage);
						return false;
					}
					
					MessageBox.Show("数据已生成");
					this.dw_report.Reset();
				}
				catch (Exception e)
				{
					MsgBox.Show("订单生成失败:" + e.Message);
				}

			}
			return true;
		}
		
		/// <summary>
		/// Voids the requests of the ticked report lines (RequestDoneSQL). Rows
		/// with no store, no item or a zero amount are skipped.
		/// </summary>
		public void SendapplyDataDelete()
		{
			string ls_organ = string.Empty;
			string ls_code = string.Empty;
			string ls_expr = string.Empty;
			string ls_sql = string.Empty;
			string ls_store_organ = string.Empty;
			string ls_import=string.Empty;
			double ld = 0 ;
			decimal ld_amount=0;
			
			System.Text.StringBuilder sb_sql = new System.Text.StringBuilder();
			
			if(MessageBox.Show("是否确认将选中的缺货信息作废?","提示",
			                   MessageBoxButtons.YesNo,MessageBoxIcon.Question) != DialogResult.Yes)
			    return;
			// Void id from the current time, e.g. 14:05:09 gives one ending in 140509; all rows of
			// this call share it.
			string ls_voidid = DateTime.Now.ToString("yyMMddHHmmss");
			//获取已经选择的单据
			for (int i = 1; i <= this.dw_report.RowCount; i++)
			{
				// Only ticked rows with an organ, an item code and a non-zero amount are voided;
				// each adds one billdata_acc insert for its store, import department and item.
				ld = this.dw_report.IsItemNull(i, "ifchoosed") ? 0 : dw_report.GetItemDouble(i, "ifchoosed");
				if(ld != 1)
				    continue;
				    
				ls_store_organ = this.dw_report.IsItemNull(i, "store_organ") ? string.Empty : this.dw_report.GetItemString(i, "store_organ");
				ls_organ = this.dw_report.IsItemNull(i, "organ") ? string.Empty : this.dw_report.GetItemString(i, "organ");
				ls_code = this.dw_report.IsItemNull(i, "code") ? string.Empty : this.dw_report.GetItemString(i, "code");
				ls_import = this.dw_report.IsItemNull(i, "import") ? "" : this.dw_report.GetItemString(i, "import");
				ld_amount = this.dw_report.IsItemNull(i, "amount") ? 0 : dw_report.GetItemDecimal(i, "amount");
				if(ls_organ == string.Empty || ls_code == string.Empty || ld_amount == 0)
				    continue;
				    
				// The voided requests get their billdata_acc rows, as 要货处理's 作废处理 writes them, so neither list shows them again.
				ls_sql = RequestDoneSQL(ls_voidid,"门店要货作废","s.organ='" + SqlText(ls_organ) + "' and s.depart='" + SqlText(ls_import) + "' and s.code='" + SqlText(ls_code) + "'");
					sb_sql.Append(ls_sql);
			}
			
			// If nothing was appended, no ticked row qualified, and the call ends silently.
			if(sb_sql.Length < 10)
			    return;
			    
			// Rows of sendapply_data with amount 0 are deleted in the same batch, for every store.
			ls_expr = @"delete from sendapply_data where amount=0;";
			sb_sql.Append(ls_expr);
			
			if(false == zg.ExecuteSQLTransaction(sb_sql.ToString()))
			{
				MsgBox.ShowError("要货作废失败:" + zg.ErrorMessage);
			}
			else
			{
			    this.dw_report.SetRedrawOff();
			    this.dw_report.Reset();
				// After success the report is emptied and given one blank row.
				this.dw_report.InsertRow(0);
			    this.dw_report.SetRedrawOn();
				MsgBox.Show("要货作废成功!");
			}
		}
				
		public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e)
		{
		}
		
		public override void dw_1_Click(object sender, EventArgs e)
		{
			int idx = 0;
			// Only clicks on the p_up or p_down objects change anything; other objects and an
			// unset DataWindow are ignored.
			if (dw_1.LibraryList == string.Empty || dw_1.DataWindowObject == string.Empty)
				return;

			ObjectAtPointer p = this.dw_1.ObjectUnderMouse;
			string ls_objecttype = p.Gob.Name;
			if(ls_objecttype == string.Empty)
				return;

			if(ls_objecttype != "p_up" && ls_objecttype != "p_down")
				return;
			
			// p_up lowers the current row's sort by 1 and p_down raises it, e.g. 3 becomes 2 or 4;
			// the rows are not re-sorted here.
			idx = (int)this.dw_1.GetItemDouble(dw_1.il_CurrentRow,"sort");
			this.dw_1.SetRedrawOff();
			if(ls_objecttype == "p_up")
				idx = idx - 1;
			else
				idx = idx + 1;
			
			this.dw_1.SetItemDouble(this.dw_1.il_CurrentRow,"sort",idx);
			this.dw_1.SetRedrawOn();
				
		}
		
		public override void dw_1_DoubleClick(object sender, EventArgs e)
		{
		    // All dw_1 rows go to the chooser. After OK the returned list is merged back through
		    // UpdateFromJson with organ and ifchoosed; a cancel or an empty list changes nothing.
		    List<g.xdic> row = dw_1.ExportJson(1,dw_1.RowCount);
	        w_basic_choose win = new w_basic_choose();
            win.is_corpid = SYS.corpid;
			win.is_LibraryList = is_LibraryList;
			win.dwobject = "dw_sendapply_data_list";
			win.ReturnType = "list";
			win.Tag = row;
			DialogResult dr = win.ShowDialog();
			if(dr != DialogResult.OK)
				return;
				
			row = win.Tag as List<g.xdic>;
			if(row == null || row.Count <= 0)
			    return;
			    
		    dw_1.UpdateFromJson(row,"organ","ifchoosed");
		}
		
		/// <summary>
		/// The billdata_acc rows (id the request, acceptid as_acceptid) of the requests this window's refresh tagged
		/// (is_uuid) that as_where picks and that no bill or void has taken yet; up_sendapply_process leaves them out.
		/// </summary>
		private string RequestDoneSQL(string as_acceptid, string as_bill_type, string as_where)
		{
			// One row per request, item and department with the summed amount, and the department
			// goes to DrugCode: lines of 3 and 2 for the same id, item and department give one row
			// of 5. The not-exists check skips any id and item that already has a billdata_acc
			// row, so a request delivered and then voided is written once. as_where is inserted as
			// given, so callers escape its values with SqlText.
			return string.Format(@"insert into billdata_acc(corpid,id,code,acceptid,amount,DrugCode,bill_type,kd,tick)
					select '{0}',s.id,s.code,'{1}',sum(s.amount),s.depart,'{2}',uuid(),100 from sendapply_info s
					where s.searchkey='{3}' and s.state=1 and {4} and not exists(select 1 from billdata_acc a where a.id=s.id and a.code=s.code)
					group by s.id,s.code,s.depart;",
				SqlText(SYS.corpid),SqlText(as_acceptid),SqlText(as_bill_type),SqlText(is_uuid),as_where);
		}

		/// <summary>
		/// Escapes text for a quoted SQL literal by doubling backslashes and single quotes; null
		/// gives an empty string. Example: a'b\c becomes a''b\\c.
		/// </summary>
		private static string SqlText(string as_value)
		{
			if(as_value == null)
				return string.Empty;
			return as_value.Replace("\\","\\\\").Replace("'","''");
		}
	}
}
