/*
 * Runs a bill window for 商品DM登记单 on top of w_bill_adjust. Its header DataWindow dw_1 shares its
 * rows with the tree and footer views, and the detail grid dw_2 is stored in adjust_fath and
 * adjust_chi. Editing a detail row pulls cost, provider and special cost prices from the database.
 * The special cost lookup runs on a background thread and writes its result back through Invoke,
 * using the hc1 connection and the _codelist busy list. A header date change can be copied to
 * every detail row, and a new bill gets a store list and a seven-day date range. Verifying warns
 * about overlapping pop_info promotions, runs the base verification, then runs the procedures for
 * linked adjust_fath bills as the window configuration allows.
 */
namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    internal class w_bill_dminfo : w_bill_adjust
    {
        /// <summary>
        /// Connection used only by the worker threads of DisplaySpecCostpriceInfo. The first worker
        /// creates it from zg, later workers reuse it, and it is also the lock object that
        /// serializes their queries.
        /// </summary>
        private HttpConnection hc1 = null;
        /// <summary>
        /// Codes whose lookup is in progress. DisplaySpecCostpriceInfo starts a worker only while
        /// this list is empty, so it works as a busy flag. A worker adds its code on entry and
        /// removes it about 300 ms after its query finishes.
        /// </summary>
        private List<string> _codelist = new List<string>();

        /// <summary>
        /// Registers the window's configuration items under appconfig[ClassName]; later code reads
        /// them back by code with GetWindowConfig. Each listbox or checkbox value string lists its
        /// choices as display text and stored value joined by a tab, with choices separated by a
        /// slash, so the checkbox items store YES or NO.
        /// </summary>
        public w_bill_dminfo()
        {
            List<g.xdic> list = new List<g.xdic> ();
            // Read by ue_addtive to choose a new bill's store list. The stored choices are 所有门店,
            // 操作员所属门店 and 当前门店.
            list.Add(new g.xdic(new object[]{"code","MoreItem","title","票据默认机构","type","listbox","value","所有门店\t所有门店/操作员所属门店\t操作员所属门店/当前门店\t当前门店/","default","操作员所属门店","tips","此配置项设置新增票据(多门店)默认值;\r\n    所有门店(默认):多门店为空;\r\n    操作员所属门店:操作员所属门店"}));
            // The second choice stores the literal text null. dw_2_ItemChanged compares the
            // setting against that string to blank the provider of a newly entered code.
            list.Add(new g.xdic(new object[]{"code","DefaultProvider","title","默认供应商","type","listbox","value","主供应商\t主供应商/null\tnull","default","","tips","设置生成的特供价方式!"}));
            // Days that jsdate is set before the header start date when dw_2_ItemChanged fills in
            // a new row's dates. An empty setting counts as 0.
            list.Add(new g.xdic(new object[]{"code","start_add","title","特供价前推天数","type","number","value","","default","0","tips","子表商品特供价的开始日期，在主表开始日期的基础上前推x天!"}));
            list.Add(new g.xdic(new object[]{"code","DefaultSpecType","title","默认特供价方式","type","listbox","value","特价供货(库存调差)\t特价供货(库存调差)/特价供货(不调差)\t特价供货(不调差)/特价供货(按销量调差)\t特价供货(按销量调差)/正价供货(按销量调差)\t正价供货(按销量调差)","default","特价供货(库存调差)","tips","设置生成的特供价方式!"}));
            // Read in the cost_new branch of dw_2_ItemChanged, and only YES turns the warning on.
            list.Add(new g.xdic(new object[]{"code","NewSpeccostTip","title","新特供高于供价提醒","type","checkbox","text","新特供高于供价提醒","value","新特供高于供价提醒\tYES/新特供高于供价提醒\tNO","default","NO","tips",""}));
            // This flag and the next two decide in ue_verify whether each linked bill type is
            // verified automatically. Any value other than YES skips bills of that type.
            list.Add(new g.xdic(new object[]{"code","AgioVerify","title","特价单自动审核","type","checkbox","text","特价单自动审核","value","特价单自动审核\tYES/特价单自动审核\tNO","default","YES","tips",""}));
            list.Add(new g.xdic(new object[]{"code","SpecicostVerify","title","特供价单自动审核","type","checkbox","text","特供价单自动审核","value","特供价单自动审核\tYES/特供价单自动审核\tNO","default","NO","tips",""}));
            list.Add(new g.xdic(new object[]{"code","DropdiscVerify","title","降扣单自动审核","type","checkbox","text","降扣单自动审核","value","降扣单自动审核\tYES/降扣单自动审核\tNO","default","YES","tips",""}));
            list.Add(new g.xdic(new object[]{"code","remark","title","备注","type","text","value","","default",""}));
            (base.appconfig[ClassName] as g.xdic)["ApplicationConfig"] = list;
        }

        /// <summary>
        /// Fits a value inside a single-quoted SQL literal by doubling each backslash and each
        /// single quote, so it's becomes it''s and a\b becomes a\\b. Null becomes an empty string,
        /// so a missing value still yields the well-formed literal ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Adds a button panel captioned 生成特供价/特价单 over the right pane at the fixed position (10,
        /// 25). RightMenuClicked picks its action by the clicked Button's Text, so this caption and
        /// that case label must stay identical. BringToFront keeps the panel above the pane's
        /// existing controls.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel panel = CreateHButtonPanel("生成特供价/特价单", 3, 0);
            base.splitContainer1.Panel2.Controls.Add(panel);
            panel.BringToFront();
            panel.Location = new Point(10, 25);
        }

        /// <summary>
        /// Appends one entry, m_sh_scale titled 传电子称, after the base window's menu items.
        /// </summary>
        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            List<g.xdic> list = null;
            list = base.CreateMenuList (as_menu);
            g.xdic item = new g.xdic(new object[4]{"name","m_sh_scale","title","传电子称"});
            list.Add(item);
            return list;
        }

        /// <summary>
        /// Fields assigned before base.ue_initializtion are already set when the base runs.
        /// is_treasurer_proc is assigned after it, so any value the base gives that field is
        /// replaced.
        /// </summary>
        public override void ue_initializtion()
        {
            this.is_bill_code = "bill_142";
            this.is_bill_type = "商品DM登记单";
            // Bill title is the organ code from its third character on, plus the first two
            // characters of the configured message. Substring throws if the organ code is under 2
            // characters; a shorter message is taken whole.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_dminfo_verify";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_bill_dminfo_query";
            base.ue_initializtion();
            this.is_treasurer_proc = "up_dminfo_treasurer";
            base.dw_1.DataWindowObject = "dw_bill_dminfo_fath";
            base.dw_2.DataWindowObject = "dw_bill_dminfo_chi";
            base.dw_3.DataWindowObject = "dw_bill_dminfo_fath_foot";
            base.dw_tree.DataWindowObject = "dw_bill_dminfo_fath_tree";
            // dw_tree and dw_3 share dw_1's rows, so header edits, the tree list and the footer
            // all show the same data. InsertRow(0) then appends one empty header row.
            base.dw_1.ShareData(base.dw_tree);
            base.dw_1.ShareData(base.dw_3);
            base.dw_1.InsertRow(0);
        }

        public override void ue_DataWindowButtonClicked()
        {
            // Every DataWindow button click on this window is handled as the organ type.
            this.ue_DataWindowButtonClicked("organ");
        }

        /// <summary>
        /// Maps a clicked column name to a lookup type: moreitem maps to organ and type maps to
        /// vip_type. Any other name, including null, comes back unchanged.
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            string ls_type = as_name;
            if (as_name != null)
            {
                if (as_name != "moreitem")
                {
                    if (as_name == "type")
                    {
                        ls_type = "vip_type";
                    }
                }
                else
                {
                    ls_type = "organ";
                }
            }
            return ls_type;
        }

        public override string GetWindowOptionEx(string as_type)
        {
            // Returns the same option text for every as_type.
            return "'price_new':null,'agio':null";
        }

        /// <summary>
        /// Fills spec_costprice of detail row li_row with the newest special cost price for
        /// as_code. The lookup runs on a background thread, so the handler that called it returns
        /// before the value arrives. If another lookup is still listed in _codelist, the call
        /// returns without querying, and the row keeps whatever spec_costprice it had.
        /// </summary>
        private void DisplaySpecCostpriceInfo(int li_row, string as_code)
        {
            string ls_sql = string.Empty;
            string ls_moreitem = string.Empty;
            DateTime ldt_start = DateTime.Today;
            string ls_value = string.Empty;
            // Header start date, or today when it is unset. Only records that start strictly
            // before this date are considered.
            ldt_start = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "startdate") ? DateTime.Today :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "startdate");
            ls_moreitem = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "moreitem") ? string.Empty :base.dw_1.GetItemString(base.dw_1.il_CurrentRow, "moreitem");
            // Under two characters covers an empty moreitem, which ue_addtive leaves when set to
            // 所有门店. In that case the lookup uses the current organ only.
            if (ls_moreitem.Length < 2)
            {
                ls_moreitem = SYS.organ_code;
            }
            if (this._codelist.Count < 1)
            {
                // The worker captures li_row, as_code, ls_moreitem and ldt_start as they are now.
                // The outer method returns right after Start, so these values no longer change.
                new Thread(delegate () {
                    try
                    {
                        if (this.hc1 == null)
                        {
                            this.hc1 = this.zg.Clone() as HttpConnection;
                        }
                        // Queries from overlapping calls run one at a time on the shared
                        // connection.
                        lock (this.hc1)
                        {
                            this._codelist.Add(as_code);
                            if (as_code != string.Empty)
                            {
                                if (!this.hc1.IsConnected)
                                {
                                    this.hc1.Open();
                                }
                                // moreitem is a comma list such as ,A01,A02, which splits into '',
                                // A01, A02 and '' and so becomes the IN list '','A01','A02',''.
                                string ls_organs = "'" + string.Join("','", SqlText(ls_moreitem).Split(new char[] { ',' })) + "'";
                                // Sorted by start date, newest first, and on an equal date the
                                // current organ's record comes before other stores'. The preferred
                                // record is therefore the first row returned.
                                ls_sql = string.Format("select spec_costprice from specicost_info where code='{0}' and organ in ({1}) and startdate<'{2}' order by startdate desc,(case when organ='{3}' then 0 else 1 end)", new object[] { SqlText(as_code), ls_organs, ldt_start.ToString("yyyy-MM-dd"), SqlText(SYS.organ_code) });
                                ls_value = this.hc1.GetString(ls_sql);
                                // A non-numeric result leaves the cell unchanged.
                                if (base_function.IsNumber(ls_value))
                                {
                                    // DataWindow cells are written on the UI thread through
                                    // Invoke, with redraw paused around the single write.
                                    this.Invoke(new Action(delegate {
                                        base.dw_2.SetRedrawOff();
                                        base.dw_2.SetItemDecimal(li_row, "spec_costprice",Convert.ToDecimal( ls_value));
                                        this.dw_2.SetRedrawOn();
                                    }));
                                }
                            }
                            // Keeping the code in _codelist for 300 ms more stops later calls from
                            // starting a new lookup during that time. The removal also runs when
                            // the code was empty.
                            Thread.Sleep(300);
                            this._codelist.Remove(as_code);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Errors are passed to g.xerr.save_exception and are not rethrown.
                        g.xerr.save_exception(exception);
                    }
                }) { IsBackground=true }.Start();
            }
        }

        /// <summary>
        /// Sets spec_costprice on each retrieved detail row with one query for all codes rather
        /// than one per row. A candidate record ended no more than six months ago and has already
        /// started. The ordering puts the current organ first and later end dates next, so the
        /// first match for a code is the preferred record. Rows with no match keep their value.
        /// </summary>
        public override void SetRetrieveResult(List<g.xdic> list)
        {
            string ls_sql = string.Empty;
            string ls_codes = string.Empty;
            string ls_moreitem = string.Empty;
            string ls_organs = string.Empty;
            // Codes become a quoted IN list, so A1 and B2 give 'A1','B2'. An empty list gives ''.
            ls_codes = "'" + string.Join("','", list.Select<g.xdic, string>(delegate (g.xdic row) {
                return SqlText(row.GetString("code"));
            })) + "'";
            // Unlike DisplaySpecCostpriceInfo, a null moreitem falls back to SYS.organ, and the
            // ordering prefers SYS.organ rather than SYS.organ_code.
            ls_moreitem = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "moreitem") ? SYS.organ : base.dw_1.GetItemString(base.dw_1.il_CurrentRow, "moreitem");
            ls_organs = "'" + string.Join("','", SqlText(ls_moreitem).Split(new char[] { ',' })) + "'";
            ls_sql = string.Format("select code,spec_costprice from specicost_info \r\n\t\t\t\twhere code in ({0}) and enddate>=date_add(now(),interval -6 month) and startdate<=date_format(now(),'%Y-%m-%d') and organ in ({1})\r\n\t\t\t\torder by (case when organ='{2}' then 0 else 1 end) asc,enddate desc", ls_codes, ls_organs, SqlText(SYS.organ));
            List<g.xdic> specList = this.zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            foreach (g.xdic rs in list)
            {
                // Example: code A1 has a record from another store ending on the 20th and one from
                // the current store ending on the 10th. The current store's record sorts first, so
                // its price is copied even though the other ends later.
                g.xdic found = specList.FirstOrDefault<g.xdic>(delegate (g.xdic row) {
                    return row.GetString("code") == rs.GetString("code");
                });
                if (found != null)
                {
                    rs["spec_costprice"] = found["spec_costprice"];
                }
            }
        }

        /// <summary>
        /// Handles the 生成特供价/特价单 menu entry or button and passes every other caption to the base.
        /// Pending edits in dw_main are accepted first, and if that fails nothing runs.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            List<g.xdic> list = new List<g.xdic>();
            string ls_sql = string.Empty;
            string ls_ids = string.Empty;
            List<g.xdic> agioList = null;
            List<g.xdic> specList = null;
            List<g.xdic> dropList = null;
            if (!base.dw_main.AcceptText())
            {
                return;
            }
            if (sender is ToolStripMenuItem)
            {
                ls_text = (sender as ToolStripMenuItem).Text;
            }
            else if (sender is Button)
            {
                ls_text = (sender as Button).Text;
            }
            switch (ls_text)
            {
                case "生成特供价/特价单":
                    // Takes the tree rows whose enddate is today or later and builds their ids
                    // into a quoted IN list. With no such rows the list is ''.
                    list = base.dw_tree.ExportJson(1, base.dw_tree.RowCount, "enddate>=date('" + DateTime.Today.ToString("yyyy-MM-dd") + "')", "");
                    ls_ids = "'" + string.Join("','", list.Select<g.xdic, string>(delegate (g.xdic row) {
                        return SqlText(row.GetString("id"));
                    })) + "'";
                    // Finds bills recorded in the last month whose billid is one of those ids,
                    // limited to the three bill types that each get their own window below.
                    ls_sql = string.Format("select * from adjust_fath where recdate>=date_add(now(),interval -1 month) and billid in ({0}) and bill_type in ('商品特价促销单','特供价通知单','降扣申请单')", ls_ids);
                    list = this.zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    agioList = list.FindAll(delegate (g.xdic row) {
                        return row.GetString("bill_type") == "商品特价促销单";
                    });
                    specList = list.FindAll(delegate (g.xdic row) {
                        return row.GetString("bill_type") == "特供价通知单";
                    });
                    dropList = list.FindAll(delegate (g.xdic row) {
                        return row.GetString("bill_type") == "降扣申请单";
                    });
                    // Each non-empty group is passed to OpenChildWindow for its matching bill
                    // window. A type with no bills opens nothing.
                    if ((agioList != null) && (agioList.Count > 0))
                    {
                        this.OpenChildWindow("w_bill_agio", "M", "商品特价促销单", "", agioList, true, null);
                    }
                    if ((specList != null) && (specList.Count > 0))
                    {
                        this.OpenChildWindow("w_bill_specicost", "M", "特供价通知单", "", specList, true, null);
                    }
                    if ((dropList != null) && (dropList.Count > 0))
                    {
                        this.OpenChildWindow("w_bill_dropdisc", "M", "降扣申请单", "", dropList, true, null);
                    }
                    break;

                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Offers to copy a changed header start or end date onto every detail row before the base
        /// handler runs. A value already rejected through DataChangedAction is rejected here too.
        /// If no detail row has a code, the base handler runs alone and no prompt appears.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int li_last_row = 0;
            int li_row = 1;
            DateTime ldt_start = new DateTime(1900, 1, 1);
            DateTime ldt_end = new DateTime(1900, 1, 1);
            if (base.dw_1.DataChangedAction == Sybase.DataWindow.ItemChangedAction.RejectDataValue)
            {
                e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
            }
            else
            {
                // FindRow returns 0 when no row has a non-empty code, so an empty grid, or one
                // with only blank rows, skips the copying.
                li_last_row = base.dw_2.FindRow("code<>''", 1, base.dw_2.RowCount);
                if (li_last_row < 1)
                {
                    base.dw_1_ItemChanged(sender, e);
                }
                else
                {
                    // The loop then covers every row up to RowCount, including rows whose code is
                    // still blank.
                    li_last_row = base.dw_2.RowCount;
                    string columnName = e.ColumnName;
                    if (columnName != null)
                    {
                        if (columnName != "startdate")
                        {
                            if (columnName == "enddate")
                            {
                                // Only the first 10 characters of the typed value are parsed, so a
                                // date followed by a time keeps its date part. An unparsable value
                                // makes Convert.ToDateTime throw.
                                ldt_end =Convert.ToDateTime(g.xapi.left(e.Data, 10));
                                if (MessageBox.Show("是否修改本单所有商品的特价结束日期？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    while (li_row <= li_last_row)
                                    {
                                        // jedate and sedate both take the new end date. If the
                                        // user answers No, the detail dates stay as they are while
                                        // the header still changes.
                                        base.dw_2.SetItemDateTime(li_row, "jedate", ldt_end);
                                        base.dw_2.SetItemDateTime(li_row, "sedate", ldt_end);
                                        li_row++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ldt_start =Convert.ToDateTime( g.xapi.left(e.Data, 10));
                            if (MessageBox.Show("是否修改本单所有商品的特价开始日期？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                while (li_row <= li_last_row)
                                {
                                    // Here jsdate gets the header start itself, without the
                                    // start_add offset that the defaulting in dw_2_ItemChanged
                                    // subtracts.
                                    base.dw_2.SetItemDateTime(li_row, "jsdate", ldt_start);
                                    base.dw_2.SetItemDateTime(li_row, "ssdate", ldt_start);
                                    li_row++;
                                }
                            }
                        }
                    }
                    // Runs for both date columns and for any other column once the detail rows are
                    // updated.
                    base.dw_1_ItemChanged(sender, e);
                }
            }
        }

        /// <summary>
        /// Handles detail edits by column. code fills defaults and starts lookups for a new item,
        /// provider loads that provider's cost, cost_new and price_new check the entered price
        /// against cost, and price_new may add pack or component rows. All edits are refused until
        /// the header row exists and has an id. ue_refresh runs at the end unless a branch returns
        /// early.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            DateTime ldt_start = new DateTime(1900, 1, 1);
            DateTime ldt_end = new DateTime(1900, 1, 1);
            string ls_find = string.Empty;
            string ls_code = string.Empty;
            string ls_result = string.Empty;
            DateTime ldt_date = new DateTime(1990, 1, 1);
            int li_row = 0;
            int li_start_add = 0;
            string ls_price = string.Empty;
            double ld_cost = 0.0;
            double ld_stock_cost = 0.0;
            double ld_price_old = 0.0;
            double ld_price_new = 0.0;
            double ld_cost_new = 0.0;
            string ls_sql = string.Empty;
            string ls_value = string.Empty;
            string ls_msg = string.Empty;
            bool lb_confirmed = false;
            if (base.dw_1.il_CurrentRow < 1)
            {
                e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
            }
            else
            {
                string ls_id = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "id") ? string.Empty :base.dw_1.GetItemString(base.dw_1.il_CurrentRow, "id");
                if (ls_id == string.Empty)
                {
                    MessageBox.Show("请先新增票据!");
                    e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
                }
                else
                {
                    switch (e.ColumnName)
                    {
                        case "code":
                            // The base handler checks the code first; if it rejects the code, none
                            // of the defaults below are applied.
                            base.dw_2_ItemChanged(sender, e);
                            if (e.Action == Sybase.DataWindow.ItemChangedAction.RejectDataValue)
                            {
                                return;
                            }
                            // When the first row of dw_commodity_list is a 联营 item, its rate is
                            // written into the row's cost columns instead of a purchase cost.
                            if (base.dw_commodity_list.RowCount > 0)
                            {
                                ls_value = base.dw_commodity_list.IsItemNull(1, "nature") ? string.Empty :base.dw_commodity_list.GetItemString(1, "nature");
                                if (ls_value.StartsWith("联营"))
                                {
                                    ld_cost = base.dw_commodity_list.IsItemNull(1, "rate") ? 0.0 :base.dw_commodity_list.GetItemDouble(1, "rate");
                                    base.dw_2.SetItemDouble(e.RowNumber, "costprice", ld_cost);
                                    base.dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_cost);
                                    base.dw_2.SetItemDouble(e.RowNumber, "cost_old", ld_cost);
                                }
                            }
                            base.dw_2.SetItemNull(e.RowNumber, "memp_new");
                            base.dw_2.SetItemNull(e.RowNumber, "cost_new");
                            // Fallback start 1901-01-01 is later than fallback end 1900-01-01, so
                            // with a missing header date the ldt_end >= ldt_start check fails and no
                            // dates are defaulted.
                            ldt_start = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "startdate");
                            ldt_end = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "enddate");
                            e.Action = Sybase.DataWindow.ItemChangedAction.RejectAndAllowFocusChange;
                            // corpid and id tie the row to the current company and to this bill's
                            // header id.
                            base.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                            base.dw_2.SetItemString(e.RowNumber, "id", ls_id);
                            // AcceptText commits pending edits, so the reads below see the row's
                            // current values.
                            base.dw_2.AcceptText();
                            ld_price_old = base.dw_2.GetItemDouble(e.RowNumber, "price_old");
                            ld_price_old = base.dw_2.IsItemNull(e.RowNumber, "memp_old") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "memp_old");
                            // The code is read back from the row, not from e.Data. An empty code
                            // skips the date defaults.
                            ls_code = base.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty :base.dw_2.GetItemString(e.RowNumber, "code");
                            ls_result = GetWindowConfig("start_add", "message", "");
                            // An empty start_add means 0, and a non-numeric value makes
                            // Convert.ToInt32 throw.
                            li_start_add = ((ls_result == string.Empty) || (ls_result.Length < 1)) ? 0 :Convert.ToInt32(ls_result);
                            if ((ldt_end >= ldt_start) && (ls_code != string.Empty))
                            {
                                // Dates are filled in only in two cases. For the only row, each
                                // empty date gets the header default. For a new last row, each
                                // empty date copies the row above, or the header default if that
                                // is empty too. Rows in the middle keep their dates. Example:
                                // header start on the 10th, end on the 17th and start_add 3 give
                                // jsdate the 7th, ssdate the 10th, and jedate and sedate the 17th.
                                if ((e.RowNumber == 1) && (base.dw_2.RowCount == 1))
                                {
                                    ldt_date = base.dw_2.IsItemNull(e.RowNumber, "jsdate") ? ldt_start.AddDays(-li_start_add) :base.dw_2.GetItemDateTime(e.RowNumber, "jsdate");
                                    base.dw_2.SetItemDateTime(e.RowNumber, "jsdate", ldt_date);
                                    ldt_date = base.dw_2.IsItemNull(e.RowNumber, "jedate") ? ldt_end :base.dw_2.GetItemDateTime(e.RowNumber, "jedate");
                                    base.dw_2.SetItemDateTime(e.RowNumber, "jedate", ldt_date);
                                    ldt_date = base.dw_2.IsItemNull(e.RowNumber, "ssdate") ? ldt_start :base.dw_2.GetItemDateTime(e.RowNumber, "ssdate");
                                    base.dw_2.SetItemDateTime(e.RowNumber, "ssdate", ldt_date);
                                    ldt_date = base.dw_2.IsItemNull(e.RowNumber, "sedate") ? ldt_end :base.dw_2.GetItemDateTime(e.RowNumber, "sedate");
                                    base.dw_2.SetItemDateTime(e.RowNumber, "sedate", ldt_date);
                                }
                                else if ((e.RowNumber == base.dw_2.RowCount) && (e.RowNumber > 1))
                                {
                                    li_row = e.RowNumber - 1;
                                    if (base.dw_2.IsItemNull(e.RowNumber, "jsdate"))
                                    {
                                        ldt_date = base.dw_2.IsItemNull(li_row, "jsdate") ? ldt_start.AddDays(-li_start_add) :base.dw_2.GetItemDateTime(li_row, "jsdate");
                                        base.dw_2.SetItemDateTime(e.RowNumber, "jsdate", ldt_date);
                                    }
                                    if (base.dw_2.IsItemNull(e.RowNumber, "jedate"))
                                    {
                                        ldt_date = base.dw_2.IsItemNull(li_row, "jedate") ? ldt_end :base.dw_2.GetItemDateTime(li_row, "jedate");
                                        base.dw_2.SetItemDateTime(e.RowNumber, "jedate", ldt_date);
                                    }
                                    if (base.dw_2.IsItemNull(e.RowNumber, "ssdate"))
                                    {
                                        ldt_date = base.dw_2.IsItemNull(li_row, "ssdate") ? ldt_start :base.dw_2.GetItemDateTime(li_row, "ssdate");
                                        base.dw_2.SetItemDateTime(e.RowNumber, "ssdate", ldt_date);
                                    }
                                    if (base.dw_2.IsItemNull(e.RowNumber, "sedate"))
                                    {
                                        ldt_date = base.dw_2.IsItemNull(li_row, "sedate") ? ldt_end :base.dw_2.GetItemDateTime(li_row, "sedate");
                                        base.dw_2.SetItemDateTime(e.RowNumber, "sedate", ldt_date);
                                    }
                                }
                            }
                            // Every provider listed for the code in provider_price, one per line,
                            // is joined with commas into provider_list. dw_2_ItemFocusChanged uses
                            // that list to filter the provider dropdown. This query has no state
                            // filter, unlike the one in dw_2_ItemFocusChanged.
                            ls_sql = "select provider from provider_price where code='" + SqlText(ls_code) + "'";
                            ls_value = this.zg.GetSQLResult(ls_sql).Replace("\r\n", ",").Replace("\n", ",");
                            base.dw_2.SetItemString(e.RowNumber, "provider_list", ls_value);
                            // Starts the background special cost lookup, which may finish after
                            // this handler has returned.
                            this.DisplaySpecCostpriceInfo(e.RowNumber, ls_code);
                            // When DefaultProvider is set to the stored choice null, the provider
                            // of the new row is blanked.
                            if (this.GetWindowConfig("DefaultProvider", "message", "") == "null")
                            {
                                base.dw_2.SetItemString(e.RowNumber, "provider", "");
                            }
                            break;

                        case "provider":
                            // Looks up the chosen provider's cost for this code among 正常 price
                            // records: rate for 联营 items, costprice for others. A record for the
                            // current organ wins, then the highest organ code, and only one row is
                            // read. A non-numeric result leaves costprice and cost_old unchanged.
                            ls_code = base.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : base.dw_2.GetItemString(e.RowNumber, "code");
                            ls_sql = string.Format("select (case when commodity.nature like '联营%' then provider_price.rate else provider_price.costprice end) from provider_price,commodity \r\n\t\t\t\t\t\t\twhere provider_price.provider='{0}' and provider_price.code='{1}' and commodity.code='{1}'\r\n\t\t\t\t\t\t\t\tand provider_price.state='正常'\r\n\t\t\t\t\t\torder by (case when provider_price.organ='{2}' then 0 else 1 end) asc,provider_price.organ desc limit 1", SqlText(e.Data), SqlText(ls_code), SqlText(SYS.organ_code));
                            ls_value = this.zg.GetSQLResult(ls_sql);
                            if ((ls_value != string.Empty) && base_function.IsNumber(ls_value))
                            {
                                ld_cost =Convert.ToDouble( ls_value);
                                base.dw_2.SetItemDouble(e.RowNumber, "costprice", ld_cost);
                                base.dw_2.SetItemDouble(e.RowNumber, "cost_old", ld_cost);
                            }
                            break;

                        case "cost_new":
                            // Blank input counts as 0; any other value is rounded to 2 decimals
                            // before the comparison.
                            ld_cost_new = string.IsNullOrWhiteSpace(e.Data) ? 0.0 : Math.Round(Convert.ToDouble(e.Data), 2);
                            ld_stock_cost = base.dw_2.IsItemNull(e.RowNumber, "stock_costprice") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "stock_costprice");
                            ld_cost = base.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "costprice");
                            // A zero costprice falls back to the stock cost. Example: costprice 0,
                            // stock_costprice 5.20 and an entry of 5.204 compare 5.20 with 5.20,
                            // so the warning shows when NewSpeccostTip is YES. This branch never
                            // rejects the edit.
                            if (ld_cost == 0.0)
                            {
                                ld_cost = ld_stock_cost;
                            }
                            ls_value = this.GetWindowConfig("", "NewSpeccostTip", "message", "");
                            if ((ld_cost_new >= ld_cost) && (ls_value == "YES"))
                            {
                                MsgBox.Show("商品特供价高于或等于正常供价！");
                            }
                            break;

                        case "price_new":
                            // The entered price is taken from e.Data, rounded to 2 decimals, with
                            // blank meaning 0.
                            ld_price_new = string.IsNullOrWhiteSpace(e.Data) ? 0.0 : Math.Round(Convert.ToDouble(e.Data), 2);
                            ld_price_old = base.dw_2.IsItemNull(e.RowNumber, "price_old") ? 0.0 : base.dw_2.GetItemDouble(e.RowNumber, "price_old");
                            // A failed AcceptText returns at once and skips ue_refresh.
                            if (!base.dw_2.AcceptText())
                            {
                                return;
                            }
                            // memp_new is reset to 0 on every price change.
                            base.dw_2.SetItemDouble(e.RowNumber, "memp_new", 0.0);
                            ls_code = base.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty :base.dw_2.GetItemString(e.RowNumber, "code");
                            if (ls_code != string.Empty)
                            {
                                ld_cost = base.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "costprice");
                                ld_cost_new = base.dw_2.IsItemNull(e.RowNumber, "cost_new") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "cost_new");
                                ld_stock_cost = base.dw_2.IsItemNull(e.RowNumber, "stock_costprice") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "stock_costprice");
                                ls_value = base.dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty :base.dw_2.GetItemString(e.RowNumber, "nature");
                                // A price above a known original price only raises a notice, and
                                // the edit stays.
                                if ((ld_price_new > ld_price_old) && (ld_price_old > 0.0))
                                {
                                    MsgBox.Show("商品特价高于商品原售价，特价将不会被执行！");
                                }
                                // The margin check uses cost_new when it is positive, else
                                // costprice, else stock_costprice. Example: cost_new 0, costprice
                                // 0 and stock_costprice 6.50 check the new price against 6.50.
                                if (ld_cost_new > 0.0)
                                {
                                    ld_cost = ld_cost_new;
                                }
                                if (ld_cost == 0.0)
                                {
                                    ld_cost = ld_stock_cost;
                                }
                                // 联营 items skip both margin checks. For other items, a price below
                                // cost needs the FV right and a confirmation, and without either
                                // the edit is rejected.
                                if (!ls_value.Contains("联营"))
                                {
                                    if (ld_cost > ld_price_new)
                                    {
                                        if (!this.uf_pur("FV"))
                                        {
                                            MsgBox.ShowError("新售价低于商品进价,你无负毛利变价权限!", new object[0]);
                                            e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
                                            return;
                                        }
                                        if (MessageBox.Show("新售价低于商品进价,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                                        {
                                            e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // The store's average stock cost is checked only when the
                                        // price is not below that cost. It is total sum_cost over
                                        // total amount across the current branch's departments,
                                        // and there is no result when total stock is 0 or less.
                                        // Example: 100.00 over 10 units gives 10.00, so a new
                                        // price of 9.00 triggers the same right check and
                                        // confirmation.
                                        ls_sql = "select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock,sys_depart \r\n\t\t\t\t\t\t\twhere cur_stock.code='" + SqlText(ls_code) + "' and cur_stock.depart=sys_depart.code and sys_depart.branch_id='" + SqlText(SYS.organ_code) + "' having sum(cur_stock.amount)>0 ";
                                        ls_result = this.zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                                        if ((ls_result != string.Empty) && base_function.IsNumber(ls_result))
                                        {
                                            ld_cost = Convert.ToDouble(ls_result);
                                            if (ld_cost > ld_price_new)
                                            {
                                                if (!this.uf_pur("FV"))
                                                {
                                                    MsgBox.ShowError("新售价小于库存成本,你无负毛利变价权限!", new object[0]);
                                                    e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
                                                    return;
                                                }
                                                if (MessageBox.Show("新售价小于库存成本,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                                                {
                                                    e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Pack sync. For "组装商品" the pack price is divided by each
                                // component amount, e.g. 12.00 / 6 = 2.0. For "单品" the unit price
                                // is multiplied up into each pack, e.g. 2.00 * 6 = 12.0. Both
                                // round to 1 decimal. Other natures leave ls_sql set by an earlier
                                // query.
                                switch (ls_value)
                                {
                                    case "组装商品":
                                        ls_msg = "该商品为组装商品,是否同步单盒价格?";
                                        ls_sql = "select commodity.code as code,Round(" + ld_price_new.ToString("0.00") + " / commodity_chi.amount,1) as price from commodity,commodity_chi where commodity.code=commodity_chi.code and commodity_chi.id='" + SqlText(ls_code) + "' and commodity_chi.amount > 0";
                                        break;

                                    case "单品":
                                        ls_msg = "该商品存在整件组合资料,是否同步整件价格?";
                                        ls_sql = "select commodity_chi.id as code,round(" + ld_price_new.ToString("0.00") + " * commodity_chi.amount,1) as price from commodity_chi where commodity_chi.code='" + SqlText(ls_code) + "' and commodity_chi.amount>0 and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') ";
                                        break;
                                }
                                // Skipped while IsAppCall is set, which the loop below does around
                                // its own nested call.
                                if ((ls_sql != string.Empty) && !base.IsAppCall)
                                {
                                    List<g.xdic> lstItems = this.zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                                    // Each returned code not yet in the grid becomes a new row.
                                    // Codes already in the grid are left unchanged, and entries
                                    // with a non-numeric price are skipped.
                                    foreach (g.xdic row in lstItems)
                                    {
                                        ls_code = ForestJson.GetItem(row, "code");
                                        ls_price = ForestJson.GetItem(row, "price");
                                        if (ls_code != string.Empty)
                                        {
                                            if (!base_function.IsNumber(ls_price))
                                            {
                                                continue;
                                            }
                                            ld_price_new =Convert.ToDouble(ls_price);
                                            ls_find = "code='" + ls_code + "'";
                                            li_row = base.dw_2.FindRow(ls_find, 1, base.dw_2.RowCount);
                                            if (li_row <= 0)
                                            {
                                                // The user is asked only once per edit, and
                                                // answering No stops any further rows from being
                                                // added.
                                                if (!lb_confirmed)
                                                {
                                                    if (MessageBox.Show(ls_msg, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                                                    {
                                                        break;
                                                    }
                                                    lb_confirmed = true;
                                                }
                                                // The new row is appended and run through this
                                                // handler's code branch, so it gets the same
                                                // defaults and lookups as a typed code; IsAppCall is
                                                // set around that call. Its prices are written
                                                // afterwards because the code branch clears
                                                // memp_new.
                                                li_row = base.dw_2.InsertRow(0);
                                                base.IsAppCall = true;
                                                base.dw_2.SetItemString(li_row, "code", ls_code);
                                                Sybase.DataWindow.ItemChangedEventArgs args = new Sybase.DataWindow.ItemChangedEventArgs(li_row, "code", ls_code, 4);
                                                this.dw_2_ItemChanged(sender, args);
                                                base.IsAppCall = false;
                                                base.dw_2.SetItemDouble(li_row, "price_new", ld_price_new);
                                                base.dw_2.SetItemDouble(li_row, "memp_new", ld_price_new);
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        default:
                            base.dw_2_ItemChanged(sender, e);
                            break;
                    }
                    // Runs after every branch that doesn't return early, including once inside
                    // each nested call made for an added row.
                    this.ue_refresh();
                }
            }
        }

        /// <summary>
        /// Narrows the provider dropdown to the providers known for the row's code when the
        /// provider cell gets focus. When focus moves to any other column, it clears that filter.
        /// Nothing happens during verification, without a header row, or without a bill id.
        /// </summary>
        public override void dw_2_ItemFocusChanged(object sender, Sybase.DataWindow.ItemFocusChangedEventArgs e)
        {
            Sybase.DataWindow.DataWindowChild child = null;
            string ls_filter = string.Empty;
            string ls_code = string.Empty;
            string ls_sql = string.Empty;
            string ls_result = string.Empty;
            string ls_provider_list = string.Empty;
            if (this.ib_verify || (base.dw_1.il_CurrentRow <= 0) || (base.dw_1.RowCount <= 0) || (this.is_billid == string.Empty))
            {
                return;
            }
            child = base.dw_2.GetChild("provider");
            if (e.ColumnName == "provider")
            {
                ls_code = base.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : base.dw_2.GetItemString(e.RowNumber, "code");
                // Without a code, the dropdown keeps its current filter.
                if (ls_code != string.Empty)
                {
                    ls_provider_list = base.dw_2.IsItemNull(e.RowNumber, "provider_list") ? string.Empty :base.dw_2.GetItemString(e.RowNumber, "provider_list");
                    // provider_list caches the providers. Only when it is empty is provider_price
                    // queried, for 正常 records grouped by provider, and the result stored back in
                    // the row.
                    if (ls_provider_list == string.Empty)
                    {
                        ls_sql = "select provider from provider_price where code='" + SqlText(ls_code) + "' and state='正常' group by provider";
                        ls_result = this.zg.GetSQLResult(ls_sql).Replace("\r\n", ",").Replace("\n", ",");
                        base.dw_2.SetItemString(e.RowNumber, "provider_list", ls_result);
                        ls_provider_list = ls_result;
                    }
                    // Keeps dropdown rows whose code occurs anywhere in the comma list. This is a
                    // substring test: with the list P10,P22, a provider coded P1 also shows,
                    // because %P1% matches P10.
                    ls_filter = "'" + ls_provider_list + "' like '%'+code+'%'";
                    child.SetFilter(ls_filter);
                    child.Filter();
                }
                // The provider column returns here without calling the base handler.
                return;
            }
            base.dw_2_ItemFocusChanged(sender, e);
            child.SetFilter("");
            child.Filter();
        }

        /// <summary>
        /// Only dw_2 edits go through the base check; edits in any other DataWindow pass without
        /// it. For dw_2 the base result is returned as it is.
        /// </summary>
        public override bool DataWindowCheckBeforeChanged(n_dwobject dwo, int ai_row, string as_column, string as_data, ref string as_errmsg)
        {
            if (dwo.Name != "dw_2")
            {
                return true;
            }
            if (!base.DataWindowCheckBeforeChanged(dwo, ai_row, as_column, as_data, ref as_errmsg))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// After the base creates the bill, fills in moreitem and sets a seven-day date range
        /// starting today. If the base fails, nothing here runs.
        /// </summary>
        public override bool ue_addtive()
        {
            string ls_moreitem = string.Empty;
            if (!base.ue_addtive())
            {
                return false;
            }
            // The setting 当前门店, or an OrganList of six characters or fewer, gives just the current
            // store in the form ,code,.
            if ((GetWindowConfig("MoreItem", "message", "") == "当前门店") || (OrganList.Length <= 6))
            {
                ls_moreitem = "," + SYS.organ_code + ",";
            }
            else if (GetWindowConfig("MoreItem", "message", "") != "所有门店")
            {
                ls_moreitem = UserInfo.GetString("organ");
                List<g.xdic> list = (OrganInfo["OrganDic"] as List<g.xdic>).FindAll(delegate (g.xdic row) {
                    return((row.GetString("branch_id") == SYS.organ_code) || (row.GetString("centerid") == SYS.organ_code)) && (row.GetString("code") ==  ls_moreitem);
                });
                if ((list == null) || (list.Count <= 0))
                {
                    ls_moreitem = SYS.organ_code;
                }
                if ((OrganInfo.GetString("centerid") != string.Empty) && (ls_moreitem == string.Empty))
                {
                    ls_moreitem = OrganInfo.GetString("OrganList");
                }
                if (ls_moreitem != string.Empty)
                {
                    // Wraps the list in commas and collapses doubled ones, so A01 becomes ,A01,
                    // and so does ,A01. Later splits turn the leading and trailing commas into ''
                    // entries.
                    ls_moreitem = ("," + ls_moreitem + ",").Replace(",,", ",");
                }
            }
            base.dw_1.SetItemString(base.dw_1.il_CurrentRow, "moreitem", ls_moreitem);
            base.dw_1.SetItemDateTime(base.dw_1.il_CurrentRow, "startdate", DateTime.Today);
            base.dw_1.SetItemDateTime(base.dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7.0));
            return true;
        }

        /// <summary>
        /// State 2 gets its own check in place of the base one. If any detail row has an amount
        /// above 0, the user must confirm with OK, and Cancel scrolls to the first such row and
        /// refuses. Other states go to the base.
        /// </summary>
        public override bool ue_CheckData(int ai_state)
        {
            int li_row = 0;
            if (ai_state != 2)
            {
                return base.ue_CheckData(ai_state);
            }
            li_row = base.dw_2.FindRow("amount>0", 1, base.dw_2.RowCount);
            if (li_row > 0)
            {
                if (MessageBox.Show("单据录入了最低购买，请确定继续？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
                {
                    base.dw_2.ScrollToRow(li_row);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verifies the DM bill in three steps. First it warns about items already in a pop_info
        /// promotion during the bill's dates. Then it runs the base verification, and last it
        /// verifies the linked bills that the configuration marks for automatic verification.
        /// Missing header dates count as today.
        /// </summary>
        public override bool ue_verify()
        {
            bool lb_ok = false;
            string ls_sql = string.Empty;
            List<g.xdic> list = null;
            string ls_id = string.Empty;
            string ls_bill_type = string.Empty;
            string ls_proc = string.Empty;
            DateTime ldt_start = DateTime.Today;
            DateTime ldt_end = DateTime.Today;
            string ls_msg = string.Empty;
            ldt_start = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "startdate") ? DateTime.Today :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "startdate");
            ldt_end = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "enddate") ? DateTime.Today :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "enddate");
            // A pop_info record counts when its period overlaps the bill's: it starts on or before
            // the bill end and ends on or after the bill start. Example: a bill from the 1st to
            // the 7th overlaps a promotion from the 5th to the 10th, but not one starting on the
            // 8th.
            ls_sql = string.Format("select adjust_chi.code from adjust_chi where id='{0}' and exists(select 1 from pop_info where pop_info.code=adjust_chi.code and pop_info.startdate<='{2}' and pop_info.enddate>='{1}')", SqlText(this.is_billid), ldt_start.ToString("yyyy-MM-dd"), ldt_end.ToString("yyyy-MM-dd"));
            list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            if ((list != null) && (list.Count > 0))
            {
                // At most five codes are listed before the question. Answering No stops before
                // anything is verified.
                ls_msg = string.Join("\r\n", list.Take<g.xdic>(5).Select<g.xdic, string>(delegate (g.xdic row) {
                    return row.GetString("code");
                }));
                ls_msg = ls_msg + "\r\n正在执行特价,是否继续?";
                if (MessageBox.Show(ls_msg, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return false;
                }
            }
            // Linked bills are handled only after the base verification succeeds.
            lb_ok = base.ue_verify();
            if (!lb_ok)
            {
                return false;
            }
            // Selects this bill's linked bills of the three types from the last month that have no
            // verifier yet.
            ls_sql = string.Format("select * from adjust_fath where recdate>=date_add(now(),interval -1 month) and billid='{0}' and bill_type in ('商品特价促销单','特供价通知单','降扣申请单') and ifnull(verifier,'')='' ", SqlText(this.is_billid));
            list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            if (list != null)
            {
                foreach(g.xdic bill in list)
                {
                    ls_id = bill.GetString("id");
                    ls_bill_type = bill.GetString("bill_type");
                    if (ls_bill_type == "商品特价促销单")
                    {
                        ls_proc = "up_agio_verify";
                        if (this.GetWindowConfig("", "AgioVerify", "message", "") != "YES")
                        {
                            continue;
                        }
                    }
                    else if (ls_bill_type == "特供价通知单")
                    {
                        ls_proc = "up_specicost_verify";
                        if (this.GetWindowConfig("", "SpecicostVerify", "message", "") != "YES")
                        {
                            continue;
                        }
                    }
                    else if (ls_bill_type == "降扣申请单")
                    {
                        ls_proc = "up_dropdisc_verify";
                        if (this.GetWindowConfig("", "DropdiscVerify", "message", "") != "YES")
                        {
                            continue;
                        }
                    }
                    // Each procedure gets corpid, the linked bill id and op_name. The finally
                    // block clears the info box, but an exception from ExecuteProc still leaves
                    // ue_verify and the remaining bills are not processed.
                    try
                    {
                        u_infobox.setinfo("正在审核" + ls_id + "...");
                        ls_sql = string.Format("execute {0} '{1}','{2}','{3}'", new object[] { ls_proc, SqlText(SYS.corpid), SqlText(ls_id), SqlText(op_name) });
                        zg.ExecuteProc(ls_sql);
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                    }
                }
            }
            // This line is reached only after the base verification succeeded, so it returns true.
            return lb_ok;
        }
    }
}
