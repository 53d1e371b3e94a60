/*
 * Provider settlement-bill window built on w_bill_balance. The constructor registers the window
 * options and the default print filter and detail sort, and the overrides add query conditions, a
 * per-provider print template and print-field filling. The "开始付款" button and its handler turn
 * chosen, verified bills into pay_record rows in one transaction. Provider lookups read dw_1's
 * current row. After verify or cancel, dw_2 is rebuilt by replaying dw_tree_RowNumberFocusChanged
 * with IsAppEvent set, and that handler re-sorts dw_2 by iSort. ue_print changes is_print_id only
 * for the length of one call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using g;
using Sybase.DataWindow;
using System.Diagnostics;
using System.Security.Cryptography;
namespace Jalmevik.Forest.Tiger
{
    #region 去掉COM接口的方法和属性
#pragma warning disable 0108,0114,0465,0467,0628,0649,0659,0661
    #endregion
    class w_bill_balance_prov : w_bill_balance
    {

        public w_bill_balance_prov()
        {
            // Keeps detail rows where reced_sum is nonzero or resu is 1; the "chi" branch of
            // SetFasetReportJson applies the same test to report rows.
            PrintFilter = "(reced_sum<>0 or resu=1)";
            // Default detail sort; ue_initializtion may replace it, and
            // dw_tree_RowNumberFocusChanged applies whichever value is current.
            dw_2.iSort = "state D,accountdate A,voucher A";

            List<xdic> systemconfig;
            // Each entry describes one window option: code, title, input type, "value" as
            // tab-separated text/value pairs joined by "/", and a default. ue_print and
            // GetWindowParm query BALAPRINT_JYFS through GetWindowConfig and compare the result
            // with "YES".
            List<xdic> SYS = new List<xdic>();
            SYS.Add(new xdic { { "code", "BALAPRINT_JYFS" }, { "title", "分经营方式打印" }, { "type", "checkbox" }, { "text", "结算单按经营方式分开打印" }, { "value", "结算单按经营方式分开打印\tYES/结算单按经营方式分开打印\tNO" }, { "default", "NO" }, { "tips", "结算单按经营方式分开打印!" } });
            SYS.Add(new xdic { { "code", "BalancefeeTime" }, { "title", "费用结算时间" }, { "type", "checkbox" }, { "text", "费用结算时间" }, { "value", "费用结算时间\tYES/费用结算时间\tNO" }, { "default", "NO" }, { "tips", "费用以结算金额为对象的按结算单开始结束时间一致" } });
            SYS.Add(new xdic { { "code", "remark" }, { "title", "备注" }, { "type", "text" }, { "value", "" }, { "default", "" } });
            systemconfig = SYS;
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = systemconfig;
        }
        /// <summary>
        /// 右键菜单
        /// </summary>
        /// <param name="as_menu"></param>
        /// <returns></returns>
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> listMenu = null;
            listMenu = base.CreateMenuList(as_menu);
            // A menu click has no Button sender, so RightMenuClicked passes this entry to the base
            // handler.
            xdic CustomMenu = new xdic { { "name", "m_ProviderInvoiceInfo" }, { "title", "上传电子发票" } };
            listMenu.Add(CustomMenu);
            return listMenu;
        }
        /// <summary>
        /// 设置表单界面
        /// </summary>
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The button text must match the "开始付款" case in RightMenuClicked, which switches on
            // the clicked Button's Text.
            Panel vPanel2 = CreateHButtonPanel("开始付款", 3, 0);
            this.splitContainer1.Panel2.Controls.Add(vPanel2);
            vPanel2.BringToFront();
            vPanel2.Location = new Point(10, 25);
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            // Limits the layout change to this exact class, so windows that derive from it keep
            // the base layout.
            if (ClassName == "w_bill_balance_prov")
            {
                if (dw_2.DataWindowObject == "dw_bill_balance_chi")
                {
                    dw_2.SetRedrawOff();
                    // When SYS_JSDD status is "1" and CenterID is empty, the second trailer band
                    // is shown (height 84) and rows are sorted by organ before date and voucher;
                    // otherwise the band is hidden. Redraw stays off so both changes repaint only
                    // once.
                    if (Program.GetSystemConfig("SYS_JSDD", "status", "") == "1" && CenterID == string.Empty)
                    {
                        dw_2.Modify("DataWindow.Trailer.2.Height=84");
                        dw_2.iSort = "state D,organ A,accountdate A,voucher A";
                    }
                    else
                    {
                        dw_2.Modify("DataWindow.Trailer.2.Height=0");
                    }
                    dw_2.SetRedrawOn();
                }
            }
        }
        /// <summary>
        /// 增加查询条件
        /// </summary>
        /// <param name="ls_item"></param>
        /// <param name="ls_value"></param>
        /// <returns></returns>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_where = string.Empty;
            string ls_proc = string.Empty;
            string sorg = string.Empty;

            // An empty value yields a whitespace-only fragment rather than a condition.
            if (ls_value.ToString() == string.Empty) return "   ";
            switch (ls_item)
            {
                case "billid":
                    // Quotes are doubled before embedding; matches settlement bills that have any
                    // child voucher containing the text.
                    ls_where = string.Format(" and balance_fath.id in (select id from balance_chi where balance_chi.voucher like '%{0}%') ", ls_value.Replace("'", "''")); break;
                case "jyfs":
                    ls_where = string.Format(" and balance_fath.provider in (select code from provider where jyfs like '%{0}%') ", ls_value.Replace("'", "''")); break;
                case "paystatu":
                    // Outstanding amount is SUM_BALA − SUM_FEE − SUM_PAY. "已付款" selects rows where
                    // it equals 0, and any other value selects nonzero rows. Example: 1000 − 50 −
                    // 950 = 0 counts as paid.
                    string ls_opr = " and (balance_fath.SUM_BALA - balance_fath.SUM_FEE - balance_fath.SUM_PAY) {0} 0 ";
                    string ls_statu = ls_value == "已付款" ? "=" : "<>";
                    ls_where = string.Format(ls_opr, ls_statu);
                    break;
                case "taxstatu":
                    // Only these two values produce a condition, based on whether any pay_record
                    // exists for the bill; other values return an empty string.
                    if (ls_value == "已开票" || ls_value == "未开票")
                    {
                        ls_where = string.Format(" and {0} exists(select 1 from pay_record where pay_record.balaid=balance_fath.id) ", ls_value == "未开票" ? " not " : "");
                    }
                    break;
                default:
                    ls_where = base.AddCondition(ls_item.ToString(), ls_value.ToString()); break;
            }
            return ls_where;
        }
        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="zg1"></param>
        /// <param name="as_billid"></param>
        /// <param name="ab_preview"></param>
        /// <param name="ab_contiue"></param>
        /// <param name="sPrint"></param>
        /// <returns></returns>
        public override bool ue_print(IForestConnection zg1, string as_billid, bool ab_preview, ref bool ab_contiue, object sPrint = null, string as_print_type = "", string as_cxfs = "")
        {
            // The current template id is saved so the finally block can restore it, and a swap for
            // one provider does not carry over to later prints.
            string ls_PrintId = is_print_id;
            bool b_res = false;
            string ls_jyfs = string.Empty;
            string ls_provider = string.Empty;
            int ll_row = 0;
            // Writes the current call stack to the console on every print.
            Console.WriteLine(new StackTrace(true));
            try
            {
                if (GetWindowConfig("BALAPRINT_JYFS", "message", "") == "YES" && ClassName == "w_bill_balance_prov")
                {
                    Sybase.DataWindow.DataWindowChild dwc = dw_1.GetChild("provider");
                    // Locates the bill in dw_1, takes its provider code, then reads that
                    // provider's jyfs from the provider drop-down child. If either lookup fails,
                    // ls_jyfs stays empty and the default template is kept.
                    ll_row = dw_1.FindRow("id='" + as_billid + "'", 1, dw_1.RowCount);
                    if (ll_row > 0)
                    {
                        ls_provider = (dw_1.IsItemNull(ll_row, "provider")) ? string.Empty : dw_1.GetItemString(ll_row, "provider");
                        ll_row = dwc.FindRow("code='" + ls_provider + "'", 1, dwc.RowCount);
                        if (ll_row > 0) ls_jyfs = dwc.GetItemString(ll_row, "jyfs");
                    }
                    switch (ls_jyfs)
                    {
                        // Only these two jyfs values switch to the w_bill_balance_lyprint
                        // template.
                        case "联营":
                        case "租赁":
                            is_print_id = "w_bill_balance_lyprint"; break;
                    }
                }
                //执行打印
                b_res = base.ue_print(zg1, as_billid, ab_preview, ref ab_contiue, sPrint, as_print_type, "");
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs even when the base print throws.
                is_print_id = ls_PrintId;
            }
            return b_res;
        }
        /// <summary>
        /// 右键菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void RightMenuClicked(object sender, System.EventArgs e)
        {
            string ls_type = string.Empty;
            string ls_where = string.Empty;
            xdic parent = new xdic();
            string lsfathid = string.Empty;
            StringBuilder strsql = new StringBuilder();
            string org_code = string.Empty;
            List<xdic> json = null;
            List<xdic> pbank = null;
            string as_order_code = string.Empty;
            List<xdic> Finance = null;
            // Only a Button sender sets ls_type; menu items and other senders reach the default
            // branch.
            if (sender is Button) ls_type = ((Button)sender).Text;
            switch (ls_type)
            {
                case "开始付款":
                    // Does nothing when the module file name is "shopex" (case-insensitive).
                    if (Jalmevik.NoName.ModuleFileName.ToLower() == "shopex") return;
                    org_code = Program.GetSystemConfig("SYS_FKDD", "status", "");
                    // When SYS_FKDD status is "1" and CenterID is empty, every verified row in
                    // dw_1 is taken; otherwise rows are limited to the current organ_code.
                    if (org_code == "1" && CenterID == string.Empty) Finance = dw_1.ExportJson(1, dw_1.RowCount, " (not isnull(verifier)) and verifier<>''", "");
                    else Finance = dw_1.ExportJson(1, dw_1.RowCount, " (not isnull(verifier)) and verifier<>''  and organ_code='" + SYS.organ_code + "' ", "");
                    // Builds a quoted IN list, e.g. ids A1 and B2 give ('A1','B2'); an empty
                    // selection gives ('').
                    org_code = "('" + string.Join("','", Finance.Select(row => row.GetString("id").Replace("'", "''"))) + "')";
                    ls_where = string.Format(" and balance_fath.id in {0} ", org_code);
                    // Re-queries through dw_1's own SQL, so amounts come from the database rather
                    // than from the grid.
                    ls_where = base_function.gf_add_where(dw_1.is_sql, ls_where);
                    Finance = zg.GetSQLJSon(ls_where) as List<xdic>;
                    // Offers only verified bills whose outstanding amount is nonzero.
                    List<xdic> Finance1 = Finance.FindAll(row => row.GetString("verifier") != string.Empty && row.GetDecimal("SUM_BALA") - row.GetDecimal("SUM_FEE") - row.GetDecimal("SUM_PAY") != 0);
                    parent["dataobject"] = "dw_balaid_choose";
                    parent["list"] = Finance1;
                    parent["chooseitem"] = "billid";
                    // The dialog receives the rows through Tag and hands back the edited list
                    // through Tag; rows marked ifchoosed=1 are processed.
                    w_basic_multiple_choose MultipleChoose = new w_basic_multiple_choose();
                    MultipleChoose.is_LibraryList = this.is_LibraryList;
                    MultipleChoose.is_corpid = SYS.corpid;
                    MultipleChoose.Tag = parent;
                    DialogResult li_find;
                    li_find = MultipleChoose.ShowDialog(); //显示相应窗口
                    if (li_find != DialogResult.OK) return;
                    Finance = MultipleChoose.Tag as List<xdic>;
                    if (Finance == null) return;
                    // Finds the highest existing payment id for this organ prefix (organ_code from
                    // its third character); with none, numbering starts at prefix + "FK000000".
                    ls_where = string.Format("select max(id) from pay_record where bill_type='付款记录单' and id like '{0}%' ", SYS.organ_code.Substring(2));
                    as_order_code = zg.GetString(ls_where);
                    if (as_order_code == string.Empty) as_order_code = SYS.organ_code.Substring(2) + "FK000000";
                    ls_where = "select corpid,organ,type,code,name,bank,corporation,account from sys_finance order by code";
                    pbank = zg.GetSQLJSon(ls_where) as List<xdic>;
                    foreach (xdic rs in Finance)
                    {
                        if (rs.GetInt32("ifchoosed") != 1) continue;
                        // Skips bills that already have an unverified pay_record, so a second run
                        // creates no duplicate pending payment and no treasurer stamp.
                        ls_where = string.Format("select 1 from pay_record where balaid='{0}' and ifnull(verifier,'')=''", rs.GetString("id").Replace("'", "''"));
                        org_code = zg.GetString(ls_where);
                        if (org_code != string.Empty)
                        {
                            continue;
                        }
                        // Sets treasurer and date only where none is recorded yet.
                        ls_where = string.Format("update balance_fath set treasurer='{1}',tre_date=now() where id='{0}' and ifnull(treasurer,'')='';", rs.GetString("id").Replace("'", "''"), op_name.Replace("'", "''"));
                        strsql.AppendLine(ls_where);

                        // Copies the provider's bank, account and bp into the payee fields when
                        // the provider exists.
                        ls_where = string.Format("select bank,account,bp from provider where code='{0}';", rs.GetString("provider").Replace("'", "''"));
                        json = zg.GetSQLJSon(ls_where) as List<xdic>;
                        if (json != null && json.Count > 0)
                        {
                            rs["bank"] = json[0].GetString("bank");
                            rs["account"] = json[0].GetString("account");
                            rs["payee"] = json[0].GetString("bp");
                        }
                        rs["corpid"] = SYS.corpid;
                        // The row is reused as the pay record: its id is replaced by the new
                        // payment id, and the settlement id is kept in balaid.
                        rs["balaid"] = rs.GetString("id");
                        // Keeps the first four characters and increments the six digits after
                        // them, e.g. "01FK000009" becomes "01FK000010". The id must be at least 10
                        // characters long with digits in that span, or Substring or int.Parse
                        // throws.
                        as_order_code = as_order_code.Substring(0, 4) + (int.Parse(as_order_code.Substring(4, 6)) + 1).ToString().PadLeft(6, '0');
                        rs["id"] = as_order_code;
                        rs["payid"] = as_order_code;
                        rs["busdate"] = DateTime.Today;
                        rs["depart"] = "";
                        rs["account_item"] = "";
                        rs["payment"] = "转帐";
                        // The right-hand side reads the old sum_pay before it is overwritten, e.g.
                        // 1000 − 50 − 200 gives a payment of 750.
                        rs["sum_pay"] = rs.GetDecimal("sum_bala") - rs.GetDecimal("sum_fee") - rs.GetDecimal("sum_pay");
                        rs["payfee"] = null;
                        rs["manager"] = "";
                        rs["recdate"] = DateTime.Now;
                        rs["bank_code"] = "0002";
                        rs["pay_bank"] = "";
                        rs["pay_account"] = "";
                        rs["organ_code"] = SYS.organ_code;
                        rs["bill_type"] = "付款记录单";
                        // The default bank code and empty payer account are replaced by the first
                        // sys_finance row (ordered by code) whose organ matches the bill's organ.
                        List<xdic> Fin = pbank.FindAll(row => row.GetString("organ") == rs.GetString("organ"));
                        if (Fin != null && Fin.Count > 0)
                        {
                            rs["bank_code"] = Fin[0].GetString("code");
                            rs["pay_bank"] = Fin[0].GetString("bank");
                            rs["pay_account"] = Fin[0].GetString("account");
                        }
                        // Only the listed columns go into the generated insert, and each statement
                        // ends with ";" so the whole batch runs as one script.
                        ls_where = ForestJson.to_sql(rs, "pay_record", "", "corpid,id,busdate,organ,depart,balaid,account_item,payment,sum_pay,provider,contractid,bank_code,bank,account,payee,manager,operator,recdate,pay_bank,pay_account,pay_fee,remark,organ_code,bill_type", "", ";");
                        strsql.AppendLine(ls_where);
                    }
                    // Any appended statement makes the builder far longer than 10 characters, so
                    // this check skips the transaction when nothing was generated.
                    if (strsql.Length > 10)
                    {
                        // All treasurer updates and inserts commit together; on failure the error
                        // is shown and no window opens.
                        if (!zg.ExecuteSQLTransaction(strsql.ToString()))
                        {
                            MsgBox.ShowError(zg.ErrorMessage);
                            break;
                        }
                        // Opens the payment-record window filtered to the new ids that are still
                        // unverified.
                        as_order_code = string.Join("','", Finance.Select(d => d.str("id").Replace("'", "''")));
                        as_order_code = "'" + as_order_code + "'";
                        ls_where = " and pay_record.id in (" + as_order_code + ") and ifnull(pay_record.verifier,'')='' ";
                        OpenChildWindow("w_bill_pay_record", "M", "厂商付款记录单", ls_where);
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
        /// <summary>
        /// 设置金额打印字段
        /// </summary>
        /// <param name="obj1"></param>
        public override void SetFasetReportJson(object obj1, string as_type)
        {
            string ls_provider = string.Empty;
            string ls_where = string.Empty;
            string ls_emCode = string.Empty;
            base.SetFasetReportJson(obj1, as_type);
            decimal ldec_out;
            if (as_type == "fath")
            {
                // The "fath" branch needs a valid current row in dw_1 to find the provider.
                if (dw_1 == null || !dw_1.IsValid) return;
                if (dw_1.il_CurrentRow <= 0 || dw_1.il_CurrentRow > dw_1.RowCount) return;
                xdic parent = obj1 as xdic;
                ls_provider = (dw_1.IsItemNull(dw_1.il_CurrentRow, "provider")) ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                ls_where = string.Format("select corporation,linkman,fax,address,phone,handset,bp,email,bank,account,taxnum,remark as provider_remark from provider where code='{0}'", ls_provider.Replace("'", "''"));
                //6680 厂商税号
                try
                {
                    List<xdic> List = zg.GetSQLJSon(ls_where) as List<xdic>;
                    if (List != null && List.Count > 0)
                    {
                        foreach (KeyValuePair<string, object> item in List[0])
                        {
                            // Provider fields fill only keys the report data lacks, so bill values
                            // take priority; a failed query leaves parent unchanged.
                            if (!parent.ContainsKey(item.Key)) parent[item.Key] = item.Value;
                        }
                    }
                }
                catch { }
                try
                {
                    ldec_out = parent.GetDecimal("compute_10");
                    // jsjedx is derived from compute_10 by CNSpell.CmycurD; a missing or bad value
                    // leaves the key unset.
                    parent["jsjedx"] = CNSpell.CmycurD(ldec_out);
                }
                catch { }
            }
            else if (as_type == "chi")
            {
                List<xdic> Finance = obj1 as List<xdic>;
                // Keeps rows with resu 1, nonzero reced_sum, or no resu key. The list is refilled
                // in place so the caller's reference sees the filtered rows.
                List<xdic> Finance1 = Finance.FindAll(row => row.GetDecimal("resu") == 1 || row.GetDecimal("reced_sum") != 0 || !row.ContainsKey("resu"));
                Finance.Clear();
                Finance.AddRange(Finance1);
            }
        }
        /// <summary>
        /// 审核
        /// </summary>
        /// <returns></returns>
        public override bool ue_verify()
        {
            bool lb_return = false;
            //餐厅关联自己的供应商.如果是实销抽成,结算金额大于销售金额给出提示
            decimal ldec_SellCost;
            decimal ldec_compute_10;
            string Code = string.Empty;
            Sybase.DataWindow.DataWindowChild dddwc;
            int srow = 0;
            string ls_provider = string.Empty;

            // Takes the first contract row for the provider. If its balance text ends in "实销抽成"
            // and compute_10 exceeds sell_cost by more than 20, the user needs right C2 and must
            // confirm. Example: sell_cost 1000 and compute_10 1021 trigger this, while 1020 does
            // not.
            dddwc = dw_1.GetChild("contractid");
            ls_provider = (dw_1.IsItemNull(dw_1.il_CurrentRow, "provider")) ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            srow = dddwc.FindRow("provider='" + ls_provider + "'", 1, dddwc.RowCount);
            Code = srow > 0 ? dddwc.GetItemString(srow, "balance") : "";
            ldec_SellCost = dw_1.GetItemDecimal(dw_1.il_CurrentRow, "sell_cost");
            // Reads the total from dw_2's first row.
            ldec_compute_10 = dw_2.GetItemDecimal(1, "compute_10");

            if (Code.right(4) == "实销抽成" && ldec_compute_10 > ldec_SellCost + 20)
            {
                if (!uf_pur("C2"))
                {
                    MsgBox.ShowError("无超额结算权限");
                    return false;
                }
                if (MessageBox.Show("结算金额大于销售金额,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                {
                    return false;
                }
            }
            // The base verification runs only after the over-settlement check passes.
            lb_return = base.ue_verify();
            if (!lb_return) return lb_return;

            try
            {
                // Detail rows are reloaded by clearing dw_2 and BillRetrieved and replaying the
                // tree focus change with IsAppEvent set; the flag is reset in finally. Errors
                // during the reload are swallowed and the verify result is still returned.
                dw_2.SetRedrawOff();
                dw_2.Reset();
                BillRetrieved = null;
                try
                {
                    IsAppEvent = true;
                    dw_tree_RowNumberFocusChanged(dw_tree, new RowFocusChangedEventArgs(dw_1.il_CurrentRow), true);
                }
                finally
                {
                    IsAppEvent = false;
                }
                ue_refresh();
            }
            catch { }
            finally
            {
                dw_2.SetRedrawOn();
            }
            return lb_return;
        }
        /// <summary>
        /// 取消
        /// </summary>
        /// <returns></returns>
        public override bool ue_cancel()
        {
            bool lb_return = false;
            int lr = 0;
            lb_return = base.ue_cancel();
            if (!lb_return) return lb_return;

            try
            {
                // Details are reloaded only when the cancelled bill's voucher appears in dw_2; the
                // refresh runs either way.
                lr = dw_2.FindRow("voucher='" + is_billid + "'", 1, dw_2.RowCount);
                if (lr > 0)
                {
                    dw_2.SetRedrawOff();
                    dw_2.Reset();
                    BillRetrieved = null;
                    try
                    {
                        IsAppEvent = true;
                        dw_tree_RowNumberFocusChanged(dw_tree, new RowFocusChangedEventArgs(dw_1.il_CurrentRow), true);
                    }
                    finally
                    {
                        IsAppEvent = false;
                    }
                }
                ue_refresh();
            }
            catch { }
            finally
            {
                dw_2.SetRedrawOn();
            }
            return lb_return;
        }
        public override string GetWindowParm(string as_parm)
        {
            string ls_Value = string.Empty;
            int ll_row = 0;
            // Only "cxfs" (case-insensitive) is answered, and only when BALAPRINT_JYFS is "YES";
            // it returns the current provider's jyfs, or an empty string in every other case.
            switch (as_parm.ToLower())
            {
                case "cxfs":
                    if (GetWindowConfig("BALAPRINT_JYFS", "message", "") == "YES" && dw_1.il_CurrentRow > 0)
                    {
                        string ls_provider = (dw_1.IsItemNull(dw_1.il_CurrentRow, "provider")) ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                        Sybase.DataWindow.DataWindowChild dwc = dw_1.GetChild("provider");
                        ll_row = dwc.FindRow("code='" + ls_provider + "'", 1, dwc.RowCount);
                        if (ll_row > 0) ls_Value = dwc.GetItemString(ll_row, "jyfs");
                    }
                    break;
            }
            return ls_Value;
        }
        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, bool ab_redraw = true)
        {
            // After the base handler loads the details, the current iSort is re-applied so the
            // sort survives each reload.
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);
            dw_2.SetRedrawOff();
            dw_2.SetSort(dw_2.iSort);
            dw_2.Sort();
            dw_2.SetRedrawOn();
        }
    }
}
