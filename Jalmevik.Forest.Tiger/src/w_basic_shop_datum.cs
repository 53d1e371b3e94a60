using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 资料库基类,资料库的一般类型都可以从此类继承
    /// </summary>
    public class w_basic_shop_datum : w_basic_datum
    {
        /// <summary>
        /// 构造函数，设置屏蔽菜单栏按扭
        /// </summary>
        public w_basic_shop_datum()
            : base()
        {
            // Marks this as a store-side window so the base class runs in store mode.
            is_ShopWindow = "yes";
        }

        /// <summary>
        /// 在指定服务端删除不需要的菜单栏
        /// </summary>
        /// <returns></returns>
        public override bool ue_RemoveMenu()
        {
            // New, append and save are removed from the menu, so store-side master data is view
            // only here.
            RemoveMenu(",m_new,m_addtive,m_save,");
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
