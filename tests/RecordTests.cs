// Record windows behind the licence check: records made one after the other in one sheet, 新增 on the list sheets, operators, accounts, fee codes, window options and the commands the sheets add; 删除 of a listed supplier; 关闭 with typing in a one-grid sheet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    public class RecordFixture
    {
        public RecordFixture()
        {
            SignIn();
            Program.OrganInfo["OrganDic"] = Program.zg.GetSQLJSon("select * from sys_organ order by code");
        }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, and these tests share the static
    /// Program state, the signed-in user and the same database rows. Running them side by side
    /// would let one test's cleanup or sign-in change another test's result.
    /// </summary>
    [Collection("Program")]
    public class RecordTests : IClassFixture<RecordFixture>
    {
        /// <summary>
        /// Flattens the control tree depth first, with each child followed by all of its own
        /// descendants. The window passed in is not included. For a form holding a panel that holds
        /// a button, the result is panel then button. This lets a test find a button by its caption
        /// however deep it sits.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>Runs the action with the program's message boxes (a failed save ...) closed, so that the command returns its result.</summary>
        static void NoBox(Action action) => WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.Close(); }, action);

        /// <summary>
        /// A new record is made twice in the same sheet. Calling ue_addtive after a save must give
        /// a fresh record with empty detail grids, each code must keep its own barcode, and the
        /// second code must then be readable by a bill.
        /// </summary>
        [Fact]
        public void TwoGoodsAreMadeOneAfterTheOtherInOneSheetAndTheSecondGoesOnABill()
        {
            // The cleanup runs both before and after the test. Rows left behind by an earlier run
            // that stopped midway would otherwise appear in the group_concat and change the
            // expected string.
            const string clean = "delete from commodity where code like 'TR0%'; delete from comm_barcode where code like 'TR0%';";
            Program.zg.ExecuteSQLTransaction(clean);
            w_datum_commodity_single w = Open<w_datum_commodity_single>("APP_130101");
            // Each pair holds a code and its main barcode. The second pass reuses the same window
            // right after the first save, which is the case under test.
            foreach (string[] goods in new[] { new[] { "TR01", "6920000098019" }, new[] { "TR02", "6920000098026" } })
            {
                Assert.True(w.ue_addtive());
                // The row is read after ue_addtive, because that call decides which row holds the
                // new record.
                int row = w.dw_1.il_CurrentRow;
                Assert.Equal(0, w.dw_2.RowCount + w.dw_3.RowCount + w.dw_4.RowCount); // the new record starts with empty details
                Type(w.dw_1, row, "main_barcode", goods[1]);
                Type(w.dw_1, row, "code", goods[0]);
                Type(w.dw_1, row, "name", "测试商品" + goods[0]);
                Type(w.dw_1, row, "unit", "个");
                // NoBox takes an Action, so the save result is captured in this local through the
                // closure.
                bool lb_saved = false;
                NoBox(() => lb_saved = w.ue_save());
                // On failure, the error text is passed as the assertion message.
                Assert.True(lb_saved, Program.zg.ErrorMessage);
            }
            // Each keeps its own barcode, and 经营方式 not typed is 单品.
            Assert.Equal("TR01:6920000098019:单品|TR02:6920000098026:单品", Get("select group_concat(concat(c.code,':',b.barcode,':',c.nature) order by c.code separator '|') from commodity c join comm_barcode b on b.code=c.code where c.code like 'TR0%'"));
            // The goods sheet is closed before the bill opens, so that only the saved database
            // rows can supply the name checked below.
            w.Close();

            w_bill_dataset lw_bill = Open<w_bill_dataset>("APP_130128");
            Assert.True(lw_bill.ue_addtive());
            // Typing the code into detail row 1 of a new bill must fill in the name from the
            // stored record. This shows that the second record made in the sheet was really saved.
            Type(lw_bill.dw_2, 1, "code", "TR02");
            Assert.Equal("测试商品TR02", lw_bill.dw_2.GetItemString(1, "name"));
            lw_bill.Dispose();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        /// <summary>
        /// The same flow runs through the all-goods record. A nature that was not typed must be
        /// saved as 单品, and a price-change bill must find the goods by its code.
        /// </summary>
        [Fact]
        public void GoodsMadeInTheAllGoodsRecordAreSingleGoodsAndGoOnAPriceChange()
        {
            const string clean = "delete from commodity where code='TR05'; delete from comm_barcode where code='TR05';";
            Program.zg.ExecuteSQLTransaction(clean);
            w_datum_commodity_all w = Open<w_datum_commodity_all>("APP_130102");
            Assert.True(w.ue_addtive());
            int row = w.dw_1.il_CurrentRow;
            // Each key is a column name, and its value, cast to string, is the text typed into
            // that column of the new row.
            foreach (var kv in new xdic("main_barcode", "6920000098057", "code", "TR05", "name", "测试商品TR05", "unit", "个")) Type(w.dw_1, row, kv.Key, (string)kv.Value);
            bool lb_saved = false;
            NoBox(() => lb_saved = w.ue_save());
            Assert.True(lb_saved, Program.zg.ErrorMessage);
            w.Close();
            // The nature is read from the database after the window is closed, so the saved row is
            // checked, not the screen.
            Assert.Equal("单品", Get("select nature from commodity where code='TR05'"));
            w_bill_msadjust b = Open<w_bill_msadjust>("APP_090101");
            Assert.True(b.ue_addtive());
            // The typing itself runs under NoBox, so a message box raised while the code column is
            // filled cannot block the test.
            NoBox(() => Type(b.dw_2, 1, "code", "TR05"));
            Assert.Equal("测试商品TR05", b.dw_2.GetItemString(1, "name"));
            b.Dispose();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        /// <summary>
        /// Two suppliers are deleted in turn through the toolbar. The first is deleted with both
        /// listed, the second when it is the only one listed. After each save, only the chosen
        /// supplier may be gone, and emptying the list must not save a blank row.
        /// </summary>
        [Fact]
        public void DeleteOfAListedSupplierRemovesThatSupplierAloneAndTheEmptiedListSavesNoBlankRow()
        {
            const string clean = "delete from provider where code like 'TRD%'; delete from provider_item where provider like 'TRD%';";
            // Each supplier is seeded with one item row. The insert is asserted, so a failed seed
            // stops the test before the window is used.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into provider(code,name,jyfs) values('TRD1','删除甲','经销'),('TRD2','删除乙','经销'); insert into provider_item(provider,line_no,contact) values('TRD1','1','张三'),('TRD2','1','李四');"), Program.zg.ErrorMessage);
            InFrame(frame =>
            {
                w_datum_provider w = Sheet<w_datum_provider>(frame, "供应商资料", out ToolStripItemCollection bar);
                // Every message box, including the delete confirmation, is answered Yes.
                WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () =>
                {
                    foreach (string ls_code in new[] { "TRD1", "TRD2" }) // TRD2 listed alone
                    {
                        // In the first pass the query is the prefix TRD, which lists both
                        // suppliers. In the second pass the query is TRD2 itself, so deleting it
                        // leaves the list empty.
                        Assert.True(QueryInDialog(w, new xdic("code", ls_code == "TRD1" ? "TRD" : ls_code)));
                        // FindRow searches every listed row. ClickInto then puts the cursor on
                        // that row's code cell, so m_delete acts on that supplier.
                        ClickInto(w.dw_tree, w.dw_tree.FindRow("code='" + ls_code + "'", 1, w.dw_tree.RowCount), "code");
                        bar["m_delete"].PerformClick();
                        bar["m_save"].PerformClick();
                        // After TRD1 is deleted, the query gives the remaining code, a space and
                        // one item row: "TRD2 1". After TRD2 is deleted, group_concat is null, so
                        // ifnull turns it into an empty string and the count is zero: " 0".
                        Assert.Equal(ls_code == "TRD1" ? "TRD2 1" : " 0", Get("select concat(ifnull(group_concat(code),''),' ',(select count(*) from provider_item where provider like 'TRD%')) from provider where code like 'TRD%'"));
                    }
                });
            });
            Program.zg.ExecuteSQLTransaction(clean);
        }

        /// <summary>
        /// A stored record is changed by typing and saved through the frame's toolbar. This happens
        /// twice, to check that the save button is enabled again after the first save.
        /// </summary>
        [Fact]
        public void StoredGoodsChangedByTypingIsSavedWithTheToolbarsSaveTwice()
        {
            const string clean = "delete from commodity where code='TR09'; delete from comm_barcode where code='TR09';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,main_barcode,nature,unit,price,costprice) values('TR09','测试毛巾','6920000098095','单品','条',8,5); insert into comm_barcode(corpid,code,barcode) values('100001','TR09','6920000098095');"), Program.zg.ErrorMessage);
            w_main_chrome frame = new w_main_chrome();
            // The main window option is in place when the frame is shown, so the frame opens
            // w_sys_app as a tab. The next line relies on exactly one such tab.
            WithOptions("[Main]\r\nMainWindow=w_sys_app\r\n", () => frame.Show());
            try
            {
                Assert.True(frame.browserContainer1.TabForms.OfType<w_sys_app>().Single().OpenChildWindow("w_datum_commodity_single", "M", "商品资料"));
                w_datum_commodity_single w = frame.browserContainer1.TabForms.OfType<w_datum_commodity_single>().Single();
                // StatusStrip derives from ToolStrip, so it is excluded explicitly to pick the
                // toolbar that holds m_save.
                ToolStripItem save = frame.Controls.OfType<ToolStrip>().First(t => !(t is StatusStrip)).Items["m_save"];
                // Loads the seeded record TR09 into the sheet, so the typing below changes a
                // stored row.
                Assert.True(w.ue_query(new xdic("code", "TR09"), null, true));
                foreach (string ls_name in new[] { "测试浴巾", "测试方巾" }) // the second after the first is saved
                {
                    Type(w.dw_1, w.dw_1.il_CurrentRow, "name", ls_name);
                    // The save button must be enabled after each change. The typed name is used as
                    // the message, so a failure shows which round went wrong.
                    Assert.True(save.Enabled, ls_name);
                    NoBox(() => save.PerformClick());
                    Assert.Equal(ls_name, Get("select name from commodity where code='TR09'"));
                }
            }
            finally
            {
                // The frame is disposed and the rows removed even when an assertion fails, so
                // later tests do not start with this frame's state.
                frame.Dispose();
                Program.zg.ExecuteSQLTransaction(clean);
            }
        }

        /// <summary>
        /// Two customers are made in a row, each typed with a code shorter than the code mask. Each
        /// must get a longer code that starts with what was typed. The save must then write a
        /// branch row and a row for organ 0001.
        /// </summary>
        [Fact]
        public void TwoCustomersAreMadeOneAfterTheOtherAndAShortCodeGetsItsGeneratedCode()
        {
            const string clean = "delete from batch_client where code like 'TR%'; delete from batch_organ where client like 'TR%';";
            Program.zg.ExecuteSQLTransaction(clean);
            w_datum_pf_client w = Open<w_datum_pf_client>("APP_130201");
            List<string> ll_codes = new List<string>();
            foreach (string ls_typed in new[] { "TR1", "TR2" })
            {
                Assert.True(w.ue_addtive());
                int row = w.dw_1.il_CurrentRow;
                Type(w.dw_1, row, "code", ls_typed); // shorter than the code mask (4)
                // The code is read back after typing, because the sheet may replace the typed text
                // with a generated code. The assertions below accept any longer code that keeps
                // the typed prefix.
                string ls_code = w.dw_1.GetItemString(row, "code");
                Assert.StartsWith(ls_typed, ls_code);
                Assert.True(ls_code.Length > ls_typed.Length, ls_code);
                Type(w.dw_1, row, "name", "测试客户" + ls_typed);
                bool lb_saved = false;
                NoBox(() => lb_saved = w.ue_save());
                Assert.True(lb_saved, Program.zg.ErrorMessage);
                // The codes actually saved are collected, since the database checks cannot know
                // them in advance.
                ll_codes.Add(ls_code);
            }
            foreach (string ls_code in ll_codes)
            {
                // The branch row uses the customer code with 01 appended and points back to the
                // customer. If the code read back were X, the test expects one row X01 with
                // branch_id X.
                Assert.Equal("1", Get("select count(*) from batch_client where code='" + ls_code + "01' and branch_id='" + ls_code + "'"));
                Assert.Equal("1", Get("select count(*) from batch_organ where client='" + ls_code + "' and organ='0001'"));
            }
            w.Close();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        /// <summary>
        /// The code is typed twice before saving. Only rows built from the last code may be saved:
        /// one branch row, and exactly one batch_organ row per organ.
        /// </summary>
        [Fact]
        public void CustomerWhoseCodeIsRetypedIsSavedWithTheRowsOfItsLastCodeOnly()
        {
            const string clean = "delete from batch_client where code like 'TR%'; delete from batch_organ where client like 'TR%';";
            Program.zg.ExecuteSQLTransaction(clean);
            w_datum_pf_client w = Open<w_datum_pf_client>("APP_130201");
            Assert.True(w.ue_addtive());
            int row = w.dw_1.il_CurrentRow;
            // The first, longer code is typed and then replaced, so any rows prepared for it must
            // not reach the save.
            Type(w.dw_1, row, "code", "TR1X");
            Type(w.dw_1, row, "code", "TR1");
            string ls_code = w.dw_1.GetItemString(row, "code");
            Type(w.dw_1, row, "name", "测试客户");
            bool lb_saved = false;
            NoBox(() => lb_saved = w.ue_save());
            Assert.True(lb_saved, Program.zg.ErrorMessage);
            Assert.Equal(ls_code + "01", Get("select group_concat(code) from batch_client where branch_id like 'TR%'"));
            // The count for the final code must equal the number of organs. The next line checks
            // the whole TR prefix, which proves that no organ rows were written under the replaced
            // code.
            Assert.Equal(Get("select count(*) from sys_organ"), Get("select count(*) from batch_organ where client='" + ls_code + "'"));
            Assert.Equal(Get("select count(*) from sys_organ"), Get("select count(*) from batch_organ where client like 'TR%'"));
            w.Close();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        /// <summary>
        /// The list of customers behind the branch tab holds one customer without a code. The
        /// retrieve condition built from the list must still run, both when that customer comes
        /// after a coded one and when it is alone.
        /// </summary>
        [Fact]
        public void CustomerBranchConditionRunsWhenTheListedCustomersWithoutCodeComeLastOrAlone()
        {
            w_datum_pf_client w = Open<w_datum_pf_client>("APP_130201");
            w.dw_temp.Reset();
            // TR1 is added first, so the customer added next, with no code, follows it in the
            // list.
            w.dw_temp.SetItem(w.dw_temp.InsertRow(0), "code", "TR1");
            w.dw_temp.InsertRow(0); // the new customer, code not yet typed
            // The condition is appended after "where 1=1", so Get gets a count only when the
            // appended text forms a valid condition. Zero is expected.
            Assert.Equal("0", Get("select count(*) from batch_client f where 1=1" + w.GetTabRetrieveCondition("dw_2")));
            w.dw_temp.DeleteRow(1); // only the new customer left
            Assert.Equal("0", Get("select count(*) from batch_client f where 1=1" + w.GetTabRetrieveCondition("dw_2")));
            w.Close();
        }

        /// <summary>
        /// Clicking new in the customer sheet must land on the form page. A contact and phone typed
        /// there must be saved with the customer.
        /// </summary>
        [Fact]
        public void CustomerSheetOpensOnItsFormPageWhichTakesTheContactTyped()
        {
            const string clean = "delete from batch_client where code like 'TR%'; delete from batch_organ where client like 'TR%';";
            Program.zg.ExecuteSQLTransaction(clean);
            InFrame(frame =>
            {
                w_datum_pf_client w = Sheet<w_datum_pf_client>(frame, "批发客户资料", out ToolStripItemCollection bar);
                // The new command runs under NoBox, so any message box it raises cannot block the
                // click.
                NoBox(() => bar["m_new"].PerformClick());
                Assert.Equal("客户资料", w.tabControl1.SelectedTab.Text);
                Assert.True(w.dw_1.Visible); // the page shown is the form's, not the empty one
                int row = w.dw_1.il_CurrentRow;
                foreach (var kv in new xdic("code", "TR5", "name", "测试客户", "contact", "张三", "phone", "13800000005")) Type(w.dw_1, row, kv.Key, (string)kv.Value);
                NoBox(() => bar["m_save"].PerformClick());
                // The code is matched by prefix, because a short typed code can be replaced by a
                // longer generated one, as the customer tests above show.
                Assert.Equal("张三:13800000005", Get("select concat(contact,':',phone) from batch_client where code like 'TR5%' and name='测试客户'"));
            });
            Program.zg.ExecuteSQLTransaction(clean);
        }

        /// <summary>
        /// Two storage levels are added and saved one at a time. The result must be exactly two
        /// rows, both carrying company 100001. A second save that rewrote the first level would
        /// change this string.
        /// </summary>
        [Fact]
        public void StorageLevelsAddedWithNewAreKeptAndASecondSaveWritesOnlyTheNewOne()
        {
            Program.zg.ExecuteSQLTransaction("delete from sys_frame where code like 'TR%';");
            w_sys_frame_set w = Open<w_sys_frame_set>("APP_190205");
            foreach (string ls_code in new[] { "TR", "TR01" })
            {
                Assert.True(w.ue_addtive());
                int row = w.dw_report.il_CurrentRow;
                Type(w.dw_report, row, "code", ls_code);
                Type(w.dw_report, row, "name", "货位" + ls_code);
                bool lb_saved = false;
                NoBox(() => lb_saved = w.ue_save());
                Assert.True(lb_saved, Program.zg.ErrorMessage);
            }
            Assert.Equal("100001:TR:货位TR|100001:TR01:货位TR01", Get("select group_concat(concat(corpid,':',code,':',name) order by code separator '|') from sys_frame where code like 'TR%'"));
            w.Close();
            Program.zg.ExecuteSQLTransaction("delete from sys_frame where code like 'TR%';");
        }

        /// <summary>
        /// A scale is added and saved, then a PLU row is added for a seeded weighed good. Typing
        /// the code must assign a positive plu number, and the save must store it with the shelf
        /// life.
        /// </summary>
        [Fact]
        public void ScalesAndPlusAreAddedWithNewAndSaved()
        {
            const string clean = "delete from sh_scale where code=98; delete from sh_tld where code='TRP1'; delete from commodity where code='TRP1';";
            // The seeded good has keepday 3. The PLU row's bzq is expected to carry that value.
            Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name,main_barcode,unit,nature,price,keepday) values('TRP1','测试称重苹果','TRP1B','kg','生鲜成品',8,3);");
            w_sh_scale ws = Open<w_sh_scale>("APP_100110");
            Assert.True(ws.ue_addtive());
            int row = ws.dw_report.il_CurrentRow;
            foreach (var kv in new xdic("code", "98", "name", "测试秤", "ip", "127.0.0.1", "port", "5001")) Type(ws.dw_report, row, kv.Key, (string)kv.Value);
            bool lb_saved = false;
            NoBox(() => lb_saved = ws.ue_save());
            Assert.True(lb_saved, Program.zg.ErrorMessage);
            Assert.Equal("100001:测试秤:127.0.0.1:5001", Get("select concat(corpid,':',name,':',ip,':',port) from sh_scale where code=98"));
            ws.Close();

            w_sh_plu wp = Open<w_sh_plu>("APP_100109");
            Assert.True(wp.ue_addtive());
            row = wp.dw_report.il_CurrentRow;
            Type(wp.dw_report, row, "code", "TRP1");
            // The plu number is assigned when the code is typed, before any save.
            Assert.True(wp.dw_report.GetItemDecimal(row, "plu") > 0);
            NoBox(() => lb_saved = wp.ue_save());
            Assert.True(lb_saved, Program.zg.ErrorMessage);
            // The plu is formatted with no decimals to match the stored text. A plu of 12 would
            // give "12:3", where 3 is the seeded keepday.
            Assert.Equal(wp.dw_report.GetItemDecimal(row, "plu").ToString("0") + ":3", Get("select concat(plu,':',bzq) from sh_tld where code='TRP1'"));
            wp.Close();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        /// <summary>
        /// Two scales are added and saved together. Reopening the window must list them, and the
        /// row's refresh button must act only on the scale it was clicked for.
        /// </summary>
        [Fact]
        public void ScalesSavedAreListedWhenOpenedAgainAndTheRowButtonResendsTheScaleClicked()
        {
            const string clean = "delete from sh_scale where code in (96,97);";
            Program.zg.ExecuteSQLTransaction(clean);
            w_sh_scale ws = Open<w_sh_scale>("APP_100110");
            bool lb_saved = false;
            // Both rows are added before a single save, so one save has to write two new rows.
            foreach (string ls_code in new[] { "96", "97" })
            {
                Assert.True(ws.ue_addtive());
                Type(ws.dw_report, ws.dw_report.il_CurrentRow, "code", ls_code);
                Type(ws.dw_report, ws.dw_report.il_CurrentRow, "name", "秤" + ls_code);
            }
            NoBox(() => lb_saved = ws.ue_save());
            Assert.True(lb_saved, Program.zg.ErrorMessage);
            ws.Close();

            ws = Open<w_sh_scale>("APP_100110"); // lists the scales saved
            // FindRow is 1-based, so a row found is greater than zero.
            int row = ws.dw_report.FindRow("code=97", 1, ws.dw_report.RowCount);
            Assert.True(row > 0);
            Type(ws.dw_report, row, "name", "秤97改");
            NoBox(() => lb_saved = ws.ue_save());
            Assert.True(lb_saved, Program.zg.ErrorMessage);
            // The report control hosts a single grid, and the button column lives on that grid.
            DataGridView grid = ws.dw_report.Controls.OfType<DataGridView>().Single();
            // OnCellContentClick is protected, so it is called through reflection to stand in for
            // a click on the b_refresh button. Grid rows are 0-based while FindRow is 1-based, so
            // a row of 2 becomes grid index 1.
            NoBox(() => typeof(DataGridView).GetMethod("OnCellContentClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["b_refresh"].Index, row - 1) })); // 资料刷新
            // Only scale 97 gets a lastdate, because only its button was clicked. Scale 96 keeps
            // an empty date.
            Assert.Equal("96:秤96:|97:秤97改:2000-01-01", Get("select group_concat(concat(code,':',name,':',ifnull(date_format(lastdate,'%Y-%m-%d'),'')) order by code separator '|') from sh_scale where code in (96,97)"));
            ws.Close();
            Program.zg.ExecuteSQLTransaction(clean);
        }

        /// <summary>
        /// A pay token added and saved must be posted to the service host configured in the
        /// options. Listing the company's tokens afterwards and closing the window must ask
        /// nothing.
        /// </summary>
        [Fact]
        public void PayTokenAddedWithNewIsRegisteredAtTheServiceHost()
        {
            string ls_host = Host();
            WithOptions("[ServerInfo]\r\nServiceHost=" + ls_host + "\r\n", () =>
            {
                // The cached configuration is cleared and read again, so it reflects the options
                // given here. The appsecrect entry is then replaced before the token window uses
                // it.
                Program.ApplicationConfig = null;
                Program.GetSystemConfig("AppSecrect", "message");
                Program.ApplicationConfig["appsecrect"] = new xdic("code", "AppSecrect", "message", "k3y");
                try
                {
                    // The stub server listens on the configured host for the duration of the block
                    // and is disposed at its end.
                    using (VendorApiStub.VendorApiServer server = new VendorApiStub.VendorApiServer(ls_host + "/"))
                    {
                        w_sys_token_set w = Open<w_sys_token_set>("APP_170202");
                        Assert.True(w.ue_addtive());
                        int row = w.dw_report.il_CurrentRow;
                        foreach (var kv in new xdic("organ", "0001", "type", "TRTK", "parm", "TRPARM")) Type(w.dw_report, row, kv.Key, (string)kv.Value);
                        Assert.True(w.ue_save());
                        // Assert.Single requires exactly one RegisterPay post, and that post's
                        // data must contain the typed parameter.
                        Assert.Contains("TRPARM", xjson.to_string(Assert.Single(server.Posts("RegisterPay"))["data"]));
                        List<string> ls_shown = new List<string>();
                        // Every message box is recorded and answered No, so any save prompt would
                        // show up in the list checked below.
                        WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) { ls_shown.Add(d.Text); d.DialogResult = DialogResult.No; } }, () =>
                        {
                            w.QuickBox.Text = "100001";
                            // Pressing Enter with the company number in the quick box lists the
                            // company's tokens, and the first row must be the one just saved.
                            w.QuickBox_EditChanged(w.QuickBox, new KeyEventArgs(Keys.Enter)); // the company's tokens listed
                            Assert.Equal("0001:TRTK", w.dw_report.GetItemString(1, "organ") + ":" + w.dw_report.GetItemString(1, "type"));
                            // The window is closed inside the dialog handler, so a prompt raised
                            // while closing is recorded.
                            w.Close();
                        });
                        Assert.Empty(ls_shown); // nothing typed since 保存: no 数据已修改,是否保存?
                    }
                }
                finally { Program.ApplicationConfig = null; }
            });
        }

        /// <summary>
        /// A group and an operator are made in the group window, and one right is granted to the
        /// operator. Signing in as that operator must refuse a wrong password and show the granted
        /// menu row as 正常, while a row that was not granted shows as 禁用.
        /// </summary>
        [Fact]
        public void OperatorMadeInTheGroupWindowSignsInWithHisPasswordAndSeesTheMenuRowsOfHisRights()
        {
            const string clean = "delete from personnel where code in ('OPTR01','TR01'); delete from operator_pur where operator in ('OPTR01','TR01');";
            Program.zg.ExecuteSQLTransaction(clean);
            try
            {
                w_operator_group w = Open<w_operator_group>("APP_190107");
                Assert.True(w.ue_addtive());
                int row = w.dw_1.il_CurrentRow;
                Type(w.dw_1, row, "code", "OPTR01");
                Type(w.dw_1, row, "name", "测试收银组");
                // The operator grid gets focus, and the menu item's Tag names that grid as the one
                // the new command acts on.
                w.dw_3.Focus();
                w.RightMenuClicked(new ToolStripMenuItem("新建") { Tag = w.dw_3 }, EventArgs.Empty); // the operator list's right menu
                // The new operator row is the one whose code is still null.
                row = w.dw_3.FindRow("isnull(code)", 1, w.dw_3.RowCount);
                foreach (var kv in new xdic("code", "TR01", "name", "测试员", "password", "5678")) Type(w.dw_3, row, kv.Key, (string)kv.Value);
                bool lb_saved = false;
                NoBox(() => lb_saved = w.ue_save());
                Assert.True(lb_saved, Program.zg.ErrorMessage);
                // concat_ws skips nulls. The group row gives only corpid and type, because its
                // state is mapped to null. The operator row adds its state, so the string is
                // "100001:操作组|100001:用户:正常".
                Assert.Equal("100001:操作组|100001:用户:正常", Get("select group_concat(concat_ws(':',corpid,type,if(code='TR01',state,null)) order by code separator '|') from personnel where code in ('OPTR01','TR01')"));
                w.Close();

                w_operator_pur p = Open<w_operator_pur>("APP_190101");
                // Scrolling to TR01 makes the rights panel show that operator's rights, so the
                // state typed below is his.
                p.dw_1.ScrollToRow(p.dw_1.FindRow("code='TR01'", 1, p.dw_1.RowCount));
                int li_right = p.purinfo.dw_pur.FindRow("subapp_id='APP_130201'", 1, p.purinfo.dw_pur.RowCount);
                Type(p.purinfo.dw_pur, li_right, "state", "正常");
                NoBox(() => lb_saved = p.ue_save());
                Assert.True(lb_saved, Program.zg.ErrorMessage);
                p.Close();

                string ls_err = string.Empty;
                // A wrong password must be refused before the real sign-in is tried.
                Assert.False(Program.MaxLogin("100001", "TR01", "8888", ref ls_err));
                LogIn("TR01", "5678");
                // The menu is rebuilt after sign-in, so mList reflects the new operator's rights.
                Program.GetWebAppMenu();
                Assert.Equal("正常", Program.mList.Single(r => r.GetString("id") == "APP_130201").GetString("state"));
                Assert.Equal("禁用", Program.mList.Single(r => r.GetString("id") == "APP_130101").GetString("state"));
            }
            finally
            {
                // Signing back in as admin in the finally block restores the shared Program state
                // for the other tests in the collection.
                LogIn("admin", "8888");
                Program.zg.ExecuteSQLTransaction(clean);
            }
        }

        /// <summary>
        /// A bank account is made through a chain of dialogs. The pay record's account button opens
        /// the list dialog, the list's 新增 opens the card, the card is filled and accepted, and the
        /// row must be saved with the company.
        /// </summary>
        [Fact]
        public void BankAccountIsMadeThroughThePayRecordsAccountButton()
        {
            Program.zg.ExecuteSQLTransaction("delete from sys_finance where code='TRBK';");
            w_bill_pay_record w = Open<w_bill_pay_record>("APP_180191");
            Button lb_accounts = All(w).OfType<Button>().Single(b => b.Text == "付款帐户管理");
            Assert.True(lb_accounts.Visible);
            // Each handler acts only once, so a dialog opened again later is not filled or clicked
            // a second time.
            bool lb_new = false, lb_card = false;
            // The card handler wraps the list handler, so both are active while the account button
            // is clicked and the list opens the card.
            WithDialog<w_basic_editcard>(card =>
            {
                if (lb_card) return;
                lb_card = true;
                foreach (var kv in new xdic("type", "银行帐户", "code", "TRBK", "name", "测试基本户", "bank", "测试银行", "account", "6222000011112222")) Type(card.dw_1, 1, kv.Key, (string)kv.Value);
                card.DialogResult = DialogResult.OK;
            }, () => WithDialog<w_basic_edition>(list =>
            {
                if (lb_new) return;
                lb_new = true;
                All(list).OfType<Button>().Single(b => b.Text == "新增").PerformClick();
                // The list is closed with OK after its new command returns, which ends the chain.
                list.DialogResult = DialogResult.OK;
            }, () => lb_accounts.PerformClick()));
            Assert.Equal("100001:银行帐户:测试基本户:6222000011112222", Get("select concat(corpid,':',type,':',name,':',account) from sys_finance where code='TRBK'"));
            w.Close();
            Program.zg.ExecuteSQLTransaction("delete from sys_finance where code='TRBK';");
        }

        /// <summary>
        /// Fee codes are added under two classes. The class is chosen with a radio button before
        /// each new record, and each saved row must carry the class that was checked when it was
        /// added.
        /// </summary>
        [Fact]
        public void FeeCodesAreMadeWithNewUnderTheClassChosen()
        {
            Program.zg.ExecuteSQLTransaction("delete from code_list where code like 'TRF%';");
            w_feeitem_set w = Open<w_feeitem_set>("APP_180127");
            w.IsDataManage = "YES"; // a data manager of the head office
            foreach (string[] fee in new[] { new[] { "供应商费用", "TRF1" }, new[] { "经营费用", "TRF2" } })
            {
                // The radio must be checked before ue_addtive, since the new row takes its class
                // at that point.
                All(w).OfType<RadioButton>().Single(b => b.Text == fee[0]).Checked = true;
                Assert.True(w.ue_addtive());
                int row = w.dw_report.il_CurrentRow;
                Type(w.dw_report, row, "code", fee[1]);
                Type(w.dw_report, row, "name", "测试" + fee[0]);
                bool lb_saved = false;
                NoBox(() => lb_saved = w.ue_save());
                Assert.True(lb_saved, Program.zg.ErrorMessage);
            }
            // The two rows must carry different classes, in the order the radios were checked,
            // together with the company.
            Assert.Equal("55:TRF1:100001|56:TRF2:100001", Get("select group_concat(concat(class,':',code,':',corpid) order by code separator '|') from code_list where code like 'TRF%'"));
            w.Close();
            Program.zg.ExecuteSQLTransaction("delete from code_list where code like 'TRF%';");
        }

        /// <summary>
        /// A fee code is typed and the sheet is closed. The first save question is cancelled, a bad
        /// amount is typed, and the second close is answered 否. The sheet must close with nothing
        /// saved and no further message.
        /// </summary>
        [Fact]
        public void FeeCodeTypedAndClosedAsksWhetherToSaveItAndNoClosesWithoutSavingOrAFurtherMessage()
        {
            Program.zg.ExecuteSQLTransaction("delete from code_list where code like 'TRF%';");
            InFrame(frame =>
            {
                w_feeitem_set w = Sheet<w_feeitem_set>(frame, "费用项目", out ToolStripItemCollection bar);
                bar["m_new"].PerformClick();
                int row = w.dw_report.il_CurrentRow;
                Type(w.dw_report, row, "code", "TRF3");
                Type(w.dw_report, row, "name", "测试费用");
                List<string> ls_shown = new List<string>();
                // Boxes other than 询问 get OK. The first 询问 gets Cancel and any later one gets No.
                // The trace is: close gives 询问, answered Cancel; typing "1x" gives 数据窗口, answered
                // OK; the second close gives 数据窗口, answered OK, then 询问 as the fourth box,
                // answered No.
                WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) { ls_shown.Add(d.Text); d.DialogResult = d.Text != "询问" ? DialogResult.OK : ls_shown.Count == 1 ? DialogResult.Cancel : DialogResult.No; } }, () =>
                {
                    bar["m_close"].PerformClick(); // 取消: the sheet stays
                    Type(w.dw_report, row, "option1", "1x"); // letters in 金额: refused, kept in the cell
                    bar["m_close"].PerformClick(); // refused again, then 否
                });
                // The sheet is disposed after the 否 answer, so the close went through.
                Assert.True(w.IsDisposed);
                Assert.Equal("询问,数据窗口,数据窗口,询问", string.Join(",", ls_shown));
            });
            // The count is zero, so neither close saved the typed fee code.
            Assert.Equal("0", Get("select count(*) from code_list where code like 'TRF%'"));
        }

        /// <summary>
        /// The counter settings sheet adds a picture command to the frame's toolbar. Clicking it
        /// must open the picture sheet listing the seeded good of the counter's supplier.
        /// </summary>
        [Fact]
        public void CommodityPictureSheetOpensFromTheCountersCommandOnTheToolbar()
        {
            const string clean = "delete from commodity where code='TRZ1'; delete from adjust_chi where id='TRZG01'; delete from adjust_fath where id='TRZG01';";
            string ls_host = Host();
            WithOptions("[Main]\r\nMainWindow=w_sys_app\r\n[ServerInfo]\r\nIotHost=" + ls_host + "\r\n", () =>
            {
                // The seed is a good whose provider is TRP and a counter setting TRZG01 whose
                // child row names TRP, which links the two.
                Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,main_barcode,unit,nature,price,provider) values('TRZ1','测试档口商品','TRZ1B','个','单品',2,'TRP');
                    insert into adjust_fath(id,corpid,organ_code,bill_type,provider,operator) values('TRZG01','100001','0001','卖场档口设置','供应商','admin'); insert into adjust_chi(id,code,corpid,state) values('TRZG01','TRP','100001','供应商');");
                using (new VendorApiStub.VendorApiServer(ls_host + "/"))
                using (w_main_chrome frame = new w_main_chrome())
                {
                    frame.Show();
                    Assert.True(frame.OpenChildWindow("w_bill_zgset", "M", "专柜设置", string.Empty, null, false, frame));
                    w_bill_zgset w = frame.browserContainer1.TabForms.OfType<w_bill_zgset>().Single();
                    // Loads the seeded setting, so the picture command has a counter to work from.
                    Assert.True(w.ue_query(new xdic("id", "TRZG01"), null, true));
                    w.ue_showMenu(); // the sheet puts its buttons and commands on the frame's toolbar
                    frame.toolStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "设置商品图片").PerformClick();
                    w_bill_commodity_picture lw_picture = frame.browserContainer1.TabForms.OfType<w_bill_commodity_picture>().Single();
                    // The loop pumps messages and waits up to 100 rounds of 20 ms for rows to
                    // arrive, and stops as soon as any row is present.
                    for (int i = 0; i < 100 && lw_picture.dw_report.RowCount == 0; i++) { Application.DoEvents(); Thread.Sleep(20); }
                    Assert.Equal("TRZ1", lw_picture.dw_report.GetItemString(1, "code"));
                }
                Program.zg.ExecuteSQLTransaction(clean);
            });
        }

        /// <summary>
        /// The option is turned on and then off through the options dialog. Each time, the dialog
        /// must show the value saved before, and ue_save must follow the new value.
        /// </summary>
        [Fact]
        public void WindowOptionsSetInTheOptionsDialogAreReadByTheWindow()
        {
            Program.zg.ExecuteSQLTransaction("delete from window_config where `window`='w_fox_pur';");
            w_fox_pur w = Open<w_fox_pur>("APP_190112");
            Assert.False(w.ue_save()); // 当前未启用APP权限控制
            bool lb_shown = false;
            foreach (bool lb_on in new[] { true, false })
            {
                bool lb_set = false;
                WithDialog<Form>(d =>
                {
                    // Only the 选项 dialog is handled, and only once per round.
                    if (d.Text != "选项" || lb_set) return;
                    lb_set = true;
                    CheckBox lc_box = (CheckBox)d.Controls.Find("FoxOperatorPur", true).Single();
                    lb_shown = lc_box.Checked;
                    lc_box.Checked = lb_on;
                    d.DialogResult = DialogResult.OK;
                }, () => Assert.True(w.ue_option()));
                // The first round shows the option off, because no row exists. The second round
                // shows it on, as saved in the first round.
                Assert.Equal(!lb_on, lb_shown); // the dialog shows the option as it was saved
                Assert.Equal(lb_on, w.ue_save());
            }
            // After the second round the option is stored as NO.
            Assert.Equal("NO", Get("select group_concat(message) from window_config where `window`='w_fox_pur' and code='FoxOperatorPur'"));
            w.Close();
        }

        /// <summary>
        /// The series sheet opens on its store list. Refresh must count the goods of each category
        /// and store the count. A standard typed into the report must be saved when the next
        /// refresh is answered 是.
        /// </summary>
        [Fact]
        public void SeriesSheetShowsItsStoresAndRefreshCountsTheGoodsOfEachCategory()
        {
            const string clean = "delete from comm_sort where code like 'TR%'; delete from commodity where code like 'TRC%'; delete from sell_data where code like 'TRC%'; delete from percent_sort_set where sort like 'TR%';";
            // Two goods are seeded in category TR01, each with a sale row for store 0001, so
            // refresh is expected to count 2.
            Program.zg.ExecuteSQLTransaction(clean + @"insert into comm_sort(code,name) values('TR','测试大类'),('TR01','测试小类');
                insert into commodity(code,name,main_barcode,unit,nature,price,sort,state) values('TRC1','测试甲','TRC1B','个','单品',2,'TR01','正常'),('TRC2','测试乙','TRC2B','个','单品',2,'TR01','正常');
                insert into sell_data(organ,code,busdate,state) values('0001','TRC1',curdate(),'正常'),('0001','TRC2',curdate(),'正常');");
            w_organ_sort_comms w = Open<w_organ_sort_comms>("APP_190204");
            // The tree must belong to this window, so the rows read from it are this window's
            // store list.
            Assert.Same(w, w.dw_tree.FindForm());
            Assert.Equal("0001", w.dw_tree.GetItemString(1, "code"));
            Button lb_refresh = All(w).OfType<Button>().Single(b => b.Text == "刷新数据");
            Assert.True(lb_refresh.Visible);
            lb_refresh.PerformClick();
            Assert.Equal(2m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("sort='TR01'", 1, w.dw_report.RowCount), "nums"));
            // The count is written with two decimals into the row for store 0001 and category
            // TR01.
            Assert.Equal("2.00", Get("select nums from percent_sort_set where organ='0001' and sort='TR01' and bill_type='门店类别品项数'"));
            // A standard typed in the report is saved when the next refresh is answered 是.
            Type(w.dw_report, w.dw_report.FindRow("sort='TR01'", 1, w.dw_report.RowCount), "integral_line", "5");
            // Every message box on the second refresh is answered Yes, which saves the typed
            // standard before the data is reloaded.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox")) d.DialogResult = DialogResult.Yes; }, () => lb_refresh.PerformClick());
            Assert.Equal("5.00", Get("select integral_line from percent_sort_set where organ='0001' and sort='TR01' and bill_type='门店类别品项数'"));
            // The reloaded report still shows 5, so the value came back from the saved row.
            Assert.Equal(5m, w.dw_report.GetItemDecimal(w.dw_report.FindRow("sort='TR01'", 1, w.dw_report.RowCount), "integral_line"));
            w.Close();
            Program.zg.ExecuteSQLTransaction(clean);
        }
    }
}
