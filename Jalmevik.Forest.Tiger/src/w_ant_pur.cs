/*
 * Extends w_operator_pur into the Ant rights window, which sets up rights switches, an upload to
 * the cloud, and copying of one operator's rights to another. Saving is refused unless the
 * AntOperatorPur switch reads YES. After a successful save or options change, a background thread
 * invokes UpdataToLionServer for operator_pur and window_config, but only while CenterID is empty.
 * The upload menu collects this branch's Ant rights, the window settings and personnel edited
 * today into one map, signs it with the AppSecrect setting and posts it to the SaveOperatorPur
 * action under ServerInfo.ApiHost.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Threading;
using Jalmevik;
using g;

namespace Jalmevik.Forest.Tiger
{
    class w_ant_pur:w_operator_pur
    {
        /// <summary>
        /// Replaces this class's ApplicationConfig entry with three checkbox switches that default
        /// to NO, plus a free-text remark. Each checkbox value string holds two options split by
        /// '/', and each option is a label and a value split by a tab. AntOperatorPur is the switch
        /// ue_save checks, and AntOperatorPurCenter is read back from Window_config by the upload
        /// handler.
        /// </summary>
        public w_ant_pur()
        {
            (appconfig[ClassName] as xdic)["ApplicationConfig"] = new List<xdic>()
            {
                new xdic(new Object[]{
                    "code","AntOperatorPur",
                    "title","启用权限控制",
                    "type","checkbox",
                    "text","启用权限控制","value","启用权限控制\tYES/启用权限控制\tNO","default","NO",
                    "tips","不启用权限控制,所有操作员将可以查看APP上的所有报表!"
                }),new xdic(new Object[]{
                    "code","AntOperatorPurCenter",
                    "title","总部控制APP权限",
                    "type","checkbox",
                    "text","总部控制APP权限","value","总部控制APP权限\tYES/总部控制APP权限\tNO","default","NO",
                    "tips","总部统一控制APP权限,所有门店APP操作员权限都按照总部权限!"
                }),new xdic(new Object[]{
                    "code","DispalyPosSaleOnly",
                    "title","只显示收银销售",
                    "type","checkbox",
                    "text","只显示收银销售","value","只显示收银销售\tYES/只显示收银销售\tNO","default","NO",
                    "tips","手机APP只显示收银销售"
                }),new xdic(new Object[]{
                    "code","remark",
                    "title","备注",
                    "type","text",
                    "value","","default",""
                })
            };
        }
        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL literal by doubling backslashes and
        /// single quotes, so O'Neil becomes O''Neil and a\b becomes a\\b. Null gives an empty
        /// string, so a null branch or operator code turns into an empty literal.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        public override void SetFormLayout()
        {
            // Appname is set to Ant before base.SetFormLayout runs, so the value is already in
            // place when the base layout code runs.
            string ls_menu= string.Empty;
            ls_menu= "Ant";
            purinfo.Appname = ls_menu;
            base.SetFormLayout();
        }
        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> listmenu = null;
            listmenu = base.CreateMenuList(as_menu);
            // The title must match the case text in RightMenuClicked, because the handler switches
            // on the clicked item's Text.
            xdic item = new xdic(new Object[] { "name", "m_updatatoserver", "title", "上传到云端" });
            listmenu.Add(item);
            return listmenu;
        }
        public override bool ue_option()
        {
            bool lb_return = false;
            // The map names the tables to push. The thread's lambda captures it, so it must be
            // built before the thread starts.
            xdic map = new xdic(new Object[] { "item", "operator_pur,window_config" });
            lb_return = base.ue_option();
            if (!lb_return) return false;
            // The push runs off the UI thread, and the empty catch discards any failure, so the
            // user never sees an upload error here.
            Thread frmthread = new Thread(new ParameterizedThreadStart((obj1) =>
            {
                try
                {
                    // The push happens only when CenterID is empty. Any other value skips it
                    // silently.
                    if (CenterID != string.Empty) return;
                    // The using block disposes the cloned connection once ServiceInvoke returns or
                    // throws.
                    using (HttpConnection httpcon = zg.Clone() as HttpConnection)
                    {
                        httpcon.Open();
                        httpcon.ServiceInvoke("UpdataToLionServer", map);
                    }
                }
                catch { }
            }));
            // A background thread does not keep the process alive, so closing the application may
            // cut off a push that is still running.
            frmthread.IsBackground = true;
            frmthread.Start();
            // Returns true once the base options call succeeds, whether or not the background push
            // later works.
            return true;
        }

        public override bool ue_save()
        {
            bool lb_return=false;
            xdic map = new xdic(new Object[] { "item", "operator_pur,window_config" });
            string ls_appcontrol = string.Empty;
            // Saving is gated on the AntOperatorPur setting. Any value other than exactly YES,
            // including an empty default, stops the save before base.ue_save runs.
            ls_appcontrol = GetWindowConfig("AntOperatorPur", "message", "");
            if (ls_appcontrol != "YES")
            {
                MsgBox.ShowError("当前未启用APP权限控制,请点工具->选项启用权限控制!");
                return false;
            }
            lb_return = base.ue_save();
            if (!lb_return) return false;

            // Same fire-and-forget push as in ue_option, started only after the base save has
            // succeeded.
            Thread frmthread = new Thread(new ParameterizedThreadStart((obj1) =>
            {
                try
                {
                    if (CenterID != string.Empty) return;
                    using (HttpConnection httpcon = zg.Clone() as HttpConnection)
                    {
                        httpcon.Open();
                        httpcon.ServiceInvoke("UpdataToLionServer", map);
                    }
                }
                catch { }
            }));
            frmthread.IsBackground = true;
            frmthread.Start();
            return true;
        }

        public override void RightMenuClicked(Object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            List<xdic> ll_operpur = null;
            string ls_secrect = string.Empty;
            xdic map = new xdic();
            string ls_url = string.Empty;
            string ls_appname = "ant";
            string ls_sql = string.Empty;
            string ls_control = string.Empty;
            List<xdic> ll_operorgan = null;

            List<xdic> ll_windowconfig = null;
            List<xdic> ll_person = null;

            // Any other sender leaves ls_text empty, which falls to the default case and hands the
            // click to the base class.
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem tsmireceipt = sender as ToolStripMenuItem;
                ls_text = tsmireceipt.Text;
            }

            switch (ls_text)
            {
                case "上传到云端":
					// The operator_organ rows are loaded only when AntOperatorPurCenter is YES or
					// the corpid equals one specific value. Otherwise ll_operorgan stays null and
					// the payload's operator_organ field is null.
					ls_sql = "select message from Window_config where code='AntOperatorPurCenter'";
					ls_control = zg.GetString(ls_sql);
					if (SYS.corpid == "502041" || ls_control == "YES")
					{
						ls_sql = string.Format(@"SELECT
							OPERATOR_PUR.APPNAME,
							OPERATOR_PUR.TYPE,
							OPERATOR_PUR.CORPID,
							OPERATOR_PUR.ORGAN,
							OPERATOR_PUR.OPERATOR,
							OPERATOR_PUR.SUBAPP_ID,
							OPERATOR_PUR.SUB_NAME,
							OPERATOR_PUR.FUNCT,
							OPERATOR_PUR.STATE
						FROM OPERATOR_PUR 
						WHERE OPERATOR_PUR.APPNAME='{0}' AND OPERATOR_PUR.ORGAN='{1}'
						UNION ALL
						SELECT
							OPERATOR_PUR.APPNAME,
							OPERATOR_PUR.TYPE,
							OPERATOR_PUR.CORPID,
							OPERATOR_ORGAN.ORGAN AS ORGAN,
							OPERATOR_PUR.OPERATOR,
							OPERATOR_PUR.SUBAPP_ID,
							OPERATOR_PUR.SUB_NAME,
							OPERATOR_PUR.FUNCT,
							(CASE WHEN IFNULL(OPERATOR_ORGAN.STATE,'')='禁用' then '禁用' else OPERATOR_PUR.STATE end) AS STATE
						FROM OPERATOR_PUR INNER JOIN OPERATOR_ORGAN ON OPERATOR_ORGAN.CODE=OPERATOR_PUR.OPERATOR
						WHERE OPERATOR_PUR.APPNAME='{0}' AND OPERATOR_PUR.ORGAN='{1}'
						", ls_appname, SqlText(branch_id));
						ls_sql = "select * from operator_organ";
						ll_operorgan = zg.GetSQLJSon(ls_sql) as List<xdic>;
					}

                    // Sends both the Ant rights for this branch and the 'jalleria' category rows
                    // for the same branch.
                    ls_sql = string.Format("select * from operator_pur where (appname='{0}' and organ='{1}') or (appname='jalleria' and organ='{1}' and type='类别') ", ls_appname, SqlText(branch_id));
                    ll_operpur = zg.GetSQLJSon(ls_sql) as List<xdic>;

					// Every window_config row gets an extra organ column taken from the
					// system_config MS message, so the receiver can tell which store the settings
					// belong to.
					ls_sql = "select window_config.*,(select message from system_config where code='MS') as organ from window_config";
					ll_windowconfig = zg.GetSQLJSon(ls_sql) as List<xdic>;

					// Takes only personnel modified since midnight today, because
					// date_format(now(),'%Y-%m-%d') yields today's date with no time. Run at
					// 15:00, it picks rows changed since 00:00 that day.
					ls_sql = string.Format("select personnel.*,(select message from system_config where code='MS') as organ from personnel where moditime>=date_format(now(),'%Y-%m-%d'); ", branch_id);
					ll_person = zg.GetSQLJSon(ls_sql) as List<xdic>;

                    // Nothing is posted when this branch has no matching operator_pur rows, and no
                    // message is shown in that case.
                    if (ll_operpur != null && ll_operpur.Count>0) {
                        ls_secrect= Program.GetSystemConfig("AppSecrect", "message", "");
                        map["corpid"] = SYS.corpid;
                        map["organ"] = SYS.organ_code;
                        map["appname"] = ls_appname;
						map["organ"] = branch_id;
                        map["operator_pur"] = ll_operpur;
                        map["operator_organ"] = ll_operorgan;
						map["window_config"] = ll_windowconfig;
						map["personnel"] = ll_person;
                        // GenerateSign is called only after every field is set, so the map it
                        // signs is the same one that is posted.
                        ForestJson.GenerateSign(map, ls_secrect);
                        ls_url = ServerInfo.ApiHost + "/lion/?Action=SaveOperatorPur";
                        try
                        {
                            // The finally block clears the info box on both paths. A ReturnCode
                            // other than OK throws ServerWarningException carrying the server's
                            // Message, and that exception leaves this handler uncaught.
                            u_infobox.setinfo("正在上传到云端,请稍候");
                            string ls_result = n_httpobject.GetWebMethodResult(ls_url, "POST", null, xjson.to_string(map));
                            xdic row = xjson.to_object(ls_result) as xdic;
                            if (row.GetString("ReturnCode") != "OK") throw new ServerWarningException(row.GetString("Message"));
                            MsgBox.Show("本地权限，已同步上传到云端！");
                        }
                        finally { u_infobox.setinfo(""); }
                        
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }

        public override void ue_inherit_pur(string ls_source, string ls_target)
        {
            string ls_sql = string.Empty;

			// Makes the target operator's Ant rights of the four types (department, function,
			// category, tax) in the current organ an exact copy of the source's. The target's rows
			// are deleted first, then the source's rows are inserted again under the target's
			// code.
			ls_sql=string.Format(@"delete from operator_pur where operator='{2}' and appname='{0}' and type in('部门','功能','类别','纳税') and organ='{3}';
				insert into operator_pur(appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state)
					select
						appname as appname,
						type,
						corpid,
						organ,
						'{2}',
						subapp_id,
						sub_name,
						funct,
						state
					from operator_pur
					where appname='{0}' and operator='{1}' and type in('部门','功能','类别','纳税') and organ='{3}';
				", "Ant", SqlText(ls_source), SqlText(ls_target), SqlText(SYS.organ_code));
            // If execution fails, zg.ErrorMessage is shown and the cached rights in purinfo are
            // left unchanged.
            if (!zg.ExecuteSQLTransaction(ls_sql))
            {
                MsgBox.ShowError("数据保存失败:" + zg.ErrorMessage);
            }
            else
            {
                // Drops the target's cached row from purinfo.list and reloads its rights, so the
                // window shows the copied rights. List.Remove on a null result from Find returns
                // false and does not throw.
                xdic row = purinfo.list.Find(item => item.GetString("operator") == ls_target);
                purinfo.list.Remove(row);
                purinfo.LoadOperatorPur(ls_target, SYS.organ_code, "") ;
            }
        } 

    }

}
