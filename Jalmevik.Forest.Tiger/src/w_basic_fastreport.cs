// The base of the reports printed through a FastReport template (tFile): a report sheet.
namespace Jalmevik.Forest.Tiger
{
	public class w_basic_fastreport : w_basic_zgreport
	{
		public string tFile = string.Empty;

		/// <summary>Without its template the procedure's (is_sql) rows show in the grid named after it (up_x: dw_x).</summary>
		public override bool GetQueryResult(IForestConnection zg1, object qs = null, string as_curentid = "")
		{
			if (QueryType == "proc" && dw_report.DataWindowObject == string.Empty)
			{
				dw_report.LibraryList = is_LibraryList;
				dw_report.DataWindowObject = "dw_" + is_sql.Substring(3);
			}
			// the procedure takes every condition of the query window, empty ones as null
			if (qs is g.xdic && dw_query.RowCount > 0)
				foreach (var kv in dw_query.ExportJson(1, 1, "exportnull=yes")[0]) if (!((g.xdic)qs).ContainsKey(kv.Key)) ((g.xdic)qs)[kv.Key] = null;
			return base.GetQueryResult(zg1, qs, as_curentid);
		}
	}
}
