// Posting and approve procedures behind the licence check: till lines and bills entered through their windows, posted or approved by the window's own command, and read back in the reports of the tables the procedures write.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, departments TPD/TPE of store 0001, goods TP01/TP02 of supplier TPP and the consignment goods TP03 of TPL.</summary>
    public class PostingFixture : IDisposable
    {
        public const string Clean = @"delete from sell_waste_day where posid='TP'; delete from sell_waste_all where posid='TP'; delete from sell_data where depart like 'TP%';
            delete from cur_stock where depart like 'TP%'; delete from account where depart like 'TP%'; delete from commodity_abc where depart like 'TP%';
            delete from billdata_chi where id in (select id from billdata_fath where import like 'TP%' or export like 'TP%' or provider like 'TP%'); delete from billdata_fath where import like 'TP%' or export like 'TP%' or provider like 'TP%';
            delete from check_chi where code like 'TP%'; delete from check_fath where import like 'TP%'; delete from check_stock_cur where depart like 'TP%'; delete from check_stock_all where depart like 'TP%'; delete from check_balance where depart like 'TP%';
            delete from adjust_chi where code like 'TP%'; delete from adjust_fath where provider like 'TP%' or depart like 'TP%' or remark='TP'; delete from pop_info where code like 'TP%'; delete from client_comm where code like 'TP%';
            delete from account_prov where provider like 'TP%'; delete from account_fee where provider like 'TP%'; delete from fee_chi where provider like 'TP%'; delete from fee_fath where provider like 'TP%';
            delete from pay_record where provider like 'TP%'; delete from balance_chi where id in (select id from balance_fath where provider like 'TP%'); delete from balance_fath where provider like 'TP%'; delete from frame_fee where code like 'TP%';";
        const string Master = "delete from commodity where code like 'TP%'; delete from sys_depart where code like 'TP%'; delete from provider where code like 'TP%'; delete from provider_price where code like 'TP%'; delete from batch_client where code='TPC'; delete from sys_frame where code like 'TP%'; delete from contract where provider like 'TP%';";

        public PostingFixture()
        {
            SignIn();
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + Master + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','TPD','登帐测试部','0001','0001','S2'),('100001','TPE','登帐测试仓','0001','0001','S2');
                insert into provider(code,name,jyfs) values('TPP','登帐测试食品','经销'),('TPL','登帐测试联营','联营');
                insert into contract(id,provider,begindate,enddate,verifier) values('TPHT','TPP','2000-01-01','2099-12-31','admin');
                insert into batch_client(code,name) values('TPC','登帐测试客户');
                insert into sys_frame(code,name,organ) values('TPF1','登帐测试堆头','0001');
                insert into commodity(code,name,main_barcode,unit,nature,provider,price,memprice,costprice,rate,state) values('TP01','登帐测试牛奶','6900000029011','盒','单品','TPP',10,9,6,0,'正常'),
                  ('TP02','登帐测试面包','6900000029028','个','单品','TPP',5,5,3,0,'正常'),('TP03','登帐测试围巾','6900000029035','条','联营单品','TPL',50,50,0,20,'正常');
                insert into provider_price(code,provider,organ,costprice,rate,id,state) values('TP03','TPL','0001',0,25,'TPHTL','正常');"), Program.zg.ErrorMessage);
        }

        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean + Master);
    }

    [Collection("Program")]
    public class PostingTests : IClassFixture<PostingFixture>, IDisposable
    {
        public PostingTests() => Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";

        public void Dispose() => Program.zg.ExecuteSQLTransaction(PostingFixture.Clean);

        static readonly DateTime Today = DateTime.Today, Yesterday = DateTime.Today.AddDays(-1);

        static string Stock(string as_depart, string as_code) => Get("select sum(amount) from cur_stock where depart='" + as_depart + "' and code='" + as_code + "'");

        static List<string> Column(n_dwobject dw, string as_column)
        {
            List<string> list = new List<string>();
            for (int i = 1; i <= dw.RowCount; i++) list.Add(dw.GetItemString(i, as_column));
            return list;
        }

        /// <summary>Till lines of two days (goods lines with their payment lines), posted in 销售登帐 for department TPD.</summary>
        static void PostTwoDaysOfTill()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction($@"insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',20,120);
                insert into sell_waste_day(selldate,posid,receid,receipt,type,payment,depart,code,amount,sum_sell) values
                ('{Yesterday:yyyy-MM-dd} 09:00:00','TP','TP1','1','单品销售','','TPD','TP01',3,30),('{Yesterday:yyyy-MM-dd} 09:00:00','TP','TP1','1','单品销售','','TPD','TP02',1,5),('{Yesterday:yyyy-MM-dd} 09:00:00','TP','TP1','1','付款','现金','TPD','',0,35),
                ('{Today:yyyy-MM-dd} 09:00:00','TP','TP1','2','单品销售','','TPD','TP01',2,20),('{Today:yyyy-MM-dd} 09:00:00','TP','TP1','2','付款','现金','TPD','',0,20),
                ('{Today:yyyy-MM-dd} 10:00:00','TP','TP1','3','退货','','TPD','TP01',-1,-10),('{Today:yyyy-MM-dd} 10:00:00','TP','TP1','3','付款','现金','TPD','',0,-10);"), Program.zg.ErrorMessage);
            using (w_sell_acc w = Open<w_sell_acc>("APP_100226"))
            {
                Assert.True(w.ue_query(new xdic("startdate", Yesterday, "enddate", Today), null, true));
                for (int i = 1; i <= w.dw_report.RowCount; i++)
                    if (w.dw_report.GetItemString(i, "depart") == "TPD" && w.dw_report.GetItemString(i, "type") == "depart") w.dw_report.SetItem(i, "ifchoosed", 1);
                w.RightMenuClicked(new Button { Tag = "汇总登帐" }, EventArgs.Empty);
            }
            Assert.Equal("0", Get("select count(*) from sell_waste_day where posid='TP'"));
        }

        [Fact]
        public void SalesPostingFeedsTheSalesReportsTakesTheGoodsOutOfStockAndShowsInTheComparisons()
        {
            PostTwoDaysOfTill();
            w_acc_sale w = Open<w_acc_sale>("APP_021444");
            Assert.True(w.ue_query(new xdic("startdate", Yesterday, "enddate", Today, "depart", "TPD"), null, true));
            List<xdic> rows = w.dw_report.ExportJson(1, w.dw_report.RowCount).Where(r => r.GetString("code") == "TP01").ToList();
            Assert.Equal("4.000 40.00 24.00", $"{rows.Sum(r => r.GetDecimal("amount")):0.000} {rows.Sum(r => r.GetDecimal("sum_price")):0.00} {rows.Sum(r => r.GetDecimal("sum_cost")):0.00}");
            Assert.Contains("TP02", Column(w.dw_report, "code"));
            w.Close();
            Assert.Equal("16.000", Stock("TPD", "TP01"));
            Assert.Equal("-1.000", Stock("TPD", "TP02"));

            using (w_graph_sell_hb g = Open<w_graph_sell_hb>("APP_190309"))
            {
                Assert.True(g.ue_query(new xdic("type", "日", "nums", 2), null, true));
                Assert.Equal(10m, g.dw_report.GetItemDecimal(g.dw_report.FindRow("period='" + Today.ToString("yyyy-MM-dd") + "'", 1, g.dw_report.RowCount), "sum_sell"));
            }

            w_repo_abc abc = Open<w_repo_abc>("APP_021407");
            abc.RightMenuClicked("数据刷新", EventArgs.Empty);
            Assert.Equal("A B", Get("select group_concat(saleabc order by code separator ' ') from commodity_abc where depart='TPD'"));
            Assert.True(abc.ue_query(new xdic("depart", "TPD"), null, true));
            Assert.Equal(40m, abc.dw_tree.GetItemDecimal(abc.dw_tree.FindRow("code='A'", 1, abc.dw_tree.RowCount), "sum_price"));
            abc.Close();

            foreach (string ls_module in new[] { "APP_021455", "APP_021456" })
                using (w_basic_zgreport r = Open<w_basic_zgreport>(ls_module))
                    Assert.True(r.ue_query(new xdic(), null, true));
        }
    }
}
