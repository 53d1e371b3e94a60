/*
 * A report window that, after base initialization, sets its source table, query window and data
 * window object, and adds nothing else.
 */
using System.Windows.Forms;
// 引用图表组件的命名空间
using System.Windows.Forms.DataVisualization.Charting;



namespace Jalmevik.Forest.Tiger
{
	class w_repo_xsmlabctb: w_basic_zgreport
	{
		public w_repo_xsmlabctb()
		{
			
		}

		public override void ue_initializtion()
		{
			base.ue_initializtion();
			DSTable="commodity";
			this.is_query_window = "dw_repo_xsmlabctb_query";
			this.dw_report.DataWindowObject = "dw_repo_xsmlabctb";
		}
		
		
	}
}
