// Commodity, customer, promotion and member-card jobs behind the licence check: records saved and read back, bills and rules created, saved and verified, a card report.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in; the catalogue entry the commodity test looks up.</summary>
    public class GoodsFixture : IDisposable
    {
        /// <summary>
        /// Signs in, loads the store list into OrganInfo, and puts the catalogue commodity T9101
        /// with barcode 6901234567892 in place for the tests that look it up by code or barcode.
        /// </summary>
        public GoodsFixture()
        {
            SignIn();
            // The store list is read in code order into OrganInfo["OrganDic"].
            Program.OrganInfo["OrganDic"] = Program.zg.GetSQLJSon("select * from sys_organ order by code");
            // The result of this script is not asserted. T9102 is removed so the save test can
            // create it again.
            Program.zg.ExecuteSQLTransaction(@"delete from commodity where code in ('T9101','T9102'); delete from comm_barcode where code in ('T9101','T9102');
                insert into commodity(code,name,main_barcode,spec,unit,nature,price,costprice) values('T9101','目录矿泉水','6901234567892','550ml','瓶','单品',2,1.2);");
        }

        /// <summary>
        /// The fixture's T9101 row is left in the database after the run.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The test class shares one sign-in fixture and one local server fixture, whose Port the
    /// catalogue and material tests put into their host options.
    /// </summary>
    public class GoodsTests : IClassFixture<GoodsFixture>, IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture server;
        public GoodsTests(GoodsFixture fixture, AppServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void GoodsPartsAreTakenFromTheMaterialLibraryOfTheMaterialHost()
        {
            // The material row says that package barcode 6901234567915 (T9104) holds 6 of barcode
            // 6901234567908 (T9103).
            const string clean = "delete from commodity where code in ('T9103','T9104'); delete from commodity_chi where id='T9104'; delete from unpointx.commodity_material where mbarcode='6901234567915';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price,costprice) values('T9103','礼盒单瓶','6901234567908','瓶','单品',5,3),('T9104','礼盒','6901234567915','盒','单品',28,17);
                insert into unpointx.commodity_material(mbarcode,cbarcode,amount) values('6901234567915','6901234567908',6);"), Program.zg.ErrorMessage);
            // Switches on SetCommodityChi for this test only; the finally block resets it to empty
            // and removes the rows, even when an assertion fails.
            Program.sys_config["SetCommodityChi"] = "YES";
            try
            {
                // The window runs under options whose MaterialHost is the local server fixture's
                // port.
                WithOptions("[ServerInfo]\r\nMaterialHost=127.0.0.1:" + server.Port + "\r\n", () =>
                {
                    w_datum_commodity_piece w = Open<w_datum_commodity_piece>("APP_130103");
                    Assert.True(w.ue_query(new g.xdic("code", "T9104"), null, true));
                    // Calls the protected OnDoubleClick through reflection, which raises the
                    // label's DoubleClick event just as a real double-click would.
                    typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w.label1, new object[] { EventArgs.Empty }); // a double-click on the label
                    int li_row = w.dw_3.FindRow("id='T9104'", 1, w.dw_3.RowCount);
                    // The part line of T9104 names T9103 and its count of 6, taken from the
                    // material row through T9103's barcode.
                    Assert.Equal("T9103 6", w.dw_3.GetItemString(li_row, "code") + " " + w.dw_3.GetItemDecimal(li_row, "amount").ToString("0.##"));
                    w.Dispose();
                });
            }
            finally
            {
                Program.sys_config["SetCommodityChi"] = string.Empty;
                Program.zg.ExecuteSQLTransaction(clean);
            }
        }

        [Fact]
        public void CommodityTakesTheCatalogueDataIsSavedAndReadBack()
        {
            // Here the catalogue host is the local server, reached over http.
            WithOptions("[ServerInfo]\r\nCatalogHost=http://127.0.0.1:" + server.Port + "\r\n", () =>
            {
                w_datum_commodity_single w = Open<w_datum_commodity_single>("APP_130101");
                Assert.True(w.ue_addtive());
                int row = w.dw_1.il_CurrentRow;
                Type(w.dw_1, row, "main_barcode", "6901234567892");
                // Reads the window's private CommodityList through reflection so the test can see
                // when the catalogue list has arrived.
                List<g.xdic> cached = (List<g.xdic>)typeof(w_datum_commodity_single).GetField("CommodityList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
                // Polls up to 100 times at 50 ms, about five seconds, until the list holds at
                // least one entry.
                for (int i = 0; i < 100 && cached.Count == 0; i++) Thread.Sleep(50);
                Type(w.dw_1, row, "code", "T9102");
                // Name and spec are the values the catalogue gives for the barcode typed above,
                // the same as the fixture's T9101 row.
                Assert.Equal("目录矿泉水", w.dw_1.GetItemString(row, "name"));
                Assert.Equal("550ml", w.dw_1.GetItemString(row, "spec"));
                Type(w.dw_1, row, "name", "矿泉水550ml");
                // Saving writes both the commodity row and a comm_barcode row linking the typed
                // barcode to T9102.
                Assert.True(w.ue_save());
                Assert.Equal("矿泉水550ml", Get("select name from commodity where code='T9102'"));
                Assert.Equal("T9102", Get("select code from comm_barcode where barcode='6901234567892'"));

                // A second window reads the record back from the database, not from the first
                // window's grid.
                w_datum_commodity_single w2 = Open<w_datum_commodity_single>("APP_130101");
                Assert.True(w2.ue_query(new g.xdic("code", "T9102"), null, true));
                Assert.Equal("矿泉水550ml", w2.dw_1.GetItemString(w2.dw_1.il_CurrentRow, "name"));
                Assert.Equal("6901234567892", w2.dw_2.GetItemString(1, "barcode"));
            });
        }

        [Fact]
        public void CommodityPriceFollowsATypedMarginOrMarkupAndShowsTheOtherRate()
        {
            // Works only in the grid, so the window is disposed without saving.
            w_datum_commodity_single w = Open<w_datum_commodity_single>("APP_130101");
            Assert.True(w.ue_addtive());
            int row = w.dw_1.il_CurrentRow;
            w.dw_1.SetItemDecimal(row, "costprice", 10);
            Type(w.dw_1, row, "rash", "20"); // a margin of 20 on the price
            // A 20 margin on the price with cost 10 gives price 10 / (1 - 0.20) = 12.5; its markup
            // on cost is (12.5 - 10) / 10 = 25.
            Assert.Equal("12.5 25", $"{w.dw_1.GetItemDecimal(row, "price"):0.##} {w.dw_1.GetItemDecimal(row, "rash_sj"):0}");
            Type(w.dw_1, row, "rash_sj", "20"); // a markup of 20 on the cost
            // A 20 markup on cost gives price 10 × 1.20 = 12; its margin on the price is (12 - 10)
            // / 12, about 16.7, shown as 17 under the "0" format.
            Assert.Equal("12 17", $"{w.dw_1.GetItemDecimal(row, "price"):0.##} {w.dw_1.GetItemDecimal(row, "rash"):0}");
            w.Dispose();
        }

        [Fact]
        public void CommodityBillFillsANewBarcodesLineFromTheCatalogue()
        {
            WithOptions("[ServerInfo]\r\nCatalogHost=http://127.0.0.1:" + server.Port + "\r\n", () =>
            {
                w_bill_commodity w = Open<w_bill_commodity>("APP_130119");
                Assert.True(w.ue_addtive());
                Type(w.dw_2, 1, "main_barcode", "6901234567892");
                // Pumps the message queue while waiting, for up to about five seconds, so a fill
                // handed to the window's thread can run before name is read.
                for (int i = 0; i < 100 && w.dw_2.IsItemNull(1, "name"); i++) { Application.DoEvents(); Thread.Sleep(50); }
                Assert.Equal("目录矿泉水|550ml|瓶", w.dw_2.GetItemString(1, "name") + "|" + w.dw_2.GetItemString(1, "spec") + "|" + w.dw_2.GetItemString(1, "unit"));
                w.Dispose();
            });
        }

        [Fact]
        public void FlavourBillGivesTheSortsCommoditiesItsOptionsAndIsTakenBack()
        {
            // Moves T9101 into sort T97, so the bill's 类别 line with barcode T97 covers it.
            Program.zg.ExecuteSQLTransaction("delete from commodity_acc where code like 'T9%' and bill_type='食品口味设置表'; update commodity set sort='T97' where code='T9101';");
            // The bill is opened on a 类别 head and one line giving option 0100, 辣度, the values
            // 微辣,中辣.
            w_bill_commodity_set w = Open<w_bill_commodity_set>("APP_130124", "TKW01", @"delete from adjust_chi where id='TKW01'; delete from adjust_fath where id='TKW01';
                insert into adjust_fath(id,corpid,organ_code,bill_type,provider,operator) values('TKW01','100001','0001','食品口味设置表','类别','admin');
                insert into adjust_chi(id,code,barcode,item_source,item_target) values('TKW01','0100','T97','辣度','微辣,中辣');");
            // Verifying writes a commodity_acc row for each commodity of the sort, here T9101,
            // with state 正常.
            Assert.True(w.ue_verify());
            Assert.Equal("辣度:微辣,中辣:正常", Get("select concat(item,':',message,':',state) from commodity_acc where code='T9101' and no='0100' and bill_type='食品口味设置表'"));
            // Cancelling the verified bill keeps the row but marks it 禁用.
            Assert.True(w.ue_cancel());
            Assert.Equal("禁用", Get("select state from commodity_acc where code='T9101' and no='0100'"));
            Program.zg.ExecuteSQLTransaction("delete from commodity_acc where code like 'T9%' and bill_type='食品口味设置表'; delete from adjust_chi where id='TKW01'; delete from adjust_fath where id='TKW01';");
            w.Close();
        }

        [Fact]
        public void ShopCommodityCardListsTheCommoditiesWithTheFirstsBarcodes()
        {
            // Adds a second barcode, other than T9101's main barcode, so dw_2 is expected to show
            // this one.
            Program.zg.ExecuteSQLTransaction("delete from comm_barcode where code='T9101'; insert into comm_barcode(code,barcode) values('T9101','6901234567885');");
            w_shop_datum_commodity w = Open<w_shop_datum_commodity>("APP_130117");
            Assert.True(w.ue_query(new g.xdic("code", "T9101"), null, true));
            Assert.Equal("目录矿泉水", w.dw_1.GetItemString(1, "name"));
            Assert.Equal("6901234567885", w.dw_2.GetItemString(1, "barcode"));
            Program.zg.ExecuteSQLTransaction("delete from comm_barcode where code='T9101';");
            w.Close();
        }

        [Fact]
        public void BulkPurchaseCodeGetsABillNumberAndIsSavedAndReadBack()
        {
            // Also adds a TZG category, so the category list is certain to be non-empty.
            Program.zg.ExecuteSQLTransaction("delete from zgcode where name='T测试综购码'; delete from comm_sort where code='TZG'; insert into comm_sort(code,name) values('TZG','综购类');");
            w_datum_zgcode w = Open<w_datum_zgcode>("APP_130118");
            // RowCount plus FilteredCount counts every loaded category, whether or not a filter
            // hides it.
            int li_sorts = w.dw_4.RowCount + w.dw_4.FilteredCount;
            Assert.True(w.ue_addtive());
            int row = w.dw_1.il_CurrentRow;
            Type(w.dw_1, row, "organ", "0001");
            // The window fills in the code itself once the store is typed; the test only checks
            // that the code is not empty.
            string ls_code = w.dw_1.GetItemString(row, "code");
            Assert.False(string.IsNullOrEmpty(ls_code));
            Type(w.dw_1, row, "name", "T测试综购码");
            Type(w.dw_1, row, "sortlist", "01,02");
            Assert.True(w.ue_save());
            // Sorts and store are stored as typed: "01,02" and the store 0001.
            Assert.Equal("01,02:0001", Get("select concat(sortlist,':',organ) from zgcode where code='" + ls_code + "' and name='T测试综购码'"));
            Assert.True(w.ue_query(new g.xdic("code", ls_code), null, true));
            // Pumps messages for about 400 ms so any work handed to the window's thread after the
            // query has finished.
            for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.Equal(1, w.dw_1.RowCount); // the query lists the asked record only
            Assert.Equal("T测试综购码", w.dw_1.GetItemString(1, "name"));
            Assert.True(li_sorts > 0);
            Assert.Equal(li_sorts, w.dw_4.RowCount + w.dw_4.FilteredCount); // querying again does not list the categories twice
            Program.zg.ExecuteSQLTransaction("delete from zgcode where name='T测试综购码'; delete from comm_sort where code='TZG';");
            w.Close();
        }

        [Fact]
        public void DepartmentBillPutsTheCommodityIntoTheDepartment()
        {
            // Department T97D belongs to store 0001, which the verified bill should copy into
            // sell_data.
            Program.zg.ExecuteSQLTransaction("delete from sell_data where depart='T97D'; delete from sys_depart where code='T97D'; insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','T97D','测试部门','0001','0001','S2');");
            w_bill_dataset w = Open<w_bill_dataset>("APP_130128");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, 1, "depart", "T97D");
            Type(w.dw_2, 1, "code", "T9101");
            Assert.Equal("目录矿泉水", w.dw_2.GetItemString(1, "name"));
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // The sell_data row gets the department's store, 0001.
            Assert.Equal("0001", Get("select organ from sell_data where depart='T97D' and code='T9101'"));
            Program.zg.ExecuteSQLTransaction("delete from sell_data where depart='T97D'; delete from sys_depart where code='T97D'; delete from adjust_chi where id='" + w.is_billid + "'; delete from adjust_fath where id='" + w.is_billid + "';");
            w.Close();
        }

        [Fact]
        public void DepartmentBillsQueriedByStoreAreOnlyDepartmentBills()
        {
            // Seeds one department bill and one price change bill for the same store.
            const string clean = "delete from adjust_fath where id in ('T97DS1','T97DS2');";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into adjust_fath(id,corpid,organ_code,organ,bill_type,busdate,operator) values('T97DS1','100001','0001','0001','商品部门设置单',curdate(),'admin'),('T97DS2','100001','0001','0001','商品售价变更单',curdate(),'admin');"), Program.zg.ErrorMessage);
            w_bill_dataset w = Open<w_bill_dataset>("APP_130128");
            Assert.True(w.ue_query(new g.xdic("organ", "0001"), null, true));
            // Collects the ids of every tree row into one comma-separated string.
            string ls_ids = string.Join(",", Enumerable.Range(1, w.dw_tree.RowCount).Select(r => w.dw_tree.GetItemString(r, "id")));
            Assert.Contains("T97DS1", ls_ids);
            Assert.DoesNotContain("T97DS2", ls_ids); // a 商品售价变更单 of the store is no department bill
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void WholesaleReturnPutsTheGoodsBackCreditsTheClientAndIsTakenBack()
        {
            // The same script clears leftovers before the test and cleans up after it.
            const string clean = "delete from billdata_chi where id='TPT01'; delete from billdata_fath where id='TPT01'; delete from cur_stock where depart='T97D'; delete from account where billid='TPT01'; delete from account_client where voucher='TPT01'; delete from sys_depart where code='T97D'; delete from batch_client where code='T97C';";
            w_bill_batchreced w = Open<w_bill_batchreced>("APP_130208", "TPT01", clean + @"insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','T97D','测试部门','0001','0001','S2'); insert into batch_client(code,name) values('T97C','测试退货客户');
                insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,import,client,operator) values('TPT01','100001','批发退货单',curdate(),'0001','0001','T97D','T97C','admin');
                insert into billdata_chi(id,code,amount,price,costprice) values('TPT01','T9101',3,2,1.2);");
            Assert.True(w.ue_verify());
            // Returned goods go back into department T97D's stock: 3 units.
            Assert.Equal("3.000", Get("select sum(amount) from cur_stock where depart='T97D' and code='T9101'"));
            // The client is credited 3 × 2 = 6, stored as a negative occurrence.
            Assert.Equal("-6.00", Get("select occur_sum from account_client where voucher='TPT01' and client='T97C'"));
            Assert.True(w.ue_cancel());
            // Cancelling takes the 3 units back out, so the stock sums to zero.
            Assert.Equal("0.000", Get("select sum(amount) from cur_stock where depart='T97D' and code='T9101'"));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void ClientOrderIsCreatedSavedVerifiedAndReopened()
        {
            const string clean = "delete from sys_depart where code='T97D'; delete from batch_client where code like 'T97C%';";
            // A client and a branch are seeded; the branch T97C01 is the one typed into the bill.
            Program.zg.ExecuteSQLTransaction(clean + "insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','T97D','测试部门','0001','0001','S2'); insert into batch_client(code,name) values('T97C','测试订货客户'),('T97C01','测试订货客户分店');");
            w_bill_clientorder w = Open<w_bill_clientorder>("APP_130203");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, 1, "provider", "T97C01");
            Type(w.dw_1, 1, "import", "T97D");
            Type(w.dw_2, 1, "code", "T9101");
            Type(w.dw_2, 1, "amount", "5");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Reopens the bill from the database by its id and reads the saved amount.
            Assert.Equal(5m, Reopened<w_bill_clientorder>("APP_130203", ls_id).dw_2.GetItemDecimal(1, "amount"));
            Program.zg.ExecuteSQLTransaction(clean + "delete from billdata_chi where id='" + ls_id + "'; delete from billdata_fath where id='" + ls_id + "';");
            w.Close();
        }

        [Fact]
        public void CostAdjustmentIsSavedVerifiedIntoTheCommodityAndReopened()
        {
            // T9103 is supplied by T903 under contract HT903 at cost price 6, the price the
            // adjustment starts from.
            Program.zg.ExecuteSQLTransaction(@"delete from commodity where code='T9103'; delete from provider_price where code='T9103'; delete from provider where code='T903'; delete from contract where id='HT903';
                insert into provider(code,name) values('T903','测试调价供应商'); insert into contract(id,corpid,provider,opstyle,state) values('HT903','100001','T903','经销','正常');
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider) values('T9103','测试酱油','6900000091029','瓶','单品',9.9,6,'T903');
                insert into provider_price(code,provider,organ,costprice,id,state) values('T9103','T903','0001',6,'HT903','正常');");
            w_bill_costadjust w = Open<w_bill_costadjust>("APP_140211");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // Bill numbers of this window start with 01CT.
            Assert.StartsWith("01CT", ls_id);
            Type(w.dw_1, 1, "provider", "T903");
            Type(w.dw_1, 1, "contractid", "HT903");
            Type(w.dw_2, 1, "code", "T9101");
            // T9101 is not one of the contract's commodities, so the line stays without a name.
            Assert.True(w.dw_2.IsItemNull(1, "name"));
            Type(w.dw_2, 1, "code", "T9103");
            Assert.Equal("T9103", w.dw_2.GetItemString(1, "code"));
            // The cost price 6 comes from provider_price for T903 at store 0001.
            Assert.Equal(6m, w.dw_2.GetItemDecimal(1, "costprice"));
            Type(w.dw_2, 1, "adjust_price", "1.5");
            // The new cost is the old one plus the adjustment: 6 + 1.5 = 7.5.
            Assert.Equal(7.5m, w.dw_2.GetItemDecimal(1, "cost_new"));
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Verifying writes the new cost into the commodity row.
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
            // Bill numbers of this window start with 01ZZ.
            Assert.StartsWith("01ZZ", ls_id);
            // A barcode typed into the code column is turned into the commodity's code.
            Type(w.dw_2, 1, "code", "6901234567892");
            Assert.Equal("T9101", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "price_new", "1.5");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // The promotion keeps the new price, and its end date falls seven days after today.
            Assert.Equal("1.50:" + DateTime.Today.AddDays(7).ToString("yyyy-MM-dd"), Get("select concat(price,':',enddate) from pop_info where id='" + ls_id + "' and code='T9101'"));

            w_bill_commagio w2 = Reopened<w_bill_commagio>("APP_160203", ls_id);
            Assert.Equal(1.5m, w2.dw_2.GetItemDecimal(1, "price_new"));
            Program.zg.ExecuteSQLTransaction("delete from pop_info where id='" + ls_id + "'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void ApprovedPromotionBillRefusesTypedPrices()
        {
            w_bill_commagio w = Open<w_bill_commagio>("APP_160203");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_2, 1, "code", "T9101");
            Type(w.dw_2, 1, "price_new", "1.5");
            // The bill is verified without an explicit save.
            Assert.True(w.ue_verify());
            ClickCell(w.dw_2, 1, "price_new");
            PressEnter(w.dw_2, "1"); // the cell of an approved bill opens no edit
            // The result of the save is not asserted; only the stored price is checked below.
            w.ue_save();
            // The stored price is still the 1.5 given before approval, not the 1 typed afterwards.
            Assert.Equal("1.50", Get("select price_new from adjust_chi where id='" + ls_id + "' and code='T9101'"));
            Program.zg.ExecuteSQLTransaction("delete from pop_info where id='" + ls_id + "'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void LotteryPromotionTakesTwoPrizeLevelsAndIsApproved()
        {
            w_bill_zjcx w = Open<w_bill_zjcx>("APP_160216");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // Typing into the code cell is only to show that the window keeps the level number it
            // gave the line.
            ClickCell(w.dw_2, 1, "code");
            PressEnter(w.dw_2, "T9101"); // the prize level's number is the window's: the cell opens no edit
            Type(w.dw_2, 1, "costprice", "100");
            Type(w.dw_2, 1, "price", "10");
            NextLine(w.dw_2);
            Type(w.dw_2, 2, "costprice", "200");
            Type(w.dw_2, 2, "price", "30");
            Assert.True(w.ue_verify());
            // Both levels are stored in order, 001 and 002, with their thresholds and prizes.
            Assert.Equal("001:100.0000:10.00,002:200.0000:30.00", Get("select group_concat(concat(code,':',costprice,':',price) order by code) from adjust_chi where id='" + ls_id + "'"));
            // The verifier stored is 系统管理员, not the login admin.
            Assert.Equal("系统管理员", Get("select verifier from adjust_fath where id='" + ls_id + "'"));
            Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void WholesaleCustomerGetsACodeWithItsFirstBranchAndIsEdited()
        {
            // Removes any T95 clients and their store links left from earlier runs.
            Program.zg.ExecuteSQLTransaction("delete from batch_client where code like 'T95%'; delete from batch_organ where client like 'T95%';");
            w_datum_pf_client w = Open<w_datum_pf_client>("APP_130201");
            Assert.True(w.ue_addtive());
            int row = w.dw_1.il_CurrentRow;
            // The window may extend the typed code, so only its T950 prefix is checked.
            Type(w.dw_1, row, "code", "T950");
            string ls_code = w.dw_1.GetItemString(row, "code");
            Assert.StartsWith("T950", ls_code);
            Type(w.dw_1, row, "name", "测试批发客户");
            // The customer's name is copied into the first branch line.
            Assert.Equal("测试批发客户", w.dw_2.GetItemString(1, "name"));
            Assert.True(w.ue_save());
            // The first branch is stored as a client with the customer's code plus "01", pointing
            // back through branch_id.
            Assert.Equal("测试批发客户", Get("select name from batch_client where code='" + ls_code + "01' and branch_id='" + ls_code + "'"));
            // Saving also enables the customer for store 0001.
            Assert.Equal("正常", Get("select state from batch_organ where client='" + ls_code + "' and organ='0001'"));

            Assert.True(w.ue_query(new g.xdic("code", ls_code), null, true));
            Type(w.dw_1, 1, "name", "测试批发客户二");
            Assert.True(w.ue_save());
            // Editing an existing record updates its name, keeping the code.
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
            // The level number 001 is given once a threshold is typed.
            Assert.Equal("001", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "price", "120");
            // A gift of 120 on a top-up of 100 is refused at verification.
            Assert.False(w.ue_verify());
            Type(w.dw_2, 1, "price", "10");
            // A gift of 10 on 100 stays within the top-up and is verified.
            Assert.True(w.ue_verify());
            Assert.Equal("100.0000:10.00", Get("select concat(costprice,':',price) from adjust_chi where id='" + ls_id + "' and code='001'"));
            Assert.Equal("系统管理员", Get("select verifier from adjust_fath where id='" + ls_id + "'"));
            Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void CouponRuleTakesTwoLevelsIsSavedAndVerified()
        {
            w_salefq_rule w = Open<w_salefq_rule>("APP_160222");
            Assert.True(w.ue_addtive());
            int row = w.dw_1.il_CurrentRow;
            string ls_id = w.dw_1.GetItemString(row, "id");
            Assert.StartsWith("01GZ", ls_id);
            // Rules of this window get ids starting with 01GZ.
            Type(w.dw_1, row, "type", "满省");
            Type(w.dw_1, row, "remark", "T96券规则");
            Type(w.dw_2, 1, "costprice", "100");
            ClickCell(w.dw_2, 1, "price");
            PressEnter(w.dw_2, "10"); // typed into 省, the level's last column: the next level's line
            Type(w.dw_2, 2, "costprice", "200");
            Type(w.dw_2, 2, "price", "30");
            Assert.True(w.ue_save());
            Assert.Equal("001:100.00:10.00,002:200.00:30.00", Get("select group_concat(concat(code,':',costprice,':',price) order by code) from salefq_chi where id='" + ls_id + "'"));
            Assert.True(w.ue_verify());
            Assert.Equal("系统管理员", Get("select verifier from salefq_fath where id='" + ls_id + "'"));
            // The query dialog filters by remark, so only this rule comes back.
            Assert.True(QueryInDialog(w, new g.xdic("remark", "T96券规则")));
            Assert.Equal(1, w.dw_1.RowCount);
            Assert.Equal(ls_id, w.dw_1.GetItemString(1, "id"));
            Program.zg.ExecuteSQLTransaction("delete from salefq_chi where id='" + ls_id + "'; delete from salefq_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void CardTopUpReportListsTheDaysTopUpsOrSumsThemPerDay()
        {
            // Four card rows: two top-ups today, a 存零 row today, and a top-up nine days ago. Only
            // the first two belong in a today-only top-up list.
            Program.zg.ExecuteSQLTransaction("delete from account_vip where cardid like 'T96%'; insert into account_vip(busdate,organ,type,cardid,payment,sum_supply,sum_give) values(curdate(),'0001','充值','T9601','现金',100,10),(curdate(),'0001','充值','T9602','支付宝',50,0),(curdate(),'0001','存零','T9603','现金',0.5,0),(date_add(curdate(),interval -9 day),'0001','充值','T9604','现金',30,0);");
            w_repo_receiver_supply w = Open<w_repo_receiver_supply>("APP_170119");
            g.xdic qs = new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "organ", "0001");
            Assert.True(w.ue_query(qs, null, true));
            // T9601's total is its top-up plus the gift: 100 + 10 = 110.
            Assert.Equal(110m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("cardid='T9601'", 1, w.dw_report.RowCount), "sum_all"));
            // FindRow returns 0 when no row matches, so neither the 存零 row nor the older top-up is
            // listed.
            Assert.Equal(0, w.dw_report.FindRow("cardid='T9603' or cardid='T9604'", 1, w.dw_report.RowCount));
            // Switches to per-day totals, giving the mode text as the sender.
            w.radio_CheckedChanged("按日期统计", null);
            Assert.True(w.ue_query(qs, null, true));
            Assert.Equal(1, w.dw_report.RowCount);
            // Per day, T9601's 现金 top-up goes to sum_cash and T9602's 支付宝 one goes to sum_alipay.
            // The gift is not counted in the cash column.
            Assert.Equal(100m, w.dw_report.GetItemDecimal(1, "sum_cash"));
            Assert.Equal(50m, w.dw_report.GetItemDecimal(1, "sum_alipay"));
            Program.zg.ExecuteSQLTransaction("delete from account_vip where cardid like 'T96%';");
        }

        [Fact]
        public void PermissionBillPutsTheNewPriceRightIntoTheStoresCommodityAndIsReopened()
        {
            // The commodity starts in department T97D with modiprice 0.
            Program.zg.ExecuteSQLTransaction("delete from sell_data where depart='T97D'; insert into sell_data(organ,depart,busdate,code,modiprice) values('0001','T97D',curdate(),'T9101','0');");
            w_bill_permission w = Open<w_bill_permission>("APP_130127");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, 1, "type", "调价权限");
            Type(w.dw_2, 1, "code", "T9101");
            Type(w.dw_2, 1, "item_target", "1");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Verifying sets modiprice to 1 in the store's sell_data row.
            Assert.Equal("1", Get("select modiprice from sell_data where depart='T97D' and code='T9101'"));
            Assert.Equal("1", Reopened<w_bill_permission>("APP_130127", ls_id).dw_2.GetItemString(1, "item_target"));
            Program.zg.ExecuteSQLTransaction("delete from sell_data where depart='T97D'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void EshopPriceBillGivesTheShopItsPriceAndIsReopened()
        {
            w_bill_eshopcomm w = Open<w_bill_eshopcomm>("APP_130133");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_2, 1, "code", "T9101");
            Type(w.dw_2, 1, "price_new", "2.5");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // The price goes into salefq_info under the bill's id with type 网上商城商品设置.
            Assert.Equal("2.50", Get("select price from salefq_info where billid='" + ls_id + "' and code='T9101' and bill_type='网上商城商品设置'"));
            Assert.Equal(2.5m, Reopened<w_bill_eshopcomm>("APP_130133", ls_id).dw_2.GetItemDecimal(1, "price_new"));
            Program.zg.ExecuteSQLTransaction("delete from salefq_info where billid='" + ls_id + "'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void IngredientBillGivesTheCommodityItsIngredientsAndIsReopened()
        {
            // The ingredient item T91 is seeded into code_list class CA, so the bill offers it as
            // a line.
            Program.zg.ExecuteSQLTransaction("delete from commodity_acc where code='T9101'; delete from code_list where class='CA' and code='T91'; insert into code_list(class,code,name,state) values('CA','T91','T配料','正常');");
            w_bill_commodity_acc w = Open<w_bill_commodity_acc>("APP_130123");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, 1, "provider", "T9101");
            // The lines come from the ingredient items, so the T91 line is looked up rather than
            // assumed to be first.
            int row = w.dw_2.FindRow("code='T91'", 1, w.dw_2.RowCount);
            Type(w.dw_2, row, "item_target", "水,盐");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            Assert.Equal("T配料:水,盐:正常", Get("select concat(item,':',message,':',state) from commodity_acc where code='T9101' and no='T91' and bill_type='商品资料配料表'"));
            Assert.Equal("水,盐", Reopened<w_bill_commodity_acc>("APP_130123", ls_id).dw_2.GetItemString(1, "item_target"));
            Program.zg.ExecuteSQLTransaction("delete from commodity_acc where code='T9101'; delete from code_list where class='CA' and code='T91'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void SoftwareSaleChargesASoftwareCustomerOfTheServerAndItsPaymentIsCredited()
        {
            w_bill_softsale w = Open<w_bill_softsale>("APP_130209");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // Client 100001 is the same value used as corpid elsewhere in these tests.
            Type(w.dw_1, 1, "client", "100001");
            Type(w.dw_1, 1, "export", "000101");
            Type(w.dw_2, 1, "code", "T9101");
            Type(w.dw_2, 1, "amount", "2");
            Type(w.dw_2, 1, "price", "300");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // The client is charged 2 units × 300 = 600.
            Assert.Equal("600.00", Get("select occur_sum from account_client where voucher='" + ls_id + "' and client='100001'"));
            Assert.Equal(300m, Reopened<w_bill_softsale>("APP_130209", ls_id).dw_2.GetItemDecimal(1, "price"));
            Assert.True(QueryInDialog(w, new g.xdic("depart", "000101"))); // the 销售部门 typed in the query window
            Assert.True(w.dw_1.FindRow("id='" + ls_id + "'", 1, w.dw_1.RowCount) > 0);
            // Querying by another selling department leaves the bill out.
            Assert.True(QueryInDialog(w, new g.xdic("depart", "000102")));
            Assert.Equal(0, w.dw_1.FindRow("id='" + ls_id + "'", 1, w.dw_1.RowCount));

            // A fee bill records the payment of the same 600 against that client.
            w_bill_software_fee f = Open<w_bill_software_fee>("APP_130210");
            Assert.True(f.ue_addtive());
            string ls_fee = f.is_billid;
            Type(f.dw_2, 1, "provider", "100001");
            Type(f.dw_2, 1, "money", "600");
            Assert.True(f.ue_save());
            Assert.True(f.ue_verify());
            Assert.Equal("600.00", Get("select sum_paid from account_client where voucher='" + ls_fee + "' and client='100001'"));
            Assert.Equal(600m, Reopened<w_bill_software_fee>("APP_130210", ls_fee).dw_2.GetItemDecimal(1, "money"));
            // Before a receipt row exists, the 已收取 query does not list the fee bill.
            Assert.True(QueryInDialog(f, new g.xdic("type", "已收取"))); // 收取状态: a receipt of the template server holds the bill
            Assert.Equal(0, f.dw_1.FindRow("id='" + ls_fee + "'", 1, f.dw_1.RowCount));
            // A rec_detail row for the fee bill puts it among the collected ones.
            Assert.True(Program.zg.ExecuteSQL("insert into unpointx.rec_detail(billid,orderid) values('" + ls_fee + "','T97O1')"), Program.zg.ErrorMessage);
            Assert.True(QueryInDialog(f, new g.xdic("type", "已收取")));
            Assert.True(f.dw_1.FindRow("id='" + ls_fee + "'", 1, f.dw_1.RowCount) > 0);
            Program.zg.ExecuteSQLTransaction("delete from unpointx.rec_detail where billid='" + ls_fee + "'; delete from account_client where voucher in ('" + ls_id + "','" + ls_fee + "'); delete from billdata_chi where id='" + ls_id + "'; delete from billdata_fath where id='" + ls_id + "'; delete from fee_chi where id='" + ls_fee + "'; delete from fee_fath where id='" + ls_fee + "';");
        }

        [Fact]
        public void ClientAcceptanceTakesTheWholesaleBillByItsNumberIsTurnedIntoASaleAndReopened()
        {
            // The wholesale bill ships 4 of T9101 to branch T97C01, with price 2 and batch_price
            // 2.5.
            Program.zg.ExecuteSQLTransaction(@"delete from batch_client where code like 'T97C%'; insert into batch_client(code,name) values('T97C','测试客户'),('T97C01','测试客户分店');
                insert into billdata_fath(id,corpid,bill_type,busdate,recdate,organ,organ_code,export,provider,client,operator,verifier) values('T97PF01','100001','批发出库单',curdate(),now(),'0001','0001','000101','T97C01','T97C','admin','admin');
                insert into billdata_chi(id,code,amount,price,costprice,batch_price) values('T97PF01','T9101',4,2,1.2,2.5);");
            w_bill_clientaccept w = Open<w_bill_clientaccept>("APP_130205");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // Message boxes raised while the bill number is typed are answered Yes; other dialogs
            // are left alone.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () => Type(w.dw_1, 1, "billid", "T97PF01"));
            // The acceptance takes its branch, commodity and amount from the wholesale bill, and
            // 2.5 from batch_price instead of the price 2.
            Assert.Equal("T97C01 T9101 4 2.5", $"{w.dw_1.GetItemString(1, "provider")} {w.dw_2.GetItemString(1, "code")} {w.dw_2.GetItemDecimal(1, "amount"):0} {w.dw_2.GetItemDecimal(1, "price"):0.0}");
            Assert.True(w.ue_save());
            // An acceptance is not verified by ue_verify; it becomes a sale through the right-menu
            // action below.
            Assert.False(w.ue_verify());
            // 转销售单 opens a w_bill_proc_choose dialog, which is confirmed with OK.
            WithDialog<w_bill_proc_choose>(d => d.DialogResult = DialogResult.OK, () => w.RightMenuClicked(new Button { Tag = "转销售单" }, EventArgs.Empty));
            // The sale made from the acceptance carries "验收单:" and the acceptance id in its
            // remark.
            string ls_sale = Get("select id from sell_fath where remark='验收单:" + ls_id + "'");
            // The sale line is 4 units at 2.5, so sum_sell is 10.
            Assert.Equal("T97C01:4.000:10.00", Get("select concat(f.client,':',c.amount,':',c.sum_sell) from sell_fath f join sell_chi c on c.id=f.id where f.id='" + ls_sale + "' and c.code='T9101'"));
            Assert.Equal(4m, Reopened<w_bill_clientaccept>("APP_130205", ls_id).dw_2.GetItemDecimal(1, "amount"));
            Program.zg.ExecuteSQLTransaction("delete from batch_client where code like 'T97C%'; delete from sell_chi where id='" + ls_sale + "'; delete from sell_fath where id='" + ls_sale + "'; delete from billdata_chi where id in ('T97PF01','" + ls_id + "'); delete from billdata_fath where id in ('T97PF01','" + ls_id + "');");
        }

        [Fact]
        public void ClientAcceptanceCostsEachLineOfTheWholesaleBillAtItsOwnCostPrice()
        {
            // T97G2 has cost price 1 on its wholesale line, while T9101 has 1.2.
            Program.zg.ExecuteSQLTransaction(@"delete from batch_client where code like 'T97C%'; insert into batch_client(code,name) values('T97C','测试客户'),('T97C01','测试客户分店');
                delete from commodity where code='T97G2'; delete from billdata_chi where id='T97PF02'; delete from billdata_fath where id='T97PF02'; insert into commodity(code,name,main_barcode,unit,nature,price,costprice) values('T97G2','验收测试品','6901234597022','个','单品',2,1);
                insert into billdata_fath(id,corpid,bill_type,busdate,recdate,organ,organ_code,export,provider,client,operator,verifier) values('T97PF02','100001','批发出库单',curdate(),now(),'0001','0001','000101','T97C01','T97C','admin','admin');
                insert into billdata_chi(id,code,amount,price,costprice,batch_price,tick) values('T97PF02','T9101',4,2,1.2,2.5,1),('T97PF02','T97G2',4,2,1,2.5,2);");
            w_bill_clientaccept w = Open<w_bill_clientaccept>("APP_130205");
            Assert.True(w.ue_addtive());
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () => Type(w.dw_1, 1, "billid", "T97PF02"));
            // T97G2 is costed at its own 1: 4 × 1 = 4, not 4 × 1.2.
            Assert.Equal(4m, w.dw_2.GetItemDecimal(w.dw_2.FindRow("code='T97G2'", 1, w.dw_2.RowCount), "sum_cost"));
            Assert.True(w.ue_save());
            w.Close();
            Program.zg.ExecuteSQLTransaction("delete from batch_client where code like 'T97C%'; delete from commodity where code='T97G2'; delete from billdata_chi where id in ('T97PF02','" + w.is_billid + "'); delete from billdata_fath where id in ('T97PF02','" + w.is_billid + "');");
        }

        [Fact]
        public void SerialNumberSaleTakesOneUnitPerSerialOutChargesTheClientAndIsReopened()
        {
            const string clean = "delete from cur_stock where depart='T97D'; delete from account where depart='T97D'; delete from account_client where client='T97C'; delete from sys_depart where code='T97D'; delete from batch_client where code like 'T97C%';";
            // The department T97D has grade 是, and the test expects a serial line to hold one
            // unit.
            Program.zg.ExecuteSQLTransaction(clean + "insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','T97D','测试部门','0001','0001','S2','是'); insert into batch_client(code,name) values('T97C','测试客户'),('T97C01','测试客户分店');");
            w_bill_sale w = Open<w_bill_sale>("APP_130207");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, 1, "provider", "T97C01");
            Type(w.dw_1, 1, "client", "T97C");
            Type(w.dw_1, 1, "export", "T97D");
            Type(w.dw_2, 1, "code", "T9101");
            Type(w.dw_2, 1, "barcode", "SN91010001");
            // A serial line is fixed at one unit, and tab sequence 0 takes the amount out of the
            // Tab order.
            Assert.Equal("1|0", w.dw_2.GetItemDecimal(1, "amount").ToString("0") + "|" + w.dw_2.Describe("amount.tabsequence"));
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Verifying takes one unit out of the department, which had none, leaving -1.
            Assert.Equal("-1.000", Get("select sum(amount) from cur_stock where depart='T97D' and code='T9101'"));
            // The client is charged one unit at T9101's price of 2.
            Assert.Equal("2.00", Get("select occur_sum from account_client where voucher='" + ls_id + "' and client='T97C'"));
            Assert.Equal("SN91010001", Reopened<w_bill_sale>("APP_130207", ls_id).dw_2.GetItemString(1, "barcode"));
            Program.zg.ExecuteSQLTransaction(clean + "delete from billdata_chi where id='" + ls_id + "'; delete from billdata_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void CommodityRequestBillIsVerifiedIntoTheCommodityAndReopened()
        {
            // TG4A1 exists with barcode TG4B11; the request edits it by that barcode.
            Program.zg.ExecuteSQLTransaction("delete from commodity where code='TG4A1'; insert into commodity(code,name,main_barcode,unit,nature,price) values('TG4A1','甲品','TG4B11','个','单品',2);");
            w_bill_commodity w = Open<w_bill_commodity>("APP_130119");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // Typing an existing main barcode brings the commodity's code into the line.
            Type(w.dw_2, 1, "main_barcode", "TG4B11");
            Type(w.dw_2, 1, "name", "甲品改");
            Type(w.dw_2, 1, "price", "5");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Verifying writes the changed name and price into the commodity.
            Assert.Equal("甲品改:5.00", Get("select concat(name,':',price) from commodity where code='TG4A1'"));
            Assert.Equal("TG4A1", Reopened<w_bill_commodity>("APP_130119", ls_id).dw_2.GetItemString(1, "code"));
            Program.zg.ExecuteSQLTransaction("delete from commodity where code='TG4A1'; delete from commodity_req_chi where id='" + ls_id + "'; delete from commodity_req_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void BulkPurchaseCodesShowTheCategoriesAndCommoditiesOfTheCurrentOne()
        {
            // Two bulk purchase codes: TG4Z1 with one category and one commodity, and TG4Z2 with
            // two of each.
            const string clean = "delete from zgcode where code like 'TG4Z%'; delete from zgcode_comm where zgcode like 'TG4Z%'; delete from comm_sort where code like 'TG4S%';";
            Program.zg.ExecuteSQLTransaction(clean + @"insert into zgcode(code,name,organ,sortlist) values('TG4Z1','综一','0001','TG4S1'),('TG4Z2','综二','0001','TG4S2,TG4S3');
                insert into comm_sort(code,name) values('TG4S1','类一'),('TG4S2','类二'),('TG4S3','类三');
                insert into zgcode_comm(organ,code,zgcode) values('0001','TG4A1','TG4Z1'),('0001','TG4A2','TG4Z2'),('0001','TG4A3','TG4Z2');");
            w_datum_zgcode w = Open<w_datum_zgcode>("APP_130118");
            // Waits up to about one second for the window's commodity list to hold at least the
            // three seeded links.
            for (int i = 0; i < 50 && w.dw_report.RowCount + w.dw_report.FilteredCount < 3; i++) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(w.ue_query(" and zgcode.code like 'TG4Z%' "));
            Assert.Equal(2, w.dw_1.RowCount);
            // Row 2 is focused first, so the row 1 check comes after switching from another
            // record.
            foreach (int row in new[] { 2, 1 })
            {
                w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(row));
                string ls_zgcode = w.dw_1.GetItemString(row, "code");
                // The categories are those in the focused code's sortlist, in the order written.
                Assert.Equal(ls_zgcode == "TG4Z1" ? "TG4S1" : "TG4S2,TG4S3", string.Join(",", Enumerable.Range(1, w.dw_4.RowCount).Select(r => w.dw_4.GetItemString(r, "code"))));
                Assert.Equal(ls_zgcode == "TG4Z1" ? "TG4A1" : "TG4A2,TG4A3", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "code"))));
            }
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void QuickSearchOfACommodityOfTwoStoresRecordsSelectsItInItsRecord()
        {
            const string clean = "delete from zgcode where code like 'TG5Z%'; delete from zgcode_comm where zgcode like 'TG5Z%'; delete from commodity where code='TG5A1';";
            Program.zg.ExecuteSQLTransaction(clean + @"insert into zgcode(code,name,organ,sortlist) values('TG5Z1','综一','0001',''),('TG5Z2','综二','0002','');
                insert into commodity(code,name) values('TG5A1','综购查找品');
                insert into zgcode_comm(organ,code,zgcode) values('0001','TG5A1','TG5Z1'),('0002','TG5A1','TG5Z2');");
            w_datum_zgcode w = Open<w_datum_zgcode>("APP_130118");
            // Counts every link in the table, because the window loads all of them, not just the
            // seeded ones.
            int li_rows = int.Parse(Get("select count(*) from zgcode_comm"));
            for (int i = 0; i < 50 && w.dw_report.RowCount + w.dw_report.FilteredCount < li_rows; i++) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(w.ue_query(" and zgcode.code like 'TG5Z%' "));
            // TG5A1 is linked to two records in different stores; the quick search has to pick
            // one.
            w.QuickBox.Text = "TG5A1";
            w.QuickBox_EditChanged(null, null);
            int li_row = w.dw_report.FindRow("code='TG5A1'", 1, w.dw_report.RowCount);
            // The matched commodity line has to be both present and selected in the grid.
            Assert.True(li_row > 0 && w.dw_report.IsSelected(li_row)); // the record's commodity is found and selected
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void CommodityCardShowsTheBarcodesAndPartsOfTheCurrentCommodity()
        {
            const string clean = "delete from commodity where code like 'TG4A%'; delete from comm_barcode where code like 'TG4A%'; delete from commodity_chi where id like 'TG4A%';";
            // TG4A1 has two barcodes and is a part of the pack TG4A2, which holds six of it.
            Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price) values('TG4A1','甲品','TG4B11','个','单品',2),('TG4A2','甲品六连包','TG4B21','包','组装商品',12);
                insert into comm_barcode(code,barcode) values('TG4A1','TG4B11'),('TG4A1','TG4B12'),('TG4A2','TG4B21'); insert into commodity_chi(id,code,amount) values('TG4A2','TG4A1',6);");
            w_datum_commodity_card w = Open<w_datum_commodity_card>("APP_130110");
            Assert.True(w.ue_query(" and commodity.code like 'TG4A%' "));
            Assert.Equal(2, w.dw_1.RowCount);
            foreach (int row in new[] { 2, 1 })
            {
                w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(row));
                bool lb_part = w.dw_1.GetItemString(row, "code") == "TG4A1";
                Assert.Equal(lb_part ? "TG4B11,TG4B12" : "TG4B21", string.Join(",", Enumerable.Range(1, w.dw_2.RowCount).Select(r => w.dw_2.GetItemString(r, "barcode"))));
                Assert.Equal(1, w.dw_4.RowCount);
                // For TG4A1, dw_4 shows the pack it belongs to; for TG4A2, the item it is made of.
                Assert.Equal(lb_part ? "甲品六连包" : "甲品", w.dw_4.GetItemString(1, "name")); // the pack a single item is part of, the items of a pack
            }
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void CommodityPictureChosenIsUploadedRecordedAndShownAgain()
        {
            // The picture is a small file in the temp folder; its md5 names the stored copy.
            string ls_file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TG4甲品.jpg");
            System.IO.File.WriteAllBytes(ls_file, new byte[] { 0xFF, 0xD8, 0x44, 0x01 });
            // The md5 is taken before anything else reads the file, so the assertions below can
            // name the stored file.
            string ls_md5 = g.xapi.md5_file(ls_file);
            Program.zg.ExecuteSQLTransaction("delete from commodity where code='TG4A1'; delete from commodity_image where code='TG4A1'; insert into commodity(code,name,main_barcode,unit,nature,price) values('TG4A1','甲品','TG4B11','个','单品',2);");
            object lo_commodities = Program.zg.GetSQLJSon("select * from commodity where code='TG4A1'");
            // The frame opens the picture window as a tab inside an MDI host form shown for this
            // test.
            w_main_chrome frame = new w_main_chrome();
            Form lw_host = new Form { IsMdiContainer = true };
            lw_host.Show();
            // The first pass adds the picture and saves it; the second reopens the window and
            // checks that the saved picture is found again.
            foreach (bool lb_again in new[] { false, true })
            {
                // As the scale bill's 商品图片设置 opens it: the commodities in its Tag.
                Assert.True(frame.OpenChildWindow("w_bill_commodity_picture", "M", "商品图片设置", "TG4A1", lo_commodities, false, lw_host));
                w_bill_commodity_picture w = frame.browserContainer1.TabForms.OfType<w_bill_commodity_picture>().Single();
                // Waits up to about ten seconds for the loaded line with its code and no pending
                // edits; on the second pass it also waits for the local file name.
                for (int i = 0; i < 500 && (w.dw_report.RowCount == 0 || w.dw_report.IsItemNull(1, "code") || w.dw_report.ModifiedCount > 0 || lb_again && w.dw_report.IsItemNull(1, "localfile")); i++) { Application.DoEvents(); Thread.Sleep(20); } // its loader thread fills the grid through the window's own thread
                Assert.Equal("TG4A1", w.dw_report.GetItemString(1, "code"));
                if (lb_again) Assert.EndsWith(ls_md5 + ".jpg", w.dw_report.GetItemString(1, "localfile"));
                else
                {
                    w.dw_report.SetItemString(1, "localfile", ls_file); // what 添加商品图片 keeps of the file chosen in its dialog
                    Assert.True(w.ue_save());
                    // The image row is keyed by the code followed by the md5, and records the
                    // md5-named file with state 正常.
                    Assert.Equal(ls_md5 + ".jpg:正常", Get("select concat(path,':',state) from commodity_image where code='TG4A1' and kd='TG4A1" + ls_md5 + "'"));
                }
                // Each pass closes its window, so the second pass opens a fresh one.
                w.Close();
            }
            lw_host.Dispose();
            frame.Dispose();
            Program.zg.ExecuteSQLTransaction("delete from commodity where code='TG4A1'; delete from commodity_image where code='TG4A1';");
        }

        [Fact]
        public void CustomerSalesReportListsTheApprovedSalesOfTheClientAskedFor()
        {
            const string clean = "delete from sell_chi where id like 'TG4X%'; delete from sell_fath where id like 'TG4X%';";
            // TG4X3 is unapproved, as 客户验收单's 转销售单 makes it
            Program.zg.ExecuteSQLTransaction(clean + @"insert into sell_fath(id,bill_type,organ,client,busdate,verifier) values('TG4X1','批发销售单','0001','TG4C1',curdate(),'admin'),('TG4X2','批发销售单','0001','TG4C2',curdate(),'admin'),('TG4X3','批发销售单','0001','TG4C1',curdate(),'');
                insert into sell_chi(id,code,amount,price,sum_sell) values('TG4X1','T9101',2,2,4),('TG4X2','T9101',3,2,6),('TG4X3','T9101',5,2,10);");
            w_acc_clientsell w = Open<w_acc_clientsell>("APP_130213");
            // Asks for today's sales of client TG4C1 only.
            Assert.True(QueryInDialog(w, new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "client", "TG4C1")));
            // TG4X2 is another client's sale, and TG4X3 has no verifier, so only TG4X1 remains.
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal("TG4X1:4.00", w.dw_report.GetItemString(1, "billid") + ":" + w.dw_report.GetItemDecimal(1, "sum_price").ToString("0.00"));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void ApparelRecordShowsTheSizesColoursAndItemsOfTheCurrentStyleAndSavesASize()
        {
            const string clean = "delete from commodity where code like 'TG4A%'; delete from commodity_size where code like 'TG4A%'; delete from commodity_chi where id like 'TG4A%';";
            // TG4A1 has sizes S and M, colour R and one item; TG4A2 has only size L.
            Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,unit,nature,price) values('TG4A1','甲衣','件','服装主码',20),('TG4A2','乙衣','件','服装主码',30),('TG4A1SR','甲衣S红','件','服装商品明细',20);
                insert into commodity_size(id,code,size,color) values('TG4A1','TG4A1','S',''),('TG4A1','TG4A1','M',''),('TG4A1','TG4A1','','R'),('TG4A2','TG4A2','L','');
                insert into commodity_chi(id,code,amount) values('TG4A1','TG4A1SR',1);");
            w_datum_commodity_costume w = Open<w_datum_commodity_costume>("APP_130113");
            Assert.True(w.ue_query(" and commodity.code in ('TG4A1','TG4A2') "));
            Assert.Equal(2, w.dw_1.RowCount);
            foreach (int row in new[] { 1, 2 })
            {
                w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(row));
                bool lb_first = w.dw_1.GetItemString(row, "code") == "TG4A1";
                // The expected text joins sizes, colours and items with "|": "S,M|R|TG4A1SR" for
                // TG4A1 and "L||" for TG4A2.
                Assert.Equal(lb_first ? "S,M|R|TG4A1SR" : "L||", string.Join(",", Enumerable.Range(1, w.dw_3.RowCount).Select(r => w.dw_3.GetItemString(r, "size")))
                    + "|" + string.Join(",", Enumerable.Range(1, w.dw_4.RowCount).Select(r => w.dw_4.GetItemString(r, "color"))) + "|" + string.Join(",", Enumerable.Range(1, w.dw_5.RowCount).Select(r => w.dw_5.GetItemString(r, "code"))));
            }
            // The loop ends on row 2, so the new size belongs to the style shown last.
            string ls_style = w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "code");
            // The new size line is given the style in both id and code before the size is typed.
            int li_row = w.dw_3.InsertRow(0);
            foreach (string ls_col in new[] { "id", "code" }) w.dw_3.SetItem(li_row, ls_col, ls_style);
            Type(w.dw_3, li_row, "size", "XL");
            Assert.True(w.ue_save());
            // The style now has its L and the new XL, in line order.
            Assert.Equal("L,XL", Get("select group_concat(size order by nd) from commodity_size where code='" + ls_style + "'"));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void ApparelStyleTakesTypedSizesAndAChosenColourAndMakesAGoodsOfEachSizeAndColour()
        {
            const string clean = "delete from commodity where code like 'V3C%'; delete from commodity_size where code like 'V3C%'; delete from commodity_chi where id like 'V3C%'; delete from code_list where class in ('SZ','CL');";
            // Size 02 (M) and colour 11 (红) are seeded; size 01 (S) is added through the editor.
            Program.zg.ExecuteSQLTransaction(clean + "insert into code_list(corpid,class,code,name) values('100001','SZ','02','M'),('100001','CL','11','红');");
            InFrame(frame =>
            {
                // Sheet returns the window opened in the frame, together with its toolbar items.
                w_datum_commodity_costume w = Sheet<w_datum_commodity_costume>(frame, "服装商品资料", out ToolStripItemCollection bar);
                // 尺码颜色设置 (beside 添加商品图片): the size S typed into the editor's blank line
                WithDialog<w_basic_edition>(d =>
                {
                    // Each cell is clicked on the editor's last line and then filled with Enter,
                    // adding the size row with class SZ, code 01, name S and state 正常.
                    foreach (string[] ls_cell in new[] { new[] { "class", "SZ" }, new[] { "code", "01" }, new[] { "name", "S" }, new[] { "state", "正常" } })
                    {
                        ClickCell(d.dw_1, d.dw_1.RowCount, ls_cell[0]);
                        PressEnter(d.dw_1, ls_cell[1]);
                    }
                    d.DialogResult = DialogResult.OK;
                }, () => bar.Cast<ToolStripItem>().Single(i => i.Text == "尺码颜色设置" && i.Visible).PerformClick());
                // The toolbar's new button starts a style record.
                bar["m_new"].PerformClick();
                int row = w.dw_1.il_CurrentRow;
                foreach (string[] ls_cell in new[] { new[] { "code", "V3C1" }, new[] { "name", "V3衬衫" }, new[] { "sort", "V301" }, new[] { "unit", "件" } }) Type(w.dw_1, row, ls_cell[0], ls_cell[1]);
                // The size grid is empty, so Enter adds its first line.
                PressEnter(w.dw_3); // no size yet: Enter gives the first line
                PressEnter(w.dw_3, "01");
                NextLine(w.dw_3);
                PressEnter(w.dw_3, "02");
                Assert.True(w.ue_save());
                // Querying again reloads the saved style before colours are chosen.
                Assert.True(QueryInDialog(w, new g.xdic("code", "V3C1"))); // the typed sizes with their names (S, M)
                // a double-click on the colours: their chooser, 红 made 正常
                WithDialog<w_basic_multiple_choose>(d =>
                {
                    // Sets colour 11 to 正常 in the chooser, which picks it for the style.
                    ClickCell(d.dw_1, d.dw_1.FindRow("color='11'", 1, d.dw_1.RowCount), "state");
                    PressEnter(d.dw_1, "正常");
                    d.DialogResult = DialogResult.OK;
                }, () => typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w.dw_4.Controls.OfType<DataGridView>().Single(), new object[] { EventArgs.Empty }));
                Assert.True(w.ue_save());
            });
            // Each size and the colour get their own commodity_size row: 01, 02 and 11.
            Assert.Equal("01,02,11", Get("select group_concat(concat(size,color) order by concat(size,color)) from commodity_size where code='V3C1'"));
            // Each item's code is the style's code, then the size, then the colour, for example
            // V3C1 + 01 + 11. Its spec reads size/colour.
            Assert.Equal("V3C10111:S/红,V3C10211:M/红", Get("select group_concat(concat(commodity.code,':',spec) order by commodity.code) from commodity_chi join commodity on commodity.code=commodity_chi.code where commodity_chi.id='V3C1'"));
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void ManufacturedProductShowsItsRecipeAndTakesARawMaterialByBarcode()
        {
            const string clean = "delete from commodity where code like 'TG4A%'; delete from commodity_form where id like 'TG4A%';";
            // TG4A2 is made of 0.1 of TG4A1; TG4A3 is reached only through its barcode TG4B3100.
            Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price) values('TG4A1','面粉','TG4B11','kg','单品',5),('TG4A2','馒头','TG4B21','个','产成品',1),('TG4A3','酵母','TG4B3100','包','单品',3);
                insert into commodity_form(id,code,amount) values('TG4A2','TG4A1',0.1);");
            w_datum_commodity_form w = Open<w_datum_commodity_form>("APP_130109");
            Assert.True(w.ue_query(" and commodity.code in ('TG4A1','TG4A2') "));
            foreach (int row in new[] { 1, 2 })
            {
                w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(row));
                // Only TG4A2 has a recipe, with 面粉; TG4A1 shows an empty one.
                Assert.Equal(w.dw_1.GetItemString(row, "code") == "TG4A2" ? "面粉" : string.Empty, string.Join(",", Enumerable.Range(1, w.dw_4.RowCount).Select(r => w.dw_4.GetItemString(r, "name"))));
            }
            // A raw material typed by barcode gets its code, and its amount starts at 1.
            Type(w.dw_4, w.dw_4.InsertRow(0), "main_barcode", "TG4B3100");
            Assert.True(w.ue_save());
            // The loop ended on TG4A2, so its recipe holds the existing 0.1 of TG4A1 and the new 1
            // of TG4A3.
            Assert.Equal("TG4A1:0.1000,TG4A3:1.0000", Get("select group_concat(concat(code,':',amount) order by code) from commodity_form where id='" + w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "code") + "'"));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void NewManufacturedProductGoesOnFromTheHeadToItsRawMaterialsTypedByEnter()
        {
            const string clean = "delete from commodity where code like 'K9%'; delete from comm_barcode where code like 'K9%'; delete from commodity_form where id like 'K9%';";
            Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,main_barcode,unit,nature,price,costprice) values('K9P1','K9面粉','K9B00001','kg','单品',5,4),('K9P2','K9酵母','K9B00002','包','单品',3,2);");
            w_datum_commodity_form w = Open<w_datum_commodity_form>("APP_130109");
            Assert.True(w.ue_addtive());
            int row = w.dw_1.il_CurrentRow;
            Type(w.dw_1, row, "code", "K9M1");
            Type(w.dw_1, row, "name", "K9馒头");
            Type(w.dw_1, row, "nature", "产成品");
            ClickCell(w.dw_1, row, "state");
            // State is the head's last column here.
            PressEnter(w.dw_1); // the head's last column: on to the raw materials, not to the barcodes this window hides
            Assert.Same(w.dw_4, w.splitContainer1.ActiveControl);
            PressEnter(w.dw_4); // no line yet: Enter gives its first
            PressEnter(w.dw_4, "K9B00001");
            // The first line's amount is set to 2 before the next barcode.
            ClickCell(w.dw_4, 1, "amount");
            PressEnter(w.dw_4, "2");
            // Enter on a barcode starts a new line, and this second material keeps the default
            // amount of 1.
            PressEnter(w.dw_4, "K9B00002");
            Assert.True(w.ue_save());
            // The recipe holds 2 of K9P1 and 1 of K9P2.
            Assert.Equal("K9P1:2.0000,K9P2:1.0000", Get("select group_concat(concat(code,':',amount) order by code) from commodity_form where id='K9M1'"));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void FinishedProductShowsItsPartsAndSavesATypedPart()
        {
            const string clean = "delete from commodity where code like 'TG4A%'; delete from commodity_form where id like 'TG4A%';";
            Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,unit,nature,price) values('TG4A1','面粉','kg','单品',5),('TG4A2','馒头','个','产成品',1),('TG4A3','酵母','包','单品',3);
                insert into commodity_form(id,code,amount) values('TG4A2','TG4A1',0.1);");
            w_datum_commodity_product w = Open<w_datum_commodity_product>("APP_130107");
            Assert.True(w.ue_query(" and commodity.code in ('TG4A1','TG4A2') "));
            // Focuses the TG4A2 row by its code, since the row order is not asserted.
            w.dw_tree_RowFocusChanged(w.dw_tree, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_1.FindRow("code='TG4A2'", 1, w.dw_1.RowCount)));
            Assert.Equal("面粉", w.dw_3.GetItemString(1, "name"));
            int li_row = w.dw_3.InsertRow(0);
            Type(w.dw_3, li_row, "code", "TG4A3");
            Type(w.dw_3, li_row, "amount", "2");
            Assert.True(w.ue_save());
            // The typed part is saved next to the existing one: 0.1 of TG4A1 and 2 of TG4A3.
            Assert.Equal("TG4A1:0.1000,TG4A3:2.0000", Get("select group_concat(concat(code,':',amount) order by code) from commodity_form where id='TG4A2'"));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void BundledGoodsTakesTwoPartsTypedLineByLineAndIsReadBack()
        {
            const string clean = "delete from commodity where code like 'U4%'; delete from comm_barcode where code like 'U4%'; delete from commodity_chi where id like 'U4%';";
            Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,main_barcode,unit,nature,price,costprice) values('U4P1','甲件','U4B1','个','单品',2,1),('U4P2','乙件','U4B2','个','单品',3,2);");
            w_datum_commodity_bind w = Open<w_datum_commodity_bind>("APP_130104");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "code", "U4K1");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "name", "U4礼盒");
            // Parts are typed line by line: Enter gives the first line, NextLine the second.
            PressEnter(w.dw_3); // the parts grid has no line yet: Enter gives its first
            Type(w.dw_3, 1, "code", "U4P1");
            Type(w.dw_3, 1, "amount", "2");
            NextLine(w.dw_3);
            Type(w.dw_3, 2, "code", "U4P2");
            Type(w.dw_3, 2, "amount", "3");
            Assert.True(w.ue_save());
            // The bundle U4K1 holds 2 of U4P1 and 3 of U4P2.
            Assert.Equal("U4P1:2.000,U4P2:3.000", Get("select group_concat(concat(code,':',amount) order by code) from commodity_chi where id='U4K1'"));
            w.Close();
            // A fresh window reads the bundle back from the database.
            w = Open<w_datum_commodity_bind>("APP_130104");
            Assert.True(w.ue_query(new g.xdic("code", "U4K1"), null, true));
            Assert.Equal("U4P1,U4P2", string.Join(",", Enumerable.Range(1, w.dw_3.RowCount).Select(r => w.dw_3.GetItemString(r, "code"))));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void BulkGoodsRefusesAnUnknownPartAndTakesTheNextOneTyped()
        {
            const string clean = "delete from commodity where code like 'U4%'; delete from commodity_chi where id like 'U4%';";
            // Only U4P1 exists, so U4XX9 can match no commodity.
            Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,main_barcode,unit,nature,price) values('U4P1','甲件','U4B1','kg','散货',2);");
            w_datum_commodity_bulkcarin w = Open<w_datum_commodity_bulkcarin>("APP_130105");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "code", "U4K3");
            PressEnter(w.dw_3);
            Type(w.dw_3, 1, "code", "U4XX9"); // 无效的商品编号: refused
            // The refused code leaves the cell null or empty; both read as empty here.
            Assert.Equal(string.Empty, w.dw_3.IsItemNull(1, "code") ? string.Empty : w.dw_3.GetItemString(1, "code"));
            Type(w.dw_3, 1, "code", "U4P1");
            Assert.Equal("U4P1", w.dw_3.GetItemString(1, "code"));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Dispose();
        }

        [Fact]
        public void WholeCaseAddedToAGoodsBecomesGoodsWithItsBarcode()
        {
            const string clean = "delete from commodity where code like 'U4%'; delete from comm_barcode where code like 'U4%'; delete from commodity_chi where code like 'U4%';";
            // U4S1 packs 6 to a case, which sets the case's count and price.
            Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,main_barcode,unit,nature,price,costprice,conversion) values('U4S1','U4矿泉水','U4B00012','瓶','单品',2,1.2,6);");
            w_datum_commodity_single w = Open<w_datum_commodity_single>("APP_130101");
            Assert.True(w.ue_query(new g.xdic("code", "U4S1"), null, true));
            // The button adds a whole-case line in dw_4 for the current goods.
            Press(w, "添加整件资料");
            Type(w.dw_4, w.dw_4.il_CurrentRow, "main_barcode", "U4B00029");
            // The id of the new case goods is read from the line the button added.
            string ls_id = w.dw_4.GetItemString(w.dw_4.il_CurrentRow, "id");
            Assert.True(w.ue_save());
            Assert.Equal("U4S1:6.000", Get("select concat(code,':',amount) from commodity_chi where id='" + ls_id + "'"));
            // The case is named [整件] plus the goods name, is a 组装商品, and costs 6 × 2 = 12. The
            // typed barcode is registered to it.
            Assert.Equal("[整件]U4矿泉水|组装商品|12.00|" + ls_id, Get("select concat(m.name,'|',m.nature,'|',m.price,'|',b.code) from commodity m join comm_barcode b on b.barcode='U4B00029' where m.code='" + ls_id + "'"));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void GoodsRecordShowsItsBarcodesWholeCasesAndSupplierPricesSideBySide()
        {
            const string clean = "delete from commodity where code like 'U6%'; delete from comm_barcode where code like 'U6%'; delete from commodity_chi where id like 'U6%'; delete from provider_price where code like 'U6%';";
            // U6S1 has one barcode, one whole case and two supplier prices.
            Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price) values('U6S1','U6矿泉水','U6B00012','瓶','单品',2),('U6Z1','[整件]U6矿泉水','U6B00029','箱','组装商品',12);
                insert into comm_barcode(code,barcode) values('U6S1','U6B00012'); insert into commodity_chi(id,code,amount) values('U6Z1','U6S1',6);
                insert into provider_price(code,provider,organ,costprice,rate) values('U6S1','U6P1','0001',1.2,10),('U6S1','U6P2','0001',1.1,12);");
            InFrame(frame =>
            {
                w_datum_commodity_single w = Sheet<w_datum_commodity_single>(frame, "商品资料", out _);
                Assert.True(w.ue_query(new g.xdic("code", "U6S1"), null, true));
                // The grids hold 1 barcode, 2 supplier prices and 1 whole case.
                Assert.Equal("1|2|1", w.dw_2.RowCount + "|" + w.dw_3.RowCount + "|" + w.dw_4.RowCount);
                // The sheet's right panel, in screen coordinates, is the area every part has to
                // fit inside.
                Rectangle ll_sheet = w.splitContainer1.Panel2.RectangleToScreen(w.splitContainer1.Panel2.ClientRectangle);
                // Each data window is measured by its inner DataGridView, plus the 添加整件资料 button.
                List<Control> ll_parts = new[] { w.dw_1, w.dw_2, w.dw_3, w.dw_4 }.Select(dw => (Control)dw.Controls.OfType<DataGridView>().Single()).ToList();
                ll_parts.Add(w.splitContainer1.Panel2.Controls.OfType<Button>().Single(b => b.Text == "添加整件资料"));
                List<Rectangle> ll_shown = ll_parts.Select(c => c.RectangleToScreen(c.ClientRectangle)).ToList();
                for (int i = 0; i < ll_shown.Count; i++)
                {
                    // Each part must have a size and lie inside the panel; the message names the
                    // part and its rectangle.
                    Assert.True(ll_shown[i].Width > 0 && ll_shown[i].Height > 0 && ll_sheet.Contains(ll_shown[i]), i + ": " + ll_shown[i]);
                    // No two parts may overlap; the message names both.
                    for (int j = i + 1; j < ll_shown.Count; j++) Assert.False(ll_shown[i].IntersectsWith(ll_shown[j]), i + ": " + ll_shown[i] + " lies on " + j + ": " + ll_shown[j]);
                }
            });
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void PagedGoodsRecordShowsTheGoodsOnItsBasicPage()
        {
            const string clean = "delete from commodity where code like 'U4%'; delete from comm_barcode where code like 'U4%'; delete from commodity_chi where id like 'U4%';";
            Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price) values('U4S1','U4矿泉水','U4B00012','瓶','单品',2),('U4Z1','[整件]U4矿泉水','U4B00029','箱','组装商品',12);
                insert into comm_barcode(code,barcode) values('U4S1','U4B00012'); insert into commodity_chi(id,code,amount) values('U4Z1','U4S1',6);");
            w_datum_commodity_cardtab w = Open<w_datum_commodity_cardtab>("APP_130112");
            Assert.True(w.ue_query(new g.xdic("code", "U4S1"), null, true));
            // dw_1 sits on the first tab, 基本资料.
            Assert.Same(w.tabControl1.TabPages[0], w.dw_1.Parent);
            Assert.Equal("基本资料", w.tabControl1.TabPages[0].Text);
            Assert.Equal("U4矿泉水|U4B00012|[整件]U4矿泉水", w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "name") + "|" + w.dw_2.GetItemString(1, "barcode") + "|" + w.dw_4.GetItemString(1, "name"));
            // The second tab holds a single control, dw_6.
            Assert.Equal("dw_6", w.tabControl1.TabPages[1].Controls.Cast<Control>().Single().Name); // 分店进价查询
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void GoodsPriceComparisonSetsTheSuppliersPriceAgainstTheCatalogueCostOfItsBarcode()
        {
            const string clean = "delete from commodity where code like 'U4%'; delete from comm_barcode where code like 'U4%';";
            // The catalogue cost of barcode U4B00012 is 1.2.
            Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price,costprice) values('U4S1','U4矿泉水','U4B00012','瓶','单品',2,1.2);
                insert into comm_barcode(code,barcode) values('U4S1','U4B00012');");
            w_repo_commodity_jgbd w = Open<w_repo_commodity_jgbd>("APP_140224");
            // a line of the supplier's list as imported: the barcode and the price offered
            w.dw_report.InsertRow(0);
            w.dw_report.SetItemString(1, "main_barcode", "U4B00012");
            w.dw_report.SetItemString(1, "ghj", "1.5");
            // The action is called with its menu text as the sender.
            w.RightMenuClicked("开始价格比对", EventArgs.Empty); // in the default mode, against the catalogue cost
            // A null cost prints as empty, so a missing cost fails on the value rather than
            // throwing.
            Assert.Equal("1.20", w.dw_report.IsItemNull(1, "costprice") ? "" : w.dw_report.GetItemDecimal(1, "costprice").ToString("0.00"));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }

        [Fact]
        public void GoodsTreeShowsTheCategoriesAndTheGoodsOfTheOneChosen()
        {
            const string clean = "delete from comm_sort where code like 'U4%'; delete from commodity where code like 'U4%';";
            // The U4 category has two subcategories, each with one commodity.
            Program.zg.ExecuteSQLTransaction(clean + @"insert into comm_sort(code,name,parent,grade) values('U4','U4饮料','',1),('U401','U4矿泉水类','U4',2),('U402','U4果汁类','U4',2);
                insert into commodity(code,name,unit,nature,price,sort) values('U4S1','U4矿泉水','瓶','单品',2,'U401'),('U4S2','U4橙汁','瓶','单品',3,'U402');");
            w_repo_commodity_treeview w = Open<w_repo_commodity_treeview>("APP_021565");
            // The window's tree is the single TreeView in panelTree.
            TreeView tv = w.panelTree.Controls.OfType<TreeView>().Single();
            // the tree, and the goods its own thread reads at load: the window is closed only once they are in (a later hand-over to the closed window ends the process)
            for (int i = 0; i < 250 && (tv.Nodes.Count == 0 || tv.Nodes[0].Nodes.Count == 0 || w.dw_report.RowCount == 0); i++) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(QueryInDialog(w, new g.xdic("sort", "U4")));
            // Nodes are shown as [code]name; the U4 category is found under the first root node.
            TreeNode ln_sort = tv.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "[U4]U4饮料");
            ln_sort.Expand();
            Assert.Equal("[U401]U4矿泉水类,[U402]U4果汁类", string.Join(",", ln_sort.Nodes.Cast<TreeNode>().Select(n => n.Text)));
            // Selecting the 果汁 subcategory, U402, lists only its commodity, U4S2.
            tv.SelectedNode = ln_sort.Nodes[1];
            Assert.Equal("U4S2", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "code"))));
            Program.zg.ExecuteSQLTransaction(clean);
            w.Close();
        }
    }
}
