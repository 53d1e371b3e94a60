/*
 * Defines the limited-time special price bill as a specialization of the price adjustment bill,
 * adding an extra grid (dw_4) beside the detail grid. The constructor registers the window's
 * configurable options, and the layout and initialization overrides place dw_4 and wire the
 * header, tree, footer and detail data windows to their objects and tables. New bills get a
 * default date range and execution type. Edits to the detail price column check the new price
 * against purchase and stock cost before accepting it, and can add linked pack or component items
 * with derived prices. Edits to dw_4 fill in its key and bookkeeping columns.
 */
using g;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	class w_bill_xstj : w_bill_adjust
	{
		public w_bill_xstj()
		{
			// Options are separated by '/' and each pairs a label with a stored value split by a
			// tab, as the YES/NO pair of the AutoTre checkbox shows.
			var appset = new List<xdic>{
				new xdic{
					{"code","DefaultExecType"},
					{"title","默认执行方式"},
					{"type","listbox"},
					{"value","覆盖执行\t覆盖执行/分时执行\t分时执行/"},
					{"default","默认执行方式"},
					{"tips","" }
				},
				new xdic{
					{"code","AutoTre"},
					{"title","单据自动复核"},
					{"type","checkbox"},
					{"text","单据自动复核"},
					{"value","单据自动复核\tYES/单据自动复核\tNO"},
					{"default","NO"},
					{"tips","慎重启用,自动复核后未及时更换价签,容易带来客诉!"}
				},
				new xdic{
					{"code","remark"},
					{"title","备注"},
					{"type","text"},
					{"value",""},
					{"default",""}
				}
			};
			(this.appconfig[this.ClassName] as xdic)["ApplicationConfig"] = appset;
		}

		public override void CreateComponent()
		{
			base.CreateComponent();
			// dw_4 sits in the same panel as the detail grid; ue_resize keeps it pinned to that
			// panel's top-right corner.
			this.splitContainer1.Panel2.Controls.Add(this.dw_4);
			this.dw_4.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.None;
			this.dw_4.Width = 300;
			this.dw_4.Height = 160;
			this.dw_4.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();
			Panel panel1 = this.CreateHButtonPanel("检索商品,批量设置", 3, 0);
			this.splitContainer1.Panel2.Controls.Add(panel1);
			// Brought to the front so the button panel is not hidden behind controls that Panel2
			// already holds.
			panel1.BringToFront();
			panel1.Location = new Point(10, 25);
		}

		protected override void ue_resize()
		{
			base.ue_resize();
			if (this.IsFormClosing)
				return;
			if (this.splitContainer1 == null)
				return;
			int iwidth = this.splitContainer1.Panel2.Width;
			// Right-aligns the 300-wide grid. For example, a panel 1000 wide puts dw_4 at x = 700.
			this.dw_4.Location = new Point(iwidth - this.dw_4.Width, 0);
		}

		public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
			// Registering dw_4 as a child window lets the base bill logic handle it together with
			// the other detail windows.
			this.dw_chi.Add(this.dw_4);
		}
		public override void ue_initializtion()
		{
			// These fields are set before the base initialization runs, so the base sees this
			// bill's code, tables and procedures.
			this.is_bill_code = "bill_060";
			this.is_bill_type = "商品限时特价单";
			// Title is the organ code minus its first two characters plus the first two characters
			// of the configured message; the organ code must be long enough or Substring throws.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			this.is_verify_proc = "up_agio_verify";
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable = "adjust_chi";
			this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			// Appended after the base call, so it extends the menu list as it stands once base
			// initialization has finished.
			this.is_MenuItems += ",m_stop,m_postpone,";
			this.is_treasurer_proc = "up_agio_treasurer";
			this.dw_1.DataWindowObject = "dw_bill_xstj_fath";
			this.dw_2.DataWindowObject = "dw_bill_xstj_chi";
			this.dw_3.DataWindowObject = "dw_bill_xstj_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_xstj_fath_tree";
			// dw_tree and dw_3 share dw_1's rows, so the header row inserted next shows in the
			// tree and the footer as well.
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
			this.dw_4.DataWindowObject = "dw_bill_xstj_acc";
			this.dw_4.is_LastColumn = "remark";
			this.dw_4.is_FirstColumn = "code";
			// Rows matching this expression, those with no code, are the ones the grid treats as
			// unfilled.
			this.dw_4.is_FindStr = "(isnull(code) or code='')";
		}

		public override string GetDataSourceTable(string dwname)
		{
			string tableName = string.Empty;
			switch (dwname)
			{
			case "dw_printnum":
				tableName = "bill_print";
				break;
			case "dw_2":
				tableName = "adjust_chi";
				break;
			case "dw_4":
				tableName = "adjust_acc";
				break;
			case "dw_balanceinfo":
				tableName = "account_prov";
				break;
			default:
				// Because initialization sets DetailTable to "adjust_chi", any unlisted window
				// name maps to the same table as dw_2.
				tableName = this.DetailTable;
				break;
			}
			return tableName;
		}

		public override bool ue_addtive()
		{
			if (!base.ue_addtive())
				return false;
			// The organ code is stored wrapped in commas, which is the same form the "moreitem"
			// picker (mapped to "organ" below) works with.
			if(this.CenterID != string.Empty)
				this.dw_1.SetItemString(this.dw_1.il_CurrentRow,"moreitem","," + SYS.organ_code + ",");
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow,"startdate",DateTime.Today);
			// A new bill runs from today through seven days later.
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow,"enddate",DateTime.Today.AddDays(7));
			if(this.GetWindowConfig("DefaultExecType","message","") == "分时执行")
				this.dw_1.SetItemString(this.dw_1.il_CurrentRow,"type","分时执行");
			return true;
		}

		public override bool ue_CheckData(int ai_state)
		{
			int ll_row = 0;
			switch (ai_state)
			{
			case 20:
				// FindRow returns the first detail row whose amount is 0, or a value not above 0
				// when none match.
				ll_row = this.dw_2.FindRow("amount=0", 1, this.dw_2.RowCount);
				if (ll_row > 0)
				{
					if (MessageBox.Show("单据未录入了最低购买，请确定继续？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
					{
						// If the user cancels, the first offending row is scrolled into view and
						// the check fails.
						this.dw_2.ScrollToRow(ll_row);
						return false;
					}
				}
				return true;
			}

			return base.ue_CheckData(ai_state);
		}		
		
		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			DateTime ld_dt = new DateTime(1900,01,01);
			DateTime ld_dt1 = new DateTime(1900,01,01);
			string ls_code = string.Empty,ls_commcode = string.Empty,ls_nature = string.Empty;
			double ll_costprice = 0;
			string ls_sql = string.Empty;
			int ll_row = 0;
			double ld_old = 0,ld_new = 0,ll_costprice1 = 0,ll_costprice2 = 0;
			string ls_msg = string.Empty,ls_tip = string.Empty,ls_filter = string.Empty;
			bool lb_first = false;
			// Both guards reject any detail edit until a header row exists and carries a bill id.
			if (this.dw_1.il_CurrentRow < 1)
			{
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}
			string ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow,"id");
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}
			ll_row = e.RowNumber;
			switch (e.ColumnName)
			{
			case "code":
				base.dw_2_ItemChanged(sender, e);
				if (e.Action == Sybase.DataWindow.ItemChangedAction.Reject)
					return;
				// A changed item code clears the values derived from the previous item.
				this.dw_2.SetItemNull(ll_row,"memp_new");
				this.dw_2.SetItemNull(ll_row,"cost_new");
				break;
			case "price_new":	//单价
				if (!double.TryParse(e.Data, out ld_new))
				{
					e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
					return;
				}
				// The typed price is rounded to two decimals. For example, "3.456" becomes 3.46.
				ld_new = Math.Round(ld_new,2);
				ld_old = this.dw_2.IsItemNull(ll_row,"price_old") ? 0 : this.dw_2.GetItemDouble(ll_row,"price_old");
				// If the edit cannot be committed, the handler returns without rejecting and
				// without refreshing.
				if (!this.dw_2.AcceptText())
					return;
				this.dw_2.SetItemDouble(ll_row,"memp_new",0);
				ls_code = this.dw_2.IsItemNull(ll_row,"code") ? string.Empty : this.dw_2.GetItemString(ll_row,"code");
				if (ls_code == string.Empty)
					break;
				ll_costprice = this.dw_2.IsItemNull(ll_row,"costprice") ? 0 : this.dw_2.GetItemDouble(ll_row,"costprice");
				ll_costprice1 = this.dw_2.IsItemNull(ll_row,"spec_costprice") ? 0 : this.dw_2.GetItemDouble(ll_row,"spec_costprice");
				ll_costprice2 = this.dw_2.IsItemNull(ll_row,"stock_costprice") ? 0 : this.dw_2.GetItemDouble(ll_row,"stock_costprice");
				ls_nature = this.dw_2.IsItemNull(ll_row,"nature") ? string.Empty : this.dw_2.GetItemString(ll_row,"nature");
				// A price above the original one only produces a warning. The value is still
				// accepted.
				if (ld_new > ld_old && ld_old > 0)
				{
					MsgBox.Show("商品特价高于商品原售价，特价将不会被执行！");
				}
				if (ll_costprice1 > 0)
					ll_costprice = ll_costprice1;
				// Cost precedence is stock_costprice, then spec_costprice, then costprice, each
				// used only when above 0. For example, costprice 5, spec 4 and stock 0 give 4.
				if (ll_costprice2 > 0)
					ll_costprice = ll_costprice2;
				// Items whose nature contains "联营" skip the below-cost check. Otherwise, going
				// below cost needs the "FV" right plus a confirmation.
				if (ls_nature.IndexOf("联营") < 0 && ll_costprice > ld_new)
				{
					if (!this.uf_pur("FV"))
					{
						MsgBox.ShowError("新售价低于商品进价,你无负毛利变价权限!");
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}

					if (MessageBox.Show("新售价低于商品进价,是否继续?",
						"提示",
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question,
						MessageBoxDefaultButton.Button1) != DialogResult.Yes)
					{
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
						return;
					}
				}
				else
				{
					// Computes the average stock cost over departments of the current branch, and
					// only when the total amount is positive. For example, a sum_cost of 120 over
					// an amount of 40 gives 3. The item code has its quotes doubled for the SQL
					// literal.
					ls_sql = string.Format(@"select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock,sys_depart 
							where cur_stock.code='{0}' and cur_stock.depart=sys_depart.code and sys_depart.branch_id='{1}' having sum(cur_stock.amount)>0 ",ls_code.Replace("'","''"),SYS.organ_code);
					ls_tip = zg.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
					if (ls_tip != string.Empty && base_function.IsNumber(ls_tip))
					{
						ll_costprice = double.Parse(ls_tip);
						if (ls_nature.IndexOf("联营") < 0 && ll_costprice > ld_new)
						{
							if (!this.uf_pur("FV"))
							{
								MsgBox.ShowError("新售价低于库存成本,你无负毛利变价权限!");
								e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
								return;
							}
							if (MessageBox.Show("新售价低于库存成本,是否继续?",
								"提示",
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Question,
								MessageBoxDefaultButton.Button1) != DialogResult.Yes)
							{
								e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
								return;
							}
						}
					}
				}
				ls_nature = this.dw_2.IsItemNull(ll_row,"nature") ? string.Empty : this.dw_2.GetItemString(ll_row,"nature");
				switch (ls_nature)
				{
				// For an assembled item, the query finds its component items and prices each at
				// the new price divided by the component amount, rounded to one decimal.
				case "组装商品":
					ls_msg = "该商品为组装商品,是否同步单盒价格?";
					ls_sql = string.Format(@"select commodity.code as code,Round({1} / commodity_chi.amount,1) as price from commodity,commodity_chi where commodity.code=commodity_chi.code and commodity_chi.id='{0}' and commodity_chi.amount > 0",ls_code.Replace("'","''"),ld_new.ToString("0.00"));
					break;
				case "单品":
					ls_msg = "该商品存在整件组合资料,是否同步整件价格?";
					// For a single item, the query finds pack items containing it whose state is
					// '正常', priced at the new price times the pack amount. For example, 2.50 × 12
					// gives 30.0.
					ls_sql = string.Format(@"select commodity_chi.id as code,round({1} * commodity_chi.amount,1) as price from commodity_chi where commodity_chi.code='{0}' and commodity_chi.amount>0 and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') ",ls_code.Replace("'","''"),ld_new.ToString("0.00"));
					break;
				}
				// IsAppCall skips this sync whenever the handler is driven by code rather than by
				// the user, including the nested call made for each added row.
				if (ls_sql != string.Empty && !this.IsAppCall)
				{
					List<xdic> datas = zg.GetSQLJSon(ls_sql) as List<xdic>;
					foreach(var item in datas)
					{
						ls_code = item.GetItem("code");
						ls_tip = item.GetItem("price");
						if (ls_code == string.Empty)
							continue;
						if (!base_function.IsNumber(ls_tip))
						{
							continue;
						}
						ld_new = double.Parse(ls_tip);
						ls_filter = string.Format("code='{0}'",ls_code);
						ll_row = this.dw_2.FindRow(ls_filter,1,this.dw_2.RowCount);
						// Items already in the detail grid are not added again.
						if (ll_row > 0)
						{
							continue;
						}
						// The user is asked only once. Answering No stops adding any further
						// items.
						if (!lb_first)
						{
							if (MessageBox.Show(ls_msg,
								"提示",
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Question,
								MessageBoxDefaultButton.Button1)!= DialogResult.Yes)
							{
								break;
							}
							lb_first = true;
						}
						ll_row = this.dw_2.InsertRow(0);
						IsAppCall = true;
						this.dw_2.SetItemString(ll_row,"code",ls_code);
						Sybase.DataWindow.ItemChangedEventArgs ex = new Sybase.DataWindow.ItemChangedEventArgs(ll_row,"code",ls_code,4);
						// Runs the "code" branch for the new row so it gets the same item handling
						// as a typed code. The derived price is written afterwards so this
						// handling cannot overwrite it.
						dw_2_ItemChanged(sender,ex);
						IsAppCall = false;
						this.dw_2.SetItemDouble(ll_row,"price_new",ld_new);
						this.dw_2.SetItemDouble(ll_row,"memp_new",ld_new);
					}
				}
				break;
			default:
				base.dw_2_ItemChanged(sender, e);
				break;
			}
			this.ue_refresh();
			
		}
		
		public override void ue_DataWindowButtonClicked()
		{
			this.ue_DataWindowButtonClicked("organ");
		}

		public override string GetButtonClickType(string as_name)
		{
			switch(as_name)
			{
			case "vip_type":
				as_name = "vip_type";
				break;
			case "moreitem":
				// The "moreitem" column opens the organ picker; any name not listed is returned
				// unchanged.
				as_name = "organ";
				break;
			}
			return as_name;
		}

		public override string GetWindowOptionEx(string as_type)
		{
			string ls_option = string.Empty;
			// Unless DefaultNewPrice is "YES", the option string sets price_new to null. When it
			// is "YES", the string is empty.
			if(this.GetWindowConfig("DefaultNewPrice","message","") != "YES")
				ls_option = "'price_new':null";
			return ls_option;
		}

		public override void dw_4_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			string code = string.Empty;
			List<string > values = new List<string>();
			string barcode = string.Empty;
			string kd = string.Empty;
			double nd = 0;
			int ll_row = 0;
			if (this.dw_1.il_CurrentRow < 1)
			{
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}
			string ls_id = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow,"id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow,"id");
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = Sybase.DataWindow.ItemChangedAction.Reject;
				return;
			}
			switch(e.ColumnName)
			{
			case "item_source":
			case "amount":
			case "price":
			case "costprice":
			case "remark":
			case "code":
				code = this.dw_4.IsItemNull(e.RowNumber,"code") ? string.Empty : this.dw_4.GetItemString(e.RowNumber,"code");
				if (code == string.Empty)
				{
					// A missing row code becomes the highest existing code plus one, padded to
					// three digits. For example, "007" gives "008", and an empty grid gives "001".
					// A non-numeric maximum makes int.Parse throw.
					code = this.dw_4.GetColumnMaxvalue("code");
					if (code == string.Empty)
						code = "001";
					else
						code = (int.Parse(code) + 1).ToString("000");
					this.dw_4.SetItemString(e.RowNumber,"code",code);
				}
				ll_row = e.RowNumber;
				// Each edited row is tied to the current bill id. The optional columns below are
				// filled only if the data window defines them.
				this.dw_4.SetItemString(ll_row,"id",ls_id);
				if (this.dw_4.DataWindowColumnExists("corpid"))
					this.dw_4.SetItemString(ll_row,"corpid",SYS.corpid);
				if(this.dw_4.DataWindowColumnExists("nd"))
				{
					nd = this.dw_4.IsItemNull(ll_row,"nd") ? 0 : this.dw_4.GetItemDouble(ll_row,"nd");
					if (nd <= 0)
					{
						// A missing or non-positive nd becomes the row number times 100. For
						// example, row 3 gets 300. TICK below follows the same rule.
						nd = ll_row * 100;
						this.dw_4.SetItemDouble(ll_row,"nd",nd);
					}
				}
				if(this.dw_4.DataWindowColumnExists("kd"))
				{
					kd = this.dw_4.IsItemNull(ll_row,"kd") ? string.Empty : this.dw_4.GetItemString(ll_row,"kd");
					if (kd == string.Empty)
						this.dw_4.SetItemString(ll_row,"kd",Guid.NewGuid().ToString().ToLower());
				}
				if(this.dw_4.DataWindowColumnExists("TICK"))
				{
					nd = this.dw_4.IsItemNull(ll_row,"TICK") ? 0 : this.dw_4.GetItemDouble(ll_row,"TICK");
					if (nd <= 0)
					{
						nd = ll_row * 100;
						this.dw_4.SetItemDouble(ll_row,"TICK",nd);
					}
				}
				break;
			default:
				base.dw_4_ItemChanged(sender, e);
				break;
			}
			this.ue_refresh();
		}
	}
}
