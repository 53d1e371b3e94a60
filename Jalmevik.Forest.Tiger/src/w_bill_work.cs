#region GENERATE VARIABLE
//-------------------------------
//dw_1
//dw_2
//dw_3
//dw_chi
//dw_fath
//dw_fath_foot
//dw_file
//dw_image
//dw_main
//dw_tab
//dw_tree
//em_deposit
//em_retamount
//em_retgoodscount
//em_retsales
//em_select_amount
//em_select_goodscount
//em_select_sales
//em_sellerpay
//ole_scan
//splitContainer1
//splitContainer2
//tab_sum
//tabpage_detail
//tabpage_image
//tabpage_main
//-------------------------------
#endregion

#region NAME SPACE
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;




#endregion

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Summary description for w_bill_work.
	/// </summary>
	internal class w_bill_work : w_bill_adjust
	{
		public w_bill_work()
		{

		}

		public override void ue_initializtion()
		{
			// Bill type is the salesperson attendance register, stored in work_fath and work_chi
			// and queried through dw_bill_work_query.
			this.is_bill_code = "bill_127";
			this.is_bill_type = "营业员考勤登记单";
			// Throws if the organ code is shorter than 2 characters.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);

			this.is_verify_proc = "up_work_verify";
			this.DSTable = "work_fath";
			this.FathTable = "work_fath";
			this.DetailTable = "work_chi";
			this.is_query_window = "dw_bill_work_query";

			base.ue_initializtion();
			this.is_treasurer_proc = "up_work_treasurer";
			this.is_MenuItems += ",m_stop,m_postpone,";

			this.dw_1.DataWindowObject = "dw_bill_work_fath";
			this.dw_2.DataWindowObject = "dw_bill_work_chi";
			this.dw_3.DataWindowObject = "dw_bill_work_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_work_fath_tree";
        }

        /// <summary>
        /// Code edits are resolved against the seller table and never reach the base handler; every
        /// other column is passed to the base.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_sql = string.Empty;
            List<xdic> llo_list = null;
            xdic ljo = null;
            string ls_code = string.Empty;

            switch (e.ColumnName)
            {
                case "code":
                    // Matches sellers whose code starts with the input or whose name contains it,
                    // with backslashes and quotes doubled. A null input becomes empty, and then
                    // every seller matches.
                    ls_sql = string.Format(@"select * from seller where code like '{0}%' or name like '%{0}%'", (e.Data ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''"));
                    llo_list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    if (llo_list == null || llo_list.Count <= 0)
                    {
                        e.Action = ItemChangedAction.Reject;
                        System.MsgBox.ShowError("无效的营业员编号");
                        return;
                    }
                    // A single match is taken directly. Several matches open a picker listing
                    // them, and cancelling the picker rejects the edit.
                    if (llo_list.Count == 1)
                    {
                        ljo = llo_list.FirstOrDefault();
                    }
                    else
                    {
                        w_basic_single_choose lw_win = new w_basic_single_choose();
                        lw_win.is_LibraryList = is_LibraryList;
                        lw_win.DataWindowObject = "dw_seller_list";
                        lw_win.Tag = llo_list;
                        if (lw_win.ShowDialog() != DialogResult.OK)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        ljo = lw_win.Tag as xdic;
                    }
                    // A picker result that is not an xdic leaves ljo null and rejects the edit.
                    if (ljo == null)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ls_code = ljo.GetString("code");
                    // Writes the chosen seller's full code, so partial or name-based input is
                    // replaced by the code itself.
                    this.dw_2.SetItemString(e.RowNumber, "code", ljo.GetString("code"));
                    e.Action = ItemChangedAction.Apply;
                    return;
                default:
                    break;
            }
            base.dw_2_ItemChanged(sender, e);
        }
    }
}
