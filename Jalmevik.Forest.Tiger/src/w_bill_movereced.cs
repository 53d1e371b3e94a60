/*
 * Sets up an internal goods return bill on w_bill_basic_move. The base initialisation runs first,
 * and then this window sets the bill code, title, procedures, tables and DataWindow objects.
 * Header edits check the client and export departments against their drop-down rows. Commodity
 * data coming in gets costprice copied into client_price and batch_price. When a detail row still
 * has no positive batch price, it falls back to the row's price.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;

using System.Web;
using System.ServiceProcess;

using System.Collections;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_movereced : w_bill_basic_move
    {
		public w_bill_movereced()
        {

        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_bill_code = "bill_122";
            is_bill_type = "商品内部退货单";
            // An organ code shorter than two characters makes Substring throw here.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            // The find expression matches detail rows whose code is null or empty.
            dw_2.is_FindStr = "(isnull(code) or code='')";

            is_verify_proc = "up_movereced_verify";
            is_cancel_proc = "up_movereced_rollback";
            is_treasurer_proc = "up_movereced_treasurer";

            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_bill_move_query";

            dw_1.DataWindowObject = "dw_bill_movereced_fath";
            dw_2.DataWindowObject = "dw_bill_movereced_chi";
            dw_3.DataWindowObject = "dw_bill_movereced_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_movereced_fath_tree";
        }
        //'********************************************************************
        //'  function:dw_1_ItemChanged
        //'********************************************************************
        //'  comment:表头值检查拷贝
        //'********************************************************************
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int li_row = 0;
            DataWindowChild dwc_corp;
            List<string> str = new List<string>();
            string ls_sqlstr = string.Empty;
            switch (e.ColumnName)
            {
                case "client":
                    dwc_corp = dw_1.GetChild("client");
                    // The client must match a drop-down row for the user's organ with nature 'M3'.
                    // The export department must match one whose nature is not 'M3'.
                    ls_sqlstr = string.Format("organ_code='{0}' and code='{1}' and nature='M3'", SYS.organ_code, e.Data);
                    li_row = dwc_corp.FindRow(ls_sqlstr, 1, dwc_corp.RowCount);
                    if (!(li_row > 0))
                    {
                        MessageBox.Show("无效的批发销售部门！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
                case "export":
                    dwc_corp = dw_1.GetChild("export");
                    ls_sqlstr = string.Format("organ_code='{0}' and code='{1}' and nature<>'M3'", SYS.organ_code, e.Data);
                    li_row = dwc_corp.FindRow(ls_sqlstr, 1, dwc_corp.RowCount);
                    if (li_row > 0)
                    {
                    }
                    else
                    {
                        MessageBox.Show("无效的批发出货部门,出货部门不能是批发部！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }

                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }
        public override object GetCommodityInfoEx(IForestConnection hc, object obj)
        {
            string ls_supply = string.Empty;
            string ls_client = string.Empty;
            string ls_code = string.Empty;
            int li_obj_cnt = 0;
            string ls_batch = string.Empty;
            System.Collections.IEnumerable li_enum = null;
            string ls_stock = string.Empty;
          
            if (hc == null) return null;
            if (!(dw_1.il_CurrentRow > 0)) return null;

            // A single dictionary is checked before the general IEnumerable case, because
            // dictionaries are enumerable too, and it is wrapped in a one-element array. Each
            // element is cast to xdic in the loop, is changed in place, and the method always
            // returns null.
            if (obj is System.Collections.IDictionary)
            {
                li_enum = new object[] { obj };
                
            }
            else if (obj is System.Collections.IEnumerable)
            {
                li_enum = (System.Collections.IEnumerable)obj;
            }

            if (li_enum == null) return null;
            foreach (xdic dic in li_enum)
            {
                dic["client_price"] = dic["costprice"];
                dic["batch_price"] = dic["costprice"];
            }
            return null;
        }
        public override bool SetDataWindowCommodityExInfo(n_dwobject dwo, int li_row, g.xdic dic)
        {
            string ls_sqlstr = string.Empty;
            decimal ld_price = 0;
            // Returns true on every path. Without a batch_price column nothing changes, and a
            // positive batch price is kept.
            if (dwo.DataWindowColumnExists("batch_price") == false)
            {
                return true;
            }
            ld_price = dwo.IsItemNull(li_row, "batch_price") ? 0 : dwo.GetItemDecimal(li_row, "batch_price");
            if (ld_price > 0)
            {
                return true;
            }
            ld_price = dwo.IsItemNull(li_row, "batch_price") ? 0 : dwo.GetItemDecimal(li_row, "batch_price");
            if (ld_price <= 0)
            {
                // A null or non-positive batch price is replaced, along with client_price, by the
                // row's price. For example, with price 12.5 both become 12.5, and a null price
                // gives 0.
                dwo.SetItemDecimal(li_row, "batch_price",  dwo.IsItemNull(li_row, "price") ? 0 : dwo.GetItemDecimal(li_row, "price"));
                dwo.SetItemDecimal(li_row, "client_price",  dwo.IsItemNull(li_row, "price") ? 0 : dwo.GetItemDecimal(li_row, "price"));
            }
            return true;
        }
    }
}
