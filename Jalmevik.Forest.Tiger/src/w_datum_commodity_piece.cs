/*
 * Maintains commodities whose nature is 单品 or 散货. The commodity header is edited in dw_1, its
 * barcodes in dw_2, and its child component rows in dw_3, which point back to the header through
 * the id column. ue_initializtion binds the three DataWindows and their tables, and the detail
 * overrides tell the base class to filter dw_3 by id. Edits in dw_1 and dw_3 copy values between
 * the header and its child rows, GetCommodityQueryString turns typed text into an SQL condition
 * through an ordered chain of lookups, and the save and log methods concatenate output from all
 * three DataWindows. Double-clicking label1 asks a remote service for child rows of headers that
 * have none and imports them into dw_3.
 */
namespace Jalmevik.Forest.Tiger
{
    using Sybase.DataWindow;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;
    using System.ComponentModel;
    using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

    /// <summary>
    /// 通过使用关联单进行商品资料的维护
    /// 
    /// </summary>
    internal class w_datum_commodity_piece : w_datum_commodity_single
    {
        public w_datum_commodity_piece()
        {
            is_bill_code = "08";    //锁定单据为08--商品资料
            // Restricts commodity lists to the natures 单品 and 散货. The leading "and" means this
            // text continues an existing condition rather than forming a whole where clause.
            ItemFilter = " and commodity.nature in ('单品','散货') ";
            //
            dw_2.is_Primary = "barcode";
            // dw_4 and label1 are null-checked before use. The label's double-click runs the
            // remote component import in Label1_DoubleClick.
            if (dw_4 != null) dw_4.Visible = false;
            //
            if (label1 != null) label1.DoubleClick += new EventHandler(Label1_DoubleClick);
        }
        protected override void OnLoad(EventArgs e)
        {
            // After the base load, dw_2 and then dw_3 are made visible and raised above other
            // controls, with redraw suspended around each reorder.
            base.OnLoad(e);
            dw_2.Visible = true;
            dw_2.Visible = true;
            dw_2.Visible = true;

            dw_2.SetRedrawOff();
            dw_2.BringToFront();
            dw_2.BringToFront();
            dw_2.SetRedrawOn();

            dw_3.Visible = true;
            dw_3.Visible = true;
            dw_3.Visible = true;
            dw_3.SetRedrawOff();
            dw_3.BringToFront();
            dw_3.BringToFront();
            dw_3.SetRedrawOn();
        }

        public override void ue_initializtion()
        {
            // Runs after the base setup, so these assignments replace the base DataWindow objects
            // and table names. The header and data-source table are both commodity, with
            // comm_barcode as the detail table.
            base.ue_initializtion();
            //
            this.is_bill_code = "08";
            this.DSTable = "commodity";
            this.FathTable = "commodity";
            this.DetailTable = "comm_barcode";
            //
            this.is_query_window = "dw_datum_commodity_query";
            //
            dw_1.DataWindowObject = "dw_datum_commodity_piece";
            dw_2.DataWindowObject = "dw_datum_comm_barcode";
            dw_tree.DataWindowObject = "dw_datum_commodity_list";
            //
            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "barcode";
            dw_2.is_Primary = "barcode";
            // Find expression that matches a barcode row whose barcode is null or blank.
            dw_2.is_FindStr = "(isnull(barcode) or barcode='')";
            //
            dw_3.is_FathColumns = "id";
            dw_3.DataWindowObject = "dw_datum_commodity_piece_chi";
            dw_3.is_Primary = "id";
            dw_3.is_LastColumn = "amount";
            dw_3.is_UpdateStatus = "yes";
            dw_3.is_FindStr = "isnull(code) or code=''";
        }


        public override void SetFormLayout()
        {
            // Dock decides the final geometry. With Top, dw_2 keeps its 100 px height but spans
            // the full width at the top. With Fill, dw_3 takes the remaining space. The Width and
            // Location values set here therefore only apply if docking is cleared.
            base.SetFormLayout();
            dw_2.ScrollBars = DataWindowScrollBars.VerticalScrollBarOnRight;
            dw_2.Visible = true;
            dw_2.BringToFront();
            dw_2.Width = 240;
            dw_2.Height = 100;
            dw_2.Location = new System.Drawing.Point(403 + 2, 123 + 3);
            dw_2.Dock = DockStyle.Top; // the barcodes under the form, the bound goods or parts filling the rest below them at the sheet's width

            dw_3.Visible = true;
            dw_3.ScrollBars = DataWindowScrollBars.None;
            dw_3.BorderStyle = DataWindowBorderStyle.Box;
            dw_3.BringToFront();
            // With dw_2 at x = 405 and width 240, this gives 405 + 240 - 17 = 628.
            dw_3.Width = dw_2.Location.X + dw_2.Width - 17;
            dw_3.Height = 108;
            dw_3.Location = new System.Drawing.Point(20, 240);
            dw_3.Dock = DockStyle.Fill;
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            // Only the price column is handled here: its value is also copied into memprice. Every
            // other column goes to the base handler.
            double ld_value = 0;
            //
            switch (e.ColumnName)
            {
                case "price":
                    //
                    if (!dw_1.AcceptText()) return;
                    // Text that is not a number is rejected.
                    if (!double.TryParse(e.Data, out ld_value))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // For example, typing 12.5 into price also sets memprice on the same row to
                    // 12.5.
                    dw_1.SetItemDouble(e.RowNumber, "memprice", ld_value);
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);

                    break;
            }
        }

        public override void dw_3_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            // Handles edits to dw_3 child rows. A code edit looks up and validates a component
            // commodity, and an amount edit may derive the header price. Paths that break out of
            // the switch end in ue_refresh; rejects and the warning exception leave before it.
            string ls_id = string.Empty;
            string ls_info = string.Empty;
            string ls_code = string.Empty;
            string ls_barcode = string.Empty;
            string ls_nature = string.Empty;
            string ls_sort = string.Empty;
            bool lb_res = false;
            decimal ld_value = 0;
            decimal ld_value2 = 0;
            string ls_this = string.Empty;
            string ls_sort2 = string.Empty;
            string ls_provider = string.Empty;

            g.xdic dic = null;
            List<g.xdic> list = null;
            object lo_commodity = null;
            switch (e.ColumnName)
            {
                case "code":
                    // A child row cannot be added until the header has its own code, because that
                    // code becomes the child's id.
                    ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "code");
                    //
                    if (ls_id == string.Empty)
                    {
                        MessageBox.Show("请先设置整件信息");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    if (e.Data.Trim() == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    // The lookup has three outcomes. A g.xdic whose code is "cancel" rejects
                    // quietly, a List<g.xdic> continues, and anything else counts as no match.
                    lo_commodity = GetCommodityList(e.Data, dic, true);
                    if (lo_commodity is g.xdic && ((lo_commodity as g.xdic).GetString("code") == "cancel"))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    else if (lo_commodity is List<g.xdic>)
                    {
                        list = (lo_commodity as List<g.xdic>);
                    }
                    else
                    {
                        list = null;
                    }

                    if (list == null)
                    {
                        // With no match, the edit is rejected and a WarningException carries the
                        // error text, or the fixed message when none is available.
                        ls_info = dic?.GetString("Errmsg");
                        if (string.IsNullOrEmpty(ls_info)) ls_info = "无效的商品编号";
                        e.Action = ItemChangedAction.Reject;
                        throw new Jalmevik.WarningException(ls_info);
                    }
                    // Only the first match is used. main_barcode falls back to the match's barcode
                    // when it has none, before the row is filled from dic.
                    dic = list[0];
                    dic["main_barcode"] = dic["main_barcode"] ?? dic["barcode"];
                    ls_code = dic.GetString("code");
                    ls_nature = dic.GetString("nature");
                    ls_sort = dic.GetString("sort");
                    ls_provider = dic.GetString("provider");


                    // Only the natures 单品, 散货, 联营号 and 联营单品 may be child items; any other nature
                    // is rejected with an error naming it.
                    if (ls_nature != "单品" && ls_nature != "散货" && ls_nature != "联营号" && ls_nature != "联营单品" )
                    {
                        e.Action = ItemChangedAction.Reject;
                        MsgBox.ShowError("该商品性质为" + ls_nature + ",不允许为组装商品子码!");
                        return;
                    }
                    //
                    lb_res = SetDataWindowCommodityInfo(dw_3, e.RowNumber, dic);
                    //
                    if (!lb_res)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    // Writes the matched commodity's code into the cell, replacing whatever text
                    // was typed, before the text is accepted.
                    dw_3.SetItemString(e.RowNumber, "code", ls_code);
                    //
                    e.Action = ItemChangedAction.AcceptText;
                    //
                    dw_3.AcceptText();
                    //
                    dw_3.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    // corpid comes from the session, and id links the child row to the header's
                    // code read at the start.
                    dw_3.SetItemString(e.RowNumber, "id", ls_id);

                    //供应商
                    dw_1.SetItemString(dw_1.il_CurrentRow, "provider", ls_provider);
                    ls_this = dw_1.IsItemNull(dw_1.il_CurrentRow, "sort") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "sort");
                    if (ls_this == string.Empty) dw_1.SetItemString(dw_1.il_CurrentRow, "sort", ls_sort);

                    //设置数量
                    ld_value2 = dw_3.IsItemNull(e.RowNumber, "amount") ? 0 : dw_3.GetItemDecimal(e.RowNumber, "amount");
                    if (ld_value2 <= 0) dw_3.SetItemDecimal(e.RowNumber, "amount", dic.GetDecimal("conversion"));
                    break;
                // When the header price is null, zero or negative, it becomes the typed amount
                // times this child row's price. For example, amount 6 at child price 2.5 gives a
                // header price of 15. A header with a positive price is left unchanged, and only
                // this one row is used, not a total over all children.
                case "amount":
                    //
                    ld_value = dw_1.IsItemNull(dw_1.il_CurrentRow, "price") ? 0 : dw_1.GetItemDecimal(dw_1.il_CurrentRow, "price");
                    if (ld_value <= 0)
                    {
                        ld_value2 = dw_3.IsItemNull(e.RowNumber, "price") ? 0 : dw_3.GetItemDecimal(e.RowNumber, "price");
                        // ld_value is reused for the parsed amount; text that is not a number
                        // rejects the edit before the header is touched.
                        if (!decimal.TryParse(e.Data, out ld_value))
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        ld_value = ld_value * ld_value2;
                        dw_1.SetItemDecimal(dw_1.il_CurrentRow, "price", ld_value);
                    }
                    break;
            }
            // Reached for every column that falls through the switch, including columns with no
            // case. ue_refresh also reinserts a header row if dw_1 is empty.
            ue_refresh();
            //

        }

        //产生单品商品的保存文本
        public virtual string GenerateSaveSQL()
        {
            // Concatenates commit SQL from dw_1, dw_2 and dw_3 in that order. Each part is added
            // only when that DataWindow has a library list, a DataWindow object, and at least one
            // modified or deleted row. A null result adds nothing, so the text is empty when
            // nothing changed.
            string ls_sql = string.Empty;
            //
            if (dw_1.LibraryList != string.Empty && dw_1.DataWindowObject != string.Empty && (dw_1.ModifiedCount > 0 || dw_1.DeletedCount > 0)) ls_sql += dw_1.DataWindowGenerateCommitSQL()?.ToString();
            if (dw_2.LibraryList != string.Empty && dw_2.DataWindowObject != string.Empty && (dw_2.ModifiedCount > 0 || dw_2.DeletedCount > 0)) ls_sql += dw_2.DataWindowGenerateCommitSQL()?.ToString();
            if (dw_3.LibraryList != string.Empty && dw_3.DataWindowObject != string.Empty && (dw_3.ModifiedCount > 0 || dw_3.DeletedCount > 0)) ls_sql += dw_3.DataWindowGenerateCommitSQL()?.ToString();
            return ls_sql;
        }

        //产生单品商品的操作日志
        public override string GenerateOperatorLogSQL(StringBuilder sb)
        {
            string ls_sql = string.Empty;

            // Each DataWindow's log pairs dw_1's primary column with its own primary column, and
            // the three results are concatenated.
            List<string> lists = dw_1.DataWindowOperationLog(0, 0, dw_1.is_Primary, dw_1.is_Primary, this.Text);
            // This calls the two-argument GenerateOperatorLogSQL overload, not this method
            // recursively.
            ls_sql += GenerateOperatorLogSQL(sb, lists);



            lists = dw_2.DataWindowOperationLog(0, 0, dw_1.is_Primary, dw_2.is_Primary, this.Text);
            ls_sql += GenerateOperatorLogSQL(sb, lists);

            lists = dw_3.DataWindowOperationLog(0, 0, dw_1.is_Primary, dw_3.is_Primary, this.Text);
            ls_sql += GenerateOperatorLogSQL(sb, lists);

            return ls_sql;
        }


        //设置从表的数据窗口
        public override void SetDetailDataWindow()
        {
            base.SetDetailDataWindow();
        }

        public override string GetDataSourceTable(string dwname)
        {
            switch (dwname)
            {
                case "dw_3":
                    // dw_3 reports commodity_chi.id as its source; other DataWindows keep the base
                    // mapping.
                    return "commodity_chi.id";
                default:
                    return base.GetDataSourceTable(dwname);
            }
        }

        public override string GetDwdetailUnionColname(string dwname)
        {
            switch (dwname)
            {
                case "dw_3":
                    // dw_3's link column to the header is id.
                    return "id";
                default:
                    return base.GetDwdetailUnionColname(dwname);
            }
        }

        public override string GetDetailDataWindowFilter(n_dwobject dwDetail, object obj)
        {
            string ls_filter = string.Empty;
            switch (dwDetail.Name)
            {
                case "dw_3":
                    // Selects the child rows of one header. For example, obj "10000001" gives
                    // id='10000001'. obj is cast with as, so a non-string value gives id=''.
                    ls_filter = "id='" + (obj as string) + "'";
                    break;
                default:
                    ls_filter = base.GetDetailDataWindowFilter(dwDetail, obj);
                    break;
            }
            return ls_filter;
        }

        public override string GetCommodityQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
        {
            // Tries lookups in a fixed order and returns at the first hit: PLU, exact 8-character
            // code, barcode, 7-character code, barcode suffix, provider, barcode prefix, barcode
            // suffix again, code prefix, then a free-text search. Conditions start with " and " so
            // they can follow another clause. as_barcode receives the barcode for barcode hits,
            // and ab_choose is false at every return before the provider check.
            string ls_sql = string.Empty;
            string ls_sql_query = string.Empty;
            string st = string.Empty;
            ab_choose = false;
            int li = 0;
            as_info = as_info.Trim();
            // ls_info doubles single quotes for the quoted literals below; the PLU query uses
            // as_info unquoted, and only after IsNumber passes.
            string ls_info = as_info.Replace("'", "''");
            if (as_info == string.Empty)
            {
                // Empty input yields an always-true condition.
                st = " and 1=1 ";                    //为空
            }
            else
            {
                //plu
                if (as_info.Length <= 5 && base_function.IsNumber(as_info))
                {
                    ls_sql = string.Format("select count(*) from sh_tld where plu={0}", as_info);
                    ls_sql_query = zg1.GetString(ls_sql);
                    if (ls_sql_query != string.Empty && !ls_sql_query.StartsWith("0"))
                    {
                        st = string.Format(" and exists(select 1 from sh_tld where sh_tld.plu={0} and sh_tld.code=commodity.code)  ", as_info);
                        return st;
                    }
                }
                if (as_info.Length == 8)
                {
                    // GetSQLResult returns tab-separated columns, so a result starting with "1"
                    // and a tab means exactly one row matched; a count such as 10 does not pass.
                    // The condition also matches headers whose child rows in commodity_chi use
                    // that code.
                    ls_sql = string.Format("select count(*),max(code) from commodity where code='{0}' ", ls_info);
                    ls_sql_query = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_sql_query.StartsWith("1\t"))
                    {
                        st = string.Format(" and (commodity.code='{0}' or exists(select 1 from commodity_chi where commodity_chi.code='{0}' and commodity_chi.id=commodity.code)) ", ls_info);
                        return st;
                    }
                }
                if ((as_info.Length == 8 || as_info.Length >= 12) && base_function.IsNumber(as_info))
                {
                    // Requires exactly one comm_barcode match. The condition covers commodities
                    // owning the barcode and headers with a child that owns it, and as_barcode is
                    // set to the input.
                    ls_sql = string.Format("select count(*),max(code) from comm_barcode where barcode='{0}'", ls_info);
                    ls_sql_query = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_sql_query.StartsWith("1\t"))
                    {
                        st = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode='{0}' and comm_barcode.code=commodity.code)"
                            + "\r\n\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode='{0}' and commodity_chi.code=comm_barcode.code and commodity_chi.id=commodity.code)) ", ls_info);
                        as_barcode = as_info;
                        return st;
                    }
                }
                if (as_info.Length == 7)
                {
                    // The LIKE pattern with _ matches exactly one more character, so "1000000" can
                    // match "10000001". Exactly one commodity must match.
                    ls_sql = string.Format("select count(*) from commodity where code like '{0}_'", ls_info);
                    ls_sql_query = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_sql_query.StartsWith("1\t"))
                    {
                        st = string.Format(" and (commodity.code like '{0}_' or exists(select 1 from commodity_chi where commodity_chi.code like '{0}_' and commodity_chi.id=commodity.code)) ", ls_info);
                        return st;
                    }
                }
                if (as_info.Length >= 5 && base_function.IsNumber(as_info))
                {
                    // For 5 or more digits, a barcode ending in the input must match exactly once.
                    // as_barcode then gets that full barcode from the second column.
                    ls_sql = string.Format("select count(*),min(barcode) from comm_barcode where barcode like '%{0}' ", ls_info);
                    ls_sql_query = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_sql_query.StartsWith("1\t"))
                    {
                        st = string.Format(" and exists(select 1 from comm_barcode "
                            + "\r\n\t\t\t\t\t\twhere comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity.code) ", ls_info);
                        as_barcode = ls_sql_query.Split('\t')[1];
                        return st;
                    }
                }
                //
                ab_choose = true;
                if (base_function.IsNumber(as_info) && as_info.Length >= 6)
                {
                    // If the input is exactly one provider's code, the condition matches
                    // commodities of that provider or with a provider_price row for it.
                    ls_sql = string.Format("select count(*),min(code) from provider where code='{0}'", ls_info);

                    ls_sql_query = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_sql_query.StartsWith("1\t"))
                    {
                        // The OR is wrapped in brackets, so when this text is appended after "
                        // and ...", the provider_price branch stays inside the earlier
                        // conditions.
                        st = string.Format(" and (commodity.provider='{0}' "
                            + "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tor exists(select 1 from provider_price "
                            + "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere provider_price.provider='{0}' and provider_price.code=commodity.code))", ls_info);
                        return st;
                    }
                }
                //条码包含内容信息
                if (base_function.IsNumber(as_info) && as_info.Length >= 6)
                {
                    ls_sql = string.Format("select count(*) from comm_barcode where barcode like '{0}%'", ls_info);
                    ls_sql_query = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    li = int.Parse(ls_sql_query);
                    if (li > 0)
                    {
                        st = string.Format(" and exists(select 1 from comm_barcode where barcode like '{0}%' and comm_barcode.code=commodity.code) ", ls_info);
                        return st;
                    }
                }
                // Same suffix test as above, but any number of matches is accepted and as_barcode
                // is left unchanged.
                if (base_function.IsNumber(as_info) && as_info.Length >= 5)
                {
                    ls_sql = string.Format("select count(*) from comm_barcode where barcode like '%{0}'", ls_info);
                    ls_sql_query = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    li = int.Parse(ls_sql_query);
                    if (li > 0)
                    {
                        st = string.Format(" and exists(select 1 from comm_barcode where barcode like '%{0}' and comm_barcode.code=commodity.code) ", ls_info);
                        return st;
                    }
                }
                // More than 4 digits: code prefix match, with any number of hits.
                if (base_function.IsNumber(as_info) && as_info.Length > 4)
                {
                    ls_sql = string.Format("select count(*) from commodity where code like '{0}%'", ls_info);
                    ls_sql_query = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    li = int.Parse(ls_sql_query);
                    if (li > 0)
                    {
                        st = string.Format(" and commodity.code like '{0}%'", ls_info);
                        return st;
                    }
                }

                //
                st = string.Format(" (commodity.name like '%{0}%' or commodity.code like '%{0}%' or commodity.spell like '%{0}%' or commodity.spec like '%{0}%')", ls_info);
                ls_sql = "select count(*) from commodity where " + st;
                ls_sql_query = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                li = int.Parse(ls_sql_query);
                if (li > 0 && li < 500) st = " and " + st;
                else return string.Empty;
            }
            return st;
        }

        private void Label1_DoubleClick(object sender, EventArgs e)
        {
            // Runs only when sys_config SetCommodityChi is "YES" and the material host accepts a
            // connection on port 7299. Headers with a code and main barcode but no dw_3 rows are
            // sent to the GetCommodityChi service. The service call runs on a background thread
            // while a progress dialog is shown. Each returned ccode is then looked up locally and
            // appended to dw_3.
            w_progress w_wait;
            string ls_code = string.Empty, ls_barcode = string.Empty;
            double ld_value = 0;
            List<g.xdic> mlist = new List<g.xdic>();
            string ls_result = string.Empty;
            string ls_txt = string.Empty;
            string ls_final = string.Empty;
            double mamount = 0;
            int li = 0;
            if (sys_config["SetCommodityChi"] != "YES") return;
            //
            HttpConnection conn = new HttpConnection();
            bool lb_connect = conn.Connect(ServerInfo.MaterialHost, 7299);
            if (!lb_connect)
            {
                MsgBox.Show("服务器暂时不可用！");
                return;
            }
            //
            dw_1.SetRedrawOff();
            dw_3.SetRedrawOff();
            for (int i = 1; i <= dw_1.RowCount; i++)
            {
                ls_code = dw_1.IsItemNull(i, "code") ? string.Empty : dw_1.GetItemString(i, "code");
                if (ls_code == string.Empty) continue;

                ls_barcode = dw_1.IsItemNull(i, "main_barcode") ? string.Empty : dw_1.GetItemString(i, "main_barcode");
                if (ls_barcode == string.Empty) continue;
                ls_txt = string.Format("id='{0}'", ls_code);
                // Filtering dw_3 to one header makes RowCount show whether that header already has
                // child rows; headers that do are skipped. dw_3 keeps the filter of the last
                // header checked.
                dw_3.SetFilter(ls_txt);
                dw_3.Filter();
                if (dw_3.RowCount > 0) continue;
                ld_value = dw_1.IsItemNull(i, "price") ? 0 : dw_1.GetItemDouble(i, "price");



                // Each request entry carries the company, the header code, its main barcode and
                // its price.
                g.xdic dic = new g.xdic();
                dic["corpid"] = SYS.corpid;
                dic["mcode"] = ls_code;
                dic["mbarcode"] = ls_barcode;
                dic["mprice"] = ld_value;
                mlist.Add(dic);
            }

            w_wait = new w_progress();
            // The service call stores its result in ls_result and w_wait.Tag and then sets
            // IsCompleted. If the dialog returns anything but OK, redraw is restored and nothing
            // is imported.
            Thread t = new Thread(() =>
            {
                //
                ls_result = conn.ServiceInvoke("GetCommodityChi", mlist) as string;
                w_wait.Tag = ls_result;
                w_wait.IsCompleted = true;
            });
            t.IsBackground = true;
            t.Start();
            w_wait.ShowInfo = "正在从素材库提取数据";
            if (w_wait.ShowDialog() != DialogResult.OK)
            {
                dw_1.SetRedrawOn();
                dw_3.SetRedrawOn();
                return;
            }
            // Returned ccode values are quoted with quote doubling and joined into an IN list
            // ending in '' so the trailing comma stays valid. For example, codes A1 and B2 give
            // 'A1','B2',''.
            mlist = ForestJson.to_xdiclist(ls_result);
            ls_result = string.Empty;
            foreach (var piece in mlist)
            {
                ls_code = ForestJson.GetItem(piece, "ccode");
                if (ls_code == string.Empty) continue;
                ls_result += "'" + ls_code.Replace("'", "''") + "',";
            }
            if (ls_result != string.Empty)
            {
                ls_result += "''";
                ls_txt = string.Format("select corpid,code,main_barcode,name,provider,spec,unit,costprice,price from commodity where code in ({0})", ls_result);
                // Local commodity rows for those codes; each row is matched back to every reply
                // entry with the same ccode.
                var mc = zg.GetSQLJSon(ls_txt) as List<g.xdic>;
                foreach (var comm in mc)
                {
                    var list1 = mlist.FindAll(row => row.GetString("ccode") == ForestJson.GetItem(comm, "code"));
                    foreach (var dic2 in list1)
                    {
                        // ImportJson's new row is taken to be the last row. That row then gets id
                        // from the entry's mcode, amount from the entry, and a fixed remark.
                        dw_3.ImportJson(comm);
                        li = dw_3.RowCount;
                        mamount = ForestJson.GetItemDouble(dic2, "amount");
                        ls_code = ForestJson.GetItem(dic2, "mcode");
                        dw_3.SetItemString(li, "id", ls_code);
                        dw_3.SetItemDouble(li, "amount", mamount);
                        dw_3.SetItemString(li, "remark", "自动提取");
                        // Every matching entry is imported for each returned commodity.
                    }
                }
                // Save is enabled, and the success message shown, only when at least one ccode
                // came back.
                ue_setMenu("m_save", "enabled", "true");

                MsgBox.Show("数据提取成功，请仔细核对！");
            }
            dw_1.SetRedrawOn();
            dw_3.SetRedrawOn();
        }
        public override bool ue_refresh()
        {
            // After the base refresh, an empty header list gets a new row so il_CurrentRow refers
            // to an editable row. True is returned whatever the base result is.
            base.ue_refresh();
            if (dw_1.RowCount == 0) dw_1.il_CurrentRow = dw_1.InsertRow(0);
            return true;
        }
    }
}
