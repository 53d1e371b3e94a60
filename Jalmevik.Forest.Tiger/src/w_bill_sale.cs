/*
 * Sets up a sale window like the receiving bill: amount defaults to 1 and is skipped by tab, code
 * and barcode together key each line, the batch sale layout is used for printing, and code
 * searches are widened to barcodes.
 */
namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Windows.Forms;
    using System.Speech.Synthesis;
    using System.Media;
    using System.Security.Cryptography;

    internal class w_bill_sale : w_bill_batchsale
    {
        public w_bill_sale()
        {
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            this.dw_2.Modify("amount.initial='1'");
            this.dw_2.Modify("barcode.width=550");
            this.dw_2.Modify("amount.TabSequence=0");
            this.is_print_id = "w_bill_batchsale";
            this.dw_2.PrimaryKeyColumn = "code,barcode";
        }

        public override string AddDetailCondition(string ls_item, string ls_data)
        {
            string ls_condition = string.Empty;
            if (ls_item != null)
            {
                if (ls_item != "code")
                {
                    // Only the code item adds a filter; other items get an empty condition.
                    return ls_condition;
                }
                object[] args = new object[] { (ls_data ?? string.Empty).Replace("'", "''") };
                // Doubled quotes keep the text inside its SQL literal; a null search text becomes
                // empty, so every pattern is just '%'.
                ls_condition = string.Format(" and (billdata_chi.code like '{0}%' or billdata_chi.barcode like '%{0}' or exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity.code)) ", args);
            }
            return ls_condition;
        }
    }
}
