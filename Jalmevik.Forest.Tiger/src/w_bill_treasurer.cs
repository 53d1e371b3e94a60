/*
 * Lists bill headers from billdata_fath and lets users mark selected bills as booked, or cancel
 * that booking, by calling one stored procedure per bill type. AddCondition narrows retrieval on
 * the server. It combines organisation rules from system config with the booked/unbooked choice
 * kept in is_where. The two radio groups built in SetFormLayout also set ls_Filter1 and
 * ls_Filter2, which uf_Filter applies to rows already retrieved. Booking acts on rows ticked in
 * the ifchoosed column and cancelling acts on rows selected in the DataWindow; both write the
 * result back into the treasurer column, so the grid shows it without a reload. Window settings
 * registered in the constructor control cancel permission, the trailer band and what a
 * double-click on a bill number does.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using Sybase.DataWindow;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    internal class w_bill_treasurer : w_basic_zgreport
    {
        /// <summary>
        /// Server-side counterpart of ls_Filter2: an SQL fragment starting with "and" that
        /// AddCondition(xdic) appends to the retrieve condition. Only the booking-state radio
        /// buttons set it, and it is empty for 全部.
        /// </summary>
        public string is_where = "";
        /// <summary>
        /// DataWindow filter expression for bill type, set by the bill-type radio buttons; empty
        /// means no type restriction. uf_Filter joins it with ls_Filter2.
        /// </summary>
        public string ls_Filter1 = string.Empty;
        /// <summary>
        /// DataWindow filter expression for booking state, where unbooked means treasurer is null
        /// or empty. It changes together with is_where, so the visible rows and the next retrieve
        /// agree.
        /// </summary>
        public string ls_Filter2 = string.Empty;

        public w_bill_treasurer()
        {
            // Adds the verify and cancel entries to the inherited comma-separated menu list;
            // ue_refresh later enables them.
            this.is_MenuItems = this.is_MenuItems + ",m_verify,m_cancel,";
            // These settings are read back through GetWindowConfig: UserRollback in ue_cancel,
            // ShowProviderTrailer in ue_initializtion and DBCExecType in dw_report_DoubleClick.
            // The assignment below expects appconfig to already hold an xdic under ClassName;
            // otherwise the cast yields null and the indexer throws.
            List<xdic> list = new List<xdic>();
            list.Add(new xdic(new object[] { "code", "UserRollback", "title", "允许普通用户取消", "type", "checkbox", "text", "允许普通用户取消", "value", "允许普通用户取消\tYES/允许普通用户取消\tNO", "default", "NO", "tips", "" }));
            list.Add(new xdic(new object[] { "code", "ShowProviderTrailer", "title", "显示供应商小计", "type", "checkbox", "text", "显示供应商小计", "value", "显示供应商小计\tYES/显示供应商小计\tNO", "default", "NO", "tips", "" }));
            list.Add(new xdic(new object[] { "code", "DBCExecType", "title", "双击执行操作", "type", "listbox", "value", "打印票据\t打印票据/显示票据\t显示票据/", "default", "打印票据", "tips", "双击票据号执行方式" }));
            list.Add(new xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }));
            (this.appconfig[this.ClassName] as xdic)["ApplicationConfig"] = list;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the text can sit inside a single-quoted SQL
        /// literal, e.g. a'b becomes a''b and a\b becomes a\\b. Null and empty strings come back
        /// unchanged.
        /// </summary>
        protected static string uf_sqlvalue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override void ue_initializtion()
        {
            string s_jstime = string.Empty;
            base.ue_initializtion();
            // DSTable is the table name AddCondition(string,string) puts in front of the date
            // range columns.
            this.DSTable = "billdata_fath";
            this.is_query_window = "dw_bill_treasurer_query";
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_bill_treasurer";
            // When SYS_JSTIME parses as a date-time, it becomes a lower bound on busdate in the
            // report SQL, so bills dated before it are not retrieved.
            s_jstime = Program.GetSystemConfig("SYS_JSTIME", "message", "");
            if (base_function.IsDateTime(s_jstime))
            {
                this.dw_report.is_sql = base_function.gf_add_where(this.dw_report.is_sql, string.Format(" and billdata_fath.busdate>='{0}' ", s_jstime));
            }
            // With ShowProviderTrailer set to YES the first trailer band gets a height of 80;
            // otherwise the band keeps the height from the report definition.
            if (this.GetWindowConfig("ShowProviderTrailer", "message", "") == "YES")
            {
                this.dw_report.Modify("DataWindow.Trailer.1.Height=80");
            }
            // The detail background is an expression: the current row is shaded rgb(233,233,233)
            // and every other row takes 536870912.
            this.dw_report.Modify("DataWindow.Detail.color='536870912~tif(currentRow()=getrow(),rgb(233,233,233),536870912)'");
        }

        public override List<xdic> CreateMenuList(string as_menu)
        {
            // Appends the sync entry; its title is the exact text RightMenuClicked matches to run
            // the sync.
            List<xdic> list = base.CreateMenuList(as_menu);
            xdic item = new xdic(new object[] { "name", "m_updatestate", "title", "同步单据记帐状态" });
            list.Add(item);
            return list;
        }

        public override bool ue_cancel()
        {
            string s_proc = string.Empty;
            // op_name is cut to 10 characters before it is sent to the procedures, e.g. a
            // 12-character name keeps its first 10.
            string op_name = this.op_name;
            int li_selected = 0;
            string corpid = SYS.corpid;
            string id = string.Empty;
            string s_error_text = string.Empty;
            bool s_ret = true;
            if (op_name.Length > 10)
            {
                op_name = op_name.Substring(0, 10);
            }
            // Only 超级用户 may cancel unless the UserRollback window setting is YES; the default NO
            // blocks every other user type.
            if ((this.UserType != "超级用户") && (this.GetWindowConfig("UserRollback", "message", "") != "YES"))
            {
                MsgBox.ShowError("仅超级用户有此权限,请用超级用户操作!", new object[0]);
                return false;
            }
            // A failed permission check ends the call with false before any row is touched.
            if (!this.uf_pur("QT"))
            {
                if (s_error_text != string.Empty)
                {
                    MessageBox.Show(s_error_text, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }
            try
            {
                // Redraw stays off during the loop; the finally block turns it back on and clears
                // the progress text even if a call throws.
                this.dw_report.SetRedrawOff();
                // DataWindow rows are 1-based. A row is cancelled only when it is already booked
                // (treasurer set), has an id, is selected and has a bill type with a cancel
                // procedure.
                for (int row = 1; row <= this.dw_report.RowCount; row++)
                {
                    string treasurer = this.dw_report.IsItemNull(row, "treasurer") ? string.Empty : this.dw_report.GetItemString(row, "treasurer", DataBuffer.Primary, false);
                    if (treasurer != string.Empty)
                    {
                        id = this.dw_report.IsItemNull(row, "id") ? string.Empty : this.dw_report.GetItemString(row, "id", DataBuffer.Primary, false);
                        if (id != string.Empty)
                        {
                            // FindRow over the single-row range row..row returns row when that row
                            // is selected and 0 otherwise, which turns the selection state into a
                            // test for this row.
                            li_selected = this.dw_report.FindRow("isSelected()", row, row);
                            if (li_selected <= 0)
                            {
                                continue;
                            }
                            string billType = this.dw_report.IsItemNull(row, "bill_type") ? string.Empty : this.dw_report.GetItemString(row, "bill_type", DataBuffer.Primary, false);
                            if (billType == string.Empty)
                            {
                                continue;
                            }
                            // Maps each bill type to its cancel procedure. 批发出库单 and 批发退货单 share
                            // one cancel procedure here, though ue_verify books them with separate
                            // ones.
                            switch (billType)
                            {
                                case "商品验收单":
                                case "通讯类验收单":
                                case "商品验收入库通知单":
                                    s_proc = "up_accept_deltreasurer";
                                    break;

                                case "商品退货单":
                                    s_proc = "up_reced_deltreasurer";
                                    break;

                                case "批发出库单":
                                case "批发退货单":
                                    s_proc = "up_batchsale_trecancel";
                                    break;

                                case "客户批发销售单":
                                    s_proc = "up_clientsell_trecancel";
                                    break;

                                case "销售成本调整单":
                                case "成本调整单":
                                    s_proc = "up_costadjust_deltreasurer";
                                    break;

                                case "赠品入库单":
                                    s_proc = "up_presend_acc_deltreasurer";
                                    break;

                                default:
                                    // An unsupported type gets an error box for each such row and
                                    // is skipped; the row stays selected because the deselect
                                    // below is bypassed.
                                    MsgBox.ShowError("暂时未开通此单据的取消记帐功能!", new object[0]);
                                    continue;
                            }
                            u_infobox.setinfo("正在记帐：" + id);
                            // The procedure arguments are corp id, bill id and the truncated
                            // operator name, each escaped with uf_sqlvalue; s_proc is inserted as
                            // is because it always comes from the switch.
                            string ssql = string.Format("execute {0} '{1}','{2}','{3}' ", new object[] { s_proc, uf_sqlvalue(corpid), uf_sqlvalue(id), uf_sqlvalue(op_name) });
                            // The first failing procedure stops the whole loop. Rows before it
                            // keep their cleared treasurer and rows after it are left as they
                            // were.
                            if (!this.zg.ExecuteProc(ssql))
                            {
                                s_error_text = "记帐失败:" + this.zg.ErrorMessage;
                                s_ret = false;
                                break;
                            }
                            // Clearing treasurer locally shows the row as unbooked without a
                            // reload.
                            this.dw_report.SetItemString(row, "treasurer", "");
                        }
                    }
                    // Runs for every row not skipped by continue, including unbooked rows, so
                    // processed rows lose their selection.
                    this.dw_report.SelectRow(row, false);
                }
                if (!s_ret)
                {
                    MessageBox.Show(s_error_text, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            finally
            {
                u_infobox.setinfo("");
                this.dw_report.SetRedrawOn();
            }
            // Returns true even after a procedure failure; only the permission checks return
            // false.
            return true;
        }

        public override bool ue_refresh()
        {
            if (!base.ue_refresh())
            {
                return false;
            }
            // Makes the grid editable so ifchoosed can be ticked, and enables verify and cancel
            // again after each successful refresh.
            this.dw_report.Modify("datawindow.Readonly='no'");
            base.ue_setMenu("m_verify", "enabled", "true");
            base.ue_setMenu("m_cancel", "enabled", "true");
            return true;
        }

        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            // The base result is ignored; the report is set back to editable after every retrieve.
            base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
            this.dw_report.Modify("datawindow.Readonly='no'");
            return true;
        }

        public override bool ue_verify()
        {
            string s_proc = string.Empty;
            string op_name = this.op_name;
            if (op_name.Length > 10)
            {
                op_name = op_name.Substring(0, 10);
            }
            string corpid = SYS.corpid;
            string id = string.Empty;
            string s_error_text = string.Empty;
            bool s_ret = true;
            // Unlike the check in ue_cancel, this one fills s_error_text, which is shown when it
            // is not empty.
            s_ret = this.uf_pur("V", ref s_error_text);
            if (!s_ret)
            {
                if (s_error_text != string.Empty)
                {
                    MessageBox.Show(s_error_text, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }
            try
            {
                this.dw_report.SetRedrawOff();
                // Books rows that are ticked in ifchoosed (null counts as 0), are still unbooked,
                // and carry an id and a bill type.
                for (int row = 1; row <= this.dw_report.RowCount; row++)
                {
                    if ((!this.dw_report.IsItemNull(row, "ifchoosed") ? ((int) this.dw_report.GetItemDouble(row, "ifchoosed", DataBuffer.Primary)) : 0) == 0)
                    {
                        continue;
                    }
                    string treasurer = this.dw_report.IsItemNull(row, "treasurer") ? string.Empty : this.dw_report.GetItemString(row, "treasurer", DataBuffer.Primary, false);
                    if (treasurer != string.Empty)
                    {
                        continue;
                    }
                    id = this.dw_report.IsItemNull(row, "id") ? string.Empty : this.dw_report.GetItemString(row, "id", DataBuffer.Primary, false);
                    if (id == string.Empty)
                    {
                        continue;
                    }
                    string billType = this.dw_report.IsItemNull(row, "bill_type") ? string.Empty : this.dw_report.GetItemString(row, "bill_type", DataBuffer.Primary, false);
                    if (billType == string.Empty)
                    {
                        continue;
                    }
                    // Bill types without a booking procedure are skipped without any message.
                    switch (billType)
                    {
                        case "商品验收单":
                        case "通讯类验收单":
                        case "商品验收入库通知单":
                            s_proc = "up_accept_treasurer";
                            break;

                        case "商品退货单":
                            s_proc = "up_reced_treasurer";
                            break;

                        case "批发出库单":
                            s_proc = "up_batchsale_treasurer";
                            break;

                        case "批发退货单":
                            s_proc = "up_batchreced_treasurer";
                            break;

                        case "客户批发销售单":
                            s_proc = "up_clientsell_treasurer";
                            break;

                        case "销售成本调整单":
                        case "成本调整单":
                            s_proc = "up_costadjust_treasurer";
                            break;

                        case "赠品入库单":
                            s_proc = "up_presend_acc_treasurer";
                            break;

                        default:
                            continue;
                    }
                    u_infobox.setinfo("正在记帐：" + id);
                    string ssql = string.Format("execute {0} '{1}','{2}','{3}' ", new object[] { s_proc, uf_sqlvalue(corpid), uf_sqlvalue(id), uf_sqlvalue(op_name) });
                    // Stops at the first failure; bills booked before it stay booked and their
                    // rows already show the change.
                    if (!this.zg.ExecuteProc(ssql))
                    {
                        s_error_text = "记帐失败:" + this.zg.ErrorMessage;
                        s_ret = false;
                        break;
                    }
                    // On success the row records the operator as treasurer and is unticked, so
                    // running verify again skips it.
                    this.dw_report.SetItemString(row, "treasurer", op_name);
                    this.dw_report.SetItemDouble(row, "ifchoosed", 0.0);
                }
                if (!s_ret)
                {
                    MessageBox.Show(s_error_text, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            finally
            {
                u_infobox.setinfo("");
                this.dw_report.SetRedrawOn();
            }
            // Returns true whether or not a booking failed; only the permission check returns
            // false.
            return true;
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_tag = string.Empty;
            // CheckedChanged also fires for the button that becomes unchecked; only the newly
            // checked button is handled.
            if (!(sender as RadioButton).Checked)
            {
                return;
            }
            // Tags from both radio groups arrive here: bill-type tags set ls_Filter1 and state
            // tags set ls_Filter2 and is_where. Several tags share a filter, e.g. 验收单 and 商品验收单
            // both show all three acceptance types. An unknown tag changes nothing but still
            // triggers a re-filter.
            ls_tag = (sender as RadioButton).Tag.ToString();
            switch (ls_tag)
            {
                case "所有票据":
                    this.ls_Filter1 = "";
                    break;

                case "验收单":
                case "商品验收单":
                case "商品验收入库通知单":
                    this.ls_Filter1 = " bill_type in ('商品验收单','通讯类验收单','商品验收入库通知单') ";
                    break;

                case "退货单":
                case "商品退货单":
                    this.ls_Filter1 = " bill_type in ('商品退货单') ";
                    break;

                case "调拨单":
                case "商品调拨单":
                case "商品配送单":
                case "商品退库单":
                case "商品移库单":
                    this.ls_Filter1 = " bill_type in ('商品调拨单','商品配送单','商品退库单','商品移库单') ";
                    break;

                case "成本调整单":
                    this.ls_Filter1 = " bill_type in ('成本调整单','销售成本调整单') ";
                    break;

                case "批发出库单":
                    this.ls_Filter1 = " bill_type in ('批发出库单') ";
                    break;

                case "批发退货单":
                    this.ls_Filter1 = " bill_type in ('批发退货单') ";
                    break;

                case "客户批发销售单":
                    this.ls_Filter1 = " bill_type in ('客户批发销售单') ";
                    break;

                case "全部":
                    this.ls_Filter2 = string.Empty;
                    this.is_where = string.Empty;
                    break;

                // The same state is written twice: ls_Filter2 in DataWindow expression syntax for
                // rows already loaded, and is_where in SQL for the next retrieve through
                // AddCondition.
                case "未记帐":
                    this.ls_Filter2 = " (isnull(treasurer) or treasurer='') ";
                    this.is_where = " and ifnull(billdata_fath.treasurer,'')='' ";
                    break;

                case "已记帐":
                    this.ls_Filter2 = " (not isnull(treasurer)) and treasurer<>'' ";
                    this.is_where = " and ifnull(billdata_fath.treasurer,'')<>'' ";
                    break;
            }
            // Applies the combined filter immediately.
            this.uf_Filter();
            this.dw_report.SetRedrawOn();
        }

        public override bool SetColumnVisible(IForestConnection zg1, string as_organ_code)
        {
            // This override reapplies the current radio-button filters; it changes no column
            // visibility.
            this.uf_Filter();
            return true;
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The bill-type group is placed first only so the button can be centred against its
            // height; it is then moved to sit 6 pixels right of the button.
            GroupBox billTypeBox = base.CreateHRedioBox("所有票据,商品验收单,商品退货单,成本调整单", "所有票据", 10, "");
            this.panel1.Controls.Add(billTypeBox);
            this.QuickBox.Visible = false;
            this.label1.Visible = false;
            billTypeBox.Location = new Point(6, (this.panel1.Height - billTypeBox.Height) / 2);
            billTypeBox.Text = "票据选择";
            Button button = this.CreateButton("全选");
            this.panel1.Controls.Add(button);
            // Uses the vertical centre of the group plus 4 pixels, e.g. group top 10, group height
            // 40 and button height 24 give y = 10 + 8 + 4 = 22.
            button.Location = new Point(6, (billTypeBox.Top + ((billTypeBox.Height - button.Height) / 2)) + 4);
            billTypeBox.Location = new Point(button.Right + 6, billTypeBox.Location.Y);
            // The state group sits 30 pixels right of the bill-type group, and the hint label sits
            // 30 pixels right of the state group.
            GroupBox stateBox = base.CreateHRedioBox("全部,未记帐,已记帐", "全部", 10, "");
            this.panel1.Controls.Add(stateBox);
            stateBox.Location = new Point(billTypeBox.Right + 30, billTypeBox.Location.Y);
            stateBox.Text = "条件过滤";
            this.label1.Visible = true;
            this.label1.Left = stateBox.Right + 30;
            this.label1.ForeColor = SystemColors.ButtonShadow;
            this.label1.Text = "提示:鼠标右击票据的序号,选中票据,点取消进行取消记帐!";
        }

        public override string AddCondition(xdic dic)
        {
            string ls_condition = string.Empty;
            string ls_where = string.Empty;
            string ls_jsdd = string.Empty;
            // A null dic returns an empty condition without consulting the base class.
            if (dic == null)
            {
                return ls_condition;
            }
            // SYS_JSDD status picks the organisation rule. For 0 at headquarters the result reads
            // "and (1<>1 or organ_code=X or contractid in contracts settled at 总部)"; the 1<>1 seed
            // lets each clause be appended with a leading "or".
            ls_jsdd = Program.GetSystemConfig("SYS_JSDD", "status", "");
            ls_condition = base.AddCondition(dic);
            switch (ls_jsdd)
            {
                case "0":
                    ls_where = ls_where + string.Format(" or billdata_fath.organ_code='{0}' ", SYS.organ_code);
                    if (this.CenterID == string.Empty)
                    {
                        ls_where = ls_where + string.Format(" or billdata_fath.contractid in (select id from contract where jsdd='总部') ", SYS.organ_code);
                    }
                    else
                    {
                        ls_where = ls_where + string.Format(" or (billdata_fath.organ_code='{0}' and billdata_fath.contractid in (select id from contract where jsdd='分支机构')) ", SYS.organ_code);
                    }
                    ls_where = "and (1<>1 " + ls_where + ") ";
                    break;

                // For 1 the exists test does not refer to the bill row, so it passes all rows when
                // the current organ has no centerid and no rows otherwise.
                case "1":
                    ls_where = string.Format(" and exists(select 1 from sys_organ where sys_organ.code='{0}' and ifnull(sys_organ.centerid,'')='') ", SYS.organ_code);
                    break;

                default:
                    // Otherwise, nature 9 matches bills whose import or export department belongs
                    // to the organ; any other nature matches organ_code directly.
                    if (SYS.nature == "9")
                    {
                        ls_where = string.Format(" and (billdata_fath.import in (select code from sys_depart where organ='{0}') or billdata_fath.export in (select code from sys_depart where organ='{0}') ) ", SYS.organ_code);
                    }
                    else
                    {
                        ls_where = string.Format(" and billdata_fath.organ_code='{0}' ", SYS.organ_code);
                    }
                    break;
            }
            if (ls_where != string.Empty)
            {
                ls_condition = ls_condition + ls_where;
            }
            // The booking-state fragment from the radio buttons is appended last.
            if (this.is_where != string.Empty)
            {
                ls_condition = ls_condition + this.is_where;
            }
            return ls_condition;
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_condition = string.Empty;
            // An empty item or value adds no condition. The raw value is kept for the provider
            // comma test, and only the escaped copy goes into SQL.
            if ((ls_item == string.Empty) || (ls_value == string.Empty))
            {
                return ls_condition;
            }
            string value = uf_sqlvalue(ls_value);
            switch (ls_item)
            {
                // For range starts the column name drops the trailing 1, e.g. tre_date1 with value
                // D gives "and billdata_fath.tre_date>='D'".
                case "recdate1":
                case "verdate1":
                case "ver_date1":
                case "tre_date1":
                    ls_condition = string.Format(" and {0}.{2}>='{1}'", this.DSTable, value, ls_item);
                    ls_condition = ls_condition.Replace(ls_item, ls_item.Replace("1", ""));
                    break;

                // Range ends compare against the value plus one day using <, so the whole end day
                // is included: recdate2 with D gives "and
                // billdata_fath.recdate<date_add('D',INTERVAL 1 DAY)".
                case "recdate2":
                case "verdate2":
                case "ver_date2":
                case "tre_date2":
                    ls_condition = string.Format(" and {0}.{2}<date_add('{1}',INTERVAL 1 DAY)", this.DSTable, value, ls_item);
                    ls_condition = ls_condition.Replace(ls_item, ls_item.Replace("2", ""));
                    break;

                // Departments are matched by organ code prefix; a bill exported from 卖场 also
                // matches when its organ column equals the value.
                case "organ":
                    ls_condition = string.Format(" and (billdata_fath.import in (select code from sys_depart where organ like '{0}%') \r\nor billdata_fath.export in (select code from sys_depart where organ like '{0}%') or (billdata_fath.export='卖场' and organ='{0}')) ", value);
                    break;

                case "depart":
                    ls_condition = string.Format(" and (billdata_fath.import like '{0}%' or billdata_fath.export like '{0}%') ", value);
                    break;

                case "provider":
                    // A list such as P01,P02 is wrapped as ',P01,P02,' and matched against
                    // '%,'+provider+',%', so only whole codes from the list match. A single value
                    // is used as a LIKE pattern with no added wildcard.
                    if (ls_value.StartsWith(",") || (ls_value.IndexOf(",") >= 0))
                    {
                        ls_condition = string.Format(" and  ',{0},' like concat('%,',billdata_fath.provider,',%') ", value);
                    }
                    else
                    {
                        ls_condition = string.Format(" and billdata_fath.provider like '{0}' ", value);
                    }
                    break;

                case "jyfs":
                    ls_condition = string.Format(" and billdata_fath.jyfs like '{0}%' ", value);
                    break;

                case "id":
                    ls_condition = string.Format(" and billdata_fath.id like '{0}%' ", value);
                    break;

                // remark is a contains match, while id and jyfs above are prefix matches.
                case "remark":
                    ls_condition = string.Format(" and billdata_fath.remark like '%{0}%' ", value);
                    break;

                // operator and verifier are exact matches on the column of the same name.
                case "operator":
                case "verifier":
                    ls_condition = string.Format(" and billdata_fath.{1}='{0}' ", value, ls_item);
                    break;

                default:
                    ls_condition = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_condition;
        }

        public override bool ue_CloseQuery()
        {
            if (this.ShowOnly)
            {
                return true;
            }
            return true;
        }

        public override string AddOtherCondition(xdic dic)
        {
            string ls_condition = string.Empty;
            // Only a window whose ClassName is w_batch_treasurer gets an extra condition; every
            // other class gets an empty string.
            if (this.ClassName == "w_batch_treasurer")
            {
                // Headquarters (empty CenterID) sees its own bills plus bills whose provider's
                // first four characters name a batch client with shop_code 总部. A branch sees only
                // its own bills whose provider client is not 总部.
                if ((this.CenterID == "") || (this.CenterID == string.Empty))
                {
                    ls_condition = string.Format(" and (organ_code='{0}' or left(billdata_fath.provider,4) in (select code from batch_client where ifnull(shop_code,'') = '总部'))", SYS.organ_code);
                }
                else
                {
                    ls_condition = string.Format("and (organ_code='{0}' and left(billdata_fath.provider,4) in (select code from batch_client where ifnull(shop_code,'') <> '总部'))", SYS.organ_code);
                }
                return ls_condition;
            }
            ls_condition = "";
            return ls_condition;
        }

        public override string GenerateSQlQuery(xdic dic, string ls_sql)
        {
            return base.GenerateSQlQuery(dic, ls_sql);
        }

        public override bool CheckDataWindowDeleteStatus(string dwname)
        {
            // Returns true for every DataWindow name.
            return true;
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // Removes the booking-date defaults so the query window starts without a booking-date
            // range.
            qs.Remove("tre_date1");
            qs.Remove("tre_date2");
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            string ls_treasurer = string.Empty;
            string ssql = string.Empty;
            Button button = null;
            if (sender is Button)
            {
                button = sender as Button;
                ls_text = (sender as Button).Text;
                // The button sets ifchoosed only on unbooked rows; booked rows are never ticked.
                // Its caption then flips, so the next click does the opposite.
                if ((ls_text == "全选") || (ls_text == "全否"))
                {
                    int row = 1;
                    while (row <= this.dw_report.RowCount)
                    {
                        ls_treasurer = this.dw_report.IsItemNull(row, "treasurer") ? string.Empty : this.dw_report.GetItemString(row, "treasurer", DataBuffer.Primary, false);
                        if (ls_treasurer == string.Empty)
                        {
                            if (button.Text == "全选")
                            {
                                this.dw_report.SetItemDouble(row, "ifchoosed", 1.0);
                            }
                            else
                            {
                                this.dw_report.SetItemDouble(row, "ifchoosed", 0.0);
                            }
                        }
                        row++;
                    }
                    button.Text = (button.Text == "全选") ? "全否" : "全选";
                }
                else
                {
                    base.RightMenuClicked(sender, e);
                }
            }
            // A Button sender falls through to here with ls_text set to its caption. That caption
            // never equals the sync menu text, so it reaches the base handler a second time.
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
                ls_text = menuItem.Text;
            }
            else if (sender is string)
            {
                ls_text = sender as string;
            }
            // The text comes from the context menu item titled in CreateMenuList or from a string
            // sender. Any other text goes to the base handler, which is how the strings sent by a
            // double-click are served.
            if (ls_text == "同步单据记帐状态")
            {
                // Nothing runs unless the user picks Yes; the default button is No.
                if (MessageBox.Show("是否同步单据记帐状态?", "提示", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    // Marks as booked by SYSTEM each billdata_fath and costadjust_fath header with
                    // an empty or null treasurer whose id appears as a voucher in account_prov. It
                    // also marks each billdata_fath header with an empty treasurer that appears in
                    // account_client.
                    ssql = "update billdata_fath inner join account_prov on account_prov.voucher=billdata_fath.id set billdata_fath.treasurer='SYSTEM' where billdata_fath.treasurer='';update billdata_fath inner join account_prov on account_prov.voucher=billdata_fath.id set billdata_fath.treasurer='SYSTEM' where billdata_fath.treasurer is null; update costadjust_fath inner join account_prov on account_prov.voucher=costadjust_fath.id set costadjust_fath.treasurer='SYSTEM' where costadjust_fath.treasurer=''; update costadjust_fath inner join account_prov on account_prov.voucher=costadjust_fath.id set costadjust_fath.treasurer='SYSTEM' where costadjust_fath.treasurer is null;update billdata_fath inner join account_client on account_client.voucher=billdata_fath.id set billdata_fath.treasurer='SYSTEM' where billdata_fath.treasurer='' ;";
                    this.zg.ExecuteSQLTransaction(ssql);
                    MsgBox.Show("单据记帐状态已同步！");
                }
            }
            else
            {
                base.RightMenuClicked(sender, e);
            }
        }

        public override void dw_report_DoubleClick(object sender, EventArgs e)
        {
            string ls_exec_type = string.Empty;
            ls_exec_type = GetWindowConfig("DBCExecType", "message", "");
            // Only double-clicks on the bill number columns in the detail band are handled here.
            if (((this.dw_report.CurrentBand == BandType.Detail) && ((((this.dw_report.CurrentObject == "acceptid") || (this.dw_report.CurrentObject == "billid")) || (this.dw_report.CurrentObject == "id")) || (this.dw_report.CurrentObject == "voucher"))))
            {
                // 显示票据 opens the bill. Any other setting, including the default 打印票据 and an empty
                // value, opens the print window.
                switch (ls_exec_type)
                {
                    case "显示票据":
                        RightMenuClicked("显示票据", e);
                        return;
                }
                RightMenuClicked("打印窗口显示", e);
            }
            else
            {
                base.dw_report_DoubleClick(sender, e);
            }
        }

        /// <summary>
        /// Joins the two filter fields with "and", e.g. "bill_type in ('商品退货单') and
        /// (isnull(treasurer) or treasurer='')". When both are empty, an empty filter string is
        /// applied.
        /// </summary>
        public virtual void uf_Filter()
        {
            string s_filter = string.Empty;
            if (this.ls_Filter1 != string.Empty)
            {
                s_filter = this.ls_Filter1;
            }
            if (this.ls_Filter2 != string.Empty)
            {
                if (s_filter != string.Empty)
                {
                    s_filter = s_filter + " and " + this.ls_Filter2;
                }
                else
                {
                    s_filter = this.ls_Filter2;
                }
            }
            this.dw_report.SetRedrawOff();
            this.dw_report.SetFilter(s_filter);
            this.dw_report.Filter();
            this.dw_report.SetRedrawOn();
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            // Clears only the bill-type part and keeps the booking-state filter.
            this.ls_Filter1 = string.Empty;
            this.uf_Filter();
        }
    }
}
