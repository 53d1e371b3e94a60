/*
 * Runs a bill window for moving goods from an export department to an import department. It
 * extends the stock-out bill window. It sets up the header, detail and footer data windows and
 * validates header edits. In the detail rows it keeps batch_price and a markup percentage in step.
 * Source rows are pulled in from verified source bills or received stock. They come either through
 * a chooser dialog opened by txt_DoubleClick or from an id typed into a text box, and both routes
 * end in PanelTxt_KeyDown. Before save, verify and cancel, ue_CheckData compares local data with a
 * central server connection, and SaveBillStatus copies confirmation rows there. Much of this works
 * from the same shared state: is_billid, ib_verify, CenterID, the current header row of dw_1 and
 * the args dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_basic_move : w_bill_stockout
    {
        /// <summary>
        /// Fixes the bill's identity before anything else runs. is_bill_type is used again in
        /// ue_initializtion to limit the header query to bills of this type.
        /// </summary>
        public w_bill_basic_move()
        {
            // is_bill_code is also the key used to read the configured message whose first two
            // characters end the title.
            is_bill_code = "bill_011";
            is_bill_type = "商品调拨单";
            // The title joins organ_code from its third character onward with the first two
            // characters of the configured message. An organ code that is too short throws in the
            // constructor.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            // These three names are only assigned in this class. Nothing in this class calls them
            // directly.
            is_verify_proc = "up_move_verify";
            is_cancel_proc = "up_moveout_rollback";
            is_treasurer_proc = "up_movein_treasurer";
        }

        /// <summary>
        /// Escapes a value for use inside single-quoted SQL literals. Backslashes are doubled and
        /// single quotes are doubled, so O'Neil\x becomes O''Neil\\x. A null input returns null,
        /// and String.Format writes null as an empty string in the queries that use it.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null) return null;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #region 控制格式生成
        /// <summary>
        /// The base layout runs first so that splitContainer1.Panel2 exists before the two extra
        /// panels are added to it.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            Panel panel = CreateHButtonPanel("库存修正,重置票据", 5);
            splitContainer1.Panel2.Controls.Add(panel);
            panel.BringToFront();
            // The button panel is pinned near the top-left of Panel2. The text-box panel below is
            // positioned relative to it, so the button panel must be placed first.
            panel.Location = new Point(8, 18);

            Panel panel1 = CreateTextBox("批量调拨条件", "V", 5);
            splitContainer1.Panel2.Controls.Add(panel1);
            // The text-box panel sits 12 pixels higher than the button panel's bottom edge, so the
            // two overlap slightly, and it shares the same left edge. Both panels are brought to
            // front in this order, which leaves the text-box panel on top where they overlap.
            panel1.Top = panel.Bottom - 12;
            panel1.Left = panel.Left;
            panel.BringToFront();
            panel1.BringToFront();
        }

        /// <summary>
        /// Table names and the query window are assigned before the base initialisation runs. The
        /// data window objects, SQL filter and detail settings are applied after it, so the values
        /// set here are the ones left in place.
        /// </summary>
        public override void ue_initializtion()
        {
            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_bill_move_query";


            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_move_fath";
            // The same three corpid values get this variant detail layout. They also keep
            // min_stock visible below and use the requisition and allocation source query in
            // txt_DoubleClick.
            if (SYS.corpid == "502179" || SYS.corpid == "500935" || SYS.corpid == "502173")
                dw_2.DataWindowObject = "dw_bill_move_chi_costume";
            else
                dw_2.DataWindowObject = "dw_bill_move_chi";
            dw_3.DataWindowObject = "dw_bill_move_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_move_fath_tree";

            // Unless the window was opened with the review option, the header query only returns
            // bills whose bill_type equals is_bill_type. gf_add_where merges the extra clause into
            // dw_1.is_sql.
            if (as_options != "票据复核") dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql, " and billdata_fath.bill_type='" + is_bill_type + "' ");

            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            // FindStr matches a detail row whose code is null or empty, which is how an unused row
            // is recognised.
            dw_2.is_FindStr = "(isnull(code) or code='')";
            // Detail rows are keyed by commodity code together with acceptid. The same commodity
            // can therefore appear once for each receipt it is taken from.
            dw_2.PrimaryKeyColumn = "code,acceptid";
            dw_2.RightMenu = "复制,查找,-,升序,降序,-,插入,删除,-,导入,检索,复核,导出,-,查看资料,显示库存,商品台帐,调价明细,-,更多操作->SQL高级检索&-&自定义显示风格&-&设置为我的显示风格&恢复系统默认风格";

            // For all other corpid values min_stock is hidden. dw_2_ItemChanged uses that column
            // for the markup percentage, and the requisition import puts the originally requested
            // amount in it.
            if (SYS.corpid != "500935" && SYS.corpid != "502179" && SYS.corpid != "502173")
            {
                dw_2.Modify("min_stock.visible=0");
            }

            if (SYS.corpid == "502289")
            {
                // If either column does not exist in the header layout, Modify may fail. The empty
                // catch lets initialisation finish anyway.
                try
                {
                    dw_1.Modify("t_9.visible=1");
                    dw_1.Modify("sourceid.visible=1");
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// The two extra entries are appended after the base menu, so they appear last. The base
        /// list must not be null, because Add is called on it without a check.
        /// </summary>
        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            List<g.xdic> list = null;

            list = base.CreateMenuList(as_menu);

            g.xdic menu = new g.xdic
                {
                    {"name","m_movetotxt"},
                    {"title","汇总导出"}
                };
            list.Add(menu);

            menu = new g.xdic
                {
                    {"name","m_quickinput"},
                    {"title","快速录入"}
                };
            list.Add(menu);

            return list;
        }
        #endregion

        #region 表头事件
        /// <summary>
        /// Validates header edits against the drop-down child lists. When a value is invalid, the
        /// method shows a message, sets Reject and returns at once, so none of the follow-up
        /// assignments for that column run.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int ll_row = 0;
            Sybase.DataWindow.DataWindowChild dwc;
            List<string> ls_nos = new List<string>();

            switch (e.ColumnName)
            {
                case "provider":
                    dwc = dw_1.GetChild(e.ColumnName);
                    // FindRow gives a row number of 1 or more when the code is in the child list.
                    // A result of 0 or less means the provider is unknown.
                    ll_row = dwc.FindRow("code='" + e.Data + "'", 1, dwc.RowCount);
                    if (ll_row <= 0)
                    {
                        MessageBox.Show("无效的供应商编号！");
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    // After a valid provider, the contract drop-down is narrowed to that
                    // provider's contracts for the current organ_code.
                    dwc = dw_1.GetChild("contractid");
                    string filterExpr = "provider='" + e.Data + "' and organ='" + SYS.organ_code + "'";
                    dwc.SetFilter(filterExpr);
                    dwc.Filter();
                    // The first remaining contract becomes the default contractid. If no contract
                    // matches, contractid keeps its previous value.
                    if (dwc.RowCount > 0)
                        dw_1.SetItemString(e.RowNumber, "contractid", dwc.GetItemString(1, "id"));
                    break;
                case "import":
                    // A blank import value skips validation, so the receiving department can be
                    // cleared.
                    if (e.Data.Trim() != String.Empty)
                    {
                        dwc = dw_1.GetChild(e.ColumnName);
                        ll_row = dwc.FindRow("code='" + e.Data + "'", 1, dwc.RowCount);
                        if (ll_row <= 0)
                        {
                            MessageBox.Show("无效的收货部门！");
                            e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                            return;
                        }
                    }
                    // This line is also reached for blank values, so clearing import clears
                    // imdepart too. An invalid code returns before this point and leaves imdepart
                    // unchanged.
                    dw_1.SetItemString(e.RowNumber, "imdepart", e.Data);
                    break;
                case "export":
                    // export is mirrored into exdepart with no lookup against the child list.
                    dw_1.SetItemString(e.RowNumber, "exdepart", e.Data);
                    break;
                case "contractid":
                    if (e.Data.Trim() != String.Empty)
                    {
                        dwc = dw_1.GetChild(e.ColumnName);
                        ll_row = dwc.FindRow("id='" + e.Data + "'", 1, dwc.RowCount);
                        if (ll_row <= 0)
                        {
                            MessageBox.Show("无效的合同号！");
                            e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                            return;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Narrows drop-down lists when focus moves to certain header columns. It does nothing when
        /// there is no current row, when the bill has no id yet, or when the window is in verify
        /// mode.
        /// </summary>
        public override void dw_1_ItemFocusChanged(object sender, Sybase.DataWindow.ItemFocusChangedEventArgs e)
        {
            int ll_row = 0;
            string ls_type = string.Empty;
            string ls_nano = string.Empty;
            string ls_depart_nature = string.Empty;
            if (dw_1.il_CurrentRow <= 0)
                return;
            string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == String.Empty)
                return;
            if (ib_verify)
                return;

            Sybase.DataWindow.DataWindowChild dwc = null;
            string findStr = string.Empty;

            ls_nano = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            if (ls_nano != String.Empty)
            {
                dwc = dw_1.GetChild("export");
                ll_row = dwc.FindRow("code='" + ls_nano + "'", 1, dwc.RowCount);
                if (ll_row > 0)
                    ls_depart_nature = dwc.IsItemNull(ll_row, "organ") ? String.Empty : dwc.GetItemString(ll_row, "organ");
            }

            switch (e.ColumnName)
            {
                // The import column gets no filter, and the base handler is not called for it
                // either.
                case "import":
                    break;
                case "client":
                    dwc = dw_1.GetChild(e.ColumnName);
                    // The client list keeps only entries for the current organ whose nature is M3
                    // and whose grade column equals the shown value. The filter is applied after
                    // the switch.
                    findStr = string.Format("organ_code='{0}' and nature='M3' and grade='是'", SYS.organ_code);
                    break;
                case "sort":
                    dwc = dw_1.GetChild("sort");
                    // The sort list is cut to two-character codes, that is, the top level of the
                    // code hierarchy. This filter is applied here because findStr stays empty for
                    // this case.
                    dwc.SetFilter("len(code)=2");
                    dwc.Filter();
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }


            // Only the client case sets findStr, so this block filters just that child list.
            if (findStr != String.Empty)
            {
                dwc.SetFilter(findStr);
                dwc.Filter();
            }
        }
        #endregion

        #region 表身事件
        /// <summary>
        /// The base handler runs first for every column. After that, batch_price and min_stock are
        /// derived from each other through costprice, and a change of code looks up a configured
        /// markup rate.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            base.dw_2_ItemChanged(sender, e);
            decimal ldc_currprice = 0;
            string ls_batch_price = string.Empty;
            string ls_imdepart = string.Empty;
            string ls_sort = string.Empty;
            string ls_code = string.Empty;
            string ls_sql = string.Empty;
            decimal ldc_price = 0;
            decimal ldc_old_price = 0;
            decimal ldc_jjdsl = 0;
            switch (e.ColumnName)
            {
                case "code":
                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? String.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    break;
                case "batch_price":
                    ls_batch_price = e.Data;
                    // Empty or non-numeric input is rejected. The base ItemChanged has
                    // already run at this point.
                    if (!decimal.TryParse(ls_batch_price, out ldc_old_price))
                    {
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    // Markup percent is (batch_price − costprice) / costprice × 100. For example,
                    // costprice 10 and batch_price 12 give 20. When costprice is null or 0, the
                    // percentage is set to 100.
                    ldc_price = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDecimal(e.RowNumber, "costprice");
                    ldc_jjdsl = ldc_price != 0 ? (ldc_old_price - ldc_price) / ldc_price * 100 : 100;
                    dw_2.SetItemDecimal(e.RowNumber, "min_stock", ldc_jjdsl);
                    return;
                case "min_stock":
                    // Non-numeric or empty input is rejected, and nothing is written to
                    // batch_price.
                    if (!decimal.TryParse(e.Data, out ldc_jjdsl))
                    {
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    ldc_price = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDecimal(e.RowNumber, "costprice");
                    // The reverse of the batch_price case: batch_price = costprice × (100 +
                    // percent) × 0.01. For example, costprice 10 and percent 20 give 12. A zero or
                    // null costprice gives 0.
                    ldc_old_price = ldc_price != 0 ? (ldc_price * (100 + ldc_jjdsl) * 0.01M) : 0;
                    dw_2.SetItemDecimal(e.RowNumber, "batch_price", ldc_old_price);
                    return;
                default:
                    return;
            }

            // Only the code case gets past the switch; every other column has already returned.
            // Any failure in the lookup below, including a rate that does not parse as a decimal,
            // is swallowed by the empty catch, and the row is left as it was.
            try
            {
                // The rate lookup only runs when batch_price is visible in the detail layout.
                string curr = dw_2.Describe("batch_price.visible");
                if (curr == "1")
                {

                    // The rate is chosen for the organ that owns the header's import department,
                    // taken from the current header row.
                    ls_imdepart = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
                    ls_sort = dw_2.IsItemNull(e.RowNumber, "sort") ? String.Empty : dw_2.GetItemString(e.RowNumber, "sort");
                    // If the detail row has no sort yet, the commodity's category is read from the
                    // commodity table.
                    if (ls_sort == String.Empty)
                    {
                        ls_sql = String.Format("select sort from commodity where code='{0}'", SqlText(ls_code));
                        ls_sort = zg.GetString(ls_sql);
                    }
                    // A rate set directly for the commodity code wins over any category rate.
                    ls_sql = String.Format("select rate from batch_comm where code='{0}' and type='商品编号' and provider=(select organ from sys_depart where code='{1}')", SqlText(ls_code), SqlText(ls_imdepart));
                    curr = zg.GetString(ls_sql);
                    if (curr == String.Empty)
                    {
                        // Falls back to a category rate. It looks for a batch_comm.code that is a
                        // prefix of the commodity's sort and takes the longest one. With sort 0102
                        // and rates stored for 01 and 0102, the rate for 0102 is used.
                        ls_sql = String.Format(@"select rate from batch_comm where '{0}' like concat(batch_comm.code,'%') and type='商品类别' and provider=(select organ from sys_depart where code='{1}')
											order by length(batch_comm.code) desc limit 1", SqlText(ls_sort), SqlText(ls_imdepart));
                        curr = zg.GetString(ls_sql);

                    }
                    // If no rate is found, a markup of 0 is used, so batch_price ends up equal to
                    // costprice.
                    if (curr == String.Empty)
                        curr = "0";
                    ldc_currprice = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0.0M : dw_2.GetItemDecimal(e.RowNumber, "costprice");
                    // batch_price = costprice × (1 + rate / 100). For example, costprice 10 with
                    // rate 5 gives 10.5.
                    ldc_currprice = ldc_currprice * (1 + decimal.Parse(curr) * 0.01M);
                    // min_stock receives the rate itself, so the percentage and the price stay
                    // consistent with the batch_price and min_stock cases above.
                    if (dw_2.DataWindowColumnExists("min_stock"))
                        dw_2.SetItemDecimal(e.RowNumber, "min_stock", decimal.Parse(curr));
                    dw_2.SetItemDecimal(e.RowNumber, "batch_price", ldc_currprice);
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Whatever js the caller passes is ignored. A fresh request is built by the base with
        /// null, and depart_ctrl is then set to YES on it.
        /// </summary>
        public override g.xdic NewRequestJson(string as_type = "", g.xdic js = null)
        {
            js = base.NewRequestJson(as_type, null);
            js["depart_ctrl"] = "YES";

            return js;
        }

        #region 查询处理
        /// <summary>
        /// Turns one query-window field into an SQL fragment that starts with " and ". An empty
        /// field name or an empty value after trimming yields an empty string, which adds no
        /// condition.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_str = String.Empty;

            // Full-width spaces are turned into ordinary spaces before trimming, so a value made
            // only of them counts as empty.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == String.Empty || ls_value == String.Empty) return ls_str;
            switch (ls_item.ToLower())
            {
                case "id":
                    ls_str = String.Format(" and billdata_fath.id like '{0}%' ", SqlText(ls_value));
                    break;
                case "operator":
                    // ls_item can only be the literal operator here, so the column name comes from
                    // the case label and not from user input.
                    ls_str = String.Format(" and billdata_fath.{1} like '{0}%' ", SqlText(ls_value), ls_item);
                    break;
                case "busdate1":
                    ls_str = String.Format(" and billdata_fath.busdate>='{0}' ", SqlText(ls_value));
                    break;
                case "recdate1":
                    ls_str = String.Format(" and billdata_fath.recdate>='{0}' ", SqlText(ls_value));
                    break;
                case "busdate2":
                    ls_str = String.Format(" and billdata_fath.busdate<='{0}' ", SqlText(ls_value));
                    break;
                case "recdate2":
                    // The upper received-date bound is compared as strictly before the next day.
                    // An end date of 2024-03-05 therefore includes every time on that day.
                    ls_str = String.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ", SqlText(ls_value));
                    break;
                case "export_organ":
                    // Matches bills whose export department belongs to an organ whose code starts
                    // with the value. import_organ below does the same for the receiving side.
                    ls_str = String.Format(" and billdata_fath.export in (select code from sys_depart where organ like '{0}%') ", SqlText(ls_value));
                    break;
                case "import_organ":
                    ls_str = String.Format(" and billdata_fath.import in (select code from sys_depart where organ like '{0}%') ", SqlText(ls_value));
                    break;
                case "export":
                case "import":
                    ls_str = String.Format(" and billdata_fath.{0} like '{1}%' ", ls_item, SqlText(ls_value));
                    break;
                // A value of 0 selects bills with no treasurer name and no confirmed (state=1)
                // bill_treasurer row. A value of 1 selects the opposite. Any other value adds no
                // condition.
                case "statu":
                    if (ls_value == "0")
                    {
                        ls_str = String.Format(" and ifnull(billdata_fath.treasurer,'')='' and not exists(select 1 from bill_treasurer where bill_treasurer.id=billdata_fath.id and bill_treasurer.bill_type=billdata_fath.bill_type and bill_treasurer.state=1) ");
                    }
                    else if (ls_value == "1")
                    {
                        ls_str = String.Format(" and (ifnull(billdata_fath.treasurer,'')<>'' or exists(select 1 from bill_treasurer where bill_treasurer.id=billdata_fath.id and bill_treasurer.bill_type=billdata_fath.bill_type and bill_treasurer.state=1)) ");
                    }
                    break;
                // Fields not handled here are passed to the stock-out window's own condition
                // builder.
                default:
                    ls_str = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_str;
        }
        #endregion

        #region txt_DoubleClick,处理要货单,分货单，出货单条码,批法
        /// <summary>
        /// Opens a chooser listing candidate source bills for the current header. The ids the user
        /// picks are then passed to PanelTxt_KeyDown as one comma-separated string.
        /// </summary>
        public override void txt_DoubleClick(object sender, EventArgs e)
        {
            string ls_acceptid = String.Empty;
            string ls_acceptids = String.Empty;
            string ls_currno = String.Empty;
            string ls_import = String.Empty;
            string ls_export = String.Empty;
            string ls_exported = String.Empty;
            string ls_exported2 = String.Empty;
            int ll_row = 0;
            string ls_exported2_organ = String.Empty;
            string ls_sql = string.Empty;
            // Nothing happens before the bill has an id, in verify mode, or when there is no
            // header row.
            if (is_billid == string.Empty) return;
            if (ib_verify) return;
            if (dw_1.RowCount == 0) return;
            ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
            if (ls_export == string.Empty || ls_import == string.Empty)
            {
                MsgBox.Show("请先设置出货门店及收货门店才能进行！");
                return;
            }
            if (ls_import != string.Empty)
            {
                // The organ that owns the receiving department is used to rank the candidates.
                // Bills whose targetid equals it come first, then newer business dates.
                Sybase.DataWindow.DataWindowChild dwc_chi = dw_1.GetChild("import");
                ll_row = dwc_chi.FindRow("code='" + ls_import + "'", 1, dwc_chi.RowCount);
                if (ll_row > 0)
                    ls_exported2_organ = dwc_chi.GetItemString(ll_row, "organ");
            }
            // The three listed corpids choose from verified requisition and allocation bills that
            // have at least one commodity in stock in the export department. Everyone else chooses
            // from verified receipt and return bills whose id is the acceptid of stock held in
            // that department. Both queries return at most 100 rows.
            if (SYS.corpid == "502179" || SYS.corpid == "500935" || SYS.corpid == "502173")
            {
                ls_sql = String.Format(@"
  select 
	0 as ifchoosed,
	billdata_fath.busdate as busdate,   
	billdata_fath.id,   
	billdata_fath.provider,   
	billdata_fath.contractid,    
	(case when billdata_fath.bill_type='门店要货申请单' then billdata_fath.organ else (select organ from sys_depart where code=billdata_fath.import) end) as depart ,
	bc.amount as amount,
	'' as sum_cost,
	bc.sum_price as sum_price,
	billdata_fath.operator,     
	billdata_fath.verifier,   
	billdata_fath.treasurer,  
	billdata_fath.recdate,    
	billdata_fath.ver_date,  
	billdata_fath.tre_date,
	billdata_fath.jyfs,  
	billdata_fath.remark,   
	billdata_fath.acctype,   
	billdata_fath.organ_code,   
	billdata_fath.bill_type  ,
	0 as sum_paid,
	'-1' as state,
	sum(cur_stock.amount) as stock_amou,
	sum(cur_stock.sum_cost) as stock_cost,
	(case when bill_type='商品分货单' then (select organ from sys_depart where code=billdata_fath.import) else billdata_fath.organ end) as targetid
FROM cur_stock,billdata_fath inner join (select corpid,id,sum(amount) as amount,sum(amount*costprice) as sum_cost,sum(amount*price) as sum_price from billdata_chi group by corpid,id) as bc
	on bc.id=billdata_fath.id and bc.corpid=billdata_fath.corpid
where 
	billdata_fath.busdate>=date_add(now(),interval -3000 month)
	and cur_stock.corpid=billdata_fath.corpid
	and cur_stock.code in (select code from billdata_chi where billdata_chi.corpid=billdata_fath.corpid and billdata_chi.id=billdata_fath.id)
	and cur_stock.depart='{1}'
	and billdata_fath.bill_type in ('门店要货申请单','商品分货单')
	and billdata_fath.verifier is not null
	and billdata_fath.verifier<>''
group by 
	billdata_fath.busdate,   
	billdata_fath.id,   
	billdata_fath.provider,   
	billdata_fath.contractid,    
	billdata_fath.organ,
	bc.amount,
	bc.sum_cost,
	bc.sum_price,
	billdata_fath.operator,     
	billdata_fath.verifier,   
	billdata_fath.treasurer,  
	billdata_fath.recdate,    
	billdata_fath.ver_date,  
	billdata_fath.tre_date,
	billdata_fath.jyfs,  
	billdata_fath.remark,   
	billdata_fath.acctype,   
	billdata_fath.organ_code,   
	billdata_fath.bill_type  ,
	'-1',
	billdata_fath.targetid
order by
	(case when billdata_fath.targetid='{2}' then 0 else 1 end) asc,billdata_fath.busdate desc
limit 100
", SqlText(SYS.organ_code), SqlText(ls_export), SqlText(ls_exported2_organ));
            }
            else
                ls_sql = String.Format(@"
  SELECT 
	0 as ifchoosed,
	billdata_fath.busdate as busdate,   
	billdata_fath.id,   
	billdata_fath.provider,   
	billdata_fath.contractid,    
	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then billdata_fath.import else billdata_fath.export end) as depart ,
	bc.amount as amount,
	bc.sum_cost as sum_cost,
	bc.sum_price as sum_price,
	billdata_fath.operator,     
	billdata_fath.verifier,   
	billdata_fath.treasurer,  
	billdata_fath.recdate,    
	billdata_fath.ver_date,  
	billdata_fath.tre_date,
	billdata_fath.jyfs,  
	billdata_fath.remark,   
	billdata_fath.acctype,   
	billdata_fath.organ_code,   
	billdata_fath.bill_type  ,
	0 as sum_paid,
	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then 1 else -1 end) as state,
	sum(cur_stock.amount) as stock_amou,
	sum(cur_stock.sum_cost) as stock_cost,
	billdata_fath.targetid
FROM cur_stock,billdata_fath inner join (select corpid,id,sum(amount) as amount,sum(amount*costprice) as sum_cost,sum(amount*price) as sum_price from billdata_chi group by corpid,id) as bc
	on bc.id=billdata_fath.id and bc.corpid=billdata_fath.corpid
where 
	billdata_fath.busdate>=date_add(now(),interval -3000 month)
	and cur_stock.acceptid=billdata_fath.id
	and cur_stock.corpid=billdata_fath.corpid
	and cur_stock.depart='{1}'
	and billdata_fath.bill_type in ('商品验收单','商品退货单','通讯类验收单','赠品入库单')
	and billdata_fath.verifier is not null
	and billdata_fath.verifier<>''
group by 
	billdata_fath.busdate,   
	billdata_fath.id,   
	billdata_fath.provider,   
	billdata_fath.contractid,    
	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then billdata_fath.import else billdata_fath.export end),
	bc.amount,
	bc.sum_cost,
	bc.sum_price,
	billdata_fath.operator,     
	billdata_fath.verifier,   
	billdata_fath.treasurer,  
	billdata_fath.recdate,    
	billdata_fath.ver_date,  
	billdata_fath.tre_date,
	billdata_fath.jyfs,  
	billdata_fath.remark,   
	billdata_fath.acctype,   
	billdata_fath.organ_code,   
	billdata_fath.bill_type  ,
	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then 1 else -1 end),
	billdata_fath.targetid
order by
	(case when billdata_fath.targetid='{2}' then 0 else 1 end) asc,billdata_fath.busdate desc
limit 100
", SqlText(SYS.organ_code), SqlText(ls_export), SqlText(ls_exported2_organ));
            // The query rows travel into the dialog through its Tag. The same Tag carries the
            // result back out.
            List<g.xdic> ids = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

            w_basic_multiple_choose w_tmp = new w_basic_multiple_choose();
            w_tmp.is_LibraryList = this.is_LibraryList;
            w_tmp.dataobject = "dw_acceptid_choose";
            w_tmp.Tag = ids;

            // Closing the dialog without OK imports nothing.
            DialogResult dr = w_tmp.ShowDialog();
            if (dr != DialogResult.OK)
                return;

            // The dialog may return either a ready id string or the row list. In the list case,
            // only rows whose ifchoosed is 1 are kept. Any other result leaves ls_acceptid empty,
            // and PanelTxt_KeyDown then returns at once.
            object ret = w_tmp.Tag;
            if (ret is string)
            {
                ls_acceptid = ret as string;
            }
            else if (ret is List<g.xdic>)
            {
                List<g.xdic> retRow = ret as List<g.xdic>;

                ls_acceptid = String.Join(",", retRow.FindAll(i => i.GetInt32("ifchoosed") == 1).Select(rs => rs.GetString("id")));
            }
            // The string sender makes PanelTxt_KeyDown take its string branch, which never touches
            // the null key arguments.
            PanelTxt_KeyDown(ls_acceptid, null);
        }

        /// <summary>
        /// Imports detail rows for one id or a comma-separated list of ids. A string sender comes
        /// from txt_DoubleClick; otherwise the sender is a text box and the key decides what
        /// happens.
        /// </summary>
        public override void PanelTxt_KeyDown(object sender, KeyEventArgs e)
        {
            string ls_acceptid = String.Empty;
            string ls_exported = String.Empty;
            string ls_exported2 = String.Empty;
            string ls_sql = String.Empty;
            string ls_org = String.Empty;
            string ls_temp = String.Empty;
            string ls_tmp = string.Empty;
            string ls_type = string.Empty;
            string[] arrayAcceptid = null;
            if (sender is string)
            {
                ls_acceptid = sender as string;
            }
            else
            {
                // Only Enter and Escape are handled. Escape clears the text box and stops there.
                if (e.KeyCode != Keys.Return && e.KeyCode != Keys.Escape)
                    return;
                if (e.KeyCode == Keys.Escape)
                {
                    (sender as TextBox).Text = string.Empty;
                    return;
                }
                ls_acceptid = (sender as TextBox).Text;
            }
            if (ls_acceptid == String.Empty) return;
            if (ib_verify) return;
            if (is_billid == String.Empty) return;
            // The two characters after the first two pick the source type: YH for requisitions, RF
            // for allocation bills, and anything else for a receipt id read from current stock. An
            // id shorter than 4 characters is none of these and imports nothing.
            if (ls_acceptid.Length < 4) return;
            // Characters three and four pick the source kind: YH for requisitions, RF for
            // allocation bills, and anything else for a receipt id read from current stock. For a
            // list, they are taken from the start of the whole string, so the first id decides the
            // kind for all ids.
            ls_tmp = ls_acceptid.Substring(2, 2);
            ls_exported = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            // Both queries below read stock from the export department, so a bill without one
            // cannot import.
            if (ls_exported == String.Empty) return;
            // A comma-separated list is accepted as it is. Only single ids are checked against the
            // database below.
            if (ls_acceptid.IndexOf(',') >= 0)
            {
                ls_org = ls_acceptid;
            }
            else
            {
                switch (ls_tmp)
                {
                    // A YH id is accepted only if a bill of the requisition type with that id
                    // exists. The RF case below does the same for allocation bills.
                    case "YH":
                        ls_sql = String.Format(@"select 1 from billdata_fath where id='{0}' and bill_type='门店要货申请单'", SqlText(ls_acceptid));
                        ls_exported2 = zg.GetString(ls_sql);
                        if (ls_exported2 == String.Empty)
                        {
                            MsgBox.ShowError("无效的要货单号!");
                            return;
                        }
                        else
                        {
                            ls_org = ls_acceptid;
                        }
                        break;
                    case "RF":
                        ls_sql = String.Format(@"select 1 from billdata_fath where id='{0}' and bill_type='商品分货单'", SqlText(ls_acceptid));
                        ls_exported2 = zg.GetString(ls_sql);
                        if (ls_exported2 == String.Empty)
                        {
                            MsgBox.ShowError("无效的分货单号!");
                            return;
                        }
                        else
                        {
                            ls_org = ls_acceptid;
                        }
                        break;
                    default:
                        // Any other id must be an acceptid with stock in the export department.
                        // The query returns that acceptid, or nothing when there is none.
                        ls_sql = String.Format(@"select acceptid from cur_stock where depart='{0}' and acceptid='{1}' group by acceptid"
                            , SqlText(ls_exported), SqlText(ls_acceptid));
                        ls_org = zg.GetSQLResult(ls_sql);
                        break;
                }
            }
            // Import only continues when ls_org is longer than six characters. A verified single
            // id of seven or more characters passes, and so does any list long enough.
            if (ls_org.Length > 6)
            {
                ls_temp = ls_acceptid;
                // args holds the id list while rows are imported and is replaced by an empty
                // dictionary once the loop ends.
                args = new g.xdic();
                args["acceptid"] = ls_temp;
                arrayAcceptid = ls_temp.Split(new char[] { ',' });
                // Redraw is switched off for the whole batch of imports. Empty detail rows are
                // removed first, so imported rows do not sit after blank ones.
                dw_2.SetRedrawOff();
                dw_2.DeleteEmptyRow();
                foreach (string acceptIdValue in arrayAcceptid)
                {
                    // Empty entries, as in A,,B or a trailing comma, are skipped.
                    if (acceptIdValue == string.Empty) continue;
                    ls_temp = acceptIdValue;
                    switch (ls_tmp)
                    {
                        case "YH":
                        case "RF":
                            // Copies the source bill's lines under this bill's id with AMOUNT left
                            // null. The requested amount goes into MIN_STOCK, and STOCK_AMOU is
                            // the stock held in the export department. pack_amou divides the
                            // amount by the line's conversion if it is positive, otherwise by the
                            // commodity's, otherwise by 1, so 24 with conversion 12 gives 2.
                            // makedate is VALIDATE minus keepday days, or null when VALIDATE is
                            // missing or earlier than 2000.
                            ls_sql = String.Format(@"SELECT 
				BILLDATA_CHI.CORPID,   
				'{0}' as ID,   
				BILLDATA_CHI.CODE,   
				COMMODITY.NAME,   
				COMMODITY.SPEC,   
				COMMODITY.UNIT,   
				NULL as AMOUNT,   
				BILLDATA_CHI.COSTPRICE,   
				BILLDATA_CHI.PRICE,   
				BILLDATA_CHI.VALIDATE,   
				COMMODITY.NATURE,   
				BILLDATA_CHI.CONVERSION,   
				BILLDATA_CHI.REMARK,   
				BILLDATA_CHI.BARCODE,   
				COMMODITY.producer,
				BILLDATA_CHI.TAX,   
				(select sum(cur_stock.amount) from cur_stock where cur_stock.code=billdata_chi.code and cur_stock.depart='{2}') as STOCK_AMOU,   
				(case when iFnull(BILLDATA_CHI.VALIDATE,'1990-01-01') < '2000-01-01' then null else date_add(BILLDATA_CHI.VALIDATE,INTERVAL 0 - commodity.keepday day) end) as makedate,   
				BILLDATA_CHI.DrugCode,   
				BILLDATA_CHI.JYFS,   
				BILLDATA_CHI.PROVIDER,   
				BILLDATA_CHI.ACCEPTID,   
				BILLDATA_CHI.ACCTYPE,   
				BILLDATA_CHI.CONTRACTID,   
				BILLDATA_CHI.COST_STATU,
				commodity.keepday,
				uuid() as KD ,
				100 as TICK,
				BILLDATA_CHI.ACCKD,
				BILLDATA_CHI.ISPLU,
				COMMODITY.SORT,
				COMMODITY.mark,
				round(billdata_chi.amount / (case when ifnull(billdata_chi.conversion,0) <=0 and ifnull(commodity.conversion,0)<=0 then 1 when billdata_chi.conversion>0 then billdata_chi.conversion else commodity.conversion end),2) as pack_amou,
				BILLDATA_CHI.AMOUNT as MIN_STOCK,
				(select frame_comm.frame from frame_comm where frame_comm.code=billdata_chi.code and frame_comm.organ=(select organ from sys_depart where code='{2}') limit 1) as DrugCode
			FROM BILLDATA_CHI,   
			COMMODITY 
			where billdata_chi.id='{1}'
				and commodity.code=billdata_chi.code
			order by billdata_chi.tick,billdata_chi.nd",
                                        SqlText(is_billid),
                                        SqlText(ls_temp),
                                        SqlText(ls_exported));
                            break;
                        default:
                            // Takes every stock row of that receipt held in the export department
                            // and uses its whole amount. costprice is sum_cost / amount rounded to
                            // 4 places, so 100 over 3 units gives 33.3333. tick is nd × 100, and
                            // isplu is 1 when the commodity has an sh_tld entry.
                            ls_sql = String.Format(@"select 
						'{0}' as id,
						cur_stock.code,
						cur_stock.barcode,
						(select barcode from comm_barcode where comm_barcode.code=cur_stock.code limit 1) as DrugCode,
						cur_stock.provider,
						cur_stock.acceptid,
						cur_stock.amount,
						round(cur_stock.sum_cost / cur_stock.amount,4) as costprice,
						cur_stock.validate,
						cur_stock.busdate,
						cur_stock.cost_statu,
						cur_stock.tax,
						cur_stock.amount as stock_amou,
						round(cur_stock.amount / (case when ifnull(commodity.conversion,0)<=0 then 1 else commodity.conversion end),2) as pack_amou,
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
						uuid() as kd
					from cur_stock,commodity
					where cur_stock.acceptid='{1}' and cur_stock.depart='{2}' and commodity.code=cur_stock.code
					order by
						cur_stock.code;", SqlText(is_billid), SqlText(ls_temp), SqlText(ls_exported));
                            break;
                    }
                    List<g.xdic> rs = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

                    if (rs != null && rs.Count > 0)
                    {
                        // Rows are appended to the detail window for each id that returns data.
                        // For requisitions, sourceid is set to that id, so with several ids the
                        // last one that returned rows is the one kept.
                        dw_2.ImportJson(rs);
                        if (ls_tmp == "YH")
                            dw_1.SetItemString(dw_1.il_CurrentRow, "sourceid", ls_temp);
                    }
                }
                // Redraw comes back only after all ids are processed. Save is then enabled, and a
                // typed text box is cleared for the next entry.
                dw_2.SetRedrawOn();
                ue_setMenu("m_save", "enabled", "true");
                args = new g.xdic();
                if (sender is TextBox) (sender as TextBox).Text = string.Empty;
            }
        }

        #endregion

        #region 打开窗口中的根据检索条件查询
        /// <summary>
        /// Default filter used when the window opens. It shows bills the current operator entered
        /// that are still unverified, or unconfirmed bills whose import department belongs to the
        /// current organ and is not disabled for this operator.
        /// </summary>
        public override string GetDefaultCondition()
        {
            string filter_condition = String.Empty;
            filter_condition = String.Format(" ({0}.operator='{1}' and ({0}.verifier is null or {0}.verifier='')) "
            , FathTable, SqlText(op_name));
            // The second part names billdata_fath directly, while the first uses FathTable.
            // ue_initializtion sets FathTable to billdata_fath, so both parts refer to the same
            // table.
            filter_condition += String.Format(" or (billdata_fath.import not in (select subapp_id from operator_pur where operator_pur.operator='{1}' and operator_pur.organ='{2}' and operator_pur.type='部门' and operator_pur.state='禁用') and ifnull(billdata_fath.treasurer,'')='' and billdata_fath.import in (select code from sys_depart where organ_code='{2}') ) ", FathTable, SqlText(op_code), SqlText(SYS.organ_code));


            // The two alternatives are wrapped in one bracketed and-clause so that the or cannot
            // widen the rest of the query's conditions.
            filter_condition = " and (" + filter_condition + ") ";

            return filter_condition;
        }

        /// <summary>
        /// For users other than super users, limits bills to those whose import or export
        /// department is one the operator may use with normal state.
        /// </summary>
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_sql = string.Empty;
            string ls_sort = string.Empty;
            string ls_str = string.Empty;
            if (UserType != "超级用户")
            {
                // The operator's department permissions are loaded once into SYS.operator_pur.
                // Later calls reuse that list without querying again.
                if (SYS.operator_pur == null)
                {
                    ls_sql = String.Format("select * from operator_pur where operator='{0}' and organ='{1}' and type='部门'", SqlText(op_code), SqlText(SYS.organ_code));
                    SYS.operator_pur = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                }
                List<g.xdic> rows = SYS.operator_pur.FindAll(row => row.GetString("state") == "正常");
                if (rows != null && rows.Count > 0)
                {
                    ls_sort = "'" + String.Join("','", rows.Select(row => SqlText(row.GetString("subapp_id")))) + "'";
                    // If the operator has no department with normal state, no clause is added and
                    // the query is not narrowed.
                    ls_str += String.Format(" and (billdata_fath.import in ({0}) or billdata_fath.export in ({0})) ", ls_sort);
                }
            }
            // gf_add_where is called even with an empty clause, so super users also get the query
            // passed through it.
            as_sql = base_function.gf_add_where(as_sql, ls_str);
            return as_sql;
        }
        #endregion

        #region 保存处理
        /// <summary>
        /// Checks the bill against the central server before the base check runs. ai_state 6 is
        /// verify, 2 is save, and 13 and 16 are the cancel paths. The connection used here,
        /// possibly newly opened, is the one handed on to the base.
        /// </summary>
        public override bool ue_CheckData(IForestConnection hc, string as_billid, int ai_state)
        {
            string ls_server, ls_port, ls_sql, rs, rs2;

            if (hc == null)
                hc = new HttpConnection();

            // The verify checks only run when CenterID is set. Without it, verify goes straight to
            // the base check.
            if (ai_state == 6 && CenterID != String.Empty)	//复核
            {
                if (!hc.IsConnected)
                {
                    // The server comes from the options for CenterID plus its port, with 7295 as
                    // the default. If no server is configured, the ZBSERVER system setting is used
                    // as it is, without adding a port.
                    ls_server = Program.Options.GetString(CenterID, "Server");
                    ls_port = Program.Options.GetString(CenterID, "Port", "7295");
                    if (ls_server == String.Empty)
                    {
                        ls_server = Program.GetSystemConfig("ZBSERVER", "message", "");
                    }
                    else
                    {
                        ls_server = ls_server + ":" + ls_port;
                    }
                    hc.Database = "db" + SYS.corpid;
                    // A failed connection throws a warning instead of returning false, so verify
                    // stops.
                    if (!hc.Connect(ls_server)) throw new Jalmevik.WarningException("总部服务器暂时无法连接,暂时不能复核!");
                }
                // The verified bill's import department must read the same on the central server
                // and locally. A difference means it was changed elsewhere.
                ls_sql = String.Format("select import from billdata_fath where id='{0}' and ifnull(verifier,'')<>''", SqlText(as_billid));
                rs = hc.GetString(ls_sql);
                rs2 = zg.GetString(ls_sql);
                if (rs != rs2)
                {
                    MsgBox.ShowError("调拨单收货门店已被其它用户修改!");
                    return false;
                }
                // A confirmed bill_treasurer row on the central server that belongs to another
                // organ blocks verify.
                ls_sql = String.Format("select organ_code from bill_treasurer where id='{0}' and state=1", SqlText(as_billid));
                rs = hc.GetString(ls_sql);
                if (rs != String.Empty && rs != SYS.organ_code)
                {
                    MsgBox.ShowError("单据状态已发生改变,请联系技术支持!");
                    return false;
                }

                // Central line costs are added as positive and local ones as negative, per code
                // and acceptid. Every group must sum to zero. For example, central 100 with local
                // −100 passes, while central 100 with local −90 leaves 10 and blocks verify. A
                // pair that exists on only one side blocks unless its cost is 0.
                ls_sql = String.Format("select code,acceptid,sum(amount*costprice) as sum_cost from billdata_chi where id='{0}' group by code,acceptid", SqlText(as_billid));
                List<g.xdic> rows1 = hc.GetSQLJSon(ls_sql) as List<g.xdic>;
                ls_sql = String.Format("select code,acceptid,0 - sum(amount*costprice) as sum_cost from billdata_chi where id='{0}' group by code,acceptid", SqlText(as_billid));
                List<g.xdic> rows2 = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

                rows1.AddRange(rows2);

                // Grouping only supplies the distinct code and acceptid keys. Each group's total
                // is then summed over the whole combined list.
                var groupCode = from row in rows1
                                group row by new Tuple<String, String>(row.GetString("code"), row.GetString("acceptid"));

                foreach (var group in groupCode)
                {
                    decimal sv = rows1.Sum(row => (row.GetString("code") == group.Key.Item1 && row.GetString("acceptid") == group.Key.Item2) ? row.GetDecimal("sum_cost") : 0);
                    if (sv != 0)
                    {
                        MsgBox.ShowError("单据状态已发生改变,请联系技术支持!");
                        return false;
                    }
                }
            }
            else if (ai_state == 2)		//保存
            {
                // hc was already replaced when it was null, so this branch depends on IsConnected.
                // Without CenterID, the local connection zg is used.
                if (hc == null || !hc.IsConnected)
                {
                    if (CenterID == String.Empty)
                    {
                        hc = zg;
                    }
                    else
                    {
                        hc = new HttpConnection();
                        ls_server = Program.Options.GetString(CenterID, "Server");
                        ls_port = Program.Options.GetString(CenterID, "Port", "7295");
                        if (ls_server == String.Empty)
                        {
                            ls_server = Program.GetSystemConfig("ZBSERVER", "message", "");
                        }
                        else
                        {
                            ls_server = ls_server + ":" + ls_port;
                        }

                        hc.Database = "db" + SYS.corpid;
                        // The result of Connect is not checked. If it fails, IsConnected stays
                        // false and the department checks below are skipped.
                        hc.Connect(ls_server);

                    }
                }
                // The checks run only on a live connection and not for the w_bill_stockmove class.
                // They also require the import department to be of nature M1, M2 or M4 and to
                // belong to an organ whose nature is not 4.
                if (hc.IsConnected && ClassName != "w_bill_stockmove")
                {
                    string ls_depart = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
                    ls_sql = String.Format("select organ from sys_depart where code='{0}' and nature in ('M1','M2','M4') and not exists(select 1 from sys_organ where sys_organ.code=sys_depart.organ and sys_organ.nature=4)", SqlText(ls_depart));
                    string ls_organ = zg.GetString(ls_sql);
                    if (ls_organ != String.Empty)
                    {
                        string ls_code = String.Empty;
                        string ls_codes = String.Empty;
                        ls_sql = String.Format("select code from billdata_chi where id='{0}'", SqlText(as_billid));
                        List<g.xdic> rows = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                        // The bill's commodity codes are quoted and escaped into an in-list, so
                        // codes A and B become 'A','B'.
                        ls_codes = "'" + String.Join("','", rows != null ? rows.Select(rs1 => SqlText(rs1.GetString("code"))) : null) + "'";
                        string tmp = ls_codes;
                        // Finds sell_data entries in the receiving organ for these codes that sit
                        // in another department or whose state is not normal. The lookup is
                        // limited to departments of nature M1, M2 or M4.
                        ls_sql = String.Format(@"select code,state from sell_data where code in ({1}) and organ='{0}' and (depart<>'{2}' or state<>'正常')
							and exists(select 1 from sys_depart where sys_depart.code=sell_data.depart and sys_depart.nature in ('M1','M2','M4'))", SqlText(ls_organ), ls_codes, SqlText(ls_depart));
                        rows = hc.GetSQLJSon(ls_sql) as List<g.xdic>;
                        if (rows != null && rows.Count > 0)
                        {
                            List<g.xdic> rows2 = rows.FindAll(row => row.GetString("state") == "正常");
                            if (rows2 != null && rows2.Count > 0)
                            {
                                ls_code = String.Join(",", rows2.Select(row => row.GetString("code")));
                                // A code that is listed under another department with normal state
                                // is reported as the wrong receiving department. The joined text
                                // must be longer than five characters to block save, so a single
                                // code of five characters or fewer passes.
                                if (ls_code.Length > 5)
                                {
                                    MsgBox.ShowError(ls_code + "收货部门不正确！");
                                    return false;
                                }
                            }
                            rows2 = rows.FindAll(row => row.GetString("state") != "正常");
                            if (rows2 != null && rows2.Count > 0)
                            {
                                ls_code = String.Join("\r\n", rows2.Select(row => row.GetString("code")));
                                if (ls_code.Length > 5)
                                {
                                    MsgBox.ShowError(ls_code + "商品已撤柜！");
                                    return false;
                                }
                            }
                        }

                        // Commodities with no sell_data entry at the import department block save,
                        // again only when the joined list is longer than five characters.
                        ls_sql = String.Format(@"select code from commodity where code in ({1}) 
							and not exists(select 1 from sell_data where sell_data.code in ({1}) and sell_data.code=commodity.code and sell_data.depart='{2}') ", SqlText(ls_organ), tmp, SqlText(ls_depart));
                        rows = hc.GetSQLJSon(ls_sql) as List<g.xdic>;
                        if (rows != null && rows.Count > 0)
                        {
                            ls_code = String.Join("\r\n", rows.Select(row => row.GetString("code")));
                            if (ls_code.Length > 5)
                            {
                                MsgBox.ShowError(ls_code + "未下部门！");
                                return false;
                            }
                        }
                    }
                }
            }
            else if ((ai_state == 13 || ai_state == 16) && CenterID != String.Empty)
            {
                // Both cancel states need the central connection and throw a warning if it fails.
                // Only state 13 also checks confirmation.
                ls_sql = "";
                if (!hc.IsConnected)
                {
                    ls_server = Program.Options.GetString(CenterID, "Server");
                    ls_port = Program.Options.GetString(CenterID, "Port", "7295");
                    if (ls_server == String.Empty)
                    {
                        ls_server = Program.GetSystemConfig("ZBSERVER", "message", "");
                    }
                    else
                    {
                        ls_server = ls_server + ":" + ls_port;
                    }
                    hc.Database = "db" + SYS.corpid;
                    if (!hc.Connect(ls_server)) throw new Jalmevik.WarningException("总部服务器暂时无法连接,暂时不能取消!");
                }
                if (ai_state == 13)
                {
                    // State 13 is refused when any other organ has a confirmed bill_treasurer row
                    // for the bill.
                    ls_sql = String.Format("select 1 from bill_treasurer where id='{0}' and organ_code<>'{1}' and state=1", SqlText(as_billid), SqlText(SYS.organ_code));
                    rs = hc.GetString(ls_sql);
                    if (rs != String.Empty)
                    {
                        MsgBox.ShowError("票据在收货方已复核!");
                        return false;
                    }
                }
            }
            // The base checks always run last, with the connection chosen here, unless an earlier
            // check returned false or threw.
            return base.ue_CheckData(hc, as_billid, ai_state);
        }
        #endregion

        /// <summary>
        /// For the three listed window names, any cfg passed in is replaced by a fixed list of
        /// allowed commodity natures. Other windows pass cfg through unchanged.
        /// </summary>
        public override bool VerifyCommodityInfo(g.xdic rs, g.xdic cfg = null, string as_change = null)
        {
            if (WindowName == "w_bill_send" || WindowName == "w_bill_move" || WindowName == "w_bill_batchmove")
            {
                cfg = new g.xdic
                {
                    {"nature","单品,散货,组装商品,散货进货码,产成品,服装商品明细" }
                };
            }
            return base.VerifyCommodityInfo(rs, cfg, as_change);
        }

        /// <summary>
        /// After the base status save succeeds and CenterID is set, copies this bill's local
        /// bill_treasurer rows to hc.
        /// </summary>
        public override bool SaveBillStatus(HttpConnection hc, string as_billid)
        {
            bool ret = false;
            string ls_sql = string.Empty;
            string ls_server = string.Empty;
            ret = base.SaveBillStatus(hc, as_billid);
            if (!ret) return false;
            // Without CenterID the base result is returned and nothing is copied.
            if (CenterID == string.Empty) return ret;
            ls_sql = String.Format("select * from bill_treasurer where id='{0}'", SqlText(as_billid));
            List<g.xdic> rows = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            if (rows != null && rows.Count > 0)
            {
                // The rows are turned into SQL for bill_treasurer using the replace mode, the
                // listed columns and nd. The statement runs on hc as a transaction, and its result
                // becomes the return value. When there are no rows, the base result true is
                // returned.
                ls_sql = ForestJson.to_sql(rows, "bill_treasurer", "replace", "bill_type,organ_code,organ,id,verifier,treasurer,state,hea_trea,ver_date,tre_date,hea_date,remark",
                    "nd");
                ret = hc.ExecuteSQLTransaction(ls_sql);
            }
            return ret;
        }
    }
}
