/*
 * Implements a wholesale batch-move bill window on top of the basic move bill. OnLoad narrows the
 * header's client dropdown to the current organ's M3 departments and remembers the code when
 * exactly one exists, and ue_addtive and dw_1_ItemChanged build on that. Typing a stock acceptance
 * id, or a comma list of them, into the panel box copies the export department's cur_stock rows
 * into detail dw_2, priced for the import department's client. SetDataWindowCommodityExInfo fills
 * missing batch and client prices. In verify mode, LoadDataWindowData starts a background thread
 * that copies detail rows missing locally from a central server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_batchmove : w_bill_basic_move
    {
        /// <summary>
        /// Child list of the header's client column, captured in OnLoad; ue_addtive refilters it,
        /// so OnLoad must have run before a new bill is added.
        /// </summary>
        Sybase.DataWindow.DataWindowChild idwc_client;
        string ls_filter = string.Empty;
        /// <summary>
        /// Holds the only eligible client code when the filtered list has exactly one row; stays
        /// empty otherwise, which makes ue_addtive refilter instead of presetting.
        /// </summary>
        string ls_client = string.Empty;

        /// <summary>
        /// Expression text read from the SYS_JDEXP config in ue_initializtion; when empty,
        /// SetDataWindowCommodityExInfo skips expression pricing.
        /// </summary>
        public string is_jdexp = string.Empty;

        public w_bill_batchmove()
        {
            // Registers one checkbox option under this class's application config; each value pair
            // is a tab-separated label and value, and the default is NO.
            List<xdic> CONFIG = new List<xdic>() {
                new xdic(new object[] {
                    "code","NewAcceptid",
                    "title","调入单号作入库批次",
                    "type","checkbox",
                    "text","调入单号作入库批次",
                    "value","调入单号作入库批次\tYES/调入单号作入库批次\tNO",
                    "default","NO",
                    "tips","复核入帐时将调入单号作为库存批次!"
                })
            };
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = CONFIG;
        }

        /// <summary>
        /// Backslashes are doubled before quotes, so O'Neil becomes O''Neil and a\b becomes a\\b
        /// inside a single-quoted SQL literal; null passes through unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null) return null;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Redraw stays off while the filter is applied, so the header repaints once.
            dw_1.SetRedrawOff();
            idwc_client = dw_1.GetChild("client");
            ls_filter = string.Format("organ_code='{0}' and nature='M3'", SYS.organ_code);
            idwc_client.SetFilter(ls_filter);
            idwc_client.Filter();
            // With no eligible department the client column drops out of tab order; two or more
            // leave ls_client empty for the user to choose.
            if (idwc_client.RowCount == 0)
            {
                dw_1.Modify("client.tabsequence=0");
            }
            if (idwc_client.RowCount == 1) ls_client = idwc_client.GetItemString(1, "code");
            dw_1.SetRedrawOn();
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_bill_code = "bill_010";
            is_bill_type = "商品批发配送单";
            // Organ code from its third character on, plus the first two characters of the
            // bill_010 message: organ "0105" with message "PFxx" gives "05PF".
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_jdexp = Program.GetSystemConfig("SYS_JDEXP", "message", "");
            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            // A detail row counts as blank when its code is null or empty.
            dw_2.is_FindStr = "(isnull(code) or code='')";
            is_verify_proc = "up_batchmove_verify";
            is_cancel_proc = "up_batchmove_rollback";
            is_treasurer_proc = "up_batchmove_treasurer";

            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_bill_move_query";

            dw_1.DataWindowObject = "dw_bill_batchmove_fath";
            dw_2.DataWindowObject = "dw_bill_batchmove_chi";
            dw_3.DataWindowObject = "dw_bill_batchmove_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_batchmove_fath_tree";
        }

        /// <summary>
        /// The header is touched only after base new-bill logic succeeds; a failure returns false
        /// at once.
        /// </summary>
        public override bool ue_addtive()
        {
            bool ret = false;
            ret = base.ue_addtive();
            if (!ret) return false;

            // One eligible department is preset on the new row and locked; otherwise the organ and
            // M3 filter is re-applied so the dropdown offers only eligible departments.
            if (ls_client != string.Empty)
            {
                dw_1.SetItemString(dw_1.il_CurrentRow, "client", ls_client);
                dw_1.Modify("client.tabsequence=0");
            }
            else
            {
                ls_filter = string.Format("organ_code='{0}' and nature='M3'", SYS.organ_code);
                idwc_client.SetFilter(ls_filter);
                idwc_client.Filter();
            }
            return ret;
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int li_find = 0;
            DataWindowChild dwChild;
            List<string> ls_column = new List<string>();
            // Client and export are validated here without calling the base handler; every other
            // column goes to the base handler.
            switch (e.ColumnName)
            {
                case "client":
                    dwChild = dw_1.GetChild("client");
                    ls_filter = string.Format("organ_code='{0}' and code='{1}' and nature='M3'", SYS.organ_code, e.Data);
                    // Searches rows 1 through RowCount of the child list; a result of 0 or less
                    // rejects the edit, so the previous value stays in the column.
                    li_find = dwChild.FindRow(ls_filter, 1, dwChild.RowCount);
                    if (!(li_find > 0))
                    {
                        MessageBox.Show("无效的批发销售部门！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
                case "export":
                    dwChild = dw_1.GetChild("export");
                    // The export department must belong to the current organ and must not have
                    // nature M3, so a wholesale department cannot ship.
                    ls_filter = string.Format("organ_code='{0}' and code='{1}' and nature<>'M3'", SYS.organ_code, e.Data);
                    li_find = dwChild.FindRow(ls_filter, 1, dwChild.RowCount);
                    if (li_find > 0) { }
                    else
                    {
                        MessageBox.Show("无效的批发出货部门,出货部门不能是批发部！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// The base handler runs first; the row number is checked against the tree's row count but
        /// then read from dw_1, so tree and header rows are taken to line up.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            int curow = 0;
            string sql = string.Empty;
            string ls_attr = string.Empty;
            string deparr = string.Empty;
            base.dw_tree_RowFocusChanged(sender, e);
            if (!(e.RowNumber > 0 && e.RowNumber <= dw_tree.RowCount)) return;
            curow = e.RowNumber;
            deparr = dw_1.IsItemNull(curow, "import") ? string.Empty : dw_1.GetItemString(curow, "import");
            // Returns "1" only when the import department's organ appears as the message of the
            // system_config code 'ms' and that organ has a non-empty centerid; then six cost,
            // date, price and stock columns of the detail are hidden.
            sql = string.Format(@"select 1 from sys_depart where code='{0}' and exists(select 1 from system_config where message=sys_depart.organ and code='ms') 
					and exists(select 1 from sys_organ where code=sys_depart.organ and ifnull(centerid,'')<>'')", SqlText(deparr));
            ls_attr = zg.GetString(sql);
            if (ls_attr == "1")
            {
                dw_2.Modify("costprice.visible='0'");
                dw_2.Modify("date_1.visible='0'");
                dw_2.Modify("client_price.visible='0'");
                dw_2.Modify("min_stock.visible='0'");
                dw_2.Modify("compute_3.visible='0'");
                dw_2.Modify("compute_9.visible='0'");
            }
        }

        /// <summary>
        /// Returns null on every path. It checks the connection, the current header row, the import
        /// department, and that department's client code of at least four characters. It then
        /// accepts obj either as one dictionary, wrapped in a one-item array, or as an enumerable.
        /// </summary>
        public override object GetCommodityInfoEx(IForestConnection hc, object obj)
        {
            string ls_client = string.Empty;
            string ls_exports = string.Empty;
            int curow = 0;
            System.Collections.IEnumerable list = null;
            string ls_todeparr = string.Empty;
            if (hc == null) return null;
            if (!(dw_1.il_CurrentRow > 0)) return null;
            ls_exports = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
            if (ls_exports == string.Empty) return null;
            var dwcExport = dw_1.GetChild("import");
            if (dwcExport == null) return null;
            curow = dwcExport.FindRow("code='" + ls_exports + "'", 1, dwcExport.RowCount);
            if (!(curow > 0)) return null;
            ls_client = dwcExport.IsItemNull(curow, "client") ? string.Empty : dwcExport.GetItemString(curow, "client");
            if (ls_client == string.Empty || ls_client.Length < 4) return null;
            if (obj is System.Collections.IDictionary)
            {
                list = new object[] { obj };
            }
            else if (obj is System.Collections.IEnumerable)
            {
                list = obj as System.Collections.IEnumerable;
            }
            if (list == null) return null;
            foreach (xdic dic in list)
            {
            }
            return null;
        }

        /// <summary>
        /// Always returns true. A positive batch_price is kept. Otherwise a numeric result of
        /// is_jdexp on the row is written to batch_price and client_price. If batch_price is still
        /// null or not positive, both take price, with null read as 0. Example: batch_price 0 and
        /// an expression result of "12.5" give 12.5 in both; an empty result gives price in both.
        /// </summary>
        public override bool SetDataWindowCommodityExInfo(n_dwobject dwo, int li_row, g.xdic dic)
        {
            string ls_attr = string.Empty;
            decimal li_price;
            li_price = 0;
            // Without a batch_price column there is nothing to fill.
            if (!dwo.DataWindowColumnExists("batch_price")) return true;
            li_price = dwo.IsItemNull(li_row, "batch_price") ? default(decimal) : dwo.GetItemDecimal(li_row, "batch_price");
            if (li_price > 0) return true;
            if (is_jdexp != string.Empty)
            {
                ls_attr = dwo.GetExpression(is_jdexp);
                if (ls_attr != string.Empty && base_function.IsNumber(ls_attr))
                {
                    dwo.SetItemText(li_row, "batch_price", ls_attr);
                    dwo.SetItemText(li_row, "client_price", ls_attr);
                }
            }
            li_price = dwo.IsItemNull(li_row, "batch_price") ? default(decimal) : dwo.GetItemDecimal(li_row, "batch_price");
            if (li_price <= 0)
            {
                dwo.SetItemDecimal(li_row, "batch_price", dwo.IsItemNull(li_row, "price") ? default(decimal) : dwo.GetItemDecimal(li_row, "price"));
                dwo.SetItemDecimal(li_row, "client_price", dwo.IsItemNull(li_row, "price") ? default(decimal) : dwo.GetItemDecimal(li_row, "price"));
            }
            return true;
        }

        /// <summary>
        /// A string sender is taken as the code itself; a text box sender reacts only to Return,
        /// which submits, and Escape, which clears the box.
        /// </summary>
        public override void PanelTxt_KeyDown(object sender, KeyEventArgs e)
        {
            string ls_code = string.Empty;
            string ls_sql = string.Empty;
            string ls_exports = string.Empty;
            string ls_assign = string.Empty;
            string ls_client = string.Empty;
            string ls_workday = string.Empty;
            string ls_proc = string.Empty;
            string[] ar_assign;
            DataWindowChild dwc_the = null;
            int curow = 0;
            string ls_attr = string.Empty;
            string deparr = string.Empty;
            if (sender is string)
            {
                ls_code = sender as string;
            }
            else
            {
                if (e.KeyCode != Keys.Return && e.KeyCode != Keys.Escape) return;
                if (e.KeyCode == Keys.Escape)
                {
                    (sender as TextBox).Text = string.Empty;
                    return;
                }
                ls_code = (sender as TextBox).Text;
            }

            if (ls_code == string.Empty) return;
            // Nothing loads once the bill is verified, before it has an id, or while the header
            // has no export department.
            if (ib_verify) return;
            if (is_billid == string.Empty) return;
            ls_exports = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            if (ls_exports == string.Empty) return;
            // A comma list is passed on without a stock check; a single code is looked up as an
            // acceptance id in cur_stock of the export department.
            if (ls_code.IndexOf(",") >= 0)
            {
                //若是多个单据依次录入。
                ls_assign = ls_code;
            }
            else
            {
                ls_sql = string.Format(@"select acceptid from cur_stock where depart='{0}' and acceptid='{1}' group by acceptid", SqlText(ls_exports), SqlText(ls_code));
                ls_assign = zg.GetSQLResult(ls_sql);
            }
            deparr = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
            dwc_the = dw_1.GetChild("import");
            curow = dwc_the.FindRow("code='" + deparr + "'", 1, dwc_the.RowCount);
            // The import department's client drives the client price lookup below; it stays empty
            // when the department is not found in the child list.
            if (curow > 0) ls_client = dwc_the.IsItemNull(curow, "client") ? string.Empty : dwc_the.GetItemString(curow, "client");
            // Loading goes on only when the checked text is longer than six characters, so a short
            // single id or a list such as "A1,B2" of five characters does nothing.
            if (ls_assign.Length > 6)
            {
                ls_workday = ls_code;
                args = new xdic();
                args["acceptid"] = ls_workday;
                // Splits on commas and skips empty pieces, so "X,,Y," loads X and then Y.
                ar_assign = ls_workday.Split(new char[] { ',' });
                dw_2.SetRedrawOff();
                foreach (string ls_single in ar_assign)
                {
                    if (ls_single == string.Empty) continue;
                    ls_workday = ls_single;
                    // One query per acceptance id joins the export department's stock to
                    // commodity, tagged with the current bill id. The price comes from the
                    // client_comm row for the commodity whose client equals the import client or
                    // is a prefix of it, preferring an exact match, then the longest prefix, then
                    // the current organ. Without one it falls back to batchprice when positive and
                    // below price, else price. Client "A0102" with rows for "A01" and "A0102"
                    // takes the "A0102" price; sum_sell is amount times that price, rounded to 2.
                    ls_sql = string.Format(@"select 
						'{0}' as id,
						cur_stock.code,
						cur_stock.barcode,
						cur_stock.provider,
						cur_stock.acceptid,
						cur_stock.amount,
						round(cur_stock.sum_cost / cur_stock.amount,4) as costprice,
						cur_stock.validate,
						cur_stock.busdate,
						cur_stock.cost_statu,
						cur_stock.tax,
						cur_stock.amount as stock_amou,
						cur_stock.nd * 100 as tick,
						(case when iFnull(cur_stock.VALIDATE,'1990-01-01') < '2000-01-01' then null else date_add(cur_stock.VALIDATE,INTERVAL 0 - commodity.keepday day) end) as makedate,
						cur_stock.jyfs,
						cur_stock.acctype,
						cur_stock.contractid,
						commodity.corpid,
						commodity.main_barcode,
						commodity.name,
						commodity.spec,
						commodity.conversion,
						commodity.unit,
						commodity.price,
						commodity.provider as main_provider,
						commodity.sort,
						commodity.keepday,
						commodity.nature,
						commodity.incometax,
						(select max(plu) from sh_tld where sh_tld.code=commodity.code) as plu,
						(case when exists(select 1 from sh_tld where sh_tld.code=commodity.code) then 1 else 0 end) as isplu,
						uuid() as kd,
						100 as tick,
						ifnull((select price from client_comm where code=cur_stock.code and (client='{3}' or '{3}' like concat(client,'%'))
										order by (case when client='{3}' then 0 else 1 end) asc,length(client) desc,(case when organ='{4}' then 0 else 1 end) asc limit 1),
									(case when ifnull(commodity.batchprice,0)>0 and ifnull(commodity.batchprice,0)<commodity.price then commodity.batchprice else commodity.price end)) as batch_price,
						ifnull((select price from client_comm where code=cur_stock.code and (client='{3}' or '{3}' like concat(client,'%'))
										order by (case when client='{3}' then 0 else 1 end) asc,length(client) desc,(case when organ='{4}' then 0 else 1 end) asc limit 1),
									(case when ifnull(commodity.batchprice,0)>0 and ifnull(commodity.batchprice,0)<commodity.price then commodity.batchprice else commodity.price end)) as client_price,
						round(cur_stock.amount * ifnull((select price from client_comm where code=cur_stock.code and (client='{3}' or '{3}' like concat(client,'%'))
										order by (case when client='{3}' then 0 else 1 end) asc,length(client) desc,(case when organ='{4}' then 0 else 1 end) asc limit 1),
									(case when ifnull(commodity.batchprice,0)>0 and ifnull(commodity.batchprice,0)<commodity.price then commodity.batchprice else commodity.price end)),2) as sum_sell
					from cur_stock,commodity
					where cur_stock.acceptid='{1}' and cur_stock.depart='{2}' and commodity.code=cur_stock.code
					order by
						cur_stock.code;", is_billid, SqlText(ls_workday), SqlText(ls_exports), SqlText(ls_client), SYS.organ_code);
                    List<xdic> list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    GetCommodityInfoEx(zg, list); //获取商品的其他键值
                    // Blank detail rows are cleared before each batch so the imported rows are not
                    // placed after an empty row.
                    dw_2.DeleteEmptyRow("");
                    dw_2.ImportJson(list);
                }
                dw_2.SetRedrawOn();
                ue_setMenu("m_save", "enabled", "true");
                // After all batches load, saving is enabled, the argument dictionary is reset, and
                // a typed code is cleared from the box.
                args = new xdic();
                if (sender is TextBox) (sender as TextBox).Text = string.Empty;
            }
        }

        /// <summary>
        /// After the base load, only a tagged window in "票据复核" mode with a non-empty CenterID
        /// starts the sync thread. The thread works on a clone of zg, so it does not share the
        /// window's connection. Among the loaded bill ids it finds those without local detail rows,
        /// fetches their billdata_chi for the current corpid from the center, and writes them
        /// locally in one transaction. Exceptions are logged through xerr.save_exception, and the
        /// clone is disposed in finally.
        /// </summary>
        public override void LoadDataWindowData(object obj)
        {
            string ls_sql = string.Empty;
            string ls_result = string.Empty;
            IForestConnection zg1 = null;
            base.LoadDataWindowData(obj);
            if (this.Tag == null) return;
            if (as_options != "票据复核") return;
            if (CenterID == string.Empty) return;
            Thread t = new Thread(delegate ()
            {
                //复核时验证医药中心的出库情况 
                try
                {
                    using (HttpConnection http = new HttpConnection())
                    {
                        Console.WriteLine("a");
                        zg1 = zg.Clone() as IForestConnection;
                        zg1.Open();
                        Console.WriteLine("b");
                        // The server comes from the options under CenterID, with port 7295 as the
                        // default; an empty server falls back to the ZBSERVER config.
                        string RemoteServer = Program.Options.GetString(CenterID, "Server");  //中心服务端
                        string RemotePort = Program.Options.GetString(CenterID, "Port", "7295");  //中心服务端端口
                        string ls_host = string.Empty;
                        Console.WriteLine("c");
                        if (RemoteServer == string.Empty) //直接远程连接
                        {
                            RemoteServer = Program.GetSystemConfig("ZBSERVER", "message", "");//直接远程连接
                        }
                        // The port is appended only when no colon appears after the first
                        // character: "center" becomes "center:7295", while "center:8000" is kept.
                        ls_host = RemoteServer + (RemoteServer.IndexOf(":") > 0 ? string.Empty : ":" + RemotePort);
                        Console.WriteLine("d");
                        http.Database = "db" + SYS.corpid;
                        // A failed connect ends the thread without a message.
                        if (!http.Connect(ls_host)) return;
                        Console.WriteLine("e");
                        List<xdic> list = obj as List<xdic>;
                        // Each loaded id is escaped and quoted into an IN list, so ids A and B
                        // give 'A','B'.
                        ls_result = "'" + string.Join("','", list.Select((row) => SqlText(row.GetString("id")))) + "'";
                        ls_sql = "select id from billdata_fath where id in (" + ls_result + ") and not exists(select 1 from billdata_chi where billdata_chi.id=billdata_fath.id and billdata_chi.corpid=billdata_fath.corpid)";
                        list = zg1.GetSQLJSon(ls_sql) as List<xdic>;
                        // When every loaded bill already has detail rows locally, there is nothing
                        // to copy.
                        if (list == null || !(list.Count > 0)) return;
                        ls_result = "'" + string.Join("','", list.Select((row) => SqlText(row.GetString("id")))) + "'";
                        ls_sql = string.Format("select * from billdata_chi where id in ({1}) and corpid='{0}'", SYS.corpid, ls_result);
                        list = http.GetSQLJSon(ls_sql) as List<xdic>;
                        // The remote rows become replace statements joined by ";", so rows already
                        // present locally are overwritten instead of duplicated.
                        ls_sql = ForestJson.to_sql(list, "billdata_chi", "replace", string.Empty, "nd", ";", 0);
                        zg1.ExecuteSQLTransaction(ls_sql);
                    }
                }
                catch (Exception exp) { xerr.save_exception(exp); }
                finally { if (zg1 != null) zg1.Dispose(); }
            });
            // A background thread does not keep the process alive once the application exits.
            t.IsBackground = true;
            t.Start();
        }
    }
}
