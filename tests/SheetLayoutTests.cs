// Sheets in the main frame as a user meets them (issue 56, 1-4): the buttons a sheet takes off stay off the frame's toolbar, and the grids of 商品资料(分页), 加工商品资料 and 门店信息 are in sight once the sheet is maximized.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    [Collection("Program")]
    public class SheetLayoutTests
    {
        public SheetLayoutTests()
        {
            SignIn();
            Program.GetWebAppMenu();
        }

        /// <summary>The main frame shown with its menu sheet, and fn run on it.</summary>
        static void InFrame(Action<w_main_chrome> fn)
        {
            w_main_chrome frame = new w_main_chrome();
            WithOptions("[Main]\r\nMainWindow=w_sys_app\r\n", () => frame.Show());
            try { fn(frame); }
            finally { frame.Dispose(); }
        }

        /// <summary>The sheet of the menu row of that window, opened from the menu sheet and maximized, as a user does.</summary>
        static T FromMenu<T>(w_main_chrome frame) where T : Form
        {
            w_sys_app menu = frame.browserContainer1.TabForms.OfType<w_sys_app>().Single();
            menu.ue_refresh();
            Assert.True(menu.OpenMenu(menu.tv_menu.Nodes.Cast<TreeNode>().SelectMany(a => a.Nodes.Cast<TreeNode>()).SelectMany(f => f.Nodes.Cast<TreeNode>()).First(n => ((xdic)n.Tag).GetString("window") == typeof(T).Name)));
            T w = frame.browserContainer1.TabForms.OfType<T>().Single();
            w.WindowState = FormWindowState.Maximized;
            Application.DoEvents();
            return w;
        }

        [Fact]
        public void FrameLeavesOffTheButtonsASheetTakesOff()
        {
            InFrame(frame =>
            {
                ToolStripItemCollection bar = frame.toolStrip.Items;
                w_datum_commodity_cardtab card = FromMenu<w_datum_commodity_cardtab>(frame); // a view: no 新增/保存/删除
                Assert.True(bar["m_query"].Available);
                Assert.False(bar["m_new"].Available || bar["m_save"].Available || bar["m_delete"].Available);
                card.ue_setMenu("m_delete", "visible", "true");
                Assert.False(bar["m_delete"].Available);
                FromMenu<w_bill_stock_prop>(frame); // 常备库存设置单: no 取消审核
                Assert.True(bar["m_new"].Available && bar["m_verify"].Available);
                Assert.False(bar["m_cancel"].Available);
            });
        }
    }
}
