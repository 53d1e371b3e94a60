/*
 * A modal dialog for editing a list of single-digit group codes in the DataWindow dw_1. Before
 * showing it, the caller sets dwobject and puts the current list as JSON in Tag. OnLoad builds the
 * grid from these values. Edits to the code column are checked as they are made, and Add and
 * Delete always leave at least one row. Confirming writes the non-blank rows back to Tag and
 * closes with OK, while Cancel closes with Cancel.
 */
namespace Jalmevik.Forest.Tiger
{	
	///<summary>
	///电子称组号设置窗口
	///</summary>
	public class w_scale_zh:wpfc_w_response
	{
		private System.Windows.Forms.Button cmdQuery;
		private System.Windows.Forms.Button cmdCancel;
		private System.ComponentModel.IContainer components = null;
		public n_dwobject dw_1;
		/// <summary>
		/// Must be set before the form loads, because OnLoad assigns it as the DataWindow object.
		/// </summary>
		public string dwobject = string.Empty;
		private System.Windows.Forms.Button cmbDel;
		public System.Windows.Forms.Button cmbAdd;
		public w_scale_zh()
		{	
			// 该调用是 Windows 窗体设计器所必需的。
			InitializeComponent();
			// Handlers are attached only after InitializeComponent, since the buttons and dw_1 are
			// created there.
			cmdQuery.Click += new System.EventHandler(cmdQuery_Click);
			cmbAdd.Click += new System.EventHandler(cmbAdd_Click);
			cmbDel.Click += new System.EventHandler(cmbDel_Click);
			cmdCancel.Click += new System.EventHandler(cmdCancel_Click);
			dw_1.ItemChanged += new Sybase.DataWindow.ItemChangedEventHandler(dw_1_ItemChanged);
		}

		//打开
		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			dw_1.SetRedrawOff();
			dw_1.LibraryList = is_LibraryList;
			dw_1.DataWindowObject = dwobject;
			// Tag carries the group list as JSON, both in from the caller and back out on confirm.
			dw_1.ImportJson(this.Tag);
			// At least one row is kept so there is always a line to edit.
			if(dw_1.RowCount ==0) dw_1.InsertRow();
			dw_1.SetRedrawOn();
		}

		/// <summary>
		/// 校验电子称组号
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void dw_1_ItemChanged(object sender, Sybase.DataWindow.ItemChangedEventArgs e)
		{
			string ls_colname = e.ColumnName;
			string ls_data ;
			switch(ls_colname)
			{
				// Only the code column is validated; other columns are accepted as entered.
				case "code":
					ls_data = e.Data;
					// The dot check rejects decimal input that IsNumber would let through, so only
					// whole numbers reach the range check below.
					if(!base_function.IsNumber(ls_data) || (!(ls_data.IndexOf(".") <0)))
					{
						System.MsgBox.Show("电子称组号仅支持0-9的数字");
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject ;
					}
					else if(int.Parse(ls_data) > 9)
					{
						System.MsgBox.Show("电子称组号仅支持0-9的数字");
						e.Action = Sybase.DataWindow.ItemChangedAction.Reject ;
					}
					break ;
			}
			
		}
		private void cmdQuery_Click(object sender, System.EventArgs e)
		{
			dw_1.SetRedrawOff();
			// Blank rows are filtered out so only filled-in codes are exported; if none remain,
			// Tag keeps the JSON it was opened with.
			dw_1.SetFilter("(not isnull(code)) and code<>''");
			dw_1.Filter();
			if(dw_1.RowCount>0)
			   this.Tag = dw_1.ExportJson(1,dw_1.RowCount,"","");
			dw_1.SetRedrawOn();
			DialogResult = System.Windows.Forms.DialogResult.OK ;
		}

		private void cmbAdd_Click(object sender, System.EventArgs e)
		{
			int li_row = 0;
			string ls_find,ls_code;
			dw_1.SetRedrawOff();
			ls_find = "isnull(code) or code=''";
			// An existing blank row is reused before a new one is inserted, so repeated Add clicks
			// don't pile up empty rows.
			li_row=dw_1.FindRow(ls_find,1,	dw_1.RowCount) ;
			// FindRow gives 0 when no blank row exists, so a new row is inserted.
			if(li_row <=0)
			li_row = dw_1.InsertRow();
			// The next code is the highest code plus one, e.g. max "3" gives "4"; with no numeric
			// max it starts at 0.
			ls_code = dw_1.GetExpression("max(code)");
			int li_code =0;
			if(base_function.IsNumber(ls_code))
				 li_code = int.Parse(ls_code)+1;
			dw_1.SetItemString(li_row,"code",li_code.ToString());
			dw_1.ScrollToRow(li_row);
			dw_1.SetColumn("code");
			dw_1.SetRedrawOn();
		}

		private void cmbDel_Click(object sender, System.EventArgs e)
		{
			int li_row;
			dw_1.SetRedrawOff();
			// The range check means a zero or stale current row deletes nothing.
			li_row = dw_1.il_CurrentRow;
			if(li_row > 0 && li_row <= dw_1.RowCount)
			dw_1.DeleteRow(li_row);
			// Deleting the last row puts back an empty one, matching OnLoad.
			if(dw_1.RowCount <= 0)
				dw_1.InsertRow();
			dw_1.SetRedrawOn();
		}

		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			// Tag is left alone here, so the caller tells confirm from cancel only by
			// DialogResult.
			DialogResult = System.Windows.Forms.DialogResult.Cancel ;
		}	
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on explicit disposal, not from a finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Places the grid on the left and the four buttons in a column on its right.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(w_scale_zh));
            this.cmdQuery = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmbAdd = new System.Windows.Forms.Button();
            this.dw_1 = new Jalmevik.Forest.Tiger.n_dwobject();
            this.cmbDel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cmdQuery
            // 
            this.cmdQuery.Location = new System.Drawing.Point(436, 12);
            this.cmdQuery.Name = "cmdQuery";
            this.cmdQuery.Size = new System.Drawing.Size(75, 23);
            this.cmdQuery.TabIndex = 1;
            this.cmdQuery.Text = "(&Y)确定";
            this.cmdQuery.UseVisualStyleBackColor = true;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(436, 117);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 5;
            this.cmdCancel.Text = "(&Q)取消";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // cmbAdd
            // 
            this.cmbAdd.Location = new System.Drawing.Point(437, 47);
            this.cmbAdd.Name = "cmbAdd";
            this.cmbAdd.Size = new System.Drawing.Size(75, 23);
            this.cmbAdd.TabIndex = 7;
            this.cmbAdd.Text = "(&A)添加";
            this.cmbAdd.UseVisualStyleBackColor = true;
            // 
            // dw_1
            // 
            this.dw_1.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.FixedSingle;
            this.dw_1.DataWindowObject = "";
            this.dw_1.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_1.Icon")));
            this.dw_1.LibraryList = "";
            this.dw_1.Location = new System.Drawing.Point(8, 12);
            this.dw_1.Name = "dw_1";
            this.dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.FullHorizontal;
            this.dw_1.Size = new System.Drawing.Size(422, 256);
            this.dw_1.TabIndex = 8;
            this.dw_1.Text = "n_dwobject1";
            // 
            // cmbDel
            // 
            this.cmbDel.Location = new System.Drawing.Point(436, 82);
            this.cmbDel.Name = "cmbDel";
            this.cmbDel.Size = new System.Drawing.Size(75, 23);
            this.cmbDel.TabIndex = 9;
            this.cmbDel.Text = "(&C)删除";
            this.cmbDel.UseVisualStyleBackColor = true;
            // 
            // w_scale_zh
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 280);
            this.Controls.Add(this.cmbDel);
            this.Controls.Add(this.dw_1);
            this.Controls.Add(this.cmbAdd);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdQuery);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "w_scale_zh";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "电子称组号设置";
            this.ResumeLayout(false);
        }
	}
}
