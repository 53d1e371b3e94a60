/*
 * Runs a daily commodity sales report with a business-mode filter and buttons that step the query
 * dates one day back or forward. The chosen filter is kept in isFilter so ue_retrieveend can apply
 * it again after each retrieve, which keeps the choice across re-queries. RightMenuClicked shifts
 * the start and end dates of the current query conditions and reruns ue_query with only those two
 * dates.
 */
namespace Jalmevik.Forest.Tiger {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// w_repo_wasttcomm 的摘要说明。
    /// </summary>
    internal class w_repo_wastecomm : w_basic_zgreport {
        /// <summary>
        /// Holds the current filter expression. An empty value means no filter, which is also what
        /// 全部 sets.
        /// </summary>
        public String isFilter = String.Empty;
        public w_repo_wastecomm():base() {
        }
        /// <summary>
        /// 客户端初始化设置界面布局
        /// </summary>
        public override void SetFormLayout() {
            base.SetFormLayout();
            base.QuickBox.Visible = false;
            base.label1.Visible = false;
            //添加商品范围
            System.Windows.Forms.GroupBox agb_fs = this.CreateHRedioBox("全部,自营,联营,租赁", "全部", 10, "");
            this.panel1.Controls.Add(agb_fs);
            // The range group sits 40 pixels from the left and is centred vertically. The button
            // panel follows 20 pixels to its right and 7 pixels lower.
            agb_fs.Location = new System.Drawing.Point(40, (this.panel1.Height - agb_fs.Height) / 2);
            agb_fs.Text = "商品范围";
            System.Windows.Forms.Panel pt_pan = this.CreateHButtonPanel("前一天,后一天", 5, 0);
            this.panel1.Controls.Add(pt_pan);
            pt_pan.Location = new System.Drawing.Point(agb_fs.Right + 20, (this.panel1.Height - agb_fs.Height) / 2 + 7);

        }
        /// <summary>
        /// 控件设置初始化方法
        /// </summary>
        public override void ue_initializtion() {
            base.ue_initializtion();
            //初始化
            this.DSTable = "commodity";
            this.is_query_window = "dw_sell_waste_day_query";
            this.dw_report.DataWindowObject = "dw_repo_wastercomm";
            this.DataWindowClearDate = "NO";
        }

        #region 添加方法
        /// <summary>
        /// 根据商品范围筛选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_valuef = string.Empty;
            string ls_filter = string.Empty; 
            // Only the newly checked button changes the filter; the unchecked one returns here.
            if (!(sender as RadioButton).Checked) return;
            ls_valuef = (sender as RadioButton).Text;
            switch (ls_valuef)
            {
                case "全部":
                    break;
                case "自营":
                    // 自营 covers four jyfs values, not only the one that matches its label.
                    ls_filter = String.Format("jyfs in ('经销','代销','自营','采购')"); 
                    break;
                case "联营":
                case "租赁":
                    // Both labels are used directly as the jyfs value, so 租赁 gives jyfs='租赁'.
                    ls_filter = String.Format("jyfs='{0}'", ls_valuef);
                    break;
                default:
                    break;
            }
            // For 全部 or any unknown label, ls_filter stays empty, so the filter set here clears
            // any earlier one.
            this.dw_report.SetRedrawOff();
            isFilter = ls_filter;
            this.dw_report.SetFilter(ls_filter);
            this.dw_report.Filter();
            this.dw_report.SetRedrawOn();
        }
       
        /// <summary>
        /// 查询后进行保持筛选条件
        /// </summary>
        /// <param name="zgpipe">zgpipe</param>
        /// <param name="as_currentid">当前界面调的模块编号</param>
        /// <param name="as_redraw">动态加載報表不刷新</param>
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES") {
            bool li_return = false;
            li_return = base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
           
            // If the base retrieve-end step fails, the filter is not applied again and false is
            // returned.
            if (!li_return) return li_return;
            this.dw_report.SetRedrawOff();
            this.dw_report.SetFilter(isFilter);
            this.dw_report.Filter();
            this.dw_report.SetRedrawOn();
          
            return li_return;
        }
        
        /// <summary>
        /// 日期查询前一天和后一天事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void RightMenuClicked(object sender, EventArgs e) {
            string ls_value = string.Empty;
            DateTime ld_value1, ld_value2;
            g.xdic lo_value = new g.xdic();
            // The sender may be a label string or the clicked button, so callers can pass "前一天"
            // directly.
            if(sender is string) {
                ls_value = sender as string;
            } else if(sender is System.Windows.Forms.Button) {
                ls_value = (sender as System.Windows.Forms.Button).Text;
            }
            // A missing date falls back to 1 January 1990, so stepping with no earlier query gives
            // 31 December 1989 or 2 January 1990.
            ld_value1 = this.jquery["startdate"] == null ? new DateTime(1990, 1, 1) : this.jquery.GetDateTime("startdate");
            ld_value2 = this.jquery["enddate"] == null ? new DateTime(1990, 1, 1) : this.jquery.GetDateTime("enddate");
            // Both ends move by the same day, so the range keeps its length: 5 to 7 March becomes
            // 4 to 6 March with 前一天. Any other text reruns the same dates.
            switch(ls_value) {
                case "前一天":
                    ld_value1 = ld_value1.AddDays(-1);
                    ld_value2 = ld_value2.AddDays(-1);
                    break;
                case "后一天":
                    ld_value1 = ld_value1.AddDays(1);
                    ld_value2 = ld_value2.AddDays(1);
                    break;
                default:
                    break;
            }
            lo_value["startdate"] = ld_value1;
            lo_value["enddate"] = ld_value2;         
            // Only the two dates are passed, and no other condition from jquery is carried into
            // this query.
            this.ue_query(lo_value, null, true); 
        }
        #endregion
    }
}
