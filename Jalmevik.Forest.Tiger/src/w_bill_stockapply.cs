/*
 * Runs the data-entry window for the "卖场补货单" bill (code bill_018), built on w_bill_acc_provider,
 * with dw_1 bound to the header table billdata_fath and dw_2 to the detail table billdata_chi. The
 * constructor registers window options, and ue_initializtion sets up the bill and caches the
 * "stockapply_psfs" option in is_psfs. When a commodity code is typed in dw_2, dw_2_ItemChanged
 * resolves it (expanding "服装商品" entries), merges data from zg, fills one detail row per commodity,
 * then sets jyfs, client_price and provider_list on the edited row. dw_2_ItemFocusChanged later
 * uses provider_list to narrow the provider dropdown, and the provider change prices the row.
 * SqlText escapes every value that is formatted into SQL text here, except in AddCondition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Collections;
using Jalmevik.Forest.Tiger;
using Jalmevik;
using g;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Overrides the base bill's initialisation, event and request hooks. It depends on inherited
    /// members such as dw_1, dw_2, zg, SYS, ib_verify and is_billid.
    /// </summary>
    internal class w_bill_stockapply : w_bill_acc_provider
    {
        /// <summary>
        /// Empty until ue_initializtion reads it. dw_2_ItemChanged compares it with "供应商合同": only
        /// that value, together with a non-empty row provider, makes jyfs come from the supplier
        /// contract rather than from sell_data.ordertype.
        /// </summary>
        string is_psfs = string.Empty;                          // 要货方式取值
        public w_bill_stockapply()
        {
            // Each xdic is built from alternating key/value pairs. The list is stored under
            // "ApplicationConfig" for this class in appconfig.
            List<g.xdic> ports = new List<g.xdic>();

            // Default "NO". SetDataWindowCommodityExInfo looks up the last receiving supplier only
            // when this option reads "YES". The value string holds tab-separated label/value pairs
            // split by "/".
            ports.Add(new g.xdic(new object[] { "code", "LastProvider", "title", "最近验收供应商", "type", "checkbox", "text", "最近验收供应商", "value", "允许修改供应商	YES/允许修改供应商	NO", "default", "NO", "tips", "修改供应商为最后一次验收的供应商" }));
            // Listbox with default "供应商合同". Choosing the other entry sends jyfs lookups to
            // sell_data.ordertype.
            ports.Add(new g.xdic(new object[] { "code", "stockapply_psfs", "title", "要货方式取值", "type", "listbox", "value", "供应商合同	供应商合同/商品订货属性	商品订货属性/", "default", "供应商合同", "tips", "" }));
            ports.Add(new g.xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }));

            (appconfig[ClassName] as xdic)["ApplicationConfig"] = ports;
        }
        /// <summary>
        /// Bill identity and table names are assigned before base.ue_initializtion, and the
        /// DataWindow objects after it. Anything the base setup reads from these fields is
        /// therefore already in place when it runs.
        /// </summary>
        public override void ue_initializtion()
        {
            string ls_to = string.Empty;

            is_bill_code = "bill_018";
            is_bill_type = "卖场补货单";
            // The title is the organ code from its third character on, followed by the first two
            // characters of the "message" setting for bill_018. For example, organ "0123" with
            // message "BHxx" gives "23BH". Substring(2) needs an organ code at least two
            // characters long.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_stockapply_verify";
            DSTable = "billdata_fath";
            FathTable = "billdata_fath";
            DetailTable = "billdata_chi";
            is_query_window = "dw_basic_bill_query";

            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_stockapply_fath";
            dw_2.DataWindowObject = "dw_bill_stockapply_chi";
            dw_3.DataWindowObject = "dw_bill_stockapply_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_stockapply_fath_tree";
            // LastColumn is the detail's "amount" column.
            dw_2.LastColumn = "amount";
            // Read after the base initialisation. The value stays fixed for the window's life and
            // is compared in dw_2_ItemChanged.
            is_psfs = GetWindowConfig("", "stockapply_psfs", "message", "");            // 要货方式取值
        }
        /// <summary>
        /// Only header "provider" edits are handled here; every other column goes to the base
        /// handler.
        /// </summary>
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int nr = 0;
            Sybase.DataWindow.DataWindowChild dwc;
            List<String> ls_list = new List<string>();
            string ls_contractid = string.Empty;
            string ls_find = string.Empty;
            string ls_code = string.Empty;
            string ls_lb = string.Empty;
            string ls_lm = string.Empty;
            string ls_organ = string.Empty;
            

            switch (e.ColumnName)
            {
                case "provider":               
                    dwc = dw_1.GetChild(e.ColumnName);
                    // FindRow returns 0 when no dropdown row has this code, and a negative value
                    // on error. Both cases reject the entry.
                    nr = dwc.FindRow("code='" + e.Data + "'", 1, dwc.RowCount);
                    if (nr <= 0)
                    {
                        MessageBox.Show("无效的供应商编号！");
                        // Reject restores the previous value, and break skips the contract update.
                        e.Action = ItemChangedAction.Reject;
                        break;
                    }
                    if (dw_1.DataWindowColumnExists("contractid"))
                    {
                        try
                        {
                            // The contract is filled only while the contractid column is visible,
                            // because Describe returns "1" only then.
                            ls_find = dw_1.Describe("contractid.visible");
                            if (ls_find == "1")
                            {
                                dwc = dw_1.GetChild("contractid");
                                // The contract dropdown is filtered to the new provider, and the
                                // id on its last remaining row is taken. With three matching
                                // contracts, row 3's id is used; with none, contractid is set to
                                // an empty string.
                                dwc.SetFilter("provider='" + e.Data + "'");
                                dwc.Filter();
                                if (dwc.RowCount > 0)
                                    ls_contractid = dwc.GetItemString(dwc.RowCount, "id");
                                dw_1.SetItemString(e.RowNumber, "contractid", ls_contractid);
                            }
                        }
                        catch { }
                    }
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
            return;
        }
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            string ls_province = string.Empty;
            string ls_city_code = string.Empty;
            string ls_sql = string.Empty;
            string ls_to = string.Empty;
            string ls_find = string.Empty;

            Sybase.DataWindow.DataWindowChild dwc = null;

            // Dropdowns are left unfiltered during verification, with no current header row, or
            // before the bill has an id.
            if (ib_verify) return;
            if (dw_1.il_CurrentRow <= 0) return;
            if (dw_1.RowCount <= 0) return;
            if (is_billid == string.Empty) return;
            switch (e.ColumnName)
            {
                case "organ":
                    dwc = dw_1.GetChild("organ");
                    // Organs that operator_pur lists as type "部门" with state "禁用" are hidden from
                    // the organ dropdown. If operator_pur is null, ls_find stays empty and
                    // SetFilter("") clears any filter, so every organ shows. An empty match list
                    // gives "code not in ('')".
                    List<g.xdic> lis = operator_pur?.FindAll(l => l.GetString("type") == "部门" && l.GetString("state") == "禁用");
                    if (lis != null)
                    {
                        // For example, organs 01 and 02 become "'01','02'", and the filter becomes
                        // " (code not in ('01','02')) ".
                        ls_to = "'" + string.Join("','", lis.Select(row => row.GetString("organ"))) + "'";
                        ls_find = string.Format(" (code not in ({0})) ", ls_to);
                    }
                    dwc.SetFilter(ls_find);
                    dwc.Filter();
                    break;
                case "export":
                    dwc = dw_1.GetChild("export");
                    // The export dropdown keeps only natures 0, 2, 3 and 6. The handler returns
                    // here without calling the base handler.
                    dwc.SetFilter("nature in (0,2,3,6)");
                    dwc.Filter();
                    return;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    return;
            }
        }
        /// <summary>
        /// Runs after the base adds a header row. If the base returns false, no defaults are
        /// written. Otherwise the new row gets export = store_organ, organ = the login organ and
        /// jyfs = "自动匹配".
        /// </summary>
        public override bool ue_addtive()
        {
            bool ib_re = false;
            string ls_export = store_organ;
            int li_find = 0;

            ib_re = base.ue_addtive();
            if (ib_re == false) return ib_re;
            dw_1.SetItemString(dw_1.il_CurrentRow, "export", ls_export);
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            dw_1.SetItemString(dw_1.il_CurrentRow, "jyfs", "自动匹配");
            // With no store organ, export is picked from its dropdown: first the row with
            // nature=2, else the first row with an empty or null centerid, else the login organ.
            // If the dropdown has no rows, export stays empty, and any error here is swallowed.
            if (ls_export == string.Empty)
            {
                try
                {
                    Sybase.DataWindow.DataWindowChild dwc = dw_1.GetChild("export");
                    if (dwc.RowCount > 0)
                    {
                        li_find = dwc.FindRow("nature=2", 1, dwc.RowCount);
                        if (li_find == 0)
                            li_find = dwc.FindRow("isnull(centerid) or centerid=''", 1, dwc.RowCount);
                        if (li_find > 0)
                        {
                            dw_1.SetItemString(dw_1.il_CurrentRow, "export", dwc.GetItemString(li_find, "code"));
                        }
                        else
                        {
                            dw_1.SetItemString(dw_1.il_CurrentRow, "export", SYS.organ_code);
                        }
                    }
                }
                catch { }
            }

            return ib_re;
        }
        /// <summary>
        /// A "code" edit can fill several detail rows, one per chosen commodity. Edits to provider,
        /// pack_amou and amount keep price and quantity in step. All other columns go to the base
        /// handler.
        /// </summary>
        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            string ls_code = string.Empty;
            string ls_find = string.Empty;
            string ls_organ = string.Empty;
            string ls_provider = string.Empty;
            string ls_provider_list = string.Empty;
            string ls_sql = string.Empty;
            string ls_jyfs = string.Empty;
            string ls_lst = string.Empty;
            string ls_nature = string.Empty;
            decimal dec_costprice = 0.00M;
            DateTime dt_sp_date = DateTime.Today;
            double ld_pack = 0, ld_standard = 0;
            double ld_amount = 0;
            int nr = e.RowNumber;
            string ls_error = string.Empty;
            xdic js = new xdic();
            object lo_commodity = null;
            List<g.xdic> ll_list = null;
            xdic ll_lt = null;
            bool bRe = false;
            string ls_info = string.Empty;
            string ls_columns = string.Empty;
            string ls_code1 = string.Empty;
            string ls_errinfo = string.Empty;
            try
            {
                // Redraw stays off and IsAppCall stays true for the whole handler. The finally
                // block restores both on every return path and on exceptions.
                dw_2.SetRedrawOff();
                IsAppCall = true;
                switch (e.ColumnName)
                {
                    case "code":
                        // For application-raised events, the commodities come from
                        // dw_commodity_list's first row instead of the search dialog. If that list
                        // is empty, ll_list stays null and the edit is rejected below.
                        if (IsAppEvent)      //如果是 AppEvent 触发的 则取数据不点开查询
                        {
                            if (dw_commodity_list.RowCount > 0) ll_list = dw_commodity_list.ExportJson(1, 1);
                        }
                        else
                        {
                            js["sender"] = (sender is n_dwobject) ? (sender as n_dwobject).Name : null;
                            // GetCommodityList can return an xdic whose code is "cancel", which
                            // rejects the edit, or a list of commodity rows. Any other result
                            // leaves ll_list null.
                            lo_commodity = GetCommodityList(e.Data, js, true);
                            if (lo_commodity is xdic && (lo_commodity as xdic).GetString("code") == "cancel")
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            if (lo_commodity is List<xdic>) ll_list = lo_commodity as List<xdic>;
                            // "服装商品" rows are swapped for their detail commodities. Their codes
                            // serve as commodity_chi ids to load commodities in state "正常", and
                            // only the "服装商品明细" rows of that result get barcode and DrugCode
                            // filled.
                            List<xdic> ll_NewList = ll_list?.FindAll(row => row.GetString("nature") == "服装商品");
                            if (ll_NewList != null && ll_NewList.Count > 0)
                            {
                                ls_errinfo = "'" + string.Join("','", ll_NewList.Select(row => SqlText(row.GetString("code")))) + "'";
                                ls_lst = string.Format("select * from commodity where code in (select code from commodity_chi where id in ({0})) and state='正常'", ls_errinfo);
                                List<xdic> jsonCommList = zg.GetSQLJSon(ls_lst) as List<xdic>;
                                foreach (xdic row in ll_NewList)
                                {
                                    // ll_NewList is a separate list, so removing its rows from
                                    // ll_list does not disturb this loop.
                                    ll_list.Remove(row);
                                }
                                List<xdic> ll_spec = jsonCommList.FindAll(row => row.GetString("nature") == "服装商品明细");
                                foreach (xdic row in ll_spec)
                                {
                                    // row1 is the same object as row, so Remove then Add only
                                    // moves it to the end of jsonCommList. barcode comes from the
                                    // commodity_chi id, and DrugCode from the code itself.
                                    xdic row1 = row;
                                    ls_code = row1.GetString("code");
                                    ls_lst = string.Format("select barcode from comm_barcode where code in (select id from commodity_chi where code='{0}')", SqlText(ls_code));
                                    ls_code1 = zg.GetString(ls_lst);
                                    row1["barcode"] = ls_code1;
                                    row1["code"] = ls_code;
                                    ls_lst = string.Format("select barcode from comm_barcode where code='{0}'", SqlText(ls_code));
                                    ls_code1 = zg.GetString(ls_lst);
                                    row1["DrugCode"] = ls_code1;
                                    jsonCommList.Remove(row);
                                    jsonCommList.Add(row1);
                                }
                                // With more than one candidate, a multi-select chooser is shown.
                                // Closing it without OK returns without setting e.Action. One or
                                // zero candidates are appended directly.
                                if (jsonCommList.Count > 1)
                                {
                                    w_commodity_choose w_ch = new w_commodity_choose();
                                    w_ch.dw_1.LibraryList = is_LibraryList;
                                    w_ch.dw_1.DataWindowObject = dw_commodity_list.DataWindowObject;
                                    w_ch.is_corpid = SYS.corpid;
                                    w_ch.Tag = jsonCommList;
                                    w_ch.MultipleChoose = true;
                                    DialogResult re = w_ch.ShowDialog();
                                    if (re != DialogResult.OK)
                                        return;
                                    // The chooser's Tag may hold a list or a single row; both are
                                    // turned into a list before being appended.
                                    if (w_ch.Tag is List<xdic>)
                                    {
                                        ll_NewList = w_ch.Tag as List<xdic>;
                                    }
                                    else if (w_ch.Tag is xdic)
                                    {
                                        List<xdic> lls = new List<xdic>();
                                        lls.Add(w_ch.Tag as xdic);
                                        ll_NewList = lls;
                                    }
                                    ll_list.AddRange(ll_NewList);
                                }
                                else
                                    ll_list.AddRange(jsonCommList);
                            }
                        }

                        // The message comes from js["Errmsg"] as set by GetCommodityList, falling
                        // back to "无效的商品编号".
                        if (ll_list == null)
                        {
                            ls_error = js?.GetString("Errmsg");
                            if (string.IsNullOrEmpty(ls_error)) ls_error = "无效的商品编号";
                            e.Action = ItemChangedAction.Reject;
                            MsgBox.Show(ls_error);
                            return;
                        }
                        // The NewRequestJson override ignores the js passed in and returns a fresh
                        // request carrying the header organ.
                        js = NewRequestJson("", js);
                        // Each commodity fills one detail row, starting with the edited row. nr
                        // moves forward after each filled row, while empty codes are skipped and
                        // use no row.
                        foreach (xdic ly in ll_list)
                        {
                            js["code"] = ly["code"];
                            js["barcode"] = ly["main_barcode"];
                            js["nature"] = ly["nature"];
                            // If the server call does not complete (IsCompleted != 1), the whole
                            // edit is rejected. Rows already filled by earlier passes stay as they
                            // are.
                            ls_info = zg.GetCommodityInfo(js);
                            if (zg.IsCompleted != 1)
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            ll_lt = g.xjson.to_object(ls_info) as xdic;      //把选择中的 「前台」货品转换成JSON数据
                            // "barcode" is dropped before merging, so the barcode already on the
                            // selected row (for example the one set for apparel details) is kept.
                            ll_lt.Remove("barcode");
                            foreach (KeyValuePair<string, object> lk in ll_lt)
                            {
                                ly[lk.Key] = lk.Value;
                            }
                            if (!VerifyCommodityInfo(ly))
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            ls_code = ly.GetString("code");
                            if (ls_code == string.Empty) { continue; }
                            // A return of 1 rejects the edit. The call may also append column
                            // names to ls_columns, which is passed to SetDataWindowCommodityInfo
                            // below.
                            if (dw_2_CheckDataInput(sender, e, ls_code, ref ls_columns) == 1)
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            // The extra info may be an xdic, an object[] or an IList<object>; any
                            // other type is ignored. Only the fields of the first element are
                            // merged into ly.
                            object ll_result = GetCommodityInfoEx(zg, ly);
                            if (ll_result != null)
                            {
                                object[] lo_old = null;
                                if (ll_result is xdic)
                                    lo_old = new object[] { ll_result as xdic };
                                else if (ll_result is object[])
                                {
                                    lo_old = ll_result as object[];
                                }
                                else if (ll_result is IList<object>)
                                {
                                    lo_old = (ll_result as IList<object>).ToArray();
                                }
                                if (lo_old != null && lo_old.Length > 0)
                                {
                                    foreach (KeyValuePair<string, object> field in lo_old[0] as xdic)
                                    {
                                        ly[field.Key] = field.Value;
                                    }
                                }
                            }

                            // On the first pass nr equals e.RowNumber, so the edited row is
                            // filled. Later passes append a new row, because InsertRow(0) adds at
                            // the end. For example, editing row 5 with three commodities fills row
                            // 5 plus two rows appended at the bottom.
                            if (nr > e.RowNumber)
                                nr = dw_2.InsertRow(0);            //当 组搭 石斛枫斗 蓝莓胶囊第一次录入时,行号为1,执行完DataWindowCheckBeforeChanged
                                                                   //硬衍生出来的 石斛枫斗 蓝莓胶囊需要添加2行            
                            bRe = DataWindowCheckBeforeChanged(dw_2, nr, e.ColumnName, ls_code, ref ls_error);
                            if (!bRe)
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            dw_2.SetItemString(nr, "code", ls_code);
                            // The code is written by SetItemString above, so the typed text is
                            // rejected to keep it from overwriting that value, while focus may
                            // still move.
                            e.Action = ItemChangedAction.RejectAndAllowFocusChange;
                            ls_columns = ls_columns + ",code,client_price,";
                            bRe = SetDataWindowCommodityInfo(dw_2, nr, ly, false, ls_columns);
                            if (!bRe)
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            bRe = SetDataWindowCommodityExInfo(dw_2, nr, ly);
                            if (!bRe)
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            // costprice is read and written back as is, and cost_new receives the
                            // same value.
                            if (dw_2.DataWindowColumnExists("costprice")) dec_costprice = dw_2.GetItemDecimal(nr, "costprice");
                            if (dw_2.DataWindowColumnExists("costprice")) dw_2.SetItemDecimal(nr, "costprice", dec_costprice);
                            if (dw_2.DataWindowColumnExists("cost_new")) dw_2.SetItemDecimal(nr, "cost_new", dec_costprice);
                            // line_no stores the detail row that this commodity ended up on.
                            ly["line_no"] = nr;
                            nr++;
                        }

                        // The checks below look only at e.RowNumber, which is the first row
                        // filled. Natures containing "联营", and the natures "捆绑商品" and "生鲜成品", are
                        // refused with an error.
                        ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
                        ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                        ls_nature = dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");       // 商品性质
                        if (ls_nature.IndexOf("联营") >= 0 || ls_nature == "捆绑商品" || ls_nature =="生鲜成品")         // 捆绑商品  生鲜成品
                        {
                            e.Action = ItemChangedAction.Reject;
                            MsgBox.ShowError("该商品性质为" + ls_nature + ",不允许补货!");
                            return;
                        }

                        // When the supplier-contract rule does not apply, sell_data.ordertype for
                        // the header organ and code decides: a result starting with "0" gives
                        // "要货", and anything else, including an empty result, gives "订货".
                        if (dw_2.DataWindowColumnExists("jyfs"))
                        {
                            ls_provider = dw_2.IsItemNull(e.RowNumber, "provider") ? string.Empty : dw_2.GetItemString(e.RowNumber, "provider");
                            if (ls_provider == string.Empty || is_psfs != "供应商合同")                    // 配送方式取值  供应商合同  商品订货属性
                            {
                                ls_sql = string.Format("select ordertype from sell_data where organ='{0}' and code='{1}'", SqlText(ls_organ), SqlText(ls_code));
                                ls_find = zg.GetSQLResult(ls_sql);
                                if (ls_find.StartsWith("0"))
                                    ls_jyfs = "要货";
                                else
                                    ls_jyfs = "订货";
                            }
                            else
                            {
                                // Contract rule: a style of "1" on the provider's contract for
                                // this organ gives "订货"; any other value, or no contract, gives
                                // "要货".
                                ls_sql = string.Format(@"select contract_organ.style from contract_organ inner join contract on contract.provider='{0}' and contract.id=contract_organ.id
										where contract_organ.organ='{1}'", SqlText(ls_provider), SqlText(ls_organ));
                                ls_find = zg.GetString(ls_sql);
                                if (ls_find == "1")
                                    ls_jyfs = "订货";
                                else
                                    ls_jyfs = "要货";
                            }
                            dw_2.SetItemString(e.RowNumber, "jyfs", ls_jyfs);
                        }
                        // client_price copies costprice, with null treated as 0.
                        dec_costprice = dw_2.IsItemNull(e.RowNumber, "costprice") ? decimal.Zero : dw_2.GetItemDecimal(e.RowNumber, "costprice");
                        if (dw_2.DataWindowColumnExists("client_price")) dw_2.SetItemDecimal(e.RowNumber, "client_price", dec_costprice);
                        // Builds the providers priced for this code, either organ-independent or
                        // for the login organ. Newline-separated results are joined with commas,
                        // so "P1\nP2" becomes "P1,P2"; dw_2_ItemFocusChanged reads this list.
                        ls_sql = string.Format("select provider from provider_price where code='{0}' and (ifnull(organ,'')='' or organ='{1}') group by  provider", SqlText(ls_code), SqlText(SYS.organ_code));
                        ls_provider_list = zg.GetSQLResult(ls_sql).Replace("\r\n", ",").Replace("\n", ",");
                        dw_2.SetItemString(e.RowNumber, "provider_list", ls_provider_list);
                        break;
                    // Takes costprice from provider_price for the new provider, preferring the
                    // login organ's row and then organs in ascending order. An empty or
                    // non-numeric result leaves the current costprice unchanged.
                    case "provider":
                        ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                        ls_sql = string.Format(@"select provider_price.costprice from provider_price where provider='{0}' and code='{1}' 
						order by (case when provider_price.organ='{2}' then 0 else 1 end),provider_price.organ limit 1", SqlText(e.Data), SqlText(ls_code), SqlText(SYS.organ_code));
                        ls_find = zg.GetSQLResult(ls_sql);
                        if (ls_find != string.Empty && base_function.IsNumber(ls_find))
                        {
                            dec_costprice = decimal.Parse(ls_find);
                            dw_2.SetItemDecimal(e.RowNumber, "costprice", dec_costprice);
                        }
                        break;
                    // amount = pack count × conversion, rounded to 2 places; a null or
                    // non-positive conversion counts as 1. For example, 3 packs with conversion 12
                    // give amount 36. Nothing is recalculated unless both amount and conversion
                    // columns exist.
                    case "pack_amou":
                        if (dw_2.DataWindowColumnExists("amount") && dw_2.DataWindowColumnExists("conversion"))
                        {
                            if (!base_function.IsNumber(e.Data))
                            {
                                e.Action = ItemChangedAction.Reject;
                                return;
                            }
                            ld_pack = double.Parse(e.Data);
                            ld_standard = dw_2.IsItemNull(e.RowNumber, "conversion") ? 1 : dw_2.GetItemDouble(e.RowNumber, "conversion");
                            if (ld_standard <= 0) ld_standard = 1;
                            ld_amount = Math.Round(ld_pack * ld_standard, 2);
                            dw_2.SetItemDouble(e.RowNumber, "amount", ld_amount);
                        }
                        break;
                    // The reverse of pack_amou: 30 units with conversion 12 give 2.5 packs.
                    // Non-numeric input is rejected even when the pack columns are missing.
                    case "amount":
                        if (!base_function.IsNumber(e.Data))
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        ld_amount = double.Parse(e.Data);
                        if (dw_2.DataWindowColumnExists("pack_amou") && dw_2.DataWindowColumnExists("conversion"))
                        {
                            ld_standard = dw_2.IsItemNull(e.RowNumber, "conversion") ? 1 : dw_2.GetItemDouble(e.RowNumber, "conversion");
                            if (ld_standard <= 0) ld_standard = 1;
                            ld_pack = Math.Round(ld_amount / ld_standard, 2);
                            dw_2.SetItemDouble(e.RowNumber, "pack_amou", ld_pack);
                        }
                        break;
                    default:
                        base.dw_2_ItemChanged(sender, e);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                IsAppCall = false;
                dw_2.SetRedrawOn();
            }
        }
        /// <summary>
        /// Narrows the detail provider dropdown to the providers that have a price for the row's
        /// commodity. The same header guards as dw_1_ItemFocusChanged apply.
        /// </summary>
        public override void dw_2_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            DataWindowChild dwc = null;
            string ls_code = string.Empty;
            string ls_sql = string.Empty;
            string ls_filter = string.Empty;
            string ls_provider = string.Empty;
            string ls_provider_list = string.Empty;
            string ls_find = string.Empty;

            if (ib_verify) return;
            if (dw_1.il_CurrentRow <= 0) return;
            if (dw_1.RowCount <= 0) return;
            if (is_billid == string.Empty) return;
            switch (e.ColumnName)
            {
                case "provider":
                    dwc = dw_2.GetChild("provider");
                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    if (ls_code == string.Empty) return;
                    ls_provider = dw_2.IsItemNull(e.RowNumber, "provider") ? string.Empty : dw_2.GetItemString(e.RowNumber, "provider");
                    ls_provider_list = dw_2.IsItemNull(e.RowNumber, "provider_list") ? string.Empty : dw_2.GetItemString(e.RowNumber, "provider_list");
                    // If provider_list was not filled at code entry, it is rebuilt from every
                    // provider_price row for the code, with no organ restriction, and stored on
                    // the row.
                    if (ls_provider_list == string.Empty)
                    {
                        ls_sql = string.Format("select provider from provider_price where code='{0}'", SqlText(ls_code));
                        ls_find = zg.GetSQLResult(ls_sql).Replace("\r\n", ",").Replace("\n", ",");
                        dw_2.SetItemString(e.RowNumber, "provider_list", ls_find);
                        ls_provider_list = ls_find;
                    }
                    // Keeps dropdown rows whose code occurs inside the comma list. For example,
                    // the list "P1,P2" keeps P1 and P2.
                    ls_filter = string.Format("'{0}' like '%'+code+'%'", ls_provider_list);
                    dwc.SetFilter(ls_filter);
                    dwc.Filter();
                    break;
                default:
                    base.dw_2_ItemFocusChanged(sender, e);
                    // On any other column the base handler runs first, then the provider filter is
                    // cleared so the dropdown shows every provider again.
                    dwc = dw_2.GetChild("provider");
                    dwc.SetFilter("");
                    dwc.Filter();
                    return;
            }
        }

        /// <summary>
        /// Appends a restriction only when dw_main has an organ_code column, and returns as_sql
        /// plus that text. With a CenterID, organ_code must occur in OrganList between commas, so
        /// OrganList ",01,02," admits organ_code "02". Without one, rows must be verified
        /// (non-empty verifier) or belong to the login organ.
        /// </summary>
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string sql = string.Empty;

            if (dw_main.DataWindowColumnExists("organ_code"))
            {
                if (CenterID != string.Empty)
                    sql += string.Format(" and '{0}' like concat('%,',rtrim(organ_code) ,',%') ", OrganList);
                if (CenterID == string.Empty)
                {
                    sql += string.Format(" and (ifnull(verifier,'')<>'' or organ_code='{0}') ", SYS.organ_code);
                }
            }
            return as_sql + sql;
        }

        /// <summary>
        /// The incoming js is replaced by the base request. depart is blanked and organ is taken
        /// from the header's current row, or left empty when that value is null.
        /// </summary>
        public override xdic NewRequestJson(string as_type = "", xdic js = null)
        {
            js = base.NewRequestJson(as_type);
            js["depart"] = "";
            js["organ"] = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
            return js;
        }

        /// <summary>
        /// Removes depart, export and import from the request passed in. Callers must pass a
        /// non-null js, because the default null would fail on Remove.
        /// </summary>
        public override xdic ModifyRequestJson(string as_type, xdic js = null)
        {
            js.Remove("depart");
            js.Remove("export");
            js.Remove("import");
            return js;
        }
        /// <summary>
        /// "服装商品明细" rows are checked here: the commodity must be in state "正常", otherwise its state
        /// is shown and false is returned. The row then gets barcode through its commodity_chi id
        /// and DrugCode through its own code. Every other nature goes to the base check with the
        /// default cfg and as_change "YES".
        /// </summary>
        public override bool VerifyCommodityInfo(xdic rs, xdic cfg = null, string as_change = null)
        {
            bool bRe = false;
            string ls_code = string.Empty;
            string ls_barcode = string.Empty;
            string ls_state = string.Empty;
            string ls_options = string.Empty;
            string ls_lst = string.Empty;

            if (cfg == null) cfg = new xdic(new object[] { "nature", "单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码,服装商品明细",
                    "style", "0,1,2,3,4", "MastMinUnit", "YES" } );
            if (as_change == null) as_change = "YES";
            if (rs.GetString("nature") == "服装商品明细")
            {
                ls_code = rs.GetString("code");
                ls_lst = string.Format("select state from commodity where code='{0}'", SqlText(ls_code));
                ls_state = zg.GetString(ls_lst);
                if (ls_state != "正常")
                {
                    MsgBox.ShowError("该型号已" + ls_state + "!");
                    return false;
                }
                rs["code"] = ls_code;
                ls_lst = string.Format("select barcode from comm_barcode where code in (select id from commodity_chi where code='{0}')", SqlText(ls_code));
                ls_barcode = zg.GetString(ls_lst);
                rs["barcode"] = ls_barcode;
                rs["code"] = ls_code;
                ls_lst = string.Format("select barcode from comm_barcode where code='{0}'", SqlText(ls_code));
                ls_options = zg.GetString(ls_lst);
                rs["DrugCode"] = ls_options;
                bRe = true;
            }
            else
            {
                bRe = base.VerifyCommodityInfo(rs, cfg, as_change);
            }
            return bRe;
        }

        /// <summary>
        /// The value has full-width spaces turned into normal spaces and is then trimmed. An empty
        /// item or value adds no condition.
        /// </summary>
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_sql = string.Empty;
            string ls_oper = string.Empty;
            ls_value = ls_value.Replace("　", " ").Trim();        //全角变半角
            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_sql;

            switch (ls_item.ToLower())
            {
                case "organ":
                    // Prefix match on the header organ with quotes doubled: the value 01 gives "
                    // and billdata_fath.organ like '01%' ".
                    ls_sql = string.Format(" and billdata_fath.organ like '{0}%' ", ls_value.Replace("'", "''"));
                    break;
                default:
                    ls_sql = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_sql;
        }

        /// <summary>
        /// Works on dw_2 at li_row and ignores dwo and dic; it always returns true. Codes shorter
        /// than five characters are skipped.
        /// </summary>
        public override bool SetDataWindowCommodityExInfo(n_dwobject dwo, int li_row, xdic dic)
        {
            string ls_code = string.Empty;
            string ls_sql = string.Empty;
            string ls_organ = string.Empty;
            string ls_last = string.Empty;
            ls_code = dw_2.IsItemNull(li_row, "code") ? string.Empty : dw_2.GetItemString(li_row, "code");
            if (ls_code.Length < 5) return true;
            ls_last = GetWindowConfig("LastProvider", "message", "");
            // The header organ is used, falling back to the login organ when that value is null.
            ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? SYS.organ_code : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
            if (ls_code != string.Empty && ls_last == "YES")
            {
                // With LastProvider set to "YES", the most recent comm_lastcost row (by busdate)
                // for this code and organ whose billid contains "YS" is fetched. UpdateFromJson
                // keyed on "code" then writes its provider into dw_2.
                ls_sql = string.Format("select code,provider from comm_lastcost where code='{0}' and billid like '%YS%' and organ='{1}' order by busdate desc limit 1", SqlText(ls_code), SqlText(ls_organ));
                List<g.xdic> ll_list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                foreach (xdic r in ll_list)
                {
                    dw_2.UpdateFromJson(r, "code");
                }
            }
            return true;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside a quoted SQL literal.
        /// Null becomes an empty string, so O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
