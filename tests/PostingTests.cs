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
    /// <summary>What Program sets up before the expiry check, the super user signed in, departments TPD/TPE of store 0001, goods TP01/TP02 (category TPS1 of 大类 TPS) of supplier TPP and the consignment goods TP03 of TPL.</summary>
    public class PostingFixture : IDisposable
    {
        /// <summary>
        /// Every row the tests write, found by the TP prefix in departments, goods, suppliers and
        /// bills, or by the till id 'TP'. Each child table whose rows are picked through their head
        /// (billdata_chi, balance_chi) is deleted before that head, because the subquery needs the
        /// head rows still in place.
        /// </summary>
        public const string Clean = @"delete from sell_waste_day where posid='TP'; delete from sell_waste_all where posid='TP'; delete from sell_data where depart like 'TP%';
            delete from cur_stock where depart like 'TP%'; delete from account where depart like 'TP%'; delete from commodity_abc where depart like 'TP%'; delete from commodity_data where depart like 'TP%';
            delete from billdata_chi where id in (select id from billdata_fath where import like 'TP%' or export like 'TP%' or provider like 'TP%'); delete from billdata_fath where import like 'TP%' or export like 'TP%' or provider like 'TP%';
            delete from check_chi where code like 'TP%'; delete from check_fath where import like 'TP%'; delete from check_stock_cur where depart like 'TP%'; delete from check_stock_all where depart like 'TP%'; delete from check_balance where depart like 'TP%'; delete from depart_check where depart like 'TP%';
            delete from adjust_chi where code like 'TP%'; delete from adjust_fath where provider like 'TP%' or depart like 'TP%' or remark='TP'; delete from pop_info where code like 'TP%'; delete from client_comm where code like 'TP%';
            delete from account_prov where provider like 'TP%'; delete from account_fee where provider like 'TP%'; delete from fee_chi where provider like 'TP%' or zgcode like 'TP%'; delete from fee_fath where provider like 'TP%';
            delete from pay_record where provider like 'TP%'; delete from balance_chi where id in (select id from balance_fath where provider like 'TP%'); delete from balance_fath where provider like 'TP%'; delete from frame_fee where code like 'TP%'; delete from sell_chi where code like 'TP%'; delete from sell_fath where export like 'TP%'; delete from integral_info where code like 'TP%'; delete from shopsell_chi where code like 'TP%'; delete from shopsell_fath where provider like 'TP%'; delete from costadjust_chi where code like 'TP%'; delete from costadjust_fath where provider like 'TP%'; delete from sendapply_info where depart like 'TP%'; delete from frame_chi where id='TPHW1'; delete from frame_fath where id='TPHW1'; delete from check_chi where id in (select id from check_fath where sourceid='TPHW1'); delete from check_fath where sourceid='TPHW1';";
        /// <summary>
        /// Master data the fixture inserts, cleared only together with Clean. The per-test Dispose
        /// runs Clean alone, so these rows stay for every test of the class.
        /// </summary>
        const string Master = "delete from commodity where code like 'TP%'; delete from sys_depart where code like 'TP%'; delete from provider where code like 'TP%'; delete from provider_price where code like 'TP%'; delete from batch_client where code like 'TPC%'; delete from sys_frame where code like 'TP%'; delete from contract where provider like 'TP%'; delete from code_list where class='55' and code='TPF'; delete from comm_sort where code like 'TPS%';";

        /// <summary>
        /// xUnit builds this once for the class, before the first test. Leftovers are cleared, then
        /// all master rows are inserted in one transaction.
        /// </summary>
        public PostingFixture()
        {
            // SignIn comes from the statically imported ProgramSetup and runs before any SQL
            // below.
            SignIn();
            // Clean and Master run first, so rows left by an interrupted run cannot meet the
            // inserts with the same codes. TP03's provider_price rate of 25 differs from the 20 on
            // the commodity row; the consignment test shows which one is taken.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + Master + @"
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','TPD','登帐测试部','0001','0001','S2','是'),('100001','TPE','登帐测试仓','0001','0001','S2','是');
                insert into provider(code,name,jyfs) values('TPP','登帐测试食品','经销'),('TPL','登帐测试联营','联营');
                insert into contract(id,provider,begindate,enddate,verifier) values('TPHT','TPP','2000-01-01','2099-12-31','admin');
                insert into batch_client(code,name) values('TPC','登帐测试客户'),('TPC001','登帐测试批发客户');
                insert into sys_frame(code,name,organ) values('TPF1','登帐测试堆头','0001');
                insert into code_list(corpid,class,code,name,unit,option1) values('100001','55','TPF','登帐测试陈列费','元',20);
                insert into comm_sort(code,name,grade) values('TPS','登帐测试大类',1),('TPS1','登帐测试中类',2);
                insert into commodity(code,name,main_barcode,sort,unit,nature,provider,price,memprice,costprice,rate,state) values('TP01','登帐测试牛奶','6900000029011','TPS1','盒','单品','TPP',10,9,6,0,'正常'),
                  ('TP02','登帐测试面包','6900000029028','TPS1','个','单品','TPP',5,5,3,0,'正常'),('TP03','登帐测试围巾','6900000029035','','条','联营单品','TPL',50,50,0,20,'正常');
                insert into provider_price(code,provider,organ,costprice,rate,id,state) values('TP03','TPL','0001',0,25,'TPHTL','正常');"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// Runs once after the last test of the class and drops both the ledger rows and the master
        /// rows; its result is not checked.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean + Master);
    }

    /// <summary>
    /// All classes in the "Program" collection share the static Program state, so xUnit runs them
    /// one after another rather than in parallel.
    /// </summary>
    [Collection("Program")]
    public class PostingTests : IClassFixture<PostingFixture>, IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with organ, branch and
        /// system organ all set to 0001.
        /// </summary>
        public PostingTests() => Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";

        /// <summary>
        /// Runs after each test; only Clean is used, so the fixture's master rows survive for the
        /// next test.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(PostingFixture.Clean + "update commodity set price=10,memprice=9 where code='TP01';"); // the prices a price bill gave TP01 go back for the other tests

        /// <summary>
        /// Read once when the class loads; they give the till dates and the query ranges.
        /// </summary>
        static readonly DateTime Today = DateTime.Today, Yesterday = DateTime.Today.AddDays(-1);

        /// <summary>
        /// Sums every cur_stock row of the department and goods, since stock can sit in several
        /// rows (batches, suppliers); the string comes back as the database formats it, e.g.
        /// "16.000".
        /// </summary>
        static string Stock(string as_depart, string as_code) => Get("select sum(amount) from cur_stock where depart='" + as_depart + "' and code='" + as_code + "'");

        /// <summary>
        /// Data window rows are numbered from 1 to RowCount inclusive.
        /// </summary>
        static List<string> Column(n_dwobject dw, string as_column)
        {
            List<string> list = new List<string>();
            // Collects the column as strings, in row order.
            for (int i = 1; i <= dw.RowCount; i++) list.Add(dw.GetItemString(i, as_column));
            return list;
        }

        /// <summary>Till lines of two days (goods lines with their payment lines), posted in 销售登帐 for department TPD.</summary>
        static void PostTwoDaysOfTill()
        {
            // Seeds 20 of TP01 at cost 120 (6 each). Yesterday receipt 1 sells 3 TP01 for 30 and 1
            // TP02 for 5, paid 35. Today receipt 2 sells 2 TP01 for 20, and receipt 3 returns 1
            // TP01 for -10. Payment lines carry no goods and amount 0.
            Assert.True(Program.zg.ExecuteSQLTransaction($@"insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',20,120);
                insert into sell_waste_day(selldate,posid,receid,receipt,type,payment,depart,code,amount,sum_sell) values
                ('{Yesterday:yyyy-MM-dd} 09:00:00','TP','TP1','1','单品销售','','TPD','TP01',3,30),('{Yesterday:yyyy-MM-dd} 09:00:00','TP','TP1','1','单品销售','','TPD','TP02',1,5),('{Yesterday:yyyy-MM-dd} 09:00:00','TP','TP1','1','付款','现金','TPD','',0,35),
                ('{Today:yyyy-MM-dd} 09:00:00','TP','TP1','2','单品销售','','TPD','TP01',2,20),('{Today:yyyy-MM-dd} 09:00:00','TP','TP1','2','付款','现金','TPD','',0,20),
                ('{Today:yyyy-MM-dd} 10:00:00','TP','TP1','3','退货','','TPD','TP01',-1,-10),('{Today:yyyy-MM-dd} 10:00:00','TP','TP1','3','付款','现金','TPD','',0,-10);"), Program.zg.ErrorMessage);
            // The window is opened through its menu module id and disposed when the block ends.
            using (w_sell_acc w = Open<w_sell_acc>("APP_100226"))
            {
                // Queries both days so both days' till lines are offered for posting.
                Assert.True(w.ue_query(new xdic("startdate", Yesterday, "enddate", Today), null, true));
                // Only TPD's department rows are ticked, so till lines of other departments in the
                // shared database are left alone.
                for (int i = 1; i <= w.dw_report.RowCount; i++)
                    if (w.dw_report.GetItemString(i, "depart") == "TPD" && w.dw_report.GetItemString(i, "type") == "depart") Type(w.dw_report, i, "ifchoosed", "1");
                // The window reads its command from the button's Tag.
                w.RightMenuClicked(new Button { Tag = "汇总登帐" }, EventArgs.Empty);
            }
            // Posting moves all the TP till lines, payment lines included, out of sell_waste_day.
            Assert.Equal("0", Get("select count(*) from sell_waste_day where posid='TP'"));
            // TP01 nets to 3 + 2 − 1 = 4.
            Assert.Equal("4.000", Get("select amount from commodity_data where depart='TPD' and code='TP01'"));
        }

        [Fact]
        public void SalesPostingFeedsTheSalesReportsTakesTheGoodsOutOfStockAndShowsInTheComparisons()
        {
            // Every check below reads what this posting wrote.
            PostTwoDaysOfTill();
            w_acc_sale w = Open<w_acc_sale>("APP_021444");
            Assert.True(w.ue_query(new xdic("startdate", Yesterday, "enddate", Today, "depart", "TPD"), null, true));
            // Single fails if TP01 shows in more than one row.
            xdic row = w.dw_report.ExportJson(1, w.dw_report.RowCount).Single(r => r.GetString("code") == "TP01"); // 商品汇总, as the window opens: one row a goods
            // 4 units; 30 + 20 − 10 = 40 in sales; cost 4 × 6 = 24, at the unit cost 120 / 20 of
            // the seeded stock.
            Assert.Equal("4.000 40.00 24.00", $"{row.GetDecimal("amount"):0.000} {row.GetDecimal("sum_price"):0.00} {row.GetDecimal("sum_cost"):0.00}");
            Assert.Contains("TP02", Column(w.dw_report, "code"));
            w.Close();
            // 20 − 4 = 16 left.
            Assert.Equal("16.000", Stock("TPD", "TP01"));
            // TP02 had no stock, so selling one leaves −1; posting does not stop at zero.
            Assert.Equal("-1.000", Stock("TPD", "TP02"));

            using (w_graph_sell_hb g = Open<w_graph_sell_hb>("APP_190309"))
            {
                // Period type 日 over two periods.
                Assert.True(g.ue_query(new xdic("type", "日", "nums", 2), null, true));
                // Today's period holds 20 − 10 = 10; yesterday's sales are not in it.
                Assert.Equal(10m, g.dw_report.GetItemDecimal(g.dw_report.FindRow("period='" + Today.ToString("yyyy-MM-dd") + "'", 1, g.dw_report.RowCount), "sum_sell"));
            }

            w_repo_abc abc = Open<w_repo_abc>("APP_021407");
            // 数据刷新 rebuilds commodity_abc before the query reads it.
            abc.RightMenuClicked("数据刷新", EventArgs.Empty);
            // Ordered by code: TP01 with 40 of sales is class A, and TP02 with 5 is class B.
            Assert.Equal("A B", Get("select group_concat(saleabc order by code separator ' ') from commodity_abc where depart='TPD'"));
            Assert.True(abc.ue_query(new xdic("depart", "TPD"), null, true));
            // Node A carries TP01's 40.
            Assert.Equal(40m, abc.dw_tree.GetItemDecimal(abc.dw_tree.FindRow("code='A'", 1, abc.dw_tree.RowCount), "sum_price"));
            abc.Close();

            // These two reports are only checked to query without failing.
            foreach (string ls_module in new[] { "APP_021455", "APP_021456" })
                using (w_basic_zgreport r = Open<w_basic_zgreport>(ls_module))
                    Assert.True(r.ue_query(new xdic(), null, true));
        }

        /// <summary>A double-click on a node of a shown tree: pressed twice where the node is drawn.</summary>
        static void DoubleClick(TreeView tree, TreeNode node)
        {
            // Centre of the node's drawn bounds; this has meaning only once the tree has been laid
            // out.
            System.Drawing.Point at = new System.Drawing.Point(node.Bounds.X + node.Bounds.Width / 2, node.Bounds.Y + node.Bounds.Height / 2);
            // A click count of 1 and then 2 gives the control the first click and then the double
            // click.
            foreach (int clicks in new[] { 1, 2 })
            {
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, clicks, at.X, at.Y, 0);
                foreach (string ls_method in new[] { "OnMouseDown", "OnMouseUp" })
                    typeof(Control).GetMethod(ls_method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(tree, new object[] { e });
                // Lets messages queued by each press run before the next one.
                Application.DoEvents();
            }
        }

        [Fact]
        public void SalesVerifyPostsTheDayDoubleClickedIntoItsChosenTree()
        {
            // Stock of 20. Yesterday sells 3 TP01 for 30 with its payment line; today sells 2 with
            // no payment line.
            Assert.True(Program.zg.ExecuteSQLTransaction($@"insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',20,120);
                insert into sell_waste_day(selldate,posid,receid,receipt,type,payment,depart,code,amount,sum_sell) values
                ('{Yesterday:yyyy-MM-dd} 09:00:00','TP','TP1','1','单品销售','','TPD','TP01',3,30),('{Yesterday:yyyy-MM-dd} 09:00:00','TP','TP1','1','付款','现金','TPD','',0,30),
                ('{Today:yyyy-MM-dd} 09:00:00','TP','TP1','2','单品销售','','TPD','TP01',2,20);"), Program.zg.ErrorMessage);
            using (w_sell_verify w = Open<w_sell_verify>("APP_100227"))
            {
                // Double-clicks yesterday's node under the first root of the source tree.
                DoubleClick(w.TreeSource, w.TreeSource.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == Yesterday.ToString("yyyy-MM-dd")));
                // Single: exactly one day must have reached the target tree.
                TreeNode ln_day = w.TreeTarget.Nodes[0].Nodes.Cast<TreeNode>().Single();
                // The day's first child is tagged with day and organ.
                Assert.Equal(Yesterday.ToString("yyyy-MM-dd") + ":0001", ln_day.Nodes[0].Tag);
                // The moved day leaves the source tree.
                Assert.DoesNotContain(Yesterday.ToString("yyyy-MM-dd"), w.TreeSource.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Press(w, "汇总登帐");
            }
            // Only yesterday's 3 for 30 reaches sell_data.
            Assert.Equal("3.000 30.00", Get($"select concat(amount,' ',sellmoney) from sell_data where depart='TPD' and code='TP01' and busdate='{Yesterday:yyyy-MM-dd}'"));
            // 20 − 3 = 17; today's 2 stay unposted.
            Assert.Equal("17.000", Stock("TPD", "TP01"));
            // Today's goods line is the one till line left.
            Assert.Equal("1", Get("select count(*) from sell_waste_day where posid='TP'"));
        }

        [Fact]
        public void PostedSalesKeepTheirCategoryPriceChangesAndStoreGoodsForTheReports()
        {
            // Inserted before the posting so it is posted with the two days: receipt 4 is a
            // payment line of 18 with a discount of 2 and no goods line.
            Assert.True(Program.zg.ExecuteSQLTransaction($"insert into sell_waste_day(selldate,posid,receid,receipt,type,payment,depart,code,amount,sum_sell,discount) values('{Yesterday:yyyy-MM-dd} 09:30:00','TP','TP1','4','付款','现金','TPD','',0,18,2);"), Program.zg.ErrorMessage);
            PostTwoDaysOfTill();
            using (w_graph_sell_sorttb g = Open<w_graph_sell_sorttb>("APP_190311")) // 类别销售占比, by 大类 as it opens
            {
                // QueryInDialog supplies the query values through the window's query dialog.
                Assert.True(QueryInDialog(g, new xdic("startdate", Yesterday, "enddate", Today, "organ", "0001")));
                // 45 = 30 + 5 + 20 − 10 for 大类 TPS, which holds TP01 and TP02 through TPS1.
                Assert.Equal("45.00", g.mydt.Select("sort='[TPS]登帐测试大类'").Single()["sum_sell"]);
            }
            using (w_sell_waste_changeprice c = Open<w_sell_waste_changeprice>("APP_100204")) // 改价记录
            {
                // The radio is handed in directly with Checked already true, so the window
                // switches to 营业后.
                c.radio_CheckedChanged(new RadioButton { Text = "营业后", Checked = true }, EventArgs.Empty);
                Assert.True(QueryInDialog(c, new xdic("startdate", Yesterday, "enddate", Today, "receid", "TP1")));
                // Receipt 4, the only line with a discount, is the one listed.
                Assert.Equal(new[] { "4" }, Column(c.dw_report, "receipt"));
            }
            using (w_basic_zgreport p = Open<w_basic_zgreport>("APP_140123")) // 供应商品种数报表
            {
                Assert.True(QueryInDialog(p, new xdic("organ", "0001", "provider", "TPP")));
                Assert.Equal(1, p.dw_report.RowCount);
                // Two goods of TPP; 9.00 equals their cost prices 6 + 3.
                Assert.Equal("0001 2 9.00", $"{p.dw_report.GetItemString(1, "organ")} {p.dw_report.GetItemDecimal(1, "pzs")} {p.dw_report.GetItemDecimal(1, "sum_cost"):0.00}");
            }
        }

        /// <summary>A new bill of the menu row's window, its head codes typed, with lines (code typed, then the given items typed).</summary>
        internal static T NewBill<T>(string as_module, string[] head, params string[][] lines) where T : w_basic_zgdatum
        {
            // Opens the window and starts a new bill with ue_addtive.
            T w = Open<T>(as_module);
            Assert.True(w.ue_addtive());
            // Head values come in column/value pairs; an odd-length array makes head[i + 1] throw
            // IndexOutOfRangeException.
            for (int i = 0; i < head.Length; i += 2) Type(w.dw_1, w.dw_1.il_CurrentRow, head[i], head[i + 1]);
            for (int li_line = 0; li_line < lines.Length; li_line++)
            {
                // A row is added only for the second line onward, as the new bill starts with one.
                if (li_line > 0) NextLine(w.dw_2);
                // Line li_line is typed into data window row li_line + 1.
                for (int i = 0; i < lines[li_line].Length; i += 2) Type(w.dw_2, li_line + 1, lines[li_line][i], lines[li_line][i + 1]);
            }
            return w;
        }

        [Fact]
        public void ReceiptsArePostedByTheTreasurerSettledPaidAndChargedFeesInTheSupplierAccount()
        {
            // Lines are typed by barcode: 10 of TP01 and 4 of TP02.
            w_bill_accept w = NewBill<w_bill_accept>("APP_150214", new[] { "provider", "TPP", "contractid", "TPHT", "import", "TPD" },
                new[] { "code", "6900000029011", "amount", "10" }, new[] { "code", "6900000029028", "amount", "4" });
            // The bill id is read before saving and used to find the bill's rows afterwards.
            string ls_accept = w.is_billid;
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            w.Close();
            // TP01 costs 10 × 6 = 60 and sells for 10 × 10 = 100; TP02 costs 4 × 3 = 12 and sells
            // for 4 × 5 = 20.
            Assert.Equal("商品验收单 60.00/100.00 12.00/20.00", Get("select concat(max(f.bill_type),' ',group_concat(concat(c.sum_cost,'/',c.sum_sell) order by c.code separator ' ')) from billdata_fath f join billdata_chi c on c.id=f.id where f.id='" + ls_accept + "'"));
            // The 进货 rows hold the sale values 100 + 20.
            Assert.Equal("120.00", Get("select sum(sum_price) from account where billid='" + ls_accept + "' and resume='进货'"));

            w_bill_treasurer t = Open<w_bill_treasurer>("APP_180120");
            Assert.True(t.ue_query(new xdic("provider", "TPP"), null, true));
            // Ticks the receipt's row so the treasurer's approval takes it.
            Type(t.dw_report, t.dw_report.FindRow("id='" + ls_accept + "'", 1, t.dw_report.RowCount), "ifchoosed", "1");
            Assert.True(t.ue_verify());
            t.Close();
            // The supplier account holds the cost 60 + 12.
            Assert.Equal("72.00", Get("select occur_sum from account_prov where voucher='" + ls_accept + "'"));

            // The fee line is the code_list entry TPF, whose option1 is 20.
            w_bill_fee_prov f = NewBill<w_bill_fee_prov>("APP_140115", new[] { "provider", "TPP", "contractid", "TPHT" }, new[] { "code", "TPF" });
            string ls_fee = f.is_billid;
            Assert.True(f.ue_save());
            Assert.True(f.ue_verify());
            f.Close();
            // The fee of 20 shows under TPP.
            Assert.Equal("20.00", Get("select sum_fee from account_prov where voucher='" + ls_fee + "' and provider='TPP'"));

            // A bill with no head values and no lines; its head is typed below.
            w_bill_balance b = NewBill<w_bill_balance>("APP_180101", new string[0]);
            string ls_bala = b.is_billid;
            // The pairs are typed in the xdic's order.
            foreach (var kv in new xdic("provider", "TPP", "contractid", "TPHT", "organ", "0001")) Type(b.dw_1, b.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            // ue_costom pulls the supplier's open vouchers into the lines.
            Assert.True(b.ue_costom());
            // Both sides are sorted so that only the set of vouchers is compared.
            Assert.Equal(new[] { ls_accept, ls_fee }.OrderBy(x => x), Column(b.dw_2, "voucher").OrderBy(x => x));
            Assert.True(b.ue_verify());
            b.Close();
            // 72 − 20 = 52 to settle, with nothing paid yet.
            Assert.Equal("52.00 0.00", Get("select concat(sum_bala,' ',sum_pay) from balance_fath where id='" + ls_bala + "'"));

            // Pays the settlement's full 52.
            w_bill_pay_record p = NewBill<w_bill_pay_record>("APP_180191", new[] { "provider", "TPP", "balaid", ls_bala, "sum_paid", "52" });
            // This bill's id is read from the head row, not from is_billid.
            string ls_pay = p.dw_1.GetItemString(p.dw_1.il_CurrentRow, "id");
            Assert.True(p.ue_save());
            Assert.True(p.ue_verify());
            p.Close();
            // 52 paid, with resu set to 1.
            Assert.Equal("52.00 1", Get("select concat(sum_paid,' ',resu) from account_prov where voucher='" + ls_pay + "'"));

            w_repo_balance_tz tz = Open<w_repo_balance_tz>("APP_180129");
            Assert.True(tz.ue_query(new xdic("provider", "TPP"), null, true));
            // The ledger lists the receipt, the fee and the payment.
            Assert.Equal(new[] { ls_accept, ls_fee, ls_pay }.OrderBy(x => x), Column(tz.dw_report, "billid").OrderBy(x => x));
            tz.Close();
            w_repo_provider_wfk wfk = Open<w_repo_provider_wfk>("APP_180133");
            Assert.True(wfk.ue_query(new xdic("provider", "TPP"), null, true));
            // FindRow returns 0 when no row matches: TPP has nothing left unpaid.
            Assert.Equal(0, wfk.dw_report.FindRow("provider='TPP'", 1, wfk.dw_report.RowCount));
            wfk.Close();
        }

        [Fact]
        public void ReceivingApprovedAgainAfterItsApprovalIsTakenBackPostsItsPresentQuantity()
        {
            w_bill_accept w = NewBill<w_bill_accept>("APP_150214", new[] { "provider", "TPP", "contractid", "TPHT", "import", "TPD" },
                new[] { "code", "TP01", "amount", "7" }, new[] { "code", "TP02", "amount", "2", "sum_sell", "12" }); // TP02's 售价金额 set on purpose
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // ue_cancel takes back the approval so the line can be edited.
            Assert.True(w.ue_cancel());
            Type(w.dw_2, w.dw_2.FindRow("code='TP01'", 1, w.dw_2.RowCount), "amount", "9");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // TP01 posts its present 9 × 10 = 90, and TP02 keeps the typed 12.
            Assert.Equal("TP01 9.000 90.00|TP02 2.000 12.00", Get("select group_concat(concat(code,' ',amount,' ',sum_price) order by code separator '|') from account where billid='" + w.is_billid + "'"));
            w.Close();
        }

        [Fact]
        public void RequestAndReceivingLinesCarryTheirAmountsAndOutgoingTransfersCountOnceInTheStock()
        {
            // A request for 6 of TP01 and 2 of TP02.
            w_bill_sendapply a = NewBill<w_bill_sendapply>("APP_150106", new[] { "import", "TPD" }, new[] { "code", "TP01", "amount", "6" }, new[] { "code", "TP02", "amount", "2" });
            string ls_apply = a.is_billid;
            Assert.True(a.ue_save());
            Assert.True(a.ue_verify());
            a.Close();
            w_repo_sendapply r = Open<w_repo_sendapply>("APP_150124");
            // 明细 is chosen before querying, so the report holds one row for each line.
            Choose(r, "明细");
            Assert.True(r.ue_query(new xdic("startdate", Today, "enddate", Today), null, true));
            // Sorted by code: 6 × 6 = 36 and 2 × 3 = 6.
            Assert.Equal(new[] { 36m, 6m }, r.dw_report.ExportJson(1, r.dw_report.RowCount).Where(x => x.GetString("id") == ls_apply).OrderBy(x => x.GetString("code")).Select(x => x.GetDecimal("sum_cost")));
            r.Close();

            w_bill_accept w = NewBill<w_bill_accept>("APP_150214", new[] { "provider", "TPP", "contractid", "TPHT", "import", "TPD" }, new[] { "code", "6900000029011", "amount", "10" });
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            w.Close();
            // The transfer's head is typed after its line, through the loop below.
            w_bill_move m = NewBill<w_bill_move>("APP_160101", new string[0], new[] { "code", "6900000029011", "amount", "3" });
            foreach (var kv in new xdic("export", "TPD", "import", "TPE")) Type(m.dw_1, m.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(m.ue_save());
            Assert.True(m.ue_verify());
            m.Close();

            w_acc_commjxc_jb jb = Open<w_acc_commjxc_jb>("APP_021505");
            Assert.True(jb.ue_query(new xdic("startdate", Today, "enddate", Today, "depart", "TPD"), null, true));
            // 10 received; 10 − 3 = 7 left at the period's end. The request moves no stock.
            Assert.Equal("10.000 7.000", $"{jb.dw_report.GetItemDecimal(1, "amount_jh"):0.000} {jb.dw_report.GetItemDecimal(1, "amount_qm"):0.000}");
            jb.Close();
            // The transfer takes the 3 only once: 10 − 3 = 7.
            Assert.Equal("7.000", Stock("TPD", "TP01"));
            w_acc_commjxc c = Open<w_acc_commjxc>("APP_021544");
            Assert.True(c.ue_query(new xdic("startdate", Today, "enddate", Today, "depart", "TPD"), null, true));
            // 100 equals the 10 received at TP01's sale price of 10.
            Assert.Equal(100m, c.dw_report.GetItemDecimal(c.dw_report.FindRow("code='TP01'", 1, c.dw_report.RowCount), "sum_gj2"));
            c.Close();
        }

        [Fact]
        public void RequestReportTotalsEachGoodsInItsSummaryAndEachBillInItsBillSummary()
        {
            w_bill_sendapply a = NewBill<w_bill_sendapply>("APP_150106", new[] { "import", "TPD" }, new[] { "code", "TP01", "amount", "6" }, new[] { "code", "TP02", "amount", "2" });
            string ls_first = a.is_billid;
            Assert.True(a.ue_save());
            Assert.True(a.ue_verify());
            // The same window starts a second bill after the first is approved.
            Assert.True(a.ue_addtive());
            Type(a.dw_1, a.dw_1.il_CurrentRow, "import", "TPD");
            Type(a.dw_2, 1, "code", "TP01");
            Type(a.dw_2, 1, "amount", "4");
            // The new bill's id, read after ue_addtive.
            string ls_second = a.is_billid;
            Assert.True(a.ue_save());
            Assert.True(a.ue_verify());
            a.Close();

            w_repo_sendapply r = Open<w_repo_sendapply>("APP_150124");
            Choose(r, "汇总");
            Assert.True(QueryInDialog(r, new xdic("startdate", Today, "enddate", Today)));
            // Rows of other goods in the shared database are dropped.
            List<xdic> rows = r.dw_report.ExportJson(1, r.dw_report.RowCount).Where(x => x.GetString("code").StartsWith("TP")).ToList();
            // TP01 is 6 + 4 = 10 at 60, and TP02 is 2 at 6.
            Assert.Equal(new[] { "TP01 10.000 60.00", "TP02 2.000 6.00" }, rows.Select(x => $"{x.GetString("code")} {x.GetDecimal("amount"):0.000} {x.GetDecimal("sum_cost"):0.00}"));
            Choose(r, "票据汇总");
            Assert.True(QueryInDialog(r, new xdic("startdate", Today, "enddate", Today)));
            rows = r.dw_report.ExportJson(1, r.dw_report.RowCount).Where(x => x.GetString("id") == ls_first || x.GetString("id") == ls_second).ToList();
            // The first bill holds 6 + 2 = 8 at 36 + 6 = 42; the second holds 4 at 24.
            Assert.Equal(new[] { ls_first + " 8.000 42.00", ls_second + " 4.000 24.00" }, rows.Select(x => $"{x.GetString("id")} {x.GetDecimal("amount"):0.000} {x.GetDecimal("sum_cost"):0.00}"));
            r.Close();
        }

        [Fact]
        public void RequestDataShowTheAmountsThatTheReviewedRequestsAsk()
        {
            w_bill_sendapply a = NewBill<w_bill_sendapply>("APP_150106", new[] { "import", "TPD" }, new[] { "code", "TP01", "amount", "12" }, new[] { "code", "TP02", "amount", "6" });
            Assert.True(a.ue_save());
            Assert.True(a.ue_verify());
            // The request is reviewed after approval; the data report lists it from then on.
            Assert.True(a.ue_treasurer(string.Empty));
            a.Close();
            w_repo_sendapply_data r = Open<w_repo_sendapply_data>("APP_150125");
            Assert.True(QueryInDialog(r, new xdic("organ", "0001", "provider", "TPP")));
            // The amounts asked, 12 and 6, shown department by department.
            Assert.Equal(new[] { "TPD TP01 12.000", "TPD TP02 6.000" }, r.dw_report.ExportJson(1, r.dw_report.RowCount).Select(x => $"{x.GetString("depart")} {x.GetString("code")} {x.GetDecimal("amount"):0.000}"));
            r.Close();
        }

        [Fact]
        public void StocktakeSetsTheStockToTheCountStraightAwayOrThroughTheFreezeAndItsPosting()
        {
            // Stock of 50 at 300, and a sell_data row giving today's cost price of 6.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',50,300); insert into sell_data(organ,depart,busdate,code,costprice) values('0001','TPD',curdate(),'TP01',6);"), Program.zg.ErrorMessage);
            // A count of 48 with no freeze sets the stock directly.
            w_bill_check c = NewBill<w_bill_check>("APP_160118", new[] { "import", "TPD", "busdate", Today.ToString("yyyy-MM-dd") }, new[] { "code", "TP01", "amount", "48" });
            string ls_check = c.is_billid;
            Assert.True(c.ue_save());
            Assert.True(c.ue_verify());
            c.Close();
            Assert.Equal("48.000", Stock("TPD", "TP01"));
            // Loss of (48 − 50) × 6 = −12.
            Assert.Equal("-12.00", Get("select sum_cost from account where billid='" + ls_check + "' and resume='盘亏'"));
            w_repo_pdykhz p = Open<w_repo_pdykhz>("APP_021558");
            Assert.True(p.ue_query(new xdic("startdate", Today, "enddate", Today, "depart", "TPD"), null, true));
            int li_row = p.dw_report.FindRow("id='" + ls_check + "'", 1, p.dw_report.RowCount);
            // Book 50, difference −2.
            Assert.Equal("50.000 -2.000", $"{p.dw_report.GetItemDecimal(li_row, "book_amount"):0.000} {p.dw_report.GetItemDecimal(li_row, "diff_amount"):0.000}");
            p.Close();

            // A random count of 45 also sets the stock straight away.
            w_bill_randcheck r = NewBill<w_bill_randcheck>("APP_160121", new[] { "import", "TPD", "busdate", Today.ToString("yyyy-MM-dd") }, new[] { "code", "TP01", "amount", "45" });
            Assert.True(r.ue_save());
            Assert.True(r.ue_verify());
            r.Close();
            Assert.Equal("45.000", Stock("TPD", "TP01"));

            w_check_save f = Open<w_check_save>("APP_160123");
            Assert.True(QueryInDialog(f, new xdic("organ", "0001", "depart", "TPD")));
            // Freezes TPD's stock. The butDo button is found inside panel1, and every message box
            // is answered OK.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => ((Button)f.panel1.Controls.Find("butDo", true)[0]).PerformClick());
            f.Close();
            // This count follows the freeze, so approving it does not move the stock.
            c = NewBill<w_bill_check>("APP_160118", new[] { "import", "TPD" }, new[] { "code", "TP01", "amount", "40" });
            Assert.True(c.ue_save());
            Assert.True(c.ue_verify());
            c.Close();
            // Still 45, as the count is not yet posted.
            Assert.Equal("45.000", Stock("TPD", "TP01"));
            w_check_acc a = Open<w_check_acc>("APP_160161");
            Assert.True(a.ue_query(new xdic("depart", "TPD"), null, true));
            li_row = a.dw_report.FindRow("depart='TPD'", 1, a.dw_report.RowCount);
            // 40 − 45 = −5.
            Assert.Equal(-5m, a.dw_report.GetItemDecimal(li_row, "dif_amou"));
            Type(a.dw_report, li_row, "ifchoosed", "1");
            // The 询问 question is answered Yes.
            WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.Yes; }, () => a.RightMenuClicked(new Button { Tag = "盘点入帐" }, EventArgs.Empty));
            a.Close();
            // Posting sets the stock to the count of 40.
            Assert.Equal("40.000", Stock("TPD", "TP01"));
            // check_stock_all keeps the frozen 45 next to the counted 40.
            Assert.Equal("45.000 40.000", Get("select concat(stock_amou,' ',check_amou) from check_stock_all where depart='TPD' and code='TP01'"));
            // Both windows are checked against the account row whose id is PD followed by today's
            // date.
            foreach (string ls_module in new[] { "APP_021533", "APP_021515" }) // 盘点差异, 盘点明细: the count of the date listed, at the cost the account holds
                using (w_repo_spyk d = Open<w_repo_spyk>(ls_module))
                {
                    Assert.True(QueryInDialog(d, new xdic("depart", "TPD")));
                    // Each report's first row must match that account row's amount and cost.
                    Assert.Equal(Get("select concat(amount,' ',sum_cost) from account where billid=concat('PD',date_format(curdate(),'%Y%m%d')) and depart='TPD' and code='TP01'"), $"{d.dw_report.GetItemDecimal(1, "dif_amou"):0.000} {d.dw_report.GetItemDecimal(1, "dif_cost"):0.00}");
                }
        }

        /// <summary>10 of TP01 (supplier TPP) received into TPD by a 商品验收单, approved.</summary>
        static void ReceiveTenOfTP01()
        {
            // Approved, so TP01 gets 10 under TPP in TPD.
            w_bill_accept w = NewBill<w_bill_accept>("APP_150214", new[] { "provider", "TPP", "contractid", "TPHT", "import", "TPD" }, new[] { "code", "TP01", "amount", "10" });
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            w.Close();
        }

        /// <summary>商品库存查询 with 供应商 TPP: the stock of TP01 in the department.</summary>
        static decimal SupplierStock(string as_depart)
        {
            // The window is disposed when the block ends, and the value is read before that.
            using (w_repo_acc_stock w = Open<w_repo_acc_stock>("APP_021581"))
            {
                Assert.True(w.ue_query(new xdic("depart", as_depart, "provider", "TPP"), null, true));
                // Adds up TP01 over all its rows, as the stock can be split into several.
                return w.dw_report.ExportJson(1, w.dw_report.RowCount).Where(x => x.GetString("code") == "TP01").Sum(x => x.GetDecimal("amount"));
            }
        }

        [Theory]
        [InlineData("APP_160101")] // 商品调拨单
        [InlineData("APP_160105")] // 商品移库单
        public void TransferredGoodsStayUnderTheirSupplierInTheStockAndTheLedgerOfBothDepartments(string as_module)
        {
            // 10 of TP01 in TPD to move from.
            ReceiveTenOfTP01();
            // Three are moved out; the head is typed after the line.
            w_bill_basic_move m = NewBill<w_bill_basic_move>(as_module, new string[0], new[] { "code", "TP01", "amount", "3" });
            foreach (var kv in new xdic("export", "TPD", "import", "TPE")) Type(m.dw_1, m.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Assert.True(m.ue_save());
            Assert.True(m.ue_verify());
            m.Close();
            // 10 − 3 = 7 stays in TPD, and TPE gets 3, both under TPP.
            Assert.Equal("7 3", $"{SupplierStock("TPD"):0} {SupplierStock("TPE"):0}");
            using (w_acc_jxctz j = Open<w_acc_jxctz>("APP_021549")) // 进销存台帐 under TPP
            {
                Assert.True(QueryInDialog(j, new xdic("startdate", Today, "enddate", Today, "organ", "0001", "provider", "TPP")));
                // The ordinal sort gives a fixed order to compare against.
                Assert.Equal(new[] { "TPD 内部调出 -3", "TPD 进货 10", "TPE 内部调入 3" }, j.dw_report.ExportJson(1, j.dw_report.RowCount).Select(x => $"{x.GetString("depart")} {x.GetString("resume")} {x.GetDecimal("amount"):0}").OrderBy(x => x, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void TransferBillsScanBoxIgnoresAnIdTooShortToBeOne()
        {
            // A bill with its head typed and no lines.
            w_bill_basic_move m = NewBill<w_bill_basic_move>("APP_160101", new[] { "export", "TPD", "import", "TPE" });
            // The scan box is found by its control name.
            TextBox box = m.Controls.Find("批量调拨条件", true).OfType<TextBox>().Single();
            box.Text = "12";
            // The Enter key press is delivered through WindowTarget as the control's own message.
            Message msg = Message.Create(box.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero); // WM_KEYDOWN
            box.WindowTarget.OnMessage(ref msg);
            // No line gets a code from the two-character id.
            Assert.DoesNotContain(Column(m.dw_2, "code"), c => !string.IsNullOrEmpty(c));
            CloseUnsaved(m);
        }

        [Fact]
        public void StocktakePostedThroughTheFreezeStaysUnderTheGoodsSupplierAndCarriesItsDifferencesAtTheSalePrice()
        {
            // 10 of TP01 before the freeze.
            ReceiveTenOfTP01();
            // Today's cost price of 6 for TP01.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into sell_data(organ,depart,busdate,code,costprice) values('0001','TPD',curdate(),'TP01',6);"), Program.zg.ErrorMessage);
            w_check_save f = Open<w_check_save>("APP_160123");
            Assert.True(QueryInDialog(f, new xdic("organ", "0001", "depart", "TPD")));
            // Freezes the 10 of TP01.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => ((Button)f.panel1.Controls.Find("butDo", true)[0]).PerformClick());
            f.Close();
            // Counts 8 of TP01 and 3 of TP02, which had none frozen.
            w_bill_check c = NewBill<w_bill_check>("APP_160118", new[] { "import", "TPD" }, new[] { "code", "TP01", "amount", "8" }, new[] { "code", "TP02", "amount", "3" });
            Assert.True(c.ue_save());
            Assert.True(c.ue_verify());
            c.Close();
            // Opened without a query, as its rows are there from the start.
            w_check_acc a = Open<w_check_acc>("APP_160161"); // it lists the counts to post as it opens
            Type(a.dw_report, a.dw_report.FindRow("depart='TPD'", 1, a.dw_report.RowCount), "ifchoosed", "1");
            WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.Yes; }, () => a.RightMenuClicked(new Button { Tag = "盘点入帐" }, EventArgs.Empty));
            a.Close();
            // The counted 8 stays under TPP.
            Assert.Equal(8m, SupplierStock("TPD"));
            using (w_acc_commjxc j = Open<w_acc_commjxc>("APP_021544")) // 商品进销存: the differences at the goods' sale price, as a 实盘单 approved without a freeze gives them
            {
                Assert.True(j.ue_query(new xdic("startdate", Today, "enddate", Today, "depart", "TPD"), null, true));
                // TP01's loss is (8 − 10) × 10 = −20 and TP02's gain is 3 × 5 = 15, both at sale
                // price.
                Assert.Equal("-20.00 15.00", $"{j.dw_report.GetItemDecimal(j.dw_report.FindRow("code='TP01'", 1, j.dw_report.RowCount), "sum_pk2"):0.00} {j.dw_report.GetItemDecimal(j.dw_report.FindRow("code='TP02'", 1, j.dw_report.RowCount), "sum_py2"):0.00}");
            }
            // The gained 3 of TP02 carry 3 × 5 = 15 in the stock.
            Assert.Equal("15.00", Get("select sum(sum_price) from cur_stock where depart='TPD' and code='TP02'"));
        }

        /// <summary>The bill of the menu row's window, saved and verified.</summary>
        static string Verified<T>(T w) where T : w_basic_zgdatum
        {
            // The id is read from the head before saving and returned after the window closes.
            string ls_id = w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "id");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            w.Close();
            return ls_id;
        }

        [Fact]
        public void DrawAndStockCorrectionReportsListTheirOwnBills()
        {
            // Stock of 20 at 120 for the draw and the correction.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',20,120);"), Program.zg.ErrorMessage);
            // A draw of 2 and a stock correction of 3; each is saved and approved at once.
            string ls_draw = Verified(NewBill<w_bill_draw>("APP_160116", new[] { "export", "TPD" }, new[] { "code", "TP01", "amount", "2" }));
            string ls_modi = Verified(NewBill<w_bill_stockmodi>("APP_160181", new[] { "export", "TPD" }, new[] { "code", "TP01", "amount", "3" }));
            foreach (string ls_module in new[] { "APP_021511", "APP_021522" }) // 内部领用, 领用明细
                using (w_repo_billdraw w = Open<w_repo_billdraw>(ls_module))
                {
                    Assert.True(QueryInDialog(w, new xdic("startdate", Today, "enddate", Today)));
                    // Single: each of the two reports holds only one of the two bills.
                    xdic row = w.dw_report.ExportJson(1, w.dw_report.RowCount).Single(r => r.GetString("billid") == ls_draw || r.GetString("billid") == ls_modi);
                    // The draw's bill: 2 at 2 × 6 = 12.
                    Assert.Equal(ls_draw + " 2.000 12.00", $"{row.GetString("billid")} {row.GetDecimal("bill_amou"):0.000} {row.GetDecimal("bill_cost"):0.00}");
                }
            using (w_basic_zgreport w = Open<w_basic_zgreport>("APP_021523")) // 领用汇总
            {
                Assert.True(QueryInDialog(w, new xdic("startdate", Today, "enddate", Today, "depart", "TPD")));
                Assert.Equal(new[] { ls_draw }, Column(w.dw_report, "billid"));
                // The draw goes out, so its cost shows as −12.
                Assert.Equal(-12m, w.dw_report.GetItemDecimal(1, "sum_cost"));
            }
            using (w_repo_stockmodi w = Open<w_repo_stockmodi>("APP_021538")) // 库存修正
            {
                Assert.True(QueryInDialog(w, new xdic("busdate1", Today, "busdate2", Today, "depart", "TPD")));
                Assert.Equal(new[] { ls_modi }, Column(w.dw_report, "id"));
                // 3 at 3 × 6 = 18.
                Assert.Equal("3.000 18.00", $"{w.dw_report.GetItemDecimal(1, "amount"):0.000} {w.dw_report.GetItemDecimal(1, "sum_cost"):0.00}");
            }
        }

        [Fact]
        public void SalesBillsPostTheirLinesIntoTheAccountAndTakeTheGoodsOutOfStockUntilCancelled()
        {
            // TP02 gets a points offer (spec_price 100) for today, for the 积分兑换 bill below.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',20,120),('100001','0001','TPD','TP02',10,30); insert into integral_info(organ,code,spec_price,startdate,enddate) values('0001','TP02',100,curdate(),curdate());"), Program.zg.ErrorMessage);
            // Sells 2 of TP01 and takes back 1 of TP02 through a negative quantity.
            string ls_sell = Verified(NewBill<w_bill_sell>("APP_100221", new[] { "export", "TPD" }, new[] { "code", "TP01", "amount", "2" }, new[] { "code", "TP02", "amount", "-1" }));
            string ls_client = Verified(NewBill<w_bill_clientsell>("APP_130204", new[] { "client", "TPC001", "export", "TPD" }, new[] { "code", "TP01", "amount", "3" }));
            string ls_points = Verified(NewBill<w_bill_jfdh>("APP_170191", new[] { "export", "TPD" }, new[] { "code", "TP02", "amount", "1" }));
            // group_concat joins with commas by default; the return posts as 销售退货 at −1 × 5.
            Assert.Equal("销售 TP01 2.000 20.00,销售退货 TP02 -1.000 -5.00", Get("select group_concat(concat(resume,' ',code,' ',amount,' ',sum_price) order by code) from account where billid='" + ls_sell + "'"));
            // The customer sale is 3 at a cost of 3 × 6 = 18.
            Assert.Equal("销售 TPC001 3.000 18.00", Get("select concat(resume,' ',client,' ',amount,' ',sum_cost) from account where billid='" + ls_client + "'"));
            Assert.Equal("积分兑换 -1.000", Get("select concat(resume,' ',amount) from account where billid='" + ls_points + "'"));
            // TP01 is 20 − 2 − 3 = 15; TP02 is 10 + 1 − 1 = 10.
            Assert.Equal("15.000 10.000", Stock("TPD", "TP01") + " " + Stock("TPD", "TP02"));
            using (w_ServiceFee_sms n = Open<w_ServiceFee_sms>("APP_130211")) // 服务费短信通知: the clients of the account lines of the dates and department typed
            {
                Assert.True(QueryInDialog(n, new xdic("startdate", Today, "enddate", Today, "depart", "TPD")));
                // Only the customer of the wholesale sale, TPC001, is listed.
                Assert.Equal(new[] { "TPC001" }, Column(n.dw_report, "provider"));
            }
            using (w_bill_sell q = Open<w_bill_sell>("APP_100221")) // 小票调整单's query window: a goods code keeps the bills whose lines hold it
            {
                Assert.True(QueryInDialog(q, new xdic("code", "TP02")));
                // FindRow > 0: the sales bill holds TP02.
                Assert.True(q.dw_1.FindRow("id='" + ls_sell + "'", 1, q.dw_1.RowCount) > 0);
                Assert.True(QueryInDialog(q, new xdic("code", "TP03")));
                // No line of it holds TP03, so FindRow returns 0.
                Assert.Equal(0, q.dw_1.FindRow("id='" + ls_sell + "'", 1, q.dw_1.RowCount));
            }
            using (w_acc_sale w = Open<w_acc_sale>("APP_021444"))
            {
                Assert.True(w.ue_query(new xdic("startdate", Today, "enddate", Today, "depart", "TPD"), null, true));
                // Both bills' TP01 rows add up to 2 + 3 = 5.
                Assert.Equal(5m, w.dw_report.ExportJson(1, w.dw_report.RowCount).Where(r => r.GetString("code") == "TP01").Sum(r => r.GetDecimal("amount")));
            }
            w_bill_sell s = Reopened<w_bill_sell>("APP_100221", ls_sell);
            // Taking back the approval removes the bill's account lines and its stock changes.
            Assert.True(s.ue_cancel());
            s.Close();
            // TP01 is 15 + 2 = 17 and TP02 is 10 − 1 = 9; no account rows are left.
            Assert.Equal("17.000 9.000 0", Stock("TPD", "TP01") + " " + Stock("TPD", "TP02") + " " + Get("select count(*) from account where billid='" + ls_sell + "'"));
        }

        [Fact]
        public void SalesBillDisplayPriceOfGoodsSoldByThePieceIsItsBatchPrice()
        {
            // The typed price of 7 is used in place of the price of 10.
            w_bill_sell w = NewBill<w_bill_sell>("APP_100221", new[] { "export", "TPD" }, new[] { "code", "TP01", "amount", "2", "sjprice", "7" });
            // 2 × 7 = 14.
            Assert.Equal("7.00 14.00", $"{w.dw_2.GetItemDecimal(1, "batch_price"):0.00} {w.dw_2.GetItemDecimal(1, "sum_sell"):0.00}");
            Assert.True(w.ue_save());
            w.Close();
        }

        [Fact]
        public void SalesAdjustmentMovesTheGoodsPostedSalesOfThePeriodToTheNewSupplier()
        {
            PostTwoDaysOfTill();
            // Moves TP01's sales over the two days to the consignment supplier TPL under contract
            // TPHTL.
            w_bill_adjustsell w = NewBill<w_bill_adjustsell>("APP_100224", new[] { "shop", "TP01", "startdate", Yesterday.ToString("yyyy-MM-dd"), "enddate", Today.ToString("yyyy-MM-dd"), "provider", "TPL", "contractid", "TPHTL" });
            // Called directly with no event arguments.
            w.dw_1_ButtonClicked(w.dw_1, null); // 提取销售
            // Three lines, as many as TP01's goods lines in the till seed.
            Assert.Equal(3, w.dw_2.RowCount);
            Verified(w);
            // All three account rows now carry TPL, TPHTL and 联营.
            Assert.Equal("TPL TPHTL 联营 3", Get("select concat(provider,' ',contractid,' ',jyfs,' ',count(*)) from account where code='TP01' and depart='TPD' group by provider,contractid,jyfs"));
            // sell_data lists TPL as TP01's only supplier.
            Assert.Equal("TPL", Get("select group_concat(distinct provider) from sell_data where depart='TPD' and code='TP01'"));
        }

        [Fact]
        public void PriceBillsReachTheGoodsAndPromotionsTheirListsWithTheirMemberPriceAndQuantity()
        {
            // Sets TP01 to 11 and 9.5; the test Dispose puts back 10 and 9.
            Verified(NewBill<w_bill_msadjust>("APP_090101", new string[0], new[] { "code", "TP01", "price_new", "11", "memp_new", "9.5" }));
            Assert.Equal("11.00 9.50", Get("select concat(price,' ',memprice) from commodity where code='TP01'"));

            string ls_agio = Verified(NewBill<w_bill_commagio>("APP_160203", new[] { "depart", "TPD" }, new[] { "code", "TP01", "price_new", "8" }));
            w_repo_pop_info l = Open<w_repo_pop_info>("APP_160225");
            // The discount bill is listed in the promotion list under TPD.
            Assert.True(l.dw_main.FindRow("billid='" + ls_agio + "' and depart='TPD'", 1, l.dw_main.RowCount) > 0);
            l.Close();
            string ls_member = Verified(NewBill<w_bill_hycx>("APP_170101", new[] { "depart", "TPD", "startdate", Today.ToString("yyyy-MM-dd"), "enddate", Today.ToString("yyyy-MM-dd") }, new[] { "code", "TP02", "memp_new", "4" }));
            // A member promotion stores no price, only the member price of 4.
            Assert.Equal("0.00 4.00", Get("select concat(price,' ',memprice) from pop_info where id='" + ls_member + "' and code='TP02'"));
            string ls_quantity = Verified(NewBill<w_bill_alcx>("APP_160206", new[] { "depart", "TPD" }, new[] { "code", "TP01", "price_new", "8.5", "minamou_buy", "3" }));
            // A quantity promotion holds 8.5 from 3 bought.
            Assert.Equal("8.50 3.000", Get("select concat(price,' ',minamou_buy) from pop_info where id='" + ls_quantity + "' and code='TP01'"));

            Verified(NewBill<w_bill_clientprice>("APP_130202", new[] { "provider", "TPC" }, new[] { "code", "TP01", "price_new", "9" }));
            w_repo_clientprice c = Open<w_repo_clientprice>("APP_130212");
            Assert.True(c.ue_query(new xdic(), null, true));
            int li_row = c.dw_report.FindRow("client='TPC' and code='TP01'", 1, c.dw_report.RowCount);
            // TPC's price of 9 for TP01.
            Assert.Equal(9m, c.dw_report.GetItemDecimal(li_row, "client_price"));
            c.Close();
        }

        [Fact]
        public void PriceRefusedBelowCostLeavesTheMemberPriceOfTheGoods()
        {
            // K401: price 2, member price 1.9, cost price 1.65.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into commodity(code,name,main_barcode,unit,nature,price,memprice,costprice,state) values('K401','变价测试','6900000041011','个','单品',2,1.9,1.65,'正常');"), Program.zg.ErrorMessage);
            w_bill_msadjust w = NewBill<w_bill_msadjust>("APP_090101", new string[0], new[] { "code", "K401" });
            // 1.20 is below the cost price of 1.65, and the question is answered No.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.No; }, () => Type(w.dw_2, 1, "price_new", "1.20")); // 新售价小于商品进价,是否继续? 否
            string ls_id = Verified(w);
            // Both the price and the member price keep their values.
            Assert.Equal("2.00 1.90", Get("select concat(price,' ',memprice) from commodity where code='K401'"));
            // K401 matches none of Clean's TP patterns, so the test removes its own rows.
            Program.zg.ExecuteSQLTransaction("delete from commodity where code='K401'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        /// <summary>The rows of 商品验收报表 for department TPD today.</summary>
        static List<xdic> ReceivingReport()
        {
            // The report rows are copied out before the window is disposed.
            using (w_repo_accept r = Open<w_repo_accept>("APP_021551"))
            {
                Assert.True(r.ue_query(new xdic("startdate", Today, "enddate", Today, "depart", "TPD"), null, true));
                return r.dw_report.ExportJson(1, r.dw_report.RowCount);
            }
        }

        [Fact]
        public void CostAdjustmentsRevalueTheStockAndTransferInBillsShowAsInternalTransfersInTheStockReports()
        {
            // Stock of 10 at 60, plus a cost price for TP01 under TPP.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',10,60); insert into provider_price(code,provider,organ,costprice,id,state) values('TP01','TPP','0001',6,'TPHT','正常');"), Program.zg.ErrorMessage);
            // Raises the cost of 10 units by 1 each.
            w_bill_costadjust a = NewBill<w_bill_costadjust>("APP_140211", new[] { "export", "TPD", "provider", "TPP", "contractid", "TPHT" }, new[] { "code", "TP01", "adjust_price", "1", "amount", "10" });
            string ls_adjust = a.is_billid;
            Verified(a);
            // 60 + 10 × 1 = 70.
            Assert.Equal("10.000 70.00", Get("select concat(sum(amount),' ',sum(sum_cost)) from cur_stock where depart='TPD' and code='TP01'"));
            Assert.Equal("10.00", Get("select sum(sum_cost) from cur_stock where depart='TPD' and code='TP01' and provider='TPP'")); // the stock's cost adjustment under the bill's supplier, as its ledger row
            // The adjustment of 10 shows in the receiving report.
            Assert.Equal(10m, ReceivingReport().Single(r => r.GetString("code") == "TP01").GetDecimal("sum_cost"));
            w_bill_costadjust c = Reopened<w_bill_costadjust>("APP_140211", ls_adjust);
            Assert.True(c.ue_cancel());
            c.Close();
            // After the cancel, the stock is back at 60 and the cost price back at 6.
            Assert.Equal("60.00 6.0000", Get("select sum(sum_cost) from cur_stock where depart='TPD' and code='TP01'") + " " + Get("select costprice from commodity where code='TP01'"));

            // Moves 4 of TP01 from TPD to TPE; the head is typed after the line.
            w_bill_moveacc m = NewBill<w_bill_moveacc>("APP_160107", new string[0], new[] { "code", "TP01", "amount", "4" });
            foreach (var kv in new xdic("export", "TPD", "import", "TPE")) Type(m.dw_1, m.dw_1.il_CurrentRow, kv.Key, (string)kv.Value);
            Verified(m);
            // Each call opens, queries and disposes its own window for one department.
            decimal Moved(string as_depart, string as_column)
            {
                using (w_acc_commjxc j = Open<w_acc_commjxc>("APP_021544"))
                {
                    Assert.True(j.ue_query(new xdic("startdate", Today, "enddate", Today, "depart", as_depart), null, true));
                    return j.dw_report.GetItemDecimal(j.dw_report.FindRow("code='TP01'", 1, j.dw_report.RowCount), as_column);
                }
            }
            Assert.Equal("4 -4", $"{Moved("TPE", "sum_dr"):0} {Moved("TPD", "sum_dc"):0}"); // 内部调入 / 内部调出
        }

        [Fact]
        public void CostAdjustmentsStockRefreshTakesTheStockOfTheBillsDepartment()
        {
            // replace into overwrites any provider_price row with the same key instead of failing,
            // since Clean keeps those rows and only Master removes them.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',10,60); replace into provider_price(code,provider,organ,costprice,id,state) values('TP01','TPP','0001',6,'TPHT','正常');"), Program.zg.ErrorMessage);
            w_bill_costadjust a = NewBill<w_bill_costadjust>("APP_140211", new[] { "export", "TPD", "provider", "TPP", "contractid", "TPHT" }, new[] { "code", "TP01", "adjust_price", "1", "amount", "4" });
            // 刷新单据库存 is run from the head's right-click menu, with its question answered Yes.
            WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.Yes; }, () => RightClick(a.dw_1, "刷新单据库存"));
            // The line's quantity becomes TPD's stock of 10 in place of the typed 4.
            Assert.Equal("10.000", Get("select amount from costadjust_chi where id='" + a.is_billid + "'"));
            a.Close();
        }

        [Fact]
        public void ConsignmentReceiptsCarryTheCostOfTheSuppliersRateAndShelfFeesAreStoredForTheSupplier()
        {
            // A consignment receipt of 2 of TP03, typed by barcode.
            string ls_ly = Verified(NewBill<w_bill_accept_ly>("APP_150201", new[] { "provider", "TPL", "import", "TPD" }, new[] { "code", "6900000029035", "amount", "2" }));
            // 50 × (1 − 25%) = 37.5, using provider_price's rate of 25; 2 × 37.5 = 75.
            Assert.Equal("37.5000 75.00", Get("select concat(costprice,' ',sum_cost) from billdata_chi where id='" + ls_ly + "'"));
            Assert.Equal(75m, ReceivingReport().Single(r => r.GetString("code") == "TP03").GetDecimal("sum_cost")); // a receipt (进货) of the receiving report

            // the shelf-fee bill's lines are goods, the fee typed in 金额
            string ls_fee = Verified(NewBill<w_bill_framefee>("APP_140119", new[] { "provider", "TPP" }, new[] { "code", "TP01", "amount", "10" }));
            // The 10 typed as the amount is stored as TPP's fee.
            Assert.Equal("10.00", Get("select sum_fee from account_prov where voucher='" + ls_fee + "' and provider='TPP'"));
        }

        [Fact]
        public void ShelfOfTheShelfFeeReportIsChargedToTheSupplierItIsGivenToUntilItsDisplayIsEnded()
        {
            w_repo_frame_fee r = Open<w_repo_frame_fee>("APP_140128");
            // Queries with no conditions, so TPF1 is listed among all shelves.
            Assert.True(r.ue_query(new xdic(), null, true));
            // The current row is the one the menu item acts on.
            r.dw_report.ScrollToRow(r.dw_report.FindRow("code='TPF1'", 1, r.dw_report.RowCount));
            // 分配给供应商: the supplier, its monthly price and the period typed into the record editor
            WithDialog<w_frame_fee_set>(d =>
            {
                Type(d.dw_1, 1, "provider", "TPP");
                Type(d.dw_1, 1, "price", "300");
                // The first of this month, plus two months.
                Type(d.dw_1, 1, "enddate", DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(2).ToString("yyyy-MM-dd")); // two months from the 1st
                d.DialogResult = DialogResult.OK;
            }, () => r.RightMenuClicked(new ToolStripMenuItem("分配给供应商"), EventArgs.Empty));
            // 600, twice the monthly 300, is charged to TPF1 on TPP's contract.
            Assert.Equal("厂商费用登记单 600.00 TPF1", Get("select concat(f.bill_type,' ',c.sum_fee,' ',c.zgcode) from fee_fath f join fee_chi c on c.id=f.id where f.provider='TPP' and f.contractid='TPHT'"));
            Assert.Equal("600.00 TPF1", Get("select concat(occur_sum,' ',zgcode) from account_prov where provider='TPP' and resume='堆头/专架陈列费'"));
            // Queried again to see the shelf as it is now given.
            Assert.True(r.ue_query(new xdic(), null, true));
            int li_row = r.dw_report.FindRow("code='TPF1'", 1, r.dw_report.RowCount);
            // 费用标准: the monthly price
            Assert.Equal("TPP 300.00", r.dw_report.GetItemString(li_row, "provider") + " " + r.dw_report.GetItemDecimal(li_row, "price").ToString("0.00"));
            // 终止陈列: the display ends yesterday
            r.dw_report.ScrollToRow(li_row);
            // The end-date form is accepted as it opens.
            WithDialog<w_frame_fee_set>(d => d.DialogResult = DialogResult.OK, () => r.RightMenuClicked(new ToolStripMenuItem("终止陈列"), EventArgs.Empty));
            // The display ends yesterday.
            Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), Get("select enddate from frame_fee where code='TPF1' and provider='TPP'"));
            r.Close();
        }

        [Fact]
        public void ExpiryDateChangeReachesEveryBatchOfTheGoodsWhenNoBatchIsChosen()
        {
            // Two batches of TP01: 5 and 3.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into cur_stock(corpid,organ,depart,code,acceptid,amount,sum_cost) values('100001','0001','TPD','TP01','TPYS1',5,30),('100001','0001','TPD','TP01','TPYS2',3,18);"), Program.zg.ErrorMessage);
            // No batch is named on the line.
            w_bill_stockdate w = NewBill<w_bill_stockdate>("APP_150213", new string[0], new[] { "code", "TP01", "amount", "8", "validate", "2030-06-30" });
            Type(w.dw_1, w.dw_1.il_CurrentRow, "export", "TPD");
            Verified(w);
            // Both batches get the new date.
            Assert.Equal("2030-06-30,2030-06-30", Get("select group_concat(validate order by acceptid) from cur_stock where depart='TPD' and code='TP01'"));
        }

        [Fact]
        public void StockCorrectionIsMadeForTheGoodsALossBillTakesBeyondTheStockOnce()
        {
            // Stock of 2 for TP01 and none for TP02.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',2,12);"), Program.zg.ErrorMessage);
            // A loss of 5 of TP01 and 1 of TP02, beyond the stock.
            w_bill_lose w = NewBill<w_bill_lose>("APP_160111", new string[0], new[] { "code", "TP01", "amount", "5" }, new[] { "code", "TP02", "amount", "1" });
            Type(w.dw_1, w.dw_1.il_CurrentRow, "export", "TPD");
            Assert.True(w.ue_save());
            // The bill gets a frame as its MDI parent, so the correction the button opens lands in
            // the frame's tabs.
            w_main_chrome frame = new w_main_chrome();
            w.MdiParent = frame;
            // Pressing twice must still leave a single correction bill.
            for (int i = 0; i < 2; i++)
                WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.OK; }, () => Press(w, "库存修正"));
            // The correction covers only the shortfall: 5 − 2 = 3 and 1 − 0 = 1. Grouped by
            // source, a second bill would show up in this string.
            Assert.Equal("库存修正单 TPD TP01:3.000,TP02:1.000", Get("select concat(f.bill_type,' ',f.export,' ',group_concat(concat(c.code,':',c.amount) order by c.code)) from billdata_fath f join billdata_chi c on c.id=f.id where f.sourceid='" + w.is_billid + "' group by f.sourceid"));
            // Single: exactly one correction sheet was opened.
            using (w_bill_stockmodi m = frame.browserContainer1.TabForms.OfType<w_bill_stockmodi>().Single()) // opened by the button with the correction bill
            using (Form lw_host = new Form { IsMdiContainer = true })
            {
                lw_host.Show(); // the frame isn't shown under test, so the sheet is shown in a host
                m.MdiParent = lw_host;
                m.Show();
                // The opened sheet is the correction made from the loss bill.
                Assert.Equal(Get("select id from billdata_fath where sourceid='" + w.is_billid + "'"), m.is_billid);
                Assert.True(m.ue_verify());
            }
            // 2 + 3 = 5 and 0 + 1 = 1, enough for the loss. The loss bill is left unapproved.
            Assert.Equal("5.000 1.000", Stock("TPD", "TP01") + " " + Stock("TPD", "TP02"));
            w.Close();
            // The frame is created here, so the test disposes it.
            frame.Dispose();
        }

        [Fact]
        public void StockCorrectionAddsTheChangeTypedToTheStock()
        {
            // Stock of 10 each for TP01 and TP02.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',10,60),('100001','0001','TPD','TP02',10,30);"), Program.zg.ErrorMessage);
            w_bill_stockmodi w = NewBill<w_bill_stockmodi>("APP_160181", new[] { "export", "TPD" }, new[] { "code", "TP01", "amount", "1" }, new[] { "code", "TP02", "amount", "-2" });
            Verified(w);
            // 10 + 1 = 11 and 10 − 2 = 8.
            Assert.Equal("11.000 8.000", Stock("TPD", "TP01") + " " + Stock("TPD", "TP02"));
        }

        [Fact]
        public void ASecondCountOfTheDepartmentOnTheSameDayIsPostedToo()
        {
            // Stock of 45 with today's cost price of 6.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','TPD','TP01',45,270); insert into sell_data(organ,depart,busdate,code,costprice) values('0001','TPD',curdate(),'TP01',6);"), Program.zg.ErrorMessage);
            // Two full rounds of freeze, count and posting on one day.
            foreach (string ls_count in new[] { "40", "38" })
            {
                using (w_check_save f = Open<w_check_save>("APP_160123"))
                {
                    Assert.True(QueryInDialog(f, new xdic("organ", "0001", "depart", "TPD")));
                    WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.OK; }, () => ((Button)f.panel1.Controls.Find("butDo", true)[0]).PerformClick());
                }
                Verified(NewBill<w_bill_check>("APP_160118", new[] { "import", "TPD" }, new[] { "code", "TP01", "amount", ls_count }));
                using (w_check_acc a = Open<w_check_acc>("APP_160161"))
                {
                    Assert.True(a.ue_query(new xdic("depart", "TPD"), null, true));
                    int li_row = a.dw_report.FindRow("depart='TPD'", 1, a.dw_report.RowCount);
                    // The second round must still find TPD's count to post.
                    Assert.True(li_row > 0);
                    Type(a.dw_report, li_row, "ifchoosed", "1");
                    WithDialog<Form>(d => { if (d.Text == "询问") d.DialogResult = DialogResult.Yes; }, () => a.RightMenuClicked(new Button { Tag = "盘点入帐" }, EventArgs.Empty));
                }
                // Each round leaves the stock at its own count: first 40, then 38.
                Assert.Equal(ls_count + ".000", Stock("TPD", "TP01"));
            }
        }

        /// <summary>
        /// U6C101 is a branch of the customer U6C1. Both lie outside Clean's TP patterns, so
        /// CustomerClean removes them and their settlement and account rows.
        /// </summary>
        const string Customer = "insert into batch_client(code,name,branch_id) values('U6C1','U6批发客户',''),('U6C101','U6批发客户','U6C1');",
            CustomerClean = "delete from balance_chi where id in (select id from balance_fath where provider like 'U6C%'); delete from balance_fath where provider like 'U6C%'; delete from account_client where client like 'U6C%'; delete from batch_client where code like 'U6C%';";

        [Fact]
        public void WholesaleLinesShowTheGoodsNameAndTakeTheQuantityUnderItsTitle()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(Customer), Program.zg.ErrorMessage);
            try
            {
                // Both bills are opened, with their heads typed, before the loop starts.
                foreach (w_basic_zgdatum w in new w_basic_zgdatum[] { NewBill<w_bill_batchsale>("APP_130206", new[] { "export", "TPD", "provider", "U6C101" }),
                    NewBill<w_bill_batchreced>("APP_130208", new[] { "provider", "U6C101", "client", "U6C1", "import", "TPD" }) })
                {
                    Type(w.dw_2, 1, "code", "TP01");
                    // The quantity column is found by its title.
                    Type(w.dw_2, 1, Titled(w.dw_2, "数量"), "2");
                    Assert.Equal("登帐测试牛奶", w.dw_2.GetItemString(1, Titled(w.dw_2, "商品名称")));
                    // Verified saves, approves and closes the bill, and its id picks the stored
                    // line.
                    Assert.Equal("2.000", Get("select amount from billdata_chi where id='" + Verified(w) + "' and code='TP01'"));
                }
            }
            finally { Program.zg.ExecuteSQLTransaction(CustomerClean); }
        }

        [Fact]
        public void ClientSettlementTakesTheWholesaleCustomerAndSettlesItsDelivery()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction(Customer), Program.zg.ErrorMessage);
            try
            {
                // A sale of 3 × 10 = 30 to the branch U6C101.
                string ls_sale = Verified(NewBill<w_bill_batchsale>("APP_130206", new[] { "export", "TPD", "provider", "U6C101" }, new[] { "code", "TP01", "amount", "3" }));
                // The settlement is made out to the parent, U6C1.
                using (w_bill_balance_batch w = NewBill<w_bill_balance_batch>("APP_180102", new[] { "provider", "U6C1" }))
                {
                    // 检索数据 brings in the branch's sale.
                    Press(w, "检索数据");
                    // The first line holds the sale and its 30.
                    Assert.Equal(ls_sale + ":30.00", w.dw_2.GetItemString(1, "voucher") + ":" + w.dw_2.GetItemDecimal(1, "reced_sum").ToString("0.00"));
                    Assert.True(w.ue_verify());
                }
                // Settled in full under U6C1, with resu set to 1.
                Assert.Equal("30.00 1", Get("select concat(sum_paid,' ',resu) from account_client where voucher='" + ls_sale + "' and client='U6C1'"));
            }
            finally { Program.zg.ExecuteSQLTransaction(CustomerClean); }
        }

        [Fact]
        public void AccountTypeLineTakesTheSupplierTypedWhereTheCursorStands()
        {
            // Starts empty so the finally block works even if the bill is never made.
            string ls_id = string.Empty;
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into provider(corpid,code,name,jyfs) values('100001','U6P1','U6供应商','经销');"), Program.zg.ErrorMessage);
            try
            {
                w_bill_adjustacctype w = NewBill<w_bill_adjustacctype>("APP_140112", new[] { "organ", "0001", "type", "结算方式" });
                // The supplier goes into the column where Enter from the head leaves the cursor.
                Type(w.dw_2, 1, w.dw_2.EnterFirstColumn, "U6P1"); // where Enter from the head puts the cursor
                Type(w.dw_2, 1, Titled(w.dw_2, "新结算方式"), "月结");
                ls_id = Verified(w);
                // Approval writes the new type to the supplier.
                Assert.Equal("月结", Get("select disc_type from provider where code='U6P1'"));
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "'; delete from provider where code='U6P1';"); }
        }

        [Fact]
        public void ShelfMapIsTurnedIntoACountSheetOfItsGoodsForTheChosenDay()
        {
            // A shelf map TPHW1 for TPD holding TP01 and TP02.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"insert into frame_fath(id,corpid,bill_type,organ_code,organ,depart,operator,verifier) values('TPHW1','100001','商品货位图设置','0001','0001','TPD','admin','admin');
                insert into frame_chi(id,code) values('TPHW1','TP01'),('TPHW1','TP02');"), Program.zg.ErrorMessage);
            w_bill_comframe w = Open<w_bill_comframe>("APP_190207");
            Assert.True(w.ue_query(new xdic("id", "TPHW1"), null, true));
            // Ticks the map so it is the one turned into a sheet.
            Type(w.dw_tree, w.dw_tree.FindRow("id='TPHW1'", 1, w.dw_tree.RowCount), "choosed", "1");
            // Only the button's text picks the command.
            Button lb_check = new Button { Text = "转实盘单", Parent = new Panel() };
            // The first press comes before any day is in dw_4.
            w.RightMenuClicked(lb_check, EventArgs.Empty);
            Type(w.dw_4, 1, "busdate", Today.ToString("yyyy-MM-dd"));
            // The second press comes after the day is typed.
            w.RightMenuClicked(lb_check, EventArgs.Empty);
            w.Dispose();
            // A 商品实盘单 for TPD dated today, holding the map's goods, with TPHW1 as its source.
            Assert.Equal("商品实盘单 TPD " + Today.ToString("yyyy-MM-dd") + " TP01,TP02", Get("select concat(f.bill_type,' ',f.import,' ',f.busdate,' ',group_concat(c.code order by c.code)) from check_fath f join check_chi c on c.id=f.id where f.sourceid='TPHW1' group by f.sourceid"));
        }
    }
}
