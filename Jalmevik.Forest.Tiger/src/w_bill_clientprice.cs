/*
 * Handles the client price adjustment bill window over adjust_fath and adjust_chi, sharing dw_1's
 * data with the tree and footer grids. On the first focus of the header grid, the contract
 * dropdown gains an all-branches entry and the provider dropdown gains code_sys class 70 rows,
 * guarded by a flag. Each new bill is stamped with the own organ code, which the detail price
 * lookup then uses. Entering a detail commodity code resolves it, looks up the current client
 * price and presets old and new prices. Focus changes filter contracts by customer and providers
 * by the header's type.
 */
#region using

using System;
using System.Collections.Generic;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Windows.Forms;
using System.Data;
using System.Text;
using Xdic = g.xdic;
using Jalmevik;
using System.ServiceProcess;
using System.Timers;
using Microsoft.Win32;
using System.Web;
using System.Linq;
#endregion

namespace Jalmevik.Forest.Tiger
{
	class w_bill_clientprice : w_bill_adjust
	{
        /// <summary>
        /// Set once the dropdown additions are done, so dw_1_GotFocus changes the children only on
        /// the first focus.
        /// </summary>
        bool lb_load = false;
		public w_bill_clientprice() : base()
		{
			this.is_bill_code = "bill_005";
			this.is_bill_type = "客户调价单";
            is_verify_proc = "up_clientprice_verify";
            // Same title rule as the order bill; a config message shorter than 2 characters gives a
            // shorter prefix.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            dw_1.GotFocus += dw_1_GotFocus;
        }
        void dw_1_GotFocus(Object sender, EventArgs e)
        {
            int rowindex = 0;
            string sql = string.Empty;
            if (lb_load) return;
            DataWindowChild ch = dw_1.GetChild("contractid");
            // The all-branches row is inserted at the top only when absent; the contract filter in
            // dw_1_ItemFocusChanged keeps it visible for every customer.
            rowindex = ch.FindRow("code='所有分支'", 1, ch.RowCount);
            if (rowindex <= 0)
            {
                ch.InsertRow(1);
                ch.SetItemString(1, "code", "所有分支");
                ch.SetItemString(1, "name", "所有分支");
            }
            ch = dw_1.GetChild("provider");
            // An existing row with empty mj marks the class 70 rows as already added.
            rowindex = ch.FindRow("mj=''", 1, ch.RowCount);
            if (rowindex <= 0)
            {
                sql = "select code,name from code_sys where class='70' order by code desc";
                List<Xdic> list = zg.GetSQLJSon(sql) as List<Xdic>;
                // Rows arrive in descending code order and each is inserted at row 1, so they end
                // up ascending, e.g. 03, 02, 01 inserted in turn leave 01, 02, 03 at the top.
                foreach (Xdic row in list)
                {
                    ch.InsertRow(1);
                    ch.SetItemString(1, "code", row.GetString("code"));
                    ch.SetItemString(1, "name", row.GetString("name"));
                    ch.SetItemString(1, "mj", "");
                }
               
            }
            lb_load = true;
        }

		public override void ue_initializtion()
		{
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_clientprice_fath";
			dw_2.DataWindowObject = "dw_bill_clientprice_chi"; 
			dw_3.DataWindowObject = "dw_bill_clientprice_fath_foot";   
			dw_tree.DataWindowObject = "dw_bill_clientprice_fath_tree"; 
            // After ShareData the tree and footer grids show dw_1's rows, and InsertRow(0) appends
            // the first empty header row.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0); 
		}
        public override bool ue_addtive()
        {
            bool lb_cont = false;
            lb_cont = base.ue_addtive();
            // The organ is stamped only when the base add succeeded, and the detail price lookup
            // reads it back.
            if (!lb_cont) return false;
           
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            return true;
            
        }
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_code = "";
            string ls_code_new = "";
            string ls_commdity = "";
            string ls_client = "";
            bool lb_con = false;
            string ls_cont = "";
            string sql = "";
            string ls_price = "";
            string s = "";
            string organ = "";
            string ls_data = "";
            string c = "";
            double ldeprice = -1;
            string class_code = "";
            string moreitem = "";
            if (dw_1.RowCount <= 0) return;
            if (dw_1.il_CurrentRow <= 0) return;
            if (ib_verify) return;
            ls_client = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? "" : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? "" : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
            moreitem = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? "" : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
            // A customer is required unless moreitem holds a value.
            if (ls_client == "" && moreitem=="")
            {
                MsgBox.Show("请先输入客户!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            // Left four characters of the customer code, used as the client prefix in the lookup.
            ls_code = g.xapi.left(ls_client, 4);
            switch (e.ColumnName)
            {
                case "code":
                    if (e.Data.Trim() == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    c = GetCommodityCode(e.Data, ref class_code);
                    // An empty result is an invalid commodity, while "cancel" rejects without a
                    // message.
                    if (c == string.Empty)
                    {
                        e.Action = ItemChangedAction.Reject;
                        MsgBox.ShowError("无效的商品资料!");
                        return;
                    }
                    if (c== "cancel")
                    {
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    dw_2.SetItemString(e.RowNumber, "code", c);
                    // The resolved code has already been written into the row, so the typed value
                    // is rejected but focus may still move on.
                    e.Action = ItemChangedAction.RejectAndAllowFocusChange;
                    ls_commdity = c;
                    // Same ranking as in the order bill, except the organ is the header's organ
                    // column rather than the login organ.
                    sql = string.Format(@"select price from client_comm where client like '{0}%' and code='{1}'
	order by 
		(case when client='{2}' and organ='{3}' then 0 else 1 end),
		(case when client='{0}' and organ='{3}' then 0 else 1 end),
		(case when client='{2}' then 0 else 1 end) limit 1", EscapeSql(ls_code), EscapeSql(ls_commdity), EscapeSql(ls_client), EscapeSql(organ));
                    ls_price = zg.GetSQLResult(sql).Replace("\r\n","").Replace("\n","");

                    lb_con = SetDataWindowCommodityInfo(dw_2, e.RowNumber, dw_commodity_list, 1);

                    // If the commodity fields could not be set, prices, corpid and the key column
                    // are left untouched.
                    if (!lb_con) return;
                    if (ls_price != string.Empty && base_function.IsNumber(ls_price))
                    {
                        ldeprice = double.Parse(ls_price);
                        // Old and new prices both start at the current client price; with no
                        // numeric result they keep their values.
                        dw_2.SetItemDouble(e.RowNumber, "bprice_old", ldeprice);
                        dw_2.SetItemDouble(e.RowNumber, "bprice_new", ldeprice);
                    }

                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    // The header key column value is copied to the detail row when that key column
                    // is set and found in dw_main.
                    if (is_keycolumn != string.Empty && dw_main.DataWindowObjectExists(is_keycolumn))
                    {
                        ls_cont = dw_main.IsItemNull(dw_main.il_CurrentRow, is_keycolumn) ? "" : dw_main.GetItemString(dw_main.il_CurrentRow, is_keycolumn);
                        dw_2.SetItemString(e.RowNumber, is_keycolumn, ls_cont);
                    }
                    break;
               
                // Only the code case skips the base handler; every other column goes to it.
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
        }
		public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			string 			ls_client ="";
			DataWindowChild	ldwc_child;
            string 			ls_Filter="";

             string type = "";
			switch (e.ColumnName)
			{
				case "contractid":
					ls_client = dw_1.IsItemNull(e.RowNumber, "provider")?"":dw_1.GetItemString(e.RowNumber, "provider");
					ldwc_child = dw_1.GetChild("contractid");
					// In LIKE, '_' needs at least one more character, so customer 0102 keeps 0102A
					// but not 0102 itself, plus the all-branches row.
					ls_Filter=string.Format("(code like '{0}_%') or code='所有分支'",ls_client);
					ldwc_child.SetFilter(ls_Filter);
					ldwc_child.Filter();
					break;
                case "provider":
                    type = dw_1.IsItemNull(e.RowNumber, "type") ? "" : dw_1.GetItemString(e.RowNumber, "type");
                    ldwc_child = dw_1.GetChild("provider");
                    // Providers are narrowed to those whose type equals the header's type; an
                    // empty type gives type=''.
                    ls_Filter = string.Format("type='{0}'", type);
                    ldwc_child.SetFilter(ls_Filter);
                    ldwc_child.Filter();
                    break;
                
                default:
					base.dw_1_ItemFocusChanged(sender, e);
					break;
					
			}
			
		}

        private static string EscapeSql(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
	}

}
