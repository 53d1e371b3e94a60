/*
 * Maintains cashier payment bills: a header DataWindow (dw_1), whose data the tree and footer
 * views share, and a detail DataWindow (dw_2) with one row per payment kind. Editing the cashier,
 * store or business date in the header queries that day's takings and the amounts already on
 * verified bills, and writes them to sum_acc and sum_act. Editing a detail's payment does the same
 * for that payment alone. The 自动检索 action calls a stored procedure for generated totals. It then
 * either merges them into the open unverified bill or builds and saves new bills, one per date,
 * store and cashier. Text placed into SQL goes through SqlText, and AddCondition turns
 * query-dialog fields into WHERE fragments.
 */
using System;
using System.Collections.Generic;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Threading;

namespace Jalmevik.Forest.Tiger {
    /// <summary>
    /// Bill window for the casherror_fath header table and the casherror_chi detail table, built on
    /// the generic w_basic_bill flow.
    /// </summary>
    class w_bill_casherror : w_basic_bill {

        public w_bill_casherror() {
        }

        /// <summary>
        /// RightMenuClicked declares a local of the same name, so that method neither reads nor
        /// writes this field.
        /// </summary>
        public string ls_where = string.Empty;

        public override void SetFormLayout() {
            base.SetFormLayout();
            // The panel's caption text is the same string RightMenuClicked handles as its 自动检索
            // case.
            var rightpanel = CreateHButtonPanel("自动检索", 5, 0);
            splitContainer1.Panel2.Controls.Add(rightpanel);
            rightpanel.BringToFront();
            rightpanel.Location=new Point(20,10);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void ue_initializtion() {

            // The bill code also serves as the key for GetSystemConfig here and for
            // GetServerBillid when RightMenuClicked numbers new bills.
            is_bill_code = "bill_029";
            is_bill_type = "收银员缴款单";
            // The title is the organ code from its third character onward, plus the first two
            // characters of the configured message. Substring throws if the organ code is shorter
            // than that.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_casherror_verify";
            is_cancel_proc = "up_casherror_rollback";

            DSTable = "casherror_fath";
            FathTable = "casherror_fath";
            DetailTable = "casherror_chi";
            is_query_window = "dw_bill_casherror_query";

            // All the table, procedure and bill names above are assigned before the base
            // initialization runs; the DataWindow objects are assigned after it.
            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_casherror_fath";
            dw_2.DataWindowObject = "dw_bill_casherror_chi";
            dw_3.DataWindowObject = "dw_bill_casherror_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_casherror_fath_tree";

            // Sharing makes the tree and footer display dw_1's rows instead of holding copies of
            // their own.
            dw_1.ShareData( dw_tree);
            dw_1.ShareData( dw_3);
            // Appends one empty header row, so there is a current row for dw_1_ItemChanged and
            // ue_addtive to write into.
            dw_1.InsertRow(0);
            // Same test as the one RightMenuClicked passes to DeleteEmptyRow: a detail row counts
            // as empty when it has no payment.
            dw_2.is_FindStr = "(isnull(payment) or payment='')";

        }

        /// <summary>
        /// 加上主表记录
        /// </summary>
        public override bool ue_addtive() {

            string ls_sql = string.Empty;
            // The base adds the new bill first; if it fails, nothing below runs.
            if (!base.ue_addtive()) return false;

            // On its own thread with a cloned connection, deletes sell_waste_day rows whose kd
            // also appears in sell_waste_all with a selldate within the last three days. Any
            // exception is caught and dropped, and the form does not wait for it.
            var thread=new Thread(() =>
                {
                    try {
                        using (var conn=zg.Clone() as HttpConnection) {
                            conn.Open();
                            ls_sql = "delete sell_waste_day from sell_waste_day,sell_waste_all\r\n\twhere sell_waste_all.selldate>=date_add(now(),interval -3 day) and sell_waste_all.kd=sell_waste_day.kd;";

                            conn.ExecuteSQLTransaction(ls_sql);
                        }
                    }
                    catch {
                    }
                });
            // As a background thread, it does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Start();

            // Runs right after Start, so the organ is filled in without waiting for the delete to
            // finish.
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            return true;
        }

        /// <summary>
        /// 主表欄位改變
        /// </summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e) {
            int ll_row = 0;
            DataWindowChild ldwc_1 = null;
            string ls_name = string.Empty;
            string ls_receid = string.Empty;
            DateTime ld_busdate = new DateTime(1990, 1, 1);
            string ls_sql = string.Empty;
            string ls_organ = string.Empty;
            string ls_data = string.Empty;
            decimal ldec_sumsell =0;
            double ld_return = 0;

            // Each case gathers busdate, organ and receiver. The column being edited takes its
            // value from e.Data because the row still holds the old value, and the other two come
            // from the row.
            switch (e.ColumnName) {
                case "receiver":

                    ldwc_1 = dw_1.GetChild("receiver");
                    // Looks up the typed code in the receiver dropdown's rows; a code that is not
                    // found rejects the edit.
                    ll_row = ldwc_1.FindRow(string.Format("code='{0}'", e.Data), 1, ldwc_1.RowCount);
                    if (ll_row <= 0) {
                        MsgBox.ShowError("无效的收银员编号!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    ls_name = ldwc_1.IsItemNull(ll_row, "name") ? string.Empty : ldwc_1.GetItemString(ll_row, "name");
                    // A null date becomes the 1990 placeholder, which fails the year-2000 check
                    // below and so stops the queries.
                    ld_busdate = dw_1.IsItemNull(e.RowNumber, "busdate") ? new DateTime(1990, 1, 1) : dw_1.GetItemDateTime(e.RowNumber, "busdate");
                    ls_organ = dw_1.IsItemNull(e.RowNumber, "organ") ? string.Empty : dw_1.GetItemString(e.RowNumber, "organ");
                    ls_receid = e.Data;
               
                    dw_1.SetItemString(e.RowNumber, "name", ls_name);

                    break;

                case "organ":

                    ld_busdate = dw_1.IsItemNull(e.RowNumber, "busdate") ? new DateTime(1990, 1, 1) : dw_1.GetItemDateTime(e.RowNumber, "busdate");
                    ls_organ = e.Data;
                    ls_receid = dw_1.IsItemNull(e.RowNumber, "receiver") ? string.Empty : dw_1.GetItemString(e.RowNumber, "receiver");

                    break;

                case "busdate":
                    // Only the leading ten characters, the yyyy-MM-dd part, are parsed, so any
                    // time part in e.Data is ignored.
                    ld_busdate = DateTime.Parse(e.Data.Substring(0, 10));
                    ls_organ = dw_1.IsItemNull(e.RowNumber, "organ") ? string.Empty : dw_1.GetItemString(e.RowNumber, "organ");
                    ls_receid = dw_1.IsItemNull(e.RowNumber, "receiver") ? string.Empty : dw_1.GetItemString(e.RowNumber, "receiver");

                    break;
                    
                // Leaves all three values at their defaults, so the date check below returns at
                // once.
                case "dasfsfa":
                    break;

                // Edits to any other header column trigger no queries.
                default:
                    return;
            }

            // The totals are looked up only once date, cashier and store are all known.
            if (ld_busdate < DateTime.Parse("2000-01-01")) return;
            if (ls_receid == string.Empty) return;
            if (ls_organ == string.Empty) return;

            // Two-row union. The first row sums that cashier's 付款/找钱 transactions in the store's
            // departments over the day, counting 代金券 change as zero. The second sums unbilled
            // receive_repo rows, excluding the listed operation kinds and using sum_ticket for
            // vouchers.
            ls_sql = string.Format(@"select sum(case when payment='代金券' and type='找钱' then 0 else sum_sell end) sum_sell from sell_waste_day sell_waste_all 
                        where selldate>='{0}' and selldate<date_add('{0}',interval 1 day) 
                            and type in ('付款','找钱') and receid='{1}' 
                            and depart in (select code from sys_depart where sys_depart.organ='{2}') 
					union all
					select sum(case when payment in ('代金券','折扣券') then sum_ticket else sum_sell end) from receive_repo
						where busdate='{0}' and code='{1}' and organ='{2}' and billid='' and payment not in ('单品销售','退货','更正','清除','作废','删除','授权操作')
", ld_busdate.ToString("yyyy-MM-dd"), SqlText(ls_receid), SqlText(ls_organ));
       
            var result = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            // The two union rows are added in memory; for example, 1200 from sales and 50 from
            // receive_repo gives sum_acc 1250.
            ldec_sumsell = result.Sum(row => row.GetDecimal("sum_sell"));
            dw_1.SetItemDecimal(e.RowNumber, "sum_acc", ldec_sumsell);

            // Total already paid in for this day, store and cashier, counting only bills that have
            // a verifier.
            ls_sql = string.Format(@"select sum(casherror_chi.sum_sell) from casherror_chi,casherror_fath 
                        where casherror_fath.busdate='{0}' and casherror_fath.organ='{1}' and casherror_fath.receiver='{2}'
                            and casherror_fath.verifier is not null and casherror_fath.verifier<>''
                            and casherror_chi.id=casherror_fath.id", ld_busdate.ToString("yyyy-MM-dd"), SqlText(ls_organ), SqlText(ls_receid));

            // Line breaks are stripped. An empty result means no verified bills and becomes 0, and
            // a non-numeric result rejects the edit.
            ls_data = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");

            if (ls_data == string.Empty) {
                ld_return = 0;
            }
            else {
                if (!base_function.IsNumber(ls_data)) {
                    e.Action = ItemChangedAction.Reject;
                    return;
                }

                ld_return = double.Parse(ls_data);
            }

            dw_1.SetItemDouble(e.RowNumber, "sum_act", ld_return);

            // Looks for any detail row that already has a payment.
            ll_row = dw_2.FindRow("(not isnull(payment)) and payment<>''", 1, dw_2.RowCount);
            // Only a receiver change on a bill with no filled detail rows starts auto-retrieval.
            // AcceptText first commits the pending value so that path reads the new receiver, and
            // the string sender selects the 自动检索 case.
            if ( e.ColumnName == "receiver" && ll_row <= 0 && dw_1.AcceptText() ) {
                RightMenuClicked("自动检索", e);
            }
        }

        /// <summary>
        /// 明细刷改变
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e) {
            DateTime ld_busdate = new DateTime(1990, 1, 1);
            string ls_receid = string.Empty;
            decimal ldec_sumsell = 0;
            double ld_return = 0;
            double ld_sum_sell = 0;
            double ld_act = 0;
            string ls_sql = string.Empty;
            string ls_data = string.Empty;
            string ls_organ = string.Empty;
            string ls_payment = string.Empty;
            double ld_tick = 0;

            switch (e.ColumnName) {
                case "sum_sell":

                    // Reads this row's old sum_sell, since the edited value is not yet stored.
                    ld_sum_sell = dw_2.IsItemNull(e.RowNumber, "sum_sell") ? 0 : dw_2.GetItemDouble(e.RowNumber, "sum_sell");
                    ld_act = ld_sum_sell;
                    // The DataWindow evaluates the totals with the new value swapped in for the
                    // old one. For example, sum_sell rows of 30 and 20, sum_act total 100, and the
                    // 20 edited to 25 give 30+20+100+25−20 = 155 for the header's sum_act.
                    ls_sql = dw_2.GetExpression(string.Format("sum(sum_sell for all) + sum(sum_act for all) + {0} - {1}", e.Data, ld_act.ToString()));

                    // A non-numeric result is the expression's error text. The edit is not
                    // rejected, but the method returns before the id, kd and TICK fill-in below.
                    if (!base_function.IsNumber(ls_sql)) {
                        MsgBox.ShowError(dw_2.Errmsg);
                        return;
                    }

                    dw_1.SetItemDouble(dw_1.il_CurrentRow, "sum_act", double.Parse(ls_sql));
                    break;

                case "payment":

                    // The header's store, cashier and date must all be set before a payment can be
                    // chosen; each missing one rejects the edit with its own message.
                    ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
                    ls_receid = dw_1.IsItemNull(dw_1.il_CurrentRow, "receiver") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "receiver");
                    ld_busdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "busdate") ? ld_busdate : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "busdate");

                    if (ls_organ == string.Empty) {
                        MsgBox.ShowError("请设置缴款门店!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    if (ls_receid == string.Empty) {
                        MsgBox.ShowError("请设置收银员!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    if (ld_busdate < DateTime.Parse("2000-01-01")) {
                        MsgBox.ShowError("请输入日期!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    ls_payment = e.Data;

                    // Same two-part union as the header query, narrowed to the chosen payment.
                    // Here the receive_repo part excludes no operation kinds.
                    ls_sql = string.Format(@"select sum(case when payment='代金券' and type='找钱' then 0 else sum_sell end) as sum_sell from sell_waste_day sell_waste_all 
                        where selldate>='{0}' and selldate<date_add('{0}',interval 1 day) 
                            and type in ('付款','找钱') and receid='{1}' and payment='{3}'
                            and depart in (select code from sys_depart where sys_depart.organ='{2}') 
union all
select sum(case when payment in ('代金券','折扣券') then sum_ticket else sum_sell end) from receive_repo
						where busdate='{0}' and code='{1}' and organ='{2}' and payment='{3}' and billid=''", ld_busdate.ToString("yyyy-MM-dd"), SqlText(ls_receid), SqlText(ls_organ), SqlText(ls_payment));

                    var result = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    ldec_sumsell = result.Sum(row => row.GetDecimal("sum_sell"));
                    dw_2.SetItemDecimal(e.RowNumber, "sum_acc", ldec_sumsell);

                    // Amount for this payment already on verified bills of the same day, store and
                    // cashier.
                    ls_sql = string.Format(@"select sum(casherror_chi.sum_sell) from casherror_chi,casherror_fath 
                        where casherror_fath.busdate='{0}' and casherror_fath.organ='{1}' and casherror_fath.receiver='{2}'
                            and casherror_fath.verifier is not null and casherror_fath.verifier<>''
                            and casherror_chi.payment='{3}'
                            and casherror_chi.id=casherror_fath.id", ld_busdate.ToString("yyyy-MM-dd"), SqlText(ls_organ), SqlText(ls_receid), SqlText(ls_payment));
                    
                    // An empty result counts as 0, and a non-numeric one rejects the edit.
                    ls_data = zg.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
                    
                    if (ls_data == string.Empty) {
                        ld_return = 0;
                    }
                    else {
                        if (!base_function.IsNumber(ls_data)) {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        ld_return = double.Parse(ls_data);
                    }

                    dw_2.SetItemDouble(e.RowNumber, "sum_act", ld_return);

                    break;
            }
                    
            // Reached after any detail edit that was not rejected, whatever the column. Each key
            // column is filled only if the DataWindow has it and it is still blank.
            if (dw_2.DataWindowColumnExists("id")) {
                ls_data = dw_2.IsItemNull(e.RowNumber, "id") ? string.Empty : dw_2.GetItemString(e.RowNumber, "id");
                if (ls_data == string.Empty) dw_2.SetItemString(e.RowNumber, "id", is_billid);
            }

            if (dw_2.DataWindowColumnExists("kd")) {
                ls_data = dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : dw_2.GetItemString(e.RowNumber, "kd");
                // A fresh lowercase GUID is given only when kd is blank, so a row keeps its first
                // key across later edits.
                if (ls_data == string.Empty) dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
            }

            if (dw_2.DataWindowColumnExists("TICK")) {
                ld_tick = dw_2.IsItemNull(e.RowNumber, "TICK") ? 0 : dw_2.GetItemDouble(e.RowNumber, "TICK");
                if (ld_tick <= 0) {
                    // A missing or non-positive TICK becomes row number × 100; for example, row 3
                    // gets 300.
                    ld_tick = e.RowNumber*100;
                    dw_2.SetItemDouble(e.RowNumber, "TICK", ld_tick);
                }
            }
        }

        /// <summary>
        /// 處理往右邊的菜單
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e) {

            string ls_current = string.Empty;

            string ls_id = string.Empty;
            string ls_sql = string.Empty;
            string ls_organ = string.Empty;
            string ls_code = string.Empty;
            string ls_chkid = string.Empty;
            string ls_data = string.Empty;
            string ls_where = string.Empty;
            string ls_proc = "dw_bill_casherror_data_genarate";

            DateTime ld_busdate = new DateTime(1990, 1, 1);
            DateTime ld_busdate1 = new DateTime(1990, 1, 1);
            DateTime ld_busdate2 = DateTime.Today;

            g.xdic lsv_value=null;
            g.xdic lsv_result = null;
            List<g.xdic> ll_newrow = null;
            decimal ldec_sum_act = 0;
            int ll_tick = 100;

            // The action name comes from the clicked button's Tag, or from a string sender as
            // passed by dw_1_ItemChanged.
            if (sender is Button) {
                Button cb = sender as Button;
                ls_current = cb.Tag.ToString();
            }
            else if (sender is string) {
                ls_current = sender.ToString();
            }
           
            switch (ls_current) {

                case "自动检索":

                    // The current bill is saved first; if the save fails, nothing is generated.
                    if (!ue_save()) return;
                    // An existing unverified bill limits generation to its own date, cashier and
                    // store for that single day. Otherwise the query dialog chooses the range.
                    if (is_billid != string.Empty && !ib_verify) {
                        ld_busdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "busdate") ? ld_busdate : dw_1.GetItemDateTime(dw_1.il_CurrentRow,"busdate");
                        ls_code = dw_1.IsItemNull(dw_1.il_CurrentRow, "receiver") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "receiver");
                        ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");

                        if (ld_busdate < DateTime.Parse("2000-01-01") || ls_code == string.Empty || ls_organ==string.Empty) return;
                        
                        ld_busdate1 = ld_busdate;
                        ld_busdate2 = ld_busdate;
                        ls_chkid = is_billid;
                    }
                    else {
                        lsv_value = new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today);
                        // A null result from the dialog ends the action with nothing generated.
                        lsv_result = ue_open_query(ls_proc, ls_where, lsv_value);
                        
                        if (lsv_result == null) return;

                        ld_busdate1 = lsv_result["startdate"] == null ? ld_busdate1 : lsv_result.GetDateTime("startdate");
                        ld_busdate2 = lsv_result["enddate"] == null ? ld_busdate2 : lsv_result.GetDateTime("enddate");

                        ls_organ = lsv_result.GetString("organ");
                        ls_code = lsv_result.GetString("code");

                        // A start more than seven days before the end is refused. A start exactly
                        // seven days before is still accepted.
                        if (ld_busdate1 < ld_busdate2.AddDays( -7)) {
                            MsgBox.ShowError("自动生成时间不能超过一周!");
                            return;
                        }
                    }
                    
                    ls_sql = "up_genarate_sellrepo";
                    var value = new g.xdic("organ", ls_organ, "receid", ls_code, "startdate", ld_busdate1.ToString("yyyy-MM-dd"), "enddate", ld_busdate2.ToString("yyyy-MM-dd"), "type", "");

                    // Drops rows whose payment occurs inside the comma-joined list of operation
                    // kinds. Because it is a substring test, a row with an empty payment is
                    // dropped as well.
                    ll_newrow = zg.GetProcJson(ls_sql, value).FindAll(row => !"单品销售,退货,更正,清除,作废,删除,授权操作".Contains(row.GetString("payment")));

                    if (is_billid != string.Empty && !ib_verify) {

                        dw_2.SetRedrawOff();

                        // Empty detail rows are removed before merging, so a generated payment is
                        // not added beside a blank row.
                        ls_where = "isnull(payment) or payment=''";

                        dw_2.DeleteEmptyRow(ls_where);

                        foreach (g.xdic row1 in ll_newrow) {
                            row1["corpid"] = SYS.corpid;
                            row1["id"] = is_billid;
                            row1["kd"] = base_function.GenerateGUID().ToLower();
                            // The difference is stored as sum_sell; for example, sum_acc 500 and
                            // sum_act 480 give 20.
                            row1["sum_sell"] = row1.GetDecimal("sum_acc") - row1.GetDecimal("sum_act");
                            row1["tick"] = ll_tick;

                            ls_where = "payment='" + row1.GetString("payment") + "'";
                            int i = dw_2.FindRow(ls_where, 1, dw_2.RowCount);

                            // When a detail row for this payment exists, only its sum_acc is
                            // refreshed. Other payments are imported as new rows.
                            if (i > 0) {
                                dw_2.SetItemDecimal(i, "sum_acc", row1.GetDecimal("sum_acc"));
                            }
                            else {
                                // tick was set to the old counter above, so new rows get 100, 110,
                                // 120 in turn, while matched rows leave the counter unchanged.
                                ll_tick += 10;
                                dw_2.ImportJson(row1);
                            }
                        }

                        // The header's sum_act is read from the first detail row's sum_price, or
                        // zero when that value is null or there are no rows.
                        if (dw_2.RowCount > 0) ldec_sum_act = dw_2.IsItemNull(1, "sum_price") ? decimal.Zero : dw_2.GetItemDecimal(1, "sum_price");
                        dw_1.SetItemDecimal(dw_1.il_CurrentRow, "sum_act", ldec_sum_act);
                        
                        dw_2.SetRedrawOn();
                        ue_refresh();

                        // Ends the merge path; the bill-creation code below runs only when no
                        // unverified bill is open.
                        break;
                    }
                    
                    // One group per date, store code, store, cashier and name; each group becomes
                    // one new header row.
                    var group1 = ll_newrow.GroupBy(row => new Tuple<string, string, string, string, string>(row.GetString("busdate"), row.GetString("organ_code"), row.GetString("organ"), row.GetString("code"), row.GetString("name")));
                    IEnumerable<g.xdic> rows;
                    List<g.xdic> lsc_details = new List<g.xdic>();
                    ls_id = "";

                    foreach (var grp in group1) {
                        g.xdic rw = new g.xdic();

                        rw["busdate"] = grp.Key.Item1;
                        rw["organ_code"] = grp.Key.Item2;
                        rw["organ"] = grp.Key.Item3;
                        rw["receiver"] = grp.Key.Item4;
                        rw["name"] = grp.Key.Item5;

                        // Skips the group if any casherror_fath row already exists for that date,
                        // store and cashier, verified or not.
                        ls_sql = string.Format(@"select 1 from casherror_fath where busdate='{0}' and organ='{1}' and receiver='{2}'", SqlText(rw.GetString("busdate")), SqlText(rw.GetString("organ")), SqlText(rw.GetString("receiver")));
                        ls_data = zg.GetString(ls_sql);

                        if (ls_data != string.Empty) {                            
                            continue;
                        }

                        // The first id comes from the server. Each later one strips the bill
                        // title, adds 1 and pads to six digits, so a title T followed by 000041
                        // becomes T followed by 000042.
                        if (ls_id == string.Empty) {
                            ls_id = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
                        }
                        else {
                            ls_id = is_bill_title + (int.Parse(ls_id.Replace(is_bill_title, "")) + 1).ToString().PadLeft(6, '0');
                        }

                        rw["id"] = ls_id;
                        rw["operator"] = op_name;
                        rw["recdate"] = DateTime.Now;
                        rw["bill_type"] = "收银员缴款单";

                        // Matches detail rows on date, store code, store and cashier; the name is
                        // not compared.
                        rows = ll_newrow.FindAll(row => row.GetString("busdate") == rw.GetString("busdate") && row.GetString("organ_code") == rw.GetString("organ_code") && row.GetString("organ") == rw.GetString("organ") && row.GetString("code") == rw.GetString("receiver"));

                        foreach (var row1 in rows) {
                            row1["corpid"] = SYS.corpid;
                            row1["id"] = ls_id;
                            // Each matched row gets the new bill id. Further down, details are
                            // picked by a non-empty id, so rows of skipped groups stay out.
                            row1["sum_sell"] = row1.GetDecimal("sum_acc") - row1.GetDecimal("sum_act");
                            row1["kd"] = base_function.GenerateGUID().ToLower();
                            row1["tick"] = 100;
                        }

                        rw["sum_acc"] = rows.Sum(row => row.GetDecimal("sum_acc"));
                        // sum_act plus sum_sell, where each sum_sell is sum_acc − sum_act, equals
                        // the total sum_acc; for example, 480 + 20 = 500.
                        rw["sum_act"] = rows.Sum(row => row.GetDecimal("sum_act")) + rows.Sum(row => row.GetDecimal("sum_sell"));
                        // The store code is replaced with the current organ only after grouping
                        // and matching have used the procedure's value.
                        rw["organ_code"] = SYS.organ_code;
                        lsc_details.Add(rw);
                    }

                    // Only when at least one new bill was built are the views cleared, filled with
                    // the new headers and details, and saved. A failed save shows an error but the
                    // display is still updated.
                    if (lsc_details.Count > 0) {

                        dw_1.SetRedrawOff();
                        dw_2.SetRedrawOff();
                        dw_2.Reset();
                        dw_2.ResetUpdateStatus();
                        BillRetrieved.Clear();

                        dw_2.DeleteEmptyRow("");
                        var details = ll_newrow.FindAll(row => row.GetString("id") != string.Empty);
                        dw_2.ImportJson(details);

                        dw_1.DeleteEmptyRow("");
                        dw_1.ImportJson(lsc_details);

                        var bills = lsc_details.Select(row => row.GetString("id"));
                        // BillRetrieved is cleared above and then holds exactly the ids of the
                        // bills created here.
                        BillRetrieved.AddRange(bills);

                        if (!ue_save()) {
                            MsgBox.ShowError("数据保存失败!");
                        }

                        if (dw_1.RowCount > 0) {
                            dw_1.ScrollToRow(1);
                            ls_id = dw_1.IsItemNull(1, "id") ? string.Empty : dw_1.GetItemString(1, "id");
                            // Shows only the details of the first header row.
                            dw_2.SetFilter("id='" + ls_id + "'");
                            dw_2.Filter();
                        }
                       
                        ue_setMenu("m_save", "enabled", "true");
                        dw_2.SetRedrawOn();
                        dw_1.SetRedrawOn();
                    }

                    break;

                // Any other action is handled by the base window.
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value stays inside a quoted SQL string. For
        /// example, a'b becomes a''b and a\b becomes a\\b; null gives an empty string.
        /// </summary>
        private static string SqlText(string value) {
            return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
        }


        #region 添加过滤条件

        /// <summary>
        /// Turns one query-dialog field into a WHERE fragment that starts with " and ".
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value) {

            string ls_condition = string.Empty;
            // Full-width spaces are turned into normal ones before trimming, so a value of only
            // such spaces counts as empty and adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();

            if (ls_item == string.Empty) return ls_condition;
            if (ls_value == string.Empty) return ls_condition;

            // Field names match case-insensitively. Cashier and store match by prefix, the two
            // dates are inclusive bounds on busdate, and other fields go to the base.
            switch (ls_item.ToLower()) {
                case "code":
                    ls_condition = string.Format(" and casherror_fath.receiver like '{0}%' ", SqlText(ls_value));
                    break;

                case "organ":
                    ls_condition = string.Format(" and casherror_fath.organ like '{0}%' ", SqlText(ls_value));
                    break;

                case "busdate1":
                    ls_condition = string.Format(" and casherror_fath.busdate>='{0}' ", SqlText(ls_value));
                    break;

                case "busdate2":
                    ls_condition = string.Format(" and casherror_fath.busdate<='{0}' ", SqlText(ls_value));
                    break;

                default:
                    ls_condition = base.AddCondition(ls_item, ls_value);
                    break;

            }

            return ls_condition;
        }


        #region 輸入字段名,返回時需要添加的條件
        /// <summary>
        /// A "code" field adds no detail condition. This match is case-sensitive, unlike
        /// AddCondition, and every other field goes to the base.
        /// </summary>
        public override string AddDetailCondition(string ls_item, string ls_data) {
            string ls_condition = string.Empty;

            switch (ls_item) {
                case "code":
                    ls_condition = string.Empty;

                    break;
                default:
                    ls_condition = base.AddDetailCondition(ls_item, ls_data);
                    break;
            }

            return ls_condition;
        }
        #endregion

        #endregion
    }
}
