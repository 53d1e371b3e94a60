/*
 * Backs the bill window for setting up coupons handed out with product promotions, kept in
 * salefq_fath and salefq_chi on top of w_bill_salefq. The header's "depart" value picks what the
 * detail "code" column holds: ModifyChildStyle turns it into a category dropdown for the category
 * value and into a plain edit box for any other value. It records the applied value in is_type,
 * which dw_2_ItemChanged then reads to decide who fills a new detail row. The b_1 header button
 * lets the user pick a coupon rule, from bills filtered to send or receive types, and copies its
 * fields into the header row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_sortfq : w_bill_salefq
    {
        /// <summary>
        /// The last "depart" value applied to the detail grid; ModifyChildStyle compares against it
        /// to skip restyling, and dw_2_ItemChanged handles codes itself only in category mode.
        /// </summary>
        public string is_type = String.Empty;

        public w_bill_sortfq()
        {
            List<xdic> list = new List<xdic>(new xdic[]{
							new xdic(new Object[]{"code","AutoTre","title","单据自动复核","type","checkbox","text","单据自动复核","value","单据自动复核\tYES/单据自动复核\tNO","default","NO","tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"})
							,new xdic(new Object[]{"code","remark","title","备注","type","text","value","","default",""}) });
            (appconfig[this.ClassName] as xdic)["ApplicationConfig"] = list;
            // Set in the constructor so they are in place before ue_initializtion reads
            // is_bill_code for the title.
            is_bill_code = "bill_169";
            is_bill_type = "商品促销送券设置";
        }

        public override void ue_initializtion()
        {
            // Organ code from the third character on plus the first two characters of the
            // configured message; an organ code shorter than two characters makes Substring throw.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_sortfq_verify";
            is_treasurer_proc = "up_sortfq_treasurer";

            DSTable = "salefq_fath";
            FathTable = "salefq_fath";
            DetailTable = "salefq_chi";

            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();

            is_MenuItems += ",m_stop,m_postpone,";
            dw_1.DataWindowObject = "dw_bill_sortfq_fath";
            dw_2.DataWindowObject = "dw_bill_sortfq_chi";
            dw_3.DataWindowObject = "dw_bill_sortfq_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_sortfq_fath_tree";

            // The tree and footer share the header's rows, so row numbers in the tree match rows
            // of dw_1.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);

            // Appending an empty row gives the header a row to edit before a bill is loaded.
            dw_1.InsertRow(0);
        }

        public override Boolean ue_addtive()
        {
            String ls_organ = String.Empty;

            if (!base.ue_addtive())
                return false;

            // Uses the user's organ; when the organ has a center and the user has none, the organ
            // list is used instead.
            ls_organ = UserInfo.GetString("organ");
            if (OrganInfo.GetString("centerid") != String.Empty && ls_organ == String.Empty) ls_organ = OrganInfo.GetString("OrganList");
            // Wraps the list in commas and collapses doubled commas, e.g. "A,B," becomes ",A,B,,"
            // and then ",A,B,"; an empty value stays empty.
            if (ls_organ != String.Empty) ls_organ = ("," + ls_organ + ",").Replace(",,", ",");
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_organ);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));

            return true;
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            String ls_null = String.Empty;
            Double ld_tick = 0;
            String ls_type = String.Empty;
            String ls_code = String.Empty;
            String ls_sql = String.Empty;

            switch (e.ColumnName)
            {
                case "code":
                    // A blank code is ignored and not passed to the base handler either.
                    if (e.Data.Trim() == String.Empty) return;
                    if (is_type == "类别")
                    {

                        // In category mode the row is tied to the current bill id and corpid here
                        // instead of going to the base handler.
                        dw_2.SetItemString(e.RowNumber, "id", is_billid);
                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        if (dw_2.DataWindowColumnExists("nd"))
                        {
                            // A missing or non-positive "nd" or "TICK" becomes the row number
                            // times 100, e.g. row 2 gives 200; positive values are kept.
                            ld_tick = dw_2.IsItemNull(e.RowNumber, "nd") ? 0 : dw_2.GetItemDouble(e.RowNumber, "nd");
                            if (ld_tick <= 0)
                            {
                                ld_tick = e.RowNumber * 100;
                                dw_2.SetItemDouble(e.RowNumber, "nd", ld_tick);
                            }
                        }

                        if (dw_2.DataWindowColumnExists("kd"))
                        {
                            // An empty "kd" gets a new lowercase GUID as the row key; an existing
                            // key is kept.
                            ls_null = dw_2.IsItemNull(e.RowNumber, "kd") ? String.Empty : dw_2.GetItemString(e.RowNumber, "kd");
                            if (ls_null == String.Empty)
                                dw_2.SetItemString(e.RowNumber, "kd", System.Guid.NewGuid().ToString().ToLower());
                        }

                        if (dw_2.DataWindowColumnExists("TICK"))
                        {
                            ld_tick = dw_2.IsItemNull(e.RowNumber, "TICK") ? 0 : dw_2.GetItemDouble(e.RowNumber, "TICK");
                            if (ld_tick <= 0)
                            {
                                ld_tick = e.RowNumber * 100;
                                dw_2.SetItemDouble(e.RowNumber, "TICK", ld_tick);
                            }
                        }
                    }   //类别
                    else
                    {
                        // For any other detail type the base handler processes the code.
                        base.dw_2_ItemChanged(sender, e);
                    }
                        break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
             return;
        }

        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            // The button is identified by the name of the graphic object under the mouse; names
            // other than b_1 go to the base handler.
            ObjectAtPointer gop = this.dw_1.ObjectUnderMouse;
            String ls_gobname = gop.Gob.Name;
            String ls_dwdata = String.Empty;
            xdic lsd_result = null;
            Int32 li_row = 0;

            switch (ls_gobname)
            {
                case "b_1":
                    DataWindowChild ldwc_tmp = this.dw_1.GetChild("billid");
                    // Limits the bill dropdown to rows whose type is one of two coupon types, and
                    // reads those rows as text to fill the chooser; the filter stays applied even
                    // if one of the checks below returns early.
                    ldwc_tmp.SetFilter("(type='送券' or type='收券')");
                    ldwc_tmp.Filter();
                    ls_dwdata = ldwc_tmp.Describe("DataWindow.Data");

                    if (this.dw_1.RowCount <= 0) return;
                    // Needs a valid current header row and a bill id; without a saved bill nothing
                    // happens.
                    if (this.dw_1.il_CurrentRow <= 0 || this.dw_1.il_CurrentRow > this.dw_1.RowCount) return;

                    if (is_billid == String.Empty) return;
                    li_row = this.dw_1.il_CurrentRow;
                    w_data_choose form = new w_data_choose();
                    form.is_LibraryList = this.is_LibraryList;
                    form.as_dwobject = "d_dddw_salefq_rule";
                    form.as_dwdata = ls_dwdata;
                    // The chooser returns the picked rule as JSON in Tag; cancel, an empty Tag or
                    // a Tag that is not an xdic leaves the header unchanged.
                    form.as_retType = "json";
                    DialogResult res = form.ShowDialog();
                    if (res != DialogResult.OK) return;
                    if (form.Tag == null) return;
                    if (!(form.Tag is xdic)) return;
                    lsd_result = form.Tag as xdic;

                    // Copies the rule's id, dates, name, types, amounts and payment into the
                    // header row captured before the dialog opened.
                    dw_1.SetItemString(li_row, "billid", ForestJson.GetItem(lsd_result, "id"));
                    dw_1.SetItemDateTime(li_row, "startdate", lsd_result.GetDateTime("startdate"));
                    dw_1.SetItemDateTime(li_row, "enddate", lsd_result.GetDateTime("enddate"));
                    dw_1.SetItemString(li_row, "name", ForestJson.GetItem(lsd_result, "name"));
                    dw_1.SetItemString(li_row, "type", ForestJson.GetItem(lsd_result, "type"));
                    dw_1.SetItemDouble(li_row, "amount", ForestJson.GetItemDouble(lsd_result, "amount"));
                    dw_1.SetItemDouble(li_row, "money_pre", ForestJson.GetItemDouble(lsd_result, "money_pre"));
                    dw_1.SetItemString(li_row, "ttype", ForestJson.GetItem(lsd_result, "ttype"));
                    dw_1.SetItemString(li_row, "vip_type", ForestJson.GetItem(lsd_result, "vip_type"));
                    dw_1.SetItemString(li_row, "payment", ForestJson.GetItem(lsd_result, "payment"));
                    dw_1.SetItemDouble(li_row, "max_amou", DictionaryExtensions.GetDouble(lsd_result, "max_amou"));
                    
                    // Enabling save lets the copied values be stored.
                    this.ue_setMenu("m_save", "enabled", "true");                   //保存按钮置位  

                    break;
                default:
                    base.dw_1_ButtonClicked(sender,e);
                    break;
            }
        }

        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            String ls_dwtasklist = String.Empty;
            base.dw_tree_RowFocusChanged(sender, e);

            // After the base moves focus, the detail grid is restyled from the "depart" of the
            // focused header row, so each bill shows codes matching its own type.
            if (e.RowNumber >0 && dw_1.RowCount >0)
            {
                ls_dwtasklist = dw_1.IsItemNull(e.RowNumber, "depart") ? String.Empty : dw_1.GetItemString(e.RowNumber, "depart");
                this.ModifyChildStyle(ls_dwtasklist);
            }
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            String ls_dwtasklist = String.Empty;

            switch (e.ColumnName)
            {
                case "depart":
                    // Restyles from the newly entered value, which is passed in e.Data.
                    ls_dwtasklist = e.Data;
                    this.ModifyChildStyle(ls_dwtasklist);
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }

        }

        public void ModifyChildStyle(String ls_type)
        {
            String ls_dddwname = String.Empty;
            String ls_dddwcolumn = String.Empty;
            String ls_format = String.Empty;

            // A value equal to the current type, or an empty value, leaves the grid as it is, so
            // clearing "depart" does not reset the style.
            if (ls_type == this.is_type) return;
            if (ls_type == String.Empty) return;
            this.is_type = ls_type;

            // Only the category value has a dropdown; every other type falls through with no
            // dropdown name and gets the edit style below.
            switch (this.is_type)
            {
                case "类别":
                    ls_dddwname = "d_dddw_comm_sort";
                    break;
            }

            // Redraw is turned off during the several Modify calls and turned back on at the end,
            // so the grid repaints once.
            dw_2.SetRedrawOff();

            if (ls_dddwname != String.Empty)
            {
                // Points the code column at the category dropdown, showing names while storing
                // codes, letting the user type and loading the list on its own.
                dw_2.Modify(String.Format("code.dddw.name='{0}'", ls_dddwname));
                dw_2.Modify("code.dddw.displaycolumn=name");
                dw_2.Modify("code.dddw.datacolumn=code");
                dw_2.Modify("code.dddw.AutoRetrieve=yes");
                dw_2.Modify("code.dddw.allowedit=yes");
                dw_2.config = null;
                DataWindowChildLoadInfo(null, dw_2, "code","server","no","yes");
            }
            else
            {
                // The attributes are split on spaces; the empty check skips blank pieces that
                // doubled spaces would give.
                String[] lsa_attr = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');
                foreach (String s in lsa_attr)
                {
                    if (s == String.Empty) continue;
                    dw_2.Modify("code." + s);
                    dw_2.Modify("code." + s);
                }
            }

            dw_2.config = null;
            dw_2.SetRedrawOn();
        }

    }
}
