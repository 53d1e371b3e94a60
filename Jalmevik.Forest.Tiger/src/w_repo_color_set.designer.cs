namespace Jalmevik.Forest.Tiger
{
    partial class w_repo_color_set
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button cmdEnter;
        private System.Windows.Forms.Button cmdCancel;
        private n_dwobject dw_colora;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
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

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(w_repo_color_set));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.dw_colora = new n_dwobject();
            this.cmdEnter = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(8, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(401, 75);
            this.label1.TabIndex = 15;
            this.label1.Text = "当前说明：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 90);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 12);
            this.label2.TabIndex = 16;
            this.label2.Text = "分析列名:";
            // 
            // dw_colora
            // 
            this.dw_colora.ColumnObjectList = ",,";
            this.dw_colora.config = null;
            this.dw_colora.DataWindowObject = "";
            this.dw_colora.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_colora.Icon")));
            this.dw_colora.il_CurrentRow = 0;
            this.dw_colora.is_QueryType = null;
            this.dw_colora.is_sql = "";
            this.dw_colora.is_Style = null;
            this.dw_colora.is_UpdateStatus = "null";
            this.dw_colora.is_UpdateTable = "";
            this.dw_colora.LibraryList = "";
            this.dw_colora.Location = new System.Drawing.Point(9, 112);
            this.dw_colora.Name = "dw_colora";
            this.dw_colora.ObjectList = null;
            this.dw_colora.proc = "";
            this.dw_colora.ReadOnly = "";
            this.dw_colora.Size = new System.Drawing.Size(400, 100);
            this.dw_colora.TabIndex = 11;
            this.dw_colora.Text = "dw_colora";
            // 
            // cmdEnter
            // 
            this.cmdEnter.Location = new System.Drawing.Point(244, 224);
            this.cmdEnter.Name = "cmdEnter";
            this.cmdEnter.Size = new System.Drawing.Size(75, 23);
            this.cmdEnter.TabIndex = 1;
            this.cmdEnter.Text = "(&Y)确定";
            this.cmdEnter.UseVisualStyleBackColor = true;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(71, 224);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 5;
            this.cmdCancel.Text = "(&Q)取消";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // w_repo_color_set
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(424, 258);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dw_colora);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdEnter);
            this.Enabled = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "w_repo_color_set";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ABC分析颜色设置";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
