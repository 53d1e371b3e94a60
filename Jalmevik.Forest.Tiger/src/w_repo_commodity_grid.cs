/*
 * Commodity grid report. Three groups of radio buttons filter the loaded rows on the client, and
 * the query dictionary is turned into SQL on the server. radio_CheckedChanged stores each group's
 * choice in its own is_Filter field and reapplies the three together, so changing one group keeps
 * the other two. AddCondition builds the WHERE fragments and sets as_organ_code from the stock
 * range. GenerateSQlQuery then edits the base SQL text by string replacement: it can swap in
 * shop_commodity, limit sell_data to departments, fill :as_organ, and scope subqueries to the
 * organ when SYS.nature is 9. ModifyQueryResult overlays current special cost prices from
 * specicost_info onto dw_temp before the base class processes the result.
 */
using System.Windows.Forms;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_commodity_grid : w_basic_zgreport
    {
        /// <summary>
        /// Each filter holds a fragment that starts with " and", or is empty for no filter; they
        /// belong to the margin, nature and stock groups in that order.
        /// </summary>
        public String is_Filter1 = string.Empty;
        public String is_Filter2 = string.Empty;
        public String is_Filter3 = string.Empty;
        /// <summary>
        /// Organ scope for stock, set by AddCondition from stock_fw; it starts as the current organ
        /// code and becomes "%" for all stock.
        /// </summary>
        public String as_organ_code = string.Empty;

        public w_repo_commodity_grid()
        {
            // Adds Excel export to the inherited menu list.
            is_MenuItems += ",m_savexls";
            AdvanceMenu = "code,barcode,name,spec,sort,package,conversion,unit,costprice,price,memprice,rate,provider,producer,keepday,grade,nature,operator,tax,style,mark,state,jjfs,recdate";
            // MainCostprice chooses whether the grid shows the supplier contract quote (the
            // default) or the main supplier's cost; GenerateSQlQuery reads it when a single
            // provider is queried.
            List<g.xdic> list = new List<g.xdic> { new g.xdic("code", "MainCostprice", "title", "进价显示主供应商进价", "type", "listbox", "value", "供应商合同报价\t供应商合同报价/主供应商进价\t主供应商进价/", "default", "供应商合同报价","tips","表格查询所显示的进价取值方式!")
                ,new g.xdic("code", "remark", "title", "备注", "type", "text", "value", "", "default", "") };
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = list;

            args = args ?? new g.xdic();
            // Adds a depstate radio to the query window; in AddCondition only the second option,
            // 未下部门, changes the SQL, and the other two produce the exists form.
            args["exparm"] = new g.xdic("type", "radio", "name", "depstate", "items", "正常,未下部门,已下部门");
            as_organ_code = SYS.organ_code;

        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The third option matches a case in radio_CheckedChanged, which reads its percentage
            // bounds from TextBoxes held in the button's Tag.
            GroupBox ctr = CreateHRedioBox("全部,负毛利,***%<毛利<***%", "全部", 5, "gbox1");
            panel1.Controls.Add(ctr);
            // Each group sits 20 pixels right of the previous control and is vertically centred in
            // panel1.
            ctr.Location = new Point(QuickBox.Right + 20, (panel1.Height - ctr.Height) / 2);
            ctr.Text = "过滤";

            GroupBox ctr2 = CreateHRedioBox("全部,联营,自营,组装商品,散货资料", "全部", 5, "gbox2");
            panel1.Controls.Add(ctr2);
            ctr2.Location = new Point(ctr.Right + 20, (panel1.Height - ctr2.Height) / 2);
            ctr2.Text = "商品性质";

            GroupBox ctr3 = CreateHRedioBox("全部,有库存,负库存,无库存", "全部", 5, "gbox3");
            panel1.Controls.Add(ctr3);
            ctr3.Location = new Point(ctr2.Right + 20, (panel1.Height - ctr3.Height) / 2);
            ctr3.Text = "库存过滤";
        }
        public override void ue_initializtion()
        {
            String ls_sql = string.Empty, ls_temp = string.Empty, ls_where = string.Empty;
            base.ue_initializtion();
            // Writes timestamped step markers to the console around each initialisation step.
            Console.WriteLine("81:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            this.DSTable = "commodity";
            this.is_query_window = "dw_datum_commodity_query";
            // These three corp ids get a different query window.
            if (SYS.corpid == "502179" || SYS.corpid == "502173" || SYS.corpid == "500935")
                this.is_query_window = "dw_datum_commodity_costume_query";
            Console.WriteLine("82:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            this.dw_report.DataWindowObject = "dw_repo_commodity_grid";
            Console.WriteLine("83:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            try
            {
                ls_sql = string.Format("select count(*) from sys_depart where organ_code='{0}'", SYS.organ_code);
                // Line breaks are removed from the returned count before it is tested.
                ls_temp = zg.GetString(ls_sql).Replace("\r\n", "").Replace("\n", "");
                Console.WriteLine("831:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                // When the organ has no departments, or the count is blank, the depart column is
                // hidden; a query error is swallowed and leaves the column visible.
                if (ls_temp == string.Empty || ls_temp.StartsWith("0"))
                {
                    dw_report.Modify("depart.visible=0");
                }
            }
            catch
            {
            }
            Console.WriteLine("84:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // For an organ of nature 8 when JM_DisplayAll is 0, or an organ with a centerid when
            // DisplayAllCommodity is 0, the left join becomes an inner join, so only commodities
            // with sell_data rows appear. The replacement only works if is_sql contains that exact
            // text.
            if ((OrganInfo.GetString("nature") == "8" && Program.GetSystemConfig("JM_DisplayAll", "status", "") == "0") || (OrganInfo.GetString("centerid") != "" && Program.GetSystemConfig("DisplayAllCommodity", "status", "") == "0"))
            {
                ls_sql = this.dw_report.is_sql;
                ls_sql = ls_sql.Replace("commodity left join sell_data on", "commodity inner join sell_data on");
                this.dw_report.is_sql = ls_sql;
            }
            Console.WriteLine("85:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // When opened with a return window, a return item is inserted before export in the
            // right-click menu.
            if (this.ReturnWindow != String.Empty) dw_report.RightMenu = dw_report.RightMenu.Replace(",导出,", ",返回,导出,");
            QuickBox.Focus();
            // Adds the JSON export menu item when the local computer name appears
            // (case-insensitive) in the development computer list, or when the Debug setting is
            // YES.
            if (base_function.DevelopmentComputer.ToLower().IndexOf(base_function.GetLocalComputerName().ToLower()) >= 0 || sys_config["Debug"] == "YES")
            {//开发机
                dw_report.RightMenu = dw_report.RightMenu.Replace("&SQL高级检索&", "&SQL高级检索&-&导出json数据&");
            }
        }
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_text = string.Empty, ls_sql = string.Empty, ls_temp = string.Empty, ls_gbox = string.Empty, ls_textbox = string.Empty, ls_filter = string.Empty;
            // The parent group box's name identifies which of the three groups raised the event.
            ls_gbox = (sender as RadioButton).Parent.Name;

            // Unchecking also raises the event; ignoring it means only the newly checked button
            // rebuilds the filter.
            if (!(sender as RadioButton).Checked) return;

            ls_text = (sender as RadioButton).Text;

            switch (ls_gbox)
            {
                case "gbox1":
                    switch (ls_text)
                    {
                        case "全部":
                            is_Filter1 = string.Empty;
                            break;
                        case "负毛利":
                            // Negative margin means a positive retail price or member price below
                            // cost.
                            is_Filter1 = " and ((price > 0 and price < costprice) or (memprice>0 and memprice<costprice)) ";
                            break;
                        case "***%<毛利<***%":
                        // Three spellings of the range option lead to the same branch.
                        case "　　　%<毛利<　　　%":
                        case "%<毛利<%":
                            // Without a Tag the method returns early, keeping the previous filter
                            // and skipping the re-filter.
                            if ((sender as RadioButton).Tag == null) return;
                            string ls_filter1 = string.Empty;

                            List<TextBox> vector = (sender as RadioButton).Tag as List<TextBox>;
                            foreach (TextBox item in vector)
                            {
                                ls_textbox = item.Text;
                                if (ls_textbox == string.Empty) continue;
                                if (!base_function.IsNumber(ls_textbox)) continue;
                                // Percent becomes a fraction, so 15 becomes 0.15 and is written as
                                // 0.1500.
                                Double ld_value = (Double.Parse(ls_textbox) * 0.01);

                                ls_textbox = ld_value.ToString("0.0000");
                                // The lower bound replaces ls_filter1 and the upper bound appends
                                // to it. With 10 and 30 entered in that box order the result is "
                                // and (price - costprice) / price >= 0.1000 and (price -
                                // costprice) / price <= 0.3000"; a price of 10 and a cost of 8
                                // gives a margin of 0.2, which passes.
                                switch (item.Name)
                                {
                                    case "textBox0200":
                                        ls_filter1 = string.Format(" and (price - costprice) / price >= {0} ", ls_textbox);
                                        break;
                                    case "textBox0201":
                                        ls_filter1 += string.Format(" and (price - costprice) / price <= {0}  ", ls_textbox);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // If both boxes are empty or not numeric, the margin filter becomes
                            // empty, which is the same as choosing 全部.
                            is_Filter1 = ls_filter1;
                            break;
                        default:
                            break;
                    }
                    break;
                case "gbox2":
                    switch (ls_text)
                    {
                        case "全部":
                            is_Filter2 = string.Empty;
                            break;
                        case "联营":
                            is_Filter2 = " and (nature like '联营%') ";
                            break;
                        case "自营":
                            is_Filter2 = " and (nature not like '联营%') ";
                            break;
                        case "组装商品":
                            is_Filter2 = " and (nature like '组装商品') ";
                            break;
                        case "散货资料":
                            // Bulk-goods data means a plu that is not null and not empty.
                            is_Filter2 = " and (not isnull(plu)) and plu<>'' ";
                            break;
                        default:
                            break;
                    }
                    break;
                case "gbox3":
                    switch (ls_text)
                    {
                        case "全部":
                            is_Filter3 = string.Empty;
                            break;
                        case "有库存":
                            // Has stock means a stock amount that is not null and not zero; no
                            // stock takes nulls and zeros.
                            is_Filter3 = " and (not isnull(stock_amou)) and stock_amou<>0 ";
                            break;
                        case "负库存":
                            is_Filter3 = " and stock_amou<0 ";
                            break;
                        case "无库存":
                            is_Filter3 = " and (isnull(stock_amou) or stock_amou=0) ";
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            if (is_Filter1 != String.Empty) ls_filter += is_Filter1;
            if (is_Filter2 != String.Empty) ls_filter += is_Filter2;
            if (is_Filter3 != String.Empty) ls_filter += is_Filter3;
            // Each fragment starts with " and", so " 1=1 " gives the expression a valid start;
            // when every filter is empty the empty string clears the filter.
            if (ls_filter != String.Empty) ls_filter = " 1=1 " + ls_filter;

            // Redraw stays off during filtering so the grid repaints once.
            this.dw_report.SetRedrawOff();
            this.dw_report.SetFilter(ls_filter);
            this.dw_report.Filter();
            this.dw_report.SetRedrawOn();
            return;
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            // A double-click reuses the right-click menu handler by passing the DataWindow and the
            // 查看资料 item text, as a menu click does.
            List<object> args = new List<object>();
            args.Add(dw_report);
            args.Add("查看资料");
            RightMenuClicked(args, null);
        }

        private static string SqlEscape(string value)
        {
            // Returns null unchanged; otherwise doubles backslashes and single quotes for use
            // inside a quoted SQL literal.
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        private static string StockComparison(string value)
        {
            // Accepts a comparison operator, optional spaces and a signed number, and returns them
            // without the spaces: "> 10" gives ">10" and "<=-2.5" stays "<=-2.5". Input such as
            // "=5" or ">5a" gives an empty string.
            Match m = Regex.Match(value.Trim(), @"^(<=|>=|<>|<|>)\s*([-+]?\d*\.?\d+)$");
            return m.Success ? m.Groups[1].Value + m.Groups[2].Value : string.Empty;
        }

        public override string GenerateSQlQuery(g.xdic dic, string ls_sql)
        {
            String ls_provider = String.Empty, ls_sql1 = String.Empty, ls_sql2 = String.Empty, ls_organ = String.Empty, ls_depart = string.Empty;
            String ls_paraConditions = string.Empty;

            // The base SQL is built first; every later step edits that text, so a pattern that is
            // missing from it leaves the SQL unchanged.
            ls_sql = base.GenerateSQlQuery(dic, ls_sql);
            ls_provider = dic?.GetString("provider");
            // For a single provider code (no comma) that is numeric or equals mysafe, the query
            // reads shop_commodity under the alias commodity. The main-supplier cost setting or a
            // provider_fw of 主供应商 keeps the plain commodity table.
            if (ls_provider != null && ls_provider != string.Empty && ls_provider.IndexOf(",") < 0 && (base_function.IsNumber(ls_provider) || ls_provider == "mysafe"))
            {
                if (GetWindowConfig("MainCostprice", "message", "") != "主供应商进价" && dic.GetString("provider_fw") != "主供应商")
                    ls_sql = Regex.Replace(ls_sql, "FROM commodity", "FROM shop_commodity commodity");
            }
            ls_depart = dic?.GetString("depart");

            ls_organ = dic?.GetString("organ");
            // With no organ but a department, the organ is looked up from the cached department
            // list; it is null when no department matches.
            if (ls_organ == string.Empty && ls_depart != string.Empty)
                ls_organ = SYS.sys_depart.FirstOrDefault(row => row.GetString("code") == ls_depart)?.GetString("organ");
            // Falls back to the current organ, and nature 9 always uses it.
            if (string.IsNullOrEmpty(ls_organ) || SYS.nature == "9") ls_organ = SYS.organ;

            // With no department, every code in SYS.__sys_depart goes into a quoted list such as
            // 'D1','D2'.
            if (ls_depart == string.Empty)
                ls_paraConditions = "'" + string.Join("','", SYS.__sys_depart.Select(row => row.GetString("code"))) + "'";
            else
                ls_paraConditions = "'" + SqlEscape(ls_depart) + "'";
            // The department list is inserted just before the state filter on sell_data.
            ls_sql = ls_sql.Replace("and sell_data.state not in ('禁用','撤柜')", "and sell_data.depart in (" + ls_paraConditions + ") and sell_data.state not in ('禁用','撤柜')");
            // Replaces every :as_organ placeholder with the quoted, escaped organ.
            ls_sql = ls_sql.Replace(":as_organ", "'" + SqlEscape(ls_organ) + "'");

            if (SYS.nature == "9")
            {
                // For nature 9, the stock, promotion and waste-day subqueries are limited to the
                // current organ. Cost is 0 for consignment (联营) goods, otherwise a positive
                // sell_data cost or else the master cost; the rate prefers sell_data.
                ls_sql = ls_sql.Replace("cur_stock where cur_stock.code=commodity.code", string.Format("cur_stock where cur_stock.code=commodity.code and cur_stock.organ='{0}'", SYS.organ))
                    .Replace("where pop_info.code=commodity.code", string.Format("where pop_info.code=commodity.code and pop_info.organ='{0}'", SYS.organ))
                    .Replace("commodity.costprice as costprice,", "(case when commodity.nature like '联营%' then 0 when ifnull(sell_data.costprice,0)>0 then sell_data.costprice else commodity.costprice end) as costprice,")
                    .Replace("commodity.rate as rate,", " ifnull(sell_data.rate,commodity.rate) as rate,")
                    .Replace("sell_waste_day.type in ('单品销售','退货','更正','赠送')", string.Format("sell_waste_day.type in ('单品销售','退货','更正','赠送') and sell_waste_day.depart in (select code from sys_depart where sys_depart.organ='{0}')", SYS.organ));
            }
            return ls_sql;
        }



        public override string AddCondition(g.xdic dic)
        {
            String ls_sql = string.Empty, ls_param = String.Empty, ls_stockparam = String.Empty
                , ls_organ = String.Empty, ls_depart = String.Empty, ls_temp = string.Empty, ls_codeparam = string.Empty, ls_provider = string.Empty;
            // A null dictionary gives no conditions and leaves as_organ_code unchanged.
            if (dic == null) return ls_sql;

            // Writes the current organ into dic itself, so for the not-yet-in-department case the
            // organ branch below runs and excludes this organ's departments.
            if (dic.GetString("depstate") == "未下部门" && dic.GetString("organ") == string.Empty) dic["organ"] = SYS.organ_code;
            // Organ and department are escaped once and reused in several subqueries; an empty
            // department gives like '%', which matches any department.
            ls_organ = SqlEscape(dic.GetString("organ"));
            ls_depart = SqlEscape(dic.GetString("depart"));

            foreach (var item1 in dic)
            {
                // The where entry is skipped in this loop.
                if (item1.Key.ToLower() == "where")//or语句
                {
                    continue;
                }
                // Empty keys, nulls, DBNull and empty strings add nothing.
                if (item1.Key == string.Empty || item1.Value == null || item1.Value is DBNull
                    || (item1.Value is string && item1.Value.ToString() == string.Empty)) continue;
                switch (item1.Key.ToLower())
                {
                    case "organ":
                        // The not-yet-in-department state turns the organ test into not exists;
                        // any other state requires a live sell_data row in the organ and
                        // department.
                        if (dic.GetString("depstate") == "未下部门")
                        {
                            ls_sql += string.Format(" and not exists(select 1 from sell_data where sell_data.code=commodity.code and ifnull(sell_data.state,'') not in ('禁用','撤柜') and sell_data.organ like '{0}%' and sell_data.depart like '{1}%')",
                         ls_organ, ls_depart);
                        }
                        else
                        {
                            ls_sql += string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and ifnull(sell_data.state,'') not in ('禁用','撤柜') and sell_data.organ like '{0}%' and sell_data.depart like '{1}%')",
                        ls_organ, ls_depart);
                        }
                        break;
                    case "depart":
                        // A department alone adds its own test only when no organ is given;
                        // otherwise the organ branch already covers the department.
                        if (dic.GetString("organ") == string.Empty)
                            ls_sql += string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and ifnull(sell_data.state,'') not in ('禁用','撤柜') and sell_data.depart like '{1}%')",
                        ls_organ, ls_depart);
                        break;
                    case "stock_statu":
                        ls_temp = item1.Value.ToString();
                        // 无库存 is tested on its own; the remaining options form one if/else chain.
                        if (ls_temp == "无库存")
                        {
                            ls_sql += string.Format(" and not exists(select 1 from cur_stock where cur_stock.code=commodity.code and cur_stock.organ like '{0}%' and cur_stock.depart like '{1}%') ",
                                ls_organ, ls_depart);
                        }
                        if (ls_temp == "有库存")
                        {
                            ls_sql += string.Format(" and exists(select 1 from cur_stock where cur_stock.code=commodity.code and cur_stock.organ like '{0}%' and cur_stock.depart like '{1}%') ",
                                ls_organ, ls_depart);
                        }
                        else if (ls_temp == "负库存")
                        {
                            ls_sql += string.Format(" and exists(select 1 from cur_stock where cur_stock.amount<0 and cur_stock.code=commodity.code  and cur_stock.organ like '{0}%' and cur_stock.depart like '{1}%') ",
                                ls_organ, ls_depart);
                        }
                        else if ((ls_temp.StartsWith("<") || ls_temp.StartsWith(">") || ls_temp.StartsWith(">")) && (ls_temp = StockComparison(ls_temp)) != string.Empty)
                        {
                            ls_sql += string.Format(" and exists(select 1 from cur_stock where cur_stock.code=commodity.code and cur_stock.organ like '{0}%' and cur_stock.depart like '{1}%'" +
                                @"
									group by cur_stock.code having sum(cur_stock.amount){2}) ", ls_organ, ls_depart, ls_temp);
                        }
                        break;
                    case "provider":
                        ls_temp = SqlEscape(item1.Value.ToString());
                        // Comma-separated providers become an IN list, for example P1,P2 becomes
                        // 'P1','P2'.
                        if (ls_temp.IndexOf(",") >= 0)
                        {
                            ls_temp = "'" + String.Join("','", ls_temp.Split(',')) + "'";
                            // With 所有商品 the query also takes commodities that have a normal
                            // provider_price row with an empty organ for those providers, not only
                            // commodities whose main provider matches.
                            if (dic.GetString("provider_fw") == "所有商品")
                                ls_sql += $" and (commodity.provider in ({ls_temp}) or exists(select 1 from provider_price where provider_price.provider in ({ls_temp}) and provider_price.organ='' and provider_price.code=commodity.code and provider_price.state='正常')) ";
                            else
                                ls_sql += $" and commodity.provider in ({ls_temp}) ";
                        }
                        else
                        {
                            // A single provider is a prefix match, with the same 所有商品 widening.
                            if (dic.GetString("provider_fw") == "所有商品")
                                ls_sql += $" and (commodity.provider like '{ls_temp}%' or exists(select 1 from provider_price where provider_price.provider like '{ls_temp}%' and provider_price.organ='' and provider_price.code=commodity.code and provider_price.state='正常')) ";
                            else
                                ls_sql += $" and commodity.provider like '{ls_temp}%' ";
                        }
                        break;
                    // depstate itself adds nothing; it only changes the organ branch.
                    case "depstate":
                        break;
                    case "mark":
                        ls_temp = SqlEscape(item1.Value.ToString());
                        ls_sql += String.Format(" and commodity.mark like '{0}%' ", ls_temp);
                        break;
                    case "size":

                        ls_temp = SqlEscape(item1.Value.ToString());

                        // Size is characters 9 and 10 of the commodity_chi code, and color below
                        // is characters 11 and 12, since SQL substring starts at 1.
                        ls_sql += String.Format(" and commodity.code in (select code from commodity_chi where substring(code,9,2) like '{0}%') ", ls_temp);
                        break;
                    case "color":

                        ls_temp = SqlEscape(item1.Value.ToString());

                        ls_sql += String.Format(" and commodity.code in (select code from commodity_chi where substring(code,11,2) like '{0}%') ", ls_temp);
                        break;
                    case "class":
                        ls_temp = SqlEscape(item1.Value.ToString());
                        // No % is appended, so class must match exactly unless the value holds
                        // wildcards.
                        ls_sql += String.Format(" and commodity.class like '{0}' ", ls_temp);
                        break;
                    default:
                        ls_temp = item1.Value.ToString();
                        // Dates are written as yyyy-MM-dd HH:mm:ss and passed to the two-argument
                        // AddCondition with the key.
                        if (item1.Value is DateTime) ls_temp = ((DateTime)item1.Value).ToString("yyyy-MM-dd HH:mm:ss");
                        ls_temp = AddCondition(item1.Key, ls_temp);
                        if (ls_temp != string.Empty) ls_sql += ls_temp;
                        break;
                }
            }

            // Sets the stock scope as a side effect: 本店库存 or no value means the current organ,
            // 所有库存 means "%", and any other value is used as the organ code.
            switch (dic.GetString("stock_fw"))
            {
                case "本店库存":
                    as_organ_code = SYS.organ_code;
                    break;
                case "所有库存":
                    as_organ_code = "%";
                    break;
                case "":
                    as_organ_code = SYS.organ_code;
                    break;
                default:
                    as_organ_code = dic.GetString("stock_fw");
                    break;
            }
            return ls_sql;
        }

        public override string ModifyQueryResult(IForestConnection zg1, object obj)
        {
            string _sql = string.Empty, _result = string.Empty, ls_code = string.Empty;
            bool modified = false;
            List<g.xdic> jarr = null;
            string ls_modifyExpress = string.Empty, ls_codeparam = String.Empty, ls_sql = String.Empty, ls_codepam = string.Empty, ls_where = string.Empty, ls_temp = string.Empty;
            StringBuilder _sb = new StringBuilder();

            try
            {
                dw_temp.SetRedrawOff();

                try
                {
                    // For fewer than 1000 rows the special price query is limited to the loaded
                    // codes; larger results fetch every code for the organ.
                    if (dw_temp.RowCount < 1000)
                    {
                        // Only the code column is exported.
                        List<g.xdic> jarr1 = dw_temp.ExportJson(1, dw_temp.RowCount, "exportcolumn=,code,");
                        ls_codepam = "'" + String.Join("','", jarr1.Select(row => row.GetString("code"))) + "'";
                    }

                    // Only special prices for the current organ whose end date is today or later
                    // are used.
                    ls_sql = $"select organ,depart,code,spec_costprice from specicost_info where enddate>=date_format(now(),'%Y-%m-%d') and organ='{SYS.organ_code}' ";
                    if (ls_codepam != string.Empty) ls_temp += $" and specicost_info.code in ({ls_codepam}) ";
                    // Also drops rows that end before they start.
                    ls_temp += "  and enddate>=startdate";
                    // Prices already started sort last and the newest start date last among them,
                    // so if the last row per code wins, the current special price is kept.
                    ls_sql += ls_temp + " order by (case when specicost_info.startdate<=date_format(now(),'%Y-%m-%d') then 99999 else 0 end) asc,specicost_info.startdate asc ";

                    // Any error while building or fetching is swallowed; jarr then stays null and
                    // no price is overlaid.
                    jarr = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                }
                catch
                {

                }

                ls_code = "code";
                if (jarr != null && jarr.Count > 0)
                {
                    // Matches rows by code and writes spec_costprice into dw_temp.
                    dw_temp.UpdateFromJson(jarr, ls_code, "spec_costprice");
                    modified = true;
                }
                if (modified)
                {
                    // The serialised dw_temp data replaces obj, so the base class works on the
                    // overlaid prices; when nothing was overlaid the original obj is passed
                    // through.
                    _result = dw_temp.Describe("DataWindow.Data");
                    obj = _result;
                }
                _result = base.ModifyQueryResult(zg1, obj);
            }
            finally
            {
                // Redraw is restored even when an exception leaves the method.
                dw_temp.SetRedrawOn();
            }
            return _result;

        }
    }
}
