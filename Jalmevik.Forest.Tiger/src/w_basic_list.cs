// The base of the list windows: a report sheet whose grid can be edited and saved, beside its list (dw_tree: stores, categories ...).
using System.Windows.Forms;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_list : w_basic_zgreport
	{
		/// <summary>The drop-down lists of the list are filled once, as a PowerBuilder child retrieves with its parent.</summary>
		public override void SetDataObject(Control c)
		{
			base.SetDataObject(c);
			if (c == this) DataWindowChildLoadInfo(null, dw_report, string.Empty, "local", "NO", "no");
		}

		public w_basic_list()
		{
			dw_tree.RowFocusChanged += (s, e) => dw_tree_RowFocusChanged(s, e);
		}

		/// <summary>The list on the left of the split sheet; the condition panel and the grid on the right.</summary>
		public override void SetFormLayout()
		{
			splitContainer1.Visible = true;
			splitContainer1.SplitterDistance = 220; // the list's width, as the bill sheets' (w_basic_zgdatum); a sheet may set its own after this
			dw_tree.Dock = DockStyle.Fill;
			splitContainer1.Panel1.Controls.Add(dw_tree);
			splitContainer1.Panel2.Controls.Add(dw_report);
			splitContainer1.Panel2.Controls.Add(panel1);
			dw_report.BringToFront(); // the grid fills what the panel leaves, also where a sheet put the panel here first (an Add of a control already here leaves it where it is)
			Controls.Add(splitContainer1);
		}

		/// <summary>A list that the report is keyed to (the report's CorrelationKeyColumn) holds after 查询 the rows of its definition for the query (GetRightWhere), and the report shows the first one's; other lists are filled by their sheet.</summary>
		public override bool ue_retrieveend(IForestConnection zgpipe, string as_currentid = "", string as_redraw = "YES")
		{
			if (!base.ue_retrieveend(zgpipe, as_currentid, as_redraw)) return false;
			if (dw_report.CorrelationKeyColumn == string.Empty) return true;
			dw_tree.Reset();
			dw_tree.ImportString(zgpipe.GetSQLResult(base_function.gf_add_where(dw_tree.is_sql, GetRightWhere(jquery))), FileSaveAsType.Text);
			dw_tree.ResetUpdateStatus();
			if (dw_tree.RowCount > 0) dw_tree_RowFocusChanged(dw_tree, new RowFocusChangedEventArgs(1));
			return true;
		}

		/// <summary>The list's rows for the query: those whose code is among the report's rows (its CorrelationKeyColumn); a sheet whose list has a where of its own overrides this.</summary>
		public override string GetRightWhere(g.xdic dic)
		{
			return string.Format(" and {0}.code in (select {1} from ({2}) T) ", base_function.gf_get_sqltable(dw_tree.is_sql), dw_report.CorrelationKeyColumn, GetQuerySQL(dic));
		}

		/// <summary>A row of the list narrows the report keyed to it to that row, by the sheet's filter (GetDetailDataWindowFilter) on the row's data as the report names it (SetRightData).</summary>
		public override void dw_tree_RowFocusChanged(object sender, RowFocusChangedEventArgs e)
		{
			if (dw_report.CorrelationKeyColumn == string.Empty || e.RowNumber <= 0 || e.RowNumber > dw_tree.RowCount) return;
			dw_report.SetFilter(GetDetailDataWindowFilter(dw_report, SetRightData(dw_tree.ExportJson(e.RowNumber, e.RowNumber)[0])));
			dw_report.Filter();
		}
	}
}
