/*
 * Lets a query window built on the daily sales-waste window switch between in-business and
 * after-business data. The constructor and initialization start it in the in-business mode, and
 * the layout adds a two-option radio group. The radio handler rewrites the report's SQL FROM
 * clause and table name, then reloads the child lists and leaves one blank row.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 收银退货小票查询
    /// </summary>
    class w_sell_waste_cancel : w_sell_waste_day
    {
        /// <summary>
        /// 设置营业中营业后选项变量
        /// </summary>
        public w_sell_waste_cancel()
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
            // Top centres the group vertically (panel height 40 and group height 30 give 5); the
            // Left set here is replaced below by panel1.Left + 350.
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
            dw_report.Modify("t_title.text='收银退货小票查询'");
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
            string ls_dw = string.Empty;
            string ls_err = string.Empty;

            // Switching radios also fires this for the button losing its check, so only the newly
            // checked button rebuilds the query.
            if (!(sender as RadioButton).Checked) return;

            // Starting from the current object means the assignment below reloads the same object
            // unless the 明细 or 小票汇总 option picks another one.
            ls_dw = dw_report.DataWindowObject;
            //获取查询错误类型
            ls_text = (sender as RadioButton).Text;
            switch (ls_text)
            {
                case "营业中":
                    is_type = ls_text;
                    break;
                case "营业后":
                    is_type = ls_text;
                    break;
                case "明细":
                    ls_dw = "dw_sell_waste_day";
                    break;
                case "小票汇总":
                    ls_dw = "dw_sell_waste_receipt_unusual";
                    break;
            }

            dw_report.SetRedrawOff();
            //修改dw_report
            if (ls_dw!=string.Empty) dw_report.DataWindowObject = ls_dw;

            //取得查询语句		
            if (is_type == "营业中")
            {
                // The alias SELL_WASTE_DAY is kept in after-business mode so column references
                // such as sell_waste_day.x still resolve. The two replacements undo each other,
                // and repeating one does nothing because FROM SELL_WASTE_ALL SELL_WASTE_DAY does
                // not contain FROM SELL_WASTE_DAY.
                ls_sql = System.Text.RegularExpressions.Regex.Replace(dw_report.is_sql, @"FROM SELL_WASTE_ALL SELL_WASTE_DAY", "FROM SELL_WASTE_DAY", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                is_tbname="sell_waste_day";
            }
            else
            {
                ls_sql = System.Text.RegularExpressions.Regex.Replace(dw_report.is_sql, @"FROM SELL_WASTE_DAY", "FROM SELL_WASTE_ALL SELL_WASTE_DAY", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                is_tbname = "sell_waste_all";
            }
            //设定dw_report查询语句
            dw_report.is_sql = ls_sql;
            DataWindowChildLoadInfo("local");
            //插入空白行
            dw_report.InsertRow(0);

            dw_report.SetRedrawOn();
        }
    }
}
