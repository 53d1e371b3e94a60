using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_batchsale : w_bill_stockout
    {
        public string batch_price_fs = string.Empty;
        public string pf_depart = string.Empty;  // 假如批发机构入库的部门为三级部门时自动保存部门默认代码

        public w_bill_batchsale()
        {
            List<g.xdic> comp =         //单据代码--bill_006
            new List<g.xdic> {
                new g.xdic{{"code","batch_price_fs"},{"title","默认售价取值方式"},
                        {"type","listbox"},{"value","库存成本\t库存成本/普通售价\t普通售价/最后销售价\t最后销售价/最近进货价\t最近进货价/"},
                        {"default","普通售价"},{"tips",""}},
                new g.xdic{{"code","ShowDrugcode"},{"title","显示整件条码"},{"type","checkbox"},{"text","显示整件条码"},{"value","显示整件条码\tYES/显示整件条码\tNO"},{"default","NO"},{"tips",""}},
                new g.xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""}} 
            };
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = comp;

            dw_2.RowFocusChanged += new RowFocusChangedEventHandler(dw_2_RowFocusChanged);
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel panelC = CreateHButtonPanel("库存修正,重置票据", 3, 0);
            splitContainer1.Panel2.Controls.Add(panelC);
            panelC.BringToFront();
            panelC.Location = new System.Drawing.Point(10, 25);
        }

        protected override void OnLoad(EventArgs e)
        {
            int ll_find = 0;
            string ls_filter = string.Empty;

            base.OnLoad(e);

            dw_1.SetRedrawOff();
            DataWindowChild ldwc_export = dw_1.GetChild("export");
            ls_filter = string.Format("organ_code='{0}' and nature='M3'", SYS.organ_code);
            ll_find = ldwc_export.FindRow(ls_filter, 1, ldwc_export.RowCount);
            // If this organ has no M3 department in the export list, the import column is made
            // read-only. Otherwise export is limited to non-M3 departments and import to M3 ones.
            if (ll_find == 0)
                dw_1.Modify("import.tabsequence=0");
            else
            {
                ls_filter = string.Format("organ_code='{0}' and nature<>'M3'", SYS.organ_code);
                ldwc_export.SetFilter(ls_filter);
                ldwc_export.Filter();

                DataWindowChild ldwc_import = dw_1.GetChild("import");
                ls_filter = string.Format("organ_code='{0}' and nature='M3'", SYS.organ_code);
                ldwc_import.SetFilter(ls_filter);
                ldwc_import.Filter();

                // When there is exactly one M3 department, its code is remembered as the default
                // receiving department.
                if (ldwc_import.RowCount == 1)
                {
                    pf_depart = ldwc_import.GetItemString(1, "code");
                }
            }
            //商家--供应商
            DataWindowChild ldwc_provider = dw_1.GetChild("provider");
            // Providers are filtered to 6-character codes or rows with mj='是'. Clients are
            // filtered to 4-character codes or rows with mj='否'. A client code is therefore the
            // 4-character prefix of its provider codes.
            ldwc_provider.SetFilter("len(code)=6 or mj='是'");
            ldwc_provider.Filter();
            //会员--顾客
            DataWindowChild ldwc_client = dw_1.GetChild("client");
            ldwc_client.SetFilter("len(code)=4 or mj='否'");
            ldwc_client.Filter();

            //默认售价取值方式
            batch_price_fs = GetWindowConfig("", "batch_price_fs", "message", "");

            dw_1.SetRedrawOn();

            //显示整件条码
            if (GetWindowConfig("", "ShowDrugcode", "message", "").ToUpper() == "YES")
            {
                dw_2.SetRedrawOff();
                dw_2.Modify("drugcode.visible=1");
                dw_2.Modify("drugcode.x=2615");
                dw_2.SetRedrawOn();
            }
        }

        public override void CreateComponent()
        {
            base.CreateComponent();

            splitContainer1.Panel2.Controls.Add(dw_4);
            dw_4.Visible = true;
            dw_4.BringToFront();
            dw_4.BorderStyle = DataWindowBorderStyle.FixedSingle;
            dw_4.Width = 200;
            dw_1.Padding = new Padding(0, 0, dw_4.Width, 0); // the head's grid ends where dw_4 begins
            dw_4.Height = 160;
            dw_4.ScrollBars = DataWindowScrollBars.HorizontalScrollBar;
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();

            is_bill_code = "bill_006";
            is_bill_type = "批发出库单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";      //设置首行将条码指向code
            dw_2.is_FindStr = "(isnull(code) or code='')";        //设置新增--空code不保存

            is_verify_proc = "up_batchsale_verify";
            is_cancel_proc = "up_batchsale_rollback";
            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_bill_batchsale_query";
            dw_1.DataWindowObject = "dw_bill_batchsale_fath";
            dw_2.DataWindowObject = "dw_bill_batchsale_chi";
            dw_3.DataWindowObject = "dw_bill_batchsale_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_batchsale_fath_tree";
            dw_4.DataWindowObject = "dw_acceptlist_info";
        }

        protected override void ue_resize()
        {
            base.ue_resize();

            if (IsFormClosing) return;
            if (splitContainer1 == null) return;

            int pw = splitContainer1.Panel2.Width;
            dw_4.Location = new System.Drawing.Point(pw - dw_4.Width, 0);
        }

        public override bool ue_addtive()
        {
            bool ret = false;
            DataWindowChild ldwc_child = null;

            ret = base.ue_addtive();
            if (!ret) return false;

            ldwc_child = dw_1.GetChild("export");
            // With only one export department, it is filled in as both export and import.
            if (ldwc_child.RowCount == 1)
            {
                dw_1.SetItemString(dw_1.il_CurrentRow, "import", ldwc_child.IsItemNull(1, "code") ? string.Empty : ldwc_child.GetItemString(1, "code"));
                dw_1.SetItemString(dw_1.il_CurrentRow, "export", ldwc_child.IsItemNull(1, "code") ? string.Empty : ldwc_child.GetItemString(1, "code"));
            }
            return ret;
        }

        /// <summary>
        /// 更改顾客过滤
        /// </summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int al_find = 0;
            string ls_filter = string.Empty;
            DataWindowChild ldwc_row = null;

            switch (e.ColumnName)
            {
                case "provider":
                    ldwc_row = dw_1.GetChild(e.ColumnName);
                    al_find = ldwc_row.FindRow("code='" + e.Data + "'", 1, ldwc_row.RowCount);
                    if (al_find <= 0)
                    {
                        MessageBox.Show("无效的供应商编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // Dropping the last two characters of the provider code gives its client code.
                    // For example, a code such as 123456 gives 1234.
                    dw_1.SetItemString(e.RowNumber, "client", e.Data.Substring(0, e.Data.Length - 2));
                    return;
                case "export":
                    //调出部门须为本机构的非一级部门
                    DataWindowChild ldwc_export = dw_1.GetChild("export");
                    ls_filter = string.Format("organ_code='{0}' and code='{1}' and nature<>'M3'", SYS.organ_code, e.Data);
                    al_find = ldwc_export.FindRow(ls_filter, 1, ldwc_export.RowCount);
                    if (al_find <= 0)
                    {
                        MessageBox.Show("无效的供应商编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    //入库没有自己的一级部门时，自动带默认值
                    DataWindowChild ldwc_import = dw_1.GetChild("import");
                    ls_filter = string.Format("organ_code='{0}' and nature='M3'", SYS.organ_code);
                    al_find = ldwc_import.FindRow(ls_filter, 1, ldwc_import.RowCount);
                    // If the organ has no M3 department, the receiving department is set to the
                    // same department as export.
                    if (al_find <= 0)
                    {
                        dw_1.SetItemString(e.RowNumber, "import", e.Data);
                    }
                    return;
                case "client":      //顾客搜索的过滤
                    ldwc_row = dw_1.GetChild(e.ColumnName);
                    al_find = ldwc_row.FindRow("code='" + e.Data + "'", 1, ldwc_row.RowCount);
                    if (al_find <= 0)
                    {
                        MessageBox.Show("无效的收货部门！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // Changing the client clears the provider. It also narrows the provider list
                    // to codes that start with the client code, and picks the provider
                    // automatically when only one matches.
                    dw_1.SetItemNull(e.RowNumber, "provider");
                    ldwc_row = dw_1.GetChild("provider");
                    ldwc_row.SetFilter(string.Format("(code like '{0}%') and len(code)>=6", e.Data));
                    ldwc_row.Filter();
                    if (ldwc_row.RowCount == 1)
                        dw_1.SetItemString(e.RowNumber, "provider", ldwc_row.GetItemString(1, "code"));
                    return;
            }
            base.dw_1_ItemChanged(sender, e);
        }

        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            string ls_client_rv = string.Empty;
            string ls_filter = string.Empty;
            DataWindowChild ldwc_row = null;
            string tabuse = string.Empty;
            bool li_export = false;
            switch (e.ColumnName)
            {
                case "provider":
                    if (!dw_1.IsItemNull(dw_1.il_CurrentRow, "client"))
                        ls_client_rv = dw_1.GetItemString(dw_1.il_CurrentRow, "client");
                    else
                        ls_client_rv = string.Empty;
                    //给供应商赋过滤值
                    dw_1.SetRedrawOff();
                    DataWindowChild ldwc_provider = dw_1.GetChild("provider");
                    ldwc_provider.SetFilter(string.Format("(code like '{0}%') and (len(code)=6 or mj='是')", ls_client_rv));
                    ldwc_provider.Filter();
                    dw_1.SetRedrawOn();
                    break;
                case "client":
                    //给顾客赋过滤值
                    ldwc_row = dw_1.GetChild("client");
                    ls_filter = string.Format("len(code)=4 or mj='否'");
                    ldwc_row.SetFilter(ls_filter);
                    ldwc_row.Filter();
                    break;
                case "import":
                    tabuse = dw_1.Describe("import.tabsequence");
                    // The import filter is applied only when the column is editable, that is, when
                    // tabsequence is above 0. This is set in OnLoad.
                    if (base_function.IsNumber(tabuse))
                    {
                        li_export = int.Parse(tabuse) > 0;
                    }
                    else
                        li_export = false;
                    if (li_export)
                    {
                        //给入库赋过滤值
                        DataWindowChild ldwc_import = dw_1.GetChild("import");
                        ls_filter = string.Format("organ_code='{0}' and nature='M3'", SYS.organ_code);
                        ldwc_import.SetFilter(ls_filter);
                        ldwc_import.Filter();
                    }
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }
        }
        public override g.xdic GetExcelImportConfig(n_dwobject dwo = null)
        {
            g.xdic xdic = base.GetExcelImportConfig(dwo);
            xdic["价格（元）"] = "sjprice";
            xdic["食品名称"] = "code";
            xdic["发货数量"] = "amount";
            xdic["合计（元）"] = "sum_sell";
            return xdic;
        }
        /// <summary>
        /// 数据窗口子项目条目改变时激发
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            if (dw_1.RowCount <= 0) return;
            if (dw_1.il_CurrentRow <= 0) return;
            if (ib_verify) return;

            string ls_value = string.Empty;
            string ls_provider = string.Empty;
            string ls_sql = string.Empty;
            string ls_depart = string.Empty;
            string ls_organ = string.Empty;
            string salegrade = string.Empty;

            ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            ls_depart = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            ls_organ = SYS.organ_code;
            DataWindowChild ldwc_row = null;
            if (ls_provider == string.Empty)
            {
                MsgBox.Show("请先输入客户!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            // Substring(0, 4) throws if the provider code is shorter than 4 characters. The
            // provider filters elsewhere expect codes of 6 or more characters that begin with the
            // 4-character client code.
            string ls_client = ls_provider.Substring(0, 4);
            // The base handler runs only after the customer check, and a Reject from it stops any
            // price lookup.
            base.dw_2_ItemChanged(sender, e);
            if (e.Action == ItemChangedAction.Reject) return;
            switch (e.ColumnName)
            {
                case "code":
                    ls_value = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    if (ls_value == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    double ll_price = -1;
                    decimal ll_memprice = 0;
                    string costsql = string.Empty;
                    string ll_costprice = string.Empty;
                    switch (batch_price_fs)//默认售价取值方式
                    {
                        case "库存成本":
                            // Average stock cost equals total cost divided by total quantity,
                            // counting positive stock only. For example, 300 / 20 gives 15. When
                            // there is no stock the query result is empty or non-numeric, and the
                            // row's costprice is used instead.
                            costsql = string.Format("select sum(sum_cost) / sum(amount) from cur_stock where depart='{0}' and code='{1}' and amount>0", SqlText(ls_depart), SqlText(ls_value));
                            ll_costprice = zg.GetSQLResult(costsql).Replace("\r\n", "").Replace("\n", "");
                            if (ll_costprice != string.Empty && base_function.IsNumber(ll_costprice)) ll_price = double.Parse(ll_costprice);
                            else ll_price = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber, "costprice");
                            break;
                        default:
                            ldwc_row = dw_1.GetChild("client");
                            // A customer missing from the list, or with no grade, is matched under
                            // the grade value "azx".
                            int ll_find = ldwc_row.FindRow("code='" + ls_client + "'", 1, ldwc_row.RowCount);
                            if (ll_find <= 0) 
                                salegrade = "azx";
                            else
                                salegrade = (ldwc_row.IsItemNull(ll_find, "grade")) ? "azx" : ldwc_row.GetItemString(ll_find, "grade");

                            // The lookup query joins client_comm rows that match the 4-character
                            // client prefix, the customer's grade or 'SYSTEM'. The ORDER BY puts
                            // first the exact provider in this organ, then the client prefix in
                            // this organ, then the exact provider in any organ. Each pricing
                            // branch below takes the first row with a positive value, so that
                            // ordering decides which price wins.
                            ls_sql = string.Format(@"select
								client_comm.client,
								commodity.code,
								commodity.price,
								commodity.memprice,
								(case when ifnull(commodity.batchprice,0)<=0 then commodity.price else commodity.batchprice end) as batch_price,
								(case when ifnull(client_comm.price,0)>0 then client_comm.price
										when ifnull(commodity.batchprice,0)>0 then commodity.batchprice 
										else commodity.price end) as client_price,
								ifnull(client_comm.last_price,0) as last_price,
								(select costprice from comm_lastcost where comm_lastcost.code='{1}' order by nd desc limit 1) as last_costprice
							from commodity left join client_comm on client_comm.code='{1}' and (client_comm.client like '{0}%' or client_comm.client='{4}' or client_comm.client='SYSTEM')
							where commodity.code='{1}'
							order by 
								(case when client_comm.client='{2}' and client_comm.organ='{3}' then 0 else 1 end),
								(case when client_comm.client='{0}' and client_comm.organ='{3}' then 0 else 1 end),
								(case when client_comm.client='{2}' then 0 else 1 end)", SqlText(ls_client), SqlText(ls_value), SqlText(ls_provider), SqlText(ls_organ), SqlText(salegrade));
                            ll_price = 0;
                            List<g.xdic> list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                            if (list.Count > 0)
                            {
                                // SYSTEM rows are left out of sale-price selection. They are used
                                // only below, as the source of memprice.
                                var rows = list.FindAll(row => row.GetString("client") != "SYSTEM");
                                var rows1 = rows;
                                if (batch_price_fs == "最后销售价") 
                                {
                                    rows1 = rows.FindAll(row => row.GetDecimal("last_price") > (decimal.Zero));
                                    if (rows1.Count > 0) ll_price = rows1[0].GetDouble("last_price");
                                }
                                else if (batch_price_fs == "主批发价")
                                {
                                    rows1 = rows.FindAll(row => row.GetDecimal("batch_price") > (decimal.Zero));
                                    if (rows1.Count > 0) ll_price = rows1[0].GetDouble("batch_price");
                                }
                                else if (batch_price_fs == "会员价销售")
                                {
                                    rows1 = rows.FindAll(row => row.GetDecimal("memprice") > (decimal.Zero));
                                    if (rows1.Count > 0) ll_price = rows1[0].GetDouble("memprice");
                                }
                                else if (batch_price_fs == "普通售价")
                                {
                                    rows1 = rows.FindAll(row => row.GetDecimal("price") > (decimal.Zero));
                                    if (rows1.Count > 0) ll_price = rows1[0].GetDouble("price");
                                }
                                else if (batch_price_fs == "最近进货价")
                                {
                                    rows1 = rows.FindAll(row => row.GetDecimal("last_costprice") > (decimal.Zero));
                                    // The filter already keeps only rows with a positive
                                    // last_costprice, so in this branch the costprice fallback is
                                    // never taken.
                                    if (rows1.Count > 0) ll_price = rows1[0].GetDouble("last_costprice") <= 0 ? rows1[0].GetDouble("costprice") : rows1[0].GetDouble("last_costprice");
                                }
                                else
                                {
                                    rows1 = rows.FindAll(row => row.GetDecimal("client_price") > (decimal.Zero));
                                    if (rows1.Count > 0) ll_price = rows1[0].GetDouble("client_price");
                                }
                                // Whatever rule was configured, a zero or negative result falls
                                // back to batch_price. batch_price is the commodity's batchprice,
                                // or its plain price when batchprice is not positive.
                                if (ll_price <= 0)
                                {
                                    rows1 = rows.FindAll(row => row.GetDecimal("batch_price") > (decimal.Zero));
                                    if (rows1.Count > 0) ll_price = rows1[0].GetDouble("batch_price");
                                }
                                // memprice takes the SYSTEM row's client_price. It does not take
                                // the commodity memprice column.
                                g.xdic systemrow = list.FirstOrDefault(row => row.GetString("client") == "SYSTEM");
                                if (systemrow != null) ll_memprice = systemrow.GetDecimal("client_price");
                            }
                            // If no row gave a positive price, the line keeps the price already
                            // set on the detail row, or 0 when that is null.
                            if (ll_price <= 0)
                                ll_price = dw_2.IsItemNull(e.RowNumber, "price") ? 0 : dw_2.GetItemDouble(e.RowNumber, "price");
                            if (ll_memprice <= decimal.Zero)
                                ll_memprice = dw_2.IsItemNull(e.RowNumber, "price") ? decimal.Zero : dw_2.GetItemDecimal(e.RowNumber, "price");
                            break;
                    }

                    // The same suggested price is written to both client_price and batch_price, so
                    // they start out equal on every new line.
                    dw_2.SetItemDouble(e.RowNumber, "client_price", ll_price);
                    dw_2.SetItemDouble(e.RowNumber, "batch_price", ll_price);
                    dw_2.SetItemDecimal(e.RowNumber, "memprice", ll_memprice);

                    ls_sql = string.Format(@"select comm_barcode.barcode from comm_barcode inner join commodity_chi on commodity_chi.code='{0}' and commodity_chi.id=comm_barcode.code", SqlText(ls_value));
                    string dataString = zg.GetString(ls_sql);
                    dw_2.SetItemString(e.RowNumber, "DrugCode", dataString);
                    DisplayProviderPirceInfo(ls_value);
                    break;
            }
        }

        private static string SqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        private void dw_2_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            string ls_value = string.Empty;
            if (e.RowNumber <= 0) return;
            ls_value = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
            DisplayProviderPirceInfo(ls_value);
        }

        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_filt = string.Empty;
            if (dw_main.DataWindowColumnExists("organ_code"))
            {
                // Without a center ID, other organs' bills show only once they are verified. With
                // a center ID, only this organ's own bills are shown.
                if (CenterID == string.Empty)
                {
                    ls_filt += string.Format(" and (ifnull(billdata_fath.verifier,'')<>'' or billdata_fath.organ_code='{0}') ", SqlText(SYS.organ_code));
                }
                else
                {
                    ls_filt += string.Format(" and billdata_fath.organ_code='{0}' ", SqlText(SYS.organ_code));
                }
            }
            as_sql = base_function.gf_add_where(as_sql, ls_filt);
            return as_sql;
        }
        public override g.xdic NewRequestJson(string as_type = "", g.xdic js = null)
        {
            string ls_value = string.Empty;
            string ls_depart = string.Empty;
            js = base.NewRequestJson(as_type);
            if (js == null) js = new g.xdic();
            // The provider is checked on the client side, so it is kept out of the request and the
            // server is told not to check it.
            js.Remove("provider");      //管理单点时不需要传供应商到服务器--在客户端验证
            js["provider_ctrl"] = "NO";   // 服务控制下 是否存携带供应商数据

            return js;
        }

        public override void SetFasetReportJson(object obj1, string as_type)
        {
            string sql = string.Empty;
            string client = string.Empty;

            base.SetFasetReportJson(obj1, as_type);
            if(as_type=="fath")
            {
                g.xdic xdic = obj1 as g.xdic;
                client = xdic.GetString("client");
                if (client == string.Empty) client = xdic.GetString("provider");
                // A display value written as "[code]name" is reduced to the code between the
                // brackets before batch_client is queried.
                int ll_find = client.IndexOf("]");
                if (ll_find > 0) client = client.Substring(1, ll_find - 1);
                sql = string.Format("select linkman,handset,phone,fax,email,address from batch_client where code='{0}'", SqlText(client));
                List<g.xdic> list = zg.GetSQLJSon(sql) as List<g.xdic>;
                if (list?.Count > 0)
                {
                    foreach (var item in list[0])
                    {
                        // Contact fields from batch_client fill in only keys the report data does
                        // not already have. They never overwrite them.
                        if (xdic.ContainsKey(item.Key)) continue;
                        xdic[item.Key] = item.Value;
                    }
                }

            }
        }

        HttpConnection hc1 = null;
        List<string> CodeRetrieved = new List<string>();

        List<String> _codelist = new List<string>();
        private void DisplayProviderPirceInfo(string as_code)
        {
            string ls_filter = string.Empty;
            string ls_sql = string.Empty;
            // While a lookup thread is running, new requests return at once. Only one
            // purchase-cost lookup runs at a time, and a code selected during that time is not
            // shown.
            if (_codelist.Count >= 1) return;
            System.Threading.Thread trd = new System.Threading.Thread(() =>
            {
                List<g.xdic> export = null;
                try
                {
                    ls_filter = "code='" + as_code + "'";
                    // A separate cloned connection is used so the background query does not share
                    // zg with the UI thread.
                    if (hc1 == null) hc1 = zg.Clone() as HttpConnection;
                    lock (hc1)
                    {
                        _codelist.Add(as_code);
                        // Each code is fetched from the server only once. Later selections just
                        // refilter the rows already imported into dw_4, because ImportJson adds to
                        // the rows already there.
                        if (as_code != string.Empty && !CodeRetrieved.Contains(as_code))
                        {
                            if (!hc1.IsConnected) hc1.Open();
                            // Only the three most recent verified goods-acceptance bills for the
                            // item are fetched. This gives its latest purchase costs and
                            // suppliers.
                            ls_sql = string.Format(@"select
 	billdata_fath.busdate,
	billdata_fath.id,
	billdata_fath.provider,
	billdata_chi.costprice,
	billdata_chi.code
from billdata_fath,billdata_chi
where billdata_chi.code='{0}'
	and billdata_chi.id=billdata_fath.id
	and billdata_fath.bill_type='商品验收单'
	and billdata_fath.verifier<>''
	and billdata_fath.verifier is not null
order by billdata_fath.busdate desc limit 3", SqlText(as_code));
                            export = hc1.GetSQLJSon(ls_sql) as List<g.xdic>;
                            Action act = new Action(() =>
                            {
                                dw_4.SetRedrawOff();
                                dw_4.ImportJson(export);
                                dw_4.SetFilter(ls_filter);
                                dw_4.Filter();
                                dw_4.SetRedrawOn();
                            });
                            // DataWindow controls must be touched on the UI thread, so the update
                            // is marshalled with Invoke. The worker thread waits until it
                            // finishes.
                            this.Invoke(act);
                            CodeRetrieved.Add(as_code);
                        }
                        else
                        {
                            Action act = new Action(() =>
                            {
                                dw_4.SetRedrawOff();
                                dw_4.SetFilter(ls_filter);
                                dw_4.Filter();
                                dw_4.SetRedrawOn();
                            });
                            this.Invoke(act);
                        }
                        // The short pause keeps _codelist non-empty for a moment, which blocks
                        // rapid repeat requests while focus moves across rows.
                        System.Threading.Thread.Sleep(300);
                        _codelist.Remove(as_code);
                    }
                }
                catch (Exception ex)
                {
                    _codelist.Remove(as_code);
                    g.xerr.save_exception(ex);
                }
            });
            trd.IsBackground = true;
            trd.Start();
        }

    }
    class w_bill_buysend : w_bill_adjust
    {
        public w_bill_buysend()
        {
        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_083";
            is_bill_type = "免单促销设置单";
            // The bill title is the organ code without its first two characters, followed by the
            // first two characters of the bill's system config message. Substring throws if the
            // organ code is too short.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

            is_verify_proc = "up_agio_verify";   //审核过程
            DSTable = "msadjust_fath";
            FathTable = "msadjust_fath";
            DetailTable = "msadjust_chi";
            is_query_window = "dw_bill_batchsale_query";
            // The bill identifiers are set before base initialization, and the DataWindow objects
            // after it, so these values replace whatever the base assigns.
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_buysend_fath";
            dw_2.DataWindowObject = "dw_bill_adjust_chi";
            dw_2.is_UpdateTable = DetailTable; // 共用明细定义写 adjust_chi, 本单明细在 msadjust_chi
            dw_2.is_sql = dw_2.is_sql.Replace("adjust_chi", DetailTable);
            dw_3.DataWindowObject = "dw_bill_msadjust_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_msadjust_fath_tree";

            // The header, tree and footer windows share one data set, so the row inserted next
            // appears in all three.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);

            dw_1.InsertRow(0);

            dw_2.Modify("cost_new.visible=0");
            dw_2.Modify("price_new.visible=0");
            dw_2.Modify("memp_new.visible=0");
            dw_2.Modify("bprice_old.visible=0");
            dw_2.Modify("memp_old_t.text='会员价'");
            dw_2.Modify("t_2.text='特价'");
        }
        public override bool ue_addtive()
        {
            if (!base.ue_addtive()) return false;
            // With a center ID, moreitem is set to ",organ," with commas on both sides, so that a
            // single organ code can be matched as a delimited item.
            if (CenterID != string.Empty) dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            // A new promotion runs from today for seven days. For example, a start of the 1st
            // gives an end of the 8th.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }
        public override void ue_DataWindowButtonClicked()
        {
            ue_DataWindowButtonClicked("organ");
        }
    }


}
