namespace Jalmevik.Forest.Tiger
{
    partial class w_http_app
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // w_http_app
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1085, 473);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "w_http_app";
            this.Text = "w_sys_app";
            this.ResumeLayout(false);
        }
    }
}
