/*
 * Sets up a header-and-detail document that assigns goods to display frames for the current store.
 * Detail lines are filled by typing or picking verified goods-receipt document ids, either in a
 * hidden text box or through a multiple-choice dialog. Both routes end in PanelTxt_KeyDown, which
 * copies the chosen documents' lines together with each item's latest frame at this store. A
 * line's target frame can then be changed by double-clicking it and picking from a tree of frames,
 * and that tree is loaded once and cached in framelist. SqlText escapes the text that is placed
 * into SQL literals, and AddCondition turns query fields into extra WHERE clauses on frame_fath.
 */
namespace Jalmevik.Forest.Tiger
{
	using System;
	using System.ComponentModel;
	using System.Text;
	using System.Linq;
	using System.Collections.Generic;
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;
	using Sybase.DataWindow;
	using Microsoft.Win32;
	
	using g;
	
	internal class w_bill_frame_set : w_basic_bill
	{
		/// <summary>
		/// Frame tree rows for the chooser dialog, loaded on the first double-click and then reused
		/// for the life of the window, so frame changes made elsewhere appear only after the window
		/// is reopened.
		/// </summary>
		private List<xdic> framelist = null;
		
		public w_bill_frame_set()
		{
			dw_2.PrimaryKeyColumn = "nd,kd";
			RemoveMenuItems += ",m_cancel,";
		}
		
		/// <summary>
		/// Doubles backslashes first and then single quotes, so a value such as O'Brien becomes
		/// O''Brien and stays one string literal; null is returned unchanged.
		/// </summary>
		private static string SqlText(string value)
		{
			if(value == null)	return value;
			
			return value.Replace("\\","\\\\").Replace("'","''");
		}
		
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			// The text box for typing receipt ids is created hidden and sits on top of the detail
			// panel; its Enter and Escape keys are handled by PanelTxt_KeyDown.
			Panel dw1 = CreateTextBox("输入验收单号","V",5,0);
			dw1.Location = new Point(5,25);
			dw1.Visible = false;
			splitContainer1.Panel2.Controls.Add(dw1);
			dw1.BringToFront();
			
			dw_4.Parent = splitContainer1.Panel2;
			dw_4.Visible = false;
		}
		
		/// <summary>
		/// 窗口初试化;
		/// </summary>
		public override void ue_initializtion()
		{
			is_bill_code						=	"bill_352";
			is_bill_type						=	"商品陈列位设置";
			
			is_bill_title						=	SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(is_bill_code,"message",""), 2);
			is_verify_proc						=	"up_frame_set_verify";
			
			DSTable								=	"frame_fath";
			FathTable							=	"frame_fath";
			DetailTable							=	"frame_chi";
			
			is_query_window						=	"dw_bill_frame_set_query";
			
			// The bill code, tables and query window are assigned before the base initialisation
			// runs.
			base.ue_initializtion();
			
			dw_1.DataWindowObject				=	"dw_bill_frame_set_fath";
			dw_2.DataWindowObject				=	"dw_bill_frame_set_chi";
			dw_3.DataWindowObject				=	"dw_bill_frame_fath_foot";
			dw_tree.DataWindowObject			=	"dw_bill_frame_fath_tree";
		}
		
		public override bool ue_addtive()
		{
			bool ret							=	false;
			DataWindowChild	dwc					=	null;
			string	ls_filter					=	string.Empty;
			
			// The organ filter below runs whatever the base call returns, and that result is
			// passed back unchanged.
			ret									=	base.ue_addtive();
			
			dwc									=	dw_1.GetChild("organ");
			ls_filter							=	string.Format("branch_id='{0}'",SYS.organ_code);
			dwc.SetFilter(ls_filter);
			dwc.Filter();
			
			// A store is filled in only when the branch has exactly one store; with none or
			// several, the user picks from the filtered list, and the filter stays applied.
			if(dwc.RowCount == 1)
			{
				dw_1.SetItemString(dw_1.il_CurrentRow,"organ",dwc.IsItemNull(1,"code")?string.Empty:dwc.GetItemString(1,"code"));
			}
			
			return ret;
		}
		
		public override void dw_1_ItemFocusChanged(object sender, ItemFocusChangedEventArgs e)
		{
			if(dw_1.il_CurrentRow > 0)
			{
				string	ls_id				=	dw_1.IsItemNull(dw_1.il_CurrentRow,"id")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"id");
				
				// Dropdown filtering happens only on a saved, unverified document, and the base
				// handler is skipped in those cases too.
				if(ls_id == string.Empty)	return;
				if(ib_verify)	return;
				
				DataWindowChild	dwc			=	null;
				string	ls_filter			=	string.Empty;
				
				switch(e.ColumnName)
				{
					case "organ":
						dwc					=	dw_1.GetChild(e.ColumnName);
						ls_filter			=	string.Format("branch_id='{0}'",SYS.organ_code);
						break;
					case "depart":
						dwc					=	dw_1.GetChild(e.ColumnName);
						// Departments are limited to the row's store, or to the login store when
						// the store is still null.
						ls_filter			=	string.Format("organ='{0}'",dw_1.IsItemNull(e.RowNumber,"organ")? SYS.organ_code : dw_1.GetItemString(e.RowNumber,"organ"));
						break;
					default:
						base.dw_1_ItemFocusChanged(sender,e);
						break;
				}
				
				// The default branch leaves ls_filter empty, so only the store and department
				// dropdowns are filtered here.
				if(ls_filter != string.Empty)
				{
					dwc.SetFilter(ls_filter);
					dwc.Filter();
				}
			}
		}
		
		public override void dw_2_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			string	ls_sql					=	string.Empty;
			string	ls_code					=	string.Empty;
			string	ls_frame				=	string.Empty;
			
			switch(e.ColumnName)
			{
				case "code":
					base.dw_2_ItemChanged(sender,e);
					
					// A code the base handler rejected gets no frame lookup.
					if(e.Action == ItemChangedAction.Reject)	return;
					
					ls_code						=	dw_2.IsItemNull(e.RowNumber,"code") ? string.Empty : dw_2.GetItemString(e.RowNumber,"code");
					
					if(ls_code == string.Empty) return;
					
					// Takes the most recently modified frame for this item at the login store; an
					// item with no frame row gets whatever zg.GetString returns for an empty
					// result.
					ls_sql						=	string.Format("select frame from frame_comm where frame_comm.code='{0}' and frame_comm.organ='{1}' order by moditime desc limit 1",SqlText(ls_code),SYS.organ_code);
					ls_frame					=	zg.GetString(ls_sql);
					
					// Source and target start out equal, so a line shows no move until its target
					// frame is changed.
					dw_2.SetItemString(e.RowNumber,"item_source",ls_frame);
					dw_2.SetItemString(e.RowNumber,"item_target",ls_frame);
					break;
				default:
					base.dw_2_ItemChanged(sender,e);
					break;
			}
		}
		
		public override bool VerifyCommodityInfo(xdic rs,xdic cfg = null,string as_change = null)
		{
			bool ret							=	false;
			
			// Callers that pass nothing are limited to these goods natures and to the "YES" change
			// flag; explicit arguments go to the base unchanged.
			if(cfg == null)			cfg				=	new xdic("nature","单品,散货,组装商品,生鲜成品,生鲜原料,散货进货码,服装商品,服装商品明细");
			if(as_change == null)	as_change		=	"YES";
			
			ret									=	base.VerifyCommodityInfo(rs,cfg,as_change);
			
			return ret;
		}
		
		public override bool ue_refresh()
		{
			bool ret							=	false;
			
			ret									=	base.ue_refresh();
			// The base refresh leaves the tree read-only, so it is made editable again after every
			// refresh.
			dw_tree.Modify("DataWindow.ReadOnly='no'");
			
			return ret;
		}
		
		public override string AddCondition(string ls_item, string ls_value)
		{
			string ret							=	string.Empty;
			string ls_table						=	"commodity";
			string ls_sql						=	string.Empty;
			
			// An empty value adds no condition, whatever the field.
			if(ls_value != string.Empty)
			{
				switch(ls_item.ToLower())
				{
					case "organ":
						ret						=	string.Format(" and frame_fath.organ like '{0}%' ",SqlText(ls_value));
						break;
					case "depart":
						// A header whose department is 卖场 matches any department search as long as
						// its store has at least one sys_depart row; other headers must hold a
						// department code of their own store that starts with the value.
						ret						=	string.Format(" and exists(select 1 from sys_depart where sys_depart.organ=frame_fath.organ \r\n" +
													"								and (frame_fath.depart='卖场' or (frame_fath.depart like '{0}%' and sys_depart.code =frame_fath.depart)) ) ",SqlText(ls_value));
						break;
					case "provider":
						// Matches documents that have at least one line whose goods' supplier code
						// starts with the value.
						ret						=	string.Format(" and exists(select 1 from commodity,frame_chi where commodity.provider like '{0}%' and frame_chi.code=commodity.code and frame_chi.id=frame_fath.id) ",SqlText(ls_value),ls_table);
						break;
					case "frame":
						ret						=	string.Format(" and (frame_fath.code like '{0}%' or frame_fath.name like '{0}%') ",SqlText(ls_value));
						break;
					case "recdate1":
						ret						=	string.Format(" and frame_fath.recdate>='{0}' ",SqlText(ls_value));
						break;
					case "recdate2":
						// Adding one day keeps the whole end day: records up to, but not
						// including, midnight after the given date pass.
						ret						=	string.Format(" and frame_fath.recdate<date_add('{0}',interval 1 day) ",SqlText(ls_value));
						break;
					default:
						ret						=	base.AddCondition(ls_item,ls_value);
						break;
				}
			}
			
			return ret;
		}
		
		public override void dw_2_DoubleClick(object sender, EventArgs e)
		{
			System.Runtime.Remoting.ObjectHandle	oh;
			string	ls_ret						=	string.Empty;
			string	ls_sql						=	string.Empty;
			int		v							=	0;
			
			ObjectAtPointer	oap					=	dw_2.ObjectUnderMouse;
			
			// Only clicks on detail rows are handled; header, footer and other bands do nothing.
			if(dw_2.ObjectUnderMouse.Band.Type != BandType.Detail)	return;
			
			switch(oap.Gob.Name)
			{
				case "item_target":
					v						=	oap.RowNumber;
					
					if(v <= 0)		return;
					
					dw_1.OnDoubleClickClipboard				=	false;
					
					// The chooser form is created from its type name, and if that fails the
					// double-click is silently ignored.
					try{oh = Activator.CreateInstance(null,"Jalmevik.Forest.Tiger.w_sort_tree_choose");}catch{return;}
					
					if(framelist == null)
					{
						// The LIKE pattern code plus '_%' needs at least one more character, so
						// with frames 01 and 0102, frame 01 gets grade 否 because it has a child,
						// 0102 gets 是, and 0102's parent is 01, the longest other code that
						// prefixes it.
						ls_sql							=	string.Format("select\r\n" +
																			"				(case when exists(select 1 from sys_frame c1 where c1.corpid=sys_frame.corpid and c1.code like concat(sys_frame.code,'_%'))  then '否' else '是'  end ) as grade,\r\n" +
																			"				ifnull((select c2.code from sys_frame c2 where c2.corpid=sys_frame.corpid and c2.code<>sys_frame.code and sys_frame.code like concat(c2.code,'_%') order by length(c2.code)  desc limit 1),'') as parent,\r\n" +
																			"				sys_frame.code as sort,\r\n" +
																			"				null as kxts,\r\n" +
																			"				sys_frame.*\r\n" +
																			"			from sys_frame\r\n" +
																			"			where state='正常' and sys_frame.corpid='{0}'",SYS.corpid);
						framelist				=	zg.GetSQLJSon(ls_sql) as List<xdic>;
					}
					
					Form f							=	oh.Unwrap() as Form;
					// The chooser receives the frame list in Tag and, on OK, returns the selected
					// row in Tag.
					f.Tag							=	framelist;
					
					DialogResult	dr				=	f.ShowDialog();
					
					if(dr != DialogResult.OK)	break;
					
					object	d						=	f.Tag;
					
					// Only a returned row with a non-empty code changes the target frame; any
					// other result leaves the line unchanged.
					if(d is xdic)
					{
						ls_ret						=	ForestJson.GetItem(d as xdic,"code");
						if(ls_ret != string.Empty)
						{
							dw_2.SetItemString(v,"item_target",ls_ret);
						}
					}
					break;
				default:
					base.dw_2_DoubleClick(sender,e);
					break;
			}
		}
		
		public override void txt_DoubleClick(object sender, EventArgs e)
		{
			string	ls_sql						=	string.Empty;
			string	ls_comp						=	string.Empty;
			string	ls_depart					=	string.Empty;
			string	ls_target					=	string.Empty;
			string	ls_provider					=	string.Empty;
			
			// The chooser opens only for a saved, unverified document that has a header row.
			if(is_billid == string.Empty)	return;
			if(ib_verify)					return;
			if(dw_1.RowCount == 0)			return;
			
			ls_depart							=	dw_1.IsItemNull(dw_1.il_CurrentRow,"depart")?string.Empty:dw_1.GetItemString(dw_1.il_CurrentRow,"depart");
			
			// Lists at most 100 verified receiving, return and gift-receipt documents that no
			// frame-setting document uses as its source yet; the -3000 month bound reaches 250
			// years back, so no real date limit applies.
			ls_sql								=	string.Format("\r\n" +
																  "  SELECT \r\n" +
																  "	0 as ifchoosed,\r\n" +
																  "	billdata_fath.busdate as busdate,   \r\n" +
																  "	billdata_fath.id,   \r\n" +
																  "	billdata_fath.provider,   \r\n" +
																  "	billdata_fath.contractid,    \r\n" +
																  "	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then billdata_fath.import else billdata_fath.export end) as depart ,\r\n" +
																  "	bc.amount as amount,\r\n" +
																  "	bc.sum_cost as sum_cost,\r\n" +
																  "	bc.sum_price as sum_price,\r\n" +
																  "	billdata_fath.operator,     \r\n" +
																  "	billdata_fath.verifier,   \r\n" +
																  "	billdata_fath.treasurer,  \r\n" +
																  "	billdata_fath.recdate,    \r\n" +
																  "	billdata_fath.ver_date,  \r\n" +
																  "	billdata_fath.tre_date,\r\n" +
																  "	billdata_fath.jyfs,  \r\n" +
																  "	billdata_fath.remark,   \r\n" +
																  "	billdata_fath.acctype,   \r\n" +
																  "	billdata_fath.organ_code,   \r\n" +
																  "	billdata_fath.bill_type  ,\r\n" +
																  "	0 as sum_paid,\r\n" +
																  "	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then 1 else -1 end) as state,\r\n" +
																  "	bc.amount as stock_amou,\r\n" +
																  "	bc.sum_cost as stock_cost,\r\n" +
																  "	billdata_fath.targetid\r\n" +
																  "FROM billdata_fath inner join (select corpid,id,sum(amount) as amount,sum(amount*costprice) as sum_cost,sum(amount*price) as sum_price from billdata_chi group by corpid,id) as bc\r\n" +
																  "	on bc.id=billdata_fath.id and bc.corpid=billdata_fath.corpid\r\n" +
																  "where \r\n" +
																  "	billdata_fath.busdate>=date_add(now(),interval -3000 month)\r\n" +
																  "	and billdata_fath.bill_type in ('商品验收单','商品退货单','通讯类验收单','赠品入库单')\r\n" +
																  "	and billdata_fath.verifier is not null\r\n" +
																  "	and billdata_fath.verifier<>''\r\n" +
																  "	and not exists(select 1 from billdata_fath b1 where b1.sourceid=billdata_fath.id and b1.bill_type='商品陈列位设置')\r\n" +
																  "order by\r\n" +
																  "	(case when billdata_fath.targetid='{2}' then 0 else 1 end) asc,billdata_fath.busdate desc\r\n" +
																  "limit 100\r\n",SYS.organ_code,ls_provider,ls_target);
			
			List<xdic> dl						=	zg.GetSQLJSon(ls_sql) as List<xdic>;
			
			w_basic_multiple_choose f			=	new w_basic_multiple_choose();
			f.is_LibraryList					=	is_LibraryList;
			f.dataobject						=	"dw_acceptid_choose";
			f.Tag								=	dl;
			
			DialogResult	dr					=	f.ShowDialog();
			
			if(dr != DialogResult.OK)	return;
			
			object	d							=	f.Tag;
			
			// The dialog may return a ready id string or the full list; from the list only rows
			// ticked with ifchoosed=1 are kept, and their ids are joined with commas.
			if(d is string)
			{
				ls_comp							=	d as string;
			}
			else if(d is List<xdic>)
			{
				List<xdic>	ll					=	d as List<xdic>;
				ls_comp							=	string.Join(",",ll.FindAll(row=>row.GetInt32("ifchoosed")==1).Select(rs=>rs.GetString("id")));
			}
			
			// The ids are passed as the sender with no key arguments, so PanelTxt_KeyDown takes
			// its string branch.
			PanelTxt_KeyDown(ls_comp,null);
		}
		
		public override void PanelTxt_KeyDown(object sender,KeyEventArgs e)
		{
			string	ls_sql						=	string.Empty;
			string	ls_comp						=	string.Empty;
			string	ls_comm						=	string.Empty;
			string	ls_detail					=	string.Empty;
			string	ls_sourceid					=	string.Empty;
			string[] list						=	null;
			int		v							=	0;
			
			// A string sender is a list of ids from txt_DoubleClick; otherwise the sender is the
			// text box and only Enter or Escape are acted on.
			if(sender is string)
			{
				ls_comp							=	sender as string;
			}
			else
			{
				if(e.KeyCode != Keys.Return && e.KeyCode != Keys.Escape)	return;
				
				if(e.KeyCode == Keys.Escape)
				{
					(sender as TextBox).Text					=	string.Empty;
					return;
				}
				
				ls_comp							=	(sender as TextBox).Text;
			}
			
			if(ls_comp == string.Empty)	return;
			if(ib_verify)	return;
			if(is_billid == string.Empty) return;
			
			// Blank rows are removed first, so a document counts as empty even with placeholder
			// rows; only an empty detail list can be loaded.
			dw_2.DeleteEmptyRow("");
			
			if(dw_2.RowCount > 0)
			{
				MsgBox.ShowError("已录入商品");
				return;
			}
			
			// Input of six characters or fewer is ignored and the text box keeps it.
			if(ls_comp.Length > 6)
			{
				// Quotes are removed and semicolons become commas, so A;B and A,B both give two
				// ids, and empty pieces are skipped.
				ls_comm							=	ls_comp.Replace("'","").Replace(";",",");
				list							=	ls_comm.Split(',');
				dw_2.SetRedrawOff();
				
				foreach(string para in list)
				{
					if(para == string.Empty)
					{
						continue;
					}
					
					ls_sourceid					=	para;
					
					// A source id already used by any saved frame document, or by a header loaded
					// in this window, stops the loop; ids imported before it stay in the detail.
					ls_sql						=	string.Format("select 1 from frame_fath where sourceid='{0}'",SqlText(ls_sourceid));
					ls_detail					=	zg.GetString(ls_sql);
					
					if(ls_detail != string.Empty)
					{
						dw_2.SetRedrawOn();
						MsgBox.ShowError("该单据号已录入过!");
						return;
					}
					
					v							=	dw_1.FindRow("sourceid='" + ls_sourceid + "'",1,dw_1.RowCount);
					
					if(v > 0)
					{
						dw_2.SetRedrawOn();
						MsgBox.ShowError("该单据号已录入过!");
						return;
					}
					
					// Lines are taken only from documents whose id contains YS, carry the current
					// bill id, get the same latest frame as both source and target, and use the
					// receipt's receiving department.
					ls_sql						=	string.Format("select \r\n" +
																	  "						billdata_chi.*,\r\n" +
																	  "						commodity.name,\r\n" +
																	  "						commodity.sort,\r\n" +
																	  "						commodity.spec,\r\n" +
																	  "						commodity.unit,\r\n" +
																	  "						commodity.conversion,\r\n" +
																	  "						'{1}' as id,\r\n" +
																	  "						(select frame from frame_comm where frame_comm.code=billdata_chi.code and frame_comm.organ='{2}' order by moditime desc limit 1) as item_source,\r\n" +
																	  "						(select frame from frame_comm where frame_comm.code=billdata_chi.code and frame_comm.organ='{2}' order by moditime desc limit 1) as item_target,\r\n" +
																	  "						billdata_fath.import as depart\r\n" +
																	  "					from billdata_chi,commodity,billdata_fath\r\n" +
																	  "					where billdata_chi.id='{0}' and billdata_chi.id like '%YS%' \r\n" +
																	  "						and commodity.code=billdata_chi.code\r\n" +
																	  "						and billdata_fath.id=billdata_chi.id\r\n" +
																	  "						-- and billdata_fath.import in (select code from sys_depart where sys_depart.organ='{3}' or sys_depart.branch_id='{3}')\r\n" +
																	  "					order by\r\n" +
																	  "						billdata_chi.tick,\r\n" +
																	  "						billdata_chi.nd;",SqlText(ls_sourceid),is_billid,SYS.organ_code,SYS.organ_code);
					
					List<xdic> detaillist		=	zg.GetSQLJSon(ls_sql) as List<xdic>;
					
					// An id with no matching lines is passed over quietly; each id that imports
					// rows overwrites the header's sourceid, so the last imported id is kept.
					if(detaillist != null && detaillist.Count > 0)
					{
						dw_2.DeleteEmptyRow("");
						
						dw_2.ImportJson(detaillist);
						
						dw_1.SetItemString(dw_1.il_CurrentRow,"sourceid",ls_sourceid);
						
						ue_setMenu("m_save","enabled","true");
					}
				}
				
				// Redraw is turned back on and the text box is cleared only after the whole list
				// has been processed.
				dw_2.SetRedrawOn();
				
				if(sender is TextBox)		(sender as TextBox).Text		=	string.Empty;
			}
		}
	}
}
