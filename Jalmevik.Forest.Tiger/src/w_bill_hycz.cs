/*
 * Sets up the member recharge rule bill on top of the adjust-bill base, with headers in
 * adjust_fath and rule lines in adjust_chi. Initialization names the tables, procedures and
 * DataWindow objects, then shares the header's data with the tree and footer views so all three
 * show the same rows. New bills get an organ list and a one-week date range. Each edited rule line
 * is stamped with the header id, a generated code and sort values. The header type sets the gift
 * column's caption, and double-clicking a line's target opens a date or weekday chooser.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;


using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

using g;
#endregion

namespace Jalmevik.Forest.Tiger
{
    class w_bill_hycz : w_bill_adjust
    {
        public w_bill_hycz()
        {
            // Options for this window's settings page: AllowModifyPre and AutoTre are YES/NO
            // checkboxes defaulting to NO. The list is stored under this class's own appconfig
            // entry.
            var ls_var = new List<g.xdic>() {
				new g.xdic{{"code","AllowModifyPre"},{"title","允许修改返利金额"},{"type","checkbox"},{"text","允许修改返利金额"},{"value","允许修改返利金额\tYES/允许修改返利金额\tNO"},{"default","NO"},{"tips",""},},
				new g.xdic{{"code","AutoTre"},{"title","单据自动复核"},{"type","checkbox"},{"text","单据自动复核"},{"value","单据自动复核\tYES/单据自动复核\tNO"},{"default","NO"},{"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"},},
				new g.xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""},},
			};
            (appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = ls_var;
        }

        public override void ue_initializtion()
        {
            var ls_var = string.Empty;

            is_bill_code = "bill_186";
            is_bill_type = "会员充值规则设定";
            // The title is the organ code from its third character on, followed by the first two
            // characters of this bill code's configured message.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message"), 2);

            is_verify_proc = "up_hycz_verify";

            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";

            is_query_window = "dw_basic_bill_query";
            
            base.ue_initializtion();

            is_MenuItems += ",m_stop,m_postpone,";

            is_treasurer_proc = "up_hycz_treasurer";
            dw_1.DataWindowObject = "dw_bill_hycz_fath";
            dw_2.DataWindowObject = "dw_bill_hycz_chi";

            // When AllowMultiplePre is anything but YES (compared case-insensitively), the barcode
            // and provider columns of rule lines are hidden. When it is YES, the header's type
            // column is taken out of the tab order instead.
            ls_var = Program.GetSystemConfig("AllowMultiplePre", "message");
            if (ls_var.ToUpper() != "YES")
            {
                dw_2.Modify("barcode.visible=0");
                dw_2.Modify("provider.visible=0");
            }
            else
            {
                dw_1.Modify("type.tabsequence=0");
            }
            dw_3.DataWindowObject = "dw_bill_hycz_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_hycz_fath_tree";

            // The tree and footer share dw_1's data, so the empty row appended by InsertRow(0)
            // shows in all three, and tree row numbers match dw_1 row numbers.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);

        }
        public override bool ue_addtive()
        {
            var ls_ls = string.Empty;

            if (!base.ue_addtive()) return false;

            // The organ list is the user's own organ. Only when the user has none and the organ
            // belongs to a center is the center's OrganList used. Wrapping in commas and
            // collapsing doubled commas turns "A01,A02" into ",A01,A02,", while ",A01," stays
            // ",A01,".
            ls_ls = UserInfo.GetString("organ");
            if (OrganInfo.GetString("centerid") != string.Empty && ls_ls == string.Empty)
                ls_ls = OrganInfo.GetString("OrganList");
            if (ls_ls != string.Empty) ls_ls = ("," + ls_ls + ",").Replace(",,", ",");
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_ls);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            var bINSERTING = string.Empty;
            var ll_InsertedID = new List<string>();

            var ls_ls = string.Empty;
            var ls_nd = string.Empty;
            double ls_kc = 0;
            int ll_row = 0;



            // A line edit is rejected until a header row exists and has been given an id.
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }

            var as_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (as_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName)
            {
                case "price":
                case "costprice":
                case "remark":
                case "code":
                    // Editing price, cost price, remark or code gives an uncoded line the next
                    // code: the column maximum plus one, padded to three digits. So "007" becomes
                    // "008", an empty column starts at "001", and "999" gives "1000".
                    ls_ls = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    if (ls_ls == string.Empty)
                    {
                        ls_ls = dw_2.GetColumnMaxvalue("code");
                        if (ls_ls == string.Empty)
                        {
                            ls_ls = "001";
                        }
                        else
                        {
                            ls_ls = (int.Parse(ls_ls) + 1).ToString("000");
                        }

                        dw_2.SetItemString(e.RowNumber, "code", ls_ls);
                    }
                    ll_row = e.RowNumber;
                    // Each edited line is tied to the current header id; corpid is stamped only
                    // where that column exists.
                    dw_2.SetItemString(ll_row, "id", as_id);
                    if (dw_2.DataWindowColumnExists("corpid")) dw_2.SetItemString(ll_row, "corpid", SYS.corpid);
                    // nd and TICK default to row number times 100 when missing or not positive, so
                    // row 3 gets 300. kd gets a lowercase GUID only while it is empty.
                    if (dw_2.DataWindowColumnExists("nd"))
                    {
                        ls_kc = dw_2.IsItemNull(ll_row, "nd") ? 0 : dw_2.GetItemDouble(ll_row, "nd");
                        if (ls_kc <= 0)
                        {
                            ls_kc = ll_row * 100;
                            dw_2.SetItemDouble(ll_row, "nd", ls_kc);
                        }
                    }

                    if (dw_2.DataWindowColumnExists("kd"))
                    {
                        ls_nd = dw_2.IsItemNull(ll_row, "kd") ? string.Empty : dw_2.GetItemString(ll_row, "kd");
                        if (ls_nd == string.Empty) dw_2.SetItemString(ll_row, "kd", Guid.NewGuid().ToString().ToLower());
                    }
                    if (dw_2.DataWindowColumnExists("TICK"))
                    {
                        ls_kc = dw_2.IsItemNull(ll_row, "TICK") ? 0 : dw_2.GetItemDouble(ll_row, "TICK");
                        if (ls_kc <= 0)
                        {
                            ls_kc = ll_row * 100;
                            dw_2.SetItemDouble(ll_row, "TICK", ls_kc);
                        }

                    }
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            // Runs after every accepted edit, including edits passed to the base handler.
            ue_refresh();
        }
        /// <summary>
        /// Every DataWindow button here opens the organ chooser.
        /// </summary>
        public override void ue_DataWindowButtonClicked()
        {
            ue_DataWindowButtonClicked("organ");
        }

        public override string GetButtonClickType(string as_name)
        {
            switch (as_name)
            {
                // The moreitem column's button is treated as the organ type, so its value is
                // picked from organs.
                case "moreitem":
                    as_name = "organ";
                    break;
            }
            return as_name;
        }


        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            var ls_ls = string.Empty;
            int ll_row = e.RowNumber;
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
            if (ll_row <= 0) return;
            // The tree row number is used directly on dw_1, which works because the two share
            // data. The header's type picks the gift column caption; an unknown type gets the same
            // caption as 微卡券.
            ls_ls = dw_1.IsItemNull(ll_row, "type") ? string.Empty : dw_1.GetItemString(ll_row, "type");
            dw_2.SetRedrawOff();
            switch (ls_ls)
            {
                case "积分":
                    dw_2.Modify("price_t.text='赠送积分'");
                    break;
                case "会员返利":
                    dw_2.Modify("price_t.text='赠送会员返利'");
                    break;
                case "微卡券":
                    dw_2.Modify("price_t.text='赠送(微卡券/张)'");
                    break;
                default:
                    dw_2.Modify("price_t.text='赠送(微卡券/张)'");
                    break;
            }
            dw_2.SetRedrawOn();

        }
        public override void dw_2_DoubleClick(object sender, EventArgs e)
        {
            xdic lds_param = null;
            string ls_plan = string.Empty;
            string ls_code = string.Empty;
            object lo_ls = null;
            var ls_ls = string.Empty;
            int ll_row = 0;

            // Double-click editing needs a valid current line, a loaded bill and a bill that is
            // not verified.
            if (dw_2.RowCount <= 0) return;
            if (dw_2.il_CurrentRow <= 0 || dw_2.il_CurrentRow > dw_2.RowCount) return;
            if (is_billid == string.Empty) return;
            if (ib_verify) return;

            if (dw_2.ObjectUnderMouse.Band.Type == BandType.Detail && dw_2.ObjectUnderMouse.Gob.Name == "item_target")
            {
                ll_row = dw_2.ObjectUnderMouse.RowNumber;
                if (ll_row <= 0 || ll_row > dw_2.RowCount) return;
                ls_ls = dw_2.IsItemNull(ll_row, "item_target") ? string.Empty : dw_2.GetItemString(ll_row, "item_target");

                var lw_choose = new w_basic_datechoose();
                lds_param = new xdic();
                lds_param["Column"] = "code";
                lds_param["data"] = ls_ls;
                // Weekday mode is chosen when the text holds any weekday character, unless it
                // contains 日期, whose 日 would otherwise match. "一,三" opens the weekday chooser; an
                // empty value or one holding 日期 opens the date chooser.
                lds_param["ChooseType"] = (ls_ls.Any(c1 => "一二三四五六日".Contains(c1)) && ls_ls.IndexOf("日期") < 0) ? "星期" : "日期";

                lw_choose.is_LibraryList = is_LibraryList;
                lw_choose.zg = zg;
                lw_choose.Tag = lds_param;
                var rc = lw_choose.ShowDialog();
                if (rc != DialogResult.OK) return;

                // The chooser returns its result through Tag as a string, which replaces the
                // target and enables saving.
                lo_ls = lw_choose.Tag;
                ls_ls = lo_ls as string;
                dw_2.SetItemString(ll_row, "item_target", ls_ls);
                ue_setMenu("m_save", "enabled", "true");

            }
            else
            {
                base.dw_2_DoubleClick(sender, e);
            }


        }

    }
}
