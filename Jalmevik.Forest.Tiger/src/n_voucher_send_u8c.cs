/*
 * Sends accounting vouchers and supplier records to a remote ledger service over its HTTP JSON
 * API. init runs the base setup, then decrypts the stored connection token with the app secret and
 * takes the first entry of the expected type. It copies the login, base URL and three pk_
 * identifiers out of that entry and rejects any empty value. SendVoucher and SendProvider both
 * build the same login header and post one request per record to paths under url. Each request and
 * response is written to a file under temp, and a WarningException is thrown when the response
 * status is not success. SendBaseData routes a data type name to the matching sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalmevik;
using g;
using System.IO;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// 用友u8c,凭证传递
	/// </summary>
	public class n_voucher_send_u8c : n_voucher_send
	{
		public string usercode = string.Empty;
		public string password = string.Empty;
		public string url = string.Empty;
		public string pk_corp { get; set; }
		public string pk_glorgbook { get; set; }
		public string pk_prepared { get; set; }
		
		public override void init()
		{
			string sql = string.Empty;
			string appsecretkey = string.Empty;
			string token = string.Empty;
			string sjson = string.Empty;
			
			base.init();
			
			sql = "select message from system_config where code='AppSecrect'"; 
			appsecretkey = sqlca.GetString(sql); 
			
			sql = string.Format("select parm from sys_token where corpid='{0}' and organ='{1}' and type='SYSTEM'",(Convert.ToString(config["corpid"]) ?? string.Empty).Replace("'","''"),(Convert.ToString(config["organ"]) ?? string.Empty).Replace("'","''"));
			token = sqlca.GetString(sql);   
			// This check is outside the try, so its message is not wrapped. Everything thrown
			// inside the try, including the empty-field checks below, is rethrown with the prefix
			// plus the original message.
			if(token == string.Empty) throw new WarningException("用友服务器连接信息读取失败!");
			
			try
			{
				sjson = xsec.v3decrypt(token,appsecretkey);
				
				xdic row = System.Linq.Enumerable.FirstOrDefault(xjson.to_object(sjson) as object[],row0=>(row0 as xdic).GetString("type") == "用友U8C") as xdic;
				
				if(row == null) throw new WarningException("未正确设置用友服务器信息!"); 
				
				// Field mapping from the token entry: LogID, LogPass and parm become the login and
				// base URL, and PartnerID, openID and AgentID fill pk_corp, pk_glorgbook and
				// pk_prepared.
				usercode = row.GetString("LogID");
				password = row.GetString("LogPass");
				url = row.GetString("parm");
				
				pk_corp = row.GetString("PartnerID");
				pk_glorgbook = row.GetString("openID");
				pk_prepared = row.GetString("AgentID");
				
				if(usercode == string.Empty) throw new WarningException("usercode不允许为空!"); 
				if(password == string.Empty) throw new WarningException("password不允许为空!"); 
				if(url == string.Empty) throw new WarningException("url不允许为空!"); 
				
				if(pk_corp == string.Empty) throw new WarningException("pk_corp不允许为空!"); 
				if(pk_glorgbook == string.Empty) throw new WarningException("pk_glorgbook不允许为空!"); 
				if(pk_prepared == string.Empty) throw new WarningException("pk_prepared不允许为空!"); 
				
			}
			catch(Exception e)
			{
				throw new WarningException("用友服务器连接信息读取失败:"+e.Message);  
			}
		}
		
		/// <summary>
		/// Returns the remote check-type code for an auxiliary category label, with several labels
		/// sharing one code. An empty result means SendVoucher leaves that auxiliary out of ass.
		/// </summary>
		private string GetCheckTypeCode(string as_name)
		{
			string  as_code = string.Empty;
			
			switch(as_name)
			{
				case "供应商":
				case "往来单位":
				case "往来门店":
					as_code = "73";
					break;
				case "门店":
					as_code = "2";
					break;
				case "人员":
					as_code = "1";  
					break;
				case "银行帐户":
					as_code = "96";  
					break;
				case "税率":
					as_code = "DSL0001";  
					break;
				case "纳税方式":
					as_code = "DNSXZ01";  
					break;
				default:
					as_code = string.Empty; 
					break;
			}			
			return as_code;
		}
		
		/// <summary>
		/// Serialises a copy of the header with the password masked, so the live header keeps the
		/// real password for the next request.
		/// </summary>
		private string GetLogHead(xdic head)
		{
			xdic logHead = new xdic();
			foreach(KeyValuePair<string,object> item in head) logHead[item.Key] = item.Value;
			logHead["password"] = "******";
			return xjson.to_string(logHead);
		}
		
		public override void SendVoucher(List<xdic> list)
		{
			xdic head = new xdic();
			string checkType = string.Empty;
			string code = string.Empty;
			string organ = string.Empty;
			string sql = string.Empty;
			string url = "/u8cloud/api/gl/voucher/insert";
			string jsonReq = string.Empty;
			string sResult = string.Empty;

			// Credentials travel in the request header, which is built once and reused for every
			// voucher.
			head["usercode"] = usercode;
			head["password"] = password;
			head["trantype"] = "code";
			head["system"] = "1001";
			
			// Vouchers lacking an id are skipped. The rest are updated in place with details and
			// header fields, so the caller's dictionaries change.
			List<xdic> items = list.FindAll(row=>row.GetString("id") != string.Empty);
				
			foreach(xdic voucher in items)
			{
				code = voucher.GetString("id");
				organ = voucher.GetString("organ");
				
				sql = String.Format("select * from kd_voucher_chi where id='{0}'",(code ?? string.Empty).Replace("'","''"));
				List<xdic> entries = sqlca.GetSQLJSon(sql) as List<xdic>;
				
				foreach(xdic row in entries)
				{
					
					List<xdic> ass = new List<xdic>();
				
					if(row.GetString("Fclsname1") != string.Empty)
					{
						checkType = GetCheckTypeCode(row.GetString("Fclsname1"));
						if(checkType != string.Empty) ass.Add(new xdic{
														{"checktypecode",checkType},
														{"checkvaluecode",row.GetString("Fobjid1")},
														{"checkvaluename",row.GetString("Fobjname1")}
													});
					}
					if(row.GetString("Fclsname2") != string.Empty)
					{
						checkType = GetCheckTypeCode(row.GetString("Fclsname2"));
						if(checkType != string.Empty) ass.Add(new xdic{
														{"checktypecode",checkType},
														{"checkvaluecode",row.GetString("Fobjid2")},
														{"checkvaluename",row.GetString("Fobjname2")}
													});
					}	
					if(row.GetString("Fclsname3") != string.Empty)
					{
						checkType = GetCheckTypeCode(row.GetString("Fclsname3"));
						if(checkType != string.Empty) ass.Add(new xdic{
														{"checktypecode",checkType},
														{"checkvaluecode",row.GetString("Fobjid3")},
														{"checkvaluename",row.GetString("Fobjname3")}
													});
					}

					row["ass"] = ass;
					
					row["creditamount"] = row["mc"];
					row["debitamount"] = row["md"];
					row["pk_accsubj"] = row["ccode"];
				
					row["explanation"] = row["cdigest"];
					row["pk_currtype"] = "CNY";
					
					// The free values repeat the three auxiliary ids and names by position:
					// Fobjid1 goes into freevalue2, Fobjname1 into freevalue12, and so on.
					row["detailindex"] = row["inid"];
					row["freevalue2"] = row["Fobjid1"];
					row["freevalue3"] = row["Fobjid2"];
					row["freevalue4"] = row["Fobjid3"];
					
					row["freevalue12"] = row["Fobjname1"];
					row["freevalue13"] = row["Fobjname2"];
					row["freevalue14"] = row["Fobjname3"];
					
					
					// Local amounts equal the original ones because the currency is fixed at CNY
					// above.
					row["localcreditamount"] = row["mc"];
					row["localdebitamount"] = row["md"];
				}
				
				

				voucher["details"] = entries;
				// Set to FAIL before posting. Only a success response reaches the removal at the
				// end, so a voucher whose send throws keeps the marker.
				voucher["ReturnCode"] = "FAIL";
				
				voucher["attachment"] = "0";
				voucher["explanation"] = voucher["remark"];
				voucher["pk_corp"] = pk_corp;
				voucher["pk_glorgbook"] = pk_glorgbook;
				voucher["pk_prepared"] = pk_prepared;
				voucher["pk_vouchertype"] = "记账";
				voucher["prepareddate"] = voucher.GetDateTime("busdate").ToString("yyyy-MM-dd");
				

				
				xdic body = new xdic(){
					{"voucher",voucher}
				};		
				
				// The request path is appended to the base URL taken from the token entry,
				// replacing the initial value of the local url.
				url = this.url+"/u8cloud/api/gl/voucher/insert"; 
				sResult = n_httpobject.GetWebMethodResult(url,"POST",null,xjson.to_string(body),head,"application/json"); 
				
				sql = url
							+ "\r\n\r\nheader:\r\n"+ GetLogHead(head)
							+ "\r\n\r\nbody:\r\n"+ xjson.to_string(body)
							+ "\r\n\r\nResult:\r\n"+ sResult;
				File.WriteAllText(NoName.ApplicationPath + "\\temp\\u8c_"+code+"_"+DateTime.Now.ToString("yyyyMMddHHmmss")+".txt", sql);	
			
				// Strips line breaks and pretty-print spacing so the parser receives compact JSON,
				// e.g. {  "status": "success"} becomes {"status":"success"}. A failure stops the
				// loop, leaving earlier vouchers already posted.
				sResult = sResult.Replace("\r\n","").Replace("\n","").Replace("\",  \"","\",\"").Replace(": \"",":\"").Replace("{  \"","{\"");
				
				xdic result = xjson.to_object(sResult) as xdic;
				if(result.GetString("status") != "success")
				{
					throw new Jalmevik.WarningException(result.GetString("errormsg"));
				}
				voucher.Remove("ReturnCode");
			} 
		}
		/// <summary>
		/// Only the type "provider" is handled; any other value returns without sending anything.
		/// </summary>
		public override void SendBaseData(List<xdic> list, string as_type)
		{
			switch(as_type)
			{
				case "provider":
					SendProvider(list);  
					break;
			}
		}
		/// <summary>
		/// Posts each row as a supplier record in its own request. ss is taken once, so all log
		/// files from one call share it, with i marking inserts and u marking updates.
		/// </summary>
		public void SendProvider(List<xdic> list)
		{
			string url = string.Empty;
			string slog = string.Empty;
			string sResult = string.Empty;
			string ss = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
			
			xdic head = new xdic();
			
			
			head["usercode"] = usercode;
			head["password"] = password;
			head["trantype"] = "code";
			head["system"] = "1001";
			
			foreach(xdic row in list)
			{
				xdic rows = new xdic();
				List<xdic> addrs = new List<xdic>();
				xdic addr = null; 
				List<xdic> banks = new List<xdic>();
				xdic bank = null;
				xdic parentvo = null;
				
				
				// Address and bank lists get one entry each, and only when the row has an address
				// or an account; otherwise the key is left out of rows.
				if(row.GetString("address") != string.Empty)
				{
					addr = new xdic();
					addr["addrname"] = row["address"];
					addr["defaddrflag"] = "是";
					addr["pk_areacl"] = "02";    
					addrs.Add(addr);   
				}
				
				if(row.GetString("account") != string.Empty)
				{
					bank = new xdic();
					bank["accname"] = row["bank"];
					bank["account"] = row["account"];
					// Marks this account as the default bank account.
					bank["defflag"] = "是";
					banks.Add(bank);   
				}

				
				parentvo = new xdic();
				parentvo["creator"] = row["operator"];
				parentvo["custcode"] = row["code"];
				parentvo["custname"] = row["name"];
				parentvo["custprop"] = 0;
				parentvo["custshortname"] = row["name"]; 			
				parentvo["pk_areacl"] = "02";    
				parentvo["pk_cubasdoc"] = row["code"];
				

				if(addrs != null && addrs.Count>0) rows["addrs"] = addrs;  
				if(banks != null && banks.Count>0) rows["banks"] = banks;  
				rows["parentvo"] = parentvo;

				
				url = this.url+"/u8cloud/api/uapbd/custdoc/insert"; 
				
				xdic body = new xdic(){
					{"cbdocvo",rows}
				};		

				sResult = n_httpobject.GetWebMethodResult(url,"POST",null,xjson.to_string(body),head,"application/json"); 
				
				slog = url
							+ "\r\n\r\nheader:\r\n"+ GetLogHead(head)
							+ "\r\n\r\nbody:\r\n"+ xjson.to_string(body)
							+ "\r\n\r\nResult:\r\n"+ sResult;
				File.WriteAllText(NoName.ApplicationPath + "\\temp\\u8c_i"+ss+"_"+DateTime.Now.ToString("yyyyMMddHHmmss")+".txt", slog);	
			
				sResult = sResult.Replace("\r\n","").Replace("\n","").Replace("\",  \"","\",\"").Replace(": \"",":\"").Replace("{  \"","{\"");
				
				xdic result = xjson.to_object(sResult) as xdic;
				if(result.GetString("status") != "success")
				{
					// An insert rejected with error code -32000 is resent unchanged to the update
					// endpoint and logged separately, and processing then moves to the next row.
					// Any other error code stops the loop with the error message.
					if(result.GetString("errorcode") == "-32000")
					{
						url = this.url+"/u8cloud/api/uapbd/custdoc/update"; 
						sResult = n_httpobject.GetWebMethodResult(url,"POST",null,xjson.to_string(body),head,"application/json"); 
						slog = url
									+ "\r\n\r\nheader:\r\n"+ GetLogHead(head)
									+ "\r\n\r\nbody:\r\n"+ xjson.to_string(body)
									+ "\r\n\r\nResult:\r\n"+ sResult;
						File.WriteAllText(NoName.ApplicationPath + "\\temp\\u8c_u"+ss+"_"+DateTime.Now.ToString("yyyyMMddHHmmss")+".txt", slog);	

						sResult = sResult.Replace("\r\n","").Replace("\n","").Replace("\",  \"","\",\"").Replace(": \"",":\"").Replace("{  \"","{\"");

						result = xjson.to_object(sResult) as xdic;
					}
					else
					{
						throw new Jalmevik.WarningException(result.GetString("errormsg"));
					}
				}
				
			} 
		}			
	}
}
