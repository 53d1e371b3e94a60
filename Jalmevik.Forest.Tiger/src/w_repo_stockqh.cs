/*
 * Report window with an organ list (dw_sys_organ) in the left tree and dw_repo_jxctz as the
 * report. The tree is filled by running the tree's own is_sql and importing the text result.
 */
using System.Windows.Forms;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
    class w_repo_stockqh : w_basic_list
    {
        public w_repo_stockqh()
        { 
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // Overrides the splitter position set by the base layout, making the tree panel 120
            // pixels wide.
            this.splitContainer1.SplitterDistance = 120;
        }
  
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            is_query_window = "dw_basic_acc_query";
            this.dw_report.LibraryList = is_LibraryList;
            this.dw_report.DataWindowObject = "dw_repo_jxctz";
            this.dw_tree.DataWindowObject = "dw_sys_organ";
            DataWindowClearDate = "NO";
        }

        public override void LoadDataWindowData(object obj1)
        {
            string result = string.Empty;
            result = zg.GetSQLResult(dw_tree.is_sql);    

            dw_tree.SetRedrawOff();
            // The result string is imported as tab-separated text; the tree is not reset first.
            dw_tree.ImportString(result, FileSaveAsType.Text);
            dw_tree.SetRedrawOn();
        }

        /// <summary>
        /// The empty body replaces the base handler, so moving focus in the organ list runs no base
        /// code.
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
        }
        
        /// <summary>
        /// Returns an empty string whatever SQL or operator is passed in.
        /// </summary>
        public override string AddOperatorTreePurCondition(string as_sql, string as_operator)
        {
            return string.Empty;
        }
    }
}
