// Till and cashier reports behind the licence check (issue 10): the cashier takings report from the day's sales log.
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Xunit;

namespace Tests
{
    [Collection("Program")]
    public class TillTests : IClassFixture<StartPathFixture>, IDisposable
    {
        const string Clean = "delete from sell_waste_day where posid='TT01'; delete from sell_waste_all where posid='TT01'; delete from receive_repo where code like 'TT%';";
        static readonly DateTime Day = new DateTime(2026, 5, 6);

        public TillTests()
        {
            Program.appconfig = Program.appconfig ?? new g.xdic();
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
            Program.zg.ExecuteSQLTransaction(Clean);
        }

        static w_repo_receiver Refreshed()
        {
            w_repo_receiver w = new w_repo_receiver();
            w.Show();
            w.jquery = new g.xdic("organ", "0001", "startdate", Day, "enddate", Day);
            // The program formats the end date by the culture of its home PCs.
            CultureInfo lc_old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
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
                Assert.Equal(2, w.dw_report.RowCount);
                Assert.Equal("TT1", w.dw_report.GetItemString(1, "code"));
                Assert.Equal("收银员一", w.dw_report.GetItemString(1, "name"));
                Assert.Equal(25m, w.dw_report.GetItemDecimal(1, "sum_cash"));
                Assert.Equal(12m, w.dw_report.GetItemDecimal(1, "sum_wzf"));
                Assert.Equal(37m, w.dw_report.GetItemDecimal(1, "sum_all"));
                Assert.Equal(2m, w.dw_report.GetItemDecimal(1, "recnum"));
                Assert.Equal(-6m, w.dw_report.GetItemDecimal(1, "sum_reced"));
                Assert.Equal(40m, w.dw_report.GetItemDecimal(2, "sum_xyk"));
            }
        }

        [Fact]
        public void ByDateModeAddsTheCashiersUpPerDay()
        {
            using (w_repo_receiver w = Refreshed())
            {
                w.radio_CheckedChanged(new RadioButton { Tag = "按日期统计", Checked = true }, EventArgs.Empty);
                Assert.True(w.ue_query(new g.xdic("organ", "0001", "startdate", Day, "enddate", Day.AddDays(1)), null, true));
                // The 7th was not refreshed: the report holds what the cashier table holds.
                Assert.Equal(1, w.dw_report.RowCount);
                Assert.Equal(Day, w.dw_report.GetItemDateTime(1, "busdate"));
                Assert.Equal(77m, w.dw_report.GetItemDecimal(1, "sum_all"));
            }
        }
    
        [Fact]
        public void CashierLogListsTheReceiptLinesOfOneCashierAndArchiveReadsPostedDays()
        {
            using (w_sell_waste_day w = new w_sell_waste_day())
            {
                w.Show();
                Assert.True(w.ue_query(new g.xdic("startdate", Day, "enddate", Day.AddDays(1), "receid", "TT1"), null, true));
                Assert.Equal(4, w.dw_report.RowCount);
                Assert.Equal("找钱", w.dw_report.GetItemString(2, "type"));
                Assert.Equal(-6m, w.dw_report.GetItemDecimal(4, "sum_sell"));
            }
            Program.zg.ExecuteSQL("insert into sell_waste_all(selldate,posid,receid,receipt,type,payment,depart,sum_sell) values('2026-05-01 08:00:00','TT01','TT1','0100','付款','现金','000101',3)");
            using (w_sell_waste_all w = new w_sell_waste_all())
            {
                w.Show();
                Assert.True(w.ue_query(new g.xdic("startdate", Day.AddDays(-5), "enddate", Day.AddDays(2), "receid", "TT1"), null, true));
                Assert.Equal("0100", w.dw_report.GetItemString(w.dw_report.RowCount, "receipt"));
                Assert.Equal(1, w.dw_report.RowCount);
            }
        }
    
        [Fact]
        public void SalesMonitorAddsUpTheItemLinesPerStoreWithTicketsAndAverage()
        {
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
                Assert.Equal(11.33m, w.dw_report.GetItemDecimal(1, "kdj"));
            }
        }
    }
}
