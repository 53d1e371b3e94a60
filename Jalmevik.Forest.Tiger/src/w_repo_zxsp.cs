/*
 * Opens the dw_repo_zxsp report over cur_stock with the top panel hidden, and adds two entries to
 * the base menu.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing.Drawing2D;

    class w_repo_zxsp : w_basic_zgreport
    {
        public w_repo_zxsp()
        {
            DataWindowClearDate = "NO";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = false;
        }

        public override void ue_initializtion()
        {
            this.DSTable = "cur_stock";
            is_query_window = "dw_repo_zxsp_query";
            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_zxsp";
        }

        public override List<xdic> CreateMenuList(string as_menu)
        {
            // Appends m_movetoacc and m_accepttoadjust with their display titles after the base
            // entries. The base list must not be null, since Add is called on it.
            List<xdic> menus = null;
            menus =  base.CreateMenuList(as_menu);
            xdic menu = new xdic
            {
                { "name", "m_movetoacc"},
                { "title", "商品清退"}
            };
            menus.Add(menu);
            menu = new xdic
            {
                { "name", "m_accepttoadjust"},
                { "title", "商品撤柜"}
            };
            menus.Add(menu);
            return menus;
        }
    }
}
