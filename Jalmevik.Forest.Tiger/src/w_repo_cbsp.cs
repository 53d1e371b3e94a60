/*
 * A stock report over sell_data. It lets the user narrow the rows by organ in the query and by
 * stock state with a radio group. ue_initializtion binds the table, the query window and the
 * report DataWindow. SetFormLayout places the three-way radio group beside QuickBox. AddCondition
 * turns the organ item into an SQL fragment and hands every other item to the base class.
 * radio_CheckedChanged filters the rows already retrieved on the client by stock_amou, without
 * querying again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger {
	internal class w_repo_cbsp : w_basic_zgreport {
		public w_repo_cbsp() {
		}

		/// <summary>
		/// Doubles backslashes and single quotes so the value can sit inside a quoted SQL literal;
		/// a null value gives an empty string.
		/// </summary>
		private static String EscapeSql(String value) {
			if(value==null) return String.Empty;
			return value.Replace("\\","\\\\").Replace("'","''");
		}

    	public override void ue_initializtion() {
			base.ue_initializtion();
    		DSTable = "sell_data";
			is_query_window = "dw_repo_cbsp_query";
			dw_report.DataWindowObject = "dw_repo_cbsp";
		}

		public override void SetFormLayout() {
			base.SetFormLayout();
			GroupBox rb = CreateHRedioBox("全部,正常,缺货","全部",10,"");
			panel1.Controls.Add(rb);
			rb.Location = new System.Drawing.Point(QuickBox.Right+40,(panel1.Height-rb.Height)/2);	//查询方式	
			rb.Text = "查询方式";
		}

		public override String AddCondition(String ls_item, String ls_value )
		{
			String ls_condition = String.Empty;
			String ls_singleCondition = String.Empty, ls_bak = String.Empty;
			// Full-width spaces become ASCII spaces before trimming, so a value made only of
			// full-width spaces counts as empty and adds no condition.
			ls_value = ls_value.Replace("　", " ").Trim();
			if((ls_item==String.Empty)||(ls_value==String.Empty)) return ls_condition;
			ls_bak = EscapeSql(ls_value);
			switch(ls_item.ToLower()) {
				case "organ":
					// Organ is matched anywhere in the text, so a value of 01 also matches 1012.
					ls_condition = String.Format(" and sell_data.organ like '%{0}%' ",ls_bak);
					break;
					
				default:
					ls_condition = base.AddCondition(ls_item, ls_value);
					break;
			}
			return ls_condition;
		}

		public override void radio_CheckedChanged(System.Object sender, System.EventArgs e) {
			String ls_item = String.Empty;
			String ls_value = String.Empty;
			String ls_extcondition = String.Empty;
			String ls_singleCondition = String.Empty, ls_filter = String.Empty;
			// Unchecking the old button also raises this event, so only the newly checked button
			// changes the filter.
			if(!((RadioButton)sender).Checked) return;
			ls_item = ((RadioButton)sender).Text;
			switch(ls_item) {
				case "全部":
					// 正常 keeps only positive stock, while 缺货 takes null, zero and negative stock,
					// so the two split every row between them; 全部 and any other text clear the
					// filter.
					ls_filter = "";
					break;
				case "正常":
					ls_filter = "stock_amou>0";
					break;
				case "缺货":
					ls_filter = "isnull(stock_amou) or stock_amou<=0";
					break;
			}
			// Redraw is off while the filter applies, so the grid repaints once with the final
			// rows.
			dw_report.SetRedrawOff();
			dw_report.SetFilter(ls_filter);
			dw_report.Filter();
			dw_report.SetRedrawOn();
		}
		
	}
}
