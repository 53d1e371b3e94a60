// The rights panel of an operator: the program's menu as APP/FRAME/WINDOW tree with the operator's state per row; list keeps each loaded operator until saved.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_purinfo : wpfc_w_master
	{
		public n_dwobject dw_pur = new n_dwobject { Name = "dw_pur", Dock = DockStyle.Fill };
		public n_dwobject dw_option = new n_dwobject { Name = "dw_option", Dock = DockStyle.Bottom, Height = 160 };
		public List<xdic> list = new List<xdic>();
		public string Appname = Jalmevik.NoName.ModuleFileName;
		public string isFunct = string.Empty;
		xdic current = null;

		public w_basic_purinfo()
		{
			TopLevel = false;
			FormBorderStyle = FormBorderStyle.None;
			Dock = DockStyle.Fill;
			Controls.Add(dw_pur);
			Controls.Add(dw_option);
			dw_pur.LibraryList = is_LibraryList;
			dw_pur.DataWindowObject = "dw_operator_pur";
		}

		// Shows the rights of an operator in a store; the first time they are read from the table (operator_pur, or operator_pur_fd of the head office).
		public void LoadOperatorPur(string as_operator, string as_organ, string as_table = "")
		{
			SyncCurrent();
			current = list.Find(row => row.GetString("operator") == as_operator && row.GetString("organ") == as_organ);
			if (current == null)
			{
				string ls_table = as_table == string.Empty ? "operator_pur" : as_table;
				// 分店功能权限 (dw_operator_pur_func) shows the store's departments, the functions and the categories instead, each 正常 unless a row says otherwise.
				string ls_sql = dw_pur.DataWindowObject == "dw_operator_pur_func" ? @"select t.app_code,t.subapp_id,t.sub_name,'' as funct,ifnull(p.state,'正常') as state
					from (select '部门' as app_code,code as subapp_id,name as sub_name from sys_depart where organ='{2}' and state='正常'
						union all select '功能',code,name from code_sys where class='02' and code<>'PUB' union all select '类别',code,name from comm_sort) t
					left join {0} p on p.appname='{1}' and p.type=t.app_code and p.organ='{2}' and p.operator='{3}' and p.subapp_id=t.subapp_id
					order by t.app_code,t.subapp_id" : @"select sys_module.type as app_code,sys_module.app_code as app,sys_module.subapp_id as frame,sys_module.module as subapp_id,sys_module.name as sub_name,
						ifnull(p.funct,'') as funct,ifnull(p.state,'禁用') as state
					from sys_module left join {0} p on p.appname='{1}' and p.type='权限' and p.organ='{2}' and p.operator='{3}' and p.subapp_id=sys_module.module
					where sys_module.appname like '%{1}%' order by sys_module.app_code,sys_module.subapp_id,sys_module.module";
				List<xdic> rows = zg.GetSQLJSon(string.Format(ls_sql, ls_table, Esc(Appname), Esc(as_organ), Esc(as_operator))) as List<xdic> ?? new List<xdic>();
				List<xdic> apps = rows.FindAll(r => r.GetString("app_code") == "APP");
				foreach (xdic app in apps)
				{
					app["items"] = rows.FindAll(r => r.GetString("app_code") == "FRAME" && r.GetString("app") == app.GetString("subapp_id"));
					foreach (xdic frame in app["items"] as List<xdic>)
						frame["items"] = rows.FindAll(r => r.GetString("app_code") == "WINDOW" && r.GetString("frame") == frame.GetString("subapp_id"));
				}
				current = new xdic("operator", as_operator, "organ", as_organ, "items", apps.Count > 0 ? apps : rows);
				list.Add(current);
			}
			dw_pur.SetRedrawOff();
			dw_pur.Reset();
			dw_pur.ImportJson(Leaves(current));
			dw_pur.ResetUpdateStatus();
			dw_pur.SetRedrawOn();
		}

		// The states edited in dw_pur go back into the shown operator's tree.
		public void SyncCurrent()
		{
			if (current == null) return;
			dw_pur.AcceptText();
			List<xdic> leaves = Leaves(current);
			foreach (xdic row in dw_pur.ExportJson(1, dw_pur.RowCount))
				foreach (xdic leaf in leaves.Where(l => l.GetString("subapp_id") == row.GetString("subapp_id")))
					leaf["state"] = row.GetString("state");
		}

		public static List<xdic> Leaves(xdic item)
		{
			List<xdic> ll_items = item["items"] as List<xdic>;
			return ll_items == null ? new List<xdic> { item } : ll_items.SelectMany(Leaves).ToList();
		}

		static string Esc(string as_value)
		{
			return (as_value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
		}
	}
}
