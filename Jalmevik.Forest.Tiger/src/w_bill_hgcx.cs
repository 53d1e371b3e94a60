/*
 * Runs an exchange-purchase promotion bill form on top of w_bill_adjust. It adds a fourth
 * DataWindow, dw_4, which is a conditions grid pinned to the right edge of the split container's
 * second panel. Initialization binds the header, detail, footer and tree DataWindows and shares
 * header data with the tree and footer, so a tree row number is also a dw_1 row number. Changing
 * the header's condition type restyles dw_4's code column, and is_type caches the last applied
 * type. Edits in dw_2 and dw_4 are rejected until the current header row has an id; accepted edits
 * then stamp that id onto the row and refresh the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// 商品换购促销单
	/// </summary>
	internal class w_bill_hgcx : w_bill_adjust
	{
		//条件类型which的临时变量，为了去除不必要的修改动作
		string is_type = string.Empty;

		/// <summary>
		/// Sets control-panel defaults under this class's appconfig entry: an auto-review checkbox
		/// defaulting to NO, and a free-text remark. The entry must be a g.xdic, because the as
		/// cast otherwise yields null and the indexer throws.
		/// </summary>
		public w_bill_hgcx()
		{
			//控制面板的默认参数
			(appconfig[ClassName] as g.xdic)["ApplicationConfig"] = new List<g.xdic> {
				new g.xdic("code","AutoTre","title","单据自动复核","type","checkbox","text","单据自动复核","value","单据自动复核\tYES/单据自动复核\tNO","default","NO","tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"),
				new g.xdic("code","remark","title","备注","type","text","value","","default","")
			};
		}

		public override void CreateComponent()
		{
			base.CreateComponent();
			//由付表的右边菜单区域
			this.splitContainer1.Panel2.Controls.Add(this.dw_4);
			this.dw_4.BorderStyle = DataWindowBorderStyle.None;
			this.dw_4.Width = 300;
			this.dw_4.Height = 160;
			this.dw_4.ScrollBars = DataWindowScrollBars.Always;
		}

		/// <summary>
		/// 界面大小变化时
		/// </summary>
		protected override void ue_resize()
		{
			base.ue_resize();
			if (this.IsFormClosing) return;
			if (splitContainer1 == null) return;
			// For example, a Panel2 width of 900 puts dw_4 at x = 600, y = 0; a panel narrower
			// than 300 gives a negative x.
			int borderWidth = splitContainer1.Panel2.Width;
			//设置其在由付表的右边菜单区域
			this.dw_4.Location = new Point(borderWidth - this.dw_4.Width, 0);		
		}

		public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
			// Registers dw_4 in dw_chi after the base has filled the list, so dw_4 is handled with
			// the other detail DataWindows.
			this.dw_chi.Add(this.dw_4);
		}

		//自定义的条件
		public override void ue_initializtion()
		{
			// These names and tables are set before base.ue_initializtion runs, so the base call
			// sees them.
			this.is_bill_code = "bill_075";
			this.is_bill_type = "商品换购促销单";
			// The title is the store code from its third character on, plus the first two
			// characters of the bill's configured message. A string shorter than the index used
			// contributes only the characters it has.
			this.is_bill_title = (SYS.organ_code.Length > 2 ? SYS.organ_code.Substring(2) : string.Empty) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message",""), 2);
			this.is_verify_proc = "up_hgcx_verify";
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable = "adjust_chi";
			this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			// Appended after the base call so the base's comma-delimited menu list is extended
			// rather than replaced.
			this.is_MenuItems += ",m_stop,m_postpone,";
			this.is_treasurer_proc = "up_hgcx_treasurer";
			this.dw_1.DataWindowObject = "dw_bill_hgcx_fath"; 
			this.dw_2.DataWindowObject = "dw_bill_hgcx_chi";
			this.dw_3.DataWindowObject = "dw_bill_hgcx_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_hgcx_fath_tree";
			//共享
			this.dw_1.ShareData(this.dw_tree);
			//共享
			this.dw_1.ShareData(this.dw_3);
			//初始化第一数据加载
			this.dw_1.InsertRow(0);
			//加载付表的右边菜单区域
			this.dw_4.DataWindowObject = "dw_bill_hgcx_acc"; 
			dw_4.is_LastColumn = "remark";
			dw_4.is_FirstColumn = "code";
			// Filter that matches dw_4 rows whose code is null or empty.
			dw_4.is_FindStr = "(isnull(code) or code='')";
		}

		public override bool ue_addtive()
		{
			string ls_organ = string.Empty;
			//主键按键
			if (!base.ue_addtive()) return false;
			ls_organ = this.UserInfo.GetString("organ");
			// Falls back to the organization list only when a center id exists and the user has no
			// organ of its own.
			if (this.OrganInfo.GetString("centerid") != string.Empty && ls_organ == string.Empty) ls_organ = this.OrganInfo.GetString("OrganList");
			// Wraps the list in commas, so "A01,A02" becomes ",A01,A02,". A list already starting
			// with a comma, such as ",A01", becomes ",,A01," and the Replace reduces it to
			// ",A01,".
			if (ls_organ != string.Empty)  ls_organ = ("," + ls_organ + ",").Replace(",,",",");
	
			this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "moreitem", ls_organ);
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "startdate", System.DateTime.Today);
			// A new bill runs from today through seven days ahead.
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "enddate", System.DateTime.Today.AddDays(7));
			return true;
		}

		/// <summary>
		/// 获得DataWindowObject的表名
		/// </summary>
		public override string GetDataSourceTable(string dwname)
		{
			// Maps a DataWindow name to its table. Any other name, dw_1 included, falls back to
			// DetailTable, which initialization sets to "adjust_chi".
			string ls_table = string.Empty;
			switch (dwname)
			{
				case "dw_printnum":
					ls_table = "bill_print";
					break;
				case "dw_2":
					ls_table = "adjust_chi";
					break;
				case "dw_4":
					ls_table = "adjust_acc";
					break;
				case "dw_balanceinfo":
					ls_table = "account_prov";
					break;
				default:
					ls_table = this.DetailTable;
					break;
			}
			return ls_table;
		}
		//必输性检查
		public override bool ue_CheckData(int ai_state)
		{
			int i;
			i = ai_state;
			// Required-field checks are entirely those of the base class.
			return base.ue_CheckData(ai_state);
		}

		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			DateTime ld_start = new DateTime(1900, 1, 1);
			DateTime ld_end = new DateTime(1900, 1, 1);
			string ls_sql = string.Empty;
			string ls_code = string.Empty;
			string ls_provide = string.Empty;
			double ll_cost = 0.0;
			string ls_id = String.Empty;

			// With no current header row there is nothing to attach the detail row to, so the edit
			// is rejected.
			if (this.dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}

			ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			switch (e.ColumnName)
			{
				case "code":
                    // The base handler validates the code first; if it rejects the code, none of
                    // the row filling below happens.
                    base.dw_2_ItemChanged(sender, e);
                    if (e.Action == ItemChangedAction.Reject) return;

					// Null dates default to start 1901-01-01 and end 1900-01-01. A null end date
					// therefore always fails the end >= start test below and skips the cost
					// lookup, and so do two null dates.
					ld_start = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "startdate") ? new System.DateTime(1901, 1, 1) : this.dw_1.GetItemDateTime(this.dw_1.il_CurrentRow, "startdate");
					ld_end = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "enddate") ? new System.DateTime(1900, 1, 1) : this.dw_1.GetItemDateTime(this.dw_1.il_CurrentRow, "enddate");

					// The event result is set to RejectAndAllowFocusChange while the row itself is
					// filled through the SetItem calls that follow.
					e.Action = ItemChangedAction.RejectAndAllowFocusChange;
					this.dw_2.SetItemString(e.RowNumber, "corpid", SYS.corpid);
					this.dw_2.SetItemString(e.RowNumber, "id", ls_id);
					// Commits the pending edit before the old prices are read.
					this.dw_2.AcceptText();
					double ll_type = this.dw_2.GetItemDouble(e.RowNumber, "price_old");
					// Clears the new price, discount and new member price so they must be entered
					// again for the newly chosen item.
					this.dw_2.SetItemNull(e.RowNumber, "price_new");
					this.dw_2.SetItemNull(e.RowNumber, "agio");
					ll_type = this.dw_2.GetItemDouble(e.RowNumber, "memp_old");
					this.dw_2.SetItemNull(e.RowNumber, "memp_new");
					//加载所有的与该商品的价签绑定的所有供应商成本
					ls_code = this.dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "code");
					if (ld_end >= ld_start && ls_code != string.Empty)
					{
						// Doubles backslashes and single quotes for the SQL literal, so a'b
						// becomes a''b.
						string ls_code_sql = ls_code.Replace("\\", "\\\\").Replace("'", "''");
						// Fetches the single lowest positive special cost price for this code and
						// store whose period has not ended and starts within the next five days.
						ls_sql = string.Format("select provider ,spec_costprice from specicost_info where startdate<=date_add(now(),interval 5 day) and enddate>=date_format(now(),'%Y-%m-%d') and enddate>=startdate and code='{0}' and organ='{1}' and spec_costprice > 0 order by spec_costprice asc limit 1", ls_code_sql, SYS.organ_code);
						var list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
						if (list.Count > 0)
						{
							ls_provide = ForestJson.GetItem(list[0], "provider");
							// A row with an empty provider leaves cost_new as it was.
							if (ls_provide != string.Empty)
							{
								this.dw_2.SetItemString(e.RowNumber, "provider", ls_provide);
                                ll_cost = ForestJson.GetItemDouble(list[0], "spec_costprice");
                                this.dw_2.SetItemDouble(e.RowNumber, "cost_new", ll_cost);
							}
						}
						else
						{
							this.dw_2.SetItemNull(e.RowNumber, "cost_new");
						}
					}
					else
					{
						this.dw_2.SetItemNull(e.RowNumber, "cost_new");
					}
					break;
				default:
					base.dw_2_ItemChanged(sender, e);
					break;
			}
			// Runs after any accepted change, including columns handled only by the base.
			ue_refresh();
		}

		#region 特殊处理的按键
		/// <summary>
		/// 按键时的额外的处理,适当的返回类型
		/// </summary>
		public override void  ue_DataWindowButtonClicked()
		{
			// The button is always handled as the "organ" type.
			base.ue_DataWindowButtonClicked("organ");
		}

		/// <summary>
		/// 获得当前点击的类型
		/// </summary>
		/// <param name="as_name">修改的DW的列名</param>
		/// <returns></returns>
		public override string GetButtonClickType(string as_name)
		{
			// Maps column names to lookup types: type becomes vip_type, moreitem becomes organ,
			// and any other name is returned unchanged.
			switch (as_name)
			{
				case "type":
					as_name = "vip_type";
					break;
				case "moreitem":
					as_name = "organ";
					break;
			}
			return as_name;
		}
		#endregion

		#region 定制条件的修改 控制明细表的显示详情 0006410: 商品换购促销单 - “优惠条件” 有数时，让 “条件类型” 对应 品类/属性/供应商
        /// <summary>
        /// 当树上的行改变时
        /// </summary>
        public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
        {
            string ls_type = string.Empty;
            base.dw_tree_RowFocusChanged(sender, e);
            if (e.RowNumber <= 0) return;
            if (this.dw_1.RowCount <= 0) return;
            // Because dw_1 shares its data with dw_tree, the tree's row number reads the same
            // header row in dw_1.
            ls_type = this.dw_1.IsItemNull(e.RowNumber, "type") ? string.Empty : dw_1.GetItemString(e.RowNumber, "type");
            ModifyChildStyle(ls_type);
        }

        public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            base.dw_1_ItemChanged(sender, e);
            if (e.Action == ItemChangedAction.Reject) return;
            switch (e.ColumnName)
            {
                case "type":
                    // Commits the edit, then passes the new text in e.Data to ModifyChildStyle.
                    dw_1.AcceptText();
                    //修改附表的样式
                    ModifyChildStyle(e.Data);
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the type is unchanged or empty, and an empty type does not reset the
        /// cache. The cache is updated before the dw_4 object check, so if dw_4 has no object yet,
        /// that type counts as applied.
        /// </summary>
        public void ModifyChildStyle(string ls_type)
        {
            string ls_style = string.Empty;
            string[] ls_styles = new string[] { }; 
            string ls_message = string.Empty;
            //类别变化时才处理
            if (ls_type == is_type) return;
            if (ls_type == string.Empty) return;
            //仅仅控制风格
            is_type = ls_type;
            // "类别" selects the category dropdown and "供应商" the provider dropdown. Any other type
            // gets a plain edit box.
            switch (ls_type)
            {
                case "类别":
                    ls_style = "d_dddw_comm_sort";
                    break;
                case "供应商":
                    ls_style = "d_dddw_provider";
                    break;
                default:
                    break;
            }
            if (dw_4.DataWindowObject == string.Empty) return; 
            // Redraw stays off through all the Modify calls and is switched back on at the end.
            dw_4.SetRedrawOff();
            if (ls_style != string.Empty)
            {
                // Makes code a dropdown that shows name, stores code, retrieves automatically and
                // accepts typed input.
                this.dw_4.Modify(string.Format("code.dddw.name='{0}'", ls_style));
                this.dw_4.Modify("code.dddw.displaycolumn=name");
                this.dw_4.Modify("code.dddw.datacolumn=code");
                this.dw_4.Modify("code.dddw.AutoRetrieve=yes");
                this.dw_4.Modify("code.dddw.allowedit=yes");
                dw_4.config = null ;
				DataWindowChildLoadInfo(null,this.dw_4, "code", "server","no","yes");
            }
            else
            {
                // Splits the plain-edit settings on spaces; the empty check skips any blank
                // pieces.
                ls_styles = "edit.limit=0 edit.case=any edit.focusrectangle=no edit.autoselect=yes".Split(' ');
                foreach (string ls_m in ls_styles)
                {
                    if (ls_m == string.Empty) continue; 
                    this.dw_4.Modify("code." + ls_m);
                }
            }
            // config is cleared on both paths before redraw resumes.
            dw_4.config = null ;
            dw_4.SetRedrawOn();
        }
        #endregion

		#region 数据控制
		/// <summary>
		/// 当附加表的值改变时
		/// </summary>
		public override void dw_4_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_code = string.Empty;
			System.Collections.Generic.List<string> ls_code_list = new List<string>();
			string ls_centerid = string.Empty;
			string ls_id = string.Empty;
			double ld_nd = 0;
			int i = 0;

			// Uses the same header-row and id guards as dw_2_ItemChanged.
			if (this.dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}

			ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			// Any of these columns triggers defaulting of the row's keys; all other columns go to
			// the base handler.
			switch (e.ColumnName)
			{
				case "amount":
				case "price":
				case "costprice":
				case "remark":
				case "code":
				case "state":
					ls_code = this.dw_4.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_4.GetItemString(e.RowNumber, "code");
					if (ls_code == string.Empty)
					{
						// Takes the largest code already in dw_4 as the base for a new code.
						ls_code = this.dw_4.GetColumnMaxvalue("code");
						if (ls_code == string.Empty)
						{
							ls_code = "001";
						}
						else
						{
							// Condition codes are three-digit and zero-padded. An empty column
							// starts at "001", otherwise the next code is max + 1, so "007" gives
							// "008". A non-numeric max (a category or supplier code) leaves the code
							// to be chosen. Past "999" the code grows to four digits, such as "1000".
							ls_code = int.TryParse(ls_code, out i) ? (i + 1).ToString("000") : string.Empty;
						}
						this.dw_4.SetItemString(e.RowNumber, "code", ls_code);
					}
					// i is reused here as the edited row number.
					i = e.RowNumber;
					this.dw_4.SetItemString(i, "id", ls_id);
					if (this.dw_4.DataWindowColumnExists("corpid")) this.dw_4.SetItemString(i, "corpid", SYS.corpid);
					if (this.dw_4.DataWindowColumnExists("nd"))
					{
						ld_nd = this.dw_4.IsItemNull(i, "nd") ? 0 : this.dw_4.GetItemDouble(i, "nd");
						if (ld_nd <= 0)
						{
							// A missing or non-positive nd defaults to row × 100, so row 3 gets
							// 300.
							ld_nd = i * 100;
							this.dw_4.SetItemDouble(i, "nd", ld_nd);
						}
					}
					if (this.dw_4.DataWindowColumnExists("kd"))
					{
						ls_centerid = this.dw_4.IsItemNull(i, "kd") ? string.Empty : this.dw_4.GetItemString(i, "kd");
						// An empty kd gets a new lowercase GUID.
						if (ls_centerid == string.Empty) this.dw_4.SetItemString(i, "kd", Guid.NewGuid().ToString().ToLower());
					}
					if (this.dw_4.DataWindowColumnExists("TICK"))
					{
						ld_nd = this.dw_4.IsItemNull(i, "TICK") ? 0 : this.dw_4.GetItemDouble(i, "TICK");
						if (ld_nd <= 0)
						{
							// TICK is defaulted the same way as nd, to row × 100.
							ld_nd = i * 100;
							this.dw_4.SetItemDouble(i, "TICK", ld_nd);
						}
					}
					break;
				default:
					base.dw_4_ItemChanged(sender, e);
					break;
			}
			ue_refresh();
		}
		#endregion
	}
}
