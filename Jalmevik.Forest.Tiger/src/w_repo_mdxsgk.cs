/*
 * Opens the account report laid out by dw_repo_mdxsgk_zj, with the dw_acc_sell_query query window,
 * placed at 5,7 and 32 pixels taller than the base makes it.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq.Expressions;

namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_mdxsgk : Jalmevik.Forest.Tiger.w_basic_zgreport
	{
		public w_repo_mdxsgk() : base()
		{
		}
		
		public override void ue_initializtion()
		{
            this.DSTable = "account";
            this.is_query_window = "dw_acc_sell_query";
			base.ue_initializtion();
			this.dw_report.LibraryList = is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_mdxsgk_zj";
            this.dw_report.Location = new Point(5, 7);
            this.dw_report.Height = this.dw_report.Height + 32;
		}
	}
}
