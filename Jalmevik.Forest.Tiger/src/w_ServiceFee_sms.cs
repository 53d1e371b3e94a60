/*
 * Builds after-sales service fee SMS notices, shows them in an editable DataWindow and posts the
 * checked ones to an SMS HTTP service. Phone rows come from a message-table query or from an
 * imported Excel or text file. RightMenuClicked hands these rows to LoadDataWindowData. That
 * method joins them with the fee rows in bcs and rss and with earlier sends it reads into sms,
 * then preselects rows through ifchoosed. The send button runs cmbEnter_Click, which exports the
 * checked rows, posts them in signed batches of 50 and writes each status back. bcs and rss must
 * be filled before a load runs, because they are read here but never assigned.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;
    using System.IO;
    using System.Linq;

    class w_ServiceFee_sms : w_basic_zgreport
    {
        /// <summary>
        /// Customer fee rows that the load walks. Each row's provider gives the corpid, and the
        /// same row objects are updated in place with the totals, the notice text and its md5.
        /// </summary>
        public List<xdic> bcs = null;
        /// <summary>
        /// Fee detail rows. Every entry whose provider equals a customer's corpid adds to that
        /// customer's date range and totals.
        /// </summary>
        public List<xdic> rss = null;
        /// <summary>
        /// Earlier sent notices with their md5, refilled on each load. They are ordered newest
        /// first, so the first match is the latest send.
        /// </summary>
        public List<xdic> sms = null;

        /// <summary>
        /// The table and query window are set before the base initialization runs. The DataWindow
        /// object is attached after it, using the library list as it stands at that point.
        /// </summary>
        public override void ue_initializtion()
        {
            this.DSTable = "account";
            is_query_window = "dw_report_acc_query";
            base.ue_initializtion();

            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_service_fee";
        }
        /// <summary>
        /// Adds the send button beside QuickBox, the time-range radio group to its right and a
        /// right-docked import menu. The button and menu texts are the labels RightMenuClicked
        /// switches on, and the radio labels match the cases in radio_CheckedChanged.
        /// </summary>
        public override void SetFormLayout()
        {
            const string Button1 = "立即发送";
            base.SetFormLayout();

            Panel ly_panel = CreateHButtonPanel(Button1, 3);
            this.panel1.Controls.Add(ly_panel);
            ly_panel.BringToFront();
            ly_panel.Location = new Point(QuickBox.Right + 30, QuickBox.Top - 5);

            GroupBox ly_redio = CreateHRedioBox("全部,今日,本周,本月","全部", 10);
            this.panel1.Controls.Add(ly_redio);
            ly_redio.Location = new Point(ly_panel.Right + 30, (this.panel1.Height - ly_redio.Height) / 2);
            ly_redio.Text = "查询方式";

            Panel ly_panel2 = CreateQuickMenuPanel("工单提取手机号,Excel读取手机号,Excel导入数据", false);
            this.panel1.Controls.Add(ly_panel2);
            ly_panel2.BringToFront();
            ly_panel2.Dock = DockStyle.Right;
        }

        /// <summary>
        /// Accepts either the string w_bill_client_fee, which queries phones itself, or a ready
        /// list of rows carrying corpid and mobile; any other input returns with the display
        /// untouched. Customers in bcs with no matching rss rows are left out. Customers with no
        /// valid phone appear once, unchecked. Each valid phone of a customer gets its own row.
        /// </summary>
        public override void LoadDataWindowData(object obj)
        {
            string ls_sql = string.Empty;
            string ls_corpid = string.Empty;
            List<xdic> rows;
            List<xdic> mobiles = null;
            string ls_corpname = string.Empty;
            string ls_old_md5 = string.Empty;
            string ls_md5 = string.Empty;
            List<xdic> items = new List<xdic>();
            string ls_detail_busid = string.Empty;
            if (obj is string && (obj as string) == "w_bill_client_fee") //出库誊客户
            {
                // Takes each distinct corpid and phone pair from the message table, with its
                // latest utime as service_date; mobiles ends up holding this query's result.
                ls_sql = string.Format("select corpid,tel as mobile,max(utime) as service_date from dbdoc.msg where cdate>='2023-01-01' and corpid>0 and tel<>'' and tel is not null\r\n\tand length(tel)>=7\r\n\tgroup by corpid,tel");
                mobiles = new List<xdic>(); mobiles.Add(new xdic { { "corpid", "501461" }, { "mobile", "13800000001" } });
                mobiles.Add(new xdic { { "corpid", "501461" }, { "mobile", "13800000002" } });
                mobiles = zg.GetSQLJSon(ls_sql) as List<xdic>;
            }
            else if (obj is List<xdic>)
            {
                // Rows need corpid and mobile; service_date is optional and only feeds the
                // latest-date column.
                mobiles = obj as List<xdic>;
            }
            else
            {
                return;
            }

            // Reads this corp's successful sends, taking the six characters after the first
            // character of card_face as the customer id, newest first, which the per-phone lookup
            // below relies on.
            ls_sql = string.Format("select busdate,substring(card_face,2,6) as corpid,mobile,statu,md5 from unpointx.account_sms where corpid='{0}' and statu=1 and card_face like '[______]%' order by busdate desc", SYS.corpid);
            sms = zg.GetSQLJSon(ls_sql) as List<xdic>;
            foreach (xdic row in bcs)
            {
                ls_corpid = row.GetString("provider");
                // A bracketed provider such as [123456]Shop yields corpid 123456, so Substring
                // needs at least seven characters here. An unbracketed provider is used whole for
                // the matching below.
                if (ls_corpid.StartsWith("["))
                {
                    ls_corpid = ls_corpid.Substring(1, 6);
                    row["corpid"] = ls_corpid;
                }


                // Customers without fee detail rows are skipped entirely and never shown.
                rows = rss.FindAll(row2 => row2.GetString("provider") == ls_corpid);
                if (rows == null || rows.Count <= 0) continue;
                row["corpname"] = row["provider"];
                // Spans all matched rows: the earliest start, the latest end, and summed traffic
                // fees, amounts and fees.
                row["startdate"] = rows.Min(row2 => row2.GetDateTime("startdate"));
                row["enddate"] = rows.Max(row2 => row2.GetDateTime("enddate"));
                row["traffic_fee"] = rows.Sum(row2 => row2.GetDecimal("traffic_fee"));
                row["sum_price"] = rows.Sum(row2 => row2.GetDecimal("amount"));
                row["sum_fee"] = rows.Sum(row2 => row2.GetDecimal("sum_fee"));
                // A fresh lowercase GUID per customer, copied into every phone row cloned from it.
                row["kd"] = base_function.GenerateGUID().ToLower();
                // The notice shows the fees without decimals and the dates in Chinese
                // year-month-day form; any change to this text also changes the md5 below.
                row["content"] = string.Format("示例系统售后服务费收取通知\r\n" +
"{0}\r\n" +
"一、售后服务期限：{1}-{2}\r\n" +
"二、收费标准：{3}元/年\r\n" +
"三、售后服务费收取金额: {4}元\r\n" +
"四、支付方式：\r\n" +
"       1、点击示例系统右下角“联系客服”—“服务付费”，扫码支付\r\n" +
"       2、转账支付（对公账户）\r\n" +
"            开户名称：示例科技\r\n" +
"            账号：000000000000\r\n" +
"            开户行：示例银行示例支行\r\n" +
"    感谢长期支持，如有疑问请拨打服务热线：000-00000000\r\n", row["corpname"],
       row.GetDateTime("startdate").ToString("yyyy年MM月dd日"),
       row.GetDateTime("enddate").ToString("yyyy年MM月dd日"),
       row.GetDecimal("traffic_fee").ToString("0"),
       row.GetDecimal("sum_fee").ToString("0"));
                // The md5 of the exact notice text lets a later load tell whether this same notice
                // already went to a phone.
                ls_md5 = g.xapi.md5(row.GetString("content"));
                row["md5"] = ls_md5;
                // Keeps this customer's phones that are non-empty and pass IsMobilePhone.
                List<xdic> rows2 = mobiles.FindAll(row2 => row2.GetString("corpid") == ls_corpid && row2.GetString("mobile") != string.Empty && base_function.IsMobilePhone(row2.GetString("mobile")));
                if (rows2 == null || !(rows2.Count > 0))
                {
                    // Shown without a phone and unchecked, so the send, which exports only
                    // ifchoosed=1, skips it.
                    row["ifchoosed"] = 0;
                    items.Add(row);
                    continue;
                }

                foreach (xdic row2 in rows2)
                {
                    // Every clone carries the latest service_date across all of this customer's
                    // phones, not the date of that phone alone.
                    row["service_date"] = rows2.Max(row3 => row3.GetDateTime("service_date"));
                    // The customer row itself is not added in this branch; each phone gets its own
                    // copy so per-phone fields stay separate.
                    xdic details = ForestJson.Clone(row);
                    details["mobile"] = row2["mobile"];

                    // Because sms is newest first, this is the most recent send to this phone for
                    // this customer.
                    xdic lastdata = sms.FirstOrDefault(row3 => row3.GetString("mobile") == row2.GetString("mobile") && row3.GetString("corpid") == ls_corpid);
                    if (lastdata != null)
                    {
                        // Same text already sent: lastdate shows when it went, and the row is
                        // unchecked if that send was within the last month. For example, a send 20
                        // days ago gives 0 and one 40 days ago gives 1.
                        if (lastdata.GetString("md5") == ls_md5)
                        {
                            details["lastdate"] = lastdata["busdate"];
                            details["ifchoosed"] = lastdata.GetDateTime("busdate") >= DateTime.Today.AddMonths(-1) ? 0 : 1;

                        }
                        else
                        {
                            // The text has changed since the last send, so the phone is checked
                            // again.
                            details["ifchoosed"] = 1;
                        }
                    }
                    else
                    {
                        // Never sent to this phone, so it starts checked.
                        details["ifchoosed"] = 1;
                    }

                    items.Add(details);
                }
            }

            dw_report.SetRedrawOff();
            // Reset drops the previous load so the grid holds only this result; read-only is then
            // switched off so ifchoosed can be edited.
            dw_report.Reset();
            //显示出来
            dw_report.ImportJson(items);
            dw_report.Modify("DataWindow.ReadOnly='no'");
            dw_report.SetRedrawOn();
        }

        /// <summary>
        /// Uses the standard permission check for this screen.
        /// </summary>
        public override bool uf_pur(string as_operator, string as_window, string PurCode, ref string as_Errmsg)
        {
            return base.uf_pur(as_operator, as_window, PurCode, ref as_Errmsg);
        }
        public override bool ue_refresh()
        {
            // Refresh only keeps the grid editable and does not reload; rows change only through
            // LoadDataWindowData.
            dw_report.SetRedrawOff();
            dw_report.Modify("datawindow.Readonly='no'");
            dw_report.SetRedrawOn();
            return true;
        }
        //右键菜单
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            // The text of the clicked menu item or button picks the action. Any other sender
            // leaves the text empty and falls through to the base handler.
            string ls_menu = string.Empty;
            string ls_sql = string.Empty;
            string ls_file = string.Empty;
            string ls_file_name = string.Empty;
            string ls_filter = string.Empty;
            List<xdic> rows = null;
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem menu = sender as ToolStripMenuItem;
                ls_menu = menu.Text;
            }
            else if (sender is Button)
            {
                ls_menu = (sender as Button).Text;
            }
            switch (ls_menu)
            {
                case "工单提取手机号":
                    {
                        // The same corpid and phone query the w_bill_client_fee load uses, passed
                        // in here as a row list.
                        ls_sql = string.Format("select corpid,tel as mobile,max(utime) as service_date from dbdoc.msg where cdate>='2023-01-01' and corpid>0 and tel<>'' and tel is not null\r\nand length(tel)>=7\r\ngroup by corpid,tel");
                        rows = zg.GetSQLJSon(ls_sql) as List<xdic>;
                        LoadDataWindowData(rows);
                        break;
                    }
                case "Excel读取手机号":
                    {
                        OpenFileDialog lo_file_open = new OpenFileDialog();
                        // Starts in Program.CurrentDirectory when it names an existing folder,
                        // otherwise on the desktop.
                        if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
                        {
                            lo_file_open.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        }
                        else
                        {
                            lo_file_open.InitialDirectory = Program.CurrentDirectory;
                        }
                        // ImportFilter overrides the default text and Excel filter when it is set.
                        if (ImportFilter == string.Empty)
                            ls_filter = "文本文件(*.txt)|*.txt|Excel文件)|*.xls;*.xlsx";
                        else
                            ls_filter = ImportFilter;
                        lo_file_open.Filter = ls_filter;
                        // Cancelling the dialog ends the command with nothing loaded.
                        if (lo_file_open.ShowDialog(this) != DialogResult.OK) return;

                        ls_file = lo_file_open.FileName;
                        // GetExcelImportConfig gets null here, so headers map only through its
                        // fixed alias table.
                        xdic item2 = GetExcelImportConfig(null);
                        rows = ConvertExcelToJson(null, ls_file, item2, null);
                        foreach (xdic row in rows)
                        {
                            // A bracketed corpid is cut to the six characters after the bracket,
                            // so it matches the ids taken from the fee rows.
                            if (row.ContainsKey("corpid") && row.GetString("corpid").StartsWith("["))
                            {
                                row["corpid"] = row.GetString("corpid").Substring(1, 6);
                            }
                            
                        }
                        LoadDataWindowData(rows);
                        break;
                    }
                case "立即发送":
                    {
                        // The send button and the menu entry share this one path.
                        cmbEnter_Click(null, null);
                        break;
                    }
                default:
                    {
                        base.RightMenuClicked(sender, e);
                        break;
                    }
            }
        }

        //继续发送
        void cmbEnter_Click(object sender, EventArgs e)
        {
            // Sends the checked rows in batches of 50. Each batch is set as list on one request
            // object, signed and posted, and the per-phone status in the response is written back
            // to the grid. For example, 120 checked rows go as 50, 50 and 20, and the loop stops
            // at the empty fourth slice.
            string ls_url = string.Empty;
            int ll_row = 0;
            int ll_cnt = 0;
            xdic obj = null;
            string ls_data = string.Empty;
            string ls_err = string.Empty;
            string ls_pk = string.Empty;
            int ll_all = 0;
            string ls_statu = string.Empty;
            string ls_filter = string.Empty;
            string ls_sms = string.Empty;
            string ls_secrect = string.Empty;
            string ls_select;
            string ls_appsecrect;
            // A failed AcceptText stops the send before anything is posted.
            if (!dw_report.AcceptText())
            {
                MsgBox.ShowError("手机号不符合??");
                return;
            }
            // The signing secret comes from system_config.
            ls_select = "select message from system_config where code='AppSecrect'";
            ls_appsecrect = zg.GetString(ls_select);
            obj = new xdic();
            obj["operator"] = op_name;
            obj["corpid"] = SYS.corpid;
            obj["organ"] = SYS.organ_code;
            obj["shopname"] = OrganInfo.GetString("name");
            obj["AppSecrect"] = ls_appsecrect;
            ls_secrect = ls_appsecrect;
            ls_url = Jalmevik.ServerInfo.SmsHost + "/v4_1/SMSInterface/SendSMS";
            // Only rows whose ifchoosed is 1 are exported.
            List<xdic> rows = dw_report.ExportJson(1, dw_report.RowCount, "ifchoosed=1");
            ll_cnt = rows.Count;
            IEnumerable<xdic> rows2 = rows.Skip(ll_row).Take(50);
            try
            {
                while (rows2 != null && rows2.Count() > 0)
                {
                    u_infobox.setinfo("正在发送" + (ll_row + 50).ToString() + " / " + ll_cnt.ToString() + "...");
                    // The same request object is reused, so its list and signature are replaced on
                    // each pass.
                    obj["list"] = rows2;
                    // The secret is removed from the posted body and passed to GenerateSign as an
                    // argument instead.
                    obj.Remove("AppSecrect");
                    ForestJson.GenerateSign(obj, ls_secrect);
                    ls_data = n_httpobject.GetWebMethodResult(ls_url, "POST", null, g.xjson.to_string(obj));
                    xdic items = g.xjson.to_object(ls_data) as xdic;
                    // Any error message aborts the remaining batches; the finally block still
                    // clears the info box and shows the completion message.
                    if (items.GetString("__error_message") != string.Empty)
                    {
                        MsgBox.ShowError(items.GetString("__error_message"));
                        return;
                    }
                    object[] item = items["list"] as object[];
                    // Status is written back only when the grid has an sState column.
                    if (item != null && item.Length > 0 && dw_report.DataWindowColumnExists("sState"))
                    {
                        dw_report.SetRedrawOff();
                        foreach (xdic row in item)
                        {
                            // A statu of 1 shows a success text; anything else shows the service's
                            // own message.
                            ls_statu = row.GetInt32("statu") == 1 ? "发送成功" : row.GetString("message");
                            ls_filter = "";
                            // Rows are matched by mobile, or by handset when there is no mobile
                            // column; with neither column, the entry is skipped.
                            if (dw_report.DataWindowColumnExists("mobile"))
                            {
                                ls_filter = string.Format("mobile='" + row.GetString("mobile") + "'");
                            }
                            else if (dw_report.DataWindowColumnExists("handset"))
                            {
                                ls_filter = string.Format("handset='" + row.GetString("mobile") + "'");
                            }
                            if (ls_filter == string.Empty)
                            {
                                continue;
                            }
                            // FindRow returns the first matching row, so when one phone appears
                            // for several customers only the first of those rows is updated.
                            ll_all = dw_report.FindRow(ls_filter, 1, dw_report.RowCount);
                            if (ll_all <= 0 || ll_all > dw_report.RowCount) continue;
                            dw_report.SetItemString(ll_all, "sState", ls_statu);
                            dw_report.SetItemDateTime(ll_all, "lastdate", DateTime.Now);
                            // Unchecking a sent row keeps a second send from posting it again.
                            dw_report.SetItemDecimal(ll_all, "ifchoosed", 0);
                        }
                        dw_report.SetRedrawOn();
                    }

                    ll_row += 50;
                    rows2 = rows.Skip(ll_row).Take(50);
                }
            }
            finally
            {
                u_infobox.setinfo("");
                MsgBox.Show("短信发送完成!");
            }
        }

        public override xdic GetExcelImportConfig(n_dwobject dwo = null)
        {
            // Maps spreadsheet header titles to column names. Titles from the detail-band columns
            // of dwo come first, and the fixed aliases then fill any title not yet mapped. With
            // dwo null, only the aliases are returned.
            xdic config = new xdic();

            string ls_title = string.Empty;
            int ll_index = 0;
            List<xdic> configs = dwo?.config ?? new List<xdic>();
            foreach (xdic row in configs)
            {
                if (row.GetString("band") != "detail")
                {
                    continue;
                }
                if (row.GetString("type") != "column")
                {
                    continue;
                }
                if (row.GetString("colTitle") == string.Empty)
                {
                    continue;
                }
                //去掉空格
                ls_title = row.GetString("colTitle").Replace("　", "");
                ll_index = ls_title.IndexOf(" ");
                while (ll_index >= 0)
                {
                    ls_title = ls_title.Replace(" ", "");
                    ll_index = ls_title.IndexOf(" ");
                }
                if (ls_title == string.Empty)
                {
                    continue;
                }
                // When two columns clean to the same title, the later one wins.
                config[ls_title] = row.GetString("name");
            }
            // Several titles lead to one column; for example, 手机, 手机号 and 会员手机 all map to mobile.
            xdic obj2 = new xdic { { "ID", "card_id" },{ "帐号", "card_id" },{ "账号", "card_id" },{ "card_id", "card_id" },{ "卡面号", "card_face" },{ "card_face", "card_face" },{ "卡号", "card_face" },
                                   { "姓名", "name" },{ "会员姓名", "name" },
                                   { "手机号", "mobile" },{ "手机", "mobile" },{ "手机号码", "mobile" },
                                 { "会员手机", "mobile" },{ "发放金额", "card_money" },{ "发卡金额", "card_money" },{ "卡余额", "card_money" },{ "续款金额", "money" },
                                 { "出生日期", "birthday" },{ "会员生日", "birthday" },{ "生日", "birthday" },{ "身份证", "id_card" },
                                 { "身份证号码", "id_card" },{ "身份证号", "id_card" },
                                 { "性别", "sex" },{ "男女", "sex" },{ "男/女", "sex" } };
            foreach (KeyValuePair<string, object> item2 in obj2)
            {
                // A title already mapped from the DataWindow config keeps that mapping over the
                // alias.
                if (config.ContainsKey(item2.Key))
                {
                    continue;
                }
                config[item2.Key] = item2.Value;
            }
            return config;
        }
        //查询方式切换
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            // Takes the range from a string sender, or from the Tag of a RadioButton that has just
            // become checked. It then filters the loaded rows on server_date from the range's
            // first day. 全部 and unknown labels clear the filter.
            string ls_type = string.Empty;
            string ls_filter = string.Empty;
            {
                DateTime now = DateTime.Now;
                // Weekdays become 1 for Monday through 7 for Sunday, so the week starts on Monday.
                // A Wednesday gives 3 and goes back 2 days; a Sunday gives 7 and goes back 6.
                int ll_day = (int)now.DayOfWeek;
                if (ll_day == 0) ll_day = 7;

                if (sender != null && sender is string)
                {
                    ls_type = sender as string;
                }
                else
                {
                    // The radio that loses its check also fires this handler; returning here keeps
                    // the filter from being applied twice.
                    if (!(sender as RadioButton).Checked) return;
                    ls_type = (sender as RadioButton).Tag.ToString();
                }
                dw_report.SetRedrawOff();
                switch (ls_type)
                {
                    case "全部":
                        ls_filter = "";
                        break;
                    case "今日":
                        ls_filter = string.Format("server_date>=date('{0}') ", DateTime.Today.ToString("yyyy-MM-dd"));
                        break;
                    case "本周":
                        ls_filter = string.Format("server_date>=date('{0}') ", DateTime.Today.AddDays(0 - (ll_day - 1)).ToString("yyyy-MM-dd"));
                        break;
                    case "本月":
                        // The format fixes the day to 01, giving the first of this month; 两月 does
                        // the same for last month.
                        ls_filter = string.Format("server_date>=date('{0}') ", DateTime.Today.ToString("yyyy-MM-01"));
                        break;
                    case "两月":
                        ls_filter = string.Format("server_date>=date('{0}') ", DateTime.Today.AddMonths(-1).ToString("yyyy-MM-01"));
                        break;
                }
                dw_report.SetFilter(ls_filter);
                dw_report.Filter();
            }
            dw_report.SetRedrawOff();
            dw_report.SetRedrawOn();
        }
    }
}
