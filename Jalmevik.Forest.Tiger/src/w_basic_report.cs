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

		/// <summary>Two charts one above the other across the sheet, each about half its height, laid out from the sheet's inside; the graph sheets lay them out again whenever its size changes, as the frame sizes a sheet after it loads.</summary>
		protected void uf_StackCharts(System.Windows.Forms.Control ac_upper, System.Windows.Forms.Control ac_lower)
		{
			if (ac_lower == null) return; // the charts are made as the sheet loads
			ac_upper.Size = new System.Drawing.Size(ClientSize.Width - 40, ClientSize.Height / 2 - 30);
			ac_lower.Bounds = new System.Drawing.Rectangle(ac_upper.Left, ac_upper.Bottom + 10, ac_upper.Width, ClientSize.Height / 2 - 20);
		}
	}
}
