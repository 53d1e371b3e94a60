/*
 * Lists goods per department with their stock settings, joined from sell_data, commodity and
 * commodity_data, and lets the user edit coefficient, max_stock and min_stock. A tree of stores
 * narrows the list by organ prefix. A row focus change filters the rows already loaded, while a
 * double-click and GetQuerySyntax add the store to the server query. The radio group chooses which
 * unset limits to show by rebuilding is_sql from _is_sql, the base query saved at initialization.
 * Any accepted edit enables the save menu item.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_stock_set : w_basic_list
    {
        /// <summary>
        /// The query used for loading; radio_CheckedChanged rebuilds it with the chosen limit
        /// clause.
        /// </summary>
        public string is_sql = string.Empty;
        /// <summary>
        /// Copy of the query without any radio clause, taken in ue_initializtion, so choosing
        /// another option replaces the clause instead of adding to it.
        /// </summary>
        public string _is_sql = string.Empty;
        public w_repo_stock_set()
            : base()
        {
            this.is_MenuItems += ",m_save,";
            this.is_main_dw = "dw_report";
            this.RemoveObjectList += ",dw_tree,";
            this.DataWindowClearDate = "NO";
            // The columns selected as null, 0 or '' come back empty from the server. amou_ave
            // spreads amount over the inclusive days of the period: amount 30 with enddate 9 days
            // after startdate gives datediff 9 + 1 = 10, so 30 / 10 = 3.00.
            this.is_sql = "select\r\n\tsell_data.code as code,\t\t\t\t\t\t                                                                                                \r\n\tcommodity.name as name,\t\t\t\t\t\t\t                                                                                          \r\n\tcommodity.spec as spec,\t\t\t\t\t\t\t                                                                                          \r\n\tcommodity.unit as unit,\t\t\t\t\t\t\t                                                                                          \r\n\tcommodity.conversion as conversion,\r\n\tcommodity.minsend as minsend,\r\n\tsell_data.coefficient as coefficient,\r\n\tcommodity.costprice as costprice,\t\t\t\t                                                                                      \r\n\tcommodity.price as price,\t\t\t\t\t\t                                                                                          \r\n\tcommodity.sort as sort,\t\t\t\t\t\t\t                                                                                          \r\n\tcommodity.provider as provider,\t\t\t\t\t                                                                                      \r\n\tcommodity.main_barcode as barcode,\t\t\t\t                                                                                    \r\n\tcommodity_data.startdate as startdate,\t\t\t                                                                                  \r\n\tcommodity.style as style,\t\t\t\t\t\t                                                                                          \r\n\tcommodity_data.amount as amount,\t\t\t\t                                                                                      \r\n\tcommodity_data.sum_price as sum_price,\t\t                                                                                    \r\n\tcommodity_data.sum_price - commodity_data.sum_cost as sum_profit,\t\t\t                                                        \r\n\tround(commodity_data.amount / (datediff(commodity_data.enddate,commodity_data.startdate) + 1),2) as amou_ave,\t\t\t\t          \r\n\tnull as amou_stock,\t\t\t                                                                                                      \r\n\t0 as day_zzts,\t\t\t\t\t\t\t\t\t\t                                                                                            \r\n\tcommodity_data.day_sale as day_sale,\t\t\t\t                                                                                  \r\n\tnull as amou_onway,\t\t\t                                                                                                      \r\n\tnull as amou_order,\t\t\t                                                                                                      \r\n\tcommodity_data.date_xs as date_xs,\t\t\t\t                                                                                    \r\n\tnull as day_kxs,\t\t\t                                                                                                        \r\n\tcommodity_data.date_jh as date_jh,\t\t\t\t                                                                                    \r\n\tcommodity_data.last_jamou as amou_last,\t\t\t                                                                                  \r\n\tnull as send_type,\t\t\t                                                                                                      \r\n\tnull as cost_statu,\t\t\t                                                                                                      \r\n\tnull as price_statu,\t\t                                                                                                      \r\n\tsell_data.depart as depart,\t\t\t\t\t                                                                                          \r\n\tsell_data.organ as organ_code,\t\t\t                                                                                          \r\n\tnull as contractid,\t\t\t                                                                                                      \r\n\tnull as pack_amount,\t\t                                                                                                      \r\n\tnull as store,\t\t\t\t\t                                                                                                      \r\n\tnull as amou_store,\t\t\t                                                                                                      \r\n\tnull as store_onway,\t\t                                                                                                      \r\n\tnull as amou_move,\t\t\t                                                                                                      \r\n\tnull as cost_store,\t\t\t                                                                                                      \r\n\tsell_data.safeday as safeday,\t\t\t\t                                                                                          \r\n\tnull as leadtime,\t\t\t\t                                                                                                      \r\n\tnull as period,\t\t\t\t\t                                                                                                      \r\n\tsell_data.max_stock as max_stock,\t\t\t                                                                                        \r\n\tsell_data.min_stock as min_stock,\t\t\t\t                                                                                      \r\n\tcommodity.nature,\r\n\tsell_data.organ,\r\n\tcommodity.recdate,\r\n\t'' as abc\r\nfrom sell_data,commodity,commodity_data\r\nwhere sell_data.code=commodity.code\r\n\tand sell_data.code=commodity_data.code\r\n\tand sell_data.depart=commodity_data.depart";
            // sell_data holds a line per goods and day: the goods' first line in its department gives its one row (库存上下限设置单 sets the
            // limits on the lines there are; 销售登帐 gives a day's new line the limits of the goods' lines).
            this.is_sql = base_function.gf_add_where(this.is_sql, " and sell_data.busdate=(select min(s.busdate) from sell_data s where s.organ=sell_data.organ and s.depart=sell_data.depart and s.code=sell_data.code) ");
        }

        /// <summary>
        /// Escapes backslashes and doubles single quotes for use inside '...' in SQL text; null
        /// stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Puts the limit filter group to the right of the QuickBox, centred vertically in panel1:
        /// a panel 40 high and a box 30 high give a top of 5. The first option is preselected, and
        /// the report is moved to start 5 pixels below the panel.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            this.panel1.Visible = true;
            this.panel1.BringToFront();
            GroupBox gb = this.CreateHRedioBox("全部,未设置上限,未设置下限,上下限增未设置", "全部", 10);
            this.panel1.Controls.Add(gb);
            gb.Location = new Point(this.QuickBox.Right + 20, (panel1.Height - gb.Height) / 2);
            gb.Text = "条件过滤";
            this.dw_report.Top = this.panel1.Bottom + 5;
        }

        protected override void OnLoad(EventArgs e)
        {
            string ls_t = string.Empty;
            string ls_sql = string.Empty;
            base.OnLoad(e);
            try
            {
                // While IsAppEvent is true, dw_tree_RowFocusChanged leaves redraw alone, so a
                // focus change during loading cannot turn redraw back on before the finally block
                // does.
                IsAppEvent = true;
                this.dw_report.SetRedrawOff();
                this.dw_tree.SetRedrawOff();
                this.dw_tree.Reset();
                // The store list comes back as DataWindow-format text and is imported into the
                // tree.
                ls_sql = zg.GetSQLResult(this.dw_tree.is_sql);
                this.dw_tree.ImportString(ls_sql, FileSaveAsType.DataWindow);
                // The added first row has an empty code, so choosing it gives the filter "organ
                // like '%'", which keeps every row whose organ is not null.
                this.dw_tree.InsertRow(1);
                this.dw_tree.SetItemString(1, "code", "");
                this.dw_tree.SetItemString(1, "name", "所有门店");
                // Resetting the status keeps the added row from counting as a change.
                this.dw_tree.ResetUpdateStatus();
                this.dw_report.Modify("amou_onway.visible=0");
                this.dw_report.Modify("pack_amount.visible=0");
                this.dw_report.Modify("amou_order.visible=0");
                this.dw_report.Modify("ava_amou.visible=0");
                // A nonzero tab sequence lets the user tab into and edit these three columns.
                this.dw_report.SetTabsequence("coefficient", 40);
                this.dw_report.SetTabsequence("max_stock", 40);
                this.dw_report.SetTabsequence("min_stock", 40);
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex.Message);
            }
            finally
            {
                // The finally block always clears IsAppEvent, shows the report and restores redraw
                // on both DataWindows, even after an error.
                IsAppEvent = false;
                this.dw_report.Visible = true;
                this.dw_report.BringToFront();
                this.dw_report.SetRedrawOn();
                this.dw_tree.SetRedrawOn();
            }

        }

        public override void ue_initializtion()
        {
            // The base runs first here. _is_sql then captures the constructor's query before any
            // radio option changes is_sql.
            base.ue_initializtion();
            base.DSTable = "commodity";
            this.is_query_window = "dw_repo_fzdh_query";
            this._is_sql = is_sql;
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_fzdh";
            this.dw_tree.DataWindowObject = "dw_shop_all";
            base.DataWindowClearDate = "NO";
        }

        /// <summary>
        /// Filters only the rows already loaded, keeping those whose organ starts with the chosen
        /// store's code.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            string ls_v = string.Empty, ls_sql = string.Empty, ls_code = string.Empty, ls_filter = string.Empty;
            try
            {
                // The finally block also runs on these early returns and applies whatever
                // ls_filter holds, which is empty if no row was read.
                if (this.dw_tree.RowCount <= 0) return;
                if (e.RowNumber <= 0) return;
                ls_code = this.dw_tree.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_tree.GetItemString(e.RowNumber, "code");
                ls_filter = string.Format("organ like '{0}%'", ls_code);
            }
            catch { }
            finally
            {
                if (!this.IsAppEvent) this.dw_report.SetRedrawOff();
                this.dw_report.SetFilter(ls_filter);
                this.dw_report.Filter();
                if (!this.IsAppEvent) this.dw_report.SetRedrawOn();

            }
        }

        public override void dw_report_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_report_ItemChanged(sender, e);
            // A rejected change leaves the save item as it was; any other change enables it.
            if (e.Action != ItemChangedAction.Reject)
            {
                this.ue_setMenu("m_save", "enabled", "true");
            }
        }

        public override bool ue_refresh()
        {
            // Unlike a failed-load check, the report is made editable even when the base refresh
            // fails, and the base result is still returned.
            bool rtn = base.ue_refresh();
            this.dw_report.SetRedrawOff();
            this.dw_report.Modify("DataWindow.ReadOnly='no'");
            this.dw_report.SetRedrawOn();
            return rtn;
        }

        public override void dw_tree_DoubleClick(object sender, EventArgs e)
        {
            string ls_sql = string.Empty;
            string ls_value = string.Empty;
            string rtnsql = string.Empty;
            if (this.dw_tree.il_CurrentRow < 1 || this.dw_tree.il_CurrentRow > this.dw_tree.RowCount) return;
            ls_value = this.dw_tree.IsItemNull(dw_tree.il_CurrentRow, "code") ? string.Empty : this.dw_tree.GetItemString(dw_tree.il_CurrentRow, "code");
            // The question defaults to Cancel, so only an explicit OK reloads the list.
            if (MessageBox.Show("是否检索选定门店的所有商品?", "询问", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.OK) return;
            try
            {
                dw_report.SetRedrawOff();
                dw_report.Reset();
                u_infobox.setinfo("正在连接服务器查询数据，请稍候......");
                // Reloads from the server only the goods whose organ starts with the chosen store
                // code, with the current limit clause kept in is_sql.
                ls_sql = base_function.gf_add_where(is_sql, string.Format(" and sell_data.organ like '{0}%' ", SqlText(ls_value)));
                rtnsql = zg.GetSQLResult(ls_sql);
                // A query that does not complete is abandoned through the catch, leaving the
                // report empty because it was reset above.
                if (zg.IsCompleted != 1) throw new Exception("aaa");
                // A result of 5 characters or fewer is treated as no data. After an import, the
                // statuses are reset so the loaded rows are not seen as changes.
                if (rtnsql.Length > 5)
                {
                    this.dw_report.ImportString(rtnsql, FileSaveAsType.DataWindow);
                    this.dw_report.ResetUpdateStatus();
                }
            }
            catch { }
            finally
            {
                u_infobox.setinfo("");
                dw_report.SetRedrawOn();
            }
        }

        /// <summary>
        /// Starts from is_sql, so the current limit option applies, and adds the selected store's
        /// organ prefix when a valid tree row is current. An empty code adds like '%'.
        /// </summary>
        public override string GetQuerySyntax(n_dwobject dwt)
        {
            string ls_value = string.Empty;
            string ls_sql = string.Empty;
            ls_sql = is_sql;
            if (dw_tree.il_CurrentRow > 0 && dw_tree.il_CurrentRow <= dw_tree.RowCount)
            {
                ls_value = this.dw_tree.IsItemNull(dw_tree.il_CurrentRow, "code") ? string.Empty : this.dw_tree.GetItemString(dw_tree.il_CurrentRow, "code");
                ls_sql = base_function.gf_add_where(ls_sql, string.Format(" and sell_data.organ like '{0}%' ", SqlText(ls_value)));
            }
            return ls_sql;
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_t = string.Empty, ls_filter = string.Empty, ls_clause = string.Empty;
            // sender is either the option text, when the method is called directly, or a
            // RadioButton whose Tag holds that text.
            if (sender != null && sender is string)
            {
                ls_t = sender as string;
            }
            else
            {
                //检查是否是选中状态
                if (!(sender as RadioButton).Checked) return;
                ls_t = (sender as RadioButton).Tag.ToString();
            }
            // Options not listed leave the clause empty, the same as all. "Not set" means a stored
            // value of 0 here.
            switch (ls_t)
            {
                case "全部":
                    ls_clause = string.Empty;
                    break;
                case "未设置上限":
                    ls_clause = " and sell_data.max_stock=0 ";
                    break;
                case "未设置下限":
                    ls_clause = " and sell_data.min_stock=0 ";
                    break;
                case "上下限增未设置":
                    ls_clause = " and sell_data.max_stock=0 and sell_data.min_stock=0 ";
                    break;
            }
            // Only the query text changes here; the rows shown change at the next load.
            is_sql = base_function.gf_add_where(_is_sql, ls_clause);

        }

        public override string AddCondition(String ls_item, String ls_value)
        {
            string ls_ret = string.Empty;
            ls_value = ls_value.Replace("　", " ").Trim();
            string ls_table = "commodity_data";
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_ret;
            switch (ls_item.ToLower())
            {
                case "busdate1":
                case "startdate":
                    // Dates filter the sales period in commodity_data, and the start date is
                    // passed through as text without parsing.
                    ls_ret = string.Format(" and {1}.startdate>='{0}' ", SqlText(ls_value), ls_table);
                    break;
                case "busdate2":
                case "enddate":
                    // The end date becomes exclusive at the start of the next day, so all of the
                    // given day is included. A value DateTime.Parse cannot read throws.
                    ls_ret = string.Format(" and {0}.enddate<'{1}' ", ls_table, DateTime.Parse(ls_value).AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                case "organ":
                case "depart":
                    // The store and department of the row are those of its goods line (sell_data), as the store tree filters them.
                    ls_ret = string.Format(" and sell_data.{0} like '{1}%' ", ls_item.ToLower(), SqlText(ls_value));
                    break;
                default:
                    ls_ret = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_ret;
        }

        public override void QuickBox_EditChanged(object sender, KeyEventArgs e)
        {
            string oldDetailMode;
            // Runs on Return or Tab, or when called without a key event while the box has text.
            if (e == null && this.QuickBox.Text == string.Empty) return;
            if (e != null)
                if (e.KeyCode != Keys.Return && e.KeyCode != Keys.Tab) return;
            oldDetailMode = this.dw_main.is_QueryType;
            try
            {
                // The main DataWindow's query type is switched to "select" only for the base call,
                // and the finally block restores it even when the base throws.
                this.dw_main.is_QueryType = "select";
                base.QuickBox_EditChanged(sender, e);
            }
            catch (Exception ex)
            {
                // The error is rethrown with an empty message; the original stays as the inner
                // exception.
                throw new Exception("", ex);
            }
            finally
            {
                this.dw_main.is_QueryType = oldDetailMode;
            }
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            string ls_value = string.Empty;
            base.ModifyDefaultQueryData(qs);
            if (dw_tree.il_CurrentRow > 0 && dw_tree.il_CurrentRow <= dw_tree.RowCount) ls_value = this.dw_tree.IsItemNull(dw_tree.il_CurrentRow, "code") ? string.Empty : this.dw_tree.GetItemString(dw_tree.il_CurrentRow, "code");
            // organ is always set, to the selected store's code or to empty when no valid tree row
            // is current, overriding any base value.
            qs["organ"] = ls_value;
        }
    }
}
