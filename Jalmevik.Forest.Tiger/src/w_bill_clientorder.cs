/*
 * Handles the client order bill window, which extends w_bill_acc_provider with bill code, title,
 * verify and rollback procedure names, and its own DataWindow objects over billdata_fath and
 * billdata_chi. Header edits check the provider and import codes against their dropdown children,
 * and a valid provider then narrows the contract dropdown and presets the contract. Focus changes
 * re-filter those dropdowns, with providers limited to codes that start with the chosen import
 * code. Entering a detail commodity code looks up a client price, falling back to the row's list
 * price, and query conditions are narrowed by organ and verification state.
 */
#region using

using System;
using System.Collections.Generic;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Windows.Forms;
#endregion

namespace Jalmevik.Forest.Tiger
{
    class w_bill_clientorder : w_bill_acc_provider
    {
		public w_bill_clientorder() : base()
		{
			this.is_bill_code = "bill_027";
			this.is_bill_type = "客户订货申请单";
			// Title is the organ code without its first two characters plus the first two
			// characters of the bill's configured message. Substring throws if the organ code is
			// shorter than 2.
			this.is_bill_title = SYS.organ_code.Substring(2)+g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);           
			this.dw_2.is_LastColumn = "remark";
			this.dw_2.is_FirstColumn = "code";
			// Find expression matching detail rows whose code is null or empty.
			this.dw_2.is_FindStr = "(isnull(code) or code='')";
            this.is_verify_proc = "up_clientorder_verify";
            this.is_cancel_proc = "up_clientorder_rollback";
  
		}
		
        public override void ue_initializtion()
		{
            // Table names and the query window are set before the base call so that call runs with
            // them; the four DataWindow objects are assigned only after it returns.
            this.DSTable = "billdata_fath";
            this.FathTable = "billdata_fath";
            this.DetailTable = "billdata_chi";
            this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_clientorder_fath";
			dw_2.DataWindowObject = "dw_bill_clientorder_chi"; 
			dw_3.DataWindowObject = "dw_bill_clientorder_fath_foot";   
			dw_tree.DataWindowObject = "dw_bill_clientorder_fath_tree"; 
            
		}
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Redraw is off around both filters; provider codes are limited to 6 characters and
            // import codes to 4, matching the lengths used in dw_1_ItemFocusChanged.
            this.dw_1.SetRedrawOff();
            DataWindowChild child = dw_1.GetChild("provider");
            child.SetFilter("len(code)=6");
            child.Filter();
            DataWindowChild child1 = dw_1.GetChild("import");
            child1.SetFilter("len(code)=4");
            child1.Filter();
            this.dw_1.SetRedrawOn();
        }
		 public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			int 	ll_Row =0;
			DataWindowChild ldwc;
            List<string> records = new List<string>();
			switch (e.ColumnName)
			{
				 
				// A valid provider breaks out of the switch to the contract step below, while the
				// import case returns on both outcomes, so only provider changes touch the
				// contract.
				case "provider":
					ldwc = dw_1.GetChild(e.ColumnName);
					// FindRow returns 0 when no row matches and a negative value on error, so both
					// count as an invalid code; the entered text goes straight into the
					// expression, e.g. code='010203'.
					ll_Row= ldwc.FindRow("code='"+e.Data+"'", 1, ldwc.RowCount);
					if(ll_Row <=0)
					{
						MessageBox.Show("无效的供应商编号！");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					break;
				case "import":
					ldwc = dw_1.GetChild(e.ColumnName);
					ll_Row= ldwc.FindRow("code='"+e.Data+"'", 1, ldwc.RowCount);
					if(ll_Row <=0)
					{
						MessageBox.Show("无效的收货部门！");
						e.Action = ItemChangedAction.Reject;
					}					
					return;
				default:
					return;
			}
            // After a valid customer is chosen, the contract dropdown is narrowed to that customer
            // and the first matching contract id is preset. If no contract matches, the field
            // is cleared.
            ldwc = dw_1.GetChild("contractid");
            string ls_SQL = "provider='" + e.Data + "'";
            ldwc.SetFilter(ls_SQL);
            ldwc.Filter();
            if(ldwc.RowCount>0)
            dw_1.SetItemString(e.RowNumber, "contractid", ldwc.GetItemString(1, "id"));
            else
            dw_1.SetItemString(e.RowNumber, "contractid", "");
		}
		 public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			string ls_organ ="";
            DataWindowChild ldwc;
			switch (e.ColumnName)
			{
				case "provider":
					// Providers are narrowed to 6-character codes starting with the import code,
					// e.g. import 0101 keeps 010101 but not 020101; with no import the pattern is
					// '%' and all 6-character codes show.
					ls_organ =dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ?"":dw_1.GetItemString(dw_1.il_CurrentRow,"import");
                    dw_1.SetRedrawOff();
                    ldwc = dw_1.GetChild("provider");
                    ldwc.SetFilter(string.Format("(code like '{0}%') and len(code)=6", ls_organ));
                    ldwc.Filter();
                    dw_1.SetRedrawOn();
					break;
				case "import":
					dw_1.SetRedrawOff();
                    ldwc = dw_1.GetChild("import");
					ldwc.SetFilter("len(code)=4");
					ldwc.Filter();
					dw_1.SetRedrawOn();
					break;
				default:
					// Columns other than provider and import keep the base focus handling.
					base.dw_1_ItemFocusChanged(sender, e);
                    break;
					
			}
			
		}
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_code = "";
            string ls_client = "";
            string sql = "";
            string ls_price = "";
            string cl="";
            string cret = "";
            double ldeprice = -1;
            string ld = "";
            string ls_organ_client = "";
            // Nothing is done without a current header row or while ib_verify is set.
            if (dw_1.RowCount <= 0) return;
            if (dw_1.il_CurrentRow <= 0) return;
            if (ib_verify) return;
            ls_client = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? "" : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            cl = SYS.organ_code;
            // The customer prefix is its first four characters, e.g. 010203 gives 0102; shorter
            // codes are used whole.
            ls_organ_client = ls_client.Length >= 4 ? ls_client.Substring(0, 4) : ls_client;

            if (ls_client == "")
            {
                MsgBox.Show("请先输入客户!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            // The customer check runs before the base handler, and a rejection by the base stops
            // the price lookup.
            base.dw_2_ItemChanged(sender, e);
            if (e.Action == ItemChangedAction.Reject) return;
            switch (e.ColumnName)
            {
                case "code":
                    if (dw_commodity_list.RowCount <= 0)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // The committed commodity code is read from the first row of
                    // dw_commodity_list, not from e.Data.
                    ls_code = dw_commodity_list.IsItemNull(1, "code") ? "" : dw_commodity_list.GetItemString(1, "code");
                    if (ls_code == "")
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    // Candidates are client_comm rows for this code whose client starts with the
                    // prefix; the ordering prefers the exact customer at the own organ, then the
                    // prefix client at the own organ, then the exact customer at any organ, and
                    // limit 1 keeps the best.
                    sql = string.Format(@"select price from client_comm where client like '{0}%' and code='{1}'
	order by 
		(case when client='{2}' and organ='{3}' then 0 else 1 end),
		(case when client='{0}' and organ='{3}' then 0 else 1 end),
		(case when client='{2}' then 0 else 1 end) limit 1", EscapeSql(ls_organ_client), EscapeSql(ls_code), EscapeSql(ls_client), EscapeSql(cl));
                    cret = zg.GetSQLResult(sql).Replace("\r\n","").Replace("\n","");
                    // client_price first takes the row's price, or 0 when null, and is replaced
                    // together with batch_price only when the lookup returned a number.
                    dw_2.SetItemDouble(e.RowNumber, "client_price", dw_2.IsItemNull(e.RowNumber, "price") ? 0 : dw_2.GetItemDouble(e.RowNumber, "price"));
                    if (cret!= string.Empty && base_function.IsNumber(cret))
                    {
                        ldeprice = double.Parse(cret);
                        dw_2.SetItemDouble(e.RowNumber, "client_price",ldeprice );
                        dw_2.SetItemDouble(e.RowNumber, "batch_price", ldeprice);
                    }
                    break;
            }
        }
        public override string AddOperatorPurCondition(string as_sql,string as_operator)
        {
            string ls_sql = string.Empty;
            // ls_sql stays empty when dw_main has no organ_code column.
            if (dw_main.DataWindowColumnExists("organ_code"))
            {
                if (CenterID == string.Empty)
                {
                    // Without a CenterID, bills are visible when verified or when created by this
                    // organ.
                    ls_sql += string.Format(" and (ifnull(billdata_fath.verifier,'')<>'' or billdata_fath.organ_code='{0}') ", SYS.organ_code);
                }
                else
                {
                    ls_sql += string.Format(" and (billdata_fath.organ_code='{0}' or (billdata_fath.organ='{0}' and ifnull(billdata_fath.verifier,'')<>'') ) ", SYS.organ_code);//总部能看到分支的单据 前提是必须审核
                }
            }
            as_sql = base_function.gf_add_where(as_sql, ls_sql);
            return as_sql;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value fits inside a quoted SQL literal, e.g.
        /// O'Neil becomes O''Neil; null is returned as is.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}
