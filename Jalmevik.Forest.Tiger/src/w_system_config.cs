/*
 * Shows and saves the system_config entries of the signed-in company. LoadDataWindowData builds
 * the grid rows from is_sql_where, a JSON array written with single quotes, and then lays the
 * stored values over them by code. ue_save is for super users only. It posts the rows that have a
 * code to the vendor host's UploadSystemConfig action and, once the host answers OK, writes them
 * to system_config in one transaction. ue_option saves window_config options in the maxmis module,
 * and the added right-menu command edits the ms_updown rows of two sync types for the current
 * store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using g;
using System.Text;
using System.IO;
using Jalmevik.Forest.Tiger.base_component;

namespace Jalmevik.Forest.Tiger
{
    class w_system_config : w_basic_zgreport
    {
        public w_system_config()
        {
            // The main frame's ShowMenu looks buttons up as ",name,", so the extra commas here do
            // no harm.
            this.is_MenuItems += ",m_save,";
        }

        public override string GetLibraryList()
        {
            string ls_libraryList = string.Empty;
            ls_libraryList = "app_keeper.dll";
            return ls_libraryList;
        }

        public override bool ue_showMenu()
        {
            // RemoveMenu rejoins is_MenuItems without empty entries, so the save button is
            // appended again after it.
            RemoveMenu("m_new,m_addtive,m_delete");
            is_MenuItems += ",m_save,";

            return base.ue_showMenu();
        }

        public override List<xdic> CreateMenuList(string as_menu)
        {
            List<xdic> listMenu = null;
            xdic menu = null;

            listMenu = base.CreateMenuList(as_menu);

            // The main frame turns this into a toolbar command whose text is this title, and
            // RightMenuClicked switches on that text, so the two strings must stay equal.
            menu = new xdic("name", "m_updown_status", "title", "系统运行状态查看");
            listMenu.Add(menu);

            return listMenu;
        }

        public override void LoadDataWindowData(object obj1)
        {
            string[] ls_str = this.is_sql_where.Split(',');
            object[] lst = null;
            string sql = string.Empty;
            string ls_codes = string.Empty;
            List<xdic> list;
            // An empty or very short condition such as "[]" returns before the grid is reset, so
            // the rows already shown stay.
            if (this.is_sql_where.Length < 5) return;
            // Single quotes are turned into double quotes so xjson can parse it; for example
            // [{'code':'A'}] becomes [{"code":"A"}], and each element is then cast to xdic.
            lst = xjson.to_object(this.is_sql_where.Replace("'", "\"")) as object[];

            foreach (xdic row in lst)
            {
                row["corpid"] = SYS.corpid;
                // organ is "ALL" when CenterID is empty and the store code otherwise, the same
                // rule ue_save uses.
                row["organ"] = CenterID == string.Empty ? "ALL" : SYS.organ_code;
            }
            this.dw_report.Reset();
            this.dw_report.ImportJson(lst);
            // Codes A and B give 'A','B', so the query reads only the stored rows of the codes
            // just imported.
            ls_codes = "'" + string.Join("','", lst.Select(d => (d as xdic).GetString("code"))) + "'";
            sql = string.Format("select * from system_config where code in ({0})", ls_codes);
            list = zg.GetSQLJSon(sql) as List<xdic>;
            // Matching on code lays the stored values over the imported defaults; codes not yet
            // stored keep their defaults.
            this.dw_report.UpdateFromJson(list, "code");
            // Clears the change flags so values that were only loaded do not count as edits.
            this.dw_report.ResetUpdateStatus();
        }
        public override void ue_initializtion()
        {
            // The table name is set before the base initialisation so that it is already in place
            // when that runs.
            this.DSTable = "system_config";
            base.ue_initializtion();
            this.dw_report.LibraryList = this.is_LibraryList;
            this.dw_report.DataWindowObject = "dw_system_config";
            // Matches rows without a code; ue_save exports the opposite condition.
            this.dw_report.is_FindStr = "(isnull(code) or code='')";
            this.dw_report.is_FirstColumn = "code";
        }

        public override bool ue_refresh()
        {
            bool lb_result = false;

            lb_result = base.ue_refresh();
            try
            {
                // Each refresh makes the grid editable again, and an error from Modify is ignored
                // so the base result is still returned.
                this.dw_report.Modify("DataWindow.Readonly='no'");
            }
            catch
            {

            }
            return lb_result;
        }

        public override bool ue_save()
        {
            List<xdic> list = new List<xdic>();
            string sql = string.Empty;
            string ls_url = string.Empty;
            string ls_result = string.Empty;
            string ls_jsonstring = string.Empty;
            xdic dic = new xdic();
            string ls_code = string.Empty;
            string ls_err = string.Empty;

            // Only the super-user type may save; everyone else gets an error and nothing is sent.
            if (this.UserType != "超级用户")
            {
                MsgBox.ShowError("仅超级用户允许进行本项操作!");
                return false;
            }
            // Exports only the rows whose code is neither null nor empty.
            list = dw_report.ExportJson(1, this.dw_report.RowCount, "code<>'' and (not isnull(code))");
            foreach (xdic row in list)
            {
                row["organ"] = CenterID == string.Empty ? "ALL" : SYS.organ_code;
            }
            dic["corpid"] = SYS.corpid;
            dic["organ"] = SYS.organ_code;
            dic["appname"] = NoName.ModuleFileName;
            dic["type"] = "system_config";
            dic["op_code"] = this.op_code;
            dic["op_name"] = this.op_name;
            // The list is filtered again by GetString, so a code that reads as empty is not
            // uploaded.
            dic["data"] = list.FindAll(row => row.GetString("code") != string.Empty);
            // The signature is made after every field is set and before the request is serialised.
            ForestJson.GenerateSign(dic, string.Empty);
            ls_url = Jalmevik.ServerInfo.VendorHost + "/lion/?Action=UploadSystemConfig";
            ls_jsonstring = xjson.to_string(dic);
            try
            {
                ls_result = n_httpobject.GetWebMethodResult(ls_url, "POST", null, ls_jsonstring);
            }
            catch (System.Net.WebException ex)
            {
                // An upload that does not reach the vendor host fails as a refused one does.
                MsgBox.ShowError("保存失败:" + ex.Message);
                return false;
            }
            // A reply that does not parse, or whose ReturnCode is not OK, stops the save before
            // anything is written locally; the null-conditional keeps the message from failing on
            // a null reply.
            dic = xjson.to_object(ls_result) as xdic;
            if (dic == null || dic.GetString("ReturnCode") != "OK")
            {
                MsgBox.ShowError("保存失败:" + dic?.GetString("ErrorMessage"));
                return false;
            }

            // Only the listed columns are written, so organ is sent to the host but not stored
            // here.
            sql = ForestJson.to_sql(list, "system_config", "insertfs=replace",
                                    "corpid,code,status,message,automatism_len,title,type",
                                    string.Empty);
            if (!zg.ExecuteSQLTransaction(sql))
            {
                MsgBox.ShowError(zg.ErrorMessage);
                return false;
            }

            // The change flags are cleared before the refresh so the saved rows do not show as
            // pending.
            this.dw_report.ResetUpdateStatus();
            this.ue_refresh();
            return true;
        }

        public override bool ue_option()
        {
            string sql = string.Empty;
            List<xdic> lstItem = null;
            string ls_item = string.Empty;
            string ls_displayoperator = string.Empty;
            string ls_bl = string.Empty;
            string ls_window = string.Empty;
            int rowstart = 0;
            // The options exist only in the maxmis module; any other module returns false at once.
            if (NoName.ModuleFileName.ToLower() != "maxmis")
                return false;
            ls_window = "w_system_config";

            List<xdic> list = new List<xdic>();
            #region 目前只有总部统一自定义
            // With a CenterID set, the method returns here before any options are built.
            if (this.CenterID != string.Empty)
                return false;
            // Four options are defined; the checkbox lists its choices in value, separated by "/",
            // with NO as the default.
            list.AddRange(new xdic[]{
                new xdic("code","ZBConfig","title","总部设置选项","type","checkbox","text","总部统一设置选项","value","总部设置选项\tYES/总部设置选项\tNO","default","NO","tips",string.Empty),                
                new xdic("code","DisplayModify","title","更改显示操作员","type","text","value","","tips","多个操作员,以逗号分隔"),
                new xdic("code","DisplayBL","title","显示比例","type","text","value","","tips",string.Empty),                
                new xdic("code","remark","title","备注","type","text","value","","default",string.Empty)});
            if (list == null || !(list.Count > 0))
            {
                MsgBox.ShowError("当前窗口无自定义选项!"); return false;
            }
            #endregion
            switch (NoName.ModuleFileName.ToLower())
            {
                case "shopex":
                    return false;
            }
            // Reads the stored SYSTEM-operator settings of this window whose state is 正常.
            sql = string.Format("select * from window_config where `window`='{0}' and state='正常' "
                + "and operator='SYSTEM'", ls_window);
            List<xdic> lstCfgs = zg.GetSQLJSon(sql) as List<xdic>;
            // ls_item is still empty here and none of the four options sets IsPrivateConfig, so
            // all four are kept.
            lstItem = list.FindAll(row => row.GetString("IsPrivateConfig") != "YES"
                || ("," + ls_item.ToLower() + ",").IndexOf("," + row.GetString("code").ToLower() + ",") >= 0);
            list = this.SetWindowConfig(lstItem, lstCfgs);
            // A null merge result or a failed check ends the method before anything is written.
            if (list == null || !this.VerifyConfigInfo(list))
                return false;

            // Non-super users may go on only in zgprint; in maxmis they get the error.
            if (this.UserType != "超级用户")//2016-11-16
            {
                switch (NoName.ModuleFileName.ToLower())
                {
                    case "zgprint"://卓印设计为允许操作员进行自定义设置2016-11-18
                        break;
                    default:
                        MsgBox.ShowError("仅超级用户允行进行设置,请用超级用户操作!"); return false;
                }
                if (this.CenterID != string.Empty)
                {
                    sql = "select message from system_config where code='ZBConfig'";
                    ls_item = zg.GetString(sql);
                    if (ls_item == "总部" || ls_item == "YES")
                    {
                        MsgBox.ShowError("系统选项设置为总部统一控制,分店不允许进行设置!");return false;
                    }
                }
            }

            foreach (xdic row in list)
            {
                // Each row is tagged with the window name so the replace keys on it.
                row["window"] = ls_window;
            }

            sql = ForestJson.to_sql(list, "window_config", "replace"
                , "corpid,operator,window,code,status,message,title,type,state", string.Empty);
            if (!zg.ExecuteSQLTransaction(sql))
            {
                MsgBox.ShowError(zg.ErrorMessage);
                return false;
            }
            MsgBox.Show("系统配置保存成功!");
            // DisplayModify and DisplayBL stay out of the grid; the other options are imported or
            // updated by code.
            List<xdic> d = list.FindAll(row => row.GetString("code").ToLower() != "displaymodify" && row.GetString("code").ToLower() != "displaybl");
            this.dw_report.ImportOrUpdateFromJson(d, "code");
            ls_displayoperator = list.FirstOrDefault(row => row.GetString("code").ToLower() == "displaymodify")?.GetString("message");
            ls_bl = list.FirstOrDefault(row => row.GetString("code").ToLower() == "displaybl")?.GetString("message");
            if (string.IsNullOrEmpty(ls_bl))
            {}
            else
            {
                // The two display values go to the DataSplit row only when one exists (FindRow
                // returns above 0) and the ratio is numeric; DisplayBL "0.5" sets status to 0.5,
                // with the operator list in message.
                rowstart = this.dw_report.FindRow("code='DataSplit'", 1, this.dw_report.RowCount);
                if (rowstart > 0 && base_function.IsNumber(ls_bl))
                {
                    this.dw_report.SetItemString(rowstart, "message", ls_displayoperator);
                    this.dw_report.SetItemDecimal(rowstart, "status", decimal.Parse(ls_bl));
                }
            }
            this.ue_refresh();
            return true;
        }
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_title = string.Empty;
            string sql = string.Empty;
            List<xdic> lst = new List<xdic>();
            string ls_data = string.Empty;
            string ls_file = string.Empty;
            // Any other sender leaves the title empty, and the call falls through to the base
            // handler.
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem menu = sender as ToolStripMenuItem;
                ls_title = menu.Text;
            }
            switch (ls_title)
            {
                case "系统运行状态查看":
                    lst = new List<xdic>
                    {
                        new xdic("code","eShopSendTime","name","网上商城同步"),
                        new xdic("code","SendPriceTag","name","电子价签传送")
                    };
                    // The code and name list of the two types is written as tab-separated text to
                    // d_dddw_updown_type.txt in the company's temp folder.
                    ls_data = ForestJson.to_result(lst, "ALL", "\t");
                    ls_file = NoName.ApplicationPath + @"\temp\" + SYS.corpid + "_d_dddw_data\\d_dddw_updown_type.txt";
                    System.IO.File.WriteAllText(ls_file, ls_data, System.Text.Encoding.Default);
                    sql = string.Format("select * from ms_updown where type in ('eShopSendTime','SendPriceTag') and depart='{0}'",
                                               (SYS.organ_code ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''"));
                    lst = zg.GetSQLJSon(sql) as List<xdic>;
                    var w = new w_basic_setting();
                    w.is_LibraryList = this.is_LibraryList;
                    w.DataWindowObject = "dw_ms_updown";
                    // The rows go to the dialog through Tag, and the edited rows come back through
                    // Tag after OK; a null Tag ends without saving.
                    w.Tag = lst;
                    w.is_corpid = SYS.corpid;
                    if (w.ShowDialog() != DialogResult.OK)
                        return;
                    lst = w.Tag as List<xdic>;
                    if (lst == null)
                        return;
                    // Replaces the ms_updown rows with the dialog's rows, written with the listed
                    // columns, in one transaction.
                    sql = ForestJson.to_sql(lst, "ms_updown", "replace",
                                "type,depart,tbname,moditime",string.Empty);
                    if (!zg.ExecuteSQLTransaction(sql))
                    {
                        MsgBox.ShowError(zg.ErrorMessage);
                        return;
                    }
                    MsgBox.Show("系统运行状态修改成功!");
                    break;
                default:
                    base.RightMenuClicked(sender, e);
                    break;
            }
        }
    }
}
