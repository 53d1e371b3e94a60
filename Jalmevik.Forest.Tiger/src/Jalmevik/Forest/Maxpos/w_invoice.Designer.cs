using System;
using System.Windows.Forms;
using System.Drawing;

namespace Jalmevik.Forest.Maxpos
{
    public class w_invoice:Form
    {
        public TextBox txtValue;
        public Label labTitle;
        public string Title = string.Empty;
        public string DefaultData = string.Empty;

        private System.ComponentModel.IContainer components = null;

        public w_invoice()
        {
            InitializeComponent();
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Title != string.Empty)
            {
                this.labTitle.Text = Title;
            }
            if (DefaultData != string.Empty)
            {
                txtValue.Text = DefaultData;
                txtValue.SelectAll();
            }
            else if (this.Tag is string)
            {
                txtValue.Text = this.Tag as string;
                txtValue.SelectAll();
            }
            txtValue.Focus();
        }

        private void w_invoice_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 27)
            {
                DialogResult = DialogResult.Cancel;
            }
            else if (e.KeyChar == (char)13)
            {
                this.Tag = this.txtValue.Text;
                DialogResult = DialogResult.OK;
            }
          
        }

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
            this.labTitle = new System.Windows.Forms.Label();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labTitle
            // 
            this.labTitle.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labTitle.Location = new System.Drawing.Point(3, 9);
            this.labTitle.Name = "labTitle";
            this.labTitle.Size = new System.Drawing.Size(362, 24);
            this.labTitle.TabIndex = 0;
            this.labTitle.Text = "请输入刷卡金额:";
            // 
            // txtValue
            // 
            this.txtValue.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtValue.Location = new System.Drawing.Point(7, 38);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(358, 41);
            this.txtValue.TabIndex = 1;
            // 
            // w_invoice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonShadow;
            this.ClientSize = new System.Drawing.Size(373, 87);
            this.ControlBox = false;
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.labTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "w_invoice";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "w_invoice";
            this.TopMost = true;
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.w_invoice_KeyPress);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
