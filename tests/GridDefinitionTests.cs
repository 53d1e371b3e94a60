// Grid definitions hold the columns and objects the windows hand to their grids: sheets that read them close, transfer, pick and design.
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
    [Collection("Program")]
    public class GridDefinitionTests : IClassFixture<BillFixture>
    {
        /// <summary>
        /// Closing the supplier order sheet from the toolbar must dispose it without raising a
        /// UI-thread exception. The menu window must then still open the next sheet as a child of
        /// the same frame.
        /// </summary>
        [Fact]
        public void SupplierOrderSheetClosesFromTheToolbarAndTheNextSheetOpens()
        {
            w_main_chrome frame = new w_main_chrome();
            // The options name w_sys_app as the main window, so after Show the tab container holds
            // one menu window. Single throws if there is none or more than one.
            WithOptions("[Main]\r\nMainWindow=w_sys_app\r\n", () => frame.Show());
            w_sys_app menu = frame.browserContainer1.TabForms.OfType<w_sys_app>().Single();
            Exception thrown = null;
            // Exceptions thrown inside UI event handlers reach Application.ThreadException, not
            // the test, so the handler keeps the last one for the Assert.Null after the click.
            ThreadExceptionEventHandler catcher = (s, e) => thrown = e.Exception;
            Application.ThreadException += catcher;
            try
            {
                Assert.True(menu.OpenChildWindow("w_bill_provider_order", "M", "供应商订货单"), "open1");
                w_bill_provider_order order = frame.browserContainer1.TabForms.OfType<w_bill_provider_order>().Single();
                // StatusStrip derives from ToolStrip, so it is excluded to reach the frame's
                // toolbar. That toolbar's m_close item is then clicked.
                frame.Controls.OfType<ToolStrip>().First(t => !(t is StatusStrip)).Items["m_close"].PerformClick();
                // Pumps pending messages so whatever the click queued runs before the disposal and
                // exception checks.
                Application.DoEvents();
                Assert.Null(thrown);
                Assert.True(order.IsDisposed, "disposed");
                Assert.True(menu.OpenChildWindow("w_bill_orderapply", "M", "订货申请单"));
                Assert.Same(frame, frame.browserContainer1.TabForms.OfType<w_bill_orderapply>().Single().MdiParent);
                Assert.Contains(menu, frame.MdiChildren);
            }
            finally
            {
                // The handler is static, so it is unhooked in finally to stop it catching for
                // later tests. The frame is disposed here even when an assert failed.
                Application.ThreadException -= catcher;
                frame.Dispose();
            }
        }

        /// <summary>
        /// A transfer bill with two lines is saved and verified, which must take each amount out of
        /// the export department and put it into the import one.
        /// </summary>
        [Fact]
        public void TransferBillOfTwoTypedLinesIsSavedVerifiedAndMovesTheStockBetweenTheDepartments()
        {
            // T9001 is not inserted here, so it and its barcode must already exist. Its stock rows
            // and those of T2602 in both departments are deleted, so the checked amounts come from
            // this bill alone.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from sys_depart where code='T26B'; delete from commodity where code='T2602'; delete from cur_stock where code in ('T9001','T2602') and depart in ('000101','T26B');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','T26B','调入部','0001','0001','S2','是');
                insert into commodity(code,name,main_barcode,nature,price,costprice) values('T2602','测试饼干','6900000260022','单品',5,3);"), Program.zg.ErrorMessage);
            w_bill_move w = Open<w_bill_move>("APP_160101");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            Type(w.dw_1, w.dw_1.il_CurrentRow, "export", "000101"); // the new bill under those the window lists on opening
            Type(w.dw_1, w.dw_1.il_CurrentRow, "import", "T26B");
            // Typing the import department also fills imdepart with the same code.
            Assert.Equal("T26B", w.dw_1.GetItemString(w.dw_1.il_CurrentRow, "imdepart"));
            Type(w.dw_2, 1, "code", "6900000090011");
            // The barcode typed into the code cell is replaced by the code of the commodity it
            // belongs to.
            Assert.Equal("T9001", w.dw_2.GetItemString(1, "code"));
            Type(w.dw_2, 1, "amount", "3");
            // NextLine gives the bill its second line, which the typing into row 2 needs.
            NextLine(w.dw_2);
            Type(w.dw_2, 2, "code", "T2602");
            Type(w.dw_2, 2, "amount", "5");
            Assert.True(w.ue_save());
            // Both lines are saved under one head from 000101 to T26B, read back as "2
            // 000101>T26B".
            Assert.Equal("2 000101>T26B", Get("select concat(count(*),' ',max(f.export),'>',max(f.import)) from billdata_chi c join billdata_fath f on f.id=c.id where c.id='" + ls_id + "'"));
            Assert.True(w.ue_verify());
            Assert.True(w.ib_verify);
            // Verifying moved T9001 by 3 and T2602 by 5, negative in 000101 and positive in T26B.
            // Amounts print with three decimals, sorted by department, then code.
            Assert.Equal("000101 T2602 -5.000,000101 T9001 -3.000,T26B T2602 5.000,T26B T9001 3.000", Get("select group_concat(concat(depart,' ',code,' ',amount) order by depart,code) from cur_stock where code in ('T9001','T2602') and depart in ('000101','T26B')"));
            w.Close();
        }

        [Fact]
        public void ScalePluPickerListsTheWeighedGoodsAndTheTickedOnesGetAPlu()
        {
            // Two weighed goods sold by kg: T2603 with main_barcode 26031 and keepday 7, T2604
            // with an empty barcode. Their sh_tld rows are cleared first.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from commodity where code in ('T2603','T2604'); delete from sh_tld where code in ('T2603','T2604');
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,keepday) values('T2603','测试散称苹果','26031','kg','单品',12,8,7),('T2604','测试散称梨','','kg','单品',9,6,5);"), Program.zg.ErrorMessage);
            w_sh_plu w = Open<w_sh_plu>("APP_100109");
            int li_listed = 0;
            // Runs while the button 检索商品 shows the picker. It counts the listed goods, ticks
            // ifchoosed only on T2603 when found, and accepts.
            WithDialog<w_basic_batch>(d =>
            {
                int li_row = d.dw_preview.FindRow("code='T2603'", 1, d.dw_preview.RowCount);
                li_listed = d.dw_preview.RowCount;
                if (li_row > 0) Type(d.dw_preview, li_row, "ifchoosed", "1");
                d.DialogResult = DialogResult.OK;
            }, () => AllButtons(w).First(b => b.Text == "检索商品").PerformClick());
            // Both goods inserted here must be offered, so at least two rows are listed.
            Assert.True(li_listed >= 2);
            int li_plu = w.dw_report.FindRow("code='T2603'", 1, w.dw_report.RowCount);
            Assert.True(li_plu > 0);
            // The ticked good's plu equals its main_barcode 26031, and bzq equals its keepday 7.
            Assert.Equal(26031m, w.dw_report.GetItemDecimal(li_plu, "plu"));
            Assert.Equal(7m, w.dw_report.GetItemDecimal(li_plu, "bzq"));
            // FindRow gives 0 when no row matches, so the unticked T2604 got no PLU line.
            Assert.Equal(0, w.dw_report.FindRow("code='T2604'", 1, w.dw_report.RowCount));
            w.Dispose();
        }

        [Fact]
        public void ReportDesignKeepsTheNewReportsNameAndDrawsTheTickedFields()
        {
            w_report_item w = Open<w_report_item>("APP_190402");
            // The name typed into the dialog's first TextBox becomes the text of t_title in the
            // report.
            WithDialog<w_basic_quick>(d =>
            {
                d.Controls.OfType<TextBox>().First().Text = "测试报表";
                d.DialogResult = DialogResult.OK;
            }, () => AllButtons(w).First(b => b.Text == "1.新建报表").PerformClick());
            Assert.Equal("测试报表", w.dw_report.Describe("t_title.text"));
            // The field list may open empty; a row is inserted then so row 1 exists to type into.
            if (w.dw_1.RowCount == 0) w.dw_1.InsertRow(0);
            Type(w.dw_1, 1, "name", "code");
            Type(w.dw_1, 1, "title", "商品编码");
            Type(w.dw_1, 1, "coltype", "column");
            Type(w.dw_1, 1, "datatype", "char(20)");
            Type(w.dw_1, 1, "ifchoosed", "1");
            // The second field is left unticked, to show that drawing skips it.
            w.dw_1.InsertRow(0);
            Type(w.dw_1, 2, "name", "name");
            Type(w.dw_1, 2, "coltype", "column");
            Type(w.dw_1, 2, "datatype", "char(64)");
            AllButtons(w).First(b => b.Text == "2.绘制报表").PerformClick();
            // Drawing adds a column only for the ticked field and labels it code_t with its title;
            // name, unticked, is not drawn.
            Assert.True(w.dw_report.DataWindowColumnExists("code"));
            Assert.Equal("商品编码", w.dw_report.Describe("code_t.text"));
            Assert.False(w.dw_report.DataWindowColumnExists("name"));
            w.Close();
        }

        [Fact]
        public void ReceiptDetailOpensInTheObjectItsReportNames()
        {
            // One sale line of receipt T26R1 goes into both the day table and the all table. Only
            // the day row carries receid T26C, which the query filters on.
            Assert.True(Program.zg.ExecuteSQLTransaction(@"delete from sell_waste_day where code='T2606'; delete from sell_waste_all where code='T2606';
                insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values(now(),'T26P','T26C','T26R1','单品销售','000101','T2606',2,12);
                insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values(now(),'T26P','admin','T26R1','单品销售','000101','T2606',2,12);"), Program.zg.ErrorMessage);
            w_sell_waste_day w = Open<w_sell_waste_day>("APP_100201");
            // Today to tomorrow for cashier T26C must return just the inserted line.
            Assert.True(w.ue_query(new xdic("startdate", DateTime.Today, "enddate", DateTime.Today.AddDays(1), "receid", "T26C"), null, true));
            Assert.Equal(1, w.dw_report.RowCount);
            // Makes row 1 current, the row whose receipt the right-click menu acts on.
            w.dw_report.ScrollToRow(1);
            string ls_object = null;
            int li_found = 0;
            WithDialog<w_basic_showdetail>(d =>
            {
                ls_object = d.dw_1.DataWindowObject;
                li_found = d.dw_1.FindRow("code='T2606' and receipt='T26R1'", 1, d.dw_1.RowCount);
                d.DialogResult = DialogResult.Cancel;
            }, () => w.RightMenuClicked(new ToolStripMenuItem("小票详情"), EventArgs.Empty));
            Assert.Equal("dw_sell_waste_detail", ls_object);
            Assert.True(li_found > 0);
            w.Close();
        }

        /// <summary>
        /// Walks the control tree depth first, gathering Buttons at any nesting depth. A Button
        /// comes before any Buttons inside it. For form &gt; panel &gt; button, the recursion into
        /// the panel yields the button.
        /// </summary>
        static IEnumerable<Button> AllButtons(Control c) => c.Controls.Cast<Control>().SelectMany(x => (x is Button ? new[] { (Button)x } : new Button[0]).Concat(AllButtons(x)));
    }
}
