/*
 * Runs a category sales report that first fills the working table t_classsell and then runs the
 * normal report query. ue_query reads category codes and condition expressions from sys_class and
 * builds two insert statements per category. It splices them into an embedded SQL resource at its
 * "-- condition" marker and runs that before the base query. The mode in is_type goes out with the
 * default query data as cxfs and decides which columns radio_CheckedChanged hides; OnLoad applies
 * the starting mode.
 */
namespace Jalmevik.Forest.Tiger {
    using System;
    using System.Windows.Forms;
    using System.Text;
    using System.Collections.Generic;

    /// <summary>
    /// w_repo_zgsell 的摘要说明。
    /// </summary>
    internal class w_repo_zgsell : w_basic_zgreport {
        /// <summary>
        /// Holds the current query mode, one of the three radio labels, and starts at 汇总 like the
        /// radio group.
        /// </summary>
        public String is_type = "汇总";
        public w_repo_zgsell():base() {
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // Passing the mode as a string runs the handler without a RadioButton, so the default
            // mode's columns are hidden at load.
            this.radio_CheckedChanged(this.is_type, null);
        }
        /// <summary>
        /// 客户端初始化设置界面布局
        /// </summary>
        public override void SetFormLayout() {
            base.SetFormLayout();
            base.QuickBox.Visible = false;
            base.label1.Visible = false;
            GroupBox agb = this.CreateHRedioBox("汇总,商品汇总,明细", "汇总", 10, "");
            this.panel1.Controls.Add(agb);
            agb.Location = new System.Drawing.Point(60, (this.panel1.Height - agb.Height) / 2);
            agb.Text = "查询方式";
            return;
        }

        /// <summary>
        /// 控件设置初始化方法
        /// </summary>
        public override void ue_initializtion() {
            base.ue_initializtion();
            this.is_query_window = "dw_repo_classsell_query";
            this.dw_report.DataWindowObject = "dw_repo_zgsell";
            this.DataWindowClearDate = "NO";
        }
        public override void ModifyDefaultQueryData(g.xdic qs) {
            base.ModifyDefaultQueryData(qs);
            // Each query's default data carries the current mode under cxfs.
            qs["cxfs"] = this.is_type;
        }

        public override bool ue_query() {
            //先创建一个当天的统计数据表，保存当天的数据
            string sql0=string.Empty;
            string sql1 = string.Empty;
            StringBuilder sb = new StringBuilder();
            // The resource text receives the generated inserts at its marker. as_startdate and
            // as_enddate appear in the inserts as bare names, not formatted values, so they must
            // resolve inside that SQL.
            sql1=readres("Jalmevik.Forest.Tiger.SQL.MariaDB.db500001.Report","up_repo_classsell.sql");
            sql0 = "select code,option1_c from sys_class where class='CT' order by code";
            List<g.xdic> list = zg.GetSQLJSon(sql0) as List<g.xdic>;
            foreach (g.xdic row in list) {
                // option1_c is placed as raw SQL inside each case when. Each category's condition
                // therefore decides which sales lines count toward its amount and sum_price.
                sql0 = string.Format(@"insert into t_classsell(busdate,organ,class,code,amount,sum_price)
					select 
						date_format(sell_waste_all.selldate,'%Y-%m-%d'),
						sys_depart.organ,
						'{0}' as class,
						sell_waste_all.code,
						sum(case when {1} then sell_waste_all.amount else 0 end),
						sum(case when {1} then sell_waste_all.sum_sell else 0 end)
					from sell_waste_all,sys_depart
					where sell_waste_all.selldate>as_startdate
						and sell_waste_all.selldate<date_add(as_enddate,interval 1 day)
						and sell_waste_all.type in ('单品销售','退货','更正','赠送')
						and sell_waste_all.depart=sys_depart.code
					group by 
						date_format(sell_waste_all.selldate,'%Y-%m-%d'),
						sys_depart.organ,
						sell_waste_all.code;", row.GetString("code"), row.GetString("option1_c"));
                sb.AppendLine(sql0);
                sb.AppendLine("");
                // The second insert counts 付款 rows that meet the same condition per day and organ,
                // and fills num.
                sql0 = string.Format(@"insert into t_classsell(busdate,organ,class,num)
					select 
						date_format(sell_waste_all.selldate,'%Y-%m-%d'),
						sys_depart.organ,
						'{0}' as class,
						sum(case when {1} then 1 else 0 end)
					from sell_waste_all,sys_depart
					where sell_waste_all.selldate>as_startdate
						and sell_waste_all.selldate<date_add(as_enddate,interval 1 day)
						and sell_waste_all.type in ('付款')
						and sell_waste_all.depart=sys_depart.code
					group by 
						date_format(sell_waste_all.selldate,'%Y-%m-%d'),
						sys_depart.organ;", row.GetString("code"), row.GetString("option1_c"));
                sb.AppendLine(sql0);
                sb.AppendLine("");
            }
            // If the marker is missing, Replace leaves the SQL unchanged and none of the generated
            // inserts run.
            sql1 = sql1.Replace("-- condition",sb.ToString());       
            zg.ExecuteSQL(sql1);
            // The normal report query runs only after the working table has been filled.
            return base.ue_query();
        }
        public override void radio_CheckedChanged(object sender, EventArgs e) {
            string ls_valuef=string.Empty;
            string ls_dwobject=string.Empty;
            string ls_column=string.Empty;
            string[] cols = null;
            if(sender is string) {
                ls_valuef = sender as string;
            } else {
                if(!(sender as RadioButton).Checked) return;
                ls_valuef = (sender as RadioButton).Text;
            }
            this.dw_report.SetRedrawOff();
            ls_dwobject = this.dw_report.DataWindowObject;
            // Clearing and reassigning the same object reloads it, which restores columns hidden
            // by an earlier mode before the new ones are hidden.
            this.dw_report.DataWindowObject = "";
            this.dw_report.DataWindowObject = ls_dwobject;
            this.dw_report.Reset();
            this.is_type = ls_valuef;
            switch(ls_valuef) {
                case "商品汇总":
                    // Leading or trailing commas produce empty entries, which the loop below
                    // skips.
                    ls_column = "busdate,num,";
                    break;
                case "明细":
                    ls_column = "num";
                    break;
                case "汇总":
                    ls_column = ",busdate,code,name,spec,unit,costprice,price,";                    
                    break;
                default:
                    break;
            }
            if(ls_column != string.Empty) {
                cols = ls_column.Split(new char[]{','});
                foreach(string col in cols) {
                    if(col == string.Empty) continue;
                    // Columns missing from the current object are skipped and Modify exceptions
                    // are swallowed, so one bad column does not stop the rest from being hidden.
                    if(this.dw_report.DataWindowColumnExists(col)) {
                        try {
                            this.dw_report.Modify(col+".visible=0");
                        } catch {}
                    }
                }                
            }
            this.DataWindowChildLoadInfo("local");
            this.dw_report.SetRedrawOn();            
        }
    }
}
