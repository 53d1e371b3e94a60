/*
 * A price-change bill window built on w_bill_adjust. The constructor registers window config items
 * that later methods read through GetWindowConfig. ue_initializtion sets the procedures, tables
 * and DataWindow objects. ue_addtive fills the moreitem store list for a new bill.
 * dw_2_ItemChanged and BatchSetDataWindowData keep price_new, memp_new and the margin columns mlv
 * and hymlv in step through the same cost formulas. ue_verify saves the bill, syncs moreitem,
 * warns about lines under running promotions, then calls base verification and requests a price
 * tag send.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Jalmevik;
using Sybase.DataWindow;
using System.Linq;

namespace Jalmevik.Forest.Tiger// object: w_bill_msadjust
{
	
	internal class w_bill_msadjust: w_bill_adjust// 重写属性
	{
		
		public w_bill_msadjust()
		{
			//配置格式(对应window.editwindow.AppSiteConfig)
			List<g.xdic> applicationconfigitem;
			// Each g.xdic describes one config field. A listbox "value" lists options separated by
			// "/", and each option is display text and stored value separated by a tab.
			applicationconfigitem = new List<g.xdic>()
			{
				new g.xdic(){ {"code","MoreItem"} , {"title","票据默认机构"} , {"type","listbox"} , {"value","所有门店\t所有门店/操作员所属门店\t操作员所属门店/当前门店\t当前门店/"} , {"default","操作员所属门店"} , {"tips" , "此配置项设置新增票据(多门店)默认值;\r\n    所有门店(默认):多门店为空;\r\n    操作员所属门店:操作员所属门店"}},
				new g.xdic(){ {"code","AutoTre"} , {"title","单据自动复核"} , {"type","checkbox"} , {"text" , "单据自动复核"} , {"value" , "单据自动复核\tYES/单据自动复核\tNO"} , {"default" , "NO"} , {"tips" , "慎重启用,自动复核后未及时更换价签,容易带来客诉!"}},
				new g.xdic(){ {"code","MempriceOpt"} , {"title","新会员价选项"} , {"type","listbox"} , {"value","默认新售价\t默认新售价/保持不变\t保持不变"} , {"default","默认新售价"} , {"tips" , "输入新售价后新会员价取值方式"}},
				new g.xdic(){ {"code","remark"} , {"title","备注"} , {"type","text"} , {"value","" } , {"default",""}}
			};
			(appconfig[ClassName] as g.xdic)["ApplicationConfig"] = applicationconfigitem;

		}

		public override void SetFormLayout()
		{
			Panel lpanel;
            string btns = "检索商品,批量设置";
			// The base layout runs first. The two-button panel is then added to
			// splitContainer1.Panel2 at (10,25) and brought to the front so it sits above the base
			// controls.
			base.SetFormLayout();
				
			lpanel = base.CreateHButtonPanel(btns, 3, 0);			
			splitContainer1.Panel2.Controls.Add(lpanel);
			lpanel.BringToFront();
			lpanel.Location = new System.Drawing.Point(10, 25);
				
		}

		public override void ue_initializtion()
		{
			is_bill_code = "bill_041";//账单默认打印格式
			is_bill_type = "商品售价变更单";
			// The title is organ_code from its third character on, followed by the first two
			// characters of the bill_041 config message. For example, "0012" gives "12" plus that
			// prefix.
			is_bill_title = (SYS.organ_code).Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2);

			is_verify_proc = "up_msadjust_verify";
			is_treasurer_proc = "up_msadjust_treasurer";
			DSTable = "adjust_fath";
			FathTable = "adjust_fath";
			DetailTable = "adjust_chi";

			is_query_window = "dw_basic_bill_query";
			// Limits bill queries to this bill type.
			is_sql_where = "adjust_fath.bill_type='" + is_bill_type + "'";
			base.ue_initializtion();
			//数据窗口对象赋值

			dw_1.DataWindowObject = "dw_bill_msadjust_fath";
			dw_2.DataWindowObject = "dw_bill_msadjust_chi";
			dw_3.DataWindowObject = "dw_bill_adjust_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_adjust_fath_tree";

			// dw_tree and dw_3 share dw_1's data, so the row inserted below appears in all three.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			dw_1.InsertRow(0);//必须要插一行,否则找不到主键赋值
			//保护成本价列
			dw_2.Modify("cost_new.visible=0");
			// For this corpid only, bprice_old is shown and moved, and date_3 is hidden. Any error
			// from Modify is swallowed.
			if (SYS.corpid == "502276")
			{
				try
				{
					dw_2.Modify("bprice_old.visible=1");
					dw_2.Modify("bprice_old.x=2482");
					dw_2.Modify("date_3.visible=0");
				}
				catch
				{

				}
			}
		}

		public override bool ue_addtive()
		{
            var ls_moreitem = string.Empty;

			// If the base add fails, moreitem is left unset.
			if (!base.ue_addtive()) return false;			
            //设置新增默认门店
            if (GetWindowConfig("MoreItem", "message", "") == "当前门店" || OrganList.Length <= 6)
            {
                ls_moreitem = "," + SYS.organ_code + ",";
            }
            else if (GetWindowConfig("MoreItem", "message", "") != "所有门店")
            {
                //操作员门店
                ls_moreitem = UserInfo.GetString("organ");
                var rowlist = OrganInfo["OrganDic"] as List<g.xdic>;
                var rowdicts = rowlist.FindAll(row => (row.GetString("branch_id") == SYS.organ_code || row.GetString("centerid") == SYS.organ_code) && row.GetString("code") == ls_moreitem);
                if (rowdicts == null || rowdicts.Count <= 0) ls_moreitem = SYS.organ_code;//拦截操作员门店不在当前配送中心情况
                if ((OrganInfo).GetString("centerid") != string.Empty && ls_moreitem == string.Empty) ls_moreitem = OrganInfo.GetString("OrganList");
                // Wraps the list in commas and collapses doubled commas: "A,B" gives ",A,B,", and
                // ",A," gives ",,A,," and then ",A,".
                if (ls_moreitem != string.Empty) ls_moreitem = ("," + ls_moreitem + ",").Replace(",,", ",");
            }

            dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", ls_moreitem);
			return true;
		}

		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
            string ls_commoditycode = string.Empty;
			string ls_nature = string.Empty;
			string ls_sql = string.Empty;
			string ls_value = string.Empty;
			string ls_searchstring = string.Empty;
			string ls_findstring = string.Empty;
			double ld_price_new = 0;
			double ld_memp_new = 0;
			var li_find = 0;
			var ll_exchangetsprice = false;
			double ld_costprice = 0;
			double ld_pluflag = 0;

			// Rejects the edit when there is no current header row or the bill has no id yet.
			if (dw_1.il_CurrentRow < 1)
			{
				e.Action = ItemChangedAction.Reject;
				return;
			}

			var ls_id = dw_1.IsItemNull(dw_1.il_CurrentRow, "id") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "id");
			var ls_com = dw_1.IsItemNull(dw_1.il_CurrentRow, "provider") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "provider");

			if (ls_id == string.Empty)
			{
				MessageBox.Show("请先新增票据!");
				e.Action = ItemChangedAction.Reject;
				return;
			}

			// Cost and nature are read before the switch because the margin cases and the tail
			// after the switch use them.
			ld_costprice = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber, "costprice");
			ls_nature = dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");
			//赋值少量字段
			switch ((e.ColumnName))
			{
				case "price_new":
					if (!Double.TryParse(e.Data, out ld_price_new))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					ld_price_new = Math.Round(ld_price_new, 2);
					// Commits the edit so the reads below see the new value. If the commit fails,
					// the method returns without rejecting.
					if (!dw_2.AcceptText()) return;//u_dw_report_else_generic.ItemChanged修正未同步问题
					ls_commoditycode = dw_2.IsItemNull(e.RowNumber, "code") ? string.Empty : dw_2.GetItemString(e.RowNumber, "code");
					ls_nature = dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");
					if (ls_commoditycode == string.Empty) return;
					ld_costprice = dw_2.IsItemNull(e.RowNumber, "costprice") ? 0 : dw_2.GetItemDouble(e.RowNumber, "costprice");
					if (dw_2.DataWindowColumnExists("IsPLU")) ld_pluflag = dw_2.IsItemNull(e.RowNumber, "IsPLU") ? 0 : dw_2.GetItemDouble(e.RowNumber, "IsPLU");//散货标识

					//检查进价和毛利;获取进价条件改为库存成本,联营不用检查
					if (ls_nature != "联营号" && ls_nature != "联营单品")
					{
						if (ld_costprice > ld_price_new)
						{//比较进价
							if (!uf_pur("FV"))
							{
								System.MsgBox.ShowError("新售价小于商品进价,你无负毛利变价权限!");
								e.Action = ItemChangedAction.Reject;
								return;
							}
							else if (ld_pluflag == 0)
							{//校验超市散货
								if (MessageBox.Show("新售价小于商品进价,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
								{
									e.Action = ItemChangedAction.Reject;
									return;
								}
							}
						}
						else
						{
							// Average stock cost is sum_cost / amount over the departments of the
							// current branch. HAVING returns nothing when stock is zero. For
							// example, 50 / 10 gives 5.0, so a new price of 4.5 triggers the
							// check.
							ls_sql = string.Format("select sum(cur_stock.sum_cost) / sum(cur_stock.amount) from cur_stock,sys_depart \r\n\t\t\t\t\t\t\twhere cur_stock.code='{0}' and cur_stock.depart=sys_depart.code and sys_depart.branch_id='{1}' having sum(cur_stock.amount)>0 ", ls_commoditycode.Replace("'", "''"), SYS.organ_code);
							ls_value = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
							if (ls_value != string.Empty && base_function.IsNumber(ls_value))
							{
								var ld_basercprice = double.Parse(ls_value);
								if (ld_basercprice > ld_price_new)
								{
									if (!uf_pur("FV"))
									{
										System.MsgBox.ShowError("新售价低于库存成本,你无负毛利变价权限!");
										e.Action = ItemChangedAction.Reject;
										return;
									}
									else if (MessageBox.Show("新售价低于库存成本,是否继续?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
									{
										e.Action = ItemChangedAction.Reject;
										return;
									}
								}
							}
						}
					}

					// Unless MempriceOpt is "保持不变", memp_new follows the new price. Otherwise the
					// row's existing memp_new is kept for the margin.
					ld_memp_new = GetWindowConfig("", "MempriceOpt", "message", "") != "保持不变" ? ld_price_new : (dw_2.IsItemNull(e.RowNumber, "memp_new") ? 0 : dw_2.GetItemDouble(e.RowNumber, "memp_new"));
					if (GetWindowConfig("", "MempriceOpt", "message", "") != "保持不变") dw_2.SetItemDouble(e.RowNumber, "memp_new", Math.Round(ld_price_new, 2));
					//组装商品处理
					ls_sql = string.Empty;
					// For 组装商品 the query finds component items priced at new price / amount, so
					// 12.00 over 6 gives 2.0. For 单品 it finds pack items in 正常 state priced at new
					// price × amount. Other natures sync nothing.
					switch (ls_nature)
					{
						case "组装商品":
							//查找单件商品
							ls_sql = string.Format("select commodity.code as code,Round({1} / commodity_chi.amount,1) as price from commodity,commodity_chi where commodity.code=commodity_chi.code and commodity_chi.id='{0}' and commodity_chi.amount > 0", ls_commoditycode.Replace("'", "''"), (ld_price_new.ToString("0.00")));
							ls_searchstring = "该商品为组装商品,是否同步单盒价格?";
							break;
						case "单品":
							//查找整件商品
							ls_sql = string.Format("select commodity_chi.id as code,round({1} * commodity_chi.amount,1) as price from commodity_chi where commodity_chi.code='{0}' and commodity_chi.amount>0  and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') and exists(select 1 from commodity where commodity.code=commodity_chi.id and state='正常') ", ls_commoditycode.Replace("'", "''"), ld_price_new.ToString("0.00"));
							ls_searchstring = "该商品存在整件组合资料,是否同步整件价格?";
							break;
					}

					//同步组装
					if (ls_sql != string.Empty && !IsAppCall)
					{
                        var jsonarray = (zg.GetSQLJSon(ls_sql) as List<g.xdic>);
                        foreach (var jsonitem in jsonarray)
                        {
                            ls_commoditycode = ForestJson.GetItem(jsonitem, "code");
                            ls_value = ForestJson.GetItem(jsonitem, "price");
							if (ls_commoditycode == string.Empty) continue;
							if (!base_function.IsNumber(ls_value))
							{
								continue;
							}
							ld_price_new = double.Parse(ls_value);
							ls_findstring = "code='" + ls_commoditycode + "'";
							// Items already in dw_2 are skipped. The user is asked once, a No
							// stops the whole loop, and a Yes is remembered in ll_exchangetsprice.
							li_find = dw_2.FindRow(ls_findstring, 1, dw_2.RowCount);
							if (li_find > 0)
							{
								continue;
							}
							if (!ll_exchangetsprice)
							{
								if (MessageBox.Show(ls_searchstring, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
								{
									break;
								}
								else ll_exchangetsprice = true;
							}
							// Sets code on the new row, then fires the handler with a synthetic
							// code-column event so the base handler fills the item. After that,
							// both prices are set to the computed price.
							li_find = dw_2.InsertRow(0);
							//事件触发
                            IsAppCall = true;
                            dw_2.SetItemString(li_find, "code", ls_commoditycode);
							//基本档案自动匹配
                            Sybase.DataWindow.ItemChangedEventArgs e_tmp;
                            e_tmp = new Sybase.DataWindow.ItemChangedEventArgs(li_find, "code", ls_commoditycode, 4);
							dw_2_ItemChanged(sender, e_tmp);
                            IsAppCall = false;
							dw_2.SetItemDouble(li_find, "price_new", ld_price_new);
							dw_2.SetItemDouble(li_find, "memp_new", ld_price_new);//注意需要赋其他非系统赋值字段,如图文,新会员价
						}

					}
					//重新匹配赋值,解决查询录入时价格赋值MEMP不一致情况
					ld_price_new = Math.Round(Double.Parse(e.Data), 2);
					break;
				case "memp_new":
					if (!Double.TryParse(e.Data, out ld_memp_new))
					{
						e.Action = ItemChangedAction.Reject;
						return;
					}
					// For a memp_new edit, the row's price_new is read so both margins can be
					// recomputed.
					ld_price_new = dw_2.IsItemNull(e.RowNumber, "price_new") ? 0 : dw_2.GetItemDouble(e.RowNumber, "price_new");
					break;
				case "mlv":
					// Margins of 100 or more are rejected because price = cost / (1 - m/100) would
					// divide by zero or turn negative. For 联营 lines the edit is accepted with no
					// price change. For example, cost 10 and mlv 50 give 20.0.
					if (!double.TryParse(e.Data, out double ld_mlv) || ld_mlv >= 100)
					{//取消此次修改
						e.Action = ItemChangedAction.Reject;
						return;
					}
					else if (ls_nature.StartsWith("联营"))
					{
						return;
					}
					ld_price_new = Math.Round((ld_costprice / (1 - (double.Parse(e.Data) * 0.01))), 1);//保留1位，按原价调价大部分都是19.9的
					dw_2.SetItemDouble(e.RowNumber, "price_new", ld_price_new);
					return;
				case "hymlv":
					if (!double.TryParse(e.Data, out double ld_hymlv) || ld_hymlv >= 100)
					{//取消此次修改
						e.Action = ItemChangedAction.Reject;
						return;
					}
					else if (ls_nature.StartsWith("联营"))
					{
						return;
					}
					ld_memp_new = Math.Round((ld_costprice / (1 - (double.Parse(e.Data) * 0.01))), 1);//保留1位，按原价调价大部分都是19.9的
					dw_2.SetItemDouble(e.RowNumber, "memp_new", ld_memp_new);
					return;
				default:
					base.dw_2_ItemChanged(sender, e);
					return;
			}

			//重新取值
			ls_nature = dw_2.IsItemNull(e.RowNumber, "nature") ? string.Empty : dw_2.GetItemString(e.RowNumber, "nature");
			if (ls_nature.StartsWith("联营"))
			{
				dw_2.SetItemDouble(e.RowNumber, "mlv", ld_costprice);
				dw_2.SetItemDouble(e.RowNumber, "hymlv", ld_costprice);
			}
			else
			{
				if (ld_price_new == 0) dw_2.SetItemNull(e.RowNumber, "mlv");
				else dw_2.SetItemDouble(e.RowNumber, "mlv", (ld_price_new - ld_costprice) / ld_price_new * 100);
				//hymlv
				if (ld_memp_new == 0) dw_2.SetItemNull(e.RowNumber, "hymlv");
				else dw_2.SetItemDouble(e.RowNumber, "hymlv", (ld_memp_new - ld_costprice) / ld_memp_new * 100);
			}

		}

		public override string GetButtonClickType(string as_name)
		{
			//字段按钮处理;继承实现不同按钮事件

			string result;
			result = as_name;

			switch(result)
			{
				// The moreitem field is handled as the organ button type. Other names pass through
				// unchanged.
				case "moreitem":
					result = "organ";
					break;
			}

			return result;
		}

		public override bool ue_verify()
		{
			var ll_return = false;
			var ll_confim_exception = false;
			string ls_sql;
			string ls_list;
			string ls_organ;
			string ls_oldlist;
			string ls_branchlist;
            List<g.xdic> json = null;
			// Verification stops if the save fails.
			if (!this.ue_save()) return false;//提交数据
            
            ls_list = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
            ls_organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ_code") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "organ_code");
            // Builds ",organ," + moreitem + ",". With organ "01" and moreitem ",02," this gives
            // ",01,,02,,", and LIKE '%,02,%' still matches it. The query returns the matching
            // departments as ",code,".
            ls_list = "," + ls_organ + "," + ls_list + ",";
            ls_sql = string.Format("select concat(',',code,',') from sys_depart where organ_code='{0}' and '{1}' like concat('%,',organ,',%') ", ls_organ.Replace("'", "''"), ls_list.Replace("'", "''"));
            ls_branchlist = zg.GetSQLResult(ls_sql).Replace("\r\n", "").Replace("\n", "");
            ls_sql = string.Format("select moreitem from adjust_fath where id='{0}'", is_billid);
			ls_oldlist = zg.GetString(ls_sql);
            ls_list = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
			// The stored moreitem is updated only when it differs from the current one.
			if (ls_oldlist != ls_list)
			{
				ls_sql = string.Format("update adjust_fath set moreitem='{1}' where id='{0}';", is_billid, ls_list.Replace("'", "''"));
				zg.ExecuteSQLTransaction(ls_sql);
			}
			// Selects bill lines whose item has a promotion ending today or later in any of those
			// departments. isplu is 1 when the code is in sh_tld.
			ls_sql = string.Format("select adjust_chi.code,(select 1 from sh_tld where sh_tld.code=adjust_chi.code) as isplu from adjust_chi where id='{0}' \r\n\t\t\t\tand code in (select code from pop_info where enddate>=date_format(now(),'%Y-%m-%d') and '{1}' like concat('%,',depart,',%') ) ", is_billid, ls_branchlist.Replace("'", "''"));
			json = (zg.GetSQLJSon(ls_sql) as List<g.xdic>);
            // PLU lines lead to a question, and a Yes marks them to be ended. Other promoted lines
            // are only listed, and only when the list is longer than 5 characters.
            ls_list = string.Join(",", json.FindAll(row=>row.GetInt32("isplu") == 1).Select(row => row.GetString("code")));
			if (ls_list != string.Empty)
			{
				if (MessageBox.Show("变价单中存在散货特价,是否终止?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) ll_confim_exception = true;
			}
            else if (json!=null && json.Count > 0)
            {
                ls_list = string.Join(",\r\n", json.Select(row => row.GetString("code")));
                if (ls_list.Length > 5) MsgBox.Show(ls_list + "正在执行特价!");
            }
			// If base verification fails, promotions are not ended and no price tag send is
			// requested.
			ll_return = base.ue_verify();
			if (!ll_return) return false;
			if (ls_list != string.Empty && ll_confim_exception)
			{
				EndBulkPromotions(ls_branchlist);
			}
			zg.Tips = "传送电子价签";
			zg.ServiceInvoke("SendCommodityPriceTag", null);
			return ll_return;
		}

		/// <summary>
		/// Applies one batch value to one row and recomputes the partner column with the same
		/// formulas as the item handler. It returns false for a price of 0 or less, a margin of 100
		/// or more, a margin edit on a 联营 line, and any other column. For example, cost 8 with
		/// hymlv 20 gives memp_new 10.0.
		/// </summary>
		public override bool BatchSetDataWindowData(int ai_row, string as_column, string as_data)
		{
			//批量赋值部分的列;继承实现是否支持批量赋值部分列
			string ls_nature;

			decimal ld_costprice;
			decimal ld_price;
			decimal ld_memp;
			decimal ld_mlv;
			decimal ld_hymlv;
			ls_nature = dw_2.IsItemNull(ai_row, "nature") ? string.Empty : dw_2.GetItemString(ai_row, "nature");
			ld_costprice = dw_2.IsItemNull(ai_row, "costprice") ? 0 : dw_2.GetItemDecimal(ai_row, "costprice");
			ld_price = dw_2.IsItemNull(ai_row, "price_new") ? 0 : dw_2.GetItemDecimal(ai_row, "price_new");
			ld_memp = dw_2.IsItemNull(ai_row, "memp_new") ? 0 : dw_2.GetItemDecimal(ai_row, "memp_new");
			ld_mlv = dw_2.IsItemNull(ai_row, "mlv") ? 0 : dw_2.GetItemDecimal(ai_row, "mlv");
			ld_hymlv = dw_2.IsItemNull(ai_row, "hymlv") ? 0 : dw_2.GetItemDecimal(ai_row, "hymlv");

			switch (as_column)
			{
				case "price_new":
					ld_price = decimal.Parse(as_data);
					if (ld_price <= 0) return false;
					if (ls_nature.StartsWith("联营")) ld_mlv = ld_costprice;
					else ld_mlv = (ld_price - ld_costprice) / ld_price * 100;
					dw_2.SetItemDecimal(ai_row, "mlv", ld_mlv);
					break;
				case "memp_new":
					ld_memp = decimal.Parse(as_data);
					if (ld_memp <= 0) return false;
					if (ls_nature.StartsWith("联营")) ld_hymlv = ld_costprice;
					else ld_hymlv = (ld_memp - ld_costprice) / ld_memp * 100;
					dw_2.SetItemDecimal(ai_row, "hymlv", ld_hymlv);
					break;
				case "mlv":
					ld_mlv = decimal.Parse(as_data);
					if (ld_mlv >= 100) return false;
					if (ls_nature.StartsWith("联营")) return false;
					ld_price = Math.Round((ld_costprice / (1 - (ld_mlv * (decimal)0.01))), 1);//保留1位，按原价调价大部分都是19.9的
					dw_2.SetItemDecimal(ai_row, "price_new", ld_price);
					break;
				case "hymlv":
					ld_hymlv = decimal.Parse(as_data);
					if (ld_hymlv >= 100) return false;
					if (ls_nature.StartsWith("联营")) return false;
					ld_memp = Math.Round((ld_costprice / (1 - (ld_hymlv * (decimal)0.01))), 1);//保留1位，按原价调价大部分都是19.9的
					dw_2.SetItemDecimal(ai_row, "memp_new", ld_memp);
					break;
				default:
					return false;
			}
			// The batch value itself is written to its own column after the partner column is
			// updated.
			dw_2.SetItemDecimal(ai_row, as_column, decimal.Parse(as_data));
			return true;
		}
	}
}
