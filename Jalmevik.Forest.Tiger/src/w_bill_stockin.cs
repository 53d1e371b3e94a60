/*
 * Runs a stock-in bill window for suppliers, with a header of supplier, contract and receiving
 * department and a grid of goods lines. Header edits are checked against dropdown data and the
 * disabled states held at head-office and store level. Choosing a supplier fills its account type,
 * contract and trade mode. Entering goods looks them up, expands clothing items into their size
 * items, and writes one detail row per item. Quantity, package, price and total edits keep those
 * columns in step and warn when a price is above the contract price or the special price. The
 * department dropdown, bill queries and saving all drop departments the operator has disabled in
 * operator_pur, and every other case falls through to the base window.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;
using Jalmevik;
using g;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Stock-in bill window. dw_1 holds the bill header (id, provider, contractid, import) and dw_2
    /// holds the goods lines, and each override adds stock-in rules before or instead of the base
    /// logic.
    /// </summary>
    class w_bill_stockin : w_bill_acc_provider
    {
        #region 属性和方法重载

        public w_bill_stockin()
        {
        }

        // 仿真服装门店进货单
        // 对供应商输入事件进行重载
        // 供应商新增时检查是否被禁用，是则锁死
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            // Shared by the cases below: the matched dropdown row; FindRow gives 0 when there is
            // no match and a negative value on error, so any value <= 0 counts as not found.
            int li_row = 0;
            DataWindowChild dwc;
            List<string> ls_provider = new List<string>();
            List<xdic> lstmp = new List<xdic>();
            string sql = string.Empty;

            //当前供应商所在门店下的状态
            string ls_state = string.Empty;
            //当前部门所在门店下的状态
            string ls_depart_state = string.Empty;
            //当前机构账套类型
            string ls_curr_acctype = SYS.organ_code;
            //部门归属
            string ls_depart = string.Empty;
            //经营方式
            string ls_jycode = string.Empty;
            string ls_acctype = string.Empty;


            // Each case returns early with Reject so the DataWindow keeps the old value; only
            // columns not listed here reach the base handler.
            switch (e.ColumnName)
            {
                case "provider":
                    //供应商编号必须存在于下拉列表中
                    dwc = dw_1.GetChild(e.ColumnName);
                    // The typed supplier code must match a row of the provider dropdown, which
                    // holds the head-office supplier list with its state and acctype.
                    li_row = dwc.FindRow("code='" + e.Data + "'", 1, dwc.RowCount);

                    if (li_row <= 0)
                    {
                        MessageBox.Show("无效的供应商编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    //获取总部供应商状态(门店下的供应商无法被修改禁用状态)
                    ls_state = dwc.IsItemNull(li_row, "state") ? "正常" : dwc.GetItemString(li_row, "state");
                    ls_acctype = dwc.IsItemNull(li_row, "acctype") ? "A" : dwc.GetItemString(li_row, "acctype");

                    if (ls_state == "禁用")
                    {
                        MessageBox.Show("当前供应商已禁用！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // acctype is copied only when the header has that column, so layouts without
                    // it still accept the supplier.
                    if (dw_1.DataWindowColumnExists("acctype")) dw_1.SetItemString(e.RowNumber, "acctype", ls_acctype);

                    //获取门店下供应商禁用状态
                    dwc = dw_1.GetChild("contractid");
                    string strFilter1 = "provider='" + e.Data + "'";
                    // The filter stays on the contract dropdown after this handler, so later picks
                    // of contractid only offer this supplier's contracts; the filter is rebuilt on
                    // each supplier change.
                    dwc.SetFilter(strFilter1);
                    dwc.Filter();

                    // With no contract row the supplier is accepted, and contractid is cleared.
                    if (dwc.RowCount <= 0) dw_1.SetItemString(e.RowNumber, "contractid", string.Empty);
                    if (dwc.RowCount > 0)
                    {
                        // Only the first matching contract row is used for both the store-level
                        // state check and the contract id and trade mode filled below.
                        ls_state = dwc.IsItemNull(1, "state") ? "正常" : dwc.GetItemString(1, "state");
                        //判断门店下供应商禁用状态
                        if (ls_state == "禁用")
                        {
                            MessageBox.Show("该供应商在当前门店处于禁用状态！");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        // Filling contractid here satisfies the contract precondition that
                        // dw_2_ItemChanged checks before any goods line can be entered.
                        dw_1.SetItemString(e.RowNumber, "contractid", dwc.GetItemString(1, "id"));
                        if (dw_1.DataWindowColumnExists("jyfs")) dw_1.SetItemString(e.RowNumber, "jyfs", dwc.GetItemString(1, "jyfs"));
                    }
                    break;
                case "import":
                    dwc = dw_1.GetChild(e.ColumnName);
                    // The receiving department is only checked for presence in its dropdown; which
                    // departments appear there is decided by the filters in dw_1_ItemFocusChanged
                    // and ue_addtive.
                    li_row = dwc.FindRow("code='" + e.Data + "'", 1, dwc.RowCount);
                    if (li_row <= 0)
                    {
                        MessageBox.Show("无效的收货部门！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
                case "contractid":
                    dwc = dw_1.GetChild(e.ColumnName);
                    // The contract dropdown is matched on id, not code, and because of the
                    // supplier filter only contracts of the chosen supplier can match.
                    li_row = dwc.FindRow("id='" + e.Data + "'", 1, dwc.RowCount);
                    if (li_row <= 0)
                    {
                        MessageBox.Show("无效的合同号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    return;
            }
            return;
        }

        /// <summary>
        /// Before the department dropdown opens, narrows it to the departments this bill may
        /// receive into. It only runs for a saved bill (non-empty id) on a valid current row that
        /// is not being verified.
        /// </summary>
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            string billid = string.Empty, ls_organ_code = string.Empty, ls_organ = string.Empty ;

            // il_CurrentRow can be 0 or past the end while rows are being added or removed, and
            // reading id there would fail.
            if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount) return;
            billid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (billid == string.Empty) return;
            if (ib_verify) return;

            //修改收货部门的条件 
            DataWindowChild dwc = null;
            string filter = string.Empty;

            switch (e.ColumnName)
            {
                case "import":
                    dwc = dw_1.GetChild(e.ColumnName);
                    //选出与当前订货方属于同一账套的部门信息
                    ls_organ = "'" + string.Join("','", SYS.__sys_organ.Select(row => row.GetString("code"))) + "'";
                    // Keeps departments of the current organ, or those whose organ_code is the
                    // current organ with organ_nature 9, limited to known organs, grade "是" and
                    // the listed natures.
                    filter = string.Format("(organ='{0}' or (organ_code='{0}' and organ_nature=9)) and organ in ({1}) and grade='是' and nature in ('M1','M2','M4','S2','S4')", SYS.organ_code, ls_organ);
                    // Departments marked "部门" with state "禁用" in the operator's operator_pur rows
                    // are appended as a code not in (...) exclusion; when the operator has none,
                    // no exclusion is added.
                    var li_organ = this.operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
                    if (li_organ != null && li_organ.Count > 0)
                    {
                        ls_organ = "'" + string.Join("','", li_organ.Select(row => row.GetString("subapp_id"))) + "'";  
                        filter += string.Format(" and (code not in ({0})) ", ls_organ);
                    }
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }

            // filter is only set in the import case, so other columns leave the dropdown
            // untouched; dwc is non-null whenever filter is non-empty.
            if (filter != string.Empty)
            {
                dwc.SetFilter(filter);
                dwc.Filter();
            }
        }

        /// <summary>
        /// After the base window adds a new bill, presets the receiving department dropdown, and
        /// picks its value when exactly one department is left.
        /// </summary>
        public override bool ue_addtive()
        {
            // 新增明细

            string filter = string.Empty, ls_organ = string.Empty;

            // Returns false without touching the dropdown when the base add fails, so callers see
            // the same result as the base.
            if (!base.ue_addtive()) return false;
            DataWindowChild dwc = dw_1.GetChild("import");
            //收货部门限制
            if (this.WindowName != "w_bill_order")
            {
                filter = string.Format("organ_code='{0}' and grade='是'", SYS.organ_code);
                //黑名单排除
                var li_organ = this.operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
                if (li_organ != null && li_organ.Count > 0)
                {
                    ls_organ = "'" + string.Join("','", li_organ.Select(row => row.GetString("subapp_id"))) + "'";
                    filter += string.Format(" and (code not in ({0})) ", ls_organ);
                }
            }
            dwc.SetFilter(filter);
            dwc.Filter();
            // With one remaining department it goes straight into the new header row. With 0 or
            // several, import stays empty and must be chosen, which the department check in
            // dw_1_ItemChanged then validates.
            if (dwc.RowCount == 1) dw_1.SetItemString(dw_1.il_CurrentRow, "import", dwc.IsItemNull(1, "code") ? string.Empty : dwc.GetItemString(1, "code"));

            return true;
        }

        /// <summary>
        /// Handles edits in the goods grid. Entering a code can fill several rows; quantity,
        /// package, conversion and price edits recompute the dependent columns and then fall
        /// through to the shared price checks and the total at the end.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            //-----辅助变量提前初始化-----//
            string billid = string.Empty, sql = string.Empty, ls_condition = string.Empty;
            string ls_id = string.Empty, ls_provider = string.Empty, ls_jyfs = string.Empty;
            DateTime ld_date = DateTime.Today;
            string ls_invoice = string.Empty, ls_dw = string.Empty, ls_books = string.Empty,
            ls_provider_name = string.Empty, ls_provider_barcode = string.Empty,
            ls_commodity_name = string.Empty, ls_prefix = string.Empty, columnName = string.Empty, ls_code = string.Empty, ls_ser = string.Empty;
            double ld_costprice = 0, ld_force_rate = 0, ld_change_rate = 0, ld_tax_rate = 0;
            string ls_input = string.Empty, ls_provider_code = string.Empty, ls_commodity_code = string.Empty, ls_contractid = string.Empty,
            ls_prebooked_brand_code = string.Empty, ls_prebooked_depart_code = string.Empty, ls_depart_code = string.Empty, ls_prebooked_size_code = string.Empty;
            double ld_select_amount = 0, ld_amount = 0, ld_pack_price = 0, ld_pack_amou = 0,
            ld_setamount = 0, ld_unit_removal = 0, ld_remainder = 0, ld_conversion_factor = 0, ld_conversion = 0,
            ld_amount_price = 0, ld_keepday = 0, ld_sum_cost = 0, ld_taxprice = 0, ld_cost_new = 0, ld_new_amount = 0, ld_spec_price = 0;

            int li_row = e.RowNumber, li_commodity = 0, li_stock = 0, li_sale = 0, li_keepday = 0, li_makedate = 0;
            bool lb_check = false;
            xdic dicRequest = new xdic();

            //商品查询窗口查询的结果集
            List<xdic> lstBarcode = null;

            object objRs = null;
            bool ib_check = false;

            DateTime ld_validate, ld_stored;
            string ls_import = string.Empty;
            //-----辅助变量提前初始化 结束-----//

            billid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id"); // 返回EditMask 列。即，页眉中的票单号。
            // Header values are read from dw_1's current row, so the grid always belongs to the
            // bill selected in the header.
            ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");	// 返回当前行内容：往来客户。
            ls_contractid = dw_1.IsItemNull(dw_1.il_CurrentRow, "contractid") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "contractid");	// 返回当前行内容：供应商合同。
            ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");	// 返回当前行内容：收货部门。

            // A goods line needs a saved bill, a supplier and a contract, in that order; the first
            // one missing rejects the edit with its own message.
            if (billid == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            if (ls_provider == string.Empty)
            {
                MessageBox.Show("请先录入供应商!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            if (ls_contractid == string.Empty)
            {
                MessageBox.Show("请先确定供应商合同!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");

            switch (e.ColumnName)
            {
                case "code":
                    //判断为,供应商与条码无法绑定，匹配不到表记录，无该条码的商品；
                    //如以上判断无误，自动将商品带出，否则直接拒绝当前录入的数据
                    if (IsAppEvent == false)
                    {
                        dicRequest["sender"] = (sender as n_dwobject)?.Name;
                        objRs = GetCommodityList(e.Data.ToString(), dicRequest, true);
                        // A lookup result of an xdic whose code is "cancel" means the user closed
                        // the goods picker, so the typed code is rejected.
                        if (objRs is xdic && (objRs as xdic).GetString("code") == "cancel")
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        if (objRs is List<xdic>)
                        {
                            lstBarcode = objRs as List<xdic>;
                        }

                        //服装商品展开为其明细商品
                        var lstSimple = lstBarcode?.FindAll(row => row.GetString("nature") == "服装商品");

                        if (lstSimple != null && lstSimple.Count > 0)
                        {
                            // Single quotes inside codes are doubled so each code stays one SQL
                            // string literal inside in (...).
                            ls_provider_code = "'" + string.Join("','", lstSimple.Select(row => row.GetString("code")?.Replace("'", "''"))) + "'";
                            sql = string.Format("select * from commodity where code in (select code from commodity_chi where id in ({0})) and state='正常'", ls_provider_code);
                            List<xdic> lstRs = zg.GetSQLJSon(sql) as List<xdic>;
                            foreach (xdic row in lstSimple)
                            {
                                lstBarcode.Remove(row);
                            }
                            // Each size item gets barcode from the barcode of its commodity_chi
                            // entry and DrugCode from its own barcode. It is then moved to the end
                            // of lstRs, and iterating the separate lstTmp keeps that safe.
                            var lstTmp = lstRs.FindAll(row => row.GetString("nature") == "服装商品明细");
                            foreach (xdic rs in lstTmp)
                            {
                                xdic dic1 = rs;
                                //系统表确认的为code
                                ls_code = dic1.GetString("code");
                                sql = string.Format("select barcode from comm_barcode where code in (select id from commodity_chi where code='{0}')", ls_code?.Replace("'", "''"));
                                ls_provider_barcode = zg.GetString(sql);
                                dic1["barcode"] = ls_provider_barcode;
                                dic1["code"] = ls_code;
                                sql = string.Format("select barcode from comm_barcode where code='{0}'", ls_code?.Replace("'", "''"));
                                ls_provider_barcode = zg.GetString(sql);
                                dic1["DrugCode"] = ls_provider_barcode;
                                lstRs.Remove(rs);
                                lstRs.Add(dic1);
                            }

                            // With more than one size item the user picks among them in
                            // w_commodity_choose, which takes the list in Tag and returns the
                            // choice in Tag as a list or a single row. With one or none, all are
                            // added.
                            if (lstRs.Count > 1)
                            {
                                w_commodity_choose w = new w_commodity_choose();
                                w.dw_1.LibraryList = this.is_LibraryList;
                                w.dw_1.DataWindowObject = this.dw_commodity_list.DataWindowObject;
                                w.is_corpid = SYS.corpid;
                                w.Tag = lstRs;
                                w.MultipleChoose = true;

                                DialogResult li_rc = w.ShowDialog();
                                // Cancelling the size picker adds no size rows; with no other
                                // goods the entry is rejected.
                                if (li_rc != DialogResult.OK)
                                {
                                    if (lstBarcode.Count == 0)
                                    {
                                        e.Action = ItemChangedAction.Reject;
                                        return;
                                    }
                                    // Replacing Tag with an empty list makes a cancelled picker
                                    // add no size rows while keeping the goods already in
                                    // lstBarcode.
                                    w.Tag = new List<xdic>();
                                }
                                object chooseRs = w.Tag;
                                if (chooseRs is List<xdic>)
                                {
                                    lstSimple = w.Tag as List<xdic>;
                                }
                                else if (chooseRs is xdic)
                                {
                                    List<xdic> lstRows = new List<xdic>();
                                    lstRows.Add(w.Tag as xdic);
                                    lstSimple = lstRows;
                                }
                                lstBarcode.AddRange(lstSimple);
                            }
                            else lstBarcode.AddRange(lstRs);
                        }
                    }
                    else
                    {
                        if (dw_commodity_list.RowCount > 0) lstBarcode = dw_commodity_list.ExportJson(1, 1, "", "");
                    }

                    // lstBarcode stays null when the lookup returned neither a list nor a cancel
                    // marker; the message then comes from Errmsg in dicRequest, or the default
                    // text.
                    if (lstBarcode == null)
                    {
                        ls_code = dicRequest?.GetString("Errmsg");
                        if (string.IsNullOrEmpty(ls_code))
                            ls_code = "无效的商品编号";
                        e.Action = ItemChangedAction.Reject;
                        MsgBox.Show(ls_code);
                        return;
                    }

                    // The request carries this window's stock-in flags (provider_ctrl,
                    // depart_ctrl, Items) from NewRequestJson and is reused for each goods row
                    // with only code, barcode and nature changed.
                    dicRequest = NewRequestJson("", dicRequest ?? new xdic(new object[] { "sender", (sender as System.Windows.Forms.Control)?.Name }));
                    foreach (xdic row in lstBarcode)
                    {
                        dicRequest["code"] = row["code"];
                        dicRequest["barcode"] = row["main_barcode"];
                        dicRequest["nature"] = row["nature"];
                        string goods = zg.GetCommodityInfo(dicRequest);
                        // Any failed lookup rejects the whole entry at once; rows already written
                        // for earlier goods in the list stay in the grid.
                        if (zg.IsCompleted != 1)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        xdic goods_rsTmp = xjson.to_object(goods) as xdic;
                        // The looked-up barcode is dropped so it cannot overwrite the barcode
                        // chosen for this row, such as a size barcode set above.
                        goods_rsTmp.Remove("barcode");

                        foreach (var item in goods_rsTmp)
                        {
                            switch (item.Key.ToLower())
                            {
                                case "provider":
                                    // A provider value is only copied when it is a real supplier
                                    // code; null, empty or "主供应商" is skipped so the row keeps its
                                    // own provider.
                                    if (!(item.Value != null && item.Value.ToString() != "主供应商" && item.Value.ToString() != string.Empty)) continue;
                                    break;
                            }
                            row[item.Key] = item.Value;
                        }

                        if (!VerifyCommodityInfo(row))
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        ls_code = row.GetString("code");
                        if (ls_code == string.Empty) continue;

                        // dw_2_CheckDataInput returns 1 on a failed check and fills ls_input with
                        // input details that are passed on to SetDataWindowCommodityInfo.
                        if (dw_2_CheckDataInput(sender, e, ls_code, ref ls_input) == 1)
                        {
                            //有错误发生则系统自动拒绝之
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        //获取商品扩展信息
                        objRs = GetCommodityInfoEx(zg, row);
                        if (objRs != null)
                        {
                            xdic goods_exitem = null;
                            object[] rows = null;

                            // The extended info may come back as one xdic, an array or a list;
                            // only the first row is merged, and its keys overwrite those already
                            // in the goods row.
                            if (objRs is xdic)
                            {
                                rows = new object[] { objRs as xdic };
                            }
                            else if (objRs is object[])
                            {
                                rows = objRs as object[];
                            }
                            else if (objRs is IList<object>)
                                rows = (objRs as IList<object>).ToArray();

                            if (rows != null && rows.Length > 0)
                            {
                                //视其为唯一行
                                goods_exitem = rows[0] as xdic;
                                foreach (var item in goods_exitem)
                                {
                                    row[item.Key] = item.Value;
                                }
                            }
                        }

                        // The first goods row goes into the row being edited (li_row starts at
                        // e.RowNumber); each further one gets a new row from InsertRow(0), which
                        // in DataWindow adds at the end.
                        if (li_row > e.RowNumber) li_row = dw_2.InsertRow(0);
                        lb_check = DataWindowCheckBeforeChanged(dw_2, li_row, e.ColumnName, ls_code, ref columnName);
                        if (!lb_check)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        dw_2.SetItemString(li_row, "code", ls_code);
                        // The code is written by SetItemString, so the typed text itself is
                        // rejected while focus may still move on; otherwise the raw input would
                        // overwrite the filled row.
                        e.Action = ItemChangedAction.RejectAndAllowFocusChange;

                        ls_input += ",code,";

                        lb_check = SetDataWindowCommodityInfo(dw_2, li_row, row, false, ls_input);
                        if (!lb_check)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        lb_check = SetDataWindowCommodityExInfo(dw_2, li_row, row);
                        if (!lb_check)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        // 进价默认为最近进价
                        if (dw_2.DataWindowColumnExists("costprice")) ld_costprice = dw_2.GetItemDouble(li_row, "costprice");
                        if (dw_2.DataWindowColumnExists("costprice")) dw_2.SetItemDouble(li_row, "costprice", ld_costprice);
                        if (dw_2.DataWindowColumnExists("cost_new")) dw_2.SetItemDouble(li_row, "cost_new", ld_costprice);
                        if (dw_2.DataWindowColumnExists("amount") && dw_2.DataWindowColumnExists("sum_cost"))
                        {
                            // Opening total = amount × costprice, with a null amount as 0, so a
                            // new row starts at 0 until a quantity is entered.
                            ld_sum_cost = dw_2.IsItemNull(li_row, "amount") ? 0 : dw_2.GetItemDouble(li_row, "amount");
                            ld_sum_cost *= ld_costprice;
                            dw_2.SetItemDouble(li_row, "sum_cost", ld_sum_cost);
                        }
                        // line_no records which grid row each goods entry landed in, and li_row
                        // then points past it for the next entry.
                        row["line_no"] = li_row;
                        li_row++;
                    }
                    // Code entry returns here, so the shared price checks below only run for
                    // quantity, conversion and price edits.
                    return;
                case "pack_amou":
                    if (dw_2.DataWindowColumnExists("amount") && dw_2.DataWindowColumnExists("conversion"))
                    {
                        if (!base_function.IsNumber(e.Data))
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        ld_pack_amou = double.Parse(e.Data);
                        // A null or non-positive conversion counts as 1, so packages equal units.
                        // For example 3 packages with conversion 12 give amount 36.00.
                        ld_conversion = dw_2.IsItemNull(e.RowNumber, "conversion") ? 1 : dw_2.GetItemDouble(e.RowNumber, "conversion");
                        if (ld_conversion <= 0) ld_conversion = 1;
                        ld_amount = Math.Round(ld_pack_amou * ld_conversion, 2);
                        dw_2.SetItemDouble(e.RowNumber, "amount", ld_amount);
                    }
                    else return;
                    break;
                case "conversion":
                    if (dw_2.DataWindowColumnExists("pack_amou") && dw_2.DataWindowColumnExists("conversion"))
                    {
                        if (!base_function.IsNumber(e.Data))
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        ld_pack_amou = dw_2.IsItemNull(e.RowNumber, "pack_amou") ? 0 : dw_2.GetItemDouble(e.RowNumber, "pack_amou");
                        // Uses the new conversion with the stored package count: 3 packages and a
                        // new conversion of 10 give amount 30.00; a value <= 0 again counts as 1.
                        ld_conversion = double.Parse(e.Data);
                        if (ld_conversion <= 0) ld_conversion = 1;
                        ld_amount = Math.Round(ld_pack_amou * ld_conversion, 2);
                        dw_2.SetItemDouble(e.RowNumber, "amount", ld_amount);
                    }
                    else return;
                    break;
                case "amount":
                    if (!base_function.IsNumber(e.Data))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    ld_amount = double.Parse(e.Data);
                    if (dw_2.DataWindowColumnExists("pack_amou") && dw_2.DataWindowColumnExists("conversion"))
                    {
                        ld_conversion = dw_2.IsItemNull(e.RowNumber, "conversion") ? 1 : dw_2.GetItemDouble(e.RowNumber, "conversion");
                        if (ld_conversion <= 0) ld_conversion = 1;
                        // Package count is worked back from the units, rounded to 2 places: 30
                        // units with conversion 12 give 2.50 packages.
                        ld_pack_amou = Math.Round(ld_amount / ld_conversion, 2);
                        dw_2.SetItemDouble(e.RowNumber, "pack_amou", ld_pack_amou);
                    }
                    break;
                case "costprice":
                    if (!base_function.IsNumber(e.Data))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ld_costprice = double.Parse(e.Data);
                    // A typed 0 is turned into -999999 so the tail can tell an explicit zero price
                    // from none entered; it is turned back into 0 before the total is worked out.
                    if (ld_costprice == 0) ld_costprice = -999999;
                    break;
                case "pack_price":
                    if (!base_function.IsNumber(e.Data))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ld_pack_price = double.Parse(e.Data);
                    ld_conversion = dw_2.IsItemNull(e.RowNumber, "conversion") ? 1 : dw_2.GetItemDouble(e.RowNumber, "conversion");
                    // Unit price = package price / conversion, with a null conversion as 1: a
                    // package price of 24 with conversion 12 gives costprice 2.
                    ld_costprice = ld_pack_price / ld_conversion;
                    dw_2.SetItemDouble(e.RowNumber, "costprice", ld_costprice);
                    break;
                case "xxxxx":
                    break;
                case "sum_cost":
                    //进价格警告处理
                    if (!base_function.IsNumber(e.Data))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // A typed total works back to the unit price at 6 places: 100 for 8 units
                    // gives 12.5. With no positive amount the edit is kept as typed and costprice
                    // is left alone.
                    ld_sum_cost = double.Parse(e.Data);
                    ld_amount = dw_2.IsItemNull(e.RowNumber, "amount") ? 0 : dw_2.GetItemDouble(e.RowNumber, "amount");
                    if (ld_amount <= 0)
                        return;
                    ld_costprice = Math.Round(ld_sum_cost / ld_amount, 6);
                    ld_cost_new = dw_2.IsItemNull(e.RowNumber, "cost_new") ? 0 : dw_2.GetItemDouble(e.RowNumber, "cost_new");
                    // The contract price check here always runs, even when cost_new is 0, and
                    // w_bill_accept skips it. A non-zero IsPLU on the row stands in for the MDC
                    // right, but the Yes/No confirmation is still asked.
                    if (ld_costprice > ld_cost_new && ClassName != "w_bill_accept")
                    {
                        if (dw_2.DataWindowColumnExists("IsPLU")) ib_check = (dw_2.IsItemNull(e.RowNumber, "IsPLU") ? 0 : dw_2.GetItemDouble(e.RowNumber, "IsPLU")) != 0;
                        if (!uf_pur("MDC") && !ib_check)
                        {
                            MsgBox.ShowError("新进价大于商品合同进价,你无修改进价权限!");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        if (MessageBox.Show("新进价大于商品合同进价,是否继续?", "提示",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1)
                        != DialogResult.Yes)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                    }

                    dw_2.SetItemDouble(e.RowNumber, "costprice", ld_costprice);
                    // Returns before the shared tail so the typed total is kept and not recomputed
                    // from amount × costprice.
                    return;
                case "makedate":
                    // AcceptText commits the typed date first; keepday and validate are then read
                    // from the row, and the new value is parsed from the first 10 characters of
                    // e.Data.
                    if (!dw_2.AcceptText()) return;
                    if (!dw_2.DataWindowColumnExists("validate")) return;
                    if (!dw_2.DataWindowColumnExists("keepday")) return;
                    ld_keepday = dw_2.IsItemNull(e.RowNumber, "keepday") ? 0 : dw_2.GetItemDouble(e.RowNumber, "keepday");
                    ld_validate = dw_2.IsItemNull(e.RowNumber, "validate") ? new DateTime(1990, 1, 1) : dw_2.GetItemDate(e.RowNumber, "validate");
                    // Expiry = production date + keepday days, and only when keepday is more than
                    // 1 and the input holds a full date, for example a production date plus 180
                    // days.
                    if (ld_keepday > 1 && e.Data.Length >= 10)
                    {
                        ld_validate = (DateTime.Parse(e.Data.Substring(0, 10))).AddDays(ld_keepday);
                        dw_2.SetItemDateTime(e.RowNumber, "validate", ld_validate);
                    }
                    return;
                case "validate":
                    if (!dw_2.AcceptText()) return;
                    if (!dw_2.DataWindowColumnExists("makedate")) return;
                    if (!dw_2.DataWindowColumnExists("keepday")) return;
                    ld_keepday = dw_2.IsItemNull(e.RowNumber, "keepday") ? 0 : dw_2.GetItemDouble(e.RowNumber, "keepday");
                    ld_stored = dw_2.IsItemNull(e.RowNumber, "makedate") ? new DateTime(1990, 1, 1) : dw_2.GetItemDate(e.RowNumber, "makedate");
                    // The production date is only derived, as expiry minus keepday days, when the
                    // stored one is missing: a null makedate reads as the fixed early default,
                    // which is before the cutoff, so it counts as unset.
                    if (ld_stored < new DateTime(2000, 1, 1) && ld_keepday > 1 && e.Data.Length >= 10)
                    {
                        ld_stored = (DateTime.Parse(e.Data.Substring(0, 10))).AddDays(-1 * ld_keepday);
                        dw_2.SetItemDateTime(e.RowNumber, "makedate", ld_stored);
                    }
                    return;

                default:
                    base.dw_2_ItemChanged(sender, e);
                    return;
            }

            //-----合同进价检查 begin-----//
            ld_cost_new = dw_2.IsItemNull(e.RowNumber, "cost_new") ? 0 : dw_2.GetItemDouble(e.RowNumber, "cost_new");
            if (ld_costprice > ld_cost_new && ld_cost_new > 0)
            {
                // The Modi_CostCondition message is a DataWindow find expression with # standing
                // for a quote. If it matches this row, the edit is exempt from the contract price
                // check.
                ls_condition = Program.GetSystemConfig("Modi_CostCondition", "message", "").Replace("#", "'");
                li_row = 0;
                if (ls_condition != string.Empty)
                {
                    li_row = dw_2.FindRow(ls_condition, e.RowNumber, e.RowNumber);
                }
                // Without the exemption and outside w_bill_accept, a price above a positive
                // contract price needs the MDC right and then a Yes from the user; a contract
                // price of 0 skips the check.
                if (li_row <= 0 && ClassName != "w_bill_accept")
                {
                    if (!uf_pur("MDC"))
                    {
                        MsgBox.ShowError("新进价大于商品合同进价,你无修改进价权限!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    if (MessageBox.Show("新进价大于商品合同进价,是否继续?", "提示",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1)
                    != DialogResult.Yes)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                }
            }
            //-----合同进价检查 end-----//

            //-----特价检查 begin-----//
            ld_spec_price = dw_2.IsItemNull(e.RowNumber, "spec_price") ? 0 : dw_2.GetItemDouble(e.RowNumber, "spec_price");
            // A price above a positive special price only needs confirmation, not a right; here
            // ld_costprice is still 0, and so skips this check, unless costprice or pack_price was
            // edited.
            if (ld_spec_price > 0 && ld_costprice > ld_spec_price)
            {
                if (MessageBox.Show("进价大于商品特价,是否继续?", "提示",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1)
                != DialogResult.Yes)
                {
                    e.Action = ItemChangedAction.Reject;
                    return;
                }
            }
            //-----特价检查 end-----//

            if (ld_amount <= 0) ld_amount = dw_2.IsItemNull(e.RowNumber, "amount") ? 0 : dw_2.GetItemDouble(e.RowNumber, "amount");
            // If no price was typed, the row's stored costprice is used; the -999999 marker from a
            // typed zero becomes 0 here instead of being replaced by the stored price.
            if (ld_costprice <= 0)
            {
                if (ld_costprice == -999999) ld_costprice = 0;
                else ld_costprice = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber, "costprice");
            }

            // Package price is filled from unit price × conversion only when pack_price was not
            // the edited column (ld_pack_price is still 0), so a typed package price is kept.
            if (dw_2.DataWindowColumnExists("pack_price") && dw_2.DataWindowColumnExists("conversion") && ld_pack_price <= 0)
            {
                ld_conversion = dw_2.IsItemNull(e.RowNumber, "conversion") ? 1 : dw_2.GetItemDouble(e.RowNumber, "conversion");
                ld_pack_price = ld_costprice * ld_conversion;
                dw_2.SetItemDouble(e.RowNumber, "pack_price", ld_pack_price);
            }

            // Line total = amount × costprice rounded to 2 places: 36 units at 2.5 give 90.00.
            ld_sum_cost = Math.Round(ld_amount * ld_costprice, 2);
            if (dw_2.DataWindowColumnExists("sum_cost")) dw_2.SetItemDouble(e.RowNumber, "sum_cost", ld_sum_cost);
            return;
        }

        /// <summary>
        /// Checks a goods row before it is written. Size items of clothing are checked here and get
        /// their barcodes, and every other nature is left to the base check with the default
        /// settings.
        /// </summary>
        public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null)
        {
            bool ls_check = false;
            List<string> ls = new List<string>();
            string sql = string.Empty, barcode, code, state, provider, DrugCode;

            // Default settings list the accepted natures, styles 0–4, and MastMinUnit YES for the
            // base check.
            if (cfg == null)
                cfg = new xdic(new object[]{ 
				    "nature","单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码,服装商品,服装商品明细,产成品",
				    "style","0,1,2,3,4",
				    "MastMinUnit","YES"
					});

            if (as_change == null)
                as_change = "YES";

            if (rs.GetString("nature") == "服装商品明细")
            {
                //服装商品明细需检查型号状态
                code = rs.GetString("code");
                sql = string.Format("select state from commodity where code='{0}'", code?.Replace("'", "''"));
                state = zg.GetString(sql);
                // An empty state also fails, so a size item whose commodity row is missing is
                // rejected with the raw state in the message.
                if (state != "正常")
                {
                    MsgBox.ShowError("该型号已" + state + "!");
                    return false;
                }

                rs["code"] = code;
                // barcode comes from the commodity_chi entry linked to this code and DrugCode from
                // the code's own barcode, the same pair set during clothing expansion in
                // dw_2_ItemChanged.
                sql = string.Format("select barcode from comm_barcode where code in (select id from commodity_chi where code='{0}')", code?.Replace("'", "''"));
                barcode = zg.GetString(sql);
                rs["barcode"] = barcode;
                rs["code"] = code;
                sql = string.Format("select barcode from comm_barcode where code='{0}'", code?.Replace("'", "''"));
                DrugCode = zg.GetString(sql);
                rs["DrugCode"] = DrugCode;
                // Size items return here without the base check, so the nature and style rules in
                // cfg are not applied to them.
                return true;
            }

            ls_check = base.VerifyCommodityInfo(rs, cfg, as_change);
            return ls_check;
        }

        /// <summary>
        /// Adds operator rights to the bill query for any user other than "超级用户": bills whose
        /// receiving department or tax type is disabled for this operator are filtered out.
        /// </summary>
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_add = string.Empty, ls_organ = string.Empty;

            if (UserType != "超级用户")
            {
                // The department clause is only added when import is a visible column in the
                // header config, and it is checked in the database through operator_pur for this
                // operator and organ.
                if (dw_main.DataWindowColumnExists("import") && dw_main.config.FindAll(row => row.GetString("name") == "import" && row.GetString("visible") == "1").Count > 0)
                    ls_add += string.Format(" and not exists(select 1 from operator_pur where operator_pur.operator='{0}' and operator_pur.organ='{1}' and operator_pur.type='部门' and operator_pur.state='禁用' and operator_pur.subapp_id=billdata_fath.import) ", op_code, SYS.organ_code);

                // The tax type clause uses the DataWindow's own visible attribute; a hidden
                // acctype column means no tax type filter.
                if (dw_main.DataWindowColumnExists("acctype") && dw_main.Describe("acctype.visible") == "1")
                    ls_add += string.Format(" and not exists(select 1 from operator_pur where operator_pur.operator='{0}' and operator_pur.organ='{1}' and operator_pur.type='纳税' and operator_pur.state='禁用' and operator_pur.subapp_id=billdata_fath.acctype) ", op_code, SYS.organ_code);
            }

            if (UserType != "超级用户" && dw_main.DataWindowColumnExists("import"))
            {
                // A second department exclusion is built from the operator_pur rows already
                // loaded, with quotes doubled, on the DSTable's import column.
                var li_organ = this.operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
                if (li_organ != null && li_organ.Count > 0)
                {
                    ls_organ = "'" + string.Join("','", li_organ.Select(row => row.GetString("subapp_id")?.Replace("'", "''"))) + "'";
                    ls_add += string.Format(" and {0}.import not in ({1}) ", this.DSTable, ls_organ);
                }
            }


            // All clauses start with " and ", so gf_add_where can add them to the WHERE part of
            // as_sql in one call.
            as_sql = base_function.gf_add_where(as_sql, ls_add);
            return as_sql;
        }


        /// <summary>
        /// 业务请求描述的规范填写，预约单也适用
        /// 规范描述：依据上下文，分析当前业务需求(私有规范)
        /// 1、哪些列是必须的、哪些列是必要的;制定业务规范，根据各自的上下文，分配列元素
        /// 2、主体信息、明细信息、子明细信息.
        /// </summary>
        /// <param name="as_type">
        /// defualt\prebooked\svrcheck\barcode
        /// relpace\query\check\batch--select\insert\update
        /// </param>
        /// <param name="js"></param>
        /// <returns></returns>
        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            string vProviderAuth = string.Empty, ls_provider = string.Empty;
            // The supplier allow list is the system-level ZG_PROVIDER message joined by a comma to
            // the window-level one; both branches of the test give true, so the window value is
            // always appended.
            vProviderAuth = Program.GetSystemConfig("ZG_PROVIDER", "message", "");
            //在门店中检查
            if ((vProviderAuth == string.Empty ? true : true))
                vProviderAuth = vProviderAuth + "," + GetWindowConfig("ZG_PROVIDER", "message", "");

            js = base.NewRequestJson(as_type, js);
            // If the base returns null, none of the stock-in flags are added and the caller gets
            // null.
            if (js == null) return js;
            if (as_type == "batch")
            {
                //规范填写BatchCondition
                js["BatchCondition"] = " and commodity.nature not in ('组装商品','生鲜成品','捆绑商品') ";
            }

            // Every request asks for supplier and department control and for last_costprice, which
            // dw_2_ItemChanged relies on as the default purchase price.
            js["provider_ctrl"] = "YES";
            js["depart_ctrl"] = "YES";
            js["Items"] = "last_costprice";

            //黑名单控制
            if (dw_1.DataWindowColumnExists("provider"))
            {
                ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");      // 返回当前行内容：往来客户。
                // Supplier control is switched off when the header supplier code appears anywhere
                // in the allow list (a substring test, so "P01" is found in "P01,P02"), or when
                // the list ends with ",%".
                if (ls_provider != string.Empty && (!(vProviderAuth.IndexOf(ls_provider) < 0 && vProviderAuth != "%") || vProviderAuth.EndsWith(",%")))
                {
                    js["provider_ctrl"] = "NO";
                }
            }
            //供应商的授权应用处理
            if (Program.GetSystemConfig("Modi_CostCondition", "status", "") == "1")
            {
                // IsPlu is requested when the price exemption config is on or when the grid has an
                // IsPLU column, because the sum_cost check in dw_2_ItemChanged reads that column.
                js["Items"] = ForestJson.GetItem(js, "Items") + ",IsPlu,";
                js["IsPLUCondition"] = Program.GetSystemConfig("Modi_CostCondition", "message", "");
            }
            if (dw_2.DataWindowColumnExists("IsPLU"))
            {
                js["Items"] = ForestJson.GetItem(js, "Items") + ",IsPlu,";
            }
            return js;
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_add = string.Empty, ls_organ = string.Empty;
            // Full-width spaces are turned into normal ones before trimming, so input made only of
            // full-width spaces counts as empty and adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_add;

            switch (ls_item.ToLower())
            {
                case "depart":
                    // Department search is a prefix match on the bill's import column, for example
                    // "01" matches departments 0101 and 0102; quotes are doubled.
                    ls_add = string.Format(" and {0}.import like '{1}%' ", DSTable, ls_value.Replace("'", "''"));
                    break;
                case "ent_nature":
                    // Filters bills to suppliers whose ent_nature starts with the given value,
                    // through a subquery on provider.
                    ls_add = string.Format(" and provider in (select code from provider where ent_nature like '{0}%') ", ls_value.Replace("'", "''"));
                    break;
                default:
                    ls_add = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_add;
        }

        /// <summary>
        /// After the base fill, lowers the row price to the goods' special purchase price when that
        /// one is positive and cheaper, and marks cost_statu as 1.
        /// </summary>
        public override bool SetDataWindowCommodityExInfo(n_dwobject dwo, int li_row, xdic dic)
        {
            decimal ld_costp, ld_spec_cost;
            ld_costp = 0;
            ld_spec_cost = 0;

            bool ls_check = false;
            ls_check = base.SetDataWindowCommodityExInfo(dwo, li_row, dic);
            // A failed base fill returns false without applying the special price, and
            // dw_2_ItemChanged then rejects the entry.
            if (!ls_check) return false;
            //特殊进价
            ld_costp = dic.GetDecimal("costprice");
            ld_spec_cost = dic.GetDecimal("spec_costprice");
            // Example: costprice 10 and spec_costprice 8 put 8 into the row; a spec_costprice of 0
            // or above 10 leaves 10.
            if (ld_spec_cost > 0 && ld_costp > ld_spec_cost && dwo.DataWindowColumnExists("costprice"))
            {
                dwo.SetItemDecimal(li_row, "costprice", ld_spec_cost);
                if (dwo.DataWindowColumnExists("cost_statu")) dwo.SetItemDecimal(li_row, "cost_statu", 1);
            }
            return true;
        }

        public override string SetBatchCondition(string xxx)
        {
            string ls_batch_cond = string.Empty;
            ls_batch_cond = base.SetBatchCondition(xxx);

            // Batch lookups also drop goods with style 5 or higher and any goods not in the normal
            // state.
            ls_batch_cond += " and commodity.style < 5 " +
                        " and commodity.state='正常' ";		// 可以输入仓库,耗品不能输入
            return ls_batch_cond;
        }

        /// <summary>
        /// Before the base save check, state 2 also requires that the header's receiving department
        /// is not disabled for this operator.
        /// </summary>
        public override bool ue_CheckData(IForestConnection hc, string as_billid, int ai_state)
        {
            bool li_return = false;
            string ls_import = string.Empty;

            switch (ai_state)
            {
                case 2:
                    //检查收货部门权限
                    if (dw_main.DataWindowColumnExists("import") && dw_main.RowCount > 0 && dw_main.il_CurrentRow > 0)
                    {
                        ls_import = dw_main.IsItemNull(dw_main.il_CurrentRow, "import") ? string.Empty : dw_main.GetItemString(dw_main.il_CurrentRow, "import");      // 返回当前行内容：收货部门。
                        // Matches operator_pur rows on the department code, type "部门" and state
                        // "禁用"; when operator_pur is null or has no match, the base check decides
                        // alone.
                        var li_check = operator_pur?.FindAll(row => row.GetString("subapp_id") == ls_import && row.GetString("type") == "部门" && row.GetString("state") == "禁用");
                        if (li_check != null && li_check.Count > 0)
                        {
                            MsgBox.ShowError("无此部门权限!");
                            return false;
                        }
                    }
                    break;
            }
            // Every state that passes, including all states other than 2, ends with the base check
            // and returns its result.
            li_return = base.ue_CheckData(hc, as_billid, ai_state);
            return li_return;
        }

        #endregion
    }
}
