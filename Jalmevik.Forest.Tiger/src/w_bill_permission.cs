/*
 * Sets up a bill window that changes one attribute of listed items, the attribute being picked by
 * the header's type column. Initialization fills in the bill identity, verify procedure, table
 * names and DataWindow objects, then shares the header rows with the tree and footer views. When
 * the type is edited, or focus moves in the tree, ModifyChildStyle relabels the detail columns
 * item_source and item_target and gives them that attribute's dropdown. When a commodity is loaded
 * into a detail row, its current value for that attribute is copied into both columns. A provider
 * edit is checked against its dropdown, and the provider's contract is then filled in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using System.Web;
using System.Speech.Synthesis;
using System.ServiceProcess;

using System.Data.Sql;
using Jalmevik;
namespace Jalmevik.Forest.Tiger
{
    class w_bill_permission : w_bill_adjust
    {
        /// <summary>
        /// Holds the type that ModifyChildStyle last laid out. A call with the same type returns at
        /// once, so the Modify calls are not repeated; since it starts empty, the first non-empty
        /// type is always applied.
        /// </summary>
        public string is_type = string.Empty;

        public w_bill_permission()
        {
        }

        public override void ue_initializtion()
        {
            // The bill code is also the key for the "message" system config that supplies the
            // title suffix.
            is_bill_code = "bill_002";
            is_bill_type = "订货属性调整单";
            // Throws if organ_code is shorter than 2 characters; a shorter configured message gives
            // a shorter prefix.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_permission_verify";

            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";

            is_query_window = "dw_basic_bill_query";

            // The DataWindow objects are assigned after the base call, so they take effect over
            // anything the base initialization set for dw_1, dw_2, dw_3 and dw_tree.
            base.ue_initializtion();

            dw_1.DataWindowObject = "dw_bill_permission_fath";
            dw_2.DataWindowObject = "dw_bill_permission_chi";

            dw_3.DataWindowObject = "dw_bill_provider_price_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_provider_price_fath_tree";
            // With shared data, row N in dw_tree is row N in dw_1; dw_tree_RowFocusChanged depends
            // on this when it reads the header type at the focused tree row.
            dw_1.ShareData(dw_tree);
            dw_1.ShareData(dw_3);

            // InsertRow(0) appends a single empty header row so the form opens ready for entry.
            dw_1.InsertRow(0);

            // A non-empty CenterID adds the new, save, delete, verify and cancel items to the
            // comma-delimited list of menu items to remove.
            if (CenterID != string.Empty)
                RemoveMenuItems += ",m_new,m_save,m_delete,m_verify,m_cancel,";
        }

        public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            int li_fd_row = 0;
            Sybase.DataWindow.DataWindowChild ldw_child;
            List<string> newItems = new List<string>();
            string ls_depart = string.Empty;

            switch (e.ColumnName)
            {
                case "provider":
                    ldw_child = dw_1.GetChild(e.ColumnName);
                    // FindRow searches every row of the provider dropdown and returns 0 when
                    // nothing matches, so a code that is not in the list is rejected and the
                    // contract is left unchanged.
                    li_fd_row = ldw_child.FindRow("code='" + e.Data + "'", 1, ldw_child.RowCount);
                    if (li_fd_row <= 0)
                    {
                        MessageBox.Show("无效的供应商编号！");

                        e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
                        break;
                    }
                    ldw_child = dw_1.GetChild("contractid");
                    // The contract dropdown is narrowed to the chosen provider, and the id in its
                    // last remaining row becomes the contract; if the provider has no contract,
                    // the column is set to an empty string.
                    ldw_child.SetFilter("provider='" + e.Data + "'");
                    ldw_child.Filter();
                    if (ldw_child.RowCount > 0) ls_depart = ldw_child.GetItemString(ldw_child.RowCount,"id");
                    dw_1.SetItemString(e.RowNumber, "contractid", ls_depart);
                    break;
                case "type":
                    // AcceptText commits the edited type to the buffer before the detail layout is
                    // rebuilt.
                    dw_1.AcceptText();
                    ModifyChildStyle(e.Data);
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
        }
        public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
        {
            string ls_type = string.Empty;
            base.dw_tree_RowFocusChanged(sender, e);

            // A row focus of 0 or an empty header is skipped, and a null type becomes empty, which
            // ModifyChildStyle ignores.
            if (e.RowNumber > 0 && dw_1.RowCount > 0)
            {
                ls_type = dw_1.IsItemNull(e.RowNumber, "type") ? string.Empty : dw_1.GetItemString(e.RowNumber, "type");
                ModifyChildStyle(ls_type);
            }
        }
        //根据类型来设置变更后
        public void ModifyChildStyle(string ls_type)
        {
            // Only the four known types get a dropdown. Any other non-empty type still updates the
            // headers, but both columns become plain edit fields.
            string ls_dddw = string.Empty, ls_source = string.Empty, ls_target = string.Empty;

            // The same-type check comes first, and an empty type returns before is_type is
            // assigned, so a blank type keeps the previous layout.
            if (ls_type == is_type) return;
            if (ls_type == string.Empty) return;

            is_type = ls_type;
            switch(ls_type)
            {
                case "订货属性":
                    ls_dddw = "d_dddw_ordersite";
                    break;
                case "进销状态":
                    ls_dddw = "d_dddw_comm_style";
                    break;
                case "调价权限":
                    ls_dddw = "d_dddw_modiprice";
                    break;
                case "订货状态":
                    ls_dddw = "d_dddw_ordertype";
                    break;
            }
            dw_2.SetRedrawOff();
            // The column headers read 原 or 新 followed by the type name, marking the source value
            // and the target value.
            dw_2.Modify("item_source_t.text='原" + ls_type + "'");
            dw_2.Modify("item_target_t.text='新" + ls_type + "'");
            if (ls_dddw != string.Empty)
            {
                // Both columns use the same dropdown, showing name and storing code, but only
                // item_target gets allowedit=yes and so also accepts typed values.
                dw_2.Modify(string.Format("item_source.dddw.name='{0}'", ls_dddw));
                dw_2.Modify("item_source.dddw.displaycolumn=name");
                dw_2.Modify("item_source.dddw.datacolumn=code");
                dw_2.Modify("item_source.dddw.AutoRetrieve=yes");

                dw_2.Modify(string.Format("item_target.dddw.name='{0}'", ls_dddw));
                dw_2.Modify("item_target.dddw.displaycolumn=name");
                dw_2.Modify("item_target.dddw.datacolumn=code");
                dw_2.Modify("item_target.dddw.AutoRetrieve=yes");
                dw_2.Modify("item_target.dddw.allowedit=yes");

                dw_2.config = null; 
                // Loads the child data for both dropdown columns after their definitions have been
                // replaced.
                DataWindowChildLoadInfo(null, dw_2, "item_source,item_target", "server", "no", "yes");
            }
            else
            {
                // Without a dropdown, both columns get a plain edit with no length limit (limit
                // 0), any letter case and auto-select.
                string[] colorbinds = new string[] { "edit.limit=0" ,"edit.case=any","edit.focusrectangle=no","edit.autoselect=yes"};

                foreach (string column in colorbinds)
                {
                    if (column == string.Empty)
                    {
                        continue;
                    }
                    dw_2.Modify("item_source."+column);
                    dw_2.Modify("item_target." + column);
                }
            }
            // SetRedrawOff and SetRedrawOn wrap all the Modify calls so that dw_2 repaints once
            // instead of after each change.
            dw_2.config = null; 
            dw_2.SetRedrawOn();
        }

        //自定义显示商品信息
        public override bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, object obj, bool ab_refresh = true, string as_dropcolumn = "")
        {
            // Returns false only when the base call fails; a non-xdic object returns true without
            // changes. For example, with type 调价权限 the commodity's modiprice value is written to
            // both item_source and item_target, so the new value starts equal to the old one until
            // the user changes it.
            string ls_type = string.Empty;
            bool lb_rc = false;
            string ls_column = string.Empty;
            string ls_value = string.Empty;

            lb_rc = base.SetDataWindowCommodityInfo(dw_target, ai_row, obj, ab_refresh, as_dropcolumn);
            if (!lb_rc) return false;

            g.xdic js = obj as g.xdic;
            if (js == null) return true;

            ls_type = dw_1.IsItemNull(dw_1.il_CurrentRow, "type") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "type");
            switch (ls_type)
            {
                case "进销状态":
                    ls_column = "style";
                    break;
                case "调价权限":
                    ls_column = "modiprice";
                    break;
                case "订货属性":
                    ls_column = "ordersite";
                    break;
                case "订货状态":
                    ls_column = "ordertype";
                    break;
            }
            ls_value = js.GetString(ls_column);
            dw_2.SetItemString(ai_row, "item_source", ls_value);
            dw_2.SetItemString(ai_row, "item_target", ls_value);

            return true;
        }
    }
}
