namespace Jalmevik.Forest.Tiger
{
    partial class w_bill_cashfee_pay_batch
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelTop;
        private n_dwobject dw_2;
        private n_dwobject dw_1;

        #region Windows 窗体设计器生成的代码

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

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.panelTop = new System.Windows.Forms.Panel();
            this.dw_2 = new Jalmevik.Forest.Tiger.n_dwobject();
            this.dw_1 = new Jalmevik.Forest.Tiger.n_dwobject();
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
            this.panelTop.Padding = new System.Windows.Forms.Padding(16, 0, 16, 0);
            this.panelTop.Size = new System.Drawing.Size(800, 51);
            this.panelTop.TabIndex = 0;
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
            this.dw_1.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.None;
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
            this.cmbRetrieve.Text = "检索数据";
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
            // w_bill_cashfee_pay_batch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.dw_2);
            this.Controls.Add(this.panelTop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "w_bill_cashfee_pay_batch";
            this.Text = "选择要收取的费用单并确定";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.Padding = new System.Windows.Forms.Padding(5, 0, 5, 5);
            this.panelTop.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button cmbCancel;
        private System.Windows.Forms.Button cmbEnter;
        private System.Windows.Forms.Button cmbRetrieve;
    }
}
