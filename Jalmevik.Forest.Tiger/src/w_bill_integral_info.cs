/*
 * Points-setting bill built on w_bill_integral_set. Its constructor replaces the window options
 * with the automatic-review checkbox and a remark, and after base initialization the header's
 * provider column starts as 商品.
 */
namespace Jalmevik.Forest.Tiger
{
	using System.Collections.Generic;
	using System.Windows.Forms;
	using g;
	using System.Drawing.Printing;
	// 积分设定
	internal class w_bill_integral_info:w_bill_integral_set {
		
		public w_bill_integral_info () {
			List<xdic> LLconfig = new List<xdic>();
			LLconfig.Add(new xdic() {
				{ "code", "AutoTre" },
				{ "title","单据自动复核" },
				{ "type", "checkbox"},
				{ "text", "单据自动复核"},
				{ "value", "单据自动复核\tYES/单据自动复核\tNO"},
				{ "default", "NO"},
				{ "tips", "慎重启用,自动复核后未及时更换价签,容易带来客诉!"}
			});
			LLconfig.Add(new xdic() {
				{ "code", "remark" },
				{ "title","备注" },
				{ "type", "text"},
				{ "value", "" },
				{ "default", ""}
			});
			(appconfig[ClassName] as xdic)["ApplicationConfig"] = LLconfig;
		}
		public override void ue_initializtion () {
			base.ue_initializtion();
			this.dw_1.Modify("provider.initial='商品'");
		}
	}
}
