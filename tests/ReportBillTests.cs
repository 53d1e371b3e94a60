// Bills made from report rows (a return of corrected stock to the goods' main supplier, a refusal told and no sheet), the summary modes of the ordering reports and the bill windows' 查询 of their own bills, behind the licence check: department H7D of store 0001 holds goods H7001/H7002 of supplier H7P (a spill bill approved in its window).
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// The class shares the "Program" collection, so xUnit runs it apart from other classes in that
    /// collection rather than in parallel with them. xUnit builds a new instance for each fact, so
    /// the constructor and Dispose wrap every fact. Each fact therefore starts from freshly seeded
    /// H7 rows and an approved spill bill.
    /// </summary>
    [Collection("Program")]
    public class ReportBillTests : IClassFixture<BillFixture>, IDisposable
    {
        /// <summary>
        /// The cleanup runs before seeding, so rows left by an aborted run can't collide with the
        /// inserts, and again in Dispose. The adjust_fath and datachange_fath heads are found
        /// through their child rows, so they must be deleted before adjust_chi and datachange_chi,
        /// or the subqueries would find nothing. Bill heads are matched by export or import
        /// department instead.
        /// </summary>
        const string Clean = @"delete from billdata_fath where export='H7D' or import='H7D'; delete from billdata_chi where code like 'H7%'; delete from cur_stock where depart='H7D'; delete from account where depart='H7D';
            delete from adjust_fath where id in (select id from adjust_chi where code like 'H7%'); delete from adjust_chi where code like 'H7%'; delete from sell_data where depart='H7D';
            delete from datachange_fath where id in (select id from datachange_chi where code like 'H7%'); delete from datachange_chi where code like 'H7%';
            delete from commodity where code like 'H7%'; delete from provider where code='H7P'; delete from sys_depart where code='H7D';";

        /// <summary>
        /// The constructor sets all four organ fields to "0001", which matches the organ of every
        /// seeded row. It adds one sell_data row per good, and the withdrawal fact later expects
        /// both rows to be gone. Approving the spill bill books the stock the facts use: 10 of
        /// H7001 and 4 of H7002.
        /// </summary>
        public ReportBillTests()
        {
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
            // ExecuteSQLTransaction reports success as a bool, and ErrorMessage becomes the
            // assertion message when it fails.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','H7D','清退测试部','0001','0001','S2','是');
                insert into provider(code,corpid,name) values('H7P','100001','清退测试供应商');
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider,state) values('H7001','清退牛奶','69H7001','盒','单品',5,3,'H7P','正常'),('H7002','清退面包','69H7002','个','单品',4,2,'H7P','正常');
                insert into sell_data(organ,depart,busdate,code) values('0001','H7D',curdate(),'H7001'),('0001','H7D',curdate(),'H7002');"), Program.zg.ErrorMessage);
            // Open receives the menu id, the bill id and the SQL that writes the bill head and its
            // two lines, and ue_verify approves the bill in its window.
            using (w_bill_spill w = Open<w_bill_spill>("APP_160112", "H7BY1", @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,import,operator) values('H7BY1','100001','商品报溢单',curdate(),'0001','0001','H7D','admin');
                insert into billdata_chi(id,nd,code,amount,price,costprice) values('H7BY1',1,'H7001',10,5,3),('H7BY1',2,'H7002',4,4,2);"))
                Assert.True(w.ue_verify());
        }

        /// <summary>
        /// The cleanup's result is not asserted.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);

        /// <summary>
        /// Ticking H7001 and clicking 商品清退 opens exactly one return bill for the whole stock, 10.
        /// Approving it leaves 0 of H7001. Selecting every row and clicking 商品撤柜 then opens a
        /// department withdrawal bill for both goods, and approving it empties the department's
        /// sell_data.
        /// </summary>
        [Fact]
        public void ClearingAndWithdrawingTickedReportRowsOpenTheReturnAndDepartmentBillsOfThoseGoods()
        {
            InFrame(frame =>
            {
                w_repo_order_els r = Sheet<w_repo_order_els>(frame, "退货撤单报表", out ToolStripItemCollection bar);
                Assert.True(QueryInDialog(r, new xdic("depart", "H7D")));
                // FindRow searches rows 1 through RowCount for the filter, and the row it finds is
                // selected.
                r.dw_report.SelectRow(r.dw_report.FindRow("code='H7001'", 1, r.dw_report.RowCount), true);
                bar["m_movetoacc"].PerformClick(); // 商品清退
                // Single() fails if the click opened no return bill or more than one.
                w_bill_reced b = frame.browserContainer1.TabForms.OfType<w_bill_reced>().Single();
                // The head takes the department as its export and the goods' supplier H7P as its
                // provider.
                Assert.Equal("H7D H7P", b.dw_1.GetItemString(1, "export") + " " + b.dw_1.GetItemString(1, "provider"));
                Assert.Equal("H7001 10.000", string.Join(",", Enumerable.Range(1, b.dw_2.RowCount).Select(i => b.dw_2.GetItemString(i, "code") + " " + b.dw_2.GetItemDecimal(i, "amount").ToString("0.000"))));
                Assert.True(b.ue_verify());
                // group_concat is ordered by code, so the first figure is H7001 and the second
                // H7002. H7001 has 10 spilled minus 10 returned, giving 0. H7002 keeps its 4.
                Assert.Equal("0.000 4.000", Get("select group_concat(s order by code separator ' ') from (select code,sum(amount) s from cur_stock where depart='H7D' group by code) t"));

                // The report sheet is selected again because the return bill was opened as its own
                // tab.
                frame.browserContainer1.SelectTab(r);
                // Row 0 selects every row, which is why the withdrawal bill lists both H7001 and
                // H7002.
                r.dw_report.SelectRow(0, true);
                bar["m_accepttoadjust"].PerformClick(); // 商品撤柜
                w_bill_dataset d = frame.browserContainer1.TabForms.OfType<w_bill_dataset>().Single();
                Assert.Equal("商品部门撤除 H7D", d.dw_1.GetItemString(1, "type") + " " + d.dw_1.GetItemString(1, "moreitem"));
                Assert.Equal("H7001,H7002", string.Join(",", Enumerable.Range(1, d.dw_2.RowCount).Select(i => d.dw_2.GetItemString(i, "code"))));
                Assert.True(d.ue_verify());
                // The "0" covers both sell_data rows seeded for H7D in the constructor.
                Assert.Equal("0", Get("select count(*) from sell_data where depart='H7D'"));
            });
        }

        /// <summary>
        /// The fact uses its own K5 department, supplier and good, so its stock comes only from a
        /// 库存修正单 of 5 and not from the spill bill. The return opened from that stock carries K5P,
        /// the good's supplier, on both the head and the line. A second 商品清退 on the emptied stock
        /// writes a message to the console and opens no bill.
        /// </summary>
        [Fact]
        public void ClearingStockOfACorrectionReturnsItToTheMainSupplierAndARefusalOpensNoSheet()
        {
            // Child bill lines are deleted through their heads' export before the heads
            // themselves, because the subquery needs the heads to still exist.
            const string clean = @"delete from billdata_chi where id in (select id from billdata_fath where export='K5D'); delete from billdata_fath where export='K5D'; delete from cur_stock where depart='K5D'; delete from account where depart='K5D';
                delete from datachange_fath where id in (select id from datachange_chi where code='K5G1'); delete from datachange_chi where code='K5G1'; delete from commodity where code='K5G1'; delete from provider where code='K5P'; delete from sys_depart where code='K5D';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','K5D','修正清退部','0001','0001','S2','是');
                insert into provider(code,corpid,name) values('K5P','100001','修正清退供应商');
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider,state) values('K5G1','修正饼干','69K5001','包','单品',6,4,'K5P','正常');"), Program.zg.ErrorMessage);
            // The finally removes the K5 rows even when an assertion throws, since the class
            // cleanup only covers H7 rows.
            try
            {
                // NewBill takes the menu id, then name/value pairs for the head, then one array
                // per line.
                using (w_bill_stockmodi m = PostingTests.NewBill<w_bill_stockmodi>("APP_160181", new[] { "export", "K5D" }, new[] { "code", "K5G1", "amount", "5" })) // 库存修正单, of 主供应商
                    Assert.True(m.ue_verify());
                InFrame(frame =>
                {
                    w_repo_order_els r = Sheet<w_repo_order_els>(frame, "退货撤单报表", out ToolStripItemCollection bar);
                    Assert.True(QueryInDialog(r, new xdic("depart", "K5D")));
                    r.dw_report.SelectRow(r.dw_report.FindRow("code='K5G1'", 1, r.dw_report.RowCount), true);
                    bar["m_movetoacc"].PerformClick(); // 商品清退
                    w_bill_reced b = frame.browserContainer1.TabForms.OfType<w_bill_reced>().Single();
                    // 5.000 is the whole corrected stock.
                    Assert.Equal("K5P K5P 5.000", b.dw_1.GetItemString(1, "provider") + " " + b.dw_2.GetItemString(1, "provider") + " " + b.dw_2.GetItemDecimal(1, "amount").ToString("0.000"));
                    Assert.True(b.ue_verify());
                    // The first bill is closed because the later Assert.Empty looks for any return
                    // bill in the frame.
                    b.Close();

                    // The report is queried again so the selected row reflects a stock of 0.
                    Assert.True(QueryInDialog(r, new xdic("depart", "K5D")));
                    r.dw_report.SelectRow(r.dw_report.FindRow("code='K5G1'", 1, r.dw_report.RowCount), true);
                    // The refusal goes to Console.Out, so it is captured by swapping the writer.
                    // The finally restores the writer even if the click throws.
                    TextWriter lw_out = Console.Out;
                    StringWriter lw_log = new StringWriter();
                    Console.SetOut(lw_log);
                    try { bar["m_movetoacc"].PerformClick(); } // no stock left
                    finally { Console.SetOut(lw_out); }
                    Assert.Contains("所选商品没有库存!", lw_log.ToString());
                    Assert.Empty(frame.browserContainer1.TabForms.OfType<w_bill_reced>());
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        /// <summary>
        /// Bill heads of many types share billdata_fath, balance_fath and pay_record. Each window's
        /// query with its default dates must therefore list only its own type, with its current row
        /// showing that type and its seeded bill present. If another type leaked in, the Distinct
        /// join would read like "A/B" and the first part of the expected string would differ.
        /// </summary>
        [Fact]
        public void BillWindowsListAndShowOnlyTheirOwnBills()
        {
            // The billdata_fath rows seeded here have export H7D, so the class cleanup already
            // removes them; only the other two tables need this cleanup.
            const string clean = "delete from balance_fath where id like 'H7JS%'; delete from pay_record where id like 'H7FK%';";
            // No window in the list below queries H7PY1 or H7FK2, and the constructor's spill bill
            // is also present. These bills only check that types a window doesn't own are kept
            // out.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,export,operator) values('H7BS1','100001','商品报损单',curdate(),'0001','0001','H7D','admin'),
                  ('H7PX1','100001','批发出库单',curdate(),'0001','0001','H7D','admin'),('H7PT1','100001','批发退货单',curdate(),'0001','0001','H7D','admin'),('H7PY1','100001','商品配送申请单',curdate(),'0001','0001','H7D','admin');
                insert into balance_fath(id,corpid,bill_type,busdate,organ,organ_code,provider,operator) values('H7JS1','100001','厂商结算单',curdate(),'0001','0001','H7P','admin'),('H7JS2','100001','客户结算单',curdate(),'0001','0001','H7P','admin'),
                  ('H7JS3','100001','厂商付款确认登记单',curdate(),'0001','0001','H7P','admin');
                insert into pay_record(id,corpid,bill_type,busdate,organ,organ_code,provider,operator) values('H7FK1','100001','付款记录单',curdate(),'0001','0001','H7P','admin'),('H7FK2','100001','借款登记单',curdate(),'0001','0001','H7P','admin');"), Program.zg.ErrorMessage);
            try
            {
                // Each triple holds the menu id, the bill type the window should list, and the
                // seeded id it should find.
                foreach (string[] m in new[] { new[] { "APP_130206", "批发出库单", "H7PX1" }, new[] { "APP_130208", "批发退货单", "H7PT1" }, new[] { "APP_160111", "商品报损单", "H7BS1" },
                    new[] { "APP_180101", "厂商结算单", "H7JS1" }, new[] { "APP_180102", "客户结算单", "H7JS2" }, new[] { "APP_180107", "厂商付款确认登记单", "H7JS3" }, new[] { "APP_180191", "付款记录单", "H7FK1" } })
                    using (w_basic_zgdatum w = Open<w_basic_zgdatum>(m[0]))
                    {
                        // Every seeded bill is dated curdate(), so the default date range includes
                        // it.
                        Assert.True(QueryInDialog(w, new xdic())); // the default dates
                        Assert.Equal(m[1] + ", shows " + m[1] + ", lists " + m[2], string.Join("/", Enumerable.Range(1, w.dw_1.RowCount).Select(i => w.dw_1.GetItemString(i, "bill_type")).Distinct())
                            + ", shows " + w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "bill_type") + ", lists " + w.dw_1.GetItemString(w.dw_1.FindRow("id='" + m[2] + "'", 1, w.dw_1.RowCount), "id"));
                    }
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        /// <summary>
        /// Each window here saves a new bill through NewBill without approving it. Each window is
        /// then reopened, and its query must list only its own type and include the id it saved.
        /// </summary>
        [Fact]
        public void AdjustFeeSalesAndClientBillWindowsListAndShowOnlyTheBillsTheySaved()
        {
            // The cleanup is not const because the saved bill ids are appended to it once they are
            // known.
            string clean = "delete from contract where id='H7HT'; delete from batch_client where code='H7C001'; delete from personnel where code='H7R'; delete from code_list where class='55' and code='H7F';";
            // The contract runs from 2000 to 2099, so today's date falls inside it. H7F is added
            // as a fee item of class 55 with an option1 of 20.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into contract(id,provider,begindate,enddate,verifier) values('H7HT','H7P','2000-01-01','2099-12-31','admin');
                insert into batch_client(code,name) values('H7C001','清退批发客户'); insert into personnel(code,name) values('H7R','清退报销员'); insert into code_list(corpid,class,code,name,unit,option1) values('100001','55','H7F','清退陈列费','元',20);"), Program.zg.ErrorMessage);
            // The fee bills share one supplier, contract and fee type in the head, and the sale
            // bills share one line of 2 of H7001.
            string[] fee = { "provider", "H7P", "contractid", "H7HT", "type", "临时费用" }, sale = { "code", "H7001", "amount", "2" };
            // Each entry holds the menu id, the expected bill type, and name/value pairs for the
            // head and one line. An empty array leaves that part as the window fills it.
            var bills = new[] { new { m = "APP_130203", type = "客户订货申请单", head = new[] { "provider", "H7C001" }, line = sale }, new { m = "APP_130209", type = "软件销售单", head = new[] { "client", "100001", "export", "H7D" }, line = sale },
                new { m = "APP_140115", type = "厂商费用登记单", head = fee, line = new[] { "code", "H7F" } }, new { m = "APP_140116", type = "应付供应商费用登记单", head = fee, line = new[] { "code", "H7F" } },
                new { m = "APP_140117", type = "厂商费用登记单(多门店)", head = fee, line = new[] { "code", "H7F" } }, new { m = "APP_180118", type = "现金费用登记单", head = fee, line = new[] { "code", "H7F" } },
                new { m = "APP_180115", type = "费用报销单", head = new[] { "provider", "H7R" }, line = new[] { "occur_sum", "30" } }, new { m = "APP_180116", type = "经营费用登记单", head = new[] { "provider", "H7R" }, line = new[] { "occur_sum", "30" } },
                new { m = "APP_100221", type = "销售小票调整单", head = new[] { "export", "H7D" }, line = sale }, new { m = "APP_100222", type = "销售小票调整通知单", head = new[] { "export", "H7D" }, line = sale },
                new { m = "APP_130204", type = "客户批发销售单", head = new[] { "client", "H7C001", "export", "H7D" }, line = sale }, new { m = "APP_170191", type = "商品积分兑换登记单", head = new[] { "export", "H7D" }, line = sale },
                new { m = "APP_100106", type = "收银员权限设置单", head = new string[0], line = new string[0] }, new { m = "APP_090101", type = "商品售价变更单", head = new string[0], line = new string[0] },
                new { m = "APP_140202", type = "商品限时变价单", head = new string[0], line = new string[0] }, new { m = "APP_170104", type = "会员卡类折扣促销", head = new string[0], line = new string[0] },
                new { m = "APP_140210", type = "特供价通知单", head = new[] { "provider", "H7P", "contractid", "H7HT" }, line = new[] { "code", "H7001", "spec_costprice", "1.8" } }, new { m = "APP_140215", type = "降扣申请单", head = new[] { "provider", "H7P" }, line = new[] { "code", "H7001", "cost_new", "12" } },
                new { m = "APP_130210", type = "软件款收取登记单", head = new string[0], line = new[] { "provider", "100001", "money", "600" } },
                new { m = "APP_180110", type = "收入登记单", head = new[] { "sum_paid", "40" }, line = new string[0] }, new { m = "APP_180111", type = "营业外支出登记单", head = new[] { "sum_paid", "25" }, line = new string[0] } };
            try
            {
                // ToArray forces the lazy Select, so every bill is saved, and its window disposed,
                // before any query runs. The ids come out in the same order as bills, so ls_ids[i]
                // belongs to bills[i].
                string[] ls_ids = bills.Select(b => { using (w_basic_zgdatum w = PostingTests.NewBill<w_basic_zgdatum>(b.m, b.head, b.line)) { Assert.True(w.ue_save()); return w.is_billid; } }).ToArray();
                // The same id list is run against five _chi/_fath table pairs and pay_record, so
                // each saved bill is removed whichever table holds it. Lines are deleted before
                // heads. For example, t = "fee" yields deletes on fee_chi and then on fee_fath.
                clean += string.Concat(new[] { "billdata", "fee", "balance", "sell", "adjust" }.Select(t => $"delete from {t}_chi where id in ('{string.Join("','", ls_ids)}'); delete from {t}_fath where id in ('{string.Join("','", ls_ids)}');")) + $"delete from pay_record where id in ('{string.Join("','", ls_ids)}');";
                for (int i = 0; i < bills.Length; i++)
                    using (w_basic_zgdatum w = Open<w_basic_zgdatum>(bills[i].m))
                    {
                        Assert.True(QueryInDialog(w, new xdic())); // the default dates
                        Assert.Equal(bills[i].type + ", shows " + bills[i].type + ", lists " + ls_ids[i], string.Join("/", Enumerable.Range(1, w.dw_1.RowCount).Select(r => w.dw_1.GetItemString(r, "bill_type")).Distinct())
                            + ", shows " + w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "bill_type") + ", lists " + w.dw_1.GetItemString(w.dw_1.FindRow("id='" + ls_ids[i] + "'", 1, w.dw_1.RowCount), "id"));
                    }
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        /// <summary>
        /// In each window, a new bill is added and Enter is pressed on the head's EnterLastColumn.
        /// The head must already hold the window's bill type, focus must move to the line grid
        /// dw_2, and the head grid must have no visible column headed 单据类型.
        /// </summary>
        [Fact]
        public void PriceStallAndSoftwareFeeHeadsHideTheirBillTypeAndEnterOnTheirLastCellGoesToTheLines()
        {
            foreach (string[] m in new[] { new[] { "APP_140205", "主批发价调整单" }, new[] { "APP_140218", "生鲜分时段规则" }, new[] { "APP_140203", "商品限时特价单" }, new[] { "APP_100191", "卖场档口设置" }, new[] { "APP_130210", "软件款收取登记单" } })
                using (w_basic_zgdatum w = Open<w_basic_zgdatum>(m[0]))
                {
                    Assert.True(w.ue_addtive());
                    w.dw_1.SetColumn(w.dw_1.EnterLastColumn);
                    PressEnter(w.dw_1, "头尾");
                    // Focus counts if dw_2 either contains the focus or is the form's
                    // ActiveControl.
                    Assert.Equal(m[1] + ", lines True, shown False", w.dw_1.GetItemString(1, "bill_type") + ", lines " + (w.dw_2.ContainsFocus || w.ActiveControl == w.dw_2)
                        + ", shown " + w.dw_1.Controls.OfType<DataGridView>().Single().Columns.Cast<DataGridViewColumn>().Any(c => c.Visible && c.HeaderText == "单据类型"));
                }
        }

        /// <summary>
        /// Two order applications are saved for H7P into H7D: the first holds 6 of H7001 and 2 of
        /// H7002, the second 4 of H7001. By goods this gives 10 and 2, by order 8 and 4, and by
        /// supplier 12. The clearance report then adds a second spill bill to the first.
        /// </summary>
        [Fact]
        public void OrderAndClearanceReportsTotalTheirRowsByTheChosenSummary()
        {
            string[] ls_orders = new string[2];
            foreach (int i in new[] { 0, 1 })
            {
                // Lines are entered by main barcode, yet the report keys them by code H7001/H7002,
                // so the window resolves barcode to code.
                w_bill_orderapply o = i == 0 ? PostingTests.NewBill<w_bill_orderapply>("APP_150102", new[] { "provider", "H7P", "import", "H7D" }, new[] { "code", "69H7001", "amount", "6" }, new[] { "code", "69H7002", "amount", "2" })
                    : PostingTests.NewBill<w_bill_orderapply>("APP_150102", new[] { "provider", "H7P", "import", "H7D" }, new[] { "code", "69H7001", "amount", "4" });
                Assert.True(o.ue_save());
                ls_orders[i] = o.is_billid;
                o.Close();
            }
            w_repo_order_dhv r = Open<w_repo_order_dhv>("APP_150122");
            // The report covers every order of organ 0001, so rows are kept only when their key
            // column starts with H7 or is one of the two saved ids. The null check guards
            // StartsWith.
            Func<string, string> rows = as_key => string.Join(",", Enumerable.Range(1, r.dw_report.RowCount).Where(i => r.dw_report.GetItemString(i, as_key) != null && (r.dw_report.GetItemString(i, as_key).StartsWith("H7") || ls_orders.Contains(r.dw_report.GetItemString(i, as_key))))
                .Select(i => r.dw_report.GetItemString(i, as_key) + " " + r.dw_report.GetItemDecimal(i, "amount").ToString("0.000")));
            // The summary mode is chosen before each query, and each query uses the new mode.
            Choose(r, "商品汇总");
            Assert.True(QueryInDialog(r, new xdic("organ", "0001")));
            Assert.Equal("H7001 10.000,H7002 2.000", rows("code")); // the spill bill of the same goods is no order
            Choose(r, "订单汇总");
            Assert.True(QueryInDialog(r, new xdic("organ", "0001")));
            // 8.000 is the first order's 6 + 2, and 4.000 is the second order's single line.
            Assert.Equal(ls_orders[0] + " 8.000," + ls_orders[1] + " 4.000", rows("id"));
            Choose(r, "供应商汇总");
            Assert.True(QueryInDialog(r, new xdic("organ", "0001")));
            Assert.Equal("H7P 12.000", rows("provider"));
            r.Close();

            // The second spill bill adds 5 of H7001 at costprice 3.
            using (w_bill_spill w = Open<w_bill_spill>("APP_160112", "H7BY2", @"insert into billdata_fath(id,corpid,bill_type,busdate,organ,organ_code,import,operator) values('H7BY2','100001','商品报溢单',curdate(),'0001','0001','H7D','admin');
                insert into billdata_chi(id,nd,code,amount,price,costprice) values('H7BY2',1,'H7001',5,5,3);"))
                Assert.True(w.ue_verify());
            w_repo_order_els e = Open<w_repo_order_els>("APP_150123");
            Choose(e, "商品汇总");
            Assert.True(QueryInDialog(e, new xdic("depart", "H7D")));
            // H7001 totals 10 from H7BY1 plus 5 from H7BY2, which is 15, and 15 × 3 = 45.00. H7002
            // is 4 × 2 = 8.00.
            Assert.Equal("H7001 15.000 45.00,H7002 4.000 8.00", string.Join(",", Enumerable.Range(1, e.dw_report.RowCount).Select(i => e.dw_report.GetItemString(i, "code") + " " + e.dw_report.GetItemDecimal(i, "amount").ToString("0.000") + " " + e.dw_report.GetItemDecimal(i, "sum_cost").ToString("0.00"))));
            e.Close();
        }
    }
}
