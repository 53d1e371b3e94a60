/*
 * Sets up a check bill whose add step fills the header's busdate, appid, organ and department from
 * dropdown children. OnLoad keeps the import column's dropdown child in idwc_depart, which
 * ue_addtive later reads and may extend, so OnLoad must run before a bill is added. A 盘点入帐 menu
 * entry is added, and clicks on it are not passed to the base handler.
 */
using g;
using Sybase.DataWindow;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
	internal class w_bill_quickcheck : w_bill_check
	{
		/// <summary>
		/// Table names and the query window are set before base.ue_initializtion; the bill code,
		/// type, title and procedures are assigned only after it has run.
		/// </summary>
		public override void ue_initializtion()
		{
			this.DSTable = "check_fath";
			this.FathTable = "check_fath";
			this.DetailTable = "check_chi";
			this.is_query_window = "dw_bill_quickcheck_query";
			base.ue_initializtion();
			this.is_bill_code = "bill_035";
			this.is_bill_type = "商品快速盘点单";
			// Throws if organ_code is shorter than 2 characters; a shorter configured message gives
			// a shorter prefix.
			this.is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(this.is_bill_code, "message", ""), 2);
			this.is_verify_proc = "up_quickcheck_verify";
			this.is_cancel_proc = "";
			this.dw_1.DataWindowObject = "dw_bill_quickcheck_fath";
			this.dw_2.DataWindowObject = "dw_bill_quickcheck_chi";
			this.dw_3.DataWindowObject = "dw_bill_quickcheck_fath_foot";
			this.dw_tree.DataWindowObject = "dw_bill_quickcheck_fath_tree";
			this.dw_1.ShareData(this.dw_tree);
			this.dw_1.ShareData(this.dw_3);
			this.dw_1.InsertRow(0);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The import column's dropdown child holds the department rows that ue_addtive
			// searches.
			this.idwc_depart = this.dw_1.GetChild("import");
		}

		public override List<xdic> CreateMenuList(string as_menu)
		{
			List<xdic> list = null;
			list = base.CreateMenuList(as_menu);
			xdic item = new xdic(new object[]
			{
				"name",
				"m_movetoacc",
				"title",
				"盘点入帐"
			});
			list.Add(item);
			return list;
		}

		public override bool ue_addtive()
		{
			bool result;
			// Runs only after the base has added a bill; if that fails, false is returned and
			// nothing below runs.
			if (base.ue_addtive())
			{
				string ls_organ = string.Empty;
				string ls_organs = string.Empty;
				string ls_depart = string.Empty;
				string ls_appid = string.Empty;
				string ls_date = string.Empty;
				DateTime ldt_busdate = DateTime.MinValue;
				int li_row = 0;
				int li_found = 0;
				int li_cur_row = 0;
				li_cur_row = this.dw_1.il_CurrentRow;
				// busdate is cleared first, so it stays null unless one of the appid rules below
				// sets it.
				this.dw_1.SetItemNull(li_cur_row, "busdate");
				DataWindowChild child = this.dw_1.GetChild("appid");
				// When there is exactly one appid candidate of 12 characters, its first eight
				// characters are read as year, month and day. If they form a valid date, that date
				// becomes busdate and the candidate becomes the appid.
				if (child.RowCount == 1)
				{
					ls_appid = (child.IsItemNull(1, "appid") ? string.Empty : child.GetItemString(1, "appid"));
					if (ls_appid.Length == 12)
					{
						ls_date = ls_appid.Substring(0, 4) + "-" + ls_appid.Substring(4, 2) + "-" + ls_appid.Substring(6, 2);
						if (base_function.IsDateTime(ls_date))
						{
							ldt_busdate = DateTime.Parse(ls_date);
							this.dw_1.SetItemString(li_cur_row, "appid", ls_appid);
							this.dw_1.SetItemDateTime(li_cur_row, "busdate", ldt_busdate);
						}
					}
				}
				// With no candidates, yesterday formatted as yyyyMMddHHmm becomes the appid and
				// busdate becomes yesterday at midnight. The appid is also added to the child as
				// both code and name.
				if (child.RowCount == 0 && ls_appid == string.Empty)
				{
					DateTime ldt_yesterday = DateTime.Now;
					ldt_yesterday = ldt_yesterday.AddDays(-1.0);
					ls_appid = ldt_yesterday.ToString("yyyyMMddHHmm");
					this.dw_1.SetItemDateTime(li_cur_row, "busdate", DateTime.Today.AddDays(-1.0));
					this.dw_1.SetItemString(li_cur_row, "appid", ls_appid);
					li_row = child.InsertRow(0);
					child.SetItemString(li_row, "code", ls_appid);
					child.SetItemString(li_row, "name", ls_appid);
				}
				// A 卖场 row is inserted at the top when some row has nature M1 or M4 and no row is
				// named 卖场 yet.
				li_row = this.idwc_depart.FindRow("nature='M1' or nature='M4'", 1, this.idwc_depart.RowCount);
				li_found = this.idwc_depart.FindRow("depart='卖场'", 1, this.idwc_depart.RowCount);
				if (li_row > 0 && !(li_found > 0))
				{
					li_row = this.idwc_depart.InsertRow(1);
					this.idwc_depart.SetItemString(li_row, "depart", "卖场");
					this.idwc_depart.SetItemString(li_row, "name", "[卖场]卖场");
				}
				li_found = 0;
				// Counts the distinct organ values in the department list by building a
				// comma-separated string as it goes.
				for (li_row = 1; li_row <= this.idwc_depart.RowCount; li_row++)
				{
					ls_organ = (this.idwc_depart.IsItemNull(li_row, "organ") ? string.Empty : this.idwc_depart.GetItemString(li_row, "organ"));
					if (ls_organ != string.Empty)
					{
						if (ls_organs.IndexOf(ls_organ) < 0)
						{
							ls_organs = ls_organs + ls_organ + ",";
							li_found++;
						}
					}
				}
				// With at least two department rows, organ comes from the first non-卖场 row only
				// when exactly one distinct organ was counted. When a 卖场 row exists, it becomes
				// the department and the method returns true early.
				if (this.idwc_depart.RowCount >= 2)
				{
					li_row = this.idwc_depart.FindRow("depart<>'卖场'", 1, this.idwc_depart.RowCount);
					if (li_row > 0 && li_found == 1)
					{
						ls_organ = (this.idwc_depart.IsItemNull(li_row, "organ") ? string.Empty : this.idwc_depart.GetItemString(li_row, "organ"));
						this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", ls_organ);
					}
					li_row = this.idwc_depart.FindRow("depart='卖场'", 1, this.idwc_depart.RowCount);
					if (li_row > 0)
					{
						this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "import", "卖场");
						return true;
					}
				}
				// Otherwise organ and department are copied from the header row just above the
				// current one, when there is such a row.
				li_row = this.dw_1.il_CurrentRow - 1;
				if (li_row > 0)
				{
					ls_organ = (this.dw_1.IsItemNull(li_row, "organ") ? string.Empty : this.dw_1.GetItemString(li_row, "organ"));
					ls_depart = (this.dw_1.IsItemNull(li_row, "import") ? string.Empty : this.dw_1.GetItemString(li_row, "import"));
				}
				this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", ls_organ);
				this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "import", ls_depart);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string ls_text = string.Empty;
			if (sender is ToolStripMenuItem)
			{
				ls_text = (sender as ToolStripMenuItem).Text;
			}
			// Clicks on 盘点入帐 do nothing here; every other item is forwarded to the base handler.
			if (ls_text != "盘点入帐")
			{
				base.RightMenuClicked(sender, e);
			}
		}

		private DataWindowChild idwc_depart = null;
	}
}
