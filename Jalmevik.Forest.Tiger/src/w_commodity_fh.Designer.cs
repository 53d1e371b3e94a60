namespace Jalmevik.Forest.Tiger
{
	public partial class w_commodity_fh
	{
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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
			this.panel1 = new System.Windows.Forms.Panel();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.cmbEnter = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbCancel = new System.Windows.Forms.Button();
			this.dw_1 = new n_dwobject();
			this.txtDepart = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.txtDepart);
			this.panel1.Controls.Add(this.txtCode);
			this.panel1.Controls.Add(this.cmbEnter);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.cmbCancel);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(783, 48);
			this.panel1.TabIndex = 0;
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(69, 15);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(134, 21);
			this.txtCode.TabIndex = 1;
			// 
			// cmbEnter
			// 
			this.cmbEnter.Location = new System.Drawing.Point(581, 9);
			this.cmbEnter.Name = "cmbEnter";
			this.cmbEnter.Size = new System.Drawing.Size(66, 29);
			this.cmbEnter.TabIndex = 3;
			this.cmbEnter.Text = "(&Y)确定";
			this.cmbEnter.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(59, 12);
			this.label1.TabIndex = 2;
			this.label1.Text = "商品编号:";
			// 
			// cmbCancel
			// 
			this.cmbCancel.Location = new System.Drawing.Point(668, 9);
			this.cmbCancel.Name = "cmbCancel";
			this.cmbCancel.Size = new System.Drawing.Size(66, 29);
			this.cmbCancel.TabIndex = 0;
			this.cmbCancel.Text = "(&C)取消";
			this.cmbCancel.UseVisualStyleBackColor = true;
			// 
			// dw_1
			// 
			this.dw_1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dw_1.Location = new System.Drawing.Point(0, 48);
			this.dw_1.Name = "dw_1";
			this.dw_1.Size = new System.Drawing.Size(783, 366);
			this.dw_1.TabIndex = 1;
			// 
			// txtDepart
			// 
			this.txtDepart.Location = new System.Drawing.Point(267, 15);
			this.txtDepart.Name = "txtDepart";
			this.txtDepart.Size = new System.Drawing.Size(283, 21);
			this.txtDepart.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(208, 20);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(59, 12);
			this.label2.TabIndex = 5;
			this.label2.Text = "收货部门:";
			// 
			// w_commodity_fh
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(783, 414);
			this.Controls.Add(this.dw_1);
			this.Controls.Add(this.panel1);
			this.MaximizeBox = false;
			this.Name = "w_commodity_fh";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "w_commodity_fh";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
