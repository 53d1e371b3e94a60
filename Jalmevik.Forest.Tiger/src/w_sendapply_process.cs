/*
 * Runs a store-replenishment processing window. dw_1 lists organs with request lines from the last
 * seven days, and dw_report holds the lines fetched for the chosen organs under one of three
 * modes: distribution, ordering or void. The mode radio group sets is_proctype and swaps
 * dw_report's DataWindow object, and the option checkboxes fill as_arug. The refresh action hands
 * organs, mode, options and the window's is_uuid search key to ue_query. Bill generation groups
 * the checked dw_report rows by mode and collects every statement in one StringBuilder, which is
 * run with a single ExecuteSQLTransaction call. Closing the window clears that search key in
 * sendapply_info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using Jalmevik;
using DevExpress.Spreadsheet;



namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Inherits dw_1, dw_report, panel1, zg and the overridden event hooks from w_basic_zgreport.
    /// The members declared here supply the layout, the queries and the bill-building logic on top
    /// of them.
    /// </summary>
    internal class w_sendapply_process : w_basic_zgreport
    {
        /// <summary>
        /// Holds the option checkbox group that is currently shown. radio_CheckedChanged removes it
        /// and builds a new one on each mode switch, so this field always points at the latest box,
        /// even after that box has been taken out of panel1.
        /// </summary>
        public GroupBox gbox2 = null;
        /// <summary>
        /// Comma list of the checked option texts. It is sent as "option" with the refresh query.
        /// It starts as "整件订货" to match the box that SetFormLayout builds with that option checked.
        /// chk1_CheckedChanged rebuilds it with a trailing comma, and radio_CheckedChanged resets
        /// it to the new mode's defaults.
        /// </summary>
        public string as_arug = "整件订货";
        /// <summary>
        /// Current processing mode: "配送处理" (distribution), "订货处理" (ordering) or "作废处理" (void). It
        /// picks the grouping key, the bill type and the follow-up SQL in RightMenuClicked. It is
        /// also sent as "type" with the refresh query. The initial value matches the radio button
        /// that SetFormLayout checks by default.
        /// </summary>
        public string is_proctype = "订货处理";
        /// <summary>
        /// Search key for this window session. 刷新数据 fills it with a new GUID the first time it
        /// runs. It is passed as "uuid" to ue_query, matched against sendapply_info.searchkey in
        /// GenerateOrderID, and cleared in the database by OnFormClosing.
        /// </summary>
        public string is_uuid = String.Empty;
        /// <summary>
        /// Set by 刷新数据 to the comma-joined codes of the selected organs.
        /// </summary>
        public string as_remark = String.Empty;

        /// <summary>
        /// Filled in ue_initializtion from the SYS_JDEXP system setting's message value, with an
        /// empty string as the fallback.
        /// </summary>
        public string is_jdexp = string.Empty;

        /// <summary>
        /// Comma-joined organ codes from the last refresh. 生成票据 puts them in front of "要货自动生成" in
        /// each generated header's remark, so a bill records which stores it came from.
        /// </summary>
        public string ls_moreitem = string.Empty;

        /// <summary>
        /// Creates dw_1 and registers this window's configurable settings under
        /// appconfig[ClassName]. That must happen before GetWindowConfig reads OrderGenMoveID,
        /// SendType or SORT_FJ in the generation routines.
        /// </summary>
        public w_sendapply_process()
        {
            List<g.xdic> varlist = null;
            // dw_1 is only named here. Its DataWindow object is set in ue_initializtion, and it is
            // placed in panel1 by SetFormLayout.
            dw_1 = new n_dwobject { Name = "dw_1" };

            // Each entry describes one setting: code, title, editor type and "display\tvalue"
            // choices separated by "/". GenerateOrderID compares OrderGenMoveID with "YES" and
            // SendType with a bill type name. It also parses SORT_FJ as the length of the category
            // prefix used to group distribution bills.
            varlist = new List<g.xdic>()
            {
                new g.xdic { { "code","OrderGenMoveID" }, { "title", "配送单选项" }, { "type", "checkbox" }, { "text", "配送单选项" }, { "value", "生成订单时同时生成配送单\tYES/生成订单时同时生成配送单\tNO" }, { "default", "NO" }, { "tips", "生成订单时同时生成配送单" } },
                new g.xdic { { "code","SendType" }, { "title", "配送单据类型" }, { "type", "listbox" }, { "value", "商品配送单\t商品配送单/商品批发配送单\t商品批发配送单/"},{ "default", "商品配送单" }, { "tips", "" } },
                new g.xdic { { "code","SORT_FJ" }, { "title", "类别分组长度" }, { "type", "text" }, { "value", "" }, { "tips", "" } },
                new g.xdic { { "code","remark" }, { "title", "备注" }, { "type", "text" }, { "value", "" }, { "default", "" } },
            };

            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = varlist;

        }

        /// <summary>
        /// 窗口初始化
        /// </summary>
        public override void ue_initializtion()
        {
            // The base initialisation runs first, so the assignments below overwrite whatever
            // defaults it sets.
            base.ue_initializtion();

            // DSTable and is_query_window are read by the inherited query machinery and name the
            // data table and the query-condition window for this screen.
            DSTable = "sendapply_data";
            is_query_window = "dw_sendapply_process_query";

            dw_1.DataWindowObject = "dw_sendapply_data_list";

            // LibraryList is assigned before DataWindowObject so the object name can be resolved
            // from that library list. dw_report starts on the union layout until a mode radio
            // swaps it.
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_sendapply_process_union";

            // The config lookup uses "message" as the field and "" as the default, so a missing
            // setting leaves is_jdexp empty.
            is_jdexp = Program.GetSystemConfig("SYS_JDEXP", "message", "");
        }

        /// <summary>
        /// 窗口控制布局
        /// </summary>
        public override void SetFormLayout()
        {

            //控制查询框显示
            panel1.Height = panel1.Height + 30;

            // panel1 is made 30 pixels taller before the base layout runs, so the base arranges
            // the other areas around the taller header panel that holds the controls added below.
            base.SetFormLayout();

            // The base quick-query box and its label are hidden because dw_1's organ list and the
            // buttons below take their place.
            QuickBox.Visible = false;
            label1.Visible = false;

            // dw_1 is moved into panel1 as a 440-pixel-wide organ picker with vertical scrolling.
            // The other header controls are positioned relative to its right edge, and ue_resize
            // keeps its left edge aligned with dw_report.
            dw_1.Visible = true;
            dw_1.Parent = panel1;
            dw_1.Location = new Point(10, 10);
            dw_1.Width = 440;
            dw_1.Height = panel1.Height - 10;
            dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Vertical;

            //控制开头箱体显示
            GroupBox varGroupBox = CreateVRedioBox("配送处理,订货处理,作废处理", "订货处理", 2, "", 0, 16);
            // The default "订货处理" matches is_proctype's initial value. Each radio button's Tag
            // carries its caption, which radio_CheckedChanged reads as the action.
            panel1.Controls.Add(varGroupBox);
            varGroupBox.Location = new Point(dw_1.Right + 20, 2);
            varGroupBox.Text = "处理方式";

            //控制开头箱体显示
            gbox2 = CreateVCheckBox("整件订货", "整件订货", 5, "", 0, 16);
            // The checkbox group is placed 20 pixels right of the mode group. radio_CheckedChanged
            // reads its X position to put each replacement box in the same column.
            panel1.Controls.Add(gbox2);
            gbox2.Location = new Point(varGroupBox.Right + 20, 2);
            gbox2.Text = "订货参数";

            //控制按钮显示
            Panel varPanel1 = CreateHButtonPanel("刷新数据,生成票据", 5, 0);
            // The button captions double as actions. RightMenuClicked reads a Button's Tag, and
            // these two values match its "刷新数据" and "生成票据" cases.
            panel1.Controls.Add(varPanel1);
            varPanel1.Location = new Point(gbox2.Right + 20, 8);

            //提示信息
            Label varlabel = new Label();
            panel1.Controls.Add(varlabel);
            // The note about the one-week window mirrors the seven-day date filter in
            // LoadDataWindowData and in the request-bill selection query.
            varlabel.Width = 500;
            varlabel.Location = new Point(gbox2.Right + 20, varPanel1.Height + 20);
            varlabel.Text = "注意事项：仅显示一周之内的要货单！";

            // Quick-menu entries reach RightMenuClicked as well. Its switch upper-cases the
            // action, so "导出Excel分货单" matches the "导出EXCEL分货单" case, while Chinese characters pass
            // through ToUpper unchanged.
            Panel varPanel2 = CreateQuickMenuPanel("导出Excel分货单,生成批发配送单", false, "");
            panel1.Controls.Add(varPanel2);
            varPanel2.BringToFront();
            varPanel2.Dock = DockStyle.Right;
        }

        /// <summary>
        /// 创建右侧菜单栏目
        /// </summary>
        /// <param name="as_menu">栏目列表</param>
        /// <returns></returns>
        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            // The two extra entries are appended after the base menu list. Their titles equal the
            // "要货单重新复核" and "要货单转订单" case labels in RightMenuClicked, which a ToolStripMenuItem's
            // Text is matched against.
            List<g.xdic> rs = null;
            rs = base.CreateMenuList(as_menu);

            List<g.xdic> varlist = new List<g.xdic>
            {
                new g.xdic { {"name","m_retreasurer"}, {"title","要货单重新复核"} },
                new g.xdic { {"name","m_sendapplytoorder"}, {"title","要货单转订单"} },
            };

            rs.AddRange(varlist);
            return rs;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            string varLogMessage = String.Empty;

            // Releases the sendapply_info rows tagged with this window's search key by blanking
            // searchkey. This runs before the base closing logic, and the result of the call is
            // not checked, so closing goes ahead either way.
            varLogMessage = string.Format("update sendapply_info set searchkey='' where searchkey='{0}'", is_uuid);
            zg.ExecuteSQLTransaction(varLogMessage);


            base.OnFormClosing(e);
        }
        #region  窗口事件函数

        protected override void ue_resize()
        {
            // After the base layout recomputes sizes, dw_1's left edge is snapped to dw_report's
            // so the two lists stay aligned.
            base.ue_resize();

            dw_1.Left = dw_report.Left;
        }

        /// <summary>
        /// 刷新界面
        /// </summary>
        public override bool ue_refresh()
        {
            //调用基类方法
            base.ue_refresh();

            // Redraw is switched off on both DataWindows so the readonly changes do not repaint
            // twice. It is switched back on in reverse order afterwards.
            dw_1.SetRedrawOff();
            dw_report.SetRedrawOff();

            // Both lists are made editable after every refresh so the ifchoosed checkboxes and
            // other columns can be ticked.
            dw_1.Modify("datawindow.readonly = 'no'");
            dw_report.Modify("datawindow.readonly = 'no'");

            dw_report.SetRedrawOn();
            dw_1.SetRedrawOn();

            // The base result is ignored and true is returned unconditionally.
            return true;
        }

        /// <summary>
        /// 装载界面数据
        /// </summary>
        /// <param name="obj1"></param>
        public override void LoadDataWindowData(object obj1)
        {
            string sqlCommand = string.Empty;
            string strRetrun = string.Empty;

            // When dw_1 exists, the organ list is rebuilt from sendapply_info with one row per
            // organ.
            if (dw_1 != null)
            {
                // Per organ it returns the code, a "[code]name" label, the number of distinct
                // request codes and the summed quantity. Only state=1 rows from midnight seven
                // days ago onward are counted, so amount*state equals amount. HAVING drops organs
                // whose total is not positive.
                sqlCommand = "select\r\n" +
                               "\tsendapply_info.organ,\r\n" +
                               "\t(select concat('[',sys_organ.code,']',sys_organ.name) from sys_organ where sys_organ.code=sendapply_info.organ) as orgname,\r\n" +
                               "\tcount(distinct sendapply_info.code) as comnum,\r\n" +
                               "\tsum(sendapply_info.amount*state) as amount\r\n" +
                               "from sendapply_info\r\n" +
                               "where sendapply_info.busdate>=date_add(date_format(now(),'%Y-%m-%d'),interval -7 day)\r\n" +
                               "\tand sendapply_info.state=1\r\n" +
                               "\t-- and sendapply_info.bill_type in ('','商品调拨单','商品配送单','商品退库单','商品批发配送单')\r\n" +
                               "group by sendapply_info.organ having sum(sendapply_info.amount*state)>0";

                // GetSQLJSon's result is cast to a list of g.xdic rows. Each row's keys are the
                // selected column aliases.
                var varlist = zg.GetSQLJSon(sqlCommand) as List<g.xdic>;
                // With exactly one organ returned, it is pre-ticked so the user can refresh
                // without choosing. With two or more, nothing is pre-selected.
                if (varlist.Count == 1)
                {
                    var varxdic = varlist.FirstOrDefault();
                    varxdic["ifchoosed"] = 1;
                }

                // The list is cleared before the JSON import, so rows from an earlier load never
                // mix with the new ones.
                dw_1.SetRedrawOff();
                dw_1.Reset();
                dw_1.ImportJson(varlist);
                dw_1.Modify("datawindow.readonly='no'");
                // ResetUpdateStatus marks the imported rows as unmodified, so the ifchoosed flag
                // set above is not treated as a pending edit.
                dw_1.ResetUpdateStatus();
                dw_1.SetRedrawOn();
            }
            else
            {
                sqlCommand = "execute up_set_sendapply_info";
                if (!zg.ExecuteProc(sqlCommand))
                {
                    MsgBox.ShowError(zg.ErrorMessage);
                    return;
                }

                sqlCommand = dw_1.is_sql;
                strRetrun = zg.GetSQLResult(sqlCommand);
                if (strRetrun.Length > 5)
                {
                    dw_1.Reset();
                    dw_1.ImportString(strRetrun);
                }
                dw_1.Modify("datawindow.readonly='no'");
                dw_1.ResetUpdateStatus();
            }
            RemoveObjectList = RemoveObjectList + ",dw_1,";
        }

        public override void chk1_CheckedChanged(object sender, EventArgs e)
        {
            // Works on the sender's parent container, so whichever checkbox changed, every
            // checkbox in the same group is re-read.
            Control varobject = (sender as Control).Parent;
            CheckBox varCheckBox;

            // as_arug is rebuilt from scratch on each change rather than patched.
            this.as_arug = String.Empty;

            foreach (Control myctrl in varobject.Controls)
            {
                if (myctrl is CheckBox)
                {
                    varCheckBox = (myctrl as CheckBox);
                    // Checked texts are appended in control order, each followed by a comma. For
                    // example, with both distribution options ticked the result is
                    // "整件配货,按类别生成配送单,". With none ticked it stays empty.
                    if (varCheckBox.Checked) this.as_arug = this.as_arug + varCheckBox.Text + ",";
                }
            }
        }
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string varAction = string.Empty;
            int il_1 = 0;
            int big_valuex = 0;
            string as_dsobject = String.Empty;


            // CheckedChanged fires for the button being cleared as well as the one being set, so
            // only the newly checked button is handled.
            if (!(sender as RadioButton).Checked) return;
            // The radio's Tag holds its caption, which is one of the three mode names used below.
            varAction = (sender as RadioButton).Tag.ToString();
            // The X position is taken before the box is removed, so the replacement sits in the
            // same column. A removed WinForms control keeps its Location, so this still works when
            // switching back from 作废处理, which leaves gbox2 detached.
            big_valuex = gbox2.Location.X;


            // The mode is stored before the switch, so an unrecognised Tag still becomes
            // is_proctype. The lines fetched under the previous mode are cleared because they no
            // longer fit the new layout.
            this.is_proctype = varAction;
            dw_report.SetRedrawOff();
            dw_report.Reset();
            dw_report.SetRedrawOn();
            as_dsobject = dw_report.DataWindowObject;

            // Each case replaces the option box and picks the DataWindow object for its mode. Void
            // mode has no options, so it only removes the box and leaves as_arug as it was.
            switch (varAction)
            {
                case "配送处理":
                    panel1.Controls.Remove(gbox2);
                    this.is_proctype = "配送处理";
                    for (il_1 = 1; il_1 < dw_1.RowCount; il_1++)
                    {
                        dw_1.SetItemDouble(il_1, "ifchoosed", 0);

                    }
                    // The distribution options are offered with both texts passed in as the
                    // pre-set list, matching the as_arug value assigned below.
                    gbox2 = CreateVCheckBox("整件配货,按类别生成配送单", "整件配货,按类别生成配送单", 5, "", 0, 16);
                    panel1.Controls.Add(gbox2);
                    gbox2.Location = new Point(big_valuex, 10);

                    gbox2.Text = "配送参数";

                    as_dsobject = "dw_sendapply_process_ps";
                    // as_arug is reset to the same option list the new box is created with, so the
                    // next refresh sends the box's starting state without waiting for a checkbox
                    // event.
                    as_arug = "整件配货,按类别生成配送单";

                    break;
                case "订货处理":
                    panel1.Controls.Remove(gbox2);
                    this.is_proctype = "订货处理";
                    for (il_1 = 1; il_1 < dw_1.RowCount; il_1++)
                    {
                        dw_1.SetItemDouble(il_1, "ifchoosed", 0);

                    }
                    // The ordering mode offers the single option "整件订货", mirroring the box built
                    // in SetFormLayout.
                    gbox2 = CreateVCheckBox("整件订货", "整件订货", 5, "", 0, 16);
                    panel1.Controls.Add(gbox2);
                    gbox2.Location = new Point(big_valuex, 10);

                    gbox2.Text = "订货参数";


                    as_dsobject = "dw_sendapply_process_dh";
                    as_arug = "整件订货";

                    break;
                case "作废处理":
                    // Void processing shows no option group. gbox2 still references the removed
                    // box, which the next switch uses for its X position.
                    panel1.Controls.Remove(gbox2);
                    this.is_proctype = "作废处理";
                    as_dsobject = "dw_sendapply_process_zf";
                    break;
            }

            // The DataWindow object is swapped only when it differs. An unmatched action leaves
            // as_dsobject at the current object, so nothing reloads.
            if (dw_report.DataWindowObject != as_dsobject)
            {
                dw_report.SetRedrawOff();
                dw_report.DataWindowObject = as_dsobject;
                // After the swap, child DataWindows are reloaded with the "local" argument and one
                // empty row is inserted, so the new layout shows an editable line instead of a
                // blank grid.
                DataWindowChildLoadInfo("local");
                dw_report.InsertRow(0);
                dw_report.SetRedrawOn();
            }
        }

        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            // AcceptText commits the edited value, such as an ifchoosed tick, into the buffer
            // immediately. Exports and GetItem calls in RightMenuClicked then see it.
            dw_1.AcceptText();
            // The update flags are cleared after each edit, so dw_1 never reports pending changes
            // when the window closes.
            dw_1.ResetUpdateStatus();
        }

        public override bool ue_CloseQuery()
        {
            // Always allows closing, so no save-changes prompt comes from this override.
            return true;
        }
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string varOrgan = string.Empty;
            int i = 0;
            string ls_organs = string.Empty;
            string varAction = string.Empty;
            string ls_statu = string.Empty;
            double ld_value = 0;
            string ls_sortid = String.Empty;
            string ls_contract = String.Empty;

            string ls_is_verifi = String.Empty;

            string as_appfath = String.Empty;
            string as_zf = String.Empty;

            Button varBtn;
            ToolStripMenuItem varMenutem;

            string sql_command = string.Empty;
            string ls_sendapply = String.Empty;

            string ls_code = String.Empty;

            string ls_export = String.Empty;
            string ls_import = String.Empty;

            decimal ld_amount = 0;

            string ls_provider = String.Empty;
            string ls_bill_type = String.Empty;
            string ls_bill_type_text = String.Empty;

            List<g.xdic> rows = new List<g.xdic>();
            List<g.xdic> fath = new List<g.xdic>();
            List<g.xdic> filterrows = null;

            List<g.xdic> datalist = null;

            g.xdic varxdic = new g.xdic();

            g.xdic rs = null;
            StringBuilder sql1 = new StringBuilder();
            

            //获取当前事件的来源是button还是Tools
            if (sender is Button)
            {
                // Buttons carry the action in Tag, while menu items use their display Text. Any
                // other sender leaves varAction empty, which falls through to the base handler.
                varBtn = sender as Button;
                varAction = varBtn.Tag.ToString();
            }
            else if (sender is ToolStripMenuItem)
            {
                varMenutem = sender as ToolStripMenuItem;
                varAction = varMenutem.Text;
            }

            

            // Upper-casing only affects Latin letters, so the Chinese captions match as written
            // and "导出Excel分货单" matches its upper-case case label.
            switch (varAction.ToUpper())
            {
                case "刷新数据":

                    // The search key is created once per window session and reused by later
                    // refreshes until something clears is_uuid.
                    if (is_uuid == String.Empty) is_uuid = base_function.GenerateGUID();



                    datalist = dw_1.ExportJson(1, dw_1.RowCount, "", "");

                    for (i = 1; i <= dw_1.RowCount; i++)
                    {
                        ld_value = dw_1.IsItemNull(i, "ifchoosed") ? 0 : dw_1.GetItemDouble(i, "ifchoosed");
                        varOrgan = dw_1.IsItemNull(i, "organ") ? string.Empty : dw_1.GetItemString(i, "organ");

                        if (varOrgan == string.Empty) continue;

                        if (ld_value == 1) ls_organs = ls_organs + varOrgan + ";";

                    }

                    // Only organs whose ifchoosed flag is 1 and whose code is non-empty count.
                    // With none selected the action ends silently.
                    filterrows = datalist.FindAll(row => row.GetInt32("ifchoosed") == 1 && row.GetString("organ") != string.Empty);
                    if (filterrows == null || !(filterrows.Count > 0)) return;

                    // The selected organ codes are joined with commas, for example "A01,A02". The
                    // same string becomes the query's organ filter and the remark prefix on
                    // generated bills.
                    ls_organs = string.Join(",", filterrows.Select(row => row.GetString("organ")));
                    if (ls_organs == string.Empty) return;

                    as_remark = ls_organs;
                    ls_moreitem = ls_organs;

                    // These keys are the parameters ue_query receives: the organs, the current
                    // mode, the operator code, the option list, a fixed version label and the
                    // session search key that later ties sendapply_info rows to this window.
                    varxdic["organ"] = ls_organs;
                    varxdic["type"] = is_proctype;
                    varxdic["operator"] = op_code;
                    varxdic["option"] = as_arug;
                    varxdic["version"] = "新版处理方案";
                    varxdic["uuid"] = is_uuid;
                    // The query fills dw_report. It is then made editable so the user can tick
                    // lines and adjust them before generating.
                    ue_query(varxdic, null, true);

                    dw_report.SetRedrawOff();
                    dw_report.Modify("datawindow.readonly='no'");
                    dw_report.SetRedrawOn();
                    break;
                case "生成票据":

                    // Only dw_report rows with ifchoosed=1 are exported, each row as a g.xdic
                    // keyed by column name.
                    datalist = dw_report.ExportJson(1, dw_report.RowCount, "ifchoosed=1", "");

                    // The four-part key is interpreted per mode: Item1 is the export (source)
                    // side, Item2 the import (destination) side, Item3 the provider and Item4 the
                    // category, with unused parts set to "".
                    IEnumerable<IGrouping<Tuple<string, string, string, string>, g.xdic>> varGroupRow = null;

                    // Void mode groups by export only. Ordering groups by (export, provider) but
                    // places export in Item2, so ls_import receives it. For example, a row with
                    // export D01 and provider P1 gives the key ("", "D01", "P1", ""). Distribution
                    // groups by export, import and sortid.
                    if (is_proctype == "作废处理") { varGroupRow = datalist.GroupBy(row => new Tuple<string, string, string, string>(row.GetString("export"), "", "", "")); }
                    else { varGroupRow = datalist.GroupBy(row => new Tuple<string, string, string, string>(is_proctype == "订货处理" ? "" : row.GetString("export"), is_proctype == "订货处理" ? row.GetString("export") : row.GetString("import"), is_proctype == "订货处理" ? row.GetString("provider") : "", is_proctype == "订货处理" ? "" : row.GetString("sortid"))); }

                    // Each group becomes one bill: one header in rs and its lines, all appended to
                    // sql1 and executed together after the loop.
                    foreach (var group1 in varGroupRow)
                    {
                        ls_export = group1.Key.Item1;
                        ls_import = group1.Key.Item2;
                        ls_provider = group1.Key.Item3;
                        ls_sortid = group1.Key.Item4;

                        // The bill number and bill-type code are reset per group. A leftover
                        // number from the previous group would otherwise bypass the bill-number
                        // request below.
                        ls_statu = string.Empty;
                        ls_bill_type_text = String.Empty;

                        // Only ordering groups carry a provider. For them the most recent
                        // contract, by enddate, is looked up and stored as the header's
                        // contractid.
                        if (ls_provider != string.Empty)
                        {
                            sql_command = string.Format("select id from contract where provider='{0}' order by enddate desc limit 1", ls_provider);
                            ls_contract = zg.GetString(sql_command);
                        }

                        switch (is_proctype)
                        {
                            case "订货处理":
                                // Finds today's newest purchase-collection bill (商品采货单) that is
                                // neither verified nor posted (acc=0). Every order generated today
                                // is then merged into that one bill instead of a new one being
                                // opened per order.
                                sql_command = string.Format("select max(id) from billdata_fath where busdate=date_format(now(),'%Y-%m-%d') and bill_type='商品采货单' and ifnull(verifier,'')='' and acc=0");
                                ls_is_verifi = zg.GetString(sql_command);
                                // With no open collection bill for today, a new number is
                                // requested with the prefix made of SYS.organ's last two
                                // characters plus "CH".
                                if (ls_is_verifi == string.Empty) ls_is_verifi = zg.GetServerBillid(SYS.corpid, "bill_183", g.xapi.right(SYS.organ, 2) + "CH");
                                // Both lookups empty means no number could be obtained. The action
                                // stops before anything in sql1 has been executed.
                                if (ls_is_verifi == string.Empty)
                                {
                                    MsgBox.ShowError("采货单单号获取失败!");
                                    return;
                                }

                                ls_bill_type = "商品订货单";
                                ls_bill_type_text = "bill_017";
                                // Ordering lines are those whose export equals ls_import (the
                                // group's export, see the grouping note) and whose provider
                                // matches the group.
                                filterrows = datalist.FindAll(row => row.GetString("export") == ls_import && row.GetString("provider") == ls_provider);

                                break;
                            case "配送处理":
                                ls_bill_type = "商品配送单";
                                ls_bill_type_text = "bill_111";
                                // Distribution lines match the group on export, import and sortid
                                // together.
                                filterrows = datalist.FindAll(row => row.GetString("export") == ls_export && row.GetString("import") == ls_import && row.GetString("sortid") == ls_sortid);

                                break;
                            case "作废处理":
                                ls_bill_type = "门店要货作废";
                                // Void entries need no server bill number. A 12-digit local
                                // timestamp in yyMMddHHmmss form serves as the id written to
                                // acceptid.
                                ls_statu = DateTime.Now.ToString("yyMMddHHmmss");
                                filterrows = datalist.FindAll(row => row.GetString("export") == ls_export);

                                break;
                        }

                        // A pre-filled ls_statu, which only void mode sets, skips the bill-number
                        // request. If is_proctype matches no case, both values stay empty and the
                        // action stops with the invalid-mode error.
                        if (ls_statu != String.Empty)
                        {
                        }
                        else
                        {
                            if (ls_bill_type_text == String.Empty)
                            {
                                MsgBox.ShowError("无效的处理方式");
                                return;

                            }
                            // The number prefix drops the first two characters of organ_code and
                            // adds the first two characters of that bill type's configured
                            // message. For example, organ_code "0105" gives "05" followed by those
                            // two characters. organ_code needs at least two characters or
                            // Substring throws.
                            ls_statu = zg.GetServerBillid(SYS.corpid, ls_bill_type_text, SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_bill_type_text, "message", ""), 2));
                            if (ls_statu == string.Empty)
                            {
                                MsgBox.ShowError("票据号获取失败!");
                                return;
                            }
                        }

                        // Header fields for billdata_fath. In void mode the header is built and
                        // collected but not inserted.
                        rs = new g.xdic();
                        rs["corpid"] = SYS.corpid;
                        rs["id"] = ls_statu;
                        rs["provider"] = ls_provider;
                        rs["contractid"] = ls_contract;
                        rs["export"] = ls_export;
                        rs["import"] = ls_import;
                        rs["sort"] = ls_sortid;
                        rs["busdate"] = DateTime.Today;
                        rs["operator"] = op_name;
                        rs["recdate"] = DateTime.Now;
                        rs["acctype"] = "A";
                        rs["acc"] = 0;
                        rs["sell_day"] = 0;
                        rs["bill_type"] = ls_bill_type;
                        rs["organ_code"] = SYS.organ_code;
                        rs["remark"] = ls_moreitem + "要货自动生成";


                        // Each request line is stamped with the new bill id in acceptid and takes
                        // cur_amou as its amount. It also gets the collection bill id in acckd
                        // (empty outside ordering mode), the depart in DrugCode, a fresh lowercase
                        // GUID in kd and tick 100.
                        foreach (var row in filterrows)
                        {
                            row["corpid"] = SYS.corpid;
                            row["acceptid"] = ls_statu;
                            row["amount"] = row["cur_amou"];
                            row["acckd"] = ls_is_verifi;
                            row["DrugCode"] = row["depart"];
                            row["kd"] = base_function.GenerateGUID().ToLower();
                            row["tick"] = 100;
                            row["bill_type"] = ls_bill_type;
                        }

                        // The column list picks which of the row's keys go into billdata_acc. This
                        // is written in every mode, including void.
                        sql_command = ForestJson.to_sql(filterrows,"billdata_acc", "replace", "corpid,id,code,barcode,acceptid,provider,amount,costprice,price,memprice,conversion,acckd,DrugCode,bill_type,kd,tick");
                        sql1.AppendLine(sql_command);

                        // Void mode stops at the billdata_acc entries. The other modes also write
                        // a header, aggregated lines and price and stock updates.
                        if (is_proctype != "作废处理")
                        {
                            sql_command = ForestJson.to_sql(rs, "billdata_fath", "", "corpid,id,provider,contractid,export,import,sort,busdate,operator,recdate,acctype,acc,sell_day,bill_type,organ_code,remark");
                            sql1.AppendLine(sql_command);



                            // The header's acctype is replaced with the provider's disc_type by
                            // joining provider on the group's provider code.
                            sql_command = $"update billdata_fath inner join provider on provider.code='{ls_provider}'\r\n" +
                                            "\t\t\t\t\t\t\t\tset billdata_fath.acctype=provider.disc_type\r\n" +
                                            "\t\t\t\t\t\t\t\twhere billdata_fath.id='" + ls_statu + "';";
                            sql1.AppendLine(sql_command);



                            rows.Clear();
                            // Lines are collapsed to one per product code, since several stores
                            // may request the same product within one group.
                            var maxgroup = filterrows.GroupBy(row => new Tuple<string>(row.GetString("code")));
                            foreach (var group in maxgroup)
                            {
                                ls_code = group.Key.Item1;

                                g.xdic varxdic_new = new g.xdic();
                                varxdic_new["corpid"] = SYS.corpid;
                                varxdic_new["id"] = ls_statu;
                                varxdic_new["code"] = ls_code;
                                varxdic_new["barcode"] = "";
                                varxdic_new["acceptid"] = "";
                                // The line quantity is the sum of amount, which was set from
                                // cur_amou above, over the group's rows with this code. For
                                // example, two stores asking 3 and 5 of the same code give one
                                // line of 8.
                                varxdic_new["amount"] = filterrows.Sum(row => row.GetString("code") == group.Key.Item1 ? row.GetDecimal("amount") : 0);
                                varxdic_new["costprice"] = 0;
                                varxdic_new["price"] = 0;
                                varxdic_new["memprice"] = 0;
                                varxdic_new["conversion"] = 0;
                                varxdic_new["kd"] = base_function.GenerateGUID().ToLower();
                                varxdic_new["tick"] = 100;
                                rows.Add(varxdic_new);
                            }
                            
                            

                            sql_command = ForestJson.to_sql(rows, "billdata_chi", "", "corpid,id,code,barcode,amount,costprice,price,conversion,tick,kd");
                            sql1.AppendLine(sql_command);


                            // Lines are written with zero prices and then filled from commodity:
                            // cost, retail and member price, conversion, tax rate and main barcode
                            // (or "" when it is null).
                            sql_command = $"update billdata_chi inner join commodity on commodity.code=billdata_chi.code\r\n" +
                                                "\t\t\t\t\t\t\t\tset billdata_chi.costprice=commodity.costprice,\r\n" +
                                                "\t\t\t\t\t\t\t\t\tbilldata_chi.price=commodity.price,\r\n" +
                                                "\t\t\t\t\t\t\t\t\tbilldata_chi.memprice=commodity.memprice,\r\n" +
                                                "\t\t\t\t\t\t\t\t\tbilldata_chi.conversion=commodity.conversion,\r\n" +
                                                "\t\t\t\t\t\t\t\t\tbilldata_chi.tax=commodity.incometax,\r\n" +
                                                "\t\t\t\t\t\t\t\t\tbilldata_chi.barcode=ifnull(commodity.main_barcode,'')\r\n" +
                                                "\t\t\t\t\t\t\t\twhere billdata_chi.id='" + ls_statu + "';";
                            sql1.AppendLine(sql_command);


                            // Stock amount and cost come from cur_stock summed per code. In both
                            // modes the department used is the rows' export column: ordering
                            // stores it in ls_import and distribution in ls_export.
                            sql_command = $"update billdata_chi inner join (select code,sum(amount) as amount,sum(sum_cost) as sum_cost from cur_stock where cur_stock.depart='{(is_proctype == "订货处理" ? ls_import : ls_export)}' group by code) as a1 on a1.code=billdata_chi.code\r\n" +
                                            "\t\t\t\t\t\t\t\tset billdata_chi.stock_amou=a1.amount,billdata_chi.stock_cost=a1.sum_cost\r\n" +
                                            "\t\t\t\t\t\t\t\twhere billdata_chi.id='" + ls_statu + "';";
                            sql1.AppendLine(sql_command);

                            // Ordering also folds this order into the day's collection bill
                            // (ls_is_verifi), using the billdata_acc rows just stamped with this
                            // order's id.
                            if ((is_proctype == "订货处理"))
                            {
                                // The first step adds zero-quantity collection lines for codes the
                                // collection bill does not have yet. The additive update below
                                // only touches existing lines, so new codes need a line to land on
                                // first.
                                sql_command = $"replace into billdata_chi(corpid,id,code,barcode,amount,costprice,price,conversion,acctype,jyfs,cost_statu,provider_list,tick,kd)\r\n" +
                                                    $"\t\t\t\t\t\t\t\t\tselect corpid,acckd as id,code,barcode,0 as amount,costprice,price,conversion,acctype,jyfs,cost_statu,provider_list,tick,kd from billdata_acc where acceptid='{ls_statu}'\r\n" +
                                                    "\t\t\t\t\t\t\t\t\t\tand not exists(select 1 from billdata_chi where billdata_chi.id=billdata_acc.acckd and billdata_chi.code=billdata_acc.code);";
                                sql1.AppendLine(sql_command);

                                // The collection bill header is copied from this order's header
                                // only when no header with that id exists. The first order of the
                                // day creates it, and later orders reuse it.
                                sql_command = $"insert into billdata_fath(corpid,id,provider,contractid,export,import,sort,busdate,operator,recdate,acctype,acc,sell_day,bill_type,organ_code,remark)\r\n" +
                                                    $"\t\t\t\t\t\t\t\t\tselect corpid,'{ls_is_verifi}' as id,provider,contractid,export,import,sort,busdate,operator,recdate,acctype,acc,sell_day,'商品采货单' as bill_type,organ_code,remark from billdata_fath \r\n" +
                                                    $"\t\t\t\t\t\t\t\t\t\twhere billdata_fath.id='{ls_statu}'\r\n" +
                                                    $"\t\t\t\t\t\t\t\t\t\t\tand not exists(select 1 from billdata_fath b1 where b1.id='{ls_is_verifi}');";
                                sql1.AppendLine(sql_command);


                                // Adds this order's summed quantities per code onto the collection
                                // lines. For example, an existing line of 10 plus 4 from this
                                // order becomes 14, and a line created at zero above ends at 4.
                                sql_command = $"update billdata_chi inner join (select code,sum(amount) as amount from billdata_acc where billdata_acc.acceptid='{ls_statu}' group by code) as a1 on a1.code=billdata_chi.code\r\n" +
                                                    "\t\t\t\t\t\t\t\t\tset billdata_chi.amount=billdata_chi.amount + ifnull(a1.amount,0)\r\n" +
                                                    $"\t\t\t\t\t\t\t\t\twhere billdata_chi.id='{ls_is_verifi}';";
                                sql1.AppendLine(sql_command);

                                // Collection lines take cost price and default provider from
                                // commodity.
                                sql_command = $"update billdata_chi inner join commodity on commodity.code=billdata_chi.code\r\n" +
                                                    "\t\t\t\t\t\t\t\t\tset billdata_chi.costprice=commodity.costprice,\r\n" +
                                                    "\t\t\t\t\t\t\t\t\t\tbilldata_chi.provider=commodity.provider\r\n" +
                                                    "\t\t\t\t\t\t\t\t\twhere billdata_chi.id='" + ls_is_verifi + "';";
                                sql1.AppendLine(sql_command);


                                // provider_list becomes a comma list of the organs whose
                                // departments (billdata_acc.drugcode joined to sys_depart)
                                // requested each code under this collection bill, counting each
                                // organ once per code.
                                sql_command = $"update billdata_chi set billdata_chi.provider_list=(select group_concat(organ) from (select sys_depart.organ,billdata_acc.code from billdata_acc,sys_depart where billdata_acc.acckd='{ls_is_verifi}' and sys_depart.code=billdata_acc.drugcode group by sys_depart.organ,billdata_acc.code) as a1 where a1.code=billdata_chi.code)\r\n" +
                                                  $"\t\t\t\t\t\t\t\t\twhere billdata_chi.id='{ls_is_verifi}';";
                                sql1.AppendLine(sql_command);
                            }
                                
                        }
                        

                        // Headers are collected in every mode so that the matching bills can be
                        // opened after a successful run.
                        fath.Add(rs);


                    }

                    // With no checked rows nothing was appended, so the length stays under 10 and
                    // the user is told there is nothing to generate.
                    if (sql1.Length < 10)
                    {
                        MsgBox.Show("无数据生成!");
                        return;
                    }
                    // All groups' statements go to ExecuteSQLTransaction in one call. On failure
                    // the error is shown and dw_report keeps its lines.
                    if (!zg.ExecuteSQLTransaction(sql1.ToString()))
                    {
                        MsgBox.ShowError(zg.ErrorMessage);
                        return;
                    }
                    else
                    {
                        MsgBox.Show("数据生成成功!");

                        // ls_bill_type holds the last group's type, which is the same for every
                        // group because the mode is fixed during the loop. So all headers are
                        // passed on.
                        filterrows = fath.FindAll(row => row.GetString("bill_type") == ls_bill_type);
                        if (filterrows != null && filterrows.Count > 0)
                        {
                            // Only orders and distribution bills open a follow-up window. Void
                            // headers carry "门店要货作废", which has no case here.
                            switch (ls_bill_type)
                            {
                                case "商品订货单":
                                    OpenChildWindow("w_bill_order", "M", "商品订货单", "", filterrows,true);
                                    break;
                                case "商品配送单":
                                    OpenChildWindow("w_bill_send", "M", "商品配送单", "", filterrows, true);
                                    break;
                            }
                        }


                        // The processed lines are cleared so the same selection cannot be
                        // generated twice without another refresh.
                        dw_report.SetRedrawOff();
                        dw_report.Reset();
                        dw_report.SetRedrawOn();
                    }


                    break;
                case "生成票据_OLD":
                    
                    
                    // Dispatches by mode to the routines below, each inside try/finally so the
                    // progress text is cleared even when generation throws.
                    if (is_proctype == "订货处理")
                    {
                        try
                        {
                            u_infobox.setinfo("正在生成订单...");

                            // A true result clears is_uuid, so the next 刷新数据 generates a new
                            // search key.
                            if (GenerateOrderID()) is_uuid = string.Empty;
                            

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("订单生成失败：" + ex.Message);
                        }
                        finally
                        {
                            u_infobox.setinfo("");
                        }

                    }

                    // Distribution uses GenerateMoveID with no forced type, so the configured or
                    // chosen bill type applies.
                    if (is_proctype == "配送处理")
                    {
                        try
                        {
                            u_infobox.setinfo("正在生成配送单...");

                            GenerateMoveID("");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("配送单生成失败：" + ex.Message);
                        }
                        finally
                        {
                            u_infobox.setinfo("");
                        }
                    }

                    // Void mode calls SendapplyDataDelete, which asks for confirmation itself.
                    if (is_proctype == "作废处理")
                    {
                        try
                        {
                            u_infobox.setinfo("正在生成订单...");

                            SendapplyDataDelete();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("配送单生成失败：" + ex.Message);
                        }
                        finally
                        {
                            u_infobox.setinfo("");
                        }
                    }

                    break;
                // Forces wholesale distribution bills whatever the SendType setting is.
                case "生成批发配送单":
                    try
                    {
                        u_infobox.setinfo("正在生成订单...");

                        GenerateMoveID("商品批发配送单");

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("配送单生成失败：" + ex.Message);
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                    }

                    break;
                case "要货单重新复核":
                case "要货单转订单":
                    // Lists request bills (商品要货申请单 and 门店要货申请单) from the last seven days whose
                    // tre_date is today or later. Per bill it gives line count, total quantity and
                    // cost and retail totals.
                    sql_command = $"select \r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.busdate,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.id,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.organ,\r\n" +
                                            "\t\t\t\t\t\t\tcount(billdata_chi.code) as nums,\r\n" +
                                            "\t\t\t\t\t\t\tsum(billdata_chi.amount) as amount,\r\n" +
                                            "\t\t\t\t\t\t\tsum(billdata_chi.amount * billdata_chi.costprice) as sum_cost,\r\n" +
                                            "\t\t\t\t\t\t\tsum(billdata_chi.amount * billdata_chi.price) as sum_price,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.operator,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.recdate,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.remark,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.provider\r\n" +
                                            "\t\t\t\t\t\tfrom billdata_fath,billdata_chi\r\n" +
                                            "\t\t\t\t\t\twhere billdata_fath.busdate>=date_add(now(),interval -7 day)\r\n" +
                                            "\t\t\t\t\t\t\tand billdata_fath.tre_date>=date_format(now(),'%Y-%m-%d')\r\n" +
                                            "\t\t\t\t\t\t\tand billdata_fath.bill_type in ('商品要货申请单','门店要货申请单')\r\n" +
                                            "\t\t\t\t\t\t\tand billdata_chi.id=billdata_fath.id\r\n" +
                                            "\t\t\t\t\t\tgroup by\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.busdate,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.id,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.organ,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.operator,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.recdate,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.remark,\r\n" +
                                            "\t\t\t\t\t\t\tbilldata_fath.provider";

                    rows = zg.GetSQLJSon(sql_command) as List<g.xdic>;

                    // The candidate bills go into the choose dialog through Tag, and the edited
                    // list with ifchoosed flags comes back through the same property.
                    w_basic_multiple_choose varChoose = new w_basic_multiple_choose();
                    varChoose.is_LibraryList = is_LibraryList;
                    varChoose.dataobject = "dw_bill_sendapply_fath_choose";
                    varChoose.is_corpid = SYS.corpid;
                    varChoose.Tag = rows;

                    DialogResult varResult = varChoose.ShowDialog();
                    if (varResult != DialogResult.OK) return;

                    // Tag is re-read after the dialog closes because it then holds the list the
                    // dialog returned. A cancel or a non-list result ends the action.
                    rows = varChoose.Tag as List<g.xdic>;
                    if (rows == null) return;

                    // Only bills ticked in the dialog are processed, and nothing happens when none
                    // are.
                    var checkrows = rows.FindAll(row => row.GetInt32("ifchoosed") == 1);
                    if (checkrows == null || !(checkrows.Count > 0)) return;
                    if (varAction == "要货单重新复核")
                    {
                        // Each bill is re-checked with its own separate statements. A failure
                        // stops the remaining bills, but bills already processed stay done.
                        foreach (var row in checkrows)
                        {
                            try
                            {
                                ls_export = row.GetString("id");
                                u_infobox.setinfo("正在重新复核:" + ls_export + "...");

                                // The bill's existing sendapply_info rows are deleted first, so
                                // the procedure below can write them again without duplicates.
                                sql_command = $"delete from sendapply_info where id='{ls_export}';";
                                if (!zg.ExecuteSQL(sql_command))
                                {
                                    MsgBox.ShowError(zg.ErrorMessage);
                                    return;
                                }



                                // The procedure is called with corp id, bill id, operator name,
                                // organ code and the literal action "treasurer".
                                sql_command = $"execute up_sendapply_treasurer '{SYS.corpid}','{ls_export}','{op_name}','{SYS.organ_code}','treasurer'";
                                if (!zg.ExecuteProc(sql_command))
                                {
                                    MsgBox.ShowError(zg.ErrorMessage);
                                    return;
                                }

                            }
                            finally
                            {
                                // The finally clears the progress text on the error returns too,
                                // not only after a successful pass.
                                u_infobox.setinfo("");
                            }
                        }
                        MsgBox.Show("票据重新复核成功!");
                    }
                    else
                    {
                        try
                        {
                            u_infobox.setinfo("正在生成订单...");

                            // All selected bill ids go to the procedure as one comma-separated
                            // billid parameter.
                            ls_sendapply = string.Join(",", checkrows.Select(row => row.GetString("id")));

                            g.xdic varPara = new g.xdic {
                                                            { "corpid", SYS.corpid },
                                                            { "billid", ls_sendapply },
                                                            { "operator", op_name }
                                                        };
                            ls_export = zg.GetProcResult("up_sendapply_toorder", varPara);


                            // The proc result is treated as a comma list of new order ids. Unless
                            // IsCompleted is 1 and the text has at least 10 characters, the branch
                            // is skipped with no message.
                            if (zg.IsCompleted == 1 && ls_export.Length >= 10)
                            {
                                // Line breaks are stripped and each id is quoted for an IN list.
                                // For example "DH01,DH02\n" becomes "'DH01','DH02'", which filters
                                // the order window to the new orders.
                                ls_export = "'" + ls_export.Replace("\r\n", "").Replace("\n", "").Replace(",", "','") + "'";
                                as_appfath = string.Format(" and billdata_fath.id in ({0}) ", ls_export);

                                MsgBox.Show("要货单转订单成功!");
                                OpenChildWindow("w_bill_order", "M", "商品订单管理", as_appfath);
                            }
                        }
                        finally
                        {
                            u_infobox.setinfo("");
                        }
                    }


                    break;
                case "导出EXCEL分货单":

                    // The organ columns of the sheet come from the ticked dw_1 rows.
                    List<g.xdic> list = dw_1.ExportJson(1, dw_1.RowCount, "ifchoosed=1", "");
                    List<g.xdic> check_list = null;

                    // Detail lines are exported from dw_report only outside ordering mode, and
                    // then all rows, not only ticked ones. In ordering mode datalist stays null
                    // and ExportFHD returns at its null check.
                    if (is_proctype != "订货处理")
                    {
                        datalist = dw_report.ExportJson(1, dw_report.RowCount, "", "");
                    }

                    // Loads active departments (state 正常, grade 是) so each selected organ can be
                    // mapped to its department codes.
                    sql_command = "select * from sys_depart where state='正常' and grade='是'";
                    check_list = zg.GetSQLJSon(sql_command) as List<g.xdic>;
                    foreach (var organrow in list)
                    {
                        organrow["code"] = organrow["organ"];
                        // Each organ row gets its departments as a comma list, for example
                        // "D1,D2". ExportFHD splits it to decide which detail lines count toward
                        // that organ's column.
                        organrow["sys_depart"] = string.Join(",", check_list.FindAll(row => row.GetString("organ") == organrow.GetString("organ")).Select(row1 => row1.GetString("code")));
                    }

                    // The template workbook is read from bill_excel\<organ_code> under the
                    // application path, so every organ needs its own copy.
                    string ls_tmpFile = Jalmevik.NoName.ApplicationPath + @"\bill_excel\" + SYS.organ_code + @"\门店商品缺货统计.xlsx";

                    ExportFHD(ls_tmpFile, datalist, list);
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;

            }
            
        }

        /// <summary>
        /// 转换EXCEL表格
        /// </summary>
        public void ExportFHD(string ls_tmpFile,List<g.xdic> list,List<g.xdic> config = null)
        {
            // il_row is the zero-based sheet row of the first product (Excel row 5). il_first is
            // the caption row, with organ names one row above it.
            int i = 0;
            int il_row = 4;
            int il_cell = 1;
            int il_first = 3;

            List<g.xdic> rows = new List<g.xdic>();
            string new_organ = string.Empty;
            string ls_mode = string.Empty;

            // A null detail list ends the export before any workbook is loaded.
            if (list == null) return;

            // One sheet row per distinct combination of code, barcode, name, spec, unit and sort.
            // Rows that share a code but differ in any of the others produce separate lines.
            var varGroupRow = list != null ? list.GroupBy(row => new Tuple<string, string, string, string, string, string>(row.GetString("code")
                                                                                                                            , row.GetString("barcode")
                                                                                                                            , row.GetString("name")
                                                                                                                            , row.GetString("spec")
                                                                                                                            , row.GetString("unit")
                                                                                                                            , row.GetString("sort"))) : null;



            // The spreadsheet control is created only once and then reused, so each export loads
            // the template into the same control.
            if (spc == null) spc = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
            spc.LoadDocument(ls_tmpFile);
            Worksheet worksheet = spc.Document.Worksheets[0];


            foreach (var group1 in varGroupRow)
            {
                g.xdic varxdic = new g.xdic();

                varxdic["code"] = group1.Key.Item1;
                varxdic["barcode"] = group1.Key.Item2;
                varxdic["name"] = group1.Key.Item3;
                varxdic["spec"] = group1.Key.Item4;
                varxdic["unit"] = group1.Key.Item5;
                varxdic["sort"] = group1.Key.Item6;

                rows.Add(varxdic);
                // Every product dictionary holds exactly six keys, so i ends at 6 and the first
                // organ column is zero-based 7 (column H). With no products the loop never runs.
                i = varxdic.Keys.Count;
            }

            foreach (var row in rows)
            {
                il_cell = i + 1;
                // Column A gets a running number starting at 1, and columns B to G get the six
                // product fields.
                worksheet[il_row, 0].Value = il_row - 4 + 1;
                worksheet[il_row, 1].Value = row.GetString("code");
                worksheet[il_row, 2].Value = row.GetString("barcode");
                worksheet[il_row, 3].Value = row.GetString("name");
                worksheet[il_row, 4].Value = row.GetString("spec");
                worksheet[il_row, 5].Value = row.GetString("unit");
                worksheet[il_row, 6].Value = row.GetString("sort");
                // Each organ in config takes two adjacent columns: requested quantity and an empty
                // allocated quantity. config must not be null when products exist.
                foreach (g.xdic rs in config)
                {
                    ls_mode = rs.GetString("organ");

                    // An organ's requested quantity is the sum of amount over detail lines with
                    // this code whose depart is one of that organ's departments. For example, with
                    // sys_depart "D1,D2" and lines D1=3, D3=4, D2=2, it writes 5.
                    row["apply_amou_" + ls_mode] = list.FindAll(row1 => row1.GetString("code") == row.GetString("code"))?.Sum(row1 => row1.GetString("depart") != string.Empty && rs.GetString("sys_depart").Split(',').Contains(row1.GetString("depart")) ? row1.GetDecimal("amount") : 0);
                    row["amount_" + ls_mode] = null;
                    worksheet[il_row, il_cell].Value = row.GetString("apply_amou_" + ls_mode);
                    // Headers are written only while filling the first product row, because every
                    // row uses the same column positions.
                    if (il_row == 4)
                    {
                        Cell v_range = worksheet[il_first - 1, il_cell + 1];
                        worksheet.MergeCells(v_range, MergeCellsMode.ByColumns);

                        // The organ code goes on the row above the captions. "申请数量" (requested)
                        // and "实配数量" (allocated) go in its two columns.
                        worksheet[il_first - 1, il_cell].Value = rs.GetString("organ");
                        worksheet[il_first, il_cell].Value = "申请数量";
                        worksheet[il_first, il_cell + 1].Value = "实配数量";
                    }

                    // Moves to the next organ's pair. For example, organs A and B fill H/I and
                    // J/K.
                    il_cell += 2;
                }
                il_row++;

            }


            // The filled workbook is shown in an editor dialog. Nothing is saved to disk here.
            var maintest = new w_basic_spceditor();
            maintest.spc = spc;
            maintest.ShowDialog();

        }

        /// <summary>
        /// 生成订单(按照订货单路线)
        /// </summary>
        /// <returns>True成功 False失败</returns>
        public bool GenerateOrderID()
        {
            string ls_export = string.Empty;
            string ls_import = string.Empty;

            string ls_group = string.Empty;
            string ls_group_provider = string.Empty;
            string ls_group_contract = string.Empty;
            string ls_provider = string.Empty;
            string ls_contract = string.Empty;

            string ls_code = string.Empty;
            double ll_amount = 0;

            string new_organ = string.Empty;

            string varSQLCommand = string.Empty;
            StringBuilder sql1 = new StringBuilder();

            string ls_dh_barcode = string.Empty;
            double ll_imcomeprice = 0;
            double ld_ent_price = 0;
            double ll_conversion = 0;
            double ld_cost_statu = 0;

            string ls_bill_type = "bill_111";
            string ls_chi_type = "PS";

            List<g.xdic> fathlist = new List<g.xdic>();

            g.xdic varxdic = new g.xdic();

            string varSqlCommand = string.Empty;
            // Only the ticked organs are used. Their codes are quoted for SQL, for example
            // "'A01','A02'", and reused in the remark and the distribution query.
            var rows = dw_1.ExportJson(1, dw_1.RowCount, "ifchoosed=1", "");
            string ls_member = "'" + string.Join("','", rows.Select(row => row.GetString("organ"))) + "'";                          //有效门店


            string new_ids = string.Empty;

            int tick = 100;

            int order_sort = 4;

            // Fills empty export departments on sendapply_data: first from sell_data in the store
            // organ's S2 departments, then its M1/M2/M4 departments, then any graded S2 or M
            // department. Empty depart values are filled the same way from the requesting organ.
            // Each update only touches rows still empty, so earlier rules win.
            varSqlCommand = "\r\nupdate sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.store_organ and sys_depart.nature='S2' \r\n" +
                             "\t\tinner join sell_data on sell_data.code=sendapply_data.code and sell_data.organ=sendapply_data.store_organ and sell_data.depart=sys_depart.code\r\n" +
                             "\tset sendapply_data.export=sell_data.depart\r\n" +
                             "\twhere sendapply_data.export='';\r\n" +
                             "\t\r\n" +
                             "update sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.store_organ and sys_depart.nature in ('M1','M2','M4') \r\n" +
                             "\t\tinner join sell_data on sell_data.code=sendapply_data.code and sell_data.organ=sendapply_data.store_organ and sell_data.depart=sys_depart.code\r\n" +
                             "\tset sendapply_data.export=sell_data.depart\r\n" +
                             "\twhere sendapply_data.export='';\r\n" +
                             "\t\r\n" +
                             "update sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.store_organ and sys_depart.nature='S2' and sys_depart.grade='是'\r\n" +
                             "\tset sendapply_data.export=sys_depart.code\r\n" +
                             "\twhere sendapply_data.export='';\r\n" +
                             "\t\r\n" +
                             "update sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.store_organ and sys_depart.nature in ('M1','M2','M4') and sys_depart.grade='是'\r\n" +
                             "\tset sendapply_data.export=sys_depart.code\r\n" +
                             "\twhere sendapply_data.export='';\r\n" +
                             "\r\n" +
                             "\t\t\t\t\tupdate sendapply_data inner join sell_data on sell_data.code=sendapply_data.code and sell_data.organ=sendapply_data.organ\r\n" +
                             "\t\t\t\t\t\t\tset sendapply_data.depart=sell_data.depart\r\n" +
                             "\t\t\t\t\t\twhere sendapply_data.depart='';\r\n" +
                             "\r\n" +
                             "\t\t\t\t\tupdate sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.organ and sys_depart.grade='是' and sys_depart.nature in ('M1','M2','M4')\r\n" +
                             "\t\t\t\t\t\t\tset sendapply_data.depart=sys_depart.code\r\n" +
                             "\t\t\t\t\t\twhere sendapply_data.depart='';\r\n" +
                             "\r\n" +
                             "\t\t\t\t\tupdate sendapply_data inner join sys_depart on sys_depart.organ=sendapply_data.organ and sys_depart.grade='是' and sys_depart.nature in ('S2')\r\n" +
                             "\t\t\t\t\t\t\tset sendapply_data.depart=sys_depart.code\r\n" +
                             "\t\t\t\t\t\twhere sendapply_data.depart='';\r\n" +
                             "\t\t\t\t\t";
            // This fill runs in its own transaction before the bills are built and its result is
            // not checked. It stays applied even when generation later fails.
            zg.ExecuteSQLTransaction(varSqlCommand);

            // dw_report is sorted by department, provider and contract. Later exports then return
            // lines in that order and tick values rise along it.
            dw_report.SetSort("depart A,provider A,contractid A");
            dw_report.Sort();

            // The remark records the quoted store list, for example "门店:'A01','A02'", and every
            // order header created below carries it.
            string ls_remark = "门店:" + ls_member;
            for (int i = 1; i <= dw_report.RowCount; i++)
            {
                ls_code = dw_report.IsItemNull(i, "code") ? string.Empty : dw_report.GetItemString(i, "code");


                if (ls_code == string.Empty) continue;
                if (ls_code != string.Empty) break;

                ll_amount = dw_report.IsItemNull(i, "order_amou") ? 0 : dw_report.GetItemDouble(i, "order_amou");

                if (ll_amount > 0)
                {
                    ls_import = dw_report.IsItemNull(i, "depart") ? string.Empty : dw_report.GetItemString(i, "depart");
                    ls_provider = dw_report.IsItemNull(i, "provider") ? string.Empty : dw_report.GetItemString(i, "provider");
                    ls_contract = dw_report.IsItemNull(i, "contractid") ? string.Empty : dw_report.GetItemString(i, "contractid");
                    if (ls_group != ls_import || ls_group_provider != ls_provider || ls_group_contract != ls_contract)
                    {
                        new_ids = zg.GetServerBillid(SYS.corpid, "bill_017", g.xapi.right(SYS.organ_code, 2) + "DH");
                        ls_group_provider = ls_provider;
                        ls_group = ls_import;
                        ls_group_contract = ls_contract;
                        varSqlCommand = string.Format("insert into billdata_fath(corpid,id,provider,contractid,import,busdate,operator,recdate,remark,acctype,organ_code,bill_type)\r\n" +
                                                    "\t\t\t\t\t\tselect '{0}','{1}' as id,'{2}' as provider,'{3}' as contractid,'{4}' as import,\r\n" +
                                                    "\t\t\t\t\t\t\tdate_format(now(),'%Y-%m-%d') as busdate ,'{5}' as operator,now() as recdate,'{6}' as remark,disc_type,'{7}' as organ_code,'商品订货单' from provider where code='{2}';", SYS.corpid, new_ids, ls_group_provider, ls_group_contract, ls_group, op_name, ls_remark, SYS.organ_code);
                        sql1.Append(varSqlCommand);
                    }

                    ls_dh_barcode = dw_report.IsItemNull(i, "main_barcode") ? string.Empty : dw_report.GetItemString(i, "main_barcode");
                    ll_imcomeprice = dw_report.IsItemNull(i, "imcomeprice") ? 0 : dw_report.GetItemDouble(i, "imcomeprice");
                    ld_ent_price = dw_report.IsItemNull(i, "price") ? 0 : dw_report.GetItemDouble(i, "price");
                    ll_conversion = dw_report.IsItemNull(i, "conversion") ? 0 : dw_report.GetItemDouble(i, "conversion");
                    ld_cost_statu = dw_report.IsItemNull(i, "cost_statu") ? 0 : dw_report.GetItemDouble(i, "cost_statu");

                    varSqlCommand = string.Format("insert into billdata_chi(corpid,id,code,barcode,amount,costprice,price,conversion,acctype,jyfs,cost_statu,tick,kd)\r\n" +
                                                "\t\t\t\t\tselect \r\n" +
                                                "\t\t\t\t\t\t'{0}' as corpid,\r\n" +
                                                "\t\t\t\t\t\t'{1}' as id,\r\n" +
                                                "\t\t\t\t\t\t'{2}' as code,\r\n" +
                                                "\t\t\t\t\t\t'{3}' as barcode,\r\n" +
                                                "\t\t\t\t\t\t{4} as amount,\r\n" +
                                                "\t\t\t\t\t\t{5} as costprice,\r\n" +
                                                "\t\t\t\t\t\t{6} as price,\r\n" +
                                                "\t\t\t\t\t\t{7} as conversion,\r\n" +
                                                "\t\t\t\t\t\tdisc_type,\r\n" +
                                                "\t\t\t\t\t\tjyfs,\r\n" +
                                                "\t\t\t\t\t\t{8},\r\n" +
                                                "\t\t\t\t\t\t{9},\r\n" +
                                                "\t\t\t\t\t\tuuid() \r\n" +
                                                "\t\t\t\t\tfrom provider where code='{10}';", SYS.corpid, new_ids, ls_code, ls_dh_barcode, ll_amount, ll_imcomeprice, ld_ent_price, ll_conversion, ld_cost_statu, i * 100, ls_group_provider);
                    sql1.Append(varSqlCommand);


                }
                
            }


            // Takes every dw_report row with a product code, ticked or not. Without any, the
            // method returns false, after the department fill above has already run.
            rows = dw_report.ExportJson(1, dw_report.RowCount, "", "").FindAll(row => row.GetString("code") != string.Empty);        //获取所有要货处理的数据

            if (rows == null || !(rows.Count > 0)) return false;

            // One order per (department, provider, contract). The department becomes the order's
            // import side.
            var group2 = rows.GroupBy(row => new Tuple<string, string, string>(row.GetString("depart"), row.GetString("provider"), row.GetString("contractid")));



            foreach (var group1 in group2)
            {
                //获取供应商 [code,name,jyfs,disc_type,change_rate]
                new_ids = zg.GetServerBillid(SYS.corpid, "bill_017", g.xapi.right(SYS.organ_code, 2) + "DH");

                // The provider row becomes the header dictionary, which brings its disc_type and
                // jyfs along. A group whose provider is not found is skipped with no header or
                // lines.
                varSqlCommand = "select * from provider where code='" + group1.Key.Item2 + "'";
                var return_list = zg.GetSQLJSon(varSqlCommand) as List<g.xdic>;
                if (return_list == null || !(return_list.Count > 0)) continue;
                varxdic = return_list.FirstOrDefault();
                varxdic["corpid"] = SYS.corpid;
                varxdic["id"] = new_ids;
                varxdic["provider"] = group1.Key.Item2;
                varxdic["contractid"] = group1.Key.Item3;
                varxdic["import"] = group1.Key.Item1;
                varxdic["busdate"] = DateTime.Today;
                varxdic["operator"] = op_name;
                varxdic["recdate"] = DateTime.Now;
                varxdic["remark"] = ls_remark + "门店要货处理自动生成";
                // The order's account type is taken from the provider's disc_type.
                varxdic["acctype"] = varxdic["disc_type"];
                varxdic["organ_code"] = SYS.organ_code;
                varxdic["bill_type"] = "商品订货单";
                varxdic["billid"] = new_ids;
                // fathlist collects the order headers. Their ids decide which sendapply_info rows
                // are marked processed at the end.
                fathlist.Add(varxdic);


                //生成主单语句
                varSQLCommand = ForestJson.to_sql(varxdic, "billdata_fath", "", "corpid,id,provider,contractid,import,busdate,operator,recdate,remark,acctype,organ_code,bill_type");
                sql1.AppendLine(varSQLCommand);




                // The group's lines are re-selected by matching the header's provider, import and
                // contract against each row.
                var chilist = rows.FindAll(row => row.GetString("provider") == varxdic.GetString("provider")
                                            && row.GetString("depart") == varxdic.GetString("import")
                                            && row.GetString("contractid") == varxdic.GetString("contractid"));

                foreach (var row in chilist)
                {
                    row["corpid"] = SYS.corpid;
                    row["id"] = new_ids;
                    // A null barcode falls back to main_barcode, while an empty string is kept as
                    // it is.
                    row["barcode"] = row["barcode"] != null ? row["barcode"] : row["main_barcode"];
                    row["jyfs"] = varxdic.GetString("jyfs");
                    row["acctype"] = varxdic.GetString("acctype");
                    // tick is not reset between orders, so numbering continues across bills. For
                    // example, a first order gets 100 and 110 and the next starts at 120.
                    row["tick"] = tick;
                    row["kd"] = base_function.GenerateGUID();

                    tick = tick + 10;
                }


                varSQLCommand = ForestJson.to_sql(chilist, "billdata_chi", "", "corpid,id,code,barcode,amount,costprice,price,conversion,acctype,jyfs,cost_statu,tick,kd");
                sql1.AppendLine(varSQLCommand);

                //生成分货单
                varxdic["id"] = new_ids;
                // The split bill (分货单) reuses the header dictionary. It gets export equal to the
                // order's import department and keeps the order's id, while appid and billid point
                // back to the order. fathlist holds the same object, but only its unchanged id is
                // read later.
                varxdic["export"] = varxdic.GetString("import");
                varxdic["remark"] = varxdic.GetString("billid") + "分货单";
                varxdic["acc"] = 0;
                varxdic["appid"] = varxdic.GetString("billid");
                varxdic["bill_type"] = "商品分货单";

                // The split header goes to billapply_fath, separate from the billdata_fath order
                // header, so both can share the id.
                varSQLCommand = ForestJson.to_sql(varxdic, "billapply_fath", "", "corpid,id,billid,export,busdate,operator,recdate,remark,acctype,jyfs,acc,moreorgan,appid,bill_type,organ_code");
                sql1.AppendLine(varSQLCommand);

                // Split lines sum this session's open request quantities (statu 0, state 1,
                // matching searchkey) per organ, department and code, for codes present in the
                // order. That EXISTS check sees the order lines because they were appended earlier
                // to the same batch.
                varSQLCommand = string.Format("insert into billapply_chi(corpid,id,organ,depart,code,barcode,provider,order_amou,amount,costprice,spec_costprice,price,memprice,spec_price,kd,tick)\r\n" +
                                                "\t\t\t\t\tselect\r\n" +
                                                "\t\t\t\t\t\t'{0}' as corpid,\r\n" +
                                                "\t\t\t\t\t\t'{1}' as id,\r\n" +
                                                "\t\t\t\t\t\tsendapply_info.organ,\r\n" +
                                                "\t\t\t\t\t\tsendapply_info.depart,\r\n" +
                                                "\t\t\t\t\t\tsendapply_info.code,\r\n" +
                                                "\t\t\t\t\t\tifnull(commodity.main_barcode,''),\r\n" +
                                                "\t\t\t\t\t\tcommodity.provider,\r\n" +
                                                "\t\t\t\t\t\tsum(sendapply_info.amount),\r\n" +
                                                "\t\t\t\t\t\tsum(sendapply_info.amount),\r\n" +
                                                "\t\t\t\t\t\tcommodity.costprice,\r\n" +
                                                "\t\t\t\t\t\t0 as spec_costprice,\r\n" +
                                                "\t\t\t\t\t\tcommodity.price,\r\n" +
                                                "\t\t\t\t\t\tcommodity.memprice,\r\n" +
                                                "\t\t\t\t\t\t0 as spec_price,\r\n" +
                                                "\t\t\t\t\t\tuuid() as kd,\r\n" +
                                                "\t\t\t\t\t\t100 as tick\r\n" +
                                                "\t\t\t\t\tfrom sendapply_info,commodity\r\n" +
                                                "\t\t\t\t\twhere sendapply_info.searchkey='{2}' and sendapply_info.statu=0 and sendapply_info.state=1\r\n" +
                                                "\t\t\t\t\t\tand commodity.code=sendapply_info.code\r\n" +
                                                "\t\t\t\t\t\tand exists(select 1 from billdata_chi where billdata_chi.id='{3}' and billdata_chi.code=sendapply_info.code)\r\n" +
                                                "\t\t\t\t\tgroup by\r\n" +
                                                "\t\t\t\t\t\tsendapply_info.organ,\r\n" +
                                                "\t\t\t\t\t\tsendapply_info.depart,\r\n" +
                                                "\t\t\t\t\t\tsendapply_info.code,\r\n" +
                                                "\t\t\t\t\t\tifnull(commodity.main_barcode,''),\r\n" +
                                                "\t\t\t\t\t\tcommodity.provider,\r\n" +
                                                "\t\t\t\t\t\tcommodity.costprice,\r\n" +
                                                "\t\t\t\t\t\tcommodity.price,\r\n" +
                                                "\t\t\t\t\t\tcommodity.memprice\r\n" +
                                                "\t\t\t\t\torder by sendapply_info.code,sendapply_info.organ,sendapply_info.depart;", SYS.corpid, new_ids, is_uuid, varxdic.GetString("billid"));
                sql1.AppendLine(varSQLCommand);

            }

            //开始生成配送单的部分

            string ls_ordermove = String.Empty;
            string ls_sortdata = String.Empty;

            string ls_billtype = String.Empty;
            int ll_sort = 0;

            // Distribution bills are generated alongside the orders only when OrderGenMoveID is
            // YES, compared case-insensitively. The registered default is NO.
            ls_ordermove = GetWindowConfig("", "OrderGenMoveID", "message", "").ToUpper();
            if (ls_ordermove == "YES")
            {
                rows = dw_1.ExportJson(1, dw_1.RowCount, "ifchoosed=1", "");
                ls_member = "'" + string.Join("','", rows.Select(row => row.GetString("organ"))) + "'";                          //有效门店

                ls_sortdata = GetWindowConfig("", "SORT_FJ", "message", "");
                // SORT_FJ sets the category prefix length, 4 by default. For example, "2" turns
                // sort "010203" into "01", so categories sharing those two characters end up on
                // one bill.
                if (base_function.IsNumber(ls_sortdata)) order_sort = int.Parse(ls_sortdata);


                // Reads the ticked organs' request rows that already have both export and depart,
                // with prices, tax, barcode and name from commodity and the shortened category as
                // sort.
                varSqlCommand = $"select \r\n" +
                                "\t\t\t\t\t\tsendapply_data.*,\r\n" +
                                $"\t\t\t\t\t\tsubstring(commodity.sort,1,{order_sort}) as sort,\r\n" +
                                "\t\t\t\t\t\tcommodity.costprice,\r\n" +
                                "\t\t\t\t\t\tcommodity.price,\r\n" +
                                "\t\t\t\t\t\tcommodity.memprice,\r\n" +
                                "\t\t\t\t\t\tcommodity.conversion,\r\n" +
                                "\t\t\t\t\t\tcommodity.incometax as tax,\r\n" +
                                "\t\t\t\t\t\tifnull(commodity.main_barcode,'') as barcode,\r\n" +
                                "\t\t\t\t\t\tcommodity.name\r\n" +
                                "\t\t\t\t\tfrom sendapply_data,commodity\r\n" +
                                $"\t\t\t\t\twhere sendapply_data.organ in ({ls_member}) and sendapply_data.export<>'' and sendapply_data.depart<>''\r\n" +
                                "\t\t\t\t\t\tand commodity.code=sendapply_data.code";

                rows = zg.GetSQLJSon(varSqlCommand) as List<g.xdic>;

                // One distribution bill per (export, depart, category prefix). The depart becomes
                // the bill's import side.
                var groupsend = rows.GroupBy(row => new Tuple<string, string, string>(row.GetString("export"), row.GetString("depart"), row.GetString("sort")));
                foreach (var add_group in groupsend)
                {

                    // The SendType setting picks the numbering: bill_010 with "PT" for one type,
                    // otherwise bill_111 with "PS". The prefix starts with organ_code's last two
                    // characters.
                    if (GetWindowConfig("", "SendType", "message", "") == "批发配送单")
                    {
                        
                        new_ids = zg.GetServerBillid(SYS.corpid, "bill_010", g.xapi.right(SYS.organ_code, 2) + "PT");

                        ls_billtype = "批发配送单";
                    }
                    else
                    {
                        new_ids = zg.GetServerBillid(SYS.corpid, ls_bill_type, g.xapi.right(SYS.organ_code, 2) + ls_chi_type);

                        ls_billtype = "商品配送单";
                    }
                    
                    varxdic = new g.xdic();
                    varxdic["corpid"] = SYS.corpid;
                    varxdic["id"] = new_ids;
                    varxdic["export"] = add_group.Key.Item1;
                    varxdic["import"] = add_group.Key.Item2;
                    varxdic["sort"] = add_group.Key.Item3;
                    varxdic["busdate"] = DateTime.Today;
                    varxdic["manager"] = "AUTO";
                    varxdic["operator"] = op_name;
                    varxdic["recdate"] = DateTime.Now;
                    varxdic["remark"] = "门店要货自动分货生成";
                    varxdic["organ_code"] = SYS.organ_code;
                    varxdic["bill_type"] = ls_billtype;

                    varSqlCommand = ForestJson.to_sql(varxdic, "billdata_fath", "", "corpid,id,export,import,busdate,operator,recdate,remark,organ_code,bill_type");
                    sql1.Append(varSqlCommand);

                    ls_export = add_group.Key.Item1;
                    ls_import = add_group.Key.Item2;
                    ll_sort = 100;


                    // The lines for this bill are ordered by product name, so tick numbers follow
                    // the name order.
                    var filterrows = rows.FindAll(row => row.GetString("export") == ls_export && row.GetString("depart") == ls_import && row.GetString("sort") == varxdic.GetString("sort"))
                                         .OrderBy(row => row.GetString("name"));


                    
                    foreach (var row in filterrows)
                    {
                        row["corpid"] = SYS.corpid;
                        row["id"] = new_ids;
                        row["acceptid"] = "";
                        row["contractid"] = "";
                        row["acctype"] = "A";
                        row["jyfs"] = "经销";
                        row["tick"] = ll_sort;          
                        row["kd"] = base_function.GenerateGUID().ToLower();

                        // tick restarts at 100 for each distribution bill and rises by 20, for
                        // example 100, 120, 140.
                        ll_sort += 20;
                    }

                    varSqlCommand = ForestJson.to_sql(filterrows, "billdata_chi", "mariadb", "corpid,id,code,barcode,acceptid,provider,amount,costprice,price,makedate,validate,conversion,contractid,acctype,jyfs,tax,tick,kd");
                    sql1.AppendLine(varSqlCommand);


                    if (ls_billtype == "商品批发配送单")
                    {
                        varSqlCommand = $"select organ from sys_depart where code='{varxdic.GetString("import")}'";
                        new_organ = zg.GetString(varSqlCommand);

                        varSqlCommand = $"update billdata_chi set billdata_chi.batch_price=round(billdata_chi.costprice " +
                                        $"\r\n\t\t\t\t\t\t\t* ifnull((select (100 + batch_comm.rate) * 0.01 from batch_comm,commodity where commodity.code=billdata_chi.code and batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品类别' and batch_comm.provider='{new_organ}' and commodity.sort like concat(batch_comm.code,'%') order by length(batch_comm.code) desc limit 1),1),4)\r\n" +
                                        $"\t\t\t\t\t\t\twhere billdata_chi.id='{new_ids}';";
                        sql1.AppendLine(varSqlCommand);

                        varSqlCommand = $"update billdata_chi inner join batch_comm on batch_comm.code=billdata_chi.code and batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品编号'" +
                                        $"\r\n\t\t\t\t\t\t\tset billdata_chi.batch_price=round(billdata_chi.costprice * (1 + batch_comm.rate * 0.01),4)" +
                                        $"\r\n\t\t\t\t\t\t\twhere billdata_chi.id='{new_ids}';";
                        sql1.AppendLine(varSqlCommand);

                        varSqlCommand = $"update billdata_chi set billdata_chi.batch_price=billdata_chi.costprice where billdata_chi.id='{new_ids}' and ifnull(billdata_chi.costprice,0)<=0;";
                        sql1.AppendLine(varSqlCommand);
                    }



                }
            }
            


            if (sql1.Length > 0)
            {
                // Marks this session's open request rows as processed (statu=1), but only for
                // codes that appear in one of the generated orders. Requests for codes left out
                // stay open for a later run.
                varSqlCommand = $"update sendapply_info set statu=1 where searchkey='{is_uuid}' and statu=0 and state=1 and exists(select 1 from billdata_chi where billdata_chi.id in ('{string.Join("','", fathlist.Select(row => row.GetString("id")))}') and billdata_chi.code=sendapply_info.code);";
                sql1.Append(varSqlCommand);

                

                try
                {
                    // Orders, split bills, distribution bills and the status update all go through
                    // one ExecuteSQLTransaction call. dw_report is cleared only on success.
                    if (!zg.ExecuteSQLTransaction(sql1.ToString()))
                    {
                        MessageBox.Show("订单生成失败：" + zg.ErrorMessage);
                        return false;
                    }
                    else
                    {

                        MessageBox.Show("数据已生成!");
                        dw_report.Reset();
                    }

                }
                catch (Exception ex)
                {
                    MsgBox.Show("订单生成失败:" + ex.Message);
                }
            }
            return true;
            
        }

        /// <summary>
        /// 生成配送发货票
        /// </summary>
        /// <returns>True成功 False失败</returns>
        public bool GenerateMoveID(string as_bill_type = "")
        {
            StringBuilder sql1 = new StringBuilder();
            

            string ls_export = string.Empty, ls_import = string.Empty;
            string ls_groupid = string.Empty;

            string ls_code = string.Empty;
            string ls_contract = string.Empty;

            double ll_amount = 0;

            string ssql = string.Empty;

            string ls_billid;

            string new_ids = String.Empty;
            string ls_organ = string.Empty;
            string new_organ = string.Empty;

            DateTime varmakedate = new DateTime(1900, 1, 1);
            DateTime varvalidate = new DateTime(1900, 1, 1);



            int tick = 1;

            List<string> ls_billlist = new List<string>();

            string in_bill_type = "商品配送单";


            List<g.xdic> list = new List<g.xdic>();

            List<g.xdic> rows = null;

            string bill_text = "bill_111";
            string bill_code = "PS";

            // For this one corpid value the user picks the bill type in a single-choice dialog and
            // confirms it. Cancelling at any step returns false with nothing generated.
            if (SYS.corpid == "501671")
            {
                list.Add(new g.xdic { { "code", "商品配送单" }, { "name", "商品配送单" } });
                list.Add(new g.xdic { { "code", "批发配送单" }, { "name", "批发配送单" } });

                w_basic_single_choose choose = new w_basic_single_choose();
                choose.is_LibraryList = is_LibraryList;
                choose.DataWindowObject = "dw_basic_single_choose";
                choose.Tag = list;
                if (choose.ShowDialog() != DialogResult.OK) return false;

                g.xdic varxdic = choose.Tag as g.xdic;
                if (varxdic == null) return false;

                in_bill_type = varxdic.GetString("code");
                if (in_bill_type == string.Empty) return false;


                if (MessageBox.Show("是否确认生成" + in_bill_type + "?", "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return false;

                // The choice is mapped onto the bill_type stored in headers: "商品配送单" stays as it
                // is and "批发配送单" becomes "商品批发配送单".
                in_bill_type = in_bill_type == "商品配送单" ? "商品配送单" : "商品批发配送单";


            }

            // A caller asking for wholesale bills switches the numbering to bill_010 with "PT",
            // whatever was chosen above.
            if (as_bill_type == "商品批发配送单")
            {
                bill_text = "bill_010";
                in_bill_type = "商品批发配送单";
                bill_code = "PT";

            }



            // Sorting by export, import, groupid and sort puts each bill's lines together and in a
            // stable order in the export below.
            dw_report.SetSort("export A,import A,groupid A,sort A");
            dw_report.Sort();

            // Only lines with a positive order_amou and both departments filled are used.
            rows = dw_report.ExportJson(1, dw_report.RowCount, "order_amou>0 and export<>'' and import<>''", "");
            var group2 = rows.GroupBy(row => new Tuple<string, string, string>(row.GetString("export"), row.GetString("import"), row.GetString("groupid")));
            foreach (var group1 in group2)
            {
                ls_export = group1.Key.Item1;
                ls_import = group1.Key.Item2;
                ls_groupid = group1.Key.Item3;


                // Wholesale applies when requested or when SendType says so. Once in_bill_type
                // becomes wholesale, the first condition stays true, so every later bill in this
                // run is wholesale too.
                if (in_bill_type == "商品批发配送单" || GetWindowConfig("w_sendapply_process", "SendType", "message", "") == "商品批发配送单")
                {
                    ls_billid = zg.GetServerBillid(SYS.corpid,"bill_010", g.xapi.right(SYS.organ_code, 2) + "PT");
                    
                    in_bill_type = "商品批发配送单";
                }
                else
                {
                    ls_billid = zg.GetServerBillid(SYS.corpid, bill_text, g.xapi.right(SYS.organ_code, 2) + bill_code);
                    
                    in_bill_type = "商品配送单";
                }

                
                // Every new bill id is collected. The provider and stock updates after the loop
                // are limited to these ids.
                ls_billlist.Add(ls_billid);

                var rs = new g.xdic();
                rs["corpid"] = SYS.corpid;
                rs["id"] = ls_billid;
                rs["export"] = ls_export;
                rs["import"] = ls_import;
                rs["sort"] = ls_groupid;
                rs["busdate"] = DateTime.Today;
                rs["manager"] = "AUTO";
                rs["operator"] = op_name;
                rs["recdate"] = DateTime.Now;
                rs["remark"] = "门店要货自动分货生成";
                rs["organ_code"] = SYS.organ_code;
                rs["bill_type"] = in_bill_type;


                ssql = ForestJson.to_sql(rs, "billdata_fath", "", "corpid,id,export,import,busdate,operator,recdate,remark,organ_code,bill_type");
                sql1.Append(ssql);


                var filterrows = rows.FindAll(row => row.GetString("export") == ls_export && row.GetString("import") == ls_import && row.GetString("groupid") == ls_groupid);

                foreach (var row in filterrows)
                {
                    // The quantity written to the bill is the edited order_amou, not the
                    // originally requested amount.
                    ll_amount = DictionaryExtensions.GetDouble(row, "order_amou");

                    row["corpid"] = SYS.corpid;
                    row["id"] = ls_billid;
                    row["barcode"] = row["main_barcode"];
                    row["acceptid"] = "";
                    row["amount"] = ll_amount;
                    // The bill's cost price comes from the line's imcomeprice column. The make and
                    // valid dates get the fixed DateTime values created at the top of the method.
                    row["costprice"] = row["imcomeprice"];
                    row["makedate"] = varmakedate;
                    row["validate"] = varvalidate;
                    row["contractid"] = "";
                    row["acctype"] = "A";
                    row["jyfs"] = "经销";
                    row["tax"] = "13";
                    // tick never changes inside this method, so every line gets 100.
                    row["tick"] = tick * 100;          

                    row["kd"] = base_function.GenerateGUID().ToLower();
                }

                ssql = ForestJson.to_sql(filterrows, "billdata_chi", "mariadb", "corpid,id,code,barcode,acceptid,provider,amount,costprice,price,makedate,validate,conversion,contractid,acctype,jyfs,tax,tick,kd");
                sql1.AppendLine(ssql);

                // Wholesale bills also get batch_price, the cost marked up by the rate in the
                // destination organ's 批发配送加点设置 rows. new_organ is the organ that owns the import
                // department.
                if (in_bill_type == "商品批发配送单")
                {
                    ssql = string.Format("select organ from sys_depart where code='{0}'", rs.GetString("import"));
                    new_organ = zg.GetString(ssql);

                    // The first pass uses the category rule with the longest code that prefixes
                    // the product's sort, or a multiplier of 1 when none matches. It rounds to 4
                    // decimals. For example, cost 10 and rate 8 give 10 × 1.08 = 10.8.
                    ssql = $"update billdata_chi set billdata_chi.batch_price=round(billdata_chi.costprice " +
                            $"\r\n\t\t\t\t\t\t* ifnull((select (100 + batch_comm.rate) * 0.01 from batch_comm,commodity where commodity.code=billdata_chi.code and batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品类别' and batch_comm.provider='{new_organ}' and commodity.sort like concat(batch_comm.code,'%') order by length(batch_comm.code) desc limit 1),1),4)" +
                            $"\r\n\t\t\t\t\t\twhere billdata_chi.id='{ls_billid}';";
                    sql1.AppendLine(ssql);

                    // Product-specific rules for the destination organ overwrite the category
                    // result. They also copy the rate into min_stock.
                    ssql = $"update billdata_chi inner join batch_comm on batch_comm.code=billdata_chi.code and batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品编号'" +
                            $"\r\n\t\t\t\t\t\tset billdata_chi.batch_price=round(billdata_chi.costprice * (1 + batch_comm.rate * 0.01),4),billdata_chi.min_stock=batch_comm.rate" +
                            $"\r\n\t\t\t\t\t\twhere billdata_chi.id='{ls_billid}' and batch_comm.provider=(select organ from sys_depart where code='{ls_import}');";
                    sql1.AppendLine(ssql);

                    // The category rule is applied again with the rate in min_stock, only for
                    // codes without a product-specific rule and only when no longer category
                    // prefix matches. The product rule above therefore keeps precedence.
                    ssql = $"update billdata_chi inner join batch_comm on batch_comm.bill_type='批发配送加点设置' and batch_comm.type='商品类别'" +
                            $"\r\n\t\t\t\t\t\tset billdata_chi.batch_price=round(billdata_chi.costprice * (1 + batch_comm.rate * 0.01),4),billdata_chi.min_stock=batch_comm.rate" +
                            $"\r\n\t\t\t\t\t\twhere billdata_chi.id='{ls_billid}' and batch_comm.provider=(select organ from sys_depart where code='{ls_import}') " +
                            $"\r\n\t\t\t\t\t\t\t  and billdata_chi.code in (select code from commodity where sort like concat(batch_comm.code,'%'))" +
                            $"\r\n\t\t\t\t\t\t\t  and not exists(select 1 from batch_comm b2 where b2.code=billdata_chi.code and b2.bill_type='批发配送加点设置' and b2.type='商品编号' and b2.provider=batch_comm.provider)" +
                            $"\r\n\t\t\t\t\t\t\t  and not exists(select 1 from batch_comm b3,commodity c3 where c3.code=billdata_chi.code and b3.bill_type='批发配送加点设置' and b3.type='商品类别' and b3.provider=batch_comm.provider and c3.sort like concat(b3.code,'%') and length(b3.code)>length(batch_comm.code));";
                    sql1.AppendLine(ssql);

                    // Lines whose cost is zero, negative or null get batch_price equal to the
                    // cost, which replaces any mark-up.
                    ssql = $"update billdata_chi set billdata_chi.batch_price=billdata_chi.costprice where billdata_chi.id='{ls_billid}' and ifnull(billdata_chi.costprice,0)<=0;";
                    sql1.AppendLine(ssql);
                }
            }



            // The collected ids are quoted for an IN list, for example "'PT01','PT02'".
            new_ids = $"'{string.Join("','", ls_billlist)}'";
            // Each line's acctype and jyfs are replaced from its provider, overriding the "A" and
            // "经销" values set on the rows above.
            ssql = $"update billdata_chi inner join provider on provider.code=billdata_chi.provider\r\n" +
                    $"\t\t\t\t\t\tset billdata_chi.acctype=provider.disc_type,billdata_chi.jyfs=provider.jyfs\r\n" +
                    $"\t\t\t\t\twhere billdata_chi.id in ({new_ids});";
            sql1.AppendLine(ssql);

            //更新库存量
            ssql = $"update billdata_chi inner join billdata_fath on billdata_chi.id=billdata_fath.id\r\n" +
                            $"\t\t\t\t\t\t\t\t\t\t\t\t\t\tinner join (select depart,code,sum(amount) as amount,sum(sum_cost) as sum_cost from cur_stock GROUP BY cur_stock.depart,cur_stock.code) as c1 on c1.code=billdata_chi.code and c1.depart=billdata_fath.export\r\n" +
                            $"\t\t\t\t\t\t\t\t\t\tset billdata_chi.stock_amou=c1.amount\r\n" +
                            $"\t\t\t\t\t\t\t\t\twhere billdata_chi.id in ({new_ids});";
            // stock_amou is the current stock of the code summed at the bill's export department,
            // taken from billdata_fath through the join.
            sql1.AppendLine(ssql);

            // The two updates above are appended unconditionally, so sql1 is never empty and the
            // transaction always runs.
            if (sql1.Length > 0)
            {
                try
                {
                    if (!zg.ExecuteSQLTransaction(sql1.ToString()))
                    {
                        MessageBox.Show("订单生成失败：" + zg.ErrorMessage);
                        return false;
                    }
                    else
                    {
                        MessageBox.Show("数据已生成");
                        dw_report.Reset();
                    }

                }
                catch (Exception ex)
                {
                    MsgBox.Show("订单生成失败:" + ex.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// 要货缺货作废
        /// </summary>
        public void SendapplyDataDelete()
        {
            string ls_organ = string.Empty, ls_codes = string.Empty;
            string varAction = string.Empty;
            string in_state = string.Empty;
            string varSqlCommand = string.Empty;
            double ld_value = 0;
            decimal ld_amount = 0;

            StringBuilder sql1 = new StringBuilder();

            // Nothing is voided unless the user confirms.
            if (!(MessageBox.Show("是否确认将选中的缺货信息作废?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)) return;

            for (int i = 1; i <= dw_report.RowCount; i++)
            {
                // Only ticked lines are voided.
                ld_value = dw_report.IsItemNull(i, "ifchoosed") ? 0 : dw_report.GetItemDouble(i, "ifchoosed");
                if (ld_value != 1) continue;

                in_state = dw_report.IsItemNull(i, "store_organ") ? string.Empty : dw_report.GetItemString(i, "store_organ");
                ls_organ = dw_report.IsItemNull(i, "organ") ? string.Empty : dw_report.GetItemString(i, "organ");
                ls_codes = dw_report.IsItemNull(i, "code") ? string.Empty : dw_report.GetItemString(i, "code");
                varAction = dw_report.IsItemNull(i, "import") ? "" : dw_report.GetItemString(i, "import");
                ld_amount = dw_report.IsItemNull(i, "amount") ? 0 : dw_report.GetItemDecimal(i, "amount");

                // Lines without an organ or code, or with a zero amount, are skipped.
                if (ls_organ == string.Empty || ls_codes == string.Empty || ld_amount == 0) continue;


                // Each voided line becomes a sendapply_info row with id 'SYSTEM', RESUME '作废', no
                // busdate and state -1. The queries in this window that filter on state=1
                // therefore do not pick it up.
                varSqlCommand = $"insert into sendapply_info(store_organ,id,busdate,RESUME,organ,depart,CODE,amount,state,recdate) values('{in_state}','SYSTEM',NULL,'作废','{ls_organ}','{varAction}','{ls_codes}',{ld_amount},-1,now());";
                sql1.Append(varSqlCommand);
            }

            // With nothing appended, the method returns without touching the database.
            if (sql1.Length < 10) return;

            // Zero-quantity sendapply_data rows are deleted in the same transaction as the void
            // inserts.
            varSqlCommand = "delete from sendapply_data where amount=0;";
            sql1.Append(varSqlCommand);

            if (!zg.ExecuteSQLTransaction(sql1.ToString()))
            {
                MsgBox.ShowError("要货作废失败:" + zg.ErrorMessage);
            }
            else
            {
                dw_report.SetRedrawOff();
                dw_report.Reset();
                // After a successful void, the grid is cleared and one empty row is added,
                // matching the state after a mode switch.
                dw_report.InsertRow(0);
                dw_report.SetRedrawOn();

                MsgBox.Show("要货作废成功!");
            }
        }

        #endregion

        #region 事件函数 - 单据资料区

        /// <summary>
        /// Empty override, so edits in dw_report start no handling in this class.
        /// </summary>
        public override void dw_report_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {

        }

        public override void dw_1_Click(object sender, EventArgs e)
        {
            int ll_row = 0;

            // Clicks are ignored until dw_1 has a library list and a DataWindow object.
            if (dw_1.LibraryList == string.Empty || dw_1.DataWindowObject == string.Empty) return;
            Sybase.DataWindow.ObjectAtPointer ObjectAtPointer = dw_1.ObjectUnderMouse;
            string current_window = ObjectAtPointer.Gob.Name;

            if (current_window == String.Empty) return;
            // Only the p_up and p_down objects react. Clicks anywhere else leave the row
            // unchanged.
            if (current_window != "p_up" && current_window != "p_down") return;

            // p_up lowers the current row's sort value by 1 and p_down raises it, for example 3
            // becomes 2. The list is not re-sorted here.
            ll_row = (int)dw_1.GetItemDouble(dw_1.il_CurrentRow, "sort");
            dw_1.SetRedrawOff();
            if (current_window == "p_up") ll_row = ll_row - 1;
            else ll_row = ll_row + 1;
            dw_1.SetItemDouble(dw_1.il_CurrentRow, "sort", ll_row);
            dw_1.SetRedrawOn();
        }

        public override void dw_1_DoubleClick(object sender, EventArgs e)
        {
            string sqlCommand = string.Empty;



            // All organ rows go into a choose dialog that uses dw_1's own layout, and the list
            // comes back through Tag.
            var datalist = dw_1.ExportJson(1, dw_1.RowCount, "", "");

            w_basic_choose choose = new w_basic_choose();
            choose.is_corpid = SYS.corpid;
            choose.is_LibraryList = is_LibraryList;
            choose.dwobject = "dw_sendapply_data_list";
            choose.ReturnType = "list";
            choose.Tag = datalist;
            DialogResult dialogResult = choose.ShowDialog();
            if (dialogResult != DialogResult.OK) return;

            datalist = choose.Tag as List<g.xdic>;
            if (datalist == null || !(datalist.Count > 0)) return;

            // Only the ifchoosed values are copied back, matched by organ, so a double-click is a
            // bulk way to tick organs.
            dw_1.UpdateFromJson(datalist, "organ", "ifchoosed");
        }

        /// <summary>
        /// 单据资料双击处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {


            string ls_sql = string.Empty, GetDW = string.Empty;
            string ls_Datatype = string.Empty, currentRepeatFilter = string.Empty;

            string traceDate = string.Empty;

            string ls_detail_sql = string.Empty;
            string ls_window = String.Empty, ls_code = String.Empty;

            Sybase.DataWindow.ObjectAtPointer p;
            // The object under the mouse decides which breakdown is shown. Its row number is
            // checked against the row count below.
            p = dw_report.ObjectUnderMouse;
            string ls_sorttype = p.Gob.Name;
            string ls_window_title = string.Empty;
            string il_timespan = string.Empty;
            string ls_export = string.Empty;
            string ls_id = string.Empty;

            List<g.xdic> varlist1 = null;

            int ll_row = 0;

            ll_row = p.RowNumber;
            // Nothing opens when there is no layout, no rows, no jquery object, a click on the
            // background, an out-of-range row or an empty product code.
            if (dw_report.DataWindowObject == string.Empty) return;
            if (dw_report.RowCount <= 0) return;
            if (jquery == null) return;

            if (ls_sorttype.ToUpper() == "DATAWINDOW") return;
            if (ll_row <= 0 || ll_row > dw_report.RowCount) return;

            // For a text object such as a column header, its displayed text replaces the object
            // name, so a header captioned with a column name opens the same breakdown as that
            // column.
            GetDW = dw_report.Describe(ls_sorttype + ".type");
            if (GetDW == "text") ls_sorttype = dw_report.Describe(ls_sorttype + ".text");

            ls_code = dw_report.IsItemNull(ll_row, "code") ? string.Empty : dw_report.GetItemString(ll_row, "code");
            ls_export = dw_report.IsItemNull(ll_row, "export") ? string.Empty : dw_report.GetItemString(ll_row, "export");
            ls_id = dw_report.IsItemNull(ll_row, "id") ? string.Empty : dw_report.GetItemString(ll_row, "id");
            if (ls_code == String.Empty) return;


            switch (ls_sorttype)
            {
                // amount and id show the billdata_chi line of this bill id for the product.
                case "amount":
                case "id":
                    ls_sql = "select\r\n" +
                                "\tbilldata_chi.acceptid as id,\r\n" +
                                "\tbilldata_chi.code,\r\n" +
                                "\tcommodity.main_barcode  as barcode,\r\n" +
                                "\tcommodity.name,\r\n" +
                                "\tcommodity.spec,\r\n" +
                                "\tcommodity.unit,\r\n" +
                                "\tconcat('门店要货 ',billdata_chi.acceptid) as resume,\r\n" +
                                "\tbilldata_chi.amount as amount,\r\n" +
                                "\tbilldata_chi.costprice as costprice,\r\n" +
                                "\tcommodity.price,\r\n" +
                                "\tcommodity.provider,\r\n" +
                                "\tnull as stock_amou,\r\n" +
                                "\tbilldata_chi.amount*billdata_chi.costprice as stock_cost,\r\n" +
                                "\tcommodity.sort,\r\n" +
                                "\tcommodity.nature,\r\n" +
                                "\t1 as state,\r\n" +
                                "\t'' as remark\r\n" +
                                "from billdata_chi inner join commodity on commodity.code='" + ls_code + "' and commodity.code=billdata_chi.code\r\n" +
                                "where billdata_chi.id='" + ls_id + "' and billdata_chi.code='" + ls_code + "'";
                    varlist1 = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    GetDW = "dw_repo_stockmx";

                    break;
                // order_amou shows the product's billdata_acc entries of type 商品订货单 under this id.
                case "order_amou":
                    ls_sql = "select\r\n" +
                                    "\tbilldata_acc.acceptid as id,\r\n" +
                                    "\tbilldata_acc.code,\r\n" +
                                    "\tcommodity.main_barcode  as barcode,\r\n" +
                                    "\tcommodity.name,\r\n" +
                                    "\tcommodity.spec,\r\n" +
                                    "\tcommodity.unit,\r\n" +
                                    "\tconcat('商品订货 ',billdata_acc.acceptid) as resume,\r\n" +
                                    "\tbilldata_acc.amount as amount,\r\n" +
                                    "\tbilldata_acc.costprice as costprice,\r\n" +
                                    "\tcommodity.price,\r\n" +
                                    "\tcommodity.provider,\r\n" +
                                    "\tnull as stock_amou,\r\n" +
                                    "\tbilldata_acc.amount*billdata_acc.costprice as stock_cost,\r\n" +
                                    "\tcommodity.sort,\r\n" +
                                    "\tcommodity.nature,\r\n" +
                                    "\t1 as state,\r\n" +
                                    "\t'' as remark\r\n" +
                                    "from billdata_acc inner join commodity on commodity.code='" + ls_code + "' and commodity.code=billdata_acc.code\r\n" +
                                    "where billdata_acc.id='" + ls_id + "' and billdata_acc.code='" + ls_code + "' and billdata_acc.bill_type='商品订货单'";
                    varlist1 = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    GetDW = "dw_repo_stockmx";

                    break;
                // send_amou shows the billdata_acc entries of type 商品配送单 under this id.
                case "send_amou":
                    ls_sql = "select\r\n" +
                                    "\tbilldata_acc.acceptid as id,\r\n" +
                                    "\tbilldata_acc.code,\r\n" +
                                    "\tcommodity.main_barcode  as barcode,\r\n" +
                                    "\tcommodity.name,\r\n" +
                                    "\tcommodity.spec,\r\n" +
                                    "\tcommodity.unit,\r\n" +
                                    "\tconcat('调拨出库 ',billdata_acc.acceptid) as resume,\r\n" +
                                    "\tbilldata_acc.amount as amount,\r\n" +
                                    "\tbilldata_acc.costprice as costprice,\r\n" +
                                    "\tcommodity.price,\r\n" +
                                    "\tcommodity.provider,\r\n" +
                                    "\tnull as stock_amou,\r\n" +
                                    "\tbilldata_acc.amount*billdata_acc.costprice as stock_cost,\r\n" +
                                    "\tcommodity.sort,\r\n" +
                                    "\tcommodity.nature,\r\n" +
                                    "\t1 as state,\r\n" +
                                    "\t'' as remark\r\n" +
                                    "from billdata_acc inner join commodity on commodity.code='" + ls_code + "' and commodity.code=billdata_acc.code\r\n" +
                                    "where billdata_acc.id='" + ls_id + "' and billdata_acc.code='" + ls_code + "' and billdata_acc.bill_type='商品配送单'";
                    varlist1 = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    GetDW = "dw_repo_stockmx";

                    break;

                case "stock_amou":
                case "vali_amou":

                    // Stock breakdowns need the source department and return early without one.
                    if (ls_export == String.Empty) return;
                    
                    // Current stock at the export department is summed per product. Average cost
                    // is total cost divided by total quantity, and provider is the smallest
                    // provider code in the stock rows.
                    ls_sql = "select\r\n" +
                                "\tnull as id,\r\n" +
                                "\tcur_stock.code,\r\n" +
                                "\tcommodity.main_barcode  as barcode,\r\n" +
                                "\tcommodity.name,\r\n" +
                                "\tcommodity.spec,\r\n" +
                                "\tcommodity.unit,\r\n" +
                                "\t'商品库存' as resume,\r\n" +
                                "\tsum(cur_stock.amount) as amount,\r\n" +
                                "\tsum(cur_stock.sum_cost) / sum(cur_stock.amount) costprice,\r\n" +
                                "\tcommodity.price,\r\n" +
                                "\tmin(cur_stock.provider) as provider,\r\n" +
                                "\tsum(cur_stock.amount) as stock_amou,\r\n" +
                                "\tsum(cur_stock.sum_cost) as stock_cost,\r\n" +
                                "\tcommodity.sort,\r\n" +
                                "\tcommodity.nature,\r\n" +
                                "\t1 as state,\r\n" +
                                "\t'' as remark\r\n" +
                                "from cur_stock inner join commodity on commodity.code='" + ls_code + "' and commodity.code=cur_stock.code\r\n" +
                                "where cur_stock.code='" + ls_code + "'\r\n" +
                                "\tand cur_stock.depart='" + ls_export + "'\r\n" +
                                "group by\r\n" +
                                "\tcur_stock.code,\r\n" +
                                "\tcommodity.main_barcode,\r\n" +
                                "\tcommodity.name,\r\n" +
                                "\tcommodity.spec,\r\n" +
                                "\tcommodity.unit,\r\n" +
                                "\tcommodity.price,\r\n" +
                                "\tcommodity.sort,\r\n" +
                                "\tcommodity.nature\r\n";
                    varlist1 = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

                    // Distribution entries for this id are added with state -1, so the detail list
                    // shows them against the stock.
                    ls_sql = "select\r\n" +
                        "\tbilldata_acc.acceptid as id,\r\n" +
                        "\tbilldata_acc.code,\r\n" +
                        "\tcommodity.main_barcode  as barcode,\r\n" +
                        "\tcommodity.name,\r\n" +
                        "\tcommodity.spec,\r\n" +
                        "\tcommodity.unit,\r\n" +
                        "\tconcat('调拨出库 ',billdata_acc.acceptid) as resume,\r\n" +
                        "\tbilldata_acc.amount as amount,\r\n" +
                        "\tbilldata_acc.costprice as costprice,\r\n" +
                        "\tcommodity.price,\r\n" +
                        "\tcommodity.provider,\r\n" +
                        "\tnull as stock_amou,\r\n" +
                        "\tbilldata_acc.amount*billdata_acc.costprice as stock_cost,\r\n" +
                        "\tcommodity.sort,\r\n" +
                        "\tcommodity.nature,\r\n" +
                        "\t-1 as state,\r\n" +
                        "\t'' as remark\r\n" +
                        "from billdata_acc inner join commodity on commodity.code='" + ls_code + "' and commodity.code=billdata_acc.code\r\n" +
                        "where billdata_acc.id='" + ls_id + "' and billdata_acc.code='" + ls_code + "' and billdata_acc.bill_type='商品配送单'";
                    List<g.xdic> varlist2 = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    varlist1.AddRange(varlist2);


                    GetDW = "dw_repo_stockmx";

                    break;
                default:
                    return;
            }

            // Every case that reaches this point sets the layout name, so the check only matters
            // for paths that leave it empty.
            if (GetDW == String.Empty) return;
            try
            {
                u_infobox.setinfo("正在检索数据......");

                // The detail window gets the rows through Tag and the layout by name. It is opened
                // modally at 1020 × 520.
                w_basic_showdetail repwindow = new w_basic_showdetail();
                repwindow.ParentWindow = base.WindowName;
                repwindow.CorpName = base.CorpName;
                repwindow.is_corpid = SYS.corpid;
                repwindow.as_dateinfo = traceDate;
                repwindow.LibraryList = is_LibraryList;
                repwindow.DataWindowObject = GetDW;
                repwindow.Tag = varlist1;

                repwindow.Width = 1020;
                repwindow.Height = 520;
                repwindow.ShowDialog();

            }
            finally
            {
                u_infobox.setinfo("");
            }


        }

        #endregion




    }
}
