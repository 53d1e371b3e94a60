namespace Jalmevik.Forest.Tiger
{
    partial class w_basic_operator_pur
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
            if (disposing && (components != null)) {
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
           this.panel2 = new System.Windows.Forms.Panel();
           this.label5 = new System.Windows.Forms.Label();
           this.info = new System.Windows.Forms.Label();
           this.label3 = new System.Windows.Forms.Label();
           this.label2 = new System.Windows.Forms.Label();
           this.panelMain = new System.Windows.Forms.Panel();
           this.panelTitle = new System.Windows.Forms.Panel();
           this.label1 = new System.Windows.Forms.Label();
           this.panelLeft = new System.Windows.Forms.Panel();
           this.panelCenter = new System.Windows.Forms.Panel();
           this.ButtonPanel = new System.Windows.Forms.Panel();
           this.butAdd = new System.Windows.Forms.Button();
           this.butAddall = new System.Windows.Forms.Button();
           this.butRemove = new System.Windows.Forms.Button();
           this.butRemoveall = new System.Windows.Forms.Button();
           this.panelRight = new System.Windows.Forms.Panel();
           this.panel6 = new System.Windows.Forms.Panel();
           this.panel1.SuspendLayout();
           this.panel2.SuspendLayout();
           this.panelTitle.SuspendLayout();
           this.panelCenter.SuspendLayout();
           this.ButtonPanel.SuspendLayout();
           this.SuspendLayout();
           // 
           // panel1
           // 
           this.panel1.BackColor = System.Drawing.SystemColors.Control;
           this.panel1.Controls.Add(this.panel2);
           this.panel1.Controls.Add(this.label3);
           this.panel1.Controls.Add(this.label2);
           this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
           this.panel1.Location = new System.Drawing.Point(0, 0);
           this.panel1.Name = "panel1";
           this.panel1.Size = new System.Drawing.Size(856, 87);
           this.panel1.TabIndex = 0;
           // 
           // panel2
           // 
           this.panel2.Controls.Add(this.info);
           this.panel2.Controls.Add(this.label5);
           this.panel2.Location = new System.Drawing.Point(13, 13);
           this.panel2.Name = "panel2";
           this.panel2.Size = new System.Drawing.Size(304, 47);
           this.panel2.TabIndex = 1;
           // 
           // label5
           // 
           this.label5.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
           this.label5.Location = new System.Drawing.Point(3, 13);
           this.label5.Name = "label5";
           this.label5.Size = new System.Drawing.Size(93, 23);
           this.label5.TabIndex = 0;
           this.label5.Text = "操作员:";
           // 
           // info
           // 
           this.info.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
           this.info.Location = new System.Drawing.Point(86, 13);
           this.info.Name = "info";
           this.info.Size = new System.Drawing.Size(185, 23);
           this.info.TabIndex = 0;
           // 
           // label3
           // 
           this.label3.AutoSize = true;
           this.label3.Location = new System.Drawing.Point(528, 63);
           this.label3.Name = "label3";
           this.label3.Size = new System.Drawing.Size(53, 12);
           this.label3.TabIndex = 0;
           this.label3.Text = "已有权限";
           // 
           // label2
           // 
           this.label2.AutoSize = true;
           this.label2.Location = new System.Drawing.Point(170, 63);
           this.label2.Name = "label2";
           this.label2.Size = new System.Drawing.Size(65, 12);
           this.label2.TabIndex = 0;
           this.label2.Text = "待分配权限";
           // 
           // panelMain
           // 
           this.panelMain.Dock = System.Windows.Forms.DockStyle.Bottom;
           this.panelMain.Location = new System.Drawing.Point(0, 399);
           this.panelMain.Name = "panelMain";
           this.panelMain.Size = new System.Drawing.Size(856, 120);
           this.panelMain.TabIndex = 1;
           // 
           // panelTitle
           // 
           this.panelTitle.Controls.Add(this.label1);
           this.panelTitle.Dock = System.Windows.Forms.DockStyle.Left;
           this.panelTitle.Location = new System.Drawing.Point(0, 87);
           this.panelTitle.Name = "panelTitle";
           this.panelTitle.Padding = new System.Windows.Forms.Padding(5);
           this.panelTitle.Size = new System.Drawing.Size(158, 312);
           this.panelTitle.TabIndex = 2;
           // 
           // label1
           // 
           this.label1.Dock = System.Windows.Forms.DockStyle.Top;
           this.label1.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
           this.label1.Location = new System.Drawing.Point(5, 5);
           this.label1.Name = "label1";
           this.label1.Padding = new System.Windows.Forms.Padding(5);
           this.label1.Size = new System.Drawing.Size(148, 30);
           this.label1.TabIndex = 0;
           this.label1.Text = "label1";
           this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
           // 
           // panelLeft
           // 
           this.panelLeft.BackColor = System.Drawing.Color.Transparent;
           this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
           this.panelLeft.Location = new System.Drawing.Point(158, 87);
           this.panelLeft.Name = "panelLeft";
           this.panelLeft.Size = new System.Drawing.Size(200, 312);
           this.panelLeft.TabIndex = 3;
           // 
           // panelCenter
           // 
           this.panelCenter.BackColor = System.Drawing.SystemColors.Control;
           this.panelCenter.Controls.Add(this.ButtonPanel);
           this.panelCenter.Dock = System.Windows.Forms.DockStyle.Left;
           this.panelCenter.Location = new System.Drawing.Point(358, 87);
           this.panelCenter.Name = "panelCenter";
           this.panelCenter.Size = new System.Drawing.Size(160, 312);
           this.panelCenter.TabIndex = 4;
           // 
           // ButtonPanel
           // 
           this.ButtonPanel.Controls.Add(this.butAdd);
           this.ButtonPanel.Controls.Add(this.butAddall);
           this.ButtonPanel.Controls.Add(this.butRemove);
           this.ButtonPanel.Controls.Add(this.butRemoveall);
           this.ButtonPanel.Location = new System.Drawing.Point(42, 23);
           this.ButtonPanel.Name = "ButtonPanel";
           this.ButtonPanel.Size = new System.Drawing.Size(64, 283);
           this.ButtonPanel.TabIndex = 15;
           // 
           // butAdd
           // 
           this.butAdd.Location = new System.Drawing.Point(4, 51);
           this.butAdd.Name = "butAdd";
           this.butAdd.Size = new System.Drawing.Size(54, 23);
           this.butAdd.TabIndex = 14;
           this.butAdd.Text = ">";
           this.butAdd.UseVisualStyleBackColor = true;
           // 
           // butAddall
           // 
           this.butAddall.Location = new System.Drawing.Point(4, 22);
           this.butAddall.Name = "butAddall";
           this.butAddall.Size = new System.Drawing.Size(54, 23);
           this.butAddall.TabIndex = 13;
           this.butAddall.Text = ">>";
           this.butAddall.UseVisualStyleBackColor = true;
           // 
           // butRemove
           // 
           this.butRemove.Location = new System.Drawing.Point(4, 84);
           this.butRemove.Name = "butRemove";
           this.butRemove.Size = new System.Drawing.Size(54, 23);
           this.butRemove.TabIndex = 12;
           this.butRemove.Text = "<";
           this.butRemove.UseVisualStyleBackColor = true;
           // 
           // butRemoveall
           // 
           this.butRemoveall.Location = new System.Drawing.Point(4, 114);
           this.butRemoveall.Name = "butRemoveall";
           this.butRemoveall.Size = new System.Drawing.Size(54, 23);
           this.butRemoveall.TabIndex = 11;
           this.butRemoveall.Text = "<<";
           this.butRemoveall.UseVisualStyleBackColor = true;
           // 
           // panelRight
           // 
           this.panelRight.Dock = System.Windows.Forms.DockStyle.Left;
           this.panelRight.Location = new System.Drawing.Point(518, 87);
           this.panelRight.Name = "panelRight";
           this.panelRight.Size = new System.Drawing.Size(200, 312);
           this.panelRight.TabIndex = 5;
           // 
           // panel6
           // 
           this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
           this.panel6.Location = new System.Drawing.Point(718, 87);
           this.panel6.Name = "panel6";
           this.panel6.Size = new System.Drawing.Size(138, 312);
           this.panel6.TabIndex = 6;
           // 
           // w_basic_operator_pur
           // 
           this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
           this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
           this.BackColor = System.Drawing.SystemColors.Control;
           this.ClientSize = new System.Drawing.Size(856, 519);
           this.Controls.Add(this.panel6);
           this.Controls.Add(this.panelRight);
           this.Controls.Add(this.panelCenter);
           this.Controls.Add(this.panelLeft);
           this.Controls.Add(this.panelTitle);
           this.Controls.Add(this.panelMain);
           this.Controls.Add(this.panel1);
           this.Name = "w_basic_operator_pur";
           this.Text = "w_basic_operator_pur";
           this.panel1.ResumeLayout(false);
           this.panel1.PerformLayout();
           this.panel2.ResumeLayout(false);
           this.panelTitle.ResumeLayout(false);
           this.panelCenter.ResumeLayout(false);
           this.ButtonPanel.ResumeLayout(false);
           this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label5;
        public System.Windows.Forms.Label info;
    }
}
