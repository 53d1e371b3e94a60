/*
 * Runs the 资料删除申请单 bill window on commodity_req_fath and commodity_req_chi, set up like the other
 * commodity bills with code as the detail entry column. After the inherited commodity fill, it
 * also copies a non-empty barcode into the detail's main_barcode column when that column exists.
 */
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
class w_bill_commodity_delete : w_basic_zgbill
{
public w_bill_commodity_delete()
{
dw_2.is_FirstColumn="code";
is_MenuItems=is_MenuItems+",m_savexls,m_import";
}
public override void ue_initializtion()
{
if(CenterID != string.Empty) RemoveMenuItems = RemoveMenuItems+",m_new,m_save,m_delete,m_verify,m_cancel,";
is_bill_code="bill_003";
is_bill_type="资料删除申请单";
// A configured message shorter than two characters gives a shorter prefix.
is_bill_title=SYS.organ_code.Substring(2)+g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
is_verify_proc="up_commodity_delete_verify";
DSTable="commodity_req_fath";
FathTable="commodity_req_fath";
DetailTable="commodity_req_chi";
is_query_window="dw_basic_bill_query";
base.ue_initializtion();
dw_1.DataWindowObject="dw_bill_commodity_delete_fath";
dw_2.DataWindowObject="dw_bill_commodity_delete_chi";
dw_3.DataWindowObject="dw_bill_commodity_fath_foot";
dw_tree.DataWindowObject="dw_bill_commodity_fath_tree";
dw_2.is_FindStr="isnull(code) or code=''";
dw_1.ShareData(dw_tree);
dw_1.ShareData(dw_3);
dw_1.InsertRow(0);
return;
}
/// <summary>
/// Returns false without touching main_barcode when the base fill fails; otherwise always true.
/// </summary>
public override bool SetDataWindowCommodityExInfo(n_dwobject dwo,int li_row,g.xdic dic)
{
bool b_check=false;
string ls_value=string.Empty;
b_check=base.SetDataWindowCommodityExInfo(dwo,li_row,dic);
if(b_check==false)return false;
ls_value=ForestJson.GetItemString(dic,"barcode");
if(ls_value!=string.Empty && dwo.DataWindowColumnExists("main_barcode"))dwo.SetItemString(li_row,"main_barcode",ls_value);
return true;
}
}
}
