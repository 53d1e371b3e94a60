/*
 * Sets up an entry form for a promotion bill that reuses the sale-fq bill machinery but points it
 * at its own procedures, tables and DataWindow objects. ue_initializtion wires the header (dw_1)
 * to share its rows with the tree and footer, and ue_addtive fills defaults into each new header
 * row. Choosing a value in the header's or tree's "depart" field runs ModifyChildStyle, which
 * records the choice in is_type and rebuilds the detail "code" column as either a dropdown or a
 * plain edit. dw_2_ItemChanged then reads is_type to decide whether to fill the detail row itself
 * or hand off to the base handler.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Text;
	using System.Windows.Forms;
	using g;
	using Jalmevik;
	using Sybase.DataWindow;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

	/// <summary>
	/// Bill window for bill_168, whose header, detail and tree layouts come from the
	/// dw_bill_sortms_* DataWindow objects.
	/// </summary>
	internal class w_bill_sortms : w_bill_salefq {
		
		/// <summary>
		/// Last non-empty "depart" value applied by ModifyChildStyle, starting empty;
		/// dw_2_ItemChanged compares it with "类别" to pick its handling of "code".
		/// </summary>
		public String is_type = string.Empty;

		public w_bill_sortms() : base() {
            // Builds two settings, an AutoTre checkbox defaulting to NO and a free-text remark,
            // and stores them under this class's appconfig entry as "ApplicationConfig".
            List<xdic> config = new List<xdic>();
            config.Add(new xdic(new object[] { "code", "AutoTre", "title", "单据自动复核", "type", "checkbox", "text", "单据自动复核", "value", "单据自动复核\tYES/单据自动复核\tNO", "default", "NO", "tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!" }));
            config.Add(new xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }));
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = config;
            this.is_bill_code = "bill_168";
            this.is_bill_type = "商品满省促销设置";
		}

        public override void ue_initializtion() {
            // The title is the organ code from its third character on, plus the first two
            // characters of the bill's configured message. A shorter organ code or message
            // contributes only what it has.
            this.is_bill_title = (SYS.organ_code.Length >= 2 ? SYS.organ_code.Substring(2) : string.Empty) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
			this.is_verify_proc = "up_sortfq_verify";
			this.is_treasurer_proc = "up_sortfq_treasurer";
			this.DSTable = "salefq_fath";
			this.FathTable = "salefq_fath";
			this.DetailTable = "salefq_chi";
			this.is_query_window = "dw_basic_bill_query";
			// All table and procedure names above are assigned before the base call runs; the
			// DataWindow objects below are assigned after it.
			base.ue_initializtion();
            // Appended after the base call so the stop and postpone items are added to whatever
            // menu list the base has set up.
            this.is_MenuItems += ",m_stop,m_postpone,";
            dw_1.DataWindowObject = "dw_bill_sortms_fath";
            dw_2.DataWindowObject = "dw_bill_sortms_chi";
            dw_3.DataWindowObject = "dw_bill_sortms_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_sortms_fath_tree";
            // dw_tree and dw_3 share dw_1's rows, so one header row shows in all three, and
            // InsertRow(0) appends an empty row to edit.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
        }
        public override bool ue_addtive() {
            string ls_organlist = string.Empty;
            if (!base.ue_addtive()) return false;
            // The user's own organ list wins; the organ's OrganList is used only when the user has
            // none and the organ has a centerid.
            ls_organlist = UserInfo.GetString("organ");
            if( OrganInfo.GetString("centerid") != string.Empty 
              && ls_organlist == string.Empty) ls_organlist = OrganInfo.GetString("OrganList");
            // Wraps the list in commas and collapses doubled ones, e.g. "A,B," becomes ",A,B,,"
            // and then ",A,B,".
            if( ls_organlist != string.Empty ) ls_organlist = ("," + ls_organlist + ",").Replace(",,",",");
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_organlist);
            // A new bill runs from today to seven days later by default.
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate",DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e) {
            String ls_type = string.Empty;
            Double ll_num = 0;
            String value = string.Empty;
            String ls_data = string.Empty;
            String ls_code = string.Empty;
            switch (e.ColumnName) {
                case "code":
                    // A blank code is ignored with no further handling.
                    if( e.Data.Trim() == string.Empty) return;
                    // Only under the "类别" type does this window fill the row itself; every other
                    // type goes to the base handler.
                    if(this.is_type == "类别") {
                        // Stamps the row with the current bill id and the system corpid.
                        dw_2.SetItemString(e.RowNumber,"id",is_billid);
                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        if ( dw_2.DataWindowColumnExists("nd")) {
                            ll_num = dw_2.IsItemNull( e.RowNumber, "nd") ? 0 : dw_2.GetItemDouble( e.RowNumber, "nd");
                            // A missing or non-positive nd becomes the row number times 100, e.g.
                            // row 3 gets 300; an existing positive value is kept.
                            if ( ll_num <= 0) {
                                ll_num = e.RowNumber * 100;
                                dw_2.SetItemDouble(e.RowNumber , "nd",ll_num);
                            }
                        }
                        if (dw_2.DataWindowColumnExists("kd")) {
                            ls_data = dw_2.IsItemNull( e.RowNumber, "kd") ? string.Empty : dw_2.GetItemString( e.RowNumber, "kd");
                            // An empty kd gets a new lowercase GUID string, so each row keeps the
                            // first key it was given.
                            if ( ls_data == string.Empty) dw_2.SetItemString(e.RowNumber, "kd", System.Guid.NewGuid().ToString().ToLower());
                        }
                        if ( dw_2.DataWindowColumnExists("TICK")) {
                            // TICK follows the same row-number-times-100 rule as nd.
                            ll_num = dw_2.IsItemNull( e.RowNumber, "TICK") ? 0 : dw_2.GetItemDouble( e.RowNumber, "TICK");
                            if ( ll_num <= 0) {
                                ll_num = e.RowNumber * 100;
                                dw_2.SetItemDouble(e.RowNumber , "TICK",ll_num);
                            }
                        }
                    } else {
                        base.dw_2_ItemChanged(sender,e);
                    }
                    break;
                default:
                    base.dw_2_ItemChanged(sender,e);
                    break;
            }
        }
        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e) {
            ObjectAtPointer op;
            op = dw_1.ObjectUnderMouse;
            string ls_button = op.Gob.Name;
            string ls_childdata = string.Empty;
            xdic xd = null;
            int ldc_row = 0;
            switch (ls_button) {
                case "b_1":
                    // Filters the billid dropdown to rows of type '满省' and takes their data as
                    // text to feed the rule chooser.
                    DataWindowChild dwChild = dw_1.GetChild("billid");
                    dwChild.SetFilter("(type='满省')");
                    dwChild.Filter();
                    ls_childdata = dwChild.Describe("DataWindow.Data");
                    // The chooser opens only when the header has a valid current row and the bill
                    // has an id.
                    if (dw_1.RowCount <= 0) return;
                    if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount) return;
                    if( this.is_billid == string.Empty) return;
                    // The row is captured before the modal dialog so the chosen values go back to
                    // that same row.
                    ldc_row = dw_1.il_CurrentRow;
                    w_data_choose w = new w_data_choose();
                    w.is_LibraryList = this.is_LibraryList;
                    w.as_dwobject = "d_dddw_salefq_rule";
                    w.as_dwdata = ls_childdata;
                    w.as_retType = "json";
                    DialogResult retdw = w.ShowDialog();
                    // A cancelled dialog or a Tag that is not an xdic leaves the header untouched.
                    if (retdw != DialogResult.OK) return;
                    if (w.Tag == null) return;
                    if (!(w.Tag is xdic)) return;
                    xd = w.Tag as xdic;
                    // Copies the chosen rule's id, date range, name, type, amounts, ttype,
                    // vip_type, payment and max_amou into the header row.
                    dw_1.SetItemString(ldc_row,"billid", xd.GetItem("id"));
                    dw_1.SetItemDateTime(ldc_row,"startdate",xd.GetDateTime("startdate"));
                    dw_1.SetItemDateTime(ldc_row,"enddate",xd.GetDateTime("enddate"));
                    dw_1.SetItemString(ldc_row,"name",xd.GetItem("name"));
                    dw_1.SetItemString(ldc_row,"type",xd.GetItem("type"));
                    dw_1.SetItemDouble(ldc_row,"amount",xd.GetItemDouble("amount"));
                    dw_1.SetItemDouble(ldc_row,"money_pre",xd.GetItemDouble("money_pre"));
                    dw_1.SetItemString(ldc_row,"ttype",xd.GetItem("ttype"));
                    dw_1.SetItemString(ldc_row,"vip_type",xd.GetItem("vip_type"));
                    dw_1.SetItemString(ldc_row,"payment",xd.GetItem("payment"));
                    dw_1.SetItemDouble(ldc_row, "max_amou", xd.GetDouble("max_amou"));
                    // Enables saving once the header has been filled from a rule.
                    this.ue_setMenu("m_save", "enabled", "true");
                    break;
                default:
                    base.dw_1_ButtonClicked(sender, e);
                    break;
            }
        }
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e) {
            string ls_type = string.Empty;
            // dw_tree shares dw_1's data, so the tree's row number is used directly to read that
            // header row's "depart".
            base.dw_tree_RowFocusChanged(sender,e);
            if( e.RowNumber > 0 && dw_1.RowCount > 0) {
                ls_type = dw_1.IsItemNull(e.RowNumber,"depart") ? string.Empty : dw_1.GetItemString(e.RowNumber,"depart");
                ModifyChildStyle(ls_type);
            }
        }
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e) {
            string ls_type = string.Empty;
            switch (e.ColumnName) {
                case "depart":
                    // The newly entered depart value, not the stored one, drives the detail
                    // layout.
                    ls_type = e.Data;
                    ModifyChildStyle(ls_type);
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }
        public void ModifyChildStyle(String ls_type) {
            String ls_dddwname = String.Empty;
            string child_name = "code";
            String ls_retrieve = string.Empty;
            String ls_displaycolumn = string.Empty;
            String ls_datacolumn = string.Empty;
            // Repeating the current type does nothing, and an empty type is ignored so is_type
            // keeps its last value.
            if( ls_type == is_type) return;
            if( ls_type == string.Empty) return;
            // is_type is updated before the layout change so dw_2_ItemChanged follows the new type
            // at once.
            is_type = ls_type;
            // Only "类别" maps to a dropdown; any other non-empty type falls through with no
            // dropdown name and gets the plain-edit branch.
            switch (ls_type) {
                case "类别":
                    ls_dddwname = "d_dddw_comm_sort";
                    break;
            }
            // Redraw stays off while the column is changed and comes back on at the end for both
            // branches.
            dw_2.SetRedrawOff();
            if (ls_dddwname != string.Empty) {
                // Points the detail "code" column at the d_dddw_comm_sort dropdown, showing name
                // and storing code, with auto-retrieve and typing allowed.
                dw_2.Modify(string.Format("{0}.dddw.name='{1}'",child_name,ls_dddwname));
                dw_2.Modify(string.Format("{0}.dddw.displaycolumn=name", child_name));
                dw_2.Modify(string.Format("{0}.dddw.datacolumn=code", child_name));
                dw_2.Modify(string.Format("{0}.dddw.AutoRetrieve=yes", child_name));
                dw_2.Modify(string.Format("{0}.dddw.allowedit=yes", child_name));
                dw_2.config = null;
                DataWindowChildLoadInfo(null,dw_2,child_name, "server", "no", "yes");
            } else {
                // Without a dropdown, "code" becomes a plain edit with no length limit, any case,
                // no focus rectangle and auto-select.
                string[] sArray = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');
                foreach (string s in sArray) {
                    if (s == string.Empty) {
                        continue;
                    }
                    dw_2.Modify(string.Format("{0}.{1}", child_name, s));
                    dw_2.Modify(string.Format("{0}.{1}", child_name, s));
                }
            }
            // dw_2's config is cleared again after either branch.
            dw_2.config = null;
            dw_2.SetRedrawOn();

        }

	}
}
