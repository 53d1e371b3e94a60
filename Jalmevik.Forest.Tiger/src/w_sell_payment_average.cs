/*
 * Runs payment-method apportioning for selected days of sales. dw_4 holds the query conditions and
 * dw_report lists the rows to tick. OnLoad restores the last saved conditions, or defaults to the
 * eight days ending yesterday. "检索数据" sends dw_4's first row to ue_query. "付款方式分摊" calls
 * up_sell_payment_average for each ticked detail row and then re-runs retrieval by calling
 * RightMenuClicked with a string sender. ue_open_query copies the query dialog's result back into
 * dw_4.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Speech.Synthesis; //语音,使用SpeechLib;

using Sybase.DataWindow;

using Jalmevik;
using static Jalmevik.Forest.Tiger.Program;

namespace Jalmevik.Forest.Tiger
{
    internal class w_sell_payment_average : w_basic_zgreport
    {
        #region 构架函数
        public w_sell_payment_average()
        {
             
        } 
        #endregion
        /// <summary>
        /// Hides the split container and docks panel1 at the top. dw_4 is placed inside panel1,
        /// with the buttons 40 pixels to its right. The 144 height is then replaced: with panel1 at
        /// the top edge, dw_4's bottom of 5+56=61 plus 5 gives 66. dw_report is moved under the
        /// resized panel.
        /// </summary>
        public override void SetFormLayout()
        {
            this.splitContainer1.Visible = false;

            //查询条件 
            this.panel1.Parent = this; 
            this.panel1.Height = 144;  
            this.panel1.Dock = DockStyle.Top;
            this.dw_report.Width = 300;
            this.dw_report.Height = 500;
            this.dw_report.Location = new Point(10, this.panel1.Bottom);
            this.dw_report.ScrollBars = DataWindowScrollBars.Both;
            this.dw_report.Visible = true;
            this.label1.Visible = false;
            this.label1.Width = 0;
            this.label1.Left = 0;
            this.QuickBox.Visible = false;

            //条件框
            this.dw_4.Parent = this.panel1;
            this.dw_4.Visible = true;
            dw_4.BringToFront();
            this.dw_4.Left = 4;
            this.dw_4.Top = 5;
            this.dw_4.Width = 370;
            this.dw_4.Height = 56;
            this.dw_4.BorderStyle = DataWindowBorderStyle.FixedSingle;
            Panel panelButton = CreateHButtonPanel("检索数据,全选,付款方式分摊", 10, 0);
            this.panel1.Controls.Add(panelButton);
            panelButton.Left = this.dw_4.Right + 40;
            panelButton.Top = 10;

            panel1.Height = this.dw_4.Bottom + 5 - panel1.Top;
            dw_report.Location = new Point(10, this.panel1.Bottom);
        }

        public override void ue_initializtion()
        {
            // After the base initialisation, dw_report's object is cleared and then set.
            // is_query_window names the condition DataWindow and also forms part of the key OnLoad
            // uses to find saved conditions.
            base.ue_initializtion();
            this.dw_report.DataWindowObject = ""; 
            this.dw_4.LibraryList = is_LibraryList;
            this.dw_4.DataWindowObject = "dw_sell_payment_average_query";
            is_query_window = "dw_sell_payment_average_query";
            this.dw_report.DataWindowObject = "dw_sell_payment_average";
            DataWindowClearDate = "NO";
        }
        protected override void OnLoad(EventArgs e)
        {
            string queryname = string.Empty;
            string queryform = string.Empty;
            base.OnLoad(e);
            this.dw_4.Visible = true;
            this.dw_4.BringToFront();
            // Redraw stays off while dw_4 is reset and refilled, so the intermediate states are
            // not painted.
            this.dw_4.SetRedrawOff();
            this.dw_4.Reset();
            // Saved conditions are looked up under "WindowName;dw_sell_payment_average_query".
            // When a JSON string is found, it replaces dw_4's rows.
            queryname =this.WindowName + ";" + this.is_query_window;
            queryform = ForestJson.GetItemString(this.QueryInfo, queryname);
            if(queryform!=string.Empty)
            {
                this.dw_4.Reset();
                this.dw_4.ImportString(queryform, FileSaveAsType.JSON);
            }
            // When nothing was restored, a single row is added with dates from today minus 8 to
            // today minus 1: eight days ending yesterday.
            if(this.dw_4.RowCount==0)
            {
                this.dw_4.InsertRow(0);
                this.dw_4.SetItemDateTime(1, "startdate", DateTime.Today.AddDays(-8));
                this.dw_4.SetItemDateTime(1, "enddate", DateTime.Today.AddDays(-1));
            }
            dw_4.Modify("DataWindow.Readonly='no'");
            dw_4.SetRedrawOn();
            this.RemoveObjectList += ",dw_4,";
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        public override bool ue_refresh()
        {
            // After the base refresh, both DataWindows are made editable again. The method returns
            // true whatever the base call returned.
            base.ue_refresh();
            this.dw_4.SetRedrawOff();
            this.dw_4.Modify("DataWindow.Readonly='no'");
            this.dw_4.SetRedrawOn();

            this.dw_report.SetRedrawOff();
            this.dw_report.Modify("DataWindow.Readonly='no'");
            this.dw_report.SetRedrawOn();
            return true;
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string item = string.Empty;
            string op = string.Empty;
            string ls_organ = string.Empty;
            string sql = string.Empty;
            DateTime busdate;
            DateTime ld_busdate=new DateTime(1999,1,1);
            string organ;
            double ll_choosed = 0;
            string fault;
            Button o = null;
            g.xdic field = null;
            op = this.op_name;
            ls_organ = SYS.organ_code;

            // Commands come from a button's Text (not its Tag) or from a plain string. The string
            // form lets the apportion step re-trigger retrieval without a button.
            if (sender is Button)
            {
                o = sender as Button;
                item = o.Text;
            }
            else if (sender is string)
            {
                item = sender as string;
            }
            switch (item)
            {
                case "检索数据":
                    // AcceptText commits any pending edit in dw_4. If it fails, or there are no
                    // condition rows, nothing is retrieved.
                    if (!this.dw_4.AcceptText()) return; 
                    if (this.dw_4.RowCount <= 0) return;
                    // Only the first exported row is passed to ue_query as the query.
                    List<g.xdic> json = dw_4.ExportJson(1, dw_4.RowCount, "", "");
                    if (json != null && json.Count > 0)
                    {
                        field = json[0];
                        ue_query(field);
                    } 
                    break;
                case "付款方式分摊":
                    // Asks for confirmation first. Any answer other than Yes leaves without
                    // changes.
                    if (System.Windows.Forms.MessageBox.Show("付款方式可能执行很长时间,建议营业结束后执行本项操作,是否继续?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return;
                    try
                    {
                        // Makes one procedure call per ticked row that has a date and an organ;
                        // organ group rows without an organ are skipped. The first failure shows
                        // the error and returns, so rows already done stay apportioned and the
                        // success message and re-retrieval are skipped. The finally block still
                        // clears the progress text.
                        for (int i = 1; i <= dw_report.RowCount; i++) //先处理有没有录入的数据
                        {
                            ll_choosed = dw_report.IsItemNull(i, "ifchoosed") ? 0 : dw_report.GetItemDouble(i, "ifchoosed");
                            if (ll_choosed == 0) continue;  //未选择
                            if (dw_report.IsItemNull(i, "busdate")) continue;
                            busdate = dw_report.GetItemDateTime(i, "busdate");
                            organ = dw_report.IsItemNull(i, "organ") ? string.Empty : dw_report.GetItemString(i, "organ");
                            if (organ == string.Empty) continue; //不是明细行
                            // The row's date is passed as both start and end, so each call covers
                            // a single day for a single organ.
                            sql = string.Format("execute up_sell_payment_average '{0}','{1}','{1}','{2}','',''", SYS.corpid, busdate.ToString("yyyy-MM-dd"),organ);
                            fault = string.Format("正在分摊{0}收银数据......", busdate.ToString("yyyy-MM-dd"));
                            u_infobox.setinfo(fault);
                            if (!zg.ExecuteProc(sql))
                            {
                                MsgBox.ShowError(zg.ErrorMessage);
                                return;
                            }
                            ld_busdate = busdate;
                        }
                        MsgBox.Show("付款方式分摊成功!");
                        RightMenuClicked("检索数据", null);
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                    }
                    break;
                // The caption toggles between "全选" and "全否", and every row gets 1 or 0 to match. A
                // string sender has no button to relabel, so it returns before any row changes.
                case "全选":
                case "全否": //  所有的全选和全否处理
                    ll_choosed = item == "全选" ? 1 : 0;
                    if (o == null) return; //来自于程序调用...
                    o.Text = item == "全选" ? "全否" : "全选";
                    for (int i = 1; i <= dw_report.RowCount; i++)
                        dw_report.SetItemDouble(i, "ifchoosed", ll_choosed);
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        public override g.xdic ue_open_query(string as_query_window, string as_filter = "", object as_data = null)
        {
            string querydata = string.Empty;
            g.xdic returnjson = null;
            // A non-null result from the base query dialog replaces dw_4's contents, so the
            // visible conditions match the query that was chosen. The result is returned
            // unchanged.
            returnjson = base.ue_open_query(as_query_window, as_filter, as_data);
            if (returnjson != null)
            {
                this.dw_4.Reset();
                this.dw_4.ImportJson(returnjson);
            }
            return returnjson;
        }
    }
}
