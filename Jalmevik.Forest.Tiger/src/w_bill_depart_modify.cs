/*
 * Sets up a department-correction adjustment bill on top of the shared adjustment base. It
 * registers the window options, connects the header, detail, footer and tree DataWindows, and
 * fills defaults when a bill is added. Changing a detail code looks up that item's department in
 * sell_data for the bill's store. Picking a target department can offer to add linked items with
 * the same target. Focusing the target column narrows its drop-down to the store's other
 * departments. Retrieved rows with no department get one from sell_data in a single batched query.
 * Values spliced into SQL text go through QuoteSql first.
 */
#define AJUST4all
using System;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Drawing;
using g;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 调整单良好范本 适用所有类型
    /// </summary>
    class w_bill_depart_modify : w_bill_adjust
    {
        public w_bill_depart_modify()
        {
            // Option descriptors for this window, stored under ApplicationConfig for this class.
            // In the listbox "value", entries are separated by "/" and each has a display text and
            // a stored value separated by a tab.
            List<xdic> li = new List<xdic>{
                new xdic{{"code","DefaultOrgan"},{"title","票据默认机构"},{"type","listbox"},{"value","所有门店\t所有门店/操作员所属门店\t操作员所属门店/当前门店\t当前门店/"},{"default","操作员所属门店"},{"tips","此配置项设置新增票据时门店的默认值;\r\n    所有门店(默认):门店为空;\r\n    操作员所属门店:操作员所属门店"}},
                new xdic{{"code","AutoDown"},{"title","无部门自动下放"},{"type","checkbox"},{"text","无部门自动下放"},{"value","无部门自动下放\tYES/无部门自动下放\tNO"},{"default","NO"},{"tips",""}},
                new xdic{{"code","AutoTre"},{"title","单据自动复核"},{"type","checkbox"},{"text","单据自动复核"},{"value","单据自动复核\tYES/单据自动复核\tNO"},{"default","NO"},{"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}},
                new xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""}},
            };
            (this.appconfig[this.ClassName] as xdic)["ApplicationConfig"] = li;
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The button panel is added to the right-hand pane and brought to the front so that it
            // is drawn above the controls already there, at (10,25).
            Panel PNL = this.CreateHButtonPanel("检索商品,批量设置", 3, 0);
            this.splitContainer1.Panel2.Controls.Add(PNL);
            PNL.BringToFront();
            PNL.Location = new Point(10, 25);

        }
        public override void ue_initializtion()
        {
            this.is_bill_code = "bill_047";
            this.is_bill_type = "商品部门修正单";
            // Substring(2) needs an organ code of at least two characters, or it throws; a
            // configured message shorter than two characters gives a shorter prefix.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_depart_modify_verify";
            // An empty CenterID selects the head-office treasurer procedure; any other value
            // selects the per-store one.
            if (this.CenterID == string.Empty) is_treasurer_proc = "up_depart_modify_head_treasurer";//单门店处理
            else is_treasurer_proc = "up_depart_modify_treasurer";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            this.dw_1.DataWindowObject = "dw_bill_depart_modify_fath";
            this.dw_2.DataWindowObject = "dw_bill_depart_modify_chi";
            this.dw_3.DataWindowObject = "dw_bill_adjust_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_depart_modify_fath_tree";
            // The tree and footer DataWindows share dw_1's rows, so a header edit shows in all
            // three without being copied.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            this.dw_1.InsertRow(0);//获取保存模板
        }

        public override bool ue_addtive()
        {
            string ls_organ = string.Empty;
            if (!base.ue_addtive()) { return false; }
            #region 赋默认值
            // && binds tighter than ||, so the current store is used when the option is "当前门店" or
            // CenterID is non-empty. Otherwise any option but "所有门店" takes the operator's store,
            // and "所有门店" leaves organ unset.
            if (this.GetWindowConfig("DefaultOrgan", "message", "") == "当前门店"
                || CenterID != string.Empty && CenterID != "")
            {
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", SYS.organ_code);
            }
            else if (this.GetWindowConfig("DefaultOrgan", "message", "") != "所有门店"
                ) //除所有外，其它赋值操作员部门 
            {
                ls_organ = UserInfo.GetString("organ");
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", ls_organ);
            }
            #endregion
            // A new bill defaults to a seven-day window, for example today through the same
            // weekday next week.
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "startdate", DateTime.Today);
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }

        /// <summary>
        /// Doubles single quotes so that a value stays inside a quoted SQL literal, for example a'b
        /// becomes a''b; null becomes an empty string.
        /// </summary>
        private static string QuoteSql(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        #region 自定义方法
        /// <summary>
        /// 探测商品编码所在部门
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_code = string.Empty;
            string ls_sql = string.Empty;
            string ls_depart = string.Empty;
            string ls_nature = string.Empty;
            string ls_group = string.Empty;
            string ls_msg = string.Empty;
            string ls_filter = string.Empty;
            Int32 ll_row = 0;
            bool ib_choose = false;//标记是否已经操作检索设置部门
            // Detail edits are rejected until a header row exists and it has an id.
            if (this.dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            // 上级检查
            string ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty) { MessageBox.Show("请先新增票据!"); e.Action = ItemChangedAction.Reject; return; }
            string ls_bill_organ = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");
            if (ls_bill_organ == string.Empty) { MsgBox.Show("请设置调整门店"); this.dw_1.Focus(); this.dw_1.SetColumn("organ"); }
            #region 商品编码检查联动
            switch (e.ColumnName)
            {
                case "code":
                    base.dw_2_ItemChanged(sender, e);//基础检查
                    if (e.Action == ItemChangedAction.Reject) return;//基础检查未通过，退出
                    ls_code = this.dw_2.GetItemString(e.RowNumber, "code");
                    // Takes the item's first department in the bill store whose nature is M1, M2
                    // or M4 and writes it as the source department.
                    ls_sql = string.Format("select depart from sell_data where organ='{0}' and code='{1}' and depart in (select code from sys_depart where nature in ('M1','M2','M4')) limit 1", QuoteSql(ls_bill_organ), QuoteSql(ls_code));
                    ls_depart = zg.GetString(ls_sql);
                    this.dw_2.SetItemString(e.RowNumber, "item_source", ls_depart);
                    break;
                case "item_target": //同时寻找同类部门一并处理
                    base.dw_2_ItemChanged(sender, e);//基础检查
                    if (e.Action == ItemChangedAction.Reject) { return; }//基础检查未通过，退出
                    #region 查找对应部门
                    ls_code = this.dw_2.GetItemString(e.RowNumber, "code");
                    ls_sql = string.Format("select nature from commodity where code='{0}'", QuoteSql(ls_code));
                    // Line breaks are stripped because the nature is matched exactly against the
                    // case labels below.
                    ls_nature = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                    ls_sql = string.Empty;
                    switch (ls_nature) //优先联动商品大类物品,如果商品标记为生鲜，则查找生鲜标配号或 散货进货
                    {
                        case "组装商品":
                            ls_msg = "该商品为组装商品,是否同步 单品的部门?";
                            // Finds the linked codes (commodity_chi rows whose id is this item)
                            // that are stocked in the bill store under a department other than the
                            // chosen target.
                            ls_sql = string.Format("select code,depart from sell_data where organ='{0}' and depart<>'{2}' and code in(select code from commodity_chi where id='{1}')", QuoteSql(ls_bill_organ), QuoteSql(ls_code), QuoteSql(e.Data));
                            break;
                        case "生鲜成品":
                            ls_msg = "该商品为生鲜成品,是否同步 原料散货的部门?";
                            ls_sql = string.Format("select code,depart from sell_data where organ='{0}' and depart<>'{2}' and code in(select code from commodity_chi where id='{1}')", QuoteSql(ls_bill_organ), QuoteSql(ls_code), QuoteSql(e.Data));
                            break;
                        case "散货进货码":
                            ls_msg = "该商品为散货进货码,是否同步 销售码的部门?";
                            ls_sql = string.Format("select code,depart from sell_data where organ='{0}' and depart<>'{2}' and code in(select code from commodity_chi where id='{1}')", QuoteSql(ls_bill_organ), QuoteSql(ls_code), QuoteSql(e.Data));
                            break;
                        case "单品":
                        case "散货":
                            // For a single item or bulk item, the link runs the other way: the
                            // parent's nature is used only when it is longer than three
                            // characters, and then parents holding this code are searched.
                            ls_sql = string.Format("select nature from commodity where code in(select id from commodity_chi where code='{0}') limit 1", QuoteSql(ls_code));
                            ls_group = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
                            ls_sql = string.Empty;
                            if (ls_group != string.Empty && ls_group.Length > 3)
                            {
                                ls_msg = "该商品为单品/散货,是否同步其 " + ls_group + "的部门 ? ";
                                ls_sql = string.Format("select code,depart from sell_data where organ='{0}' and depart<>'{2}' and code in(select id from commodity_chi where code='{1}')", QuoteSql(ls_bill_organ), QuoteSql(ls_code), QuoteSql(e.Data));
                            }
                            break;
                    }

                    #endregion
                    // IsAppCall is true while rows are being added by the loop below, so nested
                    // changes do not start another round of linking.
                    if (ls_sql != string.Empty && !IsAppCall)
                    {
                        var j = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        foreach (var row in j)
                        {
                            ls_code = ForestJson.GetItem(row, "code"); //得到ID
                            ls_depart = ForestJson.GetItem(row, "depart");
                            if (ls_code == string.Empty) continue;
                            if (ls_depart == string.Empty)
                            {
                                continue;
                            }
                            ls_filter = string.Format("code='{0}'", ls_code);
                            ll_row = this.dw_2.FindRow(ls_filter, 1, this.dw_2.RowCount);
                            // Codes already in the detail are skipped before any prompt, so the
                            // user is asked only when at least one new row would be added.
                            if (ll_row > 0) continue;//已存在条目中退出
                            if (!ib_choose)
                            {
                                // The question is asked once per batch. Answering No ends the
                                // loop, and Yes adds every remaining row without asking again.
                                if (MessageBox.Show(ls_msg, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) break;
                                ib_choose = true;
                            }
                            ll_row = this.dw_2.InsertRow(0);
                            this.IsAppCall = true;
                            this.dw_2.SetItemString(ll_row, "code", ls_code);
                            // Runs this handler's "code" branch on the new row so it passes the
                            // same base checks and lookup as a typed code.
                            ItemChangedEventArgs ee = new ItemChangedEventArgs(ll_row, "code", ls_code, 4);
                            dw_2_ItemChanged(sender, ee);
                            this.IsAppCall = false;
                            // Set after the nested call because that call overwrites item_source
                            // with its own lookup. This keeps the department returned by the link
                            // query and the target that was just chosen.
                            this.dw_2.SetItemString(ll_row, "item_source", ls_depart);
                            this.dw_2.SetItemString(ll_row, "item_target", e.Data);
                        }//foreach
                    }//联动
                    break;
            }
            #endregion
            // Every handled change ends with a refresh, including the nested calls made for linked
            // rows.
            this.ue_refresh();

        }
        /// <summary>
        /// 重要：部门修正单的调整项目是- 部门，所以如果是调整项目则找出该商品所对应的部门编码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_2_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            DataWindowChild dc = null;
            //获取原始部门编码
            string ls_code = string.Empty;
            string ls_filter = string.Empty;
            string ls_organ = string.Empty;
            // Nothing is filtered while verifying, when there is no current header row, or before
            // the bill has an id.
            if (ib_verify) return; //审核中不触发此事件
            if (dw_1.il_CurrentRow <= 0) return;
            if (dw_1.RowCount <= 0) return;
            if (is_billid == string.Empty) return;
            switch (e.ColumnName)
            {
                case "item_target":
                    ls_organ = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");//单据赋值门店
                    if (ls_organ == string.Empty) return;  //没有通过检查退出
                    dc = this.dw_2.GetChild("item_target");
                    ls_code = this.dw_2.IsItemNull(e.RowNumber, "item_source") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "item_source");
                    // The drop-down shows only departments of the bill store that have grade '是'
                    // and nature M1, M2 or M4, excluding the row's current source department.
                    ls_filter = string.Format("organ='{0}' and code<>'{1}' and grade='是' and nature in ('M1','M2','M4')", ls_organ, ls_code);
                    dc.SetFilter(ls_filter);
                    dc.Filter();
                    break;
                default:
                    base.dw_2_ItemFocusChanged(sender, e);
                    break;
            }
        }
        #endregion
        public override void ue_DataWindowButtonClicked()
        {
            this.ue_DataWindowButtonClicked("organ");
        }

        public override void SetRetrieveResult(List<xdic> list)
        {
            string ls_sql;
            string ls_organ;
            string codes;
            if (this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ")) ls_organ = string.Empty;
            else ls_organ = this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ");//单据赋值门店
            if (ls_organ == string.Empty) return;
            if (list == null || !(list.Count > 0)) return;
            // Only rows with an empty depart are queried. If every row already has one, codes
            // becomes '' and the IN list holds only an empty string.
            codes = "'" + string.Join("','", list.FindAll(row => row.GetString("depart") == string.Empty).Select(row => QuoteSql(row.GetString("code")))) + "'";
            ls_sql = string.Format("select code,depart from sell_data where code in ({0}) and organ='{1}'", codes, QuoteSql(ls_organ));
            List<xdic> arr = zg.GetSQLJSon(ls_sql) as List<xdic>;
            // Each retrieved row whose code matched gets its source department from sell_data;
            // rows with no match keep their current values.
            foreach (xdic rs in list)
            {
                xdic r = arr.FirstOrDefault(row => row.GetString("code") == rs.GetString("code"));
                if (r == null) continue;
                rs["item_source"] = r["depart"];
            }
        }
    }
}
