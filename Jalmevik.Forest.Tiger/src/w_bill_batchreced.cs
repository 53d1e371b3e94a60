#region Code Comment Info

/****************************************************************************
** 功能描述 : 维护批发收货单
** 创建日期 : 2013年4月26日 22:42:08
****************************************************************************/

#endregion

namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows.Forms;

    using Sybase.DataWindow;

    using g;

    /// <summary>
    /// Description of w_bill_batchreced.
    /// </summary>
    internal class w_bill_batchreced : w_basic_zgbill
    {
        /// <summary>
        /// 计算收货价
        /// </summary>
        public string batch_reced_fs = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="w_bill_batchreced"/> class.
        /// </summary>
        public w_bill_batchreced()
        {
            // The bill code is set first because the title line below looks up this code's
            // configured message.
            is_bill_code = "bill_008";
            is_bill_type = "批发退货单";
            // The title is built from the organ code without its first two characters, plus the
            // first two characters of the bill's configured message (a shorter message is taken
            // whole).
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

            // The find expression matches detail rows whose code is null or empty; with the first
            // and last column names it sets the detail grid fields this window inherits.
            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            dw_2.is_FindStr = "(isnull(code) or code='')";

            // Only the names of the stored procedures for verifying and rolling back a bill are
            // stored here, in inherited fields.
            is_verify_proc = "up_batchreced_verify";
            is_cancel_proc = "up_batchreced_rollback";

            // Routes the detail grid's focus changes to the dw_2_ItemFocusChanged override below,
            // which fills and filters the per-row provider dropdown.
            this.dw_2.ItemFocusChanged += this.dw_2_ItemFocusChanged;
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="e">E</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Redraw stays off while both header dropdowns are filtered. The provider list keeps
            // codes six characters long or rows whose mj is '是'. The export list keeps codes four
            // characters long or rows whose mj is '否'. The focus handler later reapplies these
            // same rules.
            dw_1.SetRedrawOff();
            DataWindowChild supplier = dw_1.GetChild("provider"); supplier.SetFilter("len(code)=6 or mj='是'"); supplier.Filter();
            DataWindowChild partment = dw_1.GetChild("export"); partment.SetFilter("len(code)=4 or mj='否'"); partment.Filter();
            dw_1.SetRedrawOn();

            // This is read once at load. dw_2_ItemChanged compares it with three literal mode
            // names to pick the price column for a new detail line; any other value goes straight
            // to the last-price fallback.
            this.batch_reced_fs = Program.GetSystemConfig("batch_price_fs", "message", "");
        }

        /// <summary>
        /// ue_initializtion
        /// </summary>
        public override void ue_initializtion()
        {
            // The table names and query window are assigned before base.ue_initializtion runs, so
            // they are set before the base initialization executes.
            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_bill_batchreced_query";

            base.ue_initializtion();

            // The DataWindow objects are bound after the base initialization. dw_tree and dw_3
            // then share dw_1's data, so a header edit shows in the tree and the footer without
            // any copying.
            dw_1.DataWindowObject = "dw_bill_batchreced_fath";
            dw_2.DataWindowObject = "dw_bill_batchreced_chi";
            dw_3.DataWindowObject = "dw_bill_batchreced_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_batchreced_fath_tree";
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);

            // Inserts a blank header row so dw_1 has a current row for the user to fill in.
            dw_1.InsertRow(0);
        }
        #region DataWindow控件事件
        #region DataWindow 主区
        /// <summary>
        /// dw_2_ItemChanged
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        public override void dw_2_ItemChanged(
            object sender,
            Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_data = string.Empty;
            string ls_h = string.Empty;
            string ls_cmd = string.Empty;
            double ld = 0;
            double ldClientPrice = 0;

            #region 双击选择货品条码

            string ls_depart_code = SYS.organ_code;
            string ls_partment_code = string.Empty;
            string lsPriceType = string.Empty;
            // A detail edit needs a header row, a bill id, a provider and an import department.
            // Each missing item rejects the edit; every check except the first also shows a
            // message.
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            // Null header values become empty strings so the checks below can compare against
            // string.Empty.
            string lsBillid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            string ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            string ls_export = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
            ls_partment_code = ls_provider; ////客户编号
            // ls_h is the first four characters of the provider code, or the whole code if it is
            // shorter. For example, "123456" gives "1234", and the price query then matches
            // client_comm.client by that prefix.
            ls_h = ls_provider.Length >= 4 ? ls_provider.Substring(0, 4) : ls_provider; ////客户编号
            if (lsBillid == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            if (ls_provider == string.Empty)
            {
                MessageBox.Show("请先录入供应商!");
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            if (ls_export == string.Empty)
            {
                MessageBox.Show("请先录入收货部门!");
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName)
            {
                case "code":
                    // The base handler validates the code first. If it rejects, nothing here is
                    // written.
                    base.dw_2_ItemChanged(sender, e);
                    if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject)
                    {
                        return;
                    }

                    // AcceptText commits the edited code so the GetItemString call reads the new
                    // value. acceptid is also cleared for the changed line.
                    dw_2.AcceptText();
                    dw_2.SetItemString(e.RowNumber, "acceptid", "");
                    ls_data = dw_2.GetItemString(e.RowNumber, "code");

                    #region 获取商品批发价
                    // The left join yields one row per matching client_comm row, or a single row
                    // with null client columns when none match. batch_price falls back to price
                    // when batchprice is null or ≤0. client_price falls back to that batch_price.
                    // The ORDER BY ranks rows in this order: exact provider in this organ, then
                    // the four-character prefix in this organ, then exact provider anywhere. So
                    // data[0] below is the closest match.
                    ls_cmd = string.Format(@"select 
									commodity.price,
									commodity.memprice,
									(case when ifnull(commodity.batchprice,0)<=0 then commodity.price else commodity.batchprice end) as batch_price,
									(case when ifnull(client_comm.price,0)<=0 then (case when ifnull(commodity.batchprice,0)<=0 then commodity.price else commodity.batchprice end) else client_comm.price end) as client_price,
									ifnull(client_comm.last_price,0) as last_price
								from commodity left join client_comm on client_comm.client like '{0}%' and client_comm.code='{1}'
								where commodity.code='{1}'
								order by 
									(case when client_comm.client='{2}' and client_comm.organ='{3}' then 0 else 1 end),
									(case when client_comm.client='{0}' and client_comm.organ='{3}' then 0 else 1 end),
									(case when client_comm.client='{2}' then 0 else 1 end)",
                                    EscapeSql(ls_h),
                                    EscapeSql(ls_data),
                                    EscapeSql(ls_partment_code),
                                    EscapeSql(ls_depart_code));

                    // ld is reset for each code change, so a price from an earlier edit can't
                    // carry over.
                    ld = 0;
                    List<xdic> bd = zg.GetSQLJSon(ls_cmd) as List<xdic>;
                    if (bd.Count > 0)
                    {
                        List<xdic> data=bd;
                        

                        // The configured mode chooses a column. Rows where that column is ≤0 are
                        // dropped and the first remaining row wins. For example, client_price
                        // values 0 then 9.5 give 9.5. Only the client-price mode also fills
                        // ldClientPrice before the fallback.
                        if (batch_reced_fs == "客户供价")
                        {
                            data = bd.FindAll((row) => row.GetDecimal("client_price") > 0);
                            if(data.Count>0){
                                ld = data[0].GetDouble("client_price");
                                ldClientPrice = data[0].GetDouble("client_price");
                             }
                        }
                        else if (batch_reced_fs == "主批发价")
                        {
                            data = bd.FindAll((row) => row.GetDecimal("batch_price") > 0);
                            if (data.Count > 0)
                                ld = data[0].GetDouble("batch_price");
                        }
                        else if (batch_reced_fs == "会员价销售")
                        {
                            data = bd.FindAll((row) => row.GetDecimal("memprice") > 0);
                            if (data.Count > 0)
                                ld = data[0].GetDouble("memprice");
                        }

                        // When no positive price came from the mode, or the mode is unrecognised,
                        // the first row with a positive last_price is used instead. The remark is
                        // then marked as last sales price, and client_price comes from that same
                        // row.
                        if (ld <= 0)
                        {
                            data = bd.FindAll((row) => row.GetDecimal("last_price") > 0);
                            if (data.Count > 0)
                            {
                                ld = data[0].GetDouble("last_price");
                                lsPriceType = "最后一次销售价";
                                ldClientPrice = data[0].GetDouble("client_price");
                            }
                        }
                    }


                    // With no usable query price, both values fall back to the line's current
                    // price column, or 0 if it is null. For example, with no rows and price 8,
                    // batch_price and client_price both become 8 and the remark is empty.
                    if (ldClientPrice <= 0)
                       ldClientPrice = dw_2.IsItemNull(e.RowNumber, "price")
                          ? 0 : dw_2.GetItemDouble(e.RowNumber, "price");

                    if (ld <= 0)
                        ld = dw_2.IsItemNull(e.RowNumber, "price")
                            ? 0 : dw_2.GetItemDouble(e.RowNumber, "price");

                    dw_2.SetItemDouble(e.RowNumber, "batch_price", ld);
                    dw_2.SetItemDouble(e.RowNumber, "client_price", ldClientPrice);
                    // remark is always overwritten. It becomes empty unless the last-price
                    // fallback was taken.
                    dw_2.SetItemString(e.RowNumber, "remark", lsPriceType);
                    #endregion

                    // ue_refresh runs after every accepted detail edit, whether or not the code
                    // column changed.
                    this.ue_refresh();
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject)
                    {
                        return;
                    }

                    this.ue_refresh();
                    break;
            }

            #endregion
        }

        /// <summary>
        /// dw_1_ItemChanged
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        public override void dw_1_ItemChanged(
            object sender,
            Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int li_find = 0;
            DataWindowChild ldwc;
            #region 检查有效性
            // Each header column is checked against its dropdown child. A code not found in the
            // child's currently filtered rows is rejected.
            switch (e.ColumnName)
            {
                // A valid export code clears the provider and narrows the provider list to codes
                // starting with it. When exactly one provider is left, it is filled in
                // automatically.
                case "export":
                    ldwc = dw_1.GetChild(e.ColumnName);
                    li_find = ldwc.FindRow("code='" + e.Data + "'", 1, ldwc.RowCount);
                    if (li_find <= 0)
                    {
                        MessageBox.Show("无效的收货部门！"); e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }

                    dw_1.SetItemNull(e.RowNumber, "provider");
                    ldwc = dw_1.GetChild("provider");
                    ldwc.SetFilter(string.Format("(code like '{0}%') and (len(code)=6 or mj='是')", e.Data));
                    ldwc.Filter();
                    if (ldwc.RowCount == 1)
                        dw_1.SetItemString(e.RowNumber, "provider", ldwc.GetItemString(1, "code"));
                    break;
                case "provider":
                    ldwc = dw_1.GetChild(e.ColumnName);
                    li_find = ldwc.FindRow("code='" + e.Data + "'", 1, ldwc.RowCount);
                    if (li_find <= 0)
                    {
                        MessageBox.Show("无效的供应商编号！");
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    else
                    {
                        // The last two characters are removed to get the parent code, e.g.
                        // "123456" becomes "1234". If that parent exists in the provider list it
                        // is written back to export; otherwise the full provider code is written.
                        string ls1 = e.Data.Substring(0, e.Data.Length - 2);
                        li_find = ldwc.FindRow("code='" + ls1 + "'", 1, ldwc.RowCount);
                        if (li_find < 1)
                            ls1 = e.Data;
                        dw_1.SetItemString(e.RowNumber, "export", ls1);     ////反写收货部门
                    }
                    break;
                // import is only validated here. Its default comes from ue_addtive and its list
                // filter from the focus handler.
                case "import":
                    ldwc = dw_1.GetChild(e.ColumnName);
                    li_find = ldwc.FindRow("code='" + e.Data + "'", 1, ldwc.RowCount);
                    if (li_find <= 0)
                    {
                        MessageBox.Show("无效的收货部门！");
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    break;
                // The first ten characters are parsed as a date and compared with now.
                // TimeSpan.Days truncates, so a date seven calendar days ahead entered before
                // midnight gives 6 days and is accepted. Past dates give negative days and are
                // always accepted.
                case "busdate"://业务日期晚于当前七天及以上时提示
                    {
                        DateTime dtCurTime = DateTime.Now;
                        string ls_3 = e.Data.ToString().Substring(0, 10);
                        DateTime dtInput = Convert.ToDateTime(ls_3);
                        TimeSpan dt = dtInput.Subtract(dtCurTime);
                        if (dt.Days >= 7)
                        {
                            MessageBox.Show("请确认业务日期是否异常！");
                            e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                            return;
                        }
                    }
                    break;
            }
            #endregion
            ////制单后不用刷新，考虑到输入效率和流量统计的影响
            return;
        }

        /// <summary>
        /// dw_1_ItemFocusChanged
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        public override void dw_1_ItemFocusChanged(
            object sender,
            Sybase.DataWindow.ItemFocusChangedEventArgs e)
        {
            string ls_data = string.Empty;

            // Dropdown filters are only changed for an existing, unverified bill that has an id.
            if (dw_1.il_CurrentRow < 1)
            {
                return;
            }

            string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                return;
            }

            if (ib_verify == true)
            {
                return;
            }

            DataWindowChild ldwc = null;
            string ls_filter = string.Empty;
            switch (e.ColumnName)
            {
                // The provider list is narrowed to codes starting with the current export value.
                // With no export, the pattern becomes '%' and only the length-or-mj rule applies.
                case "provider":
                    if (dw_1.IsItemNull(dw_1.il_CurrentRow, "export") == false)
                    {
                        ls_data = dw_1.GetItemString(dw_1.il_CurrentRow, "export"); ////给供应商过滤添加支持
                    }
                    else
                    {
                        ls_data = string.Empty;
                    }

                    dw_1.SetRedrawOff();
                    DataWindowChild ldwc2 = dw_1.GetChild("provider"); ldwc2.SetFilter(string.Format("(code like '{0}%') and (len(code)=6 or mj='是')", ls_data)); ldwc2.Filter();
                    dw_1.SetRedrawOn();
                    break;
                // The export list returns to the same filter set at load.
                case "export":
                    ////收货部门焦点获取响应，控制供应商的过滤
                    dw_1.SetRedrawOff();
                    DataWindowChild ldwc1 = dw_1.GetChild("export"); ldwc1.SetFilter("len(code)=4 or mj='否'"); ldwc1.Filter();
                    dw_1.SetRedrawOn();
                    break;
                // Only this branch sets ls_filter, so the filter applied after the switch limits
                // the import list to the current organ_code.
                case "import":
                    ldwc = dw_1.GetChild(e.ColumnName);
                    ls_filter = string.Format("organ_code='{0}'", SYS.organ_code);
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }

            if (ls_filter != string.Empty)
            {
                ldwc.SetFilter(ls_filter);
                ldwc.Filter();
            }
        }

        /// <summary>
        /// dw_2_ItemFocusChanged
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        public override void dw_2_ItemFocusChanged(
            object sender,
            Sybase.DataWindow.ItemFocusChangedEventArgs e)
        {
            string ls_data = string.Empty;
            string ls_findstr = string.Empty;
            string request = string.Empty;
            string provider = string.Empty;
            // Focus changes are ignored for verified bills, for a missing header row, and when no
            // bill id is loaded.
            if (ib_verify == true)
            {
                return;
            }

            if (dw_1.il_CurrentRow < 1)
            {
                return;
            }

            if (dw_1.RowCount < 1)
            {
                return;
            }

            if (is_billid == string.Empty)
            {
                return;
            }

            DataWindowChild ldwc = dw_2.GetChild("provider");
            switch (e.ColumnName)
            {
                // acceptid returns before the default branch, so the base handler doesn't run and
                // the provider filter isn't cleared.
                case "acceptid":
                    return;
                // This needs a commodity code on the line. When the line has no provider yet, the
                // provider_price rows for that code are read, their line breaks are joined with
                // commas, and the result is stored in the line.
                case "provider":
                    ls_data = dw_2.IsItemNull(e.RowNumber, "code")
                        ? string.Empty
                        : dw_2.GetItemString(e.RowNumber, "code");
                    if (ls_data == string.Empty)
                    {
                        return;
                    }

                    provider = dw_2.IsItemNull(e.RowNumber, "provider")
                        ? string.Empty
                        : dw_2.GetItemString(e.RowNumber, "provider");
                    if (provider == string.Empty)
                    {
                        request = string.Format("select provider from provider_price where code='{0}'", EscapeSql(ls_data));
                        string provider_data = zg.GetSQLResult(request).Replace("\r\n", ",").Replace("\n", ",");
                        dw_2.SetItemString(e.RowNumber, "provider", provider_data);
                        provider = provider_data;
                    }

                    // The dropdown keeps codes that occur as a substring of the stored provider
                    // string. For example, "A1,B2" keeps the rows coded A1 and B2.
                    ls_findstr = string.Format("'{0}' like '%'+code+'%'",provider);
                    ldwc.SetFilter(ls_findstr);
                    ldwc.Filter();
                    break;
                default:
                    base.dw_2_ItemFocusChanged(sender, e);
                    // On any other column the provider dropdown filter is cleared, so the full
                    // list is available again.
                    ldwc.SetFilter("");
                    ldwc.Filter();
                    break;
            }
        }

        #endregion
        #endregion



        #region 公用函数


        /// <summary>
        /// 主要是考虑批发收货单的默认收货分司
        /// </summary>
        /// <returns>T/F</returns>
        public override bool ue_addtive()
        {
            // After the base adds a bill, the import list is filtered by branch_id equal to the
            // organ code. A single match becomes the default. The filter stays until the import
            // focus handler replaces it with the organ_code filter.
            if (!base.ue_addtive())
            {
                return false;
            }

            DataWindowChild ldwc = dw_1.GetChild("import");
            string ls_filter = string.Format("branch_id='{0}'", SYS.organ_code);
            ldwc.SetFilter(ls_filter);
            ldwc.Filter();
            if (ldwc.RowCount == 1)
            {
                dw_1.SetItemString(
                    dw_1.il_CurrentRow,
                    "import",
                    ldwc.IsItemNull(1, "code") ? string.Empty : ldwc.GetItemString(1, "code"));
            }

            return true;
        }

        /// <summary>
        /// AddCondition
        /// </summary>
        /// <param name="ls_item">字段名称</param>
        /// <param name="ls_value">过滤条件值</param>
        /// <returns>返回过滤条件</returns>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_result = string.Empty;
            // Full-width spaces are turned into normal spaces before trimming, so a value made
            // only of them counts as empty and adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty)
            {
                return ls_result;
            }

            switch (ls_item.ToLower())
            {
                case "depart":
                    // depart and manager match by prefix, with the value escaped for the SQL
                    // literal.
                    ls_result = string.Format(" and {0}.import like '{1}%' ", FathTable, EscapeSql(ls_value));
                    break;
                case "tre_date1":
                    ls_result = string.Format(" and {0}.tre_date>='{1}' ", FathTable, EscapeSql(ls_value));
                    break;
                case "tre_date2":
                    // The end bound is the day after the entered value, exclusive, so rows at any
                    // time on the entered day still match.
                    ls_result = string.Format(" and {0}.tre_date<date_add('{1}',interval 1 day) ", FathTable, EscapeSql(ls_value));
                    break;
                // 经管人匹配
                case "manager":
                    ls_result = string.Format(" and {0}.manager like '{1}%' ", FathTable, EscapeSql(ls_value));
                    break;
                default:
                    ls_result = base.AddCondition(ls_item, ls_value);
                    break;
            }

            return ls_result;
        }

        public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null)
        {
            // The cfg and as_change arguments are ignored. The base check always gets a fresh xdic
            // with an empty state and a null change.
            return base.VerifyCommodityInfo(rs, new xdic("state", ""), null);
        }

        /// <summary>
        /// 转义SQL字符串中的特殊字符
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns>转义后的值</returns>
        private static string EscapeSql(string value)
        {
            // Null or empty input is returned unchanged. Backslashes are doubled before quotes,
            // e.g. it's becomes it''s and a\b becomes a\\b.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        #endregion
    }
}
