// Stocktake, loss/overflow, purchase-sale-stock, branch goods, over-stock, stock-limit and supermarket stock reports behind the licence check, on rows the tests put in (key prefix T85).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, and the stocktakes, bills, ledger, stock and branch goods of department T85D.</summary>
    public class StockReportFixture : IDisposable
    {
        /// <summary>
        /// Deletes every row the fixture inserts, keyed by the T85 prefix or department T85D. It
        /// runs ahead of the inserts so that rows left by a run that never reached Dispose cannot
        /// clash with the fixed keys, and it runs again on Dispose.
        /// </summary>
        const string Clean = @"delete from commodity where code like 'T85%'; delete from sys_depart where code='T85D'; delete from check_stock_all where depart='T85D'; delete from check_balance where depart='T85D'; delete from depart_check where depart='T85D';
            delete from billdata_chi where id like 'T85%'; delete from billdata_fath where id like 'T85%'; delete from account where depart='T85D'; delete from cur_stock where depart='T85D'; delete from sell_data where depart='T85D'; delete from check_chi where id like 'T85%'; delete from check_fath where id like 'T85%';";

        public StockReportFixture()
        {
            SignIn();
            // All inserts follow Clean in one transaction, and ErrorMessage is the assertion text
            // so a failing insert reports the database error. Worked figures used later: T8501
            // counted 12 against 10 in stock gives a difference of 2 and dif_cost 2 × 2 = 4; T8502
            // counted 3 against 5 gives -2 and -8. Bill T85BS02 has a null verifier. Stock of 8
            // for T8501 is above its max_stock of 5; 3 for T8502 is below its 10.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','T85D','测试盘点部','0001','0001','S2');
                insert into commodity(code,name,sort,spec,unit,provider,price,costprice) values('T8501','测试可乐','01','330ml','罐','T85P',3,2),('T8502','测试薯片','01','70g','袋','T85P',6,4);
                insert into check_stock_all(corpid,busdate,organ,depart,code,stock_amou,check_amou,dif_amou,stock_price) values('100001','2001-06-30','0001','T85D','T8501',10,12,2,30),('100001','2001-06-30','0001','T85D','T8502',5,3,-2,30),('100001','2001-05-31','0001','T85D','T8501',9,9,0,27);
                insert into check_balance(corpid,busdate,organ,depart,code,stock_amou,check_amou,dif_amou,costprice,dif_cost,state) values('100001','2001-06-30','0001','T85D','T8501',10,12,2,2,4,1),('100001','2001-06-30','0001','T85D','T8502',5,3,-2,4,-8,1);
                insert into depart_check(busdate,organ,depart,code,stock_amount,check_amount) values('2001-06-30','0001','T85D','T8501',10,12),('2001-05-31','0001','T85D','T8501',9,9);
                insert into billdata_fath(id,bill_type,busdate,organ,import,export,operator,verifier) values('T85BS01','商品报损单','2001-06-10','0001','','T85D','admin','admin'),('T85BY01','商品报溢单','2001-06-11','0001','T85D','','admin','admin'),('T85BS02','商品报损单','2001-06-12','0001','','T85D','admin',null),('T85DB01','商品调拨单','2001-06-12','0001','T85D','000101','admin','admin');
                insert into billdata_chi(id,nd,code,amount,price,sum_cost,sum_sell) values('T85BS01',1,'T8501',1,3,2,3),('T85BY01',1,'T8502',2,6,8,12),('T85BS02',1,'T8501',5,3,10,15),('T85DB01',1,'T8501',7,3,14,21);
                insert into account(busdate,organ,depart,resume,billid,code,amount,sum_cost,sum_price,provider) values('2001-05-01','0001','T85D','进货','T85YS00','T8502',5,20,30,'T85P'),('2001-06-01','0001','T85D','进货','T85YS01','T8501',10,20,30,'T85P'),('2001-06-05','0001','T85D','销售','T85XS01','T8501',4,8,12,'T85P');
                insert into cur_stock(corpid,organ,depart,code,acceptid,provider,amount,sum_cost) values('100001','0001','T85D','T8501','T85YS01','T85P',8,16),('100001','0001','T85D','T8502','T85YS00','T85P',3,12);
                insert into check_fath(id,corpid,bill_type,organ,import,busdate,operator,verifier) values('T85PD01','100001','商品盘点单','0001','T85D','2001-06-30','admin','admin');
                insert into check_chi(id,code,price,amount,stock_amou) values('T85PD01','T8501',3,12,10);
                insert into sell_data(organ,depart,busdate,code,costprice,max_stock) values('0001','T85D','2001-06-01','T8501',2,5),('0001','T85D','2001-06-20','T8501',2.1,5),('0001','T85D','2001-06-01','T8502',4,10);"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// The result of the clean-up is not asserted, so a failed delete does not fail the test
        /// run.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// The shared xUnit collection keeps these tests from running in parallel with other classes
    /// that use Program's static state and signed-in user.
    /// </summary>
    [Collection("Program")]
    public class StockReportTests : IClassFixture<StockReportFixture>
    {
        /// <summary>
        /// These are the first and last days of the month the seeded bills and ledger lines fall
        /// in; June30 is also the newer of the two count days.
        /// </summary>
        static readonly DateTime June1 = new DateTime(2001, 6, 1), June30 = new DateTime(2001, 6, 30);

        /// <summary>
        /// Rows of n_dwobject are 1-based, so the loop runs from 1 to RowCount inclusive. An empty
        /// grid gives an empty list, so comparing against an array checks the row count and the
        /// order together.
        /// </summary>
        static List<string> Column(n_dwobject dw, string as_column)
        {
            List<string> list = new List<string>();
            for (int i = 1; i <= dw.RowCount; i++) list.Add(dw.GetItemString(i, as_column));
            return list;
        }

        [Fact]
        public void StocktakeDifferenceShowsTheCountOfTheChosenDateAndFiltersGains()
        {
            w_repo_spyk w = Open<w_repo_spyk>("APP_021533");
            // Only the department is given to the query dialog; the busdate checked next is not
            // typed, so the window must fill it with the newer count day.
            Assert.True(QueryInDialog(w, new xdic("depart", "T85D")));
            Assert.Equal(June30, w.jquery.GetDateTime("busdate"));
            Assert.Equal(new[] { "T8501", "T8502" }, Column(w.dw_report, "code"));
            // From check_balance: 2 gained × cost price 2 = 4.
            Assert.Equal(4m, w.dw_report.GetItemDecimal(1, "dif_cost"));
            // Selling-price difference for T8502: -2 lost × price 6 = -12.
            Assert.Equal(-12m, w.dw_report.GetItemDecimal(2, "dif_price"));
            // The handler is called directly with a new, checked radio button tagged 盘盈 (gain).
            // T8502 lost stock, so only T8501 is left.
            w.radio_CheckedChanged(new RadioButton { Tag = "盘盈", Checked = true }, EventArgs.Empty);
            Assert.Equal(new[] { "T8501" }, Column(w.dw_report, "code"));
            w.Close();
        }

        [Fact]
        public void StocktakeDifferenceOpenedFromTheMenuListsTheCountDatesNewestFirst()
        {
            w_repo_spyk w = Open<w_repo_spyk>("APP_021533");
            List<DateTime> dates = new List<DateTime>();
            // Collects the count days listed in the tree, in the order shown.
            for (int i = 1; i <= w.dw_tree.RowCount; i++) dates.Add(w.dw_tree.GetItemDateTime(i, "busdate"));
            // The newer day's index must lie between 0 and one less than the older day's index. If
            // either day is missing, IndexOf returns -1 and the range check fails.
            Assert.InRange(dates.IndexOf(June30), 0, dates.IndexOf(new DateTime(2001, 5, 31)) - 1);
            w.Close();
        }

        [Fact]
        public void StocktakeDifferenceShowsItsCountDaysBesideTheGridAndQueriesTheDaysTickedThere()
        {
            w_repo_spyk w = Open<w_repo_spyk>("APP_021533");
            w.WindowState = FormWindowState.Maximized;
            // DoEvents lets the maximized layout be applied before the rectangles are measured.
            Application.DoEvents();
            // Both rectangles are in screen coordinates, so they can be compared even though the
            // controls may have different parents.
            Rectangle tree = w.dw_tree.RectangleToScreen(w.dw_tree.ClientRectangle), grid = w.dw_report.RectangleToScreen(w.dw_report.ClientRectangle);
            // The list must belong to this form, be wider than 100 pixels, and end at or before
            // the grid's left edge. The message prints both rectangles when the check fails.
            Assert.True(w.dw_tree.Visible && w.dw_tree.FindForm() == w && tree.Width > 100 && tree.Right <= grid.Left, tree + " beside " + grid);
            foreach (DateTime ld_day in new[] { June30, new DateTime(2001, 5, 31) })
            {
                // First throws if no tree row has that day, so a missing count day fails here
                // rather than later.
                ClickCell(w.dw_tree, Enumerable.Range(1, w.dw_tree.RowCount).First(r => w.dw_tree.GetItemDateTime(r, "busdate") == ld_day), "ifchoosed");
                PressEnter(w.dw_tree, "1");
            }
            Assert.True(QueryInDialog(w, new xdic("depart", "T85D")));
            // The older day holds only T8501 and the newer day holds both goods, so three rows are
            // expected, ordered by day and then by code.
            Assert.Equal(new[] { "2001-05-31 T8501", "2001-06-30 T8501", "2001-06-30 T8502" }, Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemDateTime(r, "busdate").ToString("yyyy-MM-dd ") + w.dw_report.GetItemString(r, "code")));
            w.Close();
        }

        [Fact]
        public void CountDayDetailQueriesTheCountDayDoubleClickedInItsList()
        {
            w_repo_fzfh w = Open<w_repo_fzfh>("APP_021525"); // 按盘点日期明细
            // Finds the tree row of the older count day before the dialog opens, because the
            // callback below double-clicks it.
            int li_row = Enumerable.Range(1, w.dw_tree.RowCount).First(r => w.dw_tree.GetItemDateTime(r, "busdate") == new DateTime(2001, 5, 31));
            Assert.True(QueryInDialog(w, new xdic("depart", "T85D"), () => { WindowSlipsTests.DoubleClick(w.dw_tree, li_row, "busdate"); return true; }));
            // On the older day depart_check holds only T8501, so a single row shows that the
            // double-clicked day was queried, not the newer one.
            Assert.Equal(new[] { "T8501" }, Column(w.dw_report, "code"));
            w.Close();
        }

        [Fact]
        public void StockLedgerListsTheGoodsOfItsLinesAndAGoodsClickedThereNarrowsTheLines()
        {
            w_acc_jxctz w = Open<w_acc_jxctz>("APP_021549");
            // The range starts a month earlier so that it also takes in the earlier purchase of
            // T8502, which gives three ledger lines.
            Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2001, 5, 1), "enddate", June30, "depart", "T85D")));
            // Sorting makes the check independent of the order in which the tree lists the goods.
            Assert.Equal(new[] { "T8501", "T8502" }, Column(w.dw_tree, "code").OrderBy(c => c));
            ClickCell(w.dw_tree, w.dw_tree.FindRow("code='T8502'", 1, w.dw_tree.RowCount), "name");
            Assert.Equal(new[] { "T85YS00" }, Column(w.dw_report, "billid"));
            ClickCell(w.dw_tree, w.dw_tree.FindRow("code='T8501'", 1, w.dw_tree.RowCount), "name");
            // T8501 has a purchase line followed by a sale line; both remain, in that order, once
            // that goods is clicked.
            Assert.Equal(new[] { "T85YS01", "T85XS01" }, Column(w.dw_report, "billid"));
            w.Close();
        }

        [Fact]
        public void StocktakeProfitAndLossNeedsTheCountDateAndShowsTheCountedLines()
        {
            w_basic_zgreport w = Open<w_basic_zgreport>("APP_021557");
            // Without busdate the query is refused and ue_query returns false.
            Assert.False(w.ue_query(new xdic("depart", "T85D"), null, true));
            Assert.True(w.ue_query(new xdic("busdate", June30, "startdate", June1, "enddate", June30, "depart", "T85D"), null, true));
            Assert.Equal(new[] { "T85PD01" }, Column(w.dw_report, "id"));
            // Count bill T85PD01 counted 12 against a stock of 10, which gives a difference of 2.
            Assert.Equal(2m, w.dw_report.GetItemDecimal(1, "diff_amount"));
            // The difference of 2 at cost price 2 gives 4.
            Assert.Equal(4m, w.dw_report.GetItemDecimal(1, "diff_cost"));
            w.Close();
        }

        [Fact]
        public void TransferReportOpenedFromTheMenuShowsTheVerifiedMoveBillsOnly()
        {
            w_basic_zgreport w = Open<w_basic_zgreport>("APP_021503");
            // The id filter takes the T85 bills. Of the four, only T85DB01 is a transfer bill.
            Assert.True(w.ue_query(new xdic("busdate1", June1, "busdate2", June30, "id", "T85"), null, true));
            Assert.Equal(new[] { "T85DB01" }, Column(w.dw_report, "id"));
            w.Close();
        }

        [Fact]
        public void LossAndOverflowReportShowsTheVerifiedBillsOfTheStore()
        {
            w_repo_spsy w = Open<w_repo_spsy>("APP_021532");
            Assert.True(w.ue_query(new xdic("busdate1", June1, "busdate2", June30, "organ", "0001", "id", "T85"), null, true));
            // T85BS02 is a loss bill with a null verifier and is left out. Of the loss and
            // overflow bills, only the two verified ones remain.
            Assert.Equal(new[] { "T85BS01", "T85BY01" }, Column(w.dw_report, "id"));
            // T85BY01 is an overflow into T85D, so it is recorded under import rather than export;
            // the report still names the department.
            Assert.Equal("T85D", w.dw_report.GetItemString(2, "depart"));
            // Comes from the overflow line's sum_sell of 12 (2 units at price 6).
            Assert.Equal(12m, w.dw_report.GetItemDecimal(2, "sum_price"));
            w.Close();
        }

        [Fact]
        public void CompactPurchaseSaleStockOfAStoreSplitsOpeningPurchaseAndSales()
        {
            w_acc_commjxc_jb w = Open<w_acc_commjxc_jb>("APP_021505");
            Assert.True(w.ue_query(new xdic("startdate", June1, "busdate1", June1, "busdate2", June30, "organ", "0001", "depart", "T85D"), null, true));
            Assert.Equal(new[] { "T8501", "T8502" }, Column(w.dw_report, "code"));
            // Comes from the purchase of 10 units of T8501 inside the period.
            Assert.Equal(10m, w.dw_report.GetItemDecimal(1, "amount_jh"));
            // Comes from the sale of 4 units of T8501.
            Assert.Equal(4m, w.dw_report.GetItemDecimal(1, "amount_xs"));
            // T8502 was bought before startdate, so its 5 units appear as opening stock and not as
            // a purchase.
            Assert.Equal(5m, w.dw_report.GetItemDecimal(2, "amount_qc"));
            w.Close();
        }

        [Fact]
        public void ReceivingReportKeepsTheConditionsTypedInItsQueryDialog()
        {
            w_basic_zgreport w = Open<w_basic_zgreport>("APP_021551");
            Assert.True(QueryInDialog(w, new xdic("startdate", June1, "enddate", June30, "depart", "T85D")));
            // Only the in-period purchase counts as receiving. The earlier purchase falls before
            // startdate, and the sale line is not a receipt.
            Assert.Equal(new[] { "T85YS01" }, Column(w.dw_report, "billid"));
            Assert.Equal(10m, w.dw_report.GetItemDecimal(1, "amount"));
            w.Close();
        }

        [Fact]
        public void SupplierPurchaseSummaryAddsTheSupplierStockToItsLines()
        {
            w_basic_zgreport w = Open<w_basic_zgreport>("APP_021554");
            Assert.True(w.ue_query(new xdic("busdate1", June1, "busdate2", June30, "depart", "T85D"), null, true));
            Assert.Equal(new[] { "T85YS01" }, Column(w.dw_report, "billid"));
            // Cost of 20 comes from the one purchase inside the period.
            Assert.Equal(20m, w.dw_report.GetItemDecimal(1, "jh_cost"));
            // The supplier's stock cost adds both cur_stock rows of T85P: 16 + 12 = 28.
            Assert.Equal(28m, w.dw_report.GetItemDecimal(1, "stock_cost"));
            w.Close();
        }

        [Fact]
        public void BranchGoodsReportShowsTheLatestBranchRecordOfEachGoods()
        {
            w_basic_zgreport w = Open<w_basic_zgreport>("APP_021517");
            Assert.True(w.ue_query(new xdic("organ", "0001", "depart", "T85D"), null, true));
            // Each goods appears once even though T8501 has two sell_data rows.
            Assert.Equal(new[] { "T8501", "T8502" }, Column(w.dw_report, "code"));
            // 2.1 is the cost price of the later of T8501's two branch records; the earlier one
            // holds 2.
            Assert.Equal(2.1m, w.dw_report.GetItemDecimal(1, "costprice"));
            w.Close();
        }

        [Fact]
        public void OverStockReportListsTheGoodsOfTheStoreAboveTheirCeiling()
        {
            w_basic_zgreport w = Open<w_basic_zgreport>("APP_021535");
            // No condition is given, so rows from other data may appear; the checks therefore
            // locate rows with FindRow instead of relying on positions.
            Assert.True(w.ue_query(new xdic(), null, true));
            int li_row = w.dw_report.FindRow("code='T8501'", 1, w.dw_report.RowCount);
            Assert.True(li_row > 0);
            // Stock of 8 is above the ceiling of 5 shown next.
            Assert.Equal(8m, w.dw_report.GetItemDecimal(li_row, "amount"));
            Assert.Equal(5m, w.dw_report.GetItemDecimal(li_row, "max_stock"));
            // FindRow returns 0 when nothing matches; T8502 holds 3 against a ceiling of 10.
            Assert.Equal(0, w.dw_report.FindRow("code='T8502'", 1, w.dw_report.RowCount));
            w.Close();
        }

        [Fact]
        public void StockLimitsOfTheApprovedBillStayInTheReportWhenAnEarlierDayOfSalesIsPosted()
        {
            // Clears every row tied to goods T8503 or till T85P. It runs before the inserts and
            // again in finally, so a failed assertion still leaves no rows behind.
            const string clean = @"delete from adjust_fath where id in (select id from adjust_chi where code='T8503'); delete from adjust_chi where code='T8503'; delete from commodity where code='T8503'; delete from sell_data where code='T8503';
                delete from commodity_data where code='T8503'; delete from cur_stock where code='T8503'; delete from account where code='T8503'; delete from sell_waste_day where posid='T85P'; delete from sell_waste_all where posid='T85P';";
            // Yesterday's till sale of 2 units is left unposted; posting it is what the test later
            // does after the limit bill.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + $@"insert into commodity(code,name,main_barcode,sort,unit,nature,provider,price,costprice,state) values('T8503','测试饼干','69T8503','01','包','单品','T85P',5,3,'正常');
                insert into cur_stock(corpid,organ,depart,code,provider,amount,sum_cost) values('100001','0001','T85D','T8503','T85P',10,30);
                insert into sell_waste_day(selldate,posid,receid,receipt,type,payment,depart,code,amount,sum_sell) values('{DateTime.Today.AddDays(-1):yyyy-MM-dd} 09:00:00','T85P','T85R','1','单品销售','','T85D','T8503',2,10);"), Program.zg.ErrorMessage);
            try
            {
                // The line is typed by barcode. The report later reads price_new 4 and memp_new 40
                // as the lower and upper stock limits.
                w_bill_stock_set b = PostingTests.NewBill<w_bill_stock_set>("APP_150118", new string[0], new[] { "code", "69T8503", "price_new", "4", "memp_new", "40" }); // 库存上下限设置单
                Assert.True(b.ue_save());
                Assert.True(b.ue_verify());
                b.Close();
                using (w_sell_acc a = Open<w_sell_acc>("APP_100226")) // 销售登帐 of yesterday's till sales, after the bill
                {
                    // This press happens while no day is ticked.
                    Press(a, "汇总登帐"); // with nothing ticked it lists the days not posted
                    // Ticks the listed day for department T85D and presses again, which posts it.
                    Type(a.dw_report, a.dw_report.FindRow("depart='T85D'", 1, a.dw_report.RowCount), "ifchoosed", "1");
                    Press(a, "汇总登帐");
                }
                // One summary row for the till shows the posting took place.
                Assert.Equal("1", Get("select count(*) from sell_waste_all where posid='T85P'"));
                using (w_repo_stock_set w = Open<w_repo_stock_set>("APP_150117")) // 库存上下限报表
                {
                    // Starting 29 days back keeps yesterday's posted sale inside the queried days.
                    Assert.True(QueryInDialog(w, new xdic("busdate1", DateTime.Today.AddDays(-29), "depart", "T85D")));
                    int li_row = w.dw_report.FindRow("code='T8503'", 1, w.dw_report.RowCount);
                    // The 0.## format prints 4.00 as 4, so the stored scale does not matter.
                    Assert.Equal("4 40", string.Format("{0:0.##} {1:0.##}", w.dw_report.GetItemDecimal(li_row, "min_stock"), w.dw_report.GetItemDecimal(li_row, "max_stock")));
                }
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void SupermarketStockQueriesTheSignedInSupermarketFromTheQueryDialog()
        {
            w_shop_report_stock w = Open<w_shop_report_stock>("APP_021586");
            Assert.True(QueryInDialog(w, new xdic("depart", "T85D")));
            // The query carries the corporation id of the signed-in user, which matches the seeded
            // rows' corpid.
            Assert.Equal("100001", w.jquery.GetString("corpid"));
            Assert.Equal(new[] { "T8501", "T8502" }, Column(w.dw_report, "code"));
            // The second row is T8502, whose cur_stock sum_cost is 12.
            Assert.Equal(12m, w.dw_report.GetItemDecimal(2, "sum_cost"));
            w.Close();
        }
    }
}
