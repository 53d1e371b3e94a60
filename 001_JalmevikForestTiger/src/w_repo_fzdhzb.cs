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
	}
}
