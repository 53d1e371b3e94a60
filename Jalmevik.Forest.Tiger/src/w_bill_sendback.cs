/*
 * Sets up a stock-return bill on top of the move bill. The constructor sets the bill code, type
 * and title, and the header caption is renamed once the window loads. The header's import and
 * export dropdowns are filtered to organs graded 是.
 */
using Sybase.DataWindow;
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_sendback : w_bill_move
    {
        public w_bill_sendback()
        {
            is_bill_code = "bill_113";
            is_bill_type = "商品退库单";
            // Same title rule as the request bill; strings shorter than 2 are taken as far as they go.
            is_bill_title = (SYS.organ_code.Length >= 2 ? SYS.organ_code.Substring(2) : string.Empty) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            dw_1.SetRedrawOff();
            // Renames the header's t_billname text after the base load, with redraw paused around
            // the change.
            dw_1.Modify("t_billname.text='商品退库单管理'");
            dw_1.SetRedrawOn();
        }

        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {

            // There is no focus handling, not even the base one, without a current row, on an
            // unsaved bill with an empty id, or on a verified bill.
            if (dw_1.il_CurrentRow <= 0) return;
            string as_billid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (as_billid == string.Empty) return;
            if (ib_verify) return;
            Sybase.DataWindow.DataWindowChild ldw_child = null;
            string as_filter = string.Empty;

            switch (e.ColumnName)
            {
                case "import":
                    ldw_child = dw_1.GetChild(e.ColumnName);
                    // import lists organs graded 是 with nature S2 or S3, whatever their branch.
                    as_filter = string.Format("grade='是' and (nature='S3' or nature='S2')", SYS.organ_code);
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }

            if (as_filter != string.Empty)
            {
                ldw_child.SetFilter(as_filter);
                ldw_child.Filter();
            }
        }

        /// <summary>
        /// After a bill is added, export is limited to this organ's branch rows graded 是 with
        /// nature S3. If exactly one row remains it is filled in; with none or several, the choice
        /// is left to the user.
        /// </summary>
        public override bool uf_afteradd()
        {
            if (dw_1.DataWindowColumnExists("export"))
            {
                Sybase.DataWindow.DataWindowChild ldw_child = dw_1.GetChild("export");
                string filterstring = string.Format(@"branch_id='{0}' and grade='是' and nature='S3'", SYS.organ_code);
                ldw_child.SetFilter(filterstring);
                ldw_child.Filter();
                if (ldw_child.RowCount == 1) 
                    dw_1.SetItemString(dw_1.il_CurrentRow, "export", ldw_child.IsItemNull(1, "code") ? string.Empty : ldw_child.GetItemString(1, "code"));
            }

            return true;
          
        }
    }
}
