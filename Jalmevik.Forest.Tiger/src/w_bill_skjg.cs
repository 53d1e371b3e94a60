/*
 * Sets up and runs the bill for card-payment prices (商品刷卡价格) on top of the w_bill_agio bill
 * window. dw_1 holds the header and shares its data with dw_tree and dw_3, and dw_2 holds the
 * detail lines. The header's "type" column decides how dw_2's "code" column is edited, and it is
 * re-read whenever the tree focus or that column changes. Detail edits are refused until the
 * header has an id and a type. Code entries are then either handed to the base product logic or
 * checked against the code dropdown.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Sybase.DataWindow;
using g;
using Jalmevik.Forest;
using dw = Sybase.DataWindow;
using nn = Jalmevik.NoName;
using System.Linq;
namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_skjg : Jalmevik.Forest.Tiger.w_bill_agio
    {
        /// <summary>
        /// Caches the header type last applied by ModifyChildStyle, so a repeated call with the
        /// same type leaves dw_2 untouched.
        /// </summary>
        public string is_type = string.Empty;
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_bill_code = "bill_124";
            is_bill_type = "商品刷卡价格";
            // Substring(2) throws if organ_code is shorter than two characters; a shorter
            // configured message gives a shorter prefix.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_MenuItems += ",m_stop,m_postpone,";
            is_treasurer_proc = "up_agio_treasurer";
            dw_1.DataWindowObject = "dw_bill_skjg_fath";
            dw_2.DataWindowObject = "dw_bill_skjg_chi";
            dw_3.DataWindowObject = "dw_bill_agio_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_agio_fath_tree";
            // The inherited header SQL names the special-offer bill type, so the card-price name
            // is substituted into it before any retrieve.
            dw_1.is_sql = dw_1.is_sql.Replace("商品特价促销单", "商品刷卡价格");
            dw_1.Modify("t_billname.text='商品刷卡价格设置'");
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            // Starts with one empty header row, so header edits and the current-row checks have a
            // row to work on.
            dw_1.InsertRow(0);
        }
        public override bool ue_CheckData(int ai_state)
        {
            int ll_find = 0;
            switch (ai_state)
            {
                // State 1 breaks out to the base check. State 2 only asks the question below and
                // returns true without calling the base. Any other state goes straight to the
                // base.
                case 1:
                    break;
                case 2:
                    // Finds the first detail row with a minimum purchase amount. If the user
                    // cancels, that row is scrolled into view and the check fails.
                    ll_find = dw_2.FindRow("MINAMOU_BUY>0", 1, dw_2.RowCount);
                    if (ll_find > 0)
                    {
                        if (MessageBox.Show("单据录入了最低购买，请确定继续？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
                        {
                            dw_2.ScrollToRow(ll_find);
                            return false;
                        }
                    }
                    return true;
            }
            return base.ue_CheckData(ai_state);
        }
        public override string GetButtonClickType(string as_name)
        {
            // Maps the header's button columns to the picker types: "type" and "vip_type" both
            // open the VIP-type picker, "moreitem" opens the organ picker, and any other name
            // passes through unchanged.
            switch (as_name)
            {
                case "vip_type":
                case "type":
                    as_name = "vip_type";
                    break;
                case "moreitem":
                    as_name = "organ";
                    break;
            }
            return as_name;
        }
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            g.xdic lxdic_param = null;
            string ls_filter = string.Empty;
            string ls_controls = string.Empty;
            object lObj1;
            string ls_name = string.Empty;
            // Nothing opens unless there is a valid current header row, the bill already has an id
            // and it is not verified.
            if (dw_1.RowCount <= 0)
                return;
            if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount)
                return;
            if (is_billid == string.Empty)
                return;
            if (ib_verify)
                return;
            ls_name = dw_1.ObjectUnderMouse.Gob.Name;
            // Button b_1 can be raised either by clicking it or by passing the name "b_1" as the
            // sender.
            if ((sender is string && ((string)sender) == "b_1")
                || ls_name == "b_1")
            {
                // The contractid column holds the chosen date or weekday text, and it is handed to
                // the chooser to be edited.
                ls_controls = dw_1.IsItemNull(dw_1.il_CurrentRow, "contractid") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "contractid");
                w_basic_datechoose lw_dates = new w_basic_datechoose();
                lxdic_param = new g.xdic();
                lxdic_param["Column"] = "code";
                lxdic_param["data"] = ls_controls;
                lxdic_param["ChooseType"] = (ls_controls.StartsWith("日期") ? "日期" : "星期");
                // This value is the one passed to the chooser. "星期" is chosen only when the text
                // contains one of 一二三四五六日 and does not contain "日期". For example, "一,三" gives 星期,
                // while "" and "日期2024" give 日期.
                lxdic_param["ChooseType"] = (!(ls_controls.Any(c1 => "一二三四五六日".Contains(c1)) && ls_controls.IndexOf("日期") < 0) ? "日期" : "星期");
                lw_dates.is_LibraryList = is_LibraryList;
                lw_dates.zg = zg;

                lw_dates.Tag = lxdic_param;
                DialogResult ldr = lw_dates.ShowDialog();
                if (ldr != DialogResult.OK)
                    return;
                // The chooser returns its result by replacing its Tag with a string. A Tag that is
                // not a string yields null, and null is what gets stored.
                lObj1 = lw_dates.Tag;
                ls_controls = lObj1 as string;
                dw_1.SetItemString(dw_1.il_CurrentRow, "contractid", ls_controls);
                ue_setMenu("m_save", "enabled", "true");
            }
            else
            {
                base.dw_1_ButtonClicked(sender, e);
            }
        }
        public override void dw_1_ItemChanged(object sender, dw.ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);
            if (e.Action == ItemChangedAction.Reject)
                return;
            switch (e.ColumnName)
            {
                // After a type change the text is committed first, so the focus handling reads the
                // new type and restyles dw_2's code column.
                case "type":
                    if (!dw_1.AcceptText())
                        return;
                    RowFocusChangedEventArgs lrowfoc = new RowFocusChangedEventArgs(e.RowNumber);
                    dw_tree_RowFocusChanged(sender, lrowfoc);
                    break;
            }
        }
        public override void dw_2_ItemChanged(object sender, dw.ItemChangedEventArgs e)
        {
            DateTime ldt_val1 = new DateTime(1900, 1, 1);
            DateTime ldt_val2 = new DateTime(1900, 1, 1);
            String ls_sql = string.Empty;
            String ls_dddw_name = string.Empty;
            string ls_spec_provider = string.Empty;
            double ldb_price = 0;
            string ls_code = string.Empty;
            string ls_type_code = string.Empty;
            string ls_provider = string.Empty;
            string ls_color = string.Empty;
            string ls_size = string.Empty;
            string ls_fincode = string.Empty;
            string ls_filter = string.Empty;
            int ll_find = 0;
            int ll_row = 0;
            string ls_null = string.Empty;
            double ldb_temp = 0;
            // Edits to detail rows are rejected until there is a current header row that has an id
            // and an execution type.
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            string ls_min = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_min == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            object lObj1 = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
            ls_code = (lObj1 as string);
            if (ls_code == string.Empty)
            {
                MessageBox.Show("请先设置执行类型！");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            switch (e.ColumnName)
            {
                case "code":
                    try
                    {
                        // Reading the dropdown name may fail when the column has no dropdown, so
                        // any error is ignored.
                        ls_sql = dw_2.Describe(e.ColumnName + ".dddw.name");
                    }
                    catch
                    {
                    }
                    // The product type is handled by the base, which validates the code and fills
                    // price columns. Other types go to the else branch.
                    if (ls_code == "商品")
                    {
                        base.dw_2_ItemChanged(sender, e);
                        if (e.Action == ItemChangedAction.Reject)
                            return;
                        // A null start date becomes 1901-01-01 and a null end date becomes
                        // 1900-01-01. When both are null the end is before the start, and the
                        // special-cost lookup below is skipped.
                        ldt_val1 = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                        ldt_val2 = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                        e.Action = ItemChangedAction.RejectAndAllowFocusChange;
                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        dw_2.SetItemString(e.RowNumber, "id", ls_min);
                        dw_2.AcceptText();
                        double ldb_oldprice = dw_2.IsItemNull(e.RowNumber, "price_old") ? 0 : dw_2.GetItemDouble(e.RowNumber, "price_old");
                        // Products with no positive selling price are rejected, because a discount
                        // cannot be applied to a price of zero.
                        if (ldb_oldprice <= 0)
                        {
                            MessageBox.Show("该商品售价为0,无法进行折扣!");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        // The new prices and the new cost are cleared, so no earlier values stay
                        // on the row after the product changes.
                        dw_2.SetItemDouble(e.RowNumber, "price_new", 0);
                        ldb_oldprice = dw_2.IsItemNull(e.RowNumber, "memp_old") ? 0 : dw_2.GetItemDouble(e.RowNumber, "memp_old");
                        dw_2.SetItemNull(e.RowNumber, "memp_new");
                        dw_2.SetItemNull(e.RowNumber, "cost_new");
                        ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                        if (ldt_val2 >= ldt_val1 && ls_code != string.Empty)
                        {
                            // Picks the lowest positive special cost for this code and organ from
                            // the periods that start within five days of now and have not ended.
                            // Backslashes and quotes in both values are escaped before they are
                            // put into the SQL.
                            ls_sql = string.Format(@"select provider ,spec_costprice from specicost_info 
							where startdate<=date_add(now(),interval 5 day) 
								and enddate>=date_format(now(),'%Y-%m-%d') 
								and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", ls_code.Replace("\\", "\\\\").Replace("'", "''"), (SYS.organ_code ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''"));
                            List<xdic> ljat_ret = zg.GetSQLJSon(ls_sql) as List<xdic>;
                            if (ljat_ret.Count > 0)
                            {
                                ls_spec_provider = ForestJson.GetItem(ljat_ret[0], "provider");
                                // The provider and the new cost are only taken when the matching
                                // record names a provider.
                                if (ls_spec_provider != string.Empty)
                                {
                                    dw_2.SetItemString(e.RowNumber, "provider", ls_spec_provider);
                                    ldb_temp = ForestJson.GetItemDouble(ljat_ret[0], "spec_costprice");
                                    dw_2.SetItemDouble(e.RowNumber, "cost_new", ldb_temp);
                                }
                            }
                        }
                    }
                    else
                    {
                        ll_row = e.RowNumber;

                        // A missing or non-positive sort value is set to the row number times 100,
                        // so row 3 gets 300. TICK below follows the same rule.
                        if (dw_2.DataWindowColumnExists("nd"))
                        {
                            ldb_temp = dw_2.IsItemNull(ll_row, "nd") ? 0 : dw_2.GetItemDouble(ll_row, "nd");
                            if (ldb_temp <= 0)
                            {
                                ldb_temp = ll_row * 100;
                                dw_2.SetItemDouble(ll_row, "nd", ldb_temp);
                            }
                        }
                        if (dw_2.DataWindowColumnExists("kd"))
                        {
                            ls_color = dw_2.IsItemNull(ll_row, "kd") ? string.Empty : dw_2.GetItemString(ll_row, "kd");
                            // An empty kd gets a fresh lowercase GUID, so each line has its own
                            // key.
                            if (ls_color == string.Empty)
                                dw_2.SetItemString(ll_row, "kd", Guid.NewGuid().ToString().ToLower());
                        }

                        if (dw_2.DataWindowColumnExists("TICK"))
                        {
                            ldb_temp = dw_2.IsItemNull(ll_row, "TICK") ? 0 : dw_2.GetItemDouble(ll_row, "TICK");
                            if (ldb_temp <= 0)
                            {
                                ldb_temp = ll_row * 100;
                                dw_2.SetItemDouble(ll_row, "TICK", ldb_temp);
                            }
                        }
                       
                        DataWindowChild ldwc_dddw = dw_2.GetChild("code");
                        if (ldwc_dddw == null)
                            return;
                        // For non-product types the entered code must exist in the code dropdown's
                        // data. Otherwise the edit is rejected with "无效的数据输入".
                        ls_filter = "code='" + e.Data + "'";
                        ll_find = ldwc_dddw.FindRow(ls_filter, 1, ldwc_dddw.RowCount);
                        if (ll_find <= 0)
                        {
                            MessageBox.Show("无效的数据输入");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                    }
                    // Both branches stamp the line with the company id and the header id before
                    // the edit is accepted.
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    dw_2.SetItemString(e.RowNumber, "id", ls_min);
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            // Runs after every edit that is not rejected early, including the edits passed to the
            // base.
            ue_refresh();
        }
        public override void dw_tree_RowNumberFocusChanged(object sender,
            RowFocusChangedEventArgs e, bool ab_redraw = true
            )
        {
            string ls_type = string.Empty;
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
            // After the base moves focus, dw_2 is restyled for the type of the header row that is
            // now current.
            if (dw_1.il_CurrentRow > 0 && dw_1.RowCount > 0)
            {
                ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
                ModifyChildStyle(ls_type);
            }
        }
        public void ModifyChildStyle(string ls_type)
        {
            string ls_color = string.Empty;
            string ls_size = string.Empty;
            string ls_file = string.Empty;
            DataWindowChild ldwc_child = null;

            // Returns at once for an empty type or one already applied. is_type is recorded before
            // the style changes, so each new type is applied once.
            if (ls_type == is_type) return;
            if (ls_type == string.Empty)
                return;
            is_type = ls_type;
            switch (ls_type)
            {
                // Only "类别" maps to a dropdown, d_dddw_comm_sort. Every other type gives the code
                // column a plain edit style.
                case "类别":
                    ls_size = "d_dddw_comm_sort";
                    break;
            }

            // Redraw is paused while the column is modified in several steps and turned back on at
            // the end.
            dw_2.SetRedrawOff();
            if (ls_size != string.Empty)
            {
                dw_2.Modify(string.Format("code.dddw.name='{0}'", ls_size));
                dw_2.Modify("code.dddw.displaycolumn=name");
                dw_2.Modify("code.dddw.datacolumn=code");
                dw_2.Modify("code.dddw.allowedit=yes");
                dw_2.Modify("code.dddw.AutoRetrieve=yes");
                dw_2.Modify("code.width='896'");
                ldwc_child = dw_2.GetChild("code");
                ldwc_child.Reset();
                // The dropdown rows come from a per-company cache file under the application's
                // temp folder. If that file is missing, the child stays empty after Reset.
                ls_file = (nn.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + ls_size + ".txt");
                if (System.IO.File.Exists(ls_file))
                {
                    ldwc_child.ImportFile(ls_file, FileSaveAsType.Text);
                }
            }
            else
            {
                // The edit settings are split on spaces and applied one Modify at a time. Empty
                // pieces are skipped.
                string[] rgEditStyle = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');
                foreach (string ls_editstyle in rgEditStyle)
                {
                    if (ls_editstyle == string.Empty)
                        continue;
                    dw_2.Modify("code." + ls_editstyle);
                }
                dw_2.Modify("code.width='380'");
            }
            dw_2.SetRedrawOn();

        }
    }
}
