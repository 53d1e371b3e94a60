/*
 * Provides an undo-only posting window built on w_bill_treasurer. The constructor trims the menus
 * and options. ue_initializtion narrows the retrieve to posted and verified bills and locks the
 * tick column on unposted rows. ue_cancel then walks the grid and undoes each ticked, posted bill
 * through a stored procedure chosen by bill type. On success it clears the row's treasurer and
 * tick, which also protects the tick cell again through the expression set at initialization.
 */
namespace Jalmevik.Forest.Tiger
{
    using g;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    internal class w_bill_treasurer_rollback : w_bill_treasurer
    {
        public w_bill_treasurer_rollback()
        {
            // This window allows only undo. The verify item is removed while cancel stays enabled.
            this.is_MenuItems = this.is_MenuItems + ",m_cancel,";
            base.RemoveMenuItems = base.RemoveMenuItems + ",m_verify,";
            // The parent constructor has already stored its list under the same ClassName key, so
            // this assignment replaces it and only the UserRollback and remark options are offered
            // here.
            List<xdic> list = new List<xdic>();
            list.Add(new xdic(new object[] { "code", "UserRollback", "title", "允许普通用户取消", "type", "checkbox", "text", "允许普通用户取消", "value", "允许普通用户取消\tYES/允许普通用户取消\tNO", "default", "NO", "tips", "" }));
            list.Add(new xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }));
            List<xdic> list2 = list;
            (base.appconfig[base.ClassName] as xdic)["ApplicationConfig"] = list2;
        }

        /// <summary>
        /// Returns false only when a permission check fails. Once the loop starts it returns true,
        /// and a failed procedure is reported only by a message box.
        /// </summary>
        public override bool ue_cancel()
        {
            string s_proc = string.Empty;
            string op_name = this.op_name;
            if (op_name.Length > 10)
            {
                op_name = op_name.Substring(0, 10);
            }
            string corpid = SYS.corpid;
            string id = string.Empty;
            string s_error_text = string.Empty;
            bool s_ret = true;
            // Super users pass directly. Anyone else needs the UserRollback option set to YES.
            if (this.UserType != "超级用户")
            {
                if (this.GetWindowConfig("UserRollback", "message", "") != "YES")
                {
                    MsgBox.ShowError("仅超级用户有此权限,请用超级用户操作!", new object[0]);
                    return false;
                }
            }
            if (!this.uf_pur("QT"))
            {
                if (s_error_text != string.Empty)
                {
                    MessageBox.Show(s_error_text, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }
            try
            {
                this.dw_report.SetRedrawOff();
                // DataWindow rows are numbered from 1, so the loop runs from 1 to RowCount
                // inclusive, and an empty grid skips it entirely.
                for (int row = 1; row <= this.dw_report.RowCount; row++)
                {
                    // Unlike the parent class, undo here is driven by the ifchoosed tick column,
                    // and only rows that are already posted are processed.
                    if ((!this.dw_report.IsItemNull(row, "ifchoosed") ? ((int) this.dw_report.GetItemDouble(row, "ifchoosed", 0)) : 0) == 0)
                    {
                        continue;
                    }
                    string treasurer = this.dw_report.IsItemNull(row, "treasurer") ? string.Empty : this.dw_report.GetItemString(row, "treasurer", Sybase.DataWindow.DataBuffer.Primary, false);
                    // This is the reverse of ue_verify's check: an unposted row has nothing to
                    // undo, even if its tick is set.
                    if (treasurer == string.Empty)
                    {
                        continue;
                    }
                    id = this.dw_report.IsItemNull(row, "id") ? string.Empty : this.dw_report.GetItemString(row, "id", Sybase.DataWindow.DataBuffer.Primary, false);
                    if (id == string.Empty)
                    {
                        continue;
                    }
                    string billType = this.dw_report.IsItemNull(row, "bill_type") ? string.Empty : this.dw_report.GetItemString(row, "bill_type", Sybase.DataWindow.DataBuffer.Primary, false);
                    if (billType == string.Empty)
                    {
                        continue;
                    }
                    // Grouped labels share one procedure. For example, a 通讯类验收单 row is undone with
                    // up_accept_deltreasurer, the same as a 商品验收单 row.
                    switch (billType)
                    {
                        case "商品验收单":
                        case "通讯类验收单":
                        case "商品验收入库通知单":
                            s_proc = "up_accept_deltreasurer";
                            break;

                        case "商品退货单":
                            s_proc = "up_reced_deltreasurer";
                            break;

                        // These two labels end in "x", so real wholesale bills fall to the default
                        // branch and get the not-available error. Client wholesale sales bills do
                        // as well.
                        case "批发出库单x":
                            s_proc = "up_batchsale_deltreasurer";
                            break;

                        case "批发退货单x":
                            s_proc = "up_batchreced_deltreasurer";
                            break;

                        case "销售成本调整单":
                        case "成本调整单":
                            s_proc = "up_costadjust_deltreasurer";
                            break;

                        case "赠品入库单":
                            s_proc = "up_presend_acc_deltreasurer";
                            break;

                        default:
                            // Each ticked, posted row of an unsupported type raises its own error
                            // box. Three such rows show three boxes, and the loop goes on after
                            // each one.
                            MsgBox.ShowError("暂时未开通此单据的取消记帐功能!", new object[0]);
                            continue;
                    }
                    u_infobox.setinfo("正在记帐：" + id);
                    // For a 商品退货单 row this yields an execute of up_reced_deltreasurer with corpid,
                    // id and op_name, each escaped by uf_sqlvalue.
                    string ssql = string.Format("execute {0} '{1}','{2}','{3}' ", new object[] { s_proc, uf_sqlvalue(corpid), uf_sqlvalue(id), uf_sqlvalue(op_name) });
                    if (!this.zg.ExecuteProc(ssql))
                    {
                        s_error_text = "记帐失败:" + this.zg.ErrorMessage;
                        s_ret = false;
                        // Stopping at the first failure leaves earlier rows already undone in the
                        // database and in the grid, and later ticked rows still ticked.
                        break;
                    }
                    // Once treasurer is empty, the protect expression set in ue_initializtion
                    // makes this row's tick cell read-only, so it cannot be ticked again.
                    this.dw_report.SetItemString(row, "treasurer", "");
                    this.dw_report.SetItemDouble(row, "ifchoosed", 0.0);
                }
                if (!s_ret)
                {
                    MessageBox.Show(s_error_text, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            finally
            {
                // This runs even if a call throws, so the progress text is always cleared and
                // redraw is turned back on.
                u_infobox.setinfo("");
                this.dw_report.SetRedrawOn();
            }
            return true;
        }

        public override bool ue_refresh()
        {
            if (!base.ue_refresh())
            {
                return false;
            }
            // Only cancel is re-enabled here. A false result from the base refresh returns before
            // this line.
            base.ue_setMenu("m_cancel", "enabled", "true");
            return true;
        }

        public override void ue_initializtion()
        {
            string s_filter = string.Empty;
            // The base call runs first so that is_sql already holds the parent's query, including
            // its SYS_JSTIME clause when set, before the extra condition is added.
            base.ue_initializtion();
            // The tick column is protected on unposted rows and shaded in a different colour, so
            // only posted bills can be chosen for undo.
            s_filter = "ifchoosed.protect=\"0~tif(isnull(treasurer) or treasurer= '' , 1,0)\"";
            // Redraw is suspended around both Modify calls so the grid repaints only once.
            this.dw_report.SetRedrawOff();
            this.dw_report.Modify(s_filter);
            s_filter = "ifchoosed.background.color=\"1073741824~tif(isnull(treasurer) or treasurer='' , rgb(153, 180, 209),rgb(255, 255, 255))\"";
            this.dw_report.Modify(s_filter);
            this.dw_report.SetRedrawOn();
            // Only bills that are both posted and verified are retrieved.
            s_filter = " and ifnull(billdata_fath.treasurer,'')<>'' and ifnull(billdata_fath.verifier,'')<>'' ";
            this.dw_report.is_sql = base_function.gf_add_where(this.dw_report.is_sql, s_filter);
        }
    }
}
