/*
 * Adds the behaviour shared by price-adjustment bills on top of w_bill_datum, querying the
 * adjust_fath and adjust_chi tables. A new bill gets its organ list in moreitem, the menu gains an
 * m_sh_scale entry, and query builders add provider, organ-list and enterprise-nature conditions.
 * Requests carry the organ list and, for batch requests, a date range. Approval checks (state 2)
 * block users whose category is forbidden, or who lack the FV right and set a price below cost.
 * Some branches are chosen by ClassName, WindowName or is_bill_code, so windows built on this one
 * can opt out or use their own condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalmevik.Forest.Tiger
{
	class w_bill_adjust : w_bill_datum
	{
		public w_bill_adjust()
		{
			
		}
		/// <summary>
		/// Doubles backslashes and single quotes for use inside single-quoted SQL literals; null is
		/// returned as null.
		/// </summary>
		static string EscapeSqlText(string value)
		{
			return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
		}
		/// <summary>
		/// Ends the live promotions of this bill's bulk goods (those in sh_tld) in the departments of
		/// as_departs (",code," pieces): their end date becomes yesterday. Run after the approval, when
		/// the user answers Yes to 变价单中存在散货特价,是否终止?
		/// </summary>
		protected void EndBulkPromotions(string as_departs)
		{
			string ls_sql = string.Format("update pop_info inner join adjust_chi on adjust_chi.id='{0}' and adjust_chi.code=pop_info.code\r\n\t\t\t\t\t\tset pop_info.enddate=date_add(date_format(now(),'%Y-%m-%d'),interval -1 day)\r\n\t\t\t\t\twhere '{1}' like concat('%,',pop_info.depart,',%') and pop_info.enddate>=date_format(now(),'%Y-%m-%d') and exists(select 1 from sh_tld where sh_tld.code=pop_info.code);", EscapeSqlText(is_billid), EscapeSqlText(as_departs));
			// A failure is only shown to the user; the method returns nothing the caller could
			// check.
			if (!zg.ExecuteSQLTransaction(ls_sql)) MsgBox.ShowError(zg.ErrorMessage);
		}
		public override void ue_initializtion()
		{
			base.ue_initializtion();
		}
		/// <summary>
		/// After the base sets up the new row, fills moreitem with the user's organ list in ",a,b,"
		/// form. If the user has no organ list and the organ has a centerid, OrganList is used
		/// instead.
		/// </summary>
		public override bool ue_addtive()
		{
			string un_moreorgan = string.Empty;
			if(!base.ue_addtive()) return false;
			un_moreorgan = UserInfo.GetString("organ");
			if(OrganInfo.GetString("centerid") != string.Empty && un_moreorgan == string.Empty) un_moreorgan = OrganInfo.GetString("OrganList");
			// Wrapping in commas and collapsing doubled ones normalises the ends. For example,
			// "01,02" becomes ",01,02," and "01," becomes ",01,".
			if(un_moreorgan != string.Empty) un_moreorgan = (","+un_moreorgan+",").Replace(",,",",");
			// moreitem is written only when the column exists and is visible, and never for
			// w_bill_provider_price.
			if(dw_1.DataWindowColumnExists("moreitem") && dw_1.Describe("moreitem.visible")=="1")
			{
				switch(ClassName)
            	{
            		case "w_bill_provider_price":
            			break;
            		default:
						dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem", un_moreorgan);
            			break;
            	}
			}
			return true;
		}
		/// <summary>
		/// Appends one m_sh_scale entry to the base menu list, so the base must return a non-null
		/// list.
		/// </summary>
		public override List<g.xdic> CreateMenuList(string as_menu)
		{
			List<g.xdic> menu_list = null;
			menu_list = base.CreateMenuList(as_menu);
			g.xdic m_sh_scale = new g.xdic(new object[]{"name","m_sh_scale","title","传电子称"});
			menu_list.Add(m_sh_scale);
			return menu_list;
		}
		/// <summary>
		/// For provider, the base condition is used only when the header's provider column exists
		/// and is visible. Otherwise, including when Describe throws, the condition matches by
		/// prefix on the detail provider, or on the commodity's provider when the detail one is
		/// empty. For example, "P01" matches "P0123".
		/// </summary>
		public override string AddDetailCondition(string ls_item,string ls_data)
		{
			string ls_temp = string.Empty;
			string ls_value = string.Empty;
			string ls_provider = string.Empty;
			string ls_ent_nature = string.Empty;
			switch (ls_item)
			{
				case "provider":
					if(dw_1.DataWindowColumnExists("provider"))
					{
						try
						{
							ls_provider = dw_1.Describe("provider.visible");
						}
						catch
						{

						}
					}
					if(ls_provider == "1")
					{
						ls_value = base.AddDetailCondition(ls_item,ls_data);
					}
					else
					{
						ls_value = string.Format(" and (case when ifnull({0}.provider,'')='' then commodity.provider else {0}.provider end) like '{1}%' ",DetailTable,EscapeSqlText(ls_data));
					}
					break;
				default:
					ls_value = base.AddDetailCondition(ls_item,ls_data);
					break;
			}
			return ls_value;
		}
		/// <summary>
		/// The js argument is ignored, and the base builds a new request. moreorgan is added only
		/// when the current row is within range.
		/// </summary>
		public override g.xdic NewRequestJson(string as_type = "",g.xdic js=null)
        {
			string moreOrgan = string.Empty;
			DateTime ld_date1 = new DateTime(1900,1,1);
			DateTime ld_date2 = new DateTime(2099,12,31);
            js = base.NewRequestJson(as_type,null);
			if(dw_1.DataWindowColumnExists("moreitem") && dw_1.il_CurrentRow>0 && dw_1.il_CurrentRow <= dw_1.RowCount)
			{
				moreOrgan = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem") ? string.Empty : dw_1.GetItemString(dw_1.il_CurrentRow,"moreitem");
				js["moreorgan"] = moreOrgan;
			}
			// For batch requests with visible start and end date columns, the range falls back to
			// 1900-01-01 and 2099-12-31 when a date is null or there is no valid current row.
			if(as_type == "batch")
            {
            	if(dw_1.DataWindowColumnExists("startdate") && dw_1.DataWindowColumnExists("enddate") && dw_1.Describe("startdate.visible")=="1" && dw_1.Describe("enddate.visible")=="1")
            	{
            		if(dw_1.il_CurrentRow>0 && dw_1.il_CurrentRow <= dw_1.RowCount)
            		{
            		ld_date1 = dw_1.IsItemNull(dw_1.il_CurrentRow, "startdate") ? new DateTime(1900,1,1) : dw_1.GetItemDateTime(dw_1.il_CurrentRow,"startdate");
					ld_date2 = dw_1.IsItemNull(dw_1.il_CurrentRow, "enddate") ? new DateTime(2099,12,31) : dw_1.GetItemDateTime(dw_1.il_CurrentRow,"enddate");
            		}
					js["startdate"] = ld_date1;
					js["enddate"] = ld_date2;
            	}
            }
            return js;
        }
		public override bool ue_CheckData(int ai_state)
		{
			bool lb_return = false;
			string ls_id = is_billid;
			string ls_sql = string.Empty;
			string ls_result = string.Empty;
			string ls_organ = string.Empty;
			lb_return = base.ue_CheckData(ai_state);
			// A super user gets the base result with none of the checks below.
			if(UserType == "超级用户") return lb_return;
			switch (ai_state)
			{
				case 2:
					// Fails when any line's commodity sort starts with a category that is disabled
					// for this operator in operator_pur.
					ls_sql = string.Format(@"select 1 from adjust_chi,commodity,operator_pur where adjust_chi.id='{0}' 
						and commodity.code=adjust_chi.code and operator_pur.operator='{1}'
						and commodity.sort like concat(operator_pur.subapp_id,'%') 
						and operator_pur.type='类别'
						and operator_pur.state='禁用'",EscapeSqlText(ls_id),EscapeSqlText(op_code));
					ls_result = zg.GetString(ls_sql);
					if(ls_result != string.Empty)
					{
						MsgBox.ShowError("你没有权限(类别)对商品进行调价！");
						return false;
					}
					// Users without the FV right may not price below cost. Assembled and
					// joint-operation items are exempt.
					if(!uf_pur("FV"))
					{
						if(is_bill_code == "bill_042")
						{
							// bill_042 first refreshes each line's stock amount and cost from the
							// login organ's cur_stock, then compares the new price with the
							// average cost. For example, 10 units costing 55 give 5.50, so a new
							// price of 5.00 is refused. With no stock, spec_costprice is used
							// instead.
							ls_sql = string.Format(@"update adjust_chi inner join (select code,sum(amount) as amount,sum(sum_cost) as sum_cost from cur_stock where cur_stock.organ='{0}' group by code) as c1 on c1.code=adjust_chi.code
								set adjust_chi.stock_amou=c1.amount,adjust_chi.stock_cost=c1.sum_cost
								where adjust_chi.id='{1}';",EscapeSqlText(SYS.organ_code),EscapeSqlText(is_billid));
							zg.ExecuteSQLTransaction(ls_sql);
							ls_sql = string.Format("select 1 from adjust_chi where id='{0}' and price_new<(case when stock_amou>0 then stock_cost / stock_amou else spec_costprice end) and item_source not in ('组装商品','联营号','联营单品')",EscapeSqlText(is_billid));
							ls_result = zg.GetString(ls_sql);
							if(ls_result != string.Empty)
							{
								MsgBox.ShowError("新售价低于商品进价,你无负毛利变价权限!");
								return false;
							}
						}
						else
						{
							// Other bills compare against the stored stock average, or against
							// costprice when there is no stock.
							ls_sql = string.Format("select 1 from adjust_chi where id='{0}' and price_new<(case when stock_amou>0 then stock_cost / stock_amou else costprice end) and item_source not in ('组装商品','联营号','联营单品')",EscapeSqlText(is_billid));
							ls_result = zg.GetString(ls_sql);
							if(ls_result != string.Empty)
							{
								MsgBox.ShowError("新售价低于商品进价,你无负毛利变价权限!");
								return false;
							}
						}
					}
					if(ls_organ == string.Empty)ls_organ = OrganList;
					break;
				default:
					break;
			}
			// When every check passes, the base result is returned, so a base failure still fails
			// the check.
			return lb_return;
		}
		public override string AddCondition(string ls_item,string ls_value)
		{
			string ls_sql = string.Empty;
			// An empty value adds no condition.
			if(ls_value == string.Empty) return ls_sql;
			switch (ls_item)
			{
				case "organxxxxx":
					switch (WindowName)
					{
						case "w_bill_advent":
						case "w_bill_cecx":
						case "w_bill_agio":
							// For the three listed windows, a bill matches when its moreitem
							// contains the value or is empty, so bills without an organ list match
							// every organ.
							ls_sql = string.Format(" and ({0}.moreitem like concat('%','{1}','%') or ifnull({0}.moreitem,'')='') ", FathTable, EscapeSqlText(ls_value));
							break;
						default:
							ls_sql = base.AddCondition(ls_item, ls_value);
							break;
					}
					break;
				case "ent_nature":
					// Keeps bills with at least one detail line whose provider's ent_nature starts
					// with the value. This case names adjust_fath directly rather than FathTable.
					ls_sql = string.Format(" and exists(select 1 from adjust_chi where adjust_fath.id=adjust_chi.id and provider in (select code from provider where ent_nature like '{0}%')) ",EscapeSqlText(ls_value));
					break;
				default:
					ls_sql = base.AddCondition(ls_item, ls_value);
					break;
			}
			return ls_sql;
		}
		public override bool VerifyCommodityInfo(g.xdic rs, g.xdic cfg = null, string as_change = null)
		{
			
			// Only supplies the default list of allowed natures when the caller gives none; a
			// caller's cfg is passed through as is.
			if(cfg == null) cfg = new g.xdic(new object[]{"nature","单品,联营号,联营单品,散货,组装商品,散货进货码,产成品,生鲜成品,捆绑商品,服装商品"});
			return base.VerifyCommodityInfo(rs,cfg,as_change);
		}
		
	}
}
