/*
 * Builds the query text for a query window and adjusts what comes back. Two methods assemble fixed
 * grouped SQL for stock and visit reports: a comma-wrapped list of group names switches columns on
 * inside the SQL, and filter entries from a g.xdic are appended as " and ..." clauses through
 * base_function.gf_add_where. GenerateSQlQuery, GenerateProcedureString and the AddCondition
 * overloads turn condition values, read from a dictionary or from row 1 of a DataWindow, into
 * where clauses and placeholder values. The window's own public fields serve as a second source of
 * values through reflection. After retrieval, GetOtherResult deletes dw_main rows that purList
 * marks as disabled for the operator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using System.Windows.Forms;

using Sybase.DataWindow;
using System.Web;
using System.Data.OleDb;

namespace Jalmevik.Forest.Tiger
{
    public partial class w_basic_window : wpfc_w_sheet
    {
        /// <summary>
        /// Permission rows read by GetOtherResult, each with type, state and subapp_id entries.
        /// While it is null, the ?. lookups give null and no rows are removed.
        /// </summary>
        public List<g.xdic> purList { get; set; } = null;


        /// <summary>
        ///  获取 当前库存的记录
        /// </summary>
        /// <param name="qs"></param>商品编码 array    as_data
        /// <param name="as_group_fs"></param>分组字段
        /// <returns></returns>
        public virtual List<g.xdic> GetCurStockInfo(g.xdic qs, string as_group_fs = "")
        {
            string sql = string.Empty;
            List<g.xdic> ls = null;
            string ls_condition = string.Empty;

            // With no group list given, the stock is grouped by commodity only.
            if (as_group_fs == string.Empty)
                as_group_fs = "商品编号";
            // Wrapping in commas lets each like '%,name,%' test in the SQL match a whole group
            // name. For example, "门店,商品编号" becomes ",门店,商品编号,", which switches on organ and code.
            // Depart, acceptid and provider then come out as null or '' for every row, so they
            // collapse into one group.
            as_group_fs = "," + as_group_fs + ",";

            // The kd column joins the five keys with commas, using '' for keys that are switched
            // off, so the example grouping gives a key such as "A01,,C001,,". The having clause
            // drops groups whose total amount is zero. As a result, every returned row has a
            // non-zero divisor for stock_costprice.
            sql = string.Format(
                @"select
				(case when '{0}' like '%,门店,%' then cur_stock.organ else null end) as organ,
				(case when '{0}' like '%,部门,%' then cur_stock.depart else null end) as depart,
				(case when '{0}' like '%,商品编号,%' or '{0}' like '%,商品编码,%' then cur_stock.code else null end) as code,
				(case when '{0}' like '%,批次,%' then cur_stock.acceptid else null end) as acceptid,
				(case when '{0}' like '%,供应商,%' then cur_stock.provider else null end) as provider,
				sum(cur_stock.amount) as stock_amou,
				sum(cur_stock.sum_cost) as stock_cost,
				sum(cur_stock.sum_price) as stock_price,
				sum(cur_stock.sum_cost) / sum(cur_stock.amount) as stock_costprice,
				concat((case when '{0}' like '%,门店,%' then cur_stock.organ else '' end),',',
					(case when '{0}' like '%,部门,%' then cur_stock.depart else '' end),',',
					(case when '{0}' like '%,商品编号,%' or '{0}' like '%,商品编码,%' then cur_stock.code else '' end),',',
					(case when '{0}' like '%,批次,%' then cur_stock.acceptid else '' end),',',
					(case when '{0}' like '%,供应商,%' then cur_stock.provider else '' end)) as kd
			from cur_stock,commodity
			where cur_stock.code=commodity.code
			group by 
				(case when '{0}' like '%,门店,%' then cur_stock.organ else null end),
				(case when '{0}' like '%,部门,%' then cur_stock.depart else null end),
				(case when '{0}' like '%,商品编号,%' or '{0}' like '%,商品编码,%' then cur_stock.code else '' end),
				(case when '{0}' like '%,批次,%' then cur_stock.acceptid else '' end),
				(case when '{0}' like '%,供应商,%' then cur_stock.provider else '' end)
			having sum(cur_stock.amount)<>0
				", as_group_fs.Replace("'", "''"));

            // 根据筛选条件进行筛选
            foreach (KeyValuePair<string, object> de in qs)
            {
                // Entries with an empty key, a null value or an empty string value add no
                // condition.
                if (de.Key == string.Empty) continue;
                if (de.Value == null) continue;
                if (de.Value is string && de.Value.ToString() == string.Empty) continue;

                switch (de.Key)
                {
                    case "organ":
                    case "depart":
                    case "provider":
                    case "code":
                    case "acceptid":
                        // Identifier keys compare for equality on cur_stock. The key itself
                        // becomes the column name, which is why only the listed keys are accepted.
                        ls_condition += string.Format(" and cur_stock.{0}='{1}' ", de.Key, de.Value.ToString().Replace("'", "''"));
                        break;
                    case "sort":
                        // A category code matches as a prefix, so sort "01" also takes "0101".
                        ls_condition += string.Format(" and commodity.{0} like '{1}%' ", de.Key, de.Value.ToString().Replace("'", "''"));
                        break;
                    case "name":
                    case "spec":
                    case "spell":
                    case "main_barcode":
                    case "producer":
                    case "mark":
                        // Text fields of commodity match anywhere in the value.
                        ls_condition += string.Format(" and commodity.{0} like '%{1}%' ", de.Key, de.Value.ToString().Replace("'", "''"));
                        break;
                    case "barcode":
                        // A barcode matches when any row of comm_barcode for the commodity ends
                        // with the given text. Keys not listed in the switch are ignored.
                        ls_condition += string.Format(" and exists(select 1 from comm_barcode where comm_barcode.barcode like '%{1}' and comm_barcode.code=commodity.code) ", de.Key, de.Value.ToString().Replace("'", "''"));
                        break;
                }
            }
            if (ls_condition != string.Empty) sql = base_function.gf_add_where(sql, ls_condition);

            // The result is null if GetSQLJSon returns something other than a List<g.xdic>.
            ls = zg.GetSQLJSon(sql) as List<g.xdic>;
            return ls;
        }


        /// <summary>
        /// 获取 往来账记录
        /// </summary>
        /// <param name="qs"></param>
        /// <param name="as_type"></param>
        /// <param name="as_group_fs"></param>
        /// <returns></returns>
        public virtual List<g.xdic> GetCommerInfo(g.xdic qs, string as_type, string as_group_fs = "", long as_comers = 0)
        {
            string sql = string.Empty;
            List<g.xdic> ls = null;
            string ls_condition = string.Empty;
            string ls_group = string.Empty;

            if (as_group_fs == string.Empty)
                as_group_fs = "商品编号";
            // Same comma wrapping as in GetCurStockInfo. Here the tested names are 日期, 门店 and the
            // as_type value itself.
            as_group_fs = "," + as_group_fs + ",";

            // ls_group only names the alias of the third column. That column is always filled from
            // shop_repo.depart. It is non-null only when as_type appears in the group list and
            // depart is not ''.
            switch (as_type)
            {
                case "供应商":
                    ls_group = "provider";
                    break;
                case "门店":
                    ls_group = "xxx";
                    break;
                case "部门":
                    ls_group = "depart";
                    break;
                case "类别":
                    ls_group = "sort";
                    break;
            }

            // comer_rate divides each group's cover by as_comers. For example, 50 / 200 gives
            // 0.25. When as_comers is 0, the group's own sum is the divisor, so the rate is 1 for
            // any non-zero sum. Rows are limited to shop_repo.type equal to as_type.
            sql = string.Format(
                @"select
				(case when '{0}' like '%,日期,%' then shop_repo.busdate else null end) as busdate,
				(case when '{0}' like '%,门店,%' then shop_repo.organ else null end) as organ,
				(case when '{0}' like '%,{1},%' and shop_repo.depart <> '' then shop_repo.depart else null end) as {2},
				sum(shop_repo.cover) as comer,
				round(sum(shop_repo.cover) /(case when {3}=0 then sum(shop_repo.cover) else {3} end),3) as comer_rate,
				sum(shop_repo.sum_price) as sum_price
			from shop_repo
			where type='{1}'
			group by
				(case when '{0}' like '%,日期,%' then shop_repo.busdate else null end),
				(case when '{0}' like '%,门店,%' then shop_repo.organ else null end),
				(case when '{0}' like '%,{1},%' and shop_repo.depart <> '' then shop_repo.depart else null end)", as_group_fs.Replace("'", "''"), (as_type ?? string.Empty).Replace("'", "''"), ls_group, as_comers);

            // 根据筛选条件进行筛选
            foreach (KeyValuePair<string, object> de in qs)
            {
                if (de.Key == string.Empty) continue;
                if (de.Value == null) continue;
                if (de.Value is string && de.Value.ToString() == string.Empty) continue;

                switch (de.Key)
                {
                    case "organ":
                        // Organ matches anywhere in shop_repo.organ here, unlike the equality test
                        // in the stock query.
                        ls_condition += string.Format(" and shop_repo.organ like '%{1}%' ", de.Key, de.Value.ToString().Replace("'", "''"));
                        break;
                    case "busdate1":
                    case "startdate":
                        // A date bound is added only when ForestJson.IsDateTime accepts the entry.
                        // Both key spellings of each bound are honoured, so both can add the same
                        // clause.
                        if (!ForestJson.IsDateTime(qs, de.Key)) continue;
                        ls_condition += string.Format(" and shop_repo.busdate>='{1}' ", de.Key, de.Value.ToString().Replace("'", "''"));
                        break;
                    case "busdate2":
                    case "enddate":
                        if (!ForestJson.IsDateTime(qs, de.Key)) continue;
                        ls_condition += string.Format(" and shop_repo.busdate<='{1}' ", de.Key, de.Value.ToString().Replace("'", "''"));
                        break;
                }
            }
            if (ls_condition != string.Empty) sql = base_function.gf_add_where(sql, ls_condition);

            ls = zg.GetSQLJSon(sql) as List<g.xdic>;
            return ls;
        }


        /// <summary>
        /// Default hook that accepts the row; a window can override it.
        /// </summary>
        public virtual bool SelectQueryRow(n_dwobject dw_detail)
        {

            return true;
        }


        #region 扩展方法
        /// <summary>
        /// 对查询出的结果再自动
        /// </summary>
        /// <param name="zg1"></param>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public virtual string ModifyQueryResult(IForestConnection zg1, object obj1)
        {
            // Default passes a string result through unchanged. Any other object type yields null.
            return obj1 as string;
        }

        /// <summary>
        /// 增加一些激活等控制
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public virtual bool SetOtherQueryCondition(g.xdic dic)
        {
            // 将用户设置存储下来 target
            if (dic.ContainsKey("parm"))
            {
                // A parm entry that is not a g.xdic ends the call without copying anything.
                g.xdic parm = dic["parm"] as g.xdic;
                if (parm == null) return true;
                // Copies the current value of each public field of the concrete window class that
                // holds a string, DateTime or value type into parm under the field's name. Keys
                // already present in parm keep their value, so settings given by the caller win.
                foreach (System.Reflection.FieldInfo fi in this.GetType().GetFields())
                {
                    object fieldvalue = fi.GetValue(this);
                    if (fieldvalue != null && (fieldvalue is string || fieldvalue is DateTime || fieldvalue.GetType().IsValueType))
                    {
                        if (parm.ContainsKey(fi.Name)) continue;
                        if (fieldvalue is string || fieldvalue is DateTime || fieldvalue.GetType().IsValueType)
                            parm[fi.Name] = fi.GetValue(this);
                    }
                }
            }
            return true;
        }

        public virtual string GetQuerySyntax(n_dwobject dwt)
        {
            // Default query text is the DataWindow object's own SQL.
            return dwt.is_sql;
        }

        /// <summary>
        /// 根据权限对结果集进行调整
        /// </summary>
        public virtual bool GetOtherResult(IForestConnection zg1, g.xdic qs)
        {
            string ls_filter = string.Empty, ls_guile = string.Empty, ls_code = string.Empty;
            int li_find = 0;
            // The super-user type skips every permission filter.
            if (UserType == "超级用户") return true;
            List<g.xdic> list = purList?.FindAll(row => row.GetString("type") == "部门" && row.GetString("state") == "禁用");
            if (list != null && list.Count > 0)
            {
                // Builds a quoted list of the disabled department codes, e.g. 'D1','D2'. The list
                // is tested only against columns that exist in dw_main and are visible.
                ls_code = "'" + String.Join("','", list.Select<g.xdic, string>(row => row.GetString("subapp_id"))) + "'";
                if (dw_main.DataWindowColumnExists("depart") && dw_main.Describe("depart.visible") == "1") ls_filter += string.Format(" or (depart in ({0})) ", ls_code);
                if (dw_main.DataWindowColumnExists("import") && dw_main.Describe("import.visible") == "1") ls_filter += string.Format(" or (import in ({0})) ", ls_code);
                if (dw_main.DataWindowColumnExists("export") && dw_main.Describe("export.visible") == "1") ls_filter += string.Format(" or (export in ({0})) ", ls_code);
            }

            // Disabled tax types are matched against the acctype column in the same way.
            list = purList?.FindAll(row => row.GetString("type") == "纳税方式" && row.GetString("state") == "禁用");
            if (list != null && list.Count > 0)
            {
                ls_code = "'" + String.Join("','", list.Select<g.xdic, string>(row => row.GetString("subapp_id"))) + "'";
                if (dw_main.DataWindowColumnExists("acctype") && dw_main.Describe("acctype.visible") == "1") ls_filter += string.Format(" or (acctype in ({0})) ", ls_code);
            }
            if (ls_filter == string.Empty) return true;

            // The leading " 1<>1 " is always false, so the expression reduces to the or'ed tests.
            // For example: 1<>1 or (depart in ('D1','D2')).
            ls_filter = " 1<>1 " + ls_filter;
            li_find = dw_main.FindRow(ls_filter, 1, dw_main.RowCount);
            // Each search starts again at row 1 because deleting a row shifts the rows below it.
            // The loop stops when FindRow returns 0 or less.
            while (li_find > 0)
            {
                dw_main.DeleteRow(li_find);
                li_find = dw_main.FindRow(ls_filter, 1, dw_main.RowCount);
            }
            return true;
        }

        //需要在具体子窗口中调用这个方法
        public virtual string AddOperatorPurCondition(string as_sql)
        {
            // op_code is supplied as the operator. The default two-argument version leaves the SQL
            // unchanged.
            return AddOperatorPurCondition(as_sql, op_code);
        }
        public virtual string AddOperatorPurCondition(string as_sql, string as_operator)
        {
            return as_sql;
        }


        // 多商户条件过滤
        public virtual string GetProviderList(string ls_organ_code)
        {
            // Default returns an empty list. AddProviderToQuery then adds nothing.
            return string.Empty;
        }

        // 用于多商户条件过滤
        /// <summary>
        /// 别的窗口照本复制即可
        /// </summary>
        public virtual string AddProviderToQuery(string ls_sql, string ls_provider_list)
        {
            string ls_1 = string.Empty;
            // Provider filtering applies only when DSTable is set, the list is not empty, and the
            // window is a shop window or the module file is shopex. The list is inserted as given,
            // so it must already be a quoted, comma-separated list.
            if (DSTable != string.Empty && ls_provider_list != string.Empty &&
                (is_ShopWindow.ToUpper() == "YES" || Jalmevik.NoName.ModuleFileName.ToLower() == "shopex"))
            {
                ls_sql = base_function.gf_add_where(ls_sql, " and " + DSTable +
                    ".provider in (" + ls_provider_list + ")");
                // 如果是审核的表，同时将 verifier 为null的记录去掉
                if (DSTable.ToLower().EndsWith("_fath") || ls_sql.ToLower().IndexOf(DSTable.ToLower() + ".verifier") > 0)
                {
                    ls_1 = " and " + DSTable + ".verifier is not null and " + DSTable + ".verifier<>'' ";
                    ls_sql = base_function.gf_add_where(ls_sql, ls_1);
                }
            }
            return ls_sql;
        }

        public virtual string GenerateProcedureString(g.xdic dic, string ls_sql)
        {
            string value = string.Empty;
            // Normalises text such as "1 execute p;1 @a=:x" to "execute p; @a=:x". The part after
            // the single ';' is then read as a comma-separated list of @name=:value pairs. More
            // than one ';' gives an empty result.
            ls_sql = ls_sql.Replace("1 execute", "execute").Replace(";1 @", "; @");
            string[] ls_1 = ls_sql.Split(';');
            if (ls_1.Length > 2) return string.Empty;

            // Only the values are appended, by position. For example, "execute p; @a=:as_organ"
            // with dic organ = "A01" becomes "execute p 'A01'". The as_ prefix is dropped when dic
            // has no key with it.
            ls_sql = ls_1[0] + " ";
            if (ls_1.Length > 1)
            {
                string[] para = ls_1[1].Split(',');
                for (int i = 0; i < para.Length; i++)
                {
                    if (para[i].Trim() == string.Empty) continue;
                    string[] ls_2 = para[i].Split('=');
                    if (ls_2.Length == 2)
                    {
                        // 自动过滤掉参数
                        string ls_para = ls_2[1].Replace(":", "").Trim();
                        // 将as_ 去掉，再处理替换之
                        if (!dic.ContainsKey(ls_para) && ls_para.StartsWith("as_"))
                        {
                            ls_para = ls_para.Substring(3);
                        }
                        if (dic.ContainsKey(ls_para))
                        {
                            if (dic[ls_para] == null || dic[ls_para] is DBNull)
                            {
                                // Null and DBNull become the SQL literal null. Dates keep only the
                                // day, strings are quoted with doubled quotes, and other value
                                // types use ToString. Any other object skips the parameter
                                // entirely.
                                value = "null";
                            }
                            else if (dic[ls_para] is DateTime)
                            {
                                value = "'" + ((DateTime)dic[ls_para]).ToString("yyyy-MM-dd") + "'";
                            }
                            else if (dic[ls_para] is string)
                            {
                                value = "'" + dic[ls_para].ToString().Replace("'", "''") + "'";
                            }
                            else if (dic[ls_para] is ValueType)
                            {
                                value = dic[ls_para].ToString();
                            }
                            else
                            {
                                continue;
                            }

                            // Commas inside a value are turned into '#', so they cannot be read as
                            // a further parameter separator.
                            value = value.Replace(",", "#");
                            // An empty operator parameter is filled with the current op_code.
                            if (ls_para.ToLower() == "operator" && (value == string.Empty || value == "''")) value = "'" + op_code + "'";
                            // A comma is added after every value except the last pair.
                            ls_sql = ls_sql + value + (i == para.Length - 1 ? string.Empty : ",");
                        }
                        else ls_sql += para[i];
                    }
                    else
                    {
                        ls_sql += para[i];
                    }
                }
            }
            if (dic == null) dic = new g.xdic();
            return ls_sql;
        }
        // windows端窗体连接并按回车调用
        public virtual string GenerateProcedureString(n_dwobject dw_source, string ls_sql)
        {
            // Same parsing as the dictionary version, but values come from row 1 of dw_source.
            ls_sql = ls_sql.Replace("1 execute", "execute").Replace(";1 @", "; @");
            string[] ls_1 = ls_sql.Split(';');
            if (ls_1.Length > 2) return string.Empty;

            ls_sql = ls_1[0] + " ";
            if (ls_1.Length > 1)
            {
                string[] para = ls_1[1].Split(',');
                for (int i = 0; i < para.Length; i++)
                {
                    if (para[i].Trim() == string.Empty) continue;
                    string[] ls_2 = para[i].Split('=');
                    if (ls_2.Length == 2)
                    {
                        // 自动过滤掉参数
                        string ls_para = ls_2[1].Replace(":", "").Trim();
                        if (!dw_source.DataWindowColumnExists(ls_para))
                        {
                            // Every "as_" in the name is removed, not only a leading one, before
                            // the column lookup is tried again.
                            ls_para = ls_para.Replace("as_", "");
                        }
                        if (dw_source.DataWindowColumnExists(ls_para))
                        {
                            // TextGenerateSQL is given the coltype with any size part cut off. For
                            // example, "char(20)" is passed as "char".
                            string value = dw_source.DataWindowGetData(1, ls_para, DataBuffer.Primary, "yes");
                            string ls_type = dw_source.Describe(ls_para + ".coltype").ToLower();
                            if (ls_type.IndexOf("(") > 0) ls_type = ls_type.Substring(0, ls_type.IndexOf("("));
                            value = dw_source.TextGenerateSQL(value, ls_type);
                            value = value.Replace(",", "#");
                            // 将操作员改为负责人
                            if (ls_para.ToLower() == "operator" && (value == string.Empty || value == "''"))//透出的如果不可见的USER_CODE值为空则按op_code赋值
                            {
                                // An empty operator is replaced by op_code only when that column
                                // is hidden, so a visible operator column left empty stays empty.
                                ls_type = dw_source.Describe(ls_para + ".visible");
                                if (ls_type == "0") value = "'" + op_code + "'";
                            }
                            ls_sql = ls_sql + value + (i == para.Length - 1 ? string.Empty : ",");
                        }
                        else ls_sql += para[i];
                    }
                    else
                    {
                        ls_sql += para[i];
                    }
                }
            }
            return ls_sql;
        }

        public virtual string GenerateSQlQuery(g.xdic dic, string ls_sql)
        {
            string ls_value = string.Empty;
            string ls_where = string.Empty;
            string ls_where_temp = string.Empty;

            if (dic != null)
            {
                // The order matters. First come the per-key conditions, then a raw where entry,
                // then placeholder replacement, and last the AddOtherCondition clauses, all joined
                // through gf_add_where.
                ls_where = AddCondition(dic);
            }
            if (ls_where.Trim() != string.Empty) ls_sql = base_function.gf_add_where(ls_sql, ls_where);

            if (dic != null && dic.ContainsKey("where")) ls_where_temp = dic.GetString("where");
            // The raw where text is used only when it is longer than 10 characters.
            if (ls_where_temp.Length > 10) ls_sql = base_function.gf_add_where(ls_sql, ls_where_temp);

            // Placeholder replacement runs only when the text contains :as, :ai, :il or :is.
            if ((ls_sql.IndexOf(":as") > 0 || ls_sql.IndexOf(":ai") > 0 || ls_sql.IndexOf(":il") > 0)
                || ls_sql.IndexOf(":is") > 0
                )
            {
                // 子类要使用的参数
                foreach (FieldInfo fi in this.GetType().GetFields())
                {
                    object fieldvalue = fi.GetValue(this);
                    if (fieldvalue != null && (fieldvalue is string || fieldvalue is DateTime || fieldvalue.GetType().IsValueType))
                    {
                        if (fieldvalue is string || fieldvalue is DateTime)
                        {
                            // Prefixed forms are replaced before the bare :name form. String and
                            // DateTime fields go in quoted, with quotes doubled, and DateTime uses
                            // its default ToString format. The field name serves as a regex
                            // pattern.
                            ls_sql = System.Text.RegularExpressions.Regex.Replace(ls_sql, ":as_" + fi.Name, "'" + fi.GetValue(this).ToString().Replace("'", "''") + "'");
                            ls_sql = System.Text.RegularExpressions.Regex.Replace(ls_sql, ":" + fi.Name, "'" + fi.GetValue(this).ToString().Replace("'", "''") + "'");
                        }
                        else if (fieldvalue.GetType().IsValueType)
                        {
                            // Numeric and other value-type fields go in unquoted, under the :as_,
                            // :il_, :ai_ and bare prefixes.
                            ls_sql = System.Text.RegularExpressions.Regex.Replace(ls_sql, ":as_" + fi.Name, fi.GetValue(this).ToString());
                            ls_sql = System.Text.RegularExpressions.Regex.Replace(ls_sql, ":il_" + fi.Name, fi.GetValue(this).ToString());
                            ls_sql = System.Text.RegularExpressions.Regex.Replace(ls_sql, ":ai_" + fi.Name, fi.GetValue(this).ToString());
                            ls_sql = System.Text.RegularExpressions.Regex.Replace(ls_sql, ":" + fi.Name, fi.GetValue(this).ToString());
                        }
                    }
                }
            }

            // Dictionary values fill the remaining :as_ placeholders only when
            // ReplaceFromQueryWindow is "YES".
            if (dic != null && (ls_sql.IndexOf(":as") > 0 || ls_sql.IndexOf(":ai") > 0 || ls_sql.IndexOf(":il") > 0 || ls_sql.IndexOf(":is") > 0) && ReplaceFromQueryWindow == "YES")
            {
                // Longer keys go first so that ":as_busdate1" is filled by busdate1 before busdate
                // can match its leading part. Matching ignores case.
                foreach (KeyValuePair<string, object> de in dic.OrderByDescending(s => s.Key.Length))
                {
                    if (de.Value == null || de.Value is DBNull)
                    {
                        continue;
                    }
                    if (ls_sql.ToLower().IndexOf(":as_" + de.Key.ToLower()) < 0)
                    {
                        continue;
                    }
                    ls_value = de.Value.ToString();
                    if (de.Value is DateTime)
                    {
                        // Dictionary dates keep the time part and are quoted. Other value types
                        // are left bare, and strings are quoted with doubled quotes.
                        ls_value = ((DateTime)de.Value).ToString("yyyy-MM-dd HH:mm:ss");
                        ls_sql = Regex.Replace(ls_sql, ":as_" + de.Key, "'" + ls_value + "'", RegexOptions.IgnoreCase);
                    }
                    else if (de.Value.GetType().IsValueType)
                    {
                        ls_sql = Regex.Replace(ls_sql, ":as_" + de.Key, ls_value, RegexOptions.IgnoreCase);
                    }
                    else
                    {
                        ls_sql = Regex.Replace(ls_sql, ":as_" + de.Key, "'" + ls_value.Replace("'", "''") + "'", RegexOptions.IgnoreCase);
                    }
                }
            }

            // 过滤条件
            if (dic != null)
            {
                // AddOtherCondition runs after the placeholders are filled.
                ls_where = AddOtherCondition(dic);
                if (ls_where.Trim() != string.Empty) ls_sql = base_function.gf_add_where(ls_sql, ls_where);
            }
            return ls_sql;
        }

        public virtual string AddCondition(g.xdic dic)
        {
            // The two-string AddCondition overload is passed as the item callback, so a subclass
            // override of that overload decides each clause.
            return AddCondition(dic, AddCondition);
        }

        /// <summary>The where that item makes of each condition of dic that holds a value (dates as yyyy-MM-dd HH:mm:ss).</summary>
        public string AddCondition(g.xdic dic, Func<string, string, string> item)
        {
            string ls_where = string.Empty;
            string ls_where_temp = string.Empty;

            string ls_column = string.Empty;
            string ls_value = string.Empty;
            string ls_condition = string.Empty;
            string ls_defval = string.Empty;

            if (dic == null) return ls_where;
            foreach (KeyValuePair<string, object> de in dic)
            {
                // The where entry is handled by GenerateSQlQuery and is skipped here, as are empty
                // keys and null values.
                if (de.Key.ToLower() == "where") continue;
                if (de.Key == string.Empty) continue;
                if (de.Value == null || de.Value is DBNull) continue;

                ls_condition = string.Empty;
                if (de.Value is DateTime) ls_condition = ((DateTime)de.Value).ToString("yyyy-MM-dd HH:mm:ss"); else ls_condition = de.Value.ToString();
                if (ls_condition == string.Empty) continue;

                // The callback gets the key and the value text. Whatever non-empty text it returns
                // is appended as is, so each returned clause must bring its own leading " and ".
                ls_condition = item(de.Key, ls_condition);
                if (ls_condition != string.Empty) ls_where += ls_condition;
            }
            return ls_where;
        }

        public virtual string AddCondition(n_dwobject dw_source)
        { //生成查询条件
            string ls_select = string.Empty;
            string ls_where = string.Empty;
            int li = 1;
            string ls_value = string.Empty;
            string ls_condition = string.Empty;
            // Nothing is built without a library list, a DataWindow object, at least one column
            // and at least one row. Only row 1 (li) is read.
            if (dw_source.LibraryList == string.Empty) return ls_select;
            if (dw_source.DataWindowObject == string.Empty) return ls_select;
            List<DataWindowColumn> lst_1 = dw_source.dwColumn;
            int li_columns = dw_source.dwColumn.Count;
            if (li_columns < 1) return ls_select;
            if (dw_source.RowCount < 1) return ls_select;
            foreach (DataWindowColumn dwc in lst_1)
            {
                ls_value = string.Empty;
                switch (dwc.ColumnType)
                {
                    case "date":
                        ls_value = dw_source.IsItemNull(li, dwc.ColumnName) ? string.Empty : dw_source.GetItemDate(li, dwc.ColumnName).ToString("yyyy-MM-dd");
                        break;
                    case "datetime":
                        ls_value = dw_source.IsItemNull(li, dwc.ColumnName) ? string.Empty : dw_source.GetItemDateTime(li, dwc.ColumnName).ToString("yyyy-MM-dd HH:mm:ss");
                        break;
                    case "long":
                        // Long columns are formatted with no decimals, e.g. 12.0 gives "12". A
                        // null item of any type becomes "", which is trimmed and passed to the
                        // two-string overload like any other value.
                        ls_value = dw_source.IsItemNull(li, dwc.ColumnName) ? string.Empty : dw_source.GetItemDecimal(li, dwc.ColumnName).ToString("0");
                        break;
                    case "decimal":
                        ls_value = dw_source.IsItemNull(li, dwc.ColumnName) ? string.Empty : dw_source.GetItemDouble(li, dwc.ColumnName).ToString();
                        break;
                    case "double":
                        ls_value = dw_source.IsItemNull(li, dwc.ColumnName) ? string.Empty : dw_source.GetItemDecimal(li, dwc.ColumnName).ToString();
                        break;
                    case "char":
                        ls_value = dw_source.IsItemNull(li, dwc.ColumnName) ? string.Empty : dw_source.GetItemString(li, dwc.ColumnName);
                        // Character values have their single quotes doubled before the per-column
                        // callback.
                        ls_value = ls_value.Replace("'", "''");
                        break;
                    default:
                        ls_value = dw_source.IsItemNull(li, dwc.ColumnName) ? string.Empty : dw_source.GetItemString(li, dwc.ColumnName);
                        ls_value = ls_value.Replace("'", "''");
                        break;
                }
                ls_value = AddCondition(dwc.ColumnName, ls_value.Trim());
                if (ls_value != string.Empty) ls_select += ls_value;
            }
            return ls_select;
        }


        public virtual g.xdic AddDataToCondition(string as_column, string as_data)
        {
            // Default adds no condition for a column; it returns null.
            return null;
        }
        #endregion
    }
}
