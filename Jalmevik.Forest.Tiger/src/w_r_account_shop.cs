/*
 * Builds a shop sales summary whose grouping dimensions are picked at run time in the dw_4 side
 * grid: sale date, store, hour, register, cashier and the two spending tier bounds, each with an
 * ifchoosed flag. SetFormLayout fills that grid, and OnLoad runs the 生成表格 action, which shows or
 * hides the matching report columns. GetQueryResult groups and sums the returned rows by whichever
 * dimensions are ticked. The two grid readers key on different fields: RightMenuClicked treats
 * each row's code as a column name, while GetQueryResult checks each row's display name. The file
 * also holds an acceptance report variant that only swaps its DataWindow object, and a card
 * discount report that adds a query-mode radio group and turns date, department, category and
 * store inputs into SQL filter fragments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;


namespace Jalmevik.Forest.Tiger
{
    class w_r_account_shop : w_basic_zgreport
    {
        public w_r_account_shop()
            : base()
        {
        }

        public override void ue_initializtion()
        {
            // DSTable and is_query_window are assigned before base.ue_initializtion, so the base
            // setup runs with them already set.
            this.DSTable = "account";
            this.is_query_window = "dw_acc_sell_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_r_account_shop";
            dw_report.Location = new System.Drawing.Point(5, 7);
            dw_report.Height += 32;
            this.RemoveObjectList += ",dw_4,";
        }

        /// <summary>
        /// Cached from dw_report.config the first time 生成表格 runs; later runs reuse this list
        /// instead of reading config again.
        /// </summary>
        List<g.xdic> __config = null;

        protected override void OnLoad(EventArgs e)
        {
            // RightMenuClicked reads either a Button's Text or a string sender, so passing the
            // caption 生成表格 takes the same branch as a click on that button.
            base.OnLoad(e);
            // 默认先触发一次刷新
            RightMenuClicked("生成表格", null);
        }

        /// <summary>
        /// 布局
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // 这里这么写主要是让程序知道重新交换控件
            panel1.Visible = true;
            label1.Visible = false;
            QuickBox.Visible = false;

            // The caption 生成表格 is the value RightMenuClicked switches on, so it must stay
            // identical in both places.
            Panel pbBtnPanel = CreateHButtonPanel("生成表格", 5, 70);
            panel1.Controls.Add(pbBtnPanel);
            pbBtnPanel.Location = new System.Drawing.Point(20, (panel1.Height - pbBtnPanel.Height) / 2 + 8);


            panelTree.Visible = true;
            panelTree.Height = this.Height - 80;
            panelTree.Width = 250;
            panelTree.SendToBack();
            panelTree.BorderStyle = BorderStyle.FixedSingle;
            panelTree.Visible = true;
            dw_4.Visible = true;
            dw_4.Parent = panelTree;
            dw_4.Dock = DockStyle.Fill;
            dw_4.DataWindowObject = "dw_r_sale_item";


            // Each code must equal a detail-band column name in dw_r_account_shop and a field of
            // the returned rows. Each name must equal a label that GetQueryResult tests. ifchoosed
            // 1 ticks date, store and both tier bounds by default.
            List<g.xdic> positiondata = new List<g.xdic>(){
                new g.xdic(new object[]{"name","销售日期","code","busdate","ifchoosed","1"}),
                new g.xdic(new object[]{"name","门店","code","organ","ifchoosed","1"}),
                new g.xdic(new object[]{"name","时段","code","hour"}),
                new g.xdic(new object[]{"name","收银机","code","posid"}),
                new g.xdic(new object[]{"name","收银员编号","code","receid"}),
                new g.xdic(new object[]{"name","消费等级下限","code","startnum","ifchoosed","1"}),
                new g.xdic(new object[]{"name","消费等级上限","code","endnum","ifchoosed","1"}),
            };

            // Redraw stays off while the grid is cleared and reloaded, so it repaints once.
            dw_4.SetRedrawOff();
            dw_4.Reset();
            dw_4.ImportJson(positiondata);

            dw_4.SetRedrawOn();

        }

        public override bool ue_refresh()
        {
            bool result = false;
            result = base.ue_refresh();
            // After the base refresh, dw_4 is made editable so its ifchoosed values can be
            // changed. The call is skipped when no object is attached or the control is not valid.
            if (dw_4.DataWindowObject != string.Empty && dw_4.IsValid) dw_4.Modify("DataWindow.Readonly=no");

            return result;
        }
        // 菜单事件
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            // Any sender that is neither a Button nor a string leaves curType empty and falls
            // through to the base handler.
            string curType = string.Empty;
            List<g.xdic> rss = null;
            if (sender is Button)
            {
                curType = (sender as Button).Text;
            }
            else if (sender is string)
            {
                curType = sender as string;
            }

            switch (curType)
            {
                case "生成表格":
                    // Reads every grid row, so the user's current ticks decide column visibility.
                    rss = dw_4.ExportJson(1, dw_4.RowCount);
                    if (__config == null) __config = dw_report.config;
                    dw_report.SetRedrawOff();
                    IEnumerable<string> cc = rss.Select(row => row.GetString("code"));
                    // Keeps only detail-band columns whose name is some grid code, ordered by x.
                    // Report columns that are not listed in the grid are not touched.
                    var cps = __config.FindAll(row => cc.Contains(row.GetString("name")) && row.GetString("band") == "detail").OrderBy(row => row.GetInt32("x"));
                    foreach (var rs in cps)
                    {
                        var mmm = rss.FirstOrDefault(row => row.GetString("code") == rs.GetString("name"));
                        if (mmm == null) continue;
                        // A ticked dimension shows its column and any other value hides it. For
                        // example, unticking 时段 sends hour.visible=0.
                        if (mmm.GetInt32("ifchoosed") == 1)
                            dw_report.Modify(rs.GetString("name") + ".visible=1");
                        else
                            dw_report.Modify(rs.GetString("name") + ".visible=0");


                    }
                    // After this sequence the measure columns nums, amount, sum_sell and kdj are
                    // visible whatever is ticked.
                    dw_report.Modify("nums.visible=0");
                    dw_report.Modify("amount.visible=0");
                    dw_report.Modify("sum_sell.visible=0");
                    dw_report.Modify("kdj.visible=0");

                    dw_report.Modify("nums.visible=1");
                    dw_report.Modify("amount.visible=1");
                    dw_report.Modify("sum_sell.visible=1");
                    dw_report.Modify("kdj.visible=1");
                    dw_report.SetRedrawOn();

                    break;

                default:
                    // Any other caption goes to the base handler.
                    base.RightMenuClicked(sender, e);
                    break;

            }
        }

        /// <summary>
        /// 生成报表
        /// </summary>
        /// <param name="zg1"></param>
        /// <param name="qs"></param>
        /// <param name="as_curentid"></param>
        /// <returns></returns>
        public override bool GetQueryResult(IForestConnection zg1, object qs, string as_curentid = "")
        {

            List<g.xdic> rss = null;
            g.xdic rs = qs as g.xdic;
            List<string> ss = new List<string>();
            List<g.xdic> ls_data = new List<g.xdic>();
            // Returns false before any query when the query argument is missing or not of the
            // expected row type.
            if (rs == null) return false;
            rss = dw_4.ExportJson(1, dw_4.RowCount);
            // ss holds the display labels of ticked rows (销售日期 and 门店 with the default ticks). The
            // grouping below tests these Chinese labels, not the codes.
            ss = rss.Where(row => row.GetInt32("ifchoosed") == 1).Select(row => row.GetString("name")).ToList();

            rss = zg.GetProcJson("up_repo_account_shop", rs);
            // Each key slot holds the row's value for a ticked dimension and null, or 0 for the
            // tier bounds, for an unticked one, so rows that differ only in unticked fields merge.
            // With only 门店 ticked, rows for stores A and B across several dates give exactly two
            // groups.
            var where_datas = rss.GroupBy(row => new Tuple<string,string,string,string,string,decimal ,decimal>(
    ss.Contains("销售日期") ? row.GetString("busdate") : null,
    ss.Contains("门店") ? row.GetString("organ") : null,
    ss.Contains("时段") ? row.GetString("hour") : null,
    ss.Contains("收银机") ? row.GetString("posid") : null,
    ss.Contains("收银员编号") ? row.GetString("receid") : null,
    ss.Contains("消费等级下限") ? row.GetDecimal("startnum") : 0,
    ss.Contains("消费等级上限") ? row.GetDecimal("endnum") : 0
    ));
            // Builds one output row per group and copies the key back, so unticked text fields
            // come out null and unticked bounds come out 0.
            foreach (var row in where_datas)
            {
                rs = new g.xdic();
                rs["busdate"] = row.Key.Item1;
                rs["organ"] = row.Key.Item2;
                rs["hour"] = row.Key.Item3;
                rs["posid"] = row.Key.Item4;
                rs["receid"] = row.Key.Item5;
                rs["startnum"] = row.Key.Item6;
                rs["endnum"] = row.Key.Item7;
                // Collects the group's source rows again by matching each ticked field; a field
                // whose dimension is unticked matches any value.
                var row2 = rss.FindAll(row1 => (row1.GetString("busdate") == rs.GetString("busdate") || !ss.Contains("销售日期"))
                    && (row1.GetString("organ") == rs.GetString("organ") || !ss.Contains("门店"))
                    && (row1.GetString("hour") == rs.GetString("hour") || !ss.Contains("时段"))
                    && (row1.GetString("posid") == rs.GetString("posid") || !ss.Contains("收银机"))
                    && (row1.GetString("receid") == rs.GetString("receid") || !ss.Contains("收银员编号"))
                    && (row1.GetString("startnum") == rs.GetString("startnum") || !ss.Contains("消费等级下限"))
                    && (row1.GetString("endnum") == rs.GetString("endnum") || !ss.Contains("消费等级上限"))
                    );

                // Totals the three measures over the matched rows, e.g. amounts 10 and 15 give 25.
                rs["nums"] = row2.Sum(row1 => row1.GetDecimal("nums"));
                rs["amount"] = row2.Sum(row1 => row1.GetDecimal("amount"));
                rs["sum_sell"] = row2.Sum(row1 => row1.GetDecimal("sum_sell"));
                ls_data.Add(rs);
            }

            // Returns true even when no rows came back, in which case the report receives an empty
            // list.
            dw_report.ImportJson(ls_data);
            return true;
        }
    }

    class w_repo_accept_365 : w_repo_accept
    {
        public string is_type = "明细";

        public w_repo_accept_365()
        {
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            // Assigned after base.ue_initializtion, so this is the object the report ends up with.
            dw_report.DataWindowObject = "dw_repo_commodity_accept_365";
        }
    }

    /// <summary>
    /// 会员卡类折扣报表
    /// </summary>
    class w_repo_hyklzk : w_basic_zgreport
    {
        /// <summary>
        /// 门店条件
        /// </summary>
        public string as_organ_code = string.Empty;   //门店
        public string as_type = "";  //查询方式
        public w_repo_hyklzk()
            : base()
        {

        }
        /// <summary>
        /// Unlike the other reports in this file, DSTable and is_query_window are set after the
        /// base call.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.DSTable = "commodity";
            this.is_query_window = "dw_repo_tjxx_query";
            dw_report.DataWindowObject = "dw_repo_hyklzk";
        }

        public override void SetFormLayout()
        {
            // 这里的一定要执行底层的那个布局
            base.SetFormLayout();
            txtInput.Visible = false;
            QuickBox.Visible = false;
            label1.Visible = false;
            // Each comma-separated caption becomes one option of the 查询方式 group, with 全部 selected
            // at start.
            GroupBox pbradiobox = this.CreateHRedioBox("全部,类别折扣,供应商折扣,商品对帐单,票据汇总,汇总,分门店汇总,每日汇总,每月汇总", "全部", 10, "");
            pbradiobox.Text = "查询方式";
            pbradiobox.Location = new Point(50, (panel1.Height - pbradiobox.Height) / 2);
            panel1.Controls.Add(pbradiobox);
        }

        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // An empty store falls back to SYS.organ_code, so as_organ_code is always non-empty
            // when it is written into the query.
            if (as_organ_code == string.Empty) as_organ_code = SYS.organ_code;
            qs["as_organ_code"] = as_organ_code;
        }
        /// <summary>
        /// Turns one query field into an SQL fragment that starts with " and ", or an empty string
        /// when the field adds no filter. Unlisted fields are handed to the base version.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            // Doubles single quotes so a value such as a'b becomes a''b inside the quoted literal.
            // A null value becomes empty.
            string ls_safe_value = (ls_value ?? string.Empty).Replace("'", "''");
            switch (ls_item)
            {
                case "busdate1":
                    // A date bound is used only when it parses as a date, so an unparsable value
                    // drops the filter instead of reaching the SQL. The raw ls_value is inserted
                    // here.
                    if (ls_value != string.Empty && base_function.IsDateTime(ls_value)) ls_where = string.Format(" and pop_info.busdate>='{0}' ", ls_value);
                    break;
                case "busdate2":
                    if (ls_value != string.Empty && base_function.IsDateTime(ls_value)) ls_where = string.Format(" and pop_info.busdate<='{0}' ", ls_value);
                    break;
                // These date fields are accepted but add no condition.
                case "recdate1":
                case "recdate2":
                    break;
                case "startdate":
                case "enddate":
                    break;
                case "depart":
                    // LIKE has no wildcard here, so it matches the exact department unless the
                    // input carries its own %.
                    if (ls_value != string.Empty) ls_where = string.Format(" and pop_info.depart like '{0}' ", ls_safe_value);
                    break;
                case "sort":
                    // The trailing % makes a prefix match: sort 01 matches 01, 0101 and 0102.
                    if (ls_value != string.Empty) ls_where = string.Format(" and commodity.sort like '{0}%' ", ls_safe_value);
                    break;
                case "organ":
                    // The store is recorded before the emptiness check, so an empty value also
                    // clears as_organ_code and the SYS.organ_code fallback applies again.
                    this.as_organ_code = ls_value;
                    if (ls_value != string.Empty) ls_where = string.Format(" and pop_info.organ like  '{0}%' ", ls_safe_value);
                    break;
                default:
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_where;
        }
    }
}
