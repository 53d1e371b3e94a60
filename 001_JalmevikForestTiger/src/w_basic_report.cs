// The base of the older report windows (custom, graph, spreadsheet reports): a report sheet like w_basic_zgreport.
using System.Collections.Generic;
using DevExpress.XtraSpreadsheet;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_report : w_basic_zgreport
	{
		/// <summary>Fills a spreadsheet report from a header row and detail rows; the spreadsheet reports lay it out.</summary>
		public virtual void ImportJson(SpreadsheetControl sp, xdic bf, List<xdic> detail)
		{
		}
	}
}
