// Bill approval behind the licence check: bills put in by the test, opened in their windows from the menu rows, approved (and taken back) through the stored procedures, and the effect checked in the tables.
using System;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, a department TAPD of store 0001 and commodity TAP01.</summary>
    public class ApprovalFixture : IDisposable
    {
        /// <summary>
        /// Each statement touches only rows keyed with TAP. The commodity state reset comes before
        /// the delete of commodity, so the per-test cleanup, which stops at that delete, still puts
        /// goods marked 删除 by a deletion bill back to 正常.
        /// </summary>
        public const string Clean = @"delete from billdata_chi where id like 'TAP%'; delete from billdata_fath where id like 'TAP%'; delete from adjust_chi where id like 'TAP%'; delete from adjust_fath where id like 'TAP%';
            delete from fee_chi where id like 'TAP%'; delete from commodity_req_chi where id like 'TAP%'; delete from commodity_req_fath where id like 'TAP%'; update commodity set state='正常' where code like 'TAP%'; delete from fee_fath where id like 'TAP%'; delete from cur_stock where depart like 'TAP%'; delete from account where billid like 'TAP%'; delete from account_client where voucher like 'TAP%';
            delete from pop_info where id like 'TAP%'; delete from msadjust_chi where id like 'TAP%'; delete from msadjust_fath where id like 'TAP%'; delete from client_comm where client like 'TAP%'; delete from batch_comm where billid like 'TAP%'; delete from sell_data where depart like 'TAP%';
            delete from commodity where code like 'TAP%'; delete from sys_depart where code like 'TAP%'; delete from batch_client where code like 'TAP%';";

        /// <summary>
        /// xUnit builds this once for the class through IClassFixture, before its first test. The
        /// departments, goods and client inserted here are shared by every test and are removed
        /// only by Dispose after the last one.
        /// </summary>
        public ApprovalFixture()
        {
            SignIn();
            // Clean runs ahead of the inserts in the same call, so rows left by a run that stopped
            // midway cannot clash with these keys. On failure the assertion shows ErrorMessage.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','TAPD','审核测试部','0001','0001','S2'),('100001','TAPE','审核测试二部','0001','0001','S2');
                insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('TAP01','审核测试饮料','6900000097011','单品','T981',10,9,6,'正常'),('TAP02','审核测试饼干','6900000097028','单品','T981',5,5,3,'正常');
                insert into batch_client(code,name) values('TAPC','审核测试客户');"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Runs the whole of Clean, including the goods, departments and client that the per-test
        /// cleanup leaves in place.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// Sharing the Program collection makes xUnit run these tests one after another with the other
    /// classes in that collection, not in parallel, as they share static Program state and one
    /// database.
    /// </summary>
    [Collection("Program")]
    public class ApprovalTests : IClassFixture<ApprovalFixture>, IDisposable
    {
        /// <summary>
        /// After each test, runs Clean up to the first 'delete from commodity '. The trailing space
        /// keeps commodity_req_chi from matching. Bills, stock, ledgers and promotions go, while
        /// the fixture's departments, goods and client stay for the next test.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(ApprovalFixture.Clean.Substring(0, ApprovalFixture.Clean.IndexOf("delete from commodity ")));

        [Fact]
        public void BatchSaleTakesStockOutChargesTheClientAndIsTakenBack()
        {
            // The bill is written straight into the tables and then opened. It sells 3 of TAP01 to
            // TAPC at 8 with cost 6, out of TAPD, which holds no stock because each test's cleanup
            // empties cur_stock for TAP departments.
            w_bill_batchsale w = Open<w_bill_batchsale>("APP_130206", "TAPPF01", @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,client,operator) values('TAPPF01','100001','批发出库单',curdate(),'0001','0001','TAPD','TAPC','admin');
                insert into billdata_chi(id,code,amount,price,costprice) values('TAPPF01','TAP01',3,8,6);");
            Assert.True(w.ue_verify());
            Assert.True(w.ib_verify);
            // Worked numbers: stock 0 − 3 = −3, cost booked −3 × 6 = −18, and the client is
            // charged 3 × 8 = 24.
            Assert.Equal("-3.000", Get("select sum(amount) from cur_stock where depart='TAPD' and code='TAP01'"));
            Assert.Equal("-18.00", Get("select sum_cost from account where billid='TAPPF01' and resume='批发配送'"));
            Assert.Equal("24.00", Get("select occur_sum from account_client where voucher='TAPPF01' and client='TAPC'"));
            // Taking the approval back must bring the stock sum to zero and remove the client's
            // ledger row, which is expected as an empty string.
            Assert.True(w.ue_cancel());
            Assert.Equal("0.000", Get("select sum(amount) from cur_stock where depart='TAPD' and code='TAP01'"));
            Assert.Equal(string.Empty, Get("select 1 from account_client where voucher='TAPPF01'"));
            w.Close();
        }

        [Fact]
        public void BundlePriceIsBalancedOverItsLinesWhileOneLineHasNoAmountYet()
        {
            // Two lines: TAP01 at 10 with amount 3, and TAP02 at 5 with amount 0.
            w_bill_kbcx w = Open<w_bill_kbcx>("APP_160208", "TAPKB01", @"insert into adjust_fath(id,corpid,organ_code,bill_type,moreitem,startdate,enddate,operator) values('TAPKB01','100001','0001','商品捆绑促销单','',curdate(),date_add(curdate(),interval 7 day),'admin');
                insert into adjust_chi(id,code,price_old,amount,tick) values('TAPKB01','TAP01',10,3,100),('TAPKB01','TAP02',5,0,110);");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "spec_price", "40"); // 捆绑价
            Press(w, "售价平衡");
            // The expected prices keep the old 10 : 5 ratio and are each old price times 40 / 30,
            // where 30 = 10 × 3 + 5 × 0. That gives 13.33 and 6.67, and the line with amount 0
            // still gets a price.
            Assert.Equal("13.33 6.67", w.dw_2.GetItemDecimal(1, "price_new").ToString("0.00") + " " + w.dw_2.GetItemDecimal(2, "price_new").ToString("0.00"));
            w.Dispose();
        }

        [Fact]
        public void PromotionLinesGoToThePromotionTableForTheStoreDepartments()
        {
            // The bill names no department. A pop_info row for TAPD under organ 0001 is expected
            // all the same, with its price taken from price_new.
            w_bill_dlcx w = Open<w_bill_dlcx>("APP_160207", "TAPDL01", @"insert into adjust_fath(id,corpid,organ_code,bill_type,moreitem,startdate,enddate,operator) values('TAPDL01','100001','0001','商品达量促销单','',curdate(),date_add(curdate(),interval 7 day),'admin');
                insert into adjust_chi(id,code,price_new) values('TAPDL01','TAP01',8.5);");
            Assert.True(w.ue_verify());
            Assert.Equal("8.50", Get("select price from pop_info where id='TAPDL01' and depart='TAPD' and code='TAP01' and bill_type='商品达量促销单' and organ='0001'"));
            w.Close();
        }

        [Fact]
        public void QuantityPromotionPostsTheMinimumQuantityOfEachLine()
        {
            // Opened with the module alone, so the bill is made in the window. Its generated id
            // does not match TAP%, which is why the test removes its rows by id at the end.
            w_bill_dlcx w = Open<w_bill_dlcx>("APP_160207");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_2, 1, "code", "TAP01");
            Type(w.dw_2, 1, "price_new", "8.5");
            Type(w.dw_2, 1, "minamou_buy", "3");
            // NextLine opens the second line before row 2 is typed into.
            NextLine(w.dw_2);
            Type(w.dw_2, 2, "code", "TAP02");
            Type(w.dw_2, 2, "price_new", "4");
            Type(w.dw_2, 2, "minamou_buy", "2");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            w.Close();
            // group_concat ordered by code puts both lines in one string. The finally removes the
            // pop_info rows, lines and head even when the assertion fails, since Clean's TAP%
            // patterns would not match this id.
            try { Assert.Equal("TAP01 8.50 3.000,TAP02 4.00 2.000", Get("select group_concat(concat(code,' ',price,' ',minamou_buy) order by code) from pop_info where id='" + ls_id + "' and depart='TAPD'")); }
            finally { Program.zg.ExecuteSQLTransaction("delete from pop_info where id='" + ls_id + "'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';"); }
        }

        [Fact]
        public void FreeOrderPromotionIsApprovedFromItsOwnTables()
        {
            // This promotion lives in msadjust_fath and msadjust_chi rather than the adjust
            // tables, and its line carries only the goods code.
            w_bill_buysend w = Open<w_bill_buysend>("APP_160212", "TAPMF01", @"insert into msadjust_fath(id,corpid,organ_code,bill_type,moreitem,startdate,enddate,operator) values('TAPMF01','100001','0001','免单促销设置单','',curdate(),date_add(curdate(),interval 7 day),'admin');
                insert into msadjust_chi(id,code) values('TAPMF01','TAP01');");
            Assert.True(w.ue_verify());
            Assert.Equal("免单促销设置单", Get("select bill_type from pop_info where id='TAPMF01' and depart='TAPD' and code='TAP01'"));
            w.Close();
        }

        [Fact]
        public void DropDiscountSyncRecomputesTheCostOfItsSalesAtTheLoweredRate()
        {
            // The bill's period runs from 9 days back to yesterday, and the seeded 联营 sale is
            // dated 5 days back, inside it. Its billid matches TAP%, so the per-test cleanup
            // removes it.
            w_bill_dropdisc w = Open<w_bill_dropdisc>("APP_140215", "TAPJD01", @"insert into adjust_fath(id,corpid,organ_code,bill_type,provider,startdate,enddate,operator) values('TAPJD01','100001','0001','降扣申请单','T981',date_add(curdate(),interval -9 day),date_add(curdate(),interval -1 day),'admin');
                insert into adjust_chi(id,code,costprice,cost_new) values('TAPJD01','TAP01',25,22);
                insert into account(corpid,busdate,organ,resume,billid,code,provider,jyfs,amount,sum_price,sum_cost) values('100001',date_add(curdate(),interval -5 day),'0001','销售','TAPJD01','TAP01','T981','联营',1,100,75);");
            Assert.True(w.ue_verify());
            // The right-menu handler is driven with a menu item built only from its text.
            w.RightMenuClicked(new System.Windows.Forms.ToolStripMenuItem("降扣同步销售"), EventArgs.Empty);
            Assert.Equal("78.00", Get("select sum_cost from account where billid='TAPJD01'")); // rate 25 lowered by 3: 100 sold costs 78
            w.Close();
        }

        [Fact]
        public void PromotionEndingBeforeItStartsIsRefused()
        {
            // enddate is the day before startdate.
            w_bill_dlcx w = Open<w_bill_dlcx>("APP_160207", "TAPDL02", @"insert into adjust_fath(id,corpid,organ_code,bill_type,startdate,enddate,operator) values('TAPDL02','100001','0001','商品达量促销单',curdate(),date_add(curdate(),interval -1 day),'admin');
                insert into adjust_chi(id,code,price_new) values('TAPDL02','TAP01',8.5);");
            // The refusal shows in three ways: false from ue_verify, ib_verify left false, and no
            // pop_info row written.
            Assert.False(w.ue_verify());
            Assert.False(w.ib_verify);
            Assert.Equal(string.Empty, Get("select 1 from pop_info where id='TAPDL02'"));
            w.Close();
        }

        [Fact]
        public void ClientPriceBillSetsTheClientsPrice()
        {
            // The client code goes into the head's provider column, and the price is looked up in
            // client_comm under that client.
            w_bill_clientprice w = Open<w_bill_clientprice>("APP_130202", "TAPKT01", @"insert into adjust_fath(id,corpid,organ_code,organ,provider,bill_type,operator) values('TAPKT01','100001','0001','0001','TAPC','客户调价单','admin');
                insert into adjust_chi(id,code,price_old,price_new) values('TAPKT01','TAP01',10,7.5);");
            Assert.True(w.ue_verify());
            Assert.Equal("7.50", Get("select price from client_comm where client='TAPC' and organ='' and code='TAP01'"));
            w.Close();
        }

        [Fact]
        public void DepartmentChangeMovesTheGoodsAndTheirStock()
        {
            // Departments TAPM and TAPN are added for this test only; TAPM holds TAP01's sales row
            // and 4 units costing 24. They match TAP%, so the fixture's Dispose removes them.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','TAPM','审核干货部','0001','0001','M1','是'),('100001','TAPN','审核散货部','0001','0001','M1','是');
                insert into sell_data(organ,depart,busdate,code) values('0001','TAPM',curdate(),'TAP01');
                insert into cur_stock(organ,depart,code,amount,sum_cost) values('0001','TAPM','TAP01',4,24);"), Program.zg.ErrorMessage);
            w_bill_depart_modify w = Open<w_bill_depart_modify>("APP_130129");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, 1, "organ", "0001");
            Type(w.dw_2, 1, "code", "TAP01");
            // The source department is filled in once the code is typed; TAPM is where the goods'
            // sales and stock are.
            Assert.Equal("TAPM", w.dw_2.GetItemString(1, "item_source"));
            Type(w.dw_2, 1, "item_target", "TAPN");
            Assert.True(w.ue_verify());
            // A distinct list of exactly TAPN means no sales row of TAP01 is left under TAPM, and
            // all 4 units are expected under TAPN.
            Assert.Equal("TAPN", Get("select group_concat(distinct depart) from sell_data where code='TAP01'"));
            Assert.Equal("4.000", Get("select sum(amount) from cur_stock where depart='TAPN' and code='TAP01'"));
            w.Close();
            // The generated id does not match TAP%, so this bill's rows are removed here by id.
            Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void BatchRateBillSetsTheMarkupOfEachStore()
        {
            // moreitem lists store codes between commas. The rate is expected in batch_comm with
            // that store, 0001, in its provider column.
            w_bill_batchrate w = Open<w_bill_batchrate>("APP_140206", "TAPJD01", @"insert into adjust_fath(id,corpid,organ_code,bill_type,type,moreitem,operator) values('TAPJD01','100001','0001','批发配送加点设置','商品编号',',0001,','admin');
                insert into adjust_chi(id,code,price_new) values('TAPJD01','TAP01',12);");
            Assert.True(w.ue_verify());
            Assert.Equal("12.00", Get("select rate from batch_comm where bill_type='批发配送加点设置' and type='商品编号' and provider='0001' and code='TAP01'"));
            w.Close();
        }

        [Fact]
        public void ClientFeeIsChargedToTheClientAccount()
        {
            // Two fee lines for TAPC: 30 + 20 = 50 is the sum_fee expected on the client's ledger
            // row.
            w_bill_client_fee w = Open<w_bill_client_fee>("APP_180192", "TAPFY01", @"insert into fee_fath(id,corpid,organ_code,organ,bill_type,busdate,operator) values('TAPFY01','100001','0001','0001','客户费用收取登记单',curdate(),'admin');
                insert into fee_chi(id,provider,feecode,money) values('TAPFY01','TAPC','01',30),('TAPFY01','TAPC','02',20);");
            Assert.True(w.ue_verify());
            Assert.Equal("50.00", Get("select sum_fee from account_client where voucher='TAPFY01' and client='TAPC'"));
            w.Close();
        }

        [Fact]
        public void GoodsStillInStockAreNotDeleted()
        {
            // One unit of TAP01 in TAPD is seeded ahead of the deletion request, so the goods are
            // still in stock.
            w_bill_commodity_delete w = Open<w_bill_commodity_delete>("APP_130122", "TAPSC01", @"insert into cur_stock(organ,depart,code,amount,sum_cost) values('0001','TAPD','TAP01',1,6);
                insert into commodity_req_fath(id,corpid,bill_type,organ_code,operator) values('TAPSC01','100001','资料删除申请单','0001','admin');
                insert into commodity_req_chi(id,code,name) values('TAPSC01','TAP01','审核测试饮料');");
            Assert.False(w.ue_verify());
            Assert.Equal("正常", Get("select state from commodity where code='TAP01'"));
            // Clearing the stock directly lifts the block, and the same window's ue_verify is
            // called again. The 删除 state it sets is put back to 正常 by the per-test cleanup.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from cur_stock where depart='TAPD'"));
            Assert.True(w.ue_verify());
            Assert.Equal("删除", Get("select state from commodity where code='TAP01'"));
            w.Close();
        }
    }
}
