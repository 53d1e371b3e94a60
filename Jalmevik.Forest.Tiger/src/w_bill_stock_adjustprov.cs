/*
 * Configures a supplier stock adjustment bill on top of the stock-out bill by naming its tables,
 * procedures and DataWindow objects, then guards edits to the detail rows. Before a detail cell in
 * dw_2 changes, the header's provider and contract must be filled whenever those columns are
 * visible, and the item must have a provider_price row for that contract and provider. After a
 * change, a new item code clears its client price and a manual price edit needs the user's
 * confirmation.
 */
using System;
using System.Web;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;

namespace Jalmevik.Forest.Tiger
{
    public class w_bill_stock_adjustprov : w_bill_stockout
    {
        public w_bill_stock_adjustprov()
			: base()
        {
        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_117";
		    is_bill_type = "库存供应商调整单";

		    // Bill code and type are set before the base call so they are in place while it runs;
		    // everything below is assigned after it, so these values replace any that the base
		    // sets.
		    base.ue_initializtion();

            // The title is the organ code without its first two characters, followed by the first
            // two characters of the configured message; organ_code needs at least two characters
            // or Substring throws.
            is_bill_title = SYS.organ_code.Substring(2) + 
		        g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2); 	// 单据标题

		    dw_2.is_LastColumn = "remark";         // 设置结尾列
		    dw_2.is_FirstColumn = "code";          // 设置开始输入列
		    dw_2.is_FindStr = "(isnull(code) or code='')"; //设置开始输入的插入条件

		    this.is_verify_proc = "up_bill_stock_adjustprov"; 			// 审核调用的过程名,赋空值不调用
		    this.is_cancel_proc = "none";
		
            DSTable = "billdata_fath";
            FathTable = "billdata_fath"; 
		    DetailTable = "billdata_chi";

            is_query_window = "dw_basic_bill_query";
		    this.dw_1.DataWindowObject = "dw_bill_stock_adjustprov_fath";
		    this.dw_2.DataWindowObject = "dw_bill_reced_chi"; 			
		    this.dw_3.DataWindowObject = "dw_bill_reced_fath_foot";
		    this.dw_tree.DataWindowObject  = "dw_bill_reced_fath_tree";

            // Detail rows are keyed by code and acceptid together.
            this.dw_2.PrimaryKeyColumn = "code,acceptid";
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_2_ItemChanged(sender,e);

            // A value the base handler rejected gets neither the price reset nor the prompt.
            if (e.Action == ItemChangedAction.Reject) return;
            switch(e.ColumnName)
            {
                case "code":
                    // A new item drops the previous item's client price.
                    dw_2.SetItemNull(e.RowNumber,"client_price");
                break;
                case "client_price":
                    // Declining rejects the new price.
                    if (MessageBox.Show("修改退货价可能会造成帐务不平,请谨慎修改!\r\n是否确定继续?","询问",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)!=DialogResult.Yes) { e.Action = ItemChangedAction.Reject; return; }
                 break;
            }
        }


        public override bool DataWindowCheckBeforeChanged(n_dwobject dwo, int ai_row, string as_column, string as_data, ref string as_errmsg)
        {
            bool li_result = false;
            string ls_provider = string.Empty, ls_contractid = string.Empty, query_sql = string.Empty, ls_result = string.Empty, ls_visible = string.Empty;
            li_result = base.DataWindowCheckBeforeChanged(dwo, ai_row, as_column, as_data, ref as_errmsg);
            if (!li_result) return false;

            // Only detail edits get these checks; header edits pass once the base check succeeds.
            if (dwo.Name == "dw_2")
            {
               if (dw_1.DataWindowColumnExists("provider"))
               {
                   ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow,"provider")? "":dw_1.GetItemString(dw_1.il_CurrentRow,"provider");
                   ls_visible = dw_1.Describe("provider.visible");
                   if (ls_provider==string.Empty && ls_visible == "1")
                   {
                        MsgBox.ShowError("请先输入供应商!");
                        return false;
                   }
               }

               if (dw_1.DataWindowColumnExists("contractid"))
               {
                   ls_contractid = dw_1.IsItemNull(dw_1.il_CurrentRow,"contractid")? "":dw_1.GetItemString(dw_1.il_CurrentRow,"contractid");
                   ls_visible = dw_1.Describe("contractid.visible");
                   if (ls_contractid==string.Empty && ls_visible == "1")
                   {
                        MsgBox.ShowError("请先输入合同!");
                        return false;
                   }
               }

               // The lookup is skipped when the provider equals this literal code or the provider
               // column is hidden; if there is no contractid column, an empty contract id takes
               // part in the match.
               if (dw_1.DataWindowColumnExists("provider")
                        && ls_provider !="02811390"
                    )
               {
                       ls_visible = dw_1.Describe("provider.visible");
                       if (ls_visible == "1")
                       {
                           // The new cell value is matched as the item code, and each value is
                           // escaped by SqlText before it goes between quotes.
                           query_sql = string.Format("select count(*) from provider_price where id='{0}' and provider='{1}' and code='{2}'",
                                                     SqlText(ls_contractid),SqlText(ls_provider),SqlText(as_data));
                           ls_result = zg.GetSQLResult(query_sql);

                           // A count of 0 means no price row links this item, contract and
                           // provider, so the edit is refused.
                           if (ls_result.StartsWith("0"))
                           {
                               MsgBox.ShowError("该商品不属于当前供应商");
                               return false;
                           }
                       }
                }

            }
            return true;
        }

        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            // The js argument is replaced by the base request built from as_type before the two
            // control flags are added.
            js = base.NewRequestJson(as_type);
            js["provider_ctrl"] = "YES"; //供应商
	        js["depart_ctrl"] = "YES";
	        return js;
        }

        /// <summary>
        /// Backslashes and single quotes are doubled so the value can sit inside a quoted SQL
        /// literal, e.g. a'b\c becomes a''b\\c; null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}
