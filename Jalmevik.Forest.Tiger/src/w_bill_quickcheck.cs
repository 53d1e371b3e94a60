using g;
using Sybase.DataWindow;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Quick stock-count bill screen. Names are set before the base initialisation, and the bill
	/// code and procedures are set after it.
	/// </summary>
	internal class w_bill_quickcheck : w_bill_check
	{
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
			// The department list is the child of the "import" column. It is taken after the base
			// load so the child exists.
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
			bool result = false;
			bool flag = base.ue_addtive();
			bool result2;
			if (flag)
			{
				string text = string.Empty;
				string text2 = string.Empty;
				string text3 = string.Empty;
				string text4 = string.Empty;
				string text5 = string.Empty;
				string text6 = string.Empty;
				DateTime dateTime = DateTime.MinValue;
				int num = 0;
				int num2 = 0;
				int num3 = 0;
				num3 = this.dw_1.il_CurrentRow;
				// The date is cleared, then filled only from a single 12-character appid of the
				// form yyyyMMddHHmm, for example "202401150930" gives 2024-01-15.
				this.dw_1.SetItemNull(num3, "busdate");
				DataWindowChild child = this.dw_1.GetChild("appid");
				bool flag2 = child.RowCount == 1;
				if (flag2)
				{
					text5 = (child.IsItemNull(1, "appid") ? string.Empty : child.GetItemString(1, "appid"));
					bool flag3 = text5.Length == 12;
					if (flag3)
					{
						text6 = text5.Substring(0, 4) + "-" + text5.Substring(4, 2) + "-" + text5.Substring(6, 2);
						bool flag4 = base_function.IsDateTime(text6);
						if (flag4)
						{
							dateTime = DateTime.Parse(text6);
							this.dw_1.SetItemString(num3, "appid", text5);
							this.dw_1.SetItemDateTime(num3, "busdate", dateTime);
						}
					}
				}
				// With no appid rows at all, the appid defaults to yesterday's timestamp, the
				// count date to yesterday, and that value is added to the list.
				bool flag5 = child.RowCount == 0 && text5 == string.Empty;
				if (flag5)
				{
					DateTime dateTime2 = DateTime.Now;
					dateTime2 = dateTime2.AddDays(-1.0);
					text5 = dateTime2.ToString("yyyyMMddHHmm");
					this.dw_1.SetItemDateTime(num3, "busdate", DateTime.Today.AddDays(-1.0));
					this.dw_1.SetItemString(num3, "appid", text5);
					num = child.InsertRow(0);
					child.SetItemString(num, "code", text5);
					child.SetItemString(num, "name", text5);
				}
				// A "卖场" department is added at the top only when an M1 or M4 department exists
				// and none is named that already.
				num = this.idwc_depart.FindRow("nature='M1' or nature='M4'", 1, this.idwc_depart.RowCount);
				num2 = this.idwc_depart.FindRow("depart='卖场'", 1, this.idwc_depart.RowCount);
				bool flag6 = num > 0 && !(num2 > 0);
				if (flag6)
				{
					num = this.idwc_depart.InsertRow(1);
					this.idwc_depart.SetItemString(num, "depart", "卖场");
					this.idwc_depart.SetItemString(num, "name", "[卖场]卖场");
				}
				num2 = 0;
				for (num = 1; num <= this.idwc_depart.RowCount; num++)
				{
					text2 = (this.idwc_depart.IsItemNull(num, "organ") ? string.Empty : this.idwc_depart.GetItemString(num, "organ"));
					bool flag7 = text2 == string.Empty;
					if (!flag7)
					{
						// Counts distinct organ values. IndexOf does substring matching, so an
						// organ contained in one already listed is not counted.
						bool flag8 = text3.IndexOf(text2) < 0;
						if (flag8)
						{
							text3 = text3 + text2 + ",";
							num2++;
						}
					}
				}
				// An organ is pre-filled only when exactly one distinct organ exists. If a "卖场"
				// department exists, it is chosen and the previous-row copy below is skipped.
				bool flag9 = this.idwc_depart.RowCount >= 2;
				if (flag9)
				{
					num = this.idwc_depart.FindRow("depart<>'卖场'", 1, this.idwc_depart.RowCount);
					bool flag10 = num > 0 && num2 == 1;
					if (flag10)
					{
						text2 = (this.idwc_depart.IsItemNull(num, "organ") ? string.Empty : this.idwc_depart.GetItemString(num, "organ"));
						this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", text2);
					}
					num = this.idwc_depart.FindRow("depart='卖场'", 1, this.idwc_depart.RowCount);
					bool flag11 = num > 0;
					if (flag11)
					{
						this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "import", "卖场");
						return true;
					}
				}
				// Otherwise organ and department are copied from the header row above. The first
				// row gets empty values.
				num = this.dw_1.il_CurrentRow - 1;
				bool flag12 = num > 0;
				if (flag12)
				{
					text2 = (this.dw_1.IsItemNull(num, "organ") ? string.Empty : this.dw_1.GetItemString(num, "organ"));
					text4 = (this.dw_1.IsItemNull(num, "import") ? string.Empty : this.dw_1.GetItemString(num, "import"));
				}
				this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "organ", text2);
				this.dw_1.SetItemString(this.dw_1.il_CurrentRow, "import", text4);
				result2 = true;
			}
			else
			{
				result2 = result;
			}
			return result2;
		}

		public override void RightMenuClicked(object sender, EventArgs e)
		{
			string left = string.Empty;
			bool flag = sender is ToolStripMenuItem;
			if (flag)
			{
				left = (sender as ToolStripMenuItem).Text;
			}
			string a = left;
			string a2 = a;
			if (!(a2 == "盘点入帐"))
			{
				base.RightMenuClicked(sender, e);
			}
		}

		private DataWindowChild idwc_depart = null;
	}
}
