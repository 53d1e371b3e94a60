/*
 * Runs the stock-count bill window on top of the shared bill-adjustment form. ue_initializtion
 * sets the bill code, the verify and rollback procedures, the tables and the DataWindow objects,
 * and shares the header rows in dw_1 with the tree and footer views. When a bill is added,
 * ue_addtive fills the header date, organization and location from dw_1's location child list or
 * from the header row above. Typing a code in dw_2 resolves it to one or more commodities, expands
 * clothing models into their detail items, and writes each one into its own detail row. The query
 * overrides build SQL filter fragments for bills, providers, locations and commodities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Data;
using System.Drawing;
using Jalmevik.Forest.Tiger;

namespace Jalmevik.Forest.Tiger
{
    //票据汇总调整
    class w_bill_check : w_bill_adjust
    {
        public string ls_where = string.Empty;
        /// <summary>
        /// Child list of dw_1's "import" column. OnLoad fetches it once; ue_addtive and
        /// dw_1_ItemChanged read it and may insert into it. It stays null until OnLoad has run.
        /// </summary>
        private DataWindowChild idwc_depart = null;

        public w_bill_check()
        {
            // Multiple预览对应关系
            dw_2.PrimaryKeyColumn = "nd,kd";
        }
        public override void SetFormLayout()
        {
            // The base layout runs first, so the panel is added after the controls already in
            // Panel2. BringToFront keeps it above them at its fixed position.
            base.SetFormLayout();
            Panel lobjPanel = CreateHButtonPanel("全部审核", 5, 0);
            this.splitContainer1.Panel2.Controls.Add(lobjPanel);
            lobjPanel.BringToFront();
            lobjPanel.Location = new System.Drawing.Point(20, 20);
        }
        //储存货位
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string ls_depart = string.Empty;
            string ls_code = string.Empty;
            string ls_name = string.Empty;
            // base.OnLoad runs before the child is fetched, so dw_1 is already set up when
            // GetChild is called.
            idwc_depart = dw_1.GetChild("import");
        }
        public override void ue_initializtion()
        {
            is_bill_code = "bill_015";
            is_bill_type = "商品实盘单";
            // The title is the organ code minus its first two characters, plus the first two
            // characters of the configured message. Substring throws if the organ code is shorter
            // than two characters.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_check_verify";
            is_cancel_proc = "up_check_rollback";
            DSTable = "check_fath";
            FathTable = "check_fath";
            DetailTable = "check_chi";
            
            is_query_window = "dw_bill_check_query";

            // Bill codes, procedure names and table names are assigned before the base initializer
            // runs. The DataWindow objects are assigned only after it returns.
            base.ue_initializtion();
           
           dw_1.DataWindowObject = "dw_bill_check_fath";
            // The three listed corporation ids get the clothing detail layout for dw_2; every
            // other id gets the standard one.
            if (SYS.corpid == "502179"|| SYS.corpid == "500935" || SYS.corpid == "502173")
            {
                dw_2.DataWindowObject = "dw_bill_check_chi_costume";
            }
            else
            {
                dw_2.DataWindowObject = "dw_bill_check_chi";
            }
            dw_2.is_LastColumn = "amount";
            dw_3.DataWindowObject = "dw_bill_check_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_check_fath_tree";
            // 初始化表头数据
            dw_1.ShareData(dw_tree);
            // dw_tree and dw_3 now show the same rows as dw_1, so the single header row inserted
            // next appears in all three views.
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
            // When the CHHIDE_STOCK configuration has STATUS "1", the stock_amou column is hidden
            // in the detail grid.
            if (Program.GetSystemConfig("CHHIDE_STOCK", "STATUS", "") == "1")
                dw_2.Modify("stock_amou.visible=0");

        }

        //新增编辑按钮
        public override bool ue_addtive()
        {
            string organ = string.Empty;
            string import = string.Empty;
            string depart = string.Empty;
            string founddepart = string.Empty;
            int i = 0;
            int findi = 0;
            int li_row = 0;

            // The base call creates the new header row, and il_CurrentRow then points at it. If
            // the base call fails, no defaults are applied.
            if (!base.ue_addtive())
                return false;
            li_row = dw_1.il_CurrentRow;
            // The business date is cleared first. It is then filled only when the busdate dropdown
            // holds exactly one row; with zero or several rows it stays null for the user to pick.
            dw_1.SetItemNull(li_row, "busdate");
            DataWindowChild ldw_busdate = dw_1.GetChild("busdate");
            if (ldw_busdate.RowCount == 1) dw_1.SetItemDateTime(li_row, "busdate", ldw_busdate.GetItemDateTime(1, "busdate"));
            //设置货位编码的默认值，优先取卖场部的
            i = idwc_depart.FindRow("nature='M1' or nature='M4'", 1, idwc_depart.RowCount);
            // i finds a location whose nature is M1 or M4, and findi finds an existing "卖场" entry.
            findi = idwc_depart.FindRow("depart='卖场'", 1, idwc_depart.RowCount);
            // A "卖场" row is added at the top of the child list only when an M1 or M4 location
            // exists and no such row is present yet. The new row has no organ value, so the
            // counting loop below skips it.
            if (i > 0 && findi <= 0)
            {
                i = idwc_depart.InsertRow(1);
                idwc_depart.SetItemString(i, "depart", "卖场");
                idwc_depart.SetItemString(i, "name", "[卖场]卖场");

            }
            
            // The loop counts the distinct non-empty organ values in the child list. Duplicates
            // are found by a substring search in the comma-joined list, so once "A01," has been
            // collected, "A0" also counts as seen.
            findi = 0;
            for (i = 1; i <= idwc_depart.RowCount; i++)
            {
                depart = idwc_depart.IsItemNull(i, "organ") ? string.Empty : idwc_depart.GetItemString(i, "organ");
                if (depart == string.Empty) continue;
                if (founddepart.IndexOf(depart) >= 0) continue;
                founddepart = founddepart + depart + ",";
                findi++;
            }
            // This needs at least two list rows. If they span exactly one organization, that organ
            // is copied from the first row whose location is not "卖场". For example, with rows [卖场,
            // A1/01, A2/01], the count is 1, organ becomes 01 and import becomes "卖场".
            if (idwc_depart.RowCount >= 2)
            {
                i = idwc_depart.FindRow("depart<>'卖场'", 1, idwc_depart.RowCount);
                if (i > 0 && findi == 1)
                {
                    depart = idwc_depart.IsItemNull(i, "organ") ? string.Empty : idwc_depart.GetItemString(i, "organ");
                    dw_1.SetItemString(dw_1.il_CurrentRow, "organ", depart);
                }
                i = idwc_depart.FindRow("depart='卖场'", 1, idwc_depart.RowCount);
                // When a "卖场" row exists, the method returns here, so the copy from the previous
                // header row below is skipped.
                if (i > 0)
                {
                    dw_1.SetItemString(dw_1.il_CurrentRow, "import", "卖场");
                    return true;
                }
            }
            // Otherwise organ and import are copied from the header row above. On the first row
            // both become empty strings, and this can overwrite an organ set just above.
            i = dw_1.il_CurrentRow - 1;
            if (i > 0)
            {
                depart = dw_1.IsItemNull(i, "organ") ? string.Empty : dw_1.GetItemString(i, "organ");
                import = dw_1.IsItemNull(i, "import") ? string.Empty : dw_1.GetItemString(i, "import");
            }
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", depart);
            dw_1.SetItemString(dw_1.il_CurrentRow, "import", import);
            return true;
        }
        public override bool VerifyCommodityInfo(g.xdic rs, g.xdic cfg = null, string as_change = null)
        {
            bool ok = false;
            List<g.xdic> list = null;
            string s = string.Empty;
            string code = string.Empty;
            string sql = string.Empty;
            string newcode = string.Empty;
            string value = string.Empty;
            string barcode = string.Empty;

            string drugcode = string.Empty;
            // When no config is passed, a default list of commodity natures and style codes is
            // handed to the base check. The clothing-detail branch below never uses it.
            if(cfg == null)
                cfg = new g.xdic {
                    {"nature", "单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码,服装商品明细,产成品"},
                    {"style", "0,1,2,3,4,5,6,7,8"}
                };
            // Clothing detail items skip the base check. They must have state "正常" in commodity;
            // any other state rejects the item, and the message shows the state that was found.
            if(rs.GetString("nature") == "服装商品明细")
            {
                code = rs.GetString("code");
                sql = string.Format("select state from commodity where code='{0}'", SqlQuote(code));
                sql = zg.GetString(sql);
                if (sql != "正常")
                {
                    MsgBox.ShowError("该型号已"+sql+"!");
                    return false;
                }
                rs["code"] = code;
                // barcode takes the value linked through commodity_chi ids, and DrugCode takes the
                // value keyed directly by the item code. Both come from comm_barcode.
                sql = string.Format("select barcode from comm_barcode where code in (select id from commodity_chi where code='{0}')", SqlQuote(code));
                barcode = zg.GetString(sql);
                rs["barcode"] = barcode;
                rs["code"] = code;
                sql = string.Format("select barcode from comm_barcode where code='{0}'", SqlQuote(code));
                drugcode = zg.GetString(sql);
                rs["DrugCode"] = drugcode;
                ok = true;
            }
            else
            {
                ok = base.VerifyCommodityInfo(rs, cfg, as_change);
            }
            return ok;
        }
        //dw_1 ,货位编码选择
        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_organ = string.Empty;
            string ls_import = string.Empty;
            string ls_data = string.Empty;
            int i = 0;
            string ls_exdata = string.Empty;
            string ls_filter = string.Empty;
            DataWindowChild ldwc_import = null;

            // The base handler runs first. If it rejects the value, no location or organization
            // defaulting takes place.
            base.dw_1_ItemChanged(sender,e);
            if (e.Action == ItemChangedAction.Reject)
                return;
            switch (e.ColumnName)
            {
                case "import":
                    ls_import = e.Data;
                    // ldwc_import is the same child as idwc_depart. Picking a location copies that
                    // location's organ into the header; the location itself is not checked
                    // further.
                    ldwc_import = dw_1.GetChild("import");
                    ls_filter = string.Format("code='{0}'", ls_import);
                    i = ldwc_import.FindRow(ls_filter, 1, ldwc_import.RowCount);
                    if (i > 0)
                    {
                        ls_organ = ldwc_import.GetItemString(i, "organ");
                        dw_1.SetItemString(e.RowNumber, "organ", ls_organ);
                    }
                    return;
                case "organ":
                    ls_organ = e.Data;
                    ls_import = dw_1.IsItemNull(e.RowNumber, "import") ? string.Empty : dw_1.GetItemString(e.RowNumber, "import");
                    break;
                default:
                    return;
            }
            // After an organ change, an empty location defaults to "卖场".
            if (ls_import == string.Empty)
            {
                dw_1.SetItemString(e.RowNumber, "import", "卖场");
                return;
            }
            // A location other than "卖场" must have a child row with this organ and code, or it is
            // reset to "卖场". For example, changing organ to 02 while import is A1 under 01 finds
            // no row and resets import.
            if (ls_import == "卖场") return;
            ls_filter = string.Format("organ='{0}' and code='{1}'", ls_organ, ls_import);
            i = idwc_depart.FindRow(ls_filter, 1, idwc_depart.RowCount);
            if (i == 0)
            {
                dw_1.SetItemString(e.RowNumber, "import", "卖场");
            }
        }
        //查询按钮
        public override void ue_DataWindowButtonClicked()
        {
            // Delegates to the overload, passing the organ column.
            ue_DataWindowButtonClicked("organ");
        }
        public override string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            string ls_where = string.Empty;
            // The filter is added only when dw_main has an organ_code column. With a CenterID set,
            // it admits this organ's bills and verified bills of the center. Without one, it
            // admits this organ's bills and any verified bill. ifnull treats a null verifier as
            // empty, that is, as unverified.
            if (dw_main.DataWindowColumnExists("organ_code"))
            {
                if (CenterID != string.Empty)
                {
                    ls_where += string.Format(" and (organ_code='{0}' or (organ_code='{1}' and ifnull(verifier,'')<>'')) ", SYS.organ_code, CenterID);
                } else
                {
                        ls_where += string.Format(" and (organ_code='{0}' or ifnull(verifier,'')<>'') ", SYS.organ_code, CenterID);
                }
            }
            // The fragment, possibly empty, is merged into the query by gf_add_where.
            as_sql = base_function.gf_add_where(as_sql, ls_where);
            return as_sql;
         }
        //按提供商过滤
        public override string AddCondition(string ls_item, string ls_value)
        {
            string ls_str = string.Empty;
            string ls_table = "commodity";
            string ls_providers = string.Empty;
            // Full-width spaces become ASCII spaces before trimming, so a value of only full-width
            // spaces counts as empty and adds no condition.
            ls_value = ls_value.Replace("　"," ").Trim();
            if (ls_item == string.Empty || ls_value == string.Empty)
                return ls_str;
            if (DSTable != string.Empty)
            {
                ls_table = DSTable;
            }
            else if (FathTable != string.Empty)
            {
                ls_table = FathTable;
            }
            else if (DetailTable != string.Empty)
            {
                ls_table = DetailTable;
            }
            if (ls_value != string.Empty)
            {
                // Items are matched case-insensitively. Typed values are escaped with SqlQuote
                // before going into SQL.
                switch (ls_item.ToLower())
                {
                    case "provider":
                        // A value containing a comma is a provider list. It is wrapped in commas
                        // and matched against each provider, so "P1,P2" becomes ",P1,P2," and
                        // matches provider P2 through "%,P2,%". A value without a comma is a
                        // prefix match on provider.
                        if (ls_value.StartsWith(",") || ls_value.IndexOf(",") >= 0)
                            ls_str = string.Format(" and exists(select 1 from commodity,check_chi where '{0}' like concat('%,',commodity.provider,',%') and check_chi.code=commodity.code and check_chi.id=check_fath.id) ", "," + SqlQuote(ls_value) + ",", ls_table);
                        else
                            ls_str = string.Format(" and exists(select 1 from commodity,check_chi where commodity.provider like '{0}%' and check_chi.code=commodity.code and check_chi.id=check_fath.id) ", SqlQuote(ls_value), ls_table);
                        break;
                    case "frame":
                    case "billid":
                        // frame and billid both prefix-match either the bill id or the source id.
                        ls_str = string.Format(" and (check_fath.billid like '{0}%' or check_fath.sourceid like '{0}%') ", SqlQuote(ls_value));
                        break;
                    case "organ":
                        ls_str = string.Format(" and check_fath.organ like '{0}%' ", SqlQuote(ls_value));
                        break;
                    case "depart":
                        // Prefix-matches the location. It also accepts "卖场" bills whose
                        // organization owns a sys_depart code with that prefix.
                        ls_str = string.Format(" and (check_fath.import like '{0}%' or (check_fath.import='卖场' and check_fath.organ in (select sys_depart.organ from sys_depart where sys_depart.code like '{0}%'))) ", SqlQuote(ls_value));
                        break;
                    case "code":
                        // Selects bills whose detail has the exact code, a detail item of that
                        // clothing model through commodity_chi, or a barcode ending with the
                        // value.
                        ls_str = string.Format(" and (check_fath.id in (select id from check_chi where code='{0}' or code in(select id from commodity_chi where code='{0}') or barcode like '%{0}')) ", SqlQuote(ls_value));
                        break;
                    default:
                        // Items not handled here fall through to the base implementation.
                        ls_str = base.AddCondition(ls_item, ls_value);
                        break;
                }
            }
            return ls_str;
        }
        public override string AddDetailCondition(string ls_item, string ls_data)
        {
            string ls_sql = string.Empty;
            // Matching is case-sensitive here. For "code" the fragment is empty, so code filtering
            // comes only from the check_fath subquery built in AddCondition.
            switch (ls_item)
            {
                case "code":
                    break;
                default:
                    ls_sql = base.AddDetailCondition(ls_item, ls_data);
                    break;
            }
            return ls_sql;
        }

        public override g.xdic NewRequestJson(string as_type = "",  g.xdic js = null)
        {
            string ls_temp = string.Empty;
            DateTime ldt = DateTime.Today;
            // The js argument is not passed on; the base is called with null. busdate is then
            // taken from the current header row, or today when it is null, and formatted as
            // yyyy-MM-dd.
            js = base.NewRequestJson(as_type, null);
            ldt = dw_1.IsItemNull(dw_1.il_CurrentRow, "busdate") ? DateTime.Today : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "busdate");
            js["busdate"] = ldt.ToString("yyyy-MM-dd");
            return js;
        }

        //dw_1编辑框聚焦
        public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            string ls_data = string.Empty;
            string ls_tmp = string.Empty;
            string ls_value = string.Empty;
            string ls_sql = string.Empty;
            DataWindowChild ldwc = null;
            // The busdate dropdown loads from the server the first time it gets focus while empty;
            // that case does not call the base handler. All other columns go to the base handler.
            switch (e.ColumnName)
            {
                case "busdate":
                    ldwc = dw_1.GetChild("busdate");
                    if (ldwc.RowCount <= 0)
                    {
                        DataWindowChildLoadInfo(null, this.dw_1, "busdate", "server", "yes", "no");
                    }
                    break;
                default:
                    base.dw_1_ItemFocusChanged(sender, e);
                    break;
            }
        }
        //录入前对详情的单个对象进行更改
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            string ls_data = string.Empty;
            DateTime ldt = DateTime.Today;
            string price_str = string.Empty;
            string cardcode = string.Empty;
            string acctcode = string.Empty;
            string acctname = string.Empty;
            string name = string.Empty;
            object obj_price = null;
            double amount = 0;
            string ls_ref = string.Empty;
            string sql = string.Empty;
            string ls_where = string.Empty;
            string taxrate = string.Empty;
            string provider = string.Empty;
            string buyer = string.Empty;
            double bargain = 0;
            string barcode = string.Empty;
            string shape_no = string.Empty;
            string item = string.Empty;
            string code = string.Empty;
            string ls_value = string.Empty;
            int li_row_source = e.RowNumber;
            List<g.xdic> list = null;
            object notuse = null;
            g.xdic rs = new g.xdic();
            bool ok;
            string msg = string.Empty;
            string ls_code = string.Empty;
            string ls_import = string.Empty;

            string drugcode = string.Empty;
            // While the bill is being verified, the edit is ignored and the base handler is not
            // called. Editing before a bill exists is rejected.
            if (ib_verify) return;
            if (is_billid == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }
            provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            switch (e.ColumnName)
            {
                case "code":
                    // For a user edit, the typed text is looked up with GetCommodityList. For an
                    // application-raised edit, the commodities come from the rows already in
                    // dw_commodity_list.
                    if (IsAppEvent == false)
                    {
                        rs["sender"] = sender is n_dwobject ? (sender as n_dwobject).Name : null;
                        obj_price = GetCommodityList(e.Data, rs, true);
                        // A result whose code is "cancel" rejects the edit.
                        if (obj_price is g.xdic && (obj_price as g.xdic).GetString("code") == "cancel")
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        if (obj_price is List<g.xdic>)
                        {
                            list = obj_price as List<g.xdic>;
                        }
                        //处理服装货号
                        var costumes = list?.FindAll(row => row.GetString("nature") == "服装商品");
                        if(costumes != null && costumes.Count > 0)
                        {
                            var codes = "'" + string.Join("','", costumes.Select(row => SqlQuote(row.GetString("code")))) + "'";
                            //插入服装商品明细 
                            sql = string.Format("select * from commodity where code in (select code from commodity_chi where id in ({0})) and state='正常'", codes);
                            var newcostumes = zg.GetSQLJSon(sql) as List<g.xdic>;
                            foreach(g.xdic js in costumes)
                            {
                                list.Remove(js);
                            }
                            
                            //重新读取barcode
                            var _newcostumes = newcostumes.FindAll(row => row.GetString("nature") == "服装商品明细");
                            // The loop walks the FindAll copy, so removing and re-adding in
                            // newcostumes is allowed. Each refreshed item ends up at the end of
                            // newcostumes, carrying its new barcode and DrugCode.
                            foreach(var ss in _newcostumes)
                            {
                                var js = ss;
                                code = js.GetString("code");
                                sql = string.Format("select barcode from comm_barcode where code in (select id from commodity_chi where code='{0}')", SqlQuote(code));
                                barcode = zg.GetString(sql);
                                js["barcode"] = barcode;
                                js["code"] = code;
                                sql = string.Format("select barcode from comm_barcode where code='{0}'", SqlQuote(code));
                                drugcode = zg.GetString(sql);
                                js["DrugCode"] = drugcode;
                                newcostumes.Remove(ss);
                                newcostumes.Add(js);
                            }
                            // With several detail items, a multi-select dialog picks from them,
                            // and either a list or a single result is accepted. A single item is
                            // added without asking. With none, the model simply disappears from
                            // the list.
                            if(newcostumes.Count > 1)
                            {
                                var dlg = new w_commodity_choose();
                                dlg.dw_1.LibraryList = is_LibraryList;
                                dlg.dw_1.DataWindowObject = dw_commodity_list.DataWindowObject;
                                dlg.is_corpid = SYS.corpid;
                                dlg.Tag = newcostumes;
                                dlg.MultipleChoose = true;
                                DialogResult result = dlg.ShowDialog();
                                // If the dialog is cancelled, the method returns without adding
                                // any clothing rows and rejects the typed value.
                                if (result != DialogResult.OK) { e.Action = ItemChangedAction.Reject; return; }
                                object v = dlg.Tag;
                                if (v is List<g.xdic>)
                                {
                                    costumes = dlg.Tag as List<g.xdic>;
                                }
                                else if (v is g.xdic)
                                {
                                    var ls = new List<g.xdic>();
                                    ls.Add(dlg.Tag as g.xdic);
                                    costumes = ls;
                                }
                                list.AddRange(costumes);
                            }else
                                list.AddRange(newcostumes);
                        }
                    }
                    else
                    {
                        if (dw_commodity_list.RowCount > 0) list = dw_commodity_list.ExportJson();
                    }
                    // Only a null list rejects the edit, showing the lookup's Errmsg or a default
                    // message. An empty list leaves the loop with nothing written.
                    if (list == null)
                    {
                        msg = rs?.GetString("Errmsg");
                        if (string.IsNullOrEmpty(msg)) msg = "无效的商品编号";
                        e.Action = ItemChangedAction.Reject;
                        MsgBox.Show(msg);
                        return;
                    }
                    // One request is reused for every commodity; only code, barcode and nature
                    // change on each pass.
                    rs = this.NewRequestJson("", rs ?? new g.xdic { { "sender", (sender as Control)?.Name } });
                    foreach (var js in list)
                    {
                        rs["code"] = js["code"];
                        rs["barcode"] = js["main_barcode"];
                        rs["nature"] = js["nature"];
                        ls_data = zg.GetCommodityInfo(rs);
                        // If any lookup or check below fails, the edit is rejected. Rows already
                        // written for earlier commodities stay in dw_2.
                        if (zg.IsCompleted != 1)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        g.xdic newjs = g.xjson.to_object(ls_data) as g.xdic;
                        // barcode is removed from the server reply before merging, so the barcode
                        // chosen earlier (for example a clothing item's) is kept.
                        newjs.Remove("barcode");
                        foreach (var kv in newjs)
                        {
                            js[kv.Key] = kv.Value;
                        }
                        if (!VerifyCommodityInfo(js, null, null))
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        ls_data = js.GetString("code");
                        if (ls_data == string.Empty) continue;
                        if(dw_2_CheckDataInput(sender, e, ls_data, ref ls_value)==1)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        //获取扩展的val_数据
                        object constr = GetCommodityInfoEx(zg, js);
                        // Extension data may come back as one dictionary, an array or a list. Only
                        // the first element's fields are merged into the commodity.
                        if (constr != null)
                        {
                            object[] objs = null;
                            if (constr is g.xdic)
                            {
                                objs = new object[] { constr as g.xdic };
                            }else if (constr is object[])
                            {
                                objs = constr as object[];
                            }
                            else if (constr is IList<object>)
                            {
                                objs = (constr as IList<object>).ToArray();
                            }

                            if (objs != null && objs.Length > 0)
                            {
                                foreach (KeyValuePair<string, object> kv in objs[0] as g.xdic)
                                {
                                    js[kv.Key] = kv.Value;
                                }
                            }
                        }
                        // The first commodity fills the edited row. Each later one gets a new row
                        // from InsertRow(0), which appends it. For example, editing row 1 of 5
                        // with two commodities fills row 1 and then row 6.
                        if (li_row_source > e.RowNumber) li_row_source = dw_2.InsertRow(0);
                        //新产值数据
                        ok = DataWindowCheckBeforeChanged(dw_2, li_row_source, e.ColumnName, ls_data, ref msg);
                        if (!ok)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }

                        dw_2.SetItemString(li_row_source, "code", ls_data);
                        //处理商品主检信息
                        e.Action = ItemChangedAction.RejectAndAllowFocusChange;
                        ls_value += ",code,";
                        ok = SetDataWindowCommodityInfo(dw_2, li_row_source, js, false, ls_value);
                        if (!ok)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        //扩展val_数据
                        ok = SetDataWindowCommodityExInfo(dw_2, li_row_source, js); 
                        if (!ok)
                        {
                            e.Action = ItemChangedAction.Reject;
                            return;
                        }
                        //extend data
                        js["line_no"] = li_row_source;
                        li_row_source++;
                    }
                    // Edits to code end here; every other column goes to the base handler.
                    return;
            }
            base.dw_2_ItemChanged(sender, e);
        }

        private static string SqlQuote(string value)
        {
            // Doubles each single quote for SQL literals, so O'Neil becomes O''Neil. A null value
            // returns null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
