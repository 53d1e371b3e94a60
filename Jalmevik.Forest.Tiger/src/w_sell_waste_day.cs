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
        public string is_tbname = string.Empty;
        public string is_type = string.Empty;
        public string is_sql = string.Empty;

        public w_sell_waste_day()
        {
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
                GroupBox bx = this.CreateHRedioBox("明细,小票汇总,付款明细", "明细", 10, "");
                this.panel1.Controls.Add(bx);
                bx.Location = new Point(80, (this.panel1.Height - bx.Height) / 2);
                bx.Text = "查询方式";
            }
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
            string text = string.Empty;
            string text2 = string.Empty;
            string text3 = string.Empty;
            string text4 = string.Empty;
            string str2 = string.Empty;
            string str3 = string.Empty;
            string str4 = string.Empty;
            double min = -999999.0;
            double max = 999999.0;
            string text5 = string.Empty;
            if (this.is_tbname == string.Empty)
            {
                str4 = (this.WindowName == "w_sell_waste_day") ? "sell_waste_day" : "sell_waste_all";
            }
            else
            {
                str4 = this.is_tbname;
            }
            foreach (KeyValuePair<string, object> pair in rq)
            {
                string str8 = string.Empty;
                if (pair.Value == null)
                {
                    continue;
                }
                if (pair.Value is DateTime)
                {
                    str8 = ((DateTime)pair.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
                else
                {
                    str8 = pair.Value.ToString();
                }
                str2 = SqlEscape(str8);
                if (str2.ToString() == string.Empty)
                {
                    continue;
                }
                str3 = string.Empty;
                string str7 = pair.Key;
                switch (str7)
                {
                    case "startdate":
                        if (base_function.IsDateTime(str2))
                        {
                            if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
                            {
                                str3 = string.Format(" and sell_waste_day.selltime>='{0}' ", str2);
                                text4 += string.Format(" and s1.selltime>='{0}' ", str2);
                            }
                            else
                            {
                                str3 = string.Format(" and sell_waste_day.selldate>='{0}' ", str2);
                                text4 += string.Format(" and s1.selldate>='{0}' ", str2);
                            }
                        }
                        break;

                    case "enddate":
                        if (base_function.IsDateTime(str2))
                        {
                            if (Program.GetSystemConfig("SYS_24HOUR", "status", "") == "1")
                            {
                                str3 = string.Format(" and sell_waste_day.selldate<='{0}' ", str2);
                                text4 += string.Format(" and s1.selldate<='{0}' ", str2);
                            }
                            else
                            {
                                str3 = string.Format(" and sell_waste_day.selldate<='{0}' ", str2);
                                text4 += string.Format(" and s1.selltime<='{0}' ", str2);
                            }
                        }
                        break;

                    case "posid":
                        str3 = string.Format(" and sell_waste_day.posid like '{0}' ", str2);
                        break;

                    case "receid":
                        text += string.Format(" and sell_waste_day.receid like '{0}' ", str2);
                        break;

                    case "organ":
                        text += string.Format(" and sell_waste_day.depart in (select code from sys_depart where organ like '{0}%') ", str2);
                        break;

                    case "depart":
                        text += string.Format(" and sell_waste_day.depart like '{0}%' ", str2);
                        break;

                    case "receipt":
                        str3 = string.Format(" and sell_waste_day.receipt like '{0}' ", str2);
                        break;

                    case "seller":
                        if (str2 == " ")
                        {
                            str3 = string.Format(" and ifnull(sell_waste_day.seller,' ') = ' ' ", new object[0]);
                        }
                        else
                        {
                            str3 = string.Format(" and sell_waste_day.seller = '{0}' ", str2);
                        }
                        break;

                    case "selltype":
                        switch (str2)
                        {
                            case "46":
                                str3 = " and ifnull(sell_waste_day.client,'')=''";
                                break;

                            case "47":
                                str3 = " and ifnull(sell_waste_day.client,'')<>''";
                                break;

                            case "100":
                                str3 = " and sell_waste_day.selltype like '%' ";
                                break;

                            default:
                                str3 = this.AddCondition(pair.Key, str8);
                                break;
                        }
                        if (str3 == string.Empty)
                        {
                            str3 = string.Format(" and sell_waste_day.selltype='{0}' ", str2);
                        }
                        break;

                    case "type":
                        if (str2.IndexOf(",") > 0)
                        {
                            str2 = ("'" + str2 + "'").Replace(",", "','");
                            str3 = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.type in ({0}) ) ", str2, str4, text4);
                        }
                        else if (str2 == "清除")
                        {
                            str3 = string.Format(" and not exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.type in ('单品销售','退货','付款','找钱','更正') ) ", str2, str4, text4);
                        }
                        else
                        {
                            str3 = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.type like '%{0}%') ", str2, str4, text4);
                        }
                        if (pair.Value.ToString() == "清除")
                        {
                            str3 = string.Format(" and sell_waste_day.region='{2}'", new object[] { str4, pair.Key, SqlEscape(pair.Value.ToString()) });
                        }
                        else
                        {
                            str3 = string.Format(" and sell_waste_day.type like '{2}'", new object[] { str4, pair.Key, SqlEscape(pair.Value.ToString()) });
                        }
                        break;

                    case "cardid":
                        str3 = string.Format(" and (sell_waste_day.card_face like '{0}%' or sell_waste_day.cardid='{0}') ", str2);
                        str3 = string.Format(" and exists(select 1 from {1} s1,vip_cards where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and vip_cards.card_id=s1.cardid and (vip_cards.card_face like '{0}%' or vip_cards.card_id='{0}')  ) ", str2, str4, text4);
                        break;

                    case "provider":
                        str3 = string.Format(" and commodity.provider='{0}' ", str2);
                        break;

                    case "payment":
                        if (this.dw_report.DataWindowObject == "dw_sell_waste_payment_mx")
                        {
                            str3 = string.Format(" and sell_waste_day.payment like '{0}%' ", str2, str4, text4);
                            if (rq.GetString("region") != string.Empty)
                            {
                                str3 = str3 + string.Format(" and sell_waste_day.region='{0}' ", SqlEscape(rq.GetString("region")));
                            }
                        }
                        else if (str2 == "提货卡返利")
                        {
                            str3 = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.payment like '%提货卡%' and s1.region=05 and s1.type<>'作废') ", str2, str4, text4);
                        }
                        else
                        {
                            str3 = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.payment like '%{0}%' and s1.type<>'作废') ", str2, str4, text4);
                        }
                        break;

                    case "sum_sell_1":
                        if (base_function.IsNumber(str2))
                        {
                            min = double.Parse(str2);
                        }
                        break;

                    case "sum_sell_2":
                        if (base_function.IsNumber(str2))
                        {
                            max = double.Parse(str2);
                        }
                        break;

                    case "code":
                        str3 = string.Format(" and (sell_waste_day.code='{0}' or sell_waste_day.code in(select id from commodity_chi where code='{0}')) ", str2);
                        break;

                    case "barcode":
                        str3 = string.Format(" and (sell_waste_day.barcode like '%{0}') ", str2);
                        break;

                    case "nature":
                        str3 = string.Format(" and sell_waste_day.code in(select code from commodity where '{0}' like concat('%',substring(nature,1,2),'%')) ", str2);
                        break;

                    case "region":
                        str3 = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and s1.region='{0}' and s1.type<>'作废') ", str2, str4, text4);
                        break;

                    default:
                        str3 = this.AddCondition(pair.Key, str8);
                        break;
                }
                if (str3 != string.Empty)
                {
                    text += str3;
                }
            }
            if (this.WindowName == "w_sell_waste_cancel")
            {
                text += string.Format(" and sell_waste_day.type not in ('单品销售','退货','更正','付款','找钱','签到','交班','费用收入','费用支出','会员充值') ", new object[0]);
                if ((min > -999999.0) || (max < 999999.0))
                {
                    text += string.Format(" and (select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and date_format(s1.selltime,'%Y-%m-%d')<=>date_format(sell_waste_day.selltime,'%Y-%m-%d') \r\n\t\t\t\t\t\t\t\t\t\t\t\t\tgroup by date_format(s1.selltime,'%Y-%m-%d'),s1.posid,s1.receipt having sum(s1.sum_sell)>={2} and sum(s1.sum_sell)<={3}) ", new object[] { str2, str4, min, max });
                }
            }
            else if ((min > -999999.0) || (max < 999999.0))
            {
                text += string.Format(" and (select 1 from {1} s1 where s1.posid=sell_waste_day.posid and s1.receipt=sell_waste_day.receipt ...result... and date_format(s1.selltime,'%Y-%m-%d')<=>date_format(sell_waste_day.selltime,'%Y-%m-%d') \r\n\t\t\t\t\tand s1.type in ('付款','找钱') group by date_format(s1.selltime,'%Y-%m-%d'),s1.posid,s1.receipt having sum(s1.sum_sell)>={2} and sum(s1.sum_sell)<={3}) ", new object[] { str2, str4, min, max });
            }
            return Regex.Replace(text, "...result...", text4, RegexOptions.IgnoreCase);
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            int index = 0;
            if (this.dw_report.ObjectUnderMouse.Band.Type != Sybase.DataWindow.BandType.Detail)
            {
                return;
            }
            index = this.dw_report.ObjectUnderMouse.RowNumber;
            if ((index <= 0) || (index > this.dw_report.RowCount))
            {
                return;
            }
            List<xdic> jsonData = this.dw_report.ExportJson(index, index, "", "");
            this.ShowReceiptInfo("小票详情", jsonData);
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            qs["startdate"] = DateTime.Today;
            qs["enddate"] = DateTime.Today.AddDays(1.0).AddSeconds(-1.0);
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string text = string.Empty;
            string str2 = string.Empty;
            string str3 = string.Empty;
            string str4 = string.Empty;
            bool flag = true;
            if (sender is RadioButton)
            {
                if (!(sender as RadioButton).Checked)
                {
                    return;
                }
            }
            try
            {
                this.dw_report.SetRedrawOff();
                text = (sender as RadioButton).Text;
                string str6 = text;
                switch (str6)
                {
                    case "明细":
                        str2 = "dw_sell_waste_day";
                        break;

                    case "小票汇总":
                        str2 = "dw_sell_waste_receipt";
                        break;

                    case "付款明细":
                        str2 = "dw_sell_waste_payment_mx";
                        break;

                    case "营业中":
                        str2 = this.dw_report.DataWindowObject;
                        this.is_type = text;
                        break;

                    case "营业后":
                        str2 = this.dw_report.DataWindowObject;
                        this.is_type = text;
                        break;

                    default:
                        return;
                }
                if (str2 == "dw_sell_waste_day")
                {
                    str4 = this.GetWindowConfig("SellhzType", "message", "");
                    switch (str4)
                    {
                        case "付款金额":
                            this.dw_report.Modify("compute_4.expression=\"sum(case(   type   when '付款' then  sum_sell when '找钱' then  sum_sell else 0 ) )\"");
                            break;

                        default:
                            this.dw_report.Modify("compute_4.expression=\"sum(case(   type   when '单品销售' then  sum_sell when '退货' then  sum_sell when '更正' then  sum_sell else 0 ) )\"");
                            break;
                    }
                }
                if (this.dw_report.DataWindowObject == str2)
                {
                    flag = false;
                }
                else
                {
                    this.dw_report.DataWindowObject = str2;
                }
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
                    if ((this.is_type == "营业中") || (this.is_type == string.Empty))
                    {
                        str3 = this.dw_report.is_sql;
                        str3 = Regex.Replace(str3, "FROM SELL_WASTE_ALL SELL_WASTE_DAY", "FROM SELL_WASTE_DAY", RegexOptions.IgnoreCase);
                        this.is_tbname = "sell_waste_day";
                    }
                    else
                    {
                        str3 = Regex.Replace(this.dw_report.is_sql, "FROM SELL_WASTE_DAY", "FROM SELL_WASTE_ALL SELL_WASTE_DAY", RegexOptions.IgnoreCase);
                        this.is_tbname = "sell_waste_all";
                    }
                    this.dw_report.is_sql = str3;
                }
                if (flag)
                {
                    this.DataWindowChildLoadInfo("local");
                }
                if (this.dw_report.RowCount <= 0)
                {
                    this.dw_report.InsertRow(0);
                }
            }
            finally
            {
                this.dw_report.SetRedrawOn();
            }
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string str = string.Empty;
            string text2 = string.Empty;
            List<xdic> jsonData = null;
            List<xdic> list2 = new List<xdic>();
            StringBuilder builder = new StringBuilder();
            StringBuilder builder2 = new StringBuilder();
            int num = 0;
            string text = string.Empty;
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                str = item.Text;
            }
            else if (sender is Button)
            {
                str = (sender as Button).Text; // a quick-menu button
            }
            switch (str)
            {
                case "推送电子收银条":
                    num = this.dw_report.FindRow("isSelected()", 1, this.dw_report.RowCount);
                    if (num <= 0)
                    {
                        return;
                    }
                    jsonData = this.dw_report.ExportJson(1, this.dw_report.RowCount, "isSelected()", "");
                    if ((jsonData != null) && (jsonData.Count > 0))
                    {
                        var source = from row in jsonData group row by new Tuple<string, string, string>(row.GetDateTime("selldate").ToString("yyyy-MM-dd"), row.GetString("posid"), row.GetString("receipt"));
                        foreach (var group in source)
                        {
                            text2 = string.Format("select\r\n\t\t\t\t\t\t\t\t(select mobile from vip_customers where vip_customers.id=vip_cards.customer_id limit 1) as mobile,\r\n\t\t\t\t\t\t\t\tvip_cards.integral_all,\r\n\t\t\t\t\t\t\taccount_integral.* from account_integral,vip_cards\r\n\t\t\t\t\t\t\twhere account_integral.busdate>='{0}' and account_integral.busdate<date_add('{0}',interval 1 day) \r\n\t\t\t\t\t\t\t\t\tand account_integral.receipt='{2}' and account_integral.posid='{1}' and account_integral.resume='自动积分'\r\n\t\t\t\t\t\t\t\t\tand vip_cards.card_id=account_integral.card_id", group.Key.Item1, SqlEscape(group.Key.Item2), SqlEscape(group.Key.Item3));
                            builder.AppendLine(text2);
                            text2 = "union all";
                            builder.AppendLine(text2);
                            text2 = string.Format("select\r\n\t\t\t\t\t\t\t\tcommodity.name,\r\n\t\t\t\t\t\t\t\tcommodity.spec,\r\n\t\t\t\t\t\t\t\tcommodity.unit,\r\n\t\t\t\t\t\t\t\tsell_waste_day.*\r\n\t\t\t\t\t\t\tfrom sell_waste_day left join commodity on commodity.code=sell_waste_day.code\r\n\t\t\t\t\t\t\twhere sell_waste_day.selldate>='{0}' and sell_waste_day.selldate<date_add('{0}',interval 1 day) \r\n\t\t\t\t\t\t\t\t\tand sell_waste_day.receipt='{2}' and sell_waste_day.posid='{1}'", group.Key.Item1, SqlEscape(group.Key.Item2), SqlEscape(group.Key.Item3));
                            builder2.AppendLine(text2);
                            text2 = "union all";
                            builder2.AppendLine(text2);
                        }
                        if (builder.Length >= 5)
                        {
                            builder.Length -= 11;
                            builder2.Length -= 11;
                            list2 = zg.GetSQLJSon(builder.ToString()) as List<xdic>;
                            jsonData = zg.GetSQLJSon(builder2.ToString()) as List<xdic>;
                            foreach (xdic xdic in list2)
                            {
                                List<xdic> receiptRows = jsonData.FindAll(row => ((row.GetDateTime("selldate") >= DateTime.Parse(xdic.GetDateTime("busdate").ToString("yyyy-MM-dd"))) && (row.GetString("posid") == xdic.GetString("posid"))) && (row.GetString("receipt") == xdic.GetString("receipt")));
                                xdic["salesitems"] = receiptRows.FindAll(row => ((row.GetString("type") == "单品销售") || (row.GetString("type") == "退货")) || (row.GetString("type") == "赠送"));
                                xdic["salestender"] = receiptRows.FindAll(row => (row.GetString("type") == "付款") || (row.GetString("type") == "找钱"));
                            }
                            object obj2 = zg.ServiceInvoke("PushReceiptInfo", list2);
                            text2 = xjson.to_string(obj2);
                            text = "Request:\r\n" + xjson.to_string(list2) + "\r\n\r\nResponse:\r\n" + text2;
                            File.WriteAllText(Jalmevik.NoName.ApplicationPath + @"\temp\PushReceiptInfo_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt", text);
                            Clipboard.SetText(text2);
                            MsgBox.Show(text2);
                        }
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        public override bool CheckQuery(ref string as_errmsg, xdic qs)
        {
            bool flag = false;
            int num = 0;
            flag = base.CheckQuery(ref as_errmsg, qs);
            if (!flag)
            {
                return false;
            }
            DateTime time = new DateTime(2000, 1, 1);
            DateTime time2 = new DateTime(2099, 12, 31);
            if ((qs["startdate"] != null) &&  qs["startdate"] is DateTime)
            {
                time = qs.GetDateTime("startdate");
            }
            if ((qs["enddate"] != null) &&  qs["enddate"] is DateTime)
            {
                time2 = qs.GetDateTime("enddate");
            }
            num = (time2 - time).Days;
            if ((num > 90) && (MessageBox.Show("查询期间太长，可能无法查出结果，是否继续?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes))
            {
                return false;
            }
            return true;
        }
    }
}
