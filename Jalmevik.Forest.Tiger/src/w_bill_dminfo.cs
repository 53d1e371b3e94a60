namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Bill form for promotional price bills: per-product special price, supplier cost, date ranges
    /// and store scope, stored in adjust_fath / adjust_chi.
    /// </summary>
    internal class w_bill_dminfo : w_bill_adjust
    {
        /// <summary>
        /// Separate connection cloned from zg so the background spec-cost lookup does not share the
        /// UI thread's connection; created lazily on first use.
        /// </summary>
        private HttpConnection hc1 = null;
        /// <summary>
        /// Codes whose spec-cost lookup is in flight. While it is non-empty,
        /// DisplaySpecCostpriceInfo starts no new lookup, so rapid edits are dropped rather than
        /// queued.
        /// </summary>
        private List<string> _codelist = new List<string>();

        public w_bill_dminfo()
        {
            // Window options. Each xdic lists key/value pairs; "value" holds choices as
            // "label\tvalue" entries separated by "/".
            List<g.xdic> list = new List<g.xdic> ();
            list.Add(new g.xdic(new object[]{"code","MoreItem","title","票据默认机构","type","listbox","value","所有门店\t所有门店/操作员所属门店\t操作员所属门店/当前门店\t当前门店/","default","操作员所属门店","tips","此配置项设置新增票据(多门店)默认值;\r\n    所有门店(默认):多门店为空;\r\n    操作员所属门店:操作员所属门店"}));
            list.Add(new g.xdic(new object[]{"code","DefaultProvider","title","默认供应商","type","listbox","value","主供应商\t主供应商/null\tnull","default","","tips","设置生成的特供价方式!"}));
            list.Add(new g.xdic(new object[]{"code","start_add","title","特供价前推天数","type","number","value","","default","0","tips","子表商品特供价的开始日期，在主表开始日期的基础上前推x天!"}));
            list.Add(new g.xdic(new object[]{"code","DefaultSpecType","title","默认特供价方式","type","listbox","value","特价供货(库存调差)\t特价供货(库存调差)/特价供货(不调差)\t特价供货(不调差)/特价供货(按销量调差)\t特价供货(按销量调差)/正价供货(按销量调差)\t正价供货(按销量调差)","default","特价供货(库存调差)","tips","设置生成的特供价方式!"}));
            list.Add(new g.xdic(new object[]{"code","NewSpeccostTip","title","新特供高于供价提醒","type","checkbox","text","新特供高于供价提醒","value","新特供高于供价提醒\tYES/新特供高于供价提醒\tNO","default","NO","tips",""}));
            list.Add(new g.xdic(new object[]{"code","AgioVerify","title","特价单自动审核","type","checkbox","text","特价单自动审核","value","特价单自动审核\tYES/特价单自动审核\tNO","default","YES","tips",""}));
            list.Add(new g.xdic(new object[]{"code","SpecicostVerify","title","特供价单自动审核","type","checkbox","text","特供价单自动审核","value","特供价单自动审核\tYES/特供价单自动审核\tNO","default","NO","tips",""}));
            list.Add(new g.xdic(new object[]{"code","DropdiscVerify","title","降扣单自动审核","type","checkbox","text","降扣单自动审核","value","降扣单自动审核\tYES/降扣单自动审核\tNO","default","YES","tips",""}));
            list.Add(new g.xdic(new object[]{"code","remark","title","备注","type","text","value","","default",""}));
            (base.appconfig[ClassName] as g.xdic)["ApplicationConfig"] = list;
        }

        /// <summary>
        /// Escapes backslashes and single quotes for embedding inside a quoted SQL literal; null
        /// becomes an empty string. Every user- or row-supplied value placed in SQL here goes
        /// through this.
        /// </summary>
        private static string SqlText(string value)
        {
            // Backslashes are doubled first; if quotes were doubled first, a later backslash pass
            // would not touch them, but the order keeps "\'" from becoming an escaped quote.
            return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The button text must match the case label in RightMenuClicked, which dispatches on
            // the control's Text.
            Panel panel = CreateHButtonPanel("生成特供价/特价单", 3, 0);
            base.splitContainer1.Panel2.Controls.Add(panel);
            panel.BringToFront();
            panel.Location = new Point(10, 25);
        }

        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            List<g.xdic> list = null;
            list = base.CreateMenuList (as_menu);
            g.xdic item = new g.xdic(new object[4]{"name","m_sh_scale","title","传电子称"});
            list.Add(item);
            return list;
        }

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
            // Base initialization runs after the table and proc names are set, since it reads
            // them; the treasurer proc and DataWindow objects are assigned afterwards.
            base.ue_initializtion();
            this.is_treasurer_proc = "up_dminfo_treasurer";
            base.dw_1.DataWindowObject = "dw_bill_dminfo_fath";
            base.dw_2.DataWindowObject = "dw_bill_dminfo_chi";
            base.dw_3.DataWindowObject = "dw_bill_dminfo_fath_foot";
            base.dw_tree.DataWindowObject = "dw_bill_dminfo_fath_tree";
            // dw_tree and dw_3 share dw_1's buffer, so edits to the header show in both without a
            // retrieve.
            base.dw_1.ShareData(base.dw_tree);
            base.dw_1.ShareData(base.dw_3);
            base.dw_1.InsertRow(0);
        }

        public override void ue_DataWindowButtonClicked()
        {
            this.ue_DataWindowButtonClicked("organ");
        }

        /// <summary>
        /// Maps a DataWindow button name to the lookup type: "moreitem" opens the organ picker,
        /// "type" opens vip_type, any other name (and null) passes through unchanged.
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            string str = as_name;
            string str2 = str;
            if (str2 != null)
            {
                if (str2 != "moreitem")
                {
                    if (str2 == "type")
                    {
                        str = "vip_type";
                    }
                }
                else
                {
                    str = "organ";
                }
            }
            return str;
        }

        public override string GetWindowOptionEx(string as_type)
        {
            return "'price_new':null,'agio':null";
        }

        /// <summary>
        /// Fills spec_costprice for one detail row from the newest specicost_info row that starts
        /// before the header start date, within the bill's stores, preferring the current organ on
        /// equal start dates. Runs on a background thread and writes back through Invoke.
        /// </summary>
        private void DisplaySpecCostpriceInfo(int li_row, string as_code)
        {
            string ls_sql = string.Empty;
            string ls_moreitem = string.Empty;
            DateTime today = DateTime.Today;
            string ls_value = string.Empty;
            today = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "startdate") ? DateTime.Today :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "startdate");
            ls_moreitem = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "moreitem") ? string.Empty :base.dw_1.GetItemString(base.dw_1.il_CurrentRow, "moreitem");
            // An empty or one-character store list falls back to the current organ.
            if (ls_moreitem.Length < 2)
            {
                ls_moreitem = SYS.organ_code;
            }
            // Skip when a lookup is already running; this lookup is not retried later.
            if (this._codelist.Count < 1)
            {
                new Thread(delegate () {
                    try
                    {
                        if (this.hc1 == null)
                        {
                            // Cloning happens inside the thread, so two threads started close
                            // together could each see null; the lock below covers only the query.
                            this.hc1 = this.zg.Clone() as HttpConnection;
                        }
                        lock (this.hc1)
                        {
                            this._codelist.Add(as_code);
                            if (as_code != string.Empty)
                            {
                                if (!this.hc1.IsConnected)
                                {
                                    this.hc1.Open();
                                }
                                // "a,b" becomes 'a','b' for the IN list; an empty segment from
                                // leading or trailing commas adds '' which matches no organ.
                                string str = "'" + string.Join("','", SqlText(ls_moreitem).Split(new char[] { ',' })) + "'";
                                // Strict "<" on startdate: a price starting on the bill's own
                                // start date is not picked up.
                                ls_sql = string.Format("select spec_costprice from specicost_info where code='{0}' and organ in ({1}) and startdate<'{2}' order by startdate desc,(case when organ='{3}' then 0 else 1 end)", new object[] { SqlText(as_code), str, today.ToString("yyyy-MM-dd"), SqlText(SYS.organ_code) });
                                ls_value = this.hc1.GetString(ls_sql);
                                if (base_function.IsNumber(ls_value))
                                {
                                    // DataWindow controls must be touched on the UI thread.
                                    this.Invoke(new Action(delegate {
                                        base.dw_2.SetRedrawOff();
                                        base.dw_2.SetItemDecimal(li_row, "spec_costprice",Convert.ToDecimal( ls_value));
                                        this.dw_2.SetRedrawOn();
                                    }));
                                }
                            }
                            // Holds the code in _codelist for 300 ms after the query, so edits
                            // inside that window start no new lookup.
                            Thread.Sleep(300);
                            this._codelist.Remove(as_code);
                        }
                    }
                    catch (Exception exception)
                    {
                        g.xerr.save_exception(exception);
                    }
                }) { IsBackground=true }.Start();
            }
        }

        /// <summary>
        /// After the detail rows are retrieved, fills spec_costprice from the specicost_info row
        /// for the same code. Only rows ending within the last 6 months and already started count;
        /// the current organ comes first, then the latest end date. Codes with no match keep their
        /// value.
        /// </summary>
        public override void SetRetrieveResult(List<g.xdic> list)
        {
            string ls_sql = string.Empty;
            string ls_codes = string.Empty;
            string ls_moreitem = string.Empty;
            string ls_organs = string.Empty;
            // With an empty list this yields "''", so the IN clause is still valid and matches
            // nothing.
            ls_codes = "'" + string.Join("','", list.Select<g.xdic, string>(delegate (g.xdic row) {
                return SqlText(row.GetString("code"));
            })) + "'";
            // A null store list falls back to SYS.organ here, while DisplaySpecCostpriceInfo uses
            // SYS.organ_code.
            ls_moreitem = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "moreitem") ? SYS.organ : base.dw_1.GetItemString(base.dw_1.il_CurrentRow, "moreitem");
            ls_organs = "'" + string.Join("','", SqlText(ls_moreitem).Split(new char[] { ',' })) + "'";
            ls_sql = string.Format("select code,spec_costprice from specicost_info \r\n\t\t\t\twhere code in ({0}) and enddate>=date_add(now(),interval -6 month) and startdate<=date_format(now(),'%Y-%m-%d') and organ in ({1})\r\n\t\t\t\torder by (case when organ='{2}' then 0 else 1 end) asc,enddate desc", ls_codes, ls_organs, SqlText(SYS.organ));
            List<g.xdic> specList = this.zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            foreach (g.xdic rs in list)
            {
                // FirstOrDefault takes the first match, so the ORDER BY above decides which price
                // wins.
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
        /// Handles both the panel button and the context menu by their text. The generate action
        /// opens the related agio, spec-cost and drop-discount bills for the unexpired DM bills in
        /// the tree.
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
            // Pending edits are committed first so the export and queries see them; a failed
            // AcceptText aborts.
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
                    // Only tree rows whose enddate is today or later.
                    list = base.dw_tree.ExportJson(1, base.dw_tree.RowCount, "enddate>=date('" + DateTime.Today.ToString("yyyy-MM-dd") + "')", "");
                    ls_ids = "'" + string.Join("','", list.Select<g.xdic, string>(delegate (g.xdic row) {
                        return SqlText(row.GetString("id"));
                    })) + "'";
                    // Related bills are matched by billid = DM bill id and limited to those
                    // recorded in the last month; older ones are not opened.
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
                    // Each bill type opens its own child window only when at least one bill of
                    // that type exists.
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
        /// When the header start or end date changes and the detail has any coded row, offers to
        /// copy the new date into every detail row. The start date goes to jsdate/ssdate, the end
        /// date to jedate/sedate.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int num = 0;
            int num2 = 1;
            DateTime time = new DateTime(0x76c, 1, 1);
            DateTime time2 = new DateTime(0x76c, 1, 1);
            // A rejection already decided for this value is passed through without running the
            // cascade.
            if (base.dw_1.DataChangedAction == Sybase.DataWindow.ItemChangedAction.RejectDataValue)
            {
                e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
            }
            else
            {
                // With no coded detail row there is nothing to cascade, so only the base handler
                // runs.
                num = base.dw_2.FindRow("code<>''", 1, base.dw_2.RowCount);
                if (num < 1)
                {
                    base.dw_1_ItemChanged(sender, e);
                }
                else
                {
                    num = base.dw_2.RowCount;
                    string columnName = e.ColumnName;
                    string str2 = columnName;
                    if (str2 != null)
                    {
                        if (!(str2 == "startdate"))
                        {
                            if (str2 == "enddate")
                            {
                                // Only the first 10 characters ("yyyy-MM-dd") are parsed; a time
                                // part in e.Data is ignored.
                                time2 =Convert.ToDateTime(g.xapi.left(e.Data, 10));
                                if (MessageBox.Show("是否修改本单所有商品的特价结束日期？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    while (num2 <= num)
                                    {
                                        base.dw_2.SetItemDateTime(num2, "jedate", time2);
                                        base.dw_2.SetItemDateTime(num2, "sedate", time2);
                                        num2++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            time =Convert.ToDateTime( g.xapi.left(e.Data, 10));
                            if (MessageBox.Show("是否修改本单所有商品的特价开始日期？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                while (num2 <= num)
                                {
                                    base.dw_2.SetItemDateTime(num2, "jsdate", time);
                                    base.dw_2.SetItemDateTime(num2, "ssdate", time);
                                    num2++;
                                }
                            }
                        }
                    }
                    // The base handler runs after the cascade for both columns and any other
                    // column.
                    base.dw_1_ItemChanged(sender, e);
                }
            }
        }

        /// <summary>
        /// Detail-row edits. A code sets up defaults, dates and the provider list. A provider loads
        /// its cost. cost_new warns against the normal cost. price_new checks it against cost, then
        /// offers to sync pack/unit prices.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            DateTime time = new DateTime(0x76c, 1, 1);
            DateTime time2 = new DateTime(0x76c, 1, 1);
            string strValue = string.Empty;
            string str2 = string.Empty;
            string str4 = string.Empty;
            DateTime time3 = new DateTime(1990, 1, 1);
            int num = 0;
            int num2 = 0;
            string str5 = string.Empty;
            double num3 = 0.0;
            double num4 = 0.0;
            double num5 = 0.0;
            double num8 = 0.0;
            double num10 = 0.0;
            string str6 = string.Empty;
            string str7 = string.Empty;
            string str8 = string.Empty;
            bool flag = false;
            // Detail edits need a current header row and a saved bill id; otherwise the value is
            // rejected.
            if (base.dw_1.il_CurrentRow < 1)
            {
                e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
            }
            else
            {
                string str9 = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "id") ? string.Empty :base.dw_1.GetItemString(base.dw_1.il_CurrentRow, "id");
                if (str9 == string.Empty)
                {
                    MessageBox.Show("请先新增票据!");
                    e.Action = Sybase.DataWindow.ItemChangedAction.RejectDataValue;
                }
                else
                {
                    switch (e.ColumnName)
                    {
                        case "code":
                            // The base handler validates and fills the commodity first; if it
                            // rejects, nothing else is set.
                            base.dw_2_ItemChanged(sender, e);
                            if (e.Action == Sybase.DataWindow.ItemChangedAction.RejectDataValue)
                            {
                                return;
                            }
                            if (base.dw_commodity_list.RowCount > 0)
                            {
                                str7 = base.dw_commodity_list.IsItemNull(1, "nature") ? string.Empty :base.dw_commodity_list.GetItemString(1, "nature");
                                // For "联营" items the cost is the commodity's rate, written into
                                // all three cost columns.
                                if (str7.StartsWith("联营"))
                                {
                                    num3 = base.dw_commodity_list.IsItemNull(1, "rate") ? 0.0 :base.dw_commodity_list.GetItemDouble(1, "rate");
                                    base.dw_2.SetItemDouble(e.RowNumber, "costprice", num3);
                                    base.dw_2.SetItemDouble(e.RowNumber, "cost_new", num3);
                                    base.dw_2.SetItemDouble(e.RowNumber, "cost_old", num3);
                                }
                            }
                            base.dw_2.SetItemNull(e.RowNumber, "memp_new");
                            base.dw_2.SetItemNull(e.RowNumber, "cost_new");
                            // Fallback start 1901-01-01 is later than fallback end 1900-01-01, so
                            // with a missing header date the time2 >= time check fails and no
                            // dates are defaulted.
                            time = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "startdate") ? new DateTime(0x76d, 1, 1) :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "startdate");
                            time2 = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "enddate") ? new DateTime(0x76c, 1, 1) :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "enddate");
                            // The handler sets the row values itself; this keeps the typed value
                            // from being applied again over them while still letting focus move.
                            e.Action = Sybase.DataWindow.ItemChangedAction.RejectAndAllowFocusChange;
                            base.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                            base.dw_2.SetItemString(e.RowNumber, "id", str9);
                            base.dw_2.AcceptText();
                            // This value is overwritten on the next line.
                            num5 = base.dw_2.GetItemDouble(e.RowNumber, "price_old");
                            num5 = base.dw_2.IsItemNull(e.RowNumber, "memp_old") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "memp_old");
                            str2 = base.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty :base.dw_2.GetItemString(e.RowNumber, "code");
                            str4 = GetWindowConfig("start_add", "message", "");
                            // start_add shifts only jsdate earlier. For example a start of
                            // 2024-05-10 with start_add 3 gives jsdate 2024-05-07, while ssdate
                            // stays 2024-05-10. A non-numeric setting throws in Convert.ToInt32.
                            num2 = ((str4 == string.Empty) || (str4.Length < 1)) ? 0 :Convert.ToInt32(str4);
                            if ((time2 >= time) && (str2 != string.Empty))
                            {
                                // The only row takes its missing dates from the header; existing
                                // values are kept.
                                if ((e.RowNumber == 1) && (base.dw_2.RowCount == 1))
                                {
                                    time3 = base.dw_2.IsItemNull(e.RowNumber, "jsdate") ? time.AddDays(-num2) :base.dw_2.GetItemDateTime(e.RowNumber, "jsdate");
                                    base.dw_2.SetItemDateTime(e.RowNumber, "jsdate", time3);
                                    time3 = base.dw_2.IsItemNull(e.RowNumber, "jedate") ? time2 :base.dw_2.GetItemDateTime(e.RowNumber, "jedate");
                                    base.dw_2.SetItemDateTime(e.RowNumber, "jedate", time3);
                                    time3 = base.dw_2.IsItemNull(e.RowNumber, "ssdate") ? time :base.dw_2.GetItemDateTime(e.RowNumber, "ssdate");
                                    base.dw_2.SetItemDateTime(e.RowNumber, "ssdate", time3);
                                    time3 = base.dw_2.IsItemNull(e.RowNumber, "sedate") ? time2 :base.dw_2.GetItemDateTime(e.RowNumber, "sedate");
                                    base.dw_2.SetItemDateTime(e.RowNumber, "sedate", time3);
                                }
                                else if ((e.RowNumber == base.dw_2.RowCount) && (e.RowNumber > 1))
                                {
                                    num = e.RowNumber - 1;
                                    if (base.dw_2.IsItemNull(e.RowNumber, "jsdate"))
                                    {
                                        time3 = base.dw_2.IsItemNull(num, "jsdate") ? time.AddDays(-num2) :base.dw_2.GetItemDateTime(num, "jsdate");
                                        base.dw_2.SetItemDateTime(e.RowNumber, "jsdate", time3);
                                    }
                                    if (base.dw_2.IsItemNull(e.RowNumber, "jedate"))
                                    {
                                        time3 = base.dw_2.IsItemNull(num, "jedate") ? time2 :base.dw_2.GetItemDateTime(num, "jedate");
                                        base.dw_2.SetItemDateTime(e.RowNumber, "jedate", time3);
                                    }
                                    if (base.dw_2.IsItemNull(e.RowNumber, "ssdate"))
                                    {
                                        time3 = base.dw_2.IsItemNull(num, "ssdate") ? time :base.dw_2.GetItemDateTime(num, "ssdate");
                                        base.dw_2.SetItemDateTime(e.RowNumber, "ssdate", time3);
                                    }
                                    if (base.dw_2.IsItemNull(e.RowNumber, "sedate"))
                                    {
                                        time3 = base.dw_2.IsItemNull(num, "sedate") ? time2 :base.dw_2.GetItemDateTime(num, "sedate");
                                        base.dw_2.SetItemDateTime(e.RowNumber, "sedate", time3);
                                    }
                                }
                            }
                            str6 = "select provider from provider_price where code='" + SqlText(str2) + "'";
                            // Providers come back one per line and are stored comma-joined; the
                            // focus handler filters the provider dropdown against this string.
                            str7 = this.zg.GetSQLResult(str6).Replace("\r\n", ",").Replace("\n", ",");
                            base.dw_2.SetItemString(e.RowNumber, "provider_list", str7);
                            this.DisplaySpecCostpriceInfo(e.RowNumber, str2);
                            // With DefaultProvider set to "null", the provider the base filled is
                            // cleared so the user must choose one.
                            if (this.GetWindowConfig("DefaultProvider", "message", "") == "null")
                            {
                                base.dw_2.SetItemString(e.RowNumber, "provider", "");
                            }
                            break;

                        case "provider":
                            str2 = base.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : base.dw_2.GetItemString(e.RowNumber, "code");
                            // Cost for this provider/code with state '正常'. "联营" items use rate
                            // instead of costprice. The current organ's row comes first, then the
                            // highest organ code, and only one row is taken.
                            str6 = string.Format("select (case when commodity.nature like '联营%' then provider_price.rate else provider_price.costprice end) from provider_price,commodity \r\n\t\t\t\t\t\t\twhere provider_price.provider='{0}' and provider_price.code='{1}' and commodity.code='{1}'\r\n\t\t\t\t\t\t\t\tand provider_price.state='正常'\r\n\t\t\t\t\t\torder by (case when provider_price.organ='{2}' then 0 else 1 end) asc,provider_price.organ desc limit 1", SqlText(e.Data), SqlText(str2), SqlText(SYS.organ_code));
                            str7 = this.zg.GetSQLResult(str6);
                            if ((str7 != string.Empty) && base_function.IsNumber(str7))
                            {
                                num3 =Convert.ToDouble( str7);
                                base.dw_2.SetItemDouble(e.RowNumber, "costprice", num3);
                                base.dw_2.SetItemDouble(e.RowNumber, "cost_old", num3);
                            }
                            break;

                        case "cost_new":
                            // Rounded to 2 decimals for the comparison only; the stored value is
                            // whatever the DataWindow accepts.
                            num10 = string.IsNullOrWhiteSpace(e.Data) ? 0.0 : Math.Round(Convert.ToDouble(e.Data), 2);
                            num4 = base.dw_2.IsItemNull(e.RowNumber, "stock_costprice") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "stock_costprice");
                            num3 = base.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "costprice");
                            // With no supplier cost, the stock cost is used as the reference.
                            if (num3 == 0.0)
                            {
                                num3 = num4;
                            }
                            // Only a warning; the value is never rejected here.
                            str7 = this.GetWindowConfig("", "NewSpeccostTip", "message", "");
                            if ((num10 >= num3) && (str7 == "YES"))
                            {
                                MsgBox.Show("商品特供价高于或等于正常供价！");
                            }
                            break;

                        case "price_new":
                            num8 = string.IsNullOrWhiteSpace(e.Data) ? 0.0 : Math.Round(Convert.ToDouble(e.Data), 2);
                            num5 = base.dw_2.IsItemNull(e.RowNumber, "price_old") ? 0.0 : base.dw_2.GetItemDouble(e.RowNumber, "price_old");
                            // Commits the edit so later reads of the row see the new price;
                            // memp_new is then reset to 0.
                            if (!base.dw_2.AcceptText())
                            {
                                return;
                            }
                            base.dw_2.SetItemDouble(e.RowNumber, "memp_new", 0.0);
                            str2 = base.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty :base.dw_2.GetItemString(e.RowNumber, "code");
                            if (!(str2 == string.Empty))
                            {
                                num3 = base.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "costprice");
                                num10 = base.dw_2.IsItemNull(e.RowNumber, "cost_new") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "cost_new");
                                num4 = base.dw_2.IsItemNull(e.RowNumber, "stock_costprice") ? 0.0 :base.dw_2.GetItemDouble(e.RowNumber, "stock_costprice");
                                str7 = base.dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty :base.dw_2.GetItemString(e.RowNumber, "nature");
                                // Only a warning. A special price above the original price is
                                // still allowed.
                                if ((num8 > num5) && (num5 > 0.0))
                                {
                                    MsgBox.Show("商品特价高于商品原售价，特价将不会被执行！");
                                }
                                // Reference cost precedence: cost_new if positive, else costprice,
                                // else stock_costprice.
                                if (num10 > 0.0)
                                {
                                    num3 = num10;
                                }
                                if (num3 == 0.0)
                                {
                                    num3 = num4;
                                }
                                // "联营" items skip the below-cost checks.
                                if (!str7.Contains("联营"))
                                {
                                    if (num3 > num8)
                                    {
                                        // Selling below cost needs the "FV" right and then
                                        // confirmation; without either the value is rejected.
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
                                        str6 = "select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock,sys_depart \r\n\t\t\t\t\t\t\twhere cur_stock.code='" + SqlText(str2) + "' and cur_stock.depart=sys_depart.code and sys_depart.branch_id='" + SqlText(SYS.organ_code) + "' having sum(cur_stock.amount)>0 ";
                                        str4 = this.zg.GetSQLResult(str6).Replace("\r\n", "").Replace("\n", "");
                                        if ((str4 != string.Empty) && base_function.IsNumber(str4))
                                        {
                                            num3 = Convert.ToDouble(str4);
                                            if (num3 > num8)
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
                                // round to 1 decimal. Other natures leave str6 set by an earlier
                                // query.
                                switch (str7)
                                {
                                    case "组装商品":
                                        str8 = "该商品为组装商品,是否同步单盒价格?";
                                        str6 = "select commodity.code as code,Round(" + num8.ToString("0.00") + " / commodity_chi.amount,1) as price from commodity,commodity_chi where commodity.code=commodity_chi.code and commodity_chi.id='" + SqlText(str2) + "' and commodity_chi.amount > 0";
                                        break;

                                    case "单品":
                                        str8 = "该商品存在整件组合资料,是否同步整件价格?";
                                        str6 = "select commodity_chi.id as code,round(" + num8.ToString("0.00") + " * commodity_chi.amount,1) as price from commodity_chi where commodity_chi.code='" + SqlText(str2) + "' and commodity_chi.amount>0 and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') ";
                                        break;
                                }
                                // IsAppCall blocks recursion: rows added here run this handler
                                // with it set, so they trigger no further sync.
                                if ((str6 != string.Empty) && !base.IsAppCall)
                                {
                                    List<g.xdic> lstItems = this.zg.GetSQLJSon(str6) as List<g.xdic>;
                                    foreach (g.xdic xdic in lstItems)
                                    {
                                        str2 = ForestJson.GetItem(xdic, "code");
                                        str5 = ForestJson.GetItem(xdic, "price");
                                        if (str2 != string.Empty)
                                        {
                                            if (!base_function.IsNumber(str5))
                                            {
                                                continue;
                                            }
                                            num8 =Convert.ToDouble(str5);
                                            strValue = "code='" + str2 + "'";
                                            num = base.dw_2.FindRow(strValue, 1, base.dw_2.RowCount);
                                            // Only codes not already on the bill are added;
                                            // existing rows keep their prices.
                                            if (num <= 0)
                                            {
                                                // Asks once per edit; declining stops the loop for
                                                // all remaining items.
                                                if (!flag)
                                                {
                                                    if (MessageBox.Show(str8, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                                                    {
                                                        break;
                                                    }
                                                    flag = true;
                                                }
                                                num = base.dw_2.InsertRow(0);
                                                // The flag is set before the synthetic code change
                                                // so the nested call skips the sync block.
                                                base.IsAppCall = true;
                                                base.dw_2.SetItemString(num, "code", str2);
                                                Sybase.DataWindow.ItemChangedEventArgs args2 = new Sybase.DataWindow.ItemChangedEventArgs(num, "code", str2, 4);
                                                this.dw_2_ItemChanged(sender, args2);
                                                base.IsAppCall = false;
                                                // Prices are set after the nested handler, because
                                                // the code setup clears memp_new.
                                                base.dw_2.SetItemDouble(num, "price_new", num8);
                                                base.dw_2.SetItemDouble(num, "memp_new", num8);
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
                    // Refresh runs after every accepted detail edit, except on the early returns
                    // above.
                    this.ue_refresh();
                }
            }
        }

        /// <summary>
        /// Narrows the provider dropdown to this code's providers when the provider column gets
        /// focus, and clears the filter for any other column. Nothing happens during verify or with
        /// no open bill.
        /// </summary>
        public override void dw_2_ItemFocusChanged(object sender, Sybase.DataWindow.ItemFocusChangedEventArgs e)
        {
            Sybase.DataWindow.DataWindowChild child = null;
            string str = string.Empty;
            string strValue = string.Empty;
            string str4 = string.Empty;
            string str5 = string.Empty;
            string str6 = string.Empty;
            if (this.ib_verify || (base.dw_1.il_CurrentRow <= 0) || (base.dw_1.RowCount <= 0) || (this.is_billid == string.Empty))
            {
                return;
            }
            child = base.dw_2.GetChild("provider");
            if (e.ColumnName == "provider")
            {
                strValue = base.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : base.dw_2.GetItemString(e.RowNumber, "code");
                if (strValue != string.Empty)
                {
                    str6 = base.dw_2.IsItemNull(e.RowNumber, "provider_list") ? string.Empty :base.dw_2.GetItemString(e.RowNumber, "provider_list");
                    // The list is loaded lazily when the code handler did not fill it. This query
                    // keeps only state '正常', while the code handler takes every provider.
                    if (str6 == string.Empty)
                    {
                        str4 = "select provider from provider_price where code='" + SqlText(strValue) + "' and state='正常' group by provider";
                        str5 = this.zg.GetSQLResult(str4).Replace("\r\n", ",").Replace("\n", ",");
                        base.dw_2.SetItemString(e.RowNumber, "provider_list", str5);
                        str6 = str5;
                    }
                    // Substring match of the code inside the comma list, so a provider code
                    // contained in a longer one also passes. The list is not escaped, so a quote
                    // in it breaks the filter expression.
                    str = "'" + str6 + "' like '%'+code+'%'";
                    child.SetFilter(str);
                    child.Filter();
                }
                return;
            }
            base.dw_2_ItemFocusChanged(sender, e);
            child.SetFilter("");
            child.Filter();
        }

        public override bool DataWindowCheckBeforeChanged(n_dwobject dwo, int ai_row, string as_column, string as_data, ref string as_errmsg)
        {
            // Only dw_2 edits get the base checks; every other DataWindow always passes.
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
        /// New bill defaults: store scope from MoreItem, start today, end in 7 days.
        /// </summary>
        public override bool ue_addtive()
        {
            string str2 = string.Empty;
            if (!base.ue_addtive())
            {
                return false;
            }
            // A short organ list (6 characters or fewer) is treated as a single store.
            if ((GetWindowConfig("MoreItem", "message", "") == "当前门店") || (OrganList.Length <= 6))
            {
                str2 = "," + SYS.organ_code + ",";
            }
            else if (GetWindowConfig("MoreItem", "message", "") != "所有门店")
            {
                str2 = UserInfo.GetString("organ");
                List<g.xdic> list = (OrganInfo["OrganDic"] as List<g.xdic>).FindAll(delegate (g.xdic row) {
                    return((row.GetString("branch_id") == SYS.organ_code) || (row.GetString("centerid") == SYS.organ_code)) && (row.GetString("code") ==  str2);
                });
                if ((list == null) || (list.Count <= 0))
                {
                    str2 = SYS.organ_code;
                }
                if ((OrganInfo.GetString("centerid") != string.Empty) && (str2 == string.Empty))
                {
                    str2 = OrganInfo.GetString("OrganList");
                }
                if (str2 != string.Empty)
                {
                    // The scope is stored wrapped in commas, e.g. "A,B" becomes ",A,B,", with any
                    // doubled comma collapsed.
                    str2 = ("," + str2 + ",").Replace(",,", ",");
                }
            }
            base.dw_1.SetItemString(base.dw_1.il_CurrentRow, "moreitem", str2);
            base.dw_1.SetItemDateTime(base.dw_1.il_CurrentRow, "startdate", DateTime.Today);
            base.dw_1.SetItemDateTime(base.dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7.0));
            return true;
        }

        /// <summary>
        /// On state 2, rows with a minimum purchase (amount &gt; 0) need confirmation; cancelling
        /// scrolls to the first such row. State 2 does not call the base check.
        /// </summary>
        public override bool ue_CheckData(int ai_state)
        {
            int num = 0;
            if (ai_state != 2)
            {
                return base.ue_CheckData(ai_state);
            }
            num = base.dw_2.FindRow("amount>0", 1, base.dw_2.RowCount);
            if (num > 0)
            {
                if (MessageBox.Show("单据录入了最低购买，请确定继续？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
                {
                    base.dw_2.ScrollToRow(num);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verify: warns when bill items overlap a running promotion in pop_info, runs the base
        /// verify, then auto-verifies related unverified bills of each type whose option is "YES".
        /// </summary>
        public override bool ue_verify()
        {
            bool flag = false;
            string strValue = string.Empty;
            List<g.xdic> list = null;
            string str2 = string.Empty;
            string str3 = string.Empty;
            string str4 = string.Empty;
            DateTime today = DateTime.Today;
            DateTime time2 = DateTime.Today;
            string str5 = string.Empty;
            today = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "startdate") ? DateTime.Today :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "startdate");
            time2 = base.dw_1.IsItemNull(base.dw_1.il_CurrentRow, "enddate") ? DateTime.Today :base.dw_1.GetItemDateTime(base.dw_1.il_CurrentRow, "enddate");
            // Overlap test: the promotion starts on or before the bill end and ends on or after
            // the bill start. {2} is the end date and {1} the start date.
            strValue = string.Format("select adjust_chi.code from adjust_chi where id='{0}' and exists(select 1 from pop_info where pop_info.code=adjust_chi.code and pop_info.startdate<='{2}' and pop_info.enddate>='{1}')", SqlText(this.is_billid), today.ToString("yyyy-MM-dd"), time2.ToString("yyyy-MM-dd"));
            list = zg.GetSQLJSon(strValue) as List<g.xdic>;
            if ((list != null) && (list.Count > 0))
            {
                // At most 5 codes are listed in the prompt.
                str5 = string.Join("\r\n", list.Take<g.xdic>(5).Select<g.xdic, string>(delegate (g.xdic row) {
                    return row.GetString("code");
                }));
                str5 = str5 + "\r\n正在执行特价,是否继续?";
                if (MessageBox.Show(str5, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return false;
                }
            }
            // Related bills are verified only after this bill's verify succeeds.
            flag = base.ue_verify();
            if (!flag)
            {
                return false;
            }
            // Only bills recorded in the last month with an empty verifier are picked, so already
            // verified ones are not re-run.
            strValue = string.Format("select * from adjust_fath where recdate>=date_add(now(),interval -1 month) and billid='{0}' and bill_type in ('商品特价促销单','特供价通知单','降扣申请单') and ifnull(verifier,'')='' ", SqlText(this.is_billid));
            list = zg.GetSQLJSon(strValue) as List<g.xdic>;
            if (list != null)
            {
                foreach(g.xdic xdic in list)
                {
                    str2 = xdic.GetString("id");
                    str3 = xdic.GetString("bill_type");
                    if (str3 == "商品特价促销单")
                    {
                        str4 = "up_agio_verify";
                        if (this.GetWindowConfig("", "AgioVerify", "message", "") != "YES")
                        {
                            continue;
                        }
                    }
                    else if (str3 == "特供价通知单")
                    {
                        str4 = "up_specicost_verify";
                        if (this.GetWindowConfig("", "SpecicostVerify", "message", "") != "YES")
                        {
                            continue;
                        }
                    }
                    else if (str3 == "降扣申请单")
                    {
                        str4 = "up_dropdisc_verify";
                        if (this.GetWindowConfig("", "DropdiscVerify", "message", "") != "YES")
                        {
                            continue;
                        }
                    }
                    // A failing proc throws out of the loop, so later bills are not verified;
                    // finally still clears the status text.
                    try
                    {
                        u_infobox.setinfo("正在审核" + str2 + "...");
                        strValue = string.Format("execute {0} '{1}','{2}','{3}'", new object[] { str4, SqlText(SYS.corpid), SqlText(str2), SqlText(op_name) });
                        zg.ExecuteProc(strValue);
                    }
                    finally
                    {
                        u_infobox.setinfo("");
                    }
                }
            }
            return flag;
        }
    }
}
