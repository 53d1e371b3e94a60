// Supplier reports behind the licence check: the goods cost report's choice of a main supplier, the supplier stock statistics (only suppliers, a figure's lines of its row's supplier), the stock settlement report, the price change records.
using System;
using System.Linq;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, suppliers H6P1/H6P2, goods H6C1 that both supply, department H6D, a contract of H6P1.</summary>
    public class SupplierReportFixture : IDisposable
    {
        /// <summary>
        /// Deletes all H6 rows, plus the bills and ledger lines of department H6D. It runs before
        /// the seed and on Dispose.
        /// </summary>
        const string Clean = @"delete from provider where code like 'H6%'; delete from commodity where code like 'H6%'; delete from provider_price where code like 'H6%'; delete from sys_depart where code='H6D'; delete from contract where id like 'H6%'; delete from balance_fath where id like 'H6%'; delete from sell_data where depart='H6D';
            delete from adjust_fath where id in (select id from adjust_chi where code='H6C1'); delete from adjust_chi where code='H6C1';
            delete from account where depart='H6D'; delete from cur_stock where depart='H6D'; delete from billdata_chi where id in (select id from billdata_fath where import='H6D' or export='H6D'); delete from billdata_fath where import='H6D' or export='H6D';";

        public SupplierReportFixture()
        {
            SignIn();
            Program.OrganInfo["OrganDic"] = Program.zg.GetSQLJSon("select * from sys_organ order by code"); // as Program keeps the stores, for the department bill's store
            // Goods H6C1 has cost prices from two suppliers: 5 with rate 13 from H6P1, and 4.5
            // with rate 9 from H6P2. Of the four settlements only H6JS1 is both a supplier
            // settlement and of store 0001 and supplier H6P1. H6JS2 is of store 0002, H6JS3 is of
            // H6P2, and H6KJ1 is a client settlement.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into provider(code,corpid,name,jyfs) values('H6P1','100001','华六食品厂','经销'),('H6P2','100001','华六饮料厂','经销');
                insert into commodity(code,name,unit,nature,price,costprice,rate,provider,state) values('H6C1','华六果汁','瓶','单品',9,5,13,'H6P1','正常');
                insert into provider_price(code,provider,organ,costprice,rate) values('H6C1','H6P1','',5,13),('H6C1','H6P2','',4.5,9);
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','H6D','华六柜组','0001','0001','S2','是');
                insert into contract(id,provider,begindate,enddate,verifier) values('H6HT1','H6P1','2000-01-01','2099-12-31','admin');
                insert into balance_fath(id,corpid,bill_type,organ_code,organ,provider,busdate,sum_bala,operator,verifier) values('H6JS1','100001','厂商结算单','0001','0001','H6P1',curdate(),100,'admin','admin'),
                  ('H6JS2','100001','厂商结算单','0001','0002','H6P1',curdate(),40,'admin','admin'),('H6JS3','100001','厂商结算单','0001','0001','H6P2',curdate(),7,'admin','admin'),('H6KJ1','100001','客户结算单','0001','0001','H6P1',curdate(),55,'admin','admin');"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// The result of the clean-up is not asserted.
        /// </summary>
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
                // FindRow returns 0 when the supplier is absent, so the next assertion fails
                // before any double-click.
                int li_row = w.dw_report.FindRow("provider='H6P2'", 1, w.dw_report.RowCount);
                Assert.True(li_row > 0);
                // Double-clicking any cell of that supplier's row marks it as the main supplier;
                // the mark is shown on row 1.
                WindowSlipsTests.DoubleClick(w.dw_report, li_row, "date_2");
                Assert.Equal("H6P2", w.dw_report.GetItemString(1, "main_provider"));
                w.ue_save();
                // Saving copies H6P2's provider_price figures into the goods record. MySQL
                // format(...,2) prints 4.5 as 4.50 and 9 as 9.00.
                Assert.Equal("H6P2 4.50 9.00", Get("select concat_ws(' ',provider,format(costprice,2),format(rate,2)) from commodity where code='H6C1'"));
            }
            finally { w.Close(); Program.zg.ExecuteSQLTransaction("update commodity set provider='H6P1',costprice=5,rate=13 where code='H6C1'"); } // the class's goods as the other tests take them
        }

        [Fact]
        public void SupplierStockStatisticsNameTheSupplierOfACorrectionAndShowTheLinesOfAFigure()
        {
            string ls_spill = string.Empty;
            // Both bills are for H6C1 in department H6D: an overflow of 2 tied to H6P1's contract,
            // and a correction of 3.
            foreach (w_basic_zgdatum b in new w_basic_zgdatum[] { PostingTests.NewBill<w_bill_spill>("APP_160112", new[] { "provider", "H6P1", "contractid", "H6HT1", "import", "H6D" }, new[] { "code", "H6C1", "amount", "2" }),
                PostingTests.NewBill<w_bill_stockmodi>("APP_160181", new[] { "export", "H6D" }, new[] { "code", "H6C1", "amount", "3" }) }) // 报溢单, 库存修正单 (of 主供应商)
            {
                // Only the first bill's id is kept, because that is the overflow bill whose line
                // the detail must list.
                if (ls_spill == string.Empty) ls_spill = b.dw_1.GetItemString(1, "id");
                Assert.True(b.ue_save());
                Assert.True(b.ue_verify());
                b.Close();
            }
            w_acc_provider_jxc1 w = Open<w_acc_provider_jxc1>("APP_021547");
            try
            {
                Assert.True(QueryInDialog(w, new xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "depart", "H6D")));
                // The stock correction names no supplier, yet only H6P1's row appears, so the
                // correction is counted under the goods' main supplier.
                Assert.Equal("H6P1 华六食品厂 10.00", $"{w.dw_report.GetItemString(1, "provider")} {w.dw_report.GetItemString(1, "provider_name")} {w.dw_report.GetItemDecimal(1, "sum_by1"):0.00}");
                Assert.Equal(1, w.dw_report.RowCount);
                string ls_detail = null;
                // The dialog handler copies the detail text and closes it with OK. The action
                // double-clicks the figure that opens the dialog.
                WithDialog<w_basic_showdetail>(d => { ls_detail = d.as_data; d.DialogResult = System.Windows.Forms.DialogResult.OK; }, () => WindowSlipsTests.DoubleClick(w.dw_report, 1, "sum_by1"));
                Assert.Contains(ls_spill, ls_detail);
            }
            finally { w.Close(); }
        }

        [Fact]
        public void SupplierStockStatisticsListOnlySuppliersAndShowTheDoubleClickedSuppliersLines()
        {
            // Deletes everything with the K5 prefix, including the customer K5C1 and its branch
            // K5C101. It runs before the inserts and in finally.
            const string clean = @"delete from billdata_chi where id in (select id from billdata_fath where import='K5D' or export='K5D'); delete from billdata_fath where import='K5D' or export='K5D'; delete from account where depart='K5D'; delete from cur_stock where depart='K5D';
                delete from account_client where client like 'K5C%'; delete from batch_client where code like 'K5C%'; delete from contract where id like 'K5%'; delete from commodity where code like 'K5%'; delete from provider where code like 'K5%'; delete from sys_depart where code='K5D';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into provider(code,corpid,name,jyfs) values('K5P1','100001','K5食品厂','经销'),('K5P2','100001','K5饮料厂','经销');
                insert into commodity(code,name,unit,nature,price,costprice,provider,state) values('K5G1','K5饼干','包','单品',6,4,'K5P1','正常'),('K5G2','K5汽水','瓶','单品',3,2,'K5P2','正常');
                insert into contract(id,provider,begindate,enddate,verifier) values('K5HT1','K5P1','2000-01-01','2099-12-31','admin'),('K5HT2','K5P2','2000-01-01','2099-12-31','admin');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','K5D','K5柜组','0001','0001','S2','是');
                insert into batch_client(code,corpid,name,branch_id) values('K5C1','100001','K5客户',''),('K5C101','100001','K5客户门店','K5C1');"), Program.zg.ErrorMessage);
            try
            {
                string ls_spill = string.Empty;
                // Two overflow bills, one per supplier, and a wholesale issue of K5G2 to the
                // customer's branch.
                foreach (w_basic_zgdatum b in new w_basic_zgdatum[] { PostingTests.NewBill<w_bill_spill>("APP_160112", new[] { "provider", "K5P1", "contractid", "K5HT1", "import", "K5D" }, new[] { "code", "K5G1", "amount", "2" }),
                    PostingTests.NewBill<w_bill_spill>("APP_160112", new[] { "provider", "K5P2", "contractid", "K5HT2", "import", "K5D" }, new[] { "code", "K5G2", "amount", "4" }),
                    PostingTests.NewBill<w_bill_batchsale>("APP_130206", new[] { "export", "K5D", "provider", "K5C101" }, new[] { "code", "K5G2", "amount", "1" }) }) // 报溢单 of each supplier, 批发出库单 to a customer's branch
                {
                    // Each overflow bill overwrites the id, so it ends as the second one, K5P2's
                    // bill for K5G2.
                    if (b is w_bill_spill) ls_spill = b.dw_1.GetItemString(1, "id");
                    Assert.True(b.ue_save());
                    Assert.True(b.ue_verify());
                    b.Close();
                }
                w_acc_provider_jxc1 w = Open<w_acc_provider_jxc1>("APP_021547");
                try
                {
                    Assert.True(QueryInDialog(w, new xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "depart", "K5D")));
                    // Exactly two rows, both suppliers; the wholesale issue's customer branch must
                    // not add a row of its own.
                    Assert.Equal("K5P1 K5食品厂,K5P2 K5饮料厂", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(i => w.dw_report.GetItemString(i, "provider") + " " + w.dw_report.GetItemString(i, "provider_name"))));
                    string ls_detail = null;
                    // Row 2 is K5P2, whose figure is double-clicked.
                    WithDialog<w_basic_showdetail>(d => { ls_detail = d.as_data; d.DialogResult = System.Windows.Forms.DialogResult.OK; }, () => WindowSlipsTests.DoubleClick(w.dw_report, 2, "sum_by1"));
                    // Each detail line is split on tabs, and fields 4 and 5 hold the bill id and
                    // goods code. Only K5P2's overflow line of K5G2 may be listed; the wholesale
                    // line of the same goods is excluded.
                    Assert.Equal(ls_spill + " K5G2", string.Join(",", ls_detail.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')[4] + " " + l.Split('\t')[5])));
                }
                finally { w.Close(); }
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void StockSettlementReportTakesTheTypedStoreAndSupplierAndNoClientSettlement()
        {
            w_r_balance_invoice_two w = Open<w_r_balance_invoice_two>("APP_021491");
            try
            {
                // The period is today because the settlements were inserted with curdate().
                Assert.True(QueryInDialog(w, new xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "organ", "0001", "provider", "H6P1")));
                // The other settlements are excluded by store, by supplier, or as a client
                // settlement, which leaves one row.
                Assert.Equal(1, w.dw_report.RowCount);
                Assert.Equal("H6P1 0001 100.00", $"{w.dw_report.GetItemString(1, "provider")} {w.dw_report.GetItemString(1, "organ")} {w.dw_report.GetItemDecimal(1, "sum_bala"):0.00}");
            }
            finally { w.Close(); }
        }

        [Fact]
        public void PriceChangeRecordsListAPriceBillAndNoDepartmentBill()
        {
            // Both bills change H6C1: a selling-price change to 11, and a department setting for
            // H6D.
            foreach (w_basic_zgdatum b in new w_basic_zgdatum[] { PostingTests.NewBill<w_bill_msadjust>("APP_090101", new string[0], new[] { "code", "H6C1", "price_new", "11" }),
                PostingTests.NewBill<w_bill_dataset>("APP_130128", new[] { "depart", "H6D" }, new[] { "code", "H6C1" }) }) // 商品售价变更单, 商品部门设置单
            {
                Assert.True(b.ue_save());
                Assert.True(b.ue_verify());
                b.Close();
            }
            w_repo_adjustinfo w = Open<w_repo_adjustinfo>("APP_140219");
            try
            {
                Assert.True(QueryInDialog(w, new xdic("code", "H6C1")));
                // Only the price bill is a price change, so one row remains.
                Assert.Equal(1, w.dw_report.RowCount);
                Assert.Equal(11m, w.dw_report.GetItemDecimal(1, "price_new"));
            }
            finally { w.Close(); }
        }
    }
}
