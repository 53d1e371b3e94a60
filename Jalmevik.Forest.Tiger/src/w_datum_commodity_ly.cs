/*
 * Two commodity maintenance windows built on w_datum_commodity_single. Each fixes the bill code at
 * "08", keys dw_2 on barcode, and writes its own jyfs value into the class's appconfig dictionary.
 * After the base initialization, each sets its own dw_1 DataWindow object.
 */
namespace Jalmevik.Forest.Tiger
{
    using System.Drawing;
    using System.Linq.Expressions;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;
    using Jalmevik;
    internal class w_datum_commodity_ly : w_datum_commodity_single
    {
        public w_datum_commodity_ly()
        {
            this.is_bill_code = "08";
            //
            dw_2.is_Primary = "barcode";
            //
            var dic = this.appconfig[this.ClassName] as g.xdic;
            // The appconfig entry is cast with as, which yields null if the entry is not a g.xdic,
            // so this indexer write needs the entry to exist already.
            dic["jyfs"] = "联营,租赁";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_datum_commodity_ly";
        }
    }

    internal class w_datum_commodity_zl : w_datum_commodity_single
    {
        public w_datum_commodity_zl()
        {
            this.is_bill_code = "08";
            //
            dw_2.is_Primary = "barcode";
            //
            var dic = this.appconfig[this.ClassName] as g.xdic;
            dic["jyfs"] = "租赁";
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_datum_commodity_zl";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            //
            dw_2.Location = new Point(372, 210);
            dw_3.Location = new Point(dw_1.Left + 18, 333);
        }
    }
}
