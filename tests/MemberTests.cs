// Member and promotion settings behind the licence check: bills put in by the test and approved in their windows (points rules, rebate and pick-up goods, promotions listed by their type with their own lines, stopped), and the DM, promotion, sales and token lists showing the test's rows.
using System;
using System.Linq;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, department TMBD of store 0001, commodity TMB01 and card type TMBV.</summary>
    public class MemberFixture : IDisposable
    {
        /// <summary>
        /// Deletes by prefix everything the tests put in: TMB ids, codes, departments and card
        /// types, TP4 promotion and report rows, and token type TMBX. Notice bills whose billid
        /// starts with TP4 lose their lines, found through their head ids, before their heads.
        /// </summary>
        public const string Clean = @"delete from adjust_chi where id like 'TMB%'; delete from adjust_fath where id like 'TMB%'; delete from pop_info where id like 'TMB%'; delete from salefq_info where billid like 'TMB%'; delete from salefq_chi where id like 'TMB%'; delete from salefq_fath where id like 'TMB%'; delete from vip_integral_sort where billid like 'TMB%';
            delete from account where billid like 'TMB%'; delete from sell_chi where id like 'TMB%'; delete from sell_fath where id like 'TMB%'; delete from sell_data where depart like 'TMB%'; delete from sys_token where type='TMBX'; delete from campus_list where card_face like 'TMB%'; delete from vip_integral_set where sort like 'TMB%'; delete from commodity where code like 'TMB%'; delete from sys_depart where code like 'TMB%'; delete from vip_type where type like 'TMB%';
            delete from adjust_chi where id in (select id from adjust_fath where billid like 'TP4%'); delete from adjust_fath where billid like 'TP4%'; delete from adjust_chi where id like 'TP4%'; delete from adjust_fath where id like 'TP4%'; delete from pop_info where id like 'TP4%'; delete from sell_data where code like 'TP4%'; delete from salefq_info where billid like 'TP4%'; delete from sell_waste_disc where receipt like 'TP4%'; delete from salefq_fath where id like 'TP4%';";

        /// <summary>
        /// The Clean deletes run first in the same transaction, so a run left half done earlier
        /// still lets the inserts succeed. TMB01 gets price 10, memprice 9 and costprice 6, which
        /// the goods tests read back.
        /// </summary>
        public MemberFixture()
        {
            SignIn();
            Program.OrganInfo["OrganDic"] = Program.zg.GetSQLJSon("select * from sys_organ order by code"); // as Program keeps the stores, for the notice bills of a stop
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','TMBD','会员测试部','0001','0001','S2');
                insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('TMB01','会员测试牛奶','6900000096011','单品','TMBP',10,9,6,'正常');
                insert into vip_type(type,name) values('TMBV','会员测试金卡');"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// The cleanup's result is ignored, so a failed delete does not fail the test run.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    [Collection("Program")]
    public class MemberTests : IClassFixture<MemberFixture>
    {
        /// <summary>
        /// Placeholders: {0} id, {1} bill_type, {2} provider, {3} type; dates run from today to
        /// seven days on. For example, string.Format(Head, "TMBJB01", "会员卡加倍积分单", "卡类", "") stores
        /// provider 卡类 and an empty type.
        /// </summary>
        const string Head = "insert into adjust_fath(id,corpid,organ_code,bill_type,provider,type,moreitem,startdate,enddate,operator) values('{0}','100001','0001','{1}','{2}','{3}','',curdate(),date_add(curdate(),interval 7 day),'admin');";

        /// <summary>
        /// A card-type multiple of 0 is refused. Once the line holds 2, verifying writes a points
        /// rule for TMBV with an empty sort.
        /// </summary>
        [Fact]
        public void DoublePointsOfACardTypeGoToThePointsRulesAndNeedAMultiple()
        {
            w_bill_integral_set w = Open<w_bill_integral_set>("APP_170181", "TMBJB01", string.Format(Head, "TMBJB01", "会员卡加倍积分单", "卡类", "") + "insert into adjust_chi(id,code,integral) values('TMBJB01','TMBV',0);");
            Assert.False(w.ue_verify());
            // The multiple is changed in the database, not in the grid, so ue_query must reload
            // the bill before the second verify.
            Assert.True(Program.zg.ExecuteSQLTransaction("update adjust_chi set integral=2 where id='TMBJB01'"));
            Assert.True(w.ue_query(new g.xdic("id", "TMBJB01"), null, true));
            Assert.True(w.ue_verify());
            // The card-type rule is keyed by type TMBV, an empty sort and the bill id; a multiple
            // of 2 prints as 2.00.
            Assert.Equal("2.00", Get("select integral from vip_integral_sort where type='TMBV' and sort='' and billid='TMBJB01'"));
            w.Close();
        }

        [Fact]
        public void DoublePointsOfAnItemGoToThePointsRulesOfTheCardType()
        {
            // Provider 商品 with type TMBV makes the rule per item: the commodity code TMB01 goes
            // into sort, with multiple 3.
            w_bill_integral_infoxx w = Open<w_bill_integral_infoxx>("APP_170183", "TMBBJ01", string.Format(Head, "TMBBJ01", "商品加倍积分单", "商品", "TMBV") + "insert into adjust_chi(id,code,integral) values('TMBBJ01','TMB01',3);");
            Assert.True(w.ue_verify());
            Assert.Equal("3.00", Get("select integral from vip_integral_sort where type='TMBV' and sort='TMB01'"));
            w.Close();
        }

        [Fact]
        public void MemberSpecialPriceGoesToThePromotionGoods()
        {
            w_bill_hycx w = Open<w_bill_hycx>("APP_170101", "TMBHT01", string.Format(Head, "TMBHT01", "商品会员特价", "", "TMBV") + "insert into adjust_chi(id,code,price_old,price_new) values('TMBHT01','TMB01',10,8);");
            Assert.True(w.ue_verify());
            // The member special price posts price 0 with memprice 8, the line's price_new, and
            // keeps the bill type.
            Assert.Equal("0.00 8.00 商品会员特价", Get("select concat(price,' ',memprice,' ',bill_type) from pop_info where id='TMBHT01' and code='TMB01'"));
            w.Close();
        }

        [Fact]
        public void CardClassDiscountShowsInTheMemberDiscountList()
        {
            w_bill_vipagio b = Open<w_bill_vipagio>("APP_170104", "TMBKL01", string.Format(Head, "TMBKL01", "会员卡类折扣促销", "", "TMBV") + "insert into adjust_chi(id,code,price_old,price_new) values('TMBKL01','TMB01',10,9);");
            Assert.True(b.ue_verify());
            b.Close();
            w_repo_vipagio w = Open<w_repo_vipagio>("APP_170112");
            // An empty xdic queries with no conditions; the approved bill must still appear in the
            // list.
            Assert.True(QueryInDialog(w, new g.xdic()));
            Assert.True(w.dw_main.FindRow("billid='TMBKL01'", 1, w.dw_main.RowCount) > 0);
            w.Close();
        }

        [Fact]
        public void CardClassPromotionsPostTheirCardClassAndARebateRateAloneIsApproved()
        {
            w_bill_vipagio b = Open<w_bill_vipagio>("APP_170104");
            Assert.True(b.ue_addtive());
            string ls_discount = b.is_billid;
            // Provider 商品折扣 makes the lines goods; vip_type names the card class posted with each
            // line.
            Type(b.dw_1, b.dw_1.il_CurrentRow, "provider", "商品折扣");
            Type(b.dw_1, b.dw_1.il_CurrentRow, "vip_type", "TMBV");
            Assert.Equal(1, b.dw_2.RowCount); // the type chosen keeps the new bill's line
            Type(b.dw_2, 1, "code", "TMB01");
            Type(b.dw_2, 1, "price_new", "9");
            Assert.True(b.ue_save());
            Assert.True(b.ue_verify());
            b.Close();
            w_bill_hyklfl w = Open<w_bill_hyklfl>("APP_170105");
            Assert.True(w.ue_addtive());
            string ls_rebate = w.is_billid;
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "商品折扣");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "vip_type", "TMBV");
            Assert.Equal(1, w.dw_2.RowCount);
            Type(w.dw_2, 1, "code", "TMB01");
            Type(w.dw_2, 1, "agio", "5");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            w.Close();
            // The bill ids come from the windows, so Clean's prefixes need not match them. The
            // finally deletes both bills' promotion rows, lines and heads by id.
            try
            {
                // The discount posts price 9 for TMBV in TMBD. The rebate posts bill type 会员卡类返利
                // with agio 5 and no price of its own.
                Assert.Equal("9.00 TMBV", Get("select concat(price,' ',vip_type) from pop_info where id='" + ls_discount + "' and depart='TMBD' and code='TMB01'"));
                Assert.Equal("会员卡类返利 5.00 TMBV", Get("select concat(bill_type,' ',agio,' ',vip_type) from pop_info where id='" + ls_rebate + "' and depart='TMBD' and code='TMB01'"));
            }
            finally { Program.zg.ExecuteSQLTransaction(string.Format("delete from pop_info where id in ('{0}','{1}'); delete from adjust_chi where id in ('{0}','{1}'); delete from adjust_fath where id in ('{0}','{1}');", ls_discount, ls_rebate)); }
        }

        [Fact]
        public void CardClassSupplierDiscountOfARateAloneIsApprovedForTheSuppliersGoods()
        {
            // U8 suppliers and goods are cleared before the inserts and again in finally.
            const string clean = "delete from commodity where code like 'U8%'; delete from provider where code like 'U8%'; delete from pop_info where code like 'U8%';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into provider(code,name,jyfs) values('U8P1','卡类测试供应商一','经销'),('U8P2','卡类测试供应商二','经销');
                insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('U8G1','卡类测试甲','U8B1','单品','U8P1',10,9,6,'正常'),('U8G2','卡类测试乙','U8B2','单品','U8P1',20,18,12,'正常'),('U8G3','卡类测试丙','U8B3','单品','U8P2',5,5,3,'正常');"), Program.zg.ErrorMessage);
            w_bill_vipagio w = Open<w_bill_vipagio>("APP_170104"); // 会员卡类折扣促销
            System.Collections.Generic.List<string> ids = new System.Collections.Generic.List<string>();
            try
            {
                Assert.True(w.ue_addtive());
                ids.Add(w.is_billid);
                Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "供应商折扣");
                Type(w.dw_1, w.dw_1.il_CurrentRow, "vip_type", "TMBV");
                // In 供应商折扣 mode the code column takes supplier codes and each line carries only a
                // rate.
                Type(w.dw_2, 1, "code", "U8P1");
                Type(w.dw_2, 1, "agio", "90");
                NextLine(w.dw_2);
                Type(w.dw_2, 2, "code", "U8P2");
                Type(w.dw_2, 2, "agio", "80");
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                // Each of a supplier's goods is posted in 000101 at price times rate. U8G1 gives
                // 10 × 90/100 = 9.00, U8G2 gives 20 × 90% = 18.00, U8G3 of U8P2 gives 5 × 80% =
                // 4.00.
                Assert.Equal("U8G1 9.00 90.00 TMBV|U8G2 18.00 90.00 TMBV|U8G3 4.00 80.00 TMBV", Get("select group_concat(concat(code,' ',price,' ',agio,' ',vip_type) order by code separator '|') from pop_info where id='" + ids[0] + "' and depart='000101'"));
                // a goods line still wants its price: a rate alone is refused there
                Assert.True(w.ue_addtive());
                ids.Add(w.is_billid);
                // Switches the new bill to goods lines, where verification needs a new price as
                // well as a rate.
                Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "商品折扣");
                Type(w.dw_2, 1, "code", "U8G1");
                Type(w.dw_2, 1, "agio", "90");
                Assert.True(w.ue_save());
                Assert.False(w.ue_verify());
            }
            finally
            {
                w.Close();
                // The ids are joined with "','" inside the quotes: two ids X and Y give ('X','Y'),
                // one id gives ('X').
                Program.zg.ExecuteSQLTransaction(clean + string.Format("delete from adjust_chi where id in ('{0}'); delete from adjust_fath where id in ('{0}');", string.Join("','", ids)));
            }
        }

        [Fact]
        public void CouponIssuingGoodsAreInForceForTheDepartmentOnceApproved()
        {
            w_bill_sortfq w = Open<w_bill_sortfq>("APP_160261", "TMBCQ01", @"insert into salefq_fath(id,bill_type,type,organ_code,depart,startdate,enddate) values('TMBCQ01','商品促销送券设置','送券','0001','TMBD',curdate(),date_add(curdate(),interval 7 day));
                insert into salefq_chi(id,code,price) values('TMBCQ01','TMB01',50);");
            Assert.True(w.ue_verify());
            // Verifying puts the coupon goods into salefq_info for department TMBD with threshold
            // 50.
            Assert.Equal("TMBD 50.00", Get("select concat(depart,' ',price) from salefq_info where billid='TMBCQ01' and code='TMB01'"));
            w.Close();
        }

        [Fact]
        public void RebatePaymentDiscountGoesToThePromotionGoodsOfTheStore()
        {
            w_bill_vippre w = Open<w_bill_vippre>("APP_170106", "TMBFZ01", string.Format(Head, "TMBFZ01", "会员返利支付设置", "商品", "TMBV") + "insert into adjust_chi(id,code,agio) values('TMBFZ01','TMB01',80);");
            Assert.True(w.ue_verify());
            // The rebate payment setting posts its bill type with agio 80 for TMB01 in TMBD.
            Assert.Equal("会员返利支付设置 80.00", Get("select concat(bill_type,' ',agio) from pop_info where id='TMBFZ01' and depart='TMBD' and code='TMB01'"));
            w.Close();
        }

        [Fact]
        public void RedemptionRuleGivesTheGoodsItsPointsInTheStoreForTheBillsDays()
        {
            try
            {
                // The TT5 prefix is outside Clean, so the finally removes integral_info and the
                // bill itself.
                w_bill_integral_comm w = Open<w_bill_integral_comm>("APP_170110", "TT5DH01", string.Format(Head, "TT5DH01", "商品积分兑换规则设定", "", "") + "insert into adjust_chi(id,code,integral) values('TT5DH01','TMB01',50);");
                Assert.True(w.ue_verify());
                // The rule takes effect in store 0001 from today, with 50 as spec_price and the
                // bill id as billid.
                Assert.Equal("50.00 TT5DH01", Get("select concat(spec_price,' ',billid) from integral_info where organ='0001' and code='TMB01' and startdate=curdate()"));
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from integral_info where billid='TT5DH01'; delete from adjust_chi where id='TT5DH01'; delete from adjust_fath where id='TT5DH01';"); }
        }

        /// <summary>A new bill of the window with two levels typed under the two titles (the second begun by Enter) after a goods code typed into 编码, approved: the lines as saved.</summary>
        static string TwoLevelsApproved<T>(string as_module, string as_title1, string as_title2) where T : w_basic_bill
        {
            T w = Open<T>(as_module);
            Assert.True(w.ue_addtive());
            // Columns are named by the callers through their grid titles; the column names these
            // titles give are used in the typing and the SQL.
            string ls_col1 = Titled(w.dw_2, as_title1), ls_col2 = Titled(w.dw_2, as_title2);
            ClickCell(w.dw_2, 1, "code");
            PressEnter(w.dw_2, "TMB01"); // the level's number is the window's: the cell opens no edit
            Type(w.dw_2, 1, ls_col1, "100");
            Type(w.dw_2, 1, ls_col2, "5");
            NextLine(w.dw_2);
            Type(w.dw_2, 2, ls_col1, "200");
            Type(w.dw_2, 2, ls_col2, "12");
            Assert.True(w.ue_verify());
            // Reads each line as code:first:second, rounded and ordered by code. The level numbers
            // become the codes, for example "001:100:5,002:200:12".
            string ls_lines = Get(string.Format("select group_concat(concat(code,':',round({1}),':',round({2})) order by code) from adjust_chi where id='{0}'", w.is_billid, ls_col1, ls_col2));
            Assert.Equal("系统管理员", Get("select verifier from adjust_fath where id='" + w.is_billid + "'"));
            // The bill id is generated, so the lines and head are deleted here before returning;
            // Clean's prefixes need not match them.
            Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='" + w.is_billid + "'; delete from adjust_fath where id='" + w.is_billid + "';");
            w.Close();
            return ls_lines;
        }

        [Fact]
        public void PointsPaymentSettingTakesTwoLevelsAndIsApproved()
        {
            // Two levels come back as 001 with 100 points for 5 yuan and 002 with 200 for 12.
            Assert.Equal("001:100:5,002:200:12", TwoLevelsApproved<w_bill_integral_pay>("APP_170184", "积分", "抵扣金额(元)"));
        }

        [Fact]
        public void RebateRedemptionRuleTakesTwoLevelsAndIsApproved()
        {
            // A new rule is of the type 返利 by default (DefaultType): its lines are levels.
            Assert.Equal("001:100:5,002:200:12", TwoLevelsApproved<w_bill_integral_comm>("APP_170110", "兑换积分", "返利金额"));
        }

        [Fact]
        public void PickUpGoodsGoToThePromotionGoodsOfTheStore()
        {
            // Verifying the pick-up setting posts TMB01 into TMBD under bill type 会员提货设置.
            w_bill_thk w = Open<w_bill_thk>("APP_170108", "TMBTH01", string.Format(Head, "TMBTH01", "会员提货设置", "", "") + "insert into adjust_chi(id,code,amount) values('TMBTH01','TMB01',3);");
            Assert.True(w.ue_verify());
            Assert.Equal("会员提货设置", Get("select bill_type from pop_info where id='TMBTH01' and depart='TMBD' and code='TMB01'"));
            w.Close();
        }

        [Fact]
        public void DmReportShowsTheSalesOfTheDmGoodsOfTheChosenBill()
        {
            // Two DM bills on the same goods at 8 and 9, plus one sale of 3 for 24 today in TMBD
            // booked in account.
            Assert.True(Program.zg.ExecuteSQLTransaction(string.Format(Head, "TMBDM01", "商品DM登记单", "", "") + string.Format(Head, "TMBDM02", "商品DM登记单", "", "") + @"insert into adjust_chi(id,code,name,price_old,price_new) values('TMBDM01','TMB01','会员测试牛奶',10,8),('TMBDM02','TMB01','会员测试牛奶',10,9);
                insert into account(corpid,busdate,organ,depart,resume,billid,code,amount,sum_price) values('100001',curdate(),'0001','TMBD','销售','TMBXS01','TMB01',3,24);"));
            w_repo_dminfo w = Open<w_repo_dminfo>("APP_160227");
            // the bill chosen in the list narrows the report to it
            w.dw_tree.il_CurrentRow = w.dw_tree.FindRow("billid='TMBDM01'", 1, w.dw_tree.RowCount);
            // Today's query covers the sale. Only the chosen bill TMBDM01 may be reported, with
            // the sale's 24, while TMBDM02 is absent.
            Assert.True(QueryInDialog(w, new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today)));
            int li_row = w.dw_main.FindRow("billid='TMBDM01'", 1, w.dw_main.RowCount);
            Assert.True(li_row > 0);
            Assert.Equal(24m, w.dw_main.GetItemDecimal(li_row, "sum_price"));
            Assert.Equal(0, w.dw_main.FindRow("billid='TMBDM02'", 1, w.dw_main.RowCount));
            w.Close();
        }

        [Fact]
        public void SecondDiscountQueryListsOnlyItsBillsOfTheDaysEachWithItsOwnLines()
        {
            // Three second-discount bills on business dates of 3, 4 and 5 March 2003, plus a
            // special price on the 3rd. A query for the 3rd to the 4th drops TP4EC03 by date and
            // TP4TJ01 by type, leaving 2 rows.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into adjust_fath(id,corpid,organ_code,bill_type,busdate,startdate,enddate) values('TP4EC01','100001','0001','商品二次打折','2003-03-03',curdate(),curdate()),('TP4EC02','100001','0001','商品二次打折','2003-03-04',curdate(),curdate()),('TP4EC03','100001','0001','商品二次打折','2003-03-05',curdate(),curdate()),('TP4TJ01','100001','0001','商品特价促销单','2003-03-03',curdate(),curdate());
                insert into adjust_chi(id,code,price_new) values('TP4EC01','TP4C1',8),('TP4EC02','TMB01',7);"));
            w_bill_agioec w = Open<w_bill_agioec>("APP_160204");
            Assert.True(QueryBills(w, new g.xdic("startdate", new DateTime(2003, 3, 3), "enddate", new DateTime(2003, 3, 4))));
            Assert.Equal(2, w.dw_1.RowCount);
            foreach (string ls_id in new[] { "TP4EC01", "TP4EC02" })
            {
                // Each bill's row in dw_1 is found within the two listed rows and passed to the
                // focus handler, which must load that bill and its own first line.
                w.dw_tree_RowNumberFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_1.FindRow("id='" + ls_id + "'", 1, 2)));
                Assert.Equal(ls_id, w.is_billid);
                Assert.Equal(ls_id == "TP4EC01" ? "TP4C1" : "TMB01", w.dw_2.GetItemString(1, "code"));
            }
            // The last bill focused, TP4EC02, is the one verified; its line price 7 reaches
            // pop_info under its bill type.
            Assert.True(w.ue_verify());
            Assert.Equal("7.00 商品二次打折", Get("select concat(price,' ',bill_type) from pop_info where id='TP4EC02' and code='TMB01'"));
            w.Close();
        }

        [Fact]
        public void RebateBillTakesTheGoodsOfATypedBarcodeIntoThePromotionGoods()
        {
            w_bill_flcx w = Open<w_bill_flcx>("APP_160214");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // A barcode typed as the code is replaced by the commodity TMB01, whose price then
            // posts for TMBD.
            Type(w.dw_2, 1, "code", "6900000096011");
            Assert.Equal("TMB01", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "price_new", "9");
            Assert.True(w.ue_verify());
            Assert.Equal("9.00", Get("select price from pop_info where id='" + ls_id + "' and depart='TMBD' and code='TMB01'"));
            Program.zg.ExecuteSQLTransaction("delete from pop_info where id='" + ls_id + "'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
            w.Close();
        }

        [Fact]
        public void CardPriceBillTakesTheGoodsWithItsSellingPriceAndIsVerifiedIntoThePromotionGoods()
        {
            w_bill_skjg w = Open<w_bill_skjg>("APP_160218");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, w.dw_1.il_CurrentRow, "type", "商品");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "startdate", DateTime.Today.ToString("yyyy-MM-dd")); // a promotion wants its dates
            Type(w.dw_1, w.dw_1.il_CurrentRow, "enddate", DateTime.Today.ToString("yyyy-MM-dd"));
            // Row 1 is inserted only when the new bill opened without a line.
            if (w.dw_2.RowCount == 0) w.dw_2.InsertRow(0);
            Type(w.dw_2, 1, "code", "TMB01");
            // Choosing the goods fills price_old with its selling price 10.
            Assert.Equal(10m, w.dw_2.GetItemDecimal(1, "price_old"));
            Type(w.dw_2, 1, "price_new", "8.5");
            Assert.True(w.ue_verify());
            Assert.Equal("8.50", Get("select price from pop_info where id='" + ls_id + "' and bill_type='商品刷卡价格' and code='TMB01'"));
            Program.zg.ExecuteSQLTransaction("delete from pop_info where id='" + ls_id + "'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
            w.Close();
        }

        [Fact]
        public void PromotionListOpensWithTheRunningPromotionsOfTheStore()
        {
            // One promotion runs today and one ended yesterday. The list opens without a query and
            // shows only the running one.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into pop_info(id,depart,code,price,startdate,enddate,bill_type,organ) values('TP4PI01','TMBD','TMB01',8,curdate(),curdate(),'商品特价促销单','0001'),('TP4PI02','TMBD','TMB01',7,date_add(curdate(),interval -9 day),date_add(curdate(),interval -1 day),'商品特价促销单','0001')"));
            w_repo_pop_info w = Open<w_repo_pop_info>("APP_160225");
            Assert.True(w.dw_main.FindRow("billid='TP4PI01'", 1, w.dw_main.RowCount) > 0);
            Assert.Equal(0, w.dw_main.FindRow("billid='TP4PI02'", 1, w.dw_main.RowCount));
            w.Close();
        }

        [Fact]
        public void SpecialPriceFoundByItsBillNumberIsStoppedYesterdayWithANoticeBill()
        {
            // TP4TX01 is an approved special price whose promotion row ran from three days ago to
            // today; TP4TX02 is a second row the billid query must exclude.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into adjust_fath(id,corpid,organ_code,bill_type,startdate,enddate,verifier) values('TP4TX01','100001','0001','商品特价促销单',curdate(),curdate(),'admin');
                insert into adjust_chi(id,code,price_new) values('TP4TX01','TMB01',8);
                insert into pop_info(id,depart,code,price,startdate,enddate,bill_type,organ,kd) values('TP4TX01','TMBD','TMB01',8,date_add(curdate(),interval -3 day),curdate(),'商品特价促销单','0001','TP4K1'),('TP4TX02','TMBD','TMB01',7,curdate(),curdate(),'商品特价促销单','0001','TP4K2');"));
            w_repo_tjxx w = Open<w_repo_tjxx>("APP_160223");
            Assert.True(QueryInDialog(w, new g.xdic("billid", "TP4TX01")));
            Assert.Equal(1, w.dw_main.RowCount);
            // The stop acts on the selected row.
            w.dw_main.SelectRow(1, true);
            // Only a form titled 提示 is answered Yes; any other form is left alone.
            WithDialog<Form>(f => { if (f.Text == "提示") f.DialogResult = DialogResult.Yes; }, () => Assert.True(w.ue_stop()));
            Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), Get("select enddate from pop_info where id='TP4TX01'"));
            // Stopping writes a notice bill whose billid is the stopped bill, of type 特价终止延期单,
            // with TMB01 as its line. Clean removes it by the TP4 billid prefix.
            Assert.Equal("特价终止延期单 TMB01", Get("select concat(f.bill_type,' ',c.code) from adjust_fath f inner join adjust_chi c on c.id=f.id where f.billid='TP4TX01'"));
            w.Close();
        }

        [Fact]
        public void DiscountedSalesReportSumsTheSalesOfTheApprovedPromotionInItsPeriod()
        {
            // TP4C1 sold 2 for 16 today and 5 for 40 yesterday. The promotion runs today only, so
            // a query for today sums 16.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into adjust_fath(id,corpid,organ_code,bill_type,busdate,startdate,enddate,verifier) values('TP4AS01','100001','0001','商品特价促销单',curdate(),curdate(),curdate(),'admin');
                insert into adjust_chi(id,code,name,price_old,price_new) values('TP4AS01','TP4C1','促销测试品',10,8);
                insert into sell_data(organ,depart,busdate,code,amount,sellmoney) values('0001','TMBD',curdate(),'TP4C1',2,16),('0001','TMBD',date_add(curdate(),interval -1 day),'TP4C1',5,40);"));
            w_repo_agio_sell w = Open<w_repo_agio_sell>("APP_160229");
            Assert.True(QueryInDialog(w, new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today)));
            int li_row = w.dw_main.FindRow("id='TP4AS01'", 1, w.dw_main.RowCount);
            Assert.Equal(16m, w.dw_main.GetItemDecimal(li_row, "sellmoney"));
            w.Close();
        }

        [Fact]
        public void OnlineShopReportListsTheGoodsOfTheChosenSettingBill()
        {
            // Two setting bills list the same goods; querying by TP4ES01 must return only its one
            // line.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into salefq_info(billid,code,bill_type,depart,startdate,enddate,price) values('TP4ES01','TMB01','网上商城商品设置','TMBD',curdate(),curdate(),9),('TP4ES11','TMB01','网上商城商品设置','TMBD',curdate(),curdate(),8)"));
            w_repo_eshopcomm w = Open<w_repo_eshopcomm>("APP_160231");
            Assert.True(QueryInDialog(w, new g.xdic("billid", "TP4ES01")));
            Assert.Equal(1, w.dw_main.RowCount);
            Assert.Equal("TMB01", w.dw_main.GetItemString(1, "code"));
            w.Close();
        }

        [Fact]
        public void SpendAndSaveStatisticsShowTheReceiptsOfTheLastWeek()
        {
            // One receipt today and one nine days ago. The default query keeps only today's, with
            // its discount of 10.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sell_waste_disc(selldate,posid,receid,receipt,type,payment,depart,code,amount,sum_sell,discount) values(curdate(),'01','admin','TP4R01','销售','现金','TMBD','TMB01',1,100,10),(date_add(curdate(),interval -9 day),'01','admin','TP4R02','销售','现金','TMBD','TMB01',1,100,10)"));
            w_sell_waste_disc w = Open<w_sell_waste_disc>("APP_160230");
            Assert.True(QueryInDialog(w, new g.xdic()));
            Assert.Equal(10m, w.dw_main.GetItemDecimal(w.dw_main.FindRow("receipt='TP4R01'", 1, w.dw_main.RowCount), "discount"));
            Assert.Equal(0, w.dw_main.FindRow("receipt='TP4R02'", 1, w.dw_main.RowCount));
            w.Close();
        }

        [Fact]
        public void StackedSpecialPriceOfAnItemPutsTheItemOfTheHeadIntoThePromotionGoods()
        {
            w_bill_djcomm w = Open<w_bill_djcomm>("APP_160282");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // A barcode typed into the head's provider cell is replaced by the goods code TMB01.
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "6900000096011");
            Assert.Equal("TMB01", w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "provider"));
            Type(w.dw_2, 1, "amount", "2");
            Assert.Equal("001", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "price_new", "8.5");
            Assert.True(w.ue_verify());
            Assert.Equal("8.50", Get("select price from pop_info where id='" + ls_id + "' and depart='TMBD' and code='TMB01'"));
            Program.zg.ExecuteSQLTransaction("delete from pop_info where id='" + ls_id + "'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
            w.Close();
        }

        [Fact]
        public void StoppedSpendAndSaveBillEndsItsGoodsYesterday()
        {
            w_bill_sortms w = Open<w_bill_sortms>("APP_160262", "TP4MX01", @"insert into salefq_fath(id,bill_type,type,organ_code,depart,startdate,enddate,verifier) values('TP4MX01','商品满省促销设置','满省','0001','TMBD',date_add(curdate(),interval -3 day),date_add(curdate(),interval 7 day),'admin');
                insert into salefq_info(billid,code,bill_type,depart,startdate,enddate) values('TP4MX01','TMB01','商品满省促销设置','TMBD',date_add(curdate(),interval -3 day),date_add(curdate(),interval 7 day));");
            // The stop is confirmed by answering Yes to the form titled 询问; the bill's goods then
            // end yesterday.
            WithDialog<Form>(f => { if (f.Text == "询问") f.DialogResult = DialogResult.Yes; }, () => Assert.True(w.ue_stop()));
            Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), Get("select enddate from salefq_info where billid='TP4MX01'"));
            w.Close();
        }

        /// <summary>
        /// Each case gives the module, the promotion type, the column that holds its benefit, that
        /// value, and the posted text. With an empty gift, concat leaves two spaces, as in "10.00
        /// 满省  0.000".
        /// </summary>
        [Theory]
        [InlineData("APP_160219", "满省", "price", "10", "10.00 满省  0.000")]
        [InlineData("APP_160220", "满送", "gift", "TMB02", "10.00 满送 TMB02 1.000")]
        [InlineData("APP_160221", "送券", "price", "20", "20.00 送券  0.000")]
        public void PromotionOfTwoGoodsIsPostedForTheTillThenStoppedAndExtended(string as_module, string as_type, string as_column, string as_value, string as_posted)
        {
            // TMB02 is inserted by each case and deleted in its finally, so the cases stay
            // independent.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('TMB02','会员测试面包','6900000096028','单品','TMBP',5,5,3,'正常');"), Program.zg.ErrorMessage);
            w_bill_salefq w = Open<w_bill_salefq>(as_module);
            try
            {
                Assert.True(w.ue_addtive());
                Type(w.dw_1, 1, "depart", "TMBD");
                for (int li_row = 1; li_row <= 2; li_row++)
                {
                    if (li_row > 1) NextLine(w.dw_2);
                    // The first goods are entered by barcode and the second by code; both must
                    // resolve to commodity codes.
                    Type(w.dw_2, li_row, "code", li_row == 1 ? "6900000096011" : "TMB02");
                    // The line's costprice 100 is posted as memprice, which is what the check
                    // selects on.
                    Type(w.dw_2, li_row, "costprice", "100");
                    Type(w.dw_2, li_row, as_column, as_value);
                    // A 满送 line also needs an amount of 1 for its gift.
                    if (as_type == "满送") Type(w.dw_2, li_row, "amount", "1");
                }
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
                string ls_id = w.is_billid;
                Assert.Equal(as_posted, Get("select concat(price,' ',type,' ',gift,' ',amount) from salefq_info where billid='" + ls_id + "' and code='TMB01' and depart='TMBD' and memprice=100"));
                // Both goods are posted to end seven days from today, as the bill does.
                Assert.Equal("2", Get("select count(*) from salefq_info where billid='" + ls_id + "' and enddate=date_add(curdate(),interval 7 day)"));
                // The postpone dialog's first DateTimePicker is set 30 days ahead; both posted
                // lines must move to that end date.
                WithDialog<w_postpone>(d => { d.Controls.OfType<DateTimePicker>().First().Value = DateTime.Today.AddDays(30); d.DialogResult = DialogResult.OK; }, () => Assert.True(w.ue_postpone()));
                Assert.Equal("2", Get("select count(*) from salefq_info where billid='" + ls_id + "' and enddate=date_add(curdate(),interval 30 day)"));
                WithDialog<Form>(f => { if (f.Text == "询问") f.DialogResult = DialogResult.Yes; }, () => Assert.True(w.ue_stop()));
                // Stopping ends both lines yesterday, after the postponement.
                Assert.Equal("2", Get("select count(*) from salefq_info where billid='" + ls_id + "' and enddate=date_add(curdate(),interval -1 day)"));
            }
            finally
            {
                w.Close();
                // The cleanup uses w.is_billid after Close. It also removes notice bills whose
                // billid is this bill.
                Program.zg.ExecuteSQLTransaction("delete from salefq_info where billid='" + w.is_billid + "'; delete from salefq_chi where id='" + w.is_billid + "'; delete from salefq_fath where id='" + w.is_billid + "'; delete from adjust_chi where id in (select id from adjust_fath where billid='" + w.is_billid + "'); delete from adjust_fath where billid='" + w.is_billid + "'; delete from commodity where code='TMB02';");
            }
        }

        /// <summary>
        /// as_line fills costprice, price and gift. For 满省 the saving equals the threshold (100,
        /// 100), for 满送 the line gives nothing (price 0, no gift), and 送券 has threshold 0.
        /// Verifying is refused and nothing is posted.
        /// </summary>
        [Theory]
        [InlineData("APP_160219", "商品满省促销", "满省", "100,100,''")]
        [InlineData("APP_160220", "商品满送促销", "满送", "100,0,''")]
        [InlineData("APP_160221", "促销送券设置单", "送券", "0,20,''")]
        public void PromotionWhoseLineGivesNothingOrSavesItsWholeThresholdIsNotApproved(string as_module, string as_bill_type, string as_type, string as_line)
        {
            w_bill_salefq w = Open<w_bill_salefq>(as_module, "TMBMS01", "insert into salefq_fath(id,bill_type,type,organ_code,depart,startdate,enddate) values('TMBMS01','" + as_bill_type + "','" + as_type + "','0001','TMBD',curdate(),curdate()); insert into salefq_chi(id,code,costprice,price,gift) values('TMBMS01','TMB01'," + as_line + ");");
            Assert.False(w.ue_verify());
            Assert.Equal("0", Get("select count(*) from salefq_info where billid='TMBMS01'"));
            w.Close();
            Program.zg.ExecuteSQLTransaction("delete from salefq_chi where id='TMBMS01'; delete from salefq_fath where id='TMBMS01';");
        }

        /// <summary>The toolbar query of a bill sheet through its query window, the conditions typed in.</summary>
        static bool QueryBills(w_basic_bill w, g.xdic conditions)
        {
            // ue_query shows its query window modally, so this runs on Application.Idle while that
            // window waits. It returns early until a visible form titled 查询条件 exists, then types
            // each condition into row 1 of dw_query, dates as yyyy-MM-dd, and accepts.
            EventHandler fill = (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "查询条件" && f.Visible);
                if (dialog == null) return;
                foreach (var kv in conditions) Type(w.dw_query, 1, kv.Key, kv.Value is DateTime ld_day ? ld_day.ToString("yyyy-MM-dd") : kv.Value.ToString());
                dialog.DialogResult = DialogResult.OK;
            };
            // Removed in finally so later idle events do not fill some other dialog of that title.
            Application.Idle += fill;
            try { return w.ue_query(); }
            finally { Application.Idle -= fill; }
        }

        [Fact]
        public void ApprovedRedemptionIsSoldAndListedInTheRedemptionReport()
        {
            w_bill_jfdh b = Open<w_bill_jfdh>("APP_170191", "TMBDH03", @"insert into sell_fath(id,bill_type,organ,export,busdate,vipno) values('TMBDH03','商品积分兑换登记单','0001','TMBD',curdate(),'TMBCARD');
                insert into sell_chi(id,code,amount,integral) values('TMBDH03','TMB01',1,100);");
            Assert.True(b.ue_verify());
            // Verifying the redemption records a sale of 1 of TMB01 in TMBD.
            Assert.Equal("1.000", Get("select amount from sell_data where depart='TMBD' and code='TMB01'"));
            b.Close();
            w_repo_jfdh w = Open<w_repo_jfdh>("APP_170115");
            Assert.True(QueryInDialog(w, new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today)));
            Assert.True(w.dw_main.FindRow("id='TMBDH03'", 1, w.dw_main.RowCount) > 0);
            Program.zg.ExecuteSQLTransaction("delete from sell_chi where id='TMBDH03'; delete from sell_fath where id='TMBDH03';");
            w.Close();
        }

        [Fact]
        public void PointsRedemptionReportSumsTheApprovedRedemptionsOfTheStore()
        {
            // TMBDH01 is approved by admin with 300 points, while TMBDH02 has an empty verifier
            // and 150. Only the approved one is counted, giving one row of 300.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into sell_fath(id,bill_type,organ,busdate,verifier) values('TMBDH01','积分兑换','0001',curdate(),'admin'),('TMBDH02','积分兑换','0001',curdate(),'');
                insert into sell_chi(id,code,amount,integral) values('TMBDH01','TMB01',2,300),('TMBDH02','TMB01',1,150);"));
            w_repo_jfbg_qgl w = Open<w_repo_jfbg_qgl>("APP_170116");
            Assert.True(QueryInDialog(w, new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "code", "TMB01")));
            Assert.Equal(1, w.dw_main.RowCount);
            Assert.Equal(300m, w.dw_main.GetItemDecimal(1, "integral"));
            w.Close();
        }

        [Fact]
        public void PointsRuleOfAStoreCategoryIsSavedAndReadBack()
        {
            w_vip_integral_set w = Open<w_vip_integral_set>("APP_170161");
            // InsertRow(0) appends; the number it returns is the new row typed into.
            int li_row = w.dw_report.InsertRow(0);
            Type(w.dw_report, li_row, "organ", "0001");
            Type(w.dw_report, li_row, "sort", "TMBS");
            Type(w.dw_report, li_row, "integral_line", "10");
            Type(w.dw_report, li_row, "integral", "2");
            Assert.True(w.ue_save());
            Assert.Equal("10.00 2.00", Get("select concat(integral_line,' ',integral) from vip_integral_set where organ='0001' and sort='TMBS'"));
            w.Close();
            // The window is opened afresh so the rule is read from the database, not from the grid
            // that saved it.
            w = Open<w_vip_integral_set>("APP_170161");
            li_row = w.dw_report.FindRow("sort='TMBS'", 1, w.dw_report.RowCount);
            Assert.True(li_row > 0);
            Assert.Equal(10m, w.dw_report.GetItemDecimal(li_row, "integral_line"));
            w.Close();
        }

        [Fact]
        public void CampusCardHoldersAreSavedAndThoseNoLongerListedAreDisabled()
        {
            // TMBC02 is on file but absent from the list saved next.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into campus_list(corpid,card_face,name) values('100001','TMBC02','会员测试旧生')"));
            campus_list w = Open<campus_list>("APP_170111");
            // Reset empties the grid so the saved list holds only the new holder TMBC01.
            w.dw_report.Reset();
            int li_row = w.dw_report.InsertRow(0);
            Type(w.dw_report, li_row, "card_face", "TMBC01");
            Type(w.dw_report, li_row, "name", "会员测试学生");
            Assert.True(w.ue_save());
            // Ordered by card_face, TMBC01 reads 正常 and the dropped TMBC02 reads 禁用.
            Assert.Equal("正常 禁用", Get("select group_concat(state order by card_face separator ' ') from campus_list where card_face like 'TMBC%'"));
            w.Close();
        }

        [Fact]
        public void TokenListShowsTheTokensOfTheStore()
        {
            // A token of store 0001 with type TMBX and an empty parm.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sys_token(corpid,organ,type,parm) values('100001','0001','TMBX','')"));
            w_sys_token_set w = Open<w_sys_token_set>("APP_170202");
            Assert.True(QueryInDialog(w, new g.xdic("organ", "0001")));
            Assert.True(w.dw_main.FindRow("type='TMBX'", 1, w.dw_main.RowCount) > 0);
            Assert.True(QueryInDialog(w, new g.xdic("depart", "000101"))); // a store's token is of no department
            Assert.Equal(0, w.dw_main.RowCount);
            w.Close();
        }
    }
}
