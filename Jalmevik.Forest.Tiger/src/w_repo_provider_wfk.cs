/*
 * Runs a provider payables report over account_prov and adds a ledger entry to its right-click
 * menu. The current operator and the is_style mode are written into the default query data. The
 * mode is written again into the submitted query data after the base check passes.
 */
namespace Jalmevik.Forest.Tiger {
	using System.Windows.Forms;


	internal class w_repo_provider_wfk : w_basic_zgreport {

		/// <summary>
		/// This value is sent as the cxfs query field.
		/// </summary>
		public string is_style = "汇总";

		public w_repo_provider_wfk(): base() {
			DataWindowClearDate = "NO";
		}

		public override void ue_initializtion() {
			DSTable = "account_prov";
			is_query_window = "dw_prov_balance_query";

			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject = "dw_repo_provider_wfk";

			base.ue_initializtion();
		}

		protected override void SetOperatorMenu() {
			base.SetOperatorMenu();
			dw_report.RightExtMenu += ",-,应付款台帐,";
		}

		public override void ModifyDefaultQueryData(g.xdic qs) {
			base.ModifyDefaultQueryData(qs);
			qs["operator"] = op_code;
			qs["cxfs"] = is_style;
		}

		public override bool ModifyQueryData(g.xdic obj = null) {
			bool lb_return = false;
			lb_return = base.ModifyQueryData(obj);
			// If the base check fails, the query is stopped before the mode is set.
			if(!lb_return) return false;

			if(obj == null) obj = new g.xdic();

			obj["cxfs"] = is_style;

			return true;
		}
	}
}
