/*
 * Drives a commodity-based price-adjustment bill screen on w_bill_adjust. The header, footer and
 * tree share one set of rows, and dw_2 holds the item lines. ue_initializtion sets the bill code,
 * procedures, tables and layouts, then appends a blank header row. Editing the header's provider
 * column opens a commodity picker and writes the chosen item's code and display name into the row.
 * Edits to dw_2 are accepted only once the header has an id, and they stamp key columns onto each
 * line.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	
	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
	using g;

	/// <summary>
	/// 票据类单据
	/// </summary>
	internal class w_bill_djcomm : w_bill_adjust
	{
		/// <summary>
		/// Registers an AutoTre checkbox (default NO) and a remark field as this class's
		/// ApplicationConfig. The `as` cast yields null, and the assignment throws, if the
		/// appconfig entry is not an xdic.
		/// </summary>
		public w_bill_djcomm() : base()
        {
			List<g.xdic>
				xs_application_config
					= new List<g.xdic>()
						.Add("code","AutoTre","title","单据自动复核","type","checkbox","text","单据自动复核","value","单据自动复核\tYES/单据自动复核\tNO","default","NO"
							,"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"
							)
						.Add("code","remark","title","备注","type","text","value","","default","")
						;
			(appconfig[this.ClassName] as g.xdic)["ApplicationConfig"]=xs_application_config;
        }
        /// <summary>
        ///作用 初始化
        /// </summary>
        public override void ue_initializtion()
        {
            string ls_swap = string.Empty;
            is_bill_code = "bill_191";
            is_bill_type = "商品叠加特价促销(商品)";
            // Title is the organ code from its third character on, followed by the first two
            // characters of the bill's configured message; Substring throws if the organ code is
            // under 2 characters.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_djcomm_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            // The base runs with the bill and table fields already set. The menu list is then
            // appended to, and the treasurer procedure replaces the base's value.
            base.ue_initializtion();
            //修改系统 MenuItems 的参数
            is_MenuItems += ",m_stop,m_postpone,";
            //设置审核过程名
            is_treasurer_proc = "up_djcomm_treasurer";
            
            dw_1.DataWindowObject = "dw_bill_djcomm_fath";
            dw_2.DataWindowObject = "dw_bill_djcomm_chi";
            dw_3.DataWindowObject = "dw_bill_djcomm_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_djcomm_fath_tree";

            // dw_tree and dw_3 share dw_1's rows, so the blank row appended by InsertRow(0) shows
            // in all three.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
        }

        /// <summary>
        /// 增加函数
        /// </summary>
        /// <returns>bool</returns>
        public override bool ue_addtive()
        {
            string ls_orglist = string.Empty;
            // Fills the organ list only after the base has created the header row.
            if (!base.ue_addtive()) return false;
            ls_orglist = UserInfo.GetString("organ");
            if (OrganInfo.GetString("centerid") != string.Empty && ls_orglist == string.Empty) ls_orglist = OrganInfo.GetString("OrganList");
            // Adds commas around the list and collapses doubled commas, so "A01,B02" becomes
            // ",A01,B02,".
            if (ls_orglist != string.Empty) ls_orglist = ("," + ls_orglist + ",").Replace(",,", ",");
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_orglist);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            // New bills default to running from today for seven days.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            xdic
                lxd_osi      = null
                ;
            object
                lo_swap      = null
                ;
            List<xdic>
                lxs_comms = null
                ;
            string
                ls_supid = string.Empty
                , ls_supname = string.Empty
                , ls_swap = string.Empty
                ;
            switch (e.ColumnName)
            {
                case "provider":
                    // The typed text is passed to the commodity picker. Its result is either an
                    // xdic whose code is "cancel" or a list of chosen items.
                    lo_swap = this.GetCommodityList(e.Data, lxd_osi, true);
                    if (lo_swap is xdic && (lo_swap as xdic).GetString("code") == "cancel")
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    if (lo_swap is List<xdic>) { lxs_comms = lo_swap as List<xdic>; }
                    // A missing or empty list rejects the edit, and only the first item is used.
                    if ((lxd_osi = lxs_comms != null ? lxs_comms.FirstOrDefault() : null) == null)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // The display name is the item name with its spec in brackets, so "Milk" with
                    // spec "1L" gives "Milk[1L]". With no spec the name is used alone.
                    ls_supname = lxd_osi.GetString("name") + (lxd_osi.GetString("spec") == string.Empty ? "" : ("[" + lxd_osi.GetString("spec") + "]"));
                    dw_1.SetItemString(e.RowNumber, "billid", ls_supname);
                    ls_supid = lxd_osi.GetString("code");
                    dw_1.SetItemString(e.RowNumber, "provider", ls_supid);

                    // The provider case returns here without calling the base handler.
                    e.Action = ItemChangedAction.SetText;
                    return;
            }
            base.dw_1_ItemChanged(sender, e);
        }

        /// <summary>
        /// 详细
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">E</param>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string 
                ls_code = string.Empty
                , 
                ls_info = string.Empty;
            List<string>
                ls_names = new List<string>();
                ;
            string ls_access, ls_kd;
            double ld_serial;
            int ll_row;
            // Item lines are refused until a header row is current and has an id. Without an id, a
            // message is shown first.
            if (dw_1.il_CurrentRow < 1) { e.Action = ItemChangedAction.Reject; return; }
            string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!"); e.Action = ItemChangedAction.Reject; return;
            }
            switch (e.ColumnName)
            {
                case "amount":
                case "price_new":
                case "remark":
                case "agio":
                case "code":
                    ls_code = !dw_2.IsItemNull(e.RowNumber, "code") ? dw_2.GetItemString(e.RowNumber, "code") : string.Empty;
                    if (ls_code == string.Empty)
                    {
                        // A blank code becomes the column maximum plus one in three digits, for
                        // example none gives "001" and "012" gives "013". A non-numeric maximum
                        // makes int.Parse throw.
                        ls_code = dw_2.GetColumnMaxvalue("code");
                        if (ls_code == string.Empty) { ls_code = "001"; }
                        else { ls_code = (int.Parse(ls_code) + 1).ToString("000"); }
                        dw_2.SetItemString(e.RowNumber, "code", ls_code);
                    }
                    ll_row = e.RowNumber;
                    dw_2.SetItemString(ll_row, "id", ls_id);
                    if (dw_2.DataWindowColumnExists("corpid")) dw_2.SetItemString(ll_row, "corpid", SYS.corpid);
                    if (dw_2.DataWindowColumnExists("nd"))
                    {
                        ld_serial = dw_2.IsItemNull(ll_row, "nd") ? 0 : dw_2.GetItemDouble(ll_row, "nd");
                        // A missing or non-positive nd becomes row × 100, so row 2 gets 200, and
                        // existing values are kept. kd and TICK below follow the same
                        // fill-only-when-empty rule.
                        if (ld_serial <= 0) { ld_serial = ll_row * 100; dw_2.SetItemDouble(ll_row, "nd", ld_serial); }
                    }
                    if (dw_2.DataWindowColumnExists("kd"))
                    {
                        ls_access = dw_2.IsItemNull(ll_row, "kd") ? string.Empty : dw_2.GetItemString(ll_row, "kd");
                        if (ls_access == string.Empty) dw_2.SetItemString(ll_row, "kd", Guid.NewGuid().ToString().ToLower());
                    }
                    if (dw_2.DataWindowColumnExists("TICK"))
                    {
                        ld_serial = dw_2.IsItemNull(ll_row, "TICK") ? 0 : dw_2.GetItemDouble(ll_row, "TICK");
                        if (ld_serial <= 0) { ld_serial = ll_row * 100; dw_2.SetItemDouble(ll_row, "TICK", ld_serial); }
                    }
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            // Refresh runs after the stamping path and after the base path, but not after a
            // rejection.
            ue_refresh();
        }
	}
}
