/*
 * Tab-page form of the supplier screen: dw_1 shares data with the list grid, gets one blank row,
 * and is the only grid shown; the query window is set before the base initialization runs.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_datum_provider_tab : w_basic_tabpage
    {
        public w_datum_provider_tab()
        {
        }

        public override void ue_initializtion()
        {
            is_query_window = "dw_datum_commodity_query";
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_datum_provider";
            dw_tree.DataWindowObject = "dw_datum_provider_list";
            dw_1.ShareData(dw_tree);
            dw_1.InsertRow(0);
            dw_2.Visible = false;
            dw_3.Visible = false;
            dw_4.Visible = false;
            dw_1.BringToFront();
        }
    }
}
