/*
 * Supplies the connection that a stock report runs on. With no CenterID it uses the existing zg
 * connection. Otherwise it uses one HttpConnection to the address in the zbserver system config,
 * switched to database "db" plus the corpid read from that server, and caches it in __hc for later
 * calls.
 */
using System;
using System.Text;
namespace Jalmevik.Forest.Tiger
{
    public class w_repo_stockzb : w_repo_acc_stock
    {
        public HttpConnection __hc = null;
        public w_repo_stockzb()
        {
        }

        public override bool ConnectToServer(ref IForestConnection zg1, string ShopCode)
        {
            //直接连接ZB服务器
            string center = Program.GetSystemConfig("zbserver", "message", "");
            bool lb_return = true;
            string lv_message = string.Empty;
            string lv_corpid = string.Empty;
            if (this.CenterID == String.Empty)
            {
                zg1 = zg;
            }
            else
            {
                //创建与中心的WEB 连接通道
                if (__hc == null)
                {
                    HttpConnection lv_hc = new HttpConnection();
                    zg1 = lv_hc;
                    // If Connect fails, false is returned before __hc is set, so the next call
                    // tries to connect again.
                    if (!lv_hc.Connect(center)) return false;
                    lv_message = "select message from system_config where code='corpid'";
                    lv_corpid = lv_hc.GetString(lv_message);
                    if (lv_corpid != String.Empty) lv_hc.Database = "db" + lv_corpid;
                    __hc = lv_hc;
                }
                zg1 = __hc;
            }
            return lb_return;
        }
    }
}
