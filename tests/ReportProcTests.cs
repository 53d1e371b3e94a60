// Reports filled by a stored procedure of db/db100001/procedures_report.sql: queried through their query dialog, on rows of department T87D.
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
    /// xUnit creates the fixture once for the class. It signs in, seeds the T87 rows, and removes
    /// them in Dispose. Clean also runs before the inserts, so leftover rows can't block them.
    /// </summary>
    public class ReportProcFixture : IDisposable
    {
        const string Clean = "delete from commodity where code like 'T87%'; delete from sys_depart where code='T87D'; delete from account where depart='T87D'; delete from sell_waste_all where depart='T87D';";

        public ReportProcFixture()
        {
            SignIn();
            // In account, T8701 (brand T87M) sold 20 in March, and 10 less a return of 5 in April.
            // T8702 (brand T87N) has only 进货. Ticket T870001 has two lines totalling 30. Ticket
            // T870002 has one 70 line plus a 现金 payment line with an empty code and amount 0.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','T87D','测试柜组','0001','0001','S2');
                insert into commodity(code,name,sort,unit,provider,price,costprice,mark) values('T8701','测试牛奶','01','盒','T871',5,3,'T87M'),('T8702','测试面包','01','个','T871',4,2,'T87N');
                insert into account(busdate,organ,depart,resume,billid,code,amount,sum_cost,sum_price) values('2001-03-02','0001','T87D','销售','T87XS01','T8701',4,12,20),
                  ('2001-04-10','0001','T87D','销售','T87XS02','T8701',2,6,10),('2001-04-11','0001','T87D','销售退货','T87XT01','T8701',-1,-3,-5),('2001-04-10','0001','T87D','进货','T87YS01','T8702',9,18,36);
                insert into sell_waste_all(selldate,posid,receid,receipt,type,payment,depart,code,amount,sum_sell) values('2001-03-01 09:10','T87P','T87R','T870001','单品销售','','T87D','T8701',2,10),
                  ('2001-03-01 09:10','T87P','T87R','T870001','单品销售','','T87D','T8702',5,20),('2001-03-01 10:30','T87P','T87R','T870002','单品销售','','T87D','T8701',14,70),('2001-03-01 10:31','T87P','T87R','T870002','现金','','T87D','',0,70);"), Program.zg.ErrorMessage);
        }

        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    [Collection("Program")]
    public class ReportProcTests : IClassFixture<ReportProcFixture>
    {
        [Fact]
        public void SaleTrendGivesOneColumnPerMonthAndOneRowPerBrand()
        {
            // Only T87M appears, because T8702's movement is 进货 and not a sale. Its columns read
            // 20 for March and 10 − 5 = 5 for April, 25 in all. With sort 02 nothing matches,
            // since both goods are sort 01.
            using (w_r_mark_sale_trend w = Open<w_r_mark_sale_trend>("APP_021404"))
            {
                Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2001, 3, 1), "enddate", new DateTime(2001, 4, 30), "depart", "T87D")));
                Assert.Equal(1, w.dw_report.RowCount);
                Assert.Equal("T87M", w.dw_report.GetItemString(1, "mark"));
                Assert.Equal(20m, w.dw_report.GetItemDecimal(1, "s2001_03"));
                Assert.Equal(5m, w.dw_report.GetItemDecimal(1, "s2001_04"));
                Assert.Equal(25m, w.dw_report.GetItemDecimal(1, "sum_price"));
                Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2001, 3, 1), "enddate", new DateTime(2001, 4, 30), "depart", "T87D", "sort", "02")));
                Assert.Equal(0, w.dw_report.RowCount);
            }
        }

        [Fact]
        public void TicketsFallIntoTheirSpendingLevelOfTheDay()
        {
            // The 30 ticket falls in the level starting at 0 and the 70 ticket in the level
            // starting at 50. The second level's sum_sell of 70, not 140, shows the 现金 line is not
            // added to the ticket, and nums counts one ticket in that level.
            using (w_r_account_shop w = Open<w_r_account_shop>("APP_021452"))
            {
                Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2001, 3, 1), "enddate", new DateTime(2001, 3, 1), "depart", "T87D")));
                Assert.Equal(2, w.dw_report.RowCount);
                Assert.Equal(new[] { 0m, 50m }, new[] { w.dw_report.GetItemDecimal(1, "startnum"), w.dw_report.GetItemDecimal(2, "startnum") });
                Assert.Equal(new[] { 30m, 70m }, new[] { w.dw_report.GetItemDecimal(1, "sum_sell"), w.dw_report.GetItemDecimal(2, "sum_sell") });
                Assert.Equal(1m, w.dw_report.GetItemDecimal(2, "nums"));
            }
        }
    }
}
