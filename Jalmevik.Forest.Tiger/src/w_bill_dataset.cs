/*
 * Provides a bill window for setting which departments commodities belong to, built on the
 * adjustment-bill base class and storing bills in adjust_fath/adjust_chi. The constructor
 * registers the window's config items, and ue_initializtion sets the bill code, tables and data
 * window objects, then shares the header rows with the tree and footer windows. When a bill is
 * added, the header organ is filled from the "DefaultOrgan" setting. When the depart column gets
 * focus, its dropdown is filtered by that organ, and the header button opens a multi-select dialog
 * that writes a comma list of departments into "moreitem". The batch-retrieve command builds an
 * exclusion clause from organ and department and passes it to RetrieveCommodityList, while
 * AddCondition turns organ and depart query fields into SQL against the header table.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Jalmevik;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;
#region Additional Namespaces
using System.Windows.Forms.DataVisualization.Charting;
using System.Speech.Synthesis;
#endregion

namespace Jalmevik.Forest.Tiger
{
    //商品部门设置单
	internal class w_bill_dataset : w_bill_adjust
	{
		#region 构造

		/// <summary>
		/// Registers the two configurable items under this class's entry in appconfig. That entry
		/// must already hold an xdic, because the indexer result is written to directly.
		/// </summary>
		public w_bill_dataset()
		{
            List<xdic> list = new List<xdic>();

            // Each xdic is built from alternating key/value pairs. This listbox offers 所有门店 and
            // 操作员所属门店, defaulting to the latter, and ue_addtive reads the chosen value back
            // through GetWindowConfig.
            list.Add(new xdic(new object[] {
				"code", "DefaultOrgan", 
				"title", "票据默认机构", 
				"type", "listbox", 
				"value", "所有门店\t所有门店/操作员所属门店\t操作员所属门店/", 
				"default", "操作员所属门店",
				"tips", "此配置项设置新增票据的门店默认值;\r\n    所有门店(默认):自行选择门店;\r\n    操作员所属门店:操作员所属门店"
			}));

            list.Add(new xdic(new object[] {
				"code", "remark", 
				"title", "备注", 
				"type", "text", 
				"value", "", 
				"default", ""
			}));

			// Replaces the whole ApplicationConfig list for this window, so these two items are
			// its full set.
			xdic app = appconfig[ClassName] as xdic;
			app["ApplicationConfig"] = list;
		}
		#endregion

		//SQL文本转义
		private static string SqlEscape(string as_value)
		{
			// A null input is returned unchanged. Otherwise backslashes are doubled and single
			// quotes are doubled, so a'b\c becomes a''b\\c before it is placed inside a quoted SQL
			// literal.
			if (as_value == null) return as_value;
			return as_value.Replace("\\", "\\\\").Replace("'", "''");
		}

		//重载此方法可增加删减界面组件的位置和状态
		public override void SetFormLayout()
		{
			base.SetFormLayout();

            // The batch-retrieve button is added only when CenterID is empty, the same condition
            // under which ue_initializtion keeps the new/save/delete menus. Its caption matches
            // the "批量检索" case in RightMenuClicked.
            if (this.CenterID == string.Empty)
            {
                Panel pl = this.CreateHButtonPanel("批量检索", 5, 0);
                this.splitContainer1.Panel2.Controls.Add(pl);

                // Brought to front so it is drawn above the controls the base layout already
                // placed in Panel2, at offset (20,10).
                pl.BringToFront();
                pl.Location = new Point(20, 10);
            }
		}
		//初始化
		public override void ue_initializtion()
		{
            //
            if (this.CenterID != string.Empty) this.RemoveMenuItems += ",m_new,m_save,m_delete,m_verify,m_cancel,";
            //
            this.is_bill_code = "bill_046";
            this.is_bill_type = "商品部门设置单";
            // The title is organ_code from its third character onward plus the first two
            // characters of this bill code's configured message. organ_code needs at least two
            // characters or Substring throws.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            //
            this.is_verify_proc = "up_dataset_verify";

			// The table and query-window names are assigned before base.ue_initializtion runs, so
			// they are already in place while it executes.
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable = "adjust_chi";
			this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			//
			this.dw_1.DataWindowObject = "dw_bill_dataset_fath";
			this.dw_2.DataWindowObject = "dw_bill_dataset_chi";
			this.dw_3.DataWindowObject = "dw_bill_dataset_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_dataset_fath_tree";
			//
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
		}
		//菜单控制
		public override bool ue_showMenu()
		{
			// m_new is removed only for users who are not data managers on a centre. When CenterID
			// is non-empty, ue_initializtion has also queued m_new in RemoveMenuItems.
			if (this.IsDataManage != "YES" && this.CenterID != string.Empty)
			{
				this.RemoveMenu("m_new");
			}
			//
			return base.ue_showMenu();
		}
		//增加
		public override bool ue_addtive()
		{
			// Runs after the base add succeeds, which must leave a current header row for
			// SetItemString to target.
			string ls_organ = string.Empty;
			//
			if (!base.ue_addtive()) return false;
            //			
			switch (this.GetWindowConfig("DefaultOrgan", "message", ""))
			{
				// "当前门店" stamps the login organ. For any other value except "所有门店" (including the
				// default 操作员所属门店), the operator's own organ is used. "所有门店" leaves organ for the
				// user to choose.
				case "当前门店":
					this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", SYS.organ_code);
					break;
                default:
                    if (this.GetWindowConfig("DefaultOrgan", "message", "") != "所有门店")
                    {
                        ls_organ = UserInfo.GetString("organ");
                        {
                            // The operator's organ is accepted only if OrganDic lists it as a
                            // branch or centre of the login organ. For example, if the login organ
                            // is X and the operator's organ Y has branch_id X, Y is filled in;
                            // otherwise organ stays blank and the add still returns true.
                            List<xdic> user_organ_list = (this.OrganInfo["OrganDic"] as List<xdic>).FindAll(row => (row.GetString("branch_id") == SYS.organ_code || row.GetString("centerid") == SYS.organ_code) && row.GetString("code") == ls_organ);

                            if (user_organ_list == null || user_organ_list.Count <= 0) return true;
                        }

                        this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", ls_organ);
                    }
                    break;
			}
            //
			return true;
		}
		//明细改变
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			// Detail edits are rejected when there is no current header row, and also when the
			// header has no id yet, so details always belong to a saved bill.
			if (this.dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}

			string ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
			string ls_provider = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider");
	
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
			}
			else
			{
				// After the base handler accepts the change, ue_refresh redraws the window with
				// the new detail value.
				base.dw_2_ItemChanged(sender, e);
                //
                this.ue_refresh();
			}
		}
		//表头按钮(按机构筛选部门)
		public override void ue_DataWindowButtonClicked()
		{
			// Routes header-button handling through the organ column.
			this.ue_DataWindowButtonClicked("organ");
		}
		//列获取焦点(获取正确的列过滤)
		public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			// Filtering runs only for a saved bill (non-empty id) that is not verified; otherwise
			// the dropdown is left as it was.
			string ls_filter = string.Empty;
			//
			if (this.dw_1.il_CurrentRow <= 0) return;
			//
			string ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
			if (ls_id == string.Empty) return;
			if (this.ib_verify) return;
			//
			DataWindowChild ldwc_temp = null;
			string ls_child = string.Empty;
			//
			switch (e.ColumnName)
			{
				// For depart, the dropdown child is filtered to the header's organ. Organ 001
				// gives the filter (organ='001'). An empty organ leaves ls_child empty, so no
				// filter is applied.
				case "depart":
					string ls_organ = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");
					//
					ls_filter = ls_organ;
					//
					if (ls_filter != string.Empty)
					{
						ldwc_temp = this.dw_1.GetChild(e.ColumnName);
						//
						ls_child = string.Format("(organ='{0}')", ls_filter);
					}
					break;
				// Every other column goes to the base handler, and ls_child stays empty, so the
				// filter step below is skipped.
				default:
					base.dw_1_ItemFocusChanged(sender, e);
					break;
			}
			//
			if (ls_child != string.Empty) 
			{
				ldwc_temp.SetFilter(ls_child);
				ldwc_temp.Filter();
			}
		}
		/// <summary>
		/// The command name comes from the sender: a Button's Tag, a string itself, a menu item's
		/// Text (with its data window taken from the Tag), or an n_dwobject's string Tag.
		/// </summary>
		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string setmenu = string.Empty;
			string ls_id = string.Empty;
			string ls_user = string.Empty;
			string ls_organ = string.Empty;
            string ls_depart = string.Empty;
			string ls_remark = string.Empty;
			DateTime ld_jsrqq = new DateTime(2000, 1, 1);
			DateTime ld_jsrqz = new DateTime(2000, 1, 1);
			string ls_filter = string.Empty;
			string ls_filter2 = string.Empty;
			string ls_sql = string.Empty;
			string ls_sql2 = string.Empty;
			string ls_barcode = string.Empty;
			string ls_showtype = string.Empty;
			int li = 0;
			//
			xdic retdic = null;
			n_dwobject dw_new = null;
			//
			if (sender is Button)
			{
				Button b = sender as Button;
				setmenu = b.Tag.ToString();
			}
			else if (sender is string)
			{
				setmenu = sender as string;
			}
			else if (sender is ToolStripMenuItem)
			{
				setmenu = (sender as ToolStripMenuItem).Text;
				//
				if ((sender as ToolStripMenuItem).Tag is object[])
				{
					dw_new = ((sender as ToolStripMenuItem).Tag as object[])[0] as n_dwobject;
				}
				else if ((sender as ToolStripMenuItem).Tag is n_dwobject)
				{
					dw_new = (sender as ToolStripMenuItem).Tag as n_dwobject;
				}
			}
			else if (sender is n_dwobject)
			{
				dw_new = sender as n_dwobject;
				if (dw_new.Tag != null && dw_new.Tag is string) setmenu = dw_new.Tag as string;
			}
			//
			switch (setmenu)
			{
				// Both organ and department must be set on the current header row, otherwise
				// nothing happens.
				case "批量检索":
                    {
						ls_organ = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");
						ls_depart = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "depart") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "depart");
                    }
                    //
					if (ls_organ == string.Empty || ls_depart == string.Empty) return;
					//
					this.is_batch_condition = string.Format(" and not exists(select 1 from sell_data,sys_depart where sell_data.code=commodity.code \r\n"
																						+ "						and sell_data.depart=sys_depart.code\r\n"
                                                                                        + "						and sell_data.organ='{0}' \r\n"
																						+ "						and (sys_depart.nature in ('M1','M2','M4') or (sys_depart.nature not in ('M1','M2','M4') and sell_data.depart='{1}'))) ", SqlEscape(ls_organ), SqlEscape(ls_depart));

					// The exclusion clause skips commodities that already have a sell_data row for
					// this organ. It covers any department whose nature is M1, M2 or M4, and also
					// the selected department when its nature is something else. Retrieval
					// defaults to goods recorded from seven days ago through today.
					this.RetrieveCommodityList(setmenu, new List<xdic>() { new xdic(new object[] { "recdate1", DateTime.Today.AddDays(-7), "recdate2", DateTime.Today }) }, "none");
					//
					break;
				// This branch also needs a saved, unverified bill. The department's nature is
				// looked up from the depart dropdown child, and the branch returns quietly if the
				// child or row cannot be found.
				case "批量检索xxx":
					if (this.is_billid == string.Empty) return;
					//
					if (this.ib_verify) return;
					//
					ls_organ = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");
					ls_depart = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "depart") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "depart");
					if (ls_organ == string.Empty || ls_depart == string.Empty) return;					
                    //
					DataWindowChild dwc_child = null;
					try
					{
						dwc_child = this.dw_1.GetChild("depart");
					}
					catch
					{
						return;
					}
					//
					li = dwc_child.FindRow("code='" + ls_depart + "'", 1, dwc_child.RowCount);
					if (li <= 0) return;
					//
					ls_showtype = dwc_child.IsItemNull(li, "nature") ? string.Empty : dwc_child.GetItemString(li, "nature");
					//
					this.dw_2.SetRedrawOff();
					//
					retdic = new xdic();
					// The query dialog opens with both record dates set to today. A null result
					// means it was cancelled, and redraw is restored before returning.
					retdic["recdate1"] = DateTime.Today;
					retdic["recdate2"] = DateTime.Today;
					//
					retdic = this.ue_open_query("dw_datum_commodity_query", "", retdic);						//打开查询框
					if (retdic == null)
					{
						this.dw_2.SetRedrawOn();
						return;
					}
					//
					foreach (KeyValuePair<string, object> query_condition in retdic)
					{
						// Trimmed values that are empty are skipped, so blank query fields add no
						// condition.
						ls_barcode = query_condition.Value == null ? string.Empty : query_condition.Value.ToString().Trim();
						if (ls_barcode == string.Empty) continue;
						//
						switch (query_condition.Key.ToLower())
						{
							// code, sort, provider and operator become prefix matches (like 'v%'),
							// and name becomes a contains match (like '%v%').
							case "code":		//代码
							case "sort":		//类别
							case "provider":	//供应商
							case "operator":	//录入人
								ls_sql2 = "";
								break;
							case "name":		//名称
								ls_sql2 = "%";
								break;
							// barcode matches commodities having any barcode that starts with the
							// value. The record-date bounds are inclusive of recdate1 and strictly
							// below recdate2 plus one day, so the whole end day is included.
							case "barcode":		//条码
								ls_filter += string.Format(" and commodity.code in (select code from comm_barcode where barcode like '{0}%') ", SqlEscape(ls_barcode));
								continue;
							case "recdate1":
								ls_filter += string.Format(" and commodity.recdate>='{0}' ", ((DateTime)query_condition.Value).ToString("yyyy-MM-dd"));
								continue;
							case "recdate2":
								ls_filter += string.Format(" and commodity.recdate<date_add('{0}',interval 1 day) ", ((DateTime)query_condition.Value).ToString("yyyy-MM-dd"));
								continue;
							case "asdfdafdsfa":
								break;
							// Keys not listed above add nothing.
							default:
								continue;
						}
						//
						ls_barcode = query_condition.Value.ToString();
						//
						if (ls_barcode != string.Empty) ls_filter += string.Format(" and commodity.{0} like '{1}{2}%' ", query_condition.Key, ls_sql2, SqlEscape(ls_barcode));
					}
					//
					try
					{
						//
						ls_sql = string.Format("SELECT 0 as ND,   \r\n"
												 + "         '{0}' as CORPID,   \r\n"
												 + "         '{1}' as ID,   \r\n"
												 + "         CODE,   \r\n"
                                                  + "         (case when ifnull(commodity.main_barcode,'')='' then (select barcode from comm_barcode where comm_barcode.code=commodity.code order by moditime desc limit 1) else Main_barcode end) as BARCODE,   \r\n"
												 + "         COMMODITY.NAME,   \r\n"
												 + "         COMMODITY.SPEC,   \r\n"
												 + "         COMMODITY.UNIT,   \r\n"
												 + "         0 as AMOUNT,   \r\n"
												 + "         COMMODITY.COSTPRICE,   \r\n"
												 + "         COMMODITY.COSTPRICE AS COST_OLD,   \r\n"
												 + "         COMMODITY.COSTPRICE AS COST_NEW,   \r\n"
												 + "         COMMODITY.PRICE AS PRICE_OLD,   \r\n"
												 + "         COMMODITY.PRICE AS PRICE_NEW,   \r\n"
												 + "         COMMODITY.MEMPRICE AS MEMP_OLD,   \r\n"
												 + "         COMMODITY.MEMPRICE AS MEMP_NEW,   \r\n"
												 + "         0 AS BPRICE_OLD,   \r\n"
												 + "         0 AS BPRICE_NEW,   \r\n"
												 + "        '正常' AS STATE,   \r\n"
												 + "         1 as STATUS,   \r\n"
												 + "         1 as STYLE,   \r\n"
												 + "         '' as ITEM_SOURCE,   \r\n"
												 + "         '' as ITEM_TARGET ,\r\n"
												 + "         COMMODITY.PROVIDER,   \r\n"
												 + "         '' as REMARK   ,\r\n"
												 + "         uuid() as KD,\r\n"
												 + "         commodity.nd * 10 as TICK,\r\n"
                                                 + "         commodity.sort\r\n"
												 + "    FROM  COMMODITY \r\n"
												 + "                                where (commodity.state='正常' or commodity.state='') ", SYS.corpid, this.is_billid, ls_organ);
						//
						if (ls_showtype == "M1" || ls_showtype == "M2" || ls_showtype == "M4")
						{
							// For M1/M2/M4 departments, goods sold in any such department of the
							// organ are excluded. For other departments, only goods already in
							// this department are excluded.
							ls_sql += string.Format(" and commodity.code not in (select sell_data.code from sell_data,sys_depart where sell_data.organ='{0}' and sell_data.depart=sys_depart.code and sys_depart.nature in ('M1','M2','M4') ) ", SqlEscape(ls_organ));
						}
						else
						{
                            ls_sql += string.Format(" and commodity.code not in (select sell_data.code from sell_data where sell_data.organ='{0}' and sell_data.depart='{1}') ", SqlEscape(ls_organ), SqlEscape(ls_depart));
						}
						//
						if (ls_filter != string.Empty) ls_sql = base_function.gf_add_where(ls_sql, ls_filter);
						//
                        ls_sql2 = zg.GetSQLResult(ls_sql);
                        //
                        if (ls_sql2 != string.Empty)
                        {
                            // Blank detail rows are removed first, then the result is imported as
                            // tab-delimited text, so the SELECT's column order must match dw_2's
                            // columns.
                            this.dw_2.DeleteEmptyRow(string.Empty);
                            this.dw_2.ImportString(ls_sql2, FileSaveAsType.Text);
                        }
					}
					catch (Exception ex)
					{
						// On failure redraw is restored before returning. The finally block clears
						// the info box whether the import succeeded or failed.
						MessageBox.Show("生成失败：" + ex.Message);
						this.dw_2.SetRedrawOn();
						return;
					}
					finally
					{
						u_infobox.setinfo("");
					}
					//
					this.dw_2.SetRedrawOn();
					break;
				default:	
					base.RightMenuClicked(sender, e);
					break;
			}
		}
		//获取当前点击起的数据窗口名
		public override string GetButtonClickType(string as_name)
		{
			// Every button name maps to the depart chooser.
			return "depart";
		}
		//表头按钮(部门多选)
		public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
		{
			string ls_sql = string.Empty;
			string ls_temp = "aaaaa";
			string ls_child = string.Empty;
			string s = string.Empty;
			//
			xdic dic_child = new xdic();
			// The query flags a department as chosen when ',' + moreitem + ',' contains ',' + code
			// + ','. For moreitem A1,B2 the code B2 gives 1, while B gives 0 because of the comma
			// bounds.
			string ls_sql_retrieve = string.Empty;
			//
			if (this.dw_1.LibraryList == string.Empty || this.dw_1.DataWindowObject == string.Empty) return;
			//
			ls_temp = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "moreitem") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "moreitem");
			//
			ls_sql_retrieve = string.Format("select (case when ',{1},' like concat('%,',code,',%') then 1 else 0 end) as ifchoosed,code,concat('[',code,']',name) as name from sys_depart where state='正常' order by organ,code", SYS.organ_code, SqlEscape(ls_temp));
			//
			List<xdic> ll_ret = zg.GetSQLJSon(ls_sql_retrieve) as List<xdic>;
			dic_child["dwobject"] = "dw_depart_choose";
			dic_child["list"] = ll_ret;
			//
			w_basic_choose reg_child = new w_basic_choose();
			reg_child.is_LibraryList = this.is_LibraryList;
			reg_child.is_corpid = SYS.corpid;
			reg_child.Tag = dic_child;
			DialogResult reg_ret = reg_child.ShowDialog();
			//
			if (reg_ret != DialogResult.OK) return;
			// On OK the dialog leaves the new comma-separated selection in its Tag. That value
			// replaces moreitem and enables Save.
			ls_temp = reg_child.Tag as string;
			//
			this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "moreitem", ls_temp);
			this.ue_setMenu("m_save", "enabled", "true");
			return;
		}
		//返回本弹出窗口的DataWindowObject
		public override string GetButtonDataObject(string as_name)
		{
			return "dw_depart_choose";
		}
		//请求服务器参数初始化
		public override xdic NewRequestJson(string as_type = "", xdic js = null)
		{
			// The incoming js is discarded and rebuilt from the base. Department control is
			// switched off, and organ keys are removed for every request type.
			js = base.NewRequestJson(as_type, null);
			//
			js["depart_ctrl"] = "NO";
			if (as_type == "batch") js.Remove("organ");
			//
			js.Remove("organ_code");
			js.Remove("organ");
			//
			return js;
		}
		//返回导入Excel时所需要的配置
		public override xdic GetExcelImportConfig(n_dwobject dwo = null)
		{
			// Maps Excel column headers for sale price and member price onto the old-price
			// columns.
			xdic xd = base.GetExcelImportConfig(dwo);
			xd["售价"] = "price_old";
			xd["会员价"] = "memprice_old";
			return xd;
		}
		/// <summary>
		/// An empty value adds no condition, and unlisted items go to the base implementation.
		/// </summary>
		public override string AddCondition(string ls_item, string ls_value)
		{
			string ls_word = string.Empty;
            if (ls_value == string.Empty) return ls_word;
            
            switch (ls_item)
			{
				case "organ":		//机构
					// Matches bills whose moreitem lists any active department of the organ, or
					// bills with an empty moreitem whose depart is an active code in sys_organ for
					// that organ, or bills whose organ contains the value. moreitem is split using
					// help_topic ids as a row counter: A1,B2 has one comma, so ids 0 and 1 yield
					// A1 and B2.
					ls_word = string.Format(" and (id in (select r1.id from (select substring_index(substring_index(a.moreitem,',',b.help_topic_id + 1),',' ,- 1) AS name,a.id as id FROM adjust_fath a inner JOIN mysql.help_topic b ON b.help_topic_id < (length(a.moreitem) - length(REPLACE (a.moreitem, ',', '')) + 1) WHERE a.bill_type='商品部门设置单' GROUP BY a.id, b.help_topic_id) AS r1 WHERE ifnull(r1.name,'')<>'' and exists(select 1 from sys_depart where sys_depart.state='正常' AND sys_depart.code=r1.name and sys_depart.organ='{1}'))"
                                            + "  or id in (select id from adjust_fath  where bill_type='商品部门设置单' and ifnull(moreitem,'')='' and depart in (select code from sys_organ where organ='{1}' and state='正常')) or {0}.organ like concat('%','{1}','%')) ", this.FathTable, SqlEscape(ls_value));

					break;
				case "depart":		//部门
					// A department matches bills whose moreitem contains its code, as well as
					// bills with an empty moreitem.
					ls_word = string.Format(" and ({0}.moreitem like concat('%','{1}','%') or ifnull({0}.moreitem,'')='') ", this.FathTable, SqlEscape(ls_value));
					break;
				default:
					ls_word = base.AddCondition(ls_item, ls_value);
					break;
			}
			//
			return ls_word;
		}
	}
}
