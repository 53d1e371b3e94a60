// The chooser dialog: rows of a DataWindow (from Tag's rows, Tag's SQL or the object's own SQL) ticked in ifchoosed; Tag takes back the choice.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_choose : wpfc_w_response
	{
		public n_dwobject dw_1 = new n_dwobject { Name = "dw_1", Dock = DockStyle.Fill };
		public string is_LibraryList = string.Empty;
		public string dwobject = string.Empty;
		/// <summary>"all"/"json": every row back; "list": the ticked rows; "single": the first ticked (or current) row; otherwise the ticked codes joined by commas.</summary>
		public string ReturnType = string.Empty;
		public string SelectColumn = "ifchoosed";
		public Dictionary<string, Func<object, object>> sFunc = null;

		public w_basic_choose()
		{
			Text = "选择";
			FormBorderStyle = FormBorderStyle.Sizable;
			Size = new Size(600, 450);
			Controls.Add(dw_1);
			AddOkCancelButtons();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// An opener that hands over an xdic names the object (dwobject or DataWindowObject) and the rows in it.
			xdic ld_args = Tag as xdic;
			if (ld_args != null && (ld_args.ContainsKey("dwobject") || ld_args.ContainsKey("DataWindowObject")))
			{
				dwobject = ld_args.GetString(ld_args.ContainsKey("dwobject") ? "dwobject" : "DataWindowObject");
				Tag = ld_args["list"];
			}
			if (is_LibraryList != string.Empty) dw_1.LibraryList = is_LibraryList;
			if (dwobject != string.Empty) dw_1.DataWindowObject = dwobject;
			string ls_tag = Tag as string;
			if (Tag is List<xdic> || Tag is xdic) dw_1.ImportJson(Tag);
			else if (ls_tag != null && ls_tag.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase)) dw_1.ImportJson(zg.GetSQLJSon(ls_tag));
			else if (dw_1.DataWindowObject != string.Empty)
			{
				dw_1.ImportString(zg.GetSQLResult(dw_1.is_sql));
				string ls_chosen = "," + ls_tag + ",";
				for (int i = 1; i <= dw_1.RowCount && ls_tag != null; i++)
					if (ls_chosen.Contains("," + dw_1.GetItemString(i, "code") + ",")) Choose(i);
			}
		}

		private void Choose(int ai_row)
		{
			if (dw_1.DataWindowColumnExists(SelectColumn)) dw_1.SetItem(ai_row, SelectColumn, 1);
			else dw_1.SelectRow(ai_row, true);
		}

		private bool IsChosen(int ai_row)
		{
			return dw_1.DataWindowColumnExists(SelectColumn) ? dw_1.GetItemDecimal(ai_row, SelectColumn) == 1 : dw_1.IsSelected(ai_row);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				dw_1.AcceptText();
				List<int> rows = Enumerable.Range(1, dw_1.RowCount).Where(IsChosen).ToList();
				if (rows.Count == 0 && dw_1.il_CurrentRow > 0) rows.Add(dw_1.il_CurrentRow);
				if (ReturnType == "all" || ReturnType == "json") Tag = dw_1.ExportJson(1, dw_1.RowCount);
				else if (ReturnType == "list") Tag = rows.Select(r => dw_1.ExportJson(r, r)[0]).ToList();
				else if (ReturnType == "single") Tag = rows.Select(r => dw_1.ExportJson(r, r)[0]).FirstOrDefault();
				else Tag = string.Join(",", rows.Select(r => dw_1.GetItemString(r, "code")));
			}
			base.OnFormClosing(e);
		}
	}
}
