// The bill and master-data bases behind the licence check: a price-change bill created, saved, verified and reopened, and its lines given a column's value by 批量设置; a new-commodity bill verified into commodities; suppliers, contracts and pack commodities added and edited; fees made.
using System;
using System.Linq;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, and one commodity to reprice.</summary>
    public class BillFixture
    {
        /// <summary>
        /// Runs once for the class because of IClassFixture. It signs in first so that Program.zg
        /// is connected before the SQL runs. It then resets commodity T9001 and supplier T902 and
        /// removes T901 with its provider_item lines, so the supplier test can add T901 afresh.
        /// </summary>
        public BillFixture()
        {
            SignIn();
            // The deletes run before the inserts in the same transaction, so rows left by an
            // earlier broken run cause no duplicate-code error. T9001 is priced 10 at cost 6, and
            // the price-change test relies on that for its margin of 50 at a new price of 12.
            Program.zg.ExecuteSQLTransaction(@"delete from commodity where code='T9001'; delete from provider where code in ('T901','T902'); delete from provider_item where provider='T901';
                insert into commodity(code,name,main_barcode,nature,price,costprice) values('T9001','测试饮料','6900000090011','单品',10,6);
                insert into provider(code,name) values('T902','已有供应商');");
        }
    }

    /// <summary>
    /// Sharing the "Program" collection with BranchStoreTests makes xUnit run these classes one
    /// after the other rather than in parallel, since they all work on the static Program state and
    /// its one connection.
    /// </summary>
    [Collection("Program")]
    public class BillTests : IClassFixture<BillFixture>, IDisposable
    {
        /// <summary>
        /// Removes every row the tests below make: names and codes starting T98, barcodes starting
        /// 698, supplier T981 and the two code_list entries. contract_organ is cleared through a
        /// subselect on contract, so it has to come before the contract rows go.
        /// </summary>
        const string Clean = @"delete from commodity where name like 'T98%'; delete from comm_barcode where barcode like '698%'; delete from commodity_req_chi where name like 'T98%';
            delete from commodity_req_fath where provider='T981'; delete from fee_chi where provider='T981'; delete from fee_fath where provider='T981'; delete from account_fee where provider='T981'; delete from account_prov where provider='T981'; delete from code_list where class='55' and code='0992';
            delete from code_list where class='SX' and code='T98TG'; delete from sell_waste_all where code like 'T98%'; delete from commodity_chi where id like 'T98%';
            delete from contract_organ where id in (select id from contract where provider='T981'); delete from contract where provider='T981'; delete from provider where code='T981';";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts after Clean with a fresh
        /// supplier T981. If the script is refused, the test fails here with the connection's error
        /// text.
        /// </summary>
        public BillTests() => Assert.True(Program.zg.ExecuteSQLTransaction(Clean + "insert into provider(code,name,jyfs) values('T981','测试酱油厂','经销');"), Program.zg.ErrorMessage);

        /// <summary>
        /// Runs Clean again after each test and ignores the result, so rows left behind by a failed
        /// assertion do not carry over.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);

        [Fact]
        public void PriceChangeBillIsCreatedSavedVerifiedAndReopened()
        {
            w_bill_msadjust w = Open<w_bill_msadjust>("APP_090101");
            // ue_addtive starts a new bill and sets is_billid; the 01TJ prefix is the numbering
            // kind of this bill.
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Assert.StartsWith("01TJ", ls_id);
            // An unknown code is refused: the cell is left null rather than holding the typed
            // text.
            Type(w.dw_2, 1, "code", "NO-SUCH-GOODS");
            Assert.True(w.dw_2.IsItemNull(1, "code"));
            // The main barcode resolves to code T9001 and fills in its current price of 10 from
            // the fixture.
            Type(w.dw_2, 1, "code", "6900000090011");
            Assert.Equal("T9001", w.dw_2.GetItemString(1, "code"));
            Assert.Equal(10m, w.dw_2.GetItemDecimal(1, "price"));
            Type(w.dw_2, 1, "price_new", "12");
            // mlv is the margin of the new price over cost: (12 - 6) / 12 = 0.5, shown as 50.
            Assert.Equal(50m, Math.Round(w.dw_2.GetItemDecimal(1, "mlv")));
            Assert.True(w.ue_save());
            Assert.Equal("12.00", Get("select price_new from adjust_chi where id='" + ls_id + "' and code='T9001'"));

            // Verifying writes the new price into commodity and sets ib_verify. A second ue_verify
            // returns false, so a bill is verified only once.
            Assert.True(w.ue_verify());
            Assert.True(w.ib_verify);
            Assert.Equal("12.00", Get("select price from commodity where code='T9001'"));
            Assert.False(w.ue_verify());

            // A second window reopens the saved bill by id. It comes back verified, with its
            // single line, and read-only.
            w_bill_msadjust w2 = Open<w_bill_msadjust>("APP_090101");
            Assert.True(w2.ue_query(new g.xdic("id", ls_id), null, true));
            Assert.Equal(ls_id, w2.is_billid);
            Assert.True(w2.ib_verify);
            Assert.Equal(1, w2.dw_2.RowCount);
            Assert.Equal(12m, w2.dw_2.GetItemDecimal(1, "price_new"));
            Assert.Equal("yes", w2.dw_2.Describe("DataWindow.ReadOnly"));
            w.Close();
            w2.Close();
        }

        [Fact]
        public void PriceChangeBillsBatchSetGivesTheAskedColumnAndValueToItsLines()
        {
            // Three commodities all priced 10 but costing 6, 9 and 3, so one new price gives three
            // different margins.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into commodity(code,name,nature,price,costprice) values('T98B1','T98批量一','单品',10,6),('T98B2','T98批量二','单品',10,9),('T98B3','T98批量三','单品',10,3);"), Program.zg.ErrorMessage);
            InFrame(frame =>
            {
                // This test drives the bill through the frame's toolbar items, cell clicks and
                // dialogs rather than calling the ue_ methods.
                w_bill_msadjust w = Sheet<w_bill_msadjust>(frame, "商品售价变更单", out ToolStripItemCollection bar);
                bar["m_new"].PerformClick();
                for (int i = 1; i <= 3; i++)
                {
                    // The first line already exists after m_new; later lines are added by NextLine
                    // before typing into them.
                    if (i > 1) NextLine(w.dw_2);
                    Type(w.dw_2, i, "code", "T98B" + i);
                }
                bar["m_save"].PerformClick();
                // Only one price_new cell, on row 2, is selected before the batch command, yet the
                // result shows all three rows set.
                ClickCell(w.dw_2, 2, "price_new");
                // WithDialog answers each modal form that opens while Press runs. The choice form
                // gets 新售价 as the column and the quick-entry form gets 12. Any other form returns
                // before DialogResult is set and is left alone.
                WithDialog<Form>(d =>
                {
                    if (d is w_basic_choice) d.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<RadioButton>().Single(r => r.Text == "新售价").Checked = true;
                    else if (d is w_basic_quick) d.Controls.OfType<TextBox>().Single().Text = "12";
                    else return;
                    d.DialogResult = DialogResult.OK;
                }, () => Press(w, "批量设置"));
                // Every row gets price 12 with its margin recomputed: (12-6)/12 = 50, (12-9)/12 =
                // 25 and (12-3)/12 = 75.
                Assert.Equal("12/50 12/25 12/75", string.Join(" ", Enumerable.Range(1, w.dw_2.RowCount).Select(i => w.dw_2.GetItemDecimal(i, "price_new").ToString("0") + "/" + w.dw_2.GetItemDecimal(i, "mlv").ToString("0"))));
                bar["m_save"].PerformClick();
                Assert.Equal("12.00/50.00 12.00/25.00 12.00/75.00", Get("select group_concat(concat(price_new,'/',mlv) order by code separator ' ') from adjust_chi where id='" + w.is_billid + "'"));
                // The bill is deleted by hand because Clean matches no adjust rows.
                Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='" + w.is_billid + "'; delete from adjust_fath where id='" + w.is_billid + "';");
            });
        }

        [Fact]
        public void TimedPriceChangeBillIsNumberedAsItsOwnKindAndSaved()
        {
            w_bill_xsbj w = Open<w_bill_xsbj>("APP_140202");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // The timed price change has its own window and the 01BD numbering, but it is stored
            // in the same adjust tables, told apart by bill_type.
            Assert.StartsWith("01BD", ls_id);
            Type(w.dw_2, 1, "code", "6900000090011");
            Type(w.dw_2, 1, "price_new", "11");
            Assert.True(w.ue_save());
            Assert.Equal("11.00", Get("select price_new from adjust_chi where id='" + ls_id + "' and code='T9001'"));
            Assert.Equal("商品限时变价单", Get("select bill_type from adjust_fath where id='" + ls_id + "'"));
            Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
            w.Close();
        }

        [Fact]
        public void SupplierIsAddedAndEditedAndAnExistingCodeIsRefused()
        {
            w_datum_provider w = Open<w_datum_provider>("APP_010101");
            Assert.True(w.ue_addtive());
            // T902 already exists from the fixture, so the code is refused and the cell left null.
            Type(w.dw_1, w.dw_1.il_CurrentRow, "code", "T902");
            Assert.True(w.dw_1.IsItemNull(w.dw_1.il_CurrentRow, "code"));
            // The fixture deleted T901, so this code is accepted.
            Type(w.dw_1, w.dw_1.il_CurrentRow, "code", "T901");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "name", "测试供应商");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "jyfs", "经销");
            // dw_2 holds the supplier's contact lines, which are saved into provider_item under
            // the supplier's code.
            int li_row = w.dw_2.InsertRow(0);
            Type(w.dw_2, li_row, "line_no", "1");
            Type(w.dw_2, li_row, "contact", "张三");
            // A single ue_save writes both the header into provider and the contact line into
            // provider_item.
            Assert.True(w.ue_save());
            Assert.Equal("测试供应商", Get("select name from provider where code='T901'"));
            Assert.Equal("张三", Get("select contact from provider_item where provider='T901' and line_no='1'"));

            // Querying by code reloads the supplier with its one line. Editing the name and saving
            // then updates the same provider row.
            Assert.True(w.ue_query(new g.xdic("code", "T901"), null, true));
            Assert.Equal(1, w.dw_2.RowCount);
            Type(w.dw_1, 1, "name", "测试供应商二");
            Assert.True(w.ue_save());
            Assert.Equal("测试供应商二", Get("select name from provider where code='T901'"));
            w.Close();
        }

        [Fact]
        public void CommodityBillIsCreatedSavedAndVerifiedIntoCommodities()
        {
            w_bill_commodity w = Open<w_bill_commodity>("APP_130119");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Assert.StartsWith("01JD", ls_id);
            // The supplier goes on the header in dw_1, and verifying later copies it onto the new
            // commodity.
            Type(w.dw_1, 1, "provider", "T981");
            Type(w.dw_2, 1, "main_barcode", "6980000000011");
            Type(w.dw_2, 1, "name", "T98测试酱油");
            Type(w.dw_2, 1, "costprice", "8");
            Type(w.dw_2, 1, "price", "10");
            // Margin from cost 8 and price 10 is (10 - 8) / 10 = 20; memprice takes the price of
            // 10.
            Assert.Equal(20m, Math.Round(w.dw_2.GetItemDecimal(1, "mlv")));
            Assert.Equal(10m, w.dw_2.GetItemDecimal(1, "memprice"));
            // Typing a margin works back to the price: 8 / (1 - 0.5) = 16.
            Type(w.dw_2, 1, "mlv", "50");
            Assert.Equal(16m, w.dw_2.GetItemDecimal(1, "price"));
            // A margin of 100 leaves the price at 16, since 8 / (1 - 1) gives no price.
            Type(w.dw_2, 1, "mlv", "100");
            Assert.Equal(16m, w.dw_2.GetItemDecimal(1, "price"));
            Assert.True(w.ue_save());
            Assert.Equal("T98测试酱油", Get("select name from commodity_req_chi where id='" + ls_id + "'"));

            // Verifying creates the commodity and writes its new code back into commodity_req_chi
            // with state 新增. The commodity gets price 16 and supplier T981, and its barcode goes
            // into comm_barcode. Verifying again returns false.
            Assert.True(w.ue_verify());
            Assert.True(w.ib_verify);
            string ls_code = Get("select code from commodity_req_chi where id='" + ls_id + "'");
            Assert.Equal("新增", Get("select state from commodity_req_chi where id='" + ls_id + "'"));
            Assert.Equal("16.00|T981", Get("select concat(price,'|',provider) from commodity where code='" + ls_code + "' and main_barcode='6980000000011'"));
            Assert.Equal(ls_code, Get("select code from comm_barcode where barcode='6980000000011'"));
            Assert.False(w.ue_verify());
            w.Close();
        }
    
        [Fact]
        public void NewCommodityFeesAreBilledOnceToTheirSupplier()
        {
            // Fee code 0992 of class 55 carries option1 50, the amount charged for each new
            // commodity.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into code_list(corpid,class,code,name,option1) values('100001','55','0992','新品建档费',50);"), Program.zg.ErrorMessage);
            w_datum_commodity_single lw_goods = Open<w_datum_commodity_single>("APP_130101"); // the goods made today in 商品资料
            // Two commodities for T981 are made today, so the fee report shows 2 x 50 = 100 for
            // that supplier.
            foreach (string[] goods in new[] { new[] { "T9801", "6980000000023", "T98甲" }, new[] { "T9802", "6980000000030", "T98乙" } })
            {
                Assert.True(lw_goods.ue_addtive());
                // Each field is typed into the window's current row, so the window's per-column
                // handling runs, instead of being inserted with SQL.
                foreach (var kv in new g.xdic("main_barcode", goods[1], "code", goods[0], "name", goods[2], "unit", "个", "provider", "T981"))
                    Type(lw_goods.dw_1, lw_goods.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
                Assert.True(lw_goods.ue_save(), Program.zg.ErrorMessage);
            }
            lw_goods.Close();
            w_commodity_fee_make w = Open<w_commodity_fee_make>("APP_140120");
            // The query covers today only, so commodities made on other days are not counted.
            Assert.True(w.ue_query(new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today), null, true));
            int li_row = w.dw_report.FindRow("provider='T981'", 1, w.dw_report.RowCount);
            Assert.Equal(100m, w.dw_report.GetItemDecimal(li_row, "money"));
            // A menu item tagged 货款冲抵 makes a fee bill of that type for the report rows, and the
            // bill is verified, as the verifier<>'' condition shows.
            w.RightMenuClicked(new System.Windows.Forms.Button { Tag = "货款冲抵" }, EventArgs.Empty);
            Assert.Equal("货款冲抵|0992|100.00", Get("select concat(f.type,'|',c.feecode,'|',c.money) from fee_fath f,fee_chi c where f.id=c.id and f.provider='T981' and f.verifier<>''"));
            // Making fees again returns 0 and fee_fath still holds one bill, so fees already
            // billed are not billed twice.
            Assert.Equal(0, w.ue_make_fee("现金收取"));
            Assert.Equal("1", Get("select count(*) from fee_fath where provider='T981'"));
            w.Close();
            // The bill is in the supplier's account: 厂商往来台帐 and 厂商未付款报表 show it.
            g.xdic lx_today = new g.xdic("startdate", DateTime.Today, "enddate", DateTime.Today, "provider", "T981");
            // The same bill shows in two reports, picked by menu code: summed as 100 in one and as
            // -100 unpaid in the other.
            Assert.Equal("厂商费用登记单:100.00", StockAccountTests.Rows("APP_180129", lx_today, "bill_type,sum_fee"));
            Assert.Equal("T981:-100.00", StockAccountTests.Rows("APP_180133", lx_today, "provider,sum_wfk"));
        }

        [Fact]
        public void PaymentFeesOfTheCheckedTypesAreBilled()
        {
            // Payment code T98TG 团购 carries option1 5. Today's sales of a T981 commodity are 200
            // paid by 团购 and 80 by 代金券.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into commodity(code,name,provider) values('T9801','T98甲','T981');
                insert into code_list(corpid,class,code,name,option1) values('100001','SX','T98TG','团购',5);
                insert into sell_waste_all(selldate,payment,code,sum_sell) values(now(),'团购','T9801',200),(now(),'代金券','T9801',80);"), Program.zg.ErrorMessage);
            w_otherpay_fee_make w = Open<w_otherpay_fee_make>("APP_140121");
            // The window opens with 团购 as its payment.
            Assert.Equal("团购", w.is_payment);
            Type(w.dw_4, 1, "startdate", DateTime.Today.ToString("yyyy-MM-dd"));
            Type(w.dw_4, 1, "enddate", DateTime.Today.ToString("yyyy-MM-dd"));
            Assert.True(w.ue_query());
            // Only the 团购 sales count: 200 x 5 / 100 = 10. The 代金券 80 is left out.
            Assert.Equal(10m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("provider='T981'", 1, w.dw_report.RowCount), "money"));
            // Here ue_make_fee returns 1 for the one bill made, against 0 in the fee test above
            // when nothing new was billed.
            Assert.Equal(1, w.ue_make_fee("现金收取"));
            Assert.Equal("现金收取|T98TG|10.00", Get("select concat(f.type,'|',c.feecode,'|',c.money) from fee_fath f,fee_chi c where f.id=c.id and f.provider='T981'"));
            w.Close();
        }
    
        [Fact]
        public void PackCommodityIsAddedWithItsComponentAndEdited()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into commodity(code,name,nature,provider,price,costprice) values('T9801','T98单瓶','单品','T981',2.5,2);"), Program.zg.ErrorMessage);
            w_datum_commodity_piece w = Open<w_datum_commodity_piece>("APP_130103");
            Assert.True(w.ue_addtive());
            int li_row = w.dw_1.il_CurrentRow;
            Type(w.dw_1, li_row, "code", "T9810");
            Type(w.dw_1, li_row, "name", "T98整箱");
            // dw_3 holds the pack's components. Choosing T9801 copies its supplier T981 onto the
            // pack header.
            w.dw_3.InsertRow(0);
            Type(w.dw_3, 1, "code", "T9801");
            Assert.Equal("T981", w.dw_1.GetItemString(li_row, "provider"));
            // Twelve of the component at 2.5 give a pack price of 12 x 2.5 = 30.
            Type(w.dw_3, 1, "amount", "12");
            Assert.Equal(30m, w.dw_1.GetItemDecimal(li_row, "price"));
            // Typing 28 over the computed price sets memprice to the same 28.
            Type(w.dw_1, li_row, "price", "28");
            Assert.Equal(28m, w.dw_1.GetItemDecimal(li_row, "memprice"));
            Assert.True(w.ue_save());
            Assert.Equal("T98整箱|28.00", Get("select concat(name,'|',price) from commodity where code='T9810'"));
            // Components are saved in commodity_chi with the pack's code as id and the amount to
            // three decimals.
            Assert.Equal("12.000", Get("select amount from commodity_chi where id='T9810' and code='T9801'"));

            w.Close();

            // A fresh window reloads the pack with its component, so the edit below updates the
            // saved rows.
            w = Open<w_datum_commodity_piece>("APP_130103");
            Assert.True(w.ue_query(new g.xdic("code", "T9810"), null, true));
            Assert.Equal(12m, w.dw_3.GetItemDecimal(1, "amount"));
            Type(w.dw_1, w.dw_1.il_CurrentRow, "name", "T98整箱二");
            Assert.True(w.ue_save());
            Assert.Equal("T98整箱二", Get("select name from commodity where code='T9810'"));
            w.Close();
        }
    
        [Fact]
        public void ContractIsAddedForEveryStoreAndEdited()
        {
            w_datum_contract_jy w = Open<w_datum_contract_jy>("APP_140102");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Assert.StartsWith("HTJY", ls_id);
            // A new contract gets one dw_3 row for each store whose sys_organ state is 正常.
            Assert.Equal(Get("select count(*) from sys_organ where state='正常'"), w.dw_3.RowCount.ToString());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "T981");
            Type(w.dw_1, w.dw_1.il_CurrentRow, "enddate", "2030-12-31");
            Assert.True(w.ue_save());
            Assert.Equal("T981|2030-12-31", Get("select concat(provider,'|',enddate) from contract where id='" + ls_id + "'"));
            // Store 0001's row keeps its own end date rather than taking the header's enddate.
            Assert.Equal("2099-12-31", Get("select enddate from contract_organ where id='" + ls_id + "' and organ='0001'"));
            w.Close();

            w = Open<w_datum_contract_jy>("APP_140102");
            // Reopened by id, the contract lists store 0001 first, and editing the remark updates
            // the same contract row.
            Assert.True(w.ue_query(new g.xdic("id", ls_id), null, true));
            Assert.Equal("0001", w.dw_3.GetItemString(1, "organ"));
            Type(w.dw_1, w.dw_1.il_CurrentRow, "remark", "改签");
            Assert.True(w.ue_save());
            Assert.Equal("改签", Get("select remark from contract where id='" + ls_id + "'"));
            w.Close();
        }
    
        [Fact]
        public void EnterpriseHomeScreenOpensTheWindowOfATile()
        {
            Program.GetWebAppMenu();
            w_main_chrome frame = new w_main_chrome();
            w_enter_main1 home = new w_enter_main1();
            home.Show();
            home.MdiParent = frame;
            Button tile = home.pnl_menu.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).First(b => b.Text == "商品建档申请单");
            // Tile width is 120; the height depends on the screen width SW, 88 below 1920 and 82
            // otherwise.
            Assert.Equal(new System.Drawing.Size(120, home.SW < 1920 ? 88 : 82), tile.Size);
            // Button.OnClick is protected, so it is called through reflection to raise Click on
            // the tile.
            typeof(Button).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(tile, new object[] { EventArgs.Empty });
            // The tile opens exactly one w_bill_commodity as a tab in the frame's browser
            // container.
            Assert.Single(frame.browserContainer1.TabForms.OfType<w_bill_commodity>());
            frame.Dispose();
        }
    }
}
