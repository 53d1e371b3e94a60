/*
 * Maintains records that each group commodities and a comma-separated list of commodity
 * categories. dw_1 holds the records, dw_4 lists categories, and dw_report lists commodity rows,
 * and dw_1_RowFocusChanged keeps dw_4 and dw_report filtered to the current record.
 * LoadDataWindowData loads categories at once, then loads commodity rows on a background task and
 * hands them back to the UI thread. A new record gets its code as a server bill number, either
 * when it is added or once its organ is chosen. The quick search box turns a typed code or barcode
 * into a commodity, finds a loaded record holding it and brings that record's commodities into
 * view.
 */
using Sybase.DataWindow;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 综购档案管理
    /// </summary>
    internal class w_datum_zgcode : w_basic_zgdatum
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public w_datum_zgcode()
        {
            // 1.票据代码
            this.is_bill_code = "40";
            // dw_4 stays hidden until SetFormLayout has placed it, and is shown there.
            this.dw_4.Visible = false;
            // The key column is code, the same column that receives the server bill number in
            // ue_addtive and dw_1_ItemChanged.
            this.is_keycolumn = "code";
        }

        /// <summary>
        /// 设置窗口布局
        /// </summary>
        public override void SetFormLayout()
        {
            // The base layout runs first, so the sizes and positions set below override whatever
            // it set.
            base.SetFormLayout();
            this.dw_1.Height = 174;
            this.dw_1.Left = 6;
            this.dw_1.BorderStyle = DataWindowBorderStyle.FixedSingle;
            // Redraw is turned off while dw_report is moved and resized, and is turned back on
            // once at the end, so it repaints only once.
            this.dw_report.SetRedrawOff();
            // dw_report is moved into the second panel of the split container and set below dw_1
            // at a fixed top of 220.
            this.dw_report.Parent = this.splitContainer1.Panel2;
            this.dw_report.Visible = true;
            this.dw_report.BringToFront();
            this.dw_report.Top = 220;
            this.dw_report.Left = 6;
            // The height fills what lies below dw_1, less 38: with a form height of 700, dw_1.Top
            // of 10 and its height of 174, this gives 700 - 184 - 38 = 478.
            this.dw_report.Height = this.Height - (this.dw_1.Top + this.dw_1.Height) - 38;
            this.dw_report.Width = 1200;
            this.dw_report.ScrollBars = DataWindowScrollBars.Both;
            this.dw_report.SetRedrawOn();

            this.dw_4.SetRedrawOff();
            this.dw_4.Visible = true;
            // dw_4 stands at the right of the sheet, beside dw_1 and dw_report, which the base docks
            // across the rest of it: it is docked first, at the back.
            this.dw_4.Dock = DockStyle.Right;
            this.dw_4.SendToBack();
            // The width is set after docking, because a right dock keeps the width and stretches
            // only the height.
            this.dw_4.Width = 310;
            this.dw_4.ScrollBars = DataWindowScrollBars.Both;
            this.dw_4.SetRedrawOn();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void ue_initializtion()
        {
            // 1.调用父类
            base.ue_initializtion();

            // 2.设置参数
            this.is_bill_code = "40";
            // The master and detail tables tell the base which tables it saves: zgcode for the
            // records and zgcode_comm for their commodity rows.
            this.DSTable = "zgcode";
            this.FathTable = "zgcode";
            this.DetailTable = "zgcode_comm";
            this.is_query_window = "dw_datum_commodity_query";
            this.dw_1.DataWindowObject = "dw_datum_zgcode";
            this.dw_tree.DataWindowObject = "dw_datum_zgcode_tree";
            this.dw_4.DataWindowObject = "dw_comm_sort_choose";
            this.dw_report.DataWindowObject = "dw_datum_zgcode_comm";
            // The first and last columns bound the columns the base works through in dw_report,
            // from code to rate.
            this.dw_report.is_FirstColumn = "code";
            this.dw_report.is_LastColumn = "rate";
            // The find string matches a row whose code is null or empty, which is how the base
            // spots an unfilled commodity row.
            this.dw_report.is_FindStr = " (isnull(code) or code='') ";
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <returns></returns>
        public override bool ue_addtive()
        {
            // 1.变量
            int li_rc = 0;
            string ls_bill_no, ls_organ_code, ls_error = string.Empty;
            bool lb_qx = false;
            int ll_row = 0;

            // 2.权限
            lb_qx = this.uf_pur("A", ref ls_error);
            // A denied permission returns false in every case, but a message is shown only when
            // uf_pur gave a reason.
            if (!lb_qx)
            {
                if (ls_error != string.Empty)
                    MessageBox.Show(ls_error, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // 3.判断
            this.txtInput.Visible = false;
            this.dw_1.SetRedrawOff();
            // An existing row that matches dw_1's find string is reused before a new row is added;
            // FindRow returns 0 when none matches, and InsertRow(0) then appends at the end.
            li_rc = this.dw_1.FindRow(this.dw_1.is_FindStr, 1, this.dw_1.RowCount);
            if (li_rc == 0)
            {
                li_rc = this.dw_1.InsertRow(0);
            }
            this.dw_1.ScrollToRow(li_rc);
            // A reused row is marked New, so the save inserts it rather than updating it.
            this.dw_1.SetRowStatus(li_rc, DataBuffer.Primary, RowStatus.New);
            this.dw_1.il_CurrentRow = li_rc;

            ll_row = li_rc;
            // The operator is cut to at most 10 characters: a 14-character name keeps its first
            // 10, and a 6-character name is kept whole.
            this.dw_1.SetItemString(ll_row, "operator", op_name.Substring(0, op_name.Length > 10 ? 10 : op_name.Length));

            // 4.赋默认列值
            if (this.dw_1.DataWindowColumnExists("corpid"))
                this.dw_1.SetItemString(ll_row, "corpid", SYS.corpid);
            if (this.dw_1.DataWindowColumnExists("recdate"))
                this.dw_1.SetItemDateTime(ll_row, "recdate", DateTime.Now);

            // 5.修改状态
            this.dw_1.Modify("DataWindow.ReadOnly='no'");
            this.dw_1.Focus();

            // 6.赋光标字段

            // 6.1.门店中心
            if (((this.OrganInfo["OrganDic"] as List<g.xdic>).Count == 1) || (this.CenterID != string.Empty))
            {
                // 门店
                ls_organ_code = SYS.organ_code;
                // With only one organ in the dictionary, or with a center set, the organ is fixed
                // to the logged-in organ and the bill number is fetched at once.
                this.dw_1.SetItemString(ll_row, "organ", ls_organ_code);
                ls_bill_no = this.zg.GetServerBillid(SYS.corpid, this.is_bill_code, ls_organ_code);
                // An empty bill number means the server call failed, and the add is abandoned with
                // the server's error message.
                if (ls_bill_no == string.Empty)
                {
                    MessageBox.Show("获取票据号失败:" + this.zg.ErrorMessage, "错误");
                    return false;
                }
                // li_rc and ll_row are the same row here, so the code lands on the row that was
                // just prepared.
                this.dw_1.SetItemString(li_rc, "code", ls_bill_no);
            }
            else
            {
                // 中心
                this.dw_1.SetColumn("organ");
            }

            // The other branch only moves the cursor to organ, and dw_1_ItemChanged then fetches
            // the bill number once an organ is picked.
            this.dw_1.Modify("datawindow.Readonly='no'");
            this.dw_1.SetRedrawOn();
            this.dw_1.Focus();
            return true;
        }

        /// <summary>
        /// 主界面数据录入检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            // 1.变量
            string ls_bill_no, ls_organ_code;
            string ls_colname;

            // 2.列处理
            ls_colname = e.ColumnName;
            switch (ls_colname)
            {
                case "organ":
                    // 已有票据则不允许修改
                    ls_bill_no = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "code") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "code");
                    if (ls_bill_no != string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    // 生成票据
                    ls_organ_code = e.Data;
                    ls_bill_no = this.zg.GetServerBillid(SYS.corpid, this.is_bill_code, ls_organ_code);
                    if (ls_bill_no == string.Empty)
                    {
                        MessageBox.Show("获取票据号失败:" + this.zg.ErrorMessage, "错误");
                        // Rejecting the change on failure leaves the organ as it was, so the user
                        // can pick it again and retry.
                        e.Action = ItemChangedAction.Reject;
                    }
                    else
                        this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "code", ls_bill_no);
                    break;
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <returns></returns>
        public override bool ue_refresh()
        {
            // 1.调用父类
            bool lb_rc = false;
            lb_rc = base.ue_refresh();
            if (!lb_rc) return false;

            // 2.设置可用
            foreach (n_dwobject lctl_dw in this.dwctrls)
            {
                // Controls that have no library or no DataWindow object are skipped, since Modify
                // has nothing to act on.
                if (lctl_dw.LibraryList == string.Empty || lctl_dw.DataWindowObject == string.Empty)
                    continue;
                // A failing Modify is ignored so that the remaining controls are still processed,
                // and finally turns redraw back on whatever happens.
                try
                {
                    lctl_dw.SetRedrawOff();
                    lctl_dw.Modify("DataWindow.readonly='no'");
                }
                catch
                {
                }
                finally
                {
                    lctl_dw.SetRedrawOn();
                }
            }

            return true;
        }

        /// <summary>
        /// 主界面按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            // 1.变量
            string ls_object_flag, ls_DataWindow = string.Empty, ls_organ_code = string.Empty, ls_sortlist = string.Empty, ls_dropcolumns = string.Empty;

            // 2.判断
            if (this.dw_1.LibraryList == string.Empty || this.dw_1.DataWindowObject == string.Empty)
                return;
            // The name of the object under the mouse, such as b_1, b_2 or b_3, decides which
            // action the click runs.
            ObjectAtPointer lobj = this.dw_1.ObjectUnderMouse;
            ls_object_flag = lobj.Gob.Name;
            // The current row must lie between 1 and RowCount, because every branch reads or
            // writes that row.
            if (this.dw_1.il_CurrentRow < 1)
                return;
            if (!(this.dw_1.RowCount > 0)) return;
            if (this.dw_1.il_CurrentRow > this.dw_1.RowCount) return;

            switch (ls_object_flag)
            {
                // b_1 edits sortlist through a chooser dialog, which is set up after the switch.
                case "b_1":
                    // 商品分类
                    ls_DataWindow = "dw_comm_sort_choose";
                    ls_dropcolumns = "sortlist";
                    break;

                case "b_2":
                    // 检索商品
                    ls_organ_code = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");
                    if (ls_organ_code == string.Empty)
                        return;
                    // The condition leaves out commodities this organ already has in zgcode_comm,
                    // and single quotes are doubled, so organ O'1 becomes 'O''1'.
                    this.is_batch_condition = string.Format(" and (not commodity.code in (select code from zgcode_comm where zgcode_comm.organ='{0}')) ", ls_organ_code.Replace("'", "''"));
                    ls_sortlist = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "sortlist") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "sortlist");

                    // The category list is handed on as a default filter, for example
                    // "sort=01,02", so the search opens limited to the record's categories.
                    this.UserInfo["DefaultData"] = "sort=" + ls_sortlist;
                    // The search and the batch setting run through the same handler as the
                    // right-click menu entries of the same name.
                    this.RightMenuClicked("检索商品", null);
                    break;

                case "b_3":
                    this.RightMenuClicked("批量设置", null);
                    break;
            }

            // 3.弹出子查询窗口
            if (ls_DataWindow != string.Empty)
            {
                w_basic_choose frm = new w_basic_choose();
                frm.is_corpid = this.SYS.corpid;
                // The chooser gets the column's current value in Tag and hands back the chosen
                // value in Tag.
                frm.Tag = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, ls_dropcolumns) ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, ls_dropcolumns);
                frm.dw_1.LibraryList = this.is_LibraryList;
                frm.dw_1.DataWindowObject = ls_DataWindow;
                frm.zg = this.zg;
                DialogResult ld_result = frm.ShowDialog();
                // Cancelling leaves the column unchanged and does not enable the save button.
                if (ld_result != DialogResult.OK) return;

                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, ls_dropcolumns, frm.Tag.ToString());
            }

            // 更新右侧子档案
            if (ls_object_flag == "b_1")
            {
                // Row focus is run again so that dw_4's filter takes in the sortlist just chosen.
                RowFocusChangedEventArgs li_e = new RowFocusChangedEventArgs(this.dw_1.il_CurrentRow);
                this.dw_1_RowFocusChanged(this.dw_1, li_e);
            }

            // 更新保存按钮
            ue_setMenu("m_save", "enabled", "true");
        }

        /// <summary>
        /// 行改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_1_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            // 1.调用父类
            string ls_sortlist;
            string ls_filter, ls_code;
            base.dw_1_RowFocusChanged(sender, e);

            // 2.变量
            if (this.dw_1.RowCount <= 0) return;
            if (this.dw_1.il_CurrentRow <= 0) return;
            if (this.dw_1.il_CurrentRow > this.dw_1.RowCount) return;

            // 3.商品日志
            ls_sortlist = "," + (this.dw_1.IsItemNull(e.RowNumber, "sortlist") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "sortlist")) + ",";
            ls_filter = string.Format("'{0}' like '%,' + code + ',%'", ls_sortlist);
            this.dw_4.SetRedrawOff();
            this.dw_4.SetFilter(ls_filter);
            this.dw_4.Filter();
            this.dw_4.SetRedrawOn();

            // Filtering only hides rows, and hidden rows stay in the filter buffer, so the
            // commodity rows of other records are still saved.
            ls_code = this.dw_1.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_1.GetItemString(e.RowNumber, "code");

            ls_filter = string.Format("zgcode='{0}'", ls_code);
            this.dw_report.SetRedrawOff();
            this.dw_report.SetFilter(ls_filter);
            this.dw_report.Filter();
            this.dw_report.SetRedrawOn();
        }

        /// <summary>The record made current shows its categories and commodities (its dw_1 row focus, which the list does not raise).</summary>
        public override void RetrieveDetail(object obj)
        {
            base.RetrieveDetail(obj);
            this.dw_1_RowFocusChanged(this.dw_1, new RowFocusChangedEventArgs(this.dw_1.il_CurrentRow));
        }

        /// <summary>
        /// 重载后台数据接口
        /// </summary>
        /// <param name="obj"></param>
        public override void LoadDataWindowData(object obj)
        {
            // 1.变量
            string ls_sql, ls_text, ls_where;

            // 3.查询条件
            ls_where = "      and 1 = 1                   ";
            // The where clause adds no restriction, so the query is not narrowed here.
            this.ue_query(ls_where);
            ls_sql = this.dw_4.is_sql;
            // 商品分类
            ls_text = this.zg.GetSQLResult(ls_sql);
            // A result of five characters or fewer counts as no data, and dw_4 is left as it was.
            if (ls_text.Length > 5)
                this.dw_4.ImportString(ls_text, FileSaveAsType.Text);
            // The filters are applied at once with the categories that are loaded, even before the
            // commodity rows arrive.
            RowFocusChangedEventArgs li_e = new RowFocusChangedEventArgs(this.dw_1.il_CurrentRow);
            this.dw_1_RowFocusChanged(this.dw_1, li_e);

            #region 排他

            // 5.排他
            Task.Factory.StartNew(() =>
            {
                // The commodity query runs off the UI thread and fetches only rows whose zgcode is
                // neither null nor empty.
                string ls_sql2 = string.Empty;
                string ls_text2 = string.Empty;
                try
                {
                    // 2.拼接SQL
                    ls_sql2 = base_function.gf_add_where(this.dw_report.is_sql, " and zgcode_comm.zgcode is not null and zgcode_comm.zgcode<>'' ");
                    ls_text2 = this.zg.GetSQLResult(ls_sql2);
                }
                catch
                {
                    throw;
                }
                Action lmtd_invoke = () =>
                {
                    // Ten characters or fewer counts as no data, and dw_report then keeps its
                    // contents and is not filtered again.
                    if (ls_text2.Length > 10)
                    {
                        if (ls_text2.Length > 10)
                        {
                            // Reset clears the old rows before the import, and ResetUpdateStatus
                            // stops the loaded rows from counting as new inserts when the record
                            // is saved.
                            this.dw_report.Reset();
                            this.dw_report.ImportString(ls_text2, FileSaveAsType.Text);
                            this.dw_report.ResetUpdateStatus();
                        }

                        // 加载完成 刷新右侧排他数据
                        RowFocusChangedEventArgs lli_e = new RowFocusChangedEventArgs(this.dw_1.il_CurrentRow);
                        this.dw_1_RowFocusChanged(this.dw_1, lli_e);
                    }

                };
                // Invoke runs the import on the UI thread, which owns the DataWindow controls, and
                // the task waits until it has finished.
                this.Invoke(lmtd_invoke);
            });

            #endregion 排他

        }

        /// <summary>
        /// 获取批量设置窗口
        /// </summary>
        /// <returns></returns>
        public override n_dwobject GetBatchDataWindowObject()
        {
            // Batch setting works on the commodity rows in dw_report.
            return this.dw_report;
        }

        /// <summary>
        /// 设置流水行商品信息
        /// </summary>
        /// <param name="dw_target"></param>
        /// <param name="ai_row"></param>
        /// <param name="dw_source"></param>
        /// <param name="ai_current_row"></param>
        public override bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, n_dwobject dw_source, int ai_current_row, bool ab_refresh = true, string as_dropcolumns = "")
        {
            // 1.变量
            bool lb_rc = false;
            string ls_organ_code, ls_zgcode;
            // The current record must have both an organ and a code before any commodity is copied
            // in, or false is returned before the base does any work.
            ls_organ_code = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");
            ls_zgcode = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "code") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "code");
            if (ls_organ_code == string.Empty || ls_zgcode == string.Empty)
                return false;

            // 2.引用父类的
            lb_rc = base.SetDataWindowCommodityInfo(dw_target, ai_row, dw_source, ai_current_row);
            if (!lb_rc)
                return false;

            // 3.赋值
            this.dw_report.SetItemString(ai_row, "organ", ls_organ_code);
            this.dw_report.SetItemString(ai_row, "zgcode", ls_zgcode);
            this.dw_report.SetItemString(ai_row, "operator", op_name);

            return true;
        }

        /// <summary>
        /// 日志
        /// </summary>
        /// <param name="sb"></param>
        public override string GenerateOperatorLogSQL(StringBuilder sb)
        {
            // 1.变量
            string ls_sql, ls_log;

            // 2.基类
            ls_sql = base.GenerateOperatorLogSQL(sb);

            // 3.更新键代码表
            ls_log = this.dw_report.DataWindowGenerateCommitSQL().ToString();
            // The commit SQL for dw_report is appended after the base SQL, so the returned text
            // carries the changes to both the record and its commodities.
            ls_sql += ls_log;

            return ls_sql;
        }

        /// <summary>
        /// 批量设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_report_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            // 1.变量
            string ls_organ_code = string.Empty, ls_code = string.Empty;
            string ls_colname;

            // 2.判断
            ls_colname = e.ColumnName;
            switch (ls_colname)
            {
                case "code":
                    // Entering a commodity code is rejected when no valid current record exists.
                    if (this.dw_1.RowCount == 0 || this.dw_1.il_CurrentRow == 0 || this.dw_1.il_CurrentRow > this.dw_1.RowCount)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ls_organ_code = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");
                    ls_code = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "code") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "code");
                    // The record needs both an organ and a code, since they are copied onto the
                    // commodity row below.
                    if (ls_organ_code == string.Empty || ls_code == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
            }

            // 3.引用父类的
            base.dw_report_ItemChanged(sender, e);

            // 4.赋值窗口
            if (ls_colname == "code" && (e.Action & ItemChangedAction.Reject) != ItemChangedAction.Reject)
            {
                // The organ and record code are stamped only when the base did not reject the
                // entry, which the test finds by checking for the Reject flag in e.Action.
                this.dw_report.SetItemString(e.RowNumber, "organ", ls_organ_code);
                this.dw_report.SetItemString(e.RowNumber, "zgcode", ls_code);
            }
        }

        public override void QuickBox_EditChanged(object sender, KeyEventArgs e)
        {
            // 1.变量
            string ls_sql, ls_code, ls_barcode, ls_barcode_sql, ls_zgcode;
            int ll_zgrow = 0, ll_row = 0;
            IForestConnection lctl_conn = null;

            // 事件
            if ((e == null) && this.QuickBox.Text == string.Empty) return;
            if (e != null)
                if (e.KeyCode != Keys.Enter && e.KeyCode != Keys.Tab)
                    return;

            // IsAppEvent stays true for the whole search and is cleared on each exit path.
            this.IsAppEvent = true;
            // If ue_CloseQuery returns false the search is skipped, but the box is still cleared
            // below.
            if (this.ue_CloseQuery())
            {
                // 2.检索
                if (this.QuickBox.Text == string.Empty)
                {
                    this.IsAppEvent = false;
                    return;
                }
                ls_barcode = this.QuickBox.Text.Trim();
                // Quotes are doubled for the string lookups, while the PLU lookup uses the raw
                // input, and only when it is numeric.
                ls_barcode_sql = ls_barcode.Replace("'", "''");

                // 2.1.连接服务器检索
                this.ConnectToServer(ref lctl_conn, string.Empty);

                // 3.判断
                // 3.1.商品编码
                ls_sql = string.Format("select max(code) from commodity where code='{0}'", ls_barcode_sql);
                // Lookups run in order (exact commodity code, exact barcode, PLU, then barcode
                // ending with the input), and a result of two characters or fewer counts as not
                // found. For example, input 12345 can match barcode 6912345 only at the last step.
                ls_code = lctl_conn.GetSQLResult(ls_sql);

                // 3.2.辅助条码
                if (ls_code.Length <= 2)
                {
                    ls_sql = string.Format("select max(code) from comm_barcode where barcode='{0}' ", ls_barcode_sql);
                    ls_code = lctl_conn.GetSQLResult(ls_sql);
                }

                // 3.3.TLD
                if (ls_code.Length <= 2 && base_function.IsNumber(ls_barcode))
                {
                    ls_sql = string.Format("select max(code) from sh_tld where plu={0} ", ls_barcode);
                    ls_code = lctl_conn.GetSQLResult(ls_sql);
                }

                // 3.4.辅助条码-模糊匹配
                if (ls_code.Length <= 2)
                {
                    ls_sql = string.Format("select max(code) from comm_barcode where barcode like '%{0}' ", ls_barcode_sql);
                    ls_code = lctl_conn.GetSQLResult(ls_sql);
                }

                if (ls_code.Length > 2)
                {
                    // 4.根据条码查询键代码
                    ls_sql = string.Format("select zgcode from zgcode_comm where code='{0}'", ls_code.Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace("'", "''"));
                    // Several records can hold the same commodity, so the result is split into
                    // lines and the first one loaded in dw_1 is used.
                    string[] ls_zgcodes = lctl_conn.GetSQLResult(ls_sql).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    ls_zgcode = string.Empty;
                    foreach (string ls_item in ls_zgcodes)
                    {
                        if (this.dw_1.FindRow(string.Format("code='{0}'", ls_item), 1, this.dw_1.RowCount) > 0)
                        {
                            ls_zgcode = ls_item;
                            break;
                        }
                    }

                    // 5.定位
                    if (ls_zgcode != string.Empty)
                    {
                        ll_zgrow = this.dw_1.FindRow(string.Format("code='{0}'", ls_zgcode), 1, this.dw_1.RowCount);
                        if (ll_zgrow > 0)
                        {
                            RowFocusChangedEventArgs lctl_e = new RowFocusChangedEventArgs(ll_zgrow);
                            // Row-focus handling is invoked with the found row so that dw_report
                            // is filtered before the commodity is searched for in it.
                            this.dw_1_RowFocusChanged(this.dw_1, lctl_e);

                            // FindRow searches only the rows left after the filter, which are
                            // those of the record that was found.
                            ll_row = this.dw_report.FindRow(string.Format("code='{0}'", ls_code.Replace("\r\n", "").Replace("\r", "").Replace("\n", "")), 1, this.dw_report.RowCount);
                            if (ll_row > 0)
                            {
                                this.dw_report.ScrollToRow(ll_row);
                                // Selecting the row highlights the commodity that was found.
                                this.dw_report.SelectRow(ll_row, true);
                            }
                        }
                    }
                }
            }

            // 6.高亮显示搜索内容
            this.QuickBox.Text = string.Empty;
            this.QuickBox.Focus();

            this.IsAppEvent = false;

        }
    }
}
