// The base of the report windows: the condition panel on top, the report DataWindow below, filled by the query flow of w_basic_window.
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_zgreport : w_base_component
	{
		public w_basic_zgreport()
		{
			dw_main = dw_report;
			dw_report.RightMenu = "复制,-,升序,降序,-,查找,导出,打印,Excel导出";
			if (appconfig != null && !(appconfig[ClassName] is g.xdic)) appconfig[ClassName] = new g.xdic();
		}
	}
}
