/*
 * Edits a store-wide discount promotion bill made of a header row and detail rows, built on the
 * shared adjustment-bill window. Initialization binds the header, detail, footer and tree
 * DataWindows, and the footer and tree share the header's rows. When a bill is added, its organ
 * list and a seven-day date range are filled in. A detail edit is accepted only once the header
 * has an id and a positive discount rate. A product code entry copies that rate into the row and
 * looks up the cheapest active special cost price for the product. Saving in state 2 asks for
 * confirmation when any row has a minimum purchase amount.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using System.Data;
using g;


namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 全场折扣促销单
    /// </summary>
    class w_bill_shopagio : w_bill_adjust
    {
        public w_bill_shopagio()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // Adds a horizontal button panel to the right-hand pane and brings it to the front so
            // the grids do not hide it.
            Panel panel = CreateHButtonPanel("检索商品",3);
            this.splitContainer1.Panel2.Controls.Add(panel);
            panel.BringToFront();
            panel.Location = new System.Drawing.Point(10, 25);
        }

        /// <summary>
        /// 设置相应的对象
        /// </summary>
        public override void ue_initializtion()
        {
            // These bill settings and table names are assigned before base.ue_initializtion()
            // runs, and the DataWindow objects are bound after it.
            this.is_bill_code = "bill_040";
            this.is_bill_type = "商场全场折扣促销";
            // Substring(2) throws if the organ code is shorter than two characters; a configured
            // message shorter than two is taken whole.
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message"), 2);
            this.is_verify_proc = "up_shopagio_verify";
            this.DSTable = "adjust_fath";
            this.FathTable = "adjust_fath";
            this.DetailTable = "adjust_chi";
            this.is_query_window = "dw_basic_bill_query";

            base.ue_initializtion();

            // The extra menu entries are appended after the base call, so they are added to the
            // list that call builds.
            is_MenuItems += ",m_stop,m_postpone,";

            this.is_treasurer_proc = "up_shopagio_treasurer";

            dw_1.DataWindowObject = "dw_bill_shopagio_fath";
            dw_2.DataWindowObject = "dw_bill_shopagio_chi";
            dw_3.DataWindowObject = "dw_bill_shopagio_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_shopagio_fath_tree";

            // The tree and footer DataWindows share the header's rows, so values set in dw_1 also
            // appear in them.
            dw_1.ShareData(this.dw_tree);
            dw_1.ShareData(this.dw_3);

            this.dw_1.InsertRow(0);
        }


        /// <summary>
        /// Runs the base add first and stops if it fails, then fills the new header row's organ
        /// list and a default date range of today to seven days ahead.
        /// </summary>
        public override bool ue_addtive()
        {
            string im_center = string.Empty;

            if (!base.ue_addtive())
                return false;
            im_center = UserInfo.GetString("organ");
            // When the user has no organ, the centre's organ list is used, but only if a centre id
            // is configured.
            if (OrganInfo.GetString("centerid") != string.Empty && im_center==string.Empty)
                im_center = OrganInfo.GetString("OrganList");
            if(im_center!=string.Empty)
                im_center = ("," + im_center + ",").Replace(",,", ",");
            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", im_center);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
            dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
            return true;
        }

        /// <summary>
        /// State 2 adds a confirmation step. Every other state is handled by the base check alone.
        /// </summary>
        public override bool ue_CheckData(int ai_state)
        {
            int li_find = 0;

            switch (ai_state)
            {
                case 2:
                    // Only the first detail row with a positive minimum purchase is found. If the
                    // user cancels, the grid scrolls to that row and the check fails.
                    li_find = dw_2.FindRow("MINAMOU_BUY>0", 1, dw_2.RowCount);
                    if (li_find>0)
                    {
                        if (MessageBox.Show("单据录入了最低购买，请确定继续？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
                        {
                            dw_2.ScrollToRow(li_find);
                            return false;
                        }

                    }
                    break;
		        default:
                    return base.ue_CheckData(ai_state);
            }

            return true;
        }

        /// <summary>
        /// Rejects any detail edit until the header row exists, has an id and has a positive
        /// discount rate. A code entry then fills in the row's keys, the discount and the cost
        /// fields. The early returns skip the closing ue_refresh().
        /// </summary>
        public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            DateTime ldt_start = new DateTime(1900, 1, 1);
            DateTime ldt_end = new DateTime(1900, 1, 1);
            string is_sql = string.Empty;
            string ls_code = string.Empty;
            string ls_provider = string.Empty;
            double ld_spec_costprice = 0; 

            string ls_busdate = string.Empty;
            string ls_depart = string.Empty;
            string ls_undertake = string.Empty;
            double ld_price_old = 0;

            string ls_provider_o = string.Empty;
            string ls_undertake_o = string.Empty;
            string ls_kind = string.Empty;

            double ld_agioforreturnrate = 0;
            if (this.dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;
            }
            string ls_id = dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
            if (ls_id == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            // A null rate is read as 0 and is rejected just like a zero or negative rate.
            ld_agioforreturnrate = dw_1.IsItemNull(this.dw_1.il_CurrentRow, "agio") ? 0 : dw_1.GetItemDouble(this.dw_1.il_CurrentRow, "agio");
            if(ld_agioforreturnrate<=0)
            {
                MessageBox.Show("请设定全场折扣折扣率!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName)
            {
                case "code":
                    // The base handler processes the code first. If it rejects the code, nothing
                    // below runs.
                    base.dw_2_ItemChanged(sender, e);
                    if(e.Action == ItemChangedAction.Reject)
                        return;

                    // 单据日期
                    ldt_start = dw_1.IsItemNull(this.dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1) : dw_1.GetItemDateTime(this.dw_1.il_CurrentRow, "startdate");
                    ldt_end = dw_1.IsItemNull(this.dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(this.dw_1.il_CurrentRow, "enddate");

                    // 返点扣率
                    e.Action =ItemChangedAction.RejectAndAllowFocusChange;
                    this.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    this.dw_2.SetItemString(e.RowNumber, "id", ls_id);

                    // Commits the pending edit before the header's discount rate is written into
                    // the row.
                    this.dw_2.AcceptText();
                    this.dw_2.SetItemDouble(e.RowNumber, "agio", ld_agioforreturnrate);

                    double ld_price_current = this.dw_2.GetItemDouble(e.RowNumber, "price_old");
                    // Clears the new prices and cost so that the values derived from the previous
                    // code are not kept.
                    this.dw_2.SetItemDouble(e.RowNumber, "price_new", 0);
                    ld_price_current = this.dw_2.GetItemDouble(e.RowNumber, "memp_old");
                    this.dw_2.SetItemNull(e.RowNumber, "memp_new");
                    this.dw_2.SetItemNull(e.RowNumber, "cost_new");

                    // 专柜
                    ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    if (ldt_end >= ldt_start && ls_code!=string.Empty)
                    {
                        // Picks the lowest positive special cost for this code and organ whose
                        // period starts within five days from now and has not ended yet. Because
                        // of "limit 1", at most one row comes back.
                        is_sql = string.Format("select provider ,spec_costprice from specicost_info \r\n\t\t\t\t\t\t\twhere startdate<=date_add(now(),interval 5 day) \r\n\t\t\t\t\t\t\t\tand enddate>=date_format(now(),'%Y-%m-%d') \r\n\t\t\t\t\t\t\t\tand enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", EscapeSql(ls_code), SYS.organ_code);
                        List<xdic> list_info = zg.GetSQLJSon(is_sql) as List<xdic>;

                        if (list_info.Count > 0)
                        {
                            // 供应商
                            ls_provider = ForestJson.GetItem(list_info[0], "provider");
                            // The provider and the cost are both set only when the matched record
                            // names a provider.
                            if (ls_provider != string.Empty)
                            {
                                dw_2.SetItemString(e.RowNumber, "provider", ls_provider);
                                ld_spec_costprice = ForestJson.GetItemDouble(list_info[0], "spec_costprice");
                                dw_2.SetItemDouble(e.RowNumber, "cost_new", ld_spec_costprice);
                            }
                        }
                    }

                    break;

                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;
            }
            this.ue_refresh();


        }

        /// <summary>
        /// 获取按钮的名称
        /// </summary>
        /// <param name="as_name"></param>
        /// <returns></returns>
        public override string GetButtonClickType(string as_name)
        {
            // Maps "type" and "vip_type" to "vip_type" and "moreitem" to "organ". Any other name
            // is returned unchanged.
            switch (as_name)
            {
                case "vip_type":
                case "type":
                    as_name = "vip_type";
                    break;
                case "moreitem":
                    as_name = "organ";
                    break;
            }
            return as_name;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so that a value can sit inside a quoted SQL
        /// literal. For example, O'Neil becomes O''Neil and a\b becomes a\\b. Null is returned as
        /// null.
        /// </summary>
        private static string EscapeSql(string as_value)
        {
            if (as_value == null)
                return as_value;
            return as_value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}
