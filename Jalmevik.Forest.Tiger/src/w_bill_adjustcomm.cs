/*
 * Drives the commodity price adjustment bill on top of the cost adjustment window. The constructor
 * registers the window's settings, and the menu gains a scale entry. Adding a bill presets the
 * header provider from the DefaultProvider setting. Editing a new price checks it against cost,
 * can append related assembled or single items at derived prices, and otherwise defers to the base
 * handler. Verification saves, resolves the affected departments, may end running promotions for
 * the bill's items, then asks the service to send price tags.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
 
	using System.Collections.Generic;
	using System.Linq;
	using Sybase.DataWindow;
	using System.Windows.Forms;
	using g;
	using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

	class w_bill_adjustcomm:w_bill_adjustcost
	{
 
		
		public w_bill_adjustcomm()
		{
			List<xdic> lx_config = new List<xdic>();
			// Each entry describes one setting. Listbox and checkbox choices are "/"-separated
			// pairs with a tab inside each pair. The list is stored under this class's appconfig
			// entry as ApplicationConfig.
			lx_config.Add(new xdic{
				{"code", "AutoTre"},
				{"title", "单据自动复核"},
				{"type", "checkbox"},
				{"text", "单据自动复核"},
				{"value", "单据自动复核\tYES/单据自动复核\tNO"},
				{"default", "NO"},
				{"tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!"}
			});
			lx_config.Add(new xdic{
				{"code", "DefaultProvider"},
				{"title", "供应商自动设置"},
				{"type", "listbox"},
				{"value", "不设置供应商\t不设置供应商/默认主供应商\t默认主供应商/"},
				{"default", "不设置供应商"},
				{"tips", "设置为主供应商,调进价时,不用输入供应商,调整商品主供应商的进价!"}
			});
			lx_config.Add(new xdic{
				{"code", "remark"},
				{"title", "备注"},
				{"type", "text"},
				{"value", ""},
				{"default", ""}
			});
			(appconfig[ClassName] as xdic)["ApplicationConfig"] = lx_config;
		}		
		public override List<xdic> CreateMenuList(string as_menu)
		{
			List<xdic> lx;
			lx = base.CreateMenuList(as_menu);
			xdic lx_new = new xdic{
				{"name", "m_sh_scale"},
				{"title", "传电子称"}		
			};				
			// The scale entry is appended for every as_menu value after the base items.
			lx.Add(lx_new);		
			return lx;
		}		
		public override void ue_initializtion()
		{
 
			// Base initialisation runs first, so the values assigned below are the ones in effect
			// afterwards.
			base.ue_initializtion();
			is_bill_code = "bill_092";
			is_bill_type = "商品价格调整单";
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);
			DSTable = "adjust_fath";
			FathTable = "adjust_fath";
			DetailTable = "adjust_chi";
			is_query_window = "dw_basic_bill_query";

			dw_1.DataWindowObject = "dw_bill_adjustcomm_fath";
			dw_2.DataWindowObject = "dw_bill_adjustcomm_chi";
            dw_3.DataWindowObject = "dw_bill_adjustcomm_fath_foot";
            dw_tree.DataWindowObject = "dw_bill_adjustcomm_fath_tree";
        }
		
		public override bool ue_addtive()
		{
			bool lb_return = false;
			lb_return = base.ue_addtive();
			// Only the exact text "不设置供应商" clears provider and contractid. Any other value,
			// including the empty default this call falls back to, presets both to "主供应商". Either
			// way the base result is returned unchanged.
			if (GetWindowConfig("w_bill_adjustcomm", "DefaultProvider", "message","") == "不设置供应商")
			{
				dw_1.SetItemString(dw_1.il_CurrentRow,"provider","");
				dw_1.SetItemString(dw_1.il_CurrentRow,"contractid","");
			}
			else
			{
				dw_1.SetItemString(dw_1.il_CurrentRow, "provider", "主供应商");
				dw_1.SetItemString(dw_1.il_CurrentRow, "contractid", "主供应商");
			}
			return lb_return;
		}

		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_code, ls_nature, ls_sql, ls_prompt = string.Empty, ls_find, ls_result;
			double ld_price, ld_cost, ld_isplu = 0;
			int ll_row;
			bool lb_confirmed = false;
			if (dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}
			string ls_bill_code = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			string ls_provider = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");
			if (ls_bill_code == string.Empty)
			{
				System.Windows.Forms.MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}
			switch (e.ColumnName)
			{
				case "price_new":
					// Rounded to 2 decimals before AcceptText; an empty or non-numeric entry is
					// rejected.
					if (!double.TryParse(e.Data, out ld_price))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ld_price = Math.Round(ld_price, 2);
					if (!dw_2.AcceptText())
						return;
					// The member price follows the new price unless w_bill_msadjust's MempriceOpt
					// setting is "保持不变".
					if (GetWindowConfig("w_bill_msadjust", "MempriceOpt", "message", "") != "保持不变")
						dw_2.SetItemDouble(e.RowNumber, "memp_new", Math.Round(ld_price, 2));
					ls_code = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
					ls_nature = dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");
					if (ls_code == string.Empty)
						return;
					ld_cost = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber, "costprice");
					if (dw_2.DataWindowColumnExists("IsPLU"))
						ld_isplu = dw_2.IsItemNull(e.RowNumber, "IsPLU") ? 0 : dw_2.GetItemDouble(e.RowNumber, "IsPLU");
					// Cost checks are skipped for 联营号 and 联营单品 items.
					if (ls_nature != "联营号" && ls_nature != "联营单品")
					{
						// When the row's cost exceeds the new price, FV permission is required.
						// PLU items (IsPLU nonzero) skip the confirmation; a missing IsPLU column
						// counts as 0.
						if (ld_cost > ld_price)
						{
							if (!uf_pur("FV"))
							{
								MsgBox.ShowError("新售价小于商品进价,你无负毛利变价权限!");
								e.Action = ItemChangedAction.Reject;
								return;
							}
							if (ld_isplu == 0 && MessageBox.Show("新售价小于商品进价,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
							{
								e.Action = ItemChangedAction.Reject;
								return;
							}
						}
						else
						{
							// The weighted average stock cost is taken over this branch's
							// departments. HAVING returns no row when total stock is 0 or less,
							// and the check is then skipped. For example, sum_cost 130 over amount
							// 20 gives 6.5, which exceeds a price of 6.00 and triggers the prompt.
							ls_sql = string.Format("select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock,sys_depart \r\n\t\t\t\t\t\t\twhere cur_stock.code='{0}' and cur_stock.depart=sys_depart.code and sys_depart.branch_id='{1}' having sum(cur_stock.amount)>0 ", SqlText(ls_code), SYS.organ_code);
							ls_result = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
							if (ls_result != string.Empty && base_function.IsNumber(ls_result))
							{
								ld_cost = double.Parse(ls_result);
								if (ld_cost > ld_price)
								{
									if (!uf_pur("FV"))
									{
										MsgBox.ShowError("新售价低于库存成本,你无负毛利变价权限!");
										e.Action = ItemChangedAction.Reject;
										return;
									}
									if (MessageBox.Show("新售价低于库存成本,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
									{
										e.Action = ItemChangedAction.Reject;
										return;
									}
								}
							}
						}
					}
					ls_sql = string.Empty;
					// commodity_chi links an assembled item (id) to a component (code) with a
					// quantity. For 组装商品, each component gets price ÷ amount, so 12.00 with amount
					// 6 gives 2.0. For 单品, each active parent gets price × amount, so 2.50 × 12
					// gives 30.0. Both round to 1 decimal.
					switch (ls_nature)
					{
						case "组装商品":
							ls_prompt = "该商品为组装商品,是否同步单盒价格?";
							ls_sql = string.Format("select commodity.code as code,Round({1} / commodity_chi.amount,1) as price from commodity,commodity_chi where commodity.code=commodity_chi.code and commodity_chi.id='{0}' and commodity_chi.amount > 0", SqlText(ls_code), ld_price.ToString("0.00"));
							break;
						case "单品":
							ls_prompt = "该商品存在整件组合资料,是否同步整件价格?";
							ls_sql = string.Format("select commodity_chi.id as code,round({1} * commodity_chi.amount,1) as price from commodity_chi where commodity_chi.code='{0}' and commodity_chi.amount>0 and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常')", SqlText(ls_code), ld_price.ToString("0.00"));
							break;
					}
					// Sync is skipped while IsAppCall is set, the flag this loop raises around its
					// own nested call.
					if (ls_sql != string.Empty && !IsAppCall)
					{
						List<xdic> lx_rows = zg.GetSQLJSon(ls_sql) as List<xdic>;
						foreach (xdic lx_row in lx_rows)
						{
							ls_code = ForestJson.GetItem(lx_row, "code");
							ls_result = ForestJson.GetItem(lx_row, "price");
							if (ls_code == string.Empty || !base_function.IsNumber(ls_result))
								continue;
							ld_price = double.Parse(ls_result);
							ls_find = $"code='{ls_code}'";
							// Codes already present anywhere in the detail are left untouched.
							ll_row = dw_2.FindRow(ls_find, 1, dw_2.RowCount);
							if (ll_row > 0)
								continue;
							// The user is asked once per edit. Answering No stops the whole loop,
							// while Yes lets every remaining new code through.
							if (!lb_confirmed)
							{
								if (MessageBox.Show(ls_prompt, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
									break;
								lb_confirmed = true;
							}
							ll_row = dw_2.InsertRow(0);
							IsAppCall = true;
							dw_2.SetItemString(ll_row, "code", ls_code);
							// The new row is passed through this handler as a "code" change with
							// IsAppCall set, so the base handler loads it. Its prices are written
							// only after that call returns.
							ItemChangedEventArgs le_args = new ItemChangedEventArgs(ll_row, "code", ls_code, 4);
							dw_2_ItemChanged(sender, le_args);
							IsAppCall = false;
							dw_2.SetItemDouble(ll_row, "price_new", ld_price);
							dw_2.SetItemDouble(ll_row, "memp_new", ld_price);
						}
					}
					// price_new never reaches the base handler; every other column does.
					return;
			}
			base.dw_2_ItemChanged(sender, e);
		}

		public override bool ue_verify()
		{
			bool lb_return = false;
			bool lb_stop = false;
			string ls_sql, ls_codes, ls_moreitem, ls_organ, ls_departs;
			List<xdic> lx_pop;
			if (!ue_save())
				return false;
			ls_moreitem = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
			ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ_code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ_code");
			// The header organ and its moreitem list are wrapped in commas, so organ 01 with
			// moreitem "02,03" gives ",01,02,03,". A department whose organ is 02 then matches
			// '%,02,%'.
			ls_moreitem = "," + ls_organ + "," + ls_moreitem + ",";
			ls_sql = string.Format("select concat(',',code,',') from sys_depart where organ_code='{0}' and '{1}' like concat('%,',organ,',%') ", SqlText(ls_organ), SqlText(ls_moreitem));
			// Each department is returned as ",code,", with line breaks removed. The later LIKE
			// '%,depart,%' tests rely on that form.
			ls_departs = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
			ls_sql = string.Format("select moreitem from adjust_fath where id='{0}'", is_billid);
			ls_moreitem = zg.GetString(ls_sql);
			ls_codes = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
			// The stored moreitem is rewritten only when it differs from the header value.
			if (ls_moreitem != ls_codes)
			{
				ls_sql = string.Format("update adjust_fath set moreitem='{1}' where id='{0}';", is_billid, SqlText(ls_codes));
				zg.ExecuteSQLTransaction(ls_sql);
			}
			// Selects the bill's items that have a promotion ending today or later in those
			// departments, flagging as isplu those also listed in sh_tld.
			ls_sql = string.Format("select adjust_chi.code,(select 1 from sh_tld where sh_tld.code=adjust_chi.code) as isplu from adjust_chi where id='{0}' \r\n\t\t\t\tand code in (select code from pop_info where enddate>=date_format(now(),'%Y-%m-%d') and '{1}' like concat('%,',depart,',%') ) ", is_billid, SqlText(ls_departs));
			lx_pop = zg.GetSQLJSon(ls_sql) as List<xdic>;
			ls_codes = string.Join(",", lx_pop.FindAll(row => row.GetInt32("isplu") == 1).Select(row => row.GetString("code")));
			// PLU items with live promotions ask whether to end them. Otherwise the promoted codes
			// are listed, but only when the joined text is longer than 5 characters.
			if (ls_codes != string.Empty)
			{
				if (MessageBox.Show("变价单中存在散货特价,是否终止?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
					lb_stop = true;
			}
			else if (lx_pop != null && lx_pop.Count > 0)
			{
				ls_codes = string.Join(",\r\n", lx_pop.Select(row => row.GetString("code")));
				if (ls_codes.Length > 5)
					MsgBox.Show(ls_codes + "正在执行特价!");
			}
			// If base verification fails, nothing below runs and no promotion is ended.
			lb_return = base.ue_verify();
			if (!lb_return)
				return false;
			if (ls_codes != string.Empty && lb_stop)
			{
				// Ending sets enddate to yesterday for every promotion on the bill's items in
				// those departments, not just the PLU ones. A failure here only shows the error,
				// and verification still returns success.
				ls_sql = string.Format("update pop_info inner join adjust_chi on adjust_chi.id='{0}' and adjust_chi.code=pop_info.code\r\n\t\t\t\t\t\tset pop_info.enddate=date_add(date_format(now(),'%Y-%m-%d'),interval -1 day)\r\n\t\t\t\t\twhere '{1}' like concat('%,',pop_info.depart,',%');", is_billid, SqlText(ls_departs));
				if (!zg.ExecuteSQLTransaction(ls_sql))
					MsgBox.ShowError(zg.ErrorMessage);
			}
			zg.Tips = "传送电子价签";
			// The price tag send is requested after every successful verification.
			zg.ServiceInvoke("SendCommodityPriceTag", null);
			return lb_return;
		}

		private static string SqlText(string value)
		{
			// Backslashes and single quotes are doubled; null yields an empty string.
			return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
		}
		
	}
}
