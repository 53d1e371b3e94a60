// Base of the voucher senders: picks the sender of the accounting package and holds the connection, settings and caller they use.
using System.Collections.Generic;
using Jalmevik;
using Jalmevik.Forest;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class n_voucher_send
	{
		public IForestConnection sqlca = null;
		public string iniFile = string.Empty;
		public xdic config = null;

		/// <summary>
		/// as_type is the FinanaceType setting or the ini MisType; an unknown type gives null.
		/// </summary>
		public static n_voucher_send GetInstance(string as_type, string as_iniFile)
		{
			n_voucher_send lnv_send = null;
			switch (as_type)
			{
				case "用友U8C":
					lnv_send = new n_voucher_send_u8c();
					break;
				case "用友U8":
					lnv_send = new n_voucher_send_yyu8plus();
					break;
				case "用友T3":
					lnv_send = new n_voucher_send_yyt3();
					break;
				case "金蝶KIS":
					lnv_send = new n_voucher_send_jdkis();
					break;
				case "金蝶精斗云":
					lnv_send = new n_voucher_send_jdxc();
					break;
			}
			if (lnv_send != null) lnv_send.iniFile = as_iniFile;
			return lnv_send;
		}

		/// <summary>
		/// The web address of the package's API: [Main] ApiHost of the finance ini, else as_default.
		/// </summary>
		public string ApiHost(string as_default)
		{
			string ls_host = System.IO.File.Exists(iniFile) ? new OptionCarry(iniFile).GetString("Main", "ApiHost") : string.Empty;
			return ls_host == string.Empty ? as_default : ls_host.TrimEnd('/');
		}

		public virtual void init()
		{
		}

		public virtual void SendVoucher(List<xdic> list)
		{
		}

		public virtual void SendBaseData(List<xdic> list, string as_type)
		{
		}
	}
}
