/*
 * Sets up the report over the account table with the dw_acc_sell_query form, moves it to (5,7) and
 * makes it 32 pixels taller.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_movemx_zj : w_basic_zgreport
	{
		public w_repo_movemx_zj()
		{

		}

		public override void ue_initializtion()
		{
			DSTable = "account";
			is_query_window = "dw_acc_sell_query";
			base.ue_initializtion();
			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject = "dw_repo_movemx_zj";
			dw_report.Location = new Point(5, 7);
			dw_report.Height += 32;
		}


	}
}
