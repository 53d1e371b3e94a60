/*
 * Shows a commodity grid with stock and price columns, queried through a commodity query window
 * and then narrowed on the client. The constructor registers the export menu item, a setting for
 * where purchase prices come from, and a radio parameter for department state. AddCondition(xdic)
 * turns query fields into predicates over sell_data, cur_stock and provider_price and records the
 * stock scope in as_organ_code. GenerateSQlQuery rewrites the generated SQL, and ModifyQueryResult
 * merges current special cost prices into the result. Three radio groups each keep a filter
 * fragment, and any change recombines all three into one grid filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Windows.Forms;
using System.Drawing;

using g;

namespace Jalmevik.Forest.Tiger
{
	class w_repo_commodity_grid_xgyy: w_basic_zgreport
	{

		/// <summary>
		/// One fragment per radio group, each empty or starting with " and ", so changing one group
		/// keeps the other two choices.
		/// </summary>
		public string
		is_Filter1 = string.Empty,
		is_Filter2 = string.Empty,
		is_Filter3 = string.Empty;

		/// <summary>
		/// Stock scope: the user's organ by default, "%" for all stock, or a specific organ, as set
		/// by AddCondition from stock_fw.
		/// </summary>
		public string as_organ_code=string.Empty;

		public w_repo_commodity_grid_xgyy()
		{
			is_MenuItems += ",m_savexls";

			// Columns offered by the advanced menu; the ApplicationConfig entry that follows
			// defines the MainCostprice setting read by GenerateSQlQuery.
			AdvanceMenu="code,barcode,name,spec,"+
				"sort,package,conversion,"+
				"unit,costprice,price,memprice,rate,"+
				"provider,producer,"+
				"keepday,grade,nature,operator,tax,"+
				"style,mark,"+
				"state,jjfs,recdate";

			(appconfig[ClassName] as xdic)["ApplicationConfig"]=new List<xdic> {
				new xdic{
					{"code","MainCostprice"},
					{"title","进价显示主供应商进价"},
					{"type","listbox"},
					{"value","供应商合同报价\t供应商合同报价/主供应商进价\t主供应商进价/"},
					{"default","供应商合同报价"},
					{"tips","表格查询所显示的进价取值方式!"}
				}
				,new xdic{
					{"code","remark"},
					{"title","备注"},
					{"type","text"},
					{"value",""},
					{"default",""},
				}
			};

			args = args ?? new xdic();
			// The depstate radio is read by AddCondition, where 未下部门 inverts the sell_data check.
			args["exparm"] = new xdic { { "type", "radio" }, { "name", "depstate" }, { "items", "正常,未下部门,已下部门" } };

			as_organ_code=SYS.organ_code;
		}

		public override void SetFormLayout()
		{
			base.SetFormLayout();

			GroupBox gbox1 = CreateHRedioBox("全部,负毛利,***%<毛利<***%","全部", 5, "gbox1");
			panel1.Controls.Add(gbox1);
			gbox1.Location = new Point(QuickBox.Right + 20,(panel1.Height - gbox1.Height ) / 2);
			gbox1.Text = "过滤";

			GroupBox gbox2 = CreateHRedioBox("全部,联营,自营,组装商品,散货资料","全部",  5, "gbox2");
			panel1.Controls.Add(gbox2);
			gbox2.Location = new Point(gbox1.Right + 20,(panel1.Height - gbox2.Height ) / 2);
			gbox2.Text = "商品性质";

			GroupBox gbox3 = CreateHRedioBox("全部,有库存,负库存,无库存","全部", 5, "gbox3");
			panel1.Controls.Add(gbox3);
			gbox3.Location = new Point(gbox2.Right + 20,(panel1.Height - gbox3.Height ) / 2);
			gbox3.Text = "库存过滤";
		}

		public override void ue_initializtion()
		{
			string any_sql = string.Empty;
			string ls_depcount = string.Empty;
			string ls_modify = string.Empty;
			base.ue_initializtion();

			Console.WriteLine("81:"+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			DSTable="commodity";
			is_query_window = "dw_datum_commodity_query";

			Console.WriteLine("82:"+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			dw_report.DataWindowObject="dw_repo_commodity_grid_xgyy";

			Console.WriteLine("83:"+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			any_sql=string.Format("select count(*) from sys_depart where organ_code='{0}'",SYS.organ_code);
			ls_depcount=zg.GetString(any_sql).Replace("\r\n","").Replace("\n","");

			Console.WriteLine("831:"+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			// Line breaks are stripped first; an empty count or one starting with 0 hides the
			// depart column, so "0" hides it but "10" does not.
			if(ls_depcount==string.Empty || ls_depcount.StartsWith("0"))
			{
				dw_report.Modify("depart.visible=0");
			}

			Console.WriteLine("84:"+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			// When the organ nature is "8" and JM_DisplayAll is "0", or the organ has a center id
			// and DisplayAllCommodity is "0", the base query is limited to items with a sell_data
			// row in this organ not marked 撤柜.
			if(OrganInfo.GetString("nature")=="8" && Program.GetSystemConfig("JM_DisplayAll","status","")=="0")
			{
				ls_modify=string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.organ='{0}' and ifnull(sell_data.state,'')<>'撤柜') ",SYS.organ_code);
				dw_report.is_sql=base_function.gf_add_where(dw_report.is_sql,ls_modify);
			}
			else if(OrganInfo.GetString("centerid")!=string.Empty && Program.GetSystemConfig("DisplayAllCommodity","status","")=="0")
			{
				ls_modify=string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and sell_data.organ='{0}' and ifnull(sell_data.state,'')<>'撤柜') ",SYS.organ_code);
				dw_report.is_sql=base_function.gf_add_where(dw_report.is_sql,ls_modify);
			}

			Console.WriteLine("85:"+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// With a return window set, a 返回 item is inserted before 导出 in the context menu.
			if(ReturnWindow!=string.Empty)
				dw_report.RightMenu = dw_report.RightMenu.Replace(",导出,",",返回,导出,");

			QuickBox.Focus();

			// The JSON export entry appears when the local computer name occurs anywhere in the
			// development computer setting, ignoring case, or when Debug is YES.
			if(base_function.DevelopmentComputer.ToLower().IndexOf(base_function.GetLocalComputerName().ToLower())>=0
				 ||sys_config["Debug"]=="YES")
			{
				dw_report.RightMenu=dw_report.RightMenu.Replace("&SQL高级检索&","&SQL高级检索&-&导出json数据&");
			}
		}

		public override void radio_CheckedChanged(object sender, EventArgs e)
		{
			RadioButton rb = null;
			string ls_text=string.Empty;
			string ls_filter=string.Empty;
			string ls_box=string.Empty;
			string ls_value=string.Empty;

			// The group is identified by its parent's name, which SetFormLayout sets to gbox1,
			// gbox2 or gbox3. Unchecking also raises this event, so only the newly checked button
			// acts.
			ls_box=(sender as RadioButton).Parent.Name;
			rb = sender as RadioButton;
			if (!rb.Checked) return;
			ls_text = rb.Text;

			switch (ls_box)
			{
			case "gbox1":
				switch (ls_text)
				{
				case "全部":
					is_Filter1 = string.Empty;

					break;
				case "负毛利":
					is_Filter1 = " and ((price > 0 and price < costprice) or (memprice>0 and memprice<costprice)) ";
					break;
				case "***%<毛利<***%":
				case "　　　%<毛利<　　　%":
				case "%<毛利<%":
					// The range option carries its text boxes in Tag; without them the event is
					// ignored and the previous filter stays.
					if (rb.Tag == null) return;
					string ls_where = string.Empty;
					List<TextBox> arrtext=(rb.Tag) as List<TextBox>;
					foreach (TextBox txt in arrtext)
					{
						ls_value = txt.Text;
						if (ls_value == string.Empty) continue;
						if (!base_function.IsNumber(ls_value)) continue;
						// Percent input becomes a fraction, so "15" gives 0.1500. textBox0200 sets
						// the lower margin bound and textBox0201 adds the upper one; empty or
						// non-numeric boxes add nothing.
						double val = double.Parse(ls_value) * 0.01;
						ls_value = val.ToString("0.0000");

						switch (txt.Name)
						{
						case "textBox0200":
							ls_where = string.Format(" and (price - costprice) / price >= {0} ", ls_value);
							break;
						case "textBox0201":
							ls_where += string.Format(" and (price - costprice) / price <= {0}  ", ls_value);
							break;
						}
					}
					is_Filter1 = ls_where;
					break;
				}
				break;
			case "gbox2":
				switch (ls_text)
				{
				case "全部":
					is_Filter2 = string.Empty;
					break;
				case "联营":
					is_Filter2 = " and (nature like '联营%') ";
					break;
				case "自营":
					is_Filter2 = " and (nature not like '联营%') ";
					break;
				case "组装商品":
					is_Filter2 = " and (nature like '组装商品') ";
					break;
				case "散货资料":
					is_Filter2 = " and (not isnull(plu)) and plu<>'' "; break;
				}
				break;
			case "gbox3":
				switch (ls_text)
				{
				case "全部":
					is_Filter3 = string.Empty;
					break;
				case "有库存":
					is_Filter3 = " and (not isnull(stock_amou)) and stock_amou<>0 ";
					break;
				case "负库存":
					is_Filter3 = " and stock_amou<0 ";
					break;
				case "无库存":
					is_Filter3 = " and (isnull(stock_amou) or stock_amou=0) "; break;
				}
				break;
			}

			if (is_Filter1 != string.Empty) ls_filter += is_Filter1;
			if (is_Filter2 != string.Empty) ls_filter += is_Filter2;
			if (is_Filter3 != string.Empty) ls_filter += is_Filter3;

			// Each fragment begins with " and ", so a leading 1=1 makes the joined text a valid
			// expression: 负毛利 plus 联营 gives " 1=1 and ((price > 0 ...)) and (nature like '联营%') ".
			// With every group on 全部 the filter is empty and all rows show.
			if (ls_filter != string.Empty) ls_filter = " 1=1 " + ls_filter;
			dw_report.SetRedrawOff();
			dw_report.SetFilter(ls_filter);
			dw_report.Filter();
			dw_report.SetRedrawOn();
		}
		public override void dw_report_DoubleClick(object sender, EventArgs e)
		{
			List<object> args=new List<object>();
			args.Add(dw_report);
			args.Add("查看资料");
			RightMenuClicked(args);
		}

		//重写查询语句，按供应商指定表查询
		public override string GenerateSQlQuery(xdic dic,string ls_sql)
		{
			string provider=string.Empty;
			string ls_sqladd=string.Empty;

			ls_sql=base.GenerateSQlQuery(dic,ls_sql);
			provider = dic?.GetString("provider");
			// Only a single provider code that is numeric or equals mysafe qualifies. Unless
			// MainCostprice is 主供应商进价, the query reads shop_commodity under the commodity alias;
			// this replacement is case-sensitive.
			if(provider!=null && provider!=string.Empty && provider.IndexOf(",")<0 
					&& (base_function.IsNumber(provider) || provider=="mysafe"))
			{
				if(GetWindowConfig("MainCostprice","message","")!="主供应商进价")
					ls_sql=Regex.Replace(ls_sql,"FROM commodity","FROM shop_commodity commodity");
			}

			if (dic?.GetString("organ")!=string.Empty) ls_sqladd+=string.Format(" and cur_stock.organ like '{0}%' ",dic?.GetString("organ"));
			if (dic?.GetString("depart")!=string.Empty) ls_sqladd+=string.Format(" and cur_stock.depart like '{0}%' ",dic?.GetString("depart"));

			// Organ and depart prefixes are spliced into the cur_stock join, so organ 01 gives
			// "commodity.code=cur_stock.code and cur_stock.organ like '01%' and". If that join
			// text is absent, the SQL is unchanged.
			if(ls_sqladd!=string.Empty)
				ls_sql=Regex.Replace(ls_sql,"commodity.code=cur_stock.code and"
				,"commodity.code=cur_stock.code "
				+ls_sqladd+
				" and ",RegexOptions.IgnoreCase);

			return ls_sql;
		}

		//重写重写查询条件语句
		public override string AddCondition(xdic dic)
		{
			string ls_sql=string.Empty;
			string ls_value=string.Empty;
			string ls_condition=string.Empty;
			string depstate=string.Empty;
			string organ=string.Empty;
			string depart=string.Empty;

			if(dic==null) return ls_sql;

			// This writes back into dic, so 未下部门 without an organ checks the user's own organ in
			// the clauses below.
			if(dic.GetString("depstate")=="未下部门" && dic.GetString("organ")==string.Empty)
				dic["organ"]=SYS.organ_code;
			organ=dic.GetString("organ").Replace("'","''");
			depart=dic.GetString("depart").Replace("'","''");

			// Keys named where, empty keys, null or DBNull values and empty strings are skipped.
			foreach(KeyValuePair<string,object> set in dic)
			{
				if(set.Key.ToLower()=="where")
					continue;

				if (set.Key == string.Empty)
				{
					continue;
				}
				if(set.Value==null || set.Value is System.DBNull)
				{
					continue;
				}

				if(set.Value is string && set.Value.ToString()==string.Empty)
				{
					continue;
				}

				switch(set.Key.ToLower())
				{
				case "organ":
					// With 未下部门 the check is inverted, keeping items with no active sell_data row
					// (state not 禁用 or 撤柜) under the organ and depart prefixes. When organ is set,
					// this clause already covers depart.
					if(dic.GetString("depstate")=="未下部门")
						ls_sql+=string.Format(" and not exists(select 1 from sell_data where sell_data.code=commodity.code and ifnull(sell_data.state,'') not in ('禁用','撤柜') and sell_data.organ like '{0}%' and sell_data.depart like '{1}%')"
						,organ,depart);
					else
						ls_sql+=string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and ifnull(sell_data.state,'') not in ('禁用','撤柜') and sell_data.organ like '{0}%' and sell_data.depart like '{1}%')"
						,organ,depart);
					break;
				case "depart":
					//此段要求,当organ为空时剔除其他无本查询档口的商品
					if(dic.GetString("organ")==string.Empty)
						ls_sql+=string.Format(" and exists(select 1 from sell_data where sell_data.code=commodity.code and ifnull(sell_data.state,'') not in ('禁用','撤柜') and sell_data.depart like '{1}%')"
						,organ,depart);
					break;
				case "stock_statu":
					ls_value=set.Value.ToString();
					// Each stock state checks cur_stock under the same prefixes. A value starting
					// with a comparison sign is appended to having sum(amount) as written, so
					// ">10" keeps items whose summed stock exceeds 10.
					if(ls_value=="无库存")
					{
						ls_sql+=string.Format(" and not exists(select 1 from cur_stock where cur_stock.code=commodity.code and cur_stock.organ like '{0}%' and cur_stock.depart like '{1}%') "
						,organ,depart);
					}if(ls_value=="有库存")
					{
						ls_sql+=string.Format(" and exists(select 1 from cur_stock where cur_stock.code=commodity.code and cur_stock.organ like '{0}%' and cur_stock.depart like '{1}%') "
						,organ,depart);
					}
					if(ls_value=="负库存")
					{
						ls_sql+=string.Format(" and exists(select 1 from cur_stock where cur_stock.amount<0 and cur_stock.code=commodity.code  and cur_stock.organ like '{0}%' and cur_stock.depart like '{1}%') "
						,organ,depart);
					}if(ls_value.StartsWith(">") || ls_value.StartsWith("<") || ls_value.StartsWith(">"))
					{
						ls_sql+=string.Format(@" and exists(select 1 from cur_stock where cur_stock.code=commodity.code and cur_stock.organ like '{0}%' and cur_stock.depart like '{1}%'
									group by cur_stock.code having sum(cur_stock.amount){2}) ",organ,depart,ls_value);
					}
					break;
				case "provider":
					ls_value=set.Value.ToString().Replace("'","''");
					// With 所有商品, items also match when a provider_price row in 正常 state with an
					// empty organ names the provider.
					if(dic.GetString("provider_fw")=="所有商品")
					{
						ls_sql+=string.Format(" and (commodity.provider like '{0}%' or exists(select 1 from provider_price where provider_price.provider like '{0}%' and provider_price.organ='' and provider_price.code=commodity.code and provider_price.state='正常')) ",ls_value);
					}else{
						ls_sql+=string.Format(" and commodity.provider like '{0}%' ",ls_value);
					}
					break;
				case "depstate":
					break;
				case "mark":
					ls_value=set.Value.ToString().Replace("'","''");
					ls_sql+=string.Format(" and commodity.mark like '{0}%' ",ls_value);
					break;
				default:
					// Other keys go to AddCondition(item, value), with DateTime values formatted
					// to seconds first.
					ls_value = set.Value.ToString();
					if(set.Value is DateTime) ls_value=((DateTime)set.Value).ToString("yyyy-MM-dd HH:mm:ss");
					ls_condition = AddCondition(set.Key, ls_value);
					if(ls_condition!=string.Empty) ls_sql+=ls_condition;
					break;
				}
			}
			// 本店库存 or an empty value means the user's organ, 所有库存 means "%", and any other value
			// is taken as the organ itself.
			switch(dic.GetString("stock_fw"))
			{
			case "本店库存":
				as_organ_code=SYS.organ_code;
				break;
			case "所有库存":
				as_organ_code="%";
				break;
			case "":
				as_organ_code=SYS.organ_code;
				break;
			default:
				as_organ_code=dic.GetString("stock_fw");
				break;
			}
			return ls_sql;
		}

		//重写返回结果代码，做自定义操作
		public override string ModifyQueryResult(IForestConnection zg1, object obj)
		{
			string ls_return = string.Empty;
			string ls_json = string.Empty;
			bool isChanged = false;
			List<xdic> rows = null;
			string organ_code = string.Empty;
			string depart = string.Empty;
			string code = string.Empty;
			string querySQL = string.Empty;
			string codes = string.Empty;
			string sqladdwhere = string.Empty;

			try{
				dw_temp.SetRedrawOff();
				try
				{
					// Under 1000 rows the lookup is restricted to the loaded codes, quoted and
					// joined like 'A','B'. Larger results fetch every current special cost price
					// for the organ.
					if(dw_temp.RowCount<1000)
					{
						List<xdic> json = dw_temp.ExportJson(1,dw_temp.RowCount,"exportcolumn=,code,");
						codes = "\'"+string.Join("\',\'",
						                         json.Select((row)=>{return row.GetString("code");}))
									+"\'";
					}

					//成本价
					sqladdwhere = string.Empty;
					// Only periods ending today or later count. Future starts sort first and
					// already-started ones last, earliest start first within each group.
					querySQL=string.Format(@"select organ,depart,code,spec_costprice from specicost_info where enddate>=date_format(now(),'%Y-%m-%d') and organ='{0}' ",SYS.organ_code);

					if(codes!=string.Empty) sqladdwhere+=string.Format(" and specicost_info.code in ({0}) ",codes);


					sqladdwhere+="  and enddate>=startdate";
					querySQL+=sqladdwhere+" order by (case when specicost_info.startdate<=date_format(now(),'%Y-%m-%d') then 99999 else 0 end) asc,specicost_info.startdate asc ";
					rows = zg.GetSQLJSon(querySQL) as List<xdic>;
				}catch{}

				code = "code";
				if (rows != null && rows.Count>0)
				{
					dw_temp.UpdateFromJson(rows,code,"spec_costprice");
					isChanged = true;
				}

				if (isChanged)
				{
					ls_json = dw_temp.Describe("DataWindow.Data");
					obj = ls_json;
				}
				ls_json = base.ModifyQueryResult(zg1,obj);
			}finally{
				dw_temp.SetRedrawOn();
			}
			return ls_json;
		}

	}
}
