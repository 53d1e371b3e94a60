#region GENERATE VARIABLE
//-------------------------------
//dcm_tot
//dd_date
//dd_date_end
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
//em_amount_tot
//em_coupon_tot
//em_deposit
//em_discount_tot
//em_gift_tot
//em_goodscount_tot
//em_orderamount
//em_original_tot
//em_original_tot1
//em_select_amount
//em_select_goodscount
//em_select_tot
//em_total_amount
//em_total_tot
//em_tot_agio
//ole_scan
//splitContainer1
//splitContainer2
//splitContainer3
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
using System.Drawing;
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
	/// Summary description for w_bill_vippre.
	/// </summary>
	internal class w_bill_vippre : Jalmevik.Forest.Tiger.w_bill_adjust
	{
		/// <summary>
		/// Holds the last discount type applied by ModifyChildStyle. It starts empty, so the first
		/// non-empty type is always applied.
		/// </summary>
		public string is_type = string.Empty;
		/// <summary>
		/// Sets the same two application settings as w_bill_thk: the AutoTre auto-review checkbox
		/// defaulting to NO, and a remark text field.
		/// </summary>
		public w_bill_vippre()
		{

			(appconfig[ClassName] as xdic)["ApplicationConfig"] = new List<xdic>{ 
					new xdic{{"code","AutoTre"},{"title","单据自动复核"},{"type","checkbox"},{"text","单据自动复核"},{"value","单据自动复核\tYES/单据自动复核\tNO"},{"default","NO"},{"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}},
					new xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""}}};

		}

		/// <summary>
		/// After the base layout is built, adds a horizontal panel with "batch search" and "batch
		/// set" buttons to splitContainer1.Panel2. BringToFront keeps the panel above controls
		/// already in that panel, and it is then placed at (10, 25).
		/// </summary>
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			Panel pPanel = CreateHButtonPanel("批量检索,批量设置", 3, 0);                                                               //批量重载按钮面板
			this.splitContainer1.Panel2.Controls.Add(pPanel);
			pPanel.BringToFront();
			pPanel.Location = new System.Drawing.Point(10, 25);
		}

        /// <summary>
        /// Bill type is the member rebate payment setting, stored in the adjust_fath and adjust_chi
        /// tables and queried through dw_basic_bill_query.
        /// </summary>
        public override void ue_initializtion()
        {
            string ls_title = string.Empty;
            string ls_detailtitle = string.Empty;

            this.is_bill_code = "bill_170";
            this.is_bill_type = "会员返利支付设置";
            // Title is the organ code from its third character on, followed by the first two
            // characters of the configured bill message. Substring throws if the organ code is
            // shorter than 2.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
            this.is_verify_proc = "up_vippre_verify";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";

            base.ue_initializtion();
            // Adds m_stop and m_postpone comma-wrapped, so the menu list stays comma-delimited.
            this.is_MenuItems += ",m_stop,m_postpone,";

            this.is_treasurer_proc = "up_vippre_treasurer";
            this.dw_1.DataWindowObject = "dw_bill_vippre_fath";
            this.dw_2.DataWindowObject = "dw_bill_vippre_chi";
            this.dw_3.DataWindowObject = "dw_bill_vippre_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_vippre_fath_tree";

            // dw_tree and dw_3 share dw_1's rows, so the tree, header and footer all show the same
            // bill data. This is done after all DataWindowObject assignments, because reassigning
            // a DataWindow's object drops its sharing.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);

            // Inserts an empty header row so that dw_1 has a row right after initialization.
            this.dw_1.InsertRow(0);
        }

        /// <summary>
        /// Fills moreitem with the user's organ. When that is empty and the organ belongs to a
        /// centre, it uses the organ list instead. The value is wrapped in commas and doubled
        /// commas are collapsed, so "A01," becomes ",A01,". An empty result is written as the empty
        /// string.
        /// </summary>
        public override bool ue_addtive()
        {
            string ls_organ = string.Empty;
            if (!base.ue_addtive())
                return false;

            ls_organ = UserInfo.GetString("organ");
            if (OrganInfo.GetString("centerid") != string.Empty && ls_organ == string.Empty)
                ls_organ = OrganInfo.GetString("OrganList");
            if (ls_organ != string.Empty)
                ls_organ = ("," + ls_organ +",").Replace(",,",",");
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_organ);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", System.DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", System.DateTime.Today.AddDays(7));
			return				true;
        }

        /// <summary>
        /// The base handler runs first, and its rejection ends processing.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);
            if (e.Action == ItemChangedAction.Reject)
                return;
			RowFocusChangedEventArgs e1;
			string ls_colname = string.Empty;
            switch (e.ColumnName)
            {
                case "provider":
					// A "provider" change is committed with AcceptText, then the tree row-focus
					// handler is replayed with the edited row number. Commit failure stops here.
					if (!dw_1.AcceptText())
						return;
					e1 = new RowFocusChangedEventArgs(e.RowNumber);
					dw_tree_RowFocusChanged(sender, e1);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Detail edits need a current header row with a bill id and a discount type in "provider";
        /// otherwise the edit is rejected with a message. When the type is "商品" (product), code
        /// entry goes through the base product lookup; any other type is checked against the code
        /// drop-down.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            DateTime ldtm_stdate = new DateTime(1900, 1, 1), ldtm_eddate = new DateTime(1900, 1, 1);
            string ls_comcode = string.Empty, ls_comcode1 = string.Empty, ls_provider = string.Empty;
            double ld_costprice = 0;
            string ls_NohasSpecComm = string.Empty, ls_barcode = string.Empty, ls_id = string.Empty;
            string ls_colname = string.Empty, ls_quick = string.Empty, ls_state = string.Empty;
            string ls_sql = string.Empty, ls_ref = string.Empty;
            int ll_pos = 0, ll_row = 0;
            string ls_guid = string.Empty;
            double ld_double = 0;
            if (this.dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            string ls_billid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_billid == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            string ls_selector = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            if (ls_selector == string.Empty)
            {
                MessageBox.Show("请先设置折扣类型！");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            switch (e.ColumnName)
            {
                case "code":
                    try
                    {
                        ls_ref = this.dw_2.Describe("code.dddw.name");
                    }
                    catch
                    {
                    }

                    if (ls_selector == "商品")
                    {
                        base.dw_2_ItemChanged(sender, e);
                        if (e.Action == ItemChangedAction.Reject)
                            return;
                        // A null start defaults to 1901 and a null end to 1900. A missing date
                        // therefore makes the end precede the start, and the special-cost lookup
                        // below is skipped.
                        ldtm_stdate = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                        ldtm_eddate = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                        e.Action = ItemChangedAction.Apply;
                        this.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        this.dw_2.SetItemString(e.RowNumber, "id", ls_billid);
                        // Pending values are committed before price_old is read, so the check uses
                        // what the base lookup just set.
                        this.dw_2.AcceptText();
                        ld_double = this.dw_2.IsItemNull(e.RowNumber, "price_old") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "price_old");
                        // A missing or non-positive sale price rejects the edit, since a discount
                        // cannot be based on it.
                        if (ld_double <= 0)
                        {
                            System.Windows.Forms.MessageBox.Show("该商品售价为0,无法进行折扣!");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        // New prices and cost are reset so that values left from a product
                        // previously in this row do not carry over.
                        this.dw_2.SetItemDouble(e.RowNumber, "price_new", 0);

                        ld_double = this.dw_2.IsItemNull(e.RowNumber, "memp_old") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "memp_old");
                        this.dw_2.SetItemNull(e.RowNumber, "memp_new");
                        this.dw_2.SetItemNull(e.RowNumber, "cost_new");

                        ls_comcode = this.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "code");
                        if (ldtm_eddate >= ldtm_stdate && ls_comcode != string.Empty)
                        {
                            // Picks the lowest positive special cost for this product at the
                            // current organ whose period has started or starts within five days
                            // and has not yet ended. Backslashes and single quotes in the product
                            // code are doubled before it is placed in the SQL literal.
                            ls_sql = string.Format(@"select provider ,spec_costprice from specicost_info 
							where startdate<=date_add(now(),interval 5 day) 
								and enddate>=date_format(now(),'%Y-%m-%d') 
								and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", ls_comcode.Replace("\\", "\\\\").Replace("'", "''"), SYS.organ_code);
						List<xdic> ljo = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        // The cost row is applied only when it names a provider. Then both the
                        // provider and the special cost price are written to the detail row.
                        if (ljo.Count > 0)
                        {
							ls_provider = ForestJson.GetItem(ljo[0], "provider");
							if (ls_provider != string.Empty)
                            {
								this.dw_2.SetItemString(e.RowNumber, "provider", ls_provider);
								ld_costprice = ForestJson.GetItemDouble(ljo[0], "spec_costprice");
								this.dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_costprice);
							}
						}
                    }
                    }
                    else
                    {
                        // For non-product types, missing or non-positive "nd" and "TICK" values
                        // become row number × 100 (row 3 gives 300), and an empty "kd" gets a new
                        // lowercase GUID. Each step runs only if that column exists.
                        ll_row = e.RowNumber;
                        if (dw_2.DataWindowColumnExists("nd"))
                        {
                            ld_double = dw_2.IsItemNull(ll_row, "nd") ? 0 : dw_2.GetItemDouble(ll_row, "nd");
                            if (ld_double <= 0)
                            {
                                ld_double = ll_row * 100;
                                dw_2.SetItemDouble(ll_row, "nd", ld_double);
                            }
                        }
                        if (dw_2.DataWindowColumnExists("kd"))
                        {
                            ls_guid = dw_2.IsItemNull(ll_row, "kd") ? string.Empty : dw_2.GetItemString(ll_row,"kd");
                            if (ls_guid == string.Empty)
                                dw_2.SetItemString(ll_row, "kd", Guid.NewGuid().ToString().ToLower());
                        }
                        if (dw_2.DataWindowColumnExists("TICK"))
                        {
                            ld_double = dw_2.IsItemNull(ll_row, "TICK") ? 0 : dw_2.GetItemDouble(ll_row, "TICK");
                            if (ld_double <= 0)
                            {
                                ld_double = ll_row * 100;
                                dw_2.SetItemDouble(ll_row, "TICK", ld_double);
                            }
                        }
                        // The entered code must match a row of the code drop-down. A missing child
                        // DataWindow returns without setting corpid, id or state and without
                        // refreshing.
                        DataWindowChild ldwc = this.dw_2.GetChild("code");
                        if (ldwc == null)
                            return;
                        ls_quick = "code='" + e.Data + "'";
                        ll_pos = ldwc.FindRow(ls_quick, 1, ldwc.RowCount);
                        if (ll_pos <= 0)
                        {
                            System.Windows.Forms.MessageBox.Show("无效的数据输入");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                    }
                    // Both branches end by stamping the row with the corporation, the bill id and
                    // the discount type held in "state".
                    this.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    this.dw_2.SetItemString(e.RowNumber, "id", ls_billid);
                    this.dw_2.SetItemString(e.RowNumber, "state", ls_selector);
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            // The refresh runs after every edit that reaches this point, but not after any of the
            // early returns above.
            ue_refresh();
        }

        /// <summary>
        /// After the base handles the tree focus change, the detail grid's code column is restyled
        /// for the current header's discount type.
        /// </summary>
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
			string ls_type = string.Empty;
			base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
			if (dw_1.il_CurrentRow > 0 && dw_1.RowCount > 0)
            {
				ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
				ModifyChildStyle(ls_type);
			}
		}
		/// <summary>
		/// 动态改变类别按钮的显示方式
		/// </summary>
		/// <param name="ls_type"></param>
		public void ModifyChildStyle(string ls_type)
        {
            string ls_dddw = string.Empty;
            string ls_sql = string.Empty;
            string ls_filename = string.Empty;
            DataWindowChild ldwc = null;
			string ls_bill_type = string.Empty;
			string ls_compute = string.Empty;
            // Restyling is skipped when the type is unchanged or empty. An empty type leaves
            // is_type as it was, so returning to the previous type is also skipped.
            if (ls_type == is_type)
                return;
            if (ls_type == string.Empty)
                return;
            is_type = ls_type;
            // Only the "类别" (category) type gets a drop-down on code, using d_dddw_comm_sort.
            // Every other type clears the drop-down.
            switch (ls_type)
            {
                case "类别":
                    ls_dddw = "d_dddw_comm_sort";
                    break;
                default:
                    break;
           }
            // Redraw stays off while the column is rebuilt and is turned back on after the header
            // text is set.
            this.dw_2.SetRedrawOff();
            if (ls_dddw != string.Empty)
            {
                this.dw_2.Modify("code.dddw.name='" + ls_dddw + "'");
                this.dw_2.Modify("code.dddw.displaycolumn=name");
                this.dw_2.Modify("code.dddw.datacolumn=code");
                this.dw_2.Modify("code.dddw.allowedit=yes");
                this.dw_2.Modify("code.dddw.AutoRetrieve=yes");
                ldwc = dw_2.GetChild("code");
                ldwc.Reset();
                // Drop-down rows are loaded from a cached text file under the application's temp
                // folder, named by corporation and drop-down. If the file is missing, the child
                // stays empty after Reset.
                ls_filename = Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid +  "_d_dddw_data\\" + ls_dddw + ".txt";
                if (System.IO.File.Exists(ls_filename))
                    ldwc.ImportFile(ls_filename, Sybase.DataWindow.FileSaveAsType.Text);
            }
            else
            {
                this.dw_2.Modify("code.dddw.name=''");
                this.dw_2.Modify("code.dddw.name=''");
            }


            // The header label of the agio column depends on the bill type: "赠送比例" (gift ratio)
            // for the gift setting, and "折扣率" (discount rate) for the payment setting or any other
            // type.
            ls_compute = "折扣率";
			ls_bill_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "bill_type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "bill_type");
			switch (ls_bill_type)
            {
                case "会员返利支付设置":
					ls_compute = "折扣率";
					break;
                case "会员返利赠送设置":
					ls_compute = "赠送比例";
					break;
				default:
                    break;
           }
			dw_2.Modify("agio_t.text='" + ls_compute + "'");
			this.dw_2.SetRedrawOn();
		}

		/// <summary>
		/// Maps button names to lookup types: both "vip_type" and "type" map to "vip_type", and
		/// "moreitem" maps to "organ". Any other name is returned unchanged.
		/// </summary>
		public override string GetButtonClickType(string as_name)
        {
            string ls_type = as_name;
            switch(ls_type)
            {
                case "vip_type":
                case "type":
                    ls_type = "vip_type";
                    break;
                case "moreitem":
                    ls_type = "organ";
                    break;
            }
            return ls_type;
        }

        /// <summary>
        /// Handles button clicks only when there is a valid current header row, a bill id, and the
        /// bill is not verified. The b_1 button, identified by a "b_1" string sender or the object
        /// under the mouse, edits "spfw" through a date chooser. Other buttons go to the base.
        /// </summary>
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
			xdic ljo = null;
            string ls_value = string.Empty, ls_type = string.Empty;
            System.Collections.IList ll_list = null;
            Object lo_Data = null;
			string ls_name = string.Empty;
            if (dw_1.RowCount <= 0)
                return;
            if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount)
                return;
			if (is_billid == string.Empty)
				return;
			if (ib_verify)
				return;
			ls_name = dw_1.ObjectUnderMouse.Gob.Name;

			if ((sender is string && (sender as string == "b_1")) || ls_name == "b_1")
            {
                ls_value =  dw_1.IsItemNull(dw_1.il_CurrentRow, "spfw") ?string.Empty :  dw_1.GetItemString(dw_1.il_CurrentRow, "spfw");
                w_basic_datechoose lw_window = new w_basic_datechoose();
                ljo = new xdic();
                ljo["Column"] = "code";
                ljo["data"] = ls_value;
                ljo["ChooseType"] = ls_value.StartsWith("日期") ? "日期" : "星期";
                // This assignment decides the chooser mode. It is "星期" (weekday) when the value
                // holds any weekday character and no "日期"; otherwise it is "日期" (date). The "日期"
                // test is needed because "日" is itself a weekday character. An empty value gives
                // "日期".
                ljo["ChooseType"] = ls_value.Any(c => "一二三四五六日".Contains(c)) && ls_value.IndexOf("日期") < 0 ? "星期" : "日期";
                lw_window.is_LibraryList = is_LibraryList;
                lw_window.zg = zg;
                lw_window.Tag = ljo;
                DialogResult ldlg_result = lw_window.ShowDialog();
                if (ldlg_result != DialogResult.OK)
                    return;
                // The chooser returns its result through Tag. A non-string Tag writes null into
                // spfw. Save is enabled only after a confirmed choice.
                lo_Data = lw_window.Tag;
                ls_value = lo_Data as string;
                dw_1.SetItemString(dw_1.il_CurrentRow, "spfw", ls_value);
                ue_setMenu("m_save", "enabled", "true");
            }
            else
            {
                base.dw_1_ButtonClicked(sender, e);
            }
        }

    }
}
