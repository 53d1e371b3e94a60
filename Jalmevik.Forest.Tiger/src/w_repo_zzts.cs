/*
 * Reports commodity sales days and can write average daily sales back to commodity_data. The query
 * panel is hidden, the default dates run from three months back to yesterday, and a 保存到商品 entry is
 * placed first in the right-click menu. That entry builds one statement per qualifying report row
 * and runs them all in one transaction. Other entries go to the base handler.
 */
namespace Jalmevik.Forest.Tiger {
    using System;
    using System.Windows.Forms;
    using System.Text;

    /// <summary>
    /// w_repo_zzts 的摘要说明。
    /// </summary>
    internal class w_repo_zzts : w_basic_zgreport {
        public w_repo_zzts():base() {
        }

        /// <summary>
        /// 客户端初始化设置界面布局
        /// </summary>
        public override void SetFormLayout() {
            base.SetFormLayout();
            base.panel1.Visible = false;
            // With panel1 hidden, the report moves up near the top edge.
            base.dw_report.Top = 5;
        }
        /// <summary>
        /// 控件设置初始化方法
        /// </summary>
        public override void ue_initializtion() {
            base.ue_initializtion();
            this.DSTable = "commodity";
            this.is_query_window = "dw_repo_zzts_query";
            this.dw_report.DataWindowObject = "dw_repo_zzts";
        }

        protected override void SetOperatorMenu() {
            base.SetOperatorMenu();
            // The entry is prepended so it comes first in the right-click menu.
            this.dw_report.RightMenu = "保存到商品," + this.dw_report.RightMenu;
        }

        public override void ModifyDefaultQueryData(g.xdic qs) {
            // A date is defaulted only when the query window has that field and it is visible. On
            // 15 June, for example, the range is 15 March to 14 June. The base method is not
            // called, so no other defaults are set here.
            if(this.dw_query.DataWindowObjectExists("startdate") && this.dw_query.GetProperty("startdate.visible")=="1") qs["startdate"] = DateTime.Today.AddMonths(-3);
            if(this.dw_query.DataWindowObjectExists("enddate") && this.dw_query.GetProperty("enddate.visible")=="1") qs["enddate"] = DateTime.Today.AddDays(-1);
        }
        public override void RightMenuClicked(object sender, EventArgs e) {
            string ls_value = String.Empty, ls_sql = String.Empty;
            g.xdic data = new g.xdic();
            string ls_code = string.Empty;
            decimal ldec_amount = 0;
            int li_days = 0;
            StringBuilder sbuilder = new StringBuilder();
            string ls_organ = string.Empty;
            // With no report rows, every entry is ignored, including those the base handler would
            // take.
            if(this.dw_report.RowCount < 1) return;
            if(sender is System.Windows.Forms.Button) {
                ls_value = (sender as System.Windows.Forms.Button).Text;
            } else if(sender is string) {
                ls_value = sender as string;
            } else if(sender is System.Windows.Forms.ToolStripMenuItem) {
                ls_value = (sender as System.Windows.Forms.ToolStripMenuItem).Text;
            }
            switch(ls_value) {
                case "保存到商品":
                    u_infobox.setinfo("正在保存数据...");
                    try {
                        for(int i = 1; i <= this.dw_report.RowCount; i++) {
                            // Rows with a null code or amount are skipped here, so the null checks
                            // in the next two lines always take their else branch.
                            if(this.dw_report.IsItemNull(i, "code") || this.dw_report.IsItemNull(i, "amount")) continue;     
                            ls_code = this.dw_report.IsItemNull(i, "code")==true ? "" : this.dw_report.GetItemString(i, "code");
                            ldec_amount = this.dw_report.IsItemNull(i, "amount")==true ? 0 : this.dw_report.GetItemDecimal(i, "amount");
                            li_days = this.dw_report.IsItemNull(i, "sale_days") == true ? 0 : this.dw_report.GetItemInt32(i, "sale_days");
                            // Codes shorter than six characters, amounts of zero or less and
                            // sale_days of zero or less are also skipped.
                            if(ls_code.Length < 6 || ldec_amount <= 0) continue;
                            if(li_days <= 0) continue;
                            // One dictionary is reused for all rows, and every key is reassigned
                            // on each pass, so no value carries over between rows.
                            data["corpid"] = SYS.corpid;
                            // A null organ falls back to the login organ code.
                            data["organ"] = this.dw_report.IsItemNull(i, "organ") == true ?  SYS.organ_code : this.dw_report.GetItemString(i, "organ");
                            data["depart"] = this.dw_report.GetItemString(i, "depart");
                            data["code"] = ls_code;
                            data["amount"] = ldec_amount;
                            data["sum_cost"] = this.dw_report.GetItemDecimal(i, "sum_cost");
                            data["sum_price"] = this.dw_report.GetItemDecimal(i, "sum_price");
                            data["day_sale"] = li_days;
                            data["startdate"] = this.dw_report.GetItemString(i, "mindate");
                            data["enddate"] = this.dw_report.GetItemString(i, "maxdate");
                            data["date_dd"] = this.dw_report.IsItemNull(i, "date_dd") == true ? null : this.dw_report.GetItemString(i, "date_dd");
                            // Each qualifying row becomes one statement for commodity_data with
                            // the listed columns and the replace insert mode.
                            ls_sql = ForestJson.to_sql(data, "commodity_data", "insertfs=replace", "corpid,organ,depart,code,amount,sum_cost,sum_price,day_sale,startdate,enddate,date_dd", "", ";", 0);
                            sbuilder.AppendLine(ls_sql);
                        }
                        // A length over 10 checks that at least one statement was built; with
                        // none, nothing runs and no message appears.
                        if(sbuilder.Length > 10) {
                            // All statements run in one transaction. On failure the error is shown
                            // and the success message is skipped.
                            if(!this.zg.ExecuteSQLTransaction(sbuilder.ToString())) {
                                System.MsgBox.ShowError(zg.ErrorMessage);
                                return;
                            }
                            System.MsgBox.Show("日均销售保存成功!");
                        }
                    } catch (Exception ex) {
                        System.MsgBox.ShowError(ex.Message);
                    } finally {
                        // The info box is cleared even after the early return on failure or an
                        // exception.
                        u_infobox.setinfo("");
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
    }
}
