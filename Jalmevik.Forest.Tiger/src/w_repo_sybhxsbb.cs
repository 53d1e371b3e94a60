/*
 * A commodity report window that sets only its query window and DataWindow and leaves everything
 * else to the base report.
 */
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger {
	internal class w_repo_sybhxsbb : w_basic_zgreport {
    	public w_repo_sybhxsbb() {
		}
    	
		public override void ue_initializtion() {
			base.ue_initializtion();
    		DSTable = "commodity";
			is_query_window = "dw_repo_sybhxsbb_query";
			dw_report.DataWindowObject = "dw_repo_sybhxsbb";
		}
	}
}
