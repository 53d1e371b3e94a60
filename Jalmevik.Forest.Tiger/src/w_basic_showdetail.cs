// The drill-down dialog: the rows of a report line (as_data, text rows or JSON) in a DataWindow of their own, titled with the line's dates or caption.
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_showdetail : wpfc_w_response
	{
		public n_dwobject dw_1 = new n_dwobject { Name = "dw_1", Dock = DockStyle.Fill };
		public string as_data = string.Empty;
		public string as_info = string.Empty;
		public string as_dateinfo = string.Empty;
		public string ParentWindow = string.Empty;
		public string CorpName = string.Empty;
		public string ReturnType = string.Empty;
		public string is_LibraryList = string.Empty;
		public string dwobject = string.Empty;

		public string LibraryList
		{
			get { return dw_1.LibraryList; }
			set { dw_1.LibraryList = value; }
		}
		public string DataWindowObject
		{
			get { return dw_1.DataWindowObject; }
			set { dw_1.DataWindowObject = value; }
		}

		public w_basic_showdetail()
		{
			Button lb_close = new Button { Text = "关闭", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
			Text = "明细";
			FormBorderStyle = FormBorderStyle.Sizable;
			CancelButton = lb_close;
			Controls.Add(dw_1);
			Controls.Add(lb_close);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// An opener that hands over an xdic names the object, its library and the rows in it (ShowCommodityInfo).
			g.xdic ld_args = Tag as g.xdic;
			if (ld_args != null && ld_args.ContainsKey("dwobject"))
			{
				if (ld_args.GetString("is_LibraryList") != string.Empty) is_LibraryList = ld_args.GetString("is_LibraryList");
				dwobject = ld_args.GetString("dwobject");
				Tag = ld_args["Result"];
				if (Tag is string) { as_data = (string)Tag; Tag = null; }
			}
			if (is_LibraryList != string.Empty) dw_1.LibraryList = is_LibraryList;
			if (dwobject != string.Empty) dw_1.DataWindowObject = dwobject;
			if (as_dateinfo != string.Empty)
			{
				Text = as_dateinfo;
				if (dw_1.DataWindowObjectExists("t_date")) dw_1.Modify("t_date.text='" + as_dateinfo.Replace("'", "~'") + "'");
			}
			dw_1.SetRedrawOff();
			if (Tag is g.xdic || Tag is System.Collections.Generic.List<g.xdic>) dw_1.ImportJson(Tag);
			else if (as_data.TrimStart().StartsWith("[") || as_data.TrimStart().StartsWith("{")) dw_1.ImportJson(as_data);
			else if (as_data != string.Empty) dw_1.ImportString(as_data);
			dw_1.SetRedrawOn();
		}
	}
}
