/*
 * Commodity data sheet built on the shop datum base window. A list (dw_tree) and a one-record card
 * (dw_1) share the same rows, with a barcode DataWindow (dw_2) docked beneath the card.
 * Initialization names the query window and the DataWindow objects, lays out the panes, and starts
 * the card with one inserted row. The other overrides narrow queries by provider and hide price
 * columns for one organ code.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jalmevik;
using Jalmevik.Forest;
using g;


namespace Jalmevik.Forest.Tiger
{
	public class w_shop_datum_commodity : Jalmevik.Forest.Tiger.w_basic_shop_datum
	{
	    /// <summary>
	    /// 必需的设计器变量。
	    /// </summary>
	    private System.ComponentModel.IContainer components = null;

        public w_shop_datum_commodity()
        {
         // Appended to the base list of menu items to remove, so the m_savexls item is dropped for
         // this sheet.
         RemoveMenuItems+=",m_savexls," ;
        }

        public override void ue_initializtion( )
        {
	   	  // Set before the base call, so anything the base initialization does with the query
	   	  // window name already sees this one.
	   	  base.is_query_window = "dw_shop_commodity_query";	   	  
	   	  base.ue_initializtion( );
	      this.dw_1.DataWindowObject = "dw_datum_commodity_card";
	      this.dw_tree.DataWindowObject = "dw_card_commodity_list" ;
		  this.dw_2.Visible = true;
	      this.dw_2.DataWindowObject = "dw_datum_comm_barcode";
	      // After ShareData the card and the list use one row buffer, so a row picked in the list
	      // is the same row edited on the card.
	      this.dw_1.ShareData(this.dw_tree);

	      // The barcodes along the bottom of the sheet, the card filling what they leave.
	      this.dw_2.BringToFront();
   		  dw_2.Width=210 ;
		  dw_2.Height=100 ;
		  dw_2.Dock=DockStyle.Bottom ;
		  dw_1.Dock=DockStyle.Fill ;
          base.DataWindowClearDate="YES";	      
	      int ll_row=0;
	      // InsertRow(0) appends a blank row, so the card opens ready for entry rather than empty.
	      ll_row=dw_1.InsertRow(0);
           
        }
        		
	  public override string AddProviderToQuery(string ls_sql,string ls_provider_list)
	  {
           // The provider list is inserted as given, so it must already be a comma-separated SQL
           // list. For example, 'P1','P2' adds " and commodity.provider in ('P1','P2')" to the
           // query.
           ls_sql=base_function.gf_add_where_union(ls_sql," and commodity.provider in (" +ls_provider_list+ ")",0);
		   return  ls_sql;
	  }
	  
	public override void ue_sharedata() {
		base.ue_sharedata();
		// Hiding and reshowing the card, then raising it, docks it last: it fills what the
		// barcodes leave.
		this.dw_1.Visible = false;
		this.dw_2.Visible = true;
		this.dw_1.Visible = true;
		dw_1.BringToFront();
	}
	public override bool SetColumnVisible(IForestConnection zg1, string as_organ_code) {

		// Only this organ code hides the price and member price columns on the card. Every other
		// code leaves them as they are, and the method returns true either way.
		if (as_organ_code == "601901") {
			// Redraw is turned off around the two Modify calls so the card repaints once.
			this.dw_1.SetRedrawOff();
			this.dw_1.Modify("price.visible=0");
			this.dw_1.Modify("memprice.visible=0");
			this.dw_1.SetRedrawOn();
		}

		return true;
	}
	public override void ModifyDefaultQueryData(xdic qs) {
		qs = new xdic();
	}
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
	   System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Jalmevik.Forest.Tiger.w_shop_datum_commodity));
	   this.SuspendLayout();
	   // dw_tree
	   this.dw_tree.ControlBox = true;
	   this.dw_tree.DataWindowObject = "";
	   this.dw_tree.Dock = System.Windows.Forms.DockStyle.@Fill;
	   this.dw_tree.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_tree.Icon")));
	   this.dw_tree.LibraryList = "shopdwo.dll";
	   this.dw_tree.Location = new System.Drawing.Point(0, 0);
	   this.dw_tree.MaximizeBox = true;
	   this.dw_tree.MinimizeBox = true;
	   this.dw_tree.Name = "dw_tree";
	   this.dw_tree.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Vertical;
	   this.dw_tree.Size = new System.Drawing.Size(266, 508);
	   this.dw_tree.TabIndex = 0;
	   this.dw_tree.Text = "浏览";
	   this.dw_tree.TitleBar = true;
	   // dw_1
	   this.dw_1.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.FixedSingle;
	   this.dw_1.DataWindowObject = "dw_datum_commodity_card";
	   this.dw_1.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_1.Icon")));
	   this.dw_1.LibraryList = "shopdwo.dll";
	   this.dw_1.Location = new System.Drawing.Point(5, 44);
	   this.dw_1.Name = "dw_1";
	   this.dw_1.Size = new System.Drawing.Size(676, 459);
	   this.dw_1.TabIndex = 10;
	   // dw_excel
	   this.dw_excel.DataWindowObject = "";
	   this.dw_excel.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_excel.Icon")));
	   this.dw_excel.LibraryList = "shopdwo.dll";
	   this.dw_excel.Location = new System.Drawing.Point(178, 377);
	   this.dw_excel.Name = "dw_excel";
	   this.dw_excel.Size = new System.Drawing.Size(51, 23);
	   this.dw_excel.TabIndex = 15;
	   this.dw_excel.Text = "n_dwobject1";
	   this.dw_excel.Visible = false;
	   // dw_4
	   this.dw_4.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.None;
	   this.dw_4.DataWindowObject = "";
	   this.dw_4.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_4.Icon")));
	   this.dw_4.LibraryList = "shopdwo.dll";
	   this.dw_4.Location = new System.Drawing.Point(0, 0);
	   this.dw_4.Name = "dw_4";
	   this.dw_4.Size = new System.Drawing.Size(0, 0);
	   this.dw_4.TabIndex = 14;
	   this.dw_4.Text = "n_dwobject1";
	   this.dw_4.Visible = false;
	   // dw_3
	   this.dw_3.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.None;
	   this.dw_3.DataWindowObject = "";
	   this.dw_3.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_3.Icon")));
	   this.dw_3.LibraryList = "shopdwo.dll";
	   this.dw_3.Location = new System.Drawing.Point(17, 406);
	   this.dw_3.Name = "dw_3";
	   this.dw_3.Size = new System.Drawing.Size(75, 23);
	   this.dw_3.TabIndex = 13;
	   this.dw_3.Text = "n_dwobject1";
	   this.dw_3.Visible = false;
	   // dw_2
	   this.dw_2.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.None;
	   this.dw_2.DataWindowObject = "";
	   this.dw_2.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_2.Icon")));
	   this.dw_2.LibraryList = "shopdwo.dll";
	   this.dw_2.Location = new System.Drawing.Point(321, 0);
	   this.dw_2.Name = "dw_2";
	   this.dw_2.Size = new System.Drawing.Size(198, 121);
	   this.dw_2.TabIndex = 12;
	   this.dw_2.Text = "n_dwobject1";
	   this.dw_2.Visible = false;
	   this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
	   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	   this.ClientSize = new System.Drawing.Size(951, 508);
	   this.Name = "w_datum_commodity";
	   this.Text = "w_datum_commodity";
	   this.ResumeLayout(false);
        }
		#endregion
	}
}
