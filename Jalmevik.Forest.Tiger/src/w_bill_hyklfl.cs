/*
 * A bill window built on w_bill_adjust edits a member-card rebate bill: one header row in dw_1
 * holds the discount type in "provider", and the detail grid dw_2 holds the lines, whose "code"
 * dropdown depends on that type. The constructor registers the window's application settings, and
 * ue_initializtion sets the bill code, tables, procedures and DataWindow objects before the window
 * is used. Changing the header's provider, or moving to another bill in the tree, calls
 * ModifyChildStyle to swap the dropdown, and is_type stops it from redoing work for the same type.
 * Detail edits are rejected until the header has an id and a provider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Jalmevik.Forest;
using System.IO;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
namespace Jalmevik.Forest.Tiger
{
    class w_bill_hyklfl : w_bill_adjust
    {
        /// <summary>
        /// Discount type whose dropdown is now applied to dw_2's code column; it starts empty, so
        /// the first nonempty type passed to ModifyChildStyle is applied.
        /// </summary>
        public string is_type = string.Empty;
        public w_bill_hyklfl() : base()
        {
            List<g.xdic> appcfg1 = new List<g.xdic>();
            // Registers an "AutoTre" checkbox setting that defaults to NO; its tip warns that
            // automatic review without new price labels can cause complaints.
            appcfg1.Add(new g.xdic(new object[] {
                "code","AutoTre","title","单据自动复核","type","checkbox","text","单据自动复核","value","单据自动复核	YES/单据自动复核	NO"
                ,"default","NO","tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!" }));
            appcfg1.Add(new g.xdic(new object[] {
                "code","remark","title","备注","type","text","value","","default","" }));

            (appconfig[ClassName]as g.xdic)["ApplicationConfig"] = appcfg1;
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // Adds a horizontal panel with the batch search and batch set buttons.
            Panel pn = CreateHButtonPanel("批量检索,批量设置", 3);
            splitContainer1.Panel2.Controls.Add(pn);
            // Brought to the front so it sits above the other controls in Panel2, then placed at
            // (10, 25).
            pn.BringToFront();
            pn.Location = new Point(10, 25);
        }
        public override void ue_initializtion()
        {


            string ls_filter = string.Empty;
            string autoclient = string.Empty;
            // The bill code is set before the title line, which reads its config by this code.
            is_bill_code = "bill_154";
            is_bill_type = "会员卡类返利";
            // The title is built from the organ code minus its first two characters plus the first
            // two characters of the configured message. Substring throws if the organ code is
            // shorter than two characters.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

            this.is_verify_proc = "up_agio_verify";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";

            base.ue_initializtion();
            // Appends stop and postpone to the menu list built by the base; the commas on both
            // sides keep each name delimited.
            this.is_MenuItems += ",m_stop,m_postpone,";
            this.is_treasurer_proc = "up_agio_treasurer";
            this.dw_1.DataWindowObject = "dw_bill_hyklfl_fath";    //主表
            this.dw_2.DataWindowObject = "dw_bill_vipagio_chi";  //明细表
            this.dw_3.DataWindowObject = "dw_bill_hyklfl_fath_foot";    //查询时连接表
            this.dw_tree.DataWindowObject = "dw_bill_hyklfl_fath_tree";

            // dw_tree and dw_3 share dw_1's buffers, so rows retrieved or inserted in dw_1 appear
            // in the tree and footer without a separate retrieve.
            this.dw_1.ShareData(dw_tree);
            this.dw_1.ShareData(dw_3);

            ls_filter = "select message from pos_config where code='SYS_VIPZK'";
            autoclient = zg.GetString(ls_filter);
            // Only an exact "YES" for SYS_VIPZK changes the header note t_9, which then warns that
            // higher-priority discounts run first and conflicts must be stopped in the query.
            if (autoclient == "YES")
                dw_1.Modify("t_9.text='注意事项：优先权高的优惠方式优先执行，暂未设置自动覆盖，如有冲突，请在查询中终止。'");
            // InsertRow(0) appends one blank header row.
            dw_1.InsertRow(0);
        }
        public override bool ue_addtive()
        {
            String moreitem1 = string.Empty;
            if (!base.ue_addtive())
                return false;
            moreitem1 = UserInfo.GetString("organ");
            // The user's own organ wins; only a user without one, in an organ with a centerid,
            // gets the whole organ list.
            if (OrganInfo.GetString("centerid") != string.Empty && moreitem1 == string.Empty)
            {
                moreitem1 = OrganInfo.GetString("OrganList");
            }
            // Wraps the list in commas and collapses doubled ones, e.g. "A," becomes ",A,," and
            // then ",A,".
            if (moreitem1 != string.Empty)
                moreitem1 = ("," + moreitem1 + ",").Replace(",,", ",");
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", moreitem1);
            // A new bill is valid from today through seven days later.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);
            // A change already rejected by the base gets no dropdown update.
            if (e.Action == ItemChangedAction.Reject)
                return;
            switch (e.ColumnName)
            {
                case "provider":
                    // The provider (discount type) is committed first and the detail dropdown
                    // follows the new value; the lines (a new bill's empty one) stay as they are.
                    if (!dw_1.AcceptText())
                        return;
                    // e.Data is the newly chosen discount type.
                    ModifyChildStyle(e.Data);
                    break;
            }
        }
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            DateTime ldt_startdate = new DateTime(1900, 1, 1);
            DateTime ldt_enddate = new DateTime(1900, 1, 1);
            String ls_filter = string.Empty;
            String code = string.Empty;
            String provider = string.Empty;
            Double vd_cost = 0.00;
            String id = string.Empty;
            String ls_source = string.Empty;
            String ls_state = string.Empty;
            String ls_curcode = string.Empty;
            String ls_data = string.Empty;
            String ls_compute = string.Empty;
            String ls_vipname = string.Empty;
            String title_data = string.Empty;
            Int32 row_count = 0;
            int ll_row = 0;
            Double modifier = 0;

            // Without a current header row there is no bill to attach the line to.
            if (this.dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            if (provider == string.Empty)
            {
                MessageBox.Show("请先设置折扣类型！");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            DataWindowChild dwc;
            switch (e.ColumnName)
            {
                case "code":
                    try
                    {
                        // Describe can throw for the dropdown name, and that failure is ignored.
                        ls_curcode = this.dw_2.Describe("code.dddw.name");
                    }
                    catch { }
                    //每次新记录的时候，自动更新成本价
                    if (provider == "商品折扣")
                    {
                        // For goods discounts the base handles the code first, and a rejection
                        // there stops the rest.
                        base.dw_2_ItemChanged(sender, e);
                        if (e.Action == ItemChangedAction.Reject)
                            return;
                        // A null start becomes 1901-01-01 and a null end becomes 1900-01-01, so a
                        // missing end date puts the end before any start from 1901 on and skips
                        // the cost lookup.
                        ldt_startdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate"); //有效期起始日期	
                        ldt_enddate = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate"); //有效期结束日期	

                        e.Action = ItemChangedAction.Accept;
                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        dw_2.SetItemString(e.RowNumber, "id", id);
                        // The new code is committed before the old prices are read and the new
                        // price, member price and cost are cleared.
                        dw_2.AcceptText();
                        Double vd_price = dw_2.GetItemDouble(e.RowNumber, "price_old");
                        dw_2.SetItemDouble(e.RowNumber, "price_new", 0.00);
                        vd_price = dw_2.GetItemDouble(e.RowNumber, "memp_old");
                        dw_2.SetItemNull(e.RowNumber, "memp_new");
                        dw_2.SetItemNull(e.RowNumber, "cost_new");
                        code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                        if (ldt_enddate >= ldt_startdate && code != string.Empty)
                        {
                            // Picks the lowest positive special cost for this code at the current
                            // organ whose period has started or starts within five days and has
                            // not ended; backslashes and quotes in the code are escaped for the
                            // SQL literal.
                            ls_filter = string.Format(@"select provider ,spec_costprice from specicost_info 
							where startdate<=date_add(now(),interval 5 day) 
								and enddate>=date_format(now(),'%Y-%m-%d') 
								and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1"
                                  , code.Replace("\\", "\\\\").Replace("'", "''"), SYS.organ_code);
                            List<xdic> result = zg.GetSQLJSon(ls_filter) as List<xdic>;
                            if (result.Count > 0)
                            {
                                ls_source = ForestJson.GetItem(result[0], "provider");
                                // Provider and cost are set only when the row names a provider;
                                // otherwise cost_new stays null from the clearing above.
                                if (ls_source != string.Empty)
                                {
                                    dw_2.SetItemString(e.RowNumber, "provider", ls_source);
                                    vd_cost = ForestJson.GetItemDouble(result[0], "spec_costprice");
                                    dw_2.SetItemDouble(e.RowNumber, "cost_new", vd_cost);
                                }
                            }
                        }
                    }
                    else
                    {
                        ll_row = e.RowNumber;
                        // For other discount types, nd and TICK get the row number times 100 when
                        // not positive (row 3 gives 300), and kd gets a new lowercase GUID when
                        // empty; each column is filled only if it exists.
                        if (dw_2.DataWindowColumnExists("nd"))
                        {
                            vd_cost = dw_2.IsItemNull(ll_row, "nd") ? 0 : dw_2.GetItemDouble(ll_row, "nd");
                            if (vd_cost <= 0)
                            {
                                vd_cost = ll_row * 100;
                                dw_2.SetItemDouble(ll_row, "nd", vd_cost);
                            }
                        }
                        if (dw_2.DataWindowColumnExists("kd"))
                        {
                            ls_filter = dw_2.IsItemNull(ll_row, "kd") ? string.Empty : dw_2.GetItemString(ll_row, "kd");
                            if (ls_filter == string.Empty)
                                dw_2.SetItemString(ll_row, "kd", Guid.NewGuid().ToString().ToLower());
                        }
                        if (dw_2.DataWindowColumnExists("TICK"))
                        {
                            vd_cost = dw_2.IsItemNull(ll_row, "TICK") ? 0 : dw_2.GetItemDouble(ll_row, "TICK");
                            if (vd_cost <= 0)
                            {
                                vd_cost = ll_row * 100;
                                dw_2.SetItemDouble(ll_row, "TICK", vd_cost);
                            }
                        }
                        dwc = dw_2.GetChild("code");
                        // Returning here skips the line fields and the refresh below.
                        if (dwc == null)
                            return;
                        code = "code='" + e.Data + "'";
                        // The typed value must match a code row in the current dropdown; an
                        // unmatched value is rejected.
                        row_count = dwc.FindRow(code, 1, dwc.RowCount);
                        if (row_count > 0)
                        {

                        }
                        else
                        {
                            MessageBox.Show("无效的数据输入");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                    }
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    dw_2.SetItemString(e.RowNumber, "id", id);
                    // The line's state records the header's discount type.
                    dw_2.SetItemString(e.RowNumber, "state", provider);

                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            // Every path that reaches this point refreshes the window, including ones the base
            // handled.
            this.ue_refresh();
        }
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string ls_type = string.Empty;
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);

            // After the base moves to another bill, the dropdown follows that bill's provider; the
            // same type as before does nothing.
            if (dw_1.il_CurrentRow > 0 && dw_1.RowCount > 0)
            {
                ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                ModifyChildStyle(ls_type);
            }
        }
        public void ModifyChildStyle(string ls_type)
        {
            String ls_modify = string.Empty, items = string.Empty, path_file = string.Empty;
            DataWindowChild list = null;
            // A repeated or empty type leaves the dropdown and is_type as they are.
            if (ls_type == this.is_type)
                return;
            if (ls_type == string.Empty)
                return;
            this.is_type = ls_type;


            // Four types map to dropdown objects; any other type, goods discount included, leaves
            // ls_modify empty, and the dropdown is removed below.
            switch (ls_type)
            {
                case "供应商折扣":
                    ls_modify = "d_dddw_provider";
                    break;
                case "类别折扣":
                    ls_modify = "d_dddw_comm_sort";
                    break;
                case "部门折扣":
                    ls_modify = "d_dddw_depart";
                    break;
                case "商场折扣":
                    ls_modify = "d_dddw_sys_organ";
                    break;
            }
            // Redraw stays off through all the Modify calls and resumes at the end in both
            // branches.
            dw_2.SetRedrawOff();
            if (ls_modify != string.Empty)
            {
                // The dropdown shows name and stores code.
                dw_2.Modify(string.Format("code.dddw.name='{0}'", ls_modify));
                dw_2.Modify("code.dddw.displaycolumn=name");
                dw_2.Modify("code.dddw.datacolumn=code");
                dw_2.Modify("code.dddw.allowedit=yes");
                dw_2.Modify("code.dddw.AutoRetrieve=yes");
                list = this.dw_2.GetChild("code");
                // Old rows are cleared so rows from the previous type do not remain.
                list.Reset();
                // Dropdown rows are loaded from a per-corp cached text file when it exists.
                // Otherwise the list is read from the server.
                path_file = ZGConvert.ApplicationPath + @"\temp\" + SYS.corpid + "_d_dddw_data\\" + ls_modify + ".txt";
                if (File.Exists(path_file))
                {
                    list.ImportFile(path_file, FileSaveAsType.Text);
                }
                else DataWindowChildLoadInfo(zg, dw_2, "code");
            }
            else
            {
                // Clearing the name detaches the dropdown from the code column.
                dw_2.Modify("code.dddw.name=''");
                dw_2.Modify("code.dddw.name=''");
            }
            dw_2.SetRedrawOn();
        }
        public override string GetButtonClickType(string as_name)
        {
            // Maps button columns to lookup kinds: "type" shares "vip_type", "moreitem" uses
            // "organ", and other names pass through unchanged.
            switch (as_name)
            {
                case "vip_type":
                case "type":
                    as_name = "vip_type";
                    break;
                case "moreitem":
                    as_name = "organ";
                    break;
                default:
                    break;
            }
            return as_name;
        }
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            xdic ls_params = null;
            String ls_orggroup = string.Empty;
            String data = string.Empty;

            Object ls_object = null;
            string buttonname = string.Empty;
            // Clicks do nothing without a valid current row, without a bill id, or on a verified
            // bill.
            if (dw_1.RowCount <= 0)
                return;
            if (!(this.dw_1.il_CurrentRow > 0 && this.dw_1.il_CurrentRow <= this.dw_1.RowCount))
                return;
            if (is_billid == string.Empty)
                return;
            if (ib_verify) return;
            buttonname = dw_1.ObjectUnderMouse.Gob.Name;
            // A sender string "b_1" runs the date chooser without a click on that button.
            if ((sender is string && (sender as string) == "b_1") || buttonname == "b_1")
            {
                data = dw_1.IsItemNull(dw_1.il_CurrentRow, "spfw") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "spfw");
                w_basic_datechoose ldw_where = new w_basic_datechoose();
                ls_params = new xdic();
                ls_params["Column"] = "code";
                ls_params["data"] = data;
                ls_params["ChooseType"] = data.StartsWith("日期") ? "日期" : "星期";
                // The chooser mode becomes "星期" when spfw contains any of 一二三四五六日 and no "日期",
                // otherwise "日期"; the "日期" check is needed because that word itself contains 日,
                // e.g. "一,三,五" gives 星期 while "日期..." gives 日期.
                ls_params["ChooseType"] = !(data.Any(c1 => "一二三四五六日".Contains(c1)) && data.IndexOf("日期") < 0) ? "日期" : "星期";
                ldw_where.is_LibraryList = is_LibraryList;
                ldw_where.zg = this.zg;
                // Parameters go to the dialog through Tag, and on OK the dialog's Tag holds the
                // chosen range.
                ldw_where.Tag = ls_params;

                DialogResult li_return = ldw_where.ShowDialog();
                if (li_return != DialogResult.OK)
                    return;
                ls_object = ldw_where.Tag;
                // A Tag that is not a string yields null here.
                data = ls_object as string;
                dw_1.SetItemString(dw_1.il_CurrentRow, "spfw", data);
                // Save is enabled because spfw was changed outside normal item editing.
                ue_setMenu("m_save", "enabled", "true");
            }
            else
            {
                base.dw_1_ButtonClicked(sender, e);
            }

        }

    }
}
