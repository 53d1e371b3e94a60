namespace Jalmevik.Forest.Tiger
{
    partial class w_basic_input
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TextBox txtQuery;
        private System.Windows.Forms.Button cmbCancel;
        private System.Windows.Forms.Label label1;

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
            txtQuery = new System.Windows.Forms.TextBox();
            cmbCancel = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            base.SuspendLayout();
            txtQuery.Font = new System.Drawing.Font("宋体", 14f);
            txtQuery.Location = new System.Drawing.Point(12, 34);
            txtQuery.Name = "txtQuery";
            txtQuery.Size = new System.Drawing.Size(384, 29);
            txtQuery.TabIndex = 1;
            cmbCancel.Location = new System.Drawing.Point(322, 76);
            cmbCancel.Name = "cmbCancel";
            cmbCancel.Size = new System.Drawing.Size(75, 27);
            cmbCancel.TabIndex = 3;
            cmbCancel.Text = "(&C)取消";
            cmbCancel.UseVisualStyleBackColor = true;
            label1.Font = new System.Drawing.Font("宋体", 12f, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 134);
            label1.ForeColor = System.Drawing.Color.Maroon;
            label1.Location = new System.Drawing.Point(8, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(384, 24);
            label1.TabIndex = 4;
            label1.Text = "请刷卡......";
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(407, 109);
            base.Controls.Add(label1);
            base.Controls.Add(cmbCancel);
            base.Controls.Add(txtQuery);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            base.KeyPreview = true;
            base.MaximizeBox = false;
            base.Name = "w_basic_input";
            base.ShowInTaskbar = false;
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "刷卡...";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        #endregion
    }
}
