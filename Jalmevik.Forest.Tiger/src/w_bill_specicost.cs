/*
 * Configures a 特供价通知单 window on the jjtz bill base. The header "type" decides whether the detail
 * shows the special cost price or a discount column. New bills take their type from a numeric
 * system setting, or else from the window's default-type option. Verification can create cost
 * adjustment bills through up_bill_generate_costadjust and may also verify them. The 成本调整 menu
 * lets the user pick recently verified bills and opens the adjustments generated from them.
 */
namespace Jalmevik.Forest.Tiger
{
    using Sybase.DataWindow;
    using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows.Forms;
    using Jalmevik;
    using g;
    using Microsoft.VisualBasic;
    using System.Linq;
 
    /// <summary>
    /// Special supply price bill window with optional cost adjustment generation.
    /// </summary>
    class w_bill_specicost : w_bill_jjtz
    {
        /// <summary>
        /// Registers the window options: the default supply type list, auto cost adjustment, auto
        /// verification of those adjustments, auto review and a remark.
        /// </summary>
        public w_bill_specicost()
        {
            List<xdic> adic;
            adic = new List<xdic>();
            adic.Add(new xdic { { "code", "DefaultSpecType" }, { "title", "默认特供价方式" }, { "type", "listbox" }, { "value", "特价供货(库存调差)\t特价供货(库存调差)/特价供货(不调差)\t特价供货(不调差)/特价供货(按销量调差)\t特价供货(按销量调差)/正价供货(按销量调差)\t正价供货(按销量调差)" }, { "default", "特价供货(库存调差)" },{"tips","设置生成的特供价方式!"} });
            adic.Add(new xdic { { "code", "AUTOTZ" }, { "title", "自动成本调整" }, { "type", "checkbox" }, { "text", "自动成本调整" }, { "value", "自动成本调整\tYES/自动成本调整\tNO" }, { "default", "NO" }, {"tips","自动成本调整!"} });
            adic.Add(new xdic { { "code", "AutoVer" }, { "title", "成本调整选项" }, { "type", "checkbox" }, { "text", "成本调整单自动审核" }, { "value", "成本调整单自动审核\tYES/成本调整单自动审核\tNO" }, { "default", "NO" }, {"tips","成本调整单自动审核!"}});
            adic.Add(new xdic { { "code", "AutoTre" }, { "title", "单据自动复核" }, { "type", "checkbox" }, { "text", "单据自动复核" }, { "value", "单据自动复核\tYES/单据自动复核\tNO" }, { "default", "NO" }, { "tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!" } });
            adic.Add(new xdic { { "code", "remark" }, { "title", "备注" }, { "type", "text" }, { "value", "" }, { "default", "" } });
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = adic;
        }
        /// <summary>
        /// Here the base initializer runs first, so every value set below replaces what the base
        /// set.
        /// </summary>
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_bill_code = "bill_045";
            is_bill_type = "特供价通知单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_specicost_verify";
            is_treasurer_proc = "up_specicost_treasurer";
            is_MenuItems += ",m_stop,m_postpone,";
            DSTable = "adjust_fath";//创建显示主表的Datastore
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_bill_specicost_query";//供列表使用的查询窗口
            dw_1.DataWindowObject = "dw_bill_specicost_fath";
            dw_2.DataWindowObject = "dw_bill_specicost_chi"; 
            dw_3.DataWindowObject = "dw_bill_specicost_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_specicost_fath_tree";
            // Tree and footer share dw_1's rows, so their row numbers match.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
            // Hides the new price, member price, bid price and provider columns and relabels the
            // old member price, cost price and new cost columns.
            dw_2.Modify("price_new.visible=0");
            dw_2.Modify("memp_new.visible=0");
            dw_2.Modify("memp_old_t.text='会员价'");
            dw_2.Modify("costprice_t.text='进价'");
            dw_2.Modify("cost_new_t.text='特供价'");
            dw_2.Modify("bprice_old.visible=0");
            dw_2.Modify("bprice_new.visible=0");
            dw_2.Modify("provider.visible=0");

        }
        /// <summary>
        /// Sets the type and a seven-day period on a new bill once the base add has succeeded.
        /// </summary>
        public override bool ue_addtive()
        {
            string ls_type = string.Empty;
            int li_type = 0;
            DateTime dt = System.DateTime.Today;
            DateTime st = System.DateTime.Today.AddDays(7);
            if (!base.ue_addtive())
            {
                return false;
            }
            // A numeric SPECICOST_FS status overrides the window option; numbers outside 0 to 3
            // leave the type unset.
            ls_type = Program.GetSystemConfig("SPECICOST_FS", "status", "");
            if (base_function.IsNumber(ls_type))
            {
                li_type = int.Parse(ls_type);
                if (li_type >= 0 && li_type <= 3)
                dw_1.SetItemString(dw_1.il_CurrentRow, "type", ls_type);
            }
            else
            {
                // Maps the option label to a type code, for example 特价供货(按销量调差) gives 2; the
                // default label and any unknown label give 0.
                ls_type = GetWindowConfig("DefaultSpecType", "message", "");
                switch (ls_type)
                {
                    case "特价供货(不调差)":
                        li_type = 1;
                        break;
                    case "特价供货(按销量调差)":
                        li_type = 2;
                        break;
                    case "正价供货(按销量调差)":
                        li_type = 3;
                        break;
                    default:
                        li_type = 0;
                        break;
                }
                if (li_type >=0 && li_type <=3 )
                    dw_1.SetItemString(dw_1.il_CurrentRow, "type",li_type.ToString());
            }

            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", dt);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", st);
            return true;
        }
        /// <summary>
        /// Adds the validity filters and passes other items to the base; an empty value adds
        /// nothing.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
              string _txt = string.Empty;
            switch (ls_item.ToLower())    
	        {
                // Combined with busdate2, this keeps bills whose period overlaps the range: the
                // period must end on or after the range's start and begin on or before its end.
                case "busdate1" :
                    if (ls_value != string.Empty)
                        _txt = string.Format(" and adjust_fath.enddate>='{0}' ", ls_value.Replace("'", "''"));//有效期
                    break;
                case "busdate2":
                    if (ls_value != string.Empty)
                        _txt = string.Format(" and adjust_fath.startdate<='{0}' ", ls_value.Replace("'", "''"));
                    break;
                default:
                           _txt = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return _txt;
        }
        /// <summary>
        /// Every request built by this window carries provider_ctrl=YES.
        /// </summary>
        public override g.xdic NewRequestJson(string as_type = "",g.xdic js=null)
        {
            js = base.NewRequestJson(as_type, js);
            js["provider_ctrl"] = "YES";
            return js;
        }
        /// <summary>
        /// The action name comes from a string sender or from the clicked button's text.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_type = string.Empty;
            string ls_FW_TYPE = string.Empty;
            string str = string.Empty;
            string sql = string.Empty;
            string ls_ids = string.Empty;
            List<xdic> adc = null;
            if (sender is string)
            {
                ls_type = sender as string;
            }
            else if (sender is Button)
            {
                ls_type = (sender as Button).Text;
            }
            switch (ls_type)
            {
                case "成本调整":
                    // Builds the chooser layout from the tree layout with the spfw column moved to
                    // x=170, so the choice column shows in the picker.
                    dw_temp.DataWindowObject = dw_tree.DataWindowObject;
                    dw_temp.Modify("spfw.x=170");
                    ls_FW_TYPE = dw_temp.Describe("DataWindow.Syntax");
                    // Only bills verified within the last seven days and of type "0" can be
                    // picked, for example on the 10th a bill verified on the 3rd qualifies but one
                    // verified on the 2nd does not.
                    adc = dw_1.ExportJson(1, dw_1.RowCount);
                    var rows = adc.FindAll(delegate(xdic row)
                    {
                        return row.GetString("verifier")!=string.Empty && row.GetDateTime("ver_date")>=DateTime.Today.AddDays(-7) && row.GetString("type")=="0"; 
                    });
                    if (rows != null && rows.Count>0)
                    {
                        w_basic_multiple_choose w = new w_basic_multiple_choose();
                        w.is_LibraryList = is_LibraryList;
                        w.dataobject = ls_FW_TYPE;
                        w.Text = "多条件选择: -> 最多可选10张票据！";
                        w.Tag = rows;
                        w.SelectColumn = "spfw";
                        DialogResult dr = w.ShowDialog();
                        if (dr != DialogResult.OK) return;
                        adc = w.Tag as List<xdic>;
                        if (adc == null || adc.Count <= 0) return;
                        // The picked bills are those with spfw set to YES, joined by "#" into a
                        // single procedure argument.
                        rows = adc.FindAll(row => row.GetString("spfw") == "YES");
                        ls_ids = string.Join("#", rows.Select(row => row.GetString("id")));
                        sql = string.Format("execute up_bill_generate_costadjust '','','','{0}','','SYSTEM'", ls_ids.Replace("'", "''"));
                        try
                        {
                            ls_ids = zg.GetProcResult(sql);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("商品校验失败：" + ex.Message);
                            return;
                        }
                        // A result shorter than five characters is read as no adjustment created.
                        if (ls_ids.Length < 5)
                        {
                            MsgBox.ShowWarning("无数据生成!");
                        }
                        else
                        {
                            // Line breaks and quotes are removed from the returned comma-separated
                            // ids, and each id is wrapped in quotes for the IN list, for example
                            // a,b becomes 'a','b'.
                            ls_ids = ls_ids.Replace("\r\n", "").Replace("'", "");
                            string[] asa = ls_ids.Split(',');
                            ls_ids = "'" +string.Join("','",asa)+"'";
                            sql = string.Format(" and costadjust_fath.id in ({0}) ",ls_ids);
                            MsgBox.Show("数据生成成功!");
                            // Opens the cost adjustment window filtered to the new bills.
                            OpenChildWindow("w_bill_costadjust","M","",sql);
                        }
                    }
                    else
                    {
                        // The toast appears only when header rows exist but none qualify; with no
                        // rows at all nothing is shown.
                        if (adc != null && adc.Count > 0)
                        { 
                            MsgBox.ShowToast("系统只能生成7天以内的单据!");
                        }
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
        /// <summary>
        /// Runs the base verification; on success with AUTOTZ exactly "YES", creates cost
        /// adjustments for this bill.
        /// </summary>
        public override bool ue_verify()
        {
            bool bl = false;
            string selectSql = string.Empty;
            string ids = string.Empty;
            string id = string.Empty;
            string org_id = string.Empty;
            bl = base.ue_verify();
            if (bl && GetWindowConfig("AUTOTZ", "message","") == "YES")
            {
                selectSql = string.Format("execute up_bill_generate_costadjust '','','','{0}','','SYSTEM'", is_billid.Replace("'", "''"));
                try
                {
                    u_infobox.setinfo("正在生成成本调整单...");
                    ids = zg.GetProcResult(selectSql);
                    // The procedure returns comma-separated ids; empty pieces and line breaks are
                    // dropped before each id is used.
                    var rows = ids.Split(',').Where(row => row != string.Empty);
                    foreach (var arow in rows)
                    {
                        id = arow.Replace("\r\n", "").Replace("\n", "");
                        if (id == string.Empty) continue;
                        selectSql = string.Format("execute up_costadjust_verify '{0}','{1}','{2}'", SYS.corpid.Replace("'", "''"), id.Replace("'", "''"), op_name.Replace("'", "''"));
                        // Each new adjustment is verified only if AutoVer is YES, in any letter
                        // case.
                        if (GetWindowConfig("AutoVer", "message", "").ToUpper() == "YES")
                            zg.ExecuteProc(selectSql);
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is shown but does not change the result, so the bill still
                    // counts as verified.
                    MessageBox.Show("成本调整单生成失败：" + ex.Message);
                }
                finally
                {
                    // Clears the progress text whether or not generation succeeded.
                    u_infobox.setinfo("");
                }
            }
            return bl;
        }
        /// <summary>
        /// Takes either base input or a two-item array of header JSON and detail JSON; an array of
        /// any other length is ignored.
        /// </summary>
        public override void LoadDataWindowData(object obj1)
        {
            string ls_where = string.Empty;
            string ls_tmp = string.Empty;
            object[] aobjs = null;

            if (!(obj1 is object[]))
            {
                base.LoadDataWindowData(obj1);
                return;
            }
            aobjs = obj1 as object[];
            if (aobjs.Length != 2) return;

            dw_1.SetRedrawOff();
            dw_2.SetRedrawOff();
            dw_1.Reset();
            dw_1.ImportJson(aobjs[0]);
            // The detail rows are filtered to the first header row's id; with no header rows the
            // filter matches id=''.
            if (dw_1.RowCount > 0) ls_tmp = dw_1.IsItemNull(1, "id") ? string.Empty : dw_1.GetItemString(1, "id");
            dw_2.Reset();
            dw_2.ImportJson(aobjs[1]);
            ls_where = string.Format("id='{0}'", ls_tmp);
            dw_2.SetFilter(ls_where);
            dw_2.SetRedrawOn();
            dw_1.SetRedrawOn();
            ue_refresh();
        }
        /// <summary>
        /// Shows the discount column for type "4" and the special cost column for every other type.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            int li_pos = 0;
            string ls_type = string.Empty;
            base.dw_tree_RowFocusChanged(sender,e);
            // dw_1 is read at the tree row number because they share rows.
            if (e.RowNumber <= 0 || e.RowNumber > dw_tree.RowCount) return;
            li_pos = e.RowNumber;
            ls_type = dw_1.IsItemNull(li_pos, "type") ? string.Empty : dw_1.GetItemString(li_pos, "type");
            if (ls_type == "4")
            {
                // The expression if(1<>1,1,0) always gives 0, so the column is hidden.
                dw_2.Modify("cost_new.visible='1~tif(1<>1,1,0)'");
                dw_2.Modify("agio.visible='1'");
            }
            else
            {
                dw_2.Modify("cost_new.visible='1'");
                dw_2.Modify("agio.visible='1~tif(1<>1,1,0)'");
            }
        }
        /// <summary>
        /// Applies the same column switch as the tree handler whenever the header type is edited.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string s = string.Empty;
            base.dw_1_ItemChanged(sender, e);
            if (e.ColumnName == "type")
            {
                // Uses the edited text, because the new value is not yet committed to the row.
                s = e.Data;
                dw_2.SetRedrawOff();
                if (s == "4")
                {
                    dw_2.Modify("cost_new.visible='1~tif(1<>1,1,0)'");
                    dw_2.Modify("agio.visible='1'");
                }
                else
                {
                    dw_2.Modify("cost_new.visible='1'");
                    dw_2.Modify("agio.visible='1~tif(1<>1,1,0)'");
                }
                dw_2.SetRedrawOn();
            }
        }
     }
}
