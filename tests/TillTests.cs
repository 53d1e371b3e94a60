// Till and cashier reports behind the licence check: the cashier takings report from the day's sales log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// Tests of this collection share the static Program state (login, settings, database
    /// connection), and xunit runs the tests of one collection one after another, so no two of them
    /// change that state at once.
    /// </summary>
    [Collection("Program")]
    public class TillTests : IClassFixture<StartPathFixture>, IDisposable
    {
        /// <summary>
        /// Removes everything the fixture and the tests put into the till TT01's day and posted
        /// logs, the cashier table rows with codes starting TT, and the goods TT5P1. It runs before
        /// each seeding and again in Dispose, so a run that failed halfway leaves nothing behind to
        /// double the next run's sums.
        /// </summary>
        const string Clean = "delete from sell_waste_day where posid='TT01'; delete from sell_waste_all where posid='TT01'; delete from receive_repo where code like 'TT%'; delete from commodity where code='TT5P1';";
        /// <summary>
        /// The test day. Every fixture line falls on it except receipt 0005, which is on the
        /// following day, so queries that reach one day further show whether that line is picked
        /// up.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 5, 6);

        /// <summary>
        /// xunit builds a new instance for every test, so this constructor runs before each one.
        /// Each test therefore starts from the same five receipts, whatever the previous test
        /// posted, moved or deleted.
        /// </summary>
        public TillTests()
        {
            // Keeps any settings object already loaded and creates an empty one only when none
            // exists, so the tests that follow never index a null config.
            Program.appconfig = Program.appconfig ?? new g.xdic();
            Program.SYS.corpid = "100001";
            // The login is kept in static state, so it happens once per process. Later
            // constructors find UserInfo set and skip it.
            if (Program.UserInfo == null) LogIn("admin", "8888");
            // Two receipts of cashier TT1 (cash 30 less 5 change, WeChat 12) and one of TT2 by card; a return by TT1.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into personnel(corpid,code,name,nature,organ,type) values('100001','TT1','收银员一','收银员','0001','职员'),('100001','TT2','收银员二','收银员','0001','职员')
                  on duplicate key update name=values(name);
                insert into sell_waste_day(selldate,posid,receid,receipt,type,payment,depart,sum_sell) values
                  ('2026-05-06 09:10:00','TT01','TT1','0001','付款','现金','000101',30),('2026-05-06 09:10:00','TT01','TT1','0001','找钱','现金','000101',-5),
                  ('2026-05-06 10:20:00','TT01','TT1','0002','付款','微支付','000101',12),('2026-05-06 11:00:00','TT01','TT2','0003','付款','信用卡','000101',40),
                  ('2026-05-06 12:00:00','TT01','TT1','0004','退货','','000101',-6),('2026-05-07 09:00:00','TT01','TT1','0005','付款','现金','000101',99);"), Program.zg.ErrorMessage);
        }

        public void Dispose()
        {
            // The result is not checked here, so a failed clean-up does not hide the outcome of
            // the test itself.
            Program.zg.ExecuteSQLTransaction(Clean);
        }

        /// <summary>
        /// Opens the takings report and rebuilds its cashier table for the test day. A caller that
        /// queries the report right after this sees the fixture's figures. The window is returned
        /// already shown, and the caller owns it and disposes it.
        /// </summary>
        static w_repo_receiver Refreshed()
        {
            w_repo_receiver w = new w_repo_receiver();
            w.Show();
            // The refresh reads its organ and date range from jquery, so the range has to be set
            // before the menu action runs.
            w.jquery = new g.xdic("organ", "0001", "startdate", Day, "enddate", Day);
            // The program formats the end date by the culture of its home PCs.
            CultureInfo lc_old = Thread.CurrentThread.CurrentCulture;
            // The try/finally puts the thread's previous culture back even if the refresh throws,
            // so later tests format numbers and dates as before.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            // Calls the right-menu handler directly, with an item carrying the action's text, so
            // no menu has to be opened on screen.
            try { w.RightMenuClicked(new ToolStripMenuItem("刷新收银员对帐表"), EventArgs.Empty); }
            finally { Thread.CurrentThread.CurrentCulture = lc_old; }
            return w;
        }

        [Fact]
        public void TakingsReportSumsEachCashiersPaymentsOfTheDay()
        {
            using (w_repo_receiver w = Refreshed())
            {
                Assert.True(w.ue_query(new g.xdic("organ", "0001", "startdate", Day, "enddate", Day), null, true));
                // TT1 and TT2 are the only cashiers with lines on the test day. Rows are numbered
                // from 1, and TT1 comes first.
                Assert.Equal(2, w.dw_report.RowCount);
                Assert.Equal("TT1", w.dw_report.GetItemString(1, "code"));
                Assert.Equal("收银员一", w.dw_report.GetItemString(1, "name"));
                // Cash for TT1 is 30 paid less 5 change on receipt 0001, which gives 25.
                Assert.Equal(25m, w.dw_report.GetItemDecimal(1, "sum_cash"));
                Assert.Equal(12m, w.dw_report.GetItemDecimal(1, "sum_wzf"));
                // 25 cash plus 12 WeChat is 37. The return of 6 is kept apart in sum_reced and is
                // not taken off this total.
                Assert.Equal(37m, w.dw_report.GetItemDecimal(1, "sum_all"));
                // Receipts 0001 and 0002 are counted. The return receipt 0004 is not counted, and
                // TT1's receipt 0005 on the following day falls outside the range.
                Assert.Equal(2m, w.dw_report.GetItemDecimal(1, "recnum"));
                Assert.Equal(-6m, w.dw_report.GetItemDecimal(1, "sum_reced"));
                // TT2's only line is the card payment of 40 on receipt 0003.
                Assert.Equal(40m, w.dw_report.GetItemDecimal(2, "sum_xyk"));
            }
        }

        [Fact]
        public void TakingsReportShowsTheDaysFiguresOnceItsQueryHasRebuiltThem()
        {
            // The window is opened through the program's own menu code rather than constructed
            // directly, so it goes through the same setup a user's click does.
            using (w_repo_receiver w = Open<w_repo_receiver>("APP_100211"))
            {
                g.xdic q = new g.xdic("organ", "0001", "startdate", Day, "enddate", Day);
                // The first query starts the rebuild of the cashier table. The figures it shows at
                // this point are not checked.
                Assert.True(QueryInDialog(w, q));
                // the query rebuilds the cashier table in the background; the next query shows it
                for (int i = 0; i < 100 && Get("select count(*) from receive_repo where code='TT1'") == "0"; i++) Thread.Sleep(100);
                Assert.True(QueryInDialog(w, q));
                // FindRow searches rows 1 to RowCount, so TT1's row is found wherever the sort
                // puts it.
                Assert.Equal(37m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("code='TT1'", 1, w.dw_report.RowCount), "sum_all"));
            }
        }

        [Fact]
        public void TakingsReportKeepsTheReceiptsOfAPostedDay()
        {
            // Moves TT2's card receipt 0003 from the day log to the posted log inside one
            // transaction. The refresh must still count it from the posted table for TT2 to show
            // 40.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sell_waste_all(selldate,posid,receid,receipt,type,payment,depart,sum_sell) select selldate,posid,receid,receipt,type,payment,depart,sum_sell from sell_waste_day where posid='TT01' and receipt='0003';
                delete from sell_waste_day where posid='TT01' and receipt='0003';"), Program.zg.ErrorMessage);
            using (w_repo_receiver w = Refreshed())
            {
                Assert.True(w.ue_query(new g.xdic("organ", "0001", "startdate", Day, "enddate", Day), null, true));
                Assert.Equal(40m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("code='TT2'", 1, w.dw_report.RowCount), "sum_xyk"));
            }
        }

        [Fact]
        public void ByDateModeAddsTheCashiersUpPerDay()
        {
            using (w_repo_receiver w = Refreshed())
            {
                // Calls the mode handler with a new, checked radio button whose Tag names the
                // by-date mode, as a click on the real button would.
                w.radio_CheckedChanged(new RadioButton { Tag = "按日期统计", Checked = true }, EventArgs.Empty);
                // The range covers the test day and the following day. Only the test day was
                // refreshed into the cashier table, so only its row comes back.
                Assert.True(w.ue_query(new g.xdic("organ", "0001", "startdate", Day, "enddate", Day.AddDays(1)), null, true));
                // The 7th was not refreshed: the report holds what the cashier table holds.
                Assert.Equal(1, w.dw_report.RowCount);
                Assert.Equal(Day, w.dw_report.GetItemDateTime(1, "busdate"));
                // 77 is TT1's 37 plus TT2's 40. Receipt 0005's 99 is left out because the
                // following day has no cashier table rows.
                Assert.Equal(77m, w.dw_report.GetItemDecimal(1, "sum_all"));
            }
        }
    
        [Fact]
        public void PaymentsReportSpreadsEachCashiersTakingsOverThePaymentColumns()
        {
            // This report lays the payment types out as columns named after them, instead of the
            // fixed sum_cash, sum_wzf and sum_xyk columns of the older report.
            using (w_repo_receiver_new w = Open<w_repo_receiver_new>("APP_100213"))
            {
                Assert.True(w.ue_query(new g.xdic("organ", "0001", "startdate", Day, "enddate", Day), null, true));
                int li_row = w.dw_report.FindRow("code='TT1'", 1, w.dw_report.RowCount);
                Assert.Equal("收银员一", w.dw_report.GetItemString(li_row, "name"));
                // 30 paid less 5 change on receipt 0001 gives 25 in the cash column.
                Assert.Equal(25m, w.dw_report.GetItemDecimal(li_row, "现金"));
                Assert.Equal(12m, w.dw_report.GetItemDecimal(li_row, "微支付"));
                Assert.Equal(37m, w.dw_report.GetItemDecimal(li_row, "合计"));
                // Two customer visits for TT1, receipts 0001 and 0002, as in the older report's
                // recnum.
                Assert.Equal(2m, w.dw_report.GetItemDecimal(li_row, "来客数"));
                Assert.Equal(40m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("code='TT2'", 1, w.dw_report.RowCount), "信用卡"));
            }
        }

        [Fact]
        public void PaymentsReportRebuildsTheCashierTableOfTheQueriedDays()
        {
            using (w_repo_receiver_new w = Open<w_repo_receiver_new>("APP_100213"))
            {
                // jquery is set before the refresh because the refresh reads its range from it.
                w.jquery = new g.xdic("organ", "0001", "startdate", Day, "enddate", Day);
                // A PC set to US English.
                CultureInfo lc_old = Thread.CurrentThread.CurrentCulture;
                // The refresh runs under en-US, unlike the zh-CN used by Refreshed, so the row
                // must still land on the queried day whatever the machine's culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                try { w.RightMenuClicked(new ToolStripMenuItem("刷新收银员对帐表"), EventArgs.Empty); }
                finally { Thread.CurrentThread.CurrentCulture = lc_old; }
                // The database returns the decimal with two places, so the text compared is 37.00
                // and not 37.
                Assert.Equal("37.00", Get("select sum_all from receive_repo where code='TT1' and busdate='2026-05-06'"));
            }
        }

        [Fact]
        public void CashierLogListsTheReceiptLinesOfOneCashierAndArchiveReadsPostedDays()
        {
            using (w_sell_waste_day w = new w_sell_waste_day())
            {
                w.Show();
                // The range stops TT1's listing at four lines: payment and change of 0001, payment
                // of 0002 and the return 0004. TT2's receipt 0003 is filtered out by receid, and
                // 0005 on the following day does not appear.
                Assert.True(w.ue_query(new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "receid", "TT1"), null, true));
                Assert.Equal(4, w.dw_report.RowCount);
                // The change line is listed right after its payment, in row 2.
                Assert.Equal("找钱", w.dw_report.GetItemString(2, "type"));
                Assert.Equal(-6m, w.dw_report.GetItemDecimal(4, "sum_sell"));
            }
            // This line sits five days before the test day in the posted log. Clean removes it at
            // the end, because Clean deletes every TT01 row of sell_waste_all.
            Program.zg.ExecuteSQL("insert into sell_waste_all(selldate,posid,receid,receipt,type,payment,depart,sum_sell) values('2026-05-01 08:00:00','TT01','TT1','0100','付款','现金','000101',3)");
            using (w_sell_waste_all w = new w_sell_waste_all())
            {
                w.Show();
                // The range runs from five days before to two days after the test day. The
                // fixture's lines stay in the day log, so this posted line is the only row.
                Assert.True(w.ue_query(new g.xdic("startdate", Day.AddDays(-5), "enddate", Day.AddDays(2), "receid", "TT1"), null, true));
                Assert.Equal("0100", w.dw_report.GetItemString(w.dw_report.RowCount, "receipt"));
                Assert.Equal(1, w.dw_report.RowCount);
            }
        }
    
        [Fact]
        public void CashierLogOfALineTypeListsTheWholeReceiptsHoldingItAndTheClearedOnes()
        {
            // Adds receipt 0006, a clear line of amount zero, and copies each TT01 line's sale
            // date into its sale time within the same transaction.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sell_waste_day(selldate,posid,receid,receipt,type,payment,depart,sum_sell) values('2026-05-06 13:00:00','TT01','TT1','0006','清除','','000101',0); update sell_waste_day set selltime=selldate where posid='TT01';"), Program.zg.ErrorMessage);
            using (w_sell_waste_day w = new w_sell_waste_day())
            {
                w.Show();
                // Sorting the "receipt type" pairs makes the check independent of the order the
                // report returns its rows in.
                Func<string> lines = () => string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "receipt") + " " + w.dw_report.GetItemString(r, "type")).OrderBy(x => x));
                Assert.True(w.ue_query(new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "receid", "TT1", "type", "找钱"), null, true));
                // Filtering by the change type brings back all of receipt 0001, the payment as
                // well as the change line, not just the matching line.
                Assert.Equal("0001 付款,0001 找钱", lines());
                Assert.True(w.ue_query(new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "receid", "TT1", "type", "清除"), null, true));
                // The clear receipt 0006 has only its one line, so the clear filter returns that
                // line alone.
                Assert.Equal("0006 清除", lines());
            }
        }

        /// <summary>The shop's SYS_24HOUR setting on (the reports read it from the loaded settings); a finally puts ApplicationConfig back to null.</summary>
        static void TwentyFourHourShop()
        {
            // After the reset, the lookup has to leave ApplicationConfig set, because the next
            // step indexes into it.
            Program.ApplicationConfig = null;
            Program.GetSystemConfig("SYS_24HOUR", "status");
            // Overwrites the loaded entry so the status reads 1, whatever the database holds for
            // it.
            Program.ApplicationConfig["sys_24hour"] = new g.xdic("code", "SYS_24HOUR", "status", "1");
        }

        [Fact]
        public void CashierLogEndsItsRangeOnTheColumnItsStartReads()
        {
            using (w_sell_waste_day w = new w_sell_waste_day())
            {
                w.Show();
                // Distinct collapses the several lines of one receipt into one entry, so the
                // result is a sorted list of receipt numbers.
                Func<string> receipts = () => string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "receipt")).Distinct().OrderBy(x => x));
                Assert.True(w.ue_query(new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "receid", "TT1", "type", "找钱"), null, true)); // by the sale date, the lines carrying no sale time
                // Receipt 0001 is TT1's only receipt with a change line.
                Assert.Equal("0001", receipts());
                // A 24-hour shop: by the sale time; a sale rung up after the end but booked to the 6th stays out.
                Assert.True(Program.zg.ExecuteSQLTransaction("update sell_waste_day set selltime=selldate where posid='TT01'; insert into sell_waste_day(selldate,selltime,posid,receid,receipt,type,payment,depart,sum_sell) values('2026-05-06 23:00:00','2026-05-07 01:00:00','TT01','TT1','0007','付款','现金','000101',8);"), Program.zg.ErrorMessage);
                // Turned on only after the first query, so that query ran with the setting as
                // loaded. The finally below clears it again even when an assert fails.
                TwentyFourHourShop();
                try
                {
                    Assert.True(w.ue_query(new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "receid", "TT1", "type", "付款"), null, true));
                    // Only the payment receipts whose sale time falls in the range remain. 0007 is
                    // rung up at 01:00 on the following day, and 0005 falls on that day too.
                    Assert.Equal("0001,0002", receipts());
                }
                finally { Program.ApplicationConfig = null; }
            }
        }

        [Fact]
        public void LinkedSalesTakeTheSuppliersTypedForTheFirstAndSecondGoods()
        {
            // G1's supplier is TT5PA, while G2 and G3 both come from TT5PB. G1 and G2 are sold
            // together on receipts 0011 and 0012, and G2 and G3 together on 0013 and 0014.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from commodity where code like 'TT5G%';
                insert into commodity(code,name,nature,provider,price,state) values('TT5G1','关联测试一','单品','TT5PA',1,'正常'),('TT5G2','关联测试二','单品','TT5PB',1,'正常'),('TT5G3','关联测试三','单品','TT5PB',1,'正常');
                insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values('2026-05-06 14:00:00','TT01','TT1','0011','单品销售','000101','TT5G1',1,1),('2026-05-06 14:00:00','TT01','TT1','0011','单品销售','000101','TT5G2',1,1),
                  ('2026-05-06 14:10:00','TT01','TT1','0012','单品销售','000101','TT5G1',1,1),('2026-05-06 14:10:00','TT01','TT1','0012','单品销售','000101','TT5G2',1,1),('2026-05-06 14:20:00','TT01','TT1','0013','单品销售','000101','TT5G2',1,1),('2026-05-06 14:20:00','TT01','TT1','0013','单品销售','000101','TT5G3',1,1),
                  ('2026-05-06 14:30:00','TT01','TT1','0014','单品销售','000101','TT5G2',1,1),('2026-05-06 14:30:00','TT01','TT1','0014','单品销售','000101','TT5G3',1,1);"), Program.zg.ErrorMessage);
            try
            {
                using (w_sell_waste_glxs w = Open<w_sell_waste_glxs>("APP_100209"))
                {
                    // The and-link asks for receipts that hold goods of the first supplier
                    // together with goods of the second.
                    Assert.True(w.ue_query(new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "provider1", "TT5PA", "providerlj", "and", "provider2", "TT5PB"), null, true));
                    // G1 is TT5PA's only goods, and it is paired with G2 on two receipts. The
                    // G2–G3 receipts hold no TT5PA goods, so the single row is G1, G2 and the
                    // count 2.
                    Assert.Equal("TT5G1 TT5G2 2", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => $"{w.dw_report.GetItemString(r, "code1")} {w.dw_report.GetItemString(r, "code2")} {w.dw_report.GetItemDecimal(r, "nums"):0}")));
                }
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from commodity where code like 'TT5G%';"); }
        }

        [Fact]
        public void TillReportCountsTheReceiptsOfEachTillAndReturnsReportListsOnlyItsReturns()
        {
            // One query serves both reports. It covers the test day and the following day for till
            // TT01 only.
            g.xdic qs = new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "posid", "TT01");
            using (w_sell_waste_posid w = Open<w_sell_waste_posid>("APP_100205"))
            {
                Assert.True(w.ue_query(qs, null, true));
                // Every fixture line comes from till TT01, so a single till row is returned.
                Assert.Equal(1, w.dw_report.RowCount);
                Assert.Equal(4m, w.dw_report.GetItemDecimal(1, "counts"));
                Assert.Equal(-6m, w.dw_report.GetItemDecimal(1, "sum_sell"));
            }
            // Gives every TT01 line a sale time before the returns report is opened.
            Assert.True(Program.zg.ExecuteSQL("update sell_waste_day set selltime=selldate where posid='TT01'"));
            using (w_sell_waste_reced w = Open<w_sell_waste_reced>("APP_100206"))
            {
                Assert.True(w.ue_query(qs, null, true));
                Assert.Equal(1, w.dw_report.RowCount);
                // Receipt 0004 is the only receipt with a return line, so it is the returns
                // report's one row.
                Assert.Equal("0004", w.dw_report.GetItemString(1, "receipt"));
            }
        }

        [Fact]
        public void ItemSalesPerCashierNetEachItemsReturns()
        {
            // TT1 sells 2 of TT5C1 for 20 and takes 1 back for minus 10 on receipt 0004. TT2 sells
            // 1 for 12 on receipt 0003.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values
                ('2026-05-06 09:10:00','TT01','TT1','0001','单品销售','000101','TT5C1',2,20),('2026-05-06 12:00:00','TT01','TT1','0004','退货','000101','TT5C1',-1,-10),('2026-05-06 11:00:00','TT01','TT2','0003','单品销售','000101','TT5C1',1,12);"));
            using (w_repo_sell_waste_xgm w = Open<w_repo_sell_waste_xgm>("APP_100210"))
            {
                Assert.True(w.ue_query(new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "posid", "TT01"), null, true));
                int li_row = w.dw_report.FindRow("receid='TT1' and code='TT5C1'", 1, w.dw_report.RowCount);
                // Nets to 2 minus 1, which is 1 unit, and 20 minus 10, which is 10, so the return
                // is taken off the same item's row.
                Assert.Equal(1m, w.dw_report.GetItemDecimal(li_row, "amount"));
                Assert.Equal(10m, w.dw_report.GetItemDecimal(li_row, "sum_sell"));
                Assert.Equal(12m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("receid='TT2' and code='TT5C1'", 1, w.dw_report.RowCount), "sum_sell"));
                Assert.True(QueryInDialog(w, new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "payment", "信用卡"))); // by the sale date, the lines carrying no sale time
                // Only TT2's receipt 0003 is paid by card, so every row that remains belongs to
                // TT2.
                Assert.Equal("TT2", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "receid")).Distinct()));
                Assert.True(Program.zg.ExecuteSQL("update sell_waste_day set selltime=selldate where posid='TT01'"));
                Assert.True(QueryInDialog(w, new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "payment", "信用卡"))); // the receipts paid by card
                Assert.Equal("TT2", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "receid")).Distinct()));
            }
        }

        [Fact]
        public void PostedReceiptReportsTakeThePaymentLineTypeAndSupplierTypedInTheirQueryWindows()
        {
            // The posted log gets a copy of the day's lines with their sale time filled in. It
            // also gets one item line of TT5P1, a goods of supplier TT5P, on receipt 0001, and one
            // of TT5C1 on receipt 0003.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into commodity(code,name,nature,provider,price,state) values('TT5P1','收银测试二','单品','TT5P',8,'正常');
                insert into sell_waste_all(selldate,selltime,posid,receid,receipt,type,payment,depart,code,amount,sum_sell) select selldate,selldate,posid,receid,receipt,type,payment,depart,code,amount,sum_sell from sell_waste_day where posid='TT01';
                insert into sell_waste_all(selldate,selltime,posid,receid,receipt,type,depart,code,amount,sum_sell) values('2026-05-06 09:10:00','2026-05-06 09:10:00','TT01','TT1','0001','单品销售','000101','TT5P1',1,8),('2026-05-06 11:00:00','2026-05-06 11:00:00','TT01','TT2','0003','单品销售','000101','TT5C1',2,40);"), Program.zg.ErrorMessage);
            using (w_sell_waste_all_zj w = Open<w_sell_waste_all_zj>("APP_100207")) // 营业外小票: the receipts paid by card
            {
                // 0003 is the only receipt with a card payment, so only its lines are listed.
                Assert.True(QueryInDialog(w, new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "posid", "TT01", "payment", "信用卡")));
                Assert.Equal("0003", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "receipt")).Distinct()));
                // the whole receipts holding a line of a type typed, or of one of a list of types
                Func<string> lines = () => string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "receipt") + " " + w.dw_report.GetItemString(r, "type")).OrderBy(x => x, StringComparer.Ordinal));
                // An empty payment removes the card filter. The range is narrowed to the test day
                // alone.
                Assert.True(QueryInDialog(w, new g.xdic("startdate", Day, "enddate", Day, "posid", "TT01", "payment", "", "type", "找钱")));
                // The change filter returns the whole of receipt 0001, including the TT5P1 item
                // line added above.
                Assert.Equal("0001 付款,0001 单品销售,0001 找钱", lines());
                Assert.True(QueryInDialog(w, new g.xdic("startdate", Day, "enddate", Day, "posid", "TT01", "payment", "", "type", "付款,找钱")));
                // 0001 and 0003 have payment lines, and 0001 also has a change line. 0004 has only
                // a return line and is left out.
                Assert.Equal("0001,0002,0003", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "receipt")).Distinct().OrderBy(x => x)));
            }
            using (w_repo_vipcard_mx w = Open<w_repo_vipcard_mx>("APP_170118")) // 提货卡消费报表: the lines of the supplier's goods
            {
                Assert.True(QueryInDialog(w, new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "provider", "TT5P")));
                // Only TT5P1 is recorded with supplier TT5P, so the TT5C1 line of receipt 0003
                // does not appear.
                Assert.Equal("TT5P1", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "code"))));
            }
        }

        [Fact]
        public void PostedReceiptsEndTheirRangeOnTheColumnTheirStartReads()
        {
            // The copy leaves the sale time empty, so the first query has to rely on the business
            // date alone.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sell_waste_all(selldate,posid,receid,receipt,type,payment,depart,sum_sell) select selldate,posid,receid,receipt,type,payment,depart,sum_sell from sell_waste_day where posid='TT01';"), Program.zg.ErrorMessage);
            using (w_sell_waste_all_zj w = Open<w_sell_waste_all_zj>("APP_100207"))
            {
                Func<string> receipts = () => string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "receipt")).Distinct());
                g.xdic q = new g.xdic("startdate", Day, "enddate", Day, "posid", "TT01", "payment", "现金");
                Assert.True(QueryInDialog(w, q)); // by the business date, the lines carrying no sale time
                // With only cash payments chosen and the range ending on the test day, receipt
                // 0001 is the only match.
                Assert.Equal("0001", receipts());
                // A 24-hour shop: by the sale time; a sale rung up after the end but booked to the 6th stays out.
                Assert.True(Program.zg.ExecuteSQLTransaction("update sell_waste_all set selltime=selldate where posid='TT01'; insert into sell_waste_all(selldate,selltime,posid,receid,receipt,type,payment,depart,sum_sell) values('2026-05-06 23:00:00','2026-05-07 01:00:00','TT01','TT1','0007','付款','现金','000101',8);"), Program.zg.ErrorMessage);
                TwentyFourHourShop();
                try
                {
                    // The range now reaches the following day. Receipt 0005 is paid in cash on
                    // that day and 0007 is rung up at 01:00 on it, yet neither comes back.
                    Assert.True(QueryInDialog(w, new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "posid", "TT01", "payment", "现金")));
                    Assert.Equal("0001", receipts());
                }
                finally { Program.ApplicationConfig = null; }
            }
        }

        [Fact]
        public void PosItemBillIsSavedWithItsGoodsApprovedAndTakenBack()
        {
            string ls_id = string.Empty;
            // Adds the goods with a barcode and a PLU row, plus a promotion for it that ends five
            // days from today, so approving the bill has a promotion it can end.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from commodity where code='TT5C1'; insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('TT5C1','收银测试一','6900000555011','单品','',10,9,6,'正常'); delete from sh_tld where code='TT5C1'; insert into sh_tld(code,plu) values('TT5C1','55011'); delete from pop_info where id='TT5PO'; insert into pop_info(id,depart,code,price,enddate) values('TT5PO','000101','TT5C1',8,date_add(curdate(),interval 5 day));"));
            try
            {
                using (w_bill_commodity_pos w = Open<w_bill_commodity_pos>("APP_100104"))
                {
                    // The bill number is captured right after the bill is created, so the finally
                    // can delete its rows even if a later step fails.
                    Assert.True(w.ue_addtive());
                    ls_id = w.is_billid;
                    // Typing the barcode into the code cell has to look the goods up, which fills
                    // in the name.
                    Type(w.dw_2, 1, "code", "6900000555011");
                    Assert.Equal("收银测试一", w.dw_2.GetItemString(1, "name"));
                    Assert.True(w.ue_save());
                    // 变价单中存在散货特价,是否终止? answered Yes: approved, and the bulk goods' promotion ends yesterday
                    WithDialog<Form>(d => { if (d.Text == "提示") d.DialogResult = DialogResult.Yes; }, () => Assert.True(w.ue_verify()));
                }
                // Approval moved the promotion's end from five days ahead to yesterday.
                Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), Get("select date_format(enddate,'%Y-%m-%d') from pop_info where id='TT5PO'"));
                Assert.Equal("TT5C1", Get("select code from adjust_chi where id='" + ls_id + "'"));
                // Opens the saved bill again by its number and takes the approval back.
                using (w_bill_commodity_pos w = Reopened<w_bill_commodity_pos>("APP_100104", ls_id))
                    Assert.True(w.ue_cancel());
                // Taking the approval back clears the approver, and Get returns an empty string
                // for that column.
                Assert.Equal(string.Empty, Get("select verifier from adjust_fath where id='" + ls_id + "'"));
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from commodity where code='TT5C1'; delete from sh_tld where code='TT5C1'; delete from pop_info where id='TT5PO'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';"); }
        }

        [Fact]
        public void PosItemBillOfSuppliersTakesTheOnlySupplierMatchingTheTypedCode()
        {
            // Sets up a supplier-type bill with one placeholder line P001, and a supplier TT5Q
            // whose code the test types onto that line.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from provider where code='TT5Q'; insert into provider(corpid,code,name) values('100001','TT5Q','收银单一供应商');
                delete from adjust_fath where id='TT5QB'; insert into adjust_fath(id,corpid,bill_type,organ_code,type,busdate) values('TT5QB','100001','收银机商品设置','0001','供应商',curdate());
                delete from adjust_chi where id='TT5QB'; insert into adjust_chi(id,corpid,code,name,kd,tick) values('TT5QB','100001','P001','',uuid(),100);"));
            try
            {
                using (w_bill_commodity_pos w = Open<w_bill_commodity_pos>("APP_100104"))
                {
                    Assert.True(w.ue_query(new g.xdic("id", "TT5QB"), null, true));
                    Assert.Equal(1, w.dw_2.RowCount);
                    Type(w.dw_2, 1, "code", "TT5Q");
                    // Only one supplier matches TT5Q, so typing it fills both the code and that
                    // supplier's name.
                    Assert.Equal("TT5Q|收银单一供应商", w.dw_2.GetItemString(1, "code") + "|" + w.dw_2.GetItemString(1, "name"));
                }
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from provider where code='TT5Q'; delete from adjust_fath where id='TT5QB'; delete from adjust_chi where id='TT5QB';"); }
        }

        [Fact]
        public void PostingADayOfADepartmentPutsItsSalesIntoTheSalesDataAndArchivesItsLog()
        {
            // 3 units sold for 30 and 1 returned for minus 10 make up the sales that the posting
            // must net.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from commodity where code='TT5C1'; insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('TT5C1','收银测试一','6900000555011','单品','TT5P',10,9,6,'正常');
                insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values('2026-05-06 09:10:00','TT01','TT1','0001','单品销售','000101','TT5C1',3,30),('2026-05-06 12:00:00','TT01','TT1','0004','退货','000101','TT5C1',-1,-10);"));
            try
            {
                using (w_sell_acc w = Open<w_sell_acc>("APP_100226"))
                {
                    Assert.True(w.ue_query(new g.xdic("startdate", Day, "enddate", Day), null, true));
                    // Ticks the department row of 000101, so the posting handles only that
                    // department's day.
                    Type(w.dw_report, w.dw_report.FindRow("depart='000101' and type='depart'", 1, w.dw_report.RowCount), "ifchoosed", "1");
                    // A button whose Tag names the posting action starts it through the right-menu
                    // handler, without a click on screen.
                    w.RightMenuClicked(new Button { Tag = "汇总登帐" }, EventArgs.Empty);
                }
                // Nets to 3 minus 1, which is 2 units, and 30 minus 10, which is 20. The supplier
                // is taken from the goods record, TT5P.
                Assert.Equal("2.000 20.00 TT5P", Get("select concat(amount,' ',sellmoney,' ',provider) from sell_data where organ='0001' and depart='000101' and busdate='2026-05-06' and code='TT5C1'"));
                // The test day's lines are gone from the day log, and receipt 0005 on the
                // following day stays there.
                Assert.Equal("0", Get("select count(*) from sell_waste_day where posid='TT01' and selldate<'2026-05-07'"));
                // The five fixture lines of the test day plus the two item lines make seven lines
                // in the posted log.
                Assert.Equal("7", Get("select count(*) from sell_waste_all where posid='TT01'"));
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from sell_data where code='TT5C1'; delete from commodity where code='TT5C1';"); }
        }

        [Fact]
        public void SalesMonitorAddsUpTheItemLinesPerStoreWithTicketsAndAverage()
        {
            // The item lines come to 20 plus 10 plus 12 minus 2, which is 40.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values
                ('2026-05-06 09:10:00','TT01','TT1','0001','单品销售','000101','',2,20),('2026-05-06 09:10:00','TT01','TT1','0001','单品销售','000101','',1,10),
                ('2026-05-06 10:20:00','TT01','TT1','0002','单品销售','000101','',1,12),('2026-05-06 10:20:00','TT01','TT1','0002','退货','000101','',-1,-2);"));
            using (w_repo_sell_cur w = new w_repo_sell_cur())
            {
                w.Show();
                Assert.True(w.ue_query(new g.xdic("organ", "0001", "startdate", Day, "enddate", Day), null, true));
                Assert.Equal("总店", w.dw_report.GetItemString(1, "name"));
                // With the return of the fixture's receipt 0004: 34 over 3 tickets.
                Assert.Equal(34m, w.dw_report.GetItemDecimal(1, "sum_sell"));
                Assert.Equal(3m, w.dw_report.GetItemDecimal(1, "kds"));
                // 34 divided by 3 tickets is 11.333…, shown to two places as 11.33.
                Assert.Equal(11.33m, w.dw_report.GetItemDecimal(1, "kdj"));
            }
        }
            /// <summary>
            /// Removes the registers, settings and key maps of every till whose number starts TT9.
            /// Each POS test runs it before and after, in its finally.
            /// </summary>
            const string CleanPos = "delete from poslist where posid like 'TT9%'; delete from posetup where posid like 'TT9%'; delete from keymap where posid like 'TT9%';";

        /// <summary>
        /// Shows a window and hands it back, so it can be created, shown and disposed in one using
        /// statement.
        /// </summary>
        static T Shown<T>(T w) where T : Form
        {
            w.Show();
            return w;
        }

        [Fact]
        public void PosIsAddedEditedAndListedAndATakenNumberIsRefused()
        {
            Program.zg.ExecuteSQLTransaction(CleanPos);
            try
            {
                // A new register window fills in the server id 0001 by itself. A second save of
                // the same number TT91 is refused because that number is now taken.
                using (w_pos_add w = Shown(new w_pos_add { CorpID = "100001" }))
                {
                    Assert.Equal("0001", w.dw_1.GetItemString(1, "serverid"));
                    Type(w.dw_1, 1, "posid", "TT91");
                    Type(w.dw_1, 1, "remark", "前台一号");
                    Assert.True(w.ue_save());
                    Assert.False(w.ue_save());
                }
                // Disables the register directly in the database, so the check below can see
                // whether editing its remark leaves that status in place.
                Program.zg.ExecuteSQL("update poslist set statu='禁用' where posid='TT91'");
                // Passing the register number in js opens it for editing instead of creating a new
                // one.
                using (w_pos_add w = Shown(new w_pos_add { CorpID = "100001", js = new g.xdic("posid", "TT91") }))
                {
                    Assert.Equal("前台一号", w.dw_1.GetItemString(1, "remark"));
                    Type(w.dw_1, 1, "remark", "前台二号");
                    Assert.True(w.ue_save());
                }
                // The remark changed, the type is maxpos, and the status is still disabled after
                // the edit was saved.
                Assert.Equal("前台二号 maxpos 禁用", Get("select concat(remark,' ',type,' ',statu) from poslist where posid='TT91'"));
                using (w_poslist_main w = Shown(new w_poslist_main()))
                {
                    // Controls.Find searches child controls too. Sub-item 1 holds the remark and
                    // sub-item 8 the server id.
                    ListViewItem li = ((ListView)w.Controls.Find("PosList", true)[0]).FindItemWithText("TT91");
                    Assert.Equal("前台二号", li.SubItems[1].Text);
                    Assert.Equal("0001", li.SubItems[8].Text);
                }
            }
            finally { Program.zg.ExecuteSQLTransaction(CleanPos); }
        }

        [Fact]
        public void PosListShowsTheSumOfTheRegistersPaymentsLessChange()
        {
            // CleanTill adds the till's day-log lines to CleanPos, so the register and its takings
            // go away together.
            const string CleanTill = CleanPos + "delete from sell_waste_day where posid='TT91';";
            Program.zg.ExecuteSQLTransaction(CleanTill + @"insert into poslist(corpid,posid,serverid) values('100001','TT91','0001');
                insert into sell_waste_day(selldate,posid,receid,type,sum_sell) values('2026-05-06 09:00:00','TT91','TT1','签到',0),
                  ('2026-05-06 09:10:00','TT91','TT1','付款',30),('2026-05-06 09:10:00','TT91','TT1','找钱',-5),('2026-05-06 10:20:00','TT91','TT1','付款',12);");
            try
            {
                using (w_poslist_main w = Shown(new w_poslist_main()))
                {
                    ListViewItem li = ((ListView)w.Controls.Find("PosList", true)[0]).FindItemWithText("TT91");
                    // 30 paid less 5 change plus 12 gives 37. The sign-in line adds 0. The text is
                    // parsed with the invariant culture, so the decimal separator does not depend
                    // on the machine.
                    Assert.Equal(37m, decimal.Parse(li.SubItems[4].Text, CultureInfo.InvariantCulture));
                }
            }
            finally { Program.zg.ExecuteSQLTransaction(CleanTill); }
        }

        [Fact]
        public void PosSettingsAreSavedAndTheSharedOnesGoToEveryRegisterOfTheStore()
        {
            // Both registers belong to server TT9S. TT91 starts with the setting OLD and TT92 with
            // KEEP.
            Program.zg.ExecuteSQLTransaction(CleanPos + "insert into poslist(corpid,posid,serverid) values('100001','TT91','TT9S'),('100001','TT92','TT9S'); insert into posetup values('TT91','OLD','1'),('TT92','KEEP','2');");
            try
            {
                using (w_pos_config w = Shown(new w_pos_config { posid = "TT91" }))
                {
                    Assert.Equal("OLD", w.dw_1.GetItemString(1, "item"));
                    // Retyping the item on the row that held OLD replaces it, so after the save
                    // TT91 holds only SERVER_NAME.
                    Type(w.dw_1, 1, "item", "SERVER_NAME");
                    Type(w.dw_1, 1, "value", "srv1");
                    Assert.True(w.ue_save());
                }
                Assert.Equal("SERVER_NAME=srv1", Get("select group_concat(item,'=',value) from posetup where posid='TT91'"));
                // Lists the registers that share TT9S. The shared window below spreads its
                // settings to these.
                List<g.xdic> lt_store = Program.zg.GetSQLJSon("select posid from poslist where serverid='TT9S'") as List<g.xdic>;
                // "public" with a source of TT91 loads TT91's settings and saves them to every
                // register in poslist.
                using (w_pos_config w = Shown(new w_pos_config { posid = "public", sourceid = "TT91", poslist = lt_store }))
                {
                    Assert.Equal("srv1", w.dw_1.GetItemString(1, "value"));
                    Assert.True(w.ue_save());
                }
                // TT92 keeps its own KEEP setting and gains SERVER_NAME. Its list is ordered by
                // item, so the text comes out in a fixed order.
                Assert.Equal("KEEP=2,SERVER_NAME=srv1", Get("select group_concat(item,'=',value order by item) from posetup where posid='TT92'"));
            }
            finally { Program.zg.ExecuteSQLTransaction(CleanPos); }
        }

        [Fact]
        public void KeymapTableIsSavedWithTheKeysNameAndReadBack()
        {
            Program.zg.ExecuteSQLTransaction(CleanPos);
            try
            {
                // The window takes the register and company it maps keys for from its Tag.
                using (w_keymap_table w = Shown(new w_keymap_table { Tag = new g.xdic("posid", "TT91", "corpid", "100001") }))
                {
                    int li_row = w.dw_1.FindRow("code='F02'", 1, w.dw_1.RowCount);
                    w.dw_1.ScrollToRow(li_row);
                    w.dw_1.SetColumn("keycode");
                    // 113 is the Windows Forms key code of F2, and setting it fills in the key's
                    // name as the next check shows.
                    w.dw_1.SetText("113");
                    Assert.Equal("F2", w.dw_1.GetItemString(li_row, "keytag"));
                    ((Button)w.Controls.Find("cmbEnter", true)[0]).PerformClick();
                }
                Assert.Equal("113 F2", Get("select concat(keycode,' ',keytag) from keymap where posid='TT91' and code='F02'"));
                // The Enter row (code 13) is also saved, though the test never typed it.
                Assert.Equal("13 Enter", Get("select concat(keycode,' ',keytag) from keymap where posid='TT91' and code='13'"));
                // A new window reads the saved map back, so the key code comes from the database
                // and not from the closed window.
                using (w_keymap_table w = Shown(new w_keymap_table { Tag = new g.xdic("posid", "TT91", "corpid", "100001") }))
                    Assert.Equal(113m, w.dw_1.GetItemDecimal(w.dw_1.FindRow("code='F02'", 1, w.dw_1.RowCount), "keycode"));
            }
            finally { Program.zg.ExecuteSQLTransaction(CleanPos); }
        }

        [Fact]
        public void KeymapKeyClearedFromTheMenuIsSavedByEnter()
        {
            // The key map starts with F2 already set on F02, so there is a key for the menu to
            // clear.
            Program.zg.ExecuteSQLTransaction(CleanPos + "insert into keymap(corpid,posid,code,keycode,keytag,type) values('100001','TT91','F02',113,'F2','Function');");
            try
            {
                using (w_keymap_table w = Shown(new w_keymap_table { Tag = new g.xdic("posid", "TT91", "corpid", "100001") }))
                {
                    int li_row = w.dw_1.FindRow("code='F02'", 1, w.dw_1.RowCount);
                    Assert.Equal(113m, w.dw_1.GetItemDecimal(li_row, "keycode"));
                    ClickCell(w.dw_1, li_row, "keytag");
                    // Choosing 清除 from the right-click menu on the selected key cell empties it.
                    // Pressing Enter then saves the empty key.
                    RightClick(w.dw_1, "清除");
                    ((Button)w.Controls.Find("cmbEnter", true)[0]).PerformClick();
                }
                // Counts the F02 rows that still hold a key code. None is left.
                Assert.Equal("0", Get("select count(*) from keymap where posid='TT91' and code='F02' and keycode is not null"));
            }
            finally { Program.zg.ExecuteSQLTransaction(CleanPos); }
        }

        [Fact]
        public void KeymapChooserGivesTheFreeKeyDoubleClicked()
        {
            Program.zg.ExecuteSQLTransaction(CleanPos);
            try
            {
                decimal ldc_code = 0;
                string ls_tag = string.Empty;
                using (w_keymap_table w = Shown(new w_keymap_table { Tag = new g.xdic("posid", "TT91", "corpid", "100001") }))
                {
                    int li_row = w.dw_1.FindRow("code='F02'", 1, w.dw_1.RowCount);
                    // The handler runs when the chooser opens. It reads its last key and
                    // double-clicks that key, and that picks it.
                    WithDialog<w_keymap_choose>(d =>
                    {
                        ldc_code = d.dw_1.GetItemDecimal(d.dw_1.RowCount, "asc_code");
                        ls_tag = d.dw_1.GetItemString(d.dw_1.RowCount, "key_tag");
                        WindowSlipsTests.DoubleClick(d.dw_1, d.dw_1.RowCount, "key_tag");
                    }, () => WindowSlipsTests.DoubleClick(w.dw_1, li_row, "keycode"));
                    // The key's name is passed as the message, so a failure shows which key the
                    // chooser gave.
                    Assert.True(ldc_code > 0, ls_tag);
                    Assert.Equal(ldc_code + " " + ls_tag, w.dw_1.GetItemDecimal(li_row, "keycode") + " " + w.dw_1.GetItemString(li_row, "keytag"));
                    ((Button)w.Controls.Find("cmbEnter", true)[0]).PerformClick();
                }
                Assert.Equal(ldc_code + " " + ls_tag, Get("select concat(keycode,' ',keytag) from keymap where posid='TT91' and code='F02'"));
            }
            finally { Program.zg.ExecuteSQLTransaction(CleanPos); }
        }

        [Fact]
        public void KeyBoardGivesAPressedKeyToOneFunctionAndSavesIt()
        {
            Program.zg.ExecuteSQLTransaction(CleanPos);
            try
            {
                using (w_keymap w = Shown(new w_keymap { CorpID = "100001", PosID = "TT91" }))
                {
                    // Binds F8 to the pay button F04.
                    KeyButton kb_pay = w.Buttons.First(kb => kb.Code == "F04");
                    kb_pay.SetKey(Keys.F8);
                    // Offering F8 to F05 returns F04, the button that already holds it. Offering
                    // F8 to F04 itself returns null, so there is no clash.
                    Assert.Same(kb_pay, w.ValidateKeyCode(w.Buttons.First(kb => kb.Code == "F05"), Keys.F8));
                    Assert.Null(w.ValidateKeyCode(kb_pay, Keys.F8));
                    Assert.True(w.ue_save());
                }
                // 119 is the Windows Forms key code of F8. F04's row also records ue_pay as the
                // program it runs.
                Assert.Equal("119 F8", Get("select concat(keycode,' ',keytag) from keymap where posid='TT91' and code='F04'"));
                Assert.Equal("ue_pay", Get("select program from keymap where posid='TT91' and code='F04'"));
                Assert.Equal("8", Get("select count(*) from keymap where posid='TT91'"));
                // Reading back, F04's button carries F8 again.
                using (w_keymap w = Shown(new w_keymap { CorpID = "100001", PosID = "TT91" }))
                    Assert.Equal(Keys.F8, w.Buttons.First(kb => kb.Code == "F04").KeyCode);
            }
            finally { Program.zg.ExecuteSQLTransaction(CleanPos); }
        }
            [Fact]
        public void CounterTestReceiptIsPrintedOnItsCloudPrinterAndAnUnknownModelIsRefused()
        {
            // A local server listens at the printer address in the start settings and records each
            // job it gets by printer serial number.
            using (var server = new CloudPrinterStub.CloudPrinterServer(StartSettings().GetString("CloudPrinter", "n_device_printer_xhyun") + "/", "YOUR_APP_ID", "YOUR_APP_SECRET"))
            using (w_bill_zgset w = Shown(new w_bill_zgset()))
            {
                Assert.True(w.ue_addtive());
                Type(w.dw_1, 1, "type", "芯烨XP-320B");
                Type(w.dw_1, 1, "spfw", "TT-SN1");
                // The test-print action is picked by the button's Text.
                w.RightMenuClicked(new Button { Text = "测试打印" }, EventArgs.Empty);
                // The first job for serial TT-SN1 must contain the quoted page title.
                Assert.Contains("\"打印测试页3\"", server.Jobs("TT-SN1")[0]);
                Type(w.dw_1, 1, "type", "其他打印机");
                Type(w.dw_1, 1, "spfw", "TT-SN2");
                w.RightMenuClicked(new Button { Text = "测试打印" }, EventArgs.Empty);
                // For the other model no job reaches the server, and Jobs returns null for that
                // serial number.
                Assert.Null(server.Jobs("TT-SN2"));
            }
        }
        [Fact]
        public void CashierRightsBillGivesEachCashierItsTillFunctionsWhenApproved()
        {
            string ls_id = string.Empty;
            try
            {
                using (w_bill_receiver_pur w = Open<w_bill_receiver_pur>("APP_100106"))
                {
                    Assert.True(w.ue_addtive());
                    ls_id = w.is_billid;
                    // Imports one line granting TT1 the till functions F04 and F05. The line
                    // carries a new kd key and a tick value.
                    w.dw_2.ImportJson(new g.xdic("corpid", "100001", "id", ls_id, "code", "TT1", "name", "收银员一", "provider_list", "F04,F05", "kd", Guid.NewGuid().ToString(), "tick", 100));
                    Assert.True(w.ue_save());
                    Assert.True(w.ue_verify());
                }
                // Approval writes the granted functions into TT1's rights row.
                Assert.Equal("F04,F05", Get("select pur_grade from receiver_pur where code='TT1'"));
                using (w_bill_receiver_pur w = Reopened<w_bill_receiver_pur>("APP_100106", ls_id))
                    Assert.Equal("F04,F05", w.dw_2.GetItemString(1, "provider_list"));
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from receiver_pur where code='TT1'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';"); }
        }

        [Fact]
        public void CashierDateBillMovesThePulledSalesToItsDayAndBackWhenTakenBack()
        {
            string ls_id = string.Empty;
            // One sale at 23:50 on the day before the test day. Its kd lets the test find it again
            // after it is moved.
            Assert.True(Program.zg.ExecuteSQL("insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell,kd) values('2026-05-05 23:50:00','TT01','TT1','0009','单品销售','000101','',1,8,'TT-KD-9')"));
            try
            {
                using (w_bill_selldate w = Open<w_bill_selldate>("APP_100223"))
                {
                    Assert.True(w.ue_addtive());
                    ls_id = w.is_billid;
                    Type(w.dw_1, 1, "organ", "0001");
                    Type(w.dw_1, 1, "startdate", "2026-05-05");
                    // The range ends at the last second of that day, so the 23:50 sale falls
                    // inside it.
                    Type(w.dw_1, 1, "enddate", "2026-05-05 23:59:59");
                    Type(w.dw_1, 1, "busdate", Day.ToString("yyyy-MM-dd"));
                    DataGridView grid = w.dw_1.Controls.OfType<DataGridView>().Single();
                    // Calls the grid's protected cell-click method by reflection, as if the
                    // pull-sales button column of the first row had been clicked.
                    typeof(DataGridView).GetMethod("OnCellContentClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["b_getsell"].Index, 0) }); // 提取销售
                    // The pulled sale is found in the first line of the detail list by its key.
                    Assert.Equal(1, w.dw_2.FindRow("acckd='TT-KD-9'", 1, w.dw_2.RowCount));
                    Assert.True(w.ue_save());
                    Assert.True(w.ue_verify());
                    // Approval moves the sale to the business date typed and keeps its time of
                    // 23:50.
                    Assert.Equal("2026-05-06 23:50:00", Get("select date_format(selldate,'%Y-%m-%d %H:%i:%s') from sell_waste_day where kd='TT-KD-9'"));
                    Assert.True(w.ue_cancel());
                }
                // Taking the approval back returns the sale to its original day.
                Assert.Equal("2026-05-05", Get("select date_format(selldate,'%Y-%m-%d') from sell_waste_day where kd='TT-KD-9'"));
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from shopsell_chi where id='" + ls_id + "'; delete from shopsell_fath where id='" + ls_id + "';"); }
        }

        [Fact]
        public void CounterTakesLinesOfTheDiscountKindChosen()
        {
            string ls_id = string.Empty;
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from commodity where code like 'TT9Q%'; insert into commodity(code,name,nature,price,state) values('TT9Q1','专柜商品一','单品',5,'正常'),('TT9Q2','专柜商品二','单品',6,'正常');"), Program.zg.ErrorMessage);
            try
            {
                using (w_bill_zgset w = Open<w_bill_zgset>("APP_100111"))
                {
                    Assert.True(w.ue_addtive());
                    ls_id = w.is_billid;
                    // The discount kind typed in the header is copied to each line as its state.
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "商品");
                    Type(w.dw_2, 1, "code", "TT9Q1");
                    NextLine(w.dw_2);
                    Type(w.dw_2, 2, "code", "TT9Q2");
                    Assert.True(w.ue_save());
                }
                // Both lines were saved with the kind typed in the header.
                Assert.Equal("TT9Q1:商品,TT9Q2:商品", Get("select group_concat(concat(code,':',state) order by code) from adjust_chi where id='" + ls_id + "'"));
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from commodity where code like 'TT9Q%'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';"); }
        }

        [Fact]
        public void CounterIsApprovedShowsItsMiniProgramCodeAndIsTakenBack()
        {
            string ls_host = StartSettings().GetString("ServerInfo", "IotHost"), ls_id = "TT9ZG01";
            try
            {
                // A local server answers on the configured host for the duration of the test. The
                // window is opened on the bill that the SQL given here inserts.
                using (new VendorApiStub.VendorApiServer(ls_host + "/"))
                using (w_bill_zgset w = Open<w_bill_zgset>("APP_100111", ls_id, "insert into adjust_fath(id,corpid,organ_code,bill_type,provider,type,spfw,operator) values('TT9ZG01','100001','0001','卖场档口设置','供应商','芯烨XP-320B','TT-SN1','admin'); insert into adjust_chi(id,code,corpid,state) values('TT9ZG01','P001','100001','供应商');"))
                {
                    Assert.True(w.ue_verify());
                    // The approver recorded is the logged-in admin's name.
                    Assert.Equal("系统管理员", Get("select verifier from adjust_fath where id='TT9ZG01'"));
                    // The picture is kept in the program's temp folder; the next run fetches it again.
                    byte[] png = System.IO.File.ReadAllBytes(w.dw_4.GetItemString(1, "localfile"));
                    System.IO.File.Delete(w.dw_4.GetItemString(1, "localfile"));
                    // Builds a big-endian integer from the first four bytes and compares it with
                    // the constant.
                    Assert.Equal(0x89504E47u, (uint)(png[0] << 24 | png[1] << 16 | png[2] << 8 | png[3]));
                    Assert.True(w.ue_cancel());
                    Assert.Equal(string.Empty, Get("select verifier from adjust_fath where id='TT9ZG01'"));
                }
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='TT9ZG01'; delete from adjust_fath where id='TT9ZG01';"); }
        }

            /// <summary>
            /// Removes the client TT9C01's bills and lines, the TT90 goods and their sales data,
            /// both clients' prices and the client itself.
            /// </summary>
            const string CleanSell = "delete from sell_chi where id in (select id from sell_fath where client='TT9C01'); delete from sell_fath where client='TT9C01'; delete from sell_data where code like 'TT90%'; delete from commodity where code like 'TT90%'; delete from client_comm where client in ('TT9C01','TT9C'); delete from batch_client where code='TT9C01';";

        [Fact]
        public void WholesaleBillTakesTheClientsPriceIsSavedVerifiedIntoTheSalesAndCancelled()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(CleanSell + @"insert into commodity(code,name,main_barcode,nature,price,costprice,batchprice,unit) values('TT9001','批发饮料','6900000099011','单品',10,6,8,'瓶'),('TT9002','批发饼干','6900000099028','单品',5,3,0,'包');
                insert into batch_client(code,name) values('TT9C01','批发客户'); insert into client_comm(client,organ,code,price) values('TT9C01','0001','TT9001',7.5);"), Program.zg.ErrorMessage);
            try
            {
                using (w_bill_clientsell w = Shown(new w_bill_clientsell()))
                {
                    Assert.True(w.ue_addtive());
                    string ls_id = w.is_billid;
                    // The bill number starts with the prefix checked here.
                    Assert.StartsWith("01PW", ls_id);
                    Type(w.dw_1, 1, "client", "TT9C01");
                    // Typing the barcode replaces it with the goods code and fills in the client's
                    // price of 7.5.
                    Type(w.dw_2, 1, "code", "6900000099011");
                    Assert.Equal("TT9001", w.dw_2.GetItemString(1, "code"));
                    Assert.Equal(7.5m, w.dw_2.GetItemDecimal(1, "batch_price"));
                    Type(w.dw_2, 1, "amount", "4");
                    // 4 at 7.5 is 30.
                    Assert.Equal(30m, w.dw_2.GetItemDecimal(1, "sum_sell"));
                    // Without a client price the main wholesale price is taken, without that the retail price.
                    NextLine(w.dw_2);
                    Type(w.dw_2, 2, "code", "TT9002");
                    // TT9002 has no client price and a wholesale price of 0, so the retail price
                    // of 5 is used.
                    Assert.Equal(5m, w.dw_2.GetItemDecimal(2, "batch_price"));
                    Type(w.dw_2, 2, "amount", "2");
                    Assert.True(w.ue_save());
                    // 30 plus 2 at 5 is 40.
                    Assert.Equal("40.00", Get("select sum(sum_sell) from sell_chi where id='" + ls_id + "'"));

                    Assert.True(w.ue_verify());
                    Assert.True(w.ib_verify);
                    // Approval wrote 4 units and 30 into today's sales data.
                    Assert.Equal("4.000 30.00", Get("select concat(amount,' ',sellmoney) from sell_data where organ='0001' and code='TT9001' and busdate=curdate()"));
                    // A bill that is already approved cannot be approved again.
                    Assert.False(w.ue_verify());
                    using (w_bill_clientsell w2 = Shown(new w_bill_clientsell()))
                    {
                        // A second window loads the same bill as approved, with both lines and the
                        // client's price.
                        Assert.True(w2.ue_query(new g.xdic("id", ls_id), null, true));
                        Assert.True(w2.ib_verify);
                        Assert.Equal(2, w2.dw_2.RowCount);
                        Assert.Equal(7.5m, w2.dw_2.GetItemDecimal(w2.dw_2.FindRow("code='TT9001'", 1, 2), "batch_price"));
                    }
                    Assert.True(w.ue_cancel());
                    // Taking the approval back brings today's sales of TT9001 down to 0 and clears
                    // the approver.
                    Assert.Equal("0.000", Get("select amount from sell_data where code='TT9001' and busdate=curdate()"));
                    Assert.Equal(string.Empty, Get("select verifier from sell_fath where id='" + ls_id + "'"));
                }
            }
            finally { Program.zg.ExecuteSQLTransaction(CleanSell); }
        }

        [Fact]
        public void WholesaleLineKeepsTheCustomersOwnPriceWhenTheGoodsIsTypedAgainOnAnotherLine()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(CleanSell + @"insert into commodity(code,name,main_barcode,nature,price,costprice,batchprice,unit) values('TT9001','批发饮料','6900000099011','单品',10,6,8,'瓶');
                insert into batch_client(code,name) values('TT9C01','批发客户'); insert into client_comm(client,organ,code,price) values('TT9C01','0001','TT9001',7.5),('TT9C','0001','TT9001',9);"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    // Opens the bill as a sheet inside the program's main frame and returns its
                    // toolbar items, so new, delete and save are clicked like a user would.
                    w_bill_clientsell w = Sheet<w_bill_clientsell>(frame, "批发销售单", out ToolStripItemCollection bar);
                    bar["m_new"].PerformClick();
                    Type(w.dw_1, 1, "client", "TT9C01");
                    Type(w.dw_2, 1, "code", "TT9001");
                    Type(w.dw_2, 1, "amount", "4");
                    // The goods typed again by mistake on the next line, and that line deleted: the first line keeps
                    // the customer's own price, not the price of its parent customer TT9C.
                    NextLine(w.dw_2);
                    Type(w.dw_2, 2, "code", "TT9001");
                    ClickInto(w.dw_2, 2, "code");
                    bar["m_delete"].PerformClick();
                    bar["m_save"].PerformClick();
                    // The remaining line kept 7.5, TT9C01's own price, and not TT9C's 9, so its
                    // total is 4 at 7.5, which is 30.
                    Assert.Equal("7.50 30.00", Get("select concat(batch_price,' ',sum_sell) from sell_chi where id='" + w.is_billid + "'"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(CleanSell); }
        }
            [Fact]
        public void SupportAndServicePagesOpenOnTheHostsTheSettingsName()
        {
            // The hash is taken over the company id followed by the organ code.
            string ls_hash = Jalmevik.Helper.hash("1000010001");
            using (w_support w = Shown(new w_support()))
            {
                // The page address is built from the portal host, the company, the organ, the
                // logged-in user's code and that hash.
                Assert.Equal(Jalmevik.ServerInfo.PortalHost + "/go/workorder?corpid=100001&organ=0001&op_code=" + Program.UserInfo.GetString("code") + "&hash=" + ls_hash, w.Browser.Text);
                Assert.NotNull(w.tbar1.Items["m_close"]);
            }
            // The payment service page uses the service host, the same hash and the app name.
            using (w_shopex_pay w = Shown(new w_shopex_pay()))
                Assert.Equal(Jalmevik.ServerInfo.ServiceHost + "/v4/service/shopex.html?corpid=100001&organ=0001&appname=Maxmis&hash=" + ls_hash, w.Browser.Text);
        }
    }
}
