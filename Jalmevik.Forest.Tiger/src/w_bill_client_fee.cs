/*
 * Defines the registration bill for collecting client fees (客户费用收取登记单), with header rows in
 * fee_fath and detail rows in fee_chi. The constructor fixes the bill code, title, detail-grid key
 * columns and the verify and rollback procedures. ue_initializtion binds the four DataWindows, and
 * the tree and footer share the header's data. AddCondition turns query fields into SQL fragments.
 * The right-click menu gathers the listed bills and their detail rows for the SMS window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static Jalmevik.Forest.Tiger.Program;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_client_fee : w_basic_bill
	{
		public w_bill_client_fee()
		{
			this.is_bill_code = "bill_164";
			this.is_bill_type = "客户费用收取登记单";
			// The title takes the organ code from its third character on plus the first two
			// characters of the configured message; Substring throws if the organ code is shorter
			// than 2.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			this.dw_2.is_LastColumn = "remark";
			this.dw_2.is_FirstColumn = "provider";
			this.dw_2.is_FindStr = "(isnull(provider) or provider='')";
			this.dw_2.is_Primary = "provider";	
			this.is_verify_proc = "up_service_fee_verify";	
			this.is_cancel_proc = "up_service_fee_rollback";	
			
		}
		
		/// <summary>
		/// Table names are assigned before the base call, so they are in place when it runs.
		/// Afterwards the DataWindow objects are bound, the tree and footer share the header's
		/// rows, and InsertRow(0) appends one blank header row.
		/// </summary>
		public  override void ue_initializtion()
		{
			this.DSTable = "fee_fath";
			this.FathTable = "fee_fath";
			this.DetailTable = "fee_chi";
			this.is_query_window = "dw_bill_client_fee_query";		
			base.ue_initializtion();
			this.dw_1.DataWindowObject = "dw_bill_client_fee_fath";
			this.dw_2.DataWindowObject = "dw_bill_client_fee_chi";
			this.dw_3.DataWindowObject = "dw_bill_client_fee_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_client_fee_fath_tree";
			
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
		}
		
		/// <summary>
		/// Full-width spaces become normal spaces and the value is trimmed. If the field or the
		/// value is then empty, no condition is added. Unknown fields go to the base class.
		/// </summary>
		public override string AddCondition(string ls_item, string ls_value)
        {
            string  ls_condition = string.Empty;
            string  ls_null_str = string.Empty;
		    ls_value = ls_value.Replace("　"," ").Trim();
            if(ls_item == string.Empty || ls_value == string.Empty) return ls_condition;
            switch(ls_item.ToLower())
            {
                case "type":
				// Only the exact value 已收取 keeps the plain exists test. Any other non-empty value
				// yields ' and not exists(...)', which selects bills with no rec_detail row that
				// has an order id.
				if(ls_value == "已收取")
					ls_null_str = "";
				else
					ls_null_str = "not";
				ls_condition = string.Format(" and {0} exists(select 1 from unpointx.rec_detail rec_detail where rec_detail.billid=fee_fath.id and rec_detail.orderid is not null) ",
					                             ls_null_str);
				break;
				case "provider":
                    // This is a prefix match with single quotes doubled, so a'b becomes like
                    // 'a''b%'.
                    ls_condition = string.Format(" and exists(select 1 from fee_chi where fee_chi.provider like '{0}%' and fee_chi.id=fee_fath.id) ", ls_value.Replace("'", "''"));
					break;	
				case "manager":
                    // Matches bills whose provider is a customer corpid with a manager starting
                    // with the value.
                    ls_condition = string.Format(" and exists(select 1 from unpointx.sys_customers sys_customers where sys_customers.manager like '{0}%' "+
					                             "and sys_customers.corpid=fee_fath.provider) ", ls_value.Replace("'", "''"));
					break;	
				default:
                    ls_condition = base.AddCondition(ls_item,ls_value);
                    break;
            }
            return ls_condition;
        } 
		public override void RightMenuClicked(object sender, EventArgs e)
        {
			var ls_text = string.Empty;
			var ls_title = string.Empty;
			var ls_chinumber = string.Empty;
			var  ls_sql = string.Empty;
			List<g.xdic> bcs = null;
			List<g.xdic> rss = null;	
			
			// Only a menu item supplies text. Any other sender leaves the text empty and falls to
			// the base handler.
			if(sender is System.Windows.Forms.ToolStripMenuItem)
			{
                ToolStripMenuItem menItem = sender as ToolStripMenuItem;
                ls_text = menItem.Text;
			}		
			switch(ls_text)
			{
				case "发送短信":
					try
					{	
						u_infobox.setinfo("正在提取数据...");
						bcs = dw_tree.ExportJson(1,dw_tree.RowCount,"dddw=yes","");
						// Quotes each tree row's id and joins them, so ids A1 and B2 give
						// 'A1','B2' for the IN list. An empty tree gives ''.
						ls_chinumber = "'" + string.Join("','",bcs.Select(cc => cc.GetString("id"))) + "'";
						ls_sql = string.Format("select * from fee_chi where id in ({0})",ls_chinumber);			
						rss = zg.GetSQLJSon(ls_sql) as List<g.xdic> ;
						w_ServiceFee_sms ix = new w_ServiceFee_sms();
						ix.bcs = bcs;
						ix.rss = rss;
						this.OpenChildWindow(ix, "M", "");
					}
					finally
					{
						// Runs even when the export, the query or the window opening throws, so
						// the status text is cleared.
						u_infobox.setinfo("");
					}
					break;
				default:
					 base.RightMenuClicked(sender, e); 									
					break;
			}
		}								
	}
}
