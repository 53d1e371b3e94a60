namespace Jalmevik.Forest.Tiger
{
    partial class w_basic_color_col
    {
        private System.Windows.Forms.Button cmdQuery;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.TextBox txtSyntax;
        public n_dwobject dw_1;
        private System.Windows.Forms.Button cmbDelete;
        public System.Windows.Forms.Button cmbAdd;
        private System.Windows.Forms.Button cmbCheck;
        private n_dwobject dw_color;
        private System.Windows.Forms.TextBox textResult;
        private System.Windows.Forms.Button cmdJoin;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btJoin;
        private System.Windows.Forms.Label label2;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(w_basic_color_col));
            this.cmdQuery = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.txtSyntax = new System.Windows.Forms.TextBox();
            this.cmbAdd = new System.Windows.Forms.Button();
            this.dw_1 = new n_dwobject();
            this.cmbDelete = new System.Windows.Forms.Button();
            this.cmbCheck = new System.Windows.Forms.Button();
            this.dw_color = new n_dwobject();
            this.textResult = new System.Windows.Forms.TextBox();
            this.cmdJoin = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.btJoin = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cmdQuery
            // 
            this.cmdQuery.Location = new System.Drawing.Point(509, 339);
            this.cmdQuery.Name = "cmdQuery";
            this.cmdQuery.Size = new System.Drawing.Size(75, 23);
            this.cmdQuery.TabIndex = 1;
            this.cmdQuery.Text = "(&Y)确定";
            this.cmdQuery.UseVisualStyleBackColor = true;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(509, 290);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 5;
            this.cmdCancel.Text = "(&Q)取消";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // txtSyntax
            // 
            this.txtSyntax.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtSyntax.Location = new System.Drawing.Point(8, 210);
            this.txtSyntax.Multiline = true;
            this.txtSyntax.Name = "txtSyntax";
            this.txtSyntax.Size = new System.Drawing.Size(495, 60);
            this.txtSyntax.TabIndex = 6;
            // 
            // cmbAdd
            // 
            this.cmbAdd.Location = new System.Drawing.Point(509, 92);
            this.cmbAdd.Name = "cmbAdd";
            this.cmbAdd.Size = new System.Drawing.Size(75, 23);
            this.cmbAdd.TabIndex = 7;
            this.cmbAdd.Text = "(&A)添加";
            this.cmbAdd.UseVisualStyleBackColor = true;
            // 
            // dw_1
            // 
            this.dw_1.BorderStyle = Sybase.DataWindow.DataWindowBorderStyle.FixedSingle;
            this.dw_1.ColumnObjectList = ",,";
            this.dw_1.config = null;
            this.dw_1.DataWindowObject = "";
            this.dw_1.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_1.Icon")));
            this.dw_1.il_CurrentRow = 0;
            this.dw_1.is_QueryType = null;
            this.dw_1.is_sql = "";
            this.dw_1.is_Style = null;
            this.dw_1.is_UpdateStatus = "null";
            this.dw_1.is_UpdateTable = "";
            this.dw_1.LibraryList = "";
            this.dw_1.Location = new System.Drawing.Point(8, 73);
            this.dw_1.Name = "dw_1";
            this.dw_1.ObjectList = null;
            this.dw_1.proc = "";
            this.dw_1.ReadOnly = "";
            this.dw_1.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Vertical;
            this.dw_1.Size = new System.Drawing.Size(495, 133);
            this.dw_1.TabIndex = 8;
            this.dw_1.Text = "dw_1";
            // 
            // cmbDelete
            // 
            this.cmbDelete.Location = new System.Drawing.Point(508, 191);
            this.cmbDelete.Name = "cmbDelete";
            this.cmbDelete.Size = new System.Drawing.Size(75, 23);
            this.cmbDelete.TabIndex = 9;
            this.cmbDelete.Text = "(&D)删除";
            this.cmbDelete.UseVisualStyleBackColor = true;
            // 
            // cmbCheck
            // 
            this.cmbCheck.Location = new System.Drawing.Point(508, 142);
            this.cmbCheck.Name = "cmbCheck";
            this.cmbCheck.Size = new System.Drawing.Size(75, 23);
            this.cmbCheck.TabIndex = 10;
            this.cmbCheck.Text = "(&Y)验证";
            this.cmbCheck.UseVisualStyleBackColor = true;
            // 
            // dw_color
            // 
            this.dw_color.ColumnObjectList = ",,";
            this.dw_color.config = null;
            this.dw_color.DataWindowObject = "";
            this.dw_color.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_color.Icon")));
            this.dw_color.il_CurrentRow = 0;
            this.dw_color.is_QueryType = null;
            this.dw_color.is_sql = "";
            this.dw_color.is_Style = null;
            this.dw_color.is_UpdateStatus = "null";
            this.dw_color.is_UpdateTable = "";
            this.dw_color.LibraryList = "";
            this.dw_color.Location = new System.Drawing.Point(8, 40);
            this.dw_color.Name = "dw_color";
            this.dw_color.ObjectList = null;
            this.dw_color.proc = "";
            this.dw_color.ReadOnly = "";
            this.dw_color.Size = new System.Drawing.Size(288, 30);
            this.dw_color.TabIndex = 11;
            this.dw_color.Text = "dw_color";
            // 
            // textResult
            // 
            this.textResult.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.textResult.Location = new System.Drawing.Point(8, 273);
            this.textResult.Multiline = true;
            this.textResult.Name = "textResult";
            this.textResult.Size = new System.Drawing.Size(495, 106);
            this.textResult.TabIndex = 12;
            // 
            // cmdJoin
            // 
            this.cmdJoin.Location = new System.Drawing.Point(508, 240);
            this.cmdJoin.Name = "cmdJoin";
            this.cmdJoin.Size = new System.Drawing.Size(75, 23);
            this.cmdJoin.TabIndex = 13;
            this.cmdJoin.Text = "(&V)合成";
            this.cmdJoin.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(8, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(580, 32);
            this.label1.TabIndex = 15;
            this.label1.Text = "当前公式：";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(508, 240);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 13;
            this.button1.Text = "(&V)合成";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // btJoin
            // 
            this.btJoin.Location = new System.Drawing.Point(508, 240);
            this.btJoin.Name = "btJoin";
            this.btJoin.Size = new System.Drawing.Size(75, 23);
            this.btJoin.TabIndex = 13;
            this.btJoin.Text = "(&V)合成";
            this.btJoin.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(295, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(227, 12);
            this.label2.TabIndex = 16;
            this.label2.Text = "提示:切换颜色前先'合成'上一颜色的结果";
            // 
            // w_basic_color_col
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(591, 388);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmdJoin);
            this.Controls.Add(this.textResult);
            this.Controls.Add(this.dw_color);
            this.Controls.Add(this.cmbCheck);
            this.Controls.Add(this.cmbDelete);
            this.Controls.Add(this.dw_1);
            this.Controls.Add(this.cmbAdd);
            this.Controls.Add(this.txtSyntax);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdQuery);
            this.Enabled = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "w_basic_color_col";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "列背景颜色自定义";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
