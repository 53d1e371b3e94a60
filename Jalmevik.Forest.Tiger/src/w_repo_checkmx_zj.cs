/*
 * A report window that keeps all the behaviour of w_repo_spyk. After the base initialization it
 * points dw_report at the library list and at the dw_repo_checkmx_zj report object.
 */
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Web.UI;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Serialization;

namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_checkmx_zj : w_repo_spyk
	{
		
		
		public w_repo_checkmx_zj()
		{
		}
		
		
		public override void ue_initializtion ()
		{
			base.ue_initializtion();
			this.dw_report.LibraryList = is_LibraryList;
			this.dw_report.DataWindowObject = "dw_repo_checkmx_zj";
		}
	}
}
