/*
 * Configures a points-setting bill window on the adjust-bill base. Initialization fixes the bill
 * identity, tables, procedures and four DataWindow objects, then makes the header, tree and footer
 * views share one data buffer. Adding a bill prefills the header's organ list and a one-week date
 * range. Each new detail code is stamped with the header id and default ordering values before the
 * window refreshes. Detail edits are rejected until the header row has an id, so a bill must be
 * added before its details are entered.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalmevik;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_bill_integral_sort 的摘要说明。
	/// </summary>
	class w_bill_integral_sort : w_bill_adjust
	{
		public w_bill_integral_sort():base()
		{
		}
        
        /// <summary>
        /// Table names and the query window are assigned before base.ue_initializtion, and the menu
        /// items and treasurer procedure after it. The += therefore appends ',m_stop,m_postpone,'
        /// to whatever menu list the base leaves.
        /// </summary>
        public override void ue_initializtion()
        {
            is_bill_code = "bill_323";
            is_bill_type = "卡类-类别积分设置";
            // The title is the organ code without its first two characters plus the first two
            // characters of the configured message; an organ code of two characters or fewer
            // adds nothing, and a shorter message adds what it has.
            is_bill_title = (SYS.organ_code.Length > 2 ? SYS.organ_code.Substring(2) : string.Empty) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

            is_verify_proc = "up_integral_sort_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";

            base.ue_initializtion();
            is_MenuItems += ",m_stop,m_postpone,";

            is_treasurer_proc = "up_integral_sort_treasurer";

            dw_1.DataWindowObject = "dw_bill_integral_sort_fath";
            dw_2.DataWindowObject = "dw_bill_integral_sort_chi";
            dw_3.DataWindowObject = "dw_bill_integral_set_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_integral_set_fath_tree";
            // ShareData runs only after all four DataWindowObject assignments. From then on
            // dw_tree and dw_3 show dw_1's rows, so the row inserted next appears in all three
            // views.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            // InsertRow(0) appends a row at the end, giving the header one empty row to start
            // from.
            dw_1.InsertRow(0);
        }

        /// <summary>
        /// Runs the base add first and stops if it fails; otherwise it fills the new header row.
        /// </summary>
        public override bool ue_addtive()
        {
            string ls_group = string.Empty;

            if (!base.ue_addtive()) return false;

            ls_group = UserInfo.GetString("organ");
            // When the organization has a centerid and the user has no organ, the organization's
            // whole OrganList is used instead.
            if (OrganInfo.GetString("centerid") != string.Empty && ls_group == string.Empty)
                ls_group = OrganInfo.GetString("OrganList");
            // Wraps the list in commas and collapses doubled commas. For example, 'A01,A02'
            // becomes ',A01,A02,' and ',A01' becomes ',A01,'.
            if (ls_group != string.Empty) ls_group = ("," + ls_group + ",").Replace(",,", ",");

            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_group);
            // The new bill is valid from today through today plus seven days.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));

            return true;
        }

        /// <summary>
        /// Handles detail edits only when the header has a current row that holds an id; failing
        /// either check rejects the edit before anything is written.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string cmd = string.Empty;
            List<string> sa = new List<string>();

            string ls_provider = string.Empty;
            string ls_kd = string.Empty;
            double ld_value = 0;
            int li_row = 0;

            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }

            string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject; return;
            }

            switch (e.ColumnName)
            {
                // A new code fills the row's link to the header and its default fields; values
                // already set are kept.
                case "code":
                    li_row = e.RowNumber;

                    dw_2.SetItemString(li_row, "id", ls_id);

                    if (dw_2.DataWindowColumnExists("corpid")) dw_2.SetItemString(li_row, "corpid", SYS.corpid);
                    if (dw_2.DataWindowColumnExists("nd"))
                    {
                        // A missing or non-positive nd is set to the row number times 100, so row
                        // 3 gets 300.
                        ld_value = dw_2.IsItemNull(li_row, "nd") ? 0 : dw_2.GetItemDouble(li_row, "nd");
                        if (ld_value <= 0)
                        {
                            ld_value = li_row * 100;
                            dw_2.SetItemDouble(li_row, "nd", ld_value);
                        }
                    }
                    if (dw_2.DataWindowColumnExists("kd"))
                    {
                        ls_kd = dw_2.IsItemNull(li_row, "kd") ? string.Empty : dw_2.GetItemString(li_row, "kd");
                        // An empty kd gets a fresh GUID string in lower case.
                        if (ls_kd == string.Empty) dw_2.SetItemString(li_row, "kd", Guid.NewGuid().ToString().ToLower());
                    }
                    if (dw_2.DataWindowColumnExists("TICK"))
                    {
                        // TICK follows the same rule as nd: row 3 with no positive TICK gets 300.
                        ld_value = dw_2.IsItemNull(li_row, "TICK") ? 0 : dw_2.GetItemDouble(li_row, "TICK");
                        if (ld_value <= 0)
                        {
                            ld_value = li_row * 100;
                            dw_2.SetItemDouble(li_row, "TICK", ld_value);
                        }
                    }
                    break;

                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }

            // The refresh runs after both the code branch and the base handler, but not after the
            // two early rejections.
            ue_refresh();
        }
        /// <summary>
        /// Maps a clicked button name to a lookup type: 'type' becomes 'vip_type', 'moreitem'
        /// becomes 'organ', and any other name is returned unchanged.
        /// </summary>
        public override string GetButtonClickType(string as_name)
        {
            string ls_type = as_name;
            switch (ls_type)
            {
                case "type": ls_type = "vip_type"; break;
                case "moreitem": ls_type = "organ"; break;
            }
            return ls_type;
        }
	}
}
