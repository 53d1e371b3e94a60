/*
 * Builds the SQL filter for a till-receipt report over sell_waste_payment rows, after setting the
 * default query window to yesterday. AddCondition turns each non-empty query key into a fragment,
 * doubling single quotes in values. Keys that test the whole receipt become exists subqueries over
 * sell_waste_all with alias s1, joined on posid and receipt. Date keys feed both the main filter
 * and a shared s1 date condition, and amount bounds are collected during the loop and applied as
 * one grouped subquery after it. The ...result... markers left in subqueries are filled with the
 * s1 date condition last, so the order of keys in the query does not matter.
 */
using System;
using System.Collections.Generic;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Till-receipt query; filters on payment rows may match other rows of the same receipt through
    /// the s1 subqueries.
    /// </summary>
    internal class w_sell_waste_all_zj : w_basic_zgreport
    {
        public w_sell_waste_all_zj()
        {
        }


        public override void ue_initializtion()
        {
            base.ue_initializtion();

            this.DSTable = "sell_waste_payment";
            this.is_query_window = "dw_sell_waste_payment_query";

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject  = "dw_sell_waste_all_zj";
            // The title is changed after the DataWindow object is assigned, because Modify acts on
            // the object currently loaded.
            dw_report.Modify("t_title.text='营业后销售小票查询(恒远)'");
        }

        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);

            // Default range is from the start of yesterday to one second before midnight today,
            // which covers all of yesterday.
            qs["startdate"] = System.DateTime.Today.AddDays(-1);
            qs["enddate"] = System.DateTime.Today.AddSeconds(-1);
        }

        /// <summary>
        /// Builds the WHERE fragment. ls_condition collects the date limits; every "...result..."
        /// marker is replaced with it at the end, so subqueries use the same date window.
        /// </summary>
        public override string AddCondition(g.xdic rq)
        {
            // ls_filter collects the finished fragment. ls_key holds the fragment for the current
            // key and is appended after the switch when non-empty. Some keys write to ls_filter
            // directly, with the same effect.
            string ls_filter = string.Empty;

            string ls_filter1 = string.Empty;
            string ls_filter2 = string.Empty;
            string ls_key;
            string ks = string.Empty;
            string ks2;
            // ls_condition gathers the date limits rewritten for alias s1; it is only complete
            // after the loop, which is why subqueries carry a marker instead of the text.
            string ls_condition=string.Empty;
            // Table searched by every s1 subquery; its rows are tied to the current row by posid
            // and receipt.
            string tableName = "sell_waste_all";
            // Sentinels meaning "no limit"; the amount subquery is added only when a bound moves
            // past them.
            double ld_1 = -999999;
            double ld_2 = 999999;
            string ls_find;

            foreach(KeyValuePair<string, object> item in rq)
            {
                string value = string.Empty;
                if (item.Value == null) continue;
                if (item.Value is DateTime)
                {
                    // Milliseconds are kept so that an end time such as 23:59:59 is compared
                    // exactly.
                    value = ((DateTime)item.Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
                else
                {
                    value = item.Value.ToString();
                }

                // A value that is empty after conversion is skipped, so a blank query field adds
                // no filter.
                ks = value.Replace("'", "''");
                if (ks.ToString() == string.Empty) continue;
                ls_key = string.Empty;

                switch (item.Key)
                {
                    case "startdate":
                        // A start date that does not parse as a date/time is ignored rather than
                        // reported.
                        if (base_function.IsDateTime(ks))
                        {
                            // With SYS_24HOUR set to "1", the range is taken from the sell time
                            // rather than the business date.
                            if (Program.GetSystemConfig("SYS_24HOUR","status","") == "1")
                            {
                                ls_key = string.Format(" and sell_waste_payment.selltime>='{0}' ", ks);
                                ls_condition += string.Format(" and s1.selltime>='{0}' ", ks);
                            }
                            else
                            {
                                ls_key = string.Format(" and sell_waste_payment.busdate>='{0}' ", ks);
                                ls_condition += string.Format(" and s1.busdate>='{0}' ", ks);
                            }
                        }
                        break;
                    case "enddate":
                        if (base_function.IsDateTime(ks))
                        {
                            if (Program.GetSystemConfig("SYS_24HOUR","status","") == "1")
                            {
                                ls_key = string.Format(" and sell_waste_payment.selltime<='{0}' ", ks);
                                ls_condition += string.Format(" and s1.selltime<='{0}' ", ks);
                            }
                            else
                            {
                                ls_key = string.Format(" and sell_waste_payment.busdate<='{0}' ", ks);
                                ls_condition += string.Format(" and s1.busdate<='{0}' ", ks);
                            }
                        }
                        break;
                    case "posid":
                        // No wildcard is added, so this is an exact match unless the entered value
                        // itself contains % or _.
                        ls_key = string.Format(" and sell_waste_payment.posid like '{0}' ", ks);
                        break;
                    case "receid":
                        ls_filter += string.Format(" and sell_waste_payment.receid like '{0}' ", ks);
                        break;
                    case "organ":
                        // Keeps rows whose department belongs to any organisation whose code
                        // starts with the value.
                        ls_filter += string.Format(" and sell_waste_payment.depart in (select code from sys_depart where organ like '{0}%') ", ks);
                        break;
                    case "depart":
                        ls_filter += string.Format(" and sell_waste_payment.depart like '{0}%' ", ks);
                        break;
                    case "receipt":
                        ls_key = string.Format(" and sell_waste_payment.receipt like '{0}' ", ks);
                        break;
                    case "seller":
                        // A single-space value selects receipts with no seller, where a null
                        // seller counts as blank.
                        if (ks == " ")
                            ls_key = string.Format(" and ifnull(sell_waste_payment.seller,' ') = ' ' ");
                        else
                            ls_key = string.Format(" and sell_waste_payment.seller = '{0}' ", ks);
                        break;
                    case "selltype":
                        // The base two-argument overload is tried first. Only when it returns
                        // nothing and the value is numeric is selltype compared as an unquoted
                        // number, for example 3 gives selltype=3.
                        ls_key = AddCondition(item.Key, ks);
                        if (ls_key == string.Empty && base_function.IsNumber(ks))
                            ls_key = string.Format(" and sell_waste_payment.selltype={0} ", ks);
                        break;
                    case "type":
                        // A comma list becomes an IN list, for example "付款,找钱" becomes '付款','找钱'.
                        if (ks.IndexOf(",") > 0)
                        {
                            ks = ("'" + ks + "'").Replace(",", "','");
                            ls_key = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_payment.posid and s1.receipt=sell_waste_payment.receipt ...result... and s1.type in ({0}) ) ", ks,tableName,ls_condition);
                        }
                        else if (ks == "清除")
                        {
                            ls_key = string.Format(" and not exists(select 1 from {1} s1 where s1.posid=sell_waste_payment.posid and s1.receipt=sell_waste_payment.receipt ...result... and s1.type in ('单品销售','退货','付款','找钱','更正') ) ", ks,tableName,ls_condition);
                        }
                        else
                        {
                            ls_key = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_payment.posid and s1.receipt=sell_waste_payment.receipt ...result... and s1.type like '%{0}%') ", ks, tableName, ls_condition);
                        }
                        if (ls_key == string.Empty) ls_key = string.Format(" and sell_waste_payment.type like '{2}'",tableName, item.Key, value.Replace("'", "''"));

                        break;
                    case "cardid":
                        ls_key = string.Format(" and (sell_waste_payment.card_face like '{0}%' or sell_waste_payment.cardid='{0}') ", ks);
                        // The second assignment replaces the first, so the filter used is the
                        // exists test. A receipt matches when any of its s1 rows carries a card
                        // whose face number starts with the value or whose id equals it.
                        ls_key = string.Format(" and exists(select 1 from {1} s1,vip_cards where s1.posid=sell_waste_payment.posid and s1.receipt=sell_waste_payment.receipt ...result... and vip_cards.card_id=s1.cardid and (vip_cards.card_face like '{0}%' or vip_cards.card_id='{0}')  ) ", ks, tableName, ls_condition);
                        break;
                    case "provider":
                        // Keeps rows for items whose provider code starts with the value.
                        ls_key = string.Format(" and sell_waste_payment.code in (select code from commodity where commodity.provider like '{0}%') ", ks);
                        break;

                    case "payment":
                        // The detail view filters its own payment column, together with the region
                        // if one is given; other views match any payment row of the receipt.
                        if (dw_report.DataWindowObject == "dw_sell_waste_payment_mx")
                        {
                            ls_key = string.Format(" and sell_waste_payment.payment like '{0}%' ", ks, tableName, ls_condition);
                            if (rq.GetString("region") != string.Empty) ls_key += string.Format(" and sell_waste_payment.region='{0}' ", (rq.GetString("region") ?? string.Empty).Replace("'", "''"));
                        }
                        else if (ks == "提货卡返利")
                        {
                            ls_key = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_payment.posid and s1.receipt=sell_waste_payment.receipt ...result... and s1.payment like '%提货卡%' and s1.region=05 and s1.type<>'作废') ", ks, tableName, ls_condition);
                        }
                        else
                        {
                            // Any other value keeps receipts with at least one non-void s1 row
                            // whose payment contains the value anywhere.
                            ls_key = string.Format(" and exists(select 1 from {1} s1 where s1.posid=sell_waste_payment.posid and s1.receipt=sell_waste_payment.receipt ...result... and s1.payment like '%{0}%' and s1.type<>'作废') ", ks, tableName, ls_condition);
                        }
                        break;
                    case "sum_sell_1":
                        // A non-numeric bound is ignored and the sentinel stays, so it cannot
                        // trigger the amount subquery on its own.
                        if (base_function.IsNumber(ks)) ld_1 = double.Parse(ks);
                        break;
                    case "sum_sell_2":
                        if (base_function.IsNumber(ks)) ld_2 = double.Parse(ks);
                        break;
                    case "code":
                        // Matches the item itself or any id listed in commodity_chi under that
                        // code.
                        ls_key = string.Format(" and (sell_waste_payment.code='{0}' or sell_waste_payment.code in(select id from commodity_chi where code='{0}')) ", ks);
                        break;
                    case "barcode":
                        // Only a leading wildcard is added, so the entered digits must form the
                        // end of the barcode.
                        ls_key = string.Format(" and (sell_waste_payment.barcode like '%{0}') ", ks);
                        break;
                    case "nature":
                        // The item's nature code matches when its first two characters appear
                        // anywhere in the entered value.
                        ls_key = string.Format(" and sell_waste_payment.code in(select code from commodity where '{0}' like concat('%',substring(nature,1,2),'%')) ", ks);
                        break;
                    case "region":
                        // Here the region is tested on the row itself, not through a receipt
                        // subquery.
                        ls_filter += string.Format(" and sell_waste_payment.region like '{0}' ", ks);
                        break;
                    default:
                        // Unlisted keys go to the base two-argument overload, which decides
                        // whether and how they filter.
                        ls_key = AddCondition(item.Key, ks);
                        break;
                }

                if ( ls_key != string.Empty)
                    ls_filter += ls_key;
            }


            // The cancel-log view excludes ordinary sale, payment and shift rows.
            if (this.WindowName == "w_sell_waste_cancel")
            {
                ls_filter += string.Format(" and sell_waste_payment.type not in ('单品销售','退货','更正','付款','找钱','签到','交班','费用收入','费用支出','会员充值') ");
                // Example: sum_sell_1 = 100 with no upper bound sets ld_1 to 100, so the test runs
                // and keeps receipts whose daily summed sum_sell lies between 100 and 999999.
                if (ld_1 > -999999 || ld_2 < 999999)
                {
                    // In the cancel view every row of the receipt on the same sell date is summed.
                    // <=> is MySQL's null-safe equality, so rows with null sell times still
                    // compare.
                    ls_filter += string.Format(" and (select 1 from {1} s1 where s1.posid=sell_waste_payment.posid and s1.receipt=sell_waste_payment.receipt ...result... and date_format(s1.selltime,'%Y-%m-%d')<=>date_format(sell_waste_payment.selltime,'%Y-%m-%d') " 
                        + "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tgroup by date_format(s1.selltime,'%Y-%m-%d'),s1.posid,s1.receipt having sum(s1.sum_sell)>={2} and sum(s1.sum_sell)<={3}) " , ks, tableName, ld_1, ld_2);
                }
            }
            else
            {
                if (ld_1 > -999999 || ld_2 < 999999)
                {
                    // Outside the cancel view only payment and change rows are summed, so the
                    // bounds apply to the receipt's payment total for that day.
                    ls_filter += string.Format(" and (select 1 from {1} s1 where s1.posid=sell_waste_payment.posid and s1.receipt=sell_waste_payment.receipt ...result... and date_format(s1.selltime,'%Y-%m-%d')<=>date_format(sell_waste_payment.selltime,'%Y-%m-%d') " 
                        + "\r\n\t\t\t\t\tand s1.type in ('付款','找钱') group by date_format(s1.selltime,'%Y-%m-%d'),s1.posid,s1.receipt having sum(s1.sum_sell)>={2} and sum(s1.sum_sell)<={3}) ", ks, tableName, ld_1, ld_2);
                }
            }

            // Runs after all filters are built, so subqueries written before the date keys were
            // read still receive the complete date condition.
            ls_filter = System.Text.RegularExpressions.Regex.Replace(ls_filter, "...result...", ls_condition, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Each fragment begins with " and ", so the result is either empty or a run of
            // and-terms.
            return ls_filter;
        }
    }
}
