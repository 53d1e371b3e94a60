/*
 * Sets up the bill_144 window ("主供应商调整单"), which keeps its header rows in adjust_fath and its
 * detail rows in adjust_chi. The constructor registers two application config entries for this
 * class. Initialization calls the base first and then replaces the bill code, procedures, tables
 * and DataWindow objects. When a header row gains focus, or its provider is changed, the
 * supplier's jyfs is stored in is_jyfs and the detail header costprice_t is relabelled: "扣率" for
 * "联营", "进价" for anything else. New-bill requests carry provider_ctrl set to YES.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 169
namespace Jalmevik.Forest.Tiger
{
    class w_bill_provider_adjust : w_bill_datum_provider
	{

        /// <summary>
        /// Holds the operating mode (jyfs) of the current header's supplier. It is refreshed on row
        /// focus and when the provider changes, and it is empty when the header has no supplier.
        /// </summary>
        public string is_jyfs = string.Empty;
        
        public w_bill_provider_adjust() : base()
        {
            // Each entry describes one config field. The AutoTre checkbox lists its two options as
            // label-tab-value pairs separated by '/', and it defaults to NO.
            List<g.xdic> appcfg = new List<g.xdic>() { 
               new g.xdic() {{ "code","AutoTre"},{ "title","单据自动复核"},{ "type","checkbox"},{ "text","单据自动复核"},{ "value","单据自动复核\tYES/单据自动复核\tNO"},{ "default","NO"} ,{ "tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}},
               new g.xdic() { {"code","remark"},{"title","备注"},{"type","text"},{"value",""},{"default",""} }
            };

            (appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = appcfg;
        }
        public override void ue_initializtion()
        {

            // The base initialization runs first, so every assignment below overrides whatever the
            // base set.
            base.ue_initializtion();

            is_bill_code = "bill_144";
            is_bill_type = "主供应商调整单";
            // Title is the organ code from its third character on, plus the first two characters
            // of the configured message. Organ codes shorter than 2 characters throw; a message
            // shorter than 2 characters is used whole.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_adjustprov_verify";
            is_cancel_proc = string.Empty;                    //无复核取消过程
            is_treasurer_proc = "up_adjustprov_treasurer";



            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";

            is_query_window = "dw_basic_bill_query";

            dw_1.DataWindowObject = "dw_bill_adjustprov_fath";
            dw_2.DataWindowObject = "dw_bill_adjustprov_chi";
            dw_3.DataWindowObject = "dw_bill_adjustprov_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_adjustprov_fath_tree";

            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            // This expression matches detail rows whose code is null or empty.
            dw_2.is_FindStr = "(isnull(code) or code='')";

        }
        public override void dw_1_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ls_provider = string.Empty;
            string ls_jyfs = string.Empty;
            string ls_column_name = string.Empty;
            string ls_value = string.Empty;
            base.dw_1_RowFocusChanged(sender, e);

            // Row 0 means no row has focus, so is_jyfs and the column label keep their previous
            // values.
            if (e.RowNumber == 0) return;

            if ((dw_1).RowCount > 0)
            {
                ls_provider = dw_1.IsItemNull(e.RowNumber, "provider") ? string.Empty : (dw_1).GetItemString(e.RowNumber, "provider");
            }
            if (ls_provider != string.Empty)
            {
                // Backslashes and single quotes in the code are escaped before it goes into the
                // SQL. Line breaks are stripped from the result so the text can be compared
                // exactly with "联营".
                ls_jyfs = zg.GetSQLResult(string.Format("select jyfs from provider where code='{0}'", ls_provider.Replace("\\", "\\\\").Replace("'", "''"))).Replace("\r\n", "").Replace("\n", "");
            }
            ls_value = dw_2.Describe("costprice_t.text");

            // Redraw is turned off only around the label change and is turned back on below. The
            // label is modified only when it differs from the wanted text.
            dw_2.SetRedrawOff();
            is_jyfs = ls_jyfs;
            if (ls_jyfs == "联营")
            {
                if (ls_value != "扣率")
                {
                    dw_2.Modify("costprice_t.text='扣率'");
                }
            }
            else
            {
                if (ls_value != "进价")
                {
                    dw_2.Modify("costprice_t.text='进价'");
                }
            }

            dw_2.SetRedrawOn();




        }

        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_name = string.Empty;
            int ll_find = 0;
            string ls_jyfs = string.Empty;
            string ls_value = string.Empty;

            base.dw_1_ItemChanged(sender, e);

            // If the base handler rejected the change, nothing is updated here.
            if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject) return;
            Sybase.DataWindow.DataWindowChild dwchild;
            switch (e.ColumnName)
            {
                case "provider":
                    ls_name = e.Data;
                    dwchild = (dw_1).GetChild("provider");
                    // Looks up the typed code in the provider dropdown. When the code is not found
                    // (ll_find of 0 or less), is_jyfs and the label keep their previous values.
                    ll_find = dwchild.FindRow("code='" + ls_name + "'", 1, dwchild.RowCount);
                    if (ll_find > 0)
                    {
                        ls_jyfs = dwchild.GetItemString(ll_find, "jyfs");
                        ls_value = dw_2.Describe("costprice_t.text");
                        dw_2.SetRedrawOff();
                        is_jyfs = ls_jyfs;
                        if (ls_jyfs == "联营")
                        {
                            if (ls_value != "扣率")
                            {
                                dw_2.Modify("costprice_t.text='扣率'");
                            }
                        }
                        else
                        {
                            if (ls_value != "进价")
                            {
                                dw_2.Modify("costprice_t.text='进价'");
                            }
                        }
                        dw_2.SetRedrawOn();
                    }                        
                    break;
            }
        }
        public override g.xdic NewRequestJson(string as_type = "", g.xdic js = null)
        {
            g.xdic js1 = base.NewRequestJson(as_type, js);
            // Marks the request as provider-controlled. For corpid 502214, the nature is also set
            // to the manufacturer catalogue type.
            if (js1 != null) js1["provider_ctrl"] = "YES";
            if (SYS.corpid == "502214")
                js1["nature"] = "厂商产品目录";
            return js1;
        }
	}
}
