// Supplier fee (one supplier, many suppliers, many stores), shelf fee, supplier picture, price, rebate, special-supply, label-print and fresh slot-price bills, the licence, special-price and store-supplier goods reports, the cashier hand-in bill, the till payments report and the scale PLU list, behind the licence check.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, supplier T96P1 with a contract, licences and a fee item, goods T9601 and T9602 (on the scale), and the payments of cashier T96R.</summary>
    public class ProviderTillFixture : IDisposable
    {
        /// <summary>
        /// Removes every row the fixture and the tests create, keyed by the T96 and TU5 codes, the
        /// cashier T96R and the till T96. Child rows go before their heads: adjust_chi before
        /// adjust_fath, casherror_chi before casherror_fath, and fee_fath rows found through
        /// fee_chi before fee_chi itself. It runs ahead of the inserts and again in Dispose, so
        /// rows left by a run that stopped midway cannot clash with the new inserts.
        /// </summary>
        const string Clean = @"delete from provider where code='T96P1'; delete from commodity where code='T9601'; delete from contract where id='T96HT1'; delete from provider_license where kd like 'T96%'; delete from provider_pics where provider='T96P1';
            delete from code_list where class='55' and code='T96F'; delete from personnel where code='T96R'; delete from receiver where code='T96R'; delete from sell_waste_all where posid='T96';
            delete from account_fee where provider='T96P1'; delete from account_prov where provider='T96P1'; delete from frame_fee where provider='T96P1'; delete from fee_fath where id in (select id from fee_chi where provider='T96P1'); delete from fee_chi where provider='T96P1' or id in (select id from fee_fath where provider='T96P1'); delete from fee_fath where provider='T96P1';
            delete from adjust_chi where id in (select id from adjust_fath where provider='T96P1'); delete from adjust_acc where id in (select id from adjust_fath where provider='T96P1'); delete from pop_info where code like 'T96%'; delete from specicost_info where code like 'T96%'; delete from sell_data where code like 'T96%'; delete from adjust_fath where provider='T96P1'; delete from provider_price where provider='T96P1';
            delete from casherror_chi where id in (select id from casherror_fath where receiver='T96R'); delete from casherror_fath where receiver='T96R'; delete from sh_tld where code like 'T96%'; delete from commodity where code='T9602';
            delete from adjust_chi where id in (select id from adjust_fath where provider='TU5P2'); delete from adjust_fath where provider='TU5P2'; delete from provider where code='TU5P2'; delete from commodity where code='TU501';";

        /// <summary>
        /// Runs once for the whole test class, and every test reads the same rows, so a test that
        /// changes a row, such as the label-print approval raising T9601's price, changes it for
        /// the tests that run after it.
        /// </summary>
        public ProviderTillFixture()
        {
            SignIn();
            // Clean and the inserts go in one transaction, and ErrorMessage is the failure text,
            // so a failed insert shows the database's reason. The till records behind the cashier
            // and report tests are these: on Day, receipt 0001 pays 100 in cash and gives back 10
            // in change, and receipt 0002 pays 50 by 微支付. On the next day, receipt 0003 pays 70 in
            // cash. Cash on Day therefore nets 100 − 10 = 90, and the day's total is 90 + 50 =
            // 140.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into provider(code,corpid,name,jyfs) values('T96P1','100001','测试调料厂','经销');
                insert into provider(code,corpid,name,jyfs) values('TU5P2','100001','测试专柜乙','联营'); insert into commodity(code,name,unit,nature,price,provider,rate) values('TU501','测试围巾','条','联营单品',50,'TU5P2',20);
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider,keepday) values('T9601','测试酱油','6900000096011','瓶','单品',8,5,'T96P1',180),('T9602','测试散装米','','公斤','散货',6,4,'T96P1',90);
                insert into sh_tld(code,plu) values('T9602','96001');
                update commodity set recdate=curdate() where code='T9601'; insert into sell_data(organ,busdate,code,provider,amount) values('0001',curdate(),'T9602','T96P1',1);
                insert into contract(id,corpid,provider) values('T96HT1','100001','T96P1');
                insert into provider_license(kd,provider,id_no,name,enddate) values('T96L1','T96P1','T96-001','营业执照','2020-01-01'),('T96L2','T96P1','T96-002','食品流通许可证','2099-01-01');
                insert into code_list(corpid,class,code,name,unit,option1) values('100001','55','T96F','测试促销费','元',200);
                insert into personnel(corpid,code,name,nature,organ,type) values('100001','T96R','收银员丙','收银员','0001','职员');
                insert into receiver(code,name,organ) values('T96R','收银员丙','0001');
                insert into sell_waste_all(selldate,posid,receid,receipt,type,payment,depart,sum_sell) values('2026-04-01 09:00:00','T96','T96R','0001','付款','现金','000101',100),
                  ('2026-04-01 09:00:00','T96','T96R','0001','找钱','现金','000101',-10),('2026-04-01 10:00:00','T96','T96R','0002','付款','微支付','000101',50),('2026-04-02 10:00:00','T96','T96R','0003','付款','现金','000101',70);"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Its result is not asserted, so a failed cleanup goes unnoticed here; the next fixture's
        /// Clean removes the rows again.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// In the xUnit collection "Program", so these tests never run in parallel with the other
    /// classes of that collection that use the same Program.zg connection.
    /// </summary>
    [Collection("Program")]
    public class ProviderTillTests : IClassFixture<ProviderTillFixture>
    {
        /// <summary>
        /// The day of the fixture's first three till records; the next-day record falls outside a
        /// query of Day alone.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 4, 1);

        /// <summary>
        /// Reads a single value; the tests build it with concat or group_concat so one equality
        /// checks several columns or rows at once.
        /// </summary>
        static string Sql(string as_sql) => Program.zg.GetString(as_sql);

        [Fact]
        public void SupplierFeeBillIsVerifiedIntoTheFeeLedgerAndReopened()
        {
            w_bill_fee_prov w = Open<w_bill_fee_prov>("APP_140115");
            Assert.True(w.ue_addtive());
            // The id is read right after the add, before the save, and it is still the id the
            // ledger rows carry after verification.
            string ls_id = w.is_billid;
            // Each pair is a column and the text typed into the head's current row, in the order
            // given.
            foreach (var kv in new xdic("provider", "T96P1", "contractid", "T96HT1", "type", "临时费用"))
                Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            // Called on the lines before the code is typed, as every fee bill here does.
            w.DataWindowChildLoadInfo(null, w.dw_2);
            // Typing the fee item code fills feecode with the item's name and sum_paid with its
            // default amount of 200 from the code_list row.
            Type(w.dw_2, 1, "code", "T96F");
            Assert.Equal("测试促销费", w.dw_2.GetItemString(1, "feecode"));
            Assert.Equal(200m, w.dw_2.GetItemDecimal(1, "sum_paid"));
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Verification writes the bill into account_fee under its own id, with money taken
            // from sum_paid.
            Assert.Equal("T96P1|测试促销费|200.00", Sql("select concat(provider,'|',feecode,'|',money) from account_fee where id='" + ls_id + "'"));
            w_bill_fee_prov w2 = Open<w_bill_fee_prov>("APP_140115");
            // A second window opened and queried by the id shows the bill as verified and brings
            // back its line.
            Assert.True(w2.ue_query(new xdic("id", ls_id), null, true));
            Assert.True(w2.ib_verify);
            Assert.Equal("T96F", w2.dw_2.GetItemString(1, "code"));
            w.Close();
            w2.Close();
            w_repo_provider_fee r = Open<w_repo_provider_fee>("APP_140127");
            Assert.True(r.ue_query(new xdic("provider", "T96P1"), null, true));
            // FindRow searches every row of the report for the bill, since other bills of the
            // supplier may also be listed.
            Assert.Equal(200m, r.dw_report.GetItemDecimal(r.dw_report.FindRow("billid='" + ls_id + "'", 1, r.dw_report.RowCount), "money"));
            r.Close();
        }

        // A fee bill of the test supplier and contract with the fee item typed as its line, saved in the window of its menu row; its id.
        static string FeeBill<T>(string as_module) where T : w_bill_fee_prov
        {
            // T is the subclass whose window the menu row opens; the constraint lets the same
            // typing serve w_bill_fee_prov1.
            T w = Open<T>(as_module);
            Assert.True(w.ue_addtive());
            foreach (var kv in new xdic("provider", "T96P1", "contractid", "T96HT1", "type", "临时费用"))
                Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            w.DataWindowChildLoadInfo(null, w.dw_2);
            Type(w.dw_2, 1, "code", "T96F");
            Assert.True(w.ue_save());
            string ls_id = w.is_billid;
            // The window is closed before the id is returned, so each call leaves no window open.
            w.Close();
            return ls_id;
        }

        [Fact]
        public void SecondSupplierFeeBillTakesTheNextIdOfTheSharedPrefixAndIsSaved()
        {
            string ls_first = FeeBill<w_bill_fee_prov>("APP_140115");
            string ls_second = FeeBill<w_bill_fee_prov1>("APP_140116");
            // The second id keeps the first ten characters and adds one to the numeric rest,
            // padded to four digits. For example, a first id ending in 0007 gives a second ending
            // in 0008, so the two windows draw on one counter.
            Assert.Equal(ls_first.Substring(0, 10) + (int.Parse(ls_first.Substring(10)) + 1).ToString("0000"), ls_second);
            // The second window saves its head under its own bill type, 应付供应商费用登记单.
            Assert.Equal("T96P1|应付供应商费用登记单", Sql("select concat(provider,'|',bill_type) from fee_fath where id='" + ls_second + "'"));
        }

        // A bill of the test supplier (and contract, if given) with one line of T9601, typed by its barcode, whose column is set; saved and verified.
        static T SupplierBill<T>(string as_module, string as_column, decimal ad_value, string as_contract = "T96HT1") where T : w_basic_bill
        {
            T w = Open<T>(as_module);
            Assert.True(w.ue_addtive());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "T96P1");
            if (as_contract != null) Type(w.dw_1, w.dw_1.il_CurrentRow, "contractid", as_contract);
            // The barcode is typed, and the next assertion shows that the code column then holds
            // the goods code T9601.
            Type(w.dw_2, 1, "code", "6900000096011");
            Assert.Equal("T9601", w.dw_2.GetItemString(1, "code"));
            // The value is typed through its invariant-free ToString, so 3.5m is typed as 3.5.
            Type(w.dw_2, 1, as_column, ad_value.ToString());
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // The window is returned still open and verified; the caller reads is_billid from it
            // and closes it.
            return w;
        }

        [Fact]
        public void RebateBillIsVerifiedIntoTheSuppliersRateAndReopened()
        {
            w_bill_commodity_rate w = SupplierBill<w_bill_commodity_rate>("APP_140217", "rate", 3.5m);
            string ls_id = w.is_billid;
            // The rate is kept in provider_price for organ '' with the contract id in its id
            // column, so the row of the supplier's contract, not of the bill, is checked.
            Assert.Equal("3.50|T96HT1", Sql("select concat(rate,'|',id) from provider_price where code='T9601' and provider='T96P1' and organ=''"));
            // Reopened loads the saved bill in a fresh window, and its line keeps the typed rate.
            w_bill_commodity_rate w2 = Reopened<w_bill_commodity_rate>("APP_140217", ls_id);
            Assert.Equal(3.5m, w2.dw_2.GetItemDecimal(1, "rate"));
            w.Close();
            w2.Close();
        }

        [Fact]
        public void FreshSlotPriceBillKeepsItsSlotsAndIsVerifiedIntoThePromotionPrices()
        {
            w_bill_freshxs w = Open<w_bill_freshxs>("APP_140218");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "T96P1");
            Type(w.dw_2, 1, "code", "T9602");
            Type(w.dw_2, 1, "price_new", "5");
            Assert.True(w.ue_save());
            // Saving alone writes four adjust_acc rows under the bill id.
            Assert.Equal("4", Sql("select count(*) from adjust_acc where id='" + ls_id + "'"));
            Assert.True(w.ue_verify());
            // After verification, pop_info holds the new price 5 under the bill's id with the bill
            // type 生鲜分时段规则; limit 1 reads one of its T9602 rows.
            Assert.Equal("5.00|生鲜分时段规则", Sql("select concat(price,'|',bill_type) from pop_info where id='" + ls_id + "' and code='T9602' limit 1"));
            w.Close();
        }

        [Fact]
        public void SpecialSupplyPriceBillIsVerifiedIntoTheSpecialPriceRecords()
        {
            w_bill_specicost w = Open<w_bill_specicost>("APP_140210");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "T96P1");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "contractid", "T96HT1");
            // the first line with its 特供价 typed, the second with its 新供价 only
            Type(w.dw_2, 1, "code", "6900000096011");
            Type(w.dw_2, 1, "spec_costprice", "1.8");
            NextLine(w.dw_2);
            Type(w.dw_2, 2, "code", "T9602");
            // The second column's header reads 新供价, the column the second line fills instead of
            // 特供价.
            Assert.Equal("新供价", w.dw_2.Describe("cost_new_t.text"));
            Type(w.dw_2, 2, "cost_new", "3.6");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            w.Close();
            // Both lines land in specicost_info with the contract: T9601 at its typed 1.8, and
            // T9602 at the 3.6 typed as cost_new, both stored to four decimals.
            Assert.Equal("T9601|T96HT1|1.8000,T9602|T96HT1|3.6000", Sql("select group_concat(concat(code,'|',contractid,'|',spec_costprice) order by code) from specicost_info where billid='" + ls_id + "'"));
            w_repo_specicost r = Open<w_repo_specicost>("APP_140220");
            Assert.True(r.ue_query(new xdic("provider", "T96P1"), null, true));
            Assert.Equal(2, r.dw_report.RowCount);
            int li_row = r.dw_report.FindRow("code='T9601'", 1, 2);
            // The decimal is cast to double so that 1.8000 prints as 1.8. The assertion also
            // checks the bill id and the length of kd.
            Assert.Equal(ls_id + "|1.8|36", r.dw_report.GetItemString(li_row, "billid") + "|" + (double)r.dw_report.GetItemDecimal(li_row, "spec_costprice") + "|" + r.dw_report.GetItemString(li_row, "kd").Length);
            r.Close();
        }

        [Fact]
        public void LabelPrintWindowAddsNoBillButVerifiesASavedPriceChange()
        {
            // The setup SQL saves a price-change bill T96TJ1 that raises T9601 from 8 to 9.5 and
            // leaves T9602 at 6. It also adds a promotion T96PO on T9602 that ends five days from
            // now.
            w_bill_printlabel w = Open<w_bill_printlabel>("APP_140201", "T96TJ1", @"insert into adjust_fath(id,corpid,bill_type,organ_code,provider,busdate) values('T96TJ1','100001','商品售价变更单','0001','T96P1',curdate());
                insert into adjust_chi(id,code,price_old,price_new) values('T96TJ1','T9601',8,9.5),('T96TJ1','T9602',6,6);
                insert into pop_info(id,depart,code,price,enddate) values('T96PO','000101','T9602',5,date_add(curdate(),interval 5 day));");
            // The window adds no bill of its own; it only works on bills that already exist.
            Assert.False(w.ue_addtive());
            // 变价单中存在散货特价,是否终止? answered Yes: approved, and the bulk rice's promotion ends yesterday
            WithDialog<Form>(d => { if (d.Text == "提示") d.DialogResult = DialogResult.Yes; }, () => Assert.True(w.ue_verify()));
            // Approving the price change writes the new price into the goods, and later tests see
            // this price.
            Assert.Equal("9.50", Sql("select price from commodity where code='T9601'"));
            Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), Sql("select date_format(enddate,'%Y-%m-%d') from pop_info where id='T96PO'"));
            w.Close();
        }

        [Fact]
        public void StoreSupplierGoodsReportCountsTheSuppliersGoodsSoldUnsoldAndNew()
        {
            w_repo_provider_comm w = Open<w_repo_provider_comm>("APP_140129");
            // For today, T9602 has one sale and T9601 was received today, out of the supplier's
            // two goods, which gives 2|1|1|1.
            Assert.True(QueryInDialog(w, new xdic("provider", "T96P1", "organ", "0001", "startdate", DateTime.Today, "enddate", DateTime.Today)));
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal("2|1|1|1", string.Join("|", new[] { "nums", "coms", "date_1", "nums1" }.Select(c => w.dw_report.GetItemDecimal(1, c))));
            // For yesterday there are no sales and no receipts, so both goods count in the third
            // column: 2|0|2|0.
            Assert.True(QueryInDialog(w, new xdic("provider", "T96P1", "organ", "0001", "startdate", DateTime.Today.AddDays(-1), "enddate", DateTime.Today.AddDays(-1))));
            Assert.Equal("2|0|2|0", string.Join("|", new[] { "nums", "coms", "date_1", "nums1" }.Select(c => w.dw_report.GetItemDecimal(1, c))));
            w.Close();
        }

        [Fact]
        public void SupplierPriceBillIsVerifiedIntoTheSuppliersCostPrice()
        {
            w_bill_provider_price w = SupplierBill<w_bill_provider_price>("APP_140110", "cost_new", 4.5m);
            string ls_id = w.is_billid;
            Assert.Equal("4.5000|T96HT1", Sql("select concat(costprice,'|',id) from provider_price where code='T9601' and provider='T96P1' and organ=''"));
            // The verifier stored on the head is the signed-in operator's name.
            Assert.Equal(w.op_name, Sql("select verifier from adjust_fath where id='" + ls_id + "'"));
            w.Close();
        }

        [Fact]
        public void LicenceReportListsTheSuppliersLicencesAndFiltersTheExpiredOnes()
        {
            w_repo_provider_license w = Open<w_repo_provider_license>("APP_140122");
            Assert.True(w.ue_query(new xdic("provider", "T96P1"), null, true));
            Assert.Equal(2, w.dw_report.RowCount);
            // The handler is called directly with a checked radio button whose Tag is 己过期, as the
            // window's own button would pass it.
            w.radio_CheckedChanged(new RadioButton { Tag = "己过期", Checked = true }, EventArgs.Empty);
            Assert.Equal(1, w.dw_report.RowCount);
            // Only the licence with an end date already past is left.
            Assert.Equal("T96-001", w.dw_report.GetItemString(1, "id_no"));
            w.Close();
        }

        [Fact]
        public void CashierHandInBillTakesTheDaysPaymentsOfTheCashierAndIsVerified()
        {
            w_bill_casherror w = Open<w_bill_casherror>("APP_100108");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // Ids of this bill start with 01JC.
            Assert.StartsWith("01JC", ls_id);
            foreach (var kv in new xdic("busdate", "2026-04-01", "receiver", "T96R", "name", "收银员丙"))
                Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            // 自动检索 fills the lines from the chosen day's till records of the cashier, one line per
            // payment method.
            w.RightMenuClicked("自动检索", EventArgs.Empty);
            Assert.Equal(2, w.dw_2.RowCount);
            // The cash line nets the 100 paid and the −10 of change to 90; the next day's 70 is
            // not taken.
            Assert.Equal(90m, w.dw_2.GetItemDecimal(w.dw_2.FindRow("payment='现金'", 1, w.dw_2.RowCount), "sum_sell"));
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // The bill's total is the 90 in cash plus the 50 of 微支付.
            Assert.Equal("140.00", Sql("select sum_act from casherror_fath where id='" + ls_id + "'"));
            w.Close();
        }

        [Fact]
        public void TillPaymentsReportSumsEachPaymentMethodOfTheDays()
        {
            w_repo_receiver_yj w = Open<w_repo_receiver_yj>("APP_100215");
            // The query covers Day alone on till T96, so the next day's record is left out.
            Assert.True(QueryInDialog(w, new xdic("startdate", Day, "enddate", Day, "posid", "T96")));
            Assert.Equal(2, w.dw_report.RowCount);
            int li_cash = w.dw_report.FindRow("payment='现金'", 1, 2);
            Assert.Equal(90m, w.dw_report.GetItemDecimal(li_cash, "sum_sell"));
            // The two cash records, one payment and one change, both belong to receipt 0001, and
            // the count is 1.
            Assert.Equal(1m, w.dw_report.GetItemDecimal(li_cash, "counts"));
            w.Close();
        }

        [Fact]
        public void ScalePluListGetsTheNextFreePluAndIsWritten()
        {
            w_sh_plu w = Open<w_sh_plu>("APP_100109");
            Assert.True(w.ue_query(new xdic(), null, true));
            // The largest PLU listed before the new row is taken, read through the DataWindow
            // expression max over all rows.
            int li_max = int.Parse(w.dw_report.Describe("evaluate('max(plu for all)',1)"));
            int li_row = w.dw_report.InsertRow(0);
            Type(w.dw_report, li_row, "code", "T9601");
            // Typing the goods code fills bzq from the goods' keepday of 180.
            Assert.Equal(180m, w.dw_report.GetItemDecimal(li_row, "bzq"));
            Assert.True(w.ue_save());
            // If 96001 is the largest PLU listed, T9601 is written with 96002 and a jjfs of 1.
            Assert.Equal((li_max + 1) + "|1", Sql("select concat(plu,'|',jjfs) from sh_tld where code='T9601'"));
            w.Close();
        }

        [Fact]
        public void FeeForManySuppliersBillIsVerifiedIntoTheFeeLedgerUnderItsFeeItem()
        {
            w_bill_fee_item w = Open<w_bill_fee_item>("APP_140118");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // In this bill the fee item and its period go in the head, and the suppliers go on the
            // lines.
            foreach (var kv in new xdic("feecode", "T96F", "feestart", "2026-04-01", "feeend", "2026-04-01"))
                Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            w.DataWindowChildLoadInfo(null, w.dw_2);
            Type(w.dw_2, 1, "provider", "T96P1");
            // Typing the supplier fills the line's contract with the supplier's contract T96HT1.
            Assert.Equal("T96HT1", w.dw_2.GetItemString(1, "contractid"));
            // The typed 150 replaces any default amount, and it is what the ledger gets.
            Type(w.dw_2, 1, "sum_paid", "150");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            Assert.Equal("T96P1|T96HT1|测试促销费|150.00", Sql("select concat(provider,'|',contractid,'|',feecode,'|',money) from account_fee where id='" + ls_id + "'"));
            w_bill_fee_item w2 = Reopened<w_bill_fee_item>("APP_140118", ls_id);
            Assert.Equal("T96P1", w2.dw_2.GetItemString(1, "provider"));
            w.Close();
            w2.Close();
        }

        [Fact]
        public void MultiStoreFeeBillTakesOneFeeForTwoStoresAndBooksEachShareUnderItsStore()
        {
            w_bill_fee_moreorgan w = Open<w_bill_fee_moreorgan>("APP_140117");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            foreach (var kv in new xdic("provider", "T96P1", "contractid", "T96HT1", "type", "临时费用"))
                Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            w.DataWindowChildLoadInfo(null, w.dw_2);
            // Each pass types onto il_CurrentRow, so the Enter pressed in remark must leave the
            // current row on a fresh line for the next store.
            foreach (string ls_organ in new[] { "0002", "0001" })
            {
                Type(w.dw_2, w.dw_2.il_CurrentRow, "code", "T96F");
                Type(w.dw_2, w.dw_2.il_CurrentRow, "organ", ls_organ);
                w.dw_2.SetColumn("remark");
                PressEnter(w.dw_2, "门店" + ls_organ);
            }
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Each store gets the whole 200 of the fee item, not half of it.
            Assert.Equal("0001|测试促销费|200.00,0002|测试促销费|200.00", Sql("select group_concat(concat(organ,'|',feecode,'|',money) order by organ) from account_fee where id='" + ls_id + "'"));
            // The supplier's account rows carry the bill id as voucher, one for each store.
            Assert.Equal("0001|200.00,0002|200.00", Sql("select group_concat(concat(organ,'|',sum_fee) order by organ) from account_prov where voucher='" + ls_id + "'"));
            n_dwobject ldw_lines = Reopened<w_bill_fee_moreorgan>("APP_140117", ls_id).dw_2;
            // The reopened lines are sorted before comparison, since the order they load in is not
            // fixed.
            Assert.Equal("0001,0002", string.Join(",", Enumerable.Range(1, ldw_lines.RowCount).Select(r => ldw_lines.GetItemString(r, "organ")).OrderBy(o => o)));
            w.Close();
        }

        [Fact]
        public void ShelfFeeBillIsVerifiedIntoTheShelfFeeOfItsPeriod()
        {
            w_bill_framefee w = Open<w_bill_framefee>("APP_140119");
            // Holds the id of each bill, in the order the bills were added.
            List<string> ls_ids = new List<string>();
            // two bills in the same sheet, the fee typed in 金额; the second one of the same goods keeps the first's row
            foreach (string[] ls_lines in new[] { new[] { "6900000096011", "200", "T9602", "150" }, new[] { "T9601", "80" } })
            {
                Assert.True(w.ue_addtive());
                ls_ids.Add(w.is_billid);
                Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "T96P1");
                // a typed code is looked up as on the other bills: an unknown one is refused, a barcode gives its goods, name and price
                Type(w.dw_2, 1, "code", "T96XX");
                Assert.True(w.dw_2.IsItemNull(1, "code"));
                for (int i = 0; i < ls_lines.Length; i += 2)
                {
                    if (i > 0) NextLine(w.dw_2);
                    // RowCount is the line just added, so each pair goes onto the last line.
                    Type(w.dw_2, w.dw_2.RowCount, "code", ls_lines[i]);
                    Assert.Equal("1", w.dw_2.Describe("amount.visible"));
                    Type(w.dw_2, w.dw_2.RowCount, "amount", ls_lines[i + 1]);
                }
                // The price is compared with the current price from the database, because another
                // test can change T9601's price.
                Assert.Equal("T9601 测试酱油 " + Sql("select price from commodity where code='T9601'"), w.dw_2.GetItemString(1, "code") + " " + w.dw_2.GetItemString(1, "name") + " " + w.dw_2.GetItemDecimal(1, "price_old").ToString("0.00"));
                Assert.True(w.ue_save());
                Assert.True(w.ue_verify());
            }
            // frame_fee keeps each bill's id in remark. The latest end date is seven days from
            // today.
            Assert.Equal(string.Format("{0}|T9601|200.00,{0}|T9602|150.00,{1}|T9601|80.00|", ls_ids[0], ls_ids[1]) + DateTime.Today.AddDays(7).ToString("yyyy-MM-dd"),
                Sql("select concat(group_concat(concat(remark,'|',code,'|',sum_fee) order by remark,code),'|',max(enddate)) from frame_fee where provider='T96P1'"));
            // The account rows sum each bill: 200 + 150 = 350 for the first and 80 for the second.
            Assert.Equal("350.00,80.00", Sql("select group_concat(sum_fee order by voucher) from account_prov where voucher in ('" + string.Join("','", ls_ids) + "')"));
            // The first bill, reopened, shows the goods code the barcode was turned into.
            Assert.Equal("T9601", Reopened<w_bill_framefee>("APP_140119", ls_ids[0]).dw_2.GetItemString(1, "code"));
            w.Close();
            // 堆头专架费用报表 lists the goods of the approved bills for its supplier
            w_repo_frame_fee r = Open<w_repo_frame_fee>("APP_140128");
            Assert.True(QueryInDialog(r, new xdic("provider", "T96P1")));
            // The report row is found by the second bill's id; its price column holds the 80 fee.
            int li_row = r.dw_report.FindRow("remark='" + ls_ids[1] + "'", 1, r.dw_report.RowCount);
            Assert.Equal("T9601 测试酱油 80.00 " + ls_ids[1], r.dw_report.GetItemString(li_row, "code") + " " + r.dw_report.GetItemString(li_row, "name") + " " + r.dw_report.GetItemDecimal(li_row, "price").ToString("0.00") + " " + r.dw_report.GetItemString(li_row, "remark"));
            r.Close();
        }
            [Fact]
        public void SupplierPictureChosenIsUploadedRecordedAndShownAgain()
        {
            string ls_file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "T96营业执照.jpg");
            // A tiny file with a picture name, whose MD5 becomes the record's key and the stored
            // file's name.
            System.IO.File.WriteAllBytes(ls_file, new byte[] { 0xFF, 0xD8, 0x96, 0x01 });
            string ls_md5 = xapi.md5_file(ls_file);
            // The supplier's row as JSON, passed on to the window the way the menu passes it.
            object lo_providers = Program.zg.GetSQLJSon("select * from provider where code='T96P1' and state='正常'");
            w_main_chrome frame = new w_main_chrome();
            Form lw_host = new Form { IsMdiContainer = true };
            lw_host.Show();
            // As w_basic_column's 供应商证照及合同管理 opens it (w_datum_provider, a w_basic_zgdatum, does not reach that menu), in a shown MDI form.
            Assert.True(frame.OpenChildWindow("w_bill_provider_picture", "M", "供应商证照及合同管理", "T96P1", lo_providers, false, lw_host));
            // Exactly one window of this type must be open among the frame's tabs.
            w_bill_provider_picture w = frame.browserContainer1.TabForms.OfType<w_bill_provider_picture>().Single();
            // What the window keeps of a file chosen in its file dialog, then its save to the server.
            w.pList.Add(new xdic("provider", "T96P1", "kd", ls_md5, "LocalFile", ls_file, "IsNewFile", "YES", "IsModified", "YES", "name", "T96营业执照.jpg", "path", ls_md5 + ".jpg"));
            w.RightMenuClicked(new ToolStripMenuItem("保存证照到服务器"), EventArgs.Empty);
            // Saving writes a provider_pics row keyed by the MD5, with the file's name, type,
            // state and operator.
            Assert.Equal("T96营业执照.jpg|供应商证照|正常|" + w.op_name, Sql("select concat(name,'|',type,'|',state,'|',operator) from provider_pics where provider='T96P1' and kd='" + ls_md5 + "'"));
            // The file is copied under the picture folder of the file root as its MD5 with a .jpg
            // extension.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(SQLDbConnection.FileRoot, "picture", ls_md5 + ".jpg")));
            w.Close();
            Assert.True(frame.OpenChildWindow("w_bill_provider_picture", "M", "供应商证照及合同管理", "T96P1", lo_providers, false, lw_host));
            w_bill_provider_picture w2 = frame.browserContainer1.TabForms.OfType<w_bill_provider_picture>().Single();
            // The window opened again lists the saved picture by its key.
            Assert.Equal(ls_md5, w2.dw_report.GetItemString(1, "kd"));
            lw_host.Dispose();
            frame.Dispose();
        }

        [Fact]
        public void ConsignmentRateBillIsListedAndVerifiedIntoTheGoodsRate()
        {
            w_bill_adjustrate w = Open<w_bill_adjustrate>("APP_140209");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // TU5P2 is a 联营 supplier, and its goods TU501 starts with a rate of 20.
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "TU5P2");
            Type(w.dw_2, 1, "code", "TU501");
            Type(w.dw_2, 1, "cost_new", "18");
            Assert.True(w.ue_save());
            // Querying by id finds the saved bill, and its head is the only row.
            Assert.True(w.ue_query(new xdic("id", ls_id), null, true));
            Assert.Equal(1, w.dw_1.RowCount);
            Assert.True(w.ue_verify());
            // Verification writes the 18 typed as cost_new into the goods' rate.
            Assert.Equal("18.00", Sql("select rate from commodity where code='TU501'"));
            w.Close();
        }
    }
}
