// Stock by store, supplier balance printing, integral bills, move applications, branch rights, bank and client accounts and fee settings behind the licence check, on rows the tests put in (key prefixes T97, TS4).
using System;
using System.Collections.Generic;
using System.Linq;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>What Program sets up before the expiry check, the super user signed in, and the stock of department T97D.</summary>
    public class StockAccountFixture : IDisposable
    {
        /// <summary>
        /// Runs before the fixture's inserts, so leftovers of an interrupted run cannot collide,
        /// and again on Dispose. Every seeded row carries a T97 or TS4 key that these deletes match
        /// by code, id, posid or department.
        /// </summary>
        const string Clean = @"delete from commodity where code like 'T97%'; delete from sys_depart where code='T97D'; delete from cur_stock where depart='T97D'; delete from provider where code='T97P'; delete from vip_type where type like 'T97%'; delete from personnel where code='T97U'; delete from operator_pur_fd where operator='T97U';
            delete from pay_record where provider in ('TS4P','T97U'); delete from account_bank where code='TS4B'; delete from sys_finance where code='TS4B'; delete from account_client where client='TS4K'; delete from code_list where code like 'TS4%'; delete from sell_waste_all where posid='TS4';
            delete from check_chi where id in (select id from check_fath where import='T97D'); delete from check_fath where import='T97D'; delete from plan_fath where id like 'TS4%'; delete from plan_chi where id like 'TS4%'; delete from contract where id like 'TS4%'; delete from contract_organ where id like 'TS4%';
            delete from billdata_fath where id like 'TS4%'; delete from billdata_chi where id like 'TS4%'; delete from adjust_fath where id like 'TS4%'; delete from adjust_chi where id like 'TS4%';";

        public StockAccountFixture()
        {
            // SignIn runs before the seed, which goes through Program.zg.
            SignIn();
            // T9701 has two batches of 3 and 2 units costing 60 and 40, and T9702 sits at −1,
            // giving a positive and a negative goods. Each bank and client account has one row
            // inside the queried month and one outside. The four sales rows split into two TS4现
            // receipts and one TS4卡 receipt.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','T97D','测试库存部','0001','0001','S2');
                insert into commodity(code,name,spec,unit,nature,price,costprice) values('T9701','测试大米','5kg','袋','单品',30,20),('T9702','测试食用油','5L','桶','单品',60,45);
                insert into cur_stock(corpid,organ,depart,code,acceptid,amount,sum_cost) values('100001','0001','T97D','T9701','T97YS1',3,60),('100001','0001','T97D','T9701','T97YS2',2,40),('100001','0001','T97D','T9702','T97YS1',-1,-45);
                insert into provider(code,name,corporation,bank,taxnum) values('T97P','测试粮油','测试粮油有限公司','工商银行','T97TAX');
                insert into vip_type(type,name) values('T97K','测试金卡');
                insert into personnel(corpid,code,name,organ,type) values('100001','T97U','测试店员','0002','用户');
                insert into sys_finance(corpid,organ,code,name) values('100001','0001','TS4B','测试帐户');
                insert into account_bank(corpid,organ,code,busdate,bill_type,billid,resume,sum_in,sum_out) values('100001','0001','TS4B','2001-05-02','收入登记单','TS4SR1','收入',100,0),('100001','0001','TS4B','2001-06-02','收入登记单','TS4SR2','收入',7,0);
                insert into account_client(corpid,voucher,bill_type,busdate,organ,client,occur_sum) values('100001','TS4PF1','批发出库单','2001-05-02','0001','TS4K',80),('100001','TS4PF2','批发出库单','2001-06-02','0001','TS4K',9);
                insert into code_list(corpid,class,code,name,option1,state) values('100001','SX','TS4S','测试支付',0.6,'正常');
                insert into sell_waste_all(selldate,posid,receipt,payment,depart,code,sum_sell) values('2001-05-02 09:00','TS4','1','TS4现','000101','T9701',10),('2001-05-02 09:00','TS4','1','TS4现','000101','T9702',5),('2001-05-02 10:00','TS4','2','TS4现','000101','T9701',20),('2001-05-03 10:00','TS4','3','TS4卡','000101','T9701',8);"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Reruns the same deletes that the constructor ran before seeding.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// Same collection as the other Program tests, so none of them run in parallel over the shared
    /// static state.
    /// </summary>
    [Collection("Program")]
    public class StockAccountTests : IClassFixture<StockAccountFixture>
    {
        [Fact]
        public void StockByStoreSumsTheBatchesOfEachGoodsAndFiltersNegativeStock()
        {
            w_repo_acc_stock w = Open<w_repo_acc_stock>("APP_021581");
            // Querying organ 0001 and department T97D sums the batches per goods. T9701 gives 3 +
            // 2 = 5 units and, at price 30, a sum_price of 150.
            Assert.True(w.ue_query(new xdic("organ", "0001", "depart", "T97D"), null, true));
            Assert.Equal(2, w.dw_report.RowCount);
            Assert.Equal("T9701", w.dw_report.GetItemString(1, "code"));
            Assert.Equal(5m, w.dw_report.GetItemDecimal(1, "amount"));
            Assert.Equal(150m, w.dw_report.GetItemDecimal(1, "sum_price"));
            // The handler is called with a new checked RadioButton labelled 负库存. Afterwards only
            // T9702, at −1, is listed.
            w.radio_CheckedChanged(new System.Windows.Forms.RadioButton { Text = "负库存", Checked = true }, EventArgs.Empty);
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal("T9702", w.dw_report.GetItemString(1, "code"));
            w.Close();
        }

        [Fact]
        public void StockByStoreFindFromTheRightMenuGoesToTheRowOfTheConditionTyped()
        {
            using (w_repo_acc_stock w = Open<w_repo_acc_stock>("APP_021581")) // 商品库存查询
            {
                Assert.True(w.ue_query(new xdic("organ", "0001", "depart", "T97D"), null, true));
                // The query leaves the first row current, so the later move to T9702 proves that
                // the find ran.
                Assert.Equal(1, w.dw_report.il_CurrentRow);
                // WithDialog fills the quick-find dialog's single text box with a row condition
                // and confirms it, while the right-click 查找 entry opens the dialog.
                WithDialog<w_basic_quick>(d => { d.Controls.OfType<System.Windows.Forms.TextBox>().Single().Text = "code='T9702'"; d.DialogResult = System.Windows.Forms.DialogResult.OK; }, () => RightClick(w.dw_report, "查找"));
                Assert.Equal("T9702", w.dw_report.GetItemString(w.dw_report.il_CurrentRow, "code"));
            }
        }

        [Fact]
        public void SpecialPriceOnTheChosenStockRowsMakesAPromotionBillOfThoseGoods()
        {
            try
            {
                // The stock window is opened as a sheet of a frame, so the bill it starts can be
                // counted among the frame's tabs.
                InFrame(frame =>
                {
                    w_repo_acc_stock w = Sheet<w_repo_acc_stock>(frame, "商品库存查询", out _);
                    Assert.True(w.ue_query(new xdic("organ", "0001", "depart", "T97D"), null, true));
                    // Row 0 selects every row, so both seeded goods go into the promotion bill, as
                    // the T9701,T9702 assert shows.
                    w.dw_report.SelectRow(0, true);
                    // The menu item carries the report as its Tag, the way the right-click menu
                    // calls RightMenuClicked. The bill opens as one more tab of the frame.
                    w.RightMenuClicked(new System.Windows.Forms.ToolStripMenuItem("特价促销") { Tag = w.dw_report }, EventArgs.Empty);
                    Assert.Single(frame.browserContainer1.TabForms.OfType<w_bill_agio>());
                    // group_concat lists the codes of the bill in code order after its bill type,
                    // in one string.
                    Assert.Equal("商品特价促销单:T9701,T9702", Get("select concat(f.bill_type,':',group_concat(c.code order by c.code)) from adjust_fath f join adjust_chi c on c.id=f.id where c.code like 'T97%' group by f.id"));
                });
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from adjust_fath where id in (select id from adjust_chi where code like 'T97%'); delete from adjust_chi where code like 'T97%';"); }
        }

        [Fact]
        public void ZeroStockListsOnlyGoodsWithoutStockThatMeetEveryConditionGiven()
        {
            // Runs before the inserts and again in the finally, so these extra goods, barcode,
            // sales and supplier prices never reach other tests.
            const string ls_clean = "delete from sell_data where depart='T97D'; delete from provider_price where code like 'T97%'; delete from comm_barcode where code like 'T97%'; delete from commodity where code in ('T9703','T9704');";
            // T9703 and T9704 have no stock rows in T97D, and only T9703 is of supplier T97P. The
            // barcode belongs to T9701, which has stock.
            Assert.True(Program.zg.ExecuteSQLTransaction(ls_clean + @"
                insert into commodity(code,name,spec,unit,nature,provider) values('T9703','测试面粉','5kg','袋','单品','T97P'),('T9704','测试挂面','1kg','包','单品','T97Q');
                insert into provider_price(code,provider) values('T9703','T97P'),('T9704','T97Q');
                insert into comm_barcode(code,barcode) values('T9701','6900000097010');
                insert into sell_data(organ,depart,busdate,code,amount,sellmoney) values('0001','T97D','2001-05-02','T9701',1,30),('0001','T97D','2001-05-02','T9703',1,20),('0001','T97D','2001-05-02','T9704',1,10);"), Program.zg.ErrorMessage);
            try
            {
                using (w_repo_acc_stock w = Open<w_repo_acc_stock>("APP_021581")) // 商品库存查询, 零库存
                {
                    // 零库存 is switched on before querying, so the query lists goods without stock
                    // rather than stock rows.
                    w.radio_CheckedChanged(new System.Windows.Forms.RadioButton { Text = "零库存", Checked = true }, EventArgs.Empty);
                    // Only T9703 meets all three conditions. T9704 has supplier T97Q, and T9701
                    // and T9702 have no supplier and have stock rows.
                    Assert.True(w.ue_query(new xdic("depart", "T97D", "provider", "T97P", "code", "T97"), null, true));
                    // The code is read from every row, so any extra goods would break the
                    // equality.
                    Assert.Equal(new[] { "T9703" }, Enumerable.Range(1, w.dw_report.RowCount).Select(i => w.dw_report.GetItemString(i, "code")));
                    // The barcode is T9701's and T9701 has stock, so no row meets both conditions.
                    Assert.True(w.ue_query(new xdic("depart", "T97D", "barcode", "6900000097010"), null, true));
                    Assert.Equal(0, w.dw_report.RowCount);
                }
            }
            finally
            {
                Program.zg.ExecuteSQLTransaction(ls_clean);
            }
        }

        [Fact]
        public void SupplierBalancePrintsTheSupplierHeadAndOnlyLinesWithAReceivedSum()
        {
            w_bill_balance_prov w = Open<w_bill_balance_prov>("APP_180181");
            // The head row is inserted and made current before the supplier is typed. The head
            // built below then carries that supplier's corporation and tax number.
            int li_row = w.dw_1.InsertRow(0);
            w.dw_1.ScrollToRow(li_row);
            Type(w.dw_1, li_row, "provider", "T97P");
            xdic head = new xdic("compute_10", 1234.5m, "bank", "票面银行");
            // The head xdic is filled in place. The supplier's corporation and tax number are
            // added, the bank given here is kept, and compute_10 = 1234.5 comes back written out
            // in words as jsjedx.
            w.SetFasetReportJson(head, "fath");
            Assert.Equal("测试粮油有限公司", head.GetString("corporation"));
            Assert.Equal("T97TAX", head.GetString("taxnum"));
            Assert.Equal("票面银行", head.GetString("bank"));
            Assert.Equal("壹仟贰佰叁拾肆元伍角整", head.GetString("jsjedx"));
            List<xdic> lines = new List<xdic> { new xdic("code", "A", "reced_sum", 10m, "resu", 0), new xdic("code", "B", "reced_sum", 0m, "resu", 0), new xdic("code", "C", "reced_sum", 0m, "resu", 1) };
            // The list is changed in place. A stays for its received sum of 10, B is dropped with
            // a zero sum and resu 0, and C stays with resu 1 even though its sum is zero.
            w.SetFasetReportJson(lines, "chi");
            Assert.Equal(new[] { "A", "C" }, lines.Select(r => r.GetString("code")));
            w.Dispose();
        }

        [Fact]
        public void DoubleIntegralBillOfACardTypeIsSaved()
        {
            w_bill_integral_set w = Open<w_bill_integral_set>("APP_170181");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Assert.StartsWith("01JB", ls_id);
            // Setting 卡类 as provider, together with ModifyChildStyle, lets the detail code column
            // take a card type such as T97K.
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "卡类");
            w.ModifyChildStyle("卡类");
            // Uses the detail row the new bill already has, or inserts one when there is none.
            int li_row = w.dw_2.RowCount > 0 ? 1 : w.dw_2.InsertRow(0);
            w.dw_2.ScrollToRow(li_row);
            // SetColumn and then SetText put the code in as text typed into the current column.
            w.dw_2.SetColumn("code");
            w.dw_2.SetText("T97K");
            Type(w.dw_2, li_row, "integral", "2");
            Assert.True(w.ue_save());
            // The integral of 2 is stored with two decimals and read back as "2.00".
            Assert.Equal("2.00", Get("select integral from adjust_chi where id='" + ls_id + "' and code='T97K'"));
            Assert.Equal("卡类", Get("select provider from adjust_fath where id='" + ls_id + "'"));
            Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
            w.Close();
        }

        [Fact]
        public void MoveApplicationIsCreatedSavedAndVerifiedIntoADistributionBill()
        {
            w_bill_moveapply w = Open<w_bill_moveapply>("APP_150107");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Assert.StartsWith("01SB", ls_id);
            try
            {
                // export 000101 goes into the head. Detail row 1 is used without an InsertRow,
                // because the new bill starts with one.
                Type(w.dw_1, w.dw_1.il_CurrentRow, "export", "000101");
                w.dw_2.ScrollToRow(1);
                w.dw_2.SetColumn("code");
                w.dw_2.SetText("T9701");
                Assert.Equal("T9701", w.dw_2.GetItemString(1, "code"));
                Type(w.dw_2, 1, "organ", "0001");
                Type(w.dw_2, 1, "amount", "4");
                Assert.True(w.ue_save());
                // The amount is stored with three decimals, "4.000".
                Assert.Equal("4.000", Get("select amount from billapply_chi where id='" + ls_id + "' and code='T9701'"));

                // a 配送单 numbered in its own window first: the approval's 配送单 takes the next number of the same count
                w_bill_send s = Open<w_bill_send>("APP_160103");
                // Numbering a distribution bill here and then disposing its window fixes the last
                // number used. The bill that the verify makes must take the next one.
                Assert.True(s.ue_addtive());
                string ls_numbered = s.is_billid;
                s.Dispose();
                Assert.True(w.ue_verify());
                // The id is a ten-character prefix followed by a four-digit count. The expected id
                // adds one to the count, so 0007 becomes 0008, kept at four digits by "0000".
                string ls_ps = ls_numbered.Substring(0, 10) + (int.Parse(ls_numbered.Substring(10)) + 1).ToString("0000");
                Assert.Equal("系统管理员", Get("select verifier from billapply_fath where id='" + ls_id + "'"));
                Assert.Equal("商品配送单", Get("select bill_type from billdata_fath where id='" + ls_ps + "'"));
                // 80.00 is 4 units at 20, the unit cost of each T9701 batch in the fixture (60/3
                // and 40/2).
                Assert.Equal("80.00", Get("select sum_cost from billdata_chi where id='" + ls_ps + "' and code='T9701'"));
            }
            finally
            {
                // Deletes the application and every distribution bill whose sourceid points to it,
                // whether or not the asserts passed.
                Program.zg.ExecuteSQLTransaction(string.Format("delete from billapply_chi where id='{0}'; delete from billapply_fath where id='{0}'; delete from billdata_chi where id in (select id from billdata_fath where sourceid='{0}'); delete from billdata_fath where sourceid='{0}';", ls_id));
                w.Close();
            }
        }

        [Fact]
        public void BranchRightsOfAnOperatorAreSavedAndReadBack()
        {
            w_operator_fd_pur w = Open<w_operator_fd_pur>("APP_190106");
            // FindRow returns 0 when no row matches, so li_user > 0 proves the fixture's T97U is
            // listed.
            int li_user = w.dw_1.FindRow("code='T97U'", 1, w.dw_1.RowCount);
            Assert.True(li_user > 0);
            w.dw_1.ScrollToRow(li_user);
            // The handler is called directly with the row, which loads T97U's rights into
            // purinfo.dw_pur.
            w.dw_1_RowFocusChanged(w.dw_1, new Sybase.DataWindow.RowFocusChangedEventArgs(li_user));
            int li_row = w.purinfo.dw_pur.FindRow("subapp_id='APP_021581'", 1, w.purinfo.dw_pur.RowCount);
            // T97U has no operator_pur_fd rows yet, because Clean removed them, so APP_021581
            // shows as 禁用.
            Assert.Equal("禁用", w.purinfo.dw_pur.GetItemString(li_row, "state"));
            w.purinfo.dw_pur.SetItem(li_row, "state", "正常");
            // SyncCurrent runs before ue_save so the edited state is part of what gets saved.
            w.purinfo.SyncCurrent();
            Assert.True(w.ue_save(), Program.zg.ErrorMessage);
            // The row is saved for T97U under organ 0002, the organ the fixture gives this user.
            Assert.Equal("正常", Get("select state from operator_pur_fd where operator='T97U' and organ='0002' and subapp_id='APP_021581'"));
            w.Close();

            w_operator_fd_pur w2 = Open<w_operator_fd_pur>("APP_190106");
            // A fresh window reads the rights straight from operator_pur_fd, so 正常 here comes from
            // the database and not from the edited buffer.
            w2.purinfo.LoadOperatorPur("T97U", "0002", "operator_pur_fd");
            Assert.Equal("正常", w2.purinfo.dw_pur.GetItemString(w2.purinfo.dw_pur.FindRow("subapp_id='APP_021581'", 1, w2.purinfo.dw_pur.RowCount), "state"));
            w2.Close();
        }

        /// <summary>The rows of the report of menu row as_module queried with aq, as "col1:col2..|..".</summary>
        internal static string Rows(string as_module, xdic aq, string as_cols)
        {
            w_basic_zgreport w = Open<w_basic_zgreport>(as_module);
            Assert.True(w.ue_query(aq, null, true), Program.zg.ErrorMessage);
            // Joins each row's columns with ":" and the rows with "|". For example, billid,sum_in
            // on the bank ledger gives "TS4SR1:100.00".
            string ls_rows = string.Join("|", Enumerable.Range(1, w.dw_report.RowCount).Select(r => string.Join(":", as_cols.Split(',').Select(c => w.dw_report.GetItemString(r, c)))));
            w.Close();
            return ls_rows;
        }

        /// <summary>
        /// A query for the whole month plus one extra key. It takes in the first seeded bank row,
        /// the first client row and all four sales rows, and leaves out the second bank and client
        /// rows.
        /// </summary>
        internal static xdic May(string as_key, string as_value) => new xdic("startdate", new DateTime(2001, 5, 1), "enddate", new DateTime(2001, 5, 31), as_key, as_value);

        [Fact]
        public void IncomeIsBookedIntoItsBankAccountAndTakenBack()
        {
            w_bill_income w = Open<w_bill_income>("APP_180110");
            Assert.True(w.ue_addtive());
            // The id is read from the head row right after ue_addtive, before anything is typed.
            string ls_id = w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "id");
            // Supplier TS4P, bank account TS4B and a sum of 40 go into the head row one column at
            // a time.
            foreach (var kv in new xdic("provider", "TS4P", "bank_code", "TS4B", "sum_paid", "40")) Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Verifying books the 40 as sum_in on TS4B under this bill id.
            Assert.Equal("40.00", Get("select sum_in from account_bank where billid='" + ls_id + "' and code='TS4B'"));
            Assert.True(w.ue_cancel());
            // After ue_cancel, no account_bank row is left for the bill.
            Assert.Equal("0", Get("select count(*) from account_bank where billid='" + ls_id + "'"));
            w.Close();
        }

        [Fact]
        public void LoanIsPaidOutOfItsBankAccountOnlyToABorrower()
        {
            w_bill_loan w = Open<w_bill_loan>("APP_180112");
            Assert.True(w.ue_addtive());
            string ls_id = w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "id");
            foreach (var kv in new xdic("bank_code", "TS4B", "sum_paid", "25")) Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(w.ue_save());
            // Without a provider the verify is refused. Setting T97U then lets it through, and it
            // books 25 as sum_out.
            Assert.False(w.ue_verify());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "T97U");
            Assert.True(w.ue_verify());
            Assert.Equal("25.00", Get("select sum_out from account_bank where billid='" + ls_id + "' and code='TS4B'"));
            w.Close();
        }

        [Fact]
        public void LoanRepaymentAndAccountChangeBillsQueriedWithATypedBillNumberListThatBillAlone()
        {
            // The same steps run for each of the three bill windows.
            foreach (string ls_module in new[] { "APP_180112", "APP_180113", "APP_180109" })
            {
                w_basic_zgdatum w = Open<w_basic_zgdatum>(ls_module);
                List<string> ls_ids = new List<string>();
                for (int i = 0; i < 2; i++)
                {
                    Assert.True(w.ue_addtive());
                    ls_ids.Add(w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "id"));
                    // Both bills get the same provider, account and sum, so only the id tells them
                    // apart.
                    foreach (var kv in new xdic("provider", "T97U", "bank_code", "TS4B", "sum_paid", "5")) Type(w.dw_1, w.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
                    Assert.True(w.ue_save());
                }
                // Queried with the first id, only that bill may be listed. The second bill, saved
                // with the same values, must stay out.
                Assert.True(QueryInDialog(w, new xdic("id", ls_ids[0])));
                Assert.Equal(ls_ids[0], string.Join(",", Enumerable.Range(1, w.dw_1.RowCount).Select(r => w.dw_1.GetItemString(r, "id"))));
                w.Close();
            }
        }

        [Fact]
        public void StockCountBillAndTheStockCountListQueriedWithATypedBillNumberListThatBillAlone()
        {
            w_bill_erpcheck w = Open<w_bill_erpcheck>("APP_160119");
            List<string> ls_ids = new List<string>();
            // Two count bills for T9701 in T97D, with amounts 7 and 9, both dated today.
            foreach (string ls_amount in new[] { "7", "9" })
            {
                Assert.True(w.ue_addtive());
                ls_ids.Add(w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "id"));
                Type(w.dw_1, w.dw_1.il_CurrentRow, "import", "T97D");
                Type(w.dw_1, w.dw_1.il_CurrentRow, "busdate", DateTime.Today.ToString("yyyy-MM-dd"));
                Type(w.dw_2, 1, "code", "T9701");
                Type(w.dw_2, 1, "amount", ls_amount);
                Assert.True(w.ue_save());
            }
            Assert.True(QueryInDialog(w, new xdic("id", ls_ids[0])));
            Assert.Equal(ls_ids[0], string.Join(",", Enumerable.Range(1, w.dw_1.RowCount).Select(r => w.dw_1.GetItemString(r, "id"))));
            w.Close();
            w_check_treasurer t = Open<w_check_treasurer>("APP_160124"); // 盘点财务单据
            // The count list is queried for the second id, so each window is checked against a
            // different bill.
            Assert.True(QueryInDialog(t, new xdic("id", ls_ids[1])));
            Assert.Equal(ls_ids[1], string.Join(",", Enumerable.Range(1, t.dw_report.RowCount).Select(r => t.dw_report.GetItemString(r, "id"))));
            t.Close();
        }

        [Fact]
        public void StockCountListHoldsTheCountsOfTheDaysTypedInItsQuery()
        {
            // PD1 lies in the queried month and PD2 is dated curdate(), so only PD1 may be listed.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into check_fath(id,corpid,bill_type,organ_code,organ,import,billid,busdate) values('T97PD1','100001','商品实盘单','0001','0001','T97D','T97PD1','2020-01-15'),('T97PD2','100001','商品实盘单','0001','0001','T97D','T97PD2',curdate());"), Program.zg.ErrorMessage);
            w_check_treasurer t = Open<w_check_treasurer>("APP_160124"); // 盘点财务单据
            // This query holds only the date range, no id.
            Assert.True(QueryInDialog(t, new xdic("startdate", new DateTime(2020, 1, 1), "enddate", new DateTime(2020, 1, 31))));
            Assert.Equal("T97PD1", string.Join(",", Enumerable.Range(1, t.dw_report.RowCount).Select(r => t.dw_report.GetItemString(r, "id"))));
            t.Close();
        }

        [Fact]
        public void PlanContractOrderAndDiscountReportsQueriedWithATypedBillNumberListThatBillsRowsAlone()
        {
            // Two rows of each kind are put in, with ids ending 1 and 2. Each report is queried
            // for the one ending 1.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into plan_fath(id,corpid,organ_code,type,startdate,enddate) values('TS4JH1','100001','0001','部门',curdate(),curdate()),('TS4JH2','100001','0001','部门',curdate(),curdate());
                insert into plan_chi(id,code,name,sum_price) values('TS4JH1','T97D','测试库存部',100),('TS4JH2','T97D','测试库存部',200);
                insert into contract(id,corpid,provider,startdate,enddate) values('TS4HT1','100001','T97P',curdate(),curdate()),('TS4HT2','100001','T97P',curdate(),curdate());
                insert into contract_organ(id,organ,corpid) values('TS4HT1','0001','100001'),('TS4HT2','0001','100001');
                insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,import,provider) values('TS4DH1','100001','商品订货单',curdate(),'0001','0001','T97D','T97P'),('TS4DH2','100001','商品订货单',curdate(),'0001','0001','T97D','T97P');
                insert into billdata_chi(id,nd,code,amount) values('TS4DH1',1,'T9701',3),('TS4DH2',1,'T9702',4);
                insert into adjust_fath(id,corpid,organ_code,bill_type,busdate,startdate,enddate,verifier) values('TS4TJ1','100001','0001','商品特价促销单',curdate(),curdate(),curdate(),'admin'),('TS4TJ2','100001','0001','商品特价促销单',curdate(),curdate(),curdate(),'admin');
                insert into adjust_chi(id,code,name,price_old,price_new) values('TS4TJ1','T9701','测试大米',30,28),('TS4TJ2','T9702','测试食用油',60,55);"), Program.zg.ErrorMessage);
            // Each entry is module:id. Split(':') yields the menu row to open and the id to query.
            foreach (string ls_module in new[] { "APP_021419:TS4JH1", "APP_140125:TS4HT1", "APP_150122:TS4DH1", "APP_160229:TS4TJ1" }) // 销售计划完成, 合同期限报表, 订单报表, 折扣销售报表
            {
                w_basic_zgreport w = Open<w_basic_zgreport>(ls_module.Split(':')[0]);
                Assert.True(QueryInDialog(w, new xdic("id", ls_module.Split(':')[1])));
                // Rebuilding module:listed ids matches the entry only when the report lists
                // exactly that id, for example "APP_021419:TS4JH1".
                Assert.Equal(ls_module, ls_module.Split(':')[0] + ":" + string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(r => w.dw_report.GetItemString(r, "id"))));
                w.Close();
            }
        }

        /// <summary>
        /// Of the two TS4B rows, only TS4SR1 falls in the month that May queries, so the ledger
        /// shows one row of 100.00.
        /// </summary>
        [Fact]
        public void BankLedgerShowsTheRowsOfTheAccountInTheDays() =>
            Assert.Equal("TS4SR1:100.00", Rows("APP_180136", May("code", "TS4B"), "billid,sum_in"));

        /// <summary>
        /// Of the client's two bills, only TS4PF1 lies in the queried month, so the summary shows
        /// 80.00 and not 89.
        /// </summary>
        [Fact]
        public void ClientBalanceShowsTheAccountOfTheClientInTheDays() =>
            Assert.Equal("TS4K:80.00", Rows("APP_180131", May("client", "TS4K"), "client,occur_sum")); // 汇总, as the window opens

        [Fact]
        public void PaymentMethodFeeRateIsSavedAndReadBack()
        {
            w_payment_feeset w = Open<w_payment_feeset>("APP_180126");
            // The list is queried before editing so that FindRow has rows to search.
            Assert.True(w.ue_query());
            Assert.True(w.dw_report.FindRow("name='银联云闪付'", 1, w.dw_report.RowCount) > 0);
            // FindRow returns 0 for 现金, so cash is not among the methods listed.
            Assert.Equal(0, w.dw_report.FindRow("name='现金'", 1, w.dw_report.RowCount));
            Type(w.dw_report, w.dw_report.FindRow("name='支付宝'", 1, w.dw_report.RowCount), "option1", "0.6");
            Type(w.dw_report, w.dw_report.FindRow("code='TS4S'", 1, w.dw_report.RowCount), "option1", "0.8");
            Assert.True(w.ue_save());
            // group_concat joins with commas, which are turned into spaces here. option1 comes
            // back with four decimals.
            Assert.Equal("0.6000 0.8000", Get("select group_concat(option1 order by code) from code_list where class='SX' and name in ('支付宝','测试支付')").Replace(",", " "));
            w.Close();
            // Puts 支付宝 back to 0 so a rerun starts from the same rate; the TS4S row goes away with
            // Clean.
            Program.zg.ExecuteSQL("update code_list set option1=0 where class='SX' and name='支付宝'");
        }

        [Fact]
        public void FeeItemIsAddedToTheCatalogueOfItsCompany()
        {
            w_feeitem_set w = Open<w_feeitem_set>("APP_180127");
            Assert.True(w.ue_query());
            int li_row = w.dw_report.InsertRow(0);
            // Class 55 is set with SetItem rather than typed. The catalogue is the set of
            // code_list rows of that class.
            w.dw_report.SetItem(li_row, "class", "55");
            foreach (var kv in new xdic("code", "TS4F", "name", "测试进场费", "option1", "12")) Type(w.dw_report, li_row, kv.Key, (string)kv.Value);
            Assert.True(w.ue_save());
            // The saved row carries company 100001 although none was typed, and option1 is stored
            // with four decimals.
            Assert.Equal("测试进场费:12.0000:100001", Get("select concat(name,':',option1,':',corpid) from code_list where class='55' and code='TS4F'"));
            w.Close();
        }

        /// <summary>
        /// TS4现 covers receipts 1 and 2, which is two tickets summing 10 + 5 + 20 = 35. TS4卡 has
        /// one ticket of 8.
        /// </summary>
        [Fact]
        public void PaymentsByDateCountTheTicketsAndSumTheSalesOfEachPayment() =>
            Assert.Equal("TS4现:2:35.00|TS4卡:1:8.00", Rows("APP_180135", May("organ", "0001"), "payment,tick,sum_sell"));
    }
}
