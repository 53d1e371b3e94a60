/*
 * Base window for supermarket-side bills. It marks itself as a shop window, hides some menu items
 * and keeps a copy of the data window's SQL after each layout pass. It also names its print data
 * window after WindowName and counts how often each bill is printed. RecordPrintLog looks up the
 * store's settings in ShopExInfo, keyed by a corp id taken from the query or else from the
 * signed-in one.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 单据基类(超市端)
    /// </summary>
    public class w_basic_shop_bill : w_basic_bill
    {
        public string is_sql = string.Empty;
        /// <summary>
        ///构造函数，设置屏蔽菜单栏按扭
        /// </summary>
        public w_basic_shop_bill()
        {
            is_ShopWindow = "yes";
            is_MenuItems += ",m_savexls,";

        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            //这里当前界面dw_1.is_sql在load的时候不能直接赋值
            is_sql = dw_1.is_sql;
        }

        public override void ue_initializtion()
        {
            base.ue_initializtion();
            // The print data window id is built from the window name: WindowName "_sale" gives
            // "d_sale_print".
            is_print_id = "d" + WindowName + "_print";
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

        /// <summary>
        /// 刷新
        /// </summary>
        /// <returns></returns>
        public override bool ue_refresh()
        {
            if (!base.ue_refresh()) return false;
            return true;
        }

        /// <summary>
        /// 将打印次数增加一次
        /// </summary>
        /// <param name="as_billid">单据号</param>
        /// <param name="ai_degree">打印次数</param>
        /// <returns></returns>
        public override bool RecordPrintLog(ref IForestConnection zg1, string as_billid, string as_style = "", int ai_degree = 1)
        {
            string lStr_Sql = string.Empty, lstr_corpid = string.Empty, lstr_error = string.Empty;

            // A corp id set in the query wins over SYS.corpid. If both are empty, an error is
            // shown and nothing is written.
            lstr_corpid = jquery.GetString("corpid");
            if (lstr_corpid == string.Empty) lstr_corpid = SYS.corpid;
            if (lstr_corpid == string.Empty)
            {
                System.MsgBox.ShowError("未正确设定超市服务器！");
                return false;
            }
            // The chosen corp id picks this store's settings; only the "jalmevik" MisType defers
            // to the base print log, every other type writes bill_print here.
            g.xdic dicist = ShopExInfo[lstr_corpid] as g.xdic;
            string type = dicist["MisType"] as string;
            switch (type)
            {
                default:
                    if (WindowName != null && WindowName != string.Empty)
                    {
                        // Single quotes are doubled so both values can sit inside SQL string
                        // literals. A null bill id becomes an empty string.
                        string lstr_window = WindowName.Replace("'", "''");
                        string lstr_billid = (as_billid ?? string.Empty).Replace("'", "''");
                        // The insert draws one row from sysobjects only when no bill_print row
                        // exists for this window and bill, creating it with degree 0. The update
                        // then adds 1, so the first print gives 1 and each later print adds 1.
                        // ai_degree is not used on this path.
                        lStr_Sql = string.Format("insert into bill_print(type,id,degree) select '{0}','{1}',0 from sysobjects \r\n\t\t\t\t\t\twhere sysobjects.name='sysobjects' and not exists(select 1 from bill_print where type='{0}' and id='{1}')\r\n\t\t\t\t\tupdate bill_print set bill_print.degree=bill_print.degree + 1 where type='{0}' and id='{1}'", lstr_window, lstr_billid);
                        return zg1.ExecuteSQLTransaction(lStr_Sql);
                    }
                    // With no WindowName, nothing is logged and the method still returns true.
                    break;
                case "jalmevik":
                    return base.RecordPrintLog(ref zg1, as_billid, as_style, ai_degree);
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
            // Purchase handling does nothing and always reports success.
            return true;
        }

        /// <summary>
        /// 双击打开指定明细单据
        /// </summary>
        public override void dw_1_DoubleClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 在生成数据窗口风格时，添加字段
        /// </summary>
        public override void CreateDataWindowStyleColumn()
        {
            string lstr_error = string.Empty;
            base.CreateDataWindowStyleColumn();
            // After the base builds the columns, the t_printinfo object is hidden in dw_1.
            lstr_error = "t_printinfo.visible=0";
            dw_1.Modify(lstr_error);
        }
    }
}
