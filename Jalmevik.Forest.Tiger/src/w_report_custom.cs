/*
 * Builds, when the report window loads, a dictionary pairing sales, stock and tax field names such
 * as busdate or sum_price with the Chinese captions for those fields.
 */
using System;
using System.Windows.Forms;

using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Adds nothing to the base report window but this load step, so all other behaviour comes from
    /// w_basic_zgreport.
    /// </summary>
    class w_report_custom : w_basic_zgreport
    {
        protected override void OnLoad(EventArgs e)
        {
            // The base load runs first, so the caption map is built only after everything the base
            // window does on load has finished.
            base.OnLoad(e);
            // Maps sales and stock field names to the Chinese captions shown in the report; keys
            // must match the field names, and the map is only built here, never passed on.
            xdic custom = new xdic();
            custom["busdate"] = "日期";
            custom["organ"] = "门店";
            custom["depart"] = "部门";
            custom["code"] = "商品编号";
            custom["main_barcode"] = "商品条码";
            custom["name"] = "商品名称";
            custom["spec"] = "规格";
            custom["package"] = "件包装";
            custom["conversion"] = "件规格";
            custom["unit"] = "单位";
            custom["sort"] = "类别";
            custom["costprice"] = "进价";
            custom["price"] = "售价";
            custom["memprice"] = "会员价";
            custom["comer"] = "来客数";
            custom["amount"] = "销售数量";
            custom["sum_cost"] = "销售成本";
            custom["sum_price"] = "销售金额";
            custom["price_statu"] = "是否特价";
            custom["spec_costprice"] = "特供价";
            custom["spec_price"] = "商品特价";
            custom["provider"] = "供应商";
            custom["main_provider"] = "主供应商";
            custom["acceptid"] = "批次";
            // Stock count and stock cost have their own captions, separate from the sales quantity
            // and sales cost above.
            custom["stock_amou"] = "存货数";
            custom["stock_cost"] = "库存成本";
            custom["jyfs"] = "经营方式";
            custom["acctype"] = "纳税方式";
            custom["ws_cost"] = "无税成本";
            custom["ws_price"] = "无税销售";
            custom["tax"] = "税统";
            custom["mark"] = "品牌";
            custom["remark"] = "备注";
        }
    }
}
