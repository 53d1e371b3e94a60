/*
 * Manages joint-operation cost reconciliation bills, each with a header and detail rows. Adding a
 * bill first shows a query dialog. It then finds sales days that have no bill yet and runs a
 * stored procedure for each one, retrying up to three times. Finally it requeries the window to
 * show the ids the procedure returned. A button on the right pane is relabelled on refresh to
 * verify or roll back every matching loaded bill, and under one label it resyncs unverified bills'
 * rates from their contracts. Cancelling a bill in state 13 is checked against the head office
 * server when head office settlement is enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Sybase.DataWindow;
using System.Data;
using System.Threading;
using System.Xml.Linq;
using g;
using System.Linq;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 联营成本对帐单
    /// </summary>
    class w_bill_shopsell : w_bill_adjust
    {
        /// <summary>
        /// Holds the button panel created in SetFormLayout. While it is null, ue_refresh leaves the
        /// button labels alone.
        /// </summary>
        public Panel PanelTemp = null;
        public w_bill_shopsell()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            PanelTemp = CreateHButtonPanel("同步扣率",5);
            this.splitContainer1.Panel2.Controls.Add(PanelTemp);
            PanelTemp.BringToFront();
            PanelTemp.Location = new System.Drawing.Point(20, 10);

        }
        /// <summary>
        /// 设置相应的对象
        /// </summary>
        public override void ue_initializtion()
        {
            this.is_bill_code = "bill_025";
            this.is_bill_type = "联营成本对帐单";
            // Substring(2) throws if the organ code is shorter than 2 characters; a shorter or
            // unset message gives a shorter prefix.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message"), 2);
            this.is_verify_proc = "up_shopsell_verify";
            this.is_cancel_proc = "up_shopsell_rollback";
            this.DSTable = "shopsell_fath";
            this.FathTable = "shopsell_fath";
            this.DetailTable = "shopsell_chi";
            this.is_query_window = "dw_basic_bill_query";

            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_shopsell_fath";
            dw_2.DataWindowObject = "dw_bill_shopsell_chi";
            dw_3.DataWindowObject = "dw_bill_shopsell_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_shopsell_fath_tree";

            dw_1.ShareData(this.dw_tree);
            dw_1.ShareData(this.dw_3);

            this.dw_1.InsertRow(0);
        }

        /// <summary>
        /// Generation flow: show the query dialog, clamp the chosen dates, log the criteria, call
        /// the generation procedure for each ungenerated sales day, then query the window for the
        /// ids that were produced.
        /// </summary>
        public override bool ue_addtive()
        {
            string ls_object = "dw_bill_shopsell_data_genarate";
            string ls_organ = string.Empty;
            string ls_depart = string.Empty;
            string ls_provider = string.Empty;
            DateTime ldt_startdate = new DateTime(2000, 1, 1);
            DateTime ldt_enddate = new DateTime(2000, 1, 1);
            DateTime ldt_tempdate = new DateTime(2000, 1, 1);
            string is_sql = string.Empty;
            string ls_provider_id = "," ;
            string ls_key = string.Empty;
            string ls_Filter = string.Empty;
            int li_1 = 0;
            string ls_provider_in = string.Empty;
            xdic fs_cmdText = null;
            string fs_data = string.Empty;

            ls_key = this.WindowName + ";" + ls_object;


            // The dialog criteria are cached per window and DataWindow object. The first use
            // defaults to the eight days ending yesterday.
            fs_cmdText = QueryInfo[ls_key] as xdic;
            if (fs_cmdText == null)
            {
                fs_cmdText = new xdic();
                InitQuery(fs_cmdText);
                fs_cmdText["startdate"] = DateTime.Today.AddDays(-8);
                fs_cmdText["enddate"] = DateTime.Today.AddDays(-1);
            }

            //联营的条件
            ls_Filter = string.Format(";depart:branch_id='{0}';provider:jyfs='联营'", (SYS.organ_code));
            fs_cmdText["cmbText"] = "生成";
            fs_cmdText["DataWindowFilter"] = ls_Filter + ";provider:jyfs='联营'";
            fs_cmdText = ue_open_query(ls_object, ls_Filter, fs_cmdText);
            // A null result from the dialog drops the cached criteria and aborts the add.
            if (fs_cmdText == null)
            {
                this.QueryInfo.Remove(ls_key);
                return false;
            }
            this.QueryInfo[ls_key] = fs_cmdText;

            ls_organ = fs_cmdText.GetString("organ");
            ls_depart = fs_cmdText.GetString("depart");
            ls_provider = fs_cmdText.GetString("provider");
            ldt_startdate = fs_cmdText["startdate"] == null ? DateTime.Today : fs_cmdText.GetDateTime("startdate");
            ldt_enddate = fs_cmdText["enddate"] == null ? DateTime.Today : fs_cmdText.GetDateTime("enddate");
            // An end date later than tomorrow is pulled back to today. A start date more than a
            // year before both today and the end date is reset to 30 days ago.
            if (ldt_enddate > DateTime.Today.AddDays(1))
                ldt_enddate = DateTime.Today;
            if (ldt_startdate < DateTime.Today.AddYears(-1) && ldt_startdate < ldt_enddate.AddYears(-1))
                ldt_startdate = DateTime.Today.AddDays(-30);

            if (fs_cmdText != null)
            {
                string[] keys = (from it in fs_cmdText.Keys select it).ToArray<string>();
                // Null and empty-string criteria are removed so that the logged JSON holds only
                // the values that were set.
                foreach (string key in keys)
                {
                    if (fs_cmdText[key] == null)
                        fs_cmdText.Remove(key);
                    if (fs_cmdText[key] is string && (fs_cmdText[key] as string) == string.Empty)
                        fs_cmdText.Remove(key);
                }
                string fs_info = string.Format("生成联联成本对帐单({0}):{1},data:{2}", this.WindowName, this.FormTitle, xjson.to_string(fs_cmdText));
                // The log entry is written on a background thread so that the add does not wait
                // for it.
                CreateBackgroundThread(new ParameterizedThreadStart(RecordOperationLog), fs_info, true);
            }

            ldt_tempdate = ldt_startdate;

            try
            {
                // Groups sales and sales-return rows of joint-operation and leasing modes by day,
                // organ, department, provider and contract, keeping only combinations with no cost
                // reconciliation bill yet. Organ, department and provider are matched as prefixes.
                is_sql = string.Format("select date_format(busdate,'%Y-%m-%d') as busdate,organ,depart,provider,contractid from account \r\n\t\t\t\t\twhere busdate>='{0}' and busdate<='{1}' \r\n\t\t\t\t\t\tand organ like '{2}%' \r\n\t\t\t\t\t\tand depart like '{3}%' \r\n\t\t\t\t\t\tand provider like '{4}%' \r\n\t\t\t\t\t\tand resume in ('销售','销售退货') and jyfs in ('联营','租赁')\r\n\t\t\t\t\t\tand (organ in (select organ from sys_depart where organ_code=(select message from system_config where code='MS')) or exists(select 1 from system_config where code='SHOPSELL_JSDD' and status=1))\r\n\t\t\t\t\t\tand not exists(select 1 from shopsell_fath where shopsell_fath.busdate=account.busdate and shopsell_fath.provider=account.provider and shopsell_fath.organ=account.organ and shopsell_fath.depart=account.depart and shopsell_fath.contractid=account.contractid and bill_type='联营成本对帐单')\r\n\t\t\t\t\t\tgroup by date_format(busdate,'%Y-%m-%d'),organ,depart,provider,contractid\r\n\t\t\t\t\t\torder by organ,depart,provider,busdate", ldt_startdate.ToString("yyyy-MM-dd"), ldt_enddate.ToString("yyyy-MM-dd"), EscapeSql(ls_organ), EscapeSql(ls_depart), EscapeSql(ls_provider), SYS.organ_code);

                List<xdic> lt_all_close_date = zg.GetSQLJSon(is_sql) as List<xdic>;

                foreach (xdic dic in lt_all_close_date)
                {
                    u_infobox.setinfo(string.Format("生成{0}:{1}......", dic.GetString("provider"), dic.GetString("busdate")));
                    li_1 = 0;
                    // The procedure runs at most three times per day. After each run the bill
                    // count for that day, provider and organ is checked, and if it is still zero
                    // after the third run the whole add stops with an error.
                    while (li_1 <= 3)
                    {
                        // The department passed here is the one chosen in the dialog, not the
                        // row's own department.
                        is_sql = string.Format("execute up_shopsell_data_genarate '{0}','{1}','{2}','{3}','{4}','{5}','{6}'",
                                SYS.corpid, EscapeSql(dic.GetString("organ")), EscapeSql(ls_depart), EscapeSql(dic.GetString("provider")),
                            EscapeSql(op_name), EscapeSql(dic.GetString("busdate")), EscapeSql(dic.GetString("busdate")));
                        // Each run's trimmed result is appended to a comma-separated id list. An
                        // empty result adds only a comma, and that entry is dropped later.
                        ls_provider_id = ls_provider_id + zg.GetProcResult(is_sql).Trim() + ",";
                        li_1++;
                        is_sql = string.Format("select count(*) from shopsell_fath where busdate='{0}' and provider='{1}' and organ='{2}' and bill_type='联营成本对帐单'", EscapeSql(dic.GetString("busdate")), EscapeSql(dic.GetString("provider")), EscapeSql(dic.GetString("organ")));

                        fs_data = zg.GetString(is_sql);

                        if (fs_data != string.Empty && fs_data != "0")
                        {
                            break;
                        }
                        else if (li_1 >= 3)
                        {
                            MsgBox.ShowError("供应商{0} {1}联营成本对帐单生成失败!", dic.GetString("provider"), dic.GetString("busdate"));
                            return false;
                        }
                    }
                }

                // Runs once after every grouped day has been processed and before the new bills
                // are queried.
                is_sql = "call up_set_billinfo (null);";
                zg.ExecuteSQL(is_sql);
            }
            catch (Exception ex)
            {
                MessageBox.Show("生成失败：" + ex.Message);
                return false;
            }
            finally
            {
                u_infobox.setinfo("");
            }

            // Splits the id list and drops empty entries. For example, ",12,,15," gives 12 and 15,
            // which become '12','15' in the IN clause.
            IEnumerable<string> l_ids = (from row in ls_provider_id.Split(new char[]{','}) where row!= string.Empty select row);
            if (l_ids.Count() <= 0)
            {
                MsgBox.Show("暂无对帐单生成!");
                return false;
            }
            ls_provider_in = "'" + string.Join("','", l_ids.Select(it => EscapeSql(it))) + "'"; 
            is_sql = string.Format(" and shopsell_fath.id in ({0}) ", ls_provider_in);
            this.ue_query(is_sql);

            return true;
        }

        /// <summary>
        /// Hands gf_add_where an empty clause in place of any operator condition.
        /// </summary>
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_and = string.Empty;

            as_sql = base_function.gf_add_where(as_sql, ls_and);
            return as_sql;
        }

        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_s = string.Empty;
            string ls_item_s = string.Empty;
            // Turns full-width spaces into ordinary ones and trims before the empty check, so
            // input made only of spaces adds no condition.
            ls_value = ls_value.Replace("　", " ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_s;
            switch (ls_item.ToLower())
            {
                case "organ":
                case "depart":
                    // Organ and department are matched as prefixes on the header table. For
                    // example, "01" becomes like '01%'.
                    ls_s = string.Format(" and shopsell_fath." + ls_item + " like '{0}%' ", EscapeSql(ls_value));
                    break;
                default:
                    ls_s = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_s;
        }

        /// <summary>
        /// Saves first and does nothing if the save fails. A sender that is not a Button leaves
        /// bill_key empty and falls through to the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {

            string bill_key = string.Empty;
            string fs_single = string.Empty;
            int li_1 = 1;
            int li_find = 0;
            string ls_sql = string.Empty;
            string ls_userid = string.Empty;
            string ls_level = string.Empty;
            string ls_verifier = string.Empty;
            string ls_forest_pack = string.Empty;
            string ls_checker = string.Empty;
            string ls_row = string.Empty;
            string ls_in = string.Empty;
            string ls_proc = string.Empty;
            if (sender is Button)
            {
                Button btn = sender as Button;
                bill_key = btn.Text;
            }
            if (!this.ue_save())
                return;

            switch (bill_key)
            {
                case "同步扣率":
                    {
                        li_1 = 1;
                        ls_sql = string.Empty;
                        while (li_1 <= this.dw_1.RowCount)
                        {
                            fs_single = this.dw_1.IsItemNull(li_1, "id") ? string.Empty : this.dw_1.GetItemString(li_1, "id");
                            ls_verifier = this.dw_1.IsItemNull(li_1, "verifier") ? string.Empty : this.dw_1.GetItemString(li_1, "verifier");
                            // Only bills that have an id and no verifier are resynced. The
                            // trailing '' closes the list after the last comma.
                            if (fs_single != string.Empty
                                && ls_verifier == string.Empty)
                                ls_sql += "'" + EscapeSql(fs_single) + "',";
                            li_1++;
                        }
                        if (ls_sql != string.Empty)
                        {
                            ls_sql += "''";
                            // Resets each detail row's contract rate from its contract price, sets
                            // rate to 100 minus that rate and recomputes cost. With a contract
                            // rate of 20 and a source amount of 1000, sum_cost becomes 800.00 and
                            // rate becomes 80.
                            ls_in = string.Format(@"update shopsell_chi inner join shopsell_fath on shopsell_fath.id=shopsell_chi.id and ifnull(shopsell_fath.verifier,'')=''
							inner join provider_price on provider_price.id=shopsell_fath.contractid
							set shopsell_chi.contractrate=provider_price.rate,
								shopsell_chi.sum_cost=round(shopsell_chi.sum_source * (100 - provider_price.rate) * 0.01,2),
								shopsell_chi.rate= 100 - provider_price.rate
							where shopsell_chi.id in ({0});", ls_sql);
                            if (!zg.ExecuteSQLTransaction(ls_in))
                            {
                                MsgBox.ShowError("同步失败:" + zg.ErrorMessage);
                            }
                            else
                            {
                                MsgBox.Show("联营扣率已经同步成功!");
                                ls_sql = string.Empty;
                                // After a successful sync, every loaded bill with an id is
                                // requeried, whether verified or not, so that the grid shows the
                                // new figures.
                                li_1 = 1;
                                while (li_1 <= this.dw_1.RowCount)
                                {
                                    fs_single = this.dw_1.IsItemNull(li_1, "id") ? string.Empty : this.dw_1.GetItemString(li_1, "id");
                                    if (fs_single != string.Empty)
                                        ls_sql += "'" + EscapeSql(fs_single) + "',";
                                    li_1++;
                                }
                                if (ls_sql != string.Empty)
                                {
                                    ls_sql += "''";
                                    ue_query(" shopsell_fath.id in (" + ls_sql + ") ");
                                }
                            }

                        }

                        return;
                    }
                case "全部审核"://审核功能
                    {
                        ls_proc = "up_shopsell_verify";
                        // Verify picks rows with no verifier and stamps the operator. Rollback
                        // picks verified rows and clears the verifier.
                        ls_sql = " (isnull(verifier) or verifier='')";
                        ls_verifier = op_name;
                        break;
                    }
                case "全部取消": //取消功能
                    {
                        ls_proc = "up_shopsell_rollback";
                        ls_sql = " (not isnull(verifier)) and verifier<>'' ";
                        ls_verifier = string.Empty;
                        break;
                    }
                case "aaaaaaaaadfa":
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    return;
            }
            if (MessageBox.Show("是否" + bill_key + "票据?",
                                    "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)
                                    != DialogResult.Yes)
                return;

            try
            {
                // li_1 is still 1 on this path, so each header row is tested on its own against
                // the filter. A failed procedure call stops the loop, and rows already processed
                // keep their new state.
                while (li_1 <= this.dw_1.RowCount)
                {
                    li_find = this.dw_1.FindRow(ls_sql, li_1, li_1);
                    if (li_find > 0)
                    {
                        fs_single = this.dw_1.IsItemNull(li_1, "id") ? string.Empty : this.dw_1.GetItemString(li_1, "id");
                        if (fs_single != string.Empty)
                        {
                            ls_in = string.Format("execute {0} '{1}','{2}','{3}'", ls_proc, SYS.corpid, EscapeSql(fs_single), EscapeSql(op_name));
                            u_infobox.setinfo("正在审核" + ls_row + fs_single + "...");
                            if (!zg.ExecuteProc(ls_in))
                                return;
                            // Updates the verifier locally and marks the row unmodified so that
                            // the next save does not write the row back.
                            this.dw_1.SetItemString(li_1, "verifier", ls_verifier);
                            this.dw_1.SetRowStatus(li_1, DataBuffer.Primary, RowStatus.NotModified);
                        }
                    }
                    li_1++;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                u_infobox.setinfo("");
            }
        }

        public override bool ue_refresh()
        {
            bool lb_j = false;
            lb_j = base.ue_refresh();
            if (PanelTemp == null)
                return lb_j;

            // Only the first Button in the panel is relabelled. It reads "全部取消" when the loaded
            // bill is verified and has an id, and "全部审核" otherwise.
            foreach (Control ctrl in PanelTemp.Controls)
            {
                if (ctrl is Button)
                {
                    if (this.ib_verify && is_billid != string.Empty)
                    {
                        ctrl.Text = "全部取消";
                    }
                    else
                    {
                        ctrl.Text = "全部审核";
                    }
                    break;
                }
            }
            return lb_j;

        }
        public override bool ue_CheckData(IForestConnection hc, string as_billid, int ai_state)
        {
            string is_sql = string.Empty;
            string ls_string = string.Empty;
            string ls_port = string.Empty;
            string sql1 = string.Empty;
            if (hc == null)
                hc = new HttpConnection();

            // In state 13, a bill is checked against the head office server only when a centre id
            // is set and head office settlement is enabled.
            if (ai_state == 13 && CenterID != string.Empty && Program.GetSystemConfig("SYS_JSDD", "status") == "1")//有启用总部结算
            {
                if (!hc.IsConnected)
                {
                    // Builds the server address from the centre's options, with port 7295 by
                    // default. When no server is configured, the ZBSERVER message is used as it
                    // is, without a port.
                    ls_string = Program.Options.GetString(CenterID, "Server");
                    ls_port = Program.Options.GetString(CenterID, "Port", "7295");
                    if (ls_string == string.Empty)
                    {
                        ls_string = Program.GetSystemConfig("ZBSERVER", "message");
                    }
                    else
                    {
                        ls_string = ls_string + ":" + ls_port;
                    }
                    hc.Database = ("db" + SYS.corpid);
                    if (!hc.Connect(ls_string))
                        throw new WarningException("总部服务器暂时无法连接,暂时不能取消!");
                }
                // Any head office ledger row for this voucher with a nonzero paid amount or resu
                // value blocks the cancel.
                is_sql = string.Format("select 1 from account_prov where account_prov.voucher='{0}' and (sum_paid<>0 or resu<>0)", EscapeSql(as_billid));
                sql1 = hc.GetString(is_sql);
                if (sql1 != string.Empty)
                {
                    MsgBox.ShowError("票据已经结算,不允许取消!");
                    return false;
                }
            }
            return base.ue_CheckData(hc, as_billid, ai_state);
        }

        /// <summary>
        /// 重新生成查询的SQL
        /// </summary>
        /// <returns></returns>
        public override string GenerateSQlQuery(xdic dic, string ls_sql)
        {
            string ls_date = string.Empty;
            string ls_user = string.Empty;
            string ls_field = string.Empty;
            string ls_and = string.Empty;

            ls_sql = base.GenerateSQlQuery(dic, ls_sql);

            // When SYS.nature is "9", the query is limited to bills of the user's own organ.
            if (SYS.nature == "9")
            {
                ls_and = string.Format(" and shopsell_fath.organ='{0}' ", SYS.organ);
                ls_sql = base_function.gf_add_where(ls_sql, ls_and);
            }

            return ls_sql;
        }

        /// <summary>
        /// Doubles backslashes and single quotes for use inside quoted SQL literals. For example,
        /// O'Neil becomes O''Neil. Null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string as_value)
        {
            if (as_value == null)
                return as_value;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}
