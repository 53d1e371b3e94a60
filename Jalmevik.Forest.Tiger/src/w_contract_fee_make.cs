// The fee-making sheet: the fees its report finds due (provider, feecode, money, feestart, feeend) made into supplier fee bills, charged against payables or in cash; a fee billed once for its period is not billed again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	class w_contract_fee_make : w_basic_zgreport
	{
		/// <summary>One bill per supplier; false: one per supplier and fee item.</summary>
		public bool ib_merge = true;
		/// <summary>The bill the fees are made into (厂商费用登记单).</summary>
		public string is_bill_code = "bill_155";

		public w_contract_fee_make()
		{
			if (!(appconfig[ClassName] is xdic)) appconfig[ClassName] = new xdic();
			ReplaceFromQueryWindow = "YES";
		}

		/// <summary>The report is the sheet's own (dw_ plus the class name less its w_).</summary>
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			DSTable = "commodity";
			is_query_window = "dw_contract_fee_make_query";
			dw_report.DataWindowObject = "dw_" + ClassName.Substring(2);
		}

		/// <summary>The period is the report's own (:as_startdate, :as_enddate).</summary>
		public override string AddCondition(string ls_item, string ls_value)
		{
			return ls_item.ToLower() == "startdate" || ls_item.ToLower() == "enddate" ? string.Empty : base.AddCondition(ls_item, ls_value);
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			GroupBox gb = CreateHButton("货款冲抵,现金收取", 5, 0);
			panel1.Controls.Add(gb);
			gb.Dock = DockStyle.Left;
		}

		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_text = sender is ToolStripMenuItem ? (sender as ToolStripMenuItem).Text : (sender as Control)?.Tag as string;
			if (ls_text == "货款冲抵" || ls_text == "现金收取")
			{
				int li_count = ue_make_fee(ls_text);
				if (li_count > 0) MsgBox.Show("已生成费用单" + li_count + "张!");
				return;
			}
			base.RightMenuClicked(sender, e);
		}

		/// <summary>Bills the report's rows (the selected ones, or all) as as_type (货款冲抵/现金收取), approved at once as a 厂商费用登记单 is (up_fee_prov_verify; 现金收取 as a 现金费用登记单, kept out of the supplier's account); the number of bills made.</summary>
		public virtual int ue_make_fee(string as_type)
		{
			List<xdic> list = dw_report.ExportJson(1, dw_report.RowCount, "isSelected()");
			if (list.Count == 0) list = dw_report.ExportJson(1, dw_report.RowCount);
			list = list.FindAll(row => row.GetDecimal("money") != 0 && zg.GetString(string.Format("select 1 from fee_chi where provider='{0}' and feecode='{1}' and feestart='{2}' and feeend='{3}'",
				Sql(row.GetString("provider")), Sql(row.GetString("feecode")), Day(row["feestart"]), Day(row["feeend"]))) == string.Empty);
			if (list.Count == 0)
			{
				MsgBox.ShowError("没有需要生成的费用!");
				return 0;
			}
			string ls_title = SYS.organ_code.Substring(2) + Program.GetSystemConfig(is_bill_code, "message", "").PadRight(2).Substring(0, 2).Trim();
			StringBuilder lsb_sql = new StringBuilder();
			int li_count = 0;
			List<string> ll_ids = new List<string>();
			foreach (var bill in list.GroupBy(row => row.GetString("provider") + (ib_merge ? string.Empty : "\t" + row.GetString("feecode"))))
			{
				string ls_id = zg.GetServerBillid(SYS.corpid, is_bill_code, ls_title);
				if (ls_id == string.Empty)
				{
					MsgBox.ShowError("获取单据号失败:" + zg.ErrorMessage);
					return 0;
				}
				xdic first = bill.First();
				lsb_sql.AppendFormat("insert into fee_fath(id,corpid,organ_code,organ,provider,type,feecode,feestart,feeend,busdate,operator,recdate,bill_type,remark) values('{0}','{1}','{2}','{2}','{3}','{4}','{5}','{6}','{7}',curdate(),'{8}',now(),'{10}','{9}');",
					ls_id, Sql(SYS.corpid), Sql(SYS.organ_code), Sql(first.GetString("provider")), Sql(as_type), ib_merge ? string.Empty : Sql(first.GetString("feecode")), Day(first["feestart"]), Day(first["feeend"]), Sql(op_name), Sql(this.Text), as_type == "现金收取" ? "现金费用登记单" : "厂商费用登记单");
				foreach (xdic row in bill)
					lsb_sql.AppendFormat("insert into fee_chi(id,provider,feecode,corpid,feestart,feeend,money,remark) values('{0}','{1}','{2}','{3}','{4}','{5}',{6},'{7}');",
						ls_id, Sql(row.GetString("provider")), Sql(row.GetString("feecode")), Sql(SYS.corpid), Day(row["feestart"]), Day(row["feeend"]), row.GetDecimal("money"), Sql(as_type));
				li_count++;
				ll_ids.Add(ls_id);
			}
			if (!zg.ExecuteSQLTransaction(lsb_sql.ToString()))
			{
				MsgBox.ShowError("生成费用单失败:" + zg.ErrorMessage);
				return 0;
			}
			foreach (string ls_id in ll_ids)
			{
				zg.GetProcResult("up_fee_prov_verify", new xdic(new object[] { "corpid", SYS.corpid, "id", ls_id, "operator", op_name }));
				if (zg.IsCompleted != 1) MsgBox.ShowError("审核失败:" + zg.ErrorMessage);
			}
			if (jquery != null) ue_query(jquery, null, true);
			return li_count;
		}

		static string Sql(string as_value)
		{
			return as_value.Replace("\\", "\\\\").Replace("'", "''");
		}

		static string Day(object ao_value)
		{
			return Convert.ToDateTime(ao_value).ToString("yyyy-MM-dd");
		}
	}
}
