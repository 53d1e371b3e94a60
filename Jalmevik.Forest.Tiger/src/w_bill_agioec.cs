/*
 * Sets up a price-adjustment bill window on the adjust_fath/adjust_chi tables and fills in detail
 * rows as product codes are entered. The constructor registers the window's settings,
 * ue_initializtion binds the DataWindows, and ue_addtive sets defaults on each new header row.
 * When a detail code changes, dw_2_ItemChanged first needs a header id. It then looks up the
 * cheapest current special cost for that code and organ to fill provider and cost_new, and ends
 * with ue_refresh. GetWindowOptionEx reads back the DefaultNewPrice setting declared in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using g;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
namespace Jalmevik.Forest.Tiger
{
    internal class w_bill_agioec : w_bill_adjust
    {
       
        public w_bill_agioec()
        {
            // Declares three settings, two YES/NO checkboxes and a free-text remark, under this
            // class's entry in appconfig; DefaultNewPrice is the one read back in
            // GetWindowOptionEx.
            List<xdic> l;
            l = new List<xdic>();
            l.Add(new xdic("code", "DefaultNewPrice", "title", "特价默认为售价", "type", "checkbox", "text", "特价默认为售价", "value", "特价默认为售价\tYES/特价默认为售价\tNO","default", "NO", "tips", "勾选后,商品特默默认为原售价!"));
            l.Add(new xdic("code", "AutoTre", "title", "单据自动复核", "type", "checkbox", "text", "单据自动复核", "value", "单据自动复核\tYES/单据自动复核\tNO","default", "NO", "tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"));
            l.Add(new xdic("code", "remark", "title", "备注", "type", "text", "value", "", "default", ""));
            ((xdic)appconfig[ClassName])["ApplicationConfig"] = l;
        }
        
        public override void ue_initializtion()
        {
		    is_bill_code = "bill_143";
			is_bill_type ="商品二次打折";
			// Title is the organ code from its third character plus the first two characters of the
			// configured message; the organ code must be long enough or Substring throws.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			is_verify_proc = "up_agio_verify";
			DSTable = "adjust_fath";
			FathTable = "adjust_fath";
			DetailTable = "adjust_chi";
			is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			// The stop and postpone menu items are appended to is_MenuItems as the base
			// initialization left it, so this line must stay after base.ue_initializtion().
			is_MenuItems += ",m_stop,m_postpone,";
			is_treasurer_proc = "up_agio_treasurer";
			dw_1.DataWindowObject = "dw_bill_agioec_fath";
			dw_2.DataWindowObject = "dw_bill_agioec_chi";
			dw_3.DataWindowObject = "dw_bill_agioec_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_agioec_fath_tree";
			// dw_tree and dw_3 share dw_1's rows, so the header edited in dw_1 is what the tree
			// and footer show, and the blank row inserted next appears in all three.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			dw_1.InsertRow(0);
        }		
        public override bool ue_addtive()
		{
			string	ls_UserID;
			if( !base.ue_addtive() ) return false;
			ls_UserID= UserInfo.GetString("organ");
			// If the user has no organ and a center id is set, the whole organ list is used
			// instead.
			if( OrganInfo.GetString("centerid")!=string.Empty && ls_UserID== string.Empty) ls_UserID= OrganInfo.GetString("OrganList");
			// Wraps the list in commas and collapses doubled commas, e.g. "A,B" gives ",A,B," and
			// "A," gives ",A,," which becomes ",A,".
			if( ls_UserID!=string.Empty) ls_UserID= ("," + ls_UserID + ",").Replace(",,", ",");
			dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_UserID);
			// New bills default to a seven-day window starting today.
			dw_1.SetItemDateTime(dw_1.il_CurrentRow, "startdate", DateTime.Today);
			dw_1.SetItemDateTime(dw_1.il_CurrentRow, "enddate", DateTime.Today.AddDays(7));
			return true;
		}

        public override bool ue_CheckData(int ai_state)
        {
            if (base.ue_CheckData(ai_state))
                return true;
            return false;
        }

		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			DateTime	ldt_StartDate = new DateTime(1900, 1, 1), ldt_EndDate = new DateTime(1900, 1, 1);
			string		ls_Code= string.Empty,Synergy_Code = string.Empty, ls_SQL = string.Empty;
			string		ls_WinID = string.Empty;
			double		ldc_SPrice = 0;
			List<xdic>  QueryData;
			// With no current header row, or a header that has no id yet, the edit is dropped; the
			// missing-id case also tells the user to create the bill first.
			if( dw_1.il_CurrentRow <1) 
			{
				e.Action= ItemChangedAction.NoAction;
				return;
			}
			string ls_ID = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			if( ls_ID==string.Empty) 
			{
                MessageBox.Show("请先新增票据!");
				e.Action= ItemChangedAction.NoAction;
				return;
			}
			switch(e.ColumnName)
			{
				case "code":
					base.dw_2_ItemChanged(sender, e);
					if( e.Action== ItemChangedAction.Reject) return;
					// Null dates become placeholder values that skip the lookup below: a null end
					// (1900-01-01) is before any real start, and two nulls give 1900 before 1901.
					// A null start with a set end still lets the lookup run.
					ldt_StartDate= dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1901, 1, 1): dw_1.GetItemDateTime(dw_1.il_CurrentRow,"startdate");
					ldt_EndDate= dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(1900, 1, 1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow, "enddate");
					e.Action = ItemChangedAction.RejectAndAllowFocusChange;
					dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
					dw_2.SetItemString(e.RowNumber, "id", ls_ID);
					dw_2.AcceptText();
					// Clearing price_new, memp_new and agio means a changed code does not keep
					// prices from the previous product.
					dw_2.SetItemNull(e.RowNumber, "price_new");
					dw_2.SetItemNull(e.RowNumber, "memp_new");
					dw_2.SetItemNull(e.RowNumber, "agio");
					ls_Code = dw_2.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
                    if (ldt_EndDate >= ldt_StartDate && ls_Code!=string.Empty)
					{
						// Picks the single lowest positive special cost for this code and organ
						// whose window starts by five days from now and ends no earlier than
						// today; backslashes and quotes in the code are escaped.
						ls_SQL = string.Format("select provider ,spec_costprice from specicost_info \r\n\t\t\t\t\t\t\twhere startdate<=date_add(now(),interval 5 day) \r\n\t\t\t\t\t\t\t\tand enddate>=date_format(now(),'%Y-%m-%d') \r\n\t\t\t\t\t\t\t\tand enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", ls_Code.Replace("\\", "\\\\").Replace("'", "''"), SYS.organ_code);
						QueryData= zg.GetSQLJSon(ls_SQL) as List<xdic>;
						if (QueryData.Count > 0)
						{
                            Synergy_Code = ForestJson.GetItem(QueryData[0], "provider");
							// A result row with an empty provider leaves provider and cost_new as
							// they were; only an empty result nulls cost_new.
							if (Synergy_Code != string.Empty)
							{
                               
                                dw_2.SetItemString(e.RowNumber, "provider", Synergy_Code);
								ldc_SPrice = ForestJson.GetItemDouble (QueryData[0], "spec_costprice");
								dw_2.SetItemDouble(e.RowNumber, "cost_new",ldc_SPrice);
								

							}
						}
						else
						{
                            dw_2.SetItemNull(e.RowNumber, "cost_new");
						}
					}
					break;
				default:
					base.dw_2_ItemChanged(sender, e);
					break;
			}
			// Runs after every change that gets this far; a Reject from the base handler on code
			// returns before it.
			ue_refresh();
		}

        public override string GetWindowOptionEx(string as_type)
        {
            string ls_return = string.Empty;
            // as_type is not used; unless DefaultNewPrice is YES, the returned fragment sets
            // price_new and agio to null.
            if (GetWindowConfig("DefaultNewPrice", "message", "") != "YES")
                ls_return = "'price_new':null,'agio':null";
            return ls_return;
        }
        
        public override void ue_DataWindowButtonClicked()
		{
			ue_DataWindowButtonClicked( "organ");
		}

        public override string GetButtonClickType(string as_name)
        {
            string ls_type = as_name;
            // Four button names map to vip_type and moreitem maps to organ; any other name is
            // returned unchanged.
            switch (ls_type)
            {
                case "b_vip_type":
                case "b_type":
                case "type":
                case "vip_type":
                    ls_type = "vip_type";
                    break;
                case "moreitem":
                    ls_type = "organ";
                    break;
            }
            return ls_type;
        }
	}
}
