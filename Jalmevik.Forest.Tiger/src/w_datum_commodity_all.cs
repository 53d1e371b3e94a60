/*
 * Reuses the single-commodity window, with its own grid layout set before base initialization and
 * dw_2 keyed on barcode.
 */
namespace Jalmevik.Forest.Tiger
{
    internal class w_datum_commodity_all : w_datum_commodity_single
    {
        public w_datum_commodity_all()
        {
            this.is_bill_code = "08";
            this.dw_2.is_Primary = "barcode";
        }

        public override void ue_initializtion()
        {
            this.dw_1.DataWindowObject = "dw_datum_commodity_all";
            base.ue_initializtion();
        }
    }
}
