/*
 * Runs a bill window whose header (dw_1, sharing its rows with dw_tree and dw_3) picks a commodity
 * and whose detail grid (dw_2) holds that commodity's ingredient items. Choosing the commodity
 * reloads dw_2 from two SQL reads: items already saved in commodity_acc, then the remaining active
 * class 'CA' entries from code_list, merged and ordered by code. Typing a barcode in dw_2 looks up
 * commodity data through zg and the inherited helpers, filling one row per commodity found. An
 * added menu entry edits the 'CA' item list itself, and AddCondition supplies extra filters for
 * the inherited query.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
class w_bill_commodity_acc : w_basic_zgbill
{
public w_bill_commodity_acc()
{
dw_2.is_FirstColumn="barcode";
is_MenuItems=is_MenuItems+",m_savexls,m_import";
}
public override void ue_initializtion()
{
if(CenterID != string.Empty) RemoveMenuItems = RemoveMenuItems+",m_new,m_save,m_delete,m_verify,m_cancel,";
is_bill_code="bill_094";
is_bill_type="商品资料配料表";
// Title is the organ code minus its first two characters, then the first two characters of the
// configured message; a config value shorter than two characters is used whole.
is_bill_title=SYS.organ_code.Substring(2)+g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
is_verify_proc="up_commodity_acc_verify";
is_cancel_proc="up_commodity_acc_rollback";
DSTable="adjust_fath";
FathTable="adjust_fath";
DetailTable="adjust_chi";
is_query_window="dw_basic_bill_query";
// Bill, table and procedure settings are assigned before base.ue_initializtion and the DataWindow
// objects only after it, so new settings belong on the matching side of this call.
base.ue_initializtion();
dw_1.DataWindowObject="dw_bill_commodity_acc_fath";
dw_2.DataWindowObject="dw_bill_commodity_acc_chi";
dw_3.DataWindowObject="dw_bill_commodity_acc_fath_foot";
dw_tree.DataWindowObject="dw_bill_commodity_acc_fath_tree";
dw_2.is_FindStr="isnull(code) or code=''";
// dw_tree and dw_3 share dw_1's rows, so the single header row inserted next appears in all three.
dw_1.ShareData(dw_tree);
dw_1.ShareData(dw_3);
dw_1.InsertRow(0);
return;
}
/// <summary>
/// Makes a value fit inside a single-quoted SQL literal: null becomes empty and each backslash and
/// single quote is doubled, so a\b'c becomes a\\b''c.
/// </summary>
private static string SqlText(string as_value)
{
return (as_value??string.Empty).Replace("\\","\\\\").Replace("'","''");
}
/// <summary>
/// RightMenuClicked selects its handler by the same title text added here, so the two strings must
/// stay identical.
/// </summary>
public override List<g.xdic> CreateMenuList(string as_menu)
{
List<g.xdic> lds=null;
lds=base.CreateMenuList(as_menu);
g.xdic dic=new g.xdic(new object[]{"name","m_commodity_acc_set","title","商品配料项目设置"});
lds.Add(dic);
return lds;
}
/// <summary>
/// Only a provider change does work here; '重新读取配料表' leaves ls_provider empty and returns at the
/// check below, and every other column goes to the base handler.
/// </summary>
public override void dw_1_ItemChanged(object sender,Sybase.DataWindow.ItemChangedEventArgs e)
{
g.xdic dic=null;
object lds=null;
List<g.xdic> lsList=null;
string ls_provider=string.Empty;
string ls_value=string.Empty;
string ls_sql=string.Empty;
switch(e.ColumnName)
{
case "provider":
 {
lds=GetCommodityList(e.Data,dic,true);
if((lds is g.xdic) && (lds as g.xdic).GetString("code")=="cancel")
{
e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
return;
}
if(lds is List<g.xdic>)lsList=lds as List<g.xdic>;
// If the lookup returned neither a cancel marker nor a list, lsList is still null and the edit is rejected.
g.xdic row=lsList?.FirstOrDefault();
if(row==null)
{
e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
return;
}
// billid shows the commodity name with its spec in brackets when present: name Tea and spec 500g
// give Tea[500g].
ls_value=row.GetString("name")+((row.GetString("spec")==string.Empty)?"":"["+row.GetString("spec")+"]");
dw_1.SetItemString(e.RowNumber,"billid",ls_value);
ls_provider=row.GetString("code");
dw_1.SetItemString(e.RowNumber,"provider",ls_provider);
// Both cells were written directly, so the typed text is discarded while focus may still move on.
e.Action=Sybase.DataWindow.ItemChangedAction.RejectAndAllowFocusChange;
break;
 }
case "重新读取配料表":
 {
break;
 }
default:
 {
base.dw_1_ItemChanged(sender,e);
return;
 }
}
if(ls_provider==string.Empty)return;
// First read: the commodity's saved active items from commodity_acc, each given as ccode the
// lowest 'CA' code_list code whose name matches the item, so it sorts among the list entries.
ls_sql=string.Format("select\r\n\t\t\t\t\t\t'{0}' as corpid,\r\n\t\t\t\t\t\t'{1}' as id,\r\n\t\t\t\t\t\tcommodity_acc.no as code,\r\n\t\t\t\t\t\tcommodity_acc.code as barcode,\r\n\t\t\t\t\t\tcommodity_acc.item as item_source,\r\n\t\t\t\t\t\tcommodity_acc.message as item_target,\r\n\t\t\t\t\t\t(case when commodity_acc.state='禁用' then 0 else 1 end) as status,\r\n\t\t\t\t\t\tcommodity.name,\r\n\t\t\t\t\t\tcommodity.spec,\r\n\t\t\t\t\t\tcommodity.unit,\r\n\t\t\t\t\t\tcommodity.costprice,\r\n\t\t\t\t\t\tcommodity.price as price_old,\r\n\t\t\t\t\t\tcommodity.sort,\r\n\t\t\t\t\t\tcommodity.nature,\r\n\t\t\t\t\t\tcommodity_acc.no as tick,\r\n\t\t\t\t\t\t(select min(code) from code_list where code_list.class='CA' and code_list.name=commodity_acc.item) as ccode,\r\n\t\t\t\t\t\tuuid() as kd\r\n\t\t\t\t\tfrom commodity_acc inner join commodity on commodity.code='{2}' \r\n\t\t\t\t\twhere commodity_acc.code='{2}'\r\n\t\t\t\t\t\tAND commodity_acc.state='正常'\r\n\t\t\t\t\t\tand commodity_acc.bill_type='商品资料配料表'\r\n\t\t\t\t\torder by ccode\r\n\t\t\t\t\t",SYS.corpid,SqlText(is_billid),SqlText(ls_provider));
List<g.xdic> lsxdic=zg.GetSQLJSon(ls_sql) as List<g.xdic>;
// Second read: active 'CA' items not yet saved for this commodity, as new rows with an empty
// item_target and status 1.
ls_sql=string.Format("select\r\n\t\t\t\t\t\tcode_list.corpid,\r\n\t\t\t\t\t\t'{1}' as id,\r\n\t\t\t\t\t\tcode_list.code,\r\n\t\t\t\t\t\t'{2}' as barcode,\r\n\t\t\t\t\t\tcode_list.name as item_source,\r\n\t\t\t\t\t\t'' as item_target,\r\n\t\t\t\t\t\t1 as status,\r\n\t\t\t\t\t\tcommodity.name,\r\n\t\t\t\t\t\tcommodity.spec,\r\n\t\t\t\t\t\tcommodity.unit,\r\n\t\t\t\t\t\tcommodity.costprice,\r\n\t\t\t\t\t\tcommodity.price as price_old,\r\n\t\t\t\t\t\tcommodity.sort,\r\n\t\t\t\t\t\tcommodity.nature,\r\n\t\t\t\t\t\tcode_list.code as tick,\r\n\t\t\t\t\t\tcode_list.code as ccode,\r\n\t\t\t\t\t\tuuid() as kd\r\n\t\t\t\t\tfrom code_list inner join commodity on commodity.code='{2}'\r\n\t\t\t\t\twhere code_list.class='CA' and code_list.state='正常'\r\n\t\t\t\t\t\tand not exists(select 1 from commodity_acc where commodity_acc.code='{2}' and commodity_acc.state='正常' and commodity_acc.bill_type='商品资料配料表' and commodity_acc.item=code_list.name)\r\n\t\t\t\t\torder by\r\n\t\t\t\t\t\tcode_list.code\r\n\t\t\t\t\t",SYS.corpid,SqlText(is_billid),SqlText(ls_provider));
List<g.xdic> lsxdicList=zg.GetSQLJSon(ls_sql) as List<g.xdic>;
lsxdic.AddRange(lsxdicList);
// OrderBy compares ccode as strings and is stable, so on equal codes saved items stay ahead of
// added ones.
IOrderedEnumerable<g.xdic> yData=lsxdic.OrderBy((g.xdic row)=>(row.GetString("ccode")));
dw_2.SetRedrawOff();
// Reset discards every current detail row, so unsaved edits in dw_2 are replaced by the merged
// list.
dw_2.Reset();
dw_2.ImportJson(yData);
dw_2.SetRedrawOn();
return;
}
/// <summary>
/// The action is chosen by the clicked item's text; anything but the item-list title goes to the
/// base class.
/// </summary>
public override void RightMenuClicked(object sender,EventArgs e)
{
string ls_item=string.Empty;
string ls_sql=string.Empty;
List<g.xdic> lsSource=null;
g.xdic dic=new g.xdic();
StringBuilder lsbSQL=new StringBuilder();
string ls_code=string.Empty;
string ls_prow=string.Empty;
w_basic_edition winEdit=null;
List<g.xdic> lsTarget=null;
if(sender is ToolStripMenuItem)ls_item=((ToolStripMenuItem)sender).Text;
switch(ls_item)
{
case "商品配料项目设置" :
 {
List<g.xdic> rowT=new List<g.xdic>(new g.xdic[]{new g.xdic(new object[]{"code","CA","name","[CA]商品配料项目"})});
lsSource=rowT;
// The one-row class list is written as tab-separated text to d_dddw_payment_class.txt in the
// company's temp folder, which is created first if absent.
ls_code=ForestJson.to_result(lsSource,"ALL","\t");
ls_prow=Jalmevik.NoName.ApplicationPath+"\\temp\\"+SYS.corpid+"_d_dddw_data\\";
if(Directory.Exists(ls_prow)==false) {Directory.CreateDirectory(ls_prow);}
ls_prow+="d_dddw_payment_class.txt";
File.WriteAllText(ls_prow,ls_code);
// Quotes each class code for the IN list; with the single 'CA' row this gives 'CA'.
ls_code="'"+string.Join("','",lsSource.Select((g.xdic row)=>row.GetString("code")))+"'";
ls_sql="select * from code_list where class in ("+ls_code+") and state='正常'";
lsSource=zg.GetSQLJSon(ls_sql) as List<g.xdic>;
winEdit=new w_basic_edition();
winEdit.is_corpid=SYS.corpid;
winEdit.is_LibraryList=is_LibraryList;
winEdit.DataWindowObject="dw_code_list_edition";
winEdit.FormTitle="修改前,请了解修改规则";
winEdit.Width=800;
winEdit.Tag=lsSource;
if(winEdit.ShowDialog()!= DialogResult.OK)return;
// Rows left with an empty class, code or name after editing are dropped.
lsTarget=(winEdit.Tag as List<g.xdic>).FindAll((g.xdic row)=>(row.GetString("class")!=string.Empty && row.GetString("code")!=string.Empty && row.GetString("name")!=string.Empty));
if(lsTarget==null)return;
// Every item of the class is first set to 禁用, then the edited rows are written back with replace
// in the same transaction, so items removed in the editor stay disabled and an empty edit list
// disables the whole class.
ls_sql="update code_list set state='禁用' where class in ("+ls_code+");";
lsbSQL.AppendLine(ls_sql);
if(lsTarget!=null && lsTarget.Count>0)
{
// Any code not exactly four characters long, such as 12 or 01234, stops the save with an error
// before any SQL runs.
List<g.xdic> yCodes=lsTarget.FindAll((g.xdic row)=>(row.GetString("code").Length!=4));
if((yCodes!=null && yCodes.Count>0))
{
System.MsgBox.ShowError("代码必须为数字且长度为4!");
break;
}
foreach(g.xdic row in lsTarget)
{
row["corpid"]=SYS.corpid;
}
ls_sql=ForestJson.to_sql(lsTarget,"code_list","replace","corpid,class,code,name,state,notes","");
lsbSQL.AppendLine(ls_sql);
}
if(zg.ExecuteSQLTransaction(lsbSQL.ToString())==false)
{
System.MsgBox.ShowError("数据保存失败:"+zg.ErrorMessage);
}
else
{
System.MsgBox.Show("数据保存成功!");
}
break;
}
default :
 {
base.RightMenuClicked(sender,e);
break;
}
}
}
/// <summary>
/// The value has full-width spaces turned into normal ones and is trimmed; an empty field or value
/// adds no condition.
/// </summary>
public override string AddCondition(string ls_item,string ls_value)
{
string ls_newSql=string.Empty;
string ls_filter=string.Empty;
ls_value=ls_value.Replace("\u3000"," ").Trim();
if(ls_item==string.Empty || ls_value==string.Empty)return ls_newSql;
ls_filter=SqlText(ls_value);
switch(ls_item.ToLower())
{
case "code" :
 {
// Matches a header provider starting with the value or a detail barcode equal to it: 6901 finds
// provider 690123 or barcode 6901.
ls_newSql=string.Format(" and (adjust_fath.provider like '{0}%' or exists(select 1 from adjust_chi where adjust_chi.barcode='{0}' and adjust_chi.id=adjust_fath.id)) ",ls_filter);
break;
}
case "provider" :
 {
// Keeps bills whose provider has a provider_price entry for the given provider value with an empty
// organ.
ls_newSql=string.Format(" and exists(select 1 from provider_price where provider_price.provider='{0}' and provider_price.organ=''  and provider_price.code=adjust_fath.provider)  ",ls_filter);
break;
}
default :
 {
ls_newSql=base.AddCondition(ls_item,ls_value);
break;
}
}
return ls_newSql;
}
/// <summary>
/// One barcode entry can yield several commodities; each fills its own row, starting at the edited
/// one, and other columns go to the base handler.
/// </summary>
public override void dw_2_ItemChanged(Object sender,Sybase.DataWindow.ItemChangedEventArgs e)
{
List<g.xdic> lsComm=null;
object ynew=null;
g.xdic dCommIn=null;
string ls_value=string.Empty;
string ls_out=string.Empty;
int li_row=e.RowNumber;
string ls_keys=string.Empty;
string ls_barcode=string.Empty;
switch(e.ColumnName)
{
case "barcode" :
 {
if(IsAppEvent)
{
// When IsAppEvent is set, the commodity comes from dw_commodity_list instead of a fresh lookup on
// the typed text.
if(dw_commodity_list.RowCount>0) lsComm=dw_commodity_list.ExportJson(1,1,"","");
}
else
{
ynew=GetCommodityList(e.Data,dCommIn,true);
if((ynew is g.xdic) && (ynew as g.xdic).GetString("code")=="cancel")
{
e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
return;
}
if(ynew is List<g.xdic>)lsComm=ynew as List<g.xdic>;
}
break;
 }
default :
 {
base.dw_2_ItemChanged(sender,e);
return;
 }
}
// No commodity found rejects the value and raises a WarningException, with the default message
// when no Errmsg text is available.
if(lsComm==null)
{
ls_value=dCommIn?.GetString("Errmsg");
if(string.IsNullOrEmpty(ls_value))ls_value="无效的商品编号";
e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
throw new Jalmevik.WarningException(ls_value);
}
// One request dictionary is reused for every commodity, its code, barcode and nature overwritten
// on each pass.
dCommIn=NewRequestJson("",dCommIn);
foreach(g.xdic dCommInfo in lsComm)
{
dCommIn["code"]=dCommInfo["code"];
dCommIn["barcode"]=dCommInfo["main_barcode"];
dCommIn["nature"]=dCommInfo["nature"];
// The listed cost price and rate are kept under comm_ names, since the merge below may replace
// costprice and rate.
dCommInfo["comm_costprice"]=dCommInfo["costprice"];
dCommInfo["comm_rate"]=dCommInfo["rate"];
string JsonResult=zg.GetCommodityInfo(dCommIn);
// A failed lookup is rejected quietly when zg.IsShowAlert is true; otherwise its ErrorMessage is
// thrown.
if((zg.IsCompleted==1)==false)
{
if(zg.IsShowAlert==true)
{
e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
return;
}
throw new Exception(zg.ErrorMessage);
}
g.xdic rTmp=g.xjson.to_object(JsonResult) as g.xdic;
// The returned barcode is removed so the merge leaves the listed barcode in place.
rTmp.Remove("barcode");
foreach(KeyValuePair<string,object> kvp in rTmp)
{
dCommInfo[kvp.Key]=kvp.Value;
}
// Without a positive special price, an agio strictly between 0 and 100 derives one as a percentage
// of price, rounded by Math.Round's default to-even rule: price 12.50 and agio 85 give 10.625,
// stored as 10.62.
if((dCommInfo.GetDecimal("spec_price")<=decimal.Zero) && (dCommInfo.GetDecimal("agio")>decimal.Zero) && (dCommInfo.GetDecimal("agio")<100))dCommInfo["spec_price"]=Math.Round(dCommInfo.GetDecimal("price")*dCommInfo.GetDecimal("agio")*0.01m,2);
// A positive special price or special cost sets price_statu or cost_statu to 1 unless that key
// already exists.
if(dCommInfo.ContainsKey("spec_price") && dCommInfo.GetDecimal("spec_price")>decimal.Zero && dCommInfo.ContainsKey("price_statu")==false)dCommInfo["price_statu"]=1;
if(dCommInfo.ContainsKey("spec_costprice") && dCommInfo.GetDecimal("spec_costprice")>decimal.Zero && dCommInfo.ContainsKey("cost_statu")==false)dCommInfo["cost_statu"]=1;
if(VerifyCommodityInfo(dCommInfo)==false)
{
e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
return;
}
ls_value=dCommInfo.GetString("code");
// Commodities without a code are skipped and use no row.
if(ls_value==string.Empty) continue;
// Extra info may come back as one dictionary, an array or a list; only its first entry is merged.
ynew=GetCommodityInfoEx(zg,dCommInfo);
if(ynew!=null)
{
object[] yrows=null;
if((ynew is g.xdic)) yrows=new object[]{ynew as g.xdic};
else if((ynew is object[])) yrows=(object[])(ynew);
else if((ynew is IList<object>))yrows=(ynew as IList<object>).ToArray();
if((yrows!=null && yrows.Length>0))
{
foreach(KeyValuePair<string,object> kvp in yrows[0] as g.xdic)
{
dCommInfo[kvp.Key]=kvp.Value;
}
}
}
// After the first commodity li_row is past e.RowNumber, so each further one gets a row appended by
// InsertRow(0); editing row 3 with two commodities fills row 3 and one appended row.
if(li_row>e.RowNumber)li_row=dw_2.InsertRow(0);
bool lb_Comm=DataWindowCheckBeforeChanged(dw_2,li_row,e.ColumnName,ls_value,ref ls_out);
if(lb_Comm==false)
{
e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
return;
}
ls_barcode=ls_value;
dCommInfo["barcode"]=ls_value;
// code is the row number times 100, zero-padded to four digits: row 3 gives 0300, row 12 gives
// 1200, and from row 100 on it exceeds four digits.
ls_value=(li_row*100).ToString().PadLeft(4,'0');
dw_2.SetItemString(li_row,"code",ls_value);
dw_2.SetItemString(li_row,"barcode",ls_barcode);
e.Action=Sybase.DataWindow.ItemChangedAction.RejectAndAllowFocusChange;
ls_keys=ls_keys+",code,barcode";
lb_Comm=SetDataWindowCommodityInfo(dw_2,li_row,dCommInfo,false,ls_keys);
if(lb_Comm==false)
{
e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
return;
}
lb_Comm=SetDataWindowCommodityExInfo(dw_2,li_row,dCommInfo);
if(lb_Comm==false)
{
e.Action=Sybase.DataWindow.ItemChangedAction.Reject;
return;
}
// Only the child named dw_2 receives corpid, when it has that column, and the key column value
// from the current header row, empty when null.
foreach(n_dwobject dwChi in dw_chi)
{
if(dwChi.Name=="dw_2")
{
if(dwChi.DataWindowObjectExists("corpid"))dwChi.SetItemString(li_row,"corpid",SYS.corpid);
if(is_keycolumn!=string.Empty && dw_main.DataWindowObjectExists(is_keycolumn))
{
ls_value=dw_main.IsItemNull(dw_main.il_CurrentRow,is_keycolumn)?string.Empty:dw_main.GetItemString(dw_main.il_CurrentRow,is_keycolumn);
dwChi.SetItemString(li_row,is_keycolumn,ls_value);
}
break;
}
}
li_row=li_row+1;
}
// li_row ends one past the last filled row, so the grid scrolls to it if any commodity was placed:
// row 3 plus appended row 10 leaves li_row 11 and scrolls to 10.
if(!(li_row<e.RowNumber+1))dw_2.ScrollToRow(li_row-1);
return;
}
}
}
