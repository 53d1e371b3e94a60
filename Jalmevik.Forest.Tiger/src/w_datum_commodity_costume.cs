/*
 * Edits a clothing master commodity (nature '服装主码') together with its barcodes in dw_2, its sizes
 * in dw_3 and colours in dw_4 (both kept in the commodity_size table), and one child item per size
 * and colour in dw_5. Double-clicking the size or colour grid lists the active code_list entries,
 * stores the chosen ones as '正常', and adds a dw_5 row for each enabled size and colour pair not
 * already there. On save, GenerateCommitSQL turns new dw_5 rows into commodity_chi and
 * comm_barcode inserts, and ue_save then calls a stored procedure. State edits in the size and
 * colour grids are written to the database at once.
 */
using System.Collections.Generic;
using g;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

namespace Jalmevik.Forest.Tiger
{
	internal class w_datum_commodity_costume : w_datum_commodity_single
	{
		//主码表；尺码实码表；颜色实码表；条码实码表
		
		//====================================================================
		//--- 方法列表:
		//	1.0		public ue_initializtion ()
		//	2.0		public SetFormLayout ()
		//	3.0		public CreateMenuList (String as_menu)
		//	4.0		public ue_addtive ()
		//	5.0		public dw_1ItemChanged ( object sender,  ItemChangedEventArgs  e)
		//	6.0		public dw_3ItemChanged ( object sender,  ItemChangedEventArgs  e)
		//	7.0		public GenerateOperatorLogSQL ( StringBuilder sb)
		//	8.0		public SetDetailDataWindow ()
		//	9.0		public GetDataSourceTable (String dwname)
		//	10.0		public GetDwdetailUnionColname (String dwname)
		//	11.0		public GetDetailDataWindowFilter ( n_dwobject dwDetail,  Object obj)
		//	12.0		public GetCommodityQueryString (IForestConnection zg1, String as_info, ref String as_barcode, ref Boolean ab_choose, ref String as_errmsg)
		//	13.0		public GetDetailRetrieveCondition ( n_dwobject dwDetail,  Object obj)
		//	14.0		private dw_3_DoubleClick ( Object sender,  EventArgs e)
		//	15.0		public GenerateCommitSQL (String dwname)
		//	16.0		public override void RightMenuClicked(object sender,  EventArgs  e)
		//	17.0		public override bool ue_save(ref IForestConnection zg1,bool ab_refresh)
		//====================================================================
		private List<xdic> LastColors = null;
		//> 744374026:w_datum_commodity_costume (w_datum_commodity_single)
		//> w_datum_commodity_costume::构造函数
		public w_datum_commodity_costume ()
		{
		  this.is_bill_code = "08";
		  // The leading ' and ' lets this be appended to an existing WHERE clause, so lists only
		  // show commodities whose nature is the clothing master value.
		  this.ItemFilter = " and commodity.nature in ('服装主码') ";
		  this.dw_2.is_Primary = "barcode";
		}
		
		//> 101335978:ue_initializtion ()
		//> w_datum_commodity_costume::ue_initializtion
		public override void ue_initializtion()
		{
			// Base runs first so every assignment below overrides what the base initialisation
			// set.
			base.ue_initializtion();
			this.is_bill_code = "08";
		    this.DSTable  = "commodity";
		    this.FathTable  = "commodity";
		    this.DetailTable  = "comm_barcode";
		    // Only one corpid gets the clothing-specific query window; every other corpid uses the
		    // generic commodity query.
		    this.is_query_window  = ((SYS.corpid=="502179")?"dw_datum_commodity_costume_query":"dw_datum_commodity_query");
		    this.dw_1.DataWindowObject  = "dw_datum_commodity_costume";
		    this.dw_2.DataWindowObject  = "dw_datum_comm_barcode";
		    this.dw_tree.DataWindowObject  = "dw_datum_commodity_costume_list";
		    this.dw_2.is_LastColumn  = "remark";
		    this.dw_2.is_FirstColumn  = "barcode";
		    this.dw_2.is_Primary  = "barcode";
		    // Expression that matches a barcode row whose barcode is null or blank.
		    this.dw_2.is_FindStr  = "(isnull(barcode) or barcode='')";
		    //扩展
		    this.dw_3.is_FathColumns  = "id";
		    this.dw_3.DataWindowObject  = "dw_datum_commodity_size";
		    this.dw_3.is_Primary  = "id";
		    this.dw_3.is_LastColumn  = "state";
		    this.dw_3.is_UpdateStatus  = "yes";
		    this.dw_3.ReadOnly  = "no";
		    // Moves the size grid 90 units below wherever the base layout placed it.
		    this.dw_3.Top  = this.dw_3.Top + 90;
		    this.dw_3.Width  = 280;
		    this.dw_3.Dock  = DockStyle.Left; // the sizes beside the barcodes, the colours fill beside them, the goods of each size and colour across the bottom
		    this.dw_3.Height  = 200;
		    this.dw_3.is_FindStr  = "(isnull(size) or size='')";
		    // The size and colour grids share one double-click handler, which branches on the
		    // DataWindowObject of the sender.
		    this.dw_3.DoubleClick  += new EventHandler(this.dw_3_DoubleClick);
		    // Turned off so a double-click opens the chooser rather than copying the cell.
		    this.dw_3.OnDoubleClickClipboard  = false;
		    this.dw_4.DataWindowObject  = "dw_datum_commodity_color";
		    // Half of the master width less 30, e.g. a master width of 830 gives (830-30)/2 = 400.
		    this.dw_4.Width  = (this.dw_1.Width-30)/2;
		    this.dw_4.Height  = 160;
		    this.dw_4.Top  = this.dw_3.Top;
		    this.dw_4.Left  = this.dw_3.Right+5;
		    this.dw_4.Height  = 200;
		    this.dw_4.is_FindStr  = "(isnull(color) or color='')";
		    this.dw_4.DoubleClick  += new EventHandler(this.dw_3_DoubleClick);
		    this.dw_4.OnDoubleClickClipboard  = false;
		    //子码商品明细
		    this.dw_5.Parent = dw_1.Parent;
		    this.dw_5.DataWindowObject  = "dw_datum_commodity_costume_chi";
		    this.dw_5.Width = dw_1.Width;
		    this.dw_5.Height = 120;
		    this.dw_5.Top = this.dw_3.Bottom + 5;
		    this.dw_5.Left = dw_1.Left;
		    this.dw_5.is_FindStr  = "(isnull(code) or code='')";
		    this.dw_5.OnDoubleClickClipboard  = false;
		    this.dw_5.Dock = DockStyle.Bottom;
		    this.dw_4.BringToFront(); // docked last, after the bottom, the barcodes and the sizes
		    this.dw_5.Visible  = true;
		    // Registers dw_5 with the child data windows so it takes part in the base handling of
		    // detail windows.
		    this.dw_chi.Add(this.dw_5);
		}

		//> 3580857142:SetFormLayout ()
		//> w_datum_commodity_costume::SetFormLayout
		public override void SetFormLayout()
		{
			// Runs after the base layout so the sizes and positions below win.
			base.SetFormLayout();
            this.dw_2.ScrollBars  = DataWindowScrollBars.Both;
            this.dw_2.Visible  = true;
            this.dw_2.BringToFront();
            this.dw_2.Width = 240;
            this.dw_2.Height = 100;
            // dw_2 sits at x=425 with width 240, so its right edge is at 665.
            this.dw_2.Location = new Point(425, 124);
            //扩展
            this.dw_3.Visible  = true;
            this.dw_3.ScrollBars  = DataWindowScrollBars.None;
            this.dw_3.BorderStyle  = DataWindowBorderStyle.FixedSingle;
            this.dw_3.BringToFront();
            // 425 + 240 - 17 = 648, so with x=20 the size grid ends at 668, roughly level with the
            // right edge of dw_2.
            this.dw_3.Width = dw_2.Location.X + dw_2.Width - 17;
            this.dw_3.Height = 168;
            this.dw_3.Location = new Point(20, 240);
		    
		}

		//> 2781595011:CreateMenuList (String as_menu)
		//> w_datum_commodity_costume::CreateMenuList
		public override List<xdic> CreateMenuList(String as_menu)
		{
		   List<xdic> LastMenus = null;
		   LastMenus = base.CreateMenuList(as_menu);
		   //自定义菜单项
		   xdic addmenu = new xdic(){{"name","m_movetoacc"},{"title","尺码颜色设置"}};
		   LastMenus.Add(addmenu);
		   return LastMenus;
  		}
		//> 3330804561:ue_addtive ()
		//> w_datum_commodity_costume::ue_addtive
		public override bool ue_addtive()
		{
			Boolean lb_return = false;
		    // Taken before base.ue_addtive runs, so the snapshot holds the colour rows as they
		    // stood before the new record was started.
		    LastColors = this.dw_4.ExportJson(1, this.dw_4.RowCount, "", "");
		    lb_return = base.ue_addtive();
		    return lb_return;
		}

		//> 1908135436:dw_1ItemChanged ( object sender,  ItemChangedEventArgs  e)
		//> w_datum_commodity_costume::dw_1ItemChanged
		public override void dw_1_ItemChanged(object sender, ItemChangedEventArgs e)
		{
		  String ls_code;
          String ls_sort;
          double ldec_price;
		  switch (e.ColumnName)
		  {
		    case "price":
				    // The pending edit must be accepted first; if that fails the handler quits
				    // without rejecting.
				    if(!this.dw_1.AcceptText()) return;
		            // Non-numeric text such as '12a' is rejected, so memprice is never set from an
		            // invalid price.
		            if(!Double.TryParse(e.Data, out ldec_price))
		            {
		                e.Action = ItemChangedAction.Reject;
		                return;
		            }
		            // The member price follows the entered price, e.g. entering 59.9 sets memprice
		            // to 59.9.
		            this.dw_1.SetItemDouble(e.RowNumber,"memprice",ldec_price);
		            return;
		    case "code":
		          // The base handler validates the code first; a rejection there stops the extra
		          // steps below.
		          base.dw_1_ItemChanged(sender,e);
		          if(e.Action == ItemChangedAction.Reject)  return;
		          ls_code = this.dw_1.IsItemNull(e.RowNumber,"code")?string.Empty:this.dw_1.GetItemString(e.RowNumber,"code");
		          ls_sort = this.dw_1.IsItemNull(e.RowNumber,"sort")?string.Empty:this.dw_1.GetItemString(e.RowNumber,"sort");
                // A blank code leaves sort untouched and the colour snapshot unchanged.
                if(ls_code==string.Empty)  return;
                // Row 1 has no row above it, so an empty sort on row 1 stays empty; on later rows
                // it is copied from the previous row.
                if(ls_sort==string.Empty && e.RowNumber > 1)
                {
                  ls_sort = this.dw_1.IsItemNull(e.RowNumber - 1,"sort")?string.Empty:this.dw_1.GetItemString(e.RowNumber - 1,"sort");
                  this.dw_1.SetItemString(e.RowNumber,"sort",ls_sort);
                }
                //code一样的所有行
                foreach (xdic row in LastColors ?? new List<xdic>())
                {
                  row["code"] = ls_code;
                }
                return;
              default: break;
		  }
          // Reached only by columns other than price and code, since both of those cases return.
          base.dw_1_ItemChanged(sender,e);
		}

		//> 3900027775:dw_3ItemChanged ( object sender,  ItemChangedEventArgs  e)
		//> w_datum_commodity_costume::dw_3ItemChanged
		public override void dw_3_ItemChanged(object sender, ItemChangedEventArgs e)
		{
		  String ls_temp = string.Empty;
		  String ls_id = string.Empty;
		  String ls_barcode = string.Empty;
		  String ls_commodity = string.Empty;
		  String ls_nature = string.Empty;
		  bool lb_givevalue = false;
		  String ls_color = string.Empty;
		  String ls_size = string.Empty;
		  String ls_column = string.Empty;
		  switch (e.ColumnName)
		  {
		      case "state":
		          // Uses the current rows of dw_1 and dw_3 rather than e.RowNumber, so the row
		          // being edited must be the current one.
		          ls_barcode = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"code")?string.Empty:this.dw_1.GetItemString(dw_1.il_CurrentRow,"code");
		          ls_commodity = ls_barcode;
		          ls_color = this.dw_4.IsItemNull(dw_4.il_CurrentRow,"color")?string.Empty:this.dw_4.GetItemString(dw_4.il_CurrentRow,"color");
		          ls_size = this.dw_3.IsItemNull(dw_3.il_CurrentRow,"size")?string.Empty:this.dw_3.GetItemString(dw_3.il_CurrentRow,"size");
                  ls_column = e.Data;
		          // Values go through SqlText so quotes and backslashes in codes cannot break the
		          // literal; e.g. state '正常' for code A100 and size 02 updates only that pair.
		          ls_temp = string.Format("update commodity_size set state='{2}' where code='{0}' and size='{1}'",SqlText(ls_commodity),SqlText(ls_size),SqlText(ls_column));
		          // Executed immediately on the shared connection, outside the save transaction,
		          // so the change persists even if the form is later left unsaved.
		          zg.ExecuteSQL(ls_temp);
		      break;
		      case "code":
		          ls_id = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"code")?string.Empty:this.dw_1.GetItemString(dw_1.il_CurrentRow,"code");
		          // A code on the master row is needed first because it becomes the id of the new
		          // detail row.
		          if(ls_id==string.Empty)
		          {
		              MessageBox.Show("请先设置整件信息");
		              e.Action = ItemChangedAction.Reject;
		              return;
		          }
		          if(e.Data.Trim()==string.Empty)
		          {
		              e.Action = ItemChangedAction.Reject;
		              return;
		          }
		          // GetCommodityCode returns an empty string for no match and 'cancel' when the
		          // lookup was abandoned; both are rejected below.
		          ls_barcode = GetCommodityCode(e.Data,ref ls_commodity);
		          if(ls_barcode==string.Empty)
		          {
		              e.Action = ItemChangedAction.Reject;
		              System.MsgBox.ShowError("无效的商品资料!");
		              return;
		          }
		          if(ls_barcode=="cancel")
		          {
		              e.Action = ItemChangedAction.Reject;
		              return;
		          }
		          // Reads the nature from row 1 of dw_commodity_list; only '单品' and '散货' items may
		          // be attached.
		          ls_nature = this.dw_commodity_list.IsItemNull(1,"nature")?string.Empty:this.dw_commodity_list.GetItemString(1,"nature");
		          if(ls_nature!="单品" && ls_nature!="散货")
		          {
		              e.Action = ItemChangedAction.Reject;
		              System.MsgBox.ShowError("该商品性质为"+ls_nature+",不允许为组装商品子码!");
		              return;
		          }
		          lb_givevalue = SetDataWindowCommodityInfo(dw_3, e.RowNumber, dw_commodity_list,1,true,"");
		          if(lb_givevalue == false)
		          {
		              e.Action = ItemChangedAction.Reject;
		              return;
		          }
		          this.dw_3.SetItemString(e.RowNumber,"code",ls_barcode);
		          // RejectAndAllowFocusChange discards the typed text while letting focus move, so
		          // the resolved barcode set just above stays in the cell.
		          e.Action = ItemChangedAction.RejectAndAllowFocusChange;
		          this.dw_3.AcceptText();
		          // corpid and id are set after AcceptText so the row belongs to this company and
		          // to the master code.
		          this.dw_3.SetItemString(e.RowNumber,"corpid",SYS.corpid);
		          this.dw_3.SetItemString(e.RowNumber,"id",ls_id);
		          break;
		      default: break;
		  }
		  // Runs after every path that reaches the end of the switch, but not after the early
		  // returns on rejection.
		  ue_refresh();
		}
		//颜色
		public override void dw_4_ItemChanged(object sender, ItemChangedEventArgs e)
		{
		  String ls_temp = string.Empty;
		  String ls_id = string.Empty;
		  String ls_barcode = string.Empty;
		  String ls_commodity = string.Empty;
		  String ls_nature = string.Empty;
		  bool lb_givevalue = false;
		  String ls_color = string.Empty;
		  String ls_state = string.Empty;
		  switch (e.ColumnName)
		  {
		      case "state":
		          ls_barcode = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"code")?string.Empty:this.dw_1.GetItemString(dw_1.il_CurrentRow,"code");
		          ls_commodity = ls_barcode;
		          ls_color = this.dw_4.IsItemNull(dw_4.il_CurrentRow,"color")?string.Empty:this.dw_4.GetItemString(dw_4.il_CurrentRow,"color");
		          ls_state = e.Data;
		          // Same as the size state update, but keyed on colour: every commodity_size row
		          // of this code with that colour gets the new state.
		          ls_temp = string.Format("update commodity_size set state='{2}' where code='{0}' and color='{1}' ",SqlText(ls_commodity),SqlText(ls_color),SqlText(ls_state));
		          // Also executed immediately, outside the save transaction.
		          zg.ExecuteSQL(ls_temp);
		      break;
		      case "code":
		          ls_id = this.dw_1.IsItemNull(dw_1.il_CurrentRow,"code")?string.Empty:this.dw_1.GetItemString(dw_1.il_CurrentRow,"code");
		          if(ls_id==string.Empty)
		          {
		              MessageBox.Show("请先设置整件信息");
		              e.Action = ItemChangedAction.Reject;
		              return;
		          }
		          if(e.Data.Trim()==string.Empty)
		          {
		              e.Action = ItemChangedAction.Reject;
		              return;
		          }
		          // Same resolution and rejection rules as the size grid's code column.
		          ls_barcode = GetCommodityCode(e.Data,ref ls_commodity);
		          if(ls_barcode==string.Empty)
		          {
		              e.Action = ItemChangedAction.Reject;
		              System.MsgBox.ShowError("无效的商品资料!");
		              return;
		          }
		          if(ls_barcode=="cancel")
		          {
		              e.Action = ItemChangedAction.Reject;
		              return;
		          }
		          ls_nature = this.dw_commodity_list.IsItemNull(1,"nature")?string.Empty:this.dw_commodity_list.GetItemString(1,"nature");
		          if(ls_nature!="单品" && ls_nature!="散货")
		          {
		              e.Action = ItemChangedAction.Reject;
		              System.MsgBox.ShowError("该商品性质为"+ls_nature+",不允许为组装商品子码!");
		              return;
		          }
		          lb_givevalue = SetDataWindowCommodityInfo(dw_4, e.RowNumber, dw_commodity_list,1,true,"");
		          if(lb_givevalue == false)
		          {
		              e.Action = ItemChangedAction.Reject;
		              return;
		          }
		          this.dw_4.SetItemString(e.RowNumber,"code",ls_barcode);
		          // Keeps the resolved barcode rather than the typed text, as in the size grid.
		          e.Action = ItemChangedAction.RejectAndAllowFocusChange;
		          this.dw_4.AcceptText();
		          this.dw_4.SetItemString(e.RowNumber,"corpid",SYS.corpid);
		          this.dw_4.SetItemString(e.RowNumber,"id",ls_id);
		          break;
		      default: break;
		  }
		  ue_refresh();
		}
		//> 2836832165:GenerateOperatorLogSQL ( StringBuilder sb)
		//> w_datum_commodity_costume::GenerateOperatorLogSQL
		public override String GenerateOperatorLogSQL( StringBuilder sb)
		{
			String ls_sql = string.Empty;
		   //该窗口为主从窗口，因此要重载 GenerateOperatorLogSQL() 函数
		   //将每个dw中被改动（不是被操作，而是被改动）的记录生成 insert语句，
		   //保存到sb变量中，返回该sb变量的值即可
			List<String> ls_operlog = null;
		   //从主表中选择没做rowala保存或修改过的记录行
		   ls_operlog = this.dw_1.DataWindowOperationLog(0,0,this.dw_1.is_Primary,this.dw_1.is_Primary,this.Text);
		   // The overload converts the returned log lines into SQL and appends them to sb; the
		   // returned strings are joined as well.
		   ls_sql += this.GenerateOperatorLogSQL(sb,ls_operlog);
		   //从其他从dw_barcode表中选择没做rowala保存或修改过的记录行
		   ls_operlog = this.dw_2.DataWindowOperationLog(0,0,this.dw_1.is_Primary,this.dw_2.is_Primary, this.Text);
		   ls_sql += this.GenerateOperatorLogSQL(sb,ls_operlog);
		   // Log entries are built for dw_1, dw_2 and dw_3.
		   ls_operlog = this.dw_3.DataWindowOperationLog(0,0,this.dw_1.is_Primary,this.dw_3.is_Primary, this.Text);
		   ls_sql += this.GenerateOperatorLogSQL(sb,ls_operlog);
		   return ls_sql;
		}

		//> 1127928586:SetDetailDataWindow ()
		//> w_datum_commodity_costume::SetDetailDataWindow
		public override void SetDetailDataWindow()
		{
			base.SetDetailDataWindow();
		}

		//> 113212391:GetDataSourceTable (String dwname)
		//> w_datum_commodity_costume::GetDataSourceTable
		public override String GetDataSourceTable(String dwname)
		{
			switch (dwname) {
			    // Sizes and colours are both rows of commodity_size, linked through its code
			    // column.
			    case "dw_3":
			    case "dw_4":
			         return "commodity_size.code";
			    default: return base.GetDataSourceTable(dwname);
			}
		}

		//> 3402553170:GetDwdetailUnionColname (String dwname)
		//> w_datum_commodity_costume::GetDwdetailUnionColname
		public override String GetDwdetailUnionColname(String dwname)
		{
			switch (dwname)
			{
			  	// Sizes and colours link to the master through code, while child items in dw_5
			  	// link through id, which holds the master code.
			  	case "dw_3":
			  	case "dw_4":
			  	    return  "code";
			  	case "dw_5"://子码
			  	    return  "id";
			  	default: return base.GetDwdetailUnionColname(dwname);
			}
		}

		//> 233836086:GetDetailDataWindowFilter ( n_dwobject dwDetail,  Object obj)
		//> w_datum_commodity_costume::GetDetailDataWindowFilter
		public override String GetDetailDataWindowFilter( n_dwobject dwDetail,  Object obj)
		{
			String ls_filter = string.Empty;
		    switch (dwDetail.Name)
		    {
		    	case "dw_5":
		             // e.g. master code A100 gives the filter id='A100', showing only the child
		             // items of that master.
		             ls_filter = "id='"  + (obj as String)  + "'";
		             break;
		        default:
		            ls_filter = base.GetDetailDataWindowFilter(dwDetail,obj);
		            break;
		    }
			return ls_filter;
		}

		//> 3388316453:GetCommodityQueryString ( zg1, String as_info,  ref String as_barcode,  ref Boolean ab_choose,  ref String as_errmsg)
		//> w_datum_commodity_costume::GetCommodityQueryString
		public override String GetCommodityQueryString(IForestConnection zg1, String as_info,  ref String as_barcode,  ref Boolean ab_choose,  ref String as_errmsg)
		{
		    String ls_commodity = string.Empty;
		    String ls_sql  = string.Empty;
		    String ls_temp  = string.Empty;
		    ab_choose  = false;
		    int ll_count = 0;
			// Trimmed before the checks, so '  ' counts as empty and returns ' and 1=1 ', which
			// matches every commodity with ab_choose false.
			as_info = as_info.Trim();
		    // Escaped once here; every later SQL string uses this escaped copy.
		    String ls_info = SqlText(as_info);
		    if(as_info == string.Empty)
		    { //查询全部商品
		    	ls_commodity = " and 1=1 ";
		    }
		    else
		    {
		      // Short numeric input is tried as a PLU first; the value is numeric so it is used
		      // unquoted.
		      if ((as_info.Length < 5 && base_function.IsNumber(as_info)))
		       {//按PLU查询
		             ls_sql = string.Format("select count(*) from sh_tld where plu={0}", ls_info);
		             ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		             // StartsWith("1\t") holds only when the first field of the result is exactly
		             // 1, e.g. '1\t...' matches but '12\t...' does not, so each lookup accepts a
		             // unique hit only.
		             if (ls_temp.StartsWith("1\t"))
		                {
		                     ls_commodity = string.Format(" and exists(select 1 from sh_tld where sh_tld.plu={0} and sh_tld.code=commodity.code)  ",ls_info);
		                     return ls_commodity;
		                }
		        }
		     
		       // An 8-character input that matches exactly one commodity code also finds the
		       // master whose child item has that code.
		       if (as_info.Length==8)
		       {//按唯一的八位商品编码查询
		           ls_sql = string.Format("select count(*),max(code) from commodity where code='{0}' ",ls_info);
		           ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		           if (ls_temp.StartsWith("1\t"))
		           {
		               ls_commodity = string.Format(" and (commodity.code='{0}' or exists(select 1 from commodity_chi where commodity_chi.code='{0}' and commodity_chi.id=commodity.code)) ",ls_info);
		               return ls_commodity;
		           }
		       }
		       // Numeric 8-digit or 12-plus-digit input is tried as a full barcode; a unique hit
		       // also reports the barcode back through as_barcode.
		       if ((as_info.Length==8 || as_info.Length >= 12) && base_function.IsNumber(as_info))
		       {
		             ls_sql = string.Format("select count(*),max(code) from comm_barcode where barcode='{0}'",ls_info);
		             ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		             if (ls_temp.StartsWith("1\t"))
		                {//本商品或本商品的子码采用全量条码
		                     ls_commodity = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode='{0}' and comm_barcode.code=commodity.code)\r\n\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode='{0}' and commodity_chi.code=comm_barcode.code and commodity_chi.id=commodity.code)) ",ls_info);
		                     as_barcode = as_info;
		                     return ls_commodity;
		                }
		       }
		       //配送服装服务器查询
		       if ((as_info.Length >= 8 || as_info.Length >= 12) && (SYS.corpid == "502179" || SYS.corpid == "500935" || SYS.corpid == "502173"))
		       {
		       		if(as_info.Length >= 12)
		       		{
			             ls_sql = string.Format("select count(*),max(code) from commodity where code='{0}' or code in (select code from comm_barcode where barcode like '{0}%')",ls_info);
			             ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
			             if (ls_temp.StartsWith("1\t"))
			               {  //本商品或本商品的子码采用全量条码
			                  ls_commodity = string.Format(" and (commodity.code in (select id from commodity_chi where code like '{0}%') or commodity.code in (select code from comm_barcode where barcode like '{0}%')) ",ls_info);
			                  as_barcode = as_info;
			                  return ls_commodity;
			               }
		       		}
		       		else
		       		{
			             ls_sql = string.Format("select count(*),max(code) from comm_barcode where barcode='{0}'",ls_info);
			             ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
			             if (ls_temp.StartsWith("1\t"))
			               {  //本商品或本商品的子码采用全量条码
			                  ls_commodity = string.Format(" and (exists(select 1 from comm_barcode where comm_barcode.barcode='{0}' and comm_barcode.code=commodity.code)\r\n\t\t\t\t\t\tor exists(select 1 from comm_barcode,commodity_chi where comm_barcode.barcode='{0}' and commodity_chi.code=comm_barcode.code and commodity_chi.id=commodity.code)) ",ls_info);
			                  as_barcode = as_info;
			                  return ls_commodity;
			               }
		       		}
		       }
		       // Seven characters are matched against codes one character longer, e.g. 'A10002'
		       // with one more character of any kind.
		       if (as_info.Length == 7)
		        {
		             ls_sql = string.Format("select count(*) from commodity where code like '{0}_'",ls_info);
		             ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		             if (ls_temp.StartsWith("1\t"))
		                {
		                     ls_commodity = string.Format(" and (commodity.code like '{0}_' or exists(select 1 from commodity_chi where commodity_chi.code like '{0}_' and commodity_chi.id=commodity.code)) ",ls_info);
		                     return ls_commodity;
		                }
		        }
		       // Numeric input of 5 or more digits is tried as the tail of one barcode; the second
		       // result field, min(barcode), is returned as as_barcode, e.g. input 12345 with the
		       // single barcode 6901234512345 gives that barcode.
		       if (as_info.Length >=5 && base_function.IsNumber(as_info))
		       {//按后五位
		           ls_sql = string.Format("select count(*),min(barcode) from comm_barcode where barcode like '%{0}' ",ls_info);
		           ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		           if (ls_temp.StartsWith("1\t"))
		           {
		               ls_commodity = string.Format(" and exists(select 1 from comm_barcode \r\n\t\t\t\t\t\twhere comm_barcode.barcode like '%{0}' and comm_barcode.code=commodity.code) ",ls_info);
		               as_barcode = ls_temp.Split('\t')[1];
		               return ls_commodity;
		           }
		       }
		       //进入选择模式
		       ab_choose = true;
		       if (base_function.IsNumber(as_info)  && as_info.Length >= 6)
		        { //商品型号-->供应商商品编码
		             // Numeric input of 6 or more digits matching exactly one provider code
		             // returns that provider's commodities, either direct or through
		             // provider_price.
		             ls_sql = string.Format("select count(*),min(code) from provider where code='{0}'",ls_info);
		             ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		             if (ls_temp.StartsWith("1\t"))
		                {
		                     ls_commodity = string.Format(" and (commodity.provider='{0}' \r\n\t\t\t\t\t\t\t\t\t\t\t\t\tor exists(select 1 from provider_price \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\twhere provider_price.provider='{0}' and provider_price.code=commodity.code))",ls_info);
		                     return ls_commodity;
		                }
		        }
		       if (base_function.IsNumber(as_info)  && as_info.Length >= 6)
		        {//输入6位，不回车直接匹配条码
		             // Unlike the earlier checks, these fallbacks accept any positive count rather
		             // than a single match.
		             ls_sql = string.Format("select count(*) from comm_barcode where barcode like '{0}%'",ls_info);
		             ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		             ll_count = int.Parse(ls_temp);
		             if (ll_count>0)
		               {
		                    ls_commodity = string.Format(" and exists(select 1 from comm_barcode where barcode like '{0}%' and comm_barcode.code=commodity.code) ",ls_info);
		                    return ls_commodity;
		               }
		         }
		       if (base_function.IsNumber(as_info) && as_info.Length >= 5)
		       { //查询尾数
		         ls_sql = string.Format("select count(*) from comm_barcode where barcode like '%{0}'",ls_info);
		         ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		         ll_count = int.Parse(ls_temp);
		         if (ll_count>0)
		           { //本商品采用或本商品的子码
		             ls_commodity = string.Format(" and exists(select 1 from comm_barcode where barcode like '%{0}' and comm_barcode.code=commodity.code) ",ls_info);
		             return ls_commodity;
		           }
		       }
		       // The count check before the filter keeps a short prefix with no matches from
		       // producing a slow, empty search.
		       if (base_function.IsNumber(as_info) && as_info.Length > 4)
		        { //按商品编码查询,查询字段过短，找出数据库中不存在的商品，会非常慢
		             ls_sql = string.Format("select count(*) from commodity where code like '{0}%'",ls_info);
		             ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		             ll_count = int.Parse(ls_temp);
		             if (ll_count>0)
		               {
		                    ls_commodity = string.Format(" and commodity.code like '{0}%'",ls_info);
		                    return ls_commodity;
		               }
		        }
		        //按名称，编码，助记码查询
		       ls_commodity = string.Format(" (commodity.name like '%{0}%' or commodity.code like '%{0}%' or commodity.spell like '%{0}%' or commodity.spec like '%{0}%')", ls_info);
		       ls_sql = "select count(*) from commodity where " + ls_commodity;
		       ls_temp = zg1.GetSQLResult(ls_sql).Replace("\r\n","").Replace("\n","");
		       ll_count = int.Parse(ls_temp);
		       // Only 1 to 499 matches produce a filter; zero or 500 and more return an empty
		       // string instead.
		       if (ll_count > 0 && ll_count < 500)
		       {
		           ls_commodity = " and " + ls_commodity;
		       }
		       else return string.Empty;
		    }
		    return ls_commodity;
		}

		//> 1814806681:GetDetailRetrieveCondition ( n_dwobject dwDetail,  Object obj)
		//> w_datum_commodity_costume::GetDetailRetrieveCondition
		public override String GetDetailRetrieveCondition( n_dwobject dwDetail,  Object obj)
		{
			String ls_sql = string.Empty;
		  switch (dwDetail.DataWindowObject)
		  {
		      case "dw_datum_commodity_size":
		      case "dw_datum_commodity_color":
                    // The size and colour windows keep their own SQL with an :as_code placeholder,
                    // replaced here by the escaped master code.
                    ls_sql = dwDetail.is_sql.Replace(":as_code",SqlText(obj as String));
                 break;
          case "dw_datum_commodity_costume_chi":
                    // Child items are retrieved by their id, which holds the master code.
                    ls_sql = string.Format(" and commodity_chi.id='{0}'",SqlText(obj as String));
                 break;
		      default: ls_sql = base.GetDetailRetrieveCondition(dwDetail,obj);
		               break;
		  }
		  return ls_sql;
		}

		//> 3963644473:dw_3_DoubleClick ( Object sender,  EventArgs e)
		//> w_datum_commodity_costume::dw_3_DoubleClick
		private void dw_3_DoubleClick( Object sender,  EventArgs e)
		{
		  String ls_sql = string.Empty;
		  n_dwobject ldw = null;
		  String ls_newcode = string.Empty;
		  String ls_fltstr = string.Empty;
		  int ll_Row = 0;
		  ldw = sender as n_dwobject;
		  if(ldw == null) return;
		  // is_billid holds the code of the current master record; without one there is nothing to
		  // attach sizes or colours to.
		  ls_newcode = this.is_billid;
		  if(ls_newcode == string.Empty)  return;
		  switch (ldw.DataWindowObject)
		  {
		    case "dw_datum_commodity_size":
				// Lists every active size in code_list with any existing commodity_size row for
				// this code; sizes without a row default to '禁用'.
				ls_sql = string.Format(@"select 
						commodity_size.nd,
						'{0}' as corpid,
						'{1}' as id,
						'{1}' as code,
						ifnull(commodity_size.size,code_list.code) as size,
						'' as color,
						code_list.name,
						ifnull(commodity_size.state,'禁用') as state
					from code_list code_list left join commodity_size on commodity_size.code='{1}' and commodity_size.size=code_list.code
					where code_list.class='SZ'
						and code_list.state='正常'
					order by code_list.code",SqlText(SYS.corpid),SqlText(ls_newcode));
					break;
		  	case "dw_datum_commodity_color":
				// Same listing for colours (class CL); size is blank so colour rows never match
				// the size-based deletion in GenerateCommitSQL.
				ls_sql = string.Format(@"select 
						commodity_size.nd,
						'{0}' as corpid,
						'{1}' as id,
						'{1}' as code,
						'' as size,
						ifnull(commodity_size.color,code_list.code) as color,
						code_list.name,
						ifnull(commodity_size.state,'禁用') as state
					from code_list code_list left join commodity_size on commodity_size.code='{1}' and commodity_size.color=code_list.code
					where code_list.class='CL'
						and code_list.state='正常'
					order by code_list.code",SqlText(SYS.corpid),SqlText(ls_newcode));
					break;
		  }
		  List<xdic> l_from = zg.GetSQLJSon(ls_sql) as List<xdic>;
		  // Removes all disabled size and colour rows for this code before the dialog opens, so
		  // the removal stands even if the dialog is cancelled.
		  ls_sql = string.Format("delete from commodity_size where code='{0}' and state='禁用'",SqlText(ls_newcode));
		  zg.ExecuteSQLTransaction(ls_sql);
		  w_basic_multiple_choose cls_cb_obj;
		  cls_cb_obj = new w_basic_multiple_choose();
		  cls_cb_obj.is_LibraryList = this.is_LibraryList;
		  cls_cb_obj.dataobject = ldw.DataWindowObject;
		  cls_cb_obj.Tag = l_from;		
		  DialogResult ldr_rsp = cls_cb_obj.ShowDialog();
		  if(ldr_rsp != DialogResult.OK) return;
		  l_from = cls_cb_obj.Tag as List<xdic>;
		  // Only entries left at '正常' in the dialog are kept.
		  List<xdic> dataForOKSize = l_from.FindAll(row => row.GetString("state") == "正常");
		  ldw.DeleteEmptyRow("");
		  // Every existing row is disabled first, so after the import only the chosen entries end
		  // up '正常'.
		  for (int i = 1; i <= ldw.RowCount; i++) {
		  	ldw.SetItemString(i,"state","禁用");
		  }
		  // Rows are matched on corpid, code, size and colour, so chosen entries update existing
		  // rows and new ones are added.
		  ldw.ImportOrUpdateFromJson(dataForOKSize,"corpid,code,size,color");
		  this.ue_setMenu("m_save", "enabled", "true");
		  

		  ls_fltstr = string.Format("code='{0}'",is_billid);
		  ll_Row = this.dw_3.FindRow(ls_fltstr, 1, this.dw_3.RowCount);
		  // Child items are generated only once both the size and the colour grid hold at least
		  // one row for this code.
		  if(ll_Row<=0)  return;
		  ll_Row = this.dw_4.FindRow(ls_fltstr, 1, this.dw_4.RowCount);
		  if(ll_Row<=0)  return;
		  
		  
		  List<xdic> l_size = dw_3.ExportJson(1,dw_3.RowCount,"","").FindAll(row =>row.GetString("size") != string.Empty && row.GetString("state") != "禁用");
		  List<xdic> l_color = dw_4.ExportJson(1,dw_4.RowCount,"","").FindAll(row =>row.GetString("color") != string.Empty && row.GetString("state") != "禁用");
		  xdic data = dw_1.ExportJson(dw_1.il_CurrentRow,dw_1.il_CurrentRow,"","").FirstOrDefault();
		  // sort must have at least 4 characters because its first four are used in productcode
		  // below.
		  if(data.GetString("sort").Length <4) return;
		  List<xdic> dataForOKColor = new List<xdic>();
		  // Builds every size and colour pair, e.g. 3 enabled sizes and 2 enabled colours give up
		  // to 6 child rows.
		  foreach (var row_size in l_size) {
		  	foreach (var row_color in l_color) {
		  		xdic ldata = ForestJson.Clone(data);
		  		ldata["id"] = ldata["code"];
		  		ldata["nature"] = "服装商品明细";
		  		ldata["spec"] = row_size.GetString("name") + "/" + row_color.GetString("name");
		  		// spell and main_barcode are cleared because GenerateCommitSQL skips new rows with
		  		// a spell and adds a barcode insert for rows with a main_barcode.
		  		ldata["spell"] = "";
		  		ldata["ifstock"] = 1;
		  		ldata["main_barcode"] = "";
		  		// Child code is master code plus size plus colour, e.g. A100, 02 and 05 give
		  		// A1000205.
		  		ls_newcode = data.GetString("code")+row_size.GetString("size") + row_color.GetString("color");
		  		ll_Row = this.dw_5.FindRow("code='" + ls_newcode + "'", 1, this.dw_5.RowCount);
		  		// Pairs that already have a row in dw_5 are skipped, so repeated double-clicks add
		  		// only missing combinations.
		  		if(ll_Row > 0){
		  			continue;
		  		}
		  		ldata["code"] = ls_newcode;
		  		// e.g. class M, sex 1, sort 0101xx and code A1000205 give M10101A1000205.
		  		ldata["productcode"] = ldata.GetString("class") + ldata.GetString("sex") + ldata.GetString("sort").Substring(0,4) + ls_newcode;
		  		dataForOKColor.Add(ldata);
		  	}
		  }
		  dw_5.DeleteEmptyRow("");
		  dw_5.ImportJson(dataForOKColor);
		  
		}
		//> 3013981067:GenerateCommitSQL (String dwname)
		//> w_datum_commodity_costume::GenerateCommitSQL
		public override String GenerateCommitSQL(String dwname)
		{
		  String ls_sql = string.Empty;
		  StringBuilder sb = new StringBuilder();
		  String ls_mcode = string.Empty;
		  String ls_color = string.Empty;
		  String ls_size = string.Empty;
		  String ls_classid = string.Empty;
		  String ls_jsonfilter = string.Empty;
		  // Only dw_5 with its own data window object and at least one row produces SQL; any other
		  // name returns an empty string.
		  if(dwname == "dw_5" && this.dw_5.DataWindowObject == "dw_datum_commodity_costume_chi" &&
                     this.dw_5.LibraryList != string.Empty && this.dw_5.DataWindowObject != string.Empty &&
                     this.dw_5.RowCount > 0)
		  {
		      // The id of row 1 is taken as the master code for the whole batch.
		      ls_classid = this.dw_5.IsItemNull(1, "id") ? string.Empty : this.dw_5.GetItemString(1, "id");
		      ls_jsonfilter = "id='" + ls_classid + "'";
		      String ls_masterid = ls_classid;
		      // Clears the filter so every child row is visited, not just those of the id shown.
		      this.dw_5.SetFilter("");
		      this.dw_5.Filter();
		      for (int i = 1; i <= this.dw_5.RowCount; i++)
		      {
		          ls_mcode = this.dw_5.IsItemNull(i, "spell") ? string.Empty : this.dw_5.GetItemString(i, "spell");
		          ls_color = this.dw_5.IsItemNull(i, "main_barcode") ? string.Empty : this.dw_5.GetItemString(i, "main_barcode");
		          ls_size = this.dw_5.IsItemNull(i, "code") ? string.Empty : this.dw_5.GetItemString(i, "code");
		          ls_classid = this.dw_5.IsItemNull(i, "id") ? string.Empty : this.dw_5.GetItemString(i, "id");
		          List<xdic> l_rows = this.dw_5.ExportJson(i,0,"","");
		          xdic FristData = l_rows.FirstOrDefault();
		          FristData["recdate"] = DateTime.Now;
		          FristData["operator"] = this.op_name;
		          // barcode is set from main_barcode so the first comm_barcode insert below uses
		          // it.
		          FristData["barcode"] = FristData["main_barcode"];
		          FristData["amount"] = 1;
		          // Modified rows only update commodity, passing 'corpid,code' and 'name,unit' to
		          // the helper.
		          if (this.dw_5.GetRowStatus(i, DataBuffer.Primary) == RowStatus.DataModified)
		          {
		              ls_sql = ForestJson.to_updatesql(FristData,"commodity","corpid,code","name,unit","",";");
		              sb.AppendLine(ls_sql);
		          }
		          else if (this.dw_5.GetRowStatus(i, DataBuffer.Primary) == RowStatus.NewModified)
		          {
		              // New rows with a spell are left out; rows generated by the double-click
		              // have an empty spell and are included.
		              if(ls_mcode != string.Empty ) continue;
		              ls_sql = ForestJson.to_sql(FristData,"commodity_chi","","corpid,id,code,amount","",";",0);
		              sb.AppendLine(ls_sql);
		              if(ls_color != string.Empty){
		              	ls_sql = ForestJson.to_sql(FristData,"comm_barcode","","corpid,barcode,code","",";",0);
		              	sb.AppendLine(ls_sql);
		              }
		              // productcode is stored as a second barcode, so a new row can get up to two
		              // comm_barcode inserts.
		              ls_color = FristData.GetString("productcode");
		              if(ls_color != string.Empty){
		              	FristData["barcode"] = ls_color;
		              	ls_sql = ForestJson.to_sql(FristData,"comm_barcode","","corpid,barcode,code","",";",0);
		              	sb.AppendLine(ls_sql);
		              }
		              
		              continue;
		          }
		          else
		          {
		              continue;
		          }

		      }
		      // 'id=' plus quotes is 5 characters, so an empty master id gives length 5 and the
		      // filter is not restored.
		      if (ls_jsonfilter.Length > 5)
		      {
		      	this.dw_5.SetFilter(ls_jsonfilter);
		      	this.dw_5.Filter();
		      }
		      
		      // Marks as deleted each child item whose code starts with master code plus a
		      // disabled size, e.g. disabled size 03 on A100 deletes A10003 followed by any
		      // colour.
		      ls_sql = string.Format(@"update commodity inner join commodity_size on commodity.code like concat(commodity_size.code,commodity_size.size,'%') and commodity_size.size<>'' and commodity_size.state='禁用'
	set commodity.state='删除'
	where commodity.code like '{0}%' and commodity.nature='服装商品明细';",SqlText(ls_masterid));
		      sb.AppendLine(ls_sql);
		  }
		  return sb.ToString();
		}
		//菜单事件
		public override void RightMenuClicked(object sender,  EventArgs  e)
		{
		  // Left empty when the sender is not a menu item, which then goes to the base handler.
		  String m_text = string.Empty;
		  String ls_sql = String.Empty;
		  List<xdic> l_json = null;
		  StringBuilder sb = new StringBuilder();
		  if(sender is ToolStripMenuItem)
		  {
		    m_text = (sender as ToolStripMenuItem).Text;
		  }
		  switch(m_text)
		  {
		  	case "尺码颜色设置":
		        List<xdic> l_class = new List<xdic>{
		        	new  xdic(){{"code","SZ"},{"name","[SZ]尺码"}},
		        	new  xdic(){{"code","CL"},{"name","[CL]颜色"}},
		        	new  xdic(){{"code","ZS"},{"name","[ZS]区域"}}
		        };
		        string result = ForestJson.to_result(l_class, "ALL", "\t");
		        // The temp folder is per corpid and is created if missing before the class list
		        // file is written.
		        string local_path = Jalmevik.NoName.ApplicationPath + @"\temp\" + SYS.corpid+"_d_dddw_data\\";
		        if(!System.IO.Directory.Exists(local_path))
		            System.IO.Directory.CreateDirectory(local_path);
		        local_path += "d_dddw_payment_class.txt";
		        System.IO.File.WriteAllText(local_path, result);
		  		string in_class_code_text = "'" + string.Join("','",l_class.Select(row=>row.GetString("code"))) + "'";
		        // Sorted by class and then by code as a number, so 10 comes after 9.
		        ls_sql = "select * from code_list where class in (" + in_class_code_text + ") and state='正常' order by class,cast(code as unsigned) ";
		        l_json = zg.GetSQLJSon(ls_sql) as List<xdic>;
		        w_basic_edition cls_cb_obj;
			    cls_cb_obj = new w_basic_edition();
			    cls_cb_obj.is_corpid = SYS.corpid;
				cls_cb_obj.is_LibraryList = this.is_LibraryList;
				cls_cb_obj.DataWindowObject = "dw_code_list_edition"; 
				cls_cb_obj.FormTitle = "修改前,请了解修改规则";
			    cls_cb_obj.Width = 800;
			    cls_cb_obj.Tag = l_json;
			    DialogResult ldr_rsp = cls_cb_obj.ShowDialog();
			    if(ldr_rsp != DialogResult.OK) return;
			    // Rows missing class, code or name are dropped before anything is written.
			    List<xdic> ldata = (cls_cb_obj.Tag as List<xdic>).FindAll(row=>row.GetString("class") != string.Empty && row.GetString("code") != string.Empty && row.GetString("name") != string.Empty);
			    if(ldata == null) return;
			    //删除操作的状态
			    ls_sql = "update code_list set state='禁用' where class in ("+in_class_code_text+");";
			    sb.AppendLine(ls_sql);
			    if(ldata!=null && ldata.Count > 0){
			    	List<xdic> lerr = ldata.FindAll(row=> row.GetString("code").Length<1);
			    	List<xdic> lqy = ldata.FindAll(row=>row.GetString("class") == "CS");
			    	if(lerr!=null&&lerr.Count>0){
			    		// break leaves the switch, so nothing is written when this check fails.
			    		System.MsgBox.ShowError("代码必须为数字且长度为2!");break;
			    	}
			    	// Any CS row whose code is longer than one character stops the save before the
			    	// transaction runs.
			    	foreach (var item in lqy) {
						if(item!= null && item.Count > 0 && item["code"].ToString().Length>1){
							System.MsgBox.ShowError("区域的代码必须为数字且长度为1!");
							return;				    					
						}
					}
			    	foreach (var row in ldata) {
			    		row["corpid"] = SYS.corpid;
			    	}
			    	// replace writes each row by its key, so edited entries overwrite existing
			    	// ones and new ones are added with this corpid.
			    	ls_sql = ForestJson.to_sql(ldata,"code_list","replace","corpid,class,code,name,state,notes","",";",0);
			    	sb.AppendLine(ls_sql);
			    }
			    // Both statements run in one transaction, so a failure leaves code_list as it was.
			    if(!zg.ExecuteSQLTransaction(sb.ToString()))
                  System.MsgBox.ShowError("数据保存失败:"+zg.ErrorMessage);
			    else
                  System.MsgBox.Show("数据保存成功!");
		  		break;
		  	default:
		  	  base.RightMenuClicked(sender, e);
		  	  break;
		  }
		}

        public override bool ue_save(ref IForestConnection zg1, bool ab_refresh)
        {
            Boolean lb_return = false;
            String ls_sql = string.Empty;
            //确定保存时间
            DateTime dt = DateTime.Now;
            // Two minutes before the save, e.g. a save at 10:05:30 passes 10:03:30 to the
            // procedure.
            dt = dt.AddMinutes(-2);
            String ls_time = dt.ToString("yyyy-MM-dd HH:mm:ss");
            // The base save runs before the procedure, and the procedure is called whatever the
            // base result.
            lb_return = base.ue_save(ref zg1, ab_refresh);
            try
            {
                ls_sql = string.Format("call up_commodity_setinfo('{0}')", ls_time);
                zg1.ExecuteSQL(ls_sql);
            }
            catch
            {
            }
            return lb_return;
        }

        //SQL字符串常量转义
        private static String SqlText(String value)
        {
            // null becomes an empty string; otherwise backslashes are doubled and single quotes
            // doubled, e.g. it's becomes it''s.
            if (value == null) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
	}
}
