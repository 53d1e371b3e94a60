/*
 * A w_repo_fzdh report whose SQL calls up_repo_fzdh with fixed wide date bounds, wildcard filters
 * and cached-data options.
 */
using System.Windows.Forms;
using System.Drawing.Printing;
using Jalmevik.Forest;





namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    ///w_repo_dhjy 的摘要说明
    /// </summary>
    internal class w_repo_dhjy : w_repo_fzdh
    {
        public w_repo_dhjy()
        {
            DataWindowClearDate = "NO";

            this.is_sql_where = "execute up_repo_fzdh '2001-01-01','2099-12-31','%','%','%','%','%','自动加载','%','缓存数据','YES'";

        }

    }
}
