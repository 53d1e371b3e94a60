/*
 * Compares a supplier price list, imported from Excel into the report, against the commodities in
 * the system that share its barcodes. Import maps the sheet's cost price into the ghj column. The
 * comparison then gathers every main_barcode in the grid, loads each matching commodity in one
 * query with its stock cost, last purchase cost and lowest supplier cost, and merges those values
 * into the matching rows. The mode held in is_type picks which system price is highlighted and
 * subtracted from ghj in the computed date_4 column. Changing the radio choice only recomputes
 * that column and does not query again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Report window over the commodity table: rows come from the imported sheet and are then
    /// filled in by the comparison query.
    /// </summary>
    class w_repo_commodity_jgbd: w_basic_zgreport
    {
        public string as_organ_code = string.Empty;
        /// <summary>
        /// Shown as the tooltip of the report title in ue_initializtion.
        /// </summary>
        private string ls_tips = "先导入供应商提供的资料(条码),然后再进行比对系统中同条码的商品";
        /// <summary>
        /// Current comparison mode; it must match a case label of the color switches in
        /// RightMenuClicked, and any other value falls to the default, which compares against
        /// costprice.
        /// </summary>
        private string is_type = "商品资料比对";

        public w_repo_commodity_jgbd()
        {
            // Adds the import menu entry, which is handled by ue_import below.
            is_MenuItems = is_MenuItems + ",m_import";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The button's caption is the menu key that RightMenuClicked switches on, so the
            // caption and the case label must stay identical.
            Panel pb = CreateHButtonPanel("开始价格比对", 5, 88);
            panel1.Controls.Add(pb);
            pb.Location = new Point(QuickBox.Right + 20, (panel1.Height - pb.Height) / 2 + 8);
            // radio_CheckedChanged takes the checked button's Tag as the mode name; the secondary
            // case labels in the color switches use these option texts, and any other value such
            // as 全部 lands on the default.
            GroupBox groupbox1 = CreateHRedioBox("资料进价,最后一次进价,库存成本,供应商最低报价", "全部", 5, "gbox2");
            panel1.Controls.Add(groupbox1);
            groupbox1.Location = new Point(pb.Right + 40, (panel1.Height - groupbox1.Height) / 2);
            groupbox1.Text = "比对方式";
            // Each quick-menu entry's text is a mode case label in RightMenuClicked; the panel is
            // created hidden.
            Panel panelmenu = CreateQuickMenuPanel("商品资料比对,最后一次进货价比对,库存成本比对,最低进货价比对", false);
            panel1.Controls.Add(panelmenu);
            panelmenu.BringToFront();
            panelmenu.Dock = DockStyle.Right;
            panelmenu.Visible = false;
        }

        public override void ue_initializtion()
        {
            string spec, unit, type;
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_datum_commodity_query";

            dw_report.SetRedrawOff();
            //组合datawindow
            dw_report.DataWindowObject = "dw_repo_commodity_jgbd";
            as_organ_code = SYS.organ_code;
            // The comparison keys on main_barcode and the supplier price sits in ghj, so both are
            // shown at fixed x positions while barcode and depart are hidden.
            dw_report.Modify("main_barcode.visible=1");
            dw_report.Modify("main_barcode.x=1111");
            dw_report.Modify("ghj.visible=1");
            dw_report.Modify("ghj.x=1554");
            dw_report.Modify("barcode.visible=0");
            dw_report.Modify("depart.visible=0");
            dw_report.SetRedrawOn();

            dw_report.Modify("t_title.tooltip.enabled='1'");
            // The tip is wrapped in single quotes inside the Modify string, so it must not contain
            // a single quote.
            dw_report.Modify("t_title.tooltip.tip='" + ls_tips + "'");
        }
        public override Boolean ue_refresh()
        {
            if (!base.ue_refresh())
                return false;
            // After the base refresh the grid is made editable so imported rows can be corrected
            // in place.
            dw_report.Modify("datawindow.Readonly='no'");
            return true;
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string menu = string.Empty;
            string barcode = string.Empty;
            StringBuilder sb = new StringBuilder();
            string sql = string.Empty;
            List<xdic> data = null;
            int li_row = 0;
            string name = string.Empty, spec = string.Empty, unit = string.Empty;
            // sender is a Button on a click, or a plain string when called from
            // radio_CheckedChanged; anything else leaves menu empty and goes to the base handler.
            if (sender is Button)
            {
                menu = (sender as Button).Text;
            }
            else if (sender is string)
            {
                menu = sender as string;
            }
            switch (menu)
            {
                case "商品资料比对":
                    is_type = "商品资料比对";
                    MsgBox.Show("已切换为商品资料比对模式");
                    // goto case runs the full comparison right after the mode switch; the first
                    // three modes do this.
                    goto case "开始价格比对";
                case "最后一次进货价比对":
                    is_type = "最后一次进货价比对";
                    MsgBox.Show("已切换为最后一次进货价比对模式");
                    goto case "开始价格比对";
                case "库存成本比对":
                    is_type = "库存成本比对";
                    MsgBox.Show("已切换为库存成本比对模式");
                    goto case "开始价格比对";
                case "最低进货价比对":
                    is_type = "最低进货价比对";
                    MsgBox.Show("已切换为最低进货价比对模式");
                    // This mode only sets is_type and shows the message; a comparison with it runs
                    // on the next start click.
                    break;
                case "开始价格比对":
                    try
                    {
                        dw_report.SetRedrawOff();
                        u_infobox.setinfo("开始价格比对......");
                        // DataWindow rows are 1-based; null or empty barcodes are skipped.
                        for (int i = 1; i <= dw_report.RowCount; i++)
                        {
                            barcode = dw_report.IsItemNull(i, "main_barcode") ? string.Empty : dw_report.GetItemString(i, "main_barcode");
                            if (barcode == string.Empty) continue;
                            // Single quotes are doubled so each barcode stays a valid SQL literal
                            // inside the IN list.
                            sb.Append("'" + barcode.Replace("'", "''") + "',");
                        }
                        // The closing empty literal absorbs the trailing comma and keeps the list
                        // non-empty: barcodes A and B give 'A','B','', and with no barcodes the
                        // list is just ''.
                        sb.Append("''");
                        // The query returns one row per comm_barcode match. stock_costprice is the
                        // weighted average over cur_stock: rows with sum_cost 100 and 50 and
                        // amounts 10 and 5 give 150 / 15 = 10. min_costprice skips supplier prices
                        // whose state is 禁用. last_costprice is the entry with the highest nd.
                        sql = string.Format(
    @"select
comm_barcode.barcode as barcode1,
commodity.code,
commodity.name,
commodity.spec,
commodity.unit,
commodity.costprice as costprice,
commodity.price,
commodity.memprice,
commodity.grade,
commodity.producer,
commodity.incometax,
comm_barcode.barcode as main_barcode,
(select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock where cur_stock.code=commodity.code) as stock_costprice,
(select min(provider_price.costprice) from provider_price where provider_price.code=commodity.code and provider_price.state<>'禁用') as min_costprice,
(select costprice from comm_lastcost where comm_lastcost.code=commodity.code order by nd desc limit 1) as last_costprice
from commodity,comm_barcode
where comm_barcode.barcode in ({0}) and commodity.code=comm_barcode.code
", sb.ToString()
);
                        data = zg.GetSQLJSon(sql) as List<xdic>;
                        foreach (xdic dic in data)
                        {
                            barcode = dic.GetString("barcode1");
                            // FindRow returns the first matching row, so only the first row of a
                            // barcode repeated in the sheet is filled. If several commodities
                            // share a barcode, each result writes to that same row and the last
                            // one stays.
                            li_row = dw_report.FindRow("main_barcode='" + barcode + "'", 1, dw_report.RowCount);
                            if (li_row <= 0) continue;
                            // The sheet's name, spec and unit are saved before the merge because
                            // UpdateFromJson overwrites the row with system values. Non-empty
                            // sheet values are put back afterwards, so system data fills only the
                            // blanks.
                            name = dw_report.IsItemNull(li_row, "name") ? string.Empty : dw_report.GetItemString(li_row, "name");
                            spec = dw_report.IsItemNull(li_row, "spec") ? string.Empty : dw_report.GetItemString(li_row, "spec");
                            unit = dw_report.IsItemNull(li_row, "unit") ? string.Empty : dw_report.GetItemString(li_row, "unit");
                            dw_report.UpdateFromJson(dic, "main_barcode", "", "", li_row, li_row);
                            if (name != string.Empty) dw_report.SetItemString(li_row, "name", name);
                            if (spec != string.Empty) dw_report.SetItemString(li_row, "spec", spec);
                            if (unit != string.Empty) dw_report.SetItemString(li_row, "unit", unit);
                        }
                        // All four price columns get the same plain background first, so only the
                        // current mode's column ends up green.
                        dw_report.Modify("stock_costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                        dw_report.Modify("stock_costprice.background.color=\"1073741824\"");
                        dw_report.Modify("last_costprice.background.color=\"1073741824\"");
                        dw_report.Modify("min_costprice.background.color=\"1073741824\"");
                        dw_report.Modify("costprice.background.color=\"1073741824\"");
                        // date_4 becomes ghj minus the chosen system price, falling back to
                        // costprice when that price is null; for example, ghj 12 with a null
                        // last_costprice and costprice 10 gives 2.
                        switch (is_type)
                        {
                            case "最后一次进货价比对":
                            case "最后一次进价":
                                dw_report.Modify("last_costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                                dw_report.Modify("date_4.expression=\"ghj - if(isnull(last_costprice),costprice,last_costprice)\"");
                                break;
                            case "库存成本比对":
                            case "库存成本":
                                dw_report.Modify("stock_costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                                dw_report.Modify("date_4.expression=\"ghj - if(isnull(stock_costprice),costprice,stock_costprice)\"");
                                break;
                            case "最低进货价比对":
                            case "供应商最低报价":
                                dw_report.Modify("min_costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                                dw_report.Modify("date_4.expression=\"ghj - if(isnull(min_costprice),costprice,min_costprice)\"");
                                break;
                            case "商品资料比对":
                            case "资料进价":
                            default:
                                dw_report.Modify("costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                                dw_report.Modify("date_4.expression=\"ghj - costprice\"");
                                break;
                        }
                        // Redraw is turned on before the completion message so the updated grid is
                        // visible behind it; the finally block repeats this for the error path.
                        dw_report.SetRedrawOn();
                        MsgBox.Show("价格比对已完成!");
                    }
                    catch (Exception ex)
                    {
                        MsgBox.ShowError("错误:" + ex.Message);
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                        dw_report.SetRedrawOn();
                    }
                    break;
                // Recolor-only path used by radio_CheckedChanged: no query runs, so rows keep the
                // values merged by the last comparison.
                case "开始价格比对1":
                    dw_report.SetRedrawOff();
                    dw_report.Modify("stock_costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                    dw_report.Modify("stock_costprice.background.color=\"1073741824\"");
                    dw_report.Modify("last_costprice.background.color=\"1073741824\"");
                    dw_report.Modify("min_costprice.background.color=\"1073741824\"");
                    dw_report.Modify("costprice.background.color=\"1073741824\"");
                    switch (is_type)
                    {
                        case "最后一次进货价比对":
                        case "最后一次进价":
                            dw_report.Modify("last_costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                            dw_report.Modify("date_4.expression=\"ghj - if(isnull(last_costprice),costprice,last_costprice)\"");
                            break;
                        case "库存成本比对":
                        case "库存成本":
                            dw_report.Modify("stock_costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                            dw_report.Modify("date_4.expression=\"ghj - if(isnull(stock_costprice),costprice,stock_costprice)\"");
                            break;
                        case "最低进货价比对":
                        case "供应商最低报价":
                            dw_report.Modify("min_costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                            dw_report.Modify("date_4.expression=\"ghj - if(isnull(min_costprice),costprice,min_costprice)\"");
                            break;
                        case "商品资料比对":
                        case "资料进价":
                        default:
                            dw_report.Modify("costprice.background.color=\"1073741824~trgb(0,255,0)\"");
                            dw_report.Modify("date_4.expression=\"ghj - costprice\"");
                            break;
                    }
                    dw_report.SetRedrawOn();
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        public override bool ue_import()
        {
            // Imports into dw_report and returns true whatever the import's outcome.
            ue_import(dw_report);
            return true;
        }

        public override xdic GetExcelImportConfig(n_dwobject dwo = null)
        {
            xdic field = base.GetExcelImportConfig(dwo);
            // The keys are copied to a list so values can be rewritten inside the loop without
            // enumerating the collection being written.
            List<string> cols = field.Keys.ToList();
            foreach (string col in cols)
            {
                // Any sheet column mapped to costprice is redirected to ghj, so the supplier price
                // lands in the comparison column and costprice keeps the system value.
                if (field.GetString(col) == "costprice")
                    field[col] = "ghj";
            }
            return field;
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string selectName;
            // Unchecking the previously selected button also raises this event; only the newly
            // checked one is handled.
            if (!(sender as RadioButton).Checked) return;
            dw_report.SetRedrawOff();
            selectName = (sender as RadioButton).Tag.ToString();
            is_type = selectName;
            // The recolor case ends with SetRedrawOn, which pairs with the SetRedrawOff above.
            RightMenuClicked("开始价格比对1",null);
        }
    }
}
