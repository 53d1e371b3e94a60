// Operators, rights and system settings behind the licence check.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// Tests in this xUnit collection do not run in parallel with each other. That matters because
    /// they change shared static state on Program: the signed-in user, the settings object and the
    /// database rows they insert and delete.
    /// </summary>
    [Collection("Program")]
    public class SystemTests : IClassFixture<StartPathFixture>
    {
        /// <summary>
        /// Operator code supplied by the fixture. It is used as the operator in the SQL filters and
        /// as the login name when a test signs in as that operator.
        /// </summary>
        readonly string user;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test reads the code again from the
        /// one shared fixture.
        /// </summary>
        public SystemTests(StartPathFixture f) => user = f.Code;

        /// <summary>
        /// Builds the operator-rights window for one operator with a single tab, the department
        /// rights (code BM, type 部门), and loads its trees. TopLevel must be false before the form
        /// is added to the sheet's Controls, because WinForms refuses a top-level form as a child
        /// control. The caller then drives the returned window with Move and saves through
        /// GenarateUpdateSQL.
        /// </summary>
        static w_basic_operator_pur Rights(string as_operator)
        {
            var w = new w_basic_operator_pur { as_operator = as_operator, TopLevel = false, dicMain = new List<g.xdic> { new g.xdic("code", "BM", "name", "部门权限", "type", "部门") } };
            new wpfc_w_sheet().Controls.Add(w);
            w.LoadOperatorPurInfo();
            return w;
        }

        /// <summary>
        /// Selects the first child of the first root node, that is the first department under the
        /// first store, and fires the private button handler named by as_button through reflection
        /// with a null sender. The tree needs at least one root with one child, or the indexer
        /// throws. A misspelt handler name makes GetMethod return null, and the Invoke then fails.
        /// </summary>
        static void Move(w_basic_operator_pur w, TreeView from, string as_button)
        {
            from.SelectedNode = from.Nodes[0].Nodes[0];
            typeof(w_basic_operator_pur).GetMethod(as_button, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void OperatorDepartRightsAreSavedAndReadBack()
        {
            // At the start nothing stands on the left tree, which means the operator has no
            // department taken away.
            w_basic_operator_pur w = Rights(user);
            Assert.Empty(w.TreeLeft.Nodes);
            // Moving the department from the right tree to the left takes it away. The window must
            // flag the change so that the update SQL is not empty.
            Move(w, w.TreeRight, "butRemove_Click");
            Assert.True(w.IbChanged);
            // ErrorMessage is passed as the failure text, so a failed transaction shows the
            // database error instead of a bare false.
            Assert.True(Program.zg.ExecuteSQLTransaction(w.GenarateUpdateSQL()), Program.zg.ErrorMessage);
            // Taking a department away is stored as a 禁用 row for its department code, not as a
            // deleted row.
            Assert.Equal("禁用", Get($"select state from operator_pur where operator='{user}' and type='部门' and subapp_id='000101'"));

            // Read back: the department stands on the left, under its store; giving it back clears the row.
            w = Rights(user);
            // Single fails if the left tree holds more than one store, so this also checks that
            // the rows are grouped under one store node.
            Assert.Equal("[0001]总店", w.TreeLeft.Nodes.Cast<TreeNode>().Single().Text);
            Assert.Equal("[000101]食品部", w.TreeLeft.Nodes[0].Nodes[0].Text);
            Move(w, w.TreeLeft, "butAdd_Click");
            Assert.Empty(w.TreeLeft.Nodes);
            Assert.True(Program.zg.ExecuteSQLTransaction(w.GenarateUpdateSQL()));
            // Giving the department back is expected to remove the row, not to set it to another
            // state. The lookup then yields an empty string.
            Assert.Equal(string.Empty, Get($"select state from operator_pur where operator='{user}' and type='部门'"));
        }

        [Fact]
        public void OperatorDepartMovesAreSavedAfterSwitchingToTheFunctionRights()
        {
            // This is a second tab, function rights. It is added to dicMain only after Rights has
            // loaded, so the window starts on the department tab.
            g.xdic ldic_func = new g.xdic("code", "GN", "name", "功能权限", "type", "功能");
            // Uses a fixed operator code instead of the fixture's user, and the finally block
            // removes all its rows whatever the outcome.
            w_basic_operator_pur w = Rights("U8OP1");
            (w.dicMain as List<g.xdic>).Add(ldic_func);
            // The department move happens before the tab switch. The assertion checks that
            // switching tabs through Label_Click does not drop the pending move from the SQL that
            // is saved afterwards.
            try
            {
                Move(w, w.TreeRight, "butRemove_Click");
                // Label_Click receives the dictionary entry of the tab as its sender, which is how
                // the tab to switch to is passed.
                typeof(w_basic_operator_pur).GetMethod("Label_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { ldic_func, EventArgs.Empty });
                Assert.True(Program.zg.ExecuteSQLTransaction(w.GenarateUpdateSQL()), Program.zg.ErrorMessage);
                Assert.Equal("禁用", Get("select state from operator_pur where operator='U8OP1' and type='部门' and subapp_id='000101'"));
            }
            finally { Program.zg.ExecuteSQLTransaction("delete from operator_pur where operator='U8OP1'"); }
        }
    
        /// <summary>
        /// One batch that removes every row the U7 tests create across personnel, branch rights,
        /// cashier grades and group rights. It runs before each insert and in each finally block,
        /// so a run that stopped halfway leaves nothing behind for the next one.
        /// </summary>
        const string U7Clean = "delete from personnel where code in ('U701','U702','OPU701'); delete from operator_pur_fd where operator like 'U7%'; delete from receiver_pur where code in ('U701','OPU701'); delete from operator_pur where operator='OPU701';";

        /// <summary>Two operators as 操作员组 makes them: U701 of store 0002, U702 of 0001.</summary>
        static void U7Operators() => Assert.True(Program.zg.ExecuteSQLTransaction(U7Clean + "insert into personnel(corpid,code,name,organ,type,state) values('100001','U701','分店员甲','0002','用户','正常'),('100001','U702','总店员乙','0001','用户','正常');"), Program.zg.ErrorMessage);

        /// <summary>
        /// Clicks the name cell of the operator's row in the list, which makes the window load that
        /// operator's rights into purinfo.
        /// </summary>
        static void ClickOperator(w_operator_fd w, string as_code) => ClickCell(w.dw_1, w.dw_1.FindRow($"code='{as_code}'", 1, w.dw_1.RowCount), "name");

        /// <summary>
        /// Finds the row of one right in the loaded rights list by its subapp_id.
        /// </summary>
        static int PurRow(w_operator_fd w, string as_id) => w.purinfo.dw_pur.FindRow($"subapp_id='{as_id}'", 1, w.purinfo.dw_pur.RowCount);

        /// <summary>
        /// Flattens the matching U7 branch-right rows into one string,
        /// operator:organ:type:subapp_id:state, joined by | and sorted by operator and then
        /// subapp_id. A single equality then checks every saved row and that no other row exists.
        /// The as_where text is appended after "and" as it is.
        /// </summary>
        static string BranchRights(string as_where) => Get("select group_concat(concat(operator,':',organ,':',type,':',subapp_id,':',state) order by operator,subapp_id separator '|') from operator_pur_fd where operator like 'U7%' and " + as_where);

        [Fact]
        public void BranchRightsShowTheClickedOperatorsAndSaveTheirTicks()
        {
            // Sets up U701, an operator of store 0002, and U702, an operator of store 0001.
            U7Operators();
            try
            {
                using (w_operator_fd w = Open<w_operator_fd>("APP_190104"))
                {
                    // U701 gets APP_190101 ticked. Clicking U702 afterwards must show U702's own
                    // rights, still 禁用 for that right, so the tick is not carried across
                    // operators.
                    ClickOperator(w, "U701");
                    Type(w.purinfo.dw_pur, PurRow(w, "APP_190101"), "state", "正常");
                    ClickOperator(w, "U702");
                    Assert.Equal("禁用", w.purinfo.dw_pur.GetItemString(PurRow(w, "APP_190101"), "state"));
                    Type(w.purinfo.dw_pur, PurRow(w, "APP_190102"), "state", "正常");
                    // Back on U701, the unsaved tick is still there. The window keeps each
                    // operator's edits until the single save writes both.
                    ClickOperator(w, "U701");
                    Assert.Equal("正常", w.purinfo.dw_pur.GetItemString(PurRow(w, "APP_190101"), "state"));
                    Assert.True(w.ue_save(), Program.zg.ErrorMessage);
                }
                // Each saved row carries the operator's own store: 0002 for U701 and 0001 for
                // U702.
                Assert.Equal("U701:0002:权限:APP_190101:正常|U702:0001:权限:APP_190102:正常", BranchRights("state='正常'"));
            }
            finally { Program.zg.ExecuteSQLTransaction(U7Clean); }
        }

        [Fact]
        public void BranchFunctionRightsListTheStoresDepartmentsAndSaveTheOnesTakenAway()
        {
            U7Operators();
            try
            {
                using (w_operator_fd_func w = Open<w_operator_fd_func>("APP_190105"))
                {
                    ClickOperator(w, "U701");
                    // For U701 the list holds only one department, 000201 of store 0002, given by
                    // default as 正常. The departments of other stores do not appear.
                    Assert.Equal("部门:000201:正常", string.Join("|", w.purinfo.dw_pur.ExportJson(1, w.purinfo.dw_pur.RowCount).Select(r => r.GetString("app_code") + ":" + r.GetString("subapp_id") + ":" + r.GetString("state"))));
                    Type(w.purinfo.dw_pur, PurRow(w, "000201"), "state", "禁用");
                    Assert.True(w.ue_save(), Program.zg.ErrorMessage);
                }
                // Only the department that was taken away is saved, as 禁用, under U701's store. The
                // condition 1=1 selects every U7 row.
                Assert.Equal("U701:0002:部门:000201:禁用", BranchRights("1=1"));
                // A fresh window reads the saved state back, so the 禁用 comes from the database and
                // not from the earlier window.
                using (w_operator_fd_func w = Open<w_operator_fd_func>("APP_190105"))
                {
                    ClickOperator(w, "U701");
                    Assert.Equal("禁用", w.purinfo.dw_pur.GetItemString(PurRow(w, "000201"), "state"));
                }
            }
            finally { Program.zg.ExecuteSQLTransaction(U7Clean); }
        }

        [Fact]
        public void BranchRightsAreInheritedAndCopiedBetweenTheOperatorsOfTheStores()
        {
            U7Operators();
            // the chooser lists the other operators with their stores: the other U7 operator's ticked; the question: yes
            Action<Form> answer = d =>
            {
                // The chooser dialog gets the first U7 operator ticked and is accepted. Any dialog
                // titled 提示 gets Yes, and other dialogs are left alone.
                if (d is w_basic_choose c)
                {
                    Type(c.dw_1, c.dw_1.FindRow("code like 'U7%'", 1, c.dw_1.RowCount), "ifchoosed", "1");
                    c.DialogResult = DialogResult.OK;
                }
                else if (d.Text == "提示") d.DialogResult = DialogResult.Yes;
            };
            try
            {
                using (w_operator_fd_pur w = Open<w_operator_fd_pur>("APP_190106"))
                {
                    // U702 is given APP_190107 and saved first, so there is a stored right to
                    // inherit from.
                    ClickOperator(w, "U702");
                    Type(w.purinfo.dw_pur, PurRow(w, "APP_190107"), "state", "正常");
                    Assert.True(w.ue_save(), Program.zg.ErrorMessage);
                    ClickOperator(w, "U701");
                    // Inheriting on U701 must refresh the shown list and also save the right under
                    // U701's store 0002, as the BranchRights check shows.
                    WithDialog(answer, () => Press(w, "继承权限"));
                    Assert.Equal("正常", w.purinfo.dw_pur.GetItemString(PurRow(w, "APP_190107"), "state"));
                    Assert.Equal("U701:0002:权限:APP_190107:正常|U702:0001:权限:APP_190107:正常", BranchRights("state='正常'"));

                    // U702 then gains APP_190108. The right-menu 权限复制 copies rights between the
                    // operators chosen in the same dialog handler, and the database check shows
                    // U701 receiving it in store 0002.
                    ClickOperator(w, "U702");
                    Type(w.purinfo.dw_pur, PurRow(w, "APP_190108"), "state", "正常");
                    Assert.True(w.ue_save(), Program.zg.ErrorMessage);
                    WithDialog(answer, () => w.dw_1.RightMenuStrip().Items.Cast<ToolStripItem>().Single(i => i.Text == "权限复制").PerformClick());
                }
                Assert.Equal("正常", Get("select state from operator_pur_fd where operator='U701' and organ='0002' and subapp_id='APP_190108'"));
            }
            finally { Program.zg.ExecuteSQLTransaction(U7Clean); }
        }

        [Fact]
        public void MobileGroupTakesItsMembersAndGivesThemItsCashierRights()
        {
            // Only fills in the settings object when none exists, so a value set by an earlier
            // test stays in place.
            Program.appconfig = Program.appconfig ?? new g.xdic();
            U7Operators();
            try
            {
                using (w_mobile_group w = Open<w_mobile_group>("APP_190113"))
                {
                    // Adds a new group row and fills in its code and name. The save has to succeed
                    // before the group can be clicked and given members.
                    Assert.True(w.ue_addtive());
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "code", "OPU701");
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "name", "测试收款组");
                    Assert.True(w.ue_save(), Program.zg.ErrorMessage);
                    ClickCell(w.dw_1, w.dw_1.FindRow("code='OPU701'", 1, w.dw_1.RowCount), "name");
                    // The member chooser gets U701 ticked and is accepted. The save after it
                    // stores the group code in the member's pur_group column.
                    WithDialog<w_basic_choose>(c =>
                    {
                        Type(c.dw_1, c.dw_1.FindRow("code='U701'", 1, c.dw_1.RowCount), "ifchoosed", "1");
                        c.DialogResult = DialogResult.OK;
                    }, () => w.dw_1.RightMenuStrip().Items.Cast<ToolStripItem>().Single(i => i.Text == "组成员设置").PerformClick());
                    Assert.True(w.ue_save(), Program.zg.ErrorMessage);
                    Assert.Equal("OPU701", Get("select pur_group from personnel where code='U701'"));
                    // The group has cashier grades F01,F02 and U701 has F09. The override command
                    // is expected to replace U701's grades with the group's, not merge them.
                    Assert.True(Program.zg.ExecuteSQLTransaction("insert into receiver_pur(corpid,code,pur_grade) values('100001','OPU701','F01,F02'),('100001','U701','F09');"));
                    // The menu item is built only to carry the command text to RightMenuClicked.
                    w.RightMenuClicked(new ToolStripMenuItem("组权限覆盖操作员权限"), EventArgs.Empty); // the toolbar's command
                }
                Assert.Equal("F01,F02", Get("select pur_grade from receiver_pur where code='U701'"));
            }
            finally { Program.zg.ExecuteSQLTransaction(U7Clean); }
        }

        [Fact]
        public void DayGraphDrawsTheSalesOfEachHourAgainstTheOtherDay()
        {
            // The query day has three tickets in the day table: 30 and 10 in hour 9 and 8 in hour
            // 10. The other day has one ticket of 25 in hour 9, stored in the all table, so the
            // window must read both tables.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from sell_waste_day where posid='TG01'; delete from sell_waste_all where posid='TG01'; delete from commodity where code='TG1';
                insert into commodity(code,name) values('TG1','图表测试品');
                insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,sum_sell) values
                  ('2026-05-06 09:10:00','TG01','1','1','单品销售','000101','TG1',30),('2026-05-06 09:40:00','TG01','1','2','单品销售','000101','TG1',10),('2026-05-06 10:05:00','TG01','1','3','单品销售','000101','TG1',8);
                insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,sum_sell) values('2026-05-05 09:30:00','TG01','1','9','单品销售','000101','TG1',25);"), Program.zg.ErrorMessage);
            using (w_graph_line_day w = new w_graph_line_day())
            {
                w.Show();
                // The start date is the day drawn in the first series and the end date the day it
                // is compared with, even though the end date falls before the start date.
                Assert.True(w.ue_query(new g.xdic("startdate", "2026-05-06", "enddate", "2026-05-05")));
                Chart chart = w.panel1.Controls.OfType<Chart>().Single();
                // Hour 9 is drawn at 10 (9-10 o'clock): two tickets of 40 against one of 25 the day before.
                Assert.Equal(new[] { 2.0, 1.0 }, chart.Series[0].Points.Select(p => p.YValues[0]).ToArray());
                // The other day has no ticket in hour 10, so that hour is 0, not a missing point.
                Assert.Equal(new[] { 1.0, 0.0 }, chart.Series[1].Points.Select(p => p.YValues[0]).ToArray());
                // Switching the radio to 销售额 redraws the same hours with sums instead of ticket
                // counts: 30+10=40 and 8.
                w.radio_CheckedChanged("销售额", EventArgs.Empty);
                Assert.Equal(new[] { 40.0, 8.0 }, chart.Series[0].Points.Select(p => p.YValues[0]).ToArray());
                // The series name carries the day total, 40+8=48.
                Assert.StartsWith("销售日期:2026-05-06,销售合计:48", chart.Series[0].Name);
                chart.Size = new System.Drawing.Size(400, 300);
                using (var bmp = new System.Drawing.Bitmap(400, 300))
                {
                    chart.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, 400, 300));
                    // Draws the chart and checks that the vertical line through the middle holds
                    // at least one non-white pixel, so the series are actually rendered and not
                    // only filled in.
                    Assert.Contains(Enumerable.Range(0, 300).Select(y => bmp.GetPixel(200, y).ToArgb()), c => c != System.Drawing.Color.White.ToArgb());
                }
            }
            Program.zg.ExecuteSQLTransaction("delete from sell_waste_day where posid='TG01'; delete from sell_waste_all where posid='TG01'; delete from commodity where code='TG1';");
        }
    
        [Fact]
        public void TicketHourGraphDrawsTheAverageTicketOfEachHourFromItsDataSource()
        {
            const string clean = "delete from sell_waste_day where posid='TK01'; delete from commodity where code='TK1';";
            // On the query day, hour 9 has two tickets (30 and 10) and hour 10 has one (8). The
            // next day has a single ticket of 12 in hour 11.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name) values('TK1','客单测试品');
                insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,sum_sell) values
                  ('2026-03-17 09:10:00','TK01','1','1','单品销售','000101','TK1',30),('2026-03-17 09:40:00','TK01','1','2','单品销售','000101','TK1',10),('2026-03-17 10:05:00','TK01','1','3','单品销售','000101','TK1',8),
                  ('2026-03-18 11:20:00','TK01','1','4','单品销售','000101','TK1',12);"), Program.zg.ErrorMessage);
            using (w_graph_line_kdsd w = Open<w_graph_line_kdsd>("APP_190304"))
            {
                Assert.True(w.ue_query(new g.xdic("startdate", "2026-03-17", "enddate", "2026-03-17")));
                // the 客单价 chart is bound when it draws, from the table the query refilled
                w.chart2.Size = new System.Drawing.Size(400, 300);
                // The chart is drawn before its points are read because, as the comment above
                // says, it is bound only while drawing.
                using (var bmp = new System.Drawing.Bitmap(400, 300))
                    w.chart2.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, 400, 300));
                // Average ticket for each hour: (30+10)/2=20 for hour 9 and 8/1=8 for hour 10.
                Assert.Equal(new[] { 20.0, 8.0 }, w.chart2.Series[0].Points.Select(p => p.YValues[0]).ToArray());
                // a second query shows its own day, as the 客单数 chart does
                Assert.True(w.ue_query(new g.xdic("startdate", "2026-03-18", "enddate", "2026-03-18")));
                using (var bmp = new System.Drawing.Bitmap(400, 300))
                    w.chart2.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, 400, 300));
                // After the second query the chart holds only that day's single hour, 12, so
                // points from the first query must not remain.
                Assert.Equal(new[] { 12.0 }, w.chart2.Series[0].Points.Select(p => p.YValues[0]).ToArray());
            }
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void OperatorPurSavesAWindowRightThatTheUsersMenuThenOpens()
        {
            // Signs in as admin, since only that login edits the rights of other operators here.
            LogIn("admin", "8888");
            using (w_operator_pur w = new w_operator_pur())
            {
                w.Show();
                // Calls the row-focus handler directly with the user's row, which loads that
                // operator's rights into purinfo.
                w.dw_1_RowFocusChanged(w.dw_1, new Sybase.DataWindow.RowFocusChangedEventArgs(w.dw_1.FindRow($"code='{user}'", 1, w.dw_1.RowCount)));
                int li_row = w.purinfo.dw_pur.FindRow("subapp_id='APP_190101'", 1, w.purinfo.dw_pur.RowCount);
                Assert.Equal("禁用", w.purinfo.dw_pur.GetItemString(li_row, "state"));
                Type(w.purinfo.dw_pur, li_row, "state", "正常");
                Assert.True(w.ue_save(), Program.zg.ErrorMessage);
            }
            // A second window loads the rights of the same operator and store from the database,
            // so the 正常 checks the stored row and not the edited buffer.
            using (w_operator_pur w = new w_operator_pur())
            {
                w.Show();
                w.purinfo.LoadOperatorPur(user, "0001");
                Assert.Equal("正常", w.purinfo.dw_pur.GetItemString(w.purinfo.dw_pur.FindRow("subapp_id='APP_190101'", 1, w.purinfo.dw_pur.RowCount), "state"));
            }
            // Signing in as the operator and rebuilding the menu shows that the saved right
            // reaches the menu. The row APP_190101 opens w_operator_pur, and its parent APP_19 is
            // also enabled.
            LogIn(user, "1234");
            Program.GetWebAppMenu();
            Assert.Equal("w_operator_pur", Program.mList.Single(row => row.GetString("id") == "APP_190101" && row.GetString("state") == "正常").GetString("window"));
            Assert.Contains(Program.mList, row => row.GetString("id") == "APP_19" && row.GetString("state") == "正常");
        }
    
        [Fact]
        public void SmartPurUploadsTheCloudRightsToTheVendorApiOfTheSettings()
        {
            // Adds one cloud right for the user, so the upload has at least one row for this
            // operator.
            Assert.True(Program.zg.ExecuteSQLTransaction($"insert into operator_pur(appname,type,corpid,organ,operator,subapp_id,sub_name,state) values('Pangolin','权限','100001','0001','{user}','P01','销售日报','正常');"));
            // The stub listens at the API host from the settings and records each post, so the
            // upload is checked without a real service.
            using (var server = new VendorApiStub.VendorApiServer(Jalmevik.ServerInfo.ApiHost + "/"))
            using (w_smart_pur w = new w_smart_pur())
            {
                w.Show();
                w.RightMenuClicked(new ToolStripMenuItem("上传到云端"), EventArgs.Empty);
                // Single fails unless the menu command posted SaveOperatorPur exactly once.
                var post = server.Posts("SaveOperatorPur").Single();
                Assert.Equal("Pangolin", post["appname"]);
                // The posted operator_pur is read as an array of dictionaries, and one row must
                // belong to the user.
                Assert.Contains((object[])post["operator_pur"], row => (string)((Dictionary<string, object>)row)["operator"] == user);
            }
        }
    
        [Fact]
        public void OperatorLogShowsWhatOneOperatorDidInTheDays()
        {
            Program.appconfig = Program.appconfig ?? new g.xdic();
            // Four log rows: three for the user, one of them after the first range's end, and one
            // for admin inside that range.
            Assert.True(Program.zg.ExecuteSQLTransaction($@"insert into operator_log(corpid,oprtime,oprcode,oprname,oprinfo) values
                ('100001','2026-04-02 10:00:00','{user}','收银员甲','删除单据 01XS1'),('100001','2026-04-03 11:00:00','{user}','收银员甲','修改售价 T1'),
                ('100001','2026-04-09 11:00:00','{user}','收银员甲','修改售价 T2'),('100001','2026-04-03 12:00:00','admin','管理员','修改售价 T3');"));
            using (w_operator_log w = new w_operator_log())
            {
                w.Show();
                // Filtering by operator and the first date range returns only the user's two rows,
                // in time order. The later row and admin's row are left out.
                Assert.True(w.ue_query(new g.xdic("startdate", new DateTime(2026, 4, 1), "enddate", new DateTime(2026, 4, 5), "operator", user), null, true));
                Assert.Equal(new[] { "删除单据 01XS1", "修改售价 T1" }, w.dw_report.ExportJson(1, w.dw_report.RowCount).Select(r => r.GetString("oprinfo")));
                // With the wider range and the text filter 售价, the result is the user's two price
                // edits. Admin's matching row is still excluded by operator, and the deletion does
                // not match the text.
                Assert.True(w.ue_query(new g.xdic("startdate", new DateTime(2026, 4, 1), "enddate", new DateTime(2026, 4, 10), "operator", user, "oprinfo", "售价"), null, true));
                Assert.Equal(2, w.dw_report.RowCount);
            }
            Program.zg.ExecuteSQL($"delete from operator_log where oprtime between '2026-04-01' and '2026-04-10'");
        }
    
        [Fact]
        public void UpdateAsksTheUpdateHostOfTheSettingsAndFindsNoNewerPackage()
        {
            // Starts a local app server on the port of the update host. The host is expected in
            // host:port form, and without a colon Split(':')[1] throws.
            var listener = AppServer.Program.Start(new g.xdic("Port", Jalmevik.ServerInfo.UpdateHost.Split(':')[1], "DbServer", "127.0.0.1", "DbPort", "3306", "Logid", "maxmis", "LogPass", "maxmis", "Files", "files"));
            System.IO.TextWriter lw_out = Console.Out;
            System.IO.StringWriter lw_log = new System.IO.StringWriter();
            // Console output is captured because the update result is only reported there, as the
            // assertion after the finally block reads it.
            Console.SetOut(lw_log);
            try
            {
                w_update w = new w_update();
                w.DownloadData();
                Assert.True(w.IsCompleted);
            }
            finally
            {
                // The console is restored before the listener closes, so later tests write to the
                // real console even if DownloadData throws.
                Console.SetOut(lw_out);
                listener.Close();
            }
            Assert.Contains("应用程序已经是最新!", lw_log.ToString());
        }
    
        [Fact]
        public void ShareGraphDrawsAPieOfTheSortsThroughTheSalesProcedure()
        {
            const string clean = "delete from sell_waste_day where posid='TZ01'; delete from commodity where code in ('TZ1','TZ2'); delete from comm_sort where code in ('T7','T8');";
            // Item sorts T701 and T801 are expected to be grouped under the major sorts T7 and T8.
            // TZ1 sells 3+1 pieces for 9+3=12 at a cost of 2 each, and TZ2 sells 1 piece for 3 at
            // a cost of 1.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into comm_sort(code,name) values('T7','饮料类'),('T8','日用类');
                insert into commodity(code,name,sort,costprice) values('TZ1','测试汽水','T701',2),('TZ2','测试牙刷','T801',1);
                insert into sell_waste_day(selldate,posid,receipt,type,depart,code,amount,sum_sell) values
                  ('2026-05-08 09:00:00','TZ01','1','单品销售','000101','TZ1',3,9),('2026-05-08 09:00:00','TZ01','1','单品销售','000101','TZ2',1,3),('2026-05-08 10:00:00','TZ01','2','单品销售','000101','TZ1',1,3);"), Program.zg.ErrorMessage);
            using (w_graph_sell_zb w = new w_graph_sell_zb())
            {
                w.Show();
                // The query reads the day for store 0001, grouped by 大类.
                Assert.True(w.ue_query(new g.xdic("startdate", "2026-05-08", "enddate", "2026-05-08", "organ", "0001", "item", "大类")));
                Series pie = w.panel1.Controls.OfType<Chart>().Single().Series[0];
                Assert.Equal(SeriesChartType.Pie, pie.ChartType);
                Assert.Equal(new[] { "饮料类", "日用类" }, pie.Points.Select(p => p.AxisLabel).ToArray());
                // Pie values per major sort: 12 for drinks and 3 for daily goods, in that order.
                Assert.Equal(new[] { 12.0, 3.0 }, pie.Points.Select(p => p.YValues[0]).ToArray());
                Assert.Equal(2, w.mydt.Rows.Count);
                // The margin of the first row is 12 − 4×2 = 4. The table holds it as a string, so
                // it is parsed before comparing.
                Assert.Equal(4m, decimal.Parse((string)w.mydt.Rows[0]["sum_ml"]));
            }
            Program.zg.ExecuteSQLTransaction(clean);
        }
    
        /// <summary>
        /// Opens and shows the settings window. The caller owns it and disposes it with using.
        /// </summary>
        static w_maxmis_config Config()
        {
            w_maxmis_config w = new w_maxmis_config();
            w.Show();
            return w;
        }

        [Fact]
        public void SystemSettingIsUploadedSavedAndReadBack()
        {
            // Removes the setting first, so the save below has to create it and the count at the
            // end proves that exactly one row exists.
            Program.zg.ExecuteSQL("delete from system_config where code='DataSplit'");
            using (var server = new VendorApiStub.VendorApiServer(Jalmevik.ServerInfo.VendorHost + "/"))
            {
                // Signed in as the plain operator, the save is expected to fail, and nothing may
                // be uploaded.
                LogIn(user, "1234");
                using (w_maxmis_config w = Config())
                {
                    Type(w.dw_report, 1, "message", "2026-01-01");
                    Assert.False(w.ue_save());
                }
                Assert.Empty(server.Posts("UploadSystemConfig"));
                LogIn("admin", "8888");
                using (w_maxmis_config w = Config())
                {
                    // The first row of the settings list is the DataSplit setting, titled 数据参数.
                    Assert.Equal("数据参数", w.dw_report.GetItemString(1, "title"));
                    Type(w.dw_report, 1, "message", "2026-01-01");
                    Type(w.dw_report, 1, "status", "1");
                    Assert.True(w.ue_save(), Program.zg.ErrorMessage);
                }
                // The admin save uploads the setting once. The post's data is an array of rows,
                // and its first row has the code DataSplit.
                Assert.Equal("DataSplit", ((Dictionary<string, object>)((object[])server.Posts("UploadSystemConfig").Single()["data"])[0])["code"]);
            }
            // Reopened after the stub is gone, the values come back from the local table, and the
            // status reads as the number 1.
            using (w_maxmis_config w = Config())
            {
                Assert.Equal("2026-01-01", w.dw_report.GetItemString(1, "message"));
                Assert.Equal(1m, w.dw_report.GetItemDecimal(1, "status"));
            }
            Assert.Equal("1", Get("select count(*) from system_config where code='DataSplit'"));
            Program.zg.ExecuteSQL("delete from system_config where code='DataSplit'");
        }
    

        [Fact]
        public void OperatorGroupIsSavedWithItsRightsAndReadBackAndTakesOnlyOpCodes()
        {
            Program.appconfig = Program.appconfig ?? new g.xdic();
            // Removes the group and its rights first, so the window starts without the test group.
            Program.zg.ExecuteSQLTransaction("delete from personnel where code='OP9T01'; delete from operator_pur where operator='OP9T01';");
            using (w_operator_group w = new w_operator_group())
            {
                w.Show();
                int li_row = w.dw_1.InsertRow(0);
                w.dw_1.ScrollToRow(li_row);
                w.dw_1.SetColumn("code");
                // A code without the OP prefix is expected to be refused, which leaves the cell
                // empty. The ?? treats a null cell the same as an empty one.
                w.dw_1.SetText("9T01");
                Assert.Equal(string.Empty, w.dw_1.GetItemString(li_row, "code") ?? string.Empty);
                w.dw_1.SetText("OP9T01");
                Type(w.dw_1, li_row, "name", "测试组");
                // Loads the rights of the new group code before ticking, so that the tick is saved
                // with the group.
                w.purinfo.LoadOperatorPur("OP9T01", "0001");
                Type(w.purinfo.dw_pur, w.purinfo.dw_pur.FindRow("subapp_id='APP_190101'", 1, w.purinfo.dw_pur.RowCount), "state", "正常");
                Assert.True(w.ue_save(), Program.zg.ErrorMessage);
            }
            using (w_operator_group w = new w_operator_group())
            {
                w.Show();
                int li_row = w.dw_1.FindRow("code='OP9T01'", 1, w.dw_1.RowCount);
                // On reading back, the group keeps its name, and the personnel type is stored as
                // 操作组.
                Assert.Equal("测试组:操作组", w.dw_1.GetItemString(li_row, "name") + ":" + Get("select type from personnel where code='OP9T01'"));
                w.dw_1_RowFocusChanged(w.dw_1, new Sybase.DataWindow.RowFocusChangedEventArgs(li_row));
                Assert.Equal("正常", w.purinfo.dw_pur.GetItemString(w.purinfo.dw_pur.FindRow("subapp_id='APP_190101'", 1, w.purinfo.dw_pur.RowCount), "state"));
            }
            Program.zg.ExecuteSQLTransaction("delete from personnel where code='OP9T01'; delete from operator_pur where operator='OP9T01';");
        }
    

        [Fact]
        public void SalesComparisonGraphShowsEachWeekAgainstTheWeekBefore()
        {
            // Monday of the current week. DayOfWeek counts Sunday as 0, so for Sunday (0+6)%7=6
            // days are subtracted, and for Wednesday (3+6)%7=2.
            DateTime ld_week = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            const string clean = "delete from sell_waste_day where posid='TH01'; delete from sell_waste_all where posid='TH01';";
            // This week's Monday sells 50 in the day table, and the Monday before sells 40 in the
            // all table, so the comparison must read both tables.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + $@"insert into sell_waste_day(selldate,posid,receipt,type,depart,code,sum_sell) values('{ld_week:yyyy-MM-dd} 09:00:00','TH01','1','单品销售','000101','TH1',50);
                insert into sell_waste_all(selldate,posid,receipt,type,depart,code,sum_sell) values('{ld_week.AddDays(-7):yyyy-MM-dd} 09:00:00','TH01','2','单品销售','000101','TH1',40);"), Program.zg.ErrorMessage);
            using (w_graph_sell_hb w = new w_graph_sell_hb())
            {
                w.Show();
                // On opening, the window shows weekly periods with the earlier week first.
                Assert.Equal(new[] { ld_week.AddDays(-7).ToString("yyyy-MM-dd"), ld_week.ToString("yyyy-MM-dd") }, w.dw_report.ExportJson(1, w.dw_report.RowCount).Select(r => r.GetString("period")));
                // The change against the week before is (50−40)/40×100 = 25.
                Assert.Equal(25m, w.dw_report.GetItemDecimal(2, "hb"));
                // The test expects a query of 13 weeks to return false.
                Assert.False(w.ue_query(new g.xdic("type", "周", "nums", 13)));
            }
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void SalesComparisonGraphOfOneStoreOrDepartmentShowsItsOwnSales()
        {
            string ls_today = DateTime.Today.ToString("yyyy-MM-dd");
            const string clean = "delete from sell_waste_day where posid='TH02';";
            // Today's sales are 59 in department 000101 and 9 in department 000201.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + $@"insert into sell_waste_day(selldate,posid,receipt,type,depart,code,sum_sell) values('{ls_today} 09:00:00','TH02','1','单品销售','000101','TH1',59),('{ls_today} 10:00:00','TH02','2','单品销售','000201','TH1',9);"), Program.zg.ErrorMessage);
            using (w_graph_sell_hb w = Open<w_graph_sell_hb>("APP_190309"))
            {
                // Filtering by store 0002 keeps only its department's 9, and the report header
                // names the chosen store.
                Assert.True(QueryInDialog(w, new g.xdic("type", "日", "nums", "2", "organ", "0002")));
                Assert.Equal(9m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("period='" + ls_today + "'", 1, w.dw_report.RowCount), "sum_sell"));
                Assert.Equal("门店： [0002]分店", w.dw_report.Describe("t_organ.text"));
                // Clearing the store and choosing department 000101 returns that department's 59.
                Assert.True(QueryInDialog(w, new g.xdic("organ", "", "depart", "000101")));
                Assert.Equal(59m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("period='" + ls_today + "'", 1, w.dw_report.RowCount), "sum_sell"));
            }
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void CustomReportOfTheMenuIsBuiltFromItsStoredLayoutAndQueried()
        {
            string ls_syntax = "release 12.5;\r\ndatawindow(units=0)\r\ntable(column=(type=char(20) name=code dbname=\"commodity.code\" ) column=(type=char(64) name=name dbname=\"commodity.name\" ) retrieve=\"select commodity.code,commodity.name from commodity where commodity.code like 'TCR%'\" )\r\ntext(band=header name=code_t text=\"编码\" )\r\ncolumn(band=detail id=1 name=code )";
            // The stored layout contains quotes in its retrieve clause, so each one is doubled to
            // fit inside the SQL string literal.
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from system_dws where id='APP_190403'; delete from commodity where code='TCR1'; insert into commodity(code,name) values('TCR1','自定义报表品'); insert into system_dws(corpid,id,name,syntax,bill_type) values('100001','APP_190403','自定义测试','" + ls_syntax.Replace("'", "''") + "','自定义报表');"), Program.zg.ErrorMessage);
            // The module id in Tag selects the stored layout that the window builds its report
            // from.
            using (w_basic_custrepo w = new w_basic_custrepo { Tag = new g.xdic("module", "APP_190403") })
            {
                w.Show();
                Assert.True(w.ue_query(new g.xdic(), null, true));
                // The report's own retrieve clause limits the rows to the TCR codes, so only the
                // inserted item is returned.
                Assert.Equal(1, w.dw_report.RowCount);
                Assert.Equal("自定义报表品", w.dw_report.GetItemString(1, "name"));
            }
            Program.zg.ExecuteSQLTransaction("delete from system_dws where id='APP_190403'; delete from commodity where code='TCR1';");
        }

        [Fact]
        public void SellerItemsBillWritesTheSellerOfItsItemsFromItsPeriodWhenVerified()
        {
            Program.zg.ExecuteSQLTransaction("delete from frame_dtl where code='TFS1'; delete from commodity where code='TFS1'; insert into commodity(code,name) values('TFS1','提成测试品');");
            using (w_bill_comm_seller w = Open<w_bill_comm_seller>("APP_190209"))
            {
                Assert.True(w.ue_addtive());
                Type(w.dw_1, 1, "organ", "0001");
                Type(w.dw_1, 1, "manager", "TFSM");
                Type(w.dw_1, 1, "startdate", "2026-12-01");
                // Reuses the detail row that was created with the new bill, and inserts one only
                // when there is none.
                Type(w.dw_2, w.dw_2.RowCount > 0 ? 1 : w.dw_2.InsertRow(0), "code", "TFS1");
                Type(w.dw_2, 1, "rate", "3");
                Assert.True(w.ue_save());
                // Only verifying the bill writes the seller row. The rate comes back with two
                // decimals, as 3.00.
                Assert.True(w.ue_verify());
                Assert.Equal("TFSM:3.00:2026-12-01", Get("select concat(manager,':',rate,':',startdate) from frame_dtl where organ='0001' and code='TFS1'"));
                // Removes the bill's header and detail rows while the window still holds its id.
                Program.zg.ExecuteSQLTransaction("delete from frame_fath where id='" + w.is_billid + "'; delete from frame_chi where id='" + w.is_billid + "';");
            }
            Program.zg.ExecuteSQLTransaction("delete from frame_dtl where code='TFS1'; delete from commodity where code='TFS1';");
        }

        [Fact]
        public void PriceZoneGraphPutsTheSalesOfTheAnalysedItemsOfASortIntoItsPriceBands()
        {
            const string clean = "delete from comm_sort where code='TPZ'; delete from commodity where code like 'TPZ%'; delete from commodity_shop where code like 'TPZ%'; delete from account where code like 'TPZ%';";
            // Sort TPZ has price points 5,10,15,20,25. Item TPZ1 priced 8 falls in a band, and
            // TPZ2 priced 30 is above them all. Only the 销售 rows count, so the 进货 row of 99 is
            // left out.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into comm_sort(code,name,price_point) values('TPZ','价格带测试','5,10,15,20,25');
                insert into commodity(code,name,sort,price,state) values('TPZ1','带内品','TPZ01',8,'正常'),('TPZ2','高价品','TPZ01',30,'正常');
                insert into commodity_shop(organ,code,sort_px) values('0001','TPZ1','Y'),('0001','TPZ2','Y');
                insert into account(busdate,organ,resume,code,sum_price,sum_cost) values('2026-05-06','0001','销售','TPZ1',16,10),('2026-05-06','0001','销售','TPZ2',30,20),('2026-05-06','0001','进货','TPZ1',99,99);"), Program.zg.ErrorMessage);
            using (w_graph_line_pricezone w = new w_graph_line_pricezone())
            {
                w.Show();
                // Selecting the sort in the tree chooses the items that are analysed.
                w.dw_tree.ScrollToRow(w.dw_tree.FindRow("code='TPZ'", 1, w.dw_tree.RowCount));
                Assert.True(w.ue_query(new g.xdic("startdate", "2026-05-06", "enddate", "2026-05-06")));
                // There are two items, sales 16+30=46, and margin (16−10)+(30−20)=16.
                Assert.EndsWith("品项数:2; 销售金额:46.00; 毛利:16.00", w.chart1.Titles["title2"].Text);
                // Five price points give six points on the chart.
                Assert.Equal(6, w.chart1.Series[0].Points.Count);
            }
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void HelpAndSupportSheetsOpenThePortalPagesOfTheWindowAndTheStore()
        {
            // Starts the app server on the port from the start settings, so the portal pages can
            // be downloaded.
            var listener = AppServer.Program.Start(new g.xdic("Port", StartSettings().GetString("Main", "Port"), "DbServer", "127.0.0.1", "DbPort", "3306", "Logid", "maxmis", "LogPass", "maxmis", "Files", "files"));
            System.Net.WebClient lwc_page = new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 };
            try
            {
                using (w_sys_help w = new w_sys_help { Tag = new g.xdic("WindowName", "w_bill_balance", "FormTitle", "厂商结算单") })
                {
                    w.Show();
                    // The help address is built from the window name and title held in Tag, and
                    // the page served for it echoes the title.
                    Assert.Equal(Jalmevik.ServerInfo.PortalHost + "/go/help?Appname=maxmis&WindowName=w_bill_balance&FormTitle=厂商结算单", w.Browser.Text);
                    Assert.Contains("FormTitle=厂商结算单", lwc_page.DownloadString(w.Browser.Text));
                }
                // from its menu row: the page of the signed-in store
                using (w_support w = Open<w_support>("APP_190215"))
                {
                    // The support page opened from the menu carries the signed-in company, store
                    // and operator.
                    Assert.StartsWith(Jalmevik.ServerInfo.PortalHost + "/go/workorder?corpid=100001&organ=0001&op_code=", w.Browser.Text);
                    Assert.Contains("organ=0001", lwc_page.DownloadString(w.Browser.Text));
                }
                // A request without company and store is answered with an error, which WebClient
                // raises as a WebException.
                Assert.Throws<System.Net.WebException>(() => lwc_page.DownloadString(Jalmevik.ServerInfo.PortalHost + "/go/workorder?corpid=&organ=&hash=" + Jalmevik.Helper.hash(string.Empty)));
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void CustomReportSavedByTheLayoutEditorJoinsTheMenuAndOpensFromIt()
        {
            // The pattern removes every layout and module whose id starts APP_04040, including the
            // one the editor creates.
            const string clean = "delete from system_dws where id like 'APP_04040%'; delete from sys_module where module like 'APP_04040%'; delete from commodity where code='TCR2';";
            string ls_syntax = "release 12.5;\r\ndatawindow(units=0)\r\ntable(column=(type=char(20) name=code dbname=\"commodity.code\" ) retrieve=\"select commodity.code from commodity where commodity.code like 'TCR2%'\" )\r\ntext(band=header name=t_title text=\"测试自定义报表\" )\r\ncolumn(band=detail id=1 name=code )";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name) values('TCR2','编辑器报表品');"), Program.zg.ErrorMessage);
            // An empty module in Tag makes the editor save a new report and not overwrite an
            // existing one.
            using (w_report_item w = new w_report_item { Tag = new g.xdic("name", "测试自定义报表", "module", "", "query_window", "dw_datum_commodity_query", "Syntax", ls_syntax) })
            {
                w.Show();
                typeof(w_report_item).GetMethod("ButSave_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { null, EventArgs.Empty });
            }
            // The editor's save registers the report as a menu module that opens w_basic_crepo
            // with the chosen query window and name.
            Assert.Equal("w_basic_crepo:dw_datum_commodity_query:测试自定义报表", Get("select concat(Application,':',Options,':',NAME) from sys_module where module='APP_0404010'"));
            using (w_basic_crepo w = new w_basic_crepo { Tag = new g.xdic("module", "APP_0404010") })
            {
                w.Show();
                // Opening that module runs the stored layout's retrieve clause, which returns the
                // inserted item.
                Assert.True(w.ue_query(new g.xdic(), null, true));
                Assert.Equal("TCR2", w.dw_report.GetItemString(1, "code"));
            }
            Program.zg.ExecuteSQLTransaction(clean);
        }

        [Fact]
        public void DisplayPositionBillMovesTheItemFromItsShelfPlaceToTheNewOneWhenVerified()
        {
            const string clean = "delete from commodity where code='TY5C1'; delete from frame_comm where code='TY5C1';";
            SignIn();
            // The item starts on shelf place TY5OLD in store 0001.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,nature) values('TY5C1','陈列位测试品','单品'); insert into frame_comm(organ,code,frame) values('0001','TY5C1','TY5OLD');"));
            w_bill_frame_set w = Open<w_bill_frame_set>("APP_190206");
            Assert.True(w.ue_addtive());
            Type(w.dw_2, w.dw_2.RowCount > 0 ? 1 : w.dw_2.InsertRow(0), "code", "TY5C1");
            // Entering the item fills its current place in as the source.
            Assert.Equal("TY5OLD", w.dw_2.GetItemString(1, "item_source"));
            Type(w.dw_2, 1, "item_target", "TY5NEW");
            // Verifying the bill moves the item to the target place in frame_comm.
            Assert.True(w.ue_verify(), Program.zg.ErrorMessage);
            Assert.Equal("TY5NEW", Get("select frame from frame_comm where organ='0001' and code='TY5C1'"));
            string ls_id = w.is_billid;
            w.Close();
            // Reopening the verified bill by its id has to work; the window is closed right away.
            Reopened<w_bill_frame_set>("APP_190206", ls_id).Close();
            Program.zg.ExecuteSQLTransaction(clean + $"delete from frame_fath where id='{ls_id}'; delete from frame_chi where id='{ls_id}';");
        }

        [Fact]
        public void StoreInfoSavesANewDepartmentOfTheShownStoreAndReadsItBack()
        {
            Program.zg.ExecuteSQLTransaction("delete from sys_depart where code='TY5DP';");
            SignIn();
            w_organ_info w = Open<w_organ_info>("APP_190201");
            Assert.True(w.ue_addtive());
            // The new department is added to the store shown in the window.
            Type(w.dw_2, w.dw_2.il_CurrentRow, "code", "TY5DP");
            Type(w.dw_2, w.dw_2.il_CurrentRow, "name", "陈列测试部");
            Assert.True(w.ue_save(), Program.zg.ErrorMessage);
            w.Close();
            // The saved department gets the shown store as both organ and organ_code.
            Assert.Equal("0001 0001 陈列测试部", Get("select concat(organ,' ',organ_code,' ',name) from sys_depart where code='TY5DP'"));
            // The existing department 000101 is expected to be still present after the save.
            Assert.Equal("000101", Get("select code from sys_depart where code='000101'"));
            w = Open<w_organ_info>("APP_190201");
            Assert.True(w.dw_2.FindRow("code='TY5DP'", 1, w.dw_2.RowCount) > 0);
            w.Close();
            Program.zg.ExecuteSQLTransaction("delete from sys_depart where code='TY5DP';");
        }

        [Fact]
        public void RunStateDialogHandsBackTheEditedTimesThatTheSettingsWindowStores()
        {
            const string clean = "delete from ms_updown where type in ('eShopSendTime','SendPriceTag') and depart='0001';";
            SignIn();
            // A send time is stored for store 0001, so the run-state dialog has a row to edit.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into ms_updown(type,depart,tbname,moditime) values('eShopSendTime','0001','TY5','2026-01-01 08:00:00');"));
            using (w_maxmis_config w = Config())
                WithDialog<Jalmevik.Forest.Tiger.base_component.w_basic_setting>(d =>
                {
                    // Edits the first row's time in the dialog and presses its enter button. The
                    // settings window then writes the edited time back under the same table name.
                    Type(d.dw_1, 1, "moditime", "2026-02-03 04:05:06");
                    typeof(Jalmevik.Forest.Tiger.base_component.w_basic_setting).GetMethod("cmbEnter_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(d, new object[] { null, EventArgs.Empty });
                }, () => w.RightMenuClicked(new ToolStripMenuItem("系统运行状态查看"), EventArgs.Empty));
            Assert.Equal("TY5 2026-02-03 04:05:06", Get("select concat(tbname,' ',moditime) from ms_updown where type='eShopSendTime' and depart='0001'"));
            Program.zg.ExecuteSQLTransaction(clean);
        }
    }
}
