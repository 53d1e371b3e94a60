// The bill bases the order, receiving, single-record finance and ordering-report windows stand on: a bill of each made, saved, verified, taken back and reopened; a bill's foot row shown whole.
using System;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;

namespace Tests
{
    /// <summary>
    /// In the Program collection, so xUnit runs it one test at a time alongside the approval tests.
    /// Every test here removes all its data in Dispose.
    /// </summary>
    [Collection("Program")]
    public class BillBaseTests : IClassFixture<BillFixture>, IDisposable
    {
        /// <summary>
        /// Each head/line pair is deleted so that the table searched for ids is emptied last.
        /// billdata and check heads go through their lines' ids before those lines, and
        /// commodity_req lines go through their heads' ids before those heads. cur_stock and
        /// account also lose TBB goods' rows in other departments, such as 000101's.
        /// </summary>
        const string Clean = @"delete from commodity where code like 'TBB%'; delete from provider where code='TBBP'; delete from contract where provider='TBBP'; delete from sys_depart where code='TBBD';
            delete from billdata_fath where id in (select id from billdata_chi where code like 'TBB%'); delete from billdata_chi where code like 'TBB%';
            delete from check_fath where id in (select id from check_chi where code like 'TBB%'); delete from check_chi where code like 'TBB%';
            delete from cur_stock where depart='TBBD' or code like 'TBB%'; delete from account where depart='TBBD' or code like 'TBB%'; delete from sell_data where depart='TBBD';
            delete from account_bank where code like 'TBB%'; delete from pay_record where bank_code like 'TBB%'; delete from sys_finance where code like 'TBB%';
            delete from commodity_req_chi where id in (select id from commodity_req_fath where provider='TBBP'); delete from commodity_req_fath where provider='TBBP';";

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. It points the
        /// current organ, branch and system organ fields at store 0001, clears leftovers with
        /// Clean, then inserts four goods of supplier TBBP, the supplier itself and department
        /// TBBD.
        /// </summary>
        public BillBaseTests()
        {
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider,sort) values('TBB01','测试手机','6900000097011','台','单品',900,700,'TBBP','TBB'),('TBB02','测试联营布','6900000097028','米','联营单品',20,10,'TBBP','TBB'),
                  ('TBB03','测试耳机','6900000097035','副','单品',90,60,'TBBP','TBB'),('TBB04','测试充电器','6900000097042','个','单品',50,30,'TBBP','TBB');
                insert into provider(code,name,jyfs) values('TBBP','测试通讯','经销');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','TBBD','通讯部','0001','0001','S2');"), Program.zg.ErrorMessage);
        }

        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);

        /// <summary>The window of a menu row, made by its class name as the main frame does, and shown.</summary>
        static T Open<T>(string as_module) where T : wpfc_w_sheet
        {
            // The class name comes from the Application column of the module's sys_module row and
            // is looked up in Program's assembly under Jalmevik.Forest.Tiger. A name not found
            // there gives null and CreateInstance throws; a class other than T fails the cast.
            string ls_window = Program.zg.GetString("select Application from sys_module where MODULE='" + as_module + "'");
            T w = (T)Activator.CreateInstance(typeof(Program).Assembly.GetType("Jalmevik.Forest.Tiger." + ls_window));
            w.Show();
            return w;
        }

        static void Type(n_dwobject dw, int row, string column, string text)
        {
            // The row and then the column are made current before SetText, which names neither, so
            // the text lands in that cell as if typed there.
            dw.ScrollToRow(row);
            dw.SetColumn(column);
            dw.SetText(text);
        }

        /// <summary>
        /// The tests below expect an empty string where a query returns no row or a NULL.
        /// </summary>
        static string Get(string as_sql) => Program.zg.GetString(as_sql);

        /// <summary>A new bill of the menu row's window with its number prefix, supplier, receiving department and one line of the phone; saved and verified.</summary>
        static string VerifiedBill<T>(string as_module, string as_prefix, decimal ad_amount) where T : w_basic_bill
        {
            T w = Open<T>(as_module);
            Assert.True(w.ue_addtive());
            // Each module numbers its bills with 01 and its own prefix, for example 01CD for order
            // applications and 01SH for receiving bills.
            Assert.StartsWith("01" + as_prefix, w.is_billid);
            Type(w.dw_1, 1, "provider", "TBBP");
            Type(w.dw_1, 1, "import", "TBBD");
            // The phone is typed by its barcode, and the assertion checks that the line turned it
            // into the goods code TBB01.
            Type(w.dw_2, 1, "code", "6900000097011");
            Assert.Equal("TBB01", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "amount", ad_amount.ToString());
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // is_billid is read after Close, so the closed window still holds the bill's id.
            w.Close();
            return w.is_billid;
        }

        /// <summary>新增 in a shown bill, its head's columns and values (pairs) and a line of 2 TBB01 typed, 保存: the bill's id.</summary>
        static string SavedBill(w_basic_bill w, ToolStripItemCollection bar, params string[] head)
        {
            // Toolbar buttons are looked up by name in the collection passed in and clicked as a
            // user would.
            bar["m_new"].PerformClick();
            // head holds column and value pairs and must have an even length; an odd count makes
            // head[i + 1] throw IndexOutOfRangeException.
            for (int i = 0; i < head.Length; i += 2)
                Type(w.dw_1, w.dw_1.il_CurrentRow, head[i], head[i + 1]);
            // The line always gets 2 of TBB01, typed by goods code rather than barcode.
            Type(w.dw_2, 1, "code", "TBB01");
            Type(w.dw_2, 1, "amount", "2");
            bar["m_save"].PerformClick();
            return w.is_billid;
        }

        static T Reopen<T>(string as_module, string as_id) where T : w_basic_bill
        {
            T w = Open<T>(as_module);
            // Opening by id must put exactly that bill in the window, which is checked through
            // is_billid.
            Assert.True(w.ue_query(new xdic("id", as_id), null, true));
            Assert.Equal(as_id, w.is_billid);
            return w;
        }

        [Fact]
        public void OrderApplyBillIsAnOrderThatLeavesTheStockAndReopensVerified()
        {
            // Order application for 5 phones. Its head gets bill type 商品订货单, and nothing reaches
            // cur_stock, so the sum over no rows is expected empty.
            string ls_id = VerifiedBill<w_bill_orderapply>("APP_150102", "CD", 5);
            Assert.Equal("商品订货单", Get("select bill_type from billdata_fath where id='" + ls_id + "'"));
            Assert.Equal(string.Empty, Get("select sum(amount) from cur_stock where depart='TBBD'"));
            // Reopened, the bill comes back approved with its amount of 5.
            w_bill_orderapply w = Reopen<w_bill_orderapply>("APP_150102", ls_id);
            Assert.True(w.ib_verify);
            Assert.Equal(5m, w.dw_2.GetItemDecimal(1, "amount"));
            w.Close();
        }

        [Fact]
        public void ReceivingBillPutsTheGoodsIntoTheDepartmentAndIsTakenBack()
        {
            string ls_id = VerifiedBill<w_bill_receive>("APP_150204", "SH", 1);
            // The cross join yields one row because TBBD holds a single stock row after the bill:
            // 1 phone at cost 700 gives 1.000 and 700.00 beside the receiving bill's type.
            Assert.Equal("通讯类验收单:1.000:700.00", Get("select concat(f.bill_type,':',s.amount,':',s.sum_cost) from billdata_fath f, cur_stock s where f.id='" + ls_id + "' and s.depart='TBBD'"));
            w_bill_receive w = Reopen<w_bill_receive>("APP_150204", ls_id);
            Assert.True(w.ib_verify);
            // Taking the receipt back must return TBBD's stock sum to zero.
            Assert.True(w.ue_cancel());
            Assert.Equal("0.000", Get("select sum(amount) from cur_stock where depart='TBBD'"));
            w.Close();
        }

        [Fact]
        public void BillTakesLinesTypedOneAfterTheOtherWithEnterOnTheLastColumnAndPostsThemAll()
        {
            // The same typing runs on a supplier order and on a transfer. Each window has its own
            // loop pass, save, approval and close.
            foreach (w_basic_bill w in new w_basic_bill[] { Open<w_bill_provider_order>("APP_150101"), Open<w_bill_move>("APP_160101") })
            {
                Assert.True(w.ue_addtive());
                Type(w.dw_1, w.dw_1.il_CurrentRow, w is w_bill_move ? "export" : "provider", w is w_bill_move ? "000101" : "TBBP"); // 商品调拨单's new bill under those it lists on opening
                Type(w.dw_1, w.dw_1.il_CurrentRow, "import", "TBBD");
                w.dw_2.ScrollToRow(1);
                // Each pass types one line and presses Enter on remark. The amount is the row
                // count at that moment, so TBB01 (by barcode), TBB03 and TBB04 get 1, 2 and 3,
                // with remarks 第1行 to 第3行.
                foreach (string ls_code in new[] { "6900000097011", "TBB03", "TBB04" })
                {
                    w.dw_2.SetColumn("code");
                    w.dw_2.SetText(ls_code);
                    w.dw_2.SetColumn("amount");
                    w.dw_2.SetText(w.dw_2.RowCount.ToString());
                    w.dw_2.SetColumn("remark");
                    ProgramSetup.PressEnter(w.dw_2, "第" + w.dw_2.RowCount + "行");
                    // After Enter on the last column, the cursor must stand on the goods code of
                    // the new last row.
                    Assert.Equal(w.dw_2.RowCount + ":code", w.dw_2.il_CurrentRow + ":" + w.dw_2.is_CurrentColumn);
                }
                // The three typed lines plus the empty one opened by the last Enter make 4 rows.
                // The query below finds only the three typed lines saved.
                Assert.Equal(4, w.dw_2.RowCount);
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                Assert.Equal("系统管理员 TBB01 1.000 第1行,TBB03 2.000 第2行,TBB04 3.000 第3行", Get("select concat(max(f.verifier),' ',group_concat(concat(c.code,' ',c.amount,' ',c.remark) order by c.remark)) from billdata_fath f join billdata_chi c on c.id=f.id where f.id='" + w.is_billid + "'"));
                w.Close();
            }
            // Only the transfer moved stock: 000101 goes down by 1, 2 and 3 and TBBD up by the
            // same. The supplier order adds nothing to TBBD.
            Assert.Equal("000101 TBB01 -1.000,000101 TBB03 -2.000,000101 TBB04 -3.000,TBBD TBB01 1.000,TBBD TBB03 2.000,TBBD TBB04 3.000", Get("select group_concat(concat(depart,' ',code,' ',amount) order by depart,code) from cur_stock where code like 'TBB%'"));
            w_bill_sendapply a = Open<w_bill_sendapply>("APP_150106"); // no is_LastColumn: its lines end on the amount (LastColumn)
            Assert.True(a.ue_addtive());
            Type(a.dw_1, 1, "import", "TBBD");
            // Here Enter is pressed on amount and types its value, the row count at that moment.
            // TBB01 gets 1 and TBB03 gets 2, and two lines leave 3 rows.
            foreach (string ls_code in new[] { "TBB01", "TBB03" })
            {
                Type(a.dw_2, a.dw_2.RowCount, "code", ls_code);
                a.dw_2.SetColumn("amount");
                ProgramSetup.PressEnter(a.dw_2, a.dw_2.RowCount.ToString());
            }
            Assert.Equal(3, a.dw_2.RowCount);
            Assert.True(a.ue_save());
            Assert.True(a.ue_verify());
            // Lines are ordered by code; the empty third row is not among them.
            Assert.Equal("系统管理员 TBB01 1.000,TBB03 2.000", Get("select concat(max(f.verifier),' ',group_concat(concat(c.code,' ',c.amount) order by c.code)) from billdata_fath f join billdata_chi c on c.id=f.id where f.id='" + a.is_billid + "'"));
            a.Close();
        }

        [Fact]
        public void EnterOnTheHeadsLastColumnGoesOnToTheLinesFirstColumn()
        {
            w_bill_itembuy w = Open<w_bill_itembuy>("APP_150207");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, 1, "provider", "TBBP");
            // EnterLastColumn gives the head's last column. Enter there, typing 头, must move focus
            // to the lines at row 1, code, without adding a second head row.
            w.dw_1.SetColumn(w.dw_1.EnterLastColumn);
            ProgramSetup.PressEnter(w.dw_1, "头");
            Assert.True(w.dw_2.ContainsFocus || w.ActiveControl == w.dw_2);
            Assert.Equal("1:code", w.dw_2.il_CurrentRow + ":" + w.dw_2.is_CurrentColumn);
            Assert.Equal(1, w.dw_1.RowCount);
            w.Dispose();
        }

        [Fact]
        public void LinesEndOnATitledColumnAUserTypesAndTheNextLineStartsAtTheGoodsCode()
        {
            // A contract of TBBP valid from 2000 to 2099 is seeded for windows whose head has a
            // contractid column.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into contract(id,provider,begindate,enddate,verifier) values('TBBHT','TBBP','2000-01-01','2099-12-31','admin')"), Program.zg.ErrorMessage);
            // Four windows of different bill types go through the same check, each disposed at the
            // end of its pass.
            foreach (w_basic_bill w in new w_basic_bill[] { Open<w_bill_itembuy>("APP_150207"), Open<w_bill_accept>("APP_150214"), Open<w_bill_orderapply>("APP_150102"), Open<w_bill_commodity_pos>("APP_100104") })
            {
                Assert.True(w.ue_addtive());
                // Each head column is typed only where the window's head has it.
                foreach (var kv in new xdic("provider", "TBBP", "contractid", "TBBHT", "import", "000101"))
                    if (w.dw_1.DataWindowColumnExists(kv.Key)) Type(w.dw_1, 1, kv.Key, (string)kv.Value);
                foreach (string ls_code in new[] { "TBB01", "TBB03" })
                {
                    Type(w.dw_2, w.dw_2.RowCount, "code", ls_code);
                    string ls_last = w.dw_2.EnterLastColumn;
                    // The line's Enter column must carry a real title. Describe of its _t.text
                    // gives the header text, which may not be empty, !, ?, the column's own name
                    // or 企业.
                    Assert.DoesNotContain(w.dw_2.Describe(ls_last + "_t.text"), new[] { string.Empty, "!", "?", ls_last, "企业" });
                    w.dw_2.SetColumn(ls_last);
                    ProgramSetup.PressEnter(w.dw_2);
                    // Enter there must open the next line at its goods code.
                    Assert.Equal(w.dw_2.RowCount + ":code", w.dw_2.il_CurrentRow + ":" + w.dw_2.is_CurrentColumn);
                }
                // Rows 1 to RowCount are read. The third, empty row adds nothing after its comma,
                // so the expected string ends in a comma.
                Assert.Equal("TBB01,TBB03,", string.Join(",", Enumerable.Range(1, w.dw_2.RowCount).Select(r => w.dw_2.GetItemString(r, "code"))));
                w.Dispose();
            }
        }

        [Fact]
        public void ApprovedAndReopenedBillsListTheirLinesGoodsNames()
        {
            w_bill_orderapply w = Open<w_bill_orderapply>("APP_150102");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, 1, "provider", "TBBP");
            Type(w.dw_1, 1, "import", "TBBD");
            Type(w.dw_2, 1, "code", "TBB01");
            Type(w.dw_2, 1, "amount", "2");
            ProgramSetup.NextLine(w.dw_2);
            Type(w.dw_2, 2, "code", "6900000097035");
            Type(w.dw_2, 2, "amount", "1");
            // The bill is approved without a save first. Both lines must then carry the names
            // looked up for their codes, TBB03 having been typed by its barcode.
            Assert.True(w.ue_verify());
            Assert.Equal("TBB01 测试手机,TBB03 测试耳机", string.Join(",", Enumerable.Range(1, w.dw_2.RowCount).Select(r => w.dw_2.GetItemString(r, "code") + " " + w.dw_2.GetItemString(r, "name"))));
            w.Close();
            // A receiving bill is approved too, so both bill bases are checked after reopening;
            // w.is_billid is still read from the closed order window.
            string ls_receive = VerifiedBill<w_bill_receive>("APP_150204", "SH", 1);
            foreach (w_basic_bill r in new w_basic_bill[] { Reopen<w_bill_orderapply>("APP_150102", w.is_billid), Reopen<w_bill_receive>("APP_150204", ls_receive) })
            {
                Assert.Equal("TBB01 测试手机", r.dw_2.GetItemString(1, "code") + " " + r.dw_2.GetItemString(1, "name"));
                r.Close();
            }
        }

        [Fact]
        public void SecondNewBillInTheSheetIsApprovedWithTheToolbarsApproveAfterTheFirst()
        {
            w_main_chrome frame = new w_main_chrome();
            // A real main frame with w_sys_app as its main window, so the bill opens as a tab and
            // is driven through the frame's toolbar.
            ProgramSetup.WithOptions("[Main]\r\nMainWindow=w_sys_app\r\n", () => frame.Show());
            try
            {
                Assert.True(frame.browserContainer1.TabForms.OfType<w_sys_app>().Single().OpenChildWindow("w_bill_provider_order", "M", "供应商订货单"));
                w_bill_provider_order w = frame.browserContainer1.TabForms.OfType<w_bill_provider_order>().Single();
                // StatusStrip derives from ToolStrip, so it is skipped to reach the frame's first
                // toolbar.
                ToolStripItemCollection bar = frame.Controls.OfType<ToolStrip>().First(t => !(t is StatusStrip)).Items;
                foreach (string ls_code in new[] { "TBB01", "TBB03" }) // the second after the first is approved
                {
                    bar["m_new"].PerformClick();
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "TBBP");
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "import", "TBBD");
                    Type(w.dw_2, 1, "code", ls_code);
                    Type(w.dw_2, 1, "amount", "2");
                    bar["m_save"].PerformClick();
                    // Approve must be enabled for the second new bill as well. The goods code is
                    // the assertion message, telling which pass failed.
                    Assert.True(bar["m_verify"].Enabled, ls_code);
                    bar["m_verify"].PerformClick();
                    // Each bill's verifier is found through the code of its only line.
                    Assert.Equal("系统管理员", Get("select f.verifier from billdata_fath f join billdata_chi c on c.id=f.id where c.code='" + ls_code + "'"));
                }
            }
            finally { frame.Dispose(); }
        }

        [Fact]
        public void TransferBillSavedUnapprovedIsListedWhenTheWindowIsOpenedAgain()
        {
            ProgramSetup.InFrame(frame =>
            {
                w_bill_move w = ProgramSetup.Sheet<w_bill_move>(frame, "商品调拨单", out ToolStripItemCollection bar);
                // The transfer is saved without approval. After the sheet is closed by the toolbar
                // and opened again, its id must be in the bill list dw_tree, where FindRow gives 0
                // when no row matches.
                string ls_id = SavedBill(w, bar, "export", "000101", "import", "TBBD");
                bar["m_close"].PerformClick();
                w = ProgramSetup.Sheet<w_bill_move>(frame, "商品调拨单", out bar);
                Assert.True(w.dw_tree.FindRow("id='" + ls_id + "'", 1, w.dw_tree.RowCount) > 0, ls_id);
            });
        }

        [Fact]
        public void BillsFootShowsItsRowWholeAlsoUnderItsScrollBar()
        {
            ProgramSetup.InFrame(frame =>
            {
                w_bill_itembuy w = ProgramSetup.Sheet<w_bill_itembuy>(frame, "单品采购单", out ToolStripItemCollection bar);
                bar["m_new"].PerformClick();
                // The foot dw_3 holds a DataGridView; after 新增 its current row is the new bill's.
                DataGridView grid = w.dw_3.Controls.OfType<DataGridView>().Single();
                foreach (int li_width in new[] { 1000, 700 }) // the foot's columns fit, then overflow
                {
                    w.Width = li_width;
                    // DoEvents lets the resize lay out the grid before its scroll bar and rows are
                    // read.
                    Application.DoEvents();
                    HScrollBar lh_scroll = grid.Controls.OfType<HScrollBar>().Single();
                    // The horizontal scroll bar must show only at the narrower width of 700.
                    Assert.Equal(li_width < 1000, lh_scroll.Visible);
                    Assert.Equal("系统管理员", grid.Rows[grid.CurrentCell.RowIndex].Cells["operator"].FormattedValue);
                    // With false as its second argument, GetRowDisplayRectangle returns the whole
                    // row rather than the visible part. A bottom within the height above the
                    // scroll bar means nothing is cut off; a bottom of 0 would mean the row is not
                    // displayed.
                    Assert.InRange(grid.GetRowDisplayRectangle(grid.CurrentCell.RowIndex, false).Bottom, 1, grid.ClientSize.Height - (lh_scroll.Visible ? lh_scroll.Height : 0)); // the row whole above the scroll bar
                }
            });
        }

        [Fact]
        public void BillsFootShowsTheBillSavedLastAndTheOneClickedInTheList()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into contract(id,provider,begindate,enddate,verifier) values('TBBHT','TBBP','2000-01-01','2099-12-31','admin')"), Program.zg.ErrorMessage);
            ProgramSetup.InFrame(frame =>
            {
                // bar starts null and is set through the out argument of whichever Sheet call
                // runs. The lambdas capture bar, so after af_open it holds the toolbar of the
                // window just opened.
                ToolStripItemCollection bar = null;
                foreach (Func<w_basic_bill> af_open in new Func<w_basic_bill>[] { () => ProgramSetup.Sheet<w_bill_itembuy>(frame, "单品采购单", out bar), () => ProgramSetup.Sheet<w_bill_sendapply>(frame, "要货申请单", out bar), () => ProgramSetup.Sheet<w_bill_shop_commodity>(frame, "超市建档申请单", out bar) }) // the foot shared, set only, and scrolled by the window's own 新增
                {
                    w_basic_bill w = af_open();
                    DataGridView grid = w.dw_3.Controls.OfType<DataGridView>().Single();
                    string ls_first = string.Empty;
                    foreach (string ls_code in new[] { "TBB01", "TBB03" }) // the first approved
                    {
                        bar["m_new"].PerformClick();
                        foreach (var kv in new xdic("provider", "TBBP", "contractid", "TBBHT", "import", "000101"))
                            if (w.dw_1.DataWindowColumnExists(kv.Key)) Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
                        Type(w.dw_2, 1, "code", ls_code);
                        if (w.dw_2.DataWindowColumnExists("amount")) Type(w.dw_2, 1, "amount", "2");
                        bar["m_save"].PerformClick();
                        // Only the first bill is approved. Once ls_first holds its id, the second
                        // bill is saved and left unapproved.
                        if (ls_first != string.Empty) continue;
                        bar["m_verify"].PerformClick();
                        ls_first = w.is_billid;
                    }
                    // The foot must show the bill saved last, with an empty verifier since it is
                    // unapproved. With no current row, ?. yields empty text and the comparison
                    // fails.
                    Assert.Equal(w.is_billid + " ", grid.CurrentRow?.Cells["id"].FormattedValue + " " + grid.CurrentRow?.Cells["verifier"].FormattedValue);
                    // An empty query lists the bills, and the first bill is then clicked in the
                    // list.
                    Assert.True(ProgramSetup.QueryInDialog(w, new xdic()));
                    ProgramSetup.ClickCell(w.dw_tree, w.dw_tree.FindRow("id='" + ls_first + "'", 1, w.dw_tree.RowCount), "id");
                    // The foot now shows the first bill and its verifier.
                    Assert.Equal(ls_first + " 系统管理员", grid.CurrentRow?.Cells["id"].FormattedValue + " " + grid.CurrentRow?.Cells["verifier"].FormattedValue);
                }
            });
        }

        [Fact]
        public void ShopCommodityBillsNewBillAfterAnApprovedOneTakesItsLinesAndApproval()
        {
            ProgramSetup.InFrame(frame =>
            {
                w_bill_shop_commodity w = ProgramSetup.Sheet<w_bill_shop_commodity>(frame, "超市建档申请单", out ToolStripItemCollection bar);
                foreach (string ls_code in new[] { "6900000097011", "6900000097035" }) // TBB01, then TBB03 after the first is approved
                {
                    bar["m_new"].PerformClick();
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "TBBP");
                    // The goods are given by barcode in main_barcode.
                    Type(w.dw_2, 1, "main_barcode", ls_code);
                    // The click puts the cursor on remark, so the Enter below acts there.
                    ProgramSetup.ClickCell(w.dw_2, 1, "remark");
                    ProgramSetup.PressEnter(w.dw_2); // Enter on the line's 备注: the next line
                    // Code, row count and the approve button's state are joined so a failure names
                    // its pass. 2 rows means Enter opened the next line, and approve must be
                    // enabled without a save click.
                    Assert.Equal(ls_code + " 2 True", ls_code + " " + w.dw_2.RowCount + " " + bar["m_verify"].Enabled);
                    bar["m_verify"].PerformClick();
                }
            });
        }

        [Fact]
        public void ShopCommodityBillsStartedTogetherInTwoSheetsAreSavedUnderTheirOwnNumbers()
        {
            // Two sheets of the same window, opened from one menu row.
            w_bill_shop_commodity[] ws = { Open<w_bill_shop_commodity>("APP_130121"), Open<w_bill_shop_commodity>("APP_130121") };
            foreach (w_bill_shop_commodity w in ws) Assert.True(w.ue_addtive()); // both 新增 in the same second
            // The bill numbers must differ even though both bills were made in the same second.
            Assert.NotEqual(ws[0].is_billid, ws[1].is_billid);
            string[] ls_codes = { "6900000097011", "6900000097035" };
            for (int i = 0; i < 2; i++)
            {
                Type(ws[i].dw_1, ws[i].dw_1.il_CurrentRow, "provider", "TBBP");
                Type(ws[i].dw_2, 1, "main_barcode", ls_codes[i]);
                Assert.True(ws[i].ue_save());
            }
            // Each bill's saved lines are read back by its own id in window order; the first must
            // hold only the first barcode and the second only the second.
            Assert.Equal(string.Join(" ", ls_codes), string.Join(" ", ws.Select(w => Get("select group_concat(main_barcode) from commodity_req_chi where id='" + w.is_billid + "'"))));
            foreach (w_bill_shop_commodity w in ws) w.Close();
        }

        [Fact]
        public void BillTypedAndClosedAsksWhetherToSaveItCancelKeepsTheSheetAndYesSavesIt()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into contract(id,provider,begindate,enddate,verifier) values('TBBHT','TBBP','2000-01-01','2099-12-31','admin')"), Program.zg.ErrorMessage);
            ProgramSetup.InFrame(frame =>
            {
                w_bill_itembuy w = ProgramSetup.Sheet<w_bill_itembuy>(frame, "单品采购单", out ToolStripItemCollection bar);
                bar["m_new"].PerformClick();
                Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "TBBP");
                Type(w.dw_2, 1, "code", "TBB01");
                // Close is clicked twice. The first 询问 box is answered Cancel, which leaves the
                // sheet open for the second click, answered Yes.
                foreach (DialogResult li_answer in new[] { DialogResult.Cancel, DialogResult.Yes })
                    ProgramSetup.WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox") && d.Text == "询问") d.DialogResult = li_answer; }, () => bar["m_close"].PerformClick());
                // Yes saved the typed bill and closed the sheet, so the sheet is disposed and the
                // head of the TBB01 line carries TBBP.
                Assert.True(w.IsDisposed);
                Assert.Equal("TBBP", Get("select f.provider from billdata_fath f join billdata_chi c on c.id=f.id where c.code='TBB01'"));
            });
        }

        [Fact]
        public void DeleteOfAListedBillRemovesThatBillAndItsLinesAloneAndNotAnApprovedOne()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into contract(id,provider,begindate,enddate,verifier) values('TBBHT','TBBP','2000-01-01','2099-12-31','admin')"), Program.zg.ErrorMessage);
            ProgramSetup.InFrame(frame =>
            {
                w_bill_itembuy w = ProgramSetup.Sheet<w_bill_itembuy>(frame, "单品采购单", out ToolStripItemCollection bar);
                // Three bills are saved one after another with the same head.
                string[] ls_ids = new string[3];
                for (int i = 0; i < 3; i++) // the third approved
                    ls_ids[i] = SavedBill(w, bar, "provider", "TBBP", "import", "000101");
                // Approves the bill the window shows, the third one saved.
                bar["m_verify"].PerformClick();
                // The empty query lists all three bills.
                Assert.True(ProgramSetup.QueryInDialog(w, new xdic()));
                // Every message box inside the block is answered Yes.
                ProgramSetup.WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () =>
                {
                    foreach (string ls_id in ls_ids.Skip(1)) // 是 to 是否确定删除该票据？
                    {
                        // The second and third bills are each picked in the list and deleted; the
                        // third is approved.
                        ProgramSetup.ClickInto(w.dw_tree, w.dw_tree.FindRow("id='" + ls_id + "'", 1, w.dw_tree.RowCount), "id");
                        bar["m_delete"].PerformClick();
                    }
                    // The deletions are written by saving.
                    bar["m_save"].PerformClick();
                });
                // Expected: the first and third heads each keep 1 line and the second head is
                // gone. The next line checks that its lines went with it.
                Assert.Equal(ls_ids[0] + " 1," + ls_ids[2] + " 1", Get("select group_concat(concat(id,' ',(select count(*) from billdata_chi c where c.id=f.id)) order by id) from billdata_fath f where id in ('" + string.Join("','", ls_ids) + "')"));
                Assert.Equal("0", Get("select count(*) from billdata_chi where id='" + ls_ids[1] + "'"));
            });
        }

        [Fact]
        public void SecondQueryMarksTheBillTheHeadShowsAndAClickOnAnotherShowsIt()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into contract(id,provider,begindate,enddate,verifier) values('TBBHT','TBBP','2000-01-01','2099-12-31','admin')"), Program.zg.ErrorMessage);
            ProgramSetup.InFrame(frame =>
            {
                w_bill_itembuy w = ProgramSetup.Sheet<w_bill_itembuy>(frame, "单品采购单", out ToolStripItemCollection bar);
                // The bill list's grid; its current row marks the bill being shown.
                DataGridView grid = w.dw_tree.Controls.OfType<DataGridView>().Single();
                // Two bills are saved, and the second stays in the window.
                for (int i = 0; i < 2; i++)
                {
                    bar["m_new"].PerformClick();
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "TBBP");
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "import", "000101");
                    Type(w.dw_2, 1, "code", "TBB01");
                    bar["m_save"].PerformClick();
                }
                for (int i = 0; i < 2; i++) // 查询, the second bill clicked in the list, 查询 again
                {
                    Assert.True(ProgramSetup.QueryInDialog(w, new xdic()));
                    // After each query, the marked row in the list must be the bill the head
                    // shows.
                    Assert.Equal(w.is_billid, grid.CurrentRow?.Cells["id"].FormattedValue);
                    ProgramSetup.ClickCell(w.dw_tree, 2, "id");
                    // Clicking row 2 must load that row's bill into the window.
                    Assert.Equal(w.dw_tree.GetItemString(2, "id"), w.is_billid);
                }
            });
        }

        [Fact]
        public void ApproveAfterAQueryThatListsNothingApprovesNoBill()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into contract(id,provider,begindate,enddate,verifier) values('TBBHT','TBBP','2000-01-01','2099-12-31','admin')"), Program.zg.ErrorMessage);
            ProgramSetup.InFrame(frame =>
            {
                w_bill_itembuy w = ProgramSetup.Sheet<w_bill_itembuy>(frame, "单品采购单", out ToolStripItemCollection bar);
                string ls_id = SavedBill(w, bar, "provider", "TBBP", "import", "000101");
                foreach (string ls_query in new[] { ls_id, "TBBNONE" }) // the bill's 单号, then one no bill has
                    Assert.True(ProgramSetup.QueryInDialog(w, new xdic("id", ls_query)));
                // With the last query listing nothing, approve must act on no bill: the saved bill
                // keeps an empty verifier and the window holds no id.
                bar["m_verify"].PerformClick();
                Assert.Equal(string.Empty, Get("select verifier from billdata_fath where id='" + ls_id + "'"));
                Assert.Equal(string.Empty, w.is_billid);
            });
        }

        [Fact]
        public void DeleteOfALineRemovesThatLineAndNotAnApprovedBillsLine()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into contract(id,provider,begindate,enddate,verifier) values('TBBHT','TBBP','2000-01-01','2099-12-31','admin')"), Program.zg.ErrorMessage);
            ProgramSetup.InFrame(frame =>
            {
                w_bill_itembuy w = ProgramSetup.Sheet<w_bill_itembuy>(frame, "单品采购单", out ToolStripItemCollection bar);
                bar["m_new"].PerformClick();
                Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "TBBP");
                Type(w.dw_1, w.dw_1.il_CurrentRow, "import", "000101");
                foreach (string ls_code in new[] { "TBB01", "TBB03" })
                {
                    Type(w.dw_2, w.dw_2.RowCount, "code", ls_code);
                    Type(w.dw_2, w.dw_2.RowCount, "amount", "2");
                    // NextLine after each line leaves a third, empty row.
                    ProgramSetup.NextLine(w.dw_2);
                }
                bar["m_save"].PerformClick();
                // The first line, TBB01, is deleted from the saved bill, and save must then be
                // enabled to write the change.
                ProgramSetup.ClickInto(w.dw_2, 1, "code");
                bar["m_delete"].PerformClick();
                Assert.True(bar["m_save"].Enabled);
                bar["m_save"].PerformClick();
                // The bill is approved with TBB03 as its only line.
                bar["m_verify"].PerformClick();
                ProgramSetup.ClickInto(w.dw_2, 1, "code"); // the approved bill's line stays
                bar["m_delete"].PerformClick();
                // Delete on the approved bill must leave its line both in the window and in the
                // table.
                Assert.Equal("TBB03", w.dw_2.GetItemString(1, "code"));
                Assert.Equal("TBB03 系统管理员", Get("select concat(group_concat(c.code),' ',f.verifier) from billdata_chi c join billdata_fath f on f.id=c.id where c.id='" + w.is_billid + "'"));
            });
        }

        [Fact]
        public void LineDeletedFromASavedBillIsGoneWhenThatBillAloneIsSaved()
        {
            // A batch sale with two numbered lines is seeded directly; its TBB lines let Clean
            // find and remove it.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,operator) values('TBBPF01','100001','批发出库单',curdate(),'0001','0001','TBBD','admin');
                insert into billdata_chi(id,nd,corpid,code,amount,price,costprice) values('TBBPF01',1,'100001','TBB01',3,8,6),('TBBPF01',2,'100001','TBB03',1,90,60);"), Program.zg.ErrorMessage);
            ProgramSetup.InFrame(frame =>
            {
                w_bill_batchsale w = ProgramSetup.Sheet<w_bill_batchsale>(frame, "批发出库单", out ToolStripItemCollection bar);
                // The bill is loaded by id into the sheet opened from the frame.
                Assert.True(w.ue_query(new xdic("id", "TBBPF01"), null, true));
                // The TBB01 line is found by its code wherever it sits.
                ProgramSetup.ClickInto(w.dw_2, w.dw_2.FindRow("code='TBB01'", 1, w.dw_2.RowCount), "code");
                bar["m_delete"].PerformClick();
                // 保存本张单据 is chosen by its text from the right menu. The deleted line must then be
                // gone from billdata_chi.
                w.RightMenuClicked("保存本张单据", EventArgs.Empty);
                Assert.Equal("TBB03", Get("select group_concat(code) from billdata_chi where id='TBBPF01'"));
            });
        }

        [Fact]
        public void BankTransferIsTakenBackThroughItsRollbackProcedure()
        {
            // Two finance accounts of store 0001: TBBK1 is paid from and TBBK2 is paid into.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sys_finance(corpid,organ,code,name) values('100001','0001','TBBK1','测试转出帐户'),('100001','0001','TBBK2','测试转入帐户');"), Program.zg.ErrorMessage);
            w_bill_bank w = Open<w_bill_bank>("APP_180109");
            // The bank window must list m_cancel among its menu items for the take-back below.
            Assert.Contains("m_cancel", w.is_MenuItems);
            Assert.True(w.ue_addtive());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "bank_code", "TBBK1");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "balaid", "TBBK2");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "sum_paid", "80");
            // Approving 80 from TBBK1 to TBBK2 is expected to write 2 account_bank rows.
            Assert.True(w.ue_verify());
            Assert.Equal("2", Get("select count(*) from account_bank where code like 'TBB%'"));
            Assert.True(w.ue_cancel());
            // After the take-back, no account_bank row joins the transfer and its verifier is
            // empty, so 0 rows and an empty max give 0:.
            Assert.Equal("0:", Get("select concat(count(a.code),':',ifnull(max(p.verifier),'')) from pay_record p left join account_bank a on a.billid=p.id where p.bank_code='TBBK1'"));
            // A second take-back of the same bill is refused.
            Assert.False(w.ue_cancel());
            Assert.True(ProgramSetup.QueryInDialog(w, new xdic("busdate1", DateTime.Today, "busdate2", "今天"))); // text the date field refuses
            // The transfer's id was generated in the window, so it is read from pay_record.
            string ls_id = Get("select id from pay_record where bank_code='TBBK1'");
            Assert.True(w.dw_1.FindRow("id='" + ls_id + "'", 1, w.dw_1.RowCount) > 0);
            // A date range ending yesterday must not list today's transfer.
            Assert.True(ProgramSetup.QueryInDialog(w, new xdic("busdate1", DateTime.Today.AddDays(-2), "busdate2", DateTime.Today.AddDays(-1))));
            Assert.Equal(0, w.dw_1.FindRow("id='" + ls_id + "'", 1, w.dw_1.RowCount));
            w.Close();
        }

        [Fact]
        public void OrderingSuggestionReportsTheSalesBeyondTheStock()
        {
            // TBBD sold 5 phones today and holds 2.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sell_data(organ,depart,busdate,code,amount) values('0001','TBBD',curdate(),'TBB01',5);
                insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TBBD','TBB01',2,1400);"), Program.zg.ErrorMessage);
            w_repo_dhjy w = Open<w_repo_dhjy>("APP_150120");
            Assert.True(w.ue_query(new xdic(), null, true));
            int li_row = w.dw_report.FindRow("code='TBB01'", 1, w.dw_report.RowCount);
            Assert.True(li_row > 0);
            // The suggested order is sales beyond stock: 5 − 2 = 3. The 0.## format drops trailing
            // zeros.
            Assert.Equal("TBBD 5 2 3", string.Format("{0} {1:0.##} {2:0.##} {3:0.##}", w.dw_report.GetItemString(li_row, "depart"), w.dw_report.GetItemDecimal(li_row, "amou_sell"), w.dw_report.GetItemDecimal(li_row, "amou_stock"), w.dw_report.GetItemDecimal(li_row, "amou_order")));
            w.Close();
        }

        [Fact]
        public void StocktakeOpenedByIdShowsThatBillNotTheFirst()
        {
            // Two counts of the phone in TBBD: 1 in TBBPD1 and 2 in TBBPD2.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into check_fath(id,corpid,bill_type,organ_code,organ,import,billid,busdate,operator) values('TBBPD1','100001','商品实盘单','0001','0001','TBBD','TBBPD1',curdate(),'admin'),('TBBPD2','100001','商品实盘单','0001','0001','TBBD','TBBPD2',curdate(),'admin');
                insert into check_chi(id,code,amount) values('TBBPD1','TBB01',1),('TBBPD2','TBB01',2);"), Program.zg.ErrorMessage);
            w_bill_check w = Open<w_bill_check>("APP_160118");
            Assert.True(w.ue_query(new xdic("id", "TBBPD2"), null, true));
            Assert.Equal("TBBPD2", w.is_billid);
            // Amount 2 shows the second bill's lines were loaded, not the first's.
            Assert.Equal(2m, w.dw_2.GetItemDecimal(1, "amount"));
            w.Close();
        }

        [Fact]
        public void ConsignmentReturnTakesOnlyTheSuppliersGoodsFromItsFirstLine()
        {
            // Supplier TBBQ and both contracts are removed before the inserts and again at the
            // end, since Clean removes only TBBP's contracts.
            const string clean = "delete from provider where code='TBBQ'; delete from contract where id in ('TBBQHT','TBBPHT');";
            // TBBQ is a 联营 supplier with contract TBBQHT, and TBBP gets contract TBBPHT.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into provider(code,name,jyfs) values('TBBQ','测试联营商','联营'); insert into contract(id,corpid,provider,opstyle) values('TBBQHT','100001','TBBQ','联营'),('TBBPHT','100001','TBBP','联营');"), Program.zg.ErrorMessage);
            w_bill_reced_ly w = Open<w_bill_reced_ly>("APP_150210");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, 1, "provider", "TBBQ");
            Type(w.dw_1, 1, "contractid", "TBBQHT");
            // 6900000097028 is the barcode of TBB02, a TBBP good. Typed under TBBQ, it is refused
            // and the code is left null.
            Type(w.dw_2, 1, "code", "6900000097028");
            Assert.True(w.dw_2.IsItemNull(1, "code"));
            // Once the head's supplier is TBBP, the same barcode is taken as TBB02.
            Type(w.dw_1, 1, "provider", "TBBP");
            Type(w.dw_2, 1, "code", "6900000097028");
            Assert.Equal("TBB02", w.dw_2.GetItemString(1, "code"));
            w.Dispose();
            Program.zg.ExecuteSQLTransaction(clean);
        }
    }
}
