// Sheets in the main frame as a user meets them: a sheet fills the frame under its tabs with its list at the width its code gives, the buttons a sheet takes off stay off the frame's toolbar, and the grids of 商品资料(分页), 加工商品资料 and 门店信息 are in sight once the sheet is maximized; a sheet that arranges its own panel shows its report under it, and a click on an option's circle chooses that option; the list reports' grid lies under their condition panel, and the second lines grid of 商品加工转换单 and 订货计划单 under the first, and the grids of the goods records lie apart; 订货计划单's head draws the bill clicked far down its list.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run at the same time, which matters here because
    /// every test changes Program's shared static state and the same database rows.
    /// </summary>
    [Collection("Program")]
    public class SheetLayoutTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the sign-in and the menu load run again
        /// before every test.
        /// </summary>
        public SheetLayoutTests()
        {
            SignIn();
            Program.GetWebAppMenu();
        }

        /// <summary>The sheet of the menu row of that window, opened from the menu sheet and (unless ab_maximize is false) maximized, as a user does.</summary>
        static T FromMenu<T>(w_main_chrome frame, bool ab_maximize = true) where T : Form
        {
            // Single fails if the frame holds no menu sheet or more than one.
            w_sys_app menu = frame.browserContainer1.TabForms.OfType<w_sys_app>().Single();
            menu.ue_refresh();
            // The tree is searched exactly three levels down, so only leaves at that depth are
            // found; for example FromMenu<w_bill_itembuy> takes the first such node whose tag has
            // window "w_bill_itembuy", and First throws if none has.
            Assert.True(menu.OpenMenu(menu.tv_menu.Nodes.Cast<TreeNode>().SelectMany(a => a.Nodes.Cast<TreeNode>()).SelectMany(f => f.Nodes.Cast<TreeNode>()).First(n => ((xdic)n.Tag).GetString("window") == typeof(T).Name)));
            // OpenMenu answers only a bool, so the opened sheet is taken from the frame's tabs;
            // Single assumes the frame holds exactly one sheet of type T.
            T w = frame.browserContainer1.TabForms.OfType<T>().Single();
            if (ab_maximize) w.WindowState = FormWindowState.Maximized;
            // Pumps messages once, so the layout from opening and maximizing is done before
            // callers measure bounds.
            Application.DoEvents();
            return w;
        }

        static void Click(w_main_chrome frame, string as_button)
        {
            ToolStripItem item = frame.toolStrip.Items[as_button];
            // The button's name is the assert message, so a hidden or disabled button fails the
            // test by name and is never clicked.
            Assert.True(item.Available && item.Enabled, as_button);
            item.PerformClick();
        }

        /// <summary>A grid a user sees: shown, at least ai_width wide, within what holds it (a page that scrolls holds more) and on top where it lies.</summary>
        static void InSight(n_dwobject dw, int ai_width)
        {
            // The message is built once for both asserts: the grid's name and bounds and the
            // parent's display rectangle.
            string ls_where = dw.Name + " " + dw.Bounds + " in " + dw.Parent.DisplayRectangle;
            Assert.True(dw.Visible && dw.Width >= ai_width, ls_where);
            // A scrolling container's DisplayRectangle covers its whole scrollable area, so a grid
            // below the visible part of a scrolling page still passes.
            Assert.True(dw.Parent.DisplayRectangle.Contains(dw.Bounds), ls_where);
            // Only the centre point is tested: the topmost child there must be the grid itself, so
            // a control lying over the middle of the grid fails this assert.
            Assert.Same(dw, dw.Parent.GetChildAtPoint(new Point(dw.Left + dw.Width / 2, dw.Top + dw.Height / 2)));
        }

        [Fact]
        public void FrameLeavesOffTheButtonsASheetTakesOff()
        {
            InFrame(frame =>
            {
                ToolStripItemCollection bar = frame.toolStrip.Items;
                w_datum_commodity_cardtab card = FromMenu<w_datum_commodity_cardtab>(frame); // a view: no 新增/保存/删除
                Assert.True(bar["m_query"].Available);
                Assert.False(bar["m_new"].Available || bar["m_save"].Available || bar["m_delete"].Available);
                // The sheet asks to show 删除 again, but the frame's bar still leaves it off.
                card.ue_setMenu("m_delete", "visible", "true");
                Assert.False(bar["m_delete"].Available);
                // Opening a second sheet switches the bar to that sheet's buttons, which the next
                // two asserts check.
                FromMenu<w_bill_stock_prop>(frame); // 常备库存设置单: no 取消审核
                Assert.True(bar["m_new"].Available && bar["m_verify"].Available);
                Assert.False(bar["m_cancel"].Available);
            });
        }

        [Fact]
        public void SheetsFillTheFrameUnderItsTabsWithTheirListsWidthAndSizedOnesStayCentred()
        {
            InFrame(frame =>
            {
                Form menu = frame.browserContainer1.TabForms.OfType<w_sys_app>().Single();
                w_bill_itembuy bill = FromMenu<w_bill_itembuy>(frame, false); // 单品采购单 sets no size of its own
                // Both sheets take the same area under the frame's tabs.
                Assert.Equal(menu.Bounds, bill.Bounds);
                Assert.Equal(220, bill.splitContainer1.SplitterDistance); // the bill list's width (w_basic_zgdatum), the head and lines take the rest
                // Widening the sheet by 200 leaves the list at 220, so all the added width goes to
                // the head and lines.
                bill.Width += 200;
                Assert.Equal(220, bill.splitContainer1.SplitterDistance);
                w_poslist_main sized = FromMenu<w_poslist_main>(frame, false); // 收银机监控 sets its size
                Assert.NotEqual(menu.Size, sized.Size);
                // Centred with integer division: a 1200 by 800 client area and a 600 by 400 sheet
                // give location (300, 200).
                Assert.Equal(new Point((frame.ClientSize.Width - sized.Width) / 2, (frame.ClientSize.Height - sized.Height) / 2), sized.Location);
            });
        }

        [Fact]
        public void PagedGoodsShowsFormBarcodesCasesAndStockOnItsBasicPage()
        {
            // The same clean runs before the inserts and again in finally, so rows left by an
            // earlier failed run are removed first.
            const string clean = "delete from commodity where code like 'H1%'; delete from comm_barcode where code like 'H1%'; delete from commodity_chi where id like 'H1%'; delete from cur_stock where code like 'H1%';";
            // The bool result is asserted with the connection's error message as the message, so a
            // failed insert shows the SQL error.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price) values('H1S1','H1矿泉水','H1B00012','瓶','单品',2),('H1Z1','[整件]H1矿泉水','H1B00029','箱','组装商品',12);
                insert into comm_barcode(code,barcode) values('H1S1','H1B00012'),('H1S1','H1B00013'); insert into commodity_chi(id,code,amount) values('H1Z1','H1S1',6);
                insert into cur_stock(depart,code,amount,sum_cost) values('000101','H1S1',30,45);"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_datum_commodity_cardtab w = FromMenu<w_datum_commodity_cardtab>(frame);
                    Assert.True(w.ue_query(new xdic("code", "H1S1"), null, true));
                    Application.DoEvents();
                    // Five values from the inserted rows are checked as one string: the goods'
                    // name, its two barcodes in row order, the 整件 goods whose commodity_chi line
                    // points at H1S1, and the department holding H1S1's stock.
                    Assert.Equal("H1矿泉水|H1B00012,H1B00013|[整件]H1矿泉水|000101", w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "name") + "|" + w.dw_2.GetItemString(1, "barcode") + "," + w.dw_2.GetItemString(2, "barcode") + "|" + w.dw_4.GetItemString(1, "name") + "|" + w.dw_5.GetItemString(1, "depart"));
                    n_dwobject[] grids = { w.dw_1, w.dw_2, w.dw_3, w.dw_4, w.dw_5 };
                    foreach (n_dwobject dw in grids)
                    {
                        // Every one of the five grids must sit directly on the first tab page.
                        Assert.Same(w.tabControl1.TabPages[0], dw.Parent);
                        InSight(dw, 200);
                        // Each grid is tested against every other, so any pair that overlaps
                        // fails.
                        Assert.DoesNotContain(grids, o => o != dw && o.Bounds.IntersectsWith(dw.Bounds));
                    }
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void ManufacturedGoodsShowsThePartsTyped()
        {
            const string clean = "delete from commodity where code like 'H1%'; delete from commodity_form where id like 'H1%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,main_barcode,unit,nature,price,costprice) values('H1F1','H1面粉','H1FB0001','kg','单品',5,4),('H1F2','H1酵母','H1FB0002','包','单品',3,2);"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_datum_commodity_form w = FromMenu<w_datum_commodity_form>(frame);
                    Click(frame, "m_new");
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "code", "H1M1");
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "name", "H1馒头");
                    // The grid starts with no line; InsertRow(0) gives the loop a last row to type
                    // into.
                    w.dw_4.InsertRow(0); // the first line; the next by Enter on 数量
                    foreach (string ls_barcode in new[] { "H1FB0001", "H1FB0002" })
                    {
                        // The last row is used each time because Enter on 数量 adds the next line,
                        // so the second barcode lands on the new row.
                        ClickCell(w.dw_4, w.dw_4.RowCount, "main_barcode");
                        PressEnter(w.dw_4, ls_barcode);
                        ClickCell(w.dw_4, w.dw_4.RowCount, "amount");
                        PressEnter(w.dw_4, "0.5");
                    }
                    Application.DoEvents();
                    InSight(w.dw_4, 400);
                    DataGridView grid = w.dw_4.Controls.OfType<DataGridView>().Single();
                    foreach (string ls_col in new[] { "main_barcode", "name", "amount" })
                        Assert.True(grid.GetColumnDisplayRectangle(grid.Columns[ls_col].Index, false).Width > 0, ls_col);
                    Click(frame, "m_save");
                    // The expected amounts show four decimals, the way the saved 0.5 comes back
                    // from commodity_form.
                    Assert.Equal("H1F1:0.5000,H1F2:0.5000", Get("select group_concat(concat(code,':',amount) order by code) from commodity_form where id='H1M1'"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void StoreInfoShowsTheChosenStoresDepartmentsAndSavesTwoAdded()
        {
            const string clean = "delete from sys_depart where code like 'H1%';";
            // The clean is not asserted; deleting rows that are not there still leaves the table
            // ready.
            Program.zg.ExecuteSQLTransaction(clean);
            try
            {
                InFrame(frame =>
                {
                    w_organ_info w = FromMenu<w_organ_info>(frame);
                    TreeNode ln_store = w.treeView1.Nodes[0];
                    // Five pixels inside the first store node's bounds, the spot a user would
                    // click.
                    Point lp_at = new Point(ln_store.Bounds.X + 5, ln_store.Bounds.Y + 5);
                    // That spot must belong to the tree, or a user's click would reach another
                    // control.
                    Assert.Same(w.treeView1, w.dw_tree.GetChildAtPoint(lp_at)); // the stores, not dw_tree's own grid
                    // Reflection calls the protected OnClick with a left-button MouseEventArgs at
                    // that spot, so the tree's Click handlers run as after a user's click without
                    // a real mouse event.
                    typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(w.treeView1, new object[] { new MouseEventArgs(MouseButtons.Left, 1, lp_at.X, lp_at.Y, 0) });
                    InSight(w.dw_2, 300);
                    // FindRow answers a row number above zero only when store 000101's row is in
                    // the departments grid.
                    Assert.True(w.dw_2.FindRow("code='000101'", 1, w.dw_2.RowCount) > 0);
                    foreach (string[] ls_depart in new[] { new[] { "H1D1", "H1生鲜部" }, new[] { "H1D2", "H1百货部" } })
                    {
                        // Each pass adds a row with 新增, which becomes the current row, then types
                        // its code and name with Enter.
                        Click(frame, "m_new");
                        ClickCell(w.dw_2, w.dw_2.il_CurrentRow, "code");
                        PressEnter(w.dw_2, ls_depart[0]);
                        ClickCell(w.dw_2, w.dw_2.il_CurrentRow, "name");
                        PressEnter(w.dw_2, ls_depart[1]);
                    }
                    Click(frame, "m_save");
                    // Both added departments must be saved, ordered by code, under organ 0001.
                    Assert.Equal("H1D1:H1生鲜部:0001,H1D2:H1百货部:0001", Get("select group_concat(concat(code,':',name,':',organ) order by code) from sys_depart where code like 'H1%'"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void SheetsThatArrangeTheirOwnPanelShowTheirReportUnderItAndSaveWhatIsTypedThere()
        {
            // The clean deletes the added row and blanks any kd_code set to an H3 code, so
            // 000101's mapping is reset both before and after the test.
            const string clean = "delete from kd_depart_set where code='H3X'; update kd_depart_set set kd_code='' where kd_code like 'H3%';";
            Program.zg.ExecuteSQLTransaction(clean);
            try
            {
                InFrame(frame =>
                {
                    // All six sheets are opened first and stay open; each must hold its panel
                    // directly and show its report grid.
                    foreach (w_basic_window o in new w_basic_window[] { FromMenu<w_facct_set>(frame), FromMenu<w_batch_treasurer>(frame), FromMenu<w_otherpay_fee_make>(frame), FromMenu<w_repo_plansell>(frame), FromMenu<w_repo_vipcard_mx>(frame), FromMenu<w_sell_payment_average>(frame) })
                    {
                        Assert.Same(o, o.panel1.Parent);
                        InSight(o.dw_report, 200);
                    }
                    w_kd_depart_set w = FromMenu<w_kd_depart_set>(frame); // 财务部门对照
                    Click(frame, "m_query");
                    InSight(w.dw_report, 200);
                    // The cell is found by code, not by row number, so the row order of the report
                    // does not matter.
                    ClickCell(w.dw_report, w.dw_report.FindRow("code='000101'", 1, w.dw_report.RowCount), "kd_code");
                    PressEnter(w.dw_report, "H3K1");
                    Click(frame, "m_new");
                    ClickCell(w.dw_report, w.dw_report.il_CurrentRow, "code");
                    PressEnter(w.dw_report, "H3X");
                    ClickCell(w.dw_report, w.dw_report.il_CurrentRow, "kd_code");
                    PressEnter(w.dw_report, "H3K2");
                    Click(frame, "m_save");
                    // Both the edited existing row and the new row must be saved.
                    Assert.Equal("000101:H3K1,H3X:H3K2", Get("select group_concat(concat(code,':',kd_code) order by code) from kd_depart_set where kd_code like 'H3%'"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void ListReportsShowTheirTitlesAndFirstRowUnderTheConditionPanel()
        {
            InFrame(frame =>
            {
                // Each sheet is opened only when the loop reaches its delegate, so it is tested
                // right after opening.
                foreach (Func<w_basic_window> open in new Func<w_basic_window>[] { () => FromMenu<w_acc_jxctz>(frame), () => FromMenu<w_repo_fzfh>(frame), () => FromMenu<w_repo_clientprice>(frame) })
                {
                    w_basic_window w = open();
                    // An empty condition set is passed to the query dialog.
                    Assert.True(QueryInDialog(w, new xdic()));
                    // The message carries the sheet's type and the report's bounds when panel and
                    // report overlap.
                    Assert.False(w.panel1.Bounds.IntersectsWith(w.dw_report.Bounds), w.GetType().Name + " " + w.dw_report.Bounds);
                    InSight(w.dw_report, 400);
                }
            });
        }

        [Fact]
        public void ConversionBillShowsTheGoodsItMakesUnderTheSourceGoodsAndSavesThem()
        {
            // Bill heads are found through their made-goods lines, so they are deleted before
            // those lines; the other order would leave the heads behind.
            const string clean = "delete from freshprocess_fath where id in (select id from freshprocess_to where code like 'H2J%'); delete from freshprocess_from where code like 'H2J%'; delete from freshprocess_to where code like 'H2J%'; delete from commodity where code like 'H2J%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,main_barcode,unit,nature,price,costprice,state) values('H2J1','H2整鸡','6900000022018','kg','单品',20,15,'正常'),('H2J2','H2鸡腿','6900000022025','kg','单品',25,0,'正常'),('H2J3','H2鸡翅','6900000022032','kg','单品',30,0,'正常');"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_bill_order_fh o = FromMenu<w_bill_order_fh>(frame); // 订货计划单: the stores' request lines under the order lines
                    // 订货计划单's second lines grid must not overlap its first.
                    Assert.False(o.dw_2.Bounds.IntersectsWith(o.dw_4.Bounds));
                    InSight(o.dw_4, 400);
                    w_bill_freshprocess w = FromMenu<w_bill_freshprocess>(frame); // 商品加工转换单
                    Click(frame, "m_new");
                    foreach (string ls_col in new[] { "export", "import" })
                    {
                        ClickCell(w.dw_1, w.dw_1.il_CurrentRow, ls_col);
                        PressEnter(w.dw_1, "000101");
                    }
                    // Enter with no text gives the made-goods grid its first line before the loop
                    // types into its last row.
                    PressEnter(w.dw_4); // the made goods' first line
                    // One source line and two made-goods lines, each typed into its grid's last
                    // row before NextLine opens the next.
                    foreach (var l in new[] { new { dw = w.dw_2, code = "H2J1", amount = "2" }, new { dw = w.dw_4, code = "H2J2", amount = "1.2" }, new { dw = w.dw_4, code = "H2J3", amount = "0.6" } })
                    {
                        ClickCell(l.dw, l.dw.RowCount, "code");
                        PressEnter(l.dw, l.code);
                        ClickCell(l.dw, l.dw.RowCount, "amount");
                        PressEnter(l.dw, l.amount);
                        NextLine(l.dw);
                    }
                    Assert.False(w.dw_2.Bounds.IntersectsWith(w.dw_4.Bounds));
                    InSight(w.dw_4, 400);
                    // While saving, a dialog titled 错误 is closed with OK so the save goes on;
                    // other dialogs are left to the handler's default.
                    WithDialog<Form>(d => { if (d.Text == "错误") d.DialogResult = DialogResult.OK; }, () => Click(frame, "m_save"));
                    // Source lines and made lines are joined with a bar; only the made lines are
                    // ordered by code, and the single source line needs no order.
                    Assert.Equal("H2J1:2.000|H2J2:1.200,H2J3:0.600", Get("select concat((select group_concat(concat(code,':',amount)) from freshprocess_from where id='" + w.is_billid + "'),'|',(select group_concat(concat(code,':',amount) order by code) from freshprocess_to where id='" + w.is_billid + "'))"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void PlanOrderShowsInItsHeadTheBillClickedFarDownItsList()
        {
            const string clean = "delete from billdata_fath where id like 'H3PL%';";
            // Sixty bills H3PL01 to H3PL60; the two-digit format keeps the ids the same length.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into billdata_fath(id,corpid,organ_code,organ,bill_type,busdate) values" + string.Join(",", Enumerable.Range(1, 60).Select(i => $"('H3PL{i:00}','100001','0001','0001','商品采购单',curdate())"))), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_bill_order_fh w = FromMenu<w_bill_order_fh>(frame); // 订货计划单
                    Assert.True(QueryInDialog(w, new xdic()));
                    int li_row = w.dw_tree.FindRow("id='H3PL35'", 1, w.dw_tree.RowCount);
                    ClickCell(w.dw_tree, li_row, "id");
                    Application.DoEvents();
                    Assert.Equal("H3PL35", w.dw_1.GetItemString(w.dw_1.CurrentRow, "id"));
                    // li_row - 1 is the head grid's zero-based row; with cutOverflow true a height
                    // above zero means that row is scrolled into view.
                    Assert.True(w.dw_1.Controls.OfType<DataGridView>().Single().GetRowDisplayRectangle(li_row - 1, true).Height > 0); // the head draws that row
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void PlanCompletionKeepsTheRemarkTypedWhenItsTaskIsEnded()
        {
            const string clean = "delete from plan_fath where id='H3JX01'; delete from plan_chi where id='H3JX01';";
            // One verified department plan for today with a single line, code H3D and a planned
            // sum of 100.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into plan_fath(id,corpid,organ_code,type,startdate,enddate,operator,verifier,ver_date) values('H3JX01','100001','0001','部门',curdate(),curdate(),'admin','admin',now()); insert into plan_chi(id,code,name,sum_price) values('H3JX01','H3D','H3测试部',100);"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_repo_plansell w = FromMenu<w_repo_plansell>(frame); // 销售计划完成
                    // The query asks for today and for H3D only, so row 1 of the report is that
                    // line.
                    Assert.True(QueryInDialog(w, new xdic("busdate1", DateTime.Today, "busdate2", DateTime.Today, "code", "H3D")));
                    ClickCell(w.dw_report, 1, "ifchoosed");
                    PressEnter(w.dw_report, "1");
                    ClickCell(w.dw_report, 1, "result_remark");
                    PressEnter(w.dw_report, "H3未达成");
                    // The confirmation titled 询问 is answered Yes while 结束计划任务 runs.
                    WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.Yes; }, () => Press(w, "结束计划任务"));
                    // The line must be ended (state 1) and must keep the typed remark.
                    Assert.Equal("1|H3未达成", Get("select concat(state,'|',result_remark) from plan_chi where id='H3JX01'"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void AClickOnAChoicesCircleChoosesThatChoice()
        {
            InFrame(frame =>
            {
                w_repo_stock_set w = FromMenu<w_repo_stock_set>(frame); // 库存上下限报表
                GroupBox lg_box = w.panel1.Controls.OfType<GroupBox>().Single(o => o.Text == "条件过滤");
                // Every option is clicked in turn, so each click after the first has to move the
                // choice away from the one just chosen.
                foreach (RadioButton lr_choice in lg_box.Controls.OfType<RadioButton>().Reverse())
                {
                    // Six pixels in from the button's left edge is on its circle; GetChildAtPoint
                    // finds the control that is actually on top there.
                    Control lc_at = lg_box.GetChildAtPoint(new Point(lr_choice.Left + 6, lr_choice.Top + lr_choice.Height / 2)); // its circle, where a user clicks
                    // The click goes to whatever lies there, so if a control covered the circle
                    // the option stays unchecked and the next assert fails.
                    typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(lc_at, new object[] { EventArgs.Empty });
                    Assert.True(lr_choice.Checked, lr_choice.Text);
                }
            });
        }

        [Fact]
        public void FreshSlotAndCounterBillsShowTheirThirdGridBesideTheHead()
        {
            // The head's grid must end where dw_4 begins, with dw_4 in sight and at least 200
            // wide.
            void Beside(w_basic_zgdatum w) { InSight(w.dw_4, 200); Assert.True(w.dw_1.Controls.OfType<DataGridView>().Single().Right <= w.dw_4.Left, w.dw_4.Bounds.ToString()); } // the head's grid ends where dw_4 begins
            // Only columns whose displayed width equals their full width count, each with its
            // formatted text in that row, for example "item_source 07:30:00".
            string[] Shown(n_dwobject dw, int row) { DataGridView grid = dw.Controls.OfType<DataGridView>().Single(); return grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible && grid.GetColumnDisplayRectangle(c.Index, true).Width == c.Width).Select(c => c.Name + " " + grid.Rows[row - 1].Cells[c.Index].FormattedValue).ToArray(); } // the columns in full sight and their text
            const string clean = "delete from commodity where code in ('SL9G','SL9H'); delete from batch_client where code='SL9C'; delete from billdata_chi where id='SL9YS'; delete from billdata_fath where id='SL9YS';";
            // Kept outside the lambda so finally can delete the saved price bill.
            string ls_id = string.Empty;
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,unit,nature,price,costprice,state) values('SL9G','试用鲜鱼','kg','单品',20,12,'正常'),('SL9H','试用虾','kg','单品',30,18,'正常'); insert into batch_client(code,corpid,name) values('SL9C','100001','试用客户');
                insert into billdata_fath(id,corpid,bill_type,busdate,provider,verifier) values('SL9YS','100001','商品验收单','2026-12-10','SL9P','admin'); insert into billdata_chi(id,corpid,code,provider,amount,costprice) values('SL9YS','100001','SL9G','SL9P',5,12.25);"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_bill_freshxs w = FromMenu<w_bill_freshxs>(frame); // 生鲜分时段价格单: the time slots
                    Click(frame, "m_new");
                    ls_id = w.is_billid;
                    Beside(w);
                    ClickCell(w.dw_4, 2, "item_source");
                    PressEnter(w.dw_4, "07:30");
                    ClickCell(w.dw_4, 2, "remark");
                    PressEnter(w.dw_4, "午市");
                    // The new bill gives row 2 code 0002, amount 4 and end 23:59:59; the typed
                    // start and remark must show in full.
                    Assert.Equal(new[] { "code 0002", "amount 4", "item_source 07:30:00", "item_target 23:59:59", "remark 午市" }, Shown(w.dw_4, 2));
                    Click(frame, "m_save");
                    // The filter on a non-empty remark keeps only the slot that was edited.
                    Assert.Equal("0002:07:30:00:午市", Get("select group_concat(concat(code,':',item_source,':',remark)) from adjust_acc where id='" + ls_id + "' and remark<>''"));
                    w_bill_zgset z = FromMenu<w_bill_zgset>(frame); // 专柜设置: the counter's picture
                    Click(frame, "m_new");
                    Beside(z);
                    w_bill_clientsell c = FromMenu<w_bill_clientsell>(frame); // 批发销售单: the goods' last receipts
                    Click(frame, "m_new");
                    Beside(c);
                    Type(c.dw_1, 1, "client", "SL9C");
                    Type(c.dw_2, 1, "code", "SL9G");
                    // Polls up to 100 times 50 ms, about 5 seconds, until the lookup thread fills
                    // dw_4.
                    for (int i = 0; i < 100 && c.dw_4.RowCount == 0; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); } // looked up on a thread of its own
                    // The receipt's cost 12.25 shows with four decimals.
                    Assert.Equal(new[] { "busdate 2026-12-10", "provider SL9P", "costprice 12.2500" }, Shown(c.dw_4, 1));
                    // Ten waits of 50 ms, about 500 ms in all.
                    void Settle() { for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); } } // past the 300 ms the window leaves between two lookups
                    Settle();
                    NextLine(c.dw_2);
                    Settle();
                    Type(c.dw_2, 2, "code", "SL9H"); // a goods never received
                    Settle();
                    // H2 goods with no receipt empty dw_4, which shows the grid follows the
                    // current line.
                    Assert.Equal(0, c.dw_4.RowCount);
                    ClickCell(c.dw_2, 1, "code"); // back on the first line: its receipts again
                    Settle();
                    // Only the provider column is checked when the first line's receipts come
                    // back.
                    Assert.Equal("provider SL9P", Shown(c.dw_4, 1)[1]);
                    Beside(FromMenu<w_bill_batchsale>(frame)); // 批发出库单: the same receipts
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean + "delete from adjust_acc where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';"); }
        }

        /// <summary>The grids of a goods record that hold a DataWindow, each in sight beside the others.</summary>
        static void GridsApart(w_basic_zgdatum w)
        {
            // Only grids that are shown and have a DataWindow object set are checked, so each
            // goods record is tested on the grids it uses.
            n_dwobject[] grids = new[] { w.dw_1, w.dw_2, w.dw_3, w.dw_4, w.dw_5 }.Where(dw => dw.Visible && dw.DataWindowObject != string.Empty).ToArray();
            foreach (n_dwobject dw in grids)
            {
                InSight(dw, 200);
                // Every pair of those grids must lie apart, as in the paged goods test.
                Assert.DoesNotContain(grids, o => o != dw && o.Bounds.IntersectsWith(dw.Bounds));
            }
        }

        [Fact]
        public void GoodsRecordsShowEachGridBesideTheOthersInTheFramesSheet()
        {
            InFrame(frame =>
            {
                // These sheets are left unmaximized, so the grids must fit the sheet's size in the
                // frame.
                GridsApart(FromMenu<w_datum_commodity_costume>(frame, false)); // barcodes, sizes, colours and the goods of each
                GridsApart(FromMenu<w_datum_commodity_bulkcargo>(frame, false)); // 整件 and supplier prices
                GridsApart(FromMenu<w_datum_commodity_bind>(frame, false)); // barcodes and bound goods, as 商品资料(关联单据), 成品资料 and 生鲜商品资料
                GridsApart(FromMenu<w_shop_datum_commodity>(frame, false)); // goods and their barcodes
                GridsApart(FromMenu<w_datum_zgcode>(frame, false)); // 综购编码档案: the record and its categories
            });
        }
    }
}
