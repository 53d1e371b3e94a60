/*
 * Runs a window for tax invoice record bills stored in PAY_RECORD. The constructor sets the bill
 * code, type, title and procedure names, and the load and initialization overrides bind dw_1 to
 * the card layout and dw_tree to the list, limited to the current corporation. A new row gets a
 * server-issued number, and the settlement (balaid) dropdown is filtered to unpaid settlements
 * whenever that column takes focus, again after verify and after cancel. A right-click item
 * imports chosen unpaid verified settlements as new rows. Moving through the list starts a
 * background HTTP lookup whose returned page is shown in an embedded browser.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Linq;
using System.Threading;
using g;
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 税票记录单窗口
    /// </summary>
    internal class w_bill_invoice : w_basic_zgdatum
    {
        /// <summary>
        /// Embedded browser, created on the first list row change that has a bill id and then
        /// reused; null until that moment.
        /// </summary>
        protected g.CefWebBrowser webBrowser1 = null;

        public w_bill_invoice()
        {
            is_bill_code = "bill_123";
            is_bill_type = "税票记录单";
            // The bill title is the organ code without its first two characters, followed by the
            // first two characters of the configured message; a shorter message is taken whole.
            is_bill_title = SYS.organ_code.Substring(2)  + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            // Matches rows whose id is null or empty, the same test ue_addtive uses to reuse a
            // blank row before inserting one.
            dw_1.is_FindStr = "isnull(id) or id=''";
            // The menu list is comma-delimited with commas on both ends, so the verify item is
            // appended in the same form.
            is_MenuItems += ",m_verify,";
            is_verify_proc = "up_invoice_verify";
            is_cancel_proc = "up_invoice_rollback";
            IsDataManage = "YES";
        }

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
            dw_1.is_Primary = "id";
            // Adds a corporation filter to the retrieval SQL so only the logged-in corporation's
            // pay_record rows load.
            dw_1.is_sql = base_function.gf_add_where(dw_1.is_sql, " and pay_record.corpid='" + SYS.corpid + "' "); 
            // Links the detail DataWindow to its parent row through the id column.
            dw_2.is_FathColumns = "id";
            // Hides the verify-flag control on the card.
            dw_1.Modify("p_verify_flag.visible=0");
		}

        /// <summary>
        /// 隐藏不必要的菜单
        /// </summary>
        /// <returns></returns>
        public override bool ue_RemoveMenu()
        {
            // Removes the sort and custom items, given in the same comma-wrapped list form.
            RemoveMenu(",m_sort,m_custom,");
            return true;
        }

        /// <summary>
        /// 初始化数据窗口与右键菜单
        /// </summary>
        public override void ue_initializtion()
        {
            is_query_window = "dw_bill_invoice_query";
            base.ue_initializtion();

            // Set again after the base initialization, so the blank-row test holds whatever the
            // base call assigned before.
            dw_1.is_FindStr = "isnull(id) or id=''";
            dw_1.is_KeyColumn = "id";
            // FathTable also serves as the table prefix in GetDefaultCondition's SQL.
            DSTable = "PAY_RECORD";
            FathTable = "PAY_RECORD";
            dw_1.DataWindowObject = "dw_bill_invoice_card";
            dw_tree.DataWindowObject = "dw_bill_invoice_list";
            dw_1.BringToFront();
            // Comma-separated entries, with "-" entries between groups.
            dw_1.RightMenu = "复制,-,升序,降序,-,查找,导出,打印,Excel导出";
            // The second entry's text is the one RightMenuClicked compares against to import
            // unpaid settlements.
            dw_1.RightMoreMenu = "SQL高级检索,-,检索未付款结算单";
        }

        /// <summary>
        /// 查询条件
        /// </summary>
        /// <returns></returns>
        public override string GetDefaultCondition()
        {
            string Condition = string.Empty;
            //是指制单为本人未核准的单据 
            Condition = string.Format(" and {0}.operator='{1}' and ({0}.verifier is null or {0}.verifier='') ", FathTable, op_name);
            return Condition;
        }

        /// <summary>
        /// 为自动新增行做一些信息的输出
        /// </summary>
        /// <returns></returns>
        public override bool ue_addtive()
        {
            if (!base.ue_addtive()) return false;
            int ll_find;
            //没有定义票据号码呀
            if (is_bill_type == string.Empty || is_bill_title == string.Empty || is_bill_code == string.Empty)
                return false;
            // A blank row already present is reused. FindRow returns 0 when none is found, and
            // InsertRow(0) then appends a row at the end.
            ll_find = dw_1.FindRow("(isnull(id) or id='')", 1, dw_1.RowCount);
            if (ll_find <= 0)
                ll_find = dw_1.InsertRow(0);
            dw_tree.ScrollToRow(ll_find);
            // Redraw stays off while the row is filled, and both exits below turn it back on.
            dw_1.SetRedrawOff();
            int ll_current = ll_find;
            dw_1.il_CurrentRow = ll_find;
            dw_1.SetItemString(ll_find, "organ_code", SYS.organ_code);
            dw_1.SetItemString(ll_find, "bill_type", is_bill_type);

            string ls_id;
            ls_id = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
            // An empty result means the server gave no number. The add stops here, with redraw
            // turned back on.
            if (ls_id == string.Empty)
            {
                dw_1.SetRedrawOn();
                MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                return false;
            }
            // Loads the balaid dropdown before the id and the other fields are written.
            DataWindowChildLoadInfo(null, "dw_1", "balaid", "server", "no", "no");
            dw_1.SetItemString(ll_find, "id", ls_id);
            // The operator name is cut to at most 10 characters, so a 12-character name keeps its
            // first 10.
            if (dw_1.DataWindowColumnExists("operator")) dw_1.SetItemString(ll_current, "operator", op_name.Substring(0, (op_name.Length > 10 ? 10 : op_name.Length)));
            // recdate takes the current date and time, while busdate takes today's date at
            // midnight.
            if (dw_1.DataWindowColumnExists("recdate")) dw_1.SetItemDateTime(dw_1.il_CurrentRow, "recdate", DateTime.Now);
            if (dw_1.DataWindowColumnExists("busdate")) dw_1.SetItemDateTime(dw_1.il_CurrentRow, "busdate", DateTime.Today);
            // Puts the cursor on the provider column, where entry starts.
            dw_1.SetColumn("provider");
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            ue_refresh();
            dw_1.Focus();
            dw_1.SetRedrawOn();
            dw_1.Focus();
            return true;
        }
        /// <summary>
        /// 结算单下拉只显示可关联的未付清结算单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs  e)
        {
            DataWindowChild child = null;
            string ls_find = string.Empty;
            string ls_provider = string.Empty;
            string ls_contract = string.Empty;
            string ls_yw = string.Empty;
            string ls_group = string.Empty;
            string ls_24 = string.Empty;

            // Nothing is filtered without a current row, for a row that has no bill number yet, or
            // for a verified bill.
            if (dw_1.il_CurrentRow <= 0)
                return;
            //如果真单据是空的话
            string ls_billid = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
            if (ls_billid == string.Empty)
                return;
            if (ib_verify) return;
            switch (e.ColumnName )
            {
                // Only the settlement column is handled here, and every other column goes to the
                // base handler.
                case "balaid":
                    child = dw_1.GetChild(e.ColumnName);
                    ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                    ls_contract = dw_1.IsItemNull(dw_1.il_CurrentRow, "contractid") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "contractid");
                    ls_yw = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
                    // The SYS_FKDD status setting chooses how the organ is matched.
                    ls_24 = Program.GetSystemConfig("SYS_FKDD", "status", "");
                    switch (ls_24)
                    {
                        case "1":
                            // With status "1" the organ is matched by LIKE, against "%" when
                            // CenterID is empty, so any organ passes. The balance test keeps
                            // settlements not yet fully paid in either direction: with sum_bala
                            // 100 and sum_fee 10, sum_pay 60 is kept (60 < 90) and sum_pay 90 is
                            // dropped.
                            ls_find = string.Format("(provider  like '{0}%') and (organ_code like '{4}') and (contractid like '{1}%') and ((sum_bala>0 and sum_pay < (sum_bala - sum_fee)) or (sum_bala<=0 and sum_pay>(sum_bala - sum_fee))) ",
                           ls_provider, ls_contract, ls_yw, ls_group, CenterID == string.Empty ? "%" : "xxxxxxxxxxxx");
                            break;
                        default:
                            // By default the organ must equal the logged-in organ exactly.
                            ls_find = string.Format("(provider like '{0}%') and organ_code='{4}' and (contractid like '{1}%') and ((sum_bala>0 and sum_pay < (sum_bala - sum_fee)) or (sum_bala<=0 and sum_pay>(sum_bala - sum_fee))) ",
                                ls_provider, ls_contract, ls_yw, ls_group, SYS.organ_code);
                            break;
                    }

                   //因为开票的情况原始金额变更导致数据can'tfind
                   //显示自己认领的
                    ls_find = ls_find + string.Format(" and (SUM_BALA - sum_paid>0 or invoiceid='{0}' ) ", is_billid);
               
                    break;
                default:
                    base.dw_1_ItemFocusChanged( sender,  e);
                    break;
            }
          //只针对结算单
            if (ls_find != string.Empty)
            {
                child.SetFilter(ls_find);
                child.Filter();
            }
        }

        /// <summary>
        /// 审核后重新检索并过滤结算单下拉
        /// </summary>

        public override bool ue_verify()
        {
            // Runs only after the base verify succeeds. It opens its own connection, retrieves the
            // settlement dropdown again from the server, and then applies the filter again by
            // raising a focus change on balaid.
            if (!base.ue_verify()) return false;
            IForestConnection zg1 = null;
            ConnectToServer(ref zg1, "");
            dw_1.DataWindowChildRemoteRetrieve(zg1, "balaid");
            dw_1_ItemFocusChanged(dw_1, new ItemFocusChangedEventArgs(dw_1.il_CurrentRow, "balaid", 1));
            return true;
        }
        /// <summary>
        /// 取消审核后重新过滤结算单下拉
        /// </summary>
        public override bool ue_cancel()
        {
            if (!base.ue_cancel()) return false;
            // After a successful cancel, the filter is applied to the rows already loaded, with no
            // new retrieve.
            dw_1_ItemFocusChanged(dw_1, new ItemFocusChangedEventArgs(dw_1.il_CurrentRow, "balaid", 1));
            return true;
        }

        /// <summary>
        /// 快速查询条件
        /// </summary>
        /// <param name="zg1"></param>
        /// <param name="as_info"></param>
        /// <param name="as_barcode"></param>
        /// <param name="ab_choose"></param>
        /// <param name="as_errmsg"></param>
        /// <returns></returns>
        public override string GetQuickQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
        {
            // The quick query is built from the provider lookup.
            return GetProviderQueryString(zg1, as_info, ref as_barcode, ref ab_choose, ref as_errmsg);
        }

        /// <summary>
        /// 查询条件转SQL
        /// </summary>
        /// <param name="ls_item"></param>
        /// <param name="ls_value"></param>
        /// <returns></returns>
        public override string AddCondition(String ls_item, String ls_value)
        {
            string ls_where = string.Empty;
            string ls_str = string.Empty;
            // A full-width space becomes a normal space before trimming, so a value made only of
            // such spaces counts as empty and yields "".
            ls_value = ls_value.Replace("　", " ").Trim();
            //普通查询的列
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_where;
            // Backslashes and single quotes are doubled for the SQL literal, so "a'b" becomes
            // "a''b". The verifier case passes the unescaped value to the base.
            ls_str = ls_value.Replace("\\", "\\\\").Replace("'", "''");

            switch (ls_item.ToLower())
            {
                case "busdate1":
                    ls_where = string.Format( " and pay_record.busdate>='{0}' ", ls_str );
                	break;
                case "busdate2":
                    ls_where = string.Format( " and pay_record.busdate<='{0}' ", ls_str );
                	break;
                case "recdate1":
                    ls_where = string.Format( " and pay_record.recdate>='{0}' ", ls_str );
                	break;
                case "recdate2":
                    // The upper bound is the next day and exclusive, so a value for day D matches
                    // records up to the end of D.
                    ls_where = string.Format( " and pay_record.recdate<date_add('{0}',interval 1 day) ", ls_str );
                	break;
                case "verifier":
                    ls_where = base.AddCondition(ls_item, ls_value);
                	break;
                case "is_bill_type":
                    ls_where = string.Format( " and pay_record.bill_type='{0}' ", ls_str );
                	break;
                default:
                	// Any other key becomes a contains match, but only when it names a dw_1
                	// column: item "provider" with value "ab" gives " and pay_record.provider like
                	// '%ab%' ". Other keys add nothing.
                	if (!dw_1.DataWindowColumnExists(ls_item)) break;
                    ls_where = string.Format(" and pay_record.{1} like '%{0}%' ", ls_str, ls_item);
                    break;
            }
            return ls_where;
        }

        /// <summary>
        /// 右键菜单：检索未付款结算单并生成付款记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            String as_button = string.Empty;
            string ls_sql = string.Empty;
            System.Collections.Generic.List<xdic> rows = null;
            xdic ld = new xdic();
            // The action is chosen by text, taken from a string sender or from a menu item's
            // caption. Unmatched texts go to the base handler.
            if (sender is string)
            {
                as_button = sender as string;
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
                as_button = tsmi.Text;
            }
            switch (as_button)
            {
                case "检索未付款结算单":
                    // Selects verified settlements of the current organ that still have a nonzero
                    // amount outstanding (SUM_BALA - SUM_FEE - SUM_PAY), together with the
                    // provider's bank and account.
                    ls_sql = string.Format(@"SELECT
	BALANCE_FATH.CORPID,
	BALANCE_FATH.ID,
	BALANCE_FATH.CONTRACTID,
	BALANCE_FATH.PROVIDER,
	BALANCE_FATH.ZGCODE,
	BALANCE_FATH.STARTDATE,
	BALANCE_FATH.ENDDATE,
	BALANCE_FATH.BUSDATE,
	BALANCE_FATH.SELL_COST,
	BALANCE_FATH.SELL_ADJUST,
	BALANCE_FATH.SELL_PRICE,
	BALANCE_FATH.LOSE_COST,
	BALANCE_FATH.STOCK_COST,
	BALANCE_FATH.SUM_BALA,
	BALANCE_FATH.SUM_FEE,
	BALANCE_FATH.SUM_INVOICE,
	BALANCE_FATH.SUM_PAY,
	BALANCE_FATH.PAY_MONEY,
	BALANCE_FATH.MANAGER,
	BALANCE_FATH.OPERATOR,
	BALANCE_FATH.VERIFIER,
	BALANCE_FATH.TREASURER,
	BALANCE_FATH.RECDATE,
	BALANCE_FATH.VER_DATE,
	BALANCE_FATH.TRE_DATE,
	BALANCE_FATH.PAYDATE,
	BALANCE_FATH.REMARK,
	BALANCE_FATH.ORGAN,
	BALANCE_FATH.ORGAN_CODE,
	PROVIDER.BANK,
	PROVIDER.ACCOUNT 
FROM BALANCE_FATH,PROVIDER
where balance_fath.provider=provider.code
	and (not isnull(balance_fath.verifier)) 
	and (balance_fath.SUM_BALA - balance_fath.SUM_FEE - balance_fath.SUM_PAY)<>0 
	and balance_fath.organ_code='{0}'", SYS.organ_code);
                    // The rows and the layout name reach the selection dialog through its Tag, and
                    // the dialog hands the rows back through the same Tag.
                    rows = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    ld["dataobject"] = "dw_balaid_choose";
                    ld["list"] = rows;
                    w_basic_multiple_choose w_return = new w_basic_multiple_choose();
                    w_return.is_LibraryList = is_LibraryList;
                    w_return.is_corpid = SYS.corpid;
                    w_return.Tag = ld;
                    DialogResult result = w_return.ShowDialog();
                    // A cancelled dialog, or a Tag that is not a row list, ends the action with
                    // nothing changed.
                    if (result != DialogResult.OK) return;
                    rows = w_return.Tag as List<xdic>;
                    if (rows == null) return;
                    dw_1.SetRedrawOff();
                    try
                    {
                        //ifchoosed为是否选择
                        List<xdic> chooserows = rows.FindAll(row => row.GetInt32("ifchoosed") == 1);
                        if (chooserows != null && chooserows.Count > 0)
                        {
                            foreach (xdic row in chooserows)
                            {
                                row.Remove("nd");
                                row.Remove("ver_date");
                                row.Remove("tre_date");
                                // The settlement's id moves to balaid, and the row later gets its
                                // own id at the end of this loop.
                                row["balaid"] = row.GetString("id");
                                row["busdate"] = System.DateTime.Today;
                                // sum_pay becomes the amount still owed, read before it is
                                // overwritten: sum_bala 500, sum_fee 20 and sum_pay 100 give 380.
                                row["sum_pay"] = row.GetDecimal("sum_bala") - row.GetDecimal("sum_fee") - row.GetDecimal("sum_pay");
                                row["bank_code"] = "";
                                row["operator"] = op_name;
                                row["verifier"] = "";
                                row["treasurer"] = "";
                                row["pay_fee"] = 0;
                                row["bill_type"] = "付款记录单";
                                // Each imported row gets its own server-issued number. An empty
                                // string from a failed request stops the import.
                                string ls_newid = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
                                // The exception skips ImportJson, so none of the chosen rows are
                                // imported, and the catch below shows the message.
                                if (ls_newid == string.Empty) throw new Exception("获取票据号失败:" + zg.ErrorMessage);
                                row["id"] = ls_newid;
                            }
                            // Blank rows are cleared first so the imported rows are not mixed with
                            // empty ones.
                            dw_1.DeleteEmptyRow("");
                            dw_1.ImportJson(chooserows);
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgBox.ShowError(ex.Message);
                    }
                    finally
                    {
                        // Redraw comes back whether the import succeeded or failed.
                        dw_1.SetRedrawOn();
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
            return;
        }

        public override void dw_tree_RowNumberFocusChanged(object sender, RowFocusChangedEventArgs e, Boolean ab_redraw = true)
        {
            string ls_url = string.Empty;
            // The base handler runs first. The lookup then needs a row within dw_1's range and a
            // current bill id.
            base.dw_tree_RowNumberFocusChanged(sender, e, ab_redraw);

            if (e.RowNumber <= 0)
                return;
            if (e.RowNumber > dw_1.RowCount) return;
            if (is_billid == string.Empty) return;
            // Created only once, placed 20 pixels right of dw_1 at its height and 500 pixels wide,
            // and left hidden at the end.
            if (webBrowser1 == null) {
                webBrowser1 = new CefWebBrowser();
                splitContainer1.Panel2.Controls.Add(webBrowser1);
                CefWebBrowserSettings w_browserSettings = new CefWebBrowserSettings();
                webBrowser1.Initialize(w_browserSettings);
                webBrowser1.Visible = true;
                webBrowser1.Location = new Point(dw_1.Right + 20, dw_1.Top);
                webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
                webBrowser1.Size = new Size(500, dw_1.Height);
                webBrowser1.TabIndex = 0;
                webBrowser1.Visible = true;
                webBrowser1.Margin = new Padding(0, 0, 0,0);
                webBrowser1.BringToFront();
                webBrowser1.Visible = false;
            }
            // It stays hidden until a lookup has finished. The completion handler shows it with the
            // page it found; without a URL it stays hidden.
            webBrowser1.Visible = false;
            //如果有明细信息的话.那么就显示先
            var row = dw_1.ExportJson(e.RowNumber, e.RowNumber, "","").FirstOrDefault();

            // The request runs on a background thread, so the window keeps responding while the
            // server answers.
            Thread t = new Thread(new ParameterizedThreadStart(obj1 =>
            {
                ls_url = ServerInfo.MallHost + "/api/GetProviderInvoiceInfo.aspx";
                // Any exception ends the lookup with no message, and the browser stays hidden.
                try
                {
                    // The sign is generated after every request field is set, using the AppSecrect
                    // setting.
                    string AppSecrect = Program.GetSystemConfig("AppSecrect", "message", "");
                    var inputdata = obj1 as xdic;
                    inputdata["corpid"] = SYS.corpid;
                    inputdata["organ_code"] = SYS.organ_code;
                    inputdata["sFrom"] = "ALL";
                    //200417暂时调用主数据
                    inputdata["barcode"] = inputdata["barcode"] ?? inputdata["main_barcode"];
                    ForestJson.GenerateSign(inputdata, AppSecrect);
                    ls_url = string.Format(ls_url);
                    // The whole dictionary is sent as JSON, URL-encoded into a single "data" form
                    // field.
                    string s_param = "data=" + n_httpobject.urlencode(xjson.to_string(inputdata));
                    string ls_str = n_httpobject.GetWebMethodResult(ls_url, "POST", null, s_param);
                    xdic ld_2 = xjson.to_object(ls_str) as xdic;
                    // Any ReturnCode other than "OK" ends the lookup with the browser hidden.
                    if (ld_2.GetString("ReturnCode") != "OK") return;
                    // The first InvoiceInfo entry supplies the URL to show.
                    var jd = (ld_2["InvoiceInfo"] as object[])?.FirstOrDefault() as xdic;
                    inputdata["url"] = jd.GetString("url");
                    ls_url = inputdata.GetString("url");
                    Action ab = () =>
                    {
                        if (ls_url != string.Empty)
                        {
                            webBrowser1.Url = ls_url;
                            webBrowser1.OpenUrl(ls_url);
                            webBrowser1.Visible = true;
                        }
                        else
                        {
                            webBrowser1.Visible = false;
                        }
                    };
                    // Invoke runs the update on the UI thread, since the browser control belongs
                    // to it.
                    this.Invoke(ab);
                }
                catch
                {
                }
            }));
            // A background thread does not keep the process running when the application exits.
            t.IsBackground = true;
            t.Start(row);
        }
    }
}
