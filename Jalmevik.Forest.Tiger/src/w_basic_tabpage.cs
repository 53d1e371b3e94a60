// The master-data sheet whose detail grids sit on the pages of a tab control, read with the record (RetrieveDetail).
using System;
using System.Linq;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_tabpage : w_basic_zgdatum
	{
		public TabControl tabControl1 = new TabControl();

		public override void CreateComponent()
		{
			base.CreateComponent();
			splitContainer1.Panel2.Controls.Remove(dw_2);
			tabControl1.Dock = DockStyle.Fill;
			splitContainer1.Panel2.Controls.Add(tabControl1);
			tabControl1.BringToFront();
			tabControl1.SelectedIndexChanged += (s, e) => tabControl1_SelectedIndexChanged(s, e);
			SetDataWindowObject("dw_2", string.Empty, null);
		}

		/// <summary>Puts a grid on a page of its own (c: the page's option control), dw_N on page N as its callers caption and fill the pages by position (SetTabPageText, TabPages[N-1]).</summary>
		public virtual void SetDataWindowObject(string as_dwname, string as_dataobject, Control c = null)
		{
			n_dwobject dw = dwctrls.Find(row => row.Name == as_dwname) ?? (as_dwname == "dw_1" ? dw_1 : as_dwname == "dw_2" ? dw_2 : as_dwname == "dw_3" ? dw_3 : as_dwname == "dw_4" ? dw_4 : as_dwname == "dw_5" ? dw_5 : null);
			if (dw == null) // a grid past dw_5 is made for the page; what is typed in it goes to the sheet's DataWindowItemChanged
			{
				dwctrls.Add(dw = new n_dwobject { Name = as_dwname, LibraryList = is_LibraryList });
				dw.ItemChanged += (s, e) => DataWindowItemChanged(s, e);
			}
			if (as_dataobject != string.Empty) dw.DataWindowObject = as_dataobject;
			if (dw.Parent is TabPage lp_old && lp_old.Controls.Count == 1) tabControl1.TabPages.Remove(lp_old); // the page it leaves empty goes
			TabPage lp_page = new TabPage(as_dwname);
			int li_page = int.TryParse(as_dwname.Substring(as_dwname.LastIndexOf('_') + 1), out int li_n) && li_n > 0 ? Math.Min(li_n - 1, tabControl1.TabPages.Count) : tabControl1.TabPages.Count;
			tabControl1.TabPages.Insert(li_page, lp_page);
			if (li_page == tabControl1.SelectedIndex && li_page + 1 < tabControl1.TabCount) { tabControl1.SelectedIndex = li_page + 1; tabControl1.SelectedIndex = li_page; } // a page put where the shown one was is shown in its place: Mono's TabControl shows a page only when the selection moves to it
			if (c != null) lp_page.Controls.Add(c); // c: the page's own option control, above the grid
			if (c != null) c.Dock = DockStyle.Top;
			dw.Dock = DockStyle.Fill;
			dw.Visible = true;
			lp_page.Controls.Add(dw);
			dw.BringToFront();
		}

		/// <summary>Every valid grid on a page is a detail of the record.</summary>
		public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
			foreach (TabPage lp_page in tabControl1.TabPages)
				foreach (n_dwobject dw in lp_page.Controls.OfType<n_dwobject>())
					if (dw != dw_1 && dw.IsValid && !dw_chi.Contains(dw)) dw_chi.Add(dw);
		}

		/// <summary>The caption of page as_index (1 is the first); missing pages are added.</summary>
		public virtual void SetTabPageText(string as_index, string as_text)
		{
			int li_index = int.Parse(as_index) - 1;
			while (tabControl1.TabPages.Count <= li_index) tabControl1.TabPages.Add(new TabPage());
			tabControl1.TabPages[li_index].Text = as_text;
		}

		/// <summary>A record numbered like a bill (is_bill_code) takes its number from the server.</summary>
		public override bool ue_addtive()
		{
			if (!base.ue_addtive()) return false;
			if (is_bill_code == string.Empty) return true;
			is_billid = zg.GetServerBillid(SYS.corpid, is_bill_code, is_bill_title);
			if (is_billid == string.Empty)
			{
				MsgBox.ShowError("获取单据号失败:" + zg.ErrorMessage);
				return false;
			}
			dw_1.SetItem(dw_1.il_CurrentRow, is_keycolumn, is_billid);
			return true;
		}

		/// <summary>A page change reads nothing: the pages hold the current record's details, read when it became current, with the rows typed since.</summary>
		public virtual void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		public virtual string GetTabRetrieveCondition(string dwname, string as_uncolumn = "", string as_fathcol = "")
		{
			return string.Empty;
		}
	}
}
