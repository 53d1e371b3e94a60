/*
 * Handles the cash fee confirmation bill with header dw_1, detail dw_2, and a footer and tree list
 * that share dw_1's data. A button or a double-click on a detail code opens a batch dialog for
 * picking fee rows. With a provider on the current header, the picked rows are added to the
 * current bill. Otherwise they are grouped into new bills, each with its own server-issued id.
 * When dw_2 gains focus or the focused column changes, the code dropdown is filtered to the
 * header's provider and contract.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_cashfee_pay : w_bill_acc_provider
    {
        public w_bill_cashfee_pay()
        {
            is_bill_code = "bill_167";
            is_bill_type = "现金费用收取确认单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            dw_2.is_LastColumn = "remark";
            dw_2.is_FirstColumn = "feecode";
            dw_2.is_FindStr = "(isnull(feecode) or feecode='')";
            dw_2.is_Primary = "feecode";
            is_verify_proc = "up_cashfee_pay_verify";
            is_cancel_proc = "up_cashfee_pay_rollback";
            // Replays ItemFocusChanged for the current cell when the grid regains focus, so the
            // code dropdown filter is refreshed then as well as on column moves.
            dw_2.GotFocus += new EventHandler(dw_2_GotFocus);
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            DataWindowChild dwc = dw_1.GetChild("organ");
            // InsertRow(1) puts the entry before the first row, so the empty-code item 全部门店
            // appears at the top of the organ dropdown.
            dwc.InsertRow(1);
            dwc.SetItemString(1, "code", "");
            dwc.SetItemString(1, "name", "全部门店");
        }
        public override void SetFormLayout() {
            base.SetFormLayout();
            // RightMenuClicked matches Button senders by their Text, so this caption must equal
            // the case label there.
            Panel p1 = CreateHButtonPanel("检索费用单", 3, 0);
            splitContainer1.Panel2.Controls.Add(p1);
            p1.BringToFront();
            p1.Location = new Point(10, 25);
        }
        public override void ue_initializtion() {
            DSTable = "fee_fath";
            FathTable = "fee_fath";
            DetailTable = "fee_chi";
            is_query_window = "dw_bill_fee_prov_query";
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_cashfee_pay_fath";
            dw_2.DataWindowObject = "dw_bill_cashfee_pay_chi";
            dw_3.DataWindowObject = "dw_bill_cashfee_pay_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_cashfee_pay_fath_tree";
            // With shared data, rows imported into dw_1 also appear in the tree list and footer.
            // The inserted row gives the header an initial blank row.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);
            dw_1.InsertRow(0);
        }
        public override bool ue_addtive() {
            if (!base.ue_addtive()) return false;
            dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            // Focus goes to provider because the detail code filter and the search both depend on
            // it.
            dw_1.SetColumn("provider");
            return true;
        }
        
        private void dw_2_GotFocus(object sender, EventArgs e) {
            ItemFocusChangedEventArgs eff = new ItemFocusChangedEventArgs(dw_2.il_CurrentRow,dw_2.is_CurrentColumn,1);
            dw_2_ItemFocusChanged(sender, eff);
        }

        public override void dw_2_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
        {
            string ls_provider, ls_contractid, ls_organ;
            string ls_buttonshow = string.Empty;
            int ll_row=0;
            // Filtering needs a current header row and a current detail row on an unverified bill.
            if (dw_1.RowCount <= 0) return;
            if (dw_1.il_CurrentRow <= 0) return;
            if (ib_verify) return;
            if (dw_2.RowCount <= 0) return;
            if (dw_2.il_CurrentRow <= 0) return;
            switch (e.ColumnName)
            {
                case "code":
                    break;
                default:
                    return;
            }

            ll_row = dw_1.il_CurrentRow;
            ls_provider = dw_1.IsItemNull(ll_row, "provider") ? string.Empty : dw_1.GetItemString(ll_row, "provider");
            ls_contractid = dw_1.IsItemNull(ll_row, "contractid") ? string.Empty : dw_1.GetItemString(ll_row, "contractid");
            // Without both provider and contractid the dropdown keeps its previous filter.
            if (ls_provider == string.Empty || ls_contractid == string.Empty) return;
            DataWindowChild dwc = dw_2.GetChild(e.ColumnName);
            // For provider P1 and contract C9 this gives " provider='P1' and contractid='C9' ".
            ls_buttonshow = string.Format(" provider='{0}' and contractid='{1}' ", ls_provider, ls_contractid);
            dwc.SetFilter(ls_buttonshow);
            dwc.Filter();
            dwc = null;
        }

        public override string AddCondition(string ls_item, string ls_value) {
            string ls_folder = string.Empty;
            string ls_filter = string.Empty;
            ls_value = ls_value.Replace("　", " ").Trim(); ;
            if (ls_item == string.Empty || ls_value == string.Empty) return ls_folder;
            switch (ls_item.ToLower()) {
                case "provider":
                    // Prefix match with single quotes doubled: O'Neil becomes like 'O''Neil%'.
                    ls_folder = string.Format(" and fee_fath.provider like '{0}%' ", ls_value.Replace("'", "''"));
                    break;
                case "feecode":
                    // feecode selects bills that have any detail line whose feecode starts with
                    // the value.
                    ls_folder = string.Format(" and fee_fath.id in (select id from fee_chi where fee_chi.feecode like '{0}%') ", ls_value.Replace("'", "''"));
                    break;
                default:
                    ls_folder = base.AddCondition(ls_item, ls_value);
                    break;
            }
            return ls_folder;
        }
        //快捷菜单
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_menu = string.Empty;
            string ls_provider = string.Empty;
            string ls_organ = string.Empty;
            xdic option=null;
            List<xdic> imports = null;
            List<xdic> dw1s = new List<xdic>();
            string billId = string.Empty;
            string ls_result = string.Empty;
            // The menu name comes from a string sender (the double-click path), a menu item's text
            // or a button's text. Any other sender leaves it empty, and it is handled by the base
            // class.
            if (sender is string)
            {
                ls_menu = sender as string;
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem menu = sender as ToolStripMenuItem;
                ls_menu = menu.Text;
            }
            else if (sender is Button) {
                ls_menu = (sender as Button).Text;
            }
            switch (ls_menu)
            {
                case "检索费用单":
                    // option is built only for an unverified current header; if both provider and
                    // organ are empty it stays null and the dialog opens without presets.
                    if (!ib_verify && dw_1.il_CurrentRow > 0) { 
                        ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
                        ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ");
                        if (ls_provider != string.Empty || ls_organ != string.Empty)
                            option = new xdic("provider", ls_provider, "organ", ls_organ);
                        // A null e marks the call from dw_2_DoubleClick. That path requires a
                        // provider, so option is set and gets the immediate-search flag.
                        if (e == null) option["opt"] = "立即检索";
                    }
                    w_bill_cashfee_pay_batch rc = new w_bill_cashfee_pay_batch();
                    rc.is_LibraryList = is_LibraryList;
                    rc.is_corpid = SYS.corpid;
                    rc.zg = zg;
                    rc.Tag = option;
                    if (rc.ShowDialog() != DialogResult.OK) return;
                    // On OK the dialog hands back its picked rows as a List<xdic> in its Tag.
                    imports = rc.Tag as List<xdic>;
                    if (imports == null || imports.Count <= 0) return;
                    // With a preset provider, only rows for that provider are kept and stamped
                    // with the current bill id; all others are dropped.
                    if (option != null && ls_provider != string.Empty)
                    {
                        List<xdic> les = imports.FindAll(row => row.GetString("provider") == ls_provider);
                        if (les == null || les.Count() <= 0) return;
                        foreach (xdic c in les)
                        {
                            c["corpid"] = SYS.corpid;
                            c["id"] = is_billid;
                        }
                       
                        // imports now holds the existing coded detail rows, whose acckd values are
                        // joined with commas. A new row is skipped when its acckd occurs anywhere
                        // in that joined text.
                        imports = dw_2.ExportJson(1, dw_2.RowCount, " (not isnull(code)) and code<>'' ", "");
                        ls_result = string.Join(",", imports.Select(row => row.GetString("acckd")));
                        // Blank placeholder rows are removed so the imported rows do not sit after
                        // an empty line.
                        dw_2.DeleteEmptyRow("isnull(code) or code=''");
                        dw_2.ImportJson(les.FindAll(row=>ls_result.IndexOf(row.GetString("acckd")) < 0));
                        ue_setMenu("m_save", "enabled", "true");
                    }
                    else
                    {
                        // Each distinct provider, contract and organ combination becomes a
                        // separate new bill.
                        var groups = imports.GroupBy(row => new Tuple<string,string,string>(row.GetString("provider"), row.GetString("contractid"),row.GetString("organ" ) ));
                        foreach (var group in groups)
                        {
                            List<xdic> ls_wo = imports.FindAll(row => row.GetString("provider") == group.Key.Item1 && row.GetString("contractid") == group.Key.Item2 && row.GetString("organ") == group.Key.Item3);
                            if (ls_wo == null || ls_wo.Count() <= 0) continue;
                            // One server id per group. A failure returns before anything is
                            // imported, although ids already fetched for earlier groups are
                            // recorded in BillRetrieved.
                            billId = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
                            if (billId == string.Empty)
                            {
                                MessageBox.Show("获取票据号失败:" + zg.ErrorMessage, "错误");
                                return;
                            }
                            foreach (xdic item in ls_wo)
                            {
                                item["corpid"] = SYS.corpid;
                                item["id"] = billId;
                                // Every imported line gets line number 001, unit 元 and an empty
                                // counttarget.
                                item["no"] = "001";
                                item["unit"] = "元";
                                item["counttarget"] = "";

                            }
                            BillRetrieved.Add(billId);

                            // The header row carries the group key plus the same default fields a
                            // manual add stamps.
                            xdic fath = new xdic();
                            fath["id"] = billId;
                            fath["busdate"] = DateTime.Today;
                            fath["corpid"] = SYS.corpid;
                            fath["provider"] = group.Key.Item1;
                            fath["contractid"] = group.Key.Item2;
                            fath["organ"] = group.Key.Item3;
                            fath["operator"] = op_name;
                            fath["recdate"] = DateTime.Now;
                            fath["type"] = "";
                            fath["organ_code"] = SYS.organ_code;
                            fath["bill_type"] = "现金费用收取确认单";
                            dw1s.Add(fath);
                        }

                        // Redraw stays off while blank rows are removed and all groups' detail
                        // lines and headers are imported.
                        dw_1.SetRedrawOff();
                        dw_2.SetRedrawOff();
                        dw_1.DeleteEmptyRow("isnull(id) or id=''");
                        dw_2.DeleteEmptyRow("isnull(code) or code=''");
                        dw_2.ImportJson(imports);
                        dw_1.ImportJson(dw1s);
                        if (dw_1.RowCount > 0) { 
                            dw_1.ScrollToRow(1); 
                            // The detail grid is filtered to the first new bill's id, so only its
                            // lines show next to the first header row.
                            dw_2.SetFilter("id='" + dw1s[0].GetString("id") + "'");dw_2.Filter(); 
                        }
                        dw_2.SetRedrawOn();
                        dw_1.SetRedrawOn();
                        ue_setMenu("m_save", "enabled", "true");
                    }
                    ue_refresh();
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
            return;
        }

        public override void dw_2_DoubleClick(object sender, EventArgs e)
        {
            string ls_provider = string.Empty;
            if (dw_1.il_CurrentRow > 0) ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
            // A double-click on a detail code in an unverified bill with a provider runs the
            // search with a null e, which requests an immediate search. Every other double-click
            // goes to the base handler.
            if (!ib_verify && ls_provider != string.Empty && dw_2.CurrentBand == BandType.Detail && dw_2.CurrentObject == "code")
            {
                RightMenuClicked("检索费用单", null);
                return;
            }
            base.dw_2_DoubleClick(sender, e);
        }
    }
}
