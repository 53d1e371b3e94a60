/*
 * Drives a price-adjustment bill screen built on w_bill_adjust. It has a header (dw_1, which
 * shares its rows with dw_tree and dw_3), a detail grid (dw_2) and a small extra grid (dw_4)
 * pinned to the top-right of the split panel. ue_initializtion must run first: it sets the bill
 * code, the procedures, the tables and the DataWindow objects before any row exists. The header's
 * provider column holds the current discount type, and ModifyChildStyle reshapes dw_2's code
 * column to match it whenever tree focus changes or provider is edited. The ItemChanged handlers
 * for dw_2 and dw_4 stamp key columns (id, corpid, nd, kd, TICK) onto rows as they are filled.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	
	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
	using g;

	/// <summary>
	/// 价格调整单
	/// </summary>
	internal class w_bill_djagio : w_bill_adjust
	{
        //当前折扣类型
        public string is_type = string.Empty;
		/// <summary>
		/// Builds two application settings for this screen, an AutoTre checkbox that defaults to NO
		/// and a free-text remark. It stores them as ApplicationConfig in this class's appconfig
		/// entry. If that entry is not an xdic, the `as` cast yields null and the assignment
		/// throws.
		/// </summary>
		public w_bill_djagio() : base()
        {
			List<g.xdic>
				xs_application_config
					= new List<g.xdic>()
						.Add("code","AutoTre","title","单据自动复核","type","checkbox","text","单据自动复核","value","单据自动复核\tYES/单据自动复核\tNO","default","NO"
							,"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"
							)
						.Add("code","remark","title","备注","type","text","value","","default","")
						;
			(appconfig[this.ClassName] as g.xdic)["ApplicationConfig"]=xs_application_config;
        }
        #region 建立组件
        public override void CreateComponent()
        {
            // The base call has to run first, because the code after it adds dw_4 into
            // splitContainer1's panel.
            base.CreateComponent();
            // dw_4 gets a fixed 300x160 size with no border or scroll bars, so its contents must
            // fit in that box. Its position is set in ue_resize, not here.
            splitContainer1.Panel2.Controls.Add(dw_4);
            dw_4.BorderStyle = DataWindowBorderStyle.None;
            dw_4.Width = 300;
            dw_4.Height = 160;
            dw_4.ScrollBars = DataWindowScrollBars.None;
        }

        protected override void ue_resize()
        {
            base.ue_resize();
            // Resize events can arrive while the form closes or before the split container exists,
            // so both cases are skipped.
            if (IsFormClosing) return;
            if (splitContainer1 == null) return;
            int ll_x;
            ll_x = splitContainer1.Panel2.Width;
            // Right-aligns dw_4 at the top of Panel2. For example, a panel 800 wide gives x = 800
            // - 300 = 500.
            dw_4.Location = new System.Drawing.Point(ll_x - dw_4.Width, 0);
        }

        #endregion

        #region 表明数据来源

        public override void SetDetailDataWindow()
        {
            base.SetDetailDataWindow();
            // Adds dw_4 to dw_chi next to the base detail windows, so any code that walks dw_chi
            // also handles it.
            dw_chi.Add(dw_4);
        }

        #endregion

        #region 初始化

        /// <summary>
        ///作用 初始化
        /// </summary>
        public override void ue_initializtion()
        {
            string ls_swap = string.Empty;
            is_bill_code = "bill_190";
            is_bill_type = "商品叠加特价促销";
            // Title is the organ code from its third character on plus the first two characters of
            // the configured message; a shorter message is used whole, and a too-short organ code throws.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_djagio_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            // The base runs after the bill and table fields above are set, so it sees them. The
            // menu list and treasurer procedure are set after it, so the menu list is appended to
            // what the base built and the procedure name replaces the base's value.
            base.ue_initializtion();
            //修改系统 MenuItems 的参数
            is_MenuItems += ",m_stop,m_postpone,";
            //设置审核过程名
            is_treasurer_proc = "up_djagio_treasurer";
            
            // Header, detail, footer and tree layouts. They must be assigned before ShareData and
            // InsertRow below.
            dw_1.DataWindowObject = "dw_bill_djagio_fath";
            dw_2.DataWindowObject = "dw_bill_djagio_chi";
            dw_3.DataWindowObject = "dw_bill_djagio_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_djagio_fath_tree";

            // With shared data, dw_tree and dw_3 show dw_1's rows. The blank row that InsertRow(0)
            // appends therefore shows up in all three windows.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
            
            dw_4.DataWindowObject = "dw_bill_djagio_acc";
            dw_4.is_LastColumn = "remark";
            dw_4.is_FirstColumn = "code";
            // A DataWindow find expression that matches dw_4 rows whose code is null or empty.
            dw_4.is_FindStr = "(isnull(code) or code='')";
        }
        #endregion

        public override string GetDataSourceTable(string dwname)
        {
            string ls_info = string.Empty;
            switch (dwname)
            {
                case "dw_printnum": ls_info = "bill_print"; break;
                case "dw_2": ls_info = "adjust_chi"; break;
                case "dw_4": ls_info = "adjust_acc"; break;
                case "dw_balanceinfo": ls_info = "account_prov"; break;
                // dw_2 and any name not listed here both resolve to adjust_chi, because
                // DetailTable is set to that table during initialisation.
                default: ls_info = DetailTable; break;
            }
            return ls_info;
        }
        /// <summary>
        /// 增加函数
        /// </summary>
        /// <returns>bool</returns>
        public override bool ue_addtive()
        {
            string ls_orglist = string.Empty;
            // The organ list is only filled once the base has created the new header row. If the
            // base fails, nothing is written.
            if (!base.ue_addtive()) return false;
            ls_orglist = UserInfo.GetString("organ");
            // When the user has no organ of their own and the organ has a centerid, the organ's
            // OrganList is used.
            if (OrganInfo.GetString("centerid") != string.Empty && ls_orglist == string.Empty) ls_orglist = OrganInfo.GetString("OrganList");
            // Wraps the list in commas and collapses doubled commas. For example, "A01,B02"
            // becomes ",A01,B02," and "A01," becomes ",A01,".
            if (ls_orglist != string.Empty) ls_orglist = ("," + ls_orglist + ",").Replace(",,", ",");
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_orglist);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            // A new bill defaults to a validity of seven days from today.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);
            // If the base rejected the edit, nothing further runs.
            if (e.Action == ItemChangedAction.Reject) return;
            string ls_column = string.Empty;
            RowFocusChangedEventArgs le_swap = null;
            ls_column = e.ColumnName;
            switch (ls_column)
            {
                case "provider":
                    // AcceptText commits the typed provider value into the row before the tree
                    // focus handler reads it. If validation fails, the handler stops there.
                    if (!dw_1.AcceptText()) return;
                    // Replays a focus change on the edited row so the tree-focus logic runs again
                    // with the new provider value.
                    le_swap = new RowFocusChangedEventArgs(e.RowNumber); dw_tree_RowFocusChanged(sender, le_swap);
                    break;
                default:
                    break;
            }
        }

        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            xdic
                lxd_osi     = null;
            string
                ls_code      = string.Empty
                , ls_billid    = string.Empty
                ;
            object
                lo_swap      = null
                ;
            string
                ls_info = string.Empty
                ;
            // The button does nothing unless there is a valid current header row, the bill already
            // has an id and the bill is not verified.
            if (!(dw_1.RowCount > 0)) return;
            if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount) return;
            if (is_billid == string.Empty) return;
            if (ib_verify) return;
            ls_info = dw_1.ObjectUnderMouse.Gob.Name;
            // b_1 can fire either from a click on the object named b_1 or from code that passes
            // the string "b_1" as sender.
            if ((sender is string && sender as string == "b_1") || ls_info == "b_1")
            {
                ls_code = dw_1.IsItemNull(dw_1.il_CurrentRow, "spfw") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "spfw");
                w_basic_datechoose lw_win = new w_basic_datechoose();
                lxd_osi = new xdic(); lxd_osi["Column"] = "code"; lxd_osi["data"] = ls_code;
                lxd_osi["ChooseType"] = ls_code.StartsWith("日期") ? "日期" : "星期";
                // The chooser opens in 日期 mode only when the current text contains none of the
                // characters 一二三四五六日 and does not contain 日期. Otherwise it opens in 星期 mode. For
                // example, an empty spfw gives 日期, while "一,三" gives 星期.
                lxd_osi["ChooseType"] = !ls_code.Any(c1 => "一二三四五六日".Contains(c1)) && ls_code.IndexOf("日期") < 0 ? "日期" : "星期";
                lw_win.is_LibraryList = is_LibraryList; lw_win.zg = zg;
                lw_win.Tag = lxd_osi;
                DialogResult li_swap = lw_win.ShowDialog();
                // Cancelling the dialog leaves spfw unchanged.
                if (li_swap != DialogResult.OK) return;
                lo_swap = lw_win.Tag;
                // The dialog returns its result through Tag. A Tag that is not a string yields
                // null here.
                ls_code = lo_swap as string;
                dw_1.SetItemString(dw_1.il_CurrentRow, "spfw", ls_code);
                // Enables the save menu, since spfw now differs from the saved value.
                ue_setMenu("m_save", "enabled", "true");
            }
            else
            {
                base.dw_1_ButtonClicked(sender, e);
            }
        }


        /// <summary>
        /// 详细
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_access = string.Empty;
            double ld_serial = 0;
            string ls_column;
            string ls_code, ls_info;
            switch (e.ColumnName)
            {
                #region code
                case "code":
                    // A blank code neither stamps keys nor reaches the base handler.
                    if (e.Data.Trim() == string.Empty) return;
                    // Under 类别折扣 the base code handling is skipped. The row is only stamped with
                    // the bill id and company, plus any missing nd, kd or TICK.
                    if (is_type == "类别折扣")
                    {
                        dw_2.SetItemString(e.RowNumber, "id", is_billid);
                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        if (dw_2.DataWindowColumnExists("nd"))
                        {
                            ld_serial = dw_2.IsItemNull(e.RowNumber, "nd") ? 0 : dw_2.GetItemDouble(e.RowNumber, "nd");
                            // A missing or non-positive nd becomes row × 100, so row 3 gets 300.
                            // nd values that are already set are kept.
                            if (ld_serial <= 0) { ld_serial = e.RowNumber * 100; dw_2.SetItemDouble(e.RowNumber, "nd", ld_serial); }
                        }
                        if (dw_2.DataWindowColumnExists("kd"))
                        {
                            ls_access = dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : dw_2.GetItemString(e.RowNumber, "kd");
                            // kd gets a new lowercase GUID only while it is empty, so re-editing
                            // the row keeps its key.
                            if (ls_access == string.Empty) dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
                        }
                        if (dw_2.DataWindowColumnExists("TICK"))
                        {
                            ld_serial = dw_2.IsItemNull(e.RowNumber, "TICK") ? 0 : dw_2.GetItemDouble(e.RowNumber, "TICK");
                            if (ld_serial <= 0) { ld_serial = e.RowNumber * 100; dw_2.SetItemDouble(e.RowNumber, "TICK", ld_serial); }
                        }
                    }else
                    {
                        base.dw_2_ItemChanged(sender, e);
                    }
                    
                    break;
                #endregion
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
        }

        public override void dw_4_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string 
                ls_code = string.Empty
                , 
                ls_info = string.Empty;
            List<string>
                ls_names = new List<string>();
                ;
            string ls_access, ls_kd;
            double ld_serial;
            int ll_row;
            // Edits are refused until a header row is current and carries an id. Without an id, a
            // message is shown first.
            if (dw_1.il_CurrentRow < 1) { e.Action = ItemChangedAction.Reject; return; }
            string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!"); e.Action = ItemChangedAction.Reject; return;
            }
            switch (e.ColumnName)
            {
                case "item_source":
                case "amount":
                case "price":
                case "costprice":
                case "remark":
                case "code":
                    ls_code = !dw_4.IsItemNull(e.RowNumber, "code") ? dw_4.GetItemString(e.RowNumber, "code") : string.Empty;
                    if (ls_code == string.Empty)
                    {
                        // A blank code gets the column's maximum value plus one, in three digits.
                        // No existing value gives "001", and a maximum of "007" gives "008".
                        // int.Parse throws on a non-numeric maximum, and values past 999 come out
                        // as four digits.
                        ls_code = dw_4.GetColumnMaxvalue("code");
                        if (ls_code == string.Empty) { ls_code = "001"; }
                        else { ls_code = (int.Parse(ls_code) + 1).ToString("000"); }
                        dw_4.SetItemString(e.RowNumber, "code", ls_code);
                    }
                    ll_row = e.RowNumber;
                    // Each edited row is tied to the current bill's id.
                    dw_4.SetItemString(ll_row, "id", ls_id);
                    if (dw_4.DataWindowColumnExists("corpid")) dw_4.SetItemString(ll_row, "corpid", SYS.corpid);
                    if (dw_4.DataWindowColumnExists("nd"))
                    {
                        ld_serial = dw_4.IsItemNull(ll_row, "nd") ? 0 : dw_4.GetItemDouble(ll_row, "nd");
                        if (ld_serial <= 0) { ld_serial = ll_row * 100; dw_4.SetItemDouble(ll_row, "nd", ld_serial); }
                    }
                    if (dw_4.DataWindowColumnExists("kd"))
                    {
                        ls_access = dw_4.IsItemNull(ll_row, "kd") ? string.Empty : dw_4.GetItemString(ll_row, "kd");
                        if (ls_access == string.Empty) dw_4.SetItemString(ll_row, "kd", Guid.NewGuid().ToString().ToLower());
                    }
                    if (dw_4.DataWindowColumnExists("TICK"))
                    {
                        ld_serial = dw_4.IsItemNull(ll_row, "TICK") ? 0 : dw_4.GetItemDouble(ll_row, "TICK");
                        if (ld_serial <= 0) { ld_serial = ll_row * 100; dw_4.SetItemDouble(ll_row, "TICK", ld_serial); }
                    }
                    break;
                default:
                    base.dw_4_ItemChanged(sender, e);
                    break;
            }
            // Refresh runs after both the stamping path and the base path, but not after an early
            // rejection.
            ue_refresh();
        }
        /// <summary>
        /// Switches dw_2's code column to suit a discount type. Known types get a drop-down list.
        /// Any other non-empty type gets a plain edit box and shows the price columns.
        /// </summary>
        public void ModifyChildStyle(string ls_type)
        {
            string ls_swap = string.Empty;
            string[] ls_temp;
            string ls_style = string.Empty;
            string ls_code = string.Empty;
            string ls_tempname = string.Empty;
            DataWindowChild ldwc_child = null;
            // Repeating the current type, or passing an empty one, changes nothing. An empty type
            // also leaves is_type as it was.
            if (ls_type == this.is_type) return;
            if (ls_type == string.Empty) return;
            is_type = ls_type;
            switch (ls_type)
            {
                case "供应商折扣":
                    ls_style = "d_dddw_provider"; break;
                // 商场折扣 and 会员价折扣 share the same organ list.
                case "商场折扣": case "会员价折扣":
                    ls_style = "d_dddw_sys_organ"; break;
                case "类别折扣":
                    ls_style = "d_dddw_comm_sort"; break;
                case "部门折扣":
                    ls_style = "d_dddw_depart"; break;
                default: ls_style = string.Empty;break;
            }
            // Redraw stays off while the many Modify calls run and is turned back on at the end.
            dw_2.SetRedrawOff();
            if (ls_style != string.Empty)
            {
                dw_2.Modify(String.Format("code.dddw.name='{0}'", ls_style));
                dw_2.Modify("code.dddw.displaycolumn=name");
                dw_2.Modify("code.dddw.datacolumn=code");
                dw_2.Modify("code.dddw.allowedit=yes");
                dw_2.Modify("code.dddw.AutoRetrieve=yes");
                dw_2.Modify("code.width='896'");
                ldwc_child = dw_2.GetChild("code");
                // The drop-down rows are cleared and then reloaded from a CSV file at
                // ApplicationPath\temp\<corpid>_d_dddw_data\<style>.txt, when that file exists.
                ldwc_child.Reset();
                ls_tempname = Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + ls_style + ".txt";
                if (File.Exists(ls_tempname))
                {
                    ldwc_child.ImportFile(ls_tempname, FileSaveAsType.Csv);
                }
                // List-based discounts hide the per-item price, discount, date and quantity-limit
                // columns and show state at x 4965.
                dw_2.Modify("price_new.visible='0'");
                dw_2.Modify("agio.visible='0'");
                dw_2.Modify("date_1.visible='0'");
                dw_2.Modify("minamou_buy.visible='0'");
                dw_2.Modify("maxamou_buy.visible='0'");
                dw_2.Modify("state.visible='1'");
                dw_2.Modify("state.x='4965'");
            }
            else
            {
                // Restores plain edit properties one at a time; the empty-entry check skips blanks
                // that the Split could produce.
                ls_temp = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');
                foreach (string ls_item in ls_temp)
                {
                    if (ls_item == string.Empty) continue;
                    dw_2.Modify("code." + ls_item);
                }
                
                dw_2.Modify("code.width='380'");
                dw_2.Modify("price_new.visible='1'");
                dw_2.Modify("agio.visible='1'");
                dw_2.Modify("date_1.visible='1'");
                dw_2.Modify("minamou_buy.visible='1'");
                dw_2.Modify("maxamou_buy.visible='1'");
                dw_2.Modify("state.visible='0'");
            }
            dw_2.SetRedrawOn();
        }
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string ls_type = string.Empty;
            base.dw_tree_RowNumberFocusChanged(sender,e,ab_redraw);
            if (dw_1.il_CurrentRow > 0 && dw_1.RowCount > 0)
            {
                // The header's provider value selects the discount type. A null provider maps to
                // empty, which leaves dw_2's style unchanged.
                ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                this.ModifyChildStyle(ls_type);
            }
        }

        public override string GetButtonClickType(string as_name)
        {
            string ls_name = as_name;
            // vip_type and type both map to vip_type, and moreitem maps to organ. Any other name
            // is returned as given.
            switch (ls_name)
            {
                case "vip_type":
                case "type":
                    ls_name = "vip_type";
                    break;
                case "moreitem":
                    ls_name = "organ";
                    break;
            }
            return ls_name;
        }
    }
}
