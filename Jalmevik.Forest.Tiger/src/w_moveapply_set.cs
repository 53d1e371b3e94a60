/*
 * Two modal dialogs let the user spread the stock of a received bill across several departments,
 * and a class of plain fields sits beside them. w_moveapply_batch drives the flow. Double-clicking
 * its header DataWindow opens w_moveapply_set to tick target departments, or
 * w_basic_multiple_choose to tick bills, and the comma-joined picks are written back into the
 * header. Retrieving then pairs each stock line of the chosen bill with each ticked department in
 * the detail DataWindow. Confirming passes the ticked detail rows to the owner form's
 * ExecJsonImport by reflection. The dialogs exchange data through Form.Tag as an xdic whose "list"
 * holds rows carrying an ifchoosed flag.
 */
using System;
using System.Web;
using System.Text;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using Sybase.DataWindow;
using System.Data.Odbc;
using g;
using Jalmevik;


namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Holds public fields only: each string defaults to an empty string and data starts null.
	/// </summary>
	public class str_treasurer
	{
		public string code = string.Empty;
		public string name = string.Empty;
		public string dwobject = string.Empty;
		public string FindSQL = string.Empty;
		public string as_where = string.Empty;
		public object data = null;
		
		public str_treasurer()
		{			
		}
	}
	
	/// <summary>
	/// Pick-list dialog. Before ShowDialog the caller sets dwobject and puts an xdic with a "list"
	/// of rows into Tag. On OK, Tag is replaced by an xdic holding the combo text as "type" and
	/// every row as "list", ticked or not.
	/// </summary>
	public class w_moveapply_set : wpfc_w_master
	{
		private Panel panel1;
		private Panel panel2;
		private Button cmbSelectNone;
		private Button cmbSelectAll;
		private Button cmbCancel;
		private Button cmbEnter;
		private Label label1;
		private ComboBox comboBox1;
		private n_dwobject dw_1;
        /// <summary>
        /// Name of the DataWindow object bound to dw_1 in OnLoad, so it must be set before the form
        /// loads.
        /// </summary>
        public String dwobject = string.Empty;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
				
		public w_moveapply_set()
		{
			InitializeComponent();
			
			this.cmbEnter.Click += new System.EventHandler(this.cmbEnter_Click);
			this.cmbCancel.Click += new System.EventHandler(this.cmbCancel_Click);
			this.cmbSelectAll.Click += new System.EventHandler(cmbSelectAll_Click);
			this.cmbSelectNone.Click += new System.EventHandler(cmbSelectNone_Click);
		}
				
		protected override void OnLoad(EventArgs e)
		{			
			// Input arrives through Tag; if Tag is not an xdic, or its "list" is not enumerable,
			// the grid simply starts empty.
			xdic rs = this.Tag as xdic;
			
			base.OnLoad(e);						
			
			// LibraryList is assigned ahead of DataWindowObject, which is looked up in those
			// libraries.
			this.dw_1.LibraryList = is_LibraryList;
			this.dw_1.DataWindowObject = this.dwobject;					
			
			if((rs != null) && (rs["list"] is System.Collections.IEnumerable))
			{
				this.dw_1.ImportJson(rs["list"]);				
			}
			
			// The combo gets a single choice at load; whatever its Text holds at confirmation,
			// chosen or typed, goes back as "type".
			this.comboBox1.Items.Add("手工录入");
		}
		
		/// <summary>
		/// All rows are exported regardless of their tick, so the caller must filter on ifchoosed
		/// itself, as the department handler in w_moveapply_batch does.
		/// </summary>
		void cmbEnter_Click(object sender, System.EventArgs e)
		{						
			xdic rs = new xdic();
			
			rs["type"] = this.comboBox1.Text;
			rs["list"] = this.dw_1.ExportJson(1,this.dw_1.RowCount,"","");
			
			this.Tag = rs;
			
			this.DialogResult = DialogResult.OK;
		}
		
		void cmbCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}
		
		/// <summary>
		/// Ticks every row, and does nothing for DataWindow objects without an ifchoosed column;
		/// rows are 1-based, so the loop runs from 1 to RowCount.
		/// </summary>
		void cmbSelectAll_Click(object sender, System.EventArgs e)
		{
			if(!this.dw_1.DataWindowColumnExists("ifchoosed")) return;
			
			for(int i=1;i<=this.dw_1.RowCount;i++)
			{
				this.dw_1.SetItemDouble(i,"ifchoosed",1);				
			}
		}
		
		/// <summary>
		/// Clears the tick on every row, using the same column check and 1-based loop as select
		/// all.
		/// </summary>
		void cmbSelectNone_Click(object sender, System.EventArgs e)
		{
			if(!this.dw_1.DataWindowColumnExists("ifchoosed")) return;
			
			for(int i=1;i<=this.dw_1.RowCount;i++)
			{
				this.dw_1.SetItemDouble(i,"ifchoosed",0);
			}
		}
				
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Designer generated code
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.cmbEnter = new System.Windows.Forms.Button();
			this.cmbCancel = new System.Windows.Forms.Button();
			this.cmbSelectAll = new System.Windows.Forms.Button();
			this.cmbSelectNone = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.dw_1 = new n_dwobject();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.cmbSelectNone);
			this.panel1.Controls.Add(this.cmbSelectAll);
			this.panel1.Controls.Add(this.cmbCancel);
			this.panel1.Controls.Add(this.cmbEnter);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel1.Location = new System.Drawing.Point(396, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(86, 247);
			this.panel1.TabIndex = 0;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.label1);
			this.panel2.Controls.Add(this.comboBox1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(5, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(391, 37);
			this.panel2.TabIndex = 1;
			// 
			// comboBox1
			// 
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point(74, 9);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(177, 20);
			this.comboBox1.TabIndex = 0;
			// 
			// cmbEnter
			// 
			this.cmbEnter.Location = new System.Drawing.Point(6, 20);
			this.cmbEnter.Name = "cmbEnter";
			this.cmbEnter.Size = new System.Drawing.Size(75, 23);
			this.cmbEnter.TabIndex = 0;
			this.cmbEnter.Text = "(&Q)确定";
			this.cmbEnter.UseVisualStyleBackColor = true;
			// 
			// cmbCancel
			// 
			this.cmbCancel.Location = new System.Drawing.Point(6, 59);
			this.cmbCancel.Name = "cmbCancel";
			this.cmbCancel.Size = new System.Drawing.Size(75, 23);
			this.cmbCancel.TabIndex = 1;
			this.cmbCancel.Text = "(&C)取消";
			this.cmbCancel.UseVisualStyleBackColor = true;
			// 
			// cmbSelectAll
			// 
			this.cmbSelectAll.Location = new System.Drawing.Point(6, 98);
			this.cmbSelectAll.Name = "cmbSelectAll";
			this.cmbSelectAll.Size = new System.Drawing.Size(75, 23);
			this.cmbSelectAll.TabIndex = 2;
			this.cmbSelectAll.Text = "全选";
			this.cmbSelectAll.UseVisualStyleBackColor = true;
			// 
			// cmbSelectNone
			// 
			this.cmbSelectNone.Location = new System.Drawing.Point(6, 132);
			this.cmbSelectNone.Name = "cmbSelectNone";
			this.cmbSelectNone.Size = new System.Drawing.Size(75, 23);
			this.cmbSelectNone.TabIndex = 3;
			this.cmbSelectNone.Text = "全否";
			this.cmbSelectNone.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(14, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(59, 12);
			this.label1.TabIndex = 1;
			this.label1.Text = "分货方式:";
			// 
			// dw_1
			// 
			this.dw_1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dw_1.Location = new System.Drawing.Point(5, 37);
			this.dw_1.Name = "dw_1";
			this.dw_1.Size = new System.Drawing.Size(391, 210);
			this.dw_1.TabIndex = 2;
			this.dw_1.Text = "button1";
			this.dw_1.ScrollBars = global::Sybase.DataWindow.DataWindowScrollBars.Vertical;
			// 
			// w_moveapply_set
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(487, 252);
			this.Controls.Add(this.dw_1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "w_moveapply_set";
			this.Padding = new System.Windows.Forms.Padding(5, 0, 5, 5);
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "设置分货方式及参数";
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);

		}		
		#endregion
	}
	
	public class w_moveapply_batch : wpfc_w_response
	{
		private Panel panelTop;
		private n_dwobject dw_2;
		private n_dwobject dw_1;
		private Panel panel1;
		/// <summary>
		/// Caller's context, taken from Tag at load; its organ_code, export and id keys feed the
		/// queries and the new detail rows.
		/// </summary>
		private g.xdic data = null;
		/// <summary>
		/// Department rows with their ifchoosed flags. The first department pick fills it, and each
		/// confirmed pick replaces it, so later openings show the earlier ticks.
		/// </summary>
		private List<g.xdic> cfg = null;
		private Button cmbCancel;
		private Button cmbEnter;
		/// <summary>
		/// Distribution mode picked from the right-click menu, 手工录入 or 比例分货; it is passed as the
		/// checked item when the menu opens.
		/// </summary>
		private string ProcFS = string.Empty;
		private Button cmbRetrieve;
		/// <summary>
		/// Accumulates every detail row sent to the owner across all confirmations; it is public so
		/// the caller can read it after the dialog closes.
		/// </summary>
		public List<g.xdic> bf = new List<g.xdic>();
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		public w_moveapply_batch()
		{
			InitializeComponent();
			
			this.cmbCancel.Click += new System.EventHandler(this.cmbCancel_Click);
			
			this.dw_1.DoubleClick += new System.EventHandler(this.dw_1_DoubleClick);
			this.cmbRetrieve.Click += new System.EventHandler(this.cmbRetrieve_Click);
			this.cmbEnter.Click += new System.EventHandler(this.cmbEnter_Click);
			
		}
		
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);			
						
			// The quick-menu panel offering the two modes is added to the top bar but left hidden.
			Panel tsp = CreateQuickMenuPanel("手工录入,比例分货",true,ProcFS);
			this.panelTop.Controls.Add(tsp);
			tsp.SendToBack();
			tsp.Dock = DockStyle.Right;
			tsp.Padding = new Padding(0,20,0,0);
			tsp.Visible = false;
			
			this.dw_1.LibraryList = is_LibraryList;
			this.dw_1.DataWindowObject = "dw_moveapply_batch";
			// Each grid starts with one empty row, so the handlers always have a row 1 for the
			// header's id and depart fields.
			this.dw_1.InsertRow(0);
						
			this.dw_2.ScrollBars = global::Sybase.DataWindow.DataWindowScrollBars.Vertical;
			this.dw_2.LibraryList = is_LibraryList;
			this.dw_2.DataWindowObject = "dw_moveapply_detail";
			this.dw_2.InsertRow(0);
			
			data = this.Tag as g.xdic;	

			base.DataWindowChildLoadInfo(null,new List<n_dwobject>{this.dw_1,this.dw_2},"","local","NO","no");			
		}
		
		/// <summary>
		/// Prepares a value for a single-quoted SQL literal: each backslash is doubled, then each
		/// single quote is doubled, so a'b\c becomes a''b\\c; null is returned unchanged.
		/// </summary>
		private static string SqlText(string value)
		{
			if(value == null) return value;
			
			return value.Replace("\\","\\\\").Replace("'","''");
		}
		
		void cmbCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}
		
		/// <summary>
		/// The DataWindow object under the mouse decides which picker opens; any name other than
		/// depart or id does nothing.
		/// </summary>
		void dw_1_DoubleClick(object sender, System.EventArgs e)
		{
			string colname = string.Empty;
			string sql = string.Empty;
			List<g.xdic> lista = new List<g.xdic>();
			w_basic_multiple_choose f1 = null;
			w_moveapply_set form = null;
			g.xdic rs = new g.xdic();
			string departs = string.Empty;
			string ids = string.Empty;
			object ojson = null;
			
			colname = this.dw_1.ObjectUnderMouse.Gob.Name;
			
			if(colname == string.Empty) return;

			switch(colname)
			{
				case "depart":
					// Candidate departments exclude the caller's own organ_code and keep only rows
					// with state 正常 and grade 是; each name is shown as [code]name.
					sql = string.Format(@"select code,concat('[',code,']',name) as name from sys_depart where organ_code<>'{0}' and state='正常' and grade='是'",SqlText(data.GetString("organ_code")));
					
					// Queried only once; after that, cfg holds the list returned by the last
					// confirmed pick, ticks included.
					if(cfg==null) cfg = this.zg.GetSQLJSon(sql) as List<g.xdic>;
					
					rs["list"] = cfg;
					
					form = new w_moveapply_set();
					form.is_LibraryList = this.is_LibraryList;
					form.dwobject = "dw_depart_choose";
					form.Tag = rs;
					
					if(form.ShowDialog() == DialogResult.OK)
					{
						rs = form.Tag as g.xdic;
						
						// If the dialog returns OK but no xdic, the header is left as it was.
						if(rs == null) return;
						
						lista = rs["list"] as List<g.xdic>;
						
						// Keeps the rows whose ifchoosed equals 1 and joins their codes; for
						// example, A ticked, B unticked and C ticked give "A,C".
						departs = string.Join(",",lista.FindAll(row1 =>(row1.GetDecimal("ifchoosed")==Decimal.One)).Select(row2=>row2.GetString("code")).ToArray());
						
						this.dw_1.SetItemString(1,"depart",departs);
						
						cfg = lista;
					}
					break;
				// Bill picker: lists verified bills of the four listed types that have stock rows
				// in the caller's export department, skipping bills named in the appid of an
				// unverified billapply_fath. Bills whose targetid matches organ_code come first,
				// then the newest busdate, up to 100 rows; state is 1 for the three receiving
				// types and -1 for the others.
				case "id":
					////选择批次
					sql = string.Format(@"SELECT 
	0 as ifchoosed,
	billdata_fath.busdate as busdate,   
	billdata_fath.id,   
	billdata_fath.provider,   
	billdata_fath.contractid,    
	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then billdata_fath.import else billdata_fath.export end) as depart ,
	bc.amount as amount,
	bc.sum_cost as sum_cost,
	bc.sum_price as sum_price,
	billdata_fath.operator,     
	billdata_fath.verifier,   
	billdata_fath.treasurer,  
	billdata_fath.recdate,    
	billdata_fath.ver_date,  
	billdata_fath.tre_date,
	billdata_fath.jyfs,  
	billdata_fath.remark,   
	billdata_fath.acctype,   
	billdata_fath.organ_code,   
	billdata_fath.bill_type  ,
	0 as sum_paid,
	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then 1 else -1 end) as state,
	sum(cur_stock.amount) as stock_amou,
	sum(cur_stock.sum_cost) as stock_cost,
	billdata_fath.targetid
FROM cur_stock,billdata_fath inner join (select corpid,id,sum(amount) as amount,sum(amount*costprice) as sum_cost,sum(amount*price) as sum_price from billdata_chi group by corpid,id) as bc
	on bc.id=billdata_fath.id and bc.corpid=billdata_fath.corpid
where 
	billdata_fath.busdate>=date_add(now(),interval -3000 month)
	and cur_stock.acceptid=billdata_fath.id
	and cur_stock.corpid=billdata_fath.corpid
	and cur_stock.depart='{1}'
	and billdata_fath.bill_type in ('商品验收单','商品退货单','通讯类验收单','赠品入库单')
	and billdata_fath.verifier is not null
	and billdata_fath.verifier<>''
	and not exists(select 1 from billapply_fath where (billapply_fath.verifier is null or billapply_fath.verifier='') and billapply_fath.appid like concat('%',billdata_fath.id,'%'))
group by 
	billdata_fath.busdate,   
	billdata_fath.id,   
	billdata_fath.provider,   
	billdata_fath.contractid,    
	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then billdata_fath.import else billdata_fath.export end),
	bc.amount,
	bc.sum_cost,
	bc.sum_price,
	billdata_fath.operator,     
	billdata_fath.verifier,   
	billdata_fath.treasurer,  
	billdata_fath.recdate,    
	billdata_fath.ver_date,  
	billdata_fath.tre_date,
	billdata_fath.jyfs,  
	billdata_fath.remark,   
	billdata_fath.acctype,   
	billdata_fath.organ_code,   
	billdata_fath.bill_type  ,
	(case when billdata_fath.bill_type in ('商品验收单','通讯类验收单','赠品入库单') then 1 else -1 end),
	billdata_fath.targetid
order by
	(case when billdata_fath.targetid='{2}' then 0 else 1 end) asc,billdata_fath.busdate desc
limit 100
",SqlText(data.GetString("organ_code")),SqlText(data.GetString("export")),SqlText(data.GetString("organ_code")));
					
					lista = this.zg.GetSQLJSon(sql) as List<g.xdic>;
					
					f1 = new w_basic_multiple_choose();
					f1.is_LibraryList = this.is_LibraryList;
					f1.dataobject = "dw_acceptid_choose";
					f1.Tag = lista;
					
					// Cancelling leaves the id field as it was.
					if(f1.ShowDialog() != DialogResult.OK) return;

					ojson = f1.Tag;
					
					// The picker may return a ready id string or the row list; from a list, the
					// ids of rows with ifchoosed 1 are comma-joined, and any other result writes
					// an empty id.
					if(ojson is string)
					{
						ids = ojson as string;
					}
					else if(ojson is List<g.xdic>)
					{
						List<g.xdic> lista1 = ojson as List<g.xdic>;
						
						ids = string.Join(",",lista1.FindAll(row =>(row.GetInt32("ifchoosed")==1)).Select(row2=>row2.GetString("id")).ToArray());
					}
					
					this.dw_1.SetItemString(1,"id",ids);
					break;
			}
		}
		
		/// <summary>
		/// Builds the detail rows by pairing each stock line of the chosen bill in the export
		/// department with each ticked department in cfg; for example, 3 lines and 2 departments
		/// give 6 rows. The header's depart text is only checked for being non-empty, while the
		/// targets come from cfg, which is set only once the department picker has been used.
		/// </summary>
		void cmbRetrieve_Click(object sender, System.EventArgs e)
		{
			string acceptid = string.Empty;
			string depart = string.Empty;
			// This local variable, not the field set from the menu, picks the branch below, and it
			// is fixed to 手工录入.
			string ProcFS = string.Empty;
			string sql = string.Empty;
			List<g.xdic> beforelist = new List<g.xdic>();
			List<g.xdic> afterlist = new List<g.xdic>();
			List<g.xdic> added = new List<g.xdic>();
			
			// Both header fields must be non-empty; otherwise nothing is retrieved and dw_2 keeps
			// its current rows.
			if(this.dw_1.RowCount <=0 ) return;
			
			acceptid = this.dw_1.IsItemNull(1,"id") ? string.Empty : this.dw_1.GetItemString(1,"id");
			depart = this.dw_1.IsItemNull(1,"depart") ? string.Empty : this.dw_1.GetItemString(1,"depart");
			
			if(acceptid == string.Empty) return;
			
			if(depart == string.Empty) return;
			
			ProcFS = "手工录入";
			
			// stock_amou and amount both start as the summed stock amount, with one row per
			// commodity, make date and valid date.
			sql = string.Format(@"select 
						cur_stock.depart,
						cur_stock.code,
						commodity.main_barcode as barcode,
						commodity.name,
						commodity.spec,
						commodity.sort,
						commodity.unit,
						commodity.costprice,
						commodity.price,
						commodity.memprice,
						commodity.provider,
						sum(cur_stock.amount) as stock_amou,
						sum(cur_stock.amount) as amount,
						sum(cur_stock.sum_cost) as sum_cost,
						cur_stock.makedate,
						cur_stock.validate
					from cur_stock,commodity
					where cur_stock.depart='{0}'
						and cur_stock.acceptid='{1}'
						and commodity.code=cur_stock.code
					group by
						cur_stock.depart,
						cur_stock.code,
						commodity.main_barcode,
						commodity.name,
						commodity.spec,
						commodity.sort,
						commodity.unit,
						commodity.costprice,
						commodity.price,
						commodity.memprice,
						commodity.provider,
						cur_stock.makedate,
						cur_stock.validate",SqlText(data.GetString("export")),SqlText(acceptid));
			
			beforelist = zg.GetSQLJSon(sql) as List<g.xdic>;
			
			foreach(g.xdic rs in beforelist)
			{
				List<g.xdic> filted = this.cfg.FindAll(row1=>(row1.GetDecimal("ifchoosed")==Decimal.One));
				
				foreach(g.xdic row in filted)
				{
					if(row == null) continue;
					
					// Each target department gets a new clone of the stock row, stamped below with
					// corpid, the caller's id, the target code, a lowercase GUID in kd and tick
					// 100.
					g.xdic rs1 = ForestJson.Clone(rs);
					
					rs1["corpid"] = SYS.corpid;
					rs1["id"] = data["id"];
					rs1["depart"] = row.GetString("code");
					rs1["kd"] = base_function.GenerateGUID().ToLower();
					rs1["tick"] = 100;
					
					List<g.xdic> filted1 = added.FindAll(row1=>(row1.GetString("code")==rs1.GetString("code"))&&(row1.GetString("depart")==rs1.GetString("depart")));

					if((filted1 != null) && (filted1.Count > 0))
					{
						continue;
					}
					
					switch(ProcFS)
					{
						case "手工录入":
							// In manual entry each amount starts at 0 for the user to fill in;
							// under 比例分货 the stock amount is kept.
							rs1["amount"] = 0;
							break;
						case "比例分货":
							break;
					}
					
					afterlist.Add(rs1);
				}
			}
			
			// Earlier detail rows are discarded, and an empty result still leaves one blank row.
			this.dw_2.Reset();
			this.dw_2.ImportJson(afterlist);
			if(this.dw_2.RowCount <= 0 ) this.dw_2.InsertRow(0);
		}
		
		/// <summary>
		/// Sends the ticked detail rows to the owner and clears the grid without closing the
		/// dialog, so several batches can be sent in one session; with no Owner, nothing happens.
		/// </summary>
		void cmbEnter_Click(object sender, System.EventArgs e)
		{
			List<g.xdic> rs = this.dw_2.ExportJson(1,this.dw_2.RowCount,"ifchoosed=1","");
			
			if(this.Owner == null) return;

			Form f1 = this.Owner;

			if(f1 != null)
			{
				try
				{
					// The owner is searched by reflection for a public ExecJsonImport method,
					// which receives the list. If the method is missing, or the call throws, the
					// rows are still added to bf and the grid is cleared.
					MethodInfo mi1=f1.GetType().GetMethod("ExecJsonImport");
					
					if(mi1!=null) mi1.Invoke(f1,new object[]{rs});
				}
				catch
				{}
			}
			
			this.bf.AddRange(rs);
			
			this.dw_2.Reset();
		}
		
		public override void PictureBox1_Click(object sender, EventArgs e)
		{
			string wantmenus = string.Empty;
			g.xdic rs = null;

			if(! (sender is PictureBox)) return;
			
			if((sender as PictureBox).Tag==null) return;
			
			// A string Tag is used directly as the menu item list; an xdic Tag supplies MenuItems
			// and gets CheckedItems set to the current ProcFS, so the active mode shows as
			// checked.
			if((sender as PictureBox).Tag is string)
			{
				wantmenus = (sender as PictureBox).Tag as string;
			}
			else if((sender as PictureBox).Tag is xdic)
			{
				rs = (sender as PictureBox).Tag as xdic;
				wantmenus = rs?.GetString("MenuItems");
				rs["CheckedItems"] = ProcFS;
			}
			
			if(wantmenus == string.Empty) return;
			
			// A string list builds the menu on this form, while an xdic descriptor is passed
			// whole.
			if(rs == null) CreateRightMenu(this,wantmenus); else CreateRightMenu(rs,null);
		}
		
		/// <summary>
		/// The mode name comes from a plain string or the menu item's text; the two mode names
		/// update ProcFS, and anything else goes to the base handler.
		/// </summary>
		public override void RightMenuClicked(object sender, System.EventArgs e)
		{
			string rt = string.Empty;
			
			if(sender is string)          
	        {                                                  
		        rt = sender as string;                              
	        }                                                  
	                                                           
	        if(sender is ToolStripMenuItem)          
	        {                                             
		        rt = (sender as ToolStripMenuItem).Text;                     
	        }              
			
			switch(rt)
			{
				case "手工录入":
				case "比例分货":
					ProcFS = rt;
					break;
				default:
					base.RightMenuClicked(sender,e);
					break;
			}
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Designer generated code
		private void InitializeComponent()
		{
			this.panelTop = new System.Windows.Forms.Panel();
			this.dw_2 = new n_dwobject();
			this.dw_1 = new n_dwobject();
			this.panel1 = new System.Windows.Forms.Panel();
			this.cmbRetrieve = new System.Windows.Forms.Button();
			this.cmbEnter = new System.Windows.Forms.Button();
			this.cmbCancel = new System.Windows.Forms.Button();
			this.panelTop.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.panel1);
			this.panelTop.Controls.Add(this.dw_1);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(800, 51);
			this.panelTop.TabIndex = 0;
			this.panelTop.Padding = new System.Windows.Forms.Padding(16,0,16,0);
			// 
			// dw_2
			// 
			this.dw_2.Location = new System.Drawing.Point(0, 57);
			this.dw_2.Name = "dw_2";
			this.dw_2.Size = new System.Drawing.Size(684, 298);
			this.dw_2.TabIndex = 1;
			this.dw_2.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// dw_1
			// 
			this.dw_1.Dock = System.Windows.Forms.DockStyle.Left;
			this.dw_1.Location = new System.Drawing.Point(0, 0);
			this.dw_1.Name = "dw_1";
			this.dw_1.Size = new System.Drawing.Size(474, 51);
			this.dw_1.TabIndex = 0;
			this.dw_1.BorderStyle = global::Sybase.DataWindow.DataWindowBorderStyle.None;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.cmbCancel);
			this.panel1.Controls.Add(this.cmbEnter);
			this.panel1.Controls.Add(this.cmbRetrieve);
			this.panel1.Location = new System.Drawing.Point(489, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(284, 30);
			this.panel1.TabIndex = 1;
			this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
			// 
			// cmbRetrieve
			// 
			this.cmbRetrieve.Location = new System.Drawing.Point(13, 13);
			this.cmbRetrieve.Name = "cmbRetrieve";
			this.cmbRetrieve.Size = new System.Drawing.Size(75, 25);
			this.cmbRetrieve.TabIndex = 0;
			this.cmbRetrieve.Text = "辅助分货";
			this.cmbRetrieve.UseVisualStyleBackColor = true;
			// 
			// cmbEnter
			// 
			this.cmbEnter.Location = new System.Drawing.Point(99, 13);
			this.cmbEnter.Name = "cmbEnter";
			this.cmbEnter.Size = new System.Drawing.Size(75, 25);
			this.cmbEnter.TabIndex = 1;
			this.cmbEnter.Text = "(&Y)确定";
			this.cmbEnter.UseVisualStyleBackColor = true;
			// 
			// cmbCancel
			// 
			this.cmbCancel.Location = new System.Drawing.Point(184, 13);
			this.cmbCancel.Name = "cmbCancel";
			this.cmbCancel.Size = new System.Drawing.Size(75, 25);
			this.cmbCancel.TabIndex = 2;
			this.cmbCancel.Text = "(&C)取消";
			this.cmbCancel.UseVisualStyleBackColor = true;
			// 
			// w_moveapply_batch
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Controls.Add(this.dw_2);
			this.Controls.Add(this.panelTop);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "w_moveapply_batch";
			this.Text = "辅助分货(双击单据选择批次,双击部门选择分货门店)";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.Padding = new System.Windows.Forms.Padding(5,0,5,5);
			this.panelTop.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
