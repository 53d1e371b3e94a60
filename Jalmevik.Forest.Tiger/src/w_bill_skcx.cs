/*
 * Configures a 刷卡优惠促销 bill window on top of the shared adjust-bill form, using adjust_fath as the
 * header table and adjust_chi as the detail table. The header list, tree and footer DataWindows
 * share one set of rows. The header's "type" value decides which dropdown the detail "code" column
 * offers, and a header edit to "type" re-runs the tree focus handling so the detail layout follows
 * it. Detail entries of "%" or of non-discount types get row keys filled in locally. Other codes
 * go through the base lookup, and their old prices are cleared. A header button opens a date or
 * weekday chooser that writes its result into the "provider" column.
 */
namespace Jalmevik.Forest.Tiger
{
    using Sybase.DataWindow;
    using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Data.Common;
    using Jalmevik;
    using g;
    using System.Dynamic;
    using System.Linq.Expressions;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.IO;

    /// <summary>
    /// Bill window whose layout and dropdowns change with the promotion type chosen on the header
    /// row.
    /// </summary>
    class w_bill_skcx : w_bill_adjust
    {
        /// <summary>
        /// Last promotion type applied to the detail layout, so ModifyChildStyle rebuilds the
        /// dropdown only when the type really changes.
        /// </summary>
        public string is_type = string.Empty;
        /// <summary>
        /// Registers this window's configurable options under its class name: an auto-review
        /// checkbox that defaults to NO, and a free-text remark.
        /// </summary>
        public w_bill_skcx()
        {
            List<xdic> adic;
            adic = new List<xdic>();
            adic.Add(new xdic { {"code","AutoTre"},{"title","单据自动复核"},{"type","checkbox"},{"text","单据自动复核"},{"value","单据自动复核\tYES/单据自动复核\tNO"},{"default","NO"},{"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}});
            adic.Add(new xdic { {"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""} });
          
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = adic;
        }
        /// <summary>
        /// Sets the bill code, procedures and tables before calling the base initializer, then adds
        /// the stop and postpone menu items and the treasurer procedure after it.
        /// </summary>
        public override void ue_initializtion()
        {
            is_bill_code = "bill_147";
            is_bill_type = "刷卡优惠促销";
            // Substring(2) throws if organ_code is shorter than 2 characters, so that must hold
            // before this window opens; a shorter configured message gives a shorter prefix.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            // Stored procedure name used when the bill is verified.
            is_verify_proc = "up_agio_verify";
            DSTable = "adjust_fath";//创建显示主表的Datastore
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";//供列表使用的查询窗口
            // Runs only after the table and query-window names above are set, so the base setup
            // sees this window's values.
            base.ue_initializtion();
            is_MenuItems += ",m_stop,m_postpone,";
            is_treasurer_proc = "up_agio_treasurer";

            dw_1.DataWindowObject = "dw_bill_skcx_fath";
            dw_2.DataWindowObject = "dw_bill_skcx_chi";
            dw_3.DataWindowObject = "dw_bill_skcx_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_skcx_fath_tree";
            // Sharing makes the tree and footer show the same rows as dw_1, so a row number in one
            // matches the same bill in the others.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            // Adds one empty header row so the form has a row to bind to right after opening.
            dw_1.InsertRow(0);
        }

        /// <summary>
        /// Fills defaults for a newly added bill only when the base add succeeded; a false result
        /// from the base is passed on unchanged.
        /// </summary>
        public override bool ue_addtive()
        {
            if (!base.ue_addtive())
            {
                return false;
            }
            // When a center ID is set, the store's own organ code is stored in moreitem with a
            // comma on each side.
            if (CenterID!=string.Empty)
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");
            // The validity period defaults to a week, for example opened on the 1st it runs from
            // the 1st to the 8th.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }

        public override bool ue_CheckData(int ai_state)
        {
            return base.ue_CheckData(ai_state);
        }

        /// <summary>
        /// Lets the base handle the edit first and does nothing more if the base rejected it.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);
            RowFocusChangedEventArgs e1;
            if ((e.Action == ItemChangedAction.Reject)) return;
            switch (e.ColumnName)
            {
                case "type":
                    // Commits the edit so the new type is in the row before the focus handler
                    // reads it; if the commit fails the layout is left as it was.
                    if (!dw_1.AcceptText()) return;
                    e1 = new RowFocusChangedEventArgs(e.RowNumber);
                    dw_tree_RowFocusChanged(sender, e1); 
                    break;

            }
        }
        
        /// <summary>
        /// Handles detail edits; every path that is not returned early from ends with ue_refresh.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            var dt = new DateTime(1900, 1, 1);
            var st = new DateTime(1900, 1, 1);
            var s = string.Empty;
            string ls_id = string.Empty;
            string ls_tmp = string.Empty;
            string ls_type = string.Empty;
            string ls_provider = string.Empty;
            double ld_data = 0;
            string ls_organization = string.Empty;
            string ls_comm = string.Empty;
            // A detail row needs a current header row that already has a bill id; otherwise the
            // edit is rejected.
            if ((this.dw_1.il_CurrentRow < 1))
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            switch (e.ColumnName)
            {
                case "code":
                    // A cleared code is accepted as is, with no lookup and no refresh.
                    if (e.Data == string.Empty) return;
                    s = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
                    // An empty type is handled the same as 商品折扣.
                    if (s == string.Empty || s == "商品折扣")
                    {
                        // "%" stands for the whole store: the row gets the fixed name and this
                        // bill's keys without a product lookup.
                        if (e.Data == "%")
                        { 
                            dw_2.SetItemString(e.RowNumber, "name", "全场商品");
                            dw_2.SetItemString(e.RowNumber, "id", is_billid);
                            dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                            // Each key column is filled only if this detail layout has it and it
                            // is still empty, so keys already set are kept.
                            if (dw_2.DataWindowColumnExists("nd"))
                            {
                                ld_data = dw_2.IsItemNull(e.RowNumber, "nd") ? 0 : dw_2.GetItemDouble(e.RowNumber, "nd");
                                if (ld_data <= 0)
                                {
                                    // Sort value is the row number times 100, for example row 3
                                    // gets 300 when nd is empty or not positive.
                                    ld_data = (e.RowNumber * 100);
                                    dw_2.SetItemDouble(e.RowNumber, "nd", ld_data);
                                }
                            }
                            if (dw_2.DataWindowColumnExists("kd"))
                            {
                                ls_comm = dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : dw_2.GetItemString(e.RowNumber, "kd");
                                // A new lowercase GUID gives the row its own kd key.
                                if (ls_comm == string.Empty) dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
                            }
                            if (dw_2.DataWindowColumnExists("TICK"))
                            {
                                ld_data = dw_2.IsItemNull(e.RowNumber, "TICK") ? 0 : dw_2.GetItemDouble(e.RowNumber, "TICK");
                                if (ld_data <= 0)
                                {
                                    ld_data = (e.RowNumber * 100);
                                    dw_2.SetItemDouble(e.RowNumber, "TICK", ld_data);
                                }
                            }
                        }
                        else
                        { 
                            // Any other code goes through the base product lookup; a rejection
                            // there stops this handler.
                            base.dw_2_ItemChanged(sender, e);
                            if ((e.Action == ItemChangedAction.Reject)) return;
                            dt = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                            st = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                            // The typed text is not kept as the cell value, but focus may still
                            // leave the cell.
                            e.Action = ItemChangedAction.RejectAndAllowFocusChange; 
                            dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                            dw_2.SetItemString(e.RowNumber, "id", ls_id);
                            // Commits the lookup's values before the price columns are cleared.
                            dw_2.AcceptText();
                            // Clears the new discount and price values so they are entered again
                            // for the newly chosen item.
                            dw_2.SetItemNull(e.RowNumber, "agio");
                            dw_2.SetItemNull(e.RowNumber, "price_new");
                            dw_2.SetItemNull(e.RowNumber, "memp_new");
                            dw_2.SetItemNull(e.RowNumber, "cost_new");
                        }
                    }
                    else
                    {
                        // Non-product types such as supplier or category discounts take the code
                        // from their dropdown as is and only get the row keys filled.
                        dw_2.SetItemString(e.RowNumber, "id", is_billid);
                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        if (dw_2.DataWindowColumnExists("nd"))
                        {
                            ld_data = dw_2.IsItemNull(e.RowNumber, "nd") ? 0 : dw_2.GetItemDouble(e.RowNumber, "nd");
                            if (ld_data <= 0)
                            {
                                ld_data = (e.RowNumber * 100);
                                dw_2.SetItemDouble(e.RowNumber, "nd", ld_data);
                            }
                        }
                        if (dw_2.DataWindowColumnExists("kd"))
                        {
                            ls_comm = dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : dw_2.GetItemString(e.RowNumber, "kd");
                            if (ls_comm == string.Empty) dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
                        }
                        if (dw_2.DataWindowColumnExists("TICK"))
                        {
                            ld_data = dw_2.IsItemNull(e.RowNumber, "TICK") ? 0 : dw_2.GetItemDouble(e.RowNumber, "TICK");
                            if (ld_data <= 0)
                            {
                                ld_data = (e.RowNumber * 100);
                                dw_2.SetItemDouble(e.RowNumber, "TICK", ld_data);
                            }
                        }
                    }
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            ue_refresh();
        }
        /// <summary>
        /// Button clicks on the DataWindow always open the organ chooser.
        /// </summary>
        public override void ue_DataWindowButtonClicked()
        {
                ue_DataWindowButtonClicked("organ");
        }

        /// <summary>
        /// Maps a clicked column name to a chooser type: moreitem opens the organ chooser, and any
        /// other name, vip_type included, is passed through unchanged.
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            var ls_type = as_name;
            switch (ls_type)
            { 
                case "vip_type":
                    ls_type = "vip_type";
                    break;
                case "moreitem":
                    ls_type = "organ";
                    break;
            }
            return ls_type;
        }
        /// <summary>
        /// After the base focus handling, the detail dropdown is rebuilt from the type of the
        /// current header row, if there is one.
        /// </summary>
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string ls_type = string.Empty;
            base.dw_tree_RowNumberFocusChanged(sender,e,ab_redraw);
            if ((dw_1.il_CurrentRow > 0) && (dw_1.RowCount > 0))
            {
                ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
                ModifyChildStyle(ls_type);
            }
        }
        /// <summary>
        /// Points the detail "code" dropdown at the list for the given promotion type and preloads
        /// it from a cached file.
        /// </summary>
        public void ModifyChildStyle(string ls_type)
        {
            string ls_name = string.Empty;
            string ls_data = string.Empty;
            string ls_filename = string.Empty;
            // An empty type changes nothing and leaves is_type as it was.
            if (ls_type == is_type) return;
            if (ls_type == string.Empty) return;
            is_type = ls_type;
            // Only the four listed types get a dropdown; any other type, such as 商品折扣, removes it.
            switch (ls_type)
            {
                case "供应商折扣":
                    ls_name = "d_dddw_provider";
                    break;
                case "类别折扣":
                    ls_name = "d_dddw_comm_sort";
                    break;
                case "部门折扣":
                    ls_name = "d_dddw_depart";
                    break;
                case "商场折扣":
                    ls_name = "d_dddw_sys_organ";
                    break;
            }
            // Redraw stays off during the several Modify calls so the grid repaints once at the
            // end.
            dw_2.SetRedrawOff();
            if (ls_name != string.Empty)
            {
                dw_2.Modify(string.Format("code.dddw.name='{0}'", ls_name));
                dw_2.Modify("code.dddw.displaycolumn=name");
                dw_2.Modify("code.dddw.datacolumn=code");
                dw_2.Modify("code.dddw.allowedit='yes'");
                dw_2.Modify("code.dddw.AutoRetrieve=yes");
                DataWindowChild adw = dw_2.GetChild("code");
                // The cache file is ApplicationPath\temp\<corpid>_d_dddw_data\<list name>.txt; if
                // it is absent the dropdown is left to its own retrieval.
                ls_data = zg.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + ls_name + ".txt";
                if (File.Exists(ls_data))
                {
                    adw.ImportFile(ls_data, FileSaveAsType.Text);
                }
            }
            else
            { 
                // Setting an empty dropdown name detaches the list, so "code" takes free input
                // again.
                dw_2.Modify("code.dddw.name=''");
                dw_2.Modify("code.dddw.name=''");
            }
            dw_2.SetRedrawOn();
        }
        /// <summary>
        /// Handles header buttons only for a selected row of a saved bill that is not yet verified.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            xdic adic = null;
            string ls_id = string.Empty;
            string ls_tmp = string.Empty;
            Object aobj = null;
            string ls_name = string.Empty;
            if (dw_1.RowCount <= 0) return;
            if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount) return;
            if (is_billid == string.Empty) return;
            if (ib_verify) return;
            // b_1 can be triggered by a click under the mouse or by passing "b_1" as the sender.
            ls_name = dw_1.ObjectUnderMouse.Gob.Name;
            if ((sender is string && (string)sender == "b_1") || ls_name == "b_1")
            {
                // The provider column holds the chosen date or weekday text here, and it is given
                // to the chooser as its start value.
                ls_tmp = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                w_basic_datechoose w = new w_basic_datechoose();
                adic = new xdic();
                adic["Column"] = "code";
                adic["data"] = ls_tmp;
                adic["ChooseType"] = ls_tmp.StartsWith("日期") ? "日期" : "星期";
                // Weekday mode is used only when the text has a weekday character (一 to 日) and no
                // "日期", for example "星期一,星期三" opens as 星期 and an empty text opens as 日期.
                adic["ChooseType"] = (!ls_tmp.Any(c => "一二三四五六日".Contains(c)) || ls_tmp.IndexOf("日期")>=0) ? "日期" : "星期";
                w.is_LibraryList = is_LibraryList;
                w.zg = zg; 
                w.Tag = adic;
                // A cancel leaves the column untouched; on OK the chooser hands back its result
                // string in Tag.
                DialogResult rt = w.ShowDialog();
                if (rt != DialogResult.OK) return;
                aobj = w.Tag;
                ls_tmp = aobj as string;
                dw_1.SetItemString(dw_1.il_CurrentRow, "provider", ls_tmp);
                // Enables saving because the header row now has unsaved changes.
                ue_setMenu("m_save", "enabled", "true");
            }
            else
            {
                base.dw_1_ButtonClicked(sender, e);
            }
        }
    }
}
