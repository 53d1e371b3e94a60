/*
 * Non-moving goods report over the commodity table. The constructor sets the right-click menu and
 * the window config, with ReportDays defaulting to 90 and jyfs to 经销,代销. The query data loses its
 * start date, and each successful refresh makes the report editable. The 数据刷新 button calls a
 * stored procedure and then asks the user to query again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;


using g;


namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Non-moving goods; the default number of days without sales is 90.
    /// </summary>
    class w_repo_spbdx : w_basic_zgreport
    {
        /// <summary>
        /// 商品不动销
        /// </summary>
        public w_repo_spbdx()
        {
            // Menu items not handled in RightMenuClicked, where only 数据刷新 is handled, go to
            // base.RightMenuClicked.
            dw_report.RightMenu = "复制,查找,-,升序,降序,-,删除,导出,-,查看资料,显示库存,商品台帐,-,商品撤柜,商品清退";

            (appconfig[ClassName] as xdic)["ApplicationConfig"] = new List<xdic>{
                                                                                    new xdic{{"code","ReportDays"},{"title","默认不动销天数"},{"type","number"},{"value","90"},{"default","90"}},
                                                                                    new xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""}}
             };

            (appconfig[ClassName] as xdic)["jyfs"] = "经销,代销";


        }



        public override void SetFormLayout()
        {
            base.SetFormLayout();
            label1.Visible = false;
            QuickBox.Visible = false;

            Panel suerbtn = CreateHButtonPanel("数据刷新",5,70);

            panel1.Controls.Add(suerbtn);
            // Placed 25 units from the left and vertically centred in panel1, then shifted down 8.
            suerbtn.Location = new Point(25,(panel1.Height-suerbtn.Height)/2 + 8);
            panel1.Width += 2000;
              }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_repo_spbdx_query";
            dw_report.DataWindowObject = "dw_repo_spbdx";


        }

        /// <summary>
        /// The start date is dropped, so no start-date condition is sent with the query.
        /// </summary>
        public override xdic GetQueryData(xdic qs, string QueryWindow = "")
        {
            qs = base.GetQueryData(qs, QueryWindow);
            // Apart from startdate, the base query data is kept as it is.
            qs.Remove("startdate");
            return qs;

        }

        public override bool ue_refresh()
        {

            // A failed base refresh returns false and leaves the ReadOnly setting untouched.
            if (!base.ue_refresh()) return false;

            // Redraw is turned off around the Modify so the change is drawn once.
            dw_report.SetRedrawOff();
            // Makes the report editable after each refresh.
            dw_report.Modify("DataWindow.ReadOnly='no'");
            dw_report.SetRedrawOn();



            return true;

        }

        public override void RightMenuClicked( object sender, EventArgs e)
        {

            String ls_item = "";
            string sql = string.Empty;

            DateTime startdate = DateTime.Today;
            DateTime enddate = DateTime.Today;
            string sOrgan = string.Empty;

            // Item names may come in as plain strings or from button text.
            if (sender is string )
            { ls_item = sender as string; }
            else
            if (sender is Button )
            { ls_item = (sender as Button).Text; }

            switch (ls_item)
            {
                case "数据刷新":
                    // This message is replaced at once by the next one, before the SQL runs.
                    u_infobox.setinfo("正在生成数据...");
                    try
                    {

                        u_infobox.setinfo("正在刷新数据...");
                        // Rebuilds the commodity data for this company and organ on the server;
                        // the user must query again to see it.
                        sql = string.Format("call up_set_commodity_data ('{0}','{1}','system',null,null);", SYS.corpid, SYS.organ_code);
                        // On failure the error is shown and the method returns; the finally block
                        // clears the info box again in that case and also if the call throws.
                        if (!zg.ExecuteSQL(sql))
                        {
                            MsgBox.ShowError(zg.ErrorMessage);
                            u_infobox.setinfo("");
                            return;
                        }
                        u_infobox.setinfo("");
                        // Shown only after a successful call.
                        MsgBox.Show("数据刷新成功,请重新查询!");

                    }
                    finally
                    {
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
