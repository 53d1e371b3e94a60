/*
 * Backs a bill window for setting up fast-delivery goods, with a header row (dw_1), a detail grid
 * (dw_2), a tree and a footer, all stored in adjust_fath and adjust_chi. A header button opens a
 * chooser that lists the organ's enabled POS machines and writes the picked ids into "moreitem" as
 * a comma list. Verification reads that list with the organ code to find departments, and warns
 * when detail goods are on an unexpired bulk special price there. Dragging with the left button
 * reorders detail rows: MouseMove moves the selected row and sets IsRowMoving, and MouseUp clears
 * it and renumbers "tick".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_commodity_mov : w_bill_adjust
    {
        /// <summary>
        /// Set by dw_2_MouseMove when a drag starts and cleared by dw_2_MouseUp, so renumbering
        /// runs only after a real move.
        /// </summary>
        public Boolean IsRowMoving = false;

        public w_bill_commodity_mov()
        {

            this.dw_2.MouseMove += dw_2_MouseMove;
            this.dw_2.MouseUp += dw_2_MouseUp;
            // The fragment 1=1 is always true, so it adds no restriction to the where text it is
            // part of.
            is_sql_where = "    and 1=1        ";

        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value can sit inside a single-quoted SQL
        /// literal, e.g. ab'c becomes ab''c and a\b becomes a\\b; null gives an empty string.
        /// </summary>
        private static String SqlText(String value)
        {
            return value == null ? String.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel p1 = CreateHButtonPanel("检索商品,批量设置", 3, 0);
            splitContainer1.Panel2.Controls.Add(p1);
            // Bringing the panel to the front keeps the new buttons above the other controls of
            // Panel2.
            p1.BringToFront();
            p1.Location = new Point(10, 25);
         }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_177";
            is_bill_type = "快捷配送商品设置";
            // The title is the organ code from its third character on, followed by the first two
            // characters of the configured message, e.g. organ "0101" gives "01" plus those two;
            // an organ code shorter than two characters makes Substring throw.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_commodity_pos_verify";
            is_treasurer_proc = "up_commodity_pos_treasurer";
            is_cancel_proc = "up_commodity_pos_rollback";

            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";

            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_commodity_mov_fath";
            dw_2.DataWindowObject = "dw_bill_commodity_mov_chi";
            dw_3.DataWindowObject = "dw_bill_commodity_mov_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_commodity_mov_fath_tree";

            // Shared data makes the tree and the footer show the same rows as the header, so edits
            // in one appear in the others.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);

            // Appending an empty row gives the header a row to edit before any bill is loaded.
            dw_1.InsertRow(0);
        }

        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            String ls_colname = String.Empty;
            String ls_result = String.Empty;
            String ls_id = "aaaaa";
            String ls_tmp = String.Empty;
            String ls_sql = String.Empty;
            xdic lsd_tmp = new xdic();
            String ls_code = String.Empty;

            if (dw_1.LibraryList == String.Empty || dw_1.DataWindowObject == String.Empty) return;

            ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? String.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
            // Marks each enabled maxpos POS of this organ as chosen (1) when its posid is a whole
            // item of the current list; wrapping both sides in commas stops partial matches, so
            // with list "12,5" the posid 5 matches ",5," but posid 1 does not.
            ls_code = String.Format("select (case when ',{1},' like concat('%,',posid,',%') then 1 else 0 end) as ifchoosed,posid,posid as code,posid as name " +
                                    "from poslist where serverid='{0}' and type='maxpos' and ifnull(statu,'')<>'禁用'", SqlText(SYS.organ_code), SqlText(ls_id));
            List<xdic> list = zg.GetSQLJSon(ls_code) as List<xdic>;
            lsd_tmp["dwobject"] = "dw_poslist";
            lsd_tmp["list"] = list;

            w_basic_choose form = new w_basic_choose();
            form.is_LibraryList = this.is_LibraryList;
            form.is_corpid = SYS.corpid;
            form.Tag = lsd_tmp;
            // The chooser gets the grid object and rows through Tag and returns the picked ids as
            // a string in Tag; on cancel moreitem is left unchanged.
            DialogResult res = form.ShowDialog();
            if (res != DialogResult.OK) return;

            ls_id = form.Tag as string;
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_id);

            this.ue_setMenu("m_save", "enabled", "true");                   //保存按钮置位        

        }

        public override bool ue_verify()
        {
            Boolean lb_ret = false;
            Boolean lb_ret_pop = true;
            String ls_sql = String.Empty;
            string ls_middle = string.Empty;
            String ls_res;
            String ls_moreitem = string.Empty;
            string ls_organ = string.Empty;

             ls_moreitem = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
            ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ_code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ_code");

            // Example: organ "01" and moreitem "P1,P2" give ",01,P1,P2,", a list in which each
            // item is found as ",item,".
            ls_moreitem = "," + ls_organ + "," + ls_moreitem + ",";

            ls_sql = String.Format(" select concat(',',code,',') from sys_depart where organ_code='{0}' and '{1}' like concat('%,',organ,',%') ", SqlText(ls_organ), SqlText(ls_moreitem));
             // Each returned department code is already wrapped in commas, so removing line breaks
             // joins several rows into one list such as ",D1,,D2,".
             ls_middle = zg.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");

            // Counts detail rows of this bill whose goods are in sh_tld and also have a pop_info
            // entry that has not ended and belongs to one of the departments found above.
            ls_sql = String.Format(@"select count(*) from adjust_chi where id='{0}' 
				and code in (select code from sh_tld)
				and code in (select code from pop_info where enddate>=date_format(now(),'%Y-%m-%d') and '{1}' like concat('%,',depart,',%') ) ", SqlText(is_billid), SqlText(ls_middle));
            ls_sql = zg.GetSQLResult(ls_sql);
            // Any count other than zero asks the user; answering Yes stops verification with false
            // before the base procedure runs.
            if (!ls_sql.StartsWith("0"))
            {
                if (MessageBox.Show("变价单中存在散货特价,是否终止?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) lb_ret_pop = false;
            }
            if (!lb_ret_pop) return false;

            // Verification goes on to the base procedure unless the prompt above was answered with terminate.
            lb_ret = base.ue_verify();
            if (!lb_ret) return false;

            return lb_ret;
        }

        void dw_2_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Int32 li_Row = 0;
            Int32 li_Dst = 0;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Only the first selected row is dragged; with no selected row the move does
                // nothing.
                li_Row = dw_2.FindRow("isSelected()", 1, dw_2.RowCount);

                if (li_Row <= 0) return;

                dw_2.Modify("DataWindow.pointer='HyperLink!'");
                IsRowMoving = true;

                ObjectAtPointer gop = default(ObjectAtPointer);
                gop = dw_2.ObjectUnderMouse;
                // Row 0 means the pointer is not on a row: in the detail band the target becomes
                // row 1, in the footer it becomes one past the last row so the row goes to the
                // end, and in other bands it stays 0.
                li_Dst = gop.RowNumber;

                if (li_Dst == 0)
                {
                    if (gop.Band.Type == BandType.Detail)
                    {
                        li_Dst = 1;
                    }
                    else if (gop.Band.Type == BandType.Footer)
                    {
                        li_Dst = dw_2.RowCount + 1;
                    }
                }

                // This runs on every mouse move while the button is held, so the row follows the
                // pointer; an exception from a move is swallowed and the drag goes on.
                try
                {
                    dw_2.RowsMove(li_Row, li_Row, DataBuffer.Primary, dw_2, li_Dst, DataBuffer.Primary);
                }
                catch { }
            }
        }

        void dw_2_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left && IsRowMoving)
            {
                dw_2.Modify("DataWindow.pointer='Arrow!'");
                IsRowMoving = false;

                // Renumbers "tick" in screen order as 100, 200, 300 and so on, so the stored order
                // matches the rows as shown after the drop.
                for (int i = 1; i <= dw_2.RowCount; i++)
                {
                    dw_2.SetItemDouble(i, "tick", i * 100);
                }

            }
        }

    }
}
