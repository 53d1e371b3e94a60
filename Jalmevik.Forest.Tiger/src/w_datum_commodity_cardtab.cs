/*
 * Tabbed commodity window. The first tab holds the card form, with barcode, provider price,
 * component and stock grids placed over it. Five further tabs each hold a report grid built in
 * code, keyed on code and registered as a child. The detail overrides turn a selected code, given
 * as a string or as a row dictionary, into filter or SQL text for each child grid. AddCondition,
 * AddOperatorPurCondition and GenerateSQlQuery shape the main commodity query by department,
 * organ, operator rights and franchise organ. Refresh makes every grid read-only.
 */
using g;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using System.Text;
using System;
using System.Drawing;
using Sybase.DataWindow;
namespace Jalmevik.Forest.Tiger
{
    //商品资料多标签窗口基类
    class w_datum_commodity_cardtab : w_basic_tabpage
    {
        public w_datum_commodity_cardtab()
        {
            RemoveMenuItems += ",m_new,m_save,m_delete,";
        }
        public override void ue_initializtion()
        {
            string ls_sql = string.Empty;
            int height = 0;
            base.ue_initializtion();

            // The window names its query form before any grid is set up.
            is_query_window = "dw_datum_commodity_query";

            // The card form goes in dw_1; the six tab labels follow.
            SetDataWindowObject("dw_1", "dw_datum_commodity_card");
            SetTabPageText("1", "基本资料");
            SetTabPageText("2", "分店进价查询");
            SetTabPageText("3", "分店售价查询");
            SetTabPageText("4", "最近一月销量");
            SetTabPageText("5", "最近一月进货");
            SetTabPageText("6", "特价信息");

            // dw_1 is undocked while the other grids are placed relative to its parent and left
            // edge; it is docked again at the end.
            dw_1.Dock = DockStyle.None;

            height = panel1.Height;
            //fixed child
            dw_2.Parent = dw_1.Parent;
            dw_2.Dock = DockStyle.None; // undocked before it is placed: a docked grid drops the place it is given
            // dw_2 gets a fixed box: left 368, top 245, 240 wide and 140 high, in front of the
            // card form.
            dw_2.Top = 245;
            dw_2.Left = 368;
            dw_2.Width = 240;
            dw_2.Height = 140;
            dw_2.BringToFront();
            dw_2.BorderStyle = DataWindowBorderStyle.None;
            dw_2.DataWindowObject = "dw_datum_comm_barcode";

            dw_3.Parent = dw_1.Parent;
            dw_3.Dock = DockStyle.None;
            dw_3.Height = 100;
            // dw_3 sits 14 pixels right of dw_1's left edge at top 271, and its width fills the
            // gap up to dw_2 less 18 pixels; with dw_1.Left 0 that is 368 - 14 - 18 = 336.
            dw_3.Location = new Point(dw_1.Left + 14, 271);
            dw_3.Width = dw_2.Left - dw_3.Left - 18;
            dw_3.BringToFront();
            dw_3.BorderStyle = DataWindowBorderStyle.None;
            dw_3.DataWindowObject = "dw_datum_provider_price";


            //从属子节点
            dw_4.Parent = dw_1.Parent;
            dw_4.ScrollBars = DataWindowScrollBars.Both;
            dw_4.Visible = true;
            dw_4.BringToFront();
            dw_4.BorderStyle = DataWindowBorderStyle.FixedSingle;
            dw_4.Dock = DockStyle.None;
            dw_4.Height = 100;
            dw_4.LibraryList = is_LibraryList;
            dw_4.DataWindowObject = "dw_datum_commodity_chi";
            // dw_4 starts 90 pixels below dw_3 (271 + 100 + 90 = 461) and reaches 50 pixels past
            // dw_2's right edge; with dw_1.Left 0 it is 608 - 13 + 50 = 645 wide.
            dw_4.Location = new Point(dw_1.Left + 13, dw_3.Bottom + 90);
            dw_4.Width = dw_2.Right - dw_4.Left + 50;
            Button btnChi = new Button();
            btnChi.Parent = dw_4.Parent;
            btnChi.BringToFront();
            btnChi.Visible = true;
            btnChi.Text = "整件资料";
            btnChi.Font = new Font("宋体", 8, FontStyle.Regular);
            btnChi.Width = 60;
            btnChi.Height = 20;
            // The button is right-aligned to dw_4 and sits just above its top edge.
            btnChi.Location = new Point(dw_4.Right - btnChi.Width, dw_4.Top - btnChi.Height);

            dw_5.Parent = dw_1.Parent;
            dw_5.ScrollBars = DataWindowScrollBars.HScroll;
            dw_5.Visible = true;
            dw_5.BringToFront();
            dw_5.BorderStyle = DataWindowBorderStyle.FixedSingle;
            dw_5.Dock = DockStyle.None;
            dw_5.Height = 150;
            dw_5.LibraryList = is_LibraryList;
            dw_5.DataWindowObject = "dw_repo_stockjb";
            dw_5.CorrelationKeyColumn = "code";
            // dw_5 is 20 pixels below dw_4, as wide, and correlates to the card on code; it ends
            // near 731, past the page height, hence the page scrolling set further down.
            dw_5.Location = new Point(dw_4.Left, dw_4.Bottom + 20);
            dw_5.Width = dw_4.Width;

            //供应商进价
            n_dwobject dw_fdprice = new n_dwobject();
            // Tab index 1 is the branch purchase price page. The name dw_6 is what
            // GetDataSourceTable maps to provider_price.
            dw_fdprice.Parent = this.tabControl1.TabPages[1];
            dw_fdprice.LibraryList = is_LibraryList;
            dw_fdprice.Name = "dw_6";
            dw_fdprice.DataWindowObject = "dw_provider_price_fd";
            dw_fdprice.Dock = DockStyle.Fill;
            dw_fdprice.CorrelationKeyColumn = "code";
            dw_fdprice.ScrollBars = DataWindowScrollBars.HScroll;
            // Each tab grid goes both into dw_chi and into dwctrls, the list ue_refresh walks.
            if (!dw_chi.Contains(dw_fdprice)) dw_chi.Add(dw_fdprice);
            if (!dwctrls.Contains(dw_fdprice)) dwctrls.Add(dw_fdprice);

            //商品销售数量
            n_dwobject dw_fdhz = new n_dwobject();
            // Tab index 2, the branch sale price page, keyed on code like the rest.
            dw_fdhz.Parent = this.tabControl1.TabPages[2];
            dw_fdhz.LibraryList = is_LibraryList;
            dw_fdhz.Name = "dw_7";
            dw_fdhz.DataWindowObject = "dw_repo_commodity_fd";
            dw_fdhz.Dock = DockStyle.Fill;
            dw_fdhz.CorrelationKeyColumn = "code";
            dw_fdhz.ScrollBars = DataWindowScrollBars.HScroll;
            if (!dw_chi.Contains(dw_fdhz)) dw_chi.Add(dw_fdhz);
            if (!dwctrls.Contains(dw_fdhz)) dwctrls.Add(dw_fdhz);

            n_dwobject dw_jb = new n_dwobject();
            // Tab index 3 shows last month's sales; GetDetailRetrieveCondition limits dw_8 to one
            // month back.
            dw_jb.Parent = this.tabControl1.TabPages[3];
            dw_jb.LibraryList = is_LibraryList;
            dw_jb.Name = "dw_8";
            dw_jb.DataWindowObject = "dw_repo_salejb";
            dw_jb.Dock = DockStyle.Fill;
            dw_jb.CorrelationKeyColumn = "code";
            dw_jb.ScrollBars = DataWindowScrollBars.HScroll;
            if (!dw_chi.Contains(dw_jb)) dw_chi.Add(dw_jb);
            if (!dwctrls.Contains(dw_jb)) dwctrls.Add(dw_jb);

            n_dwobject dw_accjb = new n_dwobject();
            // Tab index 4 shows last month's purchases through dw_9, with the same one-month
            // limit.
            dw_accjb.Parent = this.tabControl1.TabPages[4];
            dw_accjb.LibraryList = is_LibraryList;
            dw_accjb.Name = "dw_9";
            dw_accjb.DataWindowObject = "dw_repo_accjb";
            dw_accjb.Dock = DockStyle.Fill;
            dw_accjb.CorrelationKeyColumn = "code";
            dw_accjb.ScrollBars = DataWindowScrollBars.HScroll;
            if (!dw_chi.Contains(dw_accjb)) dw_chi.Add(dw_accjb);
            if (!dwctrls.Contains(dw_accjb)) dwctrls.Add(dw_accjb);

            n_dwobject dw_tjtx = new n_dwobject();
            // Tab index 5 shows promotions through dw_10, limited to ones not yet ended.
            dw_tjtx.Parent = this.tabControl1.TabPages[5];
            dw_tjtx.LibraryList = is_LibraryList;
            dw_tjtx.Name = "dw_10";
            dw_tjtx.DataWindowObject = "dw_report_tjtx";
            dw_tjtx.Dock = DockStyle.Fill;
            dw_tjtx.CorrelationKeyColumn = "code";
            dw_tjtx.ScrollBars = DataWindowScrollBars.HScroll;
            if (!dw_chi.Contains(dw_tjtx)) dw_chi.Add(dw_tjtx);
            if (!dwctrls.Contains(dw_tjtx)) dwctrls.Add(dw_tjtx);

            //构建多标签窗口主键/从属子节点数据对象集合 
            tabControl1.SelectedIndex = 1;
            tabControl1.SelectedIndex = 2;
            tabControl1.SelectedIndex = 3;
            tabControl1.SelectedIndex = 4;
            tabControl1.SelectedIndex = 5;

            // Tab selection ends on the basic data page, so the window opens there.
            tabControl1.SelectedIndex = 0;

            dw_1.Dock = DockStyle.Top; // the form above the grids placed on its page, which scrolls to the stock grid
            // dw_1 stops 5 pixels above dw_2, so with dw_2 at 245 it is 240 high.
            dw_1.Height = dw_2.Top - 5;
            // Scrolling on the first page lets the grids below the card, down to dw_5, be reached.
            tabControl1.TabPages[0].AutoScroll = true;
            dw_tree.DataWindowObject = "dw_datum_commodity_list";
            // && binds before ||: the query is narrowed for nature "8" with JM_DisplayAll off, or
            // for any organ with a center id and DisplayAllCommodity off. The inner join then
            // drops goods with no sell_data row, if the query holds that exact text.
            if (OrganInfo.GetString("nature") == "8"
                && Program.GetSystemConfig("JM_DisplayAll", "status", "") == "0"
                || (OrganInfo.GetString("centerid") != "" && Program.GetSystemConfig("DisplayAllCommodity", "status", "") == "0"))
            {
                ls_sql = dw_1.is_sql;
                ls_sql = ls_sql.Replace("commodity left join sell_data on", "commodity inner join sell_data on");
                dw_1.is_sql = ls_sql;
            }
        }
        //刷新DW
        public override bool ue_refresh()
        {
            // Refresh only sets each configured grid read-only and retrieves nothing; Modify
            // errors are ignored and redraw is always turned back on.
            foreach (n_dwobject dw in dwctrls)
            {
                if (dw.LibraryList == string.Empty || dw.DataWindowObject == string.Empty) continue;
                try
                {
                    dw.SetRedrawOff();
                    dw.Modify("DataWindow.readonly='yes'");
                }
                catch
                {

                }
                finally
                {
                    dw.SetRedrawOn();
                }

            }
            return true;
        }
        protected override void ue_resize()
        {
            // The tab control is kept 301 wide and fills the split panel below panel1; the base
            // resize is not called.
            if (tabControl1 != null) tabControl1.Size = new Size(301, splitContainer1.Panel2.Height - panel1.Bottom);
        }
        /// <summary>
        /// An empty body, so changing tabs runs none of the base handler.
        /// </summary>
        public override void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
        //设置主从子节点查询条件
        public override string GetDetailDataWindowFilter(n_dwobject dwDetail, object obj)
        {
            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            xdic dicObj = null;
            if (obj is string)
            {
                ls_code = obj as string;
            }
            else if (obj is xdic)
            {
                dicObj = obj as xdic;
                if (dw_main.CorrelationKeyColumn != string.Empty && dicObj.ContainsKey(dw_main.CorrelationKeyColumn)) ls_code = dicObj.GetString(dw_main.CorrelationKeyColumn);
            }

            switch (dwDetail.DataWindowObject)
            {
                case "dw_datum_commodity_chi":
                    ls_sql = string.Format(" (id='{0}' or code='{0}') ", ls_code);
                    break;
                default:
                    ls_sql = string.Format(" code='{0}' ", ls_code);
                    break;
            }
            return ls_sql;
        }
        public override string GetDataSourceTable(string dwname)
        {
            string ls_tname = string.Empty;
            switch (dwname)
            {
                case "dw_3":
                case "dw_6":
                    ls_tname = "provider_price";
                    break;
                default:
                    ls_tname = base.GetDataSourceTable(dwname);
                    break;
            }
            return ls_tname;
        }
        public override string GetDetailRetrieveCondition(n_dwobject dwDetail, object obj)
        {
            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            xdic dicObj = null;
            if (obj is string)
            {
                ls_code = obj as string;
            }
            else if (obj is xdic)
            {
                dicObj = obj as xdic;
                if (dw_main.CorrelationKeyColumn != string.Empty && dicObj.ContainsKey(dw_main.CorrelationKeyColumn)) ls_code = dicObj.GetString(dw_main.CorrelationKeyColumn);
            }
            switch (dwDetail.Name)
            {
                case "dw_4":
                    // For listed natures the given code is the parent in commodity_chi.code and
                    // the commodity row is the child; otherwise the roles swap, and the ID and
                    // CODE columns swap to match. Quotes in the code are doubled.
                    ls_sql = string.Format(@"SELECT
		COMMODITY_CHI.CORPID as CORPID, 
		(case when COMMODITY.nature in ('组装商品','生鲜成品','捆绑商品','散货进货码','服装商品明细') then COMMODITY_CHI.ID ELSE COMMODITY_CHI.CODE END) AS ID,   
         (CASE WHEN COMMODITY.NATURE in ('组装商品','生鲜成品','捆绑商品','散货进货码','服装商品') then COMMODITY_CHI.CODE else COMMODITY_CHI.ID END) AS CODE,   
         COMMODITY.SPEC,   
         COMMODITY.UNIT,   
         COMMODITY_CHI.AMOUNT,   
         COMMODITY.COSTPRICE,   
         COMMODITY.PRICE,   
         COMMODITY.NAME,   
         COMMODITY.PROVIDER,   
         COMMODITY.CODE,
		COMMODITY.MAIN_BARCODE,
		COMMODITY_CHI.REMARK as remark,
		COMMODITY.NATURE,
		COMMODITY.SORT,
		COMMODITY.MAIN_BARCODE AS BARCODE,
		COMMODITY.SPELL,
		COMMODITY.MEMPRICE
    FROM COMMODITY,   
         COMMODITY_CHI  
where (commodity_chi.code='{0}' and commodity.code=commodity_chi.id and commodity.nature in ('组装商品','生鲜成品','捆绑商品','散货进货码','服装商品'))
	or (commodity_chi.id='{0}' and commodity.code=commodity_chi.code and commodity.nature not in ('组装商品','生鲜成品','捆绑商品','散货进货码','服装商品明细')) ", Convert.ToString(obj).Replace("'", "''"));
                    break;
                case "dw_8":
                    // The text starts with " and " to be added to the grid's own where clause. It
                    // keeps rows from the same day one month back onward: on the 15th, from the
                    // 15th of the month before.
                    ls_sql = string.Format(" and account.code='{0}' and account.busdate>=date_add(date_format(now(),'%Y-%m-%d'),interval -1 month) ", (ls_code ?? string.Empty).Replace("'", "''"));
                    break;
                case "dw_9":
                    ls_sql = string.Format(" and account.code='{0}' and account.busdate>=date_add(date_format(now(),'%Y-%m-%d'),interval -1 month) ", (ls_code ?? string.Empty).Replace("'", "''"));
                    break;
                case "dw_10":
                    // Keeps promotions whose end date is yesterday or later, so one that ended
                    // today still shows.
                    ls_sql = string.Format(" and pop_info.code='{0}' and pop_info.enddate>=date_add(date_format(now(),'%Y-%m-%d'),interval -1 day) ", (ls_code ?? string.Empty).Replace("'", "''"));
                    break;
                default:
                    ls_sql = base.GetDetailRetrieveCondition(dwDetail, obj);
                    break;
            }
            return ls_sql;
        }
        //增加部门权限控制
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_filter = string.Empty;
            string ls_sql = string.Empty;

            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_filter;
            switch (ls_item.ToLower())
            {
                case "depart":
                    ls_filter += string.Format(" and commodity.code in (select sell_data.code from sell_data where sell_data.depart like '{0}%' group by sell_data.code) ", ls_value.Replace("'", "''"));
                    break;
                case "organ":
                    ls_filter += string.Format(" and exists(select 1 from sell_data where sell_data.organ like '{0}%' and sell_data.code=commodity.code) ", ls_value.Replace("'", "''"));
                    break;
                default:
                    ls_filter = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_filter;
        }

        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_filter = string.Empty;
            string ls_sqltbl = string.Empty;
            string ls_ids = string.Empty;
            List<xdic> rows = null;
            if (UserType != "超级用户")
            {
                {
                    // The table list is wrapped in commas and spaces beside commas are removed, so
                    // "commodity, sell_data" becomes ",commodity,sell_data,", and ",commodity,"
                    // matches only that exact table name.
                    ls_sqltbl = base_function.gf_get_sqltable(as_sql).Trim().ToLower();
                    ls_sqltbl = "," + ls_sqltbl + ",";
                    ls_sqltbl = ls_sqltbl.Replace(", ", ",").Replace(" ,", ",");
                    // Hides commodities whose sort starts with any category the operator has
                    // disabled.
                    if (ls_sqltbl.IndexOf(",commodity,") >= 0) ls_filter += string.Format(" and not exists(select 1 from operator_pur where operator_pur.operator='{0}' and operator_pur.type='类别' and operator_pur.state='禁用' and commodity.sort like concat(operator_pur.subapp_id,'%')) ", op_code);
                }
                //当表存在depart字段时,过滤禁售类别的商品 
                if (UserType != "超级用户" && dw_main.DataWindowColumnExists("depart"))
                {
                    // A null operator_pur gives null rows, so no department filter is added.
                    // Disabled department ids become a quoted list: 01 and 02 give '01','02'.
                    rows = operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
                    if (rows != null && rows.Count > 0)
                    {
                        ls_ids = "'" + string.Join("','", rows.Select(row => row.GetString("subapp_id"))) + "'";
                        // Only the second format argument, the id list, goes into the text.
                        ls_filter += string.Format(" and sell_data.depart not in ({1}) ", DSTable, ls_ids);
                    }
                }
                //当sql包含sell_data 表时(join方式),过滤禁售类别的商品
                if (as_sql.IndexOf(" join sell_data") >= 0 && as_sql.IndexOf("left join sell_data") < 0)
                {
                    rows = operator_pur?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
                    if (rows != null && rows.Count > 0)
                    {
                        ls_ids = "'" + string.Join("','", rows.Select(row => row.GetString("subapp_id"))) + "'";
                        ls_filter += string.Format(" and sell_data.depart not in ({1}) ", ls_sqltbl, ls_ids);
                    }
                }
            }

            // For super users the filter is empty; otherwise it is merged into the where clause.
            as_sql = base_function.gf_add_where(as_sql, ls_filter);
            return as_sql;
        }
        //重新生成查询sql，替换参数
        public override string GenerateSQlQuery(xdic dic, string ls_sql)
        {
            string ls_filter = string.Empty;
            string ls_operator = string.Empty;
            ls_sql = base.GenerateSQlQuery(dic, ls_sql);
            //可用门店
            ls_operator = dic.GetString("organ");
            // The organ from the query form is used, but an empty one, or any one under nature
            // "9", falls back to the login organ.
            if (ls_operator == string.Empty || SYS.nature == "9") ls_operator = SYS.organ;
            ls_sql = ls_sql.Replace(":as_organ", "'" + (ls_operator ?? string.Empty).Replace("'", "''") + "'");
            //加盟商联品
            if (SYS.nature == "9")
            {
                // Under nature "9", stock, promotion and sales subqueries are narrowed to the
                // login organ by text replacement, so only exact matches of these fragments
                // change.
                ls_sql = ls_sql.Replace("cur_stock where cur_stock.code=commodity.code", string.Format("cur_stock where cur_stock.code=commodity.code and cur_stock.organ='{0}'", SYS.organ))
                                .Replace("where pop_info.code=commodity.code", string.Format("where pop_info.code=commodity.code and pop_info.organ='{0}'", SYS.organ))
                                .Replace("sell_waste_day.type in ('单品销售','退货','更正','赠送')", string.Format("sell_waste_day.type in ('单品销售','退货','更正','赠送') and sell_waste_day.depart in (select code from sys_depart where sys_depart.organ='{0}')", SYS.organ));
            }
            return ls_sql;
        }
    }
}
