/*
 * Drives a stock-out bill window for one bill type kept in billdata_fath and billdata_chi. The
 * constructor fixes the bill code, type, title, detail-grid settings and procedure names.
 * ue_initializtion then binds the tables and DataWindow objects and limits the header query to
 * this bill type. Most header edits are checked against their dropdown child lists, and a valid
 * provider pre-fills a matching contract. Focus changes filter the import, export and class
 * dropdowns, and AddCondition turns query-window fields into SQL fragments that narrow the header
 * query.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 内部领用
    /// </summary>
    class w_bill_draw : w_bill_stockout
    {
        public w_bill_draw()
        {
            // The bill code keys the system configuration read for the title below, and the bill
            // type is the value the header query is filtered on in ue_initializtion.
            is_bill_code = "bill_162";
            is_bill_type = "内部领用单";
            // Title is the organ code minus its first two characters plus the first two characters
            // of the configured message; a code of two or fewer characters adds nothing and a
            // message shorter than 2 is used whole.
            is_bill_title = ( ( SYS.organ_code.Length > 2 ? SYS.organ_code.Substring( 2 ) : string.Empty ) + g.xapi.left(Program.GetSystemConfig( is_bill_code , "message", "" ), 2) );
            dw_2.is_LastColumn = "remark"; 
            dw_2.is_FirstColumn = "code";
            dw_2.is_FindStr = "(isnull(code) or code='')";
            is_verify_proc = "up_draw_verify";
            is_cancel_proc = "up_draw_rollback";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            Panel panel = CreateHButtonPanel( "库存修正,重置票据", 5);

            this.splitContainer1.Panel2.Controls.Add( panel );
            panel.BringToFront();
            panel.Location = new Point( 16, 25 );
        }
        public override void ue_initializtion()
        {
            // Table names and the query window are assigned before the base initialization, so
            // that call already runs with them in place.
            this.DSTable = "billdata_fath";
            this.FathTable = "billdata_fath";
            this.DetailTable = "billdata_chi";
            is_query_window = "dw_bill_draw_query";

            base.ue_initializtion();

            this.dw_1.DataWindowObject = "dw_bill_draw_fath";
            this.dw_2.DataWindowObject = "dw_bill_draw_chi";
            this.dw_3.DataWindowObject = "dw_bill_draw_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_draw_fath_tree";

            // Appends a bill_type condition to the header SQL, so the header only lists rows whose
            // bill_type equals is_bill_type.
            this.dw_1.is_sql = base_function.gf_add_where( dw_1.is_sql , " and billdata_fath.bill_type='"+this.is_bill_type+"' " );
        }
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            int i = 0;
            DataWindowChild dwc;
            List<string> ls_code = new List<string>();

            // Only a valid provider breaks out of the switch to reach the contract pre-fill after
            // it. Every other column returns inside its case, and unlisted columns are left
            // unchecked.
            switch (e.ColumnName)
            {
                case "provider":
                    dwc = this.dw_1.GetChild(e.ColumnName);
                    // FindRow returns 0 when no row matches and a negative number on error, so the
                    // i <= 0 test rejects both.
                    i = dwc.FindRow("code='" + e.Data + "'", 1, dwc.RowCount);
                    if (i <= 0)
                    {
                        MessageBox.Show("无效的供应商编号！");
                        e.Action = ItemChangedAction.Reject;
                        return;
                    }
                    break;
                case "export":
                    // The export value is copied into exdepart without a dropdown check.
                    this.dw_1.SetItemString( e.RowNumber, "exdepart" , e.Data);
                    return;
                case "import":
                    // A blank import is accepted without a lookup and leaves imdepart as it was; a
                    // non-blank one must match a dropdown code before it is copied.
                    if (e.Data.Trim() != string.Empty)
                    {
                        dwc = this.dw_1.GetChild(e.ColumnName);
                        i = dwc.FindRow("code='" + e.Data + "'", 1, dwc.RowCount);
                        if (i <= 0)
                        {
                            MessageBox.Show("无效的收货部门！");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        this.dw_1.SetItemString(e.RowNumber, "imdepart", e.Data);
                    }

                    return;
                case "contractid":
                    if (e.Data.Trim() != string.Empty)
                    {
                        dwc = this.dw_1.GetChild(e.ColumnName);
                        // Contracts are matched on their id column rather than on code, and a
                        // blank contract is accepted.
                        i = dwc.FindRow("id='" + e.Data + "'", 1, dwc.RowCount);
                        if (i <= 0)
                        {
                            MessageBox.Show("无效的合同号！");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                    }
                    return;
                default:
                    return;
            }
            //处理コード
            dwc = this.dw_1.GetChild("contractid");
            // The contract dropdown is narrowed to the chosen provider within the current organ,
            // and the first remaining contract is filled in; with no match, contractid keeps its
            // value. The filter stays on the child list afterward, so the dropdown then offers
            // only that provider's contracts.
            string filter= "provider='" + e.Data + "' and organ='" + SYS.organ_code +"'";
            dwc.SetFilter(filter);
            dwc.Filter();
            if (dwc.RowCount > 0)
                this.dw_1.SetItemString( e.RowNumber, "contractid", dwc.GetItemString(1,"id"));
             }
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            // Nothing is filtered, and the base handler is not reached, when there is no current
            // row, when the bill has no id yet or when the bill is verified.
            if (this.dw_1.il_CurrentRow <= 0)
                return ;
            string billId = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
            if ( billId == string.Empty )
                return ;
            if ( this.ib_verify ) 
                return ;

            DataWindowChild dwc = null;
            string filter = string.Empty;

            switch (e.ColumnName)
            {
                case "import":
                    dwc = this.dw_1.GetChild(e.ColumnName);
                    // Import and export share one filter: departments of the current organ, or
                    // rows carrying the organ as organ_code with organ_nature 9. In both cases
                    // grade must be 是.
                    filter = string.Format( "(organ='{0}' or (organ_code='{0}' and organ_nature=9)) and grade='是'" ,SYS.organ_code );
                    break;
                case "export":
                    dwc = this.dw_1.GetChild(e.ColumnName);
                    filter = string.Format("(organ='{0}' or (organ_code='{0}' and organ_nature=9)) and grade='是'" , SYS.organ_code);
                    break;
                case "jyfs":
                    DataWindowChild jyfs = this.dw_1.GetChild( "jyfs" );
                    //只允许选择二级代码
                    jyfs.SetFilter( "len(code)=2" );
                    jyfs.Filter();
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }
            if (filter != string.Empty)
            {
                dwc.SetFilter(filter);
                dwc.Filter();
            }
        }
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_code = string.Empty,ls_jyfs=string.Empty,jyfs=string.Empty;
            ls_jyfs = this.dw_1.IsItemNull( this.dw_1.il_CurrentRow , "jyfs" ) ? string.Empty : this.dw_1.GetItemString( this.dw_1.il_CurrentRow , "jyfs" );
            // Only for corp id 501695 must the header jyfs be set before detail edits are
            // accepted. Rejecting skips the base handler, so the edit goes no further.
            if ( ls_jyfs == string.Empty && this.is_corpid == "501695" )
            {
                MsgBox.Show( "请设置领入课别!");
                e.Action = ItemChangedAction.Reject;
            }
            else
            base.dw_2_ItemChanged(sender, e);
        }
        public override g.xdic NewRequestJson( string as_type = "" , g.xdic js = null )
        {
            // The base builds a fresh request from null, so any js passed in is replaced;
            // depart_ctrl is then added to it.
            js = base.NewRequestJson( as_type , null );
            js["depart_ctrl"] = "YES"  ;
            return js;
        }
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            string ls_text=string.Empty ;
            // Full-width spaces become ASCII spaces before trimming, so a value made only of
            // full-width spaces counts as empty and adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();

            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_where;

            string ls_raw = ls_value;
            // Backslashes and single quotes are doubled so the value stays inside its quoted
            // literal, e.g. ab'c becomes ab''c. ls_raw keeps the unescaped text for the base
            // class.
            ls_value = ls_value.Replace("\\", "\\\\").Replace("'", "''");

            switch (ls_item.ToLower())
            {
                case "id":
                    ls_where = string.Format(" and billdata_fath.id like '{0}%' ", ls_value);
                    break;
                case "code":
                    ls_where = string.Format(" and billdata_fath.id in(select id from billdata_chi where code like '{0}%') ", ls_value);
                    break;
                case "name":
                    ls_where = string.Format(" and billdata_fath.id in(select billdata_chi.id from billdata_chi,commodity where billdata_chi.code=commodity.code and commodity.name like '%{0}%') ", ls_value);
                    break;
                case "sort":
                    ls_where = string.Format(" and billdata_fath.id in(select billdata_chi.id from billdata_chi,commodity where billdata_chi.code=commodity.code and commodity.sort like '{0}%') ", ls_value);
                    break;
                case "provider":
                    ls_where = string.Format(" and billdata_fath.id in(select billdata_chi.id from billdata_chi,commodity where billdata_chi.code=commodity.code and commodity.provider like '{0}%') ", ls_value);
                    break;
                case "operator":
                    ls_where = string.Format(" and billdata_fath.{1} like '{0}%' ", ls_value, ls_item);
                    break;
                case "verifier":
                    // The literal 未审核 selects bills whose verifier is null or empty instead of
                    // matching a name.
                    if (ls_value == "未审核")
                        ls_where = " and ifnull(billdata_fath.verifier,'')='' ";
                    else
                        ls_where = string.Format(" and billdata_fath.{1} like '{0}%' ", ls_value, ls_item);
                    break;
                case "busdate1":
                    ls_where = string.Format(" and billdata_fath.busdate>='{0}' ", ls_value);
                    break;
                case "recdate1":
                    ls_where = string.Format(" and billdata_fath.recdate>='{0}' ", ls_value);
                    break;
                case "busdate2":
                    ls_where = string.Format(" and billdata_fath.busdate<='{0}' ", ls_value);
                    break;
                case "recdate2":
                    // The upper receive date uses less-than the next day, so all of that day is
                    // included when recdate holds a time; busdate2 compares with <= directly.
                    ls_where = string.Format(" and billdata_fath.recdate<date_add('{0}',interval 1 day) ", ls_value);
                    break;
                case "class":
                    ls_where = string.Format(" and billdata_fath.jyfs='{0}' ", ls_value);
                    break;
                case "export":
                case "import":
                    ls_where = string.Format(" and billdata_fath.{0} like '{1}%' ", ls_item, ls_value);
                    break;
                default:
                    // Unhandled fields go to the base with the unescaped value.
                    ls_where = base.AddCondition(ls_item, ls_raw);
                    break;
            }
            return ls_where;
        }
    }
}
