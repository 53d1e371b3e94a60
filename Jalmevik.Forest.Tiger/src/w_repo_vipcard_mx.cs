/*
 * Reports pick-up card consumption by reusing the daily sales-waste window while reading from the
 * all-history sales table. ue_initializtion swaps the table name in the inherited SQL and sets the
 * title. radio_CheckedChanged switches between a detail DataWindow and a per-commodity summary,
 * then repeats the table swap and sets the matching title after each switch.
 */
namespace Jalmevik.Forest.Tiger {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// w_repo_vipcard_mx 的摘要说明。
    /// </summary>
    internal class w_repo_vipcard_mx : w_sell_waste_day {
        public w_repo_vipcard_mx():base() {
        }
        /// <summary>
        /// 客户端初始化设置界面布局
        /// </summary>
        public override void SetFormLayout() {
            // The base SetFormLayout is not called here. The inherited label and QuickBox are
            // hidden, but QuickBox still anchors the new group's position.
            base.label1.Visible = false;
            base.QuickBox.Visible = false;
            GroupBox agb = this.CreateHRedioBox("明细,商品汇总", "明细", 10, "");
            this.panel1.Controls.Add(agb);
            agb.Location = new System.Drawing.Point(this.QuickBox.Right - 30, (this.panel1.Height - agb.Height) / 2);
            agb.Text = "查询方式";
        }
        /// <summary>
        /// 控件设置初始化方法
        /// </summary>
        public override void ue_initializtion() {
            base.ue_initializtion();
            #region dw_repo_vipcard_mx

            this.is_query_window = "dw_repo_vipcard_mx_query";
            // The FROM clause gets SELL_WASTE_DAY as an alias for SELL_WASTE_ALL, so references to
            // SELL_WASTE_DAY elsewhere in the inherited SQL still resolve.
            this.dw_report.is_sql = System.Text.RegularExpressions.Regex.Replace(this.dw_report.is_sql, @"FROM SELL_WASTE_DAY", @"FROM SELL_WASTE_ALL SELL_WASTE_DAY", System.Text.RegularExpressions.RegexOptions.IgnoreCase);//解决历史问题
            this.is_tbname = "sell_waste_all";
            this.dw_report.Modify("t_title.text='提货卡消费收银明细查询'");

            #endregion
        }
        /// <summary>
        /// 将界面上的状态改变至另外一个状态的报表界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void radio_CheckedChanged(object sender, EventArgs e) {
            string ls_value = string.Empty;
            string ls_dwobject = string.Empty;
            string ls_sql = string.Empty;
            // Unchecking a button raises this event too; only the newly checked button goes on.
            if(!(sender as RadioButton).Checked) return;
            try {
                this.dw_report.SetRedrawOff();
                ls_value = (sender as RadioButton).Text;
                switch(ls_value) {
                    case "明细":
                        ls_dwobject = "dw_sell_waste_day";
                        break;
                    case "商品汇总":
                        ls_dwobject = "dw_sell_waste_comm";
                        break;
                    default:
                        break;
                }
                // Reselecting the current mode returns early, and the finally block still turns
                // redraw back on.
                if(this.dw_report.DataWindowObject == ls_dwobject) return;
                this.dw_report.DataWindowObject = ls_dwobject;
                if(this != null) {
                    // The swap runs again after the object change so the newly loaded object's SQL
                    // also reads the all-history table.
                    this.dw_report.is_sql = System.Text.RegularExpressions.Regex.Replace(this.dw_report.is_sql, @"FROM SELL_WASTE_DAY", @"FROM SELL_WASTE_ALL SELL_WASTE_DAY", System.Text.RegularExpressions.RegexOptions.IgnoreCase);//解决历史问题
                    if(ls_value == "商品汇总") this.dw_report.Modify("t_title.text='提货卡消费商品汇总统计'");
                    else this.dw_report.Modify("t_title.text='提货卡消费收银明细查询'");
                }
                this.DataWindowChildLoadInfo("local");
                // A blank row is added after the child data is loaded.
                this.dw_report.InsertRow(0);
            } finally {
                this.dw_report.SetRedrawOn();
            }
        }
    }
}
