/*
 * Runs the supplier ordering bill on the Excel-bill base, reading headers from billdata_fath and
 * lines from billdata_chi, limited to two bill types. Initialization and layout wire up the
 * DataWindows, a button panel and the caption of the sales-days column. Line rows are enriched
 * with recent sales per item for the header's import value. The send action saves the bill, lists
 * verified header rows with their supplier email and latest send state, and lets the user pick. It
 * then renders each bill to an Excel file, mails each supplier group its files and records the
 * sends in provider_send. AddCondition builds the status and delivery filters.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

using g;




using Sybase.DataWindow;

#endregion

namespace Jalmevik.Forest.Tiger
{
    class w_bill_provider_order : w_basic_billexcel
    {
        public w_bill_provider_order()
        {

            is_bill_code = "bill_017";
            is_bill_type = "厂商订货申请单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message"), 2);
            is_verify_proc = "up_order_verify";
            is_cancel_proc = "up_order_rollback";
            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "code";
            dw_2.is_FindStr = "(isnull(code) or code='')";


            // Settings cover automatic order suggestions and a comma-separated list of suppliers,
            // or %, exempt from item code checks. They also set the default number of days before
            // an order lapses (7) and hold a remark.
            var ls_var = new List<g.xdic>() {
				new g.xdic{{"code","GenarateOrder"},{"title","自动生成订货建议"},{"type","checkbox"},{"text","自动生成订货建议"},{"value","自动生成订货建议\tYES/自动生成订货建议\tNO"},{"default","NO"},{"tips","每天凌晨5点根据日均销售,生成补货建议!"}, },
				new g.xdic{{"code", "ZG_PROVIDER"}, { "title", "不控制商品厂编" }, { "type", "text"}, { "value", "" }, {"tips","不控制厂编的供应商,录入下面到此栏,多个供应商之间,以逗号分隔,如果所有厂商,均不控制则录入%!"},},
				new g.xdic{{"code", "losedays"}, {"title", "订单失效天数"}, {"type", "number"}, {"value", ""}, { "default", "7" }, {"tips","设置默认失效日期是多少天后!"}, },
				new g.xdic{{"code","remark"},{"title","备注"},{"type","text"},{"value",""}, {"default",""},},
			};

            (appconfig[this.ClassName] as g.xdic)["ApplicationConfig"] = ls_var;

            (appconfig[this.ClassName] as g.xdic)["jyfs"] = "经销,代销";
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // Adds a panel with the load-Excel and send-order buttons over the second pane.
            // RightMenuClicked reads a button's Tag as the action name.
            var Panel4 = CreateHButtonPanel("加载Excel,发送订单", 3);
            this.splitContainer1.Panel2.Controls.Add(Panel4);
            Panel4.BringToFront();
            Panel4.Location = new Point(10, 28);
            Panel4.Height = Panel4.Height - 7;
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // The sales column caption shows the day count from w_bill_order's billshowdays
            // setting, and is left unchanged when that setting is not a number.
            var ls_var = GetWindowConfig("w_bill_order", "billshowdays", "message", "");
            if (base_function.IsNumber(ls_var))
            {
                dw_2.SetRedrawOff();
                dw_2.Modify("sell_amou_t.text='" + ls_var + "天销量'");
                dw_2.SetRedrawOn();
            }
        }
        public override void ue_initializtion()
        {
            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_bill_order_query";
            // Queries cover both this bill type and 商品订货单, the same pair the send query uses.
            is_sql_where = "billdata_fath.bill_type in ('" + is_bill_type + "','商品订货单')";

            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_order_fath";
            dw_2.DataWindowObject = "dw_bill_order_chi";
            dw_3.DataWindowObject = "dw_bill_order_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_order_fath_tree";
            // Pairs with the ifsend case in dw_1_DoubleClick.
            dw_1.DoubleClickedDropcolumn = "ifsend";

        }





        public override void RightMenuClicked(object sender, EventArgs e)
        {
            var ls_item = string.Empty;
            var ls_var = string.Empty;
            var ls_sql = string.Empty;
            var ls_ls = string.Empty;
            var ls_wheres = string.Empty;
            var ls_wheres_send_all = string.Empty;
            var ls_id = string.Empty;
            var ls_curoganname = string.Empty;
            var ls_saveoganname = string.Empty;
            var ls_saveproviderEmail = string.Empty;
            var ll_row = 0;
            var lref_provider = "";
            var BeChanged = false;
            var ls_fileName = string.Empty;
            var lo_ls = DialogResult.Cancel;
            var ls_ids = new List<string>();
            var ls_remark = "";
            var li_sent = 0;

            // Nothing runs without a loaded bill. The action name comes from a string sender or a
            // Button's Tag, and any other action falls through to the base handler.
            if (is_billid == string.Empty) return;
            if (sender is string)
            {
                ls_item = sender as string;
            }
            else if (sender is Button)
            {
                var as_control = sender as Button;
                ls_item = as_control.Tag.ToString();
            }


            switch (ls_item)
            {
                case "发送订单":
                    if (!this.ue_save())
                    {
                        MessageBox.Show("单据保存失败！");
                        return;
                    }
                    // A failed save stops the send. The template is the first style whose
                    // bill_type is XLS, taken from this organ's bill_excel folder; with no such
                    // style the file name stays empty.
                    foreach (var styleInfo in xls_style)
                    {
                        if (styleInfo.bill_type.ToUpper() == "XLS")
                        {
                            ls_fileName = Jalmevik.NoName.ApplicationPath + "\\bill_excel\\" + SYS.organ_code + "\\" + styleInfo.name + ".xls";
                            break;
                        }
                    }


                    // Returns one row per bill with its totals and supplier email. The state
                    // column is the latest provider_send state for that bill, ordered by moditime.
                    ls_sql = "select\r\n\t0 as ifchoosed,\r\n\tbilldata_fath.corpid,\r\n\tbilldata_fath.organ_code,\r\n\tbilldata_fath.id,\r\n\tbilldata_fath.busdate,\r\n\tbilldata_fath.provider,\r\n\tbilldata_fath.import,\r\n\tsum(billdata_chi.amount) as amount,\r\n\tsum(billdata_chi.amount * billdata_chi.costprice) as sum_cost,\r\n\tsum(billdata_chi.amount * billdata_chi.price) as sum_price,\r\n\tprovider.email,\r\n\t(select state from provider_send where provider_send.corpid=billdata_fath.corpid and provider_send.bill_type=billdata_fath.bill_type and provider_send.id=billdata_fath.id order by moditime desc limit 1) as state,\r\n\tbilldata_fath.remark\r\nfrom billdata_fath,billdata_chi,provider\r\nwhere \r\n\tbilldata_fath.bill_type in ('" + is_bill_type + "','商品订货单')\r\n\tand billdata_chi.id=billdata_fath.id\r\n\tand billdata_fath.provider=provider.code\r\ngroup by \r\n\tbilldata_fath.corpid,\r\n\tbilldata_fath.organ_code,\r\n\tbilldata_fath.id,\r\n\tbilldata_fath.busdate,\r\n\tbilldata_fath.provider,\r\n\tbilldata_fath.import,\r\n\tprovider.email,\r\n\tbilldata_fath.remark";

                    // Only header rows with both an id and a verifier are offered. Each id is
                    // quoted and escaped, and the trailing "''" closes the list, so two ids give
                    // "'A','B',''". With none, the method returns after the save without a
                    // message.
                    for (var i = 1; i <= dw_1.RowCount; i++)
                    {
                        ls_id = dw_1.IsItemNull(i, "id") ? string.Empty : dw_1.GetItemString(i, "id");
                        ls_ls = dw_1.IsItemNull(i, "verifier") ? string.Empty : dw_1.GetItemString(i, "verifier");
                        if (ls_id == string.Empty || ls_ls == string.Empty) continue;
                        ls_wheres = ls_wheres + "'" + gf_sql_escape(ls_id) + "',";
                    }

                    if (ls_wheres == string.Empty) return;
                    ls_wheres += "''";


                    ls_wheres_send_all = " and billdata_fath.id in (" + ls_wheres + ") ";
                    ls_sql = base_function.gf_add_where(ls_sql, ls_wheres_send_all);

                    var lds_bill_list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    // A bill is preselected when its supplier has a valid email and its last state
                    // is not 已发送, so bills already mailed start unticked.
                    foreach (var ld_dic in lds_bill_list)
                    {
                        ls_remark = ForestJson.GetItem(ld_dic, "state");
                        lref_provider = ForestJson.GetItem(ld_dic, "email");
                        if (lref_provider != string.Empty && base_function.IsEmailAddress(lref_provider) && ls_remark != "已发送")
                            ld_dic["ifchoosed"] = 1;

                    }


                    var lw_bill_send = new w_bill_sendchoose();
                    lw_bill_send.is_LibraryList = is_LibraryList;
                    lw_bill_send.zg = zg;
                    lw_bill_send.Tag = lds_bill_list;
                    lo_ls = lw_bill_send.ShowDialog();
                    if (lo_ls != DialogResult.OK) return;
                    // The list returned through Tag is what gets sent; the loop below does not
                    // read ifchoosed.
                    lds_bill_list = lw_bill_send.Tag as List<g.xdic>;
                    if (lds_bill_list == null) return;

                    // bili is the 1-based position of the current entry, used to spot the last
                    // one.
                    var bili = 1;
                    // Entries without email, id or provider are left out first, so the last entry
                    // left is the one that triggers the final flush.
                    lds_bill_list = lds_bill_list.Where(d => ForestJson.GetItem(d, "email") != string.Empty && ForestJson.GetItem(d, "id") != string.Empty && ForestJson.GetItem(d, "provider") != string.Empty).ToList();
                    // Consecutive entries with the same provider are batched: a change of provider
                    // mails the batch collected so far and starts a new one. For A1 and A2 of
                    // supplier P followed by B1 of Q, reaching B1 mails A1 and A2 to P. On the
                    // last entry the loop makes a second pass with ifRBB set, which mails B1 to Q.
                    // A provider that reappears after another gets a separate mail.
                    foreach (var ld_dic in lds_bill_list)
                    {
                        ls_curoganname = ForestJson.GetItem(ld_dic, "provider");
                        lref_provider = ForestJson.GetItem(ld_dic, "email");
                        ls_id = ForestJson.GetItem(ld_dic, "id");

                        var ifRBB = false;
                        while (true)
                        {
                            // A flush needs a previous provider, so the first entry only starts a
                            // batch. ifRBB forces the final flush even when the provider did not
                            // change.
                            if ((ls_curoganname != ls_saveoganname || ifRBB) && ls_saveoganname != string.Empty && ls_curoganname != string.Empty)
                            {
                                ls_var = string.Empty;

                                var lref_mail = new Mail();
                                lref_mail.Body = "本邮件由蓝桥科技统一自动发送，，不是" + ForestJson.GetItem(this.OrganInfo, "name") + "对外邮箱，请勿直接回复！<br>与" + ForestJson.GetItem(this.OrganInfo, "name") + "联系，请电话联系！";
                                lref_mail.MailTo = ls_saveproviderEmail;
                                lref_mail.Subject = DateTime.Today.ToString("yyyy-MM-dd") +ForestJson.GetItem(this.OrganInfo, "name")+ "商品订货单";
                                // ls_item is reused to collect the quoted ids of the bills in this
                                // mail, and ls_var collects the attachment paths.
                                ls_item = string.Empty;


                                u_infobox.setinfo("正在向" + ls_saveoganname + "发送邮件...");

                                // Each bill is rendered into the shared spreadsheet control and
                                // saved to its own file under temp, named after the bill id. The
                                // attachment list is semicolon-separated.
                                foreach (var ls_saveoganid in ls_ids)
                                {
                                    ll_row = dw_1.FindRow("id='" + ls_saveoganid + "'", 1, dw_1.RowCount);
                                    if (ll_row <= 0) continue;
                                    try
                                    {
                                        // The bill row is focused first, so that the detail rows
                                        // FormatBillToExcel reads are that bill's own.
                                        dw_1.ScrollToRow(ll_row);
                                        BeChanged = FormatBillToExcel(spc, dw_1, dw_2, ls_saveoganid, ls_fileName);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A rendering error stops the whole send; batches already
                                        // mailed stay recorded.
                                        ex.Message.ShowError();
                                        u_infobox.setinfo("");
                                        return;
                                    }
                                    var ls_sendpath = Jalmevik.NoName.ApplicationPath + "\\temp\\" + ls_saveoganid + ".xls";
                                    spc.Document.SaveDocument(ls_sendpath);
                                    ls_var = ls_var + ls_sendpath + ";";
                                    ls_item = ls_item + "'" + gf_sql_escape(ls_saveoganid) + "',";
                                }


                                if (ls_item != string.Empty)
                                {
                                    lref_mail.sAttach = ls_var;
                                    // Only a successful send inserts provider_send rows, one per
                                    // bill in the batch with state 已发送, which the preselection
                                    // above checks. A failed send shows the mail error and stops,
                                    // leaving earlier batches recorded.
                                    if (lref_mail.Send())
                                    {
                                        ls_item += "''";
                                        ls_sql = string.Format("insert into provider_send(corpid,organ,provider,bill_type,id,senddate,recdate,FACETYPE,operator,workstation,state,remark,kd)\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tselect corpid,organ_code,provider,bill_type,id,now(),now(),'SYSTEM','{1}','{2}','已发送','',uuid() from billdata_fath where id in ({0});", ls_item, gf_sql_escape(op_name), gf_sql_escape(WorkStation));
                                        zg.ExecuteSQLTransaction(ls_sql);
                                        li_sent++;
                                    }
                                    else
                                    {
                                        u_infobox.setinfo("");
                                        lref_mail.ErrMsg.ShowError();
                                        return;
                                    }
                                }

                                // A new batch starts after each flush. On the final pass the last
                                // id is added to it again but never mailed, because the loop then
                                // breaks.
                                ls_ids = new List<string>();

                            }

                            ls_ids.Add(ls_id);
                            ls_saveoganname = ls_curoganname;
                            ls_saveproviderEmail = lref_provider;

                            // The loop breaks on every pass except the first pass over the last
                            // entry, which sets ifRBB and goes round once more to flush.
                            if (!(bili == lds_bill_list.Count && !ifRBB))
                                break;

                            ifRBB = true;

                        }
                        bili++;
                    }

                    u_infobox.setinfo("");
                    // Chosen bills of a supplier without an email are not sent.
                    MsgBox.Show(li_sent > 0 ? "订单已发送成功!" : "未发送任何订单!");

                    return;
            }
            base.RightMenuClicked(sender, e);

        }

        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            var ls_id = string.Empty;
            var lds_child = default(DataWindowChild);
            var ls_condition = string.Empty;

            if (dw_1.il_CurrentRow <= 0) return;
            ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty) return;
            if (ib_verify) return;

            // For the import column on an organ that belongs to a center, the dropdown keeps only
            // rows that meet two tests. organ must equal this organ, or organ_code must equal it
            // with organ_nature 9. grade must be 是 and nature one of M1, M2, M4, S2 or S4.
            // Verified bills get no filter, and other columns go to the base handler.
            switch (e.ColumnName)
            {
                case "import":
                    lds_child = dw_1.GetChild(e.ColumnName);
                    if (CenterID != string.Empty)
                    {
                        ls_condition = string.Format("(organ='{0}' or (organ_code='{0}' and organ_nature=9)) and grade='是' and nature in ('M1','M2','M4','S2','S4')", SYS.organ_code);
                    }
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    return;
            }
            if (ls_condition != string.Empty)
            {
                lds_child.SetFilter(ls_condition);
                lds_child.Filter();
            }

        }

        public override void dw_1_DoubleClick(object sender, EventArgs e)
        {
            string ls_action = string.Empty;

            switch (dw_1.CurrentObject)
            {
                case "ifsend":
                    if (is_billid == string.Empty) return;
                    // Lists bills whose sourceid is this bill and shows them in the w_bill_accept
                    // detail view.
                    ls_action = string.Format("select * from billdata_fath where sourceid='{0}'", gf_sql_escape(is_billid));
                    var lds_billinfo = zg.GetSQLJSon(ls_action) as List<g.xdic>;
                    this.ShowDetailInfo("w_bill_accept", lds_billinfo);
                    break;
                default:
                    base.dw_1_DoubleClick(sender, e);
                    break;
            }


        }
        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            // The js argument is replaced by the base request. sell_amou is appended to the
            // requested items and the sales-day count is sent alongside.
            js = base.NewRequestJson(as_type);
            js["Items"] = ForestJson.GetItem(js, "Items") + ",sell_amou";
            js["BillShowDays"] = GetWindowConfig("w_bill_order", "billshowdays", "message", "");
            return js;
        }
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            double ld_sell = 0;

            base.dw_tree_RowFocusChanged(sender, e);

            // The caption follows the focused header's sell_day, rounded to whole days, and keeps
            // its previous text when that value is zero or missing.
            ld_sell = dw_1.IsItemNull(e.RowNumber, "sell_day") ? 0 : dw_1.GetItemDouble(e.RowNumber, "sell_day");
            if (ld_sell > 0)
            {
                dw_2.SetRedrawOff();
                dw_2.Modify("sell_amou_t.text='" + ld_sell.ToString("0") + "天销量'");
                dw_2.SetRedrawOn();
            }
        }
        public override DateTime GetDefaultBusdate()
        {
            var ls_var = string.Empty;
            int li_var = 0;

            // The default business date is today plus losedays, or 7 days when the setting is
            // empty. With 10, an order made today gets a date ten days out, which AddCondition
            // compares with today to tell normal from overdue orders.
            li_var = 7;
            ls_var = GetWindowConfig("losedays", "message", "");
            li_var = (ls_var == string.Empty || ls_var.Length < 1) ? 7 : int.Parse(ls_var);
            return DateTime.Today.AddDays(li_var);
        }


        public override bool SetDataWindowCommodityExInfo(object obj = null)
        {
            var ls_code = string.Empty;
            var ls_sql = string.Empty;
            int li_row = 0;
            var ls_codes = string.Empty;
            var ls_depart = string.Empty;
            var ls_data = string.Empty;
            List<xdic> lds_data = null;
            var ls_ls = string.Empty;
            int li_LastSaleDays = 7;
            // Sales figures need the header's import value, matched against account.depart;
            // without it the lines are left unchanged.
            ls_depart = dw_1.IsItemNull(dw_1.il_CurrentRow, "import") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "import");
            if (ls_depart == string.Empty) return true;

            ls_ls = GetWindowConfig("w_bill_order", "billshowdays", "message", "");
            if (base_function.IsNumber(ls_ls)) li_LastSaleDays = int.Parse(ls_ls);

            // Item codes come from the passed list when there is one, otherwise from every coded
            // line in dw_2; both paths quote and escape them. An empty line set gives "''", under
            // five characters, so no query runs.
            if (obj is List<g.xdic>)
            {
                lds_data = obj as List<g.xdic>;
                ls_codes = string.Join("','", lds_data.Select(d => gf_sql_escape(d.str("code"))));
                ls_codes = "'" + ls_codes + "'";
            }
            else
            {
                for (li_row = 1; li_row <= dw_2.RowCount; li_row++)
                {
                    ls_code = dw_2.IsItemNull(li_row, "code") ? string.Empty : dw_2.GetItemString(li_row, "code");
                    if (ls_code == string.Empty) continue;
                    ls_codes = ls_codes + "'" + gf_sql_escape(ls_code) + "',";
                }
                ls_codes += "''";
            }

            if (ls_codes.Length < 5) return true;

            // Sums sale and sale-return amounts per code in account since today minus (days + 1),
            // so the default 7 days reaches back eight days. UpdateFromJson then writes sell_amou
            // into the lines matched by code.
            ls_sql = string.Format("select code,sum(amount) as sell_amou from account \r\n\t\t\t\twhere busdate>=date_add(date_format(now(),'%Y-%m-%d'),interval -{2} day) \r\n\t\t\t\t\tand  account.depart='{1}'\r\n\t\t\t\t\tand account.code in ({0})\r\n\t\t\t\t\tand account.resume in ('销售','销售退货')\r\n\t\t\t\tgroup by account.code;", ls_codes, gf_sql_escape(ls_depart), li_LastSaleDays + 1);
            lds_data = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
            dw_2.UpdateFromJson(lds_data, "code");

            return true;
        }


        public override string AddCondition(string ls_item, string ls_value)
        {

            // Only status and ifsend are handled here; their values map to SQL fragments appended
            // to the query. 全部 gives blanks, so no condition is added, and an unknown value yields
            // an empty string.
            switch (ls_item)
            {
                case "status":
                case "ifsend":
                    break;
                default:
                    return base.AddCondition(ls_item, ls_value);
            }

            var ls_sql = string.Empty;
            switch (ls_value)
            {
                case "全部":
                    ls_sql = "     ";
                    break;
                case "正常":
                    ls_sql = " and billdata_fath.busdate>=date_format(now(),'%Y-%m-%d') ";
                    break;
                case "已逾期":
                    // Overdue means the bill date has passed and no bill names this one as its
                    // source. Delivered and undelivered check only for such a bill and ignore the
                    // date.
                    ls_sql = " and billdata_fath.busdate<date_format(now(),'%Y-%m-%d') and not exists(select 1 from billdata_fath accept_fath where accept_fath.sourceid=billdata_fath.id) ";
                    break;
                case "已送货":
                case "未送货":
                    var format = " and {0} exists(select 1 from billdata_fath accept_fath where accept_fath.sourceid=billdata_fath.id) ";
                    ls_sql = string.Format(format, ls_value == "未送货" ? "not" : "");
                    break;
                default:
                    break;
            }
            return ls_sql;
        }

        private static string gf_sql_escape(string as_value)
        {
            // Doubles backslashes, then single quotes, for embedding in the quoted SQL literals
            // above; null becomes an empty string.
            return (as_value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}
