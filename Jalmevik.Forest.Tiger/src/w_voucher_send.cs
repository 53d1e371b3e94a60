/*
 * Lists voucher detail rows in dw_report, filtered by a bill-type tree built from verified
 * KD_VOUCHER_SET_FATH rows, and sends the chosen, unsent rows to an external finance system.
 * ue_initializtion fills the tree, puts an "所有凭证" row at the top and calls the row-focus handler,
 * which sets a "type like" filter on the report. RightMenuClicked handles three commands. The
 * voucher transfer picks an n_voucher_send implementation from Finanace.ini or a system config,
 * sends rows in batches of 50 and writes kd_voucher_log per batch. The settings command edits the
 * ini's Main section, and the base-data command sends provider rows changed since the last mark
 * kept in ms_updown. A missing server setting in either transfer path jumps to the settings
 * dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_voucher_send:w_basic_list
    {
        /// <summary>
        /// Closed by the finalizer when it is not null.
        /// </summary>
        public SQLDbConnection sqlto = null;
        public w_voucher_send()
        {
            is_MenuItems = "m_tree,m_saveas,m_savexls,m_print,m_close";
            // The second assignment replaces the first, so the menu list in effect includes
            // m_query.
            is_MenuItems = "m_tree,m_saveas,m_query,m_savexls,m_print,m_close";
            is_main_dw = "dw_report";
            // Appends dw_tree, with a comma on both sides, to RemoveObjectList.
            RemoveObjectList += ",dw_tree,";
        }

        /// <summary>
        /// Runs on the garbage collector's schedule, so sqlto is closed at no fixed time after the
        /// form is gone.
        /// </summary>
        ~w_voucher_send()
        {
            if(sqlto != null) sqlto.Close();
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            splitContainer1.SplitterDistance = 160;
            panel1.Visible = true;
            QuickBox.Visible = false;
            label1.Visible = false;
            splitContainer1.SplitterDistance = 160;
            // The button text "开始传输" matters: RightMenuClicked switches on Button.Text, and this
            // text selects the transfer case.
            GroupBox groupbox4 = CreateHButton("开始传输", 5);
            panel1.Controls.Add(groupbox4);
            // Centres the box vertically in panel1: a 40-pixel panel and a 30-pixel box give y =
            // 5.
            groupbox4.Location = new Point(10, (panel1.Height - groupbox4.Height) / 2);
            groupbox4.Name = "gbx4";
            groupbox4.Text = "";

            // Radio group "全选,已传输,未传输" with "全选" preselected, placed 40 pixels right of the
            // transfer button.
            GroupBox groupbox48 = CreateHRedioBox("全选,已传输,未传输", "全选", 10);
            panel1.Controls.Add(groupbox48);
            groupbox48.Location = new Point(groupbox4.Right + 40, (panel1.Height - groupbox48.Height) / 2);
            groupbox48.Text = "";

            // Both entries' texts match cases in RightMenuClicked; the panel is docked to the
            // right edge of panel1.
            Panel panel11 = CreateQuickMenuPanel("财务服务器设置,基础资料传输", false, "");
            panel1.Controls.Add(panel11);
            panel11.BringToFront();
            panel11.Dock = DockStyle.Right;
            // Keeps the report grid 5 pixels below the toolbar panel.
            dw_report.Location = new Point(5, panel1.Bottom + 5);
        }
        public override void ue_initializtion()
        {
            string ls_sql = string.Empty;
            string ls_temp = string.Empty;

            base.ue_initializtion();

            // The library list is assigned before the DataWindowObject assignments that load
            // objects from it.
            dw_report.LibraryList = is_LibraryList;
            is_query_window = "dw_bill_voucher_query";
            dw_report.DataWindowObject = "dw_voucher_detail";
            dw_tree.DataWindowObject = "dw_voucher_billlist";
            // Makes the report editable, so columns such as ifchoosed, which the transfer filter
            // reads, can be changed in the grid.
            dw_report.Modify("DataWindow.ReadOnly='no'");
            dw_tree.SetRowFocusIndicator(Sybase.DataWindow.RowFocusIndicator.Hand);

            // Only verified setting bills (verifier neither null nor empty) form the tree; the
            // count and amount columns all come back as 0 here.
            ls_sql = "select ID,billtype,BILLTYPE as bill_type,0 as NO,0 as amou_total,0 as amou_voucher,0 as amou_novoucher from KD_VOUCHER_SET_FATH where verifier is not null and verifier<>'' order by id,billtype";
            List<xdic> lstree = zg.GetSQLJSon(ls_sql) as List<xdic>;
            dw_tree.SetRedrawOff();
            dw_tree.Reset();
            dw_tree.ImportJson(lstree);

            // Row 1 becomes the "所有凭证" entry above the imported rows; the focus handler maps it to
            // the wildcard %.
            dw_tree.InsertRow(1);
            dw_tree.SetItemString(1, "billtype", "所有凭证");

            dw_tree.SetRedrawOn();

            if (dw_tree.RowCount == 0) dw_tree.InsertRow(0);

            if (dw_tree.RowCount > 0)
            {
                dw_tree.ScrollToRow(1);
                // The focus handler is called directly with row 1, so the report filter is applied
                // as soon as the window opens.
                Sybase.DataWindow.RowFocusChangedEventArgs e = new Sybase.DataWindow.RowFocusChangedEventArgs(1);
                dw_tree_RowFocusChanged(dw_tree, e);
            }
        }

        public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ls_id = string.Empty;
            string ls_pkcorp = string.Empty;
            string ls_type = string.Empty;
            string ls_filter1 = string.Empty;
            // A null or empty billtype leaves the current filter unchanged.
            ls_id = dw_tree.IsItemNull(e.RowNumber, "billtype") ? string.Empty : dw_tree.GetItemString(e.RowNumber, "billtype");
            if (ls_id == string.Empty) return;
            // With "%" the filter becomes type like '%'; any other value has no wildcard, so e.g.
            // billtype X gives type like 'X', an exact match.
            if (ls_id == "所有凭证") ls_id = "%";
            dw_report.SetRedrawOff();
            dw_report.SetFilter("type like '" + ls_id + "'");
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }
        /// <summary>
        /// The command is the Text of the clicked Button or ToolStripMenuItem; any other sender
        /// gives an empty string and falls to the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_menutext = string.Empty;
            string ls_id = string.Empty;
            string ls_sql = string.Empty;
            string ls_sql1 = string.Empty;
            string ls_where = string.Empty;
            string ls_filter = string.Empty;
            string ls_busdate2 = string.Empty;
            string ls_date1 = string.Empty;
            string ls_date2 = string.Empty;
            DateTime ld_date1 = new DateTime(2000, 1, 1);
            int li_find = 0;
            int li_rownum = 0;
            // Batch size for voucher transfer: each SendVoucher call gets at most 50 rows.
            int li_count = 50;

            string ls_iniFile = Jalmevik.NoName.ApplicationPath + "\\Finanace.ini";
            OptionCarry opcarry = new OptionCarry(ls_iniFile);
            List<xdic> lsReport = new List<xdic>();
            StringBuilder ls = new StringBuilder();
            n_voucher_send mis = null;

            // Ini section for server settings; the transfer case switches to the organ code's
            // section when no Main section exists.
            string correg = "Main";

            if (sender is Button)
            {
                ls_menutext = (sender as Button).Text;
            }
            else if (sender is ToolStripMenuItem)
            {
                ls_menutext = (sender as ToolStripMenuItem).Text;
            }

            switch (ls_menutext)
            {
                case "开始传输":
                    List<xdic> lsfather;
                    IEnumerable<xdic> lschi;
                    // If Finanace.ini has no Main section, the section named by SYS.organ_code is
                    // used instead.
                    if (!opcarry.Sections.Contains(correg)) correg = SYS.organ_code;
                    // Needs the ini file to exist and a non-empty Server value in the chosen
                    // section; otherwise it opens the settings dialog, which then ends the command
                    // without sending.
                    if (!(System.IO.File.Exists(ls_iniFile) && opcarry.GetString(correg, "Server") != string.Empty))
                    {
                        MsgBox.ShowError("未正确配置财务服务器");
                        goto case "财务服务器设置";
                    }

                    // The finance type comes from the "FinanaceType" system config first, then
                    // from MisType in the ini.
                    ls_sql = Program.GetSystemConfig("FinanaceType", "message","");
                    if (ls_sql == string.Empty)
                    {
                        ls_sql = opcarry.GetString(correg, "MisType");
                    }
                    if (ls_sql == string.Empty)
                    {
                        MsgBox.ShowError("未正确配置财务服务器");
                        goto case "财务服务器设置";
                    }

                    MsgBox.Show("凭证传输期间,请暂停财务软件工作!");
                    // GetInstance returns null for a type it does not handle, and the transfer
                    // stops.
                    mis = n_voucher_send.GetInstance(ls_sql, ls_iniFile);
                    if (mis == null)
                    {
                        MsgBox.ShowError("未正确配置财务软件类型!");
                        return;
                    }

                    // The connection, ini path and config are all set before init() runs.
                    mis.sqlca = zg;
                    mis.iniFile = ls_iniFile;

                    mis.config = new xdic("corpid", SYS.corpid, "organ", SYS.organ_code, "code", op_code, "name", op_name);
                    mis.init();

                    // Exports only rows that are ticked, not yet sent and that have a bill_type.
                    lsfather = dw_report.ExportJson(1, dw_report.RowCount, "ifchoosed=1 and ifsend<>1 and bill_type<>''", "");
                    if (lsfather == null || lsfather.Count <= 0) { MsgBox.Show("未选中票据!"); return; }
                    // Take, Skip and Where are deferred and re-enumerate lsfather each time, but
                    // the rows are shared xdic objects, so values set on them below stay on the
                    // rows.
                    lschi = lsfather.Take(li_count);
                    
                    // Example: 120 rows give batches of rows 0–49, 50–99 and 100–119; Skip(150)
                    // then yields nothing and the loop ends.
                    while (lschi != null && lschi.Count() > 0)
                    {

                        try
                        {
                            // A WarningException is shown and the batch still goes on to logging;
                            // any other exception stops the transfer, leaving earlier batches
                            // already committed.
                            mis.SendVoucher(lschi.ToList());
                        }
                        catch (WarningException xwarn)
                        {
                            MsgBox.ShowError(xwarn.Message);
                        }
                        catch (Exception xe)
                        {
                            MsgBox.ShowError(xe.Message);
                            return;
                        }

                        // Rows count as sent unless ReturnCode is exactly "FAIL"; a row with no
                        // ReturnCode counts as sent.
                        var lssucc = lschi.Where(row => row.GetString("ReturnCode") != "FAIL");
                        foreach (xdic lsrow in lssucc)
                        {
                            // Fills the log fields on each sent row: billid from the bill id,
                            // ismake 0, a lowercase GUID as kd, and the current operator and time.
                            lsrow["billid"] = lsrow["id"];
                            lsrow["ismake"] = 0;
                            lsrow["recdate"] = DateTime.Now;
                            lsrow["sender"] = op_name;
                            lsrow["kd"] = base_function.GenerateGUID().ToLower();
                            lsrow["sendtime"] = DateTime.Now;
                        }

                        // Builds a replace statement into kd_voucher_log for the listed columns of
                        // the sent rows.
                        ls_sql = ForestJson.to_sql(lssucc, "kd_voucher_log", "replace", "bill_type,billid,operator,ismake,recdate,sender,md,mc,kd,sendtime");
                        ls.AppendLine(ls_sql);

                        // ls_date1 is reused for a quoted list of the batch's ids, with quotes
                        // doubled: A and O'B become 'A','O''B'.
                        ls_date1 = "'" + string.Join("','", lschi.Select(row => (row.GetString("id") ?? string.Empty).Replace("'", "''"))) + "'";
                        ls_sql = string.Format("update kd_voucher_log set issend=1,sendtime=now() where billid in ({0})", ls_date1);
                        ls.AppendLine(ls_sql);



                        // The log rows and the issend update run in one transaction; on failure
                        // the error is shown and the transfer stops.
                        if (!zg.ExecuteSQLTransaction(ls.ToString()))
                        {
                            MsgBox.ShowError(zg.ErrorMessage);
                            return;
                        }

                        
                        // Marks each sent row in the grid as sent and unticks it, so a later
                        // transfer's filter (ifchoosed=1 and ifsend<>1) skips it.
                        dw_report.SetRedrawOff();
                        foreach (xdic lsrow in lssucc)
                        {
                            ls_id = lsrow.GetString("id");
                            li_find = dw_report.FindRow("id='" + ls_id + "'", 1, dw_report.RowCount);
                            if (li_find > 0)
                            {
                                dw_report.SetItemDouble(li_find, "ifsend", 1);
                                dw_report.SetItemDouble(li_find, "ifchoosed", 0);
                            }
                        }
                        dw_report.SetRedrawOn();

                        // Moves the offset on by one batch for the next Skip.
                        li_rownum += li_count;
                        lschi = lsfather.Skip(li_rownum).Take(li_count);

                    }
                     
                    break;
                case "财务服务器设置":
                    // The dialog gets the ini path through Tag and, on OK, returns its values as
                    // an xdic in Tag.
                    w_finanace_setting wset = new w_finanace_setting();
                    wset.is_LibraryList = is_LibraryList;
                    wset.Tag = ls_iniFile;
                    if (wset.ShowDialog() != DialogResult.OK) return;

                    xdic item = wset.Tag as xdic;
                    if (item == null) return;

                    // Writes each entry with a non-empty key and a non-null value to the Main
                    // section, then saves the file once.
                    foreach (var kv in item)
                    {
                        if (kv.Key == string.Empty) continue;
                        if (kv.Value == null) continue;

                        opcarry.SetString("Main", kv.Key, kv.Value.ToString());

                    }
                    opcarry.Save();
                    break;

                case "基础资料传输":
                    // The chooser offers one entry, "供应商资料"; its onload callback from InitQuery1
                    // shows the finance type read-only.
                    List<xdic> SQL = new List<xdic>();
                    SQL.Add(new xdic("code", "供应商资料", "name", "供应商资料"));
                    IEnumerable<xdic> agent;
                    w_basic_choose wagent = new w_basic_choose();
                    wagent.is_corpid = SYS.corpid;
                    wagent.is_LibraryList = is_LibraryList;
                    wagent.Tag = SQL;
                    wagent.ReturnType = "json";
                    wagent.sFunc = InitQuery1(null, null);
                    wagent.zg = this.zg;
                    if (wagent.ShowDialog() != DialogResult.OK) return;
                    lsfather = wagent.Tag as List<xdic>;
                    // Goes on only if at least one entry comes back with ifchoosed 1.
                    agent = lsfather.FindAll(row => row.GetInt32("ifchoosed") == 1);
                    if (agent == null || agent.Count() <= 0) return;
                   
                    // Unlike the voucher transfer, this path always reads the Main section and
                    // takes the finance type only from the ini.
                    if (!(System.IO.File.Exists(ls_iniFile) && opcarry.GetString("Main", "Server") != string.Empty))
                    {
                        MsgBox.ShowError("未正确配置财务服务器");
                        goto case "财务服务器设置";
                    }

                    ls_sql = opcarry.GetString("Main", "MisType");
                    if(ls_sql == string.Empty)
                    {
                        MsgBox.ShowError("未正确配置财务服务器");
                        goto case "财务服务器设置";
                    }

                    mis = n_voucher_send.GetInstance(ls_sql, ls_iniFile);
                    if (mis == null)
                    {
                        MsgBox.ShowError("未正确配置财务软件类型!");
                        return;
                    }

                    mis.sqlca = zg;
                    mis.iniFile = ls_iniFile;

                    mis.config = new xdic("corpid", SYS.corpid, "organ", SYS.organ_code, "code", op_code, "name", op_name);
                    mis.init();


                    // Reads the last send mark for this organ together with the database server's
                    // current time, both as text.
                    ls_sql1 = string.Format("select date_format(moditime,'%Y-%m-%d %H:%i:%s') as lastdate,date_format(now(),'%Y-%m-%d %H:%i:%s') as nowdate from ms_updown where type='SendVData' and depart='{0}'",SYS.organ_code);

                    List<xdic> lsdate = zg.GetSQLJSon(ls_sql1) as List<xdic>;
                    if (lsdate == null || lsdate.Count <= 0)
                    {
                        // With no earlier mark, every provider changed since 2000-01-01 is sent
                        // and the local clock gives the new mark.
                        ls_busdate2 = "2000-01-01";
                        ls_menutext = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else
                    {
                        ls_busdate2 = lsdate[0].GetString("lastdate");
                        ls_menutext = lsdate[0].GetString("nowdate");
                    }
                    // A mark that does not parse as a date falls back to 2000-01-01.
                    if (!ls_busdate2.IsDateTime()) ls_busdate2 = "2000-01-01";

                    // Providers changed at or after the last mark; with >= a row changed exactly
                    // at the mark is sent again.
                    ls_sql1 = string.Format("select * from provider where moditime>='{0}'",ls_busdate2);
                    var lsprovider = zg.GetSQLJSon(ls_sql1) as List<xdic>;
                    // An exception from SendBaseData leaves this method before the mark below is
                    // written.
                    mis.SendBaseData(lsprovider, "provider");

                    var sqlTime = new xdic();
                    sqlTime["type"] = "SendVData";
                    sqlTime["depart"] = SYS.organ_code;
                    // tbname stores the finance type used for this send.
                    sqlTime["tbname"] = ls_sql;
                    // The new mark is the time read before the provider query, so rows changed
                    // while sending fall at or after it and are picked up next time.
                    sqlTime["moditime"] = ls_menutext;
                    ls_busdate2 = ForestJson.to_sql(sqlTime, "ms_updown", "replace", "type,depart,tbname,moditime");
                    zg.ExecuteSQLTransaction(ls_busdate2);

                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }

        }
        /// <summary>
        /// Only resets edit modes and redraw: the tree becomes read-only, the report editable when
        /// its library and object are set; no data is retrieved.
        /// </summary>
        public override bool ue_refresh()
        {

            dw_tree.SetRedrawOff();
            dw_tree.Modify("DataWindow.Readonly='yes'");
            if (dw_report.LibraryList != string.Empty && dw_report.DataWindowObject != string.Empty) dw_report.Modify("datawindow.Readonly='no'");
            dw_tree.SetRedrawOn();
            dw_report.SetRedrawOn();
            return true;


        }
        /// <summary>
        /// Returns true unconditionally, so closing is never held back here.
        /// </summary>
        public override bool ue_CloseQuery()
        {
            return true;
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            // A blank or whitespace value adds no condition.
            if (ls_value.Trim() == string.Empty) return string.Empty;
            // Backslashes are doubled first, then single quotes: O'B becomes O''B, used as a
            // prefix 'O''B%'.
            string ls_safe = ls_value.Replace("\\", "\\\\").Replace("'", "''");
            switch (ls_item)
            {
                case "id":
                case "remark":
                case "organ":
                case "operator":
                    ls_where = string.Format(" and kd_voucher_fath.{0} like '{1}%' ", ls_item, ls_safe);
                    break;
                case "billid":
                    // Matches a header when any of its detail lines (same id and corpid) has a
                    // billid starting with the value.
                    ls_where = string.Format(" and exists(select 1 from kd_voucher_chi where kd_voucher_chi.billid like '{1}%' and kd_voucher_chi.id=kd_voucher_fath.id and kd_voucher_chi.corpid=kd_voucher_fath.corpid) ", ls_item, ls_safe);
                    break;
                case "busdate1":
                case "recdate1":
                    // Dropping the digit gives the column: recdate1 becomes recdate >= value.
                    ls_where = string.Format(" and kd_voucher_fath.{0}>='{1}' ", ls_item.Replace("1", ""), ls_safe);
                    break;
                case "busdate2":
                case "recdate2":
                    // The upper bound is the next day, exclusive, so the whole end day is
                    // included.
                    ls_where = string.Format(" and kd_voucher_fath.{0}<date_add('{1}',interval 1 day) ", ls_item.Replace("2", ""), ls_safe);
                    break;
                default:
                    //如果在setcolumns设置了需要的字段,就可以直接使用父类的方法,否则继承父类后写上面一样的代码
                    ls_where = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_where;
        }
        /// <summary>
        /// Returns callbacks for w_basic_choose; only "onload" is defined.
        /// </summary>
        public virtual Dictionary<string, Func<object,object>> InitQuery1(xdic rq, string as_type = "")
        {
            string ls_win = ClassName;
            Dictionary<string, Func<object, object>> win = new Dictionary<string, Func<object, object>>();
            // Expects an object array whose first element may be a TextBox; that box gets the Main
            // section's MisType and is made read-only.
            win["onload"] = (obj) =>
            {
                string ls = string.Empty;
                string ls_operator = string.Empty;
                object[] ss = obj as object[];
                TextBox tb = ss[0] as TextBox;
                string ls_iniFile = Jalmevik.NoName.ApplicationPath + "\\Finanace.ini";
                OptionCarry opcarry = new OptionCarry(ls_iniFile);
                if (tb != null)
                {
                    tb.Text = opcarry.GetString("Main", "MisType");
                    tb.ReadOnly = true;
                }
                return null;

            };
            return win;
        }
    }
}
