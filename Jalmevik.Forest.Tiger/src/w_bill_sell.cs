/*
 * Drives a sales receipt adjustment bill window built on w_bill_adjust. It names the bill, its
 * sell_fath and sell_chi tables and the DataWindow objects for header (dw_1), detail (dw_2),
 * footer (dw_3) and tree, then reacts to edits through the overridden ItemChanged and
 * ItemFocusChanged handlers. Header edits keep the client, import, export and organ columns
 * consistent by refiltering dropdown children, and the export department must be set before any
 * detail line can be edited. Detail edits price each line from commodity and client_comm rows by
 * the PriceMode setting held in batch_price_fs, decode 13- and 18-digit weighing barcodes, and
 * keep amount, pack_amou, batch_price, sjprice and sum_sell in step. Menu and button commands
 * import a POS receipt as a return, flip line signs, maintain runninginfo sales units and print a
 * template receipt, while further overrides adjust query conditions, save, data checks and report
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using g;
using Jalmevik.Forest;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using Sybase.DataWindow;
using System.Speech.Synthesis;
using Jalmevik.Forest.Maxpos;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Each override below either handles its own columns, commands or checks, or passes the
	/// remaining cases to the w_bill_adjust implementation, so base behaviour stays in force for
	/// anything not listed in a switch.
	/// </summary>
	class w_bill_sell:w_bill_adjust
	{
        /// <summary>
        /// Holds the pricing mode text that code-entry pricing compares against 最后销售价, 普通售价, 主批发价
        /// and 会员价销售; any other value means client_price. OnLoad fills it from the batch_price_fs
        /// system setting, and dw_2_ItemChanged and SetDataWindowCommodityExInfo overwrite it from
        /// the w_bill_clientsell window setting before each use.
        /// </summary>
        public string batch_price_fs = string.Empty;
        /// <summary>
        /// Prepares a value for a single-quoted SQL literal. Backslashes are doubled before quotes
        /// are doubled, so the quotes added by the second step are left alone by the first.
        /// Example: a\'b becomes a\\''b.
        /// </summary>
        private static string SqlText(string value)
        {
            // A null input yields an empty string, so callers can format the result without their
            // own null check.
            if (value == null)
                return string.Empty;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
		/// <summary>
		/// The constructor only registers the window's configurable options and reads nothing. The
		/// list replaces whatever ApplicationConfig held in the appconfig entry for this ClassName.
		/// </summary>
		public w_bill_sell()
		{
            // Each xdic is built from alternating key and value arguments. AllowSTime is a
            // checkbox whose value string lists its two choices as label-tab-value pairs separated
            // by a slash, with NO as the default, and ue_initializtion reads it back. remark is a
            // free text option with an empty default.
            List<xdic> lt_app = new List<xdic>() { 
                new xdic("code","AllowSTime","title","允许修改时间","type","checkbox","text","允许修改时间","value","允许修改时间\tYES/允许修改时间\tNO","default","NO","tips",""),                  
                new xdic("code","remark","title","备注","type","text","value","","default","")
            };
            (this.appconfig[this.ClassName] as xdic)["ApplicationConfig"] = lt_app;
		}
        /// <summary>
        /// Assigns the bill identity, procedure names, table names and query window before calling
        /// the base initialisation, and sets the DataWindow objects after it. Any object name the
        /// base gives to dw_1, dw_2, dw_3 or dw_tree is therefore replaced by the sell-specific
        /// ones.
        /// </summary>
        public override void ue_initializtion()
        {
            is_bill_code = "bill_071";
            is_bill_type = "销售小票调整单";
            // The title joins the organ code from its third character on with the first two
            // characters of the message setting stored for bill_071. Example: organ code 000123
            // and message ABCD give 0123AB. The organ code must have at least two characters or
            // Substring throws.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            // Nothing in this class calls these procedure names directly; they are only held in
            // the fields.
            is_verify_proc = "up_sell_verify";
            is_cancel_proc = "up_sell_rollback";

            // DSTable and FathTable both name sell_fath, the table that AddCondition qualifies its
            // header conditions with. DetailTable sell_chi is the table its barcode and provider
            // subqueries join on id.
            DSTable = "sell_fath";
            FathTable = "sell_fath";
            DetailTable = "sell_chi";
            is_query_window = "dw_bill_sell_query";
            

            base.ue_initializtion();
            this.dw_1.DataWindowObject = "dw_bill_sell_fath";
            this.dw_2.DataWindowObject = "dw_bill_sell_chi";
            this.dw_3.DataWindowObject = "dw_bill_sell_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_sell_fath_tree";
            // Only the exact value YES turns the busdate mask into a date-and-time mask. With the
            // default NO, or no setting, the mask defined in the DataWindow object stays.
            if (GetWindowConfig("", "AllowSTime", "message", "") == "YES")
            {
                dw_1.Modify("busdate.editmask.mask='yyyy-mm-dd hh:mm:ss'");
            }
        }
        /// <summary>
        /// Adds the whole-return button panel on top of the base layout. Because of the ClassName
        /// test, a subclass reporting another ClassName gets the base layout only.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            if (this.ClassName == "w_bill_sell")
            {
                // The caption here is the same string RightMenuClicked switches on, so the two
                // must be changed together.
                Panel ll_panel = CreateHButtonPanel("整单退货", 5, 0);
                splitContainer1.Panel2.Controls.Add(ll_panel);
                // BringToFront keeps the panel above the controls already in Panel2, and the
                // location places it 20 pixels in from that panel's top-left corner.
                ll_panel.BringToFront();
                ll_panel.Location = new Point(20, 20);
            }
        }
        /// <summary>
        /// Extends the base menu with three commands. The titles match the case labels in
        /// RightMenuClicked word for word, so renaming one needs the other renamed too.
        /// </summary>
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> ad_tips = null;
            ad_tips = base.CreateMenuList(as_menu);
            xdic li = new xdic("name", "m_statetrans", "title", "销售状态切换");
            ad_tips.Add(li);
            li = new xdic("name", "m_statetrans1", "title", "销售单位管理");
            ad_tips.Add(li);

            li = new xdic("name", "m_statetrans2", "title", "自定义销售小票打印");
            ad_tips.Add(li);
            return ad_tips;
        }
        /// <summary>
        /// After the base load, narrows two header dropdown children. client keeps 6-character
        /// codes or rows whose mj is 是, and import keeps 4-character codes or rows whose mj is 否.
        /// dw_1_ItemFocusChanged reapplies these same filters, so the lists start in the state that
        /// focus changes expect.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Redraw is off while filtering, so the header repaints once. Each GetChild is wrapped
            // in an empty catch, so a DataWindow object that lacks that column still loads. Redraw
            // comes back on after both attempts.
            this.dw_1.SetRedrawOff();
            try
            {
                DataWindowChild ldwc1 = this.dw_1.GetChild("client");
                ldwc1.SetFilter("len(code)=6 or mj='是'");
                ldwc1.Filter();
            }
            catch { }
            try
            {
                DataWindowChild ldwc1 = this.dw_1.GetChild("import");
                ldwc1.SetFilter("len(code)=4 or mj='否'");
                ldwc1.Filter();
            }
            catch { }
            // Read once per load from the batch_price_fs system setting, with an empty default.
            this.batch_price_fs = Program.GetSystemConfig("batch_price_fs", "message", "");
            this.dw_1.SetRedrawOn();
        }
        /// <summary>
        /// Adds a new header row through the base, then fills organ and export on the current row.
        /// The export child is filtered to departments of the logged-in organ before a default is
        /// chosen. Any failure in that lookup leaves row at 0, so the 卖场 default applies. The base
        /// result is returned unchanged.
        /// </summary>
        public override bool ue_addtive()
        {
            bool isOk = false;
            DataWindowChild lwc = null;
            int row = 0;

            isOk = base.ue_addtive();
            
            try
            {
                lwc = dw_1.GetChild("export");
                if (lwc != null)
                {
                    // The filter is applied before counting, so RowCount below is the number of
                    // departments whose branch_id is the logged-in organ. The filter stays on the
                    // child until the export column gains focus and dw_1_ItemFocusChanged replaces
                    // it.
                    lwc.SetFilter(string.Format("branch_id='{0}'", SYS.organ_code));
                    lwc.Filter();
                    // A single outgoing department for this organ is used directly. Otherwise the
                    // row whose code equals the organ code and whose mj is 否 is looked for. If
                    // none is found, the default "卖场" is used.
                    if (lwc.RowCount == 1)
                    {
                        row = 1;
                    }
                    else
                        row = lwc.FindRow(string.Format("branch_id='{0}' and code='{0}' and mj='否'", SYS.organ_code), 1, lwc.RowCount);
                }
            }
            catch { }
            // organ starts as the logged-in organ. Choosing an export department in
            // dw_1_ItemChanged may later replace it with that department's organ.
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            // FindRow returns 0 when nothing matches and a negative number on error, so only a
            // positive row is read. A null code on that row writes an empty string, not the 卖场
            // default.
            if(row>0)
                dw_1.SetItemString(dw_1.il_CurrentRow, "export", lwc.IsItemNull(row, "code") ? string.Empty : lwc.GetItemString(row, "code"));
            else
                dw_1.SetItemString(dw_1.il_CurrentRow, "export", "卖场");
            return isOk;
        }
        /// <summary>
        /// Adds an organ visibility rule to the bill query when the main DataWindow has an
        /// organ_code column. Without that column, the SQL goes through gf_add_where with an empty
        /// condition. Example: organ 0101 with center 01 appends and (organ_code='0101' or
        /// (organ_code='01' and ifnull(verifier,'')&lt;&gt;'')).
        /// </summary>
        public override string AddOperatorPurCondition(string as_sql,string as_operator)
        {
            string ls_where = string.Empty;
            if (dw_main.DataWindowColumnExists("organ_code"))
            {
                if (CenterID != string.Empty)
                {
                    // Users see bills of their own organ, plus verified bills of the center organ
                    // when a center is set, or verified bills of any organ when it is not.
                    ls_where += string.Format(" and (organ_code='{0}' or (organ_code='{1}' and ifnull(verifier,'')<>'')) ",SYS.organ_code,CenterID);
                }
                else
                {
                    // With no center set, a bill of another organ passes only once it has a
                    // non-empty verifier, so unverified bills are listed only for their own organ.
                    ls_where += string.Format(" and (organ_code='{0}' or ifnull(verifier,'')<>'') ", SYS.organ_code, CenterID);
                }
                    
            }    

            as_sql = base_function.gf_add_where(as_sql, ls_where);     
            
    
            return as_sql;
        }
        /// <summary>
        /// Validates header edits. Each handled column either rejects the edit and returns at once,
        /// which keeps the previous value, or updates related header columns. Only columns not
        /// listed here reach the base handler.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int row = 0;
            DataWindowChild lwc;
            string ls_billid = string.Empty;
            string ls_vipno = string.Empty;
            string ls_card_money = string.Empty;
            string ls_organ=SYS.organ_code;
            string ls_pcode = string.Empty;
            string ls_sql = string.Empty;

            string ls_state = string.Empty;
            switch (e.ColumnName)
            {
                // client is checked against the child's current rows. The focus handler has
                // already narrowed those to codes starting with the header's import value, so a
                // code from another department is rejected.
                case "client":
                    lwc = dw_1.GetChild(e.ColumnName);
                    row = lwc.FindRow("code='" + e.Data + "'", 1, lwc.RowCount);
                    if (row <= 0)
                    {
                        System.Windows.Forms.MessageBox.Show("无效的客户编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    else
                        dw_1.SetItemString(e.RowNumber, "import", e.Data.Substring(0, e.Data.Length - 2));
                    break;
                case "import":
                    lwc = dw_1.GetChild(e.ColumnName);
                    row = lwc.FindRow("code='" + e.Data + "'", 1, lwc.RowCount);
                    if (row <= 0)
                    {
                        System.Windows.Forms.MessageBox.Show("无效的收货部门！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // Changing the department clears the client and narrows the client list to
                    // codes under that department. When exactly one client remains, it is chosen
                    // automatically.
                    dw_1.SetItemNull(e.RowNumber, "client");
                    lwc = dw_1.GetChild("client");
                    lwc.SetFilter(string.Format("(code like '{0}%') and (len(code)=6 or mj='是')", e.Data));
                    lwc.Filter();
                    // When no client or several clients remain, client stays null and the user
                    // must pick one.
                    if (lwc.RowCount == 1)
                        dw_1.SetItemString(e.RowNumber, "client", lwc.GetItemString(1, "code"));
                    break;
                case "export":
                    // 卖场 is the default export written by ue_addtive. It is accepted without a
                    // lookup, and the header organ is left as it is.
                    if (e.Data != "卖场")
                    {
                        lwc = dw_1.GetChild(e.ColumnName);
                        row = lwc.FindRow("code='" + e.Data + "'", 1, lwc.RowCount);
                        if (row <= 0)
                        {
                            System.Windows.Forms.MessageBox.Show("无效的出货部门！");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        else
                        {
                            // The department's organ column, when present, becomes the header
                            // organ. The export focus handler then lists only departments whose
                            // organ starts with this value.
                            ls_organ = lwc.IsItemNull(row, "organ") ? string.Empty : lwc.GetItemString(row, "organ");
                            if (ls_organ != string.Empty)
                                dw_1.SetItemString(dw_1.il_CurrentRow, "organ", ls_organ);
                        }
                    }
                    break;
                case "vipno":
                    // The card number is trimmed, so a value made only of spaces counts as empty
                    // and clears sender.
                    ls_vipno = e.Data.ToString().Trim();
                    if (ls_vipno.Length >= 1)
                    {
                        // A member card must exist and be in state 正常. Its card_money is copied
                        // into the sender column, and an empty card number clears that column.
                        ls_sql = string.Format("select card_money,state from vip_cards where card_face='{0}';", SqlText(ls_vipno));
                        // card_face is matched exactly. When several cards share a face, only the
                        // first returned row is checked.
                        List<xdic> lt_rs = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        if (lt_rs.Count > 0)
                        {
                            ls_state = ForestJson.GetItemString(lt_rs[0], "state");
                            if (ls_state != "正常")
                            {
                                System.Windows.Forms.MessageBox.Show("当前会员卡状态异常！");
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            dw_1.SetItemString(dw_1.il_CurrentRow, "sender", ForestJson.GetItemString(lt_rs[0],"card_money"));
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("无效的会员卡号！");
                            e.Action = ItemChangedAction.Reject;
                            return;                            
                        }

                    }
                    else
                        dw_1.SetItemString(dw_1.il_CurrentRow, "sender", "");
                    break;
                // The typed number is escaped before it goes into the count query. ls_billid is
                // then reused to hold the returned count text.
                case "billid":
                    ls_billid =e.Data;
                    ls_billid = SqlText(ls_billid);
                    ls_sql = string.Format("select count(*) from sell_fath where billid='{0}' and bill_type='客户批发销售单'",ls_billid);
                    ls_billid = zg.GetString(ls_sql);
                    // A count starting with "0" means no wholesale bill with this number exists,
                    // so the edit is accepted. Otherwise a repeat is blocked only when OrderSell
                    // is YES.
                    if (ls_billid.StartsWith("0"))
                        break;
                    if (GetWindowConfig("OrderSell", "message", "") == "YES")
                    {
                        MsgBox.ShowError("客户订单已销售,不允许重复销售!");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
                default: 
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }  
        }
        /// <summary>
        /// Refilters a header dropdown each time its column gains focus, so the list reflects the
        /// values now on the header row. Other columns go to the base handler.
        /// </summary>
        public override void dw_1_ItemFocusChanged(object sender, Sybase.DataWindow.ItemFocusChangedEventArgs e)
        {
            string ls_organ_code = string.Empty;
            DataWindowChild lwc=null;
            string ls_folder = string.Empty;
            string ls_organ = string.Empty;
            DataWindowChild ldwc_client;

            switch (e.ColumnName)
            {
                // client is narrowed to codes starting with the current import value. A null
                // import gives the pattern %, so every 6-character or 是 client is listed again.
                // Example: import 0102 lists clients such as 010201.
                case "client":
                    this.dw_1.SetRedrawOff();
                    DataWindowChild ldwc2 = this.dw_1.GetChild("client");
                    ldwc2.SetFilter(string.Format("(code like '{0}%') and (len(code)=6 or mj='是')", 
                        this.dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "import")));
                    ldwc2.Filter();
                    dw_1.SetRedrawOn();
                    break;
                // import gets the same filter that OnLoad applies, each time it gains focus.
                case "import":
                    this.dw_1.SetRedrawOff();
                    DataWindowChild ldwc1 = this.dw_1.GetChild("import");
                    ldwc1.SetFilter("len(code)=4 or mj='否'");
                    ldwc1.Filter();
                    dw_1.SetRedrawOn();
                    break;
                // export is narrowed to departments whose organ_code is the logged-in organ and
                // whose organ starts with the header's organ value. A null header organ gives the
                // pattern % and lists all of this organ's departments. This replaces the branch_id
                // filter set in ue_addtive.
                case "export":
                    ls_organ_code = SYS.organ_code;
                    ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
                    lwc = dw_1.GetChild("export");
                    lwc.SetFilter("organ_code='"+ls_organ_code+"' and organ like '"+ ls_organ + "%'");
                    lwc.Filter();
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Prices and recalculates a detail line whenever one of its columns changes. The code path
        /// picks a price from commodity and client_comm by the configured mode and decodes weighing
        /// barcodes. The price, quantity and total paths recompute the dependent columns, so
        /// sum_sell stays amount times batch_price rounded to two places, and sjprice follows
        /// batch_price, halved for weight units.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_sql =string.Empty;
            string ls_code = string.Empty;
            string ls_client=string.Empty;
            string ls_folder=string.Empty;
            string ls_organ = string.Empty;
            string ls_organ_code=string.Empty;
            double ldb_batch_price = 0;
            string ls_plu = string.Empty;
            string ls_unit = string.Empty;
            double ldw_sum_sell = 0;
            string ls_barcode = string.Empty;
            double ldb_amount = 0;
            string ls_provider = string.Empty;
            string ls_producer = string.Empty;
            DataWindowChild lwc=null;
            // ldb_hj starts as the barcode value factor 0.01. The 13-digit path raises it to 0.1
            // when sys_hjtm6 status is 1, and the pack_amou case reuses the variable as a flag.
            double ldb_hj = 0.01;
            string ls_hj=string.Empty;
            string ls_level=string.Empty;
            int li_row=0;
            double ldb_price=0;
            string ls_unit1 = string.Empty;
            double ldb_pack_amou, ldb_conversion;

            // A line cannot be edited until the header has an outgoing department, because pricing
            // depends on it.
            ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
            if (ls_organ == string.Empty)
            {
                System.Windows.Forms.MessageBox.Show("请先输入调出货部门!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            // The base handler runs first. If it rejects the edit, none of the pricing below
            // should overwrite the row.
            base.dw_2_ItemChanged(sender, e);
            if (e.Action == ItemChangedAction.Reject)
                return;

            // The client is read from the current header row. ls_folder stays empty for clients
            // shorter than four characters, which skips client pricing on code entry.
            ls_client = dw_1.IsItemNull(dw_1.il_CurrentRow, "client") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "client");
            ls_organ_code = SYS.organ_code;
            // The first four characters of the client code name the client group. The group's row
            // in the client dropdown supplies the price grade, and "azx" is used when no grade is
            // found.
            if (ls_client.Length >= 4)
                ls_folder = ls_client.Substring(0, 4);
            switch (e.ColumnName)
            {
                // For a new code, the line first takes its own current price as both client and
                // batch price, and sum_sell becomes amount times that price. Example: amount 3 and
                // price 4.5 give sum_sell 13.5. Client pricing and barcode decoding below may then
                // overwrite these values.
                case "code":
                    ldb_price = dw_2.IsItemNull(e.RowNumber, "price") ? 0 : dw_2.GetItemDouble(e.RowNumber, "price");
                    ls_unit = dw_2.IsItemNull(e.RowNumber, "unit") ? string.Empty : dw_2.GetItemString(e.RowNumber, "unit");
                    ldb_batch_price = ldb_price;
                    ls_plu = e.Data;

                    dw_2.SetItemDouble(e.RowNumber, "client_price", ldb_batch_price);
                    dw_2.SetItemDouble(e.RowNumber, "batch_price", ldb_batch_price);
                    dw_2.SetItemDouble(e.RowNumber, "sum_sell", dw_2.IsItemNull(e.RowNumber, "amount") ? 0 : 
                        dw_2.GetItemDouble(e.RowNumber,"amount")*ldb_batch_price);
                   
                    // ls_plu keeps the text the user typed, and ls_code is the code stored on the
                    // row, which can differ from it. The barcode lookups and the client price
                    // query both use the stored code.
                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");

                    List<xdic> lt_rs=null;
                    ///手动录入取价PLU子码 + 商品编码
                    if (ls_plu.Length == 13 && base_function.IsNumber(ls_plu)&& ls_plu.IndexOf(".")<0&&ls_code!=null)
                    {
                        // The raw scanned text is stored as the line's barcode before the weighing
                        // lookup runs.
                        dw_2.SetItemString(e.RowNumber, "barcode", ls_plu);
                        ls_hj = Program.GetSystemConfig("sys_hjtm6", "status", "");
                        if (ls_hj == "1")
                            ldb_hj = 0.1;
                        // The 13-digit barcode is split by fixed positions: digits 3-7 are the PLU
                        // matched against sh_tld and digits 8-12 are multiplied by the hj factor
                        // (0.01 by default, 0.1 when sys_hjtm6 status is "1"), then divided by the
                        // line price to get the quantity. Example: a barcode whose digits 8-12 are
                        // 01250, with factor 0.01 and price 5, gives sum_sell 12.5 and amount 2.5.
                        ls_sql = string.Format("select ({2} * {4}) / {3} as amount,{2} * {4} as sum_sell,jjfs from sh_tld where code='{0}' and plu={1}",
                            SqlText(ls_code), ls_plu.Substring(2, 5), ls_plu.Substring(7, 5), ldb_price, ldb_hj);
                        // When no sh_tld row matches the code and PLU, lt_rs is empty and the
                        // barcode step near the end of this case does nothing.
                        lt_rs = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        
                    }
                    ///手动录入取价PLU子码 + 商品编码
                    else if (ls_plu.Length == 18 && base_function.IsNumber(ls_plu) && ls_plu.IndexOf(".") < 0 && ls_code != null)
                    {
                        dw_2.SetItemString(e.RowNumber, "barcode", ls_plu);
                        ls_hj = Program.GetSystemConfig("sys_hjtm6", "status", "");
                        if (ls_hj == "1")
                            ldb_hj = 0.01;
                        // The 18-digit barcode carries both values: digits 13-17 times 0.001 give
                        // the amount, and digits 8-12 times the hj factor give sum_sell. Example:
                        // digits 13-17 of 01500 give amount 1.5; digits 8-12 of 00900 with factor
                        // 0.01 give sum_sell 9.
                        ls_sql = string.Format("select {2} * 0.001 as amount,{3} * {4} as sum_sell,jjfs from sh_tld where code='{0}' and plu={1}",
                            SqlText(ls_code), ls_plu.Substring(2, 5), ls_plu.Substring(12, 5), ls_plu.Substring(7, 5),ldb_hj);
                        lt_rs = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    }

                    // Client pricing runs only when the header has a client of at least four
                    // characters. Otherwise the line keeps the price set at the start of this
                    // case.
                    if (ls_client != string.Empty && ls_folder != string.Empty)
                    { 
                        // With a client set, a line whose stored code is empty is rejected rather
                        // than priced.
                        if(ls_code==string.Empty)
                        {
                            e.Action=ItemChangedAction.Reject;
                            return;
                        }
                        // The group row is looked up in the header's client dropdown as it is
                        // filtered now. A group row that the current filter hides is not found,
                        // and azx is used.
                        DataWindowChild ldwc3 = dw_1.GetChild("client");
                        li_row = ldwc3.FindRow("code='" + ls_folder + "'", 1, ldwc3.RowCount);
                        if (li_row > 0)
                            ls_level = ldwc3.IsItemNull(li_row, "grade") ? "azx" : ldwc3.GetItemString(li_row, "grade");
                        else
                            ls_level = "azx";
                        // Escaping happens after the FindRow lookup, which used the unescaped
                        // group code.
                        ls_folder = SqlText(ls_folder);
                        ls_code = SqlText(ls_code);
                        ls_client = SqlText(ls_client);
                        ls_organ_code = SqlText(ls_organ_code);
                        ls_level = SqlText(ls_level);
                        // The ordering puts client_comm rows in this order: exact client in this
                        // organ first, then the client's first-four-character group in this organ,
                        // then the exact client in any organ. The price-mode branches below take
                        // the first positive match, so this order decides which client price wins.
                        ls_sql = string.Format(@"select 
									commodity.price,
									commodity.memprice,
									(case when ifnull(commodity.batchprice,0)<=0 then commodity.price else commodity.batchprice end) as batch_price,
									(case when ifnull(client_comm.price,0)<=0 then (case when ifnull(commodity.batchprice,0)<=0 then commodity.price else commodity.batchprice end) else client_comm.price end) as client_price,
									ifnull(client_comm.last_price,0) as last_price
								from commodity left join client_comm on client_comm.code='{1}' and (client_comm.client like '{0}%' or client_comm.client='{4}')
								where commodity.code='{1}'
								order by 
									(case when client_comm.client='{2}' and client_comm.organ='{3}' then 0 else 1 end),
									(case when client_comm.client='{0}' and client_comm.organ='{3}' then 0 else 1 end),
									(case when client_comm.client='{2}' then 0 else 1 end)", ls_folder, ls_code,ls_client, ls_organ_code,ls_level);
                        // The left join keeps the commodity row when no client_comm row matches,
                        // so a known code still returns a row with null client_comm columns. In
                        // that row client_price equals batch_price and last_price is 0. Example:
                        // commodity batchprice 0 and price 8 give batch_price 8 and client_price
                        // 8. An unknown code returns no rows and leaves the price from the start
                        // of this case.
                        List<xdic> lt_rows = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        if (lt_rows.Count > 0)
                        {
                            // PriceMode is read from the w_bill_clientsell window configuration on
                            // every code entry. The value loaded in OnLoad is overwritten here.
                            batch_price_fs = GetWindowConfig("w_bill_clientsell", "PriceMode", "message", "");

                            List<xdic> lt_cm; 
                            // Each mode picks the first row, in the query's order, whose chosen
                            // column is positive. Example: mode 主批发价 with commodity batchprice 0
                            // and price 8 gives batch_price 8 on every row, so 8 is used. An
                            // unrecognised or empty mode uses client_price.
                            if (batch_price_fs == "最后销售价")
                            {
                                lt_cm = lt_rows.FindAll(row => row.GetDecimal("last_price") > 0);
                                if (lt_cm.Count > 0)
                                    ldb_batch_price = lt_cm[0].GetDouble("last_price");
                            }
                            else if(batch_price_fs == "普通售价")
                            {
                                lt_cm = lt_rows.FindAll(row => row.GetDecimal("price") > 0);
                                if (lt_cm.Count > 0)
                                    ldb_batch_price = lt_cm[0].GetDouble("price");
                            }
                            else if (batch_price_fs == "主批发价")
                            {
                                lt_cm = lt_rows.FindAll(row => row.GetDecimal("batch_price") > 0);
                                if (lt_cm.Count > 0)
                                    ldb_batch_price = lt_cm[0].GetDouble("batch_price");
                            }
                            else if (batch_price_fs == "会员价销售")
                            {
                                lt_cm = lt_rows.FindAll(row => row.GetDecimal("memprice") > 0);
                                if (lt_cm.Count > 0)
                                    ldb_batch_price = lt_cm[0].GetDouble("memprice");
                            }
                            else
                            {
                                lt_cm = lt_rows.FindAll(row => row.GetDecimal("client_price") > 0);
                                if (lt_cm.Count > 0)
                                    ldb_batch_price = lt_cm[0].GetDouble("client_price");
                            }
                            // Fallback order when no positive price comes from the chosen mode: a
                            // batch_price from the barcode lookup, then the price already on the
                            // line. The barcode query does not select batch_price, so that step
                            // only helps if the result happens to carry one.
                            if (ldb_batch_price <= 0 && lt_rs != null && lt_rs.Count > 0)
                            {
                                lt_cm = lt_rs.FindAll(row => row.GetDecimal("batch_price") > 0);
                                if (lt_cm.Count > 0)
                                    ldb_batch_price = lt_cm[0].GetDouble("batch_price");
                            }
                            if (ldb_batch_price <= 0)
                            {
                                ldb_batch_price = dw_2.IsItemNull(e.RowNumber, "price")?0:dw_2.GetItemDouble(e.RowNumber, "price");
                            }
                            // client_price and batch_price both get the chosen price, so a later
                            // amount or pack edit multiplies by it.
                            dw_2.SetItemDouble(e.RowNumber, "client_price", ldb_batch_price);
                            dw_2.SetItemDouble(e.RowNumber, "batch_price", ldb_batch_price);
                            // For units of kg, KG, 千克 or 公斤, sjprice is half of batch_price, which
                            // is a per-jin price (1 jin = 0.5 kg). Example: batch_price 20 per kg
                            // gives sjprice 10.
                            dw_2.SetItemDouble(e.RowNumber, "sjprice", ("kg,KG,千克,公斤".Contains(ls_unit))?ldb_batch_price*0.5:ldb_batch_price);
                            
                        }

                       
                    }
                    // Barcode values are applied after client pricing. For a scanned weighing
                    // code, the barcode total therefore decides sum_sell and batch_price and
                    // replaces the client price just set.
                    if(lt_rs!=null&&lt_rs.Count>0)
                    {
                        xdic lr_rs = lt_rs[0];
                        if (lr_rs.GetInt32("jjfs") == 1)
                        {
                            // When jjfs is 1, an amount below 0.01 is scaled by 1000, and anything
                            // else is rounded to a whole count. Any result at or below zero is
                            // then forced to 1, so the division on the batch_price line below
                            // never divides by zero.
                            ldb_amount = lr_rs.GetDouble("amount") < 0.01 ? lr_rs.GetDouble("amount") * 1000 : Math.Round(lr_rs.GetDouble("amount"),0);
                        }
                        else
                        {
                            ldb_amount = lr_rs.GetDouble("amount");
                        }
                        if (ldb_amount <= 0)
                            ldb_amount = 1;

                        // Example for jjfs 1: an amount of 0.005 becomes 5 and an amount of 2.4
                        // becomes 2. For any other jjfs value, the decoded amount is kept as is.
                        dw_2.SetItemDouble(e.RowNumber, "amount", ldb_amount);
                        // sum_sell is taken straight from the barcode result, without the
                        // two-place rounding used on manual edits.
                        dw_2.SetItemDouble(e.RowNumber, "sum_sell", lr_rs.GetDouble("sum_sell"));
                        
                        // The unit price is taken back from the barcode total, so that amount
                        // times batch_price matches the weighed sum_sell.
                        dw_2.SetItemDouble(e.RowNumber, "batch_price", lr_rs.GetDouble("sum_sell")/ldb_amount);
                        dw_2.SetItemDouble(e.RowNumber, "sjprice", ("kg,KG,千克,公斤".Contains(ls_unit)) ? (lr_rs.GetDouble("sum_sell") / ldb_amount)*0.5: lr_rs.GetDouble("sum_sell") / ldb_amount);
                        // A successful barcode entry appends a fresh empty row and moves focus to
                        // its code column, so scanning can carry straight on.
                        li_row = dw_2.InsertRow(0);
                        dw_2.ScrollToRow(li_row);
                        dw_2.SetColumn("code");
                        dw_2.ib_EnterKey = false;
                        
                    }
                    break;
                case "sjprice":
                    // This is the reverse of the half-price rule: entering sjprice 10 gives
                    // batch_price 20. Like the other paths, it is doubled only for weight units.
                    ls_unit = dw_2.IsItemNull(e.RowNumber, "unit") ? string.Empty : dw_2.GetItemString(e.RowNumber, "unit");
                    // Text that does not parse as a number rejects the edit and leaves every
                    // column unchanged.
                    if (!double.TryParse(e.Data, out ldb_batch_price))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ldb_batch_price = ("kg,KG,千克,公斤".Contains(ls_unit)) ? ldb_batch_price * 2 : ldb_batch_price;
                    ldb_amount = dw_2.IsItemNull(e.RowNumber, "amount") ? 0 : dw_2.GetItemDouble(e.RowNumber, "amount");
                    // Example: a kg line with amount 1.5 and sjprice 10 gets batch_price 20 and
                    // sum_sell 30. A null amount gives sum_sell 0.
                    ldw_sum_sell = Math.Round(ldb_amount * ldb_batch_price, 2);
                    dw_2.SetItemDouble(e.RowNumber, "batch_price", ldb_batch_price);
                    dw_2.SetItemDouble(e.RowNumber, "sum_sell", ldw_sum_sell);
                    break;
                // batch_price is the stored price. sjprice follows it when that column exists, and
                // sum_sell becomes amount times the new price, rounded to two places. Example:
                // amount 3 and batch_price 2.4 give sum_sell 7.2.
                case "batch_price":
                    ls_unit = dw_2.IsItemNull(e.RowNumber, "unit") ? string.Empty : dw_2.GetItemString(e.RowNumber, "unit");
                    if (!double.TryParse(e.Data, out ldb_batch_price))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    if (dw_2.DataWindowColumnExists("sjprice"))
                        dw_2.SetItemDouble(e.RowNumber, "sjprice", ("kg,KG,千克,公斤".Contains(ls_unit)) ? ldb_batch_price * 0.5 : ldb_batch_price);
                    ldb_amount = dw_2.IsItemNull(e.RowNumber, "amount") ? 0 : dw_2.GetItemDouble(e.RowNumber, "amount");
                    ldw_sum_sell = Math.Round(ldb_amount * ldb_batch_price, 2);
                    dw_2.SetItemDouble(e.RowNumber, "batch_price", ldb_batch_price);
                    dw_2.SetItemDouble(e.RowNumber, "sum_sell", ldw_sum_sell);

                    break;
                // pack_amou is a pack count, and the amount is pack count times conversion. When
                // the amount column is missing, the edit is accepted with nothing recalculated.
                case "pack_amou":
                    if (!dw_2.DataWindowColumnExists("amount"))
                        break;
                    // ldb_hj is reused here as a flag: 0 means the conversion column exists and
                    // pack quantities can be converted. Without that column, the edit is accepted
                    // with no recalculation.
                    ldb_hj = !dw_2.DataWindowColumnExists("conversion") ? 1 : 0;
                    if (ldb_hj == 0)
                    {
                        // The text must pass IsNumber, and double.Parse is reached only after that
                        // check.
                        if (!base_function.IsNumber(e.Data))
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        ldb_price = double.Parse(e.Data);
                        // A null conversion defaults to 1, and a value at or below zero is
                        // treated as 1. Example: 3 packs with conversion 12 give amount 36.
                        ldb_pack_amou = dw_2.IsItemNull(e.RowNumber, "conversion") ? 1 : dw_2.GetItemDouble(e.RowNumber, "conversion");
                        if (ldb_pack_amou <= 0)
                            ldb_pack_amou = 1;
                        ldb_amount = Math.Round(ldb_price * ldb_pack_amou, 2);

                        dw_2.SetItemDouble(e.RowNumber, "amount", ldb_amount);
                        // sum_sell is rebuilt from the new amount and the existing batch_price.
                        // Example: 3 packs of 12 at batch_price 0.5 give amount 36 and sum_sell
                        // 18.
                        ldb_batch_price = dw_2.IsItemNull(e.RowNumber, "batch_price") ? 0 : dw_2.GetItemDouble(e.RowNumber, "batch_price");

                        ldw_sum_sell = Math.Round(ldb_amount * ldb_batch_price, 2);
                        dw_2.SetItemDouble(e.RowNumber, "sum_sell", ldw_sum_sell);
                    }
                    break;
                // A new amount recomputes sum_sell from the stored batch_price, with a null price
                // taken as 0. It then fills pack_amou when that column exists. Example: amount 2.5
                // at batch_price 4 gives sum_sell 10.
                case "amount":
                    if (!double.TryParse(e.Data, out ldb_amount))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    if (!dw_2.IsItemNull(e.RowNumber,"batch_price"))
                        ldb_batch_price = dw_2.GetItemDouble(e.RowNumber, "batch_price");
                    else
                        ldb_batch_price = 0;
                    ldw_sum_sell = Math.Round(ldb_amount * ldb_batch_price, 2);
                    dw_2.SetItemDouble(e.RowNumber, "sum_sell", ldw_sum_sell);

                    ldb_conversion = dw_2.IsItemNull(e.RowNumber, "conversion") ? 1 : dw_2.GetItemDouble(e.RowNumber, "conversion");

                    // The pack quantity is amount divided by conversion, with a null or
                    // non-positive conversion taken as 1. Example: amount 36 with conversion 12
                    // gives 3.00.
                    ldb_pack_amou = Math.Round(ldb_amount / (ldb_conversion <= 0 ? 1 : ldb_conversion), 2);

                    if (dw_2.DataWindowColumnExists("pack_amou"))
                    {
                        dw_2.SetItemDouble(e.RowNumber, "pack_amou", ldb_pack_amou);
                    }
                    break;
                case "sum_sell":
                    ls_unit = dw_2.IsItemNull(e.RowNumber, "unit") ? string.Empty : dw_2.GetItemString(e.RowNumber, "unit");
                    if (!double.TryParse(e.Data, out ldw_sum_sell))
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ldb_amount = dw_2.IsItemNull(e.RowNumber, "amount") ? 0 : dw_2.GetItemDouble(e.RowNumber, "amount");
                    // With a known amount, the price is recalculated from the total. With a zero
                    // amount, the amount is worked out from the existing price instead, and only
                    // when that price is positive.
                    if (ldb_amount != 0)
                    {
                        ldb_batch_price = ldw_sum_sell / ldb_amount;
                        dw_2.SetItemDouble(e.RowNumber, "batch_price", ldb_batch_price);
                        if (dw_2.DataWindowColumnExists("sjprice"))
                            dw_2.SetItemDouble(e.RowNumber, "sjprice", ("kg,KG,千克,公斤".Contains(ls_unit)) ? ldb_batch_price * 0.5 : ldb_batch_price);
                    }
                    else
                    {
                        ldb_batch_price = dw_2.IsItemNull(e.RowNumber, "batch_price") ? 0 : dw_2.GetItemDouble(e.RowNumber, "batch_price");
                        if (ldb_batch_price > 0)
                        {
                            // Example: total 30 with amount 3 gives batch_price 10, and total 20
                            // with amount 0 and batch_price 5 gives amount 4. Neither result is
                            // rounded, and sum_sell keeps the typed value. With amount 0 and no
                            // positive price, only sum_sell changes.
                            ldb_amount = ldw_sum_sell / ldb_batch_price;
                            dw_2.SetItemDouble(e.RowNumber, "amount", ldb_amount);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Runs the base spreadsheet import, then completes rows that have a non-zero total and a
        /// positive sjprice but no positive amount. All other rows are returned as the base
        /// produced them.
        /// </summary>
        public override List<xdic> ConvertExcelToJson(DevExpress.XtraSpreadsheet.SpreadsheetControl Excel, string ls_file, xdic config,string findstr)
        {
            List<xdic> lt_rs = new List<xdic>();
            lt_rs = base.ConvertExcelToJson(Excel, ls_file, config, findstr);
            // Imported rows that carry only a total and a display price get their quantity filled
            // in. A 斤 unit doubles sjprice first. Example: sum_sell 30 with sjprice 5 per 斤 gives
            // batch_price 10 and amount 3.
            List<xdic> lt_rows = lt_rs.FindAll(row => row.GetDecimal("amount")<=0 && row.GetDecimal("sum_sell") !=0 && row.GetDecimal("sjprice") > 0);
            foreach (xdic row in lt_rows)
            {
                // The filter makes sjprice positive, so the divisor is never zero. A negative
                // sum_sell yields a negative amount. Here only the unit 斤 doubles the price, while
                // manual edits apply the kg-family rule.
                row["amount"] = row.GetDecimal("sum_sell") / (row.GetString("unit") == "斤" ? row.GetDecimal("sjprice") * 2 : row.GetDecimal("sjprice"));
                row["batch_price"] = (row.GetString("unit") == "斤" ? row.GetDecimal("sjprice") * 2 : row.GetDecimal("sjprice"));
            }
            return lt_rs;
        }
        /// <summary>
        /// Base handling runs first for every footer column, and only opayment then switches the
        /// region dropdown. Payment 团购 uses d_dddw_groupbuy, and any other value uses
        /// d_dddw_credittype.
        /// </summary>
        public override void dw_3_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_column_value = string.Empty;
            string ls_dddw = string.Empty; string ls_old_dddw = string.Empty;
            base.dw_3_ItemChanged(sender,e);
            if (e.ColumnName == "opayment")
            {
                ls_column_value = e.Data;
                try
                {
                    // Describe may throw when region has no dropdown. The old name then stays
                    // empty and the switch always applies.
                    ls_old_dddw = dw_3.Describe("region.dddw.name");
                }
                catch { }


                switch (ls_column_value)
                {
                    case "团购":
                        ls_dddw = "d_dddw_groupbuy";
                        break;
                    default:
                        ls_dddw = "d_dddw_credittype";
                        break;
                }
                // When the dropdown already matches, nothing is modified, so the region list is
                // not reloaded on every payment edit.
                if (ls_old_dddw == ls_dddw)
                    return;
                dw_3.SetRedrawOff();
                dw_3.Modify(string.Format("region.dddw.name='{0}'",ls_dddw));
                // After the dropdown object changes, the region child's rows are reloaded through
                // DataWindowChildLoadInfo while redraw is held off.
                this.DataWindowChildLoadInfo(null,"dw_3","region","server","NO","yes");
                dw_3.SetRedrawOn();
            }
        }
        /// <summary>
        /// Applies client pricing to an existing detail row by code, using the same query and mode
        /// names as the code case of dw_2_ItemChanged. It returns true in every case, including
        /// when it skips the row.
        /// </summary>
        public override bool SetDataWindowCommodityExInfo(n_dwobject dwo, int li_row, xdic dic)
        {
            string ls_sql = string.Empty;
            string ls_code = string.Empty;
            string ls_client = string.Empty;
            string ls_folder = string.Empty;
            string ls_organ = string.Empty;
            double ldb_value, ldb_batch_price;
            string ls_organ_code = string.Empty;

            string ls_level = string.Empty;
            // The code is read from row li_row of dw_2. li_row is then reused for the row found in
            // the header's client dropdown.
            ls_code = dw_2.IsItemNull(li_row, "code") ? string.Empty : dw_2.GetItemString(li_row, "code");
            // Codes shorter than 5 characters are skipped without any price lookup.
            if (ls_code.Length < 5)
                return true;
            ls_client = dw_1.IsItemNull(dw_1.il_CurrentRow, "client") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "client");
            ls_organ_code = SYS.organ_code;
            if (ls_client.Length >= 4)
                ls_folder = ls_client.Substring(0, 4);
            // Without a client column, or if the lookup throws, ls_level stays empty, and the
            // query's exact-client alternative compares client_comm.client against an empty value.
            if (dw_1.DataWindowColumnExists("client"))
            {
                try
                {
                    DataWindowChild ldwc = dw_1.GetChild("client");
                    li_row = ldwc.FindRow("code='" + ls_folder + "'", 1, ldwc.RowCount);
                    if (li_row > 0)
                        ls_level = ldwc.IsItemNull(li_row, "grade") ? "azx" : ldwc.GetItemString(li_row, "grade");
                    else
                        ls_level = "azx";
                }
                catch { }
            }
            ls_folder = SqlText(ls_folder);
            ls_code = SqlText(ls_code);
            ls_client = SqlText(ls_client);
            ls_organ_code = SqlText(ls_organ_code);
            ls_level = SqlText(ls_level);
            // Pricing needs a client and a group of at least four characters. Otherwise the row is
            // left as it is.
            if (ls_client != string.Empty && ls_folder != string.Empty)
            {

                    ls_sql = string.Format(@"select 
									commodity.code,
									commodity.price,
									commodity.memprice,
									(case when ifnull(commodity.batchprice,0)<=0 then commodity.price else commodity.batchprice end) as batch_price,
									(case when ifnull(client_comm.price,0)<=0 then (case when ifnull(commodity.batchprice,0)<=0 then commodity.price else commodity.batchprice end) else client_comm.price end) as client_price,
									ifnull(client_comm.last_price,0) as last_price
								from commodity left join client_comm on client_comm.code='{1}' and (client_comm.client like '{0}%' or client_comm.client='{4}')
								where commodity.code='{1}'
								order by 
									(case when client_comm.client='{2}' and client_comm.organ='{3}' then 0 else 1 end),
									(case when client_comm.client='{0}' and client_comm.organ='{3}' then 0 else 1 end),
									(case when client_comm.client='{2}' then 0 else 1 end)", ls_folder, ls_code, ls_client, ls_organ_code, ls_level);
                    List<xdic> lt_rows = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    batch_price_fs = GetWindowConfig("w_bill_clientsell", "PriceMode", "message", "");
                    // The loop handles only the first row, which is the most preferred in the
                    // query's order. An empty result leaves the row unchanged.
                    foreach (xdic row in lt_rows)
                    {
                        // Each mode writes its price into the row's batch_price key only when that
                        // price is positive. Example: mode 最后销售价 with last_price 0 leaves
                        // batch_price as the commodity batchprice, or the commodity price when
                        // batchprice is not positive.
                        switch (batch_price_fs)
                        {
                            case "最后销售价":
                                ldb_batch_price = row.GetDouble("last_price");
                                if (ldb_batch_price > 0)
                                    row["batch_price"] = row.GetDouble("last_price");
                                break;
                            case "普通售价":
                                ldb_batch_price = row.GetDouble("price");
                                if (ldb_batch_price > 0)
                                    row["batch_price"] = row.GetDouble("price");
                                break;
                            case "主批发价":
                                ldb_batch_price = row.GetDouble("batch_price");
                                if (ldb_batch_price > 0)
                                    row["batch_price"] = row.GetDouble("batch_price");
                                break;
                            case "会员价销售":
                                ldb_batch_price = row.GetDouble("memprice");
                                if (ldb_batch_price > 0)
                                    row["batch_price"] = row.GetDouble("memprice");
                                break;
                            default:
                                ldb_batch_price = row.GetDouble("client_price");
                                if (ldb_batch_price > 0)
                                    row["batch_price"] =row.GetDouble("client_price");
                                break;

                        }
                        // Only the first result row, the most preferred by the order by, is merged
                        // back into the detail by code. batch_price is replaced only when the chosen
                        // mode's price is positive, so otherwise the commodity's base batch price is kept.
                        dw_2.UpdateFromJson(row, "code");
                        break;
                    }
                

            }
            return true;
        }
        /// <summary>
        /// Turns one query field and value into an extra where clause on sell_fath. Full-width
        /// spaces in the value become ordinary spaces and the value is trimmed, so an item or value
        /// that is empty after that produces no condition.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            string ls_null = string.Empty;
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_where;

            // The field name is matched without regard to case, but the header-column cases put
            // ls_item into the SQL with its original casing.
            switch (ls_item.ToLower())
            {
                case "remark":
                    // remark and barcode match anywhere in the text. posid, receid, seller,
                    // client, organ and jyfs match by prefix on the sell_fath column of the same
                    // name.
                    ls_where = string.Format(" and sell_fath.remark like '%{0}%' ", SqlText(ls_value));
                    break;
                case "posid":
                case "receid":
                case "seller":
                case "client":
                case "organ":
                case "jyfs":
                    ls_where = string.Format(" and sell_fath.{1} like '{0}%' ", SqlText(ls_value),ls_item);
                    break;
                case "barcode":
                    // barcode and provider test the bill's detail rows through exists subqueries
                    // joined on sell_chi.id, so a bill matches when any one line qualifies.
                    // provider also needs a provider_price row in state 正常 for that line's code.
                    ls_where = string.Format(" and exists(select 1 from sell_chi where sell_chi.id=sell_fath.id and sell_chi.barcode like '%{0}%')", SqlText(ls_value));
                    break;
                case "provider":
                    ls_where = string.Format(" and exists(select 1 from provider_price,sell_chi where provider_price.provider='{0}' and provider_price.state='正常' and sell_chi.code=provider_price.code and sell_chi.id=sell_fath.id)", SqlText(ls_value));
                    break;
                default:
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_where;
        }
        public override bool ue_save()
        {
            // Pending footer edits are committed first, so the save includes them.
            if (!dw_3.AcceptText())
                return false;
            // The base save runs only after the footer accepts its text, and its result is
            // returned unchanged.
            return base.ue_save();
        }
        /// <summary>
        /// Dispatches on the text of the clicked Button or ToolStripMenuItem. Any other sender
        /// leaves the text empty, which reaches the default case and the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_text = string.Empty; 
            string ls_billid=string.Empty;
            string ls_receipt=string.Empty;
            string ls_sql=string.Empty;
            DateTime ldt_now = DateTime.Today;
            // Receipts are searched only 30 months back from today.
            ldt_now = ldt_now.AddMonths(-30);
            // The lower bound is formatted as yyyy-MM-dd, so the receipt search starts at midnight
            // of the day 30 months before today.
            string ls_date = ldt_now.ToString("yyyy-MM-dd");
            string ls_sale=string.Empty;
            System.Text.StringBuilder ls_sqls = new System.Text.StringBuilder();
            decimal ld_amount;
            List<xdic> lt_rs = null;
            int li_find=0;
            int li_sort = -1;
            string ls_sale_code=string.Empty;
            // One chooser is created up front. The whole-return case replaces it with a new one,
            // and the print case shows this one.
            w_basic_choose w_choose = new w_basic_choose();

            if (sender is System.Windows.Forms.Button)
            {
                Button lcbt = sender as Button;
                ls_text = lcbt.Text;
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem lcbt = sender as ToolStripMenuItem;
                ls_text = lcbt.Text;
            }



            switch (ls_text)
            {
                case "整单退货":
                    // A verified bill, or one with no id, ignores the command, so lines are only
                    // added to a bill that has an id and is not verified.
                    if (ib_verify)
                        return;
                    if (is_billid == string.Empty)
                        return;

                    Jalmevik.Forest.Maxpos.w_invoice w_invoce = new Jalmevik.Forest.Maxpos.w_invoice();
                    w_invoce.Title = "请输入退货小票";
                    if (w_invoce.ShowDialog() != DialogResult.OK)
                        return;
                    // The dialog's Tag is read as the typed receipt number.
                    ls_receipt = w_invoce.Tag.ToString();
                    // A return receipt number must be 8 or 10 characters long. Any other input is
                    // ignored without a message.
                    if (ls_receipt.Length != 8 && ls_receipt.Length != 10)
                        return;
                    // Quotes in the receipt number are doubled for the two candidate queries.
                    ls_sale = ls_receipt.Replace("'", "''");

                    // The candidate query groups a receipt's rows by posid, receipt and receid,
                    // takes the earliest selldate and totals only the 付款 and 找钱 rows. The chooser
                    // can then show one line per sale with its paid total.
                    ls_sql = string.Format(@"select 
						min(selldate) as selldate,
						posid,
						receipt,
						receid,
						sum(case when type in ('付款','找钱') then sum_sell else 0 end) as total,
						'sell_waste_all' as tbname
					from sell_waste_all where selldate>='{0}' and receipt='{1}'
					group by posid,receipt,receid", ls_date, ls_sale);
                    // The same query is repeated against the day table, so both closed and
                    // current-day sales can be chosen. tbname records which table each candidate
                    // came from.
                    ls_billid = ls_sql.Replace("sell_waste_all", "sell_waste_day");
                    // Rows from the full table come first, and the day table's rows are appended
                    // after them.
                    lt_rs = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    List<xdic> lt_rows = zg.GetSQLJSon(ls_billid) as List<xdic>;
                    if (lt_rows != null && lt_rows.Count > 0)
                        lt_rs.AddRange(lt_rows);
                    w_choose = new w_basic_choose();
                    w_choose.is_LibraryList = is_LibraryList;
                    w_choose.dwobject = "dw_sales_list";
                    w_choose.Tag = lt_rs;
                    w_choose.ReturnType = "json";
                    // Cancelling the chooser, or returning no row, stops the command without
                    // changing the bill.
                    if (w_choose.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;
                    List<xdic> lt_sorts = w_choose.Tag as List<xdic>;
                    xdic ls_sort = lt_sorts == null? null:lt_sorts.FirstOrDefault();
                    if (ls_sort == null)
                        return;
                    // The chosen row is matched back against the candidates on posid, receipt and
                    // selldate. This recovers the tbname that says which table to read the lines
                    // from.
                    xdic rs = lt_rs.FirstOrDefault(row => row.GetString("posid") == ls_sort.GetString("posid")
                        && row.GetString("receipt") == ls_sort.GetString("receipt")
                        && row.GetDateTime("selldate") == ls_sort.GetDateTime("selldate"));
                    if (rs == null)
                        return;
                    ls_text = rs.GetString("tbname");

                    // This query is rebuilt just below, and the rebuilt version is what actually
                    // runs.
                    ls_sql = string.Format(
                        "select code,0 - sum(amount) as amount,0 - sum(sum_sell) as sum_sell from {0} where selldate>='{1}' and receipt='{2}' and posid='{3}' and type in ('单品销售','退货','更正') group by code order by min(selldate)", ls_text, rs.GetDateTime("selldate").ToString("yyyy-MM-dd")
                        , SqlText(rs.GetString("receipt")), SqlText(rs.GetString("posid")));

                    // Quantities and totals are negated so the original sale becomes a return.
                    // Codes whose net quantity is zero are dropped by the having clause, which
                    // also keeps the batch_price division away from a zero sum.
                    ls_receipt = @"select
							{0}.code,
							0 - sum({0}.amount) as amount,
							0 - sum({0}.sum_sell) as sum_sell,
							(0 - sum({0}.amount)) / (case when ifnull(commodity.conversion,0)<=0 then 1 else commodity.conversion end)  as pack_amou,
							commodity.main_barcode as barcode,
							commodity.name,
							commodity.unit,
							commodity.spec,
							commodity.sort,
							commodity.nature,
							commodity.costprice,
							commodity.price,
							commodity.price as client_price,
							sum({0}.sum_sell) / sum({0}.amount) as batch_price,
							commodity.memprice,
							commodity.provider,
							commodity.producer,
							100 as tick,
							uuid() as kd
						from {0},commodity
						where {0}.selldate>='{1}'
							and {0}.selldate<date_add('{1}',interval 1 day)
							and {0}.receipt='{2}'
							and {0}.posid='{3}' and type in ('单品销售','退货','更正')
							and commodity.code={0}.code
						group by {0}.code,
							commodity.main_barcode,
							commodity.name,
							commodity.unit,
							commodity.spec,
							commodity.sort,
							commodity.nature,
							commodity.costprice,
							commodity.price,
							commodity.memprice,
							commodity.provider,
							commodity.producer,
							commodity.conversion
						having sum({0}.amount)<>0
						order by min({0}.selldate) ";
                    // The placeholders are the source table, the sale's date, the receipt and the
                    // posid, and lines are read only from that calendar day of selldate. Example:
                    // a code sold as 3 units for 15 comes back with amount -3, sum_sell -15 and
                    // batch_price 5, and with conversion 6 it gets pack_amou -0.5.
                    ls_sql = string.Format(ls_receipt, ls_text, rs.GetDateTime("selldate").ToString("yyyy-MM-dd"), SqlText(rs.GetString("receipt")), SqlText(rs.GetString("posid")));

                    lt_rs = zg.GetSQLJSon(ls_sql) as List<xdic>;

                    // Empty detail rows are removed before the returned lines are added.
                    dw_2.DeleteEmptyRow("");
                    foreach (xdic row in lt_rs)
                    {
                        ls_sale_code = row.GetString("code");
                        // Codes already on the bill are not imported again, so repeating the
                        // return does not duplicate lines.
                        li_find = dw_2.FindRow("code='" + ls_sale_code + "'", 1, dw_2.RowCount);
                        if (li_find <= 0)
                        {
                            // Each imported line is stamped with the corporation id and the
                            // current bill's id, so it belongs to this bill when saved.
                            row["corpid"] = SYS.corpid;
                            row["id"] = is_billid;
                            dw_2.ImportJson(row);
                        }

                    }
                    // The save command is enabled after the import, so the imported lines can be
                    // saved.
                    ue_setMenu("m_save", "enabled", "true");
                    break;
                // Like the whole-return command, this needs a bill that has an id and is not
                // verified.
                case "销售状态切换":
                    if (is_billid == string.Empty)
                        return;
                    if (ib_verify)
                        return;
                    try
                    {
                        dw_2.SetRedrawOff();
                        for (li_find = 1; li_find <= dw_2.RowCount; li_find++)
                        {
                            // Rows with an empty or null code are skipped. A coded row with a null
                            // amount is read as 0 and stays 0 after the flip.
                            ls_sale_code = dw_2.IsItemNull(li_find, "code") ? string.Empty : dw_2.GetItemString(li_find, "code");
                            ld_amount = dw_2.IsItemNull(li_find, "amount") ? 0 : dw_2.GetItemDecimal(li_find, "amount");
                            if (ls_sale_code == string.Empty)
                                continue;
                            // li_sort is -1, so each use of this command flips the sign of every
                            // coded line. Running it twice restores the original quantities.
                            dw_2.SetItemDecimal(li_find, "amount", ld_amount * li_sort);

                        }

                    }
                    catch(Exception ex)
                    {
                        // An exception stops the loop part way and is logged through
                        // g.xerr.save_exception. Rows already flipped keep their new sign, and the
                        // finally block restores redraw either way.
                        g.xerr.save_exception(ex);
                    }
                    finally
                    {
                        dw_2.SetRedrawOn();
                    }
                    break;
                // Lists the runninginfo rows of class ON for editing and saves them once the
                // dialog returns OK. Rows lacking a code or a name are dropped, only a user whose
                // UserType is 超级用户 may save, and any row whose code is shorter than two characters
                // blocks the whole save.
                case "销售单位管理":
                    ls_billid = string.Format(@"select * from runninginfo where class='ON'");
                    lt_rs = zg.GetSQLJSon(ls_billid) as List<xdic>;
                    w_basic_edition w_out1 = new w_basic_edition();
                    w_out1.is_corpid = SYS.corpid;
                    w_out1.is_LibraryList = is_LibraryList;
                    w_out1.DataWindowObject = "dw_sell_customers";
                    w_out1.FormTitle = "修改前,请了解修改规则";
                    w_out1.iw_parent = this.ClassName;
                    w_out1.Width = 800;
                    w_out1.Tag = lt_rs;
                    w_out1.zg = zg;
                    // When the dialog returns OK, its Tag is read back as the edited row list.
                    // Cancelling saves nothing.
                    if (w_out1.ShowDialog(this) == DialogResult.OK)
                    {
                        List<xdic> rows = w_out1.Tag as List<xdic>;
                        // FindAll never returns null, so the following null check cannot stop
                        // anything. Only rows with both a code and a name are saved.
                        rows = rows.FindAll(row => row.GetString("code") != string.Empty && row.GetString("name") != string.Empty);
                        if (rows == null)
                            break;
                        // The UserType check comes after editing, so other users can open and edit
                        // the list but cannot save it.
                        if(UserType!="超级用户")
                        {
                            MsgBox.ShowError("仅超级用户允行进行设置,请用超级用户操作!");
                            break;
                        }
                        if (rows != null && rows.Count > 0)
                        {
                            // Codes shorter than two characters stop the save with an error before
                            // any SQL is built.
                            List<xdic> lt_out = rows.FindAll(row =>row.GetString("code").Length < 2);
                            if (lt_out != null && lt_out.Count > 0)
                            {
                                MsgBox.ShowError("代码必须为数字且长度为4!");
                                break;
                            }
                            // Every saved row is stamped with the corporation, class ON and the
                            // logged-in organ, so the dialog's values for these columns are
                            // replaced.
                            foreach (xdic row in rows)
                            {
                                row["corpid"] = SYS.corpid;
                                row["class"] = "ON";//单位类型，ON是销售单位
                                row["organ"] = SYS.organ_code;
                            }
                            // replace writes over existing rows that share the same key, so
                            // editing a unit changes it in place.
                            ls_sql = ForestJson.to_sql(rows, "runninginfo", "replace", "corpid,organ,class,code,name,option1_c,state,notes", "", ";", 0);
                            ls_sqls.AppendLine(ls_sql);
                        }
                        // All rows go through one transaction. On failure, the database error from
                        // zg.ErrorMessage is shown.
                        if (!zg.ExecuteSQLTransaction(ls_sqls.ToString()))
                        {
                            MsgBox.ShowError("数据保存失败:" + zg.ErrorMessage);
                        }
                        else
                        {
                            MsgBox.Show("数据保存成功!");
                            break;
                        }
                    }
                    break;
                // Prints the current bill as a receipt through a text template. It uses the header
                // row from dw_1, every line from dw_2, and the payment rows of the receipt whose
                // number is the bill id.
                case "自定义销售小票打印":
                    
                    // Only the current header row is exported, and its id serves as the receipt
                    // number in both payment lookups.
                    lt_rs = dw_1.ExportJson(dw_1.il_CurrentRow, dw_1.il_CurrentRow,"","");
                    List<xdic> lt_detail = dw_2.ExportJson(1, dw_2.RowCount, "", "");

                    xdic row1 = lt_rs.FirstOrDefault();
                    // The receipt's payment rows are looked up in the day table first, then in the
                    // full table for the business date.
                    ls_text = string.Format("select * from sell_waste_day where receipt='{0}' and type in ('付款','找钱')", SqlText(Convert.ToString(row1["id"])));
                    lt_sorts = zg.GetSQLJSon(ls_text) as List<xdic>;
                    if (lt_sorts == null || !(lt_sorts.Count > 0))
                    {
                        ///销售明细
                        ls_text = string.Format("select * from sell_waste_all where selldate>='{0}' and sell_waste_all.selldate<date_add('{0}',interval 1 day) and receipt='{1}' and type in ('付款','找钱')", row1.GetDateTime("busdate").ToString("yyyy-MM-dd"), SqlText(Convert.ToString(row1["id"])));
                        lt_sorts = zg.GetSQLJSon(ls_text) as List<xdic>;
                        
                    }
                    if (lt_detail == null || !(lt_detail.Count > 0))
                    {
                        MsgBox.ShowError("小票明细为空!");
                        break;
                    }

                    // The template is read from the bill_print folder under the application path,
                    // in a subfolder named by the organ code, so each organ has its own template.
                    // A missing file stops printing with an error.
                    ls_text = Jalmevik.NoName.ApplicationPath + "\\bill_print\\" + SYS.organ_code + "\\小票格式合并.txt";
                    if (!File.Exists(ls_text))
                    {
                        MsgBox.ShowError("小票模板不存在!");
                        break;
                    }
                    ls_sql = string.Format(@"select * from runninginfo where class='ON'");
                    lt_rs = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    // When sales units exist, the user picks one and its name becomes 超市名称, and
                    // cancelling stops printing. When there are none, the window's DisplayName is
                    // used.
                    if (lt_rs != null&&lt_rs.Count>0)
                    {
                        w_choose.is_LibraryList = is_LibraryList;
                        w_choose.dwobject = "dw_sell_customers";
                        w_choose.Tag = lt_rs;
                        w_choose.ReturnType = "json";
                        if (w_choose.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                            break;
                        List<xdic> lt_sort = w_choose.Tag as List<xdic>;
                        xdic ll_sort = lt_sort == null? null:lt_sort.FirstOrDefault();
                        if (ll_sort == null)
                            break;
                        row1["超市名称"] = ll_sort.GetString("name");
                    }
                    else
                    {
                        row1["超市名称"] = DisplayName;
                    }
                    // selldate and receipt are filled from busdate and id. agio and 整单折扣 are fixed
                    // at 100, and discount and 整单折让 at 0.
                    row1["selldate"] = row1["busdate"];
                    // Header totals for the receipt template are derived from the detail lines. A
                    // line sold below amount times price counts as a special-price item, and the
                    // gap counts as the discount.
                    row1["sum_sell"] = lt_detail.Sum(row => row.GetDecimal("sum_sell"));
                    row1["receipt"] = row1["id"];
                    row1["agio"] = 100;
                    row1["discount"] = 0;
                    row1["整单折扣"] = 100;
                    row1["整单折让"] = 0;
                    row1["品种"] = lt_detail.Count;
                    row1["数量"] = lt_detail.Sum(row => row.GetDecimal("amount"));
                    // Example: a line with amount 2, price 5 and sum_sell 8 adds 8 to 特价商品 and 2
                    // to 优惠金额. A line sold at or above amount times price adds nothing to either.
                    row1["特价商品"] = lt_detail.Sum(row => row.GetDecimal("sum_sell") < row.GetDecimal("amount") * row.GetDecimal("price") ? row.GetDecimal("sum_sell") : 0);
                    row1["优惠金额"] = lt_detail.Sum(row => row.GetDecimal("amount") * row.GetDecimal("price") > row.GetDecimal("sum_sell") ? row.GetDecimal("amount") * row.GetDecimal("price") - row.GetDecimal("sum_sell") : 0);
                    // uf_format_text fills the template from the header row, the detail rows and
                    // the payment rows. Its text result is passed to w_basic_textprint under the
                    // result key.
                    ls_sql = Jalmevik.Forest.Maxpos.DeviceInterface.n_device_printer.uf_format_text(ls_text,row1, lt_detail, lt_sorts,"[");

                    xdic lt_folder1 = new xdic();
                    lt_folder1["result"] = ls_sql;
                    w_basic_textprint main_form = new w_basic_textprint();
                    main_form.PrintingSettings = PrintingSettings;
                    main_form.Tag = lt_folder1;
                    main_form.ShowDialog();
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
        /// <summary>
        /// Whatever cfg and as_change are passed, the base check runs with a config whose state is
        /// empty and with no change value.
        /// </summary>
        public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null)
        {
            return base.VerifyCommodityInfo(rs,new xdic("state",""));
        }
        /// <summary>
        /// Adds one check on top of the base checks, which run first and can stop the action. For
        /// state 2, a stored bill paid by 提货卡 with no card number asks the user to confirm, and
        /// cancelling returns false.
        /// </summary>
        public override bool ue_CheckData(int ai_state)
        {
            bool isok = false;
            string ls_id = is_billid;
            string ls_sql = string.Empty;
            string ls_opayment = string.Empty;


            isok =base.ue_CheckData(ai_state);
            if (!isok)
                return isok;
            switch (ai_state)
            {
                case 2:
                    // The query reads the saved sell_fath row, not the values on screen, and
                    // returns 1 only when both conditions hold.
                    ls_sql = string.Format("select 1 from sell_fath where id='{0}' and ifnull(opayment,'')='提货卡' and ifnull(vipno,'')=''", SqlText(ls_id));
                    ls_opayment = zg.GetString(ls_sql);
                    if (ls_opayment != string.Empty)
                    {
                        if (MessageBox.Show("付款方式为提货卡,但录入的卡号为空，是否继续？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
                            return false;
                    }
                    break;
            }

            return isok;
        }
        /// <summary>
        /// Builds the JSON used for report printing. It holds the first header row with dw_2
        /// summary values merged in, operator fields, the client's contact details, and the detail
        /// rows under Detail. Before the rows are exported, dw_2 is sorted by tick and nd when the
        /// user has set no sort.
        /// </summary>
        public override xdic FormatToFastReportJson(object obj1, int li_startrow, int li_endrow)
        {
            string ls_type=string.Empty;
            string ls_format=string.Empty;
            string ls_code=string.Empty;
            string ls_sql=string.Empty;
            string ls_ds=string.Empty;

            string ls_billid = string.Empty;
            // Only the first exported header row is used, even when a range of rows is requested.
            xdic lt_rs = dw_1.ExportJson(li_startrow, li_endrow, "dddw=yes&exportnull=yes", "")[0];

            // ObjectList names every object of dw_2. Only objects in the summary band are copied,
            // and names shorter than two characters are skipped. An exception for any object skips
            // only that object.
            string[] ls_str = dw_2.ObjectList.Split(',');
            foreach (string str in ls_str)
            {
                if (str.Length < 2)
                    continue;
                try
                {
                    ls_type = dw_2.Describe(str + ".Band");
                    if (ls_type != "summary")
                        continue;

                    try
                    {

                        ls_format = dw_2.Describe(str + ".format");
                    }
                    catch { }
                    // A format starting with "?" or containing "general" is dropped so ToString
                    // uses the default format. For each object, a number is tried first, then a
                    // string, then the object's text.
                    if (ls_format.StartsWith("?") || ls_format.ToLower().IndexOf("general")>=0)
                        ls_format = "";
                    try
                    {
                        // A summary value is read from row 1. An empty detail or a non-numeric
                        // field makes this throw, and the code falls through to the string read
                        // and then the text read.
                        ls_type = dw_2.GetItemDouble(1, str).ToString(ls_format);
                    }
                    catch
                    {
                        try
                        {
                            ls_type = dw_2.GetItemString(1, str);
                        }
                        catch
                        {
                            try
                            {
                                ls_type = dw_2.Describe(str + ".text");
                            }
                            catch { }
                        }
                    }
                    if (str == "jjjedx" || str == "thjedx" || str == "ssjedx")
                    {
                        // These summary fields are converted from number to Chinese currency
                        // words. A value that fails to parse is skipped by the surrounding catch.
                        lt_rs[str] = CNSpell.CmycurD(decimal.Parse(ls_type));
                    }
                    else
                    {
                        // Other values have backslashes and double quotes removed before they are
                        // stored.
                        lt_rs[str] = ls_type.Replace("\\","").Replace("\"","");
                    }
                }
                catch { }
            }
            lt_rs["op_name"] = op_name;
            lt_rs["op_code"] = op_code;
            // A null verifier becomes an empty string, and billid falls back to id when the
            // exported header has no billid key.
            lt_rs["verifier"] = lt_rs["verifier"] ?? "";
            if (!lt_rs.ContainsKey("billid"))
                lt_rs["billid"] = lt_rs["id"];
            // ls_billid here holds the header's import code, which is the key looked up in
            // batch_client.
            ls_billid = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow, "import");


            //联系人电话
            ls_sql = string.Format("select linkman,phone,handset,email from batch_client where code='{0}' limit 1", SqlText(ls_billid));
            List<xdic> lt_batch_client = zg.GetSQLJSon(ls_sql) as List<xdic>;
            // limit 1 returns at most one client row, so its four contact fields are copied once.
            // With no match, the header keeps whatever these keys already held.
            foreach (xdic r in lt_batch_client)
            {
                lt_rs["linkman"] = r["linkman"];
                lt_rs["phone"] = r["phone"];
                lt_rs["handset"] = r["handset"];
                lt_rs["email"] = r["email"];
            }
            SetFasetReportJson(lt_rs,"fath");




            // Example: with both columns present, the sort string is tick A,nd A.
            if (dw_2.DataWindowColumnExists("tick"))
                ls_code += "tick A";
            if (dw_2.DataWindowColumnExists("nd"))
                ls_code += (ls_code == string.Empty ? "" : ",") + "nd A";
            // tick and nd ordering is applied only when the user has not set a sort of their own.
            if (ls_code != string.Empty && dw_2.iSort == string.Empty)
            {
                dw_2.SetSort(ls_code);
                dw_2.Sort();
            }
            List<xdic> lt_rows = null;
            // A report definition supplied as an xdic Syntax value or a str_bill_print syntax runs
            // through zg.GetProcJson with the header JSON as input. Otherwise, or when that
            // returns null, the detail rows are exported from dw_2.
            if (obj1 is xdic)
            {
                ls_ds = (obj1 as xdic).GetString("Syntax");
                if (ls_ds != string.Empty)
                    lt_rows = zg.GetProcJson(ls_ds, lt_rs);
            }
            else if (obj1 is str_bill_print)
            {
                ls_ds = (obj1 as str_bill_print).syntax;
                if (ls_ds != string.Empty)
                    lt_rows = zg.GetProcJson(ls_ds, lt_rs);

            }
            if (lt_rows == null)
                lt_rows = dw_2.ExportJson(1, dw_2.RowCount, "dddw=yes&exportnull=yes", "");
            // Detail rows are limited to the current bill's id when both sides carry an id.
            if (lt_rows.Count > 0 && lt_rows.FirstOrDefault().ContainsKey("id") && lt_rs.ContainsKey("id"))
                lt_rows = lt_rows.FindAll(row => row.GetString("id") == lt_rs.GetString("id"));
            SetFasetReportJson(lt_rows, "chi");
            // The filtered detail list goes to SetFasetReportJson as chi and is also stored under
            // the header's Detail key, which is what the method returns.
            lt_rs["Detail"] = lt_rows;
            return lt_rs;



        }
	}
}
