/*
 * Configures the shelf-fee registration bill on the adjust-bill window with the adjust tables,
 * up_agio_verify, and the agio and adjust DataWindow objects. It hides the new cost, price and
 * member price columns plus the old bprice column, and relabels two headers. New bills run seven
 * days from today and, under a center, carry the store code in moreitem. Only code edits are
 * handled: the base resolves the goods, then the line gets corp and bill id, and its old prices
 * are copied into the new ones.
 */
using System;
using System.Windows.Forms;

using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;


namespace Jalmevik.Forest.Tiger
{
    //货架费用登记
    class w_bill_framefee:w_bill_adjust
    {
        public w_bill_framefee()//构造函数
        {
        }

        /// <summary>
        /// Settings come before base.ue_initializtion. The Modify calls come after dw_2's object is
        /// assigned and act on that object.
        /// </summary>
        public override void ue_initializtion()
        {
            is_bill_code = "bill_058";
            is_bill_type = "货架费用登记单";
            // Substring throws if the store code is shorter than two characters; a shorter
            // configured message gives a shorter prefix.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_agio_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_agio_fath";
            dw_2.DataWindowObject = "dw_bill_adjust_chi";
            dw_3.DataWindowObject = "dw_bill_adjust_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_agio_fath_tree";
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
            //不显示新,进价,会员价
            dw_2.Modify("cost_new.visible=0");
            dw_2.Modify("price_new.visible=0");
            dw_2.Modify("memp_new.visible=0");
            dw_2.Modify("bprice_old.visible=0");
            dw_2.Modify("memp_old_t.text='会员价'");
            dw_2.Modify("t_2.text='特价'");
        }

        //新增时数据项初始化
        public override bool ue_addtive()
        {
            if (!base.ue_addtive()) return false;
            if (CenterID != string.Empty)
                dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");

            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            // The fee period ends seven days after today; under a center, moreitem holds the store
            // code between commas, for example ,S01,.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            
            return true;
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            // Edits are rejected while there is no current header row or its id is empty.
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            string ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            switch (e.ColumnName)
            {
                case "code":
                    // The goods are looked up, checked and copied into the line as on the other screens.
                    base.dw_2_ItemChanged(sender, e);
                    if (e.Action == ItemChangedAction.Reject) return;
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    dw_2.SetItemString(e.RowNumber, "id", ls_id);
                    dw_2.AcceptText();
                    // A null old price copies as 0; an old price of 12.5 becomes a new price of
                    // 12.5.
                    double ld_price = dw_2.IsItemNull(e.RowNumber, "price_old") ? 0 : dw_2.GetItemDouble(e.RowNumber, "price_old");
                    dw_2.SetItemDouble(e.RowNumber, "price_new", ld_price);
                    ld_price = dw_2.GetItemDouble(e.RowNumber, "memp_old");
                    dw_2.SetItemDouble(e.RowNumber, "memp_new", ld_price);
                    break;
                default:
                    // Any column other than code returns without ue_refresh and leaves e.Action as
                    // it came.
                    return;
            }
            ue_refresh();
        }


        /// <summary>
        /// Column buttons are handled as the organ lookup.
        /// </summary>
        public override void ue_DataWindowButtonClicked()
        {
            base.ue_DataWindowButtonClicked("organ");
        }
    }
}
