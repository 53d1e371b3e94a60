// Commodity, customer, promotion and member-card jobs behind the licence check: records saved and read back, bills and rules created, saved and verified, a card report.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in; the catalogue entry the commodity test looks up.</summary>
    public class GoodsFixture : IDisposable
    {
        public GoodsFixture()
        {
            SignIn();
            Program.zg.ExecuteSQLTransaction(@"delete from commodity where code in ('T9101','T9102'); delete from comm_barcode where code in ('T9101','T9102');
                insert into commodity(code,name,main_barcode,spec,unit,nature,price,costprice) values('T9101','目录矿泉水','6901234567892','550ml','瓶','单品',2,1.2);");
        }

        public void Dispose()
        {
        }
    }

    public class GoodsTests : IClassFixture<GoodsFixture>, IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture server;
        public GoodsTests(GoodsFixture fixture, AppServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void CommodityTakesTheCatalogueDataIsSavedAndReadBack()
        {
            WithOptions("[ServerInfo]\r\nCatalogHost=http://127.0.0.1:" + server.Port + "\r\n", () =>
            {
                w_datum_commodity_single w = Open<w_datum_commodity_single>("APP_130101");
                Assert.True(w.ue_addtive());
                int row = w.dw_1.il_CurrentRow;
                Type(w.dw_1, row, "main_barcode", "6901234567892");
                List<g.xdic> cached = (List<g.xdic>)typeof(w_datum_commodity_single).GetField("CommodityList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
                for (int i = 0; i < 100 && cached.Count == 0; i++) Thread.Sleep(50);
                Type(w.dw_1, row, "code", "T9102");
                Assert.Equal("目录矿泉水", w.dw_1.GetItemString(row, "name"));
                Assert.Equal("550ml", w.dw_1.GetItemString(row, "spec"));
                Type(w.dw_1, row, "name", "矿泉水550ml");
                Assert.True(w.ue_save());
                Assert.Equal("矿泉水550ml", Get("select name from commodity where code='T9102'"));
                Assert.Equal("T9102", Get("select code from comm_barcode where barcode='6901234567892'"));

                w_datum_commodity_single w2 = Open<w_datum_commodity_single>("APP_130101");
                Assert.True(w2.ue_query(new g.xdic("code", "T9102"), null, true));
                Assert.Equal("矿泉水550ml", w2.dw_1.GetItemString(w2.dw_1.il_CurrentRow, "name"));
                Assert.Equal("6901234567892", w2.dw_2.GetItemString(1, "barcode"));
            });
        }

        [Fact]
        public void CostAdjustmentIsSavedVerifiedIntoTheCommodityAndReopened()
        {
            Program.zg.ExecuteSQLTransaction(@"delete from commodity where code='T9103'; delete from provider_price where code='T9103';
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider) values('T9103','测试酱油','6900000091029','瓶','单品',9.9,6,'T903');
                insert into provider_price(code,provider,organ,costprice,id,state) values('T9103','T903','0001',6,'HT903','正常');");
            w_bill_costadjust w = Open<w_bill_costadjust>("APP_140211");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Assert.StartsWith("01CT", ls_id);
            w.dw_1.SetItem(1, "provider", "T903");
            w.dw_1.SetItem(1, "contractid", "HT903");
            Type(w.dw_2, 1, "code", "T9101");
            Assert.True(w.dw_2.IsItemNull(1, "name"));
            Type(w.dw_2, 1, "code", "T9103");
            Assert.Equal("T9103", w.dw_2.GetItemString(1, "code"));
            Assert.Equal(6m, w.dw_2.GetItemDecimal(1, "costprice"));
            Type(w.dw_2, 1, "adjust_price", "1.5");
            Assert.Equal(7.5m, w.dw_2.GetItemDecimal(1, "cost_new"));
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            Assert.Equal("7.5000", Get("select costprice from commodity where code='T9103'"));

            w_bill_costadjust w2 = Reopened<w_bill_costadjust>("APP_140211", ls_id);
            Assert.Equal(7.5m, w2.dw_2.GetItemDecimal(1, "cost_new"));
        }

        [Fact]
        public void ItemPromotionIsSavedVerifiedIntoThePromotionListAndReopened()
        {
            Program.zg.ExecuteSQLTransaction("delete from pop_info where code='T9101';");
            w_bill_commagio w = Open<w_bill_commagio>("APP_160203");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Assert.StartsWith("01ZZ", ls_id);
            Type(w.dw_2, 1, "code", "6901234567892");
            Assert.Equal("T9101", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "price_new", "1.5");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            Assert.Equal("1.50:" + DateTime.Today.AddDays(7).ToString("yyyy-MM-dd"), Get("select concat(price,':',enddate) from pop_info where id='" + ls_id + "' and code='T9101'"));

            w_bill_commagio w2 = Reopened<w_bill_commagio>("APP_160203", ls_id);
            Assert.Equal(1.5m, w2.dw_2.GetItemDecimal(1, "price_new"));
            Program.zg.ExecuteSQLTransaction("delete from pop_info where id='" + ls_id + "'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void WholesaleCustomerGetsACodeWithItsFirstBranchAndIsEdited()
        {
            Program.zg.ExecuteSQLTransaction("delete from batch_client where code like 'T95%'; delete from batch_organ where client like 'T95%';");
            w_datum_pf_client w = Open<w_datum_pf_client>("APP_130201");
            Assert.True(w.ue_addtive());
            int row = w.dw_1.il_CurrentRow;
            Type(w.dw_1, row, "code", "T950");
            string ls_code = w.dw_1.GetItemString(row, "code");
            Assert.StartsWith("T950", ls_code);
            Type(w.dw_1, row, "name", "测试批发客户");
            Assert.Equal("测试批发客户", w.dw_2.GetItemString(1, "name"));
            Assert.True(w.ue_save());
            Assert.Equal("测试批发客户", Get("select name from batch_client where code='" + ls_code + "01' and branch_id='" + ls_code + "'"));
            Assert.Equal("正常", Get("select state from batch_organ where client='" + ls_code + "' and organ='0001'"));

            Assert.True(w.ue_query(new g.xdic("code", ls_code), null, true));
            Type(w.dw_1, 1, "name", "测试批发客户二");
            Assert.True(w.ue_save());
            Assert.Equal("测试批发客户二", Get("select name from batch_client where code='" + ls_code + "'"));
            Program.zg.ExecuteSQLTransaction("delete from batch_client where code like 'T95%'; delete from batch_organ where client like 'T95%';");
        }

        [Fact]
        public void TopUpRuleIsVerifiedOnlyWhenTheGiftStaysWithinTheTopUp()
        {
            w_bill_hycz w = Open<w_bill_hycz>("APP_170107");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_2, 1, "costprice", "100");
            Assert.Equal("001", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "price", "120");
            Assert.False(w.ue_verify());
            Type(w.dw_2, 1, "price", "10");
            Assert.True(w.ue_verify());
            Assert.Equal("100.0000:10.00", Get("select concat(costprice,':',price) from adjust_chi where id='" + ls_id + "' and code='001'"));
            Assert.Equal("系统管理员", Get("select verifier from adjust_fath where id='" + ls_id + "'"));
            Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void CouponRuleIsCreatedSavedAndVerified()
        {
            w_salefq_rule w = Open<w_salefq_rule>("APP_160222");
            Assert.True(w.ue_addtive());
            int row = w.dw_1.il_CurrentRow;
            string ls_id = w.dw_1.GetItemString(row, "id");
            Assert.StartsWith("01GZ", ls_id);
            Type(w.dw_1, row, "type", "满省");
            w.dw_2.InsertRow(0);
            Type(w.dw_2, 1, "costprice", "100");
            Type(w.dw_2, 1, "price", "10");
            Assert.True(w.ue_save());
            Assert.Equal("100.00:10.00", Get("select concat(costprice,':',price) from salefq_chi where id='" + ls_id + "' and code='001'"));
            Assert.True(w.ue_verify());
            Assert.Equal("系统管理员", Get("select verifier from salefq_fath where id='" + ls_id + "'"));
            Program.zg.ExecuteSQLTransaction("delete from salefq_chi where id='" + ls_id + "'; delete from salefq_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void CardTopUpReportListsTheDaysTopUpsOrSumsThemPerDay()
        {
            Program.zg.ExecuteSQLTransaction("delete from account_vip where cardid like 'T96%'; insert into account_vip(busdate,organ,type,cardid,payment,sum_supply,sum_give) values(curdate(),'0001','充值','T9601','现金',100,10),(curdate(),'0001','充值','T9602','支付宝',50,0),(curdate(),'0001','存零','T9603','现金',0.5,0),(date_add(curdate(),interval -9 day),'0001','充值','T9604','现金',30,0);");
            w_repo_receiver_supply w = Open<w_repo_receiver_supply>("APP_170119");
            g.xdic qs = new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "organ", "0001");
            Assert.True(w.ue_query(qs, null, true));
            Assert.Equal(110m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("cardid='T9601'", 1, w.dw_report.RowCount), "sum_all"));
            Assert.Equal(0, w.dw_report.FindRow("cardid='T9603' or cardid='T9604'", 1, w.dw_report.RowCount));
            w.radio_CheckedChanged("按日期统计", null);
            Assert.True(w.ue_query(qs, null, true));
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal(100m, w.dw_report.GetItemDecimal(1, "sum_cash"));
            Assert.Equal(50m, w.dw_report.GetItemDecimal(1, "sum_alipay"));
            Program.zg.ExecuteSQLTransaction("delete from account_vip where cardid like 'T96%';");
        }
    }
}
