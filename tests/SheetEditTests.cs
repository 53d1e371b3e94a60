// Edits a user leaves in a sheet: Esc in a bill's cell, a click that opens a line's cell before 保存, a page change before a record's first save.
using System;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    [Collection("Program")]
    public class SheetEditTests : IClassFixture<BillFixture>, IDisposable
    {
        const string Clean = @"delete from commodity where code like 'H2G%'; delete from provider where code='H2P'; delete from contract_organ where id in (select id from contract where provider='H2P'); delete from contract where provider='H2P'; delete from sys_depart where code='H2D';
            delete from billdata_fath where id in (select id from billdata_chi where code like 'H2G%'); delete from billdata_chi where code like 'H2G%'; delete from account where code like 'H2G%'; delete from cur_stock where code like 'H2G%';
            delete from check_fath where id in (select id from check_chi where code like 'H2G%'); delete from check_chi where code like 'H2G%';";

        public SheetEditTests()
        {
            Program.CurrentOrgan = Program.branch_id = Program.SYS.organ = Program.SYS.organ_code = "0001";
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into commodity(code,name,main_barcode,unit,nature,price,costprice,provider) values('H2G1','测试盐','6900000021011','袋','单品',5,3,'H2P'),('H2G2','测试糖','6900000021028','袋','单品',8,6,'H2P'),('H2G3','测试醋','6900000021035','瓶','单品',9,7,'H2P');
                insert into provider(code,name,jyfs) values('H2P','测试调料','经销'); insert into contract(id,corpid,provider,begindate,enddate,verifier) values('H2HT','100001','H2P','2000-01-01','2099-12-31','admin');
                insert into sys_depart(corpid,code,name,organ_code,organ,nature,grade) values('100001','H2D','调料部','0001','0001','S2','是');"), Program.zg.ErrorMessage);
        }

        public void Dispose() => Program.zg.ExecuteSQLTransaction(Clean);

        [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr display);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern int XSetInputFocus(IntPtr display, IntPtr window, int revert_to, IntPtr time);
        [System.Runtime.InteropServices.DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
        [System.Runtime.InteropServices.DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool down, IntPtr delay);
        [System.Runtime.InteropServices.DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool down, IntPtr delay);

        static void Pump(int ai_ms)
        {
            for (int i = 0; i < ai_ms / 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
        }

        /// <summary>A click on a cell of a shown grid, then a click of the X server's mouse (button 1 left, 3 right) on it, as a user's second click reaches the grid (it opens the cell's edit under Mono).</summary>
        static IntPtr SecondClick(n_dwobject dw, int row, string column, uint button)
        {
            IntPtr ld_display = XOpenDisplay(IntPtr.Zero);
            Assert.NotEqual(IntPtr.Zero, ld_display);
            DataGridView grid = dw.Controls.OfType<DataGridView>().Single();
            ClickCell(dw, row, column); // in sight, so that the mouse finds it
            Pump(200);
            System.Drawing.Rectangle lr_cell = grid.RectangleToScreen(grid.GetCellDisplayRectangle(grid.Columns[column].Index, row - 1, false));
            XTestFakeMotionEvent(ld_display, -1, lr_cell.X + lr_cell.Width / 2, lr_cell.Y + lr_cell.Height / 2, IntPtr.Zero);
            XTestFakeButtonEvent(ld_display, button, true, IntPtr.Zero);
            XTestFakeButtonEvent(ld_display, button, false, IntPtr.Zero);
            XFlush(ld_display);
            Pump(300);
            Assert.True(grid.IsCurrentCellInEditMode);
            return ld_display;
        }

        /// <summary>A click of the X server's mouse on a cell of a shown grid, then a double-click, each reaching what lies there then as a user's (the cell's edit, once a click has opened it); answer answers the dialogs they show (from a timer: they show while the events are pumped, where no Idle runs).</summary>
        internal static void ClickThenDoubleClick(n_dwobject dw, int row, string column, Action<Form> answer)
        {
            IntPtr ld_display = XOpenDisplay(IntPtr.Zero);
            DataGridView grid = dw.Controls.OfType<DataGridView>().Single();
            System.Drawing.Rectangle lr_cell = grid.RectangleToScreen(grid.GetCellDisplayRectangle(grid.Columns[column].Index, row - 1, false));
            XTestFakeMotionEvent(ld_display, -1, lr_cell.X + lr_cell.Width / 2, lr_cell.Y + lr_cell.Height / 2, IntPtr.Zero);
            using (Timer lt_answer = new Timer { Interval = 100 })
            {
                lt_answer.Tick += (s, e) => { foreach (Form d in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList()) answer(d); };
                lt_answer.Start();
                foreach (int li_presses in new[] { 1, 2 })
                {
                    for (int i = 0; i < li_presses; i++) { XTestFakeButtonEvent(ld_display, 1, true, IntPtr.Zero); XTestFakeButtonEvent(ld_display, 1, false, IntPtr.Zero); }
                    XFlush(ld_display);
                    Pump(700); // past the double-click time: the click and the double-click stay apart
                }
            }
        }

        /// <summary>A second click on a cell of a shown grid, then Esc on the X server's keyboard: the keys reach the grid's edit as a user's do (a message sent to the edit takes another path).</summary>
        static void ClickAndEsc(n_dwobject dw, int row, string column)
        {
            IntPtr ld_display = SecondClick(dw, row, column, 1);
            XSetInputFocus(ld_display, dw.FindForm().Handle, 2, IntPtr.Zero); // the keyboard is the sheet's, as after a user's click on it
            XFlush(ld_display);
            Pump(100);
            uint li_esc = XKeysymToKeycode(ld_display, (IntPtr)0xff1b);
            XTestFakeKeyEvent(ld_display, li_esc, true, IntPtr.Zero);
            XTestFakeKeyEvent(ld_display, li_esc, false, IntPtr.Zero);
            XFlush(ld_display);
            Pump(300);
        }

        /// <summary>A new bill of the window of a menu row, shown, with its head's items and three lines (2 each of H2G1..H2G3) entered by Enter.</summary>
        static T ThreeLines<T>(string as_module, params string[] as_head) where T : w_basic_bill
        {
            T w = Open<T>(as_module);
            w.Bounds = new System.Drawing.Rectangle(0, 0, 1000, 700);
            w.Activate();
            Assert.True(w.ue_addtive());
            for (int i = 0; i < as_head.Length; i += 2) Type(w.dw_1, 1, as_head[i], as_head[i + 1]);
            foreach (string ls_code in new[] { "H2G1", "H2G2", "H2G3" })
            {
                Type(w.dw_2, w.dw_2.RowCount, "code", ls_code);
                Type(w.dw_2, w.dw_2.RowCount, "amount", "2");
                NextLine(w.dw_2);
            }
            return w;
        }

        [Fact]
        public void EscInALinesCellLeavesTheLine()
        {
            w_bill_itembuy w = ThreeLines<w_bill_itembuy>("APP_150207", "provider", "H2P", "import", "H2D");
            ClickAndEsc(w.dw_2, 1, "code");
            Assert.False(w.dw_2.Controls.OfType<DataGridView>().Single().IsCurrentCellInEditMode);
            Assert.True(w.ue_save());
            Assert.Equal("H2G1 2.000,H2G2 2.000,H2G3 2.000", Get("select group_concat(concat(code,' ',amount) order by code) from billdata_chi where id='" + w.is_billid + "'"));
            w.Close();
        }

        [Fact]
        public void SecondClickOnALinesIdKeepsTheLineInTheBill()
        {
            w_bill_itembuy w = ThreeLines<w_bill_itembuy>("APP_150207", "provider", "H2P", "import", "H2D");
            SecondClick(w.dw_2, 1, "id", 1);
            Assert.True(w.ue_save());
            Assert.Equal("H2G1,H2G2,H2G3", Get("select group_concat(code order by code) from billdata_chi where id='" + w.is_billid + "'"));
            Assert.True(w.ue_verify());
            Assert.Equal("3", Get("select count(*) from account where billid='" + w.is_billid + "'"));
            w.Close();
        }

        [Fact]
        public void RightClickOnALinesGoodsCodeLetsTheCountSheetSave()
        {
            w_bill_check w = ThreeLines<w_bill_check>("APP_160118", "import", "H2D");
            SecondClick(w.dw_2, 1, "code", 3);
            Assert.True(w.ue_save());
            Assert.Equal("H2G1,H2G2,H2G3", Get("select group_concat(code order by code) from check_chi where id='" + w.is_billid + "'"));
            w.Close();
        }

        [Fact]
        public void ContractKeepsItsStoresWhenAPageIsChosenBeforeTheFirstSave()
        {
            w_datum_contract_jy w = Open<w_datum_contract_jy>("APP_140102");
            Assert.True(w.ue_addtive());
            Type(w.dw_1, w.dw_1.il_CurrentRow, "provider", "H2P");
            string ls_stores = Get("select count(*) from sys_organ where state='正常'");
            w.tabControl1.SelectedTab = w.tabControl1.TabPages.Cast<TabPage>().Single(p => p.Text == "合同费用");
            Assert.Equal(ls_stores, w.dw_3.RowCount.ToString());
            Assert.True(w.ue_save());
            Assert.Equal(ls_stores, Get("select count(*) from contract_organ where id='" + w.is_billid + "'"));
            w.Close();
        }
    }
}
