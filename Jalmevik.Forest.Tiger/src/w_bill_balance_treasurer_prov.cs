/*
 * Handles the treasurer stage of provider settlement bills on the shared balance window, using the
 * booking and rollback procedures and treasurer layouts set in its constructor and initialization.
 * Its constructor registers no window settings, yet ue_cancel still reads UserRollback through
 * GetWindowConfig. Queries add only the bill-number and treasurer filters before deferring to the
 * base. Save and delete return true without acting. Cancel runs the rollback procedure for the
 * current bill after permission checks and resets the row's stamps.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Sybase.DataWindow;
namespace Jalmevik.Forest.Tiger
{
    #region 去掉COM接口的方法和属性
	#pragma warning disable 0108,0114,0465,0467,0628,0649,0659,0661
    #endregion
    class w_bill_balance_treasurer_prov : w_bill_balance
    {

        public w_bill_balance_treasurer_prov()
        {
            is_MenuItems = "m_tree,m_savexls,m_verify,m_cancel,m_query,m_print,m_close";
            // Verify books the bill through this procedure in the base window; ue_cancel uses the
            // rollback name directly.
            is_verify_proc = "up_balance_treasurer";
            is_cancel_proc = "up_balance_trea_rollback";
        }

        public override void ue_initializtion()
        {
            // Tables and the query window are set before base initialization and the layouts after
            // it, so these layouts are the ones left in place.
            DSTable = "balance_fath";
            FathTable = "balance_fath";
            DetailTable = "balance_chi";
            is_query_window = "dw_bill_balance_prov_query";
            base.ue_initializtion();
            dw_1.DataWindowObject = "dw_bill_balance_tre_fath";
            dw_2.DataWindowObject = "dw_bill_balance_tre_chi";
            dw_3.DataWindowObject = "dw_bill_balance_tre_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_balance_tre_fath_tree";
            // Prints go through the provider settlement print id.
            is_print_id = "w_bill_balance_prov";
        }
        /// <summary>
        /// 界面控制按钮状态
        /// </summary>
        /// <returns></returns>
        public override bool ue_delete()
        {
            // Delete does nothing and reports success.
            return true;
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

            // A blank value adds no filter.
            if (ls_value.ToString() == string.Empty) return "   ";
            switch (ls_item)
            {
                case "billid":
                    ls_where = string.Format(" and balance_fath.id in (select id from balance_chi where balance_chi.voucher like '%{0}%') ", ls_value.Replace("'", "''")); break;
                case "verifier":
                    // Both not-reviewed choices select bills with no treasurer. Any other text
                    // matches treasurer names that start with it, so the input ab matches abc.
                    if (ls_value == "未审核" || ls_value == "未复核") ls_where = " and (balance_fath.treasurer is null or balance_fath.treasurer='') ";
                    else ls_where = string.Format(" and balance_fath.treasurer like '{0}%'  ", ls_value.Replace("'", "''")); break;
                default:
                    // Any other item goes to the base builder.
                    ls_where = base.AddCondition(ls_item.ToString(), ls_value.ToString()); break;
            }
            return ls_where;
        }
        public override bool ue_save()
        {
            // Save does nothing and reports success.
            return true;
        }
        /// <summary>
        /// 记帐
        /// </summary>
        /// <returns></returns>
        public override bool ue_cancel()
        {
            string ls_err = string.Empty;
            string ls_op = op_name;
            // The operator name is cut to 10 characters before it is passed to the rollback
            // procedure.
            if (ls_op.Length > 10) ls_op = ls_op.Substring(0, 10);
            string ls_corpid = SYS.corpid;
            string ls_bill_no = string.Empty;
            string ls_message = string.Empty;
            bool lb_ok = true;
            // Rollback needs a superuser, unless the window setting lets ordinary users do it,
            // then two confirmations and the QT right.
            if (UserType != "超级用户" && GetWindowConfig("UserRollback", "message", "") != "YES")
            {
                MsgBox.ShowError("仅超级用户有此权限,请用超级用户操作!");
                return false;
            }
            if (MessageBox.Show("是否存定取消已记帐的票据?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                return false;
            if (MessageBox.Show("请再次确认是否存定取消已记帐的票据?", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                return false;
            // The QT right is checked last, only after both confirmations have been answered Yes.
            if (!uf_pur("QT"))
            {
                if (ls_err != string.Empty)
                    MessageBox.Show(ls_err, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Only a booked bill can be rolled back; otherwise it returns quietly.
            if (!ib_verify) return false;
            // The current bill id is the one rolled back; an empty id means nothing runs.
            ls_bill_no = is_billid;
            if (ls_bill_no == string.Empty)
                return false;

            try
            {
                dw_1.SetRedrawOff();
                u_infobox.setinfo("正在记帐：" + ls_bill_no);
                // The arguments are the company id, the bill number and the shortened operator,
                // each with single quotes doubled before quoting.
                string Sql = string.Format("execute {0} '{1}','{2}','{3}' ", is_cancel_proc, ls_corpid.Replace("'", "''"), ls_bill_no.Replace("'", "''"), ls_op.Replace("'", "''"));
                if (!zg.ExecuteProc(Sql))
                {
                    // The connection's error text is kept for the single error box below.
                    ls_err = "记帐失败:" + zg.ErrorMessage;
                    lb_ok = false;
                }
                if (!lb_ok)
                {
                    MessageBox.Show(ls_err, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // After a successful rollback the row is cleared and marked unmodified, so
                    // nothing is saved back on close.
                    dw_1.SetItemString(dw_1.il_CurrentRow, "treasurer", "");
                    dw_1.SetItemString(dw_1.il_CurrentRow, "verifier", "");
                    dw_1.SetRowStatus(dw_1.il_CurrentRow, DataBuffer.Primary, RowStatus.NotModified);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The status text and header redraw are restored in finally, whether the procedure
                // failed or threw.
                u_infobox.setinfo("");
                dw_1.SetRedrawOn();
            }
            // This returns true even when the procedure failed; the failure is shown only in the
            // error box.
            return true;
        }
    }
}
