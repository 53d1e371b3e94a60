/*
 * A modal lock dialog: the caller puts the signed-in user's record in Tag, the form shows that
 * user's code and name in a disabled box, and checks the typed password against the record's
 * password field. A match closes the dialog with OK. The clear button only empties the password
 * box and leaves the dialog open.
 */
using System;
using System.Windows.Forms;
using System.IO;
namespace Jalmevik.Forest.Tiger
{
	public class w_screen_lock : Form
	{
		private TextBox txtLogID;
		private TextBox txtPassword;
		private Button cmbEnter;
		private Label label1;
		private Label label2;
		private Button cmbCancel;
		private Button cmbExit;
		private System.ComponentModel.IContainer components = null;
		public w_screen_lock()
		{
			InitializeComponent();
			this.cmbEnter.Click += new EventHandler(cmbEnter_Click);
			this.cmbCancel.Click += new EventHandler(cmbCancel_Click);
			this.cmbExit.Click += new EventHandler(cmbExit_Click);
			this.KeyPreview = true;
		}
		/// <summary>
		/// load数据
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			// Tag must hold the signed-in user's g.xdic with code, name and password before the
			// form is shown.
			g.xdic ldb = this.Tag as g.xdic;
			base.OnLoad(e);
			// For example, code 01 and name Li show as "[01]Li".
			txtLogID.Text = "[" + ldb.GetString("code") + "]" + ldb.GetString("name");
		}
		

		/// <summary>
		/// 登陆系统
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbEnter_Click(object sender, EventArgs e)
		{
			g.xdic ldb = this.Tag as g.xdic;
			// With no record in Tag the unlock button does nothing, so only the exit button can
			// close the dialog.
			if (ldb == null) return;
			// The typed text is compared exactly as entered, case and spaces included, with no
			// trimming.
			if (txtPassword.Text != ldb.GetString("password"))
			{
				MsgBox.ShowError("密码不正确!");
			}
			else
				this.DialogResult = DialogResult.OK;
		}
		/// <summary>
		/// 清空密码
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbCancel_Click(object sender, EventArgs e)
		{
			txtPassword.Text = "";
		}
		/// <summary>
		/// Abort, unlike OK, tells the caller to quit the program rather than resume.
		/// </summary>
		private void cmbExit_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Abort;
		}
		/// <summary>
		/// KeyPreview lets the form see Enter first; Enter moves focus like Tab instead of
		/// unlocking.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.KeyChar == '\r')
			{
				base_function.KeyPress("tab");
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
		#region 设计器

		private void InitializeComponent()
		{
			this.txtLogID = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.cmbEnter = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbCancel = new System.Windows.Forms.Button();
			this.cmbExit = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtLogID
			// 
			this.txtLogID.Enabled = false;
			this.txtLogID.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.txtLogID.Location = new System.Drawing.Point(120, 26);
			this.txtLogID.Name = "txtLogID";
			this.txtLogID.Size = new System.Drawing.Size(192, 29);
			this.txtLogID.TabIndex = 0;
			// 
			// txtPassword
			// 
			this.txtPassword.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.txtPassword.Location = new System.Drawing.Point(120, 73);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(192, 29);
			this.txtPassword.TabIndex = 1;
			// 
			// cmbEnter
			// 
			this.cmbEnter.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.cmbEnter.Location = new System.Drawing.Point(40, 125);
			this.cmbEnter.Name = "cmbEnter";
			this.cmbEnter.Size = new System.Drawing.Size(99, 28);
			this.cmbEnter.TabIndex = 2;
			this.cmbEnter.Text = "解除锁定";
			this.cmbEnter.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.label1.Location = new System.Drawing.Point(41, 30);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(76, 19);
			this.label1.TabIndex = 3;
			this.label1.Text = "用户名:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.label2.Location = new System.Drawing.Point(41, 79);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(77, 19);
			this.label2.TabIndex = 3;
			this.label2.Text = "密  码:";
			// 
			// cmbCancel
			// 
			this.cmbCancel.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.cmbCancel.Location = new System.Drawing.Point(243, 125);
			this.cmbCancel.Name = "cmbCancel";
			this.cmbCancel.Size = new System.Drawing.Size(93, 28);
			this.cmbCancel.TabIndex = 4;
			this.cmbCancel.Text = "取消";
			this.cmbCancel.UseVisualStyleBackColor = true;
			// 
			// cmbExit
			// 
			this.cmbExit.Font = new System.Drawing.Font("宋体", 14.25F);
			this.cmbExit.Location = new System.Drawing.Point(142, 125);
			this.cmbExit.Name = "cmbExit";
			this.cmbExit.Size = new System.Drawing.Size(99, 28);
			this.cmbExit.TabIndex = 5;
			this.cmbExit.Text = "退出程序";
			this.cmbExit.UseVisualStyleBackColor = true;
			// 
			// w_screen_lock
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(359, 182);
			this.ControlBox = false;
			this.Controls.Add(this.cmbExit);
			this.Controls.Add(this.cmbCancel);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cmbEnter);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.txtLogID);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "w_screen_lock";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "屏幕已锁定,请输入密码解锁";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
