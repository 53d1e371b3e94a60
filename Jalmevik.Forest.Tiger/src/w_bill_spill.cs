/*
 * Sets up the spill bill form on top of the stock-in bill form. Initialization runs the base
 * setup, then replaces its codes, procedure names, tables and data window objects. The query
 * filter builds the depart condition itself and leaves every other item to the base class.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_spill : w_bill_stockin
	{
		public w_bill_spill()
		{
		}
		public override void ue_initializtion()
		{
			//初始化
			base.ue_initializtion();
			// The base setup has already run, so these assignments take precedence over any values
			// it set.
			this.is_bill_code = "bill_028";
			this.is_bill_type = "商品报溢单";
			// Substring(2) throws if the organ code is shorter than 2 characters; a shorter or
			// unset message gives a shorter prefix.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			this.is_verify_proc = "up_spill_verify";
			this.is_cancel_proc = "up_spill_rollback";
			this.is_treasurer_proc = "";
			this.DSTable = "billdata_fath";
			this.FathTable = "billdata_fath";
			this.DetailTable = "billdata_chi";

			this.is_query_window = "dw_basic_bill_query";
			this.dw_1.DataWindowObject = "dw_bill_spill_fath";
			this.dw_2.DataWindowObject = "dw_bill_spill_chi";
			this.dw_3.DataWindowObject = "dw_bill_spill_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_spill_fath_tree";

			//固定结束列名
			this.dw_2.is_LastColumn = "remark";
			//新增记录定位
			this.dw_2.is_FirstColumn = "code";//定位列
			//设置定位前的条件
			this.dw_2.is_FindStr = "(isnull(code) or code='')";
		}
		/// <summary>
		/// Full-width spaces become ordinary spaces and the value is trimmed; an empty item or
		/// value yields no condition. Depart, matched case-insensitively, becomes a prefix match
		/// with quotes doubled, so A'B gives " and billdata_fath.import like 'A''B%' ".
		/// </summary>
		public override String AddCondition(String ls_item, String ls_value)
		{
			String ls_condition = String.Empty; String ls_column = String.Empty;
			ls_value = ls_value.Replace("　", " ").Trim();
			if (ls_item == String.Empty || ls_value == String.Empty) return ls_condition;

			switch (ls_item.ToLower())
			{
				case "depart":
					ls_condition = string.Format(" and billdata_fath.import like '{1}%' ", ls_item, ls_value.Replace("'", "''"));
					break;
				default:
					ls_condition = base.AddCondition(ls_item, ls_value);
					break;
			}
			return ls_condition;
		}
	}
}
