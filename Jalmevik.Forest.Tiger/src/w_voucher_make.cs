/*
 * Lists source bills by voucher type and turns the selected, not yet voucherised bills into
 * accounting vouchers. The left list (dw_tree) holds one row per verified voucher definition.
 * Choosing a row sets the type's SQL restriction, table prefix and report layout, then shows that
 * type's bills from the text cached in `data`. A double-click or the retrieve button queries the
 * server, and GetOtherResult caches the result and writes the counts back to the tree row. The
 * generate button groups the checked rows by organ and month and passes each group to
 * n_voucher_make, then marks the rows with the operator and clears the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;

using static Jalmevik.Forest.Tiger.Program;

namespace Jalmevik.Forest.Tiger {
    /// <summary>
    /// Bill list window whose state is shared by the handlers below. bill_type, is_where,
    /// is_bill_type and DSTable are all set together in dw_tree_RowFocusChanged, and the retrieval
    /// and generation code reads them from there.
    /// </summary>
    internal class w_voucher_make : w_basic_list {
        /// <summary>
        /// Maker filter applied to dw_report after every load or query. The default shows only rows
        /// whose maker is null or empty, which matches the default "未生成" radio choice.
        /// </summary>
        public String is_Filter = "(isnull(maker) or maker='')";
        public String is_bill_type = string.Empty;
        public string bill_type = string.Empty;
        /// <summary>
        /// Extra SQL fragment, starting with " and ", that AddOperatorPurCondition adds to the
        /// retrieval statement so that only the source bill types mapped to the selected voucher
        /// type come back.
        /// </summary>
        public string is_where = string.Empty;
        /// <summary>
        /// Voucher rule rows from the definition header/detail join, loaded once in OnLoad and
        /// handed unchanged to every StartMakeVoucher call as pb["rule"].
        /// </summary>
        public List<g.xdic> list = null;
        /// <summary>
        /// True merges all ids of an organ/month group into one voucher request. False sends one
        /// request per bill. The checkbox handler keeps it current.
        /// </summary>
        public bool ib_union = true;
        /// <summary>
        /// Cache of retrieved bill data as tab-separated text, keyed by bill type. A null entry
        /// means the type has not been retrieved yet, or must be retrieved again after vouchers
        /// were made.
        /// </summary>
        public g.xdic data = null;
        

        /// <summary>
        /// Sets the toolbar menu entries and names dw_report as the main DataWindow for the base
        /// list window.
        /// </summary>
        public w_voucher_make() {
            is_MenuItems = "m_tree,m_delete,m_saveas,m_query,m_savexls,m_print,m_close";
            is_main_dw = "dw_report";
        }
        protected override void OnLoad(EventArgs e) {
            string ls_sql = string.Empty;
            // The cache is created before base.OnLoad so it already exists if the base load runs
            // any handler that reads data[bill_type].
            data = new g.xdic();
            base.OnLoad(e);
            ls_sql = @"select
	 KD_VOUCHER_SET_FATH.ID,
	 KD_VOUCHER_SET_FATH.BILLTYPE,
	 KD_VOUCHER_SET_FATH.JYFS,
	 KD_VOUCHER_SET_FATH.REMARK,
	 KD_VOUCHER_SET_FATH.TYPE as ftype,
	 KD_VOUCHER_SET_FATH.ACCTYPE,
	 KD_VOUCHER_SET_FATH.BILL_TYPE,
	 KD_VOUCHER_SET_CHI.CODE,
	 KD_VOUCHER_SET_CHI.FDC,
	 KD_VOUCHER_SET_CHI.NOTES,
	 KD_VOUCHER_SET_CHI.SOURCE,
	 KD_VOUCHER_SET_CHI.TYPE,
	 KD_VOUCHER_SET_CHI.NO,
	 KD_VOUCHER_SET_CHI.TYPE1,
	 KD_VOUCHER_SET_CHI.TYPE2,
	 KD_VOUCHER_SET_CHI.SORT
FROM KD_VOUCHER_SET_FATH,KD_VOUCHER_SET_CHI
WHERE 
	KD_VOUCHER_SET_FATH.ID=KD_VOUCHER_SET_CHI.ID
ORDER BY KD_VOUCHER_SET_FATH.ID,
	KD_VOUCHER_SET_CHI.NO";
            // Every definition's detail lines are loaded, ordered by definition id and line NO.
            // Selection by type happens later inside n_voucher_make.
            list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            RemoveObjectList += ",dw_tree,";
        }
        /// <summary>
        /// Builds the top panel from left to right: maker filter radios, the merge checkbox, the
        /// select/clear/generate buttons and the retrieve button. Each group is placed 10 pixels to
        /// the right of the previous one and centred vertically.
        /// </summary>
        public override void SetFormLayout() {
            var gb  = (GroupBox)null;
            var gb_last = (GroupBox)null;
            base.SetFormLayout();
            splitContainer1.SplitterDistance = 160;
            panel1.Visible = true;
            QuickBox.Visible = false;
            label1.Visible = false;
            // The radio texts are the same values that radio_CheckedChanged switches on. "未生成" is
            // selected first, to match the initial is_Filter.
            gb = CreateHRedioBox("未生成,已生成,全部","未生成", 10, "");
            panel1.Controls.Add(gb);
            gb.Location = new Point(20, (panel1.Height - gb.Height) / 2);
            gb.Text = "过滤";
            gb_last = gb;
            // The checkbox drives ib_union through chk1_CheckedChanged.
            gb = CreateHCheckBox("合并生成凭证", "合并生成凭证", 5, "", 0, 16);
            panel1.Controls.Add(gb);
            gb.Location = new Point(gb_last.Right + 10, (panel1.Height - gb_last.Height) / 2);
            gb.Text = "";
            gb_last = gb;
            // These captions match the tags handled in RightMenuClicked: select all, clear all and
            // generate.
            gb = CreateHButton("全选,全否,开始生成凭证", 5, 0);
            panel1.Controls.Add(gb);
            gb.Location = new Point(gb_last.Right + 10, (panel1.Height - gb_last.Height) / 2);
            gb.Text = "";
            gb_last = gb;

            gb = CreateHButton("检索票据", 5, 0);
            panel1.Controls.Add(gb);
            gb.Location = new Point(gb_last.Right + 10, (panel1.Height - gb_last.Height) / 2);
            gb.Text = "";

            // The report sits 5 pixels below the panel and gets only a vertical scrollbar.
            dw_report.Location = new Point(5, panel1.Bottom + 5);
            dw_report.ScrollBars = DataWindowScrollBars.Vertical;


        }
        /// <summary>
        /// Loads the type list and sets up the editable report, then shows the first type as if the
        /// user had focused row 1.
        /// </summary>
        public override void ue_initializtion() {
            string ls_sql = string.Empty;
            string warn_text = string.Empty;
            base.ue_initializtion();

            is_query_window = "dw_bill_treasurer_query"; // 条件查询窗口
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_make_billlist";
            dw_report.Modify("DataWindow.ReadOnly='no'");

            dw_tree.DataWindowObject = "dw_voucher_billlist";
            dw_tree.SetRowFocusIndicator(RowFocusIndicator.Hand);
            // NO and the three amount columns start as 0. GetOtherResult later fills amou_total,
            // amou_voucher and amou_novoucher with row counts for a retrieved type. Only
            // definitions with a non-empty verifier are listed.
            ls_sql = "select ID,billtype,BILLTYPE as bill_type,0 as NO,0 as amou_total,0 as amou_voucher,0 as amou_novoucher";
            ls_sql += " from KD_VOUCHER_SET_FATH";
            ls_sql += " where verifier is not null and verifier<>'' order by id,billtype";
            List<g.xdic> ld_dddw = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            dw_tree.SetRedrawOff();
            dw_tree.Reset();
            dw_tree.ImportJson(ld_dddw);
            dw_tree.SetRedrawOn();
            // With no definitions, one blank row is inserted. Its billtype is null, so the focus
            // handler called below returns without touching dw_report.
            if (dw_tree.RowCount == 0) dw_tree.InsertRow(0);
            if (dw_tree.RowCount > 0) {
                dw_tree.ScrollToRow(1);
                // The handler is invoked directly so the first type's layout, filter and cached
                // rows are applied when the window opens.
                RowFocusChangedEventArgs e = new RowFocusChangedEventArgs(1);
                dw_tree_RowFocusChanged(dw_tree, e);
            }
        }

        /// <summary>
        /// Switches the report to the focused voucher type. The type text picks the source bill
        /// types (is_where), the table prefix used by AddCondition (DSTable), the report layout
        /// (dwo) and, for internal transfers, an extra resume filter. An unknown type leaves the
        /// report unchanged. Note that bill_type has already been updated by then.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e) {
            string ls_type = string.Empty;
            string dwo = string.Empty;
            string json = string.Empty;
            string filts = string.Empty;
            if (e.RowNumber <= 0) return;
            // A null or empty billtype, such as the blank placeholder row, stops here before any
            // state is changed.
            ls_type = dw_tree.IsItemNull(e.RowNumber, "billtype") ? string.Empty : dw_tree.GetItemString(e.RowNumber, "billtype");
            if (ls_type == string.Empty) return;
            dwo = "dw_make_billlist";
            is_query_window = "dw_bill_treasurer_query";
            bill_type = ls_type;
            is_bill_type = string.Empty;
            // All types read from billdata_fath use dw_make_billlist, except loss and overflow,
            // which use dw_make_loselist. Types read from account and pay_record each get their
            // own layout and an empty or pay_record-specific is_where.
            switch(bill_type) {
                case "进货单":
                    is_where = " and billdata_fath.bill_type in ('商品验收单','通讯类验收单') ";
                    DSTable = "billdata_fath";
                break;
                case "退货单":
                    is_where = " and billdata_fath.bill_type in ('商品退货单') ";
                    DSTable = "billdata_fath";
                break;
                case "报损单":
                    is_where = " and billdata_fath.bill_type in ('商品报损单') ";
                    dwo = "dw_make_loselist";
                    DSTable = "billdata_fath";
                break;
                case "报溢单":
                    is_where = " and billdata_fath.bill_type in ('商品报溢单') ";
                    dwo = "dw_make_loselist";
                    DSTable = "billdata_fath";
                break;
                case "成本调整单":
                    is_where = " and billdata_fath.bill_type in ('成本调整单','销售成本调整单') ";
                    DSTable = "billdata_fath";
                break;
                case "内部调出":
                    is_where = " and billdata_fath.bill_type in ('商品调拨单','商品配送单','商品退库单') ";
                    DSTable = "billdata_fath";
                    // Both transfer directions share the same source bill types. Only this resume
                    // clause, added to the client-side filter, separates outgoing from incoming.
                    is_bill_type = " resume='内部调出' ";
                break;
                case "内部调入":
                    is_where = " and billdata_fath.bill_type in ('商品调拨单','商品配送单','商品退库单') ";
                    DSTable = "billdata_fath";
                    is_bill_type = " resume='内部调入' ";
                break;
                case "销售":
                    is_where = "";
                    dwo = "dw_make_acclist";
                    DSTable = "account";
                break;
                case "联营成本结转虚入库":
                    is_where = "";
                    dwo = "dw_make_lycblist";
                    DSTable = "account";
                break;
                case "销售成本结转":
                    is_where = "";
                    dwo = "dw_make_xscblist";
                    DSTable = "account";
                break;
                case "付款单":
                    is_where = " and pay_record.bill_type='付款记录单' ";
                    dwo = "dw_make_pay_record_list";
                    DSTable = "pay_record";
                break;
                case "税票记录单":
                    is_where = " and pay_record.bill_type='税票记录单' ";
                    dwo = "dw_make_pay_record_list";
                    DSTable = "pay_record";
                break;
                default:
                    dwo = string.Empty;
                break;
            }
            // Reached only for unlisted types. The report keeps showing the previous type.
            if (dwo == string.Empty) return;
            dw_report.SetRedrawOff();
            // The layout is replaced, and its child lists reloaded, only when the type needs a
            // different object. Switching between two billdata_fath types that share
            // dw_make_billlist keeps the object and only reloads rows.
            if (dw_report.DataWindowObject != dwo) {
                dw_report.DataWindowObject = dwo;
                DataWindowChildLoadInfo(null, "dw_report", "", "local", "no", "no");
            }
            dw_report.Reset();
            // Rows come only from the cache here. A type that was never retrieved shows an empty
            // report until it is double-clicked or the retrieve button is pressed.
            if (data[bill_type] != null) {
                json = data[bill_type] as string;
                if (json != null && (json != string.Empty )) dw_report.ImportString(json, FileSaveAsType.Text);
            }
            // Imported rows are marked unmodified so the cached data is not treated as pending
            // changes.
            dw_report.ResetUpdateStatus();
            filts = is_Filter;
            // The transfer filter (is_bill_type) is added to the generated/not-generated filter.
            // It is set only for the two internal transfer types.
            if (is_bill_type != string.Empty) filts += (filts == string.Empty ? "" : " and ") + is_bill_type;
            dw_report.SetFilter(filts);
            dw_report.Filter();
            // A blank row is inserted when the filter leaves nothing visible, so the grid always
            // has one row.
            if (dw_report.RowCount == 0) dw_report.InsertRow(0);
            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// Retrieves the double-clicked type from the server, but only when nothing is cached for
        /// it. Clicks on the DataWindow background, on an unnamed object or outside the row range
        /// are ignored.
        /// </summary>
        public override void dw_tree_DoubleClick(object sender, EventArgs e) {
            ObjectAtPointer dwoap = dw_tree.ObjectUnderMouse;
            string objname = dwoap.Gob.Name;
            if (objname.ToUpper() == "DATAWINDOW") return;
            if (objname.ToLower() == string.Empty) return;
            if (dwoap.RowNumber <= 0 || dwoap.RowNumber > dw_tree.RowCount) return;
            bill_type = dw_tree.GetItemString(dwoap.RowNumber, "billtype");
            if (bill_type != string.Empty) {
                // A cached type is not fetched again here. The retrieve button calls
                // RemoteRetreive unconditionally instead.
                if (data[bill_type] == null) RemoteRetreive();
            }
        }

        /// <summary>
        /// Re-runs the query with the stored criteria in jquery instead of opening the query
        /// dialog, then applies the same combined filter as the focus handler.
        /// </summary>
        public void RemoteRetreive() {
            DateTime ld_start = new DateTime(1990, 1, 1);
            DateTime ld_end = new DateTime(2099, 12, 31);
            g.xdic ls_query = new g.xdic();
            ls_query = jquery;
            ue_query(ls_query, null, false);

            string filts = is_Filter;
            if (is_bill_type != string.Empty) filts += (filts == string.Empty ? "" : " and ") + is_bill_type;
            dw_report.SetFilter(filts);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }
        /// <summary>
        /// Opens the query window for the current type. Cancelling it (a null result) returns false
        /// before any redraw is switched off. Otherwise it queries and re-applies the maker and
        /// transfer filters.
        /// </summary>
        public override bool ue_query() {
            bool res = false;
            g.xdic ls_query = new g.xdic();
            string filts = string.Empty;
            ls_query = ue_open_query(is_query_window, "",null);
            if (ls_query == null) return false;
            dw_report.SetRedrawOff();
            res = ue_query(ls_query, null,false);
            filts = is_Filter;
            if (is_bill_type != string.Empty) filts += (filts == string.Empty ? "" : " and ") + is_bill_type;
            dw_report.SetFilter(filts);
            dw_report.Filter();
            dw_report.SetRedrawOn();
            return res;
        }
        /// <summary>
        /// Turns one query field into an SQL fragment prefixed with DSTable. Backslashes are
        /// doubled and single quotes doubled, so a value such as O'B becomes O''B inside the
        /// literal.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value) {
            string ls_table = DSTable == string.Empty ? string.Empty : DSTable + ".";
            string ls_esc = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            switch (ls_item.ToLower()) {
                case "id":
                    // The sales lists (of account) are one row a store and day: the lines of that bill.
                    return string.Format(" and {0}{1} like '{2}%' ", ls_table, DSTable == "account" ? "billid" : "id", ls_esc);
                case "remark":
                case "operator":
                case "verifier":
                    // Remark is a contains match ('%value%'), while operator and verifier are
                    // exact matches. For the account table these fields fall through to the base
                    // implementation.
                    if (DSTable != "account") return string.Format(ls_item == "remark" ? " and {0}remark like '%{2}%' " : " and {0}{1}='{2}' ", ls_table, ls_item.ToLower(), ls_esc);
                    break;
            }
            return base.AddCondition(ls_item, ls_value);
        }
        /// <summary>
        /// Adds the type's is_where restriction after the base operator permission condition, so a
        /// query on "进货单" only returns the two acceptance bill types.
        /// </summary>
        public override string AddOperatorPurCondition(string as_sql, string as_operator) {
            as_sql = base.AddOperatorPurCondition(as_sql, as_operator);
            if (is_where != string.Empty) as_sql = base_function.gf_add_where(as_sql, is_where);
            return as_sql;
        }
        /// <summary>
        /// Caches the rows in dw_temp as the current type's data text and updates that type's
        /// counts in the tree. The tree row is found by billtype, and nothing changes when no row
        /// matches.
        /// </summary>
        public override bool GetOtherResult(IForestConnection zg1, g.xdic qs) {
            string dso = string.Empty;
            string filts = string.Empty;
            int row = 0;
            string sql = string.Empty;
            if (bill_type != string.Empty && dw_temp.DataWindowObject != string.Empty) {
                dso = dw_temp.Describe("DataWindow.Data");
                if (dso.Length<0) return true;
                data[bill_type] = dso;
                var row1=new g.xdic();
                row1["billtype"] = bill_type;
                // Example: 10 retrieved rows of which 3 have a null or empty maker give amou_total
                // 10, amou_novoucher 3 and amou_voucher 7.
                row1["amou_total"] = dw_temp.RowCount;
                filts = "maker = '' or isnull(maker)";
                row1["amou_novoucher"] = dw_temp.GetRowcount(filts);
                row1["amou_voucher"] = row1.GetDecimal("amou_total") - row1.GetDecimal("amou_novoucher");
                sql = string.Format("billtype='{0}'",bill_type);
                row = dw_tree.FindRow(sql, 1, dw_tree.RowCount);
                if (row > 0) {
                    dw_tree.SetRedrawOff();
                    dw_tree.SetItemJson(row,row1);
                    dw_tree.SetRedrawOn();
                }
            }
            return true;
        }
        /// <summary>
        /// Re-applies the maker filter combined with the transfer clause to rows already loaded,
        /// without querying again.
        /// </summary>
        public void uf_Filter() {
            string filts = is_Filter;
            if (is_bill_type != string.Empty) filts += (filts == string.Empty ? "" : " and ") + is_bill_type;
            dw_report.SetRedrawOff();
            dw_report.SetFilter(filts);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }
        /// <summary>
        /// Only the radio being checked acts, because the one being unchecked also raises this
        /// event. "全部" clears the maker filter, leaving just the transfer clause for the transfer
        /// types.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e) {
            string tagg = string.Empty;
            if (!(sender as RadioButton).Checked) return;
            tagg = (sender as RadioButton).Tag.ToString();
            switch (tagg) {
                case "未生成":
                is_Filter = "(isnull(maker) or maker='')";
                break;
                case "已生成":
                is_Filter = "maker<>''";
                break;
                case "全部":
                is_Filter = "";
                break;
            }
            uf_Filter();
        }
        /// <summary>
        /// Handles the panel buttons by their tag. Any other tag, and menu items that are not
        /// buttons (leaving the tag empty), go to the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string filters = string.Empty;
            string pgoods = string.Empty;
            int row = 0;
            string tag = string.Empty;
            string account_id = string.Empty;
            string ls = string.Empty;
            string wmsg = string.Empty;
            string book = bill_type;
            string resume = string.Empty;
            // The merge flag is copied once, so toggling the checkbox while generation runs does
            // not change this run.
            bool ib_union = this.ib_union;
            IEnumerable<string> idss = new List<string> { }; //id信息
            var sid = new StringBuilder();
            object ls_val = null;
            List<g.xdic> ld_result = new List<g.xdic>();
            var n_vch = (n_voucher_make)null;
            int li_count = 0;
            String filter_str = string.Empty;
            string bf = string.Empty;
            DateTime ld_busdate = System.DateTime.Today;
            DateTime ld_startdate = System.DateTime.Today;
            DateTime ld_enddate = System.DateTime.Today;
            string ls_sql = string.Empty;
            string junk;
            Button bt;

            if (sender is Button) {
                bt = sender as Button;
                tag = bt.Tag.ToString();
            }
            switch (tag) {
                case "全选":
                dw_report.SetRedrawOff();
                // Select-all skips rows that already have a maker, so bills that already have a
                // voucher are never checked again.
                for (row = 1; row <= dw_report.RowCount; row++) {
                    junk = dw_report.IsItemNull(row, "maker") ? string.Empty : dw_report.GetItemString(row, "maker");
                    if (junk != string.Empty) continue;
                    dw_report.SetItemDouble(row, "ifchoosed",1d);
                }
                dw_report.SetRedrawOn();
                break;
                case "全否":
                    dw_report.SetRedrawOff();
                    for (row = 1; row <= dw_report.RowCount; row++) {
                        dw_report.SetItemDouble(row, "ifchoosed",0d);
                    }
                    dw_report.SetRedrawOn();
                break;
                case "开始生成凭证":
                //检查是否选择需要生成凭证票据
                row = dw_report.FindRow("ifchoosed=1 and id<>'' and (not isnull(id))", 1, dw_report.RowCount);
                if (row <= 0) {
                    MsgBox.Show("无票据选中，请选择需要生成的票据！");
                    return;
                }
                u_infobox.setinfo("正在生成凭证,请稍候...");

                // The voucher maker is created for the current type and given the connection,
                // operator and organisation values before any voucher is made.
                n_vch = n_voucher_make.CreateObject(book) as n_voucher_make;
                n_vch.zg = this.zg;                
                n_vch.Operator = this.op_name;
                n_vch.is_corpid = SYS.corpid;
                n_vch.OrganCode = SYS.organ_code;
                // il_sortlen is 4 for one specific corpid and 2 for all others.
                n_vch.il_sortlen = SYS.corpid == "502081"?4:2;
                // Only rows that are checked, have no maker and have a non-empty id are exported,
                // so a checked row that already has a maker is left out here even though the
                // FindRow above accepted it.
                var ld_filter = dw_report.ExportJson(1, dw_report.RowCount, "ifchoosed=1 and (isnull(maker) or maker='') and id<>''", "");

                switch (book) {
                    case "进货单":
                    resume = "进货";
                    break;
                    case "退货单":
                    resume = "退货";
                    break;
                    case "报损单":
                    resume = "报损";
                    break;
                    case "报溢单":
                    resume = "报溢";
                    break;
                    case "销售":
                    resume = "销售";
                    break;
                    case "内部调出":
                    resume = "内部调出";
                    break;
                    case "内部调入":
                    resume = "内部调入";
                    break;
                    case "成本调整单":
                    resume = "进货成本调整";
                    break;
                    case "联营成本结转虚入库":
                    resume = "联营成本";
                    break;
                    case "销售成本结转":
                    resume = "销售成本结转";
                    break;
                    case "税票记录单":
                    resume = "税票记录单";
                    break;
                    case "付款单":
                    resume = "付款单";
                    break;
                }
                // For every type except "付款单", rows are grouped by organ and month, with busdate
                // sent as the month's first day and an unbounded date window. For "付款单" the key
                // also holds the row's busdate string, its id as prefix and a one-day window, so
                // each payment bill tends to form its own group. The rows are then re-selected by
                // organ, month, id prefix (an empty prefix matches all) and the window.
                var group = ld_filter.GroupBy(r => new Tuple<string, string,string,string,DateTime,DateTime>(r.GetString("organ"), r.GetDateTime("busdate").ToString("yyyy-MM"), resume == "付款单" ? r.GetString("busdate") : r.GetDateTime("busdate").ToString("yyyy-MM-01"), resume == "付款单"?r.GetString("id") : "",resume == "付款单" ? r.GetDateTime("busdate"):new DateTime(2000,1,1),resume == "付款单" ? r.GetDateTime("busdate").AddDays(1):new DateTime(2099,12,31)));
                foreach (var grp in group) {
                    bf = grp.Key.Item2;
                    // Item2 is "yyyy-MM", so appending "-01" parses to the first day of the
                    // group's month, which bounds the month range in the row search.
                    ld_busdate = DateTime.Parse(bf + "-01");
                    ld_startdate = grp.Key.Item5;
                    ld_enddate = grp.Key.Item6;

                    //按单个门店及月（日期）进行分次生成凭证
                    var rows = ld_filter.FindAll(r => r.GetString("organ") == grp.Key.Item1 && r.GetDateTime("busdate") >= ld_busdate &&
                            r.GetDateTime("busdate") < ld_busdate.AddMonths(1) && r.GetString("id").StartsWith(grp.Key.Item4) && r.GetDateTime("busdate") >= ld_startdate && r.GetDateTime("busdate") < ld_enddate);
                    // Example: rows with ids A1 and A2 give one entry "'A1','A2'" when merging, or
                    // two entries "'A1'" and "'A2'" otherwise. Each entry is used both as an SQL
                    // IN list and as the voucher's billinfo.
                    if (ib_union == true) {
                        idss = new List<string> { "'" + string.Join("','", rows.Select(r => r.GetString("id").Replace("'", "''"))) + "'" };
                    } else {
                        idss = rows.Select(r => "'" + r.GetString("id").Replace("'", "''") + "'");
                    }

                    foreach (var idj in idss) {
                        // Entries shorter than five characters are skipped, such as the "''"
                        // produced when the merged row set is empty.
                        if (idj.Length < 5) continue;
                        g.xdic pb = new g.xdic();
                        pb["organ"] = grp.Key.Item1;
                        pb["billinfo"] = idj;
                        pb["resume"] = resume;
                        pb["billtype"] = book;
                        pb["rule"] = list;
                        pb["busdate"] = grp.Key.Item3;
                        // Account subjects are prepared for the group's organ and "yyyy-MM" month
                        // before each voucher request.
                        n_vch.GetAccountSub(grp.Key.Item1,grp.Key.Item2);
                        try {
                            //检查已存在票据记录,退出,
                            ls_sql = string.Format("select billid from kd_voucher_log where billid in ({0}) and kd in (select kd from kd_voucher_fath);",idj);
                            junk = zg.GetSQLResult(ls_sql);
                            // Any result of five or more characters is treated as an existing
                            // voucher log for these bills. The message shows at most 100
                            // characters, and the method returns at once, so vouchers already made
                            // earlier in this run are kept.
                            if (junk.Length >= 5) {
                                if (junk.Length > 100) junk = junk.Substring(0,100);
                                MsgBox.ShowError("以下票据已经生成过凭证:\r\n" + junk);
                                return;
                            }

                            ls_val = n_vch.StartMakeVoucher(pb);
                            ld_result.Add(ls_val as g.xdic);
                            li_count = 0;
                            // Quotes are stripped and the list is wrapped in commas, so
                            // "'A1','A2'" becomes ",A1,A2,". Matching ",id," inside it hits only
                            // whole ids, so A1 does not match A10.
                            filter_str = string.Format("(',{0},' like '%,' + id +',%')", idj.Replace("'",""));
                            li_count = dw_report.FindRow(filter_str, li_count + 1, dw_report.RowCount);
                            // Each matching row gets the operator as maker and is unchecked, so it
                            // disappears under the default not-generated filter and cannot be
                            // selected again.
                            while (li_count > 0) {
                                dw_report.SetItemString(li_count, "maker", op_name);
                                dw_report.SetItemDouble(li_count, "ifchoosed",0d);
                                // The search stops at the last row, because starting FindRow past
                                // RowCount is not allowed.
                                if (li_count == dw_report.RowCount) {
                                    break;
                                } else {
                                    li_count = dw_report.FindRow(filter_str, li_count + 1, dw_report.RowCount);
                                }
                            }
                        } catch (Exception ex) {
                            MsgBox.ShowError(ex.Message);
                            return;
                        }
                    }
                }
                u_infobox.setinfo("");
                MsgBox.Show("凭证生成成功!");
                //根据结果打开凭证查询
                OpenChildWindow("w_bill_voucher", "M", "记帐凭证查询", "", ld_result, true, null);
                // The type's cache is cleared, so the next double-click re-retrieves bills with
                // their new maker values and refreshes the tree counts.
                data[bill_type] = null;
                break;
                case "检索票据":
                    // Always queries again, even when data for the type is cached.
                    RemoteRetreive();
                break;
                default:
                    base.RightMenuClicked(sender, e);
                break;

            }

        }

        /// <summary>
        /// Keeps the type list read-only and the report editable, because the ifchoosed column is
        /// edited there. The report is only modified once it has a library and object.
        /// </summary>
        public override bool ue_refresh() {
            dw_tree.SetRedrawOff();
            dw_tree.Modify("DataWindow.Readonly='yes'");
            if (dw_report.LibraryList != string.Empty && dw_report.DataWindowObject != string.Empty) dw_report.Modify("datawindow.Readonly='no'");
            dw_tree.SetRedrawOn();
            dw_report.SetRedrawOn();
            return true;
        }
        /// <summary>
        /// Closing never asks to save, since checked flags and makers changed on screen are not
        /// stored by this window.
        /// </summary>
        public override bool ue_CloseQuery() {
            return true;
        }
        /// <summary>
        /// Keeps ib_union in step with the merge checkbox. Senders that are not checkboxes are
        /// ignored.
        /// </summary>
        public override void chk1_CheckedChanged(object sender, EventArgs e) {
            if (!(sender is CheckBox)) return;
            CheckBox cb = sender as CheckBox;
            ib_union = cb.Checked;
        }

    }

}
