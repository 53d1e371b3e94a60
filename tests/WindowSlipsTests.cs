// Slips seen in use (issue 30), each through its window behind the licence check: choosers, report conditions, query-window defaults, generated bills, quick-menu buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    [Collection("Program")]
    public class WindowSlipsTests : IClassFixture<StartPathFixture>
    {
        public WindowSlipsTests()
        {
            Program.appconfig = Program.appconfig ?? new xdic();
            Program.SYS.corpid = "100001";
            if (Program.UserInfo == null) LogIn("admin", "8888");
        }

        /// <summary>A double-click on a cell of a shown grid: the mouse is put on the cell first.</summary>
        static void DoubleClick(n_dwobject dw, int row, string column)
        {
            DataGridView grid = dw.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>())).OfType<DataGridView>().First();
            grid.Columns[column].DisplayIndex = 0; // a column beyond the screen's edge is brought to the front
            Rectangle cell = grid.GetCellDisplayRectangle(grid.Columns[column].Index, row - 1, false);
            Point at = new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2);
            Cursor.Position = grid.PointToScreen(at);
            foreach (int clicks in new[] { 1, 2 })
            {
                Invoke(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, clicks, at.X, at.Y, 0));
                Invoke(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, clicks, at.X, at.Y, 0));
                Invoke(grid, clicks == 1 ? "OnClick" : "OnDoubleClick", EventArgs.Empty);
                Application.DoEvents();
            }
        }

        static void Invoke(Control c, string as_method, EventArgs e) => c.GetType().GetMethod(as_method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { e is MouseEventArgs ? typeof(MouseEventArgs) : typeof(EventArgs) }, null).Invoke(c, new object[] { e });

        [Fact]
        public void CashierRightsBillTakesTheCashiersChosenFirstAndOnlyOnce()
        {
            Assert.True(Program.zg.ExecuteSQLTransaction("delete from receiver where code like 'TW1%'; insert into receiver(code,name) values('TW11','收银员一'),('TW12','收银员二');"), Program.zg.ErrorMessage);
            w_bill_receiver_pur w = Open<w_bill_receiver_pur>("APP_100106");
            Assert.True(w.ue_addtive());
            string ls_id = w.is_billid;
            void Choose(string as_codes, int row, string column) => WithDialog<w_basic_choose>(d =>
            {
                for (int i = 1; i <= d.dw_1.RowCount; i++) d.dw_1.SetItem(i, "ifchoosed", ("," + as_codes + ",").Contains("," + d.dw_1.GetItemString(i, "code") + ",") ? 1 : 0);
                d.DialogResult = DialogResult.OK;
            }, () => DoubleClick(w.dw_2, row, column));
            Choose("TW11", 1, "code");
            Choose("TW11,TW12", 1, "code");
            Assert.Equal("TW11,TW12", string.Join(",", Enumerable.Range(1, w.dw_2.RowCount).Select(i => w.dw_2.GetItemString(i, "code")).Where(c => !string.IsNullOrEmpty(c))));
            // the first function of the list alone
            Choose("13", w.dw_2.FindRow("code='TW11'", 1, w.dw_2.RowCount), "provider_list");
            Assert.Equal("13", w.dw_2.GetItemString(w.dw_2.FindRow("code='TW11'", 1, w.dw_2.RowCount), "provider_list"));
            Assert.True(w.ue_save(), Program.zg.ErrorMessage);
            Assert.Equal("2", Get("select count(*) from adjust_chi where id='" + ls_id + "'"));
            w.Close();
            Program.zg.ExecuteSQLTransaction("delete from receiver where code like 'TW1%'; delete from adjust_chi where id='" + ls_id + "'; delete from adjust_fath where id='" + ls_id + "';");
        }
    }
}
