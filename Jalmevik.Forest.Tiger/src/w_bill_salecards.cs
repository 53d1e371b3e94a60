/*
 * Backs the bill window for selling cards at the cash register, kept in adjust_fath and
 * adjust_chi. The constructor registers two application options for this class, an auto-verify
 * checkbox and a remark. A new bill gets the organ in "moreitem" when a center is set and a date
 * range from today to seven days on. Editing detail columns fills the row's bill id, corpid, sort
 * numbers and key, and gives a new row the next three-digit code; the window is refreshed after
 * every detail change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_salecards : w_bill_adjust
    {
        public w_bill_salecards()
        {
            // Each option is a flat list of key/value pairs; AutoTre is a checkbox whose value
            // text holds the YES and NO choices, and it defaults to NO.
            List<xdic> list = new List<xdic>(new xdic[]{
							new xdic(new Object[]{"code","AutoTre","title","单据自动复核","type","checkbox","text","单据自动复核","value","单据自动复核\tYES/单据自动复核\tNO","default","NO","tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"})
							,new xdic(new Object[]{"code","remark","title","备注","type","text","value","","default",""}) });
            (appconfig[this.ClassName] as xdic)["ApplicationConfig"] = list;
        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_231";
            is_bill_type = "收银机售卡设置";
            // Built as in the other adjust bills: organ code from the third character on, then the
            // first two characters of the configured message.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_salecards_verify";

            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";

            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            // The treasurer procedure and the stop and postpone menu items are set after the base
            // initialization, so these values are the ones left in place.
            is_treasurer_proc = "up_salecards_treasurer";
            is_MenuItems += ",m_stop,m_postpone,";

            dw_1.DataWindowObject = "dw_bill_salecards_fath";
            dw_2.DataWindowObject = "dw_bill_salecards_chi";
            dw_3.DataWindowObject = "dw_bill_salecards_foot";
            dw_tree.DataWindowObject = "dw_bill_salecards_tree";

        }

        /// <summary>
        /// Defaults are written only after the base has added the row; a failed base add returns
        /// false and leaves the row untouched.
        /// </summary>
        public override Boolean ue_addtive()
        {
            if (!base.ue_addtive())
                return false;

            // Only when a center is set, e.g. organ "0101" gives ",0101,"; otherwise moreitem
            // keeps the base value.
            if (CenterID != String.Empty) dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));

            return true;
        }

        public override void ue_DataWindowButtonClicked()
        {
            // Button clicks are passed on to the overload with the column name "organ".
            ue_DataWindowButtonClicked("organ");
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            String ls_code = String.Empty;
            List<String> lsa_tmp = new List<string>();
            String ls_id = String.Empty;
            String ls_kd = String.Empty;
            Double ld_tick = 0;
            Int32 li_row = 0;

            // Detail edits are rejected while there is no header row, or while the header has no
            // id, i.e. before a bill has been added.
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            String id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (id == String.Empty)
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
                case "agio":
                case "amount":
                case "sum_sell":

                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? String.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    
                    //只对新增行初始化
                    if (ls_code == String.Empty)
                    {
                        // A row with no code gets the column maximum plus one, padded to three
                        // digits: "007" gives "008", and an empty column gives "001". The maximum
                        // must parse as an integer.
                        ls_code = dw_2.GetColumnMaxvalue("code");
                        if (ls_code == String.Empty)
                        {
                            ls_code = "001";
                        }
                        else
                        {
                            ls_code = (int.Parse(ls_code) + 1).ToString("000");
                        }
                        dw_2.SetItemString(e.RowNumber, "code", ls_code);
                    }

                    li_row = e.RowNumber;

                    // Each edited row is tied to the header id; corpid is set only where that
                    // column exists.
                    dw_2.SetItemString(li_row, "id", id);
                    if (dw_2.DataWindowColumnExists("corpid")) dw_2.SetItemString(li_row, "corpid", SYS.corpid);
                    if (dw_2.DataWindowColumnExists("nd")) {
                        // A missing or non-positive "nd" or "TICK" becomes the row number times
                        // 100, e.g. row 3 gives 300; a positive value already there is kept.
                        ld_tick = dw_2.IsItemNull(li_row, "nd") ? 0 : dw_2.GetItemDouble(li_row, "nd");
                        if (ld_tick <= 0)
                        {
                            ld_tick = li_row * 100;
                            dw_2.SetItemDouble(li_row, "nd", ld_tick);
                        }
                    }
                    if (dw_2.DataWindowColumnExists("kd")){
                        // An empty "kd" gets a new lowercase GUID, so each detail row has its own
                        // key; an existing key is not changed.
                        ls_kd = dw_2.IsItemNull(li_row, "kd") ? String.Empty : dw_2.GetItemString(li_row, "kd");
                        if (ls_kd == String.Empty)
                            dw_2.SetItemString(li_row, "kd", System.Guid.NewGuid().ToString().ToLower());
                    }
                    if (dw_2.DataWindowColumnExists("TICK"))
                    {
                        ld_tick = dw_2.IsItemNull(li_row, "TICK") ? 0 : dw_2.GetItemDouble(li_row, "TICK");
                        if (ld_tick <= 0)
                        {
                            ld_tick = li_row * 100;
                            dw_2.SetItemDouble(li_row, "TICK", ld_tick);
                        }
                    }
                    break;
                default:
                    // Columns not listed above are handled by the base handler.
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }


             // The refresh runs for every change, including those passed to the base, but not
             // after the early rejections above.
             this.ue_refresh();


            return;
        }






    }
}
