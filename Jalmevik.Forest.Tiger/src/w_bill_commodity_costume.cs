/*
 * Replaces the detail DataWindow and the bill title of the inherited commodity bill window, and
 * adds size and color pickers to the detail grid. Double-clicking a size or color cell queries
 * every active code of that class, left-joined with the bill's commodity_size rows. It then
 * deletes the bill's '禁用' rows and opens a multiple-choice dialog, passing the query result
 * through its Tag. On OK, the names of rows marked '正常' are joined with commas into the clicked
 * cell. Other columns go to the base handler.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.Data;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Text;
	using System.Linq;
	using Sybase.DataWindow;
	using Microsoft.Win32;
	
	using g;
	
	internal class w_bill_commodity_costume : w_bill_commodity
	{
		public w_bill_commodity_costume()
		{
		}
		
		#region	Basic_SubForm_Function
		/// <summary>
		///		窗口初始化函数，设置dw_2的dataWindowObject属性；
		/// </summary>
		public override void ue_initializtion()
		{
			// The base initialization runs first, so this assignment replaces whatever the base
			// set for dw_2.
			base.ue_initializtion();
			
			dw_2.DataWindowObject				=	"dw_bill_commodity_costume_chi";
		}
		
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			
			// This runs after the base load, so it replaces any title text the base sets.
			dw_1.Modify("t_billname.text='商品资料建档申请(服装)'");
		}
		
		public override void dw_2_DoubleClick(object sender,EventArgs e)
		{
			string ls_sql						=	string.Empty;
			n_dwobject dw						=	null;
			string ls_code						=	string.Empty;
			string	ls_ret						=	string.Empty;
			string	para						=	string.Empty;
			
			dw									=	sender as n_dwobject;
			
			if(dw == null) return;
			
			// Without a bill id there is no commodity code to join against, so no picker opens.
			ls_code								=	is_billid;
			if(ls_code == string.Empty) return;
			
			ObjectAtPointer oap					=	dw.ObjectUnderMouse;
			
			string ls_columnName				=	oap.Gob.Name;
			
			// Null event args mark a call not driven by the mouse, so the current column is used
			// instead of the object under the pointer. A real click on the DataWindow background
			// is ignored.
			if(e == null)
			{
				ls_columnName					=	dw.is_CurrentColumn;
			}
			else
			{
				if(ls_columnName.ToUpper() == "DATAWINDOW")		return;
			}
			
			switch(ls_columnName.ToLower())
			{
				case "size":
					// Codes with no matching commodity_size row still appear, with the code as the
					// size and '禁用' as the state, so the dialog lists every active size.
					ls_sql						=	string.Format("select \r\n" +
																	  "						commodity_size.nd,\r\n" +
																	  "						'{0}' as corpid,\r\n" +
																	  "						'{1}' as id,\r\n" +
																	  "						'{1}' as code,\r\n" +
																	  "						ifnull(commodity_size.size,code_list.code) as size,\r\n" +
																	  "						'' as color,\r\n" +
																	  "						code_list.name,\r\n" +
																	  "						ifnull(commodity_size.state,'禁用') as state\r\n" +
																	  "					from code_list code_list left join commodity_size on commodity_size.code='{1}' and commodity_size.size=code_list.code\r\n" +
																	  "					where code_list.class='SZ'\r\n" +
																	  "						and code_list.state='正常'\r\n" +
																	  "					order by code_list.code",SYS.corpid,ls_code);
					
					para						=	"dw_datum_commodity_size";
					break;
				case "color":
					ls_sql						=	string.Format("select \r\n" +
																	  "						commodity_size.nd,\r\n" +
																	  "						'{0}' as corpid,\r\n" +
																	  "						'{1}' as id,\r\n" +
																	  "						'{1}' as code,\r\n" +
																	  "						'' as size,\r\n" +
																	  "						ifnull(commodity_size.color,code_list.code) as color,\r\n" +
																	  "						code_list.name,\r\n" +
																	  "						ifnull(commodity_size.state,'禁用') as state\r\n" +
																	  "					from code_list code_list left join commodity_size on commodity_size.code='{1}' and commodity_size.color=code_list.code\r\n" +
																	  "					where code_list.class='CL'\r\n" +
																	  "						and code_list.state='正常'\r\n" +
																	  "					order by code_list.code",SYS.corpid,ls_code);
					
					para						=	"dw_datum_commodity_color";
					break;
				default:
					base.dw_2_DoubleClick(sender, e);
					break;
			}
			
			// Only the size and color cases set SQL, so for other columns the method stops here
			// after the base handler runs.
			if(ls_sql == string.Empty) return;
			
			List<xdic> dl						=	zg.GetSQLJSon(ls_sql) as List<xdic>;
			
			// This runs before the dialog is shown, so '禁用' rows are removed even when the dialog
			// is cancelled.
			ls_sql								=	string.Format("delete from commodity_size where code='{0}' and state='禁用'",ls_code);
			zg.ExecuteSQLTransaction(ls_sql);
			
			w_basic_multiple_choose f			=	new w_basic_multiple_choose();
			f.is_LibraryList					=	is_LibraryList;
			f.dataobject						=	para;
			f.Tag								=	dl;
			
			DialogResult	dr					=	f.ShowDialog();
			
			if(dr != DialogResult.OK)	return;
			
			dl									=	f.Tag as List<xdic>;
			
			// For returned rows A '正常', B '禁用' and C '正常', the cell becomes "A,C".
			List<xdic> xl						=	dl.FindAll(row=>row.GetString("state")=="正常");
			ls_ret								=	string.Join(",",xl.Select(row=>row.GetString("name")));
			
			dw.DeleteEmptyRow("");
			dw.SetItemString(dw.il_CurrentRow,ls_columnName.ToLower(),ls_ret);
		}
		#endregion
	}
}
