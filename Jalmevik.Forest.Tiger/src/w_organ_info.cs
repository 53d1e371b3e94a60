/*
 * Maintains the store (organ) records and each store's department rows in one window. OnLoad
 * builds a fixed two-level tree: the head organ with no centerid, and beneath it the organs whose
 * centerid is that head's code. It then loads all organ rows into dw_1 and all department rows
 * into dw_2, filtering both to the head's code. Clicking a node only re-filters both DataWindows
 * and stores that node's row dictionary in dw_2.Tag. ue_addtive and dw_2_ItemChanged read dw_2.Tag
 * to stamp new department rows. The right menu runs server-side SQL that copies prices or
 * department data from a chosen source department into the selected one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows.Forms;

using Sybase.DataWindow;
using ItemChangedEventArgs = Sybase.DataWindow.ItemChangedEventArgs;

using g;
using Jalmevik;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Many windows are inherited from w_basic_zgdatum (dw_1, dw_2, dw_tree, menus, CenterID). When
	/// CenterID is non-empty, ue_refresh, ue_RemoveMenu and GetReadOnly all switch the window to
	/// view-only.
	/// </summary>
	public class w_organ_info : Jalmevik.Forest.Tiger.w_basic_zgdatum
	{
		#region - define -

		/// <summary>
		/// Code of the organ whose rows are currently shown. TreeView1_Click sets it and compares
		/// against it. OnLoad does not set it, so it stays empty until the first click, and that
		/// first click refilters even if the head node is clicked.
		/// </summary>
		public string    curcode = string.Empty ;
		public TreeView  treeView1 = new TreeView ();
		#endregion

		#region - constructor -

		/// <summary>
		/// Image index 0 (folder) is used for the head node and index 1 (files) for child nodes.
		/// Image.FromFile throws if either file is missing under Res.
		/// </summary>
		public w_organ_info ()
		{
			this.imageList1 = new System.Windows.Forms.ImageList() ;
			this.imageList1.Images.Add(Image.FromFile(System.IO.Path.Combine(NoName.ApplicationPath, "Res", "Forder.png"))) ;
			this.imageList1.Images.Add(Image.FromFile(System.IO.Path.Combine(NoName.ApplicationPath, "Res", "files.png"))) ;
	 		this.imageList1.TransparentColor = Color.Transparent ;
            this.imageList1.Images.SetKeyName(0, "Forder.png") ;
            this.imageList1.Images.SetKeyName(1, "files.png") ;
			this.Controls.Add(this.treeView1) ;
            this.treeView1.Indent = 14;
            this.treeView1.ItemHeight = 24;
            this.treeView1.Location = new System.Drawing.Point(25, 22);
            this.treeView1.Name = "treeView1";
            this.treeView1.ImageList = this.imageList1 ;
            this.treeView1.ShowNodeToolTips = true;
            this.treeView1.ShowRootLines = false;
            this.treeView1.Size = new System.Drawing.Size(237, 288);
            this.treeView1.TabIndex = 0;
			this.dw_tree.ScrollBars = DataWindowScrollBars.None ;
			// The tree is placed inside dw_tree and docked to fill it, so it occupies the left
			// pane that dw_tree would otherwise show.
			this.treeView1.Parent = this.dw_tree ;
			this.treeView1.Dock = DockStyle.Fill ;
			this.treeView1.BringToFront() ; // over dw_tree's own (empty) grid, so that a store can be chosen
			this.treeView1.Scrollable = false ;
			this.dw_tree.ScrollBars = DataWindowScrollBars.None ;
			
			// Click is used instead of AfterSelect, so clicking the already selected node still
			// reaches the handler, and the curcode check there stops a redundant refilter.
			this.treeView1.Click += new System.EventHandler(TreeView1_Click) ;
			this.treeView1.BeforeCollapse +=new TreeViewCancelEventHandler(TreeView1_BeforeCollapse) ;
		}
		#endregion
		#region - override method -
		/// <summary>
		/// Hides panel1 and the commodity list, then stacks dw_2 under dw_1 with a 5 pixel gap.
		/// ue_resize later recomputes both heights.
		/// </summary>
		public override void SetFormLayout()
		{
			base.SetFormLayout();
			this.panel1.Visible = false;
			this.dw_1.Top = 5 ;
			this.dw_2.ScrollBars = DataWindowScrollBars.Both ;
			this.dw_2.Visible = true ;
			this.dw_2.BringToFront() ;
			this.dw_2.Width = this.dw_1.Width ;
			this.dw_2.Height = 200 ;
			this.dw_2.Location = new Point(this.dw_1.Left,this.dw_1.Bottom + 5) ;
			this.dw_2.BorderStyle = DataWindowBorderStyle.Fixed3D;
			this.dw_1.ScrollBars = DataWindowScrollBars.Both ;
			this.dw_commodity_list.Visible = false ;
			this.splitContainer1.SplitterDistance = 150 ;
			this.dw_tree.ScrollBars = DataWindowScrollBars.None ;
		}        
		protected override void OnLoad(EventArgs e)
		{
			string   ls_sql       = string.Empty ;  
			string   ls_text      = string.Empty ; 
			string   ls_code      = string.Empty ; 
			string   ls_curcode      = string.Empty ; 
			TreeNode node         = null ;
			TreeNode childnode    = null ;
			// Modify with a destroy statement removes the t_pageinfo object from dw_1's layout
			// before anything is shown.
			string   ls_find      = "destroy t_pageinfo" ;
			base.OnLoad(e);
			this.treeView1.HideSelection = false ;
			this.dw_1.Modify(ls_find) ;
			this.treeView1.ItemHeight = 18 ;
			this.treeView1.ShowRootLines = false;
			this.treeView1.Scrollable = true ;

			#region ---treeview 加载---
			// The head organ is the row whose centerid is null or empty. Only the first such row
			// is used. If none exists, the method returns before either DataWindow is loaded, and
			// ue_refresh is not called.
			ls_sql = "select code,name,branch_id from sys_organ where ifnull(centerid,'')=''" ;
			List<xdic> list = zg.GetSQLJSon(ls_sql) as List<xdic>;
			if (list.Count == 0)
				return;
			ls_text = "["+ ForestJson.GetItem(list[0],"code") + "]" + ForestJson.GetItem(list[0],"name");
			ls_code = ForestJson.GetItem(list[0],"code");
			ls_curcode = ls_code;
			node = new TreeNode(ls_text) ;
			node.ImageIndex = 0 ;
			// Every node's Tag holds its full row dictionary (code, name, branch_id). The click
			// handler reads the code from it and hands the row to dw_2.Tag.
			node.Tag = list[0];
			node.SelectedImageIndex=0 ;
			this.treeView1.Nodes.Add(node) ;
			// dw_2.Tag starts as the head organ's row, so new department rows default to the head
			// organ until another node is clicked.
			this.dw_2.Tag = list[0];
			ls_sql = string.Format("select code,name,branch_id from sys_organ where centerid='{0}' order by code",ls_code) ;
			list = zg.GetSQLJSon(ls_sql) as List<xdic> ;
			foreach(xdic row in list)
			{
				ls_text = "["+ ForestJson.GetItem(row,"code") + "]" + ForestJson.GetItem(row,"name");
				ls_code = ForestJson.GetItem(row,"code");
				childnode = new TreeNode(ls_text) ;
				childnode.ImageIndex = 1 ;
				childnode.SelectedImageIndex=1 ;
				childnode.Tag = row;
				node.Nodes.Add(childnode) ;
			}
			this.treeView1.ExpandAll() ;
			#endregion
			#region ---主体企业资料加载---
			// All organ rows are imported at once and narrowed on the client side with SetFilter.
			// Switching nodes never queries the server again.
			ls_sql = this.dw_1.is_sql ;
			ls_text = zg.GetSQLResult(ls_sql);
			this.dw_1.SetRedrawOff() ;
			this.dw_1.Reset() ;
			// An empty result, or one that is only a line break, is not imported, which leaves
			// dw_1 with zero rows.
			if(ls_text != string.Empty && ls_text != "\r\n" && ls_text != "\n")
			{
				this.dw_1.ImportString(ls_text,FileSaveAsType.Text);
			}
			// Clearing the update flags keeps the imported rows from counting as unsaved inserts.
			this.dw_1.ResetUpdateStatus() ;
			this.dw_1.SetFilter("code='" + ls_curcode + "'") ;
			this.dw_1.Filter() ;
			this.dw_1.SetRedrawOn();
			#endregion
			#region ---分店设置加载---
			ls_sql = this.dw_2.is_sql ;
			ls_text = zg.GetSQLResult(ls_sql);
			this.dw_2.SetRedrawOff() ;
			this.dw_2.Reset() ;
			if(ls_text != string.Empty && ls_text != "\r\n" && ls_text != "\n")
			{
				this.dw_2.ImportString(ls_text,FileSaveAsType.Text);
			}
			this.dw_2.ResetUpdateStatus() ;
			// dw_2 is filtered on organ, the owning store, and not on the department's own code.
			this.dw_2.SetFilter("organ='" + ls_curcode + "'") ;
			this.dw_2.Filter() ;
			this.dw_2.SetRedrawOn() ;
			#endregion
			// Called last so that the read-only switch in ue_refresh applies to the freshly
			// imported dw_1.
			this.ue_refresh() ;
		}
		
		public override bool ue_refresh ()
		{
			base.ue_refresh();
			// A non-empty CenterID makes the whole organ DataWindow read-only. The department grid
			// is left as it is here, although GetReadOnly and ue_RemoveMenu also react to the same
			// value.
			if (this.CenterID != string.Empty)
			{
				this.dw_1.SetRedrawOff();
				this.dw_1.Modify("Datawindow.ReadOnly='yes'");
				this.dw_1.SetRedrawOn();
			}
			return true;
		}
		public override void ue_initializtion()
		{
			base.ue_initializtion();
			// The menu captions set on dw_2 are matched by exact text in RightMenuClicked, so
			// renaming one here also requires changing the case label there.
			this.dw_1.DataWindowObject = "dw_organ_info";
			this.dw_2.DataWindowObject = "dw_depart_set";
			this.dw_2.CorrelationKeyColumn = "organ"; // the departments belong to the store shown: saving stamps its code on organ, not on code
			this.dw_2.RightMenu = "复制,选择,-,升序,降序,-,查找,导出,打印,Excel导出";
			this.dw_2.RightMoreMenu = "SQL高级检索,-,继承商品部门资料,同步门店进价,同步门店售价";
		}
		
		public override bool ue_RemoveMenu()
		{
			// The list is wrapped in leading and trailing commas, as the later call also is, so
			// each menu name stands as its own comma-bounded item.
			RemoveMenu(",m_saveas,m_savexls,m_verify,m_cancel,m_sort,m_custom,m_query,m_first,m_prov,m_preview,m_next,m_end,");
			if(this.CenterID != string.Empty)	
				this.RemoveMenu(",m_save,m_new,m_delete,");
			return true ;
		}
		
		private void TreeView1_Click(object sender, EventArgs e)
		{
			// The EventArgs of a TreeView Click are cast to MouseEventArgs to get the click point.
			// HitTest then finds the node under that point rather than the previously selected
			// node.
			MouseEventArgs m = e as MouseEventArgs;
			TreeViewHitTestInfo loinfo = treeView1.HitTest(m.Location);
			if (loinfo.Node != null && loinfo.Node.Text != string.Empty)
	 		{
		 		if (loinfo.Node.Tag is xdic )
		 		{
			 		xdic loxd = loinfo.Node.Tag as xdic;
			 		string ls_code = ForestJson.GetItem(loxd,"code");		
		 			// Clicking the organ already shown returns early, so neither filter is
		 			// reapplied.
		 			if (ls_code == curcode)
			 			return ;
			 		dw_1.SetRedrawOff();		
		 			dw_1.SetFilter("code='" + ls_code +"'");
			 		// curcode is updated before the filter runs, and dw_2.Tag is repointed at the
			 		// row so later inserts and edits are stamped with this organ.
			 		this.curcode  = ls_code;
			 		dw_1.Filter();
			 		dw_1.SetRedrawOn() ;
			 			
			 		this.dw_2.Tag = loxd ;
			 		dw_2.SetRedrawOff() ;
			 		dw_2.SetFilter("organ='" + ls_code + "'") ;
			 		dw_2.Filter() ;
			 		dw_2.SetRedrawOn();
			 			
		 		}
		 	}
		}
		private void TreeView1_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
		{
			// Cancelling every collapse keeps the tree permanently expanded, as ExpandAll left it
			// in OnLoad.
			e.Cancel = true ;
		}
		
		public override bool ue_delete()
		{
			// il_CurrentRow must lie within 1..RowCount. Otherwise nothing is deleted and false is
			// returned.
			if (this.dw_2.il_CurrentRow <= 0 ||  this.dw_2.il_CurrentRow > this.dw_2.RowCount)
				return false ;
			// Only the department grid is affected. The deletion is held in dw_2 until saved,
			// which is why m_save is enabled next.
			this.dw_2.DeleteRow(this.dw_2.il_CurrentRow) ;
			this.SetMenuEnabled("m_save");
			return true ;
		}
		
		public override bool ue_addtive()
		{
			int    row ;
			string ls_code = string.Empty ;
			string ls_branch = string.Empty ;
			// FindRow returns 0 when no row has a blank code. Only then is a new row appended, so
			// an existing blank row is reused rather than another blank one being added.
			row = this.dw_2.FindRow("isnull(code) or code=''",1,this.dw_2.RowCount) ;
			if (row == 0)
				row = this.dw_2.InsertRow(0) ;
			this.dw_2.ScrollToRow(row) ;
			this.dw_2.SetColumn("code") ;
			// When dw_2.Tag holds no organ row, the new row gets no corpid, organ or code
			// defaults.
			if (this.dw_2.Tag is xdic)
			{
				xdic loxd = this.dw_2.Tag as xdic ;
				ls_code = ForestJson.GetItem(loxd,"code") ;
				ls_branch = ForestJson.GetItem(loxd,"branch_id") ;
				// organ_code falls back to the organ's own code when branch_id is empty. For
				// example, an organ with code 02 and no branch_id gives organ_code 02.
				if (ls_branch == string.Empty)
					ls_branch = ls_code ;
				this.dw_2.SetItemString(row,"corpid",SYS.corpid);
				this.dw_2.SetItemString(row,"organ",ls_code);
				this.dw_2.SetItemString(row,"branch_id",ls_code);
				this.dw_2.SetItemString(row,"organ_code",ls_branch);
			}				
			return true ;
		}
		
		public override void dw_2_ItemChanged(object sender, ItemChangedEventArgs e)
		{
			string ls_corpid=string.Empty,ls_organ=string.Empty,ls_organ_code=string.Empty,ls_branch=string.Empty ;
			xdic loxd = null ;
			// After this check the method goes on to read dw_2.Tag as an xdic.
			if (!(this.dw_2.Tag is xdic))
			{
				e.Action = ItemChangedAction.Reject ;
			}
			loxd = this.dw_2.Tag as xdic ;
			// Each of the four key columns is read with a null check, so a null cell and an empty
			// string are treated alike. Only blank ones are filled from the selected organ row or
			// SYS.corpid, and values already present are kept.
			ls_corpid = this.dw_2.IsItemNull(e.RowNumber,"corpid") ? string.Empty : this.dw_2.GetItemString(e.RowNumber,"corpid");
			ls_organ=this.dw_2.IsItemNull(e.RowNumber,"organ") ? string.Empty : this.dw_2.GetItemString(e.RowNumber,"organ");
			ls_organ_code=this.dw_2.IsItemNull(e.RowNumber,"organ_code") ? string.Empty : this.dw_2.GetItemString(e.RowNumber,"organ_code");
			ls_branch=this.dw_2.IsItemNull(e.RowNumber,"branch_id") ? string.Empty : this.dw_2.GetItemString(e.RowNumber,"branch_id");
			if (ls_organ == string.Empty)
				this.dw_2.SetItemString(e.RowNumber,"organ",ForestJson.GetItem(loxd,"code"));
			if (ls_branch == string.Empty)
				this.dw_2.SetItemString(e.RowNumber,"branch_id",ForestJson.GetItem(loxd,"code"));
			if (ls_organ_code == string.Empty)
				this.dw_2.SetItemString(e.RowNumber,"organ_code",ForestJson.GetItem(loxd,"branch_id"));
			if (ls_corpid == string.Empty)
				this.dw_2.SetItemString(e.RowNumber,"corpid",SYS.corpid);
		}
		
		#region 自定义方法 

		
		
		protected override void ue_resize()
		{
			int li_bottom = 0;
			base.ue_resize();
			// dw_1 is reset when its height is outside 200..Height-200. For example, with Height
			// 900 and dw_1 at 750, dw_1 becomes 300*2+30 = 630, and dw_2 fills the rest: 900 minus
			// dw_1.Bottom, minus 45.
			if ((dw_1.Height > this.Height - 200 ) || (dw_1.Height < 200))
			{
				dw_1.Height = (this.Height / 3) * 2+30;
				dw_2.Height = this.Height - dw_1.Bottom - 5 - 40;
				dw_2.Top = dw_1.Bottom + 5 ;
			}
			else
			{
				li_bottom = dw_1.Bottom+5;
				// Otherwise dw_1 keeps its height, and dw_2 is resized only when more than 40
				// pixels remain below dw_1, so its height never becomes zero or negative here.
				if (this.Height > li_bottom + 40)
				{
					dw_2.Height = this.Height - li_bottom - 40;
				}
			}
		}
		
		/// <summary>
		/// The window is read-only when it is in verify mode, when uf_pur denies the E right, or
		/// when a CenterID is set. These are checked in that order.
		/// </summary>
		public override bool GetReadOnly()
		{
			string s = string.Empty; 
			if(ib_verify) return true;  
			if (!uf_pur("E"))
				return true ;
			if (this.CenterID != string.Empty)
				return true ;
			return false ;
		}
		
        public override string GetDetailDataWindowFilter(n_dwobject dwDetail, object obj)
        {
        	string ls_find = string.Empty;
            switch(dwDetail.Name){
            	case "dw_2":
					// obj is taken as the organ code string. A non-string obj yields null, which
					// concatenates as an empty code.
					ls_find = "organ='"+(obj as string)+"'";
            		break;
            	default:
            		ls_find = base.GetDetailDataWindowFilter(dwDetail,obj);
            		break;
            }
            return ls_find;
        }
		
		public override string GetDetailRetrieveCondition(n_dwobject dwDetail, object obj)
		{	
			string ls_where = string.Empty ;
			xdic   loxd = obj as xdic ;
			switch (dwDetail.Name)
			{
				case "dw_2" :	
					// Because of the 1<>1 term, this condition is false for every row, so a detail
					// retrieve through it returns no rows. dw_2's rows come from the full import
					// in OnLoad.
					ls_where = string.Format(" and 1<>1 and depart.organ='{0}' ",obj ) ;
					break ;
				default :
					ls_where = base.GetDetailRetrieveCondition(dwDetail,obj) ;
					break ;
			}					
			return ls_where ;
		}

        /// <summary>
        /// 右菜单点击事件处理
        /// </summary>
        /// <param name="sender">源对象或字符串</param>
        /// <param name="e">参数对象</param>
        public override void RightMenuClicked(object sender, EventArgs e)
        {
            /*右键菜单替换词*/
            string ls_sender = string.Empty;
            // Department codes for the copy. ls_target and ls_source are read from the selected
            // row, and ls_source2 is the department picked in the dialog.
            string ls_target = string.Empty;
            string ls_source = string.Empty;
            string ls_target_name = string.Empty;
            string ls_organ = string.Empty;
            string ls_sql = string.Empty;
            string ls_source2 = string.Empty;
            string ls_billname = string.Empty;
            string ls_fuhao = string.Empty;
            string ls_billid = string.Empty;
            string ls_comp = string.Empty;
            int li_row = 0;
            // Set for the captions ending in x. Those skip the row checks, save and picker below,
            // so the names and codes above stay empty.
            bool lb_direct = false;
            xdic loxd = null;
            List<xdic> list = null;
            StringBuilder sb_sql = new StringBuilder();
            if (sender is string)
            {
                ls_sender = sender as string;
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem d = sender as ToolStripMenuItem;
                ls_sender = d.Text;
            }
            switch (ls_sender)
            {
                // This menu item is handled by doing nothing.
                case "SQL高级检索":
                    return;
                case "同步门店售价":
                case "同步门店进价":
                case "继承商品部门资料":
                    // The three copy actions are refused when CenterID is non-empty, matching the
                    // read-only rules elsewhere.
                    if (this.CenterID != string.Empty)
                        return;
                    break;
                case "同步门店进价x":
                case "同步门店售价x":
                    lb_direct = true;
                    break;
                default:
                    // Every other caption goes to the base handler.
                    base.RightMenuClicked(sender, e);
                    return;
            }
            if (!lb_direct)
            {
                // The action needs a detail-band click on a valid row. Pending edits are then
                // accepted and saved, so the department being written to already exists when the
                // server SQL runs.
                if (dw_2.CurrentBand != BandType.Detail)
                    return;
                li_row = this.dw_2.il_CurrentRow;
                if (li_row <= 0 || li_row > dw_2.RowCount)
                    return;
                if (!this.dw_2.AcceptText()) return;
                if (!this.ue_save()) return;
                ls_target = this.dw_2.IsItemNull(li_row,"code") ? string.Empty : this.dw_2.GetItemString(li_row, "code");
                ls_source = this.dw_2.IsItemNull(li_row,"code") ? string.Empty : this.dw_2.GetItemString(li_row, "code");
                ls_target_name = this.dw_2.IsItemNull(li_row,"name") ? string.Empty : this.dw_2.GetItemString(li_row, "name");
                ls_organ = this.dw_2.IsItemNull(li_row,"organ") ? string.Empty : this.dw_2.GetItemString(li_row, "organ");
                w_basic_inherit f = new w_basic_inherit();
                f.is_Library = this.is_LibraryList;
                f.is_target = string.Format("[{0}]{1}",ls_target,ls_target_name);
                // Candidate sources are departments of other organs that are both in normal state.
                // The current row's organ is excluded.
                ls_sql = string.Format("select code,concat('[',code,']',name) as name from sys_depart where organ<>'{0}' and grade='是' and state='正常' and organ in (select code from sys_organ where state='正常') order by code",ls_organ);
                list = zg.GetSQLJSon(ls_sql) as List<xdic> ;
                f.Tag = list;
                if (f.ShowDialog() != DialogResult.OK)
                    return;
                if (f.Tag == null)
                    return;
                // After OK, the dialog's Tag is read as text and taken as the chosen source
                // department code. It must differ from the target code.
                ls_source2 = f.Tag.ToString();
                if (ls_target == ls_source2)
                {
                    MsgBox.Show("源与目标不能相同!");
                    return ;
                }
            }
            if (ls_sender == "同步门店售价" || ls_sender == "同步门店售价x")
            {
                ls_billname = "bill_041";
                // The bill prefix is SYS.organ_code without its first two characters, followed by
                // the first two characters of the bill's configured message. For example,
                // organ_code 0105 with message AB gives 05AB.
                ls_fuhao = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_billname, "message", ""), 2);
                ls_billid = zg.GetServerBillid(SYS.corpid, ls_billname, ls_fuhao);
                if (ls_billid == string.Empty)
                {
                    MsgBox.ShowError("生成变价单据号失败!");
                    return;
                }
                loxd = new xdic();
                loxd.Add("corpid", SYS.corpid);
                loxd.Add("id", ls_billid);
                loxd.Add("busdate", System.DateTime.Today);
                loxd.Add("operator", op_name);
                loxd.Add("recdate", System.DateTime.Now);
                loxd.Add("moreitem", ","+ls_organ+",");
                loxd.Add("remark", "同步" + ls_source + "自动生成!");
                loxd.Add("organ_code", SYS.organ_code);
                loxd.Add("bill_type", "商品售价变更单");
                // The header and the lines are collected in sb_sql and run later as one
                // transaction, so either both are stored or neither is.
                ls_sql = ForestJson.to_sql(loxd, "adjust_fath", "", "corpid,id,busdate,operator,recdate,moreitem,remark,organ_code,bill_type");
                sb_sql.AppendLine(ls_sql);
                // A line is made for each item whose price or member price differs between
                // department ls_source and department ls_source2. The old values fall back to the
                // commodity record when the department value is null or not positive, and the new
                // values come from ls_source2.
                ls_sql = string.Format(@"insert into adjust_chi(corpid,id,code,barcode,costprice,price,memprice,price_old,price_new,memp_old,memp_new,provider,kd,tick)
	select
		'{0}' as corpid,
		'{1}' as id,
		sell_data.code,
		(case when length(commodity.main_barcode)<16 then commodity.main_barcode else '' end) as barcode,
		(case when ifnull(sell_data.costprice,0)<=0 then commodity.costprice else sell_data.costprice end) as costprice,
		(case when ifnull(sell_data.price,0)<=0 then commodity.price else sell_data.price end) as price,
		(case when ifnull(sell_data.memprice,0)<=0 then commodity.memprice else sell_data.memprice end) as memprice,
		(case when ifnull(sell_data.price,0)<=0 then commodity.price else sell_data.price end) as price_old,
		s1.price as price_new,
		(case when ifnull(sell_data.memprice,0)<=0 then commodity.memprice else sell_data.memprice end) as memp_old,
		s1.memprice as memp_new,
		(case when ifnull(sell_data.provider,'')='' then commodity.provider else sell_data.provider end) as provider,
		uuid() as kd,
		100 as tick
	from sell_data,commodity,sell_data s1
	where sell_data.depart='{3}'
		and sell_data.code=commodity.code
		and s1.depart='{4}'
		and s1.code=sell_data.code
		and (sell_data.price<>s1.price or sell_data.memprice<>s1.memprice);", SYS.corpid, ls_billid, ls_organ, ls_source, ls_source2);
                sb_sql.AppendLine(ls_sql);
                u_infobox.setinfo("正在商品调价单...");
                try
                {
                    // On success the new bill is opened, filtered by its id. The info box is
                    // cleared in finally on every path.
                    if (!zg.ExecuteSQLTransaction(sb_sql.ToString()))
                    {
                        MsgBox.ShowError(zg.ErrorMessage);
                        return;
                    }
                    else
                    {
                        ls_comp = string.Format(" and adjust_fath.id='{0}' ", ls_billid);
                        this.OpenChildWindow("w_bill_msadjust", "M", "商品售价调整单", ls_comp);
                    }
                }
                finally
                {
                    u_infobox.setinfo("");
                }
            }
            else if (ls_sender == "同步门店进价" || ls_sender == "同步门店进价x")
            {
                u_infobox.setinfo("正在同步进价...");
                try
                {
                    // Selects head-office provider prices (empty organ) that differ from the
                    // source department's organ price for the same code, provider and contract id.
                    // Prices the target organ already holds at that value are left out.
                    ls_sql = string.Format(@"select 
								p1.id,
								p1.provider,
								p1.code,
								p2.costprice
							from provider_price p1,provider_price p2
							where p1.organ=''
								and p2.organ=(select organ from sys_depart where code='{0}')
								and p1.code=p2.code
								and p1.provider=p2.provider
								and p1.id=p2.id
								and p1.costprice<>p2.costprice
								and not exists(select 1 from provider_price p3 where p3.code=p2.code and p3.provider=p2.provider and p3.id=p2.id and p3.organ='{1}' and p3.costprice=p2.costprice)", ls_source2, ls_organ);
                    list = zg.GetSQLJSon(ls_sql) as List<xdic>;
                    // Each distinct (contract id, provider) pair becomes one price-adjustment
                    // bill.
                    var groups = list.GroupBy(row => new Tuple<string, string>(row.GetString("id"), row.GetString("provider")));
                    foreach (var group in groups)
                    {
                        //计算得到进价单单号
                        if (ls_billid == string.Empty)
                        {
                            ls_billname = "bill_044";
                            ls_fuhao = SYS.organ_code.Substring(2) + g.xapi.left(Program.GetSystemConfig(ls_billname, "message", ""), 2);
                            ls_billid = zg.GetServerBillid(SYS.corpid, ls_billname, ls_fuhao);
                        }
                        else
                        {
                            // Only the first bill id comes from the server. Later ones add 1 to
                            // the last six digits and keep the first four characters, so
                            // XY01000123 becomes XY01000124.
                            ls_billid = ls_billid.Substring(0, 4) + (int.Parse(xapi.right(ls_billid, 6)) + 1).ToString("D6");
                        }
                        //构建进价单表头
                        loxd = new xdic();
                        loxd.Add("corpid", SYS.corpid);
                        loxd.Add("id", ls_billid);
                        loxd.Add("contractid", group.Key.Item1);
                        loxd.Add("provider", group.Key.Item2);
                        loxd.Add("organ", "");
                        loxd.Add("type", "所有进价");
                        loxd.Add("busdate", System.DateTime.Today);
                        loxd.Add("moreitem", ","+ls_organ+",");
                        loxd.Add("operator", op_name);
                        loxd.Add("recdate", System.DateTime.Now);
                        loxd.Add("bill_type", "进价调整单");
                        loxd.Add("organ_code", SYS.organ_code);
                        loxd.Add("remark", "同步" + ls_source2 + "门店进价自动生成!");
                        // Builds a quoted id list with a trailing comma, such as 'A','B',. The
                        // empty literal appended after the loop closes it.
                        ls_comp = ls_comp + "'" + ls_billid + "',";
                        List<xdic> list2 = list.FindAll(row => row.GetString("id") == group.Key.Item1 && row.GetString("provider") == group.Key.Item2);
                        //构建进价单表体
                        foreach (xdic lo in list2)
                        {
                            // The queried rows are reshaped in place into bill lines. Their id
                            // becomes the bill id, since the contract id is already kept in the
                            // header, and the source price becomes cost_new.
                            lo["corpid"] = SYS.corpid;
                            lo["id"] = ls_billid;
                            lo["cost_new"] = lo["costprice"] ;
                            lo["kd"] = base_function.GenerateGUID();
                            lo["tick"] = 100;
                        }
                        ls_sql = ForestJson.to_sql(loxd, "adjust_fath" ,"" ,"corpid,id,contractid,provider,type,busdate,moreitem,operator,recdate,bill_type,organ_code,remark");
                        sb_sql.AppendLine(ls_sql);
                        ls_sql = ForestJson.to_sql(list2, "adjust_chi" ,"" ,"corpid,id,code,cost_new,kd,tick");
                        sb_sql.AppendLine(ls_sql);
                        // The remaining line fields are filled from commodity first. cost_old is
                        // then overwritten with the target organ's provider price for the
                        // contract, wherever one exists.
                        ls_sql = string.Format(@"update adjust_chi inner join commodity on commodity.code=adjust_chi.code
								set adjust_chi.costprice=commodity.costprice,adjust_chi.price=commodity.price,adjust_chi.memprice=commodity.memprice,adjust_chi.cost_old=commodity.costprice,
									adjust_chi.barcode=ifnull(commodity.main_barcode,'')
							where adjust_chi.id='{0}';", ls_billid, ls_organ);
                        sb_sql.AppendLine(ls_sql);
                        ls_sql = string.Format(@"update adjust_chi inner join provider_price on provider_price.id='{2}' and provider_price.code=adjust_chi.code and provider_price.organ='{1}'
								set adjust_chi.cost_old=provider_price.costprice
							where adjust_chi.id='{0}';", ls_billid, ls_organ, group.Key.Item1);
                        sb_sql.AppendLine(ls_sql);
                    }
                    // Nothing was appended when the query found no differing prices, so the method
                    // returns without running an empty transaction.
                    if (sb_sql.Length < 10)
                        return;
                    if (!zg.ExecuteSQLTransaction(sb_sql.ToString()))
                    {
                        MsgBox.ShowError(zg.ErrorMessage);
                        return;
                    }
                    else
                    {
                        ls_comp = ls_comp + "''";
                        ls_comp = string.Format(" and adjust_fath.id in ({0}) ", ls_comp);
                        this.OpenChildWindow("w_bill_adjustcost", "M", "商品售价调整单", ls_comp);
                    }
                }
                finally
                {
                    u_infobox.setinfo("");
                }
            }
            else
            {
                // Copies the source department's sell_data rows into the target department under
                // the current organ. Codes the organ already has are skipped, so repeating the
                // copy adds no duplicates.
                ls_sql = string.Format(@"insert into sell_data(corpid,organ,depart,code,price,memprice,style,modiprice,ordersite,COEFFICIENT,MIN_STOCK,MAX_STOCK,kd)
							select
								sell_data.corpid,
								'{0}' as organ,
								'{1}' as depart,
								sell_data.code,
								sell_data.price,
								sell_data.memprice,
								sell_data.style,
								sell_data.modiprice,
								sell_data.ordersite,
								sell_data.COEFFICIENT,
								sell_data.MIN_STOCK,
								sell_data.MAX_STOCK,
								uuid()
							from sell_data where depart='{2}'
								and not exists(select 1 from sell_data s1 where s1.code=sell_data.code and s1.organ='{0}')",ls_organ,ls_target,ls_source2);
                u_infobox.setinfo("正在继承" + ls_source2 + "部门资料...");
                try
                {
                    if (!zg.ExecuteSQLTransaction(ls_sql))
                    {
                        MsgBox.ShowError(zg.ErrorMessage);
                        return;
                    }
                    else
                    {
                        MsgBox.Show("门店部门商品资料继承成功!");
                    }
                }
                finally
                {
                    u_infobox.setinfo("");
                }
            }
        }
        #endregion
		#endregion
	}
}
