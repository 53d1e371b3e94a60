// Supplier reports behind the licence check: the goods cost report's choice of a main supplier.
using System;
using System.Linq;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, suppliers H6P1/H6P2 and goods H6C1 that both supply.</summary>
    public class SupplierReportFixture : IDisposable
    {
        const string Clean = "delete from provider where code like 'H6%'; delete from commodity where code like 'H6%'; delete from provider_price where code like 'H6%';";

        public SupplierReportFixture()
        {
            SignIn();
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into provider(code,corpid,name,jyfs) values('H6P1','100001','华六食品厂','经销'),('H6P2','100001','华六饮料厂','经销');
                insert into commodity(code,name,price,costprice,rate,provider) values('H6C1','华六果汁',9,5,13,'H6P1');
                insert into provider_price(code,provider,organ,costprice,rate) values('H6C1','H6P1','',5,13),('H6C1','H6P2','',4.5,9);"), Program.zg.ErrorMessage);
        }

        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    [Collection("Program")]
    public class SupplierReportTests : IClassFixture<SupplierReportFixture>
    {
        [Fact]
        public void CostReportMakesTheDoubleClickedSupplierTheMainOneOnSave()
        {
            w_repo_commodity_cost w = Open<w_repo_commodity_cost>("APP_140131");
            try
            {
                Assert.True(QueryInDialog(w, new xdic("code", "H6C1")));
                int li_row = w.dw_report.FindRow("provider='H6P2'", 1, w.dw_report.RowCount);
                Assert.True(li_row > 0);
                WindowSlipsTests.DoubleClick(w.dw_report, li_row, "date_2");
                Assert.Equal("H6P2", w.dw_report.GetItemString(1, "main_provider"));
                w.ue_save();
                Assert.Equal("H6P2 4.50 9.00", Get("select concat_ws(' ',provider,format(costprice,2),format(rate,2)) from commodity where code='H6C1'"));
            }
            finally { w.Close(); }
        }
    }
}
