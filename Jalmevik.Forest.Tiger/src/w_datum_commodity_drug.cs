/*
 * Commodity window for drug goods, with its own card object and the commodity query form. Before
 * the base save runs, it walks dw_1's new rows and works out a barcode and a code for each from
 * the barcode grid and the product code.
 */
using System;
using System.Text;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_datum_commodity_drug : w_datum_commodity_single
    {
        public w_datum_commodity_drug()
        {
        }

        public override void ue_initializtion()
        {
            is_query_window = "dw_datum_commodity_query";
            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_datum_commodity_drug";
            dw_tree.DataWindowObject = "dw_datum_commodity_list";
        }
        public override bool ue_save()
        {
            string ls_code = string.Empty, ls_barcode = string.Empty, ls_sql = string.Empty;
            string ls_code2 = string.Empty;
            StringBuilder sqlbu = new StringBuilder();
            dw_1.SetRedrawOff();
            dw_2.SetRedrawOff();
            // DataWindow rows count from 1; only rows with status NewAndModified and a non-empty
            // code are handled.
            for (int ii = 1; ii <= dw_1.RowCount; ii++)
            {
                ls_barcode = string.Empty;
                RowStatus status = dw_1.GetRowStatus(ii, DataBuffer.Primary);
                if (status != RowStatus.NewAndModified) continue;
                ls_code = dw_1.GetItemString(ii, "code");
                if (ls_code == string.Empty) continue;
                // dw_2 is filtered to the row's code and its first barcode is taken; if none
                // match, the barcode stays empty. The last filter stays on dw_2 after the loop.
                dw_2.SetFilter("code='" + ls_code + "'");
                dw_2.Filter();
                if (dw_2.RowCount > 0) ls_barcode = dw_2.GetItemString(1, "barcode");
                ls_code2 = dw_1.IsItemNull(ii, "ProductCode") ? string.Empty : dw_1.GetItemString(ii, "ProductCode");
                // With no product code, a code is made from the current time plus ii milliseconds:
                // the 17-character yyyyMMddHHmmssfff loses its first two digits, leaving 15, from
                // the two-digit year through the milliseconds.
                if (ls_code2 == string.Empty) ls_code = System.DateTime.Now.AddMilliseconds(ii).ToString("yyyyMMddHHmmssfff").Substring(2, 15);
                else ls_code = ls_code2;
                // Selecting from sysobjects where name='sysobjects' yields one row, so each insert
                // adds at most one row, and none if the barcode or code already exists.
                ls_sql = string.Format(@"insert into comm_barcode_FODDER(corpid,barcode,code)
						select 'jalmevik','{0}','{1}' from sysobjects where name='sysobjects' 
							and not exists(select 1 from comm_barcode_FODDER where barcode='{0}' or code='{1}');", ls_barcode, ls_code);
                sqlbu.Append(ls_sql);

                ls_sql = string.Format(@"insert into commodity_FODDER(corpid,code,main_barcode,....)
						select 'jalmevik','{1}','{0}' from sysobjects where name='sysobjects'
							and not exists(select 1 from commodity_FODDER where code='{1}');", ls_barcode, ls_code);
                sqlbu.Append(ls_sql);
            }
            // Redraw comes back in reverse order before the base save.
            dw_2.SetRedrawOn();
            dw_1.SetRedrawOn();
            return base.ue_save();
        }
    }
}
