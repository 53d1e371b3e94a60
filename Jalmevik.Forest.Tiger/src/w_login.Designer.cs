namespace Jalmevik.Forest.Tiger
{
    partial class w_login
    {
        private System.Windows.Forms.TextBox txtCode;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbxRemCode;
        private System.Windows.Forms.Button ExitButton;
        private System.Windows.Forms.Button LoginButton;
        private System.Windows.Forms.CheckBox cbxRemWord;
        private System.Windows.Forms.Label SelectOrganLabel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label OrganNameLabel;
        private System.Windows.Forms.Label label4;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void InitializeComponent()
        {
            this.txtCode = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.LoginButton = new System.Windows.Forms.Button();
            this.cbxRemCode = new System.Windows.Forms.CheckBox();
            this.ExitButton = new System.Windows.Forms.Button();
            this.cbxRemWord = new System.Windows.Forms.CheckBox();
            this.SelectOrganLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.OrganNameLabel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txtCode
            // 
            this.txtCode.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtCode.Location = new System.Drawing.Point(297, 249);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(245, 26);
            this.txtCode.TabIndex = 3;
            // 
            // txtPassword
            // 
            this.txtPassword.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtPassword.Location = new System.Drawing.Point(297, 285);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(245, 26);
            this.txtPassword.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(239, 256);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "帐号:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ForeColor = System.Drawing.Color.DimGray;
            this.label2.Location = new System.Drawing.Point(239, 292);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "密码:";
            // 
            // LoginButton
            // 
            this.LoginButton.BackgroundImage = global::Jalmevik.Forest.Tiger.Properties.Resources.login_login;
            this.LoginButton.Location = new System.Drawing.Point(272, 354);
            this.LoginButton.Name = "LoginButton";
            this.LoginButton.Size = new System.Drawing.Size(112, 34);
            this.LoginButton.TabIndex = 8;
            this.LoginButton.UseVisualStyleBackColor = true;
            this.LoginButton.Click += new System.EventHandler(this.LoginButton_Click);
            // 
            // cbxRemCode
            // 
            this.cbxRemCode.AutoSize = true;
            this.cbxRemCode.BackColor = System.Drawing.Color.Transparent;
            this.cbxRemCode.Location = new System.Drawing.Point(298, 326);
            this.cbxRemCode.Name = "cbxRemCode";
            this.cbxRemCode.Size = new System.Drawing.Size(72, 16);
            this.cbxRemCode.TabIndex = 6;
            this.cbxRemCode.Text = "记住帐号";
            this.cbxRemCode.UseVisualStyleBackColor = false;
            this.cbxRemCode.CheckedChanged += new System.EventHandler(this.cbxRemCode_CheckedChanged);
            // 
            // ExitButton
            // 
            this.ExitButton.BackgroundImage = global::Jalmevik.Forest.Tiger.Properties.Resources.login_exit;
            this.ExitButton.Location = new System.Drawing.Point(408, 354);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(112, 34);
            this.ExitButton.TabIndex = 9;
            this.ExitButton.UseVisualStyleBackColor = true;
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            // 
            // cbxRemWord
            // 
            this.cbxRemWord.AutoSize = true;
            this.cbxRemWord.BackColor = System.Drawing.Color.Transparent;
            this.cbxRemWord.Location = new System.Drawing.Point(396, 326);
            this.cbxRemWord.Name = "cbxRemWord";
            this.cbxRemWord.Size = new System.Drawing.Size(72, 16);
            this.cbxRemWord.TabIndex = 7;
            this.cbxRemWord.Text = "记住密码";
            this.cbxRemWord.UseVisualStyleBackColor = false;
            this.cbxRemWord.CheckedChanged += new System.EventHandler(this.cbxRemWord_CheckedChanged);
            // 
            // SelectOrganLabel
            // 
            this.SelectOrganLabel.BackColor = System.Drawing.Color.Transparent;
            this.SelectOrganLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SelectOrganLabel.Location = new System.Drawing.Point(192, 568);
            this.SelectOrganLabel.Name = "SelectOrganLabel";
            this.SelectOrganLabel.Size = new System.Drawing.Size(63, 23);
            this.SelectOrganLabel.TabIndex = 8;
            this.SelectOrganLabel.Click += new System.EventHandler(this.SelectOrganLabel_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.ForeColor = System.Drawing.Color.DimGray;
            this.label3.Location = new System.Drawing.Point(239, 222);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(35, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "门店:";
            // 
            // OrganNameLabel
            // 
            this.OrganNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrganNameLabel.ForeColor = System.Drawing.Color.DimGray;
            this.OrganNameLabel.Location = new System.Drawing.Point(297, 222);
            this.OrganNameLabel.Name = "OrganNameLabel";
            this.OrganNameLabel.Size = new System.Drawing.Size(246, 12);
            this.OrganNameLabel.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Location = new System.Drawing.Point(632, 1);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(168, 78);
            this.label4.TabIndex = 10;
            // 
            // w_login
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::Jalmevik.Forest.Tiger.Properties.Resources.login_bg;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.OrganNameLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.SelectOrganLabel);
            this.Controls.Add(this.ExitButton);
            this.Controls.Add(this.cbxRemWord);
            this.Controls.Add(this.cbxRemCode);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.LoginButton);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = global::Jalmevik.Forest.Tiger.Properties.Resources.app;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "w_login";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "登录";
            this.Load += new System.EventHandler(this.w_login_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.w_login_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
