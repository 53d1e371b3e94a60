// Base of the Yonyou T3 / U8+ senders: writes the voucher lines into gl_accvouch of the package's own database named in the finance ini.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using Jalmevik;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class n_voucher_send_yy : n_voucher_send
	{
		/// <summary>
		/// The gl_accvouch columns of the package version, set by the subclass.
		/// </summary>
		public string gl_accvouch = string.Empty;
		public SQLDbConnection hc = null;

		/// <summary>
		/// The package database comes from [Main] Server, Port, DataBase, LogID and LogPass of the finance ini.
		/// </summary>
		public override void init()
		{
			base.init();
			OptionCarry lo_ini = new OptionCarry(iniFile);
			hc = new SQLDbConnection();
			hc.ServerName = lo_ini.GetString("Main", "Server");
			hc.ServerPort = lo_ini.GetString("Main", "Port");
			hc.Database = lo_ini.GetString("Main", "DataBase");
			hc.Logid = lo_ini.GetString("Main", "LogID");
			hc.LogPass = lo_ini.GetString("Main", "LogPass");
			if (hc.ServerName == string.Empty || hc.Database == string.Empty) throw new WarningException("未正确配置财务服务器");
		}

		/// <summary>
		/// Each voucher's lines go in one transaction; a voucher that fails keeps ReturnCode FAIL and stops the batch.
		/// </summary>
		public override void SendVoucher(List<xdic> list)
		{
			string[] ls_cols = gl_accvouch.Split(',');
			string ls_sql = "insert into gl_accvouch(" + gl_accvouch + ") values(" + string.Join(",", ls_cols.Select(c => "?")) + ")";
			List<xdic> items = list.FindAll(row => row.GetString("id") != string.Empty);
			using (OdbcConnection lcn_db = new OdbcConnection(hc.ConnectionString))
			{
				lcn_db.Open();
				foreach (xdic voucher in items)
				{
					voucher["ReturnCode"] = "FAIL";
					string ls_id = voucher.GetString("id");
					List<xdic> entries = sqlca.GetSQLJSon(String.Format("select * from kd_voucher_chi where id='{0}'", ls_id.Replace("'", "''"))) as List<xdic>;
					if (entries == null || entries.Count <= 0) throw new WarningException("凭证" + ls_id + "没有分录!");
					using (OdbcTransaction ltr = lcn_db.BeginTransaction())
					{
						foreach (xdic row in entries)
						{
							OdbcCommand lcmd = new OdbcCommand(ls_sql, lcn_db, ltr);
							foreach (string ls_col in ls_cols) lcmd.Parameters.AddWithValue(ls_col, row[ls_col] ?? DBNull.Value);
							lcmd.ExecuteNonQuery();
						}
						ltr.Commit();
					}
					voucher.Remove("ReturnCode");
				}
			}
		}
	}
}
