// Ordering, receiving, returns, transfers, losses, stocktakes and cost adjustments: each bill opened from its menu row, created, saved, verified and reopened.
using System;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests can share the
    /// static Program settings and the same database rows. xUnit also builds a new instance of this
    /// class for each test, so the constructor and Dispose wrap every single test.
    /// </summary>
    [Collection("Program")]
    public class OrderStockTests : IClassFixture<BillFixture>, IDisposable
    {
        /// <summary>
        /// Deletes every row the tests can leave behind, found by the T93 codes, HT93Q and the rice
        /// T9301. Bill heads are deleted through the ids of their T9301 lines before those lines
        /// go, because afterwards the heads could no longer be found. The same text runs before the
        /// seed inserts and again in Dispose, so leftovers from a failed run do not break the next
        /// one.
        /// </summary>
        const string Clean = @"delete from commodity where code in ('T9301','T9302'); delete from sys_depart where code in ('T93D','T93E','T93F'); delete from cur_stock where depart in ('T93D','T93E','T93F');
            delete from account where depart in ('T93D','T93E','T93F'); delete from provider where code in ('T93P','T93Q'); delete from provider_price where code='T9301';
            delete from billdata_fath where id in (select id from billdata_chi where code='T9301'); delete from billdata_chi where code='T9301';
            delete from check_fath where id in (select id from check_chi where code='T9301'); delete from check_chi where code='T9301';
            delete from adjust_fath where id in (select id from adjust_chi where code='T9301'); delete from adjust_chi where code='T9301';
            delete from sell_data where code='T9301'; delete from sendapply_info where code in ('T9301','T9302'); delete from billdata_acc where code='T9301'; delete from account_prov where provider='T93Q'; delete from contract where id='HT93Q';";

        /// <summary>
        /// Seeds one scenario for each test. The rice T9301 costs 40 and sells at 50, and T93P is
        /// its goods supplier. T93Q supplies it at 40 under contract HT93Q. T93D and T93E are
        /// departments of store 0001, and only T93D holds stock: 10 bags worth 400, so 40 a bag.
        /// </summary>
        public OrderStockTests()
        {
            // Puts every current store setting on 0001. The seeded departments and the store
            // filters of the windows rely on this.
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
            // The clean-up and the inserts run as one batch. A failing insert stops the test, with
            // the database message as the assertion text.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider) values('T9301','测试大米','6900000093018','袋','单品',50,40,'T93P');
                insert into provider(code,name,jyfs) values('T93P','测试粮油','联营'),('T93Q','测试米业','经销');
                insert into provider_price(code,provider,organ,costprice,id,state) values('T9301','T93Q','0001',40,'HT93Q','正常'); insert into contract(id,corpid,provider) values('HT93Q','100001','T93Q');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','T93D','粮油部','0001','0001','S2','是'),('100001','T93E','仓库','0001','0001','S2','是');
                insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','T93D','T9301',10,400);"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// The result is not checked here, so a failing clean-up does not hide the outcome of the
        /// test.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);

        /// <summary>
        /// Returns the summed stock of the rice in one department as the database formats it, for
        /// example "7.000". The tests therefore compare text with three decimals. A department with
        /// no row is never compared with a number here.
        /// </summary>
        static string Stock(string as_depart) => Get("select sum(amount) from cur_stock where depart='" + as_depart + "' and code='T9301'");

        /// <summary>A new bill of the window, its head items set, with one line of the test rice; its number starts with the store and the prefix.</summary>
        static string NewBill(w_basic_bill w, string as_prefix, decimal ad_amount, params string[] head)
        {
            // ue_addtive must succeed before is_billid holds the new bill number that the next
            // assertion checks.
            Assert.True(w.ue_addtive());
            // Every new bill number is expected to begin with "01" followed by the window's
            // prefix. An empty prefix checks only the "01".
            Assert.StartsWith("01" + as_prefix, w.is_billid);
            // head holds column and value pairs, for example "export","T93D". An odd count would
            // make head[i + 1] run past the end of the array.
            for (int i = 0; i < head.Length; i += 2) Type(w.dw_1, w.dw_1.il_CurrentRow, head[i], head[i + 1]);
            // The rice is typed by its barcode. The next assertion proves the window turned the
            // barcode into the code T9301.
            Type(w.dw_2, 1, "code", "6900000093018");
            Assert.Equal("T9301", w.dw_2.GetItemString(1, "code"));
            // Typed as text, as a user would. NewBill with 0 still types "0", which the
            // replenishment and limit bills rely on.
            Type(w.dw_2, 1, "amount", ad_amount.ToString());
            return w.is_billid;
        }

        /// <summary>A new bill (NewBill) of the window of a menu row, taken through steps, closed, and reopened verified with its one line of ad_final.</summary>
        static void Bill<T>(string as_module, string as_prefix, decimal ad_amount, decimal ad_final, Action<T, string> steps, params string[] head) where T : w_basic_bill
        {
            // Opens the window through its menu row, so module rights and setup run as they do for
            // a user.
            T w = Open<T>(as_module);
            string ls_id = NewBill(w, as_prefix, ad_amount, head);
            // steps does the saving and verifying. Bill itself never saves, so a bill that steps
            // neither saves nor verifies would not be found when reopened.
            steps(w, ls_id);
            w.Close();
            // Reopening by id reads the bill back from the database. The checks below therefore
            // test what was stored, not what the closed window showed.
            w = Reopened<T>(as_module, ls_id);
            Assert.Equal(1, w.dw_2.RowCount);
            Assert.Equal(ad_final, w.dw_2.GetItemDecimal(1, "amount"));
            w.Close();
        }

        [Fact]
        public void LossBillTakesTheLostGoodsOutOfTheDepartmentOnVerify()
        {
            // Loss of 3 from 10 bags leaves 7. The account row books 3 × 40 = 120 as a negative
            // cost.
            Bill<w_bill_lose>("APP_160111", "BS", 3, 3, (w, ls_id) =>
            {
                Assert.True(w.ue_save());
                // Verifying must fail while the head has no export department. It passes once T93D
                // is typed.
                Assert.False(w.ue_verify());
                Type(w.dw_1, 1, "export", "T93D");
                Assert.True(w.ue_verify());
                Assert.Equal("7.000", Stock("T93D"));
                Assert.Equal("-120.00", Get("select sum_cost from account where billid='" + ls_id + "' and resume='报损'"));
            });
        }

        [Fact]
        public void ReplenishmentBillIsVerifiedOnlyWithAQuantityAndLeavesTheStock()
        {
            // The line starts at 0, and verifying is refused until 5 is typed. The final check of
            // 5 proves the typed quantity was saved. The stock of T93D stays at 10, because this
            // bill moves no goods.
            Bill<w_bill_stockapply>("APP_150105", "BH", 0, 5, (w, ls_id) =>
            {
                Assert.True(w.ue_save());
                Assert.False(w.ue_verify());
                Type(w.dw_2, 1, "amount", "5");
                Assert.True(w.ue_verify());
                Assert.Equal("10.000", Stock("T93D"));
            });
        }

        [Fact]
        public void ReplenishmentQueryLeavesOutAnotherStoresUnverifiedBill()
        {
            // Stores an unverified bill of store 0002 for T93D. Querying it by id from store 0001
            // must find no row: FindRow gives 0 when nothing matches.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into billdata_fath(corpid,id,bill_type,organ_code,organ,busdate,import) values('100001','T93BH2','卖场补货单','0002','0002',curdate(),'T93D'); insert into billdata_chi(corpid,id,code,amount) values('100001','T93BH2','T9301',5);"), Program.zg.ErrorMessage);
            w_bill_stockapply w = Open<w_bill_stockapply>("APP_150105");
            w.ue_query(new xdic("id", "T93BH2"), null, true);
            Assert.Equal(0, w.dw_1.FindRow("id='T93BH2'", 1, w.dw_1.RowCount));
            w.Close();
        }

        [Fact]
        public void PurchaseBillPutsTheBoughtGoodsIntoTheReceivingDepartmentAtTheirCost()
        {
            // Costprice is filled in from T93Q's supplier price of 40. Verifying puts 4 bags into
            // the receiving department T93E, and the account books 4 × 40 = 160.
            Bill<w_bill_itembuy>("APP_150207", "CH", 4, 4, (w, ls_id) =>
            {
                Assert.Equal(40m, w.dw_2.GetItemDecimal(1, "costprice"));
                Assert.True(w.ue_verify());
                Assert.Equal("4.000", Stock("T93E"));
                Assert.Equal("160.00", Get("select sum_cost from account where billid='" + ls_id + "' and resume='进货'"));
            }, "provider", "T93Q", "contractid", "HT93Q", "import", "T93E");
        }

        [Fact]
        public void InternalReturnSendsTheWholesaleDepartmentsGoodsBackToTheIssuingOne()
        {
            // Makes T93E a department of nature M3 and gives it 5 bags worth 200. Without that
            // stock it would have nothing to send back.
            Assert.True(Program.zg.ExecuteSQLTransaction("update sys_depart set nature='M3' where code='T93E'; insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','T93E','T9301',5,200);"), Program.zg.ErrorMessage);
            // Returning 2 bags moves them from T93E to T93D: T93D goes from 10 to 12 and T93E from
            // 5 to 3. The negative cost on T93E is 2 × 40 = 80.
            Bill<w_bill_movereced>("APP_160106", "NT", 2, 2, (w, ls_id) =>
            {
                Type(w.dw_2, 1, "costprice", "40");
                // Verifying is refused until the client department T93E is typed into the head.
                Assert.False(w.ue_verify());
                Type(w.dw_1, 1, "client", "T93E");
                Assert.True(w.ue_verify());
                Assert.Equal("12.000:3.000", Stock("T93D") + ":" + Stock("T93E"));
                Assert.Equal("-80.00", Get("select sum_cost from account where billid='" + ls_id + "' and depart='T93E'"));
            }, "export", "T93D");
        }

        [Fact]
        public void InternalReturnRefusesTheWholesaleDepartmentAsItsIssuingOne()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("update sys_depart set nature='M3' where code='T93E';"), Program.zg.ErrorMessage);
            w_bill_movereced w = Open<w_bill_movereced>("APP_160106");
            NewBill(w, "NT", 2, "export", "T93D");
            // The handler answers only message boxes, with OK. The typed export T93E is then
            // expected to be undone, so T93D remains.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => Type(w.dw_1, 1, "export", "T93E")); // 出货部门不能是批发部
            Assert.Equal("T93D", w.dw_1.GetItemString(1, "export"));
            w.Dispose();
        }

        [Fact]
        public void RelocationBillMovesTheStockBetweenTwoDepartments()
        {
            // Relocating 6 bags from T93D to T93E leaves 10 − 6 = 4 and 0 + 6 = 6. Verifying with
            // the same department on both sides must fail first.
            Bill<w_bill_stockmove>("APP_160105", "YK", 6, 6, (w, ls_id) =>
            {
                Type(w.dw_1, 1, "export", "T93D");
                Type(w.dw_1, 1, "import", "T93D");
                Assert.False(w.ue_verify());
                Type(w.dw_1, 1, "import", "T93E");
                Assert.True(w.ue_verify());
                Assert.Equal("4.000:6.000", Stock("T93D") + ":" + Stock("T93E"));
            });
        }

        [Fact]
        public void QuickCountSetsTheDepartmentStockToTheCountedQuantity()
        {
            // The count of 9 replaces the stock of 10. The count line keeps the book stock it
            // replaced, 10, in stock_amou.
            Bill<w_bill_quickcheck>("APP_160120", "KP", 9, 9, (w, ls_id) =>
            {
                Type(w.dw_1, 1, "organ", "0001");
                Type(w.dw_1, 1, "import", "T93D");
                Assert.True(w.ue_verify());
                Assert.Equal("9.000", Stock("T93D"));
                Assert.Equal("10.000", Get("select stock_amou from check_chi where id='" + ls_id + "'"));
            });
        }

        [Fact]
        public void CostPriceAdjustmentWritesTheNewCostIntoTheGoodsAndTheSuppliersPrice()
        {
            // Built without NewBill because this window needs no quantity. It starts only the head
            // provider and the line.
            w_bill_adjustcost w = Open<w_bill_adjustcost>("APP_140208");
            Assert.True(w.ue_addtive());
            Assert.StartsWith("01JT", w.is_billid);
            string ls_id = w.is_billid;
            Type(w.dw_1, 1, "provider", "T93Q");
            Type(w.dw_2, 1, "code", "6900000093018");
            // The line's cost is taken from T93Q's supplier price, 40.
            Assert.Equal(40m, w.dw_2.GetItemDecimal(1, "costprice"));
            Assert.True(w.ue_save());
            // Verifying fails while no new cost is typed. After 42.5 is typed it succeeds.
            Assert.False(w.ue_verify());
            Type(w.dw_2, 1, "cost_new", "42.5");
            Assert.True(w.ue_verify());
            // A single query joins the rice with T93Q's supplier price. Both costs must read
            // 42.5000, so the new cost reaches the goods and the supplier price alike.
            Assert.Equal("42.5000:42.5000", Get("select concat(c.costprice,':',p.costprice) from commodity c, provider_price p where c.code='T9301' and p.code='T9301' and p.provider='T93Q'"));
            w.Close();
            w_bill_adjustcost w2 = Reopened<w_bill_adjustcost>("APP_140208", ls_id);
            // The reopened bill must still carry the new cost, so it was saved as well as applied.
            Assert.Equal(42.5m, w2.dw_2.GetItemDecimal(1, "cost_new"));
            w2.Close();
        }

        [Fact]
        public void PriceAdjustmentBillWritesTheNewCostSellingAndMemberPriceIntoTheGoods()
        {
            // Both prices are typed. This window is only verified, not reopened, and the check
            // reads the rice's prices straight back.
            w_bill_adjustcomm w = Open<w_bill_adjustcomm>("APP_140204");
            Assert.True(w.ue_addtive());
            Type(w.dw_2, 1, "code", "6900000093018");
            Type(w.dw_2, 1, "cost_new", "42");
            Type(w.dw_2, 1, "price_new", "55");
            Type(w.dw_2, 1, "price_new", string.Empty); // a cleared new price is refused
            Assert.Equal(55m, w.dw_2.GetItemDecimal(1, "price_new"));
            Type(w.dw_2, 1, "memp_new", "52");
            Assert.True(w.ue_verify());
            // Costprice is stored with four decimals and the prices with two: 42, 55 and the
            // member price 52.
            Assert.Equal("42.0000 55.00 52.00", Get("select concat(costprice,' ',price,' ',memprice) from commodity where code='T9301'"));
            w.Close();
        }

        [Fact]
        public void ReturnApplicationLinesTypedOneAfterTheOtherKeepTheirMoneyOnVerify()
        {
            w_bill_recedapply w = Open<w_bill_recedapply>("APP_150211");
            string ls_id = NewBill(w, "TQ", 6, "provider", "T93Q");
            // The first line's amount of 6 comes from NewBill. With a cost of 20 its money is 6 ×
            // 20 = 120.
            Type(w.dw_2, 1, "costprice", "20");
            // The focus is put on the amount column before Enter. The test relies on Enter there
            // to give the row 2 that the next lines type into.
            w.dw_2.SetColumn("amount");
            PressEnter(w.dw_2);
            Type(w.dw_2, 2, "code", "T9301");
            Type(w.dw_2, 2, "amount", "2");
            Type(w.dw_2, 2, "costprice", "50");
            Assert.True(w.ue_verify());
            // The lines are joined in descending amount order, so the text is stable: 6 × 20 = 120
            // first, then 2 × 50 = 100.
            Assert.Equal("6.000 120.00,2.000 100.00", Get("select group_concat(concat(amount,' ',sum_cost) order by amount desc) from billdata_chi where id='" + ls_id + "'"));
            w.Close();
        }

        [Fact]
        public void TransferInTakesADepartmentOfTheOtherStoreAndMovesItsStock()
        {
            // T93F belongs to store 0002 and holds 8 bags worth 320. The transfer-in must
            // therefore accept an export department of another store.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','T93F','分店粮油部','0002','0002','S2','是'); insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0002','T93F','T9301',8,320);"), Program.zg.ErrorMessage);
            w_bill_moveacc w = Open<w_bill_moveacc>("APP_160107");
            Assert.True(w.ue_addtive());
            ClickCell(w.dw_1, 1, "export");
            Type(w.dw_1, 1, "export", "T93F");
            Type(w.dw_1, 1, "import", "T93D");
            Type(w.dw_2, 1, "code", "T9301");
            Type(w.dw_2, 1, "amount", "3");
            Assert.True(w.ue_verify());
            // Moving 3 bags leaves 8 − 3 = 5 in T93F and makes 10 + 3 = 13 in T93D.
            Assert.Equal("5.000:13.000", Stock("T93F") + ":" + Stock("T93D"));
            w.Close();
        }

        [Fact]
        public void DistributionBillsOfAQueryShowTheirOwnLinesAndMoveTheStockOnVerifyUntilTakenBack()
        {
            w_bill_fhd w = Open<w_bill_fhd>("APP_150108");
            string[] ids = new string[2];
            // Makes two distribution bills from T93D to T93E with 1 and 2 bags. Each is saved but
            // not verified.
            for (int i = 0; i < 2; i++)
            {
                ids[i] = NewBill(w, "FD", i + 1, "export", "T93D", "import", "T93E");
                Assert.True(w.ue_save());
            }
            // The window is closed and opened again, so the query below reads the saved bills and
            // not the ones still in memory.
            w.Close();
            w = Open<w_bill_fhd>("APP_150108");
            Assert.True(w.ue_query("billdata_fath.id in ('" + string.Join("','", ids) + "')", null, true));
            Assert.Equal(2, w.dw_1.RowCount);
            // Calls the tree's focus handler directly for row 2, then row 1. After each move the
            // line shown must be that bill's own: its amount equals its place in ids plus one,
            // whatever order the query returns.
            for (int li_row = 2; li_row >= 1; li_row--)
            {
                w.dw_tree_RowNumberFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(li_row), true);
                Assert.Equal(Array.IndexOf(ids, w.is_billid) + 1m, w.dw_2.GetItemDecimal(1, "amount"));
            }
            // The bill still focused is the one verified. Its amount, 1 or 2, is what must leave
            // T93D and reach T93E.
            decimal ld_amount = w.dw_2.GetItemDecimal(1, "amount");
            Assert.True(w.ue_verify());
            // For example, an amount of 2 expects "8.000:2.000".
            Assert.Equal(string.Format("{0:0.000}:{1:0.000}", 10 - ld_amount, ld_amount), Stock("T93D") + ":" + Stock("T93E"));
            // ue_cancel takes the verification back. The bill is then unverified and both
            // departments return to 10 and 0.
            Assert.True(w.ue_cancel());
            Assert.False(w.ib_verify);
            Assert.Equal("10.000:0.000", Stock("T93D") + ":" + Stock("T93E"));
            w.Close();
        }

        /// <summary>A new distribution bill from T93D to T93E, after the verified requisitions T93YH1 and T93YH2 of store 0001 and T93YH3 of store 0002 (lines of 2, 3 and 4 rice); its condition box double-clicked, and the chooser answered.</summary>
        static w_bill_fhd Requisitions(Action<w_basic_multiple_choose> answer)
        {
            // The three requisitions are inserted already verified. The 0002 one, T93YH3, is there
            // to show that the chooser keeps to the store of the bill.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,organ,organ_code,busdate,verifier) values('T93YH1','100001','门店要货申请单','0001','0001',curdate(),'admin'),('T93YH2','100001','门店要货申请单','0001','0001',curdate(),'admin'),('T93YH3','100001','门店要货申请单','0002','0002',curdate(),'admin');
                insert into billdata_chi(id,corpid,code,amount) values('T93YH1','100001','T9301',2),('T93YH2','100001','T9301',3),('T93YH3','100001','T9301',4);"), Program.zg.ErrorMessage);
            w_bill_fhd w = Open<w_bill_fhd>("APP_150108");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, 1, "export", "T93D");
            Type(w.dw_1, 1, "import", "T93E");
            // Control.OnDoubleClick is protected, so it is called through reflection on the first
            // control named "批量分货条件", searched through all child controls. WithDialog passes the
            // chooser this opens to answer.
            WithDialog(answer, () => typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(w.Controls.Find("批量分货条件", true)[0], new object[] { EventArgs.Empty }));
            return w;
        }

        [Fact]
        public void DistributionBillTakesTheLinesOfEveryRequisitionTickedInItsChooser()
        {
            w_bill_fhd w = Requisitions(d =>
            {
                // Ticks only T93YH1 and T93YH2 in the chooser. FindRow gives their rows whatever
                // order the chooser lists them in.
                foreach (string ls_id in new[] { "T93YH1", "T93YH2" }) Type(d.dw_1, d.dw_1.FindRow("id='" + ls_id + "'", 1, d.dw_1.RowCount), "ifchoosed", "1");
                d.DialogResult = DialogResult.OK;
            });
            // One line for each ticked requisition, 2 + 3 = 5 bags in all once saved.
            Assert.Equal(2, w.dw_2.RowCount);
            Assert.True(w.ue_save());
            Assert.Equal("5.000", Get("select sum(amount) from billdata_chi where id='" + w.is_billid + "'"));
            w.Close();
        }

        [Fact]
        public void DistributionBillChooserOffersOnlyTheRequisitionsOfTheReceivingStore()
        {
            string ls_offered = null;
            w_bill_fhd w = Requisitions(d =>
            {
                // Collects the offered requisition ids that start with T93YH, sorted, so other
                // rows of the database do not matter. The chooser is then cancelled, since only
                // its list is checked.
                ls_offered = string.Join(",", Enumerable.Range(1, d.dw_1.RowCount).Select(r => d.dw_1.GetItemString(r, "id")).Where(id => id.StartsWith("T93YH")).OrderBy(id => id));
                d.DialogResult = DialogResult.Cancel;
            });
            // Only the two requisitions of store 0001 may be offered. T93YH3 of store 0002 must
            // not be.
            Assert.Equal("T93YH1,T93YH2", ls_offered);
            CloseUnsaved(w);
        }

        [Fact]
        public void ReplenishmentProposalReadsOnlyTheSalesOfTheChosenDays()
        {
            // Sales of 14 today and 100 sixty days ago. A query over the last seven days must
            // total only the 14.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sell_data(organ,depart,busdate,code,amount) values('0001','T93D',curdate(),'T9301',14),('0001','T93D',date_add(curdate(),interval -60 day),'T9301',100);"), Program.zg.ErrorMessage);
            w_repo_orderapply w = Open<w_repo_orderapply>("APP_150116");
            Assert.True(w.ue_query(new xdic("busdate1", DateTime.Today.AddDays(-7), "busdate2", DateTime.Today), null, true));
            Assert.Equal(14m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("code='T9301'", 1, w.dw_report.RowCount), "amou_sell"));
            w.Close();
        }

        [Fact]
        public void ReturnBillSheetListsOnlyReturnBills()
        {
            const string ls_clean = "delete from billdata_fath where id in ('TO5R1','TO5R2');";
            Assert.True(Program.zg.ExecuteSQLTransaction(ls_clean + "insert into billdata_fath(id,corpid,bill_type,organ,organ_code,busdate) values('TO5R1','100001','商品退货单','0001','0001',curdate()),('TO5R2','100001','商品订货单','0001','0001',curdate());"), Program.zg.ErrorMessage);
            w_bill_reced w = Open<w_bill_reced>("APP_150209");
            Assert.True(w.ue_query(new xdic("startdate", DateTime.Today, "enddate", DateTime.Today), null, true));
            // Math.Sign turns the return bill's row number into 1, wherever it appears. The order
            // bill must not be found at all, which gives 0.
            Assert.Equal("1:0", string.Format("{0}:{1}", Math.Sign(w.dw_1.FindRow("id='TO5R1'", 1, w.dw_1.RowCount)), w.dw_1.FindRow("id='TO5R2'", 1, w.dw_1.RowCount)));
            w.Close();
            Program.zg.ExecuteSQLTransaction(ls_clean);
        }

        [Fact]
        public void ExpiryDateBillPutsTheNewDateOnTheDepartmentsStock()
        {
            Bill<w_bill_stockdate>("APP_150213", "XQ", 1, 1, (w, ls_id) =>
            {
                Assert.False(w.ue_verify());
                Type(w.dw_2, 1, "validate", "2027-06-30");
                Assert.True(w.ue_verify());
                Assert.Equal("2027-06-30", Get("select validate from cur_stock where depart='T93D' and code='T9301'"));
            }, "export", "T93D");
        }

        /// <summary>
        /// Lists every order bill of the rice as provider:import:amount, comma-joined. The tests
        /// expect empty text when no order exists.
        /// </summary>
        static string Order() => Get("select group_concat(concat(f.provider,':',f.import,':',c.amount)) from billdata_fath f join billdata_chi c on c.id=f.id where c.code='T9301' and f.bill_type='商品订货单'");

        /// <summary>
        /// Ticks the child of box whose text matches. A child that is not a CheckBox is taken as a
        /// RadioButton, so any other control with that text would fail the cast.
        /// </summary>
        static void Choose(Control box, string as_text)
        {
            foreach (Control c in box.Controls)
                if (c.Text == as_text) { if (c is CheckBox cb) cb.Checked = true; else ((RadioButton)c).Checked = true; }
        }

        [Fact]
        public void OrderProposalFillsTheGoodsBelowTheLowerLimitUpToTheUpperLimitAndOrdersThem()
        {
            // The rice's lower limit is 20 and its upper limit 30, against a stock of 10, so it is
            // below the lower limit.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sell_data(organ,depart,busdate,code,amount,min_stock,max_stock) values('0001','T93D',curdate(),'T9301',14,20,30);"), Program.zg.ErrorMessage);
            w_repo_orderapply w = Open<w_repo_orderapply>("APP_150116");
            Assert.True(w.ue_query(new xdic(), null, true));
            Choose(w.panel1.Controls.Find("gbx1", true)[0], "库存小于下限");
            // With the below-limit choice, no listed row may still have a stock at or above its
            // lower limit.
            Assert.Equal(0, w.dw_report.FindRow("amou_stock >= min_stock", 1, w.dw_report.RowCount));
            Choose(w.GbFS, "库存上限补货");
            w.RightMenuClicked("生成数量", null);
            int li_row = w.dw_report.FindRow("code='T9301'", 1, w.dw_report.RowCount);
            // Filling up to the upper limit gives 30 − 10 = 20 to order.
            Assert.Equal(20m, w.dw_report.GetItemDecimal(li_row, "amou_order"));
            w.RightMenuClicked("生成订单", null);
            // The first attempt to make the order, with no contract on the row, must create no
            // order. The second attempt, with HT93P typed, orders the 20 from T93P for T93D.
            Assert.Equal(string.Empty, Order());
            Type(w.dw_report, w.dw_report.FindRow("code='T9301'", 1, w.dw_report.RowCount), "contractid", "HT93P");
            w.RightMenuClicked("生成订单", null);
            Assert.Equal("T93P:T93D:20.000", Order());
            w.Close();
        }

        [Fact]
        public void StoreRequestsOfTheChosenStoreAreProcessedIntoAnOrderOfTheGoodsSupplier()
        {
            // A request of 4 bags from store 0001's T93D with state 1. The tests expect this state
            // to be listed by the request processing.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sendapply_info(id,organ,depart,code,busdate,bill_type,amount,state) values('T93A1','0001','T93D','T9301',curdate(),'商品要货申请单',4,1);"), Program.zg.ErrorMessage);
            w_sendapply_process w = Open<w_sendapply_process>("APP_150110");
            int li_row = w.dw_1.FindRow("organ='0001'", 1, w.dw_1.RowCount);
            // Ticks store 0001 in the list of stores. The refresh then reads only the requests of
            // the ticked stores.
            w.dw_1.SetItem(li_row, "ifchoosed", 1);
            w.RightMenuClicked(new Button { Tag = "刷新数据" }, null);
            li_row = w.dw_report.FindRow("code='T9301'", 1, w.dw_report.RowCount);
            Assert.Equal("T93D T93P 4", string.Format("{0} {1} {2:0.##}", w.dw_report.GetItemString(li_row, "export"), w.dw_report.GetItemString(li_row, "provider"), w.dw_report.GetItemDecimal(li_row, "cur_amou")));
            // The filter leaves only the rice, so the order made next holds this test's request
            // alone.
            w.dw_report.SetFilter("code='T9301'");
            w.dw_report.Filter();
            w.RightMenuClicked(new Button { Tag = "生成票据" }, null);
            Assert.Equal("T93P:T93D:4.000", Order());
            w.RightMenuClicked(new Button { Tag = "刷新数据" }, null);
            // Once ordered, the request must not be listed again after a refresh.
            Assert.Equal(0, w.dw_report.FindRow("code='T9301'", 1, w.dw_report.RowCount));
            w.Close();
            Assert.Equal(string.Empty, Get("select searchkey from sendapply_info where id='T93A1'"));
        }

        [Theory]
        [InlineData("APP_150110")]
        [InlineData("APP_150111")]
        public void RequestProcessingsWholesaleMenuMakesAWholesaleDeliveryPricedByTheItemsOwnMarkupOverItsCategorys(string as_module)
        {
            // Puts the rice in category T9301 and sets markups of 10 for the item itself, and of
            // 20 and 5 for the categories T93 and T930. The expected batch price of 44 is 40 plus
            // the item's own 10%, so the item's rate comes before either category rate.
            Assert.True(Program.zg.ExecuteSQLTransaction("update commodity set sort='T9301' where code='T9301'; insert into sendapply_info(id,organ,depart,code,busdate,bill_type,amount,state) values('T93A4','0001','T93D','T9301',curdate(),'商品要货申请单',4,1);" +
                "insert into batch_comm(bill_type,type,provider,code,rate) values('批发配送加点设置','商品编号','0001','T9301',10),('批发配送加点设置','商品类别','0001','T93',20),('批发配送加点设置','商品类别','0001','T930',5);"), Program.zg.ErrorMessage);
            // batch_comm is not in Clean, so the finally block removes these rows even when an
            // assertion fails.
            try
            {
                // The same check runs for both menu rows, each opened as the shared report window
                // base type.
                w_basic_zgreport w = Open<w_basic_zgreport>(as_module); // 要货处理, 要货处理(旧)
                w.dw_1.SetItem(w.dw_1.FindRow("organ='0001'", 1, w.dw_1.RowCount), "ifchoosed", 1);
                WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => w.RightMenuClicked(new Button { Tag = "刷新数据" }, null));
                w.dw_report.SetFilter("code='T9301'");
                w.dw_report.Filter();
                WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => w.RightMenuClicked(new Button { Tag = "生成批发配送单" }, null));
                w.Close();
                Assert.Equal("商品批发配送单:40.0000:44.0000:10.000", Get("select concat_ws(':',f.bill_type,c.costprice,c.batch_price,c.min_stock) from billdata_fath f join billdata_chi c on c.id=f.id where c.code='T9301' and f.remark='门店要货自动分货生成'"));
            }
            finally
            {
                Program.zg.ExecuteSQLTransaction("delete from batch_comm where provider='0001' and code in ('T9301','T93','T930');");
            }
        }

        [Theory]
        [InlineData("APP_150110")]
        [InlineData("APP_150111")]
        public void RequestProcessingsExcelAllocationSheetIsShownFilledInItsEditor(string as_module)
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sendapply_info(id,organ,depart,code,busdate,bill_type,amount,state) values('T93A6','0001','T93D','T9301',curdate(),'商品要货申请单',4,1);"), Program.zg.ErrorMessage);
            // The sheet template is built on the fly at the store's path under the application
            // folder, with only a title in A1. It is deleted in the finally block.
            string ls_template = System.IO.Path.Combine(Jalmevik.NoName.ApplicationPath, "bill_excel", "0001", "门店商品缺货统计.xlsx"), ls_sheet = null;
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ls_template));
            var lsp_template = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
            lsp_template.Document.Worksheets[0][0, 0].Value = "门店商品缺货统计";
            lsp_template.SaveDocument(ls_template); // the store's template of the sheet
            try
            {
                w_basic_zgreport w = Open<w_basic_zgreport>(as_module); // 要货处理, 要货处理(旧)
                // Picks the "配送处理" mode among the radio buttons of the panel's group boxes before
                // refreshing.
                w.panel1.Controls.OfType<GroupBox>().SelectMany(gb => gb.Controls.OfType<RadioButton>()).First(rb => rb.Text == "配送处理").PerformClick();
                Type(w.dw_1, w.dw_1.FindRow("organ='0001'", 1, w.dw_1.RowCount), "ifchoosed", "1");
                WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => Press(w, "刷新数据"));
                WithDialog<w_basic_spceditor>(d =>
                {
                    // Only the first editor shown is read and answered. Any later one is left
                    // alone.
                    if (ls_sheet != null) return;
                    DevExpress.Spreadsheet.Worksheet ws = d.spc.Document.Worksheets[0];
                    // Finds the row of a cell holding exactly T9301, or −1 when there is none. The
                    // row index is zero-based, like the indexer below.
                    int li_row = ws.Search("T9301", new DevExpress.Spreadsheet.SearchOptions { MatchEntireCellContents = true }).Select(c => c.RowIndex).DefaultIfEmpty(-1).First();
                    // Joins A1, H3, H4 and column H of the rice's row. The last part is null when
                    // the rice was not found, so the check then fails on it.
                    ls_sheet = string.Join(":", ws[0, 0].Value, ws[2, 7].Value, ws[3, 7].Value, li_row < 0 ? null : ws[li_row, 7].Value);
                    d.DialogResult = DialogResult.OK;
                }, () => Press(w, "导出Excel分货单"));
                w.Close();
            }
            finally { System.IO.File.Delete(ls_template); }
            // The sheet shown keeps the template's title, puts store 0001 and the "申请数量" title in
            // column H, and gives the request of 4 on the rice's row.
            Assert.Equal("门店商品缺货统计:0001:申请数量:4.000", ls_sheet); // the template, the store's columns and the rice's request in the editor shown
        }

        /// <summary>A 要货申请单 of the rice for T93D from store 0002 typed, saved and approved in the window of its menu row, then 复核ed through its lines' right-click menu.</summary>
        static string Request(decimal ad_amount)
        {
            // The request goes from "0002" to T93D.
            w_bill_sendapply w = Open<w_bill_sendapply>("APP_150106");
            string ls_id = NewBill(w, "YH", ad_amount, "export", "0002", "import", "T93D");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Approval alone is not expected to list the request in sendapply_info. The 复核 below
            // is what should do that.
            Assert.Equal(string.Empty, Get("select id from sendapply_info where id='" + ls_id + "'"));
            RightClick(w.dw_2, "复核");
            w.Close();
            return ls_id;
        }

        [Fact]
        public void StoreRequestCheckedThroughItsLinesRightMenuIsListedInRequestProcessing()
        {
            // The line's export and import in the processing list come from the request typed by
            // Request, and the amount is its 4.
            string ls_id = Request(4);
            w_sendapply_process w = Open<w_sendapply_process>("APP_150110");
            Type(w.dw_1, w.dw_1.FindRow("organ='0001'", 1, w.dw_1.RowCount), "ifchoosed", "1");
            Press(w, "刷新数据");
            int li_row = w.dw_report.FindRow("id='" + ls_id + "'", 1, w.dw_report.RowCount);
            Assert.Equal("T9301 000201 T93D 4", string.Format("{0} {1} {2} {3:0.##}", w.dw_report.GetItemString(li_row, "code"), w.dw_report.GetItemString(li_row, "export"), w.dw_report.GetItemString(li_row, "import"), w.dw_report.GetItemDecimal(li_row, "cur_amou")));
            w.Close();
        }

        [Fact]
        public void StoreRequestIsCheckedOnApprovalWithTheWindowsAutoCheckOption()
        {
            w_bill_sendapply w = Open<w_bill_sendapply>("APP_150106");
            try
            {
                // The options dialog is answered once. lb_set stops later dialogs with the same
                // title from being changed.
                bool lb_set = false;
                WithDialog<Form>(d =>
                {
                    if (d.Text != "选项" || lb_set) return;
                    lb_set = true;
                    ((CheckBox)d.Controls.Find("AutoTre", true).Single()).Checked = true;
                    d.DialogResult = DialogResult.OK;
                }, () => Assert.True(w.ue_option()));
                // With the auto check option on, verifying alone must put the request of 3 for
                // T93D into sendapply_info, without the right-click 复核.
                string ls_id = NewBill(w, "YH", 3, "import", "T93D");
                Assert.True(w.ue_verify());
                Assert.Equal("T93D:3.000", Get("select concat(depart,':',amount) from sendapply_info where id='" + ls_id + "'"));
            }
            finally
            {
                w.Close();
                // Removes the saved option and clears the cached window settings, so later tests
                // open the window without auto check.
                Program.zg.ExecuteSQLTransaction("delete from window_config where `window`='w_bill_sendapply';");
                Program.appconfig["window_config"] = null;
            }
        }

        [Fact]
        public void OldRequestProcessingMakesTheDeliveryAndTheOrderOfTheChosenStoresRequests()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sendapply_info(id,organ,depart,code,busdate,bill_type,amount,state) values('T93A2','0001','T93D','T9301',curdate(),'商品要货申请单',4,1);"), Program.zg.ErrorMessage);
            w_sendapply_process_backup w = Open<w_sendapply_process_backup>("APP_150111");
            // Answers every message box with OK while the right menu item runs.
            Action<string> press = ls_button => WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => w.RightMenuClicked(new Button { Tag = ls_button }, null));
            Action refresh = () =>
            {
                w.dw_1.SetItem(w.dw_1.FindRow("organ='0001'", 1, w.dw_1.RowCount), "ifchoosed", 1);
                press("刷新数据");
                w.dw_report.SetFilter("code='T9301'");
                w.dw_report.Filter();
                // After the filter, exactly one request row of the rice must remain.
                Assert.Equal(1, w.dw_report.RowCount);
            };
            refresh();
            press("生成批发配送单");
            // The wholesale delivery is made from and to T93D, with 4 bags at a cost of 40.
            Assert.Equal("商品批发配送单:T93D:T93D:4.000:40.0000", Get("select concat_ws(':',f.bill_type,f.export,f.import,c.amount,c.costprice) from billdata_fath f join billdata_chi c on c.id=f.id where c.code='T9301' and f.remark='门店要货自动分货生成'"));
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into commodity(code,name,unit,nature,price,costprice,provider) values('T9302','测试小米','袋','单品',30,20,'T93P');" +
                "insert into sendapply_info(id,organ,depart,code,busdate,bill_type,amount,state) values('T93A3','0001','T93D','T9301',curdate(),'商品要货申请单',4,1),('T93A5','0001','T93D','T9302',curdate(),'商品要货申请单',2,1);"), Program.zg.ErrorMessage); // the delivered request is listed no more
            // The second refresh lists T93A3 and T93A5. The filter then keeps only the rice, so
            // the order holds only T93A3's 4 bags.
            refresh();
            press("生成票据");
            Assert.Equal("T93P:T93D:4.000", Order());
            press("刷新数据");
            w.dw_report.SetFilter("");
            w.dw_report.Filter();
            // With the filter cleared, the millet request T9302 must still be listed, because it
            // was not ordered.
            Assert.True(w.dw_report.FindRow("code='T9302'", 1, w.dw_report.RowCount) > 0); // the request left out of the order is listed again
            w.Close();
            // These order application tables are not in Clean, so they are emptied here.
            Program.zg.ExecuteSQLTransaction("delete from billapply_fath where id in (select id from billapply_chi where code='T9301'); delete from billapply_chi where code='T9301';");
        }

        [Fact]
        public void OldRequestProcessingDeliversTheCheckedRequestsOnce()
        {
            // Two checked requests of 4 and 2 bags for T93D. The processing must sum them into one
            // row of 6.
            Request(4);
            Request(2);
            w_sendapply_process_backup w = Open<w_sendapply_process_backup>("APP_150111");
            // This window's message boxes are answered with Yes rather than OK.
            Action<string> press = ls_button => WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () => Press(w, ls_button));
            Func<string, int> refresh = ls_mode =>
            {
                // Clicks the mode's radio button in each group box of the panel, then ticks store
                // 0001 and refreshes. The result is the rice's row, or 0 when it is not listed.
                foreach (GroupBox gb in w.panel1.Controls.OfType<GroupBox>()) foreach (RadioButton rb in gb.Controls.OfType<RadioButton>()) if (rb.Text == ls_mode) rb.PerformClick();
                Type(w.dw_1, w.dw_1.FindRow("organ='0001'", 1, w.dw_1.RowCount), "ifchoosed", "1");
                press("刷新数据");
                return w.dw_report.FindRow("code='T9301'", 1, w.dw_report.RowCount);
            };
            int li_row = refresh("配送处理");
            Assert.Equal("T93D 6", string.Format("{0} {1:0.##}", w.dw_report.GetItemString(li_row, "import"), w.dw_report.GetItemDecimal(li_row, "order_amou")));
            press("生成票据");
            // A single delivery bill carries the whole 6 bags at a cost of 40.
            Assert.Equal("商品配送单:T93D:6.000:40.0000", Get("select concat_ws(':',f.bill_type,f.import,c.amount,c.costprice) from billdata_fath f join billdata_chi c on c.id=f.id where c.code='T9301' and f.remark='门店要货自动分货生成'"));
            // After delivery, the rice must not be listed for voiding, so the requests are
            // delivered only once.
            Assert.Equal(0, refresh("作废处理"));
            w.Close();
        }

        [Fact]
        public void StockLimitBillPutsTheNewLimitsIntoTheStoresSalesData()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sell_data(organ,depart,busdate,code,amount,min_stock,max_stock) values('0001','T93D',curdate(),'T9301',14,20,30);"), Program.zg.ErrorMessage);
            Bill<w_bill_stock_set>("APP_150118", "KX", 0, 0, (w, ls_id) =>
            {
                // The bill's line starts from the current lower limit, 20, shown in the price_new
                // column.
                Assert.Equal(20m, w.dw_2.GetItemDecimal(1, "price_new"));
                Assert.Equal("新最小库存|新最大库存", w.dw_2.Describe("price_new_t.text") + "|" + w.dw_2.Describe("memp_new_t.text")); // the limits are typed under their own titles
                Type(w.dw_2, 1, "price_new", "5");
                Type(w.dw_2, 1, "memp_new", "25");
                Assert.True(w.ue_verify());
                // The new limits of 5 and 25 reach the rice's sales data, stored with four
                // decimals.
                Assert.Equal("5.0000:25.0000", Get("select concat(min_stock,':',max_stock) from sell_data where code='T9301'"));
            });
        }

        [Fact]
        public void FreshQuickReplenishmentBillPutsItsNewPricesIntoTheGoods()
        {
            w_bill_commodity_kjbh w = Open<w_bill_commodity_kjbh>("APP_150113");
            Assert.True(w.ue_addtive());
            Type(w.dw_2, 1, "code", "6900000093018");
            Type(w.dw_2, 1, "price_new", "55");
            Assert.True(w.ue_verify());
            // Only the selling price changes to 55. The cost stays 40.
            Assert.Equal("55.00:40.0000", Get("select concat(price,':',costprice) from commodity where code='T9301'"));
            // Cancelling the verification must put the selling price back to 50.
            Assert.True(w.ue_cancel());
            Assert.Equal("50.00", Get("select price from commodity where code='T9301'"));
            w.Close();
        }

        [Fact]
        public void SupplierReturnIsRefusedBeyondWhatIsOwedToTheSupplierAndTakesTheGoodsOut()
        {
            w_bill_reced w = Open<w_bill_reced>("APP_150209");
            Assert.True(w.ue_addtive());
            foreach (string[] kv in new[] { new[] { "provider", "T93Q" }, new[] { "contractid", "HT93Q" }, new[] { "export", "T93D" } }) Type(w.dw_1, 1, kv[0], kv[1]);
            Type(w.dw_2, 1, "code", "6900000093018");
            Assert.Equal("T9301", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "amount", "2");
            // With nothing yet owed to T93Q, returning 2 bags is refused.
            Assert.False(w.ue_verify());
            // Books 500 owed to T93Q under HT93Q. This is enough to cover the return of 2 bags
            // worth 80 at the cost of 40.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into account_prov(corpid,voucher,bill_type,organ,provider,contractid,occur_sum) values('100001','T93V','商品验收单','0001','T93Q','HT93Q',500);"), Program.zg.ErrorMessage);
            Assert.True(w.ue_verify());
            // The return takes the 2 bags out of T93D: 10 − 2 = 8.
            Assert.Equal("8.000", Stock("T93D"));
            w.Close();
        }

        [Fact]
        public void GoodsReceivedByTheTelecomReceivingBillAreReturnedToTheSupplier()
        {
            w_bill_receive r = Open<w_bill_receive>("APP_150204");
            Assert.True(r.ue_addtive());
            foreach (string[] kv in new[] { new[] { "provider", "T93Q" }, new[] { "contractid", "HT93Q" }, new[] { "import", "T93D" } }) Type(r.dw_1, 1, kv[0], kv[1]);
            Type(r.dw_2, 1, "code", "6900000093018"); // one serialised unit a line: its amount is 1
            Assert.True(r.ue_save());
            Assert.True(r.ue_verify());
            r.Close();
            // Receiving the one unit raises T93D from 10 to 11.
            Assert.Equal("11.000", Stock("T93D"));
            w_bill_reced w = Open<w_bill_reced>("APP_150209");
            // The empty prefix checks only the "01" start of the number. Returning 1 unit brings
            // T93D back to 10.
            NewBill(w, string.Empty, 1, "provider", "T93Q", "contractid", "HT93Q", "export", "T93D");
            Assert.True(w.ue_verify());
            Assert.Equal("10.000", Stock("T93D"));
            w.Close();
        }
    }
}
