// Alipay direct opening: the store's authorisation page of the vendor portal ([ServerInfo] PortalHost).
using System;

namespace Jalmevik.Forest.Tiger
{
	public class w_alipay_auth : MISWebBrowserForm
	{
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.Text = "支付宝直接开通";
			OpenUrl(ServerInfo.PortalHost + "/go/alipayauth?corpid=" + is_corpid + "&organ=" + OrganCode + "&hash=" + Helper.hash(is_corpid + OrganCode));
		}
	}
}
