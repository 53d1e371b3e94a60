/*
 * Holds identifiers such as corpid, organ, organ_code and receid, plus config dictionaries, and
 * lazily loads department and shop lists from the database through the hc connection. Each list
 * property checks its backing field. On the first read it opens hc if needed, runs a query, caches
 * the rows and returns them. A failed load is logged through xerr and leaves the field null, so
 * the caller gets an empty list and the next read tries again. Setters replace the cache, and
 * assigning null forces a reload. hc must be assigned before any list is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using g;
using Jalmevik.Forest.Tiger;
using Jalmevik;
using Jalmevik.Forest;

namespace Jalmevik
{
	public class sys_profile
	{
		public IForestConnection hc = null;
		public string PrinterDeviceType = string.Empty;
		private List<xdic> p_sys_depart = null;//部门
		private List<xdic> p_sys_organ = null;//店铺

		public string corpid = string.Empty;
		public string organ = string.Empty;
		public string centerid = string.Empty;
		public string organ_code = string.Empty;
		public string nature = string.Empty;
		public string name = string.Empty;
		public string receid = string.Empty;
		
		public xdic sys_config { get; set; } = new xdic();
		public xdic RunningInfo { get; set; } = new xdic();
		
		public List<xdic> operator_pur = null;
		public List<xdic> system_config = new List<xdic>();
		public xdic PrinterSettings = new xdic();
		
		public List<xdic> sys_depart
		{
			get
			{
				if(p_sys_depart == null)
				{
					try
					{
						string sql = string.Format(@"select * from sys_depart where state='正常'  ",organ,receid);
						if(!hc.IsConnected)
						{
							hc.Open();
						}
						List<xdic> data = hc.GetSQLJSon(sql) as List<xdic>;
						
						// The filter is substring containment on the literal list, so a nature of
						// "M1" or "S2" matches, but so does an empty value or a fragment such as
						// "M". When no row matches at all, every fetched row is kept.
						if(data.Exists(row => "M1,M2,M4,S2".Contains(row.GetString("nature"))))
						{
							p_sys_depart = data.FindAll(row => "M1,M2,M4,S2".Contains(row.GetString("nature")));
						}
						else
						{
							p_sys_depart = data;
						}
					}
					catch(Exception e)
					{
						xerr.save_exception(e);
					}
				}

				return p_sys_depart ?? new List<xdic>();
			}
			set
			{
				p_sys_depart = value;
			}
		}
		
		public List<xdic> sys_organ
		{
			get
			{
				if(p_sys_organ == null)
				{
					try
					{
						string sql = string.Format(@"select * from sys_organ where state='正常'  ",organ,receid);
						if(!hc.IsConnected)
						{
							hc.Open();
						}
						p_sys_organ = hc.GetSQLJSon(sql) as List<xdic>;							
					}
					catch(Exception e)
					{
						xerr.save_exception(e);
					}
				}

				return p_sys_organ ?? new List<xdic>();
			}
			set
			{
				p_sys_organ = value;
			}
		}
		//所有分店仓库加总部总仓
		public List<xdic> __sys_organ
		{
			get
			{
				if(____sys_organ == null)
				{
					try
					{
						// Selects shops whose code, branch_id or centerid equals organ_code,
						// excluding nature 4. A shop is kept when it has a department that
						// operator receid may use (no operator_pur row, or one whose state ifnull
						// treats as the normal value) or when it has no departments at all. The
						// name becomes "[code]name", and single quotes are doubled before
						// formatting.
						string sql = string.Format(@"select sys_organ.*,concat('[',code,']', name) as name from sys_organ where state='正常' and (code='{0}' or branch_id='{0}' or centerid='{0}') and nature<>4
								and (code in (select sys_depart.organ from sys_depart left join operator_pur on operator_pur.operator='{1}' and operator_pur.organ='{0}' and operator_pur.type='部门' and operator_pur.subapp_id=sys_depart.code where ifnull(operator_pur.state,'正常')='正常'  ) or code not in (select organ from sys_depart) )
									order by sys_organ.code asc",(organ_code ?? string.Empty).Replace("'","''"),(receid ?? string.Empty).Replace("'","''"));
						if(!hc.IsConnected) {hc.Open();}
						
						____sys_organ = hc.GetSQLJSon(sql) as List<xdic>;
					}
					catch(Exception e)
					{
						xerr.save_exception(e);
					}
				}

				return ____sys_organ ?? new List<xdic>();
			}
			set
			{
				____sys_organ = value;
			}
		}
		
		private List<xdic> ____sys_depart = null;
		private List<xdic> ____sys_organ = null;
		public List<xdic> __sys_depart
		{
			get
			{
				if(____sys_depart == null)
				{
					try
					{
						// Unlike sys_depart, this fetches only the departments belonging to the
						// current organ, then applies the same nature filter.
						string sql = string.Format(@"select * from sys_depart where organ='{0}' and state='正常'  ",(organ ?? string.Empty).Replace("'","''"),receid);
						if(!hc.IsConnected) {hc.Open();}
						List<xdic> data = hc.GetSQLJSon(sql) as List<xdic>;							
						
						if(data.Exists(row => "M1,M2,M4,S2".Contains(row.GetString("nature"))))
						{
							____sys_depart = data.FindAll(row => "M1,M2,M4,S2".Contains(row.GetString("nature")));
						} 
						else
						{
							____sys_depart = data;
						}
					}
					catch(Exception e)
					{
						xerr.save_exception(e);
					}
				}

				return ____sys_depart ?? new List<xdic>();
			}
			set
			{
				____sys_depart = value;
			}
		}		
			
	}
}
