/*
 * Builds a cashier reconciliation report with five grouping modes picked from a radio group. The
 * chosen mode is kept in is_type, and it decides three things: which key columns are shown, and
 * how stored-procedure rows are blanked and grouped and summed per payment type in
 * ModifyQueryResult. The payment list is_payment comes from window config or a built-in default
 * and is kept wrapped in commas; it controls both the visible columns and the summed fields.
 * Double-clicking a payment cell builds a SQL filter from the last query, the row's cashier and
 * organ, and the column's payment, then shows rows merged from the day table and the archive
 * table. The right-side menu either regenerates the reconciliation table or lets a super user save
 * a new payment list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Jalmevik;
using g;

using System.Text.RegularExpressions;
using System.Web;

using System.Data;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;
using FastReport;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_receiver_new : w_basic_zgreport
    {
        /// <summary>
        /// Current grouping mode. It must equal one of the radio labels exactly, because
        /// ModifyQueryResult and dw_report_DoubleClick compare it as a string. It starts as the
        /// cashier mode, the same default the radio group selects.
        /// </summary>
        public string is_type = "按收银员统计";
        public string Items = string.Empty;
        object dist = null;
        /// <summary>
        /// Comma-delimited payment names. ue_initializtion makes the list start and end with a
        /// comma so that IndexOf(",name,") only matches whole entries.
        /// </summary>
        string is_payment = string.Empty;
        string iSyntax = string.Empty;

        public w_repo_receiver_new()
            : base()
        {
        }

        #region  重载函数

        /// <summary>
        /// 通用设置窗口布局
        /// 
        /// 通用技巧，在配置里加相应的设置
        /// 
        /// 
        /// </summary>
        public override void SetFormLayout()
        {
            // The base layout runs first; the radio panel is then placed relative to QuickBox's
            // right edge.
            base.SetFormLayout();
            //================

            var panelradio = this.CreateHRedioBox("按收银员统计,按日期统计,按收银机统计,按月份统计,按机构统计", "按收银员统计", 10, "");
            panel1.Controls.Add(panelradio);
            // Placed 20 pixels right of QuickBox and centred vertically; for example, panel1
            // height 40 and radio height 24 give y = (40 - 24) / 2 = 8.
            panelradio.Location = new Point(QuickBox.Right + 20, (panel1.Height - panelradio.Height) / 2);
            panelradio.Text = "查询方式";

            // These menu texts are matched literally in RightMenuClicked, so the labels must stay
            // identical in both places.
            var panel_right = this.CreateQuickMenuPanel("设置显示项目,刷新收银员对帐表", false, "");
            panel1.Controls.Add(panel_right);
            panel_right.BringToFront();
            panel_right.Dock = DockStyle.Right;
        }

        /// <summary>
        /// 窗口初始化自定义的初始化操作
        /// 
        /// 重载的函数可以存在对话框等界面操作
        /// 保证界面能正常打开
        /// </summary>
        public override void ue_initializtion()
        {
            var s1 = string.Empty;

            //这个窗口直接存在
            is_query_window = "dw_repo_receiver_query";
            


            //优先考虑系统内置的数据窗口文件！
            dw_report.LibraryList = is_LibraryList;
            // The report object is chosen before the base initialisation is called, so the base
            // call runs with it already set.
            dw_report.DataWindowObject = "dw_repo_receiver_new";
            
            //修正基础窗口的初始化函数
            base.ue_initializtion();

            s1 = this.GetWindowConfig("PaymentList", "message", "");
            // Reads the PaymentList entry that the settings menu writes. An empty result falls
            // back to the built-in list below.
            is_payment = GetWindowConfig("", "PaymentList", "message", "");
            if (is_payment == string.Empty) is_payment = ",现金,信用卡,提货卡,微支付,支付宝,翼支付,银联云闪付,代金券,积分,赊销,团购,校园卡,其它,合计,";
            // Comma wrapping means "现金,信用卡" becomes ",现金,信用卡,", which the ",name," lookups rely
            // on.
            if (is_payment.StartsWith(",") == false) is_payment = "," + is_payment;
            if (is_payment.EndsWith(",") == false) is_payment = is_payment + ",";
        }

        //单选按钮事件
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            var s1 = string.Empty;
            var t1 = string.Empty;
            if (sender is RadioButton)
            {
                // Unchecking a radio also raises this event. Only the newly checked button goes
                // on, so each mode switch is handled once.
                if ((sender as RadioButton).Checked == false)
                {
                    return;
                }
                // A non-radio sender leaves s1 empty: no case matches, t1 stays empty, and is_type
                // becomes empty.
                s1 = (sender as RadioButton).Text;
            }
            dw_report.SetRedrawOff();
            // Each case shows the mode's key column and builds t1 from that column's title plus
            // the payment list. The monthly mode reuses the date column.
            switch (s1)
            {
                case "按收银员统计":
                    dw_report.Modify("code.visible=1");
                    dw_report.Modify("name.visible=1");
                    t1 = ",收银员,姓名," + is_payment; break;
                case "按日期统计":
                    dw_report.Modify("busdate.visible=1");
                    t1 = ",日期," + is_payment; break;
                case "按收银机统计":
                    dw_report.Modify("posid.visible=1");
                    t1 = ",收银机," + is_payment; break;
                case "按机构统计":
                    dw_report.Modify("organ.visible=1");
                    // Uses the field name rather than a title; ModifyDisplyItem accepts either a
                    // name or a column title.
                    t1 = ",organ," + is_payment; break;
                case "按月份统计":
                    dw_report.Modify("busdate.visible=1");
                    t1 = ",日期," + is_payment; break;
            }
            is_type = s1;
            // Every key column is moved to x=150, so whichever one is visible appears in the same
            // place.
            dw_report.Modify("name.x=150");
            dw_report.Modify("code.x=150");
            dw_report.Modify("organ.x=150");
            dw_report.Modify("busdate.x=150");
            dw_report.Modify("posid.x=150");
            // Old rows are cleared because they were grouped by the previous mode; a new query is
            // needed to refill the report.
            dw_report.Reset();
            
            ModifyDisplyItem(t1);
            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// Hides every visible detail column whose name and title both appear nowhere in the list.
        /// With ",日期,现金," a column titled 信用卡 is hidden while 现金 stays. 其它 and 合计 are always
        /// appended, so those two are never hidden here. The method only hides columns; it never
        /// makes one visible.
        /// </summary>
        void ModifyDisplyItem(String as_payment)
        {
            //保留其它列
            as_payment = "," + as_payment + ",其它,合计,";
            //修改缺省模版的显示
            var ls1 = dw_report.config.FindAll(row => row.GetString("band") == "detail" && row.GetString("type") == "column" && row.GetInt32("visible") == 1);
            
            foreach (var p1 in ls1)
            {
                if (as_payment.IndexOf("," + p1.GetString("name") + ",") < 0 && as_payment.IndexOf("," + p1.GetString("coltitle") + ",") < 0)
                {
                    try
                    {
                        // Any exception from Modify is swallowed and the loop moves on to the next
                        // column.
                        dw_report.Modify(p1.GetString("name") + ".visible=0");
                    }
                    catch { }
                }
            }
            dw_report.Modify("DataWindow.ReadOnly=yes");
        }

        /// <summary>
        /// 这个函数用于继承类
        /// 对查询数据进行修改，特别是日期
        /// 
        /// </summary>
        /// <param name="qs"></param>
        public override void ModifyDefaultQueryData(xdic qs)
        {
            // Both dates default to today, so the first query covers a single day.
            base.ModifyDefaultQueryData(qs);
            qs["startdate"] = DateTime.Today;
            qs["enddate"] = DateTime.Today;
        }

        /// <summary>
        /// 对查询后的结果做修改
        /// 对查询的结果数据进行重新调整
        /// </summary>
        /// <param name="zg1"></param>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public override string ModifyQueryResult(IForestConnection zg1, object obj1)
        {
            List<xdic> ls1 = null, ls2;
            string s1 = string.Empty, s2, s9 = string.Empty, t1;
            List<xdic> lt1 = new List<xdic>();
            string ss1 = string.Empty, ss2 = string.Empty;

            // Works on a clone so that adding cxfs leaves jquery unchanged; dw_report_DoubleClick
            // reads jquery later.
            xdic p1 = ForestJson.Clone(jquery);
            p1["cxfs"] = "付款明细";


            // The up_repo_receiver_new procedure is used when a POS filter is given or the mode is
            // per POS; otherwise up_repo_receiver is called.
            if (p1.GetString("posid")!=string.Empty || this.is_type=="按收银机统计")
            {
                ls1 = zg.GetProcJson("up_repo_receiver_new", p1);
            }
            else
            {
                ls1 = zg.GetProcJson("up_repo_receiver", p1);
            }



            //调整数据
            foreach (var a1 in ls1)
            {
                // Each mode blanks the key fields it does not group by, so GroupBy merges those
                // rows. The organ and POS modes also pin busdate to 2000-01-01. The cashier mode
                // is untouched here; its dates collapse in the group key instead.
                if (this.is_type == "按日期统计")
                {
                    a1["organ"] = "";
                    a1["code"] = "";
                    a1["name"] = "";
                    a1["posid"] = "";
                }
                else if (this.is_type == "按机构统计")
                {
                    a1["busdate"] = new DateTime(2000, 1, 1);
                    a1["code"] = "";
                    a1["name"] = "";
                    a1["posid"] = "";
                }
                else if (this.is_type == "按月份统计")
                {
                    // The monthly mode turns a date such as the 17th of a month into "yyyy-MM-01"
                    // of that month, so every day of the month shares one key.
                    a1["busdate"] = a1.GetDateTime("busdate").ToString("yyyy-MM-01");
                    a1["code"] = "";
                    a1["name"] = "";
                    a1["posid"] = "";
                }
                else if (this.is_type == "按收银机统计")
                {
                    a1["busdate"] = new DateTime(2000, 1, 1);
                    a1["organ"] = "";
                    a1["code"] = "";
                    a1["name"] = "";
                }
            }

            //开始合并数据:1.按日期范围汇总
            var l1 = ls1.GroupBy(row => new Tuple<DateTime, DateTime, string, string, string, string>(
                (this.is_type == "按收银员统计" || this.is_type == "按机构统计" || this.is_type == "按收银机统计") ? new DateTime(2000, 1, 1) : row.GetDateTime("busdate"),
                (this.is_type == "按收银员统计" || this.is_type == "按机构统计" || this.is_type == "按收银机统计") ? new DateTime(2099, 12, 31) : row.GetDateTime("busdate"),
                row.GetString("organ"),
                row.GetString("code"),
                row.GetString("name"),
                row.GetString("posid")
            ));

            foreach (var v1 in l1)
            {
                xdic s11 = new xdic();
                s11["startdate"] = v1.Key.Item1;
                s11["enddate"] = v1.Key.Item2;
                s11["organ"] = v1.Key.Item3;
                s11["code"] = v1.Key.Item4;
                s11["name"] = v1.Key.Item5;
                s11["posid"] = v1.Key.Item6;
                // busdate takes the group's start date and is formatted after the loop.
                s11["busdate"] = s11["startdate"];

                // Selects the group's rows again by date range and the four text keys; in the date
                // mode the range is a single day.
                ls2 = ls1.FindAll(row => row.GetDateTime("busdate") >= s11.GetDateTime("startdate") && row.GetDateTime("busdate") <= s11.GetDateTime("enddate") && row.GetString("organ") == s11.GetString("organ")
                    && row.GetString("code") == s11.GetString("code") && row.GetString("name") == s11.GetString("name") && row.GetString("posid") == s11.GetString("posid"));

                // Sums sum_sell for rows whose payment equals each list entry. Empty entries from
                // the wrapping commas and one-character names are skipped by the length check, and
                // the key-column titles are skipped too.
                foreach (var p9 in is_payment.Split(','))
                {
                    if (p9 == "门店" || p9 == "日期" || p9 == "收银员" || p9 == "姓名" || p9 == "收银机") continue;
                    if (p9.Length < 2) continue;
                    //这些内容其实不太好理解
                    //提货卡的查询中，未单独显示的会员返利和收银存零并入提货卡计算
                    switch (p9)
                    {
                        case "提货卡":
                            // If 收银存零 or 会员返利 is not listed on its own, its rows are added into
                            // 提货卡. For example, a list with 收银存零 but without 会员返利 gives 提货卡 = 提货卡
                            // rows + 会员返利 rows.
                            if (is_payment.IndexOf(",收银存零,") < 0 || is_payment.IndexOf(",会员返利,") < 0)
                            {
                                s11[p9] = ls2.Sum(row => (row.GetString("payment") == p9 || (row.GetString("payment") == "收银存零" && is_payment.IndexOf(",收银存零,") < 0)
                                    || (row.GetString("payment") == "会员返利" && is_payment.IndexOf(",会员返利,") < 0)) ? row.GetDecimal("sum_sell") : 0);
                            }
                            else
                            {
                                s11[p9] = ls2.Sum(row => row.GetString("payment") == p9 ? row.GetDecimal("sum_sell") : 0);
                            }
                            break;
                        default:
                            s11[p9] = ls2.Sum(row => row.GetString("payment") == p9 ? row.GetDecimal("sum_sell") : 0);
                            break;
                    }
                }
                // 其它 sums rows whose payment is not a listed entry and not one of seven excluded
                // types; rows whose payment is literally 其它 are counted. This overwrites any 其它
                // value stored by the loop.
                s11["其它"] = ls2.Sum(row => (is_payment.IndexOf("," + row.GetString("payment") + ",") >= 0 && row.GetString("payment") != "其它") ||
                    (row.GetString("payment") == "收银金额" || row.GetString("payment") == "退货金额" || row.GetString("payment") == "费用收入" || row.GetString("payment") == "会员充值" || row.GetString("payment") == "费用支出" || row.GetString("payment") == "收银存零" || row.GetString("payment") == "会员返利")
                    ? 0 : row.GetDecimal("sum_sell"));
                // The visitor count comes from recnum on the 来客数 rows, not from sum_sell.
                s11["来客数"] = ls2.Sum(row => row.GetString("payment") == "来客数" ? row.GetDecimal("recnum") : 0);
                // The total sums sum_sell over every row except the five listed types, so 收银存零 and
                // 会员返利 rows are included. It overwrites any 合计 value from the loop.
                s11["合计"] = ls2.Sum(row => (row.GetString("payment") == "收银金额" || row.GetString("payment") == "退货金额" || row.GetString("payment") == "费用收入" || row.GetString("payment") == "会员充值" || row.GetString("payment") == "费用支出") ? 0 : row.GetDecimal("sum_sell"));
                
                lt1.Add(s11);
            }

            //格式化下日期
            foreach (var ld1 in lt1)
            {
                // Dates become yyyy-MM-dd, except in the monthly mode, which shows yyyy-MM.
                if (this.is_type != "按月份统计")
                {
                    ld1["busdate"] = ld1.GetDateTime("busdate").ToString("yyyy-MM-dd");
                }
                else
                {
                    ld1["busdate"] = ld1.GetDateTime("busdate").ToString("yyyy-MM");
                }
            }

            //对生成的汇总数据进行重新导入
            dw_temp.SetRedrawOff();
            dw_temp.Reset();
            // The summary rows go through dw_temp so their data text can be handed to the base
            // ModifyQueryResult, whose result is returned.
            dw_temp.ImportJson(lt1);
            s1 = dw_temp.Describe("DataWindow.Data");


            s1 = base.ModifyQueryResult(zg, s1);

            dw_temp.SetRedrawOn();
            return s1;
        }

        /// <summary>
        /// 
        /// 表格双击提示信息
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string s1 = string.Empty, s2 = string.Empty, s3 = string.Empty;
            string s11 = ",sum_cash,sum_credit,sum_debit,sum_djq,sum_dyq,sum_alipay,sum_wzf,sum_yzf,sum_ysf,sum_dzq,sum_xyk,sum_ptzf,sum_ffzf,sum_other,sum_reced,sum_sx,sum_zp,sum_wkq,sum_mt,sum_elm,sum_dy,sum_ks,";
            string ss1 = string.Empty, ss2 = string.Empty;

            DateTime d1 = new DateTime(2000, 1, 1), d2 = DateTime.Today;

            string sf1 = string.Empty, sf2 = string.Empty, sf3 = string.Empty, sf6 = string.Empty;

            // Date text used when the clicked row has no busdate.
            string lsSqlRecv = "2020.01.01";

            // Nothing happens until a query has run and left at least three keys in jquery.
            if (jquery == null) return;
            if (jquery.Keys.Count < 3) return;

            // Clicks outside the detail band, and rows out of range, are left to the base handler.
            if (dw_report.CurrentBand != BandType.Detail)
            {
                base.dw_report_DoubleClick(sender, e);
                return;
            }
            if (dw_report.il_CurrentRow <= 0 || dw_report.il_CurrentRow > dw_report.RowCount)
            {
                base.dw_report_DoubleClick(sender, e);
                return;
            }
            // The row's cashier code and organ become exact filters later; a null value gives an
            // empty string and adds no filter.
            s1 = dw_report.IsItemNull(dw_report.il_CurrentRow, "code") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "code");
            s2 = dw_report.IsItemNull(dw_report.il_CurrentRow, "organ") ? string.Empty : dw_report.GetItemString(dw_report.il_CurrentRow, "organ");

            //找付款名称
            var lst = dw_report.config.FindAll(row => row.GetString("name") == dw_report.CurrentObject);
            if (lst == null || lst.Count <= 0)
            {
                base.dw_report_DoubleClick(sender, e);
                return;
            }
            // The clicked column's title is taken as the payment name; a column with no title ends
            // the handler.
            ss1 = lst[0].GetString("coltitle");
            if (ss1 == string.Empty) return;

            //开始构建查询条件
            var js1 = ForestJson.Clone(this.jquery);
            //时间范围
            sf1 = js1.GetString("startdate");
            // d1 and d2 default to 2000-01-01 and today unless the query holds parseable dates.
            if (base_function.IsDateTime(sf1)) d1 = DateTime.Parse(sf1);
            sf1 = js1.GetString("enddate");
            if (base_function.IsDateTime(sf1)) d2 = DateTime.Parse(sf1);

            if (this.is_type == "按日期统计")
            {
                lsSqlRecv = dw_report.IsItemNull(dw_report.il_CurrentRow, "busdate") ? "2020.01.01" : dw_report.GetItemString(dw_report.il_CurrentRow, "busdate");
                // In the date mode, results are limited to the clicked row's day.
                ss2 = string.Format(" and selldate>='{0}' and selldate<date_add('{0}',interval 1 day) ", EscapeSql(lsSqlRecv));
            }
            else
            {
                // Other modes refuse spans over seven days. With start on the 1st and end on the
                // 10th, d2 minus 7 is the 3rd and the 1st is earlier, so the view is refused; a
                // start on the 3rd passes.
                if (d1 < d2.AddDays(-7))
                {
                    MsgBox.ShowToast("超过7天不允许查看");
                    return;
                }
            }

            // The refund column drops the payment filter and instead filters receipts that have a
            // 退货 line.
            if (dw_report.CurrentObject == "sum_reced")
            {
                ss1 = "";
                sf3 = "退货";
            }

            foreach (var jps in jquery)
            {
                if (jps.Value == null) continue;
                if (jps.Value is DateTime)
                {
                    // Date values are formatted with milliseconds, so the SQL bounds below carry a
                    // time part.
                    s3 = ((DateTime)jps.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
                else
                {
                    s3 = jps.Value.ToString();
                }
                sf6 = s3;
                if (sf6.ToString() == string.Empty)
                {
                    continue;
                }
                switch (jps.Key)
                {
                    case "startdate":
                        if (base_function.IsDateTime(sf6))
                        {
                            // When SYS_24HOUR is "1", the start bound compares selltime instead of
                            // selldate.
                            if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
                            {
                                ss2 = ss2+ string.Format(" and sell_waste_day.selltime>='{0}' ", sf6);
                            }
                            else
                            {
                                ss2 = ss2 + string.Format(" and sell_waste_day.selldate>='{0}' ", sf6);
                            }
                        }
                        break;
                    case "enddate":
                        if (base_function.IsDateTime(sf6))
                        {
                            if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
                            {
                                // The end bound adds one day to the end value, so an end at
                                // midnight keeps that whole day.
                                ss2 = ss2 + string.Format(" and sell_waste_day.selldate<date_add('{0}',interval 1 day) ", sf6);
                            }
                            else
                            {
                                ss2 = ss2 + string.Format(" and sell_waste_day.selldate<date_add('{0}',interval 1 day) ", sf6);
                            }
                        }
                        break;
                    case "receid":
                        // Compared with like, so wildcards in the receid value take effect.
                        ss2 = ss2 + string.Format(" and sell_waste_day.receid like '{0}' ", EscapeSql(sf6));
                        break;
                    case "organ":
                        // Prefix match on the organ code of each department.
                        ss2 = ss2 + string.Format(" and sell_waste_day.depart in (select code from sys_depart where organ like '{0}%') ", EscapeSql(sf6));
                        break;
                }
            }

            //调整以改为按营业员汇总
            if (s2 != string.Empty)
                ss2 = ss2 + string.Format(" and exists(select 1 from sys_depart where sys_depart.organ='{0}' and sys_depart.code=sell_waste_day.depart) ", EscapeSql(s2));
            // The row's own organ and cashier narrow the result to that report line.
            if (s1 != string.Empty)
                ss2 = ss2 + string.Format(" and sell_waste_day.receid='{0}' ", EscapeSql(s1));

            //这里要明确是蓝卡还是提货卡
            if (ss1 != string.Empty)
            {
                // For 其它, keeps receipts that have a payment or change line whose payment is not
                // among the visible detail column titles (plus 会员存零 when it is not listed), or is
                // literally 其它.
                if (ss1 == "其它")
                {
                    var l1 = dw_report.config.FindAll(row => row.GetString("band") == "detail" && row.GetString("visible") == "1");
                    s2 = string.Join("','", l1.Select(row => EscapeSql(row.str("coltitle"))));
                    s2 = "'" + s2 + "'";
                    if (is_payment.IndexOf(",会员存零,") < 0) s2 = s2 + ",'会员存零'";
                    ss2 = ss2 + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.type in ('付款','找钱') and (s1.payment not in ({2}) or s1.payment='其它') and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ", d1, d2, s2);
                }
                else if (ss1 == "本部一卡通")
                {
                    // This column title maps to payment 一卡通 in region '01'.
                    ss2 = ss2 + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.payment='一卡通' and s1.region='01' and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ",
                        d1, d2, ss1);
                }
                else
                {
                    // Each subquery links on posid and receipt, so the result holds whole
                    // receipts, not just their payment lines.
                    ss2 = ss2 + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.payment='{2}' and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ", 
                        d1, d2, EscapeSql(ss1));
                }
            }

            //退货
            if (sf3 != string.Empty)
            {
                ss2 = ss2 + string.Format(" and exists(select 1 from sell_waste_day s1 where s1.selldate>='{0}' and s1.selldate<date_add('{1}',interval 1 day) and s1.type='{2}' and s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ) ",
                    d1, d2, sf3);
            }

            dw_temp.DataWindowObject = "dw_sell_waste_day";
            // The filter is appended to the detail object's own SQL.
            sf2 = base_function.gf_add_where(dw_temp.is_sql, ss2);

            //两张表的数据进行合并
            List<xdic> ld1 = new List<xdic>();
            try
            {
                u_infobox.setinfo("正在检索数据....");
                ld1 = zg.GetSQLJSon(sf2) as List<xdic>;


                // Runs the same query a second time against SELL_WASTE_ALL by a case-insensitive
                // rename of the table, aliases included. Those rows are appended after the
                // day-table rows.
                ss2 = System.Text.RegularExpressions.Regex.Replace(sf2, "SELL_WASTE_DAY", "SELL_WASTE_ALL", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                var ld2 = zg.GetSQLJSon(ss2) as List<xdic>;
                ld1.AddRange(ld2);
            }
            finally
            {
                // The status text is cleared even when a query throws.
                u_infobox.setinfo("");
            }

            ShowDetailInfo("dw_sell_waste_day", ld1);
        }

        #endregion

        public override bool ue_query()
        {
            bool b1 = false;
            // Returns the base query result unchanged.
            b1 = base.ue_query();
            if (b1 == false) return false;
            return b1;
        }

        /// <summary>
        /// 右侧菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ss1 = string.Empty;
            string s1 = string.Empty;
            List<xdic> ld2 = null;
            xdic p1 = null;
            string ds = string.Empty, ss2 = string.Empty;
            w_basic_choose w = null;
            DialogResult r = DialogResult.Cancel;

            // A menu item or a quick-menu button picks the action by its text, which must match
            // the labels from SetFormLayout.
            if (sender is ToolStripMenuItem)
            {
                var mi = (sender as ToolStripMenuItem);
                ss1 = mi.Text;
            }
            else if (sender is Button)
            {
                ss1 = (sender as Button).Text; // a quick-menu button
            }

            switch (ss1)
            {
                case "刷新收银员对帐表":
                    if (jquery == null) return;
                    // Requires a query to have run. The corp, the escaped organ and both dates as
                    // yyyy-MM-dd are passed to the regeneration procedure.
                    s1 = string.Format("call up_receive_repo_genarate('{0}','{1}','{2}','{3}')", SYS.corpid,
                        EscapeSql(jquery.GetString("organ")), jquery.GetDateTime("startdate").ToString("yyyy-MM-dd"), jquery.GetDateTime("enddate").ToString("yyyy-MM-dd"));
                    try
                    {
                        u_infobox.setinfo("正在刷新收银员对帐表...");
                        if (zg.ExecuteSQL(s1) == true)
                        {
                            MsgBox.Show("收银员对帐表重新生成成功!");
                        }
                        else
                        {
                            MsgBox.ShowError(zg.ErrorMessage);
                        }
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                    }
                    break;
                case "设置显示项目":
                    // Detail columns whose name or title is in is_payment are pre-marked as
                    // chosen. The dialog receives the list through Tag and returns the edited list
                    // through Tag.
                    ld2 = dw_report.config.FindAll(row => row.GetString("band") == "detail" && row.GetString("type") == "column");
                    foreach (var ll1 in ld2)
                    {
                        if (is_payment.IndexOf("," + ll1.GetString("name") + ",") >= 0 || is_payment.IndexOf("," + ll1.GetString("coltitle") + ",") >= 0) ll1["ifchoosed"] = 1;
                    }
                    p1 = new xdic();
                    ds = "dw_payment_list";
                    p1["list"] = ld2;
                    w = new  w_basic_choose();
                    w.ReturnType = "json";
                    w.is_LibraryList = is_LibraryList;
                    w.dwobject = ds;
                    w.is_corpid = SYS.corpid;
                    w.zg = zg;
                    w.Tag = p1;
                    w.ReturnType = "all";
                    r = w.ShowDialog();
                    if (r != DialogResult.OK) return;
                    ld2 = w.Tag as List<xdic>;
                    if (ld2 == null) return;
                    // Anyone can open the dialog, but only a super user gets past this check to
                    // save.
                    if (this.UserType != "超级用户")
                    {
                        MsgBox.ShowError("仅超级用户允许保存配置!");
                        return;
                    }
                    ss1 = string.Join(",", ld2.FindAll(row => row.GetInt32("ifchoosed") == 1).Select(row => row.GetString("coltitle")));
                    // Saves only when the joined titles exceed 10 characters; "现金,信用卡" is 6
                    // characters, so nothing is saved and no message appears.
                    if (ss1.Length > 10)
                    {
                        p1 = new xdic();
                        p1["corpid"] = this.SYS.corpid;
                        p1["operator"] = "SYSTEM";
                        p1["window"] = this.ClassName;
                        p1["code"] = "PaymentList";
                        p1["status"] = 1;
                        p1["message"] = ss1;
                        p1["title"] = "要显示的付款方式";
                        p1["type"] = "SYSTEM";
                        p1["state"] = "正常";
                        // Written as a replace statement into window_config. The cached config is
                        // cleared, but is_payment is only read in ue_initializtion, so the change
                        // applies after the window is reopened.
                        s1 = ForestJson.to_sql(p1, "window_config", "replace");
                        zg.ExecuteSQL(s1);
                        appconfig["window_config"] = null;
                        MsgBox.Show("保存成功,重新打开窗口生效!");
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside '...': a'b becomes a''b
        /// and a\b becomes a\\b. Null is returned as null.
        /// </summary>
        static string EscapeSql(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }




}
