// Stock, price and finance bill approval behind the licence check: bills put in by the test, approved (and taken back) in their windows through the stored procedures, the effect checked in the tables.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, departments TSAD/TSAE of store 0001, commodities TSA01/TSA02 and client TSAC.</summary>
    public class StockApprovalFixture : IDisposable
    {
        /// <summary>
        /// SQL that removes every row the tests make, matched by the 'TSA' prefix or the client
        /// code TSAC, and resets the TSA01 batch price to 0. It is public so that the test class
        /// can run it after each test as well. It leaves the commodities and departments alone.
        /// </summary>
        public const string Clean = @"delete from billdata_chi where id like 'TSA%'; delete from billdata_fath where id like 'TSA%'; delete from check_chi where id like 'TSA%'; delete from check_fath where id like 'TSA%';
            delete from adjust_chi where id like 'TSA%'; delete from adjust_fath where id like 'TSA%'; delete from costadjust_chi where id like 'TSA%'; delete from costadjust_fath where id like 'TSA%';
            delete from fee_chi where id like 'TSA%'; delete from fee_fath where id like 'TSA%'; delete from balance_chi where id like 'TSA%'; delete from balance_fath where id like 'TSA%';
            delete from pay_record where provider='TSAC'; delete from account_bank where code like 'TSA%'; delete from account_prov where voucher like 'TSA%'; delete from account_client where voucher like 'TSA%';
            delete from freshprocess_from where id like 'TSA%'; delete from freshprocess_to where id like 'TSA%'; delete from freshprocess_fath where id like 'TSA%';
            delete from frame_chi where id like 'TSA%'; delete from frame_fath where id like 'TSA%'; delete from framecomm_info where billid like 'TSA%'; delete from cur_stock where depart like 'TSA%'; delete from account where billid like 'TSA%'; update commodity set batchprice=0 where code='TSA01';";
        /// <summary>
        /// Master data removed only when the whole class is done: the TSA commodities, the TSA
        /// departments, and the TSAC provider, staff and TSAK finance records that single tests
        /// insert.
        /// </summary>
        const string Master = "delete from commodity where code like 'TSA%'; delete from sys_depart where code like 'TSA%'; delete from provider where code='TSAC'; delete from personnel where code='TSAC'; delete from sys_finance where code='TSAK';";

        /// <summary>
        /// Runs once for the test class, before any test.
        /// </summary>
        public StockApprovalFixture()
        {
            // Signs in first, so the setup runs with the signed-in super user.
            SignIn();
            // Deletes before inserting, so rows left by an aborted earlier run can't clash with
            // the inserts. Any failure fails the fixture and shows the error message. TSA01 (price
            // 10, cost 6) and TSA02 (price 4, cost 2) both name provider TSAP, which several tests
            // check.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + Master + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','TSAD','库存审核测试部','0001','0001','S2'),('100001','TSAE','库存审核测试二部','0001','0001','S2');
                insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('TSA01','库存审核测试饼干','6900000098011','单品','TSAP',10,9,6,'正常'),('TSA02','库存审核测试饼干碎','6900000098028','单品','TSAP',4,4,2,'正常');"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Its result is not checked, so a failing cleanup at the end doesn't fail the run.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean + Master);
    }

    /// <summary>
    /// Putting the class in the shared "Program" collection stops xUnit from running it in parallel
    /// with other classes in that collection. They all change the same database and Program state.
    /// </summary>
    [Collection("Program")]
    public class StockApprovalTests : IClassFixture<StockApprovalFixture>, IDisposable
    {
        /// <summary>
        /// Runs after every test, so each test starts with no TSA bills, stock or ledger rows.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(StockApprovalFixture.Clean + Mine);

        /// <summary>
        /// Removes the rows whose ids carry no TSA prefix: the TK4 and U2 seeds, and bills with
        /// export TSAD. The billdata_chi delete comes first because its subquery finds ids through
        /// billdata_fath rows that the next statement removes.
        /// </summary>
        const string Mine = "delete from billdata_chi where id in (select id from billdata_fath where id like 'TK4%' or id like 'U2%' or export='TSAD'); delete from billdata_fath where id like 'TK4%' or id like 'U2%' or export='TSAD'; delete from account where depart like 'TSA%'; delete from bill_treasurer where id like 'TK4%' or id like 'U2%'; delete from check_stock_cur where depart='TSAD'; delete from sell_data where depart='TSAD';";

        /// <summary>
        /// The {0} placeholder takes a department code. Summing over no rows gives SQL NULL, which
        /// the tests use to check that no stock was booked at all.
        /// </summary>
        const string Stock = "select sum(amount) from cur_stock where depart='{0}' and code='TSA01'";

        [Fact]
        public void SpillPutsGoodsIntoStockAndIsTakenBack()
        {
            // Seeds an overflow bill that puts 4 units of TSA01 at cost 6 into TSAD.
            w_bill_spill w = Open<w_bill_spill>("APP_160112", "TSABY01", @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,import,operator) values('TSABY01','100001','商品报溢单',curdate(),'0001','0001','TSAD','admin');
                insert into billdata_chi(id,code,amount,price,costprice) values('TSABY01','TSA01',4,10,6);");
            Assert.True(w.ue_verify());
            Assert.Equal("4.000", Get(string.Format(Stock, "TSAD")));
            // The cost booked is 4 × 6 = 24.00.
            Assert.Equal("24.00", Get("select sum_cost from account where billid='TSABY01' and resume='报溢'"));
            Assert.True(w.ue_cancel());
            Assert.False(w.ib_verify);
            // After cancelling, the cur_stock row is still there at 0.000 rather than gone, and no
            // ledger row is left.
            Assert.Equal("0.000", Get(string.Format(Stock, "TSAD")));
            Assert.Equal(string.Empty, Get("select 1 from account where billid='TSABY01'"));
            w.Close();
        }

        [Fact]
        public void TransferMovesStockAndIsNotTakenBackOnceSettled()
        {
            // Seeds a transfer of 2 units of TSA01 from TSAD to TSAE.
            w_bill_moveacc w = Open<w_bill_moveacc>("APP_160107", "TSADB01", @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,import,operator) values('TSADB01','100001','商品调拨入库单',curdate(),'0001','0001','TSAD','TSAE','admin');
                insert into billdata_chi(id,code,amount,price,costprice) values('TSADB01','TSA01',2,10,6);");
            Assert.True(w.ue_verify());
            // Approval moves stock out of the sending department into the receiving one: −2 in
            // TSAD and +2 in TSAE.
            Assert.Equal("-2.000", Get(string.Format(Stock, "TSAD")));
            Assert.Equal("2.000", Get(string.Format(Stock, "TSAE")));
            // Setting a treasurer on the bill marks it settled. The cancel after it must then fail
            // and leave TSAE's 2 units in place.
            Assert.True(Program.zg.ExecuteSQLTransaction("update billdata_fath set treasurer='admin' where id='TSADB01'"));
            Assert.False(w.ue_cancel());
            Assert.Equal("2.000", Get(string.Format(Stock, "TSAE")));
            w.Close();
        }

        [Fact]
        public void TransferDifferenceIsCopiedFromTheTransferAndGoesBackFromTheReceivingDepartment()
        {
            // The transfer is seeded already approved (verifier set) with 5 units, so the
            // difference bill can take it as its source.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,import,operator,verifier) values('TSADB02','100001','商品调拨单',curdate(),'0001','0001','TSAD','TSAE','admin','admin');
                insert into billdata_chi(id,code,amount,price,costprice) values('TSADB02','TSA01',5,10,6);"));
            w_bill_senderr w = Open<w_bill_senderr>("APP_160108");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // Typing the source id fills the receiving department from the transfer, as the next
            // assert checks.
            Type(w.dw_1, w.dw_1.il_CurrentRow, "sourceid", "TSADB02");
            Assert.Equal("TSAE", w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "import"));
            // A difference of 2 units on the first line.
            Type(w.dw_2, 1, "amount", "2");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            Assert.Equal("调拨差异单 TSADB02", Get("select concat(bill_type,' ',sourceid) from billdata_fath where id='" + ls_id + "'"));
            // The 2 units go back to the sending department: TSAD holds +2.
            Assert.Equal("2.000", Get(string.Format(Stock, "TSAD")));
            // The receiving department is charged back 2 × cost 6 = −12.00.
            Assert.Equal("-12.00", Get("select sum_cost from account where billid='" + ls_id + "' and depart='TSAE' and resume='调拨差异'"));
            // The difference bill has a generated id, so the test deletes it, its stock and its
            // ledger rows itself.
            Program.zg.ExecuteSQLTransaction("delete from billdata_chi where id='" + ls_id + "'; delete from billdata_fath where id='" + ls_id + "'; delete from cur_stock where depart like 'TSA%'; delete from account where billid='" + ls_id + "';");
            w.Close();
        }

        [Fact]
        public void TransferReceivedShortIsReviewedIntoADifferenceBillThatTakesTheShortfallBackAndOnlyOnce()
        {
            // Builds a real transfer through the window: 5 × TSA01 and 4 × TSA02 from TSAD to
            // TSAE, saved and approved.
            w_bill_move m = Open<w_bill_move>("APP_160101");
            Assert.True(m.ue_addtive());
            Type(m.dw_1, m.dw_1.il_CurrentRow, "export", "TSAD");
            Type(m.dw_1, m.dw_1.il_CurrentRow, "import", "TSAE");
            Type(m.dw_2, 1, "code", "TSA01");
            Type(m.dw_2, 1, "amount", "5");
            NextLine(m.dw_2);
            Type(m.dw_2, 2, "code", "TSA02");
            Type(m.dw_2, 2, "amount", "4");
            // The id is read before saving, while the new bill is current. Later queries find the
            // transfer by this id.
            string ls_move = m.is_billid;
            Assert.True(m.ue_save());
            Assert.True(m.ue_verify());
            m.Close();
            // A second approved transfer, U2DB1, is loaded into the same list. It is not marked,
            // so the review must leave it alone.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,import,operator,verifier) values('U2DB1','100001','商品调拨单',curdate(),'0001','0001','TSAD','TSAE','admin','admin');
                insert into billdata_chi(id,code,amount,price) values('U2DB1','TSA02',1,4);"));
            w_bill_move_tre w = Open<w_bill_move_tre>("APP_160110");
            // Restricts the list to the two transfers.
            Assert.True(w.ue_query(" and billdata_fath.id in ('" + ls_move + "','U2DB1') ", null, true));
            int li_row = w.dw_tree.FindRow("id='" + ls_move + "'", 1, w.dw_tree.RowCount);
            ClickCell(w.dw_tree, li_row, "bill_type");
            Type(w.dw_tree, li_row, "manager", "YES"); // marked in the list's 负责人; U2DB1 is not
            // Records 4 received out of the 5 sent for TSA01. TSA02 is left as it is.
            Type(w.dw_2, w.dw_2.FindRow("code='TSA01'", 1, w.dw_2.RowCount), "rec_amou", "4");
            RightClick(w.dw_2, "复核");
            // After the review only U2DB1 still has an empty treasurer, which shows that the
            // review settled the marked transfer only.
            Assert.Equal("U2DB1", Get("select group_concat(id) from billdata_fath where id in ('U2DB1','" + ls_move + "') and ifnull(treasurer,'')=''"));
            // The difference bill is found through its sourceid, which points at the transfer.
            string ls_diff = Get("select id from billdata_fath where sourceid='" + ls_move + "'");
            // Pins the difference bill's departments and each line as amount/sent_amou, ordered by
            // code. TSA01 is 1.000/4.000 and TSA02 is 0.000/4.000.
            Assert.Equal("调拨差异单 TSAD>TSAE TSA01:1.000/4.000 TSA02:0.000/4.000", Get("select concat(f.bill_type,' ',f.export,'>',f.import,' ',group_concat(concat(c.code,':',c.amount,'/',c.sent_amou) order by c.code separator ' ')) from billdata_fath f join billdata_chi c on c.id=f.id where f.id='" + ls_diff + "'"));
            w.Dispose();
            w_bill_senderr e = Open<w_bill_senderr>("APP_160108");
            Assert.True(e.ue_query(new xdic("id", ls_diff), null, true));
            Assert.True(e.ue_verify());
            // After approval the 1-unit shortfall of TSA01 goes back from TSAE to TSAD. −5/+5
            // becomes −4.000/4.000.
            Assert.Equal("-4.000 4.000", Get("select concat(sum(if(depart='TSAD',amount,0)),' ',sum(if(depart='TSAE',amount,0))) from cur_stock where code='TSA01'"));
            // TSA02 had no difference, so it stays at the transfer's −4/+4.
            Assert.Equal("-4.000 4.000", Get("select concat(sum(if(depart='TSAD',amount,0)),' ',sum(if(depart='TSAE',amount,0))) from cur_stock where code='TSA02'"));
            Assert.True(e.ue_addtive());
            // A second difference bill against the same transfer is refused with a message box.
            // The wrapper answers OK to any dialog whose type name contains MessageBox, so the
            // test doesn't hang.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => Type(e.dw_1, e.dw_1.il_CurrentRow, "sourceid", ls_move)); // 调拨单/配送单已处理差异!
            // The refused source id is not kept on the new bill, so a difference is taken only
            // once.
            Assert.NotEqual(ls_move, e.dw_1.GetItemString(e.dw_1.il_CurrentRow, "sourceid"));
            e.Dispose();
        }

        [Fact]
        public void FailedTransferMarkedInTheListIsSentAgainWithTheToolbarsResendOrTakenBackWithReview()
        {
            // Seeds two approved transfers whose bill_treasurer rows have state −1 and treasurer
            // U2. The test uses that state for a transfer that failed to send.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,import,operator,verifier) values('U2DB2','100001','商品调拨单',curdate(),'0001','0001','TSAD','TSAE','admin','admin'),('U2DB3','100001','商品调拨单',curdate(),'0001','0001','TSAD','TSAE','admin','admin');
                insert into billdata_chi(id,code,amount,price) values('U2DB2','TSA01',2,10),('U2DB3','TSA02',1,4); insert into bill_treasurer(id,bill_type,state,treasurer) values('U2DB2','商品调拨单',-1,'U2'),('U2DB3','商品调拨单',-1,'U2');"));
            w_main_chrome frame = new w_main_chrome();
            // Shows the main frame with w_sys_app as its main window. The failed-transfer list can
            // then be opened as a child tab from it.
            WithOptions("[Main]\r\nMainWindow=w_sys_app\r\n", () => frame.Show());
            try
            {
                Assert.True(frame.browserContainer1.TabForms.OfType<w_sys_app>().Single().OpenChildWindow("w_bill_moveerr", "M", "调拨失败重发"));
                w_bill_moveerr w = frame.browserContainer1.TabForms.OfType<w_bill_moveerr>().Single();
                Assert.True(w.ue_query(" and billdata_fath.id like 'U2DB%' ", null, true));
                Type(w.dw_tree, w.dw_tree.FindRow("id='U2DB2'", 1, w.dw_tree.RowCount), "manager", "YES");
                // StatusStrip derives from ToolStrip, so it is excluded to get the frame's real
                // toolbar before clicking resend.
                frame.Controls.OfType<ToolStrip>().First(t => !(t is StatusStrip)).Items["m_retrans"].PerformClick(); // 重传
                // Only the marked U2DB2 changes: state 0, treasurer cleared, and both moditime
                // columns set (flag 1). U2DB3 keeps −1 and U2 with flag 0.
                Assert.Equal("U2DB2 0  1,U2DB3 -1 U2 0", Get("select group_concat(concat(t.id,' ',t.state,' ',t.treasurer,' ',t.moditime is not null and f.moditime is not null) order by t.id) from bill_treasurer t join billdata_fath f on f.id=t.id where t.id like 'U2DB%'"));
                // After the resend, the list holds only the remaining failed transfer, U2DB3.
                Assert.Equal("1 U2DB3", w.dw_tree.RowCount + " " + w.dw_tree.GetItemString(1, "id"));
                ClickCell(w.dw_tree, 1, "bill_type");
                Type(w.dw_tree, 1, "manager", "YES");
                RightClick(w.dw_2, "复核"); // the receiving side failed: the transfer is taken back
                // The review of a failed transfer clears its verifier, so the transfer is no
                // longer approved.
                Assert.Equal(string.Empty, Get("select ifnull(verifier,'') from billdata_fath where id='U2DB3'"));
            }
            finally { frame.Dispose(); }
        }

        [Fact]
        public void StocktakeConfirmationComesOnlyFromTheLogisticsSoftwareAndIsConfirmedWithoutMovingStock()
        {
            // Seeds a stocktake confirmation bill with 7 units of TSA01 for TSAD.
            w_bill_check_qrd w = Open<w_bill_check_qrd>("APP_160122", "TK4QR1", @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,import,operator) values('TK4QR1','100001','商品盘点确认单',curdate(),'0001','0001','TSAD','admin');
                insert into billdata_chi(id,code,amount,price) values('TK4QR1','TSA01',7,10);");
            // The window refuses to create a new bill of this kind.
            Assert.False(w.ue_addtive());
            Assert.True(w.ue_verify());
            Assert.NotEqual(string.Empty, Get("select verifier from billdata_fath where id='TK4QR1'"));
            // Approval sets a verifier but books no stock: the sum has no rows at all.
            Assert.Equal(string.Empty, Get(string.Format(Stock, "TSAD")));
            w.Close();
        }

        [Fact]
        public void StocktakeFreezeKeepsTheBookStockOfTheChosenDepartmentAndDatesTheNextCountSheet()
        {
            // Book stock is 5 units worth 30 in TSAD. The sell_data row gives the freeze query a
            // TSA01 row, as the next asserts show.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sell_data(organ,depart,busdate,code,costprice) values('0001','TSAD',curdate(),'TSA01',6); insert into cur_stock(organ,depart,code,amount,sum_cost) values('0001','TSAD','TSA01',5,30);"));
            w_check_save w = Open<w_check_save>("APP_160123");
            Assert.True(w.ue_query(new xdic("depart", "TSAD"), null, true));
            Assert.Equal(1, w.dw_report.RowCount);
            // Clicks the butDo button, searched for through all child controls of panel1, and
            // answers OK to the message box that follows.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => ((Button)w.panel1.Controls.Find("butDo", true)[0]).PerformClick());
            // The frozen sheet keeps the book stock 5 and value 30. Nothing has been counted yet,
            // so the difference is 0 − 5 = −5.
            Assert.Equal("5.000 -5.000 30.00", Get("select concat(stock_amou,' ',dif_amou,' ',stock_sum) from check_stock_cur where depart='TSAD' and code='TSA01' and busdate=curdate()"));
            w.Close();
            w_bill_check c = Open<w_bill_check>("APP_160118");
            Assert.True(c.ue_addtive());
            // The next count sheet is dated today, the day of the freeze.
            Assert.Equal(DateTime.Today, c.dw_1.GetItemDateTime(c.dw_1.il_CurrentRow, "busdate"));
            c.Dispose();
        }

        [Fact]
        public void StocktakeFreezeFindsTheGoodsOfATickedCategoryWhoseCodeBeginsWithZero()
        {
            // TSA07 sits in sort 0701 under category 07, which has a leading zero. The comm_sort
            // delete first lets a rerun insert 07 again.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from comm_sort where code='07'; insert into comm_sort(code,name) values('07','库存审核测试类'); insert into commodity(code,name,nature,sort,price,costprice,state) values('TSA07','库存审核测试糖','单品','0701',3,2,'正常'); insert into sell_data(organ,depart,busdate,code,costprice) values('0001','TSAD',curdate(),'TSA07',2);"), Program.zg.ErrorMessage);
            w_check_save w = Open<w_check_save>("APP_160123");
            // Ticks category 07 in the category grid, then fires the query menu item by its text.
            w.dw_4.SetItem(w.dw_4.FindRow("code='07'", 1, w.dw_4.RowCount), "ifchoosed", 1);
            w.RightMenuClicked(new Button { Text = "查询数据" }, EventArgs.Empty);
            // Joins every code in the report. Exactly TSA07 must come back, so the leading zero
            // does not lose the category's goods.
            Assert.Equal("TSA07", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "code"))));
            w.Close();
            // TSA07 itself is left for the fixture's Master cleanup.
            Program.zg.ExecuteSQLTransaction("delete from comm_sort where code='07'; delete from sell_data where code='TSA07';");
        }

        [Fact]
        public void WholesaleDeliveryLineOfGoodsWithoutBatchPriceGetsTheSalePriceForTheClient()
        {
            w_bill_batchmove w = Open<w_bill_batchmove>("APP_160102");
            Assert.True(w.ue_addtive());
            Type(w.dw_2, 1, "code", "TSA01");
            // Clean sets TSA01's batch price to 0, so the client price falls back to its sale
            // price of 10.
            Assert.Equal(10m, w.dw_2.GetItemDecimal(1, "client_price"));
            w.Dispose();
        }

        [Fact]
        public void StocktakeTakenBackRestoresTheBookStock()
        {
            // Seeds a count sheet in which 3 units of TSA01 are counted against a book stock of 5.
            w_bill_check w = Open<w_bill_check>("APP_160118", "TSAPD01", @"insert into cur_stock(organ,depart,code,amount,sum_cost) values('0001','TSAD','TSA01',5,30);
                insert into check_fath(id,corpid,bill_type,organ_code,organ,import,billid,busdate,operator) values('TSAPD01','100001','商品实盘单','0001','0001','TSAD','TSAPD01',curdate(),'admin');
                insert into check_chi(id,code,amount) values('TSAPD01','TSA01',3);", "billid");
            Assert.True(w.ue_verify());
            // Approval sets the stock to the counted 3. Cancelling brings back the book's 5.
            Assert.Equal("3.000", Get(string.Format(Stock, "TSAD")));
            Assert.True(w.ue_cancel());
            Assert.Equal("5.000", Get(string.Format(Stock, "TSAD")));
            w.Close();
        }

        [Fact]
        public void StocktakeRefusesAnUnknownGoodsCodeAndKeepsTheCountedGoods()
        {
            w_bill_check w = Open<w_bill_check>("APP_160118");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, w.dw_1.il_CurrentRow, "import", "TSAD");
            // Console output is redirected to catch the message for the unknown code. The finally
            // block restores it even if typing throws, so later tests still write to the real
            // console.
            TextWriter lw_out = Console.Out;
            StringWriter lw_log = new StringWriter();
            Console.SetOut(lw_log);
            try { Type(w.dw_2, 1, "code", "G5XX"); } // no such goods
            finally { Console.SetOut(lw_out); }
            Assert.Contains("无效的商品编号", lw_log.ToString());
            // The rejected code leaves the cell null or empty, so the line can be typed again.
            Assert.True(w.dw_2.IsItemNull(1, "code") || w.dw_2.GetItemString(1, "code") == string.Empty);
            Type(w.dw_2, 1, "code", "TSA01");
            Type(w.dw_2, 1, "amount", "4");
            Assert.True(w.ue_save(), Program.zg.ErrorMessage);
            // Only the TSA01 line with 4 units is saved.
            Assert.Equal("TSA01:4.000", Get("select group_concat(concat(code,':',amount)) from check_chi where id='" + ls_id + "'"));
            w.Close();
            // The count sheet's generated id is not matched by the cleanup patterns, so it is
            // deleted here.
            Program.zg.ExecuteSQLTransaction("delete from check_chi where id='" + ls_id + "'; delete from check_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void OrderNeedsAProviderAndIsNotTakenBackOnceReceived()
        {
            w_bill_provider_order w = Open<w_bill_provider_order>("APP_150101", "TSADH01", @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,import,operator) values('TSADH01','100001','厂商订货申请单',curdate(),'0001','0001','TSAD','admin');
                insert into billdata_chi(id,code,amount,price,costprice) values('TSADH01','TSA01',6,10,6);");
            // The order has no provider, so approval fails.
            Assert.False(w.ue_verify());
            Assert.True(Program.zg.ExecuteSQLTransaction("update billdata_fath set provider='TSAP' where id='TSADH01'"));
            // The provider is set in the table and typed into the window, so both agree before
            // approving again.
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "TSAP");
            Assert.True(w.ue_verify());
            // An order moves no stock.
            Assert.Equal(string.Empty, Get(string.Format(Stock, "TSAD")));
            // A receiving bill whose sourceid is the order counts as receipt. Its TSA id is
            // removed later by Clean.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,import,provider,sourceid,operator) values('TSAYS01','100001','商品验收单',curdate(),'0001','0001','TSAD','TSAP','TSADH01','admin')"));
            Assert.False(w.ue_cancel());
            // The refused cancel leaves the window's approved flag set.
            Assert.True(w.ib_verify);
            w.Close();
        }

        [Fact]
        public void ProcessingTakesTheRawGoodsOutAndPutsTheProductsIn()
        {
            // Seeds processing of 2 × TSA01 (cost 6) from TSAD into 5 × TSA02 at cost 2.4 in TSAE.
            w_bill_freshprocess w = Open<w_bill_freshprocess>("APP_160117", "TSAJG01", @"insert into freshprocess_fath(id,corpid,bill_type,organ_code,organ,busdate,export,import,operator) values('TSAJG01','100001','商品加工转换单','0001','0001',curdate(),'TSAD','TSAE','admin');
                insert into freshprocess_from(id,code,amount,costprice) values('TSAJG01','TSA01',2,6);
                insert into freshprocess_to(id,nd,code,amount,costprice) values('TSAJG01',1,'TSA02',5,2.4);");
            Assert.True(w.ue_verify());
            Assert.Equal("-2.000", Get(string.Format(Stock, "TSAD")));
            // The product's cost is 5 × 2.4 = 12.00.
            Assert.Equal("12.00", Get("select sum_cost from cur_stock where depart='TSAE' and code='TSA02'"));
            Assert.True(w.ue_cancel());
            Assert.Equal("0.000", Get(string.Format(Stock, "TSAD")));
            w.Close();
        }

        [Fact]
        public void ProcessingTypedInItsWindowPostsTheGoodsSupplierAndTheSaleAmount()
        {
            string ls_id = string.Empty;
            InFrame(frame =>
            {
                // Drives the window through the frame's toolbar (new, save, approve) and cell
                // typing, as a user would.
                w_bill_freshprocess w = Sheet<w_bill_freshprocess>(frame, "商品加工转换单", out ToolStripItemCollection bar);
                bar["m_new"].PerformClick();
                ls_id = w.is_billid;
                // Each header cell is clicked, then its value is typed and confirmed with Enter.
                foreach (var kv in new xdic("export", "TSAD", "import", "TSAE"))
                {
                    ClickCell(w.dw_1, w.dw_1.il_CurrentRow, kv.Key);
                    PressEnter(w.dw_1, (string)kv.Value);
                }
                // dw_2 takes the raw goods and dw_4 the products.
                foreach (var l in new[] { new { dw = w.dw_2, code = "TSA01", amount = "2" }, new { dw = w.dw_4, code = "TSA02", amount = "5" } })
                {
                    // Enter on an empty grid comes first so that row 1 exists to click.
                    if (l.dw.RowCount == 0) PressEnter(l.dw);
                    ClickCell(l.dw, 1, "code");
                    PressEnter(l.dw, l.code);
                    ClickCell(l.dw, 1, "amount");
                    PressEnter(l.dw, l.amount);
                }
                bar["m_save"].PerformClick();
                bar["m_verify"].PerformClick();
            });
            // The same column list serves both the ledger and the stock queries, so the two
            // asserts compare the same text.
            const string ls_rows = "select group_concat(concat(depart,' ',code,' ',provider,' ',amount,' ',sum_price) order by depart) from ";
            try
            {
                // Sale amounts come from the sale prices: −2 × 10 = −20.00 out of TSAD and 5 × 4 =
                // 20.00 into TSAE. Both lines carry provider TSAP from the commodities.
                Assert.Equal("TSAD TSA01 TSAP -2.000 -20.00,TSAE TSA02 TSAP 5.000 20.00", Get(ls_rows + "account where billid='" + ls_id + "'"));
                Assert.Equal("TSAD TSA01 TSAP -2.000 -20.00,TSAE TSA02 TSAP 5.000 20.00", Get(ls_rows + "cur_stock where depart like 'TSA%'"));
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from freshprocess_from where id='" + ls_id + "'; delete from freshprocess_to where id='" + ls_id + "'; delete from freshprocess_fath where id='" + ls_id + "';"); }
        }

        [Fact]
        public void DisplayBillSchedulesTheGoodsOnTheShelfUntilTakenBack()
        {
            // Seeds a display bill that puts TSA01 on frame TSAF for 30 days from today.
            w_bill_framecomm w = Open<w_bill_framecomm>("APP_190208", "TSAHW01", @"insert into frame_fath(id,corpid,bill_type,organ_code,organ,code,busdate,startdate,enddate,operator) values('TSAHW01','100001','商品货位陈列设置','0001','0001','TSAF',curdate(),curdate(),date_add(curdate(),interval 30 day),'admin');
                insert into frame_chi(id,code) values('TSAHW01','TSA01');");
            Assert.True(w.ue_verify());
            Assert.Equal("TSAF", Get("select frame from framecomm_info where billid='TSAHW01' and code='TSA01' and organ='0001'"));
            Assert.True(w.ue_cancel());
            Assert.Equal(string.Empty, Get("select 1 from framecomm_info where billid='TSAHW01'"));
            // The query filters bills by the provider of their goods. TSAP owns TSA01, so the bill
            // is found. TSAQ finds nothing, and FindRow then gives 0.
            Assert.True(QueryInDialog(w, new xdic("provider", "TSAP"))); // the bills of the supplier's goods
            Assert.True(w.dw_1.FindRow("id='TSAHW01'", 1, w.dw_1.RowCount) > 0);
            Assert.True(QueryInDialog(w, new xdic("provider", "TSAQ")));
            Assert.Equal(0, w.dw_1.FindRow("id='TSAHW01'", 1, w.dw_1.RowCount));
            w.Close();
        }

        [Fact]
        public void BatchPriceBillSetsTheCommodityBatchPrice()
        {
            w_bill_adjust_batchprice w = Open<w_bill_adjust_batchprice>("APP_140205", "TSAPJ01", @"insert into adjust_fath(id,corpid,organ_code,organ,bill_type,operator) values('TSAPJ01','100001','0001','0001','主批发价调整单','admin');
                insert into adjust_chi(id,code,price_old,price_new) values('TSAPJ01','TSA01',0,8.8);");
            Assert.True(w.ue_verify());
            Assert.Equal("8.80", Get("select batchprice from commodity where code='TSA01'"));
            w.Close();
        }

        [Fact]
        public void NegativeStockCostBillChangesTheCostNotTheAmount()
        {
            w_bill_adjustacccost w = Open<w_bill_adjustacccost>("APP_140214", "TSACB01", @"insert into costadjust_fath(id,corpid,organ_code,export,provider,busdate,bill_type,operator) values('TSACB01','100001','0001','TSAD','TSAP',curdate(),'负库存成本调整单','admin');
                insert into costadjust_chi(id,code,costprice,cost_new,amount) values('TSACB01','TSA01',6,7.5,4);");
            Assert.True(w.ue_verify());
            // No units move. The stock cost rises by 4 × (7.5 − 6) = 6.00.
            Assert.Equal("0.000 6.00", Get("select concat(sum(amount),' ',sum(sum_cost)) from cur_stock where depart='TSAD' and code='TSA01'"));
            w.Close();
        }

        [Fact]
        public void PayableAdjustmentIsNotTakenBackOncePaid()
        {
            w_bill_feeadjust w = Open<w_bill_feeadjust>("APP_180117", "TSAZX01", @"insert into fee_fath(id,corpid,organ_code,organ,provider,bill_type,busdate,operator) values('TSAZX01','100001','0001','0001','TSAP','应付款专项调整单',curdate(),'admin');
                insert into fee_chi(id,provider,feecode,code,money) values('TSAZX01','TSAP','01','TSAYS01',-40),('TSAZX01','TSAP','02','TSAYS02',-10);");
            Assert.True(w.ue_verify());
            Assert.Equal("-50.00", Get("select occur_sum from account_prov where voucher='TSAZX01' and provider='TSAP'"));
            // Marks the whole −50 as paid, which must block the cancel and keep the row.
            Assert.True(Program.zg.ExecuteSQLTransaction("update account_prov set sum_paid=-50 where voucher='TSAZX01'"));
            Assert.False(w.ue_cancel());
            Assert.Equal("1", Get("select count(*) from account_prov where voucher='TSAZX01'"));
            w.Close();
        }

        [Fact]
        public void ClientSettlementMarksTheSaleReceivedAndIsTakenBack()
        {
            w_bill_balance_batch w = Open<w_bill_balance_batch>("APP_180102", "TSAJS01", @"insert into account_client(corpid,voucher,bill_type,busdate,organ,client,occur_sum) values('100001','TSAPF01','批发出库单',curdate(),'0001','TSAC',80);
                insert into balance_fath(id,corpid,bill_type,organ_code,organ,provider,busdate,operator) values('TSAJS01','100001','客户结算单','0001','0001','TSAC',curdate(),'admin');
                insert into balance_chi(id,voucher,bill_type,occur_sum,reced_sum) values('TSAJS01','TSAPF01','批发出库单',80,80);");
            Assert.True(w.ue_verify());
            // Approval records 80 paid and sets resu to 1. Cancelling sets them back to 0.00 and
            // 0.
            Assert.Equal("80.00 1", Get("select concat(sum_paid,' ',resu) from account_client where voucher='TSAPF01'"));
            Assert.True(w.ue_cancel());
            Assert.Equal("0.00 0", Get("select concat(sum_paid,' ',resu) from account_client where voucher='TSAPF01'"));
            w.Close();
        }

        [Fact]
        public void RepaymentOfALoanToAStaffMemberAboveTheLoanIsRefusedAndIsBookedToTheAccount()
        {
            // A staff member TSAC and a cash account TSAK, which are removed by Master at the end
            // of the class.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into personnel(corpid,code,name,organ,type) values('100001','TSAC','库存审核测试借款人','0001','职员'); insert into sys_finance(corpid,organ,type,code,name) values('100001','0001','现金帐户','TSAK','库存审核测试现金');"));
            w_bill_loan l = Open<w_bill_loan>("APP_180112");
            Assert.True(l.ue_addtive());
            // Lends 100 from TSAK to TSAC.
            foreach (var kv in new xdic("provider", "TSAC", "bank_code", "TSAK", "sum_paid", "100")) Type(l.dw_1, l.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(l.ue_save());
            Assert.True(l.ue_verify());
            l.Close();
            w_bill_loanrepay w = Open<w_bill_loanrepay>("APP_180113");
            Assert.True(w.ue_addtive());
            foreach (var kv in new xdic("provider", "TSAC", "bank_code", "TSAK", "sum_paid", "150")) Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.Equal("TSAC", w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "provider"));
            // Repaying 150 against the 100 lent is refused.
            Assert.False(w.ue_verify());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "sum_paid", "100");
            Assert.True(w.ue_verify());
            // The accepted 100 is booked as money in on the cash account.
            Assert.Equal("100.00", Get("select sum_in from account_bank where code='TSAK' and bill_type='还款登记单'"));
            w.Close();
        }
    }
}
