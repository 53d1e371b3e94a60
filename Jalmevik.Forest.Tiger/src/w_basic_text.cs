/*
 * Shows a query condition in a modal dialog and returns it to the caller through Tag. Text placed
 * in Tag before loading is copied into the box. On Query the text is checked and, if accepted,
 * written back to Tag with DialogResult OK. Double-clicking the box, the label or the form opens a
 * chooser form, created by type name, whose returned text replaces the box's contents.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Remoting;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_text : wpfc_w_response
	{
		public System.Windows.Forms.TextBox txtSQL;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Button cmdQuery;
		public Label label1;
		private System.ComponentModel.IContainer components = null;

		public w_basic_text()
		{
			InitializeComponent();

			//
			//动态添加事件响应
			//

			cmdCancel.Click  += new EventHandler(cmdCancel_Click);
			cmdQuery.Click   += new EventHandler(cmdQuery_Click);
			txtSQL.DoubleClick     += new EventHandler(txtSQL_DoubleClick);
			this.DoubleClick += new EventHandler(txtSQL_DoubleClick);
			label1.DoubleClick += new EventHandler(txtSQL_DoubleClick);
		}

		protected override void OnLoad(EventArgs e)
		{
			string ls_where = string.Empty;
			base.OnLoad (e);

			if (Tag != null && Tag is string)
			{
				this.txtSQL.Text = this.Tag as string;
				this.txtSQL.SelectionLength = 0;
			}
		}

		private void cmdQuery_Click(object sender, EventArgs e)
		{
			string ls_where = string.Empty;
			ls_where = txtSQL.Text;

			// Text under six characters keeps the dialog open. The button's designer DialogResult
			// of OK is put on the form before Click runs, so resetting it to None here cancels the
			// close; for example "a=1" (3 characters) is refused silently.
			if (ls_where.Length < 6)
			{
				this.DialogResult = DialogResult.None;
				return;
			}

			// The text is lowercased and searched for each word as a substring, so any of the four
			// words anywhere in it, even inside a longer name, refuses the condition with an error
			// message.
			if (ls_where.ToLower().IndexOf("delete") >= 0 || ls_where.ToLower().IndexOf("truncate") >= 0 || ls_where.ToLower().IndexOf("update") >= 0 || ls_where.ToLower().IndexOf("insert") >= 0)
			{
				System.MsgBox.ShowError("语句包含系统敏感字,不允许继续!");
				this.DialogResult = DialogResult.None;
				return;
			}
			
			this.Tag = ls_where;
			this.DialogResult = DialogResult.OK;
		}

		private void cmdCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// KeyPreview is set in the designer, so Escape reaches this even while the text box has
		/// focus.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);
			//
			//快捷键盘
			//
			if (e.KeyCode == Keys.Escape)
			{
				DialogResult = DialogResult.Cancel;
			} 

		}

		private void txtSQL_DoubleClick(object sender, EventArgs e)
		{
			string ls_where = string.Empty;
			ObjectHandle eo_choose = null;
			try
			{
				// A null assembly name makes Activator look the type up in the executing assembly;
				// if creation fails, the text is left unchanged.
				eo_choose = Activator.CreateInstance(null, "Jalmevik.Forest.Tiger.w_sqltext_choose");
			}
			catch
			{
				return;
			}
			object lo_choose    = eo_choose.Unwrap();

			// The chooser takes its inputs as a g.xdic in its Tag and hands back its result as a
			// string in that same Tag, read after it closes with OK.
			g.xdic ldic_win = new g.xdic(new object[] { "HttpConnection", zg, "is_LibraryList", is_LibraryList, "corpid", SYS.corpid });

			Form lform_choose = lo_choose as Form;
			lform_choose.Tag = ldic_win;

			if (lform_choose.ShowDialog() != DialogResult.OK) return;

			
			ls_where = lform_choose.Tag as string;

			if (ls_where == null) ls_where = string.Empty;

			this.txtSQL.Text = ls_where;

		}

		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.txtSQL = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.cmdQuery = new System.Windows.Forms.Button();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtSQL
			// 
			this.txtSQL.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.txtSQL.Location = new System.Drawing.Point(12, 33);
			this.txtSQL.Multiline = true;
			this.txtSQL.Name = "txtSQL";
			this.txtSQL.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtSQL.Size = new System.Drawing.Size(592, 313);
			this.txtSQL.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.label1.ForeColor = System.Drawing.Color.Maroon;
			this.label1.Location = new System.Drawing.Point(12, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(203, 14);
			this.label1.TabIndex = 4;
			this.label1.Text = "请设置查询条件(只输入条件)";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.cmdCancel);
			this.panel2.Controls.Add(this.cmdQuery);
			this.panel2.Location = new System.Drawing.Point(111, 354);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(360, 41);
			this.panel2.TabIndex = 7;
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(187, 10);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 23);
			this.cmdCancel.TabIndex = 5;
			this.cmdCancel.Text = "(&C)取消";
			this.cmdCancel.UseVisualStyleBackColor = true;
			// 
			// cmdQuery
			// 
			this.cmdQuery.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdQuery.Location = new System.Drawing.Point(93, 10);
			this.cmdQuery.Name = "cmdQuery";
			this.cmdQuery.Size = new System.Drawing.Size(75, 23);
			this.cmdQuery.TabIndex = 1;
			this.cmdQuery.Text = "(&Y)查询";
			this.cmdQuery.UseVisualStyleBackColor = true;
			// 
			// w_basic_text
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(616, 402);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtSQL);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "w_basic_text";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SQL高级查询(双击选择模板)";
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
