/*
 * Runs the product catalogue adjustment bill (bill_043, "产品目录调整单") on adjust_fath and adjust_chi,
 * and adds an Excel import that creates one bill per supplier. The menu gains "Excel分供应商生成".
 * RightMenuClicked reads the sheet, groups its rows by supplier and then by product code, builds
 * insert and update SQL for each group, runs all of it in one transaction, and loads the new
 * headers into dw_1. Choosing a provider on the header fills contractid from the filtered contract
 * dropdown, and row focus relabels the detail price columns according to the supplier's jyfs. When
 * CenterID is set, the editing menu items are removed, except for corpid 501528 organs whose
 * nature is 8.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;

#pragma warning disable 169
namespace Jalmevik.Forest.Tiger
{
    class w_bill_provider_price : w_bill_adjust
    {
        /// <summary>
        /// Holds the operating mode of the focused header's supplier, as set in
        /// dw_1_RowFocusChanged.
        /// </summary>
        public string is_jyfs = string.Empty;

        public w_bill_provider_price(): base()
        {
        
        }
        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            List<g.xdic> menu_list_obj = null;
            menu_list_obj = base.CreateMenuList(as_menu);

            // This title is also the text that RightMenuClicked switches on to start the Excel
            // import.
            g.xdic menu_group_session = new g.xdic() { { "name", "m_exceltobill" }, { "title", "Excel分供应商生成" } };
            menu_list_obj.Add(menu_group_session);

            return menu_list_obj;
        }
        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // The auto-retrieve button panel is added only when CenterID is empty. It is placed at
            // 20,20 inside the right panel and brought in front of the panel's other controls.
            if (CenterID == string.Empty)
            {
                var of = CreateHButtonPanel("自动检索", 5, 0);
                splitContainer1.Panel2.Controls.Add(of);
                of.BringToFront();
                of.Location = new Point(20,20);
            }
        }
        public override void ue_initializtion()
        {

            // Bill settings are assigned before base.ue_initializtion runs, so the base sees them.
            // The DataWindow objects are set after the base call and so override the base's
            // choices.
            is_bill_code = "bill_043";
            is_bill_type = "产品目录调整单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_provider_price_verify";

            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";

            is_query_window = "dw_basic_bill_query";


            // Anything set below this call overrides the base initialization.
            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_provider_price_fath";
            dw_2.DataWindowObject = "dw_bill_provider_price_chi";
            dw_3.DataWindowObject = "dw_bill_provider_price_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_provider_price_fath_tree";

            // dw_tree and dw_3 share dw_1's rows. An empty header row is then inserted so the
            // window opens with one row.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);

            dw_2.Modify("memp_old_t.text='会员价'");
            dw_2.Modify("cost_new_t.text='供应商供价'");

            dw_2.is_LastColumn = "remark";


            // With CenterID set, the new, save, delete, verify and cancel items are removed from
            // the menu. The empty branch keeps them for corpid 501528 organs whose nature is 8.
            if (CenterID != string.Empty)
            {
                if (SYS.corpid == "501528" && OrganInfo.GetInt32("nature") == 8)
                {
                    
                }
                else
                {
                    // The list is comma-delimited with a leading and trailing comma, and is
                    // appended to the existing value.
                    RemoveMenuItems += ",m_new,m_save,m_delete,m_verify,m_cancel,";
                }

            }

        }
        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int ll_find = 0;
            Sybase.DataWindow.DataWindowChild dwchild;
            List<string> cont = new List<string>();
            string ls_contractid = string.Empty;

            // Only provider is handled here. Every other column goes to the base handler, but
            // provider changes never reach the base.
            switch (e.ColumnName)
            {
                case "provider":
                    dwchild = dw_1.GetChild(e.ColumnName);
                    ll_find = dwchild.FindRow("code='" + e.Data + "'", 1, dwchild.RowCount);
                    if (ll_find > 0)
                    {
                        dwchild = dw_1.GetChild("contractid");
                        // The provider filter stays on the contract dropdown after this change.
                        dwchild.SetFilter("provider='" + e.Data + "'");
                        dwchild.Filter();
                        // Of the contracts left after filtering, the id of the last row is taken.
                        // If none remain, contractid is set to empty.
                        if (dwchild.RowCount > 0) ls_contractid = dwchild.GetItemString(dwchild.RowCount, "id");
                        dw_1.SetItemString(e.RowNumber, "contractid", ls_contractid);
                        break;
                    }
                    else
                    {
                        MessageBox.Show("无效的供应商编号！");
                        // An unknown provider code shows a message and rejects the edit, leaving
                        // the previous value in place.
                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        break;
                    }
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
                
            }
        }
        public override g.xdic NewRequestJson(string as_type = "", g.xdic js = null)
        {
            // The incoming js is ignored. A fresh request is built from the base, its provider and
            // contractid are cleared, and both ctrl flags are set to NO.
            js = base.NewRequestJson(as_type, null);
            js["provider_ctrl"] = "NO";
            js["depart_ctrl"] = "NO";
            js["provider"] = "";
            js["contractid"] = "";
            if (SYS.corpid == "502214")
                js["nature"] = "厂商产品目录";
            return js;
        }


        public override void dw_1_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ls_provider = string.Empty;
            string ls_jyfs = string.Empty;
            string ls_column_name = string.Empty;
            string ls_value = string.Empty;
            base.dw_1_RowFocusChanged(sender, e);

            // Row 0 means no focused row, so the labels and is_jyfs are left as they were.
            if (e.RowNumber == 0) return;

            if ((dw_1).RowCount > 0)
            {
                ls_provider = dw_1.IsItemNull(e.RowNumber, "provider") ? string.Empty : (dw_1).GetItemString(e.RowNumber, "provider");
            }
            if (ls_provider != string.Empty)
            {
                // Escaping and line-break stripping work as in w_bill_provider_adjust, so the
                // result compares exactly with "联营".
                ls_jyfs = zg.GetSQLResult(string.Format("select jyfs from provider where code='{0}'", ls_provider.Replace("\\", "\\\\").Replace("'", "''"))).Replace("\r\n", "").Replace("\n", "");
            }
            ls_value = dw_2.Describe("costprice_t.text");

            dw_2.SetRedrawOff();
            is_jyfs = ls_jyfs;
            // Both costprice_t and cost_new_t are relabelled, but only costprice_t is checked. So
            // cost_new_t changes only when costprice_t differs from its target. The non-联营 label
            // "进 价" contains a space.
            if (ls_jyfs == "联营")
            {
                if (ls_value != "联营扣率")
                {
                    dw_2.Modify("costprice_t.text='联营扣率'");
                    dw_2.Modify("cost_new_t.text='供应商扣率'");
                }
            }
            else
            {
                if (ls_value != "进 价")
                {
                    dw_2.Modify("costprice_t.text='进 价'");
                    dw_2.Modify("cost_new_t.text='供应商报价'");
                }
            }

            dw_2.SetRedrawOn();




        }

        /// <summary>
        /// Dispatches on the clicked menu item's text. Both the mixed-case and upper-case titles
        /// start the Excel import, and any other item goes to the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {

            string ls_name = string.Empty;
            string ls_id = string.Empty;
            string ls_sql = string.Empty;
            List<g.xdic> rowobj_header = null;
            List<g.xdic> rowobj_detail = null;
            string ls_line = string.Empty;
            string ls_depart = string.Empty;
            string ls_provider = string.Empty;
            string ls_item_source = string.Empty;
            string ls_login_item = string.Empty;

            string ls_tips = string.Empty;
            string ls_amt = string.Empty;
            string ls_errors = string.Empty;
            string ls_province = string.Empty;
            string ls_texts = string.Empty;
            System.Text.StringBuilder ls_alltexts = new System.Text.StringBuilder();
            g.xdic obj_row;
            g.xdic obj_detail = new g.xdic();
            string ls_filter = string.Empty;
            string ls_filename = string.Empty;
            string findfile = string.Empty;
            int li_find = 0;
            int li_count = 0;
            decimal ld_value = 0;
            string kd = string.Empty;
            List<string> fathids = new List<string>();
            string pc = string.Empty;
            string ls_code = string.Empty;
            string ls_allfaths = string.Empty;
            string ls_provider_name = string.Empty;
            List<g.xdic> subrows = null;

            string ls_apptitle = string.Empty;
            // If the sender is not a menu item, the title stays empty and the call falls through
            // to the base.
            if (sender is ToolStripMenuItem) ls_apptitle = ((ToolStripMenuItem)sender).Text;

            switch (ls_apptitle)
            {
                case "Excel分供应商生成":
				case "EXCEL分供应商生成":
                    // Maps sheet column headers to field names. The four supplier headers all map
                    // to provider, product number and barcode both map to code, and the two price
                    // headers map to cost_new and price_new.
                    obj_detail = new g.xdic();
                    obj_detail["供货商名称"] = "provider";
                    obj_detail["供货商"] = "provider";
                    obj_detail["主供货商名称"] = "provider";
                    obj_detail["供应商"] = "provider";
                    obj_detail["商品编号"] = "code";
                    obj_detail["条码"] = "code";
                    obj_detail["进价"] = "cost_new";
                    obj_detail["售价"] = "price_new";

                    OpenFileDialog adlg = new OpenFileDialog();
                    // The dialog opens in Program.CurrentDirectory when that is set and exists,
                    // and on the desktop otherwise.
                    if (Program.CurrentDirectory == string.Empty || !Directory.Exists(Program.CurrentDirectory))
                    {
                        adlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }
                    else
                    {
                        adlg.InitialDirectory = Program.CurrentDirectory;
                    }
                    // A non-empty ImportFilter replaces the default Excel filter.
                    if (ImportFilter == string.Empty)
                        ls_filter = @"Excel文件)|*.xls;*.xlsx";
                    else
                        ls_filter = ImportFilter;
                    adlg.Filter = ls_filter;
                    // Cancelling the dialog returns without changing anything.
                    if (adlg.ShowDialog(this) != DialogResult.OK) return;
                    ls_filename = adlg.FileName;
                    if (ls_filename == string.Empty) break;

                    // If the result is null or empty, the import stops with an error and nothing
                    // is written.
                    rowobj_header = ConvertExcelToJson(null, ls_filename, obj_detail, "商品编码,商品编号,商品条码,条码,品名编号");
                    if (rowobj_header == null || rowobj_header.Count <= 0)
                    {
                        MsgBox.ShowError("文件格式似乎不对!");
                        return;
                    }


                    // Rows are grouped by their exact provider text, so each distinct supplier
                    // value in the sheet becomes one bill.
                    var groupsFilesByTypeCondition =
                        from selectedItem in rowobj_header
                        group selectedItem by Tuple.Create(selectedItem.GetString("provider")) into groupByTypeCondition
                        select groupByTypeCondition;

                    foreach (var subrow in groupsFilesByTypeCondition)
                    {
                        // Each supplier group gets its own bill id from the server, using the last
                        // two characters of the organ code. An empty id aborts the whole import
                        // before any SQL runs, because SQL is executed only after this loop.
                        pc = zg.GetServerBillid(SYS.corpid, is_bill_code, SYS.organ_code.right(2));
                        if (pc == string.Empty)
                        {
                            MsgBox.ShowError("单据号生成失败!");
                            return;
                        }
                        obj_row = new g.xdic();
                        obj_row["corpid"] = SYS.corpid;
                        obj_row["id"] = pc;
                        obj_row["provider"] = subrow.Key.Item1;
                        obj_row["busdate"] = DateTime.Today;
                        obj_row["recdate"] = DateTime.Now;
                        obj_row["operator"] = op_name;
                        obj_row["organ_code"] = SYS.organ_code;
                        obj_row["bill_type"] = is_bill_type;
                        // Collects the sheet rows that belong to this supplier group.
                        var results = rowobj_header.FindAll(row => row.GetString("provider") == obj_row.GetString("provider"));
                        ls_provider_name = obj_row.GetString("provider");
                        findfile = ls_provider_name;
                        // For "Acme[1001]", the ']' cut gives "Acme[1001" and the '[' cut then
                        // gives "1001". A name without brackets is kept whole.
                        li_find = findfile.IndexOf("]");
                        if (li_find > 0) findfile = findfile.Substring(0, li_find);
                        li_find = findfile.IndexOf("[");
                        if (li_find < 0) { } else findfile = findfile.Substring(li_find + 1);

                        // Inserts the header with the raw supplier text from the sheet as
                        // provider. The updates that follow resolve that text to a supplier code.
                        ls_sql = ForestJson.to_sql(obj_row, "adjust_fath", "", "corpid,id,provider,busdate,recdate,operator,organ_code,bill_type", "", ";", 0);
                        ls_alltexts.AppendLine(ls_sql);

                        // First, the header's provider is replaced by the code of a provider whose
                        // name contains the sheet text. Then contractid is taken from a contract
                        // of that provider. Both statements go into the same batch after the
                        // insert, so they see the new row.
                        ls_sql = string.Format(
                         @"update adjust_fath inner join provider on provider.name like concat('%',adjust_fath.provider,'%')
											set adjust_fath.provider=provider.code where adjust_fath.id='{0}';
                                        update adjust_fath inner join contract on contract.provider=adjust_fath.provider
											set adjust_fath.contractid=contract.id where adjust_fath.id='{0}';"
                          , pc);

                        ls_alltexts.AppendLine(ls_sql);


                        // Detail lines are deduplicated by code per supplier. The cost_new and
                        // price_new values from the first sheet row of each code are written
                        // here.
                        var results2 =
                        from selectedItem in results
                        group selectedItem by Tuple.Create(selectedItem.GetString("code")) into groupByTypeCondition
                        select groupByTypeCondition;

                        foreach (var subrow2 in results2)
                        {

                            // Detail lines are built per distinct code. code and barcode both
                            // start as the sheet value until the updates below resolve them.
                            obj_detail = new g.xdic();
                            obj_detail["corpid"] = SYS.corpid;
                            obj_detail["id"] = pc;
                            obj_detail["code"] = subrow2.Key.Item1;
                            obj_detail["barcode"] = subrow2.Key.Item1;
                            obj_detail["costprice"] = 0;
                            // Values that fail to parse become 0. A price of 0 is later replaced
                            // by commodity.price in the update below, while cost_new stays 0.
                            obj_detail["cost_new"] = decimal.TryParse(subrow2.First().GetString("cost_new"), out ld_value) ? ld_value : 0;
                            obj_detail["price"] = decimal.TryParse(subrow2.First().GetString("price_new"), out ld_value) ? ld_value : 0;
                            obj_detail["memprice"] = 0;
                            obj_detail["tick"] = li_count * 100;
                            // Each detail line gets a new lowercase GUID as its kd.
                            obj_detail["kd"] = base_function.GenerateGUID().ToLower();
                            ls_sql = ForestJson.to_sql(obj_detail, "adjust_chi", "", "corpid,id,code,barcode,costprice,cost_new,price,memprice,tick,kd", "", ";", 0);
                            ls_alltexts.AppendLine(ls_sql);
                        }
                        // The first update turns a main barcode into the product code. The second
                        // then copies current cost and prices into the old columns and into the
                        // working columns not set from the sheet. This order is required so that barcode rows match
                        // commodity.code.
                        ls_sql = string.Format(
                                        @"update adjust_chi inner join commodity on commodity.main_barcode=adjust_chi.code
											set adjust_chi.code=commodity.code where adjust_chi.id='{0}';
                                        update adjust_chi inner join commodity on commodity.code=adjust_chi.code
											set adjust_chi.cost_old=commodity.costprice,
                                                adjust_chi.costprice=commodity.costprice,
											    adjust_chi.price=if(adjust_chi.price=0,commodity.price,adjust_chi.price),
											    adjust_chi.memprice=commodity.memprice,
											    adjust_chi.price_old=commodity.price,
											    adjust_chi.memp_old=commodity.memprice,
											    adjust_chi.barcode=ifnull(commodity.main_barcode,'') where adjust_chi.id='{0}';
											", pc);
                        ls_alltexts.AppendLine(ls_sql);
                        // Only ids whose SQL was appended are recorded. These drive both the
                        // execution check and the later reload.
                        fathids.Add(pc);

                    }
                    // When no bill was built, nothing is executed. Otherwise every insert and
                    // update for every supplier runs as one transaction. On failure the server
                    // error is shown and the window is left as it was.
                    if (fathids.Count > 0)
                    {
                        if (!zg.ExecuteSQLTransaction(ls_alltexts.ToString()))
                        {
                            MsgBox.ShowError(zg.ErrorMessage);
                            return;
                        }
                        // Builds a quoted id list. For example, ids A1 and A2 give 'A1','A2'.
                        ls_allfaths = "'" + string.Join("','", fathids) + "'";

                        ls_sql = string.Format(@"select * from adjust_fath where id in ({0});", ls_allfaths);
                        // Headers are reloaded from the database, so the window shows the provider
                        // codes and contract ids resolved by the updates.
                        rowobj_header = zg.GetSQLJSon(ls_sql) as List<g.xdic>;

                        dw_1.SetRedrawOff();
                        dw_2.SetRedrawOff();
                        // Both windows are cleared and BillRetrieved is emptied before the new
                        // headers are imported.
                        dw_1.Reset();
                        dw_2.Reset();
                        BillRetrieved.Clear();
                        dw_1.ImportJson(rowobj_header);
                        // Marks the imported rows as unmodified so a later save does not treat
                        // them as new. Scrolling to row 1 then focuses the first new bill.
                        dw_1.ResetUpdateStatus();
                        dw_1.ScrollToRow(1);
                        dw_2.SetRedrawOn();
                        dw_1.SetRedrawOn();
                    }

                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }

        }
    }
}
