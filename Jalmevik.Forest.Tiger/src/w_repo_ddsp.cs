/*
 * Builds a commodity report that a radio group filters on the client: either only rows whose
 * date_dd is set, or all rows. A refresh button rebuilds the server-side data through a stored
 * procedure. is_Filter carries the radio choice, and GetQueryResult applies it again after each
 * retrieval so a new query keeps the current view. The refresh does not reload the report; instead
 * it tells the user to query again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using Jalmevik.Forest;





namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    ///w_repo_ddsp 的摘要说明
    /// </summary>
    internal class w_repo_ddsp : w_basic_zgreport
    {
        /// <summary>
        /// By default only rows with a date_dd value are kept, which matches the default "断档商品"
        /// button.
        /// </summary>
        public string is_Filter = "(not isnull(date_dd))";


        public w_repo_ddsp()
        {

        }

        /// <summary>
        /// 对当前窗口的布局设置
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            GroupBox gbox = CreateHRedioBox("全部,断档商品", "断档商品", 10, "");
            this.panel1.Controls.Add(gbox);
            gbox.Location = new System.Drawing.Point(this.QuickBox.Right + 20, (this.panel1.Height - gbox.Height) / 2);
            gbox.Text = "查询方式";

            
            // The button text doubles as the command name that RightMenuClicked switches on.
            Panel pan = CreateHButtonPanel("数据刷新", 5, 70);
            this.panel1.Controls.Add(pan);
            pan.Location = new System.Drawing.Point(gbox.Right + 25, (this.panel1.Height - pan.Height) / 2 + 8);

            // Widens the toolbar panel by 2000 pixels after its controls are placed.
            this.panel1.Width += 2000;

        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";  //数据表名

            is_query_window = "dw_repo_ddsp_query";
            this.dw_report.DataWindowObject = "dw_repo_ddsp";
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_type = string.Empty;



            if (!(sender as RadioButton).Checked) return;
            dw_report.SetRedrawOff();
            ls_type = (sender as RadioButton).Tag.ToString();

            switch (ls_type)
            {
                case "断档商品":
                    is_Filter = "(not isnull(date_dd))";
                    break;
                case "全部":
                    // An empty filter shows all retrieved rows.
                    is_Filter = "";
                    break;
            }

            dw_report.SetFilter(is_Filter);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }

        public override bool GetQueryResult(Jalmevik.Forest.IForestConnection zg1, object qs, string as_curentid = "")
        {


            bool ab = false;

            ab = base.GetQueryResult(zg1, qs, as_curentid);
            if (!ab) return false;
            // With the "全部" choice the filter is empty, so it is not applied again here.
            if (is_Filter != string.Empty)
            {
                dw_report.SetRedrawOff();
                dw_report.SetFilter(is_Filter);
                dw_report.Filter();
                dw_report.SetRedrawOn();
            }

            return ab;
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string as_button = string.Empty;


            string ls_sql = string.Empty;

            // Accepts either the command text as a string or the clicked button, whose Text is the
            // command. Any other sender leaves the text empty, and the call goes to the base
            // handler.
            if (sender is string)
            {
                as_button = sender as string;
            }
            else if (sender is Button)
            {
                as_button = (sender as Button).Text;
            }

            switch (as_button)
            {
                case "数据刷新":
                    u_infobox.setinfo("正在生成数据...");

                    try
                    {
                                             
                         u_infobox.setinfo("正在刷新数据...");

                        // Runs the procedure for the current company and organisation, passing the
                        // fixed 'system' argument.
                        ls_sql = string.Format("call up_set_commodity_data ('{0}','{1}','system',null,null);", SYS.corpid, SYS.organ_code);

                        // On failure the error is shown and the method returns; the finally block
                        // still clears the info box.
                        if (!zg.ExecuteSQL(ls_sql))
                        {
                            System.MsgBox.ShowError(zg.ErrorMessage);
                            u_infobox.setinfo("");
                            return;
                        }

                        u_infobox.setinfo("");



                        System.MsgBox.Show("数据刷新成功,请重新查询!");


                    }
                    finally
                    {
                        // Clears the status text on every exit, including an exception thrown from
                        // ExecuteSQL.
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
