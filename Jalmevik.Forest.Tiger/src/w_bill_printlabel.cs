/*
 * Drives a sale-price change bill. The header in dw_1 (shared with the tree and footer views) must
 * have an id before any detail edit. Each detail row in dw_2 keeps a new price, a member price and
 * two margins, which are recomputed from each other and from the cost. Editing a new price checks
 * it against the row cost or against the weighted stock cost, copies it to the member price, and
 * may add linked pack or component rows at derived prices. BatchSetDataWindowData applies the same
 * margin arithmetic in decimal and without prompts. On approval, ue_verify warns about promoted
 * items, runs the base approval, may end bulk promotions and then asks a service to send price
 * tags.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;
using Jalmevik.Forest;
namespace Jalmevik.Forest.Tiger
{
	class w_bill_printlabel : w_bill_adjust
	{
		public w_bill_printlabel() : base()
		{
		}

		#region "客户事件"
		public override void ue_initializtion()
		{
			this.is_bill_code = "bill_095"; //票据代码
			this.is_bill_type = "商品售价变更单"; //票据标题
			// Title is the organ code from its third character plus the first two characters of
			// the configured message; an organ code shorter than two characters throws here.
			this.is_bill_title = SYS.organ_code.Substring(2)+ g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			//数据源
			this.is_verify_proc = "up_msadjust_verify";
			this.DSTable = "adjust_fath";
			this.FathTable = "adjust_fath";
			this.DetailTable = "adjust_chi";
			//查询窗口
			this.is_query_window = "dw_basic_bill_query";
			base.ue_initializtion();

			//窗口赋值
			this.dw_1.DataWindowObject = "dw_bill_printlabel_fath";
			this.dw_2.DataWindowObject = "dw_bill_msadjust_chi";
			this.dw_3.DataWindowObject = "dw_bill_adjust_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_adjust_fath_tree";
			//下属资料共享,必须在赋值之后
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			// Appends one empty header row after sharing, so dw_1, dw_tree and dw_3 all show it.
			this.dw_1.InsertRow(0);
			
			this.dw_2.Modify("cost_new.visible=0");
		}
		public override bool ue_addtive()
		{
            return false;
		}
		//票据输入修改前确认
		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			string ls_code = string.Empty;
			string ls_nature = string.Empty;
			string ls_provider = string.Empty;
			string ls_filter = string.Empty;
			string ls_sql = string.Empty;
			string ls_ret = string.Empty;
			double ldec_priceNew = 0.0F;
			double ldec_priceNewMem = 0.0F;
			double ldec_costPrice = 0.0F;
			double ldec_isPlu = 0.0F;
            string ls_msg = string.Empty;
            bool lb_msg = false;
			// Detail edits need a current header row with a non-empty id; otherwise the typed
			// value is rejected.
			if ( this.dw_1.il_CurrentRow<1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			string ls_id = (this.dw_1.IsItemNull( this.dw_1.il_CurrentRow , "id" ))?string.Empty:this.dw_1.GetItemString( this.dw_1.il_CurrentRow , "id" );
			string ls_provider_1 = (this.dw_1.IsItemNull( this.dw_1.il_CurrentRow , "provider" ))?string.Empty:this.dw_1.GetItemString( this.dw_1.il_CurrentRow , "provider" );
			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			// Cost and nature are read up front because the memp_new, mlv and hymlv branches use
			// this row cost; a null cost counts as 0, so a margin then comes out as 100.
			ldec_costPrice = (dw_2.IsItemNull(e.RowNumber,"costprice"))?0:dw_2.GetItemDouble(e.RowNumber, "costprice");
			ls_nature = (dw_2.IsItemNull(e.RowNumber, "nature")) ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");

			switch(e.ColumnName )
			{
				case "price_new":
					// The typed price is rounded to two places. An empty or non-numeric entry is
					// rejected.
					if (!double.TryParse(e.Data, out ldec_priceNew))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ldec_priceNew = Math.Round(ldec_priceNew,2);
					ls_code = (dw_2.IsItemNull(e.RowNumber, "code")) ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
					ls_nature = (dw_2.IsItemNull(e.RowNumber, "nature")) ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");
					ldec_costPrice = (dw_2.IsItemNull(e.RowNumber, "costprice")) ? 0 : dw_2.GetItemDouble(e.RowNumber, "costprice");
					// IsPLU is read only if the detail object has that column; otherwise it stays
					// 0, and the below-cost confirmation is asked.
					if ( dw_2.DataWindowColumnExists("IsPLU") ) ldec_isPlu = (dw_2.IsItemNull(e.RowNumber, "IsPLU")) ? 0 : dw_2.GetItemDouble(e.RowNumber, "IsPLU");
					// Rows whose nature is "联营号" or "联营单品" skip both cost checks.
					if (!(ls_nature == "联营号" || ls_nature == "联营单品"))
					{
						// When the row cost exceeds the new price, uf_pur("FV") must return true
						// or the edit is rejected with an error; rows with IsPLU 0 then also need
						// a Yes answer.
						if (ldec_costPrice > ldec_priceNew)
						{
							if ( !uf_pur("FV") )
							{
								MsgBox.ShowError("新售价小于商品进价,你无负毛利变价权限!");
								e.Action = ItemChangedAction.Reject;
								return;
							}
							if ( ldec_isPlu == 0 && MessageBox.Show("新售价小于商品进价,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
							{
								e.Action = ItemChangedAction.Reject;
								return;
							}
						}
						else
						{
							// Otherwise the cost is taken as the stock-weighted average over this
							// branch's departments: 10 units costing 100 plus 5 costing 60 give
							// 160 / 15 ≈ 10.67. The having clause returns no row when total stock
							// is zero or less, which leaves the row cost in place.
							ls_sql = string.Format("select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock,sys_depart "+
								"where cur_stock.code='{0}' and cur_stock.depart=sys_depart.code and sys_depart.branch_id='{1}' having sum(cur_stock.amount)>0 "
								,SqlText(ls_code)
                                ,SqlText(SYS.organ_code)
								);

							ls_ret = zg.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");//当前物理库存加权成本
							if (ls_ret!= string.Empty && base_function.IsNumber( ls_ret) == true)
							{
								// This weighted cost replaces the row cost, and the margins below
								// are computed from it.
								ldec_costPrice = double.Parse(ls_ret);
								if (ldec_costPrice > ldec_priceNew)
								{
									if ( !uf_pur("FV") )
									{
										MsgBox.ShowError("新售价低于库存成本,你无负毛利变价权限!");
										e.Action = ItemChangedAction.Reject;
										return;
									}
									if ( MessageBox.Show("新售价低于库存成本,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
									{
										e.Action = ItemChangedAction.Reject;
										return;
									}
								}
							}
						}
					}
                    // Commits the edited price before writing the member price; if the commit
                    // fails, the handler stops with no member price, no sync and no margins.
                    if (!dw_2.AcceptText()) return;
					ldec_priceNewMem = ldec_priceNew;
					// The member price follows the new sale price, so hymlv below is computed from
					// the same value as mlv.
					dw_2.SetItemDouble(e.RowNumber,"memp_new", Math.Round(ldec_priceNew, 2) );
					// Without a commodity code there is nothing to sync, and the margins are not
					// recomputed either.
					if (ls_code == string.Empty)  return;
					//否定或整组成员同步
					ls_sql = string.Empty;
					switch (ls_nature)
					{
						// For an assembled item, each component in commodity_chi gets the price
						// divided by its amount, rounded to one place: 24.00 over 12 gives 2.0.
						case "组装商品":
							ls_msg = "该商品为组装商品,是否同步单盒价格?";
							ls_sql = string.Format("select commodity.code as code,Round({1} / commodity_chi.amount,1) as price from commodity,commodity_chi " +
								"where commodity.code=commodity_chi.code and commodity_chi.id='{0}' and commodity_chi.amount > 0"
								,SqlText(ls_code)
                                ,ldec_priceNew.ToString("0.00"));
							break;
						// For a single item, each parent pack in normal state that contains it
						// gets the price times the amount: 2.00 times 12 gives 24.0.
						case "单品":
							ls_msg = "该商品存在整件组合资料,是否同步整件价格?";
							ls_sql = string.Format("select commodity_chi.id as code,round({1} * commodity_chi.amount,1) as price from commodity_chi "+
								"where commodity_chi.code='{0}' and commodity_chi.amount>0 and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') "
								,SqlText(ls_code)
								,ldec_priceNew.ToString("0.00"));
							break; 
					}
					// The sync is skipped while IsAppCall is true, and this handler sets it around
					// its nested call, so adding a row never starts another round of syncing.
					if (ls_sql != string.Empty && IsAppCall == false)
					{
						List<g.xdic> ldic = zg.GetSQLJSon(ls_sql ) as List<g.xdic>;
						foreach (g.xdic row in ldic)
						{
							ls_code = ForestJson.GetItem(row, "code");
							ls_ret = ForestJson.GetItem(row, "price");
							if (ls_code == string.Empty)
								continue; //SKU不存在
							if (!base_function.IsNumber(ls_ret))
								continue;
							ldec_priceNew = double.Parse(ls_ret);
							ls_filter = string.Format("code='{0}'" , ls_code);
							int insertRow = 0;
							// Codes already present in the detail grid are left as they are, with
							// their current prices.
							insertRow = this.dw_2.FindRow(ls_filter, 1, this.dw_2.RowCount);
							if (insertRow > 0)
								continue; //已存在
                            // The question is asked once, at the first code that would be added;
                            // answering No stops the loop with nothing added.
                            if (lb_msg == false)
                            {
                                lb_msg = true;
                                if (MessageBox.Show(ls_msg, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                                {
                                    break;
                                }
                            }
							insertRow = this.dw_2.InsertRow(0);
							IsAppCall = true;
							dw_2.SetItemString(insertRow,"code", ls_code);
							// Feeds the new row back through this handler as a code edit, which
							// goes to the base handler; the prices set afterwards override
							// anything it wrote.
							ItemChangedEventArgs e1 = new ItemChangedEventArgs(insertRow, "code", ls_code, 4);
							dw_2_ItemChanged(sender, e1);
							IsAppCall = false;
							dw_2.SetItemDouble(insertRow, "price_new", ldec_priceNew);
							dw_2.SetItemDouble(insertRow, "memp_new", ldec_priceNew);
						}
					}

					// The loop overwrites ldec_priceNew, so the typed price is parsed again for
					// the edited row's margins.
					ldec_priceNew = Math.Round(double.Parse(e.Data), 2);

					ls_nature = (dw_2.IsItemNull(e.RowNumber, "nature")) ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");
					// For rows whose nature starts with "联营", both margin columns hold the cost
					// itself rather than a percentage.
					if (ls_nature.StartsWith("联营"))
					{
						dw_2.SetItemDouble(e.RowNumber, "mlv", ldec_costPrice);
						dw_2.SetItemDouble(e.RowNumber, "hymlv", ldec_costPrice);
					}
					else
					{
						// Margin is (price - cost) / price * 100, so price 12.50 with cost 10
						// gives 20; a zero price nulls it instead of dividing by zero.
						if (ldec_priceNew!= 0)
							dw_2.SetItemDouble(e.RowNumber, "mlv", (ldec_priceNew - ldec_costPrice) / ldec_priceNew * 100);
						else
							dw_2.SetItemNull(e.RowNumber, "mlv");

						if (ldec_priceNewMem != 0)
							dw_2.SetItemDouble(e.RowNumber, "hymlv", (ldec_priceNewMem - ldec_costPrice) / ldec_priceNewMem * 100);
						else
							dw_2.SetItemNull(e.RowNumber, "hymlv");
					}
					break;

				case "memp_new":
					if (!double.TryParse(e.Data, out ldec_priceNewMem))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					// Only the member price changed, but mlv is recomputed too, from the stored
					// price_new with null counted as 0.
					ldec_priceNew = (dw_2.IsItemNull(e.RowNumber, "price_new")) ? 0 : dw_2.GetItemDouble(e.RowNumber, "price_new");

					ls_nature = (dw_2.IsItemNull(e.RowNumber, "nature")) ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");
					if (ls_nature.StartsWith("联营"))
					{
						dw_2.SetItemDouble(e.RowNumber, "mlv", ldec_costPrice);
						dw_2.SetItemDouble(e.RowNumber, "hymlv", ldec_costPrice);
					}
					else
					{
						if (ldec_priceNew != 0)
							dw_2.SetItemDouble(e.RowNumber, "mlv", (ldec_priceNew - ldec_costPrice) / ldec_priceNew * 100);
						else
							dw_2.SetItemNull(e.RowNumber, "mlv");

						if (ldec_priceNewMem != 0)
							dw_2.SetItemDouble(e.RowNumber, "hymlv", (ldec_priceNewMem - ldec_costPrice) / ldec_priceNewMem * 100);
						else
							dw_2.SetItemNull(e.RowNumber, "hymlv");
					}
					break;

				case "mlv":
					// A margin of 100 or more is rejected, since the divisor 1 - mlv/100 would be
					// zero or negative.
					if (!double.TryParse(e.Data, out double ldec_mlv) || ldec_mlv >= 100)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ls_nature = (dw_2.IsItemNull(e.RowNumber, "nature")) ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");
					// For "联营" rows the margin is accepted as typed and the price is left alone.
					if (ls_nature.StartsWith("联营"))
						return;

					// Inverts the margin formula and rounds to one place: cost 10 with margin 20
					// gives 10 / 0.8 = 12.5.
					ldec_priceNew = Math.Round(ldec_costPrice / (1 - double.Parse(e.Data) * 0.01), 1);
					dw_2.SetItemDouble(e.RowNumber, "price_new", ldec_priceNew);
					break;

				case "hymlv":
					if (!double.TryParse(e.Data, out double ldec_hymlv) || ldec_hymlv >= 100)
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ls_nature = (dw_2.IsItemNull(e.RowNumber, "nature")) ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");
					if (ls_nature.StartsWith("联营"))
						return;

					// Same inversion for the member price: cost 8 with hymlv 25 gives 8 / 0.75 =
					// 10.67, rounded to 10.7.
					ldec_priceNewMem = Math.Round(ldec_costPrice / (1 - double.Parse(e.Data) * 0.01), 1);
					dw_2.SetItemDouble(e.RowNumber, "memp_new", ldec_priceNewMem);
					break;

				default:
					base.dw_2_ItemChanged(sender, e);
					break;
			}
		}

		/// <summary>
		/// Maps the moreitem button to the organ click type; every other name passes through
		/// unchanged.
		/// </summary>
		public override string GetButtonClickType(string as_name)
		{
			string ls_ret = as_name;
			switch (ls_ret)
			{
                case "moreitem":
                    ls_ret = "organ";
                    break;
				default:
					break;
			}
			return ls_ret;
		}
		
		#endregion
		#region "审核前验证"
		public override bool ue_verify()
		{
			bool lb_ret = false;
			bool lb_cont = true;

			string ls_sql = string.Empty;
			string ls_children = string.Empty;
			string ls_organ_code = string.Empty;
			string ls_depart_str = string.Empty;
			string ls_depart_codes = string.Empty;
			List<g.xdic> ldic_ret = null;
			ls_depart_str = (this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "moreitem")) ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "moreitem");
			ls_organ_code = (this.dw_1.IsItemNull(this.dw_1.il_CurrentRow, "organ_code")) ? string.Empty : this.dw_1.GetItemString(this.dw_1.il_CurrentRow, "organ_code");
			// Wraps the organ and the moreitem list in commas, so organ 01 with moreitem 02,03
			// gives ",01,02,03,", and the like test below matches whole entries only.
			ls_depart_str = "," + ls_organ_code + "," + ls_depart_str + ",";
			ls_sql = string.Format("select concat(',',code,',') from sys_depart where organ_code='{0}' and '{1}' like concat('%,',organ,',%') "
				, SqlText(ls_organ_code), SqlText(ls_depart_str));
			// Each department code comes back as ",code,"; with line breaks removed, the rows join
			// into one string such as ",D1,,D2," that the next query still matches entry by entry.
			ls_depart_codes = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");

			// Selects bill lines whose code has a promotion in pop_info that has not yet ended and
			// runs in one of those departments; isplu is 1 when the code is also in sh_tld.
			ls_sql = string.Format("select adjust_chi.code,(select 1 from sh_tld where sh_tld.code=adjust_chi.code) as isplu from adjust_chi where id='{0}' "
				  + "and code in (select code from pop_info where enddate>=date_format(now(),'%Y-%m-%d') and '{1}' like concat('%,',depart,',%') ) "
				  , SqlText(is_billid)
				  , SqlText(ls_depart_codes)
			);
			ldic_ret = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
			// PLU items under promotion get a Yes/No prompt; answering Yes ends those promotions
			// once the approval has gone through.
			ls_children = string.Join(",", (from row in ldic_ret where row.GetInt32("isplu")==1 select row.GetString("code")) );
			if (ls_children != string.Empty)
			{
				if (MessageBox.Show("变价单中存在散货特价,是否终止?" , "提示" , MessageBoxButtons.YesNo
				, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
					lb_cont = false;
			}
			else if (ldic_ret != null && ldic_ret.Count > 0)
			{
				// Without PLU items the promoted codes are only listed, and only when the joined
				// text is longer than five characters.
				ls_children = string.Join(",\r\n", from row in ldic_ret select row.GetString("code"));
				if (ls_children.Length > 5)
					MsgBox.Show(ls_children + "正在执行特价!");
			}
			// The prompt is answered before the base approval runs; if approval fails, no
			// promotion is ended and no price tag is sent.
			lb_ret = base.ue_verify();
			if (!lb_ret)
				return false;
			// Bulk promotions are ended only when PLU items were found and the prompt was not
			// declined.
			if (lb_cont && ldic_ret.Exists(row => row.GetInt32("isplu") == 1))
			{
				EndBulkPromotions(ls_depart_codes);
			}
			// After a successful approval the price tag service is invoked, with the tips text set
			// first.
			zg.Tips = "传送电子价签";
			zg.ServiceInvoke("SendCommodityPriceTag", null);
			return lb_ret;
		}
		#endregion
		/// <summary>
		/// Applies one batch value to a detail row with the same arithmetic as the interactive
		/// handler, but in decimal and without prompts. False means the value was refused and
		/// nothing was written. as_data must parse as a decimal.
		/// </summary>
		public override bool BatchSetDataWindowData(int ai_row, string as_column, string as_data)
		{
			decimal ld_priceNew = decimal.Zero;
			decimal ld_priceNew1 = decimal.Zero;
			decimal ld_priceNewMem = decimal.Zero;
			decimal ld_mlv = decimal.Zero;
			decimal ld_mlv1 = decimal.Zero;
			string ls_nature = string.Empty;
			ls_nature = (dw_2.IsItemNull(ai_row, "nature")) ? string.Empty : dw_2.GetItemString(ai_row, "nature");
			// Despite its name, ld_priceNew holds the row cost price, with null read as 0.
			ld_priceNew = (dw_2.IsItemNull(ai_row, "costprice")) ? 0 : dw_2.GetItemDecimal(ai_row, "costprice");
			ld_priceNew1 = (dw_2.IsItemNull(ai_row, "price_new")) ? 0 : dw_2.GetItemDecimal(ai_row, "price_new");
			ld_priceNewMem = (dw_2.IsItemNull(ai_row, "memp_new")) ? 0 : dw_2.GetItemDecimal(ai_row, "memp_new");
			ld_mlv = (dw_2.IsItemNull(ai_row, "mlv")) ? 0 : dw_2.GetItemDecimal(ai_row, "mlv");
			ld_mlv1 = (dw_2.IsItemNull(ai_row, "hymlv")) ? 0 : dw_2.GetItemDecimal(ai_row, "hymlv");

			switch (as_column)
			{
				case "price_new":
					ld_priceNew1 = decimal.Parse(as_data);
					// A zero or negative price is refused, which also keeps the margin division
					// below from dividing by zero.
					if (ld_priceNew1 <= 0)
						return false;

					if (ls_nature.StartsWith("联营"))
						ld_mlv = ld_priceNew;
					else
						ld_mlv = (ld_priceNew1 - ld_priceNew) / ld_priceNew1 * 100;
					dw_2.SetItemDecimal(ai_row, "mlv", ld_mlv);
					break;

				case "memp_new":
					ld_priceNewMem = decimal.Parse(as_data);
					if (ld_priceNewMem <= 0)
						return false;

					if (ls_nature.StartsWith("联营"))
						ld_mlv1 = ld_priceNew;
					else
						ld_mlv1 = (ld_priceNewMem - ld_priceNew) / ld_priceNewMem * 100;
					dw_2.SetItemDecimal(ai_row, "hymlv", ld_mlv1);
					break;

				case "mlv":
					ld_mlv = decimal.Parse(as_data);
					// Unlike the interactive handler, a margin entered for a "联营" row is refused
					// here rather than accepted.
					if (ls_nature.StartsWith("联营"))
						return false;
					if (ld_mlv >= 100)
						return false;

					// Cost 10 with margin 25 gives 10 / 0.75 = 13.33, rounded to 13.3.
					ld_priceNew1 = Math.Round(ld_priceNew / (1 - ld_mlv * (decimal)0.01), 1);
					dw_2.SetItemDecimal(ai_row, "price_new", ld_priceNew1);
					break;

				case "hymlv":
					ld_mlv1 = decimal.Parse(as_data);
					if (ls_nature.StartsWith("联营"))
						return false;
					if (ld_mlv1 >= 100)
						return false;

					ld_priceNewMem = Math.Round(ld_priceNew / (1 - ld_mlv1 * (decimal)0.01), 1);
					dw_2.SetItemDecimal(ai_row, "memp_new", ld_priceNewMem);
					break;

				default:
					return false;
			}
			// The batch value itself is written last, after its derived column.
			dw_2.SetItemDecimal(ai_row, as_column, decimal.Parse(as_data));
			return true;
		}

		/// <summary>
		/// Doubles backslashes and then single quotes so that a value can sit inside a quoted SQL
		/// literal: O'Neil becomes O''Neil, and null becomes empty.
		/// </summary>
		private static string SqlText(string as_value)
		{
			return (as_value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
		}
	}
}
