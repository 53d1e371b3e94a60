/*
 * Online-payment report window that downloads reconciliation statements from payment providers,
 * imports statement rows from Excel, relinks order_sn rows to vip_orders, and writes each result
 * to the database as one SQL batch. The "下载对帐单" button and the menu items all route through
 * RightMenuClicked, which dispatches on the clicked text. The statement download walks the organs
 * under the current branch and decrypts each organ's SYSTEM token into a list of interface
 * configs. It maps each interface type to an n_onlinepay class and pages through that class's
 * results day by day, collecting SQL in one StringBuilder. Every path writes its batch to a file
 * under temp before running it as one transaction, and on success it queries the report again.
 */
namespace Jalmevik.Forest.Tiger
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using g;
    using Jalmevik.OnlinePay;

    internal class w_repo_onlinepay : w_basic_zgreport
    {
        /// <summary>
        /// Set from the Tag of whichever radio button becomes checked; it starts as "异常", the
        /// option the radio box is created with.
        /// </summary>
        public string as_type = "异常";
        public w_repo_onlinepay()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // Radio box with the options "异常" and "全部" from the comma list, placed 20 pixels right
            // of QuickBox and centred vertically in panel1.
            GroupBox _Radio = CreateHRedioBox("异常,全部", "异常",10, "");
            this.panel1.Controls.Add(_Radio);
            _Radio.Location = new Point(QuickBox.Right + 20, ( panel1.Height - _Radio.Height ) / 2 );
            _Radio.Text = "查询方式";

            Panel _ButtonPanel = CreateHButtonPanel("下载对帐单", 5);
            this.panel1.Controls.Add(_ButtonPanel);
            // The button panel sits 20 pixels right of the radio box; its top comes from the radio
            // box's height plus 7, not from its own height.
            _ButtonPanel.Location = new Point(_Radio.Right + 20, ( panel1.Height - _Radio.Height ) / 2 + 7);
        }

        public override void  ue_initializtion()
        {
            is_query_window = "dw_repo_sell_query";
            this.dw_report.LibraryList = this.is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_onlinepay";
            base.ue_initializtion();

            DataWindowClearDate = "NO";
        }

        /// <summary>
        /// The title "读取Excel订单" must match the case label in RightMenuClicked, since the clicked
        /// item's text selects the action.
        /// </summary>
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> items = null;
            items = base.CreateMenuList(as_menu);
            xdic menuItem = new xdic("name", "m_movetoacc",
                              "title", "读取Excel订单");
            items.Add(menuItem);
            menuItem = new xdic("name", "m_movetoacc1",
                              "title", "vip_orders提取");
            return items;
        }

        /// <summary>
        /// Both the button losing its check and the one gaining it raise this event; only the newly
        /// checked one passes, and its Tag becomes as_type.
        /// </summary>
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_type = string.Empty;

            if(!(sender as RadioButton).Checked)
                return;

            ls_type = (sender as RadioButton).Tag.ToString();
            if (!(sender as RadioButton).Checked)
                return;
            as_type = ls_type;

            dw_report.SetRedrawOff();
            // Reset empties the report, so rows fetched under the previous mode are not shown
            // under the new one.
            dw_report.Reset();
            dw_report.SetRedrawOn();
        }

        public override void ModifyDefaultQueryData(xdic qs)
        {
            base.ModifyDefaultQueryData(qs);
            // Every query opened with default data starts from today's date.
            qs["startdate"] = DateTime.Today;
        }

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal by doubling backslashes and single
        /// quotes, so ab'c becomes ab''c and a\b becomes a\\b. A null value yields an empty string,
        /// because Convert.ToString of a null object returns empty. LIKE wildcards such as % and _
        /// are left as they are.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace(@"\", @"\\").Replace("'", "''");
        }

        /// <summary>
        /// A string sender is used directly, and a Button or ToolStripMenuItem contributes its
        /// Text. Any other sender leaves the text empty, which falls to the default case and does
        /// nothing. The statement download builds one SQL batch across all organs, interfaces and
        /// days before running any of it.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            // 优先尝试转换为 Button，若失败再尝试转换为 ToolStripMenuItem
            string ls_value = string.Empty;
            if (sender is string)
            {
                ls_value = sender as string;
            }
            else if (sender is System.Windows.Forms.Button)
            {
                ls_value = (sender as Button).Text;
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem ls_item = sender as ToolStripMenuItem;
                ls_value = ls_item.Text;
            }
            DateTime startdate, enddate, date;
            string ls_sql = string.Empty;
            string ls_interface = string.Empty;
            string ls_class = string.Empty;
            string ls_proresult = string.Empty;
            string as_organ = string.Empty;
            xdic interfaces = null;
            StringBuilder psql = new StringBuilder();
            int page = 1;
            string appSecrect = string.Empty;
            // "%" means every interface type; the query's interface choice replaces it, and an
            // empty choice is turned back into "%".
            string ls_interface2 = "%";
            switch (ls_value)
            {
                case "下载对帐单":
                    xdic qs = ue_open_query("dw_repo_onlinepay_query", "", null);
                    if (qs == null)
                        return;
                    startdate = qs.GetDateTime("startdate");
                    enddate = qs.GetDateTime("enddate");
                    as_organ = qs.GetString("organ");
                    // The range is capped at 93 days after the start: an end date 93 days later is
                    // accepted, and one 94 days later is rejected.
                    if (enddate > startdate.AddDays(93))
                    {
                        MsgBox.ShowError("下载时间不能超过3个月");
                        return;
                    }
                    ls_interface2 = qs.GetString("interface");
                    if (ls_interface2 == string.Empty) ls_interface2 = "%";
                    ls_sql = string.Format(@"select message from system_config where code in ('WeiXin','Alipay','Yzf','Ysf') and message like '{0}' group by message
union
select option1_c from code_list where class='wt' and option1_c like '{0}' group by option1_c
", ls_interface);
                    List<xdic> interfaceList = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    if (ls_interface != string.Empty && ls_interface != "%")
                    {
                        List<xdic> temp = interfaceList.FindAll(row => row.GetString("message") == ls_interface);
                        if (temp == null || temp.Count <= 0)
                            interfaceList.Add(new xdic("message", ls_interface));
                    }
                    // From here on, ls_interface holds the type handled last, and the check below
                    // uses it to skip an entry of the same type that directly follows.
                    ls_interface = string.Empty;

                    // The key that xsec.v3decrypt uses to decrypt each organ's token parameters.
                    appSecrect = zg.GetServiceProperty("sys_config", "AppSecrect");
                    // Selects the active organs of the current branch whose code starts with the
                    // queried organ; an empty organ matches every organ of the branch.
                    ls_sql = string.Format(@"select code from sys_organ where branch_id='{0}' and code like '{1}%' and state='正常'", SqlText(SYS.organ_code), SqlText(as_organ));
                    List<xdic> orgs = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    foreach (xdic organ in orgs)
                    {
                        as_organ = organ.GetString("code");
                        // Picks one SYSTEM token whose organ starts with this organ code,
                        // preferring a token whose organ equals the logged-in organ code; an organ
                        // without a token is skipped.
                        ls_sql = string.Format(@"select * from sys_token where type='SYSTEM' and organ like '{0}%' 
				order by (case when organ='{1}' then 0 else 1 end) limit 1", SqlText(as_organ), SqlText(SYS.organ_code));
                        xdic sys_token = (zg.GetSQLJSon(ls_sql) as List<xdic>).FirstOrDefault();
                        if (sys_token == null)
                            continue;
                        ls_class = sys_token.GetString("parm");
                        // The decrypted parm is JSON for an array of config objects, each carrying
                        // a "type" and possibly an "organ".
                        ls_class = xsec.v3decrypt(ls_class, appSecrect);
                        var js = xjson.to_object(ls_class) as object[];
                        // Keeps the entries of the chosen type, or all entries when the choice is
                        // empty or "%". Entries whose organ equals the current organ code come
                        // first; OrderBy is stable, so the rest keep their array order.
                        var interfaces2 = js.Where(row => (row as xdic).GetString("type") == ls_interface2 || ls_interface2 == "" || ls_interface2 == "%").OrderBy(row => (row as xdic).GetString("organ") == organ.GetString("code") ? 0 : 1);
                        foreach (object joi in interfaces2)
                        {
                            xdic json = joi as xdic;
                            if (ls_interface == ForestJson.GetItem(json, "type"))
                                continue;
                            ls_interface = ForestJson.GetItem(json, "type");
                            // The config used is the first entry of this type in the unsorted
                            // array, which can differ from the entry being iterated when several
                            // entries share a type.
                            interfaces = js.FirstOrDefault(row => (row as xdic).GetString("type") == ls_interface) as xdic;
                            if (interfaces == null)
                                continue;
                            // Maps the interface type to the n_onlinepay class to load; any type
                            // not listed is skipped, because the continue applies to the foreach.
                            // The 生活圈 types take their store id from the AgentID of a sibling
                            // entry whose type is the interface type plus "门店". 哆啦宝 and 京东支付
                            // replace the config with one read from sys_config, whose AgentID
                            // becomes the store id. The remaining types keep as_organ as it
                            // stands, which is the organ code unless an earlier entry for this
                            // organ replaced it.
                            switch (ls_interface)
                            {
                                case "生活圈":
                                case "生活圈(微信)":
                                case "生活圈(支付宝)":
                                case "生活圈1":
                                case "生活圈2":
                                case "生活圈3":
                                case "生活圈4":
                                case "生活圈5":
                                    ls_class = "n_onlinepay_shq";
                                    xdic shqshop = (js != null ? js.FirstOrDefault(row => (row as xdic).GetString("type") == ls_interface + "门店") : null) as xdic;
                                    as_organ = shqshop?.GetString("AgentID");
                                    Console.WriteLine(as_organ);
                                    break;
                                case "哆啦宝":
                                    ls_class = "n_onlinepay_dlb";
                                    ls_proresult = zg.GetServiceProperty("sys_config", "哆啦宝门店");
                                    interfaces = xjson.to_object(ls_proresult) as xdic;
                                    as_organ = interfaces?.GetString("AgentID");
                                    break;
                                case "京东支付":
                                    ls_class = "n_onlinepay_jd";
                                    ls_proresult = zg.GetServiceProperty("sys_config", "京东支付门店");
                                    interfaces = xjson.to_object(ls_proresult) as xdic;
                                    as_organ = interfaces != null ? ForestJson.GetItem(interfaces, "AgentID") : null;
                                    break;
                                case "中国电信":
                                    ls_class = "n_onlinepay_dx";
                                    break;
                                case "中国电信1":
                                    ls_class = "n_onlinepay_hmq1";
                                    break;
                                case "中国电信2":
                                    ls_class = "n_onlinepay_hmq2";
                                    break;
                                case "中国电信3":
                                    ls_class = "n_onlinepay_hmq3";
                                    break;
                                case "中国电信4":
                                    ls_class = "n_onlinepay_hmq4";
                                    break;
                                case "四川电信":
                                    ls_class = "n_onlinepay_scdx";
                                    break;
                                case "正禾支付":
                                    ls_class = "n_onlinepay_zg";
                                    break;
                                default:
                                    continue;
                            }
                            // A sys_config value that does not parse to an object leaves
                            // interfaces null here, and that interface is skipped.
                            if (interfaces == null)
                                continue;
                            // These keys are written into the config object itself, so the same
                            // object is handed to the interface both as sys_config and as the
                            // argument of each call.
                            interfaces["store_id"] = as_organ;
                            interfaces["Func"] = "reconciliation";
                            interfaces["organ"] = SYS.organ_code;

                            // Loads the interface implementation by class name; a class that
                            // cannot be loaded is skipped.
                            n_onlinepay s = n_onlinepay.GetInterFace("", ls_class);
                            if (s == null)
                            {
                                continue;
                            }
                            s.InterFaceType = ls_interface;
                            s.sys_config = interfaces;
                            date = startdate;
                            u_infobox.setinfo("正在下载对帐单,请稍候...");
                            // Runs once per day from start to end inclusive, sending busdate as
                            // yyyy-MM-dd and restarting paging at 1 for each day.
                            while (date <= enddate)
                            {
                                interfaces["busdate"] = date.ToString("yyyy-MM-dd");
                                xdic ls_json = null;
                                page = 1;
                                while (true)
                                {
                                    interfaces["page"] = page;
                                    // An exception from the provider call ends paging for that day
                                    // only, and the loop moves on to the next day.
                                    try
                                    {
                                        ls_json = s.OnlinePay(interfaces) as xdic;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                    
                                    if (ls_json == null)
                                    {
                                        break;
                                    }
                                    var result = s.ResultToTable(ls_json);
                                    if (result == null)     
                                    {
                                        break;
                                    }
                                    // The text of each ResultToTable result joins the SQL batch,
                                    // so ExecuteSQLTransaction must be able to run it as SQL.
                                    ls_proresult = result.ToString();
                                    psql.Append(ls_proresult);
                                    page++;

                                    // The n_onlinepay_hmq classes, n_onlinepay_dx and
                                    // n_onlinepay_zg fetch one page per day. Every other class
                                    // keeps requesting the next page until the call throws or
                                    // returns null, or ResultToTable returns null.
                                    if (!(ls_class.IndexOf("n_onlinepay_hmq") < 0 && ls_class != "n_onlinepay_dx") || ls_class == "n_onlinepay_zg") break;
                                }

                                // After each day the batch gets an update for order_sn rows dated
                                // today or later. It copies busdate from the vip_orders row whose
                                // billid equals order_sn, and replaces a payment of '其它' with that
                                // order's payment.
                                ls_sql = string.Format(@"update order_sn inner join vip_orders on vip_orders.billid=order_sn.order_sn 
							set order_sn.busdate=vip_orders.busdate,order_sn.payment=(case when order_sn.payment='其它' then vip_orders.payment else order_sn.payment end),
								order_sn.type=(case when order_sn.type='' then '' else order_sn.type end)
						where order_sn.busdate>=date_format(now(),'%Y-%m-%d');", ls_interface);
                                psql.AppendLine(ls_sql);
                                date = date.AddDays(1);
                            }
                            u_infobox.setinfo("");
                        }
                    }
                    // A batch of ten characters or fewer counts as empty, so nothing is written or
                    // executed.
                    if (psql.Length > 10)
                    {
                        // The batch is written to temp\dzd.txt before it runs, and each download
                        // overwrites the previous file.
                        File.WriteAllText(NoName.ApplicationPath + @"\temp\dzd.txt", psql.ToString());
                        // On success the report is queried again with the data entered in the
                        // download dialog.
                        if (!zg.ExecuteSQLTransaction(psql.ToString()))
                        {
                            MsgBox.ShowError("对帐单下载失败：" + zg.ErrorMessage);
                        }
                        else
                        {
                            MsgBox.Show("对帐单下载成功！");
                            this.ue_query(qs, null, true);
                        }
                    }
                    else
                    {
                        MsgBox.Show("暂无对帐单下载");
                    }
                    break;
                case "读取Excel订单":
                    this.ReadOrderFromExcel();
                    break;
                case "vip_orders提取":
                    this.ReadVipOrders();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Finds order_sn rows that have no matching vip_orders billid and looks for the vip order
        /// whose proresult text contains each row's online_sn. It then rewrites that row's
        /// order_sn.order_sn to the order's billid. After that, the join on
        /// vip_orders.billid=order_sn.order_sn used by the statement download finds these rows.
        /// </summary>
        public void ReadVipOrders()
        {
            DateTime startdate = new DateTime(2025, 04, 11), enddate = new DateTime(2025, 04, 11);
            string ls_sql = string.Empty;
            List<xdic> vipOrders = null; 
            List<xdic> payments = null;            
            StringBuilder psql = new StringBuilder();

            xdic qs = ue_open_query("dw_repo_onlinepay_query", "", null);
            if (qs == null)
                return; 
            startdate = qs.GetDateTime("startdate");
            enddate = qs.GetDateTime("enddate");
            // An end date more than 10 days after the start makes the method return without a
            // message.
            if (enddate > startdate.AddDays(10))
                return;
            // The finally clears the progress text even when a query or the transaction throws.
            try
            {
                u_infobox.setinfo("正在提取数据,请稍候...");
                // The candidates are vip orders in the date range, paid by 微支付, 支付宝 or 银联云闪付,
                // whose status is neither 100 nor -1.
                ls_sql = string.Format(@"select vip_orders.*,date_format(busdate,'%Y-%m-%d %H:%i:%s') as busdate from vip_orders 
					where busdate>='{0}' 
						and busdate<date_add('{1}',interval 1 day) 
						and status not in (100,-1) 
						-- and billid='25041100058182403205'
						and payment in ('微支付','支付宝','银联云闪付') ;
					", startdate.ToString("yyyy-MM-dd"), enddate.ToString("yyyy-MM-dd"));
                vipOrders = zg.GetSQLJSon(ls_sql) as List<xdic>;

                // The rows to relink are order_sn rows in the range whose order_sn matches no
                // vip_orders billid in the same range.
                ls_sql = string.Format(@"select * from order_sn where busdate>='{0}' and busdate<=date_add('{1}',interval 1 day)
						and not exists(select 1 from vip_orders where busdate>='{0}' and busdate<date_add('{1}',interval 1 day) and vip_orders.billid=order_sn.order_sn )
						-- and order_sn.online_sn='20250411809496012830239549866766'
					", startdate.ToString("yyyy-MM-dd"), enddate.ToString("yyyy-MM-dd"));
                payments = zg.GetSQLJSon(ls_sql) as List<xdic>;
                foreach (var rs in payments)
                {
                    // The first vip order whose proresult contains the online_sn wins. An empty
                    // online_sn matches the first vip order, since IndexOf of an empty string
                    // returns 0.
                    var v = vipOrders.FirstOrDefault(row => row.GetString("proresult").IndexOf(rs.GetString("online_sn"))>=0);
                    if (v == null)
                        continue;
                        rs["billid"] = v["billid"];
                }
                // Only rows that end up with a non-empty billid produce an update.
                var no_payments = payments.FindAll(row => row.GetString("billid") != string.Empty);
                foreach (var no_payment in no_payments)
                {
                    // {0} is the online_sn that identifies the row, and {1} is the billid written
                    // into order_sn.order_sn.
                    ls_sql = string.Format(@"update order_sn set order_sn.order_sn='{1}' where online_sn='{0}';",
                        SqlText(no_payment["online_sn"]), SqlText(no_payment["billid"]));
                    psql.AppendLine(ls_sql);
                }
                // Each run writes its batch to its own file, named with the time down to
                // milliseconds, before executing it.
                File.WriteAllText(NoName.ApplicationPath + @"\temp\order_sn_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt", psql.ToString());
                if (zg.ExecuteSQLTransaction(psql.ToString()))
                {
                    MsgBox.Show("vip_orders提取成功!");
                }
                else
                {
                    MsgBox.ShowError(zg.ErrorMessage);
                }
            }
            finally
            {
                u_infobox.setinfo("");
            }
        }    

        /// <summary>
        /// Imports a statement exported as Excel into order_sn. GetExcelImportConfig maps the
        /// chosen file's columns to order fields, and the values are then normalised. Rows whose
        /// status columns show success become SQL keyed on order_sn, and on success the report is
        /// queried over the imported date range.
        /// </summary>
        public void ReadOrderFromExcel()
        {
            string filter = string.Empty;
            string file_name = string.Empty;
            string ls_sql = string.Empty;
            string platform = string.Empty;
            List<xdic> orders = null;

            OpenFileDialog openFileDia = new OpenFileDialog();
            // The dialog opens in Program.CurrentDirectory when that is set and exists, and on the
            // desktop otherwise.
            if (Program.CurrentDirectory != string.Empty
                   && System.IO.Directory.Exists(Program.CurrentDirectory))
            {
                openFileDia.InitialDirectory = Program.CurrentDirectory;
            }
            else
            {
                openFileDia.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }

            if (this.ImportFilter == string.Empty) filter = "Excel文件)|*.xls;*.xlsx";
            else filter = this.ImportFilter;
            openFileDia.Filter = filter;

            if (!(openFileDia.ShowDialog(this) == DialogResult.OK))
                return;
            file_name = openFileDia.FileName;
            // Called without a report object, so the map holds only the fixed heading-to-field
            // pairs.
            xdic map = GetExcelImportConfig();
            // Rows that have no order_sn after mapping are dropped.
            orders = this.ConvertExcelToJson(null, file_name, map, "交易单号,商户号,商户名称,户名,门店名称,终端号,提交时间,完成时间,完成日期,交易类型,交易账号,卡类型,所属银行,收支方向,原始金额,交易金额,手续费,补贴手续费,套餐手续费,实付金额,优惠金额,处理状态,订单号,渠道流水号,原因,原交易单号,备注,分期期数,计费周期,摘要信息,设备号,外卡交易标识,交易方式,交易时间,微信支付单号,商户订单号,交易场景,交易状态,交易金额(元),第三方单号,创建时间").FindAll(row => row.GetString("order_sn") != string.Empty);
            if (orders == null || orders.Count <= 0)
            {
                MsgBox.Show("文件格式可能不对?");
                return;
            }
            // A backtick before the first row's order_sn marks a 正禾支付 export. For that export,
            // every order_sn loses its last two characters after the backtick is stripped, so
            // `12345678 becomes 123456.
            if (orders.FirstOrDefault()?.GetString("order_sn").StartsWith("`") == true)
            {
                platform = "正禾支付";
            }
            foreach (xdic js in orders)
            {
                // An eight-character busdate in yyyyMMdd form is rewritten as yyyy-MM-dd, and
                // double spaces are then removed.
                if (js.ContainsKey("busdate") && js.GetString("busdate").Length == 8)
                    js["busdate"] = js.GetString("busdate").Substring(0, 4) + '-' + js.GetString("busdate").Substring(4, 2) + '-' + js.GetString("busdate").Substring(6, 2);
                js["busdate"] = js.GetString("busdate").Replace(@"  ","");
                if (js.GetString("order_sn").StartsWith("`"))
                    js["order_sn"] = js.GetString("order_sn").Substring(1);
                if (platform == "正禾支付")
                    js["order_sn"] = js.GetString("order_sn").Substring(0, js.GetString("order_sn").Length - 2);
                if (js.GetString("online_sn").StartsWith("`"))
                    js["online_sn"] = js.GetString("online_sn").Substring(1);
                // Defaults fill in the columns the SQL needs: status becomes 1, a null payment
                // becomes empty, a null online_sn falls back to order_sn, and a null income or
                // sum_fee becomes 0.
                js["status"] = "1";
                js["payment"] = js["payment"] ?? "";
                js["online_sn"] = js["online_sn"] ?? js["order_sn"];
                js["income"] = js["income"] ?? 0;
                js["sum_fee"] = js["sum_fee"] ?? 0;
            }
            // Keeps a row when 处理状态 is 处理成功, 交易状态 is 买家已支付 or 成功, or 交易状态码描述 is 交易成功. The negated
            // chain of inequalities is equivalent to any one of these equalities holding.
            var success_order = orders.FindAll(row => !(row.GetString("处理状态") != "处理成功" && row.GetString("交易状态") != "买家已支付" && row.GetString("交易状态码描述") != "交易成功") || row.GetString("交易状态") == "成功");

            // Builds MariaDB SQL from the successful rows, with order_sn as the key, writing only
            // the listed columns.
            ls_sql = ForestJson.to_sql(success_order, "order_sn", "dbms=mariadb", "busdate,order_sn,online_sn,payment,sum_paid,sum_fee,income,status");

            if (ls_sql.Length > 10)
            {
                // This is the same temp\dzd.txt as the statement download, so an import overwrites
                // the last downloaded batch file.
                File.WriteAllText(Jalmevik.NoName.ApplicationPath + @"\temp\dzd.txt", ls_sql);
                if (!zg.ExecuteSQLTransaction(ls_sql))
                {
                    MsgBox.ShowError("对帐单下载失败：" + zg.ErrorMessage);
                }
                else
                {
                    MsgBox.Show("对帐单下载成功！");
                    decimal successMoney = orders.Sum(row => row.GetDecimal("sum_paid"));
                    xdic qs = new xdic();
                    // The follow-up query runs from the earliest to the latest busdate of all
                    // imported rows, including rows filtered out as unsuccessful.
                    qs["startdate"] = orders.Min(row => row.GetDateTime("busdate")).ToString("yyyy-MM-dd");
                    qs["enddate"] = orders.Max(row => row.GetDateTime("busdate")).ToString("yyyy-MM-dd");
                    this.ue_query(qs, null, true);
                }
            }

        }

        /// <summary>
        /// Builds a map from Excel column heading to field name. The detail-band column titles of
        /// the given report object go in first, with full-width and ASCII spaces removed. The fixed
        /// headings are added only where no title already claims them, so a report title overrides
        /// a fixed pair. Several headings map to the same field, so files with different headings
        /// still fill busdate, order_sn, online_sn, payment, sum_paid, sum_fee and income.
        /// </summary>
        public override xdic GetExcelImportConfig(n_dwobject dwo = null)
        {
            xdic map = new xdic();
            string ls_name = string.Empty;
            int pos = 0;

            foreach (xdic js in dwo?.config ?? new List<xdic>())
            {
                if (js.GetString("band") != "detail") continue;
                if (js.GetString("type") != "column") continue;
                if (js.GetString("colTitle") == string.Empty) continue;
                

                ls_name = js.GetString("colTitle").Replace(@"　", "");
                pos = ls_name.IndexOf(" ");
                while(pos >= 0)
                {
                    ls_name = ls_name.Replace(" ", "");
                    pos = ls_name.IndexOf(" ");
                }
                if (ls_name == string.Empty) continue;
                map[ls_name] = js.GetString("name");
            }
            xdic hard_map = new xdic{
                {"交易日期","busdate"},
                {"提交时间","busdate"},
                {"交易时间","busdate"},
                {"记账日期","busdate"},
                {"创建时间","busdate"},
                {"交易发起时间","busdate"},
                {"订单号","order_sn"},
                {"第三方单号","order_sn"},
                {"第三方订单号","order_sn"},
                {"服务商凭证号","order_sn"},
                {"商户订单号","order_sn"},
                {"流水号","online_sn"},
                {"微信支付单号","online_sn"},
                {"交易类型","payment"},
                {"交易方式","payment"},
                {"订单金额","sum_paid"},
                {"交易金额","sum_paid"},
                {"交易金额(元)","sum_paid"},
                {"收单手续费","sum_fee"},
                {"手续费","sum_fee"},
                {"结算金额","income"},
            };

            ls_name = Program.GetSystemConfig("weixin", "message", "");


            foreach (var item in hard_map)
            {
                if (map.ContainsKey(item.Key))
                    continue;
                map[item.Key] = item.Value;
            }
            return map;
        }


    }
}
