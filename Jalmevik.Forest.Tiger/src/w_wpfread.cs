/*
 * Report viewer form offering only the open, print and close menu items. On initialization the
 * report DataWindow loads the object named by the form's own Text and fills the form, with the top
 * panel hidden. Printing hands the same DataWindow object name and the printing settings to a
 * modal print window.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jalmevik;
using Jalmevik.Forest;

namespace Jalmevik.Forest.Tiger
{
	public class w_wpfread : Jalmevik.Forest.Tiger.w_basic_report
	{
	    /// <summary>
	    /// 必需的设计器变量。
	    /// </summary>
	    private System.ComponentModel.IContainer components = null;

        public w_wpfread()
        {
            // Windows 窗体设计器支持所必需的
            InitializeComponent();
            is_MenuItems = "m_open,m_print,m_close";
        }
        //setformlayout
        public override void SetFormLayout()
        {
            base.SetFormLayout();
            // The panel is hidden and the report raised to the top, so the report takes the space
            // the panel used.
            this.panel1.Visible=false;
            this.dw_report.Top=5;
        }
        //初始化
        public override void ue_initializtion()
        {
             base.ue_initializtion();
             this.ue_resize();
             this.label1.Visible=false;
             // The form's Text is used as the DataWindow object name, so which report appears
             // depends on what Text holds when initialization runs.
             this.dw_report.DataWindowObject=this.Text;
        }

        public override bool ue_print()
        {
        
         // A new print window is made for each call. Only the object name and the settings are
         // passed to it, and no rows are shared with dw_report.
         w_basic_print win=new w_basic_print();
         win.PrintingSettings=this.PrintingSettings;
         win.dw_preview.DataWindowObject=dw_report.DataWindowObject;
         DialogResult ll_result=win.ShowDialog();
         // Returns true only when the dialog closes with OK. Cancel or any other result gives
         // false.
         if(ll_result==DialogResult.OK)
            return true;
         else
            return false;
        }
        public override bool ue_refresh()
        {
             // Passes the base result through unchanged.
             if(!base.ue_refresh())return false;
             return true;

        }
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
	   System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Jalmevik.Forest.Tiger.w_wpfread));
	   this.SuspendLayout();
	   // dw_report
	   this.dw_report.DataWindowObject = "";
	   this.dw_report.Dock = System.Windows.Forms.DockStyle.@Fill;
	   this.dw_report.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_report.Icon")));
	   this.dw_report.LibraryList = "shopdwo.dll";
	   this.dw_report.Location = new System.Drawing.Point(0, 0);
	   this.dw_report.Name = "dw_report";
	   this.dw_report.ScrollBars = Sybase.DataWindow.DataWindowScrollBars.Vertical;
	   this.dw_report.Size = new System.Drawing.Size(619, 399);
	   this.dw_report.TabIndex = 3;
	   this.dw_report.Text = "n_dwobject1";
	   // dw_print
	   this.dw_print.DataWindowObject = "";
	   this.dw_print.Icon = ((System.Drawing.Icon)(resources.GetObject("dw_print.Icon")));
	   this.dw_print.LibraryList = "";
	   this.dw_print.Location = new System.Drawing.Point(84, 359);
	   this.dw_print.Name = "dw_print";
	   this.dw_print.Size = new System.Drawing.Size(75, 23);
	   this.dw_print.TabIndex = 2;
	   this.dw_print.Text = "n_dwobject1";
	   this.dw_print.Visible = false;
	   this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
	   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	   this.ClientSize = new System.Drawing.Size(619, 399);
	   this.Name = "w_wpfread";
	   this.Text = "报表打印";
	   this.ResumeLayout(false);
	   this.PerformLayout();
        }
		#endregion
	}
}
