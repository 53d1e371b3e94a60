/*
 * Maintains commodity records. dw_1 holds the commodity form, dw_2 its extra barcodes, dw_3
 * supplier prices and dw_4 the 整件 or assembled child records, which the base class retrieves per
 * selected commodity through the detail hooks overridden here. Typing a main barcode validates it
 * and may start a background request whose results land in CommodityList; entering the code
 * afterwards copies a matching entry into the form, so the barcode must come first for the prefill
 * to work. Moving through the list fetches a page address on a worker thread and shows it in an
 * embedded browser. Picked picture files collect in pList, keyed by code and file MD5.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Runtime.InteropServices;

using g;
using static Jalmevik.Forest.Tiger.Program;

namespace Jalmevik.Forest.Tiger {
	/// <summary>
	/// 商品资料
	/// </summary>
	class w_datum_commodity_single : w_basic_zgdatum {
		#region "自定义函数"
		/// <summary>
		/// Written by both background requests inside lock(CommodityList) and read when the code
		/// column changes, matched on "barcode" against the row's main barcode.
		/// </summary>
		private List<xdic> CommodityList = new List<xdic>();	// 已经下载的商品资料
		/// <summary>
		/// Stays null until the first list row change builds it, so every use elsewhere checks for
		/// null first.
		/// </summary>
		protected CefWebBrowser webBrowser1 = null;
		/// <summary>
		/// One entry per picked picture file, keyed by commodity code plus the file's MD5 in "kd";
		/// a file with the same code and hash is not added a second time.
		/// </summary>
		public List<xdic> pList = new List<xdic>();			// 已经本地化的图片
		#endregion
		
		public w_datum_commodity_single() {
			ControlList += ",dw_4,";
			// Window options kept under this class's appconfig entry; GetWindowConfig later reads
			// "sort_mj" and "GetCouldCommodityInfo" from here. Each "value" holds two choices
			// split by "/", each a caption and a value split by a tab, and the defaults are NO and
			// YES.
			List<xdic> ls_cfg = new List<xdic>{
				new xdic("code","sort_mj","title","类别选项","type","checkbox","text","类别必须最末级","value","类别必须末级\tYES/类别必须末级\tNO","default","NO","tips",""),
				new xdic("code","GetCouldCommodityInfo","title","从素材库获取资料","type","checkbox"
					,"text","从素材库获取资料","value","从素材库获取资料\tYES/从素材库获取资料\tNO","default","YES","tips",""),
				new xdic("code","remark","title","备注","type","text","value","","default",""),
			};
			(appconfig[ClassName] as xdic)["ApplicationConfig"] = ls_cfg;
			(appconfig[ClassName] as xdic)["jyfs"] = "经销,代销";

			// Only this handler adds a context menu to dw_2, and it does so only for the barcode
			// column.
			dw_2.MouseUp += new MouseEventHandler(this.dw_2_MouseUp);
		}

		/// <summary>
		/// Adds the picture entry to the base menu; RightMenuClicked picks it out by its title
		/// text, not by its name.
		/// </summary>
		public override List<xdic> CreateMenuList(string as_menu) {
			List<xdic> dwlist = null;

			dwlist = base.CreateMenuList(as_menu);
			xdic d1 = new xdic("name","m_movetoacc","title","添加商品图片");
			dwlist.Add(d1);

			return dwlist;
		}

		private void dw_2_MouseUp(object sender, MouseEventArgs e) {
			string ls_obj = string.Empty;

			if(e.Button != MouseButtons.Right) return;
			ls_obj = dw_2.ObjectUnderMouse.Gob.Name;
			// A right click anywhere else in dw_2 does nothing here.
			if(ls_obj != "barcode") return;
			
			dw_2.CreateRightMenu("复制,删除");
		}

		public override void ue_initializtion() {
			string ls_sql = string.Empty;

			base.ue_initializtion();
			
			// The bill code doubles as the system-config key read in SetMainDataWindow and as the
			// series passed to GetServerBillid when dw_4 rows get new ids.
			is_bill_code = "08";
			DSTable = "commodity";
			FathTable = "commodity";
			DetailTable = "comm_barcode";
			// One corpid value gets its own query window; every other company uses the standard
			// one.
			is_query_window = (SYS.corpid == "502179" ? "dw_datum_commodity_costume_query" : "dw_datum_commodity_query");
			// A DataWindow object set before this point is kept, so a derived window can supply
			// its own form.
			if(dw_1.DataWindowObject == string.Empty) dw_1.DataWindowObject = "dw_datum_commodity_single";
			dw_2.DataWindowObject = "dw_datum_comm_barcode";
			dw_3.DataWindowObject = "dw_datum_provider_price";
			if(CenterID != string.Empty) {
				// With a CenterID, supplier prices are limited to ids that have a 正常 contract for
				// this organ_code.
				dw_3.is_sql = base_function.gf_add_where(dw_3.is_sql,string.Format(" and provider_price.id in (select id from contract_organ where contract_organ.organ='{0}' and contract_organ.state='正常') ",SYS.organ_code));
			}

			dw_tree.DataWindowObject =  "dw_datum_commodity_list";
			
			dw_1.is_LastColumn = "state";
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "barcode";
			dw_2.is_Primary = "barcode";
			// A blank or null barcode marks an empty row; the main_barcode handler uses the same
			// test to reuse such a row before inserting one.
			dw_2.is_FindStr = "(isnull(barcode) or barcode='')";

			if(SYS.nature == "9") {
				ls_sql = dw_3.is_sql;
				// Replace only works while dw_3's SQL contains this exact subquery text; otherwise
				// the query is left as it was.
				ls_sql = ls_sql.Replace("p1.organ=(select message from system_config where code='MS')","p1.organ='" + SYS.organ + "'");
				dw_3.is_sql = ls_sql;
			}
		}
		public override void SetFormLayout() {
			Panel p1;

			base.SetFormLayout();

			// dw_2 and dw_3 get fixed sizes and positions first; the branch below re-docks dw_2
			// for most windows.
			dw_2.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
			dw_2.Visible = true;
			dw_2.BringToFront();
			dw_2.Width = 240;
			dw_2.Height = 140;
			dw_2.Location = new Point(372,280);

			dw_3.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
			dw_3.Visible = true;
			dw_3.BringToFront();
			dw_3.Height = 120;
			dw_3.Location = new Point(dw_1.Left + 16,305);
			dw_3.Width = dw_2.Left - dw_3.Left - 10;

			dw_commodity_list.Visible = false;

			splitContainer1.SplitterDistance = 200;

			// The listed window classes keep this plain layout with no 整件 grid; all others get
			// dw_4 and a taller form.
			if(ClassName != "w_datum_commodity_piece" && ClassName != "w_datum_commodity_bind" && ClassName != "w_datum_commodity_freshgoods"
				&& ClassName != "w_datum_commodity_bulkcarin" && ClassName != "w_datum_commodity_single_tab" && ClassName != "w_datum_commodity_form"
				&& ClassName != "w_datum_commodity_product") {
				dw_1.Height += 80;
				dw_2.Dock = DockStyle.Left; // the barcodes under the form on the left, the 整件 grid beside them above the supplier prices, which the base docks at the bottom
				dw_4.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
				dw_4.Visible = true;
				dw_4.BringToFront();
				dw_4.Height = 120;
				dw_4.LibraryList = is_LibraryList;
				dw_4.DataWindowObject = "dw_datum_commodity_chi";
				dw_4.Dock = DockStyle.Fill;
				dw_4.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.Raised;
				dw_4.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Vertical;

				// Registering dw_4 as a detail lets the base retrieve and save it with the current
				// commodity, keyed by GetDetailRetrieveColumn.
				dw_chi.Add(dw_4);
				// Card and costume windows show the grid without the add button.
				if(ClassName != "w_datum_commodity_card" && ClassName != "w_datum_commodity_costume") {
					Button b1 = new Button();
					b1.Parent = dw_4.Parent;
					b1.BringToFront();
					b1.Visible = true;
					// The bulkcargo window's longer caption is why its button is 110 wide instead
					// of 80.
					b1.Text = (ClassName == "w_datum_commodity_bulkcargo" ? "添加成品/整件资料" : "添加整件资料");
					b1.Font = new Font("宋体",8,FontStyle.Regular);
					b1.Width = (ClassName == "w_datum_commodity_bulkcargo" ? 110 : 80);
					b1.Height = 20;
					// Placed at the parent's right edge, level with the top of the grid.
					b1.Location = new Point(b1.Parent.Width - b1.Width,dw_4.Top);
					b1.Anchor = AnchorStyles.Top | AnchorStyles.Right; // at the grid's right end as the sheet grows
					dw_4.Padding = new Padding(0,b1.Height,0,0); // the grid's rows start below the button
					b1.Click += new EventHandler(this.butx_Click);
				}

				// Child ids are limited to ai_masklen characters, the same limit SetMainDataWindow
				// puts on the commodity code.
				dw_4.Modify("id.edit.limit=" + ai_masklen);
			}

			// Records in state 删除 never reach the form.
			dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql," and commodity.state<>'删除' ");

			// The button captions match cases in RightMenuClicked, which reads the Text of a
			// Button sender.
			p1 = CreateQuickMenuPanel("删除商品图片,保存图片到服务器",false,"");
			panel1.Controls.Add(p1);
			p1.BringToFront();
			p1.Dock = DockStyle.Right;

		}
		
		#region "其它的事件"
		/// <summary>
		/// A double-click on the sort column opens a tree chooser for the category; a double-click
		/// elsewhere keeps the normal clipboard behaviour.
		/// </summary>
		public override void dw_1_DoubleClick(object sender,EventArgs e) {
			string ls_desc = string.Empty;
			string ls_sort = string.Empty;
			int li_sortlevel = 0;
			string ls_dwo = dw_1.CurrentObject;
			if(ls_dwo.ToUpper() == "DATAWINDOW")
				return;
			if(ls_dwo.ToLower() == "sort_t" || ls_dwo.ToLower() == "sort") {
				// No chooser while the record is verified, while the form is read-only, or when
				// the sort column's tab order is not a number from 1 to 999, meaning it cannot be
				// edited.
				if(ib_verify) return;
				ls_desc = dw_1.Describe("DataWindow.Readonly").ToLower();
				if(ls_desc == "yes") return;
				ls_desc = dw_1.Describe("sort.tabsequence");
				if(!base_function.IsNumber(ls_desc)) return;
				try{li_sortlevel = int.Parse(ls_desc);}catch{return;}
				if(li_sortlevel <= 0 || li_sortlevel > 999) return;
				// Turned off so this double-click does not also run the clipboard action; the else
				// branch turns it back on.
				dw_1.OnDoubleClickClipboard = false;
				ls_sort = dw_1.IsItemNull(dw_1.il_CurrentRow,"sort") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"sort");
				System.Runtime.Remoting.ObjectHandle lobj1 = null;
				try {
					// The chooser is created by type name at run time, so a missing type shows the
					// in-development message instead of throwing.
					lobj1 = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_sort_tree_choose");
				}
				catch(TypeLoadException) {
					MsgBox.ShowWarning("请稍待，此功能(" + WindowName + ")正在开发中。。。");
					return;
				}
				object lobj2 = lobj1.Unwrap();
				(lobj2 as Form).Tag = ls_sort;
				DialogResult ls_result = (lobj2 as Form).ShowDialog();
				if(ls_result != DialogResult.OK) return;
				object lobj3 = (lobj2 as Form).Tag;
				if(lobj3 is xdic) {
					ls_sort = ForestJson.GetItem(lobj3 as xdic,"code");
					// An empty code leaves the sort as it was; otherwise it is stored and save is
					// enabled.
					if(ls_sort != string.Empty) {
						dw_1.SetItemString(dw_1.il_CurrentRow,"sort",ls_sort);
						SetMenuEnabled("m_save");
					}
				}
			} else {
				dw_1.OnDoubleClickClipboard = true;
			}
		}
		
		public override void SetMainDataWindow() {
			string ls_desc = string.Empty;
			
			// The base rebuilds dw_chi, so the details added earlier are copied first and added
			// back afterwards, skipping any the base already put in.
			List<n_dwobject> ll_chi = new List<n_dwobject>(dw_chi); // the details named in SetFormLayout / ue_initializtion stay
			base.SetMainDataWindow();
			dw_chi.AddRange(ll_chi.Where(dw => !dw_chi.Contains(dw)));
			ls_desc = Program.GetSystemConfig(is_bill_code, "message","");
			// Only a config message of 3 or 4 characters sets the mask length, for example "0001"
			// gives 4; any other length keeps the current ai_masklen.
			if(ls_desc.Length > 2 && ls_desc.Length < 5)
				ai_masklen = ls_desc.Length;
			dw_1.Modify("code.edit.limit=" + ai_masklen);
		}
			
		public override bool ue_addtive() {
			string ls_msg = string.Empty;
			bool lb_auth = false;
			int li_row = 0;

			// uf_pur("A") checks the add permission; its message is shown only when it is not
			// empty.
			lb_auth = uf_pur("A",ref ls_msg);
			if(!lb_auth) {
				if(ls_msg != string.Empty)
					MessageBox.Show(ls_msg,"提示",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return false;
			}

			dw_1.SetRedrawOff();

			// An existing empty row (dw_1.is_FindStr) is reused; only when there is none is a row
			// appended.
			li_row = dw_1.FindRow(dw_1.is_FindStr,1,dw_1.RowCount);
			if(li_row == 0) li_row = dw_1.InsertRow(0);
			
			dw_1.ScrollToRow(li_row);
			// Forcing New status makes a reused row count as a new record on save and in
			// GetReadOnly.
			dw_1.SetRowStatus(li_row,Sybase.DataWindow.DataBuffer.Primary,Sybase.DataWindow.RowStatus.New);
			if(dw_1.DataWindowColumnExists("recdate")) dw_1.SetItem(li_row,"recdate",DateTime.Now);	// 建档日期, as the base's new record has it
			RetrieveDetail(string.Empty);	// the new record starts with empty details, as one chosen in the list gets its own
			dw_1.ReadOnly = "NO";
			// Every registered control is unlocked so the new record's details can be typed
			// straight away.
			foreach(n_dwobject o_dw in dwctrls) {
				if(o_dw == null) continue;
				if(!o_dw.IsValid) continue;
				o_dw.SetRedrawOff();
				o_dw.Modify("datawindow.Readonly='no'");
				o_dw.SetRedrawOn();
			}

			dw_1.Focus();
			// Focus goes to main_barcode when that column is visible ("1"), otherwise to code,
			// because the barcode has to be entered before the code to get catalog prefill.
			if(dw_1.DataWindowColumnExists("main_barcode")) {
				if(dw_1.Describe("main_barcode.visible") == "1") {
					dw_1.SetColumn("main_barcode");
				} else {
					if(dw_1.DataWindowColumnExists("code"))
						dw_1.SetColumn("code");
				}
			} else if(dw_1.DataWindowColumnExists("code")) {
				dw_1.SetColumn("code");
			}
			dw_1.Modify("datawindow.Readonly='no'");
			dw_1.SetRedrawOn();
			dw_1.Focus();

			return true;
		}
		
		public override void dw_1_ItemChanged(object sender,Sybase.DataWindow.ItemChangedEventArgs e) {
			double ldb_price = 0;
			double ldb_costprice = 0;
			string ls_code = string.Empty;
			string ls_barcode = string.Empty;
			string ls_string = string.Empty;
			double ldb_ratio = 0;
			string ls_name = string.Empty;
			string ls_spec = string.Empty;
			string ls_unit = string.Empty;
			string ls_mark = string.Empty;
			string ls_sort = string.Empty;
			string ls_provider = string.Empty;
			string ls_producer = string.Empty;
			string ls_grade = string.Empty;
			string ls_nature = string.Empty;
			string ls_message = string.Empty;
			string ls_message1 = string.Empty;
			string ls_chkbarcode = string.Empty;
			int li_row = 0;
			int li_row1 = 0;
			int li_keepday = 0;
			string ls_value = string.Empty;
			string ls_result = string.Empty;
			Sybase.DataWindow.DataWindowChild ldwc_1 = null;

			// 输入的内容不能包含单引号及双引号
			if(e.Data.IndexOf("'") >= 0 || e.Data.IndexOf("\"") >= 0) {
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				MsgBox.ShowError("输入的内容不能包含双引号及单引号,请用其它符号代替!");
				return;
			}
			switch(e.ColumnName) {
				case "main_barcode":
					ls_barcode = e.Data;
					// Looks for the barcode first among dw_2's visible rows.
					li_row = dw_2.FindRow(string.Format("barcode='{0}'",ls_barcode),1,dw_2.RowCount);
					if(li_row == 0) {
						// Then in the filtered buffer, where a hit sets li_row to 1.
						for(li_row1 = 1;li_row1 <= dw_2.FilteredCount;li_row1++) {
							ls_string = dw_2.IsItemNull(li_row1,"barcode",Sybase.DataWindow.DataBuffer.Filtered,false) ? string.Empty : dw_2.GetItemString(li_row1,"barcode",Sybase.DataWindow.DataBuffer.Filtered,false);
							if(ls_string == ls_barcode) {
								li_row++;
								break;
							}
						}
					}
					if(li_row == 0) {
						// Last, the database: comm_barcode rows with the same barcode in this
						// company under another code; the count becomes li_row, so any positive
						// count rejects.
						ls_message = string.Format("select count(*) from comm_barcode where corpid='{0}' and barcode='{1}' and code<>'{2}'",SYS.corpid,e.Data.Replace("\\","\\\\").Replace("'","''"),ls_code.Replace("\\","\\\\").Replace("'","''"));
						ls_result = Jalmevik.PubFunction.GetSQLResult(ls_message);
						// 去除回车符
						ls_result = ls_result.Replace("\r\n","").Replace("\n","");
						li_row = int.Parse(ls_result);
					}
					if(li_row > 0) {
						MessageBox.Show("条码已经存在!","提示",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					ls_chkbarcode = Program.GetSystemConfig("CHK_BARCODE", "status", "");
					// An 8- or 13-digit number is compared with base_function.GetBarcode's result
					// for the same digits, and a difference makes it non-conforming; any other
					// length or a non-numeric value is treated as non-conforming too.
					if((ls_barcode.Length == 8 || ls_barcode.Length == 13) && base_function.IsNumber(ls_barcode)) {
						ls_result = base_function.GetBarcode(ls_barcode);
						if(ls_barcode != ls_result) {
							// CHK_BARCODE status "1" refuses such a barcode outright; any other
							// status asks, with Yes as the default button.
							switch(ls_chkbarcode) {
								case "1":
									MsgBox.ShowError("条码不符合国际条码规范，不允许建档!");
									e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
									return;
								default:
									if(MessageBox.Show("条码不符合国际条码规范，是否继续？","提示",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1)
										!= DialogResult.Yes) {
										e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
										return;
									}
									break;
							}
						}
					} else {
						switch(ls_chkbarcode) {
							case "1":
								MsgBox.ShowError("条码不符合国际条码规范，不允许建档!");
								e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
								return;
							default:
								if(MessageBox.Show("条码不符合国际条码规范，是否继续？","提示",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1)
									!= DialogResult.Yes) {
									e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
									return;
								}
								break;
						}
					}
					dw_1.SetItemString(e.RowNumber,"corpid",SYS.corpid);
					// The main barcode is also written to an empty dw_2 row, or a new one, so it
					// is saved with the other barcodes.
					li_row = dw_2.FindRow("isnull(barcode) or barcode=''",1,dw_2.RowCount);
					if(li_row <= 0) li_row = dw_2.InsertRow(0);
					dw_2.SetItemString(li_row,"barcode",ls_barcode);
					dw_2.SetItemString(li_row,"corpid",SYS.corpid);
					// 抓取从素材库获取资料
					if(GetWindowConfig("","GetCouldCommodityInfo","message","").ToUpper() != "NO") {
						System.Threading.Thread td1 = new System.Threading.Thread(delegate(object obj1){
							string ls_url = ServerInfo.CatalogHost + "/v4_1/lion/GetCommodityInfo";
							try{
								string ls_app = Program.GetSystemConfig("AppSecrect","message","");
								// Barcodes under 8 characters never trigger the request.
								if((obj1 as string).Length < 8) return;
								xdic ls_json = new xdic();
								ls_json["corpid"] = SYS.corpid;
								ls_json["organ_code"] = SYS.organ_code;
								ls_json["barcode"] = new string[]{obj1 as string};
								// The request is signed with the AppSecrect config value before it
								// is posted.
								ForestJson.GenerateSign(ls_json,ls_app);
								
								ls_result = n_httpobject.GetWebMethodResult(ls_url,"POST",null,g.xjson.to_string(ls_json));
								ls_json = g.xjson.to_object(ls_result) as xdic;
								// Anything but ReturnCode OK leaves CommodityList unchanged; every
								// entry of CommodityList in the reply is added under the lock.
								if(ls_json.GetString("ReturnCode") != "OK") return;
								object[] ls_data = ls_json["CommodityList"] as object[];
								lock(CommodityList) {
									foreach(xdic ldic in ls_data) {
										 CommodityList.Add(ldic);
									}
								}
							}
							catch{}
						});
						// A background thread does not keep the process alive when the window
						// closes.
						td1.IsBackground = true;
						td1.Start(ls_barcode);
					}
					break;
				case "code":
					// Codes with fewer than two non-space characters are refused and focus stays
					// on code.
					if(e.Data.Trim().Length < 2) {
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						dw_1.SetColumn("code");
						return;
					}
					base.dw_1_ItemChanged(sender,e);
					// AcceptText commits the typed code so it can be read back and copied into the
					// detail rows below.
					if(!dw_1.AcceptText()) {
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						dw_1.SetColumn("code");
						return;
					}
					ls_code = dw_1.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_1.GetItemString(e.RowNumber,"code");
					ls_barcode = dw_1.IsItemNull(e.RowNumber,"main_barcode") ? string.Empty : dw_1.GetItemString(e.RowNumber,"main_barcode");
					
					// Walking from the last row keeps DeleteRow from shifting rows not yet
					// visited; blank barcode rows are removed and rows without a code take the new
					// one.
					li_row1 = dw_2.RowCount;
					while(li_row1 > 0) {
						ls_barcode = dw_2.IsItemNull(li_row1,"barcode") ? string.Empty : dw_2.GetItemString(li_row1,"barcode");
						if(ls_barcode == string.Empty) {
							dw_2.DeleteRow(li_row1);
							li_row1--;
							continue;
						}
						ls_string = dw_2.IsItemNull(li_row1,"code") ? string.Empty : dw_2.GetItemString(li_row1,"code");
						if(ls_string == string.Empty) {
							dw_2.SetItemString(li_row1,"code",ls_code);
							dw_2.SetItemString(li_row1,"corpid",SYS.corpid);
						}
						li_row1--;
					}
					#region "抓取商品资料"
					// Takes the first catalog entry whose barcode equals the form's main barcode.
					xdic ldic1 = (from row in CommodityList where row.GetString("barcode") == ls_barcode select row).FirstOrDefault();
					if(ldic1 != null && ls_barcode != string.Empty) {
						// These keys are dropped so the company, code, state, supplier and audit
						// values already on the form are not overwritten by catalog data.
						ldic1.Remove("corpid");
						ldic1.Remove("code");
						ldic1.Remove("nature");
						ldic1.Remove("provider");
						ldic1.Remove("ifstock");
						ldic1.Remove("recdate");
						ldic1.Remove("operator");
						ldic1.Remove("ifsale");
						ldic1.Remove("moditime");
						ldic1.Remove("state");
						ldic1.Remove("style");
						ls_value = "";
						// 按素材库的类别名称匹配本地类别
						ldwc_1 = dw_1.GetChild("sort");
						// Category match is by name ending with the catalog's sortname, then its
						// TopSortName; "~" and "'" are escaped for the DataWindow expression, and
						// no match leaves sort empty.
						li_row1 = ldwc_1.FindRow("(name like '%" + ldic1.GetString("sortname").Replace("~","~~").Replace("'","~'") + "')",1,ldwc_1.RowCount);
						if(li_row1 <= 0) {
							li_row1 = ldwc_1.FindRow("(name like '%" + ldic1.GetString("TopSortName").Replace("~","~~").Replace("'","~'") + "')",1,ldwc_1.RowCount);
						}
						if(li_row1>0) ls_value = ldwc_1.IsItemNull(li_row1,"code") ? string.Empty : ldwc_1.GetItemString(li_row1,"code");
						ldic1["sort"] = ls_value;
						dw_1.UpdateFromJson(ldic1,"main_barcode","","main_barcode", e.RowNumber, e.RowNumber);

					}
					#endregion
					else if(e.RowNumber > 1) {
						li_row1 = e.RowNumber - 1;
						ls_name = dw_1.IsItemNull(li_row1,"name") ? string.Empty : dw_1.GetItemString(li_row1,"name");
						ls_spec = dw_1.IsItemNull(li_row1,"spec") ? string.Empty : dw_1.GetItemString(li_row1,"spec");
						ls_sort = dw_1.IsItemNull(li_row1,"sort") ? string.Empty : dw_1.GetItemString(li_row1,"sort");
						ls_provider = dw_1.IsItemNull(li_row1,"provider") ? string.Empty : dw_1.GetItemString(li_row1,"provider");
						ls_producer = dw_1.IsItemNull(li_row1,"producer") ? string.Empty : dw_1.GetItemString(li_row1,"producer");
						ls_grade = dw_1.IsItemNull(li_row1,"grade") ? string.Empty : dw_1.GetItemString(li_row1,"grade");
						li_keepday = dw_1.IsItemNull(li_row1,"keepday") ? 0 : (int)dw_1.GetItemDouble(li_row1,"keepday");
						ls_mark = dw_1.IsItemNull(li_row1,"mark") ? string.Empty : dw_1.GetItemString(li_row1,"mark");
						ls_unit = dw_1.IsItemNull(li_row1,"unit") ? string.Empty : dw_1.GetItemString(li_row1,"unit");
						ls_nature = dw_1.IsItemNull(li_row1,"nature") ? string.Empty : dw_1.GetItemString(li_row1,"nature");
						dw_1.SetItemString(e.RowNumber,"name",ls_name);
						dw_1.SetItemString(e.RowNumber,"spec",ls_spec);
						dw_1.SetItemString(e.RowNumber,"sort",ls_sort);
						dw_1.SetItemString(e.RowNumber,"provider",ls_provider);
						dw_1.SetItemString(e.RowNumber,"producer",ls_producer);
						dw_1.SetItemString(e.RowNumber,"grade",ls_grade);
						dw_1.SetItemDouble(e.RowNumber,"keepday",li_keepday);
						dw_1.SetItemString(e.RowNumber,"mark",ls_mark);
						dw_1.SetItemString(e.RowNumber,"unit",ls_unit);
						
						ls_unit = ls_unit.Trim().ToLower();
						// Units kg, 千克, 公斤 and 米 set jjfs 0; every other unit sets 1.
						if(ls_unit == "kg" || ls_unit == "千克" || ls_unit == "公斤" || ls_unit == "米")
							dw_1.SetItemDouble(e.RowNumber,"jjfs",0);
						else
							dw_1.SetItemDouble(e.RowNumber,"jjfs",1);
							
					}
					dw_1.SetItemString(e.RowNumber,"operator",op_name);
					break;
				case "name":
					ls_code = dw_1.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_1.GetItemString(e.RowNumber,"code");
					if(ls_code == string.Empty) return;
					if(e.Data.IndexOf("'") >= 0 || e.Data.IndexOf("\"") >= 0) {
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						MsgBox.ShowError("商品名称不能包含双引号及单引号,请用其它符号代替!");
						return;
					}
					ls_string = string.Format("select count(*) from commodity where name='{1}' and code<>'{0}' and commodity.state<>'删除'",ls_code.Replace("\\","\\\\").Replace("'","''"),e.Data.Replace("\\","\\\\").Replace("'","''"));
					ls_result = Jalmevik.PubFunction.GetSQLResult(ls_string);
					// Any count other than zero for another non-deleted commodity with this name
					// asks; No is the default and anything but Yes refuses the name.
					if(!ls_result.StartsWith("0")) {
						if(MessageBox.Show("系统已经存在一个相同名称的商品资料,是否继续?","提示",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)!= DialogResult.Yes) {
							e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
							return;
						}
					}
					break;
				case "price":
					ldb_costprice = dw_1.IsItemNull(e.RowNumber,"costprice") ? 0 : dw_1.GetItemDouble(e.RowNumber,"costprice");
					double.TryParse(e.Data,out ldb_price);
					// A 0.02 tolerance applies: with cost 10, a price of 9.99 passes, 9.97 asks
					// for confirmation.
					if(ldb_price < ldb_costprice - 0.02) {
						if(MessageBox.Show("商品售价低于进价,是否继续?","提示",MessageBoxButtons.YesNo,MessageBoxIcon.Question)!= DialogResult.Yes) {
							e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
							return;
						}
					}
					// If the price cannot be committed, memprice and the ratios stay as they were.
					if(!dw_1.AcceptText()) return;
					dw_1.SetItemDouble(e.RowNumber,"memprice",ldb_price);
					ldb_costprice = dw_1.IsItemNull(e.RowNumber,"costprice") ? 0 : dw_1.GetItemDouble(e.RowNumber,"costprice");
					if(ldb_costprice > 0) {
						// rash_sj is markup on cost, rash is margin on price: cost 8 and price 10
						// give rash_sj 25 and rash 20.
						ldb_ratio = Math.Round((ldb_price - ldb_costprice)/ldb_costprice * 100,0);
						dw_1.SetItemDouble(e.RowNumber,"rash_sj",ldb_ratio);
						if(ldb_price > 0) {
							ldb_ratio = Math.Round((ldb_price - ldb_costprice)/ldb_price * 100,0);
							dw_1.SetItemDouble(e.RowNumber,"rash",ldb_ratio);
						}
					}
					break;
				case "unit":
					ls_unit = e.Data.Trim().ToLower();
					// Only kg, 千克 and 公斤 change jjfs here, to 0; other units leave it alone.
					if(ls_unit == "kg" || ls_unit == "千克" || ls_unit == "公斤")
						dw_1.SetItemDouble(e.RowNumber,"jjfs",0);
					break;
				case "rash":
					if(!double.TryParse(e.Data,out ldb_ratio)) {
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					ldb_costprice = dw_1.IsItemNull(e.RowNumber,"costprice") ? 0 : dw_1.GetItemDouble(e.RowNumber,"costprice");
					// A margin r on price gives price = cost / (1 - r/100), rounded to one
					// decimal: cost 8 and r 20 give 10.0 and rash_sj 25. Only 0 < r < 100 with a
					// positive cost is used.
					if(ldb_ratio > 0 && ldb_ratio < 100 && ldb_costprice > 0) {
						ldb_price = Math.Round(ldb_costprice / ((100 - ldb_ratio) * 0.01),1);
						dw_1.SetItemDouble(e.RowNumber,"price",ldb_price);
						dw_1.SetItemDouble(e.RowNumber,"memprice",ldb_price);
						ldb_ratio = Math.Round((ldb_price - ldb_costprice)/ldb_costprice * 100,0); 
						dw_1.SetItemDouble(e.RowNumber,"rash_sj",ldb_ratio);
					}
					break;
				case "rash_sj":
					if(!double.TryParse(e.Data,out ldb_ratio)) {
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					ldb_costprice = dw_1.IsItemNull(e.RowNumber,"costprice") ? 0 : dw_1.GetItemDouble(e.RowNumber,"costprice");
					if(ldb_ratio > 0 && ldb_costprice > 0) {
						// Markup r on cost gives price = cost × (1 + r/100), rounded to one
						// decimal: cost 8 and r 25 give 10.0, and rash is recomputed from that
						// rounded price as 20.
						ldb_price = Math.Round(ldb_costprice * ((100 + ldb_ratio)*0.01),1);
						dw_1.SetItemDouble(e.RowNumber,"price",ldb_price);
						dw_1.SetItemDouble(e.RowNumber,"memprice",ldb_price);
						ldb_ratio = Math.Round((ldb_price - ldb_costprice)/ldb_price * 100,0);
						dw_1.SetItemDouble(e.RowNumber,"rash",ldb_ratio);
					}
					break;
				case "sort":
					// Any one of the two system settings or the window option turns on the
					// last-level rule.
					if(GetSystemConfig("sort_mj","status","").ToUpper()=="1" || GetSystemConfig("sort_mj","message","").ToUpper() == "YES" || GetWindowConfig("sort_mj","message","") == "YES") {
						ldwc_1 = dw_1.GetChild("sort");
						// A category is not last level when some code extends it by at least one
						// character: entering "01" while "0101" exists is refused.
						ls_string = string.Format("code like '{0}_%'",e.Data);
						li_row = ldwc_1.FindRow(ls_string,1,ldwc_1.RowCount);
						if(li_row > 0) {
							MsgBox.ShowError("类别必须指定为最末级!");
							e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
							return;
						}
					}

					break;
				case "provider":
					// Only these two window classes mark the record 联营号 when a supplier is chosen.
					if(ClassName == "w_datum_commodity_ly" || ClassName == "w_datum_commodity_zl")
						dw_1.SetItemString(e.RowNumber,"nature","联营号");
					break;
				case "nature":
					ls_code = dw_1.IsItemNull(dw_1.il_CurrentRow,"provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"provider");
					ls_message = "select jyfs from provider where code='" + ls_code.Replace("\\","\\\\").Replace("'","''") + "'";
					ls_message1 = zg.GetString(ls_message);
					// 联营号 is accepted only when the current supplier's jyfs is 联营 or 租赁.
					if(e.Data == "联营号" && ls_message1 != "联营" && ls_message1 != "租赁") {
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						MsgBox.ShowError("联营供应商才能建联营资料!");
						return;
					}
					break;
				default:
					base.dw_1_ItemChanged(sender,e);
					break;
			}
			// After any accepted change, once the code has 6 or more characters, every dw_2 row
			// that has a barcode but no code gets it; ls_barcode holds the code here.
			ls_barcode = dw_1.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_1.GetItemString(e.RowNumber,"code");
			if(e.Action == Sybase.DataWindow.ItemChangedAction.Accept && ls_barcode.Length >= 6) {
				li_row = 0;
				li_row = dw_2.FindRow("(isnull(code) or code='') and (not isnull(barcode)) and barcode<>'' ",li_row + 1,dw_2.RowCount);
				// Each search starts after the last hit, so every such row is visited once.
				while(li_row > 0 && li_row <= dw_2.RowCount) {
					dw_2.SetItemString(li_row,"code",ls_barcode);
					li_row = dw_2.FindRow("(isnull(code) or code='') and (not isnull(barcode)) and barcode<>'' ",li_row + 1,dw_2.RowCount);
				}
			}
		}

		public override void dw_2_ItemChanged(object sender,Sybase.DataWindow.ItemChangedEventArgs e) {
			string ls_barcode = e.Data;
			int li_row = 0;
			// is_billid is taken as the current commodity code when excluding this record's own
			// barcodes in the database check.
			string ls_morecode = is_billid;
			string ls_result = string.Empty;
			string ls_string = string.Empty;
		
			switch(e.ColumnName) {
				case "barcode":
					ls_barcode = e.Data;
					if(e.RowNumber > 1) {
						// Searches the rows before and after the edited one so the row itself does
						// not count as a duplicate.
						li_row = dw_2.FindRow(string.Format("barcode='{0}'",ls_barcode),1,e.RowNumber - 1);
					}
					if(li_row == 0 &&  e.RowNumber < dw_2.RowCount) {
						li_row = dw_2.FindRow(string.Format("barcode='{0}'",ls_barcode),e.RowNumber + 1,dw_2.RowCount);
					}
					if(li_row == 0) {
						for(int i=1;i <= dw_2.FilteredCount;i++) {
							ls_string = dw_2.IsItemNull(i,"barcode",Sybase.DataWindow.DataBuffer.Filtered,false) ? string.Empty : dw_2.GetItemString(i,"barcode",Sybase.DataWindow.DataBuffer.Filtered,false);
							if(ls_string == ls_barcode) {
								li_row++;
								break;
							}
						}
					}
					if(li_row == 0) {
						ls_string = string.Format("select count(*) from comm_barcode where corpid='{0}' and barcode='{1}' and code<>'{2}'",SYS.corpid,e.Data.Replace("\\","\\\\").Replace("'","''"),ls_morecode);
						ls_result = Jalmevik.PubFunction.GetSQLResult(ls_string);
						// 去除回车符
						ls_result = ls_result.Replace("\r\n","").Replace("\n","");
						li_row = int.Parse(ls_result);
					}
					if(li_row > 0) {
						MessageBox.Show("条码已经存在!","提示",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
						// Redraw is turned back on before refusing, so the grid repaints after the
						// message.
						dw_2.SetRedrawOn();
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					string is_chkbarcode = Program.GetSystemConfig("CHK_BARCODE", "status", "");
					if((ls_barcode.Length == 8 || ls_barcode.Length == 13) && base_function.IsNumber(ls_barcode)) {
						ls_result = base_function.GetBarcode(ls_barcode);
						if(ls_barcode != ls_result) {
							switch(is_chkbarcode) {
								case "1":
									MsgBox.ShowError("条码不符合国际条码规范，不允许建档!");
									e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
									return;
								default:
									if(MessageBox.Show("条码不符合国际条码规范，是否继续？","提示",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1)
										!= DialogResult.Yes) {
										e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
										return;
									}
									break;
							}
						}
					} else {
						switch(is_chkbarcode) {
							case "1":
								MsgBox.ShowError("条码不符合国际条码规范，不允许建档!");
								e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
								return;
							default:
								if(MessageBox.Show("条码不符合国际条码规范，是否继续？","提示",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1)
									!= DialogResult.Yes) {
									e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
									return;
								}
								break;
						}
					}
					// A row missing its company or code is filled from SYS.corpid and the current
					// form row.
					ls_result = dw_2.IsItemNull(e.RowNumber,"corpid") ? string.Empty : dw_2.GetItemString(e.RowNumber,"corpid");
					if(ls_result == string.Empty) dw_2.SetItemString(e.RowNumber,"corpid",SYS.corpid);
					ls_result = dw_2.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_2.GetItemString(e.RowNumber,"code");
					if(ls_result == string.Empty && dw_1.il_CurrentRow > 0 ) {
						ls_result = dw_1.IsItemNull(dw_1.il_CurrentRow,"code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"code"); 
						if(ls_result != string.Empty)
							dw_2.SetItemString(e.RowNumber,"code",ls_result);
					}
					break;
			}

			// The base handler runs for every dw_2 change, after any barcode checks here have
			// passed.
			base.dw_2_ItemChanged(sender,e);
		}

		public override bool ue_CloseQuery() {
			// With a CenterID the window closes without the base's close check.
			if(CenterID != string.Empty) return true;
			return base.ue_CloseQuery();
		}

		/// <summary>
		/// Kept paired with GetDataSourceTable below: dw_3 is keyed by provider_price.code, dw_4 by
		/// commodity_chi.code, or commodity_form.id for the form window.
		/// </summary>
		public override string GetDetailRetrieveColumn(n_dwobject dwDetail) {
			switch(dwDetail.Name) {
				case "dw_3":
					return "provider_price.code";
				case "dw_4":
					if(ClassName == "w_datum_commodity_form")
						return "commodity_form.id";
					return "commodity_chi.code";
				default:
					return base.GetDetailRetrieveColumn(dwDetail);
			}
		}

		public override string GetDataSourceTable(string dwname) {
			switch(dwname) {
				case "dw_3":
					return "provider_price";
				case "dw_4":
					if(ClassName == "w_datum_commodity_form")
						return "commodity_form";
					return "commodity_chi";
				default:
					return base.GetDataSourceTable(dwname);
			}
		}

		public override void SetDetailDataWindow() {
			base.SetDetailDataWindow();
			// dw_3 becomes a saved and retrieved detail only when its library and object are both
			// set.
			if(dw_3.LibraryList != string.Empty && dw_3.DataWindowObject != string.Empty)
				dw_chi.Add(dw_3);
		}

		public override string AddCondition(string ls_item,string ls_value) {
			string lsi_res = string.Empty;
			string ls_type = string.Empty;
			string ls_sqlvalue = string.Empty;

			// Full-width spaces become ordinary ones before trimming; an empty item or value adds
			// no condition.
			ls_value = ls_value.Replace("　"," ").Trim();
			if(ls_item == string.Empty || ls_value == string.Empty) return lsi_res;
			ls_sqlvalue = ls_value.Replace("\\","\\\\").Replace("'","''");

			switch(ls_item.ToLower()) {
				case "depart":
					lsi_res += string.Format(" and commodity.code in (select sell_data.code from sell_data where sell_data.depart like '{0}%' group by sell_data.code) ",ls_sqlvalue);
					break;
				case "organ":
					lsi_res += string.Format(" and exists(select 1 from sell_data where sell_data.organ like '{0}%' and sell_data.code=commodity.code) ",ls_sqlvalue);
					break;
				case "provider":
					// Only supplier prices with an empty organ count as the commodity's supplier
					// here.
					lsi_res += string.Format(" and exists(select 1 from provider_price where provider_price.provider='{0}' and provider_price.organ='' and provider_price.code=commodity.code) ",ls_sqlvalue);
					break;
				case "size":
					lsi_res += string.Format(" and exists(select 1 from commodity_size where commodity_size.size='{0}' and commodity_size.code=commodity.code) ",ls_sqlvalue);
					break;
				case "color":
					lsi_res += string.Format(" and exists(select 1 from commodity_size where commodity_size.color='{0}' and commodity_size.code=commodity.code) ",ls_sqlvalue);
					break;
				case "barcode":
					// A numeric value of up to 5 characters is taken as a PLU number and matched
					// unquoted, so "123" gives plu=123; longer barcodes go to the base.
					if(ls_value.Length <= 5 && base_function.IsNumber(ls_value))
						lsi_res += string.Format(" and commodity.code in (select code from sh_tld where plu={0}) ",ls_value);
					else
						lsi_res = base.AddCondition(ls_item,ls_value);
					break;
				default:
					lsi_res = base.AddCondition(ls_item,ls_value);
					break;
			}
			return lsi_res;
		}

		/// <summary>
		/// 添加整件资料或组装商品
		/// </summary>
		private void butx_Click(object sender, EventArgs e) {
			string ls_wo = string.Empty;
			string ls_barcode = string.Empty;
			int li_r = 0;
			string ls_code = string.Empty;
			string ls_name = string.Empty;
			string ls_nature = "组装商品";
			string ls_sort = string.Empty;
			string ls_mark = string.Empty;
			string ls_provider = string.Empty;
			decimal ldc_conv = 0,ldc_wo_costprice = 0,ldc_wo_price = 0,ldc_wo_memprice = 0;
			string ls_unit = string.Empty;

			if(ib_verify) return;
			if(CenterID != string.Empty) return;
			if(ClassName == "") return;
			if(ClassName == "w_datum_commodity_piece" || ClassName == "w_datum_commodity_bind" || ClassName == "w_datum_commodity_freshgoods"
				|| ClassName == "w_datum_commodity_bulkcarin" || ClassName == "w_datum_commodity_single_tab") return;
			if(",w_datum_commodity_piece,w_datum_commodity_bind,w_datum_commodity_freshgoods,w_datum_commodity_bulkcarin,w_datum_commodity_single_tab,".Contains("," + ClassName + ",")) return;

			ls_barcode = dw_1.IsItemNull(dw_1.il_CurrentRow,"code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"code");
			ls_name = dw_1.IsItemNull(dw_1.il_CurrentRow,"name") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"name");
			ls_sort = dw_1.IsItemNull(dw_1.il_CurrentRow,"sort") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"sort");
			ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow,"provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"provider");
			ldc_conv = dw_1.IsItemNull(dw_1.il_CurrentRow,"conversion") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow,"conversion");
			ldc_wo_costprice = dw_1.IsItemNull(dw_1.il_CurrentRow,"costprice") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow,"costprice");
			ldc_wo_price = dw_1.IsItemNull(dw_1.il_CurrentRow,"price") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow,"price");
			ldc_wo_memprice = dw_1.IsItemNull(dw_1.il_CurrentRow,"memprice") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow,"memprice");
			ls_unit = dw_1.IsItemNull(dw_1.il_CurrentRow,"unit") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"unit").ToLower();
			if(ls_barcode == string.Empty) return;
			// An int sender fills the current dw_4 row instead of finding or adding one.
			if(sender is int) {
				li_r = dw_4.il_CurrentRow;
			} else {
				if(ClassName == "w_datum_commodity_form")
					li_r = dw_4.FindRow("isnull(code) or code=''",1,dw_4.RowCount);
				else
					li_r = dw_4.FindRow("isnull(id) or id=''",1,dw_4.RowCount);

				if(li_r <= 0) li_r = dw_4.InsertRow(0);
			}
			// kg, 千克 and 公斤 units make the child 生鲜成品 instead of 组装商品.
			if(ls_unit == "kg" || ls_unit == "千克" || ls_unit == "公斤") ls_nature = "生鲜成品";
			if(ClassName == "w_datum_commodity_form") {
				// The form window stores only the commodity code as id.
				dw_4.SetItemString(li_r,"id",ls_barcode);
			} else {
				dw_4.SetItemString(li_r,"code",ls_barcode);
				dw_4.SetItemString(li_r,"nature",ls_nature);
				dw_4.SetItemString(li_r,"sort",ls_sort);
				dw_4.SetItemString(li_r,"provider",ls_provider);
				if(ls_name != string.Empty) dw_4.SetItemString(li_r,"name","[整件]" + ls_name);
				dw_4.SetItemDecimal(li_r,"amount",ldc_conv);
				// 得到整件的成本
				dw_4.SetItemDecimal(li_r,"costprice",Math.Round(ldc_conv * ldc_wo_costprice,4));
				// 得到整件的售价及会员价
				dw_4.SetItemDecimal(li_r,"price",Math.Round(ldc_conv * ldc_wo_price,2));
				dw_4.SetItemDecimal(li_r,"memprice",Math.Round(ldc_conv * ldc_wo_memprice,2));
				dw_4.SetItemString(li_r,"nature",ls_nature);
			}
			dw_4.SetItemString(li_r,"corpid",SYS.corpid);

			// Focus goes to main_barcode so the child's barcode is typed next.
			this.ActiveControl = dw_4;
			dw_4.ScrollToRow(li_r);
			dw_4.SetColumn("main_barcode");
			dw_4.SetRedrawOn();
			dw_4.Focus();
		}

		public override void dw_4_ItemChanged(object sender,Sybase.DataWindow.ItemChangedEventArgs e) {
			string ls_code = string.Empty;
			string ls_barcode = string.Empty;
			string ls_string = string.Empty;
			int li_r = 0;
			int li_r1 = 0;
			int li_r2 = 0;
			decimal ldc_amount = 0,ldc_wo_costprice = 0,ldc_costprice = 0;
			string ls_n = string.Empty;
			string ls_n1 = string.Empty;

			ls_code = dw_4.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_4.GetItemString(e.RowNumber,"code");
			// Rows without a parent code are ignored except for the barcode column.
			if(ls_code == string.Empty && e.ColumnName != "main_barcode") return;

			switch(e.ColumnName) {
				case "main_barcode":
					// Looks for an existing 组装商品 not already used as a child; its code comes back
					// as id, and an empty spell comes back as 'aaaa', so a row loaded this way has
					// a non-empty spell.
					ls_string = string.Format("select corpid,code as id,main_barcode,name,spec,unit,costprice,price,memprice,nature,sort,provider,grade,(case when ifnull(spell,'')='' then 'aaaa' else spell end) as spell from commodity \r\n"
						+"\t\t\t\t\t\twhere (code='{0}' or main_barcode='{0}' or exists(select 1 from comm_barcode where comm_barcode.barcode='{0}' and comm_barcode.code=commodity.code)) \r\n"
						+"\t\t\t\t\t\t\tand nature='组装商品' and code not in (select id from commodity_chi)\r\n"
						+"\t\t\t\t\t\t\tand commodity.state<>'删除'",e.Data.Replace("\\","\\\\").Replace("'","''"));
					var lxx1 = Jalmevik.PubFunction.GetSQLJSon(ls_string) as List<xdic>;
					if(lxx1!= null && lxx1.Count > 0) {
						ls_code = dw_4.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_4.GetItemString(e.RowNumber,"code");
						if(ls_code == string.Empty) {
							ls_code = dw_1.IsItemNull(dw_1.il_CurrentRow,"code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"code");
							if(ls_code == string.Empty) return;
							dw_4.SetItemString(e.RowNumber,"code",ls_code);
						}
						// The found record is attached under this commodity's code, taking it from
						// the form when the row has none.
						lxx1[0]["code"] = ls_code;
						dw_4.UpdateFromJson(lxx1,"code","","", e.RowNumber, e.RowNumber);
						e.Action = Sybase.DataWindow.ItemChangedAction.Suppress;
						break;
					}

					ls_string = string.Format("select code from comm_barcode where barcode='{0}'",e.Data.Replace("\\","\\\\").Replace("'","''"));
					ls_barcode = Jalmevik.PubFunction.GetSQLResult(ls_string);
					// A barcode already in comm_barcode with a returned code longer than two
					// characters is refused.
					if(ls_barcode.Length > 2) {
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						MsgBox.ShowError("条码已经被使用!");
						return;
					}
					// The same barcode in any other dw_4 row is refused; "~" and "'" are escaped
					// for the DataWindow expression.
					if(e.RowNumber > 1) li_r = dw_4.FindRow ( "main_barcode='" + e.Data.Replace("~","~~").Replace("'","~'") + "'",1,e.RowNumber - 1);
					if(e.RowNumber < dw_4.RowCount) li_r1 = dw_4.FindRow ( "main_barcode='" + e.Data.Replace("~","~~").Replace("'","~'") + "'",e.RowNumber + 1,dw_4.RowCount);
					if(li_r > 0 || li_r1 > 0) {
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						MsgBox.ShowError("条码已经录入!");
						return;
					}
					// Barcodes under 8 characters are not copied into barcode, so
					// GenerateCommitSQL writes no comm_barcode row for them.
					if(e.Data.Length < 8) return;
					dw_4.SetItemString(e.RowNumber,"barcode",e.Data.Trim());
					break;
				case "amount":
					if(!decimal.TryParse(e.Data,out ldc_amount)) {
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
					ldc_wo_costprice = dw_1.IsItemNull(dw_1.il_CurrentRow,"costprice") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow,"costprice");
					ldc_costprice = dw_4.IsItemNull(e.RowNumber,"price") ? 0 : dw_4.GetItemDecimal(e.RowNumber,"price");
					// 得到组装商品成本
					dw_4.SetItemDecimal(e.RowNumber,"costprice",Math.Round(ldc_wo_costprice * decimal.Parse(e.Data),4));
					// Only a row with no price yet gets price, memprice and cost from the parent
					// values times the amount, unrounded.
					if(ldc_costprice <= 0) {
						// 更改零售价
						ldc_costprice = ldc_amount * (dw_1.IsItemNull(dw_1.il_CurrentRow,"price") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow,"price"));
						dw_4.SetItemDecimal(e.RowNumber,"price",ldc_costprice);
						// 更改会员价
						ldc_costprice = ldc_amount * (dw_1.IsItemNull(dw_1.il_CurrentRow,"memprice") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow,"memprice"));
						dw_4.SetItemDecimal(e.RowNumber,"memprice",ldc_costprice);
						// 更改成本 
						ldc_costprice = ldc_amount * (dw_1.IsItemNull(dw_1.il_CurrentRow,"costprice") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow,"costprice"));
						dw_4.SetItemDecimal(e.RowNumber,"costprice",ldc_costprice);
					}
					break;
				default:
					break;
			}

			// One corpid value uses a fixed "00" prefix; otherwise the prefix comes from the
			// parent code.
			ls_code = SYS.corpid == "502276" ? "00" : (dw_4.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_4.GetItemString(e.RowNumber,"code"));
			ls_string = dw_4.IsItemNull(e.RowNumber,"id") ? string.Empty : dw_4.GetItemString(e.RowNumber,"id");
			ls_n = dw_1.IsItemNull(dw_1.il_CurrentRow,"unit") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"unit");

			// A new id is made only for a row that has a code but no id yet.
			if(ls_string == string.Empty && ls_code != string.Empty) {
				ls_n1 = ls_code.Substring(0,Math.Min(ai_masklen,ls_code.Length));
				// Find a code prefix whose 7-character range is not full, trying at most 10
				// prefixes. For example, with ai_masklen 2 and prefix "05", if the highest
				// existing 7-character code is "0599999", the prefix moves on to "06". The prefix
				// must be numeric for int.Parse; a code shorter than ai_masklen is the prefix whole.
				while(li_r2 < 10) {
					ls_string = string.Format("select max(substring(code,1,7)) from commodity where code like '{0}%'",ls_n1.Replace("\\","\\\\").Replace("'","''"));
					ls_code = PubFunction.GetString(ls_string);
					if(ls_code == (ls_n1 + "99999999").Substring(0,7)) {
						ls_n1 = (int.Parse(ls_n1) + 1).ToString().PadLeft(ai_masklen,'0');
						li_r2++;
					} else
						break;
				}
				// The server gives the next number in the bill series for the prefix; an empty
				// answer refuses the change.
				ls_string = PubFunction.GetServerBillid(SYS.corpid,is_bill_code,ls_n1);
				if(ls_string == string.Empty) {
					e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
					MsgBox.Show("获取组装商品编号失败!");
					return;
				}
				dw_4.SetItemString(e.RowNumber,"id",ls_string);
				try {
					// For kg units nature stays editable on new rows and is locked on saved ones;
					// for other units it is locked on every row.
					if(",kg,千克,公斤,".IndexOf("," + ls_n.ToLower() + ",") >= 0) {
						dw_4.Modify("nature.protect=\"0~tif(isRowNew() ,0,1)\"");
					} else {
						dw_4.Modify("nature.protect=\"0~tif(isRowNew() ,1,1)\"");
					}
				} catch{}
			}
		}

		/// <summary>
		/// Builds the SQL that writes dw_4 children as commodity records of their own, with their
		/// barcodes; every other DataWindow gives an empty string.
		/// </summary>
		public override string GenerateCommitSQL(string dwname) {
			string ls_result = string.Empty;
			string ls_sql = string.Empty;
			string ls_spell = string.Empty;
			string ls_code = string.Empty;
			string ls_barcode = string.Empty;
			string ls_id = string.Empty;
			string ls_nature = string.Empty;
			string ls_unit = string.Empty;
			decimal ldc_amount = 0;
			StringBuilder sb1 = new StringBuilder();

			// 仅对组装商品类别操作
			if(dwname == "dw_4" && dw_4.DataWindowObject == "dw_datum_commodity_chi" && dw_4.LibraryList != string.Empty && dw_4.DataWindowObject != string.Empty && dw_4.RowCount > 0) {
				ls_id = dw_4.IsItemNull(1,"id") ? string.Empty : dw_4.GetItemString(1,"id");
				ls_code = dw_4.IsItemNull(1,"code") ? string.Empty : dw_4.GetItemString(1,"code");
				// The filter for the first row's code is remembered, then cleared so every row is
				// written, and put back afterwards.
				ls_result = "code='" + ls_code + "'";
				dw_4.SetFilter("");
				dw_4.Filter();
				for(int i=1;i<=dw_4.RowCount;i++) {
					ls_spell = dw_4.IsItemNull(i,"spell") ? string.Empty : dw_4.GetItemString(i,"spell");
					ls_barcode = dw_4.IsItemNull(i,"barcode") ? string.Empty : dw_4.GetItemString(i,"barcode");
					ls_code = dw_4.IsItemNull(i,"code") ? string.Empty : dw_4.GetItemString(i,"code");
					ls_id = dw_4.IsItemNull(i,"id") ? string.Empty : dw_4.GetItemString(i,"id");
					ls_nature = dw_4.IsItemNull(i,"nature") ? string.Empty : dw_4.GetItemString(i,"nature");
					ls_unit = dw_4.IsItemNull(i,"unit") ? string.Empty : dw_4.GetItemString(i,"unit");
					ldc_amount = dw_4.IsItemNull(i,"amount") ? 0 : dw_4.GetItemDecimal(i,"amount");
					// Any 生鲜成品 row whose unit is not kg, 千克 or 公斤, or whose amount is not 1,
					// aborts the whole build with a WarningException.
					if(ls_nature == "生鲜成品" && ",kg,千克,公斤,".IndexOf("," + ls_unit.ToLower() + ",") < 0)
						throw new WarningException("生鲜成品单位不正确!");
					if(ls_nature == "生鲜成品" && ldc_amount != 1)
						throw new WarningException("生鲜成品数量不正确!");
					List<xdic> lxx1 = dw_4.ExportJson(i,0,"","");
					if(lxx1 != null) {
						foreach(xdic lxx2 in lxx1) {
							// The child's id becomes its commodity code, with the current time,
							// operator and a jjfs of 0 for kg units or 1 otherwise.
							lxx2["code"] = lxx2["id"];
							lxx2["recdate"] = DateTime.Now;
							lxx2["operator"] = op_name;
							lxx2["jjfs"] = (",kg,千克,公斤,".IndexOf("," + ls_unit.ToLower() + ",") >= 0) ? "0":"1";
						}
					}
					// Changed rows update only name and unit, keyed by corpid and code.
					if(dw_4.GetRowStatus(i,Sybase.DataWindow.DataBuffer.Primary) == Sybase.DataWindow.RowStatus.DataModified) {
						ls_sql = ForestJson.to_updatesql(lxx1,"commodity","corpid,code","name,unit","",";");
						sb1.AppendLine(ls_sql);
					} else if(dw_4.GetRowStatus(i,Sybase.DataWindow.DataBuffer.Primary) == Sybase.DataWindow.RowStatus.NewModified) {
						// A new row with a spell was loaded from an existing commodity, so no
						// commodity is inserted for it.
						if(ls_spell != string.Empty) continue;
						ls_sql = ForestJson.to_sql(lxx1,"commodity","","corpid,code,name,spec,unit,costprice,price,memprice,provider,main_barcode,nature,sort,recdate,operator,jjfs","",";",0);
						sb1.AppendLine(ls_sql);
						// A comm_barcode row is added only when the child has a barcode.
						if(ls_barcode != string.Empty) {
							ls_sql = ForestJson.to_sql(lxx1,"comm_barcode","","corpid,barcode,code","",";",0);
							sb1.AppendLine(ls_sql);
						}
					} else continue;
				}
				if(ls_result.Length > 5) {
					dw_4.SetFilter(ls_result);
					dw_4.Filter();
				}
			}

			return sb1.ToString();
		}

		/// <summary>
		/// Sets whether the nature of dw_4 rows can be edited, by the selected list row's unit,
		/// with the same rule as when an id is generated.
		/// </summary>
		public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e) {
			string ls_unit = string.Empty;
			string ls_code = string.Empty;
			
			base.dw_tree_RowFocusChanged(sender,e);
			if(e.RowNumber <= 0 || e.RowNumber > dw_tree.RowCount) return;
			ls_code = dw_tree.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_tree.GetItemString(e.RowNumber,"code");
			ls_unit = dw_tree.IsItemNull(e.RowNumber,"unit") ? string.Empty : dw_tree.GetItemString(e.RowNumber,"unit");
			if(ls_code == string.Empty) return;
			if(dw_4.DataWindowObject != string.Empty) {
				try {
					if(",kg,千克,公斤,".IndexOf("," + ls_unit.ToLower() + ",") >= 0) {
						dw_4.Modify("nature.protect=\"0~tif(isRowNew() ,0,1)\"");
					} else {
						dw_4.Modify("nature.protect=\"0~tif(isRowNew() ,1,1)\"");
					}
				} catch{}
			}
		}

		public override bool GetReadOnly() {
			string ls_data = string.Empty;

			// Order decides: a verified record is read-only; a newly added current row is editable
			// even without rights; no bill id is read-only; otherwise the edit permission E
			// decides.
			if(ib_verify) return true;
			if(dw_1 != null && dw_1.RowCount > 0 && dw_1.il_CurrentRow > 0 && dw_1.il_CurrentRow <= dw_1.RowCount && dw_1.GetRowStatus(dw_1.il_CurrentRow, Sybase.DataWindow.DataBuffer.Primary) == Sybase.DataWindow.RowStatus.NewModified )
				return false;
			if(is_billid == string.Empty && dw_main != null)
				return true;

			if(!uf_pur("E"))
				return true; 
			return false;
		}

		public override string AddOperatorPurCondition(string as_sql,string as_operator) {
			string ls_result = string.Empty;
			string ls_tab = string.Empty;
			string ls_id = string.Empty;
			List<xdic> ldic_data = null;

			if(UserType != "超级用户") {
				// Table names get commas on both sides so ",commodity," matches only the whole
				// name.
				ls_tab = "," + base_function.gf_get_sqltable(as_sql,100).Trim().ToLower()  + ",";
				ls_tab = ls_tab.Replace(", ",",").Replace(" ,",",");

				//--- 商品类别权限
				if(ls_tab.IndexOf(",commodity,") >= 0)
					ls_result += string.Format(" and not exists(select 1 from operator_pur where operator_pur.operator='{0}' and operator_pur.type='类别' and operator_pur.state='禁用' and commodity.sort like concat(operator_pur.subapp_id,'%')) ",op_code);

				if(UserType != "超级用户" && dw_main.DataWindowColumnExists("depart")) {
					ldic_data = operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
					if(ldic_data != null && ldic_data.Count > 0) {
						// Disabled 部门 ids become a quoted list, for example 'A','B', giving
						// "sell_data.depart not in ('A','B')".
						ls_id = "'" + string.Join("','",(from row in ldic_data select row.GetString("subapp_id"))) + "'";
						ls_result += string.Format(" and sell_data.depart not in ({1}) ",DSTable ,ls_id); 
					}
				}

				// The same exclusion applies when the SQL has an inner join to sell_data rather
				// than a left join.
				if((as_sql.IndexOf(" join sell_data") >= 0) && as_sql.IndexOf("left join sell_data") < 0) {
					ldic_data = operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
					if(ldic_data != null && ldic_data.Count > 0) {
						ls_id = "'" + string.Join("','",(from row in ldic_data select row.GetString("subapp_id"))) + "'";
						ls_result += string.Format(" and sell_data.depart not in ({1}) ",ls_tab ,ls_id); 
					}
				}
			}
			as_sql = base_function.gf_add_where(as_sql,ls_result);
			return as_sql;
		}

		public override string GenerateSQlQuery(xdic dic,string ls_sql) {
			string ls_result = string.Empty;
			string ls_organ = string.Empty;
			
			ls_sql = base.GenerateSQlQuery(dic, ls_sql);
			ls_organ = dic.GetString("organ");
			// Falls back to SYS.organ when no organ is given, and always uses it when nature is
			// "9".
			if(ls_organ == string.Empty || SYS.nature == "9") ls_organ = SYS.organ;
			ls_organ = ls_organ.Replace("\\","\\\\").Replace("'","''");

			// Departments of nature M1, M2 or M4 in this organ are put in front of an existing
			// "sell_data.depart in (" clause, narrowing it; the Replace needs that exact text.
			List<xdic> ldic = SYS.sys_depart.FindAll(row => ",M1,M2,M4,".Contains(("," + row.GetString("nature")) + ",") && row.GetString("organ") == SYS.organ_code);
			if(ldic != null && ldic.Count > 0) {
				ls_result = "'" + string.Join("','",(from row in ldic select row.GetString("code"))) + "'";
				ls_sql = ls_sql.Replace("and sell_data.depart in (","and sell_data.depart in (" + ls_result + ") and sell_data.depart in (");
			}

			// Fills the :as_organ placeholder with the escaped, quoted organ.
			ls_sql = ls_sql.Replace(":as_organ","'" + ls_organ + "'");

			if(SYS.nature == "9") {
				// For nature "9", stock and promotion lookups are limited to this organ, cost,
				// rate and supplier come from sell_data when set, and 联营 goods show cost 0; each
				// Replace needs the query's exact text.
				ls_sql = ls_sql.Replace("cur_stock where cur_stock.code=commodity.code",string.Format("cur_stock where cur_stock.code=commodity.code and cur_stock.organ='{0}'",SYS.organ))
					.Replace("where pop_info.code=commodity.code",string.Format("where pop_info.code=commodity.code and pop_info.organ='{0}'",SYS.organ))
					.Replace("commodity.costprice as costprice,","(case when commodity.nature like '联营%' then 0 when ifnull(sell_data.costprice,0)>0 then sell_data.costprice else commodity.costprice end) as costprice,")
					.Replace("commodity.rate as rate,"," ifnull(sell_data.rate,commodity.rate) as rate,")
					.Replace("commodity.provider as provider,"," (case when ifnull(sell_data.provider,'')='' then commodity.provider else sell_data.provider end) as provider,")
					.Replace("sell_waste_day.type in ('单品销售','退货','更正','赠送')",
						string.Format("sell_waste_day.type in ('单品销售','退货','更正','赠送') and sell_waste_day.depart in (select code from sys_depart where sys_depart.organ='{0}')",SYS.organ));
				ls_result = string.Format("UPDATE sell_data INNER JOIN commodity ON commodity.code=sell_data.code and sell_data.organ='{0}'\r\n"
					+"\tSET sell_data.PROVIDER=commodity.provider\r\n"
					+"\tWHERE IFNULL(sell_data.provider,'')='';\r\n"
					+"\r\n\t\r\n"
					+"UPDATE sell_data INNER JOIN provider_price ON provider_price.code=sell_data.code AND provider_price.provider=sell_data.provider AND provider_price.organ=''\r\n"
					+"\tLEFT JOIN provider_price p1 ON p1.code=sell_data.code AND p1.provider=sell_data.provider AND p1.organ=sell_data.organ\r\n"
					+"\tSET sell_data.costprice=(case when IFNULL(p1.costprice,-1)>0 then p1.COSTPRICE else provider_price.costprice END),\r\n"
					+"\t\tsell_data.RATE=(case when IFNULL(p1.rate,-1)>=0 then p1.rate else provider_price.rate END)\r\n"
					+"\twhere sell_data.organ='{0}';",ls_organ);
				bool li = false;
			}
			return ls_sql;
		}

		public void OpenOpenOpen(string url) {
			MessageBox.Show("点了网页得到参数: " + url);
		}

		/// <summary>
		/// Shows a web page for the selected record: the address comes from the mall service on a
		/// worker thread, and the browser is shown or hidden on the UI thread.
		/// </summary>
		public override void dw_tree_RowNumberFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e,bool ab_redraw = true) {
			string ls_code = string.Empty;
			string ls_barcode = string.Empty;
			string ls_url = string.Empty;
			string is_cmd = string.Empty;
			decimal ldc_price;

			base.dw_tree_RowNumberFocusChanged(sender,e,ab_redraw);
			if(!(e.RowNumber > 0)) return;
			// The list row number is used as a dw_1 row number, so rows past dw_1's end are
			// skipped.
			if(e.RowNumber > dw_1.RowCount) return;
			
			ls_code = dw_1.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_1.GetItemString(e.RowNumber,"code");
			ls_barcode = dw_1.IsItemNull(e.RowNumber,"main_barcode") ? string.Empty : dw_1.GetItemString(e.RowNumber,"main_barcode");
			is_cmd = dw_1.IsItemNull(e.RowNumber,"name") ? string.Empty : dw_1.GetItemString(e.RowNumber,"name");
			ldc_price = dw_1.IsItemNull(e.RowNumber,"price") ? 0 : dw_1.GetItemDecimal(e.RowNumber,"price");
			if(ls_code == string.Empty && ls_barcode == string.Empty) return;

			// The browser is built once, on the first selection, and kept hidden until an address
			// arrives.
			if(webBrowser1 == null) {
				webBrowser1 = new CefWebBrowser();
				splitContainer1.Panel2.Controls.Add(webBrowser1);
				CefWebBrowserSettings wbs = new CefWebBrowserSettings();
				webBrowser1.Initialize(wbs);
				webBrowser1.Visible = true;
				webBrowser1.Location = new Point(dw_1.Right + 5,dw_1.Top);
				webBrowser1.MinimumSize = new Size(20,20);
				webBrowser1.Size = new Size(500,dw_1.Height);
				webBrowser1.TabIndex = 0;
				webBrowser1.Visible = true;
				webBrowser1.Margin = new Padding(0,0,0,0);
				webBrowser1.BringToFront();
				webBrowser1.Visible = false;
			}
			webBrowser1.Visible = false;

			// The selected row goes to the worker as JSON, so the thread does not read the
			// DataWindow.
			xdic ldic = dw_1.ExportJson(e.RowNumber,e.RowNumber,"","").FirstOrDefault();
			System.Threading.Thread td1 = new System.Threading.Thread(delegate(object obj1){
				ls_url = ServerInfo.MallHost + "/api/GetCommodityInfo.aspx";
				try{
					string ls_app = Program.GetSystemConfig("AppSecrect","message","");
					xdic lxx1 = obj1 as xdic;
					lxx1["corpid"] = SYS.corpid;
					lxx1["organ_code"] = SYS.organ_code;
					lxx1["sFrom"] = "ALL";
					// The request barcode falls back to main_barcode when the row has no barcode.
					lxx1["barcode"] = lxx1["barcode"] ?? lxx1["main_barcode"];
					ForestJson.GenerateSign(lxx1,ls_app);
					ls_url = string.Format(ServerInfo.MallHost + "/api/GetCommodityInfo.aspx");
					// This service takes form-encoded data=<JSON>, unlike the catalog lookup's raw
					// JSON body.
					string ls_data = "data=" + n_httpobject.urlencode(g.xjson.to_string(lxx1));
					string ls_result = n_httpobject.GetWebMethodResult(ls_url,"POST",null,ls_data);

					lxx1 = g.xjson.to_object(ls_result) as xdic;
					if(lxx1.GetString("ReturnCode") != "OK") return;
					object[] ldata = lxx1["CommodityInfo"] as object[];
					// The page address is taken from the first CommodityInfo entry.
					xdic ldic1 = ldata?.FirstOrDefault() as xdic;
					lxx1["url"] = ldic1.GetString("url");
					lock(CommodityList) {
						// The reply is cached only when no entry already matches its code or its
						// barcode.
						xdic lxx = (from row in CommodityList where row.GetString("code") == lxx1.GetString("code") || row.GetString("barcode") == lxx1.GetString("main_barcode") select row).FirstOrDefault();
						if(lxx == null)
							CommodityList.Add(lxx1);
					}

					ls_url = lxx1.GetString("url");
					Action lact1 = delegate(){
						if(ls_url != string.Empty) {
							webBrowser1.Url = ls_url;
							webBrowser1.OpenUrl(ls_url);
							webBrowser1.Visible = true;
						} else {
							webBrowser1.Visible = false;
						}
					};
					// Invoke runs the browser update on the thread that owns the control.
					Invoke(lact1);
				}
				catch{}
			});
			td1.IsBackground = true;
			td1.Start(ldic);
		}
		#endregion
		
		/// <summary>
		/// 菜单单击事件
		/// </summary>
		public override void RightMenuClicked(object sender,EventArgs e) {
			string ls_menu = string.Empty;
			string ls_code = string.Empty;
			string ls_barcode = string.Empty;
			string ls_Extension = string.Empty;
			string ls_Filter = string.Empty;
			string ls_md5 = string.Empty;
			int li_row = dw_1.il_CurrentRow;

			// Context menu items and quick-menu buttons come here, matched on their text.
			if(sender is ToolStripMenuItem) {
				ls_menu = (sender as ToolStripMenuItem).Text;
			}
			else if(sender is Button) {
				ls_menu = (sender as Button).Text; // a quick-menu button
			}
			switch(ls_menu) {
				case "添加商品图片":
					ls_code = dw_1.IsItemNull(li_row,"code") ? string.Empty : dw_1.GetItemString(li_row,"code");
					ls_barcode = dw_1.IsItemNull(li_row,"main_barcode") ? string.Empty : dw_1.GetItemString(li_row,"main_barcode");
					// Pictures need a saved code on the current row.
					if(ls_code == string.Empty) return;
					if(!Directory.Exists(Program.CurrentDirectory) && Program.CurrentDirectory != string.Empty) Directory.CreateDirectory(Program.CurrentDirectory);
					OpenFileDialog dlg = new OpenFileDialog();
					// The dialog starts in CurrentDirectory when it exists, else on the desktop.
					if(Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory)) {
						dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); //设置为桌面
					} else {
						dlg.InitialDirectory = Program.CurrentDirectory;
					}
					ls_Filter = "图片文件|*.gif;*.jpg;*.jpeg;*.bmp;*.jfif;*.png;";
					dlg.Multiselect = true;
					dlg.Filter = ls_Filter;
					if(dlg.ShowDialog(this) == DialogResult.OK) {
						string[] ls_f = dlg.FileNames;
						if(ls_f == null || ls_f.Length == 0) return;
						if(webBrowser1 != null) webBrowser1.Visible = true;
						// The first chosen picture is shown straight away in the browser panel, when
						// the panel exists.
						webBrowser1?.OpenUrl("file:///" + ls_f[0].Replace("\\","/"));
						foreach(string ls_n in ls_f) {
							if(!File.Exists(ls_n)) continue;

							// The file's MD5 both keys duplicates and names the image: a .png
							// becomes "<md5>.png".
							ls_md5 = xapi.md5_file(ls_n);
							if(pList.Exists(delegate(xdic row){return (row.GetString("code") == ls_code && row.GetString("kd") == ls_md5); })) {
									continue;
							}
							FileInfo li1 = new FileInfo(ls_n);
							xdic ldic1 = new xdic();
							ldic1["code"] = ls_code;
							ldic1["barcode"] = ls_barcode;
							ldic1["kd"] = ls_md5;
							ldic1["LocalFile"] = ls_n;
							// New entries are marked new and modified for whatever later sends
							// them to the server.
							ldic1["IsNewFile"] = "YES";
							ldic1["IsModified"] = "YES";
							ldic1["name"] = li1.Name;
							ldic1["image"] = ls_md5 + li1.Extension;
							pList.Add(ldic1);
						}

					}
					break;
				case "删除商品图片":
					break;
				case "保存图片到服务器":
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
		}
	}
}
