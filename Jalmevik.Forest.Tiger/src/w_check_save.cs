/*
 * Provides a stock-count closing report window. The user picks a closing date and queries
 * sell_data rows for departments of the organisation configured under 'MS' that have no count
 * saved yet. A button writes the listed rows into check_stock_cur in one transaction. The date
 * picker keeps the field ibusdate current, and ue_query, AddOtherCondition and the closing button
 * all read it. OnLoad fills the hidden dw_4 grid with commodity categories of one code length, and
 * RightMenuClicked turns the ticked ones into a sort filter. AddCondition turns each query-window
 * field into a SQL fragment after escaping its value with SqlText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using g;

namespace Jalmevik.Forest.Tiger
{
    internal class w_check_save : w_basic_zgreport
    {
        /// <summary>
        /// Created in SetFormLayout, so it stays null until the layout has been built.
        /// </summary>
        DateTimePicker dp = null;
        /// <summary>
        /// The closing date. It starts as today and changes only when the picker's text parses, so
        /// a failed parse leaves the previous date in place.
        /// </summary>
        DateTime ibusdate = DateTime.Today;
        /// <summary>
        /// Length of the category codes listed in dw_4 and compared in the sort filter. OnLoad sets
        /// it from configuration, and it stays 1 when that setting has no usable comma.
        /// </summary>
        int li_sortlen = 1;

        public w_check_save()
        {
            List<xdic> xs_sybase;
            List<xdic> dic1 = new List<xdic>();
            // Registers the sortjb option for this window: a listbox with three level choices,
            // defaulting to the first level, which OnLoad reads to pick which part of the SORT_FJ
            // setting to use.
            dic1.Add(new xdic("code", "sortjb", "title", "多类别选择显示级别", "type", "listbox", "value", "一级\t一级/二级\t二级", "default", "一级", "tips", "查询窗口中选择多类别按钮时,弹出可选择的类别级别!"));
            xs_sybase = dic1;
            (this.appconfig[this.ClassName]as xdic)["ApplicationConfig"] = xs_sybase;
        }
        //SQL字符串转义
        private static string SqlText(string value)
        {
            // Null or empty input is returned unchanged. Otherwise backslashes are doubled first
            // and single quotes second, so O'Brien becomes O''Brien and a\b becomes a\\b.
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        //重载界面设计
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            //日期标签
            Label lab_date = new Label();
            // The label, picker and button are placed to the right of QuickBox. Each position is
            // computed from the control placed before it, so they must be created in this order.
            panel1.Controls.Add(lab_date);
            //设置标签的字体
            lab_date.AutoSize = true;
            lab_date.Font = new Font("宋体", 12F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, ((Byte)(134)));
            //设置标签的字体背景的颜色
            lab_date.ForeColor = Color.FromArgb(192, 0, 0);
            //设置高和宽
            lab_date.Size = new Size(93, 16);
            //设置位置
            lab_date.Location = new Point(QuickBox.Location.X + QuickBox.Width + 20, this.label1.Location.Y);
            lab_date.Name = "lab_date";
            lab_date.TabIndex = 7;
            lab_date.Text = "扎帐日期：";
            lab_date.TextAlign = ContentAlignment.MiddleRight;
            dp = CreateDateTimePicker();
            dp.Parent = panel1;
            dp.Height = 24;
            dp.BringToFront();
            // Bottom-aligned with QuickBox, and starting 4 pixels inside the label's right edge.
            dp.Location = new Point(lab_date.Location.X + lab_date.Width - 4, QuickBox.Bottom - dp.Height);
            dp.ValueChanged += new EventHandler(dp_ValueChanged);
            //盘点扎帐按钮
            Button butDo = new Button();
            panel1.Controls.Add(butDo);
            butDo.Size = new Size(75, 24);
            butDo.Location = new Point(dp.Location.X + dp.Width + 5, QuickBox.Bottom - butDo.Height);
            butDo.Name = "butDo";
            butDo.TabIndex = 14;
            butDo.Text = "盘点扎帐";
            // Clicking runs the stock-count closing in button1_Click.
            butDo.Click += new EventHandler(this.button1_Click);
            butDo.UseVisualStyleBackColor = true;
        }
        //重置界面
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Replaces whatever the base class put in panelTree with the category grid dw_4 and a
            // button panel whose "查询数据" button is handled in RightMenuClicked.
            panelTree.Controls.Clear();
            this.dw_4.Parent = this.panelTree;
            this.dw_4.Dock = DockStyle.Top;
            this.dw_4.BringToFront();
            this.dw_4.Height=this.panelTree.Height-100;
            this.dw_4.Width = this.panelTree.Width - 5;
            this.dw_4.Location=new Point(5,QuickBox.Bottom+20);
            this.dw_4.Visible = true;
            // Added to RemoveObjectList, presumably so the base window handles dw_4 apart from its
            // own report objects.
            RemoveObjectList += ",dw_4,";
            Panel panelHButton = CreateHButtonPanel("查询数据", 5, 70);
            panelTree.Controls.Add(panelHButton);
            panelHButton.Location = new Point(100, panelTree.Height - 80);
            panelTree.Visible = false;

            this.dw_4.LibraryList = this.is_LibraryList;
            this.dw_4.DataWindowObject = "dw_comm_sort_choose";
            this.dw_4.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
            // An empty sortjb setting counts as the first level. Only the exact first-level text
            // gives -1; both other choices give +1.
            string s = GetWindowConfig("sortjb", "message", "") == string.Empty ? "一级" : GetWindowConfig("sortjb", "message", "");
            int modvalue = s == "一级" ? -1 : 1;
            string scantype = GetWindowConfig("w_sys_sort_set", "SORT_FJ", "message", "");
            if (scantype == string.Empty || scantype.Length < 1)
            {
                li_sortlen = 2;
            }
            else
            {
                // SORT_FJ is read as "a,b" level lengths. For "1,3", IndexOf gives 1. The first
                // level takes the character at 0, giving 1, and the other choices take the
                // character at 2, giving 3. Only one digit is read, and a value with no comma, or
                // one starting with a comma, leaves li_sortlen unchanged.
                if (scantype.IndexOf(",") > 0)//如果类别级次定义为1,3的话
                {
                    scantype = scantype.Substring(scantype.IndexOf(",") + modvalue, 1);
                    this.li_sortlen = int.Parse(scantype);
                }
            }

            // Each category starts with ifchoosed = 0. RightMenuClicked later collects the rows
            // the user set to 1.
            string sql = string.Format("select 0 as ifchoosed,code,concat('[',code,']',name) as name from comm_sort where length(code) ={0} order by code", this.li_sortlen);
            List<xdic> xs_sybase = zg.GetSQLJSon(sql) as List<xdic>;
            this.dw_4.SetRedrawOff();
            this.dw_4.Reset();
            this.dw_4.ImportJson(xs_sybase);
            this.dw_4.SetRedrawOn();
            this.dw_4.Visible = false;
            ue_resize();
        }
        //选择日期
        void dp_ValueChanged(object sender, EventArgs e)
        {
            string dt = string.Empty;

            try
            {
                // The picker's text uses Chinese year, month and day markers. The first two become
                // dashes and the day marker is dropped, so DateTime.Parse receives a
                // year-month-day string.
                dt = this.dp.Text.Replace("年", "-").Replace("月", "-").Replace("日", "");
                this.ibusdate = DateTime.Parse(dt);
            }
            catch (Exception ex)
            {
                // On failure the message is shown and ibusdate keeps its earlier value.
                MsgBox.ShowError(ex.Message);
            }
        }
        //初始化
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "sell_data";
            is_query_window = "dw_check_save_query";
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_check_save";
            // Limits the report to the commodity natures listed here, appended to whatever SQL the
            // report object already has.
            this.dw_report.is_sql = base_function.gf_add_where(this.dw_report.is_sql, " and commodity.nature in ('单品','散货','散货进货码','产成品','服装商品明细') ");
        }
        //重载检索
        public override bool ue_query()
        {
            DateTime dt = this.ibusdate;
            // Queries are refused for closing dates before the cutoff written here; button1_Click
            // applies the same cutoff.
            if (dt < new DateTime(2015, 1, 1))
            {
                MessageBox.Show("请输入正确的盘点日期！");
                return false;
            }
            return base.ue_query();
        }
        //检索的其他条件
        public override string AddOtherCondition(xdic dic)
        {
            DateTime dt = this.ibusdate;
            // Keeps rows whose accdate is before the closing date, or is null, and whose
            // department belongs to the organ named by system_config code 'MS'. It also drops any
            // department and code pair already in check_stock_cur for this corpid, so rows closed
            // earlier no longer show up.
            string ls_filterit = string.Format(@" and (sell_data.accdate<'{0}' or sell_data.accdate is null) 
				and sell_data.depart in (select sys_depart.code from sys_depart,system_config where system_config.code='MS' and sys_depart.organ_code=system_config.message)
				and not exists(select 1 from check_stock_cur where check_stock_cur.corpid='{1}'
					and check_stock_cur.depart=sell_data.depart and check_stock_cur.code=sell_data.code) ", dt.ToString("yyyy-MM-dd"), SYS.corpid);

            return ls_filterit;
        }
        //盘点扎帐
        private void button1_Click(object sender, EventArgs e)
        {
            // Local variable hiding the field. Its starting value is overwritten straight away by
            // the field's value.
            DateTime ibusdate = new DateTime(2000, 1, 1);
            StringBuilder sb_sql1 = new StringBuilder();
            StringBuilder sb_sql2 = new StringBuilder();
            string ls_sql;
            string ls_corpid = SYS.corpid;

            ibusdate = this.ibusdate;
            if (ibusdate < new DateTime(2015, 1, 1))
            {
                MessageBox.Show("请输入正确的盘点日期！");
                return;
            }

            int rownum = 1;
            this.dw_report.SetRedrawOff();
            try
            {
                u_infobox.setinfo("正在进行盘点扎帐...");
                rownum = 1;
                // DataWindow rows are numbered from 1, so the loop runs 1..RowCount inclusive.
                while (rownum <= this.dw_report.RowCount)
                {
                    string ls_depart = this.dw_report.GetItemString(rownum, "depart");
                    string ls_commcode = this.dw_report.GetItemString(rownum, "code");
                    double ldc_stockamount = this.dw_report.GetItemDouble(rownum, "amount");
                    double ldc_cost = this.dw_report.GetItemDouble(rownum, "sum_cost");
                    double ldc_price = this.dw_report.GetItemDouble(rownum, "sum_price");
                    double ldc_costprice = this.dw_report.GetItemDouble(rownum, "costprice");
                    double ldc_sellprice = this.dw_report.GetItemDouble(rownum, "price");
                    
                    // Rows without a department or commodity code are skipped without writing a
                    // tuple.
                    if (ls_depart == string.Empty || ls_commcode == string.Empty)
                    {
                        rownum++;
                        continue;
                    }

                    // Tuple order matches the column list below. Amount and cost price use 4
                    // decimals, price columns use 2, and sum_cost uses default formatting.
                    // dif_amou is written as 0 minus the amount, so an amount of 12.5 gives -12.5.
                    // kd gets a fresh uuid() on each row.
                    ls_sql = string.Format("('{0}','{1}','{2}','{3}',{4},{5},{6},{7},{8},0 - {4},uuid())", ls_corpid, ibusdate.ToString("yyyy-MM-dd"), SqlText(ls_depart), SqlText(ls_commcode), ldc_stockamount.ToString("0.0000"),
                        ldc_cost.ToString(), ldc_price.ToString("0.00"), ldc_costprice.ToString("0.0000"), ldc_sellprice.ToString("0.00"));
                    // A comma goes before every tuple except the first one written, so rows
                    // skipped for an empty depart or code leave no stray comma.
                    if (sb_sql1.Length > 0)
                        sb_sql1.Append(",");
                    sb_sql1.Append(ls_sql).Append("\n");

                    rownum++;
                }

                // "replace into" overwrites any existing check_stock_cur row with the same key
                // instead of failing on it.
                ls_sql = "replace into check_stock_cur(corpid,busdate,depart,code,stock_amou,stock_sum,stock_price,costprice,price,dif_amou,kd) values"
                    + sb_sql1.ToString()+";\r\n";
                sb_sql2.AppendLine(ls_sql);

                // Overwrites the stock columns from shop_stock for every check_stock_cur row with
                // this busdate, not only the rows just written, and only where a matching
                // shop_stock row exists.
                ls_sql = string.Format(@"update check_stock_cur inner join shop_stock on shop_stock.code=check_stock_cur.code and shop_stock.depart=check_stock_cur.depart
							set check_stock_cur.stock_amou=shop_stock.amount,check_stock_cur.stock_sum=shop_stock.sum_cost,check_stock_cur.stock_price=shop_stock.sum_price
						where check_stock_cur.busdate='{0}';", ibusdate.ToString("yyyy-MM-dd"));
                sb_sql2.AppendLine(ls_sql);

                // Copies each commodity's provider onto all of this date's rows.
                ls_sql = string.Format(@"update check_stock_cur inner join commodity on check_stock_cur.code=commodity.code 
							set check_stock_cur.provider=commodity.provider
						where check_stock_cur.busdate='{0}';", ibusdate.ToString("yyyy-MM-dd"));
                sb_sql2.AppendLine(ls_sql);

                try
                {
                    // The replace and both updates run as one SQL text in one transaction call. If
                    // it reports failure, the error is shown and the report is left as it was.
                    if (!zg.ExecuteSQLTransaction(sb_sql2.ToString()))
                    {
                        MessageBox.Show("扎帐失败:" + zg.ErrorMessage);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MsgBox.Show("订单生成失败:" + ex.Message);
                    return;
                }
                this.dw_report.Reset();
                // After success the report is cleared and one blank row is inserted.
                this.dw_report.InsertRow(0);
                MessageBox.Show("扎帐成功!");
            }
            catch { }
            finally
            {
                // Runs on every exit, including the early returns, so the info text is cleared and
                // redrawing resumes.
                u_infobox.setinfo("");
                this.dw_report.SetRedrawOn();
            }
        }
        /// <summary>
        /// 后台检索,重载此检索条件
        /// </summary>
        /// <param name="ls_item"></param>
        /// <param name="ls_value"></param>
        /// <returns></returns>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_cond_sql = "";
            string sql = string.Empty;
            string s = string.Empty;
            string s1 = string.Empty;

            // An empty value adds only blanks to the WHERE clause.
            if (ls_value.ToString() == string.Empty)
                return "   ";

            // Escaping runs before every branch, so each value below is already quoted safely for
            // the string literals.
            ls_value = SqlText(ls_value);

            switch (ls_item)
            {
                case "code":
                    // A numeric value of 8 or more characters is tried as a barcode suffix first.
                    // The count query returns text, and text starting with "0" means no barcode
                    // matched, so the code is used as a prefix instead.
                    if (ls_value.Length >= 8 && base_function.IsNumber(ls_value))
                    {
                        sql = string.Format("select count(*) from comm_barcode where barcode like '%{0}'", ls_value);
                        s1 = zg.GetSQLResult(sql);
                        if (!s1.StartsWith("0"))
                        {
                            ls_cond_sql = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity.code) ", ls_value);
                        }
                        else
                        {
                            ls_cond_sql = string.Format(" and commodity.code like '{0}%' ", ls_value);
                        }
                    }
                    else
                    {
                        // A long comma list such as "A001,A002" becomes 'A001','A002' and matches
                        // either commodity codes or exact barcodes. One leading or trailing comma
                        // is trimmed first so no empty item appears.
                        if (ls_value.Length >= 16 && ls_value.IndexOf(",") > 0)
                        {
                            if (ls_value.StartsWith(",")) ls_value = ls_value.Substring(1);
                            if (ls_value.EndsWith(",")) ls_value = ls_value.Substring(0, ls_value.Length - 1);
                            ls_value = ls_value.Replace(",", "','");
                            ls_value = "'" + ls_value + "'";
                            ls_cond_sql = string.Format(" and (commodity.code in ("+ ls_value +") or commodity.code in (select code from comm_barcode where barcode in ("+ ls_value +"))) ");
                        }
                        else
                        {
                            ls_cond_sql = string.Format(" and commodity.code like '{0}%' ", ls_value);
                        }
                    }
                
                    break;
                case "barcode":
                    // Barcodes match by suffix, so a shortened tail of the barcode is enough.
                    ls_cond_sql = string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity.code) ", ls_value);
                    break;
                case "name":
                    ls_cond_sql = string.Format(" and commodity.name like '%{0}%' ", ls_value);
                    break;
                case "provider":
                    // "p1,p2" becomes 'p1','p2' for an exact IN match on provider.
                    string[] ss = ls_value.Split(',');
                    s = "'" + string.Join("','", ss) + "'";
                    ls_cond_sql = string.Format(" and commodity.provider in ({0}) ", s);
                    break;
                case "depart":
                    ls_cond_sql = string.Format(" and sell_data.depart like '{0}%' ", ls_value);
                    break;
                case "organ":
                    ls_cond_sql = string.Format(" and sell_data.organ like '{0}%' ", ls_value);
                    break;
                case "sort":
                    // Each non-blank item becomes a prefix match joined with "or". For "01,,02"
                    // this gives (commodity.sort like '01%' or commodity.sort like '02%').
                    if(ls_value.IndexOf(",") >= 0){
                        string[] s_0 = ls_value.Split(',');
                        s = string.Empty;
                        foreach (string item in s_0)
			            {
                            if (item.Trim() == string.Empty) continue;
                            if(s != string.Empty) s += " or ";
                            s += string.Format(" commodity.sort like '{0}%' ", item);
			            }
                        ls_cond_sql = " and (" + s + ") ";
                    }else
                        ls_cond_sql = string.Format(" and commodity.sort like '{0}%' ", ls_value);
                    break;
                default:
                    // Field names not listed here add no condition.
                    ls_cond_sql = "  ";
                    break;
            }
            return ls_cond_sql;
        }
        /// <summary>
        /// 重载表格样式
        /// </summary>
        public override bool ue_refresh()
        {
            bool lb_return = false;
            lb_return = base.ue_refresh();
            if (this.dw_4 != null && this.dw_4.DataWindowObject != string.Empty && this.dw_4.IsValid)
                this.dw_4.Modify("DataWindow.Readonly=no");
            return lb_return;
        }
        /// <summary>
        /// 重载查询按钮响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string menuName = string.Empty;
            List<xdic> dt_json = null;
            string sortcode = string.Empty;
            string ls_sort_cond = string.Empty;
            //从发送者中取得名称
            if (sender is Button)
            {
                // Only Button senders give a name. Other senders fall to the default branch and
                // are passed to the base class.
                menuName = (sender as Button).Text;
            }
            //菜单处理
            switch (menuName)
            {
                case "查询数据":
                    // Codes of ticked rows are joined with a trailing comma, for example "01,03,".
                    // If nothing is ticked, no query is run.
                    dt_json = this.dw_4.ExportJson(1, this.dw_4.RowCount, "", "");
                    foreach (xdic dic in dt_json)
                    {
                        if (dic.GetInt32("ifchoosed") == 1)
                            sortcode = sortcode + Convert.ToString(dic["code"]) + ",";
                    }
                    if (sortcode == string.Empty || sortcode.Length < 1)
                        return;
                    // Reverses the usual LIKE: the ticked list is the text and each commodity's
                    // sort prefix is the pattern. With li_sortlen 2 and sort "0305", the pattern
                    // '%03,%' matches "01,03,", so the commodity is kept.
                    ls_sort_cond = string.Format("'{0}' like concat('%',substring(commodity.sort,1,{1}),',%')", sortcode, this.li_sortlen);
                    this.ue_query(ls_sort_cond, null, true);
                    break;
                default:
                    base.RightMenuClicked(sender,e);
                    break;
            }
        }
    }
}
