/*
 * Sets up a sales-detail report on the account data set. After the base initialisation it selects
 * the report object, moves the grid to the top-left corner and makes it 32 pixels taller.
 */
using System.Windows.Forms;
using Jalmevik;

using System.Web;

using System.Drawing;
using System.Runtime.InteropServices.ComTypes;

using System.Resources;






namespace Jalmevik.Forest.Tiger
{
    class w_repo_salemx_zj : w_basic_zgreport
    {

        public w_repo_salemx_zj()
            : base()
        {

        }
        #region  重载函数


        public override void  ue_initializtion()
        {
 	        // DSTable and the query window are set before the base initialisation; the report
 	        // object is assigned after it.
 	        DSTable = "account";
            is_query_window = "dw_acc_sell_query";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_repo_salemx_zj";
            dw_report.Location = new Point(5, 7);
            dw_report.Height = dw_report.Height + 32;
        }



        #endregion




    }




}
