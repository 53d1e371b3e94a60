/*
 * Maintains shelf-location (货位图) bills stored in frame_fath/frame_chi and turns the ones ticked in
 * the tree list into stock-count bills. The constructor registers one window setting, "jumpspd",
 * which is later read to decide whether to offer a jump to the new count bill. SetFormLayout adds
 * the "自动选择" and "转实盘单" buttons and parks the hidden dw_4, which RightMenuClicked reuses as a
 * business-date picker. "转实盘单" needs two clicks: the first shows dw_4 and loads its date list, and
 * the second reads the date, gathers the ticked "choosed" rows of dw_tree and calls
 * up_frame_savecheck. "自动选择" and "全选"/"全否" set those ticks, and with a date picked they cycle the
 * button text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 商品货位图单
    /// </summary>
    class w_bill_comframe : w_basic_bill
    {
        public w_bill_comframe() : base()
        {
            // The detail window's key is the column pair "nd,kd", taken as written.
            dw_2.PrimaryKeyColumn = "nd,kd";
            // Appends m_verify and m_cancel to the comma-delimited RemoveMenuItems list, keeping
            // the leading and trailing commas of the existing format.
            RemoveMenuItems = RemoveMenuItems + ",m_verify,m_cancel,";
            // Builds the settings list stored under this class name in appconfig. The entry for
            // ClassName must already exist as a g.xdic, or the indexer on the cast result fails.
            List<g.xdic> ls_config = new List<g.xdic>();
            // Checkbox setting "jumpspd", default "NO". RightMenuClicked jumps to the count bill
            // only when GetWindowConfig returns "YES" for it.
            ls_config.Add(new g.xdic(new object[]{"code","jumpspd",
                "title","转实盘单后跳转",
                "type","checkbox",
                "text","转实盘单后跳转到实盘单",
                "value","跳转到实盘单\tYES/不跳转到实盘单\tNO",
                "default","NO",
                "tips","设置转实盘单后是否跳转到实盘单"}));
            (appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = ls_config;//设置窗口各项设置
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            //添加按钮控件、右键菜单项(按钮名称,菜单权限项)
            Panel panel1 = CreateHButtonPanel("自动选择,转实盘单", 3, 0);
            panel1.Location = new System.Drawing.Point(5, 25);
            this.splitContainer1.Panel2.Controls.Add(panel1);
            panel1.BringToFront();
            // dw_4 lives in Panel2 but stays hidden. Its library and DataWindow object are
            // assigned only when "转实盘单" opens it as a date chooser.
            this.dw_4.Parent = this.splitContainer1.Panel2;
            this.dw_4.Visible = false;
        }

        /// <summary>
        /// 加载窗口后的初始化设置
        /// </summary>
        public override void ue_initializtion()
        {
            //读出单据信息
            is_bill_code = "bill_016";
            is_bill_type = "商品货位图设置";
            // This throws unless organ_code has at least 2 characters; a shorter bill_016
            // "message" config is taken whole.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            //单据表与单据窗口
            is_verify_proc = "up_comframe_verify";
            // Header and detail tables for the bill. AddCondition's SQL fragments refer to
            // frame_fath and frame_chi directly.
            DSTable = "frame_fath";
            FathTable = "frame_fath";
            DetailTable = "frame_chi";
            is_query_window = "dw_bill_comframe_query";
            // The bill and table settings above are assigned before the base initialisation runs.
            // The DataWindow objects below are assigned after it.
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_frame_fath";
            dw_2.DataWindowObject = "dw_bill_frame_chi";
            dw_3.DataWindowObject = "dw_bill_frame_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_frame_fath_tree";
        }

        /// <summary>
        /// 新增单据
        /// </summary>
        public override bool ue_addtive()
        {
            bool ln_ret = false;
            DataWindowChild child = null;
            string ls_filter = string.Empty;

            // The base result is returned unchanged. The organ defaulting below runs even when the
            // base call failed.
            ln_ret = base.ue_addtive();
            //检查organ 是否填写
            child = dw_1.GetChild("organ");
            ls_filter = string.Format("branch_id='{0}'", SYS.organ_code);
            // The filter stays on the child list after this call, so the organ dropdown keeps
            // showing only the current branch's entries.
            child.SetFilter(ls_filter);
            child.Filter();
            // Organ is filled in only when exactly one entry matches the branch. Zero or several
            // matches leave it for the user.
            if (child.RowCount == 1)
            {
                dw_1.SetItemString(dw_1.il_CurrentRow, "organ", child.IsItemNull(1, "code") ? string.Empty : child.GetItemString(1, "code"));
            }
            return ln_ret;
        }

        /// <summary>
        /// 单头行变化事件
        /// </summary>
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            // Does nothing when there is no current header row, when the bill has no id yet, or
            // when ib_verify is set. In those cases other columns do not reach the base handler
            // either.
            if (dw_1.il_CurrentRow <= 0) return;
            string ls_braid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_braid == string.Empty) return;
            if (ib_verify) return;
            DataWindowChild child = null;
            string ls_filter = string.Empty;
            switch (e.ColumnName)
            {
                case "organ":
                    child = dw_1.GetChild(e.ColumnName); ls_filter = string.Format("branch_id='{0}'", SYS.organ_code);
                    break;
                case "depart":
                    child = dw_1.GetChild(e.ColumnName);
                    // The department dropdown is narrowed to the row's organ, falling back to the
                    // login organ when organ is null.
                    string depart = dw_1.IsItemNull(e.RowNumber, "organ") ? SYS.organ_code : dw_1.GetItemString(e.RowNumber, "organ");
                    ls_filter = string.Format("organ='{0}'", depart);
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }
            // Only "organ" and "depart" produce a filter. Other columns leave ls_filter empty, so
            // child stays null and is never touched.
            if (ls_filter != string.Empty)
            {
                child.SetFilter(ls_filter);
                child.Filter();
            }
        }

        /// <summary>
        /// 验证商品资料
        /// </summary>
        public override bool VerifyCommodityInfo(g.xdic rs, g.xdic cfg = null, string as_change = null)
        {
            bool ln_ret = false;
            // When the caller passes no cfg, only the listed commodity natures are accepted.
            if (cfg == null) cfg = new g.xdic(new object[] { "nature", "单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码" });
            // Defaults as_change to "YES" so the verified commodity data is written into the
            // current row.
            if (as_change == null) as_change = "YES";//必须改变当前行数据
            ln_ret = base.VerifyCommodityInfo(rs, cfg, as_change);
            return ln_ret;
        }

        /// <summary>
        /// 窗口数据刷新，刷新后检索数据可编辑
        /// </summary>
        public override bool ue_refresh()
        {
            bool ln_ret = false;
            ln_ret = base.ue_refresh();
            // Turns off read-only after every refresh so the "choosed" checkboxes in dw_tree can
            // be ticked for "自动选择" and "转实盘单".
            dw_tree.Modify("DataWindow.ReadOnly='no'");
            return ln_ret;
        }

        /// <summary>
        /// 检索数据增加的查询条件
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_ret = string.Empty;
            string ls_table = "commodity";
            string ls_joinTable = string.Empty;
            // An empty value adds no condition at all, not even for unknown items. Every value is
            // quote-escaped before it goes into the fragment.
            if (ls_value != string.Empty)
            {
                string ls_text = SqlText(ls_value);
                switch (ls_item.ToLower())
                {
                    case "organ":
                        ls_ret = string.Format(" and frame_fath.organ like '{0}%' ", ls_text);
                        break;
                    case "depart":
                        // A bill matches when its department is "卖场", or when its department code
                        // starts with the text and exists in sys_depart for the bill's organ.
                        ls_ret = string.Format(" and exists(select 1 from sys_depart where sys_depart.organ=frame_fath.organ \r\n\t\t\t\t\t\t\t\tand (frame_fath.depart='卖场' or (frame_fath.depart like '{0}%' and sys_depart.code =frame_fath.depart)) ) ", ls_text);
                        break;
                    case "provider":
                        // A bill matches when any of its detail commodities has a provider
                        // starting with the text.
                        ls_ret = string.Format(" and exists(select 1 from commodity,frame_chi where commodity.provider like '{0}%' and frame_chi.code=commodity.code and frame_chi.id=frame_fath.id) ", ls_text, ls_table);
                        break;
                    case "frame":
                        ls_ret = string.Format(" and (frame_fath.code like '{0}%' or frame_fath.name like '{0}%') ", ls_text);
                        break;
                    case "recdate1":
                        ls_ret = string.Format(" and frame_fath.recdate>='{0}' ", ls_text);
                        break;
                    case "recdate2":
                        // Uses "less than the next day", so a bare date such as D keeps every
                        // record on D, whatever its time of day.
                        ls_ret = string.Format(" and frame_fath.recdate<date_add('{0}',interval 1 day) ", ls_text);
                        break;
                    default:
                        // Items not handled here go to the base with the raw, unescaped value.
                        ls_ret = base.AddCondition(ls_item, ls_value);
                        break;
                }
            }
            return ls_ret;
        }

        /// <summary>
        /// SQL字符串内的单引号转义
        /// </summary>
        private static string SqlText(string as_value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal: a'b
            // becomes a''b. Null is returned as null.
            return as_value == null ? as_value : as_value.Replace("'", "''");
        }

        #region /********菜单(按钮)单击事件********/
        /// <summary>
        /// 右键菜单、查找框右边按钮单击
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            // ls_filter starts as ";" and each ticked id is appended with a trailing ";". Ticking
            // a and b gives ";a;b;".
            string ls_btntext = string.Empty, ls_filter = ";", ls_find = string.Empty, ls_frame = string.Empty;
            int li_choose = 0;
            // 1990-01-01 stands for "no date chosen". The later checks against 2000-01-01 treat it
            // as missing.
            DateTime ld_busdate = new DateTime(1990, 1, 1);
            string ls_result = string.Empty, ls_message = string.Empty;
            Button cmd_obj = null;
            //检查参数
            if (sender is Button)
            {
                cmd_obj = sender as Button;
                ls_btntext = (sender as Button).Text;
            }
            else if (sender is ToolStripMenuItem)
            {
                // Any other sender, such as the List passed by the "全选"/"全否" branch, leaves the
                // caption empty and falls through to the base handler.
                ls_btntext = (sender as ToolStripMenuItem).Text;
            }
            //按钮功能
            switch (ls_btntext)
            {
                case "转实盘单":
                    // First click, or dw_4 not yet set up: shows dw_4 as a date chooser. A click
                    // while it is showing takes the else branch and performs the conversion.
                    if ((!dw_4.Visible) || (dw_4.LibraryList == string.Empty) || (dw_4.DataWindowObject == string.Empty))
                    {
                        dw_4.SetRedrawOff();
                        dw_4.Visible = true;
                        dw_4.LibraryList = is_LibraryList;
                        dw_4.DataWindowObject = "dw_check_busdate_choose";
                        dw_4.BringToFront();
                        if (cmd_obj != null)
                        {
                            dw_4.Height = cmd_obj.Height - 2;
                            dw_4.Location = 
                            new System.Drawing.Point(cmd_obj.Parent.Right - 5, cmd_obj.Parent.Bottom - dw_4.Height - 15);
                        }
                        dw_4.Width = 96;
                        dw_4.BorderStyle = DataWindowBorderStyle.Box;// Box
                        dw_4.InsertRow(0);
                        DataWindowChild child = dw_4.GetChild("busdate");
                        // Runs the dropdown's own SELECT through zg.GetSQLResult and imports the
                        // text result. A result shorter than 8 characters is treated as no dates,
                        // and the list stays empty.
                        ls_find = child.Describe("DataWindow.Table.Select");
                        ls_result = zg.GetSQLResult(ls_find);
                        if (ls_result.Length >= 8) child.ImportString(ls_result, FileSaveAsType.Text);
                        dw_4.Visible = true;
                        dw_4.BringToFront();
                        dw_4.SetRedrawOn();
                    }
                    else
                    {
                        DataWindowChild child = dw_4.GetChild("busdate");
                        // With no dates to choose from, dw_4 is hidden but the code still goes on.
                        // It stops at the next check unless row 1 already holds a date.
                        if (!(child.RowCount > 0)) dw_4.Visible = false;
                        try
                        {
                            // A break inside try leaves the whole switch after finally runs. It
                            // skips the reset below, so dw_4 stays open for the user to pick a
                            // date and click again.
                            if (dw_4.RowCount <= 0) break;
                            ld_busdate = dw_4.IsItemNull(1, "busdate") ? new DateTime(1990, 1, 1) : dw_4.GetItemDateTime(1, "busdate");
                            if (ld_busdate < new DateTime(2000, 1, 1)) break;
                            u_infobox.setinfo("正在将货位图转为实盘单.....");
                            string is_check_id = string.Empty;
                            for (int ln_row = 1; ln_row <= dw_tree.RowCount; ln_row++)
                            {
                                ls_frame = dw_tree.IsItemNull(ln_row, "id") ? string.Empty : dw_tree.GetItemString(ln_row, "id");
                                if (ls_frame == string.Empty) continue;
                                // Rows without an id, or with a null or zero "choosed", are not
                                // converted.
                                li_choose = dw_tree.IsItemNull(ln_row, "choosed") ? 0 : (int)dw_tree.GetItemDouble(ln_row, "choosed");
                                if (li_choose == 0) continue;
                                ls_filter = ls_filter + ls_frame + ";";
                            }
                            // ";" alone has length 1, and one one-character id gives ";a;" with
                            // length 3. A shorter string means nothing was ticked.
                            if (ls_filter.Length < 3)
                            {
                                MsgBox.Show("请先选择单号！");
                                break;
                            }
                            // Passes the corp id, the ";"-delimited id list, the chosen date as
                            // yyyy-MM-dd and the operator name. The returned text is taken as the
                            // id(s) of the new count bill(s).
                            ls_message = string.Format("execute up_frame_savecheck '{0}','{1}','{2}','{3}'", SYS.corpid, ls_filter, ld_busdate.ToString("yyyy-MM-dd"), op_name);
                            is_check_id = zg.GetProcResult(ls_message);
                            //清除选择
                            for (int ln_row = 1; ln_row <= dw_tree.RowCount; ln_row++)
                            {
                                // Clears every tick after the call, whether or not a count bill id
                                // came back.
                                dw_tree.SetItemDouble(ln_row, "choosed", 0);
                            }
                            ls_result = "生成实盘单:" + is_check_id;
                            // Offers the jump only when the result is longer than 2 characters and
                            // "jumpspd" is "YES". Otherwise it just shows the result message.
                            if ((is_check_id.Length > 2) && (GetWindowConfig("jumpspd", "message", "") == "YES"))
                            {
                                if (System.Windows.Forms.MessageBox.Show(ls_result + "; 是否跳转到实盘单？", "询问",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    // Selects count bills whose id, followed by a comma, appears
                                    // inside the returned text, so a result like "X1,X2," opens
                                    // both.
                                    ls_find = string.Format(" and '{0}' like concat('%',check_fath.id,',%')", is_check_id);
                                    // Opens the count bill through the first w_surface among the
                                    // MDI children. Without one, nothing opens.
                                    foreach (var fm in MdiParent.MdiChildren)
                                    {
                                        if (fm is w_surface)
                                        {
                                            (fm as w_surface).OpenChildWindow("w_bill_check", "M", "商品实盘单", ls_find);
                                            break;
                                        }
                                    }
                                }
                            }
                            else System.MsgBox.Show(ls_result);
                        }
                        catch (System.Exception ex)
                        {
                            g.xerr.save(ex, true);
                            System.MsgBox.ShowError(ex.Message);
                        }
                        finally
                        {
                            u_infobox.setinfo("");
                        }
                        // Reached after a completed conversion or a caught error. Clearing the
                        // object makes the next "转实盘单" click start over at the date chooser.
                        dw_4.LibraryList = string.Empty;
                        dw_4.DataWindowObject = string.Empty;
                        dw_4.Visible = false;
                    }
                    break;
                case "自动选择":
                    // Uses the date already picked in dw_4. Without one, ld_busdate stays at 1990
                    // and nothing is changed.
                    if (dw_4.RowCount > 0)
                    {
                        ld_busdate = dw_4.IsItemNull(1, "busdate") ? new DateTime(1990, 1, 1) : dw_4.GetItemDateTime(1, "busdate");
                    }
                    if (ld_busdate > new DateTime(2000, 1, 1))
                    {
                        // Fetches the source ids of count bills already made for that date, which
                        // come back as one text block.
                        ls_result = string.Format("select sourceid from check_fath where busdate='{0}' and ifnull(sourceid,'')<>''", ld_busdate.ToString("yyyy-MM-dd"));
                        ls_message = zg.GetSQLResult(ls_result);
                        for (int ln_row = 1; ln_row <= dw_tree.RowCount; ln_row++)
                        {
                            ls_frame = dw_tree.IsItemNull(ln_row, "id") ? string.Empty : dw_tree.GetItemString(ln_row, "id");
                            if (ls_frame == string.Empty) continue;
                            // Plain substring test on that text: bills already converted are
                            // unticked and every other bill is ticked. An id contained within a
                            // longer source id also counts as found.
                            if (ls_message.IndexOf(ls_frame) >= 0)
                            {
                                dw_tree.SetItemDouble(ln_row, "choosed", 0);
                            }
                            else
                            {
                                dw_tree.SetItemDouble(ln_row, "choosed", 1);
                            }
                        }
                    }
                    break;
                case "全选":
                case "全否":
                    List<object> lo_parm = new List<object>();
                    lo_parm.Add(dw_tree);
                    lo_parm.Add(ls_btntext);
                    dw_tree.is_CurrentColumn = "choosed";
                    // Recursive call with a List as sender. The caption resolves to empty, so the
                    // base handler receives dw_tree and "全选"/"全否" and works on the "choosed"
                    // column set just above.
                    RightMenuClicked(lo_parm, null);
                    if (dw_4.RowCount > 0)
                    {
                        ld_busdate = dw_4.IsItemNull(1, "busdate") ? new DateTime(1990, 1, 1) : dw_4.GetItemDateTime(1, "busdate");
                    }
                    // With a date chosen, the button cycles 全选 → 全否 → 自动选择. Without one, it only
                    // toggles between 全选 and 全否.
                    if (ld_busdate > new DateTime(2000, 1, 1))
                    {
                        switch (ls_btntext)
                        {
                            case "自动选择":
                                ls_btntext = "全选";
                                break;
                            case "全选":
                                ls_btntext = "全否";
                                break;
                            default:
                                ls_btntext = "自动选择";
                                break;
                        }
                        cmd_obj.Text = ls_btntext;
                    }
                    else
                    {
                        cmd_obj.Text = ls_btntext == "全选" ? "全否" : "全选";
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
        #endregion
    }
}
