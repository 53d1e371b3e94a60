/*
 * Runs a client acceptance bill window on top of the stock-in bill form, using dw_1 for bill
 * headers, dw_2 for detail lines, dw_3 for totals and dw_tree for the tree list. Choosing a source
 * bill id in a header row, by typing it or through a picker opened by double-click, loads a
 * wholesale outbound bill ("批发出库单"). It checks that bill and then copies its lines into dw_2. Each
 * copied code passes through dw_2's AcceptText, so the same commodity lookup as manual entry fills
 * the line. A toolbar button sends listed acceptance bills to a stored procedure and marks their
 * header rows as treasurer-processed.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Jalmevik;
using g;

using System.Text;


namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Acceptance-bill window that reuses the stock-in bill workflow and overrides its setup,
	/// drop-down filtering, source-bill import and commodity entry.
	/// </summary>
	class w_bill_clientaccept : w_bill_stockin
	{
		/// <summary>
		/// Holds the "batch_price_fs" window config value, read once in OnLoad.
		/// </summary>
		public String batch_price_fs = string.Empty;
		public string pf_depart = string.Empty;
		
		/// <summary>
		/// Cleared while outbound-bill lines are copied into dw_2, and set back in a finally block
		/// so it is true again even if copying throws.
		/// </summary>
		bool EnableRetrieved = true;

		public w_bill_clientaccept()
		{

		}
		// 设置窗口布局
		public override void SetFormLayout()
		{       
			// The base layout runs first, so the extra button panel is added to Panel2 after the
			// base controls and then brought to the front.
			base.SetFormLayout();
			
			// RightMenuClicked handles a Button whose Tag is this same text, so the caption and
			// that case label must stay in step.
			Panel panel_h_button = CreateHButtonPanel("转销售单",5, 0);
			splitContainer1.Panel2.Controls.Add(panel_h_button);
			panel_h_button.BringToFront();
			panel_h_button.Location = new System.Drawing.Point(20,10);
		}


		protected override void OnLoad(EventArgs e)//打开界面时
		{

			int k = 0;
			string ls_where = string.Empty;


			base.OnLoad(e);

			// 使窗口数据显示控件无效
			dw_1.SetRedrawOff();

			// 设置下拉框内容

			DataWindowChild dwc_customer = dw_1.GetChild("provider");
			// The provider list keeps codes exactly six characters long or rows with mj='是';
			// dw_1_ItemFocusChanged narrows this further by the chosen client.
			dwc_customer.SetFilter("len(code)=6 or mj='是'");
			dwc_customer.Filter();

			DataWindowChild dwc_client_id = dw_1.GetChild("client");
			// The client list keeps four-character codes or rows with mj='否'; the same filter is
			// applied again whenever the client column gets focus.
			dwc_client_id.SetFilter("len(code)=4 or mj='否'");
			dwc_client_id.Filter();

			batch_price_fs = GetWindowConfig("", "batch_price_fs", "message", "");
			
			// 使窗口数据显示控件不无效
			dw_1.SetRedrawOn();

			// ToUpper makes the match case-insensitive, so "yes" also reveals the drugcode column;
			// redraw is suspended while it is shown and moved to x=2615.
			if (GetWindowConfig("", "ShowDrugcode", "message", "").ToUpper() == "YES")
			{
				dw_2.SetRedrawOff();
				dw_2.Modify("drugcode.visible=1");
				dw_2.Modify("drugcode.x=2615");
				dw_2.SetRedrawOn();
			}
		}
		//参数初始化
		public override void ue_initializtion()
		{
			// The base initialization runs first, and the assignments below then override the bill
			// code, type, title, processing modes and DataWindow objects it set.
			base.ue_initializtion();
			//设置单据代码	
			//商品配置中存储的单据类型
			is_bill_code = "bill_076";
			// 票据类型
			is_bill_type = "客户验收单";
			// 票据标题
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			// 确认处理方式
			is_verify_proc = "none";
			// 作废处理方式
			is_cancel_proc = "none";
			// An empty treasurer procedure, together with "none" for verify and cancel, leaves
			// those steps to the base behaviour for that setting.
			is_treasurer_proc = string.Empty; 

			// 数据窗口
			DSTable = "billdata_fath";
			// Header rows and detail rows come from the same bill tables that the SQL in this
			// window queries by bill_type.
			FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			// 查询窗口
			is_query_window = "dw_bill_clientaccept_query";
			//设置数据窗口
			dw_1.DataWindowObject = "dw_bill_clientaccept_fath";
			dw_2.DataWindowObject = "dw_bill_clientaccept_chi";
			//合计行
			dw_3.DataWindowObject = "dw_bill_clientaccept_fath_foot";

			dw_tree.DataWindowObject = "dw_bill_clientaccept_fath_tree";

			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "code";
			// This expression matches blank detail rows; the line import in dw_1_ItemChanged uses
			// the same test to reuse an empty row before appending one.
			dw_2.is_FindStr = "(isnull(code) or code='')";

			
		}




		//toolstrip按键处理
		public override void RightMenuClicked(Object sender, EventArgs  e)
		{
			// Reads the clicked button's Tag, builds the bill list for the proc dialog, runs the
			// conversion procedure per chosen id and updates the matching header rows.
			string ls_null,ls_id, ls_sql,ls_operatorcode,ls_billid,ls_data,ls_treasurer;
			ls_null = string.Empty;
			ls_id = string.Empty;
			ls_sql = string.Empty;
			ls_operatorcode = string.Empty;
			ls_billid = string.Empty;
			ls_data = string.Empty;
			ls_treasurer = string.Empty;
			string ls_ret = string.Empty;
			string keyvalue = string.Empty;
			int li_rownum = 0;

			// With no bill loaded, every click returns here, including ones the base handler would
			// otherwise process.
			if (is_billid==string.Empty)
				return;

			// Only a Button supplies a key; any other sender leaves keyvalue empty, which skips
			// the switch and reaches the base handler.
			if (sender is Button)
			{
				var o = sender as Button;
				keyvalue = o.Tag.ToString();
			}


			switch (keyvalue)
			{
				case "转销售单":
					// With no header rows the click is consumed and the base handler is not
					// called.
					if (dw_1.RowCount > 0)
					{
						w_bill_proc_choose frw = new w_bill_proc_choose();
						frw.iw_parent = this.WindowName;
						frw.StyleList = "";
						frw.PrintCode = "";
						frw.is_billid = is_billid;
						ls_data = "";
						// Builds one tab-separated line per header row that has an id: "1\tid\t0"
						// when treasurer is empty, "0\tid\t1" otherwise. For example, row A with
						// no treasurer and row B with one give "1\tA\t0\n0\tB\t1\n".
						for (int i = 1; i <= dw_1.RowCount; i++)
						{
							ls_treasurer = dw_1.IsItemNull(i, "treasurer") ? string.Empty : dw_1.GetItemString(i, "treasurer");
							ls_id = dw_1.IsItemNull(i, "id") ? string.Empty : dw_1.GetItemString(i, "id");
							if (ls_id == string.Empty)
								continue;
							if (ls_treasurer == string.Empty)
							{
								ls_data += string.Format("1\t{0}\t0\n", ls_id);
							}
							else
								ls_data += string.Format("0\t{0}\t1\n", ls_id);
						}
						if (ls_data == string.Empty)
							return;
						frw.iw_data = ls_data;

						// The dialog receives the bill id in Tag, and the chosen result also comes
						// back through Tag.
						frw.Tag = is_billid;
						frw.is_LibraryList = this.is_LibraryList;

						DialogResult li_ret = frw.ShowDialog();
						if (li_ret != DialogResult.OK || frw.Tag == null)
							return;
						
						ls_ret = frw.Tag.ToString();
						// A result shorter than ten characters is treated as no selection.
						if (ls_ret.Length < 10)
							return;


						// Wrapping the result in commas makes "%,id,%" match whole ids only. For
						// example, ",A1,A12," matches id A1 but not A, and the query lists chosen
						// acceptance bills that already have a treasurer.
						ls_sql = string.Format("select id from billdata_fath where ',{0},' like concat('%,',billdata_fath.id,',%') and billdata_fath.bill_type='客户验收单' and treasurer is not null and treasurer<>'' ", ls_ret.Replace("'", "''"));

						ls_data = zg.GetSQLResult(ls_sql);

						// A result of eight characters or more counts as a hit; the question
						// defaults to No, so pressing Enter cancels the whole run.
						if (ls_data.Length >= 8)
						{
							if (MessageBox.Show("单据" + ls_data + "\r\n已生成过出库单，是否确定继续？", "询问",
										MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
								return;
						}

						ls_data = string.Empty;
						string cr = string.Empty;
						// Each non-empty id is processed on its own. Procedure outputs are joined
						// without line breaks for the final message, and the progress box shows
						// the id being handled.
						foreach (var a in ls_ret.Split(','))
						{
							if (a == string.Empty)
								continue;
							u_infobox.setinfo("正在处理票据" + a + "......");
							ls_sql = string.Format("execute up_clientaccept_treasurer '{0}','{1}','{2}'", SYS.corpid, a.Replace("'", "''"), op_code);
							cr = zg.GetProcResult(ls_sql);
							ls_data += cr.Replace("\r\n", "").Replace("\n", "");
							ls_null = string.Format("id='{0}'", a);
							// Only ids that are present in dw_1 get their displayed row updated;
							// the others are still processed by the procedure.
							li_rownum = dw_1.FindRow(ls_null, 1, dw_1.RowCount);
							if (li_rownum > 0)
							{
								// The verifier and its date are filled only when empty, so an
								// earlier verifier is kept, while treasurer and tre_date are
								// always overwritten.
								ls_treasurer = dw_1.IsItemNull(li_rownum, "verifier") ? string.Empty : dw_1.GetItemString(li_rownum, "verifier");
								if (ls_treasurer == string.Empty)
								{
									dw_1.SetItemString(li_rownum, "verifier", op_name);
									dw_1.SetItemDateTime(li_rownum, "ver_date", DateTime.Now);
								}
								dw_1.SetItemString(li_rownum, "treasurer", op_name);
								dw_1.SetItemDateTime(li_rownum, "tre_date", DateTime.Now);
								// Marking the row NotModified keeps these display-only edits from
								// being treated as pending changes to save.
								dw_1.SetRowStatus(li_rownum, DataBuffer.Primary, RowStatus.NotModified);
							}
						}
						u_infobox.setinfo("");

						MsgBox.Show("票据生成成功，请在客户批发销售单中查询:" + (ls_data));

						return;
					}
					return;
			}
			base.RightMenuClicked(sender, e);
		}

		//dw_1
		#region dw_1 event
		public override void dw_1_ItemChanged(Object sender, ItemChangedEventArgs e)
		{
			// Validates header edits first, then handles side effects per column: importing a
			// source bill, deriving client from provider, defaulting import and refiltering
			// providers.
			int li_rc = 0;
			DataWindowChild dwc_src;
			string ls_code, ls_sql, ls_billid, ls_provider, ls_contractid, import_code, ls_export, orcode, filter;
			List<xdic> scr = new List<xdic>();
			ls_code = string.Empty;
			ls_sql = string.Empty;
			ls_billid = string.Empty;
			ls_provider = string.Empty;
			ls_contractid = string.Empty;
			import_code = string.Empty;
			ls_export = string.Empty;
			filter = string.Empty;
			orcode = SYS.organ_code;


			switch (e.ColumnName)
			{
				case "billid":
					// The quote-escaped value is reused by every later query and filter built for
					// this bill id.
					ls_billid = e.Data;

					ls_billid = ls_billid.Replace("'", "''");
			
						// 查订单信息
						ls_sql = string.Format("select import,provider,contractid,acctype,busdate,remark,ifnull(verifier,'') as verifier,(select organ from sys_depart where sys_depart.code=billdata_fath.import) as organ,recdate from billdata_fath where id='{0}' and bill_type='批发出库单'",
							ls_billid);
						// Loads the outbound bill header, including its verifier (empty when null)
						// and the organ of its import department.
						scr = (zg.GetSQLJSon(ls_sql) as List<xdic>
							);
						// An unknown bill id returns here with the action unchanged, so the typed
						// value is accepted without importing anything.
						if (scr.Count < 1)
							{ return; } break;


				case "provider":
					dwc_src = dw_1.GetChild(e.ColumnName);
					// The code must exist in the currently filtered provider list, otherwise the
					// edit is rejected.
					li_rc = dwc_src.FindRow("code='" + e.Data + "'", 1, dwc_src.RowCount);
					if (li_rc <= 0)
					{
						MessageBox.Show("无效的供应商编号！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;

				case "export":
					DataWindowChild dwc_export_organ;
					dwc_export_organ = dw_1.GetChild(e.ColumnName);
					// An export code is valid only if it belongs to the current organ and its
					// nature is not M3.
					ls_export = string.Format("organ_code='{0}' and code='{1}' and nature<>'M3'", SYS.organ_code, e.Data);
					li_rc = dwc_export_organ.FindRow(ls_export, 1, dwc_export_organ.RowCount);
					if (li_rc <= 0)
					{
						MessageBox.Show("无效的供应商编号！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;

				case "client":
					dwc_src = dw_1.GetChild(e.ColumnName);
					li_rc = dwc_src.FindRow("code='" + e.Data + "'", 1, dwc_src.RowCount);
					if (li_rc <= 0)
					{
						MessageBox.Show("无效的收货部门！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;

				default:
					break;
			}
		

			DataWindowChild dwc_export_id;

			if (e.ColumnName == "billid")
			{
				// Counts other header rows already sourced from this bill by searching the rows
				// before and after the current one. For example, with the current row at 3 of 5,
				// rows 1–2 and 4–5 are searched, and li_rc becomes positive if any match.
				filter = string.Format("sourceid='{0}'", ls_billid);
				if (dw_1.il_CurrentRow > 1)
					li_rc = dw_1.FindRow(filter, 1, dw_1.il_CurrentRow - 1);
				if (dw_1.il_CurrentRow < dw_1.RowCount)
					li_rc += dw_1.FindRow(filter, dw_1.il_CurrentRow + 1, dw_1.RowCount);

				// A count that starts with "0" means no saved acceptance bill references this
				// order yet; otherwise, or on a duplicate row, the user must confirm.
				ls_sql = string.Format("select count(*) from billdata_fath where billid='{0}' and bill_type='{1}'", ls_billid, is_bill_type);
				ls_code = zg.GetString(ls_sql);
				if (!ls_code.StartsWith("0") || li_rc > 0)
				{
					if (MessageBox.Show("订单已收货,是否确定继续?", "询问",
							MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
				}

				//订单数据
				List<xdic> temp = scr;
				// A source bill without a provider stops the import silently, leaving the bill id
				// accepted.
				if (ForestJson.GetItem(temp[0], "provider") == string.Empty)
					return;
				if (ForestJson.GetItem(temp[0], "verifier") == string.Empty)
				{
					MsgBox.ShowError("订单未审核,不允许转验收单!");
					e.Action = ItemChangedAction.Reject;
					return;
				}
				// The validity window comes from the w_bill_order "losedays" config and falls back
				// to 7 days when it is missing, not numeric or not positive.
				string maxDays_trim=GetWindowConfig("w_bill_order", "losedays", "message", "");
				int maxDays = 0;
				if (base_function.IsNumber(maxDays_trim))
					maxDays = int.Parse(maxDays_trim);
				if (maxDays <= 0)
					maxDays = 7;

				// The bill is expired only when its business date is before today and recdate plus
				// the window is also before today. For example, recdate 10 days ago with 7 days
				// gives 3 days ago, which is before today, so it is rejected.
				if (temp[0].GetDateTime
					("busdate") < DateTime.Today && temp[0].GetDateTime("recdate").AddDays(maxDays) < DateTime.Today) 
				{
					MsgBox.ShowError("订单已过有效期,不允许验收!");
					e.Action = ItemChangedAction.Reject;
					return;
				}
				
				// Once any detail row has a code, the source bill can no longer change, so lines
				// from two bills never mix.
				if (dw_2.FindRow("code<>''",1,dw_2.RowCount) > 0)
				{
					MsgBox.ShowWarning("票据已录入数量,不允许更改!");
					e.Action = ItemChangedAction.Reject;
					return;
				}
				// 采配配置
				string cbgz;
				cbgz = GetWindowConfig("CostpriceRule", "message", "");


				// 设置供应商编号
				ls_provider = ForestJson.GetItem(temp[0], "provider"); ls_contractid = ForestJson.GetItem(temp[0], "contractid");
				import_code = ForestJson.GetItem(temp[0], "import");
				dw_1.SetItemString(dw_1.il_CurrentRow, "provider", ls_provider);
				dw_1.SetItemString(dw_1.il_CurrentRow, "contractid", ls_contractid);
				dw_1.SetItemString(dw_1.il_CurrentRow, "import", import_code);

				dw_1.SetItemString(dw_1.il_CurrentRow, "acctype", temp[0].GetString("acctype"));

				//设置部门备注
				dw_1.SetItemString(dw_1.il_CurrentRow, "remark", temp[0].GetString("remark"));
				
				//将批发销售单下商品填入配货商品列表中。
				ls_sql = string.Format(@"select 
	order_chi.code,
	order_chi.amount,
	order_chi.amount as min_stock,
	order_chi.costprice,
	commodity.costprice as comm_costprice,
	(case when ifnull(commodity.conversion,0)<=0 then 1 else commodity.conversion end) as conversion,
	(select specicost_info.spec_costprice from specicost_info where specicost_info.code=order_chi.code 
			and specicost_info.provider='{1}' and specicost_info.contractid='{2}' 
			and specicost_info.organ='{3}'
			and specicost_info.enddate>='{4}'
			and specicost_info.startdate<=date_format(now(),'%Y-%m-%d')
		order by specicost_info.spec_costprice limit 1) as spec_costprice,
    order_chi.batch_price as price,
	order_chi.makedate,
	order_chi.validate
from billdata_chi order_chi,commodity where order_chi.id='{0}' and commodity.code=order_chi.code and commodity.state<>'删除' order by order_chi.tick,order_chi.nd",
						ls_billid, ls_provider.Replace("'", "''"), ls_contractid.Replace("'", "''"), orcode, temp[0]["busdate"]);

				// The query returns the source lines whose commodity is not deleted, in tick/nd
				// order. Conversion becomes 1 when it is not positive, and spec_costprice is the
				// lowest special cost still valid for this provider, contract and organ.
				var retlist = zg.GetSQLJSon(ls_sql) as List<xdic>;
				if (retlist.Count <= 0)
					return;
				
				// Nothing is copied unless the user confirms.
				if(MessageBox.Show("是否将批发出库商品转入客户验收单？","提示",
				                   MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)!=DialogResult.Yes)
					return;
				double costprice_def = 0;
				try
				{
					EnableRetrieved = false;
					dw_2.SetRedrawOff();
					foreach(var o in retlist)
					{
						ls_code = o.GetString("code");
						// Codes already in dw_2 are skipped, so a code that repeats in the source
						// keeps only its first line.
						li_rc = dw_2.FindRow("code='" + ls_code + "'", 1, dw_2.RowCount);
						if (li_rc > 0)
							continue;



						// A blank row is reused before a new one is appended at the end with
						// InsertRow(0).
						li_rc = dw_2.FindRow("isnull(code) or code=''", 1, dw_2.RowCount);


						if (li_rc <= 0)
							li_rc = dw_2.InsertRow(0);

						// The code goes in through SetText and AcceptText so dw_2's item-changed
						// handling fills the commodity data; if that rejects the code, the row is
						// deleted and the line skipped.
						dw_2.ScrollToRow(li_rc);
						dw_2.SetColumn("code");
						dw_2.SetText(ls_code);
						if (!dw_2.AcceptText())
						{
							dw_2.DeleteRow(li_rc);
							continue;
						}

						dw_2.SetItemDecimal(li_rc, "amount", o.GetDecimal("amount"));
						// costprice_def is reset for each line and then always taken from the
						// source line's costprice, so sum_cost = amount × costprice. For example,
						// 12 × 3.5 gives 42.
						costprice_def = 0;
						if (costprice_def <= 0)
							costprice_def = o.GetDouble("costprice");
						dw_2.SetItemDouble(li_rc, "sum_cost", ForestJson.GetItemDouble(o, "amount")*costprice_def);
						dw_2.SetItemDouble(li_rc, "price", ForestJson.GetItemDouble(o, "price"));
						// Production and expiry dates are copied only when the source line has
						// them.
						if (o["makedate"] != null)
							dw_2.SetItemDateTime(li_rc, "makedate", o.GetDateTime("makedate"));
						if (o["validate"] != null)
							dw_2.SetItemDateTime(li_rc, "validate", o.GetDateTime("validate"));
					}
				}
				finally
				{
					EnableRetrieved = true;
					dw_2.SetRedrawOn();
				}
				return;
			}

			// 如果更换供应商，则供应商经营机构也随之更换
			if (e.ColumnName == "provider")
			{
				// The client is the provider code minus its last two characters. For example,
				// provider "123456" gives client "1234", matching the six- and four-character
				// codes kept by the list filters.
				dw_1.SetItemString(e.RowNumber, "client", e.Data.Substring(0, e.Data.Length - 2));
				return;
			}
			

			// 如果更换供应商的首位编号，则将对应机构输入框文本导入
			if (e.ColumnName == "export")
			{
				// When the current organ has no M3 department in the import list, the export code
				// is written into import instead.
				dwc_export_id = dw_1.GetChild("import");
				ls_export = string.Format("organ_code='{0}' and nature='M3'", SYS.organ_code);
				li_rc = dwc_export_id.FindRow(ls_export, 1, dwc_export_id.RowCount);
				// 如果收货机构列表中无此供应商机构则自动插入
				if (li_rc <= 0)
				{
					dw_1.SetItemString(e.RowNumber, "import", e.Data);
				}
				return;
			}

			if (e.ColumnName == "client")
			{
				// Changing the client clears the provider and limits the provider list to codes of
				// six or more characters starting with the client. If exactly one remains, it is
				// picked automatically.
				dw_1.SetItemNull(e.RowNumber, "provider");
				dwc_src = dw_1.GetChild("provider");
				dwc_src.SetFilter(string.Format("(code like '{0}%') and len(code)>=6", e.Data));
				dwc_src.Filter();
				if (dwc_src.RowCount == 1)
					dw_1.SetItemString(e.RowNumber, "provider", dwc_src.GetItemString(1, "code"));
				return;
			}

			// The base handler runs only for columns that none of the branches above return from.
			base.dw_1_ItemChanged(sender, e);
		}

		public override void dw_1_ItemFocusChanged(Object sender, ItemFocusChangedEventArgs e)
		{
			string ls_provider;
			DataWindowChild dwc_child;
			string ls_sql;
			string ls_tabsequence;
			bool ib_enableimport;

			// Refilters each drop-down as it gains focus so that it reflects the other header
			// values at that moment.
			switch (e.ColumnName)
			{
				case "provider":
					if (!dw_1.IsItemNull(dw_1.il_CurrentRow, "client"))
						ls_provider = dw_1.GetItemString(dw_1.il_CurrentRow, "client");
					else
						ls_provider = string.Empty;
					dw_1.SetRedrawOff();
					dwc_child = dw_1.GetChild("provider");
					// With no client chosen, the prefix is empty and "like '%'" lets every
					// six-character or mj='是' provider through.
					ls_sql = string.Format("(code like '{0}%') and (len(code)=6 or mj='是')", ls_provider);
					dwc_child.SetFilter(ls_sql);
					dwc_child.Filter();
					dw_1.SetRedrawOn();
					return;

					case "client":
					dwc_child = dw_1.GetChild("client");
					ls_sql = string.Format("len(code)=4 or mj='否'");
					dwc_child.SetFilter(ls_sql);
					dwc_child.Filter();
					return;

					case "import":
					// The import list is refiltered only when the column's tab sequence is a
					// positive number.
					ls_tabsequence = dw_1.Describe("import.tabsequence");
					if (base_function.IsNumber(ls_tabsequence))
						ib_enableimport = int.Parse(ls_tabsequence) > 0;
					else
						ib_enableimport = false;
					if (ib_enableimport)
					{
						DataWindowChild dwc_import;
						dwc_import = dw_1.GetChild("import");
						ls_sql = string.Format("organ_code='{0}' and nature='M3'", SYS.organ_code);
						dwc_import.SetFilter(ls_sql);
						dwc_import.Filter();
					}
					return;


			}

			// The base focus handler runs only for columns not handled above.
			base.dw_1_ItemFocusChanged(sender, e);
		}

		public override void dw_1_DoubleClick(Object sender, EventArgs e)
		{
			string ls_sql, ls_id, wp;
			
			ls_sql = string.Empty;
			ls_id = string.Empty;
			wp = string.Empty;


			switch (dw_1.CurrentObject)
			{
				case "billid":
					// The source-bill picker opens only for a loaded bill that is not yet
					// verified; otherwise the double-click falls through to the base handler.
					if (is_billid != string.Empty && !ib_verify)
					{
						dw_1.OnDoubleClickClipboard = false;

						// With no provider, "%" makes the like clause match every provider.
						wp = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? "%" : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
					
						// Lists up to 100 wholesale outbound bills from the last year for this
						// provider whose import department belongs to the current organ, with
						// quantity, cost and price totals summed from their lines.
						ls_sql = string.Format(@"
  SELECT billdata_fath.id,
		billdata_fath.busdate,
		billdata_fath.client,
		billdata_fath.provider,
		bc.amount as amount,
		bc.sum_cost as sum_cost,
		bc.sum_price as sum_price,
		remark
from billdata_fath INNER JOIN (select corpid,id,sum(amount) as amount,sum(amount*costprice) as sum_cost,sum(amount*batch_price) as sum_price from billdata_chi group by corpid,id) as bc on bc.id=billdata_fath.id
WHERE billdata_fath.busdate>=date_add(date_format(now(),'%Y-%m-%d'),INTERVAL -1 year)
	and billdata_fath.bill_type='批发出库单'
	and billdata_fath.provider like '{1}'
	and exists(select 1 from sys_depart where sys_depart.organ_code='{0}' and sys_depart.code=billdata_fath.import)
limit 100
",SYS.organ_code,wp.Replace("'", "''"));
						// Import departments that the operator's permissions mark as "部门"/"禁用" are
						// excluded from the list.
						var disablers = this.operator_pur?.FindAll(
								row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");

						if (disablers != null && disablers.Count > 0)
						{
							string vals = "'" + string.Join("','", disablers.Select(row => row.GetString("subapp_id"))) + "'";
							string where = string.Format(" and billdata_fath.import not in ({0}) ", vals); //组合查询条件
							ls_sql = base_function.gf_add_where(ls_sql, where);
						}

						var frw = new w_basic_multiple_choose();
						frw.is_LibraryList = this.is_LibraryList;
						frw.dataobject = "dw_clientid_choose";
						frw.Tag = zg.GetSQLJSon(ls_sql) as List<xdic>;
		
						DialogResult li_ret = frw.ShowDialog();
						if (li_ret != DialogResult.OK || frw.Tag == null)
							return;
						// The picker can return a string, a list whose ids are joined with commas,
						// or a single row.
						var o = frw.Tag;
						if (o is string)
						{
							ls_id = o as string;
						}
						else if (o is List<xdic>)
						{
							var rwms = o as List<xdic>;
							ls_id = string.Join(",", rwms.Select(rs => rs.GetString("id")));
						}
						else if (o is xdic)
						{
							ls_id = (o as xdic).GetString("id");
						}
						if (ls_id == string.Empty)
							return;
						ItemChangedEventArgs venum;
						// Runs the same validation and import as a typed bill id, and writes the
						// id only if that handling did not reject it.
						venum = new ItemChangedEventArgs(dw_1.il_CurrentRow, "billid", ls_id, 0);

						dw_1_ItemChanged(sender, venum);
						if (venum.Action != ItemChangedAction.Reject)
							dw_1.SetItemString(dw_1.il_CurrentRow, "billid", ls_id);
						return;
					}
					break;
			}
			// Clipboard copy on double-click is turned back on for every other column or state.
			dw_1.OnDoubleClickClipboard = true;

			base.dw_1_DoubleClick(sender, e);
		}
		#endregion



		//dw_2
		#region dw_2 event
			public override void dw_2_ItemChanged(Object sender, ItemChangedEventArgs e)
		{
			// Turns an entered commodity code into one or more filled detail lines, expanding
			// clothing items into their detail commodities and merging commodity info into each
			// line.
			string ls_code, ls_provider, ls_ret, ls_sql, ls_null, ls_column, sql, barcode, ls_errmsg, organ;
			
			int li_ret = 0;
			xdic remind = new xdic();
			List<xdic> dic=null;
			object temp_object = null;
			ls_code = string.Empty;
			ls_provider = string.Empty;
			ls_ret = string.Empty;
			ls_sql = string.Empty;
			ls_null = string.Empty;
			ls_column = string.Empty;
			ls_errmsg = string.Empty;
			// Edits are ignored when there is no current header row or the bill is verified, and
			// they are rejected until a provider is set.
			if (dw_1.RowCount <= 0)
				return;

			if (dw_1.il_CurrentRow <= 0)
				return;


			if (ib_verify)
				return;

			ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");

			if (ls_provider == string.Empty)
			{
				MsgBox.Show("请先输入客户!");

				e.Action = ItemChangedAction.Reject;
				return;
			}
			organ = SYS.organ_code;

			switch (e.ColumnName)
			{
				case "code":
					// User typing goes through the commodity search; an application-raised event
					// instead takes the first row already in dw_commodity_list.
					if (!IsAppEvent)
					{
						remind["sender"] = (sender as n_dwobject)?.Name;
						temp_object = GetCommodityList(e.Data, remind,true);
						// A returned row with code "cancel" means the search was cancelled, so the
						// edit is rejected.
						if (temp_object is xdic && (temp_object as xdic).GetString("code") == "cancel")
						{
							e.Action = ItemChangedAction.Reject;
							return;
						}
						else if (temp_object is List<xdic>)
						{
							dic = temp_object as List<xdic>;
						}
						{
							// 移除服装商品
							var clothes = dic?.FindAll(row => row.GetString("nature") == "服装商品");
							// Clothing items are removed from the result and replaced by their
							// normal-state detail commodities, each given a barcode and DrugCode
							// looked up from comm_barcode.
							if (clothes != null && clothes.Count > 0)
							{
								var ctks = "'" + string.Join("','", clothes.Select(row => row.GetString("code").Replace("'", "''"))) + "'";
								sql = string.Format("select * from commodity where code in (select code from commodity_chi where id in ({0})) and state='正常'", ctks);
								var temp_items = zg.GetSQLJSon(sql) as List<xdic>;
								// 移除普通商品
								foreach (var cl in clothes)
								{
									dic.Remove(cl);
								}
								var ics = temp_items.FindAll(row => row.GetString("nature") == "服装商品明细");
								foreach (var v in ics)
								{
									var item = v; string bc, dcode;
									bc = item.GetString("code");
									sql = string.Format("select barcode from comm_barcode where code in (select id from commodity_chi where code='{0}')", bc.Replace("'", "''"));
									barcode = zg.GetString(sql);
									item["barcode"] = barcode; item["code"] = bc;
									sql = string.Format("select barcode from comm_barcode where code='{0}'", bc.Replace("'", "''"));
									dcode = zg.GetString(sql);
									item["DrugCode"] = dcode;
									// Removing and re-adding the same row moves it to the end of
									// temp_items; the loop walks ics, so this does not disturb the
									// iteration.
									temp_items.Remove(v);
									temp_items.Add(item);
								}

								//确定子商品
								if (temp_items.Count > 1)
								{
									w_commodity_choose frw = new w_commodity_choose();
									frw.dw_1.LibraryList = this.is_LibraryList;
									frw.dw_1.DataWindowObject = this.dw_commodity_list.DataWindowObject;
									frw.is_corpid = SYS.corpid;
									frw.Tag = temp_items;
									frw.MultipleChoose = true;
									DialogResult dr_ret = frw.ShowDialog();
									if (dr_ret != DialogResult.OK || frw.Tag == null)
										return;

									object os = frw.Tag;
									if (os is List<xdic>)
									{
										clothes = frw.Tag as List<xdic>;
									}
									else if (os is xdic)
									{
										List<xdic> temp_list = new List<xdic>();
										temp_list.Add(frw.Tag as xdic);
										clothes = temp_list;
									}
									dic.AddRange(clothes);
								}
								else
									dic.AddRange(temp_items);
							}
						}
					}
					else
					{
						if (dw_commodity_list.RowCount > 0)
							dic = dw_commodity_list.ExportJson(1, 1, "", "");
					}


					// A null list rejects the edit and shows the search's Errmsg, or a default
					// message when none is given.
					if (dic == null)
					{
						ls_errmsg = remind?.GetString("Errmsg");
						if (string.IsNullOrEmpty(ls_errmsg))
							ls_errmsg = "无效的商品编号";
						e.Action = ItemChangedAction.Reject;
						MsgBox.Show(ls_errmsg);
						return;
					}
						else
					{
						remind = this.NewRequestJson("", (remind==null)?new xdic("sender", (sender as Control)?.Name) : remind);
						foreach (var a in dic)
						{
							remind["code"] = a["code"];
							remind["barcode"] = a["main_barcode"];
							remind["nature"] = a["nature"];

							// Each item is refreshed from the commodity service, and a call that
							// does not complete rejects the edit.
							ls_ret = zg.GetCommodityInfo(remind);
							if (zg.IsCompleted != 1)
							{
								e.Action = ItemChangedAction.Reject;
								return;
							}
							xdic temp_json = g.xjson.to_object(ls_ret) as xdic;
							// The returned barcode is dropped so that the item's own barcode
							// stays.
							temp_json.Remove("barcode");
							foreach(var k1 in temp_json)
							{
								switch (k1.Key.ToLower())
								{
									// A returned provider overwrites the item's provider only when
									// it is not empty and not "主供应商"; every other key is copied as
									// returned.
									case "provider":
										if (k1.Value != null && k1.Value.ToString() != "主供应商" && k1.Value.ToString() != string.Empty)
										{ }
										else
											continue;
										break;

								}
								a[k1.Key] = k1.Value;
							}

							if(!VerifyCommodityInfo(a, null, null))
							{
								e.Action = ItemChangedAction.Reject;
								return;
							}

							ls_code = a.GetString("code");

							if (ls_code == string.Empty)
								continue;



							// Extra commodity info may come back as one row, an array or a list,
							// and only its first element is merged into the item.
							var temp = GetCommodityInfoEx(zg,a);
							if (temp != null)
							{
								object[] temps = null;

								if (temp is xdic)
									temps = new object[] { temp as xdic };
								else if (temp is object[])
									temps = temp as object[];
								else if (temp is IList<object>)
									temps = (temp as IList<object>).ToArray();

								if (temps != null && temps.Length > 0)
								{
									var d = temps[0] as xdic; 
									foreach (var o in d)
									{
										a[o.Key] = o.Value;
									}
								}
							}

							

							// li_ret starts at 0, so the first item fills the edited row. Later
							// items append new rows. For example, with RowNumber 3, the first item
							// goes to row 3, li_ret becomes 4, and since 4 > 3 the next item is
							// appended.
							if (li_ret > e.RowNumber)
								li_ret = dw_2.InsertRow(0);
							else
								li_ret = e.RowNumber;

							var cancel = DataWindowCheckBeforeChanged(dw_2, li_ret, e.ColumnName, ls_code, ref ls_errmsg);
							if (!cancel)
							{
								e.Action = ItemChangedAction.Reject;
								return;
							}

							dw_2.SetItemString(li_ret, "code", ls_code);
							// The code has already been written with SetItemString, so the typed
							// text is discarded while the focus may still move.
							e.Action = ItemChangedAction.RejectAndAllowFocusChange;


							ls_column += ",code,";
							cancel = SetDataWindowCommodityInfo(dw_2, li_ret, a,false,ls_column);
							if (!cancel)
							{
								e.Action = ItemChangedAction.Reject;
								return;
							}

							cancel = SetDataWindowCommodityExInfo(dw_2, li_ret, a);
							if (!cancel)
							{
								e.Action = ItemChangedAction.Reject;
								return;
							}


							// Records which row each item landed in.
							a["line_no"] = li_ret;
							li_ret++;
						}
					}
						

					break;
			}

			
		}
		#endregion

	}
}
