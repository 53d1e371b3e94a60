/*
 * Stock-setting window that lets users edit coefficient, max_stock and min_stock per department
 * and code, then writes only the modified rows back to sell_data. Load hides several columns and
 * opens just those three to editing. Saving builds one multi-statement SQL script that stages the
 * edits in a temporary table, updates sell_data by a join, then drops the staging table.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalmevik;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_stock_quick_set:w_stock_set
    {
        /// <summary>
        /// Registers one text setting, SGEN_Month, defaulting to 3; its tip describes it as the
        /// number of months used to compute average daily sales.
        /// </summary>
        public w_stock_quick_set()
        {
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = new List<g.xdic> {
                new g.xdic("code","SGEN_Month","title","销售统计月数","type","text","number","","default","3",
                    "tips","计算日均销售的统计月数,日均销售等于从x月前开始至昨天的总销售金额除于天数!")
            };

            DataWindowClearDate = "NO";
            // The menu list is comma-delimited, so the save item is added with surrounding commas.
            is_MenuItems += ",m_save,";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Height = 40;
            dw_report.Top = panel1.Bottom + 10;
            // The button group is placed to the right of QuickBox and raised 12 pixels to line up
            // inside the 40-pixel panel.
            var gbx = CreateHButton("批量设置,重算日均销售",5,0);
            gbx.Parent = panel1;
            gbx.Left = QuickBox.Right + 30;
            gbx.Top = QuickBox.Top -12;
            gbx.Name = "gbx4";
            gbx.Text = "";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Redraw stays off while the columns and tab order change, so the report repaints
            // once.
            dw_report.SetRedrawOff();
            dw_report.Modify("amou_onway.visible=0");
            dw_report.Modify("pack_amount.visible=0");
            dw_report.Modify("amou_order.visible=0");
            dw_report.Modify("ava_amou.visible=0");
            // A nonzero tab sequence makes these columns editable, in this order.
            dw_report.SetTabsequence("coefficient",30);
            dw_report.SetTabsequence("max_stock",40);
            dw_report.SetTabsequence("min_stock",50);

            dw_report.Modify("coefficient_t.color='16711680'");
            dw_report.Modify("min_stock_t.color='16711680'");
            dw_report.SetRedrawOn();
        }

        private static string EscapeSql(string value)
        {
            // Example: a\b'c becomes a\\b''c, so the value cannot end its quoted SQL literal
            // early.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override bool ue_save()
        {
            string sql = string.Empty;
            double coefficient = 0;
            double maxStock = 0;
            double minStock = 0;

            string code = string.Empty;
            string depart = string.Empty;
            var values = new System.Text.StringBuilder();
            bool result = false;
            // AcceptText commits any pending cell edit, and the save stops if that edit is
            // rejected.
            if (!dw_report.AcceptText()) return false;

            for (int i = 1; i <= dw_report.RowCount; i++)
            {
                // Only rows whose status is DataModified are saved. Unchanged rows and rows with
                // any other status are skipped.
                if (dw_report.GetRowStatus(i, DataBuffer.Primary) != Sybase.DataWindow.RowStatus.DataModified)
                { continue; }

                code = dw_report.IsItemNull(i, "code") ? string.Empty : dw_report.GetItemString(i, "code");
                depart = dw_report.IsItemNull(i, "depart") ? string.Empty : dw_report.GetItemString(i, "depart");
                coefficient = dw_report.IsItemNull(i, "coefficient") ? 0 : dw_report.GetItemDouble(i, "coefficient");
                maxStock = dw_report.IsItemNull(i, "max_stock") ? 0 : dw_report.GetItemDouble(i, "max_stock");
                minStock = dw_report.IsItemNull(i, "min_stock") ? 0 : dw_report.GetItemDouble(i, "min_stock");
                // A row without both keys cannot match sell_data, so it is left out.
                if (code == string.Empty || depart == string.Empty) continue;

                // The shortest possible tuple, ('a','b',0,0,0), is 15 characters, so after the
                // first tuple a comma precedes every later one.
                if (values.Length > 10) values.Append(",");
                sql = string.Format("('{0}','{1}',{2},{3},{4})", EscapeSql(depart), EscapeSql(code), coefficient, maxStock, minStock);

                values.Append(sql);
            }

            // With no qualifying rows, the method reports success without touching the database.
            if (values.Length == 0) return true;

            // Rows staged here that match no sell_data row on both code and depart update nothing.
            sql = string.Format(@"drop table if exists t_sell_data;
create TEMPORARY table if not exists t_sell_data
(
	depart varchar(30) not null,
	code varchar(30) not null,
	coefficient NUMERIC(12, 2) not null default 0 ,
	max_stock NUMERIC(12, 2) not null default 0,
	min_stock NUMERIC(12, 2) not null default 0
);
replace into t_sell_data(depart,code,coefficient,max_stock,min_stock) values{0};
create index depart on t_sell_data(depart);
create index code on t_sell_data(code);
update sell_data inner join t_sell_data on t_sell_data.code=sell_data.code and t_sell_data.depart=sell_data.depart
	set sell_data.coefficient=t_sell_data.coefficient,sell_data.max_stock=t_sell_data.max_stock,sell_data.min_stock=t_sell_data.min_stock;
drop table if exists t_sell_data;", values.ToString());

            result = zg.ExecuteSQL(sql);

            if (!result)
            {
                System.MsgBox.ShowError(zg.ErrorMessage);
            }
            else
            {
                // Clearing the update flags and disabling save keeps the same edits from being
                // sent again.
                dw_report.ResetUpdateStatus();
                ue_setMenu("m_save", "enabled", "false");
                System.MsgBox.Show("数据保存成功!");                
            }

            return result;
        }
    }
}
