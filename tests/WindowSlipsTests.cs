// Slips seen in use, each through its window behind the licence check: choosers, report conditions, query-window defaults, generated bills, quick-menu buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// Drives the program's windows end to end, one behaviour per test. Each test seeds rows under
    /// its own test-only code prefix, opens a window by its module code, and works it as a user
    /// would: typing cells, pressing buttons found by their text, double-clicking grid cells and
    /// answering the dialogs the window raises. It then checks the grid or the database. The tests
    /// share the static Program state prepared in the constructor (config, company id, logged-in
    /// user), and the xUnit collection keeps them from running in parallel on it. One test swaps
    /// Program.zg for an HTTP connection to the application-server fixture and restores it in
    /// finally. Invoke calls the controls' protected event methods through reflection, and
    /// Descendants walks the control tree for the lookups.
    /// </summary>
    [Collection("Program")]
    public class WindowSlipsTests : IClassFixture<StartPathFixture>, IClassFixture<AppServerFixture>
    {
        /// <summary>
        /// The fixture is kept only for its Port, which the sales-graph test uses to reach the
        /// application server.
        /// </summary>
        readonly AppServerFixture server;

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. The ?? keeps a
        /// config already built by an earlier test, and the login runs only while no user is set,
        /// so every later test reuses the first session.
        /// </summary>
        public WindowSlipsTests(AppServerFixture f)
        {
            server = f;
            Program.appconfig = Program.appconfig ?? new xdic();
            Program.SYS.corpid = "100001";
            if (Program.UserInfo == null) LogIn("admin", "8888");
        }

        /// <summary>A double-click on a cell of a shown grid: the mouse is put on the cell first.</summary>
        internal static void DoubleClick(n_dwobject dw, int row, string column)
        {
            // Only the dw's direct children and their own children are searched, two levels deep,
            // and the first grid found is used; First throws if there is none.
            DataGridView grid = dw.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>())).OfType<DataGridView>().First();
            grid.Columns[column].DisplayIndex = 0; // a column beyond the screen's edge is brought to the front
            // Row numbers follow the dw's 1-based numbering while grid rows are 0-based, hence row
            // - 1. The false asks for the whole cell rectangle rather than only its visible part.
            Rectangle cell = grid.GetCellDisplayRectangle(grid.Columns[column].Index, row - 1, false);
            // The centre of the cell in grid coordinates: a cell at X=100 with Width=80 gives
            // X=140.
            Point at = new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2);
            // The real screen cursor is moved onto the same point, so it agrees with the
            // coordinates carried by the mouse events.
            Cursor.Position = grid.PointToScreen(at);
            // The first pass sends down, up and OnClick with a click count of 1; the second sends
            // down, up and OnDoubleClick with a count of 2. Together they follow the order of
            // events a real double-click produces.
            foreach (int clicks in new[] { 1, 2 })
            {
                Invoke(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, clicks, at.X, at.Y, 0));
                Invoke(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, clicks, at.X, at.Y, 0));
                Invoke(grid, clicks == 1 ? "OnClick" : "OnDoubleClick", EventArgs.Empty);
                // Pumps queued messages after each click, so handlers that post work run before
                // the next click and before the caller continues.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Looks up the non-public instance method by name with the exact parameter type:
        /// MouseEventArgs for the mouse events, EventArgs for OnClick and OnDoubleClick. This lets
        /// events be raised without a window actually being clicked.
        /// </summary>
        static void Invoke(Control c, string as_method, EventArgs e) => c.GetType().GetMethod(as_method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { e is MouseEventArgs ? typeof(MouseEventArgs) : typeof(EventArgs) }, null).Invoke(c, new object[] { e });

        [Fact]
        public void CashierRightsBillTakesTheCashiersChosenFirstAndOnlyOnce()
        {
            // Old TW1 receivers are deleted before inserting, so a run left behind by an earlier
            // failure does not break the insert.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from receiver where code like 'TW1%'; insert into receiver(code,name) values('TW11','收银员一'),('TW12','收银员二');"), Program.zg.ErrorMessage);
            w_bill_receiver_pur w = Open<w_bill_receiver_pur>("APP_100106");
            w.Bounds = new Rectangle(0, 0, 1000, 700); // a sheet's size in the frame, where its lines show rows under the foot
            // Starts a new bill; its id is read at once so the bill's rows can be deleted at the
            // end.
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // Answers the chooser that the double-click opens by ticking ifchoosed on each row
            // whose code is in the comma list. Both sides are wrapped in commas so a code never
            // matches inside a longer one: "TW11,TW12" becomes ",TW11,TW12,", which contains
            // ",TW12," but not ",TW1,".
            void Choose(string as_codes, int row, string column) => WithDialog<w_basic_choose>(d =>
            {
                for (int i = 1; i <= d.dw_1.RowCount; i++) Type(d.dw_1, i, "ifchoosed", ("," + as_codes + ",").Contains("," + d.dw_1.GetItemString(i, "code") + ",") ? "1" : "0");
                d.DialogResult = DialogResult.OK;
            }, () => DoubleClick(w.dw_2, row, column));
            // Both choices are made on the first row. The assertion that follows requires the
            // second choice to add only TW12, keep TW11 first and leave no duplicate TW11.
            Choose("TW11", 1, "code");
            Choose("TW11,TW12", 1, "code");
            Assert.Equal("TW11,TW12", string.Join(",", Enumerable.Range(1, w.dw_2.RowCount).Select(i => w.dw_2.GetItemString(i, "code")).Where(c => !string.IsNullOrEmpty(c))));
            // the first function of the list alone
            Choose("13", w.dw_2.FindRow("code='TW11'", 1, w.dw_2.RowCount), "provider_list");
            // The choice made on TW11's row lands in that row's provider_list.
            Assert.Equal("13", w.dw_2.GetItemString(w.dw_2.FindRow("code='TW11'", 1, w.dw_2.RowCount), "provider_list"));
            Assert.True(w.ue_save(), Program.zg.ErrorMessage);
            // One detail row is saved for each of the two cashiers.
            Assert.Equal("2", Get("select count(*) from adjust_chi where id='" + ls_id + "'"));
            w.Close();
            Program.zg.ExecuteSQLTransaction("delete from receiver where code like 'TW1%'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void SalesGraphsOpenOverTheApplicationServerWithTheirCountsOfReceipts()
        {
            // The first day of the current month, on which two of the seeded receipts fall.
            DateTime ld_day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // The same delete runs before seeding and again in finally, keyed on the TW2 till and
            // goods.
            const string clean = "delete from sell_waste_all where posid='TW2'; delete from sell_waste_day where posid='TW2'; delete from commodity where code='TW21';";
            // Receipts 1 and 2 are put on the first of the month in the archive table. Receipt 3
            // goes in the archive for today and receipt 4 in the day table for today, so both
            // tables feed the graphs.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + $@"insert into commodity(code,name) values('TW21','图表测试品');
                insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,sum_sell) values
                ('{ld_day:yyyy-MM-dd} 09:00:00','TW2','1','1','单品销售','000101','TW21',30),('{ld_day:yyyy-MM-dd} 10:00:00','TW2','1','2','单品销售','000101','TW21',10),
                ('{DateTime.Today:yyyy-MM-dd} 09:00:00','TW2','1','3','单品销售','000101','TW21',10);
                insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,sum_sell) values('{DateTime.Today:yyyy-MM-dd} 09:30:00','TW2','1','4','单品销售','000101','TW21',10);"), Program.zg.ErrorMessage);
            // The direct connection is kept so it can be restored in finally.
            IForestConnection lo_zg = Program.zg;
            // Connect is called before Database is set; the database name is then given on the
            // open connection.
            HttpConnection hc = new HttpConnection { ServerName = "127.0.0.1", ServerPort = server.Port.ToString() };
            Assert.True(hc.Connect(), hc.ErrorMessage);
            hc.Database = "db100001";
            // Every window opened from here on reads over the application server, because they all
            // use Program.zg.
            Program.zg = hc;
            try
            {
                // 月销售图: the receipts of the first of the month
                w_graph_line_month w = Open<w_graph_line_month>("APP_190303");
                // The first point counts receipts, not money: receipts 1 and 2 give 2, where the
                // sums would give 30+10=40.
                Assert.Equal(2.0, w.chart1.Series[0].Points[0].YValues[0]);
                w.Close();
                // 日时段对比图 and 周销售图 draw today's receipts
                foreach (string ls_module in new[] { "APP_190301", "APP_190302" })
                {
                    Form lw_graph = Open<Form>(ls_module);
                    // Single throws unless exactly one chart exists anywhere in the window, and
                    // its first series must have at least one point.
                    Assert.NotEmpty(lw_graph.Controls.OfType<Control>().SelectMany(Descendants).OfType<System.Windows.Forms.DataVisualization.Charting.Chart>().Single().Series[0].Points);
                    lw_graph.Close();
                }
            }
            finally
            {
                // The connection is restored before cleanup, so the delete runs on the direct
                // connection even when an assertion failed.
                Program.zg = lo_zg;
                Program.zg.ExecuteSQLTransaction(clean);
            }
        }

        /// <summary>The conditions the query window shows when 查询 opens it (the dialog is then cancelled).</summary>
        static xdic QueryWindowShown(w_basic_zgreport w)
        {
            // Stays null if no dialog titled 查询条件 shows up, and the caller's GetString then
            // throws.
            xdic shown = null;
            WithDialog<Form>(d =>
            {
                // Any other dialog is passed over without setting a result.
                if (d.Text != "查询条件") return;
                // The first row of the query dw is exported as an xdic of column to value, giving
                // the conditions the window filled in.
                shown = w.dw_query.ExportJson(1, 1)[0];
                d.DialogResult = DialogResult.Cancel;
            }, () => Assert.False(w.ue_query()));
            return shown;
        }

        [Fact]
        public void ReportsOpenTheirQueryWindowWithTheirOwnDefaultsAndKeepToItsConditions()
        {
            // 毛利环比, 星期销售图, 营业监控, 会员销售占比: the conditions each graph opens with
            xdic shown = null;
            // Each entry holds a module code, the query column to read and the value expected in
            // it.
            foreach (string[] graph in new[] { new[] { "APP_190310", "type", "周" }, new[] { "APP_190313", "nums", "2" }, new[] { "APP_190315", "item", "收银机" }, new[] { "APP_190308", "item", "日" } })
            {
                w_basic_zgreport lw_graph = Open<w_basic_zgreport>(graph[0]);
                shown = QueryWindowShown(lw_graph);
                Assert.Equal(graph[2], shown.GetString(graph[1]));
                lw_graph.Close();
            }
            // 时段同比: the time now, whatever the length of the hour or the date
            w_graph_waste_sdrtb sd = Open<w_graph_waste_sdrtb>("APP_190314");
            shown = QueryWindowShown(sd);
            // Only the time of day is compared, within two minutes of now, so neither the date
            // part nor the hour's format affects the check.
            Assert.True(Math.Abs((DateTime.Parse(shown.GetString("endtime")).TimeOfDay - DateTime.Now.TimeOfDay).TotalMinutes) < 2, shown.GetString("endtime"));
            sd.Close();
            // 商品变动明细: the goods typed into its query window
            const string clean = "delete from account where billid like 'TW3%'; delete from commodity where code like 'TW3%';";
            // Two goods each get one account line. The query that follows asks only for TW31, so
            // exactly TW3YS1 must come back, showing that the code condition is applied.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name) values('TW31','变动甲'),('TW32','变动乙');
                insert into account(busdate,organ,depart,resume,billid,code,amount) values('2026-03-02','0001','000101','进货','TW3YS1','TW31',5),('2026-03-02','0001','000101','进货','TW3YS2','TW32',7);"), Program.zg.ErrorMessage);
            w_repo_commmx mx = Open<w_repo_commmx>("APP_021555");
            Assert.True(QueryInDialog(mx, new xdic("startdate", new DateTime(2026, 3, 1), "enddate", new DateTime(2026, 3, 31), "code", "TW31")));
            Assert.Equal("TW3YS1", string.Join(",", Enumerable.Range(1, mx.dw_report.RowCount).Select(i => mx.dw_report.GetItemString(i, "billid"))));
            mx.Close();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void BatchPriceBillShowsAndKeepsTheGoodsOldWholesalePrice()
        {
            // The retail price is 10 and the wholesale price is 6, so the two cannot be mistaken
            // for each other in the check.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from commodity where code='TW41'; insert into commodity(code,name,nature,price,batchprice) values('TW41','批发测试品','单品',10,6);"), Program.zg.ErrorMessage);
            w_bill_adjust_batchprice w = Open<w_bill_adjust_batchprice>("APP_140205");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_2, 1, "code", "TW41");
            // Typing the code fills the old wholesale price 6 and the retail price 10 into the
            // line.
            Assert.Equal("6.00|10.00", w.dw_2.GetItemDecimal(1, "bprice_old").ToString("0.00") + "|" + w.dw_2.GetItemDecimal(1, "price").ToString("0.00"));
            Type(w.dw_2, 1, "price_new", "7");
            Assert.True(w.ue_verify());
            // After verification the line still keeps the old price 6, while the goods' batchprice
            // has become the new 7.
            Assert.Equal("6.00|7.00", Get("select concat(c.bprice_old,'|',m.batchprice) from adjust_chi c join commodity m on m.code=c.code where c.id='" + ls_id + "'"));
            w.Close();
            Program.zg.ExecuteSQLTransaction("delete from commodity where code='TW41'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }

        [Fact]
        public void ContractsOfEachKindAreVerifiedAndTakenBackByTheirId()
        {
            // One provider is seeded for each business kind, so each contract window gets a
            // provider of its own kind.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from provider where code like 'TW5%'; insert into provider(code,corpid,name,jyfs) values('TW5J','100001','经销测试','经销'),('TW5L','100001','联营测试','联营'),('TW5Z','100001','租赁测试','租赁');"), Program.zg.ErrorMessage);
            foreach (string[] kind in new[] { new[] { "APP_140102", "TW5J" }, new[] { "APP_140103", "TW5L" }, new[] { "APP_140104", "TW5Z" } })
            {
                w_datum_contract w = Open<w_datum_contract>(kind[0]);
                Assert.True(w.ue_addtive());
                string ls_id = w.is_billid;
                // The new contract's row is the current row after ue_addtive.
                int li_row = w.dw_1.il_CurrentRow;
                Type(w.dw_1, li_row, "provider", kind[1]);
                Type(w.dw_1, li_row, "startdate", "2026-01-01");
                Type(w.dw_1, li_row, "enddate", "2026-12-31");
                Assert.True(w.ue_verify(), kind[0]);
                // verifier<>'' yields 1 once the contract carries a verifier.
                Assert.Equal(kind[1] + "|1", Get("select concat(provider,'|',verifier<>'') from contract where id='" + ls_id + "'"));
                Assert.True(w.ue_cancel(), kind[0]);
                // ifnull turns a null verifier into '', so the check passes whether cancelling
                // clears the verifier to empty or to null.
                Assert.Equal(string.Empty, Get("select ifnull(verifier,'') from contract where id='" + ls_id + "'"));
                w.Close();
                // Each kind's contract and its organ rows are deleted inside the loop, before the
                // next kind is opened.
                Program.zg.ExecuteSQLTransaction("delete from contract where id='" + ls_id + "'; delete from contract_organ where id='" + ls_id + "';");
            }
            Program.zg.ExecuteSQL("delete from provider where code like 'TW5%'");
        }

        [Fact]
        public void NewGoodsFeeIsSetFromItsButton()
        {
            // Removed first, so the value checked afterwards can only have been written by the
            // button.
            Program.zg.ExecuteSQL("delete from code_list where class='55' and name='新品建档费'");
            w_commodity_fee_make w = Open<w_commodity_fee_make>("APP_140120");
            WithDialog<Jalmevik.Forest.Maxpos.w_invoice>(d =>
            {
                // The dialog hands back the typed amount in its Tag, and the window stores it as
                // option1; "30" is read back as 30.0000.
                d.Tag = "30";
                d.DialogResult = DialogResult.OK;
            }, () => Press(w, "设置新品费用"));
            Assert.Equal("30.0000", Get("select option1 from code_list where class='55' and name='新品建档费'"));
            w.Close();
            Program.zg.ExecuteSQL("delete from code_list where class='55' and name='新品建档费'");
        }

        /// <summary>A click on the window's button of that text.</summary>
        static void Press(Control w, string as_text)
        {
            // The whole control tree is searched, and the first button whose text matches exactly
            // is used.
            Button button = w.Controls.OfType<Control>().SelectMany(Descendants).OfType<Button>().FirstOrDefault(b => b.Text == as_text);
            Assert.True(button != null, w.GetType().Name + " has no button " + as_text);
            Invoke(button, "OnClick", EventArgs.Empty);
        }

        /// <summary>
        /// Depth-first, with the control before its children: a panel holding a group box that
        /// holds a radio button yields the panel, then the group box, then the radio button.
        /// </summary>
        static IEnumerable<Control> Descendants(Control c) => new[] { c }.Concat(c.Controls.OfType<Control>().SelectMany(Descendants));

        [Fact]
        public void StoreRequestsAreProcessedIntoPrefixedOrdersAndDeliveriesWhichOpenInTheirSheets()
        {
            // Generated bills are found in two ways: by their remark together with a TW7 provider,
            // or by having a TW7 line. Headers left without any line are deleted afterwards, then
            // the account and stock rows.
            const string clean = @"delete from sendapply_info where id like 'TW7%'; delete from commodity where code like 'TW7%';
                delete from billdata_chi where id in (select id from billdata_fath where remark like '%要货自动生成' and provider like 'TW7%' or id in (select id from billdata_chi where code like 'TW7%'));
                delete from billdata_fath where remark like '%要货自动生成' and id not in (select id from billdata_chi); delete from billdata_acc where code like 'TW7%'; delete from cur_stock where code like 'TW7%';";
            // The two goods have different providers and only TW71 has stock (7). The two request
            // lines ask for 3 and 5.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,provider,sort,costprice,price) values('TW71','要货甲','TW7P1','01',2,3),('TW72','要货乙','TW7P2','01',4,5); insert into cur_stock(corpid,organ,depart,code,amount,sum_cost) values('100001','0001','000101','TW71',7,14);
                insert into sendapply_info(id,organ,depart,code,busdate,bill_type,amount,state) values('TW7A1','0001','000101','TW71',curdate(),'商品要货申请单',3,1),('TW7A1','0001','000101','TW72',curdate(),'商品要货申请单',5,1);"), Program.zg.ErrorMessage);
            // The processing window's MdiParent is set to this frame, so the bills it generates
            // open as tabs of frame.browserContainer1.
            w_main_chrome frame = new w_main_chrome();
            Form lw_host = new Form { IsMdiContainer = true }; // shows the sheets the frame opens, as other tests do
            lw_host.Show();
            w_sendapply_process w = Open<w_sendapply_process>("APP_150110");
            w.MdiParent = frame;
            // Ids of bills of one type that hold TW7 lines, in id order and split on line breaks;
            // empty lines are dropped, so no bill gives an empty list.
            List<string> Bills(string as_type) => Program.zg.GetSQLResult("select distinct f.id from billdata_fath f join billdata_chi c on c.id=f.id where c.code like 'TW7%' and f.bill_type='" + as_type + "' order by f.id").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            void Make()
            {
                // Only organ 0001 is ticked before the refresh reads the requests.
                Type(w.dw_1, w.dw_1.FindRow("organ='0001'", 1, w.dw_1.RowCount), "ifchoosed", "1");
                Press(w, "刷新数据");
                // The filter hides requests of other goods, so exactly the two TW7 lines remain
                // before the bills are generated.
                w.dw_report.SetFilter("code like 'TW7%'");
                w.dw_report.Filter();
                Assert.Equal(2, w.dw_report.RowCount);
                Press(w, "生成票据");
            }
            // 订货处理: an order of each supplier with its own line, the orders listed in the order sheet
            Make();
            List<string> orders = Bills("商品订货单");
            // One order is made for each of the two providers, and each order's id starts with the
            // 01CD prefix.
            Assert.Equal(2, orders.Count);
            Assert.All(orders, id => Assert.StartsWith("01CD", id));
            // The ordered amounts equal the requested 3 and 5.
            Assert.Equal("TW71:3.000,TW72:5.000", Get("select group_concat(concat(code,':',amount) order by code) from billdata_chi where id in ('" + string.Join("','", orders) + "')"));
            // Single requires exactly one order sheet among the frame's tabs.
            w_bill_order order = frame.browserContainer1.TabForms.OfType<w_bill_order>().Single();
            order.MdiParent = lw_host;
            order.Show();
            // The order sheet lists both generated orders; its ids are sorted before being
            // compared.
            Assert.Equal(orders, Enumerable.Range(1, order.dw_1.RowCount).Select(i => order.dw_1.GetItemString(i, "id")).OrderBy(id => id));
            // 配送处理: the requests again, into a delivery of the sending department, listed in the delivery sheet
            Program.zg.ExecuteSQL("delete from billdata_acc where code like 'TW7%'");
            w.panel1.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<RadioButton>()).First(r => r.Text == "配送处理").Checked = true;
            Make();
            List<string> sends = Bills("商品配送单");
            // Both lines go into one delivery of the sending department rather than one bill per
            // provider.
            Assert.Single(sends);
            Assert.StartsWith("01PS", sends[0]);
            Assert.Equal("7.000", Get("select stock_amou from billdata_chi where id='" + sends[0] + "' and code='TW71'")); // the sending department's stock
            w_bill_send send = frame.browserContainer1.TabForms.OfType<w_bill_send>().Single();
            send.MdiParent = lw_host;
            send.Show();
            Assert.Equal(sends[0], send.dw_1.GetItemString(1, "id"));
            // The delivery sheet shows the delivery's two lines.
            Assert.Equal(2, send.dw_2.RowCount);
            frame.Dispose();
            lw_host.Dispose();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void ReplenishmentWindowsKeepToTheDepartmentAndSuggestTheDaysOfSales()
        {
            const string clean = "delete from commodity where code='TW81'; delete from sell_data where code='TW81';";
            // TW81 sold 14 in TW8D and 3 in TW8E today; the query below asks only for TW8D.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,nature,conversion) values('TW81','补货测试品','单品',1);
                insert into sell_data(organ,depart,busdate,code,amount) values('0001','TW8D',curdate(),'TW81',14),('0001','TW8E',curdate(),'TW81',3);"), Program.zg.ErrorMessage);
            w_stock_quick_set quick = Open<w_stock_quick_set>("APP_150115");
            Assert.True(QueryInDialog(quick, new xdic("busdate1", DateTime.Today, "busdate2", DateTime.Today, "depart", "TW8D")));
            // Every TW81 row shown must belong to TW8D, so TW8E's sale must not appear.
            Assert.Equal("TW8D", string.Join(",", Enumerable.Range(1, quick.dw_report.RowCount).Where(i => quick.dw_report.GetItemString(i, "code") == "TW81").Select(i => quick.dw_report.GetItemString(i, "depart"))));
            quick.Close();
            // 订货建议: seven days of the day's sales of the department
            w_repo_orderapply w = Open<w_repo_orderapply>("APP_150116");
            Assert.True(QueryInDialog(w, new xdic("busdate1", DateTime.Today, "busdate2", DateTime.Today, "depart", "TW8D")));
            w.GbFS.Controls.OfType<RadioButton>().First(r => r.Text == "天销量补货").Checked = true;
            Press(w, "生成数量");
            // One day of sales in TW8D is 14, and seven days of it is 14 × 7 = 98. If TW8E's sale
            // were mixed in, the result would be 17 × 7 = 119.
            Assert.Equal(98m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("code='TW81'", 1, w.dw_report.RowCount), "amou_order"));
            w.Close();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void GoodsReportsReadTheSalesOfTheDaysOfTheirQueryWindow()
        {
            const string clean = "delete from commodity where code='TW91'; delete from sell_data where code='TW91';";
            // Sales of 2 and of 5 fall on different days, the second outside the queried span.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,style) values('TW91','试销测试品',1);
                insert into sell_data(organ,depart,busdate,code,amount,sellmoney) values('0001','000101','2026-03-01','TW91',2,10),('0001','000101','2026-03-05','TW91',5,25);"), Program.zg.ErrorMessage);
            // The queried span is the first two days, so only the sale of 2 may be counted.
            xdic days = new xdic("busdate1", new DateTime(2026, 3, 1), "busdate2", new DateTime(2026, 3, 2));
            // 新品试销分析
            w_repo_commodity_sxsp sx = Open<w_repo_commodity_sxsp>("APP_021414");
            Assert.True(QueryInDialog(sx, days));
            Assert.Equal(2m, sx.dw_report.GetItemDecimal(sx.dw_report.FindRow("code='TW91'", 1, sx.dw_report.RowCount), "amount"));
            sx.Close();
            // 常备商品
            w_repo_cbsp cb = Open<w_repo_cbsp>("APP_021513");
            Assert.True(QueryInDialog(cb, days));
            Assert.Equal(2m, cb.dw_report.GetItemDecimal(cb.dw_report.FindRow("code='TW91'", 1, cb.dw_report.RowCount), "sell_amount"));
            cb.Close();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void HourlySalesComparisonCountsTheTicketsOfEachHour()
        {
            const string clean = "delete from commodity where code='TWA1'; delete from sell_waste_all where posid='TWA';";
            // Receipts 1 and 2 fall in the nine o'clock hour with amounts 1 and 2, and receipt 3
            // falls in the ten o'clock hour.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name) values('TWA1','时段测试品');
                insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values('2026-03-03 09:10:00','TWA','1','1','单品销售','000101','TWA1',1,5),
                  ('2026-03-03 09:40:00','TWA','1','2','单品销售','000101','TWA1',2,10),('2026-03-03 10:05:00','TWA','1','3','单品销售','000101','TWA1',1,5);"), Program.zg.ErrorMessage);
            w_repo_sddb w = Open<w_repo_sddb>("APP_021423");
            Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2026, 3, 3), "enddate", new DateTime(2026, 3, 3))));
            w.panel1.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<RadioButton>()).First(r => r.Text == "客单数").Checked = true;
            Assert.Equal(1, w.dw_report.RowCount);
            // With 客单数 chosen, the cells hold ticket counts: 2 tickets at nine (not the amount 3)
            // and 1 at ten.
            Assert.Equal("2|1", w.dw_report.GetItemDecimal(1, "h09").ToString("0") + "|" + w.dw_report.GetItemDecimal(1, "h10").ToString("0"));
            w.Close();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void QuickMenuButtonsRunTheirCommands()
        {
            const string clean = "delete from sell_waste_day where posid='TWB'; delete from receive_repo where code='TWB1';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into sell_waste_day(selldate,posid,receid,receipt,type,payment,depart,sum_sell) values('2026-03-03 09:00:00','TWB','TWB1','1','付款','现金','000101',20);"), Program.zg.ErrorMessage);
            // Console output is captured, so the message the backup window writes can be checked;
            // finally puts the old writer back.
            System.IO.TextWriter lw_out = Console.Out;
            System.IO.StringWriter lw_log = new System.IO.StringWriter();
            Console.SetOut(lw_log);
            try
            {
                WithOptions("[0001]\r\nServer=127.0.0.1\r\n", () =>
                {
                    w_backup_log backup = Open<w_backup_log>("APP_190213");
                    Press(backup, "创建异机备份");
                    backup.Close();
                });
                Assert.Contains("异机备份不能在服务器上执行!", lw_log.ToString());
                // 收银员对帐表 and 收银员缴款表 make the statement of the days queried again (the end day as the culture writes it)
                foreach (string ls_module in new[] { "APP_100211", "APP_100213" })
                {
                    // The statement rows are deleted before each window runs, so the check sees
                    // only what that window's button wrote.
                    Program.zg.ExecuteSQL("delete from receive_repo where code='TWB1'");
                    w_basic_zgreport w = Open<w_basic_zgreport>(ls_module);
                    w.ue_query(new xdic("organ", "0001", "startdate", new DateTime(2026, 3, 3), "enddate", new DateTime(2026, 3, 3)), null, true);
                    Press(w, "刷新收银员对帐表");
                    // The single cash payment of 20 seeded for cashier TWB1 makes up the day's
                    // cash.
                    Assert.Equal("20.00", Get("select sum_cash from receive_repo where code='TWB1' and busdate='2026-03-03'"));
                    w.Close();
                }
                // 付款记录单 opens its account list
                bool lb_shown = false;
                w_bill_pay_record pay = Open<w_bill_pay_record>("APP_180191");
                // The flag shows that the button opened the dialog; the dialog is then cancelled.
                WithDialog<w_basic_edition>(d => { lb_shown = true; d.DialogResult = DialogResult.Cancel; }, () => Press(pay, "付款帐户管理"));
                Assert.True(lb_shown);
                pay.Close();
            }
            finally
            {
                Console.SetOut(lw_out);
                Program.zg.ExecuteSQLTransaction(clean);
            }
        }

        [Fact]
        public void PaymentWithoutSettlementIsVerifiedOnlyWhenItsOptionAllowsIt()
        {
            // Deleting the option before the test starts means the first verification runs without
            // it.
            const string option = "delete from window_config where `window`='w_bill_pay_record' and code='PrePay';";
            Assert.True(Program.zg.ExecuteSQLTransaction(option + "delete from provider where code='TWCP'; insert into provider(code,corpid,name,jyfs) values('TWCP','100001','预付测试','经销');"), Program.zg.ErrorMessage);
            w_bill_pay_record w = Open<w_bill_pay_record>("APP_180191");
            Assert.True(w.ue_addtive());
            int li_row = w.dw_1.il_CurrentRow;
            string ls_id = w.dw_1.GetItemString(li_row, "id");
            Type(w.dw_1, li_row, "provider", "TWCP");
            Type(w.dw_1, li_row, "sum_paid", "50");
            try
            {
                // With no PrePay option, a payment that has no settlement bill is refused.
                Assert.False(w.ue_verify());
                Assert.True(Program.zg.ExecuteSQLTransaction("insert into window_config(corpid,`window`,code,title,message) values('100001','w_bill_pay_record','PrePay','允许无结算单付款','YES');"), Program.zg.ErrorMessage);
                Program.appconfig.Remove("window_config"); // the options as read again
                Assert.True(w.ue_verify());
                // The verified payment keeps its provider and the 50 paid.
                Assert.Equal("TWCP|50.00", Get("select concat(provider,'|',sum_paid) from pay_record where id='" + ls_id + "' and verifier<>''"));
            }
            finally
            {
                w.Close();
                Program.zg.ExecuteSQLTransaction(option + "delete from provider where code='TWCP'; delete from pay_record where id='" + ls_id + "';");
                // The cached options are dropped again, so later tests read them without PrePay.
                Program.appconfig.Remove("window_config");
            }
        }

        [Fact]
        public void DataParameterNotTakenByTheVendorHostIsNotSaved()
        {
            // Removed first, so the count checked at the end reflects only this save.
            Program.zg.ExecuteSQL("delete from system_config where code='DataSplit'");
            System.IO.TextWriter lw_out = Console.Out;
            System.IO.StringWriter lw_log = new System.IO.StringWriter();
            // The options point VendorHost at Host() for the length of the window's work.
            WithOptions("[ServerInfo]\r\nVendorHost=" + Host() + "\r\n", () =>
            {
                w_maxmis_config w = Open<w_maxmis_config>("APP_190212");
                Type(w.dw_report, 1, "message", "2026-01-01");
                // The console is captured only around the save, so the log holds nothing but the
                // save's own output.
                Console.SetOut(lw_log);
                try { Assert.False(w.ue_save()); }
                finally { Console.SetOut(lw_out); }
                w.Close();
            });
            Assert.Contains("保存失败:", lw_log.ToString());
            // A save that fails leaves no DataSplit row behind.
            Assert.Equal("0", Get("select count(*) from system_config where code='DataSplit'"));
        }
    }
}
