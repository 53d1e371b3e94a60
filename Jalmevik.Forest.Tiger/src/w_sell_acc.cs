/*
 * Lists daily sales per organ and department in dw_report so the user can tick rows and post them
 * to the accounts. The constructor registers the window's editable application parameters.
 * ue_initializtion adds a filter hiding departments disabled for this operator before the
 * "dw_sell_acc" DataWindow is loaded. Ticking an organ group row copies the value to the later
 * detail rows of the same date and organ. The "汇总登帐" button groups ticked detail rows by date and
 * organ, logs the operation on a background thread, runs the return and sales procedures for each
 * group, refreshes commodity statistics and then requeries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Speech.Synthesis; //语音,使用SpeechLib;

using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

using Jalmevik;
using static Jalmevik.Forest.Tiger.Program;

namespace Jalmevik.Forest.Tiger
{
    internal class w_sell_acc : w_basic_reedit
    {
        /// <summary>
        /// Sets the menu and stores the parameter descriptors under this class's appconfig entry as
        /// "ApplicationConfig". The entry for ClassName must already be a g.xdic; otherwise the
        /// as-cast yields null and the indexer assignment throws.
        /// </summary>
        public w_sell_acc()
        { 
            this.is_MenuItems = "m_tree,m_print,m_close";
            #region 应用参数配置  
            List<g.xdic> jo = new List<g.xdic>();
            // Each descriptor is listed as key, value pairs. A listbox or checkbox "value" holds
            // '/'-terminated entries of display text, a tab and the stored value, as the YES and
            // NO checkbox entries show. "default" must match one of the stored values.
            jo.Add(new g.xdic("code", "COST_FS", "title", "库存抵扣方式", "type", "listbox", "value",
                "先进先出\t先进先出/特价销售特供价优先\t特价销售特供价优先/"
                + "特价销售,低价先出\t特价销售,低价先出/低价先出\t低价先出/"
                , "default", "先进先出", "tips", "销售库存抵扣方式"));
            jo.Add(new g.xdic("code", "COSTPRICE_FS", "title", "负库存进价取值", "type", "listbox", "value",
                "资料进价\t资料进价/最后一次进货价\t最后一次进货价/"
                , "default", "资料进价", "tips", "负库存销售时,进价取值方式"));
            jo.Add(new g.xdic("code", "SELL_ACC", "title", "自动登帐", "type", "checkbox", "text",
                "系统自动登帐", "value", "系统自动登帐\tYES/系统自动登帐\tNO", "default", "NO", "tips", ""));
            jo.Add(new g.xdic("code", "ACC_TIME", "title", "自动登帐时间", "type", "text", "value",
                "23:30:00", "default", "23:30:00", "tips", "如果未自动登帐,检查是否有盘点扎帐!"));
            jo.Add(new g.xdic("code", "UP_WASTE", "title", "上传营业中流水", "type", "checkbox", "text",
                "上传营业中收银流水", "value", "上传营业中收银流水\tYES/上传营业中收银流水\tNO", "default", "NO", "tips", ""));
            jo.Add(new g.xdic("code", "COSTADJUST_XY", "title", "成本调整控制", "type", "checkbox", "text",
                "成本调整单未审核不允许登帐", "value", "成本调整单未审核不允许登帐\tYES/成本调整单未审核不允许登帐\tNO", "default", "NO", "tips", ""));
            jo.Add(new g.xdic("code", "SELLADJUST_MR", "title", "每日生成销售冲差", "type", "checkbox", "text",
                "每日生成销售冲差", "value", "每日生成销售冲差\tYES/每日生成销售冲差\tNO", "default", "NO", "tips", ""));
            jo.Add(new g.xdic("code", "remark", "title", "备注", "type", "text", "value", "", "default", ""));
            (this.appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = jo;
            #endregion
        }

        /// <summary>
        /// Shows panel1 and places dw_report 2 pixels below it, so the report starts under the
        /// button bar. The quick search box and label1 are hidden.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = true;
            this.dw_report.Location = new Point(10, this.panel1.Bottom + 2);
            this.QuickBox.Visible = false;
            this.label1.Visible = false;

            //增加按钮
            Panel panelButton = CreateHButtonPanel("汇总登帐,全选,取消", 5, 0);
            // The button panel is a child of panel1, so its location (200,5) is relative to
            // panel1. BringToFront keeps it above panel1's other controls.
            this.panel1.Controls.Add(panelButton);
            panelButton.BringToFront();
            panelButton.Location = new Point(200, 5);
        }

        //截面初始化
        public override void ue_initializtion()
        {
            // The filter is set before the base initialisation runs. It drops any row whose depart
            // appears in operator_pur as a disabled department for this module, operator and
            // organ.
            this.is_sql_where = string.Format(" and sell_waste_day.depart not in (select subapp_id from operator_pur where operator_pur.appname='{0}' and operator_pur.operator='{1}' and operator_pur.organ='{2}' and operator_pur.type='部门' and operator_pur.state='禁用') ", NoName.ModuleFileName, this.op_code, SYS.organ_code);
            
            base.ue_initializtion();
            dw_report.DataWindowObject = "dw_sell_acc";
        }

        //设置控件风格
        public override void SetControlStyle(object obj, string as_redraw = "YES")
        {
            base.SetControlStyle(obj, as_redraw);
            // The focus indicator is turned off, so the current row is not marked in the report.
            dw_report.SetRowFocusIndicator(RowFocusIndicator.NoIndicator); //不显示焦点
        }

        #region 数据窗口列被修改触发事件
        /// <summary>
        /// Only edits on organ group rows spread to other rows. For example, if row 3 is the group
        /// row for date D and organ "01" and the user types 1, every later row with date D, organ
        /// "01" and ifchoosed other than 1 is set to 1. Edits on detail rows return before any
        /// search.
        /// </summary>
        public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_cola = string.Empty;
            Int32 ll_1 = 0;
            DateTime ld_busdate = new DateTime(1999, 1, 1);
            int ll_find = 0;
            string ls_find = string.Empty;
            string organ = string.Empty;
            int row = 0;

            //行号是否合法
            if (e.RowNumber <= 0) return;
            if (e.RowNumber > dw_report.RowCount) return;

            //处理选择列
            ls_cola = dw_report.IsItemNull(e.RowNumber, "type") ? string.Empty : dw_report.GetItemString(e.RowNumber, "type");
            if (ls_cola != "organ") return;
            // A null busdate becomes the 1999-01-01 placeholder, so the date() expression below
            // still has a valid literal.
            ld_busdate = dw_report.IsItemNull(e.RowNumber, "busdate") ? new DateTime(1999, 1, 1) : dw_report.GetItemDateTime(e.RowNumber, "busdate");
            organ = dw_report.IsItemNull(e.RowNumber, "organ") ? string.Empty : dw_report.GetItemString(e.RowNumber, "organ");
            // e.Data holds the new ifchoosed value as text; an empty or non-numeric value is
            // rejected.
            if (!int.TryParse(e.Data, out ll_1))
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            // The placeholders are used out of order: {0} is the date, {2} the organ and {1} the
            // new value. Matching on ifchoosed<>value keeps rows that already hold the value out
            // of the search.
            ls_find = string.Format("busdate=date('{0}') and organ='{2}' and ifchoosed<>{1}", ld_busdate.ToString("yyyy-MM-dd"), ll_1.ToString(), organ);
            // The search starts below the group row, whose own value comes from the edit itself.
            row = e.RowNumber + 1;  //下一行
            ll_find = dw_report.FindRow(ls_find, row, dw_report.RowCount);
            // The loop ends because each row that is found is set to the new value and then no
            // longer matches. Incrementing row only by one is therefore enough, even when matches
            // lie further down.
            while (ll_find > 0)
            {
                dw_report.SetItemDouble(ll_find, "ifchoosed", ll_1);
                row++;
                ll_find = dw_report.FindRow(ls_find, row, dw_report.RowCount);
            }
        }  
        #endregion
         
        //窗口Close之前触发
        public override bool ue_CloseQuery()
        {
            return true;
        }

        //左栏按钮
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            // Each command arrives as a button whose Tag holds its caption. Any other sender
            // leaves item empty, so it falls through to the base handler.
            string item = string.Empty;

            DateTime busdate = new DateTime(1999, 1, 1);
            string organ = string.Empty;
            string depart = string.Empty;
            int Choosed;
            string ls_type = string.Empty;

            string fielddata = string.Empty;
            string classdata = string.Empty;
            string classvalue = string.Empty;
            g.xdic classlog = new g.xdic();
            string sql = string.Empty;

            string itemvalue = string.Empty;
            bool is_classlog = false;
            string computername = string.Empty;

            if (sender is Button)
            {
                Button button = sender as Button;
                item = button.Tag.ToString();
            }
            switch (item)
            {
                case "汇总登帐":
                    try
                    {
                        // The first pass builds classlog, keyed by the quoted date and organ, with
                        // departments appended after commas. If GetItem gives an empty string for
                        // a new key, departs 10 and 20 under organ "01" on date D give the key
                        // "'D','01'" and the value ",10,20".
                        for (int i = 1; i <= dw_report.RowCount; i++)
                        {
                            Choosed = dw_report.IsItemNull(i, "ifchoosed") ? 0 : dw_report.GetItemInt32(i, "ifchoosed");
                            busdate = dw_report.IsItemNull(i, "busdate") ? new DateTime(1999, 1, 1) : dw_report.GetItemDateTime(i, "busdate");
                            organ = dw_report.IsItemNull(i, "organ") ? string.Empty : dw_report.GetItemString(i, "organ");
                            depart = dw_report.IsItemNull(i, "depart") ? string.Empty : dw_report.GetItemString(i, "depart");
                            ls_type = dw_report.IsItemNull(i, "type") ? string.Empty : dw_report.GetItemString(i, "type");
                            // Unticked rows, dates before 2000 (which covers the null
                            // placeholder), rows without organ or depart and organ group rows are
                            // skipped. Only ticked detail rows are posted.
                            if (Choosed == 0) continue;  //未选择
                            if (busdate < new DateTime(2000, 1, 1)) continue;
                            if (organ == string.Empty) continue;
                            if (depart == string.Empty) continue;
                            if (ls_type == "organ") continue; //是当前店分组
                            // The key holds only the date and organ, each already quoted, so it
                            // can be spliced in as two procedure arguments.
                            classvalue = string.Format("'{1}','{2}'", SYS.corpid, busdate.ToString("yyyy-MM-dd"), organ);
                            fielddata = ForestJson.GetItem(classlog, classvalue) + "," + depart;
                            ForestJson.SetItem(classlog, classvalue, fielddata);
                            is_classlog = true;
                        }
                        // The operation log is written only when at least one group was collected.
                        // It runs on a background thread, so posting does not wait for it.
                        if (classlog.Count > 0)
                        {
                            computername = base_function.GetLocalComputerName();
                            itemvalue = string.Format("销售登帐:", WindowName, FormTitle);
                            g.xdic xlog = new g.xdic("corpid", SYS.corpid, "oprtime", DateTime.Now, "oprcode", op_code ?? "", "oprname", op_name ?? "", "workstation", computername, "oprinfo", itemvalue);
                            Console.WriteLine("6:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                            CreateBackgroundThread(new ParameterizedThreadStart(RecordOperationLog), xlog, true);
                        }
                        // sql is reset so it stays empty when there are no groups. The check after
                        // the loop uses this to decide whether the statistics step runs.
                        sql = string.Empty;
                        foreach (KeyValuePair<string, object> jj in classlog)
                        {
                            // Builds the progress text. Removing the quotes turns "'D','01'" into
                            // "D,01", and the first 10 characters are the yyyy-MM-dd date. A value
                            // of ",10,20" is shown as " [10 [20".
                            itemvalue = jj.Key.Replace("'", "").Substring(0, 10) + (jj.Value as string).Replace("'", "").Replace(",", " [") + "]销售退货处理......";
                            u_infobox.setinfo(itemvalue);
                            // Returns are processed before sales for each group. The arguments are
                            // corpid, date, organ and the department list with a trailing comma
                            // added, for example ",10,20,". A failure throws to the catch, so the
                            // remaining groups are not posted, while groups already done stay
                            // posted.
                            sql = string.Format("execute up_sell_reced '{0}',{1},'{2},'", SYS.corpid, jj.Key, jj.Value);
                            if (!zg.ExecuteProc(sql))
                                throw new Exception(zg.ErrorMessage);

                            itemvalue = jj.Key.Replace("'", "").Replace(",", "[") + "]销售处理......";
                            sql = string.Format("execute up_sell_acc '{0}',{1},'{2},'", SYS.corpid, jj.Key, jj.Value);
                            if (!zg.ExecuteProc(sql))
                                throw new Exception(zg.ErrorMessage);
                        }
                        // Commodity statistics run once, for the logged-in organ, after all
                        // groups. A failure there is reported separately because posting has
                        // already succeeded.
                        if (sql != string.Empty)
                            sql = string.Format("execute up_set_commodity_data '{0}','{1}','system',null,null", SYS.corpid, SYS.organ_code);
                        if (sql != string.Empty && !zg.ExecuteProc(sql))
                        {
                            MsgBox.ShowError("登帐成功,销售信息统计失败:" + zg.ErrorMessage);
                        }
                        else
                        {
                            // The success message appears only when at least one row was grouped.
                            if (is_classlog) MsgBox.Show("销售登帐成功!");
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgBox.ShowError(ex.Message);
                    }
                    finally
                    {
                        // Whether posting succeeded or failed, the progress text is cleared and
                        // the report is requeried with a where clause that adds no condition.
                        u_infobox.setinfo("");
                        ue_query("   and 1=1             ");
                    }
                    break;
                // Ticks only rows dated from 2000-01-01 up to yesterday. Today's rows and rows
                // with a null date (the 1990 placeholder) keep their current value.
                case "全选":
                    for (int i = 1; i <= dw_report.RowCount; i++)
                    {
                        busdate = dw_report.IsItemNull(i, "busdate") ? DateTime.Parse("1990-01-01") : dw_report.GetItemDateTime(i, "busdate");
                        if (busdate < new DateTime(2000, 1, 1)) continue;
                        if (busdate >= DateTime.Today) continue;
                        dw_report.SetItemDouble(i, "ifchoosed", 1);
                    }
                    break;
                // Both captions, with and without the inner space, close the window.
                case "取 消":
                case "取消":
                    this.Close();
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;

            }
        }
    }
}
