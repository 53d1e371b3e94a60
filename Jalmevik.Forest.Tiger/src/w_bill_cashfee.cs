/*
 * Sets up the cash fee registration bill on top of the shared provider bill base. It names the
 * bill and its verify and rollback procedures, and binds a header window (dw_1, which shares rows
 * with the tree and footer) and a detail window (dw_2) to fee_fath and fee_chi. When a detail code
 * or feecode is edited, the matching drop-down child row fills the counterpart column and copies
 * unit, contract, mark, amount and paid values. The edit then stamps kd, TICK and id before
 * refreshing. Focusing either column filters its drop-down by the header's fee type, contract and
 * organ, and AddCondition turns query fields into SQL fragments for fee_fath.
 */
using System;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_cashfee : w_bill_acc_provider
	{
		public w_bill_cashfee()
		{
			is_bill_code	 = "bill_157"   ;
			is_bill_type	 = "现金费用登记单" ;
			// The title is the organ code from its third character on, followed by the first two
			// characters of the configured message; the organ code needs enough length or Substring
			// throws.
			is_bill_title	 = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

			// 设置二楼数据窗口
			dw_2.is_LastColumn	= "remark";
			dw_2.is_FirstColumn	= "feecode";
			// Matches detail rows whose fee code is null or empty, using a DataWindow expression.
			dw_2.is_FindStr		= "(isnull(feecode) or feecode='')";
			dw_2.is_Primary		= "feecode";
			// 设置审核、撤销存储过程 
			is_verify_proc       = "up_cashfee_verify";
			is_cancel_proc       = "up_cashfee_rollback";
			// Runs the focus-changed filter logic whenever dw_2 gains focus, so the drop-down is
			// filtered even without an item focus change.
			dw_2.GotFocus += new EventHandler(dw_2_GotFocus);
		}

		public override void ue_initializtion()
		{
			// The table and query window names are assigned before the base call, so the base
			// initialization already sees this bill's values.
			DSTable				= "fee_fath";
			FathTable			= "fee_fath" ;
			DetailTable			= "fee_chi"  ;
			is_query_window		= "dw_bill_fee_prov_query";
			base.ue_initializtion(); 

			// 设置数据窗口
			dw_1.DataWindowObject		= "dw_bill_cashfee_fath";
			dw_2.DataWindowObject		= "dw_bill_cashfee_chi" ;
			dw_3.DataWindowObject		= "dw_bill_cashfee_fath_foot";
			dw_tree.DataWindowObject	= "dw_bill_cashfee_fath_tree";
			
			// 设定一楼共享
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);

			// 向一楼插入第一行
			dw_1.InsertRow(0);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Puts an extra first row with an empty code into the organ drop-down, so an empty
			// organ shows as all stores.
			DataWindowChild	ldwc_Temp = dw_1.GetChild("organ");
			ldwc_Temp.InsertRow(1);
			ldwc_Temp.SetItemString(1, "code", "");
			ldwc_Temp.SetItemString(1, "name", "全部门店");
		}

		public override bool ue_addtive()
		{
			// If the base add fails, nothing is preset and false is passed on.
			if(!base.ue_addtive())
				return false;

			// 重新插入已存在的信息
			dw_1.SetItemString(dw_1.il_CurrentRow, "organ", SYS.organ_code);
			dw_1.SetColumn("provider");	// 设置默认焦点

			return true;
		}

		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			DataWindowChild	ldwc_Child	= null;
			int				li_Find		= 0;
			string			ls_Code		= string.Empty;
			string			ls_FeeCode	= string.Empty;
			string			ls_Temp		= string.Empty;
			double			ld_Temp		= 0;
			double			ld_Pay		= 0;
			bool			lb_Fill		= true;

			// An edit is rejected when there is no current header row, the header has no bill id
			// yet, or no provider has been entered.
			if(dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}

			string ls_ProID = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id"); // 票据ID
			string ls_Pro = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");		// 来往单位

			if(ls_ProID == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			if(ls_Pro == string.Empty)
			{
				MessageBox.Show("请先录入供应商!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			switch(e.ColumnName)
			{
				// Looks up the entered code in the column's drop-down. For example, picking code
				// A1 whose child row has item F01 writes F01 into feecode, and an unknown code or
				// empty item rejects the edit.
				case "code":
					ldwc_Child			= dw_2.GetChild(e.ColumnName);
					li_Find				= ldwc_Child.FindRow(string.Format("code='{0}'", e.Data), 1, ldwc_Child.RowCount);
					if(li_Find <= 0)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}

					ls_FeeCode			= ldwc_Child.IsItemNull(li_Find, "item") ? string.Empty : ldwc_Child.GetItemString(li_Find, "item");
					if(ls_FeeCode == string.Empty)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}

					dw_2.SetItemString(e.RowNumber, "feecode", ls_FeeCode);
					break;
				// Mirrors the code case: the entered item is looked up and its code is written
				// back, so the two columns stay paired.
				case "feecode":
					ldwc_Child			= dw_2.GetChild(e.ColumnName);
					li_Find				= ldwc_Child.FindRow(string.Format("item='{0}'", e.Data), 1, ldwc_Child.RowCount);
					if(li_Find < 1)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}

					ls_Code				= ldwc_Child.IsItemNull(li_Find, "code") ? string.Empty : ldwc_Child.GetItemString(li_Find, "code");
					if(ls_Code == string.Empty)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}

					dw_2.SetItemString(e.RowNumber, "code", ls_Code);
					break;
				case "aaaaaaa":
					break;
				default:
					// Any other column skips the copy below and only gets the kd, TICK and id
					// stamping.
					lb_Fill				= false;
					break;
			}

			// ldwc_Child and li_Find still point at the child row matched in the switch. Note that
			// the child's sum_pay lands in sum_paid, and traffic_fee is reset to zero.
			if(lb_Fill)
			{
				// 设置单位
				ls_Temp					= ldwc_Child.IsItemNull(li_Find, "unit") ? string.Empty : ldwc_Child.GetItemString(li_Find, "unit");
				dw_2.SetItemString(e.RowNumber, "unit", ls_Temp);

				ls_Temp					= ldwc_Child.IsItemNull(li_Find, "contract_kd") ? string.Empty : ldwc_Child.GetItemString(li_Find, "contract_kd");
				dw_2.SetItemString(e.RowNumber, "contract_kd", ls_Temp);
				ls_Temp					= ldwc_Child.IsItemNull(li_Find, "mark") ? string.Empty : ldwc_Child.GetItemString(li_Find, "mark");
				dw_2.SetItemString(e.RowNumber, "mark", ls_Temp);
				ls_Temp					= ldwc_Child.IsItemNull(li_Find, "no") ? string.Empty : ldwc_Child.GetItemString(li_Find, "no");
				dw_2.SetItemString(e.RowNumber, "no", ls_Temp);
				ls_Temp					= ldwc_Child.IsItemNull(li_Find, "counttarget") ? string.Empty : ldwc_Child.GetItemString(li_Find, "counttarget");
				dw_2.SetItemString(e.RowNumber, "counttarget", ls_Temp);

				ld_Temp					= ldwc_Child.IsItemNull(li_Find, "amount") ? 0 : ldwc_Child.GetItemDouble(li_Find, "amount");
				dw_2.SetItemDouble(e.RowNumber, "amount", ld_Temp);
				ld_Pay					= ldwc_Child.IsItemNull(li_Find, "sum_pay") ? 0 : ldwc_Child.GetItemDouble(li_Find, "sum_pay");
				dw_2.SetItemDouble(e.RowNumber, "sum_paid", ld_Pay);
				dw_2.SetItemDouble(e.RowNumber, "traffic_fee", 0);
			}

			// 设置KD
			if(dw_2.DataWindowColumnExists("kd"))
			{
				ls_Temp				= dw_2.IsItemNull(e.RowNumber, "kd") ? string.Empty : dw_2.GetItemString(e.RowNumber, "kd");
				if(ls_Temp == string.Empty)
					dw_2.SetItemString(e.RowNumber, "kd", Guid.NewGuid().ToString().ToLower());
			}

			// 设置TICK
			if(dw_2.DataWindowColumnExists("TICK"))
			{
				ld_Temp				= dw_2.IsItemNull(e.RowNumber, "TICK") ? 0 : dw_2.GetItemDouble(e.RowNumber, "TICK");
				if(ld_Temp <= 0)
				{
					// The default tick is the row number times 100, so row 3 gets 300; it is set
					// only when TICK is missing or not positive.
					ld_Temp			= e.RowNumber * 100;
					dw_2.SetItemDouble(e.RowNumber, "TICK", ld_Temp);
				}
			}

			// An empty detail id takes the header bill id read at the top.
			if(dw_2.DataWindowColumnExists("id"))
			{
				ls_Temp				= dw_2.IsItemNull(e.RowNumber, "id") ? string.Empty : dw_2.GetItemString(e.RowNumber, "id");
				if(ls_Temp == string.Empty)
					dw_2.SetItemString(e.RowNumber, "id", ls_ProID);
			}

			// Commits the pending edit before the refresh, so the refresh sees the values just
			// set.
			dw_2.AcceptText();
			ue_refresh();
		}

		private void dw_2_GotFocus(object sender, EventArgs e)
		{
			ItemFocusChangedEventArgs ee;
			ee = new ItemFocusChangedEventArgs(dw_2.il_CurrentRow, dw_2.is_CurrentColumn, 1);
			dw_2_ItemFocusChanged(sender,ee);
		}

		public override void dw_2_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			string						ls_TCode		= string.Empty;			// 来往单位
			string						ls_GCode		= string.Empty;			// 合同编号
			string						ls_Organ		= string.Empty;			// 门店
			int							li_Row			= 0;
			string						ls_FeeClass		= string.Empty;			// 费用类型
			string						ls_Condition	= string.Empty;
			DataWindowChild				ldwc_Child		= null;
			#region 参数过滤
			// Returns early when there is no header or detail row, when ib_verify is set, or when
			// the column is neither feecode nor code.
			if(dw_1.RowCount <= 0)
				return;
			if(dw_1.il_CurrentRow <= 0)
				return;
			if(ib_verify)
				return;
			if(dw_2.RowCount <= 0)
				return;
			if(dw_2.il_CurrentRow <= 0)
				return;

			// 参数过滤
			switch(e.ColumnName)
			{
				case "feecode":
				case "code":
					break;
				default:
					return;
			}
			#endregion
			li_Row							= dw_1.il_CurrentRow;
			ls_TCode						= dw_1.IsItemNull(li_Row, "provider") ? string.Empty : dw_1.GetItemString(li_Row, "provider");  // 来往单位
			ls_GCode						= dw_1.IsItemNull(li_Row, "contractid") ? string.Empty : dw_1.GetItemString(li_Row, "contractid");   // 合同编号
			ls_Organ						= dw_1.IsItemNull(li_Row, "organ") ? string.Empty : dw_1.GetItemString(li_Row, "organ");

			// A null fee type is handled as a temporary fee.
			ls_FeeClass						= dw_1.IsItemNull(li_Row, "type") ? "临时费用" : dw_1.GetItemString(li_Row, "type");

			// Without a provider and contract id the method returns before touching the filter, so
			// any earlier filter stays.
			if(ls_TCode == string.Empty || ls_GCode == string.Empty)
				return;
			ldwc_Child						= dw_2.GetChild(e.ColumnName);
			// The filter is cleared first, so a fee type matched by neither case below leaves the
			// drop-down unfiltered.
			ldwc_Child.SetFilter("");
			ldwc_Child.Filter();

			switch(ls_FeeClass)
			{
				case "临时费用":
					// Temporary fees offer only child rows without an id that have a non-empty
					// item and code.
					ls_Condition				= " (id='' or isnull(id)) and item<>'' and (not isnull(item)) and code<>'' and (not isnull(code)) ";
					ldwc_Child.SetFilter(ls_Condition);
					ldwc_Child.Filter();
					break;
				case "合同费用":
					// Contract fees offer only rows of this contract and organ whose enddate is
					// not before startdate and which have a non-empty item and code.
					ls_Condition				= string.Format(" id='{0}' and organ='{1}' and enddate>=startdate and item<>'' and (not isnull(item)) and code<>'' and (not isnull(code)) ", ls_GCode, ls_Organ);
					ldwc_Child.SetFilter(ls_Condition);
					ldwc_Child.Filter();
					break;
			}
		}

		public override string AddCondition(string ls_item, string ls_value)
		{
			string	ls_result	= string.Empty;
			string	ls_sql		= string.Empty;

			// Full-width spaces become ASCII spaces before trimming, so a value made only of
			// full-width spaces counts as empty and yields no condition.
			ls_value				= ls_value.Replace("　", " ").Trim();		// 替换中文和英文输入法的空格

			if(ls_item == string.Empty || ls_value == string.Empty)
				return ls_result;

			switch(ls_item.ToLower())
			{
				case "provider":
					// Does a prefix match on provider, with single quotes doubled inside the
					// literal.
					ls_result		= string.Format(" and fee_fath.provider like '{0}%' ", ls_value.Replace("'", "''"));
					break;
				case "feecode":
					// Keeps headers that have at least one detail row whose feecode starts with
					// the value.
					ls_result		= string.Format(" and fee_fath.id in (select id from fee_chi where fee_chi.feecode like '{0}%') ", ls_value.Replace("'", "''"));
					break;
				default:
					// Any other item falls through to the base class's handling.
					ls_result		= base.AddCondition (ls_item, ls_value);
					break;
			}
			return ls_result;
		}
	}
}
