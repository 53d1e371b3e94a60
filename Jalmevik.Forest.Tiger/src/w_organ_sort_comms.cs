/*
 * Keeps per-store category item counts in PERCENT_SORT_SET and shows them by store and category
 * depth. The store list in dw_tree drives dw_report: moving focus filters rows already held for
 * that store and queries the database only when none are present, with QuickBox giving the maximum
 * sort-code length. The 刷新数据 button recomputes every count in one SQL batch and then reloads the
 * focused store. Double-clicking a report row loads matching sales lines into dw_4, which
 * accumulates results and is filtered to the chosen pair.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Speech.Synthesis;

using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 门店系列分层表现
    /// </summary>
    internal class w_organ_sort_comms : w_basic_list
    {
        /// <summary>
        /// Keys of the form "organ,sort" already fetched into dw_4; entries are only added, so each
        /// pair is queried once per form and later double-clicks just refilter.
        /// </summary>
        List<string> kds = new List<string>();
        /// <summary>
        /// Adds save and import menu items, makes dw_report the main DataWindow, and ties dw_4's
        /// width to the right split panel's size.
        /// </summary>
        public w_organ_sort_comms()
        {
            this.is_MenuItems += ",m_save,m_import,";
            this.is_main_dw = "dw_report";
            this.splitContainer1.Panel2.SizeChanged += new EventHandler(this.Panel2_SizeChanged);
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = true;
            // panel1 moves into the right split panel and is docked to its top, so the level box
            // and refresh button sit above both grids.
            this.panel1.Parent = this.splitContainer1.Panel2;

            this.label1.Left += 200;
            this.QuickBox.Left += 200;
            this.label1.Text = "类别分级:";
            // The level defaults to 4 and is used as a maximum sort-code length, so categories
            // with codes of up to four characters are shown.
            this.QuickBox.Text = "4";
            this.QuickBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.QuickBox.Width = 40;


            // RightMenuClicked matches the clicked button's Tag against 刷新数据.
            System.Windows.Forms.Panel pt = CreateHButtonPanel("刷新数据", 5, 0);
            pt.Parent = this.panel1;
            pt.Left = QuickBox.Right + 5;
            pt.Top = (this.panel1.Height - pt.Height) / 2 + 8;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.BringToFront();

            this.dw_4.Parent = this.splitContainer1.Panel2;
            this.dw_4.Visible = true;
            this.dw_4.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
            this.dw_4.LibraryList = this.is_LibraryList;
            this.dw_4.DataWindowObject = "dw_repo_commodity_fd";
            this.dw_4.Dock = System.Windows.Forms.DockStyle.Right;
            this.dw_4.BringToFront();
            this.dw_report.BringToFront();


        }
        /// <summary>
        /// 重写数据窗口的初始加载动作.
        /// </summary>
        public override void LoadDataWindowData(object obj)
        {
            string ls_sql = string.Empty;
            string ls_str = string.Empty;
            string cs = this.QuickBox.Text;
            // Only the store list is loaded here; dw_report is filled per store by
            // dw_tree_RowFocusChanged, called directly for row 1 so the first store's rows appear
            // without a click.
            ls_sql = this.dw_tree.is_sql;
            ls_str = zg.GetSQLResult(ls_sql);
            this.dw_tree.Reset();
            this.dw_tree.ImportString(ls_str, Sybase.DataWindow.FileSaveAsType.Sql);
            this.dw_tree.ResetUpdateStatus();
            if (this.dw_tree.RowCount > 0)
            {
                Sybase.DataWindow.RowFocusChangedEventArgs re = new Sybase.DataWindow.RowFocusChangedEventArgs(1);
                this.dw_tree_RowFocusChanged(this.dw_tree, re);
            }
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.is_query_window = "dw_organ_sort_comms_query";
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_organ_sort_comms";
            this.dw_report.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;

            this.dw_tree.DataWindowObject = "dw_shop_all";


            this.DataWindowClearDate = "NO";
            if (this.CenterID != string.Empty) this.QueryFilter = string.Format("depart:branch_id='{0}'", SYS.organ_code);
        }
        public override bool ue_RemoveMenu()
        {
            //移除不需要的
            this.RemoveMenu(",m_query,");
            return true;
        }
        /// <summary>
        /// Any edit that is not rejected enables Save.
        /// </summary>
        public override void dw_report_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            base.dw_report_ItemChanged(sender, e);
            if (e.Action != Sybase.DataWindow.ItemChangedAction.Reject)
            {
                this.ue_setMenu("m_save", "enabled", "true");
            }
        }
        /// <summary>
        /// The base refresh runs first, then the report is switched back to editable with redraw
        /// suspended around the change.
        /// </summary>
        public override bool ue_refresh()
        {
            bool ret = base.ue_refresh();
            dw_report.SetRedrawOff();
            this.dw_report.Modify("DataWindow.ReadOnly='no'");
            dw_report.SetRedrawOn();
            return ret;
        }
        /// <summary>
        /// Dispatches on the clicked button's Tag; a non-button sender leaves the flag empty and
        /// goes to the base handler. The save prompt below runs before every branch, including the
        /// base one.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_flag = string.Empty;
            int cs = 10;
            string ls_level = string.Empty;
            string ls_sql = string.Empty;
            string ls_str = string.Empty;
            string ls_organ = string.Empty;
            string ls_where = string.Empty;
            StringBuilder sb = new StringBuilder();
            if (sender is System.Windows.Forms.Button)
            {
                System.Windows.Forms.Button aa = sender as System.Windows.Forms.Button;
                ls_flag = aa.Tag.ToString();
            }
            // Pending edits are committed first. Modified rows are saved when the user agrees; if the
            // user declines or the save fails, the refresh is abandoned.
            if (!this.dw_report.AcceptText()) return;
            if (this.dw_report.ModifiedCount + this.dw_report.DeletedCount > 0)
            {
                if (System.Windows.Forms.MessageBox.Show("数据已修改,是否保存?", "询问", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }
                if (!this.ue_save()) return;
            }
            switch (ls_flag)
            {
                case "刷新数据":
                    // Distinct category-code lengths, longest first; each one produces one
                    // aggregation statement below.
                    ls_sql = "select length(code) as sortlen from comm_sort group by length(code) order by length(code) desc";
                    List<xdic> xd1 = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    try
                    {
                        // The whole batch is built in sb and sent in a single ExecuteSQL call; the
                        // info box is cleared in finally even if it throws.
                        u_infobox.setinfo("正在更新状态,请稍候....");
                        // Step 1 adds a zero row for every active store and category pair that is
                        // missing, so the final update has a row to land on.
                        ls_sql = "insert into PERCENT_SORT_SET(ORGAN,SORT,INTEGRAL_LINE,INTEGRAL,NOTES,BILL_TYPE,STATE)\r\n" +
                                    "select sys_organ.code,comm_sort.code,0,0,'','门店类别品项数','正常' from sys_organ,comm_sort \r\n" +
                                    "\twhere sys_organ.state='正常'\r\n" +
                                    "\t\tand not exists(select 1 from PERCENT_SORT_SET where PERCENT_SORT_SET.sort=comm_sort.code and PERCENT_SORT_SET.organ=sys_organ.code);";
                        sb.AppendLine(ls_sql);

                        // Step 2 creates a temporary table with a unique (ORGAN, SORT) index,
                        // which lets REPLACE overwrite a pair instead of duplicating it.
                        ls_sql = "drop table if exists t_sell_data;\r\n" +
                                    "create TEMPORARY table if not exists t_sell_data\r\n" +
                                    "(\r\n" +
                                    "\tORGAN VARCHAR(30) NOT NULL,\r\n" +
                                    "\tSORT VARCHAR(30) NOT NULL,\r\n" +
                                    "\tNUMS NUMERIC(12,2) NOT NULL DEFAULT 0\r\n" +
                                    ");\r\n" +
                                    "CREATE INDEX ORGAN ON t_sell_data(ORGAN);\r\n" +
                                    "CREATE INDEX SORT ON t_sell_data(SORT);\r\n" +
                                    "CREATE UNIQUE INDEX PK_T_SELL_DATA ON T_SELL_DATA(ORGAN,SORT);";
                        sb.AppendLine(ls_sql);
                        // Step 3 counts per code length. With length 2, a commodity of sort 010203
                        // counts toward prefix 01; each joined sell_data row adds 1 only when it
                        // and the commodity are both 正常, so NUMS counts lines, not quantities.
                        // Different lengths give different prefixes, so levels do not overwrite
                        // each other.
                        foreach (xdic xd2 in xd1)
                        {
                            ls_sql = string.Format("replace into t_sell_data(organ,sort,nums)\r\n" +
                                    "\t\t\tselect sell_data.organ,substring(commodity.sort,1,{0}),sum(case when commodity.state='正常' and sell_data.state='正常' then 1 else 0 end) from sell_data,commodity\r\n" +
                                    "\t\t\t\twhere sell_data.code=commodity.code\r\n" +
                                    "\t\t\t\t\t-- and commodity.state='正常'\r\n" +
                                    "\t\t\t\t\t-- and sell_data.state='正常'\r\n" +
                                    "\t\t\t\tgroup by sell_data.organ,substring(commodity.sort,1,{0});", xd2.GetInt32("sortlen"));
                            sb.AppendLine(ls_sql);
                        }
                        // Step 4 copies the counts across; pairs without a matching temp row keep
                        // their previous nums.
                        ls_sql = "update PERCENT_SORT_SET inner join t_sell_data on t_sell_data.sort=PERCENT_SORT_SET.sort and t_sell_data.organ=PERCENT_SORT_SET.organ\r\n" +
                                    "\t\tset PERCENT_SORT_SET.nums=t_sell_data.nums;";
                        sb.AppendLine(ls_sql);
                        zg.ExecuteSQL(sb.ToString());
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                    }

                    // The grid reload needs a positive numeric level and a focused store; without
                    // them the counts are updated but the grid is left as it was.
                    ls_level = this.QuickBox.Text;
                    if (ls_level == string.Empty) return;
                    if (!base_function.IsNumber(ls_level)) return;
                    cs = int.Parse(ls_level);
                    if (cs <= 0) return;

                    if (this.dw_tree.il_CurrentRow <= 0) return;
                    if (this.dw_tree.RowCount <= 0) return;
                    ls_organ = this.dw_tree.IsItemNull(this.dw_tree.il_CurrentRow, "code") ? string.Empty : this.dw_tree.GetItemString(this.dw_tree.il_CurrentRow, "code");
                    if (ls_organ == string.Empty) return;
                    ls_sql = this.dw_report.is_sql;
                    // Example: store S01 with level 4 keeps categories whose code is at most four
                    // characters long.
                    ls_where = string.Format(" and PERCENT_SORT_SET.organ='{0}' and length(PERCENT_SORT_SET.sort) <= {1} ", SqlText(ls_organ), ls_level);
                    ls_sql = base_function.gf_add_where(ls_sql, ls_where);
                    this.dw_report.SetRedrawOff();
                    this.dw_report.Reset();
                    ls_str = zg.GetSQLResult(ls_sql);
                    // Results of ten characters or fewer are treated as empty; ResetUpdateStatus
                    // marks the reloaded rows unchanged so a save does not write them back.
                    if (ls_str.Length > 10) this.dw_report.ImportString(ls_str, Sybase.DataWindow.FileSaveAsType.Sql);
                    this.dw_report.ResetUpdateStatus();
                    this.dw_report.SetRedrawOn();
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
        /// <summary>
        /// Typing a level does nothing by itself; it takes effect on the next store focus change or
        /// refresh.
        /// </summary>
        public override void QuickBox_TextChanged(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }
        /// <summary>
        /// The filter on organ and len(sort) is tried first against rows already held; only when it
        /// leaves none is the database queried with the same conditions, and the result is imported
        /// alongside other stores' rows. A non-numeric level drops the length condition in both
        /// places.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            int ai_Row = 0;
            string ls_str = string.Empty;
            string ls_sort = string.Empty;
            string ls_flt = string.Empty;
            string fla = string.Empty;
            string ls_sql = string.Empty;
            ai_Row = e.RowNumber;
            if (ai_Row <= 0) return;
            if (ai_Row > dw_tree.RowCount) return;
            ls_sort = this.dw_tree.IsItemNull(ai_Row, "code") ? string.Empty : this.dw_tree.GetItemString(ai_Row, "code");
            if (ls_sort == string.Empty) return;
            ls_str = QuickBox.Text;
            fla = string.Format("organ='{0}'", ls_sort);
            if (base_function.IsNumber(ls_str))
                fla += string.Format(" and len(sort)<={0} ", ls_str);

            this.dw_report.SetRedrawOff();
            this.dw_report.SetFilter(fla);
            this.dw_report.Filter();
            if (dw_report.RowCount <= 0)
            {
                ls_sql = this.dw_report.is_sql;
                ls_flt = string.Format(" and PERCENT_SORT_SET.organ='{0}' ", SqlText(ls_sort));
                if (base_function.IsNumber(ls_str))
                    ls_flt += string.Format(" and length(PERCENT_SORT_SET.sort) <= {0} ", ls_str);
                ls_sql = base_function.gf_add_where(ls_sql, ls_flt);
                ls_str = zg.GetSQLResult(ls_sql);
                if (ls_str.Length > 10)
                {
                    dw_report.ImportString(ls_str, Sybase.DataWindow.FileSaveAsType.Sql);
                    // Each row is marked modified and then not modified before the buffer-wide
                    // reset, so the fetched rows are not treated as pending changes.
                    for (int i = 1; i <= dw_report.RowCount; i++)
                    {
                        this.dw_report.SetRowStatus(i, Sybase.DataWindow.DataBuffer.Primary, Sybase.DataWindow.RowStatus.DataModified);
                        this.dw_report.SetRowStatus(i, Sybase.DataWindow.DataBuffer.Primary, Sybase.DataWindow.RowStatus.NotModified);
                    }
                    dw_report.ResetUpdateStatus();
                }
            }

            this.dw_report.SetRedrawOn();
        }
    
        private void Panel2_SizeChanged(object sender, EventArgs e)
        {
            this.dw_4.Width = splitContainer1.Panel2.Width / 2;
        }

        /// <summary>
        /// Needs a focused store and a current row in the detail band; header or summary clicks do
        /// nothing.
        /// </summary>
        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string ls_organ = string.Empty;
            string ls_sql = string.Empty;
            string ls_str = string.Empty;
            string ls_sort = string.Empty;
            string ls_bs = string.Empty;
            string ls_flt = string.Empty;
            if (this.dw_tree.il_CurrentRow <= 0 || this.dw_tree.il_CurrentRow > this.dw_tree.RowCount) return;
            ls_organ = this.dw_tree.IsItemNull(this.dw_tree.il_CurrentRow, "code") ? string.Empty : this.dw_tree.GetItemString(this.dw_tree.il_CurrentRow, "code");
            if (ls_organ == string.Empty) return;
            if (this.dw_report.il_CurrentRow <= 0 || this.dw_report.il_CurrentRow > this.dw_report.RowCount) return;
            if (this.dw_report.CurrentBand != Sybase.DataWindow.BandType.Detail) return;
            ls_sort = this.dw_report.IsItemNull(this.dw_report.il_CurrentRow, "sort") ? string.Empty : this.dw_report.GetItemString(this.dw_report.il_CurrentRow, "sort");
            if (ls_sort == string.Empty) return;
            // The key, for example S01,0102, tags the dw_4 rows fetched for this pair.
            ls_bs = ls_organ + "," + ls_sort;
            if (!kds.Contains(ls_bs))
            {
                //先添加dw_4
                ls_sql = string.Format(" and sell_data.organ='{0}' and commodity.sort like '{1}%' ", SqlText(ls_organ), SqlText(ls_sort));
                ls_sql = base_function.gf_add_where(dw_4.is_sql, ls_sql);
                u_infobox.setinfo("正在检索数据...");
                // dw_4's SQL carries the literal '' as kd; replacing it stamps every fetched row
                // with the key so that the kd filter below can select them.
                ls_sql = ls_sql.Replace("'' as kd", "'" + SqlText(ls_bs) + "' as kd");
                ls_str = zg.GetSQLResult(ls_sql);
                // The key is recorded even when nothing comes back, so an empty pair is not
                // queried again.
                kds.Add(ls_bs);
                if (ls_str.Length > 10)
                {
                    this.dw_4.ImportString(ls_str, Sybase.DataWindow.FileSaveAsType.Sql);
                    this.dw_4.ResetUpdateStatus();
                }
                u_infobox.setinfo("");
            }
            try
            {
                // dw_4 keeps every pair fetched so far; this filter shows only the current pair.
                ls_flt = string.Format("kd='{0}'", ls_bs);
                this.dw_4.SetFilter(ls_flt);
                this.dw_4.Filter();
            }
            finally
            {
                this.dw_4.SetRedrawOn();
            }
        }

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a SQL string literal; null is
        /// returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
