/*
 * Maintains fee-item rows of the code_list table in a DataWindow grid, built on the
 * w_basic_zgreport base window. Initialization binds dw_report to the dw_feeitem_set object and
 * sets its search and key columns. A three-way radio box filters the loaded rows by class 55 or 56
 * and chooses the class stamped onto newly added rows. Editing menus are offered only when
 * CenterID is empty; otherwise they are removed and import is refused. Quick-search text becomes a
 * code-prefix or name-substring condition.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using Sybase.DataWindow;
	using System.Windows.Forms;
	using System.Drawing;
	
	internal class w_feeitem_set : w_basic_zgreport
	{
		/// <summary>
		/// Class code written into new rows by ue_addtive; choosing 全部 resets it to 55, so rows
		/// added under "all" are still class 55.
		/// </summary>
		public string is_class = "55";
		public w_feeitem_set()
		{
			is_sql_where = "   and 1=1             ";

            // Import is not in the removal list, so with a CenterID set, ue_import itself returns
            // false instead.
            if (CenterID == string.Empty)
            {
                is_MenuItems += ",m_new,m_save,m_import,m_delete,m_close,";
            }
            else
            {
                RemoveMenuItems += ",m_new,m_save,m_delete,";
            }
		}

		/// <summary>
		/// 设置窗口外观，增加查询方式选项
		/// </summary>
		public override void SetFormLayout()
		{
			base.SetFormLayout ();
            GroupBox box1 = CreateHRedioBox("全部,供应商费用,经营费用", "全部", 10,"");
			panel1.Controls.Add(box1);
			// Sits 20 pixels right of QuickBox and is centred vertically, e.g. panel height 40 and
			// box height 30 give y = 5.
			box1.Location = new Point(QuickBox.Right+20, (panel1.Height-box1.Height)/2);
            box1.Text = "查询方式";
		}
		/// <summary>
		/// 重载修改
		/// </summary>
		/// <returns></returns>
		public override bool ue_addtive ()
		{
			bool lb_ret = false;
			int ll_item = 0;
            string ls_msg = string.Empty;

			// The uf_pur "A" check runs before anything else; on failure its message is shown only
			// when non-empty, and no row is added.
			lb_ret = uf_pur("A", ref ls_msg);
            if (!lb_ret)
            {
                if (ls_msg != string.Empty) MessageBox.Show(ls_msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

			if (GetReadOnly())
				return false;
            lb_ret = base.ue_addtive() ;
			dw_report.Modify("datawindow.Readonly='no'");
			//设置默认值
            ll_item = dw_report.FindRow("isnull(code) or code=''", 1, dw_report.RowCount);
            if (ll_item > 0)
            {
                dw_report.ScrollToRow(ll_item);
                dw_report.SetItemString(ll_item, "class", is_class);
                dw_report.SetColumn("code");
            }
            return lb_ret;
        }

		/// <summary>
		/// 设置菜单
		/// </summary>
		/// <returns></returns>
		public override bool ue_showMenu()
		{
            if (GetReadOnly()) RemoveMenu("m_new,m_addtive,m_save,m_delete");
			return base.ue_showMenu ();
		}
		/// <summary>
		/// 设定查询条件
		/// </summary>
		public override void ue_initializtion()
		{
			// Rows whose code is empty are excluded from the loaded data.
			is_sql_where = " and code_list.code<>'' ";
			DSTable = "code_list";
			base.ue_initializtion ();
			dw_report.LibraryList = is_LibraryList;
			dw_report.DataWindowObject = "dw_feeitem_set";
			// Same blank-row condition that ue_addtive passes to FindRow.
			dw_report.is_FindStr = "(isnull(code) or code='')";
			dw_report.is_FirstColumn = "code";
			dw_report.is_Primary = "code";
		}
		/// <summary>
		/// 重载刷新
		/// </summary>
		/// <returns></returns>
		public override bool ue_refresh()
		{
			if (!base.ue_refresh ())
				return false;
			dw_report.Modify("datawindow.Readonly='no'");

			return true;
		}
		/// <summary>
		/// 重载数据改变事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public override void dw_report_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			ue_setMenu ("m_save", "enabled", "true");
		}
		/// <summary>
		/// 导入excel
		/// </summary>
		/// <returns></returns>
		public override bool ue_import()
		{
            if (CenterID != string.Empty) return false;
			ue_import(dw_report,"","");
			return true;
		}
		/// <summary>
		/// 重载保存更新
		/// </summary>
		/// <returns></returns>
		public override bool ue_save()
		{
			if (!base.ue_save ())
				return false;
            dw_report.SetColumn("name");
			return true;
		}
      /// <summary>
      /// 重写合法性校验
      /// </summary>
      /// <param name="ai_state"></param>
      /// <returns></returns>
		public override bool ue_CheckData(int ai_state)
		{
			string ls_corpid = string.Empty;
			if (!base.ue_CheckData(ai_state))
				return false;
			switch (ai_state)
			{
				// For state 1, rows the grid treats as empty are deleted first, then every
				// remaining row gets a corpid.
				case 1:
					//删除无效行
					dw_report.DeleteEmptyRow("");
					//检查公司ID字段，通用部分
					for(int i=1;i<=dw_report.RowCount;i++)
					{
						// A null corpid is read as empty, so both null and blank values receive
						// SYS.corpid.
						ls_corpid = dw_report.IsItemNull (i, "corpid")?string.Empty:dw_report.GetItemString (i, "corpid");
                        if (ls_corpid == string.Empty) dw_report.SetItemString(i, "corpid", SYS.corpid);
					}
					break;
				default:
					break;
            }
            return true;
		}

        /// <summary>
        /// 商品比对条件
        /// </summary>
        /// <param name="zg1"></param>
        /// <param name="as_info"></param>
        /// <param name="as_barcode"></param>
        /// <param name="ab_choose"></param>
        /// <param name="as_errmsg"></param>
        /// <returns></returns>
        public override string GetCommodityQueryString(IForestConnection zg1, string as_info, ref string as_barcode, ref bool ab_choose, ref string as_errmsg)
        {
            string ls_sql = string.Empty;
            string ls_commodity = string.Empty;
            string ls_submit_sql = string.Empty;
            // ab_choose is always reset to false; as_barcode and as_errmsg are left unchanged.
            ab_choose = false;
            as_info = as_info.Trim();
            if (as_info == string.Empty)
            {
                ls_submit_sql = " and 1=1 ";
            }
            else ls_submit_sql = string.Format(" and (code_list.code like '{0}%' or code_list.name like '%{0}%') ", as_info.Replace("'", "''"));
            return ls_submit_sql;
        }
        public override void radio_CheckedChanged(object sender, EventArgs e)
        {
            string ls_checktext = string.Empty;
            string ls_filter = string.Empty;
            // Switching options also raises this event for the button being unchecked; only the
            // newly checked button continues.
            if (!(sender as RadioButton).Checked) return;
            ls_checktext = (sender as RadioButton).Text;
            switch (ls_checktext)
            {
                case "供应商费用":
                    ls_filter = "class='55'";
                    is_class = "55";
                    break;
                case "经营费用":
                    ls_filter = "class='56'";
                    is_class = "56";
                    break;
                case "全部":
                default:
                    is_class = "55";
                    ls_filter = "";
                    break;
            }
            dw_report.SetRedrawOff();
            // The filter acts on rows already in the grid, and an empty filter string shows all of
            // them again.
            dw_report.SetFilter(ls_filter);
            dw_report.Filter();
            dw_report.SetRedrawOn();
        }
	}
}
