// The batch picker: the rows of a list DataWindow under the batch condition, narrowed by the conditions in Tag, or those the opener's select function (sFunc) gives for the query window's conditions; Tag takes back the ticked rows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_batch : wpfc_w_response
	{
		public n_dwobject dw_preview = new n_dwobject { Name = "dw_preview", Dock = DockStyle.Fill };
		public n_dwobject dw_query = new n_dwobject { Name = "dw_query", Dock = DockStyle.Fill };
		public string is_LibraryList = string.Empty;
		public string is_ListWindow = string.Empty;
		public string is_QueryWindow = string.Empty;
		public string is_batch_condition = string.Empty;
		public string as_organ = string.Empty;
		public string OrganCode = string.Empty;
		public string CenterID = string.Empty;
		public string iw_parent = string.Empty;
		public string SelectColumn = "ifchoosed";
		public object DefaultData = null;
		public bool AutoRetreive = true;
		public Func<object, object> sFunc = null;

		public w_basic_batch()
		{
			Text = "批量选择";
			FormBorderStyle = FormBorderStyle.Sizable;
			Size = new Size(800, 550);
			Controls.Add(dw_preview);
			AddOkCancelButtons();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			dw_preview.LibraryList = is_LibraryList;
			dw_preview.DataWindowObject = is_ListWindow == string.Empty ? "dw_batch_commodity_list" : is_ListWindow;
			if (is_QueryWindow != string.Empty)
			{
				// The query window over the list, its row taking the default data and the opener's row (Tag); 查询 retrieves under it.
				Button lb_query = new Button { Text = "查询", Dock = DockStyle.Right };
				Panel lp_query = new Panel { Dock = DockStyle.Top, Height = 80 };
				lp_query.Controls.Add(dw_query);
				lp_query.Controls.Add(lb_query);
				Controls.Add(lp_query);
				lb_query.Click += (s, a) => Retrieve();
				dw_query.LibraryList = is_LibraryList;
				dw_query.DataWindowObject = is_QueryWindow;
				dw_query.InsertRow(0);
				foreach (xdic ld_values in new[] { DefaultData as xdic, Tag as xdic })
					if (ld_values != null)
						foreach (var kv in ld_values)
							if (kv.Value != null && dw_query.DataWindowColumnExists(kv.Key)) dw_query.SetItem(1, kv.Key, kv.Value);
			}
			if (oFunc != null) oFunc(new object[] { is_QueryWindow != string.Empty ? dw_query : null, dw_preview }, null);
			if (AutoRetreive) Retrieve();
		}

		/// <summary>The list's SQL under the batch condition; then only rows matching Tag's values in the list's columns stay.</summary>
		public void Retrieve()
		{
			string ls_sql = dw_preview.is_sql;
			if (is_batch_condition.Trim() != string.Empty) ls_sql = base_function.gf_add_where(ls_sql, is_batch_condition);
			dw_preview.Reset();
			xdic qs = Tag as xdic;
			if (sFunc != null)
			{
				// The opener's select function takes the list's SQL and the conditions (the query window's row, else Tag) and hands back the rows.
				if (dw_query.RowCount > 0 && dw_query.AcceptText()) qs = dw_query.ExportJson(1, 1)[0];
				xdic ld_result = sFunc(new xdic("sql", ls_sql, "Request", qs ?? new xdic())) as xdic;
				if (ld_result != null && ld_result.GetString("ReturnCode") == "OK") dw_preview.ImportJson(ld_result["data"]);
				return;
			}
			dw_preview.ImportString(zg.GetSQLResult(ls_sql));
			if (qs == null) return;
			string ls_filter = string.Join(" and ", qs.Where(kv => kv.Value is string && (string)kv.Value != string.Empty && dw_preview.DataWindowColumnExists(kv.Key))
				.Select(kv => string.Format("{0}='{1}'", kv.Key, ((string)kv.Value).Replace("'", "~'"))));
			dw_preview.SetFilter(ls_filter);
			dw_preview.Filter();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				dw_preview.AcceptText();
				Tag = dw_preview.DataWindowColumnExists(SelectColumn) ? dw_preview.ExportJson(1, dw_preview.RowCount, SelectColumn + "=1") : dw_preview.ExportJson(1, dw_preview.RowCount, "isSelected()");
			}
			base.OnFormClosing(e);
		}
	}
}
