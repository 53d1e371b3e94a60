using System.Windows.Forms;
using System.Drawing;

namespace Jalmevik.Forest.Tiger.base_component
{
    partial class w_basic_waiting
    {
        public Label st_info;
        private Button cmbEnter;
        private Button cmbCancel;

        private System.ComponentModel.IContainer components = null;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.st_info = new System.Windows.Forms.Label();
            this.cmbEnter = new System.Windows.Forms.Button();
            this.cmbCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // st_info
            // 
            this.st_info.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.st_info.Location = new System.Drawing.Point(2, 24);
            this.st_info.Name = "st_info";
            this.st_info.Size = new System.Drawing.Size(328, 27);
            this.st_info.TabIndex = 0;
            this.st_info.Text = "正在进行支付操作......";
            // 
            // cmbEnter
            // 
            this.cmbEnter.Location = new System.Drawing.Point(284, 48);
            this.cmbEnter.Name = "cmbEnter";
            this.cmbEnter.Size = new System.Drawing.Size(62, 30);
            this.cmbEnter.TabIndex = 1;
            this.cmbEnter.Text = "(&E)确定";
            this.cmbEnter.UseVisualStyleBackColor = true;
            // 
            // cmbCancel
            // 
            this.cmbCancel.Location = new System.Drawing.Point(209, 48);
            this.cmbCancel.Name = "cmbCancel";
            this.cmbCancel.Size = new System.Drawing.Size(62, 30);
            this.cmbCancel.TabIndex = 2;
            this.cmbCancel.Text = "(&C)取消";
            this.cmbCancel.UseVisualStyleBackColor = true;
            this.cmbCancel.Visible = false;
            // 
            // w_basic_waiting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(345, 86);
            this.ControlBox = false;
            this.Controls.Add(this.cmbCancel);
            this.Controls.Add(this.cmbEnter);
            this.Controls.Add(this.st_info);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.Name = "w_basic_waiting";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "正在等待顾客支付(15秒后可按 ESC 可取消操作)";
            this.ResumeLayout(false);

        }

        #endregion

    }
}
