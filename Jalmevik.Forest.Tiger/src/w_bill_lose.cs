/*
 * Sets up a stock-loss bill window on top of the stock-out bill window. The constructor replaces
 * the window's settings list, SetFormLayout adds a two-button panel, ue_initializtion fixes the
 * bill code, type, tables, procedures and data windows, and AddCondition adds a provider filter
 * for bill queries.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using g;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_bill_lose 的摘要说明。
	/// </summary>
	internal class w_bill_lose : w_bill_stockout
    {
        public w_bill_lose()
            : base()
        {
            // ReasonList is free text split on commas; negative stock loss reports default to not
            // allowed.
            var newConf = new List<xdic> {
				new xdic(new object[] { "code", "ReasonList", "title", "修正原因列表", "type", "text", "value", "",
							"tips", "录入修正原因列表到此栏,以逗号分隔!"}),
				new xdic(new object[] { "code", "BS_NOSTOCK", "title", "允许负库存报损", "type", "checkbox",
							"text","允许负库存报损", "value", "允许负库存报损\tYES/允许负库存报损\tNO",
							"default", "NO", "tips", ""}),
				new xdic(new object[] { "code","remark","title","备注","type", "text", "value", "","default", "" })
			};
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = newConf;
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The two button captions are given as one comma-separated string.
            var K = CreateHButtonPanel("库存修正,重置票据", 5, 0);
            // The panel goes into the second pane and is brought to the front so it shows over the
            // base layout.
            splitContainer1.Panel2.Controls.Add(K);
            K.BringToFront();
            K.Location = new Point(10, 25);
        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_013";
            is_bill_type = "商品报损单";
            // Bill code and type are set before base initialisation and the tables, title and
            // procedures after it, so those later values replace whatever the base sets.
            base.ue_initializtion();

            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";

            // The title is the organ code without its first two characters plus the first two
            // characters of the configured message.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_lose_verify";
            is_cancel_proc = "up_lose_rollback";
            is_query_window = "dw_basic_bill_query";
            // Header queries only return rows whose bill_type equals this window's type, "商品报损单".
            is_sql_where = "billdata_fath.bill_type='" + is_bill_type + "'";

            dw_1.DataWindowObject = "dw_bill_lose_fath";
            dw_2.DataWindowObject = "dw_bill_lose_chi";
            dw_3.DataWindowObject = "dw_bill_lose_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_lose_fath_tree";

            // Detail rows are keyed on code plus acceptid, so the same goods may appear once per
            // acceptid.
            dw_2.PrimaryKeyColumn = "code,acceptid";
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string cmd = string.Empty;

            // A blank filter value adds no condition.
            if (ls_value.Trim() == string.Empty) return string.Empty;

            // Item names are lowercased first, so "Provider" and "provider" match the same case.
            switch (ls_item.ToLower())
            {
                case "provider":
                    // Filters headers by any detail row's provider; quotes are doubled for the SQL
                    // literal.
                    cmd = string.Format(" and billdata_fath.id in (select id from billdata_chi where provider='{0}') ", ls_value.Replace("'", "''"));
                    break;
                default:
                    // Any other item is handled by the stock-out window's conditions.
                    cmd = base.AddCondition(ls_item, ls_value); break;
            }

            return cmd;
        }
	}
}
