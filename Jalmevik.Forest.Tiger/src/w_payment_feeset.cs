/*
 * Maintains payment-method codes in the code_list table. On load, it copies class '09' codes from
 * code_sys into class 'SX' and then runs the base load. The grid is bound to code_list, becomes
 * editable after each refresh, and any edit enables Save. A right-side quick-menu button opens a
 * dialog over four fixed payment classes. On OK, the existing rows of those classes are marked
 * deleted and the kept rows are written back, all in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;





namespace Jalmevik.Forest.Tiger
{
	using Jalmevik;

    class w_payment_feeset : w_basic_zgreport
    {
        public w_payment_feeset()
        {
            // Placeholder filter; ue_initializtion replaces it with one that excludes empty codes.
            is_sql_where = "   and 1=1             ";
			is_MenuItems += ",m_save,m_close,";
        }

        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The panel's button text is matched in RightMenuClicked, so it must equal the case
            // label there.
            System.Windows.Forms.Panel panel = this.CreateQuickMenuPanel("付款方式设置",false,"");
            panel1.Controls.Add(panel);
            panel.BringToFront();
            panel.Dock = System.Windows.Forms.DockStyle.Right;
        }

        //初始化事件 
        protected override void OnLoad(EventArgs e)
        {

            string sql = String.Empty;

            // The not-exists check compares code within class SX only, so repeated loads add no
            // duplicates.
            sql=string.Format(@"insert into code_list(corpid,class,code,name,option1,state)
	select '{0}', 'SX', code, name, 0, '正常' from code_sys where class='09' and name<>'现金'
		and not exists(select 1 from code_list where code_list.class='SX' and code_list.code=code_sys.code)", SYS.corpid);
            // A failed insert only shows the error, and the form still loads.
            if (!zg.ExecuteSQL(sql))
            {
                MsgBox.Show(zg.ErrorMessage);
            }
            base.OnLoad(e);
        }
        public override bool ue_showMenu()
        {
            // Without new, add and delete, existing rows can be edited but not added or removed in
            // the grid.
            RemoveMenu("m_new,m_addtive,m_delete");

            return base.ue_showMenu();
        }

        //初始化
        public override void ue_initializtion()
        {
			is_sql_where = " and code_list.code<>'' ";
            DSTable = "code_list";
            base.ue_initializtion();
            dw_report.LibraryList = is_LibraryList;
            dw_report.DataWindowObject = "dw_payment_feeset";
            dw_report.is_FindStr = "(isnull(code) or code='')";
            dw_report.is_FirstColumn = "code";
        }

        public override bool ue_refresh()
        {
             if(!base.ue_refresh()) return false;

            // Runs only when the base refresh succeeds, so a failed retrieve leaves the grid
            // unchanged.
            dw_report.Modify("datawindow.Readonly='no'");
            return true;
        }

        public override void dw_report_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
        {
            // Any cell change enables Save.
            ue_setMenu("m_save", "enabled", "true");
        }

        public override bool ue_save()
        {
            if (!base.ue_save()) return false;
            
            // After a successful save, the cursor returns to the name column.
            dw_report.SetColumn("name");
            return true;
        }

		public override void RightMenuClicked(object sender, EventArgs e)
		{
            string menuKey = string.Empty;
			
			string sql=string.Empty;
            List<g.xdic> list=null;
            g.xdic dic = new g.xdic();
			
            StringBuilder sb = new StringBuilder();
            string json = string.Empty;
            string path = string.Empty;

            // Any other sender leaves menuKey empty, which falls through to the base handler.
            if (sender is ToolStripMenuItem)
            {
                menuKey = (sender as ToolStripMenuItem).Text;
            }
            else if (sender is Button)
            {
                menuKey = (sender as Button).Text; // a quick-menu button
            }

			switch (menuKey)
			{
				case "付款方式设置":
				List<g.xdic> mylist = new List<g.xdic>
				{
					new g.xdic { "code","DQ", "name","[DQ]抵用券"},
                    new g.xdic { "code","RT", "name","[RT]费用收入"},
                    new g.xdic { "code","RC", "name","[RC]费用支出"},
                    new g.xdic { "code","OP", "name","[OP]自定义付款"}
				};
                json = ForestJson.to_result(mylist, "ALL");
                // For corpid A1, the file goes to
                // ApplicationPath\temp\A1_d_dddw_data\d_dddw_payment_class.txt and is overwritten
                // on each click.
                path = NoName.ApplicationPath + "\\temp\\"+SYS.corpid+"_d_dddw_data\\";
                if(!Directory.Exists(path)) Directory.CreateDirectory(path);
                path+="d_dddw_payment_class.txt";
                File.WriteAllText(path, json);

                // Builds the IN list 'DQ','RT','RC','OP' from the four codes, and this is reused
                // by the update below.
                json = string.Join("','",mylist.Select(row=>row.GetString("code")));
                json = "'"+json+"'";
                sql = "select * from code_list where class in ("+json+") and state<>'删除'";
                list = zg.GetSQLJSon(sql) as List<g.xdic>;

				w_basic_edition window=new w_basic_edition();
				window.is_corpid=SYS.corpid;
                window.is_LibraryList = is_LibraryList;
				window.DataWindowObject = "dw_code_list_edition";
                window.FormTitle = "修改前,请了解修改规则";
                window.Width=800;
                // Rows go to the dialog through Tag, and the edited rows come back through Tag
                // after OK.
                window.Tag=list;

				if(window.ShowDialog()==DialogResult.OK)
				{
                    // Rows with an empty class, code or name are dropped.
                    var result = (window.Tag as List<g.xdic>).FindAll(row => row.GetString("class") != string.Empty && row.GetString("code") != string.Empty && row.GetString("name") != string.Empty);
                    if (result == null) return;

                    //处理结果
                    sql = "update code_list set state='删除' where class in (" + json + ");";
                    sb.AppendLine(sql);

                    if (result != null && result.Count > 0)
                    {
                        // Only length is checked here: a code such as 'A12' (3 characters) fails.
                        // The break leaves the switch before any SQL runs.
                        var row2 = result.FindAll(row => row.GetString("code").Length != 4);
                        if (row2 != null && row2.Count > 0)
                        {
                            MsgBox.ShowError("代码必须为数字且长度为4!");
                            break;
                        }
                        foreach (var row in result)
                        {
                            // Stamps the current company on every kept row before the statement is
                            // generated.
                            row["corpid"] = SYS.corpid;
                        }

                        sql = ForestJson.to_sql(result, "code_list", "replace", "corpid,class,code,name,state,notes");
                        sb.AppendLine(sql);
                    }

                    // The update and the rewrite run in one transaction, so they take effect
                    // together.
                    if (!zg.ExecuteSQLTransaction(sb.ToString()))
                    {
                        MsgBox.ShowError("数据保存失败:" + zg.ErrorMessage);
                    }
                    else
                    {
                        MsgBox.Show("数据保存成功!");
                    }
				}
				break;
				default:
				// Menu items other than the payment settings go to the base handler.
				base.RightMenuClicked(sender, e);
				break;
			}
		}
    }
}
