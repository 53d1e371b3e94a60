// The detail style of the integral bills: by card type the code is picked from the card types, by commodity it is typed in.
namespace Jalmevik.Forest.Tiger
{
    internal partial class w_bill_integral_set
    {
        public void ModifyChildStyle(string ls_type)
        {
            if (ls_type == is_type || ls_type == string.Empty) return;
            is_type = ls_type;
            dw_2.SetRedrawOff();
            if (ls_type == "卡类")
            {
                dw_2.Modify("code.dddw.name='d_dddw_vip_type'");
                dw_2.Modify("code.dddw.displaycolumn=name");
                dw_2.Modify("code.dddw.datacolumn=code");
                dw_2.DataWindowChildRemoteRetrieve(zg, "code");
            }
            else
            {
                dw_2.Modify("code.dddw.name=''");
            }
            dw_2.SetRedrawOn();
        }
    }
}
