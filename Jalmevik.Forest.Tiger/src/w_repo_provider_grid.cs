/*
 * Opens the dw_repo_commodity_grid report over the commodity table with the commodity query
 * window, set after the base initialization, and adds m_savexls to the menu items.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_provider_grid : w_basic_zgreport
    {
        public w_repo_provider_grid()
        {
            is_MenuItems += ",m_savexls";
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "commodity";
            is_query_window = "dw_datum_commodity_query";
            dw_report.DataWindowObject = "dw_repo_commodity_grid";
        }
    }
}
