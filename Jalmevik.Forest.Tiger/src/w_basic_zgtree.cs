/*
 * Report window with a tree docked to the left of the report grid dw_report. A click or
 * double-click on a tree node passes the node's Tag as text to TreeRowsChanged, which does nothing
 * here and is left for subclasses. Resizing keeps the report to the right of the tree. The four
 * navigation overrides move the report's current row once the base class allows the move.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_zgtree : w_basic_report
	{
		public n_treeview DataList;

		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public w_basic_zgtree()
		{
			//
			//设置datalist(Treeview)菜单选择
			//
			this.DataList = new n_treeview();
			this.DataList.Dock = System.Windows.Forms.DockStyle.Left;
			this.DataList.Location = new System.Drawing.Point(0, 0);
			this.DataList.Name = "listView1";
			this.DataList.Size = new System.Drawing.Size(202, 399);
			this.DataList.TabIndex = 7;
			this.DataList.Scrollable=true;

			//
			//响应事件
			//
			this.DataList.DoubleClick += new System.EventHandler(this.DataListItemChanged);
			this.DataList.Click += new System.EventHandler(this.DataListItemChanged);

			this.DataList.BringToFront();
			this.Controls.Add(DataList);

			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public virtual void DataListItemChanged(object sender, EventArgs e)
		{
			MouseEventArgs e1 = e as MouseEventArgs;
			// This relies on the tree raising Click and DoubleClick with MouseEventArgs. The hit
			// test at the pointer position finds the node under it, and nodes without a Tag are
			// ignored.
			TreeViewHitTestInfo info1 = this.DataList.HitTest(e1.Location);
			if (info1.Node == null || info1.Node.Tag == null) return;

			this.TreeRowsChanged(info1.Node.Tag.ToString());
		}

		public virtual void TreeRowsChanged(string ls_data)
		{ }

		/// <summary>
		/// 调整报表区域的大小和位置
		/// </summary>
		protected override void ue_resize()
		{
			if (DataList != null)
			{
				int x = this.DataList.Location.X + this.DataList.Width+30;
				
				// For a form 800 wide with the 202-wide tree at x 0, the report becomes 578 wide
				// and starts at x 207, 5 pixels right of the tree. Its height reaches down to 40
				// pixels above the form's bottom edge.
				this.dw_report.Width = this.Width - this.DataList.Width - 20;
				this.dw_report.Height = this.Height - this.dw_report.Location.Y - 40;
				this.dw_report.Location = new Point(this.DataList.Location.X + this.DataList.Width + 5, dw_report.Location.Y);

				return;
			}
		}

		/// <summary>
		/// 第一页
		/// </summary>
		/// <returns></returns>
		public override bool ue_first()
		{
			int rows = 0;

			if (!base.ue_first()) return false;

			// Rows are numbered from 1 here, so the first row is 1 and the last is RowCount; an
			// empty report is not scrolled.
			if (dw_report.RowCount > 0)
			{
				rows = 1;
				dw_report.ScrollToRow(rows);
			}

			return true;
		}

		
		/// <summary>
		/// 上一页
		/// </summary>
		/// <returns></returns>
		public override bool ue_prov()
		{
			int rows = 0;
			if (!base.ue_prov()) return false;

			rows = this.dw_report.il_CurrentRow;
			if (dw_report.RowCount > 1 && rows > 1)
			{
				rows = rows - 1;
				dw_report.ScrollToRow(rows);
			}

			return true;
		}

		/// <summary>
		/// 下一页
		/// </summary>
		/// <returns></returns>
		public override bool ue_next()
		{
			int rows = 0;

			if (!base.ue_next()) return false;

			rows = this.dw_report.il_CurrentRow;
			// The current row moves by one only while it stays within 1..RowCount: with 5 rows and
			// row 5 current, next leaves it at 5.
			if (dw_report.RowCount > 1 && rows < dw_report.RowCount)
			{
				rows = rows + 1;
				dw_report.ScrollToRow(rows);
			}

			return true;
		}

		/// <summary>
		/// 最后一页
		/// </summary>
		/// <returns></returns>
		public override bool ue_end()
		{
			int rows = 0;

			if (!base.ue_end()) return false;

			rows = this.dw_report.il_CurrentRow;
			if (dw_report.RowCount > 0)
			{
				rows = dw_report.RowCount;
				dw_report.ScrollToRow(rows);
			}

			return true;
		}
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
			//
			//设置继承窗体的异化区域
			//
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "w_basic_tree";
		}
		#endregion
	}
}
