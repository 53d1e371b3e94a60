/*
 * Maintains a cashier permission bill built on the adjust bill. ue_initializtion wires the shared
 * header and detail tables to this bill's DataWindows and inserts one blank header row.
 * Double-clicking a detail cell opens a multi-select chooser, but only when the bill has an id and
 * is not yet verified. On the code column, the chosen cashiers are imported as new detail rows. On
 * provider_list, the chosen function codes are written back into that row as a comma list. Every
 * other column goes to the base handler.
 */
namespace Jalmevik.Forest.Tiger 
{
	using System;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using System.Text;
	using System.Web;
	using Sybase.DataWindow;
	using Jalmevik.Forest.Tiger;
	internal class w_bill_receiver_pur : w_bill_adjust {

        public w_bill_receiver_pur()
        {

        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_354";
            is_bill_type = "收银员权限设置单";
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_receiver_pur_verify";
            is_cancel_proc = "";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_bill_check_query";
            base.ue_initializtion();
            this.dw_1.DataWindowObject = "dw_bill_receiver_pur_fath";
            this.dw_2.DataWindowObject = "dw_bill_receiver_pur_chi";
            this.dw_3.DataWindowObject = "dw_bill_receiver_pur_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_receiver_pur_fath_tree";
            // The tree and footer share dw_1's rows, so header edits also appear there.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            this.dw_1.InsertRow(0);
        }

        public override void dw_2_DoubleClick(object sender, EventArgs e) {
            DataWindowMouseMoveEventArgs v = this.dw_2.ObjectUnderMouse;
            int idx = 0;
            string obj = string.Empty;
            string ls_data = string.Empty;
            string receiver = string.Empty;
            string provider = string.Empty;
            string find = string.Empty;
            List<g.xdic> provs=null;
            w_basic_choose w=null;
            DialogResult r = DialogResult.Cancel;
            // Only clicks on detail rows are handled; a click anywhere else does nothing.
            if (v.Band.Type == BandType.Detail) {
                if (is_billid == string.Empty)
                {
                    return;
                }
                if (ib_verify)
                {
                    return;
                }
                idx = this.dw_2.ObjectUnderMouse.RowNumber;
                obj = this.dw_2.ObjectUnderMouse.Gob.Name;
                switch (obj) {
                    case "code":
                        receiver = !this.dw_2.IsItemNull(idx, "code") ? this.dw_2.GetItemString(idx, "code") : string.Empty;
                        // A row that already holds a cashier is left alone, so double-clicking a
                        // filled row opens no chooser.
                        if (receiver != string.Empty)
                        {
                            return;
                        }
                        // The chooser is given the full active cashier list through its Tag. On
                        // OK, its Tag holds the chosen codes instead.
                        ls_data = "select code,name from receiver where state='正常' order by code";
                        provs = this.zg.GetSQLJSon(ls_data) as List<g.xdic>;
                        w = new w_basic_choose();
                        w.is_corpid = SYS.corpid;
                        w.is_LibraryList = is_LibraryList;
                        w.dwobject = "dw_organ_choose";
                        w.Tag = provs;
                        w.zg = zg;
                        r = w.ShowDialog();
                        if (r == DialogResult.OK)
                        {
                            // The chooser returns selected codes as a comma list. Wrapping it in
                            // commas stops "12" from matching inside "123".
                            ls_data = "," + (w.Tag as string) + ",";
                            List<g.xdic> data = provs.FindAll(
                                delegate(g.xdic row) {
                                    return ls_data.IndexOf("," + row.GetString("code") + ",") >= 0;
                                });
                            // A cashier already on the bill is not imported again.
                            data.RemoveAll(o => this.dw_2.FindRow(string.Format("code='{0}'", o.GetString("code")), 1, this.dw_2.RowCount) > 0);
                            foreach (g.xdic o in data)
                            {
                                find = string.Format("code='{0}'",o.GetString("code"));
                                idx = this.dw_2.FindRow(find, 1, this.dw_2.RowCount);
                                if (idx > 0)
                                {
                                    continue;
                                }
                                // Each imported row gets the company, this bill's id, a tick of
                                // 100 and a fresh lower-case GUID in kd.
                                o["corpid"] = SYS.corpid;
                                o["id"] = is_billid;
                                o["tick"] = 100;
                                o["kd"] = base_function.GenerateGUID().ToLower();
                            }
                            if (data != null && data.Count > 0)
                            {
                                this.dw_2.SetRedrawOff();
                                // Redraw is turned off around the import so the grid repaints
                                // once, and Save is enabled only when rows were actually added.
                                dw_2.ImportJson(data);
                                this.dw_2.SetRedrawOn();
                                this.ue_setMenu("m_save", "enabled", "true");
                            }
                        }
                        break;
                    case "provider_list":
                        provider = this.dw_2.IsItemNull(idx, "provider_list") ? string.Empty : this.dw_2.GetItemString(idx, "provider_list");
                        ls_data = provider;
                        // The current list is wrapped in commas so the SQL LIKE test marks a
                        // function as chosen only on a whole-code match. For example, with
                        // ",3,12," code 12 is flagged but code 1 is not.
                        ls_data = "," + ls_data + ",";
                        ls_data = string.Format("select (case when '{0}' like concat('%,',code,',%') then 1 else 0 end) as ifchoosed,code,notes as name,notes from key_function where state<>-1 order by code", ls_data.Replace("\\", "\\\\").Replace("'", "''"));
                        provs = zg.GetSQLJSon(ls_data) as List<g.xdic>;
                        w = new w_basic_choose();
                        w.is_corpid = SYS.corpid;
                        w.is_LibraryList = is_LibraryList;
                        w.dwobject = "dw_organ_choose";
                        w.Tag = provs;
                        w.zg = zg;
                        r = w.ShowDialog();
                        if (r == DialogResult.OK)
                        {
                            ls_data = "," + (w.Tag as string) + ",";
                            var data = provs.FindAll(
                                delegate(g.xdic row) {
                                return ls_data.IndexOf("," + row.GetString("code") + ",") >= 0;
                            });
                            // The new value follows the query's order by code, not the order of
                            // selection. For example, picking 7 and then 3 stores "3,7".
                            ls_data = string.Join(",", data.Select(row => row.GetString("code")));
                            // If nothing is chosen, the previous provider_list is kept rather than
                            // cleared.
                            if (data != null && data.Count > 0)
                            {
                                this.dw_2.SetRedrawOff();
                                this.dw_2.SetItemString(idx, "provider_list", ls_data);
                                this.dw_2.SetRedrawOn();
                                this.ue_setMenu("m_save", "enabled", "true");
                            }
                        }
                        return;
                    default:
                        base.dw_2_DoubleClick(sender, e);
                        break;
                }
            }
        }
	}
}
