/*
 * Configures the operator-rights window for the "Fox" app. The constructor registers two YES/NO
 * options and a remark field under this class's appconfig entry. SetFormLayout stores the app name
 * in the shared rights info before the base layout runs. After the base call succeeds, ue_option
 * and ue_save each start a background thread that sends the items operator_pur and window_config
 * to "UpdataToLionServer" on a clone of zg. ue_save is refused unless the FoxOperatorPur option
 * reads YES.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_fox_pur : w_operator_pur
    {
        public w_fox_pur()
        {
            List<xdic> s1 = new List<xdic>();
            // Each "value" holds two choices separated by "/", with a tab between the label and
            // the stored value. The default NO leaves rights control off.
            s1.Add(new xdic() { { "code", "FoxOperatorPur" }, { "title", "启用权限控制" }, { "type", "checkbox" }, { "text", "启用权限控制" }, { "value", "启用权限控制\tYES/启用权限控制\tNO" }, { "default", "NO" }, { "tips", "不启用权限控制,所有操作员将可以查看APP上的所有报表!" } });
            s1.Add(new xdic() { { "code", "DispalyPosSaleOnly" }, { "title", "只显示收银销售" }, { "type", "checkbox" }, { "text", "只显示收银销售" }, { "value", "只显示收银销售\tYES/只显示收银销售\tNO" }, { "default", "NO" }, { "tips", "手机APP只显示收银销售" } });
            s1.Add(new xdic() { { "code", "remark" }, { "title", "备注" }, { "type", "text" }, { "value", "" }, { "default", "" } });
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = s1;
        }

        public override void SetFormLayout()
        {
            string name = string.Empty;
            name = "Fox";
            // Set before base.SetFormLayout, so the name is already in purinfo when the base
            // layout runs.
            base.purinfo.Appname = name;
            base.SetFormLayout();
        }

        public override bool ue_option()
        {
            bool result = false;

            xdic items = new xdic { { "item", "operator_pur,window_config" } };

            result = base.ue_option();
            if (result == false) return false;

            Thread thread = new Thread(new ParameterizedThreadStart((obj1) =>
            {
                try
                {
                    // The upload runs only when CenterID is empty. Otherwise the thread ends at
                    // once.
                    if (CenterID != string.Empty) return;
                    using (HttpConnection localsConfig = this.zg.Clone() as HttpConnection)
                    {
                        localsConfig.Open();
                        localsConfig.ServiceInvoke("UpdataToLionServer", items);
                    }

                }
                catch
                {

                }
            }));
            // As a background thread, a pending upload does not keep the process alive, and the
            // method returns true without waiting for it.
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        public override bool ue_save()
        {
            bool result = false;

            xdic items = new xdic { { "item", "operator_pur,window_config" } };

            string ls_temp = string.Empty;
            // Anything other than "YES", including the "" fallback when the option is unset, stops
            // the save before the base save or any upload runs.
            ls_temp = GetWindowConfig("FoxOperatorPur", "message", "");

            if (ls_temp != "YES")
            {
                MsgBox.ShowError("当前未启用APP权限控制,请点工具->选项启用权限控制!");
                return false;
            }
            result = base.ue_save();
            if (result == false) return false;

            Thread thread = new Thread(new ParameterizedThreadStart((obj1) =>
            {
                try
                {
                    if (CenterID != string.Empty) return;
                    using (HttpConnection localsConfig = this.zg.Clone() as HttpConnection)
                    {
                        localsConfig.Open();
                        localsConfig.ServiceInvoke("UpdataToLionServer", items);
                    }                    
                }
                catch
                {

                }
            }));            
            thread.IsBackground = true;
            thread.Start();
            return true;
        }
    }
}
