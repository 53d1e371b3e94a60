/*
 * Queries cashier price-change records from the daily sales-waste window, limited to certain sale
 * types and discounted payments. Initialization saves the report's original SQL, and the radio
 * handler derives in-business or after-business SQL from that saved copy. ModifyQueryData and the
 * criteria-object AddCondition set selltype to 31, and the string AddCondition turns a selltype
 * criterion into a fixed filter clause.
 */
using System;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 收银员修改价格日志查询
    /// </summary>
    class w_sell_waste_changeprice : w_sell_waste_day
    {
        /// <summary>
        /// 设置营业中营业后选项变量
        /// </summary>
        public w_sell_waste_changeprice()
        {
            is_type = "营业中";
        }

        /// <summary>
        /// 设置界面布局
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            //显示查询errcode选项
            panel1.Visible = true;
            //隐藏quickbox
            QuickBox.Visible = false;
            //隐藏查询标签
            label1.Visible = false;
            //错误类型选项创建
            GroupBox a = CreateHRedioBox("营业中,营业后", "营业中", 20, "");
            panel1.Controls.Add(a);
            a.Location = new System.Drawing.Point(QuickBox.Right, (panel1.Height - a.Height) / 2);
            a.Text = "查询方式";
            //设置dw_report位置
            dw_report.Top = panel1.Bottom + 5;
            a.Left = panel1.Left + 350;
        }

        /// <summary>
        /// 设定窗口默认属性
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            //设置查询默认条件
            is_sql = dw_report.is_sql;
            //修改标题
            dw_report.Modify("t_title.text='收银员修改价格日志查询'");
            //设置营业中记录表
            is_tbname = "sell_waste_day";
        }

        /// <summary>
        /// 针对查询错误类型选项变化情况处理
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            string ls_sql = string.Empty;
            string ls_err = string.Empty;

            if (!(sender as RadioButton).Checked) return;
            //获取查询错误类型
            ls_text = (sender as RadioButton).Text;
            // This only sets the SQL for the next query; unlike the receipt-cancel window, nothing
            // is reloaded or redrawn here.
            is_type = ls_text;

            switch (ls_text)
            {
                case "营业中":
                    // Building from the saved is_sql rather than dw_report.is_sql makes each
                    // switch start from the original text, so toggling back and forth never stacks
                    // replacements.
                    ls_sql = is_sql;
                    is_tbname = "sell_waste_day";
                    break;
                case "营业后":
                    ls_sql = System.Text.RegularExpressions.Regex.Replace(is_sql, @"FROM SELL_WASTE_DAY", "FROM SELL_WASTE_ALL SELL_WASTE_DAY", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    is_tbname = "sell_waste_all";
                    break;
            }
            //设定dw_report查询语句
            dw_report.is_sql = ls_sql;
        }

        /// <summary>
        /// 接受快速查询传入的参数，进行值的调整
        /// </summary>
        /// <param name="obj">传入的参数</param>
        /// <returns></returns>
        public override bool ModifyQueryData(g.xdic obj = null)
        {
            string ls = string.Empty;
            // A null argument gets a new dictionary, and selltype is set to 31 whatever the caller
            // passed.
            if (obj == null) obj = new g.xdic();
            //查询是必须条件
            obj["selltype"] = 31;

            return true;
        }

        public override string AddCondition(n_dwobject dw_source)
        {
            // Writes 31 into the selltype column of row 1 before the base builds its condition, so
            // that criterion is never empty.
            dw_source.SetItemDouble(1, "selltype", 31);
            return base.AddCondition(dw_source);
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_whr = string.Empty;
            string ls_commodity = "commodity";
            string ls_tbdetail = string.Empty;
            string ls_detail = string.Empty;
            string ls_salecode = string.Empty;

            // Full-width spaces (U+3000) become ordinary spaces before trimming, so a value made
            // only of full-width spaces counts as empty and adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_whr;

            switch (ls_item.ToLower())
            {
                case "selltype":
                    // The passed value only has to be non-empty: the format string has no
                    // placeholders, so any selltype gives the same clause. It matches sell types
                    // 31, 32 and 33, or 付款 rows with a discount above 0 or an agio strictly
                    // between 0 and 100.
                    ls_whr = string.Format(" and (sell_waste_day.selltype in (31,32,33) \r\n\t\t\t\t\t\t\tor (sell_waste_day.type='付款' and (sell_waste_day.discount>0 or (sell_waste_day.agio>0 and sell_waste_day.agio<100)))\r\n\t\t\t\t\t\t) ", ls_value, ls_commodity);
                    break;
                default:
                    // Other columns, matched case-insensitively through ToLower, fall back to the
                    // inherited condition builder.
                    ls_whr=base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_whr;
        }
    }
}
