/*
 * Provides the maintenance window for kd_depart_set, where each department code gets a kd_code and
 * kd_name. Initialization binds the grid to dw_kd_depart_set and inserts a row for every
 * sys_depart entry with state 正常 and grade 是 that is not yet listed. Adding rows needs the 'A'
 * permission from uf_pur and a window that is not read-only. Adding and refreshing switch the
 * DataWindow to editable, and any edited cell enables the save menu item.
 */
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Jalmevik.Forest.Tiger;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 门店部门设置
    /// </summary>
    class w_kd_depart_set:w_basic_zgreport
    {
        public w_kd_depart_set()
        {
            // 数据窗体本身的SQL隔离机制，可以使用下面的手动隔离方式进行补充处理
            is_sql_where = "   and 1=1             ";

            // 菜单句柄字符串,处理系统菜单时准备用的
            is_MenuItems += ",m_new,m_addtive,m_save,m_delete,m_import,m_savexls,";     // 程序生成不要修改
        }
         /// <summary>
        /// 初始化界面
        /// </summary>
        public override void SetFormLayout()
        {
            // Hides the split container and docks panel1 as a 50-pixel top bar, leaving the grid
            // with only a vertical scroll bar.
            splitContainer1.Visible = false;
            panel1.Parent = this;
            panel1.Height = 50;
            panel1.Dock = DockStyle.Top;
 
            dw_report.ScrollBars = DataWindowScrollBars.Vertical;
            dw_report.Visible = true; txtInput.Visible = false;

            label1.Text = "警告:请不要轻易修改配置!";
            label1.Top = 15;
            QuickBox.Visible = false;
        }
        /// <summary>
        /// 增行操作
        /// </summary>
        /// <returns></returns>
        public override bool ue_addtive()
        {
            // 用户权限管理
            bool lb_return = false;
            int ll_findRow = 0;
            string ls_auth = string.Empty;
            // A failed permission check shows ls_auth only when it holds a message; otherwise it
            // returns false silently.
            lb_return = uf_pur("A", ref ls_auth);
            if (!lb_return)
            {
                if (ls_auth != string.Empty) MessageBox.Show(ls_auth, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            else
            {
                if (GetReadOnly()) return false;

                lb_return = base.ue_addtive();

                // 数据窗体可编辑
                dw_report.Modify("datawindow.Readonly='no'");

                // After the base adds a row, the first row with a null or empty code gets focus on
                // its code column so it can be typed in; the > 0 check skips this when no row
                // matches.
                ll_findRow = dw_report.FindRow("isnull(code) or code=''", 1, dw_report.RowCount);

                if (ll_findRow > 0)
                {
                    dw_report.ScrollToRow(ll_findRow);
                    dw_report.SetColumn("code");
                }

                return lb_return;
            }
        }
        /// <summary>
        /// 初始化模块菜单
        /// </summary>
        public override bool ue_showMenu()
        {
            if (GetReadOnly()) RemoveMenu("m_new,m_addtive,m_save,m_delete");

            return base.ue_showMenu();
        }
        /// <summary>
        /// 初始化系统
        /// </summary>
        public override void ue_initializtion()
        {
            string ls_sql=string.Empty;

            // DSTable is assigned before base.ue_initializtion runs, so it is already set during
            // that call.
            DSTable = "KD_DEPART_SET";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_kd_depart_set";
            dw_report.is_FindStr = "(isnull(code) or code='')";
            dw_report.is_FirstColumn = "code";
            dw_report.SetRowFocusIndicator(Sybase.DataWindow.RowFocusIndicator.FocusRect);
 
            dw_report.RightMenu = "复制,选择,-,升序,降序,-,查找,导入,打印,-,Excel导出";

            // The not exists guard makes this insert repeatable: each run adds only departments
            // that have no row yet, with an empty kd_code and kd_name copied from name.
            ls_sql = @"insert into kd_depart_set(code,kd_code,kd_name) 
						select code,'',name from sys_depart where state='正常' and grade='是'
							and not exists(select 1 from kd_depart_set where kd_depart_set.code=sys_depart.code);";

            zg.ExecuteSQL(ls_sql);
        }
        /// <summary>
        /// 查询数据
        /// </summary>
        public override bool ue_refresh()
        {
            if (!base.ue_refresh()) return false;
            
            // Editing is switched on again after each successful refresh.
            dw_report.Modify("datawindow.Readonly='no'");
            return true;
        }
        public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            ue_setMenu("m_save", "enabled", "true");
        }

        public override bool ue_import()
        {
            // Import runs only when CenterID is empty; otherwise it returns false without
            // importing.
            if (this.CenterID != string.Empty) return false;

            ue_import(dw_report,"","");

            return true;
        }
        public override bool ue_save()
        {
            if (!base.ue_save()) return false;

            // After a successful save the cursor moves to the name column when any rows exist.
            if (dw_report.RowCount > 0) dw_report.SetColumn("name");

            return true;
        }
        
    }
}
