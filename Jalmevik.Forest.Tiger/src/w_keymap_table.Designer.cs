using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    partial class w_keymap_table
    {
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button butPrint;
        private System.Windows.Forms.Button InheritButton;
        public n_dwobject dw_1;
        private System.Windows.Forms.Button SaveButton;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmbEnter;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(w_keymap_table));
            this.dw_1 = new n_dwobject();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbEnter = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.SaveButton = new System.Windows.Forms.Button();
            this.butPrint = new System.Windows.Forms.Button();
            this.InheritButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dw_1
            // 
            this.dw_1.DataWindowObject = "";
            this.dw_1.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_1.Icon")));
            this.dw_1.LibraryList = "";
            this.dw_1.Location = new System.Drawing.Point(12, 12);
            this.dw_1.Name = "dw_1";
            this.dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Both;
            this.dw_1.Size = new System.Drawing.Size(770, 394);
            this.dw_1.TabIndex = 0;
            this.dw_1.Text = "n_dwobject1";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbEnter);
            this.groupBox1.Controls.Add(this.cmdCancel);
            this.groupBox1.Controls.Add(this.SaveButton);
            this.groupBox1.Controls.Add(this.butPrint);
            this.groupBox1.Controls.Add(this.InheritButton);
            this.groupBox1.Location = new System.Drawing.Point(399, 412);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(384, 62);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            // 
            // cmbEnter
            // 
            this.cmbEnter.Location = new System.Drawing.Point(231, 21);
            this.cmbEnter.Name = "cmbEnter";
            this.cmbEnter.Size = new System.Drawing.Size(69, 26);
            this.cmbEnter.TabIndex = 4;
            this.cmbEnter.Text = "(&E)确定";
            this.cmbEnter.UseVisualStyleBackColor = true;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(306, 20);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(69, 26);
            this.cmdCancel.TabIndex = 4;
            this.cmdCancel.Text = "(&C)取消";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // SaveButton
            // 
            this.SaveButton.Location = new System.Drawing.Point(156, 20);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(69, 26);
            this.SaveButton.TabIndex = 3;
            this.SaveButton.Text = "(&A)应用";
            this.SaveButton.UseVisualStyleBackColor = true;
            // 
            // butPrint
            // 
            this.butPrint.Location = new System.Drawing.Point(81, 21);
            this.butPrint.Name = "butPrint";
            this.butPrint.Size = new System.Drawing.Size(69, 26);
            this.butPrint.TabIndex = 2;
            this.butPrint.Text = "(&P)打印";
            this.butPrint.UseVisualStyleBackColor = true;
            // 
            // InheritButton
            // 
            this.InheritButton.Location = new System.Drawing.Point(6, 21);
            this.InheritButton.Name = "InheritButton";
            this.InheritButton.Size = new System.Drawing.Size(69, 26);
            this.InheritButton.TabIndex = 1;
            this.InheritButton.Text = "继承";
            this.InheritButton.UseVisualStyleBackColor = true;
            // 
            // w_keymap_table
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(795, 478);
            this.Controls.Add(this.dw_1);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "w_keymap_table";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "批量设置";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
