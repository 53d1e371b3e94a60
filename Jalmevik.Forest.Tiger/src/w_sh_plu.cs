/*
 * A grid form for keeping PLU numbers on commodities, built on w_basic_zgreport with the grid
 * dw_report bound to the DataWindow object dw_sh_plu. The same test decides whether the grid can
 * be edited: a center ID is set and the SH_DOWN status config is anything other than "0". That
 * test hides the edit menus, trims the button panel and keeps the grid read-only. When a commodity
 * code is entered or picked in bulk, the form fills in the commodity data, shelf life, pricing
 * mode, a new PLU number, an order value and the corp id. maxplu holds the highest PLU the form
 * has handed out, and every generator reads and updates it.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;
	
	using g;
	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
	
	internal class w_sh_plu : w_basic_zgreport
	{
		/// <summary>
		/// Highest PLU known to this form instance. It is seeded from the grid in OnLoad and raised
		/// whenever a PLU is generated, so a new number can never drop below one handed out
		/// earlier.
		/// </summary>
		public int maxplu = 0;
		
		public w_sh_plu()
		{
			// The lists are comma-delimited, so each name is wrapped in commas to match a whole
			// entry.
			is_MenuItems += ",m_new,m_save,m_import,";
			this.RemoveMenu(",m_sort,");
			
			// The config default is an empty string, which is not "0". So with a center ID set and
			// no SH_DOWN status, editing is still locked.
			if (CenterID!=string.Empty && Program.GetSystemConfig("SH_DOWN","status","")!="0")
				this.RemoveMenu("m_new,m_delete,m_save,m_import,");
			
			List<xdic> llt_config = new List<xdic>();
			// Registers two per-form application settings under this class's entry in appconfig: a
			// list box with a default choice and a free-text remark.
			llt_config.Add(new xdic(new object[]{"code","PriceTagSendFs","title","电子价签推送方式","type","listbox","value","全场商品\t全场商品/生鲜商品\t生鲜商品/","default","生鲜商品"}));
			llt_config.Add(new xdic(new object[]{"code","remark","title","备注","type","text","value","","default",""}));
			(this.appconfig[this.ClassName] as xdic)["ApplicationConfig"] = llt_config;
		}
		
		public override void SetFormLayout()
		{
			// Both buttons are shown when the grid can be edited. Only the refresh button is shown
			// when the same lock test as the constructor applies.
			string is_panel_button = "检索商品,资料刷新";
			base.SetFormLayout();
			
			if (CenterID!=string.Empty && Program.GetSystemConfig("SH_DOWN","status","")!="0")
				is_panel_button = "资料刷新";
			
			Panel lpanel_button = this.CreateHButtonPanel(is_panel_button,3,0);
			panel1.Controls.Add(lpanel_button);
			lpanel_button.BringToFront();
			// The panel is placed just right of the quick box, so this must run after
			// base.SetFormLayout has laid out QuickBox.
			lpanel_button.Location = new Point(QuickBox.Right + 30, QuickBox.Top - 5);
			
			Panel lpanel_quickbutton = this.CreateQuickMenuPanel("批量设置,组号设置,导出电子称格式,电子价签数据重传",false,"");
			panel1.Controls.Add(lpanel_quickbutton);
			lpanel_quickbutton.BringToFront();
			lpanel_quickbutton.Dock = DockStyle.Right;
		}
		
		protected override void OnLoad(EventArgs e)
		{
			string ls_describe = string.Empty;
			
			// An always-true filter, so the base query has a where clause even when no extra
			// conditions are added.
			this.is_sql_where = "     and    1 = 1     " ;
			
			base.OnLoad(e);
			this.dw_report.SetRedrawOff();
			this.dw_report.SetSort("plu A");
			this.dw_report.Sort();
			this.dw_report.SetRedrawOn();
			this.dw_report.is_KeyColumn = "plu";
			
			// Asks the grid for its highest PLU through row 1. When the result is not a number,
			// for example on an empty grid, maxplu stays 0.
			ls_describe = this.dw_report.Describe("evaluate('max(plu for all)',1)");
            if (base_function.IsNumber(ls_describe)) this.maxplu = int.Parse(ls_describe);
		}
		
        public override void ue_initializtion()
		{
			base.ue_initializtion();
			this.DSTable = "commodity";
			this.is_query_window = "dw_datum_commodity_query";
			this.dw_report.DataWindowObject = "dw_sh_plu";
			this.dw_report.is_LastColumn = "gdzl";
			this.dw_report.is_FirstColumn = "code";
			// The sort is set here before any retrieve, and again in OnLoad where it is applied
			// after the base load.
			this.dw_report.SetSort("plu A");
		}

		public override bool ue_refresh()
		{
			if (!base.ue_refresh()) return false;

			// Only opens the grid for editing when a library and object are set and the form is
			// not locked. This is the inverse of the constructor's test.
			if (this.dw_report.LibraryList != string.Empty && this.dw_report.DataWindowObject != string.Empty && (CenterID==string.Empty || Program.GetSystemConfig("SH_DOWN","status","")== "0"))
			{
				this.dw_report.SetRedrawOff();
				this.dw_report.Modify("datawindow.Readonly='no'");
				this.dw_report.SetRedrawOn();
			}
			
			return true;
		}
		
		public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e) 
		{
			string ls_objectname = string.Empty;
			string ls_sharenum = e.Data;
			int    ln_bzq = 0;
			string ls_unit = string.Empty;
			int    ln_plu = 0;
			string ls_name = string.Empty;
			bool   lb_find = false;
			int    ln_find = 0;
			
			// The base handler runs first and may already have rejected the change. In that case
			// nothing here runs.
			base.dw_report_ItemChanged(sender, e);
			if (e.Action==ItemChangedAction.Reject) return;
			
			switch (e.ColumnName)
			{
				case "code":
					
					// Resolves the typed text to a commodity code and fills ls_name. An empty
					// result rejects the edit, and the "cancel" result is handled further down.
					ls_objectname = this.GetCommodityCode(e.Data, ref ls_name);
					if (ls_objectname == string.Empty)
					{
						e.Action = ItemChangedAction.Reject;
						MsgBox.ShowError("无效的商品资料!");
						return;
					}
					break;
					
				case "plu":
					// Searches every row for the typed PLU. Any hit rejects the value, so PLU
					// numbers stay unique within the grid.
					ln_find = this.dw_report.FindRow("plu="+e.Data, 1, this.dw_report.RowCount);
					if (ln_find > 0)
					{
						MsgBox.ShowError("PLU号已被使用!");
						e.Action = ItemChangedAction.Reject;
						return ;
					}
					break;
					
				default:
					break;
			}
			
			if (e.ColumnName == "code")
			{
				if(ls_objectname == "cancel") 
				{
					e.Action = ItemChangedAction.Reject;
					return;
				}
				
				// A code may appear in only one row. The resolved code, not the typed text, is
				// what is compared.
				ln_find = this.dw_report.FindRow("code='"+ls_objectname+"'", 1, this.dw_report.RowCount);
				if (ln_find > 0)
				{
					MsgBox.ShowError("资料已存在！");
					e.Action = ItemChangedAction.Reject;
					return ;
				}
				
				lb_find = this.DataWindowCheckBeforeChanged(dw_report, e.RowNumber, e.ColumnName, ls_objectname, ref ls_name);
				if (!lb_find)
				{
					e.Action =  ItemChangedAction.Reject;
					return;
				}
				// Writes the resolved code itself, then rejects the typed value but lets focus
				// move. This keeps the raw input from replacing the code just written.
				this.dw_report.SetItemString(e.RowNumber, "code", ls_objectname);
				e.Action =  ItemChangedAction.RejectAndAllowFocusChange;
				
				
				// Copies the commodity's details into the row. On failure, shelf life, PLU, order
				// value and corp id are all left untouched.
				lb_find = this.SetDataWindowCommodityInfo(dw_report, e.RowNumber, this.dw_commodity_list, 1, true,"");
				if (!lb_find) return;
				
				// 赋值商品有效期
				ln_bzq = this.dw_report.IsItemNull(e.RowNumber, "keepday") ? 0 : dw_report.GetItemInt32(e.RowNumber,"keepday");
				ls_unit = this.dw_report.IsItemNull(e.RowNumber, "unit") ? string.Empty : this.dw_report.GetItemString(e.RowNumber,"unit").ToLower().Trim();
				
				this.dw_report.SetItemDouble(e.RowNumber, "bzq", ln_bzq);
				// Any unit other than the three weight units sets pricing mode 1. For weight units
				// the existing mode is kept.
				if (ls_unit != "kg" && ls_unit != "公斤" && ls_unit != "千克")
					this.dw_report.SetItemDouble(e.RowNumber, "jjfs", 1);
				
				// 赋值PLU--------------->
				ln_plu = this.dw_report.IsItemNull(e.RowNumber, "plu") ? 0 : this.dw_report.GetItemInt32(e.RowNumber,"plu");
				// A PLU is only generated when the row has none yet, so a code change on a row
				// that already has a PLU keeps its number.
				if(ln_plu <= 0)
				{
					try
					{
						// A grid with no PLU yet has no numeric maximum: the first PLU is 1.
						string ls_max = this.dw_report.Describe("evaluate('max(plu for all)',1)");
						ln_plu = base_function.IsNumber(ls_max) ? int.Parse(ls_max) : 0;
						ln_plu = ln_plu + 1;
						
						// maxplu stops a generated number from falling back to a value handed out
						// earlier in this session. For example, if the grid maximum is 40 and
						// maxplu is 45, the row gets 46 and maxplu becomes 46.
						if(ln_plu <= this.maxplu)
						{
							ln_plu = this.maxplu + 1;
							this.maxplu = ln_plu;
						}else
						{
							this.maxplu = ln_plu;
						}
						
						this.dw_report.SetItemDouble(e.RowNumber, "plu", ln_plu);		
					}
					catch
					{
					}

				}
				// 赋值PLU-------------<
			}

			// This block and the corp id block run for every accepted change, not just code
			// changes. Example: an empty order value on row 3 becomes 300, and an existing
			// positive value is kept.
			if (this.dw_report.DataWindowColumnExists("nd"))
			{
				decimal ll_nd = this.dw_report.IsItemNull(e.RowNumber, "nd") ? 0 : this.dw_report.GetItemDecimal(e.RowNumber, "nd");
				
				if (ll_nd <= 0)
				{
					ll_nd = e.RowNumber * 100;
					this.dw_report.SetItemDecimal(e.RowNumber, "nd", ll_nd);
				}
			}
			
			if (this.dw_report.DataWindowColumnExists("corpid"))
			{
				string ls_corpid = this.dw_report.IsItemNull(e.RowNumber, "corpid") ? string.Empty : this.dw_report.GetItemString(e.RowNumber, "corpid");
				
				if (ls_corpid == string.Empty)
				{
					this.dw_report.SetItemString(e.RowNumber, "corpid", SYS.corpid);
				}
			}
			
			// Calls ue_refresh again so the read-only state is recomputed after the edits.
			this.ue_refresh();
		}

		/// <summary>
		/// Returns 1 to flag the typed code as already used by another row, and 0 otherwise.
		/// </summary>
		public override int dw_report_CheckDataInput(object sender, ItemChangedEventArgs e) 
        {			
			int ln_find = 0;
			int ln_rownumber = e.RowNumber;
			
			n_dwobject ldc_dw = sender as n_dwobject;
			
			// The current row is left out of the search by splitting it into the rows above and
			// below. For row 3 of 5, rows 1–2 and 4–5 are searched, and row 1 or the last row
			// skips one half.
			if (ln_rownumber > 1)
			{
				ln_find += ldc_dw.FindRow("code='"+e.Data+"'", 1, ln_rownumber - 1);
			}
			
			if (ln_rownumber < ldc_dw.RowCount)
			{
				ln_find += ldc_dw.FindRow("code='"+e.Data+"'", ln_rownumber + 1, ldc_dw.RowCount);
			}
						
			if (ln_find > 0)
			{
				MessageBox.Show("商品已建PLU,不能重复建立!", "提示", MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
				return 1;
			}
			
			return 0;
        }
        
        public override bool ue_import()
		{
			string ls_describe = string.Empty;
			
			if (!base.ue_import()) return false;
			
			// Imports into dw_report with empty extra arguments, and only if the base import
			// returned true.
			return this.ue_import(this.dw_report, string.Empty, string.Empty);
		}

        public override void RightMenuClicked(object sender, EventArgs e) 
        {
			string ls_btnname = string.Empty;
			string ls_where = string.Empty;
			string ls_select = string.Empty;
			string ls_unit = string.Empty;
			DialogResult ld_result = DialogResult.Cancel;
			int ln_find = 0;
			string ls_old = string.Empty;
			string ls_new = string.Empty;
			string ls_code = string.Empty;
			string ls_corpid = string.Empty;
			string ls_tbname = string.Empty;
			string ls_maxcode = string.Empty;
			string ls_id = string.Empty;
			bool lb_find = false;
			string ls_type = string.Empty;
			string lcuronname = string.Empty;
			string ls_btnpropcode = string.Empty;
			string ls_CurTitle = string.Empty;
			string ls_plu = string.Empty;
			double ln_keepday = 0;
			int ln_jjfs = 0;
			int ln_plu = 0;
			string ls_describe = string.Empty;
			int ln_max = 0;
			System.Text.StringBuilder lsb_sql = new System.Text.StringBuilder();
			
			xdic lxdic_others = new xdic();
			List<xdic> llt_pluall = null;
			
			// The button name comes from a string sender as is, from a Button's Tag, or from a
			// menu item's Text. Any other sender leaves it empty, which falls through to the base
			// handler.
			if (sender is string) 
			{
				ls_btnname = sender as string;
			} 
			else if (sender is Button) 
			{
				Button lbtn_sender = sender as Button;
                ls_btnname = lbtn_sender.Tag.ToString();
            }else if (sender is ToolStripMenuItem)
			{
				ToolStripMenuItem lbtn_sender = sender as ToolStripMenuItem;
                ls_btnname = lbtn_sender.Text;
			}
			
            switch (ls_btnname) 
            {
                case "检索商品":
                {
					// The highest PLU already saved in sh_tld is read once, before the loop. It is
					// later merged with the grid maximum.
					ls_select = "select max(plu) from sh_tld";
					ls_maxcode = this.zg.GetSQLString(ls_select);
					// The picker only lists active commodities that are not yet in sh_tld and have
					// no barcode of 8 or more characters. They must also have a weight, portion or
					// piece unit, a counted spec, or be a bulk, concession or single item sold in
					// an M4 department without a 12+ character barcode.
					ls_where = " and commodity.nature<>'散货进货码' " +
							"\r\n\t\t\t\t\t\tand (trim(commodity.unit) in ('kg','千克','公斤','份','pcs') " +
							"\r\n\t\t\t\t\t\t\tor commodity.spec in ('计数') " +
							"\r\n\t\t\t\t\t\t\tor (commodity.code in (select sell_data.code from sell_data,sys_depart where sys_depart.nature='M4' and sell_data.depart=sys_depart.code)" +
							"\r\n\t\t\t\t\t\t\t\tand commodity.nature in ('散货','联营号','单品')" +
							"\r\n\t\t\t\t\t\t\t\tand commodity.code not in (select code from comm_barcode where length(barcode)>=12))" +
							"\r\n\t\t\t\t\t\t\t)" +
							"\r\n\t\t\t\t\t\tand not exists(select 1 from comm_barcode where comm_barcode.code=commodity.code and length(comm_barcode.barcode)>=8)" +
							"\r\n\t\t\t\t\t\tand commodity.state='正常'" +
							"\r\n\t\t\t\t\t\tand commodity.code not in (select code from sh_tld) ";
					// The picker opens with a date range covering the last seven days up to today.
					lxdic_others["recdate1"] = DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd");
					lxdic_others["recdate2"] = DateTime.Today.ToString("yyyy-MM-dd");
					
					w_basic_batch lw_win = new w_basic_batch();
					lw_win.zg = zg;
					lw_win.is_LibraryList = is_LibraryList;
					lw_win.AutoRetreive = true;
					lw_win.is_corpid = SYS.corpid ;
					lw_win.as_organ = SYS.organ_code ;
					lw_win.DefaultData = lxdic_others;
					lw_win.is_batch_condition = ls_where;
					ld_result = lw_win.ShowDialog();
					if (ld_result != DialogResult.OK) return;
					
					// The picker returns the chosen commodities as a list in its Tag. A missing
					// list ends the action with no change.
					llt_pluall = lw_win.Tag as List<xdic>;
					if (llt_pluall == null) return;
					
					this.dw_report.SetRedrawOff();
					foreach (xdic item in llt_pluall)
					{
						ls_code = item.GetString("code");
						if (ls_code == string.Empty) continue;
						
						ln_plu = 0;
						ln_find = this.dw_report.FindRow(string.Format("code='{0}'", ls_code), 1, this.dw_report.RowCount);
						if (ln_find > 0) continue;
						
						// An existing row with a null or empty code is reused before a new row is
						// appended at the end.
						ln_find = this.dw_report.FindRow("isnull(code) or code=''", 1, this.dw_report.RowCount);
						if (ln_find <= 0) ln_find = this.dw_report.InsertRow(0);
						this.dw_report.SetItemString(ln_find, "code", ls_code);
						
						lb_find = this.SetDataWindowCommodityInfo(dw_report, ln_find, item, false, "code");
						if (!lb_find) return;
						
						ln_keepday = item.GetInt32("keepday");
						ls_unit = item.GetString("unit").Trim().ToLower();
						// Pricing mode is 0 for weight units or when the commodity's own mode is
						// 0, and 1 otherwise.
						if (ls_unit == "kg" || ls_unit == "千克" || ls_unit == "公斤" || item.GetInt32("jjfs") == 0)
							ln_jjfs = 0;
						else
							ln_jjfs = 1;
						
						this.dw_report.SetItemDouble(ln_find, "bzq", ln_keepday);
						this.dw_report.SetItemDouble(ln_find, "jjfs", ln_jjfs);
						
						// 主条码为可用的短码时直接作为PLU号
						bool lb_useplu = false;
						ls_plu = item.GetString("main_barcode");
						// A numeric main barcode of at most five characters becomes the PLU
						// directly, but only if no sh_tld row and no grid row already use it.
						// maxplu is not changed in that case.
						if (ls_plu.Length <= 5 && base_function.IsNumber(ls_plu))
						{
							ls_select = string.Format("select 1 from sh_tld where plu={0}", ls_plu);
							if (this.zg.GetString(ls_select) == string.Empty && this.dw_report.FindRow("plu=" + ls_plu, 1, this.dw_report.RowCount) <= 0)
							{
								ln_plu = int.Parse(ls_plu);
								lb_useplu = true;
							}
						}
						
						if (!lb_useplu)
						{
							// The next PLU is the larger of the grid maximum and the saved sh_tld
							// maximum, plus one. ls_maxcode is cleared after the first use, so
							// later items only look at the grid, which by then holds the earlier
							// generated numbers. Example: grid max 12 and table max 30 give 31,
							// and the next item gets 32.
							ls_describe = this.dw_report.Describe("evaluate('max(plu for all)',1)");
							// An empty grid reports an empty maximum, which counts as 0.
							if (ls_describe == string.Empty) ls_describe = "0";
							
							if (base_function.IsNumber(ls_maxcode))
							{
								ln_max = int.Parse(ls_maxcode);
								if (!base_function.IsNumber(ls_describe) || ln_max > int.Parse(ls_describe)) ls_describe = ls_maxcode;
								ls_maxcode = string.Empty;
							}
							
							if (!base_function.IsNumber(ls_describe))
							{
								MsgBox.ShowError("生成PLU号失败!");
								return;
							}
							
							this.maxplu = int.Parse(ls_describe) + 1;
						}
						
						this.dw_report.SetItemDecimal(ln_find, "plu", ln_plu <= 0 ? this.maxplu : ln_plu);
					}
					
					this.dw_report.ScrollToRow(this.dw_report.RowCount);
					this.dw_report.SetColumn("plu");
					this.dw_report.SetRedrawOn();
					// Enables saving because the new rows exist only in the grid until they are
					// saved.
					this.ue_setMenu("m_save", "enabled", "true");
					
                    break;
				}
				
				case "组号设置":
				{
					ls_select = "select code,name from code_list where class='ZH' and state='正常'";
					
					// Loads the active group codes and passes them to the group dialog through its
					// Tag. The edited list comes back the same way.
					llt_pluall = this.zg.GetSQLJSon(ls_select) as List<xdic>;
					
					w_scale_zh form = new w_scale_zh();
					form.is_LibraryList = this.is_LibraryList;
					form.dwobject = "dw_sh_scale_zhmore";
					form.Tag = llt_pluall;
					
					ld_result = form.ShowDialog();
					if (ld_result != DialogResult.OK) return;
					
					// The group list is replaced as a whole: every ZH row is deleted and the
					// returned rows are inserted in one transaction. If the dialog returns no
					// list, only the delete runs and all groups are removed.
					ls_select = "delete from code_list where class='ZH';";
					lsb_sql.AppendLine(ls_select);
					
					llt_pluall = form.Tag as List<xdic>;
					if (llt_pluall != null)
					{
						foreach (xdic item in llt_pluall)
						{
							item["corpid"] = SYS.corpid;
							item["class"] = "ZH";
						}
						
						ls_select = ForestJson.to_sql(llt_pluall, "code_list", string.Empty, "corpid,class,code,name",string.Empty,";",0);
						lsb_sql.Append(ls_select);
					}
					
					if (!this.zg.ExecuteSQLTransaction(lsb_sql.ToString()))
					{
						MsgBox.ShowError("数据保存失败:" + this.zg.ErrorMessage);
					}
					
					// Reloads the grid's child drop-downs from the server so the edited groups
					// show up.
					this.DataWindowChildLoadInfo(null, "dw_report", string.Empty, "server", "YES","no");
					
					break;
				}
				
				case "资料刷新":
				{
					// Resets the last-sent date of every scale and the moditime of the PLU sync
					// entries to a fixed early date, in one transaction.
					ls_select = "update sh_scale set lastdate='2000-01-01';" +
								"update ms_updown set moditime='2000-01-01' where type='down' and tbname='PLU资料';\r\n"+
								"update ms_updown set moditime='2000-01-01' where tbname='PLU资料';";
					if (!this.zg.ExecuteSQLTransaction(ls_select)) 
					{
						MsgBox.ShowError("资料刷新失败:" + this.zg.ErrorMessage);
						return;
					}
					MsgBox.Show("资料刷新成功");
					
					break;
				}
				case "电子价签数据重传":
				{
					// Reads this organization's price tag sync entries. If there are none, the
					// action stops and reports an error.
					ls_select  = "select * from ms_updown where type in ('eShopSendTime','SendPriceTag') and depart='" + SYS.organ_code.Replace("'", "''") + "'";
					
					llt_pluall = this.zg.GetSQLJSon(ls_select) as List<xdic>;
					
					if (llt_pluall == null || llt_pluall.Count <= 0)
					{
						MsgBox.ShowError("未启用电子价签!");
						return;
					}
					
					// Reshapes each sync row into the settings-dialog entry form: its key is
					// type_tbname, its label is the table name, and its editable text is the
					// current moditime.
					foreach (var item in llt_pluall)
                    {
                       item["code"]    = item.GetString("type") + "_" + item.GetString("tbname");
                       item["name"]    = item.GetString("type") + "_" + item.GetString("tbname") ;
                       item["title"]   = item["tbname"] ;
                       item["type"]    = "text";
                       item["message"] = item["moditime"] ;
                    }
                    
                    List<xdic> llt_newset = this.SetWindowConfig(llt_pluall,llt_pluall);
					if (llt_newset == null) return;
					
					foreach (var item in llt_newset)
                    {
						ls_new = item.GetString("message");
						// Edited text that is not a date is stored as the fixed early date. Each
						// row is matched back by rebuilding type_tbname in SQL and is limited to
						// this organization.
						if (!base_function.IsDateTime(ls_new)) ls_new = "2000-01-01";
					   ls_select = string.Format("update ms_updown set moditime='{1}' where concat(type,'_',tbname)='{0}' and depart='{2}'; ",item.GetString("code").Replace("'", "''"),ls_new.Replace("'", "''"),SYS.organ_code.Replace("'", "''"));
					   lsb_sql.AppendLine(ls_select);
                    }
					
					
					if (lsb_sql.Length > 10)
					{
						if (!this.zg.ExecuteSQLTransaction(lsb_sql.ToString()))
						{
							MsgBox.ShowError(this.zg.ErrorMessage);
							return;
						}
						
						// The resend service is called on a background thread over a cloned
						// connection, so the form stays responsive. Errors are only logged, and
						// the success message below is shown without waiting for the call.
						new System.Threading.Thread(() =>
						                            {
						                            	System.Threading.Thread.CurrentThread.IsBackground = true;
						                            	try
						                            	{
						                            		using (IForestConnection conn = this.zg.Clone() as IForestConnection)
						                            		{
						                            			conn.Open();
						                            			conn.ServiceInvoke("SendCommodityPriceTag",null);
						                            		}
						                            	}
						                            	catch (Exception ex)
						                            	{
						                            		xerr.save_exception(ex);
						                            	}
						                            }).Start();
						MsgBox.Show("电子价签数据重传成功!");
					}
					break;
				}
				
				default:
				{
					base.RightMenuClicked(sender, e);
					break;
				}
            }
        }
		
        
        public override string AddCondition(string ls_item, string ls_value) 
        {
            string ls_where = string.Empty;
            string ls_originaldata = string.Empty;
            
            // Full-width spaces are turned into normal spaces before trimming. A blank item or
            // value adds no condition.
            ls_value = ls_value.Replace("　"," ").Trim();
            
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_where;

            switch (ls_item.ToLower()) 
            {
            	case "depart":
                   // Department and organization match by prefix through LIKE, with single quotes
                   // doubled. All other items go to the base class.
                   ls_where = string.Format(" and commodity.code in (select code from sell_data where depart like '{0}%') ",ls_value.Replace("'", "''"));
                    break;
                    
                case "organ":
                   ls_where = string.Format(" and commodity.code in (select code from sell_data where organ like '{0}%') ",ls_value.Replace("'", "''"));
                    break;
                
                default:
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }

            return ls_where;
        }
	}
}
