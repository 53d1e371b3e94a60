/*
 * Handles a stock transfer-in bill on the stock-out base. The constructor fixes the bill identity,
 * the detail navigation columns and the procedures. Initialization limits header queries to this
 * bill type and loads a cost expression from system config. Header edits check export and import
 * departments and contract ids against their dropdown children, and focusing either department
 * column filters its choices by the current organ. Requests gain department control with the
 * import department, and query conditions gain organ and department prefix filters. A new detail
 * code may get its cost price from the configured expression.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using g;
using Jalmevik;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// w_bill_moveacc 的摘要说明。
	/// </summary>
	internal class w_bill_moveacc : w_bill_stockout
	{
		/// <summary>
		/// Holds the expression from system config MOVEACC_COSTFS, which dw_2_ItemChanged evaluates
		/// on each new detail code to set costprice; an empty value turns this off.
		/// </summary>
		public string costfs = string.Empty;

		public w_bill_moveacc()
			: base()
		{

			is_bill_code = "bill_026";
			is_bill_type = "商品调拨入库单";
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "code";
            // The find expression selects detail rows whose code is null or empty.
            dw_2.is_FindStr = "(isnull(code) or code='')";

			is_verify_proc = "up_moveacc_verify";
			is_cancel_proc = "up_moveacc_rollback";
		}

		public override void ue_initializtion()
		{
			DSTable = "billdata_fath";
			FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			is_query_window = "dw_bill_move_query";
			base.ue_initializtion();

            // The expression is reloaded after the base call on every initialization.
            costfs = Program.GetSystemConfig("MOVEACC_COSTFS", "message", "");

			dw_1.DataWindowObject = "dw_bill_moveacc_fath";
			dw_2.DataWindowObject = "dw_bill_moveacc_chi";
			dw_3.DataWindowObject = "dw_bill_moveacc_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_moveacc_fath_tree";

			// Appends a bill_type condition so the header query returns only bills of this
			// window's type. is_bill_type is already set by the constructor.
			dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql, " and billdata_fath.bill_type='" + is_bill_type + "' ");
		}

		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			int li_row = 0;
			DataWindowChild ldw_child;
			List<string> sa = new List<string>();

			// Only the columns listed here are handled; there is no default branch, so other
			// header edits never reach the base handler.
			switch (e.ColumnName)
			{
                case "export":
                case "import":
                    // Blank input skips the check. Otherwise the code must exist in the column's
                    // dropdown child, where FindRow returns 0 when the code is absent and a
                    // negative value on error.
                    if (e.Data.Trim() != string.Empty)
                    {
                        ldw_child = dw_1.GetChild(e.ColumnName);
                        li_row = ldw_child.FindRow("code='" + e.Data + "'", 1, ldw_child.RowCount);
                        if (li_row <= 0)
                        {
                            System.Windows.Forms.MessageBox.Show("无效的收货部门！");
                            e.Action = ItemChangedAction.Reject;
                        }
                        else
                        {
                            // A valid export code is copied to EXDEPART, and an import code to
                            // IMDEPART.
                            dw_1.SetItemString(e.RowNumber, e.ColumnName == "export" ? "EXDEPART" : "IMDEPART", e.Data);
                        }
                    }
                    break;
				case "contractid":
					if (e.Data.Trim() != string.Empty)
					{
						ldw_child = dw_1.GetChild(e.ColumnName);
						// A contract is matched by the child's id column; blank input is accepted
						// as entered.
						li_row = ldw_child.FindRow("id='" + e.Data + "'", 1, ldw_child.RowCount);
						if (li_row <= 0)
						{
							System.Windows.Forms.MessageBox.Show("无效的合同号！");
							e.Action = ItemChangedAction.Reject;
						}
					}
					break;
            }
        }

        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            // Filtering runs only for a header row with a non-empty id while not verifying. When
            // any of these checks fails, even the base focus handler is skipped.
            if (!(dw_1.il_CurrentRow > 0)) return;
            string id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (id == string.Empty) return;
            if (ib_verify) return;

            DataWindowChild _child = null;
            string cmd = string.Empty;

            switch (e.ColumnName)
            {
                case "export":
                    _child = dw_1.GetChild(e.ColumnName);
                    // Export choices exclude the current organ's departments by both organ and
                    // organ_code, and keep only grade '是'.
                    cmd = string.Format("organ<>'{0}' and organ_code<>'{0}' and grade='是'", SYS.organ_code);
                    break;
                case "import":
                    _child = dw_1.GetChild(e.ColumnName);
                    // Import choices are the organ's own departments, or departments coded to the
                    // organ with organ_nature 9, also limited to grade '是'.
                    cmd = string.Format("(organ='{0}' or (organ_code='{0}' and organ_nature=9)) and grade='是'", SYS.organ_code);
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }

            // Only export and import set cmd, so only their children are filtered; the filter is
            // set first and then applied.
            if (cmd != string.Empty)
            {
                _child.SetFilter(cmd);
                _child.Filter();
            }
        }

        /// <summary>
        /// The current row is taken from dw_main before the base call. The js passed in is not
        /// used, because the base result replaces it.
        /// </summary>
        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            string ls_value = string.Empty;
            int li_row = 0;
            li_row = dw_main.il_CurrentRow;
            js = base.NewRequestJson(as_type);

            // depart_ctrl is always YES. depart is added only when the import column exists and
            // holds a value.
            js["depart_ctrl"] = "YES";
            if (dw_main.DataWindowColumnExists("import"))
            {
                ls_value = dw_main.IsItemNull(li_row, "import") ? string.Empty : dw_main.GetItemString(li_row, "import");
                if (ls_value != string.Empty) js["depart"] = ls_value;
            }

            return js;
        }

        /// <summary>
        /// This empty override means the base's extra request fields are not added for this bill.
        /// </summary>
        public override void AddOtherRequestJson(xdic js)
        {
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string cmd = string.Empty, ls_column = string.Empty;

            // Full-width spaces (U+3000) become normal spaces before trimming, so a value made
            // only of them counts as empty and yields an empty condition.
            ls_value = ls_value.Replace("\u3000", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty) return cmd;

            // Item names are compared in lower case. For example, item 'export_organ' with value
            // 'A01' yields a subquery on sys_depart organ like 'A01%'.
            switch (ls_item.ToLower())
            {
                case "export_organ":
                    cmd = string.Format(" and billdata_fath.export in (select code from sys_depart where organ like '{0}%') ", ls_value.Replace("'", "''"));
                    break;
                case "import_organ":
                    cmd = string.Format(" and billdata_fath.import in (select code from sys_depart where organ like '{0}%') ", ls_value.Replace("'", "''"));
                    break;
                case "export":
                case "import":
                    // Export and import filter their own column by prefix, so value 'D1' on export
                    // gives billdata_fath.export like 'D1%'.
                    cmd = string.Format(" and billdata_fath.{0} like '{1}%' ", ls_item, ls_value.Replace("'", "''"));
                    break;
                case "depart":
                    // The depart item filters the import column of DSTable.
                    cmd = string.Format(" and {0}.import like '{1}%' ", DSTable, ls_value.Replace("'", "''"));
                    break;
                default:
                    cmd = base.AddCondition(ls_item, ls_value); break;
            }

            return cmd;
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_value = string.Empty;
            double ld_value = 0;
            string ls_costfs = string.Empty;

            base.dw_2_ItemChanged(sender, e);
            if (e.Action == ItemChangedAction.Reject) return;

            switch (e.ColumnName)
            {
                case "code":
                    // The cost expression is skipped when costfs is empty or the header export is
                    // '1001'.
                    ls_costfs = dw_1.IsItemNull(dw_1.il_CurrentRow, "export") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "export");
                    if (costfs != string.Empty && ls_costfs != "1001")
                    {
                        try
                        {
                            // Describe evaluates the expression on the edited row, and only a
                            // numeric result replaces costprice. Any exception is swallowed, so
                            // the cost set by the base handler stays.
                            ls_value = dw_2.Describe("evaluate('" + costfs + "'," + e.RowNumber.ToString() + ")");
                            if (base_function.IsNumber(ls_value))
                            {
                                ld_value = double.Parse(ls_value);
                                dw_2.SetItemDouble(e.RowNumber, "costprice", ld_value);
                            }
                        }
                        catch { }
                    }
                    break;
            }
        }
	}
}
