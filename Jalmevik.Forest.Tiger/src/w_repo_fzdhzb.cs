using System;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ServiceProcess;


namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_fzdhzb : w_repo_fzdh
	{
		public w_repo_fzdhzb()
		{
			// DataWindowClearDate is set to "NO" in the constructor, before the base class reads
			// it.
			DataWindowClearDate = "NO";
		}


		public override void SetSystemMessage()
		{
			string hostname = String.Empty;
			string port = String.Empty;
			string hostvalue = String.Empty;
			
			base.SetSystemMessage();
			// Without a CenterID the connection set up by the base class is kept.
			if( CenterID != String.Empty) {
				zg = new HttpConnection();
				hostname = opt.GetString( CenterID, "Server");
				port = opt.GetString( CenterID, "Port", "7295");
				// Without a configured server name the ZBSERVER address from system config is
				// used; otherwise the configured host is used with port 7295 by default.
				if(hostname == String.Empty) {
					hostvalue = Program.GetSystemConfig("ZBSERVER", "Message", "");
					zg.Connect(hostvalue);
				} else {
					zg.Connect(hostname, int.Parse(port));
				}
			}
		}
		
		/// <summary>
		/// Every shop code is routed to the single head-office connection; the query fails if that
		/// connection is down.
		/// </summary>
		public override bool ConnectToServer(ref IForestConnection zg1, string ShopCode)
		{
			zg1 = zg;
			if (!zg1.IsConnected)
				throw new Jalmevik.WarningException("服务器连接失败!");
			return true;
		}

		/// <summary>
		/// 订货量 of the week: the sales of the days less the stock (订货件数 in packs), as 辅助订货建议's
		/// up_repo_fzdh gives it; the order windows that share dw_repo_fzdh read it empty and fill it themselves.
		/// </summary>
		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			for (int li_row = 1; li_row <= dw_report.RowCount; li_row++)
			{
				decimal ld_order = Math.Max(dw_report.GetItemDecimal(li_row, "amou_sell") - dw_report.GetItemDecimal(li_row, "ava_amou"), 0);
				decimal ld_conversion = dw_report.GetItemDecimal(li_row, "conversion");
				dw_report.SetItemDecimal(li_row, "amou_order", ld_order);
				dw_report.SetItemDecimal(li_row, "pack_amount", ld_order / (ld_conversion > 0 ? ld_conversion : 1));
			}
			return base.ue_retrieveend(zgpipe, as_currentid, as_redraw);
		}
	}
}
