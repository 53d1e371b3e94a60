/*
 * Shows a modal dialog for choosing fee records to collect in one batch. On load, dw_1 becomes a
 * one-row filter form for provider, organ and a date range, and dw_2 becomes the fee list. When
 * Tag holds an xdic, its provider and organ are prefilled into dw_1 and locked. Retrieve turns the
 * filter into a where clause, appends it to dw_2's base SQL, runs it through zg and imports the
 * result into dw_2. Confirm puts the rows marked ifchoosed=1, as JSON, into Tag and closes with
 * OK.
 */
using System;
using g;
using System.Collections.Generic;
using System.Linq;
using Sybase.DataWindow;
using System.Windows.Forms;
using System.Text;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_bill_cashfee_pay_batch : wpfc_w_response
    {
        /// <summary>
        /// 批量收款-按单位
        /// </summary>
        public w_bill_cashfee_pay_batch()
        {
            // Controls are created here, so this must run before the event subscriptions below.
            InitializeComponent();

            #region 事件订阅

            // Setting DialogResult on a modal form closes it and ends ShowDialog with Cancel.
            this.cmbCancel.Click += (s, e) => this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.dw_1.DoubleClick += new EventHandler(dw_1_DoubleClick);
            this.cmbRetrieve.Click += new EventHandler(cmbRetrieve_Click);
            this.cmbEnter.Click += new EventHandler(cmbEnter_Click);

            #endregion
        }

        protected override void OnLoad(EventArgs e)
        {
            // Stays null unless Tag is an xdic, so the later "立即检索" check skips auto-retrieve.
            xdic xTag = null;

            base.OnLoad(e);

            #region dw_1

            dw_1.SetRedrawOff();
            dw_1.LibraryList = this.is_LibraryList;
            dw_1.DataWindowObject = "dw_bill_provider_organ";
            // This is the only filter row; every read and write of dw_1 uses row 1.
            dw_1.InsertRow(0);
            if (this.Tag != null && this.Tag is xdic)
            {
                xTag = this.Tag as xdic;
                if (xTag.GetString("provider") != string.Empty)
                {
                    // A tab sequence of 0 makes the column non-editable, so a provider handed in
                    // through Tag cannot be changed.
                    dw_1.Modify("provider.tabsequence=0");
                    dw_1.SetItemString(1, "provider", xTag.GetString("provider"));
                }
                if (xTag.GetString("organ") != string.Empty)
                {
                    dw_1.Modify("organ.tabsequence=0");
                    dw_1.SetItemString(1, "organ", xTag.GetString("organ"));
                }
            }
            dw_1.SetRedrawOn();

            #endregion

            #region dw_2

            dw_2.SetRedrawOff();
            dw_2.ScrollBars = DataWindowScrollBars.Vertical;
            dw_2.LibraryList = this.is_LibraryList;
            dw_2.DataWindowObject = "d_ddw_cashfee_list";
            dw_2.Modify("ifchoosed.x=150");
            // The empty row keeps the list from looking blank before a search; Reset in retrieve
            // removes it.
            dw_2.InsertRow(0);
            dw_2.SetRedrawOn();

            // Only "删除" is handled by the override below; the other labels go to the base class.
            dw_2.RightMenu = "复制,选择,-,升序,降序,-,删除,查找,导出,打印,Excel导出";

            #endregion

            DataWindowChildLoadInfo(null, new List<n_dwobject> { dw_1, dw_2 }, "", "local", "NO", "no");

            // The prefilled values are used straight away; the handler ignores its null arguments.
            if (xTag?.GetString("opt") == "立即检索") cmbRetrieve_Click(null, null);
        }

        private void dw_1_DoubleClick(object sender, EventArgs e)
        {
            string ls_obj_name = string.Empty;
            xdic ldic_row = new xdic();
            List<xdic> lls_rows = new List<xdic>();
            string ls_filter = string.Empty;
            string ls_join = string.Empty;
            string ls_col = string.Empty;

            // Only a double-click on the provider column does anything.
            ls_obj_name = this.dw_1.ObjectUnderMouse.Gob.Name;

            if (ls_obj_name == string.Empty) return;
            switch (ls_obj_name)
            {
                case "provider":
                    try
                    {
                        // If Describe throws, the double-click is ignored.
                        ls_col = dw_1.Describe("provider.DDDW.name").ToLower();
                    }
                    catch
                    {
                        return;
                    }

                    // The dropdown name is lowercased before comparing, so the multi-choice dialog
                    // opens only for the d_dddw_provider dropdown.
                    if (ls_col == "d_dddw_provider")
                    {
                        dw_1.OnDoubleClickClipboard = false;
                        w_basic_multiple_choose lw_choose = new w_basic_multiple_choose();
                        lw_choose.is_LibraryList = is_LibraryList;
                        lw_choose.zg = zg;
                        lw_choose.is_corpid = SYS.corpid;
                        DialogResult ldlgRet = lw_choose.ShowDialog();
                        if (ldlgRet == System.Windows.Forms.DialogResult.OK)
                        {
                            // The cast gives null if the chooser's Tag is not a List<xdic>, and
                            // then provider is left unchanged.
                            lls_rows = lw_choose.Tag as List<xdic>;
                            if (lls_rows != null && lls_rows.Count > 0)
                            {
                                // Codes are joined with commas, for example A1 and B2 give
                                // "A1,B2", which the provider filter in retrieve can match.
                                ls_join = string.Join(",", lls_rows.Select(row => row.GetString("code")));
                                dw_1.SetItemString(1, "provider", ls_join);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling backslashes and single
        /// quotes; for example ab'c becomes ab''c, and null becomes empty.
        /// </summary>
        private static string SqlLiteral(string as_value)
        {
            if (as_value == null) return string.Empty;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

        void cmbRetrieve_Click(object sender, EventArgs e)
        {
            string ls_sql = string.Empty;
            string ls_where = string.Empty;
            string ls_return = string.Empty;
            // Pushes any pending edit into row 1; if it is rejected, no search runs.
            if (!dw_1.AcceptText()) return;
            ls_return = dw_1.IsItemNull(1, "provider") ? string.Empty : dw_1.GetItemString(1, "provider");
            // Matches a single code, or any code in a comma list. For the value "A1,B2" and a
            // record with provider B2, the text '%,A1,B2,%' matches the pattern '%,B2,%'.
            if (ls_return != string.Empty) ls_where += string.Format(" and (account_fee.provider='{0}' or '%,{0},%' like concat('%,',account_fee.provider,',%')) ", SqlLiteral(ls_return));
            ls_return = dw_1.IsItemNull(1, "organ") ? string.Empty : dw_1.GetItemString(1, "organ");
            if (ls_return != string.Empty) ls_where += string.Format(" and account_fee.organ='{0}' ", SqlLiteral(ls_return));
            // Missing dates become the wide bounds 2000-01-01 and 2099-12-31, so the date clause
            // is always present and ls_where is never empty.
            DateTime ldt_begin = dw_1.IsItemNull(1, "startdate") ? new DateTime(2000, 1, 1) : dw_1.GetItemDateTime(1, "startdate");
            DateTime ldt_end = dw_1.IsItemNull(1, "enddate") ? new DateTime(2099, 12, 31) : dw_1.GetItemDateTime(1, "enddate");
            // A record passes when its period lies within the range; a null start or end counts as
            // a pass.
            ls_where += string.Format(" and (fee_fath.feestart>='{0}' or fee_fath.feestart is null) and (fee_fath.feeend<='{1}' or fee_fath.feeend is null) ", ldt_begin.ToString("yyyy-MM-dd"), ldt_end.ToString("yyyy-MM-dd"));
            ls_sql = dw_2.is_sql;
            if(ls_where != string.Empty) ls_sql = base_function.gf_add_where(ls_sql, ls_where);
            dw_2.SetRedrawOff();
            ls_return = zg.GetSQLResult(ls_sql);
            // The list shows only this search's rows: it is emptied first, and a result longer
            // than 10 characters is imported.
            dw_2.Reset();
            if (ls_return.Length > 10)
            {
                dw_2.ImportString(ls_return, FileSaveAsType.HtmlTable);
            }
            dw_2.SetRedrawOn();
        }
        void cmbEnter_Click(object sender, EventArgs e)
        {
            // Only rows whose ifchoosed column is 1 are exported, and the result is left in Tag
            // for whoever opened the dialog.
            this.Tag = dw_2.ExportJson(1, dw_2.RowCount, "ifchoosed=1", "");

            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// 右键菜单事件调度
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            // The sender may be a label string, a menu item carrying its target list in Tag, or a
            // list carrying its label in Tag.
            string ls_opt = string.Empty;
            n_dwobject ldw = null;
            int ll_found = 0;

            if (sender is string)
            {
                ls_opt = sender as string;
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem ltsm = sender as ToolStripMenuItem;
                ls_opt = ltsm.Text;
                if (ltsm.Tag is Control)
                {
                    // Becomes null if the control is not an n_dwobject, and the delete case then
                    // falls back to dw_2.
                    ldw = ltsm.Tag as n_dwobject;
                }
                else if (ltsm.Tag is object[])
                {
                    object[] lot_params = ltsm.Tag as object[];
                    // When the menu item carries several parameters, the first one is the target
                    // list.
                    ldw = lot_params[0] as n_dwobject;
                }
            }
            else if (sender is n_dwobject)
            {
                ldw = sender as n_dwobject;
                if (ldw.Tag != null && ldw.Tag is string) ls_opt = ldw.Tag as string;
            }
            switch (ls_opt)
            {
                case "删除":
                    if (ldw == null) ldw = dw_2;
                    // Returns the first selected row, or 0 when no row is selected.
                    ll_found = ldw.FindRow("isSelected()", 1, ldw.RowCount);
                    if (ll_found > 0)
                    {
                        DialogResult ldlg = System.Windows.Forms.DialogResult.No;
                        // Yes deletes every selected row, No deletes only the current row, and
                        // Cancel does nothing.
                        ldlg = MessageBox.Show("是否删除选择行?\r\n是,删除选扣行;否,仅删除当前行!", "询问", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        switch (ldlg)
                        {
                            case System.Windows.Forms.DialogResult.Yes:
                                ldw.SetRedrawOff();
                                while (ll_found > 0)
                                {
                                    ldw.DeleteRow(ll_found);
                                    // Deleting shifts the rows, so the search starts again at row
                                    // 1 until no selected row is left.
                                    ll_found = ldw.FindRow("isSelected()", 1, ldw.RowCount);
                                }
                                ldw.SetRedrawOn();
                                break;
                            case System.Windows.Forms.DialogResult.No:
                                // Deletes only when the current row lies within 1..RowCount.
                                if (ldw.RowCount > 0 && ldw.il_CurrentRow > 0 && ldw.il_CurrentRow <= ldw.RowCount) ldw.DeleteRow(ldw.il_CurrentRow);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // When no row is selected, the current row is deleted without asking.
                        ldw.DeleteRow(ldw.il_CurrentRow);
                    }
                    break;
                default:
                    // All other labels go to the base class's handling.
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
    }
}
