/*
 * Sets up a batch price-rate bill window on top of w_bill_adjust. It names the bill, its verify
 * and treasurer procedures and its header and detail tables, and binds four DataWindows, with the
 * header's data shared into the tree and footer views. The header "type" value decides how the
 * detail "code" column works. ModifyChildStyle turns it into a provider, category, department or
 * organ drop-down loaded from a cached text file, or into a plain edit box. dw_2_ItemChanged
 * checks each code entry against that setup and then refreshes. A header button click opens a
 * w_basic_choose dialog, and its result is written into the header column that the button's item
 * names.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Drawing;
using g;

using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.ServiceProcess;
using zghl = Jalmevik.NoName;


namespace Jalmevik.Forest.Tiger
{
    class w_bill_batchrate : w_bill_adjust
    {
        /// <summary>
        /// Last type passed to ModifyChildStyle. It starts empty, so the first non-empty type is
        /// always applied, and later calls with the same type return at once.
        /// </summary>
        public string is_type = string.Empty;//调价类型


        public w_bill_batchrate()
        {


        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();


            // Adds a horizontal panel whose buttons come from the comma-separated caption string,
            // placed at (10,25) in the right pane. BringToFront keeps it above controls that the
            // base layout already added to that pane.
            Panel pl1 = CreateHButtonPanel("检索商品,批量设置", 3, 0);

            splitContainer1.Panel2.Controls.Add(pl1);
            pl1.BringToFront();
            pl1.Location = new Point(10, 25);


        }

        //=========================================================================================
        // 功    能：窗体初始化
        //=========================================================================================
        public override void ue_initializtion()
        {
            is_bill_code = "bill_041";
            is_bill_type = "批发配送加点设置";
            // The title is the organ code from its third character on, plus the first two
            // characters of the bill_041 message. An organ code shorter than two characters makes
            // Substring throw.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2); ;



            is_verify_proc = "up_batchrate_verify";
            is_treasurer_proc = "up_batchrate_treasurer";

            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";

            // The bill fields above are assigned before the base initialisation runs. The
            // DataWindow objects are assigned after it.
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_batchrate_fath";
            dw_2.DataWindowObject = "dw_bill_batchrate_chi";
            dw_3.DataWindowObject = "dw_bill_adjust_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_adjust_fath_tree";
            // ShareData makes dw_tree and dw_3 show the same rows as dw_1, so the header row
            // inserted next appears in all three views.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            // InsertRow(0) appends one empty header row, so the window opens with a row ready to
            // edit.
            dw_1.InsertRow(0);
        }
        //'********************************************************************
        //'  function: ue_addtive
        //'********************************************************************
        //'  comment:检查是否允许新增
        //'  return: True、False
        //'********************************************************************
        public override bool ue_addtive()
        {
            string ls_sentence = string.Empty;
            if (!base.ue_addtive())
            {
                return false;
            }


           

            

            ls_sentence = string.Empty;

            // Once the base allows a new bill, the moreitem column of the current header row is
            // cleared. GetButtonClickType maps moreitem to the organ chooser.
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_sentence);
            return true;


        }
        //'********************************************************************
        //'  function:dw_1_ItemChanged
        //'********************************************************************
        //'  comment:表头值检查拷贝
        //'********************************************************************
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);
            // A rejection from the base handler stops here, so the type change below only runs for
            // accepted values.
            if (e.Action == ItemChangedAction.Reject) return;
            switch (e.ColumnName)
            {
                case "type":
                    // The new type is written to the row at once, so code that reads "type" during
                    // the focus handling below already gets the new value.
                    dw_1.SetItemString(e.RowNumber, "type", e.Data);
                    var ls = new RowFocusChangedEventArgs(e.RowNumber);
                    // Re-runs the tree row focus handling for the edited row. The
                    // dw_tree_RowNumberFocusChanged override in this class reads "type" and passes
                    // it to ModifyChildStyle.
                    dw_tree_RowFocusChanged(sender, ls);
                    break;
                default:

                    // Other header columns need nothing beyond the base handler.
                    return;
            }

        }
        //'********************************************************************
        //'  function:dw_2_ItemChanged
        //'********************************************************************
        //'  comment:子表值检查
        //'********************************************************************
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {


            DateTime ld_start = new DateTime(1900, 1, 1);
            DateTime ld_end = new DateTime(1900, 1, 1);
            string ls_code = string.Empty;
            string ls_provider = string.Empty;
            string ls_sqlstr = string.Empty;
            double ld_cost = 0.00;
            string ls_id = string.Empty;
            string ls_find = string.Empty;
            string ls_column = string.Empty;
            string ls_kd = string.Empty;
            string ls_type = string.Empty;
            int li_find = 0;
            int ai_row = 0;
            double ld_value = 0;

            // Detail edits are rejected until there is a current header row, a bill id (the user
            // must add a bill first) and a type.
            if (dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
            if (ls_type == string.Empty)
            {
                MessageBox.Show("执行方式！");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName)
            {
                case "code":

                    try
                    {
                        // Any exception from Describe is swallowed, leaving ls_column empty.
                        ls_column = dw_2.Describe("code.dddw.name");
                    }
                    catch (Exception)
                    {

                    }
                    // For this type the code is a product code. The base handler checks it first,
                    // and a rejection from it ends the event.
                    if (ls_type == "商品编号")
                    {
                        base.dw_2_ItemChanged(sender, e);
                        if (e.Action == ItemChangedAction.Reject) return;

                        // Null dates default to 1901-01-01 for the start and 1900-01-01 for the
                        // end. If either date is missing, the end falls before the start, so the
                        // special cost lookup below is skipped.
                        ld_start = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "startdate");
                        ld_end = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
                        e.Action = ItemChangedAction.NotValidated;

                        dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                        dw_2.SetItemString(e.RowNumber, "id", ls_id);
                        // AcceptText commits pending edits to the buffer before price_old is read
                        // from this row.
                        dw_2.AcceptText();


                        double ll_price = dw_2.IsItemNull(e.RowNumber, "price_old") ? 0 : dw_2.GetItemDouble(e.RowNumber, "price_old");
                        // A product whose old price is null or not above zero is rejected with a
                        // message.
                        if (ll_price <= 0)
                        {
                            MessageBox.Show("该商品售价为0,无法进行折扣!");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        // The new price is reset to 0 and the new member price and new cost are
                        // nulled, so values left from an earlier code on this row are cleared.
                        // cost_new may be filled again below.
                        dw_2.SetItemDouble(e.RowNumber, "price_new", 0);
                        ll_price = dw_2.IsItemNull(e.RowNumber, "memp_old") ? 0 : dw_2.GetItemDouble(e.RowNumber, "memp_old");


                        dw_2.SetItemNull(e.RowNumber, "memp_new");

                        dw_2.SetItemNull(e.RowNumber, "cost_new");

                        ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");


                        if (ld_end >= ld_start && ls_code != string.Empty)
                        {
                            // Finds the lowest positive special cost price for this code and
                            // organ, from entries that start no later than five days from now and
                            // have not ended before today. Backslashes and single quotes in the
                            // code are doubled for the SQL string literal.
                            ls_sqlstr = string.Format(
        @"select provider ,spec_costprice from specicost_info 
							where startdate<=date_add(now(),interval 5 day) 
								and enddate>=date_format(now(),'%Y-%m-%d') 
								and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", ls_code.Replace("\\", "\\\\").Replace("'", "''"), SYS.organ_code);

                            List<g.xdic> llist = zg.GetSQLJSon(ls_sqlstr) as List<g.xdic>;
                            if (llist.Count > 0)
                            {
                                ls_provider = ForestJson.GetItem(llist[0], "provider");

                                // Provider and new cost are set only when the best row has a
                                // non-empty provider. Otherwise cost_new stays null.
                                if (ls_provider != string.Empty)
                                {
                                    dw_2.SetItemString(e.RowNumber, "provider", ls_provider);
                                    ld_cost = ForestJson.GetItemDouble(llist[0], "spec_costprice");
                                    dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_cost);
                                }

                            }

                        }
                    }
                    else
                    {
                        ai_row = e.RowNumber;
                        // For the other types, a detail row gets ordering defaults when the
                        // columns exist. nd and TICK become row number times 100 when they are not
                        // above zero, so row 3 gets 300. An empty kd gets a new lowercase GUID.
                        if (dw_2.DataWindowColumnExists("nd"))
                        {
                            ld_value = dw_2.IsItemNull(ai_row, "nd") ? 0 : dw_2.GetItemDouble(ai_row, "nd");
                            if (ld_value <= 0)
                            {
                                ld_value = ai_row * 100;
                                dw_2.SetItemDouble(ai_row, "nd", ld_value);
                            }
                        }
                        if (dw_2.DataWindowColumnExists("kd"))
                        {
                            ls_kd = dw_2.IsItemNull(ai_row, "kd") ? string.Empty : dw_2.GetItemString(ai_row, "kd");
                            if (ls_kd == string.Empty)
                                dw_2.SetItemString(ai_row, "kd", System.Guid.NewGuid().ToString().ToLower());
                        }
                        if (dw_2.DataWindowColumnExists("TICK"))
                        {
                            ld_value = dw_2.IsItemNull(ai_row, "TICK") ? 0 : dw_2.GetItemDouble(ai_row, "TICK");
                            if (ld_value <= 0)
                            {
                                ld_value = ai_row * 100;
                                dw_2.SetItemDouble(ai_row, "TICK", ld_value);
                            }
                        }

                        DataWindowChild dwc_child = dw_2.GetChild("code");
                        // With no drop-down child the handler returns here, without stamping
                        // corpid and id and without refreshing.
                        if (dwc_child == null) return;

                        ls_find = "code='" + e.Data + "'";
                        // The entered value must match a code in the drop-down rows that
                        // ModifyChildStyle loaded. If none match, FindRow returns 0 or less and
                        // the entry is rejected, so an empty list rejects every code.
                        li_find = dwc_child.FindRow(ls_find, 1, dwc_child.RowCount);
                        if (li_find <= 0)
                        {
                            MessageBox.Show("无效的数据输入");
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }


                    }

                    // Both branches end by stamping the company id and bill id on the detail row.
                    dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    dw_2.SetItemString(e.RowNumber, "id", ls_id);
                    break;
                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }

            // The refresh runs after every path that has not returned early.
            ue_refresh();


        }
        public override string GetButtonClickType(string as_name)
        {

            // Only "moreitem" is translated, to the organ chooser type "organ". Every other name
            // passes through unchanged.
            string ls_type = as_name;
            switch (ls_type)
            {
               
                case "moreitem":
                    ls_type = "organ";
                    break;
            }
            return ls_type;
        }
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            string ls_tpye = string.Empty;
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
            // After the base handling, the detail code style follows the type of the current
            // header row. This step is skipped when there is no valid current row.
            if (dw_1.il_CurrentRow > 0 && dw_1.RowCount > 0)
            {
                ls_tpye = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
                ModifyChildStyle(ls_tpye);
            }

        }

        public void ModifyChildStyle(string ls_type)//修改商品编号listbox 
        {
            string ls_name = string.Empty;
            string ls_filename = string.Empty;
            string ls_directory = string.Empty;
            DataWindowChild dwc_child;
            // The same type as last time, or an empty type, changes nothing. An empty type also
            // leaves is_type as it was.
            if (ls_type == is_type)
            {
                return;
            }
            if (ls_type == string.Empty)
            {
                return;
            }
            // is_type is set before the mapping, so a type with no list, such as "商品编号", is
            // remembered too and switches code to a plain edit box.
            is_type = ls_type;
            switch (ls_type)
            {
                case "供应商折扣":
                    ls_name = "d_dddw_provider";
                    break;
                case "商品类别":
                    ls_name = "d_dddw_comm_sort";
                    break;
                case "部门折扣":
                    ls_name = "d_dddw_depart";
                    break;
                case "会员价折扣":
                // Both of these types use the organ list.
                case "商场折扣":
                    ls_name = "d_dddw_sys_organ";
                    break;
                default:
                    break;
            }

            // Redraw stays off while the column is restyled and is turned back on at the end.
            dw_2.SetRedrawOff();
            if (ls_name != string.Empty)
            {
                // Turns code into an editable drop-down that shows name and stores code, and
                // widens it to 896.
                dw_2.Modify("code.dddw.name='" + ls_name + "'");
                dw_2.Modify("code.dddw.displaycolumn=name");
                dw_2.Modify("code.dddw.datacolumn=code");
                dw_2.Modify("code.dddw.allowedit=yes");
                dw_2.Modify("code.dddw.AutoRetrieve=yes");
                dw_2.Modify("code.width='896'");

                dwc_child = dw_2.GetChild("code");
                // The child's rows are cleared and reloaded from a CSV file under the
                // application's temp folder. For corpid C1 and the provider list, the path is
                // temp\C1_d_dddw_data\d_dddw_provider.txt. If that file is missing, the list stays
                // empty.
                dwc_child.Reset();

                ls_filename = zghl.ApplicationPath + "\\temp\\" + SYS.corpid + "_d_dddw_data\\" + ls_name + ".txt";
                if (File.Exists(ls_filename))
                {
                    dwc_child.ImportFile(ls_filename, FileSaveAsType.Csv);
                }


            }
            else
            {
                // Splitting on spaces gives four edit settings. Each is applied to code as its own
                // Modify call, and empty pieces are skipped.
                string[] str = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');

                foreach (var ls in str)
                {
                    if (ls == string.Empty)
                    {
                        continue;
                    }
                    dw_2.Modify("code." + ls + "");
                }
                dw_2.Modify("code.width='380'");
            }
            dw_2.SetRedrawOn();


        }

        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            string pa_dept = string.Empty;
            string ls_r_dept = string.Empty;

            string dwo_name = "aaaaa";

            string doi = "dw_organ_choose";
            string li_ChooseItem = string.Empty;
            string li_Result = string.Empty;
            string li_name = string.Empty;
            List<g.xdic> list = null;
            g.xdic x = null;

            if (!dw_1.IsValid) return;
            // A string sender supplies the button name directly and skips the checks below. A
            // mouse click takes the name from the object under the mouse. It then needs a valid
            // current row, a bill id and an unverified bill, and, if the organ_code column exists,
            // that the header's organ equals the user's organ.
            if (sender is string)
            {
                li_name = sender as string;
            }
            else
            {
                li_name = dw_1.ObjectUnderMouse.Gob.Name;
                if (dw_1.il_CurrentRow < 1) return;
                if (!(dw_1.RowCount > 0)) return;
                if (dw_1.il_CurrentRow > dw_1.RowCount) return;
                if (is_billid == string.Empty) return;
                if (ib_verify) return;//票据已审核
                if (dw_1.DataWindowColumnExists("organ_code"))
                {
                    pa_dept = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ_code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ_code");
                    if (pa_dept != SYS.organ_code) return;
                }

            }



            // Every "b_" in the name is removed, so "b_moreitem" becomes "moreitem" before the
            // item lookup.
            string ls_name = li_name.Replace("b_", "");

            x = GetButtonClickValue(ls_name);
            // Buttons with no click value do nothing.
            if (x == null) return;
            ls_name = x.GetString("item");
            li_ChooseItem = GetButtonClickType(ls_name);
            li_Result = x.GetString("data");
            doi = GetButtonDataObject(ls_name); ;
            // A new dictionary carries the chooser parameters. The chosen type, current data,
            // organ, center, library list and data object go into it.
            x = new xdic();

            x["chooseitem"] = li_ChooseItem;
            x["Result"] = li_Result;
            x["OrganCode"] = SYS.organ_code;
            x["Centerid"] = CenterID;
            x["LibraryList"] = is_LibraryList;
            x["DataWindowObject"] = doi;
            x["ReturnType"] = "string";
            x["item"] = ls_name;

          
            
            var baset_Array = ForestJson.Clone(SYS.__sys_organ) as object[];

            foreach (g.xdic x1 in baset_Array)
            {
                // Names not already starting with "[" get the prefix "[code]", so code 01 and name
                // Main become "[01]Main". The check keeps names that already have a prefix from
                // getting a second one.
                if (!x1.GetString("name").StartsWith("["))
                    x1["name"] = "[" + x1.GetString("code") + "]" + x1.GetString("name");
            }
            x["list"] = baset_Array; 



            SetChooseWindowParm(zg, x, li_ChooseItem, "");


            // The item is read back from the parameters after SetChooseWindowParm, and that value
            // picks the query and the column to write.
            ls_name = x.GetString("item");
            switch (ls_name)
            {
				case "vip_type":
                    pa_dept = "select * from vip_type";
                    list = zg.GetSQLJSon(pa_dept) as List<g.xdic>;
                    break;
                case "sys_depart":case "depart":
                    pa_dept = "select * from sys_depart where state='正常' order by organ,code";
                    list = zg.GetSQLJSon(pa_dept) as List<g.xdic>;
                    break;
                default:
                    // The default list is organs in normal state, excluding nature 4, with names
                    // bracketed the same way as above.
                    pa_dept = string.Format(@"select sys_organ.*,concat('[',code,']',name) as name from sys_organ where state='正常' and nature<>4 order by code;");
                    list = zg.GetSQLJSon(pa_dept) as List<g.xdic>;
                    break;
            }


            var f = new w_basic_choose();
            f.is_LibraryList = is_LibraryList;
            f.dwobject = doi;
            f.is_corpid = SYS.corpid;
            f.Tag = list;
            f.zg = zg;
            var ld_result = f.ShowDialog(this);
            // Only an OK result writes the dialog's Tag text into the chosen column of the current
            // header row and enables Save.
            if (ld_result != DialogResult.OK) return;
            dw_1.SetItemString(dw_1.il_CurrentRow, ls_name, f.Tag.ToString());
            ue_setMenu("m_save", "enabled", "true");
        }
    }
}
