// Store requests delivered or voided in 要货处理(旧) and listed in 要货处理; settings bills of stock limits (goods never sold or put in a department by its bill) and quick-delivery prices.
using System;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// Drives store requests and settings bills through their windows and then checks the database.
    /// xUnit builds a new instance for each test, so before every test the constructor wipes all
    /// rows tagged H5G, H5D or H5P and inserts the same goods, supplier, department and stock, and
    /// Dispose wipes them afterwards. The request tests type a request, then save, approve and
    /// review it. They then act on it in 要货处理(旧), 要货处理 or the order plan, with Listed as the shared
    /// step that picks a mode, ticks store 0001 and refreshes. The settings tests post a bill and
    /// read the goods' limits or prices back.
    /// </summary>
    [Collection("Program")]
    public class RequestSettingsTests : IClassFixture<BillFixture>, IDisposable
    {
        /// <summary>
        /// The header rows are deleted before their child rows because the header ids are found
        /// through the child table. Once billdata_chi, billapply_chi or adjust_chi lose their H5G
        /// lines, those subqueries match nothing. Every statement is limited to this file's codes.
        /// </summary>
        const string Clean = @"delete from commodity where code like 'H5G%'; delete from sys_depart where code='H5D'; delete from provider where code='H5P';
            delete from billdata_fath where id in (select id from billdata_chi where code like 'H5G%'); delete from billdata_chi where code like 'H5G%';
            delete from sendapply_info where code like 'H5G%'; delete from billdata_acc where code like 'H5G%'; delete from billapply_fath where id in (select id from billapply_chi where code like 'H5G%'); delete from billapply_chi where code like 'H5G%'; delete from cur_stock where code like 'H5G%';
            delete from adjust_fath where id in (select id from adjust_chi where code like 'H5G%'); delete from adjust_chi where code like 'H5G%'; delete from sell_data where code like 'H5G%'; delete from commodity_data where code like 'H5G%';";

        /// <summary>
        /// Every store field of Program is set to 0001 before the insert, so the windows opened
        /// later work as store 0001. Clean and the inserts run as one transaction, and a failure
        /// shows the database's error message. H5G1 has ten in stock in H5D at a cost of 40, and
        /// H5G2 has no stock row.
        /// </summary>
        public RequestSettingsTests()
        {
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,main_barcode,unit,nature,price,memprice,costprice,provider) values('H5G1','测试挂面','6900000051011','袋','单品',6,6,4,'H5P'),('H5G2','测试米粉','6900000051028','袋','单品',8,8,5,'H5P');
                insert into provider(code,name,jyfs) values('H5P','测试面业','经销');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','H5D','面食部','0001','0001','S2','是');
                insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','H5D','H5G1',10,40);"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Runs after each test, passed or failed. The result of the cleanup is not checked.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);

        /// <summary>The codes of the lines that a 要货处理 window lists for store 0001 after 刷新数据 in the mode as_mode (none for 要货处理).</summary>
        static string Listed(w_basic_window w, string as_mode = null)
        {
            // Searches every group box on panel1 for the radio button whose text is the mode and
            // clicks it. A mode that matches no button leaves the current mode in place.
            if (as_mode != null) foreach (RadioButton rb in w.panel1.Controls.OfType<GroupBox>().SelectMany(gb => gb.Controls.OfType<RadioButton>())) if (rb.Text == as_mode) rb.PerformClick();
            // Ticks the row of store 0001 in dw_1 so that the refresh takes that store's requests.
            Type(w.dw_1, w.dw_1.FindRow("organ='0001'", 1, w.dw_1.RowCount), "ifchoosed", "1");
            // Answers Yes to any message box raised by the refresh, so the test does not wait on
            // it.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () => Press(w, "刷新数据"));
            // Keeps only this file's H5G codes, skips nulls and sorts them. Both lines listed in
            // any order give "H5G1,H5G2", and nothing listed gives an empty string.
            return string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(i => w.dw_report.GetItemString(i, "code")).Where(s => s != null && s.StartsWith("H5G")).OrderBy(s => s));
        }

        [Fact]
        public void RequestDeliveredOrVoidedInTheOldWindowIsListedInNeither()
        {
            // Types a request with the head fields export 0002 and import H5D, and two lines
            // entered by barcode: four of H5G1 and two of H5G2.
            w_bill_sendapply b = PostingTests.NewBill<w_bill_sendapply>("APP_150106", new[] { "export", "0002", "import", "H5D" },
                new[] { "code", "6900000051011", "amount", "4" }, new[] { "code", "6900000051028", "amount", "2" });
            // The bill id is kept before Close for the billdata_acc check at the end of the test.
            string ls_id = b.is_billid;
            Assert.True(b.ue_save());
            Assert.True(b.ue_verify());
            // After saving and approving, the request is reviewed through the 复核 item before any
            // processing window is opened.
            RightClick(b.dw_2, "复核");
            b.Close();

            w_sendapply_process_backup w = Open<w_sendapply_process_backup>("APP_150111");
            // Presses a button and answers Yes to any message box it raises.
            Action<string> press = ls_button => WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () => Press(w, ls_button));
            Assert.Equal("H5G1,H5G2", Listed(w, "配送处理"));
            // Sets order_amou to zero on every row except H5G1, so only H5G1's four go into the
            // delivery bill and H5G2 stays pending for the void step.
            for (int i = 1; i <= w.dw_report.RowCount; i++) if (w.dw_report.GetItemString(i, "code") != "H5G1") Type(w.dw_report, i, "order_amou", "0");
            press("生成票据");
            // The delivery bill is a 商品配送单 to H5D for the 4 that were requested.
            Assert.Equal("商品配送单:H5D:4.000", Get("select concat_ws(':',f.bill_type,f.import,c.amount) from billdata_fath f join billdata_chi c on c.id=f.id where c.code='H5G1'"));
            // H5G1 has been delivered, so void mode lists only H5G2, which is still pending.
            Assert.Equal("H5G2", Listed(w, "作废处理"));
            // Unticks every row except H5G2, so only H5G2 is voided.
            for (int i = 1; i <= w.dw_report.RowCount; i++) if (w.dw_report.GetItemString(i, "code") != "H5G2") Type(w.dw_report, i, "ifchoosed", "0");
            press("生成票据");
            // With one line delivered and the other voided, nothing is pending and delivery mode
            // lists nothing.
            Assert.Equal(string.Empty, Listed(w, "配送处理"));
            w.Close();

            w_sendapply_process n = Open<w_sendapply_process>("APP_150110");
            // The newer 要货处理 window lists nothing for store 0001 either.
            Assert.Equal(string.Empty, Listed(n));
            n.Close();
            // billdata_acc keeps one row per line of the request id: 商品配送单 for the delivered line
            // and 门店要货作废 for the voided one.
            Assert.Equal("H5G1 商品配送单,H5G2 门店要货作废", Get("select group_concat(concat(code,' ',bill_type) order by code) from billdata_acc where id='" + ls_id + "'"));
        }

        [Fact]
        public void OrderPlanShowsEachStoreRequestOfTheClickedLineOnceAndSavesTheTypedQuantityOnIt()
        {
            // Same two lines as the first test, but with export 000101; in 订货处理 they become a
            // 商品订货单.
            w_bill_sendapply b = PostingTests.NewBill<w_bill_sendapply>("APP_150106", new[] { "export", "000101", "import", "H5D" },
                new[] { "code", "6900000051011", "amount", "4" }, new[] { "code", "6900000051028", "amount", "2" });
            Assert.True(b.ue_save());
            Assert.True(b.ue_verify());
            RightClick(b.dw_2, "复核");
            b.Close();
            w_sendapply_process_backup p = Open<w_sendapply_process_backup>("APP_150111");
            Assert.Equal("H5G1,H5G2", Listed(p, "订货处理"));
            // 生成票据 turns the listed lines into an order, and its message boxes are answered Yes.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () => Press(p, "生成票据"));
            p.Close();
            // max(id) picks a single order id in case more than one order holds H5G1.
            string ls_order = Get("select max(f.id) from billdata_fath f join billdata_chi c on c.id=f.id where c.code='H5G1' and f.bill_type='商品订货单'");

            w_bill_order_fh w = Open<w_bill_order_fh>("APP_150104"); // 订货计划单: the stores' requests of the order line clicked, under the lines
            // Opens that order through the query dialog by its id.
            Assert.True(QueryInDialog(w, new xdic("id", ls_order)));
            // Joins organ/depart/code for each row of dw_4. This shows both which line's requests
            // are listed and whether any request repeats.
            Func<string> ls_requests = () => string.Join(",", Enumerable.Range(1, w.dw_4.RowCount).Select(i => w.dw_4.GetItemString(i, "organ") + "/" + w.dw_4.GetItemString(i, "depart") + "/" + w.dw_4.GetItemString(i, "code")));
            Assert.Equal("0001/H5D/H5G1", ls_requests()); // the first line's, as the order is shown
            ClickCell(w.dw_2, 2, "code");
            Assert.Equal("0001/H5D/H5G2", ls_requests());
            ClickCell(w.dw_2, 1, "code");
            Assert.Equal("0001/H5D/H5G1", ls_requests());
            // Types 5 over the request amount of H5G1 and confirms it with Enter before saving.
            ClickCell(w.dw_4, 1, "amount");
            PressEnter(w.dw_4, "5");
            Assert.True(w.ue_save());
            w.Close();
            // order_amou keeps the requested 4 and amount takes the typed 5 on H5G1 only, while
            // H5G2 keeps 2 and 2. memprice comes from the goods (6 and 8), and kd is 36 characters
            // long on both lines.
            Assert.Equal("0001 H5D H5G1 4.000 5.000 6.00 36,0001 H5D H5G2 2.000 2.000 8.00 36", Get("select group_concat(concat_ws(' ',organ,depart,code,order_amou,amount,memprice,length(kd)) order by code) from billapply_chi where id='" + ls_order + "'"));
        }

        [Fact]
        public void StockLimitsOfGoodsNeverSoldAreKeptAndShownInTheLimitsReport()
        {
            // A stock limits bill with no head fields. As the sell_data check shows, price_new
            // becomes min_stock and memp_new becomes max_stock, so H5G1 gets 8 and 80.
            w_bill_stock_set b = PostingTests.NewBill<w_bill_stock_set>("APP_150118", new string[0],
                new[] { "code", "6900000051011", "price_new", "8", "memp_new", "80" }, new[] { "code", "6900000051028", "price_new", "3", "memp_new", "30" });
            Assert.True(b.ue_save());
            Assert.True(b.ue_verify());
            b.Close();
            // Neither good has ever been sold, yet sell_data holds their limits. H5G1 is filed
            // under H5D, the department of its stock row. H5G2 has no stock row and is filed under
            // 000101.
            Assert.Equal("H5G1 H5D 8.0000 80.0000,H5G2 000101 3.0000 30.0000", Get("select group_concat(concat_ws(' ',code,depart,min_stock,max_stock) order by code) from sell_data where organ='0001' and code like 'H5G%'"));

            using (w_repo_stock_set w = Open<w_repo_stock_set>("APP_150117")) // 库存上下限报表
            {
                // For H5D over the thirty days up to today, only H5G1 is listed. Its limits are
                // formatted without trailing zeros, so 8.0000 reads 8.
                Assert.True(QueryInDialog(w, new xdic("busdate1", DateTime.Today.AddDays(-29), "busdate2", DateTime.Today, "depart", "H5D")));
                Assert.Equal("H5G1 8 80", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(i => string.Format("{0} {1:0.##} {2:0.##}", w.dw_report.GetItemString(i, "code"), w.dw_report.GetItemDecimal(i, "min_stock"), w.dw_report.GetItemDecimal(i, "max_stock")))));
            }
        }

        [Fact]
        public void StockLimitsOfGoodsPutInADepartmentByItsBillAreShownInTheLimitsReport()
        {
            Program.OrganInfo["OrganDic"] = Program.zg.GetSQLJSon("select * from sys_organ order by code"); // as Program keeps the stores, for the department bill's store
            w_bill_dataset d = PostingTests.NewBill<w_bill_dataset>("APP_130128", new[] { "depart", "H5D" }, new[] { "code", "6900000051028" }); // 商品部门设置单
            Assert.True(d.ue_save());
            Assert.True(d.ue_verify());
            d.Close();
            // The same limits bill as the previous test, posted after the department bill.
            w_bill_stock_set b = PostingTests.NewBill<w_bill_stock_set>("APP_150118", new string[0],
                new[] { "code", "6900000051011", "price_new", "8", "memp_new", "80" }, new[] { "code", "6900000051028", "price_new", "3", "memp_new", "30" });
            Assert.True(b.ue_save());
            Assert.True(b.ue_verify());
            b.Close();

            using (w_repo_stock_set w = Open<w_repo_stock_set>("APP_150117")) // 库存上下限报表
            {
                Assert.True(QueryInDialog(w, new xdic("busdate1", DateTime.Today.AddDays(-29), "depart", "H5D")));
                // The department bill has put H5G2 in H5D, so both goods now appear under H5D. The
                // rows are sorted before comparing, so the report's own order does not matter.
                Assert.Equal("H5G1 8 80,H5G2 3 30", string.Join(",", Enumerable.Range(1, w.dw_report.RowCount).Select(i => string.Format("{0} {1:0.##} {2:0.##}", w.dw_report.GetItemString(i, "code"), w.dw_report.GetItemDecimal(i, "min_stock"), w.dw_report.GetItemDecimal(i, "max_stock"))).OrderBy(x => x)));
            }
        }

        [Fact]
        public void QuickDeliveryGoodsBillTakenBackGivesTheGoodsTheirPricesBack()
        {
            // The quick delivery bill sets H5G1's price to 6.5 and its member price to 6.2.
            w_bill_commodity_mov b = PostingTests.NewBill<w_bill_commodity_mov>("APP_150112", new string[0], new[] { "code", "6900000051011", "price_new", "6.5", "memp_new", "6.2" });
            Assert.True(b.ue_save());
            Assert.True(b.ue_verify());
            // Approving writes the new prices straight onto the goods.
            Assert.Equal("6.50/6.20", Get("select concat(price,'/',memprice) from commodity where code='H5G1'"));
            // Cancelling the approved bill restores the 6 and 6 that the constructor inserted.
            Assert.True(b.ue_cancel());
            b.Close();
            Assert.Equal("6.00/6.00", Get("select concat(price,'/',memprice) from commodity where code='H5G1'"));
        }
    }
}
