/*
 * Shows operators from PERSONNEL through dw_operator_list_new in the inherited permission window,
 * with the new and delete menu entries removed, and adds a 上传到云端 entry. That entry reads the local
 * operator_pur rows of the Pangolin app for the current branch, signs them with the AppSecrect
 * setting and posts them to the server's SaveOperatorPur action.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.IO.Ports;
using System.Net.Sockets;
using Jalmevik;
using Jalmevik.Forest.Tiger;
namespace Jalmevik.Forest.Tiger
{
    class w_smart_pur : Jalmevik.Forest.Tiger.w_basic_pur
    {
        public w_smart_pur()
        {
        }
        public override void ue_initializtion()
        {
            base.ue_initializtion();
            DSTable = "PERSONNEL";
            dw_1.DataWindowObject = "dw_operator_list_new";
        }
        public override bool ue_RemoveMenu()
        {
            RemoveMenu(",m_new,m_delete,");
            return true;
        }
        public override List<g.xdic> CreateMenuList(string as_menu)
        {
            List<g.xdic> returnobj = null;
            returnobj = base.CreateMenuList(as_menu);
            g.xdic rowobj;
            // The title is the menu text that RightMenuClicked matches to start the upload.
            rowobj = new g.xdic { { "name", "m_updatatoserver" }, { "title", "上传到云端" } };
            returnobj.Add(rowobj);
            return returnobj;
        }
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string as_menu = string.Empty;
            List<g.xdic> readobjs = null;
            string appsecret = string.Empty;
            g.xdic dicpara = new g.xdic();
            string ls_url = string.Empty;
            string ls_appname = "Pangolin";
            string ls_sql = string.Empty;
            // Only menu items supply a key; a click from any other sender leaves it empty, so it
            // goes to the base handler.
            if (sender is System.Windows.Forms.ToolStripMenuItem)
            {
                System.Windows.Forms.ToolStripMenuItem sm = sender as System.Windows.Forms.ToolStripMenuItem;
                as_menu = sm.Text;
            }
            switch (as_menu)
            {
                case "上传到云端":
                    ls_sql = string.Format("select * from operator_pur where appname='{0}' and organ='{1}'", ls_appname,branch_id);
                    readobjs = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
                    // With no rows to send, the action ends with no request and no message.
                    if (readobjs != null && readobjs.Count > 0)
                    {
                        appsecret = Program.GetSystemConfig("AppSecrect", "message", "");
                        dicpara["corpid"] = SYS.corpid;
                        dicpara["organ"] = SYS.organ_code;
                        dicpara["appname"] = ls_appname;
                        dicpara["organ"] = branch_id;
                        dicpara["operator_pur"] = readobjs;
                        // Runs once every field is set and before the dictionary is serialized for
                        // the POST.
                        ForestJson.GenerateSign(dicpara, appsecret);
                        ls_url = Jalmevik.ServerInfo.ApiHost + "/lion/?Action=SaveOperatorPur";
                        string result = n_httpobject.GetWebMethodResult(ls_url, "POST", null, g.xjson.to_string(dicpara));
                        g.xdic readobj = g.xjson.to_object(result) as g.xdic;
                        // A ReturnCode other than OK is raised as a ServerWarningException
                        // carrying the server's Message, so the success message only follows an OK
                        // reply.
                        if (readobj.GetString("ReturnCode") != "OK")
                            throw new Jalmevik.ServerWarningException(readobj.GetString("Message"));
                        System.MsgBox.Show("本地权限，已同步上传到云端！");
                    }
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }


    }
}
