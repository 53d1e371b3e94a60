namespace Jalmevik.Forest.Tiger
{
    partial class w_report_item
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
        private System.Windows.Forms.Panel PanFile;
        private System.Windows.Forms.Panel PanTool;
        private System.Windows.Forms.Panel PanButton;
        private System.Windows.Forms.Button butDraw;
        private System.Windows.Forms.Button butDataSource;
        private System.Windows.Forms.Button butNew;
        private System.Windows.Forms.Button butChooseQueryWindow;
        private System.Windows.Forms.Panel PanBut;
        private System.Windows.Forms.Button butSave;
        #region Windows Form Designer generated code

        /// <summary>
        /// Designer支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.PanFile = new System.Windows.Forms.Panel();
            this.PanTool = new System.Windows.Forms.Panel();
            this.PanButton = new System.Windows.Forms.Panel();
            this.butDraw = new System.Windows.Forms.Button();
            this.butDataSource = new System.Windows.Forms.Button();
            this.butNew = new System.Windows.Forms.Button();
            this.butSave = new System.Windows.Forms.Button();
            this.butChooseQueryWindow = new System.Windows.Forms.Button();
            this.PanBut = new System.Windows.Forms.Panel();
            this.PanTool.SuspendLayout();
            this.PanButton.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanFile
            // 
            this.PanFile.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanFile.Location = new System.Drawing.Point(5, 5);
            this.PanFile.Name = "PanFile";
            this.PanFile.Size = new System.Drawing.Size(1060, 31);
            this.PanFile.TabIndex = 0;
            this.PanFile.Visible = false;
            // 
            // PanTool
            // 
            this.PanTool.Controls.Add(this.PanButton);
            this.PanTool.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanTool.Location = new System.Drawing.Point(5, 36);
            this.PanTool.Name = "PanTool";
            this.PanTool.Size = new System.Drawing.Size(1060, 193);
            this.PanTool.TabIndex = 1;
            // 
            // PanButton
            // 
            this.PanButton.Controls.Add(this.butDraw);
            this.PanButton.Controls.Add(this.butDataSource);
            this.PanButton.Controls.Add(this.butNew);
            this.PanButton.Controls.Add(this.butSave);
            this.PanButton.Controls.Add(this.butChooseQueryWindow);
            this.PanButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.PanButton.Location = new System.Drawing.Point(904, 0);
            this.PanButton.Name = "PanButton";
            this.PanButton.Size = new System.Drawing.Size(156, 193);
            this.PanButton.TabIndex = 0;
            // 
            // butDraw
            // 
            this.butDraw.Location = new System.Drawing.Point(24, 44);
            this.butDraw.Name = "butDraw";
            this.butDraw.Size = new System.Drawing.Size(110, 23);
            this.butDraw.TabIndex = 2;
            this.butDraw.Text = "2.绘制报表";
            this.butDraw.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.butDraw.UseVisualStyleBackColor = true;
            // 
            // butDataSource
            // 
            this.butDataSource.Location = new System.Drawing.Point(24, 77);
            this.butDataSource.Name = "butDataSource";
            this.butDataSource.Size = new System.Drawing.Size(110, 23);
            this.butDataSource.TabIndex = 1;
            this.butDataSource.Text = "3.设置数据源";
            this.butDataSource.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.butDataSource.UseVisualStyleBackColor = true;
            // 
            // butNew
            // 
            this.butNew.Location = new System.Drawing.Point(24, 11);
            this.butNew.Name = "butNew";
            this.butNew.Size = new System.Drawing.Size(110, 23);
            this.butNew.TabIndex = 0;
            this.butNew.Text = "1.新建报表";
            this.butNew.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.butNew.UseVisualStyleBackColor = true;
            // 
            // butSave
            // 
            this.butSave.Location = new System.Drawing.Point(24, 148);
            this.butSave.Name = "butSave";
            this.butSave.Size = new System.Drawing.Size(110, 23);
            this.butSave.TabIndex = 0;
            this.butSave.Text = "5.保存自定义报表";
            this.butSave.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.butSave.UseVisualStyleBackColor = true;
            // 
            // butChooseQueryWindow
            // 
            this.butChooseQueryWindow.Location = new System.Drawing.Point(24, 111);
            this.butChooseQueryWindow.Name = "butChooseQueryWindow";
            this.butChooseQueryWindow.Size = new System.Drawing.Size(110, 23);
            this.butChooseQueryWindow.TabIndex = 0;
            this.butChooseQueryWindow.Text = "4.选择查询窗口";
            this.butChooseQueryWindow.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.butChooseQueryWindow.UseVisualStyleBackColor = true;
            // 
            // PanBut
            // 
            this.PanBut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanBut.Location = new System.Drawing.Point(5, 229);
            this.PanBut.Name = "PanBut";
            this.PanBut.Size = new System.Drawing.Size(1060, 360);
            this.PanBut.TabIndex = 2;
            // 
            // w_report_item
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1070, 594);
            this.Controls.Add(this.PanBut);
            this.Controls.Add(this.PanTool);
            this.Controls.Add(this.PanFile);
            this.Name = "w_report_item";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Text = "w_report_item";
            this.PanTool.ResumeLayout(false);
            this.PanButton.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
