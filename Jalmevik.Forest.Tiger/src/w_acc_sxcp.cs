/*
 * Three report windows built on a shared list base are defined here. The sales window shows two
 * grids, upper and lower, and each can switch between detail, summary and per-item summary
 * layouts. The stock ledger window pairs an item list with movement lines. The sale window extends
 * w_acc_sell with a date picker and a wider set of query modes. Query keys become SQL fragments in
 * AddCondition and GetRightWhere, with single quotes doubled. A layout switch loads the grid's
 * object into a scratch grid, hides columns there, and then recreates the visible grid from the
 * resulting syntax.
 */
using System;
using Sybase.DataWindow;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Jalmevik;
using dw = Sybase.DataWindow;
using System.IO.Ports;
using Microsoft.VisualBasic;
using System.Text.RegularExpressions;
using System.Linq;
namespace Jalmevik.Forest.Tiger {
	#region w_acc_sxcp ...
	class w_acc_sxcp : w_basic_list {
		/// <summary>
		/// Holds the layout name last applied. It starts at the same value the radio groups select
		/// by default.
		/// </summary>
		public string is_type = string.Empty;
		/// <summary>
		/// Filled only by a raw-material switch: the titles of the kept columns, wrapped in commas.
		/// </summary>
		public string as_groupfs=string.Empty;
		string ls_startdate=string.Empty,ls_enddate=string.Empty;
		public bool if_rjxs=false;
		public w_acc_sxcp() {
			is_type = "商品汇总";
			DataWindowClearDate = "NO";
		}
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			// Shows a hand pointer on the focused row of the upper grid.
			dw_tree.SetRowFocusIndicator(Sybase.DataWindow.RowFocusIndicator.Hand);
		}
		/// <summary>
		/// The titles given to the two radio groups must equal the strings tested in
		/// radio_CheckedChanged. That match is how a click is routed to dw_tree or to dw_report.
		/// </summary>
		public override void SetFormLayout() {
			base.SetFormLayout();
			this.panel1.Visible = true;
			this.panel1.Parent = this;
			this.panel1.Dock = DockStyle.Top;
			this.panel1.BringToFront();
			this.splitContainer1.Orientation = Orientation.Horizontal;
			this.splitContainer1.BringToFront();
			// The split is horizontal, so this is the height of the upper pane, which holds
			// dw_tree.
			this.splitContainer1.SplitterDistance = 297;
			GroupBox gbox1 = CreateHRedioBox("明细,汇总,商品汇总", "商品汇总", 10, "原料显示方式");
			panel1.Controls.Add(gbox1);
			gbox1.Location = new System.Drawing.Point(QuickBox.Right + 60, (panel1.Height - gbox1.Height) / 2);
			gbox1.Text = "原料显示方式";
			GroupBox gbox2 = CreateHRedioBox("明细,汇总,商品汇总", "商品汇总", 10, "成品显示方式");
			panel1.Controls.Add(gbox2);
			gbox2.Location = new System.Drawing.Point(gbox1.Right + 40, (panel1.Height - gbox2.Height) / 2);
			gbox2.Text = "成品显示方式";
			dw_tree.Parent = this.splitContainer1.Panel1;
			dw_tree.TitleBar = false;
			dw_tree.Dock = DockStyle.Fill;
			dw_tree.ScrollBars = DataWindowScrollBars.HorizontalOnly;
			dw_report.Parent = this.splitContainer1.Panel2;
			dw_report.Dock = DockStyle.Fill;
			dw_report.ScrollBars = DataWindowScrollBars.HorizontalOnly;
		}
		/// <summary>
		/// The upper and lower grids get their report objects here. The lower grid is correlated to
		/// the upper one through the code column.
		/// </summary>
		public override void ue_initializtion() {
			is_query_window = "dw_acc_sell_query"; //查询框名
			base.ue_initializtion();
			dw_tree.LibraryList = this.is_LibraryList;
			dw_tree.DataWindowObject = "dw_repo_sxcpxs";
			dw_report.LibraryList = this.is_LibraryList;
			dw_report.DataWindowObject = "dw_repo_sxcpxs_detail";
			dw_report.CorrelationKeyColumn = "code";
		}
		/// <summary>
		/// The sender may be a layout name as a string, which is applied to dw_tree, or a
		/// RadioButton. WinForms fires CheckedChanged for both the button being unchecked and the
		/// one being checked. The early return lets only the newly checked button act.
		/// </summary>
		public override void radio_CheckedChanged(object sender,EventArgs e) {
			string radio_text = string.Empty;
			string lsdw = string.Empty, sTemp = string.Empty, sTemp1 = string.Empty, Displayname = string.Empty, dw_modify = string.Empty, syntax = string.Empty,browserTitle ;
			bool nargs = false;
			n_dwobject dw = null;
			string mintColWidth = string.Empty;
			RadioButton rdo = null;
			if (sender != null && sender is string) { radio_text = sender as string; dw = dw_tree; } 
			else if (sender is RadioButton) {
				rdo = sender as RadioButton;
				if (!rdo.Checked) return;
				radio_text = rdo.Tag.ToString();
				browserTitle = (rdo.Parent as GroupBox).Text;
				switch (browserTitle) {
					case "原料显示方式":
						dw = dw_tree;
						break;
					case "成品显示方式":
						dw = dw_report;
						break;
				}
			}
			is_type = radio_text;
			// dw stays null when sender is a radio box whose group title is neither display-mode
			// title, so this line throws in that case; a string sender uses dw_tree, like the
			// raw-material view.
			lsdw = dw.DataWindowObject;
			// The object is loaded into the scratch grid dw_temp, and the columns are hidden
			// there, not on the visible grid.
			this.dw_temp.DataWindowObject = "";
			this.dw_temp.DataWindowObject = lsdw;
			this.dw_temp.SetRedrawOff();
			this.SetControlStyle(dw_temp, "NO");
			// Each case lists the column names to hide for that layout. Any other name leaves the
			// list empty, so only the band and type checks below apply.
			switch (radio_text) {
				case "明细":
					sTemp = "weekday,nums,comer,sum_price_zj,sum_price_tj,main_provider,sum_day,compute_14,costprice";
					break;
				case "汇总":
					sTemp = "weekday,busdate,nums,comer,acceptid,price_statu,main_provider,sum_day,compute_14,costprice,price";
					break;
				case "商品汇总":
					sTemp = "weekday,busdate,organ,depart,nums,comer,acceptid,price_statu,provider,sum_day,compute_14";
					break;
			}
			// The commas make the IndexOf test match whole names only. Searching ",price," in
			// ",costprice,price," finds the second entry, not the tail of costprice.
			sTemp = sTemp == string.Empty ? string.Empty : "," + sTemp + ",";
			// Only visible columns and computes in the detail band are examined, and the
			// row-number compute is skipped. nargs stays true only for a column that is kept.
			foreach (DataWindowColumn col in dw_temp.dwColumn) {
				if (col.Type != "column" && col.Type != "compute") continue;
				if (col.Expression == "getrow()") continue;
				if (col.Band.ToLower() != "detail") continue;
				if (col.Visible) {
					nargs = true;
					if (sTemp1 != string.Empty && sTemp1.IndexOf("," + col.ColumnName + ",") < 0) {
						Displayname = col.ColumnName + ".visible=0";
						dw_temp.Modify(Displayname);
						nargs = false;
					}
					if( sTemp.IndexOf ("," + col.ColumnName + ",")>=0 ) {
						Displayname = col.ColumnName + ".visible=0";
						dw_temp.Modify(Displayname);
						nargs = false;
					}
					// The title of each kept column is appended with a leading comma. Keeping
					// titles A and B gives ",A,B".
					mintColWidth+=nargs ? "," +col.ColTitle : string.Empty;
				}
			}
			// The date label and compute_8 are forced visible at fixed x positions, whatever the
			// layout hid.
			if (dw_temp.DataWindowObjectExists("t_date")) {
				dw_temp.Modify("t_date.visible=1");
				dw_temp.Modify("t_date.x=814");
			}
			if (dw_temp.DataWindowObjectExists("compute_8")) {
				dw_temp.Modify("compute_8.visible=1");
				dw_temp.Modify("compute_8.x=338");
			}
			// The trimmed syntax from the scratch grid is used to rebuild the target grid.
			Displayname = dw_temp.Describe("DataWindow.Syntax");
			dw.SetRedrawOff();
			dw.Create(Displayname);
			// A string sender or the raw-material group stores the list with commas around it, so
			// ",A,B" becomes ",,A,B,". The finished-goods group instead replaces the :as_groupfs
			// placeholder in the grid's SQL with the quoted list, giving ',A,B'.
			if (rdo == null || (rdo.Parent as GroupBox).Text == "原料显示方式") as_groupfs = "," + mintColWidth + ",";
			else {
				Displayname = dw.is_sql;
				Displayname = Displayname.Replace(":as_groupfs", "'" + mintColWidth + "'");
				dw.is_sql = Displayname;
			}
			// This clears the list of retrieved bills and reloads the dropdown children locally.
			// The blank row added after it keeps the grid showing one empty line until the next
			// retrieve.
			BillRetrieved = new List<string>();
			DataWindowChildLoadInfo(null, dw, "", "local", "NO", "no");
			dw.InsertRow(0);
			dw.SetRedrawOn();
		}
		/// <summary>
		/// Maps one query key to a fragment that starts with " and ". An empty key or value yields
		/// an empty string, and unknown keys go to the base.
		/// </summary>
		public override string AddCondition(string ls_item,string ls_value) {
			string ls_where=string.Empty;
			if(ls_item==string.Empty || ls_value==string.Empty) return ls_where; else {
				switch(ls_item) {
					case "startdate":
						ls_where=string.Format (" and account.busdate>='{0}' ",ls_value.Replace("'", "''"));
						break;
					case "name":
						// Prefix match on the item name, leaving out items whose nature is 生鲜成品.
						ls_where=string.Format (" and account.code in (select code from commodity where name like '{0}%' and nature<>'生鲜成品') ",ls_value.Replace("'", "''"));
						break;
					case "enddate":
						ls_where=string.Format (" and account.busdate<='{0}' ",ls_value.Replace("'", "''"));
						break;
					case "moredate":
						// Only digits and commas are kept from the picked days. Each day follows a
						// leading 0 and a comma, so "3,15" becomes "in (0,3,15)" and an empty
						// selection gives "in (0)".
						ls_where=string.Format (" and day(account.busdate) in (0{0}) ",string.Concat(Regex.Replace(ls_value.Replace ("日期:",""), "[^0-9,]", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => "," + d)));
						break;
					case "provider":
						// Values of four or more characters are used as the pattern as given;
						// shorter ones become a prefix match. "12" gives like '12%', while "1234"
						// gives like '1234'.
						ls_where=string.Format (" and account.{0} like '{1}' ",ls_item,(ls_value.Length>=4?ls_value:ls_value+"%").Replace("'", "''"));
						break;
					case "organ":
					case "depart":
					case"jyfs":
						ls_where=string.Format (" and account.{0} like '{1}%' ",ls_item,ls_value.Replace("'", "''"));
						break;
					case "price_statu":
						// A negative value adds no filter, so "-1" gives an empty string. A
						// non-numeric value makes decimal.Parse throw. The value goes into the SQL
						// without quotes.
						ls_where=decimal.Parse (ls_value)>=0m?string.Format (" and account.price_statu={0} ",ls_value):string.Empty;
						break;
					default:
						ls_where=base.AddCondition(ls_item,ls_value);
						break;
				}
				return ls_where;
			}
		}
		/// <summary>
		/// Joins one fragment per dictionary entry and skips null values and empty strings. Keys
		/// not listed here add nothing.
		/// </summary>
		public override string GetRightWhere(g.xdic dic) {
			string where = string.Empty; //如果有附加条件,则重载此函数
			foreach (System.Collections.Generic.KeyValuePair<string, object> d in dic) {
				if (d.Value == null) continue;
				if (d.Value is string && d.Value.ToString() == string.Empty) continue;
				switch (d.Key) {
					case "code":
						where += string.Format(" and (account.code='{0}' or account.client='{0}' or account.barcode='{0}') ", d.Value.ToString().Replace("'", "''"));
						break;
					case "startdate":
						where += string.Format(" and account.busdate>='{0}' ", d.Value.ToString().Replace("'", "''"));
						break;
					case "enddate":
						where += string.Format(" and account.busdate<='{0}' ", d.Value.ToString().Replace("'", "''"));
						break;
					case "busdate":
						where += string.Format(" and account.busdate='{0}' ", d.Value.ToString().Replace("'", "''"));
						break;
					case "organ":
					case "depart":
						where += string.Format(" and account.{0} like '{1}' ", d.Key, d.Value.ToString().Replace("'", "''"));
						break;
				}
			}
			return where;
		}
		/// <summary>
		/// The key may come as a plain string or inside an xdic. Any other type leaves the code
		/// empty. A code of A1 gives "(code='A1' or client='A1' or item_code='A1')".
		/// </summary>
		public override string GetDetailDataWindowFilter(n_dwobject dwDetail, object obj) {
			string where_filter = string.Empty, code = string.Empty;
			g.xdic xdb = null;
			if (obj is string) { code = obj as string; }
			else if (obj is g.xdic) {
				xdb = obj as g.xdic;
				code = xdb.GetString("code");
			}
			where_filter = string.Format("(code='{0}' or client='{0}' or item_code='{0}')", code);
			return where_filter;
		}
		/// <summary>
		/// The base runs first with redraw forced on, and only a base failure returns false. The
		/// header labels are then filled from the query values.
		/// </summary>
		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES") {
			string ls_date = string.Empty, ss_date = string.Empty, ls_corpname = string.Empty, ls_where = string.Empty, ls_organ = string.Empty, columnValue = string.Empty;
			int li_count = 0;
			string sOrganname = string.Empty, scode = string.Empty;
			if (!base.ue_retrieveend(zgpipe, as_currentid, "YES")) return false;
			if (dw_tree == null) return true;
			if (!dw_tree.IsValid) return true;
			try {
				if (as_redraw == "YES") dw_tree.SetRedrawOff();
				if (dw_tree.DataWindowObjectExists("t_date")) {
					// Either the startdate/enddate pair or the busdate1/busdate2 pair is used. A
					// missing or unparsable start falls back to a fixed early date, and a missing
					// end falls back to today.
					if (jquery.ContainsKey("startdate") && jquery.ContainsKey("enddate")) {
						if (jquery["startdate"] != null && (jquery["startdate"] is DateTime || base_function.IsDateTime(jquery.GetString("startdate")))) ls_date = jquery.GetDateTime("startdate").ToString("yyyy-MM-dd");
						else ls_date = "2000-01-01";
						if (jquery["enddate"] != null && (jquery["enddate"] is DateTime || base_function.IsDateTime(jquery.GetString("enddate")))) ss_date = jquery.GetDateTime("enddate").ToString("yyyy-MM-dd");
						else ss_date = DateTime.Now.ToString("yyyy-MM-dd");
					}
					else if (jquery.ContainsKey("busdate1") && jquery.ContainsKey("busdate2")) {
						if (jquery["busdate1"] != null && (jquery["busdate1"] is DateTime || base_function.IsDateTime(jquery.GetString("busdate1")))) ls_date = jquery.GetDateTime("busdate1").ToString("yyyy-MM-dd");
						else ls_date = "2000-01-01";
						if (jquery["busdate2"] != null && (jquery["busdate2"] is DateTime || base_function.IsDateTime(jquery.GetString("busdate2")))) ss_date = jquery.GetDateTime("busdate2").ToString("yyyy-MM-dd");
						else ss_date = DateTime.Now.ToString("yyyy-MM-dd");
					}
					else return true;
					if (ls_date != string.Empty) { ls_where = "统计日期:" + ls_date + " -- " + ss_date; }
					dw_tree.Modify("t_date.text='" + ls_where + "'");
				}
				// The store code is looked up in the query's organ dropdown. The name is shown
				// when found, the raw code otherwise, and the label is cleared when no store was
				// chosen. Any error here is swallowed so that the date label stays set.
				if (dw_tree.DataWindowObjectExists("t_organ") && dw_query.DataWindowColumnExists("organ")) {
					try {
						ls_where = string.Empty;
						columnValue = jquery.GetString("organ");
						if (columnValue != string.Empty) {
							DataWindowChild ldwc = dw_query.GetChild("organ");
							li_count = ldwc.FindRow("code='" + columnValue + "'", 1, ldwc.RowCount);
							if (li_count > 0) ls_where = ldwc.IsItemNull(li_count, "name") ? string.Empty : ldwc.GetItemString(li_count, "name");
						}
						if (ls_where == string.Empty) ls_where = columnValue;
						if (ls_where != string.Empty) dw_tree.Modify("t_organ.text='门店:" + ls_where + "'");
						else dw_tree.Modify("t_organ.text=''");
					}
					catch { }
				}
			}
			catch (Exception err) { Errmsg = err.Message; }
			finally { dw_tree.ReadOnly = "yes"; if (as_redraw == "YES") dw_tree.SetRedrawOn(); }
			return true;
		}
	}
	#endregion
	#region w_acc_jxctz
	class w_acc_jxctz : w_basic_list {
		public w_acc_jxctz ( ) { }
		/// <summary>
		/// The panel settings are applied again after the base call, so they hold whatever the base
		/// layout did to panel1.
		/// </summary>
		public override void SetFormLayout() {
			this.panel1.Parent = splitContainer1.Panel2;
			panel1.Visible = true;
			panel1.Dock = DockStyle.Top;
			base.SetFormLayout();
			this.panel1.Parent = splitContainer1.Panel2;
			panel1.Visible = true;
			panel1.Dock = DockStyle.Top;
			panel1.Visible = true;
		}
		public override void ue_initializtion() {
			base.ue_initializtion();
			this.is_query_window = "dw_acc_jxctz_query";
			dw_report.LibraryList = this.is_LibraryList;
			dw_report.DataWindowObject = "dw_repo_jxctz";
			dw_tree.DataWindowObject = "dw_datum_commodity_list";
			DataWindowClearDate = "NO";//查询条件dw_jquery不清空数据
			// When CenterID is set, the department dropdown is limited to the current organ.
			if (CenterID != string.Empty) QueryFilter = string.Format("depart:branch_id='{0}'", SYS.organ_code);
			dw_report.CorrelationKeyColumn = "code";//主子窗口中关键带出列
			dw_report.RightMenu = "复制,选择,-,升序,降序,-,查找,导出,打印,Excel导出";//datawindows弹出菜单
		}
		/// <summary>
		/// The early returns are inside the try, so the finally block still runs. On an empty grid
		/// or row 0, the label becomes "商品编号:" with nothing after it. Code 1001 with name X gives
		/// "[1001]X".
		/// </summary>
		public override void dw_tree_RowFocusChanged(object sender, dw.RowFocusChangedEventArgs e) {
			string scode = string.Empty, sname = string.Empty, sItem = string.Empty, Filter = string.Empty;
			try {
				if (!(dw_tree.RowCount > 0)) return;
				if (!(e.RowNumber > 0)) return;
				base.dw_tree_RowFocusChanged(sender, e);
				scode = dw_tree.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_tree.GetItemString(e.RowNumber, "code");
				sname = dw_tree.IsItemNull(e.RowNumber, "name") ? string.Empty : dw_tree.GetItemString(e.RowNumber, "name");
				Filter = string.Format("code='{0}'", scode);
				if (scode != string.Empty) sItem = "[" + scode + "]" + sname;
			}
			catch { }
			finally {
				dw_report.SetRedrawOff();
				dw_report.Modify("t_item.text='商品编号:" + sItem + "'");
				dw_report.SetRedrawOn();
			}
		}
		/// <summary>
		/// Full-width spaces are turned into normal spaces and then trimmed, so a value of only
		/// such spaces counts as empty. Keys are compared in lower case.
		/// </summary>
		public override string AddCondition(string ls_item, string ls_value) {
			string ls_where = string.Empty;
			string ss_value = string.Empty;
			ls_value = ls_value.Replace ("　"," ").Trim ();
			if (ls_item == string.Empty || ls_value == string.Empty) return ls_where; else {
				switch (ls_item.ToLower()) {
					case "acceptid":
					case "operator":
						// A non-empty blank string makes these keys add no condition here while
						// still marking them as handled: the grid's lines have no such column. The
						// dates, store and department go to the base, on the lines' busdate,
						// organ and depart.
						ls_where = "  ";
						break;
					default:
						ls_where = base.AddCondition(ls_item, ls_value);
						break;
				}
			}
			return ls_where;
		}
		/// <summary>
		/// dw_tree is keyed by code. Another grid uses is_keycolumn only when it has that column;
		/// otherwise the key is empty.
		/// </summary>
		public override string GetDetailDataColumn(n_dwobject dwDetail) {
			string key_column = string.Empty; //默认表头的关键列为is_keycolumn属性, 如果不是, 请重载此方法.
			switch (dwDetail.Name) {
				case "dw_tree":
					key_column = "code";
					break;
				default:
					if (dwDetail.DataWindowColumnExists(is_keycolumn)) key_column = is_keycolumn;
					break;
			}
			return key_column;
		}
		/// <summary>
		/// Opens the bill through the "显示票据" menu action. This happens only when the current row is
		/// in range and has a non-empty billid.
		/// </summary>
		public override void dw_report_DoubleClick(object sender, EventArgs e) {
			string sbillid = string.Empty;
			if(dw_report.il_CurrentRow>0&&dw_report.il_CurrentRow<=dw_report.RowCount) sbillid=dw_report.IsItemNull(dw_report.il_CurrentRow,"billid")?string.Empty:dw_report.GetItemString(dw_report.il_CurrentRow,"billid");
			if(sbillid==string.Empty) return;
			RightMenuClicked("显示票据",e);
		}
		/// <summary>
		/// uf_pur with "P" must succeed. When it fails, any text it returned is shown as a warning.
		/// The report rows are copied to dw_print as JSON and saved as a PSR file, named with a
		/// timestamp down to the millisecond. The preview dialog loads that file as its object, and
		/// the file is deleted after the dialog closes.
		/// </summary>
		public override bool ue_print() {
			bool lb_RtnValue = false;
			string ls_File=string.Empty ;
			string line_name=string .Empty;
			lb_RtnValue=uf_pur ("P", ref line_name);
			if(!lb_RtnValue) {
				if (line_name != string.Empty) MessageBox.Show(line_name, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			string sPath = Jalmevik.NoName.ApplicationPath + "\\RepoPrint\\";
			// These checks run before the print folder is created. Without a valid dw_main,
			// nothing is written.
			if (dw_main == null) return false;
			if (!dw_main.IsValid) return false;
			if (!System.IO.Directory.Exists(sPath)) System.IO.Directory.CreateDirectory(sPath);
			ls_File = string.Format(Jalmevik.NoName.ApplicationPath + "\\RepoPrint\\{0}.psr", System.DateTime.Now.ToString("yyyyMMddHHmmssfff"));
			dw_print.SetRedrawOff();
			dw_print.DataWindowObject = "dw_repo_jxctz";
			dw_print.Reset();
			var lstData = dw_report.ExportJson(1, dw_report.RowCount, "", "");
			dw_print.ImportJson(lstData);
			dw_print.SetRedrawOn();
			dw_print.SaveAs(ls_File, FileSaveAsType.PSReport);
			dw_report.SaveAs(ls_File, FileSaveAsType.PSReport);
			w_basic_print w = new w_basic_print ();
			w.PrintingSettings=this.PrintingSettings;
			w.system_dws=system_dws;
			w.dw_preview.SetRedrawOff();
			w.Tag = ls_File;
			w.dw_preview.DataWindowObject = ls_File;
			w.dw_preview.SetRedrawOn();
			w.ShowDialog();
			System.IO.File.Delete (ls_File);
			return true;
		}
		/// <summary>
		/// The Excel export covers the lower grid.
		/// </summary>
		public override bool ue_savexls() {
			return ue_savexls(dw_report, null, "");
		}
	}
	#endregion
	/// <summary>
	/// A sales window whose default query mode is per-item summary.
	/// </summary>
	public class w_acc_sale : w_acc_sell {
		public w_acc_sale() {
			is_type = "商品汇总";
			DataWindowClearDate = "NO";
		}
		public override void ue_initializtion() {
			base.ue_initializtion();
			// The default layout is applied by passing its name as a string sender.
			radio_CheckedChanged(is_type, null);
			string sTemp=string .Empty,sTemp1 = string.Empty, Displayname = string.Empty;
			// Only when the module file name is shopex and the corporation id matches does this
			// hide the cost, tax, price and stock columns on the report. The dropdowns are then
			// reloaded and a blank row is added.
			if (Jalmevik.NoName.ModuleFileName.ToLower() == "shopex" && SYS.corpid == "501684") {
				dw_4.Visible = false;
				if (SYS.corpid == "501684") {
					sTemp = "sum_cost,incometax,ws_cost,cost_sj,saletax,ws_price,price_sj,sum_disc,date_6,date_1,date_2,date_5,price_statu,sum_price_zj,sum_price_tj,stock_amou,stock_cost,stock_price,costprice,price,memprice";
					// The commas make the IndexOf test below match whole column names.
					sTemp = sTemp == string.Empty ? string.Empty : "," + sTemp + ",";
					foreach (DataWindowColumn col in dw_report.dwColumn) {
						if (col.Visible) {
							if( sTemp.IndexOf ("," + col.ColumnName + ",")>=0 ) {
								Displayname = col.ColumnName + ".visible=0";
								dw_report.Modify(Displayname);
							}
						}
					}
					DataWindowChildLoadInfo("local");
					dw_report.InsertRow(0);
					dw_report.SetRedrawOn();
				}
			}
		}
		protected override void SetOperatorMenu() { 
			base.SetOperatorMenu();
			// Adds a 收银明细 entry, after a separator, to the report's extended right-click menu.
			dw_report.RightExtMenu += ",-,收银明细,";
		}
		/// <summary>
		/// Adds a date group in which both dates default to yesterday and have dropdown calendars.
		/// Beside it sits a query-mode group of eleven options, with 商品汇总 selected.
		/// </summary>
		public override void SetFormLayout() {
			base.SetFormLayout();
			GroupBox gbox1 = CreateQuickGroupBox("gbox22");
			panel1.Controls.Add(gbox1);
			gbox1.Location = new System.Drawing.Point(QuickBox.Right + 10, (panel1.Height - gbox1.Height) / 2);
			gbox1.Text = "查询日期";
			dw_quick.DataWindowObject = "dw_busdate";
			dw_quick.InsertRow(0);
			dw_quick.SetItemDate(1, "startdate", DateTime.Today.AddDays(-1));
			dw_quick.SetItemDate(1, "enddate", DateTime.Today.AddDays(-1));
			dw_quick.Modify("startdate.editmask.ddcalendar='yes'");
			dw_quick.Modify("enddate.editmask.ddcalendar='yes'");
			GroupBox gbox2 = CreateHRedioBox("明细,汇总,商品汇总,供应商汇总,门店汇总,部门汇总,门店每日,商场每日,商品每日,纳税方式,门店每月", "商品汇总", 5, "");
			panel1.Controls.Add(gbox2);
			gbox2.Location = new System.Drawing.Point(gbox1.Right + 10, (panel1.Height - gbox2.Height) / 2);
			gbox2.Text = "查询方式";
		}
	}
}
