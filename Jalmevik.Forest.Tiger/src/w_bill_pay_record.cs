/*
 * Runs the payment record slip (付款记录单) window. The window has a card grid dw_1 over PAY_RECORD
 * rows, a list grid dw_tree, and dw_2, which holds a copy of dw_1's data for printing. A new slip
 * gets its bill number from the server and is filled in with the operator, organ and dates. Slips
 * can also be made in bulk from verified settlements that are not fully paid, or imported from an
 * Excel file. As focus moves, the dropdowns for settlement, bank code and account are filtered by
 * provider, contract and organ. Verifying first checks the window options declared in the
 * constructor, and printing goes through a template file or a server-built report before the print
 * count is recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using Sybase.DataWindow;
using DevExpress.XtraPrinting;
using g;
namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Overrides the hooks of w_basic_zgdatum for payment records. The PAY_RECORD table name, the
	/// data window objects and the bill code, type and title set here are what the inherited save,
	/// verify and query logic work with.
	/// </summary>
	class w_bill_pay_record : w_basic_zgdatum
	{
        /// <summary>
        /// Sets up the bill identity and options. is_bill_code and is_bill_title are passed to
        /// zg.GetServerBillid wherever a number is needed: in ue_addtive, in the bulk creation in
        /// RightMenuClicked and in ue_import.
        /// </summary>
        public w_bill_pay_record()
        {
            // The bill code also serves as the system-config key whose "message" value supplies
            // part of the title.
            is_bill_code = "bill_023";
            is_bill_type = "付款记录单";
            // The title is the organ code minus its first two characters plus the first two
            // characters of this bill's configured message. Substring throws if the organ code is
            // too short. Bill numbers are generated from this title, and ue_import assumes the
            // title plus six digits is ten characters long.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

            // Finds the blank row on dw_1, meaning one whose id is null or empty. ue_addtive
            // reuses such a row, and ue_import deletes it before importing.
            this.dw_1.is_FindStr = "isnull(id) or id=''";

            // Adds the verify and import menu entries to the inherited menu list. The import entry
            // leads to ue_import below.
            this.is_MenuItems += ",m_verify,m_import,";
            // Names the server procedures for verifying and rolling back a payment. They run
            // through base.ue_verify and the inherited cancel.
            is_verify_proc = "up_pay_verify";
            is_cancel_proc = "up_pay_rollback";

            this.IsDataManage = "YES";

            // Declares the options that can be set for this window. ue_verify reads InvoicePay and
            // PrePay through GetWindowConfig. It reads ContractBD straight from the window_config
            // table, and only uses it when the stored message is a number. Each checkbox option
            // defaults to NO, so these checks are off until someone turns them on.
            List<xdic> applicationConfig = new List<xdic>();
            applicationConfig.Add(new xdic("code", "InvoicePay", "title", "有发票才能付款", "type", "checkbox", "text", "有发票才能付款", "value", "有发票才能付款\tYES/有发票才能付款\tNO", "default", "NO", "tips", "有发票才能付款!"));
            applicationConfig.Add(new xdic("code", "PrePay", "title", "允许无结算单付款", "type", "checkbox", "text", "允许无结算单付款", "value", "允许无结算单付款\tYES/不允许无结算单付款\tNO", "default", "NO", "tips", "是否允许无结算单付款!"));
            applicationConfig.Add(new xdic("code", "ContractBD", "title", "保底金额提醒", "type", "text", "value","", "default", ""));
            applicationConfig.Add(new xdic("code", "remark", "title", "备注", "type", "text", "value", "", "default", ""));
            (this.appconfig[this.ClassName] as xdic)["ApplicationConfig"] = applicationConfig;
        }
        /// <summary>
        /// Adds a quick-menu panel docked on the right of panel1. Its button text matches the
        /// 付款帐户管理 case in RightMenuClicked, which reads a Button sender by its Text.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // BringToFront is called before Dock is set, so this panel is laid out ahead of the
            // other docked controls in panel1.
            var pnl = this.CreateQuickMenuPanel("付款帐户管理", false, "");
            this.panel1.Controls.Add(pnl);
            pnl.BringToFront();
            pnl.Dock = DockStyle.Right;
        }
        public override void SetDetailDataWindow()
        {
            base.SetDetailDataWindow();
            // dw_printnum becomes a child grid only when both its library list and its object are
            // set. ue_print filters it by bill id to read the print count ("degree") for the
            // reprint check.
            if (dw_printnum.LibraryList != string.Empty
                && dw_printnum.DataWindowObject != string.Empty)
                this.dw_chi.Add(dw_printnum);
        }
        protected override void OnLoad(EventArgs e)
        {
            string ls_sql = string.Empty;
            base.OnLoad(e);

            dw_1.is_Primary = "id";
            // Limits the card's query to the logged-in corporation by appending a corpid condition
            // to its SQL.
            dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql, " and corpid='" + SYS.corpid + "' ");

            // dw_2 is linked to dw_1 through id, then left out of the child list. It is still
            // filled and read by ue_print and FormatToFastReportJson.
            dw_2.is_FathColumns = "id";
            //删除验收打印图章
            dw_1.Modify("p_verify_flag.visible=0");
            //删除验收页签
            this.dw_chi.Remove(dw_2);
        }

        /// <summary>
        /// Opened by 供应商结算单's 开始付款 with the where of the payments it made (is_sql_where): they are shown at once.
        /// </summary>
        public override void LoadDataWindowData(object obj1)
        {
            // A non-empty is_sql_where runs the query straight away with an empty parameter set.
            // Otherwise the base load decides what is shown.
            if (this.is_sql_where != string.Empty)
                this.ue_query(new xdic(), null, true);
            else
                base.LoadDataWindowData(obj1);
        }

        /// <summary>
        /// 删除右锵菜单栏菜单、快捷键中选项
        /// </summary>
        /// <returns></returns>
        public override bool ue_RemoveMenu()
        {
            // Takes the sort and custom entries out of the right-click menu and the shortcuts.
            // Returning true lets the caller go on.
            this.RemoveMenu(",m_sort,m_custom,");

            return true;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void ue_initializtion()
        {
            // is_query_window is set before base.ue_initializtion runs, so the base call already
            // sees the payment query form. The settings after the base call replace any values the
            // base assigns.
            this.is_query_window = "dw_pay_record_query";
            base.ue_initializtion();
            dw_1.is_FindStr = "isnull(id) or id=''";

            this.dw_1.is_KeyColumn = "id";
            this.DSTable = "PAY_RECORD";
            this.FathTable = "PAY_RECORD";
            this.dw_1.DataWindowObject = "dw_pay_record_card";
            this.dw_tree.DataWindowObject = "dw_pay_record_list";
            // dw_2 uses the same object as dw_1, so ue_print can import dw_1's exported data into
            // it column for column.
            this.dw_2.DataWindowObject = this.dw_1.DataWindowObject;
            this.dw_2.is_FindStr = "isnull(id) or id=''";
            this.dw_1.BringToFront();
            this.dw_1.RightMenu = "复制,-,升序,降序,-,查找,导出,打印,Excel导出";
            this.dw_1.RightMoreMenu = "全部审核,全部取消,-,SQL高级检索,-,检索未付款结算单";
        }
        /// <summary>
        /// 取得默认查询语句条件
        /// </summary>
        public override string GetDefaultCondition()
        {
            // By default the query shows only unverified slips entered by the current operator.
            // For example, with FathTable PAY_RECORD and operator "li", the result is " and
            // PAY_RECORD.operator='li' and (PAY_RECORD.verifier is null or PAY_RECORD.verifier='')
            // ". op_name goes into the text unescaped.
            string ls_filter = string.Empty;
            ls_filter = string.Format(" and {0}.operator='{1}' and ({0}.verifier is null or {0}.verifier='') ", this.FathTable, this.op_name);
            return ls_filter;
        }

        /// <summary>
        /// 新增票据头记录
        /// </summary>
        public override bool ue_addtive()
        {
            // Adds a new slip header. The base add must succeed first, and the bill type, title
            // and code must all be non-empty.
            string ls_billid = string.Empty;

            if (!base.ue_addtive())
                return false;

            if (this.is_bill_type == string.Empty || this.is_bill_title == string.Empty
                || this.is_bill_code == string.Empty)
                return false;

            // A blank row left from an earlier add is reused. A new row is inserted at the end
            // only when FindRow returns 0 or a negative value, that is, when there is no such row
            // or the search failed.
            int na = this.dw_1.FindRow("(isnull(id) or id='')", 1, this.dw_1.RowCount);
            if (na <= 0)
                na = this.dw_1.InsertRow(0);
            // The list scrolls to the same row number. This assumes dw_tree and dw_1 number their
            // rows alike.
            this.dw_tree.ScrollToRow(na);

            this.dw_1.SetRedrawOff();
            int nn = na;
            // il_CurrentRow is set so that the later SetItem calls, which use il_CurrentRow rather
            // than na, write to the same new row.
            dw_1.il_CurrentRow = na;
            this.dw_1.SetItemString(na, "organ_code", SYS.organ_code);
            this.dw_1.SetItemString(na, "bill_type", is_bill_type);

            // The bill number comes from the server. If it is empty, the add stops after the row
            // is already inserted, with organ and type set, and redraw turned back on.
            ls_billid = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
            if (ls_billid == string.Empty)
            {
                this.dw_1.SetRedrawOn();
                MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                return false;
            }
            // The number from the server is stored only after it has been checked to be non-empty.
            // The row keeps an empty id until then, so the blank-row search still finds it.
            this.dw_1.SetItemString(na, "id", ls_billid);
            // The optional columns are filled only where the card object has them. The operator
            // name is cut to its first 10 characters, so a 12-character name keeps only its first
            // 10, and a shorter one is kept whole.
            if (this.dw_1.DataWindowColumnExists("operator"))
                this.dw_1.SetItemString(nn, "operator", this.op_name.Substring(0, this.op_name.Length > 10 ? 10 : this.op_name.Length));
            if (this.dw_1.DataWindowColumnExists("recdate"))
                this.dw_1.SetItemDateTime(dw_1.il_CurrentRow, "recdate", DateTime.Now);
            if (this.dw_1.DataWindowColumnExists("busdate"))
                this.dw_1.SetItemDateTime(dw_1.il_CurrentRow, "busdate", DateTime.Today);
            // The cursor is put on provider. Focusing that column leads dw_1_ItemFocusChanged to
            // load the balaid dropdown if it is still empty.
            this.dw_1.SetColumn("provider");
            this.dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            // ue_refresh runs while redraw is still off, and redraw is turned back on only
            // afterwards.
            this.ue_refresh();
            this.dw_1.Focus();
            this.dw_1.SetRedrawOn();
            this.dw_1.Focus();
            return true;
        }
        /// <summary>
        /// 卡片焦点发生改变时操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            DataWindowChild li_child = null;
            string ls_filter = string.Empty;
            string ls_pro = string.Empty;
            string ls_contract = string.Empty;
            string ls_organ = string.Empty;
            string ls_branch = string.Empty;

            // Does nothing without a current row or before the row has a bill id. A half-made row
            // from a failed ue_addtive therefore never filters the dropdowns.
            if (this.dw_1.il_CurrentRow <= 0)
                return;
            string ls_id = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
                return;

            // While ib_verify is set, no dropdown is reloaded or filtered, and the base handler is
            // not called either.
            if (this.ib_verify)
                return;
            switch (e.ColumnName)
            {
                // Entering provider loads the settlement dropdown from the server once. Once the
                // child has any rows, it is not fetched again here.
                case "provider":
                    li_child = this.dw_1.GetChild("balaid");
                    if (li_child.RowCount <= 0)
                        this.DataWindowChildLoadInfo(null, this.dw_1, "balaid", "server", "yes", "no");
                    break;
                // Limits the settlement choices to the row's provider and contract, to organs in
                // the login organ's group, and to settlements with an outstanding amount.
                case "balaid":
                    li_child = this.dw_1.GetChild(e.ColumnName);
                    ls_pro = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                    ls_contract = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "contractid") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "contractid");
                    ls_organ = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
                    // Builds a quoted list of the codes of every organ whose code, branch_id or
                    // centerid equals SYS.organ. For example, with codes A01 and A02 the result is
                    // 'A01','A02'. If no organ matches, the result is '', and the in() test then
                    // matches only organ codes that are empty.
                    ls_branch = "'" + string.Join("','", SYS.__sys_organ.
                        FindAll(row => (row.GetString("code") == SYS.organ)
                            || (row.GetString("branch_id") == SYS.organ)
                            || (row.GetString("centerid") == SYS.organ)).
                        Select(row => row.GetString("code"))) + "'";
                    // Placeholder {3} takes ls_branch. The last test keeps a settlement only while
                    // sum_bala minus sum_fee differs from sum_pay. For example, 1000 - 50 with 950
                    // paid is hidden, but with 300 paid it stays.
                    ls_filter = string.Format("provider='{0}' and contractid='{1}' and organ_code in({3}) and (sum_bala - sum_fee <> sum_pay)", ls_pro, ls_contract, ls_organ,ls_branch);
                    break;
                // Bank codes are matched on organ prefix. Row organ 0101 keeps entries whose organ
                // starts with 0101.
                case "bank_code":
                    ls_organ = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
                    ls_filter = string.Format("organ like '{0}%'", ls_organ);
                    li_child = this.dw_1.GetChild("bank_code");
                    li_child.SetFilter(ls_filter);
                    li_child.Filter();
                    // If the row's organ matches no entries, the filter falls back to the prefix
                    // of the login organ code. ls_filter still holds the first filter, so the
                    // common step after the switch applies that first filter again.
                    if (li_child.RowCount <= 0)
                    {
                        ls_filter = string.Format("organ like '{0}%'", this.SYS.organ_code);
                        li_child.SetFilter(ls_filter);
                        li_child.Filter();
                    }
                    break;
                // The provider filter built here is applied in the common step after the switch.
                // The Filter call just below runs with whatever filter the child already had.
                case "account":
                    ls_pro = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                    ls_filter = "provider='" + ls_pro + "'";
                    li_child = this.dw_1.GetChild("account");
                    li_child.Filter();
                    break;
                // For any other column, the base handler runs, and the method then returns without
                // the common filtering step.
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    return;
            }
            // Shared final step for the balaid, bank_code and account cases: applies ls_filter to
            // the child picked in the switch.
            if (ls_filter != string.Empty)
            {
                li_child.SetFilter(ls_filter);
                li_child.Filter();
            }
        }
        /// <summary>
        /// 付款帐户取其下拉列表中的帐户 (同借款、收入等单据)
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            // The base handler always runs first. The check below applies only to bank_code edits
            // the base has not already rejected.
            base.dw_1_ItemChanged(sender, e);
            if (e.ColumnName != "bank_code" || e.Action == ItemChangedAction.Reject)
                return;
            DataWindowChild li_child = this.dw_1.GetChild(e.ColumnName);
            // The entered code must exist among the rows currently in the bank_code dropdown,
            // which may be filtered by organ. Otherwise the edit is rejected with an error
            // message.
            if (li_child.FindRow("code='" + e.Data + "'", 1, li_child.RowCount) <= 0)
            {
                MsgBox.ShowError("无效的付款帐户!");
                e.Action = ItemChangedAction.Reject;
            }
        }
        /// <summary>
        /// dw_tree 行焦点切换时触发
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            string ls_billid = string.Empty;
            string ls_sql = string.Empty;
            string ls_result = string.Empty;
            DataWindowChild li_chi = null;
            string ls_pro = string.Empty;
            try
            {
                // Ignores an empty list and row numbers below 1, so the base handler and the
                // dropdown loading never see them.
                if (this.dw_tree.RowCount <= 0)
                    return;

                if (e.RowNumber <= 0)
                    return;

                // The base handler runs first. The provider is then read from dw_1 at the same row
                // number as the list row.
                base.dw_tree_RowFocusChanged(sender, e);

                // The settlement dropdown is narrowed to this row's provider. Rows with no
                // provider leave it as it is.
                ls_pro = this.dw_1.IsItemNull(e.RowNumber, "provider") ? string.Empty : this.dw_1.GetItemString(e.RowNumber, "provider");
                if (ls_pro == string.Empty)
                    return;
                li_chi = this.dw_1.GetChild("balaid");
                ls_sql = string.Format("provider='{0}'", ls_pro);
                li_chi.SetFilter(ls_sql);
                li_chi.Filter();
                // If the loaded settlements hold none for this provider, they are fetched from the
                // server. The child's own SELECT is used with an escaped provider condition added,
                // and the result is imported into the child.
                if (li_chi.RowCount <= 0)
                {
                    // Any error while loading is caught and ignored, so a failed fetch leaves the
                    // dropdown as it was without a message.
                    ls_sql = li_chi.Describe("DataWindow.Table.Select");
                    ls_sql = base_function.gf_add_where(ls_sql, " and balance_fath.provider='" + SqlEscape(ls_pro) + "'");
                    ls_result = zg.GetSQLResult(ls_sql);
                    li_chi.ImportString(ls_result, FileSaveAsType.Text);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 审核
        /// </summary>
        public override bool ue_verify()
        {
            // Runs this window's checks before the base verify. Each check is skipped while
            // ib_verify is set, and any failed check stops the verify before the server procedure
            // runs.
            string ls_message = string.Empty;
            string ls_sql = string.Empty;
            string ls_sum = string.Empty;
            string ls_pro = string.Empty;

            // A payment names the settlement it pays unless 允许无结算单付款 (PrePay) is set.
            if (!this.ib_verify && this.GetWindowConfig("PrePay", "message", "NO") != "YES" && (this.dw_1.IsItemNull(dw_1.il_CurrentRow, "balaid") || this.dw_1.GetItemString(dw_1.il_CurrentRow, "balaid") == string.Empty))
            {
                MsgBox.ShowError("不允许无结算单付款!");
                return false;
            }
            // With 有发票才能付款 (InvoicePay) the settlement paid has its invoice (税票记录单) recorded.
            string ls_balaid = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "balaid") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "balaid");
            if (!this.ib_verify && this.GetWindowConfig("InvoicePay", "message", "NO") == "YES" && this.zg.GetString(string.Format("select 1 from balance_fath where id='{0}' and sum_invoice>0", SqlEscape(ls_balaid))) == string.Empty)
            {
                MsgBox.ShowError("有发票才能付款!");
                return false;
            }

            //已供应商应付款余额小于保底金额，确认是否付款
            ls_sql = "select message from window_config where `window`='w_bill_pay_record' and code='ContractBD'";
            ls_message = this.zg.GetString(ls_sql);
            // Compares the provider's outstanding payable with the configured minimum and asks
            // before paying below it. For example, with a minimum of 5000 and sum(occur_sum -
            // sum_paid) of 3200, the user is asked. Answering anything but Yes cancels the verify.
            if (!this.ib_verify && ls_message!=string.Empty && base_function.IsNumber(ls_message))
            {
                ls_pro = this.dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                if (ls_pro != string.Empty)
                {
                    ls_sql = string.Format("select sum(occur_sum - sum_paid) from account_prov where provider='{0}' ", SqlEscape(ls_pro));
                    ls_sum = this.zg.GetString(ls_sql);
                    decimal ld_sum;
                    // When the sum is empty, as with no account_prov rows, or cannot be parsed,
                    // TryParse leaves ld_sum at 0. A positive minimum then always triggers the
                    // question.
                    decimal.TryParse(ls_sum, out ld_sum);
                    if (ld_sum < decimal.Parse(ls_message))
                    {
                        if (MsgBox.AnswerYesNo("供应商应付款余额(" + ls_sum + ")低于保底金额!\r\n是否继续付款?") != System.Windows.Forms.DialogResult.Yes)
                            return false;
                    }
                }
            }

            // The configured verify procedure runs through the base class. Its failure is passed
            // straight back as false.
            if (!base.ue_verify())
                return false;
            // This local connection hides the zg field. ConnectToServer fills it, and the
            // settlement dropdown is then fetched again so that it shows the amounts as they stand
            // after the verify.
            IForestConnection zg = null;
            this.ConnectToServer(ref zg, "");
            this.dw_1.DataWindowChildRemoteRetrieve(zg, "balaid");
            return true;
        }
        public override string GetQuickQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
        {
            // Quick lookups in this window search providers through the shared provider query
            // helper.
            return this.GetProviderQueryString(zg1, as_info, ref as_barcode, ref ab_choose, ref as_errmsg);
        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            string sqlcondition = string.Empty;
            string ls_pro = string.Empty;

            // Full-width spaces are turned into normal spaces before trimming. A value of only
            // such spaces therefore adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            // An empty item or value returns an empty string, which adds nothing to the WHERE
            // clause.
            if (ls_item == string.Empty || ls_value == string.Empty)
                return sqlcondition;
            switch (ls_item.ToLower())
            {
                case "busdate1":
                    sqlcondition = string.Format(" and pay_record.busdate>='{0}' ", SqlEscape(ls_value));
                    break;
                case "busdate2":
                    sqlcondition = string.Format(" and pay_record.busdate<='{0}' ", SqlEscape(ls_value));
                    break;
                case "recdate1":
                    sqlcondition = string.Format(" and pay_record.recdate>='{0}' ", SqlEscape(ls_value));
                    break;
                // The end date for recdate is compared against the next day, so every recdate on
                // the end day itself, whatever its time, is kept.
                case "recdate2":
                    sqlcondition = string.Format(" and pay_record.recdate<date_add('{0}',interval 1 day) ", SqlEscape(ls_value));
                    break;
                case "verifier":
                    // The verifier condition is built by the base class.
                    sqlcondition = base.AddCondition(ls_item, ls_value);
                    break;
                case "is_bill_type":
                    sqlcondition = string.Format(" and pay_record.bill_type='{0}' ", SqlEscape(ls_value));
                    break;
                default:
                    // Any other item is accepted only if dw_1 has a column of that name. It then
                    // becomes a contains match, so provider with value 01 gives " and
                    // pay_record.provider like '%01%' ".
                    if (this.dw_1.DataWindowColumnExists(ls_item))
                    {
                        sqlcondition = string.Format(" and pay_record.{1} like '%{0}%' ", SqlEscape(ls_value), ls_item);
                    }
                    break;
            }
            return sqlcondition;
        }
        /// <summary>
        /// Escapes a value for a quoted SQL literal by doubling backslashes and single quotes.
        /// O'Neil becomes O''Neil and a\b becomes a\\b. A null value is returned as null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        /// <summary>
        /// 右键菜单功能
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_item = string.Empty;
            string ls_sql = string.Empty;
            List<xdic> list = null;
            xdic p = new xdic();
            StringBuilder ls_sb = new StringBuilder();
            // The menu item can come as a plain string, a menu item or a quick-menu button. Each
            // is resolved to its text, and an unknown sender leaves the text empty, which goes to
            // the base handler.
            if (sender is string)
            {
                ls_item = sender as string;
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem ll_item = sender as ToolStripMenuItem;
                ls_item = ll_item.Text;
            }
            else if (sender is Button)
            {
                ls_item = (sender as Button).Text; // a quick-menu button
            }
            switch (ls_item)
            {
                case "检索未付款结算单":
                    // Lists verified settlements of the login organ whose sum_bala - sum_fee -
                    // sum_pay is not zero, together with the provider's bank and account, for the
                    // user to pick and pay.
                    ls_sql = string.Format(
@"SELECT
	BALANCE_FATH.CORPID,
	BALANCE_FATH.ID,
	BALANCE_FATH.CONTRACTID,
	BALANCE_FATH.PROVIDER,
	BALANCE_FATH.ZGCODE,
	BALANCE_FATH.STARTDATE,
	BALANCE_FATH.ENDDATE,
	BALANCE_FATH.BUSDATE,
	BALANCE_FATH.SELL_COST,
	BALANCE_FATH.SELL_ADJUST,
	BALANCE_FATH.SELL_PRICE,
	BALANCE_FATH.LOSE_COST,
	BALANCE_FATH.STOCK_COST,
	BALANCE_FATH.SUM_BALA,
	BALANCE_FATH.SUM_FEE,
	BALANCE_FATH.SUM_INVOICE,
	BALANCE_FATH.SUM_PAY,
	BALANCE_FATH.PAY_MONEY,
	BALANCE_FATH.MANAGER,
	BALANCE_FATH.OPERATOR,
	BALANCE_FATH.VERIFIER,
	BALANCE_FATH.TREASURER,
	BALANCE_FATH.RECDATE,
	BALANCE_FATH.VER_DATE,
	BALANCE_FATH.TRE_DATE,
	BALANCE_FATH.PAYDATE,
	BALANCE_FATH.REMARK,
	BALANCE_FATH.ORGAN,
	BALANCE_FATH.ORGAN_CODE,
	PROVIDER.BANK,
	PROVIDER.ACCOUNT 
FROM BALANCE_FATH,PROVIDER
where balance_fath.provider=provider.code
	and (not isnull(balance_fath.verifier)) 
	and (balance_fath.SUM_BALA - balance_fath.SUM_FEE - balance_fath.SUM_PAY)<>0 
	and balance_fath.organ_code='{0}'", SYS.organ_code);

                    // The rows go to the multiple-choice dialog under "list", shown with
                    // dw_balaid_choose. The dialog returns its rows in Tag, where chosen rows
                    // carry ifchoosed = 1.
                    list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    p["dataobject"] = "dw_balaid_choose";
                    p["list"] = list;
                    w_basic_multiple_choose lw_choose = new w_basic_multiple_choose();
                    lw_choose.is_LibraryList = this.is_LibraryList;
                    lw_choose.is_corpid = SYS.corpid;

                    lw_choose.Tag = p;
                    // Cancelling the dialog, or getting no list back, leaves the card unchanged.
                    if (lw_choose.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;
                    list = lw_choose.Tag as List<xdic>;
                    if (list == null)
                        return;
                    // Redraw is turned off for the batch. The finally block turns it back on on
                    // every path, including the early return when nothing was chosen.
                    this.dw_1.SetRedrawOff();
                    try
                    {
                        // Only the ticked rows are turned into payments.
                        List<xdic> dics = list.FindAll(row => row.GetInt32("ifchoosed") == 1);
                        if (dics == null || dics.Count <= 0)
                            return;
                        // Rebuilds each settlement row as a new payment slip. The settlement id
                        // moves to balaid, the business date becomes today, bank code, verifier
                        // and treasurer are cleared, and the operator is set to the current user.
                        foreach (var item in dics)
                        {
                            // Drops these settlement fields so they are not imported into the
                            // payment card.
                            item.Remove("nd");
                            item.Remove("ver_date");
                            item.Remove("tre_date");
                            //指定id　为了防止页签id冲突
                            item["balaid"] = item.GetString("id");
                            //复制此行，时间需要重付值为当天。其他时间不变
                            item["busdate"] = DateTime.Today;
                            // The amount to pay is whatever remains open. For example, sum_bala
                            // 1000, sum_fee 50 and sum_pay 300 give a sum_pay of 650 on the new
                            // slip.
                            item["sum_pay"] = item.GetDecimal("sum_bala") - item.GetDecimal("sum_fee") - item.GetDecimal("sum_pay");
                            //默认值付款帐户设为空。需要手工选择。
                            item["bank_code"] = "";
                            item["operator"] = op_name;
                            item["verifier"] = "";
                            item["treasurer"] = "";
                            item["pay_fee"] = 0;
                            item["bill_type"] = "付款记录单";
                            // Each selected settlement becomes its own slip with its own server
                            // bill number; an empty number from a failed request stops the import.
                            string ls_newid = zg.GetServerBillid(SYS.corpid, this.is_bill_code, this.is_bill_title);
                            if (ls_newid == string.Empty) throw new Exception("获取票据号失败:" + zg.ErrorMessage);
                            item["id"] = ls_newid;
                        }
                        // Blank rows are removed just before the import, so the card keeps only
                        // real slips together with the new ones.
                        this.dw_1.DeleteEmptyRow("");
                        // Import happens only after every row has a number. If any request throws,
                        // nothing is added to the card and the error is shown.
                        this.dw_1.ImportJson(dics);
                    }
                    catch (Exception ex)
                    {
                        MsgBox.ShowError(ex.Message);
                    }
                    finally
                    {
                        this.dw_1.SetRedrawOn();
                    }
                    break;
                case "付款帐户管理":
                    ls_sql = string.Format("select * from sys_finance where corpid='{0}'", SYS.corpid, SYS.organ_code);
                    // Loads the corporation's finance accounts into the w_basic_edition window.
                    // oFunc and sFunc are passed to it as callbacks, and its Tag returns the
                    // edited list.
                    list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    w_basic_edition line = new w_basic_edition();
                    line.is_corpid = SYS.corpid;
                    line.is_LibraryList = is_LibraryList;
                    line.DataWindowObject = "dw_sys_finance";
                    line.FormTitle = "修改前,请了解修改规则";
                    line.oFunc = oFunc;
                    line.sFunc = sFunc;
                    line.Tag = list;
                    if (line.ShowDialog() != DialogResult.OK) return;
                    list = line.Tag as List<xdic>;
                    if (list == null)
                        return;
                    // The condition 1<>1 matches no row, so this DELETE removes nothing. What gets
                    // stored comes from the statement built below.
                    ls_sql = string.Format("delete from sys_finance where corpid='{0}' and organ='{1}' and 1<>1;", SYS.corpid, SYS.organ_code);
                    ls_sb.AppendLine(ls_sql);
                    //生成插入代码
                    if (list != null && list.Count > 0)
                    {
                        // Builds statements in ForestJson.to_sql's "replace" mode for the listed
                        // sys_finance columns. It runs only when the list has rows.
                        ls_sql = ForestJson.to_sql(list, "sys_finance", "replace", "corpid,organ,type,code,name,bank,corporation,account,manager,crdate,remark");
                        ls_sb.AppendLine(ls_sql);
                    }
                    // Both statements run in one transaction. A failure shows the server error,
                    // and success shows a confirmation.
                    if (!zg.ExecuteSQLTransaction(ls_sb.ToString()))
                    {
                        MsgBox.ShowError("数据保存失败:" + zg.ErrorMessage);
                        return;
                    }
                    MsgBox.Show("数据保存成功!");
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
        /// <summary>
        /// Callback for the account editor. It makes the editor's data window read-only and returns
        /// null.
        /// </summary>
        private object oFunc(object sender, object obj)
        {
            n_dwobject dw = sender as n_dwobject;
            if (dw != null)
            {
                dw.SetRedrawOff();
                dw.Modify("DataWindow.readonly=yes");
                dw.SetRedrawOn();
            }
            return null;
        }
        /// <summary>
        /// Callback that adds or edits one finance account for the account editor. A null obj means
        /// a new account, and any other value is the row being edited.
        /// </summary>
        private object sFunc(object sender, object obj)
        {
            string li_operator = string.Empty;
            n_dwobject dw = sender as n_dwobject;
            xdic p = obj as xdic;
            int rn = 0;
            string js = string.Empty;
            string tmpFile = string.Empty;
            if (p == null)
                li_operator = "new";
            else
                li_operator = "edit";

            // Writes the two account types as dropdown data in the temp folder, in the file named
            // d_dddw_finance_type.txt. WriteAllText throws if that folder does not exist.
            List<xdic> dics = new List<xdic>();
            dics.Add(new xdic("code", "现金帐户", "name", "现金帐户"));
            dics.Add(new xdic("code", "银行帐户", "name", "银行帐户"));
            js = ForestJson.to_result(dics, "ALL");
            tmpFile = Jalmevik.NoName.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\d_dddw_finance_type.txt";
            File.WriteAllText(tmpFile, js);

            // Opens the card editor with the row being edited, or null for a new one. Cancelling,
            // or getting back an empty list, changes nothing.
            w_basic_editcard lw_edit = new w_basic_editcard();
            lw_edit.is_LibraryList = this.is_LibraryList;
            lw_edit.DataWindowObject = "dw_sys_finance_edition";
            lw_edit.is_corpid = SYS.corpid;
            lw_edit.Tag = p;
            if (lw_edit.ShowDialog() != DialogResult.OK)
                return null;
            List<xdic> list = lw_edit.Tag as List<xdic>;
            if (list == null || list.Count <= 0)
                return null;
            dw.SetRedrawOff();
            // New accounts are stamped with the corporation and appended. An edit updates the
            // editor's current row from the first returned item, matched on code.
            if (li_operator == "new")
            {
                foreach (xdic it in list)
                    it["corpid"] = SYS.corpid;
                dw.ImportJson(list);
            }
            else
            {
                rn = dw.il_CurrentRow;
                dw.UpdateFromJson(list[0], "code", "", "", rn, rn);
            }
            dw.SetRedrawOn();
            return null;
        }
        public override void dw_1_DoubleClick(object sender, EventArgs e)
        {
            string ls_dw = string.Empty;
            string ls_sql = string.Empty;
            string ls_result = string.Empty;
            string ls_filter = string.Empty;
            string li_type = "proc";

            // Acts on the object under the mouse. An unnamed object does nothing.
            ObjectAtPointer lpoa_which = dw_1.ObjectUnderMouse;
            string li_object_name = lpoa_which.Gob.Name;

            if (li_object_name == string.Empty) return;
            switch (li_object_name)
            {
                case "t_printinfo"://从基础数据调取打印格式
                    ls_dw = "dw_bill_printinfo";
                    // li_type is always "select" here, so the inner switch runs the query. The
                    // default case returns only for other values.
                    li_type = "select";
                    if (is_billid == string.Empty) return;
                    // Shows the print-format record for is_billid. The query is
                    // dw_bill_printinfo's own SELECT with a bill_print.id condition, run on the
                    // server, and nothing is shown when is_billid is empty.
                    ls_filter = string.Format(" and bill_print.id='{0}' ", is_billid);
                    switch (li_type)
                    {
                        case "select":
                            DataStore lds_detail = new DataStore();
                            lds_detail.LibraryList = is_LibraryList;
                            lds_detail.DataWindowObject = ls_dw;
                            ls_sql = lds_detail.Describe("DataWindow.Table.Select");
                            ls_sql = base_function.gf_add_where(ls_sql, ls_filter);
                            ls_result = zg.GetSQLResult(ls_sql);
                            lds_detail.Dispose();
                            break;
                        default:
                            return;
                    }
                    // The fetched text is handed to a fixed-size detail window as as_data and
                    // shown modally.
                    w_basic_showdetail lw_detail = new w_basic_showdetail();
                    lw_detail.LibraryList = this.is_LibraryList;
                    lw_detail.is_corpid = SYS.corpid;
                    lw_detail.DataWindowObject = ls_dw;
                    lw_detail.as_data = ls_result;
                    lw_detail.Width = 750;
                    lw_detail.Height = 350;
                    lw_detail.ShowDialog();

                    break;
                default:
                    // Any other object copies to the clipboard on double click, then the base
                    // handler runs.
                    this.dw_1.OnDoubleClickClipboard = true;
                    base.dw_1_DoubleClick(sender, e);//复原
                    break;
            }
        }
        /// <summary>
        /// 打印票据
        /// </summary>
        public override bool ue_print(IForestConnection zg1, string as_billid, bool ab_preview, ref bool ab_contiue, object sPrint = null, string as_print_type = "", string as_cxfs = "")
        {
            // Prints or previews one bill. It checks the rights, builds the output from a template
            // file, or from the server when no such file exists, shows or prints it, and records
            // the print count. ab_contiue is set to true only when a rights check fails.
            string ls_filter = string.Empty;
            int li_times = 0;
            int ll_row = 1;
            string ls_print_mode = "datawindow";
            string ls_corpid = string.Empty;
            xdic text_result = null;
            string ls_text = string.Empty;
            string ls_verifier = string.Empty;
            string ls_format = string.Empty;
            str_bill_print lstr_print = null;
            string ls_sort = string.Empty;
            string ls_data = string.Empty;

            // The format can be a code string or a str_bill_print. For the latter, an existing
            // tmpFile takes the place of its code.
            if (sPrint is string)
            {
                ls_format = sPrint as string;
            }
            else if (sPrint is str_bill_print)
            {
                lstr_print = sPrint as str_bill_print;
                ls_format = lstr_print.code;
                if (lstr_print.tmpFile != null && lstr_print.tmpFile != string.Empty && File.Exists(lstr_print.tmpFile))
                    ls_format = lstr_print.tmpFile;
            }
            // dw_main must have a current row, because the print count is written back to that row
            // at the end.
            if (dw_main.il_CurrentRow < 1)
                return false;

            bool lb_ok = false;
            string ls_file = string.Empty;
            // dw_2 gets a fresh copy of dw_1's data. ResetUpdateStatus makes sure the copied rows
            // are not saved as new records.
            if (this.dw_2.DataWindowObject == "")
                this.dw_2.DataWindowObject = this.dw_1.DataWindowObject;
            ls_data = this.dw_1.Describe("DataWindow.Data");
            this.dw_2.Reset();
            // Text of 5 characters or fewer is not imported, which leaves dw_2 empty after the
            // Reset.
            if (ls_data.Length > 5)
                this.dw_2.ImportString(ls_data, FileSaveAsType.Text);
            this.dw_2.ResetUpdateStatus();
            // The corporation comes from the first row of the query form when it has a corpid
            // column. In shop mode a bill cannot be printed without it.
            if (this.dw_query.LibraryList != string.Empty && this.dw_query.DataWindowObject != string.Empty
                && this.dw_query.DataWindowColumnExists("corpid") && this.dw_query.RowCount > 0)
                ls_corpid = this.dw_query.IsItemNull(1, "corpid") ? string.Empty : this.dw_query.GetItemString(1, "corpid");
            if (is_ShopWindow == "yes" && ls_corpid == string.Empty)
                return false;

            if (ls_format != string.Empty)
            {
                // A colon after the first character marks a full path, such as a drive path, which
                // is used as given. Otherwise the print type picks an .xls, .txt or .frx file
                // under bill_print for the login organ.
                if (ls_format.IndexOf(":") > 0)
                {
                    ls_file = ls_format;
                }
                else
                {
                    // Any other print type leaves ls_file empty. File.Exists then fails, and the
                    // bill is built on the server.
                    switch (as_print_type.ToUpper())
                    {
                        case "EXCEL":
                        case "XLS":
                            ls_file = Jalmevik.NoName.ApplicationPath + "\\bill_print\\" + SYS.organ_code + "\\" + ls_format + ".xls";
                            break;
                        case "TEXT":
                        case "TXT":
                            ls_file = Jalmevik.NoName.ApplicationPath + "\\bill_print\\" + SYS.organ_code + "\\" + ls_format + ".txt";
                            break;
                        case "FASTREPORT":
                            ls_file = Jalmevik.NoName.ApplicationPath + "\\bill_print\\" + SYS.organ_code + "\\" + ls_format + ".frx";
                            break;
                    }
                }
            }
            string ls_psr = string.Empty;
            // An empty bill id stops the print before any rights check.
            string ls_billid = as_billid;
            if (ls_billid == string.Empty)
                return false;

            //检查重打权限
            this.dw_printnum.SetRedrawOff();
            // The print-count grid is filtered to this bill. If it has already been printed
            // (degree > 0) and the user lacks the RP right, the print is refused.
            ls_filter = string.Format("id='{0}'", as_billid);
            this.dw_printnum.SetFilter(ls_filter);
            this.dw_printnum.Filter();
            if (this.dw_printnum.RowCount > 0)
            {
                li_times = this.dw_printnum.IsItemNull(ll_row, "degree") ? 0 : (int)this.dw_printnum.GetItemDouble(ll_row, "degree");
                if (li_times > 0 && !uf_pur("RP"))
                {
                    MsgBox.ShowError("无票据重打权限!");
                    ab_contiue = true;
                    return false;
                }
            }
            this.dw_printnum.SetRedrawOn();

            //检查未审核打印权限
            ll_row = this.dw_1.FindRow(string.Format("id='{0}'", ls_billid), 1, this.dw_1.RowCount);
            // An unverified bill needs the PV right. The row is searched by id, and a bill missing
            // from dw_1 has no verifier read here.
            ls_verifier = this.dw_1.IsItemNull(ll_row, "verifier") ? string.Empty : this.dw_1.GetItemString(ll_row, "verifier");
            if (ls_verifier == string.Empty && !uf_pur("PV"))
            {
                MsgBox.ShowError("无票据未审核打印权限!");
                ab_contiue = true;
                return false;
            }
            // Every path counts as one print unless a preview window later reports its own count.
            li_times = 1;
            u_infobox.setinfo("正在生成打印格式,请稍候......");
            // When the template file exists, its extension decides the print mode and the
            // formatter. Otherwise the server builds a .psr report.
            if (File.Exists(ls_file))
            {
                if (ls_file.EndsWith(".xls"))
                {
                    ls_print_mode = "excel";
                    lb_ok = false;
                    ll_row = this.dw_1.FindRow(string.Format("id='{0}'", ls_billid), 1, this.dw_1.RowCount);
                    if (ll_row > 0)
                    {
                        this.dw_1.ScrollToRow(ll_row);
                        // dw_2 is sorted by tick, then nd, if it has them and no sort is set yet,
                        // so the detail lines keep a stable order in the output.
                        if (this.dw_2.DataWindowColumnExists("tick")) ls_sort += "tick A";
                        if (this.dw_2.DataWindowColumnExists("nd")) ls_sort += (ls_sort == string.Empty ? "" : ",") + "nd A";
                        if (ls_sort != string.Empty && this.dw_2.iSort == string.Empty)
                        {
                            this.dw_2.SetSort(ls_sort);
                            this.dw_2.Sort();
                        }
                        // Fills the Excel template into the shared print component spc. It fails
                        // with Errmsg when formatting does not succeed.
                        lb_ok = FormatBillToExcel(spc, this.dw_1, this.dw_2, ls_billid, ls_file);
                        if (!lb_ok)
                        {
                            MessageBox.Show("生成打印文件失败1!" + Errmsg);
                            return false;
                        }
                    }
                }
                else if (ls_file.EndsWith(".txt"))
                {
                    ls_print_mode = "text";
                    ll_row = this.dw_1.FindRow(string.Format("id='{0}'", ls_billid), 1, this.dw_1.RowCount);
                    if (ll_row > 0)
                    {
                        this.dw_1.ScrollToRow(ll_row);
                        // The text formatter returns a result holder whose "result" entry is the
                        // text later sent to WinPrint.
                        text_result = FormatBillToText(this.dw_1, this.dw_2, ll_row, ls_file) as xdic;
                        if (text_result == null)
                        {
                            MessageBox.Show("生成打印文件失败2!" + Errmsg);
                            return false;
                        }
                    }
                }
                else if (ls_file.EndsWith(".frx"))
                {
                    ls_print_mode = "FastReport";
                    lb_ok = false;
                    ll_row = this.dw_1.FindRow(string.Format("id='{0}'", ls_billid), 1, this.dw_1.RowCount);
                    if (ll_row > 0)
                    {
                        this.dw_1.ScrollToRow(ll_row);
                        // dw_2 is filtered to this bill so the FastReport detail holds only its
                        // lines.
                        this.dw_2.SetFilter("id='" + ls_billid + "'");
                        this.dw_2.Filter();
                        xdic report_json = FormatToFastReportJson(lstr_print, ll_row, ll_row);
                        // A str_bill_print whose syntax is an XML document longer than 100
                        // characters is written to a temp .frx file named from the current ticks,
                        // and that file is used in place of the template.
                        if (lstr_print != null && lstr_print.syntax != string.Empty && lstr_print.syntax.Length > 100 && lstr_print.syntax.StartsWith("<?xml version"))
                        {
                            ls_file = Jalmevik.NoName.ApplicationPath + "\\temp\\" + DateTime.Now.Ticks.ToString() + ".frx";
                            File.WriteAllText(ls_file, lstr_print.syntax, Encoding.Default);
                        }
                        // Builds the report from the JSON and the .frx file. A null result stops
                        // the print with Errmsg.
                        object report = CreateFastReportFromJson(report_json, ls_file, false, false);
                        if (report == null)
                        {
                            MessageBox.Show("生成打印文件失败1!" + Errmsg);
                            return false;
                        }
                    }
                }
            }
            else
            {
                // Server printing connects first when no connection was passed in. Shop mode sends
                // the window name with is_print_id, while other modes fall back to the window name
                // when is_print_id is empty.
                if (zg1 == null && !ConnectToServer(ref zg1, ls_corpid))
                    return false;
                if (is_ShopWindow == "yes")
                    lb_ok = zg1.PrintBill(WindowName, DSTable, is_print_id, ls_billid);
                else
                    lb_ok = zg1.PrintBill(is_print_id == string.Empty ? WindowName : is_print_id, DSTable, "", SYS.corpid, ls_billid);
                if (!lb_ok)
                {
                    u_infobox.setinfo("");
                    MessageBox.Show("数据查询失败:" + zg1.ErrorMessage);
                    return false;
                }
                // The server print is expected to leave a report file named after the bill in
                // RepoPrint. If it is missing, the print fails.
                ls_psr = Jalmevik.NoName.ApplicationPath + "\\RepoPrint\\" + ls_billid + ".psr";
                if (!File.Exists(ls_psr))
                {
                    MessageBox.Show("生成打印文件失败3!");
                    return false;
                }
            }
            u_infobox.setinfo("");

            // Starts as OK, so printing without a preview goes straight to printing.
            DialogResult lr_result = DialogResult.OK;
            switch (ls_print_mode)
            {
                // Preview shows the .psr report in w_basic_print. Direct printing loads it into
                // dw_print with the orientation, paper size and printer from PrintingSettings, and
                // any error there counts as Cancel.
                case "datawindow":
                    if (ab_preview)
                    {
                        w_basic_print lw_print = new w_basic_print();
                        lw_print.PrintingSettings = this.PrintingSettings;
                        lw_print.dw_preview.SetRedrawOff();
                        lw_print.Tag = ls_psr;
                        if (ls_psr.ToLower().EndsWith(".psr"))
                            lw_print.dw_preview.DataWindowObject = "RepoPrint\\" + ls_billid + ".psr";
                        lw_print.dw_preview.SetRedrawOn();
                        lr_result = lw_print.ShowDialog();
                    }
                    if (lr_result == DialogResult.OK && ls_psr.EndsWith(".psr") && !ab_preview)
                    {
                        this.dw_print.DataWindowObject = ls_psr;
                        try
                        {
                            if (this.PrintingSettings.PrinterSettings.DefaultPageSettings.Landscape)
                                this.dw_print.Modify("DataWindow.Print.Orientation=1");
                            else
                                this.dw_print.Modify("DataWindow.Print.Orientation=0");
                            this.dw_print.Modify(string.Format("DataWindow.Print.Paper.Size='{0}'", this.PrintingSettings.PrinterSettings.DefaultPageSettings.PaperSize.PaperName));
                            this.dw_print.Modify(string.Format("DataWindow.Printer='{0}'", this.PrintingSettings.PrinterSettings.PrinterName));
                            this.dw_print.Print();
                        }
                        catch
                        {
                            lr_result = DialogResult.Cancel;
                        }
                    }
                    break;
                // Text previews in w_basic_textprint. Direct printing sends the formatted text to
                // the configured printer.
                case "text":
                    if (ab_preview)
                    {
                        w_basic_textprint lw_text = new w_basic_textprint();
                        lw_text.PrintingSettings = this.PrintingSettings;
                        lw_text.Tag = text_result;
                        lr_result = lw_text.ShowDialog();
                    }
                    if (lr_result == DialogResult.OK && !ab_preview)
                    {
                        ls_text = ForestJson.GetItem(text_result, "result");
                        WinPrint(ls_text, this.PrintingSettings.PrinterSettings.PrinterName);
                    }
                    break;
                // Preview builds the document from spc. If the preview window reports any printed
                // copies, that count becomes li_times and the result counts as OK.
                case "excel":
                    if (ab_preview)
                    {
                        w_basic_xlsprint lw_xls = new w_basic_xlsprint();
                        lw_xls.spc = spc;
                        Program.PrintingSettings.CreateDocument(spc);
                        lr_result = lw_xls.ShowDialog();
                        li_times = lw_xls.PrintedTimes;
                        if (li_times > 0)
                            lr_result = DialogResult.OK;
                    }
                    if (lr_result == DialogResult.OK && !ab_preview)
                        Program.PrintingSettings.Print(spc);
                    break;
                // FastReport sets the shared report's printer first. When printing directly, the
                // print dialog is shown only when ShowPrintDialog for this module's window is YES.
                case "FastReport":
                    FR.Common.FastReportConfig.report.PrintSettings.Printer = this.PrintingSettings.PrinterSettings.PrinterName;
                    if (ab_preview)
                    {
                        w_basic_frxprint lw_frx = new w_basic_frxprint();
                        lw_frx.Tag = Program.PrintingSettings;
                        lw_frx.iw_parent = WindowName;
                        lw_frx.is_corpid = SYS.corpid;
                        lw_frx.cxfs = as_cxfs;
                        lw_frx.zg = zg;
                        lw_frx.FrxFile = ls_file;
                        lr_result = lw_frx.ShowDialog();
                        li_times = lw_frx.PrintedTimes;
                        if (li_times > 0)
                            lr_result = DialogResult.OK;
                    }
                    if (lr_result == DialogResult.OK && !ab_preview)
                    {
                        new FastReport.EnvironmentSettings().ReportSettings.ShowProgress = false;
                        FR.Common.FastReportConfig.report.PrintSettings.ShowDialog = GetWindowConfig("w_" + Jalmevik.NoName.ModuleFileName, "ShowPrintDialog", "message", "") == "YES";
                        FR.Common.FastReportConfig.report.Print();
                    }
                    break;
            }

            //记录打印次数
            if (lr_result == DialogResult.OK)
            {
                // Only a print or preview that counts as OK is logged. A connection is opened here
                // if none was made earlier.
                if (zg1 == null && !ConnectToServer(ref zg1, ls_corpid))
                    return false;
                // After logging, prncount on the current dw_main row goes up by li_times. For
                // example, 2 becomes 3. The saved row status is put back, so the count change does
                // not mark the row as modified.
                if (RecordPrintLog(ref zg1, ls_billid, "", li_times) && this.dw_main.DataWindowColumnExists("prncount"))
                {
                    RowStatus lrs_status = this.dw_main.GetRowStatus(this.dw_main.il_CurrentRow, DataBuffer.Primary);
                    int li_count = this.dw_main.IsItemNull(this.dw_main.il_CurrentRow, "prncount") ? 0 : (int)this.dw_main.GetItemDouble(this.dw_main.il_CurrentRow, "prncount");
                    this.dw_main.SetRedrawOff();
                    this.dw_main.SetItemDouble(this.dw_main.il_CurrentRow, "prncount", li_count + li_times);
                    this.dw_main.SetRowStatus(this.dw_main.il_CurrentRow, DataBuffer.Primary, lrs_status);
                    this.dw_main.SetRedrawOn();
                }
            }
            // The result is true only when the print counts as OK. Both preview-only and cancelled
            // runs return false.
            return lr_result == DialogResult.OK;
        }
        /// <summary>
        /// 取得FastReport json
        /// </summary>
        /// <param name="li_startrow">themid的起始行</param>
        /// <param name="li_endrow">themid的结束行</param>
        /// <returns></returns>
        public override xdic FormatToFastReportJson(object obj1, int li_startrow, int li_endrow)
        {
            // Builds the FastReport data. The header fields come from dw_1's rows in the given
            // range, with display values and nulls exported, plus summary values and operator
            // fields. The detail list goes under "Detail". An empty export returns an empty
            // object.
            string fa = string.Empty;
            string fb = string.Empty;
            string jsp = string.Empty;
            string js = string.Empty;
            xdic jobj = new xdic();

            List<xdic> listFath = dw_1.ExportJson(li_startrow, li_endrow, "dddw=yes&exportnull=yes");

            if (listFath == null || listFath.Count <= 0)
                return jobj;
            //最终head信息的来源
            jobj = listFath.FirstOrDefault();
            //格式化表头
            if (this.dw_2.DataWindowObject == "") this.dw_2 = this.dw_1;
            // Each object in the summary band is copied into the header under its own name.
            // Objects with names shorter than two characters are skipped, and any error on one
            // object skips just that object.
            string[] dwobjs = this.dw_2.ObjectList.Split(',');
            foreach (string ls_dwobj in dwobjs)
            {
                if (ls_dwobj.Length < 2)
                    continue;
                try
                {
                    fa = this.dw_2.Describe(ls_dwobj + ".Band");
                    if (fa != "summary")
                        continue;
                    try
                    {
                        fb = this.dw_2.Describe(ls_dwobj + ".format");
                    }
                    catch
                    {
                    }
                    // Formats beginning with ? or containing "general" are dropped, so the number
                    // is written with the default ToString.
                    if (fb.StartsWith("?") || fb.ToLower().IndexOf("general") >= 0) fb = "";
                    try
                    {
                        // The value is read from row 1 as a number, then as a string, then as the
                        // object's text. Each step is tried only if the one before it throws.
                        fa = this.dw_2.GetItemDouble(1, ls_dwobj).ToString(fb);
                    }
                    catch
                    {
                        try
                        {
                            fa = this.dw_2.GetItemString(1, ls_dwobj);
                        }
                        catch
                        {
                            try
                            {
                                fa = this.dw_2.Describe(ls_dwobj + ".text");
                            }
                            catch
                            {
                            }
                        }
                    }
                    // jjjedx and thjedx are parsed as decimals and passed through CNSpell.CmycurD.
                    // A value that is not a number throws, and the outer catch leaves that key
                    // unset.
                    if (ls_dwobj == "jjjedx" || ls_dwobj == "thjedx")
                    {
                        jobj[ls_dwobj] = CNSpell.CmycurD(decimal.Parse(fa));
                    }
                    else
                    {
                        // Other values have backslashes and double quotes removed before they go
                        // into the JSON.
                        jobj[ls_dwobj] = fa.Replace("\\", "").Replace("\"", "");
                    }
                }
                catch
                {
                }
            }
            //格式化表头
            jobj["op_name"] = this.op_name;
            jobj["op_code"] = this.op_code;

            // verifier is never null in the report. billid falls back to id when the export has no
            // billid.
            jobj["verifier"] = jobj["verifier"] ?? "";
            if (!jobj.ContainsKey("billid"))
                jobj["billid"] = jobj["id"];

            SetFasetReportJson(jobj, "fath");
            //排序dw_2主单行
            string ls_sort = string.Empty;
            // Sorts dw_2's lines by tick, then nd, if they exist and no sort is set yet, before
            // the detail is exported.
            if (this.dw_2.DataWindowColumnExists("tick")) ls_sort += "tick A";
            if (this.dw_2.DataWindowColumnExists("nd")) ls_sort += (ls_sort == string.Empty ? "" : ",") + "nd A";
            if (ls_sort != string.Empty && this.dw_2.iSort == string.Empty)
            {
                this.dw_2.SetSort(ls_sort);
                this.dw_2.Sort();
            }

            List<xdic> listchi = null;
            //有对应的存储过程取存储过程中的
            if (obj1 is xdic)
            {
                // A stored procedure given by the print definition, as an xdic Syntax or a
                // str_bill_print syntax, supplies the detail rows, with the header as its
                // parameters. If none is given, dw_2's rows are exported.
                js = (obj1 as xdic).GetString("Syntax");
                if (js != string.Empty)
                    listchi = zg.GetProcJson(js, jobj);
            }
            else if (obj1 is str_bill_print)
            {
                js = (obj1 as str_bill_print).syntax;
                if (js != string.Empty)
                    listchi = zg.GetProcJson(js, jobj);
            }
            //没有存储过程得到的列表为空时获取默认页签的
            if (listchi == null)
                listchi = this.dw_2.ExportJson(1, this.dw_2.RowCount, "dddw=yes&exportnull=yes");

            // If the detail rows carry an id, only those matching the header id are kept. A header
            // id with no match gives an empty Detail.
            if (listchi != null && listchi.Count > 0 && listchi.FirstOrDefault().ContainsKey("id") && jobj.ContainsKey("id"))
                listchi = listchi.FindAll(row => row.GetString("id") == jobj.GetString("id"));

            SetFasetReportJson(listchi, "chi");
            jobj["Detail"] = listchi;

            return jobj;
        }
        /// <summary>
        /// Imports payment slips from an Excel file. The file is mapped to the list object's
        /// columns by w_commodity_import, and each row gets a new server bill number and default
        /// values before being added to the card unsaved.
        /// </summary>
        public override bool ue_import()
        {
            bool lb_Ret = false;
            string ls_filter = string.Empty;
            string ls_id = string.Empty;
            string ls_sql = string.Empty;
            string ls_provider = string.Empty;
            string ls_address = string.Empty;
            int ll_no = 0;

            List<xdic> pros = null;

            OpenFileDialog file = new OpenFileDialog();
            // The dialog starts in the last folder used, or on the desktop when none is stored or
            // it no longer exists. The chosen file's folder is stored for next time.
            if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
            {
                file.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            }
            else
            {
                file.InitialDirectory = Program.CurrentDirectory;
            }


            ls_filter = "Excel文件)|*.xls;*.xlsx";
            file.Filter = ls_filter;
            if (file.ShowDialog(this) != DialogResult.OK)
                return false;
            ls_filter = file.FileName;
            if (ls_filter == string.Empty)
                return false;
            Program.CurrentDirectory = base_function.GetFileInfo(ls_filter).path;
            // A .txt file is turned away before the import window opens.
            if (ls_filter.ToLower().EndsWith(".txt"))
            {
                return false;
            }
            w_commodity_import lw_import = new w_commodity_import(this.dw_tree.DataWindowObject);
            lw_import.Tag = ls_filter;
            lw_import.is_LibraryList = this.is_LibraryList;
            if (lw_import.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return false;

            pros = lw_import.Tag as List<xdic>;
            if (pros == null || pros.Count <= 0)
                return false;
            // The first number is taken before the loop and used for the first row. Each later row
            // asks the server again.
            ls_id = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
            if (ls_id == string.Empty)
            {
                MsgBox.ShowError("单据号获取失败");
                return false;
            }
            // Fetches every contract of the imported providers in one query, using escaped, quoted
            // codes. A row with no contract then takes the first contract found for its provider.
            ls_provider = "'" + string.Join("','", pros.Select(row => SqlEscape(row.GetString("provider")))) + "'";
            ls_sql = string.Format("select * from contract where provider in ({0})", ls_provider);
            List<xdic> contracts = zg.GetSQLJSon(ls_sql) as List<xdic>;
            foreach (var item in pros)
            {
                // Each row gets its own number reserved on the server.
                if (ll_no > 0)
                    ls_id = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
                if (ls_id == string.Empty)
                {
                    MsgBox.ShowError("单据号获取失败");
                    return false;
                }
                // The title is removed from the number to get its numeric suffix. For example,
                // with title 01FK the server number 01FK57 gives "57", which becomes "000057" and
                // the id 01FK000057.
                ls_address = ls_id.Replace(is_bill_title, "");
                // The server bill number is the title followed by a numeric suffix, padded to six
                // digits. int.Parse throws if the remainder is not purely numeric.
                ls_address = int.Parse(ls_address).ToString().PadLeft(6, '0');
                ls_filter = is_bill_title + ls_address;
                // The rebuilt id must be exactly 10 characters long. Any other length stops the
                // import, and rows already given numbers are not added to the card.
                if (ls_filter.Length != 10)
                {
                    MsgBox.ShowError("单据号生成失败");
                    return false;
                }
                item["id"] = ls_filter;
                item["operator"] = op_name;
                item["recdate"] = DateTime.Now;
                // A busdate before the fixed cutoff in the code, or one that is unset, becomes
                // today. The import sets the operator, record time, organ and bill type itself.
                item["busdate"] = item.GetDateTime("busdate") < new DateTime(2000, 1, 1) ? DateTime.Today : item["busdate"];
                item["organ_code"] = SYS.organ_code;
                item["bill_type"] = "付款记录单";
                if (item.GetString("contractid") == string.Empty)
                {
                    var ls_contract = contracts.FirstOrDefault(row => row.GetString("provider") == item.GetString("provider"));
                    if (ls_contract != null)
                        item["contractid"] = ls_contract["id"];
                }
                // Rows without a bank code get the fixed code 0001.
                if (item.GetString("bank_code") == string.Empty)
                    item["bank_code"] = "0001";
                ll_no++;
            }
            // Blank rows are dropped before the import. The save menu is then enabled, because the
            // imported slips exist only on the card until they are saved.
            this.dw_1.DeleteEmptyRow("isnull(id) or id=''");
            this.dw_1.ImportJson(pros);
            ue_setMenu("m_save", "enabled", "true");
            lb_Ret = true;
            return lb_Ret;
        }
	}
}
