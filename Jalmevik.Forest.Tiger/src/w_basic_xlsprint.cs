/*
 * Print-preview window whose viewer, page-setup and print buttons all work on the shared
 * Program.PrintingSettings. PrintedTimes counts each print dialog the user confirms. Print instead
 * builds a landscape document around any IPrintable control, with an optional centred title header
 * and a print-time footer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Runtime.Remoting;

using DevExpress.XtraPrinting;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_xlsprint : wpfc_w_master
	{
		public int PrintedTimes { get; set; }
		public DevExpress.XtraSpreadsheet.SpreadsheetControl spc = null;

		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button pagesetupbutton;
		private System.Windows.Forms.Button printbutton;
		private System.Windows.Forms.Button cmbCancel;
		private DevExpress.XtraPrinting.Preview.DocumentViewer documentViewer1;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public w_basic_xlsprint()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The viewer shares its printing system object with Program.PrintingSettings, so page
		/// setup and printing act on the document it shows.
		/// </summary>
		private void w_basic_xlsprint_Load(object sender, System.EventArgs e)
		{
			//预览控件的打印设置面板绑定至Program.PrintingSettings
			documentViewer1.PrintingSystem =  Program.PrintingSettings.PrintingSystem;
		}

		private void pagesetupbutton_Click(object sender, System.EventArgs e)
		{
			Program.PrintingSettings.PageSetup();
		}

		private void printbutton_Click(object sender, System.EventArgs e)
		{
			// PrintedTimes rises only when PrintDlg returns true, so a cancelled print dialog is
			// not counted.
			if (Program.PrintingSettings.PrintDlg())
			{
				PrintedTimes++;
			}
		}

		/// <summary>
		/// 打印预览可打印的控件
		/// </summary>
		/// <param name="title">打印标题，如果为空则不打印标题、页眉和页脚</param>
		/// <param name="panel">要打印的panle或者control</param>
		/// <param name="pageSize">纸张大小</param>
		/// <param name="margins">页边距</param>
		protected virtual void Print(IPrintable panel, string title = null, PaperKind pageSize = PaperKind.A4, Margins margins = null)
		{
			//生成新的打印文档
			PrintingSystem printingSystem = new PrintingSystem();
			//创建该文档的合成链接（进行多文档管理）
			CompositeLink composite1 = new CompositeLink(printingSystem);
			//创建一个新的单一文档
			PrintableComponentLink link = new PrintableComponentLink() { Component = panel };
			// Print builds its own PrintingSystem and opens it in a separate preview form, apart
			// from this window's viewer and buttons.
			//将合成链接加入打印文档
			printingSystem.Links.Add(composite1);
			//将新的单一文档加入合成链接
			composite1.Links.Add(link);
			//设置为横向，默认是纵向
			composite1.Landscape = true;
			composite1.PaperKind = pageSize;

			// Without margins the default is 10 left, 10 right, 50 top and 50 bottom, in the
			// hundredths of an inch that System.Drawing.Printing.Margins uses.
			if (margins == null) margins = new Margins(10, 10, 50, 50);
			composite1.Margins = margins;
			// A null or empty title leaves the link's header and footer untouched, so neither a
			// title nor a print time is printed.
			if (!String.IsNullOrEmpty(title))
			{
				//设置页眉和页脚
				PageHeaderFooter phf = composite1.PageHeaderFooter;
				phf.Header.Content.Clear();
				// The three strings fill the left, centre and right header slots, so only the
				// centre carries the title. The footer puts the print time, in the general short
				// date-time format, in the centre slot the same way.
				phf.Header.Content.AddRange(new[] { "", title, "" });
				phf.Header.Font = new System.Drawing.Font("宋体", 14F, FontStyle.Bold);
				phf.Header.LineAlignment = BrickAlignment.Center;
				phf.Footer.Content.AddRange(new[] { "", string.Format("打印时间: {0:g}", DateTime.Now), "" });
			}

			//创建文档
			composite1.CreateDocument();
			//显示打印预览对话框
			printingSystem.PreviewRibbonFormEx.Show();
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
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.documentViewer1 = new DevExpress.XtraPrinting.Preview.DocumentViewer();
			this.pagesetupbutton = new System.Windows.Forms.Button();
			this.printbutton = new System.Windows.Forms.Button();
			this.cmbCancel = new System.Windows.Forms.Button();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.pagesetupbutton);
			this.flowLayoutPanel1.Controls.Add(this.printbutton);
			this.flowLayoutPanel1.Controls.Add(this.cmbCancel);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(10);
			this.flowLayoutPanel1.Size = new System.Drawing.Size(1499, 100);
			this.flowLayoutPanel1.TabIndex = 1;
			// 
			// documentViewer1
			// 
			this.documentViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.documentViewer1.IsMetric = true;
			this.documentViewer1.Location = new System.Drawing.Point(0, 100);
			this.documentViewer1.Name = "documentViewer1";
			this.documentViewer1.Size = new System.Drawing.Size(1499, 814);
			this.documentViewer1.TabIndex = 2;
			// 
			// pagesetupbutton
			// 
			this.pagesetupbutton.Location = new System.Drawing.Point(13, 13);
			this.pagesetupbutton.Margin = new System.Windows.Forms.Padding(3, 3, 15, 3);
			this.pagesetupbutton.Name = "pagesetupbutton";
			this.pagesetupbutton.Size = new System.Drawing.Size(249, 70);
			this.pagesetupbutton.TabIndex = 0;
			this.pagesetupbutton.Text = "页面设置...";
			this.pagesetupbutton.UseVisualStyleBackColor = true;
			this.pagesetupbutton.Click += new System.EventHandler(this.pagesetupbutton_Click);
			// 
			// printbutton
			// 
			this.printbutton.Location = new System.Drawing.Point(280, 13);
			this.printbutton.Margin = new System.Windows.Forms.Padding(3, 3, 15, 3);
			this.printbutton.Name = "printbutton";
			this.printbutton.Size = new System.Drawing.Size(249, 70);
			this.printbutton.TabIndex = 1;
			this.printbutton.Text = "打印...";
			this.printbutton.UseVisualStyleBackColor = true;
			this.printbutton.Click += new System.EventHandler(this.printbutton_Click);
			// 
			// cmbCancel
			// 
			this.cmbCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmbCancel.Location = new System.Drawing.Point(547, 13);
			this.cmbCancel.Margin = new System.Windows.Forms.Padding(3, 3, 15, 3);
			this.cmbCancel.Name = "cmbCancel";
			this.cmbCancel.Size = new System.Drawing.Size(249, 70);
			this.cmbCancel.TabIndex = 2;
			this.cmbCancel.Text = "关闭";
			this.cmbCancel.UseVisualStyleBackColor = true;
			// 
			// w_basic_xlsprint
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(15F, 30F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1499, 914);
			this.Controls.Add(this.documentViewer1);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Name = "w_basic_xlsprint";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "打印预览";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.w_basic_xlsprint_Load);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
