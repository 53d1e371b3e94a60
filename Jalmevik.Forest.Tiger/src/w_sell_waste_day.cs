/*
 * Till-log report for sell_waste_day rows. A radio group switches between line detail, per-receipt
 * summary and payment detail views, and a quick-menu action pushes electronic receipts.
 * AddCondition turns query keys into an escaped WHERE fragment; receipt-wide keys become s1
 * subqueries over the table chosen from is_tbname or the window name, and the shared s1 date
 * condition is filled into their markers at the end. radio_CheckedChanged sets the DataWindow
 * object, the summary expression and the FROM clause, and it also sets is_tbname so later
 * subqueries read the same table. CheckQuery asks for confirmation before long date ranges, and
 * double-clicking a detail row opens that row's receipt details.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Jalmevik.Forest;

    internal class w_sell_waste_day : w_basic_zgreport
    {
        /// <summary>
        /// Table used by the s1 subqueries in AddCondition. While it is empty, the window name
        /// decides; radio_CheckedChanged sets it.
        /// </summary>
        public string is_tbname = string.Empty;
        /// <summary>
        /// Last 营业中 or 营业后 choice from the radio group; radio_CheckedChanged treats an empty value
        /// as 营业中 when it rewrites the SQL.
        /// </summary>
        public string is_type = string.Empty;
        /// <summary>
        /// SQL text read when the w_sell_waste_disc variant rewrites its FROM clause in
        /// radio_CheckedChanged.
        /// </summary>
        public string is_sql = string.Empty;

        public w_sell_waste_day()
        {
            // Registers one window setting, SellhzType, as a list box whose options are
            // tab-separated. radio_CheckedChanged reads it to choose the detail view's total
            // expression.
            List<xdic> list = new List<xdic> {
                new xdic(new object[] {
                    "code", "SellhzType",
                    "title", "销售汇总类型",
                    "type", "listbox",
                    "text", "销售汇总类型",
                    "value", "商品销售金额\t商品销售金额/付款金额\t付款金额",
                    "default", "商品销售金额",
                    "tips", "明细中的销售金额合计是取商品销售金额汇总,还是取付款找钱金额汇总!"
                })
            };
            (base.appconfig[base.ClassName] as xdic)["ApplicationConfig"] = list;
        }

        /// <summary>
        /// Prepares text for a MySQL-style string literal by doubling backslashes and single
        /// quotes, for example a'b\ becomes a''b\\. A null is returned unchanged.
        /// </summary>
        private static string SqlEscape(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override void SetFormLayout()
        {
            Panel panel;
            base.SetFormLayout();
            if (!(this is w_repo_receipt_jfxy))   // 积分消耗账不显示明细和汇总选择
            {
                this.QuickBox.Visible = false;
                this.label1.Visible = false;
                // The captions match the cases in radio_CheckedChanged, which chooses the view by
                // the sender's text, so renaming one here needs the matching case changed.
                GroupBox bx = this.CreateHRedioBox("明细,小票汇总,付款明细", "明细", 10, "");
                this.panel1.Controls.Add(bx);
                bx.Location = new Point(80, (this.panel1.Height - bx.Height) / 2);
                bx.Text = "查询方式";
            }
            // The button caption matches the case in RightMenuClicked, which handles Button
            // senders by their text.
            panel = this.CreateQuickMenuPanel("推送电子收银条", false, "");
            this.panel1.Controls.Add(panel);
            panel.BringToFront();
            panel.Dock = DockStyle.Right;
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "sell_waste_day";
            this.is_query_window = "dw_sell_waste_day_query";
            this.dw_report.DataWindowObject = "dw_sell_waste_day";
        }

        public override string AddCondition(xdic rq)
        {
            string conditions = string.Empty;
            string subqueryConditions = string.Empty;
            string value = string.Empty;
            string condition = string.Empty;
            string tableName = string.Empty;
            double min = -999999.0;
            double max = 999999.0;
            if (this.is_tbname == string.Empty)
            {
                // Without is_tbname, only the w_sell_waste_day window searches sell_waste_day;
                // every other window name searches sell_waste_all.
                tableName = (this.WindowName == "w_sell_waste_day") ? "sell_waste_day" : "sell_waste_all";
            }
            else
            {
                tableName = this.is_tbname;
            }
            foreach (KeyValuePair<string, object> pair in rq)
            {
                string rawValue = string.Empty;
                if (pair.Value == null)
                {
                    continue;
                }
                if (pair.Value is DateTime)
                {
                    // Milliseconds are kept, so the default end time is written as 23:59:59.000 of
                    // the same day and compared exactly.
                    rawValue = ((DateTime)pair.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
                else
                {
                    rawValue = pair.Value.ToString();
                }
                // Escaped value used inside literals. An empty result skips the key, so blank
                // query fields add no filter.
                value = SqlEscape(rawValue);
                if (value.ToString() == string.Empty)
                {
                    continue;
                }
                condition = string.Empty;
                switch (pair.Key)
                {
                    case "startdate":
                        if (base_function.IsDateTime(value))
                        {
                            // With SYS_24HOUR set to "1" the range applies to sell time, otherwise
                            // to sell date. The same limit is added for s1, so the subqueries use
                            // the same window.
                            if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
                            {
                                condition = string.Format(" and sell_waste_day.selltime>='{0}' ", value);
                                subqueryConditions += string.Format(" and s1.selltime>='{0}' ", value);
                            }
                            else
                            {
                                condition = string.Format(" and sell_waste_day.selldate>='{0}' ", value);
                                subqueryConditions += string.Format(" and s1.selldate>='{0}' ", value);
                            }
                        }
                        break;

                    case "enddate":
                        if (base_function.IsDateTime(value))
                        {
                            if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
                            {
                                condition = string.Format(" and sell_waste_day.selltime<='{0}' ", value);
                                subqueryConditions += string.Format(" and s1.selltime<='{0}' ", value);
                            }
                            else
                            {
                                condition = string.Format(" and sell_waste_day.selldate<='{0}' ", value);
                                subqueryConditions += string.Format(" and s1.selldate<='{0}' ", value);
                            }
                        }
                        break;

                    case "posid":
                        // No wildcard is appended, so this matches exactly unless the value holds
                        // % or _.
                        condition = string.Format(" and sell_waste_day.posid like '{0}' ", value);
                        break;

                    case "receid":
                        // These keys are appended straight to conditions; the effect is the same
                        // as going through condition.
                        conditions += string.Format(" and sell_waste_day.receid like '{0}' ", value);
                        break;

                    case "organ":
                        conditions += string.Format(" and sell_waste_day.depart in (select code from sys_depart where organ like '{0}%') ", value);
                        break;

                    case "depart":
                        conditions += string.Format(" and sell_waste_day.depart like '{0}%' ", value);
                        break;

                    case "receipt":
                        condition = string.Format(" and sell_waste_day.receipt like '{0}' ", value);
                        break;

                    case "seller":
                        // A single-space value selects rows with no seller, counting null as
                        // blank.
                        if (value == " ")
                        {
                            condition = string.Format(" and ifnull(sell_waste_day.seller,' ') = ' ' ", new object[0]);
                        }
                        else
                        {
                            condition = string.Format(" and sell_waste_day.seller = '{0}' ", value);
                        }
                        break;

                    case "selltype":
                        // 46 keeps rows with no client, 47 keeps rows with a client and 100 keeps
                        // every selltype. Any other value goes to the base overload with the raw
                        // text. If that returns nothing, selltype is compared as a quoted string,
                        // for example 3 gives selltype='3'.
                        switch (value)
                        {
                            case "46":
                                condition = " and ifnull(sell_waste_day.client,'')=''";
                                break;

                            case "47":
                                condition = " and ifnull(sell_waste_day.client,'')<>''";
                                break;

                            case "100":
                                condition = " and sell_waste_day.selltype like '%' ";
                                break;

                            default:
                                condition = this.AddCondition(pair.Key, rawValue);
                                break;
                        }
                        if (condition == string.Empty)
                        {
                            condition = string.Format(" and sell_waste_day.selltype='{0}' ", value);
                        }
                        break;

                    case "type":
                        // A comma list becomes an IN list, for example a,b becomes 'a','b'. A
                        // leading comma is not treated as a list, because IndexOf must return more
                        // than 0.
                        if (value.IndexOf(",") > 0)
                        {
                            value = ("'" + value + "'").Replace(",", "','");
                            condition = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.type in ({0}) ) ", value, tableName, subqueryConditions);
                        }
                        else if (value == "清除")
                        {
                            // 清除 selects receipts that have none of the five listed row types.
                            condition = string.Format(" and not exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.type in ('单品销售','退货','付款','找钱','更正') ) ", value, tableName, subqueryConditions);
                        }
                        else
                        {
                            condition = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.type like '%{0}%') ", value, tableName, subqueryConditions);
                        }
                        break;

                    case "cardid":
                        condition = string.Format(" and (sell_waste_day.card_face like '{0}%' or sell_waste_day.cardid='{0}') ", value);
                        // Only this second assignment is used. A receipt matches when the card on
                        // any of its s1 rows has a face number starting with the value or an id
                        // equal to it.
                        condition = string.Format(" and exists(select 1 from {1} s1,vip_cards where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and vip_cards.card_id=s1.cardid and (vip_cards.card_face like '{0}%' or vip_cards.card_id='{0}')  ) ", value, tableName, subqueryConditions);
                        break;

                    case "provider":
                        // commodity.provider is compared directly, so the report SQL must have
                        // commodity in its FROM clause.
                        condition = string.Format(" and commodity.provider='{0}' ", value);
                        break;

                    case "payment":
                        // The payment-detail view filters its own rows by payment prefix, plus
                        // region when one is given. Other views match any non-void s1 row whose
                        // payment contains the value.
                        if (this.dw_report.DataWindowObject == "dw_sell_waste_payment_mx")
                        {
                            condition = string.Format(" and sell_waste_day.payment like '{0}%' ", value, tableName, subqueryConditions);
                            if (rq.GetString("region") != string.Empty)
                            {
                                condition = condition + string.Format(" and sell_waste_day.region='{0}' ", SqlEscape(rq.GetString("region")));
                            }
                        }
                        else if (value == "提货卡返利")
                        {
                            condition = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.payment like '%提货卡%' and s1.region=05 and s1.type<>'作废') ", value, tableName, subqueryConditions);
                        }
                        else
                        {
                            condition = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.payment like '%{0}%' and s1.type<>'作废') ", value, tableName, subqueryConditions);
                        }
                        break;

                    case "sum_sell_1":
                        // A non-numeric bound is ignored and the sentinel stays, so it cannot add
                        // the amount subquery.
                        if (base_function.IsNumber(value))
                        {
                            min = double.Parse(value);
                        }
                        break;

                    case "sum_sell_2":
                        if (base_function.IsNumber(value))
                        {
                            max = double.Parse(value);
                        }
                        break;

                    case "code":
                        // Matches the item or any id listed in commodity_chi under that code.
                        condition = string.Format(" and (sell_waste_day.code='{0}' or sell_waste_day.code in(select id from commodity_chi where code='{0}')) ", value);
                        break;

                    case "barcode":
                        // Suffix match: the value must form the end of the barcode.
                        condition = string.Format(" and (sell_waste_day.barcode like '%{0}') ", value);
                        break;

                    case "nature":
                        // Example: entering 0103 matches items whose nature starts with 01, 10 or
                        // 03, since each of those occurs inside 0103.
                        condition = string.Format(" and sell_waste_day.code in(select code from commodity where '{0}' like concat('%',substring(nature,1,2),'%')) ", value);
                        break;

                    case "region":
                        // Unlike the payment-detail case, the region here matches receipts with
                        // any non-void s1 row in that region, not the row itself.
                        condition = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.region='{0}' and s1.type<>'作废') ", value, tableName, subqueryConditions);
                        break;

                    default:
                        // Unlisted keys go to the base two-argument overload with the raw text; an
                        // empty result adds nothing.
                        condition = this.AddCondition(pair.Key, rawValue);
                        break;
                }
                if (condition != string.Empty)
                {
                    conditions += condition;
                }
            }
            // The cancel-log window drops ordinary sale, payment and shift rows, and its amount
            // bounds sum every row of the receipt.
            if (this.WindowName == "w_sell_waste_cancel")
            {
                conditions += string.Format(" and sell_waste_day.type not in ('单品销售','退货','更正','付款','找钱','签到','交班','费用收入','费用支出','会员充值') ", new object[0]);
                if ((min > -999999.0) || (max < 999999.0))
                {
                    // Rows are grouped by sell date, till and receipt. <=> is MySQL's null-safe
                    // equality, so null sell times still pair up.
                    conditions += string.Format(" and (select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and date_format(s1.selltime,'%Y-%m-%d')<=>date_format(sell_waste_day.selltime,'%Y-%m-%d') \r\n\t\t\t\t\t\t\t\t\t\t\t\t\tgroup by date_format(s1.selltime,'%Y-%m-%d'),s1.posid,s1.receipt having sum(s1.sum_sell)>={2} and sum(s1.sum_sell)<={3}) ", new object[] { value, tableName, min, max });
                }
            }
            else if ((min > -999999.0) || (max < 999999.0))
            {
                // Other windows sum only payment and change rows. For example, sum_sell_2 = 50
                // alone keeps receipts whose daily tender total is between -999999 and 50.
                conditions += string.Format(" and (select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and date_format(s1.selltime,'%Y-%m-%d')<=>date_format(sell_waste_day.selltime,'%Y-%m-%d') \r\n\t\t\t\t\tand s1.type in ('付款','找钱') group by date_format(s1.selltime,'%Y-%m-%d'),s1.posid,s1.receipt having sum(s1.sum_sell)>={2} and sum(s1.sum_sell)<={3}) ", new object[] { value, tableName, min, max });
            }
            // The markers are filled only now, after every date key has added to
            // subqueryConditions, so subqueries written before the dates were read still get the
            // full window.
            return Regex.Replace(conditions, "...result...", subqueryConditions, RegexOptions.IgnoreCase);
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            int index = 0;
            // Only detail-band clicks count; headers, summaries and empty space are ignored.
            if (this.dw_report.ObjectUnderMouse.Band.Type != Sybase.DataWindow.BandType.Detail)
            {
                return;
            }
            index = this.dw_report.ObjectUnderMouse.RowNumber;
            // Row numbers start at 1, and 0 means no row is under the pointer.
            if ((index <= 0) || (index > this.dw_report.RowCount))
            {
                return;
            }
            // Only the clicked row is exported, so the receipt dialog starts from that one row's
            // fields.
            List<xdic> jsonData = this.dw_report.ExportJson(index, index, "", "");
            this.ShowReceiptInfo("小票详情", jsonData);
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // The default range is all of today, from midnight through 23:59:59.
            qs["startdate"] = DateTime.Today;
            qs["enddate"] = DateTime.Today.AddDays(1.0).AddSeconds(-1.0);
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string choice = string.Empty;
            string dwObject = string.Empty;
            string sql = string.Empty;
            string sumType = string.Empty;
            bool reload = true;
            if (sender is RadioButton)
            {
                // Unchecking a button also raises this event; only the newly checked button is
                // acted on.
                if (!(sender as RadioButton).Checked)
                {
                    return;
                }
            }
            try
            {
                this.dw_report.SetRedrawOff();
                choice = (sender as RadioButton).Text;
                switch (choice)
                {
                    case "明细":
                        dwObject = "dw_sell_waste_day";
                        break;

                    case "小票汇总":
                        dwObject = "dw_sell_waste_receipt";
                        break;

                    case "付款明细":
                        dwObject = "dw_sell_waste_payment_mx";
                        break;

                    // 营业中 and 营业后 keep the current view and only switch the table the SQL reads,
                    // below.
                    case "营业中":
                        dwObject = this.dw_report.DataWindowObject;
                        this.is_type = choice;
                        break;

                    case "营业后":
                        dwObject = this.dw_report.DataWindowObject;
                        this.is_type = choice;
                        break;

                    default:
                        return;
                }
                // Only the detail view's compute_4 total follows the SellhzType setting. 付款金额 sums
                // payment and change rows; any other value sums sale, return and correction rows.
                if (dwObject == "dw_sell_waste_day")
                {
                    sumType = this.GetWindowConfig("SellhzType", "message", "");
                    switch (sumType)
                    {
                        case "付款金额":
                            this.dw_report.Modify("compute_4.expression=\"sum(case(   type   when '付款' then  sum_sell when '找钱' then  sum_sell else 0 ) )\"");
                            break;

                        default:
                            this.dw_report.Modify("compute_4.expression=\"sum(case(   type   when '单品销售' then  sum_sell when '退货' then  sum_sell when '更正' then  sum_sell else 0 ) )\"");
                            break;
                    }
                }
                // Assigning the same object again is skipped, and reload becomes false so the data
                // is not fetched again.
                if (this.dw_report.DataWindowObject == dwObject)
                {
                    reload = false;
                }
                else
                {
                    this.dw_report.DataWindowObject = dwObject;
                }
                // These variants point the FROM clause at another table under the alias
                // SELL_WASTE_DAY, so column references written for sell_waste_day still resolve.
                if (this is w_sell_waste_all)
                {
                    this.dw_report.is_sql = Regex.Replace(this.dw_report.is_sql, "FROM SELL_WASTE_DAY", "FROM SELL_WASTE_ALL SELL_WASTE_DAY", RegexOptions.IgnoreCase);
                    this.dw_report.Modify("t_title.text='营业后收银员日志查询'");
                }
                else if (this is w_sell_waste_disc)
                {
                    this.dw_report.is_sql = Regex.Replace(this.is_sql, "FROM SELL_WASTE_DAY", "FROM SELL_WASTE_DISC SELL_WASTE_DAY", RegexOptions.IgnoreCase);
                    this.dw_report.Modify("t_title.text='商品满省促销统计'");
                }
                if (this is w_sell_waste_day)
                {
                    // An empty is_type counts as 营业中 and reads sell_waste_day; 营业后 reads
                    // sell_waste_all under the alias. is_tbname is set to match, so AddCondition's
                    // subqueries search the same table.
                    if ((this.is_type == "营业中") || (this.is_type == string.Empty))
                    {
                        sql = this.dw_report.is_sql;
                        sql = Regex.Replace(sql, "FROM SELL_WASTE_ALL SELL_WASTE_DAY", "FROM SELL_WASTE_DAY", RegexOptions.IgnoreCase);
                        this.is_tbname = "sell_waste_day";
                    }
                    else
                    {
                        sql = Regex.Replace(this.dw_report.is_sql, "FROM SELL_WASTE_DAY", "FROM SELL_WASTE_ALL SELL_WASTE_DAY", RegexOptions.IgnoreCase);
                        this.is_tbname = "sell_waste_all";
                    }
                    this.dw_report.is_sql = sql;
                }
                // Rows are reloaded only when the view object changed; a table switch on its own
                // leaves the loaded rows as they are.
                if (reload)
                {
                    this.DataWindowChildLoadInfo("local");
                }
                // An empty report is given one blank row.
                if (this.dw_report.RowCount <= 0)
                {
                    this.dw_report.InsertRow(0);
                }
            }
            finally
            {
                // Redraw is restored even when the switch throws.
                this.dw_report.SetRedrawOn();
            }
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string menuText = string.Empty;
            string part = string.Empty;
            List<xdic> jsonData = null;
            List<xdic> receipts = new List<xdic>();
            StringBuilder integralSql = new StringBuilder();
            StringBuilder wasteSql = new StringBuilder();
            int selectedRow = 0;
            string logText = string.Empty;
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                menuText = item.Text;
            }
            else if (sender is Button)
            {
                menuText = (sender as Button).Text; // a quick-menu button
            }
            switch (menuText)
            {
                case "推送电子收银条":
                    // Nothing happens unless at least one row is selected.
                    selectedRow = this.dw_report.FindRow("isSelected()", 1, this.dw_report.RowCount);
                    if (selectedRow <= 0)
                    {
                        return;
                    }
                    jsonData = this.dw_report.ExportJson(1, this.dw_report.RowCount, "isSelected()", "");
                    if ((jsonData != null) && (jsonData.Count > 0))
                    {
                        // Selected rows are grouped by sell day, till and receipt, so a receipt
                        // with several selected lines produces a single pair of queries.
                        var source = from row in jsonData group row by new Tuple<string, string, string>(row.GetDateTime("selldate").ToString("yyyy-MM-dd"), row.GetString("posid"), row.GetString("receipt"));
                        foreach (var group in source)
                        {
                            // Reads the receipt's automatic-points entries for that day, with the
                            // member's mobile and total points. The day window runs from midnight
                            // up to, but not including, the next midnight.
                            part = string.Format("select\r\n\t\t\t\t\t\t\t\t(select mobile from vip_customers where vip_customers.id=vip_cards.customer_id limit 1) as mobile,\r\n\t\t\t\t\t\t\t\tvip_cards.integral_all,\r\n\t\t\t\t\t\t\taccount_integral.* from account_integral,vip_cards\r\n\t\t\t\t\t\t\twhere account_integral.busdate>='{0}' and account_integral.busdate<date_add('{0}',interval 1 day) \r\n\t\t\t\t\t\t\t\t\tand account_integral.receipt='{2}' and account_integral.posid='{1}' and account_integral.resume='自动积分'\r\n\t\t\t\t\t\t\t\t\tand vip_cards.card_id=account_integral.card_id", group.Key.Item1, SqlEscape(group.Key.Item2), SqlEscape(group.Key.Item3));
                            integralSql.AppendLine(part);
                            part = "union all";
                            integralSql.AppendLine(part);
                            // Reads every log row of the same receipt and day, selected or not,
                            // with the item name, spec and unit.
                            part = string.Format("select\r\n\t\t\t\t\t\t\t\tcommodity.name,\r\n\t\t\t\t\t\t\t\tcommodity.spec,\r\n\t\t\t\t\t\t\t\tcommodity.unit,\r\n\t\t\t\t\t\t\t\tsell_waste_day.*\r\n\t\t\t\t\t\t\tfrom sell_waste_day left join commodity on commodity.code=sell_waste_day.code\r\n\t\t\t\t\t\t\twhere sell_waste_day.selldate>='{0}' and sell_waste_day.selldate<date_add('{0}',interval 1 day) \r\n\t\t\t\t\t\t\t\t\tand sell_waste_day.receipt='{2}' and sell_waste_day.posid='{1}'", group.Key.Item1, SqlEscape(group.Key.Item2), SqlEscape(group.Key.Item3));
                            wasteSql.AppendLine(part);
                            part = "union all";
                            wasteSql.AppendLine(part);
                        }
                        if (integralSql.Length >= 5)
                        {
                            // Each group appends a trailing union all plus a line break. Cutting
                            // 11 characters, 9 for union all and 2 for the Windows line break,
                            // removes the last one from both builders.
                            integralSql.Length -= 11;
                            wasteSql.Length -= 11;
                            // The pushed list is built from the points rows, so receipts without
                            // automatic-points entries are not pushed, and a receipt with two such
                            // entries appears twice.
                            receipts = zg.GetSQLJSon(integralSql.ToString()) as List<xdic>;
                            jsonData = zg.GetSQLJSon(wasteSql.ToString()) as List<xdic>;
                            foreach (xdic receipt in receipts)
                            {
                                // Log rows are matched to a receipt by a sell date within its
                                // business day and by till and receipt number.
                                List<xdic> receiptRows = jsonData.FindAll(row => ((row.GetDateTime("selldate") >= DateTime.Parse(receipt.GetDateTime("busdate").ToString("yyyy-MM-dd"))) && (row.GetDateTime("selldate") < DateTime.Parse(receipt.GetDateTime("busdate").ToString("yyyy-MM-dd")).AddDays(1)) && (row.GetString("posid") == receipt.GetString("posid"))) && (row.GetString("receipt") == receipt.GetString("receipt")));
                                // Sale, return and gift rows become salesitems, and payment and
                                // change rows become salestender.
                                receipt["salesitems"] = receiptRows.FindAll(row => ((row.GetString("type") == "单品销售") || (row.GetString("type") == "退货")) || (row.GetString("type") == "赠送"));
                                receipt["salestender"] = receiptRows.FindAll(row => (row.GetString("type") == "付款") || (row.GetString("type") == "找钱"));
                            }
                            // All receipts go in one service call. The request and response are
                            // written to a temp file stamped to the millisecond, and the response
                            // is copied to the clipboard and shown.
                            object response = zg.ServiceInvoke("PushReceiptInfo", receipts);
                            part = xjson.to_string(response);
                            logText = "Request:\r\n" + xjson.to_string(receipts) + "\r\n\r\nResponse:\r\n" + part;
                            File.WriteAllText(Jalmevik.NoName.ApplicationPath + @"\temp\PushReceiptInfo_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt", logText);
                            Clipboard.SetText(part);
                            MsgBox.Show(part);
                        }
                    }
                    break;
                default:
                    // Other menu texts are left to the base handler.
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        public override bool CheckQuery(ref string as_errmsg, xdic qs)
        {
            bool passed = false;
            int days = 0;
            passed = base.CheckQuery(ref as_errmsg, qs);
            if (!passed)
            {
                return false;
            }
            // Missing or non-date bounds fall back to wide fixed dates, so a query with neither
            // date triggers the prompt.
            DateTime startDate = new DateTime(2000, 1, 1);
            DateTime endDate = new DateTime(2099, 12, 31);
            if ((qs["startdate"] != null) &&  qs["startdate"] is DateTime)
            {
                startDate = qs.GetDateTime("startdate");
            }
            if ((qs["enddate"] != null) &&  qs["enddate"] is DateTime)
            {
                endDate = qs.GetDateTime("enddate");
            }
            // Only whole days count: the default range of today gives 0, and the prompt needs 91
            // or more.
            days = (endDate - startDate).Days;
            // Button2, No, is the default, so pressing Enter cancels the query.
            if ((days > 90) && (MessageBox.Show("查询期间太长，可能无法查出结果，是否继续?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes))
            {
                return false;
            }
            return true;
        }
    }
}
