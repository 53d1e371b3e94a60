/*
 * Maintains batch_client customers in a tabbed window: dw_1 holds customers, dw_2 their branches,
 * dw_3 organ rows, and dw_4 and dw_5 client_comm price rows. The constructor registers window
 * settings, and ue_initializtion reads DefaultJSDD back to set shop_code's initial value. The base
 * window calls the overrides here to get each tab's retrieve condition, filter, key and data
 * column. Typing a customer code makes dw_1_ItemChanged fetch a server bill id, then rebuild the
 * branch row in dw_2 and the organ rows in dw_3 for it. Name and rate edits are copied to branch
 * rows, except those that dw_2_ItemChanged has marked IsModified.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    internal class w_datum_pf_client : w_basic_tabpage
    {
        public w_datum_pf_client()
        {
            // Each g.xdic is built from alternating key and value items. If this class's appconfig
            // entry is missing or is not a g.xdic, the as-cast yields null and the indexer
            // assignment throws.
            List<g.xdic> list = new List<g.xdic>();
            list.Add(new g.xdic(new object[] {
                "code",
                "DefaultJSDD",
                "title",
                "默认结算地点",
                "type",
                "listbox",
                "value",
                "总部\t总部/分支机构\t分支机构/",
                "default",
                "分支机构",
                "tips",
                "批发客户默认的结算地点"
            }));
            list.Add(new g.xdic(new object[] {
                "code",
                "remark",
                "title",
                "备注",
                "type",
                "text",
                "value",
                "",
                "default",
                ""
            }));
            (this.appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = list;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value can sit inside a quoted SQL literal,
        /// e.g. a'b\c becomes a''b\\c. Null comes back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override void ue_initializtion()
        {
            string getstr = string.Empty;

            base.ue_initializtion();
            this.is_bill_code = "50";
            this.is_bill_type = "";
            this.is_cancel_proc = string.Empty;
            this.is_treasurer_proc = string.Empty;
            this.DSTable = "batch_client";
            this.FathTable = "batch_client";
            this.DetailTable = "";
            this.is_keycolumn = "code";
            this.is_query_window = "dw_datum_commodity_query";
            this.SetDataWindowObject("dw_1", "dw_batch_client_info", null);
            this.SetTabPageText("1", "客户资料");
            // Keeps customers whose code is 4 characters long or whose code is the prefix of
            // another customer's longer code. For example, 0001 is kept, and 000101 is dropped
            // unless some 000101x exists.
            this.dw_1.is_sql = base_function.gf_add_where(this.dw_1.is_sql, " and (length(batch_client.code)=4 or exists(select 1 from batch_client b1 where b1.code like concat(batch_client.code,'_%') )) ");
            // ue_addtive uses this expression to find a blank-code row to reuse before inserting a
            // new one.
            this.dw_1.is_FindStr = "isnull(code) or code=''";
            this.SetDataWindowObject("dw_2", "dw_batch_child", null);
            this.dw_2.CorrelationKeyColumn = "branch_id";
            this.SetTabPageText("2", "客户分支");
            this.SetDataWindowObject("dw_3", "dw_batch_organ", null);
            this.SetTabPageText("3", "机构批发客户");
            this.dw_3.is_KeyColumn = "client,organ";
            this.SetDataWindowObject("dw_4", "dw_datum_client_price", null);
            this.SetTabPageText("4", "客户商品");
            this.SetDataWindowObject("dw_5", "dw_datum_client_price_fd", null);
            this.SetTabPageText("5", "分店供价表");

            this.dw_tree.DataWindowObject = "dw_datum_batch_client_tree";
            getstr = this.GetWindowConfig("", "DefaultJSDD", "message", "");
            // Only these two values are applied. An empty or any other setting leaves shop_code's
            // initial value as the object defines it.
            if (getstr == "总部" || getstr == "分支机构")
            {
                this.dw_1.Modify("shop_code.initial='" + getstr + "'");
            }
        }

        public override void SetMainDataWindow()
        {
            base.SetMainDataWindow();
            string masker = string.Empty;
            masker = Program.GetSystemConfig(this.is_bill_code, "message", "");
            // The mask length follows the config message only when the message is 2 to 4
            // characters long, e.g. 0000 gives 4. Otherwise ai_masklen keeps its earlier value.
            if (masker.Length >= 2 && masker.Length < 5)
                this.ai_masklen = masker.Length;
            // The code column then accepts at most ai_masklen characters.
            this.dw_1.Modify("code.edit.limit=" + this.ai_masklen.ToString());
        }

        public override bool ue_RemoveMenu()
        {
            // When nature is 9 and this organ is the center, every menu item stays. Otherwise a
            // non-empty CenterID removes the editing items. The method returns true in every case.
            if (SYS.nature == "9" && SYS.organ_code == SYS.centerid)
            {
            }
            else if (this.CenterID != string.Empty)
            {
                this.RemoveMenu(",m_new,m_delete,m_save,m_verify,m_cancel,");
            }

            return true;
        }

        public override string GetTabRetrieveCondition(string dwname, string as_uncolumn = "", string as_fathcol = "")
        {
            string filter = string.Empty;
            string temp = string.Empty;
            string id = string.Empty;

            switch (dwname.ToLower())
            {
                case "dw_2":
                    // dw_temp rows are 1-based. Rows with a null or empty code add nothing to the
                    // list.
                    for (int i = 1; i <= this.dw_temp.RowCount; i = i + 1)
                    {
                        // Null is read as empty so the row is skipped instead of quoting a null.
                        id = this.dw_temp.IsItemNull(i, "code") ? string.Empty : this.dw_temp.GetItemString(i, "code");
                        if (id == string.Empty)
                            continue;
                        // A comma goes before every code but the first, so rows with a blank code
                        // leave no dangling comma.
                        temp = temp + (temp == string.Empty ? string.Empty : ",") + "'" + EscapeSql(id) + "'";
                    }

                    // With no codes at all, the list holds only null, which matches no branch.
                    filter = string.Format(" and f.code in ("+(temp == string.Empty ? "null" : temp)+") ");
                    break;
                case "dw_3":
                    // The other tabs go to the base, which gets each tab's client column and the
                    // parent column code.
                    filter = base.GetTabRetrieveCondition(dwname, "BATCH_ORGAN.client", "code");
                    break;
                case "dw_4":
                    filter = base.GetTabRetrieveCondition(dwname, "CLIENT_COMM.client", "code");
                    break;
                case "dw_5":
                case "dw_6":
                    filter = base.GetTabRetrieveCondition(dwname, "client_comm.client", "code");
                    break;
                default:
                    filter = base.GetTabRetrieveCondition(dwname, "", "");
                    break;
            }
            return filter;
        }

        /// <summary>
        /// For dw_2 the condition is built only when the current id is found in dw_1; otherwise an
        /// empty string comes back. For example, 0001 found gives branch_id='0001'. Every other tab
        /// gets client='&lt;id&gt;'.
        /// </summary>
        public override string GetDwdetailUnionCondition(string dwname, string as_currentid)
        {
            string condition = string.Empty;
            string as_code = string.Empty;
            int i = 0;

            switch (dwname)
            {
                case "dw_2":
                    i = this.dw_1.FindRow(string.Format("code='{0}'", as_currentid), 1, this.dw_1.RowCount);
                    if (i > 0)
                    {
                        as_code = this.dw_1.GetItemString(i, "code");
                        condition = string.Format("branch_id='{0}'", as_code);
                    }
                    break;
                default:
                    condition = string.Format("client='{0}'", as_currentid);
                    break;
            }
            return condition;
        }

        public override bool CheckDataWindowDeleteStatus(string dwname)
        {
            // Branch and organ tabs never report that they may be deleted.
            if (dwname == "dw_3" || dwname == "dw_2")
                return false;
            else
                return base.CheckDataWindowDeleteStatus(dwname);
        }

        /// <summary>
        /// Starts from 1&lt;&gt;1, which matches nothing, and widens it only when a count query
        /// finds rows. An exact code match wins over a prefix or name search. as_barcode, ab_choose
        /// and as_errmsg are left as they came in.
        /// </summary>
        public override string GetQuickQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
        {
            string condition = string.Empty;
            string ls_code = string.Empty;
            string ls_sret = string.Empty;
            string ls_info = EscapeSql(as_info);
            condition = " and 1<>1 ";
            ls_code = string.Format("select count(*) from batch_client where code='{0}'", ls_info);
            ls_sret = zg1.GetSQLResult(ls_code);
            // A count whose text starts with 0 means no rows.
            if (!ls_sret.StartsWith("0"))
            {
                // An exact match is narrowed to its first 4 characters, so a branch code such as
                // 000102 selects the customer 0001.
                condition = string.Format(" and batch_client.code='{0}' ", EscapeSql(g.xapi.left(as_info, 4)));
            }
            else
            {
                // Second try: codes that start with the input, or names that contain it.
                ls_code = string.Format("select count(*) from batch_client where code like '{0}%' or name like '%{0}%'", ls_info);
                ls_sret = zg1.GetSQLResult(ls_code);
                if (!ls_sret.StartsWith("0"))
                {
                    condition = string.Format(" and (batch_client.code like '{0}%' or batch_client.name like '%{0}%') ", ls_info);
                }
                else
                    condition = " and 1<>1 ";
            }

            return condition;
        }

        /// <summary>
        /// Maps each detail object to the column its rows are retrieved by.
        /// </summary>
        public override string GetDetailRetrieveColumn(n_dwobject dwDetail)
        {
            string retrieveColumn = string.Empty;

            switch (dwDetail.DataWindowObject)
            {
                case "dw_batch_organ":
                    retrieveColumn = "batch_organ.client";
                    break;
                case "dw_datum_client_price":
                case "dw_datum_client_price_fd":
                    retrieveColumn = "client_comm.client";
                    break;
                case "dw_batch_child":
                    retrieveColumn = "f.code";
                    break;
                case "dw_batch_client_info":
                    retrieveColumn = "batch_client.code";
                    break;
                default:
                    retrieveColumn = base.GetDetailRetrieveColumn(dwDetail);
                    break;
            }
            return retrieveColumn;
        }

        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_org = string.Empty;
            string ls_sql = string.Empty;
            int i = 0;
            double ldb_temp = 0;
            decimal ldc_rate = 0;
            IForestConnection zgConn;
            string ll_id;
            string ls_stampcode;

            switch (e.ColumnName)
            {
                case "code":
                    // The base handler runs first; the steps below depend on its result.
                    base.dw_1_ItemChanged(sender, e);
                    if (this.is_bill_code == string.Empty)  // 不生成单号
                        return;
                    // The base stamped the typed text on the rows that a code typed before made
                    // (SetDetailKey); the new code's rows replace them.
                    ls_stampcode = e.Data;

                    // 自动产生单号  
                    // 同时修改下面分支机构的id = 客户编号，以及门店资料
                    zgConn = null;
                    // ConnectToServer fills zgConn through the ref argument.
                    this.ConnectToServer(ref zgConn);
                    // The new code's prefix is the first ai_masklen characters typed (the whole
                    // value when it is shorter).
                    ll_id = zgConn.GetServerBillid(SYS.corpid, this.is_bill_code, g.xapi.left(e.Data, this.ai_masklen), 4);
                    // With no id from the server, the handler stops here and leaves the row as the
                    // base handler left it.
                    if (ll_id == string.Empty)
                        return;
                    this.dw_1.SetItemString(e.RowNumber, "code", ll_id);
                    // The generated id has just been written, so the typed text is rejected rather
                    // than written over it, and focus may still move.
                    e.Action = Sybase.DataWindow.ItemChangedAction.RejectAndAllowFocusChange;

                    // Redraw is turned off while branch rows are deleted and refilled, then turned
                    // back on.
                    this.dw_1.Modify("datawindow.Readonly='no'");
                    dw_2.SetRedrawOff();
                    // Every branch row with an empty code, or of a code typed before, is removed
                    // first, so only one branch row is ever refilled.
                    i = dw_2.FindRow("isnull(code) or code='' or branch_id='" + ls_stampcode + "'", 1, dw_2.RowCount);
                    while (i > 0)
                    {
                        dw_2.DeleteRow(i);
                        i = dw_2.FindRow("isnull(code) or code='' or branch_id='" + ls_stampcode + "'", 1, dw_2.RowCount);
                    }

                    // The loop ends only with i not above 0, so a fresh branch row is always
                    // inserted here.
                    if (i <= 0)
                        i = dw_2.InsertRow(0);
                    // The branch's id and branch_id both take the customer id, and its code adds
                    // 01, e.g. 0012 gives 001201.
                    dw_2.SetItemString(i, "corpid", SYS.corpid);
                    dw_2.SetItemString(i, "id", ll_id);
                    dw_2.SetItemString(i, "branch_id", ll_id);
                    dw_2.SetItemString(i, "code", ll_id + "01");
                    dw_2.SetItemString(i, "state", "正常");
                    dw_2.SetRedrawOn();
                    // is_billid keeps the generated id.
                    this.is_billid = ll_id;

                    //客户门店价
                    ls_org = string.Format("select '{0}' as corpid,'{1}','{1}',code,null,null,0,0,'正常' from sys_organ order by code", EscapeSql(SYS.corpid), EscapeSql(ll_id));
                    // The query returns one text row per sys_organ code, carrying corpid, the new
                    // id twice, the organ code, two nulls and two zeros, ready for ImportString.
                    ls_sql = zg.GetSQLResult(ls_org);
                    // dw_3 rows that belonged to the previously typed code are removed before the
                    // new ones are imported.
                    i = dw_3.FindRow("client='" + ls_stampcode + "'", 1, dw_3.RowCount);
                    while (i > 0)
                    {
                        dw_3.DeleteRow(i);
                        i = dw_3.FindRow("client='" + ls_stampcode + "'", 1, dw_3.RowCount);
                    }
                    // A result of 10 characters or fewer counts as no rows, so nothing is
                    // imported.
                    if (ls_sql.Length > 10)
                        this.dw_3.ImportString(ls_sql, Sybase.DataWindow.FileSaveAsType.Text);
                    break;
                case "name":
                    i = 1;
                    while (i <= dw_2.RowCount)
                    {
                        // Null IsModified reads as 0. Rows marked 1 keep their own name, unless
                        // dw_2 holds at most one row, in which case that row is overwritten
                        // anyway.
                        ldb_temp = dw_2.IsItemNull(i, "IsModified") ? 0 : dw_2.GetItemDouble(i, "IsModified");
                        if (ldb_temp != 1 || dw_2.RowCount <= 1)
                            dw_2.SetItemString(i, "name", e.Data);
                        i = i + 1;
                    }
                    break;
                case "rate":
                    // A rate that does not parse as a decimal is rejected, and dw_2 stays
                    // unchanged.
                    if (!decimal.TryParse(e.Data, out ldc_rate))
                    {
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        return;
                    }
                    i = 1;
                    while (i <= dw_2.RowCount)
                    {
                        // The same IsModified rule as for name applies, so rows whose name was
                        // edited also keep their rate.
                        ldb_temp = dw_2.IsItemNull(i, "IsModified") ? 0 : dw_2.GetItemDouble(i, "IsModified");
                        if (ldb_temp != 1 || dw_2.RowCount <= 1)
                            dw_2.SetItemDecimal(i, "rate", ldc_rate);
                        i = i + 1;
                    }
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }

        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            switch (e.ColumnName)
            {
                case "name":
                    // This marks the branch row so that later name and rate edits in dw_1 skip it.
                    this.dw_2.SetItemDouble(e.RowNumber, "IsModified", 1);
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
        }

        public override bool ue_addtive()
        {
            int i = 0;
            string as_error = string.Empty;
            string as_color = string.Empty;
            bool result = false;
            int ll_row = 0;

            // uf_pur with A must allow the add. A refusal with an empty message returns false
            // silently.
            result = this.uf_pur("A", ref as_error);
            if (result == false)
            {
                if (as_error != string.Empty)
                    MessageBox.Show(as_error, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            this.txtInput.Visible = false;
            this.dw_1.SetRedrawOff();
            // A row found by is_FindStr with a blank code is reused; a new row is inserted only
            // when there is none.
            i = this.dw_1.FindRow(this.dw_1.is_FindStr, 1, this.dw_1.RowCount);
            if (i == 0)
            {
                i = this.dw_1.InsertRow(0);
            }
            this.dw_1.ScrollToRow(i);
            this.dw_1.il_CurrentRow = i;
            // Retrieving with an empty key leaves the detail tabs empty for the new customer.
            this.RetrieveDetail(string.Empty); // the new customer starts with empty details, as one chosen in the list gets its own
            ll_row = i;
            // The operator name is cut to its first 10 characters, e.g. a 12-character name keeps
            // 10.
            this.dw_1.SetItemString(ll_row, "operator", op_name.Substring(0,op_name.Length>10?10:op_name.Length));
            // corpid and recdate are set only where the object has those columns.
            if (this.dw_1.DataWindowColumnExists("corpid"))
                this.dw_1.SetItemString(ll_row, "corpid", SYS.corpid);
            if (this.dw_1.DataWindowColumnExists("recdate"))
                this.dw_1.SetItemDateTime(ll_row, "recdate", DateTime.Now);
            this.dw_1.Modify("DataWindow.ReadOnly='no'");
            foreach (n_dwobject dw in this.dwctrls)
            {
                // Controls that have no library or DataWindow object are skipped when making tabs
                // editable.
                if (dw.LibraryList == string.Empty || dw.DataWindowObject == string.Empty)
                    continue;
                dw.Modify("datawindow.Readonly='no'");
            }
            this.dw_1.Focus();
            // Focus goes to code, so that typing it triggers the bill id step in dw_1_ItemChanged.
            this.dw_1.SetColumn("code");
            this.dw_1.Modify("datawindow.Readonly='no'");

            this.dw_1.SetRedrawOn();
            this.dw_1.Focus();
            return true;
        }

        public override string GetDetailDataColumn(n_dwobject dwDetail)
        {
            string datacol = string.Empty;

            // dw_3, dw_4 and dw_5 all key their rows on client.
            switch (dwDetail.Name)
            {
                case "dw_3":
                case "dw_4":
                case "dw_5":

                    datacol = "client";
                    break;
                default:
                    datacol = base.GetDetailDataColumn(dwDetail);
                    break;
            }
            return datacol;
        }

        public override string GetDetailRetrieveCondition(n_dwobject dwDetail, object obj)
        {
            string filter = string.Empty;
            string current = obj as string;

            switch (dwDetail.DataWindowObject)
            {
                case "dw_batch_child":
                    // When obj is not a string, current is null, EscapeSql returns null, and the
                    // filter becomes f.code=''.
                    filter = string.Format("f.code='{0}'", EscapeSql(current));
                    break;
                default:
                    filter = base.GetDetailRetrieveCondition(dwDetail, obj);
                    break;
            }
            return filter;
        }

        public override string GetDataWindowDataColumn(n_dwobject mdc)
        {
            string datacol = string.Empty;

            if (mdc.Name == "dw_3")
            {
                datacol = "client";
            }
            else
            {
                datacol = base.GetDataWindowDataColumn(mdc);
            }
            return datacol;
        }

        public override string GetDetailDataWindowFilter(n_dwobject dwDetail, object obj)
        {
            string filter = string.Empty;
            string key = string.Empty;
            g.xdic x = null;

            // The key comes from a string as given, or from a g.xdic by dw_main's
            // CorrelationKeyColumn. In any other case it stays empty.
            if (obj is string)
            {
                key = obj as string;
            }
            else if (obj is g.xdic)
            {
                x = obj as g.xdic;
                // An empty column name or a missing entry leaves the key empty.
                if (this.dw_main.CorrelationKeyColumn != string.Empty)
                    if (x.ContainsKey(this.dw_main.CorrelationKeyColumn))
                        key = x.GetString(this.dw_main.CorrelationKeyColumn);
            }

            switch (dwDetail.Name)
            {
                case "dw_2":
                    // Matches branch codes made of the key plus at least two more characters, e.g.
                    // key 0012 matches 001201 but not 0012 or 00121.
                    filter = string.Format("code like '{0}__%'", key);
                    break;
                case "dw_4":
                case "dw_5":
                    filter = string.Format("client='{0}'", key);
                    break;
                default:
                    filter = base.GetDetailDataWindowFilter(dwDetail, obj);
                    break;
            }
            return filter;
        }
    }
}
