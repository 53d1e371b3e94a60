// Bill lines typed where a user types them: pick-up goods under 商品编码 (also where Enter leaves the cursor) and 查询 of pick-up bills, points rules of a category and their search,
// a corrected contract fee keeping its dates, a customer order costed at the customer's price; a goods code left in a new line's cell at 保存;
// letters typed into a line's 数量 refused, kept in the cell and not saved.
using System;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>The super user signed in; goods H8G1, categories H8S1/H8S101, supplier H8P1 with contract H8HT1 and its fee H8KD1, customer H8C001 with its price of H8G1.</summary>
    public class BillLineFixture : IDisposable
    {
        /// <summary>
        /// Deletes every fixture row by its 'H8' prefix in each table the fixture seeds. It runs at
        /// the head of the seeding transaction, so rows left by an earlier run can't collide with
        /// the inserts, and it runs again in Dispose. Rows the tests add under 'K6' or 'K7' are
        /// outside it; each test deletes those itself.
        /// </summary>
        const string Clean = @"delete from commodity where code like 'H8%'; delete from comm_sort where code like 'H8%'; delete from vip_integral_set where sort like 'H8%'; delete from provider where code like 'H8%';
            delete from contract where id like 'H8%'; delete from contract_fee where id like 'H8%'; delete from batch_client where code like 'H8%'; delete from client_comm where client like 'H8%'; delete from sys_depart where code like 'H8%';";

        /// <summary>
        /// Signs in first, because the seeding below goes through Program.zg, which the tests
        /// share.
        /// </summary>
        public BillLineFixture()
        {
            SignIn();
            Program.QueryInfo = Program.QueryInfo ?? new xdic(); // as Program keeps the query windows' values after sign-in
            // Clean and all inserts run as one transaction, and the assert shows
            // Program.zg.ErrorMessage if it fails. H8G1's costprice 6 and H8C001's client_comm
            // price 8 are the numbers the customer order test checks.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,main_barcode,nature,provider,price,memprice,costprice,state) values('H8G1','提货测试米','6900000088011','单品','H8P1',10,9,6,'正常');
                insert into comm_sort(code,name) values('H8S1','测试积分类'),('H8S101','测试积分小类');
                insert into provider(code,corpid,name,jyfs) values('H8P1','100001','测试合同厂','经销');
                insert into contract(id,corpid,provider) values('H8HT1','100001','H8P1');
                insert into contract_fee(kd,id,no,code,item,amount,sum_pay,paystyle,startdate,enddate) values('H8KD1','H8HT1','1','F01','进场费',500,500,'现金','2030-01-01','2030-12-31');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature) values('100001','H8DP','提货测试部','0001','0001','S2');
                insert into batch_client(code,name) values('H8C0','测试客户'),('H8C001','测试客户分店');
                insert into client_comm(client,organ,code,price) values('H8C001','0001','H8G1',8);"), Program.zg.ErrorMessage);
        }

        /// <summary>
        /// The result of the cleanup isn't asserted, so a failed delete doesn't fail the run.
        /// </summary>
        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);
    }

    /// <summary>
    /// Tests in the "Program" collection don't run in parallel with each other, which matters
    /// because they share the static Program state.
    /// </summary>
    [Collection("Program")]
    public class BillLineTests : IClassFixture<BillLineFixture>
    {
        [Fact]
        public void PickUpGoodsTypedUnderTheirCodeAreLookedUpAndAnUnknownCodeIsRefused()
        {
            w_bill_thk w = Open<w_bill_thk>("APP_170108"); // 会员提货设置
            Assert.True(w.ue_addtive());
            // The column is looked up by its shown title 商品编码, and the name Titled returns is then
            // passed to Type.
            string ls_code = Titled(w.dw_2, "商品编码");
            Type(w.dw_2, 1, ls_code, "H8XX");
            // The ?? treats a null cell and an empty one the same, so an unknown code passes
            // whether the cell was cleared or never set.
            Assert.Equal(string.Empty, w.dw_2.GetItemString(1, "code") ?? string.Empty);
            Type(w.dw_2, 1, ls_code, "H8G1");
            // Code and name are joined so that one assert checks the lookup filled both.
            Assert.Equal("H8G1 提货测试米", w.dw_2.GetItemString(1, "code") + " " + w.dw_2.GetItemString(1, "name"));
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // The pop_info row appears only after ue_verify. Its depart H8DP is the department the
            // fixture created.
            Assert.Equal("会员提货设置", Get("select bill_type from pop_info where id='" + w.is_billid + "' and depart='H8DP' and code='H8G1'"));
            Program.zg.ExecuteSQLTransaction(string.Format("delete from pop_info where id='{0}'; delete from adjust_chi where id='{0}'; delete from adjust_fath where id='{0}';", w.is_billid));
            w.Close();
        }

        [Fact]
        public void PickUpGoodsTypedWhereEnterLeavesTheCursorAreSaved()
        {
            // These goods are seeded here rather than in the fixture and are removed with 'K6%' at
            // the end.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into commodity(code,name,main_barcode,nature,price,state) values('K6G1','提货甲','6900000066011','单品',10,'正常'),('K6G2','提货乙','6900000066028','单品',12,'正常');"), Program.zg.ErrorMessage);
            w_bill_thk w = Open<w_bill_thk>("APP_170108"); // 会员提货设置
            Assert.True(w.ue_addtive());
            Type(w.dw_2, 1, Titled(w.dw_2, "商品编码"), "K6G1");
            NextLine(w.dw_2);
            PressEnter(w.dw_2, "K6G2");
            Assert.True(w.ue_save());
            // group_concat ordered by code must give exactly both codes, so a missing line or an
            // extra one fails.
            Assert.Equal("K6G1,K6G2", Get("select group_concat(code order by code) from adjust_chi where id='" + w.is_billid + "'"));
            Program.zg.ExecuteSQLTransaction(string.Format("delete from adjust_chi where id='{0}'; delete from adjust_fath where id='{0}'; delete from commodity where code like 'K6%';", w.is_billid));
            w.Close();
        }

        [Fact]
        public void GoodsCodeLeftInANewLinesCellAtSaveIsLookedUpAsEnterWould()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into commodity(code,name,main_barcode,nature,price,costprice,state) values('K7G1','留码甲','6900000077011','单品',10,6,'正常'),('K7G2','留码乙','6900000077028','单品',12,8,'正常');"), Program.zg.ErrorMessage);
            w_bill_check w = Open<w_bill_check>("APP_160118"); // 商品实盘单
            // The single DataGridView inside dw_2 lets the test type into a cell without pressing
            // Enter.
            DataGridView grid = w.dw_2.Controls.OfType<DataGridView>().Single();
            // The first pass uses a known code (K7G2) and the second an unknown one (K7XX). Each
            // pass starts a fresh bill with ue_addtive.
            foreach (string ls_code in new[] { "K7G2", "K7XX" })
            {
                Assert.True(w.ue_addtive());
                // The department typed here is what the final query uses (import='H8DP') to find
                // the saved bills.
                Type(w.dw_1, w.dw_1.il_CurrentRow, "import", "H8DP");
                foreach (string ls_line in new[] { "H8G1", "K7G1" })
                {
                    // RowCount addresses the last row, which is the empty line NextLine added on
                    // the previous pass.
                    Type(w.dw_2, w.dw_2.RowCount, "code", ls_line);
                    Type(w.dw_2, w.dw_2.RowCount, "amount", "2");
                    NextLine(w.dw_2);
                }
                // Row 3 is the new line left after the two typed lines.
                ClickCell(w.dw_2, 3, "code");
                // BeginEdit(true) opens the editor and selects its text. Setting Text then
                // replaces it without committing the cell.
                Assert.True(grid.BeginEdit(true));
                grid.EditingControl.Text = ls_code; // typed, no Enter
                Assert.Equal(ls_code == "K7G2", w.ue_save()); // an unknown code is refused (无效的商品编号)
                // The name is filled only when the left-over code was looked up, so it is empty
                // for K7XX.
                Assert.Equal(ls_code == "K7G2" ? "留码乙" : string.Empty, w.dw_2.GetItemString(3, "name") ?? string.Empty);
            }
            // Only the K7G2 pass saves, so the result is three codes. Had the K7XX bill saved too,
            // H8G1 and K7G1 would appear twice.
            Assert.Equal("H8G1,K7G1,K7G2", Get("select group_concat(code order by code) from check_chi where id in (select id from check_fath where import='H8DP')"));
            Program.zg.ExecuteSQLTransaction("delete from check_chi where id in (select id from check_fath where import='H8DP'); delete from check_fath where import='H8DP'; delete from commodity where code like 'K7%';");
            w.Dispose();
        }

        [Fact]
        public void LettersTypedIntoALinesQuantityAreRefusedAndKeptInTheCellUntilANumberIsTyped()
        {
            w_bill_check w = Open<w_bill_check>("APP_160118"); // 商品实盘单
            DataGridView grid = w.dw_2.Controls.OfType<DataGridView>().Single();
            int li_boxes = 0;
            // Only message boxes captioned 数据窗口 are counted and dismissed with OK. The counter
            // shows how many refusals came up.
            WithDialog<Form>(d => { if (d.GetType().Name.Contains("MessageBox") && d.Text == "数据窗口") { li_boxes++; d.DialogResult = DialogResult.OK; } }, () =>
            {
                Assert.True(w.ue_addtive());
                Type(w.dw_1, w.dw_1.il_CurrentRow, "import", "H8DP");
                Type(w.dw_2, 1, "code", "H8G1");
                ClickCell(w.dw_2, 1, "amount");
                PressEnter(w.dw_2, "abc");
                // One message so far. Row 1, column amount is still current, and the editor still
                // holds "abc".
                Assert.Equal("1 1:amount abc", li_boxes + " " + w.dw_2.il_CurrentRow + ":" + w.dw_2.is_CurrentColumn + " " + grid.EditingControl?.Text); // a message; the cell keeps its text and the focus
                Assert.False(w.ue_save());
                // Saving raises a second message, keeps the text, and writes no check_chi row.
                Assert.Equal("2 abc 0", li_boxes + " " + grid.EditingControl?.Text + " " + Get("select count(*) from check_chi where id='" + w.is_billid + "'"));
                grid.EditingControl.Text = "2"; // typed over
                // PressEnter without text commits the "2" already in the editor.
                PressEnter(w.dw_2);
                Assert.True(w.ue_save());
            });
            // The quantity is stored with three decimals, so 2 reads back as 2.000.
            Assert.Equal("H8G1 2.000", Get("select concat_ws(' ',code,amount) from check_chi where id='" + w.is_billid + "'"));
            Program.zg.ExecuteSQLTransaction(string.Format("delete from check_chi where id='{0}'; delete from check_fath where id='{0}';", w.is_billid));
            w.Close();
        }

        [Fact]
        public void PickUpSettingsQueryListsOnlyItsOwnBills()
        {
            // Three bills of different bill_type are dated today, so a default query would find
            // all three unless it filters by type.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into adjust_fath(id,corpid,organ_code,bill_type,busdate) values('K6TH1','100001','0001','会员提货设置',curdate()),('K6TJ1','100001','0001','商品售价变更单',curdate()),('K6MZ1','100001','0001','商品买赠促销单',curdate());"), Program.zg.ErrorMessage);
            w_bill_thk w = Open<w_bill_thk>("APP_170108"); // 会员提货设置
            Assert.True(QueryInDialog(w, new xdic()));
            // Only ids starting with K6 are kept, so other bills in the database don't affect the
            // result, which must be K6TH1 alone.
            Assert.Equal("K6TH1", string.Join(",", Enumerable.Range(1, w.dw_tree.RowCount).Select(r => w.dw_tree.GetItemString(r, "id")).Where(id => id.StartsWith("K6"))));
            Program.zg.ExecuteSQLTransaction("delete from adjust_fath where id like 'K6%';");
            w.Close();
        }

        [Fact]
        public void CategoryPointsBillIsSavedAsItsTypeAndListedInThePointsBillReport()
        {
            w_bill_integral_sort w = Open<w_bill_integral_sort>("APP_170109"); // 卡类-类别积分设置
            Assert.True(w.ue_addtive());
            // The bill id is kept because the window is closed before the report is checked.
            string ls_id = w.is_billid;
            Type(w.dw_1, w.dw_1.il_CurrentRow, "type", "GOLD");
            Type(w.dw_2, 1, "code", "H8S1");
            Type(w.dw_2, 1, "integral", "2");
            Assert.True(w.ue_save());
            w.Close();
            w_repo_bill_integral r = Open<w_repo_bill_integral>("APP_170114"); // 积分单据报表
            Assert.True(QueryInDialog(r, new xdic("startdate", DateTime.Today, "enddate", DateTime.Today)));
            // FindRow returns a row above 0 only when the saved bill is in today's report.
            int li_row = r.dw_report.FindRow("id='" + ls_id + "'", 1, r.dw_report.RowCount);
            Assert.True(li_row > 0);
            Assert.Equal("卡类-类别积分设置", r.dw_report.GetItemString(li_row, "bill_type"));
            Program.zg.ExecuteSQLTransaction(string.Format("delete from adjust_chi where id='{0}'; delete from adjust_fath where id='{0}';", ls_id));
            r.Close();
        }

        [Fact]
        public void PointsSearchGivesTheNewCategoriesOfTheTypedLengthTheTypedLineAndPoints()
        {
            w_vip_integral_set w = Open<w_vip_integral_set>("APP_170161"); // 会员积分设置
            // Organ 0001 is selected first, and the saved rows are expected under that organ.
            ClickCell(w.dw_tree, w.dw_tree.FindRow("code='0001'", 1, w.dw_tree.RowCount), "code");
            WithDialog<Form>(d =>
            {
                // The handler acts only on the 查询条件 dialog, and returns at once if that dialog
                // already has OK, so the conditions are typed a single time.
                if (d.Text != "查询条件" || d.DialogResult == DialogResult.OK) return;
                n_dwobject q = (n_dwobject)d.Controls.Find("dw_query", true)[0];
                // Category prefix H8 with length 4 matches H8S1 (4 characters) but not H8S101 (6),
                // which is why only one row is expected.
                foreach (string[] kv in new[] { new[] { "商品类别", "H8" }, new[] { "类别长度", "4" }, new[] { "消费金额", "100" }, new[] { "积分", "2" } }) Type(q, 1, Titled(q, kv[0]), kv[1]);
                d.DialogResult = DialogResult.OK;
            }, () => Press(w, "自动检索新类别"));
            Assert.True(w.ue_save());
            // Each row reads organ:sort:spending line:points, so one row 0001:H8S1:100.00:2.00
            // confirms the length filter and both typed values.
            Assert.Equal("0001:H8S1:100.00:2.00", Get("select group_concat(concat(organ,':',sort,':',integral_line,':',integral) order by sort) from vip_integral_set where sort like 'H8%'"));
            w.Close();
        }

        [Fact]
        public void CorrectedContractFeeKeepsItsPaymentStyleAndDates()
        {
            w_bill_contract_fee_modify w = Open<w_bill_contract_fee_modify>("APP_140106"); // 合同费用更正单
            Assert.True(w.ue_addtive());
            // Typing the contract id H8HT1 raises a w_basic_batch dialog. The handler ticks the
            // fee whose contract_kd is H8KD1 and accepts.
            WithDialog<w_basic_batch>(d =>
            {
                Type(d.dw_preview, d.dw_preview.FindRow("contract_kd='H8KD1'", 1, d.dw_preview.RowCount), "ifchoosed", "1");
                d.DialogResult = DialogResult.OK;
            }, () => Type(w.dw_2, 1, "billid", "H8HT1"));
            Type(w.dw_2, 1, "amount", "600");
            Type(w.dw_2, 1, "sum_pay", "600");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // Only sum_pay changes to 600. The payment style 现金 and the 2030 dates must stay as
            // the fixture seeded them.
            Assert.Equal("600.00 现金 2030-01-01 2030-12-31", Get("select concat_ws(' ',sum_pay,paystyle,startdate,enddate) from contract_fee where kd='H8KD1'"));
            Program.zg.ExecuteSQLTransaction(string.Format("delete from contract_fee_chi where id='{0}'; delete from adjust_fath where id='{0}';", w.is_billid));
            w.Close();
        }

        [Fact]
        public void CustomerOrderLinesAreCostedAtTheCustomersPrice()
        {
            w_bill_clientorder w = Open<w_bill_clientorder>("APP_130203"); // 客户订货申请单
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            // The customer goes in dw_1's provider column, and the fixture's client price applies
            // to it.
            Type(w.dw_1, 1, "provider", "H8C001");
            Type(w.dw_1, 1, "import", "H8DP");
            Type(w.dw_2, 1, "code", "H8G1");
            Type(w.dw_2, 1, "amount", "5");
            Assert.True(w.ue_save());
            Assert.True(w.ue_verify());
            // 5 units at the customer price 8 give sum_sell 40. Cost uses H8G1's costprice 6, so 5
            // × 6 = 30. client_price is rounded to match "8.00".
            Assert.Equal("8.00 40.00 30.00", Get("select concat_ws(' ',round(client_price,2),sum_sell,sum_cost) from billdata_chi where id='" + ls_id + "' and code='H8G1'"));
            Program.zg.ExecuteSQLTransaction("delete from billdata_chi where id='" + ls_id + "'; delete from billdata_fath where id='" + ls_id + "';");
            w.Close();
        }
    }
}
