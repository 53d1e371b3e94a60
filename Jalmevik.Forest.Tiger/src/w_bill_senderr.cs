/*
 * Sets up a transfer discrepancy bill on w_bill_basic_move, with a verify procedure but empty
 * cancel and treasurer procedure names. The constructor registers two window settings: a default
 * handling option and a remark. A new bill stores the chosen option as a number in the acc column.
 * Entering a source bill id checks that the source exists, has no discrepancy bill yet and that no
 * details have been entered. It then copies that bill's header and detail lines, with commodity
 * data, into this bill under this bill's id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;

using System.Linq;
using System.Text;
using System.Web;
using System.ServiceProcess;


namespace Jalmevik.Forest.Tiger
{
    class w_bill_senderr : w_bill_basic_move
    {
		public w_bill_senderr()
        {
            List<g.xdic> window_config = null;
            List<g.xdic> config = new List<xdic>();
            // The listbox options are tab-separated. The combined option has no match in
            // ue_addtive, so choosing it stores 0.
            config.Add(new xdic { { "code", "MOVE_ADC" }, { "title", "默认处理方案" }, { "type", "listbox" }, { "value", "调拨处理\t调拨处理/报损处理\t报损处理" }, { "default", "" }, { "tips", "" } });
            config.Add(new xdic { { "code", "remark" }, { "title", "备注" }, { "type", "text" }, { "value", "" }, { "default", "" } });

            // appconfig must already hold an xdic under this class name. Otherwise the "as" cast
            // yields null and the assignment throws.
            window_config = config;
            (this.appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = window_config;
        }
        //=========================================================================================
        // 功    能：窗体初始化
        //=========================================================================================
        public override void ue_initializtion()
        {

            base.ue_initializtion();
            is_bill_code = "bill_110";
            is_bill_type = "调拨差异单";
            // The title is the organ code from its third character on plus the first two characters
            // of the bill_110 message; an organ code shorter than 2 throws here.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            dw_2.is_FindStr = "(isnull(code) or code='')";

            is_verify_proc = "up_senderr_verify";
            // Empty names are kept for the cancel and treasurer procedures.
            is_cancel_proc = "";
            is_treasurer_proc = "";

            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_bill_move_query";
            dw_1.DataWindowObject = "dw_bill_senderr_fath";
            dw_2.DataWindowObject = "dw_bill_senderr_chi";
            dw_3.DataWindowObject = "dw_bill_senderr_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_senderr_fath_tree";
        }
        //'********************************************************************
        //'  function:ue_addtive
        //'********************************************************************
        //'  comment:检查是否允许新增
        //'  return: True、False
        //'********************************************************************
        public override bool ue_addtive()
        {

            int li_config_value = 0;
            string ls_sententce = string.Empty;
            string ls_acc = string.Empty;
            if (!base.ue_addtive())
            {
                return false;
            }
            //获取处理方案



            ls_acc = GetWindowConfig("w_bill_senderr" , "MOVE_ADC" , "message", "");
            // "调拨处理" maps to 1 and "报损处理" to 2. Any other value, including the combined option or
            // an empty setting, maps to 0.
            switch (ls_acc)
            {
                case "调拨处理":
                    li_config_value = 1;
                    break;
                case "报损处理":
                    li_config_value = 2;
                    break;
                default:
                    li_config_value = 0;
                    break;
            }
            dw_1.SetItemDecimal(dw_1.il_CurrentRow, "acc", li_config_value);
            return true;

        }
        //'********************************************************************
        //'  function:dw_1_ItemChanged
        //'********************************************************************
        //'  comment:表头值检查拷贝
        //'********************************************************************
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_id = string.Empty;
            string ls_sqlstr = string.Empty;
            string ls_rvalue = string.Empty;
           
            DataWindowChild dwc_corp;
            List<string> str = new List<string>();
            int cnt = 0;
            string ls_find = string.Empty;


            List<g.xdic> list = null;
            List<g.xdic> list_chi = null;
            g.xdic x = null;

            switch (e.ColumnName)
            {
                case "sourceid": //源单号录入
                    ls_id = e.Data;
                    // A null entry counts as empty. Backslashes and single quotes are doubled for
                    // the SQL literals below.
                    string ls_id_sql = (ls_id ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");

                    ls_sqlstr = string.Format("select 1 from billdata_fath where id='{0}'", ls_id_sql);
                    ls_rvalue = zg.GetString(ls_sqlstr);
                    // An id that returns no row from billdata_fath is rejected as an invalid
                    // delivery bill.
                    if (ls_rvalue == string.Empty)
                    {
                        MessageBox.Show("无效的配送单号");
                        e.Action = ItemChangedAction.Reject;
                        break;
                    }
                    ls_sqlstr = string.Format("select 1 from billdata_fath where sourceid='{0}'", ls_id_sql);
                    ls_rvalue = zg.GetString(ls_sqlstr);
                    // A source already used as another bill's sourceid is rejected, so it cannot
                    // get a second discrepancy bill through this path.
                    if (ls_rvalue != string.Empty)
                    {
                        MessageBox.Show("调拨单/配送单已处理差异!");
                        e.Action = ItemChangedAction.Reject;
                        break;
                    }
                    // This finds detail rows whose code is filled in (not is_FindStr); any such
                    // row blocks the change.
                    cnt = dw_2.FindRow("not " + dw_2.is_FindStr, 1, dw_2.RowCount);
                    if (cnt > 0)
                    {
                        MessageBox.Show("已录入子表信息,不允许修改调拨单号!");
                        e.Action = ItemChangedAction.Reject;
                        break;
                    }

                    ls_sqlstr = string.Format(@"select * from billdata_fath where id='{0}'", ls_id_sql);
                    list = zg.GetSQLJSon(ls_sqlstr) as List<g.xdic>;
                    x = list.FirstOrDefault();
                    // If the header row has disappeared by now, the handler returns without
                    // rejecting.
                    if (x == null) return;
                    x.Remove("id");
                    // The copied header takes this bill's id, so the update below keys on this
                    // bill and not on the source.
                    x["id"] = is_billid;

                    // Detail lines are joined to commodity for name, spec, unit, sort and nature,
                    // and each gets a fresh uuid() as kd. Lines whose code has no commodity row
                    // are dropped by the inner join.
                    ls_sqlstr = string.Format(
                    @"select 
						billdata_chi.*,
						commodity.name,
						commodity.spec,
						commodity.unit,
						commodity.sort,
						commodity.nature,
						uuid() as kd
					from billdata_chi inner join commodity on commodity.code=billdata_chi.code
					where billdata_chi.id='{0}'", ls_id_sql);
                    list_chi = zg.GetSQLJSon(ls_sqlstr) as List<g.xdic>;

                    foreach (var x1 in list_chi)
                    {
                        x1["id"] = is_billid;
                    }
                    dw_2.SetRedrawOff();
                    dw_1.SetRedrawOff();
                    dw_1.UpdateFromJson(x, "id", "", "operator,verifier,treasurer,tre_date,ver_date,organ_code,bill_type");
                    // Blank detail rows are removed before the copied lines are imported, with
                    // redraw off on both DataWindows until the copy finishes.
                    dw_2.DeleteEmptyRow("");
                    dw_2.ImportJson(list_chi);
                    dw_1.SetRedrawOn();
                    dw_2.SetRedrawOn();
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }
    }
}
