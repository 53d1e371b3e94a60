/*
 * Configures a points-redemption registration bill on the sell-bill base. The constructor declares
 * a PriceRule choice and a remark in this class's application config. Initialization points the
 * window at the sell tables and procedures, with its own DataWindow objects. Entering a member
 * card number checks the card's state and shows its point total. Each commodity must have an
 * exchange rule active today for the current organ, and that rule's spec_price is added to the
 * commodity data. When the price rule is purchase price, a new detail code copies its cost price
 * into batch_price.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_bill_jfdh 的摘要说明。
	/// </summary>
	internal class w_bill_jfdh : w_bill_sell
	{

        public w_bill_jfdh():base()
        {

            // PriceRule is a listbox of two choices with retail price as the default;
            // dw_2_ItemChanged reads a window config under the same code.
            var newConf = new List<xdic> {
                new xdic(new object[] { "code","PriceRule","title","实售价方案","type", "listbox",
                    "value", "零售价\t零售价/进价\t进价/","default", "零售价","tips", "实售价取值方案"
                }),
                new xdic(new object[] { "code","remark","title","备注","type", "text", "value", "","default", "" })
            };
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = newConf;

            (appconfig[ClassName] as xdic)["jyfs"] = "经销,代销";
        }

        public override void ue_initializtion()
        {
            DSTable = "sell_fath";
            FathTable = "sell_fath";
            DetailTable = "sell_chi";
            is_query_window = "dw_bill_sell_query";

            // Tables and the query window are set before the base call. The verify and cancel
            // procedures are set after it, so these are the values left in place.
            base.ue_initializtion();

            is_verify_proc = "up_sell_verify";
            is_cancel_proc = "up_sell_rollback";

            is_bill_code = "bill_073";
            is_bill_type = "商品积分兑换登记单";
            // Substring(2) needs an organ code of at least two characters. Code '0102' yields
            // '02', followed by the first two characters of the bill's configured message.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            
            dw_1.DataWindowObject = "dw_bill_jfdh_fath";
            dw_2.DataWindowObject = "dw_bill_jfdh_chi";
            dw_3.DataWindowObject = "dw_bill_jfdh_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_jfdh_fath_tree";
        }

        public override bool ue_addtive()
        {
            bool lb_return = false;

            lb_return = base.ue_addtive();
            if (!lb_return) return false;

            // Fills the new header with a fixed POS id, the current operator as receiver, and the
            // current organ.
            dw_1.SetItemString(dw_1.il_CurrentRow, "posid", "SYSTEM");
            dw_1.SetItemString(dw_1.il_CurrentRow, "receid", op_code);
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);

            return lb_return;
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string cmd = string.Empty, ls_value = string.Empty;
            List<xdic> rs = null;
            switch (e.ColumnName)
            {
                // The entered number is matched against card_face with single quotes doubled; no
                // matching card rejects the entry.
                case "vipno":
                    cmd = string.Format("select card_id,integral_all,state from vip_cards where card_face='{0}'", (e.Data ?? string.Empty).Replace("'", "''"));
                    rs = zg.GetSQLJSon(cmd) as List<xdic>;
                    if (rs == null || rs.Count <= 0)
                    {
                        MsgBox.ShowError("无效的会员卡卡号!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    var T = rs.FirstOrDefault();
                    // Any state other than '正常' shows an error and rejects the edit.
                    if (T.GetString("state") != "正常")
                    {
                        MsgBox.ShowError("当前卡状态为" + T.GetString("state") + ",不允许进行本项操作!");
                        e.Action = ItemChangedAction.Reject;
                    }
                    // The header's sender column receives the card's integral_all with two
                    // decimals, so 1234.5 becomes '1234.50'.
                    dw_1.SetItemString(e.RowNumber, "sender", rs[0].GetDecimal("integral_all").ToString("0.00"));
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Runs the base check first, then requires an integral_info row for this code and the
        /// current organ whose date range includes today. If there is none, it raises
        /// WarningException. Otherwise the first row's spec_price is written into rs for the
        /// caller.
        /// </summary>
        public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null)
        {
            bool lb_return = false;
            string cmd = string.Empty;
            string ls_value = string.Empty;
            List<xdic> sp = null;
            lb_return = base.VerifyCommodityInfo(rs, cfg, as_change);
            if (!lb_return) return false;

            ls_value = rs.GetString("code");

            // Both date bounds compare against today formatted '%Y-%m-%d' with MySQL date_format,
            // so a rule that starts or ends today still matches.
            cmd = string.Format(@"select code,spec_price from integral_info where code='{0}' 
					and enddate>=date_format(now(),'%Y-%m-%d')
					and startdate<=date_format(now(),'%Y-%m-%d')
					and organ='{1}'",
                    (ls_value ?? string.Empty).Replace("'", "''"), SYS.organ_code);
            sp = zg.GetSQLJSon(cmd) as List<xdic>;
            if (sp == null || !(sp.Count > 0)) throw new Jalmevik.WarningException("该商品未定义积分兑换规则!");

            rs["spec_price"] = sp[0].GetDecimal("spec_price");

            return true;
        }

        /// <summary>
        /// Lets the base handle every edit first, then acts only on code changes.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string cmd = string.Empty, ls_value = string.Empty;
            decimal ldc_value = 0;

            base.dw_2_ItemChanged(sender, e);
            if (e.ColumnName != "code") return;

            ldc_value = dw_2.GetItemDecimal(dw_2.CurrentRow, "costprice");
            // Rows whose nature contains '联营' keep the base's prices and skip the refresh.
            if (dw_2.GetItemString(dw_2.CurrentRow, "nature").IndexOf("联营") >= 0) return;
            
            ls_value = GetWindowConfig("PriceRule", "message", "");
            // Only '进价' changes anything here, copying costprice into batch_price; '零售价' or any
            // other value leaves the base's price.
            switch (ls_value)
            {
                case "进价":
                    dw_2.SetItemDecimal(dw_2.CurrentRow, "batch_price", ldc_value);
                    break;
            }

            ue_refresh();

            return;
        }
	}
}
