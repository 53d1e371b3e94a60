/*
 * Drives a supplier data correction bill, where the header type selects which supplier field the
 * detail rows change. ModifyChildStyle restyles the detail columns item_source and item_target for
 * that type: as a dropdown for 信用等级 and 送货方式, and as plain text otherwise. It caches the type in
 * is_type so the restyling runs once per change. Entering a supplier in a detail row searches
 * provider by code, name or spell and lets the user pick when several match. It then fills the row
 * and uses SetDataWindowCommodityInfo to copy the supplier's current value of the chosen field
 * into both item columns.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;
using Jalmevik.Forest;
namespace Jalmevik.Forest.Tiger
{
	class w_bill_provider_modify : w_bill_adjust
	{
		#region "客户属性"
		/// <summary>
		/// Type last applied by ModifyChildStyle; a call with the same type returns at once, and an
		/// empty type never replaces it.
		/// </summary>
		public string is_type = string.Empty; //修改项目
		#endregion
		public w_bill_provider_modify() : base()
		{
		}

		#region "客户事件"
		public override void ue_initializtion()
		{
			this.is_bill_code = "bill_033"; //票据代码
			this.is_bill_type = "供应商资料修正单"; //票据标题
			// Same title rule as the price bill; a short organ code makes Substring throw.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			this.is_verify_proc = "up_provider_modify_verify";
			this.is_treasurer_proc = "";
			//数据源
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable = "adjust_chi";
			//查询窗口
			this.is_query_window = "dw_bill_provider_modify_query";
			base.ue_initializtion();

			//窗口赋值
			this.dw_1.DataWindowObject = "dw_bill_provider_modify_fath";
			this.dw_2.DataWindowObject = "dw_bill_provider_modify_chi";
			this.dw_3.DataWindowObject = "dw_bill_provider_modify_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_provider_modify_fath_tree";
			//下属资料共享,必须在赋值之后
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
			// When CenterID is set, the new, save, delete, verify and cancel menu items are
			// appended to the removal list.
			if (CenterID != string.Empty)
				RemoveMenuItems += ",m_new,m_save,m_delete,m_verify,m_cancel,";
		}

		//票据输入修改前确认
		public override void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			// The base handler runs first, and a rejection there stops this one.
			base.dw_1_ItemChanged(sender, e);
			if (e.Action == ItemChangedAction.Reject)
				return;
			switch (e.ColumnName)
			{
				case "type":
					// Commits the type into the header before restyling, since
					// SetDataWindowCommodityInfo later reads type from dw_1 rather than from the
					// event.
					this.dw_1.AcceptText();
					ModifyChildStyle(e.Data);
					break;
			}
		}

		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			string ls_id = string.Empty;
			string ls_sql = string.Empty;
			string ls_type = string.Empty;
			string ls_column = string.Empty;
			string ls_code = string.Empty;
			string ls_provider = string.Empty;
			g.xdic dic = null;
			if ( this.dw_1.il_CurrentRow<1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			ls_id = (this.dw_1.IsItemNull( this.dw_1.il_CurrentRow , "id" ))?string.Empty:this.dw_1.GetItemString( this.dw_1.il_CurrentRow , "id" );
			ls_type = (this.dw_1.IsItemNull( this.dw_1.il_CurrentRow , "type" ))?string.Empty:this.dw_1.GetItemString( this.dw_1.il_CurrentRow , "type" );
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			// A detail row can only be filled once the header type is set, because the copied
			// column depends on it.
			if (ls_type == string.Empty)
			{
				MessageBox.Show("请先设置修改项目");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			switch (e.ColumnName)
			{
				case "code": //供应商
					// The typed text is escaped and matched as a substring of code, name or spell;
					// empty text matches every supplier.
					string ls_data = (e.Data ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
					ls_sql = string.Format("select provider.disc_type as acctype,provider.* from provider where code like '%{0}%' or name like '%{0}%' or spell like '%{0}%'", ls_data);
					List<g.xdic> ldic = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
					if (ldic == null || ldic.Count <= 0)
					{
						MsgBox.ShowError("无效的供应商!");
						e.Action = ItemChangedAction.Reject;
						return;
					}
					if (ldic.Count == 1)
					{
						dic = ldic.First();
					}
					else
					{
						// Several matches open a chooser with the full list in Tag; on OK the
						// chooser's Tag holds the chosen code, which is looked up in the same
						// list.
						w_provider_choose lw_1 = new w_provider_choose();
						lw_1.is_LibraryList = is_LibraryList;
						lw_1.dwobject = "dw_datum_provider_list";
						lw_1.zg = zg;
						lw_1.is_corpid = SYS.corpid;
						lw_1.Tag = ldic;
						DialogResult ldr = lw_1.ShowDialog();
						if (ldr != DialogResult.OK)
						{
							e.Action = ItemChangedAction.Reject;
							return;
						}
						ls_provider = lw_1.Tag as string;
						dic = (from row in ldic where row.GetString("code") == ls_provider select row).FirstOrDefault();
						if (dic == null)
						{
							e.Action = ItemChangedAction.Reject;
							return;
						}
					}
					dw_2.SetItemString(e.RowNumber, "code", dic.GetString("code"));
					// The matched code is written explicitly and the action is set to SkipItem, so
					// the typed search text is not kept as the code.
					e.Action = ItemChangedAction.SkipItem;
					dw_2.UpdateFromJson(dic, "code", "", "", e.RowNumber, e.RowNumber);
					dw_2.SetItemString(e.RowNumber, "id", is_billid);
					// Fills item_source and item_target through this class's override.
					SetDataWindowCommodityInfo(dw_2, e.RowNumber, dic, true);
					break;

				default:
					base.dw_2_ItemChanged(sender, e);
					break;
			}
			// Refresh runs after every detail edit that passes the header checks, including edits
			// handled by the base.
			ue_refresh();
		}

		public override void dw_tree_RowFocusChanged(object sender, Sybase.DataWindow.RowFocusChangedEventArgs e)
		{
			string ls_type = string.Empty;
			base.dw_tree_RowFocusChanged(sender, e);
			if (e.RowNumber > 0 && this.dw_1.RowCount > 0)
			{
				// Reads the type at the tree's row from dw_1, which works because the tree shares
				// dw_1's data and the rows line up.
				ls_type = (this.dw_1.IsItemNull(e.RowNumber, "type")) ? string.Empty : this.dw_1.GetItemString(e.RowNumber, "type");
				ModifyChildStyle(ls_type);
			}
		}
		
		#endregion
		public void ModifyChildStyle(string ls_type)
		{
			string ls_dddwname = string.Empty;
			string ls_columns = string.Empty;
			string ls_propert = string.Empty;
			if (ls_type == is_type)
				return;
			if (ls_type == string.Empty)
				return;
			is_type = ls_type;
			switch (ls_type)
			{
				case "信用等级":
					ls_dddwname = "d_dddw_goodwill";
					break;
				case "送货方式":
					ls_dddwname = "d_dddw_provider_order_type";
					break;
			}
			// Redraw is held off while the column headers and edit styles change, and is turned
			// back on at the end.
			dw_2.SetRedrawOff();
			// Column headers become the type prefixed with 原 for the old value and with 新 for the
			// new one.
			dw_2.Modify("item_source_t.text='原" + ls_type + "'");
			dw_2.Modify("item_target_t.text='新" + ls_type + "'");
			// For the two dropdown types, both columns use the same child object, showing name and
			// storing code; only the target allows typing, and the child data is then loaded.
			if (ls_dddwname != string.Empty)
			{
				dw_2.Modify(string.Format("item_source.dddw.name='{0}'", ls_dddwname));
				dw_2.Modify("item_source.dddw.displaycolumn=name");
				dw_2.Modify("item_source.dddw.datacolumn=code");
				dw_2.Modify("item_source.dddw.AutoRetrieve=yes");
				dw_2.Modify(string.Format("item_target.dddw.name='{0}'", ls_dddwname));
				dw_2.Modify("item_target.dddw.displaycolumn=name");
				dw_2.Modify("item_target.dddw.datacolumn=code");
				dw_2.Modify("item_target.dddw.AutoRetrieve=yes");
				dw_2.Modify("item_target.dddw.allowedit=yes");
				dw_2.config = null;
				this.DataWindowChildLoadInfo(null, dw_2, "item_source,item_target", "server", "no", "yes");
			}
			else
			{
				// Other types get plain edit settings, and each space-separated setting is applied
				// to both columns.
				ls_columns = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes";
				foreach (string str in ls_columns.Split(new char[] { ' ' }))
				{
					if (str == string.Empty)
						continue;
					dw_2.Modify("item_source." + str);
					dw_2.Modify("item_target." + str);
				}
			}
			dw_2.config = null;
			dw_2.SetRedrawOn();
		}
		/// <summary>
		/// Picks the provider column that matches the header type and copies its value into both
		/// item columns, so the target starts as the old value; it also returns true when obj is
		/// not a record.
		/// </summary>
		public override bool SetDataWindowCommodityInfo(n_dwobject dw_target, int ai_row, object obj, bool ab_refresh = true, string as_dropcolumn = "")
		{
			string ls_type = string.Empty;
			string ls_column = string.Empty;
			string ls_text = string.Empty;
			g.xdic dic = obj as g.xdic;
			if (dic == null)
				return true;
			ls_type = (this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "type")) ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "type");

			switch (ls_type)
			{
				case "名称":
					ls_column = "name";
					break;
				case "地址":
					ls_column = "address";
					break;
				case "电话":
					ls_column = "phone";
					break;
				case "传真":
					ls_column = "fax";
					break;
				case "银行帐号":
					ls_column = "account";
					break;
				case "开户行":
					ls_column = "bank";
					break;
				case "信用等级":
					ls_column = "credit";
					break;
				case "送货方式":
					ls_column = "order_type";
					break;
			}
			ls_text = dic.GetString(ls_column);
			dw_2.SetItemString(ai_row, "item_source", ls_text);
			dw_2.SetItemString(ai_row, "item_target", ls_text);
			return true;
		}
	}
}
