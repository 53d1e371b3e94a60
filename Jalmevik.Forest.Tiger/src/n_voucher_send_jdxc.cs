/*
 * Posts accounting vouchers to a remote ledger API as JSON. init runs the base setup first, then
 * loads an encrypted connection token for the configured corp and shop, decrypts it with the
 * stored app secret and checks that an entry of the expected type exists. SendVoucher handles each
 * voucher with a non-empty id. It loads the voucher's lines, converts up to three auxiliary
 * categories per line through GetCheckTypeCode, posts the voucher and writes a log file. It stops
 * with a WarningException at the first rejected voucher.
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
	/// 金蝶,凭证传递
	/// </summary>
	public class n_voucher_send_jdxc : n_voucher_send
	{
		public string accountId = string.Empty;
		public string groupName = string.Empty;
		public string access_token { get; set; }
		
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
			
			// This check sits outside the try, so its message reaches the caller unwrapped.
			// Failures inside the try, including the missing-entry check, are rethrown with the
			// connection-failure prefix and the inner message appended.
			if(token == string.Empty) throw new WarningException("用友服务器连接信息读取失败!");
			
			try
			{
				sjson = xsec.v3decrypt(token,appsecretkey);
				
				xdic row = System.Linq.Enumerable.FirstOrDefault(xjson.to_object(sjson) as object[],row0=>(row0 as xdic).GetString("type") == "用友U8C") as xdic;
				
				if(row == null) throw new WarningException("未正确设置用友服务器信息!"); 
			}
			catch(Exception e)
			{
				throw new WarningException("用友服务器连接信息读取失败:"+e.Message);  
			}
		}
		/// <summary>
		/// Maps an auxiliary category label to the remote type code. An unknown label returns an
		/// empty string, which makes SendVoucher drop that auxiliary pair.
		/// </summary>
		private string GetCheckTypeCode(string as_name)
		{
			string  as_code = string.Empty;
			
			switch(as_name)
			{
				case "客户":
					as_code = "bd_customer";  
					break;
				case "供应商":
				case "往来单位":
					as_code = "bd_supplier";  
					break;
				case "商品":
					as_code = "bd_material";  
					break;
				case "门店":
					as_code = "bd_department";  
					break;
				case "辅助资料":
					as_code = "bd_auxinfo";  
					break;
				case "人员":
					as_code = "bd_employee";  
					break;
				case "仓库":
					as_code = "bd_store";  
					break;
				default:
					as_code = string.Empty; 
					break;
			}
			
			return as_code;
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

			head["groupName"] = groupName;
				head["accountId"] = accountId;
			
			// Vouchers without an id are skipped. The rest are changed in place, so callers see
			// the added entries and date keys.
			List<xdic> items = list.FindAll(row=>row.GetString("id") != string.Empty);
			foreach(xdic voucher in items)
			{
				code = voucher.GetString("id");
				organ = voucher.GetString("organ");
				
				sql = String.Format("select * from kd_voucher_chi where id='{0}'",(code ?? string.Empty).Replace("'","''"));
				List<xdic> entries = sqlca.GetSQLJSon(sql) as List<xdic>;
				
				foreach(xdic row in entries)
				{
					
					List<xdic> assist = new List<xdic>();
				
					if(row.GetString("Fclsname1") != string.Empty)
					{
						checkType = GetCheckTypeCode(row.GetString("Fclsname1"));
						if(checkType != string.Empty) assist.Add(new xdic{
														{"type",checkType},
														{"id",row.GetString("Fobjid1")}
													});
					}
					if(row.GetString("Fclsname2") != string.Empty)
					{
						checkType = GetCheckTypeCode(row.GetString("Fclsname2"));
						if(checkType != string.Empty) assist.Add(new xdic{
														{"type",checkType},
														{"id",row.GetString("Fobjid2")}
													});
					}	
					if(row.GetString("Fclsname3") != string.Empty)
					{
						checkType = GetCheckTypeCode(row.GetString("Fclsname3"));
						if(checkType != string.Empty) assist.Add(new xdic{
														{"type",checkType},
														{"id",row.GetString("Fobjid3")}
													});
					}
					
					row["assist"] = assist;
					// Direction flag from the debit amount: md 120 with mc 0 gives 1, and md 0
					// with mc 120 gives -1.
					row["dc"] = (row.GetDecimal("md") != decimal.Zero)?1:-1;
					row["explanation"] = row["cdigest"];
					row["debitamount"] = row["md"];
					row["creditamount"] = row["mc"];
					row["account_number"] = row["ccode"];
				}
				 
				voucher["entries"] = entries;
				voucher["date"] = voucher.GetDateTime("busdate").ToString("yyyy-MM-dd");
				
				// Marked as failed before the request, so a voucher left behind by an exception
				// keeps FAIL; the key is removed only after a success status.
				voucher["ReturnCode"] = "FAIL";
				
				xdic body = new xdic(){
					{"items",voucher}
				};		
				url = ApiHost("http://api.kingdee.com") + "/jdy/gl/voucher_save?access_token="+this.access_token;  
				sResult = n_httpobject.GetWebMethodResult(url,"POST",null,xjson.to_string(body),head,"application/json"); 
				
				// The log records the URL, header, body and raw result, with the access token
				// replaced by asterisks. The file name combines the voucher id and the current
				// second.
				sql = url.Replace("access_token="+this.access_token,"access_token=******")
							+ "\r\n\r\nheader:\r\n"+ xjson.to_string(head)
							+ "\r\n\r\nbody:\r\n"+ xjson.to_string(body)
							+ "\r\n\r\nResult:\r\n"+ sResult;
				File.WriteAllText(NoName.ApplicationPath + "\\temp\\u8c_"+code+"_"+DateTime.Now.ToString("yyyyMMddHHmmss")+".txt", sql);	
				
				// Collapses line breaks and pretty-print spacing before parsing, e.g. {  "status":
				// "success"} becomes {"status":"success"}.
				sResult = sResult.Replace("\r\n","").Replace("\n","").Replace("\",  \"","\",\"").Replace(": \"",":\"").Replace("{  \"","{\"");
				
				xdic result = xjson.to_object(sResult) as xdic;
				if(result.GetString("status") != "success")
				{
					throw new Jalmevik.WarningException(result.GetString("errormsg"));
				}
				
				voucher.Remove("ReturnCode");
			}
		}
	}
}
