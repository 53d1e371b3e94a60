// The report flow behind the licence check: w_repo_sell opens, takes a date range and shows the sales bills MariaDB holds for it.
using System;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    [Collection("Program")]
    public class ReportTests : IClassFixture<StartPathFixture>, IDisposable
    {
        const string Clean = "delete from billdata_chi where id like 'RT%'; delete from billdata_fath where id like 'RT%'; delete from commodity where code like 'RT%';";

        public ReportTests()
        {
            LogIn("admin", "8888");
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,spec,unit) values('RT1','测试牛奶','250ml','盒'),('RT2','测试面包','100g','个');
                insert into billdata_fath(id,corpid,bill_type,busdate,organ,operator,verifier) values
                  ('RT01','100001','销售单','2026-03-02','0001','admin','admin'),('RT02','100001','销售单','2026-03-31','0001','admin','admin'),
                  ('RT03','100001','销售单','2026-04-01','0001','admin','admin'),('RT04','100001','销售单','2026-03-05','0001','admin',null),
                  ('RT05','100001','商品验收单','2026-03-06','0001','admin','admin');
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values
                  ('RT01',1,'RT1',2,5,7),('RT01',2,'RT2',1,3,4.5),('RT02',1,'RT1',1,2.5,3.5),('RT03',1,'RT1',9,9,9),('RT04',1,'RT1',9,9,9),('RT05',1,'RT1',9,9,9);"), Program.zg.ErrorMessage);
        }

        public void Dispose()
        {
            Program.zg.ExecuteSQLTransaction(Clean);
        }

        static w_repo_sell OpenAndQuery(string as_mode)
        {
            w_repo_sell w = new w_repo_sell();
            w.Show();
            if (as_mode != "票据汇总") w.radio_CheckedChanged(as_mode, null);
            Assert.True(w.ue_query(new g.xdic("busdate1", new DateTime(2026, 3, 1), "busdate2", new DateTime(2026, 3, 31), "id", "RT0"), null, true));
            return w;
        }

        [Fact]
        public void SellReportShowsTheVerifiedSalesBillsOfTheDateRange()
        {
            using (w_repo_sell w = OpenAndQuery("票据汇总"))
            {
                Assert.Equal(2, w.dw_report.RowCount);
                Assert.Equal("RT01", w.dw_report.GetItemString(1, "id"));
                Assert.Equal(11.5m, w.dw_report.GetItemDecimal(1, "sum_sell"));
                Assert.Equal("RT02", w.dw_report.GetItemString(2, "id"));
                Assert.Equal(new DateTime(2026, 3, 31), w.dw_report.GetItemDate(2, "busdate"));
            }
        }

        [Fact]
        public void SummaryModeAddsUpEachCommodityOverTheBills()
        {
            using (w_repo_sell w = OpenAndQuery("汇总"))
            {
                Assert.Equal(2, w.dw_report.RowCount);
                int ll_row = w.dw_report.FindRow("code='RT1'", 1, 2);
                Assert.Equal(3m, w.dw_report.GetItemDecimal(ll_row, "amount"));
                Assert.Equal(10.5m, w.dw_report.GetItemDecimal(ll_row, "sum_sell"));
                Assert.Equal("0", w.dw_report.Describe("id.visible"));
            }
        }
    }
}
