/*
 * Fills the FastReport template w_repo_blance_ly.frx from stored procedure up_repo_blance_ly,
 * using dw_bill_balance_prov_query as its query form.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ServiceProcess;

namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_blance_ly : w_basic_fastreport
	{

		public override void ue_initializtion()
		{
			is_sql = "up_repo_blance_ly";
			is_query_window = "dw_bill_balance_prov_query";
			QueryType = "proc";
			tFile = "w_repo_blance_ly.frx";
		}
	}
}
