/*
 * Runs a promotion report over commodity promotions. Every operator query is limited to two
 * membership-card discount bill types, and the default load shows only promotions whose end date
 * is today or later. SetFormLayout adds a query-mode radio group after the base layout.
 * ue_initializtion points the report at its own DataWindow and adds a stop menu entry.
 */
namespace Jalmevik.Forest.Tiger {
    using System.Windows.Forms;

    /// <summary>
    /// w_repo_vipagio 的摘要说明。
    /// </summary>
    internal class w_repo_vipagio : w_repo_tjxx {
        public w_repo_vipagio():base() {
        }

        public override void SetFormLayout() {
            base.SetFormLayout();
            GroupBox agb = this.CreateHRedioBox("待处理,正在执行,今日开始,今日结束,明日开始,明日结束,全部特价", "正在执行", 6, "");
            this.panel1.Controls.Add(agb);
            // The group sits 20 pixels right of QuickBox and is centred vertically in panel1.
            agb.Location = new System.Drawing.Point(this.QuickBox.Right + 20, (this.panel1.Height - agb.Height) / 2);
            agb.Text = "查询方式";
            return;
        }
        public override void ue_initializtion() {
            base.ue_initializtion();
            this.DSTable = "commodity";
            this.is_query_window = "dw_repo_tjxx_query";
            this.dw_report.DataWindowObject = "dw_repo_vipagio";
            // The leading and trailing commas keep m_stop delimited from the entries already in
            // the list.
            this.is_MenuItems = this.is_MenuItems + ",m_stop,";
            return;
        }
        public override void LoadDataWindowData(object obj1) {
            string lreturn = string.Empty;
            // The filter compares against today's date as yyyy-mm-dd with >=, so a promotion that
            // ends today is still listed.
            lreturn = string.Format(" and enddate>=date_format(now(),'%Y-%m-%d') ", SYS.organ_code);
            this.ue_query(lreturn, null, true);
            return;
        }
        public override string AddOperatorPurCondition(string as_sql, string as_operator) {
            string lreturn = string.Empty;
            string ls_sql = string.Empty;
            ls_sql = string.Format(" and pop_info.bill_type in ('会员卡类折扣促销','刷卡优惠促销') ");
            lreturn = base_function.gf_add_where(as_sql, ls_sql);
            return lreturn;
        }
    }
}
