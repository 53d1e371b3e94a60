/*
 * Three Windows Forms bill windows built on w_bill_adjust, each for a different integral bill,
 * share one pattern. The constructor registers the window's ApplicationConfig entries.
 * ue_initializtion fills the bill identity fields, calls the base, then binds the header, detail,
 * footer and tree DataWindows. ue_addtive seeds a new header row with an organ list and a
 * seven-day date range. The two later windows also validate detail edits against the current
 * header and open a chooser dialog from the header's b_1 button to fill its spfw column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{

    /// <summary>
    /// Product double-integral bill window: it reuses the w_bill_adjust behaviour and adds a button
    /// panel, its own bill identity and the organ lookup mapping.
    /// </summary>
    internal class w_bill_integral_infoxx : w_bill_adjust
    {
        /// <summary>
        /// Builds two ApplicationConfig entries and stores them under this class's entry in
        /// appconfig, so that entry must already be a g.xdic or the indexer call fails. Each array
        /// is laid out as name, value, name, value. The first is an auto-review checkbox defaulting
        /// to NO, with a warning tip.
        /// </summary>
        public w_bill_integral_infoxx()
            : base()
        {
            List<g.xdic> list = new List<g.xdic>();
            list.Add(new g.xdic(new object[]
            {
                "code",
                "AutoTre",
                "title",
                "单据自动复核",
                "type",
                "checkbox",
                "text",
                "单据自动复核",
                "value",
                "单据自动复核\tYES/单据自动复核\tNO",
                "default",
                "NO",
                "tips",
                "慎重启用,自动复核后未及时更换价签,容易带来客诉!"
            }));
            // Free-text remark entry with an empty value and an empty default.
            list.Add(new g.xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }));
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = list;
        }

        public override void SetFormLayout()
        {
            // The base layout runs first so that splitContainer1 and its panels exist before the
            // extra panel is added to them.
            base.SetFormLayout();
            // Creates a horizontal panel of buttons from the comma-separated captions, one button
            // per caption.
            System.Windows.Forms.Panel panel = CreateHButtonPanel("检索商品,批量设置", 3, 0);
            base.splitContainer1.Panel2.Controls.Add(panel);
            // Raised above the controls already in Panel2 so it is not hidden behind them, then
            // pinned 10 px from the left and 25 px from the top.
            panel.BringToFront();
            panel.Location = new System.Drawing.Point(10, 25);
        }

        /// <summary>
        /// The identity fields are set before the base call so it runs with them in place. The menu
        /// items, treasurer procedure and DataWindow bindings come after it, so they replace or
        /// extend whatever the base set.
        /// </summary>
        public override void ue_initializtion()
        {
            base.is_bill_code = "bill_328";
            base.is_bill_type = "商品加倍积分单";
            // The title is the organ code without its first two characters, followed by the first
            // two characters of the configured bill message. It throws if the organ code is under
            // two characters; a shorter message is taken whole.
            base.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(base.is_bill_code, "message", ""), 2);
            base.is_verify_proc = "up_integral_info_verify";
            base.DSTable = "adjust_fath";
            base.FathTable = "adjust_fath";
            base.DetailTable = "adjust_chi";
            base.is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            // Appends to the menu list built by the base rather than replacing it; the commas
            // delimit the two extra items.
            base.is_MenuItems += ",m_stop,m_postpone,";
            base.is_treasurer_proc = "up_integral_info_treasurer";
            base.dw_1.DataWindowObject = "dw_bill_integral_info_fath";
            base.dw_2.DataWindowObject = "dw_bill_integral_info_chi";
            base.dw_3.DataWindowObject = "dw_bill_integral_info_fath_foot";
            base.dw_tree.DataWindowObject = "dw_bill_integral_info_fath_tree";
            // dw_tree and dw_3 show dw_1's rows, so the header, its tree view and its footer stay
            // in step without copying data.
            base.dw_1.ShareData(base.dw_tree);
            base.dw_1.ShareData(base.dw_3);
            // Inserts one empty header row at the end, and it appears in all three shared views.
            base.dw_1.InsertRow(0);
        }

        /// <summary>
        /// Returns false without touching the row when the base refuses to add a bill. Otherwise it
        /// fills moreitem, startdate and enddate on the new current header row and returns true.
        /// </summary>
        public override bool ue_addtive()
        {
            string organ = string.Empty;
            if (!base.ue_addtive())
            {
                return false;
            }
            organ = base.UserInfo.GetString("organ");
            // A user with no organ of their own, at an organ that has a centerid, gets the organ's
            // whole OrganList instead.
            if (base.OrganInfo.GetString("centerid") != string.Empty && organ == string.Empty)
            {
                organ = base.OrganInfo.GetString("OrganList");
            }
            if (organ != string.Empty)
            {
                // Wraps the list in commas and collapses doubled commas, so "01,02" and ",01,02,"
                // both end up as ",01,02,". An empty organ stays empty.
                organ = ("," + organ + ",").Replace(",,", ",");
            }
            base.dw_1.SetItemString(base.dw_1.il_CurrentRow, "moreitem", organ);
            base.dw_1.SetItemDateTime(base.dw_1.il_CurrentRow, "startdate", DateTime.Today);
            // The default validity window runs from today to seven days later.
            base.dw_1.SetItemDateTime(base.dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7.0));
            return true;
        }

        /// <summary>
        /// The parameterless click handler always delegates with "organ" as the lookup type.
        /// </summary>
        public override void ue_DataWindowButtonClicked()
        {
            ue_DataWindowButtonClicked("organ");
        }

        /// <summary>
        /// Maps a clicked column name to its lookup type: "type" gives "vip_type" and "moreitem"
        /// gives "organ". Any other name, including null, is returned unchanged.
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            if (as_name != null)
            {
                if (as_name == "type")
                {
                    return "vip_type";
                }
                if (as_name == "moreitem")
                {
                    return "organ";
                }
            }
            return as_name;
        }
    }

    /// <summary>
    /// Member integral payment settings bill, bill_326. Its detail rows are payment tiers whose
    /// codes the window numbers itself.
    /// </summary>
    internal class w_bill_integral_pay : w_bill_adjust

    {
        /// <summary>
        /// Registers the same auto-review and remark ApplicationConfig entries as the product
        /// double-integral window.
        /// </summary>
        public w_bill_integral_pay() : base()
        {
            List<g.xdic> list = new List<g.xdic>();
            list.Add(new g.xdic(new object[]
            {
                "code",
                "AutoTre",
                "title",
                "单据自动复核",
                "type",
                "checkbox",
                "text",
                "单据自动复核",
                "value",
                "单据自动复核\tYES/单据自动复核\tNO",
                "default",
                "NO",
                "tips",
                "慎重启用,自动复核后未及时更换价签,容易带来客诉!"
            }));
            list.Add(new g.xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }));
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = list;
        }


        public override void ue_initializtion()
        {
            is_bill_code = "bill_326";
            is_bill_type = "会员积分支付设置";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_integral_pay_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            is_MenuItems += ",m_stop,m_postpone,";
            is_treasurer_proc = "up_integral_pay_treasurer";
            dw_1.DataWindowObject = "dw_bill_integral_pay_fath";
            dw_2.DataWindowObject = "dw_bill_integral_pay_chi";
            dw_2.Modify("code.tabsequence=0"); // 明细是支付档次, 档次号由窗口编排 (001, 002 ...)
            dw_3.DataWindowObject = "dw_bill_integral_set_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_integral_set_fath_tree";
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
        }

        public override bool ue_addtive()
        {
            string organ = string.Empty;
            if (!base.ue_addtive()) return false;
            organ = UserInfo.GetString("organ");
            if (OrganInfo.GetString("centerid") != string.Empty && organ == string.Empty) organ = OrganInfo.GetString("OrganList");
            if (organ != string.Empty) organ = ("," + organ + ",").Replace(",,", ",");

            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", organ);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }

        /// <summary>
        /// Handles edits to a detail row. The edit is refused until the header row exists and has
        /// an id. Edits to price, costprice, remark or code then number the tier, stamp the row
        /// with the bill id and corpid, and fill missing sort and key values. Other columns go to
        /// the base handler, and the view is refreshed afterwards.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string id = string.Empty;

            double sortValue = 0;
            int row = 0;
            string kd = string.Empty;

            // With no current header row there is nothing to attach the detail to, so the edit is
            // rejected.
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");

            // An empty id means the header has not been added yet, so the user is told to create
            // the bill first and the edit is rejected.
            if (id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }
            string code;
            switch (e.ColumnName)
            {
                case "price":
                case "costprice":
                case "remark":
                case "code":
                    // A tier number is assigned only once; a row that already has a code keeps it.
                    code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    if (code == string.Empty)
                    {
                        code = dw_2.GetColumnMaxvalue("code");
                        if (code == string.Empty)
                        {
                            code = "001";
                        }
                        else
                        {
                            // The next code is one past the column's maximum, padded to three
                            // digits: "007" becomes "008", and "999" becomes "1000". The maximum
                            // must be digits for int.Parse to accept it.
                            code = (int.Parse(code) + 1).ToString("000");
                        }

                        dw_2.SetItemString(e.RowNumber, "code", code);
                    }

                    row = e.RowNumber;
                    dw_2.SetItemString(row, "id", id);
                    if (dw_2.DataWindowColumnExists("corpid")) dw_2.SetItemString(row, "corpid", SYS.corpid);
                    // A missing or non-positive nd becomes the row number times 100, so row 3 gets
                    // 300. Existing positive values are left alone.
                    if (dw_2.DataWindowColumnExists("nd"))
                    {
                        sortValue = (dw_2.IsItemNull(row, "nd")) ? 0 : dw_2.GetItemDouble(row, "nd");
                        if (sortValue <= 0)
                        {
                            sortValue = row * 100;
                            dw_2.SetItemDouble(row, "nd", sortValue);
                        }
                    }

                    if (dw_2.DataWindowColumnExists("kd"))
                    {
                        kd = dw_2.IsItemNull(row, "kd") ? string.Empty : dw_2.GetItemString(row, "kd");
                        // A row without a kd gets a new lowercase GUID, which is kept on later
                        // edits because only empty values are replaced.
                        if (kd == string.Empty) dw_2.SetItemString(row, "kd", Guid.NewGuid().ToString().ToLower());
                    }
                    // TICK follows the same rule as nd and reuses sortValue, so row 2 gets 200
                    // when TICK is empty or zero.
                    if (dw_2.DataWindowColumnExists("TICK"))
                    {
                        sortValue = (dw_2.IsItemNull(row, "TICK")) ? 0 : dw_2.GetItemDouble(row, "TICK");
                        if (sortValue <= 0)
                        {
                            sortValue = row * 100;
                            dw_2.SetItemDouble(row, "TICK", sortValue);
                        }
                    }
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            // Not reached after a rejection, because those paths return early.
            ue_refresh();
        }

        public override void ue_DataWindowButtonClicked()
        {
            ue_DataWindowButtonClicked("organ");
        }

        /// <summary>
        /// Handles header button clicks. The b_1 button opens a chooser over the weekday list and
        /// writes the chosen value into spfw; any other button goes to the base handler.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, Sybase.DataWindow.ButtonClickedEventArgs e)
        {
            g.xdic args = null;

            string spfw = string.Empty;
            object value;
            // Nothing happens without a valid current header row, with no bill id, or once
            // ib_verify is set.
            if (dw_1.RowCount <= 0) return;
            if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount) return;
            if (is_billid == string.Empty) return;
            if (ib_verify) return;

            // Here the button is matched on the name of the object under the mouse, as in the
            // card-type form.
            value = dw_1.ObjectUnderMouse.Gob.Name;
            switch (value as string)
            {
                case "b_1":

                    spfw = dw_1.IsItemNull(dw_1.il_CurrentRow, "spfw") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "spfw");
                    args = new g.xdic();
                    args["Column"] = "code";
                    args["data"] = spfw;
                    args["LibraryList"] = is_LibraryList;
                    // The chooser receives the current spfw text as its starting data and shows
                    // the dw_weekday_list DataWindow.
                    args["DataWindowObject"] = "dw_weekday_list";
                    
                    w_basic_choose dlg = new w_basic_choose();
                    dlg.is_corpid = SYS.corpid;
                    dlg.zg = zg;
                    dlg.Tag = args;
                    
                    // Cancelling leaves spfw untouched. On OK the dialog's Tag holds the result,
                    // and a non-string Tag gives null.
                    if (dlg.ShowDialog() != DialogResult.OK) return;
                    value = dlg.Tag;
                    spfw = value as string;
                    dw_1.SetItemString(dw_1.il_CurrentRow, "spfw", spfw);
                    // Save is enabled because spfw was changed directly on the row.
                    ue_setMenu("m_save", "enabled", "true");
                    break;
                default:
                    base.dw_1_ButtonClicked(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Same mapping as the product window: "type" gives "vip_type", "moreitem" gives "organ",
        /// and anything else passes through.
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            if (as_name != null)
            {
                if (as_name == "type")
                {
                    return "vip_type";
                }
                if (as_name == "moreitem")
                {
                    return "organ";
                }
            }
            return as_name;
        }
    }

    internal partial class w_bill_integral_set : w_bill_adjust
    {
        public string is_type = string.Empty;
        /// <summary>
        /// Member card double-integral bill window, bill_327. Its detail rows depend on the
        /// header's provider type. The constructor registers the same auto-review and remark
        /// ApplicationConfig entries as the other two windows.
        /// </summary>
        public w_bill_integral_set() : base()
        {
            List<g.xdic> list = new List<g.xdic>();
            list.Add(new g.xdic(new object[]
            {
                "code",
                "AutoTre",
                "title",
                "单据自动复核",
                "type",
                "checkbox",
                "text",
                "单据自动复核",
                "value",
                "单据自动复核\tYES/单据自动复核\tNO",
                "default",
                "NO",
                "tips",
                "慎重启用,自动复核后未及时更换价签,容易带来客诉!"
            }));
            list.Add(new g.xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }));
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = list;
        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_327";
            is_bill_type = "会员卡加倍积分单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_integral_set_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            is_MenuItems += ",m_stop,m_postpone,";
            is_treasurer_proc = "up_integral_set_treasurer";
            dw_1.DataWindowObject = "dw_bill_integral_set_fath";
            dw_2.DataWindowObject = "dw_bill_integral_set_chi";
            dw_3.DataWindowObject = "dw_bill_integral_set_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_integral_set_fath_tree";
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
            // Sets the provider column's initial value for rows inserted after this call, so it
            // does not apply to the row inserted just above.
            dw_1.Modify("provider.initial='卡类'");
        }

        /// <summary>
        /// Same seeding as the other windows: organ list with wrapping commas, startdate today,
        /// enddate seven days later.
        /// </summary>
        public override bool ue_addtive()
        {
            string organ = string.Empty;
            if (!base.ue_addtive()) return false;
            organ = UserInfo.GetString("organ");
            if (OrganInfo.GetString("centerid") != string.Empty && organ == string.Empty) organ = OrganInfo.GetString("OrganList");
            if (organ != string.Empty) organ = ("," + organ + ",").Replace(",,", ",");

            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", organ);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }

        /// <summary>
        /// Besides needing a header id, detail edits here also need the header's provider type to
        /// be set. A code edit is then handled by the goods path or by the dropdown check,
        /// depending on that type. Either way the row is stamped with corpid and the bill id.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string id = string.Empty;

            string dddwName = string.Empty;
            string ptype = string.Empty;
            string code = string.Empty;

            double sortValue = 0;
            int row = 0;
            int foundRow = 0;
            string kd = string.Empty;
            string findExpr = string.Empty;

            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            DateTime startDate, endDate;

            id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");

            if (id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            // The user is asked to set the discount type first, and the edit is rejected until
            // provider has a value.
            ptype = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            if (ptype == string.Empty)
            {
                MessageBox.Show("请先设置折扣类型！");
                e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName)
            {
                case "code":
                    try
                    {
                        // Any error from Describe is swallowed, and dddwName stays empty.
                        dddwName = dw_2.Describe("code.dddw.name");
                    }
                    catch
                    {
                    }
                    // For the goods type, the base handler processes the code first. If it rejects
                    // the code, this handler returns without stamping the row or refreshing.
                    if (ptype == "商品")
                    {
                        base.dw_2_ItemChanged(sender, e);
                        if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject) return;
                        // A null start defaults to 1901-01-01 and a null end to 1900-01-01.
                        startDate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                        endDate = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                        
                        // The typed value is rejected while focus may still move. The values set
                        // on the row here and by the base handler stay.
                        e.Action = Sybase.DataWindow.ItemChangedAction.RejectAndAllowFocusChange;
                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        dw_2.SetItemString(e.RowNumber, "id", id);
                        // Commits the pending edit before the new-price fields are cleared.
                        dw_2.AcceptText();

                        // Resets the row's new values: price_new becomes 0, while memp_new and
                        // cost_new become null.
                        dw_2.SetItemDouble(e.RowNumber, "price_new", 0);
                        dw_2.SetItemNull(e.RowNumber, "memp_new");
                        dw_2.SetItemNull(e.RowNumber, "cost_new");
                        code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    }
                    else
                    {
                        // For non-goods types, the row gets the same nd, kd and TICK defaults as
                        // the payment window, each equal to row times 100 or a new GUID.
                        row = e.RowNumber;
                        if (dw_2.DataWindowColumnExists("nd"))
                        {
                            sortValue = (dw_2.IsItemNull(row, "nd")) ? 0 : dw_2.GetItemDouble(row, "nd");
                            if (sortValue <= 0)
                            {
                                sortValue = row * 100;
                                dw_2.SetItemDouble(row, "nd", sortValue);
                            }
                        }
                        if (dw_2.DataWindowColumnExists("kd"))
                        {
                            kd = dw_2.IsItemNull(row, "kd") ? string.Empty : dw_2.GetItemString(row, "kd");
                            if (kd == string.Empty) dw_2.SetItemString(row, "kd", Guid.NewGuid().ToString().ToLower());
                        }
                        if (dw_2.DataWindowColumnExists("TICK"))
                        {
                            sortValue = (dw_2.IsItemNull(row, "TICK")) ? 0 : dw_2.GetItemDouble(row, "TICK");
                            if (sortValue <= 0)
                            {
                                sortValue = row * 100;
                                dw_2.SetItemDouble(row, "TICK", sortValue);
                            }
                        }

                        // The typed code must match a row of the code dropdown. FindRow searches
                        // rows 1 to RowCount and returns a positive row only on a match. Without a
                        // dropdown child, the handler returns without stamping or refreshing.
                        Sybase.DataWindow.DataWindowChild codeChild = dw_2.GetChild("code");
                        if (codeChild == null) return;
                        findExpr = "code='" + e.Data + "'";
                        foundRow = codeChild.FindRow(findExpr, 1, codeChild.RowCount);
                        if (!(foundRow > 0))
                        {
                            MessageBox.Show("无效的数据输入");
                            e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                            return;
                        }
                    }

                    // Runs for both provider paths, so every accepted code edit leaves the row
                    // tied to this bill and corpid.
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    dw_2.SetItemString(e.RowNumber, "id", id);
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            ue_refresh();
        }



        public override void ue_DataWindowButtonClicked()
        {
            ue_DataWindowButtonClicked("organ");
        }
        /// <summary>
        /// After the base handler, a change to provider that the base did not reject is committed
        /// with AcceptText. Then the tree row-focus handling is rerun for that row so the detail
        /// view follows the new type.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);

            if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject) return;
            if (e.ColumnName != "provider") return;
            // If the new provider value fails validation, the restyling is skipped.
            if (!dw_1.AcceptText()) return;

            Sybase.DataWindow.RowFocusChangedEventArgs earg = new Sybase.DataWindow.RowFocusChangedEventArgs(e.RowNumber);
            // A synthetic focus event for the edited row is passed, as if the user had moved to it
            // in the tree.
            dw_tree_RowFocusChanged(sender, earg);
        }

        /// <summary>
        /// Same guards as the payment window, but b_1 opens a date chooser, and the choice mode is
        /// inferred from the current spfw text.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, Sybase.DataWindow.ButtonClickedEventArgs e)
        {
            g.xdic args = null;

            string spfw = string.Empty;
            object value;
            if (dw_1.RowCount <= 0) return;
            if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount) return;
            if (is_billid == string.Empty) return;
            if (ib_verify) return;

            value = dw_1.ObjectUnderMouse.Gob.Name;
            switch (value as string)
            {
                case "b_1":

                    spfw = dw_1.IsItemNull(dw_1.il_CurrentRow, "spfw") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "spfw");

                    w_basic_datechoose dlg = new w_basic_datechoose();

                    args = new g.xdic();
                    args["Column"] = "code";
                    args["data"] = spfw;
                    // Weekday mode is used when spfw contains any of the characters 一二三四五六日 but
                    // not "日期". The check for "日期" is needed because it contains 日 too. So "一,三,五"
                    // gives "星期", while an empty value or one containing "日期" gives "日期".
                    args["ChooseType"] = spfw.Any(c => "一二三四五六日".Contains(c)) && spfw.IndexOf("日期") < 0 ? "星期" : "日期";

                    dlg.is_LibraryList = is_LibraryList;

                    dlg.zg = zg;
                    dlg.Tag = args;
                    // On OK the dialog's Tag replaces spfw and Save is enabled; on cancel nothing
                    // changes.
                    if (dlg.ShowDialog() != DialogResult.OK) return;
                    value = dlg.Tag;
                    spfw = value as string;
                    dw_1.SetItemString(dw_1.il_CurrentRow, "spfw", spfw);
                    ue_setMenu("m_save", "enabled", "true");
                    break;
                default:
                    base.dw_1_ButtonClicked(sender, e);
                    break;
            }
        }
        /// <summary>
        /// After the base handles the tree focus change, the detail style is reapplied from the
        /// current header's provider. An empty string is passed when provider is null, and nothing
        /// is applied when there is no current row.
        /// </summary>
        public override void dw_tree_RowNumberFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string style = string.Empty;
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
            if (dw_1.il_CurrentRow > 0 && dw_1.RowCount > 0)
            {
                style = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                ModifyChildStyle(style);
            }

        }
        /// <summary>
        /// Same lookup mapping as the other two windows.
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            if (as_name != null)
            {
                if (as_name == "type")
                {
                    return "vip_type";
                }
                if (as_name == "moreitem")
                {
                    return "organ";
                }
            }
            return as_name;
        }
    }

}
