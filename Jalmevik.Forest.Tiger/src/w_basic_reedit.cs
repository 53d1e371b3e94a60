/*
 * Makes the report sheet an editable list. It adds the new and save menu items and removes sort,
 * custom and query. It hides the top panel and lists rows as it opens. After each successful
 * refresh, it makes the grid writable.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    public class w_basic_reedit : w_basic_report  
    {
        public w_basic_reedit()
        {
            is_MenuItems += ",m_new,m_save,";
            RemoveMenu(",m_sort,m_custom,m_query,");

        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            panel1.Visible = false;
            dw_report.Location = new System.Drawing.Point(10, 6);
        }

        public override void LoadDataWindowData(object obj1)
        {
            // The sheet offers no 查询: the rows of its own where (is_sql_where) are listed as it opens.
            ue_query(is_sql_where, null, true);
        }

        public override bool ue_refresh()
        {
            if (!base.ue_refresh())
                return false;

            // Readonly is lifted only when both library and object are set; otherwise the grid
            // stays as the base refresh left it.
            if (dw_report.LibraryList != string.Empty  && dw_report.DataWindowObject !=string.Empty)
                dw_report.Modify("datawindow.Readonly='no'");

            return true;
        }
    }
}
