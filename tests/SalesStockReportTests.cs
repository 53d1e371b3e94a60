// Sales, stock, receiving and transfer reports behind the licence check: each opened from its menu row and queried on rows the test puts in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, and the sales, stock, ledger and bill rows of department T92D.</summary>
    public class SalesStockReportFixture : IDisposable
    {
        /// <summary>
        /// Checks the sales, stock, receiving and transfer reports, and a few bills, against rows
        /// that the fixture puts in for department T92D. The fixture signs in and inserts three
        /// goods of supplier T921, till lines, sell_data for 2001-03-01 and 03-02, stock, account
        /// ledger rows from 03-01 to 04-11, and four bills, one of them unapproved. Every test
        /// opens a window by its menu id, picks a mode through radio_CheckedChanged, queries with
        /// ue_query or QueryInDialog, and reads dw_report by column. Rows added inside a test
        /// either fall under Clean's T92 patterns or are removed or reset by the test itself,
        /// because the fixture's rows are shared by the whole class.
        /// </summary>
        const string Clean = @"delete from commodity where code like 'T92%'; delete from sys_depart where code='T92D'; delete from sell_data where depart='T92D';
            delete from cur_stock where depart='T92D'; delete from account where depart='T92D'; delete from billdata_chi where id like 'T92%'; delete from billdata_fath where id like 'T92%';
            delete from sell_waste_all where depart='T92D'; delete from sell_data where organ like 'T92%'; delete from commodity_abc where depart='T92D'; delete from plan_fath where id in (select id from plan_chi where code='T92D'); delete from plan_chi where code='T92D'; delete from commodity_data where depart like 'T92%';";

        public SalesStockReportFixture()
        {
            // Brings Program up with the super user signed in before any rows go in.
            SignIn();
            // The till rows give three receipts: T920001 for 10, T920002 for 4 (plus a separate
            // cash line of 4), and T920003 for 24. sell_data holds 14 of sales on 03-01 and 28 on
            // 03-02. T9201 has 0 in stock, T9202 has 5 and T9203 has -2, and T92DB02 has no
            // verifier.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','T92D','测试柜组','0001','0001','S2');
                insert into sell_waste_all(selldate,posid,receid,receipt,type,payment,depart,code,amount,sum_sell) values('2001-03-01 09:10','T92P','T92R','T920001','单品销售','','T92D','T9201',2,10),
                  ('2001-03-01 10:30','T92P','T92R','T920002','单品销售','','T92D','T9202',1,4),('2001-03-01 10:31','T92P','T92R','T920002','现金','','T92D','',0,4),('2001-03-02 11:00','T92P','T92R','T920003','单品销售','','T92D','T9203',3,24);
                insert into commodity(code,name,sort,spec,unit,provider,price,costprice) values('T9201','测试牛奶','01','250ml','盒','T921',5,3),('T9202','测试面包','01','100g','个','T921',4,2),('T9203','测试饼干','02','200g','包','T921',8,5);
                insert into sell_data(organ,depart,busdate,code,amount,sellmoney,costprice) values('0001','T92D','2001-03-01','T9201',2,10,3),('0001','T92D','2001-03-01','T9202',1,4,2),('0001','T92D','2001-03-02','T9201',4,20,3),('0001','T92D','2001-03-02','T9203',1,8,5);
                insert into cur_stock(organ,depart,code,amount,sum_cost) values('0001','T92D','T9201',0,0),('0001','T92D','T9202',5,10),('0001','T92D','T9203',-2,-10);
                insert into account(busdate,organ,depart,resume,billid,code,amount,sum_cost,sum_price) values('2001-03-01','0001','T92D','进货','T92YS01','T9201',10,30,50),('2001-03-02','0001','T92D','退货','T92TH01','T9201',-2,-6,-10),
                  ('2001-03-02','0001','T92D','销售','T92XS01','T9201',4,12,20),('2001-04-10','0001','T92D','销售','T92XS02','T9202',1,2,4),('2001-04-11','0001','T92D','销售退货','T92XT01','T9202',-1,-2,-4),('2001-03-02','0001','T92D','内部调入','T92DB01','T9202',6,12,24),('2001-03-05','0001','T92D','进货','T92YS02','T9202',3,6,12);
                insert into billdata_fath(id,bill_type,busdate,organ,export,import,operator,verifier) values('T92DB01','商品调拨单','2001-03-02','0001','000101','T92D','admin','admin'),('T92PS01','商品配送单','2001-03-02','0001','000101','T92D','admin','admin'),('T92DB02','商品调拨单','2001-03-02','0001','000101','T92D','admin',null),('T92BY01','商品报溢单','2001-02-20','0001','','T92D','admin','admin');
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values('T92DB01',1,'T9202',6,12,24),('T92PS01',1,'T9201',3,9,15),('T92DB02',1,'T9203',1,5,8),('T92BY01',1,'T9201',5,15,25);"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// As a class fixture, this runs once after the last test of SalesStockReportTests.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// Every test shares one SalesStockReportFixture. The Program collection keeps these tests from
    /// running in parallel with the other classes in that collection.
    /// </summary>
    [Collection("Program")]
    public class SalesStockReportTests : IClassFixture<SalesStockReportFixture>
    {
        /// <summary>
        /// The fixture's two sale days and the date of its overflow bill T92BY01.
        /// </summary>
        static readonly DateTime Day1 = new DateTime(2001, 3, 1), Day2 = new DateTime(2001, 3, 2), Feb20 = new DateTime(2001, 2, 20);

        /// <summary>
        /// A checked radio button carrying the mode in both Text and Tag. It is handed to
        /// radio_CheckedChanged in place of clicking one of the window's own buttons.
        /// </summary>
        static RadioButton Radio(string as_text) => new RadioButton { Text = as_text, Tag = as_text, Checked = true };

        /// <summary>
        /// Returns the column's values in row order, from 1 to RowCount, so the assertions also
        /// check how the report sorts its rows.
        /// </summary>
        static List<string> Column(n_dwobject dw, string as_column)
        {
            List<string> list = new List<string>();
            for (int i = 1; i <= dw.RowCount; i++) list.Add(dw.GetItemString(i, as_column));
            return list;
        }

        [Fact]
        public void SalesByDayGiveOneRowPerDayAndDepartmentAndTheSummaryOnePerDepartment()
        {
            w_repo_sellday w = Open<w_repo_sellday>("APP_021401");
            // Department mode gives one row for each day and department.
            w.radio_CheckedChanged(Radio("部门"), EventArgs.Empty);
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", Day2, "depart", "T92D"), null, true));
            Assert.Equal(2, w.dw_report.RowCount);
            Assert.Equal(new[] { "T92D", "T92D" }, Column(w.dw_report, "nd"));
            Assert.Equal("测试柜组", w.dw_report.GetItemString(1, "name"));
            // Day 1 is 10 of T9201 plus 4 of T9202, which is 14.
            Assert.Equal(14m, w.dw_report.GetItemDecimal(1, "sellmoney"));
            // Day 2 is 20 of T9201 plus 8 of T9203, which is 28.
            Assert.Equal(28m, w.dw_report.GetItemDecimal(2, "sellmoney"));
            // Day 2's cost is 4 x 3 + 1 x 5 = 17, which leaves 11 of profit.
            Assert.Equal(28m - 17m, w.dw_report.GetItemDecimal(2, "profit"));

            w.radio_CheckedChanged(Radio("汇总"), EventArgs.Empty);
            // In summary mode, day 1 alone gives one row for T92D with the same 14.
            Assert.True(QueryInDialog(w, new xdic("startdate", Day1, "enddate", Day1, "depart", "T92D")));
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal(14m, w.dw_report.GetItemDecimal(1, "sellmoney"));
        }

        [Fact]
        public void SalesByDayLabelsTheComparisonPeriodOfTheCompareType()
        {
            w_repo_sellday w = Open<w_repo_sellday>("APP_021401");
            Assert.True(w.ue_query(new xdic("startdate", Day2, "enddate", Day2, "depart", "T92D", "comptype", "周同比"), null, true));
            // 周同比 moves the single day 2001-03-02 back seven days, to 2001-02-23 at both ends.
            Assert.Equal("对比日期:2001-02-23 -- 2001-02-23", w.dw_report.Describe("t_db.text"));
            Assert.True(w.ue_query(new xdic("startdate", Day2, "enddate", Day2, "depart", "T92D", "comptype", "年同比", "db_start", new DateTime(2000, 5, 1)), null, true));
            // With 年同比 and db_start given, the label starts at db_start and ends one year before
            // the end date, at 2000-03-02.
            Assert.Equal("对比日期:2000-05-01 -- 2000-03-02", w.dw_report.Describe("t_db.text"));
        }

        [Fact]
        public void SellerResultsLabelTheComparisonPeriodOfTheCompareType()
        {
            w_repo_seller w = Open<w_repo_seller>("APP_021428");
            // Adds a header text named t_db to dw_report so that Describe can read the label the
            // query sets.
            w.dw_report.Modify("create text(band=header name=t_db text='')"); // the comparison-date label
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", Day2, "depart", "T92D", "comptype", "周同比"), null, true));
            // Both ends of 03-01 to 03-02 move back seven days.
            Assert.Equal("对比日期:2001-02-22 -- 2001-02-23", w.dw_report.Describe("t_db.text"));
        }

        [Fact]
        public void StoreFiguresDetailListsTheSalesOfTheDoubleClickedRowsDayAndStore()
        {
            w_repo_organ_mx w = Open<w_repo_organ_mx>("APP_021556");
            try
            {
                Assert.True(QueryInDialog(w, new xdic("startdate", Day2, "enddate", Day2, "depart", "T92D")));
                // T92XS01 is the account sale of 03-02. Its row must be among the day's figures
                // before it can be double-clicked.
                int li_row = w.dw_report.FindRow("billid='T92XS01'", 1, w.dw_report.RowCount);
                Assert.True(li_row > 0);
                string ls_detail = null;
                // Double-clicking the row's sum_price opens the detail dialog, whose text is
                // captured before the dialog is closed with OK.
                WithDialog<w_basic_showdetail>(d => { ls_detail = d.as_data; d.DialogResult = DialogResult.OK; }, () => WindowSlipsTests.DoubleClick(w.dw_report, li_row, "sum_price"));
                Assert.Contains("T92XS01", ls_detail);
                Assert.DoesNotContain("T92XS02", ls_detail); // the sale of 2001-04-10
            }
            finally { w.Close(); }
        }

        [Fact]
        public void StoreSalesByMonthNetSalesReturnsInTheirMonth()
        {
            w_repo_shopsale w = Open<w_repo_shopsale>("APP_021431");
            // The mode is passed as a plain string here, not as a radio button.
            w.radio_CheckedChanged("月份汇总", EventArgs.Empty);
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", new DateTime(2001, 4, 30), "depart", "T92D"), null, true));
            Assert.Equal(new[] { "2001-03", "2001-04" }, Column(w.dw_report, "period"));
            // March holds only T92XS01, at 20.
            Assert.Equal(20m, w.dw_report.GetItemDecimal(1, "sum_price"));
            // April's sale of 1 and its return of 1 net to zero within the same month.
            Assert.Equal(0m, w.dw_report.GetItemDecimal(2, "amount"));
        }

        [Fact]
        public void OutOfStockGoodsAreTheSoldOnesWithoutStockWhateverTheDates()
        {
            w_repo_sxsp w = Open<w_repo_sxsp>("APP_021501");
            // A start date decades after the data still lists the sold goods, so the dates do not
            // narrow this report.
            Assert.True(w.ue_query(new xdic("busdate1", new DateTime(2030, 1, 1), "organ", "0001", "depart", "T92D"), null, true));
            // T9201 (stock 0) and T9203 (stock -2) have been sold and have no stock. T9202, with 5
            // in stock, is left out.
            Assert.Equal(new[] { "T9201", "T9203" }, Column(w.dw_report, "code"));
            // T9201's sales over both days: 2 + 4 = 6.
            Assert.Equal(6m, w.dw_report.GetItemDecimal(1, "sell_amount"));
            Assert.Equal(-2m, w.dw_report.GetItemDecimal(2, "stock_amount"));
        }

        [Fact]
        public void StandingGoodsSplitIntoInStockAndOutOfStockByTheChosenFilter()
        {
            w_repo_cbsp w = Open<w_repo_cbsp>("APP_021513");
            // With no filter chosen, all three stock rows of T92D are listed.
            Assert.True(w.ue_query(new xdic("organ", "0001", "depart", "T92D"), null, true));
            Assert.Equal(3, w.dw_report.RowCount);
            // No query runs between the filter changes. 缺货 keeps the two goods with stock at or
            // below zero, and 正常 keeps T9202 with its 5.
            w.radio_CheckedChanged(Radio("缺货"), EventArgs.Empty);
            Assert.Equal(new[] { "T9201", "T9203" }, Column(w.dw_report, "code"));
            w.radio_CheckedChanged(Radio("正常"), EventArgs.Empty);
            Assert.Equal(new[] { "T9202" }, Column(w.dw_report, "code"));
        }

        [Fact]
        public void ReceivingListsReceiptsAndReturnsOfThePeriodThroughItsEndDay()
        {
            w_repo_acceptmx_zj w = Open<w_repo_acceptmx_zj>("APP_021502");
            // The period 03-01 to 03-02 holds the receipt T92YS01 and the return T92TH01, which
            // falls on the end day itself. T92YS02 of 03-05 lies after the period.
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", Day2, "organ", "0001", "depart", "T92D"), null, true));
            Assert.Equal(new[] { "T92YS01", "T92TH01" }, Column(w.dw_report, "billid"));
            Assert.Equal("测试牛奶", w.dw_report.GetItemString(1, "name"));
            Assert.Equal(-2m, w.dw_report.GetItemDecimal(2, "amount"));
        }

        [Fact]
        public void TransferReportShowsVerifiedBillsOfTheChosenKind()
        {
            w_repo_movebill w = Open<w_repo_movebill>("APP_021503");
            // From 02-20 to 03-02 for ids starting with T92, only the approved transfer T92DB01
            // and the delivery T92PS01 are listed. T92DB02 has no verifier, and T92BY01 is an
            // overflow bill even though it is approved and dated 02-20.
            Assert.True(QueryInDialog(w, new xdic("busdate1", Feb20, "busdate2", Day2, "id", "T92")));
            Assert.Equal(new[] { "T92DB01", "T92PS01" }, Column(w.dw_report, "id"));
            w.radio_CheckedChanged(Radio("商品调拨单"), EventArgs.Empty);
            // Narrowed to 商品调拨单 and to goods named 面包, only T92DB01 is left, with its 6 of T9202.
            Assert.True(w.ue_query(new xdic("busdate1", Day1, "busdate2", Day2, "id", "T92", "name", "面包"), null, true));
            Assert.Equal(new[] { "T92DB01" }, Column(w.dw_report, "id"));
            Assert.Equal(6m, w.dw_report.GetItemDecimal(1, "amount"));
        }

        [Fact]
        public void StockBalanceListsEachBatchAndTheCategoryWindowSumsByCategory()
        {
            w_acc_stock w = Open<w_acc_stock>("APP_021548");
            Assert.True(w.ue_query(new xdic("organ", "0001", "depart", "T92D"), null, true));
            // One row per stock row, sorted by code.
            Assert.Equal(new[] { "T9201", "T9202", "T9203" }, Column(w.dw_report, "code"));
            // Opened from the category menu row, the same window class sums by sort. Sort 01 holds
            // T9201 (0) and T9202 (5), giving 5 across 2 goods, and sort 02 holds T9203 with a
            // cost of -10.
            w_acc_stock sort = Open<w_acc_stock>("APP_021564");
            Assert.True(sort.ue_query(new xdic("depart", "T92D"), null, true));
            Assert.Equal(new[] { "01", "02" }, Column(sort.dw_report, "sort"));
            Assert.Equal(5m, sort.dw_report.GetItemDecimal(1, "amount"));
            Assert.Equal(2m, sort.dw_report.GetItemDecimal(1, "nums"));
            Assert.Equal(-10m, sort.dw_report.GetItemDecimal(2, "sum_cost"));
        }

        [Fact]
        public void ReceivingByGoodsNetsReturnsAgainstReceipts()
        {
            w_repo_accept w = Open<w_repo_accept>("APP_021551");
            w.radio_CheckedChanged("商品汇总", EventArgs.Empty);
            // From 03-01 to 03-05 by goods: T9201 nets the receipt of 10 and the return of 2 to 8.
            // T9202 shows only its receipt of 3 on 03-05, not its internal transfer in of 6.
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", new DateTime(2001, 3, 5), "depart", "T92D"), null, true));
            Assert.Equal(new[] { "T9201", "T9202" }, Column(w.dw_report, "code"));
            Assert.Equal(8m, w.dw_report.GetItemDecimal(1, "amount"));
            Assert.Equal(3m, w.dw_report.GetItemDecimal(2, "amount"));
        }

        [Fact]
        public void TransferredGoodsGroupByDepartmentsAndNarrowToTheBillKind()
        {
            w_repo_movecomm w = Open<w_repo_movecomm>("APP_021527");
            w.radio_CheckedChanged(Radio("部门"), EventArgs.Empty);
            // Department mode into T92D from 02-20 to 03-02. T92DB01 (6, cost 12) and T92PS01 (3,
            // cost 9) give 9 and 21, while the unapproved T92DB02 and the overflow T92BY01 add
            // nothing.
            Assert.True(QueryInDialog(w, new xdic("busdate1", Feb20, "busdate2", Day2, "import", "T92D")));
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal(9m, w.dw_report.GetItemDecimal(1, "amount"));
            Assert.Equal(21m, w.dw_report.GetItemDecimal(1, "sum_cost"));
            w.radio_CheckedChanged(Radio("部门+商品"), EventArgs.Empty);
            // Department plus goods, with delivery bills only, leaves T9201 from T92PS01.
            w.radio_CheckedChanged(Radio("商品配送单"), EventArgs.Empty);
            Assert.True(w.ue_query(new xdic("busdate1", Day1, "busdate2", Day2, "import", "T92D"), null, true));
            Assert.Equal(new[] { "T9201" }, Column(w.dw_report, "code"));
        }

        [Fact]
        public void AllDocumentsFilterByKindOnTheClientAndSumPerKind()
        {
            w_repo_billall w = Open<w_repo_billall>("APP_021510");
            w.radio_CheckedChanged(Radio("调拨单"), EventArgs.Empty);
            Assert.True(w.ue_query(new xdic("busdate1", Day1, "busdate2", Day2, "id", "T92"), null, true));
            // 调拨单 lists both the transfer and the delivery bill.
            Assert.Equal(new[] { "T92DB01", "T92PS01" }, Column(w.dw_report, "id"));
            // Switching to 退货单 without a new query empties the list, because no return bill was
            // fetched.
            w.radio_CheckedChanged(Radio("退货单"), EventArgs.Empty);
            Assert.Equal(0, w.dw_report.RowCount);
            w.radio_CheckedChanged(Radio("所有票据"), EventArgs.Empty);
            w.radio_CheckedChanged(Radio("汇总"), EventArgs.Empty);
            // In summary mode over all kinds there is one row per bill type, and the delivery
            // bill's row carries its 3 of T9201.
            Assert.True(w.ue_query(new xdic("busdate1", Day1, "busdate2", Day2, "id", "T92"), null, true));
            Assert.Equal(new[] { "商品调拨单", "商品配送单" }, Column(w.dw_report, "bill_type"));
            Assert.Equal(3m, w.dw_report.GetItemDecimal(2, "amount"));
        }


        [Fact]
        public void GoodsSummaryOfSalesAddsUpEachGoodsOverDaysAndDepartments()
        {
            w_repo_sellcomm w = Open<w_repo_sellcomm>("APP_021426");
            w.radio_CheckedChanged(Radio("商品汇总"), EventArgs.Empty);
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", Day2, "depart", "T92D"), null, true));
            Assert.Equal(new[] { "T9201", "T9202", "T9203" }, Column(w.dw_report, "code"));
            // With goods summed across days and departments, depart comes back empty.
            Assert.Equal(string.Empty, w.dw_report.GetItemString(1, "depart"));
            // T9201 sold 10 + 20 = 30 at a cost of 6 x 3 = 18, which leaves 12.
            Assert.Equal(30m, w.dw_report.GetItemDecimal(1, "sellmoney"));
            Assert.Equal(12m, w.dw_report.GetItemDecimal(1, "profit"));
        }

        [Fact]
        public void SupplierStockMovementSumsThePeriodPerSupplierAndType()
        {
            w_acc_provider_jxc w = Open<w_acc_provider_jxc>("APP_021546");
            // The account rows of supplier T921 from 03-01 to 03-05 are summed by movement type,
            // and the April rows fall outside the period. sum_xs2 is the 20 of the sale T92XS01.
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", new DateTime(2001, 3, 5), "depart", "T92D"), null, true));
            Assert.Equal(new[] { "T921" }, Column(w.dw_report, "item"));
            Assert.Equal(13m, w.dw_report.GetItemDecimal(1, "sum_gj"));
            Assert.Equal(-6m, w.dw_report.GetItemDecimal(1, "sum_th1"));
            Assert.Equal(20m, w.dw_report.GetItemDecimal(1, "sum_xs2"));
            Assert.Equal(6m, w.dw_report.GetItemDecimal(1, "sum_dr"));
        }

        [Fact]
        public void DepartmentSalesGroupOnTheDepartmentAndAverageOverTheDays()
        {
            w_repo_depart_sale w = Open<w_repo_depart_sale>("APP_021448");
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", new DateTime(2001, 4, 30), "depart", "T92D"), null, true));
            Assert.Equal(new[] { "T92D" }, Column(w.dw_report, "depart"));
            // The April sale and return cancel, leaving March's 4 in quantity and 20 in money.
            Assert.Equal(4m, w.dw_report.GetItemDecimal(1, "amount"));
            Assert.Equal(20m, w.dw_report.GetItemDecimal(1, "sum_price"));
            Assert.Equal(2m, w.dw_report.GetItemDecimal(1, "nums"));
            // 03-01 to 04-30 spans 31 + 30 = 61 days, so the daily average is 20 / 61, rounded to
            // 0.328.
            Assert.Equal(Math.Round(20m / 61, 3), w.dw_report.GetItemDecimal(1, "sum_day"));
        }

        [Fact]
        public void GoodsMovementsListEachDayOrThePeriodAndRefuseMoreThanAMonth()
        {
            w_repo_commchi w = Open<w_repo_commchi>("APP_021516");
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", new DateTime(2001, 3, 5), "depart", "T92D"), null, true));
            // Day by day: T9201's receipt of 10, return of -2 and sale of 4, then T9202's transfer
            // in of 6 and receipt of 3. The April rows lie outside the period.
            Assert.Equal(new[] { "T9201", "T9201", "T9201", "T9202", "T9202" }, Column(w.dw_report, "code"));
            Assert.Equal(new[] { 10m, -2m, 4m, 6m, 3m }, Enumerable.Range(1, 5).Select(i => w.dw_report.GetItemDecimal(i, "amount")));
            w.radio_CheckedChanged("汇总", EventArgs.Empty);
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", new DateTime(2001, 3, 31), "depart", "T92D"), null, true));
            Assert.Equal(new[] { "T9201", "T9201", "T9201", "T9202", "T9202" }, Column(w.dw_report, "code"));
            // In 汇总 mode the same five rows come back covering the whole period, with no busdate.
            Assert.Null(w.dw_report.GetItemString(1, "busdate"));
            // 03-01 to 04-30 is longer than a month, so the query is refused and returns false.
            Assert.False(w.ue_query(new xdic("startdate", Day1, "enddate", new DateTime(2001, 4, 30), "depart", "T92D"), null, true));
        }

        [Fact]
        public void PurchaseSaleStockCarriesTheStockBeforeTheStartIntoTheEndStock()
        {
            w_acc_commjxc_jb w = Open<w_acc_commjxc_jb>("APP_021505");
            // The period starts on 03-02, so T9201 opens with the 10 received on 03-01.
            Assert.True(w.ue_query(new xdic("startdate", Day2, "enddate", new DateTime(2001, 3, 5), "depart", "T92D"), null, true));
            Assert.Equal(new[] { "T9201", "T9202" }, Column(w.dw_report, "code"));
            Assert.Equal(10m, w.dw_report.GetItemDecimal(1, "amount_qc"));
            // T9201 loses the return of 2 and the sale of 4 and ends at 4, with a cost of 30 - 6 -
            // 12 = 12. T9202 takes the transfer in of 6 and the receipt of 3, for 9.
            Assert.Equal(4m, w.dw_report.GetItemDecimal(1, "amount_qm"));
            Assert.Equal(12m, w.dw_report.GetItemDecimal(1, "cost_qm"));
            Assert.Equal(3m, w.dw_report.GetItemDecimal(2, "amount_jh"));
            Assert.Equal(9m, w.dw_report.GetItemDecimal(2, "amount_qm"));
        }

        [Fact]
        public void SalesByFrameNetTheSalesAndReturnsOfCommoditiesWithoutAFrameInOneRow()
        {
            w_repo_framesale w = Open<w_repo_framesale>("APP_021450");
            Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", new DateTime(2001, 4, 30), "depart", "T92D"), null, true));
            // The goods without a frame share one row, where the sales and the return net to 4 and
            // 20.
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal(4m, w.dw_report.GetItemDecimal(1, "amount"));
            Assert.Equal(20m, w.dw_report.GetItemDecimal(1, "sum_price"));
            w.radio_CheckedChanged(Radio("明细"), EventArgs.Empty);
            // Detail mode is queried through the dialog for code T9202 only.
            Assert.True(QueryInDialog(w, new xdic("startdate", Day1, "enddate", new DateTime(2001, 4, 30), "code", "T9202")));
            Assert.Equal(new[] { "T9202" }, Column(w.dw_report, "code"));
        }

        [Fact]
        public void StockLimitsListTheGoodsOfTheStoreOrDepartmentTyped()
        {
            // Adds a sale and a stock-limit period for store T92Q and department T92Y. Clean's
            // organ and depart patterns remove both.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sell_data(organ,depart,busdate,code,amount,sellmoney,costprice) values('T92Q','T92Y','2001-03-01','T9202',1,4,2);
                insert into commodity_data(organ,depart,code,startdate,enddate,amount) values('T92Q','T92Y','T9202','2001-03-01','2001-03-31',1);"), Program.zg.ErrorMessage);
            using (w_repo_stock_set w = Open<w_repo_stock_set>("APP_150117")) // 库存上下限报表
            {
                Assert.True(QueryInDialog(w, new xdic("busdate1", Day1, "busdate2", new DateTime(2001, 3, 31), "organ", "T92Q")));
                Assert.Equal(1, w.dw_report.RowCount);
                Assert.True(QueryInDialog(w, new xdic("busdate1", Day1, "busdate2", new DateTime(2001, 3, 31), "depart", "T92Y")));
                Assert.Equal(1, w.dw_report.RowCount);
                // Store alone and department alone each find the row, but store 0001 with T92Y
                // finds nothing, so a row must match both conditions.
                Assert.True(QueryInDialog(w, new xdic("busdate1", Day1, "busdate2", new DateTime(2001, 3, 31), "organ", "0001", "depart", "T92Y")));
                Assert.Equal(0, w.dw_report.RowCount);
            }
        }

        [Fact]
        public void StockLimitsShowEachGoodsOnceWithItsFiguresUnderTheirColumnsAndSaveTheLimitTyped()
        {
            // Gives T9201 and T9202 a 30-day period in March, with sold amount, cost and price.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into commodity_data(organ,depart,code,startdate,enddate,amount,sum_cost,sum_price) values('0001','T92D','T9201','2001-03-01','2001-03-30',6,18,30),('0001','T92D','T9202','2001-03-01','2001-03-30',1,2,4);"), Program.zg.ErrorMessage);
            using (w_repo_stock_set w = Open<w_repo_stock_set>("APP_150117")) // 库存上下限报表
            {
                Assert.True(QueryInDialog(w, new xdic("busdate1", Day1, "busdate2", new DateTime(2001, 3, 31), "depart", "T92D")));
                Assert.Equal(new[] { "T9201", "T9202" }, Column(w.dw_report, "code").OrderBy(c => c)); // T9201 sold on both days
                int li_row = w.dw_report.FindRow("code='T9201'", 1, w.dw_report.RowCount);
                // T9201's average daily amount is 6 / 30 = 0.20, and its profit is 30 - 18 = 12.
                Assert.Equal("0001 T92D 测试牛奶 250ml 0.20 30.00 12.00", string.Join(" ", new[] { "organ", "depart", "name", "spec" }.Select(c => w.dw_report.GetItemString(li_row, c)))
                    + string.Format(" {0:0.00} {1:0.00} {2:0.00}", w.dw_report.GetItemDecimal(li_row, "amou_ave"), w.dw_report.GetItemDecimal(li_row, "sum_price"), w.dw_report.GetItemDecimal(li_row, "sum_profit")));
                // The limit typed once is saved to both of T9201's sell_data rows, one for each
                // sale day.
                Type(w.dw_report, li_row, "max_stock", "20");
                Assert.True(w.ue_save());
            }
            Assert.Equal("20.0000,20.0000", Get("select group_concat(max_stock) from sell_data where depart='T92D' and code='T9201'"));
            // Resets the limits, because the fixture's sell_data rows are shared with later tests.
            Program.zg.ExecuteSQL("update sell_data set max_stock=0 where depart='T92D'");
        }

        [Fact]
        public void StockLimitsAskBeforeListingEveryGoodsOfTheStoreDoubleClicked()
        {
            // T9203 gets a one-day period on 03-02, so it is listed once every goods of the store
            // is retrieved.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into commodity_data(organ,depart,code,startdate,enddate,amount) values('0001','T92D','T9203','2001-03-02','2001-03-02',1);"), Program.zg.ErrorMessage);
            string ls_asked = string.Empty;
            using (w_repo_stock_set w = Open<w_repo_stock_set>("APP_150117")) // 库存上下限报表
            {
                // Reads the message box's private msgbox_text field by reflection. If the field is
                // missing, ?. gives null, Convert.ToString turns that into an empty string, and
                // the check below fails.
                WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) { ls_asked = Convert.ToString(d.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(d)); d.DialogResult = DialogResult.OK; } },
                    () => WindowSlipsTests.DoubleClick(w.dw_tree, w.dw_tree.FindRow("code='0001'", 1, w.dw_tree.RowCount), "name"));
                Assert.Equal("是否检索选定门店的所有商品?", ls_asked);
                // After OK, every goods of store 0001 is listed, including T9203.
                Assert.Contains("T9203", Column(w.dw_report, "code"));
                ls_asked = string.Empty;
                // The captured text is cleared first, so the question must come again for a click
                // followed by a double-click on the current row.
                SheetEditTests.ClickThenDoubleClick(w.dw_tree, w.dw_tree.il_CurrentRow, "name", d => { ls_asked = Convert.ToString(d.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(d)); d.DialogResult = DialogResult.OK; }); // the store listed, a click on it and a double-click
                Assert.Equal("是否检索选定门店的所有商品?", ls_asked);
            }
            // Removes the period added above, since Clean's patterns would only remove it after
            // the whole class.
            Program.zg.ExecuteSQL("delete from commodity_data where depart='T92D' and code='T9203'");
        }

        [Fact]
        public void FramePlacementListsOnlyTheCommoditiesSoldInTheDates()
        {
            w_repo_framecomm_info w = Open<w_repo_framecomm_info>("APP_021416");
            // Only day 2 and codes starting with T920 are queried, and T9201 is expected alone.
            Assert.True(w.ue_query(new xdic("startdate", Day2, "enddate", Day2, "code", "T920"), null, true));
            Assert.Equal(new[] { "T9201" }, Column(w.dw_report, "code"));
        }

        [Fact]
        public void SalesPlanIsApprovedAndItsAchievementShownAndRecountedInThePlanReport()
        {
            w_bill_plansell w = Open<w_bill_plansell>("APP_021454");
            // Starts a new plan bill.
            Assert.True(w.ue_addtive());
            Type(w.dw_1, 1, "type", "部门");
            Type(w.dw_1, 1, "startdate", Day1.ToString("yyyy-MM-dd"));
            // Typing the department code fills in the department's name.
            Type(w.dw_2, 1, "code", "T92D");
            Assert.Equal("测试柜组", w.dw_2.GetItemString(1, "name"));
            // A sale one year earlier is inserted only for the 刷新同期销售 refresh and is deleted right
            // after it. It gives the prior period's 15 and 3.
            Assert.True(Program.zg.ExecuteSQL("insert into account(busdate,organ,depart,resume,billid,code,amount,sum_cost,sum_price) values('2000-03-05','0001','T92D','销售','T92XS00','T9201',3,9,15)"));
            w.RightMenuClicked(new ToolStripMenuItem("刷新同期销售"), EventArgs.Empty);
            Assert.True(Program.zg.ExecuteSQL("delete from account where billid='T92XS00'"));
            Assert.Equal(15m, w.dw_2.GetItemDecimal(1, "sum_price"));
            Assert.Equal(3m, w.dw_2.GetItemDecimal(1, "amount"));
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Once the plan is approved, the achievement refresh counts March's sale T92XS01 of
            // 20.
            w.RightMenuClicked(new ToolStripMenuItem("刷新完成度"), EventArgs.Empty);
            Assert.Equal(20m, w.dw_2.GetItemDecimal(1, "act_sell"));
            Assert.True(w.ue_save());
            Reopened<w_bill_plansell>("APP_021454", w.is_billid);

            // act_sell is set to zero so that the report's recount can be seen.
            Assert.True(Program.zg.ExecuteSQL("update plan_chi set act_sell=0 where code='T92D'"));
            w_repo_plansell r = Open<w_repo_plansell>("APP_021419");
            Assert.True(QueryInDialog(r, new xdic("busdate1", Day2, "busdate2", Day2, "code", "T92D")));
            Assert.Equal(new[] { w.is_billid }, Column(r.dw_report, "id"));
            Type(r.dw_report, 1, "ifchoosed", "1");
            // The program writes the plan month into its SQL in the date format of its home PCs.
            CultureInfo lc_old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            // The old culture is restored in finally, so the other tests keep it.
            try { r.RightMenuClicked(new Button { Tag = "重算达成金额" }, EventArgs.Empty); }
            finally { Thread.CurrentThread.CurrentCulture = lc_old; }
            Assert.Equal(20m, r.dw_report.GetItemDecimal(1, "act_sell"));
            // The margin of the achieved 20 is 20 minus its cost of 12, which is 8.
            Assert.Equal(8m, r.dw_report.GetItemDecimal(1, "act_ml"));

            // Once the plan's state is set to 1, the approved plan can no longer be cancelled.
            Assert.True(Program.zg.ExecuteSQL("update plan_chi set state=1 where code='T92D'"));
            Assert.False(w.ue_cancel());
        }

        [Fact]
        public void SpendingLevelsCountTheTicketsInTheGradesOfTheQueryWindow()
        {
            w_repo_kdjgrade w = Open<w_repo_kdjgrade>("APP_021453");
            w.radio_CheckedChanged("汇总", EventArgs.Empty);
            // The bounds 5,10,20,30,40 place T920002 (4) in the open lowest band, T920001 (10) in
            // 10-20 and T920003 (24) in 20-30.
            Assert.True(QueryInDialog(w, new xdic("startdate", Day1, "enddate", Day2, "depart", "T92D", "grade", "5,10,20,30,40")));
            Assert.Equal(new[] { "-99999-5", "10-20", "20-30" }, Column(w.dw_report, "grade"));
            Assert.Equal(4m, w.dw_report.GetItemDecimal(1, "sum_sell"));
            Assert.Equal(24m, w.dw_report.GetItemDecimal(3, "kdj"));
            // Grades given as only the two bounds 10,20 make the dialog query fail.
            Assert.False(QueryInDialog(w, new xdic("startdate", Day1, "enddate", Day2, "depart", "T92D", "grade", "10,20")));
        }

        [Fact]
        public void CategoryAnalysisAndOverallSalesTakeTheConditionsOfTheQueryWindow()
        {
            w_repo_departfx w = Open<w_repo_departfx>("APP_021415");
            Assert.True(QueryInDialog(w, new xdic("startdate", Day1, "enddate", Day1, "depart", "T92D")));
            Assert.Equal(new[] { "01" }, Column(w.dw_report, "sort"));
            // Both goods sold on 03-01 are in sort 01, so 10 + 4 = 14.
            Assert.Equal(14m, w.dw_report.GetItemDecimal(1, "sum_price"));

            // Sales for store T92O: the 03-01 row falls inside the period and the 03-03 row
            // outside it.
            Assert.True(Program.zg.ExecuteSQL("insert into sell_data(organ,depart,busdate,code,amount,sellmoney,costprice) values('T92O','T92X','2001-03-01','T9201',2,10,3),('T92O','T92X','2001-03-03','T9202',1,4,2)"));
            w_repo_sellall all = Open<w_repo_sellall>("APP_021425");
            Assert.True(QueryInDialog(all, new xdic("startdate", Day1, "enddate", Day2, "organ", "T92O")));
            Assert.Equal(new[] { "T92O" }, Column(all.dw_report, "organ"));
            // The profit of the 03-01 row is 10 - 2 x 3 = 4.
            Assert.Equal(4m, all.dw_report.GetItemDecimal(1, "profit"));
        }

        [Fact]
        public void AbcTreeTotalsZeroWhenNoGoodsAreClassified()
        {
            w_repo_abc w = Open<w_repo_abc>("APP_021407");
            Assert.True(w.ue_query(new xdic("depart", "T92D"), null, true));
            // The tree's top row has code '%'. With no commodity_abc rows for T92D, its total is
            // 0.
            int li_row = w.dw_tree.FindRow("code='%'", 1, w.dw_tree.RowCount);
            Assert.Equal(0m, w.dw_tree.GetItemDecimal(li_row, "sum_price"));
        }

        [Fact]
        public void OldSalesStatisticsOpensOnTheGoodsSummaryAndNetsReturns()
        {
            w_acc_sell_backup w = Open<w_acc_sell_backup>("APP_021443");
            Assert.True(QueryInDialog(w, new xdic("busdate1", Day1, "busdate2", new DateTime(2001, 4, 30), "depart", "T92D")));
            Assert.Equal(new[] { "T9201", "T9202" }, Column(w.dw_report, "code"));
            Assert.Equal(20m, w.dw_report.GetItemDecimal(1, "sum_price"));
            // T9202's April sale and return net to 0.
            Assert.Equal(0m, w.dw_report.GetItemDecimal(2, "sum_price"));
        }

        [Fact]
        public void SalesStatisticsTakeTheLastOfThePickedDaysToo()
        {
            // Both sales statistics windows are run with days 2 and 10 picked. T9202 must count
            // the 4 from its 04-10 sale, the last of the picked days.
            foreach (w_basic_zgreport w in new w_basic_zgreport[] { Open<w_acc_sale>("APP_021444"), Open<w_acc_sell_backup>("APP_021443") })
            {
                Assert.True(w.ue_query(new xdic("startdate", Day1, "enddate", new DateTime(2001, 4, 30), "depart", "T92D", "moredate", "日期:2,10"), null, true));
                Assert.Equal(4m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("code='T9202'", 1, w.dw_report.RowCount), "sum_price"));
            }
        }

        [Fact]
        public void StoreSideSalesSummaryGroupsByTheChosenModeForTheSignedInCompany()
        {
            w_shop_acc_sale w = Open<w_shop_acc_sale>("APP_021460");
            w.radio_CheckedChanged("商品汇总", EventArgs.Empty);
            Assert.True(QueryInDialog(w, new xdic("startdate", Day1, "enddate", new DateTime(2001, 4, 30), "depart", "T92D")));
            Assert.Equal(new[] { "T9201", "T9202" }, Column(w.dw_report, "code"));
            Assert.Equal(new[] { 20m, 0m }, new[] { w.dw_report.GetItemDecimal(1, "sum_price"), w.dw_report.GetItemDecimal(2, "sum_price") });
            w.radio_CheckedChanged("明细", EventArgs.Empty);
            Assert.True(QueryInDialog(w, new xdic("startdate", Day1, "enddate", new DateTime(2001, 4, 30), "depart", "T92D")));
            // 明细 shows T9202's sale and return as separate rows, with the return dated 04-11.
            Assert.Equal(new[] { "T9201", "T9202", "T9202" }, Column(w.dw_report, "code"));
            Assert.Equal(new DateTime(2001, 4, 11), w.dw_report.GetItemDate(3, "busdate"));
        }

        [Fact]
        public void GoodsRankingKeepsTheTopRowsOverAllStoresWhenNoStoreIsGiven()
        {
            w_repo_spphb w = Open<w_repo_spphb>("APP_021451");
            // Keeping only the top row by sales quantity leaves T9201 with 4. T9202's April sale
            // and return cancel out.
            Assert.True(QueryInDialog(w, new xdic("startdate", Day1, "enddate", new DateTime(2001, 4, 30), "depart", "T92D", "rows", 1, "sortfs", "销售数量")));
            Assert.Equal(new[] { "T9201" }, Column(w.dw_report, "code"));
        }

        [Fact]
        public void TheReportTemplateIsNotOfferedOnTheMenu()
        {
            // Rebuilds Program.mList from the menu. The report template's window must be missing
            // from it, while the bill template's window must be present.
            Program.GetWebAppMenu();
            Assert.DoesNotContain(Program.mList, row => row.GetString("window") == "w_repo_demo");
            Assert.Contains(Program.mList, row => row.GetString("window") == "w_bill_demo");
        }

        /// <summary>A bill typed in the window of its menu row (lines by Enter), saved and approved.</summary>
        static void Approved<T>(string as_module, string[] head, params string[][] lines) where T : w_basic_zgdatum
        {
            T w = PostingTests.NewBill<T>(as_module, head, lines);
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            w.Close();
        }

        /// <summary>
        /// Joins the named columns of each row with spaces, for example "U3C1 7.000 33.00".
        /// </summary>
        static IEnumerable<string> Rows(n_dwobject dw, string as_cols) => Enumerable.Range(1, dw.RowCount).Select(i => string.Join(" ", as_cols.Split(',').Select(c => dw.GetItemString(i, c))));

        [Fact]
        public void ClientSalesAndBalanceTotalInTheirSummaryModesAndTheOrderingWeekSuggestsTheSalesLessTheStock()
        {
            // Cleanup for this test's U3 rows. It runs before the inserts and again in finally.
            const string clean = @"delete from sell_chi where id in (select id from sell_fath where client like 'U3C%'); delete from sell_fath where client like 'U3C%'; delete from account_client where client like 'U3C%';
                delete from billdata_chi where id in (select id from billdata_fath where export='U3D'); delete from billdata_fath where export='U3D'; delete from account where depart='U3D'; delete from cur_stock where depart='U3D'; delete from sell_data where depart='U3D';
                delete from commodity where code like 'U3G%'; delete from sys_depart where code='U3D'; delete from batch_client where code like 'U3C%';";
            // U3G1 sells at 5 with conversion 6, and U3G2 at 4 with conversion 0. U3D holds 12 and
            // 3 of them.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','U3D','汇总测试部','0001','0001','S2','是');
                insert into commodity(code,name,unit,price,costprice,conversion,nature,state) values('U3G1','汇总牛奶','盒',5,3,6,'单品','正常'),('U3G2','汇总面包','个',4,2,0,'单品','正常');
                insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','U3D','U3G1',12,36),('100001','0001','U3D','U3G2',3,6);
                insert into batch_client(code,corpid,name) values('U3C1','100001','汇总客户一'),('U3C101','100001','汇总客户一门店'),('U3C2','100001','汇总客户二');"), Program.zg.ErrorMessage);
            try
            {
                // Two client sales (U3C1: 5 of U3G1 and 2 of U3G2; U3C2: 3 of U3G1), followed by
                // two batch sales to U3C1 for its store U3C101.
                Approved<w_bill_clientsell>("APP_130204", new[] { "client", "U3C1", "export", "U3D" }, new[] { "code", "U3G1", "amount", "5" }, new[] { "code", "U3G2", "amount", "2" });
                Approved<w_bill_clientsell>("APP_130204", new[] { "client", "U3C2", "export", "U3D" }, new[] { "code", "U3G1", "amount", "3" });
                Approved<w_bill_batchsale>("APP_130206", new[] { "export", "U3D", "client", "U3C1", "provider", "U3C101" }, new[] { "code", "U3G1", "amount", "1" });
                Approved<w_bill_batchsale>("APP_130206", new[] { "export", "U3D", "client", "U3C1", "provider", "U3C101" }, new[] { "code", "U3G2", "amount", "2" });
                // The results show that client U3C matches both U3C1 and U3C2.
                xdic today = new xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "client", "U3C");

                w_acc_clientsell c = Open<w_acc_clientsell>("APP_130213"); // 客户销售报表
                Choose(c, "客户汇总");
                Assert.True(QueryInDialog(c, today));
                // U3C1 is 5 x 5 + 2 x 4 = 33 over 7 units, and U3C2 is 3 x 5 = 15. The batch sales
                // do not appear in this report.
                Assert.Equal(new[] { "U3C1 7.000 33.00", "U3C2 3.000 15.00" }, Rows(c.dw_report, "client,amount,sum_price"));
                Choose(c, "商品汇总");
                Assert.True(QueryInDialog(c, today));
                // By goods: U3G1 is 8 x 5 = 40 and U3G2 is 2 x 4 = 8.
                Assert.Equal(new[] { "U3G1 8.000 40.00", "U3G2 2.000 8.00" }, Rows(c.dw_report, "code,amount,sum_price"));
                Choose(c, "每日汇总");
                Assert.True(QueryInDialog(c, today));
                Assert.Equal(new[] { "10.000 48.00" }, Rows(c.dw_report, "amount,sum_price"));
                c.Close();

                w_batch_balance b = Open<w_batch_balance>("APP_180131"); // 客户余额报表, 汇总 as it opens
                today["client"] = "U3C1";
                Assert.True(QueryInDialog(b, today));
                // U3C1's balance grows by the batch sales, 1 x 5 + 2 x 4 = 13. Rows of other
                // clients are filtered out.
                Assert.Equal(new[] { "U3C1 13.00" }, Rows(b.dw_report, "client,occur_sum").Where(x => x.StartsWith("U3C1 ")));
                Choose(b, "明细");
                Assert.True(QueryInDialog(b, today));
                // The detail mode gives one row for each batch bill, 5 and 8.
                Assert.Equal(new[] { "U3C1 5.00", "U3C1 8.00" }, Rows(b.dw_report, "client,occur_sum").Where(x => x.StartsWith("U3C1 ")));
                b.Close();

                w_repo_fzdhzb z = Open<w_repo_fzdhzb>("APP_150121"); // 辅助订货周报: the day's sales less the stock left
                Assert.True(QueryInDialog(z, new xdic("depart", "U3D")));
                // pack_amount is amou_order divided by the conversion: 5 / 6 = 0.833 for U3G1.
                // U3G2, with conversion 0, keeps its 3.
                Assert.Equal(new[] { "U3G1 8.000 5.000 0.833", "U3G2 2.000 3.000 3.000" }, Enumerable.Range(1, z.dw_report.RowCount).Select(i => $"{z.dw_report.GetItemString(i, "code")} {z.dw_report.GetItemDecimal(i, "amou_sell"):0.000} {z.dw_report.GetItemDecimal(i, "amou_order"):0.000} {z.dw_report.GetItemDecimal(i, "pack_amount"):0.000}"));
                z.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void ClientBalanceShowsOnlyTheClientTypedInItsQueryWindow()
        {
            const string clean = @"delete from billdata_chi where id in (select id from billdata_fath where export='U9D'); delete from billdata_fath where export='U9D'; delete from account_client where client like 'U9C%';
                delete from account where depart='U9D'; delete from cur_stock where depart='U9D'; delete from commodity where code='U9G1'; delete from sys_depart where code='U9D'; delete from batch_client where code like 'U9C%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','U9D','余额测试部','0001','0001','S2','是');
                insert into commodity(code,name,unit,price,costprice,nature,state) values('U9G1','余额牛奶','盒',5,3,'单品','正常'); insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','U9D','U9G1',9,27);
                insert into batch_client(code,corpid,name) values('U9C1','100001','余额客户一'),('U9C101','100001','余额客户一门店'),('U9C2','100001','余额客户二'),('U9C201','100001','余额客户二门店');"), Program.zg.ErrorMessage);
            try
            {
                // Batch sales of 3 to U9C1 and 4 to U9C2. The query for U9C1 must list only its
                // own 3 x 5 = 15.
                Approved<w_bill_batchsale>("APP_130206", new[] { "export", "U9D", "client", "U9C1" }, new[] { "code", "U9G1", "amount", "3" });
                Approved<w_bill_batchsale>("APP_130206", new[] { "export", "U9D", "client", "U9C2" }, new[] { "code", "U9G1", "amount", "4" });
                w_batch_balance b = Open<w_batch_balance>("APP_180131"); // 客户余额报表
                Assert.True(QueryInDialog(b, new xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "client", "U9C1")));
                Assert.Equal(new[] { "U9C1 15.00" }, Rows(b.dw_report, "client,occur_sum"));
                b.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }
    }
}
