/*
 * Configures a promotion bill on the w_bill_salefq form for 满省 bills. The constructor filters on
 * that type and adds verify, stop and postpone menus, and initialization sets the bill type and
 * code, retitles the header and limits its query to the type.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 商品满省促销
    /// </summary>
    class w_bill_dropsale : w_bill_salefq
    {
        public w_bill_dropsale():base()
        {
            is_Filter = "type='满省'" ;
            this.is_MenuItems += ",m_verify,m_stop,m_postpone,";
        }
        public override void ue_initializtion()
        {

            is_bill_type = "商品满省促销";
            is_bill_code = "bill_082";

            base.ue_initializtion();
            this.dw_1.Modify("t_billname.text='商品满省促销单'");
            this.dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql, " and salefq_fath.bill_type='" + is_bill_type + "' ");
        }
    }
}
