/*
 * A distribution-request bill form built on the stock-out bill form. It adds a button panel to the
 * layout and sets the bill code, type, title, data tables, verify and rollback procedures and
 * DataWindow objects. It also handles a search filter on provider and passes every other search
 * item on to the base class.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

//订单票据：商品配送申请单
namespace Jalmevik.Forest.Tiger {
	internal class w_bill_moveprep:w_bill_stockout {
		public w_bill_moveprep() {
		}
		
		/// <summary>
		/// The base layout is built first, so this panel is added after its controls and then
		/// brought to the front of the form's second panel.
		/// </summary>
		public override void SetFormLayout() {
			base.SetFormLayout();
			Panel hp=this.CreateHButtonPanel("库存修正,重置票据",5,0);
			this.splitContainer1.Panel2.Controls.Add(hp);
			hp.BringToFront();
			//掠过搜索框
			hp.Location = new Point(10,25);
		}
		
		/// <summary>
		/// The bill code and type are set before the base initialization runs. The tables,
		/// procedures and DataWindow objects are assigned after it, so they replace any values the
		/// base sets for them.
		/// </summary>
		public override void ue_initializtion() {
			//配置项
			this.is_bill_code = "bill_031";
            this.is_bill_type = "商品配送申请单";
            base.ue_initializtion();
			this.DSTable = "billdata_fath";
            this.FathTable = "billdata_fath";
            this.DetailTable = "billdata_chi";
            this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code,"message",""), 2);
            
            this.is_verify_proc = "up_lose_verify";
            this.is_cancel_proc = "up_lose_rollback";
            this.is_query_window = "dw_basic_bill_query";
            this.is_sql_where = "billdata_fath.bill_type='" + is_bill_type + "'";
            this.dw_1.DataWindowObject = "dw_bill_lose_fath";
            this.dw_2.DataWindowObject = "dw_bill_lose_chi";
            this.dw_3.DataWindowObject = "dw_bill_lose_fath_foot";
            this.dw_tree.DataWindowObject = "dw_bill_lose_fath_tree";
            // Detail rows are keyed on the pair code plus acceptid.
            dw_2.PrimaryKeyColumn = "code,acceptid"; //主键 
		}
		
		/// <summary>
		/// A blank or whitespace value returns an empty filter. "provider" matches any bill with at
		/// least one detail row from that provider. Single quotes are doubled, so O'Neil becomes
		/// O''Neil.
		/// </summary>
		public override string AddCondition(string ls_item,string ls_value) {
			string ls_filter = string.Empty;
			if (ls_value.Trim() == string.Empty) return string.Empty;
			switch (ls_item.ToLower()) {
				case "provider":
					ls_filter = string.Format(" and billdata_fath.id in (select id from billdata_chi where provider='{0}') ",ls_value.Replace("'","''"));
					break;
				default:
					ls_filter = base.AddCondition(ls_item,ls_value);
					break;
			}
			return ls_filter;
		}
	}
}
