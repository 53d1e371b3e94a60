/*
 * Sets up the return bill for 联营 and 租赁 goods on top of w_bill_stockout, giving it its own bill
 * code, procedures, tables and layouts. Before an item is typed into the detail, it checks that
 * the header has a supplier and a contract where those columns are visible, and that the supplier
 * matches the first commodity list row. Supplier and department control are always requested, and
 * only items of nature 联营单品 or 联营号 are accepted.
 */
using System;
using System.Windows.Forms;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Return bill for 联营 and 租赁 goods.
    /// </summary>
    public class w_bill_reced_ly : w_bill_stockout
    {
        /// <summary>
        /// Stores 联营,租赁 as the jyfs entry of this window's shared appconfig record, keyed by
        /// ClassName.
        /// </summary>
        public w_bill_reced_ly()
        {
            (appconfig[ClassName] as g.xdic)["jyfs"] = "联营,租赁";
        }

        public override void ue_initializtion()
        {
            // Bill code and type are assigned before the base call, so they are already in place
            // while base initialization runs.
            this.is_bill_code = "bill_118";
            this.is_bill_type = "联营商品退货单";

            base.ue_initializtion();

            // Drops the first two characters of the organ code and appends the first two
            // characters of the bill config message, so organ 0105 with message AB... gives 05AB.
            // An organ code shorter than 2 throws.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            this.dw_2.is_LastColumn = "remark";
            this.dw_2.is_FirstColumn = "code";
            // Matches detail rows whose code is null or empty.
            this.dw_2.is_FindStr = "(isnull(code) or code='')";

            this.is_verify_proc = "up_reced_ly_verify";
            this.is_cancel_proc = "up_reced_ly_rollback";

            this.DSTable = "billdata_fath";
            this.FathTable = "billdata_fath";
            this.DetailTable = "billdata_chi";
            this.is_query_window = "dw_basic_bill_query";            

            this.dw_1.DataWindowObject = "dw_bill_reced_ly_fath";
            this.dw_2.DataWindowObject = "dw_bill_reced_ly_chi";
            this.dw_3.DataWindowObject = "dw_bill_reced_ly_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_reced_ly_fath_tree";
            // Set after the DataWindowObject is loaded, so the key applies to the new detail
            // object.
            this.dw_2.PrimaryKeyColumn = "code,acceptid";
            // acceptid stays in the key but is hidden in this layout.
            this.dw_2.Modify("acceptid.visible=0");
        }

        public override bool DataWindowCheckBeforeChanged(n_dwobject dwo, int ai_row, string as_column, string as_data, ref string as_errmsg)
        {
            bool ib_ret = false;
            string ls_provider = string.Empty;
            string ls_contractid = string.Empty;
            string ls_visible = string.Empty;
            string ls_sql = string.Empty;

            // The base checks run first, and any failure stops the change.
            ib_ret = base.DataWindowCheckBeforeChanged(dwo, ai_row, as_column, as_data, ref as_errmsg);
            if (!ib_ret) return false;

            switch (dwo.Name)
            {
                case "dw_2":
                    if (this.dw_1.DataWindowColumnExists("provider"))
                    {
                        ls_provider = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider");
                        ls_visible = this.dw_1.Describe("provider.visible");
                        // An empty supplier blocks entry only while the provider column is
                        // visible.
                        if (ls_provider == string.Empty && ls_visible == "1")
                        {
                            MsgBox.ShowError("请先输入供应商!");
                            return false;
                        }
                    }
                    if (this.dw_1.DataWindowColumnExists("contractid"))
                    {
                        ls_contractid = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "contractid") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "contractid");
                        ls_visible = this.dw_1.Describe("contractid.visible");
                        if (ls_contractid == string.Empty && ls_visible == "1")
                        {
                            MsgBox.ShowError("请先输入合同!");
                            return false;
                        }
                    }
                    // Supplier 02811390 is exempt. Other suppliers must match the provider on the
                    // first row of the commodity list. The ls_sql built here is never executed.
                    if (this.dw_1.DataWindowColumnExists("provider") && ls_provider != "02811390")
                    {
                        // Visibility is read again because ls_visible may still hold the
                        // contractid visibility from the block above.
                        ls_visible = this.dw_1.Describe("provider.visible");
                        if (ls_visible == "1")
                        {
                            ls_sql = string.Format("select count(*) from provider_price where id='{0}' and provider='{1}' and code='{2}'", ls_contractid, ls_provider, as_data);
                            // A null provider on that row becomes empty, so any other non-empty
                            // supplier is rejected.
                            string ls_provider_tmp = this.dw_commodity_list.IsItemNull(1, "provider") ? string.Empty : this.dw_commodity_list.GetItemString(1, "provider");
                            if (ls_provider != ls_provider_tmp)
                            {
                                MsgBox.ShowError("该商品不属于当前供应商");
                                return false;
                            }
                        }
                    }
                    // Changes in other DataWindows get no extra checks and return true.
                    break;
            }

            return true;
        }
        public override g.xdic NewRequestJson(string as_type = "", g.xdic js = null)
        {
            js = base.NewRequestJson(as_type, null);
            // Supplier and department control are always on here. The ZG_PROVIDER exemption used
            // by w_bill_reced does not apply.
            js["provider_ctrl"] = "YES";
            js["depart_ctrl"] = "YES";

            return js;
        }

        public override bool VerifyCommodityInfo(g.xdic rs, g.xdic cfg = null, string as_change = null)
        {
            // Any caller's cfg is replaced, so only items of nature 联营单品 or 联营号 are accepted.
            cfg = new g.xdic { { "nature", "联营单品,联营号" } };
            return base.VerifyCommodityInfo(rs, cfg, as_change);
        }
    }
}
