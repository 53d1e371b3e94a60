/*
 * Runs the bill window for member-card discount promotions on top of w_bill_adjust. The
 * constructor registers three per-window settings, and initialization binds the header, detail,
 * footer and tree DataWindows, with the footer and tree sharing the header's rows. The header's
 * discount type ("provider") drives ModifyChildStyle, which swaps the detail "code" drop-down
 * between organ, supplier, category and department lists, or a plain edit, and remembers the
 * applied type in is_type. Edits to a detail code are refused until the header has a bill id and a
 * discount type; product discounts then look up a special cost price, and other types stamp
 * sequence and key columns. Header button b_1 opens a date/weekday chooser that writes contractid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Web;
using System.Media;
using System.Drawing;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_vipagio : w_bill_adjust
    {
        /// <summary>
        /// Discount type whose layout ModifyChildStyle last applied to dw_2. It starts empty, and
        /// while the header's type equals it, the drop-down is not rebuilt.
        /// </summary>
        public String is_type = string.Empty;

        /// <summary>
        /// 窗体构造函数
        /// </summary>
        public w_bill_vipagio()
        {
            // Declares the window's settings: each entry gives a code key, title, control type, a
            // "value" list of tab-separated pairs joined by "/", and a default. The list is stored
            // as "ApplicationConfig" inside this window's appconfig entry, which must already hold
            // a g.xdic, or the as-cast gives null and the assignment throws.
            List<g.xdic> appcfg = new List<g.xdic>()
            {
                new g.xdic(new object[]{ "code", "AutoTre",
                    "title", "单据自动复核",
                    "type", "checkbox",
                    "text", "单据自动复核",
                    "value", "单据自动复核\tYES/单据自动复核\tNO",
                    "default", "NO",
                     "tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"
                }),
                new g.xdic(new object[]{ "code", "vipagio_kbfs",
                    "title", "保底毛利方式",
                    "type", "listbox",
                    "value", "特供价优先\t特供价优先/低价优先\t低价优先",
                    "default", "特供价优先",
                     "tips",""
                }),
                new g.xdic(new object[]{ "code", "remark",
                    "title", "备注",
                    "type", "text",
                    "value", "",
                    "default", ""
                })
            };
            (this.appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = appcfg;
        }

        /// <summary>
        /// Lays out the base form first, then adds the horizontal "批量设置" button panel to
        /// splitContainer1.Panel2. BringToFront keeps it above controls already in that panel, and
        /// its position is fixed at (10, 25).
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel p_bar = CreateHButtonPanel("批量设置", 3, 0);
            this.splitContainer1.Panel2.Controls.Add(p_bar);
            p_bar.BringToFront();
            p_bar.Location = new Point(10, 25);
        }

        /// <summary>
        /// Assigns the bill code, type, title, verify procedure, table names and query window
        /// before calling base.ue_initializtion; the menu items, treasurer procedure and DataWindow
        /// objects are assigned after it.
        /// </summary>
        public override void ue_initializtion()
        {
            string ls_sql = String.Empty;
            string message = string.Empty;

            is_bill_code = "bill_150";
            is_bill_type = "会员卡类折扣促销";
            // The bill title combines the organ code minus its first two characters with up to the
            // first two characters of the configured message; the organ code must be long enough
            // or Substring throws.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);

            is_verify_proc = "up_agio_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";       // 审核后数据表名   
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query"; //查询窗口名
            base.ue_initializtion();
            // Appended after the base call so the stop and postpone entries add to the base menu
            // list. The surrounding commas keep the items comma-delimited.
            is_MenuItems += ",m_stop,m_postpone,";
            is_treasurer_proc = "up_agio_treasurer";

            this.dw_1.DataWindowObject = "dw_bill_vipagio_fath";
            this.dw_2.DataWindowObject = "dw_bill_vipagio_chi";
            this.dw_3.DataWindowObject = "dw_bill_vipagio_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_vipagio_fath_tree";

            // Both share dw_1's rows, so the tree and the footer show the same header data. The
            // DataWindow objects are assigned first because changing a DataWindow's object ends
            // any sharing.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);


            // Only the exact text "YES" for SYS_VIPZK replaces the t_9 label with a note on
            // priority conflicts. Any other result keeps the label from the DataWindow object.
            ls_sql = "select message from pos_config where code='SYS_VIPZK'";
            message = zg.GetString(ls_sql);
            if (message == "YES")
                dw_1.Modify("t_9.text='注意事项：优先权高的优惠方式优先执行，暂未设置自动覆盖，如有冲突，请在查询中终止。'");

            // Row 0 means append, so the window opens with one empty header row.
            dw_1.InsertRow(0);
        }

        /// <summary>
        /// Adds a new bill through the base, then presets the store list and the validity period.
        /// The login user's organ is used first; when that is empty and the organ has a center id,
        /// the full OrganList is used.
        /// </summary>
        public override bool ue_addtive()
        {
            string moreitem = string.Empty;
            if (!base.ue_addtive()) return false;

            //设置当前登录门店
            moreitem = UserInfo.GetString("organ");

            //有中心直接选门店
            if (this.OrganInfo.GetString("centerid") != string.Empty && moreitem == string.Empty)
                    moreitem = OrganInfo.GetString("OrganList");

            //添加门店逗号，便于判断
            if (moreitem != string.Empty)
                moreitem = ("," + moreitem + ",").Replace(",,", ",");

            // Example: "S01,S02" is stored as ",S01,S02,". A value already wrapped, ",S01,",
            // becomes ",,S01,," and the Replace folds it back to ",S01,". An empty list stays
            // empty.
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", moreitem);

            // Defaults the period to today through seven days later, e.g. the 1st to the 8th.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate",DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate",DateTime.Today.AddDays(7));
            return true;
        }

        /// <summary>
        /// The base handler runs first, and a rejection from it stops here. Only the discount-type
        /// column gets extra handling.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);

            if (e.Action == ItemChangedAction.Reject) return;
            switch (e.ColumnName)
            {
                case "provider":
                    // Changing the discount type commits the header edit, and the detail layout
                    // follows the new type; the lines (a new bill's empty one) stay as they are.
                    if (!dw_1.AcceptText()) return;
                    ModifyChildStyle(e.Data);
                    break;
            }
        }

        /// <summary>
        /// Rejects any detail edit while there is no current header row, no bill id or no discount
        /// type. For the "code" column, product discounts are handled by the base handler plus a
        /// special-price lookup, and the other types by a check against the drop-down. Each path
        /// that is not refused ends with ue_refresh.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            DateTime ld_enddate;
            DateTime ld_startdate;
            string cw_code = string.Empty;
            string cw_ls_code = string.Empty;
            string spec_provider = string.Empty;
            string custom_key = string.Empty;
            double spec_costprice = 0;
            string style = string.Empty;
            string spec = string.Empty;
            string qty_unit = string.Empty;

            string billid = string.Empty;
            string provider = string.Empty;
            int li_row = 0;
            int li_found;
            string ls_filter;
            object ls_datacolumn;
            string ls = string.Empty;
            double numValue = 0;

            // Placeholder dates; only the product-discount path reads the header's real dates.
            ld_startdate = new DateTime(1900, 1, 1);
            ld_enddate = new DateTime(1900, 1, 1);

            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }

            //主表内容
            billid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (billid == string.Empty)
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

            switch (e.ColumnName)
            {

                case "code":
                    try
                    {
                        ls = dw_2.Describe("code.dddw.name");
                    }
                    catch { }

                    // For product discounts the base handler processes the code first, and its
                    // rejection ends the event.
                    if (provider == "商品折扣")
                    {
                        base.dw_2_ItemChanged(sender, e);
                        if (e.Action == ItemChangedAction.Reject) return;

                        // The null defaults decide the lookup below. With both dates null, the end
                        // is 1900-01-01 and the start is 1901-01-01, so end >= start fails and no
                        // special price is looked up. A null end alone makes the lookup depend on
                        // whether the start is on or before 1900-01-01.
                        ld_startdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                        ld_enddate = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                        e.Action = ItemChangedAction.RejectAndAllowFocusChange;

                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        dw_2.SetItemString(e.RowNumber, "id", billid.ToString());

                        // Commits the pending edit so price_old is read from the row buffer. A
                        // null or non-positive old price rejects the line.
                        dw_2.AcceptText();
                        double spcprice=dw_2.IsItemNull(e.RowNumber, "price_old") ? 0 : dw_2.GetItemDouble(e.RowNumber, "price_old");
                        if (spcprice <= 0)
                        {
                            MessageBox.Show("该商品售价为0,无法进行折扣!");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        // Clears the new price, member price and cost so values from a previously
                        // chosen product do not carry over to this one.
                        dw_2.SetItemDouble(e.RowNumber, "price_new", 0);
                        numValue = dw_2.IsItemNull(e.RowNumber, "memp_old") ? 0 : dw_2.GetItemDouble(e.RowNumber, "memp_old");
                        dw_2.SetItemNull(e.RowNumber, "memp_new");
                        dw_2.SetItemNull(e.RowNumber, "cost_new");
                        cw_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                        if (ld_enddate >= ld_startdate)
                        {  //有效期内的特供要新增
                            if (cw_code != string.Empty)
                            {
                                // Picks the lowest positive special cost for this code at the
                                // login organ, among specials that have not ended and start no
                                // later than five days from now. Backslashes and quotes in the
                                // code are doubled before it is placed in the SQL string literal.
                                cw_ls_code = string.Format(@"select provider ,spec_costprice from specicost_info 
							where startdate<=date_add(now(),interval 5 day) 
								and enddate>=date_format(now(),'%Y-%m-%d') 
								and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1"
                                , cw_code.Replace("\\", "\\\\").Replace("'", "''"), SYS.organ_code); // 加条件,特供价格必须大于0
                                List<g.xdic> ds = zg.GetSQLJSon(cw_ls_code) as List<g.xdic>;
                                // Only the first row counts, and only when its provider is
                                // non-empty; otherwise cost_new stays null from the clearing
                                // above.
                                if (ds.Count > 0)
                                {
                                    spec_provider = ForestJson.GetItem(ds[0], "provider");
                                    if (spec_provider != String.Empty)
                                    {
                                        dw_2.SetItemString(e.RowNumber, "provider", spec_provider);
                                        spec_costprice = ForestJson.GetItemDouble(ds[0], "spec_costprice");
                                        //有新的成本,自动复制到新的成本里面去
                                        dw_2.SetItemDouble(e.RowNumber, "cost_new", spec_costprice);
                                    }
                                }
                            }

                        }



                    }
                    else
                    {

                        // Non-product types fill bookkeeping columns, and only on detail objects
                        // that have them. An empty or non-positive nd or TICK becomes the row
                        // number × 100 (row 3 → 300), and an empty kd gets a new lowercase GUID.
                        li_row = e.RowNumber;
                        if(dw_2.DataWindowColumnExists("nd")) //区分vip会员卡的数据处理
                        {
                            numValue = dw_2.IsItemNull(li_row, "nd") ? 0 : dw_2.GetItemDouble(li_row, "nd");
                            if (numValue <= 0)
                            {
                                numValue = li_row * 100;
                                dw_2.SetItemDouble(li_row, "nd", numValue);
                            }
                        }

                        if(dw_2.DataWindowColumnExists("kd"))//区分vip会员卡的数据处理
                        {
                            cw_code = dw_2.IsItemNull(li_row, "kd") ? string.Empty : dw_2.GetItemString(li_row, "kd");
                            if (cw_code == string.Empty)
                                dw_2.SetItemString(li_row, "kd", Guid.NewGuid().ToString().ToLower());
                        }

                        if (dw_2.DataWindowColumnExists("TICK")) //区分vip会员卡的数据处理
                        {
                            numValue = dw_2.IsItemNull(li_row, "TICK") ? 0 : dw_2.GetItemDouble(li_row, "TICK");
                            if (numValue <= 0)
                            {
                                numValue = li_row * 100;
                                dw_2.SetItemDouble(li_row, "TICK", numValue);
                            }
                        }

                        // Checks the entered code against every row of the drop-down child, from 1
                        // to RowCount. A missing child leaves the handler before the row is
                        // stamped or refreshed, and a FindRow result of 0 or below rejects the
                        // entry.
                        ls_datacolumn = dw_2.GetChild("code");
                        if (ls_datacolumn == null) return;
                        ls_filter = "code='" + e.Data + "'";

                        li_found = (ls_datacolumn as Sybase.DataWindow.DataWindowChild).FindRow(ls_filter, 1, (ls_datacolumn as Sybase.DataWindow.DataWindowChild).RowCount);
                        if (li_found <= 0)
                        {
                            MessageBox.Show("无效的数据输入");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                    }

                    // Both paths stamp the row with the corp id, the bill id and, as state, the
                    // header's discount type. For product discounts, corpid and id end up written
                    // twice.
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    dw_2.SetItemString(e.RowNumber, "id", billid.ToString());
                    dw_2.SetItemString(e.RowNumber, "state", provider);
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }


            // Runs after every change that is not refused earlier, including those passed to the
            // base for other columns.
            this.ue_refresh();
        }

        /// <summary>
        /// After the base handler, reapplies the detail layout for the current header row's type.
        /// Because ModifyChildStyle returns at once when the type equals is_type, moving between
        /// bills of the same type does not rebuild the drop-down.
        /// </summary>
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string ls_type = string.Empty;
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
            if (dw_1.il_CurrentRow > 0 && dw_1.RowCount > 0)
            {
                ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                ModifyChildStyle(ls_type);

            }

        }

        //修改子表样式
        public void ModifyChildStyle(string ls_type)
        {
            //修改折扣类型对应的下拉
            string type_dw = string.Empty;
            string filename = string.Empty;
            string[] exparg = null;
            Sybase.DataWindow.DataWindowChild dwc = null;
            // The same type returns first, and an empty type returns without touching is_type.
            // is_type is updated before the layout work, so the next call with this type is
            // skipped.
            if (ls_type == is_type) return;
            if (ls_type == string.Empty) return;
            is_type = ls_type;

            // "商场折扣" and "会员价折扣" share the organ list. "商品折扣" and any unlisted type leave type_dw
            // empty, which selects the plain-edit branch below.
            switch (ls_type)
            {
                case "供应商折扣":
                    type_dw = "d_dddw_provider";
                    break;
                case "类别折扣":
                    type_dw = "d_dddw_comm_sort";
                    break;
                case "部门折扣":
                    type_dw = "d_dddw_depart";
                    break;
                case "商场折扣":
                case "会员价折扣":
                    type_dw = "d_dddw_sys_organ";
                    break;
            }
            // Redraw stays off while the Modify calls run, so the detail repaints once, when it is
            // switched back on at the end.
            this.dw_2.SetRedrawOff();
            if (type_dw != string.Empty)
            {
                this.dw_2.Modify(string.Format("code.dddw.name='{0}'", type_dw));
                this.dw_2.Modify("code.dddw.displaycolumn=name");
                this.dw_2.Modify("code.dddw.datacolumn=code");
                this.dw_2.Modify("code.dddw.allowedit=yes");
                this.dw_2.Modify("code.dddw.AutoRetrieve=yes");
                this.dw_2.Modify("code.width='896'");



                dwc = this.dw_2.GetChild("code");
                // Reset drops the previous type's rows so the lists do not mix. The cached file is
                // read from <ApplicationPath>\temp\<corpid>_d_dddw_data\<type_dw>.txt.
                dwc.Reset();
                // Drop-down rows come from a per-corp cached text file under the application's
                // temp folder; if the file is absent the list is read from the server.
                filename = Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + type_dw + ".txt";
                if (File.Exists(filename))
                {
                    dwc.ImportFile(filename, Sybase.DataWindow.FileSaveAsType.Text);
                }
                else DataWindowChildLoadInfo(zg, dw_2, "code");

            }
            else
            {
                // Turns code into a free-text edit: no length limit, any case, auto-select. The
                // empty-string check skips pieces left by repeated spaces.
                exparg = ("edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes").Split(' ');
                foreach (string expre in exparg)
                {
                    if (expre == string.Empty)
                        continue;
                    this.dw_2.Modify("code." + expre);
                }
                this.dw_2.Modify("code.width='380'");
            }
            // price_new ends up visible for every type, since 1<>1 is false and the expression
            // yields 1.
            switch (ls_type){ //不同的明细类型，给不同的控件变化
                case "商品折扣":
                    this.dw_2.Modify("price_new.visible='1~tif(1<>1,0,1)'");
                    break;
                default:
                    this.dw_2.Modify("price_new.visible='1~tif(1<>1,0,1)'");
                    break;
            }
            this.dw_2.SetRedrawOn();
        }

        /// <summary>
        /// Maps a button name to the lookup kind the base uses: "type" and "vip_type" give
        /// "vip_type", "moreitem" gives "organ", and any other name is returned unchanged.
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            //as_name is button header 
            string ls_name = as_name;
            switch (ls_name)
            {
                case "type": ls_name = "vip_type"; break;
                case "vip_type": ls_name = "vip_type"; break;
                case "moreitem": ls_name = "organ"; break;
            }
            return ls_name;
        }


        /// <summary>
        /// Ignores clicks when there is no valid current header row, when the bill has no id, or
        /// when it is already verified. b_1 is detected either from the object under the mouse or
        /// from a sender that is the string "b_1". Any other button goes to the base.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, Sybase.DataWindow.ButtonClickedEventArgs e)
        {
            g.xdic window_datum = null;
            string contractid = string.Empty;            
            object ls_return = null;

            string ls_window = string.Empty;

            if (!(this.dw_1.RowCount > 0)) return;
            if (this.dw_1.il_CurrentRow <= 0 || this.dw_1.il_CurrentRow > this.dw_1.RowCount) return;
            if (is_billid == string.Empty) return;
            if (ib_verify ) return;
            ls_window = dw_1.ObjectUnderMouse.Gob.Name;
            if ((sender is string && (sender as string) == "b_1") || ls_window == "b_1")
            {
                contractid = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "contractid") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "contractid");
                w_basic_datechoose datechoose = new w_basic_datechoose();
                window_datum = new g.xdic();

                window_datum["Column"] = "code";
                window_datum["data"] = contractid;
                window_datum["ChooseType"] = contractid.StartsWith("日期") ? "日期" : "星期";

                //不含一到日的星期字符,或者包含 日期 两字,那么就是日期,否则就是星期
                window_datum["ChooseType"] = (!(contractid.Any(c1 => "一二三四五六日".Contains(c1)) && contractid.IndexOf("日期") < 0) ? "日期" : "星期");
                datechoose.is_LibraryList = this.is_LibraryList;
                datechoose.zg = this.zg;
                datechoose.Tag = window_datum;
                // The chooser returns its selection in Tag. Any result other than OK leaves
                // contractid unchanged; after OK, the new value is written and m_save is enabled
                // so the change can be saved.
                DialogResult dialogResult = datechoose.ShowDialog();
                if (dialogResult != System.Windows.Forms.DialogResult.OK) return;
                ls_return = datechoose.Tag;
                contractid = ls_return as string;
                this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "contractid", contractid);
                this.ue_setMenu("m_save", "enabled", "true");
            }
            else
            {
                base.dw_1_ButtonClicked(sender, e);
            }
        }


    }
}
