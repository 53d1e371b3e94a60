
/*
 * Fresh goods window. After base setup it uses commodity as master and comm_barcode as detail,
 * with a fresh goods card, a barcode grid and a component grid.
 */
namespace Jalmevik.Forest.Tiger
{
    class w_datum_commodity_freshgoods : w_datum_commodity_piece
    {
        public w_datum_commodity_freshgoods()
        {

        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_bill_code = "08";
            DSTable = "commodity";
            FathTable = "commodity";
            DetailTable = "comm_barcode";
            is_query_window = "dw_datum_commodity_query";

            dw_1.DataWindowObject = "dw_datum_commodity_freshgoods";

            dw_2.DataWindowObject = "dw_datum_comm_barcode";
            dw_tree.DataWindowObject = "dw_datum_commodity_list";

            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "barcode";
            dw_2.is_Primary = "barcode";
            // Barcode rows with a null or empty barcode are the ones this finds.
            dw_2.is_FindStr = "(isnull(barcode) or barcode='')";
            // Component rows link to the card through id.
            dw_3.is_FathColumns = "id";
            dw_3.DataWindowObject = "dw_datum_commodity_freshgoods_chi";
            dw_3.is_Primary = "id";

        }
    }
}
