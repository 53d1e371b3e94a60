/*
 * Report over sell_waste_day with three modes chosen by radio button: 库存成本调整, 销售成本调整 and 库存调差漏扣.
 * The mode is sent to the query as type, and on the 生成扣补单 button it picks the generator. The first
 * mode rewrites the grid into t_commwk under the first row's id and calls
 * up_bill_generate_costadjust. The other two group the chosen rows into sales cost adjustment
 * bills, write them to costadjust_fath and costadjust_chi in one transaction, and open them in
 * w_bill_sellcost_adjust.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using g;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_commwk : w_basic_zgreport
    {
        /// <summary>
        /// Mode text; it must equal a radio caption and a case label in RightMenuClicked.
        /// </summary>
        public string is_type = "库存成本调整";
        /// <summary>
        /// Filled lazily from row 1 and kept between clicks; only the 库存成本调整 branch reads it again.
        /// </summary>
        public string is_id = string.Empty;
        public w_repo_commwk()
        {
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            QuickBox.Visible = false;
            label1.Visible = false;
            GroupBox groupbox1 = CreateHRedioBox("库存成本调整,销售成本调整,库存调差漏扣", "库存成本调整", 10);
            panel1.Controls.Add(groupbox1);
            groupbox1.Location = new Point(20, (panel1.Height - groupbox1.Height) / 2);
            groupbox1.Text = "查询方式";
            // The button caption is the menu key compared in RightMenuClicked.
            Panel pb = CreateHButtonPanel("生成扣补单", 5, 0);
            panel1.Controls.Add(pb);
            pb.BringToFront();
            pb.Location = new Point(groupbox1.Right + 20, 12);
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "sell_waste_day";
            is_query_window = "dw_repo_commwk_query";
            dw_report.DataWindowObject = "dw_repo_commwk";
        }
        public override bool ue_refresh()
        {
            if (!base.ue_refresh()) return false;
            // The grid is made editable after refresh and after each retrieve so rows can be
            // changed before bills are generated.
            dw_report.Modify("datawindow.Readonly='no'");
            return true;
        }
        public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
        {
            base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
            dw_report.Modify("datawindow.Readonly='no'");
            return true;
        }
        public override bool ModifyQueryData(xdic obj = null)
        {
            if (obj == null) obj = new xdic();
            base.ModifyQueryData(obj);
            // Tells the query which mode's rows to return.
            obj["type"] = is_type;
            return true;
        }
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            #region 右键菜单
            string menu = string.Empty, sql = string.Empty, gZGRET_row = string.Empty;
            StringBuilder sbSql = new StringBuilder();
            string id = string.Empty;
            string costProc = "bill_004";
            string bill_num = string.Empty;
            List<xdic> fath = new List<xdic>();
            List<xdic> chis = new List<xdic>();
            List<xdic> itemRows = null;
            if (sender is Button)
            {
                Button btn = sender as Button;
                menu = btn.Text;
            }

            // An empty report returns before anything else, including the base menu handling.
            if (dw_report.RowCount < 1) return;

            if(is_id == string.Empty) is_id = dw_report.IsItemNull(1, "id") ? string.Empty : dw_report.GetItemString(1, "id");
            if (is_id == string.Empty) return;

            if (menu != "生成扣补单")
            {
                base.RightMenuClicked(sender, e);
            }
            else
            {
                switch (is_type)
                {
                    case "库存成本调整":
                        this.is_id = dw_report.IsItemNull(1, "id") ? string.Empty : dw_report.GetItemString(1, "id");
                        // Fetches the T_COMMWK column names as one comma-terminated string;
                        // newlines are stripped so it can serve as the column list for to_sql.
                        sql = "select concat(name,',') from syscolumns where tbname='T_COMMWK'";
                        gZGRET_row = zg.GetSQLResult(sql).Replace("\r\n", "").Replace("\n", "");
                        // Delete and replace for the same id run in one transaction, so t_commwk
                        // ends up holding exactly the grid's rows for that id.
                        sql = string.Format(@"delete from t_commwk where id='{0}';", is_id.Replace("'", "''"));
                        sbSql.Append(sql);
                        sql = ForestJson.to_sql(dw_report.ToJson(1, dw_report.RowCount), "t_commwk", "replace", gZGRET_row);
                        sbSql.Append(sql);
                        // An insert statement shorter than 10 characters means no rows were
                        // produced, so nothing is executed.
                        if (sql.Length < 10) return;
                        if (zg.ExecuteSQLTransaction(sbSql.ToString()))
                        {
                        }
                        else return;
                        // Quotes in the id and operator are doubled; a null op_name becomes an
                        // empty string.
                        sql = string.Format(@"execute up_bill_generate_costadjust '','','','','{0}','{1}'", is_id.Replace("'", "''"), (op_name ?? string.Empty).Replace("'", "''"));
                        Clipboard.SetText(sql);
                        gZGRET_row = zg.GetProcResult(sql);
                        MsgBox.Show("数据生成成功，请在成本调整单中查询！");
                        return;
                    case "销售成本调整":
                    case "库存调差漏扣":
                        u_infobox.setinfo("正在生成票据...");
                       
                        // Bill number prefix = organ_code without its first two characters + the
                        // first two characters of the bill_004 config message; the code throws if
                        // the organ code is too short.
                        bill_num = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(costProc, "message"), 2);

                        // Takes only chosen rows whose sum_cost exceeds amount × spec_costprice:
                        // sum_cost 120 with amount 10 and spec_costprice 11 (110) is taken, while
                        // 100 is not.
                        itemRows = dw_report.ExportJson(1, dw_report.RowCount, "ifchoosed=1 and (sum_cost - amount * spec_costprice > 0)", "");
                        if (itemRows == null || itemRows.Count <= 0)
                        {
                            MessageBox.Show("没有满足条件的行!");
                            u_infobox.setinfo("");
                            return;
                        }

                        // One bill per distinct combination of provider, contract, depart, billid,
                        // acctype and the two dates; rows that differ in any of these go to
                        // separate bills.
                        foreach (var item in itemRows.GroupBy(row => new Tuple<string, string, string, string, string, DateTime, DateTime>(
                                                                    row.GetString("provider"),
                                                                    row.GetString("contractid"),
                                                                    row.GetString("depart"),
                                                                    row.GetString("billid"),
                                                                    row.GetString("acctype"),
                                                                    row.GetDateTime("startdate"),
                                                                    row.GetDateTime("enddate"))))
                        {
                            // One server bill number per group. A failure returns before any SQL
                            // is executed, so no bill rows are written.
                            id = zg.GetServerBillid(SYS.corpid, costProc, bill_num);
                            if (id == string.Empty)
                            {
                                MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                                u_infobox.setinfo("");
                                return;
                            }
                            xdic head = new xdic();
                            head["corpid"] = SYS.corpid;
                            head["id"] = id;
                            // busdate is today. acctype comes from the group key, while the detail
                            // rows below are set to A.
                            head["busdate"] = DateTime.Today;
                            head["provider"] = item.Key.Item1;
                            head["contractid"] = item.Key.Item2;    //合同
                            head["export"] = item.Key.Item3;        //depart保存到export
                            head["sourceid"] = item.Key.Item4;     //billid 原单号
                            head["acctype"] = item.Key.Item5;
                            head["startdate"] = item.Key.Item6;
                            head["enddate"] = item.Key.Item7;
                            head["operator"] = op_name;
                            head["jyfs"] = "经销";
                            head["acc"] = 1;
                            head["bill_type"] = "销售成本调整单";
                            head["remark"] = head.GetString("sourceid") + "自动生成!";
                            head["organ_code"] = SYS.organ_code;
                            // Members are picked again from the rows of this group only, so each
                            // detail row goes to exactly one bill.
                            List<xdic> itemRow = itemRows.FindAll(row => item.Contains(row)
                                        && row.GetString("provider") == head.GetString("provider")
                                        && row.GetString("contractid") == head.GetString("contractid")
                                        && row.GetString("depart") == head.GetString("export")
                                        && row.GetString("billid") == head.GetString("sourceid")
                                        && row.GetDateTime("startdate") == head.GetDateTime("startdate")
                                        && row.GetDateTime("enddate") == head.GetDateTime("enddate"));
                            if (itemRow != null && itemRow.Count > 0)
                            {
                                // Detail rows are changed in place: stock_amou copies amount,
                                // cost_new takes spec_costprice, and each row gets a fresh
                                // lowercase GUID as kd.
                                foreach (xdic dic in itemRow)
                                {
                                    dic["corpid"] = SYS.corpid;
                                    dic["id"] = id;
                                    dic["barcode"] = dic.GetString("main_barcode");
                                    dic["acceptid"] = "ALL";
                                    dic["stock_amou"] = dic["amount"];
                                    dic["kd"] = base_function.GenerateGUID().ToLower();
                                    dic["tick"] = 100;
                                    dic["cost_new"] = dic["spec_costprice"];
                                    dic["acctype"] = "A";
                                    dic["jyfs"] = "经销";
                                }
                                chis.AddRange(itemRow);
                                fath.Add(head);
                            }
                        }
                        // Head and detail inserts are built with explicit column lists and joined
                        // into one script for a single transaction.
                        sql = ForestJson.to_sql(fath, "costadjust_fath", "", "corpid,id,startdate,enddate,provider,contractid,billid,sourceid,organ,export,busdate,operator,remark,acctype,jyfs,acc,organ_code,bill_type");
                        sbSql.AppendLine(sql);
                        sql = ForestJson.to_sql(chis, "costadjust_chi", "", "corpid,id,code,barcode,acceptid,provider,stock_amou,amount,costprice,spec_costprice,price,contractid,acctype,jyfs,tax,cost_new,kd,tick");
                        sbSql.AppendLine(sql);

                        try
                        {
                            // When no group produced a bill, nothing is executed and no message is
                            // shown.
                            if (fath.Count > 0)
                            {
                                if (!zg.ExecuteSQLTransaction(sbSql.ToString()))
                                {
                                    MsgBox.ShowError(zg.ErrorMessage);
                                    return;
                                }
                                else
                                {
                                    // bill_num is reused as a quoted id list: ids X1 and X2 give
                                    // 'X1','X2', which filters the opened window to the new bills.
                                    bill_num = "'" + string.Join("','", fath.Select(row => row.GetString("id")).ToArray()) + "'";
                                    MsgBox.Show("票据生成成功!");
                                    sql = string.Format(" and costadjust_fath.id in ({0}) ", bill_num);
                                    this.OpenChildWindow("w_bill_sellcost_adjust", "M", "", sql);
                                }
                            }
                        }
                        finally
                        {
                            // Also runs on the early return after a failed transaction.
                            u_infobox.setinfo("");
                        }
                        break;
                    default:
                        base.RightMenuClicked(sender, e);
                        break;
                }
            }
            #endregion
        }

        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string selectName;
            RadioButton rdButton = sender as RadioButton;
            if (rdButton != null && rdButton.Checked)
            {
                selectName = (sender as RadioButton).Text;
                dw_report.SetRedrawOff();
                // Rows are cleared only when the mode actually changes, because each mode's rows
                // feed a different generator.
                if (selectName != is_type) dw_report.Reset();
                dw_report.SetRedrawOn();
                is_type = selectName;
            }
        }
    }
}
