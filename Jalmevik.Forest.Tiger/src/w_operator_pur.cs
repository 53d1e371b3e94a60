/*
 * Manages operator permission rows for the current module and organ behind a list of operators
 * loaded from the PERSONNEL table. One operator's permissions can be copied onto another, and the
 * cached permissions for the target are then reloaded. Saving is refused when a center is set and
 * system config turns on head-office control. Two right-click actions move operators and their
 * permission rows between organs through a JSON file, with a chooser form picking which operators
 * take part in each direction. w_operator_vpur sets the application name before the inherited
 * layout runs and names its own library list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	class w_operator_pur : w_basic_pur
	{
	
		public w_operator_pur()
		{

		}
		
		/// <summary>
		/// 初始化
		/// </summary>
		public override void ue_initializtion()
		{
            // The base initialisation runs first so the table name, data window and extra menu set
            // here are not overwritten by it; the last two menu entries match the case labels in
            // RightMenuClicked.
            base.ue_initializtion();
            DSTable = "PERSONNEL";
            dw_1.DataWindowObject = "dw_operator_list_new";
            dw_1.RightMoreMenu = "SQL高级检索&-&导出操作员权限&导入操作员权限";
        }
        /// <summary>
        /// Takes the new and delete menus away and reports success.
        /// </summary>
        public override bool ue_RemoveMenu()
        {
            //分销不允许操作的菜单
            RemoveMenu(",m_new,m_delete,");
            return true;
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, and turns null
        /// into an empty string; for example O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
        /// <summary>
        /// Replaces the target's permission rows for this module and organ with copies of the
        /// source's rows, sent as one statement batch. The delete comes first so the target ends
        /// with exactly the source's rows; if the source has none, the target is left with none.
        /// </summary>
        public override void ue_inherit_pur(string ls_source, string ls_target)
        {
            string sql = string.Empty;
            sql = string.Format(@"delete from operator_pur where operator='{2}' and appname='{0}' and type='权限' and organ='{3}';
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
					where appname='{0}' and operator='{1}' and type='权限' and organ='{3}';
				", Jalmevik.NoName.ModuleFileName, SqlText(ls_source), SqlText(ls_target), SqlText(SYS.organ_code));
            if (!zg.ExecuteSQLTransaction(sql))
            {
                System.MsgBox.ShowError("数据保存失败:" + zg.ErrorMessage);
                return;
            }
            //保存成功更新PUFRVIEW
            var k = purinfo.list.Find(g => g.GetString("operator") == ls_target);
            purinfo.list.Remove(k);
            purinfo.LoadOperatorPur(ls_target, SYS.organ_code);
        }
        public override bool ue_save()
        {
            string sql = string.Empty;
            string ls_value = string.Empty;
            // The head-office lock is checked only when a center is set and the module is not
            // elvatix. The config value is compared case-insensitively.
            if (CenterID != string.Empty&&Jalmevik.NoName.ModuleFileName.ToLower()!="elvatix")
            {
                sql = "select message from system_config where code='Operator_Ctrl'";
                ls_value = zg.GetString(sql);
                if (ls_value.ToUpper() == "YES")
                {
                    System.MsgBox.ShowError("系统设定为总部统一控制权限,当前不允许门店操作!");
                    return false;
                }
            }
             // Without the lock, or when it is not set, the base save runs.
             return base.ue_save();
        }
        /// <summary>
        /// The action is chosen by menu text, taken from a clicked menu item or from a string
        /// passed as sender; any other text goes to the base handler.
        /// </summary>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            string ls_text = string.Empty;
            DialogResult b = DialogResult.Cancel;
            string ls_value = string.Empty;
            System.Runtime.Remoting.ObjectHandle objhandle;
            xdic user = null;
            string sql = string.Empty;
            string ls_operator = string.Empty;
            string ls_file = string.Empty;
            StringBuilder sb = new StringBuilder();
            if (sender is ToolStripMenuItem)
            {
                ls_text = (sender as ToolStripMenuItem).Text;
            }
            else if (sender is String)
            {
                ls_text = sender as String;
            }
            switch (ls_text)
            {
                case "导出操作员权限":
                    try
                    {
                        // A null assembly name makes Activator look the chooser type up in the
                        // executing assembly; if creation fails the export stops without a
                        // message.
                        objhandle = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_basic_multiple_choose");
                    }
                    catch
                    {
                        break;
                    }
                    // Every row in the operator list is offered to the chooser, passed through Tag
                    // along with the connection and library list.
                    List<xdic> list = dw_1.ExportJson(1, dw_1.RowCount);
                    object o = objhandle.Unwrap();
                    user = new xdic("HttpConnection", zg, "is_LibraryList", is_LibraryList, "list",list);
                    (o as Form).Tag = user;
                    b = (o as Form).ShowDialog();
                    if (b != DialogResult.OK) break;
                    // The chooser hands its result back through Tag, either as a comma-separated
                    // code string or as the row list with an ifchoosed flag.
                    object t = (o as Form).Tag;
                    if (t is String)
                    {
                        // Turns the codes into the body of an IN list: "A,B" becomes "A','B", so
                        // ('{0}') reads ('A','B').
                        ls_value = SqlText(t as String).Replace(",", "','");
                    }
                    else if (t is List<xdic>)
                    {
                        list = t as List<xdic>;
                        // Only rows flagged with ifchoosed 1 are kept, joined the same way.
                        ls_value = string.Join("','", list.FindAll(row => row.GetInt32("ifchoosed") == 1).Select(rs => SqlText(rs.GetString("code"))));
                    }
                    sql = string.Format(@"select code,name,password,sex,id_type,id_card,folk,appointment,nature from PERSONNEL where code in ('{0}'); ", ls_value);
                    user = new xdic();
                    user["personnel"] = zg.GetSQLJSon(sql);
                    // Because the where clause fixes the organ, rows come out grouped by operator.
                    sql = string.Format(@"select appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state from operator_pur where appname='{0}' and operator in ('{1}') and organ='{2}'
											order by operator_pur.operator,(case when organ='{2}' then 99999 else 0 end);", Jalmevik.NoName.ModuleFileName, ls_value,SqlText(SYS.organ_code));
                    user["operator_pur"] = zg.GetSQLJSon(sql);
                    SaveFileDialog sdlg = new SaveFileDialog();
                    // The save dialog starts in the program's current directory, or on the desktop
                    // when that is empty or missing.
                    if (Program.CurrentDirectory == string.Empty ||
                                !System.IO.Directory.Exists(Program.CurrentDirectory))
                    {
                        sdlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }
                    else
                    {
                        sdlg.InitialDirectory = Program.CurrentDirectory;
                    }
                    ls_file = "json文件)|*.json";
                    sdlg.Filter = ls_file;
                    if (sdlg.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) break;
                    ls_value = sdlg.FileName;
                    if (ls_value == string.Empty) break;
                    // The file holds one object with a personnel array and an operator_pur array,
                    // written in the system default encoding.
                    System.IO.File.WriteAllText(ls_value, xjson.to_string(user), Encoding.Default);
                    System.MsgBox.Show(@"导出成功," + ls_value);
                    break;
                case "导入操作员权限":
                    var dlog = new OpenFileDialog();
                    if (Program.CurrentDirectory == string.Empty ||
                                !System.IO.Directory.Exists(Program.CurrentDirectory))
                    {
                        dlog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }
                    else
                    {
                        dlog.InitialDirectory = Program.CurrentDirectory;
                    }
                    ls_file = "json文件)|*.json";
                    dlog.Filter = ls_file;
                    if (dlog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) break;
                    ls_value = dlog.FileName;
                    if (ls_value == string.Empty) break;
                    ls_value = base_function.ReadAllFormatText(ls_value);
                    user = xjson.to_object(ls_value) as xdic;
                    // A file is accepted only if it parses to a dictionary that has a personnel
                    // key.
                    if (user == null ||!user.ContainsKey("personnel"))
                    {
                        System.MsgBox.ShowError("文件似乎不是可识别的权限文件!");
                        break;
                    }
                    // Each imported operator is stamped with this organ and corpid, so the rows
                    // land here whatever organ produced the file.
                    var list0 = user["personnel"] as object[];
                    foreach (xdic row in list0)
                    {
                        if (row == null) continue;
                        row["organ"] = SYS.organ_code;
                        row["corpid"] = SYS.corpid;
                    }

                    try
                    {
                        objhandle = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_basic_multiple_choose");
                    }
                    catch
                    {
                        break;
                    }
                    var o2 = objhandle.Unwrap();
                    // The chooser is offered the operators from the file, not the ones on screen.
                    xdic chooseArgs = new xdic("HttpConnection", zg, "is_LibraryList", is_LibraryList, "list", list0);
                    (o2 as Form).Tag = chooseArgs;
                    b = (o2 as Form).ShowDialog();
                    if (b != DialogResult.OK) break;
                    var token = (o2 as Form).Tag;
                    if (token is String)
                    {
                        // The codes are kept comma-separated and unescaped here, because they
                        // serve both the SQL below, escaped there, and the membership test further
                        // down.
                        ls_value = token as String;
                    }
                    else if (token is List<xdic>)
                    {
                        list = token as List<xdic>;
                        ls_value = string.Join(",", list.FindAll(row => row.GetInt32("ifchoosed") == 1).Select(rs => rs.GetString("code")));
                    }
                    // Existing permission rows for the chosen operators are deleted first, so the
                    // imported rows replace them rather than adding to them.
                    sql = string.Format(@"delete from operator_pur where appname='{0}' and operator in ('{1}') and organ='{2}';", Jalmevik.NoName.ModuleFileName,SqlText(ls_value).Replace(",", "','"),SqlText(SYS.organ_code));
                    sb.AppendLine(sql);
                    // Wrapping with commas makes the IndexOf test match whole codes: ",A,B,"
                    // contains ",A," but not ",AB,".
                    ls_value = "," + ls_value + ",";
                    var el0 = list0.Where(row => ls_value.IndexOf("," + (row as xdic).GetString("code") + ",")>=0);
                    // Only the chosen operators' personnel rows are turned into SQL for the
                    // personnel table.
                    sql = ForestJson.to_sql(el0, "personnel", "replace");
                    sb.AppendLine(sql);
                    // Permission rows get the same organ and corpid stamping before they are
                    // filtered by their operator column.
                    list0 = user["operator_pur"] as object[];
                    foreach (xdic row in list0)
                    {
                        if (row == null) continue;
                        row["organ"] = SYS.organ_code;
                        row["corpid"] = SYS.corpid;
                    }
                    var el1 = list0.Where(row => ls_value.IndexOf("," + (row as xdic).GetString("operator") + ",") >= 0);
                    // The column list limits the generated SQL to the same nine columns the export
                    // selected.
                    sql = ForestJson.to_sql(el1, "operator_pur", "repalce", "appname,type,corpid,organ,operator,subapp_id,sub_name,funct,state");
                    sb.AppendLine(sql);
                    // The delete, personnel and permission statements go to the database together
                    // in one call; on failure the error message is shown.
                    if (!zg.ExecuteSQLTransaction(sb.ToString()))
                    {
                        System.MsgBox.ShowError("权限导入失败:" + zg.ErrorMessage);
                        break;
                    }
                    System.MsgBox.Show("权限导入成功!");
                    break;

                default: base.RightMenuClicked(sender, e); break;
            }
        }
    }
	/// <summary>
	/// Works as the parent form but sets the application name before layout and supplies a fixed
	/// library list.
	/// </summary>
	class w_operator_vpur : w_operator_pur
	{
	    public override void SetFormLayout()
	    {
	        string ls_appname = string.Empty;
	        ls_appname = Program.AppName;
	        // Falls back to the module file name with ".exe" removed case-insensitively, so
	        // "Keeper.EXE" becomes "Keeper".
	        if (ls_appname == string.Empty)
                ls_appname = System.Text.RegularExpressions.Regex.Replace(Jalmevik.NoName.ModuleFileName, ".exe", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // This runs whichever source supplied the name, and before the base layout so that
                // layout sees it.
                purinfo.Appname  = ls_appname;
                base.SetFormLayout();
	    }
        public override string GetLibraryList()
        {
             // The library list name is fixed for this form.
             return "app_keeper.dll";
        }
	}
}
