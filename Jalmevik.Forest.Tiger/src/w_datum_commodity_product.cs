/*
 * Maintains finished-product commodity records on top of the w_datum_commodity_piece form, using
 * dw_1 for the commodity master, dw_2 for its barcodes and dw_3 for component rows keyed by id.
 * ue_initializtion binds the three DataWindow objects and their key and column settings, and
 * SetFormLayout then places dw_2 and dw_3 on the form. Item-change handlers keep master prices in
 * step and resolve typed component codes. Save and log generation cover the three windows in
 * master, barcode, component order. GetCommodityQueryString turns user input into an SQL filter
 * fragment, and ue_delete removes rows from whichever DataWindow has focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using System.Runtime.InteropServices;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 成品资料
    /// </summary>
    class w_datum_commodity_product : w_datum_commodity_piece
    {
        public w_datum_commodity_product()
        {
            // ItemFilter is an SQL fragment beginning with " and ", which limits the commodity
            // list to the natures '单品' and '散货'; dw_3_ItemChanged enforces the same two values.
            is_bill_code = "08";
            this.ItemFilter = " and commodity.nature in ('单品','散货') ";
            dw_2.is_Primary = "barcode";
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            // Set again after the base call, so the value here wins over anything the base
            // initialisation assigned; is_Primary on dw_2 is repeated for the same reason.
            is_bill_code = "08";
            this.DSTable = "commodity";
            this.FathTable = "commodity";
            this.DetailTable = "comm_barcode";
            this.is_query_window = "dw_datum_commodity_query";
            this.dw_1.DataWindowObject = "dw_datum_commodity_product";
            this.dw_2.DataWindowObject = "dw_datum_comm_barcode";
            this.dw_tree.DataWindowObject = "dw_datum_commodity_list";
            this.dw_2.is_LastColumn = "remark";
            this.dw_2.is_FirstColumn = "barcode";
            this.dw_2.is_Primary = "barcode";
            // is_FindStr matches barcode rows whose barcode is null or empty.
            this.dw_2.is_FindStr = "(isnull(barcode) or barcode='')";
            // dw_3 rows link to their master through the id column, which dw_3_ItemChanged fills
            // with the master's code.
            this.dw_3.is_FathColumns = "id";
            this.dw_3.DataWindowObject = "dw_datum_commodity_product_chi";
            this.dw_3.is_Primary = "id";
            this.dw_3.is_LastColumn = "amount";
            // dw_3 is made updatable and editable so that GenerateSaveSQL can include its changes.
            this.dw_3.is_UpdateStatus = "yes";
            this.dw_3.ReadOnly = "no";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.dw_2.ScrollBars = DataWindowScrollBars.Both;
            this.dw_2.Visible = true;
            dw_2.BringToFront();
            // dw_2 sits as a 240x100 box at (405,124), drawn in front of the base layout.
            dw_2.Width = 240;
            dw_2.Height = 100;
            dw_2.Location = new Point(405, 124);
            this.dw_3.Visible = true;
            this.dw_3.ScrollBars = DataWindowScrollBars.NoScrollBar;
            this.dw_3.BorderStyle = DataWindowBorderStyle.FixedSingle;
            dw_3.BringToFront();
            // Width is 405 + 240 - 17 = 628, so with its left edge at x=20 dw_3 ends at x=648,
            // close to dw_2's right edge at 645.
            dw_3.Width = dw_2.Location.X + dw_2.Width - 17;
            dw_3.Height = 168;
            dw_3.Location = new Point(20, 240);
        }
        /// <summary>
        /// 条码主dw_1ItemChanged事件，重写
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            double price = 0;
            switch (e.ColumnName)
            {
                case "price":
                    // The edit is committed before the price is parsed, so a failed AcceptText
                    // leaves the column untouched.
                    if (!dw_1.AcceptText()) return;
                    // Non-numeric input is rejected. For example, "abc" is refused, while "12.5"
                    // is accepted and copied to memprice as 12.5.
                    if (!double.TryParse(e.Data, out price))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    dw_1.SetItemDouble(e.RowNumber, "memprice", price);
                    break;
                default:
                    // Every other column falls through to the base handler.
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }
        /// <summary>
        /// dw_3_ItemChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_3_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string unionid = string.Empty;
            string code = string.Empty;
            string commodity_name = string.Empty;
            string nature = string.Empty;
            bool bfind = false;
            switch (e.ColumnName)
            {
                case "code":
                    // The master row's code becomes the component rows' id, so a master code must
                    // exist before any component can be entered.
                    unionid = dw_1.IsItemNull(dw_1.il_CurrentRow, "code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "code");
                    if (unionid == string.Empty)
                    {
                        MessageBox.Show("请先设置整件信息");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    //用于查询商品的信息
                    if (e.Data.Trim() == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // An empty result means no commodity matched, and "cancel" means the lookup
                    // was abandoned; both reject the edit, but only the first shows an error.
                    code = GetCommodityCode(e.Data, ref commodity_name);//获得正确的编码
                    if (code == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        MsgBox.ShowError("无效的商品资料!");
                        return;
                    }
                    if (code == "cancel")
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // The nature is read from row 1 of dw_commodity_list, and only the two natures
                    // allowed by ItemFilter may be used as components.
                    nature = dw_commodity_list.IsItemNull(1, "nature") ? string.Empty : dw_commodity_list.GetItemString(1, "nature");
                    if (nature != "单品" && nature != "散货")
                    {
                        e.Action = ItemChangedAction.Reject;
                        MsgBox.ShowError("该商品性质为" + nature + ",不允许为组装商品子码!");
                        return;
                    }

                    // Copies the commodity details from row 1 of the list into the edited dw_3
                    // row; if that fails, the edit is rejected.
                    bfind = SetDataWindowCommodityInfo(dw_3, e.RowNumber, dw_commodity_list, 1, true);
                    if (!bfind)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    dw_3.SetItemString(e.RowNumber, "code", code);
                    // The resolved code is written programmatically and the typed text is then
                    // rejected, so the row keeps the resolved code while focus can still move on.
                    e.Action = ItemChangedAction.RejectAndAllowFocusChange;
                    dw_3.AcceptText();
                    dw_3.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    // corpid and the master code are set after AcceptText, which ties the row to
                    // the current master for saving and for the id='…' detail filter.
                    dw_3.SetItemString(e.RowNumber, "id", unionid);
                    break;

            }
            // Reached after a successful code change or for any other column; the reject paths
            // return before this refresh.
            ue_refresh();
        }
        /// <summary>
        /// 保存SQL
        /// </summary>
        /// <returns></returns>
        public override string GenerateSaveSQL()
        {
            string ls_sql = string.Empty;
            // A window contributes SQL only when it is bound to a library and a DataWindow object
            // and has modified or deleted rows. When none qualify, the result is an empty string.
            if (this.dw_1.LibraryList != string.Empty && this.dw_1.DataWindowObject != string.Empty && (this.dw_1.ModifiedCount > 0 || this.dw_1.DeletedCount > 0)) ls_sql += this.dw_1.DataWindowGenerateCommitSQL();
            if (dw_2.LibraryList != string.Empty && dw_2.DataWindowObject != string.Empty && (dw_2.ModifiedCount > 0 || dw_2.DeletedCount > 0)) ls_sql += dw_2.DataWindowGenerateCommitSQL();
            if (dw_3.LibraryList != string.Empty && dw_3.DataWindowObject != string.Empty && (dw_3.ModifiedCount > 0 || dw_3.DeletedCount > 0)) ls_sql += dw_3.DataWindowGenerateCommitSQL();
            return ls_sql;
        }
        /// <summary>
        /// 保存操作日志数据
        /// </summary>
        /// <param name="sb"></param>
        /// <returns></returns>
        public override string GenerateOperatorLogSQL(StringBuilder sb)
        {
            string ret = string.Empty;
            // Every log call passes dw_1's key as the parent key, so barcode and component log
            // entries are tied to the master record.
            List<string> logsql = dw_1.DataWindowOperationLog(0, 0, dw_1.is_Primary, dw_1.is_Primary, this.Text);
            // Each log list goes through the base overload that takes the StringBuilder, and the
            // returned strings are concatenated in master, barcode, component order.
            ret += GenerateOperatorLogSQL(sb, logsql);
            logsql = dw_2.DataWindowOperationLog(0, 0, dw_1.is_Primary, dw_2.is_Primary, this.Text);
            ret += GenerateOperatorLogSQL(sb, logsql);
            logsql = dw_3.DataWindowOperationLog(0, 0, dw_1.is_Primary, dw_3.is_Primary, this.Text);
            ret += GenerateOperatorLogSQL(sb, logsql);
            return ret;
        }
        public override void SetDetailDataWindow()
        {
            base.SetDetailDataWindow();
        }
        public override string GetDataSourceTable(string dwname)
        {
            switch (dwname)
            {
                case "dw_3":
                    // dw_3 is retrieved by commodity_form.id; GetDetailRetrieveColumn and
                    // GetDwdetailUnionColname agree with this mapping.
                    return "commodity_form.id";
                default:
                    return base.GetDataSourceTable(dwname);

            }
        }
        public override string GetDwdetailUnionColname(string dwname)
        {
            switch (dwname)
            {
                case "dw_3":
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
                    // If obj is not a string, the concatenation yields id=''.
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
            string ls_sql = string.Empty;
            string ls_count = string.Empty;
            string ls_filter = string.Empty;
            // ab_choose stays false on the exact-match paths and is set true only before the
            // looser provider, prefix, suffix and name searches.
            ab_choose = false;
            int li_count = 0;
            // Single quotes are doubled because as_info is pasted straight into SQL literals
            // below.
            as_info = as_info.Trim().Replace("'", "''");
            // Empty input returns " and 1=1 ", which leaves the query unfiltered.
            if (as_info == string.Empty) ls_filter = " and 1=1 ";
            else
            {
                //1.根据PLU查询
                if (as_info.Length < 5 && base_function.IsNumber(as_info))
                {
                    ls_sql = string.Format("select count(*) from sh_tld where plu={0}", as_info);
                    ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_count.StartsWith("1\t"))
                    {
                        ls_filter = string.Format(" and exists(select 1 from sh_tld where sh_tld.plu={0} and sh_tld.code=commodity.code)  ", as_info);
                        return ls_filter;
                    }
                }
                // An eight-character input is tried as an exact commodity code. The filter matches
                // either the commodity itself or any master that lists it as a component in
                // commodity_chi.
                if (as_info.Length == 8)
                {
                    ls_sql = string.Format("select count(*),max(code) from commodity where code='{0}' ", as_info);
                    ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_count.StartsWith("1\t"))
                    {
                        ls_filter = string.Format(" and (commodity.code='{0}' or exists(select 1 from commodity_chi where commodity_chi.code='{0}' and commodity_chi.id=commodity.code)) ", as_info);
                        return ls_filter;
                    }
                }
                //2.根据条码查询
                if ((as_info.Length == 8 || as_info.Length >= 12) && base_function.IsNumber(as_info))
                {
                    ls_sql = string.Format("select count(*),max(code) from comm_barcode where barcode='{0}'", as_info);
                    ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_count.StartsWith("1\t"))
                    {
                        ls_filter = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode='{0}' and comm_barcode.code=commodity.code)\r\n" +
                            "\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode='{0}' and commodity_chi.code=comm_barcode.code and commodity_chi.id=commodity.code)) ", as_info);
                        as_barcode = as_info;
                        return ls_filter;
                    }
                }
                //3.根据编码查询
                if (as_info.Length == 7)
                {
                    ls_sql = string.Format("select count(*) from commodity where code like '{0}_'", as_info);
                    ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_count.StartsWith("1\t"))
                    {
                        ls_filter = string.Format(" and (commodity.code like '{0}_' or exists(select 1 from commodity_chi where commodity_chi.code like '{0}_' and commodity_chi.id=commodity.code)) ", as_info);
                        return ls_filter;
                    }
                }
                if (as_info.Length >= 5 && base_function.IsNumber(as_info))
                {
                    // A numeric input of five or more characters is matched as a barcode suffix.
                    // When exactly one barcode ends with it, that barcode, taken from the second
                    // result column, becomes as_barcode.
                    ls_sql = string.Format("select count(*),min(barcode) from comm_barcode where barcode like '%{0}' ", as_info);
                    ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_count.StartsWith("1\t"))
                    {
                        ls_filter = string.Format(" and exists(select 1 from comm_barcode \r\n" +
                            "\t\t\t\t\t\twhere comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity.code) ", as_info);
                        // ls_count has the form "1<tab>barcode", so element 1 of the split is
                        // min(barcode).
                        as_barcode = ls_count.Split('\t')[1];
                        return ls_filter;
                    }
                }
                ab_choose = true;
                //4.根据货号(供应商编码)查询
                if (base_function.IsNumber(as_info) && as_info.Length >= 6)
                {
                    ls_sql = string.Format("select count(*),min(code) from provider where code='{0}'", as_info);
                    ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    if (ls_count.StartsWith("1\t"))
                    {
                        ls_filter = string.Format(" and (commodity.provider='{0}' \r\n" +
                            "\t\t\t\t\t\t\t\t\t\t\t\t\tor exists(select 1 from provider_price \r\n" +
                            "\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere provider_price.provider='{0}' and provider_price.code=commodity.code))", as_info);
                        return ls_filter;
                    }
                }
                // These probes accept any positive count, which allows many matches. They try a
                // barcode prefix first, then a barcode suffix, then a code prefix for inputs
                // longer than four characters.
                if (base_function.IsNumber(as_info) && as_info.Length >= 6)
                {
                    ls_sql = string.Format("select count(*) from comm_barcode where barcode like '{0}%'", as_info);
                    ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    li_count = int.Parse(ls_count);
                    if (li_count > 0)
                    {
                        ls_filter = string.Format(" and exists(select 1 from comm_barcode where barcode like '{0}%' and comm_barcode.code=commodity.code) ", as_info);
                        return ls_filter;
                    }
                }
                if (base_function.IsNumber(as_info) && as_info.Length >= 5)
                {
                    ls_sql = string.Format("select count(*) from comm_barcode where barcode like '%{0}'", as_info);
                    ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    li_count = int.Parse(ls_count);
                    if (li_count > 0)
                    {
                        ls_filter = string.Format(" and exists(select 1 from comm_barcode where barcode like '%{0}' and comm_barcode.code=commodity.code) ", as_info);
                        return ls_filter;
                    }
                }
                if (base_function.IsNumber(as_info) && as_info.Length > 4)
                {
                    ls_sql = string.Format("select count(*) from commodity where code like '{0}%'", as_info);
                    ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    li_count = int.Parse(ls_count);
                    if (li_count > 0)
                    {
                        ls_filter = string.Format(" and commodity.code like '{0}%'", as_info);
                        return ls_filter;
                    }
                }
                // This is the last fallback: a substring match on name, code, spell or spec. The
                // fragment has no leading " and " until the count check passes.
                ls_filter = string.Format(" (commodity.name like '%{0}%' or commodity.code like '%{0}%' or commodity.spell like '%{0}%' or commodity.spec like '%{0}%')", as_info);
                ls_sql = "select count(*) from commodity where " + ls_filter;
                ls_count = zg1.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                li_count = int.Parse(ls_count);
                // The filter is returned only for 1 to 499 matches. Zero matches, or 500 and more,
                // give an empty string.
                if (li_count > 0 && li_count < 500) ls_filter = " and " + ls_filter;
                else return string.Empty;

            }
            return ls_filter;
        }

        public override string GetDetailRetrieveColumn(n_dwobject dwDetail)
        {
            string unioncol = string.Empty;
            switch (dwDetail.Name)
            {
                case "dw_3":
                    unioncol = "commodity_form.id";
                    break;
                default:
                    unioncol = base.GetDetailRetrieveColumn(dwDetail);
                    break;
            }
            return unioncol;
        }

        public override bool ue_delete()
        {
            string sql = string.Empty;
            string errinfo = string.Empty;
            bool bret = false;
            n_dwobject dwo = null;
            int li_selectRow = 0;
            string fath_id = string.Empty;
            // Deletion acts on whichever n_dwobject last had focus. It stops if that window cannot
            // delete, has no current row, lacks the "D" right, or fails ue_CheckData(4).
            dwo = GotFocusControl as n_dwobject;
            if (dwo == null) return false;
            if (!CheckDataWindowDeleteStatus(dwo.Name)) return false;
            if (dwo.il_CurrentRow <= 0) return false;
            //检查是否有权限进行操作
            bret = uf_pur("D", ref errinfo);
            if (!bret)
            {
                if (errinfo != string.Empty) MessageBox.Show(errinfo, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            //检查状态信息
            if (!ue_CheckData(4)) return false;//删除
            if (dwo.LibraryList == string.Empty || dwo.DataWindowObject == string.Empty) return false;
            // Deleting from the master or the tree first asks for confirmation, with No as the
            // default button, and then empties every bound child window except dw_tree and
            // dw_printnum.
            if (dwo.Name == "dw_1" || dwo.Name == "dw_tree")
            {
                if (MessageBox.Show("是否确定删除该票据？", "确认", MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return false;
                }
                foreach (n_dwobject dc in dw_chi)
                {
                    if (dc.Name == "dw_tree" || dc.Name == "dw_printnum") continue;
                    if (dc.LibraryList == string.Empty) continue;
                    if (dc.DataWindowObject == string.Empty) continue;
                    if (dwo.il_CurrentRow > 0 && dwo.il_CurrentRow <= dwo.RowCount)
                    {
                        if (dwo.Name == "dw_tree" && dwo.is_Primary == string.Empty) dwo.is_Primary = dw_1.is_Primary;
                        dc.SetRedrawOff();
                        // Rows are deleted from the last one down, so the remaining row numbers
                        // stay valid during the loop.
                        for (int j = dc.RowCount; j > 0; j--)
                        {
                            dc.DeleteRow(j);
                        }
                        dc.SetRedrawOn();
                    }
                }
            }
            
            // Selected rows take priority. After each deletion the search restarts from row 1,
            // because the remaining rows shift up.
            li_selectRow = dwo.FindRow("isSelected()", 1, dwo.RowCount);
            if (li_selectRow > 0)
            {
                DialogResult dlgret = DialogResult.No;
                dlgret = MessageBox.Show("是否删除选择行?\r\n是,删除选扣行;否,仅删除当前行!", "询问", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                switch (dlgret)
                {
                    case DialogResult.Yes:
                        dwo.SetRedrawOff();
                        while (li_selectRow > 0)
                        {
                            dwo.DeleteRow(li_selectRow);
                            li_selectRow = dwo.FindRow("isSelected()", 1, dwo.RowCount);
                        }
                        dwo.SetRedrawOn();
                        break;
                    case DialogResult.No:
                        li_selectRow = dwo.il_CurrentRow;
                        if (dwo.RowCount > 0)dwo.DeleteRow(0);
                        break;
                    default:
                        return false;
                }
                li_selectRow = dwo.il_CurrentRow;
            }
            else
            {
                li_selectRow = dwo.il_CurrentRow;
                if (dwo.RowCount > 0 && dwo.RowCount >= li_selectRow)
                {
                    // In dw_4 only rows with NewModified status are removed, so a row loaded from
                    // the database and left unchanged stays.
                    if (dwo.Name == "dw_4" && this!=null)//仅用于balance的单身删除
                    {
                        if (dwo.GetRowStatus(li_selectRow, DataBuffer.Primary) == RowStatus.NewModified) dwo.DeleteRow(li_selectRow);

                    }
                    else
                    {
                        dwo.DeleteRow(li_selectRow);
                    }
                }
            }
            //如果被全部删除,则增加1行
            if (dwo.RowCount == 0)
                li_selectRow = dwo.InsertRow(0);
            //重置定位
            if (li_selectRow > dwo.RowCount) li_selectRow = dwo.RowCount;
            if (li_selectRow > 0) dwo.ScrollToRow(li_selectRow);
            //更新相关的操作状态
            ue_refresh();
            return true;
        }

    }
}
