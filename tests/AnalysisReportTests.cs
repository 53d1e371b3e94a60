// Stock and sales analysis reports behind the licence check: the stock of department T35D comes from a spill bill and a transfer approved in their windows, the sales from posted sales data and till lines; each report opened from its menu row and queried.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>Departments T35D/T35E of store 0001, goods T35001-T35004 of supplier T35P; T35D holds 6, 5, -1 and 1 of them after the bills.</summary>
    public class AnalysisReportFixture : IDisposable
    {
        /// <summary>
        /// Clean removes the rows this fixture and its tests add: the T35 codes, supplier T35P,
        /// class T3 and frame T35F. The constructor runs it before its inserts, so rows left by an
        /// interrupted run cannot collide with them, and Dispose runs it again. The licence test's
        /// supplier U3P1 falls outside these patterns and is cleaned by that test itself.
        /// </summary>
        const string Clean = @"delete from billdata_chi where id like 'T35%'; delete from billdata_fath where id like 'T35%'; delete from cur_stock where depart like 'T35%'; delete from account where depart like 'T35%';
            delete from sell_data where depart like 'T35%'; delete from sell_waste_all where depart like 'T35%'; delete from sell_waste_day where depart like 'T35%'; delete from commodity_data where depart like 'T35%';
            delete from commodity_abc where depart like 'T35%'; delete from pop_info where code like 'T35%'; delete from commodity where code like 'T35%'; delete from sys_depart where code like 'T35%';
            delete from provider where code='T35P'; delete from comm_sort where code like 'T35%' or code='T3'; delete from sys_frame where code='T35F'; delete from frame_fee where code='T35F';
            delete from fee_chi where zgcode='T35F'; delete from fee_fath where provider='T35P'; delete from account_prov where provider='T35P'; delete from contract where provider='T35P';";

        /// <summary>
        /// xunit builds one fixture for the whole class, so rows a test inserts stay until Dispose
        /// and are seen by any test that runs after it, in whatever order the tests run.
        /// </summary>
        public AnalysisReportFixture()
        {
            SignIn();
            // All four goods are filed under the middle class T351, whose top class is T3; no
            // goods sits in T35101. T35004 alone is 联营, the others 单品.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','T35D','分析测试部','0001','0001','S2'),('100001','T35E','分析测试二部','0001','0001','S2');
                insert into provider(code,corpid,name) values('T35P','100001','分析测试供应商');
                insert into comm_sort(code,name,grade) values('T3','分析大类',1),('T351','分析中类',2),('T35101','分析小类',3);
                insert into commodity(code,name,sort,spec,unit,nature,provider,price,costprice,mark,state) values('T35001','分析牛奶','T351','250ml','盒','单品','T35P',5,3,'T35M','正常'),
                  ('T35002','分析面包','T351','100g','个','单品','T35P',4,2,'T35M','正常'),('T35003','分析饼干','T351','200g','包','单品','T35P',8,5,'T35M','正常'),('T35004','分析毛巾','T351','条','条','联营','T35P',10,6,'T35M','正常');"), Program.zg.ErrorMessage);
            // Open is given the menu code, the bill id and the SQL that writes the bill, and
            // ue_verify approves it in its window. The spill brings 10, 5, 2 and 1 of
            // T35001-T35004 into T35D.
            using (w_bill_spill w = Open<w_bill_spill>("APP_160112", "T35BY1", @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,import,operator) values('T35BY1','100001','商品报溢单',curdate(),'0001','0001','T35D','admin');
                insert into billdata_chi(id,nd,code,amount,price,costprice) values('T35BY1',1,'T35001',10,5,3),('T35BY1',2,'T35002',5,4,2),('T35BY1',3,'T35003',2,8,5),('T35BY1',4,'T35004',1,10,6);"))
                Assert.True(w.ue_verify());
            // The transfer takes 4 of T35001 and 3 of T35003 out of T35D into T35E. T35D is left
            // with 10 - 4 = 6 and 2 - 3 = -1, while store 0001 as a whole still holds 10 and 2.
            using (w_bill_move w = Open<w_bill_move>("APP_160101", "T35DB1", @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,import,operator) values('T35DB1','100001','商品调拨单',curdate(),'0001','0001','T35D','T35E','admin');
                insert into billdata_chi(id,nd,code,amount,price,costprice) values('T35DB1',1,'T35001',4,5,3),('T35DB1',2,'T35003',3,8,5);"))
                Assert.True(w.ue_verify());
            // Within March T35001 sells 2 + 4 = 6 for 10 + 20 = 30, and T35003 sells 1 for 8 on
            // the 10th; T35002's only sale is in January. max_stock 5 on a T35001 row and
            // min_stock 8 on the T35002 row are the limits the over- and under-stock reports
            // compare with. commodity_abc makes T35002 the one class C goods.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"
                insert into sell_data(organ,depart,busdate,code,amount,sellmoney,costprice,max_stock,min_stock) values('0001','T35D','2001-03-01','T35001',2,10,3,5,0),('0001','T35D','2001-03-31','T35001',4,20,3,0,0),
                  ('0001','T35D','2001-03-10','T35003',1,8,5,0,0),('0001','T35D','2001-01-05','T35002',1,4,2,0,8);
                insert into commodity_abc(organ,depart,code,amountabc) values('0001','T35D','T35001','A'),('0001','T35D','T35002','C'),('0001','T35D','T35003','A');"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Its result is not checked; the next constructor's Clean removes anything left behind.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// In the xunit collection named Program, this class never runs in parallel with the other
    /// classes of that collection, which share Program.zg.
    /// </summary>
    [Collection("Program")]
    public class AnalysisReportTests : IClassFixture<AnalysisReportFixture>
    {
        /// <summary>
        /// March1 and March31 bound the March sales in sell_data. Day is 2002-06-03, the date of
        /// the till lines and transfers that some tests add.
        /// </summary>
        static readonly DateTime March1 = new DateTime(2001, 3, 1), March31 = new DateTime(2001, 3, 31), Day = new DateTime(2002, 6, 3);

        /// <summary>
        /// Rows are numbered from 1, so the range runs from 1 to RowCount; an empty report gives an
        /// empty list.
        /// </summary>
        static List<string> Column(n_dwobject dw, string as_column) => Enumerable.Range(1, dw.RowCount).Select(i => dw.GetItemString(i, as_column)).ToList();

        /// <summary>
        /// The checked button is passed to a window's radio_CheckedChanged as sender; its Text and
        /// its Tag both carry the label.
        /// </summary>
        static RadioButton Radio(string as_text) => new RadioButton { Text = as_text, Tag = as_text, Checked = true };

        [Fact]
        public void TurnoverDaysDivideTheStockByThePeriodsDailySalesAndAreSavedToTheGoodsData()
        {
            w_repo_zzts w = Open<w_repo_zzts>("APP_021543");
            Assert.True(QueryInDialog(w, new xdic("startdate", March1, "enddate", March31, "depart", "T35D")));
            // T35002 is left out, because its one sale is in January, before the period.
            Assert.Equal(new[] { "T35001", "T35003" }, Column(w.dw_report, "code"));
            Assert.Equal(6m, w.dw_report.GetItemDecimal(1, "amount"));
            Assert.Equal(30m, w.dw_report.GetItemDecimal(1, "sum_price"));
            // 31 is the stock over the daily sales: 6 / (6 / 31) = 31.
            Assert.Equal(31, w.dw_report.GetItemInt32(1, "sale_days"));
            Assert.True(w.dw_report.IsItemNull(1, "date_dd"));
            // T35003, with a stock of -1, gets 0 days, and date_dd holds 2001-03-10, the day of
            // its one sale; T35001's date_dd stays null.
            Assert.Equal(0, w.dw_report.GetItemInt32(2, "sale_days"));
            Assert.Equal(new DateTime(2001, 3, 10), w.dw_report.GetItemDate(2, "date_dd"));
            // Here the sender is the menu text itself, a string.
            w.RightMenuClicked("保存到商品", EventArgs.Empty);
            // The saved row carries the 6 sold, the 31 days and the period; T35003, with its 0
            // days, gets no row.
            Assert.Equal("6.000|31.000|2001-03-01|2001-03-31", Get("select concat_ws('|',amount,day_sale,startdate,enddate) from commodity_data where depart='T35D' and code='T35001'"));
            Assert.Equal(string.Empty, Get("select 1 from commodity_data where depart='T35D' and code='T35003'"));
        }

        [Fact]
        public void UnsoldAndNonMovingGoodsLeaveOutTheGoodsSoldInThePeriod()
        {
            w_repo_commwxs w = Open<w_repo_commwxs>("APP_021520");
            // T35001 and T35003 sold within the 31 days before March 31 and are dropped. T35002,
            // last sold in January, shows its T35D stock of 5.
            Assert.True(QueryInDialog(w, new xdic("enddate", March31, "depart", "T35D", "days", 31)));
            Assert.Equal(new[] { "T35002", "T35004" }, Column(w.dw_report, "code"));
            Assert.Equal(5m, w.dw_report.GetItemDecimal(1, "amount"));
            // Narrowed to 联营 goods, only T35004 is left.
            w.radio_CheckedChanged(Radio("联营"), EventArgs.Empty);
            Assert.Equal(new[] { "T35004" }, Column(w.dw_report, "code"));

            w_repo_spbdx b = Open<w_repo_spbdx>("APP_021530");
            // T35002 drops out here too, since it sold in January, which leaves T35004, never sold
            // at all.
            Assert.True(QueryInDialog(b, new xdic("enddate", March31, "depart", "T35D")));
            Assert.Equal(new[] { "T35004" }, Column(b.dw_report, "code"));
        }

        [Fact]
        public void OverAndUnderStockCompareTheStockWithTheStoreLimitsAndSlowGoodsAreTheClassCOnesInStock()
        {
            w_repo_srtz w = Open<w_repo_srtz>("APP_021534");
            // T35001's stock of 6 is above the max_stock 5 on its sales row, and it is the only
            // goods over its limit.
            Assert.True(QueryInDialog(w, new xdic("organ", "0001", "depart", "T35D")));
            Assert.Equal(new[] { "T35001" }, Column(w.dw_report, "code"));
            Assert.Equal(6m, w.dw_report.GetItemDecimal(1, "amount"));
            w_repo_xsqh q = Open<w_repo_xsqh>("APP_021541");
            // T35002's stock of 5 is below its min_stock of 8.
            Assert.True(QueryInDialog(q, new xdic("organ", "0001", "depart", "T35D")));
            Assert.Equal(new[] { "T35002" }, Column(q.dw_report, "code"));

            w_repo_zxsp z = Open<w_repo_zxsp>("APP_021542");
            // T35002 is the only class C goods in commodity_abc, and it has stock.
            Assert.True(QueryInDialog(z, new xdic("organ", "0001", "depart", "T35D")));
            Assert.Equal(new[] { "T35002" }, Column(z.dw_report, "code"));
        }

        [Fact]
        public void StockAnalysisListsTheGoodsOfTheChosenStatisticWithTheirSalesAndDaysOfStock()
        {
            w_repo_stockfx w = Open<w_repo_stockfx>("APP_021537");
            // Queried by store and supplier, amount is the stock of store 0001 across T35D and
            // T35E: 6 + 4 = 10 for T35001.
            Assert.True(QueryInDialog(w, new xdic("startdate", March1, "enddate", March31, "organ", "0001", "provider", "T35P")));
            Assert.Equal(new[] { "T35001", "T35003" }, Column(w.dw_report, "code"));
            Assert.Equal(10m, w.dw_report.GetItemDecimal(1, "amount"));
            Assert.Equal(6m, w.dw_report.GetItemDecimal(1, "sell_amount"));
            // This is the days the stock lasts at March's daily sales: 10 / (6 / 31) = 51.666...,
            // rounded to 51.67.
            Assert.Equal(Math.Round(10m / (6m / 31), 2), w.dw_report.GetItemDecimal(1, "kxts"));
            w.radio_CheckedChanged(Radio("滞销商品统计"), EventArgs.Empty);
            Assert.True(QueryInDialog(w, new xdic("startdate", March1, "enddate", March31, "organ", "0001", "provider", "T35P")));
            // Of the goods unsold in March, only T35002 is listed.
            Assert.Equal(new[] { "T35002" }, Column(w.dw_report, "code"));
        }

        [Fact]
        public void NegativeStockAndStockOutsNetTheBillRowsOfEachGoods()
        {
            w_repo_stock_fkc w = Open<w_repo_stock_fkc>("APP_021583");
            Assert.True(QueryInDialog(w, new xdic("organ", "0001", "depart", "T35D")));
            Assert.Equal(new[] { "T35003" }, Column(w.dw_report, "code"));
            // The -1 is the spill's 2 less the transfer's 3.
            Assert.Equal(-1m, w.dw_report.GetItemDecimal(1, "amount"));

            w_repo_ddsp d = Open<w_repo_ddsp>("APP_021521");
            Assert.True(QueryInDialog(d, new xdic("organ", "0001", "depart", "T35D")));
            Assert.Equal(new[] { "T35003" }, Column(d.dw_report, "code"));
            Assert.Equal("T35P", d.dw_report.GetItemString(1, "provider"));
            // The row carries T35003's supplier and the date of its one sale.
            Assert.Equal(new DateTime(2001, 3, 10), d.dw_report.GetItemDate(1, "date_dd"));

            w_repo_sxsp x = Open<w_repo_sxsp>("APP_021501");
            Assert.True(QueryInDialog(x, new xdic("organ", "0001", "depart", "T35D", "provider", "T35P")));
            Assert.Equal(new[] { "T35003" }, Column(x.dw_report, "code"));
        }

        [Fact]
        public void CategoryConditionNarrowsTheLedgerAndTheGoodsList()
        {
            w_repo_commchi w = Open<w_repo_commchi>("APP_021516");
            // Today's bill lines of T35D make 6 rows: 4 from the spill and 2 from the transfer.
            // The condition T3 is the top class above the goods' class T351, so it takes the goods
            // of its subclasses too.
            Assert.True(QueryInDialog(w, new xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "depart", "T35D", "sort", "T3")));
            Assert.Equal(6, w.dw_report.RowCount);
            // T4 matches no class of these goods, so nothing is left.
            Assert.True(QueryInDialog(w, new xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "depart", "T35D", "sort", "T4")));
            Assert.Equal(0, w.dw_report.RowCount);

            w_repo_commodity_grid g = Open<w_repo_commodity_grid>("APP_021518");
            Assert.True(QueryInDialog(g, new xdic("code", "T35002", "sort", "T351")));
            Assert.Equal(new[] { "T35002" }, Column(g.dw_report, "code"));
            // 4 is T35002's price in commodity.
            Assert.Equal(4m, g.dw_report.GetItemDecimal(1, "price"));
            Assert.True(QueryInDialog(g, new xdic("code", "T35002", "sort", "T352")));
            Assert.Equal(0, g.dw_report.RowCount);

            w_repo_commodity_grid_xgyy x = Open<w_repo_commodity_grid_xgyy>("APP_021563");
            Assert.True(QueryInDialog(x, new xdic("code", "T35004")));
            Assert.Equal("联营", x.dw_report.GetItemString(1, "nature"));
            // stock_amou is the spill's single T35004, which no transfer moved.
            Assert.Equal(1m, x.dw_report.GetItemDecimal(1, "stock_amou"));
        }

        [Fact]
        public void TimeOfDaySalesTakeOnlyTheTillLinesOfTheHoursAndGroupByTheChosenLevel()
        {
            // Receipts 1 and 2 on till T35P1 go to sell_waste_all, and receipt 3 on till T35P2
            // goes to sell_waste_day. The 15:00 line lies outside the 09:00-12:00 window queried
            // first.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values
                ('2002-06-03 09:10','T35P1','T35R','1','单品销售','T35D','T35001',2,10),('2002-06-03 09:12','T35P1','T35R','1','单品销售','T35D','T35002',1,4),('2002-06-03 15:00','T35P1','T35R','2','单品销售','T35D','T35003',1,8);
                insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values('2002-06-03 11:00','T35P2','T35R','3','单品销售','T35D','T35001',1,5);"), Program.zg.ErrorMessage);
            w_repo_sdsell_sortzb w = Open<w_repo_sdsell_sortzb>("APP_021424");
            Assert.True(QueryInDialog(w, new xdic("startdate", Day, "enddate", Day, "depart", "T35D", "starttime", "09:00", "endtime", "12:00")));
            Assert.Equal(new[] { "T3" }, Column(w.dw_report, "sort"));
            // Hours 09:00-12:00 take the 09:10, 09:12 and 11:00 lines from both tables: amounts 2
            // + 1 + 1 = 4 and money 10 + 4 + 5 = 19. At cost prices 3 and 2 the cost is 3 × 3 + 1
            // × 2 = 11, so the profit is 8.
            Assert.Equal(4m, w.dw_report.GetItemDecimal(1, "amount"));
            Assert.Equal(19m, w.dw_report.GetItemDecimal(1, "sum_price"));
            Assert.Equal(8m, w.dw_report.GetItemDecimal(1, "profit"));
            // By goods, the rows keep the column name sort but hold goods codes, with the goods
            // name in sort_name.
            w.radio_CheckedChanged(Radio("商品"), EventArgs.Empty);
            Assert.True(QueryInDialog(w, new xdic("startdate", Day, "enddate", Day, "depart", "T35D", "starttime", "09:00", "endtime", "12:00")));
            Assert.Equal(new[] { "T35001", "T35002" }, Column(w.dw_report, "sort"));
            Assert.Equal("分析牛奶", w.dw_report.GetItemString(1, "sort_name"));

            w_repo_kdjfx k = Open<w_repo_kdjfx>("APP_021417");
            // These figures match sell_waste_all alone. Receipts 1 and 2 make 2 covers and 14 + 8
            // = 22, so the average receipt is 11; the 09 hour holds 14, and both receipts fall in
            // the 0-50 band.
            Assert.True(QueryInDialog(k, new xdic("startdate", Day, "enddate", Day, "organ", "0001")));
            // FindRow gives 0 when no row matches, which the T351 check relies on.
            Func<string, string, int> row = (type, item) => k.dw_report.FindRow("type='" + type + "' and item='" + item + "'", 1, k.dw_report.RowCount);
            Assert.Equal(2m, k.dw_report.GetItemDecimal(row("门店", "0001"), "cover"));
            Assert.Equal(11m, k.dw_report.GetItemDecimal(row("门店", "0001"), "kdj"));
            Assert.Equal(14m, k.dw_report.GetItemDecimal(row("时段", "09"), "sum_sell"));
            Assert.Equal(2m, k.dw_report.GetItemDecimal(row("客单价", "0-50"), "cover"));
            // At the default level the categories are top classes, so T351 has no row and T3
            // carries all 22.
            Assert.Equal(0, row("类别", "T351"));
            Assert.Equal(22m, k.dw_report.GetItemDecimal(row("类别", "T3"), "sum_sell"));
            // The window's own 中类 button is ticked, and the query after it shows the sales under
            // T351.
            k.panel1.Controls.OfType<GroupBox>().SelectMany(b => b.Controls.OfType<RadioButton>()).Single(b => b.Text == "中类").Checked = true;
            Assert.True(QueryInDialog(k, new xdic("startdate", Day, "enddate", Day, "organ", "0001")));
            Assert.Equal(22m, k.dw_report.GetItemDecimal(row("类别", "T351"), "sum_sell"));

            w_graph_waste_yyjk y = Open<w_graph_waste_yyjk>("APP_190315");
            // Dates are passed as text here. Item 收银机 charts by till, and T35P2 can only come from
            // sell_waste_day; the order of the points is not fixed, hence OrderBy.
            Assert.True(y.ue_query(new xdic("startdate", "2002-06-03", "enddate", "2002-06-03", "organ", "0001", "item", "收银机")));
            Series s = y.Controls.OfType<Chart>().Single().Series[0];
            Assert.Equal(new[] { "T35P1", "T35P2" }, s.Points.Select(p => p.AxisLabel).OrderBy(x => x));
        }

        [Fact]
        public void AllDayCategorySalesTakeTheTypedHoursUnlessItsAllDayBoxIsTicked()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values
                ('2002-06-05 09:10','T35P1','T35R','4','单品销售','T35D','T35001',2,10),('2002-06-05 10:30','T35P1','T35R','5','单品销售','T35D','T35002',1,4);"), Program.zg.ErrorMessage);
            DateTime ld_day = new DateTime(2002, 6, 5);
            w_repo_qsdxs w = Open<w_repo_qsdxs>("APP_021457");
            CheckBox box = w.panel1.Controls.OfType<GroupBox>().SelectMany(b => b.Controls.OfType<CheckBox>()).Single(b => b.Text == "显示全天时段销售");
            Assert.False(box.Checked);
            // 10:00-11:00 takes only the 10:30 line, T35002's 4 under class T3.
            Assert.True(QueryInDialog(w, new xdic("startdate", ld_day, "enddate", ld_day, "depart", "T35D", "starttime", "10:00", "endtime", "11:00")));
            Assert.Equal(new[] { "T3 4.00" }, Enumerable.Range(1, w.dw_report.RowCount).Select(i => $"{w.dw_report.GetItemString(i, "sort")} {w.dw_report.GetItemDecimal(i, "sum_price"):0.00}"));
            box.Checked = true;
            Assert.True(QueryInDialog(w, new xdic("startdate", ld_day, "enddate", ld_day, "depart", "T35D", "starttime", "10:00", "endtime", "11:00")));
            // With the box ticked the typed hours are ignored and both lines count: 10 + 4 = 14.
            Assert.Equal(14m, w.dw_report.GetItemDecimal(1, "sum_price"));
        }

        [Fact]
        public void MarginGroupsTheSalesByGoodsOrByTheChosenKind()
        {
            w_repo_shopml_comm w = Open<w_repo_shopml_comm>("APP_021560");
            Assert.True(QueryInDialog(w, new xdic("startdate", March1, "enddate", March31, "depart", "T35D")));
            Assert.Equal(new[] { "T35001", "T35003" }, Column(w.dw_report, "code"));
            Assert.Equal("分析牛奶", w.dw_report.GetItemString(1, "organ_name"));
            // T35001's profit is 30 - 6 × 3 = 12 and T35003's is 8 - 5 = 3; the goods names come
            // in the column organ_name.
            Assert.Equal(12m, w.dw_report.GetItemDecimal(1, "profit"));
            Assert.Equal(3m, w.dw_report.GetItemDecimal(2, "profit"));

            w_repo_shopml m = Open<w_repo_shopml>("APP_021559");
            m.radio_CheckedChanged(Radio("部门"), EventArgs.Empty);
            Assert.True(QueryInDialog(m, new xdic("startdate", March1, "enddate", March31, "depart", "T35D")));
            // By department, the one row names T35D in provider, with March money 30 + 8 = 38; the
            // January sale is outside the period.
            Assert.Equal(new[] { "T35D" }, Column(m.dw_report, "provider"));
            Assert.Equal(38m, m.dw_report.GetItemDecimal(1, "sum_price"));

            w_repo_shopml_jb j = Open<w_repo_shopml_jb>("APP_021529");
            j.radio_CheckedChanged(Radio("类别"), EventArgs.Empty);
            Assert.True(QueryInDialog(j, new xdic("startdate", March1, "enddate", March31, "depart", "T35D")));
            Assert.Equal(new[] { "T3" }, Column(j.dw_report, "organ"));
            // By class, the T3 row sums the profits: 12 + 3 = 15.
            Assert.Equal(15m, j.dw_report.GetItemDecimal(1, "profit"));
        }

        [Fact]
        public void TransferSummaryFindsTheStoresDeliveriesAndSumsAtTheChosenLevel()
        {
            // The delivery from T35E to T35D has a verifier filled in. Its store is named only by
            // organ_code, and organ is empty.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,import,operator,verifier) values('T35PS1','100001','商品配送单','2002-06-03','','0001','T35E','T35D','admin','admin');
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values('T35PS1',1,'T35001',2,6,10),('T35PS1',2,'T35002',1,2,4);"), Program.zg.ErrorMessage);
            w_repo_moveacc w = Open<w_repo_moveacc>("APP_021526");
            Assert.True(QueryInDialog(w, new xdic("startdate", Day, "enddate", Day, "organ", "0001")));
            Assert.Equal(new[] { "T35001", "T35002" }, Column(w.dw_report, "code"));
            w.radio_CheckedChanged(Radio("类别"), EventArgs.Empty);
            Assert.True(QueryInDialog(w, new xdic("startdate", Day, "enddate", Day, "organ", "0001")));
            Assert.Equal(new[] { "T351" }, Column(w.dw_report, "sort"));
            // By class, both lines fall under T351: 2 + 1 = 3.
            Assert.Equal(3m, w.dw_report.GetItemDecimal(1, "amount"));
        }

        [Fact]
        public void PromotionReportListsTheClassAGoodsOnPromotionWithTheirStock()
        {
            // Both promotions run from yesterday to tomorrow, so they are current whenever the
            // test runs.
            Assert.True(Program.zg.ExecuteSQL(@"insert into pop_info(id,depart,code,price,startdate,enddate,organ) values('T35CX1','','T35001',4.5,date_sub(curdate(),interval 1 day),date_add(curdate(),interval 1 day),'0001'),
                ('T35CX1','','T35002',3,date_sub(curdate(),interval 1 day),date_add(curdate(),interval 1 day),'0001')"), Program.zg.ErrorMessage);
            w_repo_cxsp w = Open<w_repo_cxsp>("APP_160228");
            Assert.True(QueryInDialog(w, new xdic("depart", "T35D")));
            // T35002 is on promotion too but is class C, so only T35001 is listed, at its
            // promotional price of 4.5 and with its T35D stock of 6.
            Assert.Equal(new[] { "T35001" }, Column(w.dw_report, "code"));
            Assert.Equal(4.5m, w.dw_report.GetItemDecimal(1, "price"));
            Assert.Equal(6m, w.dw_report.GetItemDecimal(1, "amount"));
        }

        [Fact]
        public void RestockSuggestionTakesTheStoreAndDepartmentWithTheGoodsMinimumSendAndTheGoodsOnTheWay()
        {
            // T35DB3 has no verifier, and its 3 of T35001 bound for T35D are the amount on the
            // way.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"update commodity set minsend=6 where code='T35001';
                insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,import,operator) values('T35DB3','100001','商品调拨单','2002-06-03','0001','0001','T35E','T35D','admin');
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values('T35DB3',1,'T35001',3,9,15);"), Program.zg.ErrorMessage);
            w_repo_orderapply w = Open<w_repo_orderapply>("APP_150116");
            Assert.True(QueryInDialog(w, new xdic("busdate1", March1, "busdate2", March31, "organ", "0001", "depart", "T35D")));
            // These are the goods sold in March; T35002's January sale falls outside the period.
            Assert.Equal(new[] { "T35001", "T35003" }, Column(w.dw_report, "code"));
            Assert.Equal(6m, w.dw_report.GetItemDecimal(1, "minsend"));
            Assert.Equal(3m, w.dw_report.GetItemDecimal(1, "amou_onway"));
            // amou_stock is T35D's stock of 6, without the 3 on the way.
            Assert.Equal(6m, w.dw_report.GetItemDecimal(1, "amou_stock"));
        }

        [Fact]
        public void GoodsOnTheWayAreTheLinesOfUnapprovedTransfers()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,import,operator) values('T35DB2','100001','商品调拨单','2002-06-03','0001','0001','T35D','T35E','admin');
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values('T35DB2',1,'T35002',2,4,8);"), Program.zg.ErrorMessage);
            w_repo_onway w = Open<w_repo_onway>("APP_021528");
            // Only T35002 is asked for, so transfers of other goods added by other tests stay out.
            Assert.True(QueryInDialog(w, new xdic("code", "T35002")));
            Assert.Equal(new[] { "T35DB2" }, Column(w.dw_report, "id"));
            Assert.Equal(2m, w.dw_report.GetItemDecimal(1, "amount"));
        }

        [Fact]
        public void FrameFeeReportShowsTheSupplierAndMonthlyFeeAFrameWasGiven()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sys_frame(corpid,code,name,organ) values('100001','T35F','分析堆头','0001');
                insert into contract(id,corpid,provider) values('T35HT1','100001','T35P');"), Program.zg.ErrorMessage);
            w_repo_frame_fee w = Open<w_repo_frame_fee>("APP_140128");
            Assert.True(QueryInDialog(w, new xdic("code", "T35F")));
            // Before any fee is assigned, the frame shows as one row.
            Assert.Equal(1, w.dw_report.RowCount);
            decimal ld_june = 0;
            // WithDialog runs this handler on the dialog that the second action opens from the
            // report's right-click menu.
            WithDialog<w_frame_fee_set>(d =>
            {
                Type(d.dw_1, 1, "provider", "T35P");
                Type(d.dw_1, 1, "price", "500");
                Type(d.dw_1, 1, "startdate", "2002-06-01");
                Type(d.dw_1, 1, "enddate", "2002-06-30"); // the whole of June, a month of 30 days
                // sum_fee is computed in the grid as the fields are typed, and June gives one
                // month of 500.
                ld_june = d.dw_1.GetItemDecimal(1, "sum_fee");
                // June to August is three months, so the saved fee is 3 × 500 = 1500.
                Type(d.dw_1, 1, "enddate", "2002-08-31");
                // OK closes the dialog, and the window then saves the assignment, as the 1500 in
                // frame_fee shows.
                d.DialogResult = DialogResult.OK;
            }, () => w.RightMenuClicked(new ToolStripMenuItem("分配给供应商"), EventArgs.Empty));
            Assert.Equal(500m, ld_june);
            Assert.Equal("1500.00", Get("select sum_fee from frame_fee where code='T35F' and provider='T35P'"));
            // Queried by supplier, the frame comes back with its monthly price and the new end
            // date.
            Assert.True(QueryInDialog(w, new xdic("provider", "T35P")));
            Assert.Equal(new[] { "T35F" }, Column(w.dw_report, "code"));
            Assert.Equal(500m, w.dw_report.GetItemDecimal(1, "price"));
            Assert.Equal(new DateTime(2002, 8, 31), w.dw_report.GetItemDate(1, "enddate"));
        }

        [Fact]
        public void FrameFeeReportsAddShelfButtonOpensTheShelfWindow()
        {
            // Its browserContainer1 holds the windows opened in it as tabs.
            w_main_chrome frame = new w_main_chrome();
            w_repo_frame_fee w = Open<w_repo_frame_fee>("APP_140128");
            // As a child of the frame, the report opens the window of its button in the frame's
            // tabs.
            w.MdiParent = frame;
            Press(w, "添加货位");
            // Exactly one shelf window must have opened.
            Assert.Single(frame.browserContainer1.TabForms.OfType<w_sys_frame_set>());
            frame.Dispose();
        }

        [Fact]
        public void LicenceReportShowsTheLicencesTypedInTheSupplierRecordThatStartInItsDaysAndThoseSoonToExpire()
        {
            // U3P1 is not matched by Clean's patterns, so the test deletes its own rows before it
            // starts and at its end.
            const string clean = "delete from provider_license where provider='U3P1'; delete from provider where code='U3P1';";
            Program.zg.ExecuteSQLTransaction(clean);
            w_datum_provider p = Open<w_datum_provider>("APP_010101");
            // This adds a new supplier row, whose fields are typed into the current row,
            // il_CurrentRow.
            Assert.True(p.ue_addtive());
            foreach (var kv in new xdic("code", "U3P1", "name", "证照测试厂", "jyfs", "经销")) Type(p.dw_1, p.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(p.ue_save()); // the saved supplier's licence grid gets its empty line
            string[] today = { DateTime.Today.ToString("yyyy-MM-dd"), DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"), DateTime.Today.AddDays(400).ToString("yyyy-MM-dd"), DateTime.Today.AddDays(-400).ToString("yyyy-MM-dd") };
            // U3-1 runs from today for 3 days, U3-2 from today for 400 days, and U3-3 began 400
            // days ago and ends in 400 days.
            string[][] licences = { new[] { "U3-1", today[0], today[1] }, new[] { "U3-2", today[0], today[2] }, new[] { "U3-3", today[3], today[2] } };
            for (int i = 1; i <= licences.Length; i++)
            {
                // The first licence fills the empty line that saving left, and the next two need a
                // new line each.
                if (i > 1) NextLine(p.dw_3);
                foreach (var kv in new xdic("id_no", licences[i - 1][0], "name", "许可证", "startdate", licences[i - 1][1], "enddate", licences[i - 1][2])) Type(p.dw_3, i, kv.Key, (string)kv.Value);
            }
            Assert.True(p.ue_save());
            p.Close();

            w_repo_provider_license w = Open<w_repo_provider_license>("APP_140122");
            Assert.True(QueryInDialog(w, new xdic("provider", "U3P1"))); // its own dates: today
            // U3-3 started 400 days ago, outside the default dates, so only the two starting today
            // are listed; the row order is not fixed, hence OrderBy.
            Assert.Equal(new[] { "U3-1", "U3-2" }, Column(w.dw_report, "id_no").OrderBy(x => x));
            // Ticking the button is enough to re-query, since the next line reads the rows with no
            // QueryInDialog in between.
            w.panel1.Controls.OfType<GroupBox>().SelectMany(b => b.Controls.OfType<RadioButton>()).Single(b => b.Text == "即将过期").Checked = true;
            // Only U3-1 ends within days; the other two end 400 days out.
            Assert.Equal(new[] { "U3-1" }, Column(w.dw_report, "id_no"));
            w.Close();
            // This line is reached only when every assert passes; otherwise the clean at the top
            // of the next run removes the rows.
            Program.zg.ExecuteSQLTransaction(clean);
        }
    }
}
