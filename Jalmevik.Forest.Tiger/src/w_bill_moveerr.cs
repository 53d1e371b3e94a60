/*
 * A bill window built on w_bill_move that adds the m_retrans menu item, retitles dw_1 when it
 * loads, and overrides two batch actions over the rows of dw_tree. ue_treasurer and ue_retrans
 * both start at row 1. They act only on rows with a non-empty id whose manager column is "YES",
 * and they delete a row once its database call succeeds. When a call fails, a message box shows
 * the error and the row stays.
 */
using System;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger// object: w_bill_moveerr
{
	
	internal class w_bill_moveerr: w_bill_move// 重写属性
	{
		
		public w_bill_moveerr()
		{
			// The menu name is added in the comma-wrapped form that is_MenuItems uses.
			is_MenuItems += ",m_retrans,";

		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Redraw is off while the title text changes, so the change repaints only once.
			dw_1.SetRedrawOff();
			dw_1.Modify("t_billname.text='入方复核失败'");
			dw_1.SetRedrawOn();//执行显示
		}

		public override bool ue_treasurer(string as_option = "treasurer")
		{
		//ID串为空跳过
		var ls_sql = string.Empty;
		var ls_id = string.Empty;
		var ls_manager = string.Empty;	
		var ls_billtype = string.Empty;	
		var li_row = 1;
		// "cancel", in any letter case, returns false before any row is touched.
		if (as_option.ToLower() == "cancel") return false;			
        if (!dw_tree.DataWindowColumnExists("id")) return false;
        // RowCount is read again on each pass because successful rows are deleted. With 3 rows, if
        // row 1 succeeds it is deleted, the old row 2 moves to index 1, and li_row stays 1.
        while (li_row <= dw_tree.RowCount )
		{		
			ls_id = dw_tree.IsItemNull(li_row, "id") ? string.Empty : dw_tree.GetItemString(li_row, "id");
			if (ls_id != string.Empty)//取ID
			{
				ls_manager = dw_tree.IsItemNull(li_row, "manager") ? string.Empty : dw_tree.GetItemString(li_row, "manager");			
				if (ls_manager == "YES")//复核标识
				{
					ls_billtype = dw_tree.IsItemNull(li_row, "bill_type") ? string.Empty : dw_tree.GetItemString(li_row, "bill_type");			
					u_infobox.setinfo("正在复核票据" + ls_id + "......");
					// Both wholesale distribution types use up_batchmove_rollback. Any other type,
					// empty included, falls through to up_moveout_rollback.
					switch (ls_billtype)
					{
						case "商品批发配送单":
						case "批发配送单":
							ls_sql = string.Format("execute up_batchmove_rollback '{0}','{1}','{2}'", SYS.corpid, ls_id.Replace("'", "''"), op_name);
							break;
						case "商品验收入库通知单":
							ls_sql = string.Format("execute up_accept_pre_rollback '{0}','{1}','{2}'", SYS.corpid, ls_id.Replace("'", "''"), op_name);
							break;
						default:
							ls_sql = string.Format("execute up_moveout_rollback '{0}','{1}','{2}'", SYS.corpid, ls_id.Replace("'", "''"), op_name);		

							break;
					}
					if (!zg.ExecuteProc(ls_sql))
					{
						MessageBox.Show("票据复核失败:" + zg.ErrorMessage);
					}
					else
					{
						//删除复核完毕行
						if (li_row <= dw_tree.RowCount) dw_tree.DeleteRow(li_row);
						u_infobox.setinfo("");
						// Skips the increment because the next row has moved into this index.
						continue;
					}
				}
			}

			li_row++;
			u_infobox.setinfo("");
		}
		return true;
		}

		public override bool ue_retrans()
		{
		//ID串为空跳过
		var ls_sql = string.Empty;
		var ls_id = string.Empty;
		var ls_manager = string.Empty;

		var li_row = 1;
		if (!dw_tree.DataWindowColumnExists("id")) return false;
        while (li_row <= dw_tree.RowCount )
		{		
			ls_id = dw_tree.IsItemNull(li_row, "id") ? string.Empty : dw_tree.GetItemString(li_row, "id");
			if (ls_id != string.Empty)//取ID
			{
				ls_manager = dw_tree.IsItemNull(li_row, "manager") ? string.Empty : dw_tree.GetItemString(li_row, "manager");			
				if (ls_manager == "YES")//复核标识
				{
					u_infobox.setinfo("正在重传票据" + ls_id + "......");

					// Resets the bill_treasurer record only while its state is -1 and refreshes
					// moditime on billdata_fath. Both statements run in one transaction.
					ls_sql = string.Format("update bill_treasurer set state=0,moditime=now(),treasurer='' where id='{0}' and state=-1;\r\n\t\t\t\t\tupdate billdata_fath set moditime=now() where id='{0}' and corpid='{1}';", ls_id.Replace("'", "''"), SYS.corpid, SYS.organ_code);
					if (!zg.ExecuteSQLTransaction(ls_sql))
					{
						MessageBox.Show("票据重传失败:" + zg.ErrorMessage);
					}
					else
					{
						//删除复核完毕行
						if (li_row <= dw_tree.RowCount) dw_tree.DeleteRow(li_row);
						u_infobox.setinfo("");
						continue;
					}
				}
			}

			li_row++;
			u_infobox.setinfo("");
		}
		return true;
		}
	}
}
