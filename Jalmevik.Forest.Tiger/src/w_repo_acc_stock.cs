/*
 * Stock-on-hand report window. One radio group picks which DataWindow object shows the stock:
 * detail, summary, per-commodity summary, zero stock or in transit. A second group filters the
 * loaded rows by age of last purchase, sign of the amount or shelf state, and a checkbox unions
 * in-transit rows into the report's select. The AddCondition and AddQuickCondition overloads turn
 * query input into SQL fragments, with user values passed through EscapeSql; the zero-stock object
 * has its own condition set because its select is built on commodity rather than cur_stock. After
 * a summary query, ModifyQueryResult uses a second HTTP connection, hc, to write each code's stock
 * total for store_organ into store_amou. radio_CheckedChanged sets is_type, is_fs and is_Filter,
 * which the condition builders, GetQueryResult and the double-click drill-down read later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using g;
namespace Jalmevik.Forest.Tiger
{
    public class w_repo_acc_stock : w_basic_zgreport
    {
        /// <summary>
        /// Base select of the current detail, summary or commodity-summary object, with the corpid
        /// condition already added. It is set only when radio_CheckedChanged switches to one of
        /// those three objects.
        /// </summary>
        public string is_sql = string.Empty;
        /// <summary>
        /// Client-side filter expression last chosen in the filter group; empty means no filter.
        /// GetQueryResult reapplies it after each query, but only for the detail objects or when
        /// is_fs is 负库存.
        /// </summary>
        public string is_Filter = string.Empty;
        /// <summary>
        /// Label of the radio button last checked in either group. GetQueryResult compares it with
        /// 负库存.
        /// </summary>
        public string is_fs = "全部";
        /// <summary>
        /// Current view label. It starts as 汇总 to match the default radio button, and the barcode
        /// conditions and the double-click drill-down branch on it.
        /// </summary>
        public string is_type = "汇总";
        /// <summary>
        /// Connection to the center server. The background task in ue_initializtion or
        /// ModifyQueryResult creates it, whichever finds it null first. It stays null when no
        /// server address can be found.
        /// </summary>
        HttpConnection hc = null;
        public w_repo_acc_stock()
        {
            DataWindowClearDate = "NO";
            // The menu list is comma-delimited, so the name is appended with a comma on both
            // sides.
            is_MenuItems += ",m_mix_query,";
        }
        private static string EscapeSql(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        public override void SetFormLayout()
        {
            string fs = "全部,进货超过***天,正库存,负库存";
            base.SetFormLayout();
            // The default 汇总 matches the initial is_type and the object chosen in
            // ue_initializtion.
            GroupBox gb = CreateHRedioBox("明细,汇总,商品汇总,零库存,在途商品", "汇总", 10, "");
            panel1.Controls.Add(gb);
            // Each group sits to the right of the previous control and is centred vertically. With
            // a panel height of 60 and a box height of 40, the top is (60-40)/2 = 10.
            gb.Location = new System.Drawing.Point(QuickBox.Right + 20, (panel1.Height - gb.Height) / 2);
            gb.Text = "查询方式";

            // The two shelf filters are offered only when this corpid test passes;
            // radio_CheckedChanged handles them by filtering on the frame column.
            if (SYS.corpid == "全部,进货超过***天,负库存")
            {
                fs += ",已上架,未上架";
            }
            GroupBox fw = CreateHRedioBox(fs, "全部", 5, "gbox3");
            panel1.Controls.Add(fw);
            fw.Location = new System.Drawing.Point(gb.Right + 20, (panel1.Height - fw.Height) / 2);
            fw.Text = "过滤";

            // chk1_CheckedChanged stores this checkbox's state in SYS.RunningInfo, and
            // radio_CheckedChanged reads it back to decide whether to union in-transit rows.
            GroupBox onway = CreateHCheckBox("显示在途商品", "", 5, "", 0, 16);
            panel1.Controls.Add(onway);
            onway.Location = new System.Drawing.Point(fw.Right + 40, (panel1.Height - onway.Height) / 2);
            onway.Text = "";
        }
        public override void ue_initializtion()
        {
            // AddOperatorPurCondition later branches on DSTable being cur_stock.
            DSTable = "cur_stock";
            is_query_window = "dw_repo_cur_stock_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            // Corpid 502179 gets the _costume variant here and in radio_CheckedChanged.
            dw_report.DataWindowObject = SYS.corpid == "502179"?"dw_repo_acc_stock_costume":"dw_repo_acc_stock";            

            // Lets the mixed query filter on cur_stock.amount as a decimal.
            MixQueryItem.Add(new xdic("ColumnName", "cur_stock.amount", "ColTitle", "数量", "Columntype", "decimal"));
            // Opens hc on a pool thread so the form does not wait for it. Without a CenterID the
            // main connection zg is cloned. Otherwise the server comes from the CenterID settings
            // with its port appended (7295 by default), falling back to the ZBSERVER config, which
            // is used as given. Any exception is swallowed, so hc may end up null or unconnected;
            // ModifyQueryResult checks IsConnected before using it.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate(object obj)
            {
                var ls_server = string.Empty;
                var ls_port = string.Empty;
                var ls_sql = string.Empty;
                var ls_data = string.Empty;
                var ls_sp = string.Empty;
                try
                {
                    if (hc == null)
                    {
                        if (CenterID == string.Empty)
                        {
                            hc = zg.Clone() as HttpConnection;
                            hc.Open();
                        }
                        else
                        {
                            ls_server = opt.GetString(CenterID, "Server");
                            if (ls_server == string.Empty)
                            {
                                ls_server = Program.GetSystemConfig("ZBSERVER", "message", "");
                            }
                            else
                            {
                                ls_port = opt.GetString(CenterID, "Port", "7295");
                                ls_server += ":" + ls_port;
                            }
                            // With no address at all, hc stays null so ModifyQueryResult can try
                            // the connection again.
                            if (ls_server == string.Empty) return;
                            hc = new HttpConnection();
                            hc.Database = "db" + SYS.corpid;
                            hc.Connect(ls_server);
                        }
                        ls_sql = "select 1 from sys_organ";
                        // A trivial select exercises the new connection; the result is not used.
                        ls_data = hc.GetString(ls_sql);
                    }
                }
                catch
                {
                }
            });
        }
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> list_menu = null;
            list_menu = base.CreateMenuList(as_menu);
            // RightMenuClicked matches this item by its title.
            xdic newMenu = new xdic("name", "m_updatetax", "title", "同步商品税率");
            list_menu.Add(newMenu);
            return list_menu;
        }
        /// <summary>
        /// 快捷查询条件
        /// </summary>
        public override string AddQuickCondition(string as_item, string as_value)
        {
            var lstr_where = string.Empty;
            switch (as_item)
            {
                case "barcode":
                    // The zero-stock select has no cur_stock table, so there the barcode test is
                    // tied to the commodity row.
                    if (is_type == "零库存")
                    {
                        lstr_where = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode like '{0}' and comm_barcode.code=commodity.code) \r\n\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode like '{0}' and comm_barcode.code=commodity_chi.id and commodity_chi.code=commodity.code)) ", EscapeSql(as_value));
                    }
                    else
                    {
                        // Unlike AddCondition(string, string), the value is the whole LIKE pattern
                        // with no wildcard added, so only an exact barcode or a pattern the user
                        // typed matches. A match can come from the commodity's own barcode or from
                        // the barcode of one of its commodity_chi children.
                        lstr_where = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode like '{0}' and comm_barcode.code=cur_stock.code) \r\n\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode like '{0}' and comm_barcode.code=commodity_chi.id and commodity_chi.code=cur_stock.code)) ", EscapeSql(as_value));
                    }
                    break;
                default:
                    lstr_where = base.AddQuickCondition(as_item, as_value);
                    break;
            }
            return lstr_where;
        }
        public override string AddCondition(xdic dic)
        {
            var lstr_where = string.Empty;
            var lstr_clause = string.Empty;
            string ls_item;
            string ls_value;
            var lstr_OrganidSql = string.Empty;
            var lstr_BillidSql = string.Empty;
            var lstr_RadioBtn = string.Empty;
            // Null input yields no condition.
            if (dic == null) return lstr_where;
            // Only the zero-stock object is handled here; every other object uses the base builder
            // with the whole dictionary.
            if (dw_report.DataWindowObject != "dw_repo_stock_zero")
            {
                return base.AddCondition(dic);
            }

            // Conditions on sell_data collect in lstr_clause, starting with the test that the
            // commodity has no cur_stock row; the rest collect in lstr_where. The result is
            // lstr_where followed by lstr_clause.
            lstr_clause = " and not exists(select 1 from cur_stock where cur_stock.code=commodity.code)";
            foreach (var k in dic)
            {
                // Skips the where key, empty keys, null or DBNull values, and values that format
                // to an empty string.
                if (k.Key.ToLower() == "where"
                    || k.Key == string.Empty)
                {
                    continue;
                }
                if (k.Value == null || k.Value is DBNull)
                {
                    continue;
                }
                ls_item = k.Key;
                ls_value = string.Empty;
                // Dates are formatted as yyyy-MM-dd HH:mm:ss so they compare as SQL datetime text.
                if (k.Value is DateTime) ls_value = ((DateTime)k.Value).ToString("yyyy-MM-dd HH:mm:ss");
                else ls_value = k.Value.ToString();
                if (ls_value == string.Empty)
                {
                    continue;
                }

                // Keys are matched case-insensitively.
                var action = ls_item.ToLower();
                if (action == "organ")
                {
                    lstr_clause += string.Format(" and sell_data.organ like '{0}%' ", EscapeSql(ls_value));
                }
                else if (action == "depart")
                {
                    lstr_clause += string.Format(" and sell_data.depart like '{0}%' ", EscapeSql(ls_value));
                }
                else if (action == "provider")
                {
                    // A commodity qualifies when any of its provider_price rows has a provider
                    // starting with the value.
                    lstr_where += string.Format(" and exists(select 1 from provider_price where provider_price.provider like '{0}%' and provider_price.code=commodity.code) ", EscapeSql(ls_value));
                }
                else if (action == "sort")
                {
                    lstr_clause += string.Format(" and sell_data.code in (select code from commodity where sort like '{0}%' )", EscapeSql(ls_value));
                }
                else if (action == "jyfs")
                {
                }
                else if (action == "barcode")
                {
                    // Here the barcode condition is appended to lstr_clause, so the not-exists
                    // clause set above is kept once a barcode is given.
                    if (is_type == "零库存")
                        lstr_clause += string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode like '{0}' and comm_barcode.code=commodity.code) \r\n\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode like '{0}' and comm_barcode.code=commodity_chi.id and commodity_chi.code=commodity.code)) ", EscapeSql(ls_value));
                    else
                        lstr_clause += string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode like '{0}' and comm_barcode.code=cur_stock.code) \r\n\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode like '{0}' and comm_barcode.code=commodity_chi.id and commodity_chi.code=cur_stock.code)) ", EscapeSql(ls_value));
                }
                else if (action == "mark")
                {
                    lstr_where += string.Format(" and sell_data.code in (select code  from commodity where mark='{0}' )", EscapeSql(ls_value));
                }
                else if (action == "frame")
                {
                    // 已上架 and 未上架 test only whether the commodity appears in frame_comm at all,
                    // with not placed before exists for 未上架. Any other value must equal
                    // frame_comm.frame exactly.
                    if (ls_value == "已上架" || ls_value == "未上架")
                    {
                        lstr_where += string.Format(" and {0} exists(select 1 from frame_comm where frame_comm.code=commodity.code) ", ls_value == "未上架" ? " not " : "");
                    }
                    else
                    {
                        lstr_where += string.Format(" and exists(select 1 from frame_comm where frame_comm.frame='{0}' and frame_comm.code=commodity.code) ", EscapeSql(ls_value));
                    }
                }
                else if (action == "size")
                    lstr_where += string.Format(" and commodity.code in (select code from commodity_chi where substring(code,9,2) like '{0}%') ", EscapeSql(ls_value));
                else if (action == "color")
                    lstr_where += string.Format(" and commodity.code in (select code from commodity_chi where substring(code,11,2) like '{0}%') ", EscapeSql(ls_value));
                else if (action == "class")
                    lstr_where += string.Format(" and commodity.code in (select code from commodity where class like '{0}') ", EscapeSql(ls_value));
                else if (action == "spfw")
                {
                    // Only 特价商品 adds a condition: a pop_info row for the same commodity and
                    // sell_data department whose end date is today or later. Other values add
                    // nothing.
                    switch (ls_value)
                    {
                        case "特价商品":
                            lstr_where += string.Format(" and exists(select 1 from pop_info where pop_info.enddate>=date_format(now(),'%Y-%m-%d') and pop_info.code=commodity.code and pop_info.depart=sell_data.depart) ");
                            break;
                        default:
                            break;
                    }
                }
                else if (action == "nature")
                {
                    // 组装商品 and 捆绑商品 require a commodity_chi child whose id is a commodity of that
                    // nature. The value here is one of the two case labels, so it contains no
                    // quote. Other values go to the base class's two-argument AddCondition, not to
                    // this class's override.
                    switch (ls_value)
                    {
                        case "组装商品":
                            lstr_where += string.Format(" and exists(select 1 from commodity_chi where commodity_chi.code=commodity.code and id in (select code from commodity where nature='{0}')) ", ls_value);
                            break;
                        case "捆绑商品":
                            lstr_where += string.Format(" and exists(select 1 from commodity_chi where commodity_chi.code=commodity.code and id in (select code from commodity where nature='{0}')) ", ls_value);
                            break;
                        default:
                            lstr_where += base.AddCondition(k.Key, ls_value);
                            break;
                    }
                }
                else if (action == "code")
                {
                    // Commodity code is matched as a prefix.
                    lstr_where += string.Format(" and commodity.code like '{0}%' ", EscapeSql(ls_value));
                }
            }
            // When either JM_DisplayAll or DisplayAllCommodity has status 0, only commodities with
            // a sell_data row whose state is not 撤柜 are listed. ifnull makes a null state count as
            // not 撤柜.
            if (Program.GetSystemConfig("JM_DisplayAll", "status", "") == "0" || Program.GetSystemConfig("DisplayAllCommodity", "status", "") == "0")
                lstr_where += string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and ifnull(sell_data.state,'')<>'撤柜') ");
            return lstr_where + lstr_clause;
        }
        /// <summary>
        /// 普通条件
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string lstr_where = string.Empty;
            // Full-width spaces become normal spaces before trimming, so a value made only of
            // full-width spaces counts as empty.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return lstr_where;

            // The zero-stock object gets no single-item condition here; its conditions come from
            // AddCondition(xdic).
            if (dw_report.DataWindowObject == "dw_repo_stock_zero")
            {
                return lstr_where;
            }
            DateTime ldt = new DateTime();
            var action = ls_item.ToLower();
            // billid and id both match cur_stock.acceptid as a prefix.
            if (action == "billid" || action == "id")
            {
                lstr_where = string.Format(" and cur_stock.acceptid like '{0}%' ", EscapeSql(ls_value));
            }
            else if (action == "organ")
            {
                // Matches stock of departments whose organ equals the value or whose organ text
                // occurs inside the value, so a value holding several organ codes matches stock of
                // each.
                lstr_where = string.Format(" and cur_stock.depart in (select code from sys_depart where organ='{0}'  or '{0}' like concat('%',sys_depart.organ,'%')) ", EscapeSql(ls_value));
            }
            else if (action == "provider")
            {
                // A comma in the value means a list of providers. The row matches when
                // ",provider," appears in the value with a comma put before and after it, so P01,P02
                // and ,P01,P02, match alike. Without a comma, values shorter
                // than 4 characters are matched as a prefix, and longer ones as a LIKE pattern.
                if (ls_value.StartsWith(",") || ls_value.IndexOf(",") > 0)
                {
                    // Example: P01,P02 becomes ',P01,P02,' like
                    // concat('%,',cur_stock.provider,',%'), which is true for provider P01 or P02.
                    lstr_where = string.Format(" and '{1}' like concat('%,',cur_stock.{0},',%') ", ls_item, "," + EscapeSql(ls_value) + ",");
                }
                else
                {
                    // AB becomes like 'AB%', while ABCD becomes like 'ABCD', an exact match unless
                    // the value holds wildcards.
                    lstr_where = string.Format(" and cur_stock.{0} like '{1}' ", ls_item, EscapeSql(ls_value.Length >= 4 ? ls_value : ls_value + "%"));
                }
            }
            else if (action == "jyfs" || action == "acctype" || action == "depart")
            {
                // These three columns are matched as prefixes of the value.
                lstr_where = string.Format(" and cur_stock.{0} like '{1}%' ", ls_item, EscapeSql(ls_value));
            }
            else if (action == "validate1")
            {
                // The expiry date is validate when it is set; otherwise it is busdate plus
                // commodity.keepday days.
                lstr_where = string.Format(" and (cur_stock.validate>='{0}' or (cur_stock.validate is null and date_add(cur_stock.busdate,interval commodity.keepday day)>='{0}')) ", EscapeSql(ls_value));
            }
            else if (action == "validate2")
            {
                // The end date is moved one day on and compared with <, so stock dated any time on
                // the chosen day is kept. DateTime.Parse throws if the value is not a date.
                ldt = DateTime.Parse(ls_value);
                ldt = ldt.AddDays(1);
                lstr_where = string.Format(" and (cur_stock.validate<'{0}' or (cur_stock.validate is null and date_add(cur_stock.busdate,interval commodity.keepday day)<'{0}')) ", ldt.ToString("yyyy-MM-dd"));
            }
            else if (action == "busdate1")
            {
                // The lower bound is inclusive and uses the value as typed.
                lstr_where = string.Format(" and cur_stock.busdate>='{0}' ", EscapeSql(ls_value));
            }
            else if (action == "busdate2")
            {
                // Uses the same next-day exclusive bound as validate2.
                ldt = DateTime.Parse(ls_value);
                ldt = ldt.AddDays(1);
                lstr_where = string.Format(" and cur_stock.busdate<'{0}' ", ldt.ToString("yyyy-MM-dd"));
            }
            else if (action == "startdate" || action == "enddate")
            {
            }
            else if (action == "barcode")
            {
                // Here the barcode is matched as a suffix, with % before the value.
                // AddQuickCondition and AddCondition(xdic) instead use the value as the whole
                // pattern.
                lstr_where = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=cur_stock.code) \r\n\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity_chi.id and commodity_chi.code=cur_stock.code)) ", EscapeSql(ls_value));
            }
            else if (action == "mark")
            {
                lstr_where = string.Format(" and cur_stock.code in (select code  from commodity where mark='{0}' )", EscapeSql(ls_value));
            }
            else if (action == "frame")
            {
                if (ls_value == "已上架" || ls_value == "未上架")
                {
                    // Same shelf rule as the dictionary overload, keyed on cur_stock.code.
                    lstr_where = string.Format(" and {0} exists(select 1 from frame_comm where frame_comm.code=cur_stock.code) ", ls_value == "未上架" ? " not " : "");
                }
                else
                {
                    lstr_where = string.Format(" and exists(select 1 from frame_comm where frame_comm.frame='{0}' and frame_comm.code=cur_stock.code) ", EscapeSql(ls_value));
                }
            }
            else if (action == "size")
                lstr_where = string.Format(" and cur_stock.code in (select code from commodity_chi where substring(code,9,2) like '{0}%') ", EscapeSql(ls_value));
            else if (action == "color")
                lstr_where = string.Format(" and cur_stock.code in (select code from commodity_chi where substring(code,11,2) like '{0}%') ", EscapeSql(ls_value));
            else if (action == "class")
                lstr_where = string.Format(" and cur_stock.code in (select code from commodity where class like '{0}') ", EscapeSql(ls_value));
            else if (action == "spfw")
            {
                // Same 特价商品 rule as the dictionary overload, with the department taken from
                // cur_stock.
                switch (ls_value)
                {
                    case "特价商品":
                        lstr_where = string.Format(" and exists(select 1 from pop_info where pop_info.enddate>=date_format(now(),'%Y-%m-%d') and pop_info.code=cur_stock.code and pop_info.depart=cur_stock.depart) ");
                        break;
                    default:
                        break;
                }
            }
            else if (action == "nature")
            {
                switch (ls_value)
                {
                    case "组装商品":
                        lstr_where = string.Format(" and exists(select 1 from commodity_chi where commodity_chi.code=commodity.code and id in (select code from commodity where nature='{0}')) ", ls_value);
                        break;
                    case "捆绑商品":
                        lstr_where = string.Format(" and exists(select 1 from commodity_chi where commodity_chi.code=commodity.code and id in (select code from commodity where nature='{0}')) ", ls_value);
                        break;
                    default:
                        lstr_where = base.AddCondition(ls_item, ls_value);
                        break;
                }
            }
            else
            {
                // Items not handled here fall back to the base class.
                lstr_where = base.AddCondition(ls_item, ls_value);
            }
            return lstr_where;
        }
        public override bool GetQueryResult(IForestConnection zg1, object qs, string as_curentid = "")
        {
            var lb_ret = false;

            // The base query runs first; if it fails, nothing is filtered.
            lb_ret = base.GetQueryResult(zg1, qs, as_curentid);
            if (!lb_ret) return false;

            // A new query reloads the rows, so the stored filter is applied again. This happens
            // only for the detail objects or when 负库存 is chosen.
            if (is_Filter != string.Empty && (dw_report.DataWindowObject == "dw_repo_acc_stock_mx" || dw_report.DataWindowObject == "dw_repo_acc_stock_mx_costume" || is_fs == "负库存"))
            {
                dw_report.SetRedrawOff();
                dw_report.SetFilter(is_Filter);
                dw_report.Filter();
                dw_report.SetRedrawOn();
            }
            return lb_ret;
        }
        /*重载,特殊处理,适合于通过TextBox的内容,控制RadioButton的情况*/
        public override void RadioTextBox_TextChanged(object sender, EventArgs e)
        {
            string ls_name = string.Empty;
            // Finds the radio button whose Name equals the text box's Tag. If that button is
            // checked, it runs radio_CheckedChanged for it so the day filter follows the typed
            // number; if not, nothing happens. The sender must be a TextBox with a non-null Tag.
            TextBox tb = sender as TextBox;

            foreach (Control item in tb.Parent.Controls)
            {
                if (!(item is RadioButton))
                {
                    continue;
                }
                if (item.Name != tb.Tag.ToString())
                {
                    continue;
                }
                if (!(item as RadioButton).Checked) return;
                radio_CheckedChanged(item, null);
                break;
            }

        }
        public override void chk1_CheckedChanged(object sender, EventArgs e)
        {
            var text = string.Empty;
            if (sender is CheckBox)
            {
                text = (sender as CheckBox).Text;
                // The state is kept under ClassName plus the checkbox text, which is where
                // radio_CheckedChanged reads it.
                SYS.RunningInfo[ClassName + "." + text] = (sender as CheckBox).Checked;
            }
            switch (text)
            {
                case "显示在途商品":
                    // A null sender makes radio_CheckedChanged skip the view switch and only
                    // rebuild dw_report.is_sql, with or without the in-transit union.
                    radio_CheckedChanged(null, null);
                    break;
                default:
                    base.chk1_CheckedChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Handles both radio groups. View buttons switch the DataWindow object and fall through to
        /// reset the report and rebuild its SQL. Filter buttons set or apply a row filter and
        /// return early. A null sender does only the SQL rebuild.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            var text = string.Empty;
            var amount = 0;

            var ls_sql = string.Empty;
            string ls_dw;

            if (sender == null)
            {
            }
            else
            {
                // Unchecking a button also fires this; only the newly checked button acts.
                if (!(sender as RadioButton).Checked) return;
                text = (sender as RadioButton).Text;
                // is_fs takes labels from both groups, so after a view switch it holds the view
                // label.
                is_fs = text;
                switch (text)
                {
                    case "明细":
                        // The object is reloaded only when it differs from the current one; is_sql
                        // then takes its select with the corpid condition added.
                        if (dw_report.DataWindowObject != "dw_repo_acc_stock_mx")
                        {
                            dw_report.DataWindowObject = SYS.corpid == "502179" ? "dw_repo_acc_stock_mx_costume" : "dw_repo_acc_stock_mx";
                            is_sql = dw_report.Describe("DataWindow.Table.Select");
                            is_sql = base_function.gf_add_where(is_sql, " and cur_stock.corpid='" + SYS.corpid + "'");
                            dw_report.Modify("datawindow.Readonly='yes'");
                        }
                        is_type = "明细";
                        break;
                    case "汇总":
                        if (dw_report.DataWindowObject != "dw_repo_acc_stock")
                        {
                            dw_report.DataWindowObject = SYS.corpid == "502179" ? "dw_repo_acc_stock_costume" : "dw_repo_acc_stock";
                            is_sql = dw_report.Describe("DataWindow.Table.Select");
                            is_sql = base_function.gf_add_where(is_sql, " and cur_stock.corpid='" + SYS.corpid + "'");
                            dw_report.Modify("datawindow.Readonly='yes'");
                        }
                        is_type = "汇总";
                        break;
                    case "商品汇总":
                        if (dw_report.DataWindowObject != "dw_repo_acc_stock_hz")
                        {
                            dw_report.DataWindowObject = SYS.corpid == "502179" ? "dw_repo_acc_stock_hz_costume" : "dw_repo_acc_stock_hz";
                            is_sql = dw_report.Describe("DataWindow.Table.Select");
                            is_sql = base_function.gf_add_where(is_sql, " and cur_stock.corpid='" + SYS.corpid + "'");
                            dw_report.Modify("datawindow.Readonly='yes'");
                        }
                        is_type = "商品汇总";
                        break;
                    // Zero-stock and in-transit objects leave is_sql unchanged and later return
                    // before the SQL rebuild.
                    case "零库存":
                        if (dw_report.DataWindowObject != "dw_repo_stock_zero")
                        {
                            dw_report.DataWindowObject = "dw_repo_stock_zero";
                            dw_report.Modify("datawindow.Readonly='yes'");
                        }
                        is_type = "零库存";
                        break;
                    case "在途商品":
                        if (dw_report.DataWindowObject != "dw_repo_acc_stock_onway")
                        {
                            dw_report.DataWindowObject = "dw_repo_acc_stock_onway";
                            dw_report.Modify("datawindow.Readonly='yes'");
                        }
                        is_type = "在途商品";
                        break;
                    case "全部":
                        // 全部 clears both the stored filter and the filter on the loaded rows, and
                        // keeps the current view.
                        is_Filter = string.Empty;
                        dw_report.SetRedrawOff();
                        dw_report.SetFilter("");
                        dw_report.Filter();
                        dw_report.SetRedrawOn();
                        return;
                    // Labels under which the day-count button may appear. Its Tag holds a list
                    // whose first text box contains the number of days.
                    case "System.Collections.Generic.List`1[System.Windows.Forms.TextBox]":
                    case "进货超过**天":
                    case "进货超过  天":
                    case "进货超过　　天":
                    case "进货超过　　　天":
                        // A missing Tag, or an empty or non-numeric count, leaves the filter
                        // unchanged.
                        if ((sender as RadioButton).Tag == null) return;
                        var list = (sender as RadioButton).Tag as List<TextBox>;
                        var ls_value = list[0].Text.Trim().Replace("\r\n", "");
                        if (ls_value == string.Empty || !ls_value.IsNumber()) return;
                        // Example: 30 days gives amount -30, so is_Filter keeps rows whose busdate
                        // is before today minus 30 days.
                        amount = 0 - int.Parse(ls_value);
                        is_Filter = string.Format("busdate<date('{0}')", DateTime.Today.AddDays(amount).ToString("yyyy-MM-dd"));
                        // On other objects the filter is only stored; GetQueryResult applies it
                        // after the next query on a detail object.
                        if (dw_report.DataWindowObject != "dw_repo_acc_stock_mx" && dw_report.DataWindowObject != "dw_repo_acc_stock_mx_costume") return;

                        dw_report.SetRedrawOff();
                        dw_report.SetFilter(is_Filter);
                        dw_report.Filter();
                        dw_report.SetRedrawOn();
                        return;
                    case "负库存":
                        // The rows are filtered only when an amount column exists, but the
                        // expression is stored either way. After later queries GetQueryResult
                        // reapplies it only for 负库存 or on detail objects.
                        is_Filter = " amount<0 ";
                        dw_report.SetRedrawOff();
                        if (dw_report.DataWindowColumnExists("amount"))
                        {
                            dw_report.SetFilter(is_Filter);
                            dw_report.Filter();
                        }
                        dw_report.SetRedrawOn();
                        return;
                    case "正库存":
                        is_Filter = " amount>0 ";
                        dw_report.SetRedrawOff();
                        if (dw_report.DataWindowColumnExists("amount"))
                        {
                            dw_report.SetFilter(is_Filter);
                            dw_report.Filter();
                        }
                        dw_report.SetRedrawOn();
                        return;
                    case "已上架":
                    case "未上架":
                        // A row counts as shelved when frame is neither null nor empty. This
                        // filter is not stored in is_Filter, so a later query does not apply it
                        // again.
                        if (!dw_report.DataWindowColumnExists("frame")) return;

                        ls_dw = text == "已上架" ? " (not isnull(frame) and frame<>'') " : " (isnull(frame) or frame='') ";
                        dw_report.SetRedrawOff();
                        dw_report.SetFilter(ls_dw);
                        dw_report.Filter();
                        dw_report.SetRedrawOn();
                        return;
                }
                // After a view switch the new object is restyled, its child lists are loaded and
                // one empty row is inserted.
                SetControlStyle(dw_report, "NO");
                DataWindowChildLoadInfo("local");
                dw_report.InsertRow(0);
                dw_report.SetRedrawOff();
                dw_report.SetRedrawOn();
            }

            ls_sql = string.Empty;
            var ls_detail = dw_report.DataWindowObject;
            // Zero-stock and in-transit objects keep their own select, so the in-transit union and
            // the row-number colouring are skipped for them.
            if (ls_detail == "dw_repo_stock_zero" || ls_detail == "dw_repo_acc_stock_onway") return;
            ls_sql = dw_report.Describe("DataWindow.Table.Select");
            //判断是否需要显示在途商品
            if (SYS.RunningInfo.GetString(ClassName + ".显示在途商品").ToLower() == "true")
            {
                // The in-transit table is aliased as CUR_STOCK so every column reference in the
                // select still resolves. Three spacings of the FROM clause are tried, ignoring
                // case. The rewritten select is appended with union all, so on-hand and in-transit
                // rows show together.
                string onwaySql = Regex.Replace(ls_sql, "FROM CUR_STOCK , COMMODITY", "FROM CUR_STOCK_ONWAY CUR_STOCK , COMMODITY", RegexOptions.IgnoreCase);
                onwaySql = Regex.Replace(onwaySql, "FROM CUR_STOCK ,COMMODITY", "FROM CUR_STOCK_ONWAY CUR_STOCK , COMMODITY", RegexOptions.IgnoreCase);
                onwaySql = Regex.Replace(onwaySql, "FROM CUR_STOCK,COMMODITY", "FROM CUR_STOCK_ONWAY CUR_STOCK , COMMODITY", RegexOptions.IgnoreCase);
                ls_sql = ls_sql + "\r\nunion all\r\n" + onwaySql;
            }
            // The row-number column is the visible detail column titled 序号 or computed by
            // getrow(). Its background gets a conditional colour that is RGB(225,190,0) for rows
            // with a non-empty type. Errors from Modify are ignored.
            List<xdic> columns = dw_report.config.FindAll(row => row.GetString("band") == "detail" && row.GetString("visible") == "1");
            xdic rownumber = columns.FirstOrDefault(row => row.GetString("coltitle") == "序号" || row.GetString("expression").Trim() == "getrow()");
            if (rownumber != null)
            {
                try
                {
                    dw_report.Modify(rownumber.GetString("name") + ".Background.Mode = 0");
                    dw_report.Modify(rownumber.GetString("name") + ".Background.Color= '536870912~tIF(isnull(type) or type=\"\",553648127,RGB(225,190,0))'");
                }
                catch
                {
                }
            }
            // The report's is_sql holds the select used by the next query.
            dw_report.is_sql = ls_sql;
        }
        public override string GetQuickSearchCondition(string as_item, string as_data)
        {
            string ls_where = string.Empty;
            switch (as_item)
            {
                case "provider":
                    // Only provider quick searches add a condition, as an exact match; every other
                    // item returns empty.
                    ls_where = string.Format(" and cur_stock.provider='{0}' ", EscapeSql(as_data));
                    break;
                default:
                    break;
            }
            return ls_where;
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            // Both date ranges are removed, so the default query is not limited by purchase or
            // expiry date.
            base.ModifyDefaultQueryData(qs);
            qs.Remove("busdate1");
            qs.Remove("busdate2");
            qs.Remove("validate1");
            qs.Remove("validate2");
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            ObjectAtPointer oap = dw_report.ObjectUnderMouse;
            int rowpos = oap.RowNumber;
            string click_gob_type = oap.Gob.Name;
            string ls_dw = string.Empty;
            string lstr_condition = string.Empty;
            string ls_proc = string.Empty;
            string ls_sql = string.Empty;
            string ls_data = string.Empty;
            string ls_organ = string.Empty;
            string ls_filter = string.Empty;
            DataStore ds = new DataStore();

            string ls_info = string.Empty;
            string ls_depart = string.Empty;
            DateTime ldt1 = new DateTime(1990, 1, 1);
            string ls_type = "select";
            // Ignores clicks outside the data rows or on no object.
            if (rowpos <= 0 || rowpos > dw_report.RowCount) return;
            if (click_gob_type == string.Empty) return;

            if (jquery == null) return;

            // A click on the DataWindow background falls back to the current column. The
            // drill-down needs a named object that exists in the report.
            if (click_gob_type.ToLower() == "datawindow") click_gob_type = dw_report.is_CurrentColumn;
            if (click_gob_type.ToLower() == "datawindow" || click_gob_type == string.Empty) return;

            if (!dw_report.DataWindowObjectExists(click_gob_type)) return;

            // Only the 汇总 view drills down. The detail object is queried for the row's commodity
            // code and, when set, for departments starting with the row's depart. Rows without a
            // code are ignored.
            switch (is_type)
            {
                case "汇总":
                    ls_dw = "dw_repo_acc_stock_mx";
                    var ls_commid = dw_report.IsItemNull(rowpos, "code") ? string.Empty : dw_report.GetItemString(rowpos, "code");//商品编码
                    if (ls_commid == string.Empty) return;
                    lstr_condition += string.Format(" and cur_stock.code='{0}' ", EscapeSql(ls_commid));

                    ls_depart = dw_report.IsItemNull(rowpos, "depart") ? string.Empty : dw_report.GetItemString(rowpos, "depart").Trim();
                    if (ls_depart != string.Empty) lstr_condition += string.Format(" and cur_stock.depart like '{0}%' ", EscapeSql(ls_depart));
                    break;
                default:
                    return;
            }

            u_infobox.setinfo("正在检索数据......");
            ds.LibraryList = is_LibraryList;

            // ls_type is set to select above, so the detail select is built from
            // dw_repo_acc_stock_mx plus the row conditions and run on zg.
            switch (ls_type)
            {
                case "proc":
                    ls_data = zg.GetProcResult(ls_sql);
                    break;
                case "select":
                    ds.DataWindowObject = ls_dw;
                    ls_sql = ds.Describe("DataWindow.Table.Select");
                    ls_sql = base_function.gf_add_where(ls_sql, lstr_condition);
                    ls_data = zg.GetSQLResult(ls_sql);
                    break;
                default:
                    u_infobox.setinfo("");
                    break;
            }
            u_infobox.setinfo("");
            // The result is shown in a modal detail window of 850 by 620 pixels.
            w_basic_showdetail w1 = new w_basic_showdetail();
            w1.LibraryList = is_LibraryList;
            w1.DataWindowObject = ls_dw;
            w1.is_corpid = SYS.corpid;
            w1.as_data = ls_data;
            w1.as_info = ls_info;
            w1.Width = 850;
            w1.Height = 620;
            w1.ShowDialog();
        }

        public override string ModifyQueryResult(IForestConnection zg1, object obj)
        {
            var ls_data = string.Empty;
            var columnName = string.Empty;
            var ll_update = false;

            List<xdic> lst_row = null;
            string ls_json = string.Empty;
            string ls_host = string.Empty;
            string ls_port = string.Empty;
            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            StringBuilder sb = new StringBuilder();
            try
            {
                // Only the standard 汇总 and 商品汇总 objects get the store stock; all other objects go
                // straight to the base.
                if (dw_report.DataWindowObject == "dw_repo_acc_stock" || dw_report.DataWindowObject == "dw_repo_acc_stock_hz")
                {
                    dw_temp.SetRedrawOff();
                    try
                    {
                        // Same lazy connection as in ue_initializtion, except that a missing
                        // address just leaves hc null.
                        if (hc == null)
                        {
                            if (CenterID == string.Empty)
                            {
                                hc = zg.Clone() as HttpConnection;
                                hc.Open();
                            }
                            else
                            {
                                ls_host = opt.GetString(CenterID, "Server");
                                if (ls_host == string.Empty)
                                {
                                    ls_host = Program.GetSystemConfig("ZBSERVER", "message", "");
                                }
                                else
                                {
                                    ls_port = opt.GetString(CenterID, "Port", "7295");
                                    ls_host += ":" + ls_port;
                                }
                                if (ls_host != string.Empty)
                                {
                                    hc = new HttpConnection();
                                    hc.Database = "db" + SYS.corpid;
                                    hc.Connect(ls_host);
                                }
                            }
                        }
                        if (hc != null && hc.IsConnected)
                        {
                            // Rows are 1-based and empty codes are skipped. Codes 001 and 002
                            // build '001','002',''; the closing '' absorbs the trailing comma.
                            for(var i=1;i<=dw_temp.RowCount;i++){
                                ls_code = dw_temp.IsItemNull(i,"code") ? string.Empty : dw_temp.GetItemString(i, "code");
                                if(ls_code==string.Empty){
                                    continue;
                                }
                                sb.Append("'").Append(EscapeSql(ls_code)).Append("',");
                            }
                            // If no code was collected, sb is empty and the lookup is skipped.
                            if(sb.Length >= 5)
                            {
                                sb.Append("''");
                                // Sums cur_stock.amount per code, limited to store_organ.
                                ls_sql = string.Format("select code,sum(amount) as store_amou from cur_stock where code in ({0}) and organ='{1}' group by code", sb.ToString(), EscapeSql(store_organ));
                                lst_row = hc.GetSQLJSon(ls_sql) as List<xdic>;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Connection or query failures are swallowed above, so the report still passes
                    // through the base with its own data.
                    columnName = "code";
                    if(lst_row != null && lst_row.Count > 0)
                    {
                        // Rows are matched on code and store_amou is set from the lookup. The
                        // updated dw_temp data then replaces obj for the base call.
                        dw_temp.UpdateFromJson(lst_row,columnName,"store_amou");
                        ll_update = true;
                    }
                    if(ll_update == true)
                    {
                      ls_data = dw_temp.Describe("DataWindow.Data");
                      obj = ls_data;
                    }
                }
                ls_data = base.ModifyQueryResult(zg1,obj);
            }
            finally
            {
                // Redraw is turned back on even for objects where it was never turned off, and
                // also when the base call throws.
                dw_temp.SetRedrawOn();
            }
            return ls_data;
        }
        public override String AddOperatorPurCondition(String as_sql, String as_operator)
        {
            String ls_where = String.Empty;
            String ls_condition = String.Empty;
            string ls_data;
            // Objects other than zero stock use the base restriction. For zero stock, when DSTable
            // is cur_stock, commodities are excluded if their provider is a 供应商 entry with state
            // 禁用 in operator_pur.
            if (dw_report.DataWindowObject != "dw_repo_stock_zero")
            {
                ls_where = base.AddOperatorPurCondition(as_sql, as_operator);
            }
            else
            {
                ls_where = as_sql;
                List<xdic> rows = null;
                switch (DSTable.ToLower())
                {
                    case "cur_stock":
                        rows = operator_pur == null ? null : operator_pur.FindAll(row => row.GetString("type") == "供应商" && row.GetString("state") == "禁用");
                        break;
                }


                if (rows != null && rows.Count > 0)
                {
                    // Ids A1 and B2 give 'A1','B2', which goes into commodity.provider not in
                    // (...).
                    ls_data = "'" + string.Join("','", rows.Select(row => EscapeSql(row.GetString("subapp_id")))) + "'";
                    ls_condition += string.Format(" and commodity.provider not in ({0}) ", ls_data);
                }
            }
            // gf_add_where runs only when a condition was built, which happens only on the
            // zero-stock path.
            if (ls_condition != String.Empty) ls_where = base_function.gf_add_where(ls_where, ls_condition);
            return ls_where;
        }

        public override void RightMenuClicked(Object sender, EventArgs e)
        {
            string ls_imneitem = string.Empty;
            String sql = String.Empty;
            String mainTable = "cur_stock";
            string ls_message = string.Empty;
            List<xdic> rows = new List<xdic>();
            string ls_provider = string.Empty;
            string ls_data = string.Empty;
            string ls_organ = string.Empty;
            string ls_depart = string.Empty;
            var ls_code = string.Empty;

            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem smnu = sender as ToolStripMenuItem;
                ls_imneitem = smnu.Text;
            }

            switch (ls_imneitem) {
                case "同步商品税率":
                    // The default button is the second one (No); any answer other than Yes
                    // cancels.
                    if (MessageBox.Show("是否同步商品税率?", "提示", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,MessageBoxDefaultButton.Button2) != System.Windows.Forms.DialogResult.Yes) return;
                    // Copies commodity.incometax into cur_stock.tax only where the two differ, in
                    // one transaction on zg.
                    sql = @"update cur_stock inner join commodity on commodity.code=cur_stock.code set cur_stock.tax=commodity.incometax where cur_stock.tax<>commodity.incometax;";
                    zg.ExecuteSQLTransaction(sql);
                    MsgBox.Show("商品税率已同步！");
                    break;
                default:
                    // Every other item goes to the base handler.
                    base.RightMenuClicked(sender, e);
                    break;

            }
        }
    }
}
