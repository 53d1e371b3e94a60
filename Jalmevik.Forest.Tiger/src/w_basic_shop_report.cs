using Jalmevik.Forest.Tiger;
using System.Text;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 报表基类(超市端),报表的一般类型都可以从此类继承
    /// </summary>
    public class w_basic_shop_report : w_basic_report
    {
        public string is_sql = string.Empty;
        /// <summary>
        /// 构造函数，设置屏蔽菜单栏按扭
        /// </summary>
        public w_basic_shop_report()
            : base()
        {
            is_ShopWindow = "yes";
            // Reports are display only on the store side.
            ShowOnly = true;
        }

        /// <summary>
        /// 在指定服务端删除不需要的菜单栏
        /// </summary>
        /// <returns></returns>
        public override bool ue_RemoveMenu()
        {
            RemoveMenu(",m_new,m_addtive,m_save,");
            return true;
        }

        /// <summary>The supermarket queried defaults to the one signed in to.</summary>
        public override void InitQuery(g.xdic qs)
        {
            if (qs["corpid"] == null) qs["corpid"] = SYS.corpid;
        }

        /// <summary>
        /// 查询之前检查需要输入的条件是否输入
        /// </summary>
        /// <param name="as_errmsg"></param>
        /// <returns></returns>
        public override bool CheckQuery(ref string as_errmsg)
        {
            string lstr_corpid = string.Empty;

            // Queries run against one store, so the store chosen in the query conditions is
            // required before any query is sent.
            lstr_corpid = jquery.GetString("corpid");
            if (lstr_corpid == string.Empty)
            {
                // This shows its own message box and returns false without filling as_errmsg.
                System.Windows.Forms.MessageBox.Show("未正确设置查询超市，请重新设置！");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 处理采购服务
        /// </summary>
        /// <param name="as_operator"></param>
        /// <param name="PurCode"></param>
        /// <param name="as_Errmsg"></param>
        /// <returns></returns>
        public override bool uf_pur(string as_operator, string PurCode, ref string as_Errmsg)
        {
            return true;
        }

    }
}
