/*
 * Builds a per-class sales report. Before each query, ue_query fills t_classsell by running a SQL
 * resource script into which it writes two insert statements for each "CT" class in sys_class. The
 * mode in is_type is chosen by a three-option radio group and sent as "cxfs" in the default query
 * data. radio_CheckedChanged uses the mode to decide which columns to hide after reloading the
 * report, and OnLoad applies the starting mode by calling that handler with the mode string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger // w_repo_classsell
{
    class w_repo_classsell : w_basic_zgreport
    {
        /// <summary>
        /// Starts as "汇总", the radio group's default, so the first query and the columns hidden at
        /// load agree.
        /// </summary>
        public string is_type = "汇总";

        public w_repo_classsell()
            : base()
        {
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Passing the mode as a string runs the handler without any radio button event.
            radio_CheckedChanged(is_type, null);
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            GroupBox box1 = CreateHRedioBox("汇总,商品汇总,明细", "汇总", 10, "");
            panel1.Controls.Add(box1);
            box1.Location = new Point(60, (panel1.Height - box1.Height) / 2);
            box1.Text = "查询方式";
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_query_window = "dw_repo_classsell_query";
            dw_report.DataWindowObject = "dw_repo_classsell";
            DataWindowClearDate = "NO";
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            qs["cxfs"] = is_type;
        }

        public override bool ue_query()
        {
            string ls_sql = "";
            string ls_res = "";
            StringBuilder insqltext = new StringBuilder();
            ls_res = readres("Jalmevik.Forest.Tiger.SQL.MariaDB.db500001.Report", "up_repo_classsell.sql");
            ls_sql = "select code,option1_c from sys_class where class='CT' order by code";
            // Each class row supplies code, written into the class column, and option1_c, pasted
            // unquoted as the condition of each case when. option1_c must therefore be a valid SQL
            // boolean expression over sell_waste_all.
            List<xdic> clslist = zg.GetSQLJSon(ls_sql) as List<xdic>;
            foreach (xdic item in clslist)
            {
                // as_startdate and as_enddate are not substituted here; they stay as written in
                // the text placed into the script.
                ls_sql = @"insert into t_classsell(busdate,organ,class,code,amount,sum_price)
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
						sell_waste_all.code;";
                // In the first insert, rows of the four sale types that match the condition add
                // their amount and sum_sell per day, organ and commodity; rows that do not match
                // add 0.
                ls_sql = string.Format(ls_sql, item.GetString("code"), item.GetString("option1_c"));
                insqltext.AppendLine(ls_sql);
                insqltext.AppendLine("");

                ls_sql = @"insert into t_classsell(busdate,organ,class,num)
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
						sys_depart.organ;";
                // The second insert counts the "付款" rows that match the condition, per day and
                // organ, into num. Two classes build four inserts; with no classes the placeholder
                // is replaced by an empty string.
                ls_sql = string.Format(ls_sql, item.GetString("code"), item.GetString("option1_c"));
                insqltext.AppendLine(ls_sql);
                insqltext.AppendLine("");
            }

            // The completed script fills t_classsell before the normal query runs.
            ls_res = ls_res.Replace("-- condition", insqltext.ToString());
            zg.ExecuteSQL(ls_res);
            return base.ue_query();
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string as_radio = string.Empty;
            string ls_dw = string.Empty;
            string ls_dw1 = string.Empty;
            string[] arrobj = null;

            if (sender is string)
            {
                as_radio = sender as string;
            }
            else
            {
                // Here the mode comes from the button's Text, not its Tag.
                if (!(sender as RadioButton).Checked) return;
                as_radio = (sender as RadioButton).Text;
            }
            dw_report.SetRedrawOff();
            ls_dw = dw_report.DataWindowObject;
            dw_report.DataWindowObject = "";
            dw_report.DataWindowObject = ls_dw;
            // The reload and Reset clear the rows and undo the columns hidden for the previous
            // mode.
            dw_report.Reset();
            is_type = as_radio;
            switch (as_radio)
            {
                case "商品汇总":
                    ls_dw1 = "busdate,num,";
                    break;
                case "明细":
                    ls_dw1 = "num";
                    break;
                case "汇总":
                    // Leading and trailing commas leave empty entries after Split, which the loop
                    // skips. For example, "商品汇总" hides only busdate and num.
                    ls_dw1 = ",busdate,code,name,spec,unit,costprice,price,";
                    break;
            }
            if (ls_dw1 != string.Empty)
            {
                arrobj = ls_dw1.Split(',');
                foreach (string x in arrobj)
                {
                    if (x == string.Empty) { continue; };
                    // Columns missing from the object are skipped, and a failing Modify is ignored
                    // so the remaining columns still get hidden.
                    if (dw_report.DataWindowColumnExists(x))
                    {
                        try
                        {
                            dw_report.Modify(x + ".visible=0");
                        }
                        catch
                        {
                        }
                    }
                }
            }
            DataWindowChildLoadInfo("local");
            dw_report.SetRedrawOn();
        }
    }
}
