/*
 * Turns a stock-out bill window into a goods return bill (商品退货单) editor. The constructor registers
 * the window's config options, and ue_initializtion binds the header, detail, footer and tree
 * DataWindows, the bill tables and the verify and rollback procedures. The overrides hook into
 * detail edits, commodity lookups and verification. The 发送邮件 command saves the bill and offers the
 * verified bills of dw_1 in a choosing dialog. It then mails each run of consecutive chosen bills
 * of one supplier as Excel attachments and records every mailed bill in provider_send.
 * Verification checks the bill total against the supplier's unpaid balance before the base verify
 * runs, and NewRequestJson supplies the provider_ctrl flag that DataWindowCheckBeforeChanged
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
    public class w_bill_reced : w_bill_stockout
    {
        /// <summary>
        /// Registers the settings that this window's config screen shows and that the class reads
        /// back: ModiRecedPrice in dw_2_ItemChanged, ZG_PROVIDER in NewRequestJson and AllowTHC in
        /// ue_verify.
        /// </summary>
        public w_bill_reced()
        {
            // A detail row is identified by the pair of code and acceptid. The same key is set
            // again in ue_initializtion after the detail DataWindow object is assigned.
            this.dw_2.PrimaryKeyColumn = "code,acceptid";

            // Each g.xdic describes one setting: its code, title, control type, choices and
            // default. Choices are "label\tvalue" pairs separated by "/", so each checkbox stores
            // YES or NO under a readable label.
            List<g.xdic> l_config = new List<g.xdic>{
				new g.xdic{{"code", "RecedFs"},{"title", "退货库存方式"},{"type", "listbox"},{"value", "先进先出\t先进无出/高价先出\t高价先出/"},{"default", "先进先出"},{"tips", "退货单自动选择方式!" } },
				new g.xdic{{"code", "ModiRecedPrice"},{"title", "允许修改退货价"},{"type", "checkbox"},{"text", "允许修改退货价"},{"value", "允许修改退货价\tYES/允许修改退货价\tNO"},{"default", "YES"},{"tips", ""}},
				new g.xdic{{"code", "ZG_PROVIDER"},{"title", "不控制商品厂编"},{"type", "text"},{"value", ""}, {"tips", "不控制厂编的供应商,录入下面到此栏,多个供应商之间,以逗号分隔,如果所有厂商,均不控制则录入%!" },{"default", ""}},
				new g.xdic{{"code", "AllowTHC"},{"title", "允许超额退货"},{"type", "checkbox"},{"text", "允许超额退货"},{"value", "允许超额退货\tYES/允许超额退货\tNO"},{"default", "NO"},{"tips", ""}},
				new g.xdic{{"code", "REC_NOSTOCK"},{"title", "允许负库存退货"},{"type", "checkbox"},{"text", "允许负库存退货"},{"value", "允许负库存退货\tYES/允许负库存退货\tNO"},{"default", "NO"},{"tips", ""}},
				new g.xdic{{"code", "AllowRTX"},{"title", "退货提货提醒"},{"type", "checkbox"},{"text", "退货提货提醒"},{"value", "退货提货提醒\tYES/退货提货提醒\tNO"},{"default", "NO"},{"tips", ""}},
				new g.xdic{{"code", "MustInputManager"},{"title", "必须输入业务员"},{"type", "checkbox"},{"text", "必须输入业务员"},{"value", "必须输入业务员\tYES/必须输入业务员\tNO"},{"default", "NO"},{"tips", ""}},
				new g.xdic{{"code", "remark"},{"title", "备注"},{"type", "text"},{"value", ""},{"default", ""}}
			};
            (appconfig[ClassName] as g.xdic)["ApplicationConfig"] = l_config;
            (appconfig[ClassName] as g.xdic)["jyfs"] = "经销,代销";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // Adds the 库存修正, 重置票据 and 发送邮件 buttons to the lower panel. It is placed at a fixed position
            // after the base layout, and BringToFront keeps it above the base controls.
            Panel l_btnpan = this.CreateHButtonPanel("库存修正,重置票据,发送邮件", 3, 65);
            this.splitContainer1.Panel2.Controls.Add(l_btnpan);
            l_btnpan.BringToFront();
            l_btnpan.Height = 30;
            l_btnpan.Location = new Point(10, 42);
        }
        /// <summary>
        /// Escapes text for a single-quoted SQL literal by doubling backslashes and single quotes,
        /// so O'B\x becomes O''B\\x. Null yields an empty string, which makes null ids and names
        /// become '' in the built SQL.
        /// </summary>
        private static string uf_sqlstr(string as_value)
        {
            if (as_value == null) return string.Empty;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }
        /// <summary>
        /// The command name comes from the sender: a string is used as is, a menu item gives its
        /// Text, and a Button gives its Tag. Any other sender leaves the name empty, and the call
        /// then falls through to the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_menu = string.Empty;
            string ls_id = string.Empty;
            string ls_sql = string.Empty;
            long ll_row=0;
            bool lb_ret=false;
            string ls_depend = string.Empty;
            string ls_verifier = string.Empty;
            string ls_where = string.Empty;
            string ls_depend_idlist = string.Empty;
            string ls_send_idlist = string.Empty;
            string ls_email = string.Empty;
            string ls_depend_email = string.Empty;
            string ls_attach = string.Empty;
            DialogResult ld_result = DialogResult.Cancel;
            string ls_bill_filename = string.Empty;
            string ls_depend_state = string.Empty;
            int li_row = 1;
            int li_sent = 0;

            if (sender is string)
            {
                ls_menu = sender as string;
            }
            else if (sender is ToolStripMenuItem)
            {
                ls_menu = (sender as ToolStripMenuItem).Text;
            }
            else if (sender is Button)
            {
                Button lb_control = sender as Button;
                ls_menu = lb_control.Tag.ToString();
            }
            switch (ls_menu)
            {
                case "发送邮件":
                    // Nothing happens while no bill id is set on the window.
                    if (this.is_billid == string.Empty) return;

                    // The bill is saved first, so the summary query below reads the stored
                    // billdata rows. A failed save stops the whole send.
                    lb_ret = this.ue_save();
                    if (!lb_ret)
                    {
                        MessageBox.Show("单据保存失败！");
                        return;
                    }
                    // The first print style whose type is XLS (compared upper-cased) gives the
                    // Excel template path under bill_excel and the organ code. If no XLS style
                    // exists, the file name stays empty and is passed on as is.
                    foreach (str_bill_print str in this.xls_style)
                    {
                        if (str.bill_type.ToUpper() == "XLS")
                        {
                            ls_bill_filename =  Jalmevik.NoName.ApplicationPath + "\\bill_excel\\" + SYS.organ_code + "\\" + str.name + ".xls";

                            break;
                        }
                    }

                    // Yields one row per return bill with its summed amount, cost value and price
                    // value, plus the supplier email and the newest provider_send state (latest
                    // moditime). ifchoosed starts at 0 as the selection flag. The inner join to
                    // provider leaves out bills whose supplier code has no provider row.
                    ls_sql = "select\r\n\t0 as ifchoosed,\r\n\tbilldata_fath.corpid,\r\n\tbilldata_fath.organ_code,\r\n\tbilldata_fath.id,\r\n\tbilldata_fath.busdate,\r\n\tbilldata_fath.provider,\r\n\tbilldata_fath.import,\r\n\tsum(billdata_chi.amount) as amount,\r\n\tsum(billdata_chi.amount * billdata_chi.costprice) as sum_cost,\r\n\tsum(billdata_chi.amount * billdata_chi.price) as sum_price,\r\n\tprovider.email,\r\n\t(select state from provider_send where provider_send.corpid=billdata_fath.corpid and provider_send.bill_type=billdata_fath.bill_type and provider_send.id=billdata_fath.id order by moditime desc limit 1) as state,\r\n\tbilldata_fath.remark\r\nfrom billdata_fath,billdata_chi,provider\r\nwhere \r\n\tbilldata_fath.bill_type='商品退货单'\r\n\tand billdata_chi.id=billdata_fath.id\r\n\tand billdata_fath.provider=provider.code\r\ngroup by \r\n\tbilldata_fath.corpid,\r\n\tbilldata_fath.organ_code,\r\n\tbilldata_fath.id,\r\n\tbilldata_fath.busdate,\r\n\tbilldata_fath.provider,\r\n\tbilldata_fath.import,\r\n\tprovider.email,\r\n\tbilldata_fath.remark";

                    // Only dw_1 rows that have both an id and a verifier are offered for mailing.
                    // DataWindow rows are numbered from 1.
                    for (li_row = 1; li_row <= this.dw_1.RowCount; li_row++)
                    {
                        ls_depend = this.dw_1.IsItemNull(li_row, "id") ? string.Empty : this.dw_1.GetItemString(li_row, "id");
                        ls_verifier = this.dw_1.IsItemNull(li_row, "verifier") ? string.Empty : this.dw_1.GetItemString(li_row, "verifier");

                        if (ls_depend == string.Empty || ls_verifier == string.Empty) continue;

                        ls_depend_idlist += "'" + uf_sqlstr(ls_depend) + "',";
                    }
                    // When no verified bill is found, the method returns without any message.
                    if (ls_depend_idlist == string.Empty) return;
                    // Closing the trailing comma with an empty literal keeps the IN list valid.
                    // For example, ids A and B become 'A','B',''.
                    ls_depend_idlist += "''";

                    ls_where = " and billdata_fath.id in (" + ls_depend_idlist + ") ";
                    ls_sql = base_function.gf_add_where(ls_sql, ls_where);

                    List<g.xdic> l_bills = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    foreach (g.xdic rs in l_bills)
                    {
                        ls_depend_state = ForestJson.GetItem(rs, "state");
                        ls_depend_email = ForestJson.GetItem(rs, "email");
                        // Bills are preselected only when they have a well-formed email and their
                        // latest state is not 已发送. Bills already sent, or without an email, are
                        // still listed but start unticked.
                        if (ls_depend_email != string.Empty && base_function.IsEmailAddress(ls_depend_email) && ls_depend_state != "已发送")
                            rs["ifchoosed"] = 1;
                    }
                    // The bill list goes to the dialog through Tag, and the dialog's result is
                    // read back from Tag. Any result but OK, or a null list, ends the command.
                    w_bill_sendchoose lw_dialog = new w_bill_sendchoose();
                    lw_dialog.is_LibraryList = is_LibraryList;
                    lw_dialog.zg = zg;
                    lw_dialog.Tag = l_bills;
                    ld_result = lw_dialog.ShowDialog();
                    if (ld_result != DialogResult.OK) return;
                    // ifchoosed is not read after this point, so every row in the returned list
                    // that has an email, id and provider is mailed.
                    l_bills = lw_dialog.Tag as List<g.xdic>;
                    if (l_bills == null) return;

                    List<string> arr_id = new List<string>();
                    string ls_last_provider = string.Empty;
                    string ls_last_email = string.Empty;
                    string ls_provider=string.Empty;
                    int cnt=1;
                    int li_valid = l_bills.Count(b => ForestJson.GetItem(b, "email") != string.Empty && ForestJson.GetItem(b, "id") != string.Empty && ForestJson.GetItem(b, "provider") != string.Empty);
                    bool lastend=false;
                    // Groups consecutive bills of the same supplier into one mail. For A1 and A2
                    // of P1 followed by B1 of P2, li_valid is 3. A1 and A2 collect in arr_id, and
                    // B1's provider change flushes them to P1's email. B1 is the third valid bill,
                    // so lastend repeats the loop and B1 is flushed alone. If a supplier reappears
                    // later in the list, that supplier gets a second mail.
                    foreach (g.xdic rs in l_bills)
                    {
                        ls_provider = ForestJson.GetItem(rs, "provider");
                        ls_email = ForestJson.GetItem(rs, "email");
                        ls_id = ForestJson.GetItem(rs, "id");
                        if (ls_email == string.Empty || ls_id == string.Empty || ls_provider == string.Empty) continue;

                        // Runs once per bill, or twice on the last valid bill, so the group in
                        // progress gets flushed. The second pass re-adds the id to arr_id, but the
                        // loop ends right after.
                        while (true)
                        {
                            // Flushes the collected group when the supplier changes or on the
                            // final pass, and only if a previous supplier exists. The mail goes to
                            // the email of the group's last bill.
                            if ((ls_provider != ls_last_provider || lastend) && ls_last_provider != string.Empty && ls_provider != string.Empty)
                            {
                                ls_attach = string.Empty;
                                Mail mail = new Mail();
                                mail.Body = "本邮件由蓝桥软件统一自动发送，，不是" + ForestJson.GetItem(OrganInfo, "name") + "对外邮箱，请勿直接回复！<br>与" + ForestJson.GetItem(OrganInfo, "name") + "联系，请电话联系！";
                                mail.MailTo = ls_last_email;
                                mail.Subject = DateTime.Today.ToString("yyyy-MM-dd") + ForestJson.GetItem(OrganInfo, "name") + "商品退货单";
                                ls_send_idlist = string.Empty;
                                u_infobox.setinfo("正在向" + ls_last_provider + "发送邮件...");
                                foreach (string id in arr_id)
                                {
                                    // Bills that are no longer found in dw_1 are skipped and are
                                    // not attached.
                                    ll_row = this.dw_1.FindRow("id='" + id + "'", 1, this.dw_1.RowCount);
                                    if (ll_row <= 0) continue;

                                    try
                                    {
                                        // Fills the spc document from the template for this bill.
                                        // An exception or a false result stops the whole command.
                                        // Groups mailed before this point stay recorded as sent.
                                        lb_ret = FormatBillToExcel(this.spc, this.dw_1, this.dw_2, id, ls_bill_filename);
                                    }
                                    catch (Exception err)
                                    {
                                        MsgBox.ShowError(err.Message);
                                        u_infobox.setinfo("");
                                        return;
                                    } 
                                    if (!lb_ret)
                                    {
                                        u_infobox.setinfo("");
                                        MsgBox.ShowError("单据生成表格失败！");
                                        return;
                                    }
                                    
                                    // Each bill is saved as temp\<id>.xls. The attachment list
                                    // joins the paths with ";" in group order.
                                    string ls_filename = Jalmevik.NoName.ApplicationPath + "\\temp\\" + id + ".xls";
                                    this.spc.Document.SaveDocument(ls_filename);
                                    ls_attach += ls_filename + ";";

                                    ls_send_idlist += "'" + uf_sqlstr(id) + "',";
                                }
                                // A mail is sent only when at least one bill of the group was
                                // exported.
                                if (ls_send_idlist != string.Empty)
                                {
                                    mail.sAttach = ls_attach;
                                    lb_ret = mail.Send();
                                    if (lb_ret)
                                    {
                                        ls_send_idlist += "''";
                                        ls_sql = string.Format("insert into provider_send(corpid,organ,provider,bill_type,id,senddate,recdate,FACETYPE,operator,workstation,state,remark,kd)\r\nselect corpid,organ_code,provider,bill_type,id,now(),now(),'SYSTEM','{1}','{2}','已发送','',uuid() from billdata_fath where id in ({0});", ls_send_idlist, uf_sqlstr(op_name), uf_sqlstr(WorkStation));
                                        zg.ExecuteSQLTransaction(ls_sql);
                                        // Counts mails sent, not bills.
                                        li_sent++;
                                    }
                                    else
                                    {
                                        u_infobox.setinfo("");
                                        // A failed send shows the mail error and skips every
                                        // remaining group.
                                        MsgBox.ShowError( mail.ErrMsg);
                                        return;
                                    }
                                }
                                // The group is emptied after every flush attempt, whether or not
                                // anything was attached.
                                arr_id.Clear();
                            }

                            arr_id.Add(ls_id);
                            ls_last_provider = ls_provider;
                            ls_last_email = ls_email;
                            // cnt counts only bills with an email, id and provider, so the final
                            // group is flushed on the last such bill.
                            if (cnt == li_valid && !lastend)
                            {
                                lastend = true;
                                continue;
                            }
                            break;
                        }
                        cnt++;
                    }
                    u_infobox.setinfo("");
                    // Chosen bills of a supplier without an email are not sent.
                    MsgBox.Show(li_sent > 0 ? "单据已发送成功!" : "未发送任何单据!");
                    return;
            }
            // Every other command, including 库存修正 and 重置票据, is handled by the base window.
            base.RightMenuClicked(sender, e);
        }

        public override void ue_initializtion()
        {
            // The bill code and type are set before the base initialization runs. The bill code is
            // then used to read the title's config message.
            this.is_bill_code = "bill_012";
            this.is_bill_type = "商品退货单";

            base.ue_initializtion();

            // The title is made from the organ code without its first two characters, plus the
            // first two characters of the bill config message. This throws if the organ code is
            // shorter than 2.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);

            this.dw_2.is_LastColumn = "remark";
            this.dw_2.is_FirstColumn = "code";
            // A detail row matches is_FindStr when its code is null or empty.
            this.dw_2.is_FindStr = "(isnull(code) or code='')";

            // Names of the stored procedures used to verify the bill and to roll a verified bill
            // back.
            this.is_verify_proc = "up_reced_verify";
            this.is_cancel_proc = "up_reced_rollback";

            this.DSTable = "billdata_fath";
            this.FathTable = "billdata_fath";
            this.DetailTable = "billdata_chi";
            this.is_query_window = "dw_basic_bill_query";

            this.dw_1.DataWindowObject = "dw_bill_reced_fath";
            // Three specific corpid values load an alternative detail object; every other corpid
            // uses dw_bill_reced_chi.
            if(SYS.corpid == "502179" || SYS.corpid=="500935" || SYS.corpid=="502173")
                this.dw_2.DataWindowObject = "dw_bill_reced_chi_costume";
            else
            this.dw_2.DataWindowObject = "dw_bill_reced_chi";
            this.dw_3.DataWindowObject = "dw_bill_reced_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_reced_fath_tree";
            // The composite key is applied again now that the detail DataWindow object has been
            // assigned.
            this.dw_2.PrimaryKeyColumn = "code,acceptid";
        }

        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            switch (e.ColumnName)
            {
                // A client_price edit is rejected when ModiRecedPrice is NO, unless the user type
                // is 超级用户. Otherwise the user is asked, with No as the default button, and only
                // Yes calls ue_refresh. The edit itself is not rejected on No. The base handler
                // never runs for this column.
                case "client_price":
                    if (this.GetWindowConfig("ModiRecedPrice", "message", "") == "NO" && UserType != "超级用户")
                    {
                        e.Action = ItemChangedAction.Reject;
                        MsgBox.ShowError("不允许修改退货价!");
                        return;
                    }
                    if (MessageBox.Show("修改退货价可能会造成帐务不平,请谨慎修改!\r\n是否确定继续?", "询问",
                       MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) this.ue_refresh();
                    return;
            }
            base.dw_2_ItemChanged(sender, e);
        }

        public override bool DataWindowCheckBeforeChanged(n_dwobject dwo, int ai_row, string as_column, string as_data, ref string as_errmsg)
        {
            bool ib_ret = false;
            string ls_provider = string.Empty;
            string ls_contractid = string.Empty;
            string ls_visible = string.Empty;
            string ls_sql = string.Empty;
            g.xdic l_rs = NewRequestJson("");

            // The base checks run first, and a base rejection stops here. The checks below apply
            // only to edits in dw_2.
            ib_ret = base.DataWindowCheckBeforeChanged(dwo, ai_row, as_column, as_data, ref as_errmsg);
            if (!ib_ret) return false;

            switch (dwo.Name)
            {
                case "dw_2":
                    if (this.dw_1.DataWindowColumnExists("provider"))
                    {
                        // While the provider column is visible, detail entry needs a provider in
                        // the current header row.
                        ls_provider = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider");
                        ls_visible = this.dw_1.Describe("provider.visible");
                        if (ls_provider == string.Empty && ls_visible == "1")
                        {
                            MsgBox.ShowError("请先输入供应商!");
                            return false;
                        }
                    }
                    if (this.dw_1.DataWindowColumnExists("contractid"))
                    {
                        // While the contractid column is visible, detail entry needs a contract in
                        // the current header row.
                        ls_contractid = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "contractid") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "contractid");
                        ls_visible = this.dw_1.Describe("contractid.visible");
                        if (ls_contractid == string.Empty && ls_visible == "1")
                        {
                            MsgBox.ShowError("请先输入合同!");
                            return false;
                        }
                    }
                    // One fixed provider code is exempt from the supplier-commodity check.
                    // ls_visible holds the contractid visibility when that column exists, and the
                    // provider visibility otherwise.
                    if (this.dw_1.DataWindowColumnExists("provider") && ls_provider != "02811390")
                    {
                        if (ls_visible == "1")
                        {
                            // The check is skipped when NewRequestJson marks the provider as
                            // uncontrolled (provider_ctrl NO).
                            if (l_rs != null && l_rs.GetString("provider_ctrl") == "NO") break;
                            ls_sql = string.Format("select count(*) from provider_price where id='{0}' and provider='{1}' and code='{2}'", uf_sqlstr(ls_contractid), uf_sqlstr(ls_provider), uf_sqlstr(as_data));
                            string ll_row = this.zg.GetSQLResult(ls_sql);
                            // The count comes back as text. A leading "0" means provider_price has
                            // no row for this contract, provider and entered code, so the value is
                            // refused.
                            if (ll_row.StartsWith("0"))
                            {
                                MsgBox.ShowError("该商品不属于当前供应商");
                                return false;
                            }
                        }
                    }
                    break;
            }

            return true;
        }
        /// <summary>
        /// Builds the lookup request and sets provider_ctrl to NO when the header provider is
        /// exempt. The exempt list joins the system and window ZG_PROVIDER texts with a comma. For
        /// example, "" and "%" give ",%", which ends with ",%" and exempts every provider.
        /// Otherwise the provider code must occur in the joined text. depart_ctrl is always YES.
        /// </summary>
        public override g.xdic NewRequestJson(string as_type = "", g.xdic js = null)
        {
            string ls_conpro = string.Empty;
            string ls_depend = string.Empty;
            string ls_field = "provider";
            ls_conpro = Program.GetSystemConfig("ZG_PROVIDER", "message", "");
            ls_conpro = ls_conpro + "," + GetWindowConfig("ZG_PROVIDER", "message", "");

            // The js argument is replaced by a fresh base request, so caller-supplied content is
            // not kept.
            js = base.NewRequestJson(as_type, null);
            js["provider_ctrl"] = "YES";
            js["depart_ctrl"] = "YES";
            if (dw_1.DataWindowColumnExists("provider"))
            {
                string isRecedOtherProvider = Program.GetSystemConfig("RecedOtherProvider", "status", "");
                ls_depend = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, ls_field) ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, ls_field);
                if (ls_depend != string.Empty && (ls_conpro.IndexOf(ls_depend) >= 0 || ls_conpro == "%" || ls_conpro.EndsWith(",%")))
                {
                    js["provider_ctrl"] = "NO";
                }
            }

            return js;
        }

        public override bool ue_verify()
        {
            string ls_sql = string.Empty;
            string ls_can = string.Empty;
            IForestConnection l_db = null;
            string ls_jsdd = string.Empty;
            string ls_zbserver = string.Empty;
            string ls_provider = string.Empty;
            string ls_contractid = string.Empty;
            string ls_corpid = string.Empty;
            decimal ld_unpaid = 0;
            decimal ld_amount = 0;
            string ls_pserver;
            string ls_pport;
            string ls_sql1 = string.Empty;


            // The balance check runs unless AuthTH status is "0". A bill without both a provider
            // and a contract skips straight to the base verify.
            ls_can = Program.GetSystemConfig("AuthTH", "status", "");
            if (ls_can != "0")
            {
                ls_jsdd = Program.GetSystemConfig("SYS_JSDD", "status", "");
                ls_zbserver = Program.GetSystemConfig("ZBSERVER", "message", "");
                ls_provider = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider");
                ls_contractid = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "contractid") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "contractid");

                if (ls_contractid == string.Empty || ls_provider == string.Empty) return base.ue_verify();

                if (l_db == null)
                {
                    // Uses the local connection, filtered to the own organ code, when no CenterID
                    // is set or sys_jsdd status is not "1". Otherwise it connects over HTTP to the
                    // head-office server for all organs ("%").
                    if (this.CenterID == string.Empty || Program.GetSystemConfig("sys_jsdd", "status", "") != "1")
                    {
                        l_db = this.zg;
                        ls_sql1 = SYS.organ_code;
                    }
                    else
                    {
                        // The server comes from the CenterID options, with port 7295 by default.
                        // When no server is set there, the ZBSERVER config message is used as
                        // given, without a port.
                        ls_pserver = Program.Options.GetString(CenterID, "Server");
                        ls_pport = Program.Options.GetString(CenterID, "Port", "7295");
                        if (ls_pserver == string.Empty)
                        {
                            ls_pserver = Program.GetSystemConfig("ZBSERVER", "message", "");
                        }
                        else
                        {
                            ls_pserver += ":" + ls_pport;
                        }
                        l_db = new HttpConnection();
                        // A server string shorter than 10 characters counts as missing. If
                        // uf_pur("FT") is false, the bill is refused. Otherwise the user may
                        // choose to continue, and the connect below is still attempted.
                        if (ls_pserver.Length<10)
                        {
                            if (!uf_pur("FT"))
                            {
                                MsgBox.Show("未能正确获取总部服务器信息,无法校验可退货金额!");
                                return false;
                            }
                            if (MessageBox.Show("未能正确获取总部服务器信息,无法校验可退货金额!\r\n是否继续退货?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return false;
                        }
                        l_db.Database = "db" + SYS.corpid;
                        l_db.Connect(ls_pserver);
                        ls_sql1 = "%";
                    }
                    

                    // On a failed connection the same choice is offered, and continuing verifies
                    // the bill without the balance check.
                    if (!l_db.IsConnected)
                    {
                        if (!uf_pur("FT"))
                        {
                            MsgBox.Show("总部服务器连接失败,无法校验可退货金额!");
                            return false;
                        }
                        if (MessageBox.Show("总部服务器连接失败,无法校验可退货金额!\r\n是否继续退货?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return false;
                        return base.ue_verify();
                    }
                }
                // The database is switched to "db" plus the server's own CORPID config. That name
                // prefixes every table in the balance query.
                ls_sql = "select message from unpointx.system_config where code='CORPID'";
                ls_corpid = l_db.GetString(ls_sql);
                l_db.Database = "db" + ls_corpid;
                // The unpaid balance adds three parts. The first is account_prov occur_sum times
                // state. The second is verified, unvouchered receipt bills at costprice minus
                // return bills at client_price, excluding this bill. The third is unvouchered cost
                // adjustments, amount times (cost_new minus costprice). For example, 1000 plus a
                // 200 receipt minus a 300 return gives 900.
                ls_sql = string.Format("select \r\n\taccount_prov.contractid,\r\n\tsum(occur_sum * state) as unpay \r\nfrom {0}.account_prov account_prov \r\nwhere \r\n\taccount_prov.provider='{1}' \r\n\tand account_prov.contractid='{2}'\r\n\tand account_prov.organ like '{4}'\r\ngroup by account_prov.contractid\r\nunion all\r\nselect \r\n\tbilldata_fath.contractid,\r\n\tsum(billdata_chi.amount * (case when billdata_fath.bill_type='商品退货单' then billdata_chi.client_price else billdata_chi.costprice end) \r\n\t\t* (case when billdata_fath.bill_type='商品退货单' then -1 else 1 end)) as unpay \r\nfrom {0}.billdata_fath billdata_fath,{0}.billdata_chi billdata_chi \r\nwhere billdata_fath.provider='{1}' and billdata_fath.contractid='{2}'\r\n\tand billdata_fath.bill_type in ('商品退货单','商品验收单','通讯类验收单')\r\n\tand billdata_fath.id<>'{3}'\r\n\tand billdata_fath.organ_code like '{4}'\r\n\tand billdata_fath.verifier is not null\r\n\tand billdata_fath.verifier<>''\r\n\tand billdata_chi.id=billdata_fath.id\r\n\tand not exists(select 1 from {0}.account_prov account_prov where account_prov.voucher=billdata_fath.id)\r\ngroup by billdata_fath.contractid\r\nunion all\r\nselect \r\n\tbilldata_fath.contractid,\r\n\tsum(billdata_chi.amount * (billdata_chi.cost_new - billdata_chi.costprice)) as unpay \r\nfrom {0}.costadjust_fath billdata_fath,{0}.costadjust_chi billdata_chi \r\nwhere billdata_fath.provider='{1}' and billdata_fath.contractid='{2}'\r\n\tand billdata_fath.bill_type in ('成本调整单','销售成本调整单')\r\n\tand billdata_fath.verifier is not null\r\n\tand billdata_fath.verifier<>''\r\n\tand billdata_fath.organ_code like '{4}'\r\n\tand billdata_chi.id=billdata_fath.id\r\n\tand not exists(select 1 from {0}.account_prov account_prov where account_prov.voucher=billdata_fath.id)\r\n", l_db.Database, uf_sqlstr(ls_provider), uf_sqlstr(ls_contractid), uf_sqlstr(this.is_billid), uf_sqlstr(ls_sql1));//(凭证不为null表示已付)
                List<g.xdic> l_rows = l_db.GetSQLJSon(ls_sql) as List<g.xdic>;
                if (l_rows != null && l_rows.Count > 0) ld_unpaid = l_rows.Sum((row) => row.GetDecimal("unpay"));
                // The bill total is read from compute_2 of dw_2's first row. A zero total skips
                // the comparison. With the 900 example, a 950 total exceeds the balance.
                ld_amount = this.dw_2.GetItemDecimal(1, "compute_2");
                if (ld_amount != 0 && ld_amount > ld_unpaid)
                {
                    // An over-balance return is allowed only when AllowTHC is YES and uf_pur("FT")
                    // is true, and the user must then confirm it. Otherwise the bill is refused
                    // with the balance shown.
                    if (GetWindowConfig("", "AllowTHC", "message", "") == "YES" && uf_pur("FT"))
                    {
                        if (MessageBox.Show("注意:\r\n供应商可付款余额为:" + ld_unpaid.ToString("0.00") + "!\r\n是否确认超额退货?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return false;
                    }
                    else
                    {
                        MsgBox.ShowError("供应商可付款余额为:" + ld_unpaid.ToString("0.00") + ",不允许超额退货!");
                        return false;
                    }
                }
            }
            return base.ue_verify();
        }

        public override bool SetDataWindowCommodityExInfo(n_dwobject dwo, int li_row, g.xdic dic)
        {
            bool lb_ret = false;

            // After the base fills the commodity details for the row, client_price is set to null
            // when that column exists. A base failure returns false before that happens.
            lb_ret = base.SetDataWindowCommodityExInfo(dwo, li_row, dic);
            if (!lb_ret) return false;

            if (dwo.DataWindowColumnExists("client_price")) dwo.SetItemNull(li_row, "client_price");

            return true;
        }

        public override string GetWindowOptionEx(string as_type)
        {
            string ls_options = string.Empty;
            ls_options = base.GetWindowOptionEx(as_type);
            // Adds a client_price option with value 'null' to the base option string.
            ls_options += ",'client_price':'null'";
            return ls_options;
        }
        public override bool VerifyCommodityInfo(g.xdic rs, g.xdic cfg = null, string as_change = null)
        {
            bool ib_ret = false;
            string ls_provider = string.Empty;
            ib_ret = base.VerifyCommodityInfo(rs, cfg, as_change);
            if (!ib_ret) return false;
            // Only for one corpid: when the commodity has a provider and its main_provider differs
            // from the header provider, the user must confirm. Answering No rejects the commodity.
            if (SYS.corpid == "502264")
            {
                ls_provider = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "provider") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "provider");

                if (rs.GetString("provider") != string.Empty && rs.GetString("main_provider") != ls_provider)
                {
                    if (MessageBox.Show("当前供应商非商品主供应商,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return false;
                }
            }
            return ib_ret;
        }
    }
}
