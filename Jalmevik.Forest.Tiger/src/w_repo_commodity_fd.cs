/*
 * Commodity report built on branch (sell_data) records, with a private window setting, CostFS,
 * that chooses whether the cost price comes from the branch record or from the commodity master.
 * The constructor registers that setting. ue_initializtion rewrites the DataWindow SELECT when the
 * master price is chosen. AddCondition maps organ, depart and an entry-date range onto sell_data
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_commodity_fd : w_basic_zgreport
    {
        public w_repo_commodity_fd()
        {
            // Each listbox entry is written as text, a tab, text and then a slash; the default is
            // the first option. IsPrivateConfig marks CostFS as a per-window setting.
            List<g.xdic> list = new List<g.xdic> { new g.xdic("code", "CostFS", "title", "进价显示方式", "type", "listbox", "value", "分店进价\t分店进价/资料进价\t资料进价/", "default", "分店进价" ,"tips","是否显示分店进价!","IsPrivateConfig","YES")
                ,new g.xdic("code", "remark", "title", "备注", "type", "text", "value", "", "default", "") };
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = list;
        }
        public override void ue_initializtion()
        {
            string _sql = string.Empty;
            this.DSTable = "commodity";
            this.is_query_window = "dw_datum_commodity_fd_query";
            base.ue_initializtion();
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_commodity_fd";
            // Only the exact value 资料进价 triggers the rewrite; the default or any other value keeps
            // the branch cost.
            if (GetWindowConfig("CostFS", "message", "") == "资料进价")
            {
                // Replaces every occurrence of the column, ignoring case, so every place that read
                // the branch cost now reads the commodity master cost.
                _sql = Regex.Replace(this.dw_report.is_sql, @"sell_data.costprice", @"commodity.costprice", RegexOptions.IgnoreCase);
                // Modify applies the new SELECT to the DataWindow, and is_sql is updated as well
                // so that later readers of is_sql see the rewritten text.
                this.dw_report.Modify("DataWindow.Table.Select=\"" + _sql + "\"");
                this.dw_report.is_sql = _sql;
            }
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            String ls_sql = String.Empty;
            String ls_temp = String.Empty;
            // Full-width spaces are normalised and quotes and backslashes are doubled, as in the
            // other report windows, before the value is put into a literal.
            ls_value = (ls_value.Replace("　", " ")).Trim();
            if (ls_item == String.Empty || ls_value == String.Empty) return ls_sql;
            ls_temp = ls_value.Replace("\\", "\\\\").Replace("'", "''");

            switch (ls_item.ToLower())
            {
                case "organ":
                    // Organ is matched through the departments whose sys_depart.organ starts with
                    // the value, not through a sell_data organ column.
                    ls_sql = ls_sql + $" and sell_data.depart in (select code from sys_depart where organ like '{ls_temp}%') ";
                    break;
                case "depart":
                    ls_sql = ls_sql + $" and sell_data.depart like '{ls_temp}%' ";
                    break;
                case "enterdate1":
                    // enterdate1 and enterdate2 form an inclusive range; each bound is compared as
                    // a quoted literal, and either bound can be given alone.
                    ls_sql = ls_sql + $" and sell_data.enterdate>='{ls_temp}' ";
                    break;
                case "enterdate2":
                    ls_sql = ls_sql + $" and sell_data.enterdate<='{ls_temp}' ";
                    break;
                default:
                    // Other items fall through to the base class with the unescaped value.
                    ls_sql = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_sql;
        }


    }
}
