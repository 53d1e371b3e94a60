/*
 * Supplies bill-type variants of n_voucher_make, several of which override GetQuerySyntax to build
 * an aggregation query as text using MySQL functions such as date_format and ifnull. Each override
 * fills a template with string.Format: the summary expression goes into sum(), the chosen bill ids
 * or organ/day keys become the WHERE filter, and up to three entry types pick which column lands
 * in Fobjid1 to Fobjid3. The same CASE expressions are repeated in GROUP BY, so each distinct
 * combination of chosen values yields one sum_cost row. Two constructors set the inherited
 * ColumnConfig to map amount labels to SQL expressions, and six subclasses have empty bodies.
 */
using System;
 
namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// Declares no members, so it behaves as n_voucher_make; the same holds for the other empty
    /// subclasses below.
    /// </summary>
    public class n_voucher_make_bs : n_voucher_make
    {
    }
    public class n_voucher_make_by : n_voucher_make
    {
    }
    public class n_voucher_make_sp : n_voucher_make
    {
        public n_voucher_make_sp()
        {
            // Each entry maps a label to an SQL expression over pay_record columns: the untaxed
            // cost divides sum_pay by 1 plus taxrate percent and rounds to 2 places, and the input
            // tax is the remainder. For sum_pay 113 and taxrate 13, 113 / 1.13 = 100.00 and 113 -
            // 100.00 = 13.00; ifnull makes a null taxrate count as 0, so cost equals sum_pay and
            // tax is 0.
            ColumnConfig = "'票面金额':'sum_pay','无税成本':'round(sum_pay / (1 + ifnull(taxrate,0) * 0.01),2)'" +
                ",'进项税额':'sum_pay - round(sum_pay / (1 + ifnull(taxrate,0) * 0.01),2)'";
        }
        /// <summary>
        /// 获取查询SQL语句
        /// </summary>
        /// <param name="as_billtype">票据类型</param>
        /// <param name="ls_syntax">统计函数及表达式</param>
        /// <param name="ls_billid">票据ID</param>
        /// <param name="ls_resume">摘要</param>
        /// <param name="ls_type1">分录类型1</param>
        /// <param name="ls_type2">分录类型2</param>
        /// <param name="ls_type3">分录类型3</param>
        /// <returns></returns>
        public override string GetQuerySyntax(string as_billtype, string ls_syntax,
            string ls_billid, string ls_resume, string ls_type1, string ls_type2, string ls_type3)
        {
            string ls_sql = string.Empty;
            // Wraps the three entry types in commas so the LIKE '%,name,%' tests below match whole
            // items only; types 往来单位, empty and 税率 give ',往来单位,,税率,'.
            string ls_type = "," + ls_type1 + "," + ls_type2 + "," +
                ls_type3 + ",";
            // Only 税票记录单 produces SQL; any other bill type returns the empty string.
            switch (as_billtype)
            {
                case "税票记录单":
                    // ls_billid is placed verbatim inside id in (...), so it must already be a
                    // comma-separated SQL list. Each Fobjid slot takes provider, id or taxrate
                    // according to its entry type, else ''; provider and billid are filled only
                    // when that type appears anywhere in the comma list.
                    ls_sql = string.Format(@"select 
			organ,
			(case when '{3}'='往来单位' then provider
				    when '{3}'='票据号' then id
					when '{3}'='税率' then taxrate
				  else '' end) as Fobjid1,
			(case when '{4}'='往来单位' then provider
				  when '{4}'='票据号' then id
				  when '{4}'='税率' then taxrate
				  else '' end) as Fobjid2,
			(case when '{5}'='往来单位' then provider
				  when '{5}'='票据号' then id
				  when '{5}'='税率' then taxrate
				  else '' end) as Fobjid3,
			(case when '{6}' like '%,往来单位,%' then provider else '' end) as provider,
			(case when '{6}' like '%,票据号,%' then id else null end) as billid,
			sum({0}) as sum_cost 
		from pay_record 
		where 
			id in ({1}) 
		group by 
			organ,
			(case when '{3}'='往来单位' then provider
				  when '{3}'='票据号' then id
				  when '{3}'='税率' then taxrate
				  else '' end),
			(case when '{4}'='往来单位' then provider
				  when '{4}'='票据号' then id
				  when '{4}'='税率' then taxrate
				  else '' end),
			(case when '{5}'='往来单位' then provider
				  when '{5}'='票据号' then id
				  when '{5}'='税率' then taxrate
				  else '' end),
			(case when '{6}' like '%,往来单位,%' then provider else '' end),
			(case when '{6}' like '%,票据号,%' then id else null end)"
                        , ls_syntax, ls_billid, ls_resume, ls_type1, ls_type2, ls_type3, ls_type);
                    break;
                default:
                    break;
            }
            return ls_sql;
        }
    }
    public class n_voucher_make_jq : n_voucher_make
    {
        /// <summary>
        /// Ignores as_billtype and queries account rather than pay_record, keyed by organ and
        /// business day instead of bill ids.
        /// </summary>
        public override string GetQuerySyntax(string as_billtype, string ls_syntax,
            string ls_billid, string ls_resume, string ls_type1, string ls_type2, string ls_type3)
        {
            string ls_sql = string.Empty;
            string ls_wherestring = string.Empty;
            string ls_day = string.Empty;
            string ls_organ = string.Empty;
            string ls_type = string.Format(",{0},{1},{2},", ls_type1, ls_type2, ls_type3);

            // ls_billid 传进来票号, 1000000|20140114,

            string[] lsa_billid = ls_billid.Split(',');
            // Each comma-separated token is expected as organ|yyyyMMdd, possibly quoted; tokens
            // shorter than 10 characters, such as the empty one after a trailing comma, are
            // skipped.
            foreach (string ls_billid0 in lsa_billid)
            {
                if (ls_billid0.Length < 10)
                    continue;
                // Quotes are stripped before splitting, and a token that does not split into
                // exactly two parts is ignored.
                string[] lsa_value = ls_billid0.Replace("'", "").Split('|');
                if (lsa_value.Length != 2)
                    continue;
                ls_organ = lsa_value[0];
                // Turns the eight-digit day into yyyy-MM-dd for comparison with busdate; a second
                // part shorter than 8 characters makes Substring throw
                // ArgumentOutOfRangeException.
                ls_day = lsa_value[1].Substring(0, 4) + "-" + lsa_value[1].Substring(4, 2) + "-" + lsa_value[1].Substring(6, 2);
                // Each valid token adds one OR clause, so 'A01|yyyyMMdd' selects account rows of
                // organ A01 on that business day.
                ls_wherestring += string.Format(" or (account.busdate='{0}' and account.organ='{1}') ", ls_day, ls_organ);
            }

            // With no usable token no query is built and the caller receives the empty string.
            if (ls_wherestring == string.Empty)
                return string.Empty;

            // The always-false 1<>1 seed lets every clause begin with ' or ' and leaves the
            // parenthesised condition true only for the listed organ/day pairs.
            ls_wherestring = " (1<>1 " + ls_wherestring + ")";

            // Only the first entry type is used: Fobjid1 is the business day as yyyyMMdd or the
            // payment method, while depart, provider, tax and billid are constants, so sales and
            // sales-return rows group by organ and that one key.
            ls_sql = string.Format(@"select 
				organ,
				(case when '{3}'='业务日期' then date_format(busdate,'%Y%m%d')
					  when '{3}'='付款方式' then payment
					  else '' end) as Fobjid1,
				'' as depart,
				'' as provider,
				0 as tax,
				null as billid,
				sum(sum_acc) as sum_cost 
			from account 
			where 
				{1} and resume in ('销售','销售退货')
			group by 
				organ,
				(case when '{3}'='业务日期' then date_format(busdate,'%Y%m%d')
					  when '{3}'='付款方式' then payment
					  else '' end)"
                    , ls_syntax, ls_wherestring, ls_resume, ls_type1, ls_type);
            return ls_sql;
        }
    }
    public class n_voucher_make_xscb : n_voucher_make
    {
        /// <summary>
        /// Builds a sales cost query over account for the listed organ/day pairs, with up to three
        /// grouping columns chosen by the entry types.
        /// </summary>
        public override string GetQuerySyntax(string as_billtype, string ls_syntax,
            string ls_billid, string ls_resume, string ls_type1, string ls_type2, string ls_type3)
        {
            string ls_sql = string.Empty;
            string ls_wherestring = string.Empty;
            string ls_day = string.Empty;
            string ls_organ = string.Empty;
            string ls_type = string.Format(",{0},{1},{2},", ls_type1, ls_type2, ls_type3);

            string[] lsa_billid = ls_billid.Split(',');
            foreach (string ls_billid0 in lsa_billid)
            {
                // Tokens here must split into three |-separated parts; the first is not read, the
                // organ comes from the second and the yyyyMMdd day from the third, which must be
                // at least 8 characters long.
                if (ls_billid0.Length < 10)
                    continue;
                string[] lsa_value = ls_billid0.Replace("'", "").Split('|');
                if (lsa_value.Length != 3)
                    continue;
                ls_organ = lsa_value[1];
                ls_day = lsa_value[2].Substring(0, 4) + "-" + lsa_value[2].Substring(4, 2) + "-" + lsa_value[2].Substring(6, 2);
                ls_wherestring += string.Format(" or (account.busdate='{0}' and account.organ='{1}') ", ls_day, ls_organ);
            }

            if (ls_wherestring == string.Empty)
                return string.Empty;

            // Same always-false seed as in n_voucher_make_jq, so only the listed organ/day pairs
            // match.
            ls_wherestring = " (1<>1 " + ls_wherestring + ")";

            // Each Fobjid slot maps its entry type to store, department, provider, tax rate
            // converted to text, or business day, else ''. depart, provider and tax are kept only
            // when named in the comma list and otherwise are constants, so they do not split
            // groups. billid shows the group's earliest and latest busdate as MM-dd joined by ' 至
            // '.
            ls_sql = string.Format(@"select 
				organ,
				(case when '{3}'='门店' then organ
					  when '{3}'='部门' then depart
					  when '{3}'='往来单位' then provider
					  when '{3}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{3}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end) as Fobjid1,
				(case when '{4}'='门店' then organ
					  when '{4}'='部门' then depart
					  when '{4}'='往来单位' then provider
					  when '{4}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{4}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end) as Fobjid2,
				(case when '{5}'='门店' then organ
					  when '{5}'='部门' then depart
					  when '{5}'='往来单位' then provider
					  when '{5}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{5}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end) as Fobjid3,
				(case when '{6}' like '%,部门,%' then depart else '' end) as depart,
				(case when '{6}' like '%,往来单位,%' then provider else '' end) as provider,
				(case when '{6}' like '%,税率,%' then tax else null end) as tax,
				concat(date_format(min(busdate),'%m-%d'),' 至 ' , date_format(max(busdate),'%m-%d')) as billid,
				sum({0}) as sum_cost 
			from account 
			where 
				{1} and resume in ('销售','销售退货')
			group by 
				organ,
				(case when '{3}'='门店' then organ
					  when '{3}'='部门' then depart
					  when '{3}'='往来单位' then provider
					  when '{3}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{3}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end),
				(case when '{4}'='门店' then organ
					  when '{4}'='部门' then depart
					  when '{4}'='往来单位' then provider
					  when '{4}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{4}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end),
				(case when '{5}'='门店' then organ
					  when '{5}'='部门' then depart
					  when '{5}'='往来单位' then provider
					  when '{5}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{5}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end),
				(case when '{6}' like '%,部门,%' then depart else '' end),
				(case when '{6}' like '%,往来单位,%' then provider else '' end),
				(case when '{6}' like '%,税率,%' then tax else null end)"
                    , ls_syntax, ls_wherestring, ls_resume, ls_type1, ls_type2, ls_type3, ls_type);
            return ls_sql;
        }
    }
    public class n_voucher_make_th : n_voucher_make
    {
    }
    public class n_voucher_make_tz : n_voucher_make
    {
    }
    public class n_voucher_make_lycb : n_voucher_make
    {
        /// <summary>
        /// Builds the same query as n_voucher_make_xscb, restricted to the jyfs values 联营 and 租赁.
        /// </summary>
        public override string GetQuerySyntax(string as_billtype, string ls_syntax,
            string ls_billid, string ls_resume, string ls_type1, string ls_type2, string ls_type3)
        {
            string ls_sql = string.Empty;
            string ls_wherestring = string.Empty;
            string ls_day = string.Empty;
            string ls_organ = string.Empty;
            string ls_type = string.Format(",{0},{1},{2},", ls_type1, ls_type2, ls_type3);

            string[] lsa_billid = ls_billid.Split(',');
            foreach (string ls_billid0 in lsa_billid)
            {
                // Same three-part token parsing as n_voucher_make_xscb: organ from the second
                // part, day from the third.
                if (ls_billid0.Length < 10)
                    continue;
                string[] lsa_value = ls_billid0.Replace("'", "").Split('|');
                if (lsa_value.Length != 3)
                    continue;
                ls_organ = lsa_value[1];
                ls_day = lsa_value[2].Substring(0, 4) + "-" + lsa_value[2].Substring(4, 2) + "-" + lsa_value[2].Substring(6, 2);
                ls_wherestring += string.Format(" or (account.busdate='{0}' and account.organ='{1}') ", ls_day, ls_organ);
            }

            if (ls_wherestring == string.Empty)
                return string.Empty;

            ls_wherestring = " (1<>1 " + ls_wherestring + ")";

            // Matches the n_voucher_make_xscb template except for the added condition account.jyfs
            // in ('联营','租赁').
            ls_sql = string.Format(@"select 
				organ,
				(case when '{3}'='门店' then organ
					  when '{3}'='部门' then depart
					  when '{3}'='往来单位' then provider
					  when '{3}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{3}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end) as Fobjid1,
				(case when '{4}'='门店' then organ
					  when '{4}'='部门' then depart
					  when '{4}'='往来单位' then provider
					  when '{4}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{4}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end) as Fobjid2,
				(case when '{5}'='门店' then organ
					  when '{5}'='部门' then depart
					  when '{5}'='往来单位' then provider
					  when '{5}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{5}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end) as Fobjid3,
				(case when '{6}' like '%,部门,%' then depart else '' end) as depart,
				(case when '{6}' like '%,往来单位,%' then provider else '' end) as provider,
				(case when '{6}' like '%,税率,%' then tax else null end) as tax,
				concat(date_format(min(busdate),'%m-%d'),' 至 ' , date_format(max(busdate),'%m-%d')) as billid,
				sum({0}) as sum_cost 
			from account 
			where 
				{1} and resume in ('销售','销售退货')
				and account.jyfs in ('联营','租赁')
			group by 
				organ,
				(case when '{3}'='门店' then organ
					  when '{3}'='部门' then depart
					  when '{3}'='往来单位' then provider
					  when '{3}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{3}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end),
				(case when '{4}'='门店' then organ
					  when '{4}'='部门' then depart
					  when '{4}'='往来单位' then provider
					  when '{4}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{4}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end),
				(case when '{5}'='门店' then organ
					  when '{5}'='部门' then depart
					  when '{5}'='往来单位' then provider
					  when '{5}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{5}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  else '' end),
				(case when '{6}' like '%,部门,%' then depart else '' end),
				(case when '{6}' like '%,往来单位,%' then provider else '' end),
				(case when '{6}' like '%,税率,%' then tax else null end)"
                    , ls_syntax, ls_wherestring, ls_resume, ls_type1, ls_type2, ls_type3, ls_type);
            return ls_sql;
        }
    }
    public class n_voucher_make_xs : n_voucher_make
    {
        /// <summary>
        /// Builds the account sales query with the widest choice of grouping columns, reading
        /// two-part tokens like n_voucher_make_jq.
        /// </summary>
        public override string GetQuerySyntax(string as_billtype, string ls_syntax,
            string ls_billid, string ls_resume, string ls_type1, string ls_type2, string ls_type3)
        {
            string ls_sql = string.Empty;
            string ls_wherestring = string.Empty;
            string ls_day = string.Empty;
            string ls_organ = string.Empty;
            string ls_type = string.Format(",{0},{1},{2},", ls_type1, ls_type2, ls_type3);

            string[] lsa_billid = ls_billid.Split(',');
            foreach (string ls_billid0 in lsa_billid)
            {
                // Tokens take the two-part organ|yyyyMMdd form, with organ first and day second.
                if (ls_billid0.Length < 10)
                    continue;
                string[] lsa_value = ls_billid0.Replace("'", "").Split('|');
                if (lsa_value.Length != 2)
                    continue;
                ls_organ = lsa_value[0];
                ls_day = lsa_value[1].Substring(0, 4) + "-" + lsa_value[1].Substring(4, 2) + "-" + lsa_value[1].Substring(6, 2);
                ls_wherestring += string.Format(" or (account.busdate='{0}' and account.organ='{1}') ", ls_day, ls_organ);
            }

            if (ls_wherestring == string.Empty)
                return string.Empty;

            ls_wherestring = " (1<>1 " + ls_wherestring + ")";

            // Adds the slot choices 票据号, 纳税方式, 类别 and 往来门店; 类别 takes the first {7} characters of
            // sort, where {7} is il_sortlen, and 往来门店 yields organ just as 门店 does. The WHERE
            // filter and billid range work as in the other account-based queries.
            ls_sql = string.Format(@"select 
				organ,
				(case when '{3}'='门店' then organ
					  when '{3}'='部门' then depart
					  when '{3}'='往来单位' then provider
					  when '{3}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{3}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  when '{3}'='票据号' then billid
					  when '{3}'='纳税方式' then acctype
					  when '{3}'='类别' then substring(sort,1,{7})
					  when '{3}'='往来门店' then organ
					  else '' end) as Fobjid1,
				(case when '{4}'='门店' then organ
					  when '{4}'='部门' then depart
					  when '{4}'='往来单位' then provider
					  when '{4}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{4}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  when '{4}'='票据号' then billid
					  when '{4}'='纳税方式' then acctype
					  when '{4}'='类别' then substring(sort,1,{7})
					  when '{4}'='往来门店' then organ
					  else '' end) as Fobjid2,
				(case when '{5}'='门店' then organ
					  when '{5}'='部门' then depart
					  when '{5}'='往来单位' then provider
					  when '{5}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{5}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  when '{5}'='票据号' then billid
					  when '{5}'='纳税方式' then acctype
					  when '{5}'='类别' then substring(sort,1,{7})
					  when '{5}'='往来门店' then organ
					  else '' end) as Fobjid3,
				(case when '{6}' like '%,部门,%' then depart else '' end) as depart,
				(case when '{6}' like '%,往来单位,%' then provider else '' end) as provider,
				(case when '{6}' like '%,税率,%' then tax else null end) as tax,
				concat(date_format(min(busdate),'%m-%d'),' 至 ' , date_format(max(busdate),'%m-%d')) as billid,
				sum({0}) as sum_cost 
			from account 
			where 
				{1} and resume in ('销售','销售退货')
			group by 
				organ,
				(case when '{3}'='门店' then organ
					  when '{3}'='部门' then depart
					  when '{3}'='往来单位' then provider
					  when '{3}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{3}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  when '{3}'='票据号' then billid
					  when '{3}'='纳税方式' then acctype
					  when '{3}'='类别' then substring(sort,1,{7})
					  when '{3}'='往来门店' then organ
					  else '' end),
				(case when '{4}'='门店' then organ
					  when '{4}'='部门' then depart
					  when '{4}'='往来单位' then provider
					  when '{4}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{4}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  when '{4}'='票据号' then billid
					  when '{4}'='纳税方式' then acctype
					  when '{4}'='类别' then substring(sort,1,{7})
					  when '{4}'='往来门店' then organ
					  else '' end),
				(case when '{5}'='门店' then organ
					  when '{5}'='部门' then depart
					  when '{5}'='往来单位' then provider
					  when '{5}'='税率' then cast(cast(tax as decimal(0)) as char)
					  when '{5}'='业务日期' then date_format(busdate,'%Y-%m-%d')
					  when '{5}'='票据号' then billid
					  when '{5}'='纳税方式' then acctype
					  when '{5}'='类别' then substring(sort,1,{7})
					  when '{5}'='往来门店' then organ
					  else '' end),
				(case when '{6}' like '%,部门,%' then depart else '' end),
				(case when '{6}' like '%,往来单位,%' then provider else '' end),
				(case when '{6}' like '%,税率,%' then tax else null end)"
                    , ls_syntax, ls_wherestring, ls_resume, ls_type1, ls_type2, ls_type3, ls_type,il_sortlen);
            return ls_sql;
        }
    }
    public class n_voucher_make_fk : n_voucher_make
    {
        public n_voucher_make_fk()
        {
            // Maps the face-amount label directly to sum_pay, with no tax split as in
            // n_voucher_make_sp.
            ColumnConfig = "'票面金额':'sum_pay'";
        }
        /// <summary>
        /// 获取查询SQL语句
        /// </summary>
        /// <param name="as_billtype">票据类型</param>
        /// <param name="ls_syntax">统计函数及表达式</param>
        /// <param name="ls_billid">票据ID</param>
        /// <param name="ls_resume">摘要</param>
        /// <param name="ls_type1">分录类型1</param>
        /// <param name="ls_type2">分录类型2</param>
        /// <param name="ls_type3">分录类型3</param>
        /// <returns></returns>
        public override string GetQuerySyntax(string as_billtype, string ls_syntax,
            string ls_billid, string ls_resume, string ls_type1, string ls_type2, string ls_type3)
        {
            string ls_sql = string.Empty;
            string ls_type = "," + ls_type1 + "," + ls_type2 + "," +
                ls_type3 + ",";
            // 付款单 and 付款记录单 share one query; any other bill type returns the empty string.
            switch (as_billtype)
            {
                case "付款单":
                case "付款记录单":
                    // Same pay_record grouping as n_voucher_make_sp without the tax-rate option:
                    // slots can take provider or id only, and ls_billid must already be an SQL
                    // list for id in (...).
                    ls_sql = string.Format(@"select 
			organ,
			(case when '{3}'='往来单位' then provider
				    when '{3}'='票据号' then id
				  else '' end) as Fobjid1,
			(case when '{4}'='往来单位' then provider
				  when '{4}'='票据号' then id
				  else '' end) as Fobjid2,
			(case when '{5}'='往来单位' then provider
				  when '{5}'='票据号' then id
				  else '' end) as Fobjid3,
			(case when '{6}' like '%,往来单位,%' then provider else '' end) as provider,
			(case when '{6}' like '%,票据号,%' then id else null end) as billid,
			sum({0}) as sum_cost 
		from pay_record 
		where 
			id in ({1}) 
		group by 
			organ,
			(case when '{3}'='往来单位' then provider
				  when '{3}'='票据号' then id
				  else '' end),
			(case when '{4}'='往来单位' then provider
				  when '{4}'='票据号' then id
				  else '' end),
			(case when '{5}'='往来单位' then provider
				  when '{5}'='票据号' then id
				  else '' end),
			(case when '{6}' like '%,往来单位,%' then provider else '' end),
			(case when '{6}' like '%,票据号,%' then id else null end)"
                        , ls_syntax, ls_billid, ls_resume, ls_type1, ls_type2, ls_type3, ls_type);
                    break;
                default:
                    break;
            }
            return ls_sql;
        }
    }
    public class n_voucher_make_db : n_voucher_make
    {
    }
    public class n_voucher_make_ys : n_voucher_make
    {
    }
}
