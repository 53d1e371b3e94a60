// The base of the HTML reports: the query window's conditions go to GetQueryResult, which draws the page in the browser.
using System;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_htmlreport : w_basic_html
	{
		public string is_query_window = string.Empty;
		public n_dwobject dw_query = new n_dwobject { Name = "dw_query", Dock = System.Windows.Forms.DockStyle.Fill };

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			ue_initializtion();
		}

		public virtual void ue_initializtion()
		{
			dw_query.LibraryList = is_LibraryList;
		}

		/// <summary>Asks the conditions in the query window, then draws the report from them.</summary>
		public override bool ue_query()
		{
			dw_query.DataWindowObject = is_query_window;
			if (dw_query.RowCount == 0) dw_query.InsertRow(0);
			if (!w_basic_window.ShowQueryDialog(this, dw_query)) return false;
			jquery = dw_query.ExportJson(1, 1)[0];
			GetQueryResult(zg, jquery);
			return true;
		}

		public virtual object GetQueryResult(IForestConnection zg1, object as_type, string as_where = "")
		{
			return null;
		}
	}
}
