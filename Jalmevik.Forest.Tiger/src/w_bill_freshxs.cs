/*
 * A bill window for time-slot rules on fresh goods, built on w_bill_adjust. The constructor
 * registers two window settings, and ue_initializtion binds the bill code, tables, stored
 * procedures and DataWindow objects. CreateComponent, SetFormLayout and ue_resize keep dw_4, the
 * slot grid, pinned to the right of the lower panel. When a new bill is added, ue_addtive fills
 * dw_4 with one row per configured hour offset. dw_2_ItemChanged checks new prices against cost
 * and can add linked pack or unit items, and dw_4_ItemChanged numbers slot rows and fills their
 * keys; both reject edits until the head row has an id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace Jalmevik.Forest.Tiger
{
	using static Jalmevik.Forest.Tiger.Program;
	using Sybase.DataWindow;
	/// <summary>
	/// dw_1, dw_2, dw_3, dw_4, dw_tree, dw_chi and splitContainer1 are not declared here and come
	/// from w_bill_adjust; this class only rebinds and extends them.
	/// </summary>
	class w_bill_freshxs:w_bill_adjust
	{
		/// <summary>
		/// Replaces the window's config list under ClassName with two entries, each a flat
		/// key/value array. appconfig[ClassName] must already hold a g.xdic, or the cast yields
		/// null and the indexer throws. The default "3,4,6,8" of freshxs_message is the list
		/// ue_addtive reads as hour offsets.
		/// </summary>
		public w_bill_freshxs()//构造
		{
			List<g.xdic> jo = new List<g.xdic>();
			jo.Add(new g.xdic(new object[] { "code", "freshxs_message", "title", "时段设置", "type", "text", "value", "", "default", "3,4,6,8" }));
			jo.Add(new g.xdic(new object[] { "code", "remark", "title", "备注", "type", "text", "value", "", "default", "" }));
			(appconfig[ClassName] as g.xdic)["ApplicationConfig"] = jo;
		}


		public override void CreateComponent()
		{
			base.CreateComponent();
			// dw_4 is added to the lower panel and brought to the front so it lies over the right
			// 300 pixels of the head area; ue_resize later sets its left edge.
			this.splitContainer1.Panel2.Controls.Add(this.dw_4);
			this.dw_4.Visible = true;
			this.dw_4.BringToFront();
			this.dw_4.BorderStyle = DataWindowBorderStyle.None;
			this.dw_4.Width = 300;
			this.dw_1.Padding = new Padding(0, 0, this.dw_4.Width, 0); // the head's grid ends where dw_4 begins
			// With a fixed height of 160 and both scrollbars, extra slot rows scroll inside the
			// box instead of growing it.
			this.dw_4.Height = 160;
			this.dw_4.ScrollBars = DataWindowScrollBars.RightAndBottom;
		}
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			Panel dwp;
			// The two-caption button panel goes into the same lower panel as dw_4 and is brought
			// to the front at (10,25) so other controls do not cover it.
			dwp = CreateHButtonPanel("检索商品,批量设置", 3, 0);
			this.splitContainer1.Panel2.Controls.Add(dwp);
			dwp.BringToFront();
			dwp.Location = new System.Drawing.Point(10, 25);
		}
		protected override void ue_resize()
		{
			base.ue_resize();
			// Resize can run while the form is closing or before splitContainer1 is set, so both
			// cases return early.
			if (this.IsFormClosing)
				return;
			if (this.splitContainer1 == null)
				return;
			int w = this.splitContainer1.Panel2.Width;
			// Pins dw_4 to the right edge, e.g. a panel width of 1000 puts it at x=700, matching
			// the right padding reserved on dw_1.
			this.dw_4.Location = new System.Drawing.Point(w - this.dw_4.Width, 0);
		}

		public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
			this.dw_chi.Add(this.dw_4);
		}

		public override void ue_initializtion()
		{
			// Bill code, tables and query window are set before base.ue_initializtion, and menu
			// items, treasurer procedure and DataWindow objects after it; += keeps the base menu
			// string and appends two items.
			this.is_bill_code = "bill_255";
			this.is_bill_type = "生鲜分时段规则";
			// Takes the organ code from its third character on and the first two characters of the
			// bill message; Substring throws if the organ code is shorter than 2, and a message
			// shorter than 2 is used whole.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			this.is_verify_proc = "up_freshxs_verify";
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable = "adjust_chi";
			this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();
			this.is_MenuItems += ",m_stop,m_postpone,";
			this.is_treasurer_proc = "up_freshxs_treasurer";
			this.dw_1.DataWindowObject = "dw_bill_freshxs_fath";
			this.dw_2.DataWindowObject = "dw_bill_freshxs_chi";
			this.dw_3.DataWindowObject = "dw_bill_freshxs_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_freshxs_fath_tree";
			// dw_tree and dw_3 share dw_1's rows, so the single empty head row inserted next shows
			// in all three.
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
			this.dw_4.DataWindowObject = "dw_bill_freshxs_acc";
			this.dw_4.is_LastColumn = "remark";
			this.dw_4.is_FirstColumn = "code";
			// The find string matches rows whose code is null or empty, the same test ue_addtive
			// uses to reuse blank slot rows.
			this.dw_4.is_FindStr = "(isnull(code) or code='')";
		}
		/// <summary>
		/// Maps a DataWindow name to its table; any name not listed, dw_1 included, falls back to
		/// DetailTable, which is adjust_chi like dw_2.
		/// </summary>
		public override string GetDataSourceTable(string dwname)
		{
			string ls_tb = string.Empty;
			switch (dwname)
			{
				case "dw_printnum":
					ls_tb = "bill_print";
					break;
				case "dw_2":
					ls_tb = "adjust_chi";
					break;
				case "dw_4":
					ls_tb = "adjust_acc";
					break;
				case "dw_balanceinfo":
					ls_tb = "account_prov";
					break;
				default:
					ls_tb = this.DetailTable;
					break;
			}
			return ls_tb;
		}

		public override bool ue_addtive()
		{
			string ls_message = string.Empty;
			System.DateTime ldt = System.DateTime.Now;
			int li_row = 0;
			decimal nd = 0;
			string kd = string.Empty;
			// The base add must succeed first; on false nothing here is written.
			if (!base.ue_addtive())
				return false;
			// moreitem gets the organ code wrapped in commas, e.g. ",0123,", only when CenterID is
			// non-empty.
			if (this.CenterID != string.Empty) this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "moreitem", "," + SYS.organ_code + ",");

			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "startdate", System.DateTime.Today);
			this.dw_1.SetItemDateTime(this.dw_1.il_CurrentRow, "enddate", System.DateTime.Today.AddDays(7));
			if (this.GetWindowConfig("DefaultExecType", "message", "") == "分时执行") this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "type", "分时执行");
			ls_message = this.GetWindowConfig("", "freshxs_message", "message", "");
			// Each non-numeric entry is skipped. With "3,4,6,8" at 09:15, the first row gets code
			// "0001", amount 3, item_source 12:15 and item_target 23:59:59 today; the other
			// entries follow in the same way.
			foreach (string item in ls_message.Split(','))
			{
				if (!base_function.IsNumber(item.Trim()))
					continue;
				System.DateTime ld = ldt.AddHours(Int32.Parse(item));
				// An existing blank-code row is filled before a new row is appended, so repeated
				// adds reuse empty rows.
				li_row = this.dw_4.FindRow("code='' or isnull(code)", 1, this.dw_4.RowCount);
				if (!(li_row > 0))
					li_row = this.dw_4.InsertRow(0);
				this.dw_4.SetItemString(li_row, "corpid", SYS.corpid);
				this.dw_4.SetItemString(li_row, "id", this.is_billid);
				this.dw_4.SetItemString(li_row, "code", li_row.ToString().PadLeft(4, '0'));
				this.dw_4.SetItemDecimal(li_row, "amount", decimal.Parse(item));
				this.dw_4.SetItemTime(li_row, "item_source", ld);			
				this.dw_4.SetItemTime(li_row, "item_target", System.DateTime.Today.AddDays(1).AddSeconds(-1));
				// nd, kd and TICK are set only when the column exists and holds no positive or
				// non-empty value; nd and TICK become row×100 (row 3 gives 300) and kd becomes a
				// lowercase GUID.
				if (this.dw_4.DataWindowColumnExists("nd"))
				{
					nd = this.dw_4.IsItemNull(li_row, "nd") ? 0 : this.dw_4.GetItemDecimal(li_row, "nd");
					if (nd <= 0)
					{
						nd = li_row * 100;
						this.dw_4.SetItemDecimal(li_row, "nd", nd);
					}
				}
				if (this.dw_4.DataWindowColumnExists("kd"))
				{
					kd = this.dw_4.IsItemNull(li_row, "kd") ? string.Empty : this.dw_4.GetItemString(li_row, "kd");
					if (kd == string.Empty) this.dw_4.SetItemString(li_row, "kd", System.Guid.NewGuid().ToString().ToLower());
				}
				if (this.dw_4.DataWindowColumnExists("TICK"))
				{
					nd = this.dw_4.IsItemNull(li_row, "TICK") ? 0 : this.dw_4.GetItemDecimal(li_row, "TICK");
					if (nd <= 0)
					{
						nd = li_row * 100;
						this.dw_4.SetItemDecimal(li_row, "TICK", nd);
					}
				}
			}
			return true;
		}

		public override bool ue_CheckData(int ai_state)
		{
			int li_row = 0;
			// Only state 20 gets the extra check and does not call the base; every other state
			// goes to base.ue_CheckData.
			switch (ai_state)
			{
				case 20:
					// A dw_2 row with amount 0 asks for confirmation; Cancel scrolls to the first
					// such row and returns false, and OK lets the check pass.
					li_row = this.dw_2.FindRow("amount=0", 1, this.dw_2.RowCount);
					if (li_row > 0)
					{
						if (System.Windows.Forms.MessageBox.Show("单据未录入了最低购买，请确定继续？", "提示", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) != DialogResult.OK)
						{
							this.dw_2.ScrollToRow(li_row);
							return false;
						}
					}
					break;
				default:
					return base.ue_CheckData(ai_state);
			}
			return true;
		}
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			System.DateTime ldt = new System.DateTime(1900, 1, 1);
			System.DateTime ldt1 = new System.DateTime(1900, 1, 1);
			string sql = string.Empty;
			string code = string.Empty;
			string buptype = string.Empty;
			string class_code = string.Empty;
			Double amount = 0;
			string ls_amount = string.Empty;
			int li_row1 = 0;
			double memp = 0;
			double price = 0;
			double costprice = 0;
			double spec_costprice = 0;
			double stock_costprice = 0;
			string nature = string.Empty;
			string suffix = string.Empty;
			bool lb_inserted = false;
			// Edits are rejected until the head row exists and has a bill id.
			if (this.dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			string billid = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
			if (billid == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			switch (e.ColumnName)
			{
				case "code":
					base.dw_2_ItemChanged(sender, e);
					if (e.Action == ItemChangedAction.Reject)
						return;
					// After the base accepts a new code, memp_new and cost_new are cleared so
					// values from the earlier item are not kept.
					this.dw_2.SetItemNull(e.RowNumber, "memp_new");
					this.dw_2.SetItemNull(e.RowNumber, "cost_new");
					break;
				case "price_new":
					// The entered price is rounded to 2 decimals before the comparisons;
					// empty or non-numeric input is rejected.
					if (!Double.TryParse(e.Data, out price))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					price = Math.Round(price, 2);
					memp = this.dw_2.IsItemNull(e.RowNumber, "price_old") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "price_old");
					if (!this.dw_2.AcceptText()) return;
					this.dw_2.SetItemDouble(e.RowNumber, "memp_new", 0);
					code = this.dw_2.IsItemNull(e.RowNumber,"code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "code");
					if (code == string.Empty)
						break;
					costprice = this.dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "costprice");
					spec_costprice = this.dw_2.IsItemNull(e.RowNumber, "spec_costprice") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "spec_costprice");
					stock_costprice = this.dw_2.IsItemNull(e.RowNumber, "stock_costprice") ? 0 : this.dw_2.GetItemDouble(e.RowNumber, "stock_costprice");
					nature = this.dw_2.IsItemNull(e.RowNumber, "nature")? string.Empty :this.dw_2.GetItemString(e.RowNumber, "nature");
                    // A price above the old price only warns; the edit is still accepted.
                    if (price > memp && memp > 0)
                    {
                        MsgBox.Show("商品特价高于商品原售价，特价将不会被执行！");
                    }
					// Cost precedence: a positive stock_costprice overrides spec_costprice, which
					// overrides costprice; e.g. 5, 4 and 0 give 4.
					if (spec_costprice > 0)
						costprice = spec_costprice;
					if (stock_costprice > 0)
						costprice = stock_costprice;
					// For goods whose nature does not contain "联营", a price below cost needs the
					// FV right and a Yes answer, or the edit is rejected.
					if ((nature.IndexOf("联营") < 0) && (costprice > price))
					{
						if (!uf_pur("FV"))
						{
							MsgBox.ShowError("新售价低于商品进价,你无负毛利变价权限!");
							e.Action = ItemChangedAction.Reject;
							return;
						}
						if (!(MessageBox.Show("新售价低于商品进价,是否继续?", "提示", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == DialogResult.Yes))
						{
							e.Action = ItemChangedAction.Reject;
							return;
						}
					}
					else
					{
						// Otherwise the average stock cost (total sum_cost divided by total
						// amount) over the organ's departments is fetched, and HAVING returns
						// nothing when stock is not positive, so the check is skipped.
						sql = string.Format("select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock,sys_depart " +
							"where cur_stock.code='{0}' and cur_stock.depart=sys_depart.code and sys_depart.branch_id='{1}' having sum(cur_stock.amount)>0 ", code.Replace("'", "''"), (SYS.organ_code ?? string.Empty).Replace("'", "''"));
						ls_amount = zg.GetSQLResult(sql).Replace("\r\n","").Replace("\n","");
						if (ls_amount != string.Empty && base_function.IsNumber(ls_amount))
						{
							costprice = Double.Parse(ls_amount);
							if ((nature.IndexOf("联营") < 0) && (costprice > price))
							{
								if (!uf_pur("FV"))
								{
									MsgBox.ShowError("新售价低于库存成本,你无负毛利变价权限!");
									e.Action = ItemChangedAction.Reject;
									return;
								}
								if (!(MessageBox.Show("新售价低于库存成本,是否继续?", "提示", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == DialogResult.Yes))
								{
									e.Action = ItemChangedAction.Reject;
									return;
								}
							}
						}
					}
					nature = this.dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty : this.dw_2.GetItemString(e.RowNumber, "nature");
					// An assembled item offers its component price (new price ÷ component amount),
					// and a single item offers its pack price (new price × amount), both rounded
					// to 1 decimal. For example, 12.00 over 6 gives 2.0, and 2.50 × 12 gives 30.0.
					switch (nature)
					{
						case "组装商品":
							suffix = "该商品为组装商品,是否同步单盒价格?";
							sql = string.Format(
								"select commodity.code as code,Round({1} / commodity_chi.amount,1) as price from commodity,commodity_chi where commodity.code=commodity_chi.code and commodity_chi.id='{0}' and commodity_chi.amount > 0", code.Replace("'", "''")
								, price.ToString("0.00"));
							break;
						case "单品":
							suffix = "该商品存在整件组合资料,是否同步整件价格?";
							sql = string.Format("select commodity_chi.id as code,round({1} * commodity_chi.amount,1) as price from commodity_chi where commodity_chi.code='{0}' and commodity_chi.amount>0 and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') ", code.Replace("'", "''"), price.ToString("0.00"));
							break;
					}
					// IsAppCall is true while a linked row is being filled, so a handler entered
					// during that call does not start another sync.
					if (sql != string.Empty && !this.IsAppCall)
					{
						List<g.xdic> liCode = zg.GetSQLJSon(sql) as List<g.xdic>;
						foreach (var item in liCode)
						{
							code = ForestJson.GetItem(item, "code");
							ls_amount = ForestJson.GetItem(item, "price");
							if (code == string.Empty)
								continue;
							if (!base_function.IsNumber(ls_amount))
								continue;
							price = Double.Parse(ls_amount);
							sql = string.Format("code='{0}'", code);
							// Codes already present in dw_2 are skipped; the question is asked
							// once before the first insert, and No stops the whole loop.
							li_row1 = this.dw_2.FindRow(sql, 1, this.dw_2.RowCount);
							if (li_row1 > 0)
								continue;
							if (!lb_inserted)
							{
								if (!(MessageBox.Show(suffix, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes))
									break;
								lb_inserted = true;
							}
							li_row1 = this.dw_2.InsertRow(0);
							IsAppCall = true;
							this.dw_2.SetItemString(li_row1, "code", code);
							// The new row goes through the code branch of this handler, like a
							// user entry, before its derived price is written to price_new and
							// memp_new.
							ItemChangedEventArgs eNew = new ItemChangedEventArgs(li_row1, "code", code, 4);
							dw_2_ItemChanged(sender, eNew);
							this.IsAppCall = false;
							this.dw_2.SetItemDouble(li_row1, "price_new", price);
							this.dw_2.SetItemDouble(li_row1, "memp_new", price);
						}
					}
					break;
				default:
					base.dw_2_ItemChanged(sender, e);
					break;
			}
			// Reached only when the change was not rejected earlier.
			this.ue_refresh();
		}

		public override void ue_DataWindowButtonClicked()
		{
			// The button always opens the "organ" lookup.
			ue_DataWindowButtonClicked("organ");
		}

		public override string GetButtonClickType(string as_name)
		{
			switch (as_name)
			{
				case "vip_type":
					as_name = "vip_type";
					break;
				// moreitem maps to the organ lookup, and any other name, vip_type included, is
				// returned unchanged.
				case "moreitem":
					as_name = "organ";
					break;
			}
			return as_name;
		}

		public override string GetWindowOptionEx(string as_type)
		{
			string ls_opt = string.Empty;
			// The option fragment clears price_new unless DefaultNewPrice is exactly "YES", in
			// which case it is empty.
			if (this.GetWindowConfig("DefaultNewPrice", "message", "") != "YES") ls_opt = "'price_new':null";
			return ls_opt;
		}

		public override void dw_4_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ID = string.Empty;
			List<string> lsPriceColumn = new List<string>();
			string kd = string.Empty;
			string str = string.Empty;
			Double nd = 0;
			int li_row = 0;
			if (this.dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			string billid = this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "id") ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "id");
			if (billid == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			// Any edit to the listed columns gives the row a code and keys; other columns go to
			// the base handler.
			switch (e.ColumnName)
			{
				case "item_source":
				case "amount":
				case "price":
				case "costprice":
				case "remark":
				case "code":
					ID = this.dw_4.IsItemNull(e.RowNumber, "code") ? string.Empty : this.dw_4.GetItemString(e.RowNumber, "code");
					if (ID == string.Empty)
					{
						// A blank code becomes the column maximum plus one in three digits, e.g.
						// "0004" gives "005", or "001" when the grid has none; a non-numeric
						// maximum makes Int32.Parse throw.
						ID = this.dw_4.GetColumnMaxvalue("code");
						if (ID == string.Empty)
						{
							ID = "001";
						}
						else
						{
							ID = (Int32.Parse(ID) + 1).ToString("000");
						}
						this.dw_4.SetItemString(e.RowNumber, "code", ID);
					}
					li_row = e.RowNumber;
					// The row is bound to the current bill id and the corpid, and nd, kd and TICK
					// are filled with the same rules ue_addtive uses, here in double form.
					this.dw_4.SetItemString(li_row, "id", billid);
					if (this.dw_4.DataWindowColumnExists("corpid")) this.dw_4.SetItemString(li_row, "corpid", SYS.corpid);
					if (this.dw_4.DataWindowColumnExists("nd"))
					{
						nd = this.dw_4.IsItemNull(li_row, "nd") ? 0 : this.dw_4.GetItemDouble(li_row, "nd");
						if (nd <= 0)
						{
							nd = li_row * 100;
							this.dw_4.SetItemDouble(li_row, "nd", nd);
						}
					}
					if (this.dw_4.DataWindowColumnExists("kd"))
					{
						kd = this.dw_4.IsItemNull(li_row, "kd") ? string.Empty : this.dw_4.GetItemString(li_row, "kd");
						if (kd == string.Empty) this.dw_4.SetItemString(li_row, "kd", System.Guid.NewGuid().ToString().ToLower());
					}
					if (this.dw_4.DataWindowColumnExists("TICK"))
					{
						nd = this.dw_4.IsItemNull(li_row, "TICK") ? 0 : this.dw_4.GetItemDouble(li_row, "TICK");
						if (nd <= 0)
						{
							nd = li_row * 100;
							this.dw_4.SetItemDouble(li_row, "TICK", nd);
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
