/*
 * Sets up a bill for lower and upper stock limits, built on the adjustment bill. The header dw_1
 * shares its data with the tree and footer views and starts with one empty row, and each new bill
 * is stamped with the current organ. Choosing a provider checks it against the dropdown and fills
 * in a matching contract. Entering an item code in dw_2 needs a header organ first. It then loads
 * the item's current limits and coefficient, its stock total across the organ's departments and
 * its average daily amount, and seeds the new limits from the old ones.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using g;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_stock_set : w_bill_adjust
    {
        public w_bill_stock_set()
			: base()
        {
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();

            // Adds a goods-search button panel to Panel2 and brings it to the front so the
            // controls already there do not cover it.
            Panel panelbtn = CreateHButtonPanel("检索商品", 3, 0);
            this.splitContainer1.Panel2.Controls.Add(panelbtn);
            panelbtn.BringToFront();
            panelbtn.Location = new System.Drawing.Point(10, 25);
        }

        public override void ue_initializtion()
        {
            is_bill_code = "bill_049";
		    is_bill_type = "库存上下限设置单";

            is_bill_title =  SYS.organ_code.Substring(2) + 
		        g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);

            this.is_verify_proc = "up_stock_set_verify"; 		// 审核调用的过程名,赋空值不调用
		    this.DSTable  = "adjust_fath"; 	
		    this.FathTable = "adjust_fath"; 
		    this.DetailTable = "adjust_chi"; 
            is_query_window = "dw_basic_bill_query";
            // Runs after the code, title, tables and query window are set; the verify procedure is
            // assigned again afterwards so this value stands whatever the base sets.
            base.ue_initializtion();

		    this.is_verify_proc = "up_stock_set_verify"; 		// 审核调用的过程名,赋空值不调用
		    this.is_cancel_proc = "up_stock_set_rollback";
            this.is_treasurer_proc = "up_stock_set_treasurer"; //出纳确认

            this.dw_1.DataWindowObject = "dw_bill_stock_set_fath";
		    this.dw_2.DataWindowObject = "dw_bill_stock_set_chi"; 		// 详情
		    this.dw_3.DataWindowObject = "dw_bill_provider_price_fath_foot";   		// 合计
		    this.dw_tree.DataWindowObject  = "dw_bill_provider_price_fath_tree";
		    //主从相关
		    this.dw_1.ShareData(this.dw_tree);
		    this.dw_1.ShareData(this.dw_3); 

		    // Row 0 appends one empty header row, so the header has a row to edit before any bill
		    // is loaded.
		    this.dw_1.InsertRow(0); 

        }

        public override bool ue_addtive()
        {
            bool result = false;
            result =  base.ue_addtive();
            // The fields are stamped only when the base add succeeds; moreitem wraps the organ
            // code in commas, e.g. 0101 becomes ,0101,.
            if(result)
            {
                dw_1.SetItemString(dw_1.il_CurrentRow,"organ",SYS.organ_code);
                dw_1.SetItemString(dw_1.il_CurrentRow,"moreitem","," + SYS.organ_code + ",");
            }
            return result;
        }


	    public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
	    {
            int li_findrow=0;
		    DataWindowChild ldwc_temp;
            List<string> lst = new List<string>();
            string ls_contractid = string.Empty;
            switch(e.ColumnName)
            {
                case "provider":
		            ldwc_temp = dw_1.GetChild(e.ColumnName);
		            // The typed provider must exist as a code in the provider dropdown; if it does
		            // not, the value is rejected and no contract is filled in.
		            li_findrow = ldwc_temp.FindRow("code='" + e.Data + "'",1,ldwc_temp.RowCount);
		            if (li_findrow <= 0)
                    {
                       System.Windows.Forms.MessageBox.Show("无效的供应商编号！");
		               e.Action = ItemChangedAction.Reject;
                       break;
                    }
                    // The contract dropdown is filtered to this provider and the id of its last
                    // row is taken; if there are no contracts, the header contract is set to an
                    // empty string.
                    ldwc_temp =  dw_1.GetChild("contractid");
                    ldwc_temp.SetFilter("provider='" + e.Data + "'");
                    ldwc_temp.Filter(); 
                    if (ldwc_temp.RowCount > 0)
	                    ls_contractid = ldwc_temp.GetItemString(ldwc_temp.RowCount,"id");
                    dw_1.SetItemString(e.RowNumber, "contractid", ls_contractid);
                break;
                // Only columns other than provider reach the base handler.
                default:
                    base.dw_1_ItemChanged(sender,e);
                break;
            }
	    }

	    public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
	    {
            string ls_sql,ls_code,ls_organ,ls_result;
		    double ls_min_stock=0,ls_max_stock=0,ls_coefficient=0;

            ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow,"organ")?
                "" :dw_1.GetItemString(dw_1.il_CurrentRow,"organ");
            // Every dw_2 column change is refused until the header has an organ, and this check
            // runs before the base handler.
            if (ls_organ == string.Empty)
            {
                 MsgBox.ShowError("请先选择设置门店!");
                 e.Action = ItemChangedAction.Reject;
                 return ;
            }

            switch(e.ColumnName)
            {
                case "code":
                    base.dw_2_ItemChanged(sender,e);
                    // A code rejected by the base handler gets no lookups.
                    if(e.Action == ItemChangedAction.Reject) return;
                    ls_code = dw_2.IsItemNull(e.RowNumber,"code")?"":dw_2.GetItemString(e.RowNumber,"code");
                    
                    // One sell_data row is picked for the item. Rows for the header organ sort
                    // first (key 0); otherwise the lowest other organ and department is used, so
                    // the limits can come from another organ.
                    ls_sql = string.Format(@"select min_stock,max_stock,coefficient from sell_data 
							where code='{0}' order by (case when sell_data.organ='{1}' then 0 else 1 end),sell_data.organ,sell_data.depart limit 1",
							SqlText(ls_code),SqlText(ls_organ));

                    List<xdic> ldo = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    if (ldo.Count > 0)
                    {
                        xdic js = ldo[0];
                        ls_min_stock = js.GetDouble("min_stock");
                        ls_max_stock = js.GetDouble("max_stock");
                        ls_coefficient = js.GetDouble("coefficient");

                        dw_2.SetItemDouble(e.RowNumber, "min_stock_old", ls_min_stock);
                        dw_2.SetItemDouble(e.RowNumber, "max_stock_old", ls_max_stock);
                        dw_2.SetItemDouble(e.RowNumber, "coefficient_old", ls_coefficient);
                        // bprice_old keeps the old minimum, price_new holds the new minimum, and
                        // bprice_new and memp_new hold the new maximum, all starting from the
                        // current limits.
                        dw_2.SetItemDouble(e.RowNumber, "bprice_old", ls_min_stock); //临时存储原最小库存
                        dw_2.SetItemDouble(e.RowNumber, "price_new", ls_min_stock); //存储新最小库存
                        dw_2.SetItemDouble(e.RowNumber, "bprice_new", ls_max_stock); //存储新最大库存
                        dw_2.SetItemDouble(e.RowNumber, "memp_new", ls_max_stock);

				    }
                    else
                    {
                        // With no sell_data row only these four fields are zeroed; the *_old limit
                        // and coefficient columns keep whatever they held.
                        dw_2.SetItemDouble(e.RowNumber, "bprice_old", 0);
                        dw_2.SetItemDouble(e.RowNumber, "bprice_new", 0);
                        dw_2.SetItemDouble(e.RowNumber, "price_new", 0);
                        dw_2.SetItemDouble(e.RowNumber, "memp_new", 0);
                    }
										
                    // Stock is summed over every department of the organ, and line breaks are
                    // stripped from the result; an empty result leaves stock_amou unchanged.
                    ls_sql = string.Format(@"select sum(amount) from cur_stock where code='{0}' and depart in (select code from sys_depart where organ='{1}') ",SqlText(ls_code),SqlText(ls_organ));
                    ls_result = zg.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
						
                    if(ls_result != string.Empty)
                        dw_2.SetItemDouble(e.RowNumber,"stock_amou",double.Parse(ls_result));

                    // The amount is averaged over an inclusive day span: amount 55 with enddate
                    // nine days after startdate gives 55 / 10 = 5.5. The enddate>=startdate
                    // condition keeps the divisor at least 1.
                    ls_sql = string.Format(@"select round(amount / (datediff(enddate,startdate) + 1),2) from commodity_data where code='{0}' and organ='{1}' and enddate>=startdate limit 1",
						SqlText(ls_code),SqlText(ls_organ));
                    ls_result = zg.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
						
                    if(ls_result != string.Empty)
                        dw_2.SetItemDouble(e.RowNumber,"amount",double.Parse(ls_result));

                break;
                default:
                    base.dw_2_ItemChanged(sender,e);
                break;
            }
	    }

        public override void dw_1_ButtonClicked(object sender, ButtonClickedEventArgs e)
        {
            // Header button clicks are ignored whenever CenterID is set.
            if (this.CenterID != string.Empty) return;
            base.dw_1_ButtonClicked(sender, e);
        }

        /// <summary>
        /// Same escaping as the other quoted literals here: backslashes and single quotes are
        /// doubled, and null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }


    }
}
