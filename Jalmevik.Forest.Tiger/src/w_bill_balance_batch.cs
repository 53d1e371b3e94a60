/*
 * Configures the customer settlement bill (客户结算单). The constructor sets the bill code, the title
 * and the verify and rollback procedures. ue_initializtion binds the head, body, footer and tree
 * objects, with the footer and tree sharing the head's data, and OnLoad filters the head's
 * dropdowns. Choosing an organ refilters the zgcode list, and the added 检索数据 button runs the
 * inherited ue_costom.
 */
using System;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
    class w_bill_balance_batch : w_bill_balance
    {
        public w_bill_balance_batch()
        {
            this.is_bill_code = "bill_022";                  // 单据编码，后续版本若更改此编号应变更此处的值
            this.is_bill_type = "客户结算单";                 // 单据类型，后续版本若更改此编号应变更此处的值
            // The title is the organ code from its third character on plus the first two
            // characters of the message configured for bill_022; Substring(2) needs an organ code
            // at least two characters long.
            this.is_bill_title = SYS.organ_code.Substring(2) +
                g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

            this.is_verify_proc = "up_pf_balance_verify";
            this.is_cancel_proc = "up_pf_balance_rollback";
        }

        public override void ue_initializtion()
        {
            this.is_query_window = "dw_bill_balance_batch_query";
            base.ue_initializtion();
            // is_query_window is set again after the base call, so this value holds even if the
            // base initialisation assigns its own.
            this.is_query_window = "dw_bill_balance_batch_query";

            this.dw_1.DataWindowObject = "dw_bill_pf_balance_fath";          //表头
            this.dw_2.DataWindowObject = "dw_bill_pf_balance_chi";              //表身
            this.dw_3.DataWindowObject = "dw_bill_pf_balance_fath_foot";          //制单人等维护信息的datawindow对象
            this.dw_tree.DataWindowObject = "dw_bill_pf_balance_fath_tree";      //审核后操作导航的datawindow对象
            // dw_tree and dw_3 show the same rows as dw_1, so the single InsertRow below gives all
            // three one row.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            this.dw_1.InsertRow(0);
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            var la_panel = CreateHButtonPanel("检索数据", 3, 0);
            splitContainer1.Panel2.Controls.Add(la_panel);
            la_panel.BringToFront();
            la_panel.Location = new System.Drawing.Point(10, 25);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DataWindowChild ldcw_child = this.dw_1.GetChild("provider");
            // The customers are offered (four-character codes, or rows with mj='否', as the 客户 of the
            // wholesale bills), the code under which their bills are owed (account_client.client).
            ldcw_child.SetFilter("len(code)=4 or mj='否'");
            ldcw_child.Filter();

            ldcw_child = dw_1.GetChild("zgcode");
            // The payment list starts limited to the login organ; dw_1_ItemChanged reapplies this
            // filter whenever organ changes.
            ldcw_child.SetFilter("organ='" + SYS.organ_code + "'");
            ldcw_child.Filter();

            ldcw_child = dw_1.GetChild("organ");
            // InsertRow(1) puts the % entry (所有门店) before the first existing organ, so it heads
            // the dropdown.
            int ll_row = ldcw_child.InsertRow(1);
            ldcw_child.SetItemString(ll_row, "code", "%");
            ldcw_child.SetItemString(ll_row, "name", "所有门店");
        }

        public override bool ue_addtive()
        {
            if (!base.ue_addtive())
                return false;

            // New rows default to the login organ, with today as both start and end date.
            this.dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
            this.dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            this.dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today);
            //添加每次新增时默认当次结算时间为空
            this.dw_1.SetItemNull(dw_1.il_CurrentRow,"tre_date");
            return true;
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            DataWindowChild ldwc_child = null;
            string ls_organ = string.Empty;
            switch (e.ColumnName)
            {
                case "organ":
                    // e.Data holds the newly chosen organ, so the zgcode list follows the edit
                    // before the value is committed.
                    ls_organ = e.Data;
                    //结算支付列表
                    ldwc_child = dw_1.GetChild("zgcode");
                    ldwc_child.SetFilter("organ='" + ls_organ + "'");
                    ldwc_child.Filter();
                    break;
                default:
                    base.dw_1_ItemChanged(sender, e);
                    break;
            }
            // Save is enabled after any head edit, including columns handled by the base.
            ue_setMenu("m_save", "enabled", "true");
        }

        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string buttonName = string.Empty;
            // Only a Button's Tag names the action; any other sender leaves buttonName empty and
            // goes to the base handler.
            if (sender is Button)
            {
                Button la_Button = sender as Button;
                buttonName = la_Button.Tag.ToString();
            }
            if (buttonName == "检索数据")
            {
                base.ue_costom();
            }
            else
            {
                base.RightMenuClicked(sender, e);
            }
        }
    }
}
