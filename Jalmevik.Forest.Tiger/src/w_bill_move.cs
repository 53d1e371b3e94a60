/*
 * Registers the two configuration entries for this bill window under its class name: a list box
 * choosing which goods get their provider purchase price updated from this bill after audit, and a
 * free-text remark.
 */
using g;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalmevik.Forest.Tiger;
namespace Jalmevik.Forest.Tiger
{
    class w_bill_move : w_bill_basic_move
    {
        public w_bill_move()
        {
            List<xdic> rows = new List<xdic>();
            // The value string pairs a shown label with a stored value, tab between them and slash
            // between pairs; the default "不更新" is one of those stored values.
            rows.Add(new xdic("code", "ACC_ADC", "title", "更新资料进价", "type", "listbox", "value", "不更新\t不更新/更新生鲜Plu商品\t生鲜Plu商品/更新非特供价商品\t非特供价商品/更新所有商品\t所有商品", "default", "不更新", "tips", "若进行更新,则在审核单据后,以本单据中的进价更新该厂商资料中的进价!"));
            rows.Add(new xdic("code", "remark", "title", "备注", "type", "text", "value", "", "default", ""));
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = rows;
        }
    }
}
