/*
 * Two bill windows built on w_bill_adjust, both storing a header row in adjust_fath and detail
 * rows in adjust_chi. The POS settings bill keeps a comma-separated register list in the header's
 * moreitem column. Its header type controls how the detail code column edits. Detail rows can be
 * reordered by dragging, after which their tick values are renumbered. Verification first checks
 * for bulk promotions still running in the affected departments. The rebate adjustment bill ties
 * the header provider to its contract and caches the provider's jyfs value. Both windows build SQL
 * text through the shared SqlText helper.
 */
namespace Jalmevik.Forest.Tiger {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using Sybase.DataWindow;
    using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
    using g;

    /// <summary>
    /// Bill window for register commodity settings. IsRowMoving links the two dw_2 mouse handlers,
    /// and is_type links the focus handlers to ModifyChildStyle.
    /// </summary>
    class w_bill_commodity_pos : w_bill_adjust {

	    /// <summary>
	    /// Set by dw_2_MouseMove when a drag moves a row, and cleared by dw_2_MouseUp after the
	    /// tick values are renumbered.
	    /// </summary>
	    public bool IsRowMoving = false;
	    /// <summary>
	    /// The last header type applied to the detail code column, so ModifyChildStyle can skip
	    /// rebuilding it when the type has not changed.
	    /// </summary>
	    public string is_type	= string.Empty;

        public w_bill_commodity_pos()
        {
            // These two handlers together implement drag-to-reorder on the detail rows.
            this.dw_2.MouseMove += new MouseEventHandler(this.dw_2_MouseMove);
            this.dw_2.MouseUp += new MouseEventHandler(this.dw_2_MouseUp);
            this.is_sql_where = @"    and 1=1        ";
        }

        /// <summary>
        /// Escapes a value for a quoted SQL literal by doubling backslashes and single quotes, so
        /// O'Neil becomes O''Neil; null is treated as an empty string.
        /// </summary>
        internal static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

	    /// <summary>
	    /// 设置界面布局
	    /// </summary>
	    public override void SetFormLayout() {
		    base.SetFormLayout();
		    // Adds a horizontal panel with two buttons on top of the detail area; the buttons'
		    // text is what RightMenuClicked reads.
		    Panel panel = this.CreateHButtonPanel("检索商品,批量设置", 3, 0);
		    this.splitContainer1.Panel2.Controls.Add(panel);
		    panel.BringToFront();
		    panel.Location = new Point(10, 25);
	    }

	    public override void ue_initializtion() {
		    is_bill_code			= "bill_172";

		    is_bill_type			= "收银机商品设置";
		    // The title is the organ code from its third character on, followed by the first two
		    // characters of the configured message. An organ code shorter than two characters
		    // makes Substring throw.
		    is_bill_title			= SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
		    is_verify_proc			= "up_commodity_pos_verify";
		    is_treasurer_proc		= "up_commodity_pos_treasurer";
		    is_cancel_proc			= "up_commodity_pos_rollback";

		    DSTable					= "adjust_fath";
		    FathTable				= "adjust_fath";
		    DetailTable				= "adjust_chi";

		    is_query_window			= "dw_basic_bill_query";

		    base.ue_initializtion();

		    dw_1.DataWindowObject	= "dw_bill_commodity_pos_fath";
		    dw_2.DataWindowObject	= "dw_bill_commodity_pos_chi";
		    dw_3.DataWindowObject	= "dw_bill_commodity_pos_fath_foot";
		    dw_tree.DataWindowObject= "dw_bill_commodity_pos_fath_tree";

		    // dw_tree and dw_3 share dw_1's rows, so the single row inserted next appears in all
		    // three controls.
		    dw_1.ShareData(dw_tree);
		    dw_1.ShareData(dw_3);
		    dw_1.InsertRow(0);
	    }

	    public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e) {
		    string ls_sql		= string.Empty;
		    string ls_provider	= string.Empty;
		    string ls_moreitem	= "aaaaa";
		    string ls_orgid		= string.Empty;
		    string ls_pos		= string.Empty;
		    xdic js				= new xdic();
            string RequestString = string.Empty;

		    if (dw_1.LibraryList	== string.Empty || dw_1.DataWindowObject == string.Empty)
			    return;
            // A null moreitem becomes empty, and the query then marks no register as chosen.
            ls_moreitem = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");

            // A register is pre-ticked when its posid appears in the comma list. For example, with
            // moreitem "01,03" the pattern ",01,03," matches "%,03,%", so register 03 gets
            // ifchoosed 1. Only non-disabled registers of type maxpos on servers under the current
            // branch are listed.
            RequestString = string.Format(@"select (case when ',{1},' like concat('%,',posid,',%') then 1 else 0 end) as ifchoosed,posid,posid as code,posid as name from poslist where serverid in (select code from sys_organ where branch_id='{0}') and type='maxpos' and ifnull(statu,'')<>'禁用'", SqlText(SYS.organ_code), SqlText(ls_moreitem));
            List<xdic> list = zg.GetSQLJSon(RequestString) as List<xdic>;

            js["dwobject"] = "dw_poslist";
            js["list"] = list;

            w_basic_choose win = new w_basic_choose();
            win.is_LibraryList = this.is_LibraryList;
            win.is_corpid = SYS.corpid;
            win.Tag = js;
		    DialogResult result = win.ShowDialog();
		    if (result != DialogResult.OK)
			    return;
            // On OK the chooser returns the new selection as a string in its Tag, and that string
            // replaces moreitem.
            ls_moreitem = win.Tag as string;
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_moreitem);
            this.ue_setMenu("m_save", "enabled", "true");
	    }

	    public override bool ue_verify() {
		    bool lb_return		= false;
		    bool lb_Return		= true;
		    string ls_sql		= string.Empty;
		    string ls_mem		= string.Empty;
		    string ls_return	= string.Empty;
		    string ls_orgid		= string.Empty;
		    string ls_depart	= string.Empty;
            
		    ls_mem				= dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
		    ls_orgid			= dw_1.IsItemNull(dw_1.il_CurrentRow, "organ_code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ_code");
		    // Wraps the organ and the chosen registers in commas: organ A1 with moreitem "01,03"
		    // gives ",A1,01,03,". This lets each department's organ be matched as a whole item
		    // with like.
		    ls_mem				= "," + ls_orgid + "," + ls_mem + ",";
		    ls_sql				= string.Format("select concat(',',code,',') from sys_depart where organ_code='{0}' and '{1}' like concat('%,',organ,',%') ", SqlText(ls_orgid), SqlText(ls_mem));
            // Each matching department code comes back wrapped in commas. Line breaks are removed,
            // so the result is one comma-delimited string for the next query's like test.
            ls_depart           = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", ""); //允许变特价的店铺

            // Counts this bill's detail codes that are in sh_tld and also have a pop_info
            // promotion ending today or later in one of those departments.
            ls_sql				= string.Format(@"select count(*) from adjust_chi where id='{0}' 
				and code in (select code from sh_tld)
				and code in (select code from pop_info where enddate>=date_format(now(),'%Y-%m-%d') and '{1}' like concat('%,',depart,',%') ) ", SqlText(is_billid), SqlText(ls_depart));
		    ls_return			= zg.GetSQLResult(ls_sql);
		    if (!ls_return.StartsWith("0")) {
			    // Answering Yes ends those bulk promotions once the approval has gone through, as
			    // w_bill_msadjust does; No leaves them running.
			    if (MessageBox.Show("变价单中存在散货特价,是否终止?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
				    lb_Return	= false;
		    }
		    // The question is asked before the base approval runs. The promotions are ended only
		    // if the base approval succeeds and the answer was Yes.
		    lb_return			= base.ue_verify();
		    if (!lb_return)
			    return false;
		    if (!ls_return.StartsWith("0") && lb_Return) {
			    EndBulkPromotions(ls_depart);
		    }

		    return lb_return;
	    }

	    /// <summary>
	    /// While the left button is held, moves the first selected row to the row under the
	    /// pointer. The move repeats on every mouse move, so the row follows the cursor.
	    /// </summary>
	    private void dw_2_MouseMove(object sender, MouseEventArgs e) {
		    int ll_row					= 0;
		    int ll_row2					= 0;
		    ObjectAtPointer lo_undermouse;
		    if (e.Button				== MouseButtons.Left) {
			    // Without a selected row there is nothing to drag, and IsRowMoving stays false.
			    ll_row					= dw_2.FindRow("isSelected()", 1, dw_2.RowCount);
			    if (ll_row				<= 0)
				    return;

                dw_2.Modify("DataWindow.pointer='HyperLink!'");
			    IsRowMoving				= true;
			    lo_undermouse					= dw_2.ObjectUnderMouse;
			    ll_row2					= lo_undermouse.RowNumber;
			    // Row number 0 means the pointer is not over a row. Over the header the target is
			    // the first row; over the foreground it is RowCount+1, which moves the row to the
			    // end.
			    if (ll_row2				== 0) {
				    if (lo_undermouse.Band.Type	== BandType.Header) {
					    ll_row2			= 1;
				    }
				    else if (lo_undermouse.Band.Type == BandType.Foreground) {
					    ll_row2			= dw_2.RowCount + 1;
				    }
			    }

                try
                {
                    dw_2.RowsMove(ll_row, ll_row, DataBuffer.Primary, dw_2, ll_row2, DataBuffer.Primary);
                }
                catch
                {
                }
		    }
	    }

	    /// <summary>
	    /// Ends a drag only if MouseMove actually started one, so ordinary clicks leave the tick
	    /// values alone.
	    /// </summary>
	    private void dw_2_MouseUp(object sender, MouseEventArgs e) {
		    if (e.Button				== MouseButtons.Left && IsRowMoving) {
                dw_2.Modify("DataWindow.pointer='Arrow!'");
			    IsRowMoving				= false;
			    // Renumbers tick in display order as 100, 200, 300 and so on, so the saved order
			    // matches the order on screen.
			    for (int i = 1; i <= dw_2.RowCount; i++) {
				    dw_2.SetItemDouble(i, "tick", (double)(i * 100));
			    }
		    }
	    }

	    /// <summary>
	    /// For the 功能 header type, loads every key_function entry not already on the bill into the
	    /// detail rows; other types use the base menu handling.
	    /// </summary>
	    public override void RightMenuClicked(object sender, EventArgs e) {
		    string ls_menu				= string.Empty;
		    string ls_type				= string.Empty;
		    string ls_sql				= string.Empty;
		    List<xdic> list;
		    if (sender is Button) {
			    ls_menu					= (sender as Button).Text;
		    }

		    ls_type						= dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
		    if (ls_type					!= "功能") {
			    base.RightMenuClicked(sender, e);
		    }
		    else {
			    // Verified bills and bills without an id cannot be changed this way.
			    if (ib_verify)
				    return;
			    if (is_billid			== string.Empty)
				    return;

			    // The query below checks adjust_chi in the database, so the bill is saved first
			    // and its current rows count as already present.
			    if (!this.ue_save())
				    return;

			    // Each imported row gets tick 100 and a fresh uuid as kd; codes already on the
			    // bill or in state -1 are left out.
			    ls_sql	= string.Format(@"select '{0}' as corpid,'{1}' as id,code,notes as name,100 as tick,uuid() as kd from key_function
				where key_function.state<>-1
					and not exists(select 1 from adjust_chi where adjust_chi.id='{1}' and adjust_chi.code=key_function.code)
					order by key_function.code;", SqlText(SYS.corpid), SqlText(is_billid));

                list = zg.GetSQLJSon(ls_sql) as List<xdic>;

			    dw_2.SetRedrawOff();
                dw_2.ImportJson(list);
			    dw_2.SetRedrawOn();
		    }
	    }

	    /// <summary>
	    /// When the header type is 供应商, a typed provider code or name is resolved to a provider
	    /// record; every other edit goes to the base handler.
	    /// </summary>
	    public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e) {
		    string ls_code			= string.Empty;
		    string ls_type			= string.Empty;
		    string s				= string.Empty;
		    string ls_provider		= string.Empty;
		    xdic js_data			= null;
		    if (ib_verify)
			    return;
		    if (is_billid			== string.Empty)
			    return;

		    ls_type					= dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
		    if (e.ColumnName		== "code" && ls_type == "供应商") {
			    ls_code				= e.Data;
			    // Fewer than four characters triggers no lookup.
			    if (ls_code.Length	< 4)
				    return;
                // Matches the exact code or any provider whose name contains the text, so a short
                // text can match many providers.
                s = string.Format(@"select * from provider where code='{0}' or name like '%{0}%'", SqlText(ls_code));
                List<xdic> list = zg.GetSQLJSon(s) as List<xdic>;
        
			    // With exactly one match it is filled in directly; only a multi-match goes
			    // through the chooser.
			    if (list.Count		> 1) {
				    w_provider_choose win = new w_provider_choose();
				    win.is_LibraryList	= this.is_LibraryList;
				    win.dwobject		= "dw_datum_provider_list";
				    win.zg				= this.zg;
				    win.is_corpid		= SYS.corpid;
				    win.Tag				= list;
				    DialogResult result	= win.ShowDialog();
				    if (result != DialogResult.OK) {
					    e.Action		= ItemChangedAction.Reject;
				    } else {
					    ls_provider		= win.Tag as string;
                        js_data = list.FirstOrDefault(row => row.GetString("code") == ls_provider);
					    if (js_data == null)
						    e.Action	= ItemChangedAction.Reject;
				    }
			    } else if (list.Count == 1) {
				    js_data			= list[0];
			    }
			    // If no provider matches, js_data stays null and no fields are set here.
			    if (js_data != null) {
				    // The typed text itself is rejected, but focus may move on. The row is then
				    // filled from the chosen record, including its code.
				    e.Action		= ItemChangedAction.RejectAndAllowFocusChange;
				    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
				    dw_2.SetItemString(e.RowNumber, "id", is_billid);
				    dw_2.SetItemString(e.RowNumber, "code", js_data.GetString("code"));
				    dw_2.SetItemString(e.RowNumber, "name", js_data.GetString("name"));
				    dw_2.SetItemString(e.RowNumber, "kd", base_function.GenerateGUID());
				    // Tick follows the row position, so row 3 gets 300.
				    dw_2.SetItemDecimal(e.RowNumber, "tick", e.RowNumber * 100);
			    }
		    } else {
			    base.dw_2_ItemChanged(sender, e);
		    }
	    }

	    public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e) {
		    RowFocusChangedEventArgs newrowfocuschanged;
		    String s;

            // The base handler runs first, and a rejection there stops the type handling.
            base.dw_1_ItemChanged(sender, e);
		    if (e.Action == ItemChangedAction.Reject)
			    return;
		    switch (e.ColumnName) {
		    case "type":
			    // ItemChanged fires before the new value is in the buffer, so AcceptText commits
			    // it before the row-focus handler reads the type back.
			    if (!dw_1.AcceptText())
				    return;
			    newrowfocuschanged			= new RowFocusChangedEventArgs(e.RowNumber);
			    dw_tree_RowFocusChanged(sender, newrowfocuschanged);
			    break;
		    }
	    }

        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string ls_type          = string.Empty;
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);

            // Restyles the detail code column only when dw_1 has a current row to read the type
            // from.
            if (dw_1.il_CurrentRow > 0 && dw_1.RowCount > 0) {
			    ls_type				= dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
			    this.ModifyChildStyle(ls_type);
		    }
	    }

	    // ls_type基于控制部分页签的表达式
	    public void ModifyChildStyle(string ls_type) {
		    string ls_dddw_obj	= string.Empty;
		    string file			= string.Empty;
		    string s			= string.Empty;
		    DataWindowChild dwc	= null;
		    // An unchanged or empty type leaves the column and is_type as they are.
		    if (ls_type			== is_type)
			    return;
		    if (ls_type			== string.Empty)
			    return;
		    is_type				= ls_type;

		    // Both 会员价折扣 and 商场折扣 use the organ dropdown. Any type not listed here, such as 功能,
		    // gets no dropdown name and falls to the plain-edit branch.
		    switch (ls_type) {
		    case "供应商":
			    ls_dddw_obj		= "d_dddw_provider";
			    break;
		    case "类别折扣":
			    ls_dddw_obj		= "d_dddw_comm_sort";
			    break;
		    case "部门折扣":
			    ls_dddw_obj		= "d_dddw_depart";
			    break;
		    case "会员价折扣":
		    case "商场折扣":
			    ls_dddw_obj		= "d_dddw_sys_organ";
			    break;
		    }

		    dw_2.SetRedrawOff();
		    // Turns code into an editable dropdown that shows name and stores code.
		    if (ls_dddw_obj		!= string.Empty) {
			    dw_2.Modify(string.Format(@"code.dddw.name='{0}'", ls_dddw_obj));
			    dw_2.Modify("code.dddw.displaycolumn=name");
			    dw_2.Modify("code.dddw.datacolumn=code");
			    dw_2.Modify("code.dddw.allowedit=yes");
			    dw_2.Modify("code.dddw.AutoRetrieve=yes");
			    dw_2.Modify("code.width='896'");

			    dwc				= dw_2.GetChild("code");
			    dwc.Reset();
			    // The dropdown rows are loaded from a per-corporation text file under the
			    // application's temp folder. If the file is missing, the dropdown stays empty
			    // after the reset.
			    file			= Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + ls_dddw_obj + ".txt";
			    if (File.Exists(file)) {
				    dwc.ImportFile(file, FileSaveAsType.Text);
			    }
		    } else {
			    // Turns code back into a plain edit with no length limit. Split on spaces, with
			    // empty items skipped.
			    string[] lsa	= @"edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');
			    foreach (string item in lsa) {
				    if (item	== string.Empty) {
					    continue;
				    }
				    dw_2.Modify("code." + item);
			    }

			    dw_2.Modify("code.width='380'");
		    }
		    dw_2.SetRedrawOn();
	    }
    }

    /// <summary>
    /// Bill window for commodity rebate adjustments. The header provider drives the contract choice
    /// and the provider's jyfs value.
    /// </summary>
    class w_bill_commodity_rate : w_bill_adjust {

        public string is_jyfs = string.Empty;

	    public w_bill_commodity_rate() {

	    }

	    public override void SetFormLayout() {
		    base.SetFormLayout();
            if (CenterID == string.Empty)
            {
                Panel panel = this.CreateHButtonPanel("引入商品", 5, 0);
                this.splitContainer1.Panel2.Controls.Add(panel);
                panel.BringToFront();
                panel.Location = new System.Drawing.Point(20, 20);
            }
	    }

	    public override void ue_initializtion() {
		    is_bill_code			= "bill_273";

		    is_bill_type			= "商品返利调整单";
		    is_bill_title			= SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
		    is_verify_proc			= "up_commodity_rate_verify";
		    DSTable					= "adjust_fath";
		    FathTable				= "adjust_fath";
		    DetailTable				= "adjust_chi";

		    is_query_window			= "dw_basic_bill_query";

		    base.ue_initializtion();

		    // Appended after the base initialisation so these stop and postpone items are added to
		    // whatever list the base sets up.
		    is_MenuItems			+= ",m_stop,m_postpone,";

		    dw_1.DataWindowObject	= "dw_bill_commodity_rate_fath";
		    dw_2.DataWindowObject	= "dw_bill_commodity_rate_chi";
		    dw_3.DataWindowObject	= "dw_bill_commodity_rate_fath_foot";
		    dw_tree.DataWindowObject= "dw_bill_commodity_rate_fath_tree";

            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
		    dw_1.InsertRow(0);

		    dw_2.is_LastColumn		= "remark";
            // With a CenterID, the window loses its editing and approval menu items.
            if (this.CenterID != string.Empty)
                this.RemoveMenuItems += ",m_new,m_save,m_delete,m_verify,m_cancel,m_stop";
	    }
	
	    /// <summary>
	    /// A provider change is handled entirely here, without the base handler; every other column
	    /// goes to the base.
	    /// </summary>
	    public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e) {
		    int ll_row		= 0;
		    List<string> lsa = new List<string>();
		    DataWindowChild dw2;
		    string ls_null = string.Empty;
		    switch (e.ColumnName) {
		    case "provider":
			    dw2			= dw_1.GetChild(e.ColumnName);
			    // The provider must exist in the provider dropdown; otherwise the edit is rejected
			    // with a message.
			    ll_row		= dw2.FindRow("code='" + e.Data + "'", 1, dw2.RowCount);
			    if (ll_row	<= 0) {
				    MessageBox.Show("无效的供应商编号！");
				    e.Action= ItemChangedAction.Reject;
				    break;
			    }
			    dw2			= dw_1.GetChild("contractid");
			    // Narrows the contract dropdown to this provider's contracts.
			    dw2.SetFilter("provider='" + e.Data + "'");
			    dw2.Filter();
			    // Takes the last contract in the filtered list; with none, contractid is set to an
			    // empty string.
			    if (dw2.RowCount > 0)
				    ls_null	= dw2.GetItemString(dw2.RowCount, "id");
			    dw_1.SetItemString(e.RowNumber, "contractid", ls_null);
			    break;
		    default:
			    base.dw_1_ItemChanged(sender, e);
			    break;
		    }
	    }

        /// <summary>
        /// Any js passed in is ignored. The request is built fresh by the base, with provider
        /// control on and department control off.
        /// </summary>
        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            js = base.NewRequestJson(as_type, null);
            js["provider_ctrl"] = "YES";
            js["depart_ctrl"] = "NO";
            return js;
        }

	    /// <summary>
	    /// Caches the current header provider's jyfs in is_jyfs; with no provider, or at row 0
	    /// after the base handler, nothing is looked up.
	    /// </summary>
	    public override void dw_1_RowFocusChanged(object sender, RowFocusChangedEventArgs e) {
		    string ls_provider	= string.Empty;
		    string ls_jyfs		= string.Empty;
		    string ls_modify	= string.Empty;
		    string ls_mofiy2	= string.Empty;
		    base.dw_1_RowFocusChanged(sender, e);
		    if (e.RowNumber		== 0)
			    return;
		    if (dw_1.RowCount > 0) {
			    ls_provider		= dw_1.IsItemNull(e.RowNumber, "provider") ? string.Empty : dw_1.GetItemString(e.RowNumber, "provider");
		    }
		    if (ls_provider		!= string.Empty) {
			    // Line breaks are stripped so the single-value result compares as a plain string.
			    ls_jyfs			= zg.GetSQLResult(string.Format(@"select jyfs from provider where code='{0}'", w_bill_commodity_pos.SqlText(ls_provider))).Replace("\r\n", "").Replace("\n", "");
		    }

		    ls_modify			= dw_2.Describe("costprice_t.text");
		    dw_2.SetRedrawOff();
		    is_jyfs				= ls_jyfs;
		    dw_2.SetRedrawOn();
	    }


        public override bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, n_dwobject dw_source, int ai_current_row, bool ab_refresh = true, string as_dropcolumn = "")
        {
            bool lb_return = false;
            lb_return = base.SetDataWindowCommodityInfo(dw_target, ai_row, dw_source, ai_current_row, ab_refresh);
            if (!lb_return)
                return false;

            // After the base copies the commodity data, cost_new is cleared so each row starts
            // with no new cost.
            dw_target.SetItemNull(ai_row, "cost_new");

            return true;
        }

    }

}
