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
			dw_tree.DoubleClick += (s, e) => dw_tree_DoubleClick(s, e);
			if (appconfig != null && !(appconfig[ClassName] is g.xdic)) appconfig[ClassName] = new g.xdic();
		}

		/// <summary>新增: a row to fill in the report grid (its empty row, is_FindStr, is reused), at its first column.</summary>
		public override bool ue_addtive()
		{
			if (!base.ue_addtive()) return false;
			if (!dw_report.IsValid) return true;
			int ll_row = dw_report.is_FindStr == string.Empty ? 0 : dw_report.FindRow(dw_report.is_FindStr, 1, dw_report.RowCount);
			if (ll_row <= 0) ll_row = dw_report.InsertRow(0);
			dw_report.ScrollToRow(ll_row);
			if (dw_report.is_FirstColumn != string.Empty) dw_report.SetColumn(dw_report.is_FirstColumn);
			ue_setMenu("m_save", "enabled", "true");
			return true;
		}
	}
}
