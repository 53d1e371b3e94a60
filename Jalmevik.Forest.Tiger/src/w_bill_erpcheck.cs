/*
 * Sets up the stock-count bill screen on the shared adjust-bill window. Initialization binds the
 * check_fath and check_chi tables, the verify procedure and the DataWindow objects, and the tree
 * and footer views share the header's rows. Adding a bill presets the count date and department
 * from their dropdowns. Editing a line's code resolves the goods, can turn assembled goods into a
 * single unit, and stamps the corp and key columns. Query building adds store visibility rules and
 * provider or bill-number filters, passing typed text through EscapeSqlText before it goes into
 * SQL.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;


namespace Jalmevik.Forest.Tiger
{
	class w_bill_erpcheck : w_bill_adjust
	{
		public string ls_where = string.Empty;
		//初始化部份内容
		public w_bill_erpcheck()
		{
		}

        /// <summary>
        /// The base layout runs first. Only when CenterID is empty, a panel with an approve-all
        /// button is added to the lower pane at 20,10. BringToFront, called after Add, keeps it
        /// above the controls already there.
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            if (CenterID== string.Empty)
            {
                Panel p = CreateHButtonPanel("全部审核", 5, 0);
                splitContainer1.Panel2.Controls.Add(p);
                p.BringToFront();
                p.Location = new Point(20, 10);
            }

        }

		/// <summary>
		/// The codes, table names and query window are set before base.ue_initializtion, so they
		/// are in place while it runs. The DataWindow objects are assigned after it. dw_tree and
		/// dw_3 share dw_1's buffer, so the row appended at the end shows in all three.
		/// </summary>
		public override void ue_initializtion()
		{
            is_bill_code = "bill_015";
            is_bill_type = "商品实盘单";
            is_verify_proc = "up_check_verify";
            DSTable = "check_fath";
            FathTable = "check_fath";
            DetailTable = "check_chi";
			is_query_window = "dw_bill_check_query";
			base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_erpcheck_fath";
			dw_2.DataWindowObject = "dw_bill_erpcheck_chi";
            dw_2.is_LastColumn = "amount";
			dw_3.DataWindowObject = "dw_bill_erpcheck_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_erpcheck_fath_tree";
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			dw_1.InsertRow(0);
		}
		
		//新增时数据项初始化
		public override bool ue_addtive()
		{
			int ll_row = 0;
			if (!base.ue_addtive())	return false;
            ll_row = dw_1.il_CurrentRow;
            //清除日期,然后重新读取
            dw_1.SetItemNull(ll_row, "busdate");
            DataWindowChild ldwc = dw_1.GetChild("busdate");
            // The date is filled only when the dropdown offers exactly one date; with none or
            // several it stays null.
            if (ldwc.RowCount == 1)
                dw_1.SetItemDateTime(ll_row, "busdate", ldwc.GetItemDateTime(1, "busdate"));
            //自动调整import缺省值
            DataWindowChild ldwi = dw_1.GetChild("import");
            // FindRow gives 0 when nothing matches and a negative value on error, so both cases
            // fall to the else branch.
            int i = ldwi.FindRow("nature='M1' or nature='M4'", 1, ldwi.RowCount);
            if (i > 0)
            {
                dw_1.SetItemString(ll_row, "import", "卖场");
            }
            else
            {
                // Without an M1 or M4 entry, the department is preset only when exactly one is
                // listed.
                if (ldwi.RowCount == 1)
                    dw_1.SetItemString(ll_row, "import", ldwi.GetItemString(1, "depart"));
            }
			return true;
		}

        /// <summary>
        /// Any edit is rejected while there is no current header row or the header id is empty. For
        /// a code entry, GetCommodityCode yields the code, an empty string for unknown goods, or
        /// "cancel". Other columns go to the base handler. ue_refresh runs at the end unless a
        /// branch returned early.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_forgroup1 = string.Empty, ls_forgroup2 = string.Empty;
            string ls_old_code = string.Empty;
            string id = string.Empty, barcode = string.Empty;
            string nature = string.Empty;
            bool lb_return = false;
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            string ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            string ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            switch (e.ColumnName)
            {
                case "code":
                    if (e.Data.Trim() == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    ls_forgroup1 = GetCommodityCode(e.Data, ref barcode);
                    if (ls_forgroup1 == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        MsgBox.ShowError("无效的商品资料!");
                        return;
                    }
                    else if (ls_forgroup1 == "cancel")
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    //判断是否组装商品，转成子商品
                    nature = dw_commodity_list.IsItemNull(1, "nature") ? string.Empty : dw_commodity_list.GetItemString(1, "nature");
                    // OK swaps in the lowest child code whose goods are single items or bulk, and
                    // the quantity must then be converted by hand. Cancel keeps the assembled code
                    // and carries on with it.
                    if (nature == "组装商品")
                    {
                        DialogResult result1 = MessageBox.Show("该商品为组装商品,是否自动转为单盒资料?\r\n转换后请注意数量转换!", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if (result1 == DialogResult.OK)
                        {
                            ls_old_code = "select min(commodity_chi.code) from commodity_chi,commodity \r\n\t\t\t\t\t\t\t\twhere commodity_chi.id='" + EscapeSqlText(ls_forgroup1) + "' and commodity_chi.code=commodity.code and commodity.nature in ('单品','散货')";
                            // Line breaks are stripped so that a result holding only them counts
                            // as empty.
                            id = zg.GetSQLResult(ls_old_code).Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
                            if (id == string.Empty)
                            {
                                e.Action = ItemChangedAction.Reject;
                                MsgBox.ShowError("商品未正确设置整件信息,不能继续!");
                                return;
                            }
                            ls_forgroup1 = GetCommodityCode(id, ref barcode);
                            if (ls_forgroup1 == string.Empty)
                            {
                                e.Action = ItemChangedAction.Reject;
                                MsgBox.ShowError("整件商品子商品设置不正确!");
                                return;
                            }
                            else if (ls_forgroup1 == "cancel")
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                        }
                    }
                    else if (nature != "单品" && nature != "散货")
                    {
                        // Any other nature is refused, including an empty one read from a null
                        // cell.
                        e.Action = ItemChangedAction.Reject;
                        MsgBox.ShowError("该商品性质为" + nature + ",不允许入库!");
                        return;
                    }
                    dw_2.SetItemString(e.RowNumber, "code", ls_forgroup1);
                    e.Action = ItemChangedAction.AcceptText;
                    // Copies the goods details from row 1 of dw_commodity_list into the line. On
                    // false the handler stops before corpid, the key column and ue_refresh.
                    lb_return = SetDataWindowCommodityInfo(
                                dw_2, e.RowNumber, dw_commodity_list, 1, true);
                    if (!lb_return) return;
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    // The key column is copied from dw_main's current row only when one is
                    // configured and present; ls_id is reused to carry it.
                    if (is_keycolumn != string.Empty && dw_main.DataWindowObjectExists(is_keycolumn))
                    {
                        ls_id = dw_main.IsItemNull(dw_main.il_CurrentRow, is_keycolumn) ? string.Empty : dw_main.GetItemString(dw_main.il_CurrentRow, is_keycolumn);
                        dw_2.SetItemString(e.RowNumber, is_keycolumn, ls_id);
                    }
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            ue_refresh();
        }

        public override void ue_DataWindowButtonClicked()
        {
            base.ue_DataWindowButtonClicked("organ");
        }

        //查询公共函数 
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            // Nothing is added unless the main DataWindow has organ_code. Under a center the
            // filter shows this store's rows plus the center's verified ones. For example, store
            // S01 under center C gives organ_code='S01' or organ_code='C' with a non-empty
            // verifier.
            string ls_sql = string.Empty;
            if (dw_main.DataWindowColumnExists("organ_code"))
            {
                if (CenterID != string.Empty)
                {
                    ls_sql += string.Format(" and (organ_code='{0}' or (organ_code='{1}' and ifnull(verifier,'')<>'')) ",SYS.organ_code, CenterID);
                }
                else
                {
                    //门店可以查看其它门店审核过的的
                    ls_sql += string.Format(" and (organ_code='{0}' or ifnull(verifier,'')<>'') ", SYS.organ_code, CenterID);
                }
            }
            as_sql = base_function.gf_add_where(as_sql, ls_sql);
            return as_sql;
        }

        //查询公共函数 
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_sql = string.Empty;
            string ls_TableName = "commodity";
            string ls_findpath = string.Empty;
            // Full-width spaces become plain spaces before trimming, so a value made only of them
            // returns an empty clause.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_sql;
            if (DSTable != string.Empty)
            {
                ls_TableName = DSTable;
            }
            else if (FathTable != string.Empty)
            {
                ls_TableName = FathTable;
            }
            else if (DetailTable != string.Empty)
            {
                ls_TableName = DetailTable;
            }
            if (ls_value != string.Empty)
            {
                switch (ls_item.ToLower())
                {
                    // Matches bills with any detail line whose goods' provider starts with the
                    // value; for example, P0 finds a bill with a line from provider P012.
                    case "provider":
                        ls_sql = string.Format(" and exists(select 1 from commodity,check_chi "
                                                + "where commodity.provider like '{0}%' "
                                                + " and check_chi.code=commodity.code and check_chi.id=check_fath.id) ", EscapeSqlText(ls_value), ls_TableName);
                        break;
                    case "frame":
                    case "billid":
                        ls_sql = string.Format(" and check_fath.billid like '{0}%' ", EscapeSqlText(ls_value));
                        break;
                    default:
                        ls_sql = base.AddCondition(ls_item, ls_value);
                        break;
                }
            }

            return ls_sql;
        }

        /// <summary>
        /// Returns 0 for every row, whatever its nature holds.
        /// </summary>
        public override int CheckCommodityInfo(n_dwobject dw_source, int ai_row, ref string as_data)
        {
            string nature=string.Empty;
            nature = dw_source.IsItemNull(ai_row, "nature") ? string.Empty : dw_source.GetItemString(ai_row, "nature");
            return 0;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value stays inside a quoted SQL literal;
        /// for example, O'Neil becomes O''Neil, and null gives an empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            if (value == null) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
	}
}
