/*
 * Builds a department category report that reuses the dw_acc_sell_query window. It always sends
 * the type "类别库存分析" to the server and defaults the "sortlen" query value to 2.
 */
using System.Windows.Forms;
using System.Drawing.Printing;
using Jalmevik.Forest;





namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    ///w_repo_departfx 的摘要说明
    /// </summary>
    internal class w_repo_departfx : w_basic_zgreport
    {
        public w_repo_departfx()
        {
            DataWindowClearDate = "NO";

        }

        public override void ue_initializtion()
        {

            // Set before base initialisation, and the DataWindow object is assigned after it.
            is_query_window = "dw_acc_sell_query";
            base.ue_initializtion();

            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_departfx";

        }

        public override g.xdic GetQueryData(g.xdic qs, string QueryWindow = "")
        {
            // The conditions of the query window, with the type fixed to category stock analysis.
            qs = base.GetQueryData(qs, QueryWindow);

            qs["type"] = "类别库存分析";

            return qs;
        }

        public override void InitQuery(g.xdic qs)
        {
            base.InitQuery(qs);
            if (qs == null) qs = new g.xdic();
            // When qs is given, the fixed type is written after the base has filled in its own
            // values.
            qs["type"] = "类别库存分析";
        }


        public override void ModifyDefaultQueryData(g.xdic qs)
        {
            base.ModifyDefaultQueryData(qs);

            // A new query starts with "sortlen" set to 2.
            qs["sortlen"] = 2;

        }
    }
}
