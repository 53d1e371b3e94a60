// The fee-making sheet of the payment types: the suppliers' sales paid by the checked types times each type's fee rate, its period in dw_4 instead of a query dialog.
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	class w_payment_fee_make : w_contract_fee_make
	{
		/// <summary>The checked payment types, joined by commas (the report's :is_payment).</summary>
		public string is_payment = string.Empty;

		public w_payment_fee_make()
		{
			ib_merge = false;
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();
			dw_4.LibraryList = is_LibraryList;
			dw_4.DataWindowObject = "dw_payment_fee_make_query";
			dw_4.InsertRow(0);
			dw_4.SetItem(1, "startdate", DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(-1));
			dw_4.SetItem(1, "enddate", DateTime.Today.AddDays(-DateTime.Today.Day));
		}

		/// <summary>The period of dw_4 (last month at first).</summary>
		public override bool ue_query()
		{
			if (!dw_4.AcceptText()) return false;
			return ue_query(dw_4.ExportJson(1, 1)[0], null, true);
		}

		/// <summary>合并生成: one bill per supplier; the other boxes choose the payment types.</summary>
		public override void chk1_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox lc_box = sender as CheckBox;
			if (lc_box.Text == "合并生成") ib_merge = lc_box.Checked;
			else is_payment = GetGroupBoxOptions(lc_box.Parent as GroupBox);
		}
	}
}
