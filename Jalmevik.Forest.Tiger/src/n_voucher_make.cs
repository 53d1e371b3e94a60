/*
 * Turns business bills recorded in the account table into general-ledger voucher lines in
 * GL_accvouch. CreateObject picks a subclass by bill-type name. GetAccountSub must run next: it
 * sets the ledger id, year, period and the column-formula dictionary that later steps read, and it
 * seeds the voucher counter. StartMakeVoucher then runs each matching rule through GetColumnSyntax
 * and GetQuerySyntax, fills in the voucher columns for each grouped row, adds follow-up UPDATE
 * statements, and runs everything in one transaction before re-checking the debit/credit balance.
 * The voucher number is held in static fields under a single lock, so every instance in the
 * process draws from the same counter for a given ledger, year and period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Security;

using System.Text;
using System.Text.RegularExpressions;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
	using dic = g.xdic;
	public class n_voucher_make
	{
		/// <summary>
		/// Copied into each row's corpid. Only rows with a non-empty corpid are inserted or counted
		/// in the balance, so an empty value produces a voucher with no lines. It is also the first
		/// argument to uf_get_billid.
		/// </summary>
		public string is_corpid = string.Empty;
		/// <summary>
		/// Only the value derived from it feeds uf_get_billid in NewBillid.
		/// </summary>
		public string OrganCode = string.Empty;
		/// <summary>
		/// Returned unchanged in the result of StartMakeVoucher.
		/// </summary>
		public string CurrentOrgan = string.Empty;
		/// <summary>
		/// Comma-separated placeholder names that GetColumnSyntax looks for in a rule's source text
		/// and replaces with the matching SQL expression from dic.
		/// </summary>
		public string is_formula = "含税进价,进项税额,含税售价,销项税额,票面金额,销售折扣";
		/// <summary>
		/// Null until GetAccountSub parses ColumnConfig into it, so GetColumnSyntax needs that call
		/// first.
		/// </summary>
		public dic dic = null;
		public dic config = new dic();
		/// <summary>
		/// Length of the category prefix used by the 类别 dimension in GetQuerySyntax, where it
		/// becomes substring(sort,1,4).
		/// </summary>
		public int il_sortlen = 4;
		/// <summary>
		/// Each pair maps a placeholder name to an SQL expression over account columns. For
		/// example, 进项税额 with sum_cost 113 and tax 13 gives 113 - round(113/1.13,2) = 113 - 100 =
		/// 13. The text goes through string.Format, so any literal brace added here must be doubled
		/// or Format throws.
		/// </summary>
		public n_voucher_make()
		{
			ColumnConfig=string.Format(@"'含税进价':'round(sum_cost,2)',
'进项税额':'(round(sum_cost,2) - round(round(sum_cost,2) /(1.00 + tax * 0.01),2))',
'无税进价':'round(round(sum_cost,2) / (1 + tax * 0.01),2)',
'部门':'depart',
'往来单位':'provider',
'票据号':'billid',
'类别':'sort',
'纳税方式':'acctype',
'税率':'tax',
'含税售价':'sum_price',
'销项税额':'(sum_price - round(sum_price /(1.00 + tax * 0.01),2))'",il_sortlen);
		}
		/// <summary>
		/// Field initializers run before the constructor body, so this empty value is always
		/// replaced by the constructor's text.
		/// </summary>
		public string ColumnConfig="";

		/// <summary>
		/// Last voucher number handed out for the key in is_ino_key. It is static, so it is shared
		/// by all instances and must only be touched inside io_ino_lock.
		/// </summary>
		public static int ino_id = 0;
		/// <summary>
		/// "ledger|year|period" key that ino_id belongs to; a different key forces the counter to
		/// restart.
		/// </summary>
		private static string is_ino_key = string.Empty;
		private static readonly object io_ino_lock = new object();
		/// <summary>
		/// Ledger id, read from system_config by GetAccountSub, with a fallback derived from the
		/// organ code.
		/// </summary>
		public string cAcc_Id = string.Empty;
		/// <summary>
		/// Year and period of the accounting month, set by GetAccountSub; they feed the counter
		/// key, dbill_date, iyear and iYPeriod.
		/// </summary>
		public int CurrentYear = 0;
		public int CurrentPeriod = 0;
		/// <summary>
		/// Written to cbill, which falls back to "SYSTEM" when this is empty, and to the voucher
		/// log.
		/// </summary>
		public string Operator=string.Empty;
		/// <summary>
		/// Connection used by every query; it must be assigned before any method here is called.
		/// </summary>
		public IForestConnection zg = null;

		/// <summary>
		/// Prepares the instance for one organ and month. It fills cAcc_Id, CurrentYear,
		/// CurrentPeriod and dic and seeds the shared counter. It always returns null, so callers
		/// read the results from the fields.
		/// </summary>
		public virtual object GetAccountSub(string as_organ,string as_month)
		{
			string ls_syntax = string.Empty;	string ls_data = string.Empty;
			string as_date = as_month + "-01";
			DateTime ldt;

			// An empty config value falls back to the value derived from as_organ, and the length
			// check below rejects anything shorter than three characters.
			ls_syntax = string.Format("select message from system_config where code='cAcc_Id'");	ls_data = zg.GetString(ls_syntax);	cAcc_Id = ls_data;
			if (cAcc_Id == string.Empty) cAcc_Id = g.xapi.right(as_organ,3);
			if (cAcc_Id.Length < 3) throw new WarningException("未正确配置财务帐套!");
			// as_date is as_month plus "-01", so as_month must be a year-month that
			// base_function.IsDate accepts once the day is appended.
			if (!base_function.IsDate(as_date)) throw new WarningException("月份参数有误!");
			ldt = DateTime.Parse(as_date);
			this.CurrentYear = ldt.Year;
			this.CurrentPeriod = ldt.Month;
			string ls_key = string.Format("{0}|{1}|{2}",cAcc_Id,this.CurrentYear,this.CurrentPeriod);
			lock (io_ino_lock)
			{
				// Seeds ino_id with the current maximum, which is the last number used, not the
				// next one. StartMakeVoucher then increments it. If the maximum is 7, this sets 7,
				// the next voucher gets 8 and the one after that gets 9. An empty table leaves 0,
				// which StartMakeVoucher turns into 1.
				if (ino_id <= 0 || is_ino_key != ls_key)
				{
					ino_id = 0;
					ls_syntax = string.Format("select max(ino_id) from kd_voucher_fath where cAcc_Id='{0}' and iYear={1} and iModiPeri={2}",
						cAcc_Id,this.CurrentYear,this.CurrentPeriod);	ls_data = zg.GetSQLResult(ls_syntax).Replace("\r\n","").Replace("\n","");
					if (ls_data != string.Empty) ino_id = int.Parse(ls_data);
					is_ino_key = ls_key;
				}
			}
			// Builds JSON by dropping CRLFs, turning single quotes into double quotes and wrapping
			// the text in braces, so '部门':'depart' becomes "部门":"depart". Expressions in
			// ColumnConfig therefore cannot contain quote characters of their own.
			dic = g.xjson.to_object("{" + this.ColumnConfig.Replace("\r\n","").Replace("'","\"") + "}") as dic;
			
			return null;
		}

		/// <summary>
		/// Maps a bill-type name to a voucher-maker subclass. The first six groups are constructed
		/// directly. The rest are located by type name in this namespace through
		/// Activator.CreateInstance with a null assembly name, which searches the executing
		/// assembly. An unknown name returns null, so callers must check for it.
		/// </summary>
		public static object CreateObject(string as_type)
		{
			string ls_name = string.Empty;
			System.Runtime.Remoting.ObjectHandle oh = null;
			n_voucher_make lnv_voucher = null;

			switch(as_type)
			{
				case "商品验收单":
				case "验收单":
				case "进货单":
					lnv_voucher = new Jalmevik.Forest.Tiger.n_voucher_make_ys();
					break;
				case "商品退货单":
				case "退货单":
					lnv_voucher = new Jalmevik.Forest.Tiger.n_voucher_make_th();
					break;
				case "商品报损单":
				case "报损单":
					lnv_voucher = new Jalmevik.Forest.Tiger.n_voucher_make_bs();
					break;
				case "商品报溢单":
				case "报溢单":
					lnv_voucher = new Jalmevik.Forest.Tiger.n_voucher_make_by();
					break;
				case "进货成本调整":
				case "成本调整单":
				case "销售成本调整单":
					lnv_voucher = new Jalmevik.Forest.Tiger.n_voucher_make_tz();
					break;
				case "销售":
					lnv_voucher = new Jalmevik.Forest.Tiger.n_voucher_make_xs();
					break;
				// These cases only set a type name; the object is created by reflection below.
				case "联营成本结转虚入库":
					ls_name = "n_voucher_make_lycb";					
					break;
				case "销售成本结转":
					ls_name = "n_voucher_make_xscb";					
					break;
				case "税票记录单":
					ls_name = "n_voucher_make_sp";	
					break;
				case "付款单":
				case "付款记录单":
					ls_name = "n_voucher_make_fk";	
					break;
				case "内部调出":
				case "内部调入":
					ls_name = "n_voucher_make_db";	
					break;
				default:
					return null;
			}
			// Runs only for the name-resolved cases, because the direct cases have already set
			// lnv_voucher.
			if ((lnv_voucher == null) && (ls_name != string.Empty))
			{
				try
				{
					oh = Activator.CreateInstance(null,"Jalmevik.Forest.Tiger." + ls_name);
					object lno = oh.Unwrap();
					// A type that exists but does not derive from n_voucher_make leaves the result
					// null.
					if (lno is Jalmevik.Forest.Tiger.n_voucher_make)
					{
						lnv_voucher = lno as Jalmevik.Forest.Tiger.n_voucher_make;
					}
				}
				catch(Exception e)
				{
					
				}
			}
			return lnv_voucher;
		}

		/// <summary>
		/// Builds a grouped SELECT over account for the listed bill types and returns an empty
		/// string for any other type. ls_syntax is the amount expression that is summed. ls_billid
		/// is placed raw inside IN (...), so it must already be a quoted, comma-separated list.
		/// ls_type1 to ls_type3 choose which dimension fills Fobjid1 to Fobjid3.
		/// </summary>
		public virtual string GetQuerySyntax(string as_billtype,string ls_syntax,string ls_billid,string ls_resume,string ls_type1,string ls_type2,string ls_type3)
		{
			string as_sql=string.Empty;
			// Wrapping each type in commas lets the LIKE '%,部门,%' tests match whole names only.
			// For types 部门, 税率 and "" the text is ",部门,税率,,", so depart and tax are kept while
			// provider becomes '' and billid becomes null.
			string ls_subtext =","+ ls_type1 + "," + ls_type2 + "," + ls_type3 + ",";
			switch(as_billtype)
			{
				case "进货单":
				case "退货单":
				case "报损单":
				case "报溢单":
				case "成本调整单":	
				case "进货成本调整单":	
				case "进货成本调整":	
				case "销售成本调整单":
				case "商品报损单":
				case "商品报溢单":
				case "内部调出":
				case "内部调入":
					// Placeholders: {0} amount expression, {1} bill ids, {2} resume, {3}-{5} the
					// three dimensions, {6} the comma-wrapped list, {7} il_sortlen. The GROUP BY
					// repeats the SELECT expressions exactly, so any edit to one must be copied to
					// the other. For 税率, a tax of 13.00 groups as "13". For 往来门店, the counterpart
					// organ comes from the import side when resume is 内部调出 and from the export
					// side otherwise.
					as_sql=
						string.Format(@"select 
			organ,
			(case when '{3}'='门店' then organ
				  when '{3}'='部门' then depart
				  when '{3}'='往来单位' then provider
				  when '{3}'='税率' then cast(cast(tax as decimal(0)) as char)
				  when '{3}'='票据号' then billid
				  when '{3}'='纳税方式' then acctype
				  when '{3}'='类别' then substring(sort,1,{7})
				  when '{3}'='往来门店' then (select sys_depart.organ from billdata_fath,sys_depart where billdata_fath.id=account.billid and sys_depart.code=(case when account.resume='内部调出' then billdata_fath.import else billdata_fath.export end))
				  else '' end) as Fobjid1,
			(case when '{4}'='门店' then organ
				  when '{4}'='部门' then depart
				  when '{4}'='往来单位' then provider
				  when '{4}'='税率' then cast(cast(tax as decimal(0)) as char)
				  when '{4}'='票据号' then billid
				  when '{4}'='纳税方式' then acctype
				  when '{4}'='类别' then substring(sort,1,{7})
				  when '{4}'='往来门店' then (select sys_depart.organ from billdata_fath,sys_depart where billdata_fath.id=account.billid and sys_depart.code=(case when account.resume='内部调出' then billdata_fath.import else billdata_fath.export end))
				  else '' end) as Fobjid2,
			(case when '{5}'='门店' then organ
				  when '{5}'='部门' then depart
				  when '{5}'='往来单位' then provider
				  when '{5}'='税率' then cast(cast(tax as decimal(0)) as char)
				  when '{5}'='票据号' then billid
				  when '{5}'='纳税方式' then acctype
				  when '{5}'='类别' then substring(sort,1,{7})
				  when '{5}'='往来门店' then (select sys_depart.organ from billdata_fath,sys_depart where billdata_fath.id=account.billid and sys_depart.code=(case when account.resume='内部调出' then billdata_fath.import else billdata_fath.export end))
				  else '' end) as Fobjid3,
			(case when '{6}' like '%,部门,%' then depart else '' end) as depart,
			(case when '{6}' like '%,往来单位,%' then provider else '' end) as provider,
			(case when '{6}' like '%,税率,%' then tax else null end) as tax,
			(case when '{6}' like '%,票据号,%' then billid else null end) as billid,
			round(sum({0}),2) as sum_cost 
		from account 
		where 
			billid in ({1}) and resume='{2}'
		group by 
			organ,
			(case when '{3}'='门店' then organ
				  when '{3}'='部门' then depart
				  when '{3}'='往来单位' then provider
				  when '{3}'='税率' then cast(cast(tax as decimal(0)) as char)
				  when '{3}'='票据号' then billid
				  when '{3}'='纳税方式' then acctype
				  when '{3}'='类别' then substring(sort,1,{7})
				  when '{3}'='往来门店' then (select sys_depart.organ from billdata_fath,sys_depart where billdata_fath.id=account.billid and sys_depart.code=(case when account.resume='内部调出' then billdata_fath.import else billdata_fath.export end))
				  else '' end),
			(case when '{4}'='门店' then organ
				  when '{4}'='部门' then depart
				  when '{4}'='往来单位' then provider
				  when '{4}'='税率' then cast(cast(tax as decimal(0)) as char)
				  when '{4}'='票据号' then billid
				  when '{4}'='纳税方式' then acctype
				  when '{4}'='类别' then substring(sort,1,{7})
				  when '{4}'='往来门店' then (select sys_depart.organ from billdata_fath,sys_depart where billdata_fath.id=account.billid and sys_depart.code=(case when account.resume='内部调出' then billdata_fath.import else billdata_fath.export end))
				  else '' end),
			(case when '{5}'='门店' then organ
				  when '{5}'='部门' then depart
				  when '{5}'='往来单位' then provider
				  when '{5}'='税率' then cast(cast(tax as decimal(0)) as char)
				  when '{5}'='票据号' then billid
				  when '{5}'='纳税方式' then acctype
				  when '{5}'='类别' then substring(sort,1,{7})
				  when '{5}'='往来门店' then (select sys_depart.organ from billdata_fath,sys_depart where billdata_fath.id=account.billid and sys_depart.code=(case when account.resume='内部调出' then billdata_fath.import else billdata_fath.export end))
				  else '' end),
			(case when '{6}' like '%,部门,%' then depart else '' end),
			(case when '{6}' like '%,往来单位,%' then provider else '' end),
			(case when '{6}' like '%,税率,%' then tax else null end),
			(case when '{6}' like '%,票据号,%' then billid else null end)"
							,ls_syntax,ls_billid,ls_resume,ls_type1,ls_type2,ls_type3,ls_subtext,il_sortlen);
					break;
			}
			// An empty result makes StartMakeVoucher throw its rule warning.
			return as_sql;
		}

		/// <summary>
		/// Makes one voucher from js, which supplies billtype, billinfo (the quoted bill ids),
		/// resume, organ, busdate and rule. rule must be a List&lt;dic&gt;. Every generated line
		/// shares one voucher id and one voucher number. All inserts and updates run in a single
		/// transaction, and a dic describing the stored voucher is returned.
		/// </summary>
		public virtual object StartMakeVoucher(dic js)
		{
			string ls_bill_type = string.Empty;	string ls_syntax = string.Empty;	string ls_type1 = string.Empty;	string ls_type2 = string.Empty;  string ls_type3 = string.Empty;	string ls_source = string.Empty;	string ls_data = string.Empty;
			string ls_billinfo=ForestJson.GetItem(js,"billinfo");	StringBuilder lsb_sql = new StringBuilder();	string ls_col=string.Empty;	string ls_org_table = string.Empty;	int li_inid = 1;
			ls_bill_type = ForestJson.GetItem(js,"billtype");	string ls_resume = ForestJson.GetItem(js,"resume");	string ls_billid=String.Empty;
			string ls_check = string.Empty;
			// One GUID per call, written as kd on every log row and returned as KD.
			string ls_guid = base_function.GenerateGUID().ToLower();
			string ls_count=string.Empty;
			// Voucher id shared by all lines of this call. Every later UPDATE is limited by
			// GL_accvouch.id equal to this value.
			ls_billid = this.NewBillid("");
			int li_ino_id = 0;
			decimal ldc_balance = 0;
			// Reserves the voucher number. If the ledger/year/period key changed, the counter
			// restarts. A zero counter is reseeded from max+1, with 1 when the table has no
			// number. Otherwise the counter is incremented.
			lock (io_ino_lock)
			{
				string ls_key = string.Format("{0}|{1}|{2}",cAcc_Id,this.CurrentYear,this.CurrentPeriod);
				if (is_ino_key != ls_key)
				{
					ino_id = 0;
					is_ino_key = ls_key;
				}
				if (ino_id <= 0)
				{
					ls_syntax = string.Format("select max(ino_id) from kd_voucher_fath where cAcc_Id='{0}' and iYear={1} and iModiPeri={2}",
						cAcc_Id,this.CurrentYear,this.CurrentPeriod);	ls_data = zg.GetString(ls_syntax);	
					// A non-numeric result, such as from an empty table, leaves ino_id at 0 so the
					// next line sets it to 1.
					if (base_function.IsNumber(ls_data)) ino_id = int.Parse(ls_data) + 1;
					if (ino_id <= 0) ino_id = 1;
				}
				else
				{
					ino_id ++;
				}
				// Copied to a local inside the lock so later rows keep this number even if another
				// call advances the shared counter.
				li_ino_id = ino_id;
			}
			
			List<dic> datalist = (js["rule"] as List<dic>).FindAll(row => row.GetString("billtype") == ls_bill_type);

			foreach(dic row in datalist)
			{
				ls_bill_type = ForestJson.GetItem(row,"billtype");
				if (ls_bill_type != ForestJson.GetItem(js,"billtype"))
				{
					continue;
				}
				
				// The rule's source may name placeholders such as 含税进价; GetColumnSyntax swaps them
				// for SQL expressions before the query is built.
				ls_source=ForestJson.GetItem(row,"source");
				ls_source = GetColumnSyntax(ls_bill_type,ls_source) as string;
				// Rule keys type, type1 and type2 feed dimensions 1, 2 and 3 respectively.
				ls_type1=ForestJson.GetItem(row,"type"); ls_type2=ForestJson.GetItem(row,"type1"); ls_type3=ForestJson.GetItem(row,"type2"); 
				// The rule's account code, used below as the prefix when matching KD_FACCT
				// sub-accounts.
				ls_check = ForestJson.GetItem(row,"code");
				ls_syntax = GetQuerySyntax(ls_bill_type,ls_source,ls_billinfo,ls_resume,ls_type1,ls_type2,ls_type3);
				if (ls_syntax == string.Empty) throw new WarningException("未正确设定财务凭证规则！");
				
				List<dic> jsData = zg.GetSQLJSon(ls_syntax) as List<dic>;
				
				// Column list for the inserted voucher lines, passed to ForestJson.to_sql below.
				// Each name is either returned by the query or set on jrow in the loop.
				ls_col = "CORPID,RESUME,ID,BILLID,organ,depart,Fclsname1,Fobjid1,Fobjname1,Fclsname2,Fobjid2,Fobjname2,Fclsname3,Fobjid3,Fobjname3,i_id,iperiod,csign,isignseq,ino_id,inid,dbill_date,idoc,cbill,ccheck,cbook,ibook,ccashier,iflag,ctext1,ctext2,cdigest,ccode,cexch_name,md,mc,md_f,mc_f,nfrat,nd_s,nc_s,csettle,cn_id,dt_date,cdept_id,cperson_id,ccus_id,csup_id,citem_id,citem_class,cname,ccode_equal,iflagbank,iflagPerson,bdelete,coutaccset,ioutyear,coutsysname,coutsysver,doutbilldate,ioutperiod,coutsign,coutno_id,doutdate,coutbillsign,coutid,bvouchedit,bvouchAddordele,bvouchmoneyhold,bvalueedit,bcodeedit,ccodecontrol,bPCSedit,bDeptedit,bItemedit,bCusSupInput,cDefine1,cDefine2,cDefine3,cDefine4,cDefine5,cDefine6,cDefine7,cDefine8,cDefine9,cDefine10,cDefine11,cDefine12,cDefine13,cDefine14,cDefine15,cDefine16,dReceive,cWLDZFlag,dWLDZTime,bFlagOut,iBG_OverFlag,cBG_Auditor,dBG_AuditTime,cBG_AuditOpinion,bWH_BgFlag,ssxznum,CErrReason,BG_AuditRemark,cBudgetBuffer,iBG_ControlResult,NCVouchID,daudit_date,RowGuid,cBankReconNo,iyear,iYPeriod,wllqDate,wllqPeriod,tvouchtime,kd,tick,cpzchcode";
				ls_syntax = "insert into GL_accvouch(" + ls_col + ") values";
				foreach(dic jrow in jsData)
				{
					// Zero-amount groups skip the loop and never get a corpid, so the filter after
					// the loop also leaves them out.
					if (jrow.GetDecimal("sum_cost") == 0)
					{
						continue;
					}
					jrow["corpid"]=this.is_corpid;
					jrow["resume"]=ForestJson.GetItem(row,"billtype");
					jrow["ID"]=ls_billid;
					jrow["BILLID"]=ForestJson.GetItem(jrow,"billid");
					jrow["organ"]=ForestJson.GetItem(jrow,"organ");
					jrow["Fclsname1"]=ls_type1;	jrow["Fobjname1"]="";	jrow["Fclsname2"]=ls_type2;	jrow["Fobjname2"]="";	jrow["Fclsname3"]=ls_type3;	jrow["Fobjname3"]="";
					jrow["i_id"]=null;
					jrow["iperiod"]=CurrentPeriod;
					jrow["csign"]="记";
					jrow["isignseq"]=1;
					jrow["ino_id"]=li_ino_id;
					jrow["inid"]=li_inid;
					// First day of the accounting month.
					jrow["dbill_date"]=new DateTime(CurrentYear,CurrentPeriod,1);//系统会计月
					jrow["idoc"]=0;
					jrow["cbill"]=Operator==string.Empty?"SYSTEM":Operator;
					jrow["ccheck"]=null;
					jrow["cbook"]=null;
					jrow["ibook"]=1;
					jrow["ccashier"]=null;
					jrow["iflag"]=null;
					jrow["ctext1"]=null;
					jrow["ctext2"]=null;
					// The bill's resume text followed by the bill id, trimmed.
					jrow["cdigest"]=(ls_resume + " " + ForestJson.GetItem(jrow,"billid")).Trim();
					jrow["ccode"]=ForestJson.GetItem(row,"code");
					jrow["cexch_name"]=null;
					// FDC "D" puts the amount in md (debit) and "C" puts it in mc (credit); any
					// other value leaves both at 0.
					jrow["md"]=ForestJson.GetItem(row,"FDC")=="D"?jrow.GetDouble("sum_cost"):0;	jrow["mc"]=ForestJson.GetItem(row,"FDC")=="C"?jrow.GetDouble("sum_cost"):0;
					// Running balance: debits add and credits subtract. It is checked before
					// anything is executed. For example, D 113, C 100 and C 13 give 0, so the
					// voucher passes.
					if (jrow.GetString("corpid") != string.Empty) ldc_balance += ForestJson.GetItem(row,"FDC")=="D" ? jrow.GetDecimal("sum_cost") : (ForestJson.GetItem(row,"FDC")=="C" ? -jrow.GetDecimal("sum_cost") : 0);
					jrow["md_f"]=0;	jrow["mc_f"]=0;	jrow["nfrat"]=0;	jrow["nd_s"]=0;	jrow["nc_s"]=0;
					jrow["csettle"]=null;	jrow["cn_id"]=null;	jrow["dt_date"]=null;	jrow["cdept_id"]="";	jrow["cperson_id"]=null;	jrow["ccus_id"]=null;	
					jrow["csup_id"]=ForestJson.GetItem(jrow,"provider");	jrow["citem_id"]=null;	jrow["citem_class"]=null;	
					// Debit lines get null and all other lines get "-".
					jrow["cname"]=ForestJson.GetItem(row,"FDC")=="D"?null:"-";	jrow["ccode_equal"]=ForestJson.GetItem(row,"code");	
					jrow["iflagbank"]=null;	jrow["iflagPerson"]=null;	jrow["bdelete"]=0;	jrow["coutaccset"]=null;	jrow["ioutyear"]=null;	jrow["coutsysname"]=null;	jrow["coutsysver"]=null;	
					jrow["doutbilldate"]=DateTime.Today;	
					jrow["ioutperiod"]=null;	jrow["coutsign"]="";	jrow["coutno_id"]=null;	jrow["doutdate"]=null;	jrow["coutbillsign"]=null;	jrow["coutid"]=null;	jrow["bvouchedit"]=1;	jrow["bvouchAddordele"]=1;	
					jrow["bvouchmoneyhold"]=1;	jrow["bvalueedit"]=1;	
					jrow["bcodeedit"]=1;	jrow["ccodecontrol"]=null;	jrow["bPCSedit"]=1;	jrow["bDeptedit"]=1;	jrow["bItemedit"]=1;	jrow["bCusSupInput"]=1;	jrow["cDefine1"]=null;	jrow["cDefine2"]=null;	jrow["cDefine3"]=null;	jrow["cDefine4"]=null;	jrow["cDefine5"]=null;	jrow["cDefine6"]=null;	
					jrow["cDefine7"]=null;	jrow["cDefine8"]=null;	jrow["cDefine9"]=null;	jrow["cDefine10"]=null;	jrow["cDefine11"]=null;	jrow["cDefine12"]=null;	jrow["cDefine13"]=null;	jrow["cDefine14"]=null;	jrow["cDefine15"]=null;	jrow["cDefine16"]=null;	jrow["dReceive"]=null;	jrow["cWLDZFlag"]=null;	
					jrow["dWLDZTime"]=null;	jrow["bFlagOut"]=0;	jrow["iBG_OverFlag"]=null;	jrow["cBG_Auditor"]=null;	jrow["dBG_AuditTime"]=null;	jrow["cBG_AuditOpinion"]=null;	jrow["bWH_BgFlag"]=null;	jrow["ssxznum"]=null;	jrow["CErrReason"]=null;	jrow["BG_AuditRemark"]=null;	jrow["cBudgetBuffer"]=null;	
					jrow["iBG_ControlResult"]=null;	jrow["NCVouchID"]=null;	
					jrow["daudit_date"]=DateTime.Today;	jrow["RowGuid"]="";	jrow["cBankReconNo"]=null;	
					jrow["iyear"]=CurrentYear;
					// Year digits followed by the zero-padded period, so period 3 ends in "03".
					jrow["iYPeriod"]=int.Parse(CurrentYear.ToString() + CurrentPeriod.ToString().PadLeft(2,'0'));
					jrow["wllqDate"]=null;	jrow["wllqPeriod"]=null;	
					jrow["tvouchtime"]=DateTime.Now;
					jrow["kd"]=base_function.GenerateGUID().ToLower();
					jrow["tick"]=li_inid*100;
					jrow["cpzchcode"]=base_function.GenerateGUID().ToUpper().Replace("-","");
					li_inid++;
				}
				// Selects the same rows the loop filled: non-empty corpid and non-zero amount.
				var rows = jsData.FindAll(row1 => row1.GetString("corpid") != string.Empty && row1.GetDecimal("sum_cost") != 0);
				ls_syntax = ForestJson.to_sql(rows,"GL_accvouch","dbms=mariadb",ls_col,"",";",0);
				lsb_sql.Append(ls_syntax);
				
				// Starts the follow-up updates for this rule. They are appended after its INSERT,
				// so they run on the rows just inserted.
				ls_syntax = string.Empty;
				// Post-insert fixes for dimension 1, chosen by its type.
				switch(ls_type1)
				{
					case "门店":
					case "往来单位":
					case "供应商":
					case "部门":
						// 门店 reads names from sys_organ and 部门 from sys_depart; both 往来单位 and 供应商
						// read from provider.
						ls_org_table = ls_type1=="门店" ? "sys_organ" : (ls_type1=="部门" ? "sys_depart" : "provider");
						ls_syntax+=string.Format(@"update GL_accvouch inner join {0} on {0}.code=GL_accvouch.Fobjid1
						set GL_accvouch.Fobjname1={0}.name
						where GL_accvouch.id='{1}';"
						,ls_org_table,ls_billid);
						break;
					case "类别":
						// The 类别 case first maps a 4-character account code through
						// KD_VOUCHER_DATA. Any code still 4 characters long then gets the category
						// appended, so 1405 with category 0102 and no mapping becomes 14050102.
						// Because the code is then longer than 4, a second 类别 dimension no longer
						// changes it.
						ls_syntax+=string.Format(@"update GL_accvouch inner join KD_VOUCHER_DATA on KD_VOUCHER_DATA.type='类别' and KD_VOUCHER_DATA.CCODE=GL_accvouch.ccode and KD_VOUCHER_DATA.code=GL_accvouch.Fobjid1
								set GL_accvouch.ccode=KD_VOUCHER_DATA.item_target 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname1='类别' and length(GL_accvouch.ccode)= 4;",ls_billid);
						ls_syntax+=string.Format(@"update GL_accvouch 
								set GL_accvouch.ccode=concat(GL_accvouch.ccode,GL_accvouch.Fobjid1) 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname1='类别' and length(GL_accvouch.ccode)= 4;",ls_billid);
						break;
					case "往来门店":
						// The name is filled first; then a 4-character Fobjid1 is replaced through
						// KD_VOUCHER_DATA.
						ls_syntax+=string.Format(@"update GL_accvouch inner join sys_organ on sys_organ.code=GL_accvouch.Fobjid1
							set GL_accvouch.Fobjname1=sys_organ.name
							where GL_accvouch.id='{1}';"
							,ls_org_table,ls_billid);
						ls_syntax+=string.Format(@"update GL_accvouch inner join KD_VOUCHER_DATA on KD_VOUCHER_DATA.type='往来门店' and KD_VOUCHER_DATA.CCODE=GL_accvouch.ccode and KD_VOUCHER_DATA.code=GL_accvouch.Fobjid1
								set GL_accvouch.Fobjid1=KD_VOUCHER_DATA.item_target 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname1='往来门店' and length(GL_accvouch.Fobjid1)= 4;",ls_billid);
						break;
					case "税率":
						// For 税率, ccode is first mapped through KD_VOUCHER_DATA and the name
						// becomes 税率 plus the rate. KD_FACCT lookups follow in the same
						// transaction, so a KD_FACCT match overrides the first mapping.
						ls_syntax+=string.Format(@"update GL_accvouch inner join KD_VOUCHER_DATA on KD_VOUCHER_DATA.type='税率' and KD_VOUCHER_DATA.CCODE=GL_accvouch.ccode and KD_VOUCHER_DATA.code=GL_accvouch.Fobjid1
								set GL_accvouch.ccode=KD_VOUCHER_DATA.item_target 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname1='税率';",ls_billid);
						ls_syntax+=string.Format(@"update GL_accvouch set GL_accvouch.Fobjname1=concat('税率',GL_accvouch.Fobjid1)
							where GL_accvouch.id='{0}' and GL_accvouch.Fclsname1='税率';",ls_billid);
						// The LIKE 'code_%' test checks whether the rule's code has any longer
						// child code, since _ requires at least one more character.
						ls_count = string.Format("select 1 from kd_facct where kd_facct.code like '{0}_%'", row.GetString("code"));
						ls_data = zg.GetString(ls_count);
						if (ls_data != "1")
						{
							// Without children, it first looks under the parent code (the rule
							// code minus its last two characters, so the code needs at least two
							// characters) for an account whose value equals the rate and whose
							// name starts with 暂估. Rows still holding an empty ccode then try
							// sub-accounts of the rule code.
							ls_syntax += string.Format(@"update GL_accvouch inner join KD_FACCT on KD_FACCT.code like '{1}%' and KD_FACCT.value=GL_accvouch.Fobjid1 and kd_facct.name like '暂估%'
								set GL_accvouch.ccode=KD_FACCT.code 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname1='税率';", ls_billid, row.GetString("code").Substring(0, row.GetString("code").Length-2));
							ls_syntax+=string.Format(@"update GL_accvouch inner join KD_FACCT on KD_FACCT.code like '{1}%' and KD_FACCT.value=GL_accvouch.Fobjid1
								set GL_accvouch.ccode=KD_FACCT.code 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname1='税率' and GL_accvouch.ccode='';",ls_billid,ls_check);
						}
						else
						{
							// With children, it picks the sub-account of the rule code whose value
							// equals the rate.
							ls_syntax += string.Format(@"update GL_accvouch inner join KD_FACCT on KD_FACCT.code like '{1}%' and KD_FACCT.value=GL_accvouch.Fobjid1
								set GL_accvouch.ccode=KD_FACCT.code 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname1='税率';",ls_billid,ls_check);
						}
						break;
					default:						
						break;
				}
				// Same fixes for dimension 2; edits to any dimension's case should be mirrored in
				// the other two.
				switch(ls_type2)
				{
					case "门店":
					case "往来单位":
					case "供应商":
					case "部门":
						ls_org_table = ls_type2=="门店" ? "sys_organ" : (ls_type2=="部门" ? "sys_depart" : "provider");
						ls_syntax+=string.Format(@"update GL_accvouch inner join {0} on {0}.code=GL_accvouch.Fobjid2
						set GL_accvouch.Fobjname2={0}.name
						where GL_accvouch.id='{1}';"
						,ls_org_table,ls_billid);
						break;
					case "类别":
						ls_syntax+=string.Format(@"update GL_accvouch inner join KD_VOUCHER_DATA on KD_VOUCHER_DATA.type='类别' and KD_VOUCHER_DATA.CCODE=GL_accvouch.ccode and KD_VOUCHER_DATA.code=GL_accvouch.Fobjid2
								set GL_accvouch.ccode=KD_VOUCHER_DATA.item_target 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname2='类别' and length(GL_accvouch.ccode)= 4;",ls_billid);
						ls_syntax+=string.Format(@"update GL_accvouch 
								set GL_accvouch.ccode=concat(GL_accvouch.ccode,GL_accvouch.Fobjid2) 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname2='类别' and length(GL_accvouch.ccode)= 4;",ls_billid);
						break;
					case "往来门店":
						ls_syntax+=string.Format(@"update GL_accvouch inner join sys_organ on sys_organ.code=GL_accvouch.Fobjid2
							set GL_accvouch.Fobjname2=sys_organ.name
							where GL_accvouch.id='{1}';"
							,ls_org_table,ls_billid);
						ls_syntax+=string.Format(@"update GL_accvouch inner join KD_VOUCHER_DATA on KD_VOUCHER_DATA.type='往来门店' and KD_VOUCHER_DATA.CCODE=GL_accvouch.ccode and KD_VOUCHER_DATA.code=GL_accvouch.Fobjid2
								set GL_accvouch.Fobjid2=KD_VOUCHER_DATA.item_target 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname2='往来门店' and length(GL_accvouch.Fobjid2)= 4;",ls_billid);
						break;
					case "税率":
						ls_syntax+=string.Format(@"update GL_accvouch inner join KD_VOUCHER_DATA on KD_VOUCHER_DATA.type='税率' and KD_VOUCHER_DATA.CCODE=GL_accvouch.ccode and KD_VOUCHER_DATA.code=GL_accvouch.Fobjid2
								set GL_accvouch.ccode=KD_VOUCHER_DATA.item_target 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname2='税率';",ls_billid);
						ls_syntax+=string.Format(@"update GL_accvouch set GL_accvouch.Fobjname2=concat('税率',GL_accvouch.Fobjid2)
							where GL_accvouch.id='{0}' and GL_accvouch.Fclsname2='税率';",ls_billid);
						ls_count = string.Format("select 1 from kd_facct where kd_facct.code like '{0}_%'", row.GetString("code"));
						ls_data = zg.GetString(ls_count);
						if (ls_data != "1")
						{
							ls_syntax += string.Format(@"update GL_accvouch inner join KD_FACCT on KD_FACCT.code like '{1}%' and KD_FACCT.value=GL_accvouch.Fobjid2 and kd_facct.name like '暂估%'
								set GL_accvouch.ccode=KD_FACCT.code 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname2='税率';", ls_billid, row.GetString("code").Substring(0, row.GetString("code").Length - 2));
							ls_syntax+=string.Format(@"update GL_accvouch inner join KD_FACCT on KD_FACCT.code like '{1}%' and KD_FACCT.value=GL_accvouch.Fobjid2
								set GL_accvouch.ccode=KD_FACCT.code 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname2='税率' and GL_accvouch.ccode='';",ls_billid,ls_check);
						}
						else
						{
							ls_syntax += string.Format(@"update GL_accvouch inner join KD_FACCT on KD_FACCT.code like '{1}%' and KD_FACCT.value=GL_accvouch.Fobjid2
								set GL_accvouch.ccode=KD_FACCT.code 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname2='税率';",ls_billid,ls_check);
						}
						break;
					default:						
						break;
				}
				// Same fixes for dimension 3.
				switch(ls_type3)
				{
					case "门店":
					case "往来单位":
					case "供应商":
					case "部门":
						ls_org_table = ls_type3=="门店" ? "sys_organ" : (ls_type3=="部门" ? "sys_depart" : "provider");
						ls_syntax+=string.Format(@"update GL_accvouch inner join {0} on {0}.code=GL_accvouch.Fobjid3
						set GL_accvouch.Fobjname3={0}.name
						where GL_accvouch.id='{1}';"
						,ls_org_table,ls_billid);
						break;
					case "类别":
						ls_syntax+=string.Format(@"update GL_accvouch inner join KD_VOUCHER_DATA on KD_VOUCHER_DATA.type='类别' and KD_VOUCHER_DATA.CCODE=GL_accvouch.ccode and KD_VOUCHER_DATA.code=GL_accvouch.Fobjid3
								set GL_accvouch.ccode=KD_VOUCHER_DATA.item_target 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname3='类别' and length(GL_accvouch.ccode)= 4;",ls_billid);
						ls_syntax+=string.Format(@"update GL_accvouch 
								set GL_accvouch.ccode=concat(GL_accvouch.ccode,GL_accvouch.Fobjid3) 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname3='类别' and length(GL_accvouch.ccode)= 4;",ls_billid);
						break;
					case "往来门店":
						ls_syntax+=string.Format(@"update GL_accvouch inner join sys_organ on sys_organ.code=GL_accvouch.Fobjid3
							set GL_accvouch.Fobjname3=sys_organ.name
							where GL_accvouch.id='{1}';"
							,ls_org_table,ls_billid);
						ls_syntax+=string.Format(@"update GL_accvouch inner join KD_VOUCHER_DATA on KD_VOUCHER_DATA.type='往来门店' and KD_VOUCHER_DATA.CCODE=GL_accvouch.ccode and KD_VOUCHER_DATA.code=GL_accvouch.Fobjid3
								set GL_accvouch.Fobjid3=KD_VOUCHER_DATA.item_target 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname3='往来门店' and length(GL_accvouch.Fobjid3)= 4;",ls_billid);
						break;
					case "税率":
						ls_syntax+=string.Format(@"update GL_accvouch inner join KD_VOUCHER_DATA on KD_VOUCHER_DATA.type='税率' and KD_VOUCHER_DATA.CCODE=GL_accvouch.ccode and KD_VOUCHER_DATA.code=GL_accvouch.Fobjid3
								set GL_accvouch.ccode=KD_VOUCHER_DATA.item_target 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname3='税率';",ls_billid);
						ls_syntax+=string.Format(@"update GL_accvouch set GL_accvouch.Fobjname3=concat('税率',GL_accvouch.Fobjid3)
							where GL_accvouch.id='{0}' and GL_accvouch.Fclsname3='税率';",ls_billid);
						ls_count = string.Format("select 1 from kd_facct where kd_facct.code like '{0}_%'", row.GetString("code"));
						ls_data = zg.GetString(ls_count);
						if (ls_data != "1")
						{
							ls_syntax += string.Format(@"update GL_accvouch inner join KD_FACCT on KD_FACCT.code like '{1}%' and KD_FACCT.value=GL_accvouch.Fobjid3 and kd_facct.name like '暂估%'
								set GL_accvouch.ccode=KD_FACCT.code 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname3='税率';", ls_billid, row.GetString("code").Substring(0, row.GetString("code").Length - 2));
							ls_syntax+=string.Format(@"update GL_accvouch inner join KD_FACCT on KD_FACCT.code like '{1}%' and KD_FACCT.value=GL_accvouch.Fobjid3
								set GL_accvouch.ccode=KD_FACCT.code 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname3='税率' and GL_accvouch.ccode='';",ls_billid,ls_check);
						}
						else
						{
							ls_syntax += string.Format(@"update GL_accvouch inner join KD_FACCT on KD_FACCT.code like '{1}%' and KD_FACCT.value=GL_accvouch.Fobjid3
								set GL_accvouch.ccode=KD_FACCT.code 
								where GL_accvouch.id='{0}' and GL_accvouch.Fclsname3='税率';",ls_billid,ls_check);
						}
						break;
					default:						
						break;
				}
				// Every line of this rule was inserted with an empty RowGuid, so each gets a new
				// uuid and timestamp here. Lines from earlier rules already hold one and are not
				// touched again.
				ls_syntax+=string.Format(@"update GL_accvouch set GL_accvouch.RowGuid=uuid(),GL_accvouch.tvouchtime=now() where GL_accvouch.id='{0}' and ifnull(GL_accvouch.RowGuid,'')='';",ls_billid);
				lsb_sql.Append(ls_syntax);
			}
			// Runs after every rule's code mapping, so cexch_name takes the account name of the
			// final ccode.
			ls_syntax = string.Format(@"update GL_accvouch inner join kd_facct on GL_accvouch.ccode=kd_facct.code 
						set GL_accvouch.cexch_name=kd_facct.name
						where GL_accvouch.id='{0}';",ls_billid);
			lsb_sql.Append(ls_syntax);
			
			// One log row per bill id, with quotes stripped and empty entries skipped.
			// ls_bill_type here equals the billtype in js.
			string[] ls_id=ls_billinfo.Split(new char[1]{','});
			foreach(string id in ls_id)
			{
				ls_data = id.Replace("'","");
				if (ls_data == string.Empty)
				{
					continue;
				}
				ls_syntax = string.Format(@"replace into kd_voucher_log(bill_type,billid,operator,ismake,recdate,kd)
	values('{0}','{1}','{2}',1,now(),'{3}');",ls_bill_type,ls_data,this.Operator,ls_guid);
				lsb_sql.Append(ls_syntax);
			}
			
			// An unbalanced voucher throws before anything is sent to the database.
			if (ldc_balance != 0) throw new Exception("借贷不平,请联系系统支持!");
			// The whole batch runs in one transaction; on failure the connection's ErrorMessage
			// becomes the exception text.
			if (zg.ExecuteSQLTransaction(lsb_sql.ToString()) == false) throw new Exception(zg.ErrorMessage);
			
			//检查
			ls_syntax = string.Format(@"select sum(ifnull(md,0) - ifnull(mc,0)) from GL_accvouch where id='{0}'",ls_billid);	
			// Re-checks the balance on the stored rows. The transaction has already been
			// committed, so an exception here leaves the voucher in place.
			ls_data = zg.GetSQLResult(ls_syntax).Replace("\r\n","").Replace("\n","");
			if (!base_function.IsNumber(ls_data)) throw new Exception("返回值(" + ls_data + ")错误!");
			if (decimal.Parse(ls_data) != 0) throw new Exception("借贷不平,请联系系统支持!");
			// Reads back the stored lines so the result reflects every post-insert update.
			ls_syntax = string.Format(@"select * from GL_accvouch where id='{0}'",ls_billid);
			List<dic> jsDatax = zg.GetSQLJSon(ls_syntax) as List<dic>;
			// For 付款单, busdate comes from js; otherwise it is the last day of the period, built as
			// the first day plus one month minus one day (period 4 → day 30).
			return new dic{
				{"organ",js["organ"]},
				{"ID",ls_billid},
				{"busdate",js.GetString("billtype")=="付款单"?js.GetDateTime("busdate"):new DateTime(CurrentYear,CurrentPeriod,1).AddMonths(1).AddDays(-1)},
				{"cAcc_Id",cAcc_Id},
				{"CurrentYear",CurrentYear},
				{"CurrentPeriod",CurrentPeriod},
				{"iYear",CurrentYear},
				{"iModiPeri",CurrentPeriod},
				{"manager","AUTO"},
				{"ino_id",li_ino_id},
				{"type",js["billtype"]},
				{"bill_type","记帐凭证"},
				{"CurrentOrgan",CurrentOrgan},
				{"KD",ls_guid},
				{"Data",jsDatax}
			};
		}

		/// <summary>
		/// Replaces each placeholder from is_formula in as_syntax with its expression from dic,
		/// matching case-insensitively and treating each name as a regex pattern. For example,
		/// source 含税进价 becomes round(sum_cost,2), which GetQuerySyntax then wraps as
		/// round(sum(round(sum_cost,2)),2).
		/// </summary>
		public virtual object GetColumnSyntax(string as_billtype,string as_syntax)
		{
			string[] ls_formula = is_formula.Split(new char[1]{','});
			string ls_col = string.Empty;
			foreach(var col in ls_formula)
			{
				if (col == string.Empty)
				{
					continue;
				}
				ls_col = ForestJson.GetItem(dic,col);
				as_syntax = Regex.Replace(as_syntax, col, ls_col, RegexOptions.IgnoreCase);
			}
			return as_syntax;
		}

		/// <summary>
		/// Asks the database function uf_get_billid for a new id from is_corpid, the fixed key
		/// "bill_510", a value derived from OrganCode and 10. Newlines are removed from the result.
		/// </summary>
		public virtual string NewBillid(string as_bill_type="")
		{
			string as_sql=string.Empty;	string as_new=string.Empty;
			
			as_sql = string.Format("select uf_get_billid('{0}','{1}','{2}',{3})",is_corpid,"bill_510",g.xapi.right(OrganCode,2),10);
			as_new = zg.GetSQLResult(as_sql).Replace("\r\n","").Replace("\n","");
			
			return as_new;
		}
	}
}
