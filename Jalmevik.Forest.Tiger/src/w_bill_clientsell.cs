/*
 * The form extends w_bill_sell to edit client wholesale bills. The constructor registers the
 * window's settings and a row-focus handler, and ue_initializtion binds the head, detail, foot and
 * tree DataWindows to sell_fath/sell_chi and applies those settings. CreateComponent and ue_resize
 * keep dw_4 pinned to the right edge of the second panel. When the detail's focused row or its
 * code changes, DisplayProviderPirceInfo fills dw_4 on a background thread with the newest
 * verified acceptance records for that code, remembering which codes were fetched. The right-click
 * menu gains a goods summary that lets the user pick bills and opens a per-commodity report.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Data;
	using System.Linq;
	using System.Windows.Forms;
	using System.Threading;
	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
	using g;
	using System.Runtime.Remoting;
	using Microsoft.VisualBasic;
	using System.Net.Sockets;

	/// <summary>
	/// 客户销售(w_bill_clientsell)
	/// </summary>
	internal class w_bill_clientsell:w_bill_sell
    {
        /// <summary>
        /// Codes whose acceptance rows were already imported into dw_4; for these only the filter
        /// is reapplied, so dw_4 keeps rows of every fetched code and the filter shows one code at
        /// a time. Nothing in this class removes entries.
        /// </summary>
        List<string> CodeRetrieved = new List<string>();
        /// <summary>
        /// Codes being handled by a running lookup thread; while this list is non-empty
        /// DisplayProviderPirceInfo starts no thread, so a request made during that time is
        /// dropped, not queued.
        /// </summary>
        List<string> _codelist = new List<string>();
        /// <summary>
        /// Connection used by the background lookups, cloned from zg on the first lookup and
        /// reopened there whenever it is not connected.
        /// </summary>
        HttpConnection hc1 = null;
		#region 构造&初始化
		public w_bill_clientsell()
			: base()
        {
            // Each xdic is one setting: code is the key read back through GetWindowConfig, and
            // value lists the options as label, tab, stored value, each pair ended by '/';
            // ue_initializtion compares the stored values 资料进价 and YES.
            var items = new List<xdic> {
				new xdic{
					{"code","PriceMode"},
					{"title","默认售价方式"},
					{"type","listbox"},
					{"value","最后销售价\t最后销售价/主批发价\t主批发价/普通售价\t普通售价/会员价销售\t会员价销售/客户供价\t客户供价/"},
					{"default",""},
					{"tips",""}
				},
                new xdic{
					{"code","MaxPfMode"},
					{"title","批发模式"},
					{"type","listbox"},
					{"value","收银模式\t收银模式/收银加点模式\t收银加点模式/"},
					{"default",""},
					{"tips",""}
				},
                new xdic{
					{"code","mlv_fs"},
					{"title","毛利率取值方式"},
					{"type","listbox"},
					{"value","库存成本\t库存成本/资料进价\t资料进价/"},
					{"default","库存成本"},
					{"tips",""}
				},
                new xdic{
					{"code","AllowSTime"},
					{"title","允许修改时间"},
					{"type","checkbox"},
					{"text","允许修改时间"},
					{"value","允许修改时间\tYES/允许修改时间\tNO"},
					{"default","NO"},
					{"tips",""}
				},
                 new xdic{
					{"code","OrderSell"},
					{"title","控制客户订单重复销售"},
					{"type","checkbox"},
					{"text","控制订单重复销售"},
					{"value","控制订单重复销售\tYES/控制订单重复销售\tNO"},
					{"default","NO"},
					{"tips","勾选后,客户订单第一次货没有销售,也不再允许销售!"}
				},
				new xdic{
					{"code","remark"},
					{"title","备注"},
					{"type","text"},
					{"value",""},
					{"default",""}
				}


			};
			(appconfig[this.ClassName] as xdic)["ApplicationConfig"] = items;
			// Moving between detail rows refreshes dw_4 through DisplayProviderPirceInfo,
			// alongside code edits handled in dw_2_ItemChanged.
			this.dw_2.RowFocusChanged += new RowFocusChangedEventHandler(dw_2_RowFocusChanged);
		}
        public override void CreateComponent()
        {
            base.CreateComponent();
            // dw_4 is added on top of Panel2 with a fixed 200 by 160 size; only its horizontal
            // position is set later, in ue_resize.
            this.splitContainer1.Panel2.Controls.Add(this.dw_4);
            this.dw_4.Visible = true;
            this.dw_4.BringToFront();
            this.dw_4.BorderStyle = DataWindowBorderStyle.None;
            this.dw_4.Width = 200;
            this.dw_1.Padding = new Padding(0, 0, this.dw_4.Width, 0); // the head's grid ends where dw_4 begins
            this.dw_4.Height = 160;
            this.dw_4.ScrollBars = DataWindowScrollBars.Vertical;
          
        }
        /// <summary>初始化</summary>
        public override void ue_initializtion()
        {
            string ls_mode = string.Empty;
            // These tables are set before base.ue_initializtion runs; the procedures, bill code
            // and type below are assigned after it, so anything base assigns to them is
            // overwritten.
            this.DSTable = "sell_fath";
            this.FathTable = "sell_fath";
            this.DetailTable = "sell_chi";
            this.is_query_window = "dw_bill_clientsell_query";
            base.ue_initializtion();
            this.is_verify_proc = "up_sell_verify";
            this.is_cancel_proc = "up_sell_rollback";
            this.is_bill_code = "bill_072";
            this.is_bill_type = "客户批发销售单";
            // The title is the organ code from its third character on, plus the first two
            // characters of the bill's configured message; the organ code must be long enough or
            // Substring throws.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            this.dw_1.DataWindowObject = "dw_bill_clientsell_fath";
            this.dw_2.DataWindowObject = "dw_bill_sell_chi";
            this.dw_3.DataWindowObject = "dw_bill_clientsell_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_clientsell_fath_tree";
            ls_mode = GetWindowConfig("mlv_fs", "message", "");
            // With 资料进价, every compute_1 in compute_3's expression becomes costprice, so the
            // margin is computed from the detail's cost price column; e.g. an expression "sjprice
            // - compute_1" becomes "sjprice - costprice".
            if(ls_mode == "资料进价")
            {
                ls_mode = this.dw_2.Describe("compute_3.expression").Replace("compute_1", "costprice");
                this.dw_2.Modify("compute_3.expression=\"" + ls_mode + "\"");
            }
            this.dw_4.DataWindowObject = "dw_acceptlist_info";
            // Only the exact value YES widens busdate's mask to include the time; otherwise the
            // DataWindow's own mask stays.
            if(GetWindowConfig("","AllowSTime","message","") == "YES")
            {
                this.dw_1.Modify("busdate.editmask.mask='yyyy-mm-dd hh:mm:ss'");//允许修改时间
            }
            // Contains is a substring test on the literal list, so the corp id matches wherever it
            // appears in it; on a match sjprice and ml are shown at fixed x positions in
            // DataWindow units.
            if("502322,".Contains(SYS.corpid))
            {
                this.dw_2.Modify("sjprice.visible=1");
                this.dw_2.Modify("sjprice.x=6743");
                this.dw_2.Modify("ml.visible=1");
                this.dw_2.Modify("ml.x=7090");
            }
        }
        protected override void ue_resize()
        {
            base.ue_resize();
            // The guards stop repositioning while the form closes or before splitContainer1
            // exists.
            if(this.IsFormClosing)
                return;
            if(this.splitContainer1 == null)
                return;
            int w = this.splitContainer1.Panel2.Width;
            // Keeps dw_4 flush right: a Panel2 width of 900 puts it at x = 700.
            this.dw_4.Location = new Point(w - this.dw_4.Width, 0);
        }
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> menuItems = null;
            menuItems = base.CreateMenuList(as_menu);
            // The title must equal the case label in RightMenuClicked, which matches on the menu
            // item's Text.
            xdic item = new xdic { { "name", "m_commreport" }, { "title", "商品汇总统计" } };
            menuItems.Add(item);
            return menuItems;
        }
        #endregion
        public override bool ue_addtive()
        {
            bool isSuccess = false;
            isSuccess = base.ue_addtive();
            if(!isSuccess)
                return false;
            // After base adds the head row, posid, the operator as receid and the organ are filled
            // on the current row.
            dw_1.SetItemString(dw_1.il_CurrentRow, "posid", "SYSTEM");
            dw_1.SetItemString(dw_1.il_CurrentRow, "receid", op_code);
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            return isSuccess;
        }
        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            string ls_cond = string.Empty;
            if(js == null)
                js = new xdic();
            // Batch requests return the json untouched, skipping both base and the commodity
            // condition.
            if(as_type == "batch")
                return js;
            else
            {
                js = base.NewRequestJson(as_type, js);
                // Limits commodities to those with a sell_data row in state 正常 for the organ, or
                // for the depart when organ is empty; e.g. organ "" and depart "D1" give
                // "sell_data.depart='D1'", with single quotes doubled.
                ls_cond = string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.state='正常' and sell_data.{0}='{1}' ) ", js.GetString("organ")== string.Empty ? "depart": "organ", ((js.GetString("organ") == string.Empty ? js.GetString("depart"): js.GetString("organ")) ?? string.Empty).Replace("'", "''"));
                js["condition"] = ls_cond;
                return js;
            }
        }
        public override g.xdic GetExcelImportConfig(n_dwobject dwo = null)
        {
            var config = base.GetExcelImportConfig(dwo);
            // Maps spreadsheet header text onto detail columns, so a sheet's 食品名称 cell is imported
            // into code and 发货数量 into amount.
            config["价格（元）"] = "sjprice";
            config["食品名称"] = "code";
            config["发货数量"] = "amount";
            config["合计（元）"] = "sum_sell";
            return config;
        }
        #region 事件
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_code = string.Empty;
            string ls_client = string.Empty;
            string ls_desc = string.Empty;
            string ls_type = string.Empty;
            string ls_client_type = string.Empty;
            string ls_export = string.Empty;
            string ls_organ = string.Empty;
            string ls_mode = string.Empty;
            string ls_price = string.Empty;
            string ls_lstype = string.Empty;
            // Edits are ignored without a current head row or while the bill is being verified.
            if(!(this.dw_1.RowCount > 0))
                return;
            if(!(this.dw_1.il_CurrentRow > 0))
                return;
            if(this.ib_verify)
                return;
            // A null client is read as empty and rejects the edit before base runs.
            ls_client = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "client") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "client");
            ls_export = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "export") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "export");
            ls_organ = SYS.organ_code;
            //客户不能为空
            if(ls_client == string.Empty)
            {
                System.MsgBox.Show("请先输入客户!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            string ls_ctype = ls_client.Substring(0, 4);
            // Base handling runs only after the client check; if it rejects, the code refresh
            // below is skipped.
            base.dw_2_ItemChanged(sender, e);
            if(e.Action == ItemChangedAction.Reject)
            return;
            var ss1 = e.ColumnName;
            switch(e.ColumnName)
            {
                // Only a change to code refreshes the acceptance panel; other columns end after
                // base handling.
                case "code":
                    ls_code = this.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "code");
                    DisplayProviderPirceInfo(ls_code);
                    break;
            }//switch
        }
        #region 查询页面批发加点商品信息
        private void dw_2_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            string ls_code = string.Empty;
            // Row numbers of zero or less mean no row and are ignored; a null code is passed on as
            // empty.
            if(!(e.RowNumber > 0))
                return;
            ls_code = this.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "code");
            DisplayProviderPirceInfo(ls_code);
        }
        /// <summary>
        /// One lookup runs at a time, on a background thread, under a lock on hc1. A new code is
        /// queried, imported into dw_4 on the UI thread and recorded in CodeRetrieved; a known or
        /// empty code only reapplies the filter, so an empty code filters to code='' and shows no
        /// rows. The code stays in _codelist for 300 ms after the update, and any exception is
        /// logged and the code removed, so later calls can start again.
        /// </summary>
        private void DisplayProviderPirceInfo(string as_code)
        {
            string ls_filter = string.Empty;
            string ls_sql = string.Empty;
            if(this._codelist.Count < 1)
            {
                Thread thread = new Thread(() =>
                {
                    List<xdic> li = null;
                    try
                    {
                        // The filter selects this code's rows out of everything imported into dw_4
                        // so far.
                        ls_filter = "code='" + as_code + "'";
                        if(hc1 == null)
                            hc1 = zg.Clone()as HttpConnection;
                        lock(hc1)
                        {
                            _codelist.Add(as_code);

                            if(as_code != string.Empty && !CodeRetrieved.Contains(as_code))
                            {
                                if(!hc1.IsConnected)
                                    hc1.Open();
                                // Fetches the three newest acceptance bills (商品验收单) with a
                                // non-empty verifier that contain the code: date, bill id,
                                // provider and cost price, with quotes in the code doubled.
                                ls_sql = "select\r\n \tbilldata_fath.busdate,\r\n\tbilldata_fath.id,\r\n\tbilldata_fath.provider,\r\n\tbilldata_chi.costprice,\r\n\tbilldata_chi.code\r\n" + "from billdata_fath,billdata_chi\r\nwhere billdata_chi.code='" + (as_code ?? string.Empty).Replace("'", "''") + "'\r\n\tand billdata_chi.id=billdata_fath.id\r\n\tand billdata_fath.bill_type='商品验收单'\r\n\tand billdata_fath.verifier<>''\r\n\tand billdata_fath.verifier is not null\r\n" + "order by billdata_fath.busdate desc limit 3";
                                li = (hc1.GetSQLJSon(ls_sql)as List<xdic>);
                                Action action = () =>
                                {
                                    this.dw_4.SetRedrawOff();
                                    dw_4.ImportJson(li);
                                    this.dw_4.SetFilter(ls_filter);
                                    this.dw_4.Filter();
                                    this.dw_4.SetRedrawOn();
                                };
                                // Invoke runs the DataWindow update on the UI thread and waits for
                                // it, so the code is recorded as retrieved only after the import.
                                this.Invoke(action);
                                CodeRetrieved.Add(as_code);
                            }
                            else
                            {
                                Action action = () =>
                                {
                                    this.dw_4.SetRedrawOff();
                                    this.dw_4.SetFilter(ls_filter);
                                    this.dw_4.Filter();
                                    this.dw_4.SetRedrawOn();
                                };
                                this.Invoke(action);
                            }
                            // Keeps the code in _codelist for 300 ms, so calls arriving in that
                            // window start no thread.
                            Thread.Sleep(300);
                            _codelist.Remove(as_code);
                        }
                    }
                    catch(Exception ex)
                    {
                        xerr.save_exception(ex);
                        // Removing the code here keeps a failed lookup from blocking all later
                        // ones.
                        _codelist.Remove(as_code);
                    }
                });
                thread.IsBackground = true;
                thread.Start();
            }
        }
        #endregion
        #endregion
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_name = string.Empty;
            // Menu items are told apart by their Text; any other sender leaves the title empty and
            // goes to base.
            string ls_title = string.Empty;
            List<xdic> acc = null;
            string ls_sql = string.Empty;
            string ls_organ = string.Empty;
            string ls_idlist = string.Empty;
            if(sender is ToolStripMenuItem)
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                ls_title = item.Text;
            }
            switch(ls_title)
            {
                case "商品汇总统计":
                    // Exports every head row and keeps those with an id, so unsaved bills are left
                    // out.
                    acc = this.dw_1.ExportJson(1, this.dw_1.RowCount, "", "");
                    acc = acc.FindAll(delegate (xdic row)
                    {
                        return row.GetString("id") != string.Empty;
                    });//过滤处理
                    if(!(acc != null && acc.Count > 0))
                        return;
                    #region 商品查询
                    foreach(var row in acc)
                    {
                        // Every bill starts ticked in the chooser through the ifchoosed column.
                        row["ifchoosed"] = 1;
                    }
                    w_basic_multiple_choose form = new w_basic_multiple_choose();
                    form.is_LibraryList = is_LibraryList;
                    form.dataobject = dw_tree.DataWindowObject;
                    form.SelectColumn = "ifchoosed";
                    // Rows go to the chooser and the selection comes back through form.Tag; an
                    // empty list or a Tag that is not a list ends the command.
                    form.Tag = acc;
                    var diaResult = form.ShowDialog();
                    acc = form.Tag as List<xdic>;
                    #endregion
                    if(!(acc != null && acc.Count > 0))
                        return;
                    // Builds a quoted id list; ids A1 and B'2 give 'A1','B''2'.
                    ls_idlist = "'" + string.Join("','",
                    acc.Select(row => (row.GetString("id") ?? string.Empty).Replace("'", "''"))) + "'";
                    // Sums the chosen bills' details per organ and commodity. Cost for 联营 goods is
                    // amount × batch price × (100 − rate)%, otherwise amount × cost price; e.g. 10
                    // × 5 with rate 20 gives 40. ws_cost and ws_price apply the income and sale
                    // tax percentages, and stock_costprice is the organ's average cur_stock cost.
                    ls_sql = string.Format(
                        @"select 
							sell_fath.organ, 
							null as busdate,
							sell_chi.code,
							commodity.main_barcode,
							commodity.name,
							commodity.unit,
							commodity.costprice,
							commodity.price,
							commodity.memprice,
							commodity.sort,
							commodity.spec,
							commodity.conversion,
							sum(sell_chi.amount) as amount,
							sum(case when commodity.nature like '联营%' then sell_chi.amount * sell_chi.batch_price * (100 - ifnull(commodity.rate,0)) * 0.01 else  sell_chi.amount*sell_chi.costprice end) as sum_cost,
							sum(sell_chi.amount * sell_chi.batch_price) as sum_price,
							sum(case when commodity.nature like '联营%' then sell_chi.amount * sell_chi.batch_price * (100 - ifnull(commodity.rate,0)) * 0.01 else  sell_chi.amount*sell_chi.costprice end)*commodity.incometax*0.01 as ws_cost,
							sum(sell_chi.amount * sell_chi.batch_price)*commodity.saletax*0.01 as ws_price,
							commodity.incometax,
							commodity.saletax,
							commodity.mark,
							commodity.style,
							commodity.provider,
							(select disc_type from provider where code=commodity.provider) as acctype,
							(select jyfs from provider where code=commodity.provider) as jyfs,
							(select sum(sum_cost)/sum(amount) from cur_stock where cur_stock.organ=sell_fath.organ and cur_stock.code=commodity.code) as stock_costprice
						from sell_chi inner join commodity on commodity.code=sell_chi.code inner join sell_fath on sell_fath.id=sell_chi.id
						where sell_chi.id in ({0})
						group by
							sell_fath.organ,
							sell_chi.code,
							commodity.main_barcode,
							commodity.name,
							commodity.unit,
							commodity.costprice,
							commodity.price,
							commodity.memprice,
							commodity.sort,
							commodity.spec,
							commodity.conversion,
							commodity.incometax,
							commodity.saletax,
							commodity.mark,
							commodity.style,
							commodity.provider;", ls_idlist);
                    acc = (zg.GetSQLJSon(ls_sql)as List<xdic>);
                    // The grouped rows are handed to w_acc_sale as a child window titled 商品汇总统计.
                    this.OpenChildWindow("w_acc_sale", "M", "商品汇总统计", "", acc, true);
                    break;
                default:
                    // All other menu titles keep the base behaviour.
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
    }//class
}
