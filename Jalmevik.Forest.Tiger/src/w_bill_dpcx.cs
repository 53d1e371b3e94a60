/*
 * Sets up the combination-promotion bill, a variant of the adjust bill. The constructor registers
 * two per-window settings: an auto-verify checkbox that defaults to NO and carries a warning tip,
 * and a free-text remark. ue_initializtion points the shared header and detail tables and the
 * window's DataWindows at this bill's objects, then adds one blank header row. ue_addtive fills
 * that header with an organ list and a seven-day date range. dw_2_ItemChanged handles an entered
 * product code by looking up its cheapest current special cost price for the store.
 */
namespace Jalmevik.Forest.Tiger {
	using System;
	using System.Data;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Text;
	using System.Web;
	using Sybase.DataWindow;
	using Jalmevik.Forest.Tiger;
	internal class w_bill_dpcx : w_bill_adjust {

        public w_bill_dpcx()
        {
            // Each xdic is built from alternating key/value pairs; "value" lists the two checkbox
            // states as text/value pairs split by a tab and separated by a slash.
            List<g.xdic> fields = new List<g.xdic>();
            fields.Add(new g.xdic(new object[] { "code", "AutoTre", "title", "单据自动复核", "type", "checkbox", "text", "单据自动复核", "value", "单据自动复核\tYES/单据自动复核\tNO", "default", "NO", "tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!" }));
            fields.Add(new g.xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }));
            // The result is registered in the shared appconfig entry for this class, so that entry
            // must already exist when the constructor runs.
            g.xdic config = (appconfig[ClassName] as g.xdic);
            config["ApplicationConfig"] = fields;
        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_179";
            is_bill_type = "商品搭配促销";
            // Substring(2) throws if the organ code is shorter than 2 characters; a shorter or
            // unset message gives a shorter prefix.
            is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
            is_verify_proc = "up_dpcx_verify";
            DSTable = "adjust_fath";
            FathTable = "adjust_fath";
            DetailTable = "adjust_chi";
            is_query_window = "dw_basic_bill_query";
            base.ue_initializtion();
            // Stop and postpone menu items are appended after the base call, so they extend the
            // menu list that the base initialisation leaves behind.
            is_MenuItems += ",m_stop,m_postpone,";
            is_treasurer_proc = "up_dpcx_treasurer";
            this.dw_1.DataWindowObject = "dw_bill_dpcx_fath";
            this.dw_2.DataWindowObject = "dw_bill_dpcx_chi";
            this.dw_3.DataWindowObject = "dw_bill_dpcx_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_dpcx_fath_tree";
            // The tree and footer share dw_1's rows, so whatever is typed into the header also
            // shows in them.
            this.dw_1.ShareData(this.dw_tree);
            this.dw_1.ShareData(this.dw_3);
            // InsertRow(0) appends one empty header row that the bill is edited on.
            this.dw_1.InsertRow(0);
        }
        public override bool ue_addtive()
        {
            string ls_organlist = string.Empty;
            if (!base.ue_addtive())
            {
                return false;
            }
            ls_organlist = UserInfo.GetString("organ");
            // A store that belongs to a center and whose user has no organ list falls back to the
            // organ's own OrganList.
            if (OrganInfo.GetString("centerid") != string.Empty && ls_organlist == string.Empty)
            {
                ls_organlist = OrganInfo.GetString("OrganList");
            }
            if (ls_organlist != string.Empty)
            {
                // The list is wrapped in commas so each code can be matched as ",X,". For example
                // "A,B" becomes ",A,B,", and ",A," first becomes ",,A,," and then collapses back
                // to ",A,".
                ls_organlist = ("," + ls_organlist + ",").Replace(",,", ",");
            }
            this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "moreitem", ls_organlist);
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "startdate", System.DateTime.Today);
            // A new promotion runs from today through the same date one week later.
            this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "enddate", System.DateTime.Today.AddDays(7.0));
            return true;
        }
        public override bool ue_CheckData(int ai_state)
        {
            int li_i = 0;
            li_i = ai_state;
            return base.ue_CheckData(li_i);
        }

        public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            System.DateTime StartDate;//促销开始时间
            System.DateTime EndDate;//促销结束时间
            string dstid;//促销活动编号
            String strsql;//SQL
            string code;//商品编号
            string provider;
            double cost_new;
            // Detail edits are refused until a header row exists and carries a bill id, because
            // each detail row is stamped with that id.
            if (this.dw_1.il_CurrentRow < 1)
            {
                e.Action = ItemChangedAction.Reject;
                return;

            }

            dstid = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? (string.Empty) : (this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id"));
            if (dstid == string.Empty)
            {
                MessageBox.Show("请先新增票据!");
                e.Action = ItemChangedAction.Reject;
                return;
            }

            switch (e.ColumnName)
            {
                case "code":
                    base.dw_2_ItemChanged(sender, e);
                    // The base handler validates the code first; if it rejects the code, nothing
                    // below runs.
                    if (e.Action == ItemChangedAction.Reject) return;
                    // The null defaults are chosen so that a missing end date always fails the
                    // EndDate >= StartDate test below. With start set and end null, the test
                    // compares 1900-01-01 with a real date and fails. With both null, it compares
                    // 1900 with 1901 and also fails.
                    StartDate = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "startdate") ? (new System.DateTime(1901, 01, 01)) : (this.dw_1.GetItemDateTime(this.dw_1.il_CurrentRow, "startdate"));
                    EndDate = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "enddate") ? (new System.DateTime(1900, 01, 01)) : (this.dw_1.GetItemDateTime(this.dw_1.il_CurrentRow, "enddate"));
                    // The action is fixed here, before the writes below, so the event finishes as
                    // RejectAndAllowFocusChange whichever branch follows.
                    e.Action = ItemChangedAction.RejectAndAllowFocusChange;
                    this.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
                    this.dw_2.SetItemString(e.RowNumber, "id", dstid);
                    this.dw_2.AcceptText();
                    double price_old = this.dw_2.GetItemDouble(e.RowNumber, "price_old");
                    // Any earlier new price, discount and member price are cleared, so they must
                    // be entered again for the new product.
                    this.dw_2.SetItemNull(e.RowNumber, "price_new");
                    this.dw_2.SetItemNull(e.RowNumber, "agio");
                    price_old = this.dw_2.GetItemDouble(e.RowNumber, "memp_old");
                    this.dw_2.SetItemNull(e.RowNumber, "memp_new");
                    code = this.dw_2.IsItemNull(e.RowNumber, "code") ? (string.Empty) : (this.dw_2.GetItemString(e.RowNumber, "code"));
                    if (EndDate >= StartDate && code != string.Empty)
                     {
                         // The query picks the lowest positive special cost for this code and
                         // store. That cost must still be running and must start no more than five
                         // days from now. The code is escaped for backslashes and quotes before it
                         // is embedded.
                         strsql = string.Format(@"select provider ,spec_costprice from specicost_info 
where startdate<=date_add(now(),interval 5 day) 
	and enddate>=date_format(now(),'%Y-%m-%d') 
	and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", code.Replace("\\", "\\\\").Replace("'", "''"), SYS.organ_code);
                         List<g.xdic> list = this.zg.GetSQLJSon(strsql) as List<g.xdic>;
                         if (list.Count > 0)
                         {
                             provider = ForestJson.GetItem(list[0], "provider");
                             // If a row is found but its provider is empty, both provider and
                             // cost_new keep their current values.
                             if (provider != string.Empty)
                             {
                                 this.dw_2.SetItemString(e.RowNumber, "provider", provider);
                                 cost_new = ForestJson.GetItemDouble(list[0], "spec_costprice");
                                 this.dw_2.SetItemDouble(e.RowNumber, "cost_new", cost_new);
                             }
                         }
                         else
                         {
                             this.dw_2.SetItemNull(e.RowNumber, "cost_new");
                         }
                     }
                     else
                     {
                         this.dw_2.SetItemNull(e.RowNumber, "cost_new");
                     }
                    break;

                default:
                    base.dw_2_ItemChanged(sender, e);
                    break;

            }
            // The refresh runs after every column change, not only after a code change.
            ue_refresh();
        }

        public override void   ue_DataWindowButtonClicked()
        {
            ue_DataWindowButtonClicked("organ");
        }

        /// <summary>
        /// Maps a clicked column to the chooser type it opens: "type" opens the VIP-type chooser
        /// and "moreitem" opens the store chooser. Any other name is returned unchanged.
        /// </summary>
        public override string GetButtonClickType(string as_name) {
            switch (as_name)
            {
                case "type":
                    as_name = "vip_type";//选择vip
                    break;
                case "moreitem":
                    as_name = "organ";//选择门店
                    break;
            }
            return as_name;
        }

        
	}
}
