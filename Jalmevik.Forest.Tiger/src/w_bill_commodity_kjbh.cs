/*
 * Form for editing a commodity bill built on the adjust-bill base form: it wires up header,
 * detail, footer and tree DataWindows, lets the user pick several organs for the header, and
 * checks for special prices before verifying. The detail grid supports drag reordering. MouseMove
 * moves the selected row and sets IsRowMoving, and MouseUp clears the flag and rewrites each row's
 * tick to match the new order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sybase.DataWindow;

namespace Jalmevik.Forest.Tiger
{
	class w_bill_commodity_kjbh : w_bill_adjust
	{
		public bool IsRowMoving = false;
		
		public w_bill_commodity_kjbh()
		{
			dw_2.MouseMove += new MouseEventHandler(dw_2_MouseMove);
			dw_2.MouseUp += new MouseEventHandler(dw_2_MouseUp);
			// Appended to bill queries as an extra condition; 1=1 keeps the clause valid without
			// narrowing results.
			is_sql_where="    and 1=1        ";
		}

		public override void SetFormLayout()
		{
			// Base layout runs first so splitContainer1 exists before the batch panel is added to
			// it.
			base.SetFormLayout();
			//创建批量处理面板
            Panel pnl_Option = CreateHButtonPanel("检索商品,批量设置", 3, 0);
            splitContainer1.Panel2.Controls.Add(pnl_Option);
            // Keeps the panel above the controls already placed in Panel2.
            pnl_Option.BringToFront();
            //批量处理面板相关定位
            pnl_Option.Location = new Point(10, 25);
		}
		
		public override void ue_initializtion()
		{
			// Bill codes and procedure names are assigned before base.ue_initializtion so they are
			// set when the base setup runs.
			is_bill_code = "bill_178";
			is_bill_type = "生鲜快捷补货商品设置";
			// Title is the organ code without its first two characters plus the first two
			// characters of the configured message.
			is_bill_title = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code, "message", ""), 2); 
			//单据特有属性
			is_verify_proc = "up_commodity_kjbh_verify";
			is_treasurer_proc = "up_commodity_kjbh_treasurer";
			is_cancel_proc = "up_commodity_kjbh_rollback";

			DSTable = "adjust_fath";
			FathTable = "adjust_fath";
			DetailTable = "adjust_chi";
			is_query_window = "dw_basic_bill_query";
			
			base.ue_initializtion();

			dw_1.DataWindowObject = "dw_bill_commodity_kjbh_fath";
			dw_2.DataWindowObject = "dw_bill_commodity_kjbh_chi";
			dw_3.DataWindowObject = "dw_bill_commodity_kjbh_fath_foot";
			dw_tree.DataWindowObject = "dw_bill_commodity_kjbh_fath_tree";

			// dw_tree and dw_3 share dw_1's rows, so the single header row inserted next appears
			// in all three.
			dw_1.ShareData(dw_tree);
			dw_1.ShareData(dw_3);
			dw_1.InsertRow(0);
		}
		
		public override void dw_1_ButtonClicked(object sender,ButtonClickedEventArgs e)
		{
			String arroonid = string.Empty;
			String sql = string.Empty;
			String organs = "aaaaa";
			String ls_errtext = string.Empty;
			String departs = string.Empty;
			g.xdic argobj = new g.xdic();
			string ls_sql = string.Empty;
			
			if (dw_1.LibraryList == string.Empty || dw_1.DataWindowObject == string.Empty)
			{
				return;
			}
			//主单据多机构的处理
			organs = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
			
			// Both sides are wrapped in commas so whole codes match: with moreitem "01,03",
			// ",01,03," like "%,03,%" sets ifchoosed to 1, while code "0" does not match.
			ls_sql = string.Format(@"select (case when ',{1},' like concat('%,',code,',%') then 1 else 0 end) as ifchoosed,code,name as name from sys_organ where state='正常'",
				SYS.organ_code,SqlText(organs));
			List<g.xdic> list = zg.GetSQLJSon(ls_sql) as List<g.xdic>;
			argobj["dwobject"]="dw_organ_choose";
			argobj["list"]=list;
			w_basic_choose sheetfrm = new w_basic_choose();
			sheetfrm.is_LibraryList = this.is_LibraryList;
			sheetfrm.is_corpid = SYS.corpid;
       		sheetfrm.Tag = argobj;
			DialogResult dr = sheetfrm.ShowDialog();
			if (dr!=DialogResult.OK) return;
			// The dialog returns the chosen organ codes as a string in Tag, which replaces
			// moreitem.
			organs = sheetfrm.Tag as string;				
			dw_1.SetItemString(dw_1.il_CurrentRow, "moreitem",organs); 
            // Enables saving because the header changed outside normal editing.
            ue_setMenu("m_save", "enabled", "true");
		}

		public override bool ue_verify()
		{
			Boolean ib_success = false;
			Boolean verify = true;
			string s = string.Empty;
			string rtndata = string.Empty;
			string sorgans = string.Empty;
			string organ = string.Empty;
			string sdeparts = string.Empty;
			
			sorgans = dw_1.IsItemNull(dw_1.il_CurrentRow, "moreitem")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow, "moreitem");
			organ = dw_1.IsItemNull(dw_1.il_CurrentRow, "organ_code")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow, "organ_code");
			// The header organ is merged with the extra organs, e.g. "01" and "03" give ",01,03,".
			sorgans = "," + organ + "," + sorgans+ ",";
			
			//根据选中的机构，拼接部门，然后判断pop_info的部门depart
			s=string.Format(@"select concat(',',code,',') from sys_depart where organ_code='{0}' and '{1}' like concat('%,',organ,',%') ",SqlText(organ),SqlText(sorgans));
			// Each department comes back as ",code,". Line breaks are stripped so the rows join
			// into one list such as ",D1,,D2," that LIKE can search.
			sdeparts = zg.GetSQLResult(s).Replace("\r\n","").Replace("\n","");
			
			s=string.Format(@"select count(*) from adjust_chi where id='{0}' 
				and code in (select code from sh_tld)
				and code in (select code from pop_info where enddate>=date_format(now(),'%Y-%m-%d') and '{1}' like concat('%,',depart,',%') ) ", SqlText(is_billid),SqlText(sdeparts));
			rtndata = zg.GetSQLResult(s);
			// Any non-zero count means the bill holds items with a current special price in one of
			// those departments.
			if(!rtndata.StartsWith("0"))
			{
				if(MessageBox.Show("变价单中存在散货特价,是否终止?", "提示",
							MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) 
					verify = false;
			}
			// Answering Yes stops verification. Answering No continues to the base verification.
			if (!verify) return false;
			
			ib_success = base.ue_verify();
			if (!ib_success) return false;
			return ib_success;
		}

		private static string SqlText(string value)
		{
			if (value == null) return string.Empty;
			// Backslashes and single quotes are doubled so the value can sit inside a quoted SQL
			// literal.
			return value.Replace("\\", "\\\\").Replace("'", "''");
		}
		
		private void dw_2_MouseMove(object sender, MouseEventArgs e)
		{
			int row = 0;
			int tarRow = 0;
			if (e.Button == MouseButtons.Left)
			{
				// Only the first selected row is dragged. Without a selection, the move does
				// nothing.
				row = dw_2.FindRow("isSelected()",1,dw_2.RowCount);	
				if(!(row>0)) return;
				dw_2.Modify("DataWindow.pointer='HyperLink!'");
				IsRowMoving = true;

				ObjectAtPointer opt = new ObjectAtPointer();
				opt = dw_2.ObjectUnderMouse;
				tarRow = opt.RowNumber;
				// Row 0 means the pointer is not over a row. Over the header, the row goes first.
				// Over empty detail space, it goes after the last row.
				if (tarRow == 0)
				{
					if (opt.Band.Type == BandType.Header)
					{
						tarRow = 1;
					}
					else if (opt.Band.Type == BandType.Detail)
					{
						tarRow = dw_2.RowCount + 1;
					}
				}
				
				try
				{
					dw_2.RowsMove(row, row, DataBuffer.Primary, dw_2, tarRow, DataBuffer.Primary);
				}
				catch { }
				
			}
		}

		private void dw_2_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && IsRowMoving == true)
			{
				dw_2.Modify("DataWindow.pointer='Arrow!'");
				IsRowMoving = false;
			
				for(int i = 1 ; i<=dw_2.RowCount;i++)
				{
					// Ticks become 100, 200, 300… in display order, so a row dropped into third
					// place gets 300.
					dw_2.SetItemDouble(i,"tick",i * 100);
				}		

			}
		}
	}
}
