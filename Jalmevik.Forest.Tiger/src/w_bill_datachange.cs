/*
 * Sets up the bill_064 data-change bill on top of w_bill_accept, using the shared billdata tables.
 * A new bill gets the login organ, a default provider and contract, and the import department
 * "卖场", which is inserted into the dropdown when missing. Entering a detail code stamps the row
 * with a tick-based acceptid. For corporation 502289, the cost and dates may be copied from a
 * source order, and in this exact class a new row is added for the next code. ue_initializtion
 * caches the department dropdown that ue_addtive uses, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
namespace Jalmevik.Forest.Tiger
{
    class w_bill_datachange : w_bill_accept
    {
 		/// <summary>
 		/// Department dropdown of the import column, cached in ue_initializtion and null before
 		/// then.
 		/// </summary>
 		DataWindowChild idwc_depart = null;
    	public w_bill_datachange()
        {

        }
		static string EscapeSqlText(string value)
		{
			return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
		}
		public override void ue_initializtion()
		{
			string ls_cost = string.Empty;
			base.ue_initializtion();
			is_bill_code = "bill_064";
			is_bill_type = "商品验收入库管理";
			// Substring(2) throws if the organ code is shorter than two characters; a shorter
			// configured message is taken whole.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			is_verify_proc = "up_datachange_verify";
			is_cancel_proc = "";
			is_treasurer_proc =string.Empty;
			DSTable = "billdata_fath";
			FathTable = "billdata_fath";
			DetailTable = "billdata_chi";
			is_query_window = "dw_basic_bill_query";
			dw_1.DataWindowObject = "dw_bill_datachange_fath";
			dw_2.DataWindowObject = "dw_bill_datachange_chi";
			dw_3.DataWindowObject = "dw_bill_datachange_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_datachange_fath_tree";
			dw_2.is_LastColumn = "remark";
			dw_2.is_FirstColumn = "code";
			dw_2.is_FindStr = "(isnull(code) or code='')";
			// acceptid is among the key columns, so rows with the same code and barcode are still
			// told apart by their stamp.
			dw_2.PrimaryKeyColumn = "code,barcode,acceptid";
			idwc_depart = dw_1.GetChild("import");

			// For corporation id 502289, sourceid becomes an editable dropdown over d_dddw_orderpc
			// that shows name, stores code and retrieves automatically.
			if(SYS.corpid == "502289")
			{
				dw_1.Modify("sourceid.dddw.name='d_dddw_orderpc'");
				dw_1.Modify("sourceid.dddw.displaycolumn=name");
				dw_1.Modify("sourceid.dddw.datacolumn=code");
				dw_1.Modify("sourceid.dddw.AutoRetrieve=yes");
				dw_1.Modify("sourceid.dddw.allowedit=yes");
			}
		}
		public override bool ue_addtive()
		{
			string ls_sourceid = string.Empty;
			string ls_code = string.Empty;
			string ls_barcode = string.Empty;
			string ls_costid = string.Empty;
			int i = 0;
			int li_find = 0;
			if(!base.ue_addtive()) return false;
			dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
			dw_1.SetItemString(dw_1.il_CurrentRow, "provider", "主供应商");
    		dw_1.SetItemString(dw_1.il_CurrentRow, "contractid", "主供应商");
			//默认卖场
			li_find = idwc_depart.FindRow("nature='M1' or nature='M4'", 1, idwc_depart.RowCount);
			i = idwc_depart.FindRow("code='卖场'", 1, idwc_depart.RowCount);
			if(li_find > 0 && i <= 0)	//卖场
			{
				li_find = idwc_depart.InsertRow(1);
				idwc_depart.SetItemString(li_find, "code", "卖场");
				idwc_depart.SetItemString(li_find, "name", "[卖场]卖场");
			}
			// The default is set only with at least two rows. For example, one M1 department plus
			// the inserted entry makes two rows, so import becomes "卖场".
			if(idwc_depart.RowCount >= 2)	//卖场
			{
				li_find = idwc_depart.FindRow("code='卖场'", 1, idwc_depart.RowCount);
				if(li_find > 0) dw_1.SetItemString(dw_1.il_CurrentRow, "import", "卖场");
			}
			return true;
		}
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_acceptid = string.Empty;
			string ls_code = string.Empty;
			string ls_sourceid = string.Empty;
    		string ls_sql = string.Empty;
    		string ls_import = string.Empty;
    		string ls_value = string.Empty;
    		List<g.xdic> jdata = null;
    		int i = 0;
			switch (e.ColumnName)
			{
				case "code":
					// The base handler runs first, and if it rejects the code nothing else is
					// done.
					base.dw_2_ItemChanged(sender, e);
					if(e.Action== ItemChangedAction.Reject) return;
					ls_sourceid = dw_1.IsItemNull(dw_1.il_CurrentRow, "sourceid") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "sourceid");
					// ls_import holds the header's organ, not its import department; it restricts
					// the order lookup to that organ's departments.
					ls_import = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
					ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
					if(ls_code == string.Empty) return;
					
					// A source id without "DH" makes the code lookup read that order bill of this
					// organ's departments. Missing or non-date fields are left untouched.
					if(SYS.corpid == "502289" && ls_sourceid.IndexOf("DH") < 0)
					{
						ls_sql = string.Format(@"select billdata_chi.costprice,billdata_chi.makedate,billdata_chi.validate from billdata_chi inner join billdata_fath on billdata_fath.billid='{2}' and billdata_fath.bill_type='商品订货单' and billdata_fath.import in (select code from sys_depart where sys_depart.organ='{1}') and billdata_chi.id=billdata_fath.id
									where billdata_chi.code='{0}' limit 1", EscapeSqlText(ls_code), EscapeSqlText(ls_import), EscapeSqlText(ls_sourceid));
						jdata = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
						if(jdata != null && jdata.Count > 0){
							g.xdic jd = jdata.FirstOrDefault();
                            dw_2.SetItemDecimal(e.RowNumber, "costprice", jd.GetDecimal("costprice"));
                            ls_value = jd.GetString("makedate");
                            if(ls_value.IsDateTime())
                            	dw_2.SetItemDateTime(e.RowNumber, "makedate", DateTime.Parse(ls_value));
                            ls_value = jd.GetString("validate");
                            if(ls_value.IsDateTime())
                            	dw_2.SetItemDateTime(e.RowNumber, "validate", DateTime.Parse(ls_value));
						}
					}
					// The acceptid is the current DateTime tick count as a string.
					ls_acceptid = DateTime.Now.Ticks.ToString();
					dw_2.SetItemString(e.RowNumber, "acceptid", ls_acceptid);
					
					// Only this exact class, not windows derived from it, sets the amount to 1,
					// appends a blank row, and moves to its code column.
					if(ClassName == "w_bill_datachange")
					{
                        //加一行商品明细
                        dw_2.SetItemDecimal(e.RowNumber, "amount", 1);
                        i = dw_2.InsertRow(0);
						dw_2.ScrollToRow(i);
			            dw_2.SetColumn("code");
                        dw_2.ib_EnterKey = false;
					}
					break;
				default:
					base.dw_2_ItemChanged(sender, e);
					break;
			}
		}
		public override g.xdic NewRequestJson(string as_type = "",g.xdic js=null)
        {
        	js = base.NewRequestJson(as_type,null);
			// Every request from this bill adds depart_ctrl set to NO on top of the base fields.
			js["depart_ctrl"] = "NO";
            return js;
        }
    }
}
